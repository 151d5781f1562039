using System;
using System.Linq;
using System.Xml;

namespace SolriDor.Filters
{
    /// <summary>Intensity filter.</summary>
    /// <remarks>Increases image intensity in image areas specified by <c>low</c> and <c>high</c>
    /// parameters based on the value of the <c>gamma</c> parameter.</remarks>
    /// <remarks>Produces high image contrast in the areas between <c>low</c> and <c>high</c> intensity
    /// levels; decreases contrast elsewhere.</remarks>
    public class IntensityFilter : FilterIntensityWithLUT
    {
        public const string XmlFilterName = "IntensityFilter";

        /// <summary>Gets or sets the Gamma correction factor.</summary>
        public UInt16 gamma;

        /// <summary>Gets or sets the Low contrast limit value.</summary>
        public UInt16 low;

        /// <summary>Gets or sets the High contrast limit value.</summary>
        public UInt16 high;

        /// <summary>Gets or sets the value corresponding to image black in the filter histogram.</summary>
        public UInt16 minimum;

        /// <summary>Gets the value corresponding to the image white in the filter histogram.</summary>
        public UInt16 maximum;

        protected IntensityFilter()
        {
        }

        public IntensityFilter(UInt16 gamma, UInt16 low, UInt16 high, bool useWhiteReference)
        {
            SetImgAdjustmentLUT(gamma, low, high, 0, UInt16.MaxValue, useWhiteReference);
        }

        /// <exception cref="XmlFilterParserError">Thrown when XML parameters are incorrect or missing.</exception>
        public IntensityFilter(XmlNodeReader reader)
        {
            gamma = (UInt16)getXmlParameter(reader, XmlFilterName, "Gamma", 70);
            low = (UInt16)getXmlParameter(reader, XmlFilterName, "Low", 0);
            high = (UInt16)getXmlParameter(reader, XmlFilterName, "High", 65535);
            SetImgAdjustmentLUT(gamma, low, high, 0, UInt16.MaxValue, true);
        }

        public IntensityFilter(XmlNodeReader reader, bool useminmax)
        {
            gamma = (UInt16)getXmlParameter(reader, XmlFilterName, "Gamma", 70);
            low = (UInt16)getXmlParameter(reader, XmlFilterName, "Low", 0);
            high = (UInt16)getXmlParameter(reader, XmlFilterName, "High", 65535);
            minimum = (UInt16)getXmlParameter(reader, XmlFilterName, "Min", 0);
            maximum = (UInt16)getXmlParameter(reader, XmlFilterName, "Max", 65535);

            if (useminmax)
                SetImgAdjustmentLUT(gamma, low, high, minimum, maximum, true);
            else
                SetImgAdjustmentLUT(gamma, low, high, 0, UInt16.MaxValue, true);
        }

        public IntensityFilter(UInt16 gamma, UInt16 low, UInt16 high, UInt16 min, UInt16 max)
        {
            SetImgAdjustmentLUT(gamma, low, high, min, max, true);
        }

        /// <summary>
        /// Builds the table: inputs below hi map to minVal, a power curve with exponent gamma/100
        /// covers the middle, and everything above maps to maxVal.
        /// </summary>
        protected void SetImgAdjustmentLUT(UInt16 gamma, UInt16 low, UInt16 high, UInt16 minVal, UInt16 maxVal, bool useWhiteReference)
        {
            // All three checks come before any division, so h, vv and g are never zero.
            if (high <= low)
                throw new ArgumentOutOfRangeException("high", "Cannot be smaller than or equal to low");
            if (maxVal <= minVal)
                throw new ArgumentOutOfRangeException("maxVal", "Cannot be smaller than or equal to minVal");
            if (gamma == 0)
                throw new ArgumentNullException("gamma");

            // Gamma is given in hundredths, so 70 means an exponent of 0.7 and 100 gives a
            // straight line.
            double g  = gamma / 100.0;
            double rg = 1.0 / g;
            double h  = high - low;
            double vv = maxVal - minVal;
            // f is chosen so that f times h, raised to g, equals vv; the curve therefore spans
            // exactly minVal to maxVal across low..high.
            double f  = Math.Pow(vv, rg) / h;

            // newHigh - calculated based on the low-to-high area
            UInt16 hi = (UInt16)(useWhiteReference ? Math.Max(0, Math.Floor(high - Math.Pow(vv, rg) / f)) : low);
            // newLow - based on the low-to-high area
            UInt16 lo = (UInt16)(useWhiteReference ? high : Math.Min(_lut.Length - 1, Math.Ceiling(low + Math.Pow(vv, rg) / f)));

            int i = 0;
            for (; i < hi; ++i)
                _lut[i] = minVal;

            // The white-reference curve is anchored at maxVal at high and bends the other way from
            // the non-reference curve, which is anchored at minVal at low.
            if(useWhiteReference){
                // this is A) the middle curvy part and B) the part between hi, low
                for (; i <= lo; ++i)
                    _lut[i] = (UInt16)(maxVal - Math.Pow(f * (high - i), g));
            } else {
                // this is part of the middle curvy part -- the greater-than-low part
                for (; i < lo; ++i)
                    _lut[i] = (UInt16)(minVal + Math.Pow(f * (i - low), g));
            }

            for (; i < _lut.Length; ++i)
                _lut[i] = maxVal;
        }
    }
}
