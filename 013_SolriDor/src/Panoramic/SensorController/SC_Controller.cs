/*
 * Drives a networked panoramic image sensor through one SC_Session. The public Device* methods
 * send requests through the session under stateLock and register each expected reply with
 * SC_CommandManager. InComingMsgHandler matches incoming replies against those registrations,
 * updates the shared Status and forwards DeviceMessages to the DeviceMessageEvent subscribers.
 * DeviceOpen must run first, since it creates, pings, connects and starts the session and attaches
 * the reply handler; most other request methods return FAIL while the session is null. Image
 * replies from CAPTURE and GET carry a binary chunk header that is parsed into a Filters.PFImage
 * before delivery, and DeviceClose disposes the session and command manager once.
 */
namespace SolriDor.Panoramic.SensorController
{
    using System;
    using System.Net;
    using SolriDor.Common;
    using SolriDor.Filters;
    
    public class SC_Controller
    {
        /// <summary>
        /// Default for hbCount, the value HbCount reports until a caller sets it.
        /// </summary>
        public const int hbCountConst = 2;
        /// <summary>
        /// Length of the image chunk header in MsgBody: the last field read is a 4-byte value at
        /// offset 38, which ends at byte 42, so bodies shorter than this are rejected before any
        /// pointer reads.
        /// </summary>
        private const int ImageChunkHeaderLength = 42;
        /// <summary>
        /// Guards Status reads and the session request calls in the Device* methods.
        /// SendErrorMessage takes it again from inside those blocks, which works because a C# lock
        /// can be re-entered by the thread that owns it.
        /// </summary>
        private object stateLock = new object();
        /// <summary>
        /// Last known device state. It is set through SetState (and once directly in
        /// DeviceCaptureCancel), checked by the request methods so they refuse work while NOTFOUND
        /// or NOTREADY, and copied into error messages by SendErrorMessage.
        /// </summary>
        private DeviceStatusType Status;
        private object eventLock = new object();
        /// <summary>
        /// Set by Dispose so that a second DeviceClose does no further work.
        /// </summary>
        private bool disposed;
        private bool isCaptureCancel;
        /// <summary>
        /// Tracks outstanding requests by message id and command. AddCommand is called after each
        /// request is sent, and InComingMsgHandler uses FindCommand and RemoveCommand to match the
        /// replies.
        /// </summary>
        private SC_CommandManager cmdManager;
        /// <summary>
        /// Saturation level passed to HistogramStretch; DeviceSetSaturatedPixelValue replaces it
        /// with a percentage of 1024.
        /// </summary>
        private int saturatedPixelValue = 5;
        private IPEndPoint UnitEndpoint;
        /// <summary>
        /// Uses the same units as cmdTimeout, which DeviceParameterSet adds to it; a GETPARAM reply
        /// can also overwrite it with the device's value.
        /// </summary>
        private int xraytimeout = 960; //16minutes

        private int hbCount = hbCountConst;
        private string heartbitMulticastAddress = "239.76.76.67";
        private string unitNetMask = "255.255.255.240";
        private string unitGateway = "0.0.0.0";
        private string moduleName = "Panoramic Sensor";
        
        private string sensorSN = "";
        private string sensorMF = "Melravia";
        private string sensorFamily = "#1";
        private string sensorDescription ="Melravia Panoramic Sensor";
        private Int32 pixelSizeX = 22;
        private Int32 pixelSizeY = 22;
        private Int32 imageSizeX = 1262;
        private Int32 imageSizeY = 1640;
        private Int32 cmdTimeout = 30;

        private double hbStsTimeout = 10;
        private double hbTimeout = 3;
        private SC_Session scSession;

        /// <summary>
        /// DeviceOpen replaces this on each call. The public setter only assigns, so the old
        /// session is not disposed when it is swapped this way.
        /// </summary>
        public SC_Session SCSession {
            get { return scSession; }
            set { scSession = value; }
        }

        public int XRayTimeout {
            get { return xraytimeout; }
            set { xraytimeout = value; }
        }

        public string HeartbitMulticastAddress
        {
            get { return heartbitMulticastAddress; }
            set { heartbitMulticastAddress = value; }
        }
        
        public string UnitNetMask
        {
            get { return unitNetMask; }
            set { unitNetMask = value; }
        }

        public string UnitGateway
        {
            get { return unitGateway; }
            set { unitGateway = value; }
        }
        
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        public string SensorSN
        {
            get { return sensorSN; }
            set { sensorSN = value; }
        }

        public string SensorMF
        {
            get { return sensorMF; }
            set { sensorMF = value; }
        }

        public string SensorFamily
        {
            get { return sensorFamily; }
            set { sensorFamily = value; }
        }

        public string SensorDescription
        {
            get { return sensorDescription; }
            set { sensorDescription = value; }
        }


        public Int32 PixelSizeX
        {
            get { return pixelSizeX; }
            set { pixelSizeX = value; }
        }

        public Int32 PixelSizeY
        {
            get { return pixelSizeY; }
            set { pixelSizeY = value; }
        }

        public Int32 ImageSizeX
        {
            get { return imageSizeX; }
            set { imageSizeX = value; }
        }

        public Int32 ImageSizeY
        {
            get { return imageSizeY; }
            set { imageSizeY = value; }
        }
        /// <summary>
        /// Set true by DeviceCaptureCancel before the close is sent, and cleared again by
        /// DeviceCapture.
        /// </summary>
        private bool IsCaptureCancel {
            get { return isCaptureCancel; }
            set { isCaptureCancel = value; }
        }


        public Int32 CmdTimeout
        {
            get { return cmdTimeout; }
            set { cmdTimeout = value; }
        }
        public double HbStsTimeout { 
            get { return hbStsTimeout; } 
        }

        public double HbTimeout { 
            get { return hbTimeout; } 
        }

        public int HbCount
        {
            get { return hbCount; }
            set { hbCount = value; }
        }

        /// <summary>
        /// Only stores the endpoint and creates the command manager. No network traffic happens
        /// until DeviceOpen, which builds the session from UnitEndpoint.
        /// </summary>
        public SC_Controller(IPAddress address, int port)
	    {
            if (address == null)
            {
                throw new ArgumentNullException("IPAddress address is null.");
            }

            UnitEndpoint = new IPEndPoint(address, port);

            // The command manager is handed this controller instance.
            cmdManager = new SC_CommandManager(this);
	    } 

        /// <summary>
        /// Subscribers receive forwarded replies and every SendErrorMessage. A subscriber that
        /// throws is removed by FireDeviceMessageArrivedEvent, but InComingMsgHandler only logs it.
        /// </summary>
        public event DeviceMessageHandler DeviceMessageEvent;

		/// <summary>
		/// Request Capture Close
		/// </summary>
        public CommandResult DeviceCaptureClose()
        {
            // Sends a close for the current capture session and registers CLOSE under
            // CaptureSessionID. The CLOSE reply branch in InComingMsgHandler removes that entry,
            // clears CaptureSessionID and sets READY.
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        // The close is sent before AddCommand, so the registration records a
                        // request already on the wire; AddCommand's result becomes the method's
                        // result.
                        SCSession.SendDeviceClose();
                        result = cmdManager.AddCommand(SCSession.CaptureSessionID, SCCommand.CLOSE);
                        error = "";
                    }
                }
                else
                {
                    // A null session here sets NOTREADY and is only traced; no error event reaches
                    // subscribers.
                    error = "Close FAILED because Pan Sensor session object is NULL.";
                    SetState(DeviceStatusType.NOTREADY);
                    result = CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.Close: " + error);
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.Close FAILED due to exception: ", e);
                result = CommandResult.FAIL;
            }
            return result;
        }

        /// <summary>
        /// Request Status from device
        /// </summary>
        public CommandResult DeviceStatus()
        {
            // Pings the device before asking for status. A failed ping marks the device NOTFOUND
            // and returns FAIL without an error event.
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            if (SCSession != null)
            {
                lock (this.stateLock)
                {
                    // Once Status is NOTFOUND, this method fails without pinging again. The state
                    // must be changed elsewhere, for example by a successful DeviceOpen, before
                    // status can be requested again.
                    if (Status == DeviceStatusType.NOTFOUND)
                    {
                        error = "Request Status FAILED because device is not found.";
                        result = CommandResult.FAIL;
                    }
                    else
                    {
                        //check to see it's deviceOnline
                        string messageId = "";
                        try
                        {
                            // The same 1500 is passed to Ping by DeviceOpen and DevicePing, and it
                            // equals Discovery.DISCOVERY_TIMEOUT.
                            if (SCSession.Ping(1500) == CommandResult.FAIL)
                            {
                                SetState(DeviceStatusType.NOTFOUND);
                                return CommandResult.FAIL;
                            }
                            else 
                            {
                                // Status fills messageId by reference, and the reply is registered
                                // under that id so that InComingMsgHandler can match and remove
                                // the STATUS entry.
                                SCSession.Status(ref messageId);
                                if (cmdManager != null)
                                {
                                    result = cmdManager.AddCommand(messageId, SCCommand.STATUS);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions from the ping or the status request are logged and
                            // swallowed, and result stays SUCCESS.
                            MelraviaTrace.TraceException("Ignored: ", e);
                        }
                        finally
                        {
                            error = "";
                        }
                    }
                }
            }
            else
            {
                // With no session, the state becomes FAIL and subscribers get a FATAL error
                // message before the method returns.
                SetState(DeviceStatusType.FAIL);
                error = "Request Status FAILED because Pan Sensor session object is NULL.";
                MelraviaTrace.TraceError(error);
                SendErrorMessage(SCCommand.FATAL, "", error);
                return CommandResult.FAIL;
            }

            // Reached for the NOTFOUND refusal or for a failed AddCommand; in the latter case
            // error is empty because the finally block cleared it.
            if (result == CommandResult.FAIL)
            {
                MelraviaTrace.TraceError("Sensor.RequestStatus: " + error);
                SendErrorMessage(SCCommand.STATUS, "", error);
            }

            return result;
        }
        
        /// <summary>
        /// Request Capture from device
        /// </summary>
        /// <param name="picMode"></param>
        public CommandResult DeviceCapture(ImageMode picMode)
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";

            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        // Passed by reference, so the tracked id is whatever Capture leaves in
                        // msgId; PANCAPTURE is only the starting value.
                        string msgId = "PANCAPTURE";
                        SCSession.Capture(picMode, ref msgId);
                        result = cmdManager.AddCommand(msgId, SCCommand.CAPTURE);
                        error = "";
                        // Clears any cancel flag left by an earlier DeviceCaptureCancel.
                        IsCaptureCancel = false;
                    }
                }
                else
                {
                    SetState(DeviceStatusType.FAIL);
                    error = "Sensor.Capture FAILED because SCSession object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.Capture: " + error);
                    SendErrorMessage(SCCommand.CAPTURE, "", "Acquisition FAILED, please check the device and try again or restart melravia imaging.");
                }

            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.Capture FAILED due to exception: ", e);
                // Exceptions are reported to subscribers as a CAPTURE error rather than FATAL, and
                // Status is left unchanged.
                SendErrorMessage(SCCommand.CAPTURE, "", "Acquisition FAILED, please check the device and restart melravia imaging.");
                result = CommandResult.FAIL;
            }
            
            return result;
        }
        
        /// <summary>
        /// Requests image data for the given mode and registers GET under the current
        /// CaptureSessionID. InComingMsgHandler removes the entry when a completed chunk arrives
        /// and then sets IMGRDY.
        /// </summary>
        public CommandResult DeviceGet(ImageMode picMode)
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        SCSession.Get(picMode);
                        result = cmdManager.AddCommand(SCSession.CaptureSessionID, SCCommand.GET);
                        error = "";
                    }
                }
                else
                {
                    SetState(DeviceStatusType.FAIL);
                    error = "Get FAILED because Pan Sensor session object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }
                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.Get: " + error);
                    SendErrorMessage(SCCommand.GET, SCSession.CaptureSessionID, "GET FAILED, please check the device and restart melravia imaging.");
                }

            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.Get FAILED due to exception: ", e);
                SendErrorMessage(SCCommand.GET, SCSession.CaptureSessionID, "GET FAILED, please restart melravia imaging.");
                result = CommandResult.FAIL;
            }
            return result;
        }

        /// <summary>
        /// Cancels a capture by closing its session on the device. CANCELCAPTURE is registered
        /// under CaptureSessionID, and the CLOSE reply branch removes it along with any CAPTURE and
        /// CLOSE entries for the same id.
        /// </summary>
        public CommandResult DeviceCaptureCancel()
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        //The device can't handle for now, for now we just send CaptureClose command to the device instread of canceling
                        if (Status == DeviceStatusType.NOTFOUND)
                        {
                            error = "Cancel Capture FAILED because device is Not Found";
                            // SendErrorMessage locks stateLock again, which is allowed because the
                            // current thread already owns it.
                            SendErrorMessage("STATUS", "", error);
                            result = CommandResult.FAIL;
                        }
                        else if (Status == DeviceStatusType.NOTREADY)
                        {
                            error = "Cancel Capture FAILED because device is Not Ready";
                            SendErrorMessage("STATUS", "", error);
                            result = CommandResult.FAIL;
                        }
                        else if ((SCSession.CaptureSessionID != "") && (SCSession.CaptureSessionID != null))
                        {
                            // A session id that is neither empty nor null is taken as an open
                            // capture, and the flag is set before the close goes out.
                            IsCaptureCancel = true;
                            SCSession.SendDeviceClose();
                            result = cmdManager.AddCommand(SCSession.CaptureSessionID, SCCommand.CANCELCAPTURE);
                            error = "";
                        }
                        else
                        {
                            // With no open capture the method fails, and the reason is only
                            // traced.
                            result = CommandResult.FAIL;
                            error = "CancelCapture: No need to send CLOSE because the CAPTURE session is not open.";
                        }
                    }
                }
                else 
                {
                    // Assigns Status directly instead of calling SetState; the effect is the same,
                    // since SetState only skips values equal to the current one.
                    Status = DeviceStatusType.NOTREADY;
                    error = "CaptureCancel FAILED because Pan Sensor session object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.CaptureCancel: " + error);
                }

            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.CaptureCancel FAILED due to exception: ", e);
                result = CommandResult.FAIL;
            }
            return result;
        }
        /// <summary>
        /// Set device parameters
        /// </summary>
        public CommandResult DeviceParameterSet(string param, string value)
        {
            // Refuses while NOTFOUND or NOTREADY. Otherwise it forwards the name and value to the
            // device and registers SETPARAM under the message id that SendMessageToDevice returns
            // by reference.
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        if (Status == DeviceStatusType.NOTFOUND)
                        {
                            error = "Set parameter FAILED because device is not found.";
                            result = CommandResult.FAIL;
                        }
                        else if (Status == DeviceStatusType.NOTREADY)
                        {
                            error = "Set parameter FAILED because device is not ready.";
                            result = CommandResult.FAIL;
                        }
                        else
                        {
                            if (param == "XRayTimeout")
                            {
                                // Keeps a local copy with CmdTimeout added. For example, value
                                // "120" with CmdTimeout 30 gives XRayTimeout 150. A non-numeric
                                // value throws FormatException before anything is sent, which ends
                                // in the catch below.
                                XRayTimeout = CmdTimeout + Convert.ToInt32(value);
                            }
                            string msgId = "";
                            SCSession.SendMessageToDevice(param, value, ref msgId);

                            result = cmdManager.AddCommand(msgId, SCCommand.SETPARAM);
                            error = "";
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.FAIL);
                    error = "Set Paramter FAILED, Pan Sensor session object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.SetParameter: " + error);
                    SendErrorMessage(SCCommand.SETPARAM, "", "SET " + param + " to " + value + " FAILED. Please check the device and try again OR restart melravia imaging.");
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.SetParameter: exception: ", e);
                SendErrorMessage(SCCommand.SETPARAM, "", "SET parameter " + param + " to " + value + " FAILED. Please check the device and restart melravia imaging.");
                result = CommandResult.FAIL;
            }
            return result;
        }
        /// <summary>
        /// Get device parameters
        /// </summary>
        public CommandResult DeviceParameterGet(string param)
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        // Only NOTFOUND blocks a parameter read; NOTREADY does not, unlike
                        // DeviceParameterSet.
                        if (Status == DeviceStatusType.NOTFOUND)
                        {
                            error = "Get parameter FAILED because device is not found.";
                            result = CommandResult.FAIL;
                        }
                        else
                        {
                            string msgId = "";
                            SCSession.SendMessageToDevice(param, ref msgId);
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.FAIL);
                    error = "Get Parameter FAILED because Sensor session object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.GetParameter: " + error);
                    SendErrorMessage(SCCommand.GETPARAM, "", "Get parameter " + param + " FAILED. Please check the device and try again OR restart melravia imaging.");

                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.GetParameter: exception: ", e);
                SendErrorMessage(SCCommand.GETPARAM, "", "Get parameter " + param + " FAILED. Please check the device and restart melravia imaging.");
                result = CommandResult.FAIL;
            }
            return result;
        }
        /// <summary>
        /// Reset device
        /// </summary>
        public CommandResult DeviceReset()
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (cmdManager != null)
                {
                    // The command manager's timer is stopped before any state check, so it stays
                    // stopped even when the reset is refused or the session is null.
                    cmdManager.StopTimer();
                }

                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        if (Status == DeviceStatusType.NOTFOUND)
                        {
                            error = "Reset FAILED because device is not found.";
                            result = CommandResult.FAIL;
                        }
                        else
                        {
                            // No command is registered for the reset.
                            SCSession.SendDeviceReset();
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.FAIL);
                    error = "Reset FAILED because Pan Sensor session object is NULL.";
                    MelraviaTrace.TraceError(error);
                    SendErrorMessage(SCCommand.FATAL, "", error);
                    return CommandResult.FAIL;
                }

                // The error event is sent whenever result is FAIL; within this try, that happens
                // only on the NOTFOUND refusal.
                if (result == CommandResult.FAIL)
                {
                    MelraviaTrace.TraceError("Sensor.Reset: " + error);
                    SendErrorMessage(SCCommand.RESET, "", "RESET FAILED. Please check the deivce and restart the melravia imaging.");
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.Reset: exception: ", e);
                SendErrorMessage(SCCommand.RESET, "", "RESET FAILED. Please check the deivce and restart the melravia imaging.");
                result = CommandResult.FAIL;
            }
            return result;
        }

        /// <summary>
        /// Converts a percentage to a level on a 1024 scale. For example, spv 50 gives 0.5 * 1024 =
        /// 512, and spv 0.5 gives 5.12, which rounds to 5, the default. Values are not clamped, and
        /// Convert.ToInt32 rounds halves to even.
        /// </summary>
        public CommandResult DeviceSetSaturatedPixelValue(float spv)
        {
            this.saturatedPixelValue = Convert.ToInt32((spv / 100.0f) * 1024);
            return CommandResult.SUCCESS;
        }

        /// <summary>
        /// Applies HistogramStretch to an image chunk using the saturation level, reading the chunk
        /// geometry from the message's binary header. A body shorter than the header is logged and
        /// skipped, and any exception is logged and ignored.
        /// </summary>
        public unsafe void HistogramStretch16bit(InComingMessageEventArgs args)
        {
            try 
	        {
                if (args.rspMsg.MsgBody == null || args.rspMsg.MsgBody.Length < ImageChunkHeaderLength)
                {
                    MelraviaTrace.TraceError("HistogramStretch16bit: message body is too short for an image chunk header.");
                    return;
                }

                // fixed pins the body array so the garbage collector cannot move it while raw
                // pointers read the header. Multi-byte fields are read in the machine's native
                // byte order.
                fixed (byte* p = args.rspMsg.MsgBody)
                {
                    // As read here, the header holds the bit depth byte at offset 28, height at
                    // 18, width at 22 and the ROI X offset at 10.
                    byte bitDepth = *(p + 28);

                    ushort chunkHeight = *(ushort*)(p + 18);
                    ushort chunkWidth = *(ushort*)(p + 22);
                    ushort roiOffsetX = *(ushort*)(p + 10);

                    // Bytes per pixel are rounded up from the bit depth, then the line byte count
                    // is rounded up to whole 4-byte units. Height 1640 at 16 bits gives (1640 * 2
                    // + 3) / 4 = 820; at 12 bits each pixel still takes 2 bytes, which also gives
                    // 820.
                    uint numIterationsX = ((uint)(chunkHeight * ((bitDepth + 7) / 8) + 3) / 4);

                    Filters.Imaging.HistogramStretch(args.rspMsg.MsgBody, (uint)bitDepth, (uint)roiOffsetX, chunkWidth, chunkHeight, numIterationsX, this.saturatedPixelValue, true);
                }

	        }
	        catch (Exception e)
	        {
                MelraviaTrace.TraceException("Ignored: ", e);
	        }
        }
        
        /// <summary>
        /// Pings the current session and traces a failure. Unlike the ping in DeviceStatus, it does
        /// not change Status.
        /// </summary>
        public CommandResult DevicePing()
        {
            if (SCSession.Ping(1500) == CommandResult.FAIL)
            {
                MelraviaTrace.TraceError("DevicePing: Ping sensor failed");
                return CommandResult.FAIL;
            }
            return CommandResult.SUCCESS;
        }

        /// <summary>
        /// Opens the sensor from scratch. Any previous session is disposed and a new one is built
        /// from UnitEndpoint, then ping, connect and session start run in that order, with each
        /// failure returning FAIL. READY is set only after all three succeed.
        /// </summary>
        public CommandResult DeviceOpen()
        {
            try
            {

                if (SCSession != null)
                {
                    // The old session is disposed before the new one is created. A new session
                    // that later fails a step stays assigned, and the next DeviceOpen or
                    // DeviceClose disposes it.
                    SCSession.Dispose();
                    SCSession = null;
                }

                // 1. Create session
                SCSession = new SC_Session(this.UnitEndpoint);

                if (SCSession.Ping(1500) == CommandResult.FAIL)
                {
                    // A failed ping records NOTFOUND, which makes DeviceStatus,
                    // DeviceCaptureCancel, DeviceParameterSet, DeviceParameterGet and DeviceReset
                    // refuse until the state changes.
                    SetState(DeviceStatusType.NOTFOUND);
                    MelraviaTrace.TraceError("Ping Pan Sensor FAILED");
                    return CommandResult.FAIL;
                }

                // 2. Connect to sensor
                if (SCSession.Connect() == CommandResult.FAIL)
                {
                    // A connect failure returns without changing Status or notifying subscribers.
                    return CommandResult.FAIL;
                }

                // 3. Start sensor session
                SCSession.InComingMessageEvent += new InComingMessageHandler(this.InComingMsgHandler);

                // The reply handler is attached before SessionStart, so any message the session
                // raises from this point on, including during SessionStart, reaches
                // InComingMsgHandler.
                if (SCSession.SessionStart() == CommandResult.FAIL)
                {
                    // A start failure sets NOTREADY and sends a STATUS error event.
                    SetState(DeviceStatusType.NOTREADY);
                    MelraviaTrace.TraceError("Can't open Sensor session, Please check the connection and try again");
                    SendErrorMessage(SCCommand.STATUS, "", "Device Library can't start, please check the device and restart melravia imaging.");
                    return CommandResult.FAIL;
                }

                SetState(DeviceStatusType.READY);

                return CommandResult.SUCCESS;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Pan Sensor.DeviceOpen: ", e);
                return CommandResult.FAIL;
            }
        }

        /// <summary>
        /// Routes each session reply. It first filters the reply against the commands registered
        /// with cmdManager. Then, for each subscriber, it builds a DeviceMessage, decodes image
        /// chunks, applies command-specific state changes and decides whether to deliver. Correct
        /// CAPTURE and GET replies are delivered inside their branches; other branches use
        /// fireEvent for delivery at the end of the loop body.
        /// </summary>
        private void InComingMsgHandler(object sender, InComingMessageEventArgs e)
        {
            //Check if the command is in CommandList.
            if (cmdManager.FindCommand(e.rspMsg.MessageId, e.rspMsg.Command) == true)
            {
                // A tracked reply is removed at once, except for CAPTURE, CLOSE and HEARTBEAT.
                // CAPTURE and CLOSE entries are removed in their branches below, and HEARTBEAT
                // entries are left registered.
                if ((e.rspMsg.Command != SCCommand.CAPTURE) &&
                    (e.rspMsg.Command != SCCommand.CLOSE) && 
                    (e.rspMsg.Command != SCCommand.HEARTBEAT))
                {
                    cmdManager.RemoveCommand(e.rspMsg.MessageId, e.rspMsg.Command);                    
                }
            }
            else if ((e.rspMsg.Command != SCCommand.INTERNAL) &&
                     (e.rspMsg.Command != SCCommand.FATAL) &&
                     (e.rspMsg.Command != SCCommand.CAPTURE) &&
                     (e.rspMsg.Command != SCCommand.CLOSE) &&
                     (e.rspMsg.Command != SCCommand.STATUS) &&
                     (e.rspMsg.Command != SCCommand.GET))
            {
                //ignore command on current list
                MelraviaTrace.TraceError("Sensor.InComingMsgHandler - Invalid: {0}, ID: {1}", e.rspMsg.Command, e.rspMsg.MessageId);
                // Untracked replies pass on only for INTERNAL, FATAL, CAPTURE, CLOSE, STATUS and
                // GET. Anything else, including an untracked HEARTBEAT, SETPARAM or GETPARAM, is
                // traced and dropped before any subscriber sees it.
                return;
            }

            DeviceMessage devMsg = null;

            // With no subscribers nothing is delivered and none of the state branches below run,
            // so Status is not updated from this reply.
            if (DeviceMessageEvent == null)
            {
                MelraviaTrace.TraceWarning("Sensor.InComingMsgHandler: No DeviceMessageEvent listeners.");
                return;
            }
            DeviceMessageHandler devMsgList = null;

            // GetInvocationList returns a snapshot array, so each subscriber is handled
            // separately. An exception for one subscriber is logged in the catch below, and the
            // loop moves on without removing it.
            foreach (Delegate delegates in DeviceMessageEvent.GetInvocationList())
            {
                try
                {
                    devMsgList = (DeviceMessageHandler)delegates;

                    // A new DeviceMessage, including its decoded image, is built for each
                    // subscriber, so state changes and image decoding run once per subscriber.
                    devMsg = new DeviceMessage();
                    devMsg.MessageId = e.rspMsg.MessageId;
                    devMsg.Command = e.rspMsg.Command;
                    devMsg.CurrentLength = e.rspMsg.MsgLength;
                    devMsg.DataLength = e.rspMsg.DataLength;
                    devMsg.IsCorrect = e.rspMsg.MsgCorrect;
                    devMsg.Status = ConvertMessageState(e.rspMsg.State);
                    devMsg.RemoteTimestamp = e.rspMsg.RemoteTimestamp;
                    devMsg.LocalTimestamp = e.rspMsg.LocalTimestamp;
                    devMsg.ParamName = e.rspMsg.ParamName;
                    // Heartbeats outside IMGRDY and PROCESSING report the sensor type as a
                    // SensorID parameter; all other messages keep the parameter value from the
                    // reply.
                    if (e.rspMsg.Command.Equals(SCCommand.HEARTBEAT) &&
                        !e.rspMsg.State.Equals("IMGRDY") && 
                       !e.rspMsg.State.Equals("PROCESSING"))
                    {
                        devMsg.ParamName = "SensorID";
                        devMsg.ParamValue = e.rspMsg.SensorType.ToString();
                    }
                    else
                    {
                        devMsg.ParamValue = e.rspMsg.ParamValue;
                    }

                    // Only correct CAPTURE or GET replies are treated as image data, and
                    // IsImageCompleted comes from the reply's Completed flag.
                    if (e.rspMsg.MsgCorrect && (e.rspMsg.Command.Equals(SCCommand.CAPTURE) || e.rspMsg.Command.Equals(SCCommand.GET)))
                    {
                        devMsg.IsImage = true;
                        devMsg.IsImageCompleted = e.rspMsg.Completed;
                    }
                    else
                    {
                        devMsg.IsImage = false;
                        devMsg.IsImageCompleted = false;
                    }

                    if(devMsg.IsCorrect && devMsg.IsImage)
                    {
                        // Decode the image

                        byte bitDepth = 0;

                        UInt16 chunkHeight = 0;
                        UInt16 chunkWidth = 0;

                        UInt32 roiX = 0;

                        UInt32 chunkXMinusRoiX = 0;
                        UInt32 chunkOffsetFromStart = 0;

                        // A short body skips only this subscriber; continue moves to the next
                        // delegate without delivering anything.
                        if (e.rspMsg.MsgBody == null || e.rspMsg.MsgBody.Length < ImageChunkHeaderLength)
                        {
                            MelraviaTrace.TraceError("Sensor.InComingMsgHandler: image message body is too short, ID: {0}", e.rspMsg.MessageId);
                            continue;
                        }

                        unsafe
                        {
                            // Uses the same offsets as HistogramStretch16bit, plus two 32-bit
                            // fields at 34 and 38. These bytes end at 42, which is why
                            // ImageChunkHeaderLength is checked above.
                            fixed(byte* p = e.rspMsg.MsgBody)
                            {
                                bitDepth = *(p + 28);
                                chunkHeight = *(UInt16*)(p + 18);
                                chunkWidth = *(UInt16*)(p + 22);
                                roiX = *(UInt32*)(p + 10);
                                chunkXMinusRoiX = *(UInt32*)(p + 34);
                                chunkOffsetFromStart = *(UInt32*)(p + 38);
                            }
                        }

                        // Line length in 4-byte words, rounded up. Height 1640 at 16 bits gives
                        // (3280 + 3) >> 2 = 820, and at 12 bits (2460 + 3) >> 2 = 615. The
                        // arithmetic is done in int before the ushort cast.
                        ushort finalWidth = (ushort)(((chunkHeight * bitDepth / 8) + 3) >> 2);
                        uint newWidth = (uint)(((chunkXMinusRoiX - (chunkWidth * chunkHeight))/chunkWidth));

                        devMsg.PdsImage.ImageDateTime = DateTime.Now;
                        devMsg.PdsImage.SensorSerialNumber = "0";
                        devMsg.PdsImage.UnitSerialNumber = "0";
                        
                        byte[] buffer = null;

                        if(e.rspMsg.MsgBody == null)
                        {
                            buffer = new byte[finalWidth * 4 * chunkWidth];
                        }
                        else
                        {
                            buffer = e.rspMsg.MsgBody;
                        }

                        // The PFImage wraps the message body with the header values read above and
                        // marks it as monochrome.
                        devMsg.PdsImage.FilterImage = new Filters.PFImage(
                                                buffer,
                                                   (ushort)bitDepth, //bitDepth //16, 
                                                   roiX,//roiOffsetX //0
                                                   chunkWidth, //chunkWidth //1640, 
                                                   chunkHeight, //chunkHeight //1264, 
                                                   finalWidth, //numBytesInLine //4092, 
                                                   Filters.ImageChromaticity.MONOCHROME, 
                                                   true);

                        if (bitDepth == 16)
                        {
                            // We need to reverse the bytes if we got is as 16 bit
                            Filters.ChangeEndianness filter = new Filters.ChangeEndianness();
                            filter.ApplyFilter(devMsg.PdsImage.FilterImage);
                        } 
                        else 
                        {
                            // Any other bit depth is fitted into a word image.
                            devMsg.PdsImage.FilterImage.ToWord();
                        }
                    }

                    // Starts true, so any branch that does not clear it delivers the message at
                    // the end of the loop body; this includes incorrect GET and HEARTBEAT replies.
                    bool fireEvent = true;

                    if (e.rspMsg.Command.Equals(SCCommand.STATUS))
                    {
                        if (devMsg.IsCorrect)
                        {
                            // With no capture session open, an IMGRDY or CLEAR status is recorded
                            // as BUSY; with a session open, the reported state is taken as is.
                            if (this.SCSession.CaptureSessionID == "")
                            {
                                if ((devMsg.Status == DeviceStatusType.IMGRDY) || (devMsg.Status == DeviceStatusType.CLEAR))
                                {
                                    SetState(DeviceStatusType.BUSY);
                                }
                                else
                                {
                                    SetState(devMsg.Status);
                                }
                            }
                            else
                            {
                                SetState(devMsg.Status);
                            }

                            devMsg.Text = "Sensor: STATUS command with value = " + devMsg.Status;
                            fireEvent = true;
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Sensor.InComingMsgHandler: error STATUS response msg: {0}", e.rspMsg.Error);
                            // An incorrect STATUS reply still updates Status with whatever state
                            // it carried, and it is delivered with the error text.
                            SetState(devMsg.Status);
                            devMsg.Text = "Got error STATUS message: " + e.rspMsg.Error;
                            fireEvent = true;
                        }
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.CAPTURE))
                    {
                        if (devMsg.IsCorrect == true)
                        {
                            // Partial chunks keep the CAPTURE entry registered. Both partial and
                            // final chunks set PROCESSING; IMGRDY is set only by the GET branch on
                            // completion.
                            if (devMsg.IsImageCompleted == false)
                            {
                                SetState(DeviceStatusType.PROCESSING);
                                devMsg.Status = DeviceStatusType.PROCESSING;
                                fireEvent = false;
                            }
                            else
                            {
                                // The last chunk removes the CAPTURE entry by the reply's message
                                // id.
                                cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.CAPTURE);
                                SetState(DeviceStatusType.PROCESSING);
                                devMsg.Status = DeviceStatusType.PROCESSING;
                                fireEvent = false;
                            }

                            DeviceMessageArgs args = new DeviceMessageArgs();
                            args.SrvMessage = devMsg;
                            devMsg.Text = e.rspMsg.ProgressChunk.ToString();

                            // Delivered here because fireEvent was cleared in both cases above, so
                            // the chunk is not sent a second time at the end of the loop;
                            // devMsgList is the subscriber of the current pass.
                            devMsgList(this, args);
                        }
                        else
                        {
                            // Two specific error strings from a failed capture are turned into
                            // STATUS messages with NOTREADY or BUSY and delivered; Status itself
                            // is not changed.
                            if (e.rspMsg.Error.ToString() == "-2012:-101")
                            {
                                devMsg.Command = SCCommand.STATUS;
                                devMsg.Status = DeviceStatusType.NOTREADY;
                                fireEvent = true;
                            }
                            else if (e.rspMsg.Error.ToString() == "-2011: 1")
                            {
                                devMsg.Command = SCCommand.STATUS;
                                devMsg.Status = DeviceStatusType.BUSY;
                                fireEvent = true;
                            }
                            else
                            {
                                // Any other capture error drops the CAPTURE entry if it is
                                // registered, and nothing is delivered to subscribers.
                                MelraviaTrace.TraceError("Got error CAPTURE response: {0}", e.rspMsg.Error);
                                if (cmdManager.FindCommand(e.rspMsg.MessageId, SCCommand.CAPTURE))
                                {
                                    cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.CAPTURE);
                                }
                                fireEvent = false;
                            }
                        }
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.GET))
                    {
                        // For correct replies, GET mirrors CAPTURE: partial chunks set PROCESSING,
                        // the final chunk removes the GET entry and sets IMGRDY, and the message
                        // is delivered directly below.
                        if (devMsg.IsCorrect == true)
                        {
                            if (devMsg.IsImageCompleted == false)
                            {
                                SetState(DeviceStatusType.PROCESSING);
                                devMsg.Status = DeviceStatusType.PROCESSING;
                                fireEvent = false;
                            }
                            else
                            {
                                cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.GET);
                                SetState(DeviceStatusType.IMGRDY);
                                devMsg.Status = DeviceStatusType.IMGRDY;
                                fireEvent = false;
                            }

                            DeviceMessageArgs args = new DeviceMessageArgs();
                            args.SrvMessage = devMsg;

                            devMsg.Text = e.rspMsg.ProgressChunk.ToString();

                            devMsgList(this, args);
                        }
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.CLOSE))
                    {
                        //Close Capture Session and IN Session
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, SCCommand.CLOSE))
                        {
                            // A CLOSE reply ends the capture. It clears any CLOSE, CAPTURE and
                            // CANCELCAPTURE entries for its message id, checking each with
                            // FindCommand first.
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.CLOSE);
                        }
                        
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, SCCommand.CAPTURE))
                        {
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.CAPTURE);
                        }
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, SCCommand.CANCELCAPTURE))
                        {
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, SCCommand.CANCELCAPTURE);
                        }


                        // Clearing the session id makes later STATUS replies record IMGRDY or
                        // CLEAR as BUSY, and makes DeviceCaptureCancel refuse because no capture
                        // is open.
                        this.SCSession.CaptureSessionID = "";

                        if (devMsg.IsCorrect == true)
                        {
                            SetState(DeviceStatusType.READY);
                            devMsg.Status = DeviceStatusType.READY;
                            fireEvent = true;
                        }
                        else
                        {
                            // A failed close still returns the device to READY, but the reply is
                            // not delivered.
                            SetState(DeviceStatusType.READY);
                            fireEvent = false;
                        }
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.GETPARAM))
                    {
                        // When the parameter name matches, the device's value replaces XRayTimeout
                        // directly, without the CmdTimeout added by DeviceParameterSet. A
                        // non-numeric value throws into the catch below and skips delivery for
                        // this subscriber.
                        if (e.rspMsg.ParamName.Equals("XRayTimeOut"))
                        {
                            this.XRayTimeout = Convert.ToInt32(e.rspMsg.ParamValue);
                        }

                        if (devMsg.IsCorrect)
                        {
                            devMsg.Text = "Sensor.InComingMsgHandler: GETPARAM response message.";
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Product500.InComingMsgHandler: error GETPARAM response message: {0}", e.rspMsg.Error);
                            devMsg.Text = "Sensor.InComingMsgHandler: error GETPARAM response message: " + e.rspMsg.Error;
                        }
                        fireEvent = true;
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.SETPARAM))
                    {
                        if (devMsg.IsCorrect)
                        {
                            devMsg.Text = "Sensor: SETPARAM response message";
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Sensor.InComingMsgHandler: error SETPARAM response message: {0}", e.rspMsg.Error);
                            devMsg.Text = "Sensor: error SETPARAM response message: " + e.rspMsg.Error;
                        }
                        fireEvent = true;
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.INTERNAL))
                    {
                        MelraviaTrace.TraceInformation("Sensor.InComingMsgHandler: got INTERNAL message from SDK.");

                        // An INTERNAL library message sets NOTREADY and is delivered as a STATUS
                        // message, so subscribers see the state change.
                        SetState(DeviceStatusType.NOTREADY);
                        devMsg.Command = SCCommand.STATUS;
                        devMsg.Status = DeviceStatusType.NOTREADY;
                        devMsg.Text = "Device Library internal ERROR, please check the device and " + Rules.ApplicationTitle;
                        fireEvent = true;
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.FATAL))
                    {
                        // FATAL also sets NOTREADY but keeps the FATAL command, and its text asks
                        // for a restart of the application named by Rules.ApplicationTitle.
                        SetState(DeviceStatusType.NOTREADY);
                        devMsg.Command = SCCommand.FATAL;
                        devMsg.Status = DeviceStatusType.NOTREADY;
                        devMsg.Text = "Device Library FATAL ERROR, please check the device AND restart " + Rules.ApplicationTitle;
                        fireEvent = true;
                    }
                    else if (e.rspMsg.Command.Equals(SCCommand.HEARTBEAT))
                    {
                        // Only a correct heartbeat updates Status; fireEvent stays true either
                        // way, so incorrect heartbeats are delivered too.
                        if(devMsg.IsCorrect)
                        {
                            SetState(devMsg.Status);
                            fireEvent = true;
                        }
                    }
                    else
                    {
                        // Any command without a branch above is logged and not delivered to this
                        // subscriber, and continue moves to the next one.
                        MelraviaTrace.TraceWarning("Sensor.InComingMsgHandler: Unexpected command \"{0}\" with msgId = {1}", e.rspMsg.Command, devMsg.MessageId);
                        continue;
                    }

                    if(fireEvent)
                    {
                        DeviceMessageArgs args = new DeviceMessageArgs();
                        args.SrvMessage = devMsg;
                        
                        devMsgList(this, args);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from parsing, state handling or the subscriber itself are logged
                    // per subscriber; unlike FireDeviceMessageArrivedEvent, the subscriber is not
                    // removed.
                    MelraviaTrace.TraceException("Sensor.InComingMsgHandler Exception: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Fire the DeviceMessageEvent to each subscriber, removing any subscriber that throws
        /// </summary>
        /// <param name="arg"></param>
        public void FireDeviceMessageArrivedEvent(DeviceMessageArgs arg)
        {
            // Used by SendErrorMessage. Each subscriber is invoked in its own try, so one failure
            // does not stop delivery to the rest.
            if (DeviceMessageEvent != null)
            {
                DeviceMessageHandler DeviceMessageList = null;
                foreach (Delegate delegates in DeviceMessageEvent.GetInvocationList())
                {
                    try
                    {
                        // Reset before the cast so that the catch can tell a failed cast, which
                        // leaves it null, from a subscriber that threw.
                        DeviceMessageList = null;
                        DeviceMessageList = (DeviceMessageHandler)delegates;
                        DeviceMessageList(this, arg);
                    }
                    catch (Exception e)
                    {
                        if (DeviceMessageList != null)
                        {
                            MelraviaTrace.TraceException("FireDeviceMessageArrivedEvent: Exception: {0}. Will remove Delegate.", e);

                            // Removing inside the loop is allowed because the loop walks the
                            // snapshot from GetInvocationList, not the live event.
                            DeviceMessageEvent -= DeviceMessageList;
                        }
                        else
                        {
                            MelraviaTrace.TraceException("FireDeviceMessageArrivedEvent: Exception: {0}", e);
                        }
                    }
                    finally
                    {
                        // A full garbage collection and a wait for pending finalizers run after
                        // every subscriber call, whether it succeeded or threw.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
            else
            {
                MelraviaTrace.TraceError("FireDeviceMessageArrivedEvent: DeviceMessageArrivedEvent = NULL.");
            }
        }
        
        /// <summary>
        /// RemoveAllDeviceMessageHandler - removes every subscriber of DeviceMessageEvent
        /// </summary>
        public void RemoveAllDeviceMessageHandler()
        {
            if (DeviceMessageEvent != null)
            {
                try
                {
                    DeviceMessageHandler DeviceMessageList = null;
                    // Each delegate in the snapshot is removed once, which leaves the event null
                    // when the loop ends, even if a handler was subscribed more than once.
                    foreach (Delegate delegates in DeviceMessageEvent.GetInvocationList())
                    {
                        DeviceMessageList = (DeviceMessageHandler)delegates;

                        //Keep removing DeviceMessageHandler from DeviceMessageEvent until count is 0
                        DeviceMessageEvent -= DeviceMessageList;
                    }
                }
                catch (Exception e)
                {
                    MelraviaTrace.TraceException("Sensor.RemoveAllDeviceMessageHandler: ", e);
                }
            }
            else
            {
                MelraviaTrace.TraceWarning("Sensor.RemoveAllDeviceMessageHandler can't remove All DeviceMessageHandler because DeviceMessageEvent is null");
            }
        }
        /// <summary>
        /// Builds an error DeviceMessage with IsCorrect false, stamped with the current Status, and
        /// delivers it through FireDeviceMessageArrivedEvent; failures are only logged.
        /// </summary>
        public void SendErrorMessage(string cmd, string msgId, string text)
        {
            try
            {
                DeviceMessage deviceMessage = new DeviceMessage();
                deviceMessage.IsCorrect = false;
                deviceMessage.Command = cmd;
                deviceMessage.MessageId = msgId;
                deviceMessage.Text = text;

                // Status is read under stateLock; callers that already hold the lock re-enter it
                // on the same thread.
                lock (this.stateLock)
                {
                    deviceMessage.Status = Status;
                }

                DeviceMessageArgs devMsgArgs = new DeviceMessageArgs(deviceMessage);
                FireDeviceMessageArrivedEvent(devMsgArgs);
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("Sensor.SendErrorMessage exception: ", e);
            }
        }
        /// <summary>
        /// Sends a close for an explicit message id and registers CLOSE under that id, so the CLOSE
        /// reply branch can clear it; an empty or null id fails without sending anything.
        /// </summary>
        public CommandResult CaptureClose(string msgId)
        {
            CommandResult result = CommandResult.SUCCESS;
            string error = "";
            try
            {
                if (SCSession != null)
                {
                    lock (this.stateLock)
                    {
                        if ((msgId != "") && (msgId != null))
                        {
                            SCSession.SendDeviceClose(msgId);
                            result = cmdManager.AddCommand(msgId, SCCommand.CLOSE);
                            error = "";
                        }
                        else
                        {
                            result = CommandResult.FAIL;
                            error = "Sensor.Close(msgId): No need to send CLOSE because the CAPTURE session is not open.";
                        }
                    }
                }
                else
                {
                    // A null session sets FAIL and is only traced, with no event sent to
                    // subscribers.
                    error = "Sensor.Close(msgId) FAILED because Sensor session object is NULL.";
                    SetState(DeviceStatusType.FAIL);

                    result = CommandResult.FAIL;
                }

                if (result == CommandResult.FAIL && !error.Equals(""))
                {
                    MelraviaTrace.TraceError("Sensor.Close(msgId): " + error);
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("Sensor.Close(msgId) FAILED due to exception: ", e);
                result = CommandResult.FAIL;
            }
            return result;
        }
        /// <summary>
        /// Writes Status only when it differs from the current value; no event is raised for the
        /// change.
        /// </summary>
        public void SetState(DeviceStatusType ds)
        {
            if (ds == this.Status)
            {
                return;
            }
            try
            {
                Status = ds;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("SensorController.SetState Exception: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Maps the device's state strings onto DeviceStatusType. IDLE and any unrecognized string
        /// both become READY, and a null string throws NullReferenceException from Equals.
        /// </summary>
        public DeviceStatusType ConvertMessageState(string s)
        {
            if (s.Equals("IDLE"))
            {
                return DeviceStatusType.READY;
            }
            else if (s.Equals("CLEAR"))
            {
                return DeviceStatusType.CLEAR;
            }
            else if (s.Equals("WAITXRAY"))
            {
                return DeviceStatusType.WAITXRAY;
            }
            else if (s.Equals("PROCESSING"))
            {
                return DeviceStatusType.PROCESSING;
            }
            else if (s.Equals("IMGRDY"))
            {
                return DeviceStatusType.IMGRDY;
            }
            else if (s.Equals("NOTRDY"))
            {
                return DeviceStatusType.NOTREADY;
            }
            else
            {
                return DeviceStatusType.READY;
            }
        }


        /// <summary>
        /// Public close path; it runs Dispose(true), which does its work once per controller.
        /// </summary>
        public void DeviceClose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Disposes the session under stateLock and marks Status FAIL even if disposal throws, then
        /// disposes the command manager outside the lock; later calls do nothing because disposed
        /// is set.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock (this.stateLock)
                    {
                        try
                        {

                            if (SCSession != null)
                            {
                                // The session is flagged closed before Dispose and the reference
                                // is cleared, so later request methods see a null session.
                                SCSession.IsSCSessionOpen = false;
                                SCSession.Dispose();
                                SCSession = null;
                            }
                        }
                        catch (Exception e)
                        {
                            MelraviaTrace.TraceException("SC_Session.CloseSession Exception: ", e);
                        }
                        finally
                        {
                            SetState(DeviceStatusType.FAIL);
                        }
                    }

                    try
                    {
                        if (cmdManager != null)
                        {
                            cmdManager.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        MelraviaTrace.TraceException("SC_Session.CloseSession: cmdManager.Dispose Exception", e);
                    }
                }
            }
            // Set outside both checks, so a call with disposing false also marks the controller
            // disposed without releasing anything.
            disposed = true;
        }
        
        /// <summary>
        /// Its single value, 1500, equals the literal passed to SCSession.Ping in this class.
        /// </summary>
        public enum Discovery
        {
            DISCOVERY_TIMEOUT = 1500
        }

    }
}
