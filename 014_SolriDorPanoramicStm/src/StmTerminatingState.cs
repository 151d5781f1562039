/*
 * Runs the shutdown step of the state machine. On entry it sends this state's id and the last
 * acquisition parameters to the real-time side, puts the control module in standby and puts the
 * sensor to sleep. Real-time and control-module replies are recorded through UpdateVerifySystem.
 * The state manager is asked to end this state when a reply in the accepted set makes that call
 * return true, or when the state timer fires and VerifySystem agrees. Sensor signals are ignored.
 */
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
	public sealed class StmTerminatingState : StmBaseState
	{
		public static StmDriverState StateId
		{
			get
			{
				return StmDriverState.Terminating;
			}
		}

		/// <summary>
		/// Read from PanoramicConfiguration each time the getter runs rather than cached in a
		/// field.
		/// </summary>
		protected override int StateTimeDelay
		{
			get
			{
				return PanoramicConfiguration.StmTerminatingStateProperties.StateTimeout;
			}
		}

		public StmTerminatingState(StmStateManager stateManager)
			: base(stateManager)
		{
		}

		public override void InitializeState()
		{
			base.InitializeState();
			// Base setup runs first. The real-time side then gets this state's id with the
			// acquisition parameters taken from the last recorded system state.
			base.OnSignalToRealTime(StmTerminatingState.StateId, base.StateManager.LastSystemState.AcquisitionParameters);
			base.OnSignalToControlModule(StmCommandToControlModule.StandBy);
			base.OnSignalToSensor(StmCommandToSensor.Sleep);
		}

		protected override bool VerifySystemCanChange()
		{
			// Both halves must hold. For example, SleepState with StandBy gives true, while Fault
			// with any control-module state other than SystemError or StandBy gives false.
			return (base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Fault || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SleepState) && (base.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.SystemError || base.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.StandBy);
		}

		protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
		{
			StmRealTimeState currentState = args.CurrentState;
			// Fault is accepted as an end state alongside SleepState, so a faulted real-time side
			// does not leave this state waiting.
			if (currentState == StmRealTimeState.Fault || currentState == StmRealTimeState.SleepState)
			{
				StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2701, "StmRealTimeState is {0}", new object[] { args.CurrentState });
				if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
				{
					base.StateManager.TerminateActiveState(StmTerminatingState.StateId);
				}
			}
			else
			{
				// Other states are still recorded, with false as the last argument, and cannot end
				// the state from this handler.
				this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
			}
		}

		protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
		{
		}

		protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
		{
			StmControlModuleState currentState = args.CurrentState;
			// SystemError and StandBy are the accepted replies; any other control-module state is
			// only recorded.
			switch (currentState)
			{
				case StmControlModuleState.SystemError:
				case StmControlModuleState.StandBy:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2721, "StmControlModuleState is {0}", new object[] { args.CurrentState });
					if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
					{
						base.StateManager.TerminateActiveState(StmTerminatingState.StateId);
					}
					break;
				default:
					this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
					break;
			}
		}

		protected override void OnStateTimer(object args)
		{
			// The timer ends the state only when VerifySystem returns true; otherwise the state
			// keeps waiting for signals.
			if (this.VerifySystem())
			{
				StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2731, "OnStateTimer is executing");
				base.StateManager.TerminateActiveState(StmTerminatingState.StateId);
			}
		}

		public override void OnTerminate(StmDriverState fromState)
		{
		}
	}
}
