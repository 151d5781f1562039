/*
 * HTTP client for a DSCore REST API that searches and creates patients through a FHIR Patient
 * endpoint and lists and downloads digital impressions. Each call builds its URL from
 * AgentSettings.DSCoreApiURL and adds an x-api-key header from AgentSettings.DSCoreAPIKey. It then
 * sends the request on the shared HttpClient, checks the cancellation token again, and throws an
 * Exception on a non-success status. JSON goes through one JavaScriptSerializer into and out of
 * the nested DTO classes, whose lowercase property names mirror the JSON field names.
 * CreatePatient stores the preferred patient id under the CardID identifier system, which is the
 * value SearchPatients filters on through cardIDs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Net.Http.Headers;

using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Wrappers.DSCore
{
    public class DSCoreWrapper
    {
        /// <summary>
        /// One item of a FHIR Bundle: the resource plus the request and response parts that bundle
        /// entries can carry.
        /// </summary>
        public class Entry
        {
            public Request request { get; set; }
            public Resource resource { get; set; }
            public Response response { get; set; }
        }

        /// <summary>
        /// A practitioner reference on a patient, with display text, an identifier and the
        /// reference type.
        /// </summary>
        public class GeneralPractitioner
        {
            public string display { get; set; }
            public Identifier identifier { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// A system/value pair, the FHIR way of qualifying an id by the scheme it belongs to.
        /// </summary>
        public class Identifier
        {
            public string system { get; set; }
            public string value { get; set; }
        }

        public class Link
        {
            public string relation { get; set; }
            public string url { get; set; }
        }

        public class Name
        {
            public string family { get; set; }
            public List<string> given { get; set; }
        }

        /// <summary>
        /// HTTP method and url from a bundle entry's request part.
        /// </summary>
        public class Request
        {
            public string method { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Patient fields read from search results. It has the same shape as CreatePatientResponse,
        /// so found and created patients deserialize alike.
        /// </summary>
        public class Resource
        {
            public string birthDate { get; set; }
            public string gender { get; set; }
            public List<GeneralPractitioner> generalPractitioner { get; set; }
            public string id { get; set; }
            public List<Identifier> identifier { get; set; }
            public List<Name> name { get; set; }
        }

        public class Response
        {
            public string status { get; set; }
        }
        public class Account
        {
            public string uri { get; set; }
        }

        /// <summary>
        /// Metadata for one impression as listed by ListDigitalImpressions. The serializer reads
        /// createTime into a DateTime, and nested objects stay null when their key is absent from
        /// the JSON.
        /// </summary>
        public class DigitalImpression
        {
            public string name { get; set; }
            public string device { get; set; }
            public string deviceVersion { get; set; }
            public string software { get; set; }
            public string softwareVersion { get; set; }
            public string contentUri { get; set; }
            public List<Model> models { get; set; }
            public List<string> supportedFileTypes { get; set; }
            public Patient patient { get; set; }
            public DateTime createTime { get; set; }
            public string thumbnailContentUri { get; set; }
            public ExternalSourceId externalSourceId { get; set; }
            public User user { get; set; }
            public Account account { get; set; }
        }

        /// <summary>
        /// Identifies a record by partner, system and value; used on both Patient and
        /// DigitalImpression.
        /// </summary>
        public class ExternalSourceId
        {
            public string partner { get; set; }
            public string system { get; set; }
            public string value { get; set; }
        }

        /// <summary>
        /// One model inside an impression, with its display name, type and texture file names.
        /// </summary>
        public class Model
        {
            public string displayName { get; set; }
            public string type { get; set; }
            public List<string> textureFileNames { get; set; }
        }

        public class Patient
        {
            public string uri { get; set; }
            public string id { get; set; }
            public string familyName { get; set; }
            public string givenName { get; set; }
            public string birthday { get; set; }
            public ExternalSourceId externalSourceId { get; set; }
        }

        public class User
        {
            public string uri { get; set; }
        }

        /// <summary>
        /// Top-level FHIR Bundle returned by the Patient search: total counts the matches and entry
        /// holds them. If the JSON has no entry key, that list stays null.
        /// </summary>
        public class SearchPatientResponse
        {
            public List<Entry> entry { get; set; }
            public List<Link> link { get; set; }
            public int total { get; set; }
            public string type { get; set; }
        }

        public class CreatePatientResponse
        {
            public string birthDate { get; set; }
            public string gender { get; set; }
            public List<GeneralPractitioner> generalPractitioner { get; set; }
            public string id { get; set; }
            public List<Identifier> identifier { get; set; }
            public List<Name> name { get; set; }
        }

        /// <summary>
        /// One page of impressions; nextPageToken and totalSize describe what lies beyond it.
        /// </summary>
        public class ListDigitalImpressionsResult
        {
            public List<DigitalImpression> digitalImpressions { get; set; }
            public string nextPageToken { get; set; }
            public int totalSize { get; set; }
        }

        /// <summary>
        /// Both objects are created once per wrapper and reused by every method. Each request sets
        /// its own headers, so nothing is set on the client defaults.
        /// </summary>
        private readonly JavaScriptSerializer _jss = new JavaScriptSerializer();
        private readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Looks up patients by card ID; cardId is appended to the query string as given.
        /// </summary>
        public async Task<SearchPatientResponse> SearchPatients(string cardId, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, AgentSettings.DSCoreApiURL + "/v1beta/fhir/Patient?cardIDs=" + cardId))
            {
                requestMessage.Headers.Add("x-api-key", AgentSettings.DSCoreAPIKey);
                using (HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    // Cancellation is checked again after the send completes, so a token cancelled
                    // by then stops the call before the body is read.
                    cancellationToken.ThrowIfCancellationRequested();
                    // The body is read before the status check so the server's error text can
                    // become the exception message.
                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        throw new Exception(responseJSONString);
                    }

                    return _jss.Deserialize<SearchPatientResponse>(responseJSONString);
                }
            }
        }

        /// <summary>
        /// Creates a patient from the acquisition parameters. parameters.Gender must be non-null,
        /// because ToLower is called on it.
        /// </summary>
        public async Task<CreatePatientResponse> CreatePatient(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, AgentSettings.DSCoreApiURL + "/v1beta/fhir/Patient"))
            {
                requestMessage.Headers.Add("x-api-key", AgentSettings.DSCoreAPIKey);
                // Anonymous object serialized as is, so its member names become the JSON keys of
                // the FHIR Patient resource.
                var requestBody = new
                {
                    active = false,
                    name = new[]
                    {
                        new
                        {
                            // active is sent as false, and the name array has one entry with the
                            // last name as family and the first name as the only given name.
                            family = parameters.LastName,
                            given = new[] { parameters.FirstName }
                        }
                    },
                    birthDate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyy-MM-dd") : string.Empty,
                    gender = parameters.Gender.ToLower(),
                    identifier = new[]
                    {
                        new { system = "CardID", value = parameters.PreferredPatientId },
                        new { system = string.Empty, value = parameters.PreferredPatientId }
                    }
                };
                // birthDate holds DateOfBirth converted with ToDateTimeFromEpochMilliseconds and
                // formatted yyyy-MM-dd (e.g. "1990-03-05" for 5 March 1990), or an empty string
                // when DateOfBirth is null. Both identifier entries carry PreferredPatientId: once
                // under system CardID and once with an empty system.
                string json = _jss.Serialize(requestBody);
                // Sent as UTF-8 JSON with content type application/json.
                requestMessage.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                using (HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        throw new Exception(responseJSONString);
                    }

                    // The reply is read in the same Patient shape, including its id field.
                    CreatePatientResponse result = _jss.Deserialize<CreatePatientResponse>(responseJSONString);
                    return result;
                }
            }
        }

        /// <summary>
        /// Lists one patient's impressions in a single request of at most 100 per page. No page
        /// token is sent, so only the first page comes back, and nextPageToken in the result is
        /// left to the caller.
        /// </summary>
        public async Task<ListDigitalImpressionsResult> ListDigitalImpressions(string cardId, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, AgentSettings.DSCoreApiURL + "/v1beta/digitalImpressions?filter=patient.id=" + cardId + "&pageSize=100"))
            {
                requestMessage.Headers.Add("x-api-key", AgentSettings.DSCoreAPIKey);
                using (HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string responseJSONString = await responseMessage.Content.ReadAsStringAsync();

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        throw new Exception(responseJSONString);
                    }
                    
                    return _jss.Deserialize<ListDigitalImpressionsResult>(responseJSONString);
                }
            }
        }

        /// <summary>
        /// Downloads raw content. contentUri is appended after /v1beta/ and fileType goes in the
        /// query string, so contentUri is a path relative to that root.
        /// </summary>
        public async Task<byte[]> GetDigitalImpressionContent(string contentUri, string fileType, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, AgentSettings.DSCoreApiURL + "/v1beta/" + contentUri + "?fileType=" + fileType))
            {
                requestMessage.Headers.Add("x-api-key", AgentSettings.DSCoreAPIKey);
                using (HttpResponseMessage responseMessage = await _httpClient.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The bytes are read before the status check, but on failure only
                    // ReasonPhrase, not the body, goes into the exception.
                    byte[] responseBytes = await responseMessage.Content.ReadAsByteArrayAsync();

                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        throw new Exception(responseMessage.ReasonPhrase);
                    }

                    return responseBytes;
                }
            }
        }
    }
}
