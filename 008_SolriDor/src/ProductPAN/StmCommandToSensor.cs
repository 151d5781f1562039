namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Every value is explicit, so members can be added at the end without shifting existing codes.
    /// </summary>
    public enum StmCommandToSensor
    {
        Unknown = 0,
        Reset = 1,
        Close = 2,
        Initialize = 3,
        VerifyCapture = 4,
        Capture = 5,
        CancelTMJCapture = 6,
        GetImage = 7,
        GetParameters = 8,
        GetParametersCeph = 9,
        Exposure = 10,
        EndExposure = 11,
        EnablePreview = 12,
        DisablePreview = 13,
        Demo = 14,
        EndDemo = 15,
        StartProcedure = 16,
        StopProcedure = 17,
        Maintenance = 18,
        EndMaintenance = 19,
        EnableSupportTool = 20,
        Shutdown = 21,
        ChangeProjection = 22,
        Exit = 23,
        RestartProcedure = 24,
    }
}
