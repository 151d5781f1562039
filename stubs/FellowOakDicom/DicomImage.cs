// Stand-in for fo-dicom's DicomImage and image managers (fo-dicom is not served): renders the
// uncompressed grayscale pixel data of a DICOM file to a System.Drawing bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;

namespace FellowOakDicom.Imaging
{
    public interface IImage : IDisposable
    {
        T As<T>();
    }

    public interface IImageManager
    {
        IImage CreateImage(int width, int height, byte[] grayPixels);
    }

    public static class ImageExtensions
    {
        public static Bitmap AsClonedBitmap(this IImage image) => (Bitmap)image.As<Bitmap>().Clone();
    }

    /// <summary>Holds the rendered gray levels only; As&lt;T&gt; gives the byte array.</summary>
    public class RawImageManager : IImageManager
    {
        public IImage CreateImage(int width, int height, byte[] grayPixels) => new RawImage(grayPixels);

        private sealed class RawImage : IImage
        {
            private readonly byte[] _pixels;

            public RawImage(byte[] pixels) => _pixels = pixels;

            public T As<T>() => (T)(object)_pixels;

            public void Dispose()
            {
            }
        }
    }

    /// <summary>Renders to a 32 bpp System.Drawing bitmap.</summary>
    public class WinFormsImageManager : IImageManager
    {
        public IImage CreateImage(int width, int height, byte[] grayPixels)
        {
            var argb = new int[width * height];
            for (var i = 0; i < argb.Length; i++)
            {
                argb[i] = unchecked((int)0xFF000000) | (grayPixels[i] << 16) | (grayPixels[i] << 8) | grayPixels[i];
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            for (var y = 0; y < height; y++)
            {
                Marshal.Copy(argb, y * width, data.Scan0 + y * data.Stride, width);
            }

            bitmap.UnlockBits(data);
            return new WinFormsImage(bitmap);
        }

        private sealed class WinFormsImage : IImage
        {
            private readonly Bitmap _bitmap;

            public WinFormsImage(Bitmap bitmap) => _bitmap = bitmap;

            public T As<T>() => (T)(object)_bitmap;

            public void Dispose() => _bitmap.Dispose();
        }
    }

    public class DicomImage
    {
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";

        private readonly DicomDataset _dataset;

        public DicomImage(string fileName)
        {
            _dataset = DicomFile.Open(fileName).Dataset;
        }

        public int Width => _dataset.GetSingleValueOrDefault(DicomTag.Columns, 0);

        public int Height => _dataset.GetSingleValueOrDefault(DicomTag.Rows, 0);

        /// <summary>
        /// Applies the modality rescale, then the window (or the frame's own range when the file
        /// names none) to 8 bit gray; MONOCHROME1 is inverted so that higher values stay darker.
        /// </summary>
        public IImage RenderImage(int frame = 0)
        {
            // Only uncompressed little endian pixel data is rendered here; fo-dicom decodes
            // compressed transfer syntaxes through its codecs.
            if (_dataset.TransferSyntax != ImplicitVRLittleEndian && _dataset.TransferSyntax != ExplicitVRLittleEndian)
            {
                throw new DicomDataException($"Compressed pixel data ({_dataset.TransferSyntax}) is not supported.");
            }

            var photometric = _dataset.GetSingleValueOrDefault(DicomTag.PhotometricInterpretation, "MONOCHROME2");
            // Color images are refused here, while fo-dicom renders RGB and palette color images
            // too.
            if (_dataset.GetSingleValueOrDefault(DicomTag.SamplesPerPixel, 1) != 1 || !photometric.StartsWith("MONOCHROME"))
            {
                throw new DicomDataException($"Only grayscale images are rendered, not {photometric}.");
            }

            int width = Width, height = Height, count = width * height;
            var bitsAllocated = _dataset.GetSingleValueOrDefault(DicomTag.BitsAllocated, 16);
            var bitsStored = _dataset.GetSingleValueOrDefault(DicomTag.BitsStored, bitsAllocated);
            var signed = _dataset.GetSingleValueOrDefault(DicomTag.PixelRepresentation, 0) == 1;
            var bytesPerPixel = bitsAllocated / 8;
            var pixelData = _dataset.GetRawValue(DicomTag.PixelData);
            if (pixelData == null || (bitsAllocated != 8 && bitsAllocated != 16) || pixelData.Length < (frame + 1) * count * bytesPerPixel)
            {
                throw new DicomDataException("The dataset holds no readable pixel data for this frame.");
            }

            var slope = _dataset.GetSingleValueOrDefault(DicomTag.RescaleSlope, 1.0);
            var intercept = _dataset.GetSingleValueOrDefault(DicomTag.RescaleIntercept, 0.0);
            var values = new double[count];
            double min = double.MaxValue, max = double.MinValue;
            for (var i = 0; i < count; i++)
            {
                var offset = (frame * count + i) * bytesPerPixel;
                int raw = bytesPerPixel == 1 ? pixelData[offset] : BitConverter.ToUInt16(pixelData, offset);
                raw &= (1 << bitsStored) - 1;
                if (signed && (raw & (1 << (bitsStored - 1))) != 0)
                {
                    raw -= 1 << bitsStored;
                }

                values[i] = raw * slope + intercept;
                min = Math.Min(min, values[i]);
                max = Math.Max(max, values[i]);
            }

            var center = _dataset.GetValueOrDefault(DicomTag.WindowCenter, 0, (min + max) / 2);
            var windowWidth = _dataset.GetValueOrDefault(DicomTag.WindowWidth, 0, Math.Max(1, max - min));
            var gray = new byte[count];
            for (var i = 0; i < count; i++)
            {
                // This is a plain linear ramp starting at center - width/2 and spanning width,
                // whereas fo-dicom's window follows the DICOM formula with center - 0.5 and width
                // - 1.
                var level = Math.Max(0, Math.Min(255, Math.Round((values[i] - (center - windowWidth / 2)) / windowWidth * 255)));
                gray[i] = (byte)(photometric == "MONOCHROME1" ? 255 - level : level);
            }

            var manager = DicomSetupBuilder.ServiceProvider?.GetService<IImageManager>() ?? new WinFormsImageManager();
            return manager.CreateImage(width, height, gray);
        }
    }
}
