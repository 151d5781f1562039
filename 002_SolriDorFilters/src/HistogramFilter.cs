using System;
using System.Xml;

namespace SolriDor.Filters
{
    #region Histogram Filter



    /// <summary>
    /// HistogramFilter class used for histogram calculations
    /// </summary>
    public abstract class HistogramFilter : IntensityFilter
    {
        #region Private variables
        /// <summary>
        /// Variable used to store the histogram
        /// </summary>
        protected UInt32[] _histogram;
        protected UInt32 _denominator = 1;
        #endregion


        #region Constructor
        /// <summary>
        /// Constructor used to initialize the histogram
        /// </summary>
        protected HistogramFilter()
        {
            // One bin for each 16-bit value, 65536 in all.
            _histogram = new UInt32[(int)System.UInt16.MaxValue + 1];

            for (int i = 0; (i < _histogram.Length); _histogram[i++] = 0) ;
            _denominator = 1;
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Method used to handle defined lookup table for the Histogram filter property
        /// </summary>
        protected virtual void CalculateLUT()
        {
            // Default table maps the full input range onto the full output range.
            SetImgAdjustmentLUT(100, 0, 65535, 0, 65535, false);
        }
        /// <summary>
        /// ApplyFilter method to apply filter to the current image
        /// </summary>
        /// <param name="image"></param>
        public override unsafe void ApplyFilter(PFImage image)
        {
            // Calculate the histogram first
            CheckApplyFilterInput(image);

            UInt16 line = 0;
            UInt16 offset = 0;
            UInt32 i = image.HeaderLength;
            UInt16 height = image.Size.H;
            UInt16 width = image.Size.W;

            fixed (Byte* ptr = image.Pixels)
            {
                // Here HeaderLength is added as bytes. The pointer starts one value early because
                // the loop pre-increments before reading.
                UInt16* imagePtr = (UInt16*)(ptr + i - (sizeof(UInt16)));
                UInt16* temp = imagePtr;

                for (i = 0; i < _histogram.Length; i++)
                    _histogram[i] = 0;

                // Reads height*width consecutive values, with no gap between rows.
                for (line = 0; line < height; line++)
                {
                    for (offset = 0; offset < width; offset++)
                    {
                        _histogram[*(++temp)]++;
                    }
                }


                // The pixel count must be set before CalculateLUT, which uses it to turn a
                // per-mille share into a pixel count.
                _denominator = (UInt32)height * width;

                CalculateLUT();

                // Now we will apply filter using lookup table generated 
                base.ApplyFilter(image);
            }
        }
        #endregion

    }
    #endregion


    #region Public classes
    /// <summary>
    /// HistogramStretchFilter class used to do the histrogram stretch logic
    /// </summary>
    public class HistogramStretchFilter : HistogramFilter
    {
        #region Public fields
        /// <summary>
        /// XML name of the filter
        /// </summary>
        public const string XmlFilterName = "HistogramStretch";
        /// <summary>
        /// Keep the saturation percentage from the left - same as right: keep
        /// </summary>
        public const int _sauturationKeepOffset = -2;
        /// <summary>
        /// Turn the saturation off from the left - same as right: off
        /// </summary>
        public const int _sauturationTurnOff = -1;
        /// <summary>
        /// Minimum saturation pixel percentage
        /// </summary>
        public const int _sauturationMin = 0;
        /// <summary>
        /// Maximum saturation pixel percentage
        /// </summary>
        public const int _sauturationMax = 1000;
        /// <summary>
        /// Scale factor (mutliplied by 100%)
        /// </summary>
        public const ushort _scaleFactor = 1000;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets saturation percentage from the left, in _scaleFactor
        /// </summary>
        public int SaturationLeft
        {
            get { return _saturationLeft; }
        }

        /// <summary>
        /// Gets saturation percentage from the right, in _scaleFactor
        /// </summary>
        public int SaturationRight
        {
            get { return _saturationRight; }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// saturationLeft
        /// </summary>
        private int _saturationLeft = _sauturationTurnOff;
        /// <summary>
        /// saturationRight
        /// </summary>
        private int _saturationRight = _sauturationTurnOff;
        #endregion


        #region Constructors
        /// <summary>
        /// Histogram stretch filter constructor that does all the initialization process
        /// </summary>
        /// <param name="reader"></param>
        public HistogramStretchFilter(XmlNodeReader reader)
        {
            // SaturatedPixel is a percentage, so 5 becomes 50 per-mille. Any negative value turns
            // the left side off, and the right side always keeps its offset.
            decimal saturatedPixel = BaseFilter.getXmlParameter(reader, XmlFilterName,
                "SaturatedPixel", 5m);

            // Transform from percentage into _scaleFactor
            HistogramStretchFilterInit(
                saturatedPixel < 0 ? _sauturationTurnOff : (int)(saturatedPixel * _sauturationMax / 100),
                _sauturationKeepOffset);
        }

        /// <summary>
        /// Initialization function for histogram filter
        /// </summary>
        /// <param name="saturationLeft"></param>
        /// <param name="saturationRight"></param>
        public void HistogramStretchFilterInit(int saturationLeft, int saturationRight)
        {
            // Each side accepts only -2, -1 or a value from 0 to 1000.
            if (saturationLeft != _sauturationKeepOffset &&
                saturationLeft != _sauturationTurnOff &&
                    Math.Min(Math.Max(saturationLeft, _sauturationMin), _sauturationMax) != saturationLeft)
            {
                throw new ArgumentOutOfRangeException("saturationLeft", saturationLeft,
                    "Should be less than 100% (1.0*_scaleFactor)");
            }

            if (saturationRight != _sauturationKeepOffset &&
                saturationRight != _sauturationTurnOff &&
                    Math.Min(Math.Max(saturationRight, _sauturationMin), _sauturationMax) != saturationRight)
            {
                throw new ArgumentOutOfRangeException("saturationRight", saturationRight,
                    "Should be less than 100% (1.0*_scaleFactor)");
            }

            // Negative codes count as 0. For example 600 and 400 together reach 1000 and are
            // rejected.
            if ((Math.Max(saturationLeft, 0) + Math.Max(saturationRight, 0)) >= _sauturationMax)
            {
                throw new ArgumentOutOfRangeException("The sum of saturationLeft and saturationRight " +
                    "should be less than 100% (1.0*_scaleFactor)");

            }
            _saturationLeft = saturationLeft;
            _saturationRight = saturationRight;
        }

        /// <summary>
        /// Argument constructor for histogram stretch filter
        /// </summary>
        /// <param name="saturationLeft"></param>
        /// <param name="saturationRight"></param>
        public HistogramStretchFilter(int saturationLeft, int saturationRight)
        {
            HistogramStretchFilterInit(saturationLeft, saturationRight);
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Lookup table for histograms
        /// </summary>
        protected override void CalculateLUT()
        {
            // Calculate low/high sum boundaries for UInt16 values
            int lutLen = _histogram.Length;

            int sauturatedPixelLeft = _saturationLeft;
            int sauturatedPixelRight = _saturationRight;

            ushort min = 0x0000;
            ushort max = 0xffff;

            int imin = 0x0000;
            int imax = 0xffff;

            if (_saturationLeft == _sauturationKeepOffset)
                sauturatedPixelLeft = _sauturationMin; // left
            if (_saturationRight == _sauturationKeepOffset)
                sauturatedPixelRight = _sauturationMin; // right

            if (sauturatedPixelLeft >= _sauturationMin)
            {
                // calculate min strech point counting from left
                UInt32 sum;
                // The share is turned into a pixel count: 50 per-mille of 1,000,000 pixels is
                // 50,000.
                UInt32 hili = (UInt32)Math.Round(((double)sauturatedPixelLeft * _denominator) / (double)_sauturationMax);

                // Stops one bin after the bin where the running count first exceeds the limit. The
                // decrement then steps back to that bin, which becomes imin.
                for (imin = 0, sum = 0; (imin <= lutLen) && (sum <= hili); sum += _histogram[imin++]) ;
                imin--;
            }

            if (sauturatedPixelRight >= _sauturationMin)
            {
                // calculate max strech point counting from right
                UInt32 sum;
                UInt32 hili = (UInt32)Math.Round(((double)sauturatedPixelRight * _denominator) / (double)_sauturationMax);

                // Counts down from the top but never below imin, so the two bounds cannot cross.
                for (sum = 0; (imin <= imax) && (sum <= hili); sum += _histogram[imax--]) ;
                imax++;
            }

            // With keep-offset the output bound equals the input bound found, so that side is not
            // moved.
            if (_saturationLeft == _sauturationKeepOffset)
                min = (UInt16)imin;
            if (_saturationRight == _sauturationKeepOffset)
                max = (UInt16)imax;

            SetImgAdjustmentLUT(100, (UInt16)imin, (UInt16)imax, min, max, false);
        }
        #endregion

    }
    #endregion
    #region GammaCorrectionFilter class
    /// <summary>
    /// GammaCorrectionFilter class is used to apply gamma correction to images
    /// </summary>
    public class GammaCorrectionFilter : IntensityFilter
    {
        #region Public Fields
        /// <summary>
        /// Define Gamma limitations
        /// </summary>
        public const ushort gammaMin = 10, gammaMax = 250;
        /// <summary>
        /// XML name of the filter
        /// </summary>
        public const string XmlFilterName = "Gamma";
        /// <summary>
        /// Gamma 
        /// </summary>
        public ushort gamma;
        #endregion
        #region Public Methods
        /// <summary>
        /// gamma correction filter constructor
        /// </summary>
        /// <param name="gamma"></param>
        /// <param name="useWhiteReference"></param>
        public GammaCorrectionFilter(ushort gamma, bool useWhiteReference)
        {
            this.gamma = gamma;

            if (gammaMin > gamma || gamma > gammaMax)
            {
                throw new ArgumentOutOfRangeException("gamma", gamma,
                    string.Format("Must be between {0} and {1}", gammaMin, gammaMax));
            }
            SetImgAdjustmentLUT(gamma, 0, UInt16.MaxValue, 0, UInt16.MaxValue, useWhiteReference);
        }
        /// <summary>
        /// Gamma correction constructor
        /// </summary>
        /// <param name="reader"></param>
        public GammaCorrectionFilter(XmlNodeReader reader)
        {
            // The XML parameter has the same name as the filter and defaults to 100. This
            // constructor always uses the white reference.
            gamma = (ushort)BaseFilter.getXmlParameter(reader, XmlFilterName, XmlFilterName, 100m);

            if (gammaMin > gamma || gamma > gammaMax)
            {
                throw new ArgumentOutOfRangeException("gamma", gamma,
                    string.Format("Must be between {0} and {1}", gammaMin, gammaMax));
            }
            SetImgAdjustmentLUT(gamma, 0, UInt16.MaxValue, 0, UInt16.MaxValue, true);
        }
        #endregion
    }
    #endregion
}
