using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace SolriDor.Filters
{
    /// <summary>
    ///   Класс фильтра "нерезкое маскирование"
    /// </summary>
    /// <remarks>
    ///   Фильтр Unsharp Mask (нерезкое маскирование) усиливает четкость изображения путем 
    ///   обвеса каждого пикселя изображения значением, вычисленным в соотвествии с окружающей 
    ///   пиксель окрестностью. Вычисления производятся по формуле Гаусса.
    /// 
    ///   Пример xml-описания набора параметров этого фильтра
    /// 
    ///   <code lang="xml">
    ///     &lt;UnsharpMask Type="UnsharpMask"&gt;
    ///       &lt;Radius Value="2" /&gt;
    ///       &lt;Amount Value="3" /&gt;
    ///       &lt;Threshold Value="4" /&gt;
    ///     &lt;/UnsharpMask&gt;
    ///   </code>
    /// </remarks>
    public class UnsharpMaskFilter : ConvolutionFilter
    {
        #region Constants (8)

        /// <summary>
        ///   Минимальное значение параметра "Количество" компоненты маски
        /// </summary>
        private const ushort _amountMin = 0;

        /// <summary>
        ///   Максимальное значение параметра "Количество" компоненты маски
        /// </summary>
        private const ushort _amountMax = 500;

        /// <summary>
        ///   Среднее значение пикселя
        /// </summary>
        private const ushort _midPixelValue = 32768;

        /// <summary>
        ///   Masked Filter name 
        /// </summary>
        public const string XmlFilterName = "UnsharpMask";

        #endregion Constants

        #region Fields (11)

        #region Private (7)

        /// <summary>
        ///   Нормализованное к SCALEFACTOR значение параметра "Количество" компоненты маски
        /// </summary>
        private ushort _amount;

        /// <summary>
        ///   Нижняя граница порога
        /// </summary>
        private ushort _threshold1;

        /// <summary>
        ///   Верхняя граница порога
        /// </summary>
        private ushort _threshold2;

        /// <summary>
        ///   Двоичный логарифм масштабного множителя
        /// </summary>
        private static readonly ushort _scaleFactorLog2 = (ushort)(__CalcNumBits(13107u) - 1);

        /// <summary>
        ///   Слейдер "Radius"
        /// </summary>
        public ushort radius;

        /// <summary>
        ///   Слейдер "Amount"
        /// </summary>
        /// <remarks>
        ///   Задает количественное значение этого параметра 
        /// </remarks>
        public ushort amount;

        /// <summary>
        ///   Слейдер "Threshold"
        /// </summary>
        /// <remarks>
        ///   Задает количественное значение этого параметра 
        /// </remarks>
        public ushort threshold;

        #endregion Private

        #endregion Fields

        #region External Programs (1)

        /// <summary>
        /// Native routine that filters one line. The pointer-to-pointer arguments are updated in
        /// place, so the caller's positions move on between calls.
        /// </summary>
        [DllImport("SolriDor.Filters.Win32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe void DoLineUnsharpMaskFilter(
            [In, Out] ushort** pCurrentPixel,
            [In, Out] ushort* pKernel,
            [In] ushort* pRibbonData,
            [In] short* pCoefficients,
            [In, Out] ushort** pKernelColumns,
            [In, Out] ushort* kernelStartColumn,
            [In, MarshalAs(UnmanagedType.U2)] ushort kernelHeight,
            [In, MarshalAs(UnmanagedType.U2)] ushort kernelWidth,
            [In, MarshalAs(UnmanagedType.U2)] ushort kernelMask,
            [In, MarshalAs(UnmanagedType.U2)] ushort kernelWidth2,
            [In, MarshalAs(UnmanagedType.U2)] ushort kernelWidthLog2,
            [In, MarshalAs(UnmanagedType.U4)] uint kernelSize,
            [In, MarshalAs(UnmanagedType.U2)] ushort ribbonStartRow,
            [In, MarshalAs(UnmanagedType.U2)] ushort ribbonHeight,
            [In, MarshalAs(UnmanagedType.U4)] uint ribbonTotalWidth,
            [In, MarshalAs(UnmanagedType.U2)] ushort ribbonMask,
            [In, MarshalAs(UnmanagedType.U2)] ushort ribbonHeight2,
            [In, MarshalAs(UnmanagedType.U2)] ushort ribbonHeightLog2,
            [In, MarshalAs(UnmanagedType.U2)] short powerLog2,
            [In, MarshalAs(UnmanagedType.U2)] short sumScaleLog2,
            [In, MarshalAs(UnmanagedType.U2)] ushort threshold1,
            [In, MarshalAs(UnmanagedType.U2)] ushort threshold2,
            [In, MarshalAs(UnmanagedType.U2)] ushort amount,
            [In, MarshalAs(UnmanagedType.U2)] ushort amountScaleFactorLog2);

        #endregion External Programs

        #region Properties (2)

        /// <summary>
        ///   Значение параметра "Количество" в процентах
        /// </summary>
        public ushort Amount
        {
            get
            {
                // Turns the scaled amount back into percent: with _scaleFactorLog2 = s, a stored
                // (150 << s) / 100 gives 150.
                return (ushort)((_amount * 100) >> _scaleFactorLog2);
            }
        }

        /// <summary>
        ///   Нижняя граница порога
        /// </summary>
        public ushort Threshold
        {
            get
            {
                // Only the lower bound is exposed; the upper bound mirrors it around 32768.
                return _threshold1;
            }
        }

        #endregion Properties

        #region Constructors (2)

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="radius">Радиус фильтра</param>
        /// <param name="amount"> Multiplier effect UnsharpMask </param>
        /// <param name="threshold">Level thresholde effect UnsharpMask</param>
        public UnsharpMaskFilter(ushort radius, ushort amount, ushort threshold)
            : base((ushort)(Math.Ceiling((radius * Math.Sqrt((Math.Log(__CalcMaxValue(15))) / 2)) - 1)))
        {
            // Raw parameters are stored before init so they stay readable even if init throws.
            this.amount = amount;
            this.radius = radius;
            this.threshold = threshold;

            UnsharpMaskFilterInit(radius, amount, threshold);
        }

        /// <summary>
        ///   Метод определения структуры и заполнения ядра фильтра реализации 
        ///   Unsharp Mask 
        /// </summary>
        /// <remarks>
        ///   The gain is applied, the Amount controls how much sharpening is used, 
        ///   and a threshold determines how much of a difference there can be in tones 
        ///   before sharpening is applied. 
        /// </remarks>
        public void UnsharpMaskFilterInit(ushort radius, ushort amount, ushort threshold)
        {
            // amount is checked against 0..500 percent; radius and threshold are not
            // range-checked.
            if (_amountMin > amount || amount > _amountMax)
                throw new ArgumentOutOfRangeException("amount", amount, string.Format("Must be between {0} and {1}", _amountMin, _amountMax));

            double maxValue = __CalcMaxValue(15);
            ushort rCenterW = (ushort)(_kernelWidth >> 1);
            ushort rCenterH = (ushort)(_kernelHeight >> 1);

            // Знаменатель показателя экспоненты
            double distNorm = ((uint)(radius * radius)) / 2.0;

            ushort offsetW = 0;
            ushort offsetH = 0;
            double gaussKernValue = (ushort)maxValue;


            // Этот алгоритм создает ядро из четырех участков - справа и слева, сверху и снизу
            // от центрального.
            // Нормализация вычисленной величины не выполняется - пользователь должен использовать 
            // скалярный делитель  (1<<scaleFactorLog2) для нормализации суммы значений пикселя с
            // учетом значений пикселей - соседей

            _amount = (ushort)((amount << _scaleFactorLog2) / 100.0);
            // The threshold band is centered on 32768: threshold 4 gives 32766..32770. Only even
            // steps matter because of the shift by one bit.
            _threshold1 = (ushort)(_midPixelValue - (threshold >> 1));
            _threshold2 = (ushort)(_midPixelValue + (threshold >> 1));

            // Создается двухмерный массив ядра
            short[,] coefficients = new short[_kernelWidth, _kernelHeight];

            // Создание участков ядра по формуле Гаусса
            for (offsetW = 1; offsetW <= rCenterW; offsetW++)
            {
                // Формула Гаусса
                gaussKernValue = Math.Round(maxValue * Math.Exp(
                    // радиус устанавливается пользователем
                    -(uint)(offsetW * offsetW) / distNorm));

                // Kernel weights fall off as maxValue * exp(-d*d / (r*r/2)) along the center row
                // and column; the cast to short requires maxValue to fit in 16 signed bits.
                coefficients[rCenterW + offsetW, rCenterH] = (short)gaussKernValue;
                coefficients[rCenterW - offsetW, rCenterH] = (short)gaussKernValue;
            } // offsetD
            for (offsetH = 1; offsetH <= rCenterH; offsetH++)
            {
                gaussKernValue = Math.Round(maxValue * Math.Exp(
                    -(uint)(offsetH * offsetH) / distNorm));

                coefficients[rCenterW, rCenterH + offsetH] = (short)gaussKernValue;
                coefficients[rCenterW, rCenterH - offsetH] = (short)gaussKernValue;
                for (offsetW = 1; offsetW <= rCenterW; offsetW++)
                {
                    // Off-axis cells are set to 0, so the kernel is a cross, not a full 2D
                    // Gaussian.
                    gaussKernValue = 0;

                    coefficients[rCenterW + offsetW, rCenterH + offsetH] = (short)gaussKernValue;
                    coefficients[rCenterW - offsetW, rCenterH + offsetH] = (short)gaussKernValue;
                    coefficients[rCenterW + offsetW, rCenterH - offsetH] = (short)gaussKernValue;
                    coefficients[rCenterW - offsetW, rCenterH - offsetH] = (short)gaussKernValue;
                } // offsetD
            } // offsetH

            // Center weight equals maxValue. The indices are swapped compared with the lines
            // above, so this hits the true center only when the kernel is square.
            coefficients[rCenterH, rCenterW] = (short)maxValue;

            // В терминах ядра это означает коэфф. 1,0
            coefficients[0, 0] = coefficients[rCenterW, rCenterH];

            Coefficients = coefficients;
        }

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="reader">
        ///   XmlNodeReader содержащий XML-представление фильтра.
        ///   Содержит подлежащие применению значения его параметров "Радиус", "Количество", "Порог"
        /// </param>
        /// <summary>
        /// Sharpens the image: the Gaussian cross of Coefficients gives a blurred value b of each
        /// pixel p; where p - b lies outside the threshold band the pixel becomes
        /// p + Amount% x (p - b), else it is kept.
        /// </summary>
        public override void ApplyFilter(PFImage image)
        {
            short[,] coefficients = Coefficients;
            int rw = _kernelWidth >> 1, rh = _kernelHeight >> 1;
            long sum = 0;
            for (int i = 0; i < _kernelWidth; i++) sum += coefficients[i, rh];
            for (int j = 0; j < _kernelHeight; j++) if (j != rh) sum += coefficients[rw, j];
            ConvolveImage(image, true, sum > 0 ? sum : 1, (pixel, blur) =>
            {
                double diff = pixel - blur;
                double band = diff + _midPixelValue;
                if (band >= _threshold1 && band <= _threshold2)
                    return pixel;
                return pixel + diff * _amount / (1 << _scaleFactorLog2);
            });
        }

        public UnsharpMaskFilter(XmlNodeReader reader)
            : base((ushort)(getXmlParameter(reader, "UnsharpMask", "Radius", 1m)))
        {
            radius = (ushort)(getXmlParameter(reader, XmlFilterName, "Radius", 1m));
            // Amount defaults to 0 when missing, which passes the range check and produces no
            // sharpening.
            amount = (ushort)(getXmlParameter(reader, XmlFilterName, "Amount", 0m)); 
            threshold = (ushort)(getXmlParameter(reader, XmlFilterName, "Threshold", 1m)); 
            UnsharpMaskFilterInit(radius, amount, threshold);
        }

        #endregion Constructors
    } // class UnsharpMaskFilter


}
