/*
 * Byte protocol tags counting 1 to 5; Version jumps to 9.
 */
namespace SolriDor.ProductPAN
{
    public enum RealTimeProtocolVersion : byte
    {
        Version_12_18_09 = 1,
        Version_02_17_10,
        Version_05_24_10,
        Version_07_07_10,
        Version_10_24_10,
        Version = 9,
    }
}
