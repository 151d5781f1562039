using System;

namespace Agent.Common
{
    /// <summary>
    /// The capture buttons of an intraoral camera.
    /// </summary>
    public interface ICameraButton
    {
        event EventHandler ButtonOne;

        event EventHandler ButtonTwo;

        void Initialize(string captureDevice);

        void Close();
    }
}
