/*
 * Reads the still button through a kernel driver and turns press durations into ButtonOne or
 * ButtonTwo. Initialize opens the driver's device. A background task then blocks in
 * DeviceIoControl, waiting for one-byte events. A 1 records the press time and a 0 measures how
 * long the button was held. Results are passed back through Progress to the context that called
 * Initialize. Close cancels the token, aborts the pending wait and closes the handle, which ends
 * the loop.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Acquisition_Agent.Win32;
using Agent.Common;

namespace Acquisition_Agent.CameraButtons;

/// <summary>
/// Allows for access to the still button on compatible cameras using the GalneZo still button driver.
/// </summary>
public class StillPin : ICameraButton
{
    /// <summary>
    /// Hold time in milliseconds at which a press becomes ButtonTwo instead of ButtonOne.
    /// </summary>
    private const int ButtonTwoThreshold = 600;
    /// <summary>
    /// Starts invalid so Close does nothing to the handle if Initialize never opened the device.
    /// </summary>
    private IntPtr _handle = INVALID_HANDLE_VALUE;
    private CancellationTokenSource _cts;
    private static readonly IntPtr INVALID_HANDLE_VALUE = new(-1);

    private const uint FILE_DEVICE_UNKNOWN = 0x00000022;
    private const uint FILE_DEVICE_HAL = 0x00000101;
    private const uint FILE_DEVICE_CONSOLE = 0x00000102;
    private const uint FILE_DEVICE_PSL = 0x00000103;
    private const uint METHOD_BUFFERED = 0;
    private const uint METHOD_IN_DIRECT = 1;
    private const uint METHOD_OUT_DIRECT = 2;
    private const uint METHOD_NEITHER = 3;
    private const uint FILE_ANY_ACCESS = 0;
    private const uint FILE_READ_ACCESS = 0x0001;
    private const uint FILE_WRITE_ACCESS = 0x0002;

    /// <summary>
    /// Built with the Windows CTL_CODE layout: device type in the high 16 bits, access at bit 14,
    /// function from bit 2 and the transfer method in the low two bits.
    /// </summary>
    private readonly uint IOCTL_GALNEZO_WAIT_EVENT = CTL_CODE(FILE_DEVICE_UNKNOWN, 0x5000, METHOD_BUFFERED,
        FILE_READ_ACCESS);

    #region ICameraButton Members

    public event EventHandler ButtonOne;
    public event EventHandler ButtonTwo;

    /// <summary>
    /// Initializes all required data structures.
    /// </summary>
    /// <param name="captureDevice">The name of the capture device that the StillPin is associated with.</param>
    public void Initialize(string captureDevice)
    {
        // On failure the handle stays invalid and no background task is started.
        _handle = Kernel32.CreateFile("\\\\.\\GalneZoFilterDriver", FileAccess.ReadWrite, FileShare.ReadWrite,
            IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
        if (_handle == INVALID_HANDLE_VALUE)
        {
            Program.Logger.LogWarning("Still Pin could not be accessed.");
            return;
        }

        _cts = new CancellationTokenSource();

        // Must dispatch back to main thread for button events
        IProgress<bool> buttonProgress = new Progress<bool>(
            isButtonOne =>
            {
                // Runs on the synchronization context captured when the Progress was created, so
                // the events are raised there rather than on the polling task.
                if (isButtonOne)
                {
                    ButtonOne?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    ButtonTwo?.Invoke(this, EventArgs.Empty);
                }
            });

        Task.Run(() =>
        {
            const int BufferSize = 1;
            var buffer = IntPtr.Zero;
            try
            {
                buffer = Marshal.AllocHGlobal(BufferSize);

                var startTime = DateTime.MinValue;
                while (!_cts.IsCancellationRequested)
                {
                    // Blocks until the driver reports an event. When the call fails, including
                    // when Close aborts it with CancelIoEx, the loop ends.
                    if (!Kernel32.DeviceIoControl(_handle, IOCTL_GALNEZO_WAIT_EVENT, IntPtr.Zero, 0, buffer,
                            BufferSize,
                            out var bytesReturned, IntPtr.Zero))
                    {
                        break;
                    }

                    var returnBuffer = new byte[bytesReturned];
                    Marshal.Copy(buffer, returnBuffer, 0, (int)bytesReturned);
                    // Replies of any other length or byte value are ignored.
                    if (returnBuffer.Length == BufferSize && returnBuffer[0] == 1)
                    {
                        startTime = DateTime.Now;
                    }
                    else if (returnBuffer.Length == BufferSize && returnBuffer[0] == 0)
                    {
                        // Example: a button held for 200 ms gives ButtonOne, and one held for 800
                        // ms gives ButtonTwo. A release with no recorded press measures from
                        // DateTime.MinValue and so gives ButtonTwo.
                        var isButtonOne = DateTime.Now - startTime < TimeSpan.FromMilliseconds(ButtonTwoThreshold);
                        buttonProgress.Report(isButtonOne);
                    }
                }

                // Turns a loop exit caused by Close into a cancelled task. An exit from a driver
                // failure without cancellation completes normally and logs nothing.
                _cts.Token.ThrowIfCancellationRequested();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }, _cts.Token).ContinueWith(task =>
        {
            // The token source is released only after the task ends, so Close can still call
            // Cancel on it while the loop runs.
            _cts.Dispose();
            _cts = null;
            if (task.IsCanceled)
            {
                Program.Logger.LogInfo("Still pin task cancelled.");
                return;
            }

            if (task.IsFaulted)
            {
                Program.Logger.LogError("Still pin task faulted.");
                Program.Logger.LogError(task.Exception);
            }
        });
    }

    /// <summary>
    /// Releases the StillPin device.
    /// </summary>
    public void Close()
    {
        _cts?.Cancel();
        if (_handle != INVALID_HANDLE_VALUE)
        {
            // Cancelling the token alone cannot wake the blocked DeviceIoControl, so the pending
            // request is aborted before the handle is closed.
            Kernel32.CancelIoEx(_handle, IntPtr.Zero);
            Kernel32.CloseHandle(_handle);
            // Resetting the handle makes a second Close skip the native calls.
            _handle = INVALID_HANDLE_VALUE;
        }
    }

    #endregion

    private static uint CTL_CODE(uint DeviceType, uint Function, uint Method,
        uint Access) => DeviceType << 16 | Access << 14 | Function << 2 | Method;
}
