using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BitmapUtility
{
	/// <summary>
	/// Filters for 8 bit grayscale images. The work is done on a plain pixel array (width * height
	/// bytes, no row padding), so the Bitmap forms here and ImageUtility's ImageSharp forms share it.
	/// </summary>
	public static class Imaging
	{
		public static void Gamma(Bitmap bitmap, Double gamma)
		{
			Apply(bitmap, p => Gamma(p, bitmap.Width, bitmap.Height, gamma));
		}

		public static void Median(Bitmap bitmap, Int32 radius)
		{
			Apply(bitmap, p => Median(p, bitmap.Width, bitmap.Height, radius));
		}

		public static void UnsharpMask(Bitmap bitmap, Int32 radius, Int32 amount)
		{
			Apply(bitmap, p => UnsharpMask(p, bitmap.Width, bitmap.Height, radius, amount));
		}

		/// <summary>Gamma above 1 brightens the mid tones: out = 255 * (in / 255) ^ (1 / gamma).</summary>
		public static void Gamma(Byte[] pixels, Int32 width, Int32 height, Double gamma)
		{
			if (gamma <= 0)
				throw new ArgumentOutOfRangeException(nameof(gamma));

			Byte[] table = new Byte[256];
			for (Int32 i = 0; i < 256; i++)
				table[i] = (Byte)Math.Max(0, Math.Min(255, Math.Round(255.0 * Math.Pow(i / 255.0, 1.0 / gamma))));

			for (Int32 i = 0; i < width * height; i++)
				pixels[i] = table[pixels[i]];
		}

		/// <summary>Each pixel becomes the median of the (2 * radius + 1) square around it, clipped at the edges.</summary>
		public static void Median(Byte[] pixels, Int32 width, Int32 height, Int32 radius)
		{
			if (radius < 1)
				return;

			Byte[] source = (Byte[])pixels.Clone();
			Int32[] histogram = new Int32[256];

			for (Int32 y = 0; y < height; y++)
			{
				Int32 top = Math.Max(0, y - radius), bottom = Math.Min(height - 1, y + radius);

				Array.Clear(histogram, 0, histogram.Length);
				Int32 count = 0;
				for (Int32 yy = top; yy <= bottom; yy++)
					for (Int32 xx = 0; xx <= Math.Min(width - 1, radius); xx++, count++)
						histogram[source[yy * width + xx]]++;

				for (Int32 x = 0; x < width; x++)
				{
					if (x > 0)
					{
						// Slide the window one column to the right.
						Int32 leaving = x - radius - 1, entering = x + radius;
						for (Int32 yy = top; yy <= bottom; yy++)
						{
							if (leaving >= 0) { histogram[source[yy * width + leaving]]--; count--; }
							if (entering < width) { histogram[source[yy * width + entering]]++; count++; }
						}
					}

					Int32 half = count / 2, seen = 0, value = 0;
					while ((seen += histogram[value]) <= half)
						value++;
					pixels[y * width + x] = (Byte)value;
				}
			}
		}

		/// <summary>out = in + amount% * (in - box blur of the given radius), clipped to 0..255.</summary>
		public static void UnsharpMask(Byte[] pixels, Int32 width, Int32 height, Int32 radius, Int32 amount)
		{
			if (radius < 1 || amount == 0)
				return;

			// Integral image of the source for constant-time box sums.
			Int64[] sum = new Int64[(width + 1) * (height + 1)];
			for (Int32 y = 0; y < height; y++)
			{
				Int64 row = 0;
				for (Int32 x = 0; x < width; x++)
				{
					row += pixels[y * width + x];
					sum[(y + 1) * (width + 1) + x + 1] = sum[y * (width + 1) + x + 1] + row;
				}
			}

			for (Int32 y = 0; y < height; y++)
			{
				Int32 y0 = Math.Max(0, y - radius), y1 = Math.Min(height - 1, y + radius) + 1;
				for (Int32 x = 0; x < width; x++)
				{
					Int32 x0 = Math.Max(0, x - radius), x1 = Math.Min(width - 1, x + radius) + 1;
					Int64 box = sum[y1 * (width + 1) + x1] - sum[y0 * (width + 1) + x1] - sum[y1 * (width + 1) + x0] + sum[y0 * (width + 1) + x0];
					Double blurred = (Double)box / ((x1 - x0) * (y1 - y0));
					Int32 value = pixels[y * width + x];
					pixels[y * width + x] = (Byte)Math.Max(0, Math.Min(255, Math.Round(value + (value - blurred) * amount / 100.0)));
				}
			}
		}

		private static void Apply(Bitmap bitmap, Action<Byte[]> filter)
		{
			if (!BitmapHelper.IsImage8BppIndexedGray(bitmap))
				throw new ArgumentException("The filters work on 8 bpp grayscale bitmaps only.", nameof(bitmap));

			Byte[] pixels = new Byte[bitmap.Width * bitmap.Height];
			BitmapHelper.Copy8BppIndexedGrayBitmap(bitmap, pixels);
			filter(pixels);
			BitmapHelper.Copy8BppIndexedGrayBitmap(pixels, bitmap);
		}
	}
}
