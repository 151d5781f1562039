namespace Agent.Common.Models
{
    /// <summary>
    /// The data of a BeginAcquisition message: the device, the category and the patient.
    /// </summary>
    public class AcquisitionParameters
    {
        public string Name { get; set; }

        public string Category { get; set; }

        public bool IsSingleAcquisition { get; set; }

        public bool IsImageAcquisition { get; set; }

        public string PatientId { get; set; }

        public string PreferredPatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public long? DateOfBirth { get; set; }

        public string Gender { get; set; }

        public int[] ToothNumbers { get; set; } = new int[0];
    }
}
