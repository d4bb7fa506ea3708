using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace QuickInstaller
{
    /// <summary>
    /// Packs the files that KreatorInstalatora appends to the setup program.
    /// </summary>
    internal static class Payload
    {
        /// <summary>
        /// Writes a new zip in the temp folder; the caller deletes it. Entries carry the file's
        /// name alone, since the cfg stores bare names resolved against its own folder.
        /// </summary>
        internal static FileInfo SpakujPayload(List<string> pliki)
        {
            // A random name, because ZipArchiveMode.Create refuses the file that
            // Path.GetTempFileName would create.
            var zip = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            using (ZipArchive archiwum = ZipFile.Open(zip.FullName, ZipArchiveMode.Create))
            {
                foreach (var plik in pliki)
                {
                    archiwum.CreateEntryFromFile(plik, Path.GetFileName(plik));
                }
            }
            return zip;
        }
    }
}
