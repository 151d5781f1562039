/*
 * Maps each level through the running cumulative histogram, scaled by _denominator/65535,
 * spreading cumulative counts across 0..65535.
 */
using System;
using SolriDor.Filters;

namespace SolriDor.Filters
{
	public class HistogramEquilizationFilter : HistogramFilter 
	{
		public HistogramEquilizationFilter() : base()
		{
		}

		protected override void  CalculateLUT()
		{
			double p = (double)_denominator / (double)65535;
			uint s = 0;
			for(int k=0;k<_lut.Length;k++)
			{
				s+=_histogram[k];
				_lut[k]=(UInt16)System.Math.Round(s /p);
			}
		}
	}
}
