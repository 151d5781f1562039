using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SolriDor.Filters;

namespace SolriDor
{
	public  delegate  void DeviceMessageHandler(object sender, DeviceMessageArgs e);

	/// <summary>
	/// Bit flags meant to be combined: controller bits run from 1 to 16, sensor bits from 128 to
	/// 4096, and removal is 8192; 32 and 64 mark an internal error and a capture request. The
	/// drivers' names stand beside them as aliases of the same bits. CNTLR_UNKNOWN is 0, so a flag
	/// test with it is always true, and only equality tells it apart.
	/// </summary>
	[Flags]
	public enum DeviceState : int
	{
		CNTLR_UNKNOWN = 0,
		CNTLR_KNOWN = 1,
		CNTLR_CONNECTED = 2,
		CNTLR_READY = 4,
		CNTLR_PROCESSING = 8,
		CNTLR_BUSY = 16,
		SENSOR_UNKNOWN = 128,
		SENSOR_KNOWN = 256,
		SENSOR_CONNECTED = 512,
		SENSOR_READY = 1024,
		SENSOR_NO_CALIBRATE = 2048,
		SENSOR_INITIALIZED = 4096,
		CNTLR_REMOVED = 8192,
		// Names used by the drivers (015 Product500, 013 ProductPAN, 017 Product630).
		INTERNAL_ERROR = 32,
		SEND_CAPTURE = 64,
		DEVICE_FOUND = CNTLR_KNOWN,
		DEVICE_STBY = CNTLR_READY,
		DEVICE_CAPTURING = CNTLR_PROCESSING,
		CaptureInProgress = CNTLR_PROCESSING,
		Initialized = SENSOR_INITIALIZED,
		DEVICE_MORIBUND = CNTLR_REMOVED,
		DeviceRemoved = CNTLR_REMOVED
	}

	public delegate void DeviceStatusChangeHandler(object sender, DeviceMessageArgs e);

	/// <summary>
	/// COM clients find this event interface by its GUID through IDispatch, so changing the GUID
	/// breaks existing registrations.
	/// </summary>
	[Guid("91581C9D-4810-4f21-9EF6-DA0E97468E8E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDeviceEvent
	{
		void  DeviceMessageEvent(object sender, DeviceMessageArgs e);
	}

	/// <summary>
	/// Summary description for IDevice.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDevice
	{
        /// <summary>
        /// DeviceName() returns the device name implementation identifier.
        /// Does not operate on device or system controllers.
        /// </summary>
        string   DeviceName();

		/// <summary>
		/// Use DeviceConfigure() to select specific fingerprint device type.
		/// Device type will determine how the fingerprint image is captured, it's 
		/// resolution, then clarity, etc.
		/// </summary>
		CommandResult DeviceConfigure(Object owner);

		/// <summary>
		/// DeviceOpen() opens communication with the fingerprint device and configures
		/// its parameters. You must configure the device before calling DeviceOpen().
		/// </summary>
		CommandResult DeviceOpen();

		/// <summary>
		/// DeviceReset() causes the selected fingerprint device application to reload
		/// and restart execution.
		/// </summary>
		CommandResult DeviceReset();
		
		/// <summary>
		/// DeviceGet() returns a PGM-style image of the imprint that is currently on the
		/// device. Call DeviceGet() until an image buffer is returned.
		/// </summary>
		CommandResult DeviceGet(ImageMode picMode);
		
		/// <summary>
		/// DeviceStatus() returns the status of the fingerprint device's resources. Some
		/// valid responses are "ready", "not ready", etc.
		/// </summary>
		CommandResult DeviceStatus();
		
		/// <summary>
		/// DeviceCapture() waits for a fingerprint imprint to be made on the device and
		/// returns a PGM-style binary dump of that impression as an image. If you write
		/// an application that depends on a fingerprint being made on a device that is
		/// connected to the system's network, you must use DeviceCapture() to capture
		/// the result of the fingerprint impression.
		/// </summary>
		CommandResult DeviceCapture(ImageMode picMode);

        CommandResult DeviceCaptureCancel();

		CommandResult DeviceParameterSet(string param, string value);

		CommandResult DeviceParameterGet(string param);

		CommandResult DeviceSetResolution(Resolution res);
		
		/// <summary>
		/// As a dual COM interface, early-bound clients rely on declaration order, so new members
		/// belong after this one.
		/// </summary>
		CommandResult DeviceSetSaturatedPixelValue(float spv);		
	}

	public delegate void TwainEventDelegate(object sender, System.EventArgs e);
}
