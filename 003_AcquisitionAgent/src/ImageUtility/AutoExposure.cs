using System;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ImageUtility
{
    /// <summary>
    /// Stretches a raw 16 bit sensor image in place to the full 16 bit range. The levels are taken
    /// from the pixels the mask leaves black; white mask pixels (the sensor's cut corners) are not
    /// counted. The result is written little-endian, whatever the order it was read in.
    /// </summary>
    public static class AutoExposure
    {
        /// <summary>Share of the counted pixels clipped at each end, so a few hot or dead pixels do not set the range.</summary>
        private const double ClipFraction = 0.001;

        public static void Apply(IntPtr data, Image<L8> mask, int width, int height, bool bigEndian)
        {
            var count = width * height;
            var bytes = new byte[count * 2];
            Marshal.Copy(data, bytes, 0, bytes.Length);

            var maskPixels = new byte[mask.Width * mask.Height];
            mask.CopyPixelDataTo(maskPixels);

            var values = new ushort[count];
            var histogram = new int[65536];
            var counted = 0;
            for (var i = 0; i < count; i++)
            {
                values[i] = bigEndian
                    ? (ushort)((bytes[i * 2] << 8) | bytes[i * 2 + 1])
                    : (ushort)(bytes[i * 2] | (bytes[i * 2 + 1] << 8));

                if (i >= maskPixels.Length || maskPixels[i] == 0)
                {
                    histogram[values[i]]++;
                    counted++;
                }
            }

            var clip = (int)(counted * ClipFraction);
            int low = 0, high = 65535;
            for (int seen = 0; low < 65535 && (seen += histogram[low]) <= clip; low++) { }
            for (int seen = 0; high > 0 && (seen += histogram[high]) <= clip; high--) { }

            for (var i = 0; i < count; i++)
            {
                var value = high > low
                    ? Math.Max(0, Math.Min(65535, (int)((values[i] - low) * 65535L / (high - low))))
                    : values[i];
                bytes[i * 2] = (byte)value;
                bytes[i * 2 + 1] = (byte)(value >> 8);
            }

            Marshal.Copy(bytes, 0, data, bytes.Length);
        }
    }
}
