using System;

namespace Acquisition_Agent.CameraButtons;

/// <summary>
/// A camera's capture buttons. Initialize starts watching the buttons of the named capture device;
/// a press raises ButtonOne or ButtonTwo; Close stops watching.
/// </summary>
public interface ICameraButton
{
    event EventHandler ButtonOne;
    event EventHandler ButtonTwo;

    void Initialize(string captureDevice);
    void Close();
}
