/*
 * Corrects a 16-bit image held in Pixels in place. It covers four tasks: estimating dark current,
 * removing per-row dark current, correcting gain from calibration curves, and interpolating across
 * flagged blemish columns. The image-wide methods start at the pixel data after HeaderLength and
 * walk rows with MoveLine16 and NextLine16, bounded by Size.W and Size.H. The gain corrections
 * work on the inverted value 65535 minus the pixel and invert back before writing.
 * EstimateDarkCurrent fills per-row arrays with one entry per image row, and the
 * ApplyGainCorrection and RemoveTileDC overloads read arrays of that shape by row count. Each
 * ApplyGainCorrection overload picks one calibration curve per pixel by comparing the pixel with
 * each profile's targetgain.
 */
using System;
using SolriDor.Common;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Soap;

namespace SolriDor.Filters
{
    public partial class PFImage:System.MarshalByRefObject
    {
        // apply gain correction using old sensor calibration 4 256x256K sums
        unsafe public void ApplyGainCorrection(SENSOR_CAL sensorcal, int digitalgain, ref double[] dcleft, ref double[] dcright, ImageCorrection mode)
        {
            // Each pixel is inverted, has the row's dark current for its half of the image
            // subtracted, is multiplied by the per-column gain of its bounding calibration curve,
            // and is inverted back. dcleft and dcright are read at the row count and at index
            // Size.H minus Size.H/10, so each needs at least Size.H entries.
            if (sensorcal.gainprofile == null) {
                throw new NullReferenceException(" gain array cannot be null ");
            }

            // Taking the address of element 0 requires the first profile's gaincorr and
            // tileaverage arrays to be non-empty, otherwise an index exception is thrown before
            // any pixel is touched.
            fixed(double *pgain = &sensorcal.gainprofile[0].gaincorr[0], ptile = &sensorcal.gainprofile[0].tileaverage[0])
            {
                fixed (byte* pb = &Pixels[0])
                {
                    // HeaderLength is added after the cast to ushort*, so here it is counted in
                    // 16-bit words.
                    ushort *pLineCurrent = (ushort*)pb + HeaderLength;
                    ushort *pCurrent, pLineEnd;
                    double *pGainCorr, pTileAverage;
                    pLineEnd = pLineCurrent;
                    // pLineEnd is moved Size.H rows past the first row and bounds the row loop,
                    // while pCurrentEnd, Size.W pixels past the row start, bounds each row's pixel
                    // loop.
                    pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                    ushort* pCurrentEnd = pLineCurrent + Size.W;
                    double ldcdelta = 0.0,rdcdelta = 0.0,frequency = 0.0;
                    // Average dark-current change per row between rows Size.H/10 and Size.H minus
                    // Size.H/10. For Size.H 1000, dcleft[100] of 50 and dcleft[900] of 90 give (90
                    // - 50) / 800 = 0.05.
                    ldcdelta = (dcleft[Size.H - Size.H / 10] - dcleft[Size.H / 10])/(Size.H-2*Size.H/10);
                    rdcdelta = (dcright[Size.H - Size.H / 10] - dcright[Size.H / 10]) / (Size.H - 2 * Size.H / 10);
                    frequency = (ldcdelta + rdcdelta) / 2.0;
                    // Mean of the left and right dark current at row Size.H/10.
                    var  dcref = (dcleft[Size.H / 10] + dcright[Size.H / 10]) / 2.0;        
                    var count = 0;
                    // count tracks the row being corrected and is the index into dcleft and
                    // dcright.
                    while (pLineCurrent < pLineEnd)
                    {
                        pCurrent = pLineCurrent;
                        pGainCorr = pgain;
                        pTileAverage = ptile;
                        // For each calibration curve, a zero entry copies the entry two to its
                        // left into its left neighbour and the entry two to its right into its
                        // right neighbour. An entry found zero is not changed at that step, so
                        // when its curve is selected the column goes to the branch that writes 0.
                        // The arrays are edited in place, and this pass repeats on every row.
                        for (int t = 0; t < sensorcal.numcalpoints; t++)
                        {
                            //fill in the holes for the linear and constant
                            for (int i = 2; i < sensorcal.gainprofile[t].gaincorr.Length-2; i++) { 
                                if (sensorcal.gainprofile[t].gaincorr[i] == 0) {
                                    sensorcal.gainprofile[t].gaincorr[i - 1] = sensorcal.gainprofile[t].gaincorr[i - 2];
                                    sensorcal.gainprofile[t].gaincorr[i + 1] = sensorcal.gainprofile[t].gaincorr[i + 2];
                                }
                            }
                        }

                        // Pixel loop for one row; pCurrent is the only pointer whose target is
                        // written.
                        while (pCurrent < pCurrentEnd)
                        {
                            //find bounding curves
                            var i = 1;
                            // Picks the first curve from index 1 whose targetgain is at or above
                            // the pixel, stopping at numcalpoints - 1. With four curves at
                            // targetgain 1000, 20000, 40000 and 60000, a pixel of 30000 selects i
                            // = 2, and a pixel of 65000 runs out at i = 3. i is never below 1.
                            for (; i < sensorcal.numcalpoints - 1; i++)
                            {
                                if (*pCurrent <= sensorcal.gainprofile[i].targetgain)
                                    break;
                            }
                            // pixelindex is the column and is used directly as the gaincorr index,
                            // so each curve that can be selected needs at least Size.W gaincorr
                            // entries.
                            var pixelindex = pCurrent - pLineCurrent;
                            // A gain of zero or less marks the column as unusable, and the pixel
                            // is set to 0.
                            if (sensorcal.gainprofile[i].gaincorr[pixelindex] > 0)
                            {
                                //remove the dark current of the left or right half
                                double temp = (65535 - *pCurrent);
                               
                                // Columns below Size.W/2 use the left dark current and the rest
                                // use the right; for Size.W 1000 the split is at column 500.
                                if (pixelindex < Size.W / 2)
                                {
                                    temp -= dcleft[count];
                                }
                                else
                                {
                                    temp -= dcright[count];
                                }

                                // Example: pixel 60000 gives 5535, minus dark current 35 is 5500,
                                // times gain 1.2 is 6600, written back as 65535 - 6600 = 58935. A
                                // product of 65535 or more writes 0, and one at or below 0 writes
                                // 65535.
                                temp *= sensorcal.gainprofile[i].gaincorr[pixelindex];

                                *pCurrent = (ushort)((temp >= 65535) ? 0 : (temp <= 0) ? 65535 : 65535 - temp);
                            }
                            else {
                                *pCurrent = (ushort)0;
                            }
                            pCurrent = pCurrent + 1;
                            pGainCorr = pGainCorr + 1;
                            pTileAverage = pTileAverage + 1;

                        }//end of a pixel line
                        // The row start and the row end are stepped by the same NextLine16 call,
                        // so they stay Size.W pixels apart on every row.
                        NextLine16(ref pLineCurrent, NumLineDWords);
                        NextLine16(ref pCurrentEnd, NumLineDWords);
                        // Incremented once per row so the dark-current index stays in step with
                        // the row being corrected.
                        count++;
                    }
                }
            }
        }
        // apply gain correction using old sensor calibration 4 256x256K sums
        unsafe public void ApplyGainCorrection1(SENSOR_CAL sensorcal, int digitalgain, ref double[] dcleft, ref double[] dcright, ImageCorrection mode)
        {
            // Same row walk, hole fill and curve choice as ApplyGainCorrection, but the
            // dark-current offset depends on mode, and the gain-corrected value is also scaled by
            // digitalgain / 10.
            if (sensorcal.gainprofile == null) {
                throw new System.NullReferenceException(" gain array cannot be null ");
            }

            fixed (double* pgain = &sensorcal.gainprofile[0].gaincorr[0], ptile = &sensorcal.gainprofile[0].tileaverage[0])
            {
                fixed (byte* pb = &Pixels[0])
                {
                    ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                    ushort* pCurrent, pLineEnd;
                    double* pGainCorr, pTileAverage;
                    pLineEnd = pLineCurrent;
                    pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                    ushort* pCurrentEnd = pLineCurrent + Size.W;
                    double ldcdelta = 0.0, rdcdelta = 0.0, frequency = 0.0;
                    ldcdelta = (dcleft[Size.H - Size.H / 10] - dcleft[Size.H / 10]) / (Size.H - 2 * Size.H / 10);
                    rdcdelta = (dcright[Size.H - Size.H / 10] - dcright[Size.H / 10]) / (Size.H - 2 * Size.H / 10);
                    // frequency and dcref define the straight-line dark-current model that the
                    // DynamicEstimate branch subtracts.
                    frequency = (ldcdelta + rdcdelta) / 2.0;
                    var dcref = (dcleft[Size.H / 10] + dcright[Size.H / 10]) / 2.0;
                    var count = 0;
                    while (pLineCurrent < pLineEnd)
                    {
                        pCurrent = pLineCurrent;
                        pGainCorr = pgain;
                        pTileAverage = ptile;
                        // Same in-place hole fill as ApplyGainCorrection, repeated on every row.
                        for (int t = 0; t < sensorcal.numcalpoints; t++)
                        {
                            //fill in the holes for the linear and constant
                            for (int i = 2; i < sensorcal.gainprofile[t].gaincorr.Length - 2; i++)
                            {
                                if (sensorcal.gainprofile[t].gaincorr[i] == 0)
                                {
                                    sensorcal.gainprofile[t].gaincorr[i - 1] = sensorcal.gainprofile[t].gaincorr[i - 2];
                                    sensorcal.gainprofile[t].gaincorr[i + 1] = sensorcal.gainprofile[t].gaincorr[i + 2];
                                }
                            }
                        }

                        while (pCurrent < pCurrentEnd)
                        {
                            //find bounding curves
                            var i = 1;
                            for (; i < sensorcal.numcalpoints - 1; i++)
                            {
                                if (*pCurrent <= sensorcal.gainprofile[i].targetgain)
                                    break;
                            }

                            var pixelindex = pCurrent - pLineCurrent;
                            // dl is the targetgain span of the two bounding curves. Because
                            // gaincorr holds doubles, the division in result is floating point, so
                            // equal neighbouring targetgain values give infinity or NaN instead of
                            // throwing.
                            var dl = (sensorcal.gainprofile[i].targetgain - sensorcal.gainprofile[i - 1].targetgain);                         
                            var result = (sensorcal.gainprofile[i].gaincorr[pixelindex] - sensorcal.gainprofile[i - 1].gaincorr[pixelindex]) / dl;
                            // result1 is the lower curve's gain plus the gain change per
                            // targetgain unit. With lower gain 1.0, upper gain 1.2 and dl 20000,
                            // result is 0.00001 and result1 is 1.00001.
                            var result1 = sensorcal.gainprofile[i - 1].gaincorr[pixelindex] + result;

                            if (sensorcal.gainprofile[i].gaincorr[pixelindex] > 0) {                            
                                double temp = (65535 - *pCurrent);
                                // Dynamic subtracts the measured dark current of this row for the
                                // pixel's half, as in ApplyGainCorrection.
                                if (mode == ImageCorrection.Dynamic) {
                                    if (pixelindex < Size.W / 2)
                                    {
                                        temp -= dcleft[count];
                                    }
                                    else {
                                        temp -= dcright[count];                                      
                                    }
                                }else if ( mode == ImageCorrection.DynamicEstimate) {
                                    // DynamicEstimate replaces the measured rows with a straight
                                    // line. With dcref 49 and frequency 0.05, row 200 subtracts 49
                                    // + 0.05 * 200 = 59.
                                    temp -= dcref + frequency * count;
                                }
                                else
                                {
                                    // Any other mode subtracts the first profile's tileaverage for
                                    // this column scaled by result1; tileaverage 40 and result1
                                    // 1.00001 subtract about 40.0004.
                                    temp -= result1 * sensorcal.gainprofile[0].tileaverage[pixelindex];
                                }
                            
                                temp *= sensorcal.gainprofile[i].gaincorr[pixelindex];
                                // digitalgain is in tenths: 10 leaves the value unchanged and 12
                                // multiplies it by 1.2. The int is divided by the double 10.0, so
                                // nothing is truncated.
                                temp *= (double)(digitalgain / 10.0);
                                
                                *pCurrent = (ushort)((temp >= 65535) ? 0 : (temp <= 0) ? 65535 : 65535 - temp);
                            }
                            else {
                                *pCurrent = (ushort)0;
                            }
                            pCurrent = pCurrent + 1;
                            pGainCorr = pGainCorr + 1;
                            pTileAverage = pTileAverage + 1;

                        }//end of a pixel line
                        NextLine16(ref pLineCurrent, NumLineDWords);
                        NextLine16(ref pCurrentEnd, NumLineDWords);
                        count++;
                    }
                }
            }
        }

        // apply gain correction using old sensor calibration 4 256x256K sums
        unsafe public void ApplyGainCorrection(SENSOR_CAL sensorcal, int digitalgain, ref double[] dcleft, ref double[] dcright, ref double[] dcceph, ImageCorrection mode){
            // Applies only the per-column gain of the bounding curve, with no dark-current
            // subtraction and no digitalgain scaling. The three dark-current arrays are read only
            // at index Size.H / 10, so each needs more than Size.H / 10 entries.
            if (sensorcal.gainprofile == null) {
                throw new NullReferenceException(" gain array cannot be null ");
            }
            fixed (double* pgain = &sensorcal.gainprofile[0].gaincorr[0], ptile = &sensorcal.gainprofile[0].tileaverage[0])
            {
                fixed (byte* pb = &Pixels[0])
                {
                    ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                    ushort* pCurrent, pLineEnd;
                    double* pGainCorr, pTileAverage;
                    int count = 0;
                    // NR selects the sampled row: for Size.H 1000, index 100 is read.
                    int NR = 10;
                    pLineEnd = pLineCurrent;
                    pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                    ushort* pCurrentEnd = pLineCurrent + Size.W;
                    var frequency = ( dcleft[Size.H / NR] + dcright[Size.H / NR] + dcceph[Size.H / NR])/3.0;
                    while (pLineCurrent < pLineEnd)
                    {
                        pCurrent = pLineCurrent;
                        pGainCorr = pgain;
                        pTileAverage = ptile;
                        // Same in-place hole fill as the other overloads, repeated on every row.
                        for (int t = 0; t < sensorcal.numcalpoints; t++) {
                            //fill in the holes for the linear and constant
                            for (int i = 2; i < sensorcal.gainprofile[t].gaincorr.Length - 2; i++)
                            {
                                if (sensorcal.gainprofile[t].gaincorr[i] == 0)
                                {
                                    sensorcal.gainprofile[t].gaincorr[i - 1] = sensorcal.gainprofile[t].gaincorr[i - 2];
                                    sensorcal.gainprofile[t].gaincorr[i + 1] = sensorcal.gainprofile[t].gaincorr[i + 2];
                                }
                            }
                        }

                        while (pCurrent < pCurrentEnd)
                        {
                            //find bounding curves
                            var i = 1;
                            for (; i < sensorcal.numcalpoints - 1; i++)
                            {
                                if (*pCurrent <= sensorcal.gainprofile[i].targetgain)
                                    break;
                            }

                            var l = pCurrent - pLineCurrent;
                            // Columns past the end of the lower curve's gaincorr reuse its last
                            // index. With 1680 entries and Size.W 1700, columns 1680 to 1699 all
                            // read index 1679, and that same index is then used on curve i.
                            if ( l > sensorcal.gainprofile[i-1].gaincorr.Length-1) {
                                l = sensorcal.gainprofile[i - 1].gaincorr.Length - 1;
                            }

                            if (sensorcal.gainprofile[i].gaincorr[l] > 0)
                            {                               
                                double temp = (65535 - *pCurrent);
                                // Example: pixel 50000 gives 15535, and gain 1.1 makes 17088.5.
                                // That is written back as 65535 - 17088.5 = 48446.5, which the
                                // ushort cast truncates to 48446.
                                temp *= sensorcal.gainprofile[i].gaincorr[l];
                          
                                *pCurrent = (ushort)((temp >= 65535) ? 0 : (temp <= 0) ? 65535 : 65535 - temp);
                            }
                            else
                            {
                                *pCurrent = (ushort)0;
                            }
                            pCurrent = pCurrent + 1;
                            pGainCorr = pGainCorr + 1;
                            pTileAverage = pTileAverage + 1;

                        }//end of a pixel line
                        NextLine16(ref pLineCurrent, NumLineDWords);
                        NextLine16(ref pCurrentEnd, NumLineDWords);
                        count++;
                    }
                }
            }
        }
        // apply gain correction using old sensor calibration 4 256x256K sums
        unsafe public void ApplyGainCorrection1(SENSOR_CAL sensorcal, int digitalgain, ref double[] dcleft, ref double[] dcright, ref double[] dcceph, ImageCorrection mode)
        {
            // Like the previous overload, but it subtracts a per-row dark current chosen by column
            // band before applying the gain. dcleft, dcright and dcceph are indexed by row count,
            // so each needs as many entries as the image has rows.
            if (sensorcal.gainprofile == null) { 
                throw new System.NullReferenceException(" gain array cannot be null ");
            }

            fixed (double* pgain = &sensorcal.gainprofile[0].gaincorr[0], ptile = &sensorcal.gainprofile[0].tileaverage[0])
            {
                fixed (byte* pb = &Pixels[0])
                {
                    ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                    ushort* pCurrent, pLineEnd;
                    double* pGainCorr, pTileAverage;
                    int count = 0;
                    int NR = 10;
                    pLineEnd = pLineCurrent;
                    pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                    ushort* pCurrentEnd = pLineCurrent + Size.W;
                    var frequency = ( dcleft[Size.H / NR] + dcright[Size.H / NR] + dcceph[Size.H / NR])/3.0;
                    while (pLineCurrent < pLineEnd)
                    {
                        pCurrent = pLineCurrent;
                        pGainCorr = pgain;
                        pTileAverage = ptile;
                        for (int t = 0; t < sensorcal.numcalpoints; t++) {
                       
                            //fill in the holes for the linear and constant
                            for (int i = 2; i < sensorcal.gainprofile[t].gaincorr.Length - 2; i++)
                            {
                                if (sensorcal.gainprofile[t].gaincorr[i] == 0)
                                {
                                    sensorcal.gainprofile[t].gaincorr[i - 1] = sensorcal.gainprofile[t].gaincorr[i - 2];
                                    sensorcal.gainprofile[t].gaincorr[i + 1] = sensorcal.gainprofile[t].gaincorr[i + 2];
                                }
                            }
                        }

                        while (pCurrent < pCurrentEnd)
                        {
                            //find bounding curves
                            var i = 1;
                            for (; i < sensorcal.numcalpoints - 1; i++)
                            {
                                if (*pCurrent <= sensorcal.gainprofile[i].targetgain)
                                    break;
                            }

                            // Column clamped to the lower curve's gaincorr length, as in the
                            // previous overload.
                            var l = pCurrent - pLineCurrent;
                            if (l > sensorcal.gainprofile[i - 1].gaincorr.Length - 1)
                            {
                                l = sensorcal.gainprofile[i - 1].gaincorr.Length - 1;
                            }
                            var dg = (sensorcal.gainprofile[i].targetgain - sensorcal.gainprofile[i - 1].targetgain);
                            var result = (sensorcal.gainprofile[i].gaincorr[l] - sensorcal.gainprofile[i - 1].gaincorr[l]) / dg;
                            var result1 = sensorcal.gainprofile[i - 1].gaincorr[l];
                            if (sensorcal.gainprofile[i].gaincorr[l] > 0)
                            {
                                double temp = (65535 - *pCurrent);
                                // The column bands are fixed whatever Size.W is: columns 0 to 838
                                // take dcleft, 839 to 1678 take dcright, and 1679 onward take
                                // dcceph. Column 1000, for example, subtracts dcright[count].
                                if ( l < 839 ) {
                                    temp -= dcleft[count];
                                }
                                else if ( l >= 839 && l < 1679) {
                                    temp -= dcright[count];
                                }
                                else {
                                    temp -= dcceph[count];
                                }  
                                // Gain is applied after the dark current is removed, then the
                                // value is clamped and inverted back as in the other overloads.
                                temp *= sensorcal.gainprofile[i].gaincorr[l];
                                
                                *pCurrent = (ushort)((temp >= 65535) ? 0 : (temp <= 0) ? 65535 : 65535 - temp);
                            }
                            else
                            {
                                *pCurrent = (ushort)0;
                            }
                            pCurrent = pCurrent + 1;
                            pGainCorr = pGainCorr + 1;
                            pTileAverage = pTileAverage + 1;

                        }//end of a pixel line
                        NextLine16(ref pLineCurrent, NumLineDWords);
                        NextLine16(ref pCurrentEnd, NumLineDWords);
                        count++;
                    }
                }
            }
        }
        // apply gain correction using old sensor calibration
        unsafe public void ApplyGainCorrection(SENSOR_CAL sensorcal, int digitalgain)
        {
            // Static correction without per-row dark current. For each pixel, result1 times the
            // first profile's tileaverage is removed from the inverted value, and the rest is
            // multiplied by the curve gain and by digitalgain / 10. No hole fill runs here, so
            // zero gaincorr entries reach the pixel test as they are.
            if (sensorcal.gainprofile == null)
            {
                throw new NullReferenceException(" gain array cannot be null ");
            }

            fixed (double* pgain = &sensorcal.gainprofile[0].gaincorr[0], ptile = &sensorcal.gainprofile[0].tileaverage[0])
            {
                fixed (byte* pb = &Pixels[0])
                {
                    ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                    ushort* pCurrent, pLineEnd;
                    double* pGainCorr, pTileAverage;
                    pLineEnd = pLineCurrent;
                    pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                    ushort* pCurrentEnd = pLineCurrent + Size.W;
                    while (pLineCurrent < pLineEnd)
                    {
                        pCurrent = pLineCurrent;
                        pGainCorr = pgain;
                        pTileAverage = ptile;
                        while (pCurrent < pCurrentEnd)
                        {
                            //find bounding curves
                            var i = 1;
                            // Same bounding-curve search as the other overloads; i ends between 1
                            // and numcalpoints - 1.
                            for (; i < sensorcal.numcalpoints - 1; i++)
                            {
                                if (*pCurrent <= sensorcal.gainprofile[i].targetgain)
                                    break;
                            }
                            var pixelindex = pCurrent - pLineCurrent;
                            // Equal targetgain on the two bounding curves makes dg zero, and the
                            // floating division then yields infinity or NaN.
                            var dg = (sensorcal.gainprofile[i].targetgain - sensorcal.gainprofile[i - 1].targetgain);
                             
                            var result = (sensorcal.gainprofile[i].gaincorr[pixelindex] - sensorcal.gainprofile[i - 1].gaincorr[pixelindex]) / dg;

                            // Gain interpolated one targetgain unit above the lower curve, as in
                            // ApplyGainCorrection1.
                            var result1 = result + sensorcal.gainprofile[i - 1].gaincorr[pixelindex];
                            // Example: pixel 60000, result1 1.0, tileaverage 35, gain 1.2 and
                            // digitalgain 10 give (5535 - 35) * 1.2 = 6600, written back as 58935.
                            if (sensorcal.gainprofile[i].gaincorr[pixelindex] > 0)
                            {
                                //apply correction based on which bucket the pixel is lower or upper half
                                var temp = (65535 - *pCurrent - result1 * sensorcal.gainprofile[0].tileaverage[pixelindex]) * (sensorcal.gainprofile[i].gaincorr[pixelindex] * (digitalgain / 10.0));
                                *pCurrent = (ushort)((temp >= 65535) ? 0 : (temp <= 0) ? 65535 : 65535 - temp);
                            }
                            else
                            {
                                *pCurrent = (ushort)0;
                            }
                            pCurrent = pCurrent + 1;
                            pGainCorr = pGainCorr + 1;
                            pTileAverage = pTileAverage + 1;

                        }//end of a pixel line
                        // No row counter is kept, since no per-row array is read in this overload.
                        NextLine16(ref pLineCurrent, NumLineDWords);
                        NextLine16(ref pCurrentEnd, NumLineDWords);
                    }
                }
            }
        }
        /// <summary>
        /// estimate the DC in each 256 line for 256 sums
        /// Assume there are 2 tiles , 245 in length with 11 pixels between them
        /// one on the left of this 11 pixels , another on the right 
        /// and they are centered on the 11 spaces
        /// </summary>
        unsafe public void EstimateDarkCurrent(ushort gapstart, ushort gapend,ref double[] dktile1,ref double[] dktile2)
        {
            // For each row, averages two 12-column windows placed around the gap centre, one on
            // the left and one on the right. It stores 65535 minus each average in dktile1 and
            // dktile2 at the row index, so both arrays need at least Size.H entries.
            UInt16 numline = 0;
            double runningsum1 = 0;
            double runningsum2 = 0;
            // gapend must be strictly greater than gapstart; equal or reversed bounds throw before
            // any pixel is read.
            if (gapend <= gapstart)
            {
                throw new Exception("EstimateDarkCurrent:incorrect gap size");
            }
            if (dktile1 == null || dktile2 == null) {
                throw new NullReferenceException("EstimateDarkCurrent:dark current array cannot be null");
            }
            fixed (byte* pb = &Pixels[0])
            {
                ushort* pCurrent, pLineCurrent,pLineEnd,pCurrentEnd;
                // numlines is the number of columns in each window and the divisor of each sum.
                ushort numlines = 12;
                int width = gapend - gapstart;
                //go to the gap end line
                pLineCurrent = (ushort*)((Int16*)pb + HeaderLength);
                pLineEnd = pLineCurrent;
                pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                pCurrentEnd = pLineCurrent + Size.W;
                int count = 0;
                // Scans every column of every row; only columns inside the two windows add to the
                // sums.
                while (pLineCurrent < pLineEnd)
                {
                    pCurrent = pLineCurrent;
                    runningsum2 = 0.0;
                    runningsum1 = 0.0;
                    for (; pCurrent < pCurrentEnd; pCurrent = pCurrent + 1)
                    {
                        // temp is the column offset from gapstart and is negative for columns left
                        // of gapstart.
                        long temp = pCurrent - pLineCurrent - gapstart;

                        // Right window covers offsets width/2 + 5 to width/2 + 16. With gapstart
                        // 245 and gapend 256, width is 11 and width/2 is 5, so offsets 10 to 21
                        // (columns 255 to 266) are summed.
                        if ((temp > width / 2 + 4) && (temp <= ((width / 2 + 4) + numlines)))
                        {
                            runningsum2 += *pCurrent;
                        }

                        // Left window covers offsets width/2 - 16 to width/2 - 5; in the same
                        // example that is offsets -11 to 0, columns 234 to 245.
                        if ((temp < width / 2 - 4) && (temp >= ((width / 2 - 4) - numlines)))
                        {
                            runningsum1 += *pCurrent;
                        }


                    }

                    // The sums are always divided by 12, so a window cut off by the start or end
                    // of the row yields a lower average.
                    runningsum2 = runningsum2 / numlines;
                    runningsum1 = runningsum1 / numlines;
                    numline++;
                    // Stores the dark level on the inverted scale: an average of 65400 stores 135.
                    dktile1[count] = (65535 - runningsum1);
                    dktile2[count] = (65535 - runningsum2);
                    NextLine16(ref pLineCurrent, NumLineDWords);
                    NextLine16(ref pCurrentEnd, NumLineDWords);
                    count++;

                }//end while end lines

            }//end fixed
        }


        /// <summary>
        /// remove the dc of the 3 tiles
        /// </summary>
        unsafe public void RemoveTileDC(ushort gapstart, ushort gapend, ushort gapstartceph, ushort gapendceph, double[] tile1dc, double[] tile2dc, double[] tile3dc) {
            // Adds the per-row dark-current value of each column's tile to every pixel, clamping
            // at 65535. The arrays are indexed by row, so each needs Size.H entries. Only gapstart
            // and gapend are validated.
            if (gapend <= gapstart) {
                throw new Exception("EstimateDarkCurrent:incorrect gap size");
            }

            fixed (byte* pb = &Pixels[0])
            {
                ushort* pCurrent;
                ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                ushort* pLineEnd = pLineCurrent;
                pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                ushort* pCurrentEnd = pLineCurrent + Size.W;
                double temp = 0.0;
                int numline = 0;
               
                while (pLineCurrent < pLineEnd)
                {
                    for (pCurrent = pLineCurrent; pCurrent < pCurrentEnd; pCurrent++)
                    {
                        var temp1 = pCurrent - pLineCurrent;
                        // Columns below gapstart take tile1dc, and columns strictly between gapend
                        // and gapstartceph take tile2dc.
                        if (temp1 < gapstart) {
                            temp = (*pCurrent + tile1dc[numline]);
                        }
                        else if ( temp1 > gapend && temp1 < gapstartceph) {
                            temp = (*pCurrent + tile2dc[numline]);
                        }else 
                        {
                            // Every other column takes tile3dc: the gap columns gapstart to gapend
                            // as well as gapstartceph and beyond.
                            temp = (*pCurrent + tile3dc[numline]);
                        }
                        // Only the upper end is clamped: pixel 65500 plus 100 becomes 65535, while
                        // 60000 plus 120 becomes 60120.
                        if (temp > 65535)
                        {
                            temp = 65535;
                        }
                        *pCurrent = (ushort)temp;
                    }

                    NextLine16(ref pLineCurrent, NumLineDWords);
                    NextLine16(ref pCurrentEnd, NumLineDWords);
                    numline++;
                }//while
            }//fixed
        }



        /// <summary>
        /// Remove the DC tiles - DC for each 2 tile sensor bank
        /// </summary>
        /// <param name="gapstart">Start pixel of tile</param>
        /// <param name="gapend">End pixel of tile</param>
        /// <param name="tile1dc">Tile 1 calculated DC offset</param>
        /// <param name="tile2dc">Tile 2 calcultaed DC offset</param>
        unsafe public void RemoveTileDC(ushort gapstart, ushort gapend, double[] tile1dc, double[] tile2dc)
        {
            // gapend must exceed gapstart, otherwise this throws before touching the image.
            if (gapend <= gapstart)
            {
                throw new Exception("EstimateDarkCurrent:incorrect gap size");
            }

            fixed (byte* pb = &Pixels[0])
            {
                ushort* pCurrent;
                ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                ushort* pLineEnd = pLineCurrent;
                pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                ushort* pCurrentEnd = pLineCurrent + Size.W;
                double temp = 0.0;
                int numline = 0;

                // numline is the row index into tile1dc and tile2dc.
                while (pLineCurrent < pLineEnd)
                {                    
                    for (pCurrent = pLineCurrent; pCurrent < pCurrentEnd; pCurrent++)
                    {
                        var y = pCurrent - pLineCurrent;
                        // Columns gapstart to gapend match neither branch, so temp keeps the value
                        // computed for the previous column, and each gap pixel is overwritten with
                        // the corrected value of column gapstart - 1 in that row. If gapstart is
                        // 0, the first row's gap gets 0 and later rows get the last value of the
                        // row before.
                        if (y < gapstart)
                        {
                            temp = (*pCurrent + tile1dc[numline]);
                        }
                        else if (y > gapend  )
                        {
                            temp = (*pCurrent + tile2dc[numline]);
                        }
                        // Upper clamp only, as in the three-tile overload.
                        if (temp > 65535)
                        {
                            temp = 65535;
                        }
                        *pCurrent = (ushort)temp;
                    }
                    
                    NextLine16(ref pLineCurrent, NumLineDWords);
                    NextLine16(ref pCurrentEnd, NumLineDWords);
                    numline++;
                }//while
            }//fixed
        }

        /// <summary>
        /// estimate the DC in each 256 line for 256 sums
        /// Assume there are 2 tiles , 245 in length with 11 pixels between them
        /// one on the left of this 11 pixels , another on the right 
        /// and they are centered on the 11 spaces
        /// </summary>
        unsafe public void EstimateDarkCurrent(ushort gapstart, ushort gapend, ushort gapstartceph, ushort gapendceph, ref double[] dktile1, ref double[] dktile2, ref double[] dktile3) {
            // Three-tile version: two windows around the gap between gapstart and gapend and one
            // window right of gapstartceph, with no check on the gap bounds. Columns here are
            // absolute rather than offsets from gapstart.
            UInt16 numline = 0;
            double runningsum1 = 0;
            double runningsum2 = 0;
            double runningsum3 = 0;
            fixed (byte* pb = &Pixels[0])
            {
                ushort* pCurrent, pLineCurrent, pLineEnd, pCurrentEnd;
                ushort numlines = 12;
                int width = gapend - gapstart;
                //go to the gap end line
                pLineCurrent = (ushort*)((Int16*)pb + HeaderLength);
                pLineEnd = pLineCurrent;
                pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                // Each row is scanned only up to column gapendceph - 1, so any window reaching
                // gapendceph is cut short.
                pCurrentEnd = pLineCurrent + gapendceph;
                int count = 0;
                while (pLineCurrent < pLineEnd)
                {
                    pCurrent = pLineCurrent;
                    runningsum2 = 0.0;
                    runningsum1 = 0.0;
                    runningsum3 = 0.0;
                    for (; pCurrent < pCurrentEnd; pCurrent = pCurrent + 1)
                    {
                        var temp = pCurrent - pLineCurrent;

                        // Right window covers columns gapstart + width/2 + 5 to gapstart + width/2
                        // + 16. For gapstart 245 and gapend 256 that is columns 255 to 266, with
                        // the left window at 234 to 245, as in the two-tile version.
                        if ( temp > (gapstart + width / 2 + 4) && temp <= ((gapstart+width / 2 + 4) + numlines))
                        {
                            runningsum2 += *pCurrent;
                        }

                        if ( temp < (gapstart + width / 2 - 4) && temp >= ((gapstart + width / 2 - 4) - numlines))
                        {
                            runningsum1 += *pCurrent;
                        }

                        // Third window covers columns gapstartceph + 9 to gapstartceph + 20. For
                        // gapstartceph 1000 that is columns 1009 to 1020, all of which are counted
                        // only if gapendceph is above 1020.
                        if((temp > (gapstartceph + 8)) && (temp <= ((gapstartceph + 8) + numlines)))
                        {
                            runningsum3 += *pCurrent;
                        }
                    }

                    // Each sum is divided by 12 regardless of how many of its columns were
                    // scanned.
                    runningsum2 = runningsum2 / numlines;
                    runningsum1 = runningsum1 / numlines;
                    runningsum3 = runningsum3 / numlines;
                    numline++;
                    // Stored per row as 65535 minus the window average, so each of the three
                    // arrays needs Size.H entries.
                    dktile1[count] = (65535 - runningsum1);
                    dktile2[count] = (65535 - runningsum2);
                    dktile3[count] = (65535 - runningsum3);
                    NextLine16(ref pLineCurrent, NumLineDWords);
                    NextLine16(ref pCurrentEnd, NumLineDWords);
                    count++;
                }//end while end lines

            }//end fixed
        }

        /// <summary>
        /// remove the blemish in the image
        /// </summary>
        /// <param name="blemish"></param>
        unsafe public void RemoveBlemish1(double[] blemish,int bias)
        {
            // Treats each column with a positive blemish entry as the start of a run of flagged
            // columns. On every row it replaces the pixels from the left anchor up to the right
            // anchor with a straight line starting at the left anchor's value. blemish is indexed
            // by column, and neither column 0 nor the last entry can start a run.
            int i = 0;
            
            // The loop does not skip past a run, so each later flagged column in the same run
            // starts another, shorter pass over pixels already interpolated.
            for (i = 1; i < (blemish.Length - 1); i++)
            {
                if (blemish[i] > 0)
                {
                    
                    fixed (byte* pb = &Pixels[0])
                    {
                        ushort* pLineCurrent = (ushort*)(pb + HeaderLength);
                        ushort* pCurrentStart, pCurrentEnd, pCurrentStartBias, pCurrentEndBias;
                        ushort* pLineEnd = pLineCurrent;
                        pLineEnd = MoveLine16(ref pLineEnd, NumLineDWords, Size.H);
                        int temp = 0;
                        int k;
                        // temp counts the flagged columns directly after i, so the run covers
                        // columns i to i + temp; entries 0, 5, 5, 5, 0 with i = 1 give temp 2.
                        for (k = i + 1; k < blemish.Length; k++)
                        {
                            if (!(blemish[k] > 0))
                            {
                                break;
                            }
                            else
                            {
                                temp += 1;
                            }
                        }

                        // bias is the distance to the good neighbour used on each side. It is
                        // zeroed for the current run only if it would reach left of column 0.
                        int runbias = bias;
                        // Near the left edge the whole bias is dropped: i = 2 with bias 3 anchors
                        // on column 2 itself.
                        if ((i - runbias) < 0)
                        {
                            runbias = 0;
                        }
                        // Near the right edge the run is shortened and the bias forced to 1 on
                        // both sides, so the right anchor is column Size.W - 1. Size.W 100, i =
                        // 97, temp 1 and bias 3 give temp 1 and anchors 96 and 99.
                        if ((i + temp + runbias) >= Size.W)
                        {
                            temp = Size.W - i - 2;
                            runbias = 1;
                        }
                        // Runs over every row, and the pinning and run search repeat for each
                        // flagged column.
                        while (pLineCurrent < pLineEnd)
                        {
                            pCurrentStart = pLineCurrent + i;
                            pCurrentEnd = pLineCurrent + i + temp;
                            pCurrentStartBias = pCurrentStart - runbias;
                            pCurrentEndBias = pCurrentEnd + runbias;
                            int m = 0;
                         
                            // Slope per column between the two anchors: left 1000 and right 1012,
                            // four columns apart, give 3.
                            double mIinterpolation = (*pCurrentEndBias - *pCurrentStartBias) / (pCurrentEndBias - pCurrentStartBias);

                            double nIinterpolation = *pCurrentStartBias;
                            // Writes from the left anchor up to, but not including, the right
                            // anchor; m = 0 rewrites the left anchor with its own value. With the
                            // numbers above, the next three pixels become 1003, 1006 and 1009,
                            // each clamped to 0..65535.
                            for (; pCurrentStartBias < pCurrentEndBias; pCurrentStartBias += 1, m++)
                            {
                                //interpolation ,don't use dead pixel average 
                                double result = m * (mIinterpolation) + (nIinterpolation);

                                //limit value
                                if (result > 65535)
                                {
                                    result = 65535;
                                }

                                if (result < 0)
                                {
                                    result = 0;
                                }
                                //assignment
                                *pCurrentStartBias = (ushort)result;
                            }
                            NextLine16(ref pLineCurrent, NumLineDWords);
                        }
                    }
                }
            }
            
        }


        unsafe public void RemoveBlemish(double[] blemish, int bias)
        {
            // The fixed seed 128 gives the same byte sequence on every call, one byte per blemish
            // entry, used below as low-order noise.
            Random rand = new Random(128);
            byte[] bytes = new byte[blemish.Length];
            rand.NextBytes(bytes);
            int i = 0;
            for (i = 1; i < (blemish.Length - 1); i++)
            {

                // A run only starts on an entry exactly equal to 1, though any positive entry
                // extends it.
                if (blemish[i] == 1)
                {
                    fixed (byte* pb = &Pixels[0])
                    {
                        ushort* pLineCurrent = (ushort*)(pb + HeaderLength);
                        ushort* pCurrentStart, pCurrentEnd, pCurrentStartBias, pCurrentEndBias;
                        ushort* pFirstEnd = pLineCurrent;
                        // Rows 1 to Size.H - 2 only, so the rows above and below each processed
                        // row exist.
                        pLineCurrent = MoveLine16(ref pLineCurrent, NumLineDWords, 1);
                        pFirstEnd = MoveLine16(ref pFirstEnd, NumLineDWords, Size.H - 1);
                        ushort* pPreLineStart, pPreLineEnd, pNexLineStart, pNexLineEnd;
                        int temp = 0;
                        int k;
                        for (k = i + 1; k < blemish.Length; k++)
                        {
                            if (!(blemish[k] > 0))
                            {
                                break;
                            }
                            else
                            {
                                temp += 1;
                            }
                        }

                        // Same edge handling of run length and bias as RemoveBlemish1.
                        int runbias = bias;
                        if ((i - runbias) < 0)
                        {
                            runbias = 0;
                        }
                        if ((i + temp + runbias) >= Size.W)
                        {
                            temp = Size.W - i - 2;
                            runbias = 1;
                        }
                        while (pLineCurrent < pFirstEnd)
                        {
                            pCurrentStart = pLineCurrent + i;
                            pCurrentEnd = pLineCurrent + i + temp;
                            pCurrentStartBias = pCurrentStart - runbias;
                            pCurrentEndBias = pCurrentEnd + runbias;
                            // Each anchor is also read one row above and one row below.
                            pPreLineStart = pNexLineStart = pCurrentStartBias;
                            pPreLineEnd = pNexLineEnd = pCurrentEndBias;
                            PrevLine16(ref pPreLineStart, NumLineDWords);
                            PrevLine16(ref pPreLineEnd, NumLineDWords);
                            NextLine16(ref pNexLineStart, NumLineDWords);
                            NextLine16(ref pNexLineEnd, NumLineDWords);

                            int m = 0;

                            // The slope uses three-row averages at each anchor. Right values 1200,
                            // 1203 and 1206 average 1203, and left values 1000, 1003 and 1006
                            // average 1003; four columns apart, that gives 50 per column.
                            double mIinterpolation = ((double)(*pCurrentEndBias + *pPreLineEnd + *pNexLineEnd) / 3.0-((double)(*pCurrentStartBias + *pPreLineStart + *pNexLineStart) / 3.0)) / (pCurrentEndBias - pCurrentStartBias);

                            // The line still starts from the current row's left anchor alone, so a
                            // value of 1003 yields 1053, 1103 and 1153 across the run.
                            double nIinterpolation = *pCurrentStartBias;



                            // After each write the low 4 bits are cleared and replaced with bits
                            // of bytes[m]: 1053 is 0x41D, which becomes 0x410 plus a noise value
                            // from 0 to 15. m stays below the anchor distance, which must be less
                            // than blemish.Length for bytes[m] to exist.
                            for (; pCurrentStartBias < pCurrentEndBias; pCurrentStartBias += 1, pPreLineStart += 1, pNexLineStart += 1, pPreLineEnd += 1, pNexLineEnd += 1, m++)
                            {
                                //linear interpolation
                                double result = m * (mIinterpolation) + (nIinterpolation);
                                if (result > 65535)
                                {
                                    result = 65535;
                                }

                                if (result < 0)
                                {
                                    result = 0;
                                }
                                //assignment
                                *pCurrentStartBias = (ushort)result;
                                *pCurrentStartBias = (ushort)(*pCurrentStartBias & 0xfff0);
                                *pCurrentStartBias = (ushort)(*pCurrentStartBias | (bytes[m] & 0x0f));                             
                            }
                            NextLine16(ref pLineCurrent, NumLineDWords);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the blemish  and correct on the fly - reduced to the 1x1 points - single column or row
        /// </summary>
        /// <param name="blemish">Pixel adjustment</param>
        /// <param name="biasPL">pixel value to adjust</param>
        /// <param name="biasPR"></param>
        /// <param name="biasCL"></param>
        /// <param name="biasCR"></param>
        unsafe public void RemoveBlemish1(double[] blemish, int biasPL, int biasPR, int biasCL, int biasCR, bool scramble) {
            // Like RemoveBlemish, except the left and right anchor distances b and f can differ
            // and may be encoded per column in blemish itself. The slope's starting value comes
            // from GetAverage.
            int b,f;
            Random rand = new Random(128);
            byte[] bytes = new byte[blemish.Length];
            rand.NextBytes(bytes);
            int i = 0;
            for (i = 1; i < (blemish.Length - 1); i++)
            {

                if (blemish[i] > 0 ) 
                {
                   
                    // Entries above 1 carry both distances: 770 gives b = 770 / 256 = 3 and f =
                    // 770 % 256 = 2.
                    if (blemish[i] > 1)
                    {
                        b = (int)(blemish[i] / 256.0);
                        f = (int)(blemish[i] % 256.0);
                    }
                    else {
                        // Positive entries up to 1 use default distances by column. With Size.W
                        // 2530 the split is at 2 * 2520 / 3 = 1680; columns below it use biasPL
                        // and biasPR, and the rest use biasCL and biasCR.
                        if (i < 2 * (Size.W - 10) / 3)
                        {
                            b = biasPL;
                            f = biasPR;
                        }
                        else {
                            b = biasCL;
                            f = biasCR;
                        }

                    }

                    fixed (byte* pb = &Pixels[0])
                    {
                        ushort* pLineCurrent = (ushort*)(pb + HeaderLength);
                        ushort* pCurrentStart, pCurrentEnd, pCurrentStartBias, pCurrentEndBias;
                        ushort* pFirstEnd = pLineCurrent;
                        // Rows 2 to Size.H - 3 only, leaving two rows above and below each
                        // processed row.
                        pLineCurrent = MoveLine16(ref pLineCurrent, NumLineDWords, 2);
                        pFirstEnd = MoveLine16(ref pFirstEnd, NumLineDWords, Size.H - 2);
                        ushort* pPreLineStart, pPreLineEnd, pNexLineStart, pNexLineEnd;
                        int temp = 0;
                        int k;
                        for (k = i + 1; k < blemish.Length; k++)
                        {
                            if (!(blemish[k] > 0))
                            {
                                break;
                            }
                            else
                            {
                                temp += 1;
                            }
                        }

                        // b drops to 0 near the left edge. Near the right edge the run is
                        // shortened and f set to 1, so the right anchor is column Size.W - 1,
                        // while b is kept.
                        if ((i - b) < 0)
                        {
                            b = 0;
                        }
                        if ((i + temp + f) >= Size.W)
                        {
                            temp = Size.W - i - 2;
                            f = 1;
                        }
                        while (pLineCurrent < pFirstEnd)
                        {
                            pCurrentStart = pLineCurrent + i;
                            pCurrentEnd = pLineCurrent + i + temp;
                            pCurrentStartBias = pCurrentStart - b;
                            pCurrentEndBias = pCurrentEnd + f;
                            pPreLineStart = pNexLineStart = pCurrentStartBias;
                            pPreLineEnd = pNexLineEnd = pCurrentEndBias;
                            PrevLine16(ref pPreLineStart, NumLineDWords);
                            PrevLine16(ref pPreLineEnd, NumLineDWords);
                            NextLine16(ref pNexLineStart, NumLineDWords);
                            NextLine16(ref pNexLineEnd, NumLineDWords);

                            int m = 0;

                            // The slope runs from the GetAverage result taken around
                            // pPreLineStart, the pixel above the left anchor, to the current row's
                            // right anchor. The line itself still starts at the current left
                            // anchor's value. A GetAverage of 1000, a right anchor of 1012 and a
                            // distance of 4 give 3 per column.
                            double mIinterpolation = (*pCurrentEndBias - GetAverage(pPreLineStart,NumLineDWords,2)) / (pCurrentEndBias - pCurrentStartBias);

                            double nIinterpolation = *pCurrentStartBias;



                            // Same clamping and low-nibble noise as RemoveBlemish.
                            for (; pCurrentStartBias < pCurrentEndBias; pCurrentStartBias += 1, pPreLineStart += 1, pNexLineStart += 1, pPreLineEnd += 1, pNexLineEnd += 1, m++)
                            {
                                //linear interpolation
                                double result = m * (mIinterpolation) + (nIinterpolation);
                                if (result > 65535)
                                {
                                    result = 65535;
                                }

                                if (result < 0)
                                {
                                    result = 0;
                                }
                                //assignment
                                *pCurrentStartBias = (ushort)result;
                                *pCurrentStartBias = (ushort)(*pCurrentStartBias & 0xfff0);
                                *pCurrentStartBias = (ushort)(*pCurrentStartBias | (bytes[m] & 0x0f));
                            }
                            NextLine16(ref pLineCurrent, NumLineDWords);
                        }
                    }
                }
            }
        }

        unsafe double GetAverage(ushort * pCurrent, ushort numdwords, ushort bias) {
            // Averages bias pixels per row, starting at the column of pCurrent, over the rows from
            // the MoveBackLine16 position up to, but not including, the MoveLine16 position, both
            // moved by bias.
            ushort* tlineS = pCurrent;
            ushort* tlineE = pCurrent;
            tlineS = MoveBackLine16(ref tlineS, numdwords,bias);
            tlineE = MoveLine16(ref tlineE, numdwords, bias);
            ushort* pc;
            int count = 0;
            double aver = 0;
            // Each row adds bias pixels to the sum, so count is bias times the number of rows
            // visited.
            for (pc = tlineS; pc < tlineE; NextLine16(ref pc, numdwords)) {
                for (int i = 0; i < bias; i++) {
                    aver += pc[i];
                    count++;
                }
            }

            // Returns 0 when no pixel was summed, avoiding a division by zero.
            if (count > 0) {
                return aver / (double)count;
            }
            return 0;
        }

        /// <summary>
        /// get the one pixel value it should work on any image I think.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        unsafe public UInt16 GetPixel(int row, int column){
            // Rows or columns past the last one return 0 instead of reading beyond the image.
            if (row > this.Size.H-1) {
                return 0;
            }
            if (column > this.Size.W-1) {
                return 0;
            }

            fixed (byte* pb = &Pixels[0]) {
                // HeaderLength is counted in 16-bit words here; the pointer is then moved down row
                // rows, and column indexes within that row.
                ushort* pLineCurrent = (ushort*)pb + HeaderLength;
                pLineCurrent = MoveLine16(ref pLineCurrent, NumLineDWords, row);
                var res = pLineCurrent[column];
                return res;
            }
        }
    }
}
