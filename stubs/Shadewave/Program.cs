// Stand-in for the Shadewave web service: ShadewaveService.exe <address>, e.g.
// http://127.0.0.1:8870/. There is no shade camera here. POST swapi/ takes the SWDentrix
// calls: createSession (client code, patient id, first and last name; noted in
// ShadewavePatients.txt beside this program) answers a token and the session's page, and
// getImages waits up to 20 seconds for the session's images (ErrorCode 1 while there are none,
// 3 for an unknown session). Opening the session page (session/<token>) takes one plain
// generated shade photo (JPEG) a second later, in a new case; case/<id> is the case's page
// (noted in ShadewavePatients.txt).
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

namespace Shadewave
{
    internal static class Program
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, List<string>> Sessions = new Dictionary<string, List<string>>();
        private static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShadewavePatients.txt");
        private static string _address;
        private static int _caseNumber;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return 1;
            }

            _address = args[0].TrimEnd('/') + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(_address);
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                switch (path[0])
                {
                    case "swapi":
                        var request = Json.Deserialize<Dictionary<string, object>>(new StreamReader(context.Request.InputStream).ReadToEnd());
                        var parameters = ((System.Collections.IEnumerable)request["parameters"]).Cast<string>().ToArray();
                        object answer = (string)request["methodName"] == "createSession" ? CreateSession(parameters) : GetImages(parameters[0]);
                        Send(context, "application/json", Encoding.UTF8.GetBytes(Json.Serialize(answer)));
                        return;
                    case "session":
                        OpenSession(path[1]);
                        Send(context, "text/html", Encoding.UTF8.GetBytes("<html><body>Shadewave session</body></html>"));
                        return;
                    case "case":
                        File.AppendAllText(Log, $"case|{path[1]}\n");
                        Send(context, "text/html", Encoding.UTF8.GetBytes($"<html><body>Shadewave case {path[1]}</body></html>"));
                        return;
                    case "images":
                        Send(context, "image/jpeg", Photo());
                        return;
                    default:
                        context.Response.StatusCode = 404;
                        Send(context, "text/plain", Encoding.UTF8.GetBytes("Not found."));
                        return;
                }
            }
            catch (Exception exception)
            {
                context.Response.StatusCode = 500;
                Send(context, "text/plain", Encoding.UTF8.GetBytes(exception.Message));
            }
        }

        private static object CreateSession(string[] parameters)
        {
            if (parameters.Length != 4 || string.IsNullOrEmpty(parameters[1]))
            {
                return new { ErrorCode = "1" };
            }

            string token = Guid.NewGuid().ToString("N");
            lock (Lock)
            {
                Sessions[token] = new List<string>();
                File.AppendAllText(Log, $"{parameters[1]}|{parameters[3]}|{parameters[2]}\n");
            }

            return new { ErrorCode = "0", Data = new { Token = token, Url = _address + "session/" + token } };
        }

        /// <summary>The session's page: the user takes one shade photo.</summary>
        private static void OpenSession(string token)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(1000);
                lock (Lock)
                {
                    if (Sessions.ContainsKey(token))
                    {
                        Sessions[token].Add("SW" + ++_caseNumber);
                    }
                }
            });
        }

        private static object GetImages(string token)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < until)
            {
                lock (Lock)
                {
                    if (!Sessions.ContainsKey(token))
                    {
                        return new { ErrorCode = "3" };
                    }

                    if (Sessions[token].Count > 0)
                    {
                        var images = Sessions[token].Select(c => new { Url = _address + $"images/{token}/{c}.jpg", CaseUrl = _address + "case/" + c }).ToArray();
                        return new { ErrorCode = "0", Data = new { ImageList = images } };
                    }
                }

                Thread.Sleep(100);
            }

            return new { ErrorCode = "1" };
        }

        private static byte[] Photo()
        {
            using (var bitmap = new Bitmap(400, 300, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(230 - y / 6, 220 - y / 5, 190 - x / 10));
                    }
                }

                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static void Send(HttpListenerContext context, string type, byte[] body)
        {
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
