/*
 * Defines the JSON message shapes for the service and the factory methods that build each outgoing
 * request. Every request is a header with a version number plus a message naming a contract and an
 * operation. Device operations use a message subtype that adds the device id and derive the
 * contract from the device type. Each response type pairs a header with a message subtype that
 * carries returnCode and returnMessage plus the fields that operation returns.
 */
namespace Acquisition_Agent.Wrappers.DtxStudioBridge
{
    public static class DtxContracts
    {
        /// <summary>
        /// Challenge and connect requests share the "connect" contract at version 1 and differ only
        /// in operation.
        /// </summary>
        public static Request GetChallengeRequest()
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new RequestMessage
                {
                    contract = "connect",
                    operation = "challenge.request"
                }
            };
        }

        public static Request GetConnectRequest()
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new RequestMessage
                {
                    contract = "connect",
                    operation = "connect.request"
                }
            };
        }

        /// <summary>
        /// The version goes into the header; Reserve asks for 2 first and falls back to 1 if that
        /// request fails.
        /// </summary>
        public static Request GetDeviceListRequest(int version)
        {
            return new Request
            {
                header = new Header { version = version },
                message = new RequestMessage
                {
                    contract = "deviceManager",
                    operation = "deviceList.request"
                }
            };
        }

        /// <summary>
        /// The device id and contract come from the Device chosen in Reserve, so the same device
        /// type must be passed to every later request for that device.
        /// </summary>
        public static Request GetReserveRequest(string deviceId, string deviceType)
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new DeviceRequestMessage
                {
                    contract = DeviceTypeToContract(deviceType),
                    operation = "reserve.request",
                    deviceId = deviceId
                }
            };
        }

        /// <summary>
        /// Used both for the release-and-retry step inside Reserve and by Release.
        /// </summary>
        public static Request GetReleaseRequest(string deviceId, string deviceType)
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new DeviceRequestMessage
                {
                    contract = DeviceTypeToContract(deviceType),
                    operation = "release.request",
                    deviceId = deviceId
                }
            };
        }

        /// <summary>
        /// Sent only after a reserve response with code 3.
        /// </summary>
        public static Request GetPendingImagesRequest(string deviceId, string deviceType)
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new DeviceRequestMessage
                {
                    contract = DeviceTypeToContract(deviceType),
                    operation = "pendingImages.request",
                    deviceId = deviceId
                }
            };
        }

        /// <summary>
        /// Sent by Acquire after the long poll has started.
        /// </summary>
        public static Request GetAcquireRequest(string deviceId, string deviceType)
        {
            return new Request
            {
                header = new Header { version = 1 },
                message = new DeviceRequestMessage
                {
                    contract = DeviceTypeToContract(deviceType),
                    operation = "acquire.request",
                    deviceId = deviceId
                }
            };
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so "iocamera", null or an empty legacy type
        /// all map to "device.iosensor".
        /// </summary>
        private static string DeviceTypeToContract(string deviceType)
        {
            // Only two values are known: IOSENSOR and IOCAMERA. (We don't know what a v1.0 device is.)
            // So default to IOSENSOR for any value except IOCAMERA
            return (deviceType == "IOCAMERA") ? "device.iocamera" : "device.iosensor";
        }

        /// <summary>
        /// Outgoing requests set version to 1, except device-list requests, which take it as a
        /// parameter.
        /// </summary>
        public class Header
        {
            public int version { get; set; }
        }

        public class RequestMessage
        {
            public string contract { get; set; }
            public string operation { get; set; }
        }

        /// <summary>
        /// message is typed as the base class, but the device factories assign a
        /// DeviceRequestMessage so that deviceId is included.
        /// </summary>
        public class Request
        {
            public Header header { get; set; }
            public RequestMessage message { get; set; }
        }

        /// <summary>
        /// The client reads returnCode as follows: 0 is success, 1 is an unknown device, 2 on
        /// reserve triggers a release and one retry, and 3 on reserve means images are waiting.
        /// </summary>
        public class ResponseMessage
        {
            public string contract { get; set; }
            public string operation { get; set; }
            public int returnCode { get; set; }
            public string returnMessage { get; set; }
        }

        public class Response
        {
            public Header header { get; set; }
            public ResponseMessage message { get; set; }
        }

        /// <summary>
        /// The challenge string is what ComputeToken appends to its fixed string before hashing.
        /// </summary>
        public class ChallengeMessage : ResponseMessage
        {
            public string challenge { get; set; }
        }

        public class ChallengeResponse
        {
            public Header header { get; set; }
            public ChallengeMessage message { get; set; }
        }

        /// <summary>
        /// messageURL becomes the endpoint for every request after connecting.
        /// </summary>
        public class ConnectMessage : ResponseMessage
        {
            public string messageURL { get; set; }
        }

        public class ConnectResponse
        {
            public Header header { get; set; }
            public ConnectMessage message { get; set; }
        }

        /// <summary>
        /// Only id and deviceType are sent back in requests; deviceType may be null or empty for
        /// legacy devices.
        /// </summary>
        public class Device
        {
            public string deviceType { get; set; }
            public string id { get; set; }
            public string manufacturerName { get; set; }
            public string modelName { get; set; }
            public string serialNumber { get; set; }
        }

        public class DeviceListMessage : ResponseMessage
        {
            public Device[] devices { get; set; }
        }

        public class DeviceListResponse
        {
            public Header header { get; set; }
            public DeviceListMessage message { get; set; }
        }

        public class Size2D
        {
            public int width { get; set; }
            public int height { get; set; }
        }

        /// <summary>
        /// GetPixelSize multiplies row by 1000 to get microns; column is not read there.
        /// </summary>
        public class PixelSpacing2D
        {
            public double row { get; set; }
            public double column { get; set; }
        }

        /// <summary>
        /// URL is downloaded by GetImage; size and imagerPixelSpacing feed GetPixelSize.
        /// </summary>
        public class Image2D
        {
            public string id { get; set; }
            public string deviceId { get; set; }
            public Size2D size { get; set; }
            public PixelSpacing2D imagerPixelSpacing { get; set; }
            public string URL { get; set; }
        }

        /// <summary>
        /// Wraps one image so that pending images read as images[i].image.
        /// </summary>
        public class PendingImage
        {
            public Image2D image { get; set; }
        }

        public class DeviceRequestMessage : RequestMessage
        {
            public string deviceId { get; set; }
        }

        /// <summary>
        /// pollURL is stored by Reserve and used by every long-poll GET.
        /// </summary>
        public class ReserveResponseMessage : ResponseMessage
        {
            public string pollURL { get; set; }
        }

        public class ReserveResponse
        {
            public Header header { get; set; }
            public ReserveResponseMessage message { get; set; }
        }

        public class PendingImagesResponseMessage : ResponseMessage
        {
            public PendingImage[] images { get; set; }
        }

        public class PendingImagesResponse
        {
            public Header header { get; set; }
            public PendingImagesResponseMessage message { get; set; }
        }

        /// <summary>
        /// image is read for imageReady notifications and images for acquireFinished notifications.
        /// </summary>
        public class NotificationResponseMessage : ResponseMessage
        {
            public Image2D image { get; set; }
            public Image2D[] images { get; set; }
        }

        public class NotificationResponse
        {
            public Header header { get; set; }
            public NotificationResponseMessage message { get; set; }
        }
    }
}
