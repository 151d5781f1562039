/*
 * Keeps the workstation-side picture of an imaging device's state as value-type records filled
 * from raw protocol bytes. Setters such as SetErrorCode, SetExposureTime or SetStatus take single
 * bytes or upper/lower byte pairs and turn them into ints or enum states. Reset puts each record
 * back to its sentinel defaults. StmDeviceParameters and StmDeviceMaintenanceParameters hold the
 * smaller records as public fields and reset them in place. The smaller records round-trip through
 * a string form, where ToString and Parse must walk the fields in the same order, and they compare
 * by value through ==, Equals and GetHashCode.
 */
using System;

namespace SolriDor.ProductPAN
{
	/// <summary>
	/// Run-time status of the device: timing and dosage values, error and message codes, position
	/// readings, plus nested sensor and real-time parameter records. Because this is a struct,
	/// every assignment or property return hands out a copy, so updates must go through a variable
	/// or field that holds the stored instance.
	/// </summary>
	public struct StmDeviceParameters
	{
		/// <summary>
		/// Sentinel that Reset writes into the time and dosage fields. The two-byte setters can
		/// only produce 0 to 65535, so -1 can never come from them and marks a value not yet
		/// received.
		/// </summary>
		public const int DefaultTime = -1;
		public const int DefaultDosage = -1;

        public SensorParameters CurrentSensorParameters;
        public SensorParameters CurrentSensorParametersCeph;
        /// <summary>
        /// These are fields rather than properties so that calls like
        /// CurrentRealTimeParameters.Reset() act on the stored struct; behind a property getter the
        /// call would change a temporary copy.
        /// </summary>
        public RealTimeParameters CurrentRealTimeParameters;
        private int _exposureTime;
        private int _coolDownTime;
        private int _acquisitionDosage;
        private int _segmentDelayTime;
        private int _systemErrorCode;
        private int _subSystemErrorCode;
        private RealTimeError _deviceErrorCode;
        private MessageCode _userMessageCode;
        private MessageCode _realTimeMessageCode;
        private MessageCode _sensorMessageCode;
        private MaintenanceMessageCode _maintenanceMessageCode;
        private DevicePositionStatus _position;
        private int _cuspidPosition;
        private int _cephalostatPos;

        public int ExposureTime
        {
            get { return _exposureTime; }
            set { _exposureTime = value; }
        }

        public int CoolDownTime
        {
            get { return _coolDownTime; }
            set { _coolDownTime = value; }
        }

        public int AcquisitionDosage
        {
            get { return _acquisitionDosage; }
            set { _acquisitionDosage = value; }
        }

        public int SegmentDelayTime
        {
            get { return _segmentDelayTime; }
            set { _segmentDelayTime = value; }
        }

        public int SystemErrorCode
        {
            get { return _systemErrorCode; }
            set { _systemErrorCode = value; }
        }

        public int SubSystemErrorCode
        {
            get { return _subSystemErrorCode; }
            set { _subSystemErrorCode = value; }
        }

        public RealTimeError DeviceErrorCode
        {
            get { return _deviceErrorCode; }
            set { _deviceErrorCode = value; }
        }

        public MessageCode UserMessageCode
        {
            get { return _userMessageCode; }
            set { _userMessageCode = value; }
        }

        public MessageCode RealTimeMessageCode
        {
            get { return _realTimeMessageCode; }
            set { _realTimeMessageCode = value; }
        }

        public MessageCode SensorMessageCode
        {
            get { return _sensorMessageCode; }
            set { _sensorMessageCode = value; }
        }

        public MaintenanceMessageCode MaintenanceMessageCode
        {
            get { return _maintenanceMessageCode; }
            set { _maintenanceMessageCode = value; }
        }

        public DevicePositionStatus PositionStatus
        {
            get { return _position; }
            set { _position = value; }
        }

        public int CuspidLightPosition
        {
            get { return _cuspidPosition; }
            set { _cuspidPosition = value; }
        }

        public int CephalostatPos
        {
            get { return _cephalostatPos; }
            set { _cephalostatPos = value; }
        }
		public void Reset()
		{
            CoolDownTime = DefaultTime;
            ExposureTime = DefaultTime;
            AcquisitionDosage = DefaultDosage;
            SegmentDelayTime = DefaultTime;
            SystemErrorCode = 0;
            SubSystemErrorCode = 0;
            DeviceErrorCode = RealTimeError.Unknown;
            UserMessageCode = MessageCode.None;
            RealTimeMessageCode = MessageCode.None;
            SensorMessageCode = MessageCode.None;
            _maintenanceMessageCode = MaintenanceMessageCode.None;
            PositionStatus = DevicePositionStatus.None;

            CurrentSensorParameters.Reset();
            CurrentRealTimeParameters.Reset();
            // CephalostatPos gets 255, the largest value SetCephalostatPosition can store from a
            // byte, rather than 0.
            CephalostatPos = 255;
        }

        public void SetPositionStatus(byte status)
        {
            // Only bit 0 of the status byte matters: set means Shipping and clear means
            // Operational. So 0x01 and 0xFF both give Shipping, while 0x00 and 0xFE give
            // Operational, and after this call the value is never None.
            PositionStatus = ((status & 1) != 0) ? DevicePositionStatus.Shipping : DevicePositionStatus.Operational;
        }
        /// <summary>
        /// Builds readable text from a raw major/minor error pair. Being static, it reads its two
        /// parameters, not the instance properties of the same name. For a known major the text is
        /// "Error code 101. &lt;major name&gt;: &lt;hex pair&gt;. &lt;minor name&gt;", where the
        /// minor is cast to the enum type that belongs to that major category.
        /// </summary>
        public static string GetErrorDescription(int SystemErrorCode, int SubSystemErrorCode)
        {
            string subError = "";
            // The major is cast through byte first, so only its low 8 bits choose the enum name
            // and the switch case; 0x103 is handled like 0x03.
            string err = "Error code 101. " + string.Format("{0}:", (RealTimeMajorErrorCode)(byte)SystemErrorCode);
            // X2 pads each code to at least two hex digits: major 3 and minor 10 give " 030A. ".
            // Values above 0xFF print more digits because the full int is formatted.
            err += string.Format(" {0:X2}{1:X2}. ", SystemErrorCode, SubSystemErrorCode);
            switch ((RealTimeMajorErrorCode)(byte)SystemErrorCode)
            {
                case RealTimeMajorErrorCode.WorkstationCommError:
                    subError = string.Format("{0}", (RealTimeError)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerCommError:
                    subError = string.Format("{0}", (MotorControllerError)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.XRayControllerCommError:
                    subError = string.Format("{0}", (XrayControllerError)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerVersionError:
                    subError = string.Format("{0}", (MotorControllerVersionError)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.XRayControllerVersionError:
                    subError = string.Format("{0}", (BadXrayControllerErrors)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.BoardError:
                    subError = string.Format("{0}", (ControllerBoardErrors)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.AnyKeyError:
                    subError = string.Format("{0}", (ControllerBoardErrors)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerPowerError:
                    subError = string.Format("{0}", (MotorControllerPowerErrors)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.CalibrationError:
                    subError = string.Format("{0}", (CalibrationErrors)SubSystemErrorCode);
                    break;
                case RealTimeMajorErrorCode.DevicePositionError:
                    subError = string.Format("{0}", (ShippingPosError)SubSystemErrorCode);
                    break;
                default:
                    // An unrecognised major throws away the prefix built above and starts the text
                    // over. The empty subError then becomes "Unknown error." through the length
                    // check below.
                    err = string.Format("Unknown RTC Error {0:X2}{1:X2}. ", SystemErrorCode, SubSystemErrorCode);
                    subError = "";
                    break;
            }
            // Casting an int to an enum with no matching member yields its digits as the name, so
            // minor 7 with no member gives "7". Short results like that, and the empty default
            // case, are replaced here; a digit string of three or more characters passes through
            // unchanged.
            if (subError.Length < 3) subError = "Unknown error.";
            err += subError;

            return err;
        }

		/// <summary>
		/// Stores the raw pair and folds it into one RealTimeError value. Each major category has a
		/// base member, and the minor is added to it as an offset: minor 0 gives the base itself,
		/// minor 2 the member two positions later. Within RealTimeError, each category's members
		/// must therefore stay in consecutive order after its base, or the mapping shifts.
		/// </summary>
		public void SetErrorCode(byte majorErrorCode, byte minorErrorCode)
		{
            SystemErrorCode = majorErrorCode;
            SubSystemErrorCode = minorErrorCode;
            switch ((RealTimeMajorErrorCode)majorErrorCode)
            {
                case RealTimeMajorErrorCode.WorkstationCommError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.WorkstationRTCReceive + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerCommError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.MotorControllerTransmit + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.XRayControllerCommError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.XRayControllerTransmit + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerVersionError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.MotorControllerOldVersion + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.XRayControllerVersionError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.XRayControllerOldVersion_MinorStatus + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.BoardError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.NIDAQ_Init + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.AnyKeyError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.TwoPlusKeys + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.MotorControllerPowerError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.MotorNotOn + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.CalibrationError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.CalibrationData_XRayParameters + minorErrorCode);
                    break;
                case RealTimeMajorErrorCode.DevicePositionError:
                    DeviceErrorCode = (RealTimeError)(RealTimeError.XclearanceExceeded + minorErrorCode);
                    break;
                // Majors with no case here still have their raw codes stored above but map to
                // Unknown, which GetErrorDescription reports as an unknown RTC error.
                default:
                    DeviceErrorCode = RealTimeError.Unknown;
                    break;
            }
        }
		/// <summary>
		/// Rebuilds a 16-bit big-endian value from two bytes: upper 0x01 and lower 0x2C give 256 +
		/// 44 = 300. The result always lies between 0 and 65535 and is never negative; the cuspid,
		/// cooldown, delay, cycle-count and laser-position setters use the same pattern.
		/// </summary>
		public void SetExposureTime(byte upper, byte lower)
		{
            ExposureTime = (upper << 8) + lower;
        }

		public void SetCuspidPosition(byte upper, byte lower)
		{
			CuspidLightPosition = (upper << 8) + lower;
		}
        public void SetCephalostatPosition(byte pos)
		{
			CephalostatPos = pos;
		}
		public void SetCooldownTime(byte upper, byte lower)
		{
            CoolDownTime = (upper << 8) + lower;
        }

		public void SetDelayTime(byte upper, byte lower)
		{
            SegmentDelayTime = (upper << 8) + lower;
        }
	}

	/// <summary>
	/// Diagnostic state used during maintenance: keypad, laser, switch and per-motor status, X-ray
	/// and calibration records, plus the running procedure and its cycle count.
	/// </summary>
	public struct StmDeviceMaintenanceParameters
	{
        public KeypadStatus CurrentKeypadStatus;
        public LasersStatus CurrentLasersStatus;
        public SwitchStatus CurrentSwitchStatus;
        public MotorStatus AllMotorsStatus;
        public MotorStatus RMotorStatus;
        public MotorStatus XMotorStatus;
        public MotorStatus YMotorStatus;
        public MotorStatus SXMotorStatus;
        public MotorStatus SYMotorStatus;
        public MotorStatus WMotorStatus;
        public ColumnMotorStatus CMotorStatus; // same property as StmDeviceMotionParameters, but it's NOT a reference.  please leave alone.
        public MotorStatus LMotorStatus;

        public XRayStatus CurrentXRayStatus;
        public CollimatorCalibrationParameters CollimatorParameters;
        public RealTimeDataParameters RealTimeData;
        public XRayCalibrationParameters XRayParameters;
        private MaintenanceProcedure _currentProcedure;
        private int _currentCycleCount;

        public MaintenanceProcedure CurrentProcedure
        {
            get { return _currentProcedure; }
            set { _currentProcedure = value; }
        }

        public int CurrentCycleCount
        {
            get { return _currentCycleCount; }
            set { _currentCycleCount = value; }
        }
        /// <summary>
        /// Resets each nested record through its field so that the change lands on the stored
        /// struct, then clears the procedure and the count.
        /// </summary>
        public void Reset()
        {
            CurrentKeypadStatus.Reset();
            CurrentLasersStatus.Reset();
            CurrentSwitchStatus.Reset();
            RMotorStatus.Reset();
            XMotorStatus.Reset();
            YMotorStatus.Reset();
            SXMotorStatus.Reset();
            SYMotorStatus.Reset();
            WMotorStatus.Reset();
            CMotorStatus.Reset();
            LMotorStatus.Reset();
            CurrentXRayStatus.Reset();
            CollimatorParameters.Reset();
            RealTimeData.Reset();
            XRayParameters.Reset();
            CurrentProcedure = MaintenanceProcedure.None;
            CurrentCycleCount = 0;
        }

        /// <summary>
        /// The cycle count arrives as two bytes, upper first: 0x00, 0x05 give 5, and 0xFF, 0xFF
        /// give 65535, the most it can show.
        /// </summary>
        public void SetCycleCount(byte upper, byte lower)
        {
            CurrentCycleCount = (upper << 8) + lower;
        }
	}

	// Structure for RTC Program and sensor version for compatibility

	public struct RealTimeParameters
	{
        public const byte CurrentProtocolVersion = 9;
        public const byte CurrentMajorVersion = 3;

        // ProgramVersion [4bits MajorVersion, 4bits MinorVersion]

        //** these three are sent via the UserProfile transmissions
        //   RTC3 and up send these down with UserProfile
        private byte _programMinorVersion;
        private byte _rtcProtocolVersion;
        private byte _cephSupport;
        //***

        public byte Version
        {
            get { return _programMinorVersion; }
            set { _programMinorVersion = value; }
        }

        /// <summary>
        /// 4 bit Protocol version
        /// </summary>
        public byte ProtocolVersion
        {
            get { return _rtcProtocolVersion; }
            set { _rtcProtocolVersion = value; }
        }

        public byte CephSupport
        {
            get { return _cephSupport; }
            set { _cephSupport = value; }
        }
        
        /// <summary>
        /// Has no backing field of its own. It is derived from Version through the MajorNibble
        /// extension on each read, so it changes whenever Version does.
        /// </summary>
        public byte MajorVersion
        {
            get { return Version.MajorNibble(); }
        }

        /// <summary>
        /// Afterwards IsValid returns false, because both fields it checks are zero. CephSupport
        /// keeps its value.
        /// </summary>
        public void Reset()
        {
            Version = 0;
            ProtocolVersion = 0;
        }

        /// <summary>
        /// Zero in either field means the version data has not been received or parsed. A record
        /// fresh from Reset is therefore invalid.
        /// </summary>
        public bool IsValid()
        {
            return (Version != 0 && ProtocolVersion != 0);
        }

		/// <summary>
		/// Serialises Version, then ProtocolVersion, with the SetNextValue string extension,
		/// appending into res through the ref argument; Parse must read them back in the same
		/// order. CephSupport is not part of this text, nor of equality or hashing.
		/// </summary>
		public override string ToString()
		{
            string res = string.Empty;
            res.SetNextValue(Version, ref res);
            res.SetNextValue(ProtocolVersion, ref res);
            return res;
		}

		/// <summary>
		/// Reads the fields back in the order ToString wrote them. The status string is passed by
		/// ref, so each GetNextValue call can consume its part before the next one reads. The
		/// receiver value only selects which typed extension is called.
		/// </summary>
		public static RealTimeParameters Parse(string status)
		{
			RealTimeParameters res = new RealTimeParameters();
            res.Version = res.Version.GetNextValue(ref status);
            res.ProtocolVersion = res.ProtocolVersion.GetNextValue(ref status);
			return res;
		}

        /// <summary>
        /// Shift binds tighter than XOR, so this computes Version ^ (ProtocolVersion &lt;&lt; 3):
        /// Version 0x31 and protocol 9 give 0x31 ^ 0x48 = 0x79. Values equal under == always hash
        /// the same.
        /// </summary>
        public override int GetHashCode()
        {
            return Version.GetHashCode() ^
                ProtocolVersion.GetHashCode() << 3;
        }

        /// <summary>
        /// Null and boxed values of other types return false before the unboxing cast runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RealTimeParameters && this == (RealTimeParameters)obj;
        }

        public static bool operator ==(RealTimeParameters a, RealTimeParameters b)
        {
            return a.Version == b.Version && a.ProtocolVersion == b.ProtocolVersion;
        }

        public static bool operator !=(RealTimeParameters a, RealTimeParameters b)
        {
            return !(a == b);
        }

    }
    /// <summary>
    /// Four keypad keys, each On, Off or Unknown, decoded from one status byte.
    /// </summary>
    public struct KeypadStatus
    {
        private StmDeviceComponentStatus _column_up;
        private StmDeviceComponentStatus _column_down;
        private StmDeviceComponentStatus _wands;
        private StmDeviceComponentStatus _lasers;

        public StmDeviceComponentStatus ColumnUp_Key
        {
            get { return _column_up; }
            set { _column_up = value; }
        }

        public StmDeviceComponentStatus ColumnDown_Key
        {
            get { return _column_down; }
            set { _column_down = value; }
        }

        public StmDeviceComponentStatus Wands_Key
        {
            get { return _wands; }
            set { _wands = value; }
        }

        public StmDeviceComponentStatus Lasers_Key
        {
            get { return _lasers; }
            set { _lasers = value; }
        }

        public void Reset()
        {
            ColumnUp_Key = StmDeviceComponentStatus.Unknown;
            ColumnDown_Key = StmDeviceComponentStatus.Unknown;
            Wands_Key = StmDeviceComponentStatus.Unknown;
            Lasers_Key = StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// Bits 3 to 0 map to ColumnUp, ColumnDown, Wands and Lasers in that order: status 0x0A
        /// (binary 1010) turns ColumnUp and Wands On and the other two Off. Higher bits are
        /// ignored. Every key leaves this call as On or Off, so IsValid then holds.
        /// </summary>
        public void SetStatus(byte status)
        {
            ColumnUp_Key = ((status & 8) != 0) ? StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
            ColumnDown_Key = ((status & 4) != 0) ? StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
            Wands_Key = ((status & 2) != 0) ? StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
            Lasers_Key = ((status & 1) != 0) ? StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
        }
        /// <summary>
        /// True only once every key has been set by SetStatus or Parse; Reset makes it false.
        /// </summary>
        public bool IsValid()
        {
            return (ColumnUp_Key != StmDeviceComponentStatus.Unknown
                && ColumnDown_Key != StmDeviceComponentStatus.Unknown
                && Wands_Key != StmDeviceComponentStatus.Unknown
                && Lasers_Key != StmDeviceComponentStatus.Unknown);
        }
        /// <summary>
        /// Writes the four keys in a fixed order that Parse relies on.
        /// </summary>
        public override string ToString()
        {
            string res = string.Empty;
            res.SetNextValue(ColumnUp_Key, ref res);
            res.SetNextValue(ColumnDown_Key, ref res);
            res.SetNextValue(Wands_Key, ref res);
            res.SetNextValue(Lasers_Key, ref res);
            return res;
        }

        /// <summary>
        /// Reads the keys in the same order ToString wrote them, each call consuming from the ref
        /// status string.
        /// </summary>
        public static KeypadStatus Parse(string status)
        {
            KeypadStatus res = new KeypadStatus();
            res.ColumnUp_Key = res.ColumnUp_Key.GetNextValue(ref status);
            res.ColumnDown_Key = res.ColumnDown_Key.GetNextValue(ref status);
            res.Wands_Key = res.Wands_Key.GetNextValue(ref status);
            res.Lasers_Key = res.Lasers_Key.GetNextValue(ref status);
            return res;
        }

        /// <summary>
        /// Because shifts bind before XOR, each key's enum hash lands at its own bit offset (0 to
        /// 3). Swapping the states of two keys therefore usually changes the result.
        /// </summary>
        public override int GetHashCode()
        {
            return ColumnUp_Key.GetHashCode() ^
                ColumnDown_Key.GetHashCode() << 1 ^
                Wands_Key.GetHashCode() << 2 ^
                Lasers_Key.GetHashCode() << 3;
        }

        public override bool Equals(object obj)
        {
            return obj is KeypadStatus && this == (KeypadStatus)obj;
        }

        public static bool operator ==(KeypadStatus a, KeypadStatus b)
        {
            return a.ColumnUp_Key == b.ColumnUp_Key
                && a.ColumnDown_Key == b.ColumnDown_Key
                && a.Wands_Key == b.Wands_Key
                && a.Lasers_Key == b.Lasers_Key;
        }

        public static bool operator !=(KeypadStatus a, KeypadStatus b)
        {
            return !(a == b);
        }

    }
    /// <summary>
    /// Pan and ceph laser states plus a potentiometer reading for the laser position.
    /// </summary>
    public struct LasersStatus
    {
        /// <summary>
        /// Equals the value SetPosition gives for bytes 0xFF, 0xFF, the top of its 0 to 65535
        /// range.
        /// </summary>
        public const int DefaultPosition = 65535;
        private StmDeviceComponentStatus _pan_laser;
        private StmDeviceComponentStatus _ceph_laser;
        private int _position;

        public StmDeviceComponentStatus Pan_Laser
        {
            get { return _pan_laser; }
            set { _pan_laser = value; }
        }

        public StmDeviceComponentStatus Ceph_Laser
        {
            get { return _ceph_laser; }
            set { _ceph_laser = value; }
        }

        public int PositionPotentiometerValue
        {
            get { return _position; }
            set { _position = value; }
        }

        public void Reset()
        {
            Pan_Laser = StmDeviceComponentStatus.Unknown;
            Ceph_Laser = StmDeviceComponentStatus.Unknown;
            PositionPotentiometerValue = DefaultPosition;
            
        }

        /// <summary>
        /// Reads bit 4 (16) for the pan laser and bit 5 (32) for the ceph laser; these do not
        /// overlap bits 0 to 3, which KeypadStatus reads. Status 0x30 turns both On, and 0x10 turns
        /// only Pan On. The position is left unchanged.
        /// </summary>
        public void SetStatus(byte status)
        {
            Pan_Laser = ((status & 16) != 0) ? StmDeviceComponentStatus.On: StmDeviceComponentStatus.Off;
            Ceph_Laser = ((status & 32) != 0) ? StmDeviceComponentStatus.On: StmDeviceComponentStatus.Off;
        }

        public void SetPosition(byte upper, byte lower)
        {
            PositionPotentiometerValue = (upper << 8) + lower;
        }

        /// <summary>
        /// Only the two laser states count. The position is not checked, so a record still holding
        /// DefaultPosition can be valid.
        /// </summary>
        public bool IsValid()
        {
            return (Pan_Laser != StmDeviceComponentStatus.Unknown
                && Ceph_Laser != StmDeviceComponentStatus.Unknown);
        }
        public override string ToString()
        {
            string res = string.Empty;
            res.SetNextValue(Pan_Laser, ref res);
            res.SetNextValue(Ceph_Laser, ref res);
            res.SetNextValue(PositionPotentiometerValue, ref res);
            return res;
        }

        /// <summary>
        /// The order pan, ceph, position mirrors ToString; changing one without the other misreads
        /// stored strings.
        /// </summary>
        public static LasersStatus Parse(string status)
        {
            LasersStatus res = new LasersStatus();
            res.Pan_Laser = res.Pan_Laser.GetNextValue(ref status);
            res.Ceph_Laser = res.Ceph_Laser.GetNextValue(ref status);
            res.PositionPotentiometerValue = res.PositionPotentiometerValue.GetNextValue(ref status);
            return res;
        }

        /// <summary>
        /// Position is left out of the hash but included in ==. That is allowed, since values equal
        /// under == still share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Pan_Laser.GetHashCode() ^ Ceph_Laser.GetHashCode() << 1;
        }

        public override bool Equals(object obj)
        {
            return obj is LasersStatus && this == (LasersStatus)obj;
        }

        public static bool operator ==(LasersStatus a, LasersStatus b)
        {
            return a.Pan_Laser == b.Pan_Laser && a.Ceph_Laser == b.Ceph_Laser && a.PositionPotentiometerValue == b.PositionPotentiometerValue;
        }

        public static bool operator !=(LasersStatus a, LasersStatus b)
        {
            return !(a == b);
        }

    }


}
