/*
 * Defines the payloads of the DTX Studio OPP web API and builds their request envelopes for
 * OPPWebAPIClient. Request messages derive from the Bridge's RequestMessage and answers from its
 * ResponseMessage, so Call can check returnCode on each; GetRequest stamps contract and operation
 * into a message before wrapping it with a version 1 header.
 */
using Acquisition_Agent.Wrappers.DtxStudioBridge;

namespace Acquisition_Agent.Wrappers.OppWebAPI
{
    /// <summary>
    /// JSON shapes of the DTX Studio OPP web API. Requests and responses use the same envelope
    /// (header + message with contract and operation) as the DTX Studio Bridge contracts.
    /// </summary>
    public static class OPPWebAPIContracts
    {
        public class DTXPatient
        {
            public string id { get; set; }
            public string birthdate { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            public string gender { get; set; }
        }

        public class Image2D
        {
            public string id { get; set; }
            public string URL { get; set; }
            public int[] toothNumbers { get; set; }
        }

        public class Scan
        {
            public string id { get; set; }
            public string previewURL { get; set; }
            public int[] toothNumbers { get; set; }
        }

        public class UpdatePatientRequestMessage : DtxContracts.RequestMessage
        {
            public DTXPatient patient { get; set; }
            public bool createIfMissing { get; set; }
        }

        /// <summary>
        /// Shared by the images, ctData, surfaces, acquire and viewImage requests; imageId is set
        /// only for viewImage.
        /// </summary>
        public class PatientRequestMessage : DtxContracts.RequestMessage
        {
            public string patientId { get; set; }
            public string imageId { get; set; }
        }

        public class ImageResponseMessage : DtxContracts.ResponseMessage
        {
            public Image2D[] images { get; set; }
        }

        /// <summary>
        /// CT data and 3D surfaces both answer with Scan arrays, which carry a preview URL rather
        /// than a full image URL.
        /// </summary>
        public class CTDataResponseMessage : DtxContracts.ResponseMessage
        {
            public Scan[] scans { get; set; }
        }

        public class ThreeDeeSurfacesResponseMessage : DtxContracts.ResponseMessage
        {
            public Scan[] scans { get; set; }
        }

        /// <summary>
        /// Lets OPPWebAPIClient.Call deserialize any answer envelope with its message typed as T.
        /// </summary>
        public class Response<T> where T : DtxContracts.ResponseMessage
        {
            public DtxContracts.Header header { get; set; }
            public T message { get; set; }
        }

        /// <summary>
        /// Sets contract and operation on the passed message object itself, so the caller's
        /// instance is changed rather than copied.
        /// </summary>
        public static DtxContracts.Request GetRequest(string contract, string operation, DtxContracts.RequestMessage message)
        {
            message.contract = contract;
            message.operation = operation;
            return new DtxContracts.Request { header = new DtxContracts.Header { version = 1 }, message = message };
        }
    }
}
