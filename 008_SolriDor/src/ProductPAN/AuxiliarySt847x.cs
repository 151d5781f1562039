using System;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Defines the switch status
    /// </summary>
    public struct SwitchStatus
    {
        /// <summary>
        /// Defines the emergencyStopSwitch
        /// </summary>
        private StmDeviceComponentStatus emergencyStopSwitch;

        /// <summary>
        /// Defines the exposureSwitch
        /// </summary>
        private StmDeviceComponentStatus exposureSwitch;

        /// <summary>
        /// Gets or sets the EmergencyStop_Switch
        /// </summary>
        public StmDeviceComponentStatus EmergencyStop_Switch { get => emergencyStopSwitch; set => emergencyStopSwitch = value; }

        /// <summary>
        /// Gets or sets the Exposure_Switch
        /// </summary>
        public StmDeviceComponentStatus Exposure_Switch { get => exposureSwitch; set => exposureSwitch = value; }

        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset()
        {
            // Unknown marks a value not yet received, and IsValid stays false until SetStatus or
            // Parse fills both fields.
            EmergencyStop_Switch = StmDeviceComponentStatus.Unknown;
            Exposure_Switch = StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The SetStatus
        /// </summary>
        /// <param name="status">The status<see cref="byte"/></param>
        public void SetStatus(byte status)
        {
            // A set bit maps to On and a clear bit to Off. Unknown never comes out of here, so
            // IsValid is true after any SetStatus.
            EmergencyStop_Switch = (status & (byte)StmAuxiliaryComponentBits.EmergencyStop) != 0 ?
                StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
            Exposure_Switch = (status & (byte)StmAuxiliaryComponentBits.ExposureSwitch) != 0 ?
                StmDeviceComponentStatus.On : StmDeviceComponentStatus.Off;
        }

        /// <summary>
        /// The IsValid
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsValid()
        { return EmergencyStop_Switch != StmDeviceComponentStatus.Unknown && Exposure_Switch != StmDeviceComponentStatus.Unknown; }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        override public String ToString()
        {
            String value = String.Empty;
            // The order must match Parse: emergency stop first, then the exposure switch.
            value.SetNextValue(EmergencyStop_Switch, ref value);
            value.SetNextValue(Exposure_Switch, ref value);
            return value;
        }

        /// <summary>
        /// The Parse
        /// </summary>
        /// <param name="status">The status<see cref="string"/></param>
        /// <returns>The <see cref="SwitchStatus"/></returns>
        public static SwitchStatus Parse(string status)
        {
            SwitchStatus retVal = new SwitchStatus();
            // The status string is passed by ref, so each read advances past one token. The order
            // must equal ToString.
            retVal.EmergencyStop_Switch = retVal.EmergencyStop_Switch.GetNextValue(ref status);
            retVal.Exposure_Switch = retVal.Exposure_Switch.GetNextValue(ref status);
            return retVal;
        }

        public override Int32 GetHashCode()
        {
            return EmergencyStop_Switch.GetHashCode() ^
                   Exposure_Switch.GetHashCode() << 1;
        }

        public override bool Equals(object obj)
        {
            // The type test comes before the unboxing cast, so an object of another type returns
            // false instead of throwing.
            return obj != null && obj is SwitchStatus && this == (SwitchStatus)obj;
        }

        public static bool operator ==(SwitchStatus a, SwitchStatus b)
        {
            // Return true if the fields match:
            return a.EmergencyStop_Switch == b.EmergencyStop_Switch &&
                   a.Exposure_Switch == b.Exposure_Switch;

        }

        public static bool operator !=(SwitchStatus a, SwitchStatus b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Defines the motor status
    /// </summary>
    public struct MotorStatus
    {
        #region Structures
        /// <summary>
        /// Defines the DefaultPosition
        /// </summary>
        public const int DefaultPosition = 0xffff;

        /// <summary>
        /// Defines the motionPending
        /// </summary>
        private StmDeviceComponentStatus motionPending;

        /// <summary>
        /// Defines the moving
        /// </summary>
        private StmDeviceComponentStatus moving;

        /// <summary>
        /// Defines the atHome
        /// </summary>
        private StmDeviceComponentStatus atHome;

        /// <summary>
        /// Defines the atCenter
        /// </summary>
        private StmDeviceComponentStatus atCenter;

        /// <summary>
        /// Defines the calibrated
        /// </summary>
        private StmDeviceComponentStatus calibrated;

        /// <summary>
        /// Defines the positionPotentiometerValue
        /// </summary>
        private int positionPotentiometerValue;

        /// <summary>
        /// Defines the optoOffset
        /// </summary>
        private int optoOffset;

        /// <summary>
        /// Gets or sets the MotionPending
        /// </summary>
        public StmDeviceComponentStatus MotionPending { get => motionPending; set => motionPending = value; }

		/// <summary>
		/// Gets or sets the Moving
		/// </summary>
		public StmDeviceComponentStatus Moving { get => moving; set => moving = value; }
		public StmDeviceComponentStatus AtHome { get => atHome; set => atHome = value; }
        /// <summary>
        /// Gets or sets the AtCenter
        /// </summary>
        public StmDeviceComponentStatus AtCenter { get => atCenter; set => atCenter = value; }

		/// <summary>
		/// Gets or sets the Calibrated
		/// </summary>
		public StmDeviceComponentStatus Calibrated { get => calibrated; set => calibrated = value; }

		/// <summary>
		/// Gets or sets the PositionPotentiometerValue
		/// </summary>
		public int PositionPotentiometerValue { get => positionPotentiometerValue; set => positionPotentiometerValue = value; }

		/// <summary>
		/// Gets or sets the OptoOffset
		/// </summary>
		public int OptoOffset { get => optoOffset; set => optoOffset = value; }
		#endregion Structures
        #region Properties

        #endregion

		#region Methods

		/// <summary>
		/// The Reset
		/// </summary>
		public void Reset()
        {
            // Unknown makes IsValid false until the next status byte. The position goes to
            // DefaultPosition rather than 0, so "no reading" differs from a real zero.
            MotionPending = StmDeviceComponentStatus.Unknown;
            Moving = StmDeviceComponentStatus.Unknown;
            AtHome = StmDeviceComponentStatus.Unknown;
            AtCenter = StmDeviceComponentStatus.Unknown;
            Calibrated = StmDeviceComponentStatus.Unknown;
            PositionPotentiometerValue = DefaultPosition;
            OptoOffset = 0;
        }

        /// <summary>
        /// The SetStatus
        /// </summary>
        /// <param name="status">The status<see cref="byte"/></param>
        public void SetStatus(byte status)
        {
            // Each bit maps only to OK or Error. After SetStatus all five flags are known and
            // IsValid returns true. Position and offset are not touched here.
            MotionPending = (status & (byte)StmMotorComponentBits.MotionPendingBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Moving = (status & (byte)StmMotorComponentBits.MotionUnderwayBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            AtHome = (status & (byte)StmMotorComponentBits.MotorAtHome) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            AtCenter = (status & (byte)StmMotorComponentBits.MotorAtCenter) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Calibrated = (status & (byte)StmMotorComponentBits.YawCalibrated) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
        }

        /// <summary>
        /// The SetPosition
        /// </summary>
        /// <param name="upper">The upper<see cref="byte"/></param>
        /// <param name="lower">The lower<see cref="byte"/></param>
        public void SetPosition(byte upper, byte lower)
        {
            // Both bytes are treated as unsigned, giving 0..65535. For example, 0x12 and 0x34 give
            // 4660. The top value, 0xFF 0xFF, equals DefaultPosition, so a real reading of 65535
            // cannot be told apart from a reset position.
            PositionPotentiometerValue = (upper << 8) + lower;
        }

        /// <summary>
        /// The SetOffset
        /// </summary>
        /// <param name="upper">The upper<see cref="byte"/></param>
        /// <param name="lower">The lower<see cref="byte"/></param>
        public void SetOffset(byte upper, byte lower)
        {
            // The upper byte is cast to sbyte first, so the 16-bit value comes out signed. For
            // example, upper 0xFF and lower 0x10 give -256 + 16 = -240, and upper 0x01 and lower
            // 0x02 give 258. The lower byte is still added unsigned, so the range is
            // -32768..32767.
            OptoOffset = (((sbyte)upper) << 8) + lower;
        }

        /// <summary>
        /// The IsValid
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsValid()
        {
            return this.MotionPending != StmDeviceComponentStatus.Unknown &&
                   this.Moving != StmDeviceComponentStatus.Unknown &&
                   this.AtHome != StmDeviceComponentStatus.Unknown &&
                   this.AtCenter != StmDeviceComponentStatus.Unknown &&
                   this.Calibrated != StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        override public String ToString()
        {
            String value = String.Empty;
            // Each call adds the next field to value through the ref argument. The order of the
            // calls defines the text layout that Parse consumes.
            value.SetNextValue(MotionPending, ref value);
            value.SetNextValue(Moving, ref value);
            value.SetNextValue(AtHome, ref value);
            value.SetNextValue(AtCenter, ref value);
            value.SetNextValue(Calibrated, ref value);
            // The two ints follow the five status values. Parse reads them back in the same
            // places.
            value.SetNextValue(PositionPotentiometerValue, ref value);
            value.SetNextValue(OptoOffset, ref value);
            return value;
        }

        /// <summary>
        /// The Parse
        /// </summary>
        /// <param name="status">The status<see cref="string"/></param>
        /// <returns>The <see cref="MotorStatus"/></returns>
        public static MotorStatus Parse(string status)
        {
            MotorStatus retVal = new MotorStatus();
            // The fields are read in the same order ToString writes them. Reordering either side
            // shifts every later field.
            retVal.MotionPending = retVal.MotionPending.GetNextValue(ref status);
            retVal.Moving = retVal.Moving.GetNextValue(ref status);
            retVal.AtHome = retVal.AtHome.GetNextValue(ref status);
            retVal.AtCenter = retVal.AtCenter.GetNextValue(ref status);
            retVal.Calibrated = retVal.Calibrated.GetNextValue(ref status);
            retVal.PositionPotentiometerValue = retVal.PositionPotentiometerValue.GetNextValue(ref status);
            retVal.OptoOffset = retVal.OptoOffset.GetNextValue(ref status);
            return retVal;
        }

        #endregion

        #region Operators

        public override Int32 GetHashCode()
        {
            // The fields left out of the hash are still compared by ==, so equal values always
            // hash equal. Records that differ only in those fields collide.
            return MotionPending.GetHashCode() ^
                    Moving.GetHashCode() << 1 ^
                    AtCenter.GetHashCode() << 2 ^
                    Calibrated.GetHashCode() << 3;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is MotorStatus && this == (MotorStatus)obj;
        }

        public static bool operator ==(MotorStatus a, MotorStatus b)
        {
            // Return true if the fields match:
            return  a.MotionPending == b.MotionPending &&
                    a.Moving == b.Moving &&
                    a.AtHome == b.AtHome &&
                    a.AtCenter == b.AtCenter &&
                    a.Calibrated == b.Calibrated &&
                    a.PositionPotentiometerValue == b.PositionPotentiometerValue &&
                    a.OptoOffset == b.OptoOffset;
        }

        public static bool operator !=(MotorStatus a, MotorStatus b)
        {
            return !(a == b);
        }

        #endregion
    }

    /// <summary>
    /// Defines the column motor status
    /// </summary>
    public struct ColumnMotorStatus
    {
        #region Structures

        /// <summary>
        /// Defines the motionPending
        /// </summary>
        private StmDeviceComponentStatus motionPending;

        /// <summary>
        /// Defines the moving
        /// </summary>
        private StmDeviceComponentStatus moving;

        /// <summary>
        /// Defines the atHomeBottom
        /// </summary>
        private StmDeviceComponentStatus atHomeBottom;

        /// <summary>
        /// Defines the atHomeTop
        /// </summary>
        private StmDeviceComponentStatus atHomeTop;

        /// <summary>
        /// Gets or sets the MotionPending
        /// </summary>
        public StmDeviceComponentStatus MotionPending { get => motionPending; set => motionPending = value; }

		/// <summary>
		/// Gets or sets the Moving
		/// </summary>
		public StmDeviceComponentStatus Moving { get => moving; set => moving = value; }
        public StmDeviceComponentStatus AtHomeBottom { get => atHomeBottom; set => atHomeBottom = value; }

		/// <summary>
		/// Gets or sets the AtHomeTop
		/// </summary>
		public StmDeviceComponentStatus AtHomeTop { get => atHomeTop; set => atHomeTop = value; }
        #endregion Structures
        #region Properties

        #endregion

		#region Methods

		/// <summary>
		/// The Reset
		/// </summary>
		public void Reset()
        {
            // Everything is back to Unknown, so IsValid is false until the next SetStatus.
            MotionPending = StmDeviceComponentStatus.Unknown;
            Moving = StmDeviceComponentStatus.Unknown;
            AtHomeBottom = StmDeviceComponentStatus.Unknown;
            AtHomeTop = StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The SetStatus
        /// </summary>
        /// <param name="status">The status<see cref="byte"/></param>
        public void SetStatus(byte status)
        {
            // A clear bit means Error, not Unknown, so one status byte makes the record valid.
            // AtHomeBottom and AtHomeTop are decoded from separate bits and can both be set.
            MotionPending = (status & (byte)StmColumnMotorComponentBits.MotionPendingBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Moving = (status & (byte)StmColumnMotorComponentBits.MotionUnderwayBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            AtHomeBottom = (status & (byte)StmColumnMotorComponentBits.AtHomeBottom) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            AtHomeTop = ((status & (byte)StmColumnMotorComponentBits.AtHomeTop) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error);
        }

        /// <summary>
        /// The IsValid
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsValid()
        {
            return this.MotionPending != StmDeviceComponentStatus.Unknown &&
                   this.Moving != StmDeviceComponentStatus.Unknown &&
                   this.AtHomeBottom != StmDeviceComponentStatus.Unknown &&
                   this.AtHomeTop != StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        override public String ToString()
        {
            String value = String.Empty;
            value.SetNextValue(MotionPending, ref value);
            value.SetNextValue(Moving, ref value);
            value.SetNextValue(AtHomeBottom, ref value);
            value.SetNextValue(AtHomeTop, ref value);
            return value;
        }

        /// <summary>
        /// The Parse
        /// </summary>
        /// <param name="status">The status<see cref="string"/></param>
        /// <returns>The <see cref="ColumnMotorStatus"/></returns>
        public static ColumnMotorStatus Parse(string status)
        {
            ColumnMotorStatus retVal = new ColumnMotorStatus();
            // The reads follow the same order as ToString: pending, moving, bottom, top.
            retVal.MotionPending = retVal.MotionPending.GetNextValue(ref status);
            retVal.Moving = retVal.Moving.GetNextValue(ref status);
            retVal.AtHomeBottom = retVal.AtHomeBottom.GetNextValue(ref status);
            retVal.AtHomeTop = retVal.AtHomeTop.GetNextValue(ref status);
            return retVal;
        }

        #endregion

        #region Operators

        public override Int32 GetHashCode()
        {
            // The shifts spread the four flags across different bits before XOR, which reduces
            // collisions between records with swapped flag values.
            return MotionPending.GetHashCode() ^
                    Moving.GetHashCode() << 3 ^
                    AtHomeBottom.GetHashCode() << 4 ^
                    AtHomeTop.GetHashCode() << 5;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is ColumnMotorStatus && this == (ColumnMotorStatus)obj;
        }

        public static bool operator ==(ColumnMotorStatus a, ColumnMotorStatus b)
        {
            // Return true if the fields match:
            return  a.MotionPending == b.MotionPending &&
                    a.Moving == b.Moving &&
                    a.AtHomeBottom == b.AtHomeBottom &&
                    a.AtHomeTop == b.AtHomeTop;
        }

        public static bool operator !=(ColumnMotorStatus a, ColumnMotorStatus b)
        {
            return !(a == b);
        }

        #endregion
    }

    /// <summary>
    /// Defines the x ray status
    /// </summary>
    public struct XRayStatus
    {
        #region Structures

        /// <summary>
        /// Defines the ready
        /// </summary>
        private StmDeviceComponentStatus ready;

        /// <summary>
        /// Defines the cooling
        /// </summary>
        private StmDeviceComponentStatus cooling;

        /// <summary>
        /// Defines the exposing
        /// </summary>
        private StmDeviceComponentStatus exposing;

        /// <summary>
        /// Defines the aligned
        /// </summary>
        private StmDeviceComponentStatus aligned;

        /// <summary>
        /// Gets or sets the Ready
        /// </summary>
        public StmDeviceComponentStatus Ready { get => ready; set => ready = value; }

		/// <summary>
		/// Gets or sets the Cooling
		/// </summary>
		public StmDeviceComponentStatus Cooling { get => cooling; set => cooling = value; }

        public StmDeviceComponentStatus Exposing { get => exposing; set => exposing = value; }

		/// <summary>
		/// Gets or sets the Aligned
		/// </summary>
		public StmDeviceComponentStatus Aligned { get => aligned; set => aligned = value; }
        #endregion Structures
        #region Properties

        #endregion

		#region Methods

		/// <summary>
		/// The Reset
		/// </summary>
		public void Reset()
        {
            // Unknown keeps IsValid false until a source status byte arrives.
            Ready = StmDeviceComponentStatus.Unknown;
            Cooling = StmDeviceComponentStatus.Unknown;
            Exposing = StmDeviceComponentStatus.Unknown;
            Aligned = StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The SetStatus
        /// </summary>
        /// <param name="status">The status<see cref="byte"/></param>
        public void SetStatus(byte status)
        {
            // Each source bit becomes OK or Error. Once any byte has been applied, Unknown is
            // gone.
            Ready = (status & (byte)StmSourceComponentBits.ReadyBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Cooling = (status & (byte)StmSourceComponentBits.CoolingBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Exposing = (status & (byte)StmSourceComponentBits.ExposingBit) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
            Aligned = (status & (byte)StmSourceComponentBits.XRayIsAligned) != 0 ?
                StmDeviceComponentStatus.OK : StmDeviceComponentStatus.Error;
        }

        /// <summary>
        /// The IsValid
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsValid()
        {
            return this.Ready != StmDeviceComponentStatus.Unknown &&
                   this.Cooling != StmDeviceComponentStatus.Unknown &&
                   this.Exposing != StmDeviceComponentStatus.Unknown &&
                   this.Aligned != StmDeviceComponentStatus.Unknown;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        override public String ToString()
        {
            String value = String.Empty;
            value.SetNextValue(Ready, ref value);
            value.SetNextValue(Cooling, ref value);
            value.SetNextValue(Exposing, ref value);
            value.SetNextValue(Aligned, ref value);
            return value;
        }

        /// <summary>
        /// The Parse
        /// </summary>
        /// <param name="status">The status<see cref="string"/></param>
        /// <returns>The <see cref="XRayStatus"/></returns>
        public static XRayStatus Parse(string status)
        {
            XRayStatus retVal = new XRayStatus();
            // The reads follow the order written by ToString: Ready, Cooling, Exposing, Aligned.
            retVal.Ready = retVal.Ready.GetNextValue(ref status);
            retVal.Cooling = retVal.Cooling.GetNextValue(ref status);
            retVal.Exposing = retVal.Exposing.GetNextValue(ref status);
            retVal.Aligned = retVal.Exposing.GetNextValue(ref status);
            return retVal;
        }

        #endregion

        #region Operators

        public override Int32 GetHashCode()
        {
            // The distinct shifts keep the same status in different fields from cancelling out
            // under XOR.
            return Ready.GetHashCode() ^
                   Cooling.GetHashCode() << 7 ^
                   Exposing.GetHashCode() << 5 ^
                   Aligned.GetHashCode() << 2;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is XRayStatus && this == (XRayStatus)obj;
        }

        public static bool operator ==(XRayStatus a, XRayStatus b)
        {
            // Return true if the fields match:
            return   a.Ready == b.Ready &&
                     a.Cooling == b.Cooling &&
                     a.Exposing == b.Exposing &&
                     a.Aligned == b.Aligned;
        }

        public static bool operator !=(XRayStatus a, XRayStatus b)
        {
            return !(a == b);
        }

        #endregion
    }

    /// <summary>
    /// Defines the stm maintenance status
    /// </summary>
    public struct StmMaintenanceStatus
    {
        #region Structures

        /// <summary>
        /// Defines the statusType
        /// </summary>
        private MaintenanceParameterType statusType;

        /// <summary>
        /// Defines the parameterType
        /// </summary>
        private MaintenanceParameterType parameterType;

        /// <summary>
        /// Gets or sets the StatusType
        /// </summary>
        public MaintenanceParameterType StatusType { get => statusType; set => statusType = value; }

		/// <summary>
		/// Gets or sets the ParameterType
		/// </summary>
		public MaintenanceParameterType ParameterType { get => parameterType; set => parameterType = value; }
        #endregion Structures
        #region Properties

        #endregion

        #region Methods



        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset()
        {
            // None for both fields makes the implicit byte conversion give the value of None ORed
            // with itself.
            StatusType = MaintenanceParameterType.None;
            ParameterType = MaintenanceParameterType.None;
        }

		#endregion

		#region conversions/casts
        /// <summary>
        /// The two flag values are ORed into one byte, so any bits they share merge. Each value is
        /// cast to byte first, so anything above the low 8 bits is dropped.
        /// </summary>
        public static implicit operator byte(StmMaintenanceStatus status) { return (byte)((byte)status.ParameterType | (byte)status.StatusType); }
        #endregion
	}

    /// <summary>
    /// Defines the collimator calibration parameters
    /// </summary>
    public struct CollimatorCalibrationParameters
    {
        #region Structures

        /// <summary>
        /// Defines the AdjustmentMargin
        /// </summary>
        public const double AdjustmentMargin = (double).25;

        /// <summary>
        /// Defines the initial_centerx
        /// </summary>
        private UInt16 initial_centerx;

        /// <summary>
        /// Defines the offset_leftx
        /// </summary>
        private Int16 offset_leftx;

        /// <summary>
        /// Defines the offset_rightx
        /// </summary>
        private Int16 offset_rightx;

        /// <summary>
        /// Defines the offset_lefty
        /// </summary>
        private Int16 offset_lefty;

        /// <summary>
        /// Defines the offset_righty
        /// </summary>
        private Int16 offset_righty;

        /// <summary>
        /// Defines the anglex
        /// </summary>
        private Double anglex;

        /// <summary>
        /// Defines the exposure_level
        /// </summary>
        private Double exposure_level;

        /// <summary>
        /// Defines the noise_level
        /// </summary>
        private Double noise_level;

        /// <summary>
        /// Defines the num_adjustment_turns
        /// </summary>
        private Double num_adjustment_turns;

        /// <summary>
        /// Defines the failure_mode
        /// </summary>
        private Int32 failure_mode;

        /// <summary>
        /// Defines the offset_center_ceph
        /// </summary>
        private Byte offset_center_ceph;

        /// <summary>
        /// Defines the table_offset_x
        /// </summary>
        private Int32 table_offset_x;

        /// <summary>
        /// Defines the table_offset_y
        /// </summary>
        private Int32 table_offset_y;

        /// <summary>
        /// Defines the table_skew
        /// </summary>
        private Double table_skew;

        /// <summary>
        /// Defines the table_zoom_factor
        /// </summary>
        private Double table_zoom_factor;

        /// <summary>
        /// Defines the table_center_x
        /// </summary>
        private UInt16 table_center_x;

        #endregion Structures
        #region Properties

        /// <summary>
        /// Gets or sets the InitialCenterX
        /// </summary>
        public UInt16 InitialCenterX { get => initial_centerx; set => initial_centerx = value; }

		/// <summary>
		/// Gets or sets the OffsetLeftX
		/// </summary>
		public Int16 OffsetLeftX { get => offset_leftx; set => offset_leftx = value; }

		/// <summary>
		/// Gets or sets the OffsetRightX
		/// </summary>
		public Int16 OffsetRightX { get => offset_rightx; set => offset_rightx = value; }

		/// <summary>
		/// Gets or sets the OffsetLeftY
		/// </summary>
		public Int16 OffsetLeftY { get => offset_lefty; set => offset_lefty = value; }

		/// <summary>
		/// Gets or sets the OffsetRightY
		/// </summary>
		public Int16 OffsetRightY { get => offset_righty; set => offset_righty = value; }

		/// <summary>
		/// Gets or sets the AngleX
		/// </summary>
		public Double AngleX { get => anglex; set => anglex = value; }

		/// <summary>
		/// Gets or sets the ExposureLevel
		/// </summary>
		public Double ExposureLevel { get => exposure_level; set => exposure_level = value; }

		/// <summary>
		/// Gets or sets the NoiseLevel
		/// </summary>
		public Double NoiseLevel { get => noise_level; set => noise_level = value; }

		/// <summary>
		/// Gets or sets the NumAdjustmentTurns
		/// </summary>
		public Double NumAdjustmentTurns { get => num_adjustment_turns; set => num_adjustment_turns = value; }

		/// <summary>
		/// Gets or sets the FailureMode
		/// </summary>
		public Int32 FailureMode { get => failure_mode; set => failure_mode = value; }

		/// <summary>
		/// Gets or sets the OffsetCenterCeph
		/// </summary>
		public Byte OffsetCenterCeph { get => offset_center_ceph; set => offset_center_ceph = value; }

        /// <summary>
        /// Gets - Angular measurement that needs to be applied to the most
        /// recent evaluation of angular correction (AngleX).
        /// </summary>
        /// <value>The magnitude of AngleX rounded down to a quarter.
        /// If the value falls within the adjustment margin the value
        /// is NaN.</value>
		public float AngularAdjustment
        {
            get
            {
                // For example, AngleX 1.3 gives 1.25 and AngleX 0.3 gives 0.25. Anything from
                // -0.25 to 0.25, ends included, yields NaN. Callers must test with float.IsNaN,
                // because NaN never compares equal to anything, itself included.
                if (this.AngleX > AdjustmentMargin)
                    return (float)((int)(AngleX * 4) / 4.0);
                else
                {
                    // The angle is negated first, so the result is a positive magnitude. For
                    // example, -0.9 gives 3.6, then 3, then 0.75. Direction comes from
                    // AngularAdjustmentDirection.
                    if (AngleX < -AdjustmentMargin)
                        return (float)((int)(-AngleX * 4) / 4.0);
                    else return float.NaN;
                }
            }// get
        } //AngularAdjustment()

        /// <summary>
        /// Gets - Direction in which the angular measurement should
        /// be directed for correction.
        /// </summary>
        /// <value></value>
        public AdjustmentDirection AngularAdjustmentDirection
        {
            get
            {
                // These thresholds match AngularAdjustment, so None is returned exactly when that
                // property is NaN.
                if (AngleX  > AdjustmentMargin)
                    return AdjustmentDirection.Clockwise;
                else 
                {
                    if (AngleX < -AdjustmentMargin)
                    {
                        return AdjustmentDirection.Counterclockwise;
                    } //if AngleX < 0
                    else
                        return AdjustmentDirection.None;
                } //else part
            }// get
        } //AngularAdjustmentDirection()

        /// <summary>
        /// Gets - Linear adjustment value that needs to be applied to
        /// the equipment in relation to the actual center symmetry
        /// of the X-Ray beam.
        /// </summary>
        /// <value>The magnitude of the center deviation rounded down to
        /// a quarter. If the value falls within the adjustment margin
        /// the value is NaN.</value>
        public float LinearAdjustment
        {
            get
            {
                // This promotes to int, so an InitialCenterX below 32 gives a negative result
                // instead of wrapping. For example, 40 gives (40 - 32) / 8 = 1.0, and 20 gives
                // -1.5.
                double inner = (this.InitialCenterX - (4 * 8)) / 8.0;
                // The (int) cast truncates toward zero, so the result is rounded down to a
                // quarter. For example, inner 1.3 gives 5.2, then 5, then 1.25. Exactly 0.25 is
                // not strictly greater than the margin, so it yields NaN.
                if (inner > AdjustmentMargin)
                    return (float)((int)(inner * 4) / 4.0);
                else
                {
                    // A negative deviation is negated before truncating, so the result is always a
                    // positive magnitude. For example, -1.5 gives 1.5. The sign is reported only
                    // by LinearAdjustmentDirection.
                    if (inner < -AdjustmentMargin)
                        return (float)((int)(-inner * 4) / 4.0);
                    else
                        return float.NaN;
                }
            }
        }//LinearAdjustment()

        /// <summary>
        /// Gets - Direction in which the linear adjustment should
        ///be directed for correction.
        /// </summary>
        /// <value></value>
        public AdjustmentDirection LinearAdjustmentDirection
        {
            get
            {
                // This must use the same formula and the same strict comparisons as
                // LinearAdjustment, so that NaN there lines up with None here.
                double inner = (this.InitialCenterX - (4 * 8)) / 8.0;
                if (inner > AdjustmentMargin)
                    return AdjustmentDirection.Clockwise;
                else
                {
                    if (inner < -AdjustmentMargin)
                        return AdjustmentDirection.Counterclockwise;
                    else
                        return AdjustmentDirection.None;
                }
            }// get
        } // LinearAdjustmentDirection()

        /// <summary>
        /// Gets or sets the TableOffsetX
        /// </summary>
        public Int32 TableOffsetX { get => table_offset_x; set => table_offset_x = value; }

		/// <summary>
		/// Gets or sets the TableOffsetY
		/// </summary>
		public Int32 TableOffsetY { get => table_offset_y; set => table_offset_y = value; }

		/// <summary>
		/// Gets or sets the TableSkew
		/// </summary>
		public Double TableSkew { get => table_skew; set => table_skew = value; }

		/// <summary>
		/// Gets or sets the TableZoomFactor
		/// </summary>
		public Double TableZoomFactor { get => table_zoom_factor; set => table_zoom_factor = value; }

		/// <summary>
		/// Gets or sets the TableCenterX
		/// </summary>
		public UInt16 TableCenterX { get => table_center_x; set => table_center_x = value; }


        /// <summary>
        /// Gets the OffsetCenterX
        /// </summary>
        public Byte OffsetCenterX
        {
            get
            {
                // This is read from the configuration on every get and cast to byte. A configured
                // value above 255 keeps only its low 8 bits.
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffset;
            }
        }//OffsetCenterX

        /// <summary>
        /// Gets the OffsetCenterXCeph
        /// </summary>
        public Byte OffsetCenterXCeph
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffsetCeph;
            }
        }//OffsetCenterXCeph

        /// <summary>
        /// Gets the OffsetCenterXCeph2
        /// </summary>
        public Byte OffsetCenterXCeph2
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffsetCeph2;
            }
        }//OffsetCenterXCeph2

        /// <summary>
        /// Gets the OffsetCenterXCeph3
        /// </summary>
        public Byte OffsetCenterXCeph3
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffsetCeph3;
            }
        }//OffsetCenterXCeph3

        /// <summary>
        /// Gets the OffsetCenterXCephCArm
        /// </summary>
        public Byte OffsetCenterXCephCArm
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffsetCephCArm;
            }
        }//OffsetCenterXCephCArm

        /// <summary>
        /// Gets the OffsetCenterXCephTransit
        /// </summary>
        public Byte OffsetCenterXCephTransit
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffsetCephTransit;
            }
        }//OffsetCenterXCephTransit


        /// <summary>
        /// Gets the OffsetSearchXCeph
        /// </summary>
        public Byte OffsetSearchXCeph
        {
            get
            {
                return (byte)PanoramicConfiguration.CollimatorCalibrationProperties.SearchOffsetCeph;
            }
        }//OffsetSearchXCeph

        /// <summary>
        /// Gets - Returns the OffsetLeftX as a byte
        /// </summary>
        public Byte OffsetLeft
        {
            get
            {
                // The cast keeps only the low 8 bits (unchecked by default), so -1 becomes 255 and
                // 300 becomes 44.
                return (byte)this.OffsetLeftX;
            }
        }//offset_left

        /// <summary>
        /// Gets - Returns the OffsetRightX as a byte
        /// </summary>
        public Byte OffsetRight
        {
            get
            {
                return (byte)this.OffsetRightX;
            }
        }//offset_right

        /// <summary>
        /// Gets - Returns the OffsetLeftY as a byte
        /// </summary>
        public Byte OffsetTop
        {
            get
            {
                // This returns OffsetLeftY, not a separate top field.
                return (byte)this.OffsetLeftY;
            }
        }//offset_top

        /// <summary>
        /// Gets - Returns the OffsetRightY as a byte
        /// </summary>
        public Byte OffsetBottom
        {
            get
            {
                // This returns OffsetRightY, not a separate bottom field.
                return (byte)this.OffsetRightY;
            }
        }//offset_bottom

        #endregion

        #region Methods

        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset()
        {
            // Only the measured values are cleared here. The Table* fields keep their current
            // values, and ToString and Parse never carry them either.
            InitialCenterX = 0;
            OffsetLeftX = OffsetRightX = OffsetLeftY = OffsetRightY = 0;
            AngleX = ExposureLevel = NoiseLevel = 0;
            FailureMode = 0;
            NumAdjustmentTurns = 0;
            OffsetCenterCeph = 0;
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        override public String ToString() 
        {
            String value = String.Empty;
            // The write order here must match the read order in Parse field for field. Note that
            // LeftX, LeftY, RightX, RightY is not the declaration order.
            value.SetNextValue(InitialCenterX, ref value);
            value.SetNextValue(OffsetLeftX, ref value);
            value.SetNextValue(OffsetLeftY, ref value);
            value.SetNextValue(OffsetRightX, ref value);
            value.SetNextValue(OffsetRightY, ref value);

            // The Table* fields and InitialCenterX's derived values are not written. Only these
            // stored fields round-trip.
            value.SetNextValue(AngleX, ref value);
            value.SetNextValue(ExposureLevel, ref value);
            value.SetNextValue(NoiseLevel, ref value);
            value.SetNextValue(FailureMode, ref value);
            value.SetNextValue(NumAdjustmentTurns, ref value);

            value.SetNextValue(OffsetCenterCeph, ref value);
            return value;
        }

        /// <summary>
        /// The Parse
        /// </summary>
        /// <param name="stringValue">The stringValue<see cref="string"/></param>
        /// <returns>The <see cref="CollimatorCalibrationParameters"/></returns>
        public static CollimatorCalibrationParameters Parse(string stringValue)
        {
            CollimatorCalibrationParameters retVal = new CollimatorCalibrationParameters();
            // Each call consumes the next token from stringValue through ref, so the sequence must
            // mirror ToString exactly. The value the call is made on is the fresh default; its
            // result replaces it.
            retVal.InitialCenterX = retVal.InitialCenterX.GetNextValue(ref stringValue);
            retVal.OffsetLeftX = retVal.OffsetLeftX.GetNextValue(ref stringValue);
            retVal.OffsetLeftY = retVal.OffsetLeftY.GetNextValue(ref stringValue);
            retVal.OffsetRightX = retVal.OffsetRightX.GetNextValue(ref stringValue);
            retVal.OffsetRightY = retVal.OffsetRightY.GetNextValue(ref stringValue);

            retVal.AngleX = retVal.AngleX.GetNextValue(ref stringValue);
            retVal.ExposureLevel = retVal.ExposureLevel.GetNextValue(ref stringValue);
            retVal.NoiseLevel = retVal.NoiseLevel.GetNextValue(ref stringValue);
            retVal.FailureMode = retVal.FailureMode.GetNextValue(ref stringValue);
            retVal.NumAdjustmentTurns = retVal.NumAdjustmentTurns.GetNextValue(ref stringValue);

            retVal.OffsetCenterCeph = retVal.OffsetCenterCeph.GetNextValue(ref stringValue);

            return retVal;
        }

        #endregion
    }

    /// <summary>
    /// Defines the custom parameters
    /// </summary>
    public struct CustomParameters
    {
        #region Structures

        /// <summary>
        /// Defines the data2
        /// </summary>
        private UInt16 data2;

        /// <summary>
        /// Defines the data3
        /// </summary>
        private Int16 data3;

        /// <summary>
        /// Defines the data4
        /// </summary>
        private Int16 data4;

        /// <summary>
        /// Defines the data5
        /// </summary>
        private Int16 data5;

        /// <summary>
        /// Defines the data6
        /// </summary>
        private Int16 data6;

        #endregion Structures
        #region Properties

        /// <summary>
        /// Gets or sets the Data2
        /// </summary>
        public UInt16 Data2 { get => data2; set => data2 = value; }

		/// <summary>
		/// Gets or sets the Data3
		/// </summary>
		public Int16 Data3 { get => data3; set => data3 = value; }

		/// <summary>
		/// Gets or sets the Data4
		/// </summary>
		public Int16 Data4 { get => data4; set => data4 = value; }

		/// <summary>
		/// Gets or sets the Data5
		/// </summary>
		public Int16 Data5 { get => data5; set => data5 = value; }

		/// <summary>
		/// Gets or sets the Data6
		/// </summary>
		public Int16 Data6 { get => data6; set => data6 = value; }

        #endregion

        #region Methods

        /// <summary>
        /// The Reset
        /// </summary>
        public void Reset()
        {
            // Data2 is unsigned and the others are signed. They are set separately because a
            // chained assignment would need one common type.
            Data2 = 0;
            Data3 = Data4 = Data5 = Data6 = 0;
        }

        #endregion
    }
}
