/*
 * Talks to the local DTX Studio OPP web API through one HttpClient whose default Authorization
 * header and message endpoint are both set by Connect, so Connect must finish before any other
 * call. Connect PUTs a challenge request, turns the returned challenge into a bearer token, then
 * PUTs a connect request whose answer names the endpoint that every later operation is sent to.
 * Each operation goes through Call, which wraps the message in a request envelope, PUTs it with
 * Put and throws when the answer's returnCode is not zero. GetImage is the only GET, and it uses
 * the same authenticated client.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acquisition_Agent.Wrappers.DtxStudioBridge;
using Agent.Common;

namespace Acquisition_Agent.Wrappers.OppWebAPI
{
    /// <summary>
    /// Client of the DTX Studio OPP web API on this machine. Connect authenticates with the same
    /// challenge and token as the DTX Studio Bridge; every later call is a PUT of a request
    /// envelope to the message endpoint that Connect returned.
    /// </summary>
    public class OPPWebAPIClient : IDisposable
    {
        /// <summary>The service address: the DTX Studio service on this machine.</summary>
        private static string Url => AgentSettings.DtxBridgeUrl;

        /// <summary>
        /// One client for the object's whole lifetime, so the bearer header set in Connect goes
        /// with every later request; Dispose releases it.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Holds the messageURL from the connect answer; Call sends every operation here, so it
        /// must be set by Connect first.
        /// </summary>
        private string _messageEndPoint;

        public async Task Connect()
        {
            try
            {
                // First handshake step: the answer carries the challenge that the bearer token is
                // computed from.
                string challengeJson = await Put(Url + "/connect", DtxContracts.GetChallengeRequest(), CancellationToken.None);
                var challenge = MessageBroker.Deserialize<DtxContracts.ChallengeResponse>(challengeJson);
                // Setting the default header here means the second connect request already carries
                // the token.
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", DtxClient.ComputeToken(challenge.message.challenge));

                string connectJson = await Put(Url + "/connect", DtxContracts.GetConnectRequest(), CancellationToken.None);
                // Later operations go to this address rather than to Url.
                _messageEndPoint = MessageBroker.Deserialize<DtxContracts.ConnectResponse>(connectJson).message.messageURL;
            }
            catch (Exception e)
            {
                // A failure in either step, HTTP or deserialization, is rethrown as one exception
                // type with the original kept as the inner exception.
                throw new Exception("Could not connect to the DTX Studio OPP web API. Error: " + e.Message, e);
            }
        }

        /// <summary>Selects the patient in DTX Studio, creating it when createIfMissing is set.</summary>
        public Task UpdatePatient(OPPWebAPIContracts.DTXPatient patient, bool createIfMissing)
        {
            // The answer carries only a return code, which Call checks; nothing is handed back to
            // the caller.
            return Call<DtxContracts.ResponseMessage>("patient", "updatePatient.request",
                new OPPWebAPIContracts.UpdatePatientRequestMessage { patient = patient, createIfMissing = createIfMissing }, CancellationToken.None);
        }

        /// <summary>
        /// RequestImages, RequestCTData and RequestThreeDeeSurfaces share PatientRequestMessage
        /// with imageId unset and differ only in operation and answer type; they and GetImage are
        /// the only calls that honour the caller's cancellation token.
        /// </summary>
        public Task<OPPWebAPIContracts.ImageResponseMessage> RequestImages(string patientId, CancellationToken cancellationToken)
        {
            return Call<OPPWebAPIContracts.ImageResponseMessage>("patient", "images.request", new OPPWebAPIContracts.PatientRequestMessage { patientId = patientId }, cancellationToken);
        }

        public Task<OPPWebAPIContracts.CTDataResponseMessage> RequestCTData(string patientId, CancellationToken cancellationToken)
        {
            return Call<OPPWebAPIContracts.CTDataResponseMessage>("patient", "ctData.request", new OPPWebAPIContracts.PatientRequestMessage { patientId = patientId }, cancellationToken);
        }

        public Task<OPPWebAPIContracts.ThreeDeeSurfacesResponseMessage> RequestThreeDeeSurfaces(string patientId, CancellationToken cancellationToken)
        {
            return Call<OPPWebAPIContracts.ThreeDeeSurfacesResponseMessage>("patient", "surfaces.request", new OPPWebAPIContracts.PatientRequestMessage { patientId = patientId }, cancellationToken);
        }

        /// <summary>Opens DTX Studio's acquisition for the patient.</summary>
        public Task Acquire(string patientId)
        {
            // Sent under the acquisition contract rather than patient; only the return code is
            // checked.
            return Call<DtxContracts.ResponseMessage>("acquisition", "acquire.request", new OPPWebAPIContracts.PatientRequestMessage { patientId = patientId }, CancellationToken.None);
        }

        public Task ViewImage(string patientId, string imageId)
        {
            // The only call that fills imageId on the shared request message.
            return Call<DtxContracts.ResponseMessage>("viewer", "viewImage.request", new OPPWebAPIContracts.PatientRequestMessage { patientId = patientId, imageId = imageId }, CancellationToken.None);
        }

        public async Task<SixLabors.ImageSharp.Image> GetImage(string url, CancellationToken cancellationToken)
        {
            // A plain GET to the given address with the bearer header from Connect: no envelope
            // and no returnCode check.
            using (HttpResponseMessage response = await _httpClient.GetAsync(url, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                // Image.Load detects the format from the bytes; the caller owns the returned image
                // and must dispose it.
                return SixLabors.ImageSharp.Image.Load(await response.Content.ReadAsByteArrayAsync());
            }
        }

        public void Dispose() => _httpClient.Dispose();

        /// <summary>Sends one request; a non-zero returnCode in the answer is thrown with its message.</summary>
        private async Task<T> Call<T>(string contract, string operation, DtxContracts.RequestMessage message, CancellationToken cancellationToken) where T : DtxContracts.ResponseMessage
        {
            // Put throws on a non-success HTTP status before the envelope is read.
            string json = await Put(_messageEndPoint, OPPWebAPIContracts.GetRequest(contract, operation, message), cancellationToken);
            // Reading the answer as Response<T> makes the message part deserialize as the typed
            // result, e.g. ImageResponseMessage with its images array.
            T response = MessageBroker.Deserialize<OPPWebAPIContracts.Response<T>>(json).message;
            if (response.returnCode != 0)
            {
                // Example: returnCode 3 on images.request throws "DTX Studio images.request failed
                // (3): " followed by returnMessage.
                throw new Exception($"DTX Studio {operation} failed ({response.returnCode}): {response.returnMessage}");
            }

            return response;
        }

        private async Task<string> Put(string endPoint, DtxContracts.Request request, CancellationToken cancellationToken)
        {
            // The envelope is sent as UTF-8 JSON; content and response are disposed once the body
            // string has been read.
            using (var content = new StringContent(MessageBroker.Serialize(request), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await _httpClient.PutAsync(endPoint, content, cancellationToken))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
