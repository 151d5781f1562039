/*
 * Tests the filter library on small 16-bit images made by Image, whose rows are padded to whole
 * dwords, and checks pixels read back through GetPixel, which takes the row first and the column
 * second. The base class gives each test instance its own data folder with an empty Devices
 * folder. WriteDevice puts a device file in that folder, and FilterEngine then reads it by device
 * name. The other tests call codecs, converters and single filters directly.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SolriDor.Common;
using SolriDor.Filters;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// SolriDor.Filters: the filter chain a device builds from its XML file, the TIFF/PNG codecs
    /// of PFImage, and the rules the filters rest on.
    /// </summary>
    [Collection("MelraviaData")]
    public class FiltersTests : MelraviaDataTest
    {
        /// <summary>
        /// The "filters" name gives this class its own temporary data folder, pointed to by the
        /// data-directory variable and deleted in Dispose. The collection attribute keeps the tests
        /// that share that process-wide variable from running in parallel.
        /// </summary>
        public FiltersTests() : base("filters")
        {
        }

        /// <summary>A 16-bit image whose rows are padded to whole dwords (width 7: 8 pixels a row).</summary>
        private static PFImage Image(ushort width, ushort height, Func<int, int, ushort> pixel)
        {
            // Two bytes a pixel, rounded up to dwords: width 7 gives (14 + 3) >> 2 = 4 dwords, 16
            // bytes, room for 8 pixels, so one pad pixel stays zero.
            ushort numLineDWords = (ushort)((width * 2 + 3) >> 2);
            byte[] data = new byte[height * numLineDWords * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    BitConverter.GetBytes(pixel(x, y)).CopyTo(data, y * numLineDWords * 4 + x * 2);
            // Height comes before width here, with no header and the dword count as the row
            // stride.
            return new PFImage(data, 16, 0, height, width, numLineDWords, ImageChromaticity.Monochrome, false);
        }

        private void WriteDevice(string name, string filters)
        {
            // A minimal device of family 500; the filters string adds named Filter sequences,
            // which FilterEngine looks up by device file name.
            File.WriteAllText(Path.Combine(dataDirectory, "Devices", name + ".xml"),
                "<Configuration><Device><Attribute Family=\"500\"/></Device>" + filters + "</Configuration>");
        }

        [Fact]
        public void DeviceFilterSequenceChangesImageAsItsFiltersSay()
        {
            // Two named sequences: the engine below asks for "Default", so the Gamma 200 of
            // "Other" must not appear in the chain.
            WriteDevice("Sensor", "<Filter Name=\"Default\">" +
                "<Filter Name=\"Gamma\" Gamma=\"50\"/>" +
                "<Filter Name=\"Median\" MedianRadius=\"1\"/>" +
                "<Filter Name=\"UnsharpMask\" Radius=\"1\" Amount=\"100\" Threshold=\"1\"/>" +
                "</Filter><Filter Name=\"Other\"><Filter Name=\"Gamma\" Gamma=\"200\"/></Filter>");
            // Columns 0-2 bright, 3-6 dark, one hot pixel at (1, 2).
            PFImage image = Image(7, 6, (x, y) => x == 1 && y == 2 ? (ushort)65535 : x < 3 ? (ushort)16383 : (ushort)4095);

            FilterEngine engine = new FilterEngine("Sensor", "Default");
            // The chain holds the filters of the chosen sequence in file order.
            Assert.Equal(new[] { typeof(GammaCorrectionFilter), typeof(MedianFilter), typeof(UnsharpMaskFilter) },
                engine.Cast<object>().Select(f => f.GetType()));
            engine.ApplyAllFilters(image);

            // Gamma 0.5 with white reference: 65535 - 65535 * sqrt(1 - v / 65535).
            Assert.Equal(8779, image.GetPixel(0, 0));
            // Row 0, column 6 is dark: 4095 gives 1 - 0.0625 = 0.9375, square root 0.968, so 65535
            // - 63455 is about 2080.
            Assert.Equal(2080, image.GetPixel(0, 6));
            // The median removed the hot pixel.
            Assert.Equal(8779, image.GetPixel(2, 1));
            // Unsharp masking steepens the step on both sides of the edge.
            Assert.True(image.GetPixel(3, 2) > 8779);
            Assert.True(image.GetPixel(3, 3) < 2080);

            // The orientation filter devices schedule: a horizontal flip mirrors every row.
            new FlipImageFilterCollection()[FlipImageFilterCollection.Type.HORIZONTAL].ApplyFilter(image);
            // A horizontal flip swaps columns 0 and 6 of a 7-wide row, so row 5 now starts dark
            // and ends bright.
            Assert.Equal(2080, image.GetPixel(5, 0));
            Assert.Equal(8779, image.GetPixel(5, 6));
            // Each pixel holds its row number, so a vertical flip of three rows gives row 0 the
            // value 2 and row 2 the value 0.
            PFImage rows = Image(3, 3, (x, y) => (ushort)y);
            new FlipImageFilterCollection()[FlipImageFilterCollection.Type.VERTICAL].ApplyFilter(rows);
            Assert.Equal(2, rows.GetPixel(0, 1));
            Assert.Equal(0, rows.GetPixel(2, 1));
        }

        [Fact]
        public void TiffWrittenAndReadBackIsIdentical()
        {
            // The largest value, 6 * 9000 + 4 * 1777 = 61108, still fits in 16 bits.
            PFImage image = Image(7, 5, (x, y) => (ushort)(x * 9000 + y * 1777));
            using (MemoryStream stream = new MemoryStream())
            {
                image.SaveToTiff(stream, 10416, 10416);
                stream.Position = 0;
                PFImage read = new PFImage(stream, "TIFF");
                Assert.Equal(ImageMode.Image16bit, read.Mode);
                Assert.Equal(image.Size.W, read.Size.W);
                Assert.Equal(image.Size.H, read.Size.H);
                // Every pixel is compared, including the last row and column, so any error in how
                // the row padding is handled shows up.
                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 7; x++)
                        Assert.Equal(image.GetPixel(y, x), read.GetPixel(y, x));
                // The caller's stream stays open, as the devices write several parts to it.
                Assert.True(stream.CanRead);
            }
        }

        [Fact]
        public void LoadFromFileOpensTheFileAsNamed()
        {
            PFImage image = Image(7, 5, (x, y) => (ushort)(x * 9000 + y * 1777));
            string tiff = Path.Combine(dataDirectory, "shot.tif");
            // The same PFImage is saved by path and format name, and LoadFromFile is given the
            // path alone.
            image.SaveToFile(tiff, "TIFF");
            PFImage read = PFImage.LoadFromFile(tiff);
            Assert.Equal(ImageMode.Image16bit, read.Mode);
            Assert.Equal(image.GetPixel(4, 6), read.GetPixel(4, 6));
            string jpeg = Path.Combine(dataDirectory, "shot.jpg");
            // A flat 0x8000 has a zero low byte, so even an 8-bit lossy format can give it back
            // exactly.
            Image(7, 5, (x, y) => 0x8000).SaveToFile(jpeg, "JPG");
            Assert.Equal(0x8000, PFImage.LoadFromFile(jpeg).GetPixel(4, 6));
        }

        [Fact]
        public void PngAndBitmapKeepTheHighByteOfEveryPixel()
        {
            // The high byte is x * 30 + y * 7, which is at most 194; the low byte 0x55 is the part
            // the 8-bit formats lose.
            PFImage image = Image(7, 3, (x, y) => (ushort)((x * 30 + y * 7) << 8 | 0x55));
            using (MemoryStream stream = new MemoryStream())
            {
                image.SaveToPng(stream, 10416, 10416);
                stream.Position = 0;
                PFImage read = new PFImage(stream, "PNG");
                // Row 2, column 6 comes back as 194 << 8 with the low byte cleared.
                Assert.Equal(image.GetPixel(2, 6) & 0xff00, read.GetPixel(2, 6));
            }
            // The last row and column are converted too.
            using (Bitmap bitmap = image.ToBitmap(PixelFormat.Format24bppRgb))
                Assert.Equal(6 * 30 + 2 * 7, bitmap.GetPixel(6, 2).R);
        }

        [Fact]
        public void EightBitTiffOfAnOddWidthLoadsRowByRow()
        {
            // Width 5: 8 bytes a row at 8 bits, 12 at 16 bits.
            byte[] data = new byte[3 * 8];
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 5; x++)
                    data[y * 8 + x] = (byte)(y * 50 + x);
            using (MemoryStream stream = new MemoryStream())
            {
                // At 8 bits, width 5 needs 5 bytes a row, which round up to 2 dwords. The TIFF
                // writer has to step by that stride, not by the width.
                new PFImage(data, 8, 0, 3, 5, 2, ImageChromaticity.Monochrome, false).SaveToTiff(stream, 10416, 10416);
                stream.Position = 0;
                PFImage read = new PFImage(stream, "TIFF");
                // The 8-bit value is read back shifted into the high byte: row 2, column 4 is 104,
                // giving 26624.
                Assert.Equal((2 * 50 + 4) << 8, read.GetPixel(2, 4));
            }
        }

        [Fact]
        public void ResizeByOneDropsAHeaderOf54Bytes()
        {
            PFImage plain = Image(3, 2, (x, y) => (ushort)(1000 + 10 * y + x));
            // The pixel rows are placed after a 54-byte prefix, which the constructor is told
            // about through its header length.
            byte[] data = new byte[54 + plain.Pixels.Length];
            plain.Pixels.CopyTo(data, 54);
            PFImage image = new PFImage(data, 16, 54, 2, 3, plain.NumLineDWords, ImageChromaticity.Monochrome, false);
            image.ResizeImage(2000, 1);
            // After the resize the header is gone and the pixels start at offset 0, yet they keep
            // their values: row 1, column 2 is 1000 + 10 + 2.
            Assert.Equal(0u, image.HeaderLength);
            Assert.Equal(1000, image.GetPixel(0, 0));
            Assert.Equal(1012, image.GetPixel(1, 2));
        }

        [Fact]
        public void BlocksStartAtTheRowAsked()
        {
            // Each pixel's high byte is its row.
            PFImage image = Image(4, 6, (x, y) => (ushort)(y << 8));
            byte[] data = null;
            ushort width = 4, height = 2;
            // A 4x2 block starting at row 4; the passed-in null buffer comes back filled, with one
            // byte per pixel, the high byte.
            image.ToBytes(PixelFormat.Format32bppRgb, ref data, 0, 4, ref width, ref height, false);
            // Rows 4 and 5 each give four bytes holding their row number.
            Assert.Equal(new byte[] { 4, 4, 4, 4, 5, 5, 5, 5 }, data);
            Bitmap bitmap = null;
            image.ToBitmap(PixelFormat.Format32bppRgb, ref bitmap, 1, 4, ref width, ref height, false);
            using (bitmap)
                Assert.Equal(5, bitmap.GetPixel(2, 1).R);
        }

        [Fact]
        public void FilterEngineSkipsUnknownFiltersAndKeepsTen()
        {
            WriteDevice("Many", "<Filter Name=\"Default\"><Filter Name=\"Bogus\" X=\"1\"/>" +
                string.Concat(Enumerable.Repeat("<Filter Name=\"Median\" MedianRadius=\"1\"/>", 11)) + "</Filter>");
            // The unknown "Bogus" entry is skipped, and only ten of the eleven medians are kept.
            Assert.Equal(10, new FilterEngine("Many", "Default").Cast<object>().Count());
            // A file that does not exist gives an empty chain, not an exception.
            Assert.Empty(new FilterEngine("Missing", "Default").Cast<object>());
        }

        [Fact]
        public void RankFiltersPickMinimumMedianAndMaximum()
        {
            // With radius 1 the centre's window covers all nine values, 1 to 9, so the minimum,
            // median and maximum are 1, 5 and 9.
            ushort[] values = { 7, 3, 9, 1, 5, 8, 2, 6, 4 };
            Func<StatisticOrderFilter, ushort> centre = filter =>
            {
                PFImage image = Image(3, 3, (x, y) => values[y * 3 + x]);
                filter.ApplyFilter(image);
                return image.GetPixel(1, 1);
            };
            Assert.Equal(1, centre(new MinimumFilter(1)));
            Assert.Equal(5, centre(new MedianFilter(1)));
            Assert.Equal(9, centre(new MaximumFilter(1)));
        }

        [Fact]
        public void MedianBlemishCorrectionStitchesTheColumnAfterEachFlaggedOne()
        {
            // Column 4 is the flagged one and column 5 is dead, at 0.
            PFImage image = Image(9, 2, (x, y) => x == 5 ? (ushort)0 : (ushort)(1000 + x));
            double[] blemish = new double[9];
            blemish[4] = 1;
            image.Blemishcorrection(blemish, 2, BlemishCorrection.Median);
            // The upper median of columns 3, 4, 6 and 7.
            Assert.Equal(1006, image.GetPixel(1, 5));
            // The flagged column itself keeps its own value.
            Assert.Equal(1004, image.GetPixel(1, 4));
        }

        [Fact]
        public void DefectMaskRepairsAPixelFromTheRingAroundIt()
        {
            // A ramp rising 100 a column, with a dead pixel in the middle: the mean of its 8
            // neighbours.
            PFImage image = Image(5, 5, (x, y) => x == 2 && y == 2 ? (ushort)0 : (ushort)(1000 + 100 * x));
            Rectangle16 defect = new Rectangle16 { X1 = 2, Y1 = 2, X2 = 2, Y2 = 2 };
            new AverageDefectMaskFilter(defect, 1, null, new ArrayList { defect }, new Size16 { W = 5, H = 5 }).ApplyFilter(image);
            // Its neighbours are 1100, 1200 and 1300 above and below, plus 1100 and 1300 beside
            // it: 9600 / 8 = 1200.
            Assert.Equal(1200, image.GetPixel(2, 2));
        }

        [Fact]
        public void BMaskModes3And4RepairADeadRow()
        {
            foreach (int mode in new[] { 3, 4 })
            {
                PFImage image = Image(6, 5, (x, y) => y == 2 ? (ushort)0 : (ushort)(1000 + x));
                new BMask(mode, 2, 2, 1).ApplyFilter(image);
                // Repairing the row leaves the image width unchanged.
                Assert.Equal(6, image.Size.W);
                // Row 2 was all zeros; its column 4 gets back the 1004 its neighbours hold.
                Assert.Equal(1004, image.GetPixel(2, 4));
            }
        }

        [Fact]
        public void DenoiseReplacesABrightPixelNextToTheFirstRow()
        {
            PFImage image = Image(5, 4, (x, y) => x == 1 && y == 1 ? (ushort)1400 : (ushort)1000);
            new DenoiseFilter(1, 1).ApplyFilter(image);
            // A 1400 spike in a flat field of 1000, on row 1, takes its neighbours' value.
            Assert.Equal(1000, image.GetPixel(1, 1));
        }

        [Fact]
        public void SGFilterGainsEachPixelOnceAndKeepsRowEnds()
        {
            PFImage image = Image(6, 4, (x, y) => 1000);
            new SGFilter(0, 0.5, 1).ApplyFilter(image);
            // Row 0, column 2 is changed by the gain, while row 1, column 0 below keeps 1000.
            Assert.NotEqual(1000, image.GetPixel(0, 2));
            Assert.Equal(image.GetPixel(0, 2), image.GetPixel(1, 2));
            // Equal inputs give equal outputs, so a pixel gained twice would differ from its
            // neighbours.
            Assert.Equal(image.GetPixel(0, 2), image.GetPixel(3, 2));
            Assert.Equal(1000, image.GetPixel(1, 0));
        }

        [Fact]
        public void GradFilterFollowsPaddedRowsOfAnOddWidth()
        {
            // A vertical ramp: every row even, so the smoothing keeps each inner pixel.
            PFImage image = Image(15, 15, (x, y) => (ushort)(1000 + 100 * y));
            // Width 15 gives (30 + 3) >> 2 = 8 dwords, 16 pixels, so every row has one pad pixel
            // that the filter must step over.
            PFImage result = new MFP5Filter(0, 0, 0, 50, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0).GradFilter(image, 10);
            for (int y = 3; y < 11; y++)
                for (int x = 3; x < 11; x++)
                    Assert.InRange(result.GetPixel(y, x), 999 + 100 * y, 1000 + 100 * y);
        }

        [Fact]
        public void DarkCurrentIsTheMeanOfTheTwelvePixelsOnEachSideOfTheGap()
        {
            // An 11-pixel gap at columns 14-24 of an even dark level of 100 (pixels are inverted).
            PFImage image = Image(40, 3, (x, y) => 65435);
            double[] left = new double[3], right = new double[3];
            // The gap's end, 25, is the first column after it, so the twelve columns on each side
            // are 2 to 13 and 25 to 36, all inside width 40. One value is returned per row.
            image.EstimateDarkCurrent(14, 25, ref left, ref right);
            Assert.Equal(100, left[1], 6);
            Assert.Equal(100, right[1], 6);
        }
    }
}
