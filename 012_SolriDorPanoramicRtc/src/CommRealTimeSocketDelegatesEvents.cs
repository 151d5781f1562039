using System;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.Rtc
{
    /// <summary>
    /// Delegate called with the data that has been read or written (depending upon context).
    /// </summary>
    /// <param name="data">The data that was transferred by the I/O call that generated this event</param>
    public delegate void CommRealTimeSocketEventType(byte[] data);

    /// <summary>
    /// Delegate called when an error occurred while reading or writing (depending upon context).
    /// </summary>
    public delegate void CommRealTimeSocketTimeoutType(RealTimeError errorCode);

    /// <summary>
    /// Delegate called when the real-time communication has terminated.
    /// </summary>
    public delegate void CommRealTimeTerminatedType();
}
