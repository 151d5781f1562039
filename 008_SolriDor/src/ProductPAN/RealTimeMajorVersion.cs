/*
 * Byte version tags whose explicit values do not follow name order.
 */
namespace SolriDor.ProductPAN
{
    public enum RealTimeMajorVersion : byte
    {
        Version_11_23_09 = 13,
        Version_02_17_10 = 1,
        Version          = 3,
    }
}
