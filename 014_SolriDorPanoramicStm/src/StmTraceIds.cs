using System;

namespace SolriDor.Panoramic.Stm
{
    // Event ids of the state machine's trace source. Each enum has its own range, so an id in a
    // log names its enum and member.

    /// <summary>Ids of the acquisition states' trace events.</summary>
    public enum StmTraceId
    {
        AILSTRM_CM0 = 3000,
        AILSTRM_CM1 = 3001,
        AILSTRM_CM2 = 3002,
        AILSTRM_RT1 = 3003,
        AILSTRM_RT2 = 3004,
        AILSTRM_RT3 = 3005,
        AILSTRM_RT4 = 3006,
        AILSTRM_SEN0 = 3007,
        AILSTRM_SEN2 = 3008,
        AILSTRM_SEN6 = 3009,
        AILSTRM_SEN7 = 3010,
        AILSTRM_TMR0 = 3011,
        AILSTRM_TMR1 = 3012,
        SSPTL_CM0 = 3013,
        SSPTL_CM2 = 3014,
        SSPTL_RT1 = 3015,
        SSPTL_RT2 = 3016,
        SSPTL_RT3 = 3017,
    }

    /// <summary>Ids of the acquisition state's trace events.</summary>
    public enum StmEvents
    {
        ConfigurationError = 3100,
        ControlModuleSignaledExposureReleased = 3101,
        ControlModuleSignaledTMJInterlockReleased = 3102,
        ControlModuleSignaledTMJInterrupt = 3103,
        RealTimeSignaledAborted = 3104,
        RealTimeSignaledCoolingDown = 3105,
        RealTimeSignaledErrorState = 3106,
        RealTimeSignaledIncorrectState = 3107,
        RealTimeSignaledPreTermination = 3108,
        SensorSignaledClosed = 3109,
        SensorSignaledExposing = 3110,
        SensorSignaledMotorLockError = 3111,
        SensorSignaledOnAirCooling = 3112,
        SensorSignaledPreTermination = 3113,
        SensorSignaledReadyPosition = 3114,
        SensorSignaledScanning = 3115,
        SensorSignaledUnknownError = 3116,
        StateTimerIsExecuting = 3117,
    }

    /// <summary>Ids of method-level trace events.</summary>
    public enum StmEvent
    {
        MethodEnter = 3200,
        MethodError = 3201,
        MethodException = 3202,
        MethodInformation = 3203,
        MethodWarning = 3204,
    }

    /// <summary>Ids of the cancel-motion state's trace events.</summary>
    public enum LogEvent
    {
        OnStateTimerMessage = 3300,
        StmRealTimeStateDoneMessage = 3301,
        StmRealTimeStateMessage = 3302,
        StmRealTimeStateReadyMessage = 3303,
        StmSensorStateMessage = 3304,
        StmUserActionEndMessage = 3305,
        StmUserActionManualMessage = 3306,
        StmUserActionMessage = 3307,
    }

    /// <summary>Ids of the service procedures' trace events.</summary>
    public enum MelraviaTraceEventIds
    {
        StmOHYReceivedControlModuleStateExit = 3400,
        StmOHYReceivedControlModuleStateService = 3401,
        StmOHYReceivedControlModuleStateState = 3402,
        StmSCReceivedControlModuleStateExit = 3403,
        StmSCReceivedControlModuleStateService = 3404,
        StmSCReceivedControlModuleStateState = 3405,
        StmSC_RTFailed = 3406,
        StmSC_RTPending = 3407,
        StmSC_RTRunning = 3408,
        StmSDReceivedControlModuleStateExit = 3409,
        StmSDReceivedControlModuleStateService = 3410,
        StmSDReceivedControlModuleStateState = 3411,
        StmSD_RTFailed = 3412,
        StmSD_RTPending = 3413,
        StmSD_RTSending = 3414,
        StmStm_RTFailed = 3415,
        StmStm_RTPending = 3416,
        StmStm_RTReady = 3417,
    }

    /// <summary>Bases of trace event ids; a file adds its own offset to one of them.</summary>
    public enum EventType
    {
        Service = 10000,
    }

    /// <summary>
    /// Driver states that carry a command to the real-time controller: stopping the beam is the
    /// test motion to ready with no exposure.
    /// </summary>
    public static class StmRealTimeCommand
    {
        public const StmDriverState PerformStopBeam = StmDriverState.TestMotionToReady;
    }
}
