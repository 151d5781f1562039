using System;
using System.Collections;

namespace SolriDor.Filters
{
    /// <summary>
    ///   ГРАДИЕНТНЫЙ фильтр 
    /// </summary>
    /// <remarks>
    ///   Градиентный фильтр использует градиенты.
    /// </remarks>
    public class GradientDefectMaskFilter : DefectMaskFilter
    {
        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="defect"> Rectangle16 - Описание дефекта в терминах GDI </param>
        /// <param name="radius"> Int32 - радиус фильтра в каждом направлении </param>
        /// <param name="add"> ArrayList - список исключений, добавляемых в первоначальный список </param>
        /// <param name="remove"> ArrayList - список исключений, удаляемых из первоначального списка </param>
        /// <param name="imageSize"> Size16 - Размер обрабатываемого изображения </param>
        public GradientDefectMaskFilter(Rectangle16 defect, ushort radius, ArrayList add, ArrayList remove, Size16 imageSize)
            : base(defect, radius, add, remove, imageSize)
        {
        }

        /// <summary>
        /// Not read anywhere in the shown code.
        /// </summary>
        ushort Tolerance = 100;

        /// <summary>
        ///   Хранитель данных о первичных признаках пиксела
        /// </summary>
        private struct Values
        {
            public ushort X;
            public ushort Y;
            public ushort B;
        }

        /// <summary>
        ///   Хранитель расширенной информации о паре пикселов
        /// </summary>
        private struct Pairs
        {
            public Values V1;
            public Values V2;
            public double GradX;
            public double GradY;
            public double GradAmpl;
        }

        /// <summary>
        ///   Определение окрестности
        /// </summary>
        /// <param name="add"> список исключений, добавляемых в первоначальный список </param>
        /// <param name="remove"> список исключений, удаляемых из первоначального списка </param>
        protected override void InitNeighbourhood(ArrayList add, ArrayList remove)
        {
            base.InitNeighbourhood(add, remove);
        }

        /// <summary>
        ///   метод вычисления значений пикселов
        /// </summary>
        /// <param name="x">Int32</param>
        /// <param name="y">Int32</param>
        /// <param name="neighbourhood">ArrayList</param>
        /// <param name="lineDWordStep">Int32</param>
        /// <param name="imageData">ArraySegment</param>
        protected unsafe override ushort EstimatePixelValue(
            ushort x, ushort y, ArrayList neighbourhood, ushort lineDWordStep, ArraySegment<byte> imageData)
        {

            // Количество прямоугольников окрестности
            int regionsCount = neighbourhood.Count;

            // вспомогательные переменные
            double avgGradX = 0;
            double avgGradY = 0;
            double avgAngle;
            double alphaV1;
            double alphaV2;
            double vertexV;
            double radiusMax;

            // Суммарное количество пикселов
            int pixelsCount = 0;

            // Number of unordered pixel pairs, k*(k-1)/2; used only to presize the list.
            int diffR = 0;

            int i = 0;

            // вычисляем количество пикселов
            for (; i < regionsCount; i++)
            {
                Rectangle16 r = (Rectangle16)neighbourhood[i];
                // Rectangle bounds are inclusive; a 3x2-pixel rectangle is X2-X1 = 2, Y2-Y1 = 1,
                // so (2+1)*(1+1) = 6.
                pixelsCount +=
                    // (Высота прямоугольника + 1) * (Ширина прямоугольника + 1)
                    (r.X2 - r.X1 + 1) * (r.Y2 - r.Y1 + 1);
            }
            diffR = pixelsCount * (pixelsCount - 1) / 2;

            #region Локальные вспомогательные переменные

            // Создать ArrayList для занесения пикселов окрестности
            ArrayList pixels = new ArrayList(pixelsCount);

            // Создать ArrayList для занесения градиентов пар пикселов.
            // 
            // Если N - число всех возможных пар пикселов в наборе
            // N = Sum (k - i) для каждого i из (0..k - 1), где k - полное число пикселов
            // N = 1 + 2 + 3 + ... k - 1 = (k - 1) k/2
            // 
            // (k - 1), то есть на единицу меньше, поскольку сравнение осуществляется от 
            // нулевого до предпоследнего - 1.
            ArrayList gradients = new ArrayList(diffR);

            #endregion

            // Reset so it counts pixels already collected; each new pixel pairs only with earlier
            // ones, so no pair appears twice.
            pixelsCount = 0;

            // ищем градиенты, относящиеся к каждой паре пикселов

            fixed (byte* pImageData = imageData.Array)
            {
                i = 0;

                ushort* pPixels
                    = (ushort*)(pImageData + imageData.Offset);

                avgGradX = 0;
                avgGradY = 0;

                for (; i < regionsCount; i++)
                {
                    Rectangle16 r = (Rectangle16)neighbourhood[i];
                    ushort yc = r.Y1;
                    // Rows are stepped in 32-bit units (lineDWordStep), then X1 in 16-bit pixels.
                    ushort* ptrData =
                        (ushort*)((int*)pPixels + r.Y1 * lineDWordStep) + r.X1;

                    while (yc <= r.Y2)
                    {
                        ushort xc = r.X1;
                        ushort* ptrX = ptrData;

                        while (xc <= r.X2)
                        {
                            Values v1 = new Values();
                            v1.X = xc;
                            v1.Y = yc;
                            v1.B = *ptrX;

                            int d, j;

                            for (j = 0; j < pixelsCount; j++)
                            {

                                Pairs pp = new Pairs();

                                // Пиксел, с которым сравнивали
                                Values v2 = (Values)pixels[j];

                                pp.V1 = v1;
                                pp.V2 = v2;

                                d = (*ptrX) - v2.B;

                                // A zero coordinate difference gives a 0 gradient on that axis
                                // instead of a division by zero.
                                pp.GradX = (xc == v2.X) ? 0 : ((double)d / (xc - v2.X));
                                pp.GradY = (yc == v2.Y) ? 0 : ((double)d / (yc - v2.Y));
                                pp.GradAmpl = Math.Sqrt(pp.GradX * pp.GradX + pp.GradY * pp.GradY);

                                avgGradX += pp.GradX;
                                avgGradY += pp.GradY;

                                gradients.Add(pp);
                            }
                            pixels.Add(v1);
                            pixelsCount = pixels.Count;
                            xc++;
                            ptrX += 1;
                        } // width
                        yc++;
                        // Moves to the next row start; ptrX is reset from ptrData each row.
                        __NextLine16(ref ptrData, lineDWordStep);
                    } // height
                }

                diffR = gradients.Count;
                // A neighbourhood of a single pixel yields no pairs, so diffR is 0 and the
                // averages become NaN.
                avgGradX /= diffR;
                avgGradY /= diffR;

                // The angle perpendicular to the mean gradient, the direction along which
                // brightness changes least. Its cosine scales the pair weights.
                avgAngle = Math.PI / 2 + Math.Atan2(avgGradY, avgGradX);
                radiusMax = Math.Cos(avgAngle);

                i = 0;
                avgGradX = 0;
                avgGradY = 0;

                for (; i < diffR; i++)
                {
                    Pairs pp = (Pairs)gradients[i];
                    alphaV1 = Math.Atan2(pp.V2.Y - pp.V1.Y, pp.V2.X - pp.V1.X);
                    // The angles at the two ends of the pair, seen from the defect pixel (x, y),
                    // set how much each end counts toward the estimate.
                    alphaV2 = Math.Abs(Math.Tan(alphaV1 + Math.PI - Math.Atan2(pp.V1.Y - y, pp.V1.X - x)));

                    vertexV = Math.Abs(Math.Tan(Math.Atan2(pp.V2.Y - y, pp.V2.X - x) - alphaV1));

                    // When both weights are zero the value is interpolated linearly along x; a
                    // pair at the same X then divides by zero.
                    double result	= ((alphaV2 + vertexV) == 0) 
					    ? (pp.V1.B + (double)(x - pp.V1.X) * (pp.V2.B - pp.V1.B)/(pp.V2.X - pp.V1.X))
					    : ((pp.V1.B * alphaV2 + pp.V2.B * vertexV) / (alphaV2 + vertexV));
                    
                    // Pairs lined up with the mean gradient direction count more. A radiusMax of 0
                    // makes every weight infinite.
                    double weight = Math.Abs(Math.Cos(alphaV1) / radiusMax);

                    avgGradX += result * weight;
                    avgGradY += weight;
                }
            }
            // Weighted mean of all pair estimates, truncated to ushort.
            return (ushort)(avgGradX / avgGradY);
        } // EstimatePixelValue()
    } // class GradientDefectMaskFilter
} // namespace SolriDor.Filters
