using System;

namespace SolriDor.Filters
{
    /// <summary>
    /// Gain profile of one calibration point: per-pixel gain correction and the dark tile average.
    /// </summary>
    [Serializable]
    public struct GAIN_PROFILE
    {
        public double[] gaincorr;
        public double[] tileaverage;
        public double targetgain;
    }

    /// <summary>
    /// Sensor calibration kept in the SOAP calibration file (first object of the file).
    /// </summary>
    [Serializable]
    public struct SENSOR_CAL
    {
        public GAIN_PROFILE[] gainprofile;
        public int numcalpoints;
        public ushort gapstart;
        public ushort gapend;
        public double[] blemish;
        public int numblemishes;
        public string serialnum;
        public ushort sensortype;
    }

    /// <summary>
    /// Sensor setup stored after SENSOR_CAL in the calibration file.
    /// </summary>
    [Serializable]
    public struct SENSOR_SETUP
    {
        public int CalFileVersion;
        public int AFEGain;
        public int AFEOffset;
        public int ExposureThreshold;
        public string CalibrationID;
    }
}
