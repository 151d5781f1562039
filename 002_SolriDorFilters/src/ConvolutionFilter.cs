using System;

namespace SolriDor.Filters
{
    /// <summary>
    /// A filter that uses a convolution matrix to filter an image by approximating the
    /// result of a linear convolution of the convolution matrix with the image. The
    /// convolution coefficients can be set with the Coefficients property.<br/>
    /// In its present form, this filter works well with 12 bits image data that uses
    /// 16 bits buffer. If exceeding the noted limits like only 10 bits image data,
    /// results may become unpredictable.
    /// </summary>
    /// <remarks>
    /// <para>
    /// To minimize the supress of legitimate high contrast objects in the image
    /// caused by this filtering, it is advised to ensure that the sum of the convolution
    /// coefficient matrix ends up zero. This can be accomplished by always assuring that
    /// the coefficient that is assigned to the center value in the filter (filters always
    /// have odd sized matrices) equals minus the sum of the rest of the coefficients.
    /// </para>
    /// </remarks>
    public class ConvolutionFilter : Filter2DWithKernel
    {
        /// It prevents overflow and keeps most bits of information in result.
        protected const ushort _maxNumBitsPerPixel = 16;
        protected const ushort _numBitsPerCoeff = (ushort) 16;
        protected const ushort _numBitsPerSum = (ushort) 32;

        private short _termScaleLog2;
        private short[,] _coefficients;
        private uint _power;
        private short _powerLog2;

        protected short TermScaleLog2 {
            get {
                return _termScaleLog2;
            }
        }

        protected short[,] Coefficients {
            get {
                return _coefficients;
            }
            set {
                // Dimension 0 is the width and dimension 1 is the height.
                if(value.GetUpperBound(1) + 1 != _kernelHeight ||
                    value.GetUpperBound(0) + 1 != _kernelWidth)
                    throw new ArgumentOutOfRangeException("Coefficients size does not match filter kernel size.");

                short highestAbsCoeff = 0;
                _power = 0;
                for(ushort i = 0; i < _kernelWidth; i++) {
                    for(ushort j = 0; j < _kernelHeight; j++) {
                        _coefficients[i, j] = value[i, j];
                        // _power collects the sum of absolute values and is later used as the
                        // normalising divisor. For example, {-1,-1,-1,-1,8,...} gives 16.
                        _power += (uint) Math.Abs(_coefficients[i, j]);
                        if(highestAbsCoeff < Math.Abs(_coefficients[i, j]))
                            highestAbsCoeff = Math.Abs(_coefficients[i, j]);
                    }
                }

                ushort bitsCoeff;
                ushort bitsPower;
                ushort bitsSum;
                // __CalcNumBits is applied to the largest coefficient and to the sum, and together
                // they choose how far coefficients can be scaled up.
                bitsCoeff = __CalcNumBits((uint)highestAbsCoeff);
                bitsPower = __CalcNumBits(_power);
                bitsSum = (ushort)(bitsPower + _numBitsPerCoeff);

                uint quadKernelSize = KernelSize - 1u;
                uint kernelSizeSquared = quadKernelSize * quadKernelSize;
                uint howMuchLargerIsKSS = 4u * quadKernelSize;
                uint pad = 2u * KernelSize;

                /// 15- bitsCoeff is the max power of 2 we can divide the Coefficients
                /// in order to keep as many signifficant bits as possible in it.
                /// (32-bitsSum) is the exponent we can not use in powerLevel in order to avoid usSum
                /// becoming too big to the 32 bits reserved for it.
                /// (+termScale) prevents it from dividing too much (needlessly loosing signifficant bits) 
                short coeffBitsLeft = (short)(15 - bitsCoeff);
                short sumBitsLeft = (short)(32 - bitsSum);
                short termScaleLog2 = 0;

                _powerLog2 = (short)(bitsPower - 1 +
                    Math.Min((int)coeffBitsLeft, sumBitsLeft + termScaleLog2));

                // termScaleLog2 keeps increasing while the log-based bound allows it. The loop
                // ends one step too far, which the decrement below undoes.
                while(termScaleLog2 <= Math.Floor(Math.Log((quadKernelSize + Math.Sqrt((double)((long)kernelSizeSquared +
                                (long)howMuchLargerIsKSS * (1 << _powerLog2)))) /
                                pad, 2))) {
                    termScaleLog2++;
                    _powerLog2 = (short)(bitsPower - 1 +
                        Math.Min((int)coeffBitsLeft, sumBitsLeft + termScaleLog2));
                }
                termScaleLog2--;

                // The factor rescales the coefficients so that their absolute sum is close to
                // 2^_powerLog2.
                double backCoeffs = ((double) ((uint)(1 << _powerLog2))) / _power;

                _power = __CalcMaxValue(_powerLog2 > 0 ? (byte)_powerLog2 : (byte)0);
                _termScaleLog2 = termScaleLog2;
                // PowerLog2 is exposed net of the term scale that is applied separately.
                _powerLog2 -= termScaleLog2;
                for(ushort i = 0; i < _kernelWidth; i++) {
                    for(ushort j = 0; j < _kernelHeight; j++) {
                        _coefficients[i, j] = (short)Math.Round(backCoeffs * _coefficients[i, j]);
                    }
                }
                // _power is used as a divisor, so it is never left at 0.
                if(_power == 0) _power = 1;
            }
        }

        /// <summary>
        /// Convolves the image with Coefficients (dimension 0 the column offset, dimension 1 the
        /// row offset), divided by their sum, or by Power when they sum to zero or less. Pixels
        /// past the edges repeat the nearest edge pixel; results are clamped to 0..65535.
        /// </summary>
        public override void ApplyFilter(PFImage image) {
            long sum = 0;
            foreach(short c in _coefficients) sum += c;
            double divisor = sum > 0 ? sum : Power;
            ConvolveImage(image, false, divisor, (pixel, value) => value);
        }

        /// <summary>
        /// Runs the kernel over the image (only its centre row and column when crossOnly) and
        /// stores result(pixel, weighted sum / divisor) for every pixel.
        /// </summary>
        protected unsafe void ConvolveImage(PFImage image, bool crossOnly, double divisor, Func<ushort, double, double> result) {
            CheckApplyFilterInput(image);
            int width = image.Size.W, height = image.Size.H;
            int lineWords = image.NumLineDWords << 1;
            int rw = _kernelWidth >> 1, rh = _kernelHeight >> 1;
            ushort[] source = new ushort[width * height];
            fixed(byte* pPixels = image.Pixels) {
                ushort* pFirst = (ushort*)(pPixels + image.HeaderLength);
                for(int y = 0; y < height; y++)
                    for(int x = 0; x < width; x++)
                        source[y * width + x] = pFirst[y * lineWords + x];
                for(int y = 0; y < height; y++) {
                    for(int x = 0; x < width; x++) {
                        double acc = 0;
                        for(int j = -rh; j <= rh; j++) {
                            int row = Math.Min(Math.Max(y + j, 0), height - 1) * width;
                            for(int i = -rw; i <= rw; i++) {
                                if(crossOnly && i != 0 && j != 0) continue;
                                acc += _coefficients[i + rw, j + rh] * source[row + Math.Min(Math.Max(x + i, 0), width - 1)];
                            }
                        }
                        double value = Math.Round(result(source[y * width + x], acc / divisor));
                        pFirst[y * lineWords + x] = (ushort)Math.Min(Math.Max(value, 0), 65535);
                    }
                }
            }
        }

        protected uint Power {
            get {
                return _power;
            }
        }

        protected short PowerLog2 {
            get { return _powerLog2; }
        }

        protected ConvolutionFilter(ushort radius)
            : base(radius) {
            _coefficients = new short[this._kernelWidth, this._kernelHeight];
            _power = 1;
            _powerLog2 = 0;
            _termScaleLog2 = 0;
        }

        protected ConvolutionFilter() {
            _coefficients = new short[this._kernelWidth, this._kernelHeight];
            _power = 1;
            _powerLog2 = 0;
            _termScaleLog2 = 0;
        }

        protected void ConvolutionFilterInit(ushort radius) {
            Filter2DWithKernelInit(radius);
            _coefficients = new short[this._kernelWidth, this._kernelHeight];
            _power = 1;
            _powerLog2 = 0;
            _termScaleLog2 = 0;
        }

        /// <summary>
        /// This constructor allows you to create a ConvolutionFilter with given
        /// filter-radius and coefficients in the convolution filter matrix.
        /// </summary>
        /// <param name="radius">
        /// Defines the maximal bounds of the filter's area in pixels. The values
        /// of this parameter (apart from zero) are: 1,2,3,4 ... meaning the area
        /// of the filter is bounded by 3,5,7,9 ... -sized square respectively.
        /// A radius of 0 means no filtering.
        /// </param>
        /// <param name="coefficients">
        /// 	The values that will be stored as the new filter's convolution
        /// coefficients.
        /// </param>
        public ConvolutionFilter(ushort radius, short[,] coefficients) : base(radius) {
            // The array must exist before the Coefficients setter copies values into it.
            _coefficients = new short[this._kernelWidth, this._kernelHeight];
            this.Coefficients = coefficients;
        }
    }
}
