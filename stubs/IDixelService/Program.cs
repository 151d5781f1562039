// Stand-in for the J. Morita i-Dixel service: IDixelService.exe <address>, e.g.
// http://127.0.0.1:8077/idixel/. There is no X-ray unit here. PUT patients/<id> opens or creates
// the patient (kept in memory, noted in IDixelPatients.txt); one second later the patient has
// one more image, as if taken in i-Dixel: a CT scan, whose 2D view joins the patient's images
// and which i-Dixel's 3D export writes to the patient's ExportFolder (<uid>/ with 8 DICOM CT
// slices, then <uid>.bmp, <uid>.txt and <uid>.ini with [Patient] ID and [Image] UID). GET patients/<id>/images lists the patient's images,
// GET images/<id>/diagnostic serves an image as a plain generated PNG, and
// POST patients/<id>/images/<image>/open opens one (noted in IDixelPatients.txt); an unknown
// patient or image answers 404.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace IDixelService
{
    internal static class Program
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly Dictionary<string, List<string>> Images = new Dictionary<string, List<string>>();
        private static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IDixelPatients.txt");
        private static int _imageNumber;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return 1;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(args[0].TrimEnd('/') + "/");
            listener.Start();
            string root = new Uri(args[0]).AbsolutePath.Trim('/');
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, root));
            }
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Substring(root.Length).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                string method = context.Request.HttpMethod;
                lock (Images)
                {
                    if (method == "PUT" && path.Length == 2 && path[0] == "patients")
                    {
                        var patient = (Dictionary<string, object>)Json.DeserializeObject(new StreamReader(context.Request.InputStream).ReadToEnd());
                        File.AppendAllText(Log, $"{path[1]}|{patient["LastName"]}|{patient["FirstName"]}|{patient["BirthDate"]}\n");
                        if (!Images.ContainsKey(path[1]))
                        {
                            Images[path[1]] = new List<string>();
                        }

                        string patientId = path[1], exportFolder = patient.ContainsKey("ExportFolder") ? (string)patient["ExportFolder"] : null;
                        ThreadPool.QueueUserWorkItem(_ => TakeImage(patientId, exportFolder));
                        Send(context, 200, "application/json", "{}");
                    }
                    else if (method == "GET" && path.Length == 3 && path[0] == "patients" && path[2] == "images" && Images.ContainsKey(path[1]))
                    {
                        Send(context, 200, "application/json", Json.Serialize(Images[path[1]].Select(id => new { ImageId = id, ToothNumbers = new int[0] })));
                    }
                    else if (method == "GET" && path.Length == 3 && path[0] == "images" && path[2] == "diagnostic" && Images.Values.Any(list => list.Contains(path[1])))
                    {
                        context.Response.ContentType = "image/png";
                        byte[] body = Image();
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    else if (method == "POST" && path.Length == 5 && path[0] == "patients" && path[4] == "open" && Images.ContainsKey(path[1]) && Images[path[1]].Contains(path[3]))
                    {
                        File.AppendAllText(Log, $"{path[1]}|open|{path[3]}\n");
                        Send(context, 200, "application/json", "{}");
                    }
                    else
                    {
                        Send(context, 404, "text/plain", "Unknown patient, image or request.");
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    Send(context, 500, "text/plain", exception.Message);
                }
                catch (ObjectDisposedException)
                {
                    // The listener has answered already.
                }
            }
        }

        private static void TakeImage(string patientId, string exportFolder)
        {
            Thread.Sleep(1000);
            string imageId;
            lock (Images)
            {
                imageId = "IDX" + ++_imageNumber;
                Images[patientId].Add(imageId);
            }

            if (Directory.Exists(exportFolder))
            {
                Export(patientId, imageId, exportFolder);
            }
        }

        /// <summary>The volume's folder is written aside and moved in whole; the INI comes last.</summary>
        private static void Export(string patientId, string imageId, string exportFolder)
        {
            string uid = "1.2.392.200036.9163." + imageId.Substring(3), temp = Path.Combine(Path.GetDirectoryName(exportFolder.TrimEnd('/')), "." + uid);
            Directory.CreateDirectory(temp);
            for (int slice = 0; slice < 8; slice++)
            {
                File.WriteAllBytes(Path.Combine(temp, $"CT{slice + 1:D3}.dcm"), Slice(patientId, slice));
            }

            Directory.Move(temp, Path.Combine(exportFolder, uid));
            using (var bitmap = new Bitmap(new MemoryStream(Image())))
            {
                bitmap.Save(Path.Combine(exportFolder, uid + ".bmp"), ImageFormat.Bmp);
            }

            File.WriteAllText(Path.Combine(exportFolder, uid + ".txt"), $"CT {uid}\r\n");
            File.WriteAllText(Path.Combine(exportFolder, uid + ".ini"), $"[Patient]\r\nID={patientId}\r\n[Image]\r\nUID={uid}\r\n");
        }

        /// <summary>One 16-bit CT slice (64 x 64) of a sphere, implicit VR little endian without a preamble.</summary>
        private static byte[] Slice(string id, int slice)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Text(writer, 0x0008, 0x0060, "CT");
            Text(writer, 0x0010, 0x0020, id);
            Text(writer, 0x0020, 0x0013, (slice + 1).ToString());
            Element(writer, 0x0028, 0x0002, BitConverter.GetBytes((ushort)1));
            Text(writer, 0x0028, 0x0004, "MONOCHROME2");
            foreach (var value in new[] { new[] { 0x0010, 64 }, new[] { 0x0011, 64 }, new[] { 0x0100, 16 }, new[] { 0x0101, 16 }, new[] { 0x0102, 15 }, new[] { 0x0103, 0 } })
            {
                Element(writer, 0x0028, value[0], BitConverter.GetBytes((ushort)value[1]));
            }

            var voxels = new byte[64 * 64 * 2];
            for (int i = 0; i < 64 * 64; i++)
            {
                int dx = i % 64 - 32, dy = i / 64 - 32, dz = (slice - 4) * 4;
                BitConverter.GetBytes((ushort)(dx * dx + dy * dy + dz * dz < 22 * 22 ? 1700 : 70)).CopyTo(voxels, i * 2);
            }

            Element(writer, 0x7FE0, 0x0010, voxels);
            return stream.ToArray();
        }

        private static void Text(BinaryWriter writer, int group, int element, string value)
        {
            Element(writer, group, element, Encoding.ASCII.GetBytes(value.Length % 2 == 1 ? value + " " : value));
        }

        private static void Element(BinaryWriter writer, int group, int element, byte[] value)
        {
            writer.Write((ushort)group);
            writer.Write((ushort)element);
            writer.Write(value.Length);
            writer.Write(value);
        }

        private static byte[] Image()
        {
            using (var bitmap = new Bitmap(400, 300, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int level = (x * 255 / bitmap.Width + y * 255 / bitmap.Height) / 2;
                        bitmap.SetPixel(x, y, Color.FromArgb(level, level, level));
                    }
                }

                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void Send(HttpListenerContext context, int status, string type, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
