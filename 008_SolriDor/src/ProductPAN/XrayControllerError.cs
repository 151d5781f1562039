namespace SolriDor.ProductPAN
{
    /// <summary>
    /// X-ray controller faults from 0; each is 38 below the RealTimeError member XRayController_
    /// plus the same suffix.
    /// </summary>
    public enum XrayControllerError
    {
        CommunicationError = 0,
        LowKV,
        HighKV,
        LowMA,
        HighMA,
        AsymmetricalKV,
        AsymmetricalMA,
        NoCalibration,
        ExcessiveArcing,
        CommunicationTimeout,
        UnexpectedPretermination,
        CalibrationMode,
    }
}
