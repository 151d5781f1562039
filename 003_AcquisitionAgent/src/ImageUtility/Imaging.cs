/*
 * Each filter copies the 8 bit pixels into a row-major array of Width times Height bytes. The
 * array-based filter then changes that array in place, and Apply writes it back row by row, so the
 * filtered pixels replace those in the ImageSharp image.
 */
using System;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ImageUtility
{
    /// <summary>
    /// The ImageSharp form of BitmapUtility.Imaging (006): the same filters on 8 bit grayscale
    /// images, run by 006's pixel-array code.
    /// </summary>
    public static class Imaging
    {
        public static void Gamma(Image<L8> image, double gamma) =>
            Apply(image, p => BitmapUtility.Imaging.Gamma(p, image.Width, image.Height, gamma));

        public static void Median(Image<L8> image, int radius) =>
            Apply(image, p => BitmapUtility.Imaging.Median(p, image.Width, image.Height, radius));

        public static void UnsharpMask(Image<L8> image, int radius, int amount) =>
            Apply(image, p => BitmapUtility.Imaging.UnsharpMask(p, image.Width, image.Height, radius, amount));

        private static void Apply(Image<L8> image, Action<byte[]> filter)
        {
            // A 640 x 480 image gives 307200 bytes, and pixel (x, y) is stored at index y * Width
            // + x.
            var pixels = new byte[image.Width * image.Height];
            image.CopyPixelDataTo(pixels);
            // Only the changes the filter makes to this array reach the image, because any value
            // it returns is discarded.
            filter(pixels);
            image.ProcessPixelRows(accessor =>
            {
                for (var y = 0; y < accessor.Height; y++)
                {
                    var row = accessor.GetRowSpan(y);
                    for (var x = 0; x < row.Length; x++)
                    {
                        // x runs only over the row span, which is Width long, so y * Width + x
                        // stays inside the array.
                        row[x] = new L8(pixels[y * image.Width + x]);
                    }
                }
            });
        }
    }
}
