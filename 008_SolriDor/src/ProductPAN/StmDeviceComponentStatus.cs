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

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        Error = No,
        OK = Yes,
        Bad = No,
        Good = Yes,
        Supported = On,
        Undetermined = Unknown,
        Aligned = 14,
    }
}
