/*
 * Connects a control module, reached through CommCMNetworkManager, with the Stm state machine and
 * the local driver by turning caret-separated text into event arguments and back.
 * OnMessageReceived decodes incoming text by prefix. It either raises the result through the
 * handler delegates or forwards values into OnSignalToStm. OnSignalFromStm and OnSignalFromDriver
 * encode outgoing text and queue it for MessageOutPump. Stm-bound updates are stored under
 * MessageInLock, and MessageInPump delivers them as one snapshot per pulse or timeout. Handlers
 * must be set before RunManager starts the network and both pumps; Shutdown sets IsTerminating
 * first, then joins the pumps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;

using SolriDor.ProductPAN;
using SolriDor.Panoramic.Stm;

namespace SolriDor.Panoramic.ControlModuleManager
{
    /// <summary>
    /// Implements both Stm interfaces: SignalFromStmHandler hands out the inbound entry point and
    /// SignalToStmHandler receives the outbound delegate. Event arguments are not created per
    /// message but taken from linked rings (inArgs, cmInArgs, cmOutArgs); a link counts as in use
    /// while its IsEmpty is false and is passed over until it is empty again.
    /// </summary>
    public class CMManager : IStmCommunicableFromStm<StmToControlModuleEventArgs>,
        IStmCommunicableToStm<StmFromControlModuleEventArgs>
    {
        #region Private members
        /// <summary>
        /// Raised for decoded $STM messages from the control module and also for the echo of each
        /// command queued by OnSignalFromStm; set only through StmMessageReceivedHandler and
        /// cleared by Shutdown.
        /// </summary>
        event ModuleMessageType StmMessageReceivedEvent;
        /// <summary>
        /// Raised for every decoded message that is not $STM: preview blocks, startup settings,
        /// generic name=value pairs, the local echoes from OnSignalFromDriver and the Terminate
        /// request.
        /// </summary>
        event ModuleMessageType MessageReceivedEvent;

        /// <summary>
        /// Raised with the connection state on each change and with the compatibility result after
        /// a version reply; RunManager throws if it is not set.
        /// </summary>
        event ConnectionEventType HeartbeatEvent;

        /// <summary>
        /// Owned by this instance; both constructors subscribe to its message and connection
        /// events, RunManager starts it and Shutdown stops it.
        /// </summary>
        CommCMNetworkManager NetworkManager = new CommCMNetworkManager();

        /// <summary>
        /// Volatile because both pump threads and the wait loop in OnSignalToStm poll it without a
        /// lock; Shutdown sets it before joining the pumps.
        /// </summary>
        volatile bool IsTerminating;
        /// <summary>
        /// Optional event handed in by TerminateManager and set at the end of Shutdown.
        /// </summary>
        ManualResetEvent TerminationDoneEvent;
        public static TraceSource CommCMTraceSource;

        #endregion
        #region Properties

        /// <summary>
        /// Write-only. Each of these three setters replaces the delegate rather than adding to it,
        /// and a null value is ignored, so the field keeps its previous handler until Shutdown
        /// clears it.
        /// </summary>
        public ConnectionEventType HeartbeatEventHandler
        {
            set
            {
                if (value != null) { HeartbeatEvent = value; }
            }
        }
        public ModuleMessageType MessageReceivedHandler
        {
            set
            {
                if (value != null) { MessageReceivedEvent = value; }
            }
        }
        public ModuleMessageType StmMessageReceivedHandler
        {
            set
            {
                if (value != null) { StmMessageReceivedEvent = value; }
            }
        }
        public StmSignalOutType<StmToControlModuleEventArgs> SignalFromStmHandler
        {
            // Each read builds a new delegate bound to OnSignalFromStm; the Stm side calls it to
            // send a command toward the control module.
            get { return new StmSignalOutType<StmToControlModuleEventArgs>(OnSignalFromStm); }
        }
        /// <summary>
        /// Null does not clear the stored delegate; it only turns signalToStmValid off, which makes
        /// MessageInPump stop delivering snapshots while it keeps waking.
        /// </summary>
        public StmSignalInType<StmFromControlModuleEventArgs> SignalToStmHandler
        {
            set
            {
                if (value != null)
                {
                    SendSignalToStm = value;
                    // The flag is raised after the delegate is stored, because MessageInPump
                    // checks the flag before calling SendSignalToStm.
                    signalToStmValid = true;
                }
                else
                {
                    signalToStmValid = false;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Holds the most recently constructed instance: a later construction overwrites it, and
        /// Shutdown sets it back to null.
        /// </summary>
        public static CMManager ControlModule { get; private set; }
        static CMManager()
        {
            CommCMTraceSource = new TraceSource("Panoramic.CMManager");
            ControlModule = null;

        }
        /// <summary>
        /// Subscribes to the network manager before anything is started, so messages and connection
        /// changes are routed here from the moment RunManager calls Startup.
        /// </summary>
        public CMManager()
        {
            NetworkManager.MessageReceivedEvent += new MessageReceivedType(OnMessageReceived);
            NetworkManager.ConnectionEvent += new ConnectionEventType(OnConnectionEvent);
            ControlModule = this;
        }
        public CMManager(int startupDelay)
        {
            // Only a positive delay is kept; zero or a negative value leaves StartupDelay at 0,
            // and RunManager's Sleep(0) then only yields the thread.
            if (startupDelay > 0) StartupDelay = startupDelay;
            NetworkManager.MessageReceivedEvent += new MessageReceivedType(OnMessageReceived);
            NetworkManager.ConnectionEvent += new ConnectionEventType(OnConnectionEvent);
            ControlModule = this;
        }

        /// <summary>
        /// Milliseconds RunManager sleeps before checking handlers and starting anything; it can
        /// also be set after construction.
        /// </summary>
        public int StartupDelay { get; set; }
        #endregion

        #region Main functions
        /// <summary>
        /// Start order matters. The three handler checks throw InvalidOperationException before any
        /// thread or network activity, so a failed start leaves nothing running. The inArgs ring is
        /// allocated before the network starts because the first incoming message already advances
        /// through it.
        /// </summary>
        public void RunManager()
        {
            Thread.Sleep(StartupDelay);

            // Cleared before either pump starts, since both pump loops exit as soon as they see it
            // true.
            IsTerminating = false;

            // Prepare for messages in
            if (StmMessageReceivedEvent == null)
            {
                throw new InvalidOperationException(@"StmMessageReceivedEvent is not set!");
            }
            if (MessageReceivedEvent == null)
            {
                throw new InvalidOperationException(@"MessageReceivedEvent is not set!");
            }
            if (HeartbeatEvent == null)
            {
                throw new InvalidOperationException(@"HeartbeatEvent is not set!");
            }
            inArgs.AllocateLinks(eventArgsListCapacity);

            // Start CM network comm
            NetworkManager.Startup();

            // Start thread to handle messages out
            MessageOutPumpThread = new Thread(MessageOutPump);
            // Background, so this thread does not keep the process alive if Shutdown is never
            // called.
            MessageOutPumpThread.IsBackground = true;
            MessageOutPumpThread.Name = "CommControlModuleMessageOutPump";
            MessageOutPumpThread.Start();

            // start Stm thread
            InitializeStmInterface();
        }
        /// <summary>
        /// Teardown order: first the flag, so both pumps leave their loops, then the pump threads
        /// are joined, then the network is stopped. Only after that are the handlers nulled, so a
        /// message decoded during the joins still finds its handler.
        /// </summary>
        public void Shutdown()
        {
            IsTerminating = true;
            // Shut down Stm thread
            TerminateStmInterface();

            // Destroy thread to handle messages out
            try
            {
                // Waits up to terminateWaitInterval (10000 ms), while the pump blocks at most
                // messageOutInterval (5000 ms) in WaitOne per pass. The empty catch also absorbs a
                // null thread when RunManager never started it.
                if (!MessageOutPumpThread.Join(terminateWaitInterval))
                {
                    MessageOutPumpThread.Abort();
                }
            }
            catch { }
            MessageOutPumpThread = null;

            // Destroy currently running CM services
            NetworkManager.Shutdown();

            // Stop message from sent
            MessageReceivedEvent = null;
            StmMessageReceivedEvent = null;
            // The handlers are dropped after NetworkManager.Shutdown; a later RunManager throws
            // until they are set again.
            HeartbeatEvent = null;

            // Provide notification that termination is complete if requested
            if (TerminationDoneEvent != null)
                TerminationDoneEvent.Set();

            ControlModule = null;
        }
        #endregion

        #region Connection event handler
        /// <summary>
        /// Runs on the network manager's callback and reports only when the stored status differs
        /// from the incoming one. ConnectedToCM is stored as EstablishingCommands and the
        /// compatibility result is reset to Disconnected, so the next version reply is compared and
        /// reported afresh. A second ConnectedToCM still compares unequal to the stored
        /// EstablishingCommands, so it raises the heartbeat and resets compatibility again.
        /// </summary>
        void OnConnectionEvent(CommCMStatus status)
        {
            lock (StatusLock)
            {
                if (ConnectionStatus != status)
                {
                    // An accepted connection is establishing commands until the panel's version
                    // reply is checked in OnMessageReceived.
                    ConnectionStatus = (status == CommCMStatus.ConnectedToCM) ? CommCMStatus.EstablishingCommands : status;
                    CompatibiltyStatus = CommCMStatus.Disconnected;
                    // Raised while StatusLock is held, so the handler must not wait on another
                    // thread that needs StatusLock.
                    HeartbeatEvent(ConnectionStatus);
                }
            }
        }
        #endregion

        #region Driver Messaging Interface
        /// <summary>
        /// Connection state as last reported through HeartbeatEvent; ConnectedToCM itself is never
        /// stored.
        /// </summary>
        CommCMStatus ConnectionStatus;
        /// <summary>
        /// Result of the latest version reply, ConnectedCompatible or ConnectedNoncompatible, or
        /// Disconnected after any connection change.
        /// </summary>
        CommCMStatus CompatibiltyStatus;
        /// <summary>
        /// Guards both status fields against the two network callbacks running at once.
        /// </summary>
        readonly object StatusLock = new object();

        Thread MessageOutPumpThread;

        /// <summary>
        /// Text waiting to be sent; SendMessage fills it from any thread and only MessageOutPump
        /// drains it.
        /// </summary>
        Queue<String> MessageOutQueue = new Queue<String>();
        readonly object MessageOutQueueLock = new object();

        /// <summary>
        /// Wakes MessageOutPump early when something is queued; being auto-reset, each Set releases
        /// a single wait.
        /// </summary>
        AutoResetEvent MessageOutReceived = new AutoResetEvent(false);
        /// <summary>
        /// Milliseconds of empty send queue after which MessageOutPump sends the version string.
        /// </summary>
        int messageOutInterval = 5000;

        /// <summary>
        /// Current link of the ring of arguments raised through MessageReceivedEvent and
        /// StmMessageReceivedEvent; UpdateReceivedArgs advances it.
        /// </summary>
        ModuleMessageArgs inArgs = new ModuleMessageArgs();
        /// <summary>
        /// Number of links added to the inArgs ring each time AllocateLinks is called.
        /// </summary>
        int eventArgsListCapacity = 100;
        int terminateWaitInterval = 10000;
        /// <summary>
        /// Exclusive upper bounds for incoming preview blocks: a block 4000 wide or 2000 high is
        /// rejected.
        /// </summary>
        int maxPreviewWidth = 4000;
        int maxPreviewHeight = 2000;

        /// <summary>
        /// Send loop. The dequeue and send happen while MessageOutQueueLock is held, so a caller of
        /// SendMessage waits during a network send. After each send it loops straight back without
        /// waiting, so a backlog goes out message by message. Only an empty queue leads to a wait;
        /// if it times out, the version string is sent, so an idle link still carries traffic every
        /// messageOutInterval.
        /// </summary>
        void MessageOutPump()
        {
            while (!IsTerminating)
            {
                lock (MessageOutQueueLock)
                {
                    if (MessageOutQueue.Count > 0)
                    {
                        NetworkManager.SendMessage(MessageOutQueue.Dequeue());
                        continue;
                    }
                }

                // The event may still be set from enqueues that were already drained; WaitOne then
                // returns at once and the loop just rechecks the queue.
                if (!MessageOutReceived.WaitOne(messageOutInterval))
                {
                    NetworkManager.SendMessage(@"$Version=13");
                }
            }
        }
        /// <summary>
        /// Can be called from any thread; the text goes out later on the pump thread, in queue
        /// order. Setting the event inside the lock keeps each wake paired with its enqueue.
        /// </summary>
        public void SendMessage(String message)
        {
            lock (MessageOutQueueLock)
            {
                MessageOutQueue.Enqueue(message);
                MessageOutReceived.Set();
            }
        }
        /// <summary>
        /// Entry point for every text message from the network manager. The prefix tests run in a
        /// fixed order, so a message is handled by the first prefix it starts with; unmatched text
        /// is split into name=value pairs. Fields after the prefix are separated by '^' and read
        /// with GetSpecificValue. Most branches catch every exception, so a malformed message stops
        /// where it failed, keeping whatever it had already applied.
        /// </summary>
        public void OnMessageReceived(String message)
        {
            if (message == String.Empty)
                return;

            if (message.StartsWith(@"$Version="))
            {
                lock (StatusLock)
                {
                    // Version replies count only while the connection is establishing. The status
                    // stays EstablishingCommands, so every later reply is checked too, but
                    // HeartbeatEvent fires only on a change: replies '$Version=13', '$Version=13',
                    // '$Version=12' raise ConnectedCompatible once, then ConnectedNoncompatible.
                    // Any text other than the exact string, such as '$Version=130', is
                    // noncompatible.
                    if (ConnectionStatus == CommCMStatus.EstablishingCommands)
                    {
                        CommCMStatus newStatus = ((message == @"$Version=13") ?
                            CommCMStatus.ConnectedCompatible : CommCMStatus.ConnectedNoncompatible);

                        if (CompatibiltyStatus != newStatus)
                        {
                            CompatibiltyStatus = newStatus;
                            HeartbeatEvent(CompatibiltyStatus);
                        }
                    }
                }
            }
            else if (message.StartsWith(@"ClearPreview"))
            {
                // UpdateReceivedArgs returns false only when growing the ring runs out of memory;
                // the message is then dropped.
                if (UpdateReceivedArgs())
                {
                    inArgs.ParamName = "ClearPreview";
                    inArgs.IsEmpty = false;
                    MessageReceivedEvent(this, inArgs);
                }
            }
            else if (message.StartsWith(@"ShowFinalPreview"))
            {
                if (UpdateReceivedArgs())
                {
                    inArgs.ParamName = "ShowFinalPreview";
                    inArgs.IsEmpty = false;
                    MessageReceivedEvent(this, inArgs);
                }
            }
            else if (message.StartsWith("FinalPreviewData") || message.StartsWith(@"ShowPreview"))
            {
                // Live and final preview blocks share one format: full preview size, block size,
                // then ImgData. ImgData must be the last field because GetSpecificValue reads it
                // to the end of the message. A missing field, or a number that does not fit a
                // ushort, ends the branch through the catch with nothing raised.
                String messageValue;
                try
                {
                    if (!GetSpecificValue(message, "PreviewWidth=", out messageValue))
                        return;
                    ushort previewWidth = UInt16.Parse(messageValue);

                    if (!GetSpecificValue(message, "PreviewHeight=", out messageValue))
                        return;
                    ushort previewHeight = UInt16.Parse(messageValue);

                    if (!GetSpecificValue(message, "BlockWidth=", out messageValue))
                        return;
                    ushort blockWidth = UInt16.Parse(messageValue);

                    if (!GetSpecificValue(message, "BlockHeight=", out messageValue))
                        return;
                    ushort blockHeight = UInt16.Parse(messageValue);

                    // Limit width to protect against job memory heap overflows
                    if (blockWidth > 0 && blockWidth < maxPreviewWidth
                        && blockHeight > 0 && blockHeight < maxPreviewHeight)
                    {
                        // Both block sides must be at least 1 and below the limits, that is 1 to
                        // 3999 wide and 1 to 1999 high; a block outside them is dropped silently.
                        if (!GetSpecificValue(message, "ImgData=", out messageValue))
                            return;
                        // ASCII turns each character back into one byte, one byte per pixel,
                        // reversing the GetString used when OnSignalFromDriver builds the message.
                        Byte[] imgData = Encoding.ASCII.GetBytes(messageValue);

                        // The bitmap covers only this block; the full preview size travels
                        // separately in PreviewWidth and PreviewHeight.
                        Bitmap previewImage = ToBitmap555Block(blockWidth, blockHeight, imgData);

                        if (UpdateReceivedArgs())
                        {
                            // The prefix is tested again because both message kinds share this
                            // branch and differ only in the name raised.
                            if (message.StartsWith("FinalPreviewData"))
                            {
                                inArgs.ParamName = "FinalPreviewData";
                            }
                            else
                            {
                                inArgs.ParamName = "ShowPreview";
                            }

                            inArgs.PreviewWidth = previewWidth;
                            inArgs.PreviewHeight = previewHeight;
                            inArgs.PreviewImage = previewImage;
                            inArgs.IsEmpty = false;
                            MessageReceivedEvent(this, inArgs);
                        }
                    }
                }
                catch { }
            }
            else if (message.StartsWith(@"$STM"))
            {
                // $STM mirrors what OnSignalFromStm writes: Command names a
                // StmCommandToControlModule member and decides which further fields are read.
                // Fields tested with a negated check and return are required, and their absence
                // drops the whole message. Fields tested with a plain if are optional and leave
                // the default of the freshly built parameter object.
                StmDeviceParameters sendDeviceParameters = new StmDeviceParameters();
                StmDeviceMaintenanceParameters sendDeviceMaintenanceParameters = new StmDeviceMaintenanceParameters();

                String messageValue;
                try
                {
                    if (!GetSpecificValue(message, "Command=", out messageValue))
                        return;
                    // Enum.Parse throws for a name that is not a member, and the catch at the end
                    // of this branch drops the message.
                    StmCommandToControlModule command = (StmCommandToControlModule)Enum.Parse(
                        typeof(StmCommandToControlModule), messageValue);

                    switch (command)
                    {
                        case StmCommandToControlModule.RealTimeMessage:
                            if (!GetSpecificValue(message, "RealTimeMessageCode=", out messageValue))
                                return;
                            sendDeviceParameters.RealTimeMessageCode = (MessageCode)Enum.Parse(
                                typeof(MessageCode), messageValue);

                            // The error code travels only with these two real-time codes, matching
                            // the encoder in OnSignalFromStm.
                            if ((sendDeviceParameters.RealTimeMessageCode == MessageCode.CheckForErrors) ||
                                (sendDeviceParameters.RealTimeMessageCode == MessageCode.Initialization))
                            {
                                if (!GetSpecificValue(message, "DeviceErrorCode=", out messageValue))
                                    return;
                                sendDeviceParameters.DeviceErrorCode = (RealTimeError)Enum.Parse(
                                    typeof(RealTimeError), messageValue);
                            }

                            break;
                        case StmCommandToControlModule.SensorMessage:
                            if (!GetSpecificValue(message, "SensorMessageCode=", out messageValue))
                                return;
                            sendDeviceParameters.SensorMessageCode = (MessageCode)Enum.Parse(
                                typeof(MessageCode), messageValue);
                            break;
                        case StmCommandToControlModule.UserMessage:
                            if (!GetSpecificValue(message, "UserMessageCode=", out messageValue))
                                return;
                            sendDeviceParameters.UserMessageCode = (MessageCode)Enum.Parse(
                                typeof(MessageCode), messageValue);
                            break;
                        case StmCommandToControlModule.MaintenanceMessage:
                            if (!GetSpecificValue(message, "MaintenanceMessageCode=", out messageValue))
                                return;
                            sendDeviceParameters.MaintenanceMessageCode = (MaintenanceMessageCode)Enum.Parse(
                                typeof(MaintenanceMessageCode), messageValue);
                            switch (sendDeviceParameters.MaintenanceMessageCode)
                            {
                                case MaintenanceMessageCode.StartProcedure:
                                    // Both fields are optional here, so a StartProcedure message
                                    // without them is still raised.
                                    if (GetSpecificValue(message, "MaintenanceProcedure=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentProcedure = (MaintenanceProcedure)Enum.Parse(
                                            typeof(MaintenanceProcedure), messageValue);
                                    if (GetSpecificValue(message, "SensorParameters=", out messageValue))
                                        sendDeviceParameters.CurrentSensorParameters = SensorParameters.Parse(messageValue);
                                    break;
                                case MaintenanceMessageCode.RefreshData:
                                    if (GetSpecificValue(message, "KeypadStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentKeypadStatus = KeypadStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "LasersStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentLasersStatus = LasersStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "SwitchStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentSwitchStatus = SwitchStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "RMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.RMotorStatus = MotorStatus.Parse(messageValue);
                                    // OnSignalFromStm sends only changed status fields, so the X
                                    // field can be absent while the SX field is present. Without
                                    // the leading caret, the search would then match inside
                                    // 'SXMotorStatus=', which contains 'XMotorStatus=', and take
                                    // the SX value.
                                    if (GetSpecificValue(message, "^XMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.XMotorStatus = MotorStatus.Parse(messageValue);
                                    // The caret keeps this from matching the tail of
                                    // 'SYMotorStatus=' when only the SY field was sent.
                                    if (GetSpecificValue(message, "^YMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.YMotorStatus = MotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "SXMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.SXMotorStatus = MotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "SYMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.SYMotorStatus = MotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "WMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.WMotorStatus = MotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "CMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.CMotorStatus = ColumnMotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "LMotorStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.LMotorStatus = MotorStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "XRayStatus=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentXRayStatus = XRayStatus.Parse(messageValue);
                                    if (GetSpecificValue(message, "XRayParameters=", out messageValue))
                                        sendDeviceMaintenanceParameters.XRayParameters = XRayCalibrationParameters.Parse(messageValue);
                                    if (GetSpecificValue(message, "RealTimeData=", out messageValue))
                                        sendDeviceMaintenanceParameters.RealTimeData = RealTimeDataParameters.Parse(messageValue);
                                    if (GetSpecificValue(message, "CycleCount=", out messageValue))
                                        sendDeviceMaintenanceParameters.CurrentCycleCount = Int32.Parse(messageValue);
                                    break;
                                // No field is read for these codes, so the raised maintenance
                                // parameters keep their defaults even if status fields are present
                                // in the text.
                                case MaintenanceMessageCode.UpdateKeypad:
                                case MaintenanceMessageCode.UpdateLamps:
                                case MaintenanceMessageCode.UpdateSwitches:
                                case MaintenanceMessageCode.UpdateMotors:
                                    break;
                                case MaintenanceMessageCode.RefreshCollimator:
                                    if (GetSpecificValue(message, "CollimatorParameters=", out messageValue))
                                        sendDeviceMaintenanceParameters.CollimatorParameters = CollimatorCalibrationParameters.Parse(messageValue);
                                    break;
                                case MaintenanceMessageCode.CalibrateAborted:
                                case MaintenanceMessageCode.CalibrateCompleted:
                                    if (GetSpecificValue(message, "SensorParameters=", out messageValue))
                                        sendDeviceParameters.CurrentSensorParameters = SensorParameters.Parse(messageValue);
                                    break;
                                case MaintenanceMessageCode.PatientTimeout:
                                    // PatientTimeout requires its error code; without it the
                                    // message is dropped.
                                    if (!GetSpecificValue(message, "DeviceErrorCode=", out messageValue))
                                        return;
                                    sendDeviceParameters.DeviceErrorCode = (RealTimeError)Enum.Parse(
                                        typeof(RealTimeError), messageValue);
                                    break; 
                            }

                            break;
                        case StmCommandToControlModule.AcquisitionTime:
                            if (!GetSpecificValue(message, "ExposureTime=", out messageValue))
                                return;
                            sendDeviceParameters.ExposureTime = Int32.Parse(messageValue);
                            break;
                        case StmCommandToControlModule.CooldownTime:
                            if (!GetSpecificValue(message, "CoolDownTime=", out messageValue))
                                return;
                            sendDeviceParameters.CoolDownTime = Int32.Parse(messageValue);
                            break;
                        case StmCommandToControlModule.AcquisitionDosage:
                            if (!GetSpecificValue(message, "ExposureDose=", out messageValue))
                                return;
                            sendDeviceParameters.AcquisitionDosage = Int32.Parse(messageValue);
                            break;
                        case StmCommandToControlModule.CalibrateSensor:
                            if (GetSpecificValue(message, "SensorParameters=", out messageValue))
                                sendDeviceParameters.CurrentSensorParameters = SensorParameters.Parse(messageValue);
                            break;
                        case StmCommandToControlModule.UpdatePatientMode:
                            if (GetSpecificValue(message, "RealTimeParameters=", out messageValue))
                                sendDeviceParameters.CurrentRealTimeParameters = RealTimeParameters.Parse(messageValue);
                            break;
                        // These commands are accepted with no fields; any member not named in this
                        // switch reaches the default and drops the message.
                        case StmCommandToControlModule.Initialize:
                        case StmCommandToControlModule.Idle:
                        case StmCommandToControlModule.Ready:
                        case StmCommandToControlModule.NotReady:
                        case StmCommandToControlModule.PatientPositioning:
                        case StmCommandToControlModule.PositioningComplete:
                        case StmCommandToControlModule.MoveToStart:
                        case StmCommandToControlModule.StartPositionReached:
                        case StmCommandToControlModule.ExposurePreviewData:
                        case StmCommandToControlModule.AcquisitionComplete:
                        case StmCommandToControlModule.AcquisitionAborted:
                        case StmCommandToControlModule.MoveToHome:
                        case StmCommandToControlModule.HomePositionReached:
                        case StmCommandToControlModule.ImageProcessing:
                        case StmCommandToControlModule.ImageProcessingComplete:
                        case StmCommandToControlModule.DeviceError:
                        case StmCommandToControlModule.DeviceErrorCleared:
                        case StmCommandToControlModule.MaintenanceStart:
                        case StmCommandToControlModule.MaintenanceEnd:
                        case StmCommandToControlModule.ServiceExposureStart:
                        case StmCommandToControlModule.ServiceExposureComplete:
                        case StmCommandToControlModule.CooldownStart:
                        case StmCommandToControlModule.CooldownComplete:
                        case StmCommandToControlModule.StartAcquisition:
                        case StmCommandToControlModule.StopAcquisition:
                        case StmCommandToControlModule.ResetDevice:
                            break;
                        default:
                            return;
                    }

                    // The parameter objects were built fresh for this message, so the raised link
                    // does not share them with earlier links.
                    if (UpdateReceivedArgs())
                    {
                        inArgs.CurrentCommand = command;
                        inArgs.CurrentParameters = sendDeviceParameters;
                        inArgs.CurrentMaintenanceParameters = sendDeviceMaintenanceParameters;
                        inArgs.IsEmpty = false;
                        StmMessageReceivedEvent(this, inArgs);
                    }
                }
                catch { }
            }
            else if (message.StartsWith(@"$UserAction="))
            {
                // The action name is everything after the first '='. This branch has no try, so an
                // exception from Enum.Parse on an unknown name is not caught here.
                int argIndex = 0;
                if ((argIndex = message.IndexOf('=')) != -1)
                {
                    String sentAction = message.Substring(argIndex + 1);
                    StmUserAction action = (StmUserAction)Enum.Parse(typeof(StmUserAction), sentAction);
                    // Takes the Action path of OnSignalToStm, which pulses MessageInPump and then
                    // keeps this network thread waiting until the pump has delivered the action.
                    OnSignalToStm(action);
                }
            }
            else if (message.StartsWith(@"$Maintenance"))
            {
                // Fields are applied in sequence, each forwarded to the Stm as soon as it is
                // parsed; a missing or bad field stops the rest, while earlier ones stay applied.
                // For example, a message with a procedure and Service_kV but no Service_mA updates
                // only the procedure and the service voltage.
                try
                {
                    String messageValue;
                    if (!GetSpecificValue(message, "MaintenanceProcedure=", out messageValue))
                        return;
                    MaintenanceProcedure procedure = (MaintenanceProcedure)Enum.Parse(typeof(MaintenanceProcedure), messageValue);
                    OnSignalToStm(procedure);

                    if (!GetSpecificValue(message, "Service_kV=", out messageValue))
                        return;
                    int service_kV = Int32.Parse(messageValue);
                    // ServiceVoltage passes through PanelUpdateType unchanged and is stored as a
                    // byte in the maintenance parameters.
                    OnSignalToStm(StmControlModuleUpdateType.ServiceVoltage, service_kV);

                    if (!GetSpecificValue(message, "Service_mA=", out messageValue))
                        return;
                    int service_mA = Int32.Parse(messageValue);
                    OnSignalToStm(StmControlModuleUpdateType.ServiceCurrent, service_mA);

                    if (!GetSpecificValue(message, "Service_DataType=", out messageValue))
                        return;
                    MaintenanceDataType dataType = (MaintenanceDataType)Enum.Parse(typeof(MaintenanceDataType), messageValue);
                    OnSignalToStm(dataType);
                }
                catch { }
            }
            else if (message.StartsWith(@"$StartupSynchronize"))
            {
                // Every field is optional and writes straight into the static ModuleConfiguration.
                // One unparsable value throws, skipping the remaining fields and the notification,
                // while the fields already written stay written.
                String messageValue;
                try
                {
                    if (GetSpecificValue(message, "KV=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.KVIndex = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "MA=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.MAIndex = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Segment1=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Segment1 = Boolean.Parse(messageValue);
                    if (GetSpecificValue(message, "Segment2=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Segment2 = Boolean.Parse(messageValue);
                    if (GetSpecificValue(message, "Segment3=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Segment3 = Boolean.Parse(messageValue);
                    if (GetSpecificValue(message, "Segment4=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Segment4 = Boolean.Parse(messageValue);
                    if (GetSpecificValue(message, "Segment5=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Segment5 = Boolean.Parse(messageValue);
                    if (GetSpecificValue(message, "JawIndex=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.JawShape
                            = (JawType)Enum.Parse(typeof(JawType), messageValue);
                    if (GetSpecificValue(message, "PatientSizeIndex=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.PatientSize
                            = (PatientType)Enum.Parse(typeof(PatientType), messageValue);
                    if (GetSpecificValue(message, "ModeIndex=", out messageValue))
                        ModuleConfiguration.AcquisitionSetup.Projection
                            = (ProjectionType)Enum.Parse(typeof(ProjectionType), messageValue);

                    if (GetSpecificValue(message, "Max_kV=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Max_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Min_kV=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Min_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Max_mA=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Max_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Min_mA=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Min_mA = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "Max_kV_TMJ=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Max_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Min_kV_TMJ=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Min_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Max_mA_TMJ=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Max_mA_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "Min_mA_TMJ=", out messageValue))
                        ModuleConfiguration.VoltageLimits.Min_mA_TMJ = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "ProfileProps_Pedo_kV=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Pedo_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Pedo_mA=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Pedo_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Pedo_Jaw=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Pedo_JawShape
                            = (JawType)Enum.Parse(typeof(JawType), messageValue);

                    if (GetSpecificValue(message, "ProfileProps_Adult_kV=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Adult_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Adult_mA=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Adult_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Adult_Jaw=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Adult_JawShape
                            = (JawType)Enum.Parse(typeof(JawType), messageValue);

                    if (GetSpecificValue(message, "ProfileProps_LargeAdult_kV=", out messageValue))
                        ModuleConfiguration.ProfileProperties.LargeAdult_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_LargeAdult_mA=", out messageValue))
                        ModuleConfiguration.ProfileProperties.LargeAdult_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_LargeAdult_Jaw=", out messageValue))
                        ModuleConfiguration.ProfileProperties.LargeAdult_JawShape
                            = (JawType)Enum.Parse(typeof(JawType), messageValue);

                    if (GetSpecificValue(message, "ProfileProps_SmallAdult_kV=", out messageValue))
                        ModuleConfiguration.ProfileProperties.SmallAdult_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_SmallAdult_mA=", out messageValue))
                        ModuleConfiguration.ProfileProperties.SmallAdult_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_SmallAdult_Jaw=", out messageValue))
                        ModuleConfiguration.ProfileProperties.SmallAdult_JawShape
                            = (JawType)Enum.Parse(typeof(JawType), messageValue);

                    if (GetSpecificValue(message, "ProfileProps_Pedo_kV_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Pedo_mA_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "ProfileProps_Adult_kV_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Adult_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_Adult_mA_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.Adult_mA_TMJ = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "ProfileProps_LargeAdult_kV_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_LargeAdult_mA_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "ProfileProps_SmallAdult_kV_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "ProfileProps_SmallAdult_mA_TMJ=", out messageValue))
                        ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ = Int32.Parse(messageValue);

                    if (GetSpecificValue(message, "ExposureDoseVisible=", out messageValue))
                        ModuleConfiguration.General.DisplayDosage = Boolean.Parse(messageValue);

                    if (GetSpecificValue(message, "CalibrateSensor_kV=", out messageValue))
                        ModuleConfiguration.ServiceSetup.CalibrateSensor_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "CalibrateSensor_mA=", out messageValue))
                        ModuleConfiguration.ServiceSetup.CalibrateSensor_mA = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "CalibrateSensor_mAStep=", out messageValue))
                        ModuleConfiguration.ServiceSetup.CalibrateSensor_mAStep = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "VerifyAdjustCollimator_kV=", out messageValue))
                        ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV = Int32.Parse(messageValue);
                    if (GetSpecificValue(message, "VerifyAdjustCollimator_mA=", out messageValue))
                        ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA = Int32.Parse(messageValue);

                    // The raised args carry only the name; the synchronized values themselves live
                    // in ModuleConfiguration.
                    if (UpdateReceivedArgs())
                    {
                        inArgs.ParamName = "$StartupSynchronize";
                        inArgs.IsEmpty = false;
                        MessageReceivedEvent(this, inArgs);
                    }
                }
                catch { }
            }
            else
            {
                // Fallback for unprefixed text, which is split on '^', with each name=value pair
                // raised separately on its own link. Example 'A=1^B=22' (length 8, loop bound 6):
                // msgEnd 0 finds '^' at 3 and raises A with 1; msgEnd 3 finds no further '^',
                // takes 8 and raises B with 22; 8 is not below 6, so the loop ends.
                int msgIndex = 0;
                int msgEnd = 0;

                try
                {
                    while (msgEnd < message.Length - 2)
                    {
                        if ((msgEnd = message.IndexOf(@"^", msgIndex)) == -1)
                            msgEnd = message.Length;

                        String argString = message.Substring(msgIndex, msgEnd - msgIndex);
                        // Empty segments, as between '^^', and segments without '=' are skipped.
                        if (argString != String.Empty)
                        {
                            int argIndex = 0;
                            if ((argIndex = argString.IndexOf(@"=")) != -1)
                            {
                                if (UpdateReceivedArgs())
                                {
                                    // The name is the text before the first '='; the value keeps
                                    // any later '=' characters.
                                    inArgs.ParamName = argString.Substring(0, argIndex);
                                    inArgs.ParamValue = argString.Substring(argIndex + 1);
                                    inArgs.IsEmpty = false;
                                    MessageReceivedEvent(this, inArgs);
                                }
                            }
                        }

                        msgIndex = msgEnd + 1;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Finds the first occurrence of parameter anywhere in the message, so a name that is the
        /// tail of another can match inside it; callers add a leading '^' where that matters. The
        /// value runs to the next '^' or to the end. Returns false with an empty value when the
        /// name is absent or the value is empty. Example: in '$STM^Command=Idle^X=1', 'Command='
        /// yields 'Idle'.
        /// </summary>
        bool GetSpecificValue(String message, String parameter, out String value)
        {
            value = String.Empty;
            int argIndex = 0;
            int messageEnd = 0;
            try
            {
                if ((argIndex = message.IndexOf(parameter)) != -1)
                {
                    argIndex = argIndex + parameter.Length;
                    // Special case for embedded data
                    if (parameter == "ImgData=" || (messageEnd = message.IndexOf(@"^", argIndex)) == -1)
                        messageEnd = message.Length;

                    // ImgData is taken to the end of the message because image bytes can
                    // themselves be '^' characters, which is why it must be the final field.
                    value = message.Substring(argIndex, messageEnd - argIndex);
                    if (value != String.Empty)
                        return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Moves inArgs to a free link before a message is written into it. A current link that is
        /// still empty is used as it is; otherwise the next link is taken, and if that one is also
        /// in use, AllocateLinks first adds eventArgsListCapacity links. Returns false only when
        /// that allocation runs out of memory; callers then drop the message.
        /// </summary>
        bool UpdateReceivedArgs()
        {
            if (!inArgs.IsEmpty)
            {
                if (!inArgs.Next.IsEmpty)
                {
                    try
                    {
                        inArgs.AllocateLinks(eventArgsListCapacity);
                    }
                    catch (OutOfMemoryException)
                    {
                        return false;
                    }
                }
                inArgs = inArgs.Next;
            }
            return true;
        }

        /// <summary>
        /// Decodes one byte per pixel into a 16-bit RGB555 bitmap by copying the byte into the red,
        /// green and blue fields, giving a gray level: byte 10 gives 10 | 320 | 10240 = 10570. data
        /// must hold at least width * height bytes, read row by row. Unsafe code writes the locked
        /// pixels directly.
        /// </summary>
        unsafe public Bitmap ToBitmap555Block(ushort width, ushort height, Byte[] data)
        {
            Bitmap results = new Bitmap(width, height, PixelFormat.Format16bppRgb555);
            BitmapData bitmapData = results.LockBits(
                new Rectangle(0, 0, results.Width, results.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format16bppRgb555);
            int index1 = 0;

            IntPtr scan0 = bitmapData.Scan0;
            byte* ptr = (byte*)(scan0.ToPointer());
            // End of the locked buffer. Rows are stepped by Stride, which can exceed width * 2
            // because of row padding, so pixels are addressed row by row rather than as one run.
            byte* numPtr2 = ptr + (bitmapData.Height * bitmapData.Stride);

            for (byte* numPtr = ptr; numPtr < numPtr2; numPtr += bitmapData.Stride)
            {
                // index1 carries over from row to row, so each row consumes the next width bytes
                // of data.
                int index2 = (index1 + width);
                ushort* numPtr1 = (ushort*)numPtr;
                while (index1 < index2)
                {
                    ushort temp = data[index1];
                    *numPtr1 = (ushort)(temp | temp << 5 | temp << 10);
                    numPtr1 += 1;
                    ++index1;
                }
            }

            // Unlocking commits the written pixels before the bitmap is returned.
            results.UnlockBits(bitmapData);
            return results;
        }

        #endregion

        #region Stm Variables
        /// <summary>
        /// Delegate supplied through SignalToStmHandler; only MessageInPump calls it, and only
        /// while signalToStmValid is true.
        /// </summary>
        event StmSignalInType<StmFromControlModuleEventArgs> SendSignalToStm;
        Thread MessageInPumpThread;

        /// <summary>
        /// Milliseconds MessageInPump waits for a pulse before sending a snapshot anyway;
        /// InitializeStmInterface keeps it at 0 or above.
        /// </summary>
        int messageInInterval;

        /// <summary>
        /// Latest state and user action for the Stm, written under MessageInLock by OnSignalToStm
        /// and read by MessageInPump. inUserAction is also polled without the lock by the wait loop
        /// in OnSignalToStm, which is why both are volatile.
        /// </summary>
        volatile StmControlModuleState inState;
        volatile StmUserAction inUserAction;
        StmFromControlModuleEventArgs cmInArgs = new StmFromControlModuleEventArgs();
        /// <summary>
        /// Accumulated acquisition and maintenance settings; updates that do not pulse the pump sit
        /// here until the next snapshot.
        /// </summary>
        AcquisitionParameters inAcquisitionParameters = new AcquisitionParameters();
        AcquisitionMaintenanceParameters inAcquisitionMaintenanceParameters = new AcquisitionMaintenanceParameters();
        /// <summary>
        /// Monitor used both to guard the in-fields and for Wait and Pulse between OnSignalToStm
        /// and MessageInPump.
        /// </summary>
        readonly object MessageInLock = new object();

        /// <summary>
        /// Column step for final preview blocks, read from configuration in InitializeStmInterface.
        /// </summary>
        ushort currentFinalPreviewBlockWidth;
        /// <summary>
        /// Column where the next live preview block starts. OnSignalFromDriver advances it;
        /// ClearPreview, ResetPreview and the ExposurePreviewData and StartAcquisition commands
        /// reset it to 0.
        /// </summary>
        ushort currentPreviewColumn;
        /// <summary>
        /// Serializes OnSignalFromDriver calls, which share the preview column and the block
        /// buffer.
        /// </summary>
        readonly object MessageOutLock = new object();

        ModuleMessageArgs cmOutArgs = new ModuleMessageArgs();
        /// <summary>
        /// Parameters of the last $STM message actually queued; OnSignalFromStm compares against
        /// them to skip unchanged values.
        /// </summary>
        StmDeviceParameters outDeviceParameters = new StmDeviceParameters();
        StmDeviceMaintenanceParameters outDeviceMaintenanceParameters = new StmDeviceMaintenanceParameters();
        /// <summary>
        /// Pixel buffer reused for every preview block and passed by ref to ToBytes.
        /// </summary>
        Byte[] currentPreviewBlock;
        #endregion

        #region Stm Events
        /// <summary>
        /// Raised with the original args after each Stm command has been queued and echoed.
        /// </summary>
        public event EventHandler<StmToControlModuleEventArgs> DebugStmEvent;

        /// <summary>
        /// Volatile because SignalToStmHandler writes it on the caller's thread while MessageInPump
        /// reads it.
        /// </summary>
        volatile bool signalToStmValid;

        #endregion

        #region Stm Functions
        /// <summary>
        /// Called at the end of RunManager, after the out pump has started. Both Stm rings are
        /// allocated before the in pump starts, because the pump and OnSignalFromStm advance
        /// through them.
        /// </summary>
        void InitializeStmInterface()
        {
            cmInArgs.AllocateLinks(PanoramicConfiguration.CommControlModuleProperties.EventArgsListCapacity);
            cmOutArgs.AllocateLinks(PanoramicConfiguration.CommControlModuleProperties.EventArgsListCapacity);

            // Initialize Stm communications with CM Manager
            messageInInterval = PanoramicConfiguration.CommControlModuleProperties.MessageInInterval;
            // Monitor.Wait treats -1 as infinite and throws for lower values, so a negative
            // setting is traced and replaced by 0, which makes the pump check without waiting.
            if (messageInInterval < 0)
            {
                CommCMTraceSource.TraceEvent(TraceEventType.Critical, 101,
                    @"messageInInterval is {0}", messageInInterval);
                messageInInterval = 0;
            }

            // The cast keeps only the low 16 bits of the configured value; OnSignalFromDriver uses
            // it as the final preview column step.
            currentFinalPreviewBlockWidth = (ushort)PanoramicConfiguration.CommControlModuleProperties.FinalPreviewBlockWidth;

            // Start thread to handle messages in
            MessageInPumpThread = new Thread(MessageInPump);
            MessageInPumpThread.IsBackground = true;
            MessageInPumpThread.Name = "CommControlModuleInPump";
            MessageInPumpThread.Start();
        }
        /// <summary>
        /// Relies on IsTerminating already being true, as Shutdown sets it first; otherwise the
        /// join would run out its full interval and the thread would be aborted.
        /// </summary>
        void TerminateStmInterface()
        {
            CommCMTraceSource.TraceEvent(TraceEventType.Start, 190,
                @"CM TerminateStmInterface");

            // Destroy thread to handle messages in
            try
            {
                // The pump notices the flag after at most one messageInInterval wait. The empty
                // catch also absorbs a null thread when RunManager never got this far.
                if (!MessageInPumpThread.Join(PanoramicConfiguration.CommControlModuleProperties.TerminateWaitInterval))
                {
                    MessageInPumpThread.Abort();
                    CommCMTraceSource.TraceEvent(TraceEventType.Warning, 191,
                        @"MessageInPumpThread thread aborted");
                }
            }
            catch { }
            MessageInPumpThread = null;
        }

        // Messages in from control module to Stm
        void MessageInPump()
        {
            // Holds MessageInLock for its whole life except inside Monitor.Wait, which releases
            // it, so OnSignalToStm can store updates only while the pump is waiting. Every wake,
            // whether by Pulse or by timeout, sends a full snapshot, so the Stm also receives the
            // current state periodically when nothing has changed.
            lock (MessageInLock)
            {
                while (!IsTerminating)
                {
                    // Something new, process concurrently w/ avoidance for missed message as per CLR reference
                    Monitor.Wait(MessageInLock, messageInInterval);
                    CommCMTraceSource.TraceEvent(TraceEventType.Verbose, 110,
                        "MessageInLock is set");

                    // Confirm all inits before signaling Stm
                    if (signalToStmValid)
                    {
                        // Allocate space if required
                        if (!cmInArgs.IsEmpty)
                        {
                            CommCMTraceSource.TraceEvent(TraceEventType.Verbose, 111,
                                "cmInArgs are not empty");
                            if (!cmInArgs.Next.IsEmpty)
                            {
                                try
                                {
                                    CommCMTraceSource.TraceEvent(TraceEventType.Warning, 112,
                                        "MessageInPump AllocateLinks required");
                                    cmInArgs.AllocateLinks(PanoramicConfiguration.CommControlModuleProperties.EventArgsListCapacity);
                                }
                                catch (OutOfMemoryException)
                                {
                                    CommCMTraceSource.TraceEvent(TraceEventType.Critical, 113,
                                        "MessageInPump AllocateLinks failed");
                                    // When allocation fails, this snapshot is skipped and the loop
                                    // waits again; the in-fields keep their values for the next
                                    // attempt.
                                    continue;
                                }
                            }
                            cmInArgs = cmInArgs.Next;
                        }

                        cmInArgs.CurrentState = inState;
                        cmInArgs.CurrentAction = inUserAction;
                        cmInArgs.CurrentParameters = inAcquisitionParameters;
                        cmInArgs.CurrentMaintenanceParameters = inAcquisitionMaintenanceParameters;
                        cmInArgs.IsEmpty = false;
                        SendSignalToStm(cmInArgs);
                        // Clearing the action after delivery ends the wait loop in OnSignalToStm
                        // and keeps one action from being delivered twice; the state is left as it
                        // is and repeats in later snapshots.
                        inUserAction = StmUserAction.None;
                        CommCMTraceSource.TraceEvent(TraceEventType.Verbose, 114,
                            "MessageInPump signaled to Stm");
                    }
                }
            }
        }

        // Messages out to control module 
        void OnSignalFromStm(StmToControlModuleEventArgs args)
        {
            // Encodes a command from the Stm as '$STM^Command=name' plus the fields that command
            // carries, using the names OnMessageReceived decodes. It returns without sending for
            // an unknown command, and for exposure time, cooldown time, dosage and the refresh
            // group when nothing differs from the last sent values. After queueing, it echoes
            // through StmMessageReceivedEvent and DebugStmEvent. Any exception is traced and
            // swallowed.
            if (args == null)
                return;

            try
            {
                String sendMessage = @"$STM";
                // ToString on the enum yields the member name, which the receiving side turns back
                // with Enum.Parse.
                sendMessage += @"^Command=" + args.CurrentCommand.ToString();
                switch (args.CurrentCommand)
                {
                    case StmCommandToControlModule.RealTimeMessage:
                        sendMessage += @"^RealTimeMessageCode=" + args.CurrentParameters.RealTimeMessageCode.ToString();
                        if ((args.CurrentParameters.RealTimeMessageCode == MessageCode.CheckForErrors) ||
                            (args.CurrentParameters.RealTimeMessageCode == MessageCode.Initialization))
                        {
                            sendMessage += @"^DeviceErrorCode=" + args.CurrentParameters.DeviceErrorCode.ToString();
                        }
                        break;
                    case StmCommandToControlModule.SensorMessage:
                        sendMessage += @"^SensorMessageCode=" + args.CurrentParameters.SensorMessageCode.ToString();
                        break;
                    case StmCommandToControlModule.UserMessage:
                        sendMessage += @"^UserMessageCode=" + args.CurrentParameters.UserMessageCode.ToString();
                        break;
                    case StmCommandToControlModule.MaintenanceMessage:
                        sendMessage += @"^MaintenanceMessageCode=" + args.CurrentParameters.MaintenanceMessageCode.ToString();
                        switch (args.CurrentParameters.MaintenanceMessageCode)
                        {
                            case MaintenanceMessageCode.StartProcedure:
                                sendMessage += @"^MaintenanceProcedure=" + args.CurrentMaintenanceParameters.CurrentProcedure.ToString();
                                sendMessage += @"^SensorParameters=" + args.CurrentParameters.CurrentSensorParameters.ToString();
                                break;
                            case MaintenanceMessageCode.RefreshData:
                            case MaintenanceMessageCode.UpdateKeypad:
                            case MaintenanceMessageCode.UpdateLamps:
                            case MaintenanceMessageCode.UpdateSwitches:
                            case MaintenanceMessageCode.UpdateMotors:
                                // Only fields that differ from the last sent maintenance
                                // parameters are appended, so the receiving side sees a missing
                                // field as unchanged. If only the keypad status changed, the
                                // message is the command and code followed by a single
                                // KeypadStatus field.
                                bool changed = false;
                                if(args.CurrentMaintenanceParameters.CurrentKeypadStatus
                                    != outDeviceMaintenanceParameters.CurrentKeypadStatus)
                                {
                                    sendMessage += @"^KeypadStatus=" + args.CurrentMaintenanceParameters.CurrentKeypadStatus.ToString();
                                    changed = true;
                                 }
                                if (args.CurrentMaintenanceParameters.CurrentLasersStatus
                                    != outDeviceMaintenanceParameters.CurrentLasersStatus)
                                {
                                    sendMessage += @"^LasersStatus=" + args.CurrentMaintenanceParameters.CurrentLasersStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.CurrentSwitchStatus
                                    != outDeviceMaintenanceParameters.CurrentSwitchStatus)
                                {
                                    sendMessage += @"^SwitchStatus=" + args.CurrentMaintenanceParameters.CurrentSwitchStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.RMotorStatus
                                    != outDeviceMaintenanceParameters.RMotorStatus)
                                {
                                    sendMessage += @"^RMotorStatus=" + args.CurrentMaintenanceParameters.RMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.XMotorStatus
                                    != outDeviceMaintenanceParameters.XMotorStatus)
                                {
                                    sendMessage += @"^XMotorStatus=" + args.CurrentMaintenanceParameters.XMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.YMotorStatus
                                    != outDeviceMaintenanceParameters.YMotorStatus)
                                {
                                    sendMessage += @"^YMotorStatus=" + args.CurrentMaintenanceParameters.YMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.SXMotorStatus
                                    != outDeviceMaintenanceParameters.SXMotorStatus)
                                {
                                    sendMessage += @"^SXMotorStatus=" + args.CurrentMaintenanceParameters.SXMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.SYMotorStatus
                                    != outDeviceMaintenanceParameters.SYMotorStatus)
                                {
                                    sendMessage += @"^SYMotorStatus=" + args.CurrentMaintenanceParameters.SYMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.WMotorStatus
                                    != outDeviceMaintenanceParameters.WMotorStatus)
                                {
                                    sendMessage += @"^WMotorStatus=" + args.CurrentMaintenanceParameters.WMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.CMotorStatus
                                    != outDeviceMaintenanceParameters.CMotorStatus)
                                {
                                    sendMessage += @"^CMotorStatus=" + args.CurrentMaintenanceParameters.CMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.LMotorStatus
                                    != outDeviceMaintenanceParameters.LMotorStatus)
                                {
                                    sendMessage += @"^LMotorStatus=" + args.CurrentMaintenanceParameters.LMotorStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.CurrentXRayStatus
                                    != outDeviceMaintenanceParameters.CurrentXRayStatus)
                                {
                                    sendMessage += @"^XRayStatus=" + args.CurrentMaintenanceParameters.CurrentXRayStatus.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.RealTimeData
                                    != outDeviceMaintenanceParameters.RealTimeData)
                                {
                                    sendMessage += @"^RealTimeData=" + args.CurrentMaintenanceParameters.RealTimeData.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.XRayParameters
                                    != outDeviceMaintenanceParameters.XRayParameters)
                                {
                                    sendMessage += @"^XRayParameters=" + args.CurrentMaintenanceParameters.XRayParameters.ToString();
                                    changed = true;
                                }
                                if (args.CurrentMaintenanceParameters.CurrentCycleCount
                                    != outDeviceMaintenanceParameters.CurrentCycleCount)
                                {
                                    sendMessage += @"^CycleCount=" + args.CurrentMaintenanceParameters.CurrentCycleCount.ToString();
                                    changed = true;
                                }
                                // With nothing changed, it returns before queueing, so
                                // outDeviceMaintenanceParameters is not updated either.
                                if (changed == false)
                                    return;
                                break;
                            case MaintenanceMessageCode.RefreshCollimator:
                                sendMessage += @"^CollimatorParameters=" + args.CurrentMaintenanceParameters.CollimatorParameters.ToString();
                                break;
                            case MaintenanceMessageCode.CalibrateAborted:
                            case MaintenanceMessageCode.CalibrateCompleted:
                                sendMessage += @"^SensorParameters=" + args.CurrentParameters.CurrentSensorParameters.ToString();
                                break;
                            case MaintenanceMessageCode.PatientTimeout:
                                sendMessage += @"^DeviceErrorCode=" + args.CurrentParameters.DeviceErrorCode.ToString();
                                break; 
                        }
                        break;
                    case StmCommandToControlModule.AcquisitionTime:
                        // An unchanged exposure time is not resent; cooldown time and dosage below
                        // are guarded the same way.
                        if (args.CurrentParameters.ExposureTime == outDeviceParameters.ExposureTime)
                            return;
                        sendMessage += @"^ExposureTime=" + args.CurrentParameters.ExposureTime.ToString();
                        break;
                    case StmCommandToControlModule.CooldownTime:
                        if (args.CurrentParameters.CoolDownTime == outDeviceParameters.CoolDownTime)
                            return;
                        sendMessage += @"^CoolDownTime=" + args.CurrentParameters.CoolDownTime.ToString();
                        break;
                    case StmCommandToControlModule.AcquisitionDosage:
                        if (args.CurrentParameters.AcquisitionDosage == outDeviceParameters.AcquisitionDosage)
                            return;
                        sendMessage += @"^ExposureDose=" + args.CurrentParameters.AcquisitionDosage.ToString();
                        break;
                    case StmCommandToControlModule.CalibrateSensor:
                        sendMessage += @"^SensorParameters=" + args.CurrentParameters.CurrentSensorParameters.ToString();
                        break;
                    case StmCommandToControlModule.UpdatePatientMode:
                        sendMessage += @"^RealTimeParameters=" + args.CurrentParameters.CurrentRealTimeParameters.ToString();
                        break;
                    case StmCommandToControlModule.ExposurePreviewData:
                    case StmCommandToControlModule.StartAcquisition:
                        // A new acquisition or preview restarts live preview blocks at column 0;
                        // the command itself still goes out by name.
                        currentPreviewColumn = 0;
                        break;
                    case StmCommandToControlModule.Initialize:
                    case StmCommandToControlModule.Idle:
                    case StmCommandToControlModule.Ready:
                    case StmCommandToControlModule.NotReady:
                    case StmCommandToControlModule.PatientPositioning:
                    case StmCommandToControlModule.PositioningComplete:
                    case StmCommandToControlModule.MoveToStart:
                    case StmCommandToControlModule.StartPositionReached:
                    case StmCommandToControlModule.AcquisitionComplete:
                    case StmCommandToControlModule.AcquisitionAborted:
                    case StmCommandToControlModule.MoveToHome:
                    case StmCommandToControlModule.HomePositionReached:
                    case StmCommandToControlModule.ImageProcessing:
                    case StmCommandToControlModule.ImageProcessingComplete:
                    case StmCommandToControlModule.DeviceError:
                    case StmCommandToControlModule.DeviceErrorCleared:
                    case StmCommandToControlModule.MaintenanceStart:
                    case StmCommandToControlModule.MaintenanceEnd:
                    case StmCommandToControlModule.ServiceExposureStart:
                    case StmCommandToControlModule.ServiceExposureComplete:
                    case StmCommandToControlModule.CooldownStart:
                    case StmCommandToControlModule.CooldownComplete:
                    case StmCommandToControlModule.StopAcquisition:
                    case StmCommandToControlModule.ResetDevice:
                        break;
                    // Commands with no data of their own go out by name; only unknown ones are
                    // traced as critical and not sent.
                    default:
                        // Enum.IsDefined also rejects values cast from integers that match no
                        // member, such as (StmCommandToControlModule)999.
                        if (args.CurrentCommand == StmCommandToControlModule.Unknown ||
                            !Enum.IsDefined(typeof(StmCommandToControlModule), args.CurrentCommand))
                        {
                            CommCMTraceSource.TraceEvent(TraceEventType.Critical, 120,
                                @"CurrentCommand to CM is {0}", args.CurrentCommand);
                            return;
                        }
                        break;
                }
                // Only queued here; MessageOutPump sends it later on its own thread.
                SendMessage(sendMessage);
                // Recorded only after queueing, so the early returns above leave the comparison
                // base at the last message actually queued.
                outDeviceParameters = args.CurrentParameters;
                outDeviceMaintenanceParameters = args.CurrentMaintenanceParameters;

                CommCMTraceSource.TraceEvent(TraceEventType.Transfer, 1000,
                    "Checking cmOutArgs at index {0}", cmOutArgs.linkIndex);
                // Same ring advance as UpdateReceivedArgs, applied to cmOutArgs. An allocation
                // failure returns after the text was already queued, so only the echo is skipped.
                if (!cmOutArgs.IsEmpty)
                {
                    CommCMTraceSource.TraceEvent(TraceEventType.Transfer, 1002,
                        "cmOutArgs are not empty at index {0}", cmOutArgs.linkIndex);
                    if (!cmOutArgs.Next.IsEmpty)
                    {
                        try
                        {
                            CommCMTraceSource.TraceEvent(TraceEventType.Information, 122,
                                "OnSignalFromStm AllocateLinks required at index {0}", cmOutArgs.linkIndex);
                            cmOutArgs.AllocateLinks(PanoramicConfiguration.CommControlModuleProperties.EventArgsListCapacity);
                        }
                        catch (OutOfMemoryException)
                        {
                            CommCMTraceSource.TraceEvent(TraceEventType.Critical, 123,
                                "OnSignalFromStm AllocateLinks failed");
                            return;
                        }
                    }
                    cmOutArgs = cmOutArgs.Next;
                    CommCMTraceSource.TraceEvent(TraceEventType.Transfer, 1003,
                        "Using available cmOutArgs at index {0}", cmOutArgs.linkIndex);
                }

                cmOutArgs.CurrentCommand = args.CurrentCommand;
                cmOutArgs.CurrentParameters = args.CurrentParameters;
                cmOutArgs.CurrentMaintenanceParameters = args.CurrentMaintenanceParameters;
                cmOutArgs.IsEmpty = false;
                // The echo goes to StmMessageReceivedEvent, the same handler that receives $STM
                // messages decoded from the control module.
                StmMessageReceivedEvent(this, cmOutArgs);

                if (DebugStmEvent != null)
                    DebugStmEvent(this, args);
            }
            catch
            {
                CommCMTraceSource.TraceEvent(TraceEventType.Error, 9999,
                    "Exception!");
            }
        }

        /// <summary>
        /// The panel (011) names the kV, mA and segment updates differently; these are the names
        /// the core switch stores.
        /// </summary>
        static StmControlModuleUpdateType PanelUpdateType(StmControlModuleUpdateType type)
        {
            // Example: Segment3Data and SegmentCenter both become CenterSegment, and
            // KilovoltagePeak becomes Voltage; every other type, including the target names
            // themselves, comes back unchanged.
            switch (type)
            {
                case StmControlModuleUpdateType.KilovoltagePeak: return StmControlModuleUpdateType.Voltage;
                case StmControlModuleUpdateType.Miliampere: return StmControlModuleUpdateType.Current;
                case StmControlModuleUpdateType.ServiceProcedure_kV: return StmControlModuleUpdateType.ServiceVoltage;
                case StmControlModuleUpdateType.ServiceProcedure_mA: return StmControlModuleUpdateType.ServiceCurrent;
                case StmControlModuleUpdateType.SegmentLeftMost:
                case StmControlModuleUpdateType.Segment1Data: return StmControlModuleUpdateType.LeftmostSegment;
                case StmControlModuleUpdateType.SegmentLeft:
                case StmControlModuleUpdateType.Segment2Data: return StmControlModuleUpdateType.LeftSegment;
                case StmControlModuleUpdateType.SegmentCenter:
                case StmControlModuleUpdateType.Segment3Data: return StmControlModuleUpdateType.CenterSegment;
                case StmControlModuleUpdateType.SegmentRight:
                case StmControlModuleUpdateType.Segment4Data: return StmControlModuleUpdateType.RightSegment;
                case StmControlModuleUpdateType.SegmentRightMost:
                case StmControlModuleUpdateType.Segment5Data: return StmControlModuleUpdateType.RightmostSegment;
                default: return type;
            }
        }

        // Messages from CM Driver to Stm
        public void OnSignalToStm(StmControlModuleState state)
        {
            // Each public overload fills exactly one slot of the private OnSignalToStm; State and
            // Action are the only kinds that pulse MessageInPump.
            OnSignalToStm(StmControlModuleUpdateType.State, state, null, null, 
                null, null, null, null, null, null, null, null, null, null);
        }
        public void OnSignalToStm(StmUserAction action)
        {
            // For $UserAction this runs on the network thread, which then waits until
            // MessageInPump has delivered the action.
            OnSignalToStm(StmControlModuleUpdateType.Action, null, action, null,
                null, null, null, null, null, null, null, null, null, null);
        }
        public void OnSignalToStm(ProjectionType projection)
        {
            OnSignalToStm(StmControlModuleUpdateType.ProjectionMode, null, null, projection,
                null, null, null, null, null, null, null, null, null, null);
        }
        public void OnSignalToStm(PatientType patient)
        {
            OnSignalToStm(StmControlModuleUpdateType.PatientSize, null, null, null,
                patient, null, null, null, null, null, null, null, null, null);
        }
        public void OnSignalToStm(JawType jaw)
        {
            OnSignalToStm(StmControlModuleUpdateType.JawType, null, null, null,
                null, jaw, null, null, null, null, null, null, null, null);
        }
        /// <summary>
        /// Panel names are mapped first; only the voltage, current and modulation-level kinds are
        /// accepted, and anything else throws ArgumentOutOfRangeException. Example:
        /// ServiceProcedure_mA becomes ServiceCurrent and its value goes into the current slot.
        /// </summary>
        public void OnSignalToStm(StmControlModuleUpdateType type, int value)
        {
            type = PanelUpdateType(type);
            switch (type)
            {
                case StmControlModuleUpdateType.Voltage:
                case StmControlModuleUpdateType.ServiceVoltage:
                    OnSignalToStm(type, null, null, null,
                        null, null, value, null, null, null, null, null, null, null);
                    break;
                case StmControlModuleUpdateType.Current:
                case StmControlModuleUpdateType.ServiceCurrent:
                    OnSignalToStm(type, null, null, null,
                        null, null, null, value, null, null, null, null, null, null);
                    break;
                case StmControlModuleUpdateType.ServiceModulationLevel:
                    OnSignalToStm(type, null, null, null,
                        null, null, null, null, null, null, null, null, null, value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
        /// <summary>
        /// The mapped type should be one of the five segment kinds; a kind handled below that reads
        /// a different slot finds it null, and .Value throws InvalidOperationException.
        /// </summary>
        public void OnSignalToStm(StmControlModuleUpdateType type, bool segment)
        {
            OnSignalToStm(PanelUpdateType(type), null, null, null,
                null, null, null, null, segment, null, null, null, null, null);
        }
        public void OnSignalToStm(SegmentationMap map)
        {
            OnSignalToStm(StmControlModuleUpdateType.SegmentationMap, null, null, null,
                null, null, null, null, null, map, null, null, null, null);
        }
        /// <summary>
        /// A lone int argument selects this overload, so OnSignalToStm(5) sets the service image
        /// index, not a voltage.
        /// </summary>
        public void OnSignalToStm(int imageIndex)
        {
            OnSignalToStm(StmControlModuleUpdateType.ServiceImageIndex, null, null, null,
                null, null, null, null, null, null, imageIndex, null, null, null);
        }
        public void OnSignalToStm(MaintenanceProcedure procedure)
        {
            OnSignalToStm(StmControlModuleUpdateType.ServiceProcedure, null, null, null,
                null, null, null, null, null, null, null, procedure, null, null);
        }
        public void OnSignalToStm(MaintenanceDataType type)
        {
            OnSignalToStm(StmControlModuleUpdateType.ServiceRealTimeData, null, null, null,
                null, null, null, null, null, null, null, null, type, null);
        }

        // Messages from CM Driver to Stm
        void OnSignalToStm(StmControlModuleUpdateType type, StmControlModuleState? state, 
            StmUserAction? action, ProjectionType? projection, PatientType? patient, 
            JawType? jaw, int? voltage, int? current, bool? segment, SegmentationMap? map, 
            int? imageIndex, MaintenanceProcedure? procedure, MaintenanceDataType? dataType, int? level = null)
        {
            // MessageInPump holds this lock except while waiting, so a write here waits until the
            // pump has finished any snapshot in progress.
            lock (MessageInLock)
            {
                switch (type)
                {
                    case StmControlModuleUpdateType.State:
                        // State and Action break out to the Pulse below; every other kind returns
                        // after storing, so it reaches the Stm only with the next snapshot, at
                        // most messageInInterval later.
                        inState = state.Value;
                        break;
                    case StmControlModuleUpdateType.Action:
                        inUserAction = action.Value;
                        break;
                    case StmControlModuleUpdateType.ProjectionMode:
                        inAcquisitionParameters.CurrentAcquisitionProjection = projection.Value;
                        return;
                    case StmControlModuleUpdateType.PatientSize:
                        inAcquisitionParameters.CurrentPatientSize = patient.Value;
                        return;
                    case StmControlModuleUpdateType.JawType:
                        inAcquisitionParameters.CurrentJawSize = jaw.Value;
                        return;
                    case StmControlModuleUpdateType.Voltage:
                        // The byte cast keeps only the low 8 bits in an unchecked context, so 300
                        // becomes 44; values from 0 to 255 pass through unchanged.
                        inAcquisitionParameters.CurrentAcquisitionVoltage = (byte)voltage.Value;
                        return;
                    case StmControlModuleUpdateType.Current:
                        inAcquisitionParameters.CurrentAcquisitionCurrent = (byte)current.Value;
                        return;
                    case StmControlModuleUpdateType.LeftmostSegment:
                        inAcquisitionParameters.CurrentSegmentationMap.LeftMost_Segment = segment.Value;
                        return;
                    case StmControlModuleUpdateType.LeftSegment:
                        inAcquisitionParameters.CurrentSegmentationMap.Left_Segment = segment.Value;
                        return;
                    case StmControlModuleUpdateType.CenterSegment:
                        inAcquisitionParameters.CurrentSegmentationMap.Center_Segment = segment.Value;
                        return;
                    case StmControlModuleUpdateType.RightSegment:
                        inAcquisitionParameters.CurrentSegmentationMap.Right_Segment = segment.Value;
                        return;
                    case StmControlModuleUpdateType.RightmostSegment:
                        inAcquisitionParameters.CurrentSegmentationMap.RightMost_Segment = segment.Value;
                        return;
                    case StmControlModuleUpdateType.SegmentationMap:
                        inAcquisitionParameters.CurrentSegmentationMap = map.Value;
                        return;
                    case StmControlModuleUpdateType.ServiceImageIndex:
                        inAcquisitionParameters.CurrentImageIndex = imageIndex.Value;
                        return;

                    case StmControlModuleUpdateType.ServiceProcedure:
                        inAcquisitionMaintenanceParameters.CurrentProcedure = procedure.Value;
                        return;
                    case StmControlModuleUpdateType.ServiceVoltage:
                        inAcquisitionMaintenanceParameters.SelectedVoltage = (byte)voltage.Value;
                        return;
                    case StmControlModuleUpdateType.ServiceCurrent:
                        inAcquisitionMaintenanceParameters.SelectedCurrent = (byte)current.Value;
                        return;
                    case StmControlModuleUpdateType.ServiceModulationLevel:
                        inAcquisitionMaintenanceParameters.SelectedModulationLevel = (byte)level.Value;
                        return;
                    case StmControlModuleUpdateType.ServiceRealTimeData:
                        inAcquisitionMaintenanceParameters.SelectedRealTimeData = dataType.Value;
                        return;
                }

                // Send new data to the CM Stm threads
                Monitor.Pulse(MessageInLock);
            }

            CommCMTraceSource.TraceEvent(TraceEventType.Verbose, 140,
                "MessageInLock signaled");

            // If an Acquisition state is signaled, wait for the Stm to consume it
            while (inUserAction != StmUserAction.None)
            {
                // After a pulse the caller busy-waits until MessageInPump clears inUserAction or
                // Shutdown sets IsTerminating. A State update with no action pending leaves the
                // loop at once. With no Stm handler set, the pump never clears the action, and the
                // caller stays here until termination.
                if (IsTerminating)
                {
                    CommCMTraceSource.TraceEvent(TraceEventType.Stop, 141,
                        @"OnSignalToStm");
                    break;
                }
            }
        }
        #endregion

        #region Driver Functions
        /// <summary>
        /// Encodes a driver request for the control module, queues it, then raises a local copy
        /// through MessageReceivedEvent. ShowPreview sends one block at currentPreviewColumn and
        /// advances the column. ShowFinalPreview sends the whole image as FinalPreviewData blocks
        /// followed by a bare marker. PatientName and ClinicName go out as name=value. ResetPreview
        /// only resets the column, and unknown names are traced with nothing sent or raised.
        /// </summary>
        public void OnSignalFromDriver(ModuleMessageArgs args)
        {
            if (args == null)
                return;

            lock (MessageOutLock)
            {
                Bitmap imagePiece;
                ushort previewBlockWidth = 0;
                ushort previewBlockHeight = 0;
                if (args.ParamName == "ShowPreview")
                {
                    // A block may only start inside the image: with width 1000 and 100-column
                    // blocks, columns 0 through 900 are sent, and an eleventh call at column 1000
                    // is dropped with a warning.
                    if (currentPreviewColumn >= args.PreviewPFImage.Size.W)
                    {
                        CommCMTraceSource.TraceEvent(TraceEventType.Warning, 150,
                            "Preview Overflow");
                        return;
                    }
                    args.PreviewWidth = args.PreviewPFImage.Size.W;
                    args.PreviewHeight = args.PreviewPFImage.Size.H;
                    // ParamValue holds the requested block width. The width and height go by ref
                    // to ToBytes and ToBitmap, so the message and the column step use whatever
                    // values those calls leave.
                    previewBlockWidth = UInt16.Parse(args.ParamValue);
                    previewBlockHeight = args.PreviewPFImage.Size.H;
                }

                String messageOut = String.Empty;
                switch (args.ParamName)
                {
                    case "ClearPreview":
                        currentPreviewColumn = 0;
                        messageOut = "ClearPreview";
                        break;
                    case "ResetPreview":
                        currentPreviewColumn = 0;
                        return;
                    case "ShowFinalPreview":
                        {
                            // The step is passed by ref, so the increment uses whatever width
                            // ToBytes leaves in it; FinalPreviewBlockWidth must be positive or
                            // index never advances. Example: width 1000 with step 300 sends blocks
                            // at columns 0, 300, 600 and 900.
                            ushort step = currentFinalPreviewBlockWidth;
                            ushort height = args.PreviewPFImage.Size.H;
                            for (ushort index = 0;
                                index < args.PreviewPFImage.Size.W;
                                index += step)
                            {
                                args.PreviewPFImage.ToBytes(PixelFormat.Format16bppRgb555,
                                    ref currentPreviewBlock, index, 0, ref step, ref height, false);
                                messageOut = "FinalPreviewData";
                                messageOut += @"^PreviewWidth=" + args.PreviewPFImage.Size.W;
                                messageOut += @"^PreviewHeight=" + args.PreviewPFImage.Size.H;
                                messageOut += @"^BlockWidth=" + step;
                                messageOut += @"^BlockHeight=" + height;
                                // GetString maps each byte to one character, one per pixel of the
                                // block; OnMessageReceived turns them back into bytes with
                                // GetBytes.
                                messageOut += @"^ImgData=" +
                                    Encoding.ASCII.GetString(currentPreviewBlock, 0, height * step);
                                SendMessage(messageOut);
                            }
                            // Once the block messages are queued, the common SendMessage below
                            // sends this bare marker.
                            messageOut = "ShowFinalPreview";
                        }
                        break;
                    case "ShowPreview":
                        args.PreviewPFImage.ToBytes(PixelFormat.Format16bppRgb555,
                            ref currentPreviewBlock, currentPreviewColumn, 0,
                            ref previewBlockWidth, ref previewBlockHeight, true);
                        {
                            messageOut = @"ShowPreview";
                            messageOut += @"^PreviewWidth=" + args.PreviewWidth;
                            messageOut += @"^PreviewHeight=" + args.PreviewHeight;
                            messageOut += @"^BlockWidth=" + previewBlockWidth;
                            messageOut += @"^BlockHeight=" + previewBlockHeight;
                            messageOut += @"^ImgData=" +
                                Encoding.ASCII.GetString(currentPreviewBlock, 0, previewBlockHeight * previewBlockWidth);
                        }
                        break;
                    case "PatientName":
                    case "ClinicName":
                        // These names use the unprefixed name=value form that OnMessageReceived
                        // splits into pairs.
                        messageOut = args.ParamName + @"=" + args.ParamValue;
                        break;
                    default: 
                        CommCMTraceSource.TraceEvent(TraceEventType.Critical, 151,
                            @"ModuleCommand to CM is {0}", args.ParamName);
                        return;
                }

                SendMessage(messageOut);

                switch (args.ParamName)
                {
                    case "PatientName":
                    case "ClinicName":
                        break;
                    case "ShowFinalPreview":
                        // The final preview is echoed as a separate args object holding a
                        // full-size 32-bit bitmap, named FinalPreviewData like the decoded block
                        // messages.
                        ModuleMessageArgs finalPreviewArgs = new ModuleMessageArgs();
                        finalPreviewArgs.PreviewWidth = args.PreviewPFImage.Size.W;
                        finalPreviewArgs.PreviewHeight = args.PreviewPFImage.Size.H;
                        finalPreviewArgs.PreviewImage = args.PreviewPFImage.ToBitmap(PixelFormat.Format32bppRgb);
                        finalPreviewArgs.ParamName = "FinalPreviewData";
                        MessageReceivedEvent(this, finalPreviewArgs);
                        break;
                    case "ShowPreview":
                        // The driver's own bitmap is updated with the same block region that was
                        // sent, through a ref so ToBitmap can fill or replace it.
                        imagePiece = args.PreviewImage;
                        args.PreviewPFImage.ToBitmap(PixelFormat.Format32bppRgb, ref imagePiece,
                            currentPreviewColumn, 0 , ref previewBlockWidth, ref previewBlockHeight, true);
                        args.PreviewImage = imagePiece;
                        break;
                }

                if (args.ParamName == "ShowPreview")
                {
                    // Advanced by the width actually used, after ToBytes and ToBitmap have had
                    // their chance to adjust it.
                    currentPreviewColumn += previewBlockWidth;
                    CommCMTraceSource.TraceEvent(TraceEventType.Transfer, 152,
                        "currentPreviewColumn is {0}", currentPreviewColumn);
                }

                // Raised for every handled name, including ShowFinalPreview after its separate
                // FinalPreviewData echo.
                MessageReceivedEvent(this, args);
            }
        }
        /// <summary>
        /// Stores the event for Shutdown to set, then raises a Terminate message; this method stops
        /// nothing itself.
        /// </summary>
        public void TerminateManager(ManualResetEvent eventDone)
        {
            TerminationDoneEvent = eventDone;
            ModuleMessageArgs terminateArgs = new ModuleMessageArgs();
            terminateArgs.ParamName = "Terminate";
            MessageReceivedEvent(this, terminateArgs);
        }

        #endregion
    }
}
