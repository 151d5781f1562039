/*
 * Repairs defective columns in a 16-bit image held in the Pixels buffer, and writes the image out
 * as TIFF, JPEG or PNG. RemoveBlemish2, RemoveBlemish3, RemoveLineBlemish and Blemishcorrection
 * take a per-column array in which a positive entry marks column i as defective. They then walk
 * the rows through unsafe ushort pointers, moving between rows with the line helpers and
 * NumLineDWords. RemoveBlemish2 and RemoveBlemish3 interpolate across a run of marked columns,
 * LineBlemish and Stitch rebuild a column from the pixels around it, and Blemishcorrection hands
 * marked columns to a gradient mask filter or to Stitch. STDev measures how far pixels in a
 * rectangle spread about a given mean. The save methods check the image and their arguments, and
 * leave the encoding to __WriteTiff or __WriteGdi.
 */
#define USE_STORAGE
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using SolriDor.Filters;

namespace SolriDor.Filters
{
    public partial class PFImage : MarshalByRefObject
    {
        /// <summary>
        /// Returns the root mean square difference between avgain and the pixels of rows from to to
        /// - 1 and columns start to end - 1, which is the standard deviation when avgain is their
        /// mean. If the rectangle holds no pixels, k stays 0 and the result is 0/0, which is NaN.
        /// </summary>
        public unsafe double STDev(double avgain, ushort start, ushort end, ushort from, ushort to)
        {
            double sum = 0, diff = 0;
            int k = 0;

            // Together with the end >= start check below, this keeps end - start below Size.W.
            if (Math.Abs(end - start) >= Size.W)
                throw new ArgumentOutOfRangeException(" invalid trim size");
            if (NumBitsPerPixel != 16)
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            if (end < start)
                throw new ArgumentOutOfRangeException(" invalid parameters");
            // to may equal Size.H because rows stop before row to.
            if (to < from || to > Size.H)
                throw new ArgumentOutOfRangeException(" invalid parameters");

            fixed (byte* pImage = &Pixels[0])
            {

                // pImage also indicates the first line in image data
                ushort* pLine = (ushort*)pImage + HeaderLength;
                // pHead starts one row width past pLine and moves in step with it, so pHead -
                // (Size.W - end) equals pLine + end, the exclusive right bound of each row's
                // columns.
                ushort* pWork, pHead, pTail = pHead = pLine + Size.W;

                pWork = pLine;

                // move to first line to process
                __MoveLine16(ref pLine, NumLineDWords, from);
                __MoveLine16(ref pHead, NumLineDWords, from);

                // end limits
                __MoveLine16(ref pWork, NumLineDWords, to);

                k = 0;
                // Visits rows from up to to - 1.
                while (pLine < pWork)
                {
                    // Example: start 10 and end 20 visit columns 10 to 19 of each row, ten pixels.
                    for (ushort* pPixel = pLine + start; pPixel < pHead - (Size.W - end); pPixel++)
                    {
                        diff = (avgain - *pPixel);
                        sum += diff * diff;
                        k++;
                    }
                    __NextLine16(ref pLine, NumLineDWords);
                    __NextLine16(ref pHead, NumLineDWords);
                }
            }
            // Population form: the sum of squares is divided by the pixel count k, not by k - 1.
            return Math.Sqrt(sum / k);
        }
        /// <summary>
        /// Interpolates across runs of positive entries in blemish, treating each index as a
        /// column. Only indices 1 to blemish.Length - 2 are examined as the first column of a run.
        /// Rows 1 to Size.H - 2 are processed so that every anchor pixel has a row above and below
        /// it. When scramble is true, the corrected span on each row is then randomly permuted.
        /// </summary>
        public unsafe void RemoveBlemish2(double[] blemish, int biasPL, int biasPR, int biasCL, int biasCR, bool scramble)
        {
            int leftoffset = 0, rightoffset = 0;
            // Fixed seed: for a given blemish length, the low-bit noise written below is the same
            // on every call.
            Random randomize = new Random(128);
            byte[] buffer = new byte[blemish.Length];
            randomize.NextBytes(buffer);
            for (int i = 1; i < blemish.Length - 1; i++)
            {
                if (blemish[i] > 0)
                {
                    // Entries above 1 carry their own anchor distances: the quotient by 256 is the
                    // left offset and the remainder is the right offset. Example: 515 gives left 2
                    // and right 3.
                    if (blemish[i] > 1)
                    {
                        leftoffset = (int)(blemish[i] / 256);
                        rightoffset = (int)(blemish[i] % 256);
                    }
                    else
                    {
                        // Entries in (0, 1] use the bias pairs, chosen by position. With Size.W
                        // 1000 the cut is 2 * 990 / 3 = 660, so columns below 660 take biasPL and
                        // biasPR and the rest take biasCL and biasCR.
                        if (i < (2 * (Size.W - 10)) / 3)
                        {
                            leftoffset = biasPL;
                            rightoffset = biasPR;
                        }
                        else
                        {
                            leftoffset = biasCL;
                            rightoffset = biasCR;
                        }
                    }

                    // Pixels is pinned for each run so the pointers stay valid while the rows are
                    // rewritten.
                    fixed (byte* pImage = &Pixels[0])
                    {
                        ushort* pLine = (ushort*)(pImage + HeaderLength);
                        ushort* pHeadPixel, pTailPixel, pLeftPixel, pRightPixel;
                        ushort* pWork = pLine;

                        // Processing runs from row 1 up to, but not including, row Size.H - 1.
                        pLine = __MoveLine16(ref pLine, NumLineDWords, 1);
                        pWork = __MoveLine16(ref pWork, NumLineDWords, Size.H - 1);
                        ushort* pLeftUpper, pLeftLower, pRightUpper, pRightLower;
                        int k = 0;
                        // runlength counts the positive entries that directly follow i. A run of
                        // three marked columns starting at i gives 2, so pTailPixel lands on the
                        // last marked column.
                        for (int j = i + 1; j < blemish.Length; j++)
                        {
                            if (blemish[j] <= 0)
                                break;
                            k++;
                        }
                        int runlength = k;
                        // When the offset would pass column 0, the left anchor becomes column i
                        // itself.
                        if ((i - leftoffset) < 0)
                            leftoffset = 0;
                        // Near the right edge the run is cut to end one column before the last
                        // and the right anchor is the last column.
                        if ((i + runlength + rightoffset) >= Size.W)
                        {
                            runlength = Size.W - i - 2;
                            rightoffset = 1;
                        }
                        // One pass per row, with anchors at columns i - leftoffset and i +
                        // runlength + rightoffset.
                        while (pLine < pWork)
                        {
                            pHeadPixel = pLine + i;
                            pTailPixel = pLine + i + runlength;
                            pLeftPixel = pHeadPixel - leftoffset;
                            pRightPixel = pTailPixel + rightoffset;
                            pLeftUpper = pLeftLower = pLeftPixel;
                            pRightUpper = pRightLower = pRightPixel;
                            pLeftUpper = __PrevLine16(ref pLeftUpper, NumLineDWords);
                            pRightUpper = __PrevLine16(ref pRightUpper, NumLineDWords);
                            pLeftLower = __NextLine16(ref pLeftLower, NumLineDWords);
                            pRightLower = __NextLine16(ref pRightLower, NumLineDWords);
                            Int32 q = 0;
                            // Slope per column between the two anchors, each anchor taken as the
                            // mean of its own pixel and the pixels directly above and below it.
                            // Example: anchor means of 1000 and 1600 that are six columns apart
                            // give a slope of 100.
                            double dataFactor = ((*pRightPixel + *pRightUpper + *pRightLower) / 3.0 - (*pLeftUpper + *pLeftPixel + *pLeftLower) / 3.0) / (pRightPixel - pLeftPixel);
                            // The line starts from the left anchor pixel alone, not from its
                            // three-pixel mean, and rises by dataFactor per column.
                            double rightLower = *pLeftPixel;
                            // Rewrites every pixel from the left anchor up to, but not including,
                            // the right anchor; the left anchor itself is written with q = 0. With
                            // a left pixel of 1000 and the slope above, the values are 1000, 1100,
                            // ..., 1500 before the noise step.
                            while (pLeftPixel < pRightPixel)
                            {
                                double pLevel = q * dataFactor + rightLower;

                                // Clamps to the ushort range. After the cast, the low four bits
                                // are replaced by a byte from the seeded buffer: 1100 (0x44C)
                                // keeps 0x440 and gains a value from 0 to 15.
                                if (pLevel > 65535)
                                    pLevel = 65535;
                                if (pLevel < 0)
                                    pLevel = 0;
                                *pLeftPixel = (ushort)pLevel;
                                *pLeftPixel &= 0xfff0;
                                *pLeftPixel |= (ushort)(buffer[q] & 0xf);
                                pLeftPixel++;
                                pLeftUpper++;
                                pLeftLower++;
                                pRightUpper++;
                                pRightLower++;
                                q++;
                            }
                            __NextLine16(ref pLine, NumLineDWords);
                        }
                        // Shuffles the pixels of each row from the left anchor up to the right
                        // anchor, exclusive, using the offsets and run length left over from the
                        // interpolation pass. This pass ends one row earlier, before row Size.H -
                        // 2.
                        if (scramble == true)
                        {
                            pLine = (ushort*)(pImage + HeaderLength);
                            pWork = pLine;
                            pLine = __MoveLine16(ref pLine, NumLineDWords, 1);
                            pWork = __MoveLine16(ref pWork, NumLineDWords, Size.H - 2);
                            // One slot per pixel from pLeftPixel up to pRightPixel: leftoffset +
                            // runlength + rightoffset.
                            ushort[] lineData = new ushort[leftoffset + runlength + rightoffset];
                            while (pLine < pWork)
                            {
                                pHeadPixel = pLine + i;
                                pTailPixel = pLine + i + runlength;
                                pLeftPixel = pHeadPixel - leftoffset;
                                pRightPixel = pTailPixel + rightoffset;
                                int q = 0;
                                while (pLeftPixel < pRightPixel)
                                {
                                    lineData[q] = *pLeftPixel;
                                    pLeftPixel++;
                                    q++;
                                }
                                // Shuffle returns a new permuted array, which replaces lineData
                                // for this row.
                                lineData = Shuffle<ushort>(lineData);
                                pLeftPixel = pHeadPixel - leftoffset;
                                pRightPixel = pTailPixel + rightoffset;
                                q = 0;
                                while (pLeftPixel < pRightPixel)
                                {
                                    *pLeftPixel = lineData[q];
                                    pLeftPixel++;
                                    q++;
                                }
                                __NextLine16(ref pLine, NumLineDWords);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Repairs each positive column with one of two methods, chosen by position. Columns below
        /// two thirds of Size.W - 10 get the same three-row interpolation and low-bit noise as
        /// RemoveBlemish2, using biasPR as the anchor distance. The remaining columns get a level
        /// shift of the three columns to their left, and then a copy from the next column. Entry
        /// values above 1 are not decoded here.
        /// </summary>
        public unsafe void RemoveBlemish3(double[] blemish, int biasPL, int biasPR, int biasCL, int biasCR, bool scramble)
        {
            int leftoffset = 0, rightoffset = 3;
            Random randomize = new Random(128);
            byte[] buffer = new byte[blemish.Length];
            randomize.NextBytes(buffer);
            for (int i = 1; i < blemish.Length - 1; i++)
            {
                if (blemish[i] > 0)
                {
                    if (i < (2 * (Size.W - 10)) / 3)
                    {
                        leftoffset = biasPL;
                        rightoffset = biasPR;
                        fixed (byte* pImage = &Pixels[0])
                        {
                            ushort* pLine = (ushort*)(pImage + HeaderLength);
                            ushort* pHeadPixel, pTailPixel, pLeftPixel, pRightPixel;
                            ushort* pWork = pLine;

                            pLine = __MoveLine16(ref pLine, NumLineDWords, 1);
                            pWork = __MoveLine16(ref pWork, NumLineDWords, Size.H - 1);
                            ushort* pLeftUpper, pLeftLower, pRightUpper, pRightLower;
                            int k = 0;
                            for (int j = i + 1; j < blemish.Length; j++)
                            {
                                if (blemish[j] <= 0)
                                    break;
                                k++;
                            }
                            int runlength = k;
                            if ((i - leftoffset) < 0)
                                leftoffset = 0;
                            if ((i + runlength + rightoffset) >= Size.W)
                            {
                                runlength = Size.W - i - 2;
                                rightoffset = 1;
                            }
                            while (pLine < pWork)
                            {
                                pHeadPixel = pLine + i;
                                pTailPixel = pLine + i + runlength;
                                // Both anchors sit rightoffset columns from the run: with biasPR
                                // 3, the left anchor is column i - 3 and the right anchor is three
                                // columns past the last marked column.
                                pLeftPixel = pHeadPixel - rightoffset;
                                pRightPixel = pTailPixel + rightoffset;
                                pLeftUpper = pLeftLower = pLeftPixel;
                                pRightUpper = pRightLower = pRightPixel;
                                pLeftUpper = __PrevLine16(ref pLeftUpper, NumLineDWords);
                                pRightUpper = __PrevLine16(ref pRightUpper, NumLineDWords);
                                pLeftLower = __NextLine16(ref pLeftLower, NumLineDWords);
                                pRightLower = __NextLine16(ref pRightLower, NumLineDWords);
                                Int32 q = 0;
                                // Same three-row anchor means and slope as in RemoveBlemish2.
                                double dataFactor = ((*pRightPixel + *pRightUpper + *pRightLower) / 3.0 - (*pLeftUpper + *pLeftPixel + *pLeftLower) / 3.0) / (pRightPixel - pLeftPixel);
                                double rightLower = *pLeftPixel;
                                while (pLeftPixel < pRightPixel)
                                {
                                    double pLevel = q * dataFactor + rightLower;

                                    if (pLevel > 65535)
                                        pLevel = 65535;
                                    if (pLevel < 0)
                                        pLevel = 0;
                                    *pLeftPixel = (ushort)pLevel;
                                    *pLeftPixel &= 0xfff0;
                                    *pLeftPixel |= (ushort)(buffer[q] & 0xf);
                                    pLeftPixel++;
                                    pLeftUpper++;
                                    pLeftLower++;
                                    pRightUpper++;
                                    pRightLower++;
                                    q++;
                                }
                                __NextLine16(ref pLine, NumLineDWords);
                            }
                        }
                    }
                    else
                    {

                        fixed (byte* pImage = &Pixels[0])
                        {
                            // remember is the width of each of two column groups, columns i - 6 to
                            // i - 4 and columns i - 3 to i - 1. Column i must be at least 6 for
                            // both groups to stay within the row.
                            int remember = 3;
                            ushort* pLine = (ushort*)(pImage + HeaderLength);
                            ushort* pWork = pLine;
                            pLine = __MoveLine16(ref pLine, NumLineDWords, 1);
                            pWork = __MoveLine16(ref pWork, NumLineDWords, Size.H - 1);
                            // For rows 1 to Size.H - 2, shifts the level of the three columns left
                            // of i, then overwrites column i with its right neighbour, column i +
                            // 1.
                            while (pLine < pWork)
                            {
                                ushort* pLeftMM = pLine + i - 2 * remember;
                                ushort* pLeftGB = pLine + i - remember;
                                ushort* pCurrent = pLine + i;
                                double gbVal = 0, mmVal = 0;
                                // gbVal sums columns i - 6 to i - 4 and mmVal sums columns i - 3
                                // to i - 1; both become means below.
                                for (int k = 0; k < remember; k++)
                                {
                                    gbVal += pLeftMM[k];
                                    mmVal += pLeftGB[k];
                                }
                                mmVal /= remember;
                                gbVal /= remember;
                                int j = 0;
                                // Shifts each of columns i - 3 to i - 1 by gbVal - mmVal so that
                                // their mean level matches the three columns before them. Example:
                                // means of 1000 and 1200 lower each of the three pixels by 200,
                                // clamped to 0..65535.
                                while (j < remember)
                                {
                                    double y = (*pLeftGB + (gbVal - mmVal));
                                    if (y < 0) y = 0;
                                    if (y > 65535) y = 65535;
                                    *pLeftGB = (ushort)y;
                                    j++;
                                    // Steps one ushort, two bytes, to the next column.
                                    pLeftGB = (ushort*)((byte*)pLeftGB + 2);
                                }
                                *pCurrent = *((ushort*)((byte*)pCurrent + 2));
                                __NextLine16(ref pLine, NumLineDWords);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a random permutation as a new array and leaves the input unchanged. Each element
        /// is keyed by a distinct random int, redrawn on collision because SortedList rejects
        /// duplicate keys, and the values are read back in key order. This Random has no fixed
        /// seed, unlike the noise source in RemoveBlemish2.
        /// </summary>
        static T[] Shuffle<T>(T[] OriginalArray)
        {
            SortedList sortedList = new SortedList();
            Random randomize = new Random();
            for (int i = 0; i <= OriginalArray.GetUpperBound(0); i++)
            {
                var toSort = randomize.Next();
                while (sortedList.ContainsKey(toSort))
                    toSort = randomize.Next();
                sortedList.Add(toSort, OriginalArray[i]);
            }

            T[] randomArray = new T[OriginalArray.Length];
            sortedList.Values.CopyTo(randomArray, 0);
            return randomArray;
        }
        /// <summary>
        /// For each positive entry i, runs LineBlemish on every column from max(0, i - bias) up to
        /// min(i + bias, Size.W) - 1, passing size as both the window height and the horizontal
        /// reach. Example: i = 50 with bias 2 repairs columns 48 to 51.
        /// </summary>
        public void RemoveLineBlemish(double[] blemish, int size, int mode, int bias)
        {
            for (int i = 0; i < blemish.Length; i++)
            {
                if (blemish[i] > 0)
                {
                    Math.Min(i, bias);
                    Math.Min(Size.W - i, bias);
                    for (int k = Math.Max(0, i - bias); k < Math.Min(i + bias, Size.W); k++)
                    {
                        LineBlemish((ushort)k, size, mode, size);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces every pixel of column linenum, row by row, with a value taken from a window
        /// around it that leaves out column linenum entirely. The window spans up to bias columns
        /// on each side and size / 2 rows above and below, cut short at the image edges. Mode 0
        /// writes the window median. Mode 1 first tames outliers, then takes the median along the
        /// row, column or diagonal profile whose values vary least. Any other mode leaves the
        /// pixels unchanged.
        /// </summary>
        public unsafe void LineBlemish(ushort linenum, int size, int mode, int bias)
        {
            fixed (byte* pImage = &Pixels[0])
            {
                Random randomize = new Random();
                ushort* pLine = (ushort*)pImage + HeaderLength;
                ushort* pWork = pLine + Size.W;
                ushort* pWorkEnd = pLine;
                // Shortens the horizontal reach near the edges: for column 1 with bias 5, biasLeft
                // is 1, so only column 0 is read on the left.
                int biasLeft = Math.Min((int)linenum, bias);
                int biasRight = Math.Min((int)Size.W - linenum, bias);
                pWorkEnd = __MoveLine16(ref pWorkEnd, NumLineDWords, Size.H);
                int i = 0;
                while (pLine < pWorkEnd)
                {
                    // The window covers rows i - biasy to i + biasx - 1. Example: size 5 allows at
                    // most 2 each way, so row 0 uses rows 0 and 1 and row 10 uses rows 8 to 11.
                    int biasy = Math.Min(i, size / 2);
                    int biasx = Math.Min(Size.H - i, size / 2);
                    ushort* pCurrent = pLine + linenum;
                    ushort* pHead = pCurrent;
                    pHead = __MoveBackLine16(ref pHead, NumLineDWords, biasy);
                    ushort* pTail = pCurrent;
                    pTail = __MoveLine16(ref pTail, NumLineDWords, biasx);
                    // Each window row yields biasLeft + biasRight pixels, the inclusive span minus
                    // column linenum, so the buffer holds exactly one value per window pixel.
                    // buffer keeps raster order for mode 1, and bufferCopy is sorted to find the
                    // median.
                    int[] buffer = new int[(biasLeft + biasRight) * (biasx + biasy)];
                    int[] bufferCopy = new int[(biasLeft + biasRight) * (biasx + biasy)];
                    int j = 0;

                    while (pHead < pTail)
                    {
                        for (ushort* pPixel = pHead - biasLeft; pPixel <= (pHead + biasRight); pPixel++)
                        {
                            if (pPixel != pHead)
                            {
                                buffer[j] = *pPixel;
                                bufferCopy[j++] = *pPixel;
                            }
                        }
                        __NextLine16(ref pHead, NumLineDWords);
                    }
                    Array.Sort(bufferCopy);
                    // Upper median: with 20 values this is the eleventh smallest, at index 10.
                    ushort value = (ushort)(bufferCopy[buffer.Length / 2]);

                    if (mode == 0)
                    {
                        *pCurrent = value;
                        buffer = null;
                        bufferCopy = null;
                    }
                    else if (mode == 1)
                    {
                        // itembuffer is indexed [column, row] and filled in the raster order of
                        // buffer. Values above 1.5 times the median or below half of it are
                        // replaced by the median: with a median of 1000, both 1600 and 400 become
                        // 1000 and 1200 is kept. When the median is 0, all values are kept as they
                        // are.
                        int[,] itembuffer = new int[(biasLeft + biasRight), (biasx + biasy)];
                        int current = 0;
                        for (int index1 = 0; index1 < biasx + biasy; index1++)
                        {
                            for (int index2 = 0; index2 < (biasLeft + biasRight); index2++)
                            {
                                if (value != 0)
                                {
                                    if ((double)buffer[current] / (double)value > 1.5 || (double)buffer[current] / (double)value < 0.5)
                                        itembuffer[index2, index1] = value;
                                    else
                                        itembuffer[index2, index1] = buffer[current];
                                }
                                else
                                    itembuffer[index2, index1] = buffer[current];
                                current++;
                            }
                        }
                        // Four direction profiles: sum1 holds the integer mean of each window row,
                        // sum2 the integer mean of each window column, sum3 the values down the
                        // diagonal from the top-left, and sum4 the values down the diagonal that
                        // starts at the rightmost column.
                        double std1 = 0, std2 = 0, std3 = 0, std4 = 0;
                        int[] sum1 = new int[(biasx + biasy)];
                        for (int index1 = 0; index1 < (biasx + biasy); index1++)
                        {
                            int index2;
                            for (index2 = 0; index2 < (biasLeft + biasRight); index2++)
                            {
                                sum1[index1] += itembuffer[index2, index1];
                            }
                            sum1[index1] /= index2;
                        }
                        std1 = CalcSTD(sum1);
                        int[] sum2 = new int[(biasLeft + biasRight)];
                        for (int index1 = 0; index1 < (biasLeft + biasRight); index1++)
                        {
                            int index2;
                            for (index2 = 0; index2 < (biasx + biasy); index2++)
                            {
                                sum2[index1] += itembuffer[index1, index2];
                            }
                            sum2[index1] /= index2;
                        }
                        std2 = CalcSTD(sum2);
                        int diagonal = 0;
                        int[] sum3 = new int[(biasLeft + biasRight)];
                        for (int index2 = 0; index2 < (biasLeft + biasRight); index2++)
                        {
                            // The diagonal stops at the last window row. If there are more columns
                            // than rows, the remaining entries stay 0 and count in the profile's
                            // spread; the same holds for sum4.
                            sum3[index2] = itembuffer[index2, diagonal];
                            diagonal++;
                            if (diagonal >= (biasx + biasy))
                                break;
                        }
                        std3 = CalcSTD(sum3);
                        diagonal = 0;
                        int[] sum4 = new int[(biasLeft + biasRight)];
                        for (int index2 = (biasLeft + biasRight) - 1; index2 >= 0; index2--)
                        {
                            sum4[index2] = itembuffer[index2, diagonal];
                            diagonal++;
                            if (diagonal >= (biasx + biasy))
                                break;
                        }
                        std4 = CalcSTD(sum4);

                        // The profile with the smallest spread wins, and its upper median becomes
                        // the pixel. Ties go to rows first, then columns, then the right-starting
                        // diagonal, then the left-starting one.
                        double minstd1 = Math.Min(std1, std2);
                        double minstd2 = Math.Min(std3, minstd1);
                        double minstd3 = Math.Min(std4, minstd2);
                        if (minstd3 == std1)
                        {
                            Array.Sort(sum1);
                            *pCurrent = (ushort)(sum1[sum1.Length / 2]);
                        }
                        else if (minstd3 == std2)
                        {
                            Array.Sort(sum2);
                            *pCurrent = (ushort)(sum2[sum2.Length / 2]);
                        }
                        else if (minstd3 == std4)
                        {
                            Array.Sort(sum4);
                            *pCurrent = (ushort)(sum4[sum4.Length / 2]);
                        }
                        else
                        {
                            Array.Sort(sum3);
                            *pCurrent = (ushort)(sum3[sum3.Length / 2]);
                        }
                    }
                    __NextLine16(ref pLine, NumLineDWords);
                    __NextLine16(ref pWork, NumLineDWords);
                    i++;
                }
            }
        }
        /// <summary>
        /// Population standard deviation of the values, truncated to an int. Example: {10, 20, 30}
        /// has mean 20 and variance 200/3, and returns 8.
        /// </summary>
        private int CalcSTD(int[] buffer)
        {
            double average = 0;
            double std = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                average += buffer[i];
            }
            average /= buffer.Length;
            for (int i = 0; i < buffer.Length; i++)
            {
                std += (buffer[i] - average) * (buffer[i] - average);
            }
            return ((int)Math.Sqrt(std / buffer.Length));
        }
        /// <summary>
        /// Corrects only the columns whose blemish entry is exactly 1; other positive values are
        /// ignored. windowsize must be 1 to 10, and blemish must not be null. Each marked column
        /// becomes a full-height, one-column rectangle. All of these rectangles are gathered into
        /// arrayRect first, and each filter receives this complete list alongside its own column. A
        /// failure on one column is swallowed, and the loop moves on to the next column.
        /// </summary>
        public void Blemishcorrection(double[] blemish, int windowsize, BlemishCorrection mode)
        {
            Rectangle16 Rect;
            ArrayList arrayRect = new ArrayList();
            if (windowsize < 1 || windowsize > 10)
                throw new ArgumentOutOfRangeException("window size is invalid ");
            if (blemish == null)
                throw new NullReferenceException(" blemish array cannot be null ");
            // parent carries the image size to the filter.
            Size16 parent;
            parent.W = Size.W;
            parent.H = Size.H;
            for (int i = 0; i < blemish.Length; i++)
            {
                if (blemish[i] == 1)
                {
                    Rect.X1 = (ushort)i;
                    Rect.Y1 = 0;
                    Rect.X2 = (ushort)i;
                    Rect.Y2 = (ushort)(Size.H - 1);
                    arrayRect.Add(Rect);
                }
            }
            if (mode == BlemishCorrection.Gradient)
            {
                for (int i = 0; i < blemish.Length; i++)
                {
                    if (blemish[i] == 1)
                    {
                        Rect.X1 = (ushort)i;
                        Rect.Y1 = 0;
                        Rect.X2 = (ushort)i;
                        Rect.Y2 = (ushort)(Size.H - 1);
                        try
                        {
                            GradientDefectMaskFilter filter = new GradientDefectMaskFilter(Rect, (ushort)windowsize, null, arrayRect, parent);
                            filter.ApplyFilter(this);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            if (mode == BlemishCorrection.Median)
            {
                // Median mode: for entries from index 3 to blemish.Length - 2 that equal 1, Stitch
                // repairs column i + 1 alone, reading windowsize neighbours on each side.
                for (int i = 3; i < blemish.Length - 1; i++)
                {
                    if (blemish[i] == 1)
                    {
                        try
                        {
                            Stitch((ushort)(i + 1), (ushort)(i + 1), windowsize);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces columns start..end of every row by the median of the nonzero pixels found up to
        /// windowsize columns on either side of them (Blemishcorrection's median mode).
        /// </summary>
        public unsafe void Stitch(ushort start, ushort end, int windowsize)
        {
            if (NumBitsPerPixel != 16)
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            // end must lie inside the row; neighbours beyond either edge are simply not sampled.
            if (end < start || end >= Size.W || windowsize < 1)
                throw new ArgumentOutOfRangeException(" invalid parameters");
            // Each step k adds at most two samples, one on each side, so 2 * windowsize slots are
            // enough.
            ushort[] window = new ushort[windowsize * 2];
            fixed (byte* pb = &Pixels[0])
            {
                ushort* pLine = (ushort*)pb + HeaderLength;
                // NextLine16 advances pLine by one row after every row, including rows skipped by
                // continue.
                for (int row = 0; row < Size.H; row++, NextLine16(ref pLine, NumLineDWords))
                {
                    int n = 0;
                    for (int k = 1; k <= windowsize; k++)
                    {
                        // Samples alternate left and right while moving outward; zero pixels and
                        // positions outside the row are skipped.
                        if (start - k >= 0 && pLine[start - k] != 0) window[n++] = pLine[start - k];
                        if (end + k < Size.W && pLine[end + k] != 0) window[n++] = pLine[end + k];
                    }
                    // A row with no usable neighbour is left unchanged.
                    if (n == 0) continue;
                    Array.Sort(window, 0, n);
                    // window[n / 2] is the upper median. Example: neighbours 10 and 30 on the left
                    // and 20 on the right give 20; with four values, the third smallest is used.
                    for (int x = start; x <= end; x++) pLine[x] = window[n / 2];
                }
            }
        }
        /// <summary>
        /// Samples 2 * windowsize + 1 pixels on a line through pImage, skipping zeros, and returns
        /// the sum of absolute differences between consecutive kept samples; weight receives their
        /// mean. degree 0 reads along the row, 45 and 135 read along the two diagonals, and any
        /// other value reads a vertical line. With fewer than two nonzero samples, both results are
        /// 0. Example: samples 100, 0, 110, 105 keep 100, 110, 105, giving 15 and a weight of 105.
        /// </summary>
        private unsafe double CalculateGradient(ushort* pImage, ref double weight, int windowsize, int degree, ushort numlinedwords)
        {
            ushort* pCurrent = pImage;
            int current;
            int deg;
            int distance = 0;
            double outlierscolsum = 0.0, outlierCount = 0.0, weights = 0.0;
            weight = 0.0;
            double[] windowBuffer = new double[(windowsize * 2) + 1];
            // deg starts at the window length and drops by one for each zero pixel, ending as the
            // count of stored samples.
            deg = windowBuffer.Length;

            fixed (double* pWindow = &windowBuffer[0])
            {
                double* pWindowIndex = pWindow;
                if (degree == 0)
                {
                    // Starts windowsize pixels to the left so that the window is centred on
                    // pImage.
                    pCurrent -= windowsize;
                    for (current = 0; current < ((windowsize * 2) + 1); current++)
                    {
                        if (*pCurrent > 0)
                            *pWindowIndex++ = *pCurrent++;
                        else
                        {
                            deg--;
                            pCurrent++;
                        }
                    }
                }
                else
                {
                    if (degree == 45)
                        distance = 1;
                    if (degree == 135)
                        distance = -1;
                    // Moves windowsize lines forward, shifting by -distance per line, to reach one
                    // end of the line. The sampling loop then walks back with +distance per line,
                    // through pImage, to the other end.
                    for (current = 0; current < windowsize; current++)
                    {
                        pCurrent -= distance;
                        pCurrent = __NextLine16(ref pCurrent, numlinedwords);
                    }
                    for (current = 0; current < ((windowsize * 2) + 1); current++)
                    {
                        if (*pCurrent > 0)
                            *pWindowIndex++ = *pCurrent;
                        else
                            deg--;
                        pCurrent += distance;
                        __PrevLine16(ref pCurrent, numlinedwords);
                    }
                }
                if (deg < 2)
                {
                    outlierscolsum = 0.0;
                    weight = 0.0;
                }
                else
                {
                    // Only the first deg slots were written, and they are packed without gaps.
                    for (current = 0; current < deg; current++)
                    {
                        if (current > 0)
                        {
                            outlierscolsum += Math.Abs(windowBuffer[current] - windowBuffer[current - 1]);
                        }
                        weights += windowBuffer[current];
                    }
                    weight = weights / deg;
                }
            }
            return outlierscolsum;
        }
        /// <summary>
        /// Creates or overwrites path and writes it at 10416 pixels per meter. type must be exactly
        /// "TIFF" or "JPG"; any other value leaves an empty file.
        /// </summary>
        public void SaveToFile(string path, string type)
        {
        
            using (FileStream TifffileStream = File.Create(path))
            {
                if (type ==  "TIFF")
                    SaveToTiff(TifffileStream, 10416, 10416);
            
                if (type == "JPG")
                    SaveToJpg(TifffileStream, 10416, 10416);
           
                TifffileStream.Close();
            }
        }

        /// <summary>
        /// Writes the image uncompressed through __WriteTiff with no extra tags. An invalid image,
        /// a null stream or a zero resolution is rejected with InvalidOperationException before
        /// anything is written.
        /// </summary>
        public void SaveToTiff(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY)
        {
            if (!IsValid("this"))
                throw new InvalidOperationException("PFImage is not valid.");
            if (filestream == null)
                throw new InvalidOperationException("Stream not initialized");
            if (pixelsPerMeterX == 0)
                throw new InvalidOperationException("Pixels per meter X cannot be null");
            if (pixelsPerMeterY == 0)
                throw new InvalidOperationException("pixels per meter Y cannot be null");

            double units = 0.0254; // convert the values to be per inch, since bitmapsource uses an inch tyep scale 
            // Example: 10416 pixels per meter times 0.0254 gives about 264.6 dpi.
            double xdpi = pixelsPerMeterX * units;
            double ydpi = pixelsPerMeterY * units;
            // Rows are NumLineDWords x 4 bytes apart, so rows padded to a 4-byte boundary are
            // handled; 16-bit images are written as 16-bit gray, others as 8-bit gray.
            __WriteTiff(filestream, xdpi, ydpi, BitMiracle.LibTiff.Classic.Compression.NONE, null);

        }
        /// <summary>
        /// Quality 100, with rgb false.
        /// </summary>
        public void SaveToJpg(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY)
        {
            SaveToJpg(filestream, pixelsPerMeterX, pixelsPerMeterY, 100, false);
        }
        /// <summary>
        /// Same as SaveToJpg at quality 100, with rgb set to true.
        /// </summary>
        public void SaveToJpgRGB(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY)
        {
            SaveToJpg(filestream, pixelsPerMeterX, pixelsPerMeterY, 100, true);
        }
        /// <summary>
        /// Runs the same checks as SaveToTiff, then encodes through __WriteGdi at the given
        /// quality.
        /// </summary>
        public unsafe void SaveToJpg(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY, int quality, bool rgb)
        {
            if (!IsValid("this"))
                throw new InvalidOperationException("PFImage is not valid.");
            if (filestream == null)
                throw new InvalidOperationException("Stream not initialized");
            if (pixelsPerMeterX == 0)
                throw new InvalidOperationException("Pixels per meter X cannot be null");
            if (pixelsPerMeterY == 0)
                throw new InvalidOperationException("pixels per meter Y cannot be null");

            double xdpi = pixelsPerMeterX;
            double ydpi = pixelsPerMeterY;
            // JPEG holds 8 bits a sample: 16-bit pixels keep their high byte, gray or RGB alike.
            __WriteGdi(filestream, xdpi, ydpi, ImageFormat.Jpeg, quality);
        }
        /// <summary>
        /// Runs the same checks and dpi conversion as SaveToTiff, then encodes PNG through
        /// __WriteGdi.
        /// </summary>
        public void SaveToPng(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY)
        {
            if (!IsValid("this"))
                throw new InvalidOperationException("PFImage is not valid.");
            if (filestream == null)
                throw new InvalidOperationException("Stream not initialized");
            if (pixelsPerMeterX == 0)
                throw new InvalidOperationException("Pixels per meter X cannot be null");
            if (pixelsPerMeterY == 0)
                throw new InvalidOperationException("pixels per meter Y cannot be null");

            double units = 0.0254; // convert the values to be per inch, since bitmapsource uses an inch tyep scale 
            double xdpi = pixelsPerMeterX * units;
            double ydpi = pixelsPerMeterY * units;
            // System.Drawing writes 8 bits a sample: 16-bit pixels keep their high byte.
            __WriteGdi(filestream, xdpi, ydpi, ImageFormat.Png, 100);
        }
        /// <summary>
        /// Writes an uncompressed TIFF as SaveToTiff does. For 16-bit images it also adds the kV,
        /// mA and mS strings in tags 1090 to 1092, along with the application, taginfo and
        /// imagesource strings in the SOFTWARE, IMAGEDESCRIPTION and MODEL tags and a date.
        /// </summary>
        public void SaveToTiffWithTag(Stream filestream, uint pixelsPerMeterX, uint pixelsPerMeterY, string application, string imagesource, string kV, string mA, string mS, string taginfo)
        {
            if (!IsValid("this"))
                throw new InvalidOperationException("PFImage is not valid.");
            if (filestream == null)
                throw new InvalidOperationException("Stream not initialized");
            if (pixelsPerMeterX == 0)
                throw new InvalidOperationException("Pixels per meter X cannot be null");
            if (pixelsPerMeterY == 0)
                throw new InvalidOperationException("pixels per meter Y cannot be null");

            double units = 0.0254; // convert the values to be per inch, since bitmapsource uses an inch tyep scale 
            double xdpi = pixelsPerMeterX * units;
            double ydpi = pixelsPerMeterY * units;
            // The metadata is attached only to 16-bit images; 8-bit images are written with no
            // tags.
            Action<BitMiracle.LibTiff.Classic.Tiff> tags = null;
            if (NumBitsPerPixel == 16)
                tags = tif =>
                {
                    // LibTiff accepts SetField on an unknown tag number only after that tag is
                    // registered, so the three custom ASCII fields are merged in first.
                    tif.MergeFieldInfo(new[] {
                        new BitMiracle.LibTiff.Classic.TiffFieldInfo((BitMiracle.LibTiff.Classic.TiffTag)1090, -1, -1, BitMiracle.LibTiff.Classic.TiffType.ASCII, BitMiracle.LibTiff.Classic.FieldBit.Custom, true, false, "kV"),
                        new BitMiracle.LibTiff.Classic.TiffFieldInfo((BitMiracle.LibTiff.Classic.TiffTag)1091, -1, -1, BitMiracle.LibTiff.Classic.TiffType.ASCII, BitMiracle.LibTiff.Classic.FieldBit.Custom, true, false, "mA"),
                        new BitMiracle.LibTiff.Classic.TiffFieldInfo((BitMiracle.LibTiff.Classic.TiffTag)1092, -1, -1, BitMiracle.LibTiff.Classic.TiffType.ASCII, BitMiracle.LibTiff.Classic.FieldBit.Custom, true, false, "mS") }, 3);
                    tif.SetField((BitMiracle.LibTiff.Classic.TiffTag)1090, kV);
                    tif.SetField((BitMiracle.LibTiff.Classic.TiffTag)1091, mA);
                    tif.SetField((BitMiracle.LibTiff.Classic.TiffTag)1092, mS);
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.SOFTWARE, application);
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.COPYRIGHT, "(c) Melvoria 2015");
                    // DATETIME holds the local long date string from the moment the tags are set.
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.DATETIME, DateTime.Now.ToLongDateString());
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGEDESCRIPTION, taginfo);
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.MAKE, "Melvoria");
                    tif.SetField(BitMiracle.LibTiff.Classic.TiffTag.MODEL, imagesource);
                };
            __WriteTiff(filestream, xdpi, ydpi, BitMiracle.LibTiff.Classic.Compression.NONE, tags);
        }

    }
}
