namespace Agent.Common.Models
{
    /// <summary>
    /// Sent with ImageReady: what the device tells about the image.
    /// </summary>
    public class DeviceAttributes
    {
        public double PixelSpacing { get; set; }

        public string SerialNumber { get; set; }
    }

    public class SimulationDeviceAttributes : DeviceAttributes
    {
        public string Gender { get; set; }

        public string Category { get; set; }

        public int[] ToothNumbers { get; set; } = new int[0];
    }
}
