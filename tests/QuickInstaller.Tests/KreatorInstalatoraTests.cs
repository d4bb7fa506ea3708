/*
 * Builds a setup program from real files and checks that it is the running assembly's bytes
 * followed by a zip holding konfiguracja.cfg first, then the package, logo and licence under bare
 * names.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using QuickInstaller;
using Xunit;

namespace QuickInstaller.Tests
{
    public class KreatorInstalatoraTests
    {
        [Fact]
        public void UtworzInstalator_DopisujeDoExeZipZKonfiguracjaIPlikami()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var pakiet = Path.Combine(folder, "app.mpkg");
            var logo = Path.Combine(folder, "logo.png");
            var licencja = Path.Combine(folder, "licencja.txt");
            File.WriteAllText(pakiet, "pakiet");
            File.WriteAllBytes(logo, new byte[] { 1, 2, 3 });
            File.WriteAllText(licencja, "Licencja");
            var cfg = new InstallationCfg("Tytuł", "Witaj", "Dostawca", logo, pakiet, false, false, licencja);
            cfg.PlikWynikowy = Path.Combine(folder, "app-instalator.exe");

            Assert.True(KreatorInstalatora.UtworzInstalator(cfg));

            // The assembly that holds KreatorInstalatora is the prefix that the result must start
            // with.
            var exe = File.ReadAllBytes(typeof(KreatorInstalatora).Assembly.Location);
            var wynik = File.ReadAllBytes(cfg.PlikWynikowy);
            Assert.Equal(exe, wynik.Take(exe.Length));
            var rozpakowane = Path.Combine(folder, "rozpakowane");
            // The stream starts at the first byte after the copied exe, so the zip is read as if
            // it were a separate file.
            using (var zip = new ZipArchive(new MemoryStream(wynik, exe.Length, wynik.Length - exe.Length)))
            {
                Assert.Equal(new[] { "konfiguracja.cfg", "app.mpkg", "logo.png", "licencja.txt" }, zip.Entries.Select(e => e.FullName));
                zip.ExtractToDirectory(rozpakowane);
            }
            var odczytana = new InstallationCfg(null, null, null, null, null, false, false, null);
            odczytana.WczytajXml(Path.Combine(rozpakowane, "konfiguracja.cfg"));
            Assert.Equal("Tytuł", odczytana.Tytul);
            // The packed cfg stores the package as a bare name, matching its entry in the zip.
            Assert.Equal("app.mpkg", odczytana.Pakiet);
            Directory.Delete(folder, true);
        }
    }
}
