namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Sensor outcomes; None is 0 and the default, Success is 11, and the later names take new
    /// numbers 12 to 24 instead of sharing earlier ones.
    /// </summary>
    public enum StmSensorError
    {
        None,
        ResetRequired,
        IncorrectImageLength,
        CloseRequired,
        RetransmitRequired,
        CalibrationRequired,
        ConsumerRequired,
        VoltageIncreaseRequired,
        VoltageDecreaseRequired,
        WrongXMLVersion,
        WrongXMLFile,
        Success,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CalibrationFailed = 12,
        NoCalibration = 13,
        /// <summary>
        /// NoError (14) is separate from None (0), and Unknown is 24 rather than 0, so a "no error"
        /// test must name which member it means.
        /// </summary>
        NoError = 14,
        PanoramicNotConnected = 15,
        SensorReady = 16,
        ExposureErrorCassetteSizeChanged = 17,
        ExposureErrorCollimationFieldLampBurnoutError = 18,
        ExposureErrorExposureInterrupted = 19,
        ImageDataTransmittingError = 20,
        MotorLockError = 21,
        Stall = 22,
        Timeout = 23,
        Unknown = 24,
    }
}
