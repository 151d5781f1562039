namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Names which control-module value an update carries. State to EpromUpdate count 0 to 19, and
    /// the later names continue from 20 to 47, each with its own number rather than an alias.
    /// </summary>
    public enum StmControlModuleUpdateType
    {
        State = 0,
        UserAction,
        ProjectionType,
        PatientType,
        JawType,
        Voltage,
        Current,
        Segment1,
        Segment2,
        Segment3,
        Segment4,
        Segment5,
        SegmentationMap,
        MaintenanceProcedure,
        ImageIndex,
        ServiceVoltage,
        ServiceCurrent,
        ServiceModulationLevel,
        ServiceDataType,
        EpromUpdate,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        Action = 20,
        CenterSegment = 21,
        LeftSegment = 22,
        LeftmostSegment = 23,
        PatientSize = 24,
        ProjectionMode = 25,
        RightSegment = 26,
        RightmostSegment = 27,
        ServiceImageIndex = 28,
        ServiceProcedure = 29,
        ServiceRealTimeData = 30,
        KilovoltagePeak = 31,
        Miliampere = 32,
        /// <summary>
        /// These are distinct codes, not second names: Segment1Data is 33 while Segment1 is 7, and
        /// SegmentCenter (38) differs from CenterSegment (21), so both sides of an update must use
        /// the same member.
        /// </summary>
        Segment1Data = 33,
        Segment2Data = 34,
        Segment3Data = 35,
        Segment4Data = 36,
        Segment5Data = 37,
        SegmentCenter = 38,
        SegmentLeft = 39,
        SegmentLeftMost = 40,
        SegmentRight = 41,
        SegmentRightMost = 42,
        ServiceProcedure_kV = 43,
        ServiceProcedure_mA = 44,
        SPCustomParameter3 = 45,
        SubProcedureCustomParameterOne = 46,
        SubProcedureCustomParameterTwo = 47,
    }
}
