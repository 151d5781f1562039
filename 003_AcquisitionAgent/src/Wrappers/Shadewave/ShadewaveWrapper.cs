/*
 * Makes blocking calls to the Shadewave service. Each public method builds a RequestParams,
 * serializes it with MessageBroker, starts PostRequest and waits on the task with the caller's
 * token before deserializing the reply. The same endpoint serves both calls, and the method name
 * travels inside the body. PostRequest also receives the method name only to pick the timeout.
 */
using Acquisition_Agent.Wrappers.Shadewave;
using Agent.Common;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Acquisition_Agent.Wrappers.Shadewave
{
    public static class ShadewaveWrapper
    {
        public static ShadewaveContracts.CreateSessionResponse CreateSession(string patientId, string firstName, string lastName, CancellationToken cancellationToken)
        {
            string clientCode = "<client-code>";
            // The order must match what createSession expects: client code, patient id, first
            // name, last name.
            string[] param = { clientCode, patientId, firstName, lastName };
            var request = new ShadewaveContracts.RequestParams { serviceName = "SWDentrix", methodName = "createSession", parameters = param };
            var requestMessage = MessageBroker.Serialize(request);
            var responseMessageTask = PostRequest(requestMessage, "createSession", cancellationToken);
            // Blocks the calling thread until the post finishes or the token is cancelled.
            responseMessageTask.Wait(cancellationToken);

            if (responseMessageTask.IsFaulted)
            {
                throw responseMessageTask.Exception.Flatten();
            }

            return responseMessageTask.IsCanceled ? null : MessageBroker.Deserialize<ShadewaveContracts.CreateSessionResponse>(responseMessageTask.Result);
        }

        public static ShadewaveContracts.GetImagesResponse GetImages(string token, CancellationToken cancellationToken)
        {
            string[] param = { token };
            var request = new ShadewaveContracts.RequestParams { serviceName = "SWDentrix", methodName = "getImages", parameters = param };
            var requestMessage = MessageBroker.Serialize(request);
            var responseMessageTask = PostRequest(requestMessage, "getImages", cancellationToken);
            responseMessageTask.Wait(cancellationToken);

            if (responseMessageTask.IsFaulted)
            {
                throw responseMessageTask.Exception.Flatten();
            }

            return responseMessageTask.IsCanceled ? null : MessageBroker.Deserialize<ShadewaveContracts.GetImagesResponse>(responseMessageTask.Result);
        }

        private async static Task<string> PostRequest(string message, string requestMethod, CancellationToken cancellationToken)
        {
            // A new HttpClient is created per call and disposed afterwards, so the timeout set
            // below affects only this request.
            using (var httpClient = new HttpClient())
            {
                using (var content = new StringContent(message))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    try
                    {
                        // The service path and query are appended to the configured base URL as
                        // written.
                        var endpoint = new Uri(AgentSettings.ShadewaveURL + "/swapi/?contentType=application/json/");
                        // Only getImages gets 305 seconds, which is the five-minute session plus
                        // five seconds; createSession keeps HttpClient's 100-second default.
                        if (requestMethod == "getImages")
                        {
                            //Try to get image for 5 mins (MAX session time)
                            httpClient.Timeout = TimeSpan.FromSeconds(305);
                        }
                        // ConfigureAwait(false) lets the continuation run without the captured
                        // context, which matters because the callers block on this task with Wait.
                        using (var response = await httpClient.PostAsync(endpoint, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                        {
                            // The body is returned whatever the HTTP status, so error replies go
                            // on to deserialization.
                            return await response.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }
                    catch(Exception ex)
                    {
                        ((BitFactory.Logging.Logger)MessageBroker.Logger).LogError($"PostRequest error in ShadewaveWrapper.cs. Exception: {ex}");
                        // Logs the failure, then rethrows with the original stack so the waiting
                        // caller sees it.
                        throw;                        
                    }
                }
            }

        }


    }
}
