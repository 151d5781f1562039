namespace Agent.Common.Models
{
    /// <summary>
    /// The image categories; their names are the strings of AgentCategory.
    /// </summary>
    public enum ImageCategory
    {
        DigitalSensor,
        Panoramic,
        Cephalometric,
        PhosphorPlate,
        IntraoralCamera,
        DigitalCamera,
        ThreeDeeModel,
        ThreeDeeVolume
    }
}
