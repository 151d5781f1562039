/*
 * Holds the JSON message shapes that ShadewaveWrapper exchanges. RequestParams is serialized as
 * the request body. Each response type pairs an error code string with a Data object that is
 * deserialized from the reply.
 */
namespace Acquisition_Agent.Wrappers.Shadewave
{
    public class ShadewaveContracts
    {
        /// <summary>
        /// The parameters are positional: createSession sends the client code, patient id, first
        /// name and last name, while getImages sends only the session token.
        /// </summary>
        public class RequestParams
        {            
            public string serviceName { get; set; }
            public string methodName { get; set; }
            public string[] parameters { get; set; }
        }

        public class CreateSessionResponse
        {
            public string ErrorCode { get; set; }
            public CreateSessionResponseData Data { get; set; }
        }

        public class CreateSessionResponseData
        {
            public string Token { get; set; }
            public string Url { get; set; }
        }

        public class GetImagesResponse
        {
            public string ErrorCode { get; set; }
            public GetImagesResponseData Data { get; set; }
        }

        public class GetImagesResponseData
        {
            /// <summary>
            /// Holds one entry per returned image, each with its own URL and case URL.
            /// </summary>
            public ImageUrlList[] ImageList { get; set; }
        }

        public class ImageUrlList
        {
            public string Url { get; set; }
            public string CaseUrl { get; set; }
        }
    }
}
