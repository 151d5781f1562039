/*
 * Enhances a ushort image in place through a fixed chain run by ApplyFilter: an optional median,
 * Enhance on log codes with seven scaled band gains, GradFilter smoothing blended back by DNblend,
 * and a tone lookup from createSLUT or createJLUT requested through ToneScale. An optional mask
 * then stamps one value over the region at or above 90% of the raw maximum. Data moves back and
 * forth between MultiFrequencyProcessing arrays and the image buffer, so any step that works on a
 * PFImage needs the current codes written into the image first. Settings are public fields, filled
 * by either constructor and read afresh on each ApplyFilter call. The other helpers are
 * neighbourhood or pixelwise operations on raw ushort buffers that step rows by the padded stride
 * NumLineDWords * 2, and the neighbourhood filters leave their border band unchanged.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;

namespace SolriDor.Filters
{
    /// <summary>
    /// Because the settings are plain public fields, a caller may change any of them between
    /// construction and ApplyFilter.
    /// </summary>
    public class MFP57Filter : BaseFilter
	{
		/// <summary>
		/// Element name passed to getXmlParameter by the XML constructor for every setting it
		/// reads.
		/// </summary>
		public const string XmlFilterName = "MFP57Filter";
		/// <summary>
		/// Only zero is tested: ApplyFilter builds the curve with createSLUT for 0 and with
		/// createJLUT for any other value, including 2.
		/// </summary>
		public int Mode; //0-SRC, 1-SPR, 2-CR, 
		/// <summary>
		/// Any nonzero value passes true to MultiFrequencyProcessing.ToneScale, and zero passes
		/// false.
		/// </summary>
		public int Equalization = 1;
		/// <summary>
		/// ApplyFilter runs MedianFilter(1) only when this is above zero, so zero and negative
		/// values both skip the median.
		/// </summary>
		public int Median; //<0 - no median, 0 - default
		/// <summary>
		/// Percentage that shifts the tone curve's midpoint, with no shift at 50; createSLUT takes
		/// log(100 / Brightness - 1), so the value must stay strictly between 0 and 100 for that
		/// log to be finite.
		/// </summary>
		public double Brightness = 50.0;
		/// <summary>
		/// Contrast multiplies the slope of both tone curves and divides the Brightness shift in
		/// createSLUT, so larger values give a steeper fall from 65535 to 0.
		/// </summary>
		public double Contrast = 7.0,hp_smooth = 10.0, bp_smooth = 5.0;
		/// <summary>
		/// All seven band gains are multiplied by Sharpness / 2.5: the value 2.5 leaves the hpfgain
		/// values unchanged, and 5.0 doubles them.
		/// </summary>
		public double Sharpness = 2.5;
		/// <summary>
		/// ApplyFilter passes LogDecades / Latitude to the curve builders as their logDecades
		/// argument.
		/// </summary>
		public double Latitude = 1.0;
        /// <summary>
        /// Only the XML constructor sets this; the long constructor leaves it at 0.
        /// </summary>
        private int AutoRotate; 

        /// <summary>
        /// Per-band gains handed to MultiFrequencyProcessing.Enhance in order, hpfgain0 first,
        /// after scaling by Sharpness / 2.5; neither constructor changes them.
        /// </summary>
        public double hpfgain0 = 3.0;
        public double hpfgain1 = 3.0;
        public double hpfgain2 = 2.5;
        public double hpfgain3 = 2.0;
        public double hpfgain4 = 1.6;
        public double hpfgain5 = 1.0;
        public double hpfgain6 = 1.0;
        /// <summary>
        /// Weight of the GradFilter result in the blend: 0.85 keeps 85% of the smoothed codes and
        /// 15% of the enhanced ones, and 1 keeps only the smoothed codes.
        /// </summary>
        public double DNblend = 0.85;
        /// <summary>
        /// CutOff given to GradFilter. It sets the gradient size at which that filter moves from
        /// its 3x3 mean toward its along-line average.
        /// </summary>
        public double GradFilterCut = 30.0;
        public int NC0 = 3; // pyramid depth
        public int NC1 = 6; // hpf depth
        private bool LINEAR_LFS = true;
        /// <summary>
        /// Number of dilate passes run over the direct-exposure mask. Each pass grows the mask by
        /// one pixel in all eight directions.
        /// </summary>
        private int TRANSITION = 3; // 0 - soft; 0 < - < 6 - hard midway
        /// <summary>
        /// Any nonzero value makes ApplyFilter build the mask and overwrite the masked pixels.
        /// </summary>
        public int ApplyMask = 1;

        // handles regular XML settings file
        public MFP57Filter(XmlNodeReader reader)
        {
            // Integer settings are read with decimal literals and cast to int, which truncates
            // toward zero, so a returned 2.9 becomes 2.
            Mode = (int)getXmlParameter(reader, XmlFilterName, "Mode", 1m);
            Equalization = (int)getXmlParameter(reader, XmlFilterName, "EQ", 1m);
            Median = (int)getXmlParameter(reader, XmlFilterName, "Median", 2m);
            // These assignments replace the field initializers, so after this constructor
            // Brightness, Contrast and the other fields read here hold what getXmlParameter
            // returned. Fields not read here, such as the hpfgain values and GradFilterCut, keep
            // their initial values.
            Brightness = getXmlParameter(reader, XmlFilterName, "Brightness", 60.0);
            Contrast = getXmlParameter(reader, XmlFilterName, "Contrast", 5.4);
            Sharpness = getXmlParameter(reader, XmlFilterName, "Sharpness", 2.7);
            Latitude = getXmlParameter(reader, XmlFilterName, "Latitude", 1.5);
            DNblend = getXmlParameter(reader, XmlFilterName, "DNblend", 0.85);
            NC0 = (int)getXmlParameter(reader, XmlFilterName, "NC0", 0m);
            NC1 = (int)getXmlParameter(reader, XmlFilterName, "NC1", 0m);
            ApplyMask = (int)getXmlParameter(reader, XmlFilterName, "ApplyMask", 1m);
            AutoRotate = (int)getXmlParameter(reader, XmlFilterName, "AutoRotate", 0m);
        }
        /// <summary>
        /// This constructor is used heavily in parsing the many different types of MFP5.7 Filters.
        /// </summary>
        public MFP57Filter(int Mode, int Equalization, int Median,
            double Brightness, double Contrast, double Sharpness,
            double Latitude, double dnblend, int nc0, int nc1, int applymask)
        {
            // The parameters share the field names, so this. is what selects the field. The
            // hpfgain values and GradFilterCut keep their initial values, and AutoRotate stays 0.
            this.Brightness = Brightness;
            this.Contrast = Contrast;
            this.Mode = Mode;
            this.Equalization = Equalization;
            this.Median = Median;
            this.Sharpness = Sharpness;
            this.Latitude = Latitude;
            this.DNblend = dnblend;
            this.NC0 = nc0;
            this.NC1 = nc1;
            this.ApplyMask = applymask;
            hp_smooth = 10.0;
            bp_smooth = 5.0;
        }
        /// <summary>
        /// Median (when set), then on 12-bit log codes: the seven bands scaled by the level gains times Sharpness / 2.5, GradFilter smoothing blended by DNblend, and the S (Mode 0) or J tone scale of Contrast and Brightness, Latitude widening it, centred on the median code when EQ is set. With ApplyMask, the direct-exposure area (raw values from 90% of the maximum, grown TRANSITION times) takes the tone of the brightest code.
        /// </summary>
        public override void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            // The median runs on the image before Read, so the raw values, the mask threshold and
            // the mask itself all come from the median-filtered pixels.
            if (Median > 0) new MedianFilter(1).ApplyFilter(image);
            int w = image.Size.W, h = image.Size.H;
            double[] raw = MultiFrequencyProcessing.Read(image);
            // The mask has to be built now, while the pixels still hold raw values, because Write
            // below replaces them with codes. The cut is 90% of the largest raw value (a maximum
            // of 4000 gives 3600), and the result is grown TRANSITION times by dilate.
            PFImage skin = ApplyMask != 0 ? mask(image, (int)(0.9 * raw.Max()), TRANSITION) : null;
            // Raw values are turned into log codes before Enhance. The gain array is rebuilt on
            // each call: Sharpness 2.7 turns hpfgain0 = 3.0 into 3.24 and hpfgain6 = 1.0 into
            // 1.08.
            double[] codes = MultiFrequencyProcessing.Enhance(MultiFrequencyProcessing.ToCodes(raw), w, h, new[] { hpfgain0, hpfgain1, hpfgain2, hpfgain3, hpfgain4, hpfgain5, hpfgain6 }.Select(g => g * Sharpness / 2.5).ToArray());
            // Edge-following smoothing (GradFilter) blended in by DNblend.
            MultiFrequencyProcessing.Write(image, codes);
            // GradFilter takes a PFImage, so the enhanced codes are written into image first, and
            // its output is read back as an array laid out like codes.
            double[] smooth = MultiFrequencyProcessing.Read(GradFilter(image, GradFilterCut));
            // Per-element blend: with DNblend 0.85, a smoothed 1000 and an enhanced 1200 give 850
            // + 180 = 1030.
            for (int i = 0; i < codes.Length; i++) codes[i] = DNblend * smooth[i] + (1 - DNblend) * codes[i];
            // The lambda below captures this local so that the curve builder can return its r0
            // through the ref parameter.
            double centeroffset = 0;
            // ToneScale supplies the centre code to this factory and returns the lookup table.
            // Mode is checked inside the lambda, so the curve type follows Mode as it stands when
            // ToneScale calls it.
            int[] lut = MultiFrequencyProcessing.ToneScale(codes, Equalization != 0, center => Mode == 0
                ? createSLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness)
                : createJLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness));
            // Writes the codes back into image as the filter's result.
            MultiFrequencyProcessing.Write(image, codes);
            // Masked pixels take the table's last entry, the output for the highest code 4095. It
            // is clamped to 0–65535 before the cast to ushort.
            if (skin != null) applyMask(image, skin, (ushort)Math.Min(Math.Max(lut[4095], 0), 65535));
        }

        /// <summary>
        /// Builds a 4096-entry descending logistic curve: entry i = 65535 - 65535 / (1 +
        /// exp(-arg)), with arg = (4/3) * contrast * (i - r0) / w. Codes well below r0 map near
        /// 65535, r0 itself maps to 32767, and codes well above r0 map near 0. r0 is the centre
        /// moved by the Brightness shift.
        /// </summary>
        public int[] createSLUT(ref double centeroffset, double logDecades, double contrast, double center,
            double brightness)
        {
            int[] lut = new int[4096];
            double c, arg, li, r0, w;
            // Of this array, param[1] is the output at the low-code end, param[2] the output at
            // the high-code end, and param[3] the contrast.
            double[] param = new double[5];
            param[0] = 0.0;
            param[1] = (double)65535;// max;
            param[2] = 0.0;
            param[3] = contrast;
            param[4] = center;
            // w is the number of codes per decade. logDecades 4 gives w = 1024, and a Latitude of
            // 2 instead of 1 halves logDecades, doubling w and halving the slope.
            w = ((double)4096) / logDecades;
            // The midpoint shift is zero at Brightness 50, since log(1/0.5 - 1) = 0. At 60 the log
            // is about -0.405, so with w = 1024 and contrast 5.4, r0 moves about 0.75 * 1024 / 5.4
            // * 0.405 ≈ 58 codes upward, which raises every entry near the middle.
            r0 = - w * ((double)3) / ((double)4) / param[3] * Math.Log(1.0 / ( brightness / 100.0) - 1.0);
            r0 = center + r0;
            // c = 0 - 65535 = -65535, the total drop of the curve.
            c = param[2] - param[1];
            for (int i = 0; i < 4096; i++)
            {
                li = i - r0;
                // At the midpoint the table falls by 65535 * contrast / (3 * w) per code, about
                // 115 per code for contrast 5.4 and w = 1024.
                arg = ((double)4) / ((double)3) * param[3] * li / w;
                // Past |arg| = 86 the ends are set directly to param[1] below and param[2] above,
                // and Math.Exp is not called.
                if (arg < -86.0)
                    lut[i] = (int)param[1];
                else if (arg > 86.0)
                    lut[i] = (int)param[2];
                else
                    lut[i] = (int)(param[1] + c/(1.0+Math.Exp(-arg)));
            }

            // Hands the shifted midpoint back to the caller through the ref parameter.
            centeroffset = r0;

            return lut;

        }

        /// <summary>
        /// Builds a 4096-entry curve with two parts. Below r0 it is the same descending logistic as
        /// createSLUT. From r0 onward it is a straight line that starts at 32767.5, reaches 0 after
        /// 1 / (2q) codes and stays at 0. The line's slope b1 equals the logistic's slope at r0, so
        /// the two parts meet without a kink.
        /// </summary>
        private int[] createJLUT(ref double centeroffset, double logDecades, double contrast, double center,
            double brightness)
        {
            int[] lut = new int[4096];
            double c, arg, li, r0, w, q, a1,b1;
            double[] param = new double[5];
            int i;
            param[0] = 0.0;
            param[1] = (double)65535;// max;
            param[2] = 0.0;
            param[3] = contrast;
            param[4] = center;
            // Here w is 1024 * logDecades, where createSLUT uses 4096 / logDecades. A larger
            // Latitude therefore makes w smaller and this curve steeper; logDecades 4 gives w =
            // 4096.
            w = ((double)4096) * logDecades / ((double)4);
            c = param[2] - param[1];
            // q = contrast / (3w). With contrast 5.4 and w = 4096, q ≈ 0.00044, so the line falls
            // b1 = -65535 * q ≈ 28.8 per code and reaches 0 after about 1138 codes; a1 = 4q gives
            // the logistic the same slope at r0.
            q = 1.0 / w * (param[3] / 3.0);
            b1 = q * c;
            a1 = (double)4 * q;
            // The two shift rules agree at Brightness 50, where both give 0. With the q above,
            // Brightness 60 moves r0 about 0.405 / a1 ≈ 230 codes up, and Brightness 40 moves it
            // 0.1 / q ≈ 228 codes down.
            if (brightness > 50)
                r0 = -1 / a1 * Math.Log(1.0 / (brightness / 100) - 1.0);
            else
                r0 = -(0.5 - brightness / 100) / q;
            r0 = center + r0;
            // piecewise function
            // linear from 0 to %brightness point
            // exponential to LUT[4095]
            for (i = 0; i < 4096; i++)
            {
                // li counts codes past r0. A negative arg selects the logistic half, which
                // approaches 32767 at r0.
                li = i - r0;
                arg = a1 * li;
                // c / (2 * b1) reduces to 1 / (2q), the distance at which -c/2 + b1 * li reaches
                // 0. Codes past that point fall through to param[2].
                if (arg < -86.0)
                    lut[i] = (int)param[1];
                else if (arg < 0.0)
                    lut[i] = (int)(param[1] + c / (1.0 + Math.Exp(-arg)));
                else if (arg >= 0.0 && li < c / (2.0 * b1))
                    lut[i] = (int)(-c / 2 + b1 * li);
                else
                    lut[i] = (int)param[2];
            }

            centeroffset = r0;

            return lut;
        }

        /// <summary>
        /// Returns a new image that holds ip1 - ip2 + 4096 for each ushort over the common size,
        /// floored at 0: 1000 and 1200 give 3896, and 100 and 5000 give 0. ip1 is trimmed in place,
        /// so the caller's image changes size, whereas ip2 is copied before its width is trimmed.
        /// </summary>
        public unsafe PFImage offsetDifference(PFImage ip1, PFImage ip2)
        {
            int w = Math.Min(ip2.Size.W, ip1.Size.W);
            int h = Math.Min(ip2.Size.H, ip1.Size.H);
            if (ip1.Size.H > h)
                ip1.Trimm(0, 0, (ushort)h, ip1.Size.W);
            if (ip1.Size.W > w)
                ip1.Trimm(0, 0, ip1.Size.H, (ushort)w);
            if (ip2.Size.W > w)
            {
                ip2 = new PFImage(ip2);
                ip2.Trimm(0, 0, ip2.Size.H, (ushort)w);
            }
            // The output starts as a full copy of the trimmed ip1, header included, and only its
            // pixel words are overwritten.
            PFImage ipout = new PFImage(ip1);
            fixed (byte* pp1 = &ip1.Pixels[0])
            {
                fixed (byte* pp2 = &ip2.Pixels[0])
                {
                    fixed (byte* ppO = &ipout.Pixels[0])
                    {
                        // The pointers skip HeaderLength bytes. The walk covers Size.H rows of the
                        // padded stride as measured by __MoveLine16, padding words included, and
                        // ip2 is read at the same offsets as ip1.
                        ushort* p1 = (ushort*)(pp1 + ipout.HeaderLength);
                        ushort* p2 = (ushort*)(pp2 + ipout.HeaderLength);
                        byte* pO = ppO + ipout.HeaderLength;
                        ushort* pOut, pMax;
                        pMax = pOut = (ushort*)pO;
                        pMax = __MoveLine16(ref pMax, ipout.NumLineDWords, ipout.Size.H);
                        while (pOut < pMax)
                        {
                            // The arithmetic is done in int, so a negative difference can be
                            // floored at 0 before the cast back to ushort.
                            int d = *p1 + 0x1000 - *p2;
                            if (d < 0) d = 0;
                            *pOut = (ushort)d;
                            ++pOut; ++p1; ++p2;
                        }
                    }
                }

            }
            return ipout;
        }

        /// <summary>
        /// Smooths the image in place while keeping edges. Each interior pixel becomes a weighted
        /// mean of its 5x5 window, where each neighbour's weight is exp(-d² / sigma²) for its value
        /// difference d from the centre, with no weighting by distance. All reads come from a copy
        /// taken first, so pixels already updated never feed later ones.
        /// </summary>
        private unsafe void BLF5(PFImage image, double sigma)
        {
            double kernel, k1,powersum;
            double[] LUT = new double[8192];
            int pc, pp;
            int w = image.Size.W, h = image.Size.H, num = image.NumLineDWords * 2;
            // The copy is byte for byte, header included, so any offset computed for image also
            // points to the same word in ip_cp.
            byte[] ip_cp = new byte[image.Pixels.Length];
            Array.Copy(image.Pixels, ip_cp, ip_cp.Length);
            fixed (byte* pCP = &ip_cp[0])
            {
                fixed (byte* pip = &image.Pixels[0])
                {
                    ushort* pCop = (ushort*)pCP;
                    ushort* pop = (ushort*)pip;
                    // lu-table creation
                    for (int i = 0; i < 8192; i++)
                    {
                        // This table of range weights is indexed by |difference| and covers 0 to
                        // 8191, so neighbouring values must differ by less than 8192. With sigma
                        // 100 the weight is 1 at 0, about 0.37 at 100 and about 0.018 at 200.
                        kernel = -((double)i) * i / sigma / sigma;
                        LUT[i] = Math.Exp(kernel);
                    }
                    // Leaves a 2-pixel border unchanged so the 5x5 window stays inside the image.
                    // Pixel offsets use the padded row stride with no header offset.
                    for (int xx = 2; xx < w - 2; xx++)
                    {
                        for (int yy = 2; yy < h - 2; yy++)
                        {
                            k1 = 0.0;// weightsum
                            powersum = 0.0;
                            // pc indexes ushorts from the start of Pixels with row stride num.
                            // Walking columns in the outer loop does not change the result,
                            // because every read comes from the copy.
                            pc = yy * num + xx;
                            for (int cx = xx - 2; cx < xx + 3; cx++)
                                for (int cy = yy - 2; cy < yy + 3; cy++)
                                {
                                    pp = cy * num + cx;
                                    // The centre is part of its own window with weight LUT[0] = 1
                                    // when sigma is nonzero, so k1 is at least 1 and the division
                                    // below has a nonzero divisor.
                                    kernel = LUT[Math.Abs(pCop[pp] - pCop[pc])];
                                    powersum += (kernel * pCop[pp]);
                                    k1 += kernel;
                                }
                            // The cast truncates the weighted mean toward zero.
                            pop[pc] = (ushort)(powersum / k1);
                        }
                    }
                }
            }
        }

        // bfilter() - edge-preserving selevtive blurring

        public unsafe PFImage bfilter(PFImage bin, double sigma)
        {
            // Applies the same 5x5 range-weighted mean as BLF5, but with the box weights from
            // createLUT, and writes into a new image: a neighbour whose value differs from the
            // centre by less than (int)sigma counts fully, and any other counts not at all.
            double kernel, k1, powersum;
            double[] LUT;
            int p0,pc;
            int num = bin.NumLineDWords * 2;
            int h = bin.Size.H;
            // bout starts as a copy of bin, so every pixel the loops do not reach keeps its input
            // value.
            PFImage bout = new PFImage(bin);
            fixed (byte* pCP = &bin.Pixels[0])
            {
                fixed (byte* pip = &bout.Pixels[0])
                {
                    ushort* pCop = (ushort*)pCP;
                    ushort* pop = (ushort*)pip;
                    // lu-table creation
                    LUT = createLUT(sigma);
                    // Columns run across the padded stride num rather than Size.W, so padding
                    // words inside each row are filtered as well; the outer two rows and columns
                    // are not touched.
                    for (int xx = 2; xx < num - 2; xx++)
                    {
                        for (int yy = 2; yy < h - 2; yy++)
                        {
                            k1 = 0.0;// weightsum
                            powersum = 0.0;
                            pc = yy * num + xx;
                            for (int cx = xx - 2; cx < xx + 3; cx++)
                                for (int cy = yy - 2; cy < yy + 3; cy++)
                                {
                                    p0 = cy * num + cx;
                                    // When either the centre or the neighbour is above 8192, that
                                    // neighbour is left out of both sums.
                                    if (pCop[pc] > 8192 || pCop[p0] > 8192)
                                        continue;
                                    kernel = LUT[Math.Abs(pCop[p0] - pCop[pc])];
                                    powersum += (kernel * pCop[p0]);
                                    k1 += kernel;
                                }
                            pop[pc] = (ushort)(powersum / k1);
                        }
                    }
                }
            }
            return bout;
        }

        // createLUT() - creates grayscale-domain kernel - up to 8192

        public double[] createLUT(double sigma)
        {
            // Builds the box range kernel: entries below (int)sigma are 1 and the rest are 0, so
            // sigma 30.7 gives ones for differences 0 to 29. (int)sigma must not exceed 8192, the
            // length of the table.
            int s = (int)sigma;
            double[] LUT = new double[8192];
            for (int i = 0; i < s; i++)
                LUT[i] = 1.0;
            for (int i = s; i < 8192; i++)
                LUT[i] = 0.0;

            return LUT;
        }

        /// <summary>
        /// Writes the 3x3 box mean into a new image for rows 1 to h-2 and stride columns 1 to
        /// num-2, reading only from the input. The average is truncated: nine values summing to
        /// 9008 give 1000.
        /// </summary>
        public unsafe PFImage mean(PFImage imgin)
        {
            int num = imgin.NumLineDWords * 2;
            int h = imgin.Size.H;
            PFImage imgout = new PFImage(imgin);
            fixed (byte* pIn = &imgin.Pixels[0])
            {
                fixed (byte* pOut = &imgout.Pixels[0])
                {
                    ushort* pi = (ushort*)pIn;
                    ushort* po = (ushort*)pOut;
                    int i, i0, i1;
                    for (int j = 1; j < h-1; j++)
                    {
                        i = j * num;
                        i0 = i - num;
                        i1 = i + num;
                        for (int x = 1; x < num - 1; x++)
                            po[i + x] = (ushort)((pi[i0 + x - 1] + pi[i0 + x] + pi[i0 + x + 1] +
                                               pi[i + x - 1] + pi[i + x] + pi[i + x + 1] +
                                               pi[i1 + x - 1] + pi[i1 + x] + pi[i1 + x + 1]) / 9.0);
                    }
                }
            }
            return imgout;
        }

        // Filter GradFilter uses rotation-invariant gradient kernella
        // to determine if the point p[xx, yy] belongs to somne detail while 
        // smoothing everything else along the edge directionality
        // uses convolution with 7x7 kernell

        public unsafe PFImage GradFilter(PFImage ipin , double CutOff)
        {
            // For each pixel, measures the 7x7 intensity moments gx and gy, then mixes the 3x3
            // mean with a 7-point average taken along the line at right angles to (gx, gy). The
            // mixing weight is l1 = 1 / (1 + w + w² + w³), where w grows with the squared gradient
            // over CutOff². Flat areas therefore stay near the 3x3 mean, and strong edges move
            // toward the average along the edge.
            double w, l1;
            double grad = 0.0;
            const double SIZE = 84.0;
            // The thresholds on the ratio gy / gx are ±1/7, ±3/7, ±5/7, ±1.4, ±7/3 and ±7, which
            // choose one of seven sample lines for each sign.
            const double grad_angle = 1 / 7.0;
            // Squared cut-off; CutOff 30 gives 900.
            double l = CutOff * CutOff;
            int i,i0;
            double f_xx, f_yy, gx, gy, cos2phi;
            int width = ipin.NumLineDWords * 2;
            int height = ipin.Size.H;
            PFImage ipout = new PFImage(ipin);
            fixed (byte* pIP = &ipin.Pixels[0])
            {
                fixed (byte* pOP = &ipout.Pixels[0])
                {
                    ushort* pi = (ushort*)pIP;
                    ushort* po = (ushort*)pOP;
                    // x runs from 3 to Size.W - 5 and y from 3 to height - 5, so the 7x7 window
                    // stays inside the buffer; every pixel outside that range keeps its copied
                    // value.
                    for (int x = 3; x < ipin.Size.W - 4; x++)
                    {
                        for (int y = 3; y < height - 4; y++)
                        {
                            i = y * width + x;
                            // gx starts at 0.001 rather than 0: the window sums are integers, so
                            // gx can never be exactly 0, and gy / gx below never divides by zero.
                            gx = 0.001;//grad
                            gy = 0.0;//grad
              
                            for (int xxx = x - 3; xxx < x + 4; xxx++)
                            {
                                for (int yyy = y - 3; yyy < y + 4; yyy++)
                                {
                                    i0 = yyy * width + xxx;
                                    // Each sample is weighted by its signed column or row offset
                                    // from the centre, -3 to 3, so a ramp rising from left to
                                    // right gives a positive gx.
                                    gx += (xxx - x) * pi[i0];
                                    gy += (yyy - y) * pi[i0];
                                }
                            }

                            f_xx = gx / SIZE;
                            f_yy = gy / SIZE;
                            // With CutOff 30 and a normalised magnitude of about 33.3, w = 0.81 *
                            // 1111 / 900 = 1 and l1 = 1/4, so three quarters of the result comes
                            // from the line average; at zero gradient l1 is 1.
                            w = 0.9 * 0.9 * (f_xx * f_xx + f_yy * f_yy) / l;
                            l1 = 1.0 / (1.0 + w * (1.0 + w * (1.0 + w)));
                            // The ratio is used directly as a direction test. It is near 0 when gx
                            // dominates, and the column through x is then sampled; it is large
                            // when gy dominates, and the row through y is then sampled.
                            cos2phi = f_yy / f_xx;
                            // grad holds the plain 3x3 mean around the centre, which is the part
                            // of the result that dominates in flat areas.
                            grad = (pi[i - width - 1] + pi[i - width] + pi[i - width + 1] +
                                                pi[i - 1] + pi[i] + pi[i + 1] +
                                                pi[i + width - 1] + pi[i + width] + pi[i + width + 1]) / 9.0;
                
                            // Negative ratios choose lines on which x and y rise together; between
                            // -1.4 and -5/7 this is the exact diagonal from (x-3, y-3) to (x+3,
                            // y+3). The last else below belongs to this outer if and covers ratios
                            // of 0 and above, which choose lines on which x rises as y falls.
                            // Every line holds the centre and seven samples, hence the division by
                            // 7.0.
                            if (cos2phi < 0.0)
                                if (cos2phi > -grad_angle)
                                    po[i] = (ushort)(l1 * grad +
                                              (1.0 - l1) * (pi[(y - 3) * width + x] + pi[(y - 2) * width + x] +
                                                            pi[(y - 1) * width + x] + pi[y * width + x] +
                                                            pi[(y + 1) * width + x] + pi[(y + 2) * width + x] +
                                                            pi[(y + 3) * width + x]) / 7.0);
                                else if (cos2phi > -grad_angle * 3.0)
                                    po[i] = (ushort)(l1 * grad +
                                              (1.0 - l1) * (pi[(y - 3) * width + x - 1] + pi[(y - 2) * width + x - 1] +
                                                            pi[(y - 1) * width + x] + pi[y * width + x] +
                                                            pi[(y + 1) * width + x] + pi[(y + 2) * width + x + 1] +
                                                            pi[(y + 3) * width + x + 1]) / 7.0);
                                else if (cos2phi > -grad_angle * 5.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 3) * width + x - 2] + pi[(y - 2) * width + x - 1] +
                                                              pi[(y - 1) * width + x - 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x + 1] + pi[(y + 2) * width + x + 1] +
                                                              pi[(y + 3) * width + x + 2]) / 7.0);
                                else if (cos2phi > -1.4)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 3) * width + x - 3] + pi[(y - 2) * width + x - 2] +
                                                              pi[(y - 1) * width + x - 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x + 1] + pi[(y + 2) * width + x + 2] +
                                                              pi[(y + 3) * width + x + 3]) / 7.0);
                                else if (cos2phi > -7.0 / 3.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 2) * width + x - 3] + pi[(y - 1) * width + x - 2] +
                                                              pi[(y - 1) * width + x - 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x + 1] + pi[(y + 1) * width + x + 2] +
                                                              pi[(y + 2) * width + x + 3]) / 7.0);
                                else if (cos2phi > -7.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 1) * width + x - 3] + pi[(y - 1) * width + x - 2] +
                                                              pi[y * width + x - 1] + pi[y * width + x] +
                                                              pi[y * width + x + 1] + pi[(y + 1) * width + x + 2] +
                                                              pi[(y + 1) * width + x + 3]) / 7.0);
                                else
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[y * width + x - 3] + pi[y * width + x - 2] +
                                                              pi[y * width + x - 1] + pi[y * width + x] +
                                                              pi[y * width + x + 1] + pi[y * width + x + 2] +
                                                              pi[y * width + x + 3]) / 7.0);
                            else
                                if (cos2phi < grad_angle)
                                    po[i] = (ushort)(l1 * grad +
                                              (1.0 - l1) * (pi[(y - 3) * width + x] + pi[(y - 2) * width + x] +
                                                            pi[(y - 1) * width + x] + pi[y * width + x] +
                                                            pi[(y + 1) * width + x] + pi[(y + 2) * width + x] +
                                                            pi[(y + 3) * width + x]) / 7.0);
                                else if (cos2phi < grad_angle * 3.0)
                                    po[i] = (ushort)(l1 * grad +
                                              (1.0 - l1) * (pi[(y - 3) * width + x + 1] + pi[(y - 2) * width + x + 1] +
                                                            pi[(y - 1) * width + x] + pi[y * width + x] +
                                                            pi[(y + 1) * width + x] + pi[(y + 2) * width + x - 1] +
                                                            pi[(y + 3) * width + x - 1]) / 7.0);
                                else if (cos2phi < grad_angle * 5.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 3) * width + x + 2] + pi[(y - 2) * width + x + 1] +
                                                              pi[(y - 1) * width + x + 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x - 1] + pi[(y + 2) * width + x - 1] +
                                                              pi[(y + 3) * width + x - 2]) / 7.0);
                                else if (cos2phi < 1.4)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 3) * width + x + 3] + pi[(y - 2) * width + x + 2] +
                                                              pi[(y - 1) * width + x + 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x - 1] + pi[(y + 2) * width + x - 2] +
                                                              pi[(y + 3) * width + x - 3]) / 7.0);
                                else if (cos2phi < 7.0 / 3.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 2) * width + x + 3] + pi[(y - 1) * width + x + 2] +
                                                              pi[(y - 1) * width + x + 1] + pi[y * width + x] +
                                                              pi[(y + 1) * width + x - 1] + pi[(y + 1) * width + x - 2] +
                                                              pi[(y + 2) * width + x - 3]) / 7.0);
                                else if (cos2phi < 7.0)
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[(y - 1) * width + x + 3] + pi[(y - 1) * width + x + 2] +
                                                              pi[y * width + x + 1] + pi[y * width + x] +
                                                              pi[y * width + x - 1] + pi[(y + 1) * width + x - 2] +
                                                              pi[(y + 1) * width + x - 3]) / 7.0);
                                else
                                    po[i] = (ushort)(l1 * grad +
                                                (1.0 - l1) * (pi[y * width + x - 3] + pi[y * width + x - 2] +
                                                              pi[y * width + x - 1] + pi[y * width + x] +
                                                              pi[y * width + x + 1] + pi[y * width + x + 2] +
                                                              pi[y * width + x + 3]) / 7.0);
                        }
                    }
                }
            }
            return ipout;

        }

        /// <summary>
        /// Builds a new image in which each word is 255 where the source word is at least
        /// minThreshold and 0 everywhere else. It scans NumLineDWords * 2 * h words from the start
        /// of Pixels, then runs dilate DILATE times, each pass returning a new image; with zero
        /// passes the thresholded image is returned as it is.
        /// </summary>
        private unsafe PFImage mask(PFImage ip, int minThreshold, int DILATE)
        {
            // 255 is stored into ushort words, so mask words are either 0 or 255, and dilate and
            // applyMask both test for exactly 255.
            byte fullScale = 255;
            int w = ip.Size.W;
            int h = ip.Size.H;
            int size = ip.NumLineDWords*2 * h;
            PFImage maski = new PFImage(ip);
            fixed (byte* pi = &ip.Pixels[0])
            {
                fixed (byte* pm = &maski.Pixels[0])
                {
                    ushort* p0 = (ushort*)pi;
                    ushort* p1 = (ushort*)pm;
                    for (int i = 0; i < size; i++)
                    {
                        ushort* pp0 = p0++;
                        if (*pp0 >= minThreshold)
                            *p1++ = fullScale;
                        else
                            *p1++ = 0;

                    }
                    // Each pass also sets the outer ring of the padded buffer through dilate's
                    // border rule, so with DILATE 3 the outer three rings end up as 255.
                    for (int i = 0; i < DILATE; i++)
                        maski = dilate(maski);
                }
            }
            return maski;
        }

        /// <summary>
        /// Overwrites in place every word of ip whose mask word equals 255 with bkgd. ipMask must
        /// hold at least NumLineDWords * 2 * Size.H words of ip, as a mask that mask built from ip
        /// does.
        /// </summary>
        private unsafe void applyMask(PFImage ip, PFImage ipMask, ushort bkgd)
        {
            byte fullScale = 255;
            fixed (byte* pi = &ip.Pixels[0])
            {
                fixed (byte* pm = &ipMask.Pixels[0])
                {
                    ushort* pProc = (ushort*)pi;
                    ushort* pMask = (ushort*)pm;
                    int size = ip.NumLineDWords * 2 * ip.Size.H;
                    for (int i = 0; i < size; i++)
                    {
                        if (pMask[i] == fullScale)
                            pProc[i] = bkgd;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Runs one pass of 3x3 binary dilation into a new image: an interior word becomes 255 if
        /// it or any of its eight neighbours is 255 in the input, and 0 otherwise. Any value other
        /// than 255 counts as 0.
        /// </summary>
        private unsafe PFImage dilate(PFImage ipd)
        {
            bool extended = true;
            byte bitZero = 0;
            byte bitOne = 255;
            int j, j0, j1, i, l0, wd;
            int width = ipd.NumLineDWords * 2;
            int height = ipd.Size.H;
            PFImage ipdo = new PFImage(ipd);
            fixed (byte* dp = &ipd.Pixels[0])
            {
                fixed (byte* ddp = &ipdo.Pixels[0])
                {
                    ushort* dip; // image pointer
                    ushort* dop; // output pointer
                    dip = (ushort*)dp;
                    dop = (ushort*)ddp;

                    // Covers rows 1 to height-2 and stride columns 1 to width-2. The if-chain
                    // stops at the first 255 it finds, so the order of the tests changes only
                    // speed, not the result.
                    for (j = 1; j < height - 1; j++)
                    {
                        wd = j * width;
                        j0 = (j - 1) * width;
                        j1 = (j + 1) * width;
                        for (i = 1; i < width - 1; i++)
                        {
                            if (dip[i + wd] == bitOne)
                                dop[i + wd] = bitOne;
                            else
                                if (dip[i - 1 + j0] == bitOne)
                                    dop[i + wd] = bitOne;
                                else
                                    if (dip[i + j0] == bitOne)
                                        dop[i + wd] = bitOne;
                                    else
                                        if (dip[i + 1 + j0] == bitOne)
                                            dop[i + wd] = bitOne;
                                        else
                                            if (dip[i - 1 + wd] == bitOne)
                                                dop[i + wd] = bitOne;
                                            else
                                                if (dip[i + 1 + wd] == bitOne)
                                                    dop[i + wd] = bitOne;
                                                else
                                                    if (dip[i - 1 + j1] == bitOne)
                                                        dop[i + wd] = bitOne;
                                                    else
                                                        if (dip[i + j1] == bitOne)
                                                            dop[i + wd] = bitOne;
                                                        else
                                                            if (dip[i + 1 + j1] == bitOne)
                                                                dop[i + wd] = bitOne;
                                                            else
                                                                dop[i + wd] = bitZero;
                        }
                    }
                 
                    // With extended true, every word of the first and last rows and of the first
                    // and last stride columns is set to 255 whatever the input holds. When the
                    // stride exceeds Size.W, the right-hand column is the last padding word.
                    if (extended)
                    {
                        j = 0;
                        j0 = j * width;
                        for (i = 1; i < width - 1; i++) // edges
                        {
                            dop[i + j0] = bitOne;
                        }
                        j = height - 1;
                        j0 = j * width;
                        for (i = 1; i < width - 1; i++) // edges
                        {
                            dop[i + j0] = bitOne;
                        }
                        i = 0;
                        for (j = 1; j < height - 1; j++)
                        {
                            j0 = j * width;
                            dop[i + j0] = bitOne;
                        }
                        i = width - 1;
                        for (j = 1; j < height - 1; j++)
                        {
                            j0 = j * width;
                            dop[i + j0] = bitOne;
                        }
                        i = 0;
                        j = 0;
                        j0 = j * width;
                        dop[i + j0] = bitOne;
                        i = 0;
                        j = height - 1;
                        j0 = j * width;
                        dop[i + j0] = bitOne;
                        i = width - 1;
                        j = 0;
                        j0 = j * width;
                        dop[i + j0] = bitOne;
                        i = width - 1;
                        j = height - 1;
                        j0 = j * width;
                        dop[i + j0] = bitOne;
                    }
                    else
                    {
                        j = 0;
                        j0 = (j ) * width;
                        j1 = (j + 1) * width;
                        for (i = 1; i < width - 1; i++) // edges
                        {
                            if (dip[i + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i - 1 + j0] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + 1 + j0] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        if (dip[i - 1 + j1] == bitOne)
                                            dop[i + j0] = bitOne;
                                        else
                                            if (dip[i + j1] == bitOne)
                                                dop[i + j0] = bitOne;
                                            else
                                                if (dip[i + 1 + j1] == bitOne)
                                                    dop[i + j0] = bitOne;
                                                else
                                                    dop[i + j0] = bitZero;
                        }
                        j = height - 1;
                        j0 = (j) * width;
                        j1 = (j - 1) * width;
                        for (i = 1; i < width - 1; i++) // edges
                        {
                            if (dip[i + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i - 1 + j1] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + j1] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        if (dip[i + 1 + j1] == bitOne)
                                            dop[i + j0] = bitOne;
                                        else
                                            if (dip[i - 1 + j0] == bitOne)
                                                dop[i + j0] = bitOne;
                                            else
                                                if (dip[i + 1 + j0] == bitOne)
                                                    dop[i + j0] = bitOne;
                                                else
                                                    dop[i + j0] = bitZero;
                        }
                        i = 0;
                        for (j = 1; j < height - 1; j++)
                        {
                            j0 = j * width;
                            l0 = (j - 1) * width;
                            j1 = (j + 1) * width;
                            if (dip[i + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i + l0] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + 1 + l0] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        if (dip[i + 1 + j0] == bitOne)
                                            dop[i + j0] = bitOne;
                                        else
                                            if (dip[i + j1] == bitOne)
                                                dop[i + j0] = bitOne;
                                            else
                                                if (dip[i + 1 + j1] == bitOne)
                                                    dop[i + j0] = bitOne;
                                                else
                                                    dop[i + j0] = bitZero;

                        }
                        i = width - 1;
                        for (j = 1; j < height - 1; j++)
                        {
                            j0 = j * width;
                            l0 = (j - 1) * width;
                            j1 = (j + 1) * width;
                            if (dip[i + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i - 1 + l0] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + l0] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        if (dip[i - 1 + j0] == bitOne)
                                            dop[i + j0] = bitOne;
                                        else
                                            if (dip[i - 1 + j1] == bitOne)
                                                dop[i + j0] = bitOne;
                                            else
                                                if (dip[i + j1] == bitOne)
                                                    dop[i + j0] = bitOne;
                                                else
                                                    dop[i + j0] = bitZero;
                        }
                        i = 0;
                        j = 0;
                        j0 = j * width;
                        l0 = (j - 1) * width;
                        j1 = (j + 1) * width;
                        if (dip[i + j0] == bitOne)
                            dop[i + j0] = bitOne;
                        else
                            if (dip[i + 1 + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i + j1] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + 1 + j1] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        dop[i + j0] = bitZero;

                        i = 0;
                        j = height - 1;
                        j0 = j * width;
                        l0 = (j - 1) * width;
                        j1 = (j + 1) * width;
                        if (dip[i + j0] == bitOne)
                            dop[i + j0] = bitOne;
                        else
                            if (dip[i + 1 + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i + l0] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i + 1 + l0] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        dop[i + j0] = bitZero;
                        i = width - 1;
                        j = 0;
                        j0 = j * width;
                        l0 = (j - 1) * width;
                        j1 = (j + 1) * width;
                        if (dip[i + j0] == bitOne)
                            dop[i + j0] = bitOne;
                        else
                            if (dip[i - 1 + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i + j1] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i - 1 + j1] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        dop[i + j0] = bitZero;

                        i = width - 1;
                        j = height - 1;
                        j0 = j * width;
                        l0 = (j - 1) * width;
                        j1 = (j + 1) * width;
                        if (dip[i + j0] == bitOne)
                            dop[i + j0] = bitOne;
                        else
                            if (dip[i - 1 + j0] == bitOne)
                                dop[i + j0] = bitOne;
                            else
                                if (dip[i + l0] == bitOne)
                                    dop[i + j0] = bitOne;
                                else
                                    if (dip[i - 1 + l0] == bitOne)
                                        dop[i + j0] = bitOne;
                                    else
                                        dop[i + j0] = bitZero;

                    }
                }
            }
            return ipdo;
        }

    }
}
