/*
 * Filters, statistics and geometry changes for a 16-bit image whose pixels sit in a byte buffer
 * after a header, in lines NumLineDWords DWORDs long that are walked by pointer with the helpers
 * __MoveLine16, __NextLine16 and __PrevLine16. Replace, Shift, ApplyCorrection, Offset, ToLog and
 * ToLogP rewrite pixels in place. Trimm and Remove build a new buffer and then swap the buffer,
 * size, line stride and header length together, leaving the header length at 0. The Average
 * overloads reduce the image to one value per column, LPF and DF filter such arrays, and
 * TrimmBoarder chains Average, LPF and a threshold search into a call to Trimm. MedianSTD,
 * MedianSTDFCR and MedianROI reduce the pixels to a median; the first two work from a 1024-bin
 * histogram of pixels whose 3x3 standard deviation falls between two thresholds, and use nextPeak
 * and nextValley to set aside a low peak of that histogram.
 */
namespace SolriDor.Filters
{
    using System;

    /// <summary>
    /// Used for doing transformations on a PF image
    /// </summary>
    public partial class PFImage : MarshalByRefObject
    {
        #region Methods

        /// <summary>
        /// Replaces a specified value with another (useful for filtering)
        /// </summary>
        /// <param name="find">Value to look for</param>
        /// <param name="replace">Value with which to replace</param>
        public unsafe void Replace(ushort find, ushort replace)
        {
            // Only 16 bits per pixel are handled, because the walk below reads and writes the
            // buffer as ushort values.
            if (NumBitsPerPixel != 16)
            {
                throw new InvalidOperationException("Fill: only 16bit images supported");
            }

            fixed (byte* iPixelStart = &this.Pixels[(0)])
            {
                // Pixel data starts HeaderLength bytes into the buffer here, and the pointer is
                // then reinterpreted as ushort so each step moves by one 16-bit pixel.
                byte* pPreview = iPixelStart + HeaderLength;

                ushort* pMove = (ushort*)pPreview;
                ushort* lineEnd = (ushort*)pPreview;

                // The end comes from __MoveLine16 with the stride NumLineDWords and Size.H lines,
                // and the loop touches every ushort between start and end, not only the first
                // Size.W of each line.
                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, Size.H);

                while (pMove < lineEnd)
                {
                    if (*pMove == find)
                    {
                        *pMove = replace;
                    }

                    pMove++;
                }
            }
        }


            /// <summary>
        /// Takes an array passing filter set by the parameters
        /// </summary>
        /// <param name="dataarray">a data array</param>
        /// <param name="windowsize">The averaging type</param>
        /// <returns>a smoothed array</returns>
        public double[] LPF(double[] dataarray, int windowsize)
        {
                int i;
                int LPFDivisor;
                // Each output[i] is the mean of dataarray[k] for k from i - windowsize up to i +
                // windowsize - 1, so the window holds 2 * windowsize samples and reaches one
                // further left than right.
                double[] output = new double[dataarray.Length];

                //Initialize data

                for (i = 0; i < output.Length; i++)
                {
                    output[i] = 0.0;
                }


                //loop through data array
                for (i = 0; i < dataarray.Length; i++)
                {
                    // The divisor starts at the full window and drops by one for every index
                    // outside the array, so values near the edges average only the samples that
                    // exist. Example: windowsize 2 and i 0 give k = -2, -1, 0, 1; two are out, so
                    // output[0] = (d[0] + d[1]) / 2. With windowsize 0 the inner loop does not run
                    // and every output is 0 / 0, which is NaN.
                    LPFDivisor = 2 * windowsize;
                    for (int k = i - windowsize; k < i + windowsize; k++)
                    {
                        if (k < 0 || k > dataarray.Length - 1)
                            LPFDivisor = LPFDivisor - 1;
                        else
                            output[i] = output[i] + dataarray[k];
                    }
                    output[i] = output[i] / LPFDivisor;
                }
                return output;
        }

        /// <summary>
        /// Take an array and passes its derivative n times.
        /// </summary>
        /// <param name="dataarray">data array</param>
        /// <param name="derivativepass">number of times to take the derivative</param>
        /// <returns>filtered array</returns>
        public double[] DF(double[] dataarray, int derivativepass)
        {
            int i;
            // The result has the input's length; the last slot is never written by the loop and
            // keeps its 0.
            double[] output = new double[dataarray.Length];

            // An empty input skips the loop and comes back empty, and a single value gives {0}.
            for (i = 1; i < output.Length; i++)
            {
                output[i - 1] = dataarray[i] - dataarray[i - 1];
            }

            // The count is lowered before the test, so a derivativepass of 1, 0 or any negative
            // number gives exactly one difference pass.
            derivativepass--;

            // Every pass adds one more trailing 0. The zero padding from the pass before is left
            // out of the next difference: {1,4,9} gives {3,5,0} and then {2,0,0}.
            if (derivativepass > 0 && output.Length > 0)
            {
                // The recursion works only on the first Length - 1 values, the real differences,
                // and its result is copied back over them, so the trailing zero stays in place.
                double[] inner = new double[output.Length - 1];
                Array.Copy(output, inner, inner.Length);
                inner = DF(inner, derivativepass);
                Array.Copy(inner, output, inner.Length);
            }

            return output;
        }

        /// <summary>
        /// trimms the image left or right leaving an defined offset from the boarder
        /// </summary>
        /// <param name="isblack">Whether or not the background is black or white</param>
        /// <param name="trimleft">a value indicating whether to trim from the left or right</param>
        /// <param name="offset">the horiztonal amount to scan for the boarder</param>
        /// <param name="border">remaining width to include from the trimmed boarder</param>
        public void TrimmBoarder(bool isblack, bool trimleft, ushort offset, ushort border)
        {
            int i;
            double line_profile_threshold;
            double min = 65535d;
            double max = 0d;

            // Both limits are checked against the width before any work, and the scans below start
            // from offset inside the profile.
            if (border > this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" TrimmBoarder: border cannot be bigger than the image ");
            }

            if (offset > this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" TrimmBoarder: Offset cannot be bigger than the image ");
            }

            // Average(0, 0, 100) gives one value per column: the sum over rows 100 to Size.H -
            // 101, divided by the rows used and inverted as 65535 minus the mean where positive.
            // Column 0 is excluded there and stays 0.
            double[] lineprofile = Average(0, 0, 100);

            // A moving mean of 40 samples (20 to each side, see LPF) smooths the profile before
            // the threshold is derived from it.
            lineprofile = LPF(lineprofile, 20);
            //Find the Edge of the phantom

            for (i = 1; i < lineprofile.Length; i++)
            {
                // The search starts at index 1, so the first smoothed value takes no part in min
                // and max.
                if (lineprofile[i] < min)
                    min = lineprofile[i];

                if (max < lineprofile[i])
                    max = lineprofile[i];
            }

            if (isblack) //black background
            {
                // For a black background the threshold is min plus 90 % of the span. For a white
                // background it is min plus 10 % of the span.
                line_profile_threshold = min + ((max - min) * 0.9);
            }
            else
            {
                line_profile_threshold = min + ((max - min) * 0.1);
            }


            // Left trim scans rightwards from offset for the first value above the threshold and
            // then backs off by border, clamped at 0. Example: a first crossing at 150 with border
            // 20 keeps columns 130 to Size.W - 1.
            if (trimleft)
            {
                //left
                for (i = offset; i < lineprofile.Length; i++)
                {
                    if (lineprofile[i] > line_profile_threshold)
                    {
                        if (i > border)
                        {
                            i -= border;
                        }
                        else
                        {
                            i = 0;
                        }

                        // Trimm keeps every row and the columns from i to the right edge. The
                        // method returns after the first crossing; when no value crosses the
                        // threshold the image is left as it was.
                        Trimm(0, (ushort)i, this.Size.H, this.Size.W);

                        return;
                    }
                }
            }
            else
            {
                //right
                for (i = lineprofile.Length - 1 - offset; i > 0; i--)
                {
                    // Right trim scans leftwards from Length - 1 - offset down to index 1 and
                    // takes the first value above the threshold.
                    if (lineprofile[i] > line_profile_threshold)
                    {
                        // The crossing is pushed out by border and clamped at Size.W, and Trimm
                        // takes it as the right edge. Example: a crossing at 800 with border 20 on
                        // a width of 1000 gives 820.
                        if (i + border < this.Size.W)
                        {
                            i += border;
                        }
                        else
                        {
                            i = this.Size.W;
                        }

                        Trimm(0, 0, this.Size.H, (ushort)i);

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// shift image
        /// </summary>
        /// <param name="Offset">the offset</param>
        /// <param name="leftright">left or right</param>
        /// <param name="padding">what to pad with</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Offset is too big</exception>
        public unsafe void Shift(ushort Offset, bool leftright, ushort padding)
        {

            // Offset must be below the width, so at least one pixel per line is copied; an Offset
            // of 0 returns at once with nothing changed.
            if (Offset >= _size.W)
            {
                throw new ArgumentOutOfRangeException("Shift: Offset is too big");
            }
            else if (Offset == 0)
            {
                return;
            }
            fixed (byte* iPixelStart = &this.Pixels[(0)])
            {
                fixed (byte* p = &this.Pixels[(0)])
                {
                    byte* pPreview = iPixelStart;

                    ushort* pMove;
                    ushort* pMove2 = (ushort*)pPreview;
                    ushort* pCopy;
                    ushort* pCopyEnd = (ushort*)pPreview;

                    pMove = (ushort*)pPreview;
                    ushort* pRead;
                    ushort* pCopyAhead;

                    if (leftright)
                    {
                        //right shift
                        pCopyAhead = (ushort*)((short*)(p + (HeaderLength) * 2) + Offset);
                        // In this branch each line receives Size.W - Offset pixels read from
                        // Offset pixels further along, followed by Offset padding values. Example:
                        // width 8, Offset 3 and HeaderLength 0 move pixels 3..7 to 0..4 and set
                        // 5..7 to padding.
                        pCopyEnd += _size.W - Offset;
                    }
                    else
                    {
                        //left shift
                        pCopyAhead = (ushort*)(p + (HeaderLength) * 2);
                        // Here the full width is copied from pCopyAhead, and afterwards the first
                        // Offset values at pCopyAhead are set to padding.
                        pCopyEnd += _size.W;
                    }

                    // pMove2 marks the end of the walk, Size.H lines on from the buffer start, so
                    // the outer loop runs once per line.
                    __MoveLine16(ref pMove2, _numLineDWords, this.Size.H);
                    while (pMove < pMove2)
                    {
                        pCopy = pMove;
                        pRead = pCopyAhead;

                        // The copy runs forward one value at a time. In the first branch the read
                        // pointer is at least Offset ahead of the write pointer, so each source
                        // value is read before a write reaches it.
                        while (pCopy < pCopyEnd)
                        {
                            *pCopy = *pRead;
                            pCopy += 1;
                            pRead += 1;
                        }

                        if (leftright)
                        {
                            // The padding begins at pCopyEnd, so all Offset pixels after the
                            // copied ones are set.
                            pCopy = pCopyEnd;

                            while (pCopy < pCopyEnd + Offset)
                            {
                                *pCopy = padding;
                                pCopy++;
                            }
                        }
                        else
                        {
                            pCopy = pCopyAhead;

                            while (pCopy < pCopyAhead + Offset)
                            {
                                *pCopy = padding;
                                pCopy++;
                            }
                        }

                        // All three pointers step by the same stride, so the destination, the copy
                        // limit and the source keep the same column relation on every line.
                        __NextLine16(ref pMove, NumLineDWords);
                        __NextLine16(ref pCopyEnd, NumLineDWords);
                        __NextLine16(ref pCopyAhead, NumLineDWords);
                    }
                }
            }
        }

        /// <summary>
        /// Scales pixels by a gain taken from a calibration table, then replaces pixels marked bad
        /// in that table with a median of their neighbours. CalData is read as 16-bit entries from
        /// byte 512 on, and each image line uses one line's worth of entries plus padding extra
        /// entries.
        /// </summary>
        public unsafe void ApplyCorrection(byte[] CalData, int padding)
        {
            // A single 8-slot buffer is reused for the neighbours of every bad pixel.
            ushort[] medfilt = new ushort[8];
            fixed (byte* iCalStart = &CalData[(0 + 512)])
            {
                ushort* pOffset = (ushort*)(iCalStart);

                fixed (byte* iPixelStart = &this.Pixels[(0)])
                {
                    byte* pPreview = iPixelStart;

                    // we'll find gain and offset on same kind pass so that we avoid doing this calc sequentially (both loops below)
                    double Gain;
                    double Drk;
                    double Value;

                    ushort* pCopy;
                    ushort* lineEnd;
                    ushort* pMove = (ushort*)pPreview;
                    ushort* pMove2 = (ushort*)pPreview;
                    ushort* pLine = (ushort*)pPreview;

                    // pMove2 is the start of the next line and so bounds the current one, while
                    // pMove is the end of the image.
                    __NextLine16(ref pMove2, NumLineDWords);
                    __MoveLine16(ref pMove, _numLineDWords, this.Size.H);

                    // line
                    while (pLine < pMove)
                    {
                        pCopy = pLine;
                        // iterate through the dga subsection of pixels

                        while (pCopy < pMove2)
                        {
                            // A calibration value of 0, or a pixel value of 0, leaves the pixel as
                            // it is; those same zero entries mark the bad pixels for the second
                            // pass.
                            if (*pOffset > 0 && *pCopy > 0)
                            {
                                Drk = *pOffset;
                                // The gain maps calibration values 1..65535 linearly onto
                                // 0.5..2.0. The pixel is inverted, scaled, clamped and inverted
                                // back, so a gain above 1 lowers the stored value. Example:
                                // calibration 32768 gives gain 1.25; pixel 60000 inverts to 5535,
                                // scales to 6918.75 and is stored as 58616.
                                Gain = ((Drk - 1) / 65534.0) * 1.5 + 0.5;
                                Value = 65535 - *pCopy;
                                Value = Value * Gain;

                                // The clamp keeps 65535.0 - Value at 0 or above, so the ushort
                                // cast always receives a value in 0..65535.
                                if (Value > 65535.0)
                                {
                                    Value = 65535.0;
                                }

                                *pCopy = (ushort)(65535.0 - Value);
                            }

                            pCopy += 1;
                            pOffset += 1;
                        }

                        // After each line the table pointer skips padding further entries, so the
                        // table's lines can be longer than the image's.
                        pOffset = pOffset + padding;

                        __NextLine16(ref pLine, NumLineDWords);
                        __NextLine16(ref pMove2, NumLineDWords);
                    }

                    // bad pixel corrections; median filter over the inner part of the frame

                    byte* pFilterList = (byte*)iPixelStart;

                    lineEnd = (ushort*)pFilterList;
                    pLine = (ushort*)pFilterList;
                    pMove2 = (ushort*)pFilterList;

                    // pFilter is a second walk over the same table, starting at its first entry at
                    // byte 512.
                    ushort* pFilter = (ushort*)(iCalStart);

                    // move to line 2 on image
                    __NextLine16(ref pLine, NumLineDWords);
                    // pLine moves to the second line. pMove2 moves twice in total, so it bounds
                    // the second line, and pFilter moves one line to match pLine.
                    __NextLine16(ref pMove2, NumLineDWords);

                    // move line end and offsets to filter to line 2
                    __NextLine16(ref pMove2, NumLineDWords);
                    __NextLine16(ref pFilter, NumLineDWords);

                    // move to line length-2 on image
                    __MoveLine16(ref lineEnd, _numLineDWords, this.Size.H - 2);

                    // The padding step is applied once here, before the loop, and then again after
                    // each line together with the image stride.
                    pFilter = pFilter + padding;

                    // line
                    while (pLine < lineEnd)
                    {
                        // The first ushort and the last ushort of each line are skipped, so every
                        // visited pixel has a left and a right neighbour. Rows start at the second
                        // line and stop before lineEnd, so lines above and below exist.
                        pOffset = (ushort*)(pFilter + 1);

                        pCopy = (ushort*)(pLine + 1);

                        // iterate through the dga subsection of pixels
                        while (pCopy < (pMove2 - 1))
                        {
                            // identify bad pixels
                            if (*pOffset == 0)
                            {
                                // bad pixel...perform filter

                                // prev line +/- 1; this line +/- 1; next line +/- 1

                                ushort* pMoveBack = (ushort*)((int*)pCopy - _numLineDWords);
                                // Moving an int pointer by _numLineDWords steps exactly one line
                                // of the stride, so pMoveBack and pMoveAhead are the same column
                                // one line above and one line below.
                                ushort* pMoveAhead = (ushort*)((int*)pCopy + _numLineDWords);

                                medfilt[0] = *(pCopy - 1);
                                medfilt[1] = *(pCopy + 1);

                                medfilt[2] = *(pMoveBack - 1);
                                medfilt[3] = *pMoveBack;
                                medfilt[4] = *(pMoveBack + 1);

                                medfilt[5] = *(pMoveAhead - 1);
                                medfilt[6] = *pMoveAhead;
                                medfilt[7] = *(pMoveAhead + 1);

                                // After sorting the eight neighbours, slot 4 is the upper of the
                                // two middle values; for example 10, 20, ..., 80 gives 50. The
                                // scan is in place, so neighbours above and to the left that were
                                // fixed earlier are read in their corrected form.
                                Array.Sort(medfilt);

                                *pCopy = medfilt[4];
                            }

                            pCopy += 1;
                            pOffset += 1;
                        }

                        // pOffset is reset from pFilter at the top of every line, so this step has
                        // no effect on the next line; pFilter skips the padding entries instead.
                        pOffset = pOffset + padding;
                        pFilter = pFilter + padding;

                        __NextLine16(ref pLine, _numLineDWords);
                        __NextLine16(ref pMove2, _numLineDWords);
                        __NextLine16(ref pFilter, _numLineDWords);
                    }
                }
            }
        }


        /// <summary>
        /// Trims the image using the specified coordinates.
        /// </summary>
        /// <param name="top">The top edge to trim (y0)</param>
        /// <param name="left">The left edge to trim (x0)</param>
        /// <param name="bottom">The bottom edge to trim (y1)</param>
        /// <param name="right">The right edge to trim (x1)</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid trim height
        /// or
        /// Invalid trim width
        /// </exception>
        public unsafe void Trimm(ushort top, ushort left, ushort bottom, ushort right)
        {
            ushort numlinedwords = 0;
            Size16 size = new Size16();

            // Height and width are checked against the current size before the new buffer is
            // allocated; when either check throws, the image is unchanged.
            if (bottom - top > this.Size.H)
            {
                throw new ArgumentOutOfRangeException(" invalid trim height");
            }

            if (right - left > this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" invalid trim width");
            }

            size.H = (ushort)(bottom - top);
            size.W = (ushort)(right - left);

            // The line stride in DWORDs is the bytes per line rounded up to a multiple of 4,
            // divided by 4. Example: width 101 at 16 bits is 202 bytes, and (202 + 3) >> 2 = 51
            // DWORDs, or 204 bytes, which leaves one padding pixel per line.
            numlinedwords = (ushort)(((size.W * NumBitsPerPixel) / 8 + 3) >> 2);

            // The new buffer holds _headerLength bytes plus one stride per kept line; the copy
            // below writes from its first byte.
            byte[] _trimmedpixels = new byte[_headerLength + (size.H * numlinedwords * 4)];

            fixed (byte* iPixelStart = &_trimmedpixels[0])
            {
                fixed (byte* p = &this.Pixels[(0)])
                {
                    byte* pPreview = iPixelStart;

                    // 16 bit pixels

                    ushort* pEnd = (ushort*)pPreview;
                    ushort* pCopy = (ushort*)pPreview;
                    ushort* pPreviewLine = (ushort*)pPreview;

                    // pPreviewLine marks where the kept width ends in the current destination
                    // line, and it moves with the destination stride.
                    pPreviewLine += size.W;

                    pEnd = __MoveLine16(ref pEnd, numlinedwords, size.H);
                    ushort* pCopyAhead;

                    // The source starts at column left, HeaderLength * 2 bytes into the old
                    // buffer, and is then moved down by top lines with the old stride.
                    ushort* pMove = (ushort*)((short*)(p + (HeaderLength) * 2) + left);

                    __MoveLine16(ref pMove, NumLineDWords, top);
                    int count = 0;
                    while (pCopy < pEnd)
                    {
                        ushort* pEndLine = pCopy;
                        pCopyAhead = pMove;

                        // Each line copies exactly size.W pixels, and the destination padding
                        // keeps the zeros of the new array.
                        while (pEndLine < pPreviewLine)
                        {
                            *pEndLine = *pCopyAhead;
                            count++;
                            pEndLine += 1;
                            pCopyAhead += 1;
                        }

                        __NextLine16(ref pCopy, numlinedwords);
                        __NextLine16(ref pPreviewLine, numlinedwords);
                        // The destination steps by the new stride and the source by the old
                        // NumLineDWords, because the two buffers have different line lengths.
                        __NextLine16(ref pMove, NumLineDWords);
                    }
                }
            }

            // The buffer, size, stride and header length are swapped together, so later pointer
            // walks use the new stride and start at byte 0.
            _pixels = null;
            _pixels = _trimmedpixels;
            _size = size;
            this._headerLength = 0;
            _numLineDWords = numlinedwords;
            this.Height = _size.H;
            this.Width = _size.W;
        }

        /// <summary>
        /// Trimms the vertical from the image using the specified range.
        /// </summary>
        /// <param name="start">The starting vertical dimension to remove.</param>
        /// <param name="finish">The ending vertical dimension to remove.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid trim size
        /// or
        /// Only 16bit images supported
        /// or
        /// Invalid parameter range
        /// </exception>
        public unsafe void Remove(ushort start, ushort finish)
        {

            ushort numlinedwords = 0;

            Size16 size16 = new Size16();

            // The removed span must be narrower than the image and finish may not be below start;
            // the 16-bit check comes between those two checks.
            if (Math.Abs(finish - start) >= this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" invalid trim size");
            }
            if (NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            }

            if (finish < start)
            {
                throw new ArgumentOutOfRangeException(" invalid parameters");
            }

            size16.H = this.Size.H;
            // Columns start through finish are removed, both included. Example: width 100 with
            // start 10 and finish 19 removes 10 columns, giving a new width of 100 - 9 - 1 = 90.
            size16.W = (ushort)((this.Size.W) - (finish - start) - 1);

            // Same stride rule as in Trimm: bytes per line rounded up to whole DWORDs.
            numlinedwords = (ushort)(((size16.W * NumBitsPerPixel) / 8 + 3) >> 2);

            byte[] _trimmedpixels = new byte[_headerLength + (size16.H * numlinedwords * 4)];

            fixed (byte* iPixelStart = &_trimmedpixels[(0)])
            {
                fixed (byte* p = &this.Pixels[(0)])
                {
                    byte* pPreview = iPixelStart;

                    // 16 bit pixels

                    ushort* pEnd = (ushort*)pPreview;
                    ushort* pCopy = (ushort*)pPreview;
                    ushort* pPreviewLine = (ushort*)pPreview;

                    pPreviewLine += size16.W;

                    pEnd = __MoveLine16(ref pEnd, numlinedwords, size16.H);

                    ushort* pCopyAhead;
                    // The source begins HeaderLength * 2 bytes in, and no rows are skipped, so all
                    // Size.H lines are copied.
                    ushort* pMove = (ushort*)(p + (HeaderLength) * 2);
                    // iterate lineday

                    while (pCopy < pEnd)
                    {
                        // count is the source column and restarts at 0 on each line.
                        int count = 0;
                        ushort* pEndLine = pCopy;
                        pCopyAhead = pMove;

                        // The loop is bounded by the destination. The write pointer moves only for
                        // kept columns, while the read pointer and count move for every source
                        // column. In the example above, the 90 kept pixels are written after
                        // reading source columns 0 through 99.
                        while (pEndLine < pPreviewLine)
                        {
                            if (count < start || count > finish)
                            {
                                *pEndLine = *pCopyAhead;
                                pEndLine += 1;
                            }

                            count++;
                            pCopyAhead += 1;
                        }

                        __NextLine16(ref pCopy, numlinedwords);
                        __NextLine16(ref pPreviewLine, numlinedwords);
                        __NextLine16(ref pMove, NumLineDWords);
                    }
                }
            }

            // As in Trimm, the buffer, size, stride and header length change together, and the
            // header length becomes 0.
            _pixels = null;
            _pixels = _trimmedpixels;
            _size = size16;
            _numLineDWords = numlinedwords;
            this.Height = _size.H;
            this.Width = _size.W;
            this._headerLength = 0;
        }

        /// <summary>
        /// Averages the specified excludestart.
        /// </summary>
        /// <param name="excludestart">The excludestart.</param>
        /// <param name="excludeend">The excludeend.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="percentsaturated">The percentsaturated.</param>
        /// <returns>an array</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid trim size
        /// or
        /// Only 16bit images supported
        /// or
        /// Invalid parameter range
        /// </exception>
        public unsafe double[] Average(ushort excludestart, ushort excludeend, ushort offset, double percentsaturated)
        {
            // Range checks: the excluded span must be narrower than the width, pixels must be 16
            // bits, and excludeend may not be below excludestart.
            if (Math.Abs(excludeend - excludestart) >= this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" invalid trim size");
            }

            if (NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            }

            if (excludeend < excludestart)
            {
                throw new ArgumentOutOfRangeException(" invalid parameters");
            }

            // A pixel is accepted only strictly between upper = 65535 * percentsaturated and lower
            // = 65535 minus that amount. Example: 0.05 gives upper 3276 and lower 62258. At 0.5 or
            // more, upper is not below lower, so no pixel qualifies and every column ends as 0.
            ushort lower = (ushort)(65535.0 - 65535.0 * percentsaturated);
            ushort upper = (ushort)(65535.0 * percentsaturated);

            double[] counter = new double[this.Size.W];
            double[] average = new double[this.Size.W];

            for (int ix = 0; ix < this.Size.W; ix++)
            {
                average[ix] = 0;
                counter[ix] = 0;
            }

            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                ushort* pEndLine = (ushort*)((ushort*)((byte*)pPixels + (HeaderLength) * 2));

                ushort* lineEnd = pEndLine;

                // Rows offset through Size.H - offset - 1 are used: the start moves offset lines
                // down and the end stops offset lines before the bottom.
                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, this.Size.H - offset);
                pEndLine = __MoveLine16(ref pEndLine, NumLineDWords, offset);

                // pointer bounds the first Size.W pixels of the current line, so line padding is
                // not read, and it steps with the line start.
                ushort* pointer = pEndLine + this.Size.W;

                while (pEndLine < lineEnd)
                {
                    ushort* pPixelCopy = pEndLine;

                    int columncount = 0;

                    while (pPixelCopy < pointer)
                    {
                        if (!(columncount >= excludestart && columncount <= excludeend))
                        {
                            // Pixels outside the band add to counter instead of the sum, as do all
                            // pixels in excluded columns.
                            if (*pPixelCopy > upper && *pPixelCopy < lower)
                            {
                                average[columncount] += *pPixelCopy;
                            }
                            else
                            {
                                counter[columncount]++;
                            }
                        }
                        else
                        {
                            counter[columncount]++;
                        }

                        columncount++;
                        pPixelCopy += 1;
                    }

                    __NextLine16(ref pEndLine, NumLineDWords);
                    __NextLine16(ref pointer, NumLineDWords);
                }

                for (int ix = 0; ix < this.Size.W; ix++)
                {
                    // Each column's sum is divided by its count of accepted pixels, which is the
                    // rows used minus the rejects. Example: height 100 and offset 10 use 80 rows;
                    // 5 rejects give sum / 75. A column with no accepted pixel, every excluded
                    // column included, becomes 0, so the divisor is never zero.
                    if (counter[ix] < (this.Size.H - (2 * offset)))
                    {
                        average[ix] = average[ix] / (this.Size.H - counter[ix] - 2 * offset);
                    }
                    else
                    {
                        average[ix] = 0;
                    }
                }
            }

            return average;
        }

        /// <summary>
        /// Averages the specified start.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <returns>array</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid trim size
        /// or
        /// Only 16bit images supported
        /// or
        /// Invalid parameter range
        /// </exception>
        public unsafe double[] Average(ushort start, ushort end)
        {
            // Same three range checks as the other Average overloads, here on start and end.
            if (Math.Abs(end - start) >= this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" invalid trim size");
            }

            if (NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            }

            if (end < start)
            {
                throw new ArgumentOutOfRangeException(" invalid parameters");
            }

            double[] average = new double[this.Size.W];

            for (int ix = 0; ix < this.Size.W; ix++)
            {
                average[ix] = 0;
            }

            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                ushort* pEndLine = (ushort*)((ushort*)((byte*)pPixels + (HeaderLength) * 2));

                ushort* lineEnd = pEndLine;

                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, this.Size.H);
                pEndLine = __MoveLine16(ref pEndLine, NumLineDWords, 0);

                ushort* pointer = pEndLine + this.Size.W;

                while (pEndLine < lineEnd)
                {
                    ushort* pPixelCopy = pEndLine;

                    int columncount = 0;

                    while (pPixelCopy < pointer)
                    {
                        // Only columns start to end, both included, are summed, over all Size.H
                        // lines.
                        if (columncount >= start && columncount <= end)
                        {
                            average[columncount] = average[columncount] + *pPixelCopy;
                        }

                        columncount++;
                        pPixelCopy += 1;
                    }

                    __NextLine16(ref pEndLine, NumLineDWords);
                    __NextLine16(ref pointer, NumLineDWords);
                }

                for (int ix = 0; ix < this.Size.W; ix++)
                {
                    // Every column is divided by the full height and then inverted, so columns
                    // outside start..end, which summed nothing, come out as 65535. Example: a
                    // column averaging 60000 gives 5535.
                    average[ix] = average[ix] / this.Size.H;
                    average[ix] = 65535.0 - average[ix];
                }
            }

            return average;
        }

        /// <summary>
        /// Offsets the image.
        /// </summary>
        /// <param name="offset">The offset value to apply</param>
        public unsafe void Offset(int offset)
        {
            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                ushort* pPixelBlock = (ushort*)((ushort*)((byte*)pPixels + (HeaderLength) * 2));

                ushort* lineEnd = pPixelBlock;
                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, this.Size.H);
                pPixelBlock = __MoveLine16(ref pPixelBlock, NumLineDWords, 0);

                // Only the first Size.W pixels of each line change; line padding is left alone.
                ushort* pointer = pPixelBlock + this.Size.W;

                while (pPixelBlock < lineEnd)
                {
                    ushort* pPixelCopy = pPixelBlock;

                    int count = 0;

                    while (pPixelCopy < pointer)
                    {
                        // The sum is formed in int and cast back to ushort, which in the default
                        // unchecked context keeps the low 16 bits: 65530 + 10 gives 4, and 5 - 10
                        // gives 65531.
                        int data = *pPixelCopy + offset;
                        *pPixelCopy = (ushort)data;

                        count++;
                        pPixelCopy += 1;
                    }

                    __NextLine16(ref pPixelBlock, NumLineDWords);
                    __NextLine16(ref pointer, NumLineDWords);
                }
            }
        }

        /// <summary>
        /// Converts to log.
        /// </summary>
        /// <param name="numdecades">The numdecades.</param>
        public unsafe void ToLog(int numdecades)
        {
            int bit_width = 65535;
            int exposure = 4095;
            double decades = numdecades;
            // bases is the number of output steps per decade, and offset is chosen so that input
            // 65535 maps to 4095, since bases * log10(65535) + offset = 4095. Example: numdecades
            // 4 gives bases 1024, so 6554 maps to about 3071, and inputs below about 6.55 clamp to
            // 0.
            double bases = 4096.0 / decades;
            double offset = -1 * bases * (Math.Log10(bit_width) - (exposure / bases));
            int[] lut = new int[bit_width + 1];

            // lut[0] is set to 0 and log10 is only taken from 1 up. Adding 0.5 before the int cast
            // rounds non-negative results, and negative results are clamped to 0, so the table
            // holds values in 0..4095.
            lut[0] = 0;
            for (int i = 1; i <= bit_width; i++)
            {
                lut[i] = (int)(bases * Math.Log10(i) + offset + 0.5);
                if (lut[i] < 0)
                {
                    lut[i] = 0;
                }
            }

            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                ushort* pPixelBlock = (ushort*)((ushort*)((byte*)pPixels + (HeaderLength) * 2));
                ushort* lineEnd = pPixelBlock;

                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, this.Size.H);
                pPixelBlock = __MoveLine16(ref pPixelBlock, NumLineDWords, 0);

                ushort* pointer = pPixelBlock + this.Size.W;

                while (pPixelBlock < lineEnd)
                {
                    ushort* pPixelCopy = pPixelBlock;

                    int data, count = 0;
                    while (pPixelCopy < pointer)
                    {
                        // bit_width & data equals data for any ushort, so the index is 65535 -
                        // data. The pixel is therefore inverted before the lookup: 0 becomes 4095
                        // and 65535 becomes 0.
                        data = *pPixelCopy;
                        *pPixelCopy = (ushort)lut[bit_width - (bit_width & data)];

                        count++;
                        pPixelCopy += 1;
                    }

                    __NextLine16(ref pPixelBlock, NumLineDWords);
                    __NextLine16(ref pointer, NumLineDWords);
                }
            }
        }

        /// <summary>
        /// Converts to log using fast application (performance) but less accuracy
        /// </summary>
        /// <param name="numdecades">The numdecades.</param>
        public unsafe void ToLogP(int numdecades)
        {
            int bit_width = 65535;
            int exposure = 4095;
            double decades = numdecades;
            // The lookup table is built exactly as in ToLog.
            double bases = 4096.0 / decades;
            double offset = -1 * bases * (Math.Log10(bit_width) - (exposure / bases));
            int[] lut = new int[bit_width + 1];

            lut[0] = 0;
            for (int i = 1; i <= bit_width; i++)
            {
                lut[i] = (int)(bases * Math.Log10(i) + offset + 0.5);
                if (lut[i] < 0)
                {
                    lut[i] = 0;
                }
            }

            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                // Unlike ToLog, this walks the whole Pixels array as ushorts from byte 0, with no
                // line stepping, so header bytes and line padding pass through the table too; an
                // odd trailing byte is not touched.
                ushort* pPixelBlock = (ushort*)pPixels;
                for (int i = 0; i < (this.Pixels.Length / 2); i++)
                {
                    pPixelBlock[i] = (ushort)lut[bit_width - (bit_width & pPixelBlock[i])];
                }
            }
        }

        /// <summary>
        /// Finds the median standard deviation.
        /// </summary>
        /// <param name="stdev">The Standard deviation.</param>
        /// <param name="thresholdmin">The thresholdmin.</param>
        /// <param name="thresholdmax">The thresholdmax.</param>
        /// <param name="histmin">The histmin.</param>
        /// <param name="histmax">The histmax.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="crownthreshold">The crownthreshold.</param>
        /// <returns>
        /// a ushort
        /// </returns>
        public unsafe ushort MedianSTD(ref double stdev, double thresholdmin, double thresholdmax, double histmin, double histmax, int offset, double crownthreshold)
        {
            // Returns a histogram median in pixel units and writes a standard deviation to stdev.
            // The first pass computes each pixel's 3x3 standard deviation and counts the pixels
            // that qualify in a histogram; the rest works on that histogram only.
            int imagewidth = this.Size.W;

            double[] vtemp = new double[this.Size.H * this.Size.W];
            // The 1024 bins have a width of 4 each and cover pixel values 0 to 4095; a bin index
            // times 4 converts back to pixel units.
            double[] hist = new double[1024];
            double st9 = 9.0;
            double total = 0;
            double iptotalsqr = 0;

            fixed (byte* iPixelStart = &this.Pixels[(0)])
            {
                byte* pPreview = iPixelStart + (HeaderLength * 2);

                ushort* lineEnd;
                ushort* pMove = (ushort*)pPreview;
                ushort* pMove2 = (ushort*)pPreview;

                // For offset 0 or more, window centres run from line offset + 1 to the line before
                // pMove2, and from column offset + 1 to Size.W - offset - 2, so every 3x3 window
                // stays inside the image.
                pMove2 = __MoveLine16(ref pMove2, NumLineDWords, this.Size.H - offset - 1);
                pMove = __MoveLine16(ref pMove, NumLineDWords, offset + 1);

                ushort* lineeEnd = (ushort*)(pMove + imagewidth - offset - 1);

                pMove += offset + 1;

                int h = 0, i = 0;

                // line by line, iterating from left to right using a 3 x 3 window
                while (pMove < pMove2)
                {
                    lineEnd = pMove;
                    i = 0;

                    while (lineEnd < lineeEnd)
                    {
                        total = 0;
                        iptotalsqr = 0;

                        // col above
                        lineEnd = __PrevLine16(ref lineEnd, NumLineDWords);

                        // One pointer reads the window line by line: up one line, down one, down
                        // again, and after the statistics back up to the centre, so lineEnd
                        // returns to its start before moving to the next column.
                        total = *(lineEnd - 1) + *lineEnd + *(lineEnd + 1);

                        // The products are taken in double, so the square of any 16-bit value is
                        // exact.
                        iptotalsqr = (double)*(lineEnd - 1) * *(lineEnd - 1) + (double)*lineEnd * *lineEnd + (double)*(lineEnd + 1) * *(lineEnd + 1);

                        // current col
                        lineEnd = __NextLine16(ref lineEnd, NumLineDWords);

                        total += *(lineEnd - 1) + *lineEnd + *(lineEnd + 1);

                        iptotalsqr += (double)*(lineEnd - 1) * *(lineEnd - 1) + (double)*lineEnd * *lineEnd + (double)*(lineEnd + 1) * *(lineEnd + 1);

                        // col below
                        lineEnd = __NextLine16(ref lineEnd, NumLineDWords);

                        total += *(lineEnd - 1) + *lineEnd + *(lineEnd + 1);

                        iptotalsqr += (double)*(lineEnd - 1) * *(lineEnd - 1) + (double)*lineEnd * *lineEnd + (double)*(lineEnd + 1) * *(lineEnd + 1);

                        // This is the population standard deviation of the nine values,
                        // sqrt(E[x^2] - E[x]^2). Example: five 0s and four 3s give a mean of 4/3,
                        // E[x^2] of 4, a variance of 4 - 16/9 = 20/9 and a deviation of about
                        // 1.49.
                        vtemp[(h * imagewidth) + i] = Math.Sqrt(iptotalsqr / st9 - (total * total) / st9 / st9);

                        lineEnd = __PrevLine16(ref lineEnd, NumLineDWords);

                        // The centre pixel is counted only when its deviation lies strictly
                        // between thresholdmin and thresholdmax and the pixel is below histmax;
                        // its bin is pixel / 4 in integer division.
                        if (vtemp[(h * imagewidth) + i] > thresholdmin && vtemp[(h * imagewidth) + i] < thresholdmax && *lineEnd < histmax)
                        {
                            hist[*lineEnd / 4]++;
                        }

                        i++;
                        lineEnd += 1;
                    }

                    __NextLine16(ref pMove, NumLineDWords);
                    __NextLine16(ref lineeEnd, NumLineDWords);
                    h++;
                }
            }

            // histsmooth is a 51-bin running mean. The first loop fills index 25 with the mean of
            // bins 0..50, and each later step adds the bin 25 ahead and drops the one 26 behind,
            // so histsmooth[m] is the mean of bins m - 25 to m + 25. Indexes below 25 and from 998
            // up stay 0.
            int itPeakWidth = 51;

            double[] histsmooth = new double[1024];
            int m;

            for (m = 0; m < itPeakWidth; m++)
            {
                histsmooth[itPeakWidth / 2] += hist[m] / itPeakWidth;
            }

            for (m = (itPeakWidth / 2) + 1; m < 1024 - (itPeakWidth / 2) - 1; m++)
            {
                histsmooth[m] = histsmooth[m - 1] + (hist[m + (itPeakWidth / 2)] - hist[m - (itPeakWidth / 2) - 1]) / itPeakWidth;
            }

            // histmin and histmax become bin limits, with the start bin included and the end bin
            // excluded.
            int li_startx = (int)histmin / 4;
            int li_endx = (int)histmax / 4;

            total = 0;
            double iptotal = 0;
            double ipsumsqr = 0;

            for (m = li_startx; m < li_endx; m++)
            {
                total = total + hist[m];
                iptotal = iptotal + (hist[m] * m);
                ipsumsqr = ipsumsqr + (hist[m] * m * m);
            }

            if (total > 0)
            {
                // Mean and variance are taken in bin units over the range, and the deviation is
                // scaled by 4 back to pixel units; an empty range gives 0.
                stdev = 4 * Math.Sqrt(ipsumsqr / total - iptotal / total * iptotal / total);
            }
            else
            {
                stdev = 0;
            }

            double iptotcol = 0;
            total = 0;

            for (m = li_startx; m < li_endx; m++)
            {
                total = total + hist[m];
            }

            // The median adds counts from li_startx and stops at the first bin where the running
            // total passes half; the result is that bin's lower edge, 4 * m. Example: bins of 2, 3
            // and 5 counts, total 10, reach 0.2, 0.5 and then 1.0, so the third bin stops the
            // loop.
            if (total != 0)
            {
                for (m = li_startx; m < hist.Length; m++)
                {
                    iptotcol += hist[m];

                    if ((iptotcol / total) > 0.5)
                    {
                        break;
                    }
                }
            }
            else
            {
                // With no counts in range the median loop is skipped and m keeps its value from
                // the summing loop, which is li_endx when li_startx is below it. Clearing
                // crownthreshold also skips the second search.
                crownthreshold = 0;
            }

            double medianout = 4 * m;

            if (crownthreshold != 0)
            {
                // When crownthreshold is set, the first peak of the smoothed histogram is located.
                // If it lies more than crownthreshold deviations below the median, the valley
                // after it is found and the median is taken again from that valley to li_endx,
                // which leaves the low peak out.
                int lowpeak = nextPeak(histsmooth, li_startx, li_endx, 0.95);

                if ((4 * lowpeak) < (medianout - (crownthreshold * stdev)))
                {
                    int lv = nextValley(histsmooth, lowpeak + 1, li_endx, 0.05);

                    total = 0;

                    for (int i = lv; i < li_endx; i++)
                    {
                        total = total + hist[i];
                    }

                    int li_tempx = lv;
                    iptotcol = 0;

                    do
                    {
                        // li_tempx is post-incremented, so it ends one past the bin where half was
                        // passed, and the returned value is that bin's upper edge.
                        iptotcol = iptotcol + hist[li_tempx++];
                    }
                    while ((iptotcol / total) <= 0.5);

                    double medianout1 = li_tempx * 4;
                    return (ushort)medianout1;
                }

                return (ushort)medianout;
            }

            return (ushort)medianout;
        }

        /// <summary>
        /// Finds the median std fcr.
        /// </summary>
        /// <param name="stdev">The stdev.</param>
        /// <param name="threshold_min">The threshold_min.</param>
        /// <param name="threshold_max">The threshold_max.</param>
        /// <param name="hist_min">The hist_min.</param>
        /// <param name="hist_max">The hist_max.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="crownthreshold">The crownthreshold.</param>
        /// <returns>ushort</returns>
        public unsafe ushort MedianSTDFCR(ref double stdev, double threshold_min, double threshold_max, double hist_min, double hist_max, int offset, double crownthreshold)
        {
            int imagewidth = this.Size.W;
            int imageheight = this.Size.H;

            double[] vtemp = new double[this.Size.H * this.Size.W];
            double[] hist = new double[1024];
            double total = 0;
            double iptotalsqr = 0;
            double st9 = 9.0;
            double medianout = 0;
            double stdout = 0;
            double med = 0;
            int itPeakWidth = 51;
            int _final;

            fixed (byte* iPixelStart = &this.Pixels[(0)])
            {
                // Here pixels start HeaderLength bytes in and are indexed directly; stride is the
                // line length in ushorts, two per DWORD.
                ushort* pPreview = (ushort*)(iPixelStart + HeaderLength);
                int stride = NumLineDWords * 2;

                // Only the central part of the image is used, with a tenth of each dimension taken
                // off each side. Example: height 500 gives bounds 50 and 450, and window centres
                // on rows 50 to 448.
                int top_boundary = imageheight / 10;
                int bottom_boundary = imageheight - top_boundary;

                int left_boundary = imagewidth / 10;
                int right_boundary = imagewidth - left_boundary;

                for (int i = top_boundary; i < bottom_boundary - 1; i++)
                {
                    for (int h = left_boundary; h < right_boundary - 1; h++)
                    {
                        total = 0;
                        iptotalsqr = 0;

                        for (int by = i - 1; by < (i + 2); by++)
                        {
                            for (int bx = h - 1; bx < (h + 2); bx++)
                            {
                                // Pixels are read after the header with the padded line stride.
                                total = total + pPreview[(by * stride) + bx];
                                iptotalsqr = iptotalsqr + ((double)pPreview[(by * stride) + bx] * (double)pPreview[(by * stride) + bx]);
                            }
                        }

                        // The deviation is rounded to float before it is stored.
                        vtemp[(i * imagewidth) + h] = (float)Math.Sqrt(iptotalsqr / st9 - (total * total) / st9 / st9);
                    }
                }

                int ly;
                int lx;
                for (ly = top_boundary; ly < bottom_boundary - 1; ly++)
                {
                    for (lx = left_boundary; lx < right_boundary - 1; lx++)
                    {
                        // The histogram is filled in a second pass over the same centres, and
                        // unlike in MedianSTD there is no histmax test here.
                        if (vtemp[(ly * imagewidth) + lx] > threshold_min && vtemp[(ly * imagewidth) + lx] < threshold_max)
                        {
                            hist[pPreview[(ly * stride) + lx] / 4]++;
                        }
                    }
                }

                int li_startx = (int)hist_min / 4;
                int li_endx = (int)hist_max / 4;

                total = 0;
                double iptotal = 0;
                for (int i1 = li_startx; i1 < li_endx; i1++)
                {
                    total += hist[i1];
                    iptotal += (hist[i1] * i1);
                }

                // med is the mean bin over the range, and the variance comes from squared
                // distances to it, which gives the same population value as in MedianSTD.
                med = iptotal / total;
                double ipdivsqr = 0;

                for (int i1 = li_startx; i1 < li_endx; i1++)
                {
                    double ipdiv = i1 - med;
                    ipdivsqr += (ipdiv * ipdiv * hist[i1]);
                }

                int li_tempx = li_startx;
                double iptotcol = 0;

                // The median is a do-while from li_startx with the same post-increment, so
                // medianout is 4 times the bin one past the crossing.
                do
                {
                    iptotcol += hist[li_tempx++];
                }
                while ((iptotcol / total) <= 0.5);

                stdout = 4 * Math.Sqrt(ipdivsqr / total);
                medianout = 4 * li_tempx;

                double[] histsmooth = new double[1024];
                // stdev is written before the crown branch and is not changed by it.
                stdev = stdout;
                int imedian = (int)medianout;
                int itMaxPeak = itPeakWidth;

                int i11;
                for (i11 = 0; i11 < itMaxPeak; i11++)
                {
                    histsmooth[itMaxPeak / 2] += hist[i11] / itMaxPeak;
                }

                // Same 51-bin running mean as in MedianSTD.
                for (i11 = itMaxPeak / 2 + 1; i11 < 1024 - itMaxPeak / 2 - 1; i11++)
                {
                    histsmooth[i11] = histsmooth[i11 - 1] + (hist[i11 + itMaxPeak / 2] - hist[i11 - itMaxPeak / 2 - 1]) / itMaxPeak;
                }

                int i12;
                int i13;

                if (crownthreshold != 0)
                {
                    i12 = nextPeak(histsmooth, li_startx, li_endx, 0.95);

                    // Same test as in MedianSTD: a first peak more than crownthreshold deviations
                    // below the median moves the median search past the valley that follows it.
                    if (4 * i12 < imedian - crownthreshold * stdout)
                    {
                        i13 = nextValley(histsmooth, i12 + 1, li_endx, 0.05);
                        total = 0;
                        for (int i = i13; i < li_endx; i++)
                        {
                            total += hist[i];
                        }

                        li_tempx = i13;
                        iptotcol = 0;
                        do
                        {
                            iptotcol += hist[li_tempx++];
                        } while ((iptotcol / total) <= 0.5);

                        double medianout1 = li_tempx * 4;

                        _final = (int)medianout1;
                    }
                    else
                    {
                        _final = (int)medianout;
                    }
                }
                else
                {
                    _final = (int)medianout;
                }

                return (ushort)_final;
            }
        }

        /// <summary>
        /// Finds a valley in hist from min, included, to max, excluded, and returns the bin midway
        /// between the two bins around it that lie above a level set by delta.
        /// </summary>
        private static int nextValley(double[] hist, int min, int max, double delta)
        {
            double curmax = 0;
            int count;
            for (count = min; count < max; count++)
            {
                if (hist[count] > curmax)
                {
                    curmax = hist[count];
                }
            }

            int nextmin = 0;
            int lastmin = 0;
            double curmin = curmax;
            // Scanning forward, curmin follows the running minimum, and the first bin above curmin
            // plus delta times the span from curmin to the overall maximum ends the scan. If no
            // bin does, nextmin stays 0.
            for (int i = min; i < max; i++)
            {
                if (hist[i] < curmin)
                {
                    curmin = hist[i];
                }
                else if (hist[i] > delta * (curmax - curmin) + curmin)
                {
                    nextmin = i;
                    break;
                }
            }

            lastmin = min;
            // The backward scan from just before nextmin looks for the nearest bin above the same
            // level on the falling side; if none is found down to min + 1, lastmin stays min.
            // Example: delta 0.05, maximum 100 and minimum 10 give a level of 14.5; rising above
            // it at 40 and last above it before that at 30 gives 35.
            for (int i = nextmin - 1; i > min; i--)
            {
                if (hist[i] > delta * (curmax - curmin) + curmin)
                {
                    lastmin = i;
                    break;
                }
            }

            return (nextmin + lastmin) / 2;
        }

        /// <summary>
        /// Finds the first peak in hist from min onward and returns the bin halfway between the
        /// points where it crosses delta times its height on each side.
        /// </summary>
        private static int nextPeak(double[] hist, int min, int max, double delta)
        {
            int maxloc = 0;
            int minloc = 0;
            int lastmax = 0;
            double curmax = 0;

            // The forward scan raises curmax and maxloc while values grow, and stops at the first
            // bin below delta * curmax; if that never happens, minloc stays 0.
            for (int counter = min; counter < max; counter++)
            {
                if (hist[counter] > curmax)
                {
                    curmax = hist[counter];
                    maxloc = counter;
                }
                else if (hist[counter] < delta * curmax)
                {
                    minloc = counter;
                    break;
                }
            }

            // The backward scan from maxloc finds the first bin below the same level before the
            // peak, otherwise lastmax stays 0. Example: delta 0.95 and a peak of 100 at bin 20
            // that drops below 95 at 24 after it and at 17 before it give (24 + 17) / 2 = 20.
            for (int i = maxloc; i > min; i--)
            {
                if (hist[i] < delta * curmax)
                {
                    lastmax = i;
                    break;
                }
            }

            return (minloc + lastmax) / 2;
        }

        /// <summary>
        /// Finds the median of every the ROI.
        /// </summary>
        /// <returns>a ushort</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Only 16bit images supported</exception>
        public unsafe ushort MedianROI()
        {
            double median = 0;

            // Samples come from two diagonals and one full row, so the buffer is sized for 2 *
            // Size.H + Size.W values.
            double[] vtemp = new double[(this.Size.H * 2) + this.Size.W];

            if (NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            }

            fixed (byte* iPixelStart = &this.Pixels[(0)])
            {
                byte* pPreview = iPixelStart + (HeaderLength * 2);

                ushort* pMove = (ushort*)pPreview;
                ushort* lineEnd = pMove;

                // The loop covers lines from the first up to lineEnd, Size.H - 1 lines, so two
                // slots stay 0 and are sorted along with the samples. Example: height 4 and width
                // 6 give 14 slots, with 6 diagonal samples and one row of 6 filled.
                lineEnd = __MoveLine16(ref lineEnd, NumLineDWords, this.Size.H - 1);

                ushort* lineStart = (ushort*)(pMove + this.Size.W);

                int vtempCounter = 0;
                int h2 = 0;

                while (pMove < lineEnd)
                {
                    ushort* startPreviewLine = pMove;
                    ushort* endPreviewLine = lineStart;

                    // On line h2, one sample is column h2 counted from the line start, and the
                    // other is h2 positions back from lineStart, which lies Size.W past the line
                    // start.
                    vtemp[vtempCounter++] = startPreviewLine[h2];
                    vtemp[vtempCounter++] = *(endPreviewLine - h2);

                    // The first Size.W pixels of line Size.H / 2 are added once, in full.
                    if (h2 == (this.Size.H >> 1))
                    {
                        int i1 = 0;

                        while (startPreviewLine < lineStart)
                        {
                            vtemp[vtempCounter++] = *startPreviewLine;
                            i1++;
                            startPreviewLine += 1;
                        }
                    }

                    h2++;

                    __NextLine16(ref pMove, NumLineDWords);
                    __NextLine16(ref lineStart, NumLineDWords);
                }

                Array.Sort(vtemp);
                // The median is the element at index Length / 2 of the sorted values, which is the
                // upper middle value for an even count.
                median = vtemp[vtemp.Length >> 1];
            }

            return (ushort)median;
        }

        /// <summary>
        /// Averages this instance.
        /// </summary>
        /// <returns>Array</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid trim size
        /// or
        /// Only 16bit images supported
        /// or
        /// Invalid parameter range
        /// </exception>
        public unsafe double[] Average(ushort excludestart, ushort excludeend, ushort offset)
        {
            if (Math.Abs(excludeend - excludestart) >= this.Size.W)
            {
                throw new ArgumentOutOfRangeException(" invalid trim size");
            }

            if (NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException(" only 16bit images supported");
            }

            if (excludeend < excludestart)
            {
                throw new ArgumentOutOfRangeException(" invalid parameters");
            }

            // Sums columns outside excludestart..excludeend over rows offset to Size.H - offset -
            // 1, like the percentsaturated overload but with no band test and no reject count.
            double[] average = new double[this.Size.W];

            for (int ix = 0; ix < this.Size.W; ix++)
            {
                average[ix] = 0;
            }

            fixed (byte* pPixels = &this.Pixels[(0)])
            {
                ushort* pEndLine = (ushort*)((ushort*)((byte*)pPixels + (HeaderLength) * 2));
                ushort* lineEnd = pEndLine;

                lineEnd = __MoveLine16(ref lineEnd, this.NumLineDWords, this.Size.H - offset);
                pEndLine = __MoveLine16(ref pEndLine, this.NumLineDWords, offset);

                ushort* pointer = pEndLine + this.Size.W;

                while (pEndLine < lineEnd)
                {
                    ushort* pPixelCopy = pEndLine;

                    int columncount = 0;
                    while (pPixelCopy < pointer)
                    {
                        if (!(columncount >= excludestart && columncount <= excludeend))
                        {
                            average[columncount] += *pPixelCopy;
                        }

                        columncount++;
                        pPixelCopy += 1;
                    }

                    __NextLine16(ref pEndLine, NumLineDWords);
                    __NextLine16(ref pointer, NumLineDWords);
                }

                for (int ix = 0; ix < this.Size.W; ix++)
                {
                    // Every column is divided by the rows used, Size.H - 2 * offset, and inverted
                    // only when its mean is above 0, so excluded columns stay 0. Example: height
                    // 1000, offset 100 and a mean of 60000 give 5535.
                    average[ix] = average[ix] / (this.Size.H - (2 * offset));
                    if (average[ix] > 0)
                    {
                        average[ix] = 65535.0 - average[ix];
                    }
                }
            }

            return average;
        }
        #endregion Methods
    }
}
