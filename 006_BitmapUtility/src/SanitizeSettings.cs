using System;

namespace BitmapUtility
{
	/// <summary>
	/// What SanitizeBitmap does to an image: grayscale or color output, JPEG or PNG, and the
	/// filters applied to grayscale images, in the order Gamma, PreMedian, UnsharpMask, PostMedian.
	/// </summary>
	public class SanitizeSettings
	{
		public Boolean CreateGrayscale { get; set; }
		public Boolean ForceJpeg { get; set; }
		public Int32 GrayscaleJpegQuality { get; set; } = 96;

		public Boolean ApplyGamma { get; set; }
		public Int32 GammaAmount { get; set; } = 100;
		public Boolean ApplyPreMedian { get; set; }
		public Int32 PreMedianRadius { get; set; } = 3;
		public Boolean ApplyUnsharpMask { get; set; }
		public Int32 UnsharpMaskRadius { get; set; } = 15;
		public Int32 UnsharpMaskAmount { get; set; } = 20;
		public Boolean ApplyPostMedian { get; set; }
		public Int32 PostMedianRadius { get; set; } = 3;
	}
}
