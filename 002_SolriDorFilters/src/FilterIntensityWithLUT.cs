using System;

namespace SolriDor.Filters
{
    /// <summary>
    /// Base class for filters that remap each 16-bit pixel through a 65536-entry table; the table
    /// starts as the identity.
    /// </summary>
    public abstract class FilterIntensityWithLUT : BaseFilter
    {
        protected readonly UInt16[] _lut;

        /// <summary>Gets the Lookup Table (LUT) used by the filter.</summary>
        public UInt16[] Lut { get { return _lut; } }

        protected FilterIntensityWithLUT()
        {
            _lut = new UInt16[65536];
            for (int j = 0; j < _lut.Length; ++j)
            {
                _lut[j] = (UInt16)j;
            }
        }

        /// <summary>
        /// Maps the Size.W pixels of each line and skips the padding up to the next line, which
        /// starts NumLineDWords dwords further on.
        /// </summary>
        public override unsafe void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            UInt16 i = 0, j = 0;
            uint r = image.HeaderLength;
            ushort LinesCount = image.Size.H;
            ushort LineLength = image.Size.W;

            fixed (byte* bpPixel = image.Pixels)
            {
                UInt16* p = (UInt16*)(bpPixel + r);
                for (i = 0; i < LinesCount; ++i)
                {
                    for (j = 0; j < LineLength; ++j)
                    {
                        *p = _lut[*p];
                        ++p;
                    }
                    p += (image.NumLineDWords << 1) - LineLength;
                }
            }
        }
    }
}
