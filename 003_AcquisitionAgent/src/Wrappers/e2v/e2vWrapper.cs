using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Wrappers.e2v
{
    /// <summary>
    /// P/Invoke surface for the USB X-ray sensor library, plus helpers for error handling, serial
    /// numbers and corner masks.
    /// </summary>
    public class e2vWrapper
    {
        // Constants from IO_XRayUSB_MD.H
        public class NativeConstants
        {
            // Define used by IO_XRayUSB_MD.H
            public const string _IO_XRAYUSB_H = "";
            /// <summary>
            /// Kept as text mirroring the header. It has no effect on marshalling.
            /// </summary>
            public const string EXPORT_IMPORT_IO_XRAYUSB = "__declspec(dllimport)";

            // Error code defines
            public const int XRAY_ERR_NONE = 0x00000000;
            /// <summary>
            /// Error codes are negative and zero means success. XRAY_WARNING_MORE_DEVICE_FOUND
            /// shares this range even though it is a warning.
            /// </summary>
            public const int XRAY_ERR_INVALID_HANDLE = -1;
            public const int XRAY_ERR_INVALID_PARAM = -2;
            public const int XRAY_WARNING_MORE_DEVICE_FOUND = -3;
            public const int XRAY_ERR_DEVICE_REMOVED = -4;
            public const int XRAY_ERR_DEVICE_USED_BY_ANOTHER_PROCESS = -5;
            public const int XRAY_ERR_DEVICE_USED_BY_SAME_PROCESS = -6;
            public const int XRAY_ERR_ACCESS_DENIED = -7;
            public const int XRAY_ERR_FILE_ACCESS = -8;
            public const int XRAY_ERR_USB_TRANSFER_FAILED = -9;
            public const int XRAY_ERR_USB_EEPROM_NOT_ENABLED = -10;
            public const int XRAY_ERR_USB_DEVICE_NOT_CONNECTED = -11;
            public const int XRAY_ERR_INVALID_FIRMWARE_FILE = -12;
            public const int XRAY_ERR_TIMED_OUT = -13;
            public const int XRAY_ERR_INVALID_MODE = -14;

            // Auto test codes
            public const int XRAY_AUTO_TEST_1 = 0x00000001;

            // Callback event codes
            public const int XRAY_USB_PLUGGED_DEVICE = 0;
            /// <summary>
            /// Values for XRay_CALLBACK.nState, as delivered to pfnCallBack.
            /// </summary>
            public const int XRAY_USB_UNPLUGGED_DEVICE = 1;

            // Debugging constant, for XRay_GetParameter/SetParameter functionality
            public const int CHIP_ID = 0x0001;
            /// <summary>
            /// Parameter identifiers, numbered in sequence from CHIP_ID.
            /// </summary>
            public const int LREADOUT = 0x0002;
            public const int TREADOUT = 0x0003;
            public const int FB_FRAME_ROI_0C = 0x0004;
            public const int FB_FRAME_ROI_0L = 0x0005;
            public const int FRAME_CFG = 0x0006;
            public const int GAIN_OFFSET = 0x0007;
            public const int FB_REAL_TINT = 0x0008;
            public const int FB_TWAIT = 0x0009;
            public const int AMC_THRESHOLD = 0x000A;

            // Filtering flag for XRay_SearchDevices
            public const int XRAY_FLAGS_SENSOR_IO_900 = 0x000001;
            /// <summary>
            /// Sensor-model bits occupy the low byte (XRAY_FLAGS_ALL_SENSORS = 0xFF) and
            /// device-usage bits the second byte (XRAY_FLAGS_ALL_DEVICES = 0xF00). For example,
            /// 0x0001 | 0x0100 searches for free IO_900 sensors.
            /// </summary>
            public const int XRAY_FLAGS_SENSOR_IO_750 = 0x000002;
            public const int XRAY_FLAGS_SENSOR_IO_600 = 0x000004;
            public const int XRAY_FLAGS_ALL_SENSORS = 0x0000FF;
            public const int XRAY_FLAGS_FREE_DEVICES = 0x000100;
            public const int XRAY_FLAGS_USED_DEVICES = 0x000200;
            public const int XRAY_FLAGS_ALL_DEVICES = 0x000F00;

            // Image mode
            public const int XRAY_USB_NORMAL = 0;
            /// <summary>
            /// Mode values for XRay_ArmDevice.
            /// </summary>
            public const int XRAY_USB_LIGHT_IMAGE_ONLY = 1;
            public const int XRAY_USB_DARK_IMAGE_ONLY = 2;
            public const int XRAY_USB_TEST_IMAGE = 3;

            // Test image result
            public const int XRAY_USB_TEST_FAILED = 0;
            /// <summary>
            /// A test result value.
            /// </summary>
            public const int XRAY_USB_TEST_SUCCESS = 1;

            // Detector status
            public const int XRAY_USB_STDBY = 0;
            /// <summary>
            /// Detector states, from standby through to chain offset.
            /// </summary>
            public const int XRAY_USB_WAITING = 1;
            public const int XRAY_USB_IMG_ACQ = 2;
            public const int XRAY_USB_CHAIN_OFFST = 3;

            // Mode of USB
            public const int FULL_SPEED = 0;
            /// <summary>
            /// Decoding for XRay_DEVICE_INFO.LinkSpeedUsb.
            /// </summary>
            public const int HIGH_SPEED = 1;

            // Notification events:
            public const int EVENT_XRAY_DETECTED = 1;
        }

        // Types from IO_XRayUSB_MD.H
        public enum tSensorType
        {
            /// <summary>
            /// The numeric values must match the native enum, because they are passed by value to
            /// Get/SetParameters and embedded in XRay_DEVICE_INFO.
            /// </summary>
            eDemoniac900 = 0,
            eDemoniac750 = 1,
            eDemoniac600 = 2,
        }

        /// <summary>
        /// A fixed 260-character inline name buffer followed by the state. The field order must
        /// match the native layout.
        /// </summary>
        public struct XRay_CALLBACK
        {
            /// <summary>
            /// ByValTStr with the default struct CharSet marshals as ANSI. SizeConst counts
            /// characters, including the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string pcDeviceName;
            public int nState;
        }

        // C# version of native struct XRay_DEVICE_INFO from io_xrayusb_md.h
        public struct XRay_DEVICE_INFO
        {
            /// <summary>
            /// The inline sizes 260 and 32 set the native struct size, so changing either breaks
            /// the layout of every following field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string pcDeviceName;  // UNICODE unique identifier and link location of the device
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string pcModelName;   // ASCII displayable string of model of the unit
            /// <summary>
            /// Marshalled as single bytes, where zero means false.
            /// </summary>
            public byte LinkSpeedUsb;    // if true, the device has been opened at high speed
            public byte cInUse;          // if true, this device has been opened
            public tSensorType eSensorType;    // IO_900 or IO_750 for devices using IO_900 sensor, IO_600 for devices using IO_600 sensor  
        } ;

        /// <summary>
        /// Exactly 64 bytes inline. Assigned arrays must have the stated length, or marshalling to
        /// native fails or is truncated.
        /// </summary>
        public struct XRay_EEPROM_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] pcUserName;   // <exactly> 16 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] pcSpare1;     // <exactly> 16 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public Byte[] pcSpare2;     // <exactly> 32 bytes
        } ;      

        // C# version of native struct XRay_SENSOR_INFO from io_xrayusb_md.h
        public struct XRay_SENSOR_INFO
        {
            /// <summary>
            /// Fields are laid out sequentially, so the byte arrays must keep their order and exact
            /// lengths to stay aligned with the native struct.
            /// </summary>
            public UInt16 usWidth;   // [ushort] width of imager
            public UInt16 usHeight;  // [ushort] height of imager
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] pcChipNumber;   // <exactly> 3 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public Byte[] pcChipVersion;   // <exactly> 1 byte
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] pcClientCode;   // <exactly> 2 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] pcClientVar;   // <exactly>  2 bytes
            /// <summary>
            /// These four bytes feed GetE2VSerial.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] pcSerialNumber;   // <exactly> 4 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] pcID;   // <exactly> 4 bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] pcLaserUnicID;   // <exactly> 8 bytes
            /// <summary>
            /// Embedded inline, not as a pointer, which adds 64 bytes at the end.
            /// </summary>
            public XRay_EEPROM_INFO EepromInfo;       // available informations from sensor eeprom
        } 

        // C# version of native struct XRay_STATUS from IO_XRayUSB_MD.H
        public struct XRay_STATUS
        {
            /// <summary>
            /// A bit field, tested per bit with a mask.
            /// </summary>
            public uint ulStatus;    // 0 -> status/flag is set to off | 1 -> status/flag is set to on
             // 00000001 : error or warning
             // 00000002 : corrections loaded
            // 00000004 : overflowed
            // 00000008 : imager buffer overflowed
            // 00000010 : image was decompressed
        } ;

        // C# version of native struct XRay_PARAM_DEMONIAC_600 from IO_XRayUSB_MD.H
        public struct XRay_PARAM_DEMONIAC_600
        {
            /// <summary>
            /// Every field is a 4-byte integer, 17 in total including the 8 reserved ones. The
            /// struct is passed to Get/SetParameters through an IntPtr, so the caller must allocate
            /// and marshal exactly this size.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nIntegerMode;          // 0 -> Normal/No_short time integration | 1 -> Short_time_integration
            [MarshalAs(UnmanagedType.I4)]
            public int nIntegrationTime;      // [ns] x-ray qualifier high level duration (from 100 µs to 10 s)
            [MarshalAs(UnmanagedType.I4)]
            public int nBiningMode;           // Mode for analog pixel averaging:
            /*  - 0 -> All binning parameters are disabled. 0x1 -> Horizontal binning. 
                0x1 -> Horizontal binning. 0x2 -> Vertical binning. 
                0x3 -> Full (horizontal and vertical) binning.    */
            [MarshalAs(UnmanagedType.I4)]
            public int nTriggerMode;          // Mode for x-ray qualifier:
            /*    0 -> Software restart mode (internal trigger only)
                1 -> x-ray trigger mode (external trigger only)
                2 -> Continuous mode (internal trigger only)
            */

            [MarshalAs(UnmanagedType.I4)]
            public int nTriggeringLevel;      // Triggering level (only effective in x-ray mode: xray_trigger)
            // - 0 -> sensitive 00 (triggering threshold is set to 2.5% of image mean value)  
            // - 1 -> sensitive 01 (triggering threshold is set to 4% of image mean value)  
            // - 2 -> sensitive 10 (triggering threshold is set to 5.5% of image mean value)  
            // - 3 -> sensitive 11 (triggering threshold is set to 7% of image mean value)  

            [MarshalAs(UnmanagedType.I4)]
            public int nChainOffsetSelection; // Mode for chain offset:
            /* - 0 -> Image offset is computed at the beginning of the x-ray qualifier. 
                1 -> Image offset is a manual value (see manual chain offset).   */
            [MarshalAs(UnmanagedType.I4)]
            public int nManualChainOffset;    // Manual chain offset value (only effective if chain_offset_mode = 1). 

            /// <summary>
            /// The reserved fields pad the struct to the native size and must be kept.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nAutoRearm;            // Mode to automatically reset the sensor
            /* - 0 -> Reset needed after each image.
               - 1 -> The sensor reset itself when full image is transferred.
            */

            [MarshalAs(UnmanagedType.I4)]
            public int nGain;                 // Gain in this mode is unstable (transfer speed from sensor to PC must be 6MHz). 
                                              // Do Not use it.

            [MarshalAs(UnmanagedType.I4)]
            public int nReserved1;
            /// <summary>
            /// Kept only for layout.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved2;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved3;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved4;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved5;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved6;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved7;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved8;
        }

        // C# version of native struct XRay_PARAM_DEMONIAC_900 from IO_XRayUSB_MD.H
        public struct XRay_PARAM_DEMONIAC_900
        {
            /// <summary>
            /// The same 17-field layout as the 600 variant. The matching tSensorType tells the
            /// library which struct the IntPtr points at.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nIntegerMode;          // 0 -> Normal/No_short time integration | 1 -> Short_time_integration
            [MarshalAs(UnmanagedType.I4)]
            public int nIntegrationTime;      // [ns] x-ray qualifier high level duration (from 100 µs to 10 s)

            [MarshalAs(UnmanagedType.I4)]
            public int nBiningMode;        // 0 -> All binning parameters are disabled. 0x1 -> Horizontal binning. 
            // 0x1 -> Horizontal binning. 0x2 -> Vertical binning. 
            // 0x3 -> Full (horizontal and vertical) binning.

            [MarshalAs(UnmanagedType.I4)]
            public int nTriggerMode;          // 0 -> Software restart mode (internal trigger only)
            // 1 -> x-ray trigger mode (external trigger only)
            // 2 -> Continuous mode (internal trigger only)

            [MarshalAs(UnmanagedType.I4)]
            public int nTriggeringLevel;      // 0 -> sensitive 00 (triggering threshold is set to 2.5% of image mean value)  
            // 1 -> sensitive 01 (triggering threshold is set to 4% of image mean value)  
            // 2 -> sensitive 10 (triggering threshold is set to 5.5% of image mean value)  
            // 3 -> sensitive 11 (triggering threshold is set to 7% of image mean value)  

            [MarshalAs(UnmanagedType.I4)]
            public int nChainOffsetSelection; // 0 -> Image offset is based on system automatic calibration.
            // (In this case, manual chain offset is ignored)
            // 1 -> Image offset adjustment on video signal is manual

            [MarshalAs(UnmanagedType.I4)]
            public int nManualChainOffset;    // Manual chain offset (only effective if chain offset selection is manual). 

            /// <summary>
            /// Here the meaning of nAutoRearm differs from the 600 struct, although the layout is
            /// the same.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nAutoRearm;            // Reset sensor electronic after each image
            // 0 -> modified after each image, change is applied on next image  
            // 1 -> modified after the next image has been totally sent

            [MarshalAs(UnmanagedType.I4)]
            public int nGain;                 // Gain in this mode is unstable (transfer speed from sensor to PC must be 6MHz). 
                                              // Do Not use it.

            [MarshalAs(UnmanagedType.I4)]
            public int nReserved1;
            /// <summary>
            /// Kept only for layout.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved2;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved3;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved4;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved5;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved6;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved7;
            [MarshalAs(UnmanagedType.I4)]
            public int nReserved8;
        }


        // Function P/Invoke callback marchal
        public delegate void pfnCallBack(ref XRay_CALLBACK pCallBackInfo, int nCallBackCount);

        /// <summary>
        /// Device event callback. The managed delegate must be kept referenced for as long as it is
        /// registered, or the GC can collect it while native code still calls it.
        /// </summary>
        public delegate void pfnDeviceCallBack(int nEventId, IntPtr pCallbackData, uint unSize);

        // P/Invoke declarations every function have to be declared as extern static
        //
        public class NativeMethods
        {
            // Device interaction    C# prototype                                     original native header declaration
            // 
            // IN OUT argument => parameter passed using "ref" in C# (IN/OUT) or for Scalar/Numeric type ref can be parameter with 
            //                    attribute [InAttribute(),OutAttribute(),MarshalAs(UnmanagedType.U4)] added
            //
            // OUT argument => parameter pass using "out" in C# , standard for output parameter is to return an error code
            // or for Scalar/Numeric type stance to use "ref", parameter can be use with 
            // attribute [OutAttribute(),MarshalAs(UnmanagedType.U4)]
            // 
            // IN argument => parameter pass using "in" for Strings type , but for Scalar/Numeric and Structure we can do 
            // [C#]       use "ref" and add   [InAttribute(),MarshalAs(UnmanagedType.U4)]
            // 
            // Pointers to buffers are declared using IntPtr type
            //
            // CallBack (function pointer) => parameter type IntPtr and in c# callback address
            // are linked to function pointer using Marshal.GetFunctionPointerForDelegate
            //


            // XRAY_SearchDevices - Determines valid devices on system
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_SearchDevices(IntPtr pDeviceList, ref int pDeviceCount, uint ulFlags);
            // int XRay_SearchDevices(XRay_DEVICE_INFO * pDeviceList, int & pDeviceCount, XRay_FLAGS ulFlags);


            // XRAY_GetDeviceInfo - Retrieves displayable information about device (use pcDeviceName from XRAY_SearchDevices as parameter)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetDeviceInfo([MarshalAs(UnmanagedType.LPStr), In] string pcDeviceName, ref XRay_DEVICE_INFO pDeviceInfo);
            // int XRay_GetDeviceInfo(char * pcDeviceName, XRay_DEVICE_INFO * pDeviceInfo);


            // XRAY_OpenDevice - Opens the device for read/write interaction later on (hDevice return value contains the device handle)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_OpenDevice([MarshalAs(UnmanagedType.LPStr), In] string pcDeviceName, ref IntPtr hDevice);
            // int XRay_OpenDevice(char * pcDeviceName, HANDLE & hDevice);


            // XRAY_CloseDevice - Closes an opened device
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_CloseDevice(IntPtr hDevice);
            // int XRay_CloseDevice(HANDLE hDevice);


            // XRAY_GetSensorInfo - Get sensor category
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetSensorInfo(IntPtr hDevice, ref XRay_SENSOR_INFO pSensorInfo);
            // int XRay_GetSensorInfo( HANDLE hDevice, XRay_SENSOR_INFO * pSensorInfo);


            // XRAY_SetSensorInfo - Writes Eprom info (name and 16 bytes free) on the device
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_SetSensorInfo(IntPtr hDevice, ref XRay_EEPROM_INFO EepromInfo);
            // int XRay_SetSensorInfo(HANDLE hDevice, XRay_EEPROM_INFO & EepromInfo);


            // XRAY_GetStatus - Global status return (use when have callback to know to cause of the problem)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetStatus(IntPtr hDevice, ref XRay_STATUS pStatus);
            // int XRay_GetStatus(HANDLE hDevice, XRay_STATUS * pStatus);


            // XRAY_GetParameters - Retrieve current configuration parameters of the sensor/device
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetParameters(IntPtr hDevice, IntPtr pParams, tSensorType eSensorType);
            // int XRay_GetParameters(HANDLE hDevice, void * pParams, tSensorType eSensorType);


            // XRAY_SetParameters - Used to setup acquisition and general parameters
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_SetParameters(IntPtr hDevice, IntPtr pParams, tSensorType eSensorType);
            // int XRay_SetParameters(HANDLE hDevice, void * pParams, tSensorType eSensorType);


            // XRAY_ArmDevice - Arms the sensor in pre-configuration (nMode = XRAY_USB::IMAGE_NORMAL)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_ArmDevice(IntPtr hDevice, int nMode);
            // int XRay_ArmDevice(HANDLE hDevice, int nMode);


            // XRAY_DisarmDevice - Puts a device in "stand-by" mode if busy
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_DisarmDevice(IntPtr hDevice);
            // int XRay_DisarmDevice(HANDLE hDevice);


            // XRAY_WaitForImage - Waits for image after device armed
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_WaitForImage(IntPtr hDevice, int nTimeout);
            // int XRay_WaitForImage(HANDLE hDevice, int nTimeout);


            // XRAY_GetImageFileSize - Get size to allocate buffer before calling XRAY_GetImageFile
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetImageFileSize(IntPtr hDevice, ref int pFileSize);
            // int XRay_GetImageFileSize(HANDLE hDevice, int & pFileSize);


            // XRAY_GetContextualDatasSize - Get size to allocate buffer before calling XRAY_GetImageFile
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetContextualDatasSize(IntPtr hDevice, ref int pFileSize);
            // int XRay_GetContextualDatasSize(HANDLE hDevice, int & pFileSize);


            // XRAY_GetImageFile - Gets buffer and write it to user supplied item
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetImageFile(IntPtr hDevice, IntPtr pImageFile, int nBufferImageSize, IntPtr pContextualDatas, int nContextualDatasSize);
            // int XRay_GetImageFile( HANDLE hDevice, void * pImageFile, int nBufferImageSize, void * pContextualDatas, int nContextualDatasSize);


            // XRAY_GetLastError - Return the last error code
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetLastError();
            // int XRay_GetLastError();


            // XRAY_GetLastErrorText - Return the last error text message (use buffer of 512 bytes)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_GetLastErrorText(IntPtr pcBuffer, int nBufferSize);
            // int XRay_GetLastErrorText(char * pcBuffer, int nBufferSize);


            // XRAY_RegisterCallBackPlugDevice - Notify callback when plug device or unplug device
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_RegisterCallBackPlugDevice(pfnCallBack pCallBack);
            // int XRay_RegisterCallBackPlugDevice(CALLBACK_PLUGDEVICEMANAGED pCallBack);


            // XRAY_UnregisterCallBack - Unregister CallBack already registered
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_UnregisterCallBack(pfnCallBack pCallBack);
            // int XRay_UnregisterCallBack(CALLBACK_PLUGDEVICEMANAGED pCallBack);


            // XRAY_RegisterDeviceCallback - Notify callback (one CallBack per device) (const int nEventId, const void* pCallBackData, const unsigned int unSize)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_RegisterDeviceCallback(IntPtr hDevice, pfnDeviceCallBack pCallBack);
            // int XRay_RegisterDeviceCallback(HANDLE hDevice, CALLBACK_EVENT pCallBack);


            // XRAY_UnregisterDeviceCallback - Unregister CallBack already registered
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_UnregisterDeviceCallback(IntPtr hDevice, pfnDeviceCallBack pCallBack);
            // int XRay_UnregisterDeviceCallback(HANDLE hDevice, CALLBACK_EVENT pCallBack);


            // XRAY_LoadCorrectionImageFile - Load correction image file (pixel generated form correction software) for correcting X-ray image
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_LoadCorrectionImageFile(IntPtr hDevice, [MarshalAs(UnmanagedType.LPStr), In] string pcCorrectionImageFile);
            // int XRay_LoadCorrectionImageFile(HANDLE hDevice, const char * pcCorrectionImageFile);


            // XRAY_ApplyCorrectionToImage - Apply corrections on X-ray image contained in file  
            //                               nBinning = 0 (calibrated for NO binning) | 1 (calibrated for BINNED images)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_ApplyCorrectionToImage(IntPtr hDevice, [MarshalAs(UnmanagedType.LPStr), In] string pcImageFile, int nBinning);
            // int XRay_ApplyCorrectionToImage(HANDLE hDevice, const char * pcImageFile, int nBinning);


            // XRAY_AutoTest - Auto test feature (test result will be the length of test image or zero if error)
            [DllImport("IO_XRayUSB_MD_VC80.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int XRay_AutoTest(IntPtr hDevice, int nAutoTestMode, ref int pnTestResult);
            // int XRay_AutoTest(HANDLE hDevice, int nAutoTestMode, int & pnTestResult);
        }

        /// <summary>
        /// Turns a native return code into an exception after first disarming and closing the
        /// device. It returns at once when retCode is XRAY_ERR_NONE.
        /// </summary>
        public static void ThrowSensorExceptionForRetCode(int retCode, string functionName, IntPtr deviceHandle)
        {
            if (retCode == (int)Acquisition_Agent.Wrappers.e2v.e2vWrapper.NativeConstants.XRAY_ERR_NONE)
            {
                return;
            }

            // The detailed code comes from the library's last-error state rather than from
            // retCode.
            var iErrorCode = e2vWrapper.NativeMethods.XRay_GetLastError();

            // Close the device if there is an error
            if (deviceHandle != IntPtr.Zero)
            {
                // Instruct device to stop it's immaging process.
                int retCode1 = e2vWrapper.NativeMethods.XRay_DisarmDevice(deviceHandle);
                // Close the device to free up resources
                int retCode2 = e2vWrapper.NativeMethods.XRay_CloseDevice(deviceHandle);
            }
            
            // The device handle is already closed at this point, so the caller must not use or
            // close it again.
            throw new Exception($@"An error occurred. Function: {functionName} Return Code: {iErrorCode}");
        }

        /// <summary>
        /// Joins the bytes as uppercase hex in order, with the first byte most significant, and
        /// parses the result. For example, {0x01,0x02,0x03,0x04} gives "01020304", which is
        /// 16909060. More than 4 bytes overflows a uint and throws OverflowException.
        /// </summary>
        public static uint GetE2VSerial(IEnumerable<byte> bytes)
        {
            return uint.Parse(bytes.Aggregate(string.Empty, (current, t) => current + $"{t:X2}"), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Returns a black L8 image with white triangles over the sensor's cut corners. Only the
        /// 600 and 900 types draw anything; the 750 type gets an all-black mask. The corner
        /// coordinates are fixed to the full-resolution geometry, so width and height must match
        /// it.
        /// </summary>
        public static Image<L8> CreateSensorMask(tSensorType sensorType, int width, int height, bool binned)
        {
            var mask = new Image<L8>(width, height);

            if (sensorType is tSensorType.eDemoniac600)
            {
                // Each triangle has a right angle at the image corner and a 121-pixel leg along
                // each edge. The far corner is at (1049, 1579), giving a 1050×1580 frame.
                PointF[] bottomLeft =
                [
                    new PointF(0, 1458),
                    new PointF(121, 1579),
                    new PointF(0, 1579)
                ];

                PointF[] bottomRight =
                [
                    new PointF(1049, 1458),
                    new PointF(928, 1579),
                    new PointF(1049, 1579)
                ];

                // Binning halves both axes, so every vertex is divided by 2. For example, (121,
                // 1579) becomes (60.5, 789.5).
                if (binned)
                {
                    for (var i = 0; i < bottomLeft.Length; i++)
                    {
                        bottomLeft[i] = new PointF(bottomLeft[i].X / 2f, bottomLeft[i].Y / 2f);
                    }

                    for (var i = 0; i < bottomRight.Length; i++)
                    {
                        bottomRight[i] = new PointF(bottomRight[i].X / 2f, bottomRight[i].Y / 2f);
                    }
                }

                mask.Mutate(x => { x.FillPolygon(Color.White, bottomLeft).FillPolygon(Color.White, bottomRight); });
            }
            else if (sensorType is tSensorType.eDemoniac900)
            {
                // The top corners have 120-pixel legs and the bottom corners 226-pixel legs. The
                // far corner is at (1367, 1895), giving a 1368×1896 frame.
                PointF[] topLeft =
                [
                    new PointF(120, 0),
                    new PointF(0, 120),
                    new PointF(0, 0)
                ];

                PointF[] topRight =
                [
                    new PointF(1247, 0),
                    new PointF(1367, 120),
                    new PointF(1367, 0)
                ];

                PointF[] bottomLeft =
                [
                    new PointF(0, 1669),
                    new PointF(226, 1895),
                    new PointF(0, 1895)
                ];

                PointF[] bottomRight =
                [
                    new PointF(1367, 1669),
                    new PointF(1141, 1895),
                    new PointF(1367, 1895)
                ];

                // Halved for binned images in the same way as the 600 case.
                if (binned)
                {
                    for (var i = 0; i < topLeft.Length; i++)
                    {
                        topLeft[i] = new PointF(topLeft[i].X / 2f, topLeft[i].Y / 2f);
                    }

                    for (var i = 0; i < topRight.Length; i++)
                    {
                        topRight[i] = new PointF(topRight[i].X / 2f, topRight[i].Y / 2f);
                    }
                    for (var i = 0; i < bottomLeft.Length; i++)
                    {
                        bottomLeft[i] = new PointF(bottomLeft[i].X / 2f, bottomLeft[i].Y / 2f);
                    }

                    for (var i = 0; i < bottomRight.Length; i++)
                    {
                        bottomRight[i] = new PointF(bottomRight[i].X / 2f, bottomRight[i].Y / 2f);
                    }
                }

                mask.Mutate(x => { x.FillPolygon(Color.White, topLeft).FillPolygon(Color.White, topRight).FillPolygon(Color.White, bottomLeft).FillPolygon(Color.White, bottomRight); });
            }

            return mask;
        }
    }
}
