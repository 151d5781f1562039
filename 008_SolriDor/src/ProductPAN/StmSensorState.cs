namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Implicit zero-based values; Initializing is zero, so a default value reads as Initializing.
    /// </summary>
    public enum StmSensorState
    {
        Initializing,
        Offline,
        Incorrect,
        NotReady,
        Error,
        Idle,
        Clear,
        WaitXRay,
        Processing,
        ImageReady,
        ImageAcquired,
        ProcedureComplete,
        ProcedureFailed,
    }
}
