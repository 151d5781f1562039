/*
 * Lets callers that hold ImageSharp images use the System.Drawing helpers in BitmapUtility. Each
 * sanitize method sends its image out through ToBitmap, which encodes it as PNG and reloads it as
 * a Bitmap, then passes the call on and disposes that Bitmap when the call returns.
 * LoadTiffFromFile goes the other way: it saves the loaded Bitmap as PNG and loads that into
 * ImageSharp. The file checks pass straight through.
 */
using System.Drawing;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using Image = SixLabors.ImageSharp.Image;

namespace ImageUtility
{
    /// <summary>
    /// The ImageSharp form of BitmapUtility.BitmapHelper (006): the same methods, taking and giving
    /// ImageSharp images. The work is done once, by 006's System.Drawing code; images cross between
    /// the two as lossless PNG.
    /// </summary>
    public static class BitmapHelper
    {
        /// <summary>Index 0 is the image, index 1 its thumbnail (at most 320 x 240).</summary>
        public static byte[][] SanitizeBitmap(Image image, SanitizeSettings settings)
        {
            // The using disposes the temporary Bitmap once the helper returns or throws; the
            // result is a set of byte arrays, so nothing returned is tied to the disposed Bitmap.
            using (var bitmap = ToBitmap(image))
            {
                return BitmapUtility.BitmapHelper.SanitizeBitmap(bitmap, settings);
            }
        }

        public static byte[][] SanitizeRecoveryBitmap(Image image, bool createGrayscale, bool isJpeg)
        {
            using (var bitmap = ToBitmap(image))
            {
                // createGrayscale and isJpeg reach the helper unchanged.
                return BitmapUtility.BitmapHelper.SanitizeRecoveryBitmap(bitmap, createGrayscale, isJpeg);
            }
        }

        public static byte[] SanitizePreviewBitmap(Image image, bool createGrayscale)
        {
            using (var bitmap = ToBitmap(image))
            {
                return BitmapUtility.BitmapHelper.SanitizePreviewBitmap(bitmap, createGrayscale);
            }
        }

        public static bool IsJpegFile(byte[] image) => BitmapUtility.BitmapHelper.IsJpegFile(image);

        public static bool IsModelFile(byte[] model) => BitmapUtility.BitmapHelper.IsModelFile(model);

        public static bool IsVolumeFile(string path) => BitmapUtility.BitmapHelper.IsVolumeFile(path);

        public static bool IsTiffFile(string path) => BitmapUtility.BitmapHelper.IsTiffFile(path);

        public static Image LoadTiffFromFile(string path)
        {
            using (var bitmap = BitmapUtility.BitmapHelper.LoadTiffFromFile(path))
            using (var stream = new MemoryStream())
            {
                // PNG is the format used for the hand-over in both directions, as it is in
                // ToBitmap.
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray copies the encoded bytes, and Image.Load decodes them fully, so the
                // returned image does not rely on the stream or Bitmap disposed here.
                return Image.Load(stream.ToArray());
            }
        }

        private static Bitmap ToBitmap(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, new PngEncoder());
                // The Bitmap is built from a copy of the PNG bytes, so disposing the stream is
                // harmless, and the caller owns and must dispose the Bitmap.
                return BitmapUtility.BitmapHelper.LoadBitmapFromBytes(stream.ToArray());
            }
        }
    }
}
