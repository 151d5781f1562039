/*
 * Halves or doubles the width and height of a 16-bit-per-pixel image with a 5x5 weighted filter,
 * then hands the new pixel buffer to the image through Reshape. ApplyFilter picks Reduce when ER
 * is zero and Enlarge otherwise, and both build the same 5x5 kernel from Mode as the outer product
 * of a 5-tap vector. Reduce averages a 5x5 source window centered on every second pixel. Enlarge
 * computes each output pixel from the source pixels nearest its half-resolution position, using
 * either the even or the odd taps of the kernel. Both handle the image borders in separate passes
 * that drop taps falling outside the image and renormalize by a reduced weight sum.
 */
using System;
using System.Linq;
using System.Xml;
using BoxF = System.Single;

namespace SolriDor.Filters 
{
	/// <summary>
	/// Pixel buffers are reached through raw pointers, so every index below relies on the size
	/// checks at the top of Reduce and Enlarge.
	/// </summary>
	public class ResampleFilter : BaseFilter 
	{
		#region Constants
		/// <summary>
		/// Passed to getXmlParameter as the filter name when the constructor reads parameters.
		/// </summary>
		public const string XmlFilterName = "ResampleFilter";
			
		#endregion

		#region Parameters

		/// <summary>
		/// Chooses the kernel vector: 0 uses the fixed cofs taps and 1 uses the spline taps. The
		/// kernel is filled only for these two values.
		/// </summary>
		public int Mode;
		/// <summary>
		/// Zero selects Reduce, and any other value, including a negative one, selects Enlarge.
		/// </summary>
		public int ER;

		#endregion

		/// <summary>
		/// Reads the "Mode" and "Enlarge" parameters under XmlFilterName and casts each result to
		/// int. Both default to 0, so a node without an Enlarge parameter produces a reducing
		/// filter.
		/// </summary>
		public ResampleFilter(XmlNodeReader reader)
		{
			this.Mode = (int)BaseFilter.getXmlParameter(reader, ResampleFilter.XmlFilterName, "Mode", (decimal)0);
			this.ER = (int)BaseFilter.getXmlParameter(reader, ResampleFilter.XmlFilterName, "Enlarge", (decimal)0);
		}
        /// <summary>
        /// Stores the values as given, with no range check, so an unusual mode reaches the
        /// kernel-building loops unchanged.
        /// </summary>
        public ResampleFilter(int mode, int er)
        {
            this.Mode = mode;
            this.ER = er;
        }
		/// <summary>
		/// Both branches replace the image's size and pixel buffer in place through Reshape, so the
		/// caller's PFImage is changed rather than a new one returned.
		/// </summary>
		public override void ApplyFilter(PFImage image)
		{
			if (ER == 0)
				Reduce(image, Mode);
			else
				Enlarge(image, Mode);
		}
	////	--------+---------+---------+---------+---------+---------+---------+----
	////// reduce : bicubic or cubic b_spline wall image reduction 2-->1
	////		--------+---------+---------+---------+---------+---------+---------+----

		unsafe public void Reduce(PFImage image, int mode)
		{
			// Source pixels are read through clone's Pixels and NumLineDWords, while width, height
			// and HeaderLength come from image.
			PFImage clone = new PFImage(image);
			int Cnx;
			int Cny;
			const int filtersize = 5;
			float[,] coef = new float[filtersize, filtersize];
			// With mode 1 this gives 0.2, 0.25, 0.1, 0.25, 0.2, which sum to 1.0.
			float[] spline = { (float)(0.25 - mode / 20.0), 0.25f, (float)(mode / 10.0), 0.25f, (float)(0.25 - mode / 20.0) };
			// Used for mode 0. The taps sum to 1.0.
			float[] cofs = { 0.05f,0.25f,0.4f,0.25f,0.05f };

			// Outer product, so coef[y,x] = v[y]*v[x] is symmetric and separable. For example, the
			// mode 0 center is 0.4*0.4 = 0.16 and a corner is 0.05*0.05 = 0.0025.
			for (int y = 0; y < filtersize; y++)
				for (int x = 0; x < filtersize; x++)
					if (mode == 0)
						coef[y, x] = cofs[y] * cofs[x];
					else if (mode == 1) 
						coef[y, x] = spline[y] * spline[x];

			// The output is ceil(inx/2) by ceil(iny/2).
			int inx = image.Size.W;
			int iny = image.Size.H;

			// The source must be at least 3x3, and its row stride of NumLineDWords dwords (twice
			// that in 16-bit words) must hold the width. Pixels must also hold HeaderLength words
			// plus iny rows, counted in words and doubled to bytes. If any condition fails, it
			// throws before any pointer is formed.
			if (inx < 3 || iny < 3 || (long)clone.NumLineDWords * 2 < inx ||
				clone.Pixels.Length < ((long)image.HeaderLength + (long)iny * clone.NumLineDWords * 2) * 2)
				throw new ArgumentException("Image is too small to reduce or its pixel buffer does not match its size.", "image");

			bool inx_even;
			// Cnx rounds up. For example, inx = 8 gives Cnx = 4, and inx = 7 gives Cnx = 4 too,
			// with the last output column centered on source column 6 in both cases.
			if (inx == 2 * (inx / 2))
			{
				Cnx = inx / 2;
				inx_even = true;
			}
			else
			{
				Cnx = inx / 2 + 1;
				inx_even = false;
			}
			bool iny_even;
			if (iny == 2 * (iny / 2))
			{
				Cny = iny / 2;
				iny_even = true;
			}
			else
			{
				Cny = iny / 2 + 1;
				iny_even = false;
			}
			int smaxx;
			int smaxy;
			// smaxx limits the taps of the last output column. With inx = 8 the last center is
			// column 6 and nn < 4 reads columns 4..7. With inx = 7 the last center is also 6 and
			// nn < 3 reads columns 4..6, so no column past inx-1 is touched. smaxy does the same
			// for rows.
			if (inx_even)
				smaxx = 4;
			else
				smaxx = 3;
			if (iny_even)
				smaxy = 4;
			else
				smaxy = 3;

			//now to do the math

			float sum, weight;
			int mm;
			int nn;
			// Pins the source buffer so the raw pointers stay valid until Reshape has been called
			// inside both fixed blocks.
			fixed (byte *input = &clone.Pixels[0])
			{
				// allocate the new image file now
				uint result_store_dwords = (uint)((Cnx * 16) / 8 + 3) >> 2; ;
				
				// result_store_dwords rounds the output row of Cnx 16-bit words up to whole
				// dwords. For example, Cnx = 5 gives (10+3)>>2 = 3 dwords, which is 12 bytes with
				// 2 bytes of padding. The buffer has no header and holds Cny such rows.
				byte[] result = new byte[result_store_dwords * 4L * Cny];
				fixed (byte *p_result = &result[0])
				{
					ushort* pr_result = (ushort*)p_result;
					// Skips HeaderLength 16-bit words, matching the size check above.
					ushort* header_ptr = ((ushort*)input) + image.HeaderLength;
					int cy=0;
					int cx=0;
					sum = weight = 0;
					// Top-left output pixel. mm and nn start at 2, so only source rows and columns
					// 0..2 are read.
					for (mm = 2; mm < filtersize; mm++) 
					{
						for (nn = 2; nn < filtersize; nn++) 
						{										
							// The row 2*cy+mm-2 is stepped in NumLineDWords-dword units. Column
							// 2*cx+nn is then backed off by 4 bytes (two pixels), so tap (mm,nn)
							// reads source pixel (2*cx+nn-2, 2*cy+mm-2): a 5x5 window centered on
							// (2*cx, 2*cy).
							ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
							ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
							// Reads the 16-bit sample as an unsigned value before weighting.
							sum += (float)(coef[mm,nn]*( 0xFFFF &  * ptr));
							weight += (float)coef[mm,nn];
						}
					}
					ushort* line_dest0 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
					// Dividing by the weight actually accumulated turns the clipped sum back into
					// a weighted average. For example, in mode 0 the taps 2..4 are 0.4, 0.25 and
					// 0.05, which sum to 0.7, so weight = 0.49. Since every mode 0 and mode 1
					// weight is positive, the result stays within 0..65535, and the cast drops the
					// fraction.
					line_dest0[cx] = (ushort) (sum/weight);

					cy = 0;

					// Top row, interior columns: all five columns exist (2*cx-2 >= 0), but rows
					// still start at 0 (mm from 2).
					for (cx=1; cx < Cnx-1; cx++) 
					{
						sum = weight = 0;
						for (mm = 2; mm < filtersize; mm++) 
						{
							for (nn = 0; nn < filtersize; nn++) 
							{										
								ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
								ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
								sum += (float)(coef[mm,nn]*( 0xFFFF &  * ptr));
								weight += (float)coef[mm,nn];
							}
						}
						ushort* line_dest = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
						line_dest[cx] = (ushort) (sum/weight);
					}
					cy = 0;
					// Top-right pixel: rows are clipped at the top, and columns are clipped at the
					// right by smaxx.
					cx = Cnx-1;
					sum = weight = 0;
					for (mm = 2; mm < filtersize; mm++) 
					{
						for (nn = 0; nn < smaxx; nn++) 
						{										
							ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
							ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
							sum += (float)(coef[mm,nn]*( 0xFFFF &  * ptr));
							weight += (float)coef[mm,nn];
						}
					}
					ushort* line_dest1 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
					line_dest1[cx] = (ushort) (sum/weight);

					/// reduce first column
					///
					cx = 0;
					// Left column, interior rows: all five rows exist, but columns start at 0 (nn
					// from 2).
					cy = 1;
					for (; cy < Cny-1; cy++) 
					{
						sum = weight = 0;
						for (mm = 0; mm < filtersize; mm++) 
						{
							for (nn =2; nn < filtersize; nn++) 
							{	
								ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
								ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
								sum += (float)(coef[mm,nn]*( 0xFFFF &  * ptr));
								weight += (float)coef[mm,nn];
							}
						}
						ushort* line_dest2 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
						line_dest2[cx] = (ushort) (sum/weight);
					}
					// Interior pixels use the full window. The lowest row reached is 2*(Cny-2)+2,
					// which is iny-2 for even iny and iny-1 for odd iny, so the window stays
					// inside the source.
					for (cy=1; cy<Cny-1; cy++) 
					{
						cx=1;
						for (; cx < Cnx-1; cx++) 
						{
							sum = weight = 0;
							for (mm = 0; mm < filtersize; mm++) 
							{
								for (nn = 0; nn < filtersize; nn++) 
								{								
									ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
									ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
									sum += (float)(coef[mm,nn]*(0xFFFF &  * ptr));
									weight += (float)coef[mm,nn];
								}
							}
							ushort* line_dest2 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
							line_dest2[cx] = (ushort) (sum/weight);
						}
					}
					////reduce unfinished last column
					///
					cx = Cnx-1;
					// Right column, interior rows: full rows, with columns clipped by smaxx.
					cy = 1;
					for (; cy < Cny-1; cy++) 
					{
						sum = weight = 0;
						for (mm = 0; mm < filtersize; mm++) 
						{
							for (nn =0; nn < smaxx; nn++) 
							{	
								ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
								ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
								sum += (float)(coef[mm,nn]*( 0xFFFF &  * ptr));
								weight += (float)coef[mm,nn];
							}
						}
						ushort* line_dest3 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
						line_dest3[cx] = (ushort) (sum/weight);
					}

					/// reduce last row
					///
					cy = Cny-1;
					// Bottom row begins: rows are clipped by smaxy. Here the left pixel also
					// starts its columns at 0.
					cx = 0;
					sum = weight = 0;
					for (mm=0; mm < smaxy; mm++)
						for (nn = 2; nn < filtersize; nn++) 
						{								
							ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
							ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
							sum += (float)(coef[mm,nn]*(0xFFFF &  * ptr));
							weight += (float)coef[mm,nn];
						}
					ushort* line_dest4 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
					line_dest4[cx] = (ushort) (sum/weight);
						
					cy = Cny-1;
					// Bottom row, interior columns: all five columns, with rows clipped by smaxy.
					cx = 1;
					for (; cx < Cnx-1; cx++) 
					{
						sum = weight = 0;
						for (mm=0; mm < smaxy; mm++)
							for (nn = 0; nn < filtersize; nn++) 
							{								
								ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
								ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
								sum += (float)(coef[mm,nn]*(0xFFFF &  * ptr));
								weight += (float)coef[mm,nn];
							}
						ushort* line_dest5 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
						line_dest5[cx] = (ushort) (sum/weight);
					}

					cy = Cny-1;
					// Bottom-right pixel, clipped on both axes by smaxx and smaxy.
					cx = Cnx-1;
					sum = weight = 0;
					for (mm=0; mm < smaxy; mm++)
						for (nn = 0; nn < smaxx; nn++) 
						{								
							ushort* line_ptr = (ushort*)(((int *)header_ptr)+((cy*2)+mm-2)*clone.NumLineDWords);
							ushort* ptr = (ushort*)((byte*)(line_ptr + ((cx*2)+nn))-4);
							sum += (float)(coef[mm,nn]*(0xFFFF &  * ptr));
							weight += (float)coef[mm,nn];
						}
					ushort* line_dest6 = (ushort*)((byte*)pr_result+cy*result_store_dwords*4);
					line_dest6[cx] = (ushort) (sum/weight);



					// Passes the new width, height, dword stride and buffer to the image. All
					// reads from the clone are finished by this point.
					image.Reshape((UInt16)Cnx, (UInt16)Cny, (UInt16)result_store_dwords, result, result.Length);
				}
			}

		} // end main

	////	--------+---------+---------+---------+---------+---------+---------+----

	//	Enlarge -  enlarge the wall image from inx x iny to 2*inx x 2*iny
	////	--------+---------+---------+---------+---------+---------+---------+----

        unsafe public void Enlarge(PFImage image, int mode) {
        int				inx;
        int				iny;
        int				 n;
        int				h;
        int				 w;
        int				 a, b;
        int				 O;
        const int				filtersize = 5;

        iny = image.Size.H;
        // n is the source row stride in 16-bit words, which may exceed the width.
        n = image.NumLineDWords*2; //row size in words
        inx = image.Size.W;
        // O is the padding per source row. For example, n = 8 and W = 6 give O = 2, so n-1-O = 5
        // is the last real column of row 0, and iny*n-1-O is the last real pixel of the last row.
        O = n-image.Size.W;
        h = (iny*2);
        w = (inx*2);

        // The source must be at least 2x2 and its stride must hold the width. Pixels must hold
        // HeaderLength bytes plus iny rows of n words, because input below skips HeaderLength
        // bytes.
        if (inx < 2 || iny < 2 || n < inx || image.Pixels.Length < (long)image.HeaderLength + (long)iny * n * 2)
            throw new ArgumentException("Image is too small to enlarge or its pixel buffer does not match its size.", "image");

        float[,] coef = new float[filtersize,filtersize];
        float[] spline = {(float)(0.25-mode/20.0),0.25f,(float)(mode/10.0),0.25f,(float)(0.25-mode/20.0)};
	    float[] cofs = {0.05f,0.25f,0.4f,0.25f,0.05f};
		
	    // Same kernel as Reduce: an outer product of cofs in mode 0 or spline in mode 1.
	    for (a=0; a <filtersize; a++)
		    for (b=0; b<filtersize; b++)
				if( mode == 0)
					coef[a,b] = cofs[a]*cofs[b];
				else if( mode == 1 )
					coef[a,b] = spline[a]*spline[b];


			// allocate the new image file now
			uint result_store_dwords = (uint)((w * 16) / 8 + 3) >> 2;

		// With w = 2*inx, result_store_dwords is inx dwords, which is exactly w 16-bit words per
		// row. The flat index b*w+a used for output therefore matches the stride passed to
		// Reshape. For example, inx = 5 gives w = 10 and (20+3)>>2 = 5 dwords = 10 words.
		byte[] result = new byte[h*4L*result_store_dwords];

		fixed (byte* p = &image.Pixels[0])
			{
				fixed (byte* p_result = &result[0])
					{
						// Source pixels begin HeaderLength bytes into Pixels and use stride n.
						ushort* input = (ushort*)(p + image.HeaderLength);
						// For output column a, an even a sits on source column a/2 and takes taps
						// 0, 2 and 4 from columns a/2-1, a/2 and a/2+1. An odd a sits between
						// columns (a-1)/2 and (a+1)/2 and takes taps 1 and 3. Row b follows the
						// same rule. The first coef index pairs with the horizontal offset and the
						// second with the vertical.
						ushort* output = (ushort*)p_result;
						// top left corner, given scan in
						// first pixel (0,0)
						float sumO1=coef[1,1]+coef[1,3]+coef[3,1]+coef[3,3];
						// sumO1..sumO4 are the full weight sums for odd/odd, odd a with even b,
						// even a with odd b, and even/even. In modes 0 and 1 each axis sums to 0.5
						// for both the even and the odd taps, so all four sums are 0.25.
						float sumO2=coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]+coef[1,4]+coef[3,4];
						float sumO3=coef[0,1]+coef[0,3]+coef[2,1]+coef[2,3]+coef[4,1]+coef[4,3];
						float sumO4=coef[0,0]+coef[2,0]+coef[4,0]+coef[0,2]+coef[2,2]+coef[4,2]+coef[0,4]+coef[2,4]+coef[4,4];
						// The top-left 2x2 outputs have no source row or column -1. They use taps
						// 2 and 4 (offsets 0 and +1) on an even axis and taps 1 and 3 on an odd
						// axis, each divided by the sum of just those taps. sumO5 and sumO6 are
						// reused below for such clipped edge sums.
						float sumO5, sumO6;

						*output = (ushort) ( (coef[2,2]* input[0] + coef[4,2]*input[1] + coef[2,4]*input[n] +coef[4,4]*input[n+1])/
														(coef[2,2]+coef[4,2]+coef[2,4]+coef[4,4]));

						// (a=1, b=0) lies between source columns 0 and 1 on the top row, so only
						// vertical taps 2 and 4 (rows 0 and 1) are used.
						output[1] = (ushort) ((coef[1,2]*input[0] + coef[3,2]*input[1] + coef[1,4]*input[n] +coef[3,4]*input[n+1])/
														(coef[1,2]+coef[3,2]+coef[1,4]+coef[3,4]) );
	
						output[w] = (ushort) ( (coef[2,1]*input[0] + coef[4,1]*input[1] + coef[2,3]*input[n] +coef[4,3]*input[n+1])/
														(coef[2,1]+coef[4,1]+coef[2,3]+coef[4,3]) );

						output[w+1] = (ushort) ( (coef[1,1]*input[0] + coef[3,1]*input[1] + coef[1,3]*input[n] +coef[3,3]*input[n+1])/ sumO1 );
				
						/// first row
						///
						b = 0;
						// First row, b = 0: vertical taps 2 and 4 only. sumO6 serves even a and
						// sumO5 serves odd a.
						sumO5 = coef[1,2]+coef[3,2]+coef[1,4]+coef[3,4];
						sumO6 = coef[0,2]+coef[2,2]+coef[4,2]+coef[0,4]+coef[2,4]+coef[4,4];

						// Columns 0, 1, w-2 and w-1 are skipped here and written by the column
						// passes.
						for (a = 2; a < w-2; ++a) 
						{
							if (a == 2*(a/2))
								output[b*w+a] = (ushort) ( (coef[0,2]*input[a/2-1]+coef[2,2]*input[a/2]+ coef[4,2]*input[a/2+1] +
										coef[0,4]*input[n+a/2-1]+coef[2,4]*input[n+a/2]+ coef[4,4]*input[n+a/2+1])/ sumO6);
							else
								output[b*w+a] = (ushort) ( (coef[1,2]*input[(a-1)/2] + coef[3,2]*input[(a+1)/2] + coef[1,4]*input[n+(a-1)/2] +
										coef[3,4]*input[n+(a+1)/2])/ sumO5);
						}
					
						// Row 1 is odd and lies between source rows 0 and 1, which both exist, so
						// the full sums sumO3 and sumO1 apply.
						b=1;
						/// get second row
						/// 
						for (a = 2; a < w-2; ++a) 
						{
							if (a == 2*(a/2))
								output[b*w+a] = (ushort) ( (coef[0,1]*input[a/2-1]+coef[2,1]*input[a/2]+ coef[4,1]*input[a/2+1] +
										coef[0,3]*input[n+a/2-1]+coef[2,3]*input[n+a/2]+ coef[4,3]*input[n+a/2+1])/ sumO3);
							else
								output[b*w+a] = (ushort) ( (coef[1,1]*input[(a-1)/2] + coef[1,3]*input[n+(a-1)/2] + coef[3,1]*input[(a+1)/2] +
										coef[3,3]*input[n+(a+1)/2])/ sumO1);
						}	

						// last two columns of the first two rows
						///
						if (w == 2*(w/2)) {
							// For a = w-2, even, centered on the last source column inx-1: n-2-O
							// and n-1-O address columns inx-2 and inx-1 with taps 0 and 2, because
							// there is no +1 neighbor. For a = w-1, beyond the last source column:
							// only tap 1 is used.
							output[w-2] = (ushort)( (coef[0,2]*input[n-2-O] + coef[2,2]*input[n-1-O]
							+ coef[0,4]*input[2*n-2-O] + coef[2,4]*input[2*n-1-O])/
								(coef[0,2]+coef[2,2]+coef[0,4]+coef[2,4]));
							output[w-1] = (ushort)( (coef[1,2]*input[n-1-O] + coef[1,4]*input[2*n-1-O])/
									(coef[1,2]+coef[1,4]));
	
							output[2*w-2] = (ushort) ( (coef[0,1]*input[n-2-O] + coef[2,1]*input[n-1-O]
								+ coef[0,3]*input[2*n-2-O] + coef[2,3]*input[2*n-1-O])/
									(coef[0,1]+coef[2,1]+coef[0,3]+coef[2,3]));
						
							output[2*w-1] = (ushort) ( (coef[1,1]*input[n-1-O] + coef[1,3]*input[2*n-1-O])/
									(coef[1,1]+coef[1,3]));
							} else {
							
							output[w-2] = (ushort) ( (coef[1,2]*input[n-2] + coef[3,2]*input[n-1-O]
							+ coef[1,4]*input[2*n-2-O] + coef[3,4]*input[2*n-1-O])/
								(coef[1,2]+coef[3,2]+coef[1,4]+coef[3,4]));
						
							output[w-1] = (ushort) ( (coef[0,2]*input[n-2-O] + coef[2,2]*input[n-1-O]
							+ coef[0,4]*input[2*n-2-O] + coef[2,4]*input[2*n-1-O])/
								(coef[0,2]+coef[2,2]+coef[0,4]+coef[2,4]));
						
							output[2*w-2] = (ushort) ( (coef[1,1]*input[n-2-O] + coef[3,1]*input[n-1-O]
							+ coef[1,3]*input[2*n-2-O] + coef[3,3]*input[2*n-1-O])/sumO1);
						
							output[2*w-1] = (ushort) ( (coef[0,1]*input[n-2-O] + coef[2,1]*input[n-1-O]
							+ coef[0,3]*input[2*n-2-O] + coef[2,3]*input[2*n-1-O])/
								(coef[0,1]+coef[2,1]+coef[0,3]+coef[2,3]));
							} 
	
						// First column, a = 0: horizontal taps 2 and 4 only. sumO5 serves even b
						// with vertical taps 0, 2, 4, and sumO6 serves odd b with taps 1, 3.
						a=0;
						/// first column
						/// 
						sumO5 = coef[2,0]+coef[4,0]+coef[2,2]+coef[4,2]+coef[2,4]+coef[4,4];
						sumO6 = coef[2,1]+coef[4,1]+coef[2,3]+coef[4,3];

						// Rows 0, 1, h-2 and h-1 are left to the corner and row passes.
						for (b = 2; b < h-2; ++b) {
							if (b == 2*(b/2)) 
								{
									output[b*w]=(ushort) ( (coef[2,0]*input[(b/2-1)*n] + coef[4,0]*input[(b/2-1)*n+1]
										+ coef[2,2]*input[b/2*n] + coef[4,2]*input[b/2*n+1]
										+ coef[2,4]*input[(b/2+1)*n] + coef[4,4]*input[(b/2+1)*n+1])
												/ sumO5);
								} else
								{
									output[b*w]=(ushort) ( (coef[2,1]*input[(b-1)/2*n] + coef[4,1]*input[(b-1)/2*n+1]
										+ coef[2,3]*input[(b+1)/2*n] + coef[4,3]*input[(b+1)/2*n+1])
												/ sumO6);
								}
						}

						// Column 1 lies between source columns 0 and 1, which both exist, so the
						// full sums sumO2 and sumO1 apply.
						a = 1;
						b = 2;
						/// second  column
						/// 
						for (; b < h-2; ++b) {
							if (b == 2*(b/2)) 
								{
									output[b*w+1]=(ushort) ( (coef[1,0]*input[(b/2-1)*n] + coef[3,0]*input[(b/2-1)*n+1]
										+ coef[1,2]*input[b/2*n] + coef[3,2]*input[b/2*n+1]
										+ coef[1,4]*input[(b/2+1)*n] + coef[3,4]*input[(b/2+1)*n+1])
												/ sumO2);
								} else
								{
									output[b*w+1]=(ushort) ( (coef[1,1]*input[(b-1)/2*n] + coef[3,1]*input[(b-1)/2*n+1] 
										+ coef[1,3]*input[(b+1)/2*n] + coef[3,3]*input[(b+1)/2*n+1])
												/ sumO1);
								}
						}
	
						b = 2;
						/// the rest
						/// 
						for (; b < h-2; ++b) 
						{
							// Every tap exists here. The largest indices reached, at a = w-3 or
							// w-4 and b = h-3 or h-4, are column inx-1 and row iny-1.
							for (a = 2; a < w-2; ++a) 
							{
								if (b == 2*(b/2)) 
								{
									if (a == 2*(a/2)) 
									{
										output[b*w+a]=(ushort) ( (coef[0,0]*input[(b/2-1)*n+a/2-1] + coef[2,0]*input[(b/2-1)*n+a/2]
											+ coef[4,0]*input[(b/2-1)*n+a/2+1] + coef[0,2]*input[b/2*n+a/2-1] + coef[2,2]*input[b/2*n+a/2]
											+ coef[4,2]*input[b/2*n+a/2+1] + coef[0,4]*input[(b/2+1)*n+a/2-1] + coef[2,4]*input[(b/2+1)*n+a/2]
											+ coef[4,4]*input[(b/2+1)*n+a/2+1])/ sumO4);
									} else 
									{
										output[b*w+a]=(ushort) ( (coef[1,0]*input[(b/2-1)*n+(a-1)/2] + coef[3,0]*input[(b/2-1)*n+(a+1)/2]
											+ coef[1,2]*input[b/2*n+(a-1)/2] + coef[3,2]*input[b/2*n+(a+1)/2]
											+ coef[1,4]*input[(b/2+1)*n+(a-1)/2] + coef[3,4]*input[(b/2+1)*n+(a+1)/2])/
											sumO2);
									}
								} else 
								{
									if (a == 2*(a/2)) 
									{
										output[b*w+a]=(ushort) ( (coef[0,1]*input[(b-1)/2*n+a/2-1] +
											coef[0,3]*input[(b+1)/2*n+a/2-1]
											+ coef[2,1]*input[(b-1)/2*n+a/2] + coef[2,3]*input[(b+1)/2*n+a/2]
											+ coef[4,1]*input[(b-1)/2*n+a/2+1] + coef[4,3]*input[(b+1)/2*n+a/2+1])/ sumO3);
	
									} else
									{
										output[b*w+a]=(ushort) ( (coef[1,1]*input[(b-1)/2*n+(a-1)/2] + coef[3,1]*input[(b-1)/2*n+(a+1)/2]
											+ coef[1,3]*input[(b+1)/2*n+(a-1)/2] +
											coef[3,3]*input[(b+1)/2*n+(a+1)/2])/ sumO1);

									}
								}
							}
						}

						///
						/// right column
						///
						if (w == 2*(w/2))  // if even
						{
							// Column w-2 is centered on the last source column, so there is no +1
							// neighbor and only horizontal taps 0 and 2 are used.
							a = w-2;
							sumO5 = coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]+coef[0,4]+coef[2,4];
							sumO6 = coef[0,1]+coef[2,1]+coef[0,3]+coef[2,3];
							for (b = 2; b < h-2; ++b) 
								{
									if (b == 2*(b/2)) 
									{
										output[b*w+a]=(ushort) ( (coef[0,0]*input[(b/2-1)*n+a/2-1] + coef[2,0]*input[(b/2-1)*n+a/2]
											+ coef[0,2]*input[b/2*n+a/2-1] + coef[2,2]*input[b/2*n+a/2]
											+ coef[0,4]*input[(b/2+1)*n+a/2-1] + coef[2,4]*input[(b/2+1)*n+a/2])/ sumO5);
	
									} else
									{
										output[b*w+a]=(ushort) ( (coef[0,1]*input[(b-1)/2*n+a/2-1] + coef[2,1]*input[(b-1)/2*n+a/2]
											+ coef[0,3]*input[(b+1)/2*n+a/2-1] + coef[2,3]*input[(b+1)/2*n+a/2])/ sumO6);

									}
								}

							// Column w-1 has (a-1)/2 = inx-1 and only horizontal tap 1.
							a = w-1;
							sumO5 = coef[1,0]+coef[1,2]+coef[1,4];
							sumO6 = coef[1,1]+coef[1,3];
							for (b = 2; b < h-2; ++b) 
							{
								if (b == 2*(b/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[1,0]*input[(b/2-1)*n+(a-1)/2] + coef[1,2]*input[b/2*n+(a-1)/2]
										+ coef[1,4]*input[(b/2+1)*n+(a-1)/2])/ sumO5);
								} else
								{
									output[b*w+a]=(ushort) ( (coef[1,1]*input[(b-1)/2*n+(a-1)/2] + coef[1,3]*input[(b+1)/2*n+(a-1)/2])/ sumO6);
								}
							}
						} else  //if odd
						{
							a = w-1;
							sumO5 = coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]+coef[0,4]+coef[2,4];
							sumO6 = coef[0,1]+coef[2,1]+coef[0,3]+coef[2,3];
							for (b = 2; b < h-2; ++b) 
							{
								if (b == 2*(b/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[0,0]*input[(b/2-1)*n+a/2-1] + coef[2,0]*input[(b/2-1)*n+a/2]
										+ coef[0,2]*input[b/2*n+a/2-1] + coef[2,2]*input[b/2*n+a/2]
										+ coef[0,4]*input[(b/2+1)*n+a/2-1] + coef[2,4]*input[(b/2+1)*n+a/2])/ sumO5);
	
								} else
								{
									output[b*w+a]=(ushort) ( (coef[0,1]*input[(b-1)/2*n+a/2-1] + coef[2,1]*input[(b-1)/2*n+a/2]
										+ coef[0,3]*input[(b+1)/2*n+a/2-1] + coef[2,3]*input[(b+1)/2*n+a/2])/ sumO6);
								}
							}

							a = w-2;
							for (b = 2; b < h-2; ++b)
							{
								if (b == 2*(b/2)) 
								{
									output[b*w+a]=(ushort) ((coef[1,0]*input[(b/2-1)*n+(a-1)/2] + coef[1,2]*input[b/2*n+(a-1)/2]
										+ coef[1,4]*input[(b/2+1)*n+(a-1)/2]+ coef[3,0]*input[(b/2-1)*n+(a+1)/2]
										+ coef[3,2]*input[b/2*n+(a+1)/2] + coef[3,4]*input[(b/2+1)*n+(a+1)/2])/ sumO2);
								} else
								{
									output[b*w+a]=(ushort) ( (coef[1,1]*input[(b-1)/2*n+(a-1)/2] + coef[1,3]*input[(b+1)/2*n+(a-1)/2]
										+ coef[3,1]*input[(b-1)/2*n+(a+1)/2] + coef[3,3]*input[(b+1)/2*n+(a+1)/2])/ sumO1);

								}
							}
						}
						///	
						/// bottom left corner
						/// 
						if (h == 2*(h/2))
						{
							// Row h-2 is centered on the last source row iny-1 and uses vertical
							// taps 0 and 2 on rows iny-2 and iny-1. Row h-1 uses only tap 1 on row
							// iny-1.
							output[(h-2)*w] = (ushort) ( (coef[2,0]*input[(iny-2)*n] + coef[4,0]*input[(iny-2)*n+1]
											+ coef[2,2]*input[(iny-1)*n] + coef[4,2]*input[(iny-1)*n+1])/
											(coef[2,0]+coef[4,0]+coef[2,2]+coef[4,2]));
							output[(h-2)*w+1] = (ushort) ( (coef[1,0]*input[(iny-2)*n] + coef[3,0]*input[(iny-2)*n+1]
											+ coef[1,2]*input[(iny-1)*n] + coef[3,2]*input[(iny-1)*n+1])/
											(coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]));
							output[(h-1)*w] = (ushort) ( (coef[2,1]*input[(iny-1)*n] + coef[4,1]*input[(iny-1)*n+1])/
											(coef[2,1]+coef[4,1]));
							output[(h-1)*w+1] = (ushort) ( (coef[1,1]*input[(iny-1)*n] + coef[3,1]*input[(iny-1)*n+1])/
											(coef[1,1]+coef[3,1]));
						} else
						{
							output[(h-1)*w] = (ushort) ( (coef[2,0]*input[(iny-2)*n] + coef[4,0]*input[(iny-2)*n+1]
											+ coef[2,2]*input[(iny-1)*n] + coef[4,2]*input[(iny-1)*n+1])/
											(coef[2,0]+coef[4,0]+coef[2,2]+coef[4,2]));
							output[(h-1)*w+1] = (ushort) ( (coef[1,0]*input[(iny-2)*n] + coef[3,0]*input[(iny-2)*n+1]
											+ coef[1,2]*input[(iny-1)*n] + coef[3,2]*input[(iny-1)*n+1])/
											(coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]));
							output[(h-2)*w] = (ushort) ( (coef[2,1]*input[(iny-2)*n] + coef[4,1]*input[(iny-2)*n+1]
											+ coef[2,3]*input[(iny-1)*n] + coef[4,3]*input[(iny-1)*n+1])/
											(coef[2,1]+coef[4,1]+coef[2,3]+coef[4,3]));
							output[(h-2)*w+1] = (ushort) ( (coef[1,1]*input[(iny-2)*n] + coef[3,1]*input[(iny-2)*n+1]
											+ coef[1,3]*input[(iny-1)*n] + coef[3,3]*input[(iny-1)*n+1])/
											sumO1);
							
						} 

						if (h == 2*(h/2))
						{
							// bot next too last
							b = h-2;
							// Row h-2, interior columns: vertical taps 0 and 2 on rows iny-2 and
							// iny-1. The odd-a branch names those rows directly.
							sumO5 = coef[0,0]+coef[2,0]+coef[4,0]+coef[0,2]+coef[2,2]+coef[4,2];
							sumO6 = coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2];
							for (a = 2; a < w-2; ++a) 
							{
								if (a == 2*(a/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[0,0]*input[(b/2-1)*n+a/2-1] + coef[2,0]*input[(b/2-1)*n+a/2]
											+ coef[4,0]*input[(b/2-1)*n+a/2+1] + coef[0,2]*input[b/2*n+a/2-1] + coef[2,2]*input[b/2*n+a/2]
											+ coef[4,2]*input[b/2*n+a/2+1])/ sumO5);
								} else
								{
									output[b*w+a]=(ushort) ( (coef[1,0]*input[(iny-2)*n+(a-1)/2] + coef[3,0]*input[(iny-2)*n+(a+1)/2]
											+ coef[1,2]*input[(iny-1)*n+(a-1)/2] + coef[3,2]*input[(iny-1)*n+(a+1)/2])/ sumO6);
								}
							}
							//last row
							b = h-1;
							// The last row reads only source row iny-1 with vertical tap 1. sumO5
							// serves even a and sumO6 serves odd a.
							sumO5 = coef[0,1]+coef[2,1]+coef[4,1];
							sumO6 = coef[1,1]+coef[3,1];
							for (a = 2; a < w-2; ++a) 
							{
								if (a == 2*(a/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[0,1]*input[(iny-1)*n+a/2-1] + coef[2,1]*input[(iny-1)*n+a/2]
											+ coef[4,1]*input[(iny-1)*n+a/2+1])/ sumO5);

								} else
								{
									output[b*w+a]=(ushort) ( (coef[1,1]*input[(iny-1)*n+(a-1)/2] + coef[3,1]*input[(iny-1)*n+(a+1)/2])/ sumO6);
								}
							}
						} else
						{
							// bot last
							b = h-1;
							sumO5 = coef[0,0]+coef[2,0]+coef[4,0]+coef[0,2]+coef[2,2]+coef[4,2];
							sumO6 = coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2];
							for (a = 2; a < w-2; ++a) 
							{
								if (a == 2*(a/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[0,0]*input[(b/2-1)*n+a/2-1] + coef[2,0]*input[(b/2-1)*n+a/2]
											+ coef[4,0]*input[(b/2-1)*n+a/2+1] + coef[0,2]*input[b/2*n+a/2-1] + coef[2,2]*input[b/2*n+a/2]
											+ coef[4,2]*input[b/2*n+a/2+1])/ sumO5);
								} else
								{
									output[b*w+a]=(ushort)( (coef[1,0]*input[(iny-2)*n+(a-1)/2] + coef[3,0]*input[(iny-2)*n+(a+1)/2]
											+ coef[1,2]*input[(iny-1)*n+(a-1)/2] + coef[3,2]*input[(iny-1)*n+(a+1)/2])/ sumO6);
								}
							}
							// bot next too last
							b = h-2;
							sumO5 = coef[0,1]+coef[2,1]+coef[4,1]+coef[0,3]+coef[2,3]+coef[4,3];
							for (a = 2; a < w-2; ++a) 
							{
								if (a == 2*(a/2)) 
								{
									output[b*w+a]=(ushort) ( (coef[0,1]*input[(iny-2)*n+a/2-1] + coef[2,1]*input[(iny-2)*n+a/2]
											+ coef[4,1]*input[(iny-2)*n+a/2+1] + coef[0,3]*input[(iny-1)*n+a/2-1] + coef[2,3]*input[(iny-1)*n+a/2]
											+ coef[4,3]*input[(iny-1)*n+a/2+1])/ sumO5);

								} else
								{
									output[b*w+a]=(ushort) ( (coef[1,1]*input[(iny-2)*n+(a-1)/2] + coef[3,1]*input[(iny-2)*n+(a+1)/2]
											+ coef[1,3]*input[(iny-1)*n+(a-1)/2] + coef[3,3]*input[(iny-1)*n+(a+1)/2])/ sumO1);
								}
							}
						}
						/// bottom right corner
						/// 
						if (h == 2*(h/2))
						{
							if (w == 2*(w/2))	//if even
							{
								// Bottom-right 2x2. (iny-1)*n-2-O equals (iny-2)*n + inx-2, so
								// these four outputs read only the last two rows and columns of
								// the source.
								output[(h-1)*w-2] = (ushort) ( (coef[0,0]*input[(iny-1)*n-2-O] + coef[2,0]*input[(iny-1)*n-1-O]
								+ coef[0,2]*input[iny*n-2-O] + coef[2,2]*input[iny*n-1-O])/
									(coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]));
								output[(h-1)*w-1] = (ushort) ( (coef[1,0]*input[(iny-1)*n-1-O]
								+ coef[1,2]*input[iny*n-1-O])/
									(coef[1,0]+coef[1,2]));
								output[h*w-2] = (ushort)( (coef[0,1]*input[iny*n-2-O] + coef[2,1]*input[iny*n-1-O])/
									(coef[0,1]+coef[2,1]));
							
								// The very last output pixel has a single tap, so it is the last
								// source pixel weighted by coef[1,1] and divided by the same
								// value.
								output[h*w-1] = (ushort)( (coef[1,1]*input[iny*n-1-O])/
									(coef[1,1]));

							} else
							{
								output[(h-1)*w-2] = (ushort)( (coef[1,0]*input[(iny-1)*n-2-O] + coef[3,0]*input[(iny-1)*n-1-O]
								+ coef[1,2]*input[iny*n-2-O] + coef[3,2]*input[iny*n-1-O])/
									(coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]));
								output[(h-1)*w-1] = (ushort) ( (coef[0,0]*input[(iny-1)*n-2-O] + coef[2,0]*input[(iny-1)*n-1-O]
								+ coef[0,2]*input[iny*n-2-O] + coef[2,2]*input[iny*n-1-O])/
									(coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]));
								output[h*w-2] = (ushort) ( (coef[1,1]*input[iny*n-2-O] + coef[3,1]*input[iny*n-1-O])/
									(coef[1,1]+coef[3,1]));
							
								output[h*w-1] = (ushort) ( (coef[0,1]*input[iny*n-2-O] + coef[2,1]*input[iny*n-1-O])/
									(coef[0,1]+coef[2,1]));
							}
						} else
						{
							if (w == 2*(w/2)) 
							{
								output[(h-1)*w-2] = (ushort) ( (coef[0,1]*input[(iny-1)*n-2-O] + coef[2,1]*input[(iny-1)*n-1-O]
								+ coef[0,3]*input[iny*n-2-O] + coef[2,3]*input[iny*n-1-O])/
									(coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]));
								output[(h-1)*w-1] = (ushort) ( (coef[1,1]*input[(iny-1)*n-1-O] + coef[1,3]*input[iny*n-1-O])/
									(coef[1,1]+coef[1,3]));
								output[h*w-2] = (ushort)( (coef[0,0]*input[(iny-1)*n-2-O] + coef[2,0]*input[(iny-1)*n-1-O]
								+ coef[0,2]*input[iny*n-2-O] + coef[2,2]*input[iny*n-1-O])/
									(coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]));
								output[h*w-1] = (ushort) ( (coef[1,0]*input[(iny-1)*n-1-O] + coef[1,2]*input[iny*n-1-O])/
									(coef[1,0]+coef[1,2]));
							} else
							{
								output[(h-1)*w-2] = (ushort) ( (coef[1,1]*input[(iny-1)*n-2-O] + coef[3,1]*input[(iny-1)*n-1-O]
								+ coef[1,3]*input[iny*n-2-O] + coef[3,3]*input[iny*n-1-O])/
									sumO1);
							
								output[(h-1)*w-1] = (ushort) ( (coef[0,1]*input[(iny-1)*n-2-O] + coef[2,1]*input[(iny-1)*n-1-O]
								+ coef[0,3]*input[iny*n-2-O] + coef[2,3]*input[iny*n-1-O])/
									(coef[0,1]+coef[2,1]+coef[0,3]+coef[2,3]));
								output[h*w-2] = (ushort) ( (coef[1,0]*input[(iny-1)*n-2-O] + coef[3,0]*input[(iny-1)*n-1-O]
								+ coef[1,2]*input[iny*n-2-O] + coef[3,2]*input[iny*n-1-O])/
									(coef[1,0]+coef[3,0]+coef[1,2]+coef[3,2]));
							
								output[h*w-1] = (ushort) ( (coef[0,0]*input[(iny-1)*n-2-O] + coef[2,0]*input[(iny-1)*n-1-O]
								+ coef[0,2]*input[iny*n-2-O] + coef[2,2]*input[iny*n-1-O])/
									(coef[0,0]+coef[2,0]+coef[0,2]+coef[2,2]));
							} 
						}

						/// update image file with all changes done
							///
							///
						image.Reshape((UInt16)w,(UInt16)h,(UInt16)result_store_dwords, result, result.Length);

					}	//result[]

			}	//input[]


        } // end of ersample main

	}	
}
