namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Real states start at 10; zero is kept for Unknown.
    /// </summary>
    public enum StmControlModuleState
    {
        Unknown = 0,
        Offline = 10,
        Safe = 11,
        Error = 12,
        Motion = 13,
        Synchronized = 14,
        Preview = 15,
        Options = 16,
        Maintenance = 17,
    }
}
