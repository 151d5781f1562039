// Stand-in for the iTero third-party API with its OAuth2 sign-in: ITeroService.exe <address>
// <client id> <client secret>, e.g. http://127.0.0.1:8871/ agent secret. There is no scanner
// here. oauth2/authorize is the sign-in page (it shows a new code); oauth2/token gives tokens to
// the registered client for such a code or a refresh token (the stand-in keeps no sign-ins, so
// any refresh token is taken). api/third-party/... needs the bearer token: related-accounts (one
// account, 1001), pair-account, unpair-account, practice-configuration (one doctor, D1),
// scan-request for the paired account (the patient is noted in ITeroPatients.txt beside this
// program; the order is "Completed" a second later), orders/<rx id> and
// order/<id>/download/IDE|SCREEN_CAPTURE (a zip with a plain generated STL model or PNG
// screen capture). viewer/<id> is the order's page (noted in ITeroPatients.txt).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using StandIns.Shared;
using static StandIns.Shared.LoopbackService;

namespace ITero
{
    /// <summary>
    /// Answer routes each request by its path: the sign-in page and the token endpoint are open,
    /// viewer pages are only logged, and every api/third-party call first needs a bearer token held
    /// in Tokens. Codes, Tokens, Orders, Completed and the order counter are shared by request
    /// threads and a pool thread, so each read or write of them takes Lock. A sign-in code is spent
    /// by the one token request that removes it from Codes. A scan-request numbers its order from
    /// 5001 up and maps RX&lt;number&gt; to it; a pool thread adds that order to Completed a second
    /// later. Only from then does orders/&lt;rx id&gt; report Completed and
    /// order/&lt;id&gt;/download serve the zip.
    /// </summary>
    internal static class Program
    {
        private const int AccountId = 1001;
        private static readonly object Lock = new object();
        private static readonly HashSet<string> Codes = new HashSet<string>(), Tokens = new HashSet<string>();
        private static readonly Dictionary<string, int> Orders = new Dictionary<string, int>();
        private static readonly HashSet<int> Completed = new HashSet<int>();
        private static readonly PatientsLog Log = new PatientsLog("ITeroPatients.txt");
        private static string _address, _clientId, _clientSecret;
        private static int _orderNumber = 5000;

        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                return 1;
            }

            _address = args[0].TrimEnd('/') + "/";
            _clientId = args[1];
            _clientSecret = args[2];
            Run(_address, Answer);
            return 0;
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                if (path == "oauth2/authorize")
                {
                    string code = NewToken(Codes);
                    Send(context, 200, "text/html", $"<html><body>Authorization code: {code}</body></html>");
                }
                else if (path == "oauth2/token")
                {
                    Token(context, HttpUtility.ParseQueryString(body));
                }
                else if (path.StartsWith("viewer/"))
                {
                    Log.Note($"view|{path.Substring(7)}");
                    Send(context, 200, "text/html", "<html><body>iTero viewer</body></html>");
                }
                else if (!path.StartsWith("api/third-party/"))
                {
                    Send(context, 404, "text/plain", "Not found.");
                }
                else if (!IsSignedIn(context.Request.Headers["Authorization"]))
                {
                    Send(context, 401, "text/plain", "Unauthorized.");
                }
                else
                {
                    Api(context, path.Substring(16), body);
                }
            }
            catch (Exception exception)
            {
                Send(context, 500, "text/plain", exception.Message);
            }
        }

        private static void Token(HttpListenerContext context, System.Collections.Specialized.NameValueCollection form)
        {
            bool granted;
            lock (Lock)
            {
                granted = form["client_id"] == _clientId && form["client_secret"] == _clientSecret &&
                          (form["grant_type"] == "refresh_token" || (form["grant_type"] == "authorization_code" && Codes.Remove(form["code"] ?? string.Empty)));
            }

            if (granted)
            {
                SendJson(context, TokenSet());
            }
            else
            {
                Send(context, 400, "application/json", "{\"error\":\"invalid_grant\"}");
            }
        }

        private static void Api(HttpListenerContext context, string call, string body)
        {
            string[] parts = call.Split('/');
            switch (parts[0] + "/" + parts[1])
            {
                case "v1/related-accounts":
                    SendJson(context, new { Data = new[] { new { AccountId, AccountName = "Stand-in practice" } } });
                    return;
                case "v1/pair-account":
                    SendJson(context, new { Data = new { OAuthResponse = TokenSet() } });
                    return;
                case "v1/unpair-account":
                    SendJson(context, new { });
                    return;
                case "v2/practice-configuration":
                    SendJson(context, new { Data = new { Doctors = new[] { new { DoctorId = "D1", DoctorName = "Dr. Stand-in" } } } });
                    return;
                case "v2/scan-request":
                    var request = Json.Deserialize<Dictionary<string, object>>(body);
                    if (Convert.ToInt32(request["CompanyId"]) != AccountId)
                    {
                        Send(context, 400, "text/plain", "The account is not paired.");
                        return;
                    }

                    string rxId;
                    int orderId;
                    lock (Lock)
                    {
                        orderId = ++_orderNumber;
                        rxId = "RX" + orderId;
                        Orders[rxId] = orderId;
                        Log.Note($"{request["PatientChartNumber"]}|{request["PatientLastName"]}|{request["PatientFirstName"]}|{request["DateOfBirth"]}|{request["DoctorId"]}");
                    }

                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        Thread.Sleep(1000);
                        lock (Lock)
                        {
                            Completed.Add(orderId);
                        }
                    });
                    SendJson(context, new { Data = rxId });
                    return;
                case "v2/orders":
                    lock (Lock)
                    {
                        if (!Orders.TryGetValue(parts[2], out orderId))
                        {
                            Send(context, 404, "text/plain", "No such order.");
                            return;
                        }

                        SendJson(context, new { Data = new { OrderId = orderId, Status = Completed.Contains(orderId) ? "Completed" : "New", ViewerUrl = _address + "viewer/" + orderId } });
                    }

                    return;
                case "v2/order":
                    orderId = int.Parse(parts[2]);
                    lock (Lock)
                    {
                        if (!Completed.Contains(orderId) || parts.Length != 5)
                        {
                            Send(context, 404, "text/plain", "No such scan.");
                            return;
                        }
                    }

                    Send(context, 200, "application/zip", Zip(orderId, parts[4] == "IDE"));
                    return;
                default:
                    Send(context, 404, "text/plain", "Not found.");
                    return;
            }
        }

        private static bool IsSignedIn(string authorization)
        {
            lock (Lock)
            {
                return authorization != null && authorization.StartsWith("Bearer ") && Tokens.Contains(authorization.Substring(7));
            }
        }

        private static object TokenSet()
        {
            return new { access_token = NewToken(Tokens), refresh_token = Guid.NewGuid().ToString("N"), token_type = "Bearer", expires_in = 3600 };
        }

        private static string NewToken(HashSet<string> tokens)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (Lock)
            {
                tokens.Add(token);
            }

            return token;
        }

        /// <summary>The scan's asset: a cube model (IDE) or a screen capture.</summary>
        private static byte[] Zip(int orderId, bool model)
        {
            return OneFileZip.Make(model ? $"{orderId}.stl" : $"{orderId}_capture.png", model ? Cube() : Capture());
        }

        private static byte[] Cube()
        {
            var stl = new StringBuilder("solid scan\n");
            int[][] faces = { new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 }, new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 }, new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 } };
            foreach (int[] face in faces)
            {
                foreach (int[] triangle in new[] { new[] { face[0], face[1], face[2] }, new[] { face[0], face[2], face[3] } })
                {
                    stl.Append("facet normal 0 0 0\nouter loop\n");
                    foreach (int corner in triangle)
                    {
                        stl.Append($"vertex {(corner & 1) * 10} {(corner >> 1 & 1) * 10} {(corner >> 2 & 1) * 10}\n");
                    }

                    stl.Append("endloop\nendfacet\n");
                }
            }

            return Encoding.ASCII.GetBytes(stl.Append("endsolid scan\n").ToString());
        }

        private static byte[] Capture()
        {
            return GeneratedImage.Make(320, 240, ImageFormat.Png, (x, y) => Color.FromArgb(240 - y / 2, 200 - x / 4, 200));
        }
    }
}
