/*
 * Holds a snapshot of system values as public string fields: file and protocol versions, serial
 * numbers, sensor details in a plain and a Ceph set, component version strings, usage counters, a
 * clock setting, collimator edges, zero and pot-zero positions, table coordinates and a hash.
 * Marked Serializable so the runtime serializers can write and read the whole object at once.
 */
using System;

namespace SolriDor.ProductPAN
{
    [Serializable]
    public class SystemData
    {
        public string fileversion;
        public string protocolversion;

        public string DeviceSerNum;

        public string SensorTypeValue;
        public string SensorCalibrationTimestamp;
        public string SensorSerialValue;
        public string SensorVersionValue;
        public string CalFileVersion;

        /// <summary>
        /// These mirror the five sensor fields above, one for one, with a Ceph suffix.
        /// </summary>
        public string SensorTypeValueCeph;
        public string SensorCalibrationTimestampCeph;
        public string SensorSerialValueCeph;
        public string SensorVersionValueCeph;
        public string CalFileVersionCeph;

        public string VantageTouchVersion;
        public string RealTimeVersion;
        public string XRayVersion;
        public string MotorVersionCArm;
        public string MotorVersionLDrive;
        public string MotorVersionSwingArm;
        public string MotorVersionCollimator;
        public string MotorVersionWands;
        public string MotorVersionColumn;
        public string MotorVersionCeph;

        /// <summary>
        /// Counters are stored as text like every other field, so a reader must parse them to get
        /// numbers.
        /// </summary>
        public string RealTimeBootupsCount;
        public string TotalExposuresCount;
        public string TotalExposuresEnergy;

        public string ClockSetting;

        public string CollimatorLeft;
        public string CollimatorRight;
        public string CollimatorTop;
        public string CollimatorBottom;
        public string CollimatorCephLeft;
        public string CollimatorCephTop;
        public string CollimatorCephBottom;
        public string CollimatorCephCArm;
        public string CollimatorCephTransit;

        public string CArmZero;
        public string LinearZero;
        public string SwingZero;

        public string CArmPotZero;
        public string LinearPotZero;
        public string SwingArmPotZero;
        public string SwingArmRStop;
        public string TableX;
        public string TableY;
        public string CephDriveZero;

        /// <summary>
        /// This class neither computes nor checks the hash; it is carried like any other string.
        /// </summary>
        public string Hash;
    }
}
