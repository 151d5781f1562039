namespace Agent.Common.Models.Dto
{
    /// <summary>
    /// The data of a ShareImage message: the program to hand a volume to, the volume's files
    /// (VolumeDirectory is set when they fill a folder of their own) and the patient.
    /// </summary>
    public class ShareImage
    {
        public string Name { get; set; }

        public string ImagePath { get; set; }

        public string[] VolumePaths { get; set; } = new string[0];

        public string VolumeDirectory { get; set; }

        public string PreferredPatientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public long? DateOfBirth { get; set; }

        public string Gender { get; set; }
    }

    /// <summary>
    /// A program the Share endpoint can hand images to.
    /// </summary>
    public class ShareDevice
    {
        public string Name { get; set; }

        public string Endpoint { get; set; }

        public string[] Categories { get; set; } = new string[0];
    }
}
