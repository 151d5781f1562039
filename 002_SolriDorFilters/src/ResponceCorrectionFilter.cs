/*
 * Builds and applies a flat-field correction for 16-bit images split into rectangular segments.
 * Calibration runs in passes: each ExecuteIteration takes two images of the same format.
 * BeforeExecuteIteration bumps the pass counter and, on the first pass, seeds the GAIN, OFFSET,
 * LINEBIAS and MASK storage slots. Line bias, offset and gain are then refined as running averages
 * over passes, and a defect mask is derived from them. AfterExecuteIteration saves the storage and
 * rebuilds CorrectionFilter. ApplyFilter runs that filter: InternalFilter reads the same storage
 * slots to correct pixels, followed by one defect-repair filter per masked rectangle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;


namespace SolriDor.Filters
{
	/// <summary>
	/// Holds the pass counter and the calibration-mode rules shared by correction filters;
	/// ApplyFilter forwards to CorrectionFilter once CheckApplyFilterInput passes.
	/// </summary>
	public abstract class ResponceCorrectionFilter : CalibrationStorage.CalibrationStorageBasedFilter
	{
		public new const string XmlFilterName = "ResponceCorrectionFilter";

		/// <summary>
		/// Counts calibration passes since StartCalibration; zero means no pass has begun, which
		/// IsCalibrationStarted relies on.
		/// </summary>
		private ushort _iterationNo;
		/// <summary>
		/// When false, ApplyFilter throws in calibration mode; MeasurePerformance and
		/// ExecuteIteration set it to true only around their own checks and then restore the old
		/// value.
		/// </summary>
		protected bool _correctionModeDuringCalibrationModeEnable;
		/// <summary>
		/// The filter ApplyFilter delegates to; InitializeFilter resets it to NoFilter before a
		/// subclass builds a real one.
		/// </summary>
		private BaseFilter _correctionFilter;

		public abstract void ExecuteIteration(PFImage[] image);

		public ushort IterationNo
		{
			get { return _iterationNo; }
		}

		protected virtual bool IsCalibrationStarted
		{
			get { return _iterationNo > 0; }
		}

		/// <summary>
		/// The mode is switched first and the counter reset after it, so IsCalibrationStarted stays
		/// false until the next BeforeExecuteIteration.
		/// </summary>
		protected virtual void StartCalibration()
		{
			SwitchToCalibrationMode();
			_iterationNo = 0;
		}

		/// <summary>
		/// The counter is bumped before the pass does its work, so during a pass IterationNo
		/// already equals the pass number, starting at 1.
		/// </summary>
		public virtual void BeforeExecuteIteration(PFImage[] images)
		{
			++_iterationNo;
		}

		/// <summary>
		/// Persists the refined calibration, then rebuilds CorrectionFilter from it.
		/// </summary>
		public virtual void AfterExecuteIteration()
		{
			SaveCalibration();
			InitializeFilter();
		}

		/// <summary>
		/// Runs the filter once with the calibration-mode block lifted and restores the flag
		/// afterwards; the 0 returned here is replaced by a deviation measure in
		/// FlatFieldCorrectionFilter.
		/// </summary>
		public virtual double MeasurePerformance(PFImage image)
		{
			bool iCorrectionModeDuringCalibrationModeEnable = _correctionModeDuringCalibrationModeEnable;
			_correctionModeDuringCalibrationModeEnable = true;
			ApplyFilter(image);
			_correctionModeDuringCalibrationModeEnable = iCorrectionModeDuringCalibrationModeEnable;
			return 0;
		}

		protected virtual BaseFilter CorrectionFilter
		{
			get { return _correctionFilter; }
			set 
			{
				// Null is rejected here; InitializeFilter writes the field directly and bypasses
				// this check.
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				_correctionFilter = value;
			}
		}

		protected virtual void InitializeFilter()
		{
			_correctionFilter = NoFilter;
		}

		/// <summary>
		/// Outside calibration mode, image compatibility is always checked; inside it, only once a
		/// pass has started. ExecuteIteration checks before BeforeExecuteIteration seeds storage,
		/// so its first pass skips CheckImage.
		/// </summary>
		protected override void CheckApplyFilterInput(PFImage image)
		{
			base.CheckApplyFilterInput(image);
			if (!IsCalibrationMode || (IsCalibrationMode && IsCalibrationStarted))
			{
				if (!CheckImage(image))
				{
					throw new ArgumentOutOfRangeException("image", "Not compatible with the current calibration data.");
				}
			}
			// Within calibration mode ApplyFilter is refused unless the flag has been lifted.
			if (IsCalibrationMode && !_correctionModeDuringCalibrationModeEnable)
			{
				throw new InvalidOperationException("ApplyFilter() is called during 'Calibration' mode.");
			}
		}

		public override void ApplyFilter(PFImage image)
		{
			CheckApplyFilterInput(image);
			CorrectionFilter.ApplyFilter(image);
		}

		protected ResponceCorrectionFilter(CalibrationStorage calibrationStorage)
			: base (calibrationStorage)
		{
			if (GetType() == typeof(ResponceCorrectionFilter))
			{
				InitializeFilter();
			}
		}
	}

	public partial class FlatFieldCorrectionFilter : ResponceCorrectionFilter
	{
		public new const string XmlFilterName = "FlatFieldCorrectionFilter";

		/// <summary>
		/// Number of fractional bits in gain words: 1 &lt;&lt; 14 = 16384 stands for a gain of 1.0.
		/// </summary>
		protected const byte GainFactor = 14;

		/// <summary>
		/// Passed to every defect-repair filter that InitializeFilter creates; the constructor
		/// rejects zero.
		/// </summary>
		private readonly ushort _reconstructionAreaSize;

		/// <summary>
		/// Works in two modes chosen by iteration. With 0 it reads each segment row's robust mean
		/// and returns int[][] bias columns: the row mean plus the stored offset, and the segment
		/// mean for rows outside it; biasOffset is only read. With a pass number n &gt;= 1 it moves
		/// each biasOffset entry toward 65535 minus the row mean and returns the same int[,] array.
		/// </summary>
		private static unsafe object __CalculateLineBias(byte[] imageData, uint headerLength, ushort dwordWidth, ushort height,
			Rectangle16[] biasSegments, int[,] biasOffset, ushort iteration)
		{
			// Half the pass count rounds the running-average division: for n = 2 it computes (d +
			// 1) / 2.
			ushort halfIteration = (ushort)(iteration >> 1);
			ushort numRectangles = (ushort)biasSegments.Length;
			int[][] biasColumn = (iteration == 0) ? new int[numRectangles][] : null;
			int[] image_bias_column_part = null;
			fixed(byte* pImageData = imageData)
			{
				// Strides are in 4-byte units, so row addresses step through an int pointer and
				// are then read as 16-bit pixels.
				ushort* pImagePixel = (ushort*)(pImageData + headerLength);
				for (ushort i = 0; i < numRectangles; ++i)
				{
					Rectangle16 rectangle = biasSegments[i];
					ushort rectUnitsInRow = (ushort)(rectangle.X2 - rectangle.X1 + 1);
					ushort rectUnitsInRowHalf = (ushort)(rectUnitsInRow >> 1);
					if (iteration == 0)
					{
						biasColumn[i] = image_bias_column_part = new int[height];
					}
					ushort* pRow = (ushort*)((int*)pImagePixel + rectangle.Y1 * dwordWidth);
					ushort* pLeft = pRow + rectangle.X1;
					ushort* pRight = pRow + rectangle.X2;
					long accSum = 0;
					for (ushort j = rectangle.Y1; j <= rectangle.Y2; ++j)
					{
						ushort* pCurrent;
						uint pixelSum = 0;

						for (pCurrent = pLeft; pCurrent <= pRight; pCurrent++)
						{
							pixelSum += *pCurrent;
						}
						// Takes the rounded mean of the segment row, then replaces pixels beyond
						// about 0.5% of it by the mean. For a mean of 20000 the margin is (20000 +
						// 100) / 200 = 100, so the kept band is 19900..20100.
						int rowAverage = (int)((pixelSum + rectUnitsInRowHalf) / rectUnitsInRow);
						int rowLowerLimit = rowAverage - (rowAverage + 100) / 200;
						int rowUpperLimit = rowAverage + (rowAverage + 100) / 200;
						pixelSum = 0;
						for (pCurrent = pLeft; pCurrent <= pRight; pCurrent++)
						{
							pixelSum += (*pCurrent < rowLowerLimit || *pCurrent > rowUpperLimit) ? (uint)rowAverage : *pCurrent;
						}
						// The mean after outlier replacement is the row's bias value.
						int rowResult = (int)((pixelSum + rectUnitsInRowHalf) / rectUnitsInRow);
						accSum += rowResult;
						if (iteration == 0)
						{
							// biasOffset[i, j] is added as stored; in this mode the division by
							// iteration below is never reached, so 0 causes no division.
							image_bias_column_part[j] = rowResult + biasOffset[i, j];
						}
						else
						{
							// Running average toward 65535 - rowResult. At n = 1 the target is
							// taken outright, so a row mean of 20000 gives 45535. The result is
							// clamped to ±65535.
							rowResult = biasOffset[i, j] + ((65535 - biasOffset[i, j] - rowResult) + halfIteration) / iteration;
							biasOffset[i, j] = (-65535 > rowResult) ? -65535 : (rowResult > 65535) ? 65535 : rowResult;
						}
						__NextLine16(ref pLeft, dwordWidth);
						__NextLine16(ref pRight, dwordWidth);
					}
					ushort rectHeight = (ushort)(rectangle.Y2 - rectangle.Y1 + 1);
					// The rounded mean of all row results in the segment is used for the rows the
					// segment does not cover.
					int constant = (int)((accSum + (rectHeight >> 1)) / rectHeight);
					if (iteration == 0)
					{
						// In read mode, rows outside the segment get the plain constant without
						// biasOffset.
						for (ushort j = 0; j < rectangle.Y1; ++j)
						{
							biasColumn[i][j] = constant;
						}
						for (ushort j = (ushort)(rectangle.Y2 + 1); j < height; ++j)
						{
							biasColumn[i][j] = constant;
						}
					}
					else
					{
						// In pass mode, rows outside the segment average toward 65535 - constant
						// in the same way.
						for (ushort j = 0; j < rectangle.Y1; ++j)
						{
							int regionResult = biasOffset[i, j] + ((65535 - biasOffset[i, j] - constant) + halfIteration) / iteration;
							biasOffset[i, j] = (-65535 > regionResult) ? -65535 : (regionResult > 65535) ? 65535 : regionResult;
						}
						for (ushort j = (ushort)(rectangle.Y2 + 1); j < height; ++j)
						{
							int regionResult = biasOffset[i, j] + ((65535 - biasOffset[i, j] - constant) + halfIteration) / iteration;
							biasOffset[i, j] = (-65535 > regionResult) ? -65535 : (regionResult > 65535) ? 65535 : regionResult;
						}
					}
				}
			}
			// Callers cast the result by the mode they passed: int[][] for 0, int[,] otherwise.
			return (iteration == 0) ? ((object)biasColumn) : ((object)biasOffset);
		}

		// Offset is equal to the average magnitude of the flat field image
		private static unsafe byte[] __CalculateOffsetCalibration(
			byte[] imageData,
			byte[] offsetData,
			uint imageHeaderLength,
			uint offsetHeaderLength,
			ushort imageDwordWidth,
			ushort offsetDwordWidth,
			Size16 imageSize,
			Rectangle16[] calibrationSegments,
			ushort iteration,
			out short avgOffset)
		{
			// Moves each calibration pixel's stored offset toward 65535 - pixel as a running
			// average over passes. It then fills every pixel outside the segments with the rounded
			// mean of the segment offsets, which is returned through avgOffset. offsetData is
			// changed in place and returned.
			ushort halfIteration = (ushort)(iteration >> 1);
			ushort numRectangles = (ushort)calibrationSegments.Length;
			ushort height = imageSize.H;
			ushort width = imageSize.W;
			long calibrationPixelSum = 0;
			// Starts at the extremes so the loop narrows them to the segments' smallest Y1 and
			// largest Y2.
			ushort iImageMinY0 = 65535;
			ushort iImageMaxY2 = 0;
			fixed(byte* pImageData = imageData, pOffsetData = offsetData)
			{
				ushort* pImagePixel = (ushort*)(pImageData + imageHeaderLength);
				short* pOffsetPixel = (short*)(pOffsetData + offsetHeaderLength);
				for (ushort i = 0; i < numRectangles; ++i)
				{
					Rectangle16 rectangle = calibrationSegments[i];
					if (iImageMinY0 > rectangle.Y1) iImageMinY0 = rectangle.Y1;
					if (iImageMaxY2 < rectangle.Y2) iImageMaxY2 = rectangle.Y2;
					ushort* pRow = (ushort*)((int*)pImagePixel + rectangle.Y1 * imageDwordWidth);
					ushort* pLeft = pRow + rectangle.X1;
					ushort* pRight = pRow + rectangle.X2;
					short* pOffsetSegmentStart = (short*)((int*)pOffsetPixel + rectangle.Y1 * offsetDwordWidth) + rectangle.X1;
					for (ushort j = rectangle.Y1; j <= rectangle.Y2; ++j)
					{
						ushort* pCurrent = pLeft;
						short* pOffsetCurrent = pOffsetSegmentStart;
						for(;pCurrent <= pRight;pCurrent++, pOffsetCurrent++)
						{
							// Example: on pass 1 a pixel of 40000 gives 25535. On pass 2 a pixel
							// of 42000 gives 25535 + (-2000 + 1) / 2 = 24536, about the mean of
							// 25535 and 23535. The result is then clamped to the short range.
							int offset = *pOffsetCurrent + ((65535 - *pOffsetCurrent - *pCurrent + halfIteration) / iteration);
							*pOffsetCurrent = (-32768 > offset) ? (short)-32768 : (offset > 32767) ? (short)32767 : (short)offset;
							calibrationPixelSum += *pOffsetCurrent;
						}
						__NextLine16(ref pLeft, imageDwordWidth);
						__NextLine16(ref pRight, imageDwordWidth);
						__NextLine16(ref pOffsetSegmentStart, offsetDwordWidth);
					}
				}
				uint calibrationNumPixels = __CalculateNumImagePixels(calibrationSegments);
				// The offset sum is divided, with rounding, by
				// __CalculateNumImagePixels(calibrationSegments) and clamped to short.
				int offset2 = (int)((calibrationPixelSum + (calibrationNumPixels >> 1)) / calibrationNumPixels);
				avgOffset = (-32768 > offset2)? (short)-32768 : (offset2 > 32767)? (short)32767 : (short)offset2;
				short* pOffset = pOffsetPixel;
				short* pOffsetEndOfRow = pOffset + width;
				// Rows above the first segment are filled whole with avgOffset.
				for(ushort j = 0;j < iImageMinY0;j++)
				{
					short* psw = pOffset;
					for(;psw < pOffsetEndOfRow;psw++)
					{
						*psw = avgOffset;
					}
					__NextLine16(ref pOffset, offsetDwordWidth);
					__NextLine16(ref pOffsetEndOfRow, offsetDwordWidth);
				}
				// Handles rows within the segments' vertical span. A pixel inside any segment is
				// skipped by jumping psw and w past that segment's X2; every other pixel gets
				// avgOffset. w tracks the column that psw points to.
				for(ushort j = iImageMinY0;j <= iImageMaxY2;j++)
				{
					short* psw = pOffset;
					ushort w;
					for(w = 0;psw < pOffsetEndOfRow;w++)
					{
						for (ushort i = 0; i < numRectangles; ++i)
						{
							Rectangle16 rectangle = calibrationSegments[i];
							if (rectangle.X1 <= w && w <= rectangle.X2 && rectangle.Y1 <= j && j <= rectangle.Y2) {
								psw += rectangle.X2 + 1 - w;
								w = (ushort)(rectangle.X2 + 1);
							}
						}
						// A jump can end past the row, and this check keeps the write inside it.
						if(psw < pOffsetEndOfRow)
							*psw = avgOffset;
						++psw;
					}
					__NextLine16(ref pOffset, offsetDwordWidth);
					__NextLine16(ref pOffsetEndOfRow, offsetDwordWidth);
				}
				// Rows below the last segment are filled whole.
				for(ushort j = (ushort)(iImageMaxY2 + 1);j < height;j++)
				{
					short* psw = pOffset;
					for(;psw < pOffsetEndOfRow;psw++)
					{
						*psw = avgOffset;
					}
					__NextLine16(ref pOffset, offsetDwordWidth);
					__NextLine16(ref pOffsetEndOfRow, offsetDwordWidth);
				}
			}
			return offsetData;
		}

		// Gain makes the flat field image even: for each calibration pixel the difference
		// d = bias - pixel - offset that the correction multiplies is compared with its mean, and
		// gain = mean(d) / d in fixed point with GainFactor fractional bits, so the corrected flat
		// field is 65535 - mean(d) everywhere. Passes are averaged as the offset is.
		private static unsafe byte[] __CalculateGainCalibration(
			byte[] imageData,
			byte[] gainData,
			byte[] offsetData,
			uint imageHeaderLength,
			uint gainHeaderLength,
			uint offsetHeaderLength,
			ushort imageDwordWidth,
			ushort gainDwordWidth,
			ushort offsetDwordWidth,
			Size16 imageSize,
			Rectangle16[] calibrationSegments,
			int[][] biasColumns,
			ushort iteration,
			out ushort avgGain)
		{
			ushort halfIteration = (ushort)(iteration >> 1);
			// The same pixel count serves both the mean difference and the mean gain.
			uint numPixels = __CalculateNumImagePixels(calibrationSegments);
			long sumDiff = 0, sumGain = 0, meanDiff = 0;
			fixed(byte* pImageData = imageData, pGainData = gainData, pOffsetData = offsetData)
			{
				// Pass 0 only sums diff, and the mean is taken after it, so pass 1 can form each
				// gain from that mean.
				for (int pass = 0; pass < 2; pass++)
				{
					for (ushort i = 0; i < calibrationSegments.Length; ++i)
					{
						Rectangle16 rectangle = calibrationSegments[i];
						for (ushort j = rectangle.Y1; j <= rectangle.Y2; ++j)
						{
							// Segments without a bias column get a bias of 0.
							int bias = (i < biasColumns.Length && biasColumns[i] != null) ? biasColumns[i][j] : 0;
							ushort* pImage = (ushort*)((int*)(pImageData + imageHeaderLength) + j * imageDwordWidth);
							ushort* pGain = (ushort*)((int*)(pGainData + gainHeaderLength) + j * gainDwordWidth);
							short* pOffset = (short*)((int*)(pOffsetData + offsetHeaderLength) + j * offsetDwordWidth);
							for (ushort x = rectangle.X1; x <= rectangle.X2; ++x)
							{
								int diff = bias - pImage[x] - pOffset[x];
								if (pass == 0)
								{
									sumDiff += diff;
									continue;
								}
								// Example: a mean of 1000 and a diff of 800 give (1000 << 14) /
								// 800 = 20480, a gain of 1.25; a diff of 0 targets a gain of 0.
								long gain = (diff == 0) ? 0 : (meanDiff << GainFactor) / diff;
								// Running average as for the offset: at pass 1 it replaces the
								// stored word, then the result is clamped to 0..65535.
								gain = pGain[x] + (gain - pGain[x] + halfIteration) / iteration;
								pGain[x] = (gain < 0) ? (ushort)0 : (gain > 65535) ? (ushort)65535 : (ushort)gain;
								sumGain += pGain[x];
							}
						}
					}
					meanDiff = (sumDiff + (numPixels >> 1)) / numPixels;
				}
			}
			// The rounded mean of the updated gains over the calibration pixels, used with
			// avgOffset to find defects.
			avgGain = (ushort)((sumGain + (numPixels >> 1)) / numPixels);
			return gainData;
		}

		/// <summary>
		/// Declared new, so it replaces the base method for calls made through this type, such as
		/// the one in ExecuteIteration. On the first pass it seeds storage from images[0]'s format:
		/// gain, offset, zeroed line bias when LineBiasSegments exists, and the defect mask.
		/// </summary>
		public new virtual unsafe void BeforeExecuteIteration(PFImage[] images) {
			// Captured before the base call increments the counter.
			bool preInit = !IsCalibrationStarted;
			base.BeforeExecuteIteration(images);
			if (preInit) {
				PFImage image = images[0];
				ushort numBitsPerPixel = (ushort)(image.NumBytesPerPixel * 8);
				Size16 size = image.Size;
				ushort numRows = size.H;
				ushort numColumns = size.W;
				Rectangle16[] laSegments = LineBiasSegments;
				ushort numRectangles = (laSegments == null) ? (ushort)0 : (ushort)laSegments.Length;
				ushort numLineDWords = image.NumLineDWords;
				// One buffer of rows times stride bytes; the stride is in 4-byte units, hence the
				// << 2.
				byte[] gainData = new byte[numRows * numLineDWords << 2];
				fixed(byte* pImageData = gainData) {
					byte* p;
					ushort* pSW;
					ushort* pEnd;
					pSW = (ushort*)(p = pImageData);
					pEnd = (ushort*)p;
					pEnd = (ushort*)((int*)pEnd + numLineDWords);
					// Every 16-bit word, padding included, is set to 1. Pass 1's running average
					// divides by 1 and takes the new value outright, so these words are
					// overwritten.
					for (int i = 0; i < numRows; i++) {
						for (ushort* pw = pSW; pw < pEnd; ++pw) {
							*pw = 1;
						}
						__NextLine16(ref pSW, numLineDWords);
						__NextLine16(ref pEnd, numLineDWords);
					}
				}
				SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN, new PFImage(
					gainData,										// Gain Calibration Data
					numBitsPerPixel,								// Bits per pixel
					0,												// No Header Image
					numRows,										// Height
					numColumns,										// Width
					numLineDWords,									// Normalized 4-bytes width
					image.Chromaticity,								// Chromaticity
					true));
				// The offset starts with no pixel data; its format, height, width and stride match
				// the gain image.
				SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET, new PFImage(
					(byte[])null,									// Offset Calibration Data
					numBitsPerPixel,								// Bits per pixel
					0,												// No Header Image
					numRows,										// Height
					numColumns,										// Width
					numLineDWords,									// Normalized 4-bytes width
					image.Chromaticity,								// Chromaticity
					true));
				if (laSegments != null) {
					int[,] biasOffset = new int[numRectangles, numRows];
					Array.Clear(biasOffset, 0, biasOffset.Length);
					SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS, biasOffset);
				}
				// The mask starts as a sorted copy of FixedDefects, or empty when there are none.
				ArrayList fixedDefects = (FixedDefects != null) ? new ArrayList(FixedDefects) : new ArrayList();
				fixedDefects.Sort();
				SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK, fixedDefects);
			}
		}

		/// <summary>
		/// One calibration pass. images[0] refines line bias and offset; images[1] then gets bias
		/// columns from the updated line bias and refines gain using the updated offset. Gain and
		/// offset together yield the defect mask, and every step uses the same pass number.
		/// </summary>
		public override void ExecuteIteration(PFImage[] images)
		{
			if (images == null)
			{
				throw new ArgumentNullException("images");
			}
			if (images.Length != 2)
			{
				throw new ArgumentOutOfRangeException("images.Length", images.Length, "Two images must be provided.");
			}
			PFImage image0, image1;
			if (!(image0 = images[0]).CompareFormats(image1 = images[1]))
			{
				throw new ArgumentOutOfRangeException("images", "All images must have the same format.");
			}
			ushort iteration;
			// The pass number is one past IterationNo, matching the counter after
			// BeforeExecuteIteration; 0xffff stops the pass before the ushort wraps.
			if ((iteration = (ushort)(IterationNo + 1)) == 0xffff)
			{
				throw new OverflowException("Too many itterations");
			}
			// The calibration-mode block is lifted only for the two input checks, then restored.
			bool bckCorrectionModeDuringCalibrationModeEnable = _correctionModeDuringCalibrationModeEnable;
			_correctionModeDuringCalibrationModeEnable = true;
			CheckApplyFilterInput(image0);
			CheckApplyFilterInput(image1);
			_correctionModeDuringCalibrationModeEnable = bckCorrectionModeDuringCalibrationModeEnable;
			// Storage is read only after this call, because on the first pass it is created here.
			BeforeExecuteIteration(images);
			Size16 size = image0.Size;
			ushort numRows = size.H;
			Rectangle16[] iaSegments = ImageSegments;
			Rectangle16[] calibrationSegments = CalibrationSegments;
			Rectangle16[] laSegments = LineBiasSegments;
			uint imageHeaderLength, imageGainHeaderLength, imageOffsetHeaderLength;
			ushort numLineDWords, numOffsetLineDWords, numRectangles;
			byte[] imageData, imageData0, imageGainData, imageOffsetData;
			bool preLineBias = laSegments != null;
			imageHeaderLength = image0.HeaderLength;
			numLineDWords = image0.NumLineDWords;
			numRectangles = (laSegments == null) ? (ushort)0 : (ushort)laSegments.Length;
			imageData = image0.Pixels;
			imageData0 = image1.Pixels;
			PFImage iGain = (PFImage)GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN);
			PFImage iOffset = (PFImage)GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET);
			int[,] biasOffset = (preLineBias ? (int[,])GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS) : null);
			ArrayList defectMask = (ArrayList)GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK);
			imageGainHeaderLength = iGain.HeaderLength;
			imageOffsetHeaderLength = iOffset.HeaderLength;
			numOffsetLineDWords = iOffset.NumLineDWords;
			imageGainData = iGain.Pixels;
			imageOffsetData = iOffset.Pixels;
			if (preLineBias) {
				// Pass mode: updates and stores the line bias from images[0].
				biasOffset = (int[,])__CalculateLineBias(imageData, imageHeaderLength, numLineDWords, numRows, laSegments, biasOffset, iteration);
				SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS, biasOffset);
			} else {
				biasOffset = null;
			}
			short avgOffset;
			// The offset buffer is changed in place, and the gain step below reads that same
			// updated buffer through imageOffsetData.
			iOffset.Pixels = __CalculateOffsetCalibration(
				imageData,
				imageOffsetData,
				imageHeaderLength,
				imageOffsetHeaderLength,
				numLineDWords,
				numOffsetLineDWords,
				size,
				calibrationSegments,
				iteration,
				out avgOffset);
			SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET, iOffset);
			int[][] biasColumn;
			if (preLineBias) {
				// Read mode on images[1] with the just-updated line bias gives the per-row bias
				// columns for the gain step.
				biasColumn = (int[][])__CalculateLineBias(imageData0, imageHeaderLength, numLineDWords, numRows, 
					laSegments, biasOffset, 0);
			} else {
				// Without line-bias segments numRectangles is 0, so the array is empty and the
				// gain step uses a bias of 0 everywhere.
				biasColumn = new int[numRectangles][];
				for (ushort i = 0; i < numRectangles; ++i)
				{
					biasColumn[i] = new int[numRows];
					Array.Clear(biasColumn[i], 0, numRows);
				}
			}
			ushort avgGain;
			iGain.Pixels = __CalculateGainCalibration(
				imageData0,
				imageGainData,
				imageOffsetData,
				imageHeaderLength,
				imageGainHeaderLength,
				imageOffsetHeaderLength,
				numLineDWords,
				iGain.NumLineDWords,
				numOffsetLineDWords,
				size,
				calibrationSegments,
				biasColumn,
				iteration,
				out avgGain);
			SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN, iGain);
			// Defects are found by comparing the new gain and offset with their averages, starting
			// from the current mask.
			defectMask = DefectMaskFilter.CalculateDefectMask(
				iGain.Pixels, 
				iOffset.Pixels, 
				imageGainHeaderLength, 
				imageOffsetHeaderLength, 
				iGain.NumLineDWords,
				iOffset.NumLineDWords,
				avgGain, 
				avgOffset, 
				iaSegments,
				CorrectedImageSize, CorrectedSegmentOffsets,
				defectMask,
				GainFactor);
			SetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK, defectMask);
			// Saves storage and rebuilds the correction filter from it.
			AfterExecuteIteration();
		}

		/// <summary>
		/// Applies the correction with the calibration block lifted, then returns
		/// __CalculateBrightnessDeviation over ImageSegments for the corrected image.
		/// </summary>
		public override double MeasurePerformance(PFImage image)
		{
			base.MeasurePerformance(image);
			return __CalculateBrightnessDeviation(image, ImageSegments);
		}

		/// <summary>
		/// A real filter is built only outside calibration mode or once a pass has run. It is
		/// InternalFilter first, then one GradientDefectMaskFilter per defect rectangle in the mask
		/// storage, wrapped in a FilterSequence in that order. Otherwise CorrectionFilter stays
		/// NoFilter.
		/// </summary>
		protected override void InitializeFilter()
		{
			base.InitializeFilter();
			if (!IsCalibrationMode || (IsCalibrationMode && IsCalibrationStarted))
			{
				ArrayList identifiedFilters = new ArrayList();
				StringBuilder filterDescriptor = new StringBuilder();

				identifiedFilters.Add(new KeyValuePair<string, BaseFilter>("Responce Correction",
					new InternalFilter(this)));

				ArrayList defectCoordinates = (ArrayList)GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.MASK);
				// Each mask entry is used as a Rectangle16, and every defect filter also receives
				// the full list.
				foreach (Rectangle16 defect in defectCoordinates)
				{
					filterDescriptor.Remove(0, filterDescriptor.Length);
					identifiedFilters.Add(new KeyValuePair<string, BaseFilter>(filterDescriptor.ToString(),
						new GradientDefectMaskFilter(defect, ReconstructionAreaSize, null, defectCoordinates, CorrectedImageSize)));
				}

				CorrectionFilter = new FilterSequence((KeyValuePair<string, BaseFilter>[])identifiedFilters.ToArray(typeof(KeyValuePair<string, BaseFilter>)));
			}
		}

		protected ushort ReconstructionAreaSize
		{
			get { return _reconstructionAreaSize; }
		}

		public FlatFieldCorrectionFilter(CalibrationStorage calibrationStorage, ushort reconstructionAreaSize)
			: base(calibrationStorage)
		{
			// A ushort is never negative, so this rejects only zero.
			if (reconstructionAreaSize <= 0)
			{
				throw new ArgumentOutOfRangeException("reconstructionAreaSize", reconstructionAreaSize, "The reconstruction area size must me non-zero.");
			}
			_reconstructionAreaSize = reconstructionAreaSize;
			// InitializeFilter runs here only for this exact type and is not called here for a
			// derived type.
			if (GetType() == typeof(FlatFieldCorrectionFilter))
			{
				InitializeFilter();
			}
		}

		/// <summary>
		/// The pixel-level stage of the correction; it takes its calibration data, segment layout
		/// and input checks from its parent _second.
		/// </summary>
		protected class InternalFilter : BaseFilter {
			private FlatFieldCorrectionFilter _second;

			private unsafe void __CalculateFlatFieldCorrection(
				byte[] imageData,
				byte[] gainData,
				byte[] offsetData,
				uint imageHeaderLength,
				uint gainHeaderLength,
				uint offsetHeaderLength,
				ushort imageDwordWidth,
				ushort gainDwordWidth,
				ushort offsetDwordWidth,
				ushort resultDwordWidth,
				Rectangle16[] imageSegments,
				int[][] biasColumns,
				Size16 size,
				ushort markerWidth,
				Rectangle16 correctedImageOutline,
				ushort[] outLineStart)
			{
				// Writes output rows from the top of the buffer while reading source rows from
				// correctedImageOutline.Y1 to Y2. Each output row starts with markerWidth words of
				// 0xffff. Every segment's X1..X2 span is then placed at outLineStart[i]: corrected
				// where the row lies in the segment, copied raw otherwise.
				ushort numRectangles = (ushort)imageSegments.Length;
				ushort i, j;
				ushort yBottom, yTop;
				int result, offset;
				ushort toX;
				ushort* pLineToEnd, pFromEnd;
				ushort* pLineFrom, pLineTo, pGainLine;
				short* pOffsetSegmentStart;
				fixed(byte* pImageData = imageData, pGainData = gainData, pOffsetData = offsetData) {
					yBottom = correctedImageOutline.Y1;
					yTop = correctedImageOutline.Y2;
					pLineTo = (ushort*)(pImageData + imageHeaderLength);
					pLineFrom = (ushort*)((int*)(pImageData + imageHeaderLength) + yBottom * imageDwordWidth);
					pGainLine = (ushort*)((int*)(pGainData + gainHeaderLength) + yBottom * gainDwordWidth);
					pOffsetSegmentStart = (short*)((int*)(pOffsetData + offsetHeaderLength) + yBottom * offsetDwordWidth);
					// yTop itself is included in the output rows.
					for (j = yBottom; j <= yTop; ++j)
					{
						toX = 0;
						pLineToEnd = pLineTo;
						while(toX < markerWidth) {
							*pLineToEnd = 0xffff;
							toX++;
							pLineToEnd++;
						}
						for (i = 0; i < numRectangles; ++i)
						{
							toX = imageSegments[i].X1;
							pFromEnd = pLineFrom + imageSegments[i].X2;
							if (imageSegments[i].Y1 <= j && j <= imageSegments[i].Y2) {
								offset = biasColumns[i][j];
								ushort* pFrom = pLineFrom + toX;
								ushort* pTo = pLineTo + outLineStart[i];
								ushort* pGain = pGainLine + toX;
								short* pSW = pOffsetSegmentStart + toX;
								while(pFrom <= pFromEnd) {
									// Uses the same difference as the gain step, scaled by the
									// gain in fixed point: a gain of 8192 (0.5) and a difference
									// of 1000 give 65535 - 500 = 65035. The result is clamped to
									// 0..65535.
									result = 65535 - ((*pGain * (offset - *pFrom - *pSW)) >> GainFactor);
									*pTo = (0 > result) ? (ushort)0 : (65535 < result)? (ushort)65535 : (ushort)result;
									pFrom++;
									pTo++;
									pGain++;
									pSW++;
								}
							} else {
								ushort* pFrom = pLineFrom + toX;
								ushort* pTo = pLineTo + outLineStart[i];
								while(pFrom <= pFromEnd) {
									*pTo = *pFrom;
									pFrom++;
									pTo++;
								}
							}
						}
						// Source, gain and offset advance by their own strides; the output
						// advances by resultDwordWidth.
						__NextLine16(ref pLineFrom, imageDwordWidth);
						__NextLine16(ref pGainLine, gainDwordWidth);
						__NextLine16(ref pOffsetSegmentStart, offsetDwordWidth);
						__NextLine16(ref pLineTo, resultDwordWidth);
					}
				}
			}

			protected override void CheckApplyFilterInput(PFImage image)
			{
				// Uses the parent's checks, including its calibration-mode rules.
				_second.CheckApplyFilterInput(image);
			}

			public override void ApplyFilter(PFImage image)
			{
				CheckApplyFilterInput(image);
				uint imageHeaderLength = image.HeaderLength;
				Size16 size = image.Size;
				ushort numRows = size.H;
				ushort numLineDWords = image.NumLineDWords;
				Rectangle16[] iaSegments = _second.ImageSegments;
				Rectangle16[] laSegments = _second.LineBiasSegments;
				ushort numRectangles = (ushort)iaSegments.Length;
				// Line bias is used only when there is one bias segment per image segment;
				// otherwise every bias is 0.
				bool preLineBias = (laSegments != null) && (laSegments.Length == numRectangles);
				int[][] biasColumn;
				if (preLineBias) {
					// Read mode on the image itself, using the stored line bias.
					biasColumn = (int[][])__CalculateLineBias(image.Pixels, imageHeaderLength, numLineDWords,
						numRows, laSegments, (int[,])_second.GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.LINEBIAS), 0);
				} else {
					biasColumn = new int[numRectangles][];
					for (ushort i = 0; i < numRectangles; ++i)
					{
						biasColumn[i] = new int[numRows];
						Array.Clear(biasColumn[i], 0, numRows);
					}
				}
				PFImage iGain = (PFImage)_second.GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.GAIN);
				PFImage iOffset = (PFImage)_second.GetStorage(CalibrationStorage.CalibrationStorageBasedFilter.StorageID.OFFSET);
				// The source header length and stride were read before Reshape, and the correction
				// reads the source with them.
				image.Reshape(_second.CorrectedImageSize, _second.CorrectedDwordLineSize);
				__CalculateFlatFieldCorrection(
					image.Pixels, 
					iGain.Pixels,
					iOffset.Pixels,
					imageHeaderLength,
					iGain.HeaderLength,
					iOffset.HeaderLength,
					numLineDWords,
					iGain.NumLineDWords,
					iOffset.NumLineDWords,_second.CorrectedDwordLineSize,
					iaSegments, biasColumn, 
					size,
					_second.MarkerSize,
					_second.CorrectedImageOutline, _second.CorrectedSegmentOffsets);
			}

			public InternalFilter(FlatFieldCorrectionFilter parent)
			{
					_second = parent;
			}
		}
	}
}
