/*
 * Gives each real-time fault one int code, grouped by source: controller link, workstation link,
 * motor-controller nodes, X-ray controller, board, control buttons, calibration and device
 * position. Members without a value count up from Unknown at 0, so each code depends on its
 * position in the list, and inserting or reordering a member shifts every later code. The later
 * names either reuse an earlier value or take explicit numbers from 124 up, so one stored code can
 * carry several names.
 */
namespace SolriDor.ProductPAN
{
    public enum RealTimeError
    {
        Unknown = 0,
        /// <summary>
        /// These run 1 to 10, each one above the RealtimeCommControllerError member with the same
        /// suffix: BadResponse is 6 there and 7 here.
        /// </summary>
        ControllerCommunication_SocketUnrecoverable,
        ControllerCommunication_NoAdapter,
        ControllerCommunication_NoEcho,
        ControllerCommunication_SocketNotConnected,
        ControllerCommunication_SocketNotSending,
        ControllerCommunication_SocketNotReceiving,
        ControllerCommunication_BadResponse,
        ControllerCommunication_BadProtocolVersion,
        ControllerCommunication_BadFirmwareVersion,
        ControllerCommunication_Connected,
        /// <summary>
        /// Codes 11 to 13 equal WorkstationCommError values 0 to 2 plus 11.
        /// </summary>
        WorkstationCommunication_Error,
        WorkstationCommunication_BadMessageLimit,
        WorkstationCommunication_LinkTimeout,
        MotorControllerCommunication_Error,
        MotorControllerCommunication_PollTimingCollision,
        MotorControllerCommunication_PeriodicTimerCollision,
        /// <summary>
        /// Each per-node run holds seven codes, node n at the run's start plus n: NoAckNode from
        /// 17, BadAckNode from 24, FlagTimeoutNode from 31, so BadAckNode3 is 27.
        /// </summary>
        MotorControllerCommunication_NoAckNode0,
        MotorControllerCommunication_NoAckNode1,
        MotorControllerCommunication_NoAckNode2,
        MotorControllerCommunication_NoAckNode3,
        MotorControllerCommunication_NoAckNode4,
        MotorControllerCommunication_NoAckNode5,
        MotorControllerCommunication_NoAckNode6,
        MotorControllerCommunication_BadAckNode0,
        MotorControllerCommunication_BadAckNode1,
        MotorControllerCommunication_BadAckNode2,
        MotorControllerCommunication_BadAckNode3,
        MotorControllerCommunication_BadAckNode4,
        MotorControllerCommunication_BadAckNode5,
        MotorControllerCommunication_BadAckNode6,
        MotorControllerCommunication_FlagTimeoutNode0,
        MotorControllerCommunication_FlagTimeoutNode1,
        MotorControllerCommunication_FlagTimeoutNode2,
        MotorControllerCommunication_FlagTimeoutNode3,
        MotorControllerCommunication_FlagTimeoutNode4,
        MotorControllerCommunication_FlagTimeoutNode5,
        MotorControllerCommunication_FlagTimeoutNode6,
        /// <summary>
        /// These equal XrayControllerError values plus 38: HighKV is 2 there and 40 here.
        /// </summary>
        XRayController_CommunicationError,
        XRayController_LowKV,
        XRayController_HighKV,
        XRayController_LowMA,
        XRayController_HighMA,
        XRayController_AsymmetricalKV,
        XRayController_AsymmetricalMA,
        XRayController_NoCalibration,
        XRayController_ExcessiveArcing,
        XRayController_CommunicationTimeout,
        XRayController_UnexpectedPretermination,
        XRayController_CalibrationMode,
        BadMotorControllerVersion_Node0,
        BadMotorControllerVersion_Node1,
        BadMotorControllerVersion_Node2,
        BadMotorControllerVersion_Node3,
        BadMotorControllerVersion_Node4,
        BadMotorControllerVersion_Node5,
        BadMotorControllerVersion_Node6,
        ControllerBoard_Error,
        ControllerBoard_ExposureKeyStuckLow,
        ControllerBoard_InvalidEEPROMdata,
        ControllerBoard_WatchdogTimeout,
        ControlButton_Error,
        /// <summary>
        /// The offset from ControlButton_Error (61) reads as a key mask, Lasers 1, Wands 2,
        /// ColumnDown 4, ColumnUp 8, so ColumnUp_Wands is 61 + 10 = 71 and All is 76; the mask
        /// holds only for the offset, since the enum has no Flags attribute.
        /// </summary>
        ControlButton_Lasers,
        ControlButton_Wands,
        ControlButton_Wands_Lasers,
        ControlButton_ColumnDown,
        ControlButton_ColumnDown_Lasers,
        ControlButton_ColumnDown_Wands,
        ControlButton_ColumnDown_Wands_Lasers,
        ControlButton_ColumnUp,
        ControlButton_ColumnUp_Lasers,
        ControlButton_ColumnUp_Wands,
        ControlButton_ColumnUp_Wands_Lasers,
        ControlButton_ColumnUp_ColumnDown,
        ControlButton_ColumnUp_ColumnDown_Lasers,
        ControlButton_ColumnUp_ColumnDown_Wands,
        ControlButton_All,
        MotorController_PowerError,
        MotorController_PowerTransistorFailure,
        NoCalibration_Node0,
        NoCalibration_Node1,
        NoCalibration_Node2,
        NoCalibration_Node3,
        NoAlignment_Sensor,
        OutOfRangeOpto_Node2,
        /// <summary>
        /// NoCalibration_Node0 to Node3 are 79 to 82, but Node5 is 85, not 79 + 5, because
        /// NoAlignment_Sensor and OutOfRangeOpto_Node2 take 83 and 84.
        /// </summary>
        NoCalibration_Node5,
        Device_ShippingPosition,
        /// <summary>
        /// The suffix is a hex offset from 87: _1A is 87 + 26 = 113 and _24 is 123.
        /// </summary>
        BadXRayControllerVersion_0,
        BadXRayControllerVersion_1,
        BadXRayControllerVersion_2,
        BadXRayControllerVersion_3,
        BadXRayControllerVersion_4,
        BadXRayControllerVersion_5,
        BadXRayControllerVersion_6,
        BadXRayControllerVersion_7,
        BadXRayControllerVersion_8,
        BadXRayControllerVersion_9,
        BadXRayControllerVersion_A,
        BadXRayControllerVersion_B,
        BadXRayControllerVersion_C,
        BadXRayControllerVersion_D,
        BadXRayControllerVersion_E,
        BadXRayControllerVersion_F,
        BadXRayControllerVersion_10,
        BadXRayControllerVersion_11,
        BadXRayControllerVersion_12,
        BadXRayControllerVersion_13,
        BadXRayControllerVersion_14,
        BadXRayControllerVersion_15,
        BadXRayControllerVersion_16,
        BadXRayControllerVersion_17,
        BadXRayControllerVersion_18,
        BadXRayControllerVersion_19,
        BadXRayControllerVersion_1A,
        BadXRayControllerVersion_1B,
        BadXRayControllerVersion_1C,
        BadXRayControllerVersion_1D,
        BadXRayControllerVersion_1E,
        BadXRayControllerVersion_1F,
        BadXRayControllerVersion_20,
        BadXRayControllerVersion_21,
        BadXRayControllerVersion_22,
        BadXRayControllerVersion_23,
        BadXRayControllerVersion_24,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        CalibrationData_XRayParameters = NoCalibration_Node0,
        /// <summary>
        /// These are second names for earlier codes: MotorNotOn and MotorController_PowerError are
        /// both 77. A switch cannot list both as cases, and ToString on a shared value may return
        /// either name.
        /// </summary>
        MotorControllerOldVersion = BadMotorControllerVersion_Node0,
        MotorControllerTransmit = MotorControllerCommunication_Error,
        MotorNotOn = MotorController_PowerError,
        NIDAQ_Init = ControllerBoard_Error,
        TwoPlusKeys = ControlButton_Error,
        WorkstationRTCReceive = WorkstationCommunication_Error,
        XRayControllerOldVersion_MinorStatus = BadXRayControllerVersion_0,
        XRayControllerTransmit = XRayController_CommunicationError,
        XclearanceExceeded = Device_ShippingPosition,
        /// <summary>
        /// Zero is at once NoError, Success and Unknown, and it is also default(RealTimeError).
        /// </summary>
        NoError = Unknown,
        RealTimeOk = Unknown,
        Success = Unknown,
        /// <summary>
        /// Numbering resumes at 124, one past BadXRayControllerVersion_24; a member added after
        /// that one without a value would take 124 and quietly share this code.
        /// </summary>
        Temperature_RTC = 124,
        ConnectionLost = 125,
        ExhaustedResources = 126,
        IPAddressConflict = 127,
        IllegalSocketOperation = 128,
        RealTimeAIBoardProtocolError = 129,
        RealTimeAIBoardVersionError = 130,
        RealTimeBadDataError = 131,
        RealTimeControllerUnavailable = 132,
        RealTimeNotInstalled = 133,
        SocketOperationError = 134,
    }
}
