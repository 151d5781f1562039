// Stand-in for MAP2W.EXE, the SoPro PSPIX phosphor plate scanner program. There is no scanner
// here: started with /image_path <folder> /patient <name>, it "scans" one plate, writing a plain
// generated 8-bit image <id>.bmp, its 16-bit copy <id>.tif and then the description <id>.nfo
// into the folder, and stays open until "MAP2W.EXE /close" is run (or ten minutes pass).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace MAP2W
{
    internal static class Program
    {
        private static readonly string CloseFlag = Path.Combine(Path.GetTempPath(), "MAP2W.close");

        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0].Equals("/close", StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllText(CloseFlag, string.Empty);
                return 0;
            }

            int pathIndex = Array.FindIndex(args, a => a.Equals("/image_path", StringComparison.OrdinalIgnoreCase));
            if (pathIndex < 0 || pathIndex + 1 >= args.Length || !Directory.Exists(args[pathIndex + 1]))
            {
                return 1;
            }

            File.Delete(CloseFlag);
            string folder = args[pathIndex + 1];
            string id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string file8 = Path.Combine(folder, id + ".bmp");
            string file16 = Path.Combine(folder, id + ".tif");

            Thread.Sleep(500);
            using (var bitmap = new Bitmap(400, 600, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = 30 + (x * 200 / bitmap.Width + y / 20) % 200;
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                bitmap.Save(file8, ImageFormat.Bmp);
                bitmap.Save(file16, ImageFormat.Tiff);
            }

            File.WriteAllLines(Path.Combine(folder, id + ".nfo"), new[]
            {
                "[SENSOR]",
                "Serial=PSPIX-STANDIN",
                "Size=2",
                "[ACQUISITION]",
                "Resolution=HR",
                "PixelWidth=0.03",
                "File8=" + file8,
                "File16=" + file16
            });

            DateTime start = DateTime.Now;
            while (!File.Exists(CloseFlag) && DateTime.Now - start < TimeSpan.FromMinutes(10))
            {
                Thread.Sleep(200);
            }

            File.Delete(CloseFlag);
            return 0;
        }
    }
}
