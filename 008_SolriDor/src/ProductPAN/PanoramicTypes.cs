/*
 * Declares the enums, flag types and small value types that the panoramic acquisition, maintenance
 * and messaging code share, plus the link status of the control-module network manager. Many enum
 * members are aliases: a later name is assigned an earlier member, so both names compare equal and
 * cast to the same integer, and ToString on such a value may print either name.
 * AcquisitionParameters is the central value type. Its equality and hash use only projection,
 * patient size and jaw size, so CalculateDosage can use it as the key of the scan profile lookup
 * while voltage, current and segments vary. SegmentationMap packs five segment flags into one
 * byte, and ProjectionMode holds the default and the changeable segment maps of one projection.
 */
using System;

namespace SolriDor.ProductPAN
{
    // Types the panoramic parts (008, 010-014) use and no file of the first commit holds.
    // The enum members below, and those appended to the existing enums under the comment
    // "Names used by the panoramic parts", are the union of every name the parts use. Where two
    // parts name one thing differently, the later name is an alias of the first; the joins are
    // listed in PanoramicVocabulary.md next to this file.

    public enum ProjectionType
    {
        /// <summary>
        /// StandardPAN is 0 and the next four members take 1 to 4 in order, so inserting a member
        /// here shifts every later value and every alias that names it. StandardPAN is also what
        /// AcquisitionParameters.Reset leaves in the projection.
        /// </summary>
        StandardPAN = 0,
        EnhancedPAN,
        BitewingPAN,
        TMJ,
        Cephalometric,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        Bitewing = BitewingPAN,
        Enhanced = EnhancedPAN,
        PAN = StandardPAN,
        PAN_Bitewing = BitewingPAN,
        PAN_Extremity = EnhancedPAN,
        Standard = StandardPAN,
        /// <summary>
        /// Bytewing keeps its spelling and equals BitewingPAN, like Bitewing and PAN_Bitewing, so a
        /// switch cannot hold case labels for two of these names.
        /// </summary>
        Bytewing = BitewingPAN,
        CEPH = Cephalometric,
        ePAN = EnhancedPAN,
    }

    public enum PatientType
    {
        /// <summary>
        /// Adult is 0, the patient size that AcquisitionParameters.Reset leaves. The aliases below
        /// only rename Large (2), Child (1) and Small (3).
        /// </summary>
        Adult = 0,
        Child,
        Large,
        Small,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        LargeAdult = Large,
        Pediatric = Child,
        SmallAdult = Small,
    }

    public enum JawType
    {
        /// <summary>
        /// Normal is 0, the jaw size that AcquisitionParameters.Reset leaves.
        /// </summary>
        Normal = 0,
        Narrow,
        Wide,
    }

    public enum AdjustmentDirection
    {
        /// <summary>
        /// None is 0, so a default value means no direction. CW and CCW compare equal to Clockwise
        /// and Counterclockwise.
        /// </summary>
        None = 0,
        Clockwise,
        Counterclockwise,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CCW = Counterclockwise,
        CW = Clockwise,
    }

    /// <summary>Where the unit stands: in its shipping position or ready to operate.</summary>
    public enum DevicePositionStatus
    {
        None = 0,
        Shipping,
        Operational,
    }

    /// <summary>How the touch panel gets its network address.</summary>
    public enum NetworkConfiguration
    {
        Automatic = 0,
        Manual,
    }

    /// <summary>Column limit reported with the collimated state (byte 1 of the packet).</summary>
    public enum MotionLimitType : byte
    {
        /// <summary>
        /// The enum is byte-backed, so byte 1 of the packet can be cast to it directly. A byte
        /// above 4 gives an unnamed value rather than an exception.
        /// </summary>
        NoError = 0,
        ColumnLimitSwitch,
        ColumnLimitHigh,
        ColumnLimitLow,
        ColumnLimitSwitchPrev,
    }

    /// <summary>Scan motion status byte of the acquisition states; Stop is zero.</summary>
    public enum MotionStatus : byte
    {
        /// <summary>
        /// Only Stop is named, so any non-zero status byte casts to an unnamed value, and the code
        /// can test only whether the motion is or is not Stop.
        /// </summary>
        Stop = 0,
    }

    /// <summary>States of the state machine itself that share the real-time state byte.</summary>
    public static class StmSystemState
    {
        /// <summary>
        /// This is a const byte, so it compares with the raw state byte without a cast and can
        /// serve as a case label in a switch on that byte.
        /// </summary>
        public const byte ExceptionHandler = 0xFF;
    }

    /// <summary>
    /// Parameter kinds of a maintenance data block; the low bits are the kind, PendingFlag and
    /// NonModificable are status bits combined with it.
    /// </summary>
    [Flags]
    public enum MaintenanceParameterType : byte
    {
        None = 0,
        /// <summary>
        /// The kinds 1 to 12 use only the low six bits, so they never touch NonModificable (0x40)
        /// or PendingFlag (0x80). Masking with 0x3F gives the kind. Example: 0x86 is TechFactor (6)
        /// with PendingFlag set, and 0x86 &amp; 0x3F = 6.
        /// </summary>
        PendingFlag = 0x80,
        NonModificable = 0x40,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CenterX = 1,
        Custom = 2,
        DataIndex = 3,
        EdgeDelta = 4,
        ModulationLevel = 5,
        TechFactor = 6,
        /// <summary>
        /// The kinds are counts, not single bits, so HasFlag or a bitwise test of one kind is not
        /// meaningful. For example, 7 contains the bits of 1, 2, 4 and 6. Compare the masked kind
        /// for equality instead.
        /// </summary>
        VoltageCurrent = 7,
        ColumnCenterOffset = 8,
        ColumnFrameOffset = 9,
        ProjectionAngle = 10,
        Segmentation = 11,
        XRayParameters = 12,
    }

    public enum MaintenanceDataType
    {
        /// <summary>
        /// None, NotSet and Null are all 0. Every other member has an explicit value, so moving a
        /// line changes no value but editing a number does.
        /// </summary>
        None = 0,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        NotSet = None,
        Null = None,
        CalibrationPosition0 = 1,
        CalibrationPosition1 = 2,
        CalibrationPosition2 = 3,
        CalibrationPosition3 = 4,
        CalibrationPosition4 = 5,
        ClockCalibration = 6,
        CollimatorCalibration0 = 7,
        CollimatorCalibration1 = 8,
        CollimatorCalibration2 = 9,
        CollimatorCalibration3 = 10,
        Node1VersionParts = 11,
        Node2VersionParts = 12,
        Node3VersionParts = 13,
        Node4VersionParts = 14,
        Node5VersionParts = 15,
        Node6VersionParts = 16,
        PotentiometerCalibrationPosition0 = 17,
        PotentiometerCalibrationPosition1 = 18,
        PotentiometerCalibrationPosition2 = 19,
        PotentiometerCalibrationPosition3 = 20,
        RealTimeBootupsCount = 21,
        RealTimeVersionParts = 22,
        TotalExposuresCount = 23,
        TotalExposuresEnergy = 24,
        XrayVersion = 25,
    }

    public enum MaintenanceProcedure
    {
        None = 0,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        NONE = None,
        /// <summary>
        /// NONE, NoCurrentProcedure, NotSet and NoRequest are all 0 and compare equal to None.
        /// </summary>
        NoCurrentProcedure = None,
        NotSet = None,
        NoRequest = None,
        ServiceSensor = 1,
        ServiceColumn = 2,
        AlignSensor = 3,
        DevelopmentLifeTest = 4,
        DevelopmentShortTest = 5,
        ServiceData = 6,
        ServiceOverheadR = 7,
        ServiceOverheadX = 8,
        ServiceOverheadY = 9,
        ServicePeripherals = 10,
        ServiceWands = 11,
        AdjustCollimator = 12,
        AdjustCollimatorOffset = 13,
        CalibrateCeph = 14,
        CalibrateCephLeft = 15,
        /// <summary>
        /// GetRealTimeData is 6, the same as ServiceData. ServiceRealTimeData (18) and
        /// SetRealTimeData (21) are separate values despite their similar names.
        /// </summary>
        GetRealTimeData = ServiceData,
        ServiceCollimatorX = 16,
        ServiceCollimatorY = 17,
        ServiceRealTimeData = 18,
        ServiceSystem = 19,
        ServiceXRay = 20,
        SetRealTimeData = 21,
        XRayAdjustVoltage = 22,
        ChangeKVCollimator = 23,
        CheckCalibration = 24,
        CollimatorCalibration = 25,
        CollimatorOpenCloseXAxis = 26,
        CollimatorOpenCloseYAxis = 27,
        EngineeringTest = 28,
        EngineeringTestOpenEnded = 29,
        EngineeringTestShortTest = 30,
        GetDeviceData = 31,
        /// <summary>
        /// This is an alias of an alias, so GetRealtimeData is also 6 (ServiceData).
        /// </summary>
        GetRealtimeData = GetRealTimeData,
        LeftHighPatientEntry = 32,
        LifeCycleTest = 33,
        /// <summary>
        /// LifeCycleTestOpenEnded is 4 (DevelopmentLifeTest), while EngineeringTestOpenEnded is 29.
        /// Similar names are joined only where an alias line says so.
        /// </summary>
        LifeCycleTestOpenEnded = DevelopmentLifeTest,
        LifeCycleTestShortTest = DevelopmentShortTest,
        MoveHCollimatorForward = 34,
        MoveVCollimatorForward = 35,
        NotValid = 36,
        PATIENT_TABLE_PERIPHERALS = ServicePeripherals,
        PanError = 37,
        PatientEntry = 38,
        ProcRAxisService = ServiceOverheadR,
        ProcXAxisService = ServiceOverheadX,
        ProcYAxisService = ServiceOverheadY,
        RTSInProgress = 39,
        ReturnToFlagTest = 40,
        ReturnToShipping = 41,
        RightHighPatientEntry = 42,
        SXOpenCloseToDegrees = 43,
        SXOpenCloseToFlag = 44,
        SYOpenCloseToFlag = 45,
        SensorAdjust = 46,
        SensorAlignment = AlignSensor,
        SensorCalibration = ServiceSensor,
        SensorCalibrationVerification = 47,
        SensorVerify = 48,
        ServiceReturnToLowerLimit = 49,
        ServiceReturnToUpperLimit = 50,
        Start = 51,
        StartProcedure = 52,
        SubProcCalibrateXTable = 53,
        SubProcCalibrateYTable = 54,
        SubProcReturnRToHome = 55,
        SubProcReturnRToZero = 56,
        SubProcReturnXToHome = 57,
        SubProcReturnXToTable = 58,
        SubProcReturnXToZero = 59,
        SubProcReturnYToHome = 60,
        SubProcReturnYToTable = 61,
        SubProcReturnYToZero = 62,
        SubProcSetRZeroAlignment = 63,
        SubProcSetXZeroAlignment = 64,
        SubProcSetYZeroAlignment = 65,
        VerifyAdjustCollimator = 66,
        WandsTest = ServiceWands,
        AcquireXRaysService = 67,
        AngleCalibration = 68,
        AngleVerification = 69,
        AngleVerification2 = 70,
        CollAlign = 71,
        DkDataGraber = 72,
        DkVerification = 73,
        StartCalibrateAngle = 74,
        StartLifeCycleTest = 75,
        StartVerifyCalibration = 76,
        Calibrate = 77,
        CalibrateCollimatorX = 78,
        CalibrateCollimatorXWithSensor = 79,
        CalibrateCollimatorYWithSensor = 80,
        CalibrateOverheadYWithSensor = 81,
        CalibrateX = 82,
        CalibrateYAxis = 83,
        CollimatorCheck = 84,
        Default = 85,
        Demo = 86,
        EndCalibration = 87,
        FocalSpotSelfTest = 88,
        LifeTest = 89,
        SendDataProcedure = 90,
        ServiceColumnProcedure = ServiceColumn,
        ServiceOverheadYProcedure = ServiceOverheadY,
        StartAlignment = 91,
        XModulationBar = 92,
        Xray = 93,
        /// <summary>
        /// The explicit values run from 1 to 94 without a gap, with the alias lines in between
        /// adding no value, so a new member that is not an alias would take 95.
        /// </summary>
        XrayExposure = 94,
    }

    public enum MaintenanceMessageCode
    {
        /// <summary>
        /// The explicit values run from 1 to 187. Only ProcedureStarted (41) and Ready (72) are
        /// aliases.
        /// </summary>
        None = 0,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CalibrateAborted = 1,
        CalibrateCompleted = 2,
        PatientTimeout = 3,
        RefreshCollimator = 4,
        RefreshData = 5,
        StartProcedure = 6,
        UpdateKeypad = 7,
        UpdateLamps = 8,
        UpdateMotors = 9,
        UpdateSwitches = 10,
        CancelProcedure = 11,
        Canceling = 12,
        CollimatorCalibrationStatistics = 13,
        CurrentProcedure = 14,
        ERROR_INFORMATION = 15,
        EquipmentStatus = 16,
        Failure = 17,
        FilterStatus = 18,
        Idle = 19,
        InfoMsg = 20,
        InitializeFailure = 21,
        InvokeProcedureFailed = 22,
        InvokeProcedureOperationSubProcedureComplete = 23,
        InvokeProcedureSuccess = 24,
        KEYPAD_STATUS_INFORMATION = 25,
        KeypadAndMotorStatus = 26,
        LifeCycleTestStatus = 27,
        MaintenanceProcedure = 28,
        MaintenanceProcedureEnterFail = 29,
        MaintenanceProcedureStartSubProcedureFail = 30,
        MaintenanceResponse = 31,
        MotionInfoCurrentMotionState = 32,
        MsgCurrentStatus = 33,
        MsgExitProcedureComplete = 34,
        MsgNewProcedureAccepted = 35,
        MsgNonTpuState = 36,
        MsgSubProcedureFailure = 37,
        MsgSubProcedureSuccess = 38,
        NoXRays = 39,
        NotReady = 40,
        PROCEDURE_STARTED = 41,
        PanelMustBeLocked = 42,
        PanoramicError = 43,
        ProcedureAborted = 44,
        /// <summary>
        /// ProcedureComplete (45) and ProcedureCompleted (46) are different values, as are
        /// ProcedureFailed (49) and ProcedureFailure (50), so a check for one does not match the
        /// other.
        /// </summary>
        ProcedureComplete = 45,
        ProcedureCompleted = 46,
        ProcedureEnded = 47,
        ProcedureError = 48,
        ProcedureFailed = 49,
        ProcedureFailure = 50,
        ProcedureMotionCompleted = 51,
        ProcedureOut = 52,
        ProcedureReady = 53,
        ProcedureStartStop = 54,
        ProcedureStarted = PROCEDURE_STARTED,
        ProcedureSuccessAck = 55,
        ProcedureUpdate = 56,
        RTCMechanicalError = 57,
        RTCPreTerminationError = 58,
        ReadyForInput = 59,
        RepeatMessage = 60,
        RequestForInstruction = 61,
        SensorAlignmentResult = 62,
        Sequencing = 63,
        Starting = 64,
        StatusChanged = 65,
        StatusScrollText = 66,
        StmAck = 67,
        StmComplete = 68,
        StmError = 69,
        StmFinished = 70,
        StmNext = 71,
        StmReady = 72,
        StmResponse = 73,
        Success = 74,
        SxParameter = 75,
        TimeoutAdjutSensor = 76,
        UserActionBox = 77,
        XRayDelayCanceled = 78,
        XRayDelayStarted = 79,
        XRayExposureRejected = 80,
        g_m_Collimator_Adjust_In_Progress = 81,
        g_m_End_of_procedure = 82,
        g_m_Test_finished = 83,
        g_m_Test_started = 84,
        g_m_Verified_Collimator = 85,
        g_m_Verified_Sensor = 86,
        g_m_e_initial_StmC_commu_failed = 87,
        g_m_e_initialization_failed = 88,
        g_m_engineering_done = 89,
        g_m_place_aluminum_barrier = 90,
        g_m_sensor_dt_calibration_saved = 91,
        g_m_sensor_dt_parameters_saved = 92,
        g_m_sensor_dt_q_codes_saved = 93,
        g_m_show_KV_lights = 94,
        g_m_show_mA_lights = 95,
        g_m_turn_arm_down = 96,
        g_m_ws_dt_options_saved = 97,
        g_m_ws_dt_profile_properties_saved = 98,
        AcceptActionAdvanceRun = 99,
        AcquisitionCycle = 100,
        AcquisitionReady = 101,
        ActionFailure = 102,
        ActionFailureFunction = 103,
        Active = 104,
        AdjustReceptor = 105,
        AutoCorrectionFailed = 106,
        CalibrateX_FailedToDetectCollimatorPosition = 107,
        Calibrate_Collimator_X_Down = 108,
        Denied = 109,
        DeviceError = 110,
        DisableXRays = 111,
        EnableRealTimeOnly = 112,
        EnableXRays = 113,
        EntryPoint11 = 114,
        EntryPoint13 = 115,
        EntryPoint14 = 116,
        EntryPoint25 = 117,
        ErrorOccured = 118,
        Exception = 119,
        ExecutionFaultByOperator = 120,
        ExpoSetupFailure = 121,
        ExposureComplete = 122,
        ExposureSetupStart = 123,
        InitMotor = 124,
        Initialization = 125,
        Initialize = 126,
        InvalidActionPerformedByTechnique = 127,
        LanguageDisplayImage = 128,
        LayoutRecordSuccess = 129,
        MaintenanceProcedureStarted = 130,
        MaintenanceProcedureStatusFailure = 131,
        MaintenanceProcedureUnavailable = 132,
        MaintenanceProcessFailedDueToUnknownErrorCode = 133,
        MaintenanceProcessReady_SubItemSucceeded = 134,
        MaintenanceReady = 135,
        MaintenanceStarted = 136,
        MotorCalFailure = 137,
        MotorCalStarted = 138,
        MoveCollimatorAlignSensor = 139,
        MoveCollimatorAlignSensorFailed = 140,
        NotReadyAdjustReceptor = 141,
        PresentationRevealBeam = 142,
        PresentationRevealBeamRetake = 143,
        PressLeftRight = 144,
        PressLeftRightSequentially = 145,
        ProcedureErrorNonrecoverable = 146,
        /// <summary>
        /// Ready takes the value of StmReady, 72, not a new number.
        /// </summary>
        Ready = StmReady,
        RealTimeFatalError = 147,
        RealTimeStateChanged = 148,
        RealTimeStatePending = 149,
        ReinitWait = 150,
        RequestServiceMaintenanceProcedure = 151,
        Reset = 152,
        Select_Sensor = 153,
        SensorError = 154,
        SensorModuleProcedureEnd = 155,
        SensorModuleProcedureFailed = 156,
        SensorModuleProcedureFailure = 157,
        SensorModuleStatusFailure = 158,
        SensorOperationError = 159,
        SensorStateFailureUnexpected = 160,
        Sensor_Failed = 161,
        Sensor_Success = 162,
        SequenceBusyWait = 163,
        Server = 164,
        ServiceActionInvalid = 165,
        ServiceDeviceError = 166,
        ServiceRealTimeReady = 167,
        SetMaintenanceModeFailed = 168,
        SignalToCM1 = 169,
        SignalToCM10 = 170,
        SignalToCM11 = 171,
        SignalToCM4 = 172,
        SignalToCM9 = 173,
        Signal_Parameters_Received = 174,
        StandardDeviationFailure = 175,
        StartCalOverheadX = 176,
        StartWandsScan = 177,
        Started = 178,
        TimeoutWithoutScanning = 179,
        Uasd_Inoperable = 180,
        Uasd_Inoperable_Check_Com_Port = 181,
        UnableToContinue_Initialize_First = 182,
        UpdateCollimatorParameters = 183,
        Update_Parameters = 184,
        UserInputError = 185,
        WandsReady = 186,
        WarningOccured = 187,
    }

    public enum MessageCode
    {
        /// <summary>
        /// The values run from 1 to 70 with no aliases.
        /// </summary>
        None = 0,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CheckForErrors = 1,
        Initialization = 2,
        g_Dis_ControlPanel_disconnected = 3,
        g_Dis_version_protocol_mismatch = 4,
        g_m_RTC_device_spec_err = 5,
        g_m_rtc_com_err = 6,
        g_m_sensor_mm_version_mismatch = 7,
        AcquisitionFailed = 8,
        ActionSoftwareFailure = 9,
        AutoRecoverableOverride = 10,
        CodeE11 = 11,
        CodeE12 = 12,
        CodeE13 = 13,
        /// <summary>
        /// The digits in a name are not its value: CodeE20 is 14 and CodeE22 is 15.
        /// </summary>
        CodeE20 = 14,
        CodeE22 = 15,
        CodeE23 = 16,
        CodeE24 = 17,
        DetectorFaultHaltSystem = 18,
        DeviceNotReadyForProtocol = 19,
        DsiUnexpectedRtFailure = 20,
        DsiUnexpectedRtMessage = 21,
        DsiVoidXraysToServices = 22,
        Error = 23,
        ExposureAbortedDueToSensorError = 24,
        ExposureAbortedDueToSystemError = 25,
        ExposureAbortedDueToUnknownErrorCode = 26,
        ExposureAbortedWaitTimeHasExpired = 27,
        ExposureSequenceTimeout = 28,
        FatalError = 29,
        GeneratorError = 30,
        ImageTransmissionError = 31,
        InvalidCommandFromRealTime = 32,
        InvalidCommandFromSensor = 33,
        InvalidUserResponse = 34,
        MD27_ExpectedNotSafedAndTestConfiguration = 35,
        MessageSensorIssue = 36,
        OcclusionInterruptedExposure = 37,
        OpenedJaw = 38,
        PanoramicExecutionFault = 39,
        PanoramicTestMotion = 40,
        ProfileArgumentNotSupported = 41,
        REAL_TIME_ERROR = 42,
        REAL_TIME_TIMEOUT = 43,
        RealTime = 44,
        RealTimeFault = 45,
        RealTimeIncorrectStateAbort = 46,
        RealTimeSystemError = 47,
        RealTimeTubeOverTemperature = 48,
        RealtimeErrorSeeLogFile = 49,
        RescanSequenceCanceled = 50,
        RotateAwayFromBite = 51,
        SENSOR_ERROR = 52,
        SENSOR_MALFUNCTION = 53,
        SENSOR_WARMUP_START = 54,
        SensorAssemblyError = 55,
        SensorErrorExposureCanceled = 56,
        SensorNotReady = 57,
        SensorResetFROMReady = 58,
        SoftwareErrorExposureCanceled = 59,
        StmNotReady = 60,
        SubsystemCommunicateError = 61,
        SystemMonitorError = 62,
        SystemResetting = 63,
        TestColumnMotionNotComplete = 64,
        TubeheadErrorExposureCanceled = 65,
        TubeheadNotReadyExposureCanceled = 66,
        UnableToDetectSizeOfCasette = 67,
        UnknownRealTimeState = 68,
        UserActionFailed = 69,
        UserCriticalError = 70,
    }

    /// <summary>The five scan segments; as a byte, LeftMost is bit 0 and RightMost bit 4.</summary>
    public struct SegmentationMap
    {
        public bool LeftMost_Segment;
        public bool Left_Segment;
        public bool Center_Segment;
        public bool Right_Segment;
        public bool RightMost_Segment;

        public static explicit operator byte(SegmentationMap map)
        {
            // Each flag sets one bit in the order LeftMost, Left, Center, Right, RightMost. For
            // example, Left and Center alone give 0x02 | 0x04 = 0x06, all five give 0x1F, and the
            // top three bits are always 0.
            return (byte)((map.LeftMost_Segment ? 0x01 : 0) | (map.Left_Segment ? 0x02 : 0) | (map.Center_Segment ? 0x04 : 0)
                | (map.Right_Segment ? 0x08 : 0) | (map.RightMost_Segment ? 0x10 : 0));
        }
    }

    /// <summary>
    /// The acquisition the user set up. As a key of the scan profiles it is equal to another
    /// when projection, patient and jaw are equal.
    /// </summary>
    public struct AcquisitionParameters : IEquatable<AcquisitionParameters>
    {
        public ProjectionType CurrentAcquisitionProjection;
        public PatientType CurrentPatientSize;
        public JawType CurrentJawSize;
        public byte CurrentAcquisitionVoltage;
        public byte CurrentAcquisitionCurrent;
        public SegmentationMap CurrentSegmentationMap;
        public int CurrentImageIndex;
        public int SegmentDelayTime;

        /// <summary>
        /// The call to this() zeroes every field first, which the language needs before an instance
        /// method such as Reset runs on the struct. Reset then clears again and sets
        /// SegmentDelayTime to -1, and only then are the three key fields set. A value made with
        /// new AcquisitionParameters() or default does not run this constructor and has
        /// SegmentDelayTime 0.
        /// </summary>
        public AcquisitionParameters(ProjectionType projection, PatientType patient, JawType jaw) : this()
        {
            Reset();
            CurrentAcquisitionProjection = projection;
            CurrentPatientSize = patient;
            CurrentJawSize = jaw;
        }

        /// <summary>
        /// Assigning this replaces all eight fields at once, giving the first enum members, 0 and
        /// false. Because the struct is copied by value, calling Reset on a copy leaves the
        /// original unchanged.
        /// </summary>
        public void Reset()
        {
            this = default(AcquisitionParameters);
            // This is the only field Reset sets to something other than its default.
            SegmentDelayTime = -1;
        }

        /// <summary>
        /// Dose of the acquisition: the kV factor of the scan profiles (Factor1 + Factor2 kV +
        /// Factor3 kV squared) times mA times the seconds of the selected segments of the
        /// profile. DefaultDosage when no profile matches.
        /// </summary>
        public int CalculateDosage()
        {
            ScanProfileParameters profile;
            // The lookup hashes and compares through GetHashCode and Equals below, so only
            // projection, patient size and jaw size pick the profile. Voltage, current and
            // segments do not take part.
            if (!PanoramicConfiguration.RealTimeScanProfilesProperties.Profiles.TryGetValue(this, out profile) || profile.SegmentDurations == null)
            {
                return StmDeviceParameters.DefaultDosage;
            }

            bool[] selected = { CurrentSegmentationMap.LeftMost_Segment, CurrentSegmentationMap.Left_Segment, CurrentSegmentationMap.Center_Segment,
                CurrentSegmentationMap.Right_Segment, CurrentSegmentationMap.RightMost_Segment };
            float seconds = 0;
            // The loop stops at the shorter of SegmentDurations and the five segment flags, so a
            // longer duration array ignores its extra entries and a shorter one counts no time for
            // the missing segments.
            for (int i = 0; i < profile.SegmentDurations.Length && i < selected.Length; i++)
            {
                if (selected[i])
                {
                    // Durations are multiplied by SamplingInterval to get seconds. With no segment
                    // selected, seconds stays 0 and the dose is 0, not DefaultDosage.
                    seconds += profile.SegmentDurations[i] * PanoramicConfiguration.RealTimeScanProfilesProperties.SamplingInterval;
                }
            }

            float kv = CurrentAcquisitionVoltage;
            float factor = PanoramicConfiguration.RealTimeScanProfilesProperties.Factor1 + PanoramicConfiguration.RealTimeScanProfilesProperties.Factor2 * kv
                + PanoramicConfiguration.RealTimeScanProfilesProperties.Factor3 * kv * kv;
            // Example with Factor1 0, Factor2 0.1, Factor3 0, 70 kV, 8 mA and only Center selected
            // at 100 samples of 0.01: the factor is 7, seconds is 1, and the dose is 7 × 8 × 1 =
            // 56. Math.Round here rounds a midpoint to the even integer, so 2.5 gives 2.
            return (int)Math.Round(factor * CurrentAcquisitionCurrent * seconds);
        }

        public bool Equals(AcquisitionParameters other)
        {
            // Two values that differ only in voltage, current, segments, image index or delay are
            // equal, which is what lets the profile lookup ignore them. Aliases compare equal
            // because they share a value.
            return CurrentAcquisitionProjection == other.CurrentAcquisitionProjection
                && CurrentPatientSize == other.CurrentPatientSize && CurrentJawSize == other.CurrentJawSize;
        }

        public override bool Equals(object obj)
        {
            // This returns false for null or any other type, and unboxes only after the type test.
            return obj is AcquisitionParameters && Equals((AcquisitionParameters)obj);
        }

        public override int GetHashCode()
        {
            // Example: BitewingPAN (2), Child (1) and Wide (2) give 0x20000 ^ 0x100 ^ 2 = 0x20102.
            // Equal keys always give equal hashes because the hash reads the same three fields
            // Equals compares.
            return ((int)CurrentAcquisitionProjection << 16) ^ ((int)CurrentPatientSize << 8) ^ (int)CurrentJawSize;
        }
    }

    /// <summary>
    /// What the acquisition screen shows for one projection: its names, whether the jaw shapes
    /// are offered, the segments selected by default and the segments that may be changed.
    /// </summary>
    public class ProjectionMode
    {
        public string Name { get; private set; }
        public string SubName { get; private set; }
        public bool ShowJawShapes { get; private set; }
        /// <summary>
        /// These are public fields of a struct type, so mode.DefaultSegmentMap.Center_Segment =
        /// true changes the stored map in place. Copying the map out into a variable and editing
        /// the copy would not.
        /// </summary>
        public SegmentationMap DefaultSegmentMap;
        public SegmentationMap EnabledSegmentMap;

        /// <summary>
        /// The five default and five enabled flags map in order to LeftMost, Left, Center, Right
        /// and RightMost. Swapping two arguments swaps the segments without any error.
        /// </summary>
        public ProjectionMode(string name, string subName, bool showJawShapes,
            bool default1, bool default2, bool default3, bool default4, bool default5,
            bool enabled1, bool enabled2, bool enabled3, bool enabled4, bool enabled5)
        {
            Name = name;
            SubName = subName;
            ShowJawShapes = showJawShapes;
            DefaultSegmentMap = new SegmentationMap { LeftMost_Segment = default1, Left_Segment = default2, Center_Segment = default3, Right_Segment = default4, RightMost_Segment = default5 };
            EnabledSegmentMap = new SegmentationMap { LeftMost_Segment = enabled1, Left_Segment = enabled2, Center_Segment = enabled3, Right_Segment = enabled4, RightMost_Segment = enabled5 };
        }
    }
}

namespace SolriDor.Panoramic.ControlModuleManager
{
    /// <summary>
    /// Link to the control module, as the network manager reports it. Once connected, the
    /// commands are being established: the manager checks the version reply in that state.
    /// </summary>
    public enum CommCMStatus
    {
        WaitToConnectToCM = 0,
        ConnectedToCM,
        EstablishingCommands = ConnectedToCM,
        /// <summary>
        /// The explicit 3 leaves 2 without a name, because EstablishingCommands reuses 1 instead of
        /// taking the next value. ConnectedNoncompatible and Disconnected follow as 4 and 5.
        /// </summary>
        ConnectedCompatible = 3,
        ConnectedNoncompatible,
        Disconnected,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CommVersionError = ConnectedNoncompatible,
        Connected = ConnectedCompatible,
        /// <summary>
        /// NoHearbeat equals WaitToConnectToCM (0), so a default status reads as both names.
        /// </summary>
        NoHearbeat = WaitToConnectToCM,
    }
}
