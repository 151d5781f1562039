/*
 * Numbered sensor calibration outcomes, from modes and storage problems to success or failure.
 */
namespace SolriDor.Panoramic.SensorController
{
    public enum SensorCalibrationErrors
    {
        CalibrationNotSupported = 0,
        SensorInCalibrationMode = 1,
        SensorInCorrectionMode = 2,
        StorageNotFound = 3,
        StorageCorrupted = 4,
        MissingCalibrationFiles = 5,
        Unknown = 6,
        /// <summary>
        /// Success is 7, not zero; zero means calibration is not supported.
        /// </summary>
        Success = 7,
        CalibrationFailure = 8
    }
}
