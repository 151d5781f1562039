/*
 * Base class for STM maintenance procedures. It holds the procedure manager, the current procedure
 * and sub-procedure, acquisition parameters, sensor and real-time stage flags, and reusable
 * outgoing event arguments. It also owns a timer that is created stopped. Subclasses handle
 * signals from the real-time side, the sensor and the control module, plus the timer callback.
 * Destroy traces the end, asks the manager to exit the procedure, then disposes, which releases
 * the timer once.
 */
namespace SolriDor.Panoramic.Stm
{
  using System;
  using System.Diagnostics;
  using System.Threading;
  using SolriDor.Common;
  using SolriDor.ProductPAN;

  public abstract class StmBaseMaintenanceProcedure : IDisposable
  {
    #region timer functions
    /// <summary>
    /// Created stopped in the constructor, so it fires only after a subclass arms it with Change;
    /// it is set to null on dispose, so any use after disposal fails.
    /// </summary>
    protected volatile Timer ProcedureTimer;
    #endregion

    #region cross system comm stuff
    /// <summary>
    /// Both stage flags start in their not-ready values; subclasses advance them as each side
    /// reports.
    /// </summary>
    protected volatile StmProcedureProgress SensorStage = StmProcedureProgress.SensorNotReady;
    protected volatile StmProcedureProgress RealTimeStage = StmProcedureProgress.RealTimeNotReady;

    protected volatile StmProcedureProgress CurrentStage;

    protected AcquisitionParameters CurrentParameters;

    protected AcquisitionMaintenanceParameters CurrentMaintenanceParameters;

    /// <summary>
    /// Three parallel sets of outgoing arguments are allocated once and reused. Real-time arguments
    /// carry the maintenance state id and control-module arguments start with the ChangeOutputTo
    /// command.
    /// </summary>
    protected StmToRealTimeEventArgs rtcArgs =
        new StmToRealTimeEventArgs(StmMaintenanceState.StateId);
    protected StmToSensorEventArgs scArgs =
        new StmToSensorEventArgs();
    protected StmToControlModuleEventArgs cmArgs =
        new StmToControlModuleEventArgs(StmCommandToControlModule.ChangeOutputTo);
    protected StmToRealTimeEventArgs rtcArgsSC =
        new StmToRealTimeEventArgs(StmMaintenanceState.StateId);
    protected StmToSensorEventArgs scArgsSC =
        new StmToSensorEventArgs();
    protected StmToControlModuleEventArgs cmArgsSC =
        new StmToControlModuleEventArgs(StmCommandToControlModule.ChangeOutputTo);
    protected StmToRealTimeEventArgs rtcArgsRTC =
        new StmToRealTimeEventArgs(StmMaintenanceState.StateId);
    protected StmToSensorEventArgs scArgsRTC =
        new StmToSensorEventArgs();
    protected StmToControlModuleEventArgs cmArgsRTC =
        new StmToControlModuleEventArgs(StmCommandToControlModule.ChangeOutputTo);
    #endregion

    #region Data members

    private bool disposed = false;

    #endregion

    public StmBaseMaintenanceProcedure(IStmMaintenanceProcedureManager procedureManager)
    {
      this.ProcedureManager = procedureManager;

      this.CurrentProcedure = MaintenanceProcedure.None;

      this.CurrentSubProcedure = MaintenanceProcedure.None;

      this.CurrentParameters.Reset();

      this.CurrentMaintenanceParameters.Reset();

      // Infinite due time and period keep the timer disarmed until a subclass schedules it.
      ProcedureTimer = new System.Threading.Timer(this.OnProcedureTimer, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
    }

    protected IStmMaintenanceProcedureManager ProcedureManager
    {
      get;
      private set;
    }

    protected MaintenanceProcedure CurrentProcedure
    {
      get;
      set;
    }

    protected MaintenanceProcedure CurrentSubProcedure
    {
      get;
      set;
    }

    public void Destroy()
    {
      StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 29999, "{0} is ending",
                                                             this.GetType().Name);
      // The manager is told to exit before the timer is released.
      this.ProcedureManager.ExitProcedure();
      this.Dispose();
    }

    public void Dispose()
    {
      this.Dispose(true);

      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls no-ops, so the timer is disposed and the trace
      // written only once.
      if (!disposed)
      {
        if (disposing)
        {
          // Release managed resources
          this.ProcedureTimer.Dispose();
          this.ProcedureTimer = null;
        }

        this.disposed = true;

        StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 4002, "Procedure disposed");
      }
    }

    public abstract void OnSignalFromRealTime(StmFromRealTimeEventArgs args);
    public abstract void OnSignalFromSensor(StmFromSensorEventArgs args);
    public abstract void OnSignalFromControlModule(StmFromControlModuleEventArgs args);
    /// <summary>
    /// Runs on a thread-pool thread with a null state argument, since the timer was built with
    /// null.
    /// </summary>
    protected abstract void OnProcedureTimer(Object args);
  }
}
