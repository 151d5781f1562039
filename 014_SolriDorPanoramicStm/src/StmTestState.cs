/*
 * Runs a test cycle. On entry it clears its flags and counter, sends the test id and acquisition
 * parameters to the real-time side, switches HV on continuously, puts the sensor in test mode and
 * starts the test run. Real-time and control-module signals are recorded through
 * UpdateVerifySystem. Depending on the reported state, the handlers wait, send an Error command,
 * or ask the state manager to replace this state with the safe state or the test setup state. Two
 * flags carry results from the handlers to later signals and to FinalizeState.
 */
using System.Diagnostics;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
	public sealed class StmTestState : StmBaseState
	{
		/// <summary>
		/// Counts reports from the unexpected real-time group since the last reset. SystemError,
		/// XRayOvertemp, Overtemp and Test reset it, and so does each entry; Fault does not.
		/// </summary>
		private int realTimeIncorrectStatesCounter;
		/// <summary>
		/// Read once in the constructor. The abort happens only when the counter exceeds it, so
		/// with a value of 2 the first two unexpected reports are only logged and the third starts
		/// the abort path.
		/// </summary>
		private int realTimeMaxIncorrectStates;
		/// <summary>
		/// Error details sent with Error commands. It is reset only in the constructor, so a field
		/// set on one error path, such as DeviceErrorCode, stays set for later reports.
		/// </summary>
		private StmDeviceParameters CurrentDeviceParameters;
		/// <summary>
		/// Set when the real-time side reports Overtemp, which ends the test run here. A
		/// TestComplete user action can end the state only after this is set.
		/// </summary>
		private bool RealTimeTestCompletedSignaled;
		/// <summary>
		/// Set only on the paths that hand over to the safe state. FinalizeState reads it to mark
		/// the sensor status Unknown and send the control module to service mode.
		/// </summary>
		private bool TMJInterruptRequired;

		public static StmDriverState StateId
		{
			get
			{
				return StmDriverState.Test;
			}
		}

		public StmTestState(StmStateManager stateManager)
			: base(stateManager)
		{
			this.CurrentDeviceParameters.Reset();
			this.realTimeMaxIncorrectStates = PanoramicConfiguration.StmTestStateProperties.RealTimeMaxIncorrectStates;
		}

		public override void InitializeState()
		{
			// Cleared before base setup so values from an earlier pass through this state do not
			// carry over into a new test.
			this.RealTimeTestCompletedSignaled = false;
			this.TMJInterruptRequired = false;
			this.realTimeIncorrectStatesCounter = 0;
			base.InitializeState();
			base.OnSignalToRealTime(StmTestState.StateId, base.StateManager.LastSystemState.AcquisitionParameters);
			base.OnSignalToControlModule(StmCommandToControlModule.HVOnContinuous);
			base.OnSignalToSensor(StmCommandToSensor.Test, base.StateManager.LastSystemState.AcquisitionParameters);
			base.OnSignalToControlModule(StmCommandToControlModule.TestRun);
		}

		public override void FinalizeState()
		{
			base.FinalizeState();
			// The closing commands run on every FinalizeState call, whichever path led there. The
			// service-mode step is added only after a safe-state handover.
			base.OnSignalToControlModule(StmCommandToControlModule.TestComplete);
			base.OnSignalToSensor(StmCommandToSensor.ReadyForExposure);
			if (this.TMJInterruptRequired)
			{
				base.StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
				base.OnSignalToControlModule(StmCommandToControlModule.ServiceMode);
			}
		}

		protected override bool VerifySystemCanChange()
		{
			// True when the last real-time state is any of the listed end or error states, or the
			// control module reports SystemError. Overtemp counts only together with TestOperate
			// and a TestComplete user action, so Overtemp with TestOperate but no TestComplete
			// gives false.
			return base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Fault || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Ready || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SleepState || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Exposed || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.EOD || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.E0E || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RODSinProgress || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RODSCompleted || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.ROMComplete || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RODSNotNecessary || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.RODSFailure || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.EXPOSURECheckInProgress || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.EXPOSURECheckCompleted || base.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.SystemError || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.SystemError || base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.XRayOvertemp || (base.StateManager.LastSystemState.RealTimeState == StmRealTimeState.Overtemp && base.StateManager.LastSystemState.ControlModuleState == StmControlModuleState.TestOperate && base.StateManager.LastSystemState.UserAction == StmUserAction.TestComplete);
		}

		protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
		{
			StmRealTimeState currentState = args.CurrentState;
			// Real-time states without a case here are neither logged nor recorded.
			switch (currentState)
			{
				case StmRealTimeState.Fault:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2551, "StmRealTimeState is {0}", new object[] { args.CurrentState });
					// Fault sends no Error command; it hands over to the safe state and flags the
					// service-mode step for FinalizeState.
					if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
					{
						this.TMJInterruptRequired = true;
						base.StateManager.ReplaceActiveState(StmSafeState.StateId, StmTestState.StateId, StmSignal.RealTime);
					}
					break;
				case StmRealTimeState.Ready:
				case StmRealTimeState.SleepState:
				case StmRealTimeState.Exposed:
				case StmRealTimeState.EOD:
				case StmRealTimeState.E0E:
				case StmRealTimeState.RODSinProgress:
				case StmRealTimeState.RODSNotNecessary:
				case StmRealTimeState.RODSFailure:
				case StmRealTimeState.RODSCompleted:
				case StmRealTimeState.EXPOSURECheckInProgress:
				case StmRealTimeState.EXPOSURECheckCompleted:
				case StmRealTimeState.ROMComplete:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2552, "StmRealTimeState is {0}", new object[] { args.CurrentState });
					// Pre-increment counts this report before comparing. If UpdateVerifySystem
					// returns false, nothing else happens and the counter keeps rising on later
					// reports.
					if (++this.realTimeIncorrectStatesCounter > this.realTimeMaxIncorrectStates)
					{
						if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
						{
							this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTimeIncorrectStateAbort;
							base.OnSignalToControlModule(StmCommandToControlModule.Error, this.CurrentDeviceParameters);
							this.TMJInterruptRequired = true;
							base.StateManager.ReplaceActiveState(StmSafeState.StateId, StmTestState.StateId, StmSignal.RealTime);
						}
					}
					break;
				case StmRealTimeState.SystemError:
					{
						StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2553, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}", new object[]
						{
							args.CurrentState,
							args.CurrentParameters.SystemErrorCode,
							args.CurrentParameters.SubSystemErrorCode
						});
						// A system error is not counted as an unexpected state, so the counter
						// restarts. The device error code is copied in before the Error command
						// and the return to test setup.
						this.realTimeIncorrectStatesCounter = 0;
						if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
						{
							this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTimeSystemError;
							this.CurrentDeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
							base.OnSignalToControlModule(StmCommandToControlModule.Error, this.CurrentDeviceParameters);
							base.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StmTestState.StateId, StmSignal.RealTime);
						}
						break;
					}
				case StmRealTimeState.XRayOvertemp:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2554, "StmRealTimeState is {0}", new object[] { args.CurrentState });
					this.realTimeIncorrectStatesCounter = 0;
					if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
					{
						this.CurrentDeviceParameters.RealTimeMessageCode = MessageCode.RealTimeTubeOverTemperature;
						base.OnSignalToControlModule(StmCommandToControlModule.Error, this.CurrentDeviceParameters);
						base.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StmTestState.StateId, StmSignal.RealTime);
					}
					break;
				case StmRealTimeState.Overtemp:
					this.realTimeIncorrectStatesCounter = 0;
					// Recorded with false as the last argument and acted on only once. The flag
					// stops repeated Overtemp reports from resending TestRunComplete and
					// OverTempError.
					if (this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false) && !this.RealTimeTestCompletedSignaled)
					{
						StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2555, "StmRealTimeState is {0}", new object[] { args.CurrentState });
						this.RealTimeTestCompletedSignaled = true;
						base.OnSignalToControlModule(StmCommandToControlModule.TestRunComplete);
						base.OnSignalToControlModule(StmCommandToControlModule.OverTempError);
					}
					break;
				case StmRealTimeState.Test:
					// Test is the expected running state; it clears the counter and is recorded
					// without ending anything.
					this.realTimeIncorrectStatesCounter = 0;
					this.UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, false);
					break;
			}
		}

		protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
		{
		}

		protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
		{
			StmControlModuleState currentState = args.CurrentState;
			// Control-module states without a case here are ignored.
			switch (currentState)
			{
				case StmControlModuleState.SystemError:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning, 2570, "StmControlModuleState is {0}", new object[] { args.CurrentState });
					if (this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, true))
					{
						this.TMJInterruptRequired = true;
						base.StateManager.ReplaceActiveState(StmSafeState.StateId, StmTestState.StateId, StmSignal.ControlModule);
					}
					break;
				case StmControlModuleState.StandBy:
					StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error, 2571, "StmControlModuleState is {0}", new object[] { args.CurrentState });
					// StandBy is only logged as an error; it records nothing and does not end the
					// test.
					break;
				case StmControlModuleState.TestOperate:
					{
						StmUserAction currentAction = args.CurrentAction;
						if (currentAction != StmUserAction.TestComplete)
						{
							this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, 0, false);
						}
						else
						{
							StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2573, "CurrentAction is {0}", new object[] { args.CurrentAction });
							// Before Overtemp has set the flag, the short-circuit skips the call,
							// so TestComplete is logged but neither recorded nor acted on, and a
							// later TestComplete is needed to return to test setup.
							if (this.RealTimeTestCompletedSignaled && this.UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
							{
								base.StateManager.ReplaceActiveState(StmTestSetupState.StateId, StmTestState.StateId, StmSignal.ControlModule);
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// This state never arms its timer, so there is nothing to do when it fires.
		/// </summary>
		protected override void OnStateTimer(object args)
		{
		}
	}
}
