// Stand-in for the DTX Studio Bridge service: DtxStudioBridge.exe <address>, e.g.
// http://127.0.0.1:4433/. There is no camera here. It answers the connect handshake (any
// bearer token), lists one intraoral camera (IOCAMERA, serial DTX-STANDIN), reserves and
// releases it, and after an acquire request reports one plain generated 640 x 480 image on the
// long poll a second later (imageReady.notification); the image is served as PNG. Polls without
// news answer keepAlive.notification after 20 seconds.
// The OPP patient operations on the same message address: updatePatient.request selects the
// patient (created with createIfMissing, else returnCode 2 for an unknown one; noted in
// DtxPatients.txt beside this program), images.request lists the patient's images,
// ctData.request and surfaces.request its CT and surface scans (each with a PNG preview), and
// acquire.request of the "acquisition" contract opens the acquisition on the kind of data last
// listed for the patient, which gives it one new image, CT scan or surface scan a second later,
// and viewImage.request opens one of the patient's images (noted in DtxPatients.txt; returnCode 2
// for an image the patient does not have).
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

namespace DtxStudioBridge
{
    internal static class Program
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, List<string>> PatientImages = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, List<string>> PatientScans = new Dictionary<string, List<string>>();
        private static readonly Dictionary<string, string> LastListed = new Dictionary<string, string>();
        private static readonly PatientsLog PatientLog = new PatientsLog("DtxPatients.txt");
        private static string _address;
        private static DateTime? _imageAt;
        private static int _imageNumber;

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
                string path = context.Request.Url.AbsolutePath.Trim('/');
                if (path.StartsWith("images/"))
                {
                    Send(context, 200, "image/png", Image());
                    return;
                }

                object answer = path == "poll" ? Poll() : Message(path, new StreamReader(context.Request.InputStream).ReadToEnd());
                SendJson(context, answer);
            }
            catch (Exception exception)
            {
                Send(context, 500, "text/plain", exception.Message);
            }
        }

        private static object Message(string path, string body)
        {
            dynamic request = Json.DeserializeObject(body);
            string operation = request["message"]["operation"];
            string contract = request["message"]["contract"];
            object message;
            if (contract == "patient" || contract == "acquisition" || contract == "viewer")
            {
                return new { header = new { version = 1 }, message = PatientMessage(request["message"]) };
            }

            switch (operation)
            {
                case "challenge.request":
                    message = new { contract, operation = "challenge.response", returnCode = 0, challenge = Guid.NewGuid().ToString("N") };
                    break;
                case "connect.request":
                    message = new { contract, operation = "connect.response", returnCode = 0, messageURL = _address + "messages" };
                    break;
                case "deviceList.request":
                    message = new
                    {
                        contract, operation = "deviceList.response", returnCode = 0,
                        devices = new[] { new { deviceType = "IOCAMERA", id = "iocamera-1", manufacturerName = "DTX stand-in", modelName = "Intraoral camera", serialNumber = "DTX-STANDIN" } }
                    };
                    break;
                case "reserve.request":
                    message = new { contract, operation = "reserve.response", returnCode = 0, pollURL = _address + "poll" };
                    break;
                case "pendingImages.request":
                    message = new { contract, operation = "pendingImages.response", returnCode = 0, images = new object[0] };
                    break;
                case "acquire.request":
                    lock (Lock)
                    {
                        _imageAt = DateTime.Now.AddSeconds(1);
                    }

                    message = new { contract, operation = "acquire.response", returnCode = 0 };
                    break;
                case "release.request":
                    message = new { contract, operation = "release.response", returnCode = 0 };
                    break;
                default:
                    message = new { contract, operation, returnCode = 1, returnMessage = "Unknown operation." };
                    break;
            }

            return new { header = new { version = 1 }, message };
        }

        /// <summary>The OPP web API operations, on the patients' images kept here.</summary>
        private static object PatientMessage(Dictionary<string, object> request)
        {
            string contract = (string)request["contract"], operation = (string)request["operation"], response = operation.Replace(".request", ".response");
            var patient = request.ContainsKey("patient") ? (Dictionary<string, object>)request["patient"] : null;
            string patientId = (string)(patient != null ? patient["id"] : request["patientId"]);
            lock (Lock)
            {
                if (!PatientImages.ContainsKey(patientId ?? string.Empty))
                {
                    if (operation != "updatePatient.request" || !(bool)request["createIfMissing"])
                    {
                        return new { contract, operation = response, returnCode = 2, returnMessage = "Unknown patient." };
                    }

                    PatientImages[patientId] = new List<string>();
                    PatientScans[patientId] = new List<string>();
                }

                List<string> images = PatientImages[patientId];
                switch (operation)
                {
                    case "updatePatient.request":
                        PatientLog.Note($"{patientId}|{patient["lastName"]}|{patient["firstName"]}|{patient["birthdate"]}");
                        return new { contract, operation = response, returnCode = 0 };
                    case "images.request":
                        LastListed[patientId] = "opp-";
                        return new { contract, operation = response, returnCode = 0, images = images.Select(id => new { id, URL = _address + $"images/{id}.png", toothNumbers = new int[0] }).ToArray() };
                    case "ctData.request":
                    case "surfaces.request":
                        string kind = LastListed[patientId] = operation == "ctData.request" ? "ct-" : "surface-";
                        var scans = PatientScans[patientId].Where(id => id.StartsWith(kind));
                        return new { contract, operation = response, returnCode = 0, scans = scans.Select(id => new { id, previewURL = _address + $"images/{id}.png", toothNumbers = new int[0] }).ToArray() };
                    case "acquire.request":
                        string listed = LastListed.TryGetValue(patientId, out string last) ? last : "opp-";
                        List<string> taken = listed == "opp-" ? images : PatientScans[patientId];
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            Thread.Sleep(1000);
                            lock (Lock)
                            {
                                taken.Add(listed + ++_imageNumber);
                            }
                        });
                        return new { contract, operation = response, returnCode = 0 };
                    case "viewImage.request":
                        if (!images.Contains((string)request["imageId"]))
                        {
                            return new { contract, operation = response, returnCode = 2, returnMessage = "Unknown image." };
                        }

                        PatientLog.Note($"{patientId}|view|{request["imageId"]}");
                        return new { contract, operation = response, returnCode = 0 };
                    default:
                        return new { contract, operation = response, returnCode = 1, returnMessage = "Unknown operation." };
                }
            }
        }

        /// <summary>Waits up to 20 seconds for the acquired image.</summary>
        private static object Poll()
        {
            return LongPoll(Lock, () =>
            {
                if (_imageAt.HasValue && DateTime.Now >= _imageAt.Value)
                {
                    _imageAt = null;
                    _imageNumber++;
                    var image = new
                    {
                        id = "image-" + _imageNumber, deviceId = "iocamera-1", size = new { width = 640, height = 480 },
                        imagerPixelSpacing = new { row = 0.05, column = 0.05 }, URL = _address + $"images/{_imageNumber}.png"
                    };
                    return new { header = new { version = 1 }, message = new { contract = "device.iocamera", operation = "imageReady.notification", returnCode = 0, image } };
                }

                return null;
            }) ?? new { header = new { version = 1 }, message = new { contract = "device.iocamera", operation = "keepAlive.notification", returnCode = 0 } };
        }

        private static byte[] Image()
        {
            return GeneratedImage.Make(640, 480, ImageFormat.Png, (x, y) => Color.FromArgb(200 - y / 4, 120 + x / 8, 110 + (x + y) / 20));
        }
    }
}
