namespace Agent.Common.Models
{
    /// <summary>
    /// The data of an OpenImage message: the imaging program, the image's key there and the
    /// patient.
    /// </summary>
    public class OpenImage
    {
        public string Name { get; set; }

        public string BridgeKey { get; set; }

        public string PreferredPatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public long? DateOfBirth { get; set; }

        public string Gender { get; set; }
    }
}
