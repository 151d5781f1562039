/*
 * An abstract base for test devices: each DeviceBase member it overrides does nothing, returns
 * true for a configuration read, or returns CommandResult.SUCCESS, so a derived test device
 * overrides only the calls a test checks.
 */
using SolriDor.Common;
using SolriDor.Filters;

namespace SolriDor.Tests
{
    /// <summary>
    /// A device for the tests that does nothing and reports success on every command; the tests'
    /// own devices override what they need.
    /// </summary>
    public abstract class IdleTestDevice : DeviceBase
    {
        protected IdleTestDevice() { }

        /// <summary>
        /// Passes the device file name on to DeviceBase unchanged; a subclass picks this or the
        /// parameterless constructor.
        /// </summary>
        protected IdleTestDevice(string xmlFileName) : base(xmlFileName) { }

        /// <summary>
        /// Reports the read as successful without opening fileName, so the device keeps whatever
        /// state its constructor set.
        /// </summary>
        public override bool ConfigurationRead(string fileName) { return true; }
        public override void ConfigurationSave(string fileName) { }
        /// <summary>
        /// This heartbeat polls nothing and sends no message.
        /// </summary>
        public override void HeartbeatEventHandler() { }
        public override CommandResult DeviceStatus() { return CommandResult.SUCCESS; }
        public override CommandResult DeviceCaptureClose() { return CommandResult.SUCCESS; }
        /// <summary>
        /// Every capture, get, cancel and parameter call answers SUCCESS at once and produces no
        /// image or value.
        /// </summary>
        public override CommandResult DeviceCapture(ImageMode picMode) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceGet(ImageMode picMode) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceCaptureCancel() { return CommandResult.SUCCESS; }
        public override CommandResult DeviceParameterSet(string param, string value) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceParameterGet(string param) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceReset() { return CommandResult.SUCCESS; }
        public override CommandResult DeviceSetResolution(Resolution res) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceSetSaturatedPixelValue(float spv) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceConfigure(object owner) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceConfigureSensors(object owner) { return CommandResult.SUCCESS; }
        public override CommandResult DeviceOpen() { return CommandResult.SUCCESS; }
    }
}
