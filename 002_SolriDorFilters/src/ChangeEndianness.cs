/*
 * Swaps the two bytes of each 16-bit sample in place, walking the data after the header one 32-bit
 * word at a time for Size.H rows of NumLineDWords words; only Image16bit images are accepted.
 */
using System;

namespace SolriDor.Filters
{
    public class ChangeEndianness : BaseFilter
    {
        public override unsafe void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            if (image.Mode != ImageMode.Image16bit)
                throw new ArgumentException("only 16 bit is supported", "image.Mode");

            var offset = image.HeaderLength;
            var line_uint32 = image.NumLineDWords;
            var h = image.Size.H;

            fixed (byte* pixels_start = image.Pixels)
            {
                var p = (uint*)(pixels_start + offset);
                var pixels_end = p + h * line_uint32;
                while (p < pixels_end)
                {
                    *p = ((*p & 0xFF000000) >> 8) | ((*p & 0x00FF0000) << 8) | ((*p & 0x0000FF00) >> 8) | ((*p & 0x000000FF) << 8);
                    p++;
                }
            }
        }
    }
}
