// Stand-in for the J. Morita i-Dixel service: IDixelService.exe <address>, e.g.
// http://127.0.0.1:8077/idixel/. There is no X-ray unit here. PUT patients/<id> opens or creates
// the patient (kept in memory, noted in IDixelPatients.txt); one second later the patient has
// one more image, as if taken in i-Dixel. GET patients/<id>/images lists the patient's images,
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

                        string patientId = path[1];
                        ThreadPool.QueueUserWorkItem(_ => TakeImage(patientId));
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

        private static void TakeImage(string patientId)
        {
            Thread.Sleep(1000);
            lock (Images)
            {
                Images[patientId].Add("IDX" + ++_imageNumber);
            }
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
