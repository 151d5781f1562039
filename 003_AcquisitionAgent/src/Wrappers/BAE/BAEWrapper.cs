using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using XdrSensorNET4;

namespace Acquisition_Agent.Wrappers.BAE;

public class BAEWrapper : NativeWindow
{
    private const int WmUser = 0x0400;

    #region DLL Imports

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_Initialize(IntPtr caller, uint msgBase, [MarshalAs(UnmanagedType.Bool)] bool loadCorrData = true);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_Exit();

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_EnumerateDevices([Out] CAMERA_INFO_TS[] devList, uint maxCount, ref int count );

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetTriggerMode(byte devID, uint mode);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetIntegrationTime(byte devID, uint IntegrationTime);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetCaptureMode(byte devID, uint mode);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetBinningMode(byte devID, uint mode);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_QueryBinningMode(byte devID, out uint mode);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetTriggerParameters(byte devID, uint BinningThreshold, ushort Pixel_cluster_counter_threshold);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetDynamicLineCorrection(byte devID, [MarshalAs(UnmanagedType.Bool)] bool on);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_GetImage(byte devID, IntPtr imgBuf, uint width, uint height, IntPtr cornerBitmap, [MarshalAs(UnmanagedType.Bool)] bool swTrig = false);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_SetCorrectionFileFolder([MarshalAs(UnmanagedType.LPStr)] string folder);

    [DllImport("baeDentalApi.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern uint fiAPI_QueryPixelSpacingX(byte devID, out double spacing);

    #endregion

    // Function return constants
    private const uint FIAPI_OK = 0;              // OK
    private const uint ERR_WAIT_OBJ = 1;              // WaitForSingleObject failed
    private const uint ERR_CTRL_EP = 2;              // Invalid control end point
    private const uint ERR_USB_DEV = 3;              // Unable to open USB device
    private const uint ERR_CTRLEP_RD = 4;              // USB control-read failed
    private const uint ERR_CTRLEP_WR = 5;              // USB control-write failed
    private const uint ERR_CYPRESS_DEV = 6;              // Invalid USB device pointer
    private const uint ERR_MUTEX = 7;              // Unable to open Mutex object
    private const uint ERR_TIMING_FILE = 8;              // Invalid X-ray control file name
    private const uint ERR_FPGA_RD = 9;              // FPGA_RD failed
    private const uint ERR_FPGA_WR = 10;              // FPGA_WR failed
    private const uint ERR_BULK_EP = 11;              // Invalid bulk-in end point
    private const uint ERR_INTR_EP = 12;              // Invalid interrupt end point
    private const uint ERR_BULK_XFER = 13;              // Bulk transfer failed
    private const uint ERR_INTR_XFER = 14;              // Interrupt transfer failed
    private const uint ERR_API_WINDOW = 15;              // Invalid wrapper window handle
    private const uint ERR_PKT_SIZE = 16;              // Invalid endpoint packet size
    private const uint ERR_POLL_TIMER = 17;              // Unable to allocate event timer
    private const uint ERR_ALLOC_MEM = 18;              // Unable to allocate memory
    private const uint ERR_INVALID_FOLDER = 19;              // Calibration folder path may be too long
    private const uint ERR_NEW_DEVICE = 20;              // Device SW revision does not support this operation
    private const uint ERR_OLD_DEVICE = 21;              // Device SW revision supports wrapper's functions
    private const uint ERR_CF_FLAT = 22;              // Invalid binning mode to generate flat
    private const uint ERR_MULT_INST = 23;              // Multiple wrapper instances
    private const uint ERR_INVALID_PARM = 24;              // Invalid function argument
    private const uint ERR_INVALID_DEVID = 25;              // Invalid device identifier
    private const uint ERR_FLAT_NOT_LOAD = 26;              // Flat file unavailable/not loaded
    private const uint ERR_DARK_NOT_LOAD = 27;              // Dark file unavailable/not loaded
    private const uint ERR_DFM_NOT_LOAD = 28;              // Defect map file unavailable/not loaded
    private const uint ERR_CAM_NOT_IDLE = 29;              // Unable to initiate image readout
    private const uint ERR_CAM_NOT_IMG_RDY = 30;              // Check image readiness first
    private const uint ERR_TIMEOUT_IMG_RDY = 31;              // Image readiness poll timed-out
    private const uint ERR_TIMEOUT_FLASH = 32;              // Flash operation poll failed
    private const uint ERR_FPGA_FILE = 33;              // Unable to open X-ray control file
    private const uint ERR_FPGA_FILE_ERR = 34;              // X-ray control parameter error
    private const uint ERR_MCU_FILE = 35;              // MCU file is corrupted
    private const uint ERR_INVALID_SN = 36;              // Cannot write serial number
    private const uint ERR_BUF_SIZE = 37;              // Buffer size too small
    private const uint ERR_FLASH_ERASE = 38;              // Flash erase failed
    private const uint ERR_FLASH_WRITE = 39;              // Flash write failed
    private const uint ERR_FLASH_READ = 40;              // Flash read failed
    private const uint ERR_FUNC_NOT_SUPPORT = 41;              // MCU firmware version designed to handle this
    private const uint ERR_SAVE_FILE = 42;              // Unable to save file
    private const uint ERR_OPEN_FILE = 43;              // Unable to open file
    private const uint ERR_CORR_FLASH_DATA = 44;              // View data to and from correction data mismatch
    private const uint ERR_CORR_FLASH_CRC = 45;              // View data CRC check error
    private const uint ERR_IMAGE_ALREADY_READ = 46;              // Image already read from device
    private const uint ERR_USER_DATA_SIZE = 47;              // USER code size is less than max size
    private const uint ERR_USER_DATA_BOUNDARY = 48;              // USER code does not fit in flash memory boundary

    // Function message definition
    private const uint FIWM_DEV_PLUGIN = 100;            // New device plugged
    private const uint FIWM_DEV_UNPLUG = 101;            // Device unplugged
    private const uint FIWM_ENUM_TF = 105;            // Unable to enumerate device interface
    private const uint FIWM_ENUM_CF = 106;            // Unable to load default corrections
    private const uint FIWM_XRAY_READY = 110;            // X-ray is on
    private const uint FIWM_XRAY_DISARMED = 111;            // X-ray turned off before readout, next X-ray pulse is no longer detected
    private const uint FIWM_XRAY_DETECTED = 112;            // X-ray pulse detected
    private const uint FIWM_IMAGE_READY = 113;            // Image is ready for readout
    private const uint FIWM_IMAGE_XFER = 114;            // Image is still being transfered from camera
    private const uint FIWM_IMAGE_READOUT = 115;            // Image is still being read-out from camera
    private const uint FIWM_HW_ERROR = 120;            // Hardware error
    private const uint FIWM_DEV_SUSPEND = 125;            // USB/device suspended
    private const uint FIWM_DEV_OVERCURRENT = 130;            // USB overcurrent
    private const uint FIWM_ENUMERATION_COMPLETE = 150;            // Device enumeration complete
    private const uint FIWM_STATUS_START = 160;            // Start of a long running operation
    private const uint FIWM_STATUS_STEP = 161;            // Status of a long running operation
    private const uint FIWM_NON_USB_20 = 170;            // USB host disallows to enable USB port

    // Max/min parameters constant
    private const uint MAX_INT_TIME = 2500;           // Maximum integration time in ms
    private const uint MIN_INT_TIME = 1;              // Minimum integration time in ms
    private const uint MAX_DEV_NUM = 15;             // Maximum number of devices
    private const int MAX_NAME_LEN = 128;            // Maximum camera name length
    private const uint DEF_QRY_BUF_SIZE = 256;            // Default query buffer size

    // Function constant definition
    private const uint API_CAP_RAW = 0;              // Capture Raw image
    private const uint API_CAP_DARK = 1;              // Capture Dark image
    private const uint API_CAP_FLAT = 2;              // Capture Flat image
    private const uint API_CAP_CORRECTED = 3;              // Capture Corrected image
    private const uint API_CAP_TEST = 4;              // Capture Test mode image
    private const uint API_CAP_CURVED = 5;              // Capture Curved corrected image
    private const uint API_CAP_HORZ = 6;              // Capture Horizontally oriented image
    private const uint API_CAP_VERT = 7;              // Capture Vertically oriented image
    private const uint API_BIN_1X1 = 0;              // Set binning 1x1 mode
    private const uint API_BIN_2X2 = 1;              // Set binning 2x2 mode
    private const uint API_TRIG_ARM_XRAY = 0;              // Set trigger mode to Arm X-ray
    private const uint API_TRIG_DISARM_XRAY = 1;              // Set trigger mode to Disarm X-ray
    private const uint DEF_INT_TIME = 700;            // Default integration time
    private const uint DEF_BIN_THRES = 500;            // Default binning threshold
    private const uint DEF_CLUST_THRES = 3;              // Default cluster counter threshold

    // Log function constant definition
    private const uint API_LOG_OFF = 0x0;                        // Logging Off
    private const uint API_LOG_ON = 0x1;                        // Logging On
    private const uint API_LOG_LEVEL_VERBOSE = 0x0;                        // Log verbose
    private const uint API_LOG_LEVEL_TRACE = 0x1;                        // Log trace
    private const uint API_LOG_LEVEL_DEBUG = 0x2;                        // Log debug
    private const uint API_LOG_LEVEL_INFO = 0x3;                        // Log information
    private const uint API_LOG_LEVEL_WARN = 0x4;                        // Log warn
    private const uint API_LOG_LEVEL_ERROR = 0x5;                        // Log error
    private const uint API_LOG_LEVEL_FATAL = 0x6;                        // Log fatal
    private const uint API_LOG_MEDIA_DBGWND = 0x1;                        // Log at Debug window
    private const uint API_LOG_MEDIA_FILE = 0x2;                        // Log at File
    private const uint API_LOG_BOTH = 0x3;                        // Log at both Debug window and File

    private readonly object _locker = new object();

    /// <summary>
    /// The layout has to match the driver's record: two bytes, then two fixed 128-character
    /// strings, then width and height. Changing the field order or SizeConst breaks the marshalling
    /// of fiAPI_EnumerateDevices.
    /// </summary>
    public struct CAMERA_INFO_TS
    {
        public byte devID;
        public byte port;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_NAME_LEN)]
        public string sn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_NAME_LEN)]
        public string name;
        public ushort width;
        public ushort height;
    }

    private CAMERA_INFO_TS[] _deviceList = Array.Empty<CAMERA_INFO_TS>();
    public CAMERA_INFO_TS[] DeviceList
    {
        get { lock (_locker) { return _deviceList; } }
        set { lock (_locker) { _deviceList = value; } }
    }
    
    private bool _xrayReady;
    public bool XrayReady
    {
        get { lock (_locker) { return _xrayReady; } }
        private set { lock (_locker) { _xrayReady = value; } }
    }

    private bool _xrayDetected;
    public bool XrayDetected
    {
        get { lock (_locker) { return _xrayDetected; } }
        private set { lock (_locker) { _xrayDetected = value; } }
    }

    private bool _imageReady;
    public bool ImageReady
    {
        get { lock (_locker) { return _imageReady; } }
        private set { lock (_locker) { _imageReady = value; } }
    }

    private bool _correctionFilesError;
    public bool CorrectionFilesError
    {
        get { lock (_locker) { return _correctionFilesError; } }
        private set { lock (_locker) { _correctionFilesError = value; } }
    }

    private bool _hardwareError;
    public bool HardwareError
    {
        get { lock (_locker) { return _hardwareError; } }
        private set { lock (_locker) { _hardwareError = value; } }
    }

    public void Initialize(string deviceName)
    {
        // Every driver call is marshalled onto the UI thread that owns the window handle. The same
        // thread then both calls the driver and receives its posted notices.
        if (Program.MainForm.InvokeRequired)
        {
            Program.MainForm.Invoke(new Action<string>(Initialize), deviceName);
            return;
        }
        // The hidden window is created once, on the UI thread, and reused across later Initialize
        // calls. The driver posts its notices to this handle, so it must exist before
        // fiAPI_Initialize.
        if (Handle == IntPtr.Zero)
            CreateHandle(new CreateParams { Caption = "BAE Wrapper" });

        // Clears the notice flags before the driver is started. Notices from a previous session
        // then cannot count for this one. WndProc only ever sets these flags to true, so this is
        // the only place they go back to false.
        XrayReady = false;
        XrayDetected = false;
        ImageReady = false;
        CorrectionFilesError = false;
        HardwareError = false;
        // Only these four model names are accepted, and any other name throws before the driver is
        // touched. ArmDevices uses the same four names.
        var correctionFilePath = deviceName switch
        {
            "ClioPrime" => AgentSettings.ClioPrimeCorrectionFilePath,
            "GEM" => AgentSettings.GemCorrectionFilePath,
            "CARINA" => AgentSettings.CarinaCorrectionFilePath,
            "Duo" => AgentSettings.DuoCorrectionFilePath,
            _ => throw new ArgumentOutOfRangeException()
        };
        var result = fiAPI_SetCorrectionFileFolder(correctionFilePath);
        CheckXrayReturn(result, nameof(fiAPI_SetCorrectionFileFolder));
        // The message base given here is WmUser, so the driver's notices arrive in WndProc as
        // WmUser with the notice code in WParam. The correction folder has to be set first,
        // because loadCorrData = true makes this call load corrections from that folder.
        result = fiAPI_Initialize(Handle, WmUser, true);
        CheckXrayReturn(result, nameof(fiAPI_Initialize));
    }

    public void Free()
    {
        if (Program.MainForm.InvokeRequired)
        {
            Program.MainForm.Invoke(new Action(Free));
            return;
        }
        // The driver is shut down before the window is destroyed, so it stops posting notices to
        // the handle. If fiAPI_Exit returns an error, the exception is thrown before DestroyHandle
        // runs.
        var result = fiAPI_Exit();
        CheckXrayReturn(result, nameof(fiAPI_Exit));
        // Mono's X11 driver destroys only the windows of controls; there the window is released
        // from this wrapper instead and closes with the process.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            DestroyHandle();
        else
            ReleaseHandle();
    }

    public void EnumerateDevices()
    {
        if (Program.MainForm.InvokeRequired)
        {
            Program.MainForm.Invoke(new Action(EnumerateDevices));
            return;
        }
        // The driver fills up to MAX_DEV_NUM entries and reports how many through count. The array
        // is then trimmed to that count, so zero sensors leaves an empty DeviceList.
        var deviceList = new CAMERA_INFO_TS[MAX_DEV_NUM];
        var count = 0;
        var result = fiAPI_EnumerateDevices(deviceList, MAX_DEV_NUM, ref count);
        CheckXrayReturn(result, nameof(fiAPI_EnumerateDevices));
        Array.Resize(ref deviceList, count);
        // The trimmed array replaces the old one as a whole. The lock guards only this reference
        // swap, and callers then iterate the array they received.
        DeviceList = deviceList;
    }

    public void ArmDevices(string deviceName)
    {
        if (Program.MainForm.InvokeRequired)
        {
            Program.MainForm.Invoke(new Action<string>(ArmDevices), deviceName);
            return;
        }

        var useBinnedCapture = deviceName switch
        {
            "ClioPrime" => AgentSettings.ClioPrimeUseBinnedCapture,
            "GEM" => AgentSettings.GemUseBinnedCapture,
            "CARINA" => AgentSettings.CarinaUseBinnedCapture,
            "Duo" => AgentSettings.DuoUseBinnedCapture,
            _ => throw new ArgumentOutOfRangeException(),
        };
        // Each sensor is configured fully: capture mode, binning, line correction, integration
        // time and optional trigger parameters. Only after that is it armed, so arming is always
        // the last step per device. A failing call throws and leaves later sensors unarmed.
        foreach (var device in DeviceList)
        {
            var result = fiAPI_SetCaptureMode(device.devID, API_CAP_CORRECTED);
            CheckXrayReturn(result, nameof(fiAPI_SetCaptureMode));
            // The same binning choice is applied to every sensor. TransferImage and
            // GetPixelSpacing later query the mode back from the device rather than reading this
            // setting.
            result = fiAPI_SetBinningMode(device.devID, (uint)(useBinnedCapture ? API_BIN_2X2 : API_BIN_1X1));
            CheckXrayReturn(result, nameof(fiAPI_SetBinningMode));
            result = fiAPI_SetDynamicLineCorrection(device.devID, AgentSettings.BaeDynamicLineCorrection);
            CheckXrayReturn(result, nameof(fiAPI_SetDynamicLineCorrection));
            result = fiAPI_SetIntegrationTime(device.devID, AgentSettings.BaeIntegrationTime);
            CheckXrayReturn(result, nameof(fiAPI_SetIntegrationTime));
            if (AgentSettings.BaeSetTriggerParameters)
            {
                // The settings values are cast to the driver's widths. A cluster threshold above
                // 65535 wraps in the ushort cast.
                result = fiAPI_SetTriggerParameters(device.devID, (uint)AgentSettings.BaeBinningThreshold, (ushort)AgentSettings.BaeClusterCounterThreshold);
                CheckXrayReturn(result, nameof(fiAPI_SetTriggerParameters));
            }
            result = fiAPI_SetTriggerMode(device.devID, API_TRIG_ARM_XRAY);
            CheckXrayReturn(result, nameof(fiAPI_SetTriggerMode));
        }
    }

    public void DisarmDevices()
    {
        if (Program.MainForm.InvokeRequired)
        {
            Program.MainForm.Invoke(new Action(DisarmDevices));
            return;
        }
        foreach (var device in DeviceList)
        {
            // Disarming every sensor has no effect on the notice flags. They keep their values
            // until the next Initialize.
            var result = fiAPI_SetTriggerMode(device.devID, API_TRIG_DISARM_XRAY);
            CheckXrayReturn(result, nameof(fiAPI_SetTriggerMode));
        }
    }

    public Image TransferImage()
    {
        if (Program.MainForm.InvokeRequired)
            return (Image)Program.MainForm.Invoke(new Func<Image>(TransferImage));

        var imgBuf = IntPtr.Zero;
        var imgCorner = IntPtr.Zero;
        try
        {
            // Only the first enumerated sensor is read. With an empty DeviceList, First() throws
            // InvalidOperationException before any native memory is allocated.
            var device = DeviceList.First();
            int width = device.width;
            int height = device.height;
            var result = fiAPI_QueryBinningMode(device.devID, out var mode);
            CheckXrayReturn(result, nameof(fiAPI_QueryBinningMode));
            if (mode == API_BIN_2X2)
            {
                width /= 2;
                height /= 2;
            }
            // The width and height stored at enumeration are for 1x1. In 2x2 binning both are
            // halved before sizing the buffers, so 1000 x 1400 becomes 500 x 700. That gives
            // 500*700*2 = 700000 bytes for the 16-bit image and 350000 bytes for the
            // one-byte-per-pixel corner map.
            imgBuf = Marshal.AllocHGlobal(width * height * sizeof(short));
            // The corner buffer is one byte per pixel and covers the same width and height as the
            // image.
            imgCorner = Marshal.AllocHGlobal(width * height);
            result = fiAPI_GetImage(device.devID, imgBuf, (uint)width, (uint)height, imgCorner);
            CheckXrayReturn(result, nameof(fiAPI_GetImage));
            var corner = new byte[width * height];
            Marshal.Copy(imgCorner, corner, 0, corner.Length);
            // The corner map is wrapped as an 8-bit image only for the auto-exposure pass. It is
            // disposed right after, while imgBuf still holds the adjusted 16-bit data.
            using (var cornerImage = Image.LoadPixelData<L8>(corner, width, height))
            {
                AutoExposure.Apply(imgBuf, cornerImage, width, height, false);
            }
            var dest = new byte[width * height * sizeof(short)];
            Marshal.Copy(imgBuf, dest, 0, dest.Length);
            var bytes = new byte[width * height];
            for (var i = 0; i < bytes.Length; i++)
            {
                // This takes the odd byte of each little-endian 16-bit sample, which is its high
                // byte, and drops the low 8 bits. A sample of 0x1234 is stored as 0x34, 0x12, so
                // it yields 0x12 = 18.
                bytes[i] = dest[i * 2 + 1];
                // Inverts the grey level, so the 18 above becomes 255 - 18 = 237.
                bytes[i] = (byte)(255 - bytes[i]);
            }
            return Image.LoadPixelData<L8>(bytes, width, height);
        }
        finally
        {
            // Both pointers start as IntPtr.Zero, and FreeHGlobal does nothing for IntPtr.Zero.
            // This makes the frees correct even when an exception is thrown before either
            // allocation.
            Marshal.FreeHGlobal(imgBuf);
            Marshal.FreeHGlobal(imgCorner);
        }
    }

    public string GetSerialNumber()
    {
        if (Program.MainForm.InvokeRequired)
            return (string)Program.MainForm.Invoke(new Func<string>(GetSerialNumber));
        // Returns the serial of the first enumerated sensor and throws if none was found. The
        // string is limited to MAX_NAME_LEN characters by the struct's fixed-length marshalling.
        return DeviceList.First().sn;
    }

    public double GetPixelSpacing()
    {
        if (Program.MainForm.InvokeRequired)
            return (double)Program.MainForm.Invoke(new Func<double>(GetPixelSpacing));
        var device = DeviceList.First();
        // The driver's spacing is doubled for any mode other than 1x1, so 0.02 becomes 0.04 in
        // 2x2. This matches the halved image size in TransferImage.
        var result = fiAPI_QueryBinningMode(device.devID, out var binningMode);
        CheckXrayReturn(result, nameof(fiAPI_QueryBinningMode));
        result = fiAPI_QueryPixelSpacingX(device.devID, out var spacing);
        CheckXrayReturn(result, nameof(fiAPI_QueryPixelSpacingX));
        return binningMode != API_BIN_1X1
            ? spacing * 2
            : spacing;
    }

    protected override void WndProc(ref Message m)
    {
        // Notices with a zero WParam are ignored. Codes not listed, such as FIWM_XRAY_DISARMED or
        // FIWM_IMAGE_XFER, fall through without changing any flag.
        if (m.Msg == WmUser && m.WParam != IntPtr.Zero)
        {
            switch (m.WParam.ToInt32())
            {
                case (int)FIWM_DEV_PLUGIN:
                case (int)FIWM_DEV_SUSPEND:
                case (int)FIWM_DEV_OVERCURRENT:
                case (int)FIWM_NON_USB_20:
                case (int)FIWM_STATUS_START:
                case (int)FIWM_STATUS_STEP:
                case (int)FIWM_ENUMERATION_COMPLETE:
                    break;
                case (int)FIWM_XRAY_READY:
                    XrayReady = true;    
                    break;
                case (int)FIWM_XRAY_DETECTED:
                    XrayDetected = true;    
                    break;
                case (int)FIWM_IMAGE_READY:
                    ImageReady = true;    
                    break;
                case (int)FIWM_ENUM_CF:
                    CorrectionFilesError = true;
                    break;
                // An unplug and a failure to enumerate the device interface are both reported the
                // same way as a hardware error.
                case (int)FIWM_DEV_UNPLUG:
                case (int)FIWM_ENUM_TF:
                case (int)FIWM_HW_ERROR:
                    HardwareError = true;    
                    break;
            }
        }
        // Every message is still passed on to the default handling, including driver notices.
        base.WndProc(ref m);
    }

    /// <summary>
    /// Any code other than FIAPI_OK becomes an exception naming the driver function and the raw
    /// numeric code. That code can be matched against the ERR_ constants above.
    /// </summary>
    private void CheckXrayReturn(uint returnCode, string function)
    {
        if (returnCode != FIAPI_OK)
            throw new Exception($"X-ray {function} returned: {returnCode}");
    }
}
