using System;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// EventArgs specification for Service
    /// </summary>
    public class ServiceMessageArgs : System.EventArgs
    {
        /// <summary>
        /// Procedure and Command start as None, and kV and mA start at 0. StmProcedure and
        /// UserAction start as Start and Pressed, which a handler can't tell apart from values set
        /// on purpose.
        /// </summary>
        public ServiceMessageArgs()
        {
            this.Procedure = ServiceProcedure.None;
            this.Command = ServiceCommand.None;
            this.StmProcedure = ProductPAN.MaintenanceProcedure.Start;
            this.UserAction = ProductPAN.StmUserAction.Pressed;
            // kV and mA are whole numbers, and 0 is the unset default.
            this.Procedure_kV = 0;
            this.Procedure_mA = 0;
            this.Procedure_DataType = ProductPAN.MaintenanceDataType.Null;
            this.DeviceError = ProductPAN.RealTimeError.NoError;
        }

        /// <summary>
        /// User requested Service Procedure - vice lifecycle events for service
        /// Usually this is just a pass thru event to Preview
        /// </summary>
        public ServiceProcedure Procedure { get; set; }

        /// <summary>
        /// Used to communicate a (lifecycle) Service event <cref>ServiceCommand</cref>
        /// </summary>
        public ServiceCommand Command { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication to the STM on its current procedure
        /// </summary>
        public SolriDor.ProductPAN.MaintenanceProcedure StmProcedure { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication to STM on its user action state
        /// </summary>
        public SolriDor.ProductPAN.StmUserAction UserAction { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication to STM and mAhiV instance
        /// <remarks>Knowing kV and mA for setup, we can then preset warmup</remarks>
        /// </summary>
        /// <remarks>In order to conserve Memory, setting as an integer vice a string></remarks>
        public Int32 Procedure_kV { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication to STM and mAhiV instance
        /// <remarks>Knowing kV and mA for setup, we can then preset warmup</remarks>
        /// </summary>
        /// <remarks>In order to conserve Memory, setting as an integer vice a string></remarks>
        public Int32 Procedure_mA { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication to STM and mAhiV instance
        /// <remarks>Knowing kV and mA for setup, we can then preset warmup</remarks>
        /// </summary>
        public ProductPAN.MaintenanceDataType Procedure_DataType { get; set; }

        /// <summary>
        /// Used by <cref>ServiceWizard</cref> to specify communication of an Error which is occurring from mAhiV to show in a Wizard Page
        /// </summary>
        public ProductPAN.RealTimeError DeviceError { get; set; }
    }
    /// <summary>
    /// EventArgs specification for Service
    /// </summary>
    public class StmServiceMessageArgs : System.EventArgs
    {
        public SolriDor.ProductPAN.StmDeviceParameters StmParameters;
        public SolriDor.ProductPAN.StmDeviceMaintenanceParameters StmMaintenanceParameters;

        /// <summary>
        /// Both parameter sets are reset before any handler sees them. As public fields, handlers
        /// read and change them directly rather than through properties.
        /// </summary>
        public StmServiceMessageArgs()
        {
            StmParameters.Reset();
            StmMaintenanceParameters.Reset();
        }
    }

}
