/*
 * Names the bits of the status bytes the real-time controller sends and the minor codes of each
 * major error group. The component enums are byte-backed single-bit masks. A flag is read by
 * ANDing the received byte with a member and comparing with zero, and different components reuse
 * the same bit values. The error enums are ints counted from zero, so a received minor number maps
 * to a member by cast. A number past the last member gives an unnamed value rather than an
 * exception.
 */
namespace SolriDor.ProductPAN
{
    // Bits of the status bytes the real-time controller sends, and the minor error codes of
    // each major error group. Each minor enum is zero-based and in the same order as its group
    // in RealTimeError, like XrayControllerError.

    public enum StmAuxiliaryComponentBits : byte
    {
        /// <summary>
        /// Each member is one bit, so a byte of 0x03 means both the emergency stop and the exposure
        /// switch bits are set.
        /// </summary>
        EmergencyStop = 0x01,
        ExposureSwitch = 0x02,
    }

    public enum StmMotorComponentBits : byte
    {
        MotionPendingBit = 0x01,
        MotionUnderwayBit = 0x02,
        /// <summary>
        /// Bits combine: a motor byte of 0x06 means motion underway (0x02) and at home (0x04).
        /// </summary>
        MotorAtHome = 0x04,
        MotorAtCenter = 0x08,
        YawCalibrated = 0x10,
    }

    public enum StmColumnMotorComponentBits : byte
    {
        MotionPendingBit = 0x01,
        MotionUnderwayBit = 0x02,
        /// <summary>
        /// AtHomeBottom and AtHomeTop use the values MotorAtHome and MotorAtCenter use in the motor
        /// byte, so a column byte read with the motor enum gives the wrong meaning.
        /// </summary>
        AtHomeBottom = 0x04,
        AtHomeTop = 0x08,
    }

    public enum StmSourceComponentBits : byte
    {
        ReadyBit = 0x01,
        CoolingBit = 0x02,
        ExposingBit = 0x04,
        XRayIsAligned = 0x08,
    }

    public enum MotorControllerError
    {
        Error = 0,
        PollTimingCollision,
        PeriodicTimerCollision,
        /// <summary>
        /// Each row holds seven nodes: NoAckNode0 to NoAckNode6 are 3 to 9, BadAckNode0 to
        /// BadAckNode6 are 10 to 16, and FlagTimeoutNode0 to FlagTimeoutNode6 are 17 to 23. For
        /// example, BadAckNode2 is 12.
        /// </summary>
        NoAckNode0, NoAckNode1, NoAckNode2, NoAckNode3, NoAckNode4, NoAckNode5, NoAckNode6,
        BadAckNode0, BadAckNode1, BadAckNode2, BadAckNode3, BadAckNode4, BadAckNode5, BadAckNode6,
        FlagTimeoutNode0, FlagTimeoutNode1, FlagTimeoutNode2, FlagTimeoutNode3, FlagTimeoutNode4, FlagTimeoutNode5, FlagTimeoutNode6,
    }

    public enum MotorControllerVersionError
    {
        Node0 = 0, Node1, Node2, Node3, Node4, Node5, Node6,
    }

    public enum BadXrayControllerErrors
    {
        /// <summary>
        /// Each hex suffix equals the member's value, for example Version_A is 10, Version_1F is 31
        /// and Version_24 is 36, the last member.
        /// </summary>
        Version_0 = 0, Version_1, Version_2, Version_3, Version_4, Version_5, Version_6, Version_7,
        Version_8, Version_9, Version_A, Version_B, Version_C, Version_D, Version_E, Version_F,
        Version_10, Version_11, Version_12, Version_13, Version_14, Version_15, Version_16, Version_17,
        Version_18, Version_19, Version_1A, Version_1B, Version_1C, Version_1D, Version_1E, Version_1F,
        Version_20, Version_21, Version_22, Version_23, Version_24,
    }

    public enum ControllerBoardErrors
    {
        Error = 0,
        ExposureKeyStuckLow,
        InvalidEEPROMdata,
        WatchdogTimeout,
    }

    public enum MotorControllerPowerErrors
    {
        PowerError = 0,
        PowerTransistorFailure,
    }

    public enum CalibrationErrors
    {
        NoCalibration_Node0 = 0,
        NoCalibration_Node1,
        NoCalibration_Node2,
        NoCalibration_Node3,
        NoAlignment_Sensor,
        OutOfRangeOpto_Node2,
        /// <summary>
        /// NoAlignment_Sensor (4) and OutOfRangeOpto_Node2 (5) sit between the node entries, so
        /// NoCalibration_Node5 is 6, not 5.
        /// </summary>
        NoCalibration_Node5,
    }
}
