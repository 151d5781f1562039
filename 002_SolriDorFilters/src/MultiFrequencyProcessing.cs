using System;

namespace SolriDor.Filters
{
    /// <summary>
    /// The apply steps the MFP filters (MFPFilter, MFP5Filter, MFP57Filter, MFP59Filter) share:
    /// a frequency split with a gain for each band, and the tone scale through the filter's own
    /// 4096-entry S or J table on 12-bit log codes. Each filter adds its own noise and mask steps.
    /// </summary>
    internal static class MultiFrequencyProcessing
    {
        /// <summary>Decades of exposure the 12-bit log codes span (16 bits).</summary>
        internal static readonly double LogDecades = Math.Log10(65536.0);

        /// <summary>The Size.W x Size.H pixels of a 16-bit image, without header or padding.</summary>
        internal static unsafe double[] Read(PFImage image)
        {
            int w = image.Size.W, h = image.Size.H, lineWords = image.NumLineDWords << 1;
            double[] plane = new double[w * h];
            fixed (byte* pPixels = image.Pixels)
            {
                ushort* p = (ushort*)(pPixels + image.HeaderLength);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        plane[y * w + x] = p[y * lineWords + x];
            }
            return plane;
        }

        /// <summary>Writes the plane back into the image, rounded and clamped to 0..65535.</summary>
        internal static unsafe void Write(PFImage image, double[] plane)
        {
            int w = image.Size.W, h = image.Size.H, lineWords = image.NumLineDWords << 1;
            fixed (byte* pPixels = image.Pixels)
            {
                ushort* p = (ushort*)(pPixels + image.HeaderLength);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        p[y * lineWords + x] = (ushort)Math.Min(Math.Max(Math.Round(plane[y * w + x]), 0), 65535);
            }
        }

        /// <summary>Box mean over (2r+1) x (2r+1), edge pixels repeated.</summary>
        private static double[] Blur(double[] src, int w, int h, int r)
        {
            double[] rows = new double[src.Length], result = new double[src.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double sum = 0;
                    for (int i = -r; i <= r; i++) sum += src[y * w + Math.Min(Math.Max(x + i, 0), w - 1)];
                    rows[y * w + x] = sum / (2 * r + 1);
                }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double sum = 0;
                    for (int j = -r; j <= r; j++) sum += rows[Math.Min(Math.Max(y + j, 0), h - 1) * w + x];
                    result[y * w + x] = sum / (2 * r + 1);
                }
            return result;
        }

        /// <summary>
        /// Splits the plane into bands, the finest first (blur radius 1, 2, 4, ...): band k is the
        /// previous level less its blur. Returns the remaining low frequencies plus each band
        /// times its gain, so gains of 1 give the plane back.
        /// </summary>
        internal static double[] Enhance(double[] plane, int w, int h, double[] gains)
        {
            double[] result = new double[plane.Length];
            double[] level = plane;
            for (int k = 0; k < gains.Length && (1 << k) < Math.Max(w, h); k++)
            {
                double[] low = Blur(level, w, h, 1 << k);
                for (int i = 0; i < plane.Length; i++) result[i] += gains[k] * (level[i] - low[i]);
                level = low;
            }
            for (int i = 0; i < plane.Length; i++) result[i] += level[i];
            return result;
        }

        /// <summary>Turns each 16-bit value into its 12-bit log code, 0..4095.</summary>
        internal static double[] ToCodes(double[] plane)
        {
            double[] codes = new double[plane.Length];
            for (int i = 0; i < plane.Length; i++)
                codes[i] = Math.Round(4095 * Math.Log10(1 + Math.Max(plane[i], 0)) / LogDecades);
            return codes;
        }

        /// <summary>
        /// Maps log codes through the tone scale: the table is built around the median code
        /// (equalize) or the middle code 2048, and each code's entry becomes the output value.
        /// Returns the table.
        /// </summary>
        internal static int[] ToneScale(double[] codes, bool equalize, Func<double, int[]> createLut)
        {
            int[] index = new int[codes.Length];
            int[] histogram = new int[4096];
            for (int i = 0; i < codes.Length; i++)
                histogram[index[i] = (int)Math.Min(Math.Max(Math.Round(codes[i]), 0), 4095)]++;
            double center = 2048;
            if (equalize)
            {
                int count = 0, c = 0;
                while ((count += histogram[c]) * 2 < codes.Length) c++;
                center = c;
            }
            int[] lut = createLut(center);
            for (int i = 0; i < codes.Length; i++) codes[i] = lut[index[i]];
            return lut;
        }
    }
}
