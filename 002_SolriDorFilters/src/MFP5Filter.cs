/*
 * Enhances a 16-bit image in ApplyFilter. The steps are an optional median pass, per-band gains on
 * log codes from MultiFrequencyProcessing, a blend with the edge-following GradFilter, and an S-
 * or J-shaped tone table. After that, an optional mask of the brightest raw pixels is painted with
 * the table's top value. Settings come from an XML node or a constructor, are held in fields, and
 * are read at each ApplyFilter call. The mask path chains mask, dilate and applyMask, and all
 * three mark with 255. The other helpers (offsetDifference, BLF5, bfilter with createLUT, mean)
 * are separate pixel operations that walk the buffer through pinned ushort pointers.
 */
namespace SolriDor.Filters
{
    using SolriDor.Common;
    using System;
    using System.Runtime.CompilerServices;
    using System.Xml;
using System.Linq;

    public class MFP5Filter : BaseFilter
    {
        /// <summary>
        /// Percent of 65535 that the tone table gives at its centre code. It must stay below 100
        /// for both curves, and above 0 for the S curve. At 50 the centre is not shifted.
        /// </summary>
        public double Brightness = 50.0;
        /// <summary>
        /// Steepness of the tone curve. createSLUT divides by it when computing the shift, so 0
        /// there gives a centre that is not finite.
        /// </summary>
        public double Contrast = 7.0;
        public const string XmlFilterName = "MFP5Filter";
        public int Mode;
        public int Median;
        private int AutoRotate;
        public double hp_smooth = 10.0;
        public double bp_smooth = 5.0;
        public int Equalization = 1;
        /// <summary>
        /// The seven band gains, passed to Enhance in order 0 to 6.
        /// </summary>
        public double hpfgain0 = 3.0;
        public double hpfgain1 = 3.0;
        public double hpfgain2 = 2.5;
        public double hpfgain3 = 2.0;
        public double hpfgain4 = 1.6;
        public double hpfgain5 = 1.0;
        public double hpfgain6 = 1.0;
        /// <summary>
        /// Share of the GradFilter result in the blend: 1 keeps only the smoothed codes and 0 keeps
        /// only the enhanced ones. The XML constructor does not read it, so it keeps 0.85 there.
        /// </summary>
        public double DNblend = 0.85;
        /// <summary>
        /// Used as CutOff in GradFilter. With 30, a slope magnitude of about 33.3 gives a ratio of
        /// 1 and a weight of 0.25. Neither constructor changes it.
        /// </summary>
        public double GradFilterCut = 30.0;
        public int NC0 = 3;
        public int NC1 = 6;
        /// <summary>
        /// A nonzero value turns on the bright-area mask in ApplyFilter. The XML constructor passes
        /// 0 for it, not this initializer.
        /// </summary>
        public int ApplyMask = 1;
        private bool LINEAR_LFS = true;
        /// <summary>
        /// Number of dilate passes applied to the bright-area mask. Each pass grows the mask by one
        /// pixel in every direction.
        /// </summary>
        private int TRANSITION = 3;
        /// <summary>
        /// For HFG1 to HFG4 the last argument passed is 2.5, 2.0, 1.0 and 1.0 rather than the field
        /// initializers. For Mode, Median, ApplyMask and AutoRotate it is 0. DNblend and
        /// GradFilterCut are not read here.
        /// </summary>
        public MFP5Filter(XmlNodeReader reader)
        {
            this.Mode = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "Mode", 0.0M);
            this.Equalization = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "EQ", 1.0M);
            this.Median = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "Median", 0.0M);
            this.Brightness = BaseFilter.getXmlParameter(reader, "MFP5Filter", "Brightness", this.Brightness);
            this.Contrast = BaseFilter.getXmlParameter(reader, "MFP5Filter", "Contrast", this.Contrast);
            this.hpfgain0 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG0", this.hpfgain0);
            this.hpfgain1 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG1", 2.5);
            this.hpfgain2 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG2", 2.0);
            this.hpfgain3 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG3", 1.0);
            this.hpfgain4 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG4", 1.0);
            this.hpfgain5 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG5", this.hpfgain5);
            this.hpfgain6 = BaseFilter.getXmlParameter(reader, "MFP5Filter", "HFG6", this.hpfgain6);
            this.NC0 = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "NC0", (decimal)this.NC0);
            this.NC1 = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "NC1", (decimal)this.NC1);
            this.ApplyMask = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "ApplyMask", 0.0M);
            this.AutoRotate = (int) BaseFilter.getXmlParameter(reader, "MFP5Filter", "AutoRotate", 0.0M);
        }

        /// <summary>
        /// Sets every tone and band setting directly. GradFilterCut and AutoRotate keep their
        /// initializers, and hp_smooth and bp_smooth are reset to the values they already start
        /// with.
        /// </summary>
        public MFP5Filter(int Mode, int Equalization, int Median, double Brightness, double Contrast, double hfgain0, double hfgain1, double hfgain2, double hfgain3, double hfgain4, double hfgain5, double hfgain6, double dnblend, int nc0, int nc1, int applymask)
        {
            this.Brightness = Brightness;
            this.Contrast = Contrast;
            this.Mode = Mode;
            this.Equalization = Equalization;
            this.Median = Median;
            this.hpfgain0 = hfgain0;
            this.hpfgain1 = hfgain1;
            this.hpfgain2 = hfgain2;
            this.hpfgain3 = hfgain3;
            this.hpfgain4 = hfgain4;
            this.hpfgain5 = hfgain5;
            this.hpfgain6 = hfgain6;
            this.DNblend = dnblend;
            this.NC0 = nc0;
            this.NC1 = nc1;
            this.ApplyMask = applymask;
            this.hp_smooth = 10.0;
            this.bp_smooth = 5.0;
        }

        /// <summary>
        /// Builds a 4096-entry table that falls from 65535 to 0 along a logistic curve centred near
        /// center. centeroffset receives the final centre.
        /// </summary>
        /// <summary>
        /// Median (when set), then on 12-bit log codes: the seven bands scaled by HFG0..HFG6, GradFilter smoothing blended by DNblend, and the S (Mode 0) or J tone scale of Contrast and Brightness, centred on the median code when EQ is set. With ApplyMask, the direct-exposure area (raw values from 90% of the maximum, grown TRANSITION times) takes the tone of the brightest code.
        /// </summary>
        public override void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            // Runs before raw is read, so the mask threshold, the mask itself and the enhancement
            // all see the median-filtered pixels.
            if (Median > 0) new MedianFilter(1).ApplyFilter(image);
            int w = image.Size.W, h = image.Size.H;
            double[] raw = MultiFrequencyProcessing.Read(image);
            // The mask is built from image before the first Write overwrites it. Its threshold is
            // 90% of the largest raw value, truncated to int: 40000 gives 36000. raw.Max() is
            // evaluated only when ApplyMask is nonzero, and it throws InvalidOperationException on
            // an empty array.
            PFImage skin = ApplyMask != 0 ? mask(image, (int)(0.9 * raw.Max()), TRANSITION) : null;
            double[] codes = MultiFrequencyProcessing.Enhance(MultiFrequencyProcessing.ToCodes(raw), w, h, new[] { hpfgain0, hpfgain1, hpfgain2, hpfgain3, hpfgain4, hpfgain5, hpfgain6 });
            // Edge-following smoothing (GradFilter) blended in by DNblend.
            MultiFrequencyProcessing.Write(image, codes);
            // GradFilter reads the image, which now holds the enhanced codes, and returns a new
            // PFImage. The image itself keeps the enhanced codes until the final Write.
            double[] smooth = MultiFrequencyProcessing.Read(GradFilter(image, GradFilterCut));
            // With DNblend at 0.85, a smoothed 1000 and an enhanced 2000 give 0.85*1000 +
            // 0.15*2000 = 1150.
            for (int i = 0; i < codes.Length; i++) codes[i] = DNblend * smooth[i] + (1 - DNblend) * codes[i];
            double centeroffset = 0;
            // Mode 0 selects the S curve and any other value the J curve. ToneScale supplies the
            // centre to the lambda, and centeroffset receives the shifted centre from whichever
            // builder ran last.
            int[] lut = MultiFrequencyProcessing.ToneScale(codes, Equalization != 0, center => Mode == 0
                ? createSLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / 1.0, Contrast, center, Brightness)
                : createJLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / 1.0, Contrast, center, Brightness));
            MultiFrequencyProcessing.Write(image, codes);
            // lut[4095] is the table value for the top code. It is clamped to 0..65535 before the
            // cast so the ushort cannot wrap. Painting after the last Write keeps the masked area
            // from being overwritten.
            if (skin != null) applyMask(image, skin, (ushort)Math.Min(Math.Max(lut[4095], 0), 65535));
        }

        /// <summary>
        /// For any nonzero contrast, the table gives 65535*brightness/100 at code center, because
        /// the shift makes the exponent there equal ln(100/brightness - 1). For example, brightness
        /// 75 gives 49151, and 50 gives 32767 with no shift. A positive contrast makes the values
        /// fall as the code rises.
        /// </summary>
        public int[] createSLUT(ref double centeroffset, double logDecades, double contrast, double center, double brightness)
        {
            int[] lut = new int[0x1000];
            double exponent = 0.0;
            double delta = 0.0;
            double shift = 0.0;
            double range = 0.0;
            double offset = 0.0;
            double scale = 0.0;
            double[] parameters = new double[] { 0.0, 65535.0, 0.0, -4.0, 2048.0 };
            parameters[1] = 65535.0;
            parameters[2] = 0.0;
            parameters[3] = contrast;
            parameters[4] = center;
            scale = 4096.0 / logDecades;
            // Here scale is 4096/logDecades. With logDecades 4 (scale 1024), contrast 7 and
            // brightness 75: ln(1/0.75 - 1) is -1.0986, so the shift is -(768/7)*(-1.0986), about
            // +120.5 codes.
            shift = (-scale * 3.0 / 4.0) / parameters[3] * Math.Log((1.0 / (brightness / 100.0)) - 1.0);
            offset = center + shift;
            range = parameters[2] - parameters[1];
            for (int i = 0; i < 0x1000; i++)
            {
                delta = i - offset;
                exponent = (1.3333333333333333 * parameters[3]) * delta / scale;
                // Beyond ±86 the logistic term has no effect at integer precision, so the end
                // value is written directly. The result is the same value the formula would have
                // given.
                if (exponent < -86.0)
                {
                    lut[i] = (int)parameters[1];
                }
                else if (exponent > 86.0)
                {
                    lut[i] = (int)parameters[2];
                }
                else
                {
                    lut[i] = (int)(parameters[1] + (range / (1.0 + Math.Exp(-exponent))));
                }
            }
            // Reports the shifted centre, which is the code where the table crosses 32767.
            centeroffset = offset;
            return lut;
        }

        /// <summary>
        /// Builds a 4096-entry table that is logistic below the shifted centre and a straight line
        /// above it. The line reaches 0 after 1/(2*slope) codes and stays at 0 beyond. The two
        /// pieces meet at 32767 with the same slope, -65535*slope. Unlike createSLUT, scale here is
        /// 4096*logDecades/4. For example, logDecades 1 and contrast 3 give scale 1024 and slope
        /// 1/1024, and the line then runs for 512 codes.
        /// </summary>
        private int[] createJLUT(ref double centeroffset, double logDecades, double contrast, double center, double brightness)
        {
            int[] lut = new int[0x1000];
            double exponent = 0.0;
            double delta = 0.0;
            double shift = 0.0;
            double range = 0.0;
            double offset = 0.0;
            double scale = 0.0;
            double[] parameters = new double[] { 0.0, 65535.0, 0.0, -4.0, 2048.0 };
            parameters[1] = 65535.0;
            parameters[2] = 0.0;
            parameters[3] = contrast;
            parameters[4] = center;
            scale = (4096.0 * logDecades) / 4.0;
            range = parameters[2] - parameters[1];
            int index = 0;
            double slope = (1.0 / scale) * (parameters[3] / 3.0);
            double ramp = slope * range;
            double steepness = 4.0 * slope;
            // Both branches place 65535*brightness/100 at code center. Above 50 this comes through
            // the logistic part (the shift is positive); at 50 or below it comes through the line.
            // For example, 25 puts the centre 0.25/slope codes past offset, where the line gives
            // 16383. A brightness of 100 makes the logarithm infinite.
            if (brightness > 50.0)
            {
                shift = (-1.0 / steepness) * Math.Log((1.0 / (brightness / 100.0)) - 1.0);
            }
            else
            {
                shift = -(0.5 - (brightness / 100.0)) / slope;
            }
            offset = center + shift;
            while (index < 0x1000)
            {
                delta = index - offset;
                exponent = steepness * delta;
                if (exponent < -86.0)
                {
                    lut[index] = (int)parameters[1];
                }
                else if (exponent < 0.0)
                {
                    lut[index] = (int)(parameters[1] + (range / (1.0 + Math.Exp(-exponent))));
                }
                else if ((exponent >= 0.0) && (delta < (range / (2.0 * ramp))))
                {
                    lut[index] = (int)(-range / 2.0 + (ramp * delta));
                }
                else
                {
                    lut[index] = (int)parameters[2];
                }
                index++;
            }
            centeroffset = offset;
            return lut;
        }

        /// <summary>
        /// Returns first + 4096 - second for each pixel over the common size, in a new image made
        /// from ip1 after ip1 itself is trimmed in place. For example, 1000 and 3000 give 2096,
        /// while 100 and 5000 give -804, which is clamped to 0. Only negative results are clamped;
        /// the cast keeps the low 16 bits of larger sums.
        /// </summary>
        public unsafe PFImage offsetDifference(PFImage ip1, PFImage ip2)
        {
            ushort width = Math.Min(ip2.Size.W, ip1.Size.W);
            ushort height = Math.Min(ip2.Size.H, ip1.Size.H);
            if (ip1.Size.H > height)
            {
                ip1.Trimm(0, 0, height, ip1.Size.W);
            }
            if (ip1.Size.W > width)
            {
                ip1.Trimm(0, 0, ip1.Size.H, width);
            }
            PFImage image = new PFImage(ip1);
            fixed (byte* firstBytes = ip1.Pixels)
            {
                fixed (byte* secondBytes = ip2.Pixels)
                {
                    fixed (byte* resultBytes = image.Pixels)
                    {
                        // Both source pointers start HeaderLength bytes in, and the result image's
                        // header length is used for ip2 as well.
                        ushort* first = (ushort*) (firstBytes + image.HeaderLength);
                        ushort* second = (ushort*) (secondBytes + image.HeaderLength);
                        // Strides count ushorts, since each double word holds two 16-bit pixels.
                        int targetStride = image.NumLineDWords * 2;
                        int secondStride = ip2.NumLineDWords * 2;
                        byte* start = resultBytes + image.HeaderLength;
                        ushort* target = (ushort*) start;
                        ushort* end = (ushort*) start;
                        // end is derived from start by __MoveLine16, using the row length in
                        // double words and the image height, and the loop stops there.
                        end = BaseFilter.__MoveLine16(ref end, image.NumLineDWords, (int) image.Size.H);
                        while (target < end)
                        {
                            int difference = (*first + 0x1000) - second[0];
                            if (difference < 0)
                            {
                                difference = 0;
                            }
                            target[0] = (ushort) difference;
                            target++;
                            first++;
                            second++;
                            // At each row end of the result, second skips the extra row length of
                            // ip2 so both pointers stay on the same row. first is not adjusted, so
                            // it advances at the result's row length.
                            if (((target - ((ushort*) start)) % targetStride) == 0)
                            {
                                second += secondStride - targetStride;
                            }
                        }
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Edge-preserving 5x5 smoothing done in place. Each pixel becomes the weighted mean of its
        /// window, with a neighbour weighted by exp(-d*d/(sigma*sigma)) for its difference d from
        /// the centre. For example, with sigma 100, d of 0 weighs 1, 100 weighs about 0.37 and 200
        /// about 0.018. Rows are taken as Size.W values from the start of Pixels, and the two-pixel
        /// border is left as it is.
        /// </summary>
        private unsafe void BLF5(PFImage image, double sigma)
        {
            double[] weights = new double[0x2000];
            int width = image.Size.W;
            int height = image.Size.H;
            // Reads come from this copy, so pixels already smoothed never feed into later ones,
            // and the loop order does not change the result.
            byte[] destinationArray = new byte[image.Pixels.Length];
            Array.Copy(image.Pixels, destinationArray, destinationArray.Length);
            fixed (byte* copyBytes = destinationArray)
            {
                fixed (byte* imageBytes = image.Pixels)
                {
                    ushort* source = (ushort*) copyBytes;
                    ushort* target = (ushort*) imageBytes;
                    for (int i = 0; i < 0x2000; i++)
                    {
                        double exponent = -((double) i) * i;
                        weights[i] = Math.Exp((double) (exponent / sigma) / sigma);
                    }
                    for (int x = 2; x < (width - 2); x++)
                    {
                        for (int y = 2; y < (height - 2); y++)
                        {
                            double weightSum = 0.0;
                            double valueSum = 0.0;
                            int row = y * width;
                            for (int nx = x - 2; nx < (x + 3); nx++)
                            {
                                for (int ny = y - 2; ny < (y + 3); ny++)
                                {
                                    int neighbourRow = ny * width;
                                    // A difference of 8192 or more indexes past weights and throws
                                    // IndexOutOfRangeException. For nonzero sigma the centre
                                    // weighs 1, so weightSum is at least 1.
                                    double weight = weights[Math.Abs((int) (source[neighbourRow + nx] - source[row + x]))];
                                    valueSum += weight * source[neighbourRow + nx];
                                    weightSum += weight;
                                }
                            }
                            target[row + x] = (ushort) (valueSum / weightSum);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like BLF5 but with the 0/1 table from createLUT. Each pixel becomes the plain mean
        /// of the 5x5 neighbours whose difference from it is below (int)sigma, written into a new
        /// image. For example, with sigma 50 and a centre of 1000, a neighbour of 1020 is averaged
        /// in and one of 1100 is not.
        /// </summary>
        public unsafe PFImage bfilter(PFImage bin, double sigma)
        {
            double[] lut;
            int neighbour;
            int stride = bin.NumLineDWords * 2;
            int height = bin.Size.H;
            PFImage image = new PFImage(bin);
            fixed (byte* sourceBytes = bin.Pixels)
            {
                fixed (byte* targetBytes = image.Pixels)
                {
                    ushort* source = (ushort*) sourceBytes;
                    ushort* target = (ushort*) targetBytes;
                    lut = this.createLUT(sigma);
                    // x runs over the padded row length, so padding values inside a window are
                    // averaged in like pixels.
                    for (int x = 2; x < (stride - 2); x++)
                    {
                        for (int y = 2; y < (height - 2); y++)
                        {
                            double weightSum = 0.0;
                            double valueSum = 0.0;
                            int center = (y * stride) + x;
                            for (int nx = x - 2; nx < (x + 3); nx++)
                            {
                                for (int ny = y - 2; ny < (y + 3); ny++)
                                {
                                    neighbour = (ny * stride) + nx;
                                    // Pixels of 8192 and above are skipped, so indexing the table stays
                                    // in bounds. The centre pixel always has weight 1 when it is
                                    // kept, so weightSum is never 0 for it.
                                    if ((source[center] < lut.Length) && (source[neighbour] < lut.Length))
                                    {
                                        double weight = lut[Math.Abs((int) (source[neighbour] - source[center]))];
                                        valueSum += weight * source[neighbour];
                                        weightSum += weight;
                                    }
                                }
                            }
                            // weightSum is 0 when the centre is 8192 or more, or when sigma is
                            // below 1 so that even a difference of 0 has weight 0. In both cases
                            // the pixel is copied unchanged.
                            target[center] = (weightSum > 0.0) ? (ushort) (valueSum / weightSum) : source[center];
                        }
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// The (int) cast truncates, so sigma 2.7 marks only differences 0 and 1. Both loops stay
        /// inside the 8192 entries only for sigma above -1 and below 8193. Any sigma below 1 leaves
        /// every entry 0.
        /// </summary>
        public double[] createLUT(double sigma)
        {
            int limit = (int) sigma;
            double[] lut = new double[0x2000];
            for (int i = 0; i < limit; i++)
            {
                lut[i] = 1.0;
            }
            for (int j = limit; j < lut.Length; j++)
            {
                lut[j] = 0.0;
            }
            return lut;
        }

        /// <summary>
        /// Takes a 3x3 box mean into a new image over the padded row grid and skips the grid's
        /// outer ring, which is not written here. The division by 9.0 is truncated, so a window sum
        /// of 100 gives 11.
        /// </summary>
        public unsafe PFImage mean(PFImage imgin)
        {
            PFImage image = new PFImage(imgin);
            fixed (byte* sourceBytes = imgin.Pixels)
            {
                fixed (byte* targetBytes = image.Pixels)
                {
                    ushort* source = (ushort*) sourceBytes;
                    ushort* target = (ushort*) targetBytes;
                    int stride = imgin.NumLineDWords * 2;
                    int height = imgin.Size.H;
                    int y = 1;
                    while (y < (height - 1))
                    {
                        int x = 1;
                        while (x < (stride - 1))
                        {
                            int row = y * stride;
                            int above = row - stride;
                            int below = row + stride;
                            target[row + x] = (ushort) ((source[above + x - 1] + source[above + x] + source[above + x + 1] + source[row + x - 1] + source[row + x] + source[row + x + 1] + source[below + x - 1] + source[below + x] + source[below + x + 1]) / 9.0);
                            x++;
                        }
                        y++;
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Smooths each pixel at least three in from the edges, with x up to Size.W - 5 and y up to
        /// height - 5. It mixes a 3x3 mean with a 7-pixel mean taken along the line across the
        /// local gradient, that is, along an edge. The mix weight is 1/(1 + r + r^2 + r^3), with r
        /// = 0.81*(slopeX^2 + slopeY^2)/CutOff^2. Flat areas therefore get the box mean and steep
        /// ones the line mean, written into a new image.
        /// </summary>
        public unsafe PFImage GradFilter(PFImage ipin, double CutOff)
        {
            double ratio = 0.0;
            double weight = 0.0;
            double gradX = 0.0;
            double gradY = 0.0;
            double slopeX = 0.0;
            double slopeY = 0.0;
            double direction = 0.0;
            double average = 0.0;
            double cutOffSquared = 0.0;
            cutOffSquared = CutOff * CutOff;
            // Row step in pixels, including the padding to whole double words.
            int width = ipin.NumLineDWords * 2;
            int height = ipin.Size.H;
            PFImage image = new PFImage(ipin);
            fixed (byte* sourceBytes = ipin.Pixels)
            {
                fixed (byte* targetBytes = image.Pixels)
                {
                    ushort* src = (ushort*) sourceBytes;
                    ushort* dst = (ushort*) targetBytes;
                    for (int x = 3; x < (ipin.Size.W - 4); x++)
                    {
                        for (int y = 3; y < (height - 4); y++)
                        {
                            int center = (y * width) + x;
                            // Starting gradX at 0.001 keeps it away from zero, because the pixel
                            // sums are whole numbers. So computing direction never divides by
                            // zero.
                            gradX = 0.001;
                            gradY = 0.0;
                            for (int nx = x - 3; nx < (x + 4); nx++)
                            {
                                for (int ny = y - 3; ny < (y + 4); ny++)
                                {
                                    int neighbour = (ny * width) + nx;
                                    gradX += (nx - x) * src[neighbour];
                                    gradY += (ny - y) * src[neighbour];
                                }
                            }
                            slopeX = gradX / 84.0;
                            slopeY = gradY / 84.0;
                            ratio = 0.81 * ((slopeX * slopeX) + (slopeY * slopeY));
                            ratio = ratio / cutOffSquared;
                            // For example, r = 0 gives weight 1 and r = 1 gives weight 1/4.
                            weight = 1.0 / (1.0 + (ratio * (1.0 + (ratio * (1.0 + ratio)))));
                            direction = slopeY / slopeX;
                            // average is the plain 3x3 mean, and it is used alone when weight is
                            // 1.
                            average = src[center - width - 1] + src[center - width] + src[center - width + 1] + src[center - 1] + src[center] + src[center + 1] + src[center + width - 1] + src[center + width] + src[center + width + 1];
                            average = average / 9.0;
                            // direction is the gradient's y over x. The thresholds 1/7, 3/7, 5/7,
                            // 7/5, 7/3 and 7 split it into seven bins, each averaging seven pixels
                            // on the nearest line across the gradient. For example, slopeX 10 and
                            // slopeY -5 give -0.5, which falls in the bin between -5/7 and -3/7.
                            // That bin uses (x-2,y-3), (x-1,y-2), (x-1,y-1), (x,y), (x+1,y+1),
                            // (x+1,y+2) and (x+2,y+3).
                            if (direction < 0.0)
                            {
                                if (direction > -0.14285714285714285)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x] + src[((y - 2) * width) + x] + src[((y - 1) * width) + x] + src[(y * width) + x] + src[((y + 1) * width) + x] + src[((y + 2) * width) + x] + src[((y + 3) * width) + x]) / 7.0)));
                                }
                                else if (direction > -0.42857142857142855)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x - 1] + src[((y - 2) * width) + x - 1] + src[((y - 1) * width) + x] + src[(y * width) + x] + src[((y + 1) * width) + x] + src[((y + 2) * width) + x + 1] + src[((y + 3) * width) + x + 1]) / 7.0)));
                                }
                                else if (direction > -0.7142857142857143)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x - 2] + src[((y - 2) * width) + x - 1] + src[((y - 1) * width) + x - 1] + src[(y * width) + x] + src[((y + 1) * width) + x + 1] + src[((y + 2) * width) + x + 1] + src[((y + 3) * width) + x + 2]) / 7.0)));
                                }
                                else if (direction > -1.4)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x - 3] + src[((y - 2) * width) + x - 2] + src[((y - 1) * width) + x - 1] + src[(y * width) + x] + src[((y + 1) * width) + x + 1] + src[((y + 2) * width) + x + 2] + src[((y + 3) * width) + x + 3]) / 7.0)));
                                }
                                else if (direction > -2.3333333333333335)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 2) * width) + x - 3] + src[((y - 1) * width) + x - 2] + src[((y - 1) * width) + x - 1] + src[(y * width) + x] + src[((y + 1) * width) + x + 1] + src[((y + 1) * width) + x + 2] + src[((y + 2) * width) + x + 3]) / 7.0)));
                                }
                                else if (direction > -7.0)
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 1) * width) + x - 3] + src[((y - 1) * width) + x - 2] + src[(y * width) + x - 1] + src[(y * width) + x] + src[(y * width) + x + 1] + src[((y + 1) * width) + x + 2] + src[((y + 1) * width) + x + 3]) / 7.0)));
                                }
                                else
                                {
                                    dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[(y * width) + x - 3] + src[(y * width) + x - 2] + src[(y * width) + x - 1] + src[(y * width) + x] + src[(y * width) + x + 1] + src[(y * width) + x + 2] + src[(y * width) + x + 3]) / 7.0)));
                                }
                            }
                            else if (direction < 0.14285714285714285)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x] + src[((y - 2) * width) + x] + src[((y - 1) * width) + x] + src[(y * width) + x] + src[((y + 1) * width) + x] + src[((y + 2) * width) + x] + src[((y + 3) * width) + x]) / 7.0)));
                            }
                            else if (direction < 0.42857142857142855)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x + 1] + src[((y - 2) * width) + x + 1] + src[((y - 1) * width) + x] + src[(y * width) + x] + src[((y + 1) * width) + x] + src[((y + 2) * width) + x - 1] + src[((y + 3) * width) + x - 1]) / 7.0)));
                            }
                            else if (direction < 0.7142857142857143)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x + 2] + src[((y - 2) * width) + x + 1] + src[((y - 1) * width) + x + 1] + src[(y * width) + x] + src[((y + 1) * width) + x - 1] + src[((y + 2) * width) + x - 1] + src[((y + 3) * width) + x - 2]) / 7.0)));
                            }
                            else if (direction < 1.4)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 3) * width) + x + 3] + src[((y - 2) * width) + x + 2] + src[((y - 1) * width) + x + 1] + src[(y * width) + x] + src[((y + 1) * width) + x - 1] + src[((y + 2) * width) + x - 2] + src[((y + 3) * width) + x - 3]) / 7.0)));
                            }
                            else if (direction < 2.3333333333333335)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 2) * width) + x + 3] + src[((y - 1) * width) + x + 2] + src[((y - 1) * width) + x + 1] + src[(y * width) + x] + src[((y + 1) * width) + x - 1] + src[((y + 1) * width) + x - 2] + src[((y + 2) * width) + x - 3]) / 7.0)));
                            }
                            else if (direction < 7.0)
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[((y - 1) * width) + x + 3] + src[((y - 1) * width) + x + 2] + src[(y * width) + x + 1] + src[(y * width) + x] + src[(y * width) + x - 1] + src[((y + 1) * width) + x - 2] + src[((y + 1) * width) + x - 3]) / 7.0)));
                            }
                            else
                            {
                                dst[center] = (ushort) ((weight * average) + ((1.0 - weight) * ((src[(y * width) + x - 3] + src[(y * width) + x - 2] + src[(y * width) + x - 1] + src[(y * width) + x] + src[(y * width) + x + 1] + src[(y * width) + x + 2] + src[(y * width) + x + 3]) / 7.0)));
                            }
                        }
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Returns a new image holding 255 where a 16-bit value is at least minThreshold and 0
        /// elsewhere. It covers the whole padded buffer from the start of Pixels, then grows the
        /// marks DILATE times with dilate. For example, with a threshold of 36000, values 36000 and
        /// 50000 are marked and 35999 is not.
        /// </summary>
        private unsafe PFImage mask(PFImage ip, int minThreshold, int DILATE)
        {
            byte maskValue = 0xff;
            int h = ip.Size.H;
            int count = (ip.NumLineDWords * 2) * h;
            PFImage image = new PFImage(ip);
            fixed (byte* sourceBytes = ip.Pixels)
            {
                fixed (byte* targetBytes = image.Pixels)
                {
                    ushort* source = (ushort*) sourceBytes;
                    ushort* target = (ushort*) targetBytes;
                    int index = 0;
                    while (index < count)
                    {
                        ushort* current = source;
                        source++;
                        if (current[0] >= minThreshold)
                        {
                            target[0] = maskValue;
                        }
                        else
                        {
                            target[0] = 0;
                        }
                        index++;
                        target++;
                    }
                    for (int i = 0; i < DILATE; i++)
                    {
                        // Each pass builds a new image from the previous one, so three passes grow
                        // a single marked pixel into a 7x7 block.
                        image = this.dilate(image);
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Overwrites with bkgd every pixel whose mask value is exactly 255, index for index over
        /// the padded buffer. ipMask must therefore share the row length and height of ip; in
        /// ApplyFilter it is derived from the same image.
        /// </summary>
        private unsafe void applyMask(PFImage ip, PFImage ipMask, ushort bkgd)
        {
            byte maskValue = 0xff;
            fixed (byte* imageBytes = ip.Pixels)
            {
                fixed (byte* maskBytes = ipMask.Pixels)
                {
                    ushort* pixels = (ushort*) imageBytes;
                    ushort* maskPixels = (ushort*) maskBytes;
                    int count = (ip.NumLineDWords * 2) * ip.Size.H;
                    for (int i = 0; i < count; i++)
                    {
                        if (maskPixels[i] == maskValue)
                        {
                            pixels[i] = bkgd;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs 8-neighbour dilation over the padded grid into a new image. An interior value
        /// becomes 255 if it or any of its eight neighbours is 255, and 0 otherwise. For example, a
        /// lone 255 at column 5, row 5 marks columns 4 to 6 of rows 4 to 6.
        /// </summary>
        private unsafe PFImage dilate(PFImage ipd)
        {
            byte off = 0;
            byte on = 0xff;
            int stride = ipd.NumLineDWords * 2;
            int h = ipd.Size.H;
            PFImage image = new PFImage(ipd);
            fixed (byte* sourceBytes = ipd.Pixels)
            {
                fixed (byte* targetBytes = image.Pixels)
                {
                    ushort* source = (ushort*) sourceBytes;
                    ushort* target = (ushort*) targetBytes;
                    int row = 1;
                    while (row < (h - 1))
                    {
                        int current = row * stride;
                        int above = (row - 1) * stride;
                        int below = (row + 1) * stride;
                        int column = 1;
                        while (column < (stride - 1))
                        {
                            if (source[column + current] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column - 1) + above] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[column + above] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column + 1) + above] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column - 1) + current] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column + 1) + current] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column - 1) + below] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[column + below] == on)
                            {
                                target[column + current] = on;
                            }
                            else if (source[(column + 1) + below] == on)
                            {
                                target[column + current] = on;
                            }
                            else
                            {
                                target[column + current] = off;
                            }
                            column++;
                        }
                        row++;
                    }
                    // The outer ring (row 0, row h-1, column 0 and column stride-1, corners
                    // included) is set to 255 whatever the input. After any pass the grid border
                    // is therefore marked, and applyMask will overwrite it.
                    row = 0;
                    int offset = row * stride;
                    int col = 1;
                    while (col < (stride - 1))
                    {
                        target[col + offset] = on;
                        col++;
                    }
                    row = h - 1;
                    offset = row * stride;
                    col = 1;
                    while (col < (stride - 1))
                    {
                        target[col + offset] = on;
                        col++;
                    }
                    col = 0;
                    row = 1;
                    while (row < (h - 1))
                    {
                        offset = row * stride;
                        target[col + offset] = on;
                        row++;
                    }
                    col = stride - 1;
                    row = 1;
                    while (row < (h - 1))
                    {
                        offset = row * stride;
                        target[col + offset] = on;
                        row++;
                    }
                    col = 0;
                    row = 0;
                    offset = row * stride;
                    target[col + offset] = on;
                    col = 0;
                    row = h - 1;
                    offset = row * stride;
                    target[col + offset] = on;
                    col = stride - 1;
                    row = 0;
                    offset = row * stride;
                    target[col + offset] = on;
                    col = stride - 1;
                    row = h - 1;
                    offset = row * stride;
                    target[col + offset] = on;
                }
            }
            return image;
        }
    }
}
