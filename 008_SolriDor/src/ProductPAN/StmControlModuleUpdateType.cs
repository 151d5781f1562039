namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Implicit zero-based values; order defines the wire value of each update type.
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
    }
}
