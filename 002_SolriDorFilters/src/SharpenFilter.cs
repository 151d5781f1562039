/*
 * Sharpens 16-bit images by unsharp masking. Each stored row is copied into float buffers and
 * blurred along the row by convolveLine with kernels from makeGaussianKernel. Each sample is then
 * pushed away from its blurred value and clamped to 0–65535. A kernel holds one-sided taps plus
 * their running tail sums, which convolveLine uses to repeat the first and last input values for
 * taps that fall off either end. blur1Direction applies the same pair along the rows or columns of
 * the whole buffer.
 */
using System;
using System.Xml;
using SolriDor;

namespace SolriDor.Filters
{
    public class SharpenFilter : BaseFilter
    {
        public const string XmlFilterName = "Sharpen";

        /// <summary>
        /// Zero averages three blurs with sigmas 2, 4 and 6; any other value is the sigma of a
        /// single blur.
        /// </summary>
        public double radius = 3;
        /// <summary>
        /// Must stay below 1, because results are divided by 1 - weight.
        /// </summary>
        public double weight = 0.6;

        private double[] pffunction = new double[65536];
        private double[] tffunction = new double[65536];

        /// <summary>
        /// Radius passes through an int cast, so it holds a whole number.
        /// </summary>
        public SharpenFilter(XmlNodeReader reader)
        {
            radius = (int)getXmlParameter(reader, XmlFilterName, "Radius", 3m);
            weight = (double)getXmlParameter(reader, XmlFilterName, "Weight", 0.6);
        }

        public SharpenFilter(ushort radius, double weight)
        {
            this.radius = radius;
            this.weight = weight;
        }

        public void SharpenFilterInit()
        {
        }

        /// <summary>
        /// Rows are blurred independently, so there is no vertical smoothing.
        /// </summary>
        public unsafe override void ApplyFilter(PFImage image)
        {
            fixed (byte* pixels_start_byte = &image.Pixels[0])
            {
                // Slots past the row's samples repeat the last sample. Each blurred buffer has an
                // untouched twin because convolveLine must not read the array it is writing.
                var workblur8Orignal = new float[image.Size.W + 1];
                var workblur4Orignal = new float[image.Size.W + 1];
                var workblur2Orignal = new float[image.Size.W + 1];
                var workblur8 = new float[image.Size.W + 1];
                var workblur4 = new float[image.Size.W + 1];
                var workblur2 = new float[image.Size.W + 1];
                var kernel8 = makeGaussianKernel(2, 0.01, image.Size.W);
                var kernel4 = makeGaussianKernel(4, 0.01, image.Size.W);
                float[][] kernel2 = null;
                if (radius == 0)
                {
                    kernel2 = makeGaussianKernel(6, 0.01, image.Size.W);
                }
                else
                {
                    kernel2 = makeGaussianKernel(radius, 0.01, image.Size.W);
                }
                ushort* it;
                // line marks the end of the current stored row, and pixels_end marks the end after
                // Size.H rows.
                var pixels_start = (ushort*)(pixels_start_byte + image.HeaderLength * 2);
                var pixels_end = pixels_start;
                var line = pixels_start;
                __NextLine16(ref line, image.NumLineDWords);
                pixels_end = pixels_start;
                pixels_end = __MoveLine16(ref pixels_end, image.NumLineDWords, image.Size.H);
                var oneMinusW = 1.0 - weight;
                while (pixels_start < pixels_end)
                {
                    it = pixels_start;
                    var i1 = 0;
                    while (it < line)
                    {
                        workblur8Orignal[i1] = workblur8[i1] = *it;
                        workblur4Orignal[i1] = workblur4[i1] = *it;
                        workblur2Orignal[i1] = workblur2[i1] = *it;
                        it += 1;
                        i1++;
                    }
                    while (i1 < workblur8.Length)
                    {
                        workblur8Orignal[i1] = workblur8[i1] = workblur8Orignal[i1 - 1];
                        workblur4Orignal[i1] = workblur4[i1] = workblur4Orignal[i1 - 1];
                        workblur2Orignal[i1] = workblur2[i1] = workblur2Orignal[i1 - 1];
                        i1++;
                    }
                    convolveLine(workblur8Orignal, workblur8, kernel8, 0, workblur8.Length, 0, workblur8.Length, 0, 1);
                    convolveLine(workblur4Orignal, workblur4, kernel4, 0, workblur4.Length, 0, workblur4.Length, 0, 1);
                    convolveLine(workblur2Orignal, workblur2, kernel2, 0, workblur2.Length, 0, workblur2.Length, 0, 1);
                    it = pixels_start;
                    int done = 0;
                    var j1 = 0;
                    int ret8, ret4, ret2;
                    while (it < line)
                    {
                        // (x - w·b)/(1 - w) equals x + w/(1 - w)·(x - b). With weight 0.6, x =
                        // 1000 and blur 900, it gives (1000 - 540)/0.4 = 1150.
                        ret8 = (int)((*it - weight * workblur8[j1]) / oneMinusW);
                        ret4 = (int)((*it - weight * workblur4[j1]) / oneMinusW);
                        ret2 = (int)((*it - weight * workblur2[j1]) / oneMinusW);
                        if (radius == 0)
                        {
                            // The weights sum to 0.99, so a flat area at 1000 comes out at 990.
                            done = (int)(0.33*ret8 + 0.33*ret4 + 0.33*ret2);
                        }
                        else
                        {
                            done = ret2;
                        }
                        if (done > 65535) done = 65535;
                        if (done < 0) done = 0;
                        *it = (ushort)done;
                        it += 1;
                        j1++;
                    }
                    __NextLine16(ref pixels_start, image.NumLineDWords);
                    __NextLine16(ref line, image.NumLineDWords);
                }
            }
        }

        /// <summary>
        /// Copies the samples to floats, then convolves along rows or columns according to
        /// xDirection, then writes the result back to the image.
        /// </summary>
        public unsafe void blur1Direction(PFImage image, double sigma, double accuracy, bool xDirection, int extraLines)
        {
            var pixels = new float[image.Pixels.Length / 2];
            fixed (byte *start_ptr = &image.Pixels[0])
            {
                ushort* t = (ushort*)start_ptr;
                int i = 0;
                while(i < pixels.Length)
                {
                    pixels[i] = *t;
                    i++;
                    t += 1;
                }
            }
            int width = image.Size.W;
            int height = image.Size.H;

            int lineRdFrom = 0;
            int lineRdTo;
            int primaryXY;
            int primaryLimit;
            int secondaryXY;

            // Along rows, neighbouring samples are 1 apart and lines are width apart; along
            // columns the two roles swap.
            if (xDirection)
            {
                primaryLimit = width;
                primaryXY = 1;
                secondaryXY = width;
            }
            else
            {
                primaryLimit = height;
                primaryXY = width;
                secondaryXY = 1;
            }

            int endz;
            int startz = 0;

            // endz is capped at the line count, so a positive extraLines adds nothing and a
            // negative one drops the last lines.
            endz = (xDirection) ? (height + extraLines) : (width + extraLines);
            if (endz > ((xDirection) ? (height) : (width)))
                endz = (xDirection) ? (height) : (width);

            lineRdTo = (xDirection) ? (width) : (height);

            float[][] weight = makeGaussianKernel (sigma, accuracy, primaryLimit);
            int kubaK = weight [0].Length;
            float[] line = new float[primaryLimit];
            // With lineRdFrom 0 and lineRdTo equal to primaryLimit, these bounds always span the
            // whole line.
            int rdFrom = lineRdFrom - kubaK < 0 ? 0 : lineRdFrom - kubaK;
            int rdTo = lineRdTo + kubaK > primaryLimit ? primaryLimit : lineRdTo + kubaK;
            int p = startz * secondaryXY;
            int pix;

            for (int line_i = startz; line_i < endz; line_i++)
            {
                pix = p + rdFrom * primaryXY;
                for (var i = rdFrom; i < rdTo; i++)
                {
                    line [i] = pixels [pix];
                    pix += primaryXY;
                }
                // line is a separate copy, so writing results into pixels does not change the taps
                // still being read.
                convolveLine (line, pixels, weight, rdFrom, rdTo, lineRdFrom, lineRdTo, p, primaryXY);
                p += secondaryXY;
            }
            fixed (byte *start_ptr = &image.Pixels[0])
            {
                ushort* t = (ushort*)start_ptr;
                for (int i = 0; i < pixels.Length; i++)
                {
                    float v = pixels[i];
                    if (v > 65535) v = 65535;
                    if (v < 0) v = 0;
                    t[i] = (ushort)v;
                }
            }
        }

        /// <summary>
        /// The tap count is ceil(sigma·sqrt(-2·ln accuracy)) + 1: sigma 2 with accuracy 0.01 gives
        /// ceil(6.07) + 1 = 8. A maxRadius below 50 is raised to 50.
        /// </summary>
        public float[][] makeGaussianKernel(double sigma, double accuracy, int maxRadius)
        {
            int gKernelRadius = (int)Math.Ceiling(sigma * Math.Sqrt(-2.0 * Math.Log(accuracy)))+1;
            if(maxRadius < 50)
                maxRadius = 50;
            if (gKernelRadius > maxRadius)
                gKernelRadius = maxRadius;

            float[][] kernel = new float[2][];
            kernel[0] = new float[gKernelRadius];
            kernel[1] = new float[gKernelRadius];
            for (int i = 0; i < gKernelRadius; i++)
            {
                kernel[0][i] = (float)Math.Exp(-0.5 * i * i / sigma / sigma);
            }
            // For kernels longer than 3 taps that were not cut at maxRadius, the tail becomes a
            // parabola reaching 0 at the radius. The loop walks inward for the smallest
            // sqrt(k)/(radius - j) and stops once the ratio rises; entries past that point become
            // (radius - i)²·minratio².
            if (gKernelRadius < maxRadius && gKernelRadius > 3)
            {
                double minratio = Double.MaxValue;
                int j = gKernelRadius;
                while (j > gKernelRadius / 2)
                {
                    j--;
                    double ratio = Math.Sqrt(kernel[0][j]) / (gKernelRadius - j);
                    if (ratio >= minratio)
                        break;
                    minratio = ratio;
                }
                for (int i = j + 2; i < gKernelRadius; i++)
                {
                    kernel[0][i] = (float)((gKernelRadius - i) * (gKernelRadius - i) * minratio * minratio);
                }
            }
            double sum;
            // Uncut kernels are normalised by their own two-sided sum, counting the centre once
            // and every other tap twice. A kernel cut at maxRadius uses the Gaussian integral
            // sigma·sqrt(2π) instead.
            if (gKernelRadius < maxRadius)
            {
                sum = kernel[0][0];
                for (int i = 1; i < gKernelRadius; i++)
                {
                    sum += 2 * kernel[0][i];
                }
            }
            else
            {
                sum = sigma * Math.Sqrt(2.0 * Math.PI);
            }
            // part starts at 0.5 + 0.5·k0 and loses each normalised tap, so kernel[1][i] is the
            // one-sided weight of taps farther than i from the centre. For example, kernel[1][0] =
            // (1 - k0)/2.
            double part = 0.5 + 0.5 * kernel[0][0] / sum;
            for (int i = 0; i < gKernelRadius; i++)
            {
                double newValue = kernel[0][i] / sum;
                kernel[0][i] = (float)newValue;
                part -= newValue;
                kernel[1][i] = (float)(part);
            }
            return kernel;
        }

        /// <summary>
        /// Writes the symmetric convolution of input into pixels at point0 + q·pointInc, for q from
        /// writeFrom to writeTo, in three passes. Near the start, taps before index 0 take first
        /// through ff[q]; the middle uses only real taps; near the end, taps past the last index
        /// take last through ff[length - q - 1]. With N = 8, length 100 and writeTo 100, the passes
        /// cover 0–7, 8–91 and 92–99.
        /// </summary>
        public void convolveLine(float[] input, float[] pixels, float[][] kernel, int readFrom, int readTo, int writeFrom, int writeTo, int point0, int pointInc)
        {
            int length = input.Length;
            float first = input[0];
            float last = input[length - 1];

            float[] kern = kernel[0];
            float hc = kern[0];
            float[] ff = kernel[1];
            int N = kern.Length;
            // Caps the first pass at the line length when the kernel is longer than the line.
            int kubaK = (N < length ? N : length);
            int point = point0 + writeFrom * pointInc;

            int q = writeFrom;
            float sum;
            while (q < kubaK)
            {
                sum = input[q] * hc;
                sum += ff[q] * first;
                // Adds the right-edge tail as well when the line is too short for the kernel to
                // end inside it.
                if (q + N > length)
                {
                    sum += ff[length - q - 1] * last;
                }
                for (int j = 1; j < N; j++)
                {
                    float sum2 = 0;
                    if (q - j >= 0)
                        sum2 += input[q - j];
                    if (q + j < length)
                        sum2 += input[q + j];
                    sum += kern[j] * sum2;
                }
                pixels[point] = sum;
                q++;
                point += pointInc;
            }
            // Stopping at length - N keeps q + j inside input in the middle pass, which has no
            // bounds checks.
            int kubul = (length - N < writeTo ? (length - N) : writeTo);

            while (q < kubul)
            {
                float sum3 = input[q] * hc;
                for (int j = 1; j < N; j++)
                {
                    float a = input[q - j];
                    float b = input[q + j];
                    sum3 += kern[j] * (a + b);
                }
                pixels[point] = sum3;
                q++;
                point += pointInc;
            }
            while (q < writeTo)
            {
                float sum4 = input[q] * hc;
                if (q < N)
                {
                    sum4 += ff[q] * first;
                }
                if (q + N >= length)
                {
                    sum4 += ff[length - q - 1] * last;
                }
                for (int j = 1; j < N; j++)
                {
                    float sum1 = 0;
                    if (q - j >= 0)
                        sum1 += input[q - j];
                    if (q + j < length)
                        sum1 += input[q + j];
                    sum4 += kern[j] * sum1;
                }
                pixels[point] = sum4;
                q++;
                point += pointInc;
            }
        }
    }
}
