/*
 * Repairs or alters the 16-bit pixel data of a PFImage in place, using the routine that Mode
 * selects: cloning rows from above over a band, adding random noise, replacing one column with a
 * neighbourhood median, or handing the work to the image's own RemoveBlemish and WhiteBalance.
 * BStart, BSize and Bias come from XML or from the caller, and ApplyFilter passes them to each
 * routine with a meaning of its own, such as a row, a column, a size or a noise level. The pointer
 * routines pin Pixels and start HeaderLength*2 bytes in. They step between rows with MoveLine16,
 * MoveBackLine16 and NextLine16, so every row they reach must lie inside the image. CalcSTD serves
 * LineBlemish, and AdjustGain is not called from ApplyFilter.
 */
using System;
using System.Linq;
using System.Xml;

namespace SolriDor.Filters
{
    public class BMask : BaseFilter
    {
        public const string XmlFilterName = "BMask";

        /// <summary>
        /// Selects the routine in ApplyFilter; any value outside 0 to 6 leaves the image unchanged.
        /// </summary>
        public int Mode;
        public UInt16 BStart;
        public UInt16 BSize;
        /// <summary>
        /// Both constructors assign this field, so the initial value 3 is always replaced.
        /// </summary>
        public UInt16 Bias = 3;

        /// <summary>
        /// Reads each setting through getXmlParameter under the BMask element name and narrows it
        /// with a cast, so a value too large for UInt16 wraps instead of failing.
        /// </summary>
        public BMask(XmlNodeReader reader)
        {
            Mode = (int)getXmlParameter(reader, XmlFilterName, "Mode", 0);
            BStart = (UInt16)getXmlParameter(reader, XmlFilterName, "BStart", 0);
            BSize = (UInt16)getXmlParameter(reader, XmlFilterName, "BSize", 0);
            Bias = (UInt16)getXmlParameter(reader, XmlFilterName, "Bias", 0);
        }

        public BMask(int mode, UInt16 bstart, UInt16 bsize, UInt16 bias)
        {
            Mode = mode;
            BStart = bstart;
            BSize = bsize;
            Bias = bias;
        }

        public override void ApplyFilter(PFImage image)
        {
            switch (Mode)
            {
                case 0:
                    CloneStamp(ref image, BStart, BSize, Bias);
                    break;
                case 1:
                    CloneStampR(ref image, BStart, BSize, Bias);
                    break;
                case 2:
                    AddNoise(ref image, BStart, BSize, Bias);
                    break;
                // LineBlemish treats BStart as a column index of the image as turned by the first
                // Rotate90 call, and the second Rotate90 call follows the repair. TIFF snapshots
                // before and after the repair are written only when the fixed directory exists.
                case 3:
                    image.Rotate90();
                    if (System.IO.Directory.Exists("C:\\Images\\Ceph")) image.SaveToFile("C:\\Images\\Ceph\\R90.tiff","TIFF");
                    LineBlemish(ref image, BStart, BSize,0, Bias);
                    if (System.IO.Directory.Exists("C:\\Images\\Ceph")) image.SaveToFile("C:\\Images\\Ceph\\R90B.tiff", "TIFF");
                    image.Rotate90();
                    break;
                // Same sequence as mode 3, but LineBlemish runs with mode 1, so each pixel takes
                // the median of the least varying profile instead of the whole window.
                case 4:
                    image.Rotate90();
                    if (System.IO.Directory.Exists("C:\\Images\\Ceph")) image.SaveToFile("C:\\Images\\Ceph\\R90.tiff", "TIFF");
                    LineBlemish(ref image, BStart, BSize,1, Bias);
                    if (System.IO.Directory.Exists("C:\\Images\\Ceph")) image.SaveToFile("C:\\Images\\Ceph\\R90C.tiff", "TIFF");
                    image.Rotate90();
                    break;
                case 5:
                    // The mask has one entry per column and marks only column BStart, which must
                    // be below Size.W or the assignment throws.
                    double[] Mask = new double[image.Size.W];

                    Mask[BStart] = 1;

                    image.RemoveBlemish(Mask,BSize);

                    break;
                case 6:

                    image.WhiteBalance(BStart, BSize,Bias);

                    break;
            }
        }

        /// <summary>
        /// Scales every 16-bit value in the areasize rows starting at row blemishstart, row padding
        /// included, by a random fraction up or down. The fraction is Next(noiselevel*10)/1000, so
        /// noiselevel 3 gives 0 to 0.029. A pixel of 1000 with fraction 0.02 becomes 1020 or 980,
        /// and noiselevel 0 makes every fraction 0.
        /// </summary>
        private unsafe void AddNoise(ref PFImage image, UInt16 blemishstart,
            UInt16 areasize, int noiselevel)
        {
            fixed (byte* bpPixel = &image.Pixels[0])
            {

                System.Random generator = new
                System.Random();
                // Seeded from the first generator, this one only picks the sign, so sign and size
                // come from separate streams.
                System.Random generator2 = new
                System.Random(generator.Next());
                UInt16* bp = (UInt16*)( bpPixel + image.HeaderLength * 2);
                
                UInt16* p = bp;
                p = MoveLine16(ref p, image.NumLineDWords,
                    blemishstart);
                UInt16* cloneend = p;
                cloneend = MoveLine16(ref cloneend,
                image.NumLineDWords, areasize);
                double tempvalue=0;

                double percent = 0;
                for (; p < cloneend; p++)
                {
                    percent = generator.Next(noiselevel*10)/1000.0;
                    if (generator2.Next(2) > 0)
                    {
                        tempvalue = p[0] + (double)p[0] * percent;
                    }
                    else
                    {
                        tempvalue = p[0] - (double)p[0] * percent;
                    }
                    // Clamping keeps the result inside UInt16 before the cast; 65000 raised by
                    // 2.9% would reach about 66885.
                    if (tempvalue > 65535) tempvalue = 65535;
                    if (tempvalue < 0) tempvalue = 0;
                    p[0]=(UInt16)tempvalue;
                }
            }    
        }

        /// <summary>
        /// Covers row blemishstart with square patches copied from bias rows higher. For clonesize
        /// 4 and bias 3, each 8x8 patch is read from rows blemishstart-7 to blemishstart and
        /// written to rows blemishstart-4 to blemishstart+3. So blemishstart must be at least
        /// clonesize+bias, and rows up to blemishstart+clonesize-1 must exist.
        /// </summary>
        private unsafe void CloneStamp(ref PFImage image, UInt16 blemishstart,
            UInt16 clonesize, int bias)
        {
            fixed (byte* bpPixel = &image.Pixels[0])
            {
                UInt16* bp;
                // Holds one 2c by 2c patch. Copying through it matters because source and target
                // rows overlap whenever bias is below 2*clonesize, as in the example above. A
                // clonesize of 0 leaves it empty, and pinning buffer[0] then throws.
                UInt16[] buffer = new UInt16[clonesize * 2 * (clonesize * 2)];
                bp = (UInt16*)( bpPixel + image.HeaderLength*2);

                UInt16* p = bp;
                p = MoveLine16(ref p, image.NumLineDWords,
                    blemishstart);
            UInt16* cloneend = p;
            cloneend = MoveLine16(ref cloneend,
                image.NumLineDWords, (UInt16)(1));
            // A patch reaches clonesize pixels left and clonesize-1 right of its centre, so
            // pulling both ends in by clonesize keeps every patch inside the row span. Stepping by
            // 2*clonesize lays the patches side by side without overlap.
            p += clonesize;
            cloneend -= clonesize;
            for (; p < cloneend; p += clonesize * 2)
                {
                    UInt16* pclonestart = p;
                    pclonestart = MoveBackLine16(ref pclonestart,
                        image.NumLineDWords, bias);
                    FillCloneBuffer(ref buffer, clonesize,
                        pclonestart, image.NumLineDWords);
                    ApplyCloneBuffer(ref buffer, clonesize,
                        p, image.NumLineDWords);
                }
            }
        }

        /// <summary>
        /// Copies the 2c by 2c block that starts clonesize rows up and clonesize pixels left of
        /// pclonestart into buffer, row by row. ApplyCloneBuffer uses the same offsets in the other
        /// direction, so the two must stay in step.
        /// </summary>
        private unsafe void FillCloneBuffer(ref UInt16[] buffer,
            UInt16 clonesize, UInt16* pclonestart, UInt16 numlinedwords)
        {
            UInt16* pclone = pclonestart;
            pclone = MoveBackLine16(ref pclone, numlinedwords, clonesize);
            pclone -= clonesize;
            fixed (UInt16* pbuffer = &buffer[0])
            {
                UInt16* srcbuf = pbuffer;
                UInt16* dstbuf = pclone;
                for (int row = 0; row < clonesize * 2; row++)
                {
                    for (int col = 0; col < clonesize*2; col++)
                        *srcbuf++ = *dstbuf++;
                    // Each buffer row restarts from the next image row's left edge instead of
                    // running on, because image rows lie further apart than the patch width.
                    pclone = MoveLine16(ref pclone, numlinedwords, 1);
                    dstbuf = pclone;
                }
            }
        }

        private unsafe void ApplyCloneBuffer(ref UInt16[] buffer,
            UInt16 clonesize, UInt16* pclonestart, UInt16 numlinedwords)
        {
            UInt16* pclone = pclonestart;
            pclone = MoveBackLine16(ref pclone, numlinedwords, clonesize);
            pclone -= clonesize;
            fixed (UInt16* pbuffer = &buffer[0])
            {
                UInt16* srcbuf = pbuffer;
                UInt16* dstbuf = pclone;
                for (int row = 0; row < clonesize * 2; row++)
                {
                    for (int col = 0; col < clonesize * 2; col++)
                        *dstbuf++ = *srcbuf++;
                    pclone = MoveLine16(ref pclone, numlinedwords, 1);
                    dstbuf = pclone;
                }
            }
        }

        /// <summary>
        /// Replaces clonesize rows starting at row b = blemishstart with rows mirrored from above:
        /// row b+i gets row b-shift-i. With shift 3 and clonesize 2, row b takes row b-3 and row
        /// b+1 takes row b-4, so rows back to b-shift-clonesize+1 must exist. Every position in the
        /// row stride is copied, padding included.
        /// </summary>
        private unsafe void CloneStampR(ref PFImage image, UInt16 blemishstart,
            UInt16 clonesize, int shift)
        {
            fixed (byte* bpPixel = &image.Pixels[0])
            {
                UInt16* bp;

                bp = (UInt16*)( bpPixel + image.HeaderLength*2);

                UInt16* p = bp;
                p = MoveLine16(ref p, image.NumLineDWords,
                    blemishstart);
                UInt16* cloneend = p;
                cloneend = MoveLine16(ref cloneend,
                    image.NumLineDWords, (UInt16) (1));
                for (; p < cloneend; p++)
                {
                    UInt16* source = p;
                    source = MoveBackLine16(ref source,
                        image.NumLineDWords, shift);

                    for (int i = 0; i < clonesize; i++)
                    {
                        // p and source move out by i rows and back after the copy, so both return
                        // to rows b and b-shift before the next i.
                        p = MoveLine16(ref p, image.NumLineDWords, i);
                        source = MoveBackLine16(ref source,
                            image.NumLineDWords, i);
                        *p = *source;
                        p = MoveBackLine16(ref p, image.NumLineDWords, i);
                        source = MoveLine16(ref source, image.NumLineDWords, i);
                    }
                }
            }
        }

        /// <summary>
        /// Population standard deviation, dividing by the count, truncated to an integer;
        /// {2,4,4,4,5,5,7,9} has mean 5 and gives 2.
        /// </summary>
        private int CalcSTD(int[] buffer)
        {
            double avg = 0;
            double std = 0;

            for (int i = 0; i < buffer.Length; i++)
            {
                avg = avg + buffer[i];
            }
            avg = avg / buffer.Length;
            for (int i = 0; i < buffer.Length; i++)
            {
                std = std + (buffer[i]-avg)*(buffer[i]-avg);
            }
            return (int)(Math.Sqrt(std/buffer.Length));

        }

        /// <summary>
        /// Rewrites column linenum row by row from a window of neighbouring pixels. The window
        /// spans up to bias columns on each side, plus up to size/2 rows above and size/2 rows from
        /// the current row down, all clipped at the image edges. The column itself is left out, so
        /// values written in earlier rows never feed later ones. A size below 2, or no neighbour
        /// column, leaves the window empty and the median read throws.
        /// </summary>
        public unsafe void LineBlemish(ref PFImage image, 
            UInt16 linenum, int size,int mode, int bias)
        {
            fixed (byte* bpPixel = &image.Pixels[0])
            {
                UInt16* bp;
            
               
                // Neighbour counts to the left and right; with bias 3, column 1 gets 1 on the left
                // and 3 on the right.
                int tempbias = Math.Min(linenum, bias);
                int tempbias2 = Math.Min(image.Size.W - 1 - linenum, bias);
                
                bp = (UInt16*)(bpPixel + image.HeaderLength * 2);
                UInt16* lineend = bp + ( image.Size.W );
                
                UInt16* p = bp;
                p = MoveLine16(ref p, image.NumLineDWords, image.Size.H );
                int i=0;
                while (bp < p)
                {
                    // Rows above, and rows from this one down. At i=0 with size 6 that is 0 above
                    // and 3 below, so rows 0 to 2 are read.
                    int tempsize = Math.Min(i, size / 2);
                    int tempsize2 = Math.Min(image.Size.H - i, size / 2);
                    UInt16* cloneend = bp + linenum;
                    UInt16* lineStart = cloneend;
                    lineStart = MoveBackLine16(ref lineStart,
                        image.NumLineDWords, tempsize);
                    UInt16* lineStop = cloneend;
                    lineStop = MoveLine16(ref lineStop,
                        image.NumLineDWords, tempsize2);
                     

                    // Both arrays receive the same window values in row order. tempbuffer2 is
                    // sorted for the median, while buffer keeps the layout that mode 1 reads back
                    // as a grid.
                    int[] tempbuffer2= new int[(tempbias + tempbias2) * (tempsize2+tempsize)];
                    int[] buffer = new int[(tempbias+tempbias2)*(tempsize2+tempsize)];
                    int index = 0;
                    while (lineStart < lineStop)
                    {


                        for (UInt16* x = lineStart - tempbias; x <= lineStart + tempbias2; x++)
                        {

                            if (x != lineStart)
                            {
                                buffer[index] = x[0];
                                tempbuffer2[index++] = x[0];
                            }
                        }
                        
                         NextLine16(ref lineStart, image.NumLineDWords);
                    }
                    Array.Sort(tempbuffer2);
                    // Takes the upper middle element at index Length/2; with 36 values that is the
                    // 19th smallest.
                    UInt16 median = (UInt16)tempbuffer2[buffer.Length / 2];
                    if (mode == 0)
                    {
                        cloneend[0] = median;
                        buffer = null;
                        tempbuffer2 = null;
                    }
                    else
                    {
                        // Grid indexed as [neighbour column, window row], filled in the same
                        // row-major order as buffer.
                        int[,] tempbuf = new int[tempbias + tempbias2, tempsize + tempsize2];
                        int indexx = 0;
                        for (int ii = 0; ii < (tempsize + tempsize2); ii++)
                        {
                            for (int jj = 0; jj < (tempbias + tempbias2); jj++)
                            {
                                // A zero median skips the outlier test, since every ratio would be
                                // infinite or undefined. Otherwise a value above 1.5 times or
                                // below half the median is replaced by it: a median of 1000
                                // replaces 1600 and 400 but keeps 1400.
                                if (median != 0)
                                {
                                    if ((((double)buffer[indexx] / (double)median) > 1.5)
                                        || (((double)buffer[indexx] / (double)median) < 0.5))
                                    {
                                        tempbuf[jj, ii] = median;
                                    }
                                    else
                                    {
                                        tempbuf[jj, ii] = buffer[indexx];
                                    }
                                }
                                else
                                {
                                    tempbuf[jj, ii] = buffer[indexx];
                                }
                                indexx++;
                            }
                        }
                        double stderrbase = 0;
                        double stderrp1 = 0;
                        double stderrp2 = 0;

                        // Mean of each window row across its neighbours, using integer division;
                        // its spread measures change from row to row.
                        int[] tempbuffer=new int[tempsize+tempsize2];
                        indexx = 0;
                        for (int ii = 0; ii < (tempsize + tempsize2); ii++)
                        {
                            for (int jj = 0; jj < (tempbias + tempbias2); jj++)
                            {
                                tempbuffer[ii] = tempbuffer[ii] + tempbuf[jj,ii];
                            }
                            tempbuffer[ii] = tempbuffer[ii] / (tempbias + tempbias2);
                        }

                        stderrbase=CalcSTD(tempbuffer);
                        // Mean of each neighbour column down the window; its spread measures
                        // change from column to column.
                        int[] buffer2 = new int[tempbias + tempbias2];
                        for (int jj = 0; jj < (tempbias + tempbias2); jj++)
                        {
                            for (int ii = 0; ii < (tempsize + tempsize2); ii++)
                            {
                                buffer2[jj] = buffer2[jj] + tempbuf[jj,ii];
                            }
                            buffer2[jj] = buffer2[jj] / (tempsize + tempsize2);
                        }
                        stderrp1=CalcSTD(buffer2);

                        indexx = 0;
                        // Main diagonal tempbuf[k,k]. When the window has fewer rows than
                        // neighbour columns, the loop stops early and the remaining entries stay
                        // 0.
                        int[] temparray = new int[tempbias + tempbias2];
                        for (int jj = 0; jj < (tempbias + tempbias2); jj++)
                        {
                            temparray[jj] = tempbuf[jj, indexx];
                            indexx++;
                            if (indexx >= (tempsize + tempsize2)) break;
                        }
                        stderrp2=CalcSTD(temparray);
                        indexx = 0;
                        // Anti-diagonal, pairing the last neighbour column with the first window
                        // row; it stops early in the same way.
                        int[] temparray2 = new int[tempbias + tempbias2];
                        for (int jj = (tempbias + tempbias2) - 1; jj >= 0; jj--)
                        {
                            temparray2[jj] = tempbuf[jj, indexx];
                            indexx++;
                            if (indexx >= (tempsize + tempsize2)) break;
                        }
                        double stderrp3=CalcSTD(temparray2);
                        // Picks the smallest spread. On ties the order is row means, column means,
                        // anti-diagonal, then the diagonal in the else branch, and the pixel gets
                        // the upper median of the chosen array.
                        double t1 = Math.Min(stderrbase, stderrp1);
                        double t2 = Math.Min(stderrp2, t1);
                        double t3 = Math.Min(stderrp3, t2);
                        if (t3 == stderrbase)
                        {
                            Array.Sort(tempbuffer);
                            cloneend[0] = (UInt16)tempbuffer[tempbuffer.Length/2];
                        }
                        else if (t3 == stderrp1)
                        {
                            Array.Sort(buffer2);
                            cloneend[0] = (UInt16)buffer2[buffer2.Length /2];
                        }
                        else if (t3 == stderrp3)
                        {
                            Array.Sort(temparray2);
                            cloneend[0] = (UInt16)temparray2[temparray2.Length / 2];
                        }
                        else
                        {

                            Array.Sort(temparray);
                            cloneend[0] = (UInt16)temparray[temparray.Length / 2];
                        }
                    }
                    // Moves to the next row; the loop ends when bp reaches p, which lies Size.H
                    // rows past the start.
                    NextLine16(ref bp, image.NumLineDWords);
                    NextLine16(ref lineend, image.NumLineDWords);

                    i++;
                }
            }
        }

        /// <summary>
        /// Overwrites size rows starting at row linenum with a linear blend between row linenum and
        /// row linenum+size, pixel by pixel over Size.W columns. Row linenum keeps its values, and
        /// row linenum+size-1 takes those of row linenum+size. size must be at least 2, because
        /// integer division by size-1 throws when size is 1.
        /// </summary>
        public unsafe void AdjustGain(ref PFImage image,
            UInt16 linenum, int size, int bias)
        {
            fixed (byte* bpPixel = &image.Pixels[0])
            {
                UInt16* bp = (UInt16*)( bpPixel + image.HeaderLength * 2);
                UInt16* p = bp;
                p = MoveLine16(ref p, image.NumLineDWords,
                    linenum);
                bp = p;
                UInt16* bp2=bp;
                bp2 = MoveLine16(ref bp2, image.NumLineDWords, size);

                UInt16* p2=bp;
                UInt16* p3 = bp2;

                bp = (UInt16*)(bpPixel + image.HeaderLength * 2);
                p = bp;
                p = MoveLine16(ref p, image.NumLineDWords,
                    linenum);
                bp = p;
                bp2 = bp;
                bp2 = MoveLine16(ref bp2, image.NumLineDWords, size);

                
                UInt16* cloneend = bp;
                cloneend = MoveLine16(ref cloneend,
                    image.NumLineDWords, (UInt16)(1));

                int i = 0;
                // cloneend advances together with p, so the loop ends through the i >= size check,
                // not through this test.
                while (p < cloneend)
                {
                    if (i >= size) break;
                    UInt16* linestart = p;
                    UInt16* linestop = linestart+image.Size.W;
                    p2 = bp;
                    p3 = bp2;
                    while (linestart < linestop)
                    {

                        // The arithmetic is done in int before the value becomes a double. With
                        // row values 100 and 200 and size 5, rows 0 to 4 get 100, 125, 150, 175
                        // and 200, and any remainders are dropped.
                        double newval = ((((int)p3[0] - (int)p2[0]) * (i ) / (size - 1)) + (int)p2[0]);
                        if (newval > 65535) newval = 65535;
                        if (newval < 0) newval = 0;
                        linestart[0] = (UInt16)newval;
                        linestart++;
                        p3++;
                        p2++;
                    }
                    NextLine16(ref p, image.NumLineDWords);
                    NextLine16(ref cloneend, image.NumLineDWords);
                    i++;
                }
            }
        }

    }
}
