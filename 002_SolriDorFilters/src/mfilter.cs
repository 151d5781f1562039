/*
 * Runs a 3x3 median filter over a 16-bit image, reading from a copy so that every output uses only
 * original neighbours. On each processed row, the first and last pixels take a 7-value median: the
 * pixel counted twice, plus two neighbours in its own row and three in the next row. The pixels in
 * between take a 9-value median. The first and last rows are never written, so they keep their
 * input values.
 */
using System;
using SolriDor.Filters;
using System.Xml;

namespace SolriDor.Filters
{
    public class MFilter : BaseFilter
    {
        public const string XmlFilterName = "MFilter";
        public int Radius = 1;
        public MFilter(XmlNodeReader reader)
        {
            // Radius is read from the XML parameter named ThresholdLow, default 1.
            Radius = (int)getXmlParameter(reader, XmlFilterName, "ThresholdLow", 1);
        }

        public MFilter(int radius)
        {
            Radius = radius;
        }
        public override unsafe void ApplyFilter(PFImage image)
        {
            UInt16[] tmparr9 = new UInt16[9];
            UInt16[] tmparr7 = new UInt16[7];
            // Writes go to image while reads come from this copy; reading from image itself would
            // feed already-filtered values into later windows.
            PFImage backupImage = new PFImage(image);
            fixed (byte* pback_pixels = &backupImage.Pixels[0])
                fixed (byte* pin_pixels = &image.Pixels[0])
                {
                    // HeaderLength is added to a UInt16 pointer, so it counts 16-bit words, not
                    // bytes.
                    UInt16* pback = ((UInt16*)pback_pixels) + backupImage.HeaderLength;
                    pback = __MoveLine16(ref pback, backupImage.NumLineDWords, 1);

                    UInt16* pin = ((UInt16*)pin_pixels) + image.HeaderLength;
                    pin = __MoveLine16(ref pin, image.NumLineDWords, 1);

                    UInt16* pbackprevline;
                    UInt16* pinprevline;

                    pbackprevline = pback;
                    // pbackprevline ends up one line ahead of pback and serves as the end-of-row
                    // bound for the inner loop.
                    pbackprevline = __NextLine16(ref pbackprevline, backupImage.NumLineDWords);

                    pinprevline = pin;
                    pinprevline = __NextLine16(ref pinprevline, image.NumLineDWords);

                    UInt16* pbackend = pback;
                    // Ends H-2 lines after the starting row, so rows 1 to H-2 are filtered.
                    pbackend = __MoveLine16(ref pbackend, backupImage.NumLineDWords, backupImage.Size.H - 2);

                        while (pback < pbackend)
                        {
                            UInt16* ploopback = pback; // first pixel of line - remember
                            UInt16* ploopin = pin;
                            // Rows are NumLineDWords dwords apart, so stepping by that many UInt32
                            // reaches the same column in the next or previous line.
                            UInt16* plooplast = (UInt16*)((UInt32*)pback + backupImage.NumLineDWords); // first pixel of next line
                            UInt16* ploopfirst = (UInt16*)((UInt32*)pback - backupImage.NumLineDWords); // first pixel of previous line
                            
                            tmparr7[0] = *ploopback;
                            tmparr7[1] = *ploopback;
                            tmparr7[2] = *(ploopback + 1);
                            tmparr7[3] = *(ploopback + 2);
                            tmparr7[4] = *plooplast;
                            tmparr7[5] = *(plooplast+1);
                            tmparr7[6] = *(plooplast + 2);
                            // Index 3 of seven sorted values is the median.
                            Array.Sort(tmparr7);
                            *ploopin++ = tmparr7[3];


                            ploopback++;
                            plooplast++;
                            ploopfirst++;

                            // Stops one pixel before the end bound, leaving the last pixel for the
                            // one-sided window below.
                            while (ploopback < pbackprevline - 1)
                            {
                                tmparr9[0] = *(ploopfirst - 1);
                                tmparr9[1] = *ploopfirst;
                                tmparr9[2] = *(ploopfirst + 1);
                                tmparr9[3] = *(ploopback - 1);
                                tmparr9[4] = *ploopback;
                                tmparr9[5] = *(ploopback + 1);
                                tmparr9[6] = *(plooplast - 1);
                                tmparr9[7] = *plooplast;
                                tmparr9[8] = *(plooplast + 1);
                                // Index 4 of nine sorted values is the median.
                                Array.Sort(tmparr9);
                                *ploopin = tmparr9[4];
                                ploopback++;
                                ploopin++;
                                plooplast++;
                                ploopfirst++;
                            }
                            tmparr7[0] = *ploopback;
                            tmparr7[1] = *ploopback;
                            tmparr7[2] = *(ploopback - 1);
                            tmparr7[3] = *(ploopback - 2);
                            tmparr7[4] = *plooplast;
                            tmparr7[5] = *(plooplast - 1);
                            tmparr7[6] = *(plooplast - 2);
                            Array.Sort(tmparr7);
                            *ploopin = tmparr7[3];

                            // All four pointers advance one line together, so the read and write
                            // positions stay in the same row.
                            __NextLine16(ref pback, backupImage.NumLineDWords);
                            __NextLine16(ref pbackprevline, backupImage.NumLineDWords);
                            __NextLine16(ref pin, image.NumLineDWords);
                            __NextLine16(ref pinprevline, image.NumLineDWords);
                        } 
                }
        }
    }
}
