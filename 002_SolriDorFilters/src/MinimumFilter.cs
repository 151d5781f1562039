namespace SolriDor.Filters
{
    /// <summary>
    ///   Класс фильтра "Минимум"
    /// </summary>
    /// <remarks>
    ///   Фильтр "Минимум" вычисляет минимальное значение в ядре, центр которого 
    ///   совмещен с текущей обсчитываемой точкой изображения и использует вычисленный
    ///   таким образом минимум в качестве нового значения пикселя изображения.
    /// </remarks>
    public class MinimumFilter : StatisticOrderFilter
    {
        #region Constructors (1)

        /// <summary>
        ///   Конструктор
        /// </summary>
        /// <param name="radius">Величина радиуса сворачиваемого ядра</param>
        public MinimumFilter(ushort radius)
            : base(radius)
        {
            // Rank 0 picks the smallest value in the window, which turns the order-statistic
            // filter into a minimum filter.
            Rank = 0;
        }


        #endregion Constructors
    }
}
