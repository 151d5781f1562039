/*
 * Enumerations and one-byte-packed sequential structs for sensor SDK values, laid out for interop
 * marshaling. The structs embed several of the enums as fields: USBSpeedType, DeviceType,
 * Jazz_PixelFormats and the license enums. As a result, each enum's underlying int width and each
 * field's order and marshaling attribute set the byte layout. The file declares types only and
 * holds no methods or shared state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace JazzSDKTypes {
    public enum ConnectionEventDetails {
        DeviceDisconnected,
        DeviceConnected,
        ServerDisconnected,
        ServerConnected
    }

    public enum DeviceType {
        SOLO,
        DUET,
        DUET_PEDIATRIC,
        /// <summary>
        /// SOLO, DUET and DUET_PEDIATRIC take the implicit values 0, 1 and 2, so -1 sits outside
        /// that sequence.
        /// </summary>
        UNKNOWN_TYPE = -1
    }

    public enum EventTypes {
        ConnectionEvent,
        ExposureEvent,
        ProgressEvent,
        SensorArmEvent,
        FlashReadEvent,
        FlashEraseEvent,
        FlashProgramEvent,
        ImageReadyEvent
    }

    public enum ExposureEventDetails {
        XRayTrigger,
        ManualTrigger
    }

    public enum HeadOrTail {
        HEAD_FPGA,           
        TAIL_FPGA
    }

    /// <summary>
    /// Each nonzero value is a separate bit, so modes can be OR-combined. For example, CORRECTION |
    /// SHARPEN gives 0x0009, and RAW (0) sets no bit. The enum has no [Flags] attribute, so
    /// ToString on such a combination prints the number 9, not the names.
    /// </summary>
    public enum ImageOutputModes {
        JAZZ_IMAGE_RAW =                    0x0000,
        JAZZ_IMAGE_CORRECTION =             0x0001,
        JAZZ_IMAGE_REMOVE_OUTLIERS =        0x0002,
        JAZZ_IMAGE_HIST_EQUAL =             0x0004,
        JAZZ_IMAGE_SHARPEN =                0x0008,
        JAZZ_IMAGE_LOCAL_CONTRAST =         0x0010,
        JAZZ_IMAGE_CLAHE_HIST_EQUAL =       0x0020,
        JAZZ_IMAGE_GAMMA =                  0x0040,
        JAZZ_IMAGE_REMOVE_OUTLIERS_2 =      0x0080,
        JAZZ_IMAGE_PEEK =                   0x8000,
    }

    /// <summary>
    /// Both values are single bits, so combining FLIP_HORIZONTAL and FLOP_VERTICAL gives 3.
    /// </summary>
    public enum JazzImageFlipFormat {
        FLIP_HORIZONTAL = 0x0001,
        FLOP_VERTICAL = 0x00002
    }

    public enum JazzImageOutputFormat {
        FORMAT_8BPP,
        FORMAT_8BPP_INVERTED,
        FORMAT_16BPP,
        FORMAT_16BPP_INVERTED,
        FORMAT_24BPP,
        FORMAT_24BPP_INVERTED,
        FORMAT_32BPP,
        FORMAT_32BPP_INVERTED,
        FORMAT_32BPPCOL,
        FORMAT_32BPPCOL_INVERTED,
        FORMAT_32BPPCOL2,
        FORMAT_32BPPCOL2_INVERTED
    }

    /// <summary>
    /// These values count quarter turns (3 × 90 = 270) and are not bits. Because 90 | 180 equals
    /// the 270 value, they must not be OR-combined.
    /// </summary>
    public enum JazzImageRotateFormat {
        ROTATE_90 = 0x0001,
        ROTATE_180 = 0x0002,
        ROTATE_270 = 0x0003
    }

    /// <summary>
    /// Members have no explicit values, so each one's integer is its declaration position, 0
    /// through 19. Reordering members changes the numbers sent for a given name.
    /// </summary>
    public enum JazzSimulatedTriggerType {
        SIMULATE_LAST_IMAGE,     // Use current (or last acquired) image
        SIMULATE_1_3,            // Use index 1-3
        SIMULATE_3_5,            // Use index 3-5
        SIMULATE_17_19,          // Use index 17-19
        SIMULATE_19_21,          // Use index 19-21
        SIMULATE_14_16,          // Use index 14-16
        SIMULATE_12_14,          // Use index 12-14
        SIMULATE_30_32,          // Use index 30-32
        SIMULATE_28_30,          // Use index 28-30
        SIMULATE_5_7,            // Use index 5-7
        SIMULATE_8_9,            // Use index 8-9
        SIMULATE_10_12,          // Use index 10-12
        SIMULATE_21_23,          // Use index 21-23
        SIMULATE_24_25,          // Use index 24-25
        SIMULATE_26_28,          // Use index 26-28
        SIMULATE_1_30,           // Use index 1-30 (25 images)
        SIMULATE_3_28,           // Use index 3-28 (20 images)
        SIMULATE_12_19,          // Use index 12-19 (8 images)
        SIMULATE_14_17,          // Use index 14-17 (4 images)
        SIMULATE_ALL             // Use all images from base folder
    }

    /// <summary>
    /// Only SUCCESS is pinned to 0, and every later code is its position. For example,
    /// INVALID_PARAMETER is 2 and NO_LICENSE is 11. Inserting a member shifts all the codes after
    /// it.
    /// </summary>
    public enum JazzStatusCode {
        JAZZ_STATUS_SUCCESS = 0,
        JAZZ_STATUS_NOT_INITIALIZED,
        JAZZ_STATUS_INVALID_PARAMETER,
        JAZZ_STATUS_INVALID_POINTER,
        JAZZ_STATUS_INVALID_DEVICE,
        JAZZ_STATUS_SENSOR_COMM_ERROR,
        JAZZ_STATUS_DEVICE_OPEN_ERROR,
        JAZZ_STATUS_TIMEOUT_ERROR,
        JAZZ_STATUS_ERROR,
        JAZZ_STATUS_MEMORY_ALLOCATION_ERROR,
        JAZZ_STATUS_NO_IMAGE_AVAILABLE,
        JAZZ_STATUS_NO_LICENSE,
        JAZZ_STATUS_LICENSE_ID_ERROR,
        JAZZ_STATUS_LICENSE_MAC_ERROR,
        JAZZ_STATUS_LICENSE_EXPIRED_ERROR,
        JAZZ_STATUS_LICENSE_CAPTURE_ERROR,
        JAZZ_STATUS_SENSOR_DISCONNECTED,
        JAZZ_STATUS_FILE_NOT_FOUND,
        JAZZ_STATUS_FILENAME_FORMAT_ERROR,
        JAZZ_STATUS_WRONG_FILE_TYPE,
        JAZZ_STATUS_FILE_OPEN_ERROR,
        JAZZ_STATUS_FILE_FORMAT_ERROR,
        JAZZ_STATUS_FILE_PASSWORD_ERROR,
        JAZZ_STATUS_FILE_READ_ERROR,
        JAZZ_STATUS_PROGRAM_ERROR,
        JAZZ_STATUS_ALREADY_UPTODATE,
        JAZZ_STATUS_SERVER_NOT_CONNECTED,
        JAZZ_STATUS_SERVER_BUSY,
        JAZZ_STATUS_SERVER_SEND_ERROR,
        JAZZ_STATUS_SERVER_REPLY_ERROR,
        JAZZ_STATUS_TAMPER_DETECTION_ERROR,
        JAZZ_STATUS_DRIVER_NOT_LOADED
    }

    public enum Jazz_BinningModes {
        JAZZ_BIN_1x1 = 0x00,
        JAZZ_BIN_2x2 = 0x01
    }

    /// <summary>
    /// Pack = 1 removes padding between fields. Each ByValTStr field is an inline buffer of 256
    /// characters that holds at most 255 plus a terminator. UniqueID must be exactly 8 bytes when
    /// marshaled, or marshaling fails. The first eleven fields repeat Jazz_SensorInfo in the same
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_ExtendedSensorInfo {   
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Description;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] UniqueID;
        public uint MaxWidth;
        public uint MaxHeight;
        public uint HeadFPGARunning;
        public uint TailFPGARunning;
        public uint HeadFPGAFirmwareVersion;
        public uint TailFPGAFirmwareVersion;
        /// <summary>
        /// Enum fields marshal as their int underlying type, 4 bytes each.
        /// </summary>
        public USBSpeedType USBSpeed;
        public DeviceType SensorDeviceType;
        public UInt16 USBVendorID;
        public UInt16 USBProductID;
        public UInt64 USBLocationID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_ImageInfo {
        public uint width;
        public uint height;
        public uint stride;
        public uint bitsperpixel;
        public uint imageSize;
        /// <summary>
        /// I1 keeps this bool to one byte. Without it, the default 4-byte BOOL marshaling would
        /// move pixelFormat 3 bytes later.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool bigEndian;
        public Jazz_PixelFormats pixelFormat;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_ImageStatistics {
        public UInt16 MinimumValue;
        public UInt16 MaximumValue;
        public UInt16 MeanValue;
        public UInt16 MedianValue;
        public UInt16 RelativeExposure;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_LicenseInfo {
        public Jazz_LicenseStatus LicenseStatus;
        public Jazz_LicenseTypes LicenseType;
        public UInt64 ExpirationDate;
        public UInt32 MaxCaptures;
    }
    /// <summary>
    /// The error values 0x0B to 0x0F equal the JazzStatusCode license codes. For example, 0x0E = 14
    /// = JAZZ_STATUS_LICENSE_EXPIRED_ERROR, so a cast maps one enum onto the other while both
    /// orders stay unchanged.
    /// </summary>
    public enum Jazz_LicenseStatus {
        LICENSE_OK = 0x00,
        LICENSE_NOT_FOUND_ERROR = 0x0B,
        LICENSE_ID_ERROR = 0x0C,
        LICENSE_MAC_ERROR = 0x0D,
        LICENSE_EXPIRED_ERROR = 0x0E,
        LICENSE_CAPTURE_ERROR = 0x0F
    }

    public enum Jazz_LicenseTypes {
        PERMANENT = 0x00,
        TIMED = 0x01,
        CAPTURES = 0x02,
        DEMO = 0x03
    }
    public enum Jazz_PixelFormats {
        MONO8 = 0x00,
        MONO10 = 0x01,
        MONO12 = 0x02,
        MONO14 = 0x03,
        MONO16 = 0x04
    }

    /// <summary>
    /// Same leading layout as Jazz_ExtendedSensorInfo, ending at USBSpeed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_SensorInfo {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Description;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] UniqueID;
        public uint MaxWidth;
        public uint MaxHeight;
        public uint HeadFPGARunning;
        public uint TailFPGARunning;
        public uint HeadFPGAFirmwareVersion;
        public uint TailFPGAFirmwareVersion;
        public USBSpeedType USBSpeed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1), Serializable]
    public struct Jazz_SensorStatistics {
        public UInt32 XRayExposureCount;
        public UInt32 ManualExposureCount;
        public UInt64 ActivationDateTime;
    }
    
    /// <summary>
    /// The three modes are 0, 1 and 2.
    /// </summary>
    public enum Jazz_TriggerModes {
        JAZZ_ARM_ONCE = 0x00,
        JAZZ_AUTO_REARM = 0x01,
        JAZZ_DISARMED = 0x02
    }

    /// <summary>
    /// Implicit values run from TRACE_LEVEL = 0 to OFF_LEVEL = 9, so a higher number means a more
    /// severe level, and OFF_LEVEL is the largest.
    /// </summary>
    public enum LogLevel {
        TRACE_LEVEL,
        DEBUG_LEVEL,
        INFO_LEVEL,
        NOTICE_LEVEL,
        WARNING_LEVEL,
        ERROR_LEVEL,
        CRITICAL_LEVEL,
        ALERT_LEVEL,
        EMERGENCY,
        OFF_LEVEL
    }

    /// <summary>
    /// FullSpeed, HighSpeed and SuperSpeed are 0, 1 and 2.
    /// </summary>
    public enum USBSpeedType {
        FullSpeed,
        HighSpeed,
        SuperSpeed
    }

}
