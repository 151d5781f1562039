namespace SolriDor.Filters
{
    using SolriDor.Common;

    /// <summary>
    /// This filter allows image flipping along the vertical and/or horizontal axes.
    /// 
    /// This is a fast filter that uses direct unsigned (unsafe) access to the
    /// image data.
    /// 
    /// The original image is not preserved.
    /// </summary>
    /// <seealso cref="SolriDor.Filters.Filter"/>
    public class FlipImageFilter : BaseFilter
    {		
        private readonly bool _horz;
        private readonly bool _vert;

        /// <summary>
        /// The default constructor for <see cref="SolriDor.Filters.FlipImageFilter"/>.
        /// </summary>
        /// <param name="horz">
        /// Flip the image horizontaly? Passing true here will flip the image.
        /// </param>
        /// <param name="vert">
        /// Flip the image verticaly? Passing true here will flip the image.
        /// </param>
        public FlipImageFilter(bool horz, bool vert)
        {
            _horz = horz;
            _vert = vert;
        }

        /// <summary>
        /// Flips the image in place: each line is mirrored when horizontal flipping is on, and
        /// lines are swapped top to bottom when vertical flipping is on.
        /// </summary>
        public override unsafe void ApplyFilter(PFImage image)
        {
            CheckApplyFilterInput(image);
            ushort width = image.Size.W;
            ushort height = image.Size.H;
            ushort numLineDWords = image.NumLineDWords;
            int stride = numLineDWords << 2;
            fixed (byte* pPixels = image.Pixels)
            {
                byte* pFirst = pPixels + image.HeaderLength;
                if (_horz)
                {
                    for (int y = 0; y < height; y++)
                        FlipLine_16(pFirst + y * stride, width);
                }
                if (_vert)
                {
                    for (int top = 0, bottom = height - 1; top < bottom; top++, bottom--)
                        ExchangeLines(pFirst + top * stride, pFirst + bottom * stride, numLineDWords);
                }
            }
        }

        /// <summary>
        /// Flip the line horizontally.
        /// </summary>
        /// <param name="pLine1"></param>
        /// <param name="width"></param>
        private static unsafe void FlipLine_16(byte* pLine1, ushort width) {
            ushort temp;
            ushort* pData1 = (ushort*)pLine1, pData2 = (ushort*)((short*)pLine1 + (width - 1));

            ushort i = 0;
            while(i < (width >> 1)) {
                temp = *pData1;
                *pData1 = *pData2;
                *pData2 = temp;

                i++;
                pData1++;
                pData2--;
            }
        }
        /// <summary>
        /// Swaps two lines as 32-bit units. The count is in dwords, so any padding at the end of a
        /// line is swapped too.
        /// </summary>
        private static unsafe void ExchangeLines(byte* pLine1, byte* pLine2, ushort numImgDWords) {
            uint temp;
            uint* pData1 = (uint*)pLine1, pData2 = (uint*)pLine2;

            ushort i = 0;
            while(i < numImgDWords) {
                temp = *pData1;
                *pData1 = *pData2;
                *pData2 = temp;

                i++;
                pData1++; pData2++;
            }
        }
    } // FlipImageFilter
}
