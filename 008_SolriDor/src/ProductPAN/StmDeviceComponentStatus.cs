namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Off/On and No/Yes are consecutive pairs starting at 10, leaving zero as Unknown.
    /// </summary>
    public enum StmDeviceComponentStatus
    {
        Unknown = 0,
        Off = 10,
        On = 11,
        No = 12,
        Yes = 13,
    }
}
