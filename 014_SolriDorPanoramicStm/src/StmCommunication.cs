/*
 * Declares the contracts through which the state machine exchanges typed event arguments with the
 * real-time side, the sensor and the control module. For each StmSignal, a state manager is given
 * two objects. One accepts a handler for incoming signals, and the other exposes a handler for
 * outgoing signals. Both are bound to argument types that derive from EventAgrsLink of themselves
 * and have a parameterless constructor. Procedure progress is kept as a bit set that combines
 * stage, sensor, real-time and sub-step bits.
 */
using System;
using System.Threading;

using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Stm
{
    /// <summary>
    /// The From... aliases share their values with RealTime, Sensor and ControlModule, so they are
    /// interchangeable in comparisons.
    /// </summary>
    public enum StmSignal { Unknown, RealTime, Sensor, ControlModule, Own,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        FromControlModule = ControlModule,
        FromRealTime = RealTime,
        FromSensor = Sensor,
    };

    public interface IStmSignalConnector
    {
        void RunSignalConnector();
    }

    public interface IStmStateManager
    {
        void StartStateMachine();
        void RunStateMachine();
        void TerminateStateMachine(ManualResetEvent terminationDoneEvent);
        /// <summary>
        /// T is the argument type for signals into the state machine and F the type for signals out
        /// of it. The self-referencing constraint requires each to be an EventAgrsLink of itself.
        /// </summary>
        void SetCommunication<T, F>(StmSignal signal, IStmCommunicableToStm<T> commToStm, IStmCommunicableFromStm<F> commFromStm) where T : EventAgrsLink<T>, new() where F : EventAgrsLink<F>, new();

        StmTerminatedType TerminationNotificationHandler { set; }
    }

    public interface IStmMaintenanceProcedureManager
    {
        bool EnterProcedure(MaintenanceProcedure procedure);
        void ExitProcedure();
        void OnProcedureSignal(StmBaseMaintenanceProcedure procedure, StmSignal signal, StmToRealTimeEventArgs rtcArgs, StmToSensorEventArgs scArgs = null, StmToControlModuleEventArgs cmArgs = null);
    }

    public interface IStmCommunicableToStm<T> where T : EventAgrsLink<T>, new()
    {
        /// <summary>
        /// The handler can only be set, so code holding this interface cannot read it back.
        /// </summary>
        StmSignalInType<T> SignalToStmHandler { set; }
    }

    public interface IStmCommunicableFromStm<F> where F : EventAgrsLink<F>, new()
    {
        /// <summary>
        /// The handler can only be read; callers obtain it from the implementer rather than
        /// supplying their own.
        /// </summary>
        StmSignalOutType<F> SignalFromStmHandler { get; }
    }

    /// <summary>
    /// Bits are grouped by concern: 0x1 to 0x10 for the procedure stage, 0x100 to 0x400 for the
    /// sensor, 0x1000 to 0x4000 for the real-time side, and 0x8000 to 0x20000 for numbered
    /// sub-steps.
    /// </summary>
    [Flags]
    public enum StmProcedureProgress
    {
        New = 0,
        Started = 0x000001,
        SubStarted = 0x000002,
        SubSuccess = 0x000004,
        SubFailure = 0x000008,
        Finished = 0x000010,
        SensorNotReady = 0x000100,
        SensorReady = 0x000200,
        SensorPending = 0x000400,
        RealTimeNotReady = 0x001000,
        RealTimeReady = 0x002000,
        RealTimePending = 0x004000,
        SubStarted1 = 0x008000,
        SubStarted2 = 0x010000,
        SubStarted3 = 0x020000,

        // Names used by the panoramic parts; joins are listed in 008 ProductPAN/PanoramicVocabulary.md.
        Default = New,
        /// <summary>
        /// All five aliases equal New, which is zero. As with any zero flag, HasFlag(New) is true
        /// for every value, so test for it with == instead.
        /// </summary>
        Idle = New,
        Initial = New,
        None = New,
        NotStarted = New,
        /// <summary>
        /// Invalid takes the next free bit above SubStarted3, so it combines with the other bits
        /// without overlap.
        /// </summary>
        Invalid = 0x40000,
    }

    public delegate void StmSignalInType<T>(T args) where T : EventAgrsLink<T>, new();

    public delegate void StmSignalOutType<F>(F args) where F : EventAgrsLink<F>, new();

    public delegate void StmTerminatedType();
}
