// Shared code of the stand-ins (stubs/): a zip archive holding one file, as the scanner
// stand-ins (DSCore, ITero) serve their scans.
using System.IO;
using System.IO.Compression;

namespace StandIns.Shared
{
    internal static class OneFileZip
    {
        public static byte[] Make(string name, byte[] data)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry(name).Open())
                {
                    entry.Write(data, 0, data.Length);
                }

                return stream.ToArray();
            }
        }
    }
}
