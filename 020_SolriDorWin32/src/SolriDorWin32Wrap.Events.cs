using System;
using System.Threading;
using System.Runtime.InteropServices;

using SolriDor.Filters;

namespace SolriDor.Win32
{
    /// <summary>
    /// What the int-returning calls report in DeviceServiceStatus.ErrorCode besides the library's
    /// own MelraviaLibraryErrorCode values, which are -10 and below, so the two never meet.
    /// </summary>
    public enum DeviceServiceErrorCodes
    {
        DS_ERROR_NONE = 0,
        DS_ERROR = -1,
        DS_NULL_CLASS_PTR = -2,
        DS_NULL_DEVICE_PTR = -3,
        DS_NO_DEVICES_FOUND = -4,
        DS_CRT_EXCEPTION = -5,
        DS_PARAM_IMAGE_TEST_EXC = -6,
        DS_PARAM_IMAGE_DEPTH_EXC = -7
    }

    /// <summary>
    /// DeviceInfo.ArmRequired: whether the user arms the sensor before each capture (PAN does not).
    /// </summary>
    public enum ArmRequire
    {
        ARM_NO_ACTION = 0,
        ARM_PRESS = 1
    }

    /// <summary>
    /// Unmanaged block shared with the native host. The host puts the address of its
    /// DeviceCallback function in CBPtr; while CBPtr is nonzero the counters are kept and the
    /// function is called after each device message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CallbackHelper
    {
        public long CBPtr;
        public int IsCaptured;
        public int HasDeviceError;
        public int DeviceError;
        public int NumberOfMessages;
        public int AutoCaptureEnd;
        public int AutoCaptureMode;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void DeviceCallback(CallbackHelper* callback);

    public unsafe partial class SolriDorWin32Wrap
    {
        /// <summary>
        /// Both gates start open; each timer reopens its gate once, COMMAND_TIMEOUT or
        /// STORE_TIMEOUT after a call has armed it.
        /// </summary>
        public SolriDorWin32Wrap()
        {
            StatusSyncFlag = new ManualResetEvent(false);
            InfoSyncFlag = new ManualResetEvent(false);
            ImageLock = new Object();

            CommandTimeout = new AutoResetEvent(true);
            StoreTimeout = new AutoResetEvent(true);
            DeviceCommandTimer = new System.Threading.Timer(state => Reopen(CommandTimeout), null, Timeout.Infinite, Timeout.Infinite);
            StoreImageTimer = new System.Threading.Timer(state => Reopen(StoreTimeout), null, Timeout.Infinite, Timeout.Infinite);

            Callback = (CallbackHelper*)Marshal.AllocHGlobal(sizeof(CallbackHelper));
            *Callback = new CallbackHelper();

            Status.Reset();
            Info.Reset();
            AcquiredImage.Reset();
            StoredImage.Reset();
        }

        private static void Reopen(EventWaitHandle gate)
        {
            try
            {
                gate.Set();
            }
            catch (ObjectDisposedException)
            {
                // The wrapper was disposed while the timer was due.
            }
        }

        private static void DestroyCallback(CallbackHelper* callback)
        {
            *callback = new CallbackHelper();
        }

        private static void delete(CallbackHelper* callback)
        {
            Marshal.FreeHGlobal((IntPtr)callback);
        }

        /// <summary>
        /// Library messages: status and parameter replies fill Status and Info and release the
        /// call waiting on StatusSyncFlag or InfoSyncFlag; a completed image is copied into
        /// AcquiredImage under ImageLock.
        /// </summary>
        private void OnDeviceMessage(object sender, DeviceMessageArgs args)
        {
            DeviceMessage message = (args != null) ? args.SrvMessage : null;
            if (message == null)
            {
                return;
            }

            bool callback = Callback != null && Callback->CBPtr != 0;
            try
            {
                Status.Command = message.Command;
                Status.DeviceStatus = message.Status;

                if (!message.IsCorrect)
                {
                    Status.ErrorDescription = message.Text;
                    if (callback)
                    {
                        Callback->HasDeviceError = 1;
                        Callback->DeviceError = (int)message.Status;
                    }
                }

                if (message.IsImage)
                {
                    if (message.IsImageCompleted && message.PdsImage != null)
                    {
                        StoreImage(message.PdsImage.FilterImage);
                        if (callback)
                        {
                            Callback->IsCaptured = 1;
                        }
                    }
                }
                else if (message.Command == "GETPARAM")
                {
                    StoreParameter(message.ParamName, message.ParamValue);
                    InfoSyncFlag.Set();
                }
                else if (message.Command == "STATUS" || message.Command == "HEARTBEAT")
                {
                    StatusSyncFlag.Set();
                }

                if (callback)
                {
                    Callback->NumberOfMessages++;
                    DeviceCallback host = (DeviceCallback)Marshal.GetDelegateForFunctionPointer((IntPtr)Callback->CBPtr, typeof(DeviceCallback));
                    host(Callback);
                }
            }
            catch (Exception e)
            {
                Status.ExceptionDescription = e.Message;
            }
        }

        /// <summary>
        /// Copies the pixels, without the PFImage header, into the buffer SelectDevice allocated,
        /// or into a new one when that is missing or smaller than the image.
        /// </summary>
        private void StoreImage(PFImage image)
        {
            lock (ImageLock)
            {
                uint size = (uint)image.Size.H * image.NumLineDWords * 4;
                if (AcquiredImage.Data == null || AcquiredImage.Data.Length < size)
                {
                    AcquiredImage.InitializeData(size);
                }
                Array.Copy(image.Pixels, (int)image.HeaderLength, AcquiredImage.Data, 0, (int)size);

                AcquiredImage.Width = image.Size.W;
                AcquiredImage.Height = image.Size.H;
                AcquiredImage.LineNumberOfDWords = image.NumLineDWords;
                AcquiredImage.NumberOfBitsPerPixel = image.NumBitsPerPixel;
                AcquiredImage.ActualDataSize = size;
            }
        }

        private void StoreParameter(string name, string value)
        {
            switch ((name ?? "").ToUpper())
            {
                case "SERIALNUM":
                case "SERIALNUMBER":
                    Info.SerialNumber = value;
                    break;
                case "SENSORTYPE":
                    Info.SensorType = value;
                    break;
                case "PROJECTION":
                    Info.ProjectionType = value;
                    break;
                case "KV":
                    Info.Voltage = value;
                    break;
                case "MA":
                    Info.Current = value;
                    break;
                case "HOSTID":
                    Info.HostID = value;
                    break;
                case "HOSTIP":
                    Info.HostIP = value;
                    break;
                case "NETMASK":
                    Info.NetMask = value;
                    break;
                case "GATEWAY":
                    Info.Gateway = value;
                    break;
                case "HARDWAREVERSION":
                    Info.HardwareVersion = value;
                    break;
                case "FIRMWAREVERSION":
                    Info.FirmwareVersion = value;
                    break;
            }
        }
    }
}
