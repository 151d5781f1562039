/*
 * Turns status codes from the Jazz SDK into readable English text, either showing it in a modal
 * error dialog or handing it back as a string. Both methods are static and keep no state, so they
 * need no setup and may be called in any order. Each method keeps its own switch table over
 * JazzStatusCode, and any code without a case falls through to a default text built from the code
 * itself.
 */
namespace JazzSDKTypes
{
    using System;
    using System.Security.Cryptography;
    using System.Drawing.Imaging;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    /// <summary>
    /// Holds only static members, so callers never need an instance; the two public methods are
    /// independent and neither calls the other.
    /// </summary>
    public class JazzHelper
    {
        #region JazzHelper - Public function
        #region Jazz_ShowErrorMessage()
        /// <summary>
        /// Shows the message for errorCode in a blocking dialog with an OK button and the error
        /// icon, using errorCaption as the window title, and returns once the user closes it. A
        /// success code shows nothing, so callers can pass every status through here without
        /// checking for success first.
        /// </summary>
        public static void Jazz_ShowErrorMessage(string errorCaption, JazzStatusCode errorCode)
        {
            // Every branch below either assigns text or returns, so this starting value never
            // reaches the dialog.
            string text = "Error!";
            switch (errorCode)
            {
                // Success leaves before any dialog is built, which is how this method differs from
                // Jazz_GetErrorMessage, where success yields a text instead.
                case JazzStatusCode.JAZZ_STATUS_SUCCESS:
                    return;

                case JazzStatusCode.JAZZ_STATUS_NOT_INITIALIZED:
                    // Environment.NewLine splits this message so the dialog shows the hint about
                    // calling Jazz_Initialize() on its own line.
                    text = "Jazz SDK not initialized yet!" + Environment.NewLine + "Jazz_Initialize() must be called prior to all other API calls.";
                    break;

                case JazzStatusCode.JAZZ_STATUS_NO_IMAGE_AVAILABLE:
                    text = "No image is available in the internal image queue!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_PARAMETER:
                    text = "Invalid parameter!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_POINTER:
                    text = "Invalid Pointer value!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_DEVICE:
                    text = "Invalid device handle!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SENSOR_COMM_ERROR:
                    text = "Low Level Sensor Communication error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_DEVICE_OPEN_ERROR:
                    text = "Unable to open device or device not open!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_TIMEOUT_ERROR:
                    text = "Timeout error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_ERROR:
                    text = "Status error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_MEMORY_ALLOCATION_ERROR:
                    text = "Memory Allocation error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_NO_LICENSE:
                    text = "No valid license found!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_MAC_ERROR:
                    text = "Invalid MAC address found in license file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_EXPIRED_ERROR:
                    text = "License has expired!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_CAPTURE_ERROR:
                    text = "Number of captures exceeds the number allowed in the license file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SENSOR_DISCONNECTED:
                    text = "The sensor has been disconnected!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_NOT_FOUND:
                    text = "The specified file is not found!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILENAME_FORMAT_ERROR:
                    text = "The internal file does not follow the naming convention!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_WRONG_FILE_TYPE:
                    text = "The specified file seems to be a wrong file type! The file extension has to be *.jazzfw!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_OPEN_ERROR:
                    text = "Unable to open the specified file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_FORMAT_ERROR:
                    text = "The specified file seems to be a wrong file type internally!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_PASSWORD_ERROR:
                    text = "The specified file password seems to be a wrong!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_READ_ERROR:
                    text = "Unable to correctly read from the specified file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_PROGRAM_ERROR:
                    text = "An error occured during the programming!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_ALREADY_UPTODATE:
                    text = "Firmware or correction data was not updated because it was already Up-to-date!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_NOT_CONNECTED:
                    text = "The Jazz Control Center server not found or Jazz Control Center server connection not established yet!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_BUSY:
                    text = "The Jazz Control Center server is busy. Try again a little later!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_SEND_ERROR:
                    text = "The Jazz Control Center server command cannot be sent!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_REPLY_ERROR:
                    text = "The Jazz Control Center server reply cannot be validated!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_TAMPER_DETECTION_ERROR:
                    text = "A Tamper Detection Error has been detected. The sensor will not be able to operate.";
                    break;

                case JazzStatusCode.JAZZ_STATUS_DRIVER_NOT_LOADED:
                    // This case exists only in this method; Jazz_GetErrorMessage has no matching
                    // case and falls through to its default for this code.
                    text = "The Device Driver is not loaded correctly. Please make sure that a Jazz Intraoral X-Ray Sensor has been pluged in after the Device Driver has been installed!";
                    break;

                // Codes with no case land here. For a value outside the enum, ToString() gives the
                // number, so a status of 99 reads "Unknown error code '99'"; for a defined member
                // it gives the member name instead.
                default:
                    text = "Unknown error code '" + errorCode.ToString() + "'";
                    break;
            }

            // MessageBox.Show is modal, so the calling thread waits here until the user presses
            // OK; the returned DialogResult is not used. MessageBoxIcon.Hand shows the same icon
            // as MessageBoxIcon.Error.
            MessageBox.Show(text, errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        #endregion
        #region Jazz_GetErrorMessage()
        /// <summary>
        /// Returns the message text for errorCode without showing any UI, so it suits logging or
        /// embedding the text in other output. Unlike Jazz_ShowErrorMessage it never returns early,
        /// and every code, including success, produces a non-empty string.
        /// </summary>
        public static string Jazz_GetErrorMessage(JazzStatusCode errorCode)
        {
            // As in the dialog method, each case and the default assign text, so this initial
            // value is never returned.
            string text = "Error!";
            switch (errorCode)
            {
                // Success gets its own text here instead of an early return, so callers that
                // format every status get a readable string for success too.
                case JazzStatusCode.JAZZ_STATUS_SUCCESS:
                    text = "No error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_NOT_INITIALIZED:
                    // Same two-line text as in the dialog method, split by Environment.NewLine;
                    // callers writing it to a single-line log will see the line break inside it.
                    text = "Jazz SDK not initialized yet!" + Environment.NewLine + "Jazz_Initialize() must be called prior to all other API calls.";
                    break;

                case JazzStatusCode.JAZZ_STATUS_NO_IMAGE_AVAILABLE:
                    text = "No image is available in the internal image queue!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_PARAMETER:
                    text = "Invalid parameter!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_POINTER:
                    text = "Invalid Pointer value!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_INVALID_DEVICE:
                    text = "Invalid device handle!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SENSOR_COMM_ERROR:
                    text = "Low Level Sensor Communication error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_DEVICE_OPEN_ERROR:
                    text = "Unable to open device or device not open!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_TIMEOUT_ERROR:
                    text = "Timeout error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_ERROR:
                    text = "Status error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_MEMORY_ALLOCATION_ERROR:
                    text = "Memory Allocation error!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_NO_LICENSE:
                    text = "No valid license found!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_MAC_ERROR:
                    text = "Invalid MAC address found in license file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_EXPIRED_ERROR:
                    text = "License has expired!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_LICENSE_CAPTURE_ERROR:
                    text = "Number of captures exceeds the number allowed in the license file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SENSOR_DISCONNECTED:
                    text = "The sensor has been disconnected!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_NOT_FOUND:
                    text = "The specified file is not found!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILENAME_FORMAT_ERROR:
                    text = "The internal file does not follow the naming convention!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_WRONG_FILE_TYPE:
                    text = "The specified file seems to be a wrong file type! The file extension has to be *.jazzfw!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_OPEN_ERROR:
                    text = "Unable to open the specified file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_FORMAT_ERROR:
                    text = "The specified file seems to be a wrong file type internally!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_PASSWORD_ERROR:
                    text = "The specified file password seems to be a wrong!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_FILE_READ_ERROR:
                    text = "Unable to correctly read from the specified file!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_PROGRAM_ERROR:
                    text = "An error occured during the programming!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_ALREADY_UPTODATE:
                    text = "Firmware or correction data was not updated because it was already Up-to-date!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_NOT_CONNECTED:
                    // This wording is shorter than the dialog text for the same code and omits the
                    // Jazz Control Center name; the two methods keep separate tables, so editing a
                    // message in one does not change the other.
                    text = "Server not found or server connection not established yet!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_BUSY:
                    text = "The Jazz Control Center server is busy. Try again a little later!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_SEND_ERROR:
                    text = "The Jazz Control Center server command cannot be sent!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_SERVER_REPLY_ERROR:
                    text = "The Jazz Control Center server reply cannot be validated!";
                    break;

                case JazzStatusCode.JAZZ_STATUS_TAMPER_DETECTION_ERROR:
                    text = "A Tamper Detection Error has been detected. The sensor will not be able to operate.";
                    break;

                // JAZZ_STATUS_DRIVER_NOT_LOADED has no case in this method, so it arrives here and
                // ToString() returns its member name, giving "Unknown error code
                // 'JAZZ_STATUS_DRIVER_NOT_LOADED'". An undefined numeric value, such as 99,
                // returns "Unknown error code '99'" instead.
                default:
                    text = "Unknown error code '" + errorCode.ToString() + "'";
                    break;
            }

            // The result is always one of the fixed texts above or the default string, so callers
            // never receive null from this method.
            return text;
        }
        #endregion
        #endregion
    }
}
