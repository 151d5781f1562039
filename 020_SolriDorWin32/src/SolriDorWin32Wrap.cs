/*
 * Wraps a MelraviaLibrary client in an int-returning API. Each public call returns DS_ERROR_NONE
 * or DS_ERROR and leaves the detailed code and any exception message in Status. Device commands
 * pass one at a time through the CommandTimeout auto-reset event. A successful command arms the
 * one-shot DeviceCommandTimer rather than signalling the event, while failure paths signal it
 * again themselves. Queries reset StatusSyncFlag or InfoSyncFlag, send, then wait at most
 * SYNC_TIMEOUT ms for it. Initialize must succeed first, and SelectDevice sizes the image buffers
 * and fills Info before the per-device commands, while CleanUpObjects, reached through Dispose,
 * releases everything.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using SolriDor.Filters;

namespace SolriDor.Win32
{
    public unsafe partial class SolriDorWin32Wrap : IDisposable
    {
        /**********************************/
        /*        Device Information      */
        /**********************************/
        private MelraviaLibrary DS_Client;
        /// <summary>
        /// Holds the initialization flag, device list, last error code and last exception message
        /// that every public method reports through; callers read it via GetStatus.
        /// </summary>
        private DeviceServiceStatus Status;
        /// <summary>
        /// Filled by SelectDevice and GetDeviceInfo with the current device's limits, identity,
        /// sensor type and arm requirement; GetDeviceParameter clears its parameter fields before
        /// each request.
        /// </summary>
        private DeviceInfo Info;
        /// <summary>
        /// Working image buffer sized to MaxBufferSize by SelectDevice; ResetImageInfo clears its
        /// dimensions and CleanUpObjects drops its buffer.
        /// </summary>
        private Image AcquiredImage;
        /// <summary>
        /// Copy of AcquiredImage made by StoreAcquiredImage under ImageLock and exposed through
        /// GetStoredImage.
        /// </summary>
        private Image StoredImage;

        public DeviceServiceStatus GetStatus { get { return Status; } }
        public DeviceInfo GetInfo { get { return Info; } }

        /**********************************/
        /*     End User Device Management */
        /**********************************/
        private CallbackHelper* Callback;

        /// <summary>
        /// Exposes the raw unmanaged pointer itself; CleanUpObjects destroys and deletes the
        /// structure it points to, so a copy kept by a caller is not valid after Dispose.
        /// </summary>
        public CallbackHelper* GetCallback { get { return Callback; } }

        public Image GetStoredImage { get { return StoredImage; } }
        /**********************************/
        /*     Internal Use Only          */
        /**********************************/
        private const int SYNC_TIMEOUT = 3000;

        /// <summary>
        /// StatusSyncFlag is reset before SendStatus and waited on for up to SYNC_TIMEOUT (3000
        /// ms); InfoSyncFlag plays the same role for parameter requests. A wait that times out is
        /// not treated as an error anywhere here.
        /// </summary>
        private ManualResetEvent StatusSyncFlag;
        private ManualResetEvent InfoSyncFlag;
        /// <summary>
        /// Guards the copy from AcquiredImage into StoredImage, including any reallocation of
        /// StoredImage's buffer.
        /// </summary>
        private Object ImageLock;

        /// <summary>
        /// Milliseconds StoreImageTimer is armed for after each successful store.
        /// </summary>
        private const int STORE_TIMEOUT = 500;
        private System.Threading.Timer StoreImageTimer;
        /// <summary>
        /// Auto-reset gate that StoreAcquiredImage waits on before copying, so only one store
        /// passes per signal; its exception path signals it again.
        /// </summary>
        private System.Threading.AutoResetEvent StoreTimeout;

        /// <summary>
        /// Milliseconds DeviceCommandTimer is armed for after each successful command; a capture
        /// sent now sets the timer to fire once, 2000 ms later.
        /// </summary>
        private const int COMMAND_TIMEOUT = 2000;
        private System.Threading.Timer DeviceCommandTimer;
        /// <summary>
        /// Auto-reset gate that serializes device commands: WaitOne blocks until it is signalled
        /// and then resets it, letting exactly one caller through per signal.
        /// </summary>
        private System.Threading.AutoResetEvent CommandTimeout;

        /// <summary>
        /// Runs the same cleanup as Dispose, without suppressing finalization.
        /// </summary>
        private void ReleaseObjects()
        {
            CleanUpObjects();
        }

        /// <summary>
        /// Tears down in the order library, callback structure, timers, wait handles, then resets
        /// Status, Info and both images. Only DS_Client and Callback are nulled, so a second call
        /// disposes the same timers and handles again, which Timer and WaitHandle tolerate.
        /// </summary>
        private void CleanUpObjects()
        {
            //** Clean up the library + SDK
            if (DS_Client != null)
            {
                DS_Client.Dispose();
                // With DS_Client null, every device-command method fails with DS_NULL_CLASS_PTR
                // from here on.
                DS_Client = null;
            }

            //** Clean up the modified SDK
            if (Callback != null)
            {
                // DestroyCallback runs before delete. Nulling Callback afterwards makes a later
                // cleanup skip this block and makes SelectDevice skip its reset of the callback
                // fields.
                DestroyCallback(Callback);
                delete(Callback);

                Callback = null;
            }

            //** Clean up the timers
            if (StoreImageTimer != null)
            {
                StoreImageTimer.Dispose();
            }

            if (DeviceCommandTimer != null)
            {
                DeviceCommandTimer.Dispose();
            }

            //** Clean up the sync and accessor objects
            if (StatusSyncFlag != null)
            {
                // Close and Dispose release the same wait handle; the second call has no further
                // effect.
                StatusSyncFlag.Close();
                StatusSyncFlag.Dispose();
            }

            if (InfoSyncFlag != null)
            {
                InfoSyncFlag.Close();
                InfoSyncFlag.Dispose();
            }

            if (StoreTimeout != null)
            {
                StoreTimeout.Close();
                StoreTimeout.Dispose();
            }

            if (CommandTimeout != null)
            {
                CommandTimeout.Close();
                CommandTimeout.Dispose();
            }


            //** Clean up the objects
            Status.Reset();

            // Resets both the identity fields and the parameter fields, whereas GetDeviceParameter
            // clears only the parameters.
            Info.ResetInfo();
            Info.ResetParameters();

            // Dropping Data releases the MaxBufferSize buffers, and SelectDevice allocates fresh
            // ones; ResetImageInfo, by contrast, keeps the buffers and clears only the dimensions.
            AcquiredImage.Data = null;
            AcquiredImage.Width = 0;
            AcquiredImage.Height = 0;
            AcquiredImage.LineNumberOfDWords = 0;
            AcquiredImage.NumberOfBitsPerPixel = 0;
            AcquiredImage.ActualDataSize = 0;

            StoredImage.Data = null;
            StoredImage.Width = 0;
            StoredImage.Height = 0;
            StoredImage.LineNumberOfDWords = 0;
            StoredImage.NumberOfBitsPerPixel = 0;
            StoredImage.ActualDataSize = 0;

            // Call the garbage collector
            GC.Collect();
        }

        /// <summary>
        /// The disposing flag is not consulted; both kinds of call run the same CleanUpObjects.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            CleanUpObjects();
        }

        /// <summary>
        /// Calling this again after IsInitialized is set returns DS_ERROR_NONE without creating a
        /// second library. On success it routes the library's message event to OnDeviceMessage. If
        /// the constructor throws, the message goes to ExceptionDescription, the code becomes
        /// DS_NULL_CLASS_PTR, and the return is DS_ERROR.
        /// </summary>
        public int Initialize()
        {
            //** First test the class pointers
            if (Status.IsInitialized == true)
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
            }

            //** Now allocate the DLL class
            try
            {
                DS_Client = new MelraviaLibrary();
                if (DS_Client != null)
                {
                    DS_Client.SendDeviceMessageEvent += new EventHandler<DeviceMessageArgs>(OnDeviceMessage);

                    Status.IsInitialized = true;
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                }
            }
            catch (Exception e)
            {
                Status.ExceptionDescription = e.Message;
                DS_Client = null;
            }

            Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Rebuilds Status.Devices from scratch. The list is reset and reinitialized, the library
        /// fills it through the ref argument, and then SetDevicesPtrs runs on the filled list. The
        /// call succeeds only when NumberOfDevices is at least 1; with zero devices the code is
        /// DS_NO_DEVICES_FOUND and the return is DS_ERROR.
        /// </summary>
        public int GetAllDevices()
        {
            if (DS_Client != null)
            {
                try
                {
                    Status.ResetDevices();
                    Status.InitializeDevices();

                    DS_Client.LoadDeviceNamesList(ref Status.Devices);
                    Status.SetDevicesPtrs();

                    if (Status.NumberOfDevices >= 1)
                    {
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    else
                    {
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NO_DEVICES_FOUND;
                    }
                }
                catch (Exception e)
                {
                    Status.ExceptionDescription = e.Message;
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Takes the command gate and asks the library to open Device. On SUCCESS it reinitializes
        /// Info and both images, allocates their buffers, arms the command timer and refreshes Info
        /// through GetDeviceInfo. A library failure releases the gate and stores the library's own
        /// error value in Status.ErrorCode.
        /// </summary>
        public int SelectDevice(String Device, Resolution ImageResolution)
        {
            if (DS_Client != null)
            {
                try
                {
                    // Waits with no timeout, so this call blocks for as long as another command
                    // holds the gate.
                    CommandTimeout.WaitOne();

                    MelraviaLibraryErrorCode error = DS_Client.SelectDevice(Device);

                    if (error == MelraviaLibraryErrorCode.SUCCESS)
                    {
                        Info.Reset();
                        Info.MaxBufferSize = DS_Client.MAX_BUFFERSIZE;

                        AcquiredImage.Reset();
                        StoredImage.Reset();

                        // Each buffer is MAX_BUFFERSIZE bytes, replacing any earlier allocation.
                        AcquiredImage.Data = new Byte[Info.MaxBufferSize];
                        StoredImage.Data = new Byte[Info.MaxBufferSize];

                        // The flag and counter fields of the callback structure are zeroed only
                        // when the structure exists and its CBPtr is nonzero.
                        if (Callback != null && Callback->CBPtr != 0)
                        {
                            Callback->IsCaptured = 0;
                            Callback->HasDeviceError = 0;
                            Callback->DeviceError = 0;
                            Callback->NumberOfMessages = 0;
                            Callback->AutoCaptureEnd = 0;
                            Callback->AutoCaptureMode = 0;
                        }

                        // Due in COMMAND_TIMEOUT ms with period Timeout.Infinite, so the timer
                        // fires once for this command rather than repeatedly.
                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        GetDeviceInfo();
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    else
                    {
                        // The gate is signalled here because the timer is not armed on this path.
                        CommandTimeout.Set();

                        Status.ErrorCode = (int)error;
                    }
                }
                catch (Exception e)
                {
                    CommandTimeout.Set();

                    Status.ExceptionDescription = e.Message;
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// The library's close result goes into Status.ErrorCode, but the method returns
        /// DS_ERROR_NONE whatever that result is. Command is cleared and DeviceStatus set to
        /// NOT_CONNECTED in either case.
        /// </summary>
        public int CloseCurrentDevice()
        {
            if (DS_Client != null)
            {
                try
                {
                    CommandTimeout.WaitOne();

                    Status.ErrorCode = (int)DS_Client.CurrentDeviceClose();
                    Status.Command = "";
                    Status.DeviceStatus = DeviceStatusType.NOT_CONNECTED;

                    DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                    return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                }
                catch (Exception e)
                {
                    CommandTimeout.Set();

                    Status.ExceptionDescription = e.Message;
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Copies the limits and identity common to every device, then branches on the Product
        /// string. Product "600" reads the serial number, X-ray timeout and sensor type straight
        /// from the device object. "630", "500"/"DeviceMPSe" and "PAN" instead send parameter
        /// requests and wait on InfoSyncFlag, so this method assigns no serial number for them
        /// itself. An unmatched product gets only the common fields and leaves Status.ErrorCode as
        /// it was.
        /// </summary>
        public int GetDeviceInfo()
        {
            MelraviaLibraryErrorCode result;
            MelraviaLibraryErrorCode ret = MelraviaLibraryErrorCode.SUCCESS;


            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Info.Manufacturer = DS_Client.CurrentDevice.Manufacture;
                        Info.Name = DS_Client.CurrentDevice.Name;
                        Info.Description = DS_Client.CurrentDevice.Description;
                        Info.MaxDepthBytes = DS_Client.MAX_BYTESPERPIXEL;
                        Info.MaxHeight = DS_Client.MAX_HEIGHT;
                        Info.MaxWidth = DS_Client.MAX_WIDTH;
                        Info.MaxBufferSize = DS_Client.MAX_BUFFERSIZE;

                        if (DS_Client.CurrentDevice.Product == "600")
                        {
                            Info.XRayTimeOut = DS_Client.CurrentDevice.XRayTimeout;
                            Info.SerialNumber = DS_Client.CurrentDevice.DeviceSensor.SerialNumber;

                            // CurrentType 1 or 3 maps to "Size 1"; every other value, including 0,
                            // maps to "Size 2".
                            switch (DS_Client.CurrentDevice.DeviceSensor.CurrentType)
                            {
                                case 1:
                                case 3:
                                    {
                                        Info.SensorType = "Size 1";
                                    }
                                    break;

                                default:
                                    {
                                        Info.SensorType = "Size 2";
                                    }
                                    break;
                            }

                            Info.ArmRequired = (int)ArmRequire.ARM_PRESS;

                            Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                        }
                        else if (DS_Client.CurrentDevice.Product == "630")
                        {
                            // Each request is bracketed by Reset and a wait of at most
                            // SYNC_TIMEOUT, so the two requests in this branch can block for up to
                            // 6000 ms in total. A timed-out wait is ignored and the next request
                            // still proceeds.
                            InfoSyncFlag.Reset();
                            result = DS_Client.SendGetParam("SERIALNUM");
                            if (result < MelraviaLibraryErrorCode.SUCCESS)
                            {
                                ret = result;
                            }

                            InfoSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                            InfoSyncFlag.Reset();
                            result = DS_Client.SendGetParam("SENSORTYPE");
                            if (result < ret)
                            {
                                ret = result;
                            }

                            InfoSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                            Info.ArmRequired = (int)ArmRequire.ARM_PRESS;
                        }
                        else if (DS_Client.CurrentDevice.Product == "500" ||
                                 DS_Client.CurrentDevice.Product == "DeviceMPSe")
                        {
                            InfoSyncFlag.Reset();
                            result = DS_Client.SendGetParam("SerialNumber");
                            if (result < MelraviaLibraryErrorCode.SUCCESS)
                            {
                                ret = result;
                            }
                            InfoSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                            Info.ArmRequired = (int)ArmRequire.ARM_PRESS;
                            Info.SensorType = "IO";

                            // Unlike the other branches, the status here is the SerialNumber
                            // request's own result.
                            Status.ErrorCode = (int)result;
                        }
                        else if (DS_Client.CurrentDevice.Product == "PAN")
                        {
                            InfoSyncFlag.Reset();
                            result = DS_Client.SendGetParam("SERIALNUMBER");
                            if (result < MelraviaLibraryErrorCode.SUCCESS)
                            {
                                ret = result;
                            }

                            InfoSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                            Info.SensorType = "PAN";
                            // PAN is the only product here given ARM_NO_ACTION; the others get
                            // ARM_PRESS.
                            Info.ArmRequired = (int)ArmRequire.ARM_NO_ACTION;

                            Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                        }

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Hands this wrapper to ConfigureDevice. The library's result lands in Status.ErrorCode,
        /// while the return is DS_ERROR_NONE whenever no exception is thrown, so callers must read
        /// GetStatus for the real outcome.
        /// </summary>
        public int SetDeviceOptions()
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Status.ErrorCode = (int)DS_Client.ConfigureDevice(this);

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }
            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Polls without blocking: WaitOne(0) takes the gate only if it is already signalled. When
        /// another command holds the gate, nothing is sent, Status keeps its previous values, and
        /// the call still returns DS_ERROR_NONE.
        /// </summary>
        public int GetDeviceStatus()
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        if (CommandTimeout.WaitOne(0) == true)
                        {
                            StatusSyncFlag.Reset();

                            Status.ErrorCode = (int)DS_Client.SendStatus();

                            // Waits up to 3000 ms for StatusSyncFlag; on timeout, Status keeps
                            // whatever was last written to it.
                            StatusSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                            DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);
                        }

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// With ResetImage true, both images' dimensions are zeroed before the capture is sent, and
        /// their buffers are kept. The capture always uses IMAGE_MODE_NORMAL, and the send result
        /// is stored in Status.ErrorCode.
        /// </summary>
        public int StartDeviceCapture(bool ResetImage)
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        if (ResetImage == true)
                        {
                            ResetImageInfo();
                        }

                        Status.ErrorCode = (int)DS_Client.SendCapture(ImageMode.IMAGE_MODE_NORMAL);

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Goes through the same blocking gate as every other command, so a cancel waits behind any
        /// command still holding it.
        /// </summary>
        public int CancelDeviceCapture()
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Status.ErrorCode = (int)DS_Client.SendCancelCapture();

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Asks the library to resend the last image. Unlike most commands, it checks the result:
        /// only SUCCESS arms the timer and returns DS_ERROR_NONE, while any other value releases
        /// the gate and is copied into Status.ErrorCode.
        /// </summary>
        public int SendLastImage()
        {
            MelraviaLibraryErrorCode result;

            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        result = DS_Client.ResendLastImage();

                        if (result == MelraviaLibraryErrorCode.SUCCESS)
                        {
                            DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                            return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                        }
                        else
                        {
                            CommandTimeout.Set();

                            Status.ErrorCode = (int)result;
                        }
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Needs neither library nor device; it only copies AcquiredImage into StoredImage.
        /// Example: a 6,000,000-byte acquired buffer against a 4,000,000-byte stored one
        /// reallocates StoredImage to 6,000,000 bytes before the copy, whereas an equal or larger
        /// stored buffer is reused.
        /// </summary>
        public int StoreAcquiredImage()
        {
            try
            {
                StoreTimeout.WaitOne();

                lock (ImageLock)
                {
                    // The image may have outgrown the buffer SelectDevice allocated.
                    if (AcquiredImage.Data != null && (StoredImage.Data == null || StoredImage.Data.Length < AcquiredImage.Data.Length))
                        StoredImage.InitializeData((uint)AcquiredImage.Data.Length);
                    StoredImage.InitializeImage(AcquiredImage);

                    // One-shot: the timer fires once, STORE_TIMEOUT (500) ms after this store.
                    StoreImageTimer.Change(STORE_TIMEOUT, Timeout.Infinite);

                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                }

                return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
            }
            catch (Exception e)
            {
                // The store gate is signalled on failure because the store timer was not armed on
                // this path.
                StoreTimeout.Set();

                Status.ExceptionDescription = e.Message;
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Sends a device reset; as with the other send-only commands, the library result is
        /// visible only through Status.ErrorCode.
        /// </summary>
        public int ResetDevice()
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Status.ErrorCode = (int)DS_Client.SendReset();

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Filters an unmanaged image in place. ImageSize bytes are copied into a managed array,
        /// the library filters that array, and the same count is copied back over the caller's
        /// memory; the command gate is not taken. Checks run in the order library, device, depth (1
        /// to 16 bits), then pointer and size, and the first failure sets its own code. Example: a
        /// 100-by-200 image at 2 bytes per pixel is passed with ImageSize 40,000, and the caller's
        /// buffer must hold that many bytes.
        /// </summary>
        public int ApplyFilters(byte* Image, UInt32 ImageSize, UInt16 BitsPerPixel, UInt16 Height, UInt16 Width)
        {
            byte[] bImage = null;

            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    if (BitsPerPixel >= 1 && BitsPerPixel <= 16)
                    {
                        if (Image != null && ImageSize > 0)
                        {
                            try
                            {
                                bImage = new Byte[ImageSize];

                                Marshal.Copy((IntPtr)Image, bImage, 0, bImage.Length);

                                // bImage is passed by ref, so the copy back reads whatever array
                                // the library leaves in it, for bImage.Length bytes.
                                Status.ErrorCode = (int)DS_Client.ApplyAllFilters(ref bImage, BitsPerPixel, Height, Width);

                                Marshal.Copy(bImage, 0, (IntPtr)Image, bImage.Length);

                                return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                            }
                            catch (Exception e)
                            {
                                Status.ExceptionDescription = e.Message;
                                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                            }
                        }
                        else
                        {
                            Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_PARAM_IMAGE_TEST_EXC;
                        }
                    }
                    else
                    {
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_PARAM_IMAGE_DEPTH_EXC;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Clears Info's parameter fields first, so a request that gets no reply within
        /// SYNC_TIMEOUT leaves them reset rather than holding an older value. The wait result is
        /// ignored, and the method returns DS_ERROR_NONE either way.
        /// </summary>
        public int GetDeviceParameter(String Name)
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Info.ResetParameters();
                        InfoSyncFlag.Reset();

                        Status.ErrorCode = (int)DS_Client.SendGetParam(Name);

                        InfoSyncFlag.WaitOne(SYNC_TIMEOUT, false);

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Sends Name and Value without waiting on any sync flag; only the send result is recorded.
        /// </summary>
        public int SetDeviceParameter(String Name, String Value)
        {
            if (DS_Client != null)
            {
                if (DS_Client.CurrentDevice != null)
                {
                    try
                    {
                        CommandTimeout.WaitOne();

                        Status.ErrorCode = (int)DS_Client.SendSetParam(Name, Value);

                        DeviceCommandTimer.Change(COMMAND_TIMEOUT, Timeout.Infinite);

                        return (int)DeviceServiceErrorCodes.DS_ERROR_NONE;
                    }
                    catch (Exception e)
                    {
                        CommandTimeout.Set();

                        Status.ExceptionDescription = e.Message;
                        Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_CRT_EXCEPTION;
                    }
                }
                else
                {
                    Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_DEVICE_PTR;
                }
            }
            else
            {
                Status.ErrorCode = (int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR;
            }

            return (int)DeviceServiceErrorCodes.DS_ERROR;
        }

        /// <summary>
        /// Lets code outside these methods overwrite the last error code that GetStatus reports.
        /// </summary>
        public void SetErrorCode(int Code)
        {
            Status.ErrorCode = Code;
        }

        /// <summary>
        /// Zeroes the dimensions, depth and data size of both images but keeps their Data buffers,
        /// so the MaxBufferSize allocations made by SelectDevice stay in place.
        /// </summary>
        public void ResetImageInfo()
        {
            AcquiredImage.Width = 0;
            AcquiredImage.Height = 0;
            AcquiredImage.LineNumberOfDWords = 0;
            AcquiredImage.NumberOfBitsPerPixel = 0;
            AcquiredImage.ActualDataSize = 0;

            StoredImage.Width = 0;
            StoredImage.Height = 0;
            StoredImage.LineNumberOfDWords = 0;
            StoredImage.NumberOfBitsPerPixel = 0;
            StoredImage.ActualDataSize = 0;
        }

        /// <summary>
        /// Runs the cleanup and suppresses finalization; because DS_Client is null afterwards,
        /// device commands then fail with DS_NULL_CLASS_PTR.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
