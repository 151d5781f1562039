// Stand-in for TwainNative.exe, the agent's TWAIN helper. There is no TWAIN here: one source,
// "Stand-in Scanner", is offered. "Enumerate" writes the source names to %TEMP%\TwainSources.txt;
// "<B|N><S|M><source>" transfers one (S) or two (M) plain generated 24-bit images as packed DIBs
// to %TEMP%\TwainNative<n>.dat (rows top-down for a buffered "B" transfer, bottom-up for a
// native "N" one) and exits with 1. An unknown source exits with 2, bad arguments with 3.
using System;
using System.IO;

namespace TwainNative
{
    internal static class Program
    {
        private const string SourceName = "Stand-in Scanner";
        private const int Width = 480, Height = 360;

        private static int Main(string[] args)
        {
            string temp = Path.GetTempPath();
            if (args.Length == 1 && args[0] == "Enumerate")
            {
                File.WriteAllLines(Path.Combine(temp, "TwainSources.txt"), new[] { SourceName });
                return 0;
            }

            string command = string.Join(" ", args);
            if (command.Length < 3 || "BN".IndexOf(command[0]) < 0 || "SM".IndexOf(command[1]) < 0)
            {
                return 3;
            }

            if (command.Substring(2).Trim() != SourceName)
            {
                return 2;
            }

            int count = command[1] == 'S' ? 1 : 2;
            for (int n = 0; n < count; n++)
            {
                // Written under another name first, so the agent never reads a partial file.
                string path = Path.Combine(temp, $"TwainNative{Guid.NewGuid():N}.dat");
                File.WriteAllBytes(path + ".part", CreateDib(command[0] == 'B', n));
                File.Move(path + ".part", path);
            }

            return 1;
        }

        /// <summary>A BITMAPINFOHEADER followed by 24-bit pixels: a gradient, shifted per image.</summary>
        private static byte[] CreateDib(bool topDown, int shift)
        {
            int stride = (Width * 3 + 3) & ~3;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(40);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(stride * Height);
            writer.Write(3780);
            writer.Write(3780);
            writer.Write(0);
            writer.Write(0);

            var row = new byte[stride];
            for (int line = 0; line < Height; line++)
            {
                // A bottom-up DIB stores the last picture row first.
                int y = topDown ? line : Height - 1 - line;
                for (int x = 0; x < Width; x++)
                {
                    byte v = (byte)((x + y + shift * 64) * 255 / (Width + Height + 128));
                    row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = v;
                }

                writer.Write(row);
            }

            return stream.ToArray();
        }
    }
}
