/*
 * Connects to an HTTP/JSON service, reserves one imaging device, collects its images and releases
 * it. The calls must run in order on one instance: Connect, then Reserve, then Acquire, and
 * Release when done. Connect stores a bearer token and a message URL. Reserve reads both and
 * stores the chosen device and a poll URL, which Acquire and Release then use. Each image is
 * fetched over HTTP, rotated 270 degrees and handed with its metadata to a caller-supplied
 * callback, either during Reserve (images already waiting) or from the long poll that Acquire
 * starts.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Agent.Common;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Wrappers.DtxStudioBridge
{
    /// <summary>
    /// Each instance holds one session's state, so one instance should serve Connect through
    /// Release for one device.
    /// </summary>
    public class DtxClient
    {
        /// <summary>
        /// The service address (AgentSettings.DtxBridgeUrl, by default the local machine on port
        /// 4433), the same host and port IsServiceAvailable probes.
        /// </summary>
        private static string Url => AgentSettings.DtxBridgeUrl;
        /// <summary>
        /// Empty until Connect reads the challenge, and Put adds the Bearer header only when it is
        /// set. The first /connect request therefore goes out without authorization and the second
        /// one carries it.
        /// </summary>
        private string _authorizationToken;
        /// <summary>
        /// Taken from the connect response; every request after Connect is sent here.
        /// </summary>
        private string _messageEndPoint;
        /// <summary>
        /// Set only at the end of Reserve, once reservation and the pending-image drain have both
        /// succeeded; Acquire and Release read its id and deviceType.
        /// </summary>
        private DtxContracts.Device _device;
        /// <summary>
        /// Set together with _device at the end of Reserve; StartLongPoll issues its GETs here.
        /// </summary>
        private string _pollUrl;
        /// <summary>
        /// Set when the reserve return code is 0 or 3 and cleared by Release. StartLongPoll keeps
        /// looping only while it is true, so Release also stops the poll loop.
        /// </summary>
        private bool _isReserved;

        /// <summary>
        /// Checks whether DTX Studio Bridge service is available (its TCP port is open).
        /// </summary>
        /// <returns>True when the service is available; otherwise, false.</returns>
        public static bool IsServiceAvailable()
        {
            // A new TcpClient is used for each check and disposed when the check ends; Connect
            // blocks until it connects or fails.
            using (var client = new TcpClient())
            {
                try
                {
                    // The Uri is parsed inside the try, so a malformed URL setting gives false
                    // instead of throwing.
                    var url = new Uri(Url);
                    client.Connect(url.Host, url.Port);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sends two PUTs to the same /connect URL: a challenge request, then a connect request
        /// that carries the token computed from the challenge.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                var challengeResponseString = await Put(Url + "/connect", DtxContracts.GetChallengeRequest());
                var challengeResponse = MessageBroker.Deserialize<DtxContracts.ChallengeResponse>(challengeResponseString);
                // Must be set before the second Put, because Put reads the field to decide whether
                // to add the Bearer header.
                _authorizationToken = ComputeToken(challengeResponse.message.challenge);

                var connectResponseString = await Put(Url + "/connect", DtxContracts.GetConnectRequest());
                var connectResponse = MessageBroker.Deserialize<DtxContracts.ConnectResponse>(connectResponseString);
                _messageEndPoint = connectResponse.message.messageURL;
            }
            catch (Exception e)
            {
                // Any failure in either step is rethrown with this message, and the original
                // exception is kept as the inner exception.
                throw new Exception("Could not connect to the DTX Studio Bridge service. Error: " + e.Message, e);
            }
        }

        /// <summary>
        /// Finds exactly one device of the requested type and reserves it, retrying once after a
        /// release request if needed. If the service reports waiting images, they are delivered
        /// first; the device and poll URL are stored at the end.
        /// </summary>
        public async Task Reserve(string deviceType, bool isSingleAcquisition, Action<DtxContracts.Device, DtxContracts.Image2D, SixLabors.ImageSharp.Image> onImageReceived)
        {
            string responseString = null;
            try
            {
                // Any failure of the version 2 request is swallowed here, leaving responseString
                // null. A failure of the version 1 fallback below is not caught and propagates.
                responseString = await Put(_messageEndPoint, DtxContracts.GetDeviceListRequest(2));
            }
            catch
            {
                // Device manager contract v2.0 is not supported
            }

            if (responseString == null)
            {
                responseString = await Put(_messageEndPoint, DtxContracts.GetDeviceListRequest(1));
            }

            var deviceListResponse = MessageBroker.Deserialize<DtxContracts.DeviceListResponse>(responseString);
            // Find the intraoral sensor or the intraoral camera
            var matchingDevices = deviceListResponse.message.devices.Where(d => d.deviceType == deviceType).ToArray();

            // An exact deviceType match wins. Devices with a null or empty type are used only when
            // no device matches.
            if (matchingDevices.Length == 0)
            {
                // Legacy devices may not have any type, so try to get any device without a type
                matchingDevices = deviceListResponse.message.devices.Where(d => string.IsNullOrEmpty(d.deviceType)).ToArray();
            }

            // Zero or several candidates both stop here, so reservation proceeds only with exactly
            // one device.
            if (matchingDevices.Length == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            if (matchingDevices.Length > 1)
            {
                throw new Exception("Multiple sensors are connected.");
            }

            var device = matchingDevices[0];
            var reserveRetry = false;
            DtxContracts.ReserveResponse reserveResponse;
            // Each pass sends one reserve request. Code 2 triggers a release request and one more
            // attempt; a second code 2 throws. For example, 2 then 0 sends reserve, release,
            // reserve, and then leaves the loop as reserved.
            while (true)
            {
                responseString = await Put(_messageEndPoint, DtxContracts.GetReserveRequest(device.id, device.deviceType));
                reserveResponse = MessageBroker.Deserialize<DtxContracts.ReserveResponse>(responseString);
                // Codes 0 and 3 both mean the device is reserved, so both set _isReserved.
                if (reserveResponse.message.returnCode == 0 || reserveResponse.message.returnCode == 3)
                {
                    // Set before any pending images are fetched, so Release still frees the device
                    // if a later step in Reserve throws.
                    _isReserved = true;
                }

                if (reserveResponse.message.returnCode == 1)
                {
                    throw new Exception("Unable to reserve device. Unknown device.");
                }

                // Every code other than 2 leaves the loop here (code 1 has already thrown above).
                if (reserveResponse.message.returnCode != 2)
                {
                    break;
                }

                if (reserveRetry)
                {
                    throw new Exception("Unable to reserve device after release request. Device is still reserved. Please try again.");
                }

                // Only return code 1 on the release response throws; every other code leads to one
                // more reserve attempt.
                responseString = await Put(_messageEndPoint, DtxContracts.GetReleaseRequest(device.id, device.deviceType));
                var releaseResponse = MessageBroker.Deserialize<DtxContracts.Response>(responseString);
                if (releaseResponse.message.returnCode == 1)
                {
                    // Invalid device ID
                    throw new Exception("Unable to release device. Unknown device.");
                }
                else
                {
                    // Request to try to reserve device again
                    reserveRetry = true;
                }
            }

            // Code 3 is the only case that fetches pending images; code 0 goes straight to storing
            // the device and poll URL.
            if (reserveResponse.message.returnCode == 3)
            {
                // There are images pending to be read
                responseString = await Put(_messageEndPoint, DtxContracts.GetPendingImagesRequest(device.id, device.deviceType));
                var pendingImagesResponse = MessageBroker.Deserialize<DtxContracts.PendingImagesResponse>(responseString);
                if (pendingImagesResponse.message.returnCode != 0)
                {
                    throw new Exception("Unable to retrieve pending images. Unknown device.");
                }

                // With single acquisition only images[0] is fetched and delivered; otherwise every
                // pending image is fetched and delivered, in order.
                if (isSingleAcquisition)
                {
                    // Single acquisition: take only the first image
                    var image = await GetImage(pendingImagesResponse.message.images[0].image.URL);
                    image.Mutate(x => x.Rotate(RotateMode.Rotate270));
                    onImageReceived(device, pendingImagesResponse.message.images[0].image, image);
                }
                else
                {
                    foreach (var pendingImage in pendingImagesResponse.message.images)
                    {
                        var image = await GetImage(pendingImage.image.URL);
                        // Rotate the image 270 degrees clockwise
                        image.Mutate(x => x.Rotate(RotateMode.Rotate270));
                        onImageReceived(device, pendingImage.image, image);
                    }
                }
            }

            // Reached only when no earlier step threw; Acquire and Release depend on these two
            // fields.
            _device = device;
            _pollUrl = reserveResponse.message.pollURL;
        }

        /// <summary>
        /// Starts polling before sending the acquire request, so the poll is already open when
        /// notifications arrive. The acquire request is then sent, and the method blocks until the
        /// poll ends.
        /// </summary>
        public async Task Acquire(bool isSingleAcquisition, CancellationToken cancellationToken, Action<string> onStateChanged, Action<DtxContracts.Device, DtxContracts.Image2D, SixLabors.ImageSharp.Image> onImageReceived)
        {
            var longPollTask = StartLongPoll(isSingleAcquisition, cancellationToken, onStateChanged, onImageReceived);
            var responseString = await Put(_messageEndPoint, DtxContracts.GetAcquireRequest(_device.id, _device.deviceType));
            var acquireResponse = MessageBroker.Deserialize<DtxContracts.Response>(responseString);
            // Any nonzero code throws, but the long poll already started keeps running in the
            // background.
            if (acquireResponse.message.returnCode != 0)
            {
                throw new Exception("Unable to arm device. Unknown device or arm failed.");
            }

            // Blocks the calling thread until the poll task finishes. Cancelling the token makes
            // Wait throw OperationCanceledException, and a fault in the poll task surfaces as an
            // AggregateException.
            longPollTask.Wait(cancellationToken);
        }

        /// <summary>
        /// Clears the flag before sending the request, so a second call returns at once even if
        /// this request throws. Clearing the flag also ends the StartLongPoll loop at its next
        /// check.
        /// </summary>
        public async Task Release()
        {
            if (!_isReserved)
            {
                return;
            }
            _isReserved = false;

            var responseString = await Put(_messageEndPoint, DtxContracts.GetReleaseRequest(_device.id, _device.deviceType));
            var releaseResponse = MessageBroker.Deserialize<DtxContracts.Response>(responseString);
            if (releaseResponse.message.returnCode == 1)
            {
                // Invalid device ID
                throw new Exception("Unable to release the device: Unknown device.");
            }
        }

        /// <summary>
        /// Creates a new HttpClient for each call and sends the request as UTF-8 JSON. A
        /// non-success HTTP status throws HttpRequestException through EnsureSuccessStatusCode;
        /// otherwise the response body is returned as a string.
        /// </summary>
        private async Task<string> Put(string endPoint, DtxContracts.Request request)
        {
            using (var httpClient = new HttpClient())
            {
                if (!string.IsNullOrEmpty(_authorizationToken))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authorizationToken);
                }

                using (var content = new StringContent(MessageBroker.Serialize(request), Encoding.UTF8, "application/json"))
                {
                    using (var response = await httpClient.PutAsync(endPoint, content))
                    {
                         response.EnsureSuccessStatusCode();
                         return await response.Content.ReadAsStringAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the token as the lowercase hex MD5 digest of the ASCII bytes of a fixed string
        /// with the challenge appended. Characters outside ASCII in the challenge are replaced
        /// during encoding, which changes the digest.
        /// </summary>
        internal static string ComputeToken(string challenge)
        {
            var secret = "YOUR_DTX_BRIDGE_SECRET";
            var hashString = secret + challenge;
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.ASCII.GetBytes(hashString));
            }

            var sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // Each of the 16 digest bytes becomes two lowercase hex digits, giving a
                // 32-character token.
                sb.Append(b.ToString("x2")); // Hexadecimal representation
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each GET on the poll URL returns one notification, and its operation name goes to
        /// onStateChanged. An imageReady notification delivers one image; an acquireFinished
        /// notification delivers its image list and ends the loop. Single acquisition stops after
        /// the first delivered image. Exceptions other than those caught below escape and fault the
        /// task that Acquire waits on.
        /// </summary>
        private async Task StartLongPoll(bool isSingleAcquisition, CancellationToken cancellationToken, Action<string> onStateChanged, Action<DtxContracts.Device, DtxContracts.Image2D, SixLabors.ImageSharp.Image> onImageReceived)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authorizationToken);
                // A GET that takes longer than 30 seconds is cancelled and surfaces as
                // TaskCanceledException, which is caught below; the loop then re-checks its
                // condition and polls again.
                httpClient.Timeout = TimeSpan.FromSeconds(30);
                while (_isReserved && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // With ResponseHeadersRead the call returns once headers arrive;
                        // ReadAsStringAsync then reads the body.
                        using (var responseMessage = await httpClient.GetAsync(_pollUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                        {
                            responseMessage.EnsureSuccessStatusCode();
                            var responseString = await responseMessage.Content.ReadAsStringAsync();
                            var response = MessageBroker.Deserialize<DtxContracts.NotificationResponse>(responseString);
                            onStateChanged(response.message.operation);
                            if (response.message.operation == "imageReady.notification")
                            {
                                var image = await GetImage(response.message.image.URL);
                                // Rotate the image 270 degrees clockwise
                                image.Mutate(x => x.Rotate(RotateMode.Rotate270));
                                onImageReceived(_device, response.message.image, image);

                                if (isSingleAcquisition)
                                {
                                    break;
                                }
                            }
                            else if (response.message.operation == "acquireFinished.notification")
                            {
                                // Images from the finish notification get the same 270-degree
                                // rotation that single image notifications get.
                                foreach (var image2d in response.message.images)
                                {
                                    var image = await GetImage(image2d.URL);
                                    image.Mutate(x => x.Rotate(RotateMode.Rotate270));
                                    onImageReceived(_device, image2d, image);

                                    if (isSingleAcquisition)
                                    {
                                        break;
                                    }
                                }

                                // Ends polling after a finish notification in every case; the
                                // inner break only limits single acquisition to the first image.
                                break;
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        // Keep polling
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation token signalled
                    }
                }
            }

            // The sensor is released only when the token was cancelled. When the loop ends
            // normally, the device stays reserved until the caller calls Release.
            if (cancellationToken.IsCancellationRequested)
            {
                // Release the sensor
                await Release();
            }
        }

        /// <summary>
        /// Downloads the bytes with the bearer token and decodes them with ImageSharp, which
        /// detects the image format from the data.
        /// </summary>
        private async Task<SixLabors.ImageSharp.Image> GetImage(string url)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _authorizationToken);

                using (var response = await httpClient.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    return SixLabors.ImageSharp.Image.Load(await response.Content.ReadAsByteArrayAsync());
                }
            }
        }

        /// <summary>
        /// Gets the pixel size (one pixel is 'n' microns) of an image.
        /// </summary>
        /// DTX pixel spacing is inconsistent so patching it here
        /// <param name="image">the image</param>
        /// <returns>the pixel size in microns</returns>
        public static double GetPixelSize(DtxContracts.Image2D image)
        {
            // Scales row spacing by 1000 to get microns, e.g. 0.0195 gives 19.5. An 800x600 image
            // at 20 microns is raised to 39. A 1500x1200 image at 39 microns is lowered to 19.5.
            // Images with either side exactly 1000, or with one side above and one below, are
            // returned unchanged. Column spacing is not read.
            var pixelSizeMicrons = image.imagerPixelSpacing.row * 1000.0;
            if (image.size.width < 1000 && image.size.height < 1000 && pixelSizeMicrons < 39.0)
            {
                // RVG 4.1 Widescreen sensors could return two different resolutions
                pixelSizeMicrons = 39.0; // Widescreen 2.8-micron sensor is 39 microns
            }
            else if (image.size.width > 1000 && image.size.height > 1000 && pixelSizeMicrons > 19.5)
            {
                // RVG 4.1 Widescreen sensors could return two different resolutions
                pixelSizeMicrons = 19.5; // Widescreen 1.4-micron sensor is about 20 microns
            }

            return pixelSizeMicrons;
        }
    }
}
