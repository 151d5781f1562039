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
using System.Threading;
using StandIns.Shared;
using static StandIns.Shared.LoopbackService;

namespace Shadewave
{
    internal static class Program
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, List<string>> Sessions = new Dictionary<string, List<string>>();
        private static readonly PatientsLog Log = new PatientsLog("ShadewavePatients.txt");
        private static string _address;
        private static int _caseNumber;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return 1;
            }

            _address = args[0].TrimEnd('/') + "/";
            Run(_address, Answer);
            return 0;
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
                        SendJson(context, answer);
                        return;
                    case "session":
                        OpenSession(path[1]);
                        Send(context, 200, "text/html", "<html><body>Shadewave session</body></html>");
                        return;
                    case "case":
                        Log.Note($"case|{path[1]}");
                        Send(context, 200, "text/html", $"<html><body>Shadewave case {path[1]}</body></html>");
                        return;
                    case "images":
                        Send(context, 200, "image/jpeg", Photo());
                        return;
                    default:
                        Send(context, 404, "text/plain", "Not found.");
                        return;
                }
            }
            catch (Exception exception)
            {
                Send(context, 500, "text/plain", exception.Message);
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
                Log.Note($"{parameters[1]}|{parameters[3]}|{parameters[2]}");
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
            return LongPoll(Lock, () =>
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

                return null;
            }) ?? new { ErrorCode = "1" };
        }

        private static byte[] Photo()
        {
            return GeneratedImage.Make(400, 300, ImageFormat.Jpeg, (x, y) => Color.FromArgb(230 - y / 6, 220 - y / 5, 190 - x / 10));
        }
    }
}
