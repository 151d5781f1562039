/*
 * Polls a Sopro camera's touch button every 50 ms and maps presses to two events. A single press
 * raises ButtonOne once a one-second timer expires. A second press before then stops that timer
 * and raises ButtonTwo instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Agent.Common;

namespace Acquisition_Agent.CameraButtons;

/// <summary>
/// Allows access to the button on Sopro cameras.
/// </summary>
public class Sopro : ICameraButton
{
    private readonly Timer _timer = new() { Interval = 50 };
    private readonly Timer _downTimer = new() { Interval = 1000 };
    private string _captureDevice;
    private bool _buttonDown;

    [DllImport("SoproTouch.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern int fnSoproTouch([MarshalAs(UnmanagedType.LPStr)] string lpDevice);

    public event EventHandler ButtonOne;
    public event EventHandler ButtonTwo;

    public void Initialize(string captureDevice)
    {
        // No device check happens here; the stored name is passed to the native call on every
        // poll.
        _captureDevice = captureDevice;
        _timer.Tick += TimerTick;
        _downTimer.Tick += DownTimerTick;
        _timer.Start();
    }

    public void Close()
    {
        _timer.Stop();
        _downTimer.Stop();
    }

    private void TimerTick(object sender, EventArgs e)
    {
        const int NoData = 0;

        // A zero return is treated as the button being held; any other value counts as released.
        if (fnSoproTouch(_captureDevice) == NoData)
        {
            if (!_buttonDown)
            {
                _buttonDown = true;
                if (_downTimer.Enabled)
                {
                    _downTimer.Stop();
                    // Example: two presses 400 ms apart raise only ButtonTwo, while a lone press
                    // raises ButtonOne one second after it began.
                    ButtonTwo?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _downTimer.Start();
                }
            }
        }
        else if (_buttonDown)
        {
            _buttonDown = false;
        }
    }

    private void DownTimerTick(object sender, EventArgs e)
    {
        _downTimer.Stop();
        ButtonOne?.Invoke(this, EventArgs.Empty);
    }
}
