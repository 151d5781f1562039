// Stand-in for the PreXion 3D Viewer: PreXion3DViewer.exe -l <user> -p <password> -OneInstance
// -pid <patient id>. There is no PreXion unit here. Its bridge folder is Shared/ beside itself,
// where a program leaves a request file (<time>.req: "id, first, last, gender, birth date,
// source"). With a request for the patient, it takes the request (deleting it), notes the patient
// in PreXionPatients.txt beside itself, "scans" a second later and exports the scan's plain
// generated JPEG thumbnail to Output/<id>/Thumbnail/<time>.jpeg beside itself, and exits.
// Without one it opens the patient (noted as open|<id>) and exits. Exit code 1 without -pid.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace PreXion
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory, log = Path.Combine(folder, "PreXionPatients.txt");
            int pid = Array.IndexOf(args, "-pid");
            if (pid < 0 || pid + 1 >= args.Length)
            {
                return 1;
            }

            string id = args[pid + 1], shared = Path.Combine(folder, "Shared");
            string request = Directory.Exists(shared)
                ? Directory.GetFiles(shared, "*.req").OrderBy(f => f).FirstOrDefault(f => File.ReadAllText(f).Split(',')[0].Trim() == id)
                : null;
            if (request == null)
            {
                File.AppendAllText(log, $"open|{id}{Environment.NewLine}");
                return 0;
            }

            string[] patient = File.ReadAllText(request).Split(',').Select(f => f.Trim()).ToArray();
            File.Delete(request);
            File.AppendAllText(log, string.Join("|", patient.Take(5)) + Environment.NewLine);
            Thread.Sleep(1000);
            string thumbnails = Directory.CreateDirectory(Path.Combine(folder, "Output", id, "Thumbnail")).FullName;
            using (var bitmap = new Bitmap(512, 512, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int dx = x - 256, dy = y - 256, gray = dx * dx + dy * dy < 180 * 180 ? 60 + (x ^ y) % 120 : 10;
                        bitmap.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                    }
                }

                bitmap.Save(Path.Combine(thumbnails, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpeg"), ImageFormat.Jpeg);
            }

            return 0;
        }
    }
}
