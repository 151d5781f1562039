namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Byte-sized; 240 to 242 sit above all working states so they cannot clash with codes from the
    /// device.
    /// </summary>
    public enum StmRealTimeState : byte
    {
        Unknown = 240,
        Offline = 241,
        Incorrect = 242,

        Initializing = 0,
        Safe,
        Error,
        Motion,

        Setup = 16,
        MoveToPXP,
        PXP,
        MoveToPEP,
        PEP,
        MoveToRFIP,
        RFIP,
        Acquire,
        AcquireTest,
        CoolDown,
        PreTermination,
        RTCTransition,

        /// <summary>
        /// Sets bit 128 on MoveToPXP, giving 145; the same bit is
        /// StmRealTimeStateFlag.UnknownPosition.
        /// </summary>
        SearchForPXP = 128 | MoveToPXP,

        /// <summary>
        /// List of all states being used by maintenance
        /// </summary>
        MaintenanceStatesStart = 63,

        // Maintenance states
        MaintenanceSetup,
        /// <summary>
        /// Values continue implicitly from MaintenanceSetup at 64, so MaintenanceError is 65.
        /// </summary>
        MaintenanceError,
        MaintenanceServiceY,
        MaintenancePendingY,
        MaintenanceServiceX,
        MaintenancePendingX,
        MaintenanceServiceR,
        MaintenancePendingR,

        MaintenanceServiceCollimatorX,
        MaintenancePendingCollimatorX,
        MaintenanceServiceCollimatorY,
        MaintenancePendingCollimatorY,

        MaintenanceServiceSensor,
        MaintenancePendingSensor,
        MaintenanceServiceColumn,
        MaintenancePendingColumn,

        MaintenanceServiceWands,
        MaintenancePendingWands,
        MaintenanceServicePeripherals,
        MaintenanceServiceData,
        MaintenancePendingData,
        MaintenanceServiceSystem,
        MaintenancePendingSystem,
        MaintenanceServiceXRay,
        MaintenancePendingXRay,
        MaintenanceAdjustingXRay,
        MaintenancePendingAdjustingXRay,
        MaintenenceServiceL,
        MaintenencePendingL,

        /// <summary>
        /// Explicit end marker; the implicit members above reach 92, so 93 sits just past the last
        /// maintenance state.
        /// </summary>
        MaintenanceStatesEnd = 93,

        FactoryTestSetup = 112,
        FactoryTestError = 113
    }

    /// <summary>
    /// Holds the flags that accompany a real time state.
    /// </summary>
    enum StmRealTimeStateFlag : byte
    {
        /// <summary>
        /// UnknownPosition uses the top bit, leaving the lower seven bits for the state value.
        /// </summary>
        None = 0,
        UnknownPosition = 128,
    }
}
