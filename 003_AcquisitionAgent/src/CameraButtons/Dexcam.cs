using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Agent.Common;

namespace Acquisition_Agent.CameraButtons;

/// <summary>
/// Reads the button state from a register through the EM2820 interface: a short press gives button
/// one on release, and holding 500 ms gives button two while still down.
/// </summary>
public class Dexcam : ICameraButton
{
    private readonly Timer _timer = new() { Interval = 50 };

    private bool _buttonDown;
    private DateTime _downTime = DateTime.MinValue;

    [DllImport("EM2820.dll")]
    private static extern int OpenBDAInterface([MarshalAs(UnmanagedType.LPStr)] string deviceName);

    [DllImport("EM2820.dll")]
    private static extern void CloseBDAInterface();

    [DllImport("EM2820.dll")]
    private static extern int ReadRegister(uint index, uint count, ref uint value);

    [DllImport("EM2820.dll")]
    private static extern int SetRegister(uint index, uint count, uint value);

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
    /// Opens the Dexcam device.
    /// </summary>
    /// <param name="captureDevice"></param>
    public void Initialize(string captureDevice)
    {
        // The interface returns 1 on success. Polling starts only then, but Close always calls
        // CloseBDAInterface.
        if (OpenBDAInterface(captureDevice) == 1)
        {
            Program.Logger.LogInfo("DEXcam interface opened.");
            _timer.Tick += TimerTick;
            _timer.Start();
        }
        else
        {
            Program.Logger.LogWarning($"DEXcam interface could not be opened for: {captureDevice}");
        }
    }

    /// <summary>
    /// Closes the Dexcam device.
    /// </summary>
    public void Close()
    {
        _timer.Stop();
        CloseBDAInterface();
    }

    #endregion

    private void TimerTick(object sender, EventArgs e)
    {
        const uint ChangeRegister = 0x09;
        const uint RegisterCount = 1;
        // The register bit is clear while the button is pressed and set when released.
        const uint ReadRegisterFlag = 0x8;
        const uint SetRegisterValue = 0xfffffff7;

        uint registerValue = 0;

        if (ReadRegister(ChangeRegister, RegisterCount, ref registerValue) != 1)
        {
            return;
        }

        // Button pressed
        if ((registerValue & ReadRegisterFlag) == 0)
        {
            if (_buttonDown)
            {
                // Holding the button past 500 ms raises button two once, while the button is still
                // held.
                if (DateTime.Now - _downTime >= TimeSpan.FromMilliseconds(500))
                {
                    // Indicate that button two has been pressed.
                    ButtonTwo?.Invoke(this, EventArgs.Empty);
                    // MaxValue is a marker: it stops button two from repeating on later ticks and
                    // stops button one on release.
                    _downTime = DateTime.MaxValue;
                }
            }
            else
            {
                // Track when the button is initially pressed.
                _buttonDown = true;
                _downTime = DateTime.Now;

                // Clear the button bit in the register.
                registerValue &= SetRegisterValue;
                // Writes the register back with the button bit cleared. A failed write is ignored.
                _ = SetRegister(ChangeRegister, RegisterCount, registerValue);
            }
        }
        // Button released
        else if ((registerValue & ReadRegisterFlag) != 0)
        {
            if (_buttonDown)
            {
                _buttonDown = false;

                if (_downTime != DateTime.MaxValue)
                {
                    ButtonOne?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
