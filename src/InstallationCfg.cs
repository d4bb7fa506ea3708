/*
 * Holds the settings for building or running an installer and moves them between a cfg XML file,
 * the current user's registry, the editing dialog (through property-change notifications) and
 * validation messages. WczytajAlboUtworz reads the first *.cfg in a folder through WczytajXml,
 * which also loads the logo image, the licence text and the shortcuts. ToXml writes the same
 * element names back, with file names only. UtworzZRejestru and ZapiszDoRejestru keep the last
 * used values under one registry key. Validate must run before HasErrors, Errors and FormatErrors
 * report anything, since the error list is null until then.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Media.Imaging;
using System.IO;
using ZenleZa.Mox.QuickInstaller;
using System.ComponentModel;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Resources;
using System.Windows;

namespace QuickInstaller
{
    /// <summary>
    /// Every settable property raises PropertyChanged with its own name; KonfiguracjaDlg listens
    /// for Pakiet to recompute the output path.
    /// </summary>
    public class InstallationCfg : INotifyPropertyChanged
    {
        #region Pola
        private string _pakiet;

        public string Pakiet
        {
            get { return _pakiet; }
            set
            {
                _pakiet = value;
                OnPropertyChanged("Pakiet");
            }
        }

        private string _tytul;

        public string Tytul
        {
            get { return _tytul; }
            set
            {
                _tytul = value;
                OnPropertyChanged("Tytul");
            }
        }

        private string _tekstPowitalny;

        public string TekstPowitalny
        {
            get { return _tekstPowitalny; }
            set
            {
                _tekstPowitalny = value;
                OnPropertyChanged("TekstPowitalny");
            }
        }
        private string _dostawcaInfo;

        public string DostawcaInfo
        {
            get { return _dostawcaInfo; }
            set
            {
                _dostawcaInfo = value;
                OnPropertyChanged("DostawcaInfo");
            }
        }
        private string _plikLogo;

        public string PlikLogo
        {
            get { return _plikLogo; }
            set
            {
                _plikLogo = value;
                OnPropertyChanged("PlikLogo");
            }
        }
        private string _plikWynikowy;

        public string PlikWynikowy
        {
            get { return _plikWynikowy; }
            set
            {
                _plikWynikowy = value;
                OnPropertyChanged("PlikWynikowy");
            }
        }
        private bool _kip2;

        /// <summary>
        /// Written to the cfg only when true, and to the registry as the text "true" or "false".
        /// </summary>
        public bool KiP2
        {
            get { return _kip2; }
            set
            {
                _kip2 = value;
                OnPropertyChanged("KiP2");
            }
        }
        private bool _wymaganyRestart;

        public bool WymaganyRestart
        {
            get { return _wymaganyRestart; }
            set
            {
                _wymaganyRestart = value;
                OnPropertyChanged("WymaganyRestart");
            }
        }



        /// <summary>
        /// Set while reading a cfg and by WczytajPlikLogo. Stays null when the image is missing or
        /// cannot be decoded.
        /// </summary>
        public BitmapImage Logo { get; private set; }

        /// <summary>
        /// Set only by WczytajAlboUtworz when the given folder exists, and null otherwise. Used to
        /// resolve Pakiet in CzyZawieraPakietDystr and to rebase shortcut icon paths.
        /// </summary>
        public string Sciezka { get; private set; }

        private string _plikLicencji = string.Empty;

        public string PlikLicencji
        {
            get { return _plikLicencji; }
            set {
                _plikLicencji = value;
                OnPropertyChanged("PlikLicencji");
            }
        }

        /// <summary>
        /// Defaults to true, so a cfg lacking this element still creates the shortcut; for that
        /// reason ToXml always writes both shortcut flags.
        /// </summary>
        private bool _utworzSkrotNaPulpicie = true;

        public bool UtworzSkrotNaPulpicie
        {
            get { return _utworzSkrotNaPulpicie; }
            set { _utworzSkrotNaPulpicie = value;
            OnPropertyChanged("UtworzSkrotNaPulpicie");
            }
        }

        private bool _utworzSkrotWMenuStart = true;

        public bool UtworzSkrotWMenuStart
        {
            get { return _utworzSkrotWMenuStart; }
            set { _utworzSkrotWMenuStart = value;
            OnPropertyChanged("UtworzSkrotWMenuStart");
            }
        }


        /// <summary>
        /// Text of the licence file read with a cfg or by WczytajPlikLicencji. Empty when the file
        /// is missing.
        /// </summary>
        public string Licencja { get; private set; }

        /// <summary>
        /// Null unless a cfg had a Skroty element; icon paths are rebased onto Sciezka while
        /// loading.
        /// </summary>
        public Skrot[] Skroty { get; private set; }
        #endregion

        #region Wczytywanie i tworzenie
        /// <summary>
        /// Starts from the resource defaults, then overlays the first *.cfg in path, in whatever
        /// order the file system enumerates them. Two later checks may replace the welcome text:
        /// uninstall mode, and then a missing package, which wins when both apply. When path is
        /// empty or absent, Sciezka and Pakiet both stay null, so CzyZawieraPakietDystr stops at
        /// its Pakiet test and reports no package.
        /// </summary>
        public static InstallationCfg WczytajAlboUtworz(string path, bool uninstall)
        {
            var result = new InstallationCfg();
            string pCfgFile = null;
            if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
            {
                pCfgFile = Directory.EnumerateFiles(path, "*.cfg").FirstOrDefault();
                result.Sciezka = path;
            }
            if (!string.IsNullOrWhiteSpace(pCfgFile))
            {
                result.WczytajXml(pCfgFile);
            }
            if (uninstall)
            {
                result.TekstPowitalny = ZenleZa.Mox.QuickInstaller.Resources.TekstPowitalnyUninstall;
            }
            if (!result.CzyZawieraPakietDystr())
            {
                result.TekstPowitalny = ZenleZa.Mox.QuickInstaller.Resources.TekstPowitalnyBrakPakietu;
            }
            return result;
        }

        /// <summary>
        /// Sets only the named properties. Logo and Licencja are not loaded, Sciezka and Skroty
        /// stay null and both shortcut flags stay true, so WczytajPlikLogo and WczytajPlikLicencji
        /// must be called to fill the loaded values.
        /// </summary>
        public InstallationCfg(string tytul, string tekstPowitalny, string dostawcaInfo, string logo, string pakiet, bool kip2, bool wymaganyRestart, string licencja)
        {
            Tytul = tytul;
            TekstPowitalny = tekstPowitalny;
            DostawcaInfo = dostawcaInfo;
            PlikLogo = logo;
            Pakiet = pakiet;
            WymaganyRestart = wymaganyRestart;
            KiP2 = kip2;
            PlikLicencji = licencja;
        }

        /// <summary>
        /// Titles and texts come from the application's resources; a null Pakiet marks that no
        /// package is chosen.
        /// </summary>
        internal InstallationCfg()
        {
            Pakiet = null;
            Tytul = ZenleZa.Mox.QuickInstaller.Resources.Tytul;
            TekstPowitalny = ZenleZa.Mox.QuickInstaller.Resources.TekstPowitalny;
            DostawcaInfo = ZenleZa.Mox.QuickInstaller.Resources.DostawcaInfo;
            Logo = null;
        }

        /// <summary>
        /// Derives the output name from the package. With Pakiet C:\pk\app.mpkg and no output set,
        /// the result is C:\pk\app-instalator.exe. An output that is already set is kept while its
        /// path contains the package name in any letter case; otherwise only its folder is kept, so
        /// D:\out\old.exe becomes D:\out\app-instalator.exe. With Pakiet null nothing changes and
        /// the current value is returned.
        /// </summary>
        public string UstawDomyslnyPlikWynikowy()
        {
            string sufiks = "-instalator.exe";
            var plikWl = Path.GetFileNameWithoutExtension(Pakiet);
            if (string.IsNullOrWhiteSpace(PlikWynikowy))
            {
                if (Pakiet != null)
                {
                    PlikWynikowy = Path.Combine(Path.GetDirectoryName(Pakiet), Path.GetFileNameWithoutExtension(Pakiet) + sufiks);
                }
            }
            else if (plikWl != null && PlikWynikowy.IndexOf(plikWl, StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                PlikWynikowy = Path.Combine(Path.GetDirectoryName(PlikWynikowy), Path.GetFileNameWithoutExtension(Pakiet) + sufiks);
            }
            return PlikWynikowy;
        }

        public IEnumerable<string> Errors
        {
            get { return _validationErrors; }
        }

        public bool HasErrors
        {
            // False before the first Validate call, because the list is still null.
            get { return _validationErrors != null && _validationErrors.Count() > 0; }
        }

        private List<string> _validationErrors = null;

        public void Validate()
        {
            // A fresh list on each call, so errors from an earlier run do not linger.
            _validationErrors = new List<string>();
            if (string.IsNullOrWhiteSpace(Pakiet))
            {
                _validationErrors.Add("Pakiet musi być podany.");
            }
            else if (!File.Exists(Pakiet))
            {
                _validationErrors.Add("Podany pakiet nie istnieje.");
            }
            if (!string.IsNullOrWhiteSpace(PlikLogo) && !File.Exists(PlikLogo))
            {
                _validationErrors.Add("Podany plik obrazu nie istnieje.");
            }
            if (!string.IsNullOrWhiteSpace(PlikLicencji) && !File.Exists(PlikLicencji))
            {
                _validationErrors.Add("Podany plik licencji nie istnieje.");
            }
            if (string.IsNullOrWhiteSpace(PlikWynikowy))
            {
                _validationErrors.Add("Plik wynikowy musi być podany.");
            }
            if (!string.IsNullOrWhiteSpace(PlikWynikowy))
            {
                string folderWynikowy = null;
                try
                {
                    // An ArgumentException from an ill-formed path is recorded with the path;
                    // folderWynikowy then stays null, so the write probe below is skipped.
                    folderWynikowy = Path.GetDirectoryName(PlikWynikowy);
                }
                catch (ArgumentException argEx)
                {
                    _validationErrors.Add(string.Format("Plik wynikowy '{0}': {1}", PlikWynikowy, argEx.Message));
                }
                if (folderWynikowy != null)
                {
                    // A bare file name gives an empty folder, which passes this check and is
                    // probed in the working directory. A missing folder ends validation here, so
                    // the write probe does not run.
                    if (!string.IsNullOrWhiteSpace(folderWynikowy) && !Directory.Exists(folderWynikowy))
                    {
                        _validationErrors.Add("Folder wynikowy musi istnieć.");
                        return;
                    }
                    try
                    {
                        // Opens the output path for writing without truncating it, and deletes it
                        // only when it did not exist before. Any exception from this is recorded
                        // together with the path.
                        bool istnial = File.Exists(PlikWynikowy);
                        using (File.Open(PlikWynikowy, FileMode.OpenOrCreate, FileAccess.Write)) { }
                        if (!istnial) File.Delete(PlikWynikowy);
                    }
                    catch (Exception ex)
                    {
                        _validationErrors.Add(string.Format("Plik wynikowy '{0}': {1}", PlikWynikowy, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there are no errors. Otherwise it builds a heading with the
        /// singular or plural noun, a blank line, and one bulleted line per error; asciiCompatible
        /// swaps the bullet for a hyphen. For example, two errors give the plural heading followed
        /// by two " - " lines.
        /// </summary>
        public string FormatErrors(bool asciiCompatible = false)
        {
            if (!HasErrors) return string.Empty;

            var result = new StringBuilder();
            result.AppendFormat("Nie można utworzyć instalatora z powodu {0}:{1}{1}",
                (_validationErrors.Count() == 1 ? "błędu" : "błędów"), Environment.NewLine);
            foreach (var error in _validationErrors)
            {
                if (asciiCompatible)
                {
                    result.Append(" - ");
                }
                else
                {
                    result.Append(" • ");
                }
                result.AppendLine(error);
            }

            return result.ToString();
        }
        #endregion



        /// <summary>
        /// Walks the cfg node by node and assigns each known element name; the root and unknown
        /// elements are passed over. Text values are read with ReadString and flags with
        /// ReadElementContentAsBoolean, which throws on text that is not an XML boolean such as
        /// true, false, 1 or 0. Such exceptions leave this method.
        /// </summary>
        internal void WczytajXml(string cfgFile)
        {
            using (var textReader = new XmlTextReader(cfgFile))
            {
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                textReader.XmlResolver = null;
                while (textReader.Read())
                {
                    if (textReader.IsStartElement())
                    {
                        if (textReader.Name == "TekstPowitalny")
                        {
                            TekstPowitalny = textReader.ReadString();
                        }
                        else if (textReader.Name == "UtworzSkrotNaPulpicie")
                        {
                            UtworzSkrotNaPulpicie = textReader.ReadElementContentAsBoolean();
                        }
                        else if (textReader.Name == "UtworzSkrotWMenuStart")
                        {
                            UtworzSkrotWMenuStart = textReader.ReadElementContentAsBoolean();
                        }
                        else if (textReader.Name == "DostawcaInfo")
                        {
                            DostawcaInfo = textReader.ReadString();
                        }
                        else if (textReader.Name == "Pakiet")
                        {
                            Pakiet = textReader.ReadString();
                        }
                        else if (textReader.Name == "Tytul")
                        {
                            Tytul = textReader.ReadString();
                        }
                        else if (textReader.Name == "KiP2")
                        {
                            KiP2 = textReader.ReadElementContentAsBoolean();
                        }
                        else if (textReader.Name == "WymaganyRestart")
                        {
                            WymaganyRestart = textReader.ReadElementContentAsBoolean();
                        }
                        else
                        {
                            if (textReader.Name == "PlikLogo")
                            {
                                PlikLogo = textReader.ReadString();
                                // A relative name is resolved against the cfg file's folder. Any
                                // load failure is swallowed and Logo keeps its previous value.
                                var newLogoFile = Path.Combine(Path.GetDirectoryName(cfgFile), PlikLogo);
                                try
                                {
                                    WczytajPlikLogo(newLogoFile);
                                }
                                catch (Exception)
                                {
                                    //no image
                                }
                                continue;
                            }
                            else if (textReader.Name == "PlikLicencji")
                            {
                                PlikLicencji = textReader.ReadString();
                                // Resolved the same way as the logo; a missing file gives empty
                                // text, and read errors are swallowed.
                                var plik = Path.Combine(Path.GetDirectoryName(cfgFile), PlikLicencji);
                                try
                                {
                                    WczytajPlikLicencji(plik);
                                }
                                catch (Exception)
                                {
                                }
                                continue;
                            }
                            else if (textReader.Name == "Skroty")
                            {
                                Skrot[] skroty = null;
                                // ReadSubtree limits the serializer to this one element, whose
                                // root name must be Skroty. Disposing the subtree reader moves the
                                // outer reader to the end of that element.
                                using (var subtree = textReader.ReadSubtree())
                                {
                                    var serializer = new XmlSerializer(typeof(Skrot[]), new XmlRootAttribute("Skroty"));
                                    skroty = serializer.Deserialize(subtree) as Skrot[];
                                }
                                UstawSciezkeDoPlikuIkony(skroty);
                                Skroty = skroty;
                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Keeps only each icon's file name and places it in Sciezka, so C:\a\b\app.ico with
        /// Sciezka D:\inst becomes D:\inst\app.ico. When Sciezka is empty, the paths stay as
        /// stored.
        /// </summary>
        private void UstawSciezkeDoPlikuIkony(Skrot[] skroty)
        {
            if (!string.IsNullOrEmpty(this.Sciezka))
            {
                foreach (var skrot in skroty)
                {
                    if (!string.IsNullOrWhiteSpace(skrot.PlikIkony))
                    {
                        skrot.PlikIkony = Path.Combine(this.Sciezka, Path.GetFileName(skrot.PlikIkony));
                    }
                }
            }
        }

        /// <summary>
        /// Replaces Logo with the decoded image, or with null when the file is missing; decoding
        /// errors propagate to the caller.
        /// </summary>
        private void WczytajPlikLogo(string newLogoFile)
        {
            Logo = WczytajBitmapImage(newLogoFile);
        }

        /// <summary>
        /// Loads from PlikLogo as given, so a relative path resolves against the working directory.
        /// </summary>
        public void WczytajPlikLogo()
        {
            WczytajPlikLogo(PlikLogo);
        }

        private void WczytajPlikLicencji(string newLicenceFile)
        {
            Licencja = WczytajTekstLicencji(newLicenceFile);
        }

        public void WczytajPlikLicencji()
        {
            WczytajPlikLicencji(PlikLicencji);
        }

        /// <summary>
        /// Reads the whole file as text through File.OpenText's UTF-8 reader; a missing file gives
        /// an empty string rather than an error.
        /// </summary>
        private static string WczytajTekstLicencji(string plik)
        {
            if (File.Exists(plik))
            {
                string tekstLic = string.Empty;
                using (StreamReader reader = File.OpenText(plik))
                {
                    tekstLic = reader.ReadToEnd();
                }

                return tekstLic;
            }
            return string.Empty;
        }

        #region Zapis
        /// <summary>
        /// Overwrites cfgFile with the document built by ToXml.
        /// </summary>
        public void ZapiszXml(string cfgFile)
        {
            this.ToXml().Save(cfgFile);
        }

        /// <summary>
        /// Blank strings are left out, so reading the file back keeps the resource defaults. KiP2
        /// and WymaganyRestart appear only when true, since they default to false. Both shortcut
        /// flags are always written, because they default to true and an omitted false would read
        /// back as true. File paths are cut to bare names, which WczytajXml later resolves against
        /// the cfg folder.
        /// </summary>
        public XDocument ToXml()
        {
            var rootElement = new XElement("Konfiguracja");

            if (!string.IsNullOrWhiteSpace(Tytul))
                rootElement.Add(new XElement("Tytul", Tytul));
            if (!string.IsNullOrWhiteSpace(TekstPowitalny))
                rootElement.Add(new XElement("TekstPowitalny", TekstPowitalny));
            if (!string.IsNullOrWhiteSpace(DostawcaInfo))
                rootElement.Add(new XElement("DostawcaInfo", DostawcaInfo));
            if (KiP2)
                rootElement.Add(new XElement("KiP2", true));

            rootElement.Add(new XElement("UtworzSkrotNaPulpicie", UtworzSkrotNaPulpicie));
            rootElement.Add(new XElement("UtworzSkrotWMenuStart", UtworzSkrotWMenuStart));

            if (WymaganyRestart)
                rootElement.Add(new XElement("WymaganyRestart", true));

            if (!string.IsNullOrWhiteSpace(PlikLogo))
            {
                string nazwaPliku = Path.GetFileName(PlikLogo);
                rootElement.Add(new XElement("PlikLogo", nazwaPliku));
            }
            if (!string.IsNullOrWhiteSpace(PlikLicencji))
            {
                string nazwaPliku = Path.GetFileName(PlikLicencji);
                rootElement.Add(new XElement("PlikLicencji", nazwaPliku));
            }

            if (!string.IsNullOrWhiteSpace(Pakiet))
            {
                var nazwaPaczki = Path.GetFileName(Pakiet);
                rootElement.Add(new XElement("Pakiet", nazwaPaczki));
            }
            if (Skroty != null && Skroty.Any())
            {
                // Serializes the array with the same Skroty root that the loader expects, then
                // parses that text and adds its root element, so the shortcut block sits directly
                // under Konfiguracja.
                var serializer = new XmlSerializer(typeof(Skrot[]), new XmlRootAttribute("Skroty"));

                using (var sw = new StringWriter())
                {
                    serializer.Serialize(sw, Skroty);

                    var fragment = sw.ToString();

                    rootElement.Add(XDocument.Parse(fragment).Elements());
                }
            }


            return new XDocument(rootElement);
        }
        #endregion

        /// <summary>
        /// Reads the last settings from HKCU\SOFTWARE\ZenleZa\QuickInstaller\Ostatni. A missing
        /// subkey leaves the defaults. Shortcut flags, shortcuts and Sciezka are not restored.
        /// </summary>
        internal static InstallationCfg UtworzZRejestru()
        {
            var result = new InstallationCfg();
            using (RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE"))
            using (RegistryKey zenleZaKey = softwareKey.OpenSubKey("ZenleZa"))
            using (RegistryKey quickInstallerKey = zenleZaKey?.OpenSubKey("QuickInstaller"))
            using (RegistryKey key = quickInstallerKey?.OpenSubKey("Ostatni"))
            {
                if (key != null)
                {
                    // GetStringFromRegistry falls back to the current default for missing or blank
                    // values, so a Tytul saved as empty by ZapiszDoRejestru comes back as the
                    // resource title.
                    result.Pakiet = GetStringFromRegistry(key, "Pakiet", result.Pakiet);
                    result.Tytul = GetStringFromRegistry(key, "Tytul", result.Tytul);
                    result.TekstPowitalny = GetStringFromRegistry(key, "TekstPowitalny", result.TekstPowitalny);
                    result.DostawcaInfo = GetStringFromRegistry(key, "DostawcaInfo", result.DostawcaInfo);
                    result.PlikLogo = GetStringFromRegistry(key, "PlikLogo", result.PlikLogo);
                    result.PlikWynikowy = GetStringFromRegistry(key, "PlikWynikowy", result.PlikWynikowy);
                    // Flags are stored as text; anything other than exactly lowercase true,
                    // including a missing value, reads as false.
                    result.KiP2 = GetStringFromRegistry(key, "KiP2", "false") == "true";
                    result.WymaganyRestart = GetStringFromRegistry(key, "WymaganyRestart", "false") == "true";
                    result.PlikLicencji = GetStringFromRegistry(key, "PlikLicencji", result.PlikLicencji);
                }
            }

            return result;
        }

        #region Rejestr
        /// <summary>
        /// Casts the stored value to string and treats whitespace-only text like a missing value,
        /// returning defaultValue in both cases.
        /// </summary>
        private static string GetStringFromRegistry(RegistryKey key, string name, string defaultValue)
        {
            string result = (string)key.GetValue(name, defaultValue);
            if (string.IsNullOrWhiteSpace(result))
            {
                return defaultValue;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Opens HKCU\SOFTWARE for writing and creates or opens the ZenleZa\QuickInstaller\Ostatni
        /// chain below it. Null strings are stored as empty, which the reader turns back into
        /// defaults. Shortcut flags, shortcuts and Sciezka are not saved.
        /// </summary>
        internal void ZapiszDoRejestru()
        {
            using (RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true))
            using (RegistryKey zenleZaKey = softwareKey.CreateSubKey("ZenleZa"))
            using (RegistryKey quickInstallerKey = zenleZaKey?.CreateSubKey("QuickInstaller"))
            using (RegistryKey key = quickInstallerKey?.CreateSubKey("Ostatni"))
            {
                if (key != null)
                {
                    key.SetValue("Pakiet", Pakiet ?? string.Empty);
                    key.SetValue("Tytul", Tytul ?? string.Empty);
                    key.SetValue("TekstPowitalny", TekstPowitalny ?? string.Empty);
                    key.SetValue("DostawcaInfo", DostawcaInfo ?? string.Empty);
                    key.SetValue("PlikLogo", PlikLogo ?? string.Empty);
                    key.SetValue("PlikWynikowy", PlikWynikowy ?? string.Empty);
                    key.SetValue("KiP2", KiP2 ? "true" : "false");
                    key.SetValue("WymaganyRestart", WymaganyRestart ? "true" : "false");
                    key.SetValue("PlikLicencji", PlikLicencji ?? string.Empty);
                }
            }
        }

        public bool CzyZawieraPakietDystr()
        {
            // A rooted Pakiet is checked as it is, because Path.Combine returns a rooted second
            // part unchanged; a bare name is looked up in Sciezka.
            return !string.IsNullOrWhiteSpace(Pakiet) && File.Exists(Path.Combine(Sciezka, Pakiet));
        }

        /// <summary>
        /// OnLoad caching decodes the whole image during EndInit, so the stream can be closed at
        /// the end of the using block and the image stays usable. Returns null for a missing file.
        /// </summary>
        internal static BitmapImage WczytajBitmapImage(string plik)
        {
            if (File.Exists(plik))
            {
                var result = new BitmapImage();
                using (FileStream stream = File.OpenRead(plik))
                {
                    result.BeginInit();
                    result.CacheOption = BitmapCacheOption.OnLoad;
                    result.StreamSource = stream;
                    result.EndInit();
                }

                return result;
            }

            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a listener removed between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
