/*
 * After the base flat-field step, turns the gain and offset calibration images, and the line-bias
 * table when there is one, into versions that are constant down each column. For each column it
 * averages the rows from the first calibration segment's top to the last segment's bottom. It then
 * writes that average into every row of CorrectedImageOutline. Mask rectangles that do not span
 * the outline's full height are dropped, and everything is stored back before
 * AfterExecuteIteration.
 */
using System;
using System.Collections;

namespace SolriDor.Filters
{
    public class TDIFlatFieldCorrectionFilter : FlatFieldCorrectionFilter
    {
        public const string XmlFilterName = "TDIFlatFieldCorrectionFilter";

        public override unsafe void ExecuteIteration(PFImage[] images)
        {
            base.ExecuteIteration(images);

            bool isLineBias = LineBiasSegments != null;

            PFImage gain = (PFImage) GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN);
            PFImage offset = (PFImage) GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET);
            var lineBias = isLineBias ? (int[,])GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS) : null;
            var mask = (ArrayList) GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK);

            uint gHeaderLength = gain.HeaderLength;
            uint oHeaderLength = offset.HeaderLength;
            ushort gNumLineDWords = gain.NumLineDWords;
            ushort oNumLineDWords = offset.NumLineDWords;
            byte[] gPixels = gain.Pixels;
            byte[] oPixels = offset.Pixels;

            // Only the Y limits of this rectangle are read below; the column loops run over all
            // imgW columns from column 0.
            Rectangle16 rcBiasSegment = new Rectangle16();
            rcBiasSegment.X1 = CorrectedImageOutline.X1;
            rcBiasSegment.Y1 = CalibrationSegments[0].Y1;
            rcBiasSegment.X2 = CorrectedImageOutline.X2;
            rcBiasSegment.Y2 = CalibrationSegments[CalibrationSegments.Length - 1].Y2;

            ushort imgW = images[0].Size.W;
            ushort biasH = (ushort) (rcBiasSegment.Y2 - rcBiasSegment.Y1 + 1);
            ushort lbLen = isLineBias ? (ushort)LineBiasSegments.Length : (ushort)0;

            // Per-column sums, which are later turned into averages in place. offs is signed
            // because offset pixels are read as short.
            var bias = new uint[imgW];
            var offs = new int[imgW];
            var lbuf = new int[lbLen];
            Array.Clear(bias, 0, bias.Length);
            Array.Clear(offs, 0, offs.Length);
            Array.Clear(lbuf, 0, lbuf.Length);

            fixed (byte* fgPixels = gPixels, foPixels = oPixels)
            fixed (uint* fbias = bias)
            fixed (int* foffs = offs)
            {
                byte* bpGain = fgPixels + gHeaderLength;

                ushort* bp;
                ushort* p = (ushort*) bpGain;
                p = MoveLine16(ref p, gNumLineDWords, rcBiasSegment.Y1);
                ushort* sep;
                sep = (ushort*) bpGain;
                sep = MoveLine16(ref sep, gNumLineDWords, rcBiasSegment.Y2);

                short* bpo;
                short* to = (short*) (foPixels + oHeaderLength);

                uint* b = fbias;
                uint* bEnd = b + imgW;
                int* o = foffs;

                to = (short*) MoveLine16(ref to, oNumLineDWords, rcBiasSegment.Y1);

                // Sums rows Y1 to Y2 inclusive, matching the biasH divisor; rows 10 to 29 give
                // biasH 20.
                while (p <= sep)
                {
                    for (bp = p, bpo = to, b = fbias, o = foffs; b < bEnd; ++bp, ++bpo, ++b, ++o)
                    {
                        *b += *bp;
                        *o += *bpo;
                    }
                    NextLine16(ref p, gNumLineDWords);
                    NextLine16(ref to, oNumLineDWords);
                }
                // Integer division truncates, so a sum of 1003 over 10 rows gives 100.
                for (b = fbias, o = foffs; b < bEnd; ++b, ++o)
                {
                    *b /= biasH;
                    *o /= biasH;
                }

                p = (ushort*) bpGain;
                p = MoveLine16(ref p, gNumLineDWords, CorrectedImageOutline.Y1);
                sep = (ushort*) bpGain;
                sep = MoveLine16(ref sep, gNumLineDWords, CorrectedImageOutline.Y2);

                to = (short*) (foPixels + oHeaderLength);
                to = (short*) MoveLine16(ref to, oNumLineDWords, CorrectedImageOutline.Y1);

                // Afterwards every outline row holds the same value in a given column, for both
                // gain and offset.
                while (p <= sep)
                {
                    for (bp = p, bpo = to, b = fbias, o = foffs; b < bEnd; ++bp, ++bpo, ++b, ++o)
                    {
                        *bp = (ushort) *b;
                        *bpo = (short) *o;
                    }
                    NextLine16(ref p, gNumLineDWords);
                    NextLine16(ref to, oNumLineDWords);
                }
            }

            // Each line-bias entry is averaged over the same segment rows and copied into every
            // outline row. lbLen is 0 without line bias, so the loop is skipped.
            for (int i = 0; i < lbLen; i++)
            {
                for (int j = rcBiasSegment.Y1; j <= rcBiasSegment.Y2; j++)
                {
                    lbuf[i] += lineBias[i, j];
                }
                lbuf[i] /= biasH;
                for (int j = CorrectedImageOutline.Y1; j <= CorrectedImageOutline.Y2; j++)
                {
                    lineBias[i, j] = lbuf[i];
                }
            }

            // A rectangle is kept only if it runs from row 0 to the outline height minus one;
            // outline rows 5 to 104 keep rectangles with Y1 0 and Y2 99. i steps back after
            // RemoveAt so that the element sliding into slot i is checked too.
            for (int i = 0; i < mask.Count; i++)
            {
                var rect = (Rectangle16) mask[i];
                if (rect.Y1 != 0 || rect.Y2 != (CorrectedImageOutline.Y2 - CorrectedImageOutline.Y1))
                {
                    mask.RemoveAt(i);
                    i--;
                }
            }

            // Line bias is stored back only when it was read, matching the null case above.
            if (isLineBias)
            {
                SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS, lineBias);
            }
            SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN, gain);
            SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET, offset);
            SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK, mask);

            AfterExecuteIteration();
        }

        public TDIFlatFieldCorrectionFilter(CalibrationStorage calibrationStorage, ushort reconstructionAreaSize) 
            : base(calibrationStorage, reconstructionAreaSize)
        {
            // InitializeFilter runs here only when the runtime type is exactly this class, not a
            // subclass of it.
            if (GetType() == typeof (TDIFlatFieldCorrectionFilter))
            {
                InitializeFilter();
            }
        }
    }
}
