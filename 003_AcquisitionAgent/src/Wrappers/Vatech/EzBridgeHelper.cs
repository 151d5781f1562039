using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Agent.Common;
using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.Vatech
{
    /// <summary>One image of a patient as the Vatech EzBridge service lists it.</summary>
    public class EzBridgeImageResult
    {
        /// <summary>The image's file name in EzDent; no extension for a CT volume.</summary>
        public string ImgFileName { get; set; }
        public string ThmFileName { get; set; }
        /// <summary>The acquisition mode: the teeth imaged, as FDI numbers.</summary>
        public string AcqMode { get; set; }
        public string Modality { get; set; }
    }

    /// <summary>
    /// Bridge to Vatech EzDent through the EzBridge program and its local service. The service
    /// answers JSON; a failure comes back as an error code that is thrown as "Value: code".
    /// Downloads go to the temp folder; a CT volume downloads as a folder of DICOM files.
    /// </summary>
    public static class EzBridgeHelper
    {
        private class EzBridgeResponse
        {
            public int Result { get; set; }
            public EzBridgeImageResult[] Images { get; set; }
            public EzBridgeImageResult Image { get; set; }
        }

        /// <summary>The EzBridge service address (AgentSettings.EzBridgeServiceUrl, on this machine).</summary>
        private static string ServiceUrl => AgentSettings.EzBridgeServiceUrl.TrimEnd('/');

        /// <summary>The EzBridge program (AgentSettings.EzBridgePath, else its place under Program Files).</summary>
        private static string ExecutablePath => string.IsNullOrEmpty(AgentSettings.EzBridgePath)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "VATECH", "EzBridge", "EzBridge.exe")
            : AgentSettings.EzBridgePath;

        public static void CreatePatient(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            var patient = new Dictionary<string, string>
            {
                { "PatientId", parameters.PreferredPatientId },
                { "LastName", parameters.LastName },
                { "FirstName", parameters.FirstName },
                { "BirthDate", parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd") : string.Empty },
                { "Gender", parameters.Gender ?? string.Empty }
            };

            Request(HttpMethod.Post, "/patients", MessageBroker.Serialize(patient), cancellationToken);
        }

        public static EzBridgeImageResult[] SearchImages(string patientId, CancellationToken cancellationToken)
        {
            return Request(HttpMethod.Get, $"/patients/{Uri.EscapeDataString(patientId)}/images", null, cancellationToken).Images ?? new EzBridgeImageResult[0];
        }

        /// <summary>Downloads the image; ImgFileName of the result is the local file (folder for a CT).</summary>
        public static EzBridgeImageResult DownloadImage(string imgFileName)
        {
            return Download(imgFileName, "image", r => r.ImgFileName, (r, path) => r.ImgFileName = path);
        }

        /// <summary>Downloads the image's thumbnail; ThmFileName of the result is the local file.</summary>
        public static EzBridgeImageResult DownloadThumbnail(string imgFileName)
        {
            return Download(imgFileName, "thumbnail", r => r.ThmFileName, (r, path) => r.ThmFileName = path);
        }

        /// <summary>Starts EzBridge on the patient to acquire and waits until its service answers.</summary>
        public static void StartEzBridge(string patientId, CancellationToken cancellationToken)
        {
            Start($"/P \"{patientId}\" /A");

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    Request(HttpMethod.Get, "/status", null, cancellationToken);
                    return;
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>Starts EzBridge on the patient showing one image.</summary>
        public static void StartEzBridge(string patientId, string imgFileName)
        {
            Start($"/P \"{patientId}\" /V \"{imgFileName}\"");
        }

        /// <summary>
        /// The universal tooth numbers of an acquisition mode's FDI teeth. Primary teeth (FDI
        /// quadrants 5 to 8) have no universal number and are left out, so a child's image before
        /// the permanent teeth (under 6 years at the date of birth) has none.
        /// </summary>
        public static int[] EzAcqModeToToothNumbers(string acqMode, long? dateOfBirth)
        {
            if (string.IsNullOrEmpty(acqMode))
            {
                return new int[0];
            }

            if (dateOfBirth.HasValue && dateOfBirth.Value.ToDateTimeFromEpochMilliseconds().AddYears(6) > DateTime.Now)
            {
                return new int[0];
            }

            var teeth = new List<int>();
            foreach (string part in acqMode.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part, out int fdi) && fdi / 10 >= 1 && fdi / 10 <= 4 && fdi % 10 >= 1 && fdi % 10 <= 8)
                {
                    int quadrant = fdi / 10, tooth = fdi % 10;
                    // Universal numbering runs 1-16 across the upper jaw from the patient's right
                    // and 17-32 back across the lower jaw from the left.
                    int universal = quadrant == 1 ? 9 - tooth : quadrant == 2 ? 8 + tooth : quadrant == 3 ? 25 - tooth : 24 + tooth;
                    teeth.Add(universal);
                }
            }

            return teeth.Distinct().ToArray();
        }

        private static void Start(string arguments)
        {
            if (!File.Exists(ExecutablePath))
            {
                throw new Exception("EzBridge is not installed: " + ExecutablePath);
            }

            Process.Start(new ProcessStartInfo(ExecutablePath, arguments) { UseShellExecute = false });
        }

        private static EzBridgeImageResult Download(string imgFileName, string kind, Func<EzBridgeImageResult, string> name, Action<EzBridgeImageResult, string> setName)
        {
            EzBridgeImageResult image = Request(HttpMethod.Get, $"/images/{Uri.EscapeDataString(imgFileName)}/{kind}", null, CancellationToken.None).Image;
            string target = Path.Combine(Path.GetTempPath(), "EzBridge_" + Path.GetFileName(name(image)));

            using (var httpClient = new HttpClient())
            {
                if (string.IsNullOrEmpty(Path.GetExtension(imgFileName)) && kind == "image")
                {
                    // A CT volume: the service lists its DICOM files, downloaded into one folder.
                    Directory.CreateDirectory(target);
                    foreach (string file in Request(HttpMethod.Get, $"/images/{Uri.EscapeDataString(imgFileName)}/files", null, CancellationToken.None).Images.Select(i => i.ImgFileName))
                    {
                        File.WriteAllBytes(Path.Combine(target, Path.GetFileName(file)), httpClient.GetByteArrayAsync($"{ServiceUrl}/files/{Uri.EscapeDataString(file)}").Result);
                    }
                }
                else
                {
                    File.WriteAllBytes(target, httpClient.GetByteArrayAsync($"{ServiceUrl}/files/{Uri.EscapeDataString(name(image))}").Result);
                }
            }

            setName(image, target);
            return image;
        }

        private static EzBridgeResponse Request(HttpMethod method, string path, string json, CancellationToken cancellationToken)
        {
            using (var httpClient = new HttpClient())
            using (var request = new HttpRequestMessage(method, ServiceUrl + path))
            {
                if (json != null)
                {
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                using (HttpResponseMessage response = httpClient.SendAsync(request, cancellationToken).Result)
                {
                    response.EnsureSuccessStatusCode();
                    var result = MessageBroker.Deserialize<EzBridgeResponse>(response.Content.ReadAsStringAsync().Result);
                    if (result.Result != 0)
                    {
                        throw new Exception($"EzBridge {path} failed. Value: {result.Result}");
                    }

                    return result;
                }
            }
        }
    }
}
