/*
 * Holds the identity, firmware and calibration figures of one sensor as a value type, so each
 * assignment copies all nine values. SetFirmwareVersion splits one packed number into the two
 * firmware strings. ToString writes the nine values into one string, Parse reads them back in the
 * same order, and the equality members compare them value by value. A new default instance has
 * null strings, while Reset gives empty strings, a default timestamp and zero counts instead.
 */
using System;
using System.Linq;

namespace SolriDor.ProductPAN
{
    //============================================================================
    /// <summary>
    /// POD data structure
    /// </summary>
    public struct SensorParameters
    {
        //============================================================================
        #region Private Fields
        private string fType;
        private string fSerialNumber;
        private string fFirmwareVersion1;
        private string fFirmwareVersion2;
        private bool fCalibrated;
        private bool fCalibratedCeph;
        private DateTime fCalibrationTimestamp;
        private ushort fStandardDeviation;
        private ushort fAverageGain;
        #endregion
        //============================================================================
        #region Public properties
        /// <summary>
        /// Type of sensor
        /// </summary>
        public string Type
        {
            get { return fType; }
            set { fType = value; }
        }
        /// <summary>
        /// Sensor serial number
        /// </summary>
        public string SerialNumber
        {
            get { return fSerialNumber; }
            set { fSerialNumber = value; }
        }
        /// <summary>
        /// Version in the "15.1" format
        /// </summary>
        public string FirmwareVersion1
        {
            get { return fFirmwareVersion1; }
            set { fFirmwareVersion1 = value; }
        }
        /// <summary>
        /// Version in the "0.25" format
        /// </summary>
        public string FirmwareVersion2
        {
            get { return fFirmwareVersion2; }
            set { fFirmwareVersion2 = value; }
        }
        /// <summary>
        /// Calibration status
        /// </summary>
        public bool Calibrated
        {
            get { return fCalibrated; }
            set { fCalibrated = value; }
        }
        /// <summary>
        /// Ceph calibration status
        /// </summary>
        public bool CalibratedCeph
        {
            get { return fCalibratedCeph; }
            set { fCalibratedCeph = value; }
        }
        /// <summary>
        /// Timetamp in calibration data
        /// </summary>
        public DateTime CalibrationTimestamp
        {
            get { return fCalibrationTimestamp; }
            set { fCalibrationTimestamp = value; }
        }
        /// <summary>
        /// STD from calo
        /// </summary>
        public ushort StandardDeviation
        {
            get { return fStandardDeviation; }
            set { fStandardDeviation = value; }
        }
        /// <summary>
        /// Average Flat Gain
        /// </summary>
        public ushort AverageGain
        {
            get { return fAverageGain; }
            set { fAverageGain = value; }
        }
        #endregion
        //============================================================================
        #region Public Methods
        /// <summary>
        /// Return data to initial state
        /// </summary>
        public void Reset()
        {
            // Strings are set to empty rather than left null, so a reset instance does not equal
            // default(SensorParameters) under ==, although both produce the same hash.
            Type = string.Empty;
            SerialNumber = string.Empty;
            FirmwareVersion1 = string.Empty;
            FirmwareVersion2 = string.Empty;
            Calibrated = false;
            CalibratedCeph = false;
            CalibrationTimestamp = new DateTime();
            StandardDeviation = 0;
            AverageGain = 0;
        }

        /// <summary>
        /// Populate the firmware properties for easier formatting
        /// in other part of the application
        /// </summary>
        public void SetFirmwareVersion(string version)
        {
            // A null or empty version leaves both firmware strings as they were.
            if (!string.IsNullOrEmpty(version))
            {
                // The text must be a decimal number that fits in 32 bits, or uint.Parse throws.
                // Example: "1642241" is 0x00190F01, giving FirmwareVersion1 "15.1" from the two
                // low bytes and FirmwareVersion2 "0.25" from the two high bytes.
                uint ver = uint.Parse(version);
                FirmwareVersion1 = string.Format("{0}.{1}",       // Format should be xxxx.xxxx
                    (ver & 0x0000ff00) >> 8,                    // High byte
                    (ver & 0x000000ff));                        // Low byte

                FirmwareVersion2 = string.Format("{0}.{1}",       // Format should be xxxx.xxxx
                    (ver & 0xff000000) >> 24,                   // High byte
                    (ver & 0x00ff0000) >> 16);                  // Low byte
            }
        }

        /// <summary>
        /// Check if a data structure is initialized to a valid value.
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Return data structure pretty printed
        /// </summary>
        /// <summary>
        /// Reads the text ToString makes back into the values, in the same order.
        /// </summary>
        public static SensorParameters Parse(string text)
        {
            SensorParameters parameters = new SensorParameters();
            parameters.Reset();
            string input = text;
            // The same input string is passed by ref to every GetNextValue call, so these nine
            // calls must follow the order ToString writes the values in. The type of each literal
            // receiver only selects which extension overload runs for that field.
            parameters.Type = string.Empty.GetNextValue(ref input);
            parameters.SerialNumber = string.Empty.GetNextValue(ref input);
            parameters.FirmwareVersion1 = string.Empty.GetNextValue(ref input);
            parameters.FirmwareVersion2 = string.Empty.GetNextValue(ref input);
            parameters.Calibrated = false.GetNextValue(ref input);
            parameters.CalibratedCeph = false.GetNextValue(ref input);
            parameters.CalibrationTimestamp = DateTime.MinValue.GetNextValue(ref input);
            parameters.StandardDeviation = ((ushort)0).GetNextValue(ref input);
            parameters.AverageGain = ((ushort)0).GetNextValue(ref input);
            return parameters;
        }

        public override string ToString()
        {
            string SensorParameterString = String.Empty;

            // Strings are immutable, so the receiver itself never changes, and the text each
            // SetNextValue builds comes back only through the ref argument. The order of these
            // calls fixes the field order that Parse expects.
            SensorParameterString.SetNextValue(Type, ref SensorParameterString);
            SensorParameterString.SetNextValue(SerialNumber, ref SensorParameterString);
            SensorParameterString.SetNextValue(FirmwareVersion1, ref SensorParameterString);
            SensorParameterString.SetNextValue(FirmwareVersion2, ref SensorParameterString);
            SensorParameterString.SetNextValue(Calibrated, ref SensorParameterString);
            SensorParameterString.SetNextValue(CalibratedCeph, ref SensorParameterString);
            SensorParameterString.SetNextValue(CalibrationTimestamp, ref SensorParameterString);
            SensorParameterString.SetNextValue(StandardDeviation, ref SensorParameterString);
            SensorParameterString.SetNextValue(AverageGain, ref SensorParameterString);

            return SensorParameterString;
        }
        #endregion
        //============================================================================
        #region Operators
        public override int GetHashCode()
        {
            // Only the timestamp, serial number, Calibrated, StandardDeviation and AverageGain
            // feed the hash. This is a subset of what == compares, so equal values always hash
            // alike, and a null serial hashes the same as an empty one. The shifts move the bool
            // and the two counts to different bit positions before the XOR.
            return CalibrationTimestamp.GetHashCode() ^ (SerialNumber ?? string.Empty).GetHashCode() ^
                (Calibrated.GetHashCode() << 3) ^
                (StandardDeviation.GetHashCode() << 4) ^
                (AverageGain.GetHashCode() << 5);
        }

        /// <summary>
        /// The is test yields false for null or any other type, so those never count as equal. A
        /// boxed SensorParameters is unboxed into a copy and compared with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is SensorParameters && this == (SensorParameters)obj);
        }

        /// <summary>
        /// All nine values must match. Strings compare by content, so null and empty count as
        /// different, and timestamps compare by ticks alone. Any value added to GetHashCode must
        /// also be compared here.
        /// </summary>
        public static bool operator ==(SensorParameters a, SensorParameters b)
        {
            return
                (a.Type == b.Type) &&
                (a.SerialNumber == b.SerialNumber) &&
                (a.FirmwareVersion1 == b.FirmwareVersion1) &&
                (a.FirmwareVersion2 == b.FirmwareVersion2) &&
                (a.Calibrated == b.Calibrated) &&
                (a.CalibratedCeph == b.CalibratedCeph) &&
                (a.CalibrationTimestamp == b.CalibrationTimestamp) &&
                (a.StandardDeviation == b.StandardDeviation) &&
                (a.AverageGain == b.AverageGain);
        }

        public static bool operator !=(SensorParameters a, SensorParameters b)
        {
            return !(a == b);
        }
        #endregion
        //============================================================================
    }
}
