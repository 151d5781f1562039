using System;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// Provides the signalling arguments from the Sensor for STM driver
    /// </summary>
    public sealed class StmFromSensorEventArgs : EventAgrsLink<StmFromSensorEventArgs>
    {
        #region Members

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public StmSensorState CurrentState { get; set; }

        /// <summary>
        /// Gets or sets the current error.
        /// </summary>
        /// <value>The current error.</value>
        public StmSensorError CurrentError { get; set; }

        /// <summary>
        /// The parameters of current signal from Sensor
        /// </summary>
        public SensorParameters CurrentParameters;

        /// <summary>
        /// The collimator calibration parameters
        /// </summary>
        public CollimatorCalibrationParameters CollimatorParameters;

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            // Pooled arguments are returned to their neutral state so that a reused instance
            // carries nothing over from its last message.
            CurrentState = StmSensorState.NoState;
            CurrentError = StmSensorError.NoError;
            // The parameter members are fields rather than properties, so Reset acts on the stored
            // member in place.
            CurrentParameters.Reset();
            CollimatorParameters.Reset();
            IsEmpty = true;
        }

        #endregion
    }

    /// <summary>
    /// Provides the signalling arguments to Sensor for STM driver
    /// </summary>
    public sealed class StmToSensorEventArgs : EventAgrsLink<StmToSensorEventArgs>
    {
        #region Constants

        /// <summary>
        /// Default command receiving lingering time in milliseconds 
        /// </summary>
        public const int DefaultTime = -1;

        #endregion

        #region Members

        /// <summary>
        /// Gets or sets the current command.
        /// </summary>
        /// <value>The current command.</value>
        public StmCommandToSensor CurrentCommand { get; set; }

        /// <summary>
        /// Gets or sets the command lingering time.
        /// </summary>
        /// <value>The command lingering time.</value>
        public int CommandLingerTime { get; set; }

        /// <summary>
        /// The parameters of current command to Sensor
        /// </summary>
        public AcquisitionParameters CurrentParameters;

        /// <summary>
        /// The maintenance parameters of current command to Sensor
        /// </summary>
        public AcquisitionMaintenanceParameters CurrentMaintenanceParameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToSensorEventArgs"/> class.
        /// </summary>
        public StmToSensorEventArgs()
        {
            // no op
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToSensorEventArgs"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="mParameters">The m parameters.</param>
        public StmToSensorEventArgs(StmCommandToSensor command, AcquisitionParameters parameters, AcquisitionMaintenanceParameters mParameters) : this()
        {
            CurrentCommand = command;
            CurrentParameters = parameters;
            CurrentMaintenanceParameters = mParameters;
        }

        #endregion

        #region EventAgrsLink

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            CurrentCommand = StmCommandToSensor.Null;
            CurrentParameters.Reset();
            CurrentMaintenanceParameters.Reset();
            // -1 is the default linger time. The constant's own comment gives its unit as
            // milliseconds.
            CommandLingerTime = DefaultTime;
            IsEmpty = true;
        }

        #endregion
    }

    /// <summary>
    /// Provides the signalling arguments from the Real time System for STM driver
    /// </summary>
    public sealed class StmFromRealTimeEventArgs : EventAgrsLink<StmFromRealTimeEventArgs>
    {
        #region Members

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public StmRealTimeState CurrentState { get; set; }

        /// <summary>
        /// Gets or sets the acquisition voltage level, the unit is Kvp.
        /// If the current state is not RealTimeScaning, this value doesn't have a meaning.
        /// </summary>
        /// <value>The acquisition voltage level.</value>
        public float AcquisitionVoltageLevel { get; set; }

        /// <summary>
        /// Gets or sets the acquisition current level, the unit is mA.
        /// If the current state is not RealTimeScaning, this value doesn't have a meaning.
        /// </summary>
        /// <value>The acquisition current level.</value>
        public float AcquisitionCurrentLevel { get; set; }

        /// <summary>
        /// Gets a value indicating whether scanning motion is in progress.
        /// </summary>
        public bool Scanning { get; set; }

        /// <summary>
        /// Gets a value indicating whether x-ray beam is emitted.
        /// </summary>
        public bool Exposing
        {
            // Exposure is taken to be present whenever the current level is not exactly zero.
            // After rounding to two decimals, a raw byte of 0 gives exactly 0.
            get { return (AcquisitionCurrentLevel == 0) ? false : true; }
        }

        /// <summary>
        /// The column level limitation status
        /// </summary>
        public MotionLimitType ColumnLimitStatus { get; set; }

        /// <summary>
        /// The parameters of current signal from Device
        /// </summary>
        public StmDeviceParameters CurrentParameters;

        /// <summary>
        /// The maintenance parameters of current signal from Device
        /// </summary>
        public StmDeviceMaintenanceParameters CurrentMaintenanceParameters;

        /// <summary>
        /// Set the acquisition parameters.
        /// </summary>
        /// <param name="vLevel">voltage level.</param>
        /// <param name="aLevel">current level.</param>
        /// <remarks>
        /// There is a rounding here.
        /// </remarks>
        public void SetAcquisitionParameters(byte vLevel, byte aLevel)
        {
            // Scales a 0..255 byte linearly and rounds to one decimal place. For example, 255 ×
            // 0.392157 gives 100.0, and 128 gives 50.2.
            AcquisitionVoltageLevel = (float)Math.Round(vLevel * 0.39215686274509803, 1);             // 1 / 0.392156862745098 = 2.55 ( = 255 / [120 - 20])
            // Scales a 0..255 byte and rounds to two decimal places. For example, 255 × 0.0647059
            // gives 16.5, and 100 gives 6.47.
            AcquisitionCurrentLevel = (float)Math.Round(aLevel * 0.06470588235294118, 2);             // 1 / 0.0647058823529412 = 15.45 ( = 255 / [16.5 - 0.0])
        }

        /// <summary>
        /// Set motion status.
        /// </summary>
        /// <param name="status">The status.</param>
        public void SetScanMotionStatus(byte status)
        {
            // Any status other than Stop counts as scanning, so unknown motion codes also report
            // scanning.
            Scanning = (status == (byte)MotionStatus.Stop) ? false : true;
        }

        /// <summary>
        /// Sets the column limit status.
        /// </summary>
        /// <param name="status">The status.</param>
        public void SetColumnLimitStatus(byte status)
        {
            // Bit 7 marks a limit condition. 0x80, 0x81 and 0x82 map to named limits, and any
            // other value with bit 7 set maps to ColumnLimitSwitchPrev.
            if ((status & 0x80) != 0)
            {
                if (status == 0x80)
                {
                    ColumnLimitStatus = MotionLimitType.ColumnLimitSwitch;
                }
                else if (status == 0x81)
                {
                    ColumnLimitStatus = MotionLimitType.ColumnLimitHigh;
                }
                else if (status == 0x82)
                {
                    ColumnLimitStatus = MotionLimitType.ColumnLimitLow;
                }
                else
                {
                    ColumnLimitStatus = MotionLimitType.ColumnLimitSwitchPrev;
                }
            }
            else
            {
                // When bit 7 is clear, the low bits are ignored and no limit is reported.
                ColumnLimitStatus = MotionLimitType.NoError;
            }
        }

        #endregion

        #region EventAgrsLink

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            // Clearing CurrentState to NoError and the current level to 0 makes a reused instance
            // report no exposure and no scanning.
            CurrentState = StmRealTimeState.NoError;
            AcquisitionVoltageLevel = 0;
            AcquisitionCurrentLevel = 0;
            Scanning = false;
            ColumnLimitStatus = MotionLimitType.NoError;
            CurrentParameters.Reset();
            CurrentMaintenanceParameters.Reset();
            IsEmpty = true;
        }

        #endregion
    }

    /// <summary>
    /// Provides the signalling arguments to the Real time System for STM driver
    /// </summary>
    public sealed class StmToRealTimeEventArgs : EventAgrsLink<StmToRealTimeEventArgs>
    {
        #region Members

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public StmDriverState CurrentState { get; set; }

        /// <summary>
        /// The parameters of current signal to Device
        /// </summary>
        public AcquisitionParameters CurrentParameters;

        /// <summary>
        /// The maintenance parameters of current signal to Device
        /// </summary>
        public AcquisitionMaintenanceParameters CurrentMaintenanceParameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToRealTimeEventArgs"/> class.
        /// </summary>
        public StmToRealTimeEventArgs()
        {
            // no op
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToRealTimeEventArgs"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        public StmToRealTimeEventArgs(StmDriverState state) : this()
        {
            CurrentState = state;
        }

        #endregion

        #region EventAgrsLink

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            // An emptied message to the controller reports the driver as offline rather than
            // keeping the previous state.
            CurrentState = StmDriverState.Offline;
            CurrentParameters.Reset();
            CurrentMaintenanceParameters.Reset();
            IsEmpty = true;
        }

        #endregion
    }


    /// <summary>
    /// Provides the signalling arguments from the Control Module for STM driver
    /// </summary>
    public sealed class StmFromControlModuleEventArgs : EventAgrsLink<StmFromControlModuleEventArgs>
    {
        #region Members

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>The current state.</value>
        public StmControlModuleState CurrentState { get; set; }

        /// <summary>
        /// Gets or sets the current action.
        /// </summary>
        /// <value>The current action.</value>
        public StmUserAction CurrentAction { get; set; }

        /// <summary>
        /// The parameters of current signal from Control Module
        /// </summary>
        public AcquisitionParameters CurrentParameters;

        /// <summary>
        /// The maintenance parameters of current signal from Control Module
        /// </summary>
        public AcquisitionMaintenanceParameters CurrentMaintenanceParameters;

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            // NoAction matters here because the procedure switches on CurrentAction, and NoAction
            // matches none of its handled actions.
            CurrentState = StmControlModuleState.NoState;
            CurrentAction = StmUserAction.NoAction;
            CurrentParameters.Reset();
            CurrentMaintenanceParameters.Reset();
            IsEmpty = true;
        }

        #endregion
    }

    /// <summary>
    /// Provides the signalling arguments to the Control Module for STM driver
    /// </summary>
    public sealed class StmToControlModuleEventArgs : EventAgrsLink<StmToControlModuleEventArgs>
    {
        #region Members

        /// <summary>
        /// Gets or sets the current command.
        /// </summary>
        /// <value>The current command.</value>
        public StmCommandToControlModule CurrentCommand { get; set; }

        /// <summary>
        /// The parameters of current signal to Control Module
        /// </summary>
        public StmDeviceParameters CurrentParameters;

        /// <summary>
        /// The maintenance parameters of current command to Control Module
        /// </summary>
        public StmDeviceMaintenanceParameters CurrentMaintenanceParameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToControlModuleEventArgs"/> class.
        /// </summary>
        public StmToControlModuleEventArgs()
        {
            // no op
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StmToControlModuleEventArgs"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public StmToControlModuleEventArgs(StmCommandToControlModule command) : this()
        {
            CurrentCommand = command;
        }

        #endregion

        #region EventAgrsLink

        /// <summary>
        /// This method set empties the event.
        /// </summary>
        /// <remarks>
        /// The intention is to enable the funciton of pool of event args.
        /// </remarks>
        public override void SetEmpty()
        {
            // The command is cleared to Null so that a reused instance sends no command left over
            // from its last message.
            CurrentCommand = StmCommandToControlModule.Null;
            CurrentParameters.Reset();
            CurrentMaintenanceParameters.Reset();
            IsEmpty = true;
        }

        #endregion
    }
}
