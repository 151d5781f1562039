// Stand-in for the DS Core web API: DSCoreService.exe <address> <api key>, e.g.
// http://127.0.0.1:8872/ key. There is no intraoral scanner here. Every call needs the x-api-key
// header. v1beta/fhir/Patient?cardIDs=<id> searches the patients by card id and POST
// v1beta/fhir/Patient creates one (noted in DSCorePatients.txt beside this program); a patient
// found or created gets one new digital impression a second later (the dentist scans).
// v1beta/digitalImpressions?filter=patient.id=<id> lists a patient's impressions, and
// v1beta/digitalImpressions/<n>/content?fileType=STL|PLY is a zip with the plain generated
// model. Any other page (the DS Core app in the browser) is noted in DSCorePatients.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using StandIns.Shared;
using static StandIns.Shared.LoopbackService;

namespace DSCore
{
    internal static class Program
    {
        private static readonly object Lock = new object();
        private static readonly List<Dictionary<string, object>> Patients = new List<Dictionary<string, object>>();
        private static readonly List<Dictionary<string, object>> Impressions = new List<Dictionary<string, object>>();
        private static readonly PatientsLog Log = new PatientsLog("DSCorePatients.txt");
        private static string _address, _apiKey;

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                return 1;
            }

            _address = args[0].TrimEnd('/') + "/";
            _apiKey = args[1];
            Run(_address, Answer);
            return 0;
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string path = request.Url.AbsolutePath.Trim('/');
                if (!path.StartsWith("v1beta/"))
                {
                    Log.Note($"app|{request.Url}");
                    Send(context, 200, "text/html", "<html><body>DS Core</body></html>");
                }
                else if (request.Headers["x-api-key"] != _apiKey)
                {
                    Send(context, 401, "application/json", "{\"message\":\"Invalid API key.\"}");
                }
                else if (path == "v1beta/fhir/Patient" && request.HttpMethod == "POST")
                {
                    SendJson(context, CreatePatient(Json.Deserialize<Dictionary<string, object>>(new StreamReader(request.InputStream).ReadToEnd())));
                }
                else if (path == "v1beta/fhir/Patient")
                {
                    SendJson(context, SearchPatients(request.QueryString["cardIDs"]));
                }
                else if (path == "v1beta/digitalImpressions")
                {
                    string patientId = (request.QueryString["filter"] ?? string.Empty).Replace("patient.id=", string.Empty);
                    lock (Lock)
                    {
                        var impressions = Impressions.Where(i => (string)((Dictionary<string, object>)i["patient"])["id"] == patientId).ToArray();
                        SendJson(context, new { digitalImpressions = impressions, totalSize = impressions.Length });
                    }
                }
                else if (path.StartsWith("v1beta/digitalImpressions/") && path.EndsWith("/content"))
                {
                    string fileType = request.QueryString["fileType"];
                    int number = int.Parse(path.Split('/')[2]);
                    if (number > Impressions.Count || (fileType != "STL" && fileType != "PLY"))
                    {
                        Send(context, 404, "text/plain", "Not found.");
                        return;
                    }

                    Send(context, 200, "application/zip", OneFileZip.Make($"impression-{number}.{fileType.ToLower()}", fileType == "STL" ? Stl() : Ply()));
                }
                else
                {
                    Send(context, 404, "text/plain", "Not found.");
                }
            }
            catch (Exception exception)
            {
                Send(context, 500, "text/plain", exception.Message);
            }
        }

        private static object SearchPatients(string cardId)
        {
            lock (Lock)
            {
                var found = Patients.Where(p => ((object[])p["identifier"]).Cast<Dictionary<string, object>>().Any(i => (string)i["system"] == "CardID" && (string)i["value"] == cardId)).ToArray();
                foreach (var patient in found)
                {
                    Scan((string)patient["id"]);
                }

                return new { type = "searchset", total = found.Length, entry = found.Select(p => new { resource = p }).ToArray(), link = new object[0] };
            }
        }

        private static object CreatePatient(Dictionary<string, object> request)
        {
            lock (Lock)
            {
                var patient = new Dictionary<string, object>
                {
                    ["id"] = "P" + (Patients.Count + 1), ["name"] = request["name"], ["birthDate"] = request["birthDate"],
                    ["gender"] = request["gender"], ["identifier"] = ((System.Collections.IEnumerable)request["identifier"]).Cast<object>().ToArray()
                };
                Patients.Add(patient);
                var name = (Dictionary<string, object>)((System.Collections.IEnumerable)request["name"]).Cast<object>().First();
                Log.Note($"{patient["id"]}|{name["family"]}|{((System.Collections.IEnumerable)name["given"]).Cast<object>().First()}|{request["birthDate"]}");
                Scan((string)patient["id"]);
                return patient;
            }
        }

        /// <summary>One new digital impression of the patient, a second later.</summary>
        private static void Scan(string patientId)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(1000);
                lock (Lock)
                {
                    int number = Impressions.Count + 1;
                    Impressions.Add(new Dictionary<string, object>
                    {
                        ["name"] = "impression-" + number, ["device"] = "Stand-in scanner", ["contentUri"] = $"digitalImpressions/{number}/content",
                        ["supportedFileTypes"] = new[] { "STL", "PLY" }, ["createTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                        ["patient"] = new Dictionary<string, object> { ["id"] = patientId }
                    });
                }
            });
        }

        /// <summary>A square pyramid, 10 mm wide.</summary>
        private static readonly double[][] Corners = { new[] { 0.0, 0, 0 }, new[] { 10.0, 0, 0 }, new[] { 10.0, 10, 0 }, new[] { 0.0, 10, 0 }, new[] { 5.0, 5, 8 } };
        private static readonly int[][] Faces = { new[] { 0, 2, 1 }, new[] { 0, 3, 2 }, new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } };

        private static byte[] Stl()
        {
            var stl = new StringBuilder("solid impression\n");
            foreach (int[] face in Faces)
            {
                stl.Append("facet normal 0 0 0\nouter loop\n");
                stl.Append(string.Concat(face.Select(c => $"vertex {Corners[c][0]} {Corners[c][1]} {Corners[c][2]}\n")));
                stl.Append("endloop\nendfacet\n");
            }

            return Encoding.ASCII.GetBytes(stl.Append("endsolid impression\n").ToString());
        }

        private static byte[] Ply()
        {
            var ply = new StringBuilder($"ply\nformat ascii 1.0\nelement vertex {Corners.Length}\nproperty float x\nproperty float y\nproperty float z\nelement face {Faces.Length}\nproperty list uchar int vertex_indices\nend_header\n");
            ply.Append(string.Concat(Corners.Select(c => $"{c[0]} {c[1]} {c[2]}\n")));
            ply.Append(string.Concat(Faces.Select(f => $"3 {f[0]} {f[1]} {f[2]}\n")));
            return Encoding.ASCII.GetBytes(ply.ToString());
        }
    }
}
