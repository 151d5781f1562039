using System;
using System.Xml;

namespace SolriDor.Filters {
    /// <summary>
    /// Description of ToneScaleFilter.
    /// </summary>
    public class ToneScaleFilter : BaseFilter {
        /// <summary>Xml filter name.</summary>
        new public const string XmlFilterName = "TSFilter";

        public double Contrast = 5.4;
        public int Brightness = 70;
        public ushort Center = 0;
        public int Mode = 0;   // 0 - normal mode  1 - auto contrast dynamic mode  2 - marked point/line mode

        /// <summary>
        /// LUT covers every 16-bit value for mode 0. LUT1 has 4096 entries, indexed by the log
        /// image values in the other modes.
        /// </summary>
        public int[] LUT = new int[0x10000];
        public int[] LUT1 = new int[0x1000];  // log tone scale LUT

        #region Constructors
        /// <summary>
        /// Primary (Xml) constructor of the toneScale filter.
        /// </summary>
        /// <param name="reader">The reader with the content of this toneScale filter.</param>
        public ToneScaleFilter(XmlNodeReader reader) : base() {
            Contrast = (double)getXmlParameter(reader, XmlFilterName, "Contrast", 5.4);
            Brightness = (int)getXmlParameter(reader, XmlFilterName, "Brightness", 70.0m);
            Center = (ushort)(getXmlParameter(reader, XmlFilterName, "Center", 0.0m));
            Mode = (int)(getXmlParameter(reader, XmlFilterName, "Mode", 0.0m));
        }//eo Xml constructor

        /// <summary>
        /// Primary constructor of the toneScale filter.
        /// </summary>
        /// <param name="contrast">Contrast of the tone scale.</param>
        /// <param name="brightness">Brightness of the tone scale, in percent.</param>
        /// <param name="center">Center of the tone scale used in the marked point/line mode.</param>
        /// <param name="mode">0 - normal mode, 1 - auto contrast dynamic mode, 2 - marked point/line mode.</param>
        public ToneScaleFilter(double contrast, int brightness, int center, int mode) : base() {
            Contrast = contrast;
            Brightness = brightness;
            Center = (ushort)center;
            Mode = mode;
        }//eo primary constructor
        #endregion

        public void CreateLUTLog(double logDecades, double contrast, double center, double brightness) {
            double[] p = new double[5];  // 0 - nothing  1 - white  2 - black  3 - contrast  4 - center

            p[0] = 0.0;
            p[1] = (double)ushort.MaxValue;
            p[2] = (double)0;
            p[3] = contrast;
            p[4] = center;

            // pixelSize is the number of table entries per decade. For example, 4096 / 2 decades
            // gives 2048.
            double pixelSize = (double)0x1000 / logDecades;
            // This is the inverse logistic, ln(100/b - 1). Brightness 50 gives a shift of 0.
            // Values of 0 or 100 or beyond give infinite or NaN shifts.
            double xShift = -pixelSize * 3.0 / 4.0 / p[3] * Math.Log((1.0 / (brightness / 100.0) - 1.0));
            double center1 = center + xShift;

            double diff = p[2] - p[1];

            for (int x = 0 ; x < 0x1000 ; x++) {
                double diffX = x - center1;

                double arg = ((4.0 / 3.0)) * p[3] * diffX / pixelSize;

                // Past |arg| 86 the output is pinned to its limit, which skips Math.Exp for
                // extreme arguments. The curve falls from 65535 at low x to 0 at high x.
                if (arg < -86) {
                    LUT1[x] = (int)p[1];
                } else if (arg > 86) {
                    LUT1[x] = (int)p[2];
                } else {
                    // This is a logistic step, 65535 - 65535 / (1 + e^-arg). At arg 0, that is x
                    // at the shifted center, it gives 32767.
                    LUT1[x] = (int)(p[1] + diff / (1.0 + Math.Exp(-arg)));
                }
            }
        }

        /// <summary>
        /// Create LUT for log tone scale transformation.
        /// </summary>
        public void CreateLUT(ushort imagemean, double dmax, double contrast, double brightness) {
            double[] p = new double[5];  // 0 - nothing  1 - white  2 - black  3 - contrast  4 - center
            p[0] = 0;
            p[1] = (double)ushort.MaxValue;
            p[2] = (double)0;
            p[3] = contrast;
            double diff = p[2] - p[1];
            // This is the same brightness shift as the log version, but measured in decades
            // instead of table entries.
            double xShift = -0.75 / p[3] * Math.Log((1.0 / (brightness / 100.0) - 1.0));
            // Centering on 65535 - mean matches the inversion done per pixel in ApplyFilter.
            p[4] = ushort.MaxValue - imagemean;     // new inverse image

            double center1 = Math.Log10(p[4]) + xShift;

            // Index 0 is set apart because log10(0) is undefined.
            LUT[0] = (int)p[1];
            // The loop stops before 65535, so LUT[65535] keeps its old value, which is 0 on first
            // use. An input pixel of 0 inverts to that index.
            for (int x = 1 ; x < ushort.MaxValue ; x++) {
                double diffX = Math.Log10((double)x) - center1;

                // The slope scales with contrast, and dmax is the decade span.
                double arg = (4.0 / dmax) * p[3] * diffX;

                if (arg < -86) {
                    LUT[x] = (int)p[1];
                } else if (arg > 86) {
                    LUT[x] = (int)p[2];
                } else {
                    LUT[x] = (int)(p[1] + diff / (1.0 + Math.Exp(-arg)));
                }
            }
        }

        /// <summary>
        /// Applies the filter to an image. This filter is applied in place.
        /// </summary>
        /// <param name="image">Image to be filtered.</param>
        public unsafe override void ApplyFilter(PFImage image) {
            double min = 8.0;
            double scale = 1000.0;
            double opt = 500.0;
            double max = 3900.0;

            // All work is done on copies, and the result is copied back into the image only at the
            // end.
            PFImage rect = new PFImage(image);

            PFImage imgTSTemp = new PFImage(rect);
            imgTSTemp.ToLog(2);
            // The median of the linear copy serves as the center in mode 0. In mode 1 it is
            // replaced by the MedianSTD result from the log copy.
            ushort mean = rect.MedianROI();

            if (this.Mode == 0) {
                this.CreateLUT(mean, 3.0, this.Contrast, this.Brightness);
            } else if (this.Mode == 1) {
                double std = 0.0;
                mean = imgTSTemp.MedianSTD(ref std, min, scale, opt, max, 0, 0.0);
                this.CreateLUTLog(2.0, this.Contrast, (double)mean, this.Brightness);
            } else {
                this.CreateLUTLog(2.0, this.Contrast, this.Center, this.Brightness);
            }

            if (this.Mode == 0) {
                fixed (byte* ptr = &rect.Pixels[0]) {
                    ushort* beginPtrLineRow, ptrLineRow, endPtrLineRow;
                    beginPtrLineRow = (ushort*)(ptr + image.HeaderLength * sizeof(ushort));
                    endPtrLineRow = beginPtrLineRow;
                    endPtrLineRow = __NextLine16(ref endPtrLineRow, image.NumLineDWords);
                    ptrLineRow = beginPtrLineRow;
                    ptrLineRow = __MoveLine16(ref ptrLineRow, (ushort)(image.NumLineDWords - 1), (Int32)image.Size.H);
                    while (beginPtrLineRow < ptrLineRow) {
                        for (ushort* cellPtr = beginPtrLineRow ; cellPtr < endPtrLineRow ; ++cellPtr) {
                            // Each pixel is inverted before the lookup, so bright input maps
                            // through the table at a low index.
                            int cell = 65535 - (ushort.MaxValue & *cellPtr);   // new inverse image
                            *cellPtr = (ushort)LUT[cell];
                        }
                        __NextLine16(ref beginPtrLineRow, image.NumLineDWords);
                        __NextLine16(ref endPtrLineRow, image.NumLineDWords);
                    }//eo loop for all rows
                }//eo using unsafe
            } else {
                fixed (byte* ptr = &imgTSTemp.Pixels[0]) {
                    ushort* beginPtrLineRow, ptrLineRow, endPtrLineRow;
                    beginPtrLineRow = (ushort*)(ptr + image.HeaderLength * sizeof(ushort));
                    endPtrLineRow = beginPtrLineRow;
                    endPtrLineRow = __NextLine16(ref endPtrLineRow, image.NumLineDWords);
                    ptrLineRow = beginPtrLineRow;
                    ptrLineRow = __MoveLine16(ref ptrLineRow, (ushort)(image.NumLineDWords - 1), (Int32)image.Size.H);
                    while (beginPtrLineRow < ptrLineRow) {
                        for (ushort* cellPtr = beginPtrLineRow ; cellPtr < endPtrLineRow ; ++cellPtr) {
                            *cellPtr = (ushort)LUT1[*cellPtr];
                        }
                        __NextLine16(ref beginPtrLineRow, image.NumLineDWords);
                        __NextLine16(ref endPtrLineRow, image.NumLineDWords);
                    }//eo loop for all rows
                    // The log copy's data is moved into rect so both modes share the final copy
                    // back into the image.
                    Array.Copy(imgTSTemp.Pixels, rect.Pixels, imgTSTemp.Pixels.Length);
                }//eo using unsafe
            }

            Array.Copy(rect.Pixels, image.Pixels, image.Pixels.Length);
        }//eo ApplyFilter method
    }//eo ToneScaleFilter class
}//eo SolriDor.Filters namespace
