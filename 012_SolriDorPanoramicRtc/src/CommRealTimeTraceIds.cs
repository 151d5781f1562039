namespace SolriDor.Panoramic.Rtc
{
    // Event ids of the real-time link's trace source, one range per kind.

    /// <summary>Errors of the real-time link.</summary>
    public enum IdCommRealTimeError
    {
        DataIncorrect = 500,
        InvalidSignalInInterval = 501,
        InvalidSignalOutInterval = 502,
        NullArgument = 503,
        NullData = 504,
        RTCProtocolVersionIncorrect = 505,
        RTCVersionIncorrect = 506,
        RtcArgsNotEmpty = 507,
        SignalInPumpAllocateLinksFailed = 508,
        SignalInPumpAllocateLinksRequired = 509,
        SignalToStmFalse = 510,
    }

    /// <summary>Verbose events of the real-time link.</summary>
    public enum IdCommRealTimeVerbose
    {
        CheckingRtcArgsIndex = 600,
        ManagerDisposed = 601,
        ManagerTerminated = 602,
        OnSignalFromSTM = 603,
        OnSocketTimeoutDone = 604,
        SignalInReceived = 605,
        UsingAvailableRtcArgs = 606,
    }

    /// <summary>Calls into the real-time link.</summary>
    public enum IdCommRealTimeCall
    {
        OnSocketTimeout = 700,
        SignalInPumpAbort = 701,
        SignalOutPumpAbort = 702,
        TerminateManager = 703,
    }

    /// <summary>Information events of the real-time link.</summary>
    public enum IdCommRealTimeInformation
    {
        ManagerTerminating = 800,
    }
}
