/*
 * Runs a repeating life test of the panoramic unit as one state of StmStateManager. It reacts to
 * real-time, sensor and control-module notifications, and through PanoramicAutomation it presses
 * the laser, wand, column and exposure controls in a fixed cycle. CurrentSignal holds the step the
 * cycle is on. Most steps advance on RtcTestSetupCompleted notifications, which are counted in
 * rtcSignalCount against intervals the constructor derives from configured timeouts. The state
 * timer ends each column motion by setting columnTimerElapsed, and a one-shot timer starts the
 * exposure after RtcReadyToTest. Fatal, self-test, exception and no-user-action conditions replace
 * this state with StmSafeState.
 */
using System;
using System.Diagnostics;
using SolriDor.ProductPAN;
using SolriDor.Production;
using SystemState = SolriDor.ProductPAN.StmSystemState;

namespace SolriDor.Panoramic.Stm
{
	/// <summary>
	/// MaxCycleCount and CurrentProcedure are virtual, so a derived state can cap the number of
	/// cycles or report a different procedure while reusing this whole cycle.
	/// </summary>
	public class StmDevelopmentLifeTestState : StmBaseState, IDisposable
	{
		#region Private Enums

		/// <summary>
		/// Focused Life Test Signal Flags
		/// </summary>
		[FlagsAttribute]
		private enum SignalFlag
		{
			None = 0,
			GotoTestSetup = 1,
			SwitchLasers = 2,
			MoveWands = 4,
			MoveColumn = 8,
			/// <summary>
			/// MovingColumn (24) and MotionTimeout (40) both contain the MoveColumn bit (8). This
			/// lets a single mask test in the RtcTestSetupCompleted handler treat all three as
			/// "column step in progress".
			/// </summary>
			MovingColumn = 8 + 16,
			MotionTimeout = 8 + 32,
			EntryExitPosition = 64,
			MoveToPosition = 128,
			MovingToPosition = 256,
			TestReady = 512,
			TestCycle = 1024,
		}

		#endregion

		#region Private Members

		private StmDeviceParameters DeviceParameters;

		private StmDeviceMaintenanceParameters DeviceMaintenanceParameters;

		private StmSensorState CurrentSensorState;

		private StmControlModuleState CurrentControlModuleState;

		/// <summary>
		/// Number of exposures started since InitializeState. It is incremented on
		/// RtcExposureStarted and compared with MaxCycleCount.
		/// </summary>
		private int currentCycleCount;

		private bool sensorTestRequired;

		private bool rtcErrorIgnored;

		/// <summary>
		/// Counts RtcTestSetupCompleted notifications within the current step. It is reset to 0
		/// whenever a step hands over to the next.
		/// </summary>
		private int rtcSignalCount;

		private SignalFlag CurrentSignal;

		/// <summary>
		/// Set by OnStateTimer and cleared before each column motion and after a real-time error.
		/// It is the only thing that ends a column step.
		/// </summary>
		private bool columnTimerElapsed;

		/// <summary>
		/// Starts at 0 and is bit-complemented after every column motion, so consecutive cycles
		/// alternate between two values.
		/// </summary>
		private ColumnMotion columnDirection;

		private MotionLimitType columnLimit;

		/// <summary>
		/// Created with no due time. It fires only after the RtcReadyToTest handler calls Change
		/// with a delay and a period of -1, so each arming gives a single callback.
		/// </summary>
		private System.Threading.Timer ExposureStartTimer;

		private int columnMotionTimeout;

		private int wandsMotionTimeout;

		private int laserSwitchTimeout;
		
		private int exposureTimeout;
		
		private int operationDelayInterval;

		/// <summary>
		/// Kept in milliseconds for StartStateTimeout, unlike the three intervals below, which are
		/// counts of RtcTestSetupCompleted notifications.
		/// </summary>
		private int columnMotionInterval;

		private int wandsMotionInterval;

		private int laserSwitchInterval;

		private int setupInterval;

		private int signalOutInterval;
		
		protected TraceSource LifeTestTraceSource = new TraceSource("Panoramic.LifeTest");
		
		private PanoramicAutomation Automation = new PanoramicAutomation();

		#endregion

		#region Class Lifecycle

		public StmDevelopmentLifeTestState(StmStateManager stateManager)
			: base(stateManager)
		{
			ExposureStartTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnExposureStartTimer));

			columnMotionTimeout = PanoramicConfiguration.StmDevelopmentTestStateProperties.ColumnMotionTimeout;
			// Each configured timing value that is zero or negative is logged with its own event
			// id and replaced by a built-in default.
			if(columnMotionTimeout <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2795, "columnMotionTimeout is {0}", columnMotionTimeout);
				columnMotionTimeout = 30000; // 30 seconds
			}

			wandsMotionTimeout = PanoramicConfiguration.StmDevelopmentTestStateProperties.WandsMotionTimeout;
			if(wandsMotionTimeout <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2796, "wandsMotionTimeout is {0}", wandsMotionTimeout);
				wandsMotionTimeout = 500; // Half second
			}

			laserSwitchTimeout = PanoramicConfiguration.StmDevelopmentTestStateProperties.LaserSwitchTimeout;
			if(laserSwitchTimeout <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2797, "laserSwitchTimeout is {0}", laserSwitchTimeout);
				laserSwitchTimeout = 500; // Half second
			}

			exposureTimeout = PanoramicConfiguration.StmDevelopmentTestStateProperties.ExposureTimeout;
			if(exposureTimeout <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2798, "exposureTimeout is {0}", exposureTimeout);
				exposureTimeout = 10000; // 10 seconds
			}

			operationDelayInterval = PanoramicConfiguration.StmDevelopmentTestStateProperties.OperationDelayInterval;
			if(operationDelayInterval <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2799, "operationDelayInterval is {0}", operationDelayInterval);
				operationDelayInterval = 1000; // 1 second
			}

			// This is read and fixed before the divisions below, so the divisor is always
			// positive.
			signalOutInterval = PanoramicConfiguration.CommRealTimeProperties.SignalOutInterval;
			if(signalOutInterval <= 0)
			{
				LifeTestTraceSource.TraceEvent(TraceEventType.Error, 2794, "signalOutInterval is {0}", signalOutInterval);
				signalOutInterval = 100;
			}

			// With the defaults (operation delay 1000, laser and wand 500, signal-out 100):
			// setupInterval = 1000/100 = 10, laserSwitchInterval = wandsMotionInterval =
			// (500+1000)/100 = 15, and columnMotionInterval = 30000+1000 = 31000. Integer division
			// truncates, so a delay of 150 with a divisor of 100 gives 1.
			setupInterval = operationDelayInterval / signalOutInterval;
			laserSwitchInterval = (laserSwitchTimeout + operationDelayInterval) / signalOutInterval;
			wandsMotionInterval = (wandsMotionTimeout + operationDelayInterval) / signalOutInterval;
			// Not divided by signalOutInterval, because it is passed to StartStateTimeout rather
			// than compared with rtcSignalCount.
			columnMotionInterval = (columnMotionTimeout + operationDelayInterval);

			sensorTestRequired = PanoramicConfiguration.StmDevelopmentTestStateProperties.SensorTestRequired;
			rtcErrorIgnored = PanoramicConfiguration.StmDevelopmentTestStateProperties.RtcErrorIgnored;
		}

		#endregion

		#region Base State Members

		public static new StmDriverState StateId
		{
			get { return StmDriverState.DevelopmentLifeTest; }
		}

		public virtual int MaxCycleCount
		{
			get { return int.MaxValue; }
		}

		public virtual MaintenanceProcedure CurrentProcedure
		{
			get { return MaintenanceProcedure.LifeTest; }
		}

		void OnExposureStartTimer(object state)
		{
			// Runs on a thread-pool thread when ExposureStartTimer fires. It therefore runs
			// separately from the signal handlers that armed it.
			Automation.MakeExposure(exposureTimeout);
		}

		public override void InitializeState()
		{
			// Clears the cycle state so that a re-entered life test starts at cycle 0, with no
			// step selected and the column direction at 0.
			DeviceParameters.Reset();
			DeviceMaintenanceParameters.Reset();

			currentCycleCount = 0;
			rtcSignalCount = 0;
			CurrentSignal = SignalFlag.None;
			columnTimerElapsed = false;
			columnDirection = (ColumnMotion)0;
			columnLimit = (MotionLimitType)0;

			CurrentSensorState = (StmSensorState)0;
			CurrentControlModuleState = (StmControlModuleState)0;

			// The base initialisation runs after the local fields are reset and before any command
			// is sent.
			base.InitializeState();

			Automation.StopAll();

			LifeTestTraceSource.TraceEvent(TraceEventType.Start, 3900, "========= LIFE TEST =========");
			LifeTestTraceSource.TraceInformation("Sensor Testing is {0}", sensorTestRequired ? "On" : "Off");
			LifeTestTraceSource.TraceInformation("Ignore RTC Errors is {0}", rtcErrorIgnored ? "On" : "Off");
			// With this class's MaxCycleCount the reported limit is int.MaxValue.
			LifeTestTraceSource.TraceInformation("Maximum number of cycles allowed is {0}", MaxCycleCount);
			LifeTestTraceSource.TraceInformation("Delay between operations is {0} ms", operationDelayInterval);
			LifeTestTraceSource.TraceInformation("Lasers Button is pressed for {0} ms", laserSwitchTimeout);
			LifeTestTraceSource.TraceInformation("Wands Button is pressed for {0} ms", wandsMotionTimeout);
			LifeTestTraceSource.TraceInformation("Any Column Button is pressed for {0} ms", columnMotionTimeout);
			LifeTestTraceSource.TraceInformation("Exposure Key is pressed for {0} ms", exposureTimeout);

			// Set the acquisition state
			OnSignalToRealTime(StmDriverState.RtcLifeTestSetup, StateManager.LastSystemState.AcquisitionParameters);

			// Notify UI
			DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.MaintenanceStarted;

			// The procedure is copied in before the first SetMaintenanceModeOn, so the control
			// module receives it together with MaintenanceStarted.
			DeviceMaintenanceParameters.CurrentProcedure = CurrentProcedure;
			OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, DeviceParameters, DeviceMaintenanceParameters);
		}

		public override void FinalizeState()
		{
			base.FinalizeState();
			Automation.StopAll();
			StateManager.UpdateSensorStatus(StmSensorStatus.Unknown);
			LifeTestTraceSource.TraceEvent(TraceEventType.Stop, 3900, "========= END LIFE TEST =========");
		}

		protected override bool VerifySystemCanChange()
		{
			// Returns true for the three real-time states the Fatal case handles, plus
			// Rtc01SelfTestCompleted. It also returns true for a completed control-module self
			// test, or a user-interface state with no user action.
			if (StateManager.LastSystemState.RealTimeState == StmRealTimeState.Rtc01SelfTestCompleted
			|| StateManager.LastSystemState.RealTimeState == StmRealTimeState.Fatal
			|| StateManager.LastSystemState.RealTimeState == StmRealTimeState.Rtc24SelfTestStarted
			|| StateManager.LastSystemState.RealTimeState == StmRealTimeState.Rtc22SelfTestCompleted)
			{
				return true;
			}
			if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.SelfTestCompleted)
			{
				return true;
			}
			if (StateManager.LastSystemState.ControlModuleState == StmControlModuleState.UserInterface
			&& StateManager.LastSystemState.UserAction == StmUserAction.NotUserAction)
			{
				return true;
			}
			return false;
		}

		protected override void OnSignalFromRealTime(StmFromRealTimeEventArgs args)
		{
			switch (args.CurrentState)
			{
				case StmRealTimeState.Fatal:
				case StmRealTimeState.Rtc22SelfTestCompleted:
				case StmRealTimeState.Rtc24SelfTestStarted:
					LifeTestTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvent.MethodInformation, "StmRealTimeState is {0}", args.CurrentState);
					// These states always leave the life test when UpdateVerifySystem allows it: a
					// fatal error code is shown, then StmSafeState replaces this state. This is
					// the only call that passes true as the last argument for real-time signals.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0, true))
					{
						DeviceParameters.RealTimeMessageCode = MessageCode.FatalError;
						OnSignalToControlModule(StmCommandToControlModule.DisplayRealTimeState, DeviceParameters);
						StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
					}
					break;
				case StmRealTimeState.RtcReady:
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0))
					{
						// Only the first RtcReady while outside GotoTestSetup is logged. A new
						// focused setup is requested on every accepted RtcReady.
						if (CurrentSignal != SignalFlag.GotoTestSetup)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
							CurrentSignal = SignalFlag.GotoTestSetup;
						}

						// Set the acquisition state
						OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);
					}
					break;
				case StmRealTimeState.RtcErrorOccured:
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0))
					{
						if (CurrentSignal != SignalFlag.GotoTestSetup)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvent.MethodError, "StmRealTimeState is {0}. SystemErrorCode is {1}, SubSystemErrorCode is {2}",
								args.CurrentState, args.CurrentParameters.SystemErrorCode, args.CurrentParameters.SubSystemErrorCode);
							CurrentSignal = SignalFlag.GotoTestSetup;
						}

						// A real-time error abandons whatever step was running. The state timeout
						// is restarted with OperationNoTimeout, columnTimerElapsed is cleared, and
						// all automation is stopped before the UI is told.
						StartStateTimeout(StmStateManager.OperationNoTimeout);
						columnTimerElapsed = false;

						Automation.StopAll();

						// Notify UI
						DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.ErrorOccured;
						// The device error code is forwarded with ErrorOccured. Without
						// rtcErrorIgnored no new focused setup is requested here, so the cycle
						// waits in GotoTestSetup for another real-time signal.
						DeviceParameters.DeviceErrorCode = args.CurrentParameters.DeviceErrorCode;
						OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, DeviceParameters);

						// Redo the focused test set
						if (rtcErrorIgnored)
							OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);
					}
					break;
				case StmRealTimeState.RtcWarningOccured:
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0))
					{
						// Unlike the error case, a warning notifies the UI and re-requests the
						// focused setup only when the cycle was not already in GotoTestSetup, so
						// repeated warnings are handled once.
						if (CurrentSignal != SignalFlag.GotoTestSetup)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvent.MethodInformation, "StmRealTimeState is {0}",
								args.CurrentState);
							CurrentSignal = SignalFlag.GotoTestSetup;

							// Notify UI
							DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.WarningOccured;
							OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, DeviceParameters);

							// Redo the focused test set
							OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);
						}
					}
					break;
				case StmRealTimeState.RtcMovingColumn:
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0))
					{
						// Track the motion limits
						if (columnLimit != args.ColumnLimitStatus)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Information, (int)StmEvent.MethodInformation, "Column Motion Limit is {0}", args.ColumnLimitStatus);
							columnLimit = args.ColumnLimitStatus;
						}

						// While the column timer is still running, the step becomes MovingColumn
						// and one RtcMovingColumn request is sent back. Once the timer has
						// elapsed, the step becomes MotionTimeout instead. Both keep the
						// MoveColumn bit, so the next RtcTestSetupCompleted can end the motion.
						if (columnTimerElapsed)
						{
							if (CurrentSignal != SignalFlag.MotionTimeout)
							{
								LifeTestTraceSource.TraceInformation("# Column Motion Timeout detected #");
								CurrentSignal = SignalFlag.MotionTimeout;
							}
						}
						else
						{
							if (CurrentSignal != SignalFlag.MovingColumn)
							{
								LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
								CurrentSignal = SignalFlag.MovingColumn;

								// Force a response to stop the column motion
								OnSignalToRealTime(StmDriverState.RtcMovingColumn, StateManager.LastSystemState.AcquisitionParameters);
							}
						}
					}
					break;
				case StmRealTimeState.RtcTestSetupCompleted:
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0))
					{
						// TestCycle here means the exposure has finished. The step returns to
						// GotoTestSetup and a new focused setup is requested, which starts the
						// next cycle.
						if (CurrentSignal == SignalFlag.TestCycle)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Start, (int)StmEvent.MethodEnter, "\t\t\t\tFinished Exposure #{0}", currentCycleCount);

							// Go back to the test setup
							CurrentSignal = SignalFlag.GotoTestSetup;
							OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);
						}
						else
						{
							// Check the maximum cycles
							if (CurrentSignal == SignalFlag.GotoTestSetup && currentCycleCount >= MaxCycleCount)
							{
								// See if we can stop the test?
								if (VerifySystem())
								{
									// Stops only between cycles, with the step at GotoTestSetup
									// and currentCycleCount at or above MaxCycleCount. If
									// VerifySystem refuses, the state stays as it is and the check
									// repeats on the next notification.
									LifeTestTraceSource.TraceInformation("# Limited test of {0} cycles completed #", MaxCycleCount);
									StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
								}
							}
							else
							{
								if (CurrentSignal == SignalFlag.GotoTestSetup)
								{
									// The pre-increment means the lasers switch on the
									// (setupInterval+1)th notification: 11 with the defaults. When
									// sensor testing is on, the sensor is also told to stop at
									// this point.
									if (++rtcSignalCount > setupInterval)
									{
										LifeTestTraceSource.TraceEvent(TraceEventType.Start, (int)StmEvent.MethodEnter, "Switching Lasers");

										CurrentSignal = SignalFlag.SwitchLasers;
										Automation.SwitchLasers(laserSwitchTimeout);

										rtcSignalCount = 0;
										if (sensorTestRequired)
										{
											LifeTestTraceSource.TraceInformation("Sending '{0}' command to the sensor", StmCommandToSensor.Stop);
											OnSignalToSensor(StmCommandToSensor.Stop);
										}
									}
								}

								// The step checks are sequential ifs, not else-ifs, so a step
								// entered above is checked again in the same call. After the laser
								// switch, the counter is reset to 0 and immediately becomes 1
								// here, which leaves laserSwitchInterval more notifications before
								// the wands move.
								if (CurrentSignal == SignalFlag.SwitchLasers)
								{
									if (++rtcSignalCount > laserSwitchInterval)
									{
										LifeTestTraceSource.TraceEvent(TraceEventType.Start, (int)StmEvent.MethodEnter, "Making Wands Motion");
										CurrentSignal = SignalFlag.MoveWands;
										Automation.MakeWandsMotion(wandsMotionTimeout);

										rtcSignalCount = 0;
									}
								}

								if (CurrentSignal == SignalFlag.MoveWands)
								{
									// The column is moved in columnDirection with the configured
									// press time. StartStateTimeout(columnMotionInterval) arms the
									// timer whose OnStateTimer callback later ends this step.
									if (++rtcSignalCount > wandsMotionInterval)
									{
										LifeTestTraceSource.TraceEvent(TraceEventType.Verbose, (int)StmEvent.MethodInformation, "Making Column Motion {0}", columnDirection);
										CurrentSignal = SignalFlag.MoveColumn;
										columnTimerElapsed = false;
										columnLimit = 0;
										Automation.MakeColumnMotion(columnDirection, columnMotionTimeout);

										StartStateTimeout(columnMotionInterval);

										rtcSignalCount = 0;
									}
								}

								// The mask test matches MoveColumn (8), MovingColumn (24 & 8 = 8)
								// and MotionTimeout (40 & 8 = 8). The step ends only once
								// columnTimerElapsed is set.
								if ((CurrentSignal & SignalFlag.MoveColumn) == SignalFlag.MoveColumn && columnTimerElapsed)
								{
									LifeTestTraceSource.TraceEvent(TraceEventType.Verbose, (int)StmEvent.MethodInformation, "Ended Column Motion {0}", columnDirection);
									CurrentSignal = SignalFlag.EntryExitPosition;
									// ~ flips every bit of the underlying int: 0 becomes -1, and
									// -1 becomes 0 on the next cycle.
									columnDirection = (ColumnMotion)(~(int)columnDirection);
								}

								// EntryExitPosition set just above is turned into MoveToPosition
								// within the same notification. The cycle then waits for the
								// column position reports handled below.
								if (CurrentSignal == SignalFlag.EntryExitPosition)
								{
									LifeTestTraceSource.TraceEvent(TraceEventType.Start, (int)StmEvent.MethodEnter, "Moving to Position");

									CurrentSignal = SignalFlag.MoveToPosition;
								}
							}
						}
					}
					break;
				case StmRealTimeState.RtcColumnUp:
				case StmRealTimeState.RtcColumnDown:
				case StmRealTimeState.RtcColumnZeroed:
					// Column position reports move the step to MovingToPosition, once per change,
					// when UpdateVerifySystem accepts them.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0) && CurrentSignal != SignalFlag.MovingToPosition)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
						CurrentSignal = SignalFlag.MovingToPosition;
					}
					break;
				case StmRealTimeState.RtcEntryPosition:
				case StmRealTimeState.RtcExitPosition:
					// Reaching the entry or exit position requests a new focused setup. That setup
					// leads to RtcReadyToTest.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0) && CurrentSignal != SignalFlag.EntryExitPosition)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
						CurrentSignal = SignalFlag.EntryExitPosition;

						// Go to single acquisition
						OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);
					}
					break;
				case StmRealTimeState.RtcSensorZeroed:
					// A zeroed sensor also counts as MovingToPosition. When sensor testing is on,
					// the sensor gets a Reset command here, following the Stop sent when the
					// lasers switched.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0) && CurrentSignal != SignalFlag.MovingToPosition)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
						CurrentSignal = SignalFlag.MovingToPosition;

						// Reset the sensor
						if (sensorTestRequired)
						{
							LifeTestTraceSource.TraceInformation("# Sending '{0}' command to the sensor #", StmCommandToSensor.Reset);
							OnSignalToSensor(StmCommandToSensor.Reset);
						}
					}
					break;
				case StmRealTimeState.RtcReadyToTest:
					// Entering TestReady starts the acquisition, reports AcquisitionReady, and
					// arms ExposureStartTimer. The exposure key is then pressed
					// operationDelayInterval milliseconds later, on the timer thread.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0) && CurrentSignal != SignalFlag.TestReady)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Warning, (int)StmEvent.MethodWarning, "StmRealTimeState is {0}", args.CurrentState);
						CurrentSignal = SignalFlag.TestReady;

						// Starting single acquisition
						OnSignalToRealTime(StmDriverState.RtcDevelopmentLifeTest, StateManager.LastSystemState.AcquisitionParameters);

						// Notify UI
						DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcquisitionReady;
						OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, 
							DeviceParameters, DeviceMaintenanceParameters);

						// Kick off the exposure
						ExposureStartTimer.Change(operationDelayInterval, -1);
					}
					break;
				case StmRealTimeState.RtcExposureStarted:
					// The cycle is counted when the exposure actually starts, not when it is
					// requested. The focused setup requested here is what later returns
					// RtcTestSetupCompleted and closes the cycle through the TestCycle branch.
					if (UpdateVerifySystem(StmSignal.RealTime, (int)args.CurrentState, 0) && CurrentSignal != SignalFlag.TestCycle)
					{
						CurrentSignal = SignalFlag.TestCycle;

						// Stopping single acquisition
						OnSignalToRealTime(StmDriverState.RtcFocusedTestSetup, StateManager.LastSystemState.AcquisitionParameters);

						// Notify UI
						currentCycleCount += 1;
						DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.AcquisitionCycle;
						DeviceMaintenanceParameters.CurrentCycleCount = currentCycleCount;
						OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn,
							DeviceParameters, DeviceMaintenanceParameters);

						LifeTestTraceSource.TraceEvent(TraceEventType.Verbose, (int)StmEvent.MethodInformation, "\t\t\t\tMaking Exposure #{0}", currentCycleCount);
					}
					break;
				// The exception-handler value comes from the system-state enum and is cast into
				// the real-time state type. It always logs as critical, but goes to StmSafeState
				// only if VerifySystem agrees.
				case (StmRealTimeState)SystemState.ExceptionHandler:
					LifeTestTraceSource.TraceEvent(TraceEventType.Critical, (int)StmEvent.MethodException, "StmRealTimeState is {0}", args.CurrentState);
					if (VerifySystem())
					{
						StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.RealTime);
					}
					break;
				default:
					// Any other real-time state is logged as an error and otherwise ignored, so
					// the current step does not change.
					LifeTestTraceSource.TraceEvent(TraceEventType.Error, (int)StmEvent.MethodError, "StmRealTimeState is {0}", args.CurrentState);
					break;
			}
		}

		protected override void OnSignalFromSensor(StmFromSensorEventArgs args)
		{
			// With sensorTestRequired off, every sensor notification is dropped. With it on, each
			// handled state is logged only when it differs from the last recorded one.
			if (sensorTestRequired)
			{
				switch (args.CurrentState)
				{
					case StmSensorState.Stalled:
					case StmSensorState.Stopping:
					case StmSensorState.Reset:
					case StmSensorState.Busy:
					case StmSensorState.Pluged:
					case StmSensorState.LemoDetached:
						if (CurrentSensorState != args.CurrentState)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Error, 3920, "< StmSensorState is {0} >", args.CurrentState);
							CurrentSensorState = args.CurrentState;
						}
						break;
					case StmSensorState.Error:
						// Only Timeout and Stall errors are handled. Any other error code leaves
						// CurrentSensorState unchanged and sends nothing. Both record the state as
						// Error, so a Stall that follows a Timeout is not reported to the UI until
						// a different sensor state has been seen in between.
						switch (args.CurrentError)
						{
							case StmSensorError.Timeout:
								if (CurrentSensorState != args.CurrentState)
								{
									LifeTestTraceSource.TraceEvent(TraceEventType.Information, 3921,
										"< StmSensorState is {0}. CurrentError is {1} >", args.CurrentState, args.CurrentError);
									CurrentSensorState = args.CurrentState;

									// Remove "Timeout" when testing with sensor simulator because it sends messages sparatically in slow speed.
									DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorError;
									OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, DeviceParameters);
								}
								break;
							case StmSensorError.Stall:
								if (CurrentSensorState != args.CurrentState)
								{
									LifeTestTraceSource.TraceEvent(TraceEventType.Information, 3922,
										"< StmSensorState is {0}. CurrentError is {1} >", args.CurrentState, args.CurrentError);
									CurrentSensorState = args.CurrentState;

									DeviceParameters.MaintenanceMessageCode = MaintenanceMessageCode.SensorOperationError;
									OnSignalToControlModule(StmCommandToControlModule.SetMaintenanceModeOn, DeviceParameters);
								}
								break;
						}
						break;
					case StmSensorState.NotInPanel:
					case StmSensorState.FocusOutOfRange:
					case StmSensorState.CollimatedAway:
						if (CurrentSensorState != args.CurrentState)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Information, 3923, "< StmSensorState is {0} >", args.CurrentState);
							CurrentSensorState = args.CurrentState;
						}
						break;
					default:
						if (CurrentSensorState != args.CurrentState)
						{
							LifeTestTraceSource.TraceEvent(TraceEventType.Error, 3924, "< StmSensorState is {0} >", args.CurrentState);
							CurrentSensorState = args.CurrentState;
						}
						break;
				}
			}
		}

		protected override void OnSignalFromControlModule(StmFromControlModuleEventArgs args)
		{
			switch (args.CurrentState)
			{
				case StmControlModuleState.SelfTestCompleted:
					// Verify the button status on completion
					LifeTestTraceSource.TraceEvent(TraceEventType.Warning, 3930, "# StmControlModuleState is {0} #", args.CurrentState);
					// A completed control-module self test leaves the life test whenever
					// VerifySystem allows it.
					if (VerifySystem())
					{
						StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
					}
					break;
				case StmControlModuleState.UserInterface:
					if (CurrentControlModuleState != args.CurrentState)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Information, 3931, "# StmControlModuleState is {0} #", args.CurrentState);
						CurrentControlModuleState = args.CurrentState;
					}
					// Only NotUserAction is acted on. It passes true to UpdateVerifySystem, and on
					// success this state is replaced with StmSafeState. Every other user action is
					// ignored.
					switch (args.CurrentAction)
					{
						case StmUserAction.NotUserAction:
							LifeTestTraceSource.TraceEvent(TraceEventType.Information, 3932, "# CurrentAction is {0} #", args.CurrentAction);
							if (UpdateVerifySystem(StmSignal.ControlModule, (int)args.CurrentState, (int)args.CurrentAction, true))
							{
								StateManager.ReplaceActiveState(StmSafeState.StateId, StateId, StmSignal.ControlModule);
							}
							break;
					}
					break;
				default:
					if (CurrentControlModuleState != args.CurrentState)
					{
						LifeTestTraceSource.TraceEvent(TraceEventType.Error, 3933, "# StmControlModuleState is {0} #", args.CurrentState);
						CurrentControlModuleState = args.CurrentState;
					}
					break;
			}
		}

		protected override void OnStateTimer(Object args)
		{
			// The timer only raises a flag. The RtcMovingColumn and RtcTestSetupCompleted handlers
			// read it and act on their next notification.
			columnTimerElapsed = true;
		}

		#endregion

		#region Disposable

		private bool disposed = false;

		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeat calls do nothing. The timer and automation are
			// released only when disposing is true.
			if(!disposed)
			{
				try
				{
					if(disposing)
					{
						ExposureStartTimer.Dispose();
						ExposureStartTimer = null;

						Automation.Dispose();
					}
					disposed = true;
				}
				finally
				{
					// The finally block ensures the base class is disposed even if releasing the
					// timer or the automation throws.
					base.Dispose(disposing);
				}
			}
		}

		#endregion
	}
}
