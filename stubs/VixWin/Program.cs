// Stand-in for VixWin.exe /I"<patient id>" /N"<last>, <first>" [/A]. There is no VixWin or unit
// here. It appends the patient to Patients.txt beside itself (id|name|acquire); with /A it
// "acquires" a plain generated cone beam volume a second later, 8 DICOM CT slices of 64 x 64
// voxels with the patient's id and name, into Volumes/<patient id>/<time>/ beside itself, and
// exits. Exit code 1 without a patient id.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using StandIns.Shared;
using static StandIns.Shared.ExplicitVrDicom;

namespace VixWin
{
    internal static class Program
    {
        private const int Size = 64, Slices = 8;

        private static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string id = Value(args, "/I"), name = Value(args, "/N");
            bool acquire = args.Contains("/A");
            if (string.IsNullOrEmpty(id))
            {
                return 1;
            }

            File.AppendAllText(Path.Combine(folder, "Patients.txt"), $"{id}|{name}|{acquire}{Environment.NewLine}");
            if (acquire)
            {
                Thread.Sleep(1000);
                string series = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string volume = Directory.CreateDirectory(Path.Combine(folder, "Volumes", id, series)).FullName;
                for (int slice = 0; slice < Slices; slice++)
                {
                    WriteSlice(Path.Combine(volume, $"CT{slice + 1:D3}.dcm"), id, (name ?? string.Empty).Replace(", ", "^"), series, slice);
                }
            }

            return 0;
        }

        /// <summary>The value of /X"value" or /Xvalue.</summary>
        private static string Value(string[] args, string name)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            return arg?.Substring(name.Length).Trim('"');
        }

        /// <summary>DICOM Part 10, explicit VR little endian: one 16-bit CT slice of a sphere.</summary>
        private static void WriteSlice(string path, string patientId, string patientName, string series, int slice)
        {
            string uid = $"2.25.{series}{slice + 1}";
            ExplicitVrDicom.Write(path, "1.2.840.10008.5.1.4.1.1.2", uid, writer =>
            {
                Text(writer, 0x0008, 0x0016, "UI", "1.2.840.10008.5.1.4.1.1.2");
                Text(writer, 0x0008, 0x0018, "UI", uid);
                Text(writer, 0x0008, 0x0060, "CS", "CT");
                Text(writer, 0x0010, 0x0010, "PN", patientName);
                Text(writer, 0x0010, 0x0020, "LO", patientId);
                Text(writer, 0x0020, 0x000E, "UI", "2.25." + series);
                Text(writer, 0x0020, 0x0013, "IS", (slice + 1).ToString());
                PixelModule(writer, Size, Size, "0.3\\0.3");
                var voxels = new byte[Size * Size * 2];
                for (int y = 0; y < Size; y++)
                {
                    for (int x = 0; x < Size; x++)
                    {
                        int dx = x - Size / 2, dy = y - Size / 2, dz = (slice - Slices / 2) * 4;
                        int value = dx * dx + dy * dy + dz * dz < 20 * 20 ? 2000 : 100;
                        voxels[(y * Size + x) * 2] = (byte)value;
                        voxels[(y * Size + x) * 2 + 1] = (byte)(value >> 8);
                    }
                }

                Element(writer, 0x7FE0, 0x0010, "OW", voxels);
            });
        }
    }
}
