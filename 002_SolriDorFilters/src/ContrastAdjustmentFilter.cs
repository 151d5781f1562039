/*
 * Builds a contrast curve from one value in -100 to 100. It passes the matching limits to
 * SetImgAdjustmentLUT with gamma 100, which makes the curve linear, and the XML constructor always
 * uses the white reference.
 */
using System;
using System.Xml;

namespace SolriDor.Filters
{
    public class ContrastAdjustmentFilter : IntensityFilter
    {
        public const short contrastMin = -100;
        public const short contrastMax = 100;
        public const string XmlFilterName = "Contrast";
        public short contrast;

        public ContrastAdjustmentFilter(short contrast, bool useWhiteReference)
        {
            this.contrast = contrast;
            if (-100 > contrast || contrast > 100)
            {
                throw new ArgumentOutOfRangeException("contrast", contrast,
                                                      String.Format("Must be between {0} and {1}", contrastMin, contrastMax));
            }
            // Negative contrast keeps the input range whole and narrows the output range; -50
            // gives output limits 16383 and 49152.
            if (contrast < 0)
            {
                SetImgAdjustmentLUT(100, 0, UInt16.MaxValue,
                                    (UInt16)(( UInt16.MaxValue * Math.Abs(contrast) ) / 200),
                                    (UInt16)(UInt16.MaxValue - ( ( UInt16.MaxValue * Math.Abs(contrast) ) / 200))
                                    , useWhiteReference);
            }
            else
            {
                // Positive contrast narrows the input range instead, so +50 stretches 16383 to
                // 49152 onto 0 to 65535. A contrast of 0 maps the full range onto itself.
                SetImgAdjustmentLUT(100,
                                    (UInt16)(( UInt16.MaxValue * contrast) / 200),
                                    (UInt16)(UInt16.MaxValue - ( ( UInt16.MaxValue * contrast) / 200)),
                                    0, UInt16.MaxValue,
                                    useWhiteReference);
            }
        }

        /// <exception cref="XmlFilterParserError">Thrown when XML parameters are incorrect or missing.</exception>
        public ContrastAdjustmentFilter(XmlNodeReader reader) :
            this((short)getXmlParameter(reader, XmlFilterName, "Contrast", 0), true)
        {
        }
    }
}
