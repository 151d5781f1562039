using System;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Agent.Tests
{
    public class ImagingTests
    {
        private static Image<L8> Ramp(int width, int height) =>
            Image.LoadPixelData<L8>(Enumerable.Range(0, width * height).Select(i => (byte)(i % width * 255 / (width - 1))).ToArray(), width, height);

        [Fact]
        public void SanitizeAppliesTheFiltersAndEncodesByTheSettings()
        {
            using (var ramp = Ramp(64, 48))
            {
                var gamma = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings { CreateGrayscale = true, ApplyGamma = true, GammaAmount = 200 });
                Assert.False(BitmapHelper.IsJpegFile(gamma[0]));
                using (var result = Image.Load<L8>(gamma[0]))
                using (var thumbnail = Image.Load<L8>(gamma[1]))
                {
                    Assert.Equal((64, 48), (result.Width, result.Height));
                    Assert.True(thumbnail.Width <= 320 && thumbnail.Height <= 240);
                    var expected = (byte)Math.Round(255 * Math.Sqrt(ramp[32, 10].PackedValue / 255.0));
                    Assert.Equal(expected, result[32, 10].PackedValue);
                }

                var jpeg = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings { CreateGrayscale = true, ForceJpeg = true });
                Assert.True(BitmapHelper.IsJpegFile(jpeg[0]) && BitmapHelper.IsJpegFile(jpeg[1]));
                var color = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings());
                Assert.True(BitmapHelper.IsJpegFile(color[0]));
            }
        }
    }
}
