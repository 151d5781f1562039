/*
 * Polls a joystick every 50 ms and turns its two buttons into ButtonOne and ButtonTwo events.
 * Button one is debounced by a 500 ms timer. A single press raises ButtonOne when that timer
 * expires. A second press within the window stops the timer and raises ButtonTwo instead. Button
 * two raises ButtonTwo at once on each new press.
 */
using System;
using System.Windows.Forms;
using Acquisition_Agent.Win32;
using Agent.Common;

namespace Acquisition_Agent.CameraButtons;

public class DigiDoc : ICameraButton
{
    private readonly Timer _timer = new() { Interval = 50 };
    /// <summary>
    /// Runs only between a first button-one press and either its expiry or a second press.
    /// </summary>
    private readonly Timer _downTimer = new() { Interval = 500 };
    /// <summary>
    /// Edge flags set on press and cleared on release, so a held button counts once rather than on
    /// every poll.
    /// </summary>
    private bool _buttonOneDown;
    private bool _buttonTwoDown;
    private int _joyNum;

    #region ICameraButton Members

    /// <summary>
    /// Event which fires when button one is pressed and certain conditions have been met.
    /// </summary>
    public event EventHandler ButtonOne;

    /// <summary>
    /// Event which fires when button two is pressed.
    /// </summary>
    public event EventHandler ButtonTwo;

    /// <summary>
    /// Starts polling the joystick device.
    /// </summary>
    /// <param name="captureDevice"></param>
    public void Initialize(string captureDevice)
    {
        // Initialize checks for devices and test-reads the configured joystick once. On either
        // failure it returns without starting a timer, so no events are ever raised.
        if (WinMM.joyGetNumDevs() == 0)
        {
            Program.Logger.LogWarning("No joystick devices were found.");
            return;
        }

        _joyNum = AgentSettings.JoyNum;

        var joyInfo = new WinMM.JOYINFO();
        if (WinMM.joyGetPos(_joyNum, ref joyInfo) != 0)
        {
            Program.Logger.LogWarning($"Could not access joystick: {_joyNum}");
            return;
        }

        _timer.Tick += TimerTick;
        _downTimer.Tick += DownTimerTick;
        _timer.Start();
    }

    /// <summary>
    /// Stops polling the joystick device.
    /// </summary>
    public void Close()
    {
        _timer.Stop();
        _downTimer.Stop();
    }

    #endregion

    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, so both events are raised there.
    /// </summary>
    private void TimerTick(object sender, EventArgs e)
    {
        var joyInfo = new WinMM.JOYINFO();
        if (WinMM.joyGetPos(_joyNum, ref joyInfo) == 0)
        {
            if ((joyInfo.wButtons & WinMM.JOY_BUTTON1) != 0)
            {
                if (!_buttonOneDown)
                {
                    _buttonOneDown = true;
                    // Example: a press at 0 ms, a release, then another press at 300 ms finds the
                    // timer still running, so ButtonTwo fires and ButtonOne never does.
                    if (_downTimer.Enabled)
                    {
                        _downTimer.Stop();
                        ButtonTwo?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        _downTimer.Start();
                    }
                }
            }
            else if (_buttonOneDown)
            {
                _buttonOneDown = false;
            }

            if ((joyInfo.wButtons & WinMM.JOY_BUTTON2) != 0)
            {
                if (!_buttonTwoDown)
                {
                    _buttonTwoDown = true;
                    ButtonTwo?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                _buttonTwoDown = false;
            }
        }
        else
        {
            Program.Logger.LogWarning($"Could not access joystick: {_joyNum}");
            // A failed read stops polling for good. A down timer that is already running still
            // fires its pending ButtonOne.
            _timer.Stop();
        }
    }

    private void DownTimerTick(object sender, EventArgs e)
    {
        _downTimer.Stop();
        ButtonOne?.Invoke(this, EventArgs.Empty);
    }
}
