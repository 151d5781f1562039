namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Byte-sized with implicit values from zero; Undefined sits at 6, between failure and KV
    /// states.
    /// </summary>
    public enum XRayCalibrationStatus : byte
    {
        Idle = 0,
        PreheatCalibration,
        NormalCalibration,
        SuccessfulCalibration,
        FailedPreheatCalibration,
        FailedNormalCalibration,
        Undefined,
        KVCalibration,
    }
}
