// Missing part of the TWAIN client, written from PTwain's handlers: what the notes and zoom
// windows report to PTwain (closing, or the notes typed in).
using System;

namespace Melravia.TwainClient
{
    public delegate void InComingTwainEventHandler(object sender, TwainEventArgs args);

    public class TwainEventArgs : EventArgs
    {
        /// <summary>True when the window closes; the other fields are then not used.</summary>
        public bool Closing;

        public string PatientName = "";
        public string ClinicName = "";
        public string kV = "";
        public string mA = "";
        public string mS = "";
        public string Projection = "";

        public TwainEventArgs(bool closing)
        {
            Closing = closing;
        }
    }
}
