namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Members are grouped in blocks starting at 10, 20, 31 and 39; values after each explicit
    /// start are implicit.
    /// </summary>
    public enum StmCommandToControlModule
    {
        Unknown = 0,

        GotoSafe = 10,
        GotoSetup,
        GotoDemoSetup,
        GotoOptions,
        GotoLimitedOptions,
        GotoMotion,
        GotoMaintenance,
        GotoDevelopmentMaintenance,
        GotoPreview,
        GotoCriticalSafe,

        /// <summary>
        /// The Goto block ends at 19, so this explicit 20 follows directly without a gap.
        /// </summary>
        IndicateOffline = 20,
        IndicateSafe,
        IndicateUnknownPosition,
        IndicateDefaultPosition,
        IndicateExitPosition,
        IndicateEntryPosition,
        IndicateReadyPosition,
        IndicateMotion,
        IndicateStop,
        IndicateActiveMotion,
        IndicateActiveStop,

        /// <summary>
        /// Starts at 31, not 30, because the Indicate block above already ends at 30.
        /// </summary>
        DisplayRadiation = 31,
        RemoveRadiation,
        DisplayImageAccepted,
        DisplayAcquisitionAccepted,
        DisplayMotion,
        RemoveMotion,
        DisplayDemoPreview,
        RemoveDemoPreview,

        /// <summary>
        /// Explicit 39 equals the implicit next value after the Display block, so no gap exists
        /// here.
        /// </summary>
        UpdateCoolDownTime = 39,
        UpdateExposureTime,
        UpdateDosage,

        /// <summary>
        /// From here on values are implicit, so adding a member anywhere below shifts all later
        /// codes.
        /// </summary>
        UpdateRealTimeParameters,
        UpdateSensorParameters,
        UpdateSensorPrarmetersCeph,
        ResetTMJ,
        DisplayUserMessage,
        DisplayRealTimeMessage,
        DisplaySensorMessage,
        MaintenanceMessage,
        BlinkCuspidLight,
        RemoveCupidLight,
        EnableCephOption,
        DisableCephOption,
        ChangeCepahlostatPos,
        DisplayDemoPreviewCeph,
        DisplayDemoPreviewBitewing,
        DisplayDemoPreviewTMJ,
        DisplayDemoPreviewENPan,

        DisableRFI,
        EnableRFI,
        Resize,
        GotoRFI,

        IndicateCriticalSafe,

        ShowSafe,
        ShowOffline,

        IndicateTransition,
    }
}
