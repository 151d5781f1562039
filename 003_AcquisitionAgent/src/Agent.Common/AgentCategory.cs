namespace Agent.Common
{
    /// <summary>
    /// The image categories a device acquires, as the browser names them.
    /// </summary>
    public static class AgentCategory
    {
        public const string DigitalSensor = "DigitalSensor";
        public const string Panoramic = "Panoramic";
        public const string Cephalometric = "Cephalometric";
        public const string PhosphorPlate = "PhosphorPlate";
        public const string IntraoralCamera = "IntraoralCamera";
        public const string DigitalCamera = "DigitalCamera";
        public const string ThreeDeeModel = "ThreeDeeModel";
        public const string ThreeDeeVolume = "ThreeDeeVolume";

        /// <summary>
        /// X-ray categories give grayscale images; cameras and 3D give colour.
        /// </summary>
        public static bool IsGrayscale(string category)
        {
            return category == DigitalSensor || category == Panoramic || category == Cephalometric || category == PhosphorPlate;
        }
    }
}
