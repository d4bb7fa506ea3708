/*
 * Checks InstallationCfg against real files in a temporary folder: how the default output name is
 * derived, how validation errors are collected and formatted, and that a cfg written by ZapiszXml
 * reads back, shortcuts included. Plik fills the folder, and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuickInstaller;
using Xunit;

namespace QuickInstaller.Tests
{
    public class InstallationCfgTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test runs in its own randomly named
        /// folder.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes tekst (default "x") to nazwa inside the test folder and returns the full path, so
        /// checks that a file exists pass.
        /// </summary>
        private string Plik(string nazwa, string tekst = "x")
        {
            var plik = Path.Combine(_folder, nazwa);
            File.WriteAllText(plik, tekst);
            return plik;
        }

        [Fact]
        public void UstawDomyslnyPlikWynikowy_TworzyNazweZPakietu()
        {
            // With no output file yet, the name comes from the package: "app.mpkg" gives
            // "app-instalator.exe" in the package's folder.
            var cfg = new InstallationCfg(null, null, null, null, Path.Combine(_folder, "app.mpkg"), false, false, null);
            Assert.Equal(Path.Combine(_folder, "app-instalator.exe"), cfg.UstawDomyslnyPlikWynikowy());

            var inny = Path.Combine(_folder, "wynik");
            // A chosen folder is kept, but a name not based on the package is replaced.
            cfg.PlikWynikowy = Path.Combine(inny, "stary.exe");
            Assert.Equal(Path.Combine(inny, "app-instalator.exe"), cfg.UstawDomyslnyPlikWynikowy());

            // A name that starts with the package name and a hyphen, here in other letter case, is
            // left as it is.
            cfg.PlikWynikowy = Path.Combine(inny, "APP-nowy.exe");
            Assert.Equal(Path.Combine(inny, "APP-nowy.exe"), cfg.UstawDomyslnyPlikWynikowy());

            cfg.Pakiet = null;
            Assert.Equal(Path.Combine(inny, "APP-nowy.exe"), cfg.UstawDomyslnyPlikWynikowy());
        }

        [Fact]
        public void Validate_ZbieraBledyIFormatErrorsJePokazuje()
        {
            var cfg = new InstallationCfg("T", "W", "D", Plik("logo.png"), Plik("app.mpkg"), false, false, Plik("licencja.txt"));
            cfg.PlikWynikowy = Path.Combine(_folder, "app-instalator.exe");
            cfg.Validate();
            Assert.False(cfg.HasErrors);
            Assert.Equal(string.Empty, cfg.FormatErrors());
            Assert.False(File.Exists(cfg.PlikWynikowy));

            // An output folder that does not exist yields exactly one error, and a single error
            // takes the singular header.
            cfg.PlikWynikowy = Path.Combine(_folder, "brak", "app-instalator.exe");
            cfg.Validate();
            Assert.Equal(new[] { "Folder wynikowy musi istnieć." }, cfg.Errors);
            Assert.StartsWith("Nie można utworzyć instalatora z powodu błędu:", cfg.FormatErrors());

            // A Pakiet of a single space counts as not given, while the output goes to the
            // existing test folder and so raises no folder error.
            var zly = new InstallationCfg("T", "W", "D", Path.Combine(_folder, "brak.png"), " ", false, false, Path.Combine(_folder, "brak.txt"));
            zly.PlikWynikowy = Path.Combine(_folder, "wynik.exe");
            zly.Validate();
            Assert.True(zly.HasErrors);
            var bledy = new[] { "Pakiet musi być podany.", "Podany plik obrazu nie istnieje.", "Podany plik licencji nie istnieje." };
            Assert.Equal(bledy, zly.Errors);
            // Plural header and an empty line, then one bulleted line per error in the order
            // found; passing true swaps " • " for " - ".
            var naglowek = "Nie można utworzyć instalatora z powodu błędów:" + Environment.NewLine + Environment.NewLine;
            Assert.Equal(naglowek + string.Concat(bledy.Select(b => " • " + b + Environment.NewLine)), zly.FormatErrors());
            Assert.Equal(naglowek + string.Concat(bledy.Select(b => " - " + b + Environment.NewLine)), zly.FormatErrors(true));
        }

        [Fact]
        public void WczytajXml_OdczytujeToCoZapisalZapiszXml()
        {
            var zrodlo = Path.Combine(_folder, "zrodlo");
            var cfg = new InstallationCfg("Tytuł", "Witaj", "Dostawca", Path.Combine(zrodlo, "logo.png"), Path.Combine(zrodlo, "app.mpkg"), true, true, Path.Combine(zrodlo, "licencja.txt"));
            // Both shortcut flags are set to false so the round trip is checked with false values
            // beside true ones.
            cfg.UtworzSkrotNaPulpicie = false;
            cfg.UtworzSkrotWMenuStart = false;
            var plikCfg = Path.Combine(_folder, "konfiguracja.cfg");
            cfg.ZapiszXml(plikCfg);
            // The licence file is created next to the cfg only after saving, so the text checked
            // below is read while loading, from the bare name resolved against the cfg's folder.
            Plik("licencja.txt", "Tekst licencji");

            var odczytana = new InstallationCfg(null, null, null, null, null, false, false, null);
            odczytana.WczytajXml(plikCfg);
            Assert.Equal(new object[] { "Tytuł", "Witaj", "Dostawca", true, true, false, false },
                new object[] { odczytana.Tytul, odczytana.TekstPowitalny, odczytana.DostawcaInfo, odczytana.KiP2, odczytana.WymaganyRestart, odczytana.UtworzSkrotNaPulpicie, odczytana.UtworzSkrotWMenuStart });
            Assert.Equal(new[] { "logo.png", "app.mpkg", "licencja.txt" }, new[] { odczytana.PlikLogo, odczytana.Pakiet, odczytana.PlikLicencji });
            Assert.Equal("Tekst licencji", odczytana.Licencja);

            odczytana.PlikLicencji = Plik("nowa.txt", "Nowa licencja");
            odczytana.WczytajPlikLicencji();
            Assert.Equal("Nowa licencja", odczytana.Licencja);
        }

        [Fact]
        public void WczytajXml_OdczytujeSkrotyAZapiszXmlJeZapisuje()
        {
            // Skroty stands before Pakiet, so loading must go on to read the elements that follow
            // the shortcut list.
            var plikCfg = Plik("skroty.cfg", """
                <Konfiguracja>
                  <Tytul>T</Tytul>
                  <Skroty>
                    <Skrot>
                      <PlikIkony>app.ico</PlikIkony>
                    </Skrot>
                  </Skroty>
                  <Pakiet>app.mpkg</Pakiet>
                </Konfiguracja>
                """);
            var cfg = new InstallationCfg(null, null, null, null, null, false, false, null);
            cfg.WczytajXml(plikCfg);
            Assert.Equal("app.ico", Assert.Single(cfg.Skroty).PlikIkony);
            Assert.Equal("app.mpkg", cfg.Pakiet);

            // Saving over the same file must write the shortcut back as Skroty/Skrot/PlikIkony.
            cfg.ZapiszXml(plikCfg);
            var skrot = Assert.Single(XDocument.Load(plikCfg).Root.Element("Skroty").Elements("Skrot"));
            Assert.Equal("app.ico", skrot.Element("PlikIkony").Value);
        }
    }
}
