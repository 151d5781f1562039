/*
 * Holds the settings picked for one maintenance procedure: voltage, current, modulation level,
 * scan type and collimator options as bytes, the procedure itself, the real-time data kind, and
 * nested status and collimator calibration values. SetParameterType records in the status which
 * kind of parameter a given procedure uses. SetPending marks the status. Reset returns the
 * selections to zero or None.
 */
namespace SolriDor.ProductPAN
{
    /// <summary>
    /// As a struct this is copied on assignment, so Reset, SetParameterType and SetPending change
    /// only the instance they are called on, not copies held elsewhere.
    /// </summary>
    public struct AcquisitionMaintenanceParameters
    {
        /// <summary>
        /// Public field rather than property so its own members can be written in place, as
        /// SetParameterType and SetPending do.
        /// </summary>
        public StmMaintenanceStatus CurrentProcedureStatus;
        public CollimatorCalibrationParameters CollimatorParameters;
        public CustomParameters CustomParameters;
        /// <summary>
        /// The byte selections have plain pass-through properties with no range checks, so any
        /// value from 0 to 255 is accepted.
        /// </summary>
        private byte m_SelectedVoltage;
        private byte m_SelectedCurrent;
        private byte m_SelectedModulationLevel;
        private byte m_SelectedScanType;
        private byte m_SelectedCollimatorOptions;
        /// <summary>
        /// SetParameterType takes the procedure as an argument and does not store it here, so
        /// callers must set CurrentProcedure separately.
        /// </summary>
        private MaintenanceProcedure m_CurrentProcedure;
        private MaintenanceDataType m_SelectedRealTimeData;

        public byte SelectedVoltage
        {
            get { return m_SelectedVoltage; }
            set { m_SelectedVoltage = value; }
        }

        public byte SelectedCurrent
        {
            get { return m_SelectedCurrent; }
            set { m_SelectedCurrent = value; }
        }

        public byte SelectedModulationLevel
        {
            get { return m_SelectedModulationLevel; }
            set { m_SelectedModulationLevel = value; }
        }

        public byte SelectedScanType
        {
            get { return m_SelectedScanType; }
            set { m_SelectedScanType = value; }
        }

        public byte SelectedCollimatorOptions
        {
            get { return m_SelectedCollimatorOptions; }
            set { m_SelectedCollimatorOptions = value; }
        }

        public MaintenanceProcedure CurrentProcedure
        {
            get { return m_CurrentProcedure; }
            set { m_CurrentProcedure = value; }
        }

        public MaintenanceDataType SelectedRealTimeData
        {
            get { return m_SelectedRealTimeData; }
            set { m_SelectedRealTimeData = value; }
        }

        public void Reset()
        {
            // The nested values are reset through their own Reset methods before the flat fields
            // are zeroed.
            CurrentProcedureStatus.Reset();
            CollimatorParameters.Reset();
            SelectedVoltage = 0;
            SelectedCurrent = 0;
            SelectedModulationLevel = 0;
            SelectedScanType = 0;
            SelectedCollimatorOptions = 0;
            CurrentProcedure = MaintenanceProcedure.None;
            SelectedRealTimeData = MaintenanceDataType.None;
        }

        /// <summary>
        /// Writes only ParameterType, chosen by procedure; for example ServiceCollimatorY falls
        /// through with ServiceSensor to VoltageCurrent, and GetRealTimeData shares DataIndex with
        /// ServiceRealTimeData.
        /// </summary>
        public void SetParameterType(MaintenanceProcedure procedure)
        {
            switch (procedure)
            {
                case MaintenanceProcedure.ServiceSensor:
                case MaintenanceProcedure.ServiceCollimatorX:
                case MaintenanceProcedure.ServiceCollimatorY:
                case MaintenanceProcedure.ServiceXRay:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.VoltageCurrent;
                    break;


                case MaintenanceProcedure.AdjustCollimatorOffset:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.CenterX;
                    break;

                case MaintenanceProcedure.AdjustCollimator:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.EdgeDelta;
                    break;

                case MaintenanceProcedure.SetRealTimeData:
                case MaintenanceProcedure.CalibrateCeph:
                case MaintenanceProcedure.CalibrateCephLeft:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.Custom;
                    break;

                case MaintenanceProcedure.ServiceSystem:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.TechFactor;
                    break;

                case MaintenanceProcedure.XRayAdjustVoltage:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.ModulationLevel;
                    break;

                case MaintenanceProcedure.ServiceRealTimeData:
                case MaintenanceProcedure.GetRealTimeData:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.DataIndex;
                    break;

                // Any procedure not listed above, None included, leaves the parameter type as
                // None.
                default:
                    this.CurrentProcedureStatus.ParameterType = MaintenanceParameterType.None;
                    break;
            }
        }

        /// <summary>
        /// Sets StatusType, not ParameterType, so the parameter type chosen by SetParameterType is
        /// kept.
        /// </summary>
        public void SetPending()
        {
            CurrentProcedureStatus.StatusType = MaintenanceParameterType.PendingFlag;
        }
    }
}
