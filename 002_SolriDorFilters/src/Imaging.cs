using System;

using Microsoft.Win32;

using SolriDor.Common;

namespace SolriDor.Filters
{
	//Encapsulate Unsafe code!
		
	[Obsolete]
	public class Imaging
	{
		
		/// <summary>
		/// Saturate pixels with values > 2^numBitsPerPixel-1
		/// </summary>
		/// <param name="numberBitsPerPixel"></param>
		/// <param name="headerLen"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		/// <param name="numImgDWords"></param>
		/// <returns></returns>
		unsafe static public short PixelSaturation(byte[] imageData, uint numberBitsPerPixel, uint headerLen, uint height, uint width, uint numImgDWords)
		{
			if (imageData == null)
			{
				throw new ArgumentOutOfRangeException("imageData", "Cannot be null");
			}
			if (numberBitsPerPixel > 16)
			{
				throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Larger than 16");
			}
			if (height == 0 )
			{
				throw new ArgumentOutOfRangeException("height", height, "Not valid");
			}
			if (width == 0 )
			{
				throw new ArgumentOutOfRangeException("width", width, "Not valid");
			}
			if (numImgDWords == 0)
			{
				throw new ArgumentOutOfRangeException("numImgDWords", numImgDWords, "Not valid");
			}

			// Pixels are handled in pairs inside 32-bit words, low half first. headerLen counts
			// bytes, and every word in a row is processed, padding included.
			fixed (byte* pptbl = imageData)
			{
				uint* pptblUi4   = (uint*)(pptbl+headerLen);
				for (uint i = 0; i < height; i++)
				{
					for (uint j=i*numImgDWords; j<i*numImgDWords+numImgDWords; j++)
					{
						uint tmppixel = *(pptblUi4+j);
						UInt16 first2bytes =  (UInt16)(tmppixel & 0x0000ffff);
						UInt16 last2bytes  = (UInt16)((tmppixel & 0xffff0000) >> 16);
						
						// Overflow means a bit above the sample width is set. With 12 bits, 0x1234
						// becomes 0x0FFF and 0xFFF0 becomes 0. At 16 bits the shift always yields
						// 0, so nothing changes.
						if (first2bytes >> (int)numberBitsPerPixel != 0) // overflowed?
						{
							if ( (first2bytes & 0x8000) != 0)  // if negative, set to zero (black)
							{
								first2bytes = 0;
							}
							else
							{
								first2bytes = (UInt16)((1<<(int)numberBitsPerPixel)-1);
							}
						}

						if (last2bytes  >> (int)numberBitsPerPixel != 0) // overflowed?
						{
							if ( (last2bytes & 0x8000) != 0)  // if negative, set to zero (black)
							{
								last2bytes = 0;
							}
							else
							{
								last2bytes = (UInt16)((1<<(int)numberBitsPerPixel)-1);
							}
						}
				
						tmppixel = (((uint)last2bytes)<<16) | first2bytes;
						*(pptblUi4+j) = tmppixel;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Linear stretch from the histogram: the darkest and the brightest saturatedPixels/1024 of
		/// the width x height pixels clip, the values between span 0..65535 (inverted when invert is
		/// set, bright inputs coming out dark as in FixedStretchTo16). Rows are numImgDWords dwords
		/// apart from headerLen bytes on.
		/// </summary>
		unsafe static public short HistogramStretch(byte[] imageData, uint numberBitsPerPixel, uint headerLen, uint height, uint width, uint numImgDWords, int saturatedPixels, bool invert)
		{
			if (imageData == null)
			{
				throw new ArgumentOutOfRangeException("imageData", "Cannot be null");
			}
			if (numberBitsPerPixel > 16 || height == 0 || width == 0 || numImgDWords * 2 < width)
			{
				throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Not valid");
			}
			uint maxValue = (1u << (int)numberBitsPerPixel) - 1;
			uint[] histogram = new uint[maxValue + 1];
			fixed (byte* pptbl = imageData)
			{
				UInt16* pixels = (UInt16*)(pptbl + headerLen);
				for (uint i = 0; i < height; i++)
					for (uint j = 0; j < width; j++)
						histogram[Math.Min(pixels[i * numImgDWords * 2 + j], maxValue)]++;
				long clip = (long)height * width * Math.Max(saturatedPixels, 0) / 1024;
				uint low = 0, high = maxValue;
				for (long count = histogram[0]; low < maxValue && count <= clip; count += histogram[++low]) { }
				for (long count = histogram[maxValue]; high > low && count <= clip; count += histogram[--high]) { }
				double scale = 65535.0 / Math.Max(high - low, 1);
				for (uint i = 0; i < height; i++)
					for (uint j = 0; j < width; j++)
					{
						UInt16* p = pixels + i * numImgDWords * 2 + j;
						double value = Math.Min(Math.Max((Math.Min(*p, maxValue) - (double)low) * scale, 0), 65535);
						*p = (UInt16)(invert ? 65535 - value : value);
					}
			}
			return 0;
		}

		/// <summary>
		/// Linear fixed streatch
		/// </summary>
		/// <param name="numberBitsPerPixel"></param>
		/// <param name="headerLen"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		/// <param name="numImgDWords"></param>
		/// <returns></returns>
		unsafe static public short FixedStretchTo16(byte[] imageData, uint numberBitsPerPixel, uint headerLen, uint height, uint width, uint numImgDWords)
		{
			if (imageData == null)
			{
				throw new ArgumentOutOfRangeException("imageData", "Cannot be null");
			}
			if (numberBitsPerPixel > 16)
			{
				throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Larger than 16");
			}
			if (height == 0 )
			{
				throw new ArgumentOutOfRangeException("height", height, "Not valid");
			}
			if (width == 0 )
			{
				throw new ArgumentOutOfRangeException("width", width, "Not valid");
			}
			if (numImgDWords == 0)
			{
				throw new ArgumentOutOfRangeException("numImgDWords", numImgDWords, "Not valid");
			}

			// Stretch coefficient as factor / divisor
			int offsetStretchFactor = 15;
			int offsetStretchDivisor = 1;

			// Stretch the range provided
			int offsetMin = -50;	// account for negative noise
			int offsetMax = 4200;	// account for bright spots

			// Error diffusion width follows the stretch coefficient
			int errorDiffusionShift = (int)(Math.Log((double)(offsetStretchFactor / offsetStretchDivisor - 1), 2.0) + 1.0);
			int errorDiffusionStep = 1 << errorDiffusionShift;
			int errorDiffusionFactor = 2 * errorDiffusionStep - 1;

			//
			// Fixed-point coefiicient calcs
			// 
			int stretchMinOffset    = (65536 - errorDiffusionFactor) * offsetStretchDivisor / offsetStretchFactor;
			int offsetRange         = offsetMax - offsetMin + 1;
			int stretchMaxOffset    = offsetMax + (stretchMinOffset - offsetRange) - (stretchMinOffset - offsetRange)/2;
			int downSaturateOffset  = offsetMin - (stretchMinOffset - offsetRange)/2;
			int stretchOffset       = 131070 - downSaturateOffset * offsetStretchFactor / offsetStretchDivisor + errorDiffusionStep;

			// Diffusion counter
			uint errDiffuseReg16 = 0x0001;

			fixed (byte* pptbl = imageData)
			{
				uint* pptblUi4   = (uint*)(pptbl+headerLen);
				for (uint i = 0; i < height; i++)
				{
					for (uint j=i*numImgDWords; j<i*numImgDWords+numImgDWords; j++)
					{
						uint tmppixel = *(pptblUi4+j);
						// Halves are read as signed Int16, so raw values above 0x7FFF count as
						// negative and clamp to -108.
						Int32 first2bytes =  (Int16)(tmppixel & 0x0000ffff);
						Int32 last2bytes  = (Int16)((tmppixel & 0xffff0000) >> 16);

						//
						// first pixel clamping and LUT result
						if (first2bytes > stretchMaxOffset)
							first2bytes = stretchMaxOffset;
						else if (first2bytes < downSaturateOffset)
							first2bytes = downSaturateOffset;

						first2bytes *= offsetStretchFactor;
						first2bytes /= offsetStretchDivisor;

						// Two-level error diffusion
						errDiffuseReg16 = (errDiffuseReg16 << 1) | (((errDiffuseReg16 & 0x40000000) >> 30) ^ ((errDiffuseReg16 & 0x08000000) >> 27));

						// linear stretch
						first2bytes += (int)(stretchOffset + (errDiffuseReg16 & errorDiffusionFactor));

						//
						// second pixel clamping and LUT result
						errDiffuseReg16 = (errDiffuseReg16 << 1) | (((errDiffuseReg16 & 0x40000000) >> 30) ^ ((errDiffuseReg16 & 0x08000000) >> 27));

						if (last2bytes > stretchMaxOffset)
							last2bytes = stretchMaxOffset;
						else if (last2bytes < downSaturateOffset)
							last2bytes = downSaturateOffset;

						last2bytes *= offsetStretchFactor;
						last2bytes /= offsetStretchDivisor;

						// linear stretch
						last2bytes += (int)(stretchOffset + (errDiffuseReg16 & errorDiffusionFactor));
						
						// The inversion makes bright inputs dark. Input -108 ends as 65521 minus
						// the dither and input 4258 as 31 minus the dither, so outputs stay within
						// 0 to 65521.
						first2bytes = ~first2bytes;
						last2bytes = ~last2bytes;

						// Only the low 16 bits of each result are kept, so the high pixel needs no
						// masking before the shift.
						tmppixel = (((uint)last2bytes)<<16) | ((UInt16)first2bytes);
						*(pptblUi4+j) = tmppixel;

					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Reshape from numberBitsPerPixel to 16 bits pixel
		/// </summary>
		/// <param name="img">Disabled</param>
		/// <param name="srcBitsPerPixel"></param>
		/// <param name="headerLen"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		/// <param name="numImgDWords"></param>
		/// <param name="invert"></param>
		/// <param name="targetBitsPerPixel"></param>
		/// <returns></returns>
		unsafe static public short PixelReshape_12to16(byte[] img, uint srcBitsPerPixel, uint headerLen, uint height, uint width, uint numImgDWords, bool invert, uint targetBitsPerPixel)
		{
			if (img == null)
			{
				throw new ArgumentOutOfRangeException("image", "Cannot be null");
			}
			if (srcBitsPerPixel > 16)
			{
				throw new ArgumentOutOfRangeException("Source BitsPerPixel", srcBitsPerPixel, "Larger than 16");
			}
			if (targetBitsPerPixel > 16)
			{
				throw new ArgumentOutOfRangeException("Target BitsPerPixel", targetBitsPerPixel, "Larger than 16");
			}
			if (height == 0 )
			{
				throw new ArgumentOutOfRangeException("height", height, "Not valid");
			}
			if (width == 0 )
			{
				throw new ArgumentOutOfRangeException("width", width, "Not valid");
			}
			if (numImgDWords == 0)
			{
				throw new ArgumentOutOfRangeException("numImgDWords", numImgDWords, "Not valid");
			}
			
			// Inversion is applied to the whole word before shifting.
			uint invertMask = (uint)(invert ? -1 : 0);

			// Shifting is dependent on sign
			int shift = targetBitsPerPixel > srcBitsPerPixel ? (int)(targetBitsPerPixel - srcBitsPerPixel) : -(int)(srcBitsPerPixel - targetBitsPerPixel);
			// For 12 to 16 bits: shift 4, mask 0xFFF0FFFF, maskShift 0xFFF0FFF0.
			uint invShift = shift >= 0 ? ~0u << shift : ~0u;
			uint mask = shift >= 0 ? ~(~invShift << (int)targetBitsPerPixel) : ((1u << (int)targetBitsPerPixel) - 1) * 0x00010001u;
			uint maskShift = mask & invShift;

			// Error diffusion
			uint errDiffuseReg    = 0x00000001;

			fixed (byte* imgtemp = img)
			{
				uint* pPixels = (uint*)(imgtemp + headerLen);
				for (uint i = 0; i < height; i++)
				{
					for (uint j=i*numImgDWords; j<i*numImgDWords+numImgDWords; j++)
					{
						uint pixel = *(pPixels+j);

						// 16-bit error diffuse to 8-bit drones
						errDiffuseReg = 
							((errDiffuseReg << 1) & 0xFFFFFFFF) | 
							(((errDiffuseReg & 0x40000000) >> 30) ^ 
							((errDiffuseReg & 0x08000000) >> 27));

						pixel ^= invertMask;

						pixel = shift >= 0 ? pixel << shift : pixel >> -shift;

						// When widening, the cleared bits take dither from the shift register. This also replaces
						// the bits the low pixel pushed into the high half. 0x0123 becomes 0x123n,
						// and inverted it becomes 0xEDCn.
						pixel = (pixel & maskShift) | (shift >= 0 ? errDiffuseReg & ~maskShift : 0u);
						*(pPixels+j) = pixel;
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Generate test image with horizontal marker.  example: if markerWidth = 10 and alignment is 4
		/// then:
		///		  bitpx		pixel value {  10x  10-x 10x  10-x 10x 10-x ... 4x 4-x 4x 4-x mk mk mk mk len(mk)
		///		v	0xFFF   min[alignment +1, (strideWidth+1)/3]
		///		i
		///		e	0xFF    n/a
		///		w
		///		  0xF     max[ (strideWidth+1)/3, markerWidth+1 ]
		///		The following should hold true for all test images:
		///			MIN < dummyPixels < MAX
		///			(markerWidth % dummyPixels  == 0)
		///			((pixelsPerLine - markerWidth)% dummyPixels  == 0)
		///			(strideWidth < markerWidth)
		///			stride - TestImageSizeBytes() <= 3
		///			(header <= bitsPerPixel)
		/// </summary>
		/// <param name="imageData"></param>
		/// <param name="bitsPerPx"></param>
		/// <param name="headerLen"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		/// <param name="markerWidth"></param>
		/// <param name="alignment"></param>
		/// <returns></returns>
		static public bool GenerateTestImage(Byte[] imageData, UInt32 bitsPerPx, UInt32 headerLen, UInt32 height, UInt32 width, UInt32 markerWidth, UInt32 alignment)
		{
			// alignment is unsigned, so this rejects only 0, which would divide by zero below.
			if (alignment <= 0)
				throw new ArgumentException("Must be greater than zero", "alignment");

			// Pixels take whole bytes and rows are padded to a multiple of alignment. For example,
			// 12 bits gives 2 bytes, and width 5 at alignment 4 gives 10 bytes padded to 12.
			UInt32 bytesPerPixel    = (bitsPerPx + 7) / 8;
			UInt32 strideWidth      = width * bytesPerPixel;
			UInt32 strideMod        = (strideWidth + alignment - 1) / alignment * alignment;
			UInt16 sensormax        = (UInt16)((1 << (int)bitsPerPx )- 1);

			if (height * strideMod + headerLen > imageData.Length)
			{
				throw new ArgumentException(
					string.Format("Length does not match image size - height: {0}, alignedWidth: {1}, headerLen: {2}, imageData.Length: {3}", height, strideMod, headerLen, imageData.Length)
					, "GenerateTestImage" );
			}			
		
			UInt16  dummyPixel = 0;
			UInt16  pixelBytes = 0;
			int j = 0;

			try
			{
				// First, div+mod markerWidth against available computed pixels
				if (sensormax > (width - markerWidth))
				{
					// Using block scheme!
					UInt16 dummyoffset = (UInt16)(sensormax / (width - markerWidth));

					for (UInt32 y = 0, x = headerLen; y < height; y++)
					{
						dummyPixel  = sensormax;
						for (UInt32 k = 0; k < markerWidth; k++)
						{
							for (j = 0, pixelBytes = dummyPixel; j < bytesPerPixel; j++) { imageData[x++] = (Byte)(pixelBytes); pixelBytes >>= 8; }
						}

						dummyPixel = (UInt16) (sensormax - (width - markerWidth) *dummyoffset);
						for (UInt32 k = markerWidth; k < width; k++)
						{
							for (j = 0, pixelBytes = dummyPixel; j < bytesPerPixel; j++) { imageData[x++] = (Byte)(pixelBytes); pixelBytes >>= 8; }
							dummyPixel += dummyoffset;
						}
						for (j = 0; j < (strideMod - strideWidth); j++) { imageData[x++] = (Byte)(0); }
					}
				}
				else
				{
					// Using only one sensor code - sensormax
					UInt16  roundup         = (UInt16)((width - markerWidth + sensormax - 1) / sensormax);
					UInt32  perstep         = (width - markerWidth) / sensormax;
					UInt32  lasttimes       = width - markerWidth - (width - markerWidth - 1) / perstep * perstep;

					for (UInt32 y = 0, x = headerLen; y < height; y++)
					{
						dummyPixel  = sensormax;
						for (UInt32 k = 0; k < markerWidth; k++)
						{
							for (j = 0, pixelBytes = dummyPixel; j < bytesPerPixel; j++) { imageData[x++] = (Byte)(pixelBytes); pixelBytes >>= 8; }
						}

						dummyPixel = (UInt16) (sensormax - (width - markerWidth) / roundup);
						for (UInt32 k = markerWidth; k + perstep <= width - 1; k += perstep)
						{
							for (UInt32 i = 0; i < perstep; i++)
							{
								for (j = 0, pixelBytes = dummyPixel; j < bytesPerPixel; j++) { imageData[x++] = (Byte)(pixelBytes); pixelBytes >>= 8; }
							}
							dummyPixel++;
						}

						for (UInt32 i = 0; i < lasttimes; i++)
						{
							for (j = 0, pixelBytes = dummyPixel; j < bytesPerPixel; j++) { imageData[x++] = (Byte)(pixelBytes); pixelBytes >>= 8; }
						}
						for (j = 0; j < (strideMod-strideWidth); j ++) { imageData[x++] = (Byte)(0); }
					}
				}
			}
			catch (Exception e)
			{
				// An exception that has an inner exception is logged and swallowed, and true is
				// still returned. Any other exception is logged and rethrown as a generic
				// Exception.
				if (e.InnerException != null)
				{
					MelraviaTrace.TraceError("GenerateTestImage Exception: " + e.Message.ToString() + " | InnerException - " + e.InnerException.Message.ToString() );
				}
				else
				{
					MelraviaTrace.TraceError("GenerateTestImage Exception: " + e.Message.ToString());
					throw new Exception("Generate Test Image Failed");
				}
			}
			return true;
		}			

	}
}
