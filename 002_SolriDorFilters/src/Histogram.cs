namespace SolriDor.Filters
{
    using System;

    /// <summary>
    ///   histogram calculation and threshold find routines
    /// </summary>
    internal class Histogram
    {
        #region Fields (7) 

        /// <summary>
        /// Top of the 16-bit range; FG_Triangle divides it by binSize to get the end of its bin
        /// search.
        /// </summary>
        private const int _MAX_VALUE = 0xffff;
        private ushort MASK = 255;
        private PFImage Piximage;
        private bool SMOOTH_HISTOGRAM = true;

        private int binSize;
        public bool MONOCHROME2 = true;
        public int[] pixHist;
        public int pixMax;
        public int pixMin;

        private double histTrim = 0.04;

        #endregion Fields

        #region Constructors (1) 

        /// <summary>
        ///   constructor
        /// </summary>
        public Histogram(PFImage ip, int binsize)
        {
            // binSize must be a positive divisor-friendly value: every pixel value v lands in bin
            // v / binSize, so with binSize 16 the histogram has 4096 bins.
            binSize = binsize;
            // The histogram works on its own copy of the image, so the caller's image is never
            // read again after construction.
            Piximage = new PFImage(ip);
            // 65536 / binSize bins, rounded up, cover values 0..65535; a binSize that does not
            // divide 65536 leaves a short last bin.
            pixHist = new int[(65536 + binSize - 1) / binSize];
        }

        #endregion Constructors

        #region Methods (9) 

        // Public Methods (2) 

        /// <summary>
        ///   compute histogram
        /// </summary>
        public unsafe void compute()
        {
            fixed (byte* pixels = Piximage.Pixels)
            {
                int width = Piximage.Size.W;
                int height = Piximage.Size.H;
                // Pixels left over at the end of each row once width pixels are read, in 16-bit
                // units: a row holds NumLineDWords * 2 ushorts.
                int step = Piximage.NumLineDWords * 2 - width;

                ushort* pixPtr = (ushort*)pixels;
                for (int y = 0; y < Piximage.Size.H; y++)
                {
                    for (int x = 0; x < Piximage.Size.W; x++)
                    {
                        // Each pixel counts once, in bin value / binSize.
                        pixHist[(*pixPtr++) / binSize]++;
                    }
                    // Skip the row padding so the next row starts at its first pixel.
                    pixPtr += step;
                }

                // histogram trim
                if (MONOCHROME2)
                {
                    // With MONOCHROME2 the lowest 4% of pixel counts are dropped; otherwise the
                    // highest 4% are dropped.
                    trimHist(pixHist, histTrim, 0.0);
                }
                else
                {
                    trimHist(pixHist, 0.0, histTrim);
                }
                for (int i = 0; i < pixHist.Length; i++)
                {
                    if (pixHist[i] > 0)
                    {
                        pixMin = i;
                        break;
                    }
                }
                // Widen the range by one bin on each side so the first and last occupied bins lie
                // inside it, unless already at an edge.
                if (pixMin > 0)
                    pixMin--;
                // The loop stops before bin 0, so pixMax stays at its previous value when only bin
                // 0 holds pixels.
                for (int i = pixHist.Length - 1; i > 0; i--)
                {
                    if (pixHist[i] > 0)
                    {
                        pixMax = i;
                        break;
                    }
                }
                if (pixMax < pixHist.Length - 1)
                    pixMax++;

                // histogram smoothing
                if (SMOOTH_HISTOGRAM)
                {
                    // Smoothing works on the cumulative histogram: sum[i] is the running total
                    // from pixMin up to bin i.
                    int[] sum = new int[65536 / binSize];
                    sum[pixMin] = pixHist[pixMin];
                    for (int i = pixMin + 1; i < pixMax; i++)
                    {
                        sum[i] = sum[i - 1] + pixHist[i];
                    }
                    for (int i = pixMin + 1; i < pixMax - 1; i++)
                    {
                        // A 3-point moving average of the running total, done in place, so each
                        // point already sees the smoothed value on its left.
                        sum[i] = (sum[i - 1] + sum[i] + sum[i + 1]) / 3;
                    }
                    for (int i = pixMin + 2; i < pixMax - 2; i++)
                    {
                        // A second 5-point moving average over the cumulative curve, with the same
                        // in-place ordering effect.
                        sum[i] = (sum[i - 2] + sum[i - 1] + sum[i] + sum[i + 1] + sum[i + 2]) / 5;
                    }
                    for (int i = pixMin + 1; i < pixMax; i++)
                    {
                        // Differencing the smoothed running total turns it back into bin counts,
                        // now smoothed; bins at pixMin and pixMax keep their original counts.
                        pixHist[i] = sum[i] - sum[i - 1];
                    }
                }
            }
        } // compute()
        /// <summary>
        /// Removes trimLeft and trimRight fractions of the total pixel count from the low and high
        /// ends of hist, zeroing bins wholly inside the trimmed part and reducing the bin where it
        /// ends. For 1000 pixels and trimLeft 0.04, the first 40 pixels are taken from the lowest
        /// bins.
        /// </summary>
        private void trimHist(int[] hist, double trimLeft, double trimRight)
        {

            int sum = 0;
            for (int i = 0; i < hist.Length; i++)
                sum += hist[i];

            // Truncation to int means a trim under one pixel removes nothing.
            int left = (int)(trimLeft * sum);
            int right = (int)(trimRight * sum);
            int pos = 0;
            while (left > 0)
            {
                if (hist[pos] < left)
                {
                    left -= hist[pos];
                    hist[pos] = 0;
                }
                else
                {
                    hist[pos] -= left;
                    left = 0;
                }
                pos++;
            }

            pos = hist.Length - 1;

            while (right > 0)
            {
                if (hist[pos] < right)
                {
                    right -= hist[pos];
                    hist[pos] = 0;
                }
                else
                {
                    hist[pos] -= right;
                    right = 0;
                }
                pos--;
            }
        }

        /// <summary>
        ///   mean bin of the histogram
        /// </summary>
        /// <param name="iMin"> first bin </param>
        /// <param name="iMax"> bin after the last one </param>
        public int mean(int iMin, int iMax)
        {
            // long sums keep i * count from overflowing for large images.
            long sumA = 0;
            long sumB = 0;
            for (int i = iMin; i < iMax; i++)
            {
                sumA += pixHist[i];
                sumB += (long)i * pixHist[i];
            }
            // An empty range returns 0 rather than dividing by zero.
            if (sumA == 0)
                sumA = 1;
            return (int)(sumB / sumA);
        } // mean()

        /// <summary>
        ///   Calculate triangle threshold from a histogram
        /// </summary>
        /// <remarks>
        ///   This method calculates the thresholding level based to the triangle project by Zack,G.W.
        ///   1977 Automatic measurement of sister chromatid exchange frequency.<em>J. Histochem. Cytochem.
        ///     25</em>, 741-753
        /// </remarks>
        public int Triangle()
        {
            // Triangle algorithm
            // 1. find pixMax - max intensity value in the image
            // 2. find max of histogram, distMax at binMax
            // 3. find distance to the line from histMax , pixMax
            // 3b. find thresh for Max distance
            // 4. go back to histMax and set threshold value

            // Find value with largest area
            int valueMax = 0;
            int valueMaxPos = 0;
            for (int i = pixMin; i < pixMax; i++)
            {
                if (pixHist[i] > valueMax)
                {
                    valueMaxPos = i;
                    valueMax = pixHist[i];
                }
            }
            // Represent line from max histogram value to pixMax as ax + by + c = 0.
            double slpe = pixHist[pixMax] - pixHist[valueMaxPos];
            double sinTheta = valueMaxPos - pixMax;

            // normalize
            double norm = Math.Sqrt(slpe * slpe + sinTheta * sinTheta);
            slpe /= norm;
            sinTheta /= norm;
            // norm now holds the line constant, so a point on the line gives distance 0.
            norm = slpe * pixMax + sinTheta * pixHist[pixMax];

            // calculate distances from line to histogram values
            // save maxumum
            int bMaxPos = pixMin;
            double distMax = 0.0;
            double dist;

            // Searches only between the peak and pixMax, taking the bin farthest from the line on
            // the positive side.
            for (int i = valueMaxPos; i <= pixMax; i++)
            {
                dist = slpe * i + sinTheta * pixHist[i] - norm;
                if (dist > distMax)
                {
                    bMaxPos = i;
                    distMax = dist;
                }
            }
            // Returns one bin below the farthest point; when no bin lies above the line this gives
            // pixMin - 1.
            bMaxPos--; // subtract 1 from the bin index to get the intensity value.

            return bMaxPos;
        } // Triangle()

        /// <summary>
        ///   auto-Threshold to determine foreground
        /// </summary>
        /// <remarks>
        ///   used: mean()
        /// </remarks>
        /// <returns>threshold bin</returns>
        public int FG_Triangle()
        {
            // Truncation level depends on the mean intensity
            int mean = this.mean(0 / this.binSize, _MAX_VALUE / this.binSize);
            // A brighter mean image moves the start of the peak search higher: above 55000 it
            // starts at 65200, above 45000 at 65000, otherwise at 64500.
            int truncation;
            if (mean * binSize > 55000)
                truncation = 65200;
            else if (mean * binSize > 45000)
                truncation = 65000;
            else
                truncation = 64500;
            //
            // Find peak of histogram
            int valueMax = 0;
            int valueMaxPos = 0;
            // The search ends one bin before _MAX_VALUE / binSize, so the very top bin is never
            // taken as the peak.
            for (int i = truncation / this.binSize; i < _MAX_VALUE / this.binSize; i++)
            {
                if (pixHist[i] > valueMax)
                {
                    valueMaxPos = i;
                    valueMax = pixHist[i];
                }
            }
            // No peak found, or the peak sits on the first searched bin, counts as no bright
            // foreground peak; pixMax is returned instead.
            if (valueMaxPos == 0 || valueMaxPos == truncation / this.binSize)
            {
                return pixMax;
            }

            // Represent line from max histogram value to pixMin as ax + by + c = 0.
            double slpe = pixHist[valueMaxPos] - pixHist[pixMin];
            double sinTheta = valueMaxPos - pixMin;

            // normalize
            double norm = Math.Sqrt(slpe * slpe + sinTheta * sinTheta);
            slpe /= norm;
            sinTheta /= norm;
            norm = sinTheta * pixHist[valueMaxPos] - slpe * valueMaxPos;

            // calculate distances from line to histogram values
            // save maxumum
            int bMaxPos = pixMin;
            double distMax = 0.0;
            double dist;

            for (int i = valueMaxPos; i >= pixMin; i--)
            {
                // Sign is flipped so bins below the line, in the valley before the peak, give
                // positive distances.
                dist = -(sinTheta * pixHist[i] - slpe * i - norm);
                if (dist > distMax)
                {
                    bMaxPos = i;
                    distMax = dist;
                }
            }
            // Returns one bin below the chosen bin; pixMin - 1 if no bin lies below the line.
            bMaxPos--; // subtract 1 from the bin index to get the intensity value.

            return bMaxPos;
        } // FG_Triangle()

        //
        // smoothing
        // (replace pixel with average of the neighborhood)
        //

        public unsafe PFImage smooth(PFImage ipin)
        {
            // Indexing uses width as the row stride, padding included.
            int width = ipin.NumLineDWords * 2;
            int height = ipin.Size.H;

            // The output starts as a copy, so border rows and columns keep their input values.
            PFImage res = new PFImage(ipin);

            fixed (byte* pIn = ipin.Pixels)
            {
                fixed (byte* pOut = res.Pixels)
                {
                    ushort* pixelsIn = (ushort*)pIn;
                    ushort* pixelsOut = (ushort*)pOut;

                    int y, m, p;
                    for (y = 1; y < height - 1; y++)
                    {
                        m = y * width;
                        p = m - width;
                        int q = m + width;
                        for (int x = 1; x < ipin.Size.W - 1; x++)
                        {
                            // 3x3 weights 1-2-1 / 2-4-2 / 1-2-1 divided by 16: the 0.25/0.5/1.0
                            // weights add up to 4, and the extra /4.0 gives the total. Sum 16
                            // keeps a flat area unchanged.
                            pixelsOut[m + x] =
                                 (ushort)((0.25 * pixelsIn[p + x - 1] + 0.5 * pixelsIn[p + x] + 0.25 * pixelsIn[p + x + 1] 	// top row
                                        + 0.5 * pixelsIn[m + x - 1] + 1.0 * pixelsIn[m + x] + 0.5 * pixelsIn[m + x + 1] 	// midle
                                        + 0.25 * pixelsIn[q + x - 1] + 0.5 * pixelsIn[q + x] + 0.25 * pixelsIn[q + x + 1]) / 4.0);	// bottom row

                        } //x
                    } //y
                } //fixed
            }
            return res;
        } // smooth()

        #endregion Methods
    } // class Histogram
}
