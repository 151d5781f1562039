/*
 * Defines the byte-sized state codes of the driver, plus three status enums for the sensor, the
 * real-time side and the control module. Several driver-state names are aliases that share a value
 * with another member, so comparisons and switches cannot tell the two names of such a pair apart.
 */
namespace SolriDor.Panoramic.Stm
{
    public enum StmDriverState : byte
    {
        Offline = 0,
        Terminating = 0x04,
        Safe = 0x03,
        Maintenance = 0x40,
        AcquisitionColumnMotion = 0x01,
        AcquisitionSetup = 0x10,
        AcquisitionUserOptions = 0x30,
        AcquisitionImageRetransmit = 0x3F,
        AcquisitionMoveToPosition = 0x11,
        AcquisitionMotionToEntryExit = 0x1D,
        AcquisitionMotionToReady = 0x1E,
        AcquisitionCancelMotionToReady = 0x1F,
        AcquisitionReady = 0x12,
        Acquisition = 0x13,
        TestColumnMotion = 0x02,
        TestSetup = 0x20,
        TestUserOptions = 0x31,
        TestMoveToPosition = 0x21,
        TestMotionToEntryExit = 0x2D,
        TestMotionToReady = 0x2E,
        TestReady = 0x22,
        Test = 0x23,
        FactoryTestSetup = 0x50,
        FactoryTestError = 0x51,

        DevelopmentLifeTest = 0xF0,
        DevelopmentShortTest = 0xF1,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        STM_STATE_PROCEDURE_UPDATE = Maintenance,
        /// <summary>
        /// These names equal existing members, so a switch cannot list both names of a pair as case
        /// labels, and ToString may return either name.
        /// </summary>
        AcquisitionImageRetransmitRT = AcquisitionImageRetransmit,
        MoveToPrepare = AcquisitionMoveToPosition,
        RtcDevelopmentLifeTest = DevelopmentLifeTest,
        RtcMovingColumn = AcquisitionColumnMotion,
        SensorPreparationMotionToReady = AcquisitionMotionToReady,
        /// <summary>
        /// These five use values 5 to 9, which no other member uses, so they are distinct states
        /// and not aliases.
        /// </summary>
        STM_STATE_ACS_CALIB = 5,
        STM_STATE_ACS_OFFSET = 6,
        AcquisitionOpeningStabilizeStop = 7,
        RtcFocusedTestSetup = 8,
        RtcLifeTestSetup = 9,
    }

    /// <summary>
    /// The three status enums have the same member names and values, so a cast between them maps
    /// each member to its namesake.
    /// </summary>
    public enum StmSensorStatus
    {
        Unknown = 0,

        Malfunction = 1,

        None = 10,

        Present = 11
    }

    public enum StmRealTimeStatus
    {
        Unknown = 0,

        Malfunction = 1,

        None = 10,

        Present = 11
    }

    public enum StmControlModuleStatus
    {
        Unknown = 0,

        Malfunction = 1,

        None = 10,

        Present = 11
    }


}
