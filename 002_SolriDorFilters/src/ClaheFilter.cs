/*
 * Rewrites a 16-bit image in place through a 65536-entry lookup table built from that image's own
 * histogram. ApplyFilter pins the pixel buffer and calls BuildLUT once to fill the transfer table
 * tffunction from the pixel data. It then maps every sample of every line through that table. Both
 * passes work on inverted samples (65535 minus the stored value), so the table is indexed and
 * filled in that inverted domain and each result is inverted back before it is written. mode picks
 * how the table is derived; mode 4 also runs FindMetalRange on a second histogram taken only from
 * an inner window of the image.
 */
using System;
using System.Xml;


namespace SolriDor.Filters
{
/// <summary>
/// Histogram based contrast equalization filter
/// </summary>
public unsafe class ClaheFilter : BaseFilter
{
    // xml filter constants
    public const string XmlFilterName = "CLAHE";

    //Other parameters
    public int mode = 0;
    /// <summary>
    /// slope and target each serve several roles. In mode 3 they are the width and centre of the
    /// Gaussian, and target is also its output scale. In BuildLUT they are the first and last row
    /// index that feed the local histogram pfl. Mode 6 also reads target as a percentage.
    /// </summary>
    public double slope = 2;
    public ushort target = 32767;
    /// <summary>
    /// BuildLUT overwrites this with 5% of the image width on every call, so this starting value
    /// lasts only until the first run.
    /// </summary>
    public ushort xoffset = 150;
    /// <summary>
    /// Fraction used both for the saturation window in BuildLUT and for the histogram cut level in
    /// modes 5 and 6.
    /// </summary>
    public double threshold = .02;
    /// <summary>
    /// Ratio that the chosen bin's height, relative to the peak, must exceed in FindMetalRange.
    /// </summary>
    public double metalthreshold = .1;
    /// <summary>
    /// Histogram of inverted samples indexed by value; modes 0 and 3 turn it into a cumulative
    /// fraction in place.
    /// </summary>
    double[] pffunction = new double[65536] ;
    /// <summary>
    /// Transfer table: inverted input value to inverted output value, read by ApplyFilter.
    /// </summary>
    double[] tffunction = new double[65536] ;
    /// <summary>
    /// Histogram of the gated inner window only, used by mode 4 through FindMetalRange.
    /// </summary>
    double[] pffunctionlocal = new double[65536] ;

	/// <summary>
	/// Constructor for CLAHE
	/// Expects (from Reader.Value):
	/// <Filter Name = "CLAHE" Slope="2" Target="32767" Threshold="2" Mode="0"/>
	/// 
	/// Note Mode: 0 = old, 1 = hist eq, 2 = alt hist eq, 3 = Gaussian, 4 = local HIst eq
	/// </summary>
	/// <param name="reader"></param>
	/// 
	
    public ClaheFilter( XmlNodeReader reader )
 	{
            // The casts drop fractions, so Slope 2.7 becomes 2 and the default Target 32767.5
            // becomes 32767.
            this.slope = (int) getXmlParameter(reader, XmlFilterName, "Slope", 2M);
            this.target = (ushort) getXmlParameter(reader, XmlFilterName, "Target", 32767.5M);
			// Threshold and MetalThreshold are whole percentages, and the cast to ushort happens
			// before the division. So Threshold="2" gives 0.02, and "2.9" also gives 0.02.
			threshold = (ushort) getXmlParameter(reader, XmlFilterName, "Threshold", 2M) / 100.0;
			mode = (ushort) getXmlParameter(reader, XmlFilterName, "Mode", 0M);
			metalthreshold = (ushort) getXmlParameter(reader, XmlFilterName, "MetalThreshold", 10M) / 100.0;
	}


  /// <summary>
  /// Builds the filter without XML. threshold is a whole percentage as in the XML path, and
  /// metalthreshold keeps its default of 0.1.
  /// </summary>
  public ClaheFilter(ushort slope, ushort target, ushort threshold, int mode)
  {
      this.slope = slope;
      this.target = target;
      this.threshold = (double)threshold / 100.0;
      this.mode = mode;
  }
     

  public void ClaheFilterInit()
  {
      
  }

 /// <summary>
  /// Applies the Clahe algorithm to the given image
  /// 
  /// Note: A transfer function is built from the histogram of the image and every
  /// pixel is then mapped through it.
  ///  
  /// </summary>
  /// <param name="image">Image to run the filter on</param>
        public override unsafe void ApplyFilter( PFImage image )
        {
        // Pinning the byte array keeps the pointers valid for the whole pass. Samples are read as
        // 16-bit words starting HeaderLength words past the first byte.
        fixed ( byte * data = &image.Pixels[0])
        {
        ushort* pdata,end,enddata,lastline;
        ushort min=0;
        ushort max=65535;
       	enddata = (ushort*) data + image.HeaderLength; 
             // end marks the end of the current row: it starts one line step past the row start,
             // and the two pointers are stepped together afterwards.
             end = (ushort*)( enddata);
	                __NextLine16( ref end,image.NumLineDWords);
	         lastline = enddata;
	         // lastline is H line steps past the first row, which is where the row loop stops.
	         lastline = __MoveLine16( ref lastline, image.NumLineDWords, image.Size.H);
            
                // The table must be complete before the loop below, because every pixel is looked
                // up in it; the returned double is not used here.
                BuildLUT(
                    enddata,
                    ref pffunction,
                    ref pffunctionlocal,
                    ref tffunction,
                    ref min,
                    ref max,
                    image.Size.W,
                    image.Size.H,
                    image.NumLineDWords,
                    this.threshold,
                    metalthreshold,
                    mode);

                // iterate over our image data
                while ( enddata < lastline )
                {
                    pdata = enddata;

                    if (pffunction != null)
                    {
                        while (pdata < end)
                        {
                            // Example: a stored 60000 is looked up at index 5535, and a table
                            // value of 20000 is written back as 45535.
                            int curval = 65535 - *pdata;
                            curval = (int)tffunction[(ushort)curval];

                            // The table holds doubles, so the clamp keeps the ushort cast within
                            // 0..65535 whatever value was looked up.
                            if (curval > 65535)
                                curval = 65535;
                            if (curval < 0)
                                curval = 0;

                            *pdata = (ushort)(65535 - (ushort)curval);
                            pdata = pdata + 1;
                        }
                    }
	            	// Stepping both pointers by the same stride keeps end exactly one line ahead
	            	// of enddata.
	            	__NextLine16( ref enddata,image.NumLineDWords);
	            	__NextLine16( ref end,image.NumLineDWords);
                }
            

        }
    }


    /// <summary>
    /// Fills tf from the image, using pf and pfl as working histograms, and sets minvalue and
    /// maxvalue according to the mode. It returns the lowest cumulative fraction in mode 3 and
    /// 65535 otherwise. Modes 0 and 3 build tables from the cumulative histogram, modes 1, 5 and 6
    /// build linear ramps, and modes 2 and 4 use square-root weighted equalization. Any other mode
    /// leaves tf all zero, which ApplyFilter turns into 65535 for every pixel.
    /// </summary>
    public unsafe double BuildLUT(ushort* pImageData, ref double[] pf, ref double[] pfl, ref double[] tf,
        ref ushort minvalue, ref ushort maxvalue, ushort imgwidth, ushort imgheight, ushort numdwords,
        double saturation, double metalcutoff, int mode)
    {
        int i;
        ushort Thisvalue;


        int k = 0;
        int numsaturated = 0;

        // assume xoffset is 5 percent of image width
        xoffset = (ushort)(imgwidth * 0.05);


        // Only inverted values between high and low are counted. Example: saturation 0.02 gives
        // low 64224 and high 1310, so about 2% at each end of the range stays out of the
        // histograms.
        ushort low = (ushort)(65535.0 - 65535.0 * (saturation));
        ushort high = (ushort)(65535.0 * (saturation));

        // hack for dexela
        if (mode == 5 || mode == 6)
        {
          // Modes 5 and 6 replace the saturation-derived window with fixed bounds.
          low = 0xe665;
          high = 0x1999;
        }
        // A 10% margin on each side is skipped. Example: width 1000 scans columns 100 through 899,
        // because pmoveline sits 800 words after pline.
        ushort safeoffset = (ushort)(imgwidth * 0.1);
        ushort* pline = pImageData + safeoffset;
        ushort* pmoveline = pline + imgwidth - 2 * safeoffset;
        
        // min and max start at opposite ends, so the first counted value sets both.
        maxvalue = 0;
        minvalue = 65535;

        // The arrays are fields shared across calls, so counts from the previous image must be
        // cleared first.
        for (i = 0; i < pf.Length; i++)
        {
            pf[i] = 0;
            pfl[i] = 0;
        }
        for (i = 0; i < tf.Length; i++)
        {
            tf[i] = 0;
        }

        {
            for (k = 0; k < imgheight; k++)
            {
                for (ushort* pdata = pline; pdata < pmoveline; pdata = pdata + 1)
                {
                    Thisvalue = (ushort)(65535 - *pdata);
                    {

                        if (Thisvalue <= low && Thisvalue >= high)
                        {
                            if (maxvalue < Thisvalue)
                                maxvalue = Thisvalue;
                            if (Thisvalue < minvalue)
                                minvalue = Thisvalue;
                            // pf counts every pixel inside the value window. pfl counts only those
                            // in rows slope through target that are also more than xoffset columns
                            // inside both edges of the scanned span.
                            pf[Thisvalue]++;
                            // check to see if we are gated and we are within x offset range
                            if ((k >= slope) &&
                                (k <= target) &&
                                (pdata - pline > xoffset) &&
                                (pdata < pmoveline - xoffset))
                            {
                                pfl[Thisvalue]++;
                            }
                            // count the number of pixels the filter acts on
                            numsaturated++;
                        }
                    }
                }
                // pline and pmoveline step together, so every row scans the same columns.
                BaseFilter.__NextLine16(ref pline, numdwords);
                BaseFilter.__NextLine16(ref pmoveline, numdwords);
            }
        }
            // 65535 is returned unless mode 3 overwrites it.
            double returnvalue = 65535;
            if (mode == 0)
            {
                // Dividing by the counted total and accumulating turns pf into a cumulative
                // fraction, so pf[65535] reaches 1. Example: if 40% of counted pixels lie at or
                // below index i, tf[i] is 26214.5, which ApplyFilter truncates to 26214.
                pf[0] /= numsaturated;

                for (i = 1; i < pf.Length; i++)
                {
                    pf[i] /= numsaturated;
                    pf[i] += pf[i - 1];

                }

                for (i = 0; i < tf.Length; i++)
                {
                    tf[i] = ((pf[i]*65535)+0.5);
                }
            }

            if (mode == 5)
            {
                double saturation2 = 0;
                ushort maxind = 0;
                ushort maxh = 0;
                // The peak search starts at index 2, so bins 0 and 1 never count as the peak. maxh
                // holds the peak count truncated to ushort.
                for ( i = 2; i < pf.Length; i++)
                {
                    if (maxh < pf[i])
                    {
                        maxh = (ushort)pf[i];
                        maxind = (ushort)(i);
                    }
                }
                // The first bin below the peak that exceeds threshold times the peak height
                // becomes minvalue, and the last such bin above the peak becomes maxvalue. If no
                // bin qualifies, the values from the scan remain. This reads the threshold field
                // rather than the saturation argument. Example: threshold 0.02 and a peak of 5000
                // give a cut of 100.
                saturation2 = threshold * maxh;
                for (i = 0; i < maxind; i++)
                {
                    if (pf[i] > saturation2)
                    {
                        minvalue = (ushort)i;
                        break;
                    }
                }
                for (i = pf.Length - 1; i > maxind; i--)
                {
                    if (pf[i] > saturation2)
                    {
                        maxvalue = (ushort)i;
                        break;
                    }
                }
                // A span wider than 16383 lowers maxvalue by the threshold fraction; with
                // threshold 0.02, 40000 becomes 39200. Mode 5 then always starts its ramp at 0.
                if ((maxvalue - minvalue) > 16383)
                {
                    maxvalue -= (ushort)(maxvalue * threshold);
                }
                minvalue = 0;
            }
            if (mode == 6)
            {
                double saturation2 = 0;
                ushort maxind = 0;
                ushort maxh = 0;
                for ( i = 2; i < pf.Length; i++)
                {
                    if (maxh < pf[i])
                    {
                        maxh = (ushort)pf[i];
                        maxind = (ushort)(i);
                    }
                }
                saturation2 = threshold * maxh;
                for (i = 0; i < maxind; i++)
                {
                    if (pf[i] > saturation2)
                    {
                        minvalue = (ushort)i;
                        break;
                    }
                }
                for (i = pf.Length - 1; i > maxind; i--)
                {
                    if (pf[i] > saturation2)
                    {
                        maxvalue = (ushort)i;
                        break;
                    }
                }
                // When the span is wide, mode 6 also lowers minvalue by target percent; for
                // example, target 10 turns 3000 into 2700. Otherwise the ramp starts at 0.
                if ((maxvalue - minvalue) > 16383)
                {
                    maxvalue -= (ushort)(maxvalue * threshold);
                    minvalue -= (ushort)((target/100.0)*minvalue);
                }
                	else
                	{
            	      minvalue = 0;
                }
            }
            if ((mode == 1) ||
                (mode == 5) ||
                (mode == 6))
            {
                // Mode 6 maps minvalue..maxvalue onto 0..65535; with min 1000 and max 2000, index
                // 1500 gives 32767. Modes 1 and 5 divide i itself by the span. For mode 5, where
                // minvalue is 0, the two forms agree.
                for (i = 0; i <= 65535; i++)
                {

                    if (i < minvalue)
                        tf[i] = 0;
                    else if (i > maxvalue)
                        tf[i] = 65535;
                    else if (mode == 6)
                    {
                        tf[i] = (int)(((i - minvalue) / (double)(maxvalue - minvalue)) * 65535.0);
                    }
                    else tf[i] = (int)((i / (double)(maxvalue - minvalue)) * 65535.0);

                }
            }
            if (mode == 2)
            {
                // mysum is the total weight with the two end bins counted once and the inner bins
                // twice, and alpha scales that total to 65535. The second loop adds each weight in
                // two halves around the assignment. So tf[i] is the scaled weight up to the middle
                // of bin i, and the table rises from tf[0] = 0 to tf[65535] = 65535.
                int d2 = 65535;
                int d1 = 65535;
                double mysum = getWeightedValue(pf, 0);

                double alpha = 0;
                for (i = 1; i < d2; i++)
                {
                    mysum += (2 * getWeightedValue(pf, i));
                }
                mysum += getWeightedValue(pf, d2);
                alpha = d1 / mysum;
                tf[d2] = d2;
                tf[0] = 0;
                mysum = getWeightedValue(pf, 0);

                for (i = 1; i < d2; i++)
                {

                    double hi = getWeightedValue(pf, i);
                    mysum += hi;
                    tf[i] = (int)System.Math.Round(mysum * alpha);
                    mysum += hi;
                }
            }
            if (mode == 4)
            {

                // Mode 4 first derives minvalue from the gated histogram pfl. alpha then scales by
                // 65535 minus minvalue, so a larger minvalue compresses the table, and mysum
                // starts from the weight of bin minvalue rather than bin 0.
                FindMetalRange(pfl, ref minvalue, ref maxvalue, metalcutoff);
                int d2 = 65535;
                int d1 = 65535;

                double mysum = getWeightedValue(pf, minvalue);

                double alpha = 0;
                for (i = 1; i < d2; i++)
                {
                    mysum += (2 * getWeightedValue(pf, i));
                }
                mysum += getWeightedValue(pf, d2);
                alpha = (d1 - minvalue) / mysum;
                tf[d2] = d2;
                tf[0] = 0;
                mysum = getWeightedValue(pf, 0);

                for (i = 1; i < d2; i++)
                {

                    double hi = getWeightedValue(pf, i);
                    mysum += hi;
                    tf[i] = (int)System.Math.Round(mysum * alpha);
                    mysum += hi;
                }

            }
            if (mode == 3)
            {
                //Preset gaussian curve variables
                double[] funarray = new double[tf.Length];
                // gausscalc is multiplied in and divided out again. So funarray[j] is
                // exp(-0.5((j-target)/slope)^2), which is 1 at j = target and about 0.61 one slope
                // away.
                double gaussslope = slope;
                double gausstarget = target;
                double gausscalc = 1 / (gaussslope * System.Math.Sqrt(2 * System.Math.PI));

                //Calculate Log normal CDF
                pf[0] /= numsaturated;
                for (i = 1; i < pf.Length; i++)
                {
                    pf[i] /= numsaturated;
                    pf[i] += pf[i - 1];
                    // pf never decreases, so the smallest value found from index 1 onward is
                    // pf[1]. It becomes the return value and the offset that rescales the
                    // cumulative curve to start at 0.
                    if (pf[i] < returnvalue)
                        returnvalue = pf[i];
                }
                //Generate Gaussian normal function
                for (int j = 0; j < tf.Length; j++)
                {
                    funarray[j] = gausscalc * System.Math.Exp(-.5 * (((j - gausstarget) / gaussslope) * ((j - gausstarget) / gaussslope)));
                    funarray[j] /= gausscalc;
                }
                //CLAHE bit metric
                for (i = 0; i < tf.Length; i++)
                {
                    // tf[i] is the rescaled cumulative fraction times the Gaussian times target,
                    // plus 0.5 for rounding.
                    tf[i] = (((pf[i] - returnvalue) / (1 - returnvalue)) * funarray[i]) * target + .5;
                }


            }
            return returnvalue;
        }
        /// <summary>
        /// Works on the gated histogram. It finds the first and last bins above 1.5% of the peak.
        /// If these span at least 16383, it searches the low end of that range for the bin where
        /// the running average lies furthest above a straight line. minval becomes that bin when
        /// its height relative to the peak exceeds metalcutoff, and 0 otherwise. Returns that
        /// relative height, or 0 on the early exits.
        /// </summary>
        private double FindMetalRange(double[] pfl, ref ushort minval, ref ushort maxval, double metalcutoff)
        {

            bool found = false;
            double maxslopediff = 0;
            PFImage newimage = new PFImage();
            // The end bins are zeroed so they can never set the peak or the range.
            pfl[0] = 0;
            int curr = 0;
            int start = 0;
            int end = 65535;
            double maxval2 = 0;
            pfl[0] = 0;
            pfl[65535] = 0;
            for (int j = 0; j < pfl.Length; j++)
            {
                if (pfl[j] > maxval2)
                    maxval2 = (int)(pfl[j]);
            }
            //Find saturation level
            double saturation = maxval2 * 0.015;
            // Example: a peak count of 2000 gives a level of 30. If no bin exceeds it, minval and
            // maxval keep their incoming values.
            for (int j = 0; j < pfl.Length; j++)
            {
                if (pfl[j] > saturation && !found)
                {
                    minval = (ushort)j;
                    found = true;
                }
            }
            for (int j = pfl.Length - 1; j >= 0; j--)
            {
                if (pfl[j] > saturation )
                {
                    maxval = (ushort)j;
                    break;
                }
            }
                
            // A narrow range leaves maxval as found but resets minval to 0.
            if ((maxval - minval) < 16383)
            {
                minval = 0;
                return 0;
            }
            start = minval;
            // end lies 12% of maxval past minval. Example: minval 10000 and maxval 50000 give bins
            // 10000 through 15999.
            end = (int)(minval + maxval * 0.12);
            // Only have to modify the minimum

            // iterate over breast hist
            for (int x = start+1; x < end; x++)
            {
                // Empty bins inside the window copy the bin before them, so gaps do not pull down
                // the running average.
                if (pfl[x] == 0)
                {
                    pfl[x] = pfl[x - 1];
                }
            }
            // From here on, pfl refers to the result of LPF(pfl, 60), and every later read uses
            // that array.
            pfl = newimage.LPF(pfl, 60);
            
            // calculate running average
            double[] rapfl = new double[pfl.Length];
            // rapfl[x] becomes the mean of pfl[start..x].
            double mysum = pfl[start];
            for (int x = start + 1; x < end; x++)
            {
                mysum += pfl[x];
                rapfl[x] = mysum / (x - start + 1);
            }

            // calculate difference between running average and the slope
            double[] filterarray = new double[(end - start)+1];
            // The reference line starts at rapfl[start+1] and rises by slope per bin. curr keeps
            // the window offset where the running average lies furthest above that line, or stays
            // 0 if it never lies above.
            double slope = (rapfl[end-1] - rapfl[start+1]) / ((end - start));
            for (int x = 0; x < (end - start); x++)
            {
                filterarray[x] = rapfl[x + start] - (rapfl[start + 1] + slope * x);
                if (maxslopediff < filterarray[x])
                {
                    maxslopediff = filterarray[x];
                    curr = x;
                }
            }
            // curr is turned into an absolute bin index.
            curr = curr + start;

            // Test for bad exposure
            if (maxval2 > 0)
            {
                // Example: metalcutoff 0.1 and a peak of 2000 accept curr only when its smoothed
                // height exceeds 200.
                if (pfl[(ushort)curr] / maxval2 > metalcutoff)
                {
                    minval = (ushort)curr;
                }
                else
                    minval = 0;
            }
            else
            {
                minval = 0;
                return (0);
            }
            double returnval = pfl[(ushort)curr] / maxval2;
            return (returnval);
        }

        /// <summary>
        /// Least-squares fit of y = b0 + b1 x + b2 x^2 to size points, with x taken from pOffset
        /// and y from pData. It is solved by Cramer's rule on the 3x3 normal equations. Despite its
        /// name, sumCubeXY holds the sum of x squared times y.
        /// </summary>
        private void PolynomialApprox(double[] pData, double[] pOffset, int size, ref double b0, ref double b1, ref double b2)
        {
            // zero out our calculations
            double sumSquaredX = 0;
            double sumCubedX = 0;
            double sumQuatricX = 0;
            double sumProductXY = 0;
            double sumCubeXY = 0;
            double sumX = 0;
            double sumY = 0;

            for (int i = 0; i < size; i++)
            {
                sumX += pOffset[i];
                sumSquaredX += (pOffset[i] * pOffset[i]);
                sumY += pData[i];
                sumCubedX += (pOffset[i] * pOffset[i] * pOffset[i]);
                sumProductXY += (pData[i] * pOffset[i]);
                sumQuatricX += (pOffset[i] * pOffset[i] * pOffset[i] * pOffset[i]);
                sumCubeXY += (pOffset[i] * pOffset[i] * pData[i]);
            }
            // calculate the determinate
            double determinate = ((size * sumQuatricX * sumSquaredX) - 
                (size * sumCubedX * sumCubedX) +
                (sumX * sumCubedX * sumSquaredX) -
                (sumX * sumX * sumQuatricX) +
                (sumSquaredX * sumX * sumCubedX) - 
                (sumSquaredX * sumSquaredX * sumSquaredX));

            // calculate the b0
            double temp = ((sumY * sumSquaredX * sumQuatricX) -
                (sumY * sumCubedX * sumCubedX) +
                (sumProductXY * sumCubedX * sumSquaredX) -
                (sumProductXY * sumX * sumQuatricX) +
                (sumCubedX * sumX * sumCubeXY) - 
                (sumCubeXY * sumSquaredX * sumSquaredX));

            // Each coefficient is its column-replaced determinant divided by determinate.
            b0 = temp / determinate;
            // calculate the b1
            temp = ((size * sumProductXY * sumQuatricX) -
                (size * sumCubeXY * sumCubedX) +
                (sumX * sumCubeXY * sumSquaredX) -
                (sumX * sumY * sumQuatricX) +
                (sumSquaredX * sumY * sumCubedX) -
                (sumSquaredX * sumProductXY * sumSquaredX));

            b1 = temp / determinate;
            // calculate the b2
            temp = ((size * sumSquaredX * sumCubeXY) - 
                (size * sumCubedX * sumProductXY) +
                (sumX * sumCubedX * sumY) -
                (sumX * sumX * sumCubeXY) + 
                (sumSquaredX * sumX * sumProductXY) - 
                (sumSquaredX * sumSquaredX * sumY));

            b2 = temp / determinate;
        }

        /// <summary>
        /// Counts below 2 pass through unchanged, and larger ones are replaced by their square
        /// root; a count of 100 weighs 10. This limits the pull of tall histogram peaks in modes 2
        /// and 4.
        /// </summary>
        private double getWeightedValue(double[] histogram, int i)
        {
            if (histogram[i] < 2)
                return (histogram[i]);
            else
            {
                return Math.Sqrt(histogram[i]);
            }
        }

        /// <summary>
        /// Clahe transfer function
        /// </summary>
        /// <param name="value">Original value</param>
        /// <param name="pf">Histogram</param>
        /// <returns>double</returns>
        private double TransferFunc( ushort value, double[] pf)
        {
			// Sums pf[0..value] inclusive, giving the cumulative count at value.
			double returnvalue = 0;
			for (int j = 0; j <= value; j++)
				returnvalue += pf[j];
			return returnvalue;
        }
        }// class ClaheFilter

}
