using System;

namespace SolriDor.Filters
{
  /// <summary>
  /// Applies Maximum filter to image or part of image.
  /// </summary>
  public class MaximumFilter : StatisticOrderFilter
  {
    /// <summary>
    ///  Returns the value of the largest element.
    /// </summary>
    public MaximumFilter(UInt16 radius)
      : base(radius)
    {
      // The last rank of the sorted window gives the largest value.
      Rank = _kernelSize - 1;
    }
  }
}
