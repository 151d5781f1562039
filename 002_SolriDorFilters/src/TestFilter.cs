/*
 * Sharpens a 16-bit image by unsharp masking at three Gaussian scales and averaging the three
 * results, and also offers a one-direction Gaussian blur. ApplyFilter walks the image row by row:
 * it fills padded float buffers, blurs them with convolveLine using kernels from
 * makeGaussianKernel, then rebuilds each pixel from its original value and the three blurs.
 * makeGaussianKernel returns the one-sided tap weights plus a running tail sum, which convolveLine
 * uses to stand in for taps falling past either end of a line, as if the edge value were repeated.
 * blur1Direction copies the pixel buffer to floats, convolves every row or column in place and
 * writes clamped values back.
 */
using System;
using System.Xml;

namespace SolriDor.Filters
{
    public class TestFilter : BaseFilter
    {
        /// <summary>
        /// The three thresholds are used as Gaussian sigmas, in pixels, for the three blur scales
        /// in ApplyFilter.
        /// </summary>
        public double Threshold1 = 2;
        public double Threshold2 = 4;
        public double Threshold3 = 6;
        /// <summary>
        /// Fraction of the blurred signal subtracted in the unsharp mask; ApplyFilter divides by 1
        /// - Weight.
        /// </summary>
        public double Weight = 0.5;


        public const string XmlFilterName = "TestFilter";

        /// <summary>
        /// Each parameter falls back to the same default as the field initializer when the XML
        /// gives none.
        /// </summary>
        public TestFilter(XmlNodeReader reader)
        {
            Threshold1 = BaseFilter.getXmlParameter(reader, XmlFilterName, "Threshold1", 2d);
            Threshold2 = BaseFilter.getXmlParameter(reader, XmlFilterName, "Threshold2", 4d);
            Threshold3 = BaseFilter.getXmlParameter(reader, XmlFilterName, "Threshold3", 6d);
            Weight = BaseFilter.getXmlParameter(reader, XmlFilterName, "Weight", 0.5);
        }
        public TestFilter(double threshold1, double threshold2, double threshold3, double weight)
        {
            this.Threshold1 = threshold1;
            this.Threshold2 = threshold2;
            this.Threshold3 = threshold3;
            this.Weight = weight;
        }

        public override unsafe void ApplyFilter(PFImage image)
        {
            fixed (byte* pPixels = &image.Pixels[0])
            {


                float[] blurResult;
                float[] lrg0;
                float[] lrg1;
                float[] lrg2;
                float[] srg0;
                float[] srg2;
                float[][] kernelA;
                float[][] kernelB;
                float[][] kernelC;

                ushort* pLine, pLineEnd, pEnd;
                unsafe
                {


                    // One slot more than the row width; the extra slot is filled with a copy of
                    // the last pixel before convolving.
                    blurResult = new float[image.Size.W + 1];
                    lrg0 = new float[image.Size.W + 1];
                    lrg1 = new float[image.Size.W + 1];
                    lrg2 = new float[image.Size.W + 1];
                    srg0 = new float[image.Size.W + 1];
                    srg2 = new float[image.Size.W + 1];
                    // Accuracy 0.01 gives a radius of ceil(sigma*3.035)+1, e.g. 8 taps for sigma
                    // 2, limited to the image width, which makeGaussianKernel raises to at least
                    // 50.
                    kernelA = makeGaussianKernel(Threshold1, 0.01, image.Size.W);
                    kernelB = makeGaussianKernel(Threshold2, 0.01, image.Size.W);
                    kernelC = makeGaussianKernel(Threshold3, 0.01, image.Size.W);


                    // The offset is in bytes, so the header is skipped as HeaderLength 16-bit
                    // words.
                    pLine = (ushort*)(pPixels + image.HeaderLength * 2);
                    pLineEnd = pLine;
                    // pLineEnd marks the end of the current row; the inner loops run from pLine up
                    // to it.
                    pLineEnd = __NextLine16(ref pLineEnd, image.NumLineDWords);
                    pEnd = pLine;
                    // pEnd lies Size.H rows past the first pixel row and stops the outer loop.
                    pEnd = __MoveLine16(ref pEnd, image.NumLineDWords, image.Size.H);
                }
                // Divisor that rescales the unsharp result, e.g. 0.5 for the default Weight.
                double w = 1.0 - Weight;
                while (pLine < pEnd)
                {
                    ushort* pEndDW = pLine;
                    int count = 0;
                    while (pEndDW < pLineEnd)
                    {

                        // Each pixel seeds both the source and the destination buffer of all three
                        // convolutions.
                        blurResult[count] = srg0[count] = *pEndDW;
                        lrg0[count] = lrg2[count] = *pEndDW;
                        lrg1[count] = srg2[count] = *pEndDW;
                        pEndDW += 1;
                        count++;
                    }
                    // Pads the tail of every buffer by repeating the previous value; with a
                    // width+1 buffer this copies the last pixel once.
                    while (count < blurResult.Length)
                    {
                        blurResult[count] = srg0[count] = blurResult[count - 1];
                        lrg0[count] = lrg2[count] = lrg0[count - 1];
                        lrg1[count] = srg2[count] = lrg1[count - 1];
                        count++;
                    }
                    // Destinations are srg0, lrg2 and srg2; the source arrays stay unchanged for
                    // the edge terms.
                    convolveLine(blurResult, srg0, kernelA, 0, srg0.Length, 0, srg0.Length, 0, 1);
                    convolveLine(lrg0, lrg2, kernelB, 0, lrg2.Length, 0, lrg2.Length, 0, 1);
                    convolveLine(lrg1, srg2, kernelC, 0, srg2.Length, 0, srg2.Length, 0, 1);
                    pEndDW = pLine;
                    int index = 0;
                    while (pEndDW < pLineEnd)
                    {


                        // Unsharp mask (p - Weight*blur)/(1 - Weight): with Weight 0.5, p = 1000
                        // and blur = 800 gives (1000 - 400)/0.5 = 1200.
                        int res0 = (int)((*pEndDW - Weight * srg0[index]) / w);
                        int res1 = (int)((*pEndDW - Weight * lrg2[index]) / w);
                        int res2 = (int)((*pEndDW - Weight * srg2[index]) / w);
                        // Each result gets the weight 0.33, so a flat area where all three equal
                        // 1000 becomes 990.
                        int final = (int)(0.33 * res0 + 0.33 * res1 + 0.33 * res2);

                        // Clamps to the ushort range before the value is written back over the
                        // source pixel.
                        if (final > 65535)
                        {
                            final = 65535;
                        }
                        if (final < 0)
                        {
                            final = 0;
                        }
                        *pEndDW = (ushort)final;
                        pEndDW += 1;
                        index++;
                    }
                    __NextLine16(ref pLine, image.NumLineDWords);
                    __NextLine16(ref pLineEnd, image.NumLineDWords);

                }
            }
        }
        /// <summary>
        /// Blurs along rows when xDirection is true, otherwise along columns, treating the buffer
        /// as a grid with a row stride of Size.W starting at index 0.
        /// </summary>
        public unsafe void blur1Direction(PFImage image, double sigma, double accuracy, bool xDirection, int extraLines)
        {
            // Holds every 16-bit word of Pixels as a float; the blur reads and writes this copy.
            float[] pixels = new float[image.Pixels.Length / 2];


            fixed (byte* pPixels = &image.Pixels[0])
            {
                ushort* pCurBuf = (ushort*)pPixels;
                {
                    int non = 0;
                    while (non < pixels.Length)
                    {

                        pixels[non] = *pCurBuf;
                        non++;
                        pCurBuf += 1;

                    }
                }
            }
            int width = image.Size.W;
            int height = image.Size.H;
            // lineN is the length of one line being blurred; lineInc is the step between its
            // neighbouring samples.
            int lineN = (xDirection ? width : height);
            int lineInc = (xDirection ? 1 : width);
            {
                int pointInc = (xDirection ? width : 1);
                int startLine = 0;
                // extraLines can only lower the number of lines, since the total is clamped to the
                // line count.
                int endLine = (xDirection ? height : width) + extraLines;
                if (endLine > (xDirection ? height : width))
                {
                    endLine = (xDirection ? height : width);
                }
                int startPoint = 0;
                int endPoint = (xDirection ? width : height);
                // The kernel width is stored as kRadius; xFrom and xTo are then clamped to 0 and
                // lineN, so every line is read whole.
                float[][] kernel = makeGaussianKernel(sigma, accuracy, lineN);
                int kRadius = kernel[0].Length;
                int xFrom = startPoint - kRadius;
                if (xFrom < 0)
                {
                    xFrom = 0;
                }
                int xTo = endPoint + kRadius;
                if (xTo > lineN)
                {
                    xTo = lineN;
                }
                int point0 = startLine * pointInc;
                float[] input = new float[lineN];
                // Each line is gathered into a contiguous buffer, because convolveLine writes its
                // output back into pixels at the same stride.
                for (int line = startLine; line < endLine; line++)
                {
                    int pointer = point0 + xFrom * lineInc;
                    for (int x = xFrom; x < xTo; x++)
                    {
                        input[x] = pixels[pointer];
                        pointer += lineInc;
                    }
                    convolveLine(input, pixels, kernel, xFrom, xTo, startPoint, endPoint, point0, lineInc);
                    point0 += pointInc;
                }

            }

            // Writes the blurred values back, clamped to 0..65535 and truncated to ushort.
            fixed (byte* pPixels = &image.Pixels[0])
            {
                ushort* pCurBuf = (ushort*)pPixels;
                for (int non = 0; non < pixels.Length; non++)
                {
                    float v = pixels[non];
                    if (v > 65535)
                    {
                        v = 65535;
                    }
                    if (v < 0)
                    {
                        v = 0;
                    }
                    *pCurBuf = (ushort)v;
                    pCurBuf += 1;
                }
            }
        }


        /// <summary>Returns a kernel for a Gaussian blur.</summary>
        /// <param name="sigma">standard deviation.</param>
        /// <param name="accuracy">Accuracy of the calculated kernel (0.0002 or smaller). Should be 0 when actual convolution
        ///    will have less intensity resolution than 1/500, e.g. for 8-bit images.</param>
        /// <param name="maxRadius"></param>
        /// <returns>float[][] of two arrays: the one-sided kernel and the running sums used at the edges.
        ///   Length of each is (int)ceil(sigma*sqrt(-2*log(accuracy)))+1, at most maxRadius.
        ///   Values at the end are close to 0.</returns>
        public float[][] makeGaussianKernel(double sigma, double accuracy, int maxRadius)
        {
            // sqrt(-2 ln accuracy) is where the Gaussian falls to accuracy; e.g. sigma 2 with 0.01
            // gives ceil(6.07)+1 = 8 taps.
            int kRadius = (int)Math.Ceiling(sigma * Math.Sqrt(-2.0 * Math.Log(accuracy))) + 1;
            // The radius cap is never below 50, whatever length the caller passes.
            if (maxRadius < 50)
            {
                maxRadius = 50;
            }
            if (kRadius > maxRadius)
            {
                kRadius = maxRadius;
            }
            // also known as G in Forster & Meng ("pseudo G" in Nyquist)
            float[][] kernel = { new float[kRadius], new float[kRadius] };
            for (int i = 0; i < kRadius; i++)
            {
                // Unnormalized one-sided Gaussian exp(-i²/2σ²); i = 0 is the centre tap.
                kernel[0][i] = (float)Math.Exp(-0.5 * i * i / sigma / sigma);
            }
            // When the kernel was not truncated and has more than 3 taps, the tail is reshaped to
            // fall smoothly to zero at kRadius.
            if (kRadius < maxRadius && kRadius > 3)
            {
                // Fourier treatment requires more (but not much more) accuracy to avoid ringing in the Fourier spectrum
                double kern = double.MaxValue;  // later minimum of 4th root (Forster & Meng's G_4)
                int r;
                // Scans from the outer end towards the middle for the smallest sqrt(k[r])/(kRadius
                // - r), stopping when it starts to grow.
                for (r = kRadius; r-- > kRadius / 2;)
                {
                    double uk = Math.Sqrt(kernel[0][r]) / (kRadius - r);
                    if (uk >= kern)
                    {
                        break;
                    }

                    kern = uk;

                }
                // Beyond r+1 the taps become the parabola (kRadius - i)²·kern², which reaches zero
                // at kRadius.
                for (int i = r + 2; i < kRadius; i++)
                {
                    kernel[0][i] = (float)(((kRadius - i) * (kRadius - i)) * kern * kern);
                }  // Forster & Meng (14)
            }
            // now normalize so that sum is 1, and subtract needed DC
            double sum;
            // The sum counts each tap except the centre twice, because the kernel is symmetric.
            if (kRadius < maxRadius)
            {
                sum = kernel[0][0];    // sum of  kernel elements (in FM referred to as G_0)
                for (int i = 1; i < kRadius; i++)
                {
                    sum += 2 * kernel[0][i];   // count left and right side
                }
            }
            else
            { // Fourier convolution corrupts the image at the edges, so we ignore FM's condition
                // A truncated kernel is normalized by the full Gaussian integral sigma·sqrt(2π)
                // rather than its own tap sum.
                sum = sigma * Math.Sqrt(2 * Math.PI);
            }
            // Starts at the one-sided weight including half the centre tap, so after subtracting
            // tap i it equals the weight of all taps beyond offset i.
            double dc = 0.5 + 0.5 * kernel[0][0] / sum;   // DC will be 0.5 (not 1)

            for (int i = 0; i < kRadius; i++)
            {
                double kern = kernel[0][i] / sum;
                kernel[0][i] = (float)kern;
                dc -= kern;
                // kernel[1][i] is the weight of taps farther than i on one side, e.g. kernel[1][0]
                // is all of one side except the centre.
                kernel[1][i] = (float)dc;
            }
            return kernel;
        }

        /// <summary>
        /// Convolves input with the symmetric kernel and writes result x to pixels[point0 +
        /// x*pointInc]; taps outside input use the first or last value through the tail sums.
        /// </summary>
        public void convolveLine(float[] input, float[] pixels, float[][] kernel,
            int readFrom, int readTo, int writeFrom, int writeTo, int point0, int pointInc)
        {
            int length = input.Length;
            // Edge values that stand in for every sample before index 0 or after the last index.
            float first = input[0], last = input[length - 1];
            float[] kInt = kernel[0];
            float kRadius0 = kInt[0];
            float[] kDC = kernel[1];
            int kWidth = kInt.Length;
            int leftFrom = kWidth;
            if (leftFrom > length)
            {
                leftFrom = length;
            }
            int pointer = point0 + writeFrom * pointInc;

            int x;
            // Left section: taps left of index 0 contribute kDC[x]·first, the weight of all
            // offsets greater than x.
            for (x = writeFrom; x < leftFrom; x++)
            {
                float sum = input[x] * kRadius0;
                sum += kDC[x] * first;
                if (x + kWidth > length)
                {
                    // For a line shorter than the kernel, taps past the right end add the matching
                    // tail weight times the last value.
                    sum += kDC[length - x - 1] * last;
                }
                for (int i = 1; i < kWidth; i++)
                {
                    float isum = 0;
                    if (x - i >= 0)
                    {
                        isum += input[x - i];
                    }
                    if (x + i < length)
                    {
                        isum += input[x + i];
                    }
                    sum += kInt[i] * isum;
                }
                pixels[pointer] = sum;
                pointer += pointInc;
            }

            // Middle section: every tap lies inside input, so no edge terms are needed.
            int rightFrom = length - kWidth;
            if (rightFrom > writeTo)
            {
                rightFrom = writeTo;
            }

            for (; x < rightFrom; x++)
            {
                float sum = input[x] * kRadius0;
                for (int i = 1; i < kWidth; i++)
                {    // I is convolution length in x - direction
                    // Symmetric taps at ±i share the weight kInt[i].
                    sum += kInt[i] * (input[x - i] + input[x + i]);
                }
                pixels[pointer] = sum;
                pointer += pointInc;
            }

            // Right section up to writeTo: edge terms are added for whichever side the kernel
            // overhangs.
            for (; x < writeTo; x++)
            {
                float sum = input[x] * kRadius0;
                if (x < kWidth)
                {
                    sum += kDC[x] * first;
                }
                if (x + kWidth >= length)
                {
                    sum += kDC[length - x - 1] * last;
                }
                for (int i = 1; i < kWidth; i++)
                {
                    float isum = 0;
                    if (x - i >= 0)
                    {
                        isum += input[x - i];
                    }
                    if (x + i < length)
                    {
                        isum += input[x + i];
                    }
                    sum += kInt[i] * isum;
                }
                pixels[pointer] = sum;
                pointer += pointInc;
            }
        }
    }
}
