namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Workstation link faults from 0; Unknown_Error3 to 7 fill 3 to 7, which keeps
    /// Communication_BadProtocolVersion at 8.
    /// </summary>
    public enum WorkstationCommError
    {
        Communication_Error,
        Communication_BadMessageLimit,
        Communication_LinkTimeout,
        Unknown_Error3,
        Unknown_Error4,
        Unknown_Error5,
        Unknown_Error6,
        Unknown_Error7,
        Communication_BadProtocolVersion,
    }
}
