/*
 * Talks to i-Dixel's HTTP service with one blocking request per public call. Send joins ServiceUrl
 * with a path whose ids are escaped, attaches JSON when given, and throws on any non-success
 * status. Every route passes patient ids through TrimPatientID, so the id that creates a patient
 * matches the id later used to list or open its images. Bodies are written and read with
 * MessageBroker, and the diagnostic picture is decoded from the raw response bytes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Agent.Common;
using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.IDixel
{
    /// <summary>
    /// Bridge to J. Morita i-Dixel through its local web service: selects or creates the patient
    /// (i-Dixel then exports new volumes as INI/BMP/DICOM into ImageFolderPath), lists the
    /// patient's images, fetches an image's diagnostic picture and opens an image in i-Dixel.
    /// </summary>
    public static class IDixelWrapper
    {
        /// <summary>i-Dixel keeps at most this many characters of a patient id.</summary>
        private const int MaxPatientIdLength = 16;

        public class IDixelImage
        {
            public string ImageId { get; set; }
            /// <summary>
            /// Starts as an empty array, so an image whose JSON leaves the tooth numbers out still
            /// has a non-null value.
            /// </summary>
            public int[] ToothNumbers { get; set; } = Array.Empty<int>();
        }

        /// <summary>
        /// Body of the PUT that selects or creates a patient; ExportFolder sends ImageFolderPath so
        /// exports land where the agent looks.
        /// </summary>
        private class DixelPatient
        {
            public string ID { get; set; }
            public string LastName { get; set; }
            public string FirstName { get; set; }
            public string BirthDate { get; set; }
            public string Gender { get; set; }
            public string ExportFolder { get; set; }
        }

        /// <summary>The i-Dixel service address (AgentSettings.IDixelServiceUrl, on this machine).</summary>
        private static string ServiceUrl => AgentSettings.IDixelServiceUrl.TrimEnd('/');

        public static string ImageFolderPath => Path.Combine(Path.GetTempPath(), "IDixelImages");

        public static string TrimPatientID(string patientId)
        {
            string id = (patientId ?? string.Empty).Trim();
            // Keeps the last 16 characters: an 18-character id "ABCDEFGHIJKLMNOPQR" becomes
            // "CDEFGHIJKLMNOPQR". Null or blank gives an empty id.
            return id.Length > MaxPatientIdLength ? id.Substring(id.Length - MaxPatientIdLength) : id;
        }

        public static void OpenOrCreateDixelPatient(AcquisitionParameters parameters)
        {
            var patient = new DixelPatient
            {
                ID = TrimPatientID(parameters.PreferredPatientId),
                LastName = parameters.LastName,
                FirstName = parameters.FirstName,
                BirthDate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd") : string.Empty,
                Gender = parameters.Gender,
                ExportFolder = ImageFolderPath
            };

            // PUT on the patient route; the response body is discarded and only a failure status
            // matters.
            Send(HttpMethod.Put, $"/patients/{Uri.EscapeDataString(patient.ID)}", MessageBroker.Serialize(patient));
        }

        public static IDixelImage[] RetrieveImageInfo(string patientId)
        {
            string json = Encoding.UTF8.GetString(Send(HttpMethod.Get, $"/patients/{Uri.EscapeDataString(TrimPatientID(patientId))}/images", null));
            // A body that deserialises to null, such as the JSON literal null, gives an empty
            // array.
            return MessageBroker.Deserialize<IDixelImage[]>(json) ?? Array.Empty<IDixelImage>();
        }

        public static SixLabors.ImageSharp.Image RetrieveDiagnostic(string imageId)
        {
            return SixLabors.ImageSharp.Image.Load(Send(HttpMethod.Get, $"/images/{Uri.EscapeDataString(imageId)}/diagnostic", null));
        }

        public static void OpenIDixelImage(OpenImage openImage)
        {
            // A null BridgeKey becomes an empty path segment.
            Send(HttpMethod.Post, $"/patients/{Uri.EscapeDataString(TrimPatientID(openImage.PreferredPatientId))}/images/{Uri.EscapeDataString(openImage.BridgeKey ?? string.Empty)}/open", null);
        }

        private static byte[] Send(HttpMethod method, string path, string json)
        {
            // A new HttpClient is created and disposed for each request.
            using (var httpClient = new HttpClient())
            using (var request = new HttpRequestMessage(method, ServiceUrl + path))
            {
                if (json != null)
                {
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                // Result blocks the calling thread; transport failures surface as an
                // AggregateException.
                using (HttpResponseMessage response = httpClient.SendAsync(request).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"i-Dixel request {method} {path} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
                    }

                    return response.Content.ReadAsByteArrayAsync().Result;
                }
            }
        }
    }
}
