using System;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.Fusion
{
    /// <summary>
    /// This is the wrapper class for the FusionLib DLL provided by DEXIS for their Fusion, FusionSix/FusionMIO3, Focus
    /// and FocusDR sensors. FusionLib is the wrapper DLL provided to easily integrate 3rd party products with Fusion, FusionSix/FusionMIO3, Focus
    /// and FocusDR sensors.
    ///
    /// It does not require the drivers to be installed, it only provides the functions to integrate into another product,
    /// which could be demonstration or acceptance software, to manage SVIUSB, Fusion, FusionSix/FusionMIO3,
    /// FocusDr sensors. The library allows:
    /// - Enumeration of the attached sensors
    /// - Posting the X-ray ready event to the sensor EXT port
    /// - Retrieving the X-ray detected event via a custom Windows message posted by the driver
    /// - Retrieving the image ready event via a custom Windows message posted by the driver
    /// - Perform correction on the image
    /// - Set output gamma
    /// - Transfer image to memory
    ///
    /// It provides the following mechanism to run on Microsoft Windows OS:
    /// - 32 & 64 bits
    /// - Windows 7 / 8.x / 10
    /// - Langage independent
    /// </summary>
    public static class FusionLib
    {
        #region Constants

        /// <summary>
        /// Fusion maximal string length (Friendly names)
        /// </summary>
        public const int FuseMaxStrLength = 256;

        /// <summary>
        /// Binning 1x1.
        /// </summary>
        public const int FuseBinning1X1 = 0;
        /// <summary>
        /// Binning 2x2.
        /// </summary>
        public const int FuseBinning2X2 = 1;

        /// <summary>
        /// Corrections image type.
        /// </summary>
        public const int FuseImagePhysical = 0;
        /// <summary>
        /// Dark image type.
        /// </summary>
        public const int FuseImageDark = 1;
        /// <summary>
        /// Gain image type.
        /// </summary>
        public const int FuseImageGain = 2;
        /// <summary>
        /// Raw image type.
        /// </summary>
        public const int FuseImageRaw = 3;
        /// <summary>
        /// Standard image type.
        /// </summary>
        public const int FuseImageStandard = 4;

        //Event message codes
        /// <summary>
        /// Sensor plugged event.
        /// </summary>
        public const int FuseSensorPlugin = 100;
        /// <summary>
        /// Sensor unplugged event.
        /// </summary>
        public const int FuseSensorUnplug = 101;
        /// <summary>
        /// X-ray ready event.
        /// </summary>
        public const int FuseXrayReady = 110;
        /// <summary>
        /// Sent when the sensor leaves the armed state. The wrapper's dispatcher receives this code
        /// but sets no flag for it.
        /// </summary>
        public const int FuseXrayDisarmed = 111;
        /// <summary>
        /// X-ray detected event.
        /// </summary>
        public const int FuseXrayDetected = 112;
        /// <summary>
        /// Image ready event.
        /// </summary>
        public const int FuseImageReady = 113;
        /// <summary>
        /// Image transfer event.
        /// </summary>
        public const int FuseImageTransfer = 114;
        /// <summary>
        /// Sensor hardware error event.
        /// </summary>
        public const int FuseHardwareError = 120;
        /// <summary>
        /// Sensor suspended event.
        /// </summary>
        public const int FuseSensorSuspended = 125;
        /// <summary>
        /// USB over current event.
        /// </summary>
        public const int FuseSensorOverCurrent = 130;
        /// <summary>
        /// Sensor enumeration complete event.
        /// </summary>
        public const int FuseEnumerationComplete = 150;
        /// <summary>
        /// Non USB 2.0 connection event.
        /// </summary>
        public const int FuseNonUsb20 = 170;

        //Debug modes
        public const int FuseDebugOff = 0;
        /// <summary>
        /// Debug levels combine as bits: Log is 1 and Image is 2, so On (3) is both together.
        /// </summary>
        public const int FuseDebugLog = 1;
        public const int FuseDebugImage = 2;
        public const int FuseDebugOn = 3;

        //Error codes
        public const int FuseErrorCorrectionNotAvailable = -5;
        /// <summary>
        /// Error codes are zero or negative, and success is exactly zero. CheckFusionReturn treats
        /// any other value, positive ones included, as a failure.
        /// </summary>
        public const int FuseErrorInvalidImageType = -4;
        public const int FuseErrorNotAllowed = -3;
        public const int FuseErrorInvalidLicense = -2;
        public const int FuseErrorGeneric = -1;
        public const int FuseErrorSuccess = 0;
        #endregion

        #region Name Data Records

        /// <summary>
        /// Structure describing the information of the license key
        /// </summary>
        public struct FuseLicenseInfo
        {
            /// <summary>
            /// Licensee name - To be displayed to the end user
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string Licensee;

            /// <summary>
            /// Number of allotted gendex sensors
            /// </summary>
            public int GendexSensors;

            /// <summary>
            /// Number of allotted DEXIS sensor
            /// </summary>
            public int DEXISSensor;

            //Maintenance mode - Needed only for trouble shooting
            public int MaintenanceMode;
        }

        /// <summary>
        /// Structure defining a sensors information
        /// </summary>
        public struct FuseSensor
        {
            /// <summary>
            /// Sensor Id associated with the attached sensor.
            /// </summary>
            public byte SensorId;
            /// <summary>
            /// Port to which the sensor is attached to.
            /// </summary>
            public byte Port;
            /// <summary>
            /// Sensor friendly name - To be displayed to the end user.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string Name;

            /// <summary>
            /// Serial number of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string SerialNumber;
        }

        /// <summary>
        /// Structure defining all sensor information
        /// </summary>
        public struct FuseSensorInfo
        {
            /// <summary>
            /// The sensor structure.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public FuseSensor Sensor;

            //Hardware interface informatiton
            /// <summary>
            /// Hardware version of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string HardwareVersion;
            /// <summary>
            /// Firmware version running in the device.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string FirmwareVersion;
            /// <summary>
            /// Driver version running in the device.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string DriverVersion;
            /// <summary>
            /// FCI version running in the device.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string FCIVersion;
            /// <summary>
            /// API version running in the device.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string APIVersion;

            /// <summary>
            /// Manufacturer of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string ManufacturerName;
            /// <summary>
            /// Model name of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string ModelName;

            //Sensor integration information
            /// <summary>
            /// Part number of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string PartNumber;
            /// <summary>
            /// Serial number of the sensor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string SerialNumber;
            /// <summary>
            /// HEX ID identifying the vendor - Per USB specification
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string VendorID;
            /// <summary>
            /// HEX ID of the product and revision - Per USB specification
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string ProductID;
            /// <summary>
            /// Current to the sensor in mA.
            /// </summary>
            public uint Current;

            //Calibration Information
            /// <summary>
            /// Manufacture date mm/dd/yyyy.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string ManufactureDate;
            /// <summary>
            /// Calibration date mm/dd/yyyy.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string CalibrationDate;
            /// <summary>
            /// Calibration reference site.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string CalibrationReferenceSite;
            /// <summary>
            /// Calibration reference system.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FuseMaxStrLength)]
            public string CalibrationReferenceSystem;
            /// <summary>
            /// Number of calibrations.
            /// </summary>
            public uint CalibrationCounter;
            /// <summary>
            /// Exposures since last calibration.
            /// </summary>
            public uint ExposuresSinceCalibration;
            /// <summary>
            /// Exposures since manufacturer.
            /// </summary>
            public uint ExposuresSinceManufacture;

            // Acquisition.
            ///<summary>
            /// Sensor operation mode.
            /// </summary>
            public uint BinningMode;
            /// <summary>
            /// Physical horizontal pixel spacing.
            /// </summary>
            [MarshalAs(UnmanagedType.R8)]
            public double PixelSpacingX;
            /// <summary>
            /// Physical vertical pixel spacing.
            /// </summary>
            [MarshalAs(UnmanagedType.R8)]
            public double PixelSpacingY;
            /// <summary>
            /// Horizontal size of the image in pixels.
            /// </summary>
            public uint Width;
            /// <summary>
            /// Vertical size of the image in pixels.
            /// </summary>
            public uint Height;
        }
        #endregion

        #region Library Functions

        /// <summary>
        /// Initializes the library. If initialization fails, further
        /// calls to the library will not be processed.
        /// </summary>
        /// <param name="correctionDir">A valid path to the calibration files directory.</param>
        /// <param name="hWndCaller">The handle of the caller's main window where the user defined message is sent.</param>
        /// <param name="message">The user defined message the library should send.</param>
        /// <param name="licensee">The licensee name the library should use for licensing.</param>
        /// <param name="license">The license key the library should use for licensing.</param>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_Initialize", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_Initialize(string correctionDir, IntPtr hWndCaller, uint message,
            string licensee, string license);

        /// <summary>
        /// Retrieves the licensee information for next layer caller.
        /// </summary>
        /// <param name="licenseInfo">A populated license info structure.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetLicenseInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetLicenseInfo(ref FuseLicenseInfo licenseInfo);

        /// <summary>
        /// Sets the library in in simulation mode. Default mode is false.
        /// In this simulation mode, the library simulates physically connected sensors.
        /// Note: All sensors must be enumerated after the call to set the simulation mode.
        /// This mode must be set once after initialize and before enumerating..
        /// </summary>
        /// <param name="simulation">Sets the simulation mode true or false.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_SetSimulation", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_SetSimulation([MarshalAs(UnmanagedType.Bool)] bool simulation);

        /// <summary>
        /// Gets the simulation mode status.
        /// </summary>
        /// <param name="simulation">A variable to retrieve the library simulation mode.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetSimulation", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetSimulation([MarshalAs(UnmanagedType.I4)] ref int simulation);

        /// <summary>
        /// Sets the library debug mode.
        /// This mode must be set once after initialize.
        /// </summary>
        /// <param name="debugLevel">Off(0), Log(1), Image(2), Log & Image(3)</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_SetDebug", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_SetDebug(int debugLevel);

        /// <summary>
        /// Gets the library debug mode.
        /// </summary>
        /// <param name="debugLevel">A variable to retrieve the library debug level.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetDebug", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetDebug(ref int debugLevel);


        /// <summary>
        /// Enumerates all sensors available.
        /// This call is synchronous.
        /// </summary>
        /// <param name="sensor">An array of at most 263 sensors.</param>
        /// <param name="count">The number of sensors contained in the array.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_EnumerateSensors", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_EnumerateSensors([Out] FuseSensor[] sensor, ref int count);

        /// <summary>
        /// Retrieves the sensor information for a particular sensor.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="sensorInfo">A populated sensor info structure.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetSensorInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetSensorInfo(byte sensorId, ref FuseSensorInfo sensorInfo);

        /// <summary>
        /// Instructs the library to arm the sensor for image acquisition.
        /// This call is asynchronous.
        /// </summary>
        /// <param name="imageType">This value should always be FuseImagePhysical.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_ArmSensor", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_ArmSensor(byte sensorId, int binningMode, int imageType);

        /// <summary>
        /// Instructs the library to disarm the sensor.
        /// This call is asynchronous.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_DisarmSensor", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_DisarmSensor(byte sensorId);


        /// <summary>
        /// Instructs the library to retrieve the size of the image.
        /// This must be called after the reception of the FuseImageReady event.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="width">A variable to retrieve the width in pixels of the image.</param>
        /// <param name="height">A variable to retrieve the height in pixels of the image.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetImageSize", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetImageSize(byte sensorId, ref uint width, ref uint height);


        /// <summary>
        /// Instructs the library to retrieve the last image from the sensor with 16 bit resolution.
        /// This must be called after the reception of the FuseImageReady event.
        /// The size of the input image is not verified by the library, the user must ensure that the allocated memory is at
        /// least width * height * 2 bytes.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="image">A pointer to a memory location to store the image. Size of memory is width*height*2.</param>
        /// <param name="width">The width in pixels of the memory location. This value is retrieved by first calling fuse_GetImageSize.</param>
        /// <param name="height">The height in pixels of the memory location. This value is retrieved by first calling fuse_GetImageSize.</param>
        /// <param name="gamma">A value between 0.001 and 1.0. The correct value depends on the detector type.
        /// (Gendex 0.75, DEXIS 0.85).</param>
        /// <param name="histogram">A pointer to a 265 element unsigned integer array.
        /// This array will be populated after the call with the histogram of the image. Note: If this pointer is 0 (zero), no value will be calculated and returned.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetImage16", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetImage16(byte sensorId, ref ushort image, uint width, uint height, double gamma,
            ref uint histogram);

        /// <summary>
        /// Instructs the library to retrieve the last image from the sensor with 8 bit resolution.
        /// This must be called after the reception of the FuseImageReady event.
        /// The size of the input image is not verified by the library, the user must ensure that the allocated memory is at
        /// least width * height * 1 bytes.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="image">A pointer to a memory location to store the image. Size of memory is width*height*1.</param>
        /// <param name="width">The width in pixels of the memory location. This value is retrieved by first calling fuse_GetImageSize.</param>
        /// <param name="height">The height in pixels of the memory location. This value is retrieved by first calling fuse_GetImageSize.</param>
        /// <param name="gamma">A value between 0.001 and 1.0. The correct value depends on the detector type.
        /// (Gendex 0.75, DEXIS 0.85)</param>
        /// <param name="histogram">A pointer to a 265 element unsigned integer array.
        /// This array will be populated after the call with the histogram of the image. Note: If this pointer is 0 (zero), no value will be calculated and returned.</param>
        /// <returns>An operation error code. If non-zero pass it to CheckFusionReturn.</returns>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_GetImage8", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_GetImage8(byte sensorId, [MarshalAs(UnmanagedType.LPArray)] byte[] image,
            uint width, uint height, double gamma, [MarshalAs(UnmanagedType.LPArray)] uint[] histogram);


        /// <summary>
        /// Writes a block of 32768 bytes (64 pages of 512 bytes).
        /// This function is only available on Focus and FocusDR sensors, other sensors will return an error FuseErrorInvalidImageType.
        /// Note: This function will fail if the image buffer has not been retrieved with theGetImage call.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="address">The start address of data. Address range is 0 (zero) to 16776704, must be a multiple of 512.</param>
        /// <param name="data">An array of data that must be 32768 bytes.</param>
        /// <param name="count">The number of pages to write.</param>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_WriteUserData", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_WriteUserData(byte sensorId, uint address, ref byte data, int count);

        /// <summary>
        /// Reads a block of 32768 bytes (64 pages of 512 bytes).
        /// This function is only available on Focus and FocusDR sensors, other sensors will return an error FuseErrorInvalidImageType.
        /// </summary>
        /// <param name="sensorId">The sensor id as found in the sensor array after a successfull call to fuse_EnumerateSensors.</param>
        /// <param name="address">The start address of data. Address range is 0 (zero) to 16776704, must be a multiple of 512.</param>
        /// <param name="data">An array of data that must be 32768 bytes.</param>
        /// <param name="count">The number of pages to read.</param>
        [DllImport("FusionLib.dll", EntryPoint = "fuse_ReadUserData", CallingConvention = CallingConvention.StdCall)]
        public static extern int fuse_ReadUserData(byte sensorId, uint address, ref byte data, int count);

        #endregion

        /// <summary>
        /// Error handling for functions that only return error codes.
        ///
        /// This function checks for a non-zero return and throws an exception.
        /// </summary>
        /// <param name="functionCall">The name of the dll function that returned the error code, used in the exception message.</param>
        /// <param name="returnCode">The error code.</param>
        public static void CheckFusionReturn(string functionCall, int returnCode)
        {
            // Any value other than FuseErrorSuccess counts as a failure, so a caller never has to
            // compare against the individual error codes.
            if (returnCode != FuseErrorSuccess)
            {
                // The exception carries only the function name and the raw code, for example
                // "fuse_ArmSensor returned an error. Code -3.". Callers that need to tell the
                // codes apart must compare the integer before calling this.
                throw (new Exception(string.Format("{0} returned an error. Code {1}.", functionCall, returnCode)));
            }

        }
    }
}
