using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace SolriDor.Filters
{
	/// <summary>
	/// Provides denoise filter
	/// </summary>
	public class DenoiseFilter : BaseFilter
	{
		public const string XmlFilterName = "Denoise";
		public double ThresholdLow = 1.0, ThresholdHigh = 1.0;	

		public DenoiseFilter(XmlNodeReader reader)
		{
			ThresholdLow = getXmlParameter(reader, XmlFilterName, "ThresholdLow", 1.0);
			ThresholdHigh = getXmlParameter(reader, XmlFilterName, "ThresholdHigh", 1.0);
		}

		public DenoiseFilter( double thresholdl, double thresholdh)
		{
			ThresholdLow = thresholdl;
			ThresholdHigh = thresholdh;
		}

		/// <summary>
		/// Apply Denoise Filter on the given image. 
		/// Images is processed in place.
		/// </summary>
		/// <param name="image"></param>
		unsafe public override void ApplyFilter(PFImage image)
		{
			
			double v, s, v_low, v_high;
			// Holds the 8 neighbours, leaving out the centre, for the median replacement.
			ushort[] a = new ushort[8];

			PFImage imgcopy = new PFImage(image);

			fixed (byte* p = &imgcopy.Pixels[0], q = &image.Pixels[0])
			{
				ushort* pp, ppm;
				// Offsets by HeaderLength*sizeof(ushort) bytes, unlike MFP57Filter, which offsets
				// by HeaderLength bytes.
				ushort* pm = (ushort*)(p + image.HeaderLength*sizeof(ushort));

				// Zeroes the first line of the copy. The 3x3 window cannot be centred on it.
				for (ushort* ptr = pm; ptr < pm + 2 * image.NumLineDWords; ptr++)
					*ptr = 0;			// the 1st and the last lines are undefined

				pm=__MoveLine16(ref pm, image.NumLineDWords, 1);		// skip 1 line;

				//move forward one line to prepare for retive sliding
				ppm = pm;
				// ppm marks the end of the current line, so the inner loop stops one pixel before
				// it.
				ppm = __NextLine16(ref ppm, image.NumLineDWords);
				pp = pm;
				// pp is the start of the last line. Rows 1 to H-2 are processed.
				pp = __MoveLine16(ref pp, image.NumLineDWords,image.Size.H-2);

				while (pm< pp)
				{
					ushort* pMid = pm + 1;
					*(pMid - 1) = 0;
					for (; pMid < (ppm-1);  pMid++)
					{
						// Neighbours are read from the unmodified source image.
						ushort* sMid = (ushort*)(q + ((byte*)pMid - p));
						ushort* pl = sMid - 2 * image.NumLineDWords;
						ushort* pu = sMid + 2 * image.NumLineDWords;
						// v is the mean of the 8 neighbours and s is their spread: the square root
						// of the summed squared deviations, with no division by 8.
						v = ( *(sMid-1) + *(sMid+1) +
							*(pl-1) + *pl + *(pl+1) +
							*(pu-1) + *pu + *(pu+1) ) / 8.0;
						a[0] = *(sMid-1);		// saving the comparison values for sorting
						a[1] = *(sMid+1);
						a[2] = *(pl-1);
						a[3] = *pl;
						a[4] = *(pl+1);
						a[5] = *(pu-1);
						a[6] = *pu;
						a[7] = *(pu+1);

						// After sorting 8 values, a[4] is the upper of the two middle values, used
						// as the median.
						Array.Sort(a);				 
						s = (double)( *(sMid-1)-v)*(*(sMid-1)-v)+
							(*(sMid+1)-v)*(*(sMid+1)-v)+
							(*(pl-1)-v)*(*(pl-1)-v)+
							(*pl-v)*(*pl-v)+
							(*(pl+1)-v)*(*(pl+1)-v)+
							(*(pu-1)-v)*(*(pu-1)-v)+
							(*pu-v)*(*pu-v)+
							(*(pu+1)-v)*(*(pu+1)-v);
						s = Math.Sqrt(s);
						v_low = v - ThresholdLow * s;	// changing points beyond threshold
						v_high = v + ThresholdHigh * s;
						// Pixels outside the mean plus or minus a threshold times s become the
						// median. The v_low > 0 and v_high < 65535 tests keep the casts to ushort
						// in range.
						if (v_low > 0 && *pMid < (ushort)v_low) 
							*pMid = a[4];		// median - taking middle value
						if (v_high < 65535 && *pMid > (ushort)v_high) 
							*pMid = a[4];		// median - taking middle value
					}
					*(pMid + 1) = 0;
					pm=__NextLine16(ref pm, image.NumLineDWords);
					ppm=__NextLine16(ref ppm, image.NumLineDWords);
				}

				for (ushort* ptr = pp; ptr < pp + 2 * image.NumLineDWords; ptr++)
					*ptr = 0;			// the 1st and the last lines are undefined
			}

			// The result is copied back whole, so the zeroed first and last lines and the line
			// edges overwrite the caller's image.
			Array.Copy(imgcopy.Pixels, image.Pixels, image.Pixels.Length);

		}
	}
}
