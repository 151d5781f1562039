/*
 * Turns a 16-bit image into a detail-enhanced, tone-mapped result. The steps are an optional
 * median pass, multi-band boosting of log codes, and an edge-following smoothing pass blended back
 * in. A lookup curve then follows: a full falling sigmoid for Mode 0, or for any other mode a
 * sigmoid that turns into a straight ramp. Settings live in public fields, filled from XML or an
 * explicit constructor, and ApplyFilter reads them on every call. When ApplyMask is set, a 255/0
 * byte mask of the brightest pixels is built before any pixel is rewritten, majority-smoothed and
 * grown by dilation, then painted over the finished image with the curve's output for the top
 * code. The neighbourhood helpers pin the pixel arrays, read one buffer and write another, and
 * most of them step rows by NumLineDWords * 2 pixels.
 */
using System;
using System.Runtime.InteropServices;
using SolriDor.Common;
using System.Drawing;
using System.Xml;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;

namespace SolriDor.Filters
{
    //----------------------------------------------------------------------
    // MF-P59 Filter
    //
    // Mode
    // 0 = Raw
    // 1 = Shadow Recovery
    // 2 = Haze Reduction
    // 3 = Nonlinear Enhancement
    // 4 = Raw Nonlinear
    // 5 = Texture Nonlinear
    //
    // Equalization
    // 0 = No Equalization
    // 1 = Equalization
    //
    // Brightness is a fraction
    // Contrast is a fraction
    // Sharpness is a float where 2.5 is the default
    //
    // As the underlying curves become more nonlinear
    // the outputs must necessarily be raw nonlinear mode
    //----------------------------------------------------------------------

    public class MFP59Filter : BaseFilter
    {
        /// <summary>
        /// Passed with every parameter name to getXmlParameter in the XML constructor.
        /// </summary>
        public const string XmlFilterName = "MFP59Filter";

        /// <summary>
        /// ApplyFilter only tests Mode == 0, which builds the S curve with createSLUT; every other
        /// value builds the J curve with createJLUT.
        /// </summary>
        public int Mode = 0;                             // FrontProc mode
        /// <summary>
        /// Both curves map the centre code to Brightness percent of 65535, e.g. 60 gives 39321.
        /// Both take the log of zero at 100, and createSLUT also divides by zero at 0, so keep it
        /// strictly between 0 and 100.
        /// </summary>
        public double Brightness = 50.0;                 // If this is set, it overrides mode parameters
        /// <summary>
        /// Sets the steepness of both curves: createSLUT's exponent grows by 4/3 * Contrast per
        /// factor codes, and createJLUT's slope is Contrast / (3 * factor).
        /// </summary>
        public double Contrast = 7.0;                    // If this is set, it overrides mode parameters
        /// <summary>
        /// ApplyFilter only tests Median &gt; 0 and then runs MedianFilter(1), so every positive
        /// value gives the same pass.
        /// </summary>
        public int Median = 0;                           // FrontProc median filter mode
        public double hp_smooth = 10.0;                  // Not currently used
        public double bp_smooth = 5.0;                   // Not currently used
        /// <summary>
        /// Nonzero passes true to ToneScale, zero passes false.
        /// </summary>
        public int Equalization = 1;                     // Is histogram equalization on or off?
        /// <summary>
        /// ApplyFilter multiplies every hpfgain by Sharpness / 2.5. So 2.5 leaves them as they are,
        /// and the XML default 2.7 scales hpfgain0 from 3.0 to 3.24.
        /// </summary>
        public double Sharpness = 2.5;
        /// <summary>
        /// ApplyFilter passes LogDecades / Latitude as the curve builders' logDecades. In
        /// createSLUT a Latitude of 1.5 raises the codes-per-decade factor by 1.5 and lowers the
        /// slope by the same ratio.
        /// </summary>
        public double Latitude = 1.0;
        public double hpfgain0 = 3.0;                    // High frequency gain for level 0 (512x512)
        public double hpfgain1 = 3.0;                    // High frequency gain for level 1 (256x256)
        public double hpfgain2 = 2.5;                    // High frequency gain for level 2 (128x128)
        public double hpfgain3 = 2.0;                    // High frequency gain for level 3 ( 64x 64)
        public double hpfgain4 = 1.6;                    // High frequency gain for level 4 ( 32x 32)
        public double hpfgain5 = 1.0;                    // High frequency gain for level 5 ( 16x 16)
        public double hpfgain6 = 1.0;                    // High frequency gain for level 6 (  8x  8)
        /// <summary>
        /// Weight of the GradFilter output in the per-pixel blend. At 0.85, a code of 1000 whose
        /// smoothed value is 1200 becomes 0.85 * 1200 + 0.15 * 1000 = 1170.
        /// </summary>
        public double DNblend = 0.85;                    // Level of DN bending applied to the LR_LFS output
        /// <summary>
        /// CutOff passed to GradFilter, against which the local gradient is measured: with 30, a
        /// gradient magnitude of about 33.3 gives a line weight of 0.75. Neither constructor sets
        /// it, so it stays 30 unless assigned from outside.
        /// </summary>
        public double GradFilterCut = 30;                // Filter applied to the LR_LFS channel
        private int AutoRotate;                          // 1 = Calculate and apply rotation
        public int NC0 = 3;                              // Local contrast applied to the pseudoimage
        public int NC1 = 6;                              // Local contrast applied to the pseudoimage
        /// <summary>
        /// Nonzero makes ApplyFilter build the mask before enhancement and paint it afterwards; 0
        /// skips both steps.
        /// </summary>
        public int ApplyMask = 1;                        // Whether to apply the skin-line mask to the final processed image

        private bool LINEAR_LFS = true;                  // No JPEG-like coding issues in LFS: we are in linear mode for LFS processing
        /// <summary>
        /// Number of dilate passes in mask. Each pass grows the masked area by one pixel in all
        /// eight directions, so 3 turns a single masked pixel into a 7x7 block.
        /// </summary>
        private int TRANSITION = 3;
        /// <summary>
        /// When true, mask runs two majority passes, 5x5 then 9x9, before dilation.
        /// </summary>
        private bool SMOOTH_MASK = true;                 // Whether to smooth the mask
        private bool FILL_EDGES = true;                  // Whether to un-essentialize regions near edges

        /// <summary>
        /// Reads twelve settings by name, passing XmlFilterName with each. The hpfgain fields,
        /// GradFilterCut and the private switches are not read here and keep their initializers.
        /// </summary>
        public MFP59Filter(XmlNodeReader reader)
            : base()
        {
            // Overwrite defaults with everything read from XML
            this.Mode = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "Mode", 1M);
            // The XML name EQ feeds Equalization. The last arguments here (Mode 1, Median 2,
            // Brightness 60, Contrast 5.4, Sharpness 2.7, Latitude 1.5) differ from the field
            // initializers, so changing an initializer does not change these values.
            this.Equalization = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "EQ", 1M);
            this.Median = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "Median", 2M);
            this.Brightness = getXmlParameter(reader, MFP59Filter.XmlFilterName, "Brightness", 60D);
            this.Contrast = getXmlParameter(reader, MFP59Filter.XmlFilterName, "Contrast", 5.4D);
            this.Sharpness = getXmlParameter(reader, MFP59Filter.XmlFilterName, "Sharpness", 2.7D);
            this.Latitude = getXmlParameter(reader, MFP59Filter.XmlFilterName, "Latitude", 1.5D);
            this.DNblend = getXmlParameter(reader, MFP59Filter.XmlFilterName, "DNblend", 0.85D);
            this.NC0 = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "NC0", 0M);
            this.NC1 = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "NC1", 0M);
            this.ApplyMask = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "ApplyMask", 1M);
            this.AutoRotate = (int)getXmlParameter(reader, MFP59Filter.XmlFilterName, "AutoRotate", 0M);
        }

        /// <summary>Perform the filtering using the specified parameters</summary>
        public MFP59Filter(int Mode, int Equalization, int Median, double Brightness, 
            double Contrast, double Sharpness, double Latitude, double dnblend, 
            int nc0, int nc1, int applymask)
        {
            // Every setting is taken as given; hpfgain0 to hpfgain6, GradFilterCut and AutoRotate
            // (0) keep their initializers. Brightness still has to lie in the range the curve
            // builders accept.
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
            this.hp_smooth = 10.0;        // not used
            this.bp_smooth = 5.0;         // not used
        }

        //======================================================================
        // Create an error function-like SLUT.
        //======================================================================
        /// <summary>
        /// Median (when set), then on 12-bit log codes: the seven bands scaled by the level gains times Sharpness / 2.5 (2.5 is the default), GradFilter smoothing blended by DNblend, and the S (Mode 0) or J tone scale of Contrast and Brightness, Latitude widening it, centred on the median code when EQ is set. With ApplyMask, the direct-exposure area (raw values from 90% of the maximum, grown TRANSITION times) takes the tone of the brightest code.
        /// </summary>
        public override void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            // Runs before the image is read, so the mask and the codes both start from the
            // median-filtered pixels.
            if (Median > 0) new MedianFilter(1).ApplyFilter(image);
            int w = image.Size.W, h = image.Size.H;
            // raw keeps the values from before enhancement; apart from feeding ToCodes, it is used
            // only for its maximum, which sets the mask threshold.
            double[] raw = MultiFrequencyProcessing.Read(image);
            // The mask must be built here, while image still holds the values raw came from,
            // because the Write calls below replace them with codes. A maximum of 20000 gives a
            // threshold of 18000, truncated to int.
            byte[] skin = ApplyMask != 0 ? mask(image, (int)(0.9 * raw.Max()), TRANSITION) : null;
            double[] codes = MultiFrequencyProcessing.Enhance(MultiFrequencyProcessing.ToCodes(raw), w, h, new[] { hpfgain0, hpfgain1, hpfgain2, hpfgain3, hpfgain4, hpfgain5, hpfgain6 }.Select(g => g * Sharpness / 2.5).ToArray());
            // Edge-following smoothing (GradFilter) blended in by DNblend.
            MultiFrequencyProcessing.Write(image, codes);
            // GradFilter needs the enhanced codes in image, hence the Write just above. It returns
            // a new image, so the codes array is what the blend below mixes with.
            double[] smooth = MultiFrequencyProcessing.Read(GradFilter(image, GradFilterCut));
            // DNblend of 1 keeps only the smoothed codes and 0 only the enhanced ones; values
            // outside 0..1 extrapolate.
            for (int i = 0; i < codes.Length; i++) codes[i] = DNblend * smooth[i] + (1 - DNblend) * codes[i];
            double centeroffset = 0;
            // ToneScale calls the delegate with a centre code and gets back the 4096-entry table.
            // The builder also writes, through ref, the code where its curve crosses mid-scale
            // into centeroffset.
            int[] lut = MultiFrequencyProcessing.ToneScale(codes, Equalization != 0, center => Mode == 0
                ? createSLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness)
                : createJLUT(ref centeroffset, MultiFrequencyProcessing.LogDecades / Latitude, Contrast, center, Brightness));
            // Writes the codes, as they stand after ToneScale, back into image.
            MultiFrequencyProcessing.Write(image, codes);
            // The masked region gets the curve's output for the top code 4095, which both builders
            // drive toward 0. The clamp keeps the value within ushort range before the cast.
            if (skin != null) applyMask(image, skin, (ushort)Math.Min(Math.Max(lut[4095], 0), 65535));
        }

        /// <summary>
        /// Builds a 4096-entry logistic curve falling from 65535 to 0. Its output at code center is
        /// brightness percent of 65535, and it crosses 32767 at var, which is returned through
        /// centeroffset.
        /// </summary>
        public int[] createSLUT(
            ref double centeroffset,
            double logDecades,
            double contrast,
            double center,
            double brightness)
        {
            int[] lut = new int[4 * 1024];
            double Output_range, erfnx, exfx, dx, factor, var, brightoffset;
            // args[1] is the output at the low-code end and args[2] the output at the high-code
            // end; args[3] and args[4] carry contrast and center.
            double[] args = new double[5];
            args[0] = 0;
            args[1] = 65535.0;
            args[2] = 0.0;
            args[3] = contrast;
            args[4] = center;

            // factor is the number of codes per log decade; logDecades 4 gives 1024.
            factor = 1024.0 * 4.0 / logDecades;
            // This offset is what puts code center at brightness percent of full scale. With
            // factor 1024, contrast 5.4 and brightness 60 it is 142.2 * 0.405 ≈ 57.7; at
            // brightness 50 it is 0.
            brightoffset = -factor * 3.0 / 4.0 / args[3] * Math.Log(1.0 / (brightness / 100.0) - 1.0);
            // var is the code where the curve crosses mid-scale.
            var = center + brightoffset;
            // Negative (-65535), so the curve falls as the code rises.
            Output_range = args[2] - args[1];

            for (int i = 0; i < 4 * 1024; i++)
            {
                dx = ((double)i) - var;
                // One unit of exfx spans factor / (4/3 * contrast) codes, 142.2 with the numbers
                // above. So dx = 142 gives exfx ≈ 1 and an output of about 17625, and dx = -57.7
                // (code center) gives 39325.
                exfx = 4.0 / 3.0 * args[3] * dx / factor;

                // Beyond ±86 the exponential is skipped and the endpoint written directly. With
                // the example numbers that needs |dx| above about 12230, outside the table.
                if (exfx < -86)
                    lut[i] = (int)(args[1]);
                else if (exfx > 86)
                    lut[i] = (int)(args[2]);
                else
                {
                    erfnx = Math.Exp(-exfx);
                    // Equals 65535 / (1 + e^exfx), truncated toward zero; at dx = 0 it is 32767.
                    lut[i] = (int)(args[1] + Output_range / (1.0 + erfnx));
                }
            }
            centeroffset = var;
            return lut;
        }

        //======================================================================
        // Create an erfXjinc SLUT.
        //======================================================================
        private int[] createJLUT(
            ref double centeroffset,
            double logDecades,
            double contrast,
            double center,
            double brightness)
        {
            // Builds a 4096-entry curve that follows a logistic from 65535 down to 32767.5 below
            // var. From var up it falls along a straight ramp of the same slope, reaching 0 at var
            // + 1 / (2 * slope) and staying there. The code where the two meet is returned through
            // centeroffset.
            int[] lut = new int[4 * 1024];
            double Output_range, erfnx, exfx, dx, factor, jincpos, jincdenom, var, brightoffset;
            double[] args = new double[5];
            args[0] = 0;
            args[1] = 65535.0;
            args[2] = 0.0;
            args[3] = contrast;
            args[4] = center;

            // Here factor grows with logDecades; logDecades 4 gives 4096.
            factor = 1024.0 * 4 * logDecades / 4;
            Output_range = args[2] - args[1];

            // slope is the fractional fall per code at var. Factor 4096 and contrast 5.4 give
            // about 0.000439, i.e. about 28.8 output units per code.
            double slope = 1.0 / factor * (args[3] / 3.0);
            // jincpos is that fall in output units, negative here. jincdenom = 4 * slope makes the
            // logistic's slope at var, Output_range * jincdenom / 4, equal jincpos, so value and
            // slope both match where the pieces join.
            jincpos = slope * Output_range;
            jincdenom = 4.0 * slope;

            // Both branches put code center at brightness percent of 65535: above 50 through the
            // logistic, at or below 50 through the ramp, and both give 0 at 50. Brightness 60
            // gives +0.101 / slope and 40 gives -0.1 / slope, about +231 and -228 codes with the
            // slope above. Brightness 100 takes the log of zero.
            if (brightness > 50.0)
                brightoffset = -1.0 / jincdenom * Math.Log(1.0 / (brightness / 100.0) - 1.0);
            else
                brightoffset = -(0.5 - brightness / 100.0) / slope;
            var = center + brightoffset;

            for (int i = 0; i < 4096; i++)
            {
                dx = ((double)i) - var;
                exfx = jincdenom * dx;

                // Below var the logistic gives 65535 / (1 + e^exfx). Past exfx -86 it writes 65535
                // directly, about 48900 codes under var with the example slope.
                if (exfx < -86)
                    lut[i] = (int)(args[1]);
                else if (exfx < 0)
                {
                    erfnx = Math.Exp(-exfx);
                    lut[i] = (int)(args[1] + Output_range / (1.0 + erfnx));
                }
                else if (exfx >= 0 && dx < Output_range / (2.0 * jincpos))
                {
                    // The ramp starts at 32767.5 at var and loses 28.8 per code with the example
                    // slope, reaching 0 after about 1138 codes. The test dx < Output_range / (2 *
                    // jincpos) marks that point.
                    lut[i] = (int)(-Output_range / 2.0 + jincpos * dx);
                }
                else
                {
                    // Codes past the ramp's end are pinned to 0.
                    lut[i] = (int)(args[2]);
                }
            }
            centeroffset = var;
            return lut;
        }
        //==================================================================
        // Performs an offset difference.  This is used with raw nonlinear
        // mode to generate a nonlinear image to be passed to 99Z
        // 
        // Co-opted from ngrExposureFP
        //==================================================================
        public unsafe PFImage offsetDifference(
            PFImage ip1,
            PFImage ip2)
        {
            // If the source images are off by a skinline, we'll subtract the source off 
            // the skinline.  When we get the result, we will just fix the skinline.  YEAH!
            ushort minWidth = Math.Min(ip2.Size.W, ip1.Size.W);
            // Subtracts ip2 from ip1 pixel by pixel, adding an offset of 4096 and flooring at 0,
            // into a new image built from ip1. Both minimums are taken from the sizes before any
            // trim.
            ushort minHeight = Math.Min(ip2.Size.H, ip1.Size.H);
            // Both images are trimmed. Pixels of ip2 are read with ip1's line layout, so the two
            // images need the same row stride after trimming.
            if (ip1.Size.H > minHeight)
            {
                // Each Trimm call passes the common minimum for one dimension and the image's
                // current value for the other.
                ip1.Trimm(0, 0, minHeight, ip1.Size.W);
            }

            if (ip1.Size.W > minWidth)
            {
                ip1.Trimm(0, 0, ip1.Size.H, minWidth);
            }

            if (ip2.Size.H > minHeight)
            {
                ip2.Trimm(0, 0, minHeight, ip2.Size.W);
            }

            if (ip2.Size.W > minWidth)
            {
                ip2.Trimm(0, 0, ip2.Size.H, minWidth);
            }

            // The output's HeaderLength, NumLineDWords and Size.H then set where all three buffers
            // are read and written.
            PFImage ipoutput = new PFImage(ip1);

            fixed (byte* pip1 = &ip1.Pixels[0])
            {
                fixed (byte* pip2 = &ip2.Pixels[0])
                {
                    fixed (byte* ppoutput = &ipoutput.Pixels[0])

                    {
                        // Both input pointers use the output's HeaderLength as their starting
                        // offset.
                        ushort* i1line = (ushort*)(pip1 + ipoutput.HeaderLength);
                        ushort* i2line = (ushort*)(pip2 + ipoutput.HeaderLength);
                        byte* oline = ppoutput + ipoutput.HeaderLength; //We aren't writing a header!

                        ushort* olptr = (ushort*)oline;
                        ushort* lineend = (ushort*)olptr;

                        // lineend comes from the output's double-word row length and height. The
                        // loop below advances the three pointers together with no per-row skip, so
                        // row padding is processed like pixels.
                        lineend = __MoveLine16(ref lineend,
                            /* In particular, this skips the RiskMan tail */
                            ipoutput.NumLineDWords,
                            ipoutput.Size.H);

                        while (olptr < lineend)
                        {
                            // Equal pixels give 4096, and ip1 1000 with ip2 3000 gives 2096. ip1 0
                            // with ip2 5000 gives -904, which the next line floors to 0.
                            Int32 delta = *i1line + 4096 - *i2line;
                            if (delta < 0) delta = 0;
                            *olptr = (ushort)delta;

                            olptr++;
                            i1line++;
                            i2line++;
                        }
                    }
                }
            }

            return ipoutput;
        }

        //==================================================================
        // Bilateral filtering dual-domain
        //
        // Co-opted from ngrExposureFP
        //
        //   Could be much faster...
        // Updated to implement LUT-assisted bilateral filter
        //==================================================================
        private unsafe void BLF5(
            PFImage image,
            double sigma)
        {

            // Edge-preserving 5x5 smoothing done in place on image. Each interior pixel becomes a
            // weighted mean of its window, each neighbour weighted by exp(-d² / sigma²) of its
            // difference d from the centre.
            double weight, weightsum, dpixels, normsum;
            double[] LUT = new double[8192];
            int index, bindex;
            int width, height;
            width = image.Size.W;
            height = image.Size.H;

            // The copy keeps the unfiltered values, so pixels already written in this pass do not
            // feed later windows.
            byte[] dest = new byte[image.Pixels.Length];
            Array.Copy(image.Pixels, dest, dest.Length);

            fixed (byte* pdest = &dest[0])
            {
                fixed (byte* pimage = &image.Pixels[0])
                {
                    ushort* destline = (ushort*)pdest;
                    ushort* imageline = (ushort*)pimage;

                    // Pre-compute LUT
                    for (int i = 0; i < 8192; i++)
                    {
                        // With sigma 100, a difference of 100 weighs 0.37 and 200 weighs 0.018.
                        weight = -((double)i * i) / sigma / sigma;
                        LUT[i] = Math.Exp(weight);
                    }
                    // The outer two rows and columns keep their values. Rows are stepped by Size.W
                    // pixels from the first byte of Pixels.
                    for (int x = 2; x < width - 2; x++)
                    {
                        for (int y = 2; y < height - 2; y++)
                        {
                            weightsum = 0.0;
                            normsum = 0.0;
                            bindex = y * width + x; // index of "previous" pixel
                            for (int i = x - 2; i < x + 3; i++)
                            {
                                for (int j = y - 2; j < y + 3; j++)
                                {
                                    index = j * width + i; // new index
                                    weight = LUT[Math.Abs(destline[index] - destline[bindex])];
                                    normsum += weight * destline[index];
                                    weightsum += weight;
                                }
                            }
                            // The centre contributes LUT[0] = 1, so weightsum is at least 1; the
                            // quotient is truncated toward zero.
                            imageline[bindex] = (ushort)(normsum / weightsum);
                        }
                    }
                }
            }
        }

        //==================================================================
        // Produces a bit-converted LUT for the bfilter
        //==================================================================
        public double[] createLUT(double sigma)
        {
            // Builds a box weight table for bfilter: 1.0 for differences below (int)sigma and 0.0
            // from there on, so sigma 30.7 marks 0 to 29. sigma must not exceed 8192, the table
            // length, and sigma below 1 leaves every entry 0.
            int sigma_threshold = (int)sigma;
            double[] LUT = new double[8192];
            for (int i = 0; i < sigma_threshold; i++)
            {
                LUT[i] = 1.0;
            }
            for (int i = sigma_threshold; i < 8192; i++)
            {
                LUT[i] = 0.0;
            }
            return LUT;
        }

        //==================================================================
        // Bilateral filtering dual-domain
        //
        // Co-opted from ngrExposureFP
        //==================================================================
        public unsafe PFImage bfilter(
            PFImage bin,
            double sigma)
        {
            // Replaces each interior pixel with the plain mean of the pixels in its 5x5 window
            // that differ from it by less than (int)sigma. It reads bin and writes a new image, so
            // results never feed later windows.
            double weight, weightsum, dpixels;
            double[] LUT;
            int index, bindex;
            ushort[] tpixout;
            int width, height;

            // width is the row stride in pixels, so the x loop also visits padding columns up to
            // two from the stride's end.
            width = bin.NumLineDWords * 2;
            height = bin.Size.H;

            PFImage pfout = new PFImage(bin);

            fixed (byte* pbin = &bin.Pixels[0])
            {
                fixed (byte* ppfout = &pfout.Pixels[0])
                {
                    ushort* inline1 = (ushort*)pbin;
                    ushort* outline = (ushort*)ppfout;
                    LUT = createLUT(sigma);

                    // The outer two rows and the first and last two stride columns are not written
                    // by the loop.
                    for (int x = 2; x < width - 2; x++)
                    {
                        for (int y = 2; y < height - 2; y++)
                        {
                            weightsum = 0.0;
                            dpixels = 0.0;
                            bindex = y * width + x; // index of "previous" pixel
                            for (int i = x - 2; i < x + 3; i++)
                            {
                                for (int j = y - 2; j < y + 3; j++)
                                {
                                    index = j * width + i; // new index
                                    // Values of 8192 and above are excluded on both sides, which
                                    // also keeps the difference within the 8192-entry LUT.
                                    if (inline1[bindex] < 8192 && inline1[index] < 8192)
                                    {
                                        // Here weightsum collects weighted values and dpixels the
                                        // weights. With a centre of 1000 and sigma 50, a neighbour
                                        // of 1020 counts and one of 1100 does not; the centre
                                        // itself counts whenever sigma is at least 1.
                                        weight = LUT[Math.Abs(inline1[index] - inline1[bindex])];
                                        weightsum += weight * inline1[index];
                                        dpixels += weight;
                                    }
                                }
                            }
                            // If the centre pixel is 8192 or more, or no neighbour passes, dpixels is
                            // 0 and the pixel keeps its value.
                            outline[bindex] = (dpixels > 0.0) ? (ushort)(weightsum / dpixels) : inline1[bindex];
                        }
                    }
                }
            }
            return pfout;
        }

        //==================================================================
        // Mean filter
        //==================================================================
        public unsafe PFImage mean(
            PFImage imgin)
        {
            // Input image
            int lw = imgin.NumLineDWords * 2;        // pixelwise width
            // 3x3 box average into a new image, reading imgin so results do not feed later
            // windows. The nine ushorts are summed as int, at most 589815, and the quotient is
            // truncated.
            int rows = imgin.Size.H;

            // Output image
            PFImage imgoutput = new PFImage(imgin);

            fixed (byte* pimgin = &imgin.Pixels[0])
            {
                fixed (byte* pimgoutput = &imgoutput.Pixels[0])
                {
                    ushort* inline = (ushort*)pimgin;
                    ushort* outline = (ushort*)pimgoutput;

                    // Rows 0 and rows - 1 and the first and last stride columns are not written.
                    for (int j = 1; j < rows - 1; j++)
                    {
                        int ioffset = j * lw;
                        int it = ioffset - lw;
                        int ib = ioffset + lw;
                        for (int k = 1; k < lw - 1; k++)
                        {
                            // Eight neighbours of 100 around a centre of 190 give 990 / 9 = 110.
                            outline[ioffset + k] = (ushort)((double)
                                        (inline[it + k - 1] +
                                         inline[it + k] +
                                         inline[it + k + 1] +
                                         inline[ioffset + k - 1] +
                                         inline[ioffset + k] +
                                         inline[ioffset + k + 1] +
                                         inline[ib + k - 1] +
                                         inline[ib + k] +
                                         inline[ib + k + 1]) / 9.0);
                        }
                    }
                }
            }

            return imgoutput;
        }

        //==================================================================
        // Gradient filter
        //==================================================================
        public unsafe PFImage GradFilter(
            PFImage ipin,
            double CutOff)
        {
            // Edge-following smoothing. For each interior pixel it measures the local gradient
            // over a 7x7 window, then mixes a 3x3 mean with the mean of a 7-pixel line running
            // across the gradient. The line gets more weight as the gradient grows relative to
            // CutOff.
            double selectionFunction, Sigma2, alpha;
            double val = 0.0;
            Sigma2 = CutOff * CutOff;
            int offset, newOffset;
            double xSum, ySum, xAvg, yAvg, device;
            // Row step in pixels, including the padding to whole double words. There is no header
            // skip.
            int width = ipin.NumLineDWords * 2;
            int height = ipin.Size.H;

            PFImage ipout = new PFImage(ipin);

            fixed (byte* pipin = &ipin.Pixels[0])
            {
                fixed (byte* ppipout = &ipout.Pixels[0])
                {
                    ushort* pline = (ushort*)pipin;
                    ushort* poutline = (ushort*)ppipout;

                    // x stops at Size.W - 5 and y at height - 5, keeping the 7x7 window inside the
                    // image; pixels outside these ranges are not written.
                    for (int x = 3; x < ipin.Size.W - 4; x++)
                    {
                        for (int y = 3; y < height - 4; y++)
                        {
                            offset = y * width + x;

                            // Calculate X and Y gradients over a 7x7 window
                            xSum = 0.001;
                            ySum = 0.0;

                            for (int i = x - 3; i < x + 4; i++)
                            {
                                for (int j = y - 3; j < y + 4; j++)
                                {
                                    newOffset = j * width + i;
                                    // Each sample is weighted by its signed offset. A ramp rising
                                    // by a per pixel in x gives xSum = 7 * 28 * a = 196a (plus
                                    // 0.001), so xAvg ≈ 2.33a, and a flat window gives 0.
                                    xSum += (i - x) * pline[newOffset];
                                    ySum += (j - y) * pline[newOffset];
                                }
                            }

                            // The 0.001 start keeps xAvg nonzero in a flat window, so device below
                            // comes out as 0 rather than 0 / 0, and that window takes the column
                            // branch.
                            xAvg = xSum / 84.0;
                            yAvg = ySum / 84.0;

                            // Calculate selection function
                            selectionFunction = 0.81 * (xAvg * xAvg + yAvg * yAvg) / Sigma2;

                            // With s = 0.81 * |gradient|² / CutOff², alpha = 1 / (1 + s + s² + s³)
                            // is 1 on flat ground (pure 3x3 mean) and falls toward 0 on strong
                            // edges (pure line mean). With CutOff 30, a gradient magnitude of
                            // about 33.3 gives s = 1 and alpha = 0.25.
                            alpha = 1.0 / (1.0 + selectionFunction * (1.0 + selectionFunction * (1.0 + selectionFunction)));

                            // Determine the tilt of the normal vector
                            device = yAvg / xAvg;

                            // Filter the smooth of the image
                            // this looks like a normalized boxcar.
                            val = (pline[offset - width - 1] + pline[offset - width] + pline[offset - width + 1] +
                                      pline[offset - 1] + pline[offset] + pline[offset + 1] +
                                      pline[offset + width - 1] + pline[offset + width] + pline[offset + width + 1]) / 9.0;

                            // Calculate weighted sum
                            if (device < 0) // Quadrants II and IV
                            {
                                // device is yAvg / xAvg, the gradient's slope. Each band picks
                                // seven pixels along the line perpendicular to the gradient, so
                                // smoothing runs along the edge. Near 0 (gradient along x) that is
                                // the column through the pixel, near -1 the diagonal through (x-3,
                                // y-3) and (x+3, y+3), and at -7 or below the row.
                                if (device > -1.0 / 7.0)
                                {
                                    // The line sum includes the centre pixel once, and the blended
                                    // value is truncated to ushort.
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x]
                                           + pline[(y - 2) * width + x]
                                           + pline[(y - 1) * width + x]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x]
                                           + pline[(y + 2) * width + x]
                                           + pline[(y + 3) * width + x]) / 7.0);
                                }
                                else if (device > -3.0 / 7.0)
                                {
                                    // From -1/7 down to -3/7, the column leans one pixel to each
                                    // side at its two ends.
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x - 1]
                                           + pline[(y - 2) * width + x - 1]
                                           + pline[(y - 1) * width + x]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x]
                                           + pline[(y + 2) * width + x + 1]
                                           + pline[(y + 3) * width + x + 1]) / 7.0);
                                }
                                else if (device > -5.0 / 7.0)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x - 2]
                                           + pline[(y - 2) * width + x - 1]
                                           + pline[(y - 1) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x + 1]
                                           + pline[(y + 2) * width + x + 1]
                                           + pline[(y + 3) * width + x + 2]) / 7.0);
                                }
                                else if (device > -1.4) // Line y=x
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x - 3]
                                           + pline[(y - 2) * width + x - 2]
                                           + pline[(y - 1) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x + 1]
                                           + pline[(y + 2) * width + x + 2]
                                           + pline[(y + 3) * width + x + 3]) / 7.0);
                                }
                                else if (device > -7.0 / 3.0)
                                {
                                    // Between -1.4 and -7/3 the line is flatter than the diagonal,
                                    // spanning five rows.
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 2) * width + x - 3]
                                           + pline[(y - 1) * width + x - 2]
                                           + pline[(y - 1) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x + 1]
                                           + pline[(y + 1) * width + x + 2]
                                           + pline[(y + 2) * width + x + 3]) / 7.0);
                                }
                                else if (device > -7)
                                {
                                    // Between -7/3 and -7 it spans three rows, close to the
                                    // horizontal.
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 1) * width + x - 3]
                                           + pline[(y - 1) * width + x - 2]
                                           + pline[(y) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y) * width + x + 1]
                                           + pline[(y + 1) * width + x + 2]
                                           + pline[(y + 1) * width + x + 3]) / 7.0);
                                }
                                else
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y) * width + x - 3]
                                           + pline[(y) * width + x - 2]
                                           + pline[(y) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y) * width + x + 1]
                                           + pline[(y) * width + x + 2]
                                           + pline[(y) * width + x + 3]) / 7.0);
                                }
                            }
                            else // Quadrants I and III
                            {
                                // The same bands mirrored for device at or above 0, with the lines
                                // leaning the other way. For example, near +1 the line is the
                                // diagonal through (x+3, y-3) and (x-3, y+3), and at 7 or more it
                                // is the row.
                                if (device < 1.0 / 7.0)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x]
                                           + pline[(y - 2) * width + x]
                                           + pline[(y - 1) * width + x]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x]
                                           + pline[(y + 2) * width + x]
                                           + pline[(y + 3) * width + x]) / 7.0);
                                }
                                else if (device < 3.0 / 7.0)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x + 1]
                                           + pline[(y - 2) * width + x + 1]
                                           + pline[(y - 1) * width + x]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x]
                                           + pline[(y + 2) * width + x - 1]
                                           + pline[(y + 3) * width + x - 1]) / 7.0);
                                }
                                else if (device < 5.0 / 7.0)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x + 2]
                                           + pline[(y - 2) * width + x + 1]
                                           + pline[(y - 1) * width + x + 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x - 1]
                                           + pline[(y + 2) * width + x - 1]
                                           + pline[(y + 3) * width + x - 2]) / 7.0);
                                }
                                else if (device < 1.4)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 3) * width + x + 3]
                                           + pline[(y - 2) * width + x + 2]
                                           + pline[(y - 1) * width + x + 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x - 1]
                                           + pline[(y + 2) * width + x - 2]
                                           + pline[(y + 3) * width + x - 3]) / 7.0);
                                }
                                else if (device < 7.0 / 3.0)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 2) * width + x + 3]
                                           + pline[(y - 1) * width + x + 2]
                                           + pline[(y - 1) * width + x + 1]
                                           + pline[(y) * width + x]
                                           + pline[(y + 1) * width + x - 1]
                                           + pline[(y + 1) * width + x - 2]
                                           + pline[(y + 2) * width + x - 3]) / 7.0);
                                }
                                else if (device < 7)
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y - 1) * width + x + 3]
                                           + pline[(y - 1) * width + x + 2]
                                           + pline[(y) * width + x + 1]
                                           + pline[(y) * width + x]
                                           + pline[(y) * width + x - 1]
                                           + pline[(y + 1) * width + x - 2]
                                           + pline[(y + 1) * width + x - 3]) / 7.0);
                                }
                                else
                                {
                                    poutline[offset] = (ushort)(alpha * val + (1.0 - alpha) * (pline[(y) * width + x - 3]
                                           + pline[(y) * width + x - 2]
                                           + pline[(y) * width + x - 1]
                                           + pline[(y) * width + x]
                                           + pline[(y) * width + x + 1]
                                           + pline[(y) * width + x + 2]
                                           + pline[(y) * width + x + 3]) / 7.0);
                                }
                            }
                        }
                    }
                }
            }

            return ipout;
        }

        //==================================================================
        // Apply a threshold mask to image
        //==================================================================
        private unsafe byte[] mask(
            PFImage ip,
            int minThreshold,
            int DILATE)
        {
            // Builds a w*h byte map with no row padding: 255 where a pixel is at or above
            // minThreshold, else 0. It then forces a one-pixel 255 frame, optionally
            // majority-smooths, and dilates DILATE times. The frame and the steps after it leave
            // the outermost pixels of the returned map at 255.
            byte cmax = 255;
            int w = ip.Size.W;
            int h = ip.Size.H;
            int lw = ip.NumLineDWords;
            // Padding pixels at the end of each image row, skipped after every w pixels; w 511
            // with NumLineDWords 256 gives 1.
            int LineOffset = ip.NumLineDWords * 2 - w;

            byte[] imgout = new byte[w * h];

            fixed (byte* pip = &ip.Pixels[0])
            {
                // Reading starts at the first byte of Pixels.
                ushort* ipline = (ushort*)pip;
                fixed (byte* pimgout = &imgout[0])
                {
                    byte* outline = pimgout;
                    for (int j = 0; j < h; j++)
                    {
                        for (int i = 0; i < w; i++)
                        {
                            if (*ipline++ >= minThreshold)
                                *outline++ = cmax;
                            else
                                *outline++ = 0;
                        }
                        ipline += LineOffset;
                    }
                }
            }

            // Start of the last row, used to set the top and bottom frame rows in the loop below.
            int index = (h - 1) * w;

            for (int i = 0; i < w; i++)
            {
                imgout[i] = cmax;
                imgout[index + i] = cmax;
            }

            // Last column, used with column 0 to set the left and right frame columns.
            index = w - 1;
            for (int i = 0; i < h; i++)
            {
                imgout[i * w] = cmax;
                imgout[i * w + index] = cmax;
            }

            if (SMOOTH_MASK)
            {
                // The 5x5 pass runs first and its result feeds the 9x9 pass.
                imgout = smoothMask(imgout, w, h, 5, 128);
                imgout = smoothMask(imgout, w, h, 9, 128);
            }

            // Each pass returns a new array that replaces imgout.
            for (int it = 0; it < DILATE; it++)
                imgout = dilate(imgout, w, h);

            return imgout;
        }

        //--------------------------------------------------------------
        // Smoothing algorithm
        private unsafe byte[] smoothMask(byte[] ip, int w, int h, int size, int threshold)
        {
            // Majority-style box filter on a 0/255 map. An output pixel becomes 255 when the
            // integer mean of its size x size window exceeds threshold, else 0, and an n-wide
            // frame (n = size / 2) is forced to 255. Column sums in rowsum move down one row per
            // output row, and a running window sum slides along each row. w and h must be at least
            // size.
            byte cmax = 255;
            int[] rowsum = new int[w];
            int n = size / 2 * 2;
            // An even size returns the input unchanged; an odd one such as 5 gives n = 2.
            if (n == size) //Must be odd size
                return ip;
            else
                n = size / 2; //Recalculate
            int nsqr = size * size;
            // rowplusn = n + 1 is how far back the column that leaves the window lies as it slides
            // right.
            int rowplusn = n + 1;

            int margin = n;
            int xAlfa = n;
            int yAlfa = h - n;
            int wminusn = w - n;

            // ao starts all 0, so only the frame and windows above threshold become 255.
            byte[] ao = new byte[w * h];
            fixed (byte* pip = &ip[0])
            {
                fixed (byte* pao = &ao[0])
                {
                    byte* ipptr = pip;
                    byte* aoptr = pao;

                    for (int i = 0; i < n; i++)
                    {
                        int index = i * w;

                        for (int j = 0; j < w; j++)
                        {
                            aoptr[index + j] = cmax;
                        }
                    }

                    for (int i = h - n; i < h; i++)
                    {
                        int index = i * w;

                        for (int j = 0; j < w; j++)
                        {
                            aoptr[index + j] = cmax;
                        }
                    }

                    for (int i = 0; i < h; i++)
                    {
                        int index = i * w;

                        for (int j = 0; j < n; j++)
                        {
                            aoptr[index + j] = cmax;
                        }

                        for (int j = w - n; j < w; j++)
                        {
                            aoptr[index + j] = cmax;
                        }
                    }

                    // rowsum[i] starts as the sum of column i over rows 0 to size - 1, the window
                    // for output row n.
                    for (int j = 0; j < size; j++)
                    {
                        int idx = j * w;

                        for (int i = 0; i < w; i++)
                        {
                            rowsum[i] += ipptr[i + idx];
                        }
                    }

                    int rsum = 0;

                    int index3 = n * w; // Assume Margin == n
                    for (int i = 0; i < size; i++)
                    {
                        rsum += rowsum[i];
                    }

                    // With 0/255 input and threshold 128, a 5x5 window needs rsum / 25 > 128, i.e.
                    // at least 13 of its 25 pixels at 255; a 9x9 window needs 41 of 81.
                    if ((rsum / nsqr) > threshold)
                    {
                        aoptr[n + index3] = cmax;
                    }

                    for (int i = margin + 1; i < wminusn; i++)
                    {
                        // Sliding one column right adds column i + n and drops column i - n - 1.
                        rsum = rsum + rowsum[i + n] - rowsum[i - rowplusn];

                        if ((rsum / nsqr) > threshold)
                        {
                            aoptr[i + index3] = cmax;
                        }
                    }

                    // Each later output row j adds row j + n to the column sums and removes row j
                    // - n - 1. The rows stop at h - n - 1, where j + n reaches the last row.
                    for (int j = xAlfa + 1; j < yAlfa; j++)
                    {
                        int index1 = j * w;
                        int idx_add = (j - rowplusn) * w;
                        int idx_sub = (j + n) * w;

                        for (int i = 0; i < w; i++)
                        {
                            rowsum[i] = rowsum[i] + ipptr[i + idx_sub] - ipptr[i + idx_add];
                        }

                        // The window sum is rebuilt from the first size columns at the start of
                        // every row, then slid as before.
                        rsum = 0;
                        for (int i = 0; i < size; i++)
                        {
                            rsum += rowsum[i];
                        }

                        if (rsum / nsqr > threshold)
                            aoptr[margin + index1] = cmax;

                        for (int i = margin + 1; i < wminusn; i++)
                        {
                            rsum = rsum + rowsum[i + n] - rowsum[i - rowplusn];
                            if (rsum / nsqr > threshold)
                                aoptr[i + index1] = cmax;
                        }
                    }


                }
            }

            return ao;
        }

        /// <summary>
        /// Writes bkgd into every image pixel whose mask byte is 255 and leaves the rest. The mask
        /// is read as a packed w*h array while the image pointer skips LineOffset padding pixels
        /// after each row, so it needs the layout mask returns.
        /// </summary>
        private unsafe void applyMask(PFImage ip, byte[] imgmask, ushort bkgd)
        {
            byte cmax = 255;
            int w = ip.Size.W;
            int h = ip.Size.H;
            int lw = ip.NumLineDWords;
            int LineOffset = ip.NumLineDWords * 2 - w;

            fixed (byte* pip = &ip.Pixels[0])
            {
                fixed (byte* pimagemask = &imgmask[0])
                {
                    ushort* ipline = (ushort*)pip;
                    byte* outline = pimagemask;
                    for (int j = 0; j < h; j++)
                    {
                        for (int i = 0; i < w; i++)
                        {
                            if (*outline++ == cmax)
                                *ipline++ = bkgd;
                            else
                                ipline++;
                        }
                        ipline += LineOffset;
                    }
                }
            }

        }


        /// <summary>
        /// One pass of 3x3 dilation on a 0/255 map. An interior output pixel is 255 (OFFCOLOR) when
        /// it or any of its eight neighbours is 255 in the input, otherwise 0 (ONCOLOR). It reads
        /// ipd and writes a new array, so the area grows by exactly one pixel per call.
        /// </summary>
        private unsafe byte[] dilate(byte[] ipd, int w, int h)
        {
            bool BOUNDARYSPECIAL = true; //set TRUE if pixels beyond center mask are "out of bounds" an thus to be included 
            byte ONCOLOR = 0;
            byte OFFCOLOR = 255;
            int x, y, z; //indices
            byte[] opd = new byte[w * h];

            fixed (byte* pipd = &ipd[0])
            {
                fixed (byte* popd = &opd[0])
                {
                    byte* ptr_ipd = pipd;
                    byte* ptr_opd = popd;

                    for (y = 1; y < h - 1; y++)
                    {

                        x = y * w;
                        int Up_x = (y - 1) * w;
                        int Down_x = (y + 1) * w;

                        for (z = 1; z < w - 1; z++)
                        {
                            // The ordered tests stop at the first 255 found, and the outcome
                            // equals an OR over all nine pixels.
                            if (ptr_ipd[z + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Down_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Down_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Down_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else
                                ptr_opd[z + x] = ONCOLOR;
                        }
                    }


                    // BOUNDARYSPECIAL is set to true above, so this block runs: every border pixel
                    // of the output becomes 255.
                    if (BOUNDARYSPECIAL)
                    {   //make boundaries OFFCOLOR except if corners
                        y = 0;
                        x = y * w;
                        for (z = 1; z < w - 1; z++)
                            ptr_opd[z + x] = OFFCOLOR;
                        y = h - 1;
                        x = y * w;
                        for (z = 1; z < w - 1; z++)
                            ptr_opd[z + x] = OFFCOLOR;
                        z = 0;
                        for (y = 1; y < h - 1; y++)
                        {
                            x = y * w;
                            ptr_opd[z + x] = OFFCOLOR;
                        }
                        z = w - 1;
                        for (y = 1; y < h - 1; y++)
                        {
                            x = y * w;
                            ptr_opd[z + x] = OFFCOLOR;
                        }
                        // The four corners are written last, so the whole frame ends at 255.
                        z = 0; y = 0;
                        x = y * w;
                        ptr_opd[z + x] = OFFCOLOR;
                        z = 0; y = h - 1;
                        x = y * w;
                        ptr_opd[z + x] = OFFCOLOR;
                        z = w - 1; y = 0;
                        x = y * w;
                        ptr_opd[z + x] = OFFCOLOR;
                        z = w - 1; y = h - 1;
                        x = y * w;
                        ptr_opd[z + x] = OFFCOLOR;
                    }
                    else
                    {  // not yet working
                        y = 0;
                        x = y * w;
                        int Down2_x = (y + 1) * w;
                        for (z = 1; z < w - 1; z++)
                        {
                            if (ptr_ipd[z + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else
                                ptr_opd[z + x] = ONCOLOR;
                        }
                        y = h - 1;
                        x = y * w;
                        int Up_x = (y - 1) * w;
                        for (z = 1; z < w - 1; z++)
                        {
                            if (ptr_ipd[z + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else
                                ptr_opd[z + x] = ONCOLOR;
                        }
                        z = 0;
                        for (y = 1; y < h - 1; y++)
                        {
                            x = y * w;
                            Up_x = (y - 1) * w;
                            Down2_x = (y + 1) * w;
                            if (ptr_ipd[z + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + 1 + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else
                                ptr_opd[z + x] = ONCOLOR;
                        }
                        z = w - 1;
                        for (y = 1; y < h - 1; y++)
                        {
                            x = y * w;
                            Up_x = (y - 1) * w;
                            Down2_x = (y + 1) * w;
                            if (ptr_ipd[z + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Up_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z - 1 + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else if (ptr_ipd[z + Down2_x] == OFFCOLOR)
                                ptr_opd[z + x] = OFFCOLOR;
                            else
                                ptr_opd[z + x] = ONCOLOR;
                        }
                        z = 0; y = 0;
                        x = y * w;
                        int Up_x2 = (y - 1) * w;
                        int Down2_x2 = (y + 1) * w;
                        if (ptr_ipd[z + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + Down2_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + 1 + Down2_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else
                            ptr_opd[z + x] = ONCOLOR;

                        z = 0; y = h - 1;
                        x = y * w;
                        Up_x2 = (y - 1) * w;
                        Down2_x2 = (y + 1) * w;
                        if (ptr_ipd[z + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + 1 + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + Up_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + 1 + Up_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else
                            ptr_opd[z + x] = ONCOLOR;

                        z = w - 1; y = 0;
                        x = y * w;
                        Up_x2 = (y - 1) * w;
                        Down2_x2 = (y + 1) * w;
                        if (ptr_ipd[z + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + Down2_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z - 1 + Down2_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else
                            ptr_opd[z + x] = ONCOLOR;

                        z = w - 1; y = h - 1;
                        x = y * w;
                        Up_x2 = (y - 1) * w;
                        Down2_x2 = (y + 1) * w;
                        if (ptr_ipd[z + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z - 1 + x] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z + Up_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else if (ptr_ipd[z - 1 + Up_x2] == OFFCOLOR)
                            ptr_opd[z + x] = OFFCOLOR;
                        else
                            ptr_opd[z + x] = ONCOLOR;

                    }

                }
            }

            // The returned array is new; ipd is left unchanged.
            return opd;
        }
    }
}
