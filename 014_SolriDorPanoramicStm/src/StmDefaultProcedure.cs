/*
 * A maintenance procedure that does nothing: every signal handler and the procedure timer callback
 * have empty bodies, so device reports and timer expiries cause no action while it is active.
 */
namespace SolriDor.Panoramic.Stm
{
    public sealed class StmDefaultProcedure : StmBaseMaintenanceProcedure
    {
        #region [ Constructor ]
        
        /// <summary>
        /// Only passes the manager to the base constructor.
        /// </summary>
        public StmDefaultProcedure(IStmMaintenanceProcedureManager procedureManager)
            : base(procedureManager)
        {
        }

        #endregion

        #region [ Overridden Base Methods ]

        public override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
        { 
        }

        public override void OnSignalFromSensor(StmFromSensorEventArgs args)
        {
        }

        public override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
        {
        }

        protected override void OnProcedureTimer(object args)
        {
        }
        #endregion
    }
}
