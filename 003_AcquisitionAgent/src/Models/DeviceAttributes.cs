/*
 * Subclasses of DeviceAttributes, one for each kind of device, where each adds the fields that
 * device reports. DexisSoftwareDeviceAttributes builds on the software bridge attributes and adds
 * a file name.
 */
using Agent.Common.Models;

namespace Acquisition_Agent.Models
{
    /// <summary>
    /// What each kind of device tells about an image, sent with ImageReady.
    /// </summary>
    public class FileImportDeviceAttributes : DeviceAttributes
    {
        public string ImportPath { get; set; }
    }

    public class VistaScanDeviceAttributes : DeviceAttributes
    {
        public int ResX { get; set; }

        public int ResY { get; set; }
    }

    public class PsPixDeviceAttributes : DeviceAttributes
    {
        public string Size { get; set; }

        public string Resolution { get; set; }
    }

    public class GendexDeviceAttributes : DeviceAttributes
    {
        public int Resolution { get; set; }
    }

    public class TwainDeviceAttributes : DeviceAttributes
    {
        public string SourceName { get; set; }
    }

    public class SoftwareBridgeDeviceAttributes : DeviceAttributes
    {
        public string BridgeKey { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so readers can loop over it when no teeth
        /// were set.
        /// </summary>
        public int[] BridgeTeeth { get; set; } = new int[0];

        public bool PerformAutoRotate { get; set; }
    }

    public class DexisSoftwareDeviceAttributes : SoftwareBridgeDeviceAttributes
    {
        /// <summary>
        /// Keeps the bridge key, teeth and auto-rotate flag from its base and adds the file name.
        /// </summary>
        public string BridgeFilename { get; set; }
    }
}
