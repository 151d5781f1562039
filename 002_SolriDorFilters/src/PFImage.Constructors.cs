namespace SolriDor.Filters
{
    using SolriDor.Common;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
#if WPF
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
#endif

    public partial class PFImage : MarshalByRefObject
    {
        public enum ImageOrientation
        {
            TopLeft,
            BottomLeft,
            TopRight,
            BottomRight,
            // Names other parts use: the corner a top-left origin moves to when turned clockwise.
            Rotate0 = TopLeft,
            Rotate90 = TopRight,
            Rotate270 = BottomLeft
        }

#if WPF
        // Built only where WPF exists (define WPF): its signature names a WPF type, and Mono
        // resolves every PFImage constructor's signature when any of them is called.
        public unsafe PFImage(Stream stream, string imgtype, ref BitmapMetadata imageinfo)
        {
            BitmapFrame frame;
            switch (imgtype)
            {
                case "TIFF":
                    frame = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    break;

                case "BMP":
                    frame = new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    break;

                case "PNG":
                    frame = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    break;

                case "JPG":
                    frame = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    break;

                default:
                    throw new ArgumentOutOfRangeException("imgtype", imgtype, "Not supported");
            }
            imageinfo = (BitmapMetadata) frame.Metadata;
            this._chromaticity = ImageChromaticity.Monochrome;
            this._headerLength = 0;
            this._mode = SolriDor.Filters.ImageMode.Image16bit;
            this._numLineDWords = (ushort) ((((frame.PixelWidth * frame.Format.BitsPerPixel) / 8) + 3) >> 2);
            this._size.H = (ushort) frame.PixelHeight;
            this._size.W = (ushort) frame.PixelWidth;
            this.Width = (ushort) frame.PixelWidth;
            this.Height = (ushort) frame.PixelHeight;
            byte[] buffer = null;
            if (frame.PixelHeight > 0xffff)
            {
                throw new ArgumentOutOfRangeException("bitmapFrame.PixelHeight", frame.PixelHeight, "Must fit in ushort.");
            }
            if (frame.PixelWidth > 0xffff)
            {
                throw new ArgumentOutOfRangeException("bitmapFrame.PixelWidth", frame.PixelWidth, "Must fit in ushort.");
            }
            if (frame.Format != System.Windows.Media.PixelFormats.Gray16)
            {
                if (frame.Format == System.Windows.Media.PixelFormats.Gray8)
                {
                    buffer = new byte[(this.Height * this._numLineDWords) * 4];
                    frame.CopyPixels(buffer, this.NumLineDWords << 2, (int) this.HeaderLength);
                }
                else if ((frame.Format == System.Windows.Media.PixelFormats.Rgb24) || (frame.Format == System.Windows.Media.PixelFormats.Bgr24))
                {
                    buffer = new byte[(this.Height * this._numLineDWords) * 4];
                    frame.CopyPixels(buffer, this.NumLineDWords << 2, (int) this.HeaderLength);
                }
                else
                {
                    if (frame.Format != System.Windows.Media.PixelFormats.Indexed8)
                    {
                        throw new ArgumentOutOfRangeException("bitmapFrame.Format", frame.Format.ToString(), "The image has to be in 16-bit grayscale, 8bit or rgb24 format.");
                    }
                    buffer = new byte[(this.Height * this._numLineDWords) * 4];
                    frame.CopyPixels(buffer, this.NumLineDWords << 2, (int) this.HeaderLength);
                }
            }
            if (frame.Format == System.Windows.Media.PixelFormats.Gray8)
            {
                ushort sourceLineDWords = this._numLineDWords;
                this._numLineDWords = (ushort) ((((frame.PixelWidth * 0x10) / 8) + 3) >> 2);
                this._pixels = new byte[Math.Max((int) ((this.Height * this._numLineDWords) * 4), (int) (buffer.Length * 2))];
                fixed (byte* pixelStart = &(this._pixels[0]))
                {
                    ushort* target = (ushort*) pixelStart;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        int column = i % (sourceLineDWords << 2);
                        if (column < this.Size.W)
                        {
                            target[((i / (sourceLineDWords << 2)) * (this._numLineDWords << 1)) + column] = (ushort) (buffer[i] << 8);
                        }
                    }
                }
                return;
            }
            if (frame.Format == System.Windows.Media.PixelFormats.Indexed8)
            {
                ushort gray = 0;
                this._numLineDWords = (ushort) ((((frame.PixelWidth * 0x10) / 8) + 3) >> 2);
                this._pixels = new byte[Math.Max((int) ((this.Height * this._numLineDWords) * 4), (int) (buffer.Length * 2))];
                fixed (byte* pixelStart = &(this._pixels[0]))
                {
                    ushort* target = (ushort*) pixelStart;
                    for (int j = 0; j < buffer.Length; j++)
                    {
                        System.Windows.Media.Color color = frame.Palette.Colors[buffer[j]];
                        gray = (ushort) (((color.R + color.G) + color.B) / 3.0);
                        ushort* current = target++;
                        current[0] = (ushort) (gray << 8);
                    }
                }
                return;
            }
            if ((frame.Format == System.Windows.Media.PixelFormats.Bgr24) || (frame.Format == System.Windows.Media.PixelFormats.Rgb24))
            {
                ushort gray = 0;
                ushort sourceLineDWords = this._numLineDWords;
                this._numLineDWords = (ushort) ((((frame.PixelWidth * 0x10) / 8) + 3) >> 2);
                this._pixels = new byte[Math.Max((int) ((this.Size.H * this._numLineDWords) * 4), (int) ((buffer.Length / 3) * 2))];
                fixed (byte* pixelStart = &(this._pixels[0]))
                {
                    ushort* packedPixels = (ushort*) pixelStart;
                    ushort* pgrayPixel = packedPixels;
                    int sourceOffset = 0;
                    for (int row = 0; row < this.Size.H; row++)
                    {
                        pgrayPixel = packedPixels;
                        int column = 0;
                        for (int byteIndex = 0; column < this.Size.W; byteIndex += 3)
                        {
                            gray = (ushort) (((buffer[byteIndex + sourceOffset] + buffer[((byteIndex + 1) + sourceOffset)]) + buffer[((byteIndex + 2) + sourceOffset)]) / 3.0);
                            ushort* current = pgrayPixel++;
                            current[0] = (ushort) (gray << 8);
                            column++;
                        }
                        sourceOffset += sourceLineDWords << 2;
                        packedPixels += this._numLineDWords * 2;
                    }
                }
                return;
            }
            this._pixels = new byte[(this.Height * this._numLineDWords) * 4];
            frame.CopyPixels(this._pixels, this.NumLineDWords << 2, (int) this.HeaderLength);
        }

#endif
        public PFImage(PFImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            image.IsValid("image");
            this._chromaticity = image._chromaticity;
            this._headerLength = image._headerLength;
            this._mode = image._mode;
            this._numLineDWords = image._numLineDWords;
            this._size = image._size;
            int length = image._pixels.Length;
            this._pixels = new byte[length];
            Array.Copy(image._pixels, 0, this._pixels, 0, length);
        }

        public PFImage(PDSImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            PFImage filterImage = image.FilterImage;
            if (filterImage == null)
            {
                throw new ArgumentNullException("image.FilterImage");
            }
            filterImage.IsValid("image.FilterImage");
            this._chromaticity = filterImage._chromaticity;
            this._headerLength = filterImage._headerLength;
            this._mode = filterImage._mode;
            this._numLineDWords = filterImage._numLineDWords;
            this._size = filterImage._size;
            int length = filterImage._pixels.Length;
            this._pixels = new byte[length];
            Array.Copy(filterImage._pixels, 0, this._pixels, 0, length);
        }

        public PFImage(byte[] imageData, ushort numberBitsPerPixel, uint headerLength, ushort height, ushort width, ushort numLineDWords, ImageChromaticity chromaticity, bool removeHeader)
        {
            uint skipped;
            switch (numberBitsPerPixel)
            {
                case 8:
                    this._mode = SolriDor.Filters.ImageMode.Image8bit;
                    break;

                case 0x10:
                    this._mode = SolriDor.Filters.ImageMode.Image16bit;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Only 8- or 16-bits per pixel is supported");
            }
            this._chromaticity = chromaticity;
            this._headerLength = removeHeader ? 0 : headerLength;
            this._numLineDWords = numLineDWords;
            this._size = new Size16();
            this._size.W = width;
            this._size.H = height;
            if (imageData == null)
            {
                this._pixels = new byte[((long) this._headerLength) + (this._size.H * (this._numLineDWords << 2))];
            }
            else
            {
                skipped = headerLength - this._headerLength;
                uint remaining = ((uint) imageData.Length) - skipped;
                this._pixels = new byte[remaining];
                if (skipped <= 0x7fffffff)
                {
                    Array.Copy(imageData, (long) ((int) skipped), this._pixels, 0L, (long) remaining);
                }
                else
                {
                    Array.Copy(imageData, (long) skipped, this._pixels, 0L, (long) remaining);
                }
            }
            this.IsValid("");
        }

        public unsafe PFImage(int[] imageData, int normalization, ushort numberBitsPerPixel, uint headerLength, ushort height, ushort width, ushort numLineDWords, ImageChromaticity chromaticity)
        {
            switch (numberBitsPerPixel)
            {
                case 8:
                    this._mode = SolriDor.Filters.ImageMode.Image8bit;
                    break;

                case 0x10:
                    this._mode = SolriDor.Filters.ImageMode.Image16bit;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Only 8- or 16-bits per pixel is supported");
            }
            this._chromaticity = chromaticity;
            this._headerLength = 0;
            this._numLineDWords = numLineDWords;
            this._size = new Size16();
            this._size.W = width;
            this._size.H = height;
            this._pixels = new byte[((long) this._headerLength) + (this._size.H * (this._numLineDWords << 2))];
            fixed (int* sourceStart = &(imageData[0]))
            {
                fixed (byte* pixelStart = &(this._pixels[0]))
                {
                    byte* pixelBytes = pixelStart;
                    ushort* imageEnd = (ushort*) pixelBytes;
                    ushort* lineEnd = (ushort*) pixelBytes;
                    ushort* line = (ushort*) pixelBytes;
                    lineEnd = line + this.Size.W;
                    imageEnd = __MoveLine16(ref imageEnd, this.NumLineDWords, (int) this.Size.H);
                    int* sourceLine = sourceStart;
                    while (line < imageEnd)
                    {
                        ushort* target = line;
                        int* source = sourceLine;
                        while (target < lineEnd)
                        {
                            if (normalization != 0)
                            {
                                target[0] = (ushort) Math.Min(source[0] / normalization, 0xffff);
                            }
                            if (target[0] > 0xffff)
                            {
                                target[0] = 0xffff;
                            }
                            target++;
                            source++;
                        }
                        __NextLine16(ref line, this.NumLineDWords);
                        __NextLine16(ref lineEnd, this.NumLineDWords);
                        sourceLine += this.NumLineDWords << 1;
                    }
                }
            }
            this.IsValid("");
        }

        public unsafe PFImage(double[] imageData, double normalization, ushort numberBitsPerPixel, uint headerLength, ushort height, ushort width, ushort numLineDWords, ImageChromaticity chromaticity)
        {
            switch (numberBitsPerPixel)
            {
                case 8:
                    this._mode = SolriDor.Filters.ImageMode.Image8bit;
                    break;

                case 0x10:
                    this._mode = SolriDor.Filters.ImageMode.Image16bit;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("numberBitsPerPixel", numberBitsPerPixel, "Only 8- or 16-bits per pixel is supported");
            }
            this._chromaticity = chromaticity;
            this._headerLength = 0;
            this._numLineDWords = numLineDWords;
            this._size = new Size16();
            this._size.W = width;
            this._size.H = height;
            this._pixels = new byte[((long) this._headerLength) + (this._size.H * (this._numLineDWords << 2))];
            fixed (double* sourceStart = &(imageData[0]))
            {
                fixed (byte* pixelStart = &(this._pixels[0]))
                {
                    byte* pixelBytes = pixelStart;
                    ushort* imageEnd = (ushort*) pixelBytes;
                    ushort* lineEnd = (ushort*) pixelBytes;
                    ushort* line = (ushort*) pixelBytes;
                    lineEnd = line + this.Size.W;
                    imageEnd = __MoveLine16(ref imageEnd, this.NumLineDWords, (int) this.Size.H);
                    double* sourceLine = sourceStart;
                    while (line < imageEnd)
                    {
                        ushort* target = line;
                        double* source = sourceLine;
                        while (target < lineEnd)
                        {
                            if (normalization != 0.0)
                            {
                                target[0] = (ushort) Math.Min(source[0] / normalization, 65535.0);
                            }
                            if (target[0] > 0xffff)
                            {
                                target[0] = 0xffff;
                            }
                            target++;
                            source++;
                        }
                        __NextLine16(ref line, this.NumLineDWords);
                        __NextLine16(ref lineEnd, this.NumLineDWords);
                        sourceLine += this.NumLineDWords << 1;
                    }
                }
            }
            this.IsValid("");
        }

        public unsafe void ApplyMask(int border, int cornerRadius, ushort background)
        {
            int lineMax;
            int currX;
            int currY;
            int bottomX;
            int lineCounter;
            if (this.NumBitsPerPixel != 0x10)
            {
                throw new InvalidOperationException("Fill: only 16bit images supported");
            }
            int width = this.Size.W;
            int height = this.Size.H;
            byte[] mask = new byte[width * height];
            byte masked = 0xff;
            for (lineMax = 0; lineMax < border; lineMax++)
            {
                for (currX = 0; currX < width; currX++)
                {
                    mask[(lineMax * width) + currX] = masked;
                }
            }
            for (currY = height - border; currY < height; currY++)
            {
                for (bottomX = 0; bottomX < width; bottomX++)
                {
                    mask[(currY * width) + bottomX] = masked;
                }
            }
            for (lineCounter = border; lineCounter < height - border; lineCounter++)
            {
                for (int leftX = 0; leftX < border; leftX++)
                {
                    mask[(lineCounter * width) + leftX] = masked;
                }
                for (int rightX = width - border; rightX < width; rightX++)
                {
                    mask[(lineCounter * width) + rightX] = masked;
                }
            }
            double radius = cornerRadius;
            for (int m = border; m < border + cornerRadius; m++)
            {
                int mirrorY = (height - 1) - m;
                double distance = m - (border - 1);
                int limit = border + ((int) ((radius - Math.Sqrt((radius * radius) - ((radius - distance) * (radius - distance)))) + 0.5));
                for (int x = border; x < limit; x++)
                {
                    int mirrorX = (width - x) - 1;
                    mask[(m * width) + x] = masked;
                    mask[(m * width) + mirrorX] = masked;
                    mask[(mirrorY * width) + x] = masked;
                    mask[(mirrorY * width) + mirrorX] = masked;
                }
            }
            int lineWords = this.NumLineDWords << 1;
            int padding = lineWords - width;
            fixed (byte* pixelStart = &(this.Pixels[0]))
            {
                fixed (byte* maskStart = &(mask[0]))
                {
                    ushort* target = (ushort*) pixelStart;
                    byte* maskPtr = maskStart;
                    for (int row = 0; row < height; row++)
                    {
                        for (int column = 0; column < width; column++)
                        {
                            byte value = *(maskPtr++);
                            if (value == 0xff)
                            {
                                *(target++) = background;
                            }
                            else
                            {
                                target++;
                            }
                        }
                        target += padding;
                    }
                }
            }
        }

        public unsafe bool rotateImage(string maskL, string maskR, int T, int B, int L, int R)
        {
            int width = this.Size.W;
            int height = this.Size.H;
            double rightScore = 0.0;
            double leftScore = 0.0;
            PFImage leftMask;
            PFImage rightMask;
            try
            {
                Stream stream = new FileStream(maskL, FileMode.Open, FileAccess.Read, FileShare.Read);
                leftMask = new PFImage(stream, "TIFF");
                stream.Close();
                stream = new FileStream(maskR, FileMode.Open, FileAccess.Read, FileShare.Read);
                rightMask = new PFImage(stream, "TIFF");
                stream.Close();
            }
            catch (Exception)
            {
                return false;
            }
            if ((this.NumBitsPerPixel != 0x10) || (leftMask.NumBitsPerPixel != 0x10) || (rightMask.NumBitsPerPixel != 0x10))
            {
                return false;
            }
            fixed (byte* imageStart = &(this.Pixels[0]))
            {
                fixed (byte* leftStart = &(leftMask.Pixels[0]))
                {
                    fixed (byte* rightStart = &(rightMask.Pixels[0]))
                    {
                        ushort* imagePixels = (ushort*) imageStart;
                        ushort* leftPixels = (ushort*) leftStart;
                        ushort* rightPixels = (ushort*) rightStart;
                        int leftWidth = leftMask.Size.W;
                        int leftHeight = leftMask.Size.H;
                        int rightWidth = rightMask.Size.W;
                        int rightHeight = rightMask.Size.H;
                        double sum = 0.0;
                        double count = leftWidth * leftHeight;
                        for (int i = 0; i < count; i++)
                        {
                            sum += leftPixels[i];
                        }
                        double leftMean = sum / count;
                        double sumSquares = 0.0;
                        for (int k = 0; k < count; k++)
                        {
                            sumSquares += (leftPixels[k] - leftMean) * (leftPixels[k] - leftMean);
                        }
                        double leftVariance = sumSquares / (count - 1.0);
                        double leftDeviation = Math.Sqrt(leftVariance);
                        sum = 0.0;
                        count = rightWidth * rightHeight;
                        for (int m = 0; m < count; m++)
                        {
                            sum += rightPixels[m];
                        }
                        double rightMean = sum / count;
                        sumSquares = 0.0;
                        for (int n = 0; n < count; n++)
                        {
                            sumSquares += (rightPixels[n] - rightMean) * (rightPixels[n] - rightMean);
                        }
                        double rightVariance = sumSquares / (count - 1.0);
                        double rightDeviation = Math.Sqrt(rightVariance);
                        int top = Math.Max(T, leftHeight / 2);
                        int bottom = Math.Min(B, ((height - leftHeight) + (leftHeight / 2)) + 1);
                        int left = Math.Max(L, leftWidth / 2);
                        int right = Math.Min(R, ((width - leftWidth) + (leftWidth / 2)) + 1);
                        count = leftWidth * leftHeight;
                        leftScore = -1.0;
                        for (int y = top - (leftHeight / 2); y < (bottom - (leftHeight / 2)); y++)
                        {
                            for (int x = left - (leftWidth / 2); x < (right - (leftWidth / 2)); x++)
                            {
                                double crossSum = 0.0;
                                sum = 0.0;
                                sumSquares = 0.0;
                                for (int maskY = 0; maskY < leftHeight; maskY++)
                                {
                                    int imageRow = (y + maskY) * (this.NumLineDWords << 1);
                                    int maskRow = maskY * leftWidth;
                                    for (int maskX = 0; maskX < leftWidth; maskX++)
                                    {
                                        crossSum += (double) imagePixels[imageRow + x + maskX] * (double) leftPixels[maskRow + maskX];
                                        sumSquares += (double) imagePixels[imageRow + x + maskX] * (double) imagePixels[imageRow + x + maskX];
                                        sum += imagePixels[imageRow + x + maskX];
                                    }
                                }
                                double mean = sum / count;
                                double variance = (sumSquares / (count - 1.0)) - (mean * mean);
                                double covariance = (crossSum / count) - ((leftMean * sum) / count);
                                double correlation = covariance / (Math.Sqrt(variance) * leftDeviation);
                                if (correlation > leftScore)
                                {
                                    leftScore = correlation;
                                }
                            }
                        }
                        top = Math.Max(height - B, rightHeight / 2);
                        bottom = Math.Min(height - T, ((height - rightHeight) + (rightHeight / 2)) + 1);
                        left = Math.Max(width - R, rightWidth / 2);
                        right = Math.Min(width - L, ((width - rightWidth) + (rightWidth / 2)) + 1);
                        count = rightWidth * rightHeight;
                        rightScore = -1.0;
                        for (int y = top - (rightHeight / 2); y < (bottom - (rightHeight / 2)); y++)
                        {
                            for (int x = left - (rightWidth / 2); x < (right - (rightWidth / 2)); x++)
                            {
                                double crossSum = 0.0;
                                sum = 0.0;
                                sumSquares = 0.0;
                                for (int maskY = 0; maskY < rightHeight; maskY++)
                                {
                                    int imageRow = (y + maskY) * (this.NumLineDWords << 1);
                                    int maskRow = maskY * rightWidth;
                                    for (int maskX = 0; maskX < rightWidth; maskX++)
                                    {
                                        crossSum += (double) imagePixels[imageRow + x + maskX] * (double) rightPixels[maskRow + maskX];
                                        sumSquares += (double) imagePixels[imageRow + x + maskX] * (double) imagePixels[imageRow + x + maskX];
                                        sum += imagePixels[imageRow + x + maskX];
                                    }
                                }
                                double mean = sum / count;
                                double variance = (sumSquares / (count - 1.0)) - (mean * mean);
                                double covariance = (crossSum / count) - ((rightMean * sum) / count);
                                double correlation = covariance / (Math.Sqrt(variance) * rightDeviation);
                                if (correlation > rightScore)
                                {
                                    rightScore = correlation;
                                }
                            }
                        }
                    }
                }
            }
            return rightScore > leftScore;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                this._pixels = null;
                this._size = new Size16();
                this.NumLineDWords = 0;
                this.HeaderLength = 0;
                this.Chromaticity = ImageChromaticity.Monochrome;
            }
            this.disposed = true;
        }

        [Obsolete]
        public ushort Width
        {
            get
            {
                return this.Size.W;
            }
            set
            {
                Size16 size = new Size16();
                size.W = value;
                size.H = this.Height;
                size.IsValid("Width");
                this._size.W = value;
            }
        }

        [Obsolete]
        public ushort Height
        {
            get
            {
                return this.Size.H;
            }
            set
            {
                Size16 size = new Size16();
                size.W = this.Width;
                size.H = value;
                size.IsValid("Height");
                this._size.H = value;
            }
        }
    }
}
