namespace Agent.Common.Models
{
    /// <summary>
    /// The data of a BridgePatient message: the imaging program to open and the patient.
    /// </summary>
    public class BridgePatientParameters
    {
        public string Bridge { get; set; }

        public long PatientId { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public long? DateOfBirth { get; set; }

        public string Gender { get; set; }
    }
}
