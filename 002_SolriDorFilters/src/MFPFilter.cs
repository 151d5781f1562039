/*
 * Runs an enhancement chain on 16-bit images: an optional median pass, band enhancement of log
 * codes through MultiFrequencyProcessing, an in-place 5x5 edge-preserving smoothing, and a tone
 * scale built from either a logistic (S) curve or a logistic-plus-ramp (J) curve. Settings come
 * from an XML reader or from the explicit constructor. ApplyFilter runs the stages in a fixed
 * order, and each stage writes its codes back into the pixel buffer before the next one reads it.
 * offsetDifference is a separate helper that subtracts one image from another around a fixed
 * offset of 4096.
 */
using System;
using System.Xml;

namespace SolriDor.Filters
{
    public class MFPFilter : BaseFilter
    {
        public const string XmlFilterName = "MFPFilter";

        /// <summary>
        /// Zero selects the S curve in ApplyFilter; any other value selects the J curve.
        /// </summary>
        public int Mode = 0;
        /// <summary>
        /// Any positive value runs one MedianFilter(1) pass first; how large the value is does not
        /// matter.
        /// </summary>
        public int Median = 0;
        public double Brightness = 50;
        public double Contrast = 7;
        public double Latitude = 1;
        public double Noise = 1;
        public double Sharpness = 2.5;
        public double bp_smooth = 5;
        public double hp_smooth = 10;
        public int Equalization = 1;
        bool LINEAR_LFS = true;

        /// <summary>
        /// Each value is read under the MFPFilter element with the same default as its field.
        /// Integer settings pass decimal defaults and are cast to int. Equalization is read from
        /// the EQ key.
        /// </summary>
        public MFPFilter(XmlNodeReader reader)
        {
            Sharpness = (double)getXmlParameter(reader, XmlFilterName, "Sharpness", 2.5);
            Brightness = (double)getXmlParameter(reader, XmlFilterName, "Brightness", 50.0);
            Contrast = (double)getXmlParameter(reader, XmlFilterName, "Contrast", 7.0);
            Noise = (double)getXmlParameter(reader, XmlFilterName, "Noise", 1.0);
            Latitude = (double)getXmlParameter(reader, XmlFilterName, "Latitude", 1.0);
            Mode = (int)getXmlParameter(reader, XmlFilterName, "Mode", 0m);
            Equalization = (int)getXmlParameter(reader, XmlFilterName, "EQ", 1m);
            Median = (int)getXmlParameter(reader, XmlFilterName, "Median", 0m);
            hp_smooth = (double)getXmlParameter(reader, XmlFilterName, "HPSmooth", 10.0);
            bp_smooth = (double)getXmlParameter(reader, XmlFilterName, "BPSmooth", 5.0);

        }

        public MFPFilter(double Brightness, double Contrast, double Sharpness, double Latitude, double Noise, int Mode, int Equalization,  int Median, double hsmooth, double bsmooth)
        {
            this.Sharpness = Sharpness;
            this.Brightness = Brightness;
            this.Contrast = Contrast;
            this.Noise = Noise;
            this.Latitude = Latitude;
            this.Mode = Mode;
            this.Equalization = Equalization;
            this.Median = Median;
            hp_smooth = hsmooth;
            bp_smooth = bsmooth;
        }

        /// <summary>
        /// Builds a 4096-entry sigmoid map from a 12-bit input to 16-bit output, decreasing from
        /// white to black. Brightness sets the midpoint shift; 50 gives a zero offset.
        /// </summary>
        /// <summary>
        /// Median (when set), then on 12-bit log codes: the finest band raised by Sharpness, edge-preserving smoothing of Noise codes (BLF5), and the S (Mode 0) or J tone scale of Contrast and Brightness, Latitude widening it, centred on the median code when EQ is set.
        /// </summary>
        public override void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            if (Median > 0) new MedianFilter(1).ApplyFilter(image);
            int w = image.Size.W, h = image.Size.H;
            double[] raw = MultiFrequencyProcessing.Read(image);
            double[] codes = MultiFrequencyProcessing.Enhance(MultiFrequencyProcessing.ToCodes(raw), w, h, new[] { Sharpness });
            // BLF5 works on the pixel buffer, not on the code array, so the enhanced codes must be
            // written back first and read again afterwards; skipping either step would smooth
            // stale data or tone-map unsmoothed codes.
            MultiFrequencyProcessing.Write(image, codes);
            BLF5(image, Noise);
            codes = MultiFrequencyProcessing.Read(image);
            // The lambda passes this local by ref, so after ToneScale returns it holds the centre
            // from the last LUT that was built.
            double centeroffset = 0;
            // Latitude divides the decade count given to the builders. For the S curve this raises
            // slope and flattens the curve; for the J curve it lowers slope and steepens the
            // curve.
            int[] lut = MultiFrequencyProcessing.ToneScale(codes, Equalization != 0, center => Mode == 0
                ? createSLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness)
                : createJLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness));
            MultiFrequencyProcessing.Write(image, codes);
        }

        /// <summary>
        /// Entries fall from 65535 to 0 along a logistic centred on centeroffset. When i equals
        /// centeroffset the exponent is 0 and a is 2, so the entry is 65535 - 65535/2, truncated to
        /// 32767. Steepness is (4/3)·contrast/slope per code, where slope = 4096/logDecades.
        /// </summary>
        public int[] createSLUT(ref double centeroffset, double logDecades, double contrast, double center, double brightness)
        {
            int[] dest = new int[4096];
            double contrastLimit, factor3, factor2, a, offset, slope;
            double[] table = { 0, 65535, 0, -4, 2048 };	//6x default density, 12bit,-4 slope,center
            table[1] = 65535;	//out white
            table[2] = 0;	//out black
            table[3] = contrast;	//contrast
            table[4] = center;	//center

            slope = (4096.0 / logDecades);
            // Brightness shifts the centre through the inverse logistic. 50 gives log(1) = 0, so
            // there is no shift. 75 gives log(1/3) ≈ -1.10, which moves the centre up by about
            // 1.10·0.75·slope/contrast codes. 0 and 100 make the offset infinite, and values above
            // 100 make it NaN.
            offset = -(slope) * (3.0 / 4.0) / table[3] * Math.Log((1.0 / ((double)brightness / 100.0)) - 1.0);
            centeroffset = table[4] + offset;

            factor2 = table[2] - table[1];
            for (int i = 0; i < 4096; i++)
            {
                factor3 = ((double)i) - centeroffset;
                contrastLimit = (4.0 / 3.0) * table[3] * factor3 / slope;
                // Past ±86 the logistic is within one output level of its limit (e^86 is about
                // 2·10^37), so the limit is written directly.
                if (contrastLimit < -86)
                {  //Math::exp 是整数溢出的关键之处
                    dest[i] = (int)(table[1]);
                }
                else if (contrastLimit > 86)
                {
                    dest[i] = (int)(table[2]);
                }
                else
                {
                    a = 1.0 + Math.Exp(-contrastLimit);
                    dest[i] = (int)(table[1] + factor2 / a);
                }
            }

            return (dest);
        }

        /// <summary>
        /// Below the centre the curve follows the logistic, dropping from 65535 to about 32767.
        /// Above it, with positive contrast, the curve is a straight ramp falling by 65535·factor1
        /// per code, down to 0 at centeroffset + 1/(2·factor1). The ramp's slope equals the
        /// logistic's slope at the centre, so the curve has no kink there.
        /// </summary>
        private int[] createJLUT(ref double centeroffset, double logDecades, double contrast, double center, double brightness)
        {
            int[] dest = new int[4096];
            double contrastLimit, factor3, a, offset, slope;
            double[] table = { 0, 65535, 0, -4, 2048 };	//6x default density, 12bit,-4 slope,center
            table[1] = 65535;	//out white
            table[2] = 0;	//out black
            table[3] = contrast;	//contrast
            table[4] = center;	//center

            // Here logDecades multiplies, so slope = 1024·logDecades. factor1 = contrast/(3·slope)
            // sets the steepness, and factor4 = 4·factor1 scales the logistic so that its slope at
            // the centre equals factor5.
            slope = 4096.0 * logDecades / 4.0;

            double factor1 = (1.0 / slope) * (table[3] / 3.0);
            double factor2 = table[2] - table[1];
            double factor5 = factor1 * factor2;
            double factor4 = 4.0 * factor1;

            // Above 50 the shift uses the inverse logistic, as in createSLUT. At or below 50 it is
            // linear: brightness 25 gives -0.25/factor1, which moves the centre down, and 50 gives
            // 0.
            if (brightness > 50)
            {
                offset = -1.0 / factor4 * Math.Log((1.0 / (brightness / 100.0)) - 1.0);
            }
            else
            {
                offset = -(0.5 - brightness / 100.0) / factor1;
            }

            centeroffset = table[4] + offset;

            for (int i = 0; i <= 4095; i++)
            {
                factor3 = ((double)i) - centeroffset;
                contrastLimit = factor4 * factor3;
                if (contrastLimit < -86)
                {  //Math::exp 是整数溢出的关键之处
                    dest[i] = (int)(table[1]);
                }
                else if (contrastLimit < 0)
                {
                    a = 1.0 + Math.Exp(-contrastLimit);
                    dest[i] = (int)(table[1] + factor2 / a);
                }
                else if (contrastLimit >= 0 && factor3 < (factor2) / (2.0 * factor5))
                {
                    a = -factor2 / 2.0 + factor5 * factor3;
                    dest[i] = (int)(a);
                }
                else
                {
                    dest[i] = (int)(table[2]);
                }
            }

            return (dest);
        }

        /// <summary>
        /// Trims ip1 in place to the smaller width and height of the two images and builds targ
        /// from it. Each targ sample is then p1 + 4096 - p2, with negatives clamped to 0: 1000 and
        /// 3000 give 2096, while 1000 and 6000 give 0.
        /// </summary>
        public unsafe PFImage offsetDifference(PFImage ip1, PFImage ip2)
        {
            int width, height, w1, w2;
            width = ip1.Size.W;
            height = ip1.Size.H;

            w2 = ip2.Size.W;
            w1 = ip1.Size.W;
            width = (w1 < w2) ? w1 : w2;
            width = (ushort)width;
            height = (ip1.Size.H < ip2.Size.H) ? ip1.Size.H : ip2.Size.H;
            height = (height < ip2.Size.H) ? height : ip2.Size.H;
            if (ip1.Size.H > height)
                ip1.Trimm(0, 0, (ushort)height, ip1.Size.W);

            if (ip1.Size.W > width)
                ip1.Trimm(0, 0, ip1.Size.H, (ushort)width);

            PFImage targ = new PFImage(ip1);

            fixed (byte* ptrip1 = (&ip1.Pixels[0]))
            fixed (byte* ptrip2 = (&ip2.Pixels[0]))
            fixed (byte* ptrTarg = (&targ.Pixels[0]))
            {
                // The pixel pointer offsets use targ's header in bytes, and ip2 is read using
                // its own row length.
                var p1 = (ushort*)(ptrip1 + targ.HeaderLength);
                var p2 = (ushort*)(ptrip2 + targ.HeaderLength);
                var pDest = (ushort*)(ptrTarg + targ.HeaderLength);
                var pOut = (ushort*)pDest;
                var lpOut_end = __MoveLine16(ref pOut, targ.NumLineDWords, targ.Size.H);
                int line1 = targ.NumLineDWords * 2;
                int line2 = ip2.NumLineDWords * 2;
                int col = 0;

                // The loop covers targ's stored rows, padding included. p1 advances without
                // skipping, while p2 jumps over ip2's extra samples after each targ row of line1
                // samples.
                while (pDest < lpOut_end)
                {
                    var sum = (int)*p1 + 4096 - (int)*p2;
                    if (sum < 0)
                        sum = 0;
                    *pDest = (ushort)sum;
                    pDest += 1;
                    p1 += 1;
                    p2 += 1;
                    if (++col == line1)
                    {
                        col = 0;
                        p2 += line2 - line1;
                    }
                }
            }

            return (targ);
        }

        /// <summary>
        /// Replaces each pixel with a weighted mean of its 5x5 window. A neighbour's weight depends
        /// only on how far its value is from the centre value, exp(-d²/sigma²), not on its
        /// position. Reads come from a copy, so smoothed values never feed later windows, and the
        /// two-pixel border is left as it was.
        /// </summary>
        private unsafe void BLF5(PFImage image, double sigma)
        {
            double temp, top, bottom, scale;
            double[] gauss_num = new double[8192];
            int index;
            UInt16 width = image.Size.W;
            UInt16 height = image.Size.H;
            int stride = image.NumLineDWords * 2;

            byte[] bufferc = new byte[image.Pixels.Length];
            Array.Copy(image.Pixels, bufferc, bufferc.Length);
            fixed (byte* ptres = &bufferc[0])
            fixed (byte* ptri = &image.Pixels[0])
            {
                ushort* pointer = (ushort*)(ptres + image.HeaderLength);
                ushort* imagepointer = (ushort*)(ptri + image.HeaderLength);
                // Weights indexed by absolute difference. With sigma 1, d = 1 gives 0.37 and d = 2
                // gives 0.018, so neighbours a few codes away barely count. With sigma 0, the d =
                // 0 weight is NaN.
                for (int i = 0; i < 8192; i++)
                {
                    temp = -i * i / (sigma * sigma);
                    gauss_num[i] = (double)(Math.Exp(temp));
                }

                for (int i = 2; i < width - 2; i++)
                {
                    for (int j = 2; j < height - 2; j++)
                    {
                        top = 0;
                        bottom = 0;
                        int center = j * stride + i;
                        for (int trix = i - 2; trix < i + 3; trix++)
                        {
                            for (int triy = j - 2; triy < j + 3; triy++)
                            {
                                index = triy * stride + trix;
                                scale = gauss_num[Math.Abs(pointer[index] - pointer[center])];
                                top += scale * pointer[index];
                                bottom += scale;
                            }
                        }
                        // The centre always contributes weight 1 for nonzero sigma, so bottom is
                        // at least 1; the mean is truncated.
                        imagepointer[center] = (ushort)(top / bottom);

                    }
                }

            }


        }
    }
}
