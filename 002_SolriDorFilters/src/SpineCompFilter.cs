/*
 * Collects image statistics for an intensity filter: a 65536-bin histogram of 16-bit pixels
 * normalized to fractions, with the top Saturation share of the range excluded, plus the minimum
 * and maximum values. LPF smooths a one-dimensional profile with a moving average, and DetectSpine
 * looks for its minima in the second and third quarters of that profile, giving a start and an end
 * index. Saturation and the two weights arrive as integer percentages from XML or the constructor
 * and are kept as fractions.
 */
using System;
using System.Linq;

using SolriDor.Filters;
using SolriDor.Common;
using System.Xml;

namespace SolriDor.Filters
{
    public class SpineCompFilter : SolriDor.Filters.IntensityFilter
    {
        public const string XmlFilterName = "SpineComp";
        /// <summary>
        /// Holds one bin per 16-bit level; BuildHistogram zeroes and refills it on each call.
        /// </summary>
        private double[] histogram = new double[65536];
        private double[] weightdistrib;
        private double _saturation = 0.05;//Melravia Cosmetic specific from xml

        private double _rowweight = 0.5;//Melravia Cosmetic specific from xml
        private double _columnweight = 0.5;//Melravia Cosmetic specific from xml

        //Internal Parameters
        private double image_mean;//1st Moment about 0
        private int spinecenter;

        //Statistics Recording
        private UInt16 maxvalue;
        private UInt16 minvalue;
        private UInt16 meanvalue;
        /// <summary>
        /// Converts a 0 to 100 integer to 0 to 1 double weight
        /// </summary>
        public int Saturation
        {
            // Stored as a fraction; the getter multiplies back and truncates toward zero.
            set { _saturation = value / 100.0; }
            get { return (int)(_saturation * 100.0); }
        }

        public int Rowweight
        {
            set { _rowweight = value / 100.0; }
            get { return (int)(_rowweight * 100.0); }
        }

        public int Columnweight
        {
            set { _columnweight = value / 100.0; }
            get { return (int)(_columnweight * 100.0); }
        }


        //Xml constructor
        public SpineCompFilter(System.Xml.XmlNodeReader reader)
        {
            // Missing XML parameters fall back to 1% saturation and 50% for each weight; the
            // decimal values are truncated to int.
            decimal saturation = getXmlParameter(reader, XmlFilterName, "Saturation", 1);
            decimal colweight = getXmlParameter(reader, XmlFilterName, "ColumnWeight", 50);
            decimal rowweight = getXmlParameter(reader, XmlFilterName, "RowWeight", 50);

            SpineCompFilterInit((int)saturation, (int)colweight, (int)rowweight);
        }

        public void SpineCompFilterInit(int saturation, int columnweight, int rowweight)
        {
            Saturation = saturation;
            Columnweight = columnweight;
            Rowweight = rowweight;

        }

        public SpineCompFilter(int saturation, int colweight, int rowweight)
        {
            SpineCompFilterInit(saturation, colweight, rowweight);
        }

        public double[] LPF(double[] dataarray, int windowsize)
        {
            int i;
            double[] dataout = new double[dataarray.Length];

            for (i = 0; i < dataout.Length; i++)
                dataout[i] = 0;

            // Each output averages dataarray[i-windowsize] up to dataarray[i+windowsize-1], and
            // samples off either end are dropped from both the sum and the count: for windowsize 2
            // at i 0, only indices 0 and 1 are summed and divided by 2. A windowsize of 0 divides
            // 0 by 0 and yields NaN.
            for (i = 0; i < dataarray.Length; i++)
            {
                int norm = windowsize * 2;
                for (int j = i - windowsize; j < i + windowsize; j++)
                {
                    if ((j < 0) || (j > dataarray.Length - 1))
                    {
                        norm--;
                        continue;
                    }
                    dataout[i] += dataarray[j];
                }
                dataout[i] /= norm;
            }
            return dataout;
        }

        public void DetectSpine(double[] runningaverage, int windowsize, ref UInt16 spinestart, ref UInt16 spineend)
        {
            int i;
            UInt16 minmeanvalue = 65535;
            // The start is the smallest value from index Length/4 up to Length/2; the strict
            // comparison keeps the earliest of equal minima, and values at or above 65535 never
            // match, leaving spinestart unchanged.
            for (i = runningaverage.Length / 4; i < runningaverage.Length / 2; i++)
            {
                if (minmeanvalue > runningaverage[i])
                {
                    minmeanvalue = (UInt16)runningaverage[i];
                    spinestart = (UInt16)i;
                }
            }

            minmeanvalue = 65535;
            // The end scans downward from 3*Length/4 to just above Length/2, so ties keep the
            // index nearest the three-quarter point.
            for (i = 3 * runningaverage.Length / 4; i > runningaverage.Length / 2; i--)
            {
                if (minmeanvalue > runningaverage[i])
                {
                    minmeanvalue = (UInt16)runningaverage[i];
                    spineend = (UInt16)i;
                }
            }
        }

        public unsafe void BuildHistogram(byte[] pixels, UInt16 imgwidth, UInt16 imgheight, UInt16 numdwords, int start, int end)
        {
            int i;
            fixed (byte* ptbl = pixels)
            {
                // Pixels are read as 16-bit words from byte 0 of the buffer, with no header offset
                // applied.
                UInt16* pixel = (UInt16*)ptbl;
                UInt16* ptblStart = pixel;
                int left_over = 0;
                int temp = 0;
                // Levels at or above Clip are left out of the histogram; saturation 0.05 gives
                // 65535 - 3276.75, truncated to 62258.
                UInt16 Clip = (UInt16)(65535 - 65535 * _saturation);//Melravia Cosmetic specific


                //Initialize Histogram To 0's
                for (i = 0; i < histogram.Length; i++)
                    histogram[i] = 0.0;

                maxvalue = 0;
                minvalue = 65535;
                // Counts the padding pixels at the end of each row: a row holds numdwords*2
                // pixels, of which imgwidth belong to the image.
                left_over = ((numdwords) * 2) - imgwidth;
                for (ushort x = 0; x < imgheight; x++)
                {
                    for (ushort y = 0; y < imgwidth; y++)
                    {
                        // Columns outside start..end (inclusive) are skipped, but the pointer
                        // still advances to keep the row aligned.
                        if ((y < start) || (y > end))
                        {
                            pixel++;
                            continue;
                        }

                        var svalue = *pixel;

                        // The minimum and maximum include clipped pixels.
                        if (svalue>maxvalue)
                            maxvalue = svalue;
                        if (svalue < minvalue)
                            minvalue = svalue;

                        if(svalue<Clip)
                        {
                            histogram[svalue] += 1;
                            temp++;
                        }  

                        pixel++;
                    }
                    //Move to next row, taking care of last pixel
                    pixel += left_over;
                }
                // Stores half the spread between the maximum and the minimum.
                meanvalue = (UInt16)((maxvalue - minvalue) / 2);



                // Divides by the count of pixels below Clip so the bins sum to 1; when no pixel is
                // below Clip, each bin becomes 0/0, which is NaN.
                for (i = 0; i < histogram.Length; i++)
                    histogram[i] = histogram[i] / temp;

            }
        }
    }
}
