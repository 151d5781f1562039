// Stand-in for DEXIS.exe @<patient file>. There is no DEXIS here. It reads the patient hand-off
// file (header line, then PN=, LN=, FN=, BD=, SX=), appends the patient to Patients.txt beside
// itself (id|last|first|birth date|sex) and returns at once; a second copy of itself then
// "takes" one intraoral image for the patient two seconds later: Images/<id>_<time>.tif beside
// it, an 8-bit TIFF carrying the DEXIS patient tag (1797, "last, first (id)") and tooth tag
// (1810, teeth 8 and 9 as 908). Exit code 1 when the hand-off file cannot be read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace DEXIS
{
    internal static class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "/capture")
            {
                Thread.Sleep(2000);
                WriteImage(args[1]);
                return 0;
            }

            string handOff = args.Length == 1 && args[0].StartsWith("@") ? args[0].Substring(1).Trim('"') : null;
            if (handOff == null || !File.Exists(handOff))
            {
                return 1;
            }

            var values = new Dictionary<string, string>();
            string[] lines = File.ReadAllLines(handOff, Encoding.Default);
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                if (equals == 2)
                {
                    values[line.Substring(0, 2)] = line.Substring(3);
                }
            }

            if (!values.TryGetValue("PN", out string id) || string.IsNullOrEmpty(id))
            {
                return 1;
            }

            values.TryGetValue("LN", out string last);
            values.TryGetValue("FN", out string first);
            values.TryGetValue("BD", out string birth);
            values.TryGetValue("SX", out string sex);
            Directory.CreateDirectory(Path.Combine(Folder, "Images"));
            File.AppendAllText(Path.Combine(Folder, "Patients.txt"), $"{id}|{last}|{first}|{birth}|{sex}{Environment.NewLine}");

            Process.Start(new ProcessStartInfo(Path.Combine(Folder, "DEXIS.exe"), $"/capture \"{last}, {first} ({id})\"") { UseShellExecute = false });
            return 0;
        }

        /// <summary>A little-endian TIFF: 8-bit grey, one strip, with the two DEXIS tags.</summary>
        private static void WriteImage(string patient)
        {
            const int width = 480, height = 640;
            string images = Path.Combine(Folder, "Images");
            Directory.CreateDirectory(images);
            byte[] patientTag = Encoding.ASCII.GetBytes(patient + "\0");

            var entries = new List<(ushort Tag, ushort Type, uint Count, uint Value)>();
            uint patientAt = 8, pixelsAt = patientAt + (uint)patientTag.Length + (uint)(patientTag.Length % 2);
            uint ifdAt = pixelsAt + width * height;
            entries.Add((256, 3, 1, width));
            entries.Add((257, 3, 1, height));
            entries.Add((258, 3, 1, 8));
            entries.Add((259, 3, 1, 1));
            entries.Add((262, 3, 1, 1));
            entries.Add((273, 4, 1, pixelsAt));
            entries.Add((277, 3, 1, 1));
            entries.Add((278, 3, 1, height));
            entries.Add((279, 4, 1, width * height));
            entries.Add((1797, 2, (uint)patientTag.Length, patientAt));
            entries.Add((1810, 4, 1, 908));

            string path = Path.Combine(images, $"{patient.GetHashCode():X8}_{DateTime.Now:HHmmssfff}.tif");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("II"));
                writer.Write((ushort)42);
                writer.Write(ifdAt);
                writer.Write(patientTag);
                if (patientTag.Length % 2 == 1)
                {
                    writer.Write((byte)0);
                }

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        writer.Write((byte)(50 + (x + y) * 150 / (width + height) + ((x / 40 + y / 40) % 2) * 30));
                    }
                }

                writer.Write((ushort)entries.Count);
                foreach (var entry in entries)
                {
                    writer.Write(entry.Tag);
                    writer.Write(entry.Type);
                    writer.Write(entry.Count);
                    if (entry.Type == 3)
                    {
                        writer.Write((ushort)entry.Value);
                        writer.Write((ushort)0);
                    }
                    else
                    {
                        writer.Write(entry.Value);
                    }
                }

                writer.Write(0u);
            }
        }
    }
}
