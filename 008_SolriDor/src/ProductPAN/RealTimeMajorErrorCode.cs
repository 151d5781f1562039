/*
 * Sorts a real-time fault into one of ten broad byte categories, with None at 0.
 */
namespace SolriDor.ProductPAN
{
    public enum RealTimeMajorErrorCode : byte
    {
        None = 0,
        WorkstationCommError,
        MotorControllerCommError,
        XRayControllerCommError,
        MotorControllerVersionError,
        XRayControllerVersionError,
        BoardError,
        AnyKeyError,
        MotorControllerPowerError,
        CalibrationError,
        DevicePositionError,
    }
}
