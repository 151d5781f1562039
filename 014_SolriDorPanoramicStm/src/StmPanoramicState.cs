namespace SolriDor.Panoramic.Stm
{
    // Melravia libraries
    using SolriDor.ProductPAN;

    /// <summary>
    /// Saves all the parameters of the last reported Panoramic state
    /// </summary>
    public class StmPanoramicState
    {
        #region Public Fields

        /// <summary>
        /// Gets or sets DriverState for STM State
        /// </summary>
        public StmDriverState DriverState;

        /// <summary>
        /// Gets or sets SensorState for STM state
        /// </summary>
        public StmSensorState SensorState;

        /// <summary>
        /// Gets or sets ControlModuleState for STM State
        /// </summary>
        public StmControlModuleState ControlModuleState;

        /// <summary>
        /// Gets or sets RealTimeState for STM State
        /// </summary>
        public StmRealTimeState RealTimeState = StmRealTimeState.Unknown;

        /// <summary>
        /// Gets or sets the CurrentAction for STM State
        /// </summary>
        public StmUserAction UserAction;

        /// <summary>
        /// Gets or sets Acquisition parameters for STM State
        /// </summary>
        public AcquisitionParameters AcquisitionParameters;

        /// <summary>
        /// Gets or sets Sensor Parameters for STM State
        /// </summary>
        public SensorParameters SensorParameters;

        /// <summary>
        /// Gets or sets RealTime Parameters for STM State
        /// </summary>
        public RealTimeParameters RealTimeParameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the StmPanoramicState class.
        /// </summary>
        public StmPanoramicState()
        {
            // The parameter fields are reset in place; RealTimeState defaults to Unknown so that
            // no real RealTime state counts as reported before the first signal.
            AcquisitionParameters.Reset();
            SensorParameters.Reset();
            RealTimeParameters.Reset();
        }

        #endregion
    }
}
