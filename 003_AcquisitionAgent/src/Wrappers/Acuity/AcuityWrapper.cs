/*
 * Drives a native detector library through P/Invoke. Initialize loads the library from a subfolder
 * of the application directory, registers the event and image callbacks, and then initializes and
 * configures the detector from AgentSettings. Arm requests an exposure and Disarm stops it.
 * Progress arrives only through the callbacks, which set the public IsArmed and IsTriggered fields
 * and turn each valid image into an 8-bit grayscale Image. Free releases the detector and disposes
 * the last image.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Acquisition_Agent.Win32;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Acquisition_Agent.Wrappers.Acuity
{
    public class AcuityWrapper
    {
        #region Enums

        /// <summary>
        /// Values start at 1 and count up in declaration order, so the order has to match the
        /// native event numbering.
        /// </summary>
        private enum AcuityEventType
        {
            EVENT_LINK_UP = 1,
            EVENT_LINK_DOWN,
            EVENT_BUSY,
            EVENT_WAIT_EXPOSURE,
            EVENT_IMAGE_VALID,
            EVENT_IMAGE_RECV_COMPLETED,
            EVENT_WAIT_EXPOSURE_TIMEOUT,
            EVENT_WAIT_EXPOSURE_UNKNOWN_ERROR,
            EVENT_CORRECT_ERROR,
            EVENT_PROCDATA_ERROR,
            EVENT_ERROR_RECEIVING_IMAGE,
            EVENT_ERROR_RESIZE_IMAGE,
            EVENT_STOP_EXPOSURE,
        };

        /// <summary>
        /// Values count up from 0 in declaration order; Initialize and Arm turn selected codes into
        /// exceptions or a false result.
        /// </summary>
        private enum AcuityReturnType
        {
            XVD_API_SUCCESS = 0, 
			XVD_API_ERROR_DETECTOR_DISCONNECTED, 
			XVD_API_ERROR_NO_NEED_TO_STOP_EXPOSURE,
			XVD_API_ERROR_DETECTOR_ALREADY_EXPOSED, 
			XVD_API_ERROR_FAILED_TO_SEND_STOP_EXPOSURE_COMMAND, 
			XVD_API_ERROR_FAILED_TO_TURN_ON_DETECTOR, 
			XVD_API_ERROR_FAILED_TO_TURN_OFF_DETECTOR, 
			XVD_API_ERROR_FAILED_TO_CONFIGURE_DETECTOR,
			XVD_API_ERROR_FAILED_TO_SEND_EXPOSURE_COMMAND, 
			XVD_API_ERROR_FAILED_TO_CREATE_RECV_IMAGE_DATA_THREAD,
			XVD_API_ERROR_FAILED_TO_GET_DETECTOR_ID,
			XVD_API_ERROR_UNSUPPORTED_DETECTOR_TYPE,
			XVD_API_ERROR_IMAGE_PROCESS_MODULE_NOT_LOADED,
			XVD_API_ERROR_FAILED_TO_LOAD_CALIBRATION_FILE,
			XVD_API_ERROR_CALIBRATION_FILE_NOT_FOUND,
            XVD_API_ERROR_FAILED_TO_SET_LOW_POWER_MODE,
            XVD_API_ERROR_CFG_FILE_NOT_FOUND,
            XVD_API_ERROR_FAILED_TO_START_DEVICE_DETECT_THREAD,
			XVD_API_ERROR_FAILED_TO_GENERATE_CALIBRATION_FILE_INPUT_PARAM_ERROR,
			XVD_API_ERROR_FAILED_TO_GENERATE_CALIBRATION_FILE_RAW_FILE_ERROR,
			XVD_API_ERROR_FAILED_TO_GENERATE_CALIBRATION_FILE_BY_ALGORITHM,
        };

        #endregion Enums

        #region Structs

        /// <summary>
        /// Default sequential layout mirrors the structure the native side passes by reference to
        /// the image callback; pImageBuf points at nImageSize bytes, which ImageValidCallback
        /// copies.
        /// </summary>
        private struct CallbackImageFuncParam
        {
            public int nWidth;
            public int nHeight;
            public int nBits;
            public int nImageSize;
            public double nAvgGray;
            public uint nExposureTime;
            public IntPtr pImageBuf;
        }

        #endregion Structs

        #region Delegates

        private delegate void FP_EVENT_CALLBACK(AcuityEventType eventId, IntPtr callbackData);
        private delegate void FP_IMAGE_VALID_CALLBACK(ref CallbackImageFuncParam paramPtr, IntPtr callbackData);

        #endregion Delegates

        #region Properties

        /// <summary>
        /// The delegates are held in fields so the garbage collector keeps them alive while the
        /// native library still holds their function pointers.
        /// </summary>
        private FP_EVENT_CALLBACK _fpEventCallback;
        private FP_IMAGE_VALID_CALLBACK _fpImageValidCallback;
        /// <summary>
        /// Zero means the module is not loaded yet; Free does not reset it, so a later Initialize
        /// reuses the loaded module.
        /// </summary>
        private IntPtr _xvdLib;

        /// <summary>
        /// Set only by RegisterEventCallback: IsArmed while an exposure is awaited, IsTriggered
        /// once an image-valid event arrives.
        /// </summary>
        public bool IsArmed;
        public bool IsTriggered;
        /// <summary>
        /// Replaced by each ImageValidCallback; Initialize and Free dispose it and reset it to
        /// null.
        /// </summary>
        public SixLabors.ImageSharp.Image Image;

        #endregion Properties

        #region Methods

        #region API Functions

        // Generic Functions
        [DllImport("XVDetector.dll")]
        private static extern AcuityReturnType XVD_InitDetector(string configPath);
        [DllImport("XVDetector.dll")]
        private static extern AcuityReturnType XVD_ReleaseDetector();

        // Settings
        [DllImport("XVDetector.dll")]
        private static extern bool XVD_SetCalibrationMode(bool enable);
        [DllImport("XVDetector.dll")]
        private static extern bool XVD_SetImageProcessOptions(int denoising, int sharpness, int contrast);

        // Taking an Image
        [DllImport("XVDetector.dll")]
        private static extern AcuityReturnType XVD_Expose();
        [DllImport("XVDetector.dll")]
        private static extern AcuityReturnType XVD_StopExpose();

        // Callbacks
        [DllImport("XVDetector.dll")]
        private static extern void XVD_RegisterImageValidCallback(FP_IMAGE_VALID_CALLBACK imageValidCallback, IntPtr callbackData);
        [DllImport("XVDetector.dll")]
        private static extern void XVD_RegisterEventCallback(FP_EVENT_CALLBACK eventCallback, IntPtr callbackData);

        #endregion API Functions

        public void Initialize()
        {
            // State is reset first, so a repeated Initialize starts with no armed or triggered
            // flag and no image.
            IsArmed = false;
            IsTriggered = false;
            Image?.Dispose();
            Image = null;

            if (_xvdLib == IntPtr.Zero)
            {
                // The library is loaded by full path with its own folder on the search path, so
                // its dependencies resolve from there; the DllImport calls then bind to this
                // already-loaded module by name.
                _xvdLib = Kernel32.LoadLibraryEx(Path.Combine(Application.StartupPath, "AMDAcuity", "XVDetector.dll"), IntPtr.Zero, Kernel32.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR | Kernel32.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
                if (_xvdLib == IntPtr.Zero) {
                    throw new Exception("Could not load XVDetector library!");
                }
            }

            // Both callbacks are registered before the detector is initialized. No context pointer
            // is passed, because the delegates already carry this instance.
            _fpEventCallback = RegisterEventCallback;
            _fpImageValidCallback = ImageValidCallback;
            var callbackData = IntPtr.Zero;
            XVD_RegisterImageValidCallback(_fpImageValidCallback, callbackData);
            XVD_RegisterEventCallback(_fpEventCallback, callbackData);

            var initResult = XVD_InitDetector(AgentSettings.AcuityConfigDirectory);
            // Two codes get specific messages; any result other than success throws with the
            // code's name.
            switch (initResult)
            {
                case AcuityReturnType.XVD_API_ERROR_CFG_FILE_NOT_FOUND:
                    throw new Exception("Failed to load to configuration file.");
                case AcuityReturnType.XVD_API_ERROR_FAILED_TO_START_DEVICE_DETECT_THREAD:
                    throw new Exception("Failed to start internal device detect thread.");
                case AcuityReturnType.XVD_API_SUCCESS:
                    // Initialized successfully, continue
                    break;
                default:
                    throw new Exception($"Unable to initialize. Result: {initResult}");
            }
            // Each setter reports failure as false, and either failure aborts Initialize with an
            // exception.
            if (!XVD_SetCalibrationMode(AgentSettings.AcuityRequireCalibration))
            {
                throw new Exception("Failed to set calibration mode.");
            }
            if (!XVD_SetImageProcessOptions(AgentSettings.AcuityDenoising, AgentSettings.AcuitySharpness, AgentSettings.AcuityContrast))
            {
                throw new Exception("Failed to set image process options.");
            }
        }

        public void Free()
        {
            XVD_ReleaseDetector();
            
            Image?.Dispose();
            Image = null;
        }

        public bool Arm()
        {
            // Returns true when the exposure request succeeds and false only for a disconnected
            // detector; missing calibration files and all other codes throw. IsArmed becomes true
            // later, when the wait-exposure event arrives.
            var result = XVD_Expose();
            switch (result)
            {
                case AcuityReturnType.XVD_API_SUCCESS:
                    return true;
                case AcuityReturnType.XVD_API_ERROR_DETECTOR_DISCONNECTED:
                    return false;
                case AcuityReturnType.XVD_API_ERROR_FAILED_TO_LOAD_CALIBRATION_FILE:
                case AcuityReturnType.XVD_API_ERROR_CALIBRATION_FILE_NOT_FOUND:
                    throw new Exception("Correction files are not available.");
                default:
                    throw new Exception($"Unable to arm. Result: {result}");
            }
        }

        public void Disarm()
        {
            // The return code is ignored, so stopping with no exposure running is not reported;
            // IsArmed is cleared by the stop event.
            XVD_StopExpose();
        }

        /// <summary>
        /// Runs when the native library raises an event. Errors are logged rather than thrown, as
        /// this runs in the callback context, not in the caller of Arm. Events with no case, such as link up or down
        /// and busy, are ignored.
        /// </summary>
        private void RegisterEventCallback(AcuityEventType eventId, IntPtr callbackData)
        {
            switch (eventId)
            {
                case AcuityEventType.EVENT_WAIT_EXPOSURE:
                    IsArmed = true;
                    break;
                case AcuityEventType.EVENT_STOP_EXPOSURE:
                    IsArmed = false;
                    break;
                case AcuityEventType.EVENT_IMAGE_VALID:
                    IsTriggered = true;
                    break;
                // The timeout and all listed error events clear IsArmed but leave IsTriggered as
                // it was.
                case AcuityEventType.EVENT_WAIT_EXPOSURE_TIMEOUT:
                    IsArmed = false;
                    Program.Logger.LogInfo("Detected timed out while waiting for exposure.");
                    break;
                case AcuityEventType.EVENT_WAIT_EXPOSURE_UNKNOWN_ERROR:
                case AcuityEventType.EVENT_CORRECT_ERROR:
                case AcuityEventType.EVENT_PROCDATA_ERROR:
                case AcuityEventType.EVENT_ERROR_RECEIVING_IMAGE:
                case AcuityEventType.EVENT_ERROR_RESIZE_IMAGE:
                    IsArmed = false;
                    Program.Logger.LogInfo($"Error during acquisition. Event ID: {eventId}");
                    break;
            }
        }

        private void ImageValidCallback(ref CallbackImageFuncParam paramPtr, IntPtr callbackData)
        {
            Program.Logger.LogInfo($"Width: {paramPtr.nWidth} Height: {paramPtr.nHeight} Size: {paramPtr.nImageSize} Bits: {paramPtr.nBits}");

            // The whole native buffer is copied into managed memory first, then reduced to one
            // byte per pixel.
            var dataArr = new byte[paramPtr.nImageSize];
            Marshal.Copy(paramPtr.pImageBuf, dataArr, 0, paramPtr.nImageSize);

            // Each pixel takes the byte at offset 1 of its 4-byte group. For a 2x2 image the
            // pixels read bytes 1, 5, 9 and 13, so nImageSize must be at least 14. nBits is only
            // logged.
            var outputArr = new byte[paramPtr.nWidth * paramPtr.nHeight];
            for (var i = 0; i < outputArr.Length; ++i)
            {
                outputArr[i] = dataArr[i * 4 + 1];
            }

            // The width-by-height byte array becomes an L8 image, one luminance byte per pixel in
            // row order.
            Image = SixLabors.ImageSharp.Image.LoadPixelData<L8>(outputArr, paramPtr.nWidth, paramPtr.nHeight);
        }

        #endregion Methods
    }
}
