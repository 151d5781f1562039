/*
 * Drives one networked imaging sensor through a session object, a background heartbeat thread and
 * a reply handler. Public calls such as DeviceCapture, SaveSettings, GetSensorInfo and
 * RequestDeviceReset mostly just set a flag or queue an entry in SensorSetupCommands.
 * HeartbeatEventHandler, started by DeviceOpen, turns these into at most one request per pass, or
 * a status poll when nothing is pending, and rebuilds the session while INTERNAL_ERROR is on. Each
 * request is sent and registered with cmdManager under stateLock, and InComingMsgHandler matches
 * replies against those registrations, updates Status, decodes completed images and forwards a
 * DeviceMessage to DeviceMessageEvent subscribers. Replies set HeartbeatAutoResetEvent to end the
 * heartbeat's wait, and once more than hbCountConst waits in a row time out, the session is torn
 * down.
 */
using System;
using Product500Command = SolriDor.Panoramic.SensorController.SCCommand;
using SolriDor.Common;
using SolriDor.Filters;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;

namespace SolriDor.Product500
{
    public class Product500Device : DeviceBase
    {
        /// <summary>
        /// Threshold for consecutive 10-second heartbeat waits that time out. HeartbeatEventHandler
        /// drops the session once its own miss count exceeds this value, so the third miss in a row
        /// triggers the teardown.
        /// </summary>
        public const int hbCountConst = 2;
        int hbCount = hbCountConst;
        /// <summary>
        /// Serializes each send together with its cmdManager registration, and also the handling of
        /// replies in InComingMsgHandler. C# locks are re-entrant, so InComingMsgHandler can call
        /// DeviceCaptureClose while it already holds this lock.
        /// </summary>
        object stateLock = new object();
        object eventLock = new object();
        /// <summary>
        /// Held by the heartbeat thread for a whole normal pass: from resetting
        /// HeartbeatAutoResetEvent, through sending one request, to the end of the wait for its
        /// reply.
        /// </summary>
        object heartbitLock = new object();

        /// <summary>
        /// properties
        /// </summary>
        private const int unitPort = 104;
        /// <summary>
        /// Filled from a percentage on a 1024 scale by DeviceSetSaturatedPixelValue.
        /// </summary>
        private int saturatedPixelValue = 5;

        private string unitAddress = "192.168.100.190";
        private string unitNetMask = "255.255.255.0";
        private string unitGateway = "0.0.0.0";
        private string moduleName = "";
        private string sensorSN = "";
        private string sensorMF = "Melravia";
        private string sensorFamily = "#1";
        private string sensorDescription = "My Sensor";
        private int pixelSizeX = 22;
        private int pixelSizeY = 22;
        private int imageSizeX = 1262;
        private int imageSizeY = 1640;
        private int cmdTimeout = 45;
        private double hbStsTimeout = 10.0;
        private double hbTimeout = 3.0;
        private Control owner_control;
        private bool disposed = false;
        /// <summary>
        /// Set when a capture cancel is sent. While Status is CAPTURE or IMGRDY, SendDeviceCapture
        /// then skips sending. Only a send made while Status is READY clears the flag again.
        /// </summary>
        private bool isCaptureCancel = false;
        private string hardwareVersion = "";
        private string firmwareVersion = "";
        Product500CommandManager cmdManager;
        bool XrayTimeoutRequest = false;
        public bool XrayTimeoutSetRequest = false;
        public bool ConfigRequest = false;
        /// <summary>
        /// Requests that the heartbeat drains one entry per idle pass, always taking index 0, so
        /// entries reach the device in the order they were added.
        /// </summary>
        private List<SensorSetupList> SensorSetupCommands = new List<SensorSetupList>();

        /// <summary>
        /// Ends the heartbeat loop when set. DeviceClose and Dispose set it; DeviceOpen and the
        /// loop's own exit clear it.
        /// </summary>
        bool HeartbitStop = false;
        /// <summary>
        /// Set by RequestDeviceReset and consumed by the next idle heartbeat pass, which calls
        /// DeviceReset and then clears it.
        /// </summary>
        bool ResetRequest = false;
        private Product500Session product500Session;
        /// <summary>
        /// The current connection. The heartbeat replaces it on reconnect and sets it to null after
        /// too many missed waits, so every command method checks it for null before use.
        /// </summary>
        public Product500Session Product500Session
        {
            get { return product500Session; }
            set { product500Session = value; }
        }
        
        public string UnitAddress
        {
            get { return unitAddress; }
            set { unitAddress = value; }
        }
        public int UnitPort
        {
            get { return unitPort; }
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
        public int PixelSizeX
        {
            get { return pixelSizeX; }
            set { pixelSizeX = value; }
        }
        public int PixelSizeY
        {
            get { return pixelSizeY; }
            set { pixelSizeY = value; }
        }
        public int ImageSizeX
        {
            get { return imageSizeX; }
            set { imageSizeX = value; }
        }
        public int ImageSizeY
        {
            get { return imageSizeY; }
            set { imageSizeY = value; }
        }
        private bool IsCaptureCancel
        {
            get { return isCaptureCancel; }
            set { isCaptureCancel = value; }
        }
        public int CmdTimeout
        {
            get { return cmdTimeout; }
            set { cmdTimeout = value; }
        }
        public double HbStsTimeout
        {
            get { return hbStsTimeout; }
        }
        public double HbTimeout
        {
            get { return hbTimeout; }
        }
        public int HbCount
        {
            get { return hbCount; }
            set { hbCount = value; }
        }
        public string HardwareVersion
        {
            get { return hardwareVersion; }
            set { hardwareVersion = value; }
        }
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { firmwareVersion = value; }
        }
        /// <summary>
        /// Fixed bounds handed to the base class for XRayTimeout, whose value is otherwise filled
        /// from the device's XRayTimeout GETPARAM reply.
        /// </summary>
        public override int XRayTimeoutMax
        {
            get { return 305; }
        }
        
        public override int XRayTimeoutMin
        {
            get { return 17; }
        }

        /// <summary>
        /// Starts the heartbeat at once through DeviceOpen. The first pass finds INTERNAL_ERROR on
        /// and tries to connect to the default unitAddress.
        /// </summary>
        public Product500Device()
        {
            Product = "500";
            Manufacture = "Melravia";

            DeviceSensor = new Product500Sensor();

            cmdManager = new Product500CommandManager(this);

            DeviceOpen();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this does not call DeviceOpen. No heartbeat runs
        /// and no session exists until DeviceOpen is called.
        /// </summary>
        public Product500Device(Control c)
        {
            owner_control = c;
            Product = "500";
            Manufacture = "Melravia";

            DeviceSensor = new Product500Sensor();

            cmdManager = new Product500CommandManager(this);
        }

        /// <summary>
        /// Marks the device found and stores ip before DeviceOpen, so the heartbeat's first
        /// reconnect attempt pings and connects to that address.
        /// </summary>
        public Product500Device(Control c, string ip)
        {
            owner_control = c;
            Product = "500";
            Manufacture = "Melravia";
            DeviceStateTurnOn(DeviceState.DEVICE_FOUND);
            this.UnitAddress = ip;

            DeviceSensor = new Product500Sensor();

            cmdManager = new Product500CommandManager(this);
            DeviceOpen();
        }

        /// <summary>
        /// Passes the name to the base class and, like the Control-only constructor, leaves the
        /// call to DeviceOpen to the caller.
        /// </summary>
        public Product500Device(string deviceName) : base(deviceName)
        {
            MelraviaTrace.TraceInformation("Construct P500 with deviceName:" + deviceName);

            Product = "500";
            Manufacture = "Melravia";

            DeviceSensor = new Product500Sensor();

            cmdManager = new Product500CommandManager(this);
        }

        /// <summary>
        /// Product500 device configuration, pop a window for operator to configure the device.
        /// </summary>
        /// <param name="owner"> Owner window </param>
        /// <returns>  Success </returns>
        public override CommandResult DeviceConfigure(object owner)
        {
            // Shows the dialog modally, owned by owner only when owner is a Form. Abort is the
            // only result that changes state: the device is marked moribund and removed, and
            // listeners get a FATAL error message. Every other dialog result counts as success.
            DialogResult return_val;
            ConfigureDeviceDialog w = new ConfigureDeviceDialog(this);
            if (owner is System.Windows.Forms.Form)
                return_val = w.ShowDialog(owner as System.Windows.Forms.Form);
            else
                return_val = w.ShowDialog();
            if (return_val == DialogResult.Abort)
            {
                DeviceStateMachine = DeviceState.DEVICE_MORIBUND;
                Status = DeviceStatusType.DEVICE_REMOVED;
                SendErrorMessage(Product500Command.FATAL, "", "Device Removed");

                return CommandResult.Aborted;
            }

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// The 500 keeps its sensors' calibration itself, so there is nothing to configure here.
        /// </summary>
        public override CommandResult DeviceConfigureSensors(object owner)
        {
            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Carries replies, status changes and error messages to subscribers. Each raise in this
        /// class walks GetInvocationList, which returns a snapshot, so a handler can be removed
        /// during the walk.
        /// </summary>
        public override event DeviceMessageHandler DeviceMessageEvent;

        public override string DeviceName()
        {
            return Name;
        }
        
        /// <summary>
        /// Runs on the heartbeat thread until HeartbitStop is set, one pass about every second plus
        /// any wait. While INTERNAL_ERROR is on, a pass tries to rebuild the session. Otherwise,
        /// when no capture is running, it sends at most one request, in this priority order:
        /// pending capture, reset, queued setup entry, status poll. It then waits up to 10 seconds
        /// for InComingMsgHandler to set HeartbeatAutoResetEvent.
        /// </summary>
        public override void HeartbeatEventHandler()
        {
            // Counts consecutive timed-out waits. Only a wait that succeeds resets it to zero.
            uint failHbCount = 0;
            try
            {
                while (!HeartbitStop)
                {
                    try
                    {
                        if (DeviceStateIsOn(DeviceState.INTERNAL_ERROR))
                        {
                            // Reconnect path. A ping to unitAddress, with 100 as its timeout
                            // argument, decides whether to rebuild the session or only report the
                            // device as arriving.
                            if (Product500Session.Ping(unitAddress, 100) == CommandResult.Succeeded)
                            {
                                //Preset the listener socket reservation
                                Product500Session oldSession = product500Session;
                                // The field is cleared before the old session is stopped, so other
                                // methods see null rather than a session being torn down. Its
                                // handler is detached so that replies still arriving on it are not
                                // processed.
                                product500Session = null;
                                if (oldSession != null)
                                {
                                    oldSession.InComingMessageEvent -= InComingMsgHandler;
                                    oldSession.SessionStop();
                                    oldSession.Dispose();
                                }
                                // A fresh session on the same address and port. If Connect or
                                // SessionStart fails, INTERNAL_ERROR stays on and the next pass
                                // tries again. The handler is attached only after Connect
                                // succeeds.
                                product500Session = new Product500Session(unitAddress, unitPort);
                                if (Product500Session.Connect() == CommandResult.Succeeded)
                                {
                                    Product500Session.InComingMessageEvent += InComingMsgHandler;
                                    if (Product500Session.SessionStart() == CommandResult.Succeeded)
                                    {
                                        // Sends CLOSE on the new session and pauses 2 seconds
                                        // before leaving the error state. GetSensorInfo then
                                        // queues the hardware version, serial number and host ID
                                        // reads for the following idle passes.
                                        Product500Session.SendDeviceClose();
                                        Thread.Sleep(2000);

                                        DeviceStateTurnOff(DeviceState.INTERNAL_ERROR);

                                        GetSensorInfo();
                                    }
                                }
                            }
                            else
                            {
                                //Fire device arrived event to GUI
                                DeviceMessageArgs m = new DeviceMessageArgs();
                                // The ping failed, so listeners are told the device is arriving on
                                // every pass until a ping succeeds. An empty PDSImage is attached
                                // rather than leaving PdsImage unset.
                                DeviceMessage dm = new DeviceMessage();
                                dm.Command = Product500Command.STATUS;
                                dm.IsImage = false;
                                dm.IsCorrect = true;
                                dm.IsImageCompleted = false;
                                dm.Status = DeviceStatusType.DEVICE_ARRIVING;
                                dm.PdsImage = new PDSImage();
                                m.SrvMessage = dm;

                                if (DeviceMessageEvent != null)
                                {
                                    foreach (Delegate d in DeviceMessageEvent.GetInvocationList())
                                    {
                                        DeviceMessageHandler handler = (DeviceMessageHandler)d;
                                        handler(this, m);
                                    }
                                }
                            }
                        }
                        else
                        {
                            lock (heartbitLock)
                            {
                                // Reset first, so a Set left over from an earlier reply cannot end
                                // this pass's wait before its own request has been answered.
                                HeartbeatAutoResetEvent.Reset();

                                if (!DeviceStateIsOn(DeviceState.DEVICE_CAPTURING))
                                {
                                    // Parameterless ping on the current session. When it fails,
                                    // the else branch reports the loss and turns on
                                    // INTERNAL_ERROR.
                                    if (Product500Session.Ping() == CommandResult.Succeeded)
                                    {
                                        // Checked again after the ping because DEVICE_CAPTURING
                                        // can be turned on elsewhere. For example,
                                        // ConvertMessageState turns it on when a reply reports
                                        // CLEAR, WAITXRAY or PROCESSING.
                                        if (!DeviceStateIsOn(DeviceState.DEVICE_CAPTURING))
                                        {
                                            //send CAPTURE after we sent it's request ...                                    
                                            if (DeviceStateIsOn(DeviceState.SEND_CAPTURE))
                                            {
                                                // The SEND_CAPTURE flag set by DeviceCapture becomes
                                                // a real CAPTURE here. DEVICE_CAPTURING goes on
                                                // first, so later passes send nothing until a CLOSE,
                                                // a cancel or a FATAL turns it off.
                                                DeviceStateTurnOff(DeviceState.SEND_CAPTURE);

                                                DeviceStateTurnOn(DeviceState.DEVICE_CAPTURING);

                                                SendDeviceCapture(ImageMode.ANIMAGE);
                                                // Sets the event itself so the wait below returns at
                                                // once and a capture pass never counts as a missed
                                                // heartbeat.
                                                HeartbeatAutoResetEvent.Set();
                                            }
                                                // device RESET message arrives
                                            else if (ResetRequest == true)
                                            {
                                                DeviceReset(); //will send "CLOSE" internally
                                                ResetRequest = false;
                                            }
                                            else if(this.SensorSetupCommands.Count > 0)
                                            {
                                                
                                                // Takes one queued entry per pass and sends it as a
                                                // set when SetCmd is true, otherwise as a get. The
                                                // entry is removed even if the send fails, so a
                                                // failed entry is not tried again.
                                                SensorSetupList curCmd = SensorSetupCommands[0];

                                                if (curCmd.SetCmd)
                                                {
                                                    DeviceParameterSet(curCmd.SensorCommand, curCmd.Value);
                                                }
                                                else
                                                {
                                                    DeviceParameterGet(curCmd.SensorCommand);
                                                }
                                                SensorSetupCommands.RemoveAt(0);
                                            } 
                                            else
                                            {
                                                DeviceStatus();//normal heart beat
                                            }

                                            // These replies set the event: STATUS reporting READY;
                                            // the XRayTimeout, HardwareVersion, SerialNumber and
                                            // HostID GETPARAM replies; and successful SETPARAM
                                            // replies for HostID, HostIP, NetMask and Gateway. Any
                                            // other outcome lets the wait run the full 10 seconds
                                            // and counts as a miss.
                                            if (!HeartbeatAutoResetEvent.WaitOne(10000)) //10 seconds
                                            {
                                                failHbCount++;

                                                // Worked count: misses 1 and 2 only increment the
                                                // counter. The third gives 3 > 2, so the session is
                                                // stopped, disposed and dropped, and INTERNAL_ERROR
                                                // sends the next pass down the reconnect path.
                                                if (failHbCount > hbCountConst)
                                                {
                                                    // something bad happened
                                                    if (Product500Session != null)
                                                    {
                                                        this.Product500Session.SessionStop();
                                                        this.product500Session.Dispose();
                                                        Product500Session = null;
                                                    }
                                                    DeviceStateTurnOn(DeviceState.INTERNAL_ERROR);
                                                }
                                            }
                                            else
                                            {
                                                failHbCount = 0;
                                            }
                                        }
                                    }
                                    //We cannot establish connection with board, or no response.
                                    else 
                                    {
                                        //Fire device arrived event to GUI
                                        DeviceMessageArgs m = new DeviceMessageArgs();
                                        // The ping failed on a live session. If a capture was
                                        // running, listeners get a CLOSE with IDLE and the
                                        // capturing flag is cleared; otherwise they get a STATUS
                                        // with MIA.
                                        DeviceMessage dm = new DeviceMessage();

                                        dm.IsImage = false;
                                        dm.IsCorrect = true;
                                        dm.IsImageCompleted = false;
                                        dm.PdsImage = new PDSImage();
                                        m.SrvMessage = dm;

                                        if (DeviceStateIsOn(DeviceState.DEVICE_CAPTURING))
                                        {
                                            dm.Command = Product500Command.CLOSE;
                                            dm.Status = DeviceStatusType.DEVICE_IDLE;
                                            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);
                                        }
                                        else
                                        {
                                            dm.Command = Product500Command.STATUS;
                                            dm.Status = DeviceStatusType.DEVICE_MIA;
                                        }

                                        //Be ready to reestablish the connection, start over
                                        if (DeviceMessageEvent != null)
                                        {
                                            foreach (Delegate d in DeviceMessageEvent.GetInvocationList())
                                            {
                                                DeviceMessageHandler handler = (DeviceMessageHandler)d;
                                                handler(this, m);
                                            }
                                        }

                                        // The session object is left in place here. The reconnect
                                        // path detaches, stops and disposes it before creating a
                                        // new one.
                                        DeviceStateTurnOn(DeviceState.INTERNAL_ERROR);
                                    }
                                }
                            }
                        }

                        // One-second pause between passes. The catch below swallows any exception
                        // from a pass, so the loop keeps running.
                        Thread.Sleep(1000); // so we heartbeat
                    }
                    catch(Exception)
                    {

                    }
                }

                // Cleared on exit, as DeviceOpen also does before starting a new thread on this
                // instance.
                HeartbitStop = false;
            }
            catch (Exception) { }
        
        }

        /// <summary>
        /// Closes the current capture on the device by the session's CaptureSessionID and registers
        /// a CLOSE under that ID, which the CLOSE reply handler later removes. Without a session ID
        /// it fails without sending anything; without a session it sets ARRIVING. In every case,
        /// exceptions included, DEVICE_CAPTURING is turned off at the end.
        /// </summary>
        public override CommandResult DeviceCaptureClose()
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        // A null or empty ID both mean no capture session is open, and nothing is
                        // sent.
                        if (this.Product500Session.CaptureSessionID != "" && this.Product500Session.CaptureSessionID != null)
                        {
                            this.Product500Session.SendDeviceClose();
                            result = cmdManager.AddCommand(this.Product500Session.CaptureSessionID, Product500Command.CLOSE);
                            errorMessage = "";
                        }
                        else
                        {
                            result = CommandResult.Failed;
                            errorMessage = "No need to send CLOSE because the CAPTURE session is not open.";
                        }
                    }
                }
                else
                {
                    errorMessage = "Close FAILED because MPSe session object is NULL.";
                    SetState(DeviceStatusType.DEVICE_ARRIVING);
                    result = CommandResult.Failed;
                }

                // Only failures that carry a message are traced. Listeners are not told about a
                // failed close.
                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.Close: " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.Close FAILED due to exception: ", ex);
                result = CommandResult.Failed;
            }
            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);
            return result;
        }

        /// <summary>
        /// The status poll the heartbeat sends when nothing else is pending. Session.Status fills
        /// the message ID, which is registered as a STATUS command so the reply can be matched. A
        /// MIA status refuses the poll; a null session sets OFFLINE and sends a FATAL error
        /// message.
        /// </summary>
        public override CommandResult DeviceStatus()
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (this.Status == DeviceStatusType.DEVICE_MIA)
                        {
                            errorMessage = "Request Status FAILED because device is not found.";
                            result = CommandResult.Failed;
                        }
                        else
                        {
                            string tempMsgId = "";
                            this.Product500Session.Status(ref tempMsgId);
                            if (cmdManager != null)
                            {
                                result = cmdManager.AddCommand(tempMsgId, Product500Command.STATUS);
                            }
                            errorMessage = "";
                        }
                    }
                }
                else
                {
                    // With no session, listeners receive an OFFLINE state and a FATAL message each
                    // time the poll runs, and the method returns before the shared failure report.
                    SetState(DeviceStatusType.DEVICE_OFFLINE);// Set device offline for update device status in GUI
                    errorMessage = "Request Status FAILED because MPSe session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                // A refused poll sends a STATUS error to listeners on every heartbeat pass while
                // the device stays MIA.
                if (result == CommandResult.Failed)
                {
                    MelraviaTrace.TraceError("VisionDX.RequestStatus: " + errorMessage);
                    SendErrorMessage(Product500Command.STATUS, "", errorMessage);
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.RequestStatus FAILED due to exception: ", ex);
                SendErrorMessage(Product500Command.STATUS, "", "Request Status FAILED due to internal error exception. Please restart melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Only raises SEND_CAPTURE and returns success at once. The heartbeat sends the CAPTURE on
        /// its next idle pass through SendDeviceCapture, so this result says nothing about whether
        /// the device accepted it.
        /// </summary>
        public override CommandResult DeviceCapture(ImageMode picMode)
        {
            DeviceStateTurnOn(DeviceState.SEND_CAPTURE);
            return CommandResult.Succeeded;
        }

        //Send capture now!
        public CommandResult SendDeviceCapture(ImageMode picMode)
        {
            // Sends CAPTURE directly while Status is READY. Under CAPTURE or IMGRDY it first
            // honours a pending cancel, then rechecks Status under stateLock and sends only if it
            // has become READY; otherwise the failure text names the current state. Any other
            // status fails with its name, and a null session sets OFFLINE and sends FATAL.
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (Product500Session != null)
                {
                    string msgId = "";

                    if (Status == DeviceStatusType.DEVICE_READY)
                    {
                        lock (stateLock)
                        {
                            msgId = "";
                            Product500Session.Capture(picMode, ref msgId);
                            result = cmdManager.AddCommand(msgId, Product500Command.CAPTURE);
                            errorMessage = "";
                            // A send made from READY clears any earlier cancel, so the next
                            // capture is not suppressed.
                            IsCaptureCancel = false;
                        }
                    }
                    else if(Status == DeviceStatusType.DEVICE_CAPTURE || Status == DeviceStatusType.DEVICE_IMGRDY)
                    {
                        if (IsCaptureCancel)
                        {
                            MelraviaTrace.TraceInformation("CaptureCancel has been sent, will not send CAPTURE.");
                            return CommandResult.Succeeded;
                        }
                        
                        lock (stateLock)
                        {
                            if (base.Status == DeviceStatusType.DEVICE_READY)
                            {
                                msgId = "";
                                Product500Session.Capture(picMode, ref msgId);
                                result = cmdManager.AddCommand(msgId, Product500Command.CAPTURE);
                                errorMessage = "";
                            }
                            else
                            {
                                if (base.Status == DeviceStatusType.DEVICE_MIA)
                                {
                                    errorMessage = "Product500.Capture FAILED because device is not found.";
                                    result = CommandResult.Failed;
                                }
                                if (base.Status == DeviceStatusType.DEVICE_ARRIVING)
                                {
                                    errorMessage = "Product500.Capture FAILED because device is not ready.";
                                    result = CommandResult.Failed;
                                }
                                if (base.Status == DeviceStatusType.DEVICE_PROC)
                                {
                                    errorMessage = "Product500.Capture FAILED because device is busy.";
                                    result = CommandResult.Failed;
                                }
                                if (base.Status == DeviceStatusType.DEVICE_IMGRDY)
                                {
                                    errorMessage = "Product500.Capture FAILED because device is busy(connected and protected).";
                                    result = CommandResult.Failed;
                                }
                                if (base.Status == DeviceStatusType.DEVICE_CAPTURE)
                                {
                                    errorMessage = "Product500.Capture FAILED because device is busy(processing image).";
                                    result = CommandResult.Failed;
                                }
                            }
                        }
                    }
                    else
                    {
                        errorMessage = "Product500.Capture FAILED because Device is in " + Status.ToString();
                        result = CommandResult.Failed;
                    }
                }
                else
                {
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    errorMessage = "Product500.Capture FAILED because Product500Session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                // Listeners get a fixed acquisition-failed text; the specific reason goes only to
                // the trace.
                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.Capture: " + errorMessage);
                    SendErrorMessage(Product500Command.CAPTURE, "", "Acquisition FAILED, please check the device and try again or restart melravia imaging.");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.Capture FAILED due to exception: ", ex.Message);
                SendErrorMessage(Product500Command.CAPTURE, "", "Acquisition FAILED, please check the device and restart melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Requests the image again while Status is IMGRDY, registering the GET under
        /// CaptureSessionID. Any other status fails, and listeners get a GET error carrying the
        /// session ID. A null session sets OFFLINE and returns early.
        /// </summary>
        public override CommandResult DeviceGet(ImageMode picMode)
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (base.Status != DeviceStatusType.DEVICE_IMGRDY)
                        {
                            errorMessage = "Get FAILED because device Status is " + base.Status.ToString() + " NOT IMGRDY";
                            result = CommandResult.Failed;
                        }
                        else
                        {
                            this.Product500Session.Get(picMode);
                            result = cmdManager.AddCommand(this.Product500Session.CaptureSessionID, Product500Command.GET);
                            errorMessage = "";
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    errorMessage = "Get FAILED because MPSe session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.Get: " + errorMessage);
                    SendErrorMessage(Product500Command.GET, this.Product500Session.CaptureSessionID, "GET FAILED, please check the device and restart melravia imaging.");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.Get FAILED due to exception: ", ex);
                SendErrorMessage(Product500Command.GET, this.Product500Session.CaptureSessionID, "GET FAILED, please restart melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Cancels a running capture by sending CLOSE and registering CANCELCAPTURE under
        /// CaptureSessionID; the CLOSE reply handler removes CANCELCAPTURE along with CLOSE and
        /// CAPTURE for that ID. IsCaptureCancel then makes SendDeviceCapture skip while Status is
        /// CAPTURE or IMGRDY. DEVICE_CAPTURING is turned off at the end, except when the session is
        /// null, which returns early after setting ARRIVING.
        /// </summary>
        public override CommandResult DeviceCaptureCancel()
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (this.Status == DeviceStatusType.DEVICE_MIA)
                        {
                            errorMessage = "Cancel Capture FAILED because device is Not Found";
                            SendErrorMessage("STATUS", "", errorMessage);
                            result = CommandResult.Failed;
                        }
                        else if (this.Product500Session.CaptureSessionID != "" && this.Product500Session.CaptureSessionID != null)
                        {
                            IsCaptureCancel = true;

                            this.Product500Session.SendDeviceClose();
                            result = cmdManager.AddCommand(this.Product500Session.CaptureSessionID, Product500Command.CANCELCAPTURE);
                            errorMessage = "";
                        }
                        else
                        {
                            result = CommandResult.Failed;
                            errorMessage = "CancelCapture: No need to send CLOSE because the CAPTURE session is not open.";
                        }
                    }
                }
                else
                {
                    base.Status = DeviceStatusType.DEVICE_ARRIVING;
                    errorMessage = "CaptureCancel FAILED because MPSe session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.CaptureCancel: " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.CaptureCancel FAILED due to exception: ", ex);

                result = CommandResult.Failed;
            }
            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);
            return result;
        }

        /// <summary>
        /// Writes one device parameter. It is refused while MIA or ARRIVING. Otherwise it is sent
        /// with a message ID registered as SETPARAM, which is what lets the reply through
        /// InComingMsgHandler's registration check. The heartbeat calls it for queued set entries.
        /// </summary>
        public override CommandResult DeviceParameterSet(string param, string value)
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (this.Status == DeviceStatusType.DEVICE_MIA)
                        {
                            errorMessage = "Set parameter FAILED because device is not found.";
                            result = CommandResult.Failed;
                        }
                        else if (this.Status == DeviceStatusType.DEVICE_ARRIVING)
                        {
                            errorMessage = "Set parameter FAILED because device is not ready.";
                            result = CommandResult.Failed;
                        }
                        else
                        {
                            string msgId = "";
                            Product500Session.SendMessageToDevice(param, value, ref msgId);
                            result = cmdManager.AddCommand(msgId, Product500Command.SETPARAM);
                            errorMessage = "";
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    errorMessage = "Set Paramter FAILED, MPSe session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.SetParameter: " + errorMessage);
                    SendErrorMessage(Product500Command.SETPARAM, "", "SET " + param + " to " + value + " FAILED. Please check the device and try again OR restart melravia imaging.");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.SetParameter: exception: ", ex);
                SendErrorMessage(Product500Command.SETPARAM, "", "SET parameter " + param + " to " + value + " FAILED. Please check the device and restart melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Reads one device parameter and is refused only while MIA, so unlike DeviceParameterSet
        /// it is still sent while ARRIVING. The GETPARAM registration lets the reply through to the
        /// branch that stores XRayTimeout, the versions, the serial number and the host ID.
        /// </summary>
        public override CommandResult DeviceParameterGet(string param)
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (this.Status == DeviceStatusType.DEVICE_MIA)
                        {
                            errorMessage = "Get parameter FAILED because device is not found.";
                            result = CommandResult.Failed;
                        }
                        else
                        {
                            string msgId = "";
                            Product500Session.SendMessageToDevice(param, ref msgId);
                            result = cmdManager.AddCommand(msgId, Product500Command.GETPARAM);
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    errorMessage = "Get Paramter FAILED because Product500 session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.GetParameter: " + errorMessage);
                    SendErrorMessage(Product500Command.GETPARAM, "", "Get parameter " + param + " FAILED. Please check the device and try again OR restart melravia imaging.");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.GetParameter: exception: ", ex);
                SendErrorMessage(Product500Command.GETPARAM, "", "Get parameter " + param + " FAILED. Please check the device and restart melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Stops cmdManager's timer before anything else, even when the session is null. It then
        /// sends a reset unless the device is MIA. No command is registered for the reset.
        /// </summary>
        public override CommandResult DeviceReset()
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (cmdManager != null)
                {
                    cmdManager.StopTimer();
                }
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (this.Status == DeviceStatusType.DEVICE_MIA)
                        {
                            errorMessage = "Reset FAILED because device is not found.";
                            result = CommandResult.Failed;
                        }
                        else
                        {
                            this.Product500Session.SendDeviceReset();
                        }
                    }
                }
                else
                {
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    errorMessage = "Reset FAILED because MPSe session object is NULL.";
                    MelraviaTrace.TraceError(errorMessage);
                    SendErrorMessage(Product500Command.FATAL, "", errorMessage);
                    return CommandResult.Failed;
                }

                if (result == CommandResult.Failed)
                {
                    MelraviaTrace.TraceError("VisionDX.Reset: " + errorMessage);
                    SendErrorMessage(Product500Command.RESET, "", "RESET FAILED. Please check the deivce and restart the melravia imaging.");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.Reset: exception: ", ex);
                SendErrorMessage(Product500Command.RESET, "", "RESET FAILED. Please check the deivce and restart the melravia imaging.");
                result = CommandResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Only stores the resolution. When a completed image arrives, InComingMsgHandler reads
        /// TargetResolution to pick the DPI and to decide whether to resize.
        /// </summary>
        public override CommandResult DeviceSetResolution(Resolution res)
        {
            TargetResolution = (uint)res;
            MelraviaTrace.TraceInformation("VisionDX.SetResolution to {0}", res.ToString());

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Worked example: spv 50 gives 0.5 × 1024 = 512, and spv 95 gives 972.8, which
        /// Convert.ToInt32 rounds to 973. Nothing clamps the input, so values above 100 give
        /// results above 1024.
        /// </summary>
        public override CommandResult DeviceSetSaturatedPixelValue(float spv)
        {
            // convert percentage to pixel Value (1024 Max Pixel Value)
            saturatedPixelValue = Convert.ToInt32((spv / 100) * 1024.0F);

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Only flags the reset for the heartbeat, which sends it on an idle pass, then blocks the
        /// caller for 4 seconds. It returns success whether or not the reset went out in that time.
        /// </summary>
        public CommandResult RequestDeviceReset()
        {
            ResetRequest = true;

            Thread.Sleep(4000);

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Queues a parameter write for the heartbeat and returns before anything is sent. The
        /// device's answer later reaches listeners as a SETPARAM message.
        /// </summary>
        public CommandResult SaveSettings(string command, string value)
        {
            SensorSetupList p = new SensorSetupList();
            p.CmdTimeout = 0;
            p.SetCmd = true;
            p.SensorCommand = command;
            p.Value = value;

            SensorSetupCommands.Add(p);

            return CommandResult.Succeeded;
        }        

        /// <summary>
        /// Queues four writes in this order: host ID, address, net mask, gateway. p can be reused
        /// because SensorSetupList is a struct, so Add stores a copy and changing p afterwards
        /// leaves entries already queued untouched.
        /// </summary>
        public CommandResult SaveConfigToDevice()
        {
            SensorSetupList p = new SensorSetupList();
            p.CmdTimeout = 0;
            p.SetCmd = true;
            p.SensorCommand = "HostID";
            p.Value = this.ModuleName;
            SensorSetupCommands.Add(p);

            p.SensorCommand = "HostIP";
            p.Value = this.UnitAddress;
            SensorSetupCommands.Add(p);

            p.SensorCommand = "NetMask";
            p.Value = this.UnitNetMask;
            SensorSetupCommands.Add(p);

            p.SensorCommand = "Gateway";
            p.Value = this.UnitGateway;
            SensorSetupCommands.Add(p);

            return CommandResult.Succeeded;
        }
        
        /// <summary>
        /// Unsubscribes every listener first, so nothing produced by the shutdown reaches them. The
        /// rest runs only when a heartbeat thread exists: it sets the stop flag, sets the event to
        /// cut short a pending wait, closes any capture, joins the thread with no time limit and
        /// stops the session. Exceptions are logged and success is still returned.
        /// </summary>
        public override CommandResult DeviceClose()
        {
            try
            {
                RemoveAllDeviceMessageHandler();
                if (HeartbeatThread != null)
                {
                    // The heartbeat is woken from its wait and joined, so it has ended before
                    // a later DeviceOpen starts another.
                    HeartbitStop = true;
                    DeviceBase.HeartbeatAutoResetEvent.Set();

                    DeviceCaptureClose();

                    HeartbeatThread.Join();

                    HeartbeatThread = null;

                    if (Product500Session != null)
                    {
                        Product500Session.SessionStop();
                        Product500Session = null;
                    }
                }
                return CommandResult.Succeeded;
            }
            catch(Exception e)
            {
                MelraviaTrace.TraceWarning("DeviceClose()" + e.Message + e.StackTrace);
                return CommandResult.Succeeded;
            }
        }

        /// <summary>
        /// Queues reads of HardwareVersion, SerialNumber and HostID. Their replies update
        /// HardwareVersion and FirmwareVersion, SensorSN and SerialNumber, and ModuleName. The same
        /// struct-copy rule as in SaveConfigToDevice lets p be reused.
        /// </summary>
        public CommandResult GetSensorInfo()
        {
            SensorSetupList p = new SensorSetupList();
            p.CmdTimeout = 0;
            p.SetCmd = false;
            p.Value = "";

            p.SensorCommand = "HardwareVersion";
            this.SensorSetupCommands.Add(p);
            p.SensorCommand = "SerialNumber";
            this.SensorSetupCommands.Add(p);
            p.SensorCommand = "HostID";
            this.SensorSetupCommands.Add(p);

            return CommandResult.Succeeded;
        }

        /// <summary>
        /// Turning INTERNAL_ERROR on sends the new thread's first pass down the reconnect path, and
        /// clearing DEVICE_CAPTURING lets the normal path send requests once connected. The
        /// XRayTimeout read queued here goes ahead of the sensor-info reads that the reconnect adds
        /// later.
        /// </summary>
        public override CommandResult DeviceOpen()
        {
            DeviceStateTurnOn(DeviceState.INTERNAL_ERROR);
            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);

            SensorSetupList p = new SensorSetupList();
            p.CmdTimeout = 0;
            p.SetCmd = false;
            p.Value = "";

            p.SensorCommand = "XRayTimeout";
            this.SensorSetupCommands.Add(p);

            HeartbitStop = false;

            // Cleared so that a Set left over from a previous run cannot end the first wait early.
            DeviceBase.HeartbeatAutoResetEvent.Reset();

            XrayTimeoutRequest = true;
            
            //Listening thread to handle listening the message from board
            HeartbeatThread = new Thread(new ThreadStart(this.HeartbeatEventHandler));
            HeartbeatThread.Name = "Product500 Heartbeat";
            HeartbeatThread.Priority = ThreadPriority.Normal;

            // The thread takes the library culture, so resource lookups made on it follow
            // Rules.LibraryCulture rather than the culture of the starting thread.
            HeartbeatThread.CurrentUICulture = Rules.LibraryCulture;

            HeartbeatThread.Start();
            return CommandResult.Succeeded;
        }
        
        /// <summary>
        /// Handles each reply raised by the session's InComingMessageEvent in two locked steps. The
        /// first filters by registration. The second builds a DeviceMessage, decodes completed
        /// images, updates Status and forwards the message. For any message that passes the filter,
        /// an exception is logged and unsubscribes every listener, and the event args are disposed
        /// in finally.
        /// </summary>
        private unsafe void InComingMsgHandler(object sender, Panoramic.SensorController.InComingMessageEventArgs args)
        {
            InComingMessageEventArgs e = (InComingMessageEventArgs)args;
            DeviceMessage dm = null;
            //The incoming message is not irrelative command, send back bad status
            // Checked under the lock the send-and-register calls hold, so a reply that
            // comes back at once still finds its command registered.
            lock (stateLock)
            {
            // A registered reply has its registration dropped here, except CAPTURE and CLOSE,
            // whose branches below remove them. An unregistered reply survives only for INTERNAL,
            // FATAL, CAPTURE, CLOSE and STATUS. Anything else, such as an unmatched GETPARAM, is
            // traced and dropped.
            if (cmdManager.FindCommand(e.rspMsg.MessageId, e.rspMsg.Command))
            {
                //Remove all syncronized command except capture and close, wait for heartbeat removing this time.
                if (e.rspMsg.Command != Product500Command.CAPTURE && e.rspMsg.Command != Product500Command.CLOSE)
                {
                    cmdManager.RemoveCommand(e.rspMsg.MessageId, e.rspMsg.Command);
                }
            }
            else
            {
                if (e.rspMsg.Command != Product500Command.INTERNAL && e.rspMsg.Command != Product500Command.FATAL &&
                        e.rspMsg.Command != Product500Command.CAPTURE && e.rspMsg.Command != Product500Command.CLOSE &&
                        e.rspMsg.Command != Product500Command.STATUS)
                {
                    MelraviaTrace.TraceError("Product500.InComingMsgHandler - Invalid: {0}, ID: {1}", e.rspMsg.Command, e.rspMsg.MessageId);
                    return;
                }
            }
            }

            try
            {
                lock (stateLock)
                {
                    dm = new DeviceMessage();
                    dm.MessageId = e.rspMsg.MessageId;
                    dm.Command = e.rspMsg.Command;
                    dm.CurrentLength = e.rspMsg.MsgLength;
                    dm.DataLength = e.rspMsg.DataLength;
                    dm.IsCorrect = e.rspMsg.MsgCorrect;
                    //Update Image Member
                    if (e.rspMsg.MsgCorrect)
                    {
                        if (e.rspMsg.Command.Equals(Product500Command.CAPTURE) || e.rspMsg.Command.Equals(Product500Command.GET))
                        {
                            dm.IsImage = true;
                        }
                    }

                    dm.IsImageCompleted = e.rspMsg.Completed;
                    // ConvertMessageState runs for every reply, not just STATUS, so its
                    // DEVICE_STBY and DEVICE_CAPTURING side effects follow whatever state string
                    // any reply carries.
                    dm.Status = this.ConvertMessageState(e.rspMsg.State);
                    dm.ParamName = e.rspMsg.ParamName;
                    dm.ParamValue = e.rspMsg.ParamValue;
                    dm.PdsImage.Chromaticity = ImageChromaticity.MONOCHROMATIC;
                    //Update PDS Image
                    if (dm.IsCorrect && dm.IsImage && dm.IsImageCompleted)
                    {
                        // The image time is this machine's local time at the moment the completed
                        // reply is decoded.
                        dm.PdsImage.ImageDateTime = DateTime.Now;
                        // Extract other necessary parameters from the message
                        // Mode -> Resolution -> PixelPerMeter -> Width -> Height -> DataLength
                        Byte m_mode = 0;
                        UInt16 m_w = 0;
                        UInt16 m_h = 0;
                        UInt16 m_paddingBytes = 0;
                        uint m_dataLength = 0;
                        uint ImagesPerMeterX = 0;
                        // The header fields read below end at byte 42, the last being a 4-byte
                        // read at offset 38. A shorter or missing body is therefore rejected
                        // before any pointer access.
                        if (e.rspMsg.MsgBody == null || e.rspMsg.MsgBody.Length < 42)
                        {
                            throw new Exception("Image header is incomplete");
                        }
                        // Pinning keeps the garbage collector from moving the body while raw
                        // pointers into it are in use.
                        fixed (byte* msgReferenceB = e.rspMsg.MsgBody)
                        {

                            // Reads a mode byte and 32-bit fields at fixed offsets. Width and
                            // height keep only the low 16 bits of their fields. The field at
                            // offset 10 is used below as the distance from the body start to the
                            // pixel data.
                            m_mode = *(msgReferenceB + 28);

                            m_w = ((UInt16)(*(uint*)(msgReferenceB + 18)));
                            m_h = ((UInt16)(*(uint*)(msgReferenceB + 22)));
                            //Get DataoffSet
                            m_paddingBytes = (UInt16)(*(uint*)(msgReferenceB + 10));
                            m_dataLength = (*(uint*)(msgReferenceB + 34));
                            ImagesPerMeterX = (*(uint*)(msgReferenceB + 38));
                        }
                        // The sensor type is guessed from height and width, and SerialNumber is
                        // then set from that type, overwriting any serial number read earlier from
                        // the device.
                        DeviceSensor.CurrentType = DeviceSensor.GuessSensorTypeFromImageSize(m_h, m_w);

                        DeviceSensor.SerialNumber = String.Format("Size {0}", DeviceSensor.CurrentType - 1);

                        // The m_dataLengthPadding computed below is the row length in 4-byte words
                        // for 16-bit pixels, rounded up. Width 1262 gives (2524 + 3) / 4 = 631
                        // words, which is 2524 bytes. Width 1263 gives 632 words, which is 2528
                        // bytes, two of them padding.
                        dm.PdsImage.ImageHeight = m_h;
                        dm.PdsImage.ImageWidth = m_w;
                        //Calculate the ImageData length including padding zero
                        UInt32 m_dataLengthPadding = (UInt32)((m_w * 16 / 8 + 3) / 4);

                        // With full accuracy, the DPI comes from the header's per-meter value
                        // divided by 39.37 inches per meter, so 23622 gives 600. The two fixed
                        // settings report 300 or 600. Any other TargetResolution leaves DpiX and
                        // DpiY unset here.
                        if (TargetResolution == (uint)Resolution.RES_FULLACC)
                        {
                            dm.PdsImage.DpiX = Convert.ToUInt16(ImagesPerMeterX / 39.37);
                            dm.PdsImage.DpiY = Convert.ToUInt16(ImagesPerMeterX / 39.37);
                        }
                        else if (TargetResolution == (uint)Resolution.RES_300BPI)
                        {
                            dm.PdsImage.DpiX = 300;
                            dm.PdsImage.DpiY = 300;
                        }
                        else if (TargetResolution == (uint)Resolution.RES_600BPI)
                        {
                            dm.PdsImage.DpiX = 600;
                            dm.PdsImage.DpiY = 600;
                        }

                        // Any mode byte up to the GRAY8 value becomes an 8-bit gray image with no
                        // byte swap, resize or filters. Only ANIMAGE takes the full path, and any
                        // other mode leaves FilterImage unassigned here.
                        if (m_mode <= (byte)ImageMode.GRAY8)
                        {
                            dm.PdsImage.ImgMode = ImageMode.GRAY8;
                            dm.PdsImage.FilterImage = new PFImage(e.rspMsg.MsgBody, (UInt16)ImageMode.GRAY8, (UInt32)m_paddingBytes,
                                                                m_h, m_w, (UInt16)m_dataLengthPadding, ImageChromaticity.MONOCHROMATIC, true);
                        }
                        else if (m_mode == ((byte)ImageMode.ANIMAGE))
                        {
                            dm.PdsImage.ImgMode = ImageMode.ANIMAGE;
                            //Av3 was big endian we need to swap it to little endian
                            long m_imageBytes = (long)m_paddingBytes + (long)m_h * m_dataLengthPadding * 4;
                            // Bound check before the swap: the data offset plus height × words per
                            // row × 4 must fit in the body. For example, offset 100, height 1640
                            // and 631 words need 100 + 4139360 = 4139460 bytes.
                            if (m_imageBytes > e.rspMsg.MsgBody.Length)
                            {
                                throw new Exception("Image data length exceeds message body");
                            }
                            // The swap writes back into MsgBody in place, so the PFImage built
                            // next reads the swapped bytes.
                            fixed (byte* m_cAImage = e.rspMsg.MsgBody)
                            {
                                uint* pAImage = (uint*)(m_cAImage + m_paddingBytes);
                                // Each 32-bit word is rewritten with the bytes of each 16-bit half
                                // swapped, so 0x11223344 becomes 0x22114433, reversing both pixels
                                // in the word. Rows are contiguous, so together the loops cover
                                // words 0 through height × words per row − 1.
                                for (uint irow = 0; irow < m_h; irow++)
                                {
                                    for (uint jcol = irow * m_dataLengthPadding; jcol < irow * m_dataLengthPadding + m_dataLengthPadding; jcol++)
                                    {
                                        //need to swap uint as big endian to little endian for Av3
                                        *(((int*)pAImage) + jcol) = (int)((*(((uint*)pAImage) + jcol) & 0xFF00FF00) >> 8) | ((int)(*(((uint*)pAImage) + jcol) & 0x00FF00FF) << 8);
                                    }
                                }
                            }
                            dm.PdsImage.FilterImage = new PFImage(e.rspMsg.MsgBody, (UInt16)ImageMode.ANIMAGE, (UInt32)m_paddingBytes,
                                                                m_h, m_w, (UInt16)m_dataLengthPadding, ImageChromaticity.MONOCHROMATIC, true);
                            // The image is resized from the sensor's pixels per meter to
                            // TargetResolution unless full accuracy is selected. A null Pixels
                            // afterwards is treated as a failed resize and ends in the outer
                            // catch, which also unsubscribes every listener.
                            if (TargetResolution != (uint)Resolution.RES_FULLACC)
                            {
                                dm.PdsImage.FilterImage.ResizeImage(this.DeviceSensor.PixelsPerMeterX, TargetResolution);
                            }
                            if (dm.PdsImage.FilterImage.Pixels == null)
                            {
                                throw new Exception("Imaging.ResizeImage Failed");
                            }
                            
                            //Apply SVP and Flip filter
                            
                            try
                            {
                                // Prefilters run on the image that is delivered. A failure is
                                // logged, and delivery goes on.

                                if (PreFilters != null)
                                {
                                    try
                                    {
                                        PreFilters.ApplyAllFilters(dm.PdsImage.FilterImage);
                                    }
                                    catch (Exception ex)
                                    {
                                        MelraviaTrace.TraceError("Prefilter - failure:" + ex.Message.ToString());
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                MelraviaTrace.TraceError("Product600.DeviceCapture.ApplyDefaultFilter Exception: {0}", ex.Message.ToString());
                            }

                            try
                            {
                                // The flip filter runs after the prefilters on every ANIMAGE
                                // image, whatever the resolution. A failure is only logged, and
                                // the image is still delivered.
                                DeviceSensor.FlipImageFilter.ApplyFilter(dm.PdsImage.FilterImage);
                                MelraviaTrace.TraceWarning("10) DeviceCaptureThreadHandler.FlipImageFilter done");
                            }
                            catch (Exception ex)
                            {
                                MelraviaTrace.TraceError("Product600.DeviceCapture.ApplyDefaultFilter Exception: {0}", ex.Message.ToString());
                            }
                        }
                    }

                    bool IsMessageToAppCorrect = true;

                    if (e.rspMsg.Command.Equals(Product500Command.STATUS))
                    {
                        if (dm.IsCorrect)
                        {
                            // Busy states reported by the device are stored as PROC rather than
                            // IMGRDY or CAPTURE, while dm keeps the reported state. A READY report
                            // also ends the heartbeat's wait.
                            if (dm.Status == DeviceStatusType.DEVICE_IMGRDY || dm.Status == DeviceStatusType.DEVICE_CAPTURE)
                            {
                                SetState(DeviceStatusType.DEVICE_PROC); //Do not send busy status to GUI
                            }
                            else
                            {
                                SetState(dm.Status);
                            }

                            dm.Text = "Product500: STATUS command with value = " + dm.Status.ToString();
                            IsMessageToAppCorrect = true;

                            if (dm.Status == DeviceStatusType.DEVICE_READY)
                            {
                                DeviceBase.HeartbeatAutoResetEvent.Set();
                            }
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Product500.InComingMsgHandler: error STATUS response msg: {0}", e.rspMsg.Error);
                            SetState(dm.Status);
                            dm.Text = "Got error STATUS message: " + e.rspMsg.Error;
                            IsMessageToAppCorrect = true;
                        }

                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.CAPTURE))
                    {
                        if (dm.IsCorrect)
                        {
                            // An incomplete image keeps Status at CAPTURE. A completed one drops
                            // the CAPTURE registration, stores IMGRDY and goes to listeners right
                            // here relabelled as CLOSE with the image attached.
                            // IsMessageToAppCorrect is then cleared so the common send below does
                            // not deliver it twice, and DeviceCaptureClose re-enters stateLock on
                            // this thread to ask the device to close.
                            if (dm.IsImageCompleted == false)
                            {
                                dm.Text = "Product500: CAPTURE response, image not completed yet.";
                                SetState(DeviceStatusType.DEVICE_CAPTURE);
                                dm.Status = DeviceStatusType.DEVICE_CAPTURE;
                                IsMessageToAppCorrect = true;
                            }
                            else
                            {
                                if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.CAPTURE))
                                {
                                    cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.CAPTURE);
                                }

                                dm.Text = "Product500: CAPTURE response, image COMPLETED.";
                                SetState(DeviceStatusType.DEVICE_IMGRDY);
                                dm.Status = DeviceStatusType.DEVICE_IMGRDY;
                                dm.Command = Product500Command.CLOSE;

                                DeviceMessageArgs m_args = new DeviceMessageArgs();
                                m_args.SrvMessage = dm;

                                if (this.DeviceMessageEvent != null)
                                {
                                    DeviceMessageHandler DMH = null;
                                    foreach (Delegate DMHandler in DeviceMessageEvent.GetInvocationList())
                                    {
                                        DMH = (DeviceMessageHandler)DMHandler;
                                        DMH(this, m_args);
                                    }
                                }

                                IsMessageToAppCorrect = false;

                                DeviceCaptureClose();
                                DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);

                            }
                        }
                        else
                        {
                            // A failed capture is closed the same way, but nothing reaches
                            // listeners from this reply; the later CLOSE reply reports READY.
                            MelraviaTrace.TraceError("Got error CAPTURE response: {0}", e.rspMsg.Error);
                            if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.CAPTURE))
                            {
                                cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.CAPTURE);
                            }

                            DeviceCaptureClose();
                            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);

                            IsMessageToAppCorrect = false;
                        }
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.GET))
                    {
                        // GET replies always reach listeners marked IMGRDY, whether complete or
                        // not. A failed GET is traced but not forwarded.
                        if (dm.IsCorrect)
                        {
                            if (dm.IsImageCompleted == false)
                            {
                                dm.Text = "Product500: GET response, image not completed yet.";
                            }
                            else
                            {
                                dm.Text = "Product500: GET response, image COMPLETED.";
                                if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.GET))
                                {
                                    cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.GET);
                                }
                            }
                            dm.Status = DeviceStatusType.DEVICE_IMGRDY;
                            IsMessageToAppCorrect = true;
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Got error GET response msg: {0}", e.rspMsg.Error);
                            dm.Text = "Got error GET response msg: " + e.rspMsg.Error;
                            if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.GET))
                            {
                                cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.GET);
                            }

                            IsMessageToAppCorrect = false;
                        }
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.CLOSE))
                    {
                        //Remove all the command except STATUS, for board is idle now.
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.CLOSE))
                        {
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.CLOSE);
                        }
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.CAPTURE))
                        {
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.CAPTURE);
                        }
                        if (cmdManager.FindCommand(e.rspMsg.MessageId, Product500Command.CANCELCAPTURE))
                        {
                            cmdManager.RemoveCommand(e.rspMsg.MessageId, Product500Command.CANCELCAPTURE);
                        }

                        // Status becomes READY whatever state the reply carried, and the message
                        // goes to listeners as a plain, non-image CLOSE.
                        SetState(DeviceStatusType.DEVICE_READY);
                        dm.Status = DeviceStatusType.DEVICE_READY;
                        dm.Command = Product500Command.CLOSE;
                        dm.IsImage = false;
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.GETPARAM))
                    {
                        // These name checks run whether or not the reply is marked correct, and
                        // each one ends the heartbeat's wait. Convert throws on a non-numeric
                        // value, which ends in the outer catch. Worked HardwareVersion: 16909060
                        // is 0x01020304, so " 1.2" is appended to HardwareVersion and " 3.4" to
                        // FirmwareVersion. Every such reply appends again rather than replacing.
                        if (e.rspMsg.ParamName.Equals("XRayTimeout"))
                        {
                            XRayTimeout = Convert.ToInt32(e.rspMsg.ParamValue);
                            DeviceBase.HeartbeatAutoResetEvent.Set();
                        }

                        if (dm.ParamName.Equals("HardwareVersion"))
                        {
                            uint vs = Convert.ToUInt32(dm.ParamValue);
                            uint vs1 = (vs >> 24) & 0xFF;
                            uint vs2 = (vs >> 16) & 0xFF;
                            uint vs3 = (vs >> 8) & 0xFF;
                            uint vs4 = (vs) & 0xFF;
                            this.HardwareVersion += (" " + vs1.ToString() + "." + vs2.ToString());
                            this.FirmwareVersion += (" " + vs3.ToString() + "." + vs4.ToString());
                            DeviceBase.HeartbeatAutoResetEvent.Set();
                        }
                        if (dm.ParamName.Equals("SerialNumber"))
                        {
                            // SensorSN gets the value appended, while SerialNumber is replaced
                            // outright.
                            this.SensorSN = this.SensorSN + " " + dm.ParamValue;

                            this.SerialNumber = dm.ParamValue;
                            DeviceBase.HeartbeatAutoResetEvent.Set();
                        }
                        if (dm.ParamName.Equals("HostID"))
                        {
                            this.ModuleName = dm.ParamValue;

                            DeviceBase.HeartbeatAutoResetEvent.Set();
                        }
                        if (dm.IsCorrect)
                        {
                            dm.Text = "Product500.InComingMsgHandler: GETPARAM response message.";
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Product500.InComingMsgHandler: error GETPARAM response message: {0}", e.rspMsg.Error);
                            dm.Text = "Product500.InComingMsgHandler: error GETPARAM response message: " + e.rspMsg.Error;
                        }
                        IsMessageToAppCorrect = true;
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.SETPARAM))
                    {
                        if (dm.IsCorrect)
                        {
                            dm.Text = "VisionDX: SETPARAM response message";
                            // Only these four names end the heartbeat's wait. A SETPARAM reply for
                            // any other name, or a failed one, lets the wait run its full 10
                            // seconds and counts as a miss.
                            if (dm.ParamName.Equals("HostID"))
                            {
                                DeviceBase.HeartbeatAutoResetEvent.Set();
                            }
                            if (dm.ParamName.Equals("HostIP"))
                            {

                                DeviceBase.HeartbeatAutoResetEvent.Set();
                            }
                            if (dm.ParamName.Equals("NetMask"))
                            {

                                DeviceBase.HeartbeatAutoResetEvent.Set();
                            }
                            if (dm.ParamName.Equals("Gateway"))
                            {

                                DeviceBase.HeartbeatAutoResetEvent.Set();
                            }
                        }
                        else
                        {
                            MelraviaTrace.TraceError("Product500.InComingMsgHandler: error SETPARAM response message: {0}", e.rspMsg.Error);
                            dm.Text = "Product500: error SETPARAM response message: " + e.rspMsg.Error;
                        }
                        IsMessageToAppCorrect = true;
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.INTERNAL))
                    {
                        // INTERNAL and FATAL both drop Status to ARRIVING. INTERNAL is relabelled
                        // STATUS for listeners, while FATAL keeps its own command and also clears
                        // DEVICE_CAPTURING.
                        MelraviaTrace.TraceInformation("VisionDX.InComingMsgHandler: got INTERNAL message from SDK.");
                        SetState(DeviceStatusType.DEVICE_ARRIVING);
                        dm.Command = Product500Command.STATUS;
                        dm.Status = DeviceStatusType.DEVICE_ARRIVING;
                        dm.Text = "Device Library internal ERROR, please check the device and " + Rules.ApplicationTitle;
                        IsMessageToAppCorrect = true;
                    }
                    else if (e.rspMsg.Command.Equals(Product500Command.FATAL))
                    {
                        SetState(DeviceStatusType.DEVICE_ARRIVING);
                        dm.Command = Product500Command.FATAL;
                        dm.Status = DeviceStatusType.DEVICE_ARRIVING;
                        dm.Text = "Device Library FATAL ERROR, please check the device AND restart " + Rules.ApplicationTitle;
                        IsMessageToAppCorrect = true;
                        DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);
                    }
                    else
                    {
                        MelraviaTrace.TraceWarning("Product500.InComingMsgHandler: Unexpected command \"{0}\" with msgId = {1}", e.rspMsg.Command, dm.MessageId);
                        IsMessageToAppCorrect = false;
                    }
                    //Fire device arrived event to GUI
                    if (IsMessageToAppCorrect && this.DeviceMessageEvent != null)
                    {
                        // Each listener gets its own DeviceMessageArgs wrapping the same dm and
                        // runs while stateLock is held. An exception thrown by a listener goes to
                        // the outer catch, which unsubscribes all of them.
                        DeviceMessageHandler DMH = null;
                        foreach (Delegate DMHandler in this.DeviceMessageEvent.GetInvocationList())
                        {
                            DMH = (DeviceMessageHandler)DMHandler;
                            DeviceMessageArgs m_args = new DeviceMessageArgs();
                            m_args.SrvMessage = dm;
                            DMH(this, m_args);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in decoding or delivery, including one thrown by a listener,
                // unsubscribes every listener, so none receives further messages until it
                // subscribes again.
                MelraviaTrace.TraceError("Product500.InComingMsgHandler Exception: {0}", ex.Message.ToString());
                //For the case GET Image return 0, stop apply GET Image and start Auto again.
                if (this.DeviceMessageEvent != null)
                {
                    DeviceMessageHandler DMH = null;
                    foreach (Delegate DMHandler in this.DeviceMessageEvent.GetInvocationList())
                    {
                        DMH = (DeviceMessageHandler)DMHandler;
                        this.DeviceMessageEvent -= DMH;
                    }
                }
            }
            finally
            {
                if (e!= null)
                {
                    e.Dispose();
                    e = null;
                }
            }
        }

        /// <summary>
        /// Error path toward listeners. Each handler runs in its own try, and one that throws is
        /// logged and unsubscribed while the rest still run. A full garbage collection and a wait
        /// for pending finalizers follow every handler, so each call blocks until finalizers have
        /// run. With no subscribers it only logs.
        /// </summary>
        public void FireDeviceMessageArrivedEvent(DeviceMessageArgs arg)
        {
            if (DeviceMessageEvent != null)
            {
                DeviceMessageHandler DMH = null;
                foreach (Delegate handler in DeviceMessageEvent.GetInvocationList())
                {
                    try
                    {
                        DMH = null;
                        DMH = (DeviceMessageHandler)handler;
                        DMH(this, arg);
                    }
                    catch (Exception ex)
                    {
                        if (DMH != null)
                        {
                            MelraviaTrace.TraceError("FireDeviceMessageArrivedEvent: Exception: {0}. Will remove Delegate.", ex.ToString());
                            this.DeviceMessageEvent -= DMH;
                        }
                        else
                        {
                            MelraviaTrace.TraceError("FireDeviceMessageArrivedEvent: Exception: {0}", ex.ToString());
                        }
                    }
                    finally
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
                if (arg != null)
                {
                    arg = null;
                }
            }
            else
            {
                MelraviaTrace.TraceError("FireDeviceMessageArrivedEvent: DeviceMessageArrivedEvent = NULL.");
            }
        }

        /// <summary>
        /// Removes each subscriber taken from a snapshot of the list, which is what allows removal
        /// during the loop. With no subscribers it logs a warning instead.
        /// </summary>
        public void RemoveAllDeviceMessageHandler()
        {
            if (this.DeviceMessageEvent != null)
            {
                try
                {
                    DeviceMessageHandler DMH = null;

                    foreach (Delegate handler in this.DeviceMessageEvent.GetInvocationList())
                    {
                        DMH = (DeviceMessageHandler)handler;
                        this.DeviceMessageEvent -= DMH;
                    }
                }
                catch (Exception ex)
                {
                    MelraviaTrace.TraceError("Product500.RemoveAllDeviceMessageHandler: Exception {0}", ex.Message);
                }
            }
            else
            {
                MelraviaTrace.TraceWarning("Product500.RemoveAllDeviceMessageHandler can't remove All DeviceMessageHandler because DeviceMessageEvent is null");
            }
        }

        /// <summary>
        /// Builds a message marked incorrect, carrying the current Status, and hands it to
        /// FireDeviceMessageArrivedEvent. Callers pass an empty msgId where no capture session
        /// applies.
        /// </summary>
        public void SendErrorMessage(string cmd, string msgId, string text)
        {
            try
            {
                DeviceMessage dm = new DeviceMessage();
                dm.IsCorrect = false;
                dm.Command = cmd;
                dm.MessageId = msgId;
                dm.Text = text;
                dm.Status = this.Status;
                DeviceMessageArgs arg = new DeviceMessageArgs(dm);
                FireDeviceMessageArrivedEvent(arg);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.SendErrorMessage exception: ", ex);
            }
        }

        /// <summary>
        /// Variant of DeviceCaptureClose for a given message ID. It sends CLOSE for msgId and
        /// registers it, and fails without sending when msgId is null or empty. A null session sets
        /// OFFLINE rather than ARRIVING. DEVICE_CAPTURING is turned off in every case.
        /// </summary>
        public CommandResult CaptureClose(string msgId)
        {
            CommandResult result = CommandResult.Succeeded;
            string errorMessage = "";
            try
            {
                if (this.Product500Session != null)
                {
                    lock (stateLock)
                    {
                        if (msgId != "" && msgId != null)
                        {
                            this.Product500Session.SendDeviceClose(msgId);
                            result = cmdManager.AddCommand(msgId, Product500Command.CLOSE);
                            errorMessage = "";
                        }
                        else
                        {
                            result = CommandResult.Failed;
                            errorMessage = "VisionDX.Close(msgId): No need to send CLOSE because the CAPTURE session is not open.";
                        }
                    }
                }
                else
                {
                    errorMessage = "VisionDX.Close(msgId) FAILED because Product500 session object is NULL.";
                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                    result = CommandResult.Failed;
                }

                if (result == CommandResult.Failed && !errorMessage.Equals(""))
                {
                    MelraviaTrace.TraceError("VisionDX.Close(msgId): " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("VisionDX.Close(msgId) FAILED due to exception: ", ex);
                result = CommandResult.Failed;
            }
            DeviceStateTurnOff(DeviceState.DEVICE_CAPTURING);
            return result;
        }

        #region Device Command internal methods

        /// <summary>
        /// Writes Status only when it differs, so repeated replies with the same state do not
        /// assign it again. An exception from the setter is logged and swallowed.
        /// </summary>
        public void SetState(DeviceStatusType ds)
        {
            DeviceStatusType oldState = Status;

            if (ds == oldState) return;

            try
            {
                Status = ds;
            }
            catch(Exception ex)
            {
                MelraviaTrace.TraceError("Product500.SetState Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Maps a device state string to a status. IDLE turns on DEVICE_STBY; CLEAR, WAITXRAY and
        /// PROCESSING turn on DEVICE_CAPTURING. IDLE and any unlisted string map to READY, and
        /// NOTRDY maps to ARRIVING. Matching is exact and case-sensitive, and a null string throws.
        /// </summary>
        public DeviceStatusType ConvertMessageState(string s)
        {
            if (s.Equals("IDLE"))
            {
                DeviceStateTurnOn(DeviceState.DEVICE_STBY);
                return DeviceStatusType.DEVICE_READY;
            }

            if (s.Equals("CLEAR"))
            {
                DeviceStateTurnOn(DeviceState.DEVICE_CAPTURING);
                return DeviceStatusType.DEVICE_CAPTURE;
            }
            if (s.Equals("WAITXRAY"))
            {
                DeviceStateTurnOn(DeviceState.DEVICE_CAPTURING);
                return DeviceStatusType.DEVICE_CAPTURE;
            }
            if (s.Equals("PROCESSING"))
            {
                DeviceStateTurnOn(DeviceState.DEVICE_CAPTURING);
                return DeviceStatusType.DEVICE_CAPTURE;
            }
            if (s.Equals("CAPTURE"))
                return DeviceStatusType.DEVICE_CAPTURE;
            if (s.Equals("IMGRDY"))
                return DeviceStatusType.DEVICE_IMGRDY;
            if (s.Equals("NOTRDY"))
                return DeviceStatusType.DEVICE_ARRIVING;
            return DeviceStatusType.DEVICE_READY;

        }

        /// <summary>
        /// Stops the heartbeat before touching the session: the handler is detached, the stop flag
        /// and the event are set, and the thread gets 2 seconds to end before it is aborted. The
        /// session is then closed under a lock on the session object, and Status ends OFFLINE.
        /// disposed is set and base.Dispose runs in finally even if a step throws, and a second
        /// call skips all cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        if (this.Product500Session != null)
                        {
                            this.Product500Session.InComingMessageEvent -= InComingMsgHandler;
                        }

                        HeartbitStop = true;

                        DeviceBase.HeartbeatAutoResetEvent.Set();

                        // Wait for heartbeat to end / clean
                        if (HeartbeatThread != null)
                        {
                            if (!HeartbeatThread.Join(2 * 1000)) //2 seconds
                            {
                                HeartbeatThread.Abort();
                                HeartbeatThread = null;
                            }
                        }

                        if (Product500Session != null)
                        {

                            lock (Product500Session)
                            {
                                try
                                {
                                    if (Product500Session != null)
                                    {
                                        Product500Session.IsP500SessionOpen = false;
                                        Product500Session.SendDeviceClose();
                                        // The session is stopped only after a 2-second pause
                                        // following the CLOSE, the same pause the reconnect path
                                        // uses after its own CLOSE.
                                        Thread.Sleep(2000);
                                        Product500Session.SessionStop();
                                        Product500Session = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MelraviaTrace.TraceError("Product500.CloseSession Exception: ", ex);
                                }
                                finally
                                {
                                    // OFFLINE is set whether the close succeeded or threw.
                                    SetState(DeviceStatusType.DEVICE_OFFLINE);
                                }
                            }
                        }


                        HeartbeatThread = null;

                        try
                        {
                            if (cmdManager != null)
                            {
                                cmdManager.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            MelraviaTrace.TraceError("VisionDX.CloseSession: cmdManager.Dispose Exception", ex);

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("P500Device Dispose Error:" + ex.Message + ex.StackTrace.ToString());

            }
            finally
            {
                disposed = true;

                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// below are new CTE interface functions,
        /// don't get confused with disabled, or obsololated methods
        /// </summary>
        #region CTE Methods

        public override bool ConfigurationRead(string fileName)
        {
            // Each XML node sets at most one property: the first it carries of Name, Family,
            // Description, Manufacture, SerialNumber, UnitAddress, SubnetMask, Gateway and
            // Resolution. A node with two such attributes sets only the earlier one. An empty
            // Resolution falls back to MaxResolution. Returns true once all nodes are read, and
            // false after a logged exception, with nodes before the failure already applied.
            try
            {
                //Get Node List
                XmlNodeList m_XmlNL = Rules.Utilities.__GetXmlNodeList(fileName);

                foreach (XmlNode m_xNode in m_XmlNL)
                {
                    if (XmlManager.GetAttributeValue(m_xNode, "Name") != null)
                    {
                        this.Name = XmlManager.GetAttributeValue(m_xNode, "Name");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "Family") != null)
                    {
                        this.Product = XmlManager.GetAttributeValue(m_xNode, "Family");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "Description") != null)
                    {
                        this.Description = XmlManager.GetAttributeValue(m_xNode, "Description");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "Manufacture") != null)
                    {
                        this.Manufacture = XmlManager.GetAttributeValue(m_xNode, "Manufacture");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "SerialNumber") != null)
                    {
                        this.SerialNumber= XmlManager.GetAttributeValue(m_xNode, "SerialNumber");
                    }                    
                    else if (XmlManager.GetAttributeValue(m_xNode, "UnitAddress") != null)
                    {
                        unitAddress = XmlManager.GetAttributeValue(m_xNode, "UnitAddress");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "SubnetMask") != null)
                    {
                        this.UnitNetMask = XmlManager.GetAttributeValue(m_xNode, "SubnetMask");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "Gateway") != null)
                    {
                        this.UnitGateway = XmlManager.GetAttributeValue(m_xNode, "Gateway");
                    }
                    else if (XmlManager.GetAttributeValue(m_xNode, "Resolution") != null)
                    {
                        string resolution = XmlManager.GetAttributeValue(m_xNode, "Resolution");

                        if (resolution != null && resolution.Length > 0)
                            this.TargetResolution = (uint)GetTargetResolution(resolution);
                        else
                            this.TargetResolution = this.MaxResolution;
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("VisionDX.ConfigurationRead Exception: " + ex.Message);
            }

            return false;
        }

        public override void ConfigurationSave(string newName)
        {
            try
            {
                // Saves under newName without changing Name, so the file's Name attribute still
                // receives the current Name.
                ConfigurationSaveAsName(newName);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("Product500.ConfigurationSave(Name) Exception: " + ex.Message);
            }
        }

        public void ConfigurationSave()
        {
            try
            {
                // Saves over the file named after the current Name.
                ConfigurationSaveAsName(Name);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("Product500.ConfigurationSave() Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Updates an existing file rather than creating one. It loads ConfigurationFilePath + name
        /// + ".xml" and walks the children of the root's Device element. For each child it rewrites
        /// only the first attribute, and only when that attribute's name is a known key. Keys
        /// missing from the file are not added, and any exception is logged and leaves the file
        /// unsaved.
        /// </summary>
        private void ConfigurationSaveAsName(string device_name)
        {
            try
            {
                string filePath = base.ConfigurationFilePath + device_name+".xml";

                XmlDocument xdoc = XmlManager.CreateXmlDocument();
                xdoc.Load(filePath);
                XmlElement root = xdoc.DocumentElement;
                XmlNode m_xxNode = root.SelectSingleNode("Device");

                foreach (XmlNode m_xNode in m_xxNode)
                {
                    m_xNode.Name.ToString();
                    if (m_xNode.Attributes.Item(0).Name == "Name")
                    {
                        m_xNode.Attributes.Item(0).Value = base.Name.ToString();
                    }

                    if (m_xNode.Attributes.Item(0).Name == "Family")
                    {
                        m_xNode.Attributes.Item(0).Value = base.Product.ToString();
                    }

                    if (m_xNode.Attributes.Item(0).Name == "Description")
                    {
                        m_xNode.Attributes.Item(0).Value = base.Description.ToString();
                    }

                    if (m_xNode.Attributes.Item(0).Name == "Manufacture")
                    {
                        m_xNode.Attributes.Item(0).Value = base.Manufacture.ToString();
                    }

                    if (m_xNode.Attributes.Item(0).Name == "Resolution")
                    {
                        m_xNode.Attributes.Item(0).Value = base.GetDisplayResolution(this.TargetResolution);
                    }

                    if (m_xNode.Attributes.Item(0).Name == "SerialNumber")
                    {
                        m_xNode.Attributes.Item(0).Value = base.SerialNumber;
                    }
                    
                    if (m_xNode.Attributes.Item(0).Name == "UnitAddress")
                    {
                        m_xNode.Attributes.Item(0).Value = this.unitAddress;
                    }

                    if (m_xNode.Attributes.Item(0).Name == "UnitPort")
                    {
                        m_xNode.Attributes.Item(0).Value = this.UnitPort.ToString();
                    }

                    if (m_xNode.Attributes.Item(0).Name == "SubnetMask")
                    {
                        m_xNode.Attributes.Item(0).Value = this.UnitNetMask;
                    }

                    if (m_xNode.Attributes.Item(0).Name == "Gateway")
                    {
                        m_xNode.Attributes.Item(0).Value = this.UnitGateway;
                    }
                }

                xdoc.Save(filePath);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("Product500.ConfigurationSave Exception: " + ex.Message);
            }
        }
        
        #endregion

        /// <summary>
        /// One queued heartbeat request. SensorCommand names the parameter, and SetCmd chooses
        /// DeviceParameterSet with Value over DeviceParameterGet. Being a struct, it is copied into
        /// SensorSetupCommands on Add.
        /// </summary>
        private struct SensorSetupList
        {
            public string SensorCommand;
            public bool SetCmd;
            public int CmdTimeout;
            public string Value;
        }
    }
}
