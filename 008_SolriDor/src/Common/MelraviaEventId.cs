// Missing part of SolriDor.Common, written from its callers in part 013: the event ids of the
// sensor controller session's trace lines.
namespace SolriDor.Common
{
    /// <summary>Event ids passed to TraceSource.TraceEvent.</summary>
    public enum MelraviaEventId
    {
        SessionHeaderEmpty = 1000,
        SessionHeaderNoIdLine,
        SessionHeaderIdNotFirst,
        SessionHeaderNoCmdLine,
        SessionHeaderCmdNotSecond,
        SessionHeaderNoLenLine,
        SessionHeaderLenNotThird,
        SessionSocketError,
        SessionSecurityError,
        SessionInternalError,
        SessionOpenFailed,
        SessionClosed,
        SessionClosedExcecptionThrown,
        SessionCCExceptionThrown,
        SessionPingFailed,
        HeartbeatListenerStarted,
        HeartbeatException,
        HeartbeatUnhandledException,
    }
}
