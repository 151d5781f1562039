/*
 * Wraps a remote imaging modality service and a separate filters service behind blocking calls.
 * One modality proxy carries every device, session, status and image request. Initialize must
 * authenticate it first. StartAcquisition clears the device's old sessions and opens a new session
 * with acquisition enabled; callers then poll its status, list its images and fetch each one
 * through GetImage. GetImage either decodes the raw media or passes it to GetFilteredImage, which
 * registers the image with the filters service, runs the family-specific filter and decodes the
 * result.
 */
using System;
using System.IO;
using System.Linq;
using DSIO.Filters.Api.Sdk.Client.V1;
using DSIO.Filters.Api.Sdk.Types.V1;
using DSIO.Modality.Api.Sdk.Client.V1;
using DSIO.Modality.Api.Sdk.Types.V1;
using SixLabors.ImageSharp;

namespace Acquisition_Agent.Wrappers.Sirona
{
    public class SironaWrapper
    {
        /// <summary>
        /// Sent as a basic authentication header to the shared modality proxy in Initialize and to
        /// each filters proxy that GetFilteredImage creates.
        /// </summary>
        private const string ApiUsername = "<API_USERNAME>";
        private const string ApiKey = "<API_KEY>";

        /// <summary>
        /// Shared by every public method for the wrapper's lifetime; it carries the auth header
        /// only after Initialize has set it.
        /// </summary>
        private readonly DSIO.Modality.Api.Sdk.Client.V1.ServiceProxy _modalityService = new DSIO.Modality.Api.Sdk.Client.V1.ServiceProxy();

        public bool Initialize()
        {
            // Credentials are set before the availability call, so that call and all later ones
            // are authenticated; the result is read by blocking on the task.
            _modalityService.SetBasicAuthenticationHeader(ApiUsername, ApiKey);

            return _modalityService.IsServiceAvailable().Result;
        }

        public DeviceInfo[] GetConnectedDevices()
        {
            // Blocks until the device list arrives, then copies it into an array for the caller.
            var devices = _modalityService.GetAllDevices().Result;
            return devices.ToArray();
        }

        public SensorInfo GetSensorInfo(string deviceId)
        {
            return _modalityService.GetSensor(deviceId).Result;
        }

        public AcquisitionSession StartAcquisition(string deviceId)
        {
            // Every session already listed for this device is deleted before a new one is created
            // for it.
            var existingSessions = _modalityService.GetAcquisitionSessions(deviceId).Result;
            foreach (var session in existingSessions)
            {
                _modalityService.DeleteAcquisitionSession(session.SessionId);
            }

            var sessionInfo = new AcquisitionSessionInfo
            {
                DeviceId = deviceId,
                ClientName = "Acquisition Agent"
            };

            // The session id returned here is the key for enabling acquisition, polling status,
            // listing images and deleting the session.
            var acquisitionSession = _modalityService.CreateAcquisitionSession(sessionInfo).Result;

            var acquisitionInfo = new AcquisitionInfo
            {
                Enable = true
            };

            // Acquisition is switched on for the new session, and the wait makes the update finish
            // before the session is handed back.
            _modalityService.UpdateAcquisitionInfo(acquisitionSession.SessionId, acquisitionInfo).Wait();

            return acquisitionSession;
        }

        public bool DeleteSession(string sessionId)
        {
            return _modalityService.DeleteAcquisitionSession(sessionId).Result;
        }

        public AcquisitionStatus GetAcquisitionStatus(string sessionId)
        {
           return _modalityService.GetAcquisitionStatus(sessionId).Result;
        }

        public ImageInfo[] GetAllImages(string sessionId)
        {
            var images = _modalityService.GetAllImages(sessionId).Result;
            return images.ToArray();
        }

        /// <summary>
        /// A null or empty filter, or the literal "No Filter", decodes the service's image media
        /// directly; any other value is treated as a filter name and passed to GetFilteredImage
        /// together with the sensor family.
        /// </summary>
        public Image GetImage(string sessionId, string imageId, string family, string deviceFilter)
        {
            Image image;
            if (string.IsNullOrEmpty(deviceFilter) || deviceFilter == "No Filter")
            {
                return Image.Load(_modalityService.GetImageMedia(sessionId, imageId).Result);
            }

            image = GetFilteredImage(sessionId, imageId, family, deviceFilter);

            return image;
        }

        /// <summary>
        /// Each family has its own inner switch with its own filter names, and a miss in either
        /// switch falls through to the exception. For example, "Hygiene" resolves for the first
        /// family but throws for the second.
        /// </summary>
        private int GetSharpnessValue(string deviceFamily, string deviceFilter)
        {
            switch (deviceFamily)
            {
                case "Supreme" :
                    switch (deviceFilter)
                    {
                        case "General" :
                            return AgentSettings.SironaSupremeGeneralSharp;
                        case "Endodontic" :
                            return AgentSettings.SironaSupremeEndodonticSharp;
                        case "Periodontic" :
                            return AgentSettings.SironaSupremePeriodonticSharp;
                        case "Restorative" :
                            return AgentSettings.SironaSupremeRestorativeSharp;
                        case "Hygiene" :
                            return AgentSettings.SironaSupremeHygieneSharp;
                    }
                    break;

                case "Velocity" :
                    switch (deviceFilter)
                    {
                        case "General" :
                            return AgentSettings.SironaVelocityGeneralSharp;
                        case "Endodontic" :
                            return AgentSettings.SironaVelocityEndodonticSharp;
                        case "Periodontic" :
                            return AgentSettings.SironaVelocityPeriodonticSharp;
                        case "Restorative" :
                            return AgentSettings.SironaVelocityRestorativeSharp;
                    }
                    break;
            }
            
            throw new ArgumentOutOfRangeException("Unknown sirona device family / filter: " + deviceFamily + " / " + deviceFilter);
        }
        
        private Image GetFilteredImage(string sessionId, string imageId, string family, string deviceFilter)
        {
            // A fresh proxy with the same credentials is built on every call, and the method
            // throws before any upload if that service reports it is unavailable.
            var filtersService = new DSIO.Filters.Api.Sdk.Client.V1.ServiceProxy();
            filtersService.SetBasicAuthenticationHeader(ApiUsername, ApiKey);

            if (!filtersService.IsServiceAvailable().Result)
            {
                throw new Exception("Sirona filtering service is not available.");
            }

            var modalitySession = new ModalitySession
            {
                SessionId = sessionId,
                ImageId = imageId
            };

            // Only the session and image ids are sent; the returned resource Id is used both for
            // the filter call and for the cleanup below.
            var imageResource = filtersService.CreateImage(modalitySession).Result;

            Stream filteredImageStream;

            switch (family)
            {
                case "Select":
                    // deviceFilter must exactly match an enum member name, because Enum.Parse here
                    // is case-sensitive and throws ArgumentException otherwise; this family takes
                    // no sharpness value.
                    var selectFilterParameters = new SelectFilterParameters
                    {
                        EnhancementMode = (SelectFilterParameters.EnhancementModes)Enum.Parse(typeof(SelectFilterParameters.EnhancementModes), deviceFilter)
                    };
                    filteredImageStream = filtersService.SelectFilter(imageResource.Id, selectFilterParameters).Result;
                    break;

                case "Supreme":
                    // This family and the next both parse the filter name into a task and take
                    // sharpness from GetSharpnessValue, so the name must be valid both in the enum
                    // and in that lookup.
                    var supremeFilterParameters = new SupremeFilterParameters
                    {
                        Task = (SupremeFilterParameters.TaskNames)Enum.Parse(typeof(SupremeFilterParameters.TaskNames), deviceFilter),
                        Sharpness = GetSharpnessValue(family, deviceFilter)
                    };
                    filteredImageStream = filtersService.SupremeFilter(imageResource.Id, supremeFilterParameters).Result;
                    break;

                case "Velocity":
                    var aeFilterParameters = new AEFilterParameters
                    {
                        Task = (AEFilterParameters.TaskNames)Enum.Parse(typeof(AEFilterParameters.TaskNames), deviceFilter),
                        Sharpness = GetSharpnessValue(family, deviceFilter)
                    };
                    filteredImageStream = filtersService.AeFilter(imageResource.Id, aeFilterParameters).Result;
                    break;
                // Only the three families handled above are accepted; any other value throws.
                default:
                    throw new Exception("Unknown Sirona sensor family: " + family);
            }

            // Clean up the image resource from the filters cloud.
            filtersService.DeleteImage(imageResource.Id);

            // The filtered stream is decoded into an in-memory ImageSharp image for the caller.
            return Image.Load(filteredImageStream);
        }
    }
}
