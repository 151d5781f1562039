using System;
using System.Runtime.InteropServices;

namespace RalteRel
{
    /// <summary>
    /// Class device630, that handle all basic functions of SDK like,
    /// - Open device
    /// - Close device
    /// - configure device etc
    /// managed wrapper is used to convert native structures to managed structures in allmost all the functions
    /// </summary>
    public partial class Device630
    {
        /// <summary>
        /// path of the calibration file
        /// </summary>
        public string CalFilePath;

        /// <summary>
        /// variable to store device id, can't be changed
        /// </summary>
        public string DeviceID;
        /// <summary>
        /// variable to store the sensor type available with the device
        /// </summary>
        public string SensorType;
        /// <summary>
        /// variable to get the sensor speed available with the device
        /// </summary>
        public string SensorSpeed;
        /// <summary>
        /// variable to get the model id of electronics card
        /// </summary>
        public string ControllerModel;
        /// <summary>
        /// variable to get firmware no available within device
        /// </summary>
        public string FirmwareNumber;
        /// <summary>
        /// variable to get the firmware revsion no of the firmware on electronics card
        /// </summary>
        public string FirmwareRev;
        /// <summary>
        /// variable to get the serial no of the firmware available on electronics card
        /// </summary>
        public string FirmwareSerialNum;
        /// <summary>
        /// variable to get or can set custom field 1
        /// </summary>
        public string CustomField1;
        /// <summary>
        /// variable to get or can set custom field 2
        /// </summary>
        public string CustomField2;
        /// <summary>
        /// variable to get user information log
        /// </summary>
        public string UserInfo;
        /// <summary>
        /// integer variable to get type of sensor
        /// </summary>
        public Int32 vSensorType;
        /// <summary>
        /// integer variable to get the user to set what picture buffer to be used
        /// PIC_BUFFER_OFF
        /// PIC_DARKFRAME_ONLY
        /// PIC_CONTINUE_DARK_SUBTAR
        /// PIC_SINGLE_DARK_SUBTRACT
        /// PIC_STOP_CONT_DARK_SUBTR
        /// PIC_FREEZE_IMAGE_ENABLE
        /// PIC_FREEZE_IMAGE_DISABLE
        /// </summary>
        public int PictureBuffer;
        /// <summary>
        /// integer variable to get or set the height parameter of crop area
        /// </summary>
        public int Height;
        /// <summary>
        /// variable to get or set the width parameter of crop area
        /// </summary>
        public int Width;
        /// <summary>
        /// variable to get or set the integration time of of sensor ( updated after sensor arming to specific value)
        /// </summary>
        public int IntegrationTime;
        /// <summary>
        /// variable to integer mode
        /// </summary>
        public int IntegerMode;
        /// <summary>
        /// variable to get or set binning mode
        /// </summary>
        public int BiningMode;
        /// <summary>
        /// variable to get or set trigger mode (exernal or internal)
        /// </summary>
        public int TriggerMode;
        /// <summary>
        /// variable to get or set triggering level
        /// </summary>
        public int TriggeringLevel;
        /// <summary>
        /// variable to get or set detector chain offset
        /// </summary>
        public int ChainOffsetSelection;
        /// <summary>
        /// variable to get or set cono nb offset
        /// </summary>
        public int ManualChainOffset;
        /// <summary>
        /// variable if true then sensor will rearm automatic after getting or enableing continuous aquisition
        /// </summary>
        public bool AutoRearm;
        /// <summary>
        /// variable to get or set gain parameter
        /// </summary>
        public int Gain;
        /// <summary>
        /// variable to get or set xray detection time-out
        /// </summary>
        public int XRayTimeout;
        /// <summary>
        /// variable to get the acquisition mode of the sensor
        /// </summary>
        public int ArmMode;
        /// <summary>
        /// variable used to get the aqusition cancel status
        /// </summary>
        public bool CancelAquisition;
        /// <summary>
        /// variable used to check the calibration file used or not
        /// </summary>
        public bool CalFileLoaded;
        /// <summary>
        /// variable which tell the unplug device
        /// </summary>
        public static bool DeviceUnplugged;
        /// <summary>
        /// variable used to check the xrays are we detected or not
        /// </summary>
        public static bool XrayDetected;
        /// <summary>
        /// object of XRay_DEVICE_INFO, which has device id, product type, product speed etc in vDeviceInfo->DeviceID
        /// </summary>
        public unsafe XRay_DEVICE_INFO * vDeviceInfo;
        /// <summary>
        /// handle of the device, created for the .net client
        /// </summary>
        public unsafe void * vDeviceHandle;
        /// <summary>
        /// default constructor
        /// </summary>
        public unsafe Device630()
        {
            // This static counter is reset for each new instance, so creating a second Device630
            // also resets it for any existing one.
            Module1.kj = 0;
            // An empty DeviceID rather than null lets GetDeviceID run before a device has been
            // detected.
            DeviceID = "";
            string unknown = "Unknown";
            SensorType = unknown;
            SensorSpeed = unknown;
            ControllerModel = unknown;
            // A null handle marks that no device is open yet.
            vDeviceHandle = null;
            CalFileLoaded = false;
            // Cancellation starts as set, so no acquisition counts as running until one is
            // started.
            CancelAquisition = true;
            // Callbacks are set up last, after the fields they may touch have their starting
            // values.
            InitCallbacks();
        }

        /// <summary>
        /// delegate type of the device notification call back
        /// </summary>
        public unsafe delegate void myCALLBACKDelegate(XRay_CALLBACK* pCallBackInfo, int nCallBackCount);

        /// <summary>
        /// handle which keeps the notification call back alive
        /// </summary>
        public static GCHandle CallbackHandle = default(GCHandle);

        /// <summary>
        /// call back function called by the sdk to inform about the device unpluged
        /// </summary>
        /// <param name="pCallBackInfo"></param>
        /// <param name="nCallBackCount"></param>
        public static unsafe void CallBackNotification(XRay_CALLBACK * pCallBackInfo, int nCallBackCount)
        {
            // The plug status is read as an int at byte offset 260 of the callback record, so this
            // offset must match the native layout of XRay_CALLBACK; any other status value than
            // UnplugedDevice counts as plugged.
            if (*(int*)((byte*)pCallBackInfo + 260) == (int)EXRayDevicePlugingStatus.UnplugedDevice)
            {
                // DeviceUnplugged is static, so one notification changes the connected state seen
                // by every Device630 instance.
                DeviceUnplugged = true;
            }
            else
            {
                DeviceUnplugged = false;
            }
        }

        /// <summary>
        /// delegate type of the device event call back
        /// We used this delegate only when we call .net manged call back function from unmanaged control
        /// </summary>
        public unsafe delegate void myCALLBACKEventDelegate(int nEventId, void* pCallbackData, uint unSize);

        /// <summary>
        /// handle which keeps the device event call back alive
        /// </summary>
        public static GCHandle gchDevice = default(GCHandle);

        /// <summary>
        /// call back function called by the sdk to inform about the xray detection
        /// </summary>
        /// <param name="nEventId"></param>
        /// <param name="pCallbackData"></param>
        /// <param name="unSize"></param>
        public static unsafe void CallBackEventDevice(int nEventId, void* pCallbackData, uint unSize)
        {
            // This method runs on whatever thread the driver calls back on, and the static flag it
            // sets is read without locking by IsXrayDetected.
            if (nEventId == 1)
            {
                // Event id 1 is the only event handled; every other id is ignored and never clears
                // the flag, so XrayDetected stays true until something else resets it.
                XrayDetected = true;
            }
        }

        /// <summary>
        /// function to check the sensor connected or not using callback function
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsSensorConnected()
        {
            // Until the first notification arrives DeviceUnplugged keeps its default of false, so
            // a sensor is reported as connected before any callback has fired.
            return !DeviceUnplugged;
        }

        /// <summary>
        /// function to check the xray's are detected or not by sdk
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsXrayDetected()
        {
            // The returned flag is shared across all instances and is not cleared by reading it.
            return XrayDetected;
        }

        /// <summary>
        /// returns the device id which is updated at the time of detect device
        /// </summary>
        /// <returns></returns>
        public string GetDeviceID()
        {
            // Everything after the last '#' is kept, so a value like "a#b#1234" becomes "1234".
            char[] separators = "#".ToCharArray();
            // DeviceID must not be null here; the constructor sets it to an empty string, which
            // returns empty.
            int index = DeviceID.LastIndexOfAny(separators);
            // An index of 0 (a leading '#') or -1 (no '#') leaves the id unchanged, so "#1234" is
            // returned with its '#'.
            if (index > 0)
            {
                // The trimmed value is written back to DeviceID, so a second call finds no '#' and
                // returns the same string; the untrimmed id is lost after the first call.
                DeviceID = DeviceID.Substring(index + 1);
            }
            return DeviceID;
        }

        /// <summary>
        /// gets the error display string from the error numer returned by function
        /// </summary>
        /// <param name="pFunctionResult"></param>
        /// <returns></returns>
        private string mResultToString(int pFunctionResult)
        {
            string result = "";
            // Each named case maps to a fixed text; the enum values are negative for errors and 0
            // for success.
            switch ((EFunctionResult)pFunctionResult)
            {
                case EFunctionResult.InvalidMode:
                    result += "Invalid Mode";
                    break;
                case EFunctionResult.AcquisitionTimedOut:
                    result += "Acquisition Timed Out";
                    break;
                case EFunctionResult.InvalidFirmwareFile:
                    result += "Invalid Firmware File";
                    break;
                case EFunctionResult.USBDeviceNotConnected:
                    result += "USB Device Not Connected";
                    break;
                case EFunctionResult.USBEepromNotEnabled:
                    result += "USB Eeprom Not Enabled";
                    break;
                case EFunctionResult.USBTransferFailed:
                    result += "USB Transfer Failed";
                    break;
                case EFunctionResult.FileAccess:
                    result += "File Access";
                    break;
                case EFunctionResult.AccessDenied:
                    result += "Access Denied";
                    break;
                case EFunctionResult.DeviceUsedBySameProcess:
                    result += "Device Used By Same Process";
                    break;
                case EFunctionResult.DeviceUsedByAnotherProcess:
                    result += "Device Used By Another Process";
                    break;
                case EFunctionResult.DeviceRemoved:
                    result += "Device Removed";
                    break;
                case EFunctionResult.WarningMoreDeviceFound:
                    result += "Warning More Device Found";
                    break;
                case EFunctionResult.InvalidParam:
                    result += "Invalid Param";
                    break;
                case EFunctionResult.InvalidHandle:
                    result += "Invalid Handle";
                    break;
                case EFunctionResult.Sucess:
                    result += "Success";
                    break;
                default:
                    // Codes not named in EFunctionResult come back as their decimal number, so -15
                    // becomes "-15" and callers always get a non-empty string.
                    result += Convert.ToString(pFunctionResult);
                    break;
            }
            return result;
        }

        /// <summary>
        /// desconstructor which is called when we manually close the device or wen we call dispose function 
        /// at the time of destructor, all allocated memory related to this object woll release
        /// </summary>
        public unsafe void Close()
        {
            // The device is closed before its info block is freed, since closing may still use the
            // data vDeviceInfo points at.
            CloseDevice();
            XRay_DEVICE_INFO* deviceInfo = vDeviceInfo;
            if (deviceInfo != null)
            {
                // The pointer is nulled after deletion so a second Close call skips the delete
                // instead of freeing the same block twice.
                Module1.delete((void*)deviceInfo);
                vDeviceInfo = null;
            }
            // This call runs on every Close, including when vDeviceInfo was already null.
            Module1.nb();
        }
    }
}

namespace RalteRel
{
    /// <summary>
    /// Enum define diffrent function resut
    /// </summary>
    internal enum EFunctionResult
    {
        /// <summary>
        /// function result indicate file access what it means is that file is not avaliable
        /// </summary>
        FileAccess = -8,
        /// <summary>
        /// when we pass wrong mode in the argument of function, function will return Invalid mode
        /// </summary>
        InvalidMode = -14,
        /// <summary>
        /// when function is waiting for a specific event and it's not recieved function will return time-out
        /// </summary>
        AcquisitionTimedOut = -13,
        /// <summary>
        /// when we are trying to update firmware function will return invalid firmware file if firmware file is not correct for the device
        /// </summary>
        InvalidFirmwareFile = -12,
        /// <summary>
        /// if function need USB transaction to completed it's taks and if usb is not connected function will return this enum value
        /// </summary>
        USBDeviceNotConnected = -11,
        /// <summary>
        /// if firemware is not genuine or due to some other reason if eeprom is not enabled function will throw this error
        /// </summary>
        USBEepromNotEnabled = -10,
        /// <summary>
        /// if function find an error while doing transaction with USB device function will return this enum value
        /// </summary>
        USBTransferFailed = -9,
        /// <summary>
        /// if file don't have perssion to perform any kind of I/O then function will return this value
        /// and it depend on the level of windows operation system at which level file is have read-only property
        /// </summary>
        AccessDenied = -7,
        /// <summary>
        /// if we trys to use already used device function return this enum
        /// </summary>
        DeviceUsedBySameProcess = -6,
        /// <summary>
        /// if we trys to use already used device function return this enum
        /// </summary>
        DeviceUsedByAnotherProcess = -5,
        /// <summary>
        /// function return this enum if device is removed while accessing
        /// </summary>
        DeviceRemoved = -4,
        /// <summary>
        /// function may return this enum value if more then one device of similer type connected to the system
        /// in case of 630/631 they will return the first device of the type.
        /// </summary>
        WarningMoreDeviceFound = -3,
        /// <summary>
        /// we may get this value when we have given a struture who is not initialized or string paramater is empty
        /// </summary>
        InvalidParam = -2,
        /// <summary>
        /// when we call a function with invalid handle it will return this value
        /// </summary>
        InvalidHandle = -1,
        /// <summary>
        /// indicates that function is succefully completed
        /// </summary>
        Sucess = 0,
    }

    /// <summary>
    /// Enum defining diffrent arm mode of the sensor
    /// </summary>
    public enum EXRayArmDeviceMode
    {
        /// <summary>
        /// mode enum which is used to get Test images from the sensor it is only available
        /// if test image module is seleted while ordering the sensor, otherwise it will always return invalid mode error
        /// </summary>
        TestImage = 3,
        /// <summary>
        /// enum value used to arm the dark image
        /// </summary>
        DarkImageOnly = 2,
        /// <summary>
        /// enum value used to arm the light image
        /// </summary>
        LightImageOnly = 1,
        /// <summary>
        /// enum value used to arm the normal image ( normal image is dark subracted image)
        /// </summary>
        Normal = 0,
    }

    /// <summary>
    /// enum value used to update the device plugging status, device is pluged/unpluged by using this enum value
    /// </summary>
    internal enum EXRayDevicePlugingStatus
    {
        /// <summary>
        /// enum value indicates that device is unpluged out of the system
        /// </summary>
        UnplugedDevice = 1,
        /// <summary>
        /// enum value indicates that device is plugged in the system
        /// </summary>
        PlugedDevice = 0,
    }
}
