/*
 * Polls a joystick every 50 ms and raises ButtonOne or ButtonTwo once on each new press of the
 * matching button. Initialize reads the joystick number from the agent settings and test-reads it.
 * Polling starts only if devices exist and that read succeeds. A held button is reported once,
 * because each button keeps a flag that is set on press and cleared on release.
 */
using System;
using System.Windows.Forms;
using Acquisition_Agent.Win32;
using Agent.Common;

namespace Acquisition_Agent.CameraButtons;

public class Joystick : ICameraButton
{
    private readonly Timer _timer = new() { Interval = 50 };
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
        // With no joystick devices, or a failed test read below, the timer never starts and Close
        // only stops an idle timer.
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
        _timer.Start();
    }

    /// <summary>
    /// Stops polling the joystick device.
    /// </summary>
    public void Close() => _timer.Stop();

    #endregion

    private void TimerTick(object sender, EventArgs e)
    {
        var joyInfo = new WinMM.JOYINFO();
        // joyGetPos returns zero on success; any other result ends polling.
        if (WinMM.joyGetPos(_joyNum, ref joyInfo) == 0)
        {
            if ((joyInfo.wButtons & WinMM.JOY_BUTTON1) != 0)
            {
                if (!_buttonOneDown)
                {
                    _buttonOneDown = true;
                    // Fires immediately on the press edge, with no delay and no double-press
                    // detection, unlike the timer-based button classes.
                    ButtonOne?.Invoke(this, EventArgs.Empty);
                }
            }
            else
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
            // After a failed read the timer stays stopped; nothing in this class restarts it.
            _timer.Stop();
        }
    }
}
