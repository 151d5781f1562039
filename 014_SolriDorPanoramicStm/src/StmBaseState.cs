/*
 * Runs the shared machinery for each state of a state machine that exchanges signals with a
 * real-time unit, a sensor and a control module. Incoming signals reach delegates bound to
 * abstract handlers. Outgoing signals go through single-handler events, each guarded by its own
 * lock and fed from a chain of reusable argument nodes. A ChangeStateOK flag is set by
 * InitializeState and cleared by FinalizeState, VerifySystem or a successful UpdateVerifySystem,
 * so one path can claim a state change per activation. A one-shot timer, armed from StateTimeDelay
 * or StartStateTimeout, calls OnStateTimer, and the expected order is InitializeState, signal and
 * timer handling, FinalizeState, then Dispose.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SolriDor.Common;
using SolriDor.ProductPAN;
using static SolriDor.ProductPAN.PanoramicConfiguration;

namespace SolriDor.Panoramic.Stm
{
    public abstract class StmBaseState : IDisposable
    {
        /// <summary>
        /// Each outgoing channel holds one delegate: the setters below assign rather than add, so a
        /// new value replaces the previous handler and null silences the channel.
        /// </summary>
        private event StmSignalInType<StmToRealTimeEventArgs> SignalToRealTime;
        private event StmSignalInType<StmToSensorEventArgs> SignalToSensor;
        private event StmSignalInType<StmToControlModuleEventArgs> SignalToControlModule;
        /// <summary>
        /// Every read and write of ChangeStateOK happens inside this lock, which makes the
        /// test-and-clear in VerifySystem and UpdateVerifySystem atomic.
        /// </summary>
        private readonly Object ChangeStateLock = new Object();
        /// <summary>
        /// True from InitializeState until the first successful claim of a transition or
        /// FinalizeState; after that, verify calls return false until the next InitializeState.
        /// </summary>
        bool ChangeStateOK;
        /// <summary>
        /// Created without a due time, so it stays idle until InitializeState or StartStateTimeout
        /// calls Change.
        /// </summary>
        private Timer StateTimer;
        private bool disposed;

        /// <summary>
        /// Current node of each channel's chain of reusable argument objects; a send advances to
        /// Next and fills that node instead of allocating new args.
        /// </summary>
        private StmToRealTimeEventArgs rtcArgs = new StmToRealTimeEventArgs();
        private StmToSensorEventArgs scArgs = new StmToSensorEventArgs();
        private StmToControlModuleEventArgs cmArgs = new StmToControlModuleEventArgs();

        /// <summary>
        /// Both the handler setter and every send take the channel's lock, so a handler cannot be
        /// swapped while a signal on that channel is being raised, and one channel never waits on
        /// another.
        /// </summary>
        private readonly Object SignalToRealTimeLock = new Object();
        private readonly Object SignalToSensorLock = new Object();
        private readonly Object SignalToControlModuleLock = new Object();

        /// <summary>
        /// Binds the incoming delegates to this instance's handlers once and gives each outgoing
        /// chain EventArgsListCapacity links before any send needs them.
        /// </summary>
        protected StmBaseState(StmStateManager stateManager)
        {
            StateManager = stateManager;

            StateTimer = new Timer(OnStateTimer);

            SignalHandlerFromRealTime = OnSignalFromRealTime;
            SignalHandlerFromSensor = OnSignalFromSensor;
            SignalHandlerFromControlModule = OnSignalFromControlModule;

            rtcArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
            scArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
            cmArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
        }

        /// <summary>
        /// The base version always traces a critical event and throws InvalidOperationException, so
        /// reading StateId through StmBaseState itself is treated as an error.
        /// </summary>
        public static StmDriverState StateId
        {
            get
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Critical, 2001,
                    "Incorrect StateId Exception");
                throw new InvalidOperationException("Incorrect StateId");
            }
        }

        /// <summary>
        /// Milliseconds until OnStateTimer fires after InitializeState; the default -1 equals
        /// Timeout.Infinite.
        /// </summary>
        protected virtual int StateTimeDelay
        {
            get
            {
                return -1;
            }
        }

        protected StmStateManager StateManager { get; private set; }

        public StmSignalOutType<StmFromRealTimeEventArgs> SignalHandlerFromRealTime { get; private set; }

        public StmSignalOutType<StmFromSensorEventArgs> SignalHandlerFromSensor { get; private set; }

        public StmSignalOutType<StmFromControlModuleEventArgs> SignalHandlerFromControlModule { get; private set; }

        public StmSignalInType<StmToRealTimeEventArgs> SignalHandlerToRealTime
        {
            set
            {
                lock (SignalToRealTimeLock)
                    SignalToRealTime = value;
            }
        }

        public StmSignalInType<StmToSensorEventArgs> SignalHandlerToSensor
        {
            set
            {
                lock (SignalToSensorLock)
                    SignalToSensor = value;
            }
        }

        public StmSignalInType<StmToControlModuleEventArgs> SignalHandlerToControlModule
        {
            set
            {
                lock (SignalToControlModuleLock)
                    SignalToControlModule = value;
            }
        }

        /// <summary>
        /// Opens the state for one transition by setting the flag under its lock.
        /// </summary>
        public virtual void InitializeState()
        {
            lock (ChangeStateLock)
            {
                ChangeStateOK = true;
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2040,
                    "InitializeState set ChangeStateOK flag");
            }
            // A positive delay such as 5000 fires the timer once after five seconds, and -1 keeps
            // it stopped. The Change call is skipped for 0 and for values below -1, which
            // Timer.Change would reject.
            if (StateTimeDelay > 0 || StateTimeDelay == -1)
                StateTimer.Change(StateTimeDelay, Timeout.Infinite);
        }

        /// <summary>
        /// Clearing the flag makes verify calls from late signals or timer callbacks return false,
        /// and the timer is stopped so no new OnStateTimer is scheduled.
        /// </summary>
        public virtual void FinalizeState()
        {
            lock (ChangeStateLock)
            {
                ChangeStateOK = false;
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2041,
                    "FinalizeState reset ChangeStateOK flag");
            }
            StateTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Rearms the one-shot timer and replaces any pending due time; with the period at
        /// Timeout.Infinite, OnStateTimer runs at most once per call.
        /// </summary>
        protected virtual void StartStateTimeout(int dueTime)
        {
            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2042,
                "StartStateTimeout: DueTime is {0}", dueTime);
            StateTimer.Change(dueTime, Timeout.Infinite);
        }

        /// <summary>
        /// The first caller after InitializeState gets true and every later caller false, so of
        /// several racing signals only one can trigger a transition.
        /// </summary>
        protected virtual bool VerifySystem()
        {
            lock (ChangeStateLock)
            {
                if (ChangeStateOK)
                {
                    ChangeStateOK = false;
                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2043,
                        "VerifySystem reset ChangeStateOK flag");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Records the reported state in StateManager.LastSystemState, then, if verify is set, asks
        /// VerifySystemCanChange whether a transition is allowed. Nothing is recorded once the flag
        /// is cleared. With verify false it returns true but leaves the flag set. A false answer
        /// from VerifySystemCanChange also leaves the flag set for a later signal.
        /// </summary>
        protected virtual bool UpdateVerifySystem(StmSignal signal, int state, int substate = 0, bool verify = true)
        {
            lock (ChangeStateLock)
            {
                if (ChangeStateOK)
                {
                    // Signals other than these three record nothing but still go through the
                    // verify step below.
                    switch (signal)
                    {
                        case StmSignal.RealTime:
                            // The checked cast throws OverflowException for values outside 0..255,
                            // such as 300, before anything is stored; the lock is released and
                            // ChangeStateOK stays set.
                            StateManager.LastSystemState.RealTimeState = (StmRealTimeState)checked((Byte)state);
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose,
                                2044,
                                "UpdateVerifySystem updated RealTimeState to {0}",
                                StateManager.LastSystemState.RealTimeState);
                            break;
                        case StmSignal.Sensor:
                            StateManager.LastSystemState.SensorState = (StmSensorState)state;
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose,
                                2045,
                                "UpdateVerifySystem updated SensorState to {0}",
                                StateManager.LastSystemState.SensorState);
                            break;
                        case StmSignal.ControlModule:
                            StateManager.LastSystemState.ControlModuleState = (StmControlModuleState)state;
                            // Only the control-module branch uses substate, storing it as the user
                            // action; callers that omit it store 0.
                            StateManager.LastSystemState.UserAction = (StmUserAction)substate;
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose,
                                2046,
                                "UpdateVerifySystem updated ControlModuleState to {0}",
                                StateManager.LastSystemState.ControlModuleState);
                            break;
                    }
                    if (verify)
                    {
                        // Runs while ChangeStateLock is held, so it sees the snapshot just written
                        // and no other thread can claim the flag meanwhile.
                        if (VerifySystemCanChange())
                        {
                            ChangeStateOK = false;
                            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2047,
                                "UpdateVerifySystem reset ChangeStateOK flag");
                            return true;
                        }
                    }
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Concrete states decide here from the recorded system state whether a transition may
        /// happen; UpdateVerifySystem calls it under ChangeStateLock.
        /// </summary>
        protected abstract bool VerifySystemCanChange();

        /// <summary>
        /// Moves to the terminating state only if this state can still claim its transition; if
        /// another path already cleared the flag, the request is dropped. fromState is passed on
        /// together with StmSignal.Own.
        /// </summary>
        public virtual void OnTerminate(StmDriverState fromState)
        {
            StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Information, 2030,
                "State received OnTerminate");

            if (VerifySystem())
                StateManager.ReplaceActiveState(StmTerminatingState.StateId, fromState, StmSignal.Own);
        }

        /// <summary>
        /// Receivers for the incoming channels, reached through the SignalHandlerFrom delegates set
        /// in the constructor.
        /// </summary>
        protected abstract void OnSignalFromRealTime(StmFromRealTimeEventArgs args);

        protected abstract void OnSignalFromSensor(StmFromSensorEventArgs args);

        protected abstract void OnSignalFromControlModule(StmFromControlModuleEventArgs args);

        /// <summary>
        /// args is the Timer object itself, since the timer was built without a state argument.
        /// </summary>
        protected abstract void OnStateTimer(Object args);

        /// <summary>
        /// Raises a caller-built args object as is, bypassing the node chain, and does nothing when
        /// no handler is set.
        /// </summary>
        protected virtual void OnSignalToRealTime(StmToRealTimeEventArgs args)
        {
            lock (SignalToRealTimeLock)
            {
                if (SignalToRealTime != null)
                    SignalToRealTime(args);
            }
        }

        /// <summary>
        /// Sends on the real-time channel using the next rtcArgs node. If Next is still marked
        /// non-empty, AllocateLinks runs first. On OutOfMemoryException it waits tries seconds
        /// before retrying, 1 s after the first failure and 2 s after the second. After
        /// EventArgsListAllocations failures it calls TerminateCritical and returns without
        /// sending. The lock is held during these waits, so other sends and handler changes on this
        /// channel block.
        /// </summary>
        protected virtual void OnSignalToRealTime(StmDriverState state, AcquisitionParameters? parameters,
            AcquisitionMaintenanceParameters? mParameters)
        {
            lock (SignalToRealTimeLock)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2031,
                    "OnSignalToRealTime executing");
                if (SignalToRealTime != null)
                {
                    if (!rtcArgs.Next.IsEmpty)
                    {
                        int tries = 0;
                        while (true)
                        {
                            try
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning,
                                    2020, "OnSignalToRealTime AllocateLinks required");
                                rtcArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
                                break;
                            }
                            catch (OutOfMemoryException)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error,
                                    2010,
                                    "OnSignalToRealTime AllocateLinks OutOfMemoryException");
                                if (++tries >= StmBaseStateProperties.EventArgsListAllocations)
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Critical, 2002,
                                        "OnSignalToRealTime AllocateLinks failed");
                                    StateManager.TerminateCritical();
                                    return;
                                }
                            }
                            Thread.Sleep(tries * 1000);
                        }
                    }
                    rtcArgs = rtcArgs.Next;
                    rtcArgs.CurrentState = state;
                    // Null parameters leave the node's existing CurrentParameters and
                    // CurrentMaintenanceParameters untouched rather than clearing them.
                    if (parameters.HasValue)
                        rtcArgs.CurrentParameters = parameters.Value;
                    if (mParameters.HasValue)
                        rtcArgs.CurrentMaintenanceParameters = mParameters.Value;
                    // This is the IsEmpty flag that a later send tests on Next before moving onto
                    // a node.
                    rtcArgs.IsEmpty = false;
                    SignalToRealTime(rtcArgs);
                }
            }
        }

        /// <summary>
        /// Shorter overloads pass null for whatever they omit.
        /// </summary>
        protected virtual void OnSignalToRealTime(StmDriverState state, AcquisitionParameters parameters)
        {
            OnSignalToRealTime(state, parameters, null);
        }

        protected virtual void OnSignalToRealTime(StmDriverState state)
        {
            OnSignalToRealTime(state, null, null);
        }

        protected virtual void OnSignalToSensor(StmToSensorEventArgs args)
        {
            lock (SignalToSensorLock)
            {
                if (SignalToSensor != null)
                    SignalToSensor(args);
            }
        }

        /// <summary>
        /// Same scheme as the real-time send, on scArgs with its own lock and trace ids.
        /// </summary>
        protected virtual void OnSignalToSensor(StmCommandToSensor command, AcquisitionParameters? parameters,
            AcquisitionMaintenanceParameters? mParameters)
        {
            lock (SignalToSensorLock)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2032,
                    "OnSignalToSensor executing");
                if (SignalToSensor != null)
                {
                    if (!scArgs.Next.IsEmpty)
                    {
                        int tries = 0;
                        while (true)
                        {
                            try
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning,
                                    2021, "OnSignalToSensor AllocateLinks required");
                                scArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
                                break;
                            }
                            catch (OutOfMemoryException)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error,
                                    2011,
                                    "OnSignalToSensor AllocateLinks OutOfMemoryException");
                                if (++tries >= StmBaseStateProperties.EventArgsListAllocations)
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Critical, 2003,
                                        "OnSignalToSensor AllocateLinks failed");
                                    StateManager.TerminateCritical();
                                    return;
                                }
                            }
                            Thread.Sleep(tries * 1000);
                        }
                    }
                    scArgs = scArgs.Next;
                    scArgs.CurrentCommand = command;
                    if (parameters.HasValue)
                        scArgs.CurrentParameters = parameters.Value;
                    if (mParameters.HasValue)
                        scArgs.CurrentMaintenanceParameters = mParameters.Value;
                    scArgs.IsEmpty = false;
                    SignalToSensor(scArgs);
                }
            }
        }

        protected virtual void OnSignalToSensor(StmCommandToSensor command, AcquisitionParameters parameters)
        {
            OnSignalToSensor(command, parameters, null);
        }

        protected virtual void OnSignalToSensor(StmCommandToSensor command)
        {
            OnSignalToSensor(command, null, null);
        }

        protected virtual void OnSignalToControlModule(StmToControlModuleEventArgs args)
        {
            lock (SignalToControlModuleLock)
            {
                if (SignalToControlModule != null)
                    SignalToControlModule(args);
            }
        }

        /// <summary>
        /// Same scheme again on cmArgs, carrying device parameters instead of acquisition
        /// parameters.
        /// </summary>
        protected virtual void OnSignalToControlModule(StmCommandToControlModule command, StmDeviceParameters? parameters,
            StmDeviceMaintenanceParameters? mParameters)
        {
            lock (SignalToControlModuleLock)
            {
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2033,
                    "OnSignalToControlModule executing");
                if (SignalToControlModule != null)
                {
                    if (!cmArgs.Next.IsEmpty)
                    {
                        int tries = 0;
                        while (true)
                        {
                            try
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Warning,
                                    2022, "OnSignalToControlModule AllocateLinks required");
                                cmArgs.AllocateLinks(StmBaseStateProperties.EventArgsListCapacity);
                                break;
                            }
                            catch (OutOfMemoryException)
                            {
                                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Error,
                                    2012,
                                    "OnSignalToControlModule AllocateLinks OutOfMemoryException");
                                if (++tries >= StmBaseStateProperties.EventArgsListAllocations)
                                {
                                    StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Critical,
                                        2004,
                                        "OnSignalToControlModule AllocateLinks failed");
                                    StateManager.TerminateCritical();
                                    return;
                                }
                            }
                            Thread.Sleep(tries * 1000);
                        }
                    }
                    cmArgs = cmArgs.Next;
                    cmArgs.CurrentCommand = command;
                    if (parameters.HasValue)
                        cmArgs.CurrentParameters = parameters.Value;
                    if (mParameters.HasValue)
                        cmArgs.CurrentMaintenanceParameters = mParameters.Value;
                    cmArgs.IsEmpty = false;
                    SignalToControlModule(cmArgs);
                }
            }
        }

        protected virtual void OnSignalToControlModule(StmCommandToControlModule command, StmDeviceParameters parameters)
        {
            OnSignalToControlModule(command, parameters, null);
        }

        protected virtual void OnSignalToControlModule(StmCommandToControlModule command)
        {
            OnSignalToControlModule(command, null, null);
        }

        /// <summary>
        /// Releases the timer, and SuppressFinalize tells the runtime not to run a finalizer for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing; the timer is only disposed when disposing is true.
            if (!disposed)
            {
                // Free any other managed objects here.
                if (disposing)
                {
                    StateTimer.Dispose();
                    StateTimer = null;
                }
                disposed = true;
                StmStateManager.StmTraceSource.TraceEvent(TraceEventType.Verbose, 2048,
                    "State disposed");
            }
        }
    }
}
