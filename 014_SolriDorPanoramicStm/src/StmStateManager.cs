/*
 * Runs a state machine that links three external channels (real time, sensor, control module) to a
 * fixed set of state objects through a pair of signal connectors per channel. Inbound connectors
 * dispatch to the handlers of the active state, and ReplaceActiveState swaps those handlers during
 * a transition; states send outbound signals through handlers wired once to the outbound
 * connectors. The code relies on this call order: construction, SetCommunication for each channel,
 * StartStateMachine to start the connector threads, RunStateMachine to enter the safe state, and
 * then either TerminateStateMachine or TerminateCritical. LastSystemState.DriverState records the
 * active state, and ReplaceActiveStateLock is reset while a transition is in progress.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using Melravia;
using SolriDor.Common;
using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;

namespace SolriDor.Panoramic.Stm
{
	public class StmStateManager : IStmStateManager, IDisposable
	{
		/// <summary>
		/// Static, so every manager instance logs to the same source; event ids from 1001 to 1049
		/// tell the messages apart.
		/// </summary>
		public static TraceSource StmTraceSource = new TraceSource("Panoramic.Stm");

		/// <summary>
		/// Timeout for a state that waits without limit.
		/// </summary>
		public const int OperationNoTimeout = Timeout.Infinite;

		/// <summary>
		/// Keyed by channel; each entry holds the inbound and outbound connector, their threads,
		/// and the async result used while swapping handlers.
		/// </summary>
		private Dictionary<StmSignal, StmSignalParameters> SignalParametersTable = new Dictionary<StmSignal, StmSignalParameters>();
		/// <summary>
		/// One instance per state, built once in the constructor and reused on every transition;
		/// Add throws on a duplicate key, so each state class needs a distinct StateId.
		/// </summary>
		private Dictionary<StmDriverState, StmBaseState> StateTable = new Dictionary<StmDriverState, StmBaseState>();
		/// <summary>
		/// Minimum worker-thread count that StartStateMachine makes sure the thread pool provides.
		/// </summary>
		private int requiredWorkerThreads;

		/// <summary>
		/// Inbound channel objects stay null until SetCommunication runs for their channel, which
		/// is why the termination methods null-check them.
		/// </summary>
		private IStmCommunicableToStm<StmFromRealTimeEventArgs> rtcCommIn;
		private IStmCommunicableToStm<StmFromSensorEventArgs> scCommIn;
		private IStmCommunicableToStm<StmFromControlModuleEventArgs> cmCommIn;
		/// <summary>
		/// Outbound channel objects are used without null checks in TerminateCritical, so all three
		/// channels must be set before it is called.
		/// </summary>
		private IStmCommunicableFromStm<StmToRealTimeEventArgs> rtcCommOut;
		private IStmCommunicableFromStm<StmToSensorEventArgs> scCommOut;
		private IStmCommunicableFromStm<StmToControlModuleEventArgs> cmCommOut;

		/// <summary>
		/// Each connector runs on its own thread started in StartStateMachine; inbound ones feed
		/// the active state, outbound ones feed the channel objects.
		/// </summary>
		private StmBaseSignalConnector<StmFromRealTimeEventArgs> rtcConnectorIn;
		private StmBaseSignalConnector<StmToRealTimeEventArgs> rtcConnectorOut;
		private StmBaseSignalConnector<StmFromSensorEventArgs> scConnectorIn;
		private StmBaseSignalConnector<StmToSensorEventArgs> scConnectorOut;
		private StmBaseSignalConnector<StmFromControlModuleEventArgs> cmConnectorIn;
		private StmBaseSignalConnector<StmToControlModuleEventArgs> cmConnectorOut;

		/// <summary>
		/// Set by TerminateActiveState; the retry loop in TerminateStateMachine ends only once this
		/// is signalled.
		/// </summary>
		private ManualResetEvent TerminationEndEvent = new ManualResetEvent(false);
		/// <summary>
		/// Supplied by the public TerminateStateMachine and set after the connector threads are
		/// joined; null when teardown comes from a failed start.
		/// </summary>
		private ManualResetEvent TerminationDoneEvent;
		/// <summary>
		/// Raised at the end of TerminateCritical; assigned only through the
		/// TerminationNotificationHandler setter.
		/// </summary>
		private event StmTerminatedType SendTerminationNotification;
		/// <summary>
		/// Milliseconds to wait between OnTerminate attempts during termination.
		/// </summary>
		private int terminateAttemptInterval;

		/// <summary>
		/// Reused argument objects for the final commands sent by TerminateCritical.
		/// </summary>
		private StmToRealTimeEventArgs rtcArgs                  = new StmToRealTimeEventArgs();
		private StmToSensorEventArgs scArgs                     = new StmToSensorEventArgs();
		private StmToControlModuleEventArgs cmArgs              = new StmToControlModuleEventArgs();
		private bool disposed;

		public StmStateManager()
		{
			IsTerminating = false;

			terminateAttemptInterval = (int)StmProperties.TerminateAttemptInterval;
			// WaitOne accepts -1 as infinite and rejects other negatives, so a configured -5 is
			// logged and becomes 0, making the termination loop retry without waiting.
			if (terminateAttemptInterval < 0)
			{
				StmTraceSource.TraceEvent(
					TraceEventType.Error,
					1001,
					"terminateAttemptInterval is {0}",
					terminateAttemptInterval);
				terminateAttemptInterval = 0;
			}

			requiredWorkerThreads = (int)StmProperties.RequiredWorkerThreads;
			CurrentSensor = StmSensorStatus.Unknown;
			CurrentRealTime = StmRealTimeStatus.Unknown;
			CurrentControlModule = StmControlModuleStatus.Unknown;
			// Starts signalled, meaning no transition is in progress.
			ReplaceActiveStateLock = new ManualResetEvent(true);
			LastSystemState = new StmPanoramicState();

			// All six connectors share the same queue limit and wait interval.
			rtcConnectorIn = new StmBaseSignalConnector<StmFromRealTimeEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			rtcConnectorOut = new StmBaseSignalConnector<StmToRealTimeEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			scConnectorIn = new StmBaseSignalConnector<StmFromSensorEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			scConnectorOut = new StmBaseSignalConnector<StmToSensorEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			cmConnectorIn = new StmBaseSignalConnector<StmFromControlModuleEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			cmConnectorOut = new StmBaseSignalConnector<StmToControlModuleEventArgs>(
				this,
				StmBaseConnectorProperties.SignalQueueLimit,
				StmBaseConnectorProperties.SignalInWaitInterval);
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1002,
				"Connectors initialized");

			// Pairs each channel with its inbound and outbound connector so start and teardown can
			// loop over the channels.
			SignalParametersTable.Add(
				StmSignal.RealTime,
				new StmSignalParameters(StmSignal.RealTime, rtcConnectorIn, rtcConnectorOut));
			SignalParametersTable.Add(
				StmSignal.Sensor,
				new StmSignalParameters(StmSignal.Sensor, scConnectorIn, scConnectorOut));
			SignalParametersTable.Add(
				StmSignal.ControlModule,
				new StmSignalParameters(StmSignal.ControlModule, cmConnectorIn, cmConnectorOut));

			// Safe, terminating and maintenance states, followed by the acquisition, test and
			// development groups.
			StateTable.Add(StmSafeState.StateId, new StmSafeState(this));
			StateTable.Add(StmTerminatingState.StateId, new StmTerminatingState(this));
			StateTable.Add(StmMaintenanceState.StateId, new StmMaintenanceState(this));

			StateTable.Add(StmAcquisitionColumnMotionState.StateId, new StmAcquisitionColumnMotionState(this));
			StateTable.Add(StmAcquisitionSetupState.StateId, new StmAcquisitionSetupState(this));
			StateTable.Add(StmAcquisitionUserOptionsState.StateId, new StmAcquisitionUserOptionsState(this));
			StateTable.Add(StmAcquisitionImageRetransmitState.StateId, new StmAcquisitionImageRetransmitState(this));
			StateTable.Add(StmAcquisitionMotionToEntryExitState.StateId, new StmAcquisitionMotionToEntryExitState(this));
			StateTable.Add(StmAcquisitionMotionToReadyState.StateId, new StmAcquisitionMotionToReadyState(this));
			StateTable.Add(StmAcquisitionCancelMotionToReadyState.StateId, new StmAcquisitionCancelMotionToReadyState(this));
			StateTable.Add(StmAcquisitionReadyState.StateId, new StmAcquisitionReadyState(this));
			StateTable.Add(StmAcquisitionState.StateId, new StmAcquisitionState(this));

			StateTable.Add(StmTestSetupState.StateId, new StmTestSetupState(this));
			StateTable.Add(StmTestMotionToEntryExitState.StateId, new StmTestMotionToEntryExitState(this));
			StateTable.Add(StmTestMotionToReadyState.StateId, new StmTestMotionToReadyState(this));
			StateTable.Add(StmTestReadyState.StateId, new StmTestReadyState(this));
			StateTable.Add(StmTestState.StateId, new StmTestState(this));
			StateTable.Add(StmTestUserOptionsState.StateId, new StmTestUserOptionsState(this));
			StateTable.Add(StmTestColumnMotionState.StateId, new StmTestColumnMotionState(this));
			StateTable.Add(StmDevelopmentLifeTestState.StateId, new StmDevelopmentLifeTestState(this));
			StateTable.Add(StmDevelopmentShortTestState.StateId, new StmDevelopmentShortTestState(this));

			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1003,
				"States initialized");
			// Outbound routing is the same for every state and is set once here; only
			// TerminateCritical clears it.
			foreach (StmBaseState state in StateTable.Values)
			{
				state.SignalHandlerToRealTime = rtcConnectorOut.SignalHandlerToConnector;
				state.SignalHandlerToSensor = scConnectorOut.SignalHandlerToConnector;
				state.SignalHandlerToControlModule = cmConnectorOut.SignalHandlerToConnector;
			}
		}

		/// <summary>
		/// Used only for the first state, so the inbound handlers are assigned directly, with no
		/// old state to finalize and no lock to manage.
		/// </summary>
		private void SetActiveState(StmDriverState stateSet)
		{
			rtcConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromRealTime;
			scConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromSensor;
			cmConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromControlModule;

			// Handlers are routed before InitializeState, and the recorded state is updated only
			// after it returns.
			StateTable[stateSet].InitializeState();

			LastSystemState.DriverState = stateSet;
		}

		/// <summary>
		/// The channel named by inputSignal has its handler assigned directly, while the other two
		/// get theirs through asynchronous delegate calls that are awaited before the lock is
		/// released; for example, with Sensor the sensor handler is set at once and the real-time
		/// and control-module swaps run through BeginInvoke and EndInvoke.
		/// </summary>
		public void ReplaceActiveState(
			StmDriverState stateSet,
			StmDriverState stateRemove,
			StmSignal inputSignal)
		{
			// The outgoing state is finalized before any routing changes and before the lock is
			// reset.
			StateTable[stateRemove].FinalizeState();
			ReplaceActiveStateLock.Reset();
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1010,
				"ReplaceActiveStateLock.Reset");
			if (inputSignal == StmSignal.RealTime)
			{
				rtcConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromRealTime;
			}
			else
			{
				SignalParametersTable[StmSignal.RealTime].AsyncOpsResult =
					rtcConnectorIn.SignalHandlerFromConnectorAsync.BeginInvoke(
						StateTable[stateSet].SignalHandlerFromRealTime, null, null);
			}
			if (inputSignal == StmSignal.Sensor)
			{
				scConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromSensor;
			}
			else
			{
				SignalParametersTable[StmSignal.Sensor].AsyncOpsResult =
					scConnectorIn.SignalHandlerFromConnectorAsync.BeginInvoke(
						StateTable[stateSet].SignalHandlerFromSensor, null, null);
			}
			if (inputSignal == StmSignal.ControlModule)
			{
				cmConnectorIn.SignalHandlerFromConnector = StateTable[stateSet].SignalHandlerFromControlModule;
			}
			else
			{
				SignalParametersTable[StmSignal.ControlModule].AsyncOpsResult =
					cmConnectorIn.SignalHandlerFromConnectorAsync.BeginInvoke(
						StateTable[stateSet].SignalHandlerFromControlModule, null, null);
			}

			// EndInvoke blocks until each asynchronous swap has finished, so all three channels
			// point at the new state before the lock is set again.
			if (inputSignal != StmSignal.ControlModule)
			{
				cmConnectorIn.SignalHandlerFromConnectorAsync.EndInvoke(
					SignalParametersTable[StmSignal.ControlModule].AsyncOpsResult);
			}
			if (inputSignal != StmSignal.Sensor)
			{
				scConnectorIn.SignalHandlerFromConnectorAsync.EndInvoke(
					SignalParametersTable[StmSignal.Sensor].AsyncOpsResult);
			}
			if (inputSignal != StmSignal.RealTime)
			{
				rtcConnectorIn.SignalHandlerFromConnectorAsync.EndInvoke(
					SignalParametersTable[StmSignal.RealTime].AsyncOpsResult);
			}
			// Released only after every channel has been rerouted, so waiters on the lock never
			// see a partial transition.
			ReplaceActiveStateLock.Set();
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1011,
				"ReplaceActiveStateLock.Set");

			// The new state initializes after the lock is released, and LastSystemState changes
			// last.
			StateTable[stateSet].InitializeState();

			LastSystemState.DriverState = stateSet;
		}

		/// <summary>
		/// Detaching the channel inputs stops new signals from entering before the state is
		/// finalized; setting TerminationEndEvent ends the retry loop in the private
		/// TerminateStateMachine.
		/// </summary>
		public void TerminateActiveState(StmDriverState stateTerminate)
		{
			if (rtcCommIn != null)
			{
				rtcCommIn.SignalToStmHandler = null;
			}
			if (scCommIn != null)
			{
				scCommIn.SignalToStmHandler = null;
			}
			if (cmCommIn != null)
			{
				cmCommIn.SignalToStmHandler = null;
			}
			StateTable[stateTerminate].FinalizeState();
			TerminationEndEvent.Set();
		}

		/// <summary>
		/// Runs on its own thread when called from the public overload, or synchronously when
		/// StartStateMachine fails.
		/// </summary>
		private void TerminateStateMachine()
		{
			StmTraceSource.TraceEvent(
				TraceEventType.Start,
				1020,
				"TerminateStateMachine");

			// DriverState is read again on every pass, so OnTerminate is always called on whatever
			// state is current, with a pause of terminateAttemptInterval ms between calls until
			// TerminationEndEvent is signalled.
			if (LastSystemState.DriverState != StmDriverState.Offline)
			{
				do
				{
					StateTable[LastSystemState.DriverState].OnTerminate(LastSystemState.DriverState);
				} while (!TerminationEndEvent.WaitOne(terminateAttemptInterval, false));
				LastSystemState.DriverState = StmDriverState.Offline;
			}
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1021,
				"States terminated");

			// Set before the joins; each connector thread then gets TerminateWaitInterval ms to
			// finish before it is aborted.
			IsTerminating = true;
			foreach (StmSignalParameters signalParameter in SignalParametersTable.Values)
			{
				// The empty catch swallows failures such as a thread that was never created, so
				// every channel's thread references are still cleared.
				try
				{
					if (!signalParameter.SignalConnectorInThread.Join(
						(int)StmProperties.TerminateWaitInterval))
					{
						signalParameter.SignalConnectorInThread.Abort();
						StmTraceSource.TraceEvent(
							TraceEventType.Warning,
							1022,
							"Connector thread {0} aborted",
							signalParameter.SignalConnectorInThread.Name);
					}
				}
				catch
				{
				}
				signalParameter.SignalConnectorInThread = null;
				try
				{
					if (!signalParameter.SignalConnectorOutThread.Join(
						(int)StmProperties.TerminateWaitInterval))
					{
						signalParameter.SignalConnectorOutThread.Abort();
						StmTraceSource.TraceEvent(
							TraceEventType.Warning,
							1023,
							"Connector thread {0} aborted",
							signalParameter.SignalConnectorOutThread.Name);
					}
				}
				catch
				{
				}
				signalParameter.SignalConnectorOutThread = null;
			}
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1024,
				"Connectors terminated");

			// Null when this runs from the StartStateMachine failure path.
			if (TerminationDoneEvent != null)
			{
				TerminationDoneEvent.Set();
			}
		}

		/// <summary>
		/// Runs on the caller's thread and does not join the connector threads; it removes all
		/// inputs and outputs first so no state can send anything further.
		/// </summary>
		public void TerminateCritical()
		{
			StmTraceSource.TraceEvent(
				TraceEventType.Start,
				1030,
				"TerminateCritical");

			if (rtcCommIn != null)
			{
				rtcCommIn.SignalToStmHandler = null;
			}
			if (scCommIn != null)
			{
				scCommIn.SignalToStmHandler = null;
			}
			if (cmCommIn != null)
			{
				cmCommIn.SignalToStmHandler = null;
			}
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1031,
				"Inputs removed");

			foreach (StmBaseState state in StateTable.Values)
			{
				state.SignalHandlerToRealTime = null;
				state.SignalHandlerToSensor = null;
				state.SignalHandlerToControlModule = null;
			}
			StmTraceSource.TraceEvent(
				TraceEventType.Verbose,
				1032,
				"Outputs removed");

			IsTerminating = true;
			// Final commands go straight to the channel objects, bypassing the connectors: real
			// time is told Offline, sensor Off, and control module TerminateCritical.
			rtcArgs.CurrentState = StmDriverState.Offline;
			rtcCommOut.SignalFromStmHandler(rtcArgs);
			scArgs.CurrentCommand = StmCommandToSensor.Off;
			scCommOut.SignalFromStmHandler(scArgs);
			cmArgs.CurrentCommand = StmCommandToControlModule.TerminateCritical;
			cmCommOut.SignalFromStmHandler(cmArgs);

			if (SendTerminationNotification != null)
			{
				SendTerminationNotification();
			}
		}

		/// <summary>
		/// Set by both termination paths and never cleared.
		/// </summary>
		public bool IsTerminating
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns true only when the value actually changes; passing the current value, for
		/// example Unknown right after construction, returns false and changes nothing.
		/// </summary>
		public bool UpdateSensorStatus(StmSensorStatus status)
		{
			if (status == CurrentSensor)
			{
				return false;
			}
			CurrentSensor = status;
			return true;
		}

		public bool UpdateRealTimeStatus(StmRealTimeStatus status)
		{
			if (status == CurrentRealTime)
			{
				return false;
			}
			CurrentRealTime = status;
			return true;
		}

		public bool UpdateControlModuleStatus(StmControlModuleStatus status)
		{
			if (status == CurrentControlModule)
			{
				return false;
			}
			CurrentControlModule = status;
			return true;
		}

		/// <summary>
		/// The public setters skip change detection; the Update methods are the ones that report
		/// whether a change happened.
		/// </summary>
		public StmSensorStatus CurrentSensor
		{
			get;
			set;
		}

		public StmRealTimeStatus CurrentRealTime
		{
			get;
			set;
		}

		public StmControlModuleStatus CurrentControlModule
		{
			get;
			set;
		}

		/// <summary>
		/// Reset during ReplaceActiveState; Dispose closes it and sets it to null.
		/// </summary>
		public ManualResetEvent ReplaceActiveStateLock { get; private set; }

		public StmPanoramicState LastSystemState { get; private set; }

		#region IStateManager Members

		[SecurityPermission(SecurityAction.Demand, ControlThread = true)]
		public void StartStateMachine()
		{
			int availableWorkerThreads;
			int availableCompletionThreads;
			int neededWorkerThreads;

			ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableCompletionThreads);
			StmTraceSource.TraceEvent(
				TraceEventType.Information,
				1035,
				"StartStateMachine got {0} available threads",
				availableWorkerThreads);
			// For example, with 10 required and 7 available, needed is 3 and the pool maximum is
			// raised by 3; if the pool rejects the new maximum, startup fails.
			neededWorkerThreads = (int)(requiredWorkerThreads - availableWorkerThreads);
			if (neededWorkerThreads > 0)
			{
				ThreadPool.GetMaxThreads(out availableWorkerThreads, out availableCompletionThreads);
				if (!ThreadPool.SetMaxThreads(availableWorkerThreads + neededWorkerThreads,
					availableCompletionThreads))
				{
					StmTraceSource.TraceEvent(
						TraceEventType.Critical,
						1036,
						"Application Exception");
					throw new ApplicationException("Not enough threads");
				}
			}
			// Raising the pool minimum lets it create up to the required number of workers on
			// demand without throttling.
			ThreadPool.GetMinThreads(out availableWorkerThreads, out availableCompletionThreads);
			if (availableWorkerThreads < requiredWorkerThreads)
			{
				ThreadPool.SetMinThreads(requiredWorkerThreads, availableCompletionThreads);
			}

			try
			{
				// Inbound threads run at AboveNormal priority and outbound ones at default; all
				// six are background threads, so they do not keep the process alive.
				foreach (StmSignalParameters signalParameter in SignalParametersTable.Values)
				{
					signalParameter.SignalConnectorInThread = new Thread(
						signalParameter.SignalConnectorIn.RunSignalConnector);
					signalParameter.SignalConnectorInThread.IsBackground = true;
					signalParameter.SignalConnectorInThread.Name = signalParameter.SignalConnectorInThreadName;
					signalParameter.SignalConnectorInThread.Priority = ThreadPriority.AboveNormal;
					signalParameter.SignalConnectorInThread.Start();

					signalParameter.SignalConnectorOutThread = new Thread(
						signalParameter.SignalConnectorOut.RunSignalConnector);
					signalParameter.SignalConnectorOutThread.IsBackground = true;
					signalParameter.SignalConnectorOutThread.Name = signalParameter.SignalConnectorOutThreadName;
					signalParameter.SignalConnectorOutThread.Start();
				}
			}
			catch
			{
				// Tears down whatever was started, synchronously and without a done event, then
				// rethrows the original exception.
				StmTraceSource.TraceEvent(
					TraceEventType.Critical,
					1037,
					"Cannot create State Machine connectors");
				TerminateStateMachine();
				throw;
			}
		}

		public void RunStateMachine()
		{
			// Must follow StartStateMachine so the connector threads are running when the safe
			// state initializes.
			SetActiveState(StmSafeState.StateId);
		}

		/// <summary>
		/// Returns immediately; the teardown runs on a background thread, and the caller learns it
		/// has finished when terminationDoneEvent is set.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, ControlThread = true)]
		public void TerminateStateMachine(ManualResetEvent terminationDoneEvent)
		{
			StmTraceSource.TraceEvent(
				TraceEventType.Information,
				1040,
				"State Machine is terminating");

			TerminationDoneEvent = terminationDoneEvent;
			Thread terminateThread = new Thread(this.TerminateStateMachine);
			terminateThread.IsBackground = true;
			terminateThread.Name = "StmTerminateStateMachine";
			terminateThread.Start();
		}

		/// <summary>
		/// The generic arguments are cast through object to the channel's concrete types, so a
		/// mismatched type throws InvalidCastException; calling again for a channel replaces its
		/// earlier wiring.
		/// </summary>
		public void SetCommunication<T, F>(StmSignal signal, IStmCommunicableToStm<T> commToStm, IStmCommunicableFromStm<F> commFromStm)
			where T: EventAgrsLink<T>, new()
			where F: EventAgrsLink<F>, new()
		{
			switch (signal)
			{
				case StmSignal.RealTime:
					// Inbound path: channel object to inbound connector. Outbound path: outbound
					// connector to channel object.
					rtcCommIn = (IStmCommunicableToStm<StmFromRealTimeEventArgs>)(object)commToStm;
					rtcCommIn.SignalToStmHandler = rtcConnectorIn.SignalHandlerToConnector;
					rtcCommOut = (IStmCommunicableFromStm<StmToRealTimeEventArgs>)(object)commFromStm;
					rtcConnectorOut.SignalHandlerFromConnector = rtcCommOut.SignalFromStmHandler;
					StmTraceSource.TraceEvent(
						TraceEventType.Verbose,
						1045,
						"Set Communication for RealTime");
					break;
				case StmSignal.Sensor:
					scCommIn = (IStmCommunicableToStm<StmFromSensorEventArgs>)(object)commToStm;
					scCommIn.SignalToStmHandler = scConnectorIn.SignalHandlerToConnector;
					scCommOut = (IStmCommunicableFromStm<StmToSensorEventArgs>)(object)commFromStm;
					scConnectorOut.SignalHandlerFromConnector = scCommOut.SignalFromStmHandler;
					StmTraceSource.TraceEvent(
						TraceEventType.Verbose,
						1046,
						"Set Communication for Sensor");
					break;
				case StmSignal.ControlModule:
					cmCommIn = (IStmCommunicableToStm<StmFromControlModuleEventArgs>)(object)commToStm;
					cmCommIn.SignalToStmHandler = cmConnectorIn.SignalHandlerToConnector;
					cmCommOut = (IStmCommunicableFromStm<StmToControlModuleEventArgs>)(object)commFromStm;
					cmConnectorOut.SignalHandlerFromConnector = cmCommOut.SignalFromStmHandler;
					StmTraceSource.TraceEvent(
						TraceEventType.Verbose,
						1047,
						"Set Communication for ControlModule");
					break;
				default:
					StmTraceSource.TraceEvent(
						TraceEventType.Critical,
						1048,
						"Argument Exception");
					// Any other signal value is rejected.
					throw new ArgumentException();
			}
		}

		/// <summary>
		/// Write-only; a null value is ignored and a non-null one replaces any earlier handler
		/// instead of adding to it.
		/// </summary>
		public StmTerminatedType TerminationNotificationHandler
		{
			set
			{
				if (value != null)
				{
					SendTerminationNotification = value;
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag turns repeated calls into no-ops; the events and states are released
		/// only when disposing is true.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					TerminationEndEvent.Close();
					TerminationEndEvent = null;
					ReplaceActiveStateLock.Close();
					ReplaceActiveStateLock = null;
					// Each state owns its own resources and is disposed along with the manager.
					foreach (StmBaseState state in StateTable.Values)
					{
						state.Dispose();
					}
				}
				disposed = true;

				StmTraceSource.TraceEvent(
					TraceEventType.Verbose,
					1049,
					"State Manager disposed");
			}
		}
		#endregion
	}
}
