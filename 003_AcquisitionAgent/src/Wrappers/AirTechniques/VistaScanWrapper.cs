/*
 * Helpers over the native VistaScan API that turn error codes into exceptions, read scanner
 * status, shut the scanner down and load a scanned image from disk into an 8-bit ImageSharp image.
 * GetScannerImage needs the ImageInfo from GetImageInformation for the same file to size its
 * buffer, and it deletes the scanner's file once read.
 */
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Acquisition_Agent.Wrappers.AirTechniques
{
    public static class VistaScanWrapper
    {
        /// <summary>
        /// Any nonzero code throws, with the function name and the code in the message.
        /// </summary>
        public static void CheckVistaScanError(int errorCode, string vistaFunction)
        {
            if (errorCode != 0)
            {
                throw new Exception($"A an error occurred in VistaScan: {vistaFunction} Code: {errorCode}");
            }
        }

        public static VistaScan.VistaStatus GetVistaStatus()
        {
            var vistaStatus = VistaScan.Get_Status();
            // Masking with int.MinValue keeps only the sign bit, so a negative status throws with
            // code int.MinValue and any non-negative status passes through as flags.
            CheckVistaScanError(vistaStatus & int.MinValue, "Get_Status");
            return (VistaScan.VistaStatus)(uint)vistaStatus;
        }

        public static void StopScanAndClose()
        {
            CheckVistaScanError(VistaScan.Deaktivate_Scanner(), "Deaktivate_Scanner");
            // Polls every 100 ms, with no time limit, until the Transport flag clears, and only
            // then closes the scanner.
            while ((GetVistaStatus() & VistaScan.VistaStatus.Transport) != 0x00)
            {
                Thread.Sleep(100);
            }

            CheckVistaScanError(VistaScan.Close_Scanner(), "Close_Scanner");
        }

        public static string GetScannerImageFilename()
        {
            var imageName = new StringBuilder(256);
            var ret = VistaScan.Get_ImageName(imageName);

            // A positive return is taken as success. Zero also passes the check without throwing,
            // and only a negative value throws.
            if (ret <= 0)
            {
                CheckVistaScanError(ret, "Get_ImageName");
            }

            return imageName.ToString();
        }

        public static VistaScan.ImageInfo GetImageInformation(string filename)
        {
            var pImageInfo = new VistaScan.ImageInfo();
            CheckVistaScanError(VistaScan.Get_ImageInfo(ref pImageInfo, filename), "Get_ImageInfo");
            return pImageInfo;
        }

        public static Image GetScannerImage(string filename, VistaScan.ImageInfo imageInfo)
        {
            var pBuffer = IntPtr.Zero;
            byte[] buffer;

            try
            {
                // Two bytes per pixel: a 1000 x 800 image needs 1,600,000 bytes.
                pBuffer = Marshal.AllocHGlobal(imageInfo.Pixel_X * imageInfo.Pixel_Y * 2);
                CheckVistaScanError(VistaScan.Read_DiskImage(pBuffer, filename), "Read_DiskImage");
                // The scanner's file is deleted right after reading, so the same filename cannot
                // be read a second time.
                CheckVistaScanError(VistaScan.Delete_Image(filename), "Delete_Image");

                using (Image<L8> auto = new Image<L8>(imageInfo.Pixel_X, imageInfo.Pixel_Y))
                {
                    AutoExposure.Apply(pBuffer, auto, imageInfo.Pixel_X, imageInfo.Pixel_Y, false);
                }

                CheckVistaScanError(VistaScan.Invert_Image(pBuffer, imageInfo.Pixel_X, imageInfo.Pixel_Y), "Invert_Image");

                buffer = new byte[imageInfo.Pixel_X * imageInfo.Pixel_Y * 2];

                Marshal.Copy(pBuffer, buffer, 0, buffer.Length);
            }
            finally
            {
                if (pBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pBuffer);
                }
            }

            // Keeps the second byte of each two-byte pixel, the high-order byte on a little-endian
            // machine, giving one byte per pixel; pixel i comes from buffer[2i+1].
            var reducedBuffer = new byte[imageInfo.Pixel_X * imageInfo.Pixel_Y];
            for (var i = 0; i < reducedBuffer.Length; i++)
            {
                reducedBuffer[i] = buffer[i * 2 + 1];
            }

            var image = Image.LoadPixelData<L8>(reducedBuffer, imageInfo.Pixel_X, imageInfo.Pixel_Y);

            // A 180-degree rotation combined with a horizontal flip amounts to a vertical flip.
            image.Mutate(x => x.RotateFlip(RotateMode.Rotate180, FlipMode.Horizontal));

            // The setting is in hundredths: a value of 120 gives a gamma of 1.2.
            var gammaAdjustment = (double)AgentSettings.ScanXGamma / 100;
            Imaging.Gamma(image, gammaAdjustment);
            
            return image;
        }
    }
}
