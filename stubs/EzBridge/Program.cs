// Stand-in for Vatech EzBridge and the EzDent service it works with; there is no X-ray unit here.
// The patients and their images are files under EzBridgeData/ beside this program.
// - EzBridge.exe --service <address>, e.g. http://127.0.0.1:8099/ezbridge/: the service. It answers
//   JSON with Result 0, or an error code: GET status; POST patients (PatientId, LastName,
//   FirstName, BirthDate, Gender; noted in EzBridgePatients.txt); GET patients/<id>/images (Images:
//   ImgFileName, ThmFileName, AcqMode, Modality); GET images/<file>/image and images/<file>/thumbnail
//   (Image; -1002 while the image is not written yet, -200200 for an unknown image); GET files/<name>.
// - EzBridge.exe /P <id> /A: acquires one plain generated intraoral image (PNG, with a thumbnail)
//   for the patient a second later; exit code 1 for an unknown patient.
// - EzBridge.exe /P <id> /V <file>: shows the patient's image (noted in EzBridgePatients.txt);
//   exit code 1 for an image the patient does not have.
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

namespace EzBridge
{
    internal static class Program
    {
        private const string ThumbnailSuffix = ".thm.png";
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EzBridgeData");
        private static readonly PatientsLog Log = new PatientsLog("EzBridgePatients.txt");

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--service")
            {
                Serve(args[1]);
            }

            if (args.Length < 3 || args[0] != "/P" || !Directory.Exists(PatientFolder(args[1])))
            {
                return 1;
            }

            if (args[2] == "/A")
            {
                Thread.Sleep(1000);
                string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png";
                string file = Path.Combine(PatientFolder(args[1]), name);
                File.WriteAllBytes(Path.ChangeExtension(file, ThumbnailSuffix), Image(80, 60));
                // Written under another name first: the service sees the image only once complete.
                File.WriteAllBytes(file + ".part", Image(640, 480));
                File.Move(file + ".part", file);
                return 0;
            }

            if (args[2] == "/V" && args.Length == 4 && File.Exists(Path.Combine(PatientFolder(args[1]), Path.GetFileName(args[3]))))
            {
                Log.Note($"{args[1]}|view|{args[3]}");
                return 0;
            }

            return 1;
        }

        private static string PatientFolder(string patientId)
        {
            return Path.Combine(Data, string.Concat(patientId.Split(Path.GetInvalidFileNameChars())));
        }

        private static void Serve(string address)
        {
            Directory.CreateDirectory(Data);
            string root = new Uri(address).AbsolutePath.Trim('/');
            Run(address, context => Answer(context, root));
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            try
            {
                string[] path = Parts(context, root);
                string method = context.Request.HttpMethod;
                if (method == "GET" && path.Length == 2 && path[0] == "files")
                {
                    string file = Directory.GetFiles(Data, Path.GetFileName(path[1]), SearchOption.AllDirectories).FirstOrDefault();
                    Send(context, file == null ? 404 : 200, "application/octet-stream", file == null ? new byte[0] : File.ReadAllBytes(file));
                }
                else
                {
                    object answer = Request(method, path, new StreamReader(context.Request.InputStream).ReadToEnd());
                    Send(context, answer == null ? 404 : 200, "application/json", answer == null ? "{}" : Json.Serialize(answer));
                }
            }
            catch (Exception exception)
            {
                SendError(context, exception);
            }
        }

        private static object Request(string method, string[] path, string body)
        {
            if (method == "GET" && path.Length == 1 && path[0] == "status")
            {
                return new { Result = 0 };
            }

            if (method == "POST" && path.Length == 1 && path[0] == "patients")
            {
                var patient = (Dictionary<string, object>)Json.DeserializeObject(body);
                string patientId = (string)patient["PatientId"];
                if (string.IsNullOrEmpty(patientId))
                {
                    return new { Result = -1001 };
                }

                Directory.CreateDirectory(PatientFolder(patientId));
                Log.Note($"{patientId}|{patient["LastName"]}|{patient["FirstName"]}|{patient["BirthDate"]}|{patient["Gender"]}");
                return new { Result = 0 };
            }

            if (method == "GET" && path.Length == 3 && path[0] == "patients" && path[2] == "images")
            {
                string folder = PatientFolder(path[1]);
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.png").Where(f => !f.EndsWith(ThumbnailSuffix)).OrderBy(f => f).ToArray() : new string[0];
                return new { Result = 0, Images = files.Select(ImageResult).ToArray() };
            }

            if (method == "GET" && path.Length == 3 && path[0] == "images" && (path[2] == "image" || path[2] == "thumbnail"))
            {
                string name = Path.GetFileName(path[1]);
                if (Directory.GetFiles(Data, name + ".part", SearchOption.AllDirectories).Any())
                {
                    return new { Result = -1002 };
                }

                string file = Directory.GetFiles(Data, name, SearchOption.AllDirectories).FirstOrDefault();
                return file == null ? (object)new { Result = -200200 } : new { Result = 0, Image = ImageResult(file) };
            }

            return null;
        }

        private static object ImageResult(string file)
        {
            return new { ImgFileName = Path.GetFileName(file), ThmFileName = Path.GetFileName(Path.ChangeExtension(file, ThumbnailSuffix)), AcqMode = string.Empty, Modality = "IO" };
        }

        private static byte[] Image(int width, int height)
        {
            return GeneratedImage.Make(width, height, ImageFormat.Png, (x, y) =>
            {
                int level = 40 + (x * 150 / width + y * 60 / height);
                return Color.FromArgb(level, level, level);
            });
        }
    }
}
