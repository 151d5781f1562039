/*
 * Drives a USB sensor through sensor_io.dll and HdrImageCorrect.dll and turns its raw frame into
 * an 8-bit ImageSharp image. Three static fields set by InitializeSensor hold the device handle,
 * the device info (size, type, ID) and the HDR flag, and every other call reads them, so
 * InitializeSensor must run first and CloseSensor last. A capture polls IsTriggered until it
 * returns true. GetImage then loads the 16-bit frame into unmanaged memory, corrects it,
 * byte-swaps it, applies auto exposure with a per-sensor mask, and reduces it to inverted,
 * gamma-adjusted, vertically flipped 8-bit pixels.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Agent.Common.Models;
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Wrappers.Handy
{
    /// <summary>
    /// Contains methods that call the Handy API.
    /// This wrapper may not be thread safe.
    /// </summary>
    public static class HandyWrapper
    {
        private static IntPtr _handle;
        private static SENSOR_DEVICE_INFO _info;
        private static ushort _hdrMode;

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_DeviceCount();

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Sensor_OpenDevice(int nIdentNum = 0);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_GetDeviceInfo(IntPtr handle, ref SENSOR_DEVICE_INFO info);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort Sensor_GetHdrMode(IntPtr handle);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_GetXrayState(IntPtr handle);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_GetLastError(IntPtr handle);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Sensor_GetImageSize(IntPtr handle);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_LoadRawImage(IntPtr handle, IntPtr buffer);

        [DllImport("HdrImageCorrect.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Sensor_CorrectImage(IntPtr buffer, string sensorId, ushort width, ushort weight, [MarshalAs(UnmanagedType.U1)] bool hdrMode, string correctionPath);

        [DllImport("sensor_io.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Sensor_CloseDevice(IntPtr handle);

        /// <summary>
        /// Codes that Sensor_GetLastError reports after a failed call; IsTriggered treats
        /// SENSOR_ERR_NO_VALID_IMAGE as not yet triggered and throws for any other code.
        /// </summary>
        private const int SENSOR_ERR_NONE = 0;
        private const int SENSOR_ERR_OPEN_USB_DEVICE = -1;
        private const int SENSOR_ERR_WRITE_CTRLPOINT = -2;
        private const int SENSOR_ERR_READ_CTRLPOINT = -3;
        private const int SENSOR_ERR_READ_BULKPOINT = -4;
        private const int SENSOR_ERR_NO_VALID_IMAGE = -5;
        private const int SENSOR_ERR_DISCONNECTED = -6;
        private const int SENSOR_ERR_RECONNECTED = -7;
        private const int SENSOR_ERR_IMAGE_CORRECT = -8;
        private const int SENSOR_ERR_NOTAUTHORIZED = -9;
        private const int SENSOR_ERR_SDKNOTMATCH = -10;

        /// <summary>
        /// Results of Sensor_CorrectImage; GetImage treats any negative result as failure and puts
        /// the code in the exception message.
        /// </summary>
        private const int ERR_NONE = 0;
        private const int ERR_CORRECT_OFFSET = -1;
        private const int ERR_CORRECT_GAIN = -2;
        private const int ERR_CORRECT_PIXEL = -3;

        public static int GetDeviceCount()
        {
            return Sensor_DeviceCount();
        }

        /// <summary>
        /// Connect to and set up the sensor
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public static void InitializeSensor()
        {
            // Fields are reset first so a failed open leaves a zero handle and empty info rather
            // than values from an earlier device.
            _handle = IntPtr.Zero;
            _info = new SENSOR_DEVICE_INFO();
            _hdrMode = 0;

            _handle = Sensor_OpenDevice();

            if (_handle == IntPtr.Zero)
            {
                throw new Exception("Failed to open the Handy device.");
            }


            _info = new SENSOR_DEVICE_INFO();

            var result = Sensor_GetDeviceInfo(_handle, ref _info);

            // This library reports success as 1, not SENSOR_ERR_NONE; when this check throws,
            // _handle already holds the opened device.
            if (result != 0x0001)
            {
                throw new Exception("Failed to get Handy device info.");
            }

            // Nonzero means HDR, and GetImage passes it to the correction step as a bool.
            _hdrMode = Sensor_GetHdrMode(_handle);
        }

        /// <summary>
        /// Returns true if ready to acquire image (x-ray relay triggered or trigger pin grounded)
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static bool IsTriggered()
        {
            var result = Sensor_GetXrayState(_handle);

            if (result == 0x0001)
            {
                return true;
            }

            // Consulted only when the state is not 1, to tell an exposure that has not happened
            // yet from a real error.
            result = Sensor_GetLastError(_handle);

            if (result == SENSOR_ERR_NO_VALID_IMAGE)
            {
                return false;
            }

            throw new Exception($"Failed to get Handy x-ray state. Error code: {result}");
        }

        /// <summary>
        /// Gets the raw image and converts to an 8 bit gamma corrected image
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static Image GetImage()
        {
            // Raw frame size in bytes at two bytes per pixel, so the pixel count is imageSize / 2.
            var imageSize = Sensor_GetImageSize(_handle);
            // The native calls write into unmanaged memory; the finally block frees it on every
            // path, including the throws below.
            var imagePtr = Marshal.AllocHGlobal((int) imageSize);
            var imageBytes = new byte[imageSize];
            byte[] final8BitImage;

            try
            {
                var result = Sensor_LoadRawImage(_handle, imagePtr);
                if (result == 0)
                {
                    var lastError = Sensor_GetLastError(_handle);
                    throw new Exception($"Failed to load raw image. Error code: {lastError}");
                }

                // Corrects the buffer in place using the sensor ID, width, height, HDR flag and
                // the correction file path from settings.
                result = Sensor_CorrectImage(imagePtr, _info.szID, _info.usWidth, _info.usHeight, _hdrMode != 0, AgentSettings.HandyCorrectionFilePath);

                if (result < 0)
                {
                    throw new Exception($"Failed to correct image. Error code: {result}");
                }

                // imagePtr must be in big endian for the auto exposure
                ReverseEndianness(imagePtr, (int) imageSize);

                // Create sensor mask and apply auto exposure
                using (var sensorMask = CreateSensorMask())
                {
                    // The mask has the same dimensions as the frame, and the using block disposes
                    // it once auto exposure is done.
                    AutoExposure.Apply(imagePtr, sensorMask, _info.usWidth, _info.usHeight, true);
                }

                Marshal.Copy(imagePtr, imageBytes, 0, imageBytes.Length);
            }
            finally
            {
                if (imagePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(imagePtr);
                }
            }


            // Takes the second byte of each 16-bit pair and inverts it; for example, bytes 0x10,
            // 0xC8 give 0xC8 = 200, stored as 255 - 200 = 55.
            final8BitImage = new byte[imageSize / 2];
            for (var i = 0; i < final8BitImage.Length; i++)
            {
                // Keep only the most significant 8 bits
                final8BitImage[i] = imageBytes[(i * 2) + 1];
                // And invert
                final8BitImage[i] = (byte) (255 - final8BitImage[i]);
            }

            var img = Image.LoadPixelData<L8>(final8BitImage, _info.usWidth, _info.usHeight);
            // The gamma setting is scaled by 100, so a setting of 120 applies a gamma of 1.2.
            Imaging.Gamma(img, AgentSettings.HandyGamma / 100d);

            // Flip vertically
            img.Mutate(x => x.Flip(FlipMode.Vertical));

            return img;
        }

        /// <summary>
        /// The cached handle and info keep their values after closing; InitializeSensor sets them
        /// again on the next open.
        /// </summary>
        public static void CloseSensor()
        {
            Sensor_CloseDevice(_handle);
        }

        public static string GetSerialNumber()
        {
            return _info.szID; // Stores the serial number as a string
        }

        /// <summary>
        /// Swaps the two bytes of each 16-bit word in place, so 0x1234 becomes 0x3412. It covers
        /// imageLength / 2 words, which leaves an odd final byte untouched, and a null pointer
        /// throws before any access.
        /// </summary>
        private static unsafe void ReverseEndianness(IntPtr imagePtr, int imageLength)
        {
            // Convert IntPtr to a ushort pointer
            var span = (ushort*) imagePtr;

            if (span == null)
            {
                throw new ArgumentNullException();
            }

            // Iterate over the image data and swap bytes
            for (var i = 0; i < imageLength / 2; i++)
            {
                var value = span[i];
                span[i] = BinaryPrimitives.ReverseEndianness(value);
            }
        }


        /// <summary>
        /// Filled through ref by Sensor_GetDeviceInfo, so field order and types must match the
        /// native structure.
        /// </summary>
        private struct SENSOR_DEVICE_INFO
        {
            public ushort usSensorType;
            public ushort usWidth;
            public ushort usHeight;

            /// <summary>
            /// Marshaled as an inline fixed 8-character ANSI array rather than as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string szID;

            /// <summary>
            /// Never read in managed code, but it still occupies space in the marshaled layout, so
            /// removing it changes the struct size.
            /// </summary>
            int nIdentNum;
        }

        /// <summary>
        /// Starts from an all-black mask (L8 value 0) of the sensor's size, which the caller
        /// disposes. Type 1 returns it blank, types 2, 4 and 5 get two white triangles in the
        /// bottom corners, and any other type throws.
        /// </summary>
        private static Image<L8> CreateSensorMask()
        {
            const float k0 = 0;

            var sensorMask = new Image<L8>(_info.usWidth, _info.usHeight);
            PointF[] bottomLeft;
            PointF[] bottomRight;

            switch (_info.usSensorType)
            {
                case 0x1:
                    // HandyE does not need sensor mask
                    return sensorMask;
                case 0x2:
                    // For type 2, the left triangle spans (0,1748), (140,1888) and (0,1888), so
                    // its legs are 140 pixels along the left and bottom edges; the right triangle
                    // mirrors it against x = 1402.
                    bottomLeft = new PointF[3] {new PointF(k0, 1748), new PointF(140, 1888), new PointF(k0, 1888)};
                    bottomRight = new PointF[3] {new PointF(1402, 1748), new PointF(1262, 1888), new PointF(1402, 1888)};
                    break;
                case 0x4:
                    bottomLeft = new PointF[3] {new PointF(k0, 3500), new PointF(140, 3640), new PointF(k0, 3640)};
                    bottomRight = new PointF[3] {new PointF(2524, 3500), new PointF(2384, 3640), new PointF(2524, 3640)};
                    break;
                case 0x5:
                    bottomLeft = new PointF[3] {new PointF(k0, 1556), new PointF(260, 1772), new PointF(k0, 1772)};
                    bottomRight = new PointF[3] {new PointF(1296, 1556), new PointF(1080, 1772), new PointF(1296, 1772)};
                    break;
                default:
                    throw new Exception($"Unknown sensor type: {_info.usSensorType}");
            }

            // Both triangles are filled in one Mutate pass, and the same image instance is
            // returned.
            sensorMask.Mutate(x => x.FillPolygon(Color.White, bottomLeft).FillPolygon(Color.White, bottomRight));
            return sensorMask;
        }
    }
}
