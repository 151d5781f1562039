/*
 * Drives a native intra-oral sensor library through P/Invoke and turns its captured frames into
 * 8-bit grayscale ImageSharp images. The class keeps two static handles, one for the library and
 * one for the device, and every public method uses them. Callers therefore need a set order:
 * InitializeLibrary, then OpenDevice, then GetDeviceStatus, DownloadImage and GetImage, and
 * finally CloseDeviceAndFreeLibrary. Most native error codes pass through CheckError, which turns
 * them into exceptions. DownloadImage reports failure with a bool instead, and GetImage returns
 * null while the image is not ready. CreateImage copies the native pixel buffer, keeps one
 * inverted byte per two-byte sample and rotates the result 180 degrees.
 */
#define TRACE

using System;
using System.IO;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Wrappers.DCAir
{
    public static class DCAirWrapper
    {
        #region Properties

        /// <summary>
        /// Handle filled by athlos_initialize and passed as the first argument to every native
        /// call; IntPtr.Zero means no library is initialized.
        /// </summary>
        private static IntPtr _library;
        /// <summary>
        /// Handle filled by athlos_open; IntPtr.Zero means no device is open, which both OpenDevice
        /// and CloseDeviceAndFreeLibrary rely on.
        /// </summary>
        private static IntPtr _device;

        #endregion

        #region Import Functions

        /// <summary>
        /// Every import uses cdecl and returns an athlos_Error code. Each ref parameter is a slot
        /// that the native side writes into.
        /// </summary>
        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_initialize(ref IntPtr lib, ref athlos_Options options);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_uninitialize(IntPtr lib);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_library_parameters(IntPtr lib, ref athlos_LibraryParameters library_parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_set_library_parameters(IntPtr lib, ref athlos_LibraryParameters library_parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_open(IntPtr lib, ref IntPtr device);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_close(IntPtr lib, IntPtr device);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_device_status(IntPtr lib, IntPtr device, ref athlos_DeviceStatus status);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_set_device_options(IntPtr lib, IntPtr device, ref athlos_DeviceOptions device_options);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image_state(IntPtr lib, int image_id, ref athlos_ImageState state, ref int download_progress);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image(IntPtr lib, int image_id, ref athlos_Image image, athlos_ImageFilterParameters parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image_blocking(IntPtr lib, int image_id, ref athlos_Image image, athlos_ImageFilterParameters parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image_preview(IntPtr lib, int image_id, ref athlos_Image image);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image_filter_parameters(IntPtr lib, athlos_ImageFilterParameters parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_set_image_filter_parameters(IntPtr lib, athlos_ImageFilterParameters parameters);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_save_raw_data(IntPtr lib, int image_id, [In][MarshalAs(UnmanagedType.LPStr)] string file);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_load_raw_data(IntPtr lib, [In][MarshalAs(UnmanagedType.LPStr)] string file, ref int image_id);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_raw_data_sensorId(IntPtr lib, int image_id, ref IntPtr sensor_id);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_download_image(IntPtr lib, IntPtr device);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_calibrationfile_url(IntPtr lib, [In][MarshalAs(UnmanagedType.LPStr)] string serialNumber, ref IntPtr url);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_reset_bluetooth_pairing(IntPtr lib, IntPtr device);

        [DllImport("AthlosIntraOralAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern athlos_Error athlos_get_image_pending(IntPtr plib, IntPtr pdevice, ref bool image_pending);

        #endregion

        #region Types

        public enum athlos_BatteryLevel
        {
            ATHLOS_BATTERY_UNKNOWN,
            ATHLOS_BATTERY_CRITICAL,
            ATHLOS_BATTERY_LOW,
            ATHLOS_BATTERY_MEDIUM,
            ATHLOS_BATTERY_HIGH,
            ATHLOS_BATTERY_FULL
        }

        /// <summary>
        /// Bit flags, so values combine: 5 means BATTERY_EMPTY (1) together with OVERTEMP (4).
        /// </summary>
        enum athlos_DeviceErrorFlags
        {
            ATHLOS_DEV_ERROR_FLAG_NONE = 0,
            ATHLOS_DEV_ERROR_FLAG_BATTERY_EMPTY = 1 << 0,
            ATHLOS_DEV_ERROR_FLAG_BATTERY_DEPLETED = 1 << 1,
            ATHLOS_DEV_ERROR_FLAG_OVERTEMP = 1 << 2,
            ATHLOS_DEV_ERROR_FLAG_OVERTEMP_LATCHED = 1 << 3
        }

        /// <summary>
        /// Has no StructLayout attribute, so the C# default sequential layout applies; the field
        /// order must match the native struct.
        /// </summary>
        public struct athlos_DeviceOptions
        {
            public int power_off_timeout_seconds;
            public int max_number_images_cached;
            public int device_state_errors_enabled;
        }

        /// <summary>
        /// The explicit 1024 restarts numbering, so the later error states are 1025, 1026 and 1027,
        /// kept apart from the normal states 0 to 8.
        /// </summary>
        public enum athlos_DeviceState
        {
            ATHLOS_DEV_DOCKING_STATION_NOT_CONNECTED,
            ATHLOS_DEV_SENSOR_DOCKED,
            ATHLOS_DEV_CALIBRATION_FILE_MISSING,
            ATHLOS_DEV_BLUETOOTH_SCANNING,
            ATHLOS_DEV_SENSOR_READY,
            ATHLOS_DEV_SENSOR_BUSY,
            ATHLOS_DEV_SENSOR_TRANSMITTING_IMAGE,
            ATHLOS_DEV_SENSOR_NOT_FOUND,
            ATHLOS_DEV_SENSOR_POWER_OFF,
            ATHLOS_DEV_ERROR_BATTERY_EMPTY = 1024,
            ATHLOS_DEV_ERROR_BATTERY_DEPLETED,
            ATHLOS_DEV_ERROR_OVERTEMPERATURE,
            ATHLOS_DEV_ERROR_OVERTEMPERATURE_LATCHED
        }

        /// <summary>
        /// Filled by athlos_get_device_status. It embeds athlos_DeviceOptions by value, so that
        /// struct's layout also affects the offsets of the fields after it.
        /// </summary>
        public struct athlos_DeviceStatus
        {
            public athlos_DeviceState state;
            public uint error;
            public athlos_DeviceOptions options;
            public IntPtr sensor_serial_number;
            public athlos_BatteryLevel battery_level;
            public int signal_strength;
            public int last_image_id;
        }

        enum athlos_Error
        {
            ATHLOS_OK,
            ATHLOS_ERROR_UNKNOWN,
            ATHLOS_ERROR_INVALID_ARGUMENT,
            ATHLOS_ERROR_INVALID_IMAGE_ID,
            ATHLOS_ERROR_OUT_OF_MEMORY,
            ATHLOS_ERROR_ALREADY_INITIALIZED,
            ATHLOS_ERROR_USB_DRIVER_NOT_FOUND,
            ATHLOS_ERROR_DEVICE_NOT_FOUND,
            ATHLOS_ERROR_IMAGE_NOT_READY,
            ATHLOS_ERROR_CALIBRATION_FILE_NOT_FOUND,
            ATHLOS_ERROR_DEVICE_NOT_READY
        }

        /// <summary>
        /// A class rather than a struct, so it marshals as a pointer to a sequential block. This
        /// lets GetImage pass null, while InitializeLibrary passes a filled instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class athlos_ImageFilterParameters
        {
            public float hdr_equalization_detail;
            public float hdr_equalization_strength;
            public float gaussian_smoothening_strength;
        }

        /// <summary>
        /// Filled by athlos_get_image or athlos_get_image_preview. CreateImage reads rows × cols
        /// two-byte samples from data, so rows and cols must describe that buffer.
        /// </summary>
        struct athlos_Image
        {
            public athlos_ImageState state;
            public int id;
            public int rows;
            public int cols;
            public int median;
            public float temperature;
            public int download_progress;
            public IntPtr data;
        }

        enum athlos_ImageState
        {
            ATHLOS_IMAGE_UNKNOWN,
            ATHLOS_IMAGE_FAILED,
            ATHLOS_IMAGE_DOWNLOADING,
            ATHLOS_IMAGE_PROCESSING,
            ATHLOS_IMAGE_READY
        }

        struct athlos_LibraryParameters
        {
            public int max_number_images_cached;
            public int max_image_cache_memory;
            public athlos_LogLevel log_level;
        }

        enum athlos_LogLevel
        {
            ATHLOS_LOG_DEFAULT,
            ATHLOS_LOG_TRACE,
            ATHLOS_LOG_DEBUG,
            ATHLOS_LOG_INFO,
            ATHLOS_LOG_WARN,
            ATHLOS_LOG_ERROR,
            /// <summary>
            /// 1024 sits apart from the ordinary levels 0 to 5.
            /// </summary>
            ATHLOS_LOG_OPTION_FUNCTION_CALLS = 1024
        }

        /// <summary>
        /// String fields marshal as ANSI char pointers. driver_exe is never assigned below, so it
        /// is passed as a null pointer.
        /// </summary>
        struct athlos_Options
        {
            public athlos_LogLevel log_level;
            [MarshalAs(UnmanagedType.LPStr)]
            public string log_file;
            [MarshalAs(UnmanagedType.LPStr)]
            public string driver_exe;
            [MarshalAs(UnmanagedType.LPStr)]
            public string calibration_folder;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Calling this again is allowed: an existing library is torn down first, together with any
        /// open device, before a new handle is created.
        /// </summary>
        public static void InitializeLibrary()
        {
            if (_library != IntPtr.Zero)
            {
                CloseDeviceAndFreeLibrary();
            }

            // The log file name carries the current day, so each restart on the same day reuses
            // one file.
            athlos_Options options = new athlos_Options()
            {
                log_level = AgentSettings.DCAirEnableLogging ? athlos_LogLevel.ATHLOS_LOG_TRACE : athlos_LogLevel.ATHLOS_LOG_DEFAULT,
                log_file = Path.Combine(AgentSettings.AppDataPath, $"athlos_log_{DateTime.Now:yyyyMMdd}.txt"),
                calibration_folder = AgentSettings.DCAirCorrectionFilePath
            };

            // _library is passed by ref so the native call can store the new handle straight into
            // the static field. A failure throws through CheckError.
            var error = athlos_initialize(ref _library, ref options);
            CheckError("athlos_initialize", error);

            // Settings are percentages divided by 100: DCAirEqDetail = 50 becomes 0.5f. Without
            // this flag the library keeps whatever filter values it already has.
            if (AgentSettings.DCAirEnableCustomImageFilter)
            {
                athlos_ImageFilterParameters parameters = new athlos_ImageFilterParameters()
                {
                    hdr_equalization_detail = (float)AgentSettings.DCAirEqDetail / 100,
                    hdr_equalization_strength = (float)AgentSettings.DCAirEqStrength / 100,
                    gaussian_smoothening_strength = (float)AgentSettings.DCAirSmoothStrength / 100
                };

                error = athlos_set_image_filter_parameters(_library, parameters);
                CheckError("athlos_set_image_filter_parameters", error);
            }
        }

        /// <summary>
        /// The device is closed before the library, because athlos_close still needs the library
        /// handle. If a native call fails, CheckError throws before that handle is reset to zero,
        /// and a failed close also skips uninitialize.
        /// </summary>
        public static void CloseDeviceAndFreeLibrary()
        {
            if(_device != IntPtr.Zero)
            {
                var error = athlos_close(_library, _device);
                CheckError("athlos_close", error);
                _device = IntPtr.Zero;
            }

            if (_library != IntPtr.Zero)
            {
                var error = athlos_uninitialize(_library);
                CheckError("athlos_uninitialize", error);
                _library = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Only guards against a second open. _library must already come from InitializeLibrary,
        /// because it is passed unchecked.
        /// </summary>
        public static void OpenDevice()
        {
            if (_device != IntPtr.Zero)
            {
                throw new Exception("Athlos device already open!");
            }

            // On success the native side writes the device handle into _device. Until then it
            // stays zero, so a failed open can be retried.
            var error = athlos_open(_library, ref _device);
            CheckError("athlos_open", error);
        }

        /// <summary>
        /// Three states become exceptions with the same messages CheckError uses, so callers see
        /// one wording for the cases of no sensor, no dock and no correction files. All other
        /// states are returned to the caller, including the 1024+ error states and busy or
        /// scanning.
        /// </summary>
        public static athlos_DeviceStatus GetDeviceStatus()
        {
            athlos_DeviceStatus status = new athlos_DeviceStatus();
            var error = athlos_get_device_status(_library, _device, ref status);
            CheckError("athlos_get_device_status", error);

            if (status.state == athlos_DeviceState.ATHLOS_DEV_DOCKING_STATION_NOT_CONNECTED)
            {
                throw new Exception("Docking station is no longer connected!");
            }
            else if (status.state == athlos_DeviceState.ATHLOS_DEV_SENSOR_POWER_OFF)
            {
                throw new Exception("No sensors are connected.");
            }
            else if (status.state == athlos_DeviceState.ATHLOS_DEV_CALIBRATION_FILE_MISSING)
            {
                throw new Exception("Correction files are not available.");
            }

            return status;
        }

        /// <summary>
        /// Unlike the other wrappers, this one does not throw. Any non-OK code, for example
        /// DEVICE_NOT_READY, simply yields false.
        /// </summary>
        public static bool DownloadImage()
        {
            var error = athlos_download_image(_library, _device);
            return error == athlos_Error.ATHLOS_OK;
        }

        /// <summary>
        /// Image id -1 and null filter parameters are passed to the native call. IMAGE_NOT_READY is
        /// handled here instead of in CheckError, so polling callers get null rather than an
        /// exception.
        /// </summary>
        public static Image GetImage(bool getPreview, out bool isPreview)
        {
            var athlosImage = new athlos_Image();
            var error = athlos_get_image(_library, -1, ref athlosImage, null);

            if (error == athlos_Error.ATHLOS_ERROR_IMAGE_NOT_READY)
            {
                // A preview is tried only while the image state is PROCESSING. In any other
                // not-ready state, such as DOWNLOADING, the method returns null with isPreview
                // false.
                if (getPreview && athlosImage.state == athlos_ImageState.ATHLOS_IMAGE_PROCESSING)
                {
                    var athlosImageP = new athlos_Image();
                    error = athlos_get_image_preview(_library, -1, ref athlosImageP);
                    // isPreview is set before the preview result is checked, so a failed preview
                    // call returns null with isPreview true.
                    isPreview = true;

                    if (error == athlos_Error.ATHLOS_OK)
                    {
                        return CreateImage(athlosImageP);
                    }
                    return null;
                }
                isPreview = false;
                return null;
            }

            // Reached when the first call did not report IMAGE_NOT_READY: OK passes through, and
            // any other code throws before CreateImage touches the struct.
            CheckError("athlos_get_image", error);
            isPreview = false;
            return CreateImage(athlosImage);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// DEVICE_NOT_FOUND and CALIBRATION_FILE_NOT_FOUND get fixed messages. Every other code is
        /// formatted with its enum name, for example "Error in athlos_open:
        /// ATHLOS_ERROR_USB_DRIVER_NOT_FOUND".
        /// </summary>
        private static void CheckError(string function, athlos_Error error)
        {
            if (error == athlos_Error.ATHLOS_OK)
            {
                return;
            }
            else if(error == athlos_Error.ATHLOS_ERROR_DEVICE_NOT_FOUND)
            {
                throw new Exception("No sensors are connected.");
            }
            else if (error == athlos_Error.ATHLOS_ERROR_CALIBRATION_FILE_NOT_FOUND)
            {
                throw new Exception("Correction files are not available.");
            }

            throw new Exception(String.Format("Error in {0}: {1}", function, error));
        }

        private static Image CreateImage(athlos_Image athlosImage)
        {
            // Two bytes per pixel: a 3 × 2 image copies 12 bytes from the native buffer into
            // managed memory before any processing.
            byte[] athlos_data = new byte[athlosImage.cols * athlosImage.rows * 2];
            Marshal.Copy(athlosImage.data, athlos_data, 0, athlos_data.Length);

            byte[] test = new byte[athlosImage.cols * athlosImage.rows];

            // Keeps the byte at odd offset i*2+1 of each sample and inverts it. For the byte pair
            // 0x34, 0x12 the kept byte is 0x12 (18), which becomes 255 − 18 = 237.
            for (int i = 0; i < test.Length; i++)
            {
                test[i] = athlos_data[i * 2 + 1];
                test[i] = (byte)(255 - test[i]);
            }

            // The byte array is read row by row as L8 pixels, cols wide and rows tall, so its
            // length must be exactly cols × rows.
            var image = SixLabors.ImageSharp.Image.LoadPixelData<SixLabors.ImageSharp.PixelFormats.L8>(test, athlosImage.cols, athlosImage.rows);

            // Rotating 180 degrees keeps the width and height, and the rotated image is what the
            // caller receives.
            image.Mutate(x =>
            {
                x.Rotate(RotateMode.Rotate180);
            });

            return image;
        }

        #endregion
    }
}
