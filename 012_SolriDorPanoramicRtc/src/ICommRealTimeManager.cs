/*
 * Contract for a real-time communication manager: start, stop with a wait handle, two byte buffers
 * and a termination callback.
 */
using System.Threading;

namespace SolriDor.Panoramic.Rtc
{
    /// <summary>
    /// Interface to bind RTC events
    /// </summary>
    public interface ICommRealTimeManager
    {
        void RunManager();
        void TerminateManager(ManualResetEvent terminationDoneEvent);

        byte[] GetRTCCommBuffer();
        byte[] GetSTMCommBuffer();

        /// <summary>
        /// Write-only property, so callers can set the termination callback but cannot read it
        /// back.
        /// </summary>
        CommRealTimeTerminatedType TerminationNotificationHandler { set; }
    }
}
