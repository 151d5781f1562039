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
using System.Threading;
using StandIns.Shared;
using static StandIns.Shared.LoopbackService;

namespace IDixelService
{
    internal static class Program
    {
        private static readonly Dictionary<string, List<string>> Images = new Dictionary<string, List<string>>();
        private static readonly PatientsLog Log = new PatientsLog("IDixelPatients.txt");
        private static int _imageNumber;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return 1;
            }

            string root = new Uri(args[0]).AbsolutePath.Trim('/');
            Run(args[0], context => Answer(context, root));
            return 0;
        }

        private static void Answer(HttpListenerContext context, string root)
        {
            try
            {
                string[] path = Parts(context, root);
                string method = context.Request.HttpMethod;
                lock (Images)
                {
                    if (method == "PUT" && path.Length == 2 && path[0] == "patients")
                    {
                        var patient = (Dictionary<string, object>)Json.DeserializeObject(new StreamReader(context.Request.InputStream).ReadToEnd());
                        Log.Note($"{path[1]}|{patient["LastName"]}|{patient["FirstName"]}|{patient["BirthDate"]}");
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
                        Log.Note($"{path[1]}|open|{path[3]}");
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
                SendError(context, exception);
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
            for (int slice = 0; slice < CtSlice.Slices; slice++)
            {
                File.WriteAllBytes(Path.Combine(temp, $"CT{slice + 1:D3}.dcm"), CtSlice.Write(patientId, null, slice, 22, 1700, 70));
            }

            Directory.Move(temp, Path.Combine(exportFolder, uid));
            using (var bitmap = new Bitmap(new MemoryStream(Image())))
            {
                bitmap.Save(Path.Combine(exportFolder, uid + ".bmp"), ImageFormat.Bmp);
            }

            File.WriteAllText(Path.Combine(exportFolder, uid + ".txt"), $"CT {uid}\r\n");
            File.WriteAllText(Path.Combine(exportFolder, uid + ".ini"), $"[Patient]\r\nID={patientId}\r\n[Image]\r\nUID={uid}\r\n");
        }

        private static byte[] Image()
        {
            return GeneratedImage.Make(400, 300, ImageFormat.Png, (x, y) =>
            {
                int level = (x * 255 / 400 + y * 255 / 300) / 2;
                return Color.FromArgb(level, level, level);
            });
        }
    }
}
