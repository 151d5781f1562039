/*
 * PFImage keeps one image as a byte array: HeaderLength leading bytes, then Size.H rows that are
 * each NumLineDWords 32-bit words long, with a mode that gives 1 or 2 bytes per sample. Static
 * unsafe helpers move row pointers in 32-bit-word steps. The private __Bmp helpers use them to
 * copy 16-bit samples row by row into a destination buffer with its own stride, shifting each
 * sample by a signed gain and widening it to 1, 2, 3, 4, 6 or 8 bytes per pixel. _size,
 * _numLineDWords, _headerLength and _pixels must agree with each other; IsValid checks this, and
 * Reshape and ResizeImage call it. ResizeImage strips the header, shrinks the image by an integer
 * factor, or leaves the image unchanged when that factor exceeds 180; whenever it changes the
 * image it replaces pixels, header length and size together.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Runtime.Serialization.Formatters.Soap;

using System.Drawing;

using Microsoft.Win32;
using SolriDor.Common;

namespace SolriDor.Filters {
	[Serializable]
	public partial class PFImage : MarshalByRefObject {
		#region Members's section
		/// <summary>
		/// Casting to Int32* makes the addition step 4 bytes per unit, so dwordWidth 160 moves 640
		/// bytes, which is 320 UInt16 samples. The new pointer is written back through ref and also
		/// returned, so callers can use either.
		/// </summary>
		protected unsafe static UInt16* __NextLine16(ref UInt16* pCurr, UInt16 dwordWidth) {
			return pCurr = (UInt16*) ((Int32*)pCurr + dwordWidth);
		}
		/// <summary>
		/// Same 4-byte step as the UInt16 overload, so a caller holding a 32-bit stride needs no
		/// cast.
		/// </summary>
		protected unsafe static UInt16* __NextLine16(ref UInt16* pCurr, UInt32 dwordWidth) {
			return pCurr = (UInt16*) ((UInt32*)pCurr + dwordWidth);
		}
		/// <summary>
		/// Moves one row back. Nothing checks bounds, so the caller must not step before the buffer
		/// start.
		/// </summary>
		protected unsafe static UInt16* __PrevLine16(ref UInt16* pCurr, UInt16 dwordWidth) {
			return pCurr = (UInt16*) ((Int32*)pCurr - dwordWidth);
		}
		protected unsafe static UInt16* __PrevLine16(ref UInt16* pCurr, UInt32 dwordWidth) {
			return pCurr = (UInt16*) ((UInt32*)pCurr - dwordWidth);
		}
		/// <summary>
		/// Row step for 8-bit rows. The stride is still counted in 32-bit words, not in bytes or
		/// samples.
		/// </summary>
		protected unsafe static Byte* __NextLine8(ref Byte* pCurr, UInt16 dwordWidth) {
			return pCurr = (Byte*) ((Int32*)pCurr + dwordWidth);
		}
		protected unsafe static Byte* __NextLine8(ref Byte* pCurr, UInt32 dwordWidth) {
			return pCurr = (Byte*) ((UInt32*)pCurr + dwordWidth);
		}
		/// <summary>
		/// Moves n rows at once. n * dwordWidth is computed as Int32 and then scaled by 4 bytes, so
		/// n = 3 with dwordWidth 10 moves 120 bytes. A negative n moves backward.
		/// </summary>
		protected unsafe static UInt16* __MoveLine16(ref UInt16* pCurr, UInt16 dwordWidth, Int32 n) {
			return pCurr = (UInt16*) ((Int32*)pCurr + n * dwordWidth);
		}
		/// <summary>
		/// Signed-sample overload with the same arithmetic.
		/// </summary>
		protected unsafe static Int16* __MoveLine16(ref Int16* pCurr, UInt16 dwordWidth, Int32 n) {
			return pCurr = (Int16*) ((Int32*)pCurr + n * dwordWidth);
		}
		/// <summary>
		/// Mirror of MoveLine16: subtracts n rows, e.g. n = 2 with dwordWidth 10 moves back 80
		/// bytes.
		/// </summary>
		protected unsafe static UInt16* __MoveBackLine16(ref UInt16* pCurr, UInt16 dwordWidth, Int32 n) {
			return pCurr = (UInt16*) ((Int32*)pCurr - n * dwordWidth);
		}
		protected unsafe static Int16* __MoveBackLine16(ref Int16* pCurr, UInt16 dwordWidth, Int32 n) {
			return pCurr = (Int16*) ((Int32*)pCurr - n * dwordWidth);
		}
		// The names the gain and dark-current methods call the line helpers by.
		protected unsafe static UInt16* NextLine16(ref UInt16* pCurr, UInt16 dwordWidth) => __NextLine16(ref pCurr, dwordWidth);
		protected unsafe static UInt16* NextLine16(ref UInt16* pCurr, UInt32 dwordWidth) => __NextLine16(ref pCurr, dwordWidth);
		protected unsafe static UInt16* PrevLine16(ref UInt16* pCurr, UInt16 dwordWidth) => __PrevLine16(ref pCurr, dwordWidth);
		protected unsafe static UInt16* PrevLine16(ref UInt16* pCurr, UInt32 dwordWidth) => __PrevLine16(ref pCurr, dwordWidth);
		protected unsafe static UInt16* MoveLine16(ref UInt16* pCurr, UInt16 dwordWidth, Int32 n) => __MoveLine16(ref pCurr, dwordWidth, n);
		protected unsafe static Int16* MoveLine16(ref Int16* pCurr, UInt16 dwordWidth, Int32 n) => __MoveLine16(ref pCurr, dwordWidth, n);
		protected unsafe static UInt16* MoveBackLine16(ref UInt16* pCurr, UInt16 dwordWidth, Int32 n) => __MoveBackLine16(ref pCurr, dwordWidth, n);
		protected unsafe static Int16* MoveBackLine16(ref Int16* pCurr, UInt16 dwordWidth, Int32 n) => __MoveBackLine16(ref pCurr, dwordWidth, n);
		/// <summary>
		/// Copies width 16-bit samples per source row into 2-byte destination pixels. Source rows
		/// are width32 words apart and destination rows dstStride bytes apart, so each buffer can
		/// carry its own padding.
		/// </summary>
		private unsafe static void __BmpHelperGray16(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			const UInt32	maxVal16	= (UInt32)UInt16.MaxValue;
			const Byte	numBytes	= 2;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			// pSrcRowLo marks the start of the current source row and pSrcRowHi one past its last
			// visible sample, so padding between width and the stride is never read.
			UInt16*	pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi += width;
			// pSrcData is reused as the end-of-image sentinel, height * width32 words past the
			// start. With height 0 the outer loop never runs; with width 0 each inner loop is
			// empty.
			pSrcData = (UInt16*)((Int32*)pSrcData + height * width32);
			// C# masks a shift count to its low 5 bits, so a negative gain cannot be used as a
			// shift. Each sign therefore gets its own loop.
			if (gain >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					// The sample is promoted to int before the shift and the mask keeps only the
					// low 16 bits. With gain 4, 0x0FFF becomes 0xFFF0, and the top bits of 0x1FFF
					// are dropped, giving 0xFFF0 too.
					while (pDstRow < pSrcRowHi) {
						*(UInt16*)pDestPel = (UInt16)((*(UInt16*)pDstRow << gain) & maxVal16);
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					// Both row bounds move by the source stride. The destination moves by
					// dstStride bytes on its own.
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			// Turns gain into a right-shift count, e.g. -4 becomes 4.
			gain = (SByte)(-gain);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*(UInt16*)pDestPel = (UInt16)((*(UInt16*)pDstRow >> gain) & maxVal16);
					pDstRow			= (UInt16*)((Byte*)pDstRow + numBytes);
					pDestPel		+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Turns each 16-bit sample into one packed 16-bit pixel with three fields: size2 bits at
		/// the bottom, size1 bits above them, then size2 bits on top. All three fields come from
		/// the same sample, so every output pixel is gray.
		/// </summary>
		private unsafe static void __BmpLitleEndianHelperRGB16(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain, SByte size1, SByte size2) {
			// Shift counts from gain and field width: gain 8 with size1 6 and size2 5 gives shift1
			// = 8 - 10 = -2 and shift2 = 8 - 11 = -3.
			Int32	shift1		= gain - (16 - size1);
			Int32	shift2		= gain - (16 - size2);
			// Field masks: size1 6 gives 0x3F and size2 5 gives 0x1F.
			UInt32	mask1		= ((UInt32)1 << size1) - 1;
			UInt32	mask2		= ((UInt32)1 << size2) - 1;
			// Field positions: with size2 5 and size1 6, the middle field starts at bit 5 and the
			// top field at bit 11.
			Int32	shiftR2		= size2;
			Int32	shiftR1		= size2 + size1;
			const	Byte numBytes = 2;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo;
			UInt32	p1, p2;
			pSrcRowLo = pSrcRowHi = pSrcData;
			pSrcRowHi += width;
			pSrcData = (UInt16*)((Int32*)pSrcData + height * width32);
			// The four branches cover each sign combination of shift1 and shift2. A shift of
			// exactly 0 matches more than one test, and the first match wins with the same result
			// either way.
			if (shift1 >= 0 && shift2 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) << shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) << shift2) & mask2;
						*(UInt16*)pDestPel = (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			if (shift1 <= 0 && shift2 >= 0) {
				// The negated value goes back into the Int32 so the loop can shift right by it.
				shift1 = (SByte)(-shift1);
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) >> shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) << shift2) & mask2;
						*(UInt16*)pDestPel = (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			if (shift1 >= 0 && shift2 <= 0) {
				shift2 = (SByte)(-shift2);
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) << shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) >> shift2) & mask2;
						*(UInt16*)pDestPel = (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			// Only reached when both shifts are negative.
			shift1 = (SByte)(-shift1);
			shift2 = (SByte)(-shift2);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					// Trace with gain 8 and sizes 6/5 on sample 0x00FF: p1 = 0xFF >> 2 = 63 and p2
					// = 0xFF >> 3 = 31, which packs to 31 | 63 << 5 | 31 << 11 = 0xFFFF.
					p1	= ((UInt32)(*pDstRow) >> shift1) & mask1;
					p2	= ((UInt32)(*pDstRow) >> shift2) & mask2;
					*(UInt16*)pDestPel = (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
					pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// This uses the same field packing as the little-endian variant, with the two bytes of the
		/// packed value p3 swapped before it is stored.
		/// </summary>
		private unsafe static void __BmpBigEndianHelperRGB16(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain, SByte size1, SByte size2) {
			// Shift counts and masks are derived exactly as in the little-endian variant.
			Int32	shift1	= gain - (16 - size1);
			Int32	shift2	= gain - (16 - size2);
			UInt32	mask1	= ((UInt32)1 << size1) - 1;
			UInt32	mask2	= ((UInt32)1 << size2) - 1;
			Int32	shiftR2	= size2;
			Int32	shiftR1	= size2 + size1;
			Byte	numBytes= 2;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo;
			UInt32	p1, p2, p3;
			pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0 && shift2 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) << shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) << shift2) & mask2;
						// p3 is cut to 16 bits before the swap, so any field bits above bit 15 are
						// gone and only the two low bytes are exchanged.
						p3	= (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						*(UInt16*)pDestPel = (UInt16)(((p3 & 0xFF00) >> 8) | ((p3 & 0xFF) << 8));
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			if (shift1 <= 0 && shift2 >= 0) {
				shift1 = (SByte)(-shift1);
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) >> shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) << shift2) & mask2;
						p3	= (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						*(UInt16*)pDestPel = (UInt16)(((p3 & 0xFF00) >> 8) | ((p3 & 0xFF) << 8));
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			if (shift1 >= 0 && shift2 <= 0) {
				shift2 = (SByte)(-shift2);
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						p1	= ((UInt32)(*pDstRow) << shift1) & mask1;
						p2	= ((UInt32)(*pDstRow) >> shift2) & mask2;
						p3	= (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
						*(UInt16*)pDestPel = (UInt16)(((p3 & 0xFF00) >> 8) | ((p3 & 0xFF) << 8));
						pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			shift2 = (SByte)(-shift2);
			while (pSrcRowLo < pSrcData) {
				pDstRow		= pSrcRowLo;
				Byte*		pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					p1	= ((UInt32)(*pDstRow) >> shift1) & mask1;
					p2	= ((UInt32)(*pDstRow) >> shift2) & mask2;
					p3	= (UInt16)(p2 | p1 << shiftR2 | p2 << shiftR1);
					*(UInt16*)pDestPel = (UInt16)(((p3 & 0xFF00) >> 8) | ((p3 & 0xFF) << 8));
					pDstRow				= (UInt16*)((Byte*)pDstRow + numBytes);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Writes each sample as one byte repeated in three consecutive bytes, giving a gray 3-byte
		/// pixel.
		/// </summary>
		private unsafe static void __BmpHelper24(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			// The shift is measured against 8 output bits. Gain 10 gives shift1 2 (left shift);
			// gain 6 gives -2, so the second loop shifts right by 2 and 0x03FC becomes 0xFF.
			SByte		shift1 = (SByte)(gain - 8);
			const		UInt32 mask1 = (UInt32)Byte.MaxValue;
			const		Byte numBytes = 3;
			UInt16*		pDstRow;
			UInt16*		pSrcRowHi;
			UInt16*		pSrcRowLo;
			pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
							= (Byte)((*pDstRow << shift1) & mask1);
						// The source advances 2 bytes per pixel and the destination 3, so one
						// destination row uses 3 * width bytes, and dstStride must cover that.
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
						= (Byte)((*pDstRow >> shift1) & mask1);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Same shift and mask as the 3-byte helper, but writes a single byte per pixel.
		/// </summary>
		private unsafe static void __BmpHelper8(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			SByte		shift1		= (SByte)(gain - 8);
			const		UInt32 mask1 = (UInt32)Byte.MaxValue;
			const		Byte numBytes = 1;
			UInt16*		pDstRow;
			UInt16*		pSrcRowHi;
			UInt16*		pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*pDestPel = (Byte)((*pDstRow << shift1) & mask1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*pDestPel = (Byte)((*pDstRow >> shift1) & mask1);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Writes the same byte into bytes 0 to 2 of each 4-byte pixel and leaves byte 3 as it was
		/// in the destination.
		/// </summary>
		private unsafe static void __BmpLitleEndianHelper32(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			SByte		shift1		= (SByte)(gain - 8);
			const		UInt32 mask1 = (UInt32)Byte.MaxValue;
			const		Byte numBytes = 4;
			UInt16*		pDstRow;
			UInt16*		pSrcRowHi;
			UInt16*		pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
							= (Byte)((*pDstRow << shift1) & mask1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
						= (Byte)((*pDstRow >> shift1) & mask1);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Same bytes per pixel as the 4-byte helper, but reads each source row from its right end.
		/// The output row is therefore mirrored left to right.
		/// </summary>
		private unsafe static void __BmpLitleEndianHelper32R(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			SByte		shift1		= (SByte)(gain - 8);
			const		UInt32 mask1 = (UInt32)Byte.MaxValue;
			const		Byte numBytes = 4;
			UInt16*		pDstRow;
			UInt16*		pSrcRowHi;
			UInt16*		pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0) {
				while (pSrcRowLo < pSrcData) {
					// The pointer starts one past the last visible sample and each step reads the
					// sample just before it. The loop ends when it reaches the row start, so the
					// first source sample is written last.
					pDstRow = pSrcRowHi;
					Byte* pDestPel = pDstData;
					while (pDstRow > pSrcRowLo) {
						*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
							= (Byte)((*(UInt16*)((Byte*)pDstRow - 2) << shift1) & mask1);
						pDstRow				= (UInt16*)((Byte*)pDstRow - 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowHi;
				Byte* pDestPel = pDstData;
				while (pDstRow > pSrcRowLo) {
					*pDestPel = *(pDestPel + 1) = *(pDestPel + 2)
						= (Byte)((*(UInt16*)((Byte*)pDstRow - 2) >> shift1) & mask1);
					pDstRow				= (UInt16*)((Byte*)pDstRow - 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Fills bytes 1 to 3 of each 4-byte pixel and leaves byte 0 as it was, the reverse
		/// placement of the little-endian helper.
		/// </summary>
		private unsafe static void __BmpBigEndianHelper32(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			SByte	shift1 = (SByte)(gain - 8);
			const	UInt32	mask1 = (UInt32)Byte.MaxValue;
			const	Byte	numBytes = 4;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (shift1 >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*(pDestPel + 1) = *(pDestPel + 2) = *(pDestPel + 3)
							= (Byte)((*pDstRow << shift1) & mask1);
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			shift1 = (SByte)(-shift1);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*(pDestPel + 1) = *(pDestPel + 2) = *(pDestPel + 3)
						= (Byte)((*pDstRow >> shift1) & mask1);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Repeats the shifted 16-bit value in three adjacent words, giving a gray 6-byte pixel.
		/// </summary>
		private unsafe static void __BmpHelper48(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			const UInt32 maxVal16 = (UInt32)UInt16.MaxValue;
			const Byte numBytes = 6;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo = pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			// The gain sign picks the shift direction here, as in the 2-byte gray helper.
			if (gain >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*(UInt16*)pDestPel = *(UInt16*)(pDestPel + 2)
							= *(UInt16*)(pDestPel + 4) = (UInt16)((*pDstRow << gain) & maxVal16);
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			gain = (SByte)(-gain);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*(UInt16*)pDestPel	= *(UInt16*)(pDestPel + 2)
						= *(UInt16*)(pDestPel + 4) = (UInt16)((*pDstRow >> gain) & maxVal16);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Writes three 16-bit copies into each 8-byte pixel. Bytes 6 and 7 keep whatever the
		/// destination held.
		/// </summary>
		private unsafe static void __BmpLitleEndianHelper64(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			UInt32	maxVal16 = (UInt32)UInt16.MaxValue;
			Byte	numBytes = 8;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (gain >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						*(UInt16*)pDestPel = *(UInt16*)(pDestPel + 2)
							= *(UInt16*)(pDestPel + 4) = (UInt16)((*pDstRow << gain) & maxVal16);
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			gain = (SByte)(-gain);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					*(UInt16*)pDestPel = *(UInt16*)(pDestPel + 2)
						= *(UInt16*)(pDestPel + 4) = (UInt16)((*pDstRow >> gain) & maxVal16);
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}
		/// <summary>
		/// Same layout as the 8-byte little-endian helper, but each value is byte-swapped before
		/// the three stores.
		/// </summary>
		private unsafe static void __BmpBigEndianHelper64(Byte* pDstData, Int32 dstStride, UInt16* pSrcData, UInt16 height, UInt16 width, UInt16 width32, SByte gain) {
			UInt32	maxVal16 = (UInt32)UInt16.MaxValue;
			Byte	numBytes = 8;
			UInt16*	pDstRow;
			UInt16*	pSrcRowHi;
			UInt16*	pSrcRowLo	= pSrcRowHi = pSrcData;
			pSrcRowHi	+= width;
			pSrcData	= (UInt16*)((Int32*)pSrcData + height * width32);
			if (gain >= 0) {
				while (pSrcRowLo < pSrcData) {
					pDstRow = pSrcRowLo;
					Byte*	pDestPel = pDstData;
					while (pDstRow < pSrcRowHi) {
						// With gain 0, sample 0x1234 becomes t = 0x3412 after the swap, which a
						// little-endian host stores as bytes 0x12, 0x34.
						UInt16 t = (UInt16)((*pDstRow << gain) & maxVal16);
						t = (UInt16)(((t & 0xFF00) >> 8) | ((t & 0xFF) << 8));
						*(UInt16*)pDestPel = *(UInt16*)(pDestPel + 2) = *(UInt16*)(pDestPel + 4) = t;
						pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
						pDestPel			+= numBytes;
					}
					pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
					pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
					pDstData	+= dstStride;
				}
				return;
			}
			gain = (SByte)(-gain);
			while (pSrcRowLo < pSrcData) {
				pDstRow = pSrcRowLo;
				Byte*	pDestPel = pDstData;
				while (pDstRow < pSrcRowHi) {
					UInt16 t = (UInt16)((*pDstRow >> gain) & maxVal16);
					t = (UInt16)(((t & 0xFF00) >> 8) | ((t & 0xFF) << 8));
					*(UInt16*)pDestPel = *(UInt16*)(pDestPel + 2) = *(UInt16*)(pDestPel + 4) = t;
					pDstRow				= (UInt16*)((Byte*)pDstRow + 2);
					pDestPel			+= numBytes;
				}
				pSrcRowLo	= __NextLine16(ref pSrcRowLo, width32);
				pSrcRowHi	= __NextLine16(ref pSrcRowHi, width32);
				pDstData	+= dstStride;
			}
		}

		private ImageMode			_mode;
		private ImageChromaticity	_chromaticity;
		private Size16				_size;
		/// <summary>
		/// Row stride of _pixels in 32-bit words. It can exceed the width in bytes, leaving padding
		/// at the end of each row.
		/// </summary>
		private UInt16				_numLineDWords;
		/// <summary>
		/// Number of bytes in _pixels before the first row.
		/// </summary>
		private UInt32				_headerLength;
		private Byte[]				_pixels;
		private Boolean				disposed;

		#endregion
		#region Attributes's section

		public ImageMode Mode {
			get { return _mode; }
			set { _mode = value; }
		}

		public ImageChromaticity Chromaticity {
			get { return _chromaticity; }
			set { _chromaticity = value; }
		}

		/// <summary>
		/// Read-only from outside; only Reshape and ResizeImage change the size.
		/// </summary>
		public Size16 Size {
			get { return _size; }
		}

		/// <summary>
		/// Setting this alone does not run IsValid; Reshape sets it and then validates.
		/// </summary>
		public UInt16 NumLineDWords {
			get { return _numLineDWords; }
			set { _numLineDWords = value; }
		}

		public UInt32 HeaderLength {
			get { return _headerLength; }
			set { _headerLength = value; }
		}

		public Byte[] Pixels {
			get { return _pixels; }
			set { _pixels = value; }
		}

		/// <summary>
		/// Modes outside the three listed throw, so every property and method that reads bytes per
		/// pixel can throw for them.
		/// </summary>
		public Byte NumBitsPerPixel {
			get {
				switch (Mode) {
				case ImageMode.Image8bit:
					return 8;
				case ImageMode.Image12bit:
					return 12;
				case ImageMode.Image16bit:
					return 16;
				}
				throw new System.InvalidOperationException("NumBitsPerPixel is unknown");
			}
		}

		/// <summary>
		/// Rounds bits up to whole bytes: 8 gives 1, while 12 and 16 both give 2.
		/// </summary>
		public Byte NumBytesPerPixel {
			get { return (Byte)((NumBitsPerPixel + 7) >> 3); }
		}

		public Int64 NumBytesInPixelsArrayLong {
			// H * NumLineDWords stays in UInt32 (at most 65535 * 65535) before 4L widens it to
			// Int64. For example, H 480 and 160 words give 307200 bytes plus the header.
			get { return ((UInt32)Size.H * NumLineDWords) * 4L + HeaderLength; }
		}

		/// <summary>
		/// Same length as an Int32 for array APIs. The method throws OverflowException instead of
		/// truncating.
		/// </summary>
		public Int32 NumBytesInPixelsArray {
			get {
				Int64 n = NumBytesInPixelsArrayLong;
				if (n < Int32.MinValue || Int32.MaxValue < n) {
					throw new OverflowException(
						string.Format("Pixels Array length of {0} is greater Int32 range."
									  , NumBytesInPixelsArrayLong));
				}
				return (Int32)n;
			}
		}

		#endregion
		#region Methods's section

		/// <summary>
		/// With a non-null name each failing check throws, naming the bad member after that prefix.
		/// With null it returns false at the first failure. Checks run in order: pixels present,
		/// non-empty, size, row fits stride, header plus rows fit the array.
		/// </summary>
		protected Boolean IsValid(string variableName) {
			Boolean exceptions = (variableName != null);
			Boolean res;
			if (!(res = (Pixels != null))) {
				if (exceptions) {
					throw new ArgumentNullException(variableName + ".Pixels");
				}
				return res;
			}
			if (!(res = (0 < Pixels.Length))) {
				if (exceptions) {
					throw new ArgumentOutOfRangeException(
						variableName + ".Pixels.Length", Pixels.Length
						, "Must be positive value.");
				}
				return res;
			}
			// The size check receives the name only when exceptions are wanted. If it fails, the
			// stride and length checks are skipped and its result is returned.
			if ((res = _size.IsValid(exceptions ? variableName + ".Size" : null))) {
				// A row must fit in the stride: width 640 at 2 bytes needs 1280 bytes, so at least
				// 320 words.
				if (!(res = (Size.W * NumBytesPerPixel <= NumLineDWords * 4))) {
					if (exceptions) {
						throw new ArgumentOutOfRangeException(
							variableName + ".NumLineDWords", NumLineDWords
							, "Not enough to hold whole line.");
					}
					return res;
				}
				// The header plus every padded row must fit in Pixels; extra trailing bytes are
				// allowed.
				if (!(res = (((Int64)HeaderLength + Size.H * NumLineDWords * 4) <= Pixels.Length))) {
					if (exceptions) {
						throw new ArgumentOutOfRangeException(
							variableName + ".HeaderLength", HeaderLength
							, "Bigger that the whole image.");
					}
					return res;
				}
			}
			return res;
		}

		/// <summary>
		/// The fields are assigned before validation, so if IsValid throws, the new size and stride
		/// stay in place.
		/// </summary>
		public void Reshape(Size16 newSize, UInt16 numLineDWords) {
			_numLineDWords = numLineDWords;
			_size = newSize;
			IsValid("this");
		}

		/// <summary>
		/// Copies the first length bytes of pixels into a new array, so later changes to the
		/// caller's array do not show here. Array.Copy throws if pixels is shorter than length.
		/// HeaderLength is kept unchanged.
		/// </summary>
		public void Reshape(UInt16 width, UInt16 height, UInt16 numLineDWords
									, Byte[] pixels, Int32 length) {
			_numLineDWords = numLineDWords;
			_size.W = width;
			_size.H = height;
			Pixels = null;
			// reallocate new one
			Pixels = new byte[length];
			Array.Copy(pixels, Pixels, length);
			IsValid("this");
		}

		public void ResizeImage(UInt32 pixelsPerMeterX, UInt32 targetResolution) {
			if (pixelsPerMeterX == 0) {
				throw new ArgumentOutOfRangeException("pixelsPerMeterX", "Cannot be 0");
			}
			if (targetResolution == 0) {
				throw new ArgumentOutOfRangeException("targetResolution", "Cannot be 0");
			}
			// IsValid is called with a name, so an image whose pixels, stride or header are
			// inconsistent throws from inside it.
			if (!IsValid("this")
				&& NumBytesPerPixel != 1 && NumBytesPerPixel != 2) {
				throw new ArgumentOutOfRangeException(
					"this.NumBytesPerPixel", NumBytesPerPixel, "Should be between 1 and 16");
			}
			// Worked example: targetResolution 2 gives 4000, and pixelsPerMeterX 11811 gives the
			// factor (11811 + 3999) / 4000 = 3, a division that rounds up.
			UInt32	srcPixelsPerMeter = targetResolution * 2000;
			// Adjust the Dpi.
			UInt16	packedPixelByte = (srcPixelsPerMeter == 0 || pixelsPerMeterX <= 0)
						? (UInt16)1
						: (UInt16)((pixelsPerMeterX + srcPixelsPerMeter - 1) / srcPixelsPerMeter);
			// The method returns here without changing the image or throwing; only a trace message
			// is written.
			if (packedPixelByte > 180) {
				MelraviaTrace.TraceInformation("Scale factor is too large");
				return;
			}
			// A factor of 1 keeps size and stride and only removes a leading header. With no
			// header, nothing changes.
			if (packedPixelByte == 1) {
				// Remove header if exist, just only copy
				if (HeaderLength > 0) {
					Size16	_size = Size;
					// The new array holds exactly H rows of NumLineDWords words, with no header
					// room.
					Byte[]	tempPixels = new Byte[_size.H * NumLineDWords * 4];
					// remove bitmap Header
					unsafe {
						fixed (byte *pOld = Pixels, pNew = tempPixels) {
							// Copying starts right after the header, whatever its length.
							UInt32*		pc	= (UInt32*)(pOld + HeaderLength);
							UInt32*		pn	= (UInt32*)pNew;
							// Copies whole 32-bit words, so row padding is carried over unchanged.
							for ( ; pn < (UInt32*)pNew + _size.H * NumLineDWords; pn++) {
								*pn		= *pc;
								pc++;
							}
						}
					}
					// The header is cleared only after the copy, which still needs the old offset.
					HeaderLength = 0;
					Pixels = tempPixels;
				}
				return;
			}
			// packedPixelByte != 1
			{
				Size16	size = Size;
				// Output width is the source width divided by the factor and rounded up, then cut
				// down so a row fills whole 32-bit words. Width 1000 with factor 3 gives 334; at 1
				// byte per pixel 334 becomes 332, and at 2 bytes it stays 334 (668 bytes).
				UInt16	packedPixelwidth = (UInt16)(((( size.W + packedPixelByte - 1) / packedPixelByte) * NumBytesPerPixel >> 2 << 2) / NumBytesPerPixel );
				// Number of output columns built from a full group of factor source columns:
				// min(333, 332) = 332 at 1 byte, and min(333, 334) = 333 at 2 bytes.
				UInt16	width8 = (UInt16)Math.Min(size.W / packedPixelByte, packedPixelwidth);
				// Source columns left over for one partial group: min(1000, 996) - 996 = 0 at 1
				// byte, and min(1000, 1002) - 999 = 1 at 2 bytes.
				UInt16	lastSamplingWidth = (UInt16)(Math.Min(size.W, packedPixelwidth * packedPixelByte) - width8 * packedPixelByte);
				// Height works the same way without word rounding: height 800 with factor 3 gives
				// 266 full groups, a remainder of 2, and 267 output rows.
				UInt16	height8 = (UInt16)(size.H / packedPixelByte);
				UInt16	lastSamplingHeight = (UInt16)(size.H - height8 * packedPixelByte);
				UInt16	packedPixelHeight = (UInt16)(height8 + (lastSamplingHeight > 0 ? 1 : 0));

				// Rows are packed without a header. Since packedPixelwidth * NumBytesPerPixel is a
				// multiple of 4, each row is already word-aligned.
				Byte[]	tempPixels = new Byte[packedPixelHeight * packedPixelwidth * NumBytesPerPixel];

				// The 1-byte path receives the source width, where the 2-byte path receives the
				// source stride in words.
				if (NumBytesPerPixel == 1) {
					ResizeImgWithBytePixel(Pixels, tempPixels, packedPixelByte, HeaderLength, size.W, width8, height8, lastSamplingWidth, lastSamplingHeight, packedPixelwidth);
				}
				else {
					__ResizeImgWithWordPixel(Pixels, tempPixels, packedPixelByte, HeaderLength, NumLineDWords, width8, height8, lastSamplingWidth, lastSamplingHeight, packedPixelwidth);
				}

				// Pixels, header, size and stride are replaced together so they stay consistent
				// for IsValid and NumBytesInPixelsArray.
				Pixels = tempPixels;
				HeaderLength = 0;
				_size = new Size16 { W = packedPixelwidth, H = packedPixelHeight };
				// Rows are whole words, so this stride is exact: 332 bytes give 83 words.
				_numLineDWords = (UInt16)((_size.W * NumBytesPerPixel + 3) >> 2);
			}
		}

		#endregion
	}
} // end namespace SolriDor.Filters
