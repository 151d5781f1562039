namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Operator actions start at 10 and maintenance actions at 100, keeping the two ranges apart.
    /// </summary>
    public enum StmUserAction
    {
        Unknown = 0,
        Incorrect,
        PressRFI = 10,
        CancelRFI,
        PressTest,
        CancelTest,
        PressOptions,
        CloseOptions,
        ChangeParameters,
        AcceptImage,
        CancelTMJCapture,
        AnswerUserMessage,
        RecallLastImage,

        /// <summary>
        /// Values from here are implicit, so appending is the only change that keeps existing
        /// codes.
        /// </summary>
        PressMaintenance = 100,
        CloseMaintenance,
        StartMaintenanceProcedure,
        EndMaintenanceProcedure,
        StartSubProcedure,
        EndSubProcedure,
        Shutdown,
        OpenTestTool,
        StartSubProcedure1,
        StartSubProcedure2,
        StartSubProcedure3,
        StartSubProcedure4,
        StartSearchLeft,
        StartSearchRight,
        Exit,
        Resize,
        CancelRFIMotion,
    }
}
