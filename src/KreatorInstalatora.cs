/*
 * Builds the installer by copying the running assembly's executable to PlikWynikowy and appending
 * a zip of the payload. The payload holds a freshly written konfiguracja.cfg, the package, and the
 * logo, licence and shortcut icon files when they are present. Temporary files and the temporary
 * folder are removed in a finally block, so an exception still cleans up before it reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QuickInstaller
{
    internal class KreatorInstalatora
    {
        internal static bool UtworzInstalator(InstallationCfg konfiguracja)
        {
            using (FileStream newExe = File.OpenWrite(konfiguracja.PlikWynikowy))
            using (FileStream biezacyExe = File.OpenRead(Assembly.GetExecutingAssembly().Location))
            {
                // OpenWrite does not truncate, so the length is reset first; otherwise bytes left
                // from a longer earlier file would trail the new data.
                newExe.SetLength(0);
                biezacyExe.CopyTo(newExe);
                newExe.Flush();

                DirectoryInfo tempPlikiKonfiguracji = null;
                FileInfo tempKonfiguracja = null;
                FileInfo zipPayload = null;
                bool result = false;
                try
                {
                    tempPlikiKonfiguracji = new DirectoryInfo(GetTempDirectory());

                    tempKonfiguracja = new FileInfo(Path.GetTempFileName());
                    // The cfg gets a fixed name inside a fresh random temp folder, so separate
                    // runs do not collide.
                    var konfFile = new FileInfo(Path.Combine(tempPlikiKonfiguracji.FullName, "konfiguracja.cfg"));
                    konfiguracja.ZapiszXml(konfFile.FullName);

                    List<string> payloadFiles = new List<string>();
                    payloadFiles.Add(konfFile.FullName);
                    //dodaj paczkę
                    payloadFiles.Add(konfiguracja.Pakiet);
                    //dodaj logo, jeśli istnieje
                    if (!string.IsNullOrWhiteSpace(konfiguracja.PlikLogo) && File.Exists(konfiguracja.PlikLogo))
                    {
                        payloadFiles.Add(konfiguracja.PlikLogo);
                    }
                    //dodaj licencję, jeśli istnieje
                    if (!string.IsNullOrWhiteSpace(konfiguracja.PlikLicencji) && File.Exists(konfiguracja.PlikLicencji))
                    {
                        payloadFiles.Add(konfiguracja.PlikLicencji);
                    }
                    if (konfiguracja.Skroty != null && konfiguracja.Skroty.Any())
                    {
                        // Distinct keeps an icon shared by several shortcuts from being added more
                        // than once.
                        payloadFiles.AddRange(konfiguracja.Skroty.Select(s => s.PlikIkony).Where(s => !string.IsNullOrEmpty(s)).Distinct());
                    }

                    zipPayload = Payload.SpakujPayload(payloadFiles);
                    using (FileStream zip = File.OpenRead(zipPayload.FullName))
                    {
                        zip.CopyTo(newExe);
                        newExe.Flush();
                    }
                    // Reached only when every step succeeded; an exception skips it and leaves
                    // through the finally block.
                    result = true;
                }
                finally
                {
                    if (tempKonfiguracja != null)
                    {
                        tempKonfiguracja.Delete();
                    }
                    if (zipPayload != null)
                    {
                        zipPayload.Delete();
                    }
                    if (tempPlikiKonfiguracji != null)
                    {
                        // The recursive delete removes the folder together with the
                        // konfiguracja.cfg written into it.
                        tempPlikiKonfiguracji.Delete(true);
                    }
                }
                return result;
            }
        }

        private static string GetTempDirectory()
        {
            // GetRandomFileName only produces a name; CreateDirectory then creates the folder
            // under the user's temp path.
            string tempSubDirName = Path.GetRandomFileName();
            var tempSubPath = Path.Combine(Path.GetTempPath(), tempSubDirName);
            var di = Directory.CreateDirectory(tempSubPath);
            return di.FullName;
        }
    }
}
