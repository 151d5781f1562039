using System;
using System.IO;
using System.Linq;
using System.Text;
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

        [Fact]
        public void TypeChecksTellModelsVolumesJpegsAndTiffsApart()
        {
            var binaryStl = new byte[84 + 2 * 50];
            BitConverter.GetBytes(2u).CopyTo(binaryStl, 80);
            Assert.True(BitmapHelper.IsModelFile(Encoding.ASCII.GetBytes("ply\nformat ascii 1.0")));
            Assert.True(BitmapHelper.IsModelFile(Encoding.ASCII.GetBytes("solid cube")));
            Assert.True(BitmapHelper.IsModelFile(binaryStl));
            Assert.False(BitmapHelper.IsModelFile(binaryStl.Take(150).ToArray()));

            var dicom = Path.GetTempFileName();
            var other = Path.GetTempFileName();
            File.WriteAllBytes(dicom, new byte[128].Concat(Encoding.ASCII.GetBytes("DICM")).ToArray());
            File.WriteAllBytes(other, Encoding.ASCII.GetBytes("II*\0").Concat(new byte[128]).ToArray());
            Assert.True(BitmapHelper.IsVolumeFile(dicom));
            Assert.False(BitmapHelper.IsVolumeFile(other));
            Assert.True(BitmapHelper.IsTiffFile(other));
            Assert.False(BitmapHelper.IsTiffFile(dicom));
            Assert.True(BitmapHelper.IsJpegFile(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }));
            Assert.False(BitmapHelper.IsJpegFile(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
        }

        [Fact]
        public void SixteenBitTiffLoadsScaledToEightBits()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            using (var tiff = Tiff.Open(path, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 4);
                tiff.SetField(TiffTag.IMAGELENGTH, 2);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                for (var y = 0; y < 2; y++)
                {
                    // 12 bit data (maximum 4095) is divided by 16.
                    var row = new ushort[] { 0, 160, 1600, 4095 }.SelectMany(BitConverter.GetBytes).ToArray();
                    tiff.WriteScanline(row, y);
                }
            }

            Assert.True(BitmapHelper.IsTiffFile(path));
            using (var image = BitmapHelper.LoadTiffFromFile(path).CloneAs<L8>())
            {
                Assert.Equal(new byte[] { 0, 10, 100, 255 }, Enumerable.Range(0, 4).Select(x => image[x, 1].PackedValue));
            }
        }
    }
}
