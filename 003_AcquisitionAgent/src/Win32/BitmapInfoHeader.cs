/*
 * Reads an uncompressed packed DIB from unmanaged memory into an ImageSharp image. DibToImage
 * marshals the header and copies the colour table and pixel rows that follow it. It then passes
 * each pixel to ReadPixel, which turns palette indices, 5-5-5 words or BGR bytes into Rgb24.
 * Output rows are always top-down. When every palette entry has equal blue, green and red bytes,
 * the result is narrowed to an 8-bit grayscale image.
 */
using System;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Acquisition_Agent.Win32
{
    /// <summary>
    /// The BITMAPINFOHEADER at the start of a packed DIB (header, colour table, bottom-up rows
    /// padded to four bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        private const int BI_RGB = 0;
        private const int BI_BITFIELDS = 3;

        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;

        /// <summary>
        /// Copies an uncompressed packed DIB (1, 4, 8, 16 (5-5-5), 24 or 32 bits) into an image;
        /// one with only gray palette entries gives an 8-bit grayscale image.
        /// </summary>
        public static Image DibToImage(IntPtr dib)
        {
            var header = Marshal.PtrToStructure<BitmapInfoHeader>(dib);
            // Only BI_RGB (0) and BI_BITFIELDS (3) get past this point; any other compression
            // value throws before memory past the header is read.
            if (header.Compression != BI_RGB && header.Compression != BI_BITFIELDS)
            {
                throw new NotSupportedException($"Compressed DIBs ({header.Compression}) are not supported.");
            }

            var width = header.Width;
            // A positive Height marks bottom-up rows and a negative one top-down rows, so the row
            // count is its absolute value.
            var height = Math.Abs(header.Height);
            var bottomUp = header.Height > 0;
            var bitCount = header.BitCount;
            // Palette size: ClrUsed when it is nonzero, else 2^bitCount. An 8-bit DIB with ClrUsed
            // 0 gets 256 four-byte entries (1024 bytes); depths above 8 get none.
            var paletteSize = bitCount <= 8 ? (header.ClrUsed != 0 ? (int)header.ClrUsed : 1 << bitCount) : 0;
            var palette = new byte[paletteSize * 4];
            // The colour table starts header.Size bytes in, so a header larger than this struct is
            // stepped over by its own declared size.
            Marshal.Copy(dib + (int)header.Size, palette, 0, palette.Length);
            // With BI_BITFIELDS, three DWORD masks (12 bytes) sit between header and pixels; they
            // are stepped over.
            var masks = header.Compression == BI_BITFIELDS ? 12 : 0;
            // Rows are padded to a multiple of 4 bytes. For width 10 at 24 bits: (240 + 31) / 32 =
            // 8, times 4 gives 32 bytes (30 used, 2 padding).
            var stride = ((width * bitCount + 31) / 32) * 4;
            var pixels = new byte[stride * height];
            Marshal.Copy(dib + (int)header.Size + palette.Length + masks, pixels, 0, pixels.Length);

            // Only palette images can be gray. Each entry's blue, green and red bytes must match;
            // the fourth byte is not compared.
            var isGray = paletteSize > 0;
            for (var i = 0; i < paletteSize && isGray; i++)
            {
                isGray = palette[i * 4] == palette[i * 4 + 1] && palette[i * 4 + 1] == palette[i * 4 + 2];
            }

            var rgb = new Rgb24[width * height];
            for (var y = 0; y < height; y++)
            {
                // For bottom-up data, output row y reads stored row height-1-y. With height 3,
                // output row 0 comes from stored row 2.
                var row = (bottomUp ? height - 1 - y : y) * stride;
                for (var x = 0; x < width; x++)
                {
                    rgb[y * width + x] = ReadPixel(pixels, row, x, bitCount, palette);
                }
            }

            if (isGray)
            {
                var gray = new L8[rgb.Length];
                for (var i = 0; i < rgb.Length; i++)
                {
                    // Gray palette entries have R = G = B, so keeping R loses nothing.
                    gray[i] = new L8(rgb[i].R);
                }

                return Image.LoadPixelData(gray, width, height);
            }

            return Image.LoadPixelData(rgb, width, height);
        }

        private static Rgb24 ReadPixel(byte[] pixels, int row, int x, int bitCount, byte[] palette)
        {
            switch (bitCount)
            {
                case 1:
                case 4:
                case 8:
                    var bitOffset = x * bitCount;
                    // The leftmost pixel sits in the high bits of its byte. At 4 bits with x = 3:
                    // bitOffset is 12, the byte is row+1, the shift is 8-4-4 = 0 and the mask is
                    // 0xF, giving the low nibble.
                    var index = (pixels[row + bitOffset / 8] >> (8 - bitCount - bitOffset % 8)) & ((1 << bitCount) - 1);
                    // Palette entries are stored blue, green, red, reserved, hence the reversed
                    // indices.
                    return new Rgb24(palette[index * 4 + 2], palette[index * 4 + 1], palette[index * 4]);
                case 16:
                    var value = pixels[row + x * 2] | (pixels[row + x * 2 + 1] << 8);
                    // A little-endian word with red at bit 10, green at bit 5 and blue at bit 0,
                    // each 5 bits scaled from 0..31 to 0..255. For example, 31 becomes 255 and 16
                    // becomes 131.
                    return new Rgb24((byte)(((value >> 10) & 0x1F) * 255 / 31), (byte)(((value >> 5) & 0x1F) * 255 / 31), (byte)((value & 0x1F) * 255 / 31));
                case 24:
                    // 24-bit pixels are stored blue, green, red.
                    return new Rgb24(pixels[row + x * 3 + 2], pixels[row + x * 3 + 1], pixels[row + x * 3]);
                case 32:
                    // The fourth byte of a 32-bit pixel is ignored.
                    return new Rgb24(pixels[row + x * 4 + 2], pixels[row + x * 4 + 1], pixels[row + x * 4]);
                default:
                    // Depths such as 2 reach this throw only after the buffers above are filled.
                    throw new NotSupportedException($"DIBs of {bitCount} bits per pixel are not supported.");
            }
        }
    }
}
