/*
 * Converts, loads, copies and encodes System.Drawing bitmaps, centred on 8-bit indexed images
 * whose 256-entry palette maps each index i to the gray colour (i,i,i). LoadBitmapFromFile sends
 * TIFF files to a LibTiff decoder and other files to GDI+ or a WPF loader found through
 * reflection. Either way the pixels are then copied by CopyBitmap into a fresh bitmap, so no file
 * or stream stays tied to the result. The Sanitize methods normalize an input to gray or 24-bit
 * RGB, optionally filter it, and return encoded image and thumbnail bytes, with PNG output passed
 * through StripPngSrgb. Raw row copies use RtlMoveMemory on Windows NT and libc memmove elsewhere,
 * and every pointer walk runs between LockBits and UnlockBits.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using BitMiracle.LibTiff.Classic;

namespace BitmapUtility
{
	/// <summary>
	/// Stateless static helpers: nothing is kept between calls, and the public methods return newly
	/// created bitmaps that the caller must dispose.
	/// </summary>
	public static class BitmapHelper
	{
		/// <summary>
		/// Windows copy routine bound to RtlMoveMemory; it is only called when the platform reports
		/// Win32NT.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern unsafe void MoveMemory(void* dst, void* src, Int32 size);
		/// <summary>
		/// memmove from the C library, used on every other platform; callers ignore the pointer it
		/// returns.
		/// </summary>
		[DllImport("libc")]
		private static extern unsafe void* memmove(void* dst, void* src, Int32 size);

		/// <summary>
		/// Creates a blank 8-bit indexed bitmap with the identity gray ramp as its palette, so a
		/// pixel byte equals its brightness.
		/// </summary>
		public static Bitmap Create8BppIndexedGrayBitmap(Int32 width, Int32 height)
		{
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

			// The Palette getter hands out a copy, so the entries written in the loop only reach
			// the bitmap through the assignment after it.
			ColorPalette palette = bitmap.Palette;
			for (Int32 i = 0; i < 256; ++i)
			{
				palette.Entries[i] = Color.FromArgb(i, i, i);
			}
			bitmap.Palette = palette;

			return bitmap;
		}

		/// <summary>
		/// Builds a gray bitmap and fills it from data, which is read as tightly packed rows of
		/// Width bytes with no row padding.
		/// </summary>
		public static Bitmap Create8BppIndexedGrayBitmap(Int32 width, Int32 height, Byte[] data)
		{
			Bitmap bitmap = Create8BppIndexedGrayBitmap(width, height);

			Copy8BppIndexedGrayBitmap(data, bitmap);

			return bitmap;
		}

		/// <summary>
		/// Returns a grayscale copy: an image already in identity-gray 8-bit form is cloned, and
		/// anything else is normalized to 24-bit RGB and each pixel is reduced to its luma.
		/// </summary>
		public static unsafe Bitmap Create8BppIndexedGrayBitmap(Bitmap source)
		{
			if (IsImage8BppIndexedGray(source))
				return (Bitmap)source.Clone();

			Bitmap blendedResult = new Bitmap(source.Width, source.Height, PixelFormat.Format8bppIndexed);

			ColorPalette palette = blendedResult.Palette;
			for (Int32 i = 0; i < 256; ++i)
			{
				palette.Entries[i] = Color.FromArgb(i, i, i);
			}
			blendedResult.Palette = palette;

			// Going through a 24-bit copy gives a fixed 3-byte-per-pixel layout whatever the
			// source format; the temporary copy is disposed once the loop ends.
			using (Bitmap source24Bpp = Create24BppRgbBitmap(source))
			{
				BitmapData sourceData = source24Bpp.LockBits(new Rectangle(Point.Empty, source24Bpp.Size), ImageLockMode.ReadWrite, source24Bpp.PixelFormat);
				BitmapData destData = blendedResult.LockBits(new Rectangle(Point.Empty, blendedResult.Size), ImageLockMode.ReadWrite, blendedResult.PixelFormat);

				Byte* srcRow = (Byte*)(void*)sourceData.Scan0;
				Byte* dstRow = (Byte*)(void*)destData.Scan0;

				for (Int32 totalY = 0; totalY < sourceData.Height; totalY++)
				{
					//Copy the pixel data from the source image to the result image
					for (Int32 totalX = 0, srcPixOffset = 0; totalX < sourceData.Width; totalX++, srcPixOffset += 3)
					{
						// GDI+ stores 24-bit pixels as B, G, R, so offset +2 is red; the BT.601
						// weights sum to 1, which keeps the result within 0 to 255. Example: pure
						// red 255 gives 0.299 * 255 = 76.245, truncated to 76.
						dstRow[totalX] = (Byte)((0.299 * srcRow[srcPixOffset + 2]) + (0.587 * srcRow[srcPixOffset + 1]) + (0.114 * srcRow[srcPixOffset]));
					}

					//Move to the next line in both of the images
					srcRow += sourceData.Stride;
					// Strides include row padding and differ between the 3-byte and 1-byte images,
					// so each pointer advances by its own stride, not by the width.
					dstRow += destData.Stride;
				}

				source24Bpp.UnlockBits(sourceData);
				blendedResult.UnlockBits(destData);
			}

			return blendedResult;
		}

		/// <summary>
		/// Returns a 24-bit RGB copy; any other format is redrawn onto a new 24-bit bitmap with
		/// Graphics, so indexed and alpha formats end up as plain 3-byte pixels.
		/// </summary>
		public static Bitmap Create24BppRgbBitmap(Bitmap source)
		{
			if (source.PixelFormat == PixelFormat.Format24bppRgb)
				return (Bitmap)source.Clone();

			Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);

			using (Graphics resultGraphics = Graphics.FromImage(result))
			{
				// Passing an explicit width and height makes the drawing fill the target pixel for
				// pixel, even when the source's resolution differs from the target's.
				resultGraphics.DrawImage(source, 0, 0, result.Width, result.Height);
			}

			return result;
		}

		/// <summary>
		/// Loads an image file into a bitmap that holds no lock on the file.
		/// </summary>
		public static Bitmap LoadBitmapFromFile(String filename)
		{
			// TIFFs bypass GDI+ and are decoded by LoadTiffFromFile, which already returns a
			// detached copy.
			if (IsTiffFile(filename))
				return LoadTiffFromFile(filename);

			Bitmap loadedBitmap = new Bitmap(filename);
			// On Windows NT 6.1, 8-bit indexed JPEG or TIFF images decoded by GDI+ are discarded
			// and reloaded through the WPF helper assembly.
			if (IsWpfLoadRequired(loadedBitmap))
			{
				loadedBitmap.Dispose();

				loadedBitmap = LoadBitmapFromFileWpf(filename);
			}

			// This will copy the image and discard the file lock.
			Bitmap loadedBitmap2 = CopyBitmap(loadedBitmap);

			// Disposing the file-backed bitmap releases the file; the copy keeps its own pixel
			// buffer.
			loadedBitmap.Dispose();

			return loadedBitmap2;
		}

		/// <summary>
		/// Decodes an in-memory image and returns a copy detached from the stream behind the
		/// decoded bitmap.
		/// </summary>
		public static Bitmap LoadBitmapFromBytes(Byte[] bytes)
		{
			Bitmap loadedBitmap;

			// A MemoryStream is not disposed because: http://msdn.microsoft.com/en-us/library/ms149520.aspx

			// Equal to Bitmap.FromFile, this locks the stream unless it is parsed to a new image.
			loadedBitmap = new Bitmap(new MemoryStream(bytes));

			// This will copy the image and discard the file lock.
			Bitmap loadedBitmap2 = CopyBitmap(loadedBitmap);

			// The original bitmap, still tied to its MemoryStream, is released only after its
			// pixels have been copied.
			loadedBitmap.Dispose();

			return loadedBitmap2;
		}

		/// <summary>
		/// Makes a pixel-for-pixel copy of the same size and format by copying locked rows one at a
		/// time, and carries the palette over when the source has one.
		/// </summary>
		public static unsafe Bitmap CopyBitmap(Bitmap src)
		{
			Bitmap result = new Bitmap(src.Width, src.Height, src.PixelFormat);

			// Non-indexed formats report an empty palette, so only indexed images get a palette
			// assigned.
			if (src.Palette.Entries.Length > 0)
				result.Palette = src.Palette;

			// Both bitmaps are locked in the source's own pixel format, so no conversion takes
			// place and rows are copied byte for byte.
			BitmapData sourceData = src.LockBits(new Rectangle(Point.Empty, src.Size), ImageLockMode.ReadWrite, src.PixelFormat);
			BitmapData destData = result.LockBits(new Rectangle(Point.Empty, result.Size), ImageLockMode.ReadWrite, result.PixelFormat);

			Byte* srcRow = (Byte*)(void*)sourceData.Scan0;
			Byte* dstRow = (Byte*)(void*)destData.Scan0;

			// The platform test only picks the native copy routine; both branches run the same
			// row-by-row copy.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// Copy the bitmap (Only RtlMoveMemory checks if fast copy can be done)
				for (Int32 i = 0; i < sourceData.Height; ++i)
				{
					// Each call copies a whole padded row of destData.Stride bytes.
					MoveMemory(dstRow, srcRow, destData.Stride);

					//Move to the next line in both of the images
					srcRow += sourceData.Stride;
					dstRow += destData.Stride;
				}
			}
			else
			{
				for (Int32 i = 0; i < sourceData.Height; ++i)
				{

					memmove(dstRow, srcRow, destData.Stride);

					//Move to the next line in both of the images
					srcRow += sourceData.Stride;
					dstRow += destData.Stride;
				}
			}

			// Both locks must be released before either bitmap is drawn, saved or locked again.
			src.UnlockBits(sourceData);
			result.UnlockBits(destData);

			return result;
		}

		/// <summary>
		/// Copies the pixel bytes of an 8-bit bitmap into unmanaged memory at dst, packing each row
		/// to exactly Width bytes, so dst must hold Width * Height bytes.
		/// </summary>
		public static unsafe void Copy8BppIndexedGrayBitmap(Bitmap src, IntPtr dst)
		{
			BitmapData sourceData = src.LockBits(new Rectangle(Point.Empty, src.Size), ImageLockMode.ReadWrite, src.PixelFormat);

			Byte* srcRow = (Byte*)(void*)sourceData.Scan0;
			Byte* dstRow = (Byte*)(void*)dst;

			// Copy the bitmap
			for (Int32 i = 0; i < src.Height; ++i)
			{
				for (Int32 t = 0; t < src.Width; t++)
					dstRow[t] = srcRow[t];

				//Move to the next line in both of the images
				srcRow += sourceData.Stride;
				// The destination has no padding, so it advances by the width while the source
				// moves by its stride. Example: width 10 with stride 12 skips 2 padding bytes per
				// source row.
				dstRow += src.Width;
			}

			src.UnlockBits(sourceData);
		}

		/// <summary>
		/// Same packing, but into a managed array, staged through a temporary unmanaged buffer.
		/// </summary>
		public static unsafe void Copy8BppIndexedGrayBitmap(Bitmap src, Byte[] dst)
		{
			// The row copies go into this unmanaged buffer, which is then moved into dst in one
			// block and freed.
			IntPtr unmanagedDest = Marshal.AllocHGlobal(dst.Length);

			BitmapData sourceData = src.LockBits(new Rectangle(Point.Empty, src.Size), ImageLockMode.ReadWrite, src.PixelFormat);

			Byte* srcRow = (Byte*)(void*)sourceData.Scan0;
			Byte* dstRow = (Byte*)(void*)unmanagedDest;

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// Copy the bitmap (Only RtlMoveMemory checks if fast copy can be done)
				for (Int32 i = 0; i < src.Height; ++i)
				{
					MoveMemory(dstRow, srcRow, src.Width);

					//Move to the next line in both of the images
					srcRow += sourceData.Stride;
					dstRow += src.Width;
				}
			}
			else
			{
				for (Int32 i = 0; i < src.Height; ++i)
				{

					memmove(dstRow, srcRow, src.Width);

					//Move to the next line in both of the images
					srcRow += sourceData.Stride;
					dstRow += src.Width;
				}
			}

			src.UnlockBits(sourceData);

			// The packed buffer is copied into the managed array only after the source is
			// unlocked, and it is freed right after that copy.
			Marshal.Copy(unmanagedDest, dst, 0, dst.Length);
			Marshal.FreeHGlobal(unmanagedDest);
		}

		/// <summary>
		/// The reverse of the previous method: unpacks a tightly packed byte array, Width bytes per
		/// row, into the locked rows of an 8-bit bitmap.
		/// </summary>
		public static unsafe void Copy8BppIndexedGrayBitmap(Byte[] src, Bitmap dst)
		{
			IntPtr unmanagedSource = Marshal.AllocHGlobal(src.Length);

			// The managed bytes are first copied into unmanaged memory so the native move routines
			// can read them through a pointer.
			Marshal.Copy(src, 0, unmanagedSource, src.Length);

			BitmapData destData = dst.LockBits(new Rectangle(Point.Empty, dst.Size), ImageLockMode.ReadWrite, dst.PixelFormat);

			Byte* srcRow = (Byte*)(void*)unmanagedSource;
			Byte* dstRow = (Byte*)(void*)destData.Scan0;

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// Copy the bitmap (Only RtlMoveMemory checks if fast copy can be done)
				for (Int32 i = 0; i < destData.Height; ++i)
				{
					// destData.Width bytes is one byte per pixel for the 8-bit target; the
					// bitmap's row padding is left untouched.
					MoveMemory(dstRow, srcRow, destData.Width);

					//Move to the next line in both of the images
					srcRow += dst.Width;
					// Source rows are packed, so that pointer advances by the width, while
					// destination rows advance by the padded stride.
					dstRow += destData.Stride;
				}
			}
			else
			{
				for (Int32 i = 0; i < destData.Height; ++i)
				{

					memmove(dstRow, srcRow, destData.Width);

					//Move to the next line in both of the images
					srcRow += dst.Width;
					dstRow += destData.Stride;
				}
			}

			dst.UnlockBits(destData);

			// The staging buffer is freed after the bitmap has been unlocked.
			Marshal.FreeHGlobal(unmanagedSource);
		}

		/// <summary>
		/// Fits imageSize inside thumbnailSize while keeping the aspect ratio: the side with the
		/// larger shrink ratio is pinned to the box, and the other side is divided by that same
		/// ratio.
		/// </summary>
		public static Size CalculateThumbnailSize(Size imageSize, Size thumbnailSize)
		{
			Int32 thumbWidth = thumbnailSize.Width, thumbHeight = thumbnailSize.Height;

			// Example: 1000x500 into 320x240 gives ratioX 3.125 and ratioY about 2.083, so the
			// height becomes 500 / 3.125 = 160 and the result is 320x160; 600x800 gives ratioY
			// about 3.333, so the width is 600 / 3.333 = 180 and the result is 180x240.
			Single ratioX = (Single)imageSize.Width / thumbnailSize.Width, ratioY = (Single)imageSize.Height / thumbnailSize.Height;

			// Decide which side the image thumbnail should be resized by.
			if (ratioX > ratioY)
			{
				// The image thumbnail should be resized by the height.
				thumbHeight = (Int32)(imageSize.Height / ratioX);
			}
			else
			{
				// The image thumbnail should be resized by the width.
				thumbWidth = (Int32)(imageSize.Width / ratioY);
			}

			// The scaled side was truncated toward zero by the Int32 cast.
			return new Size(thumbWidth, thumbHeight);
		}

		/// <summary>
		/// Stretches the bitmap to exactly thumbSize on a 24-bit canvas, then optionally converts
		/// it to the identity-gray 8-bit format.
		/// </summary>
		public static Bitmap CreateThumbnail(Bitmap bitmap, Size thumbSize, Boolean grayscale)
		{
			Bitmap large = new Bitmap(thumbSize.Width, thumbSize.Height, PixelFormat.Format24bppRgb);

			using (Graphics graphics = Graphics.FromImage(large))
			{
				graphics.DrawImage(bitmap, 0, 0, thumbSize.Width, thumbSize.Height);
			}

			if (grayscale)
			{
				// The conversion returns a new bitmap, so the 24-bit intermediate is disposed and
				// only the gray one is returned.
				Bitmap thumbnail = Create8BppIndexedGrayBitmap(large);

				large.Dispose();

				return thumbnail;
			}

			return large;
		}

		/// <summary>
		/// Re-encodes the bitmap as PNG, in gray or 24-bit RGB, and returns the bytes with the sRGB
		/// chunk removed.
		/// </summary>
		public static Byte[] SanitizePreviewBitmap(Bitmap bitmap, Boolean createGrayscale)
		{
			Byte[] cache;

			// Both Create methods return a new bitmap or a clone, so disposing sanitized never
			// touches the caller's bitmap.
			using (Bitmap sanitized = createGrayscale ? Create8BppIndexedGrayBitmap(bitmap) : Create24BppRgbBitmap(bitmap))
			using (MemoryStream ms = new MemoryStream())
			{
				sanitized.Save(ms, ImageFormat.Png);

				cache = StripPngSrgb(ms);
			}

			return cache;
		}

		/// <summary>
		/// Produces two encodings: index 0 holds the full-size processed image and index 1 a
		/// thumbnail fitted within 320x240, both chosen by the same format rules.
		/// </summary>
		public static Byte[][] SanitizeBitmap(Bitmap bitmap, SanitizeSettings settings)
		{
			Byte[][] cache = new Byte[2][];

			using (Bitmap sanitized = settings.CreateGrayscale ? Create8BppIndexedGrayBitmap(bitmap) : Create24BppRgbBitmap(bitmap))
			{
				// Filters run only on the gray image, in the fixed order gamma, pre-median,
				// unsharp mask, post-median, and the encoding below reads sanitized after all of
				// them.
				if (settings.CreateGrayscale)
				{
					// GammaAmount is treated as a percentage; for example, 120 is passed on as
					// 1.2.
					if (settings.ApplyGamma)
						Imaging.Gamma(sanitized, settings.GammaAmount / 100.0d);

					if (settings.ApplyPreMedian)
						Imaging.Median(sanitized, settings.PreMedianRadius);

					if (settings.ApplyUnsharpMask)
						Imaging.UnsharpMask(sanitized, settings.UnsharpMaskRadius, settings.UnsharpMaskAmount);

					if (settings.ApplyPostMedian)
						Imaging.Median(sanitized, settings.PostMedianRadius);
				}

				using (MemoryStream ms = new MemoryStream())
				{
					// Gray output is JPEG at the configured quality when ForceJpeg is set,
					// otherwise PNG without sRGB; colour output always uses the default JPEG
					// encoder.
					if (settings.CreateGrayscale && settings.ForceJpeg)
					{
						// First throws if no JPEG encoder is installed; the quality setting needs
						// the Save overload that takes an ImageCodecInfo.
						ImageCodecInfo imageEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

						EncoderParameters encoderParameters = new EncoderParameters(1);
						EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (Int64)settings.GrayscaleJpegQuality);
						encoderParameters.Param[0] = encoderParameter;

						sanitized.Save(ms, imageEncoder, encoderParameters);
						cache[0] = ms.ToArray();
					}
					else if (settings.CreateGrayscale)
					{
						// PNG IHDR, IDAT, IEND chunks are all CRC32 verified.
						// http://en.wikipedia.org/wiki/Portable_Network_Graphics

						// Save the raw data and remove the sRGB chunk with it's CRC32 checksum only
						// without recalculating the checksum this results in a broken PNG!
						sanitized.Save(ms, ImageFormat.Png);

						cache[0] = StripPngSrgb(ms);
					}
					else
					{
						sanitized.Save(ms, ImageFormat.Jpeg);
						cache[0] = ms.ToArray();
					}
				}

				// The thumbnail is made from the filtered image, so it shows the same processing,
				// and it goes through the same three-way format choice.
				using (Bitmap thumbnail = CreateThumbnail(sanitized, CalculateThumbnailSize(sanitized.Size, new Size(320, 240)), settings.CreateGrayscale))
				using (MemoryStream ms = new MemoryStream())
				{
					if (settings.CreateGrayscale && settings.ForceJpeg)
					{
						ImageCodecInfo imageEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

						EncoderParameters encoderParameters = new EncoderParameters(1);
						EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (Int64)settings.GrayscaleJpegQuality);
						encoderParameters.Param[0] = encoderParameter;

						thumbnail.Save(ms, imageEncoder, encoderParameters);
						cache[1] = ms.ToArray();
					}
					else if (settings.CreateGrayscale)
					{
						thumbnail.Save(ms, ImageFormat.Png);

						cache[1] = StripPngSrgb(ms);
					}
					else
					{
						thumbnail.Save(ms, ImageFormat.Jpeg);
						cache[1] = ms.ToArray();
					}
				}
			}

			return cache;
		}

		/// <summary>
		/// Like SanitizeBitmap but with no filters: isJpeg picks JPEG (gray at a fixed quality of
		/// 96, colour with default settings) or stripped PNG, for both the image and its thumbnail
		/// bounded by 320x240.
		/// </summary>
		public static Byte[][] SanitizeRecoveryBitmap(Bitmap bitmap, Boolean createGrayscale, Boolean isJpeg)
		{
			Byte[][] cache = new Byte[2][];

			using (Bitmap sanitized = createGrayscale ? Create8BppIndexedGrayBitmap(bitmap) : Create24BppRgbBitmap(bitmap))
			{
				using (MemoryStream ms = new MemoryStream())
				{
					// Unlike SanitizeBitmap, PNG is used here for colour images too whenever
					// isJpeg is false.
					if (isJpeg)
					{
						if (createGrayscale)
						{
							ImageCodecInfo imageEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

							EncoderParameters encoderParameters = new EncoderParameters(1);
							EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 96L);
							encoderParameters.Param[0] = encoderParameter;

							sanitized.Save(ms, imageEncoder, encoderParameters);
							cache[0] = ms.ToArray();
						}
						else
						{
							sanitized.Save(ms, ImageFormat.Jpeg);
							cache[0] = ms.ToArray();
						}
					}
					else
					{
						// PNG IHDR, IDAT, IEND chunks are all CRC32 verified.
						// http://en.wikipedia.org/wiki/Portable_Network_Graphics

						// Save the raw data and remove the sRGB chunk with it's CRC32 checksum only
						// without recalculating the checksum this results in a broken PNG!
						sanitized.Save(ms, ImageFormat.Png);

						cache[0] = StripPngSrgb(ms);
					}
				}

				using (Bitmap thumbnail = CreateThumbnail(sanitized, CalculateThumbnailSize(sanitized.Size, new Size(320, 240)), createGrayscale))
				using (MemoryStream ms = new MemoryStream())
				{
					if (isJpeg)
					{
						if (createGrayscale)
						{
							ImageCodecInfo imageEncoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

							EncoderParameters encoderParameters = new EncoderParameters(1);
							EncoderParameter encoderParameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 96L);
							encoderParameters.Param[0] = encoderParameter;

							thumbnail.Save(ms, imageEncoder, encoderParameters);
							cache[1] = ms.ToArray();
						}
						else
						{
							thumbnail.Save(ms, ImageFormat.Jpeg);
							cache[1] = ms.ToArray();
						}
					}
					else
					{
						thumbnail.Save(ms, ImageFormat.Png);

						cache[1] = StripPngSrgb(ms);
					}
				}
			}

			return cache;
		}

		/// <summary>
		/// Recognizes 3D model data by signature: a PLY header, ASCII STL text starting with
		/// "solid", or binary STL whose length equals 84 plus 50 times the count read at offset 80.
		/// Example: a count of 2 matches exactly 84 + 100 = 184 bytes.
		/// </summary>
		public static Boolean IsModelFile(Byte[] model)
		{
			if (model[0] == 'p' && model[1] == 'l' && model[2] == 'y')
				return true;
			else if (model.Length >= 5 && Encoding.ASCII.GetString(model, 0, 5) == "solid")
				return true;
			else
			{
				// Vertices * 50 (Triangle Normal Vector (3 float = 12 bytes) + Triangle Vertices (9 floats = 36 bytes) + Attribute (2 bytes)) + Header (80) + Faces (4)
				if (model.Length >= 84 && model.Length == (84u + (BitConverter.ToUInt32(model, 80) * 50u)))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true when the DICOM marker follows the 128-byte preamble; a file shorter than
		/// 132 bytes leaves zeros in the buffer and returns false, and any I/O exception also
		/// returns false.
		/// </summary>
		public static Boolean IsVolumeFile(String path)
		{
			try
			{
				Byte[] bytes = new Byte[132];

				using (FileStream stream = File.OpenRead(path))
				{
					// A single Read call; any bytes it does not fill stay zero and cannot match
					// the marker.
					stream.Read(bytes, 0, bytes.Length);
				}

				// "DICM"
				if (bytes[128] == 0x44 && bytes[129] == 0x49 && bytes[130] == 0x43 && bytes[131] == 0x4D)
					return true;
			}
			catch
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Checks for the JPEG start-of-image marker followed by the first segment's marker byte;
		/// the array must hold at least three bytes.
		/// </summary>
		public static Boolean IsJpegFile(byte[] image)
		{
			return image[0] == 0xFF && image[1] == 0xD8 && image[2] == 0xFF;
		}

		/// <summary>
		/// True only for 8-bit indexed images whose first 256 palette entries are exactly the
		/// identity gray ramp this class creates; any other gray palette is rejected.
		/// </summary>
		public static Boolean IsImage8BppIndexedGray(Bitmap bitmap)
		{
			if (bitmap.PixelFormat != PixelFormat.Format8bppIndexed)
				return false;

			ColorPalette palette = bitmap.Palette;
			if (palette.Entries.Length < 256)
				return false;

			for (Int32 i = 0; i < 256; ++i)
			{
				// A single mismatching entry ends the check.
				if (palette.Entries[i] != Color.FromArgb(i, i, i))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Tests whether every pixel has equal blue, green and red bytes; 8-bit images defer to the
		/// palette check, and any format other than 8-bit indexed, 24-bit RGB or 32-bit RGB/ARGB
		/// throws.
		/// </summary>
		public static unsafe Boolean IsImageGray(Bitmap bitmap)
		{
			if (bitmap.PixelFormat != PixelFormat.Format8bppIndexed && bitmap.PixelFormat != PixelFormat.Format24bppRgb
				&& bitmap.PixelFormat != PixelFormat.Format32bppArgb && bitmap.PixelFormat != PixelFormat.Format32bppRgb)
				throw new Exception("Unsupported pixel format!");

			if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
				return IsImage8BppIndexedGray(bitmap);

			// 32-bit pixels take 4 bytes, and the comparison ignores the fourth byte.
			Int32 stepIncrement = bitmap.PixelFormat == PixelFormat.Format24bppRgb ? 3 : 4;

			Boolean isGray = true;
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, bitmap.PixelFormat);

			Byte* row = (Byte*)(void*)bitmapData.Scan0;
			// Having isGray in the row condition stops the scan after the first coloured pixel,
			// since the inner break only leaves the current row.
			for (Int32 totalY = 0; isGray && totalY < bitmapData.Height; totalY++)
			{
				for (Int32 totalX = 0, step = 0; totalX < bitmapData.Width; totalX++, step += stepIncrement)
				{
					if (row[step] != row[step + 1] || row[step] != row[step + 2])
					{
						isGray = false;
						break;
					}
				}

				row += bitmapData.Stride;
			}

			// Unlocking also runs after an early stop, so the bitmap is never left locked on a
			// normal return.
			bitmap.UnlockBits(bitmapData);

			return isGray;
		}

		/// <summary>
		/// Reads the 4-byte TIFF header: byte order "MM" (big-endian) or "II" (little-endian),
		/// followed by the value 42 stored in that order; files shorter than 4 bytes return false.
		/// </summary>
		public static Boolean IsTiffFile(String filename)
		{
			Byte[] buffer = new Byte[4];

			// The using covers only the read, so the stream is closed before the comparisons.
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				if (fs.Read(buffer, 0, buffer.Length) != 4)
					return false;

			if (buffer[0] == 'M' && buffer[1] == 'M')
				return buffer[2] == 0 && buffer[3] == 42;
			else if (buffer[0] == 'I' && buffer[1] == 'I')
				return buffer[2] == 42 && buffer[3] == 0;

			return false;
		}

		/// <summary>
		/// Decodes the TIFF's first directory according to its bits per pixel into 8-bit gray,
		/// 24-bit RGB or 32-bit ARGB, and returns a copy made by CopyBitmap.
		/// </summary>
		public static unsafe Bitmap LoadTiffFromFile(String filename)
		{
			Bitmap result;

			using (Tiff image = Tiff.Open(filename, "r"))
			{
				Int32 imageWidth = image.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				Int32 imageHeight = image.GetField(TiffTag.IMAGELENGTH)[0].ToInt();

				Int16 bitsPerSample = image.GetField(TiffTag.BITSPERSAMPLE)[0].ToShort();
				Int16 samplesPerPixel = image.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToShort();

				// Only totals of 8, 16, 24 and 32 are handled; for example, 8 bits by 3 samples
				// gives 24 and takes the RGB branch, while 1-bit images throw.
				Int32 bitsPerPixel = bitsPerSample * samplesPerPixel;

				if (bitsPerPixel == 8)
				{
					Int32 scanlineSize = image.ScanlineSize();

					Byte[] scanline = new Byte[scanlineSize];
					result = new Bitmap(imageWidth, imageHeight, PixelFormat.Format8bppIndexed);

					// Copies at most the smaller of the scanline size and the width, one byte per
					// pixel.
					Int32 copyLength = Math.Min(scanlineSize, imageWidth);

					ColorPalette palette = result.Palette;
					for (Int32 i = 0; i < 256; ++i)
					{
						palette.Entries[i] = Color.FromArgb(i, i, i);
					}
					result.Palette = palette;

					BitmapData bitmapData = result.LockBits(new Rectangle(Point.Empty, result.Size), ImageLockMode.ReadWrite, result.PixelFormat);

					Byte* row = (Byte*)(void*)bitmapData.Scan0;

					// Read the image data line by line and write it to the bitmap.
					for (Int32 y = 0; y < bitmapData.Height; y++)
					{
						// Each row is read by its index and copied into the matching bitmap row,
						// where the palette shows the values as gray levels.
						image.ReadScanline(scanline, y);

						for (Int32 i = 0; i < copyLength; i++)
						{
							row[i] = scanline[i];
						}

						row += bitmapData.Stride;
					}

					result.UnlockBits(bitmapData);
				}
				else if (bitsPerPixel == 16)
				{
					// 16-bit data is read whole into memory first because the scaling divisor
					// depends on the maximum over all pixels.
					Byte[] scanline = new Byte[image.ScanlineSize()];
					UInt16[] pixels = new UInt16[imageWidth * imageHeight];

					UInt16 maxValue = 0;

					for (Int32 y = 0; y < imageHeight; y++)
					{
						image.ReadScanline(scanline, y);

						for (Int32 x = 0; x < imageWidth; x++)
						{
							// Samples are decoded with BitConverter from byte offset x * 2 of the
							// scanline.
							pixels[x + (y * imageWidth)] = BitConverter.ToUInt16(scanline, x * 2);
							maxValue = Math.Max(pixels[x + (y * imageWidth)], maxValue);
						}
					}

					Int32 divisor;
					// The divisor maps the data's range into 0 to 255: a maximum up to 255 keeps
					// values as they are, up to 4095 divides by 16, and anything larger divides by
					// 256. Example: a maximum of 4000 gives divisor 16, so 4000 becomes 250; a
					// maximum of 60000 gives 256, so 60000 becomes 234.
					if (maxValue <= 255)
						divisor = 1;
					else if (maxValue <= 4095)
						divisor = 16;
					else
						divisor = 256;

					result = new Bitmap(imageWidth, imageHeight, PixelFormat.Format8bppIndexed);

					ColorPalette palette = result.Palette;
					for (Int32 i = 0; i < 256; ++i)
					{
						palette.Entries[i] = Color.FromArgb(i, i, i);
					}
					result.Palette = palette;

					BitmapData bitmapData = result.LockBits(new Rectangle(Point.Empty, result.Size), ImageLockMode.ReadWrite, result.PixelFormat);

					Byte* row = (Byte*)(void*)bitmapData.Scan0;
					for (Int32 totalY = 0; totalY < bitmapData.Height; totalY++)
					{
						for (Int32 x = 0; x < imageWidth; x++)
						{
							row[x] = (Byte)(pixels[x + (totalY * imageWidth)] / divisor);
						}

						row += bitmapData.Stride;
					}

					result.UnlockBits(bitmapData);
				}
				else if (bitsPerPixel == 24)
				{
					Int32[] raster = new Int32[imageHeight * imageWidth];
					// A false return from the reader becomes an exception, and no bitmap is
					// created in that case.
					if (!image.ReadRGBAImage(imageWidth, imageHeight, raster))
						throw new Exception("Could not read the tiff raster information.");

					result = new Bitmap(imageWidth, imageHeight, PixelFormat.Format24bppRgb);

					BitmapData bitmapData = result.LockBits(new Rectangle(Point.Empty, result.Size), ImageLockMode.ReadWrite, result.PixelFormat);

					Byte* row = (Byte*)(void*)bitmapData.Scan0;
					for (Int32 totalY = 0; totalY < bitmapData.Height; totalY++)
					{
						// ReadRGBAImage fills the raster starting from the bottom row, so bitmap
						// row totalY comes from raster row imageHeight - totalY - 1.
						Int32 ri = (imageHeight - totalY - 1) * imageWidth;

						for (Int32 x = 0, j = 0; x < bitmapData.Width; x++)
						{
							Int32 pixel = raster[ri++];
							// Channels are unpacked from each packed raster value and written in
							// GDI+ byte order B, G, R.
							row[j++] = (Byte)Tiff.GetB(pixel);
							row[j++] = (Byte)Tiff.GetG(pixel);
							row[j++] = (Byte)Tiff.GetR(pixel);
						}

						row += bitmapData.Stride;
					}

					result.UnlockBits(bitmapData);
				}
				else if (bitsPerPixel == 32)
				{
					Int32[] raster = new Int32[imageHeight * imageWidth];
					if (!image.ReadRGBAImage(imageWidth, imageHeight, raster))
						throw new Exception("Could not read the tiff raster information.");

					result = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppArgb);

					BitmapData bitmapData = result.LockBits(new Rectangle(Point.Empty, result.Size), ImageLockMode.ReadWrite, result.PixelFormat);

					Byte* row = (Byte*)(void*)bitmapData.Scan0;
					for (Int32 totalY = 0; totalY < bitmapData.Height; totalY++)
					{
						Int32 ri = (imageHeight - totalY - 1) * imageWidth;

						for (Int32 x = 0, j = 0; x < bitmapData.Width; x++)
						{
							Int32 pixel = raster[ri++];
							row[j++] = (Byte)Tiff.GetB(pixel);
							row[j++] = (Byte)Tiff.GetG(pixel);
							row[j++] = (Byte)Tiff.GetR(pixel);
							// Alpha goes in the fourth byte, matching the B, G, R, A layout of
							// 32-bit ARGB bitmaps.
							row[j++] = (Byte)Tiff.GetA(pixel);
						}

						row += bitmapData.Stride;
					}

					result.UnlockBits(bitmapData);
				}
				else
					throw new Exception(String.Format("Unsupported tiff format. Bits per sample: {0} Samples per pixel: {1}", bitsPerSample, samplesPerPixel));
			}

			// The using has already closed the Tiff handle; the decoded bitmap is copied and then
			// disposed.
			Bitmap transfer = CopyBitmap(result);

			result.Dispose();

			return transfer;
		}

		/// <summary>
		/// True only on Windows NT 6.1 for 8-bit indexed bitmaps that RawFormat reports as decoded
		/// from JPEG or TIFF.
		/// </summary>
		private static Boolean IsWpfLoadRequired(Bitmap src)
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT
					  && Environment.OSVersion.Version.Major == 6
					  && Environment.OSVersion.Version.Minor == 1
					  && src.PixelFormat == PixelFormat.Format8bppIndexed
					  && (src.RawFormat.Guid == ImageFormat.Jpeg.Guid || src.RawFormat.Guid == ImageFormat.Tiff.Guid);
		}

		/// <summary>
		/// Loads WpfBitmapUtility.dll by path at runtime and invokes its public static
		/// LoadBitmapFromFileWpf through reflection; a missing assembly, type or method ends in an
		/// exception from this call.
		/// </summary>
		private static Bitmap LoadBitmapFromFileWpf(String filename)
		{
			return
				(Bitmap)
				Assembly.LoadFrom("WpfBitmapUtility.dll").GetType("WpfBitmapUtility.WpfBitmapHelper").
											GetMethod(
													"LoadBitmapFromFileWpf",
													BindingFlags.Static | BindingFlags.Public)
											.Invoke(null, new Object[] { filename });
		}

		/// <summary>
		/// Returns a copy of the PNG bytes with the first sRGB chunk removed, walking chunks after
		/// the 8-byte signature; the other chunks keep their CRCs, because each CRC covers only its
		/// own chunk type and data.
		/// </summary>
		private static Byte[] StripPngSrgb(MemoryStream input)
		{
			Byte[] buffer = input.ToArray();

			// http://www.w3.org/TR/PNG-Chunks.html
			using (MemoryStream output = new MemoryStream())
			{
				// Write signature
				Int32 position = 8;
				output.Write(buffer, 0, position);

				Byte[] length = new Byte[4];

				// Each chunk is a 4-byte big-endian length, a 4-byte type, the data and a 4-byte
				// CRC, so it spans 12 + length bytes; the loop needs at least those 12 fixed bytes
				// left.
				while (position <= buffer.Length - 12)
				{
					// Reverse read the chunk length
					length[0] = buffer[position];
					length[1] = buffer[position + 1];
					length[2] = buffer[position + 2];
					length[3] = buffer[position + 3];
					// PNG lengths are big-endian, so the bytes are reversed on little-endian
					// machines before BitConverter reads them. Example: 00 00 00 0D reads as 13.
					if (BitConverter.IsLittleEndian)
						Array.Reverse(length);

					// Read the chunk length
					Int32 chunkDataLength = BitConverter.ToInt32(length, 0);

					// http://en.wikipedia.org/wiki/Portable_Network_Graphics#Critical_chunks
					// http://www.w3.org/TR/PNG-Chunks.html#C.sRGB
					if (Encoding.ASCII.GetString(buffer, position + 4, 4) != "sRGB")
					{
						// Chunks other than sRGB are copied whole, including their CRC.
						output.Write(buffer, position, 12 + chunkDataLength);
						position += 12 + chunkDataLength;
					}
					else
					{
						// Skip the sRGB chunk.
						position += 12 + chunkDataLength;
						// After skipping sRGB, the rest of the file is copied in one block and the
						// walk ends, so only the first sRGB chunk is removed.
						output.Write(buffer, position, buffer.Length - position);
						break;
					}
				}

				// Without an sRGB chunk, the output holds the signature and every whole chunk the
				// loop reached.
				return output.ToArray();
			}
		}
	}
}
