namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Calibration progress held in one byte, Idle at 0 through KVCalibration at 7, with further
    /// states 8 to 11.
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

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        BadCalibration = FailedNormalCalibration,
        NoCalibration = Undefined,
        /// <summary>
        /// Failed and BadCalibration both equal FailedNormalCalibration (5), so a preheat failure
        /// (4) never equals Failed.
        /// </summary>
        Failed = FailedNormalCalibration,
        None = Idle,
        Passed = SuccessfulCalibration,
        AdjustedCalibration = 8,
        Acquired = 9,
        BackgroundFailed = 10,
        SumFailed = 11,
    }
}
