using System;
using SolriDor.Filters;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Finds the collimator's exposed band in a calibration image, for the blade alignment
    /// (angle) calibration of ProductPANDevice. A profile is taken along one axis, each value the
    /// mean of the pixels across a window of the other axis; the band is where the profile is at
    /// least crossval times its peak.
    /// </summary>
    public class CollimatorControl
    {
        /// <summary>XX: the profile runs along the columns (means over rows); Y: along the rows (means over columns).</summary>
        public enum Directions { XX, Y }

        public void FindInitialOffset(PFImage image, ref ushort min, ref ushort center, ref ushort max,
            ushort from, ushort to, ushort acrossFrom, ushort acrossTo, double crossval, Directions direction)
        {
            int rows = image.Size.H, columns = image.Size.W;
            int along = direction == Directions.XX ? columns : rows, across = direction == Directions.XX ? rows : columns;
            int p0 = Math.Min(from, along), p1 = Math.Min(Math.Max(to, from), along);
            int q0 = Math.Min(acrossFrom, across), q1 = Math.Min(Math.Max(acrossTo, acrossFrom), across);
            min = max = center = (ushort)p0;
            if (p1 <= p0 || q1 <= q0) return;

            double[] profile = new double[p1 - p0];
            double peak = 0;
            for (int p = p0; p < p1; p++)
            {
                double sum = 0;
                for (int q = q0; q < q1; q++)
                    sum += direction == Directions.XX ? image.GetPixel(q, p) : image.GetPixel(p, q);
                profile[p - p0] = sum / (q1 - q0);
                peak = Math.Max(peak, profile[p - p0]);
            }
            int first = -1, last = -1;
            for (int i = 0; i < profile.Length; i++)
            {
                if (profile[i] >= crossval * peak)
                {
                    if (first < 0) first = i;
                    last = i;
                }
            }
            if (first < 0 || peak == 0) return;
            min = (ushort)(p0 + first);
            max = (ushort)(p0 + last);
            center = (ushort)((min + max) / 2);
        }

        /// <summary>
        /// Angle in degrees of the band's centre line: the band (along the columns, means over
        /// acrossFrom..acrossTo rows of each step-long part of rows from..to) is found in each
        /// part and a line is fitted through the centres.
        /// </summary>
        public double EstimateBlades(PFImage image, ushort from, ushort to, ushort step, ushort acrossFrom, ushort acrossTo, double crossval)
        {
            if (step == 0 || to <= from) return 0;
            double n = 0, sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int start = from; start + step <= to; start += step)
            {
                ushort min = 0, center = 0, max = 0;
                FindInitialOffset(image, ref min, ref center, ref max, acrossFrom, acrossTo, (ushort)start, (ushort)(start + step), crossval, Directions.XX);
                double y = start + step / 2.0;
                n++; sx += y; sy += center; sxx += y * y; sxy += y * center;
            }
            double d = n * sxx - sx * sx;
            if (n < 2 || d == 0) return 0;
            return Math.Atan((n * sxy - sx * sy) / d) * 180.0 / Math.PI;
        }
    }
}
