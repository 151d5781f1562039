// Missing part of the TWAIN client, written from PTwain's device selection: the details of the
// selected device.
namespace Melravia.TwainClient
{
    public class DeviceProperties
    {
        public string Manufacturer { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string ConfigurationFilePath { get; set; } = "";
        public int ImageResolution { get; set; }
        public float SaturatedPixelPercent { get; set; }
    }
}
