/*
 * Brightens a 16-bit image with a per-pixel power curve. A copy of the image is processed row by
 * row, and each value above 1 is raised to a power that grows with the value itself. That result
 * is blended with the original value, weighted by a term from the ROI median, and clamped to
 * 65535. The copy's pixels then overwrite the original image's array.
 */
using System;
using System.Xml;

namespace SolriDor.Filters
{
    public unsafe class SGFilter: BaseFilter
    {
        public const String XmlFilterName = "SGFilter";
        public int Mode = 0;
        public double Threshold1 = 1.0;
        public double Threshold2 = 1.0;
        public SGFilter(XmlNodeReader reader)
        {
            this.Threshold1 = getXmlParameter(reader, XmlFilterName, "Threshold1", 1.0);
            this.Threshold2 = getXmlParameter(reader, XmlFilterName, "Threshold2", 1.0);
            // When read from XML, Mode defaults to 1 (square-root curve), while the field default
            // is 0 (log curve).
            this.Mode = (int)getXmlParameter(reader, XmlFilterName, "Mode", 1m);
        }

        public SGFilter(double threshold1, double threshold2, int mode) 
        {
            this.Threshold1 = threshold1;
            this.Threshold2 = threshold2;
            this.Mode = mode;
        }

        public override void ApplyFilter(PFImage image) {            
            PFImage tempImage = new PFImage(image);

            // This is the inverted ROI median. Divided by 100000, it adds at most about 0.66 to
            // the weight of the original value.
            double roi_median = 65535 - tempImage.MedianROI();

            fixed (byte* pt = &tempImage.Pixels[0])
            {
                double res = 0;
                double L = 0;

                if (Mode == 0)
                {
                    L = Math.Log(65535.0);
                }
                else L = Math.Sqrt(65535.0);

                // Pixel data begins after HeaderLength 16-bit words. endLine points at the start
                // of the next row, so the inner loop skips the first and last word of each row.
                UInt16* start = (UInt16*)(pt + image.HeaderLength * 2);
                UInt16* endLine = start;
                endLine = __NextLine16(ref endLine, image.NumLineDWords);
                
                UInt16* end = start;
                end = __MoveLine16(ref end, image.NumLineDWords, (int)image.Size.H);


                while (start < end)
                {                    
                    for (UInt16* j = start + 1; j < endLine - 1; j++)
                    {
                        if (*j > 1)
                        {
                            if (Mode == 0)
                            {
                                // L normalises the exponent. In mode 0, a value of 256 gives log
                                // 256 / log 65535 ≈ 0.5, so 256^0.5 = 16, and the cast truncates
                                // any fraction.
                                res = (UInt16)Math.Pow(*j, Math.Log(*j) / L);
                            }
                            else
                            {
                                res = (UInt16)Math.Pow(*j, Math.Sqrt(*j) / L);
                            }

                            res = res * Threshold1 + *j * ((roi_median / 100000) + Threshold2);

                            if (res < 65535.0)
                            {
                                *j = (UInt16)res;
                            }
                            else *j = (UInt16)65535;
                        }
                    }

                    __NextLine16(ref start, image.NumLineDWords);
                    __NextLine16(ref endLine, image.NumLineDWords);
                }                
            }

            Array.Copy(tempImage.Pixels, image.Pixels, image.Pixels.Length);
          
        }
    }
}
