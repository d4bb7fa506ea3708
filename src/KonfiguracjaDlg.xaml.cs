/*
 * Modal dialog that edits an InstallationCfg through data binding, with the window itself as
 * DataContext, so bindings reach the settings through Konfiguracja. The file pickers write the
 * chosen paths back into the settings. Each change of Pakiet recomputes the default output file.
 * OK validates the settings and asks before overwriting an existing output, then closes with a
 * true result.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.IO;

namespace QuickInstaller
{
    /// <summary>
    /// Interaction logic for KonfiguracjaDlg.xaml
    /// </summary>
    public partial class KonfiguracjaDlg : Window
    {
        public KonfiguracjaDlg(InstallationCfg cfg)
        {
            Konfiguracja = cfg;
            if (Konfiguracja != null)
            {
                Konfiguracja.PropertyChanged += new PropertyChangedEventHandler(Konfiguracja_PropertyChanged);
            }
            // Set before InitializeComponent so that bindings declared in XAML resolve against
            // this window from the start.
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Only Pakiet changes are handled. They rerun UstawDomyslnyPlikWynikowy, which sets
        /// PlikWynikowy and so raises a notification of its own for the bound output field.
        /// </summary>
        private void Konfiguracja_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Pakiet")
            {
                Konfiguracja.UstawDomyslnyPlikWynikowy();
            }
        }

        public InstallationCfg Konfiguracja { get; private set; }



        private void PakietWybierz_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = "Pakiety dystrybucyjne (*.mpkg)|*.mpkg|Wszystkie pliki (*.*)|*.*";
            dlg.Title = "Wybierz pakiet";
            dlg.FileName = this.Konfiguracja.Pakiet;
            if (dlg.ShowDialog() == true)
            {
                this.Konfiguracja.Pakiet = dlg.FileName;
            }
        }

        private void ObrazekWybierz_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Filter = "Pliki obrazów (*.png,*.jpg)|*.png;*.jpg|Wszystkie pliki (*.*)|*.*";
            dlg.Title = "Wybierz obrazek";
            dlg.FileName = this.Konfiguracja.PlikLogo;
            if (dlg.ShowDialog() == true)
            {
                this.Konfiguracja.PlikLogo = dlg.FileName;
            }
        }

        private void PlikWynikowyWybierz_Click(object sender, RoutedEventArgs e)
        {
            // An open dialog with CheckFileExists turned off lets the user type a new output name
            // that does not exist yet; DefaultExt adds .exe when no extension is typed.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.ValidateNames = true;
            dlg.CheckFileExists = false;            
            dlg.DefaultExt = "exe";
            dlg.Filter = "Pliki wykonywalne (*.exe)|*.exe|Wszystkie pliki (*.*)|*.*";
            dlg.Title = "Podaj lokalizację i nazwę pliku wynikowego";
            dlg.FileName = this.Konfiguracja.PlikWynikowy;
            if (dlg.ShowDialog() == true)
            {
                this.Konfiguracja.PlikWynikowy = dlg.FileName;
            }
        }

        /// <summary>
        /// When there are errors, they are shown and the window stays open. Setting DialogResult
        /// closes the window and makes ShowDialog return true. If the user cancels the overwrite
        /// prompt, nothing is set and the dialog stays open.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Konfiguracja.Validate();
            if (Konfiguracja.HasErrors)
            {
                MessageBox.Show(this, Konfiguracja.FormatErrors(false), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (File.Exists(Konfiguracja.PlikWynikowy))
                {
                    if (MessageBox.Show(this, "Plik wynikowy już istnieje. Czy go nadpisać?", this.Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        this.DialogResult = true;
                    }
                }
                else
                {
                    this.DialogResult = true;
                }
            }
        }

        private void LicencjaWybierz_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.ValidateNames = true;
            dlg.CheckFileExists = true;
            dlg.DefaultExt = "txt";
            dlg.Filter = "Pliki tekstowe (*.txt)|*.txt|Tekst sformatowany (*.rtf)|*.rtf";
            dlg.Title = "Wybierz licencję";
            dlg.FileName = this.Konfiguracja.PlikLicencji;
            if (dlg.ShowDialog() == true)
            {
                this.Konfiguracja.PlikLicencji = dlg.FileName;
            }
        }
    }
}
