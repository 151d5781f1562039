/*
 * Runs one X-ray image sensor through the Driver object, with a heartbeat thread driving its life
 * about once a second. Each beat, DeviceStatus moves Status through a state machine: it searches
 * for exactly one sensor, opens it, pushes the settings read from the device XML configuration,
 * loads the sensor's calibration files, and then polls for unplugging, device-count changes and
 * X-ray detection. DeviceCapture starts a capture thread that arms the sensor, waits for an image,
 * corrects, flips and filters it, optionally caches image files, and reports the result to
 * subscribers of DeviceMessageEvent. deviceLock keeps the heartbeat apart from configuration,
 * reset and calibration reload, and armLock guards the starting and cancelling of the capture
 * thread. In fast-transfer mode a missing dark file makes the heartbeat run a one-off capture that
 * writes it, closes the device and searches again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using SolriDor.Common;
using SolriDor.Filters;
using System.Diagnostics; 

namespace SolriDor.Product630
{
    /// <summary>
    /// Status is the state shared by the heartbeat thread, the capture thread and outside callers.
    /// Most transitions happen inside DeviceStatus. The capture thread sets XRayOn, XRayDetected,
    /// ImageAvailable and Opened around each capture.
    /// </summary>
    public class Product630Device : DeviceBase
    {
        #region Static Constants
        /// <summary>
        /// Strings placed in DeviceMessage.Command: STATUS comes from heartbeat messages, CAPTURE
        /// and CLOSE from the capture and cancel paths, INTERNAL from a failed DeviceParameterGet,
        /// and FATAL from an aborted DeviceConfigure.
        /// </summary>
        public static class Product630Command
        {
            public const string HEARTBIT = "HEARTBEAT";
            public static string STATUS  = "STATUS";
            public static string CLOSE   = "CLOSE";
            public static string RESET   = "RESET";
            public static string CAPTURE = "CAPTURE";
            public static string GET = "GET";
            public static string GETPARAM = "GETPARAM";
            public static string SETPARAM = "SETPARAM";
            public static string CANCELCAPTURE = "CANCELCAPTURE";
            public static string INTERNAL = "INTERNAL";
            public static string FATAL = "FATAL";
        }
        #endregion

        /// <summary>
        /// Values ConfigurationRead accepts for ImageCash. They are compared with == for an exact,
        /// case-sensitive match, so a value such as "rawtiff" caches nothing. Raw* values cache the
        /// frame before flip and filters, Processed* values cache it after them, and RawProcessed*
        /// values cache both, as TIFF or JPEG.
        /// </summary>
        public static class ImageCashType
        {
            public static string NONE = "None";
            public static string RAWTIFF = "RawTiff";
            public static string RAWJPG = "RawJpg";
            public static string PROCESSEDTIFF = "ProcessedTiff";
            public static string PROCESSEDJPG = "ProcessedJpg";
            public static string RAWPROCESSEDTIFF = "RawProcessedTiff";
            public static string RAWPROCESSEDJPG = "RawProcessedJpg";
        }


        #region TopMost MessageBox
        /// <summary>
        /// Shows a modal message box above other windows, including from the capture thread, by
        /// giving it a tiny hidden topmost owner form.
        /// </summary>
        public static class TopMostMessageBox
        {
            public static System.Windows.Forms.DialogResult Show(string message)
            {
                return Show(message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK);
            }
            public static System.Windows.Forms.DialogResult Show(string message, string title)
            {
                return Show(message, title, System.Windows.Forms.MessageBoxButtons.OK);
            }
            /// <summary>
            /// The owner form is disposed only after MessageBox.Show returns, so this call blocks
            /// the calling thread until the user closes the box.
            /// </summary>
            public static System.Windows.Forms.DialogResult Show(string message, string title,
            System.Windows.Forms.MessageBoxButtons buttons)
            {
                // MessageBox.Show runs its own modal loop for this owner, so the calling thread
                // needs no message loop of its own.
                System.Windows.Forms.Form topmostForm = new System.Windows.Forms.Form();
                // Make it as small as possible and move it far away from 
                // the user's sight
                topmostForm.Size = new System.Drawing.Size(1, 1);
                // Manual placement makes the Location set below take effect instead of a default
                // position.
                topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                System.Drawing.Rectangle rect =
                System.Windows.Forms.SystemInformation.VirtualScreen;
                topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10,
                  rect.Right + 10);
                // A topmost owner keeps the owned message box above other applications' windows.
                topmostForm.TopMost = true;
                // Show the form to become the foreground process for a while
                topmostForm.Show();
                topmostForm.Focus();
                topmostForm.BringToFront();
                // The dialog now appears as a topmost window
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                    topmostForm, message, title, buttons);
                // Clean up the form
                topmostForm.Dispose();
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Static and shared by every instance. The file-path constructor replaces its switch and
        /// listeners each time a device is constructed.
        /// </summary>
        public static TraceSource VDX630DeviceTraceSource = new TraceSource("VisionDx630");

        #region IntRecordType Struct
        /// <summary>
        /// Holds the settings read from the configuration file and the values read back from the
        /// sensor after each parameter push. BinningMode 0 is paired with Resolution.Raw, and 1
        /// with Resolution.Default, wherever either is set.
        /// </summary>
        public struct DEVICE_INFO
        {
            public String ControllerModel;
            public String ControllerSerialNum;
            public String SensorModel;
            public String SensorType;
            public String SensorSerialNum;
            public String DriverVersion;
            public String FirmwareVersion;
            public String LogicVersion;
            public String USBSpeed;
            public String CustField1;
            public String CustField2;
            /// <summary>
            /// Pixel size reported by the driver after open. LoadSensorCalFile multiplies these to
            /// get the minimum calibration length, and binned fast-transfer correction doubles them
            /// for BinCorr.
            /// </summary>
            public int SensorWidth;
            public int SensorHeight;      
            public int IntegrationTime;
            public int IntegrationMode;
            /// <summary>
            /// Count from the most recent SearchDevices call; a sensor is opened only when this is
            /// exactly 1.
            /// </summary>
            public int Numdevices;
            public int TriggerLevel;
            public int TriggerMode;
            public int Gain;
            public int BinningMode;
            /// <summary>
            /// Milliseconds. ConfigurationRead stores the file's seconds times 1000, and
            /// ConfigurationSave writes the value back divided by 1000.
            /// </summary>
            public int XRayTimeout;
            public bool AutoRearm;
            public Resolution Resolution;
            public int ArmMode;
            /// <summary>
            /// When true, LoadSensorCalFile succeeds without reading any file and the capture skips
            /// the edge trim. UNLOADCALFILE sets it and LOADCALFILE clears it.
            /// </summary>
            public bool CalBypass;

        }

        #endregion

        #region Variables
        /// <summary>
        /// Held by each heartbeat pass, DeviceConfigure, DeviceReset, the LOADCALFILE and
        /// UNLOADCALFILE driver swaps, and the handler calls in DeviceCaptureCancel, so none of
        /// these overlap a DeviceStatus step.
        /// </summary>
        protected object deviceLock = new object();   
        /// <summary>
        /// Guards the check-and-start of CaptureThread in DeviceCapture against DeviceCaptureCancel
        /// disarming and clearing it at the same time.
        /// </summary>
        private object armLock = new object();


        /// <summary>
        /// While true the heartbeat keeps looping but skips DeviceStatus. It is set during the
        /// driver swap in DeviceParameterSet.
        /// </summary>
        private bool StopHeartbeat = false;
        /// <summary>
        /// Ends the heartbeat loop after its current sleep; only Dispose sets it.
        /// </summary>
        private bool CloseHeartbit = false;

        public int AdvancedSetup = 0;
        /// <summary>
        /// A mutable struct field, so its members change in place and can be passed by ref, as in
        /// CheckTriggerLevel(ref DeviceInfo.TriggerLevel).
        /// </summary>
        public DEVICE_INFO DeviceInfo;
        /// <summary>
        /// Null after a failed Create or after DeviceCaptureClose. The search states and Opened
        /// check for null; the other polling states call it directly.
        /// </summary>
        public  RalteRel.Device630 Driver;

        // Callibration and Capture
        private Thread CaptureThread = null;
        /// <summary>
        /// Must equal one of the ImageCashType strings to cache anything; None, the default, saves
        /// nothing.
        /// </summary>
        public string ImageCash = ImageCashType.NONE;
        /// <summary>
        /// Passed to FlipImageFilter on every non-calibration capture; the vertical flip stays on
        /// unless the configuration turns it off.
        /// </summary>
        private bool VerticalFlip = true;
        private bool HorizontalFlip = false;
        /// <summary>
        /// Selects correction in this class: the capture thread adds the dark frame and applies the
        /// gain data itself, and LoadSensorCalFile then requires the dark file. When false,
        /// LoadSensorCalFile passes only the gain file path to the driver.
        /// </summary>
        public bool FastTransfer = false;
        /// <summary>
        /// Set by the heartbeat when it starts the dark-field capture. The capture thread then
        /// saves the frame as the dark file instead of reporting it, and clears the flag when it
        /// ends.
        /// </summary>
        private bool CalibrationInProgress = false;

        /// <summary>
        /// Dark frame loaded from the .dk or .dk2 file and added to each fast-transfer capture. It
        /// is set to null before the calibration capture so that frame is taken uncorrected.
        /// </summary>
        private PFImage DarkImage = null;
        /// <summary>
        /// Whole gain calibration file, header included. It is applied directly in unbinned
        /// fast-transfer mode and reduced by BinCorr into CalData2 in binned mode.
        /// </summary>
        private byte[] CalData = null;
        /// <summary>
        /// Binned copy of CalData, rebuilt by BinCorr on each binned fast-transfer capture.
        /// </summary>
        private byte[] CalData2 = null;

        /// <summary>
        /// Set by DeviceStatus from the sensor's binning and by DeviceSetResolution; it only
        /// chooses the DPI written by SaveImgFile. DeviceInfo.Resolution is a separate value that
        /// picks the dark-file name and is written by ConfigurationSave.
        /// </summary>
        private Resolution resolution;

        private string deviceID = "";

        #endregion

        #region Event Definitions    
        /// <summary>
        /// Backing delegate for DeviceMessageEvent. Senders read it once and walk
        /// GetInvocationList, so a handler added or removed meanwhile takes effect from the next
        /// message.
        /// </summary>
        private DeviceMessageHandler m_deviceMessageHandler;

        public override event DeviceMessageHandler DeviceMessageEvent
        {
            // Lock-free add: Combine builds a new delegate from the value that was read, and
            // CompareExchange stores it only if no other thread changed the field in between.
            // Otherwise the loop retries with the newer value.
            add { DeviceMessageHandler handler; DeviceMessageHandler newHandler; do { handler = m_deviceMessageHandler; newHandler = (DeviceMessageHandler)Delegate.Combine(handler, value); } while (handler != System.Threading.Interlocked.CompareExchange<DeviceMessageHandler>(ref m_deviceMessageHandler, newHandler, handler)); }
            // Same retry loop using Delegate.Remove; removing a handler that isn't subscribed
            // leaves the delegate unchanged.
            remove { DeviceMessageHandler handler; DeviceMessageHandler newHandler; do { handler = m_deviceMessageHandler; newHandler = (DeviceMessageHandler)Delegate.Remove(handler, value); } while (handler != System.Threading.Interlocked.CompareExchange<DeviceMessageHandler>(ref m_deviceMessageHandler, newHandler, handler)); }
        }

        #endregion

        #region Properties
        public override String DeviceName() { return base.Name; }

        /// <summary>
        /// Seconds. ConfigurationRead clamps the file's XRayTimeout into 17–900 before converting
        /// it to milliseconds.
        /// </summary>
        public override int XRayTimeoutMax
        {
            get
            {
                return 900;
            }
        }
        public override int XRayTimeoutMin
        {
            get
            {
                return 17;
            }
        }
        public override int RefreshRateMax
        {
            get
            {
                return 5;
            }
        }
        public override int RefreshRateMin
        {
            get
            {
                return 1;
            }
        }
        public int IntTimeMin
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Upper bound ConfigurationRead applies to IntegrationTime, e.g. 30000 becomes 29175 and
        /// -5 becomes 0.
        /// </summary>
        public int IntTimeMax
        {
            get
            {
                return 29175;
            }
        }
        public int TriggerLevelMin
        {
            get
            {
                return 0;
            }
        }
        public int TriggerLevelMax
        {
            get
            {
                return 400;
            }
        }
        public int TriggerModeMin
        {
            get
            {
                return 0;
            }
        }
        public int TriggerModeMax
        {
            get
            {
                return 4;
            }
        }
        public int GainMin
        {
            get
            {
                return 0;
            }
        }
        public int GainMax
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// Compared with the image's median ROI value to build the label sent in each image
        /// message. It is read from the configuration and reported by DeviceParameterGet.
        /// </summary>
        public ushort XRayLowThreshold { get; set; }

        public ushort XRayHighThreshold { get; set; }

        public Resolution Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }

        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        #endregion


        /// <summary>
        /// Creates no driver and starts no heartbeat thread; the file-path constructor does all the
        /// setup.
        /// </summary>
        public Product630Device()
        {
            Product = "630";
            Manufacture = "Melravia";
            DeviceSensor = null;
        }
       
        /// <summary>
        /// Status stays Uninitialized until the last step, and DeviceStatus sends and changes
        /// nothing in that state, so the heartbeat started midway waits until configuration and
        /// tracing are ready. If any step throws, the exception is traced and Status stays
        /// Uninitialized, so the heartbeat never searches for the sensor.
        /// </summary>
        public Product630Device(string filepath) : base(filepath)
        {
            try
            {
                Product = "630";
                Manufacture ="Melravia";
                DeviceSensor = null;

                Status = DeviceStatusType.Uninitialized;
                StopHeartbeat  = false; 
                CloseHeartbit = false;

                Driver = new RalteRel.Device630();
                // After a failed Create, Driver is null and the heartbeat cycles between Closed
                // and Searching without ever finding a sensor.
                if (!Driver.Create(""))
                {
                    Driver = null;
                }
                HeartbeatThread = new System.Threading.Thread(this.HeartbeatEventHandler);
                HeartbeatThread.Name = "Product630 Heartbeat";
                HeartbeatThread.Priority = ThreadPriority.Normal;
                HeartbeatThread.Start();

                // DeviceInfo is reset here, after the heartbeat has started, and ConfigurationRead
                // then fills it. The heartbeat doesn't read it while Status is Uninitialized.
                DeviceInfo = new DEVICE_INFO();
                DeviceInfo.CalBypass = false;

                XRayHighThreshold = 5000;
                XRayLowThreshold = 60000;
                // The bool result is not checked: a value that fails to convert stops the read,
                // and settings read before it stay applied.
                ConfigurationRead(Name);

                TextWriterTraceListener myListener = new TextWriterTraceListener("C:\\programdata\\melravia\\VisionDx630.log");

                VDX630DeviceTraceSource.Switch = new SourceSwitch("VDX630Switch", "VDX630 switch");
                // At Error level only Error and Critical events reach the listener, so the Warning
                // traced when no sensor is found is not written.
                VDX630DeviceTraceSource.Switch.Level = SourceLevels.Error;

                myListener.TraceOutputOptions = TraceOptions.DateTime;

                // Because the trace source is static, this replaces the listeners for every
                // instance with this device's new one.
                VDX630DeviceTraceSource.Listeners.Clear();
                VDX630DeviceTraceSource.Listeners.Add(myListener);
                Trace.AutoFlush = true;

                // From Closed, the next heartbeat moves to Searching and starts looking for the
                // sensor.
                Status = DeviceStatusType.Closed;
            }
            catch (System.Exception e)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 7,
                    "Product630Device Exception: " + e.Message.ToString());
            }

        }

        /// <summary>
        /// The order matters. Cancelling first disarms the sensor so a capture thread blocked in
        /// WaitForImage returns. The heartbeat is stopped next, so no poll uses Driver while it is
        /// closed; the 1.2 s join covers one heartbeat sleep. disposed is set even on the finalizer
        /// path, but only the disposing path releases anything.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        DeviceCaptureCancel();

                        if ((HeartbeatThread != null) && (HeartbeatThread.IsAlive))
                        {
                            try
                            {
                                CloseHeartbit = true;
                                HeartbeatThread.Join(1200);
                            }
                            catch (System.Exception e)
                            {
                                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 8,
                                    "Product630.CaptureCancel.HeartbitThread Exception: " +
                                    e.Message.ToString());
                            }
                            finally
                            {
                                HeartbeatThread = null;
                            }
                        }
                        Thread.Sleep(100);

                        // Close driver
                        if (Driver != null)
                        {
                            Driver.Close();
                            Driver = null;
                        }
                    }
                }
                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Send Message
        /// <summary>
        /// Calls each subscriber in turn on the calling thread. A subscriber that throws is traced
        /// and unsubscribed, and the rest are still called.
        /// </summary>
        public void FireDeviceMessageArrivedEvent(DeviceMessageArgs arg)
        {
            if (this.m_deviceMessageHandler != null)
            {
                DeviceMessageHandler handler = null;

                foreach (DeviceMessageHandler sink in this.m_deviceMessageHandler.GetInvocationList())
                {
                    try
                    {
                        // handler is cleared before each cast so the catch can tell a failing call
                        // (handler set) from a failed cast (handler still null).
                        handler = null;
                        handler = (DeviceMessageHandler)sink;
                        handler(this, arg);
                    }

                    catch (System.Exception ex)
                    {

                        if (handler != null)
                        {
                            VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 9, "Product630: FireDeviceMessageArrivedEvent: Exception: {0}. Will remove Delegate", ex.Message.ToString());
                            // Unsubscribing through the event accessor doesn't disturb the loop,
                            // which walks the array GetInvocationList returned.
                            this.DeviceMessageEvent -= handler;
                        }
                        else
                        {
                            VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 10, "Product630: FireDeviceMessageArrivedEvent: Exception: {0}", ex.Message.ToString());
                        }
                    }
                }

                if (arg != null)
                {
                    arg = null;
                }
            }
        }

        /// <summary>
        /// Builds a text message marked IsCorrect false with the current Status, and delivers it
        /// through FireDeviceMessageArrivedEvent. DeviceParameterGet uses it for INTERNAL failures
        /// and DeviceConfigure for the FATAL removal.
        /// </summary>
        public void SendMessage(string cmd, string msgId, string text)
        {
            try
            {
                DeviceMessage dm = new DeviceMessage();
                dm.IsCorrect = false;
                dm.Command = cmd;
                dm.MessageId = msgId;
                dm.Text = text;
                dm.Status = Status;

                DeviceMessageArgs arg = new DeviceMessageArgs(dm);
                FireDeviceMessageArrivedEvent(arg);

            }
            catch (System.Exception e)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 11, "VisionDX.SendMessage exception: ", e);
            }
        }
        #endregion

        /// <summary>
        /// Clamps to 100–550, then replaces any value not in the list with 250. The list is
        /// searched as a string, but after clamping only three-digit numbers are tested, and these
        /// match only whole entries. Examples: 40 → 100, 600 → 550, 130 → 250, 300 stays 300.
        /// </summary>
        public void CheckTriggerLevel(ref int level)
        {
            string allowedmodes = "100, 120,140,160,180,200,250,300,400,550";
            if (level < 100)
            {
                level = 100;
            }
            if (level > 550)
            {
                level = 550;
            }
            if (!allowedmodes.Contains(level.ToString()))
            {
                level = 250;
            }
        }
        /// <summary>
        /// Clamps to 1–5; after clamping every value is in the list. Examples: 0 → 1, 9 → 5, 3
        /// stays 3.
        /// </summary>
        public void CheckGain(ref int level)
        {
            string allowedmodes = "1,2,3,4,5";


            if (level < 1)
            {
                level = 1;
            }
            if (level > 5)
            {
                level = 5;
            }
            if (!allowedmodes.Contains(level.ToString()))
            {
                level = 3;
            }
        }
        public void PluginEventHandler(int nState)
        {
        }


        /// <summary>
        /// Runs on its own thread for the device's life. About once a second it takes deviceLock
        /// and runs one DeviceStatus step, unless StopHeartbeat is set. The lock is released before
        /// the sleep, so other users of deviceLock wait at most one status pass.
        /// </summary>
        public override void HeartbeatEventHandler()
        {
            while (!CloseHeartbit)
            {
                bool lockTaken = false;
                try
                {
                    // Monitor.Enter with lockTaken makes the finally exit only a lock that was
                    // actually taken.
                    Monitor.Enter(deviceLock, ref lockTaken);

                    if (!StopHeartbeat)
                    {
                        DeviceStatus();
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(deviceLock);
                }
                // CloseHeartbit is checked only after this sleep, so stopping takes up to about a
                // second; Dispose's 1.2 s join allows for that.
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Each XML node is tested against the attribute names below in order, and only the first
        /// one it carries is applied, so each node should hold one setting. Numeric settings are
        /// clamped into range, with TriggerLevel and Gain going through CheckTriggerLevel and
        /// CheckGain. A value that won't convert throws; the method traces it and returns false,
        /// and settings read before it stay applied.
        /// </summary>
        public override bool ConfigurationRead(string fileName)
        {

            try
            {
                XmlNodeList nodeList = Rules.Utilities.__GetXmlNodeList(fileName);
                foreach (XmlNode node in nodeList)
                {

                    if (XmlManager.GetAttributeValue(node, "Name") != null)
                    {
                        Name = XmlManager.GetAttributeValue(node, "Name");
                    }
                    else if (XmlManager.GetAttributeValue(node, "Family") != null)
                    {
                        Product = XmlManager.GetAttributeValue(node, "Family");
                    }
                    else if (XmlManager.GetAttributeValue(node, "Description") != null)
                    {
                        Description = XmlManager.GetAttributeValue(node, "Description");
                    }
                    else if (XmlManager.GetAttributeValue(node, "Manufacture") != null)
                    {
                        Manufacture = XmlManager.GetAttributeValue(node, "Manufacture");
                    }
                    else if (XmlManager.GetAttributeValue(node, "XRayTimeout") != null)
                    {
                        // Example: 5 becomes 17 and is stored as 17000 ms; 1000 becomes 900 and is
                        // stored as 900000 ms. The base XRayTimeout keeps the clamped seconds.
                        DeviceInfo.XRayTimeout = Convert.ToInt32(XmlManager.GetAttributeValue(node, "XRayTimeout"));
                        if (DeviceInfo.XRayTimeout < XRayTimeoutMin)
                        {
                            DeviceInfo.XRayTimeout = XRayTimeoutMin;
                        }
                        else if (DeviceInfo.XRayTimeout > XRayTimeoutMax)
                        {
                            DeviceInfo.XRayTimeout = XRayTimeoutMax;
                        }
                        XRayTimeout = DeviceInfo.XRayTimeout;
                        DeviceInfo.XRayTimeout = DeviceInfo.XRayTimeout * 1000;
                    }
                    else if (XmlManager.GetAttributeValue(node, "IntegrationTime") != null)
                    {
                        DeviceInfo.IntegrationTime = Convert.ToInt32(XmlManager.GetAttributeValue(node, "IntegrationTime"));
                        if (DeviceInfo.IntegrationTime < IntTimeMin)
                        {
                            DeviceInfo.IntegrationTime = IntTimeMin;
                        }
                        if (DeviceInfo.IntegrationTime > IntTimeMax)
                        {
                            DeviceInfo.IntegrationTime = IntTimeMax;
                        }
                    }
                    else if (XmlManager.GetAttributeValue(node, "IntegrationMode") != null)
                    {
                        // Clamped to 0–2, e.g. 5 → 2 and -1 → 0.
                        DeviceInfo.IntegrationMode = Convert.ToInt32(XmlManager.GetAttributeValue(node, "IntegrationMode"));
                        if (DeviceInfo.IntegrationMode > 2)
                        {
                            DeviceInfo.IntegrationMode = 2;
                        }
                        if (DeviceInfo.IntegrationMode < 0)
                        {
                            DeviceInfo.IntegrationMode = 0;
                        }
                    }
                    else if (XmlManager.GetAttributeValue(node, "BinningMode") != null)
                    {
                        // Clamped to 0–1. 0 sets DeviceInfo.Resolution to Raw and 1 sets it to
                        // Default, which later selects the .dk or .dk2 dark file.
                        DeviceInfo.BinningMode = Convert.ToInt32(XmlManager.GetAttributeValue(node, "BinningMode"));
                        if (DeviceInfo.BinningMode > 1)
                        {
                            DeviceInfo.BinningMode = 1;
                        }
                        if (DeviceInfo.BinningMode < 0)
                        {
                            DeviceInfo.BinningMode = 0;
                        }
                        if (DeviceInfo.BinningMode == 0)
                        {
                            DeviceInfo.Resolution = Resolution.Raw;
                        }
                        else
                        {
                            DeviceInfo.Resolution = Resolution.Default;
                        }

                    }
                    else if (XmlManager.GetAttributeValue(node, "TriggerMode") != null)
                    {
                        // Clamped to 0–1, e.g. 3 → 1.
                        DeviceInfo.TriggerMode = Convert.ToInt32(XmlManager.GetAttributeValue(node, "TriggerMode"));
                        if (DeviceInfo.TriggerMode > 1)
                        {
                            DeviceInfo.TriggerMode = 1;
                        }
                        if (DeviceInfo.TriggerMode < 0)
                        {
                            DeviceInfo.TriggerMode = 0;
                        }
                    }
                    else if (XmlManager.GetAttributeValue(node, "TriggerLevel") != null)
                    {
                        DeviceInfo.TriggerLevel = Convert.ToInt32(XmlManager.GetAttributeValue(node, "TriggerLevel"));
                        CheckTriggerLevel(ref DeviceInfo.TriggerLevel);
                    }
                    else if (XmlManager.GetAttributeValue(node, "Gain") != null)
                    {
                        DeviceInfo.Gain = Convert.ToInt32(XmlManager.GetAttributeValue(node, "Gain"));
                        CheckGain(ref DeviceInfo.Gain);
                    }
                    else if (XmlManager.GetAttributeValue(node, "AutoRearm") != null)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case; any
                        // other text throws and ends the read.
                        DeviceInfo.AutoRearm = Convert.ToBoolean(XmlManager.GetAttributeValue(node, "AutoRearm"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "ArmMode") != null)
                    {
                        // Taken as written, with no range check.
                        DeviceInfo.ArmMode = Convert.ToInt32(XmlManager.GetAttributeValue(node, "ArmMode"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "CalBypass") != null)
                    {
                        DeviceInfo.CalBypass = Convert.ToBoolean(XmlManager.GetAttributeValue(node, "CalBypass"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "FastTransfer") != null)
                    {
                        FastTransfer = Convert.ToBoolean(XmlManager.GetAttributeValue(node, "FastTransfer"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "AdvancedSetup") != null)
                    {
                        AdvancedSetup = Convert.ToInt32(XmlManager.GetAttributeValue(node, "AdvancedSetup"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "ImageCash") != null)
                    {
                        // Stored as written; it has an effect only if it equals an ImageCashType
                        // value exactly.
                        ImageCash = XmlManager.GetAttributeValue(node, "ImageCash");
                    }
                    else if (XmlManager.GetAttributeValue(node, "VerticalFlip") != null)
                    {
                        VerticalFlip = Convert.ToBoolean(XmlManager.GetAttributeValue(node, "VerticalFlip"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "HorizontalFlip") != null)
                    {
                        HorizontalFlip = Convert.ToBoolean(XmlManager.GetAttributeValue(node, "HorizontalFlip"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "XRayLowThreshold") != null)
                    {
                        // Convert.ToUInt16 throws for values outside 0–65535, which ends the read.
                        XRayLowThreshold = Convert.ToUInt16(XmlManager.GetAttributeValue(node, "XRayLowThreshold"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "XRayHighThreshold") != null)
                    {
                        XRayHighThreshold = Convert.ToUInt16(XmlManager.GetAttributeValue(node, "XRayHighThreshold"));
                    }
                    else if (XmlManager.GetAttributeValue(node, "Resolution") != null)
                    {
                        // The else-if above already requires the attribute, so the MaxResolution
                        // branch runs only for an empty value. A node without Resolution leaves
                        // TargetResolution unchanged.
                        string resolution = XmlManager.GetAttributeValue(node, "Resolution");

                        if (resolution != null && resolution.Length > 0)
                        {
                            TargetResolution = GetTargetResolution(resolution);
                        }
                        else
                        {
                            TargetResolution = MaxResolution;
                        }

                    }



                }

                return true;
            }
            catch (System.Exception e)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 12,
                    "Product600Device.ConfigurationRead Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the existing file, rewrites the value of each Device child whose first attribute
        /// has one of the names below, and saves the file in place. Children with other names, and
        /// settings such as ImageCash, the flips and the X-ray thresholds, keep their file values.
        /// Any failure, such as a missing file, is traced and not reported to the caller.
        /// </summary>
        public override void ConfigurationSave(string FileName)
        {
            try
            {
                // The path is ConfigurationFilePath + name + ".xml", so the argument must be the
                // bare name, as DeviceConfigure passes it.
                string filePath = ConfigurationFilePath + FileName + ".xml";

                XmlDocument doc = XmlManager.CreateXmlDocument();
                doc.Load(filePath);
                XmlElement root = doc.DocumentElement;
                XmlNode node = root.SelectSingleNode("Device");
                // Only the first attribute of each child is examined, so each setting must be its
                // node's first attribute.
                foreach (XmlNode childNode in node)
                {
                    string s = childNode.Name.ToString();
                    if (childNode.Attributes.Item(0).Name == "Name")
                    {
                        childNode.Attributes.Item(0).Value = this.Name.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "Family")
                    {
                        childNode.Attributes.Item(0).Value = this.Product.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "Description")
                    {
                        childNode.Attributes.Item(0).Value = this.Description.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "Manufacture")
                    {
                        childNode.Attributes.Item(0).Value = this.Manufacture.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "XRayTimeout")
                    {
                        // Milliseconds back to seconds, e.g. 17000 → "17".
                        childNode.Attributes.Item(0).Value = (DeviceInfo.XRayTimeout / 1000).ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "Resolution")
                    {
                        // Writes "Raw" for Resolution.Raw and "600" for any other value, taken
                        // from DeviceInfo.Resolution.
                        if (DeviceInfo.Resolution == Resolution.Raw)
                        {
                            childNode.Attributes.Item(0).Value = "Raw";
                        }
                        else
                        {
                            childNode.Attributes.Item(0).Value = "600";
                        }
                    }
                    if (childNode.Attributes.Item(0).Name == "IntegrationTime")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.IntegrationTime.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "BinningMode")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.BinningMode.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "TriggerMode")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.TriggerMode.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "TriggerLevel")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.TriggerLevel.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "Gain")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.Gain.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "AutoRearm")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.AutoRearm.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "ArmMode")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.ArmMode.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "CalBypass")
                    {
                        childNode.Attributes.Item(0).Value = DeviceInfo.CalBypass.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "AdvancedSetup")
                    {
                        childNode.Attributes.Item(0).Value = AdvancedSetup.ToString();
                    }
                    if (childNode.Attributes.Item(0).Name == "FastTransfer")
                    {
                        childNode.Attributes.Item(0).Value = FastTransfer.ToString();
                    }
                }
                doc.Save(filePath);
            }
            catch (System.Exception e)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 13,
                    "Product600Device.ConfigurationSave Exception: " + e.Message);
            }

        }

        /// <summary>
        /// Runs one step of the device state machine, called by each heartbeat under deviceLock.
        /// Closed moves to Searching. Searching and WaitForPlugin look for exactly one sensor, open
        /// it, push and read back settings, and load calibration. The remaining states watch for
        /// unplugging or a changed device count. When result is true, a STATUS message goes to
        /// every subscriber; the method returns Success in every case.
        /// </summary>
        public override CommandResult DeviceStatus()
        {
            bool result = false;

            DeviceMessage dev_prod=new DeviceMessage();
            dev_prod.Command = Product630Command.STATUS;
            dev_prod.IsCorrect = true;
            dev_prod.IsImage = false;
            dev_prod.ParamName = "";
            dev_prod.ParamValue = "";
            dev_prod.PdsImage.SensorSerialNumber = "";
            // The message takes Status before the switch, so it reports the state this step
            // started from, not the one it moves to.
            dev_prod.Status = this.Status;

            switch (Status)
            {
                // Sends no message and changes nothing; this keeps the heartbeat idle until the
                // constructor finishes.
                case DeviceStatusType.Uninitialized:

                    result = false;
                    break;
                // The search itself waits for the next beat, one second later.
                case DeviceStatusType.Closed:
                    Status = DeviceStatusType.Searching;
                    result = true;
                    break;
                case DeviceStatusType.Searching:
                case DeviceStatusType.WaitForPlugin:
                    if (Driver != null)
                    {
                        // SearchDevices returns the number of connected sensors: 0 goes back to
                        // Closed, more than 1 goes to InvalidHardware, and only exactly 1 is
                        // opened.
                        DeviceInfo.Numdevices = Driver.SearchDevices();
                        if (DeviceInfo.Numdevices > 0)
                        {

                            if (DeviceInfo.Numdevices > 1)
                            {
                                Status = DeviceStatusType.InvalidHardware;
                                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 5,
                                    "NumDevices > 1");
                            }
                            else
                            {
                                DeviceID = Driver.GetDeviceID();
                                string sensorCalFolder = Rules.MelraviaSensors630Directory;
                                // If OpenDevice fails, Status stays as it was and the next beat
                                // searches and tries again.
                                if (Driver.OpenDevice())
                                {
                                    
                                    Driver.GetParameters();
                                    Driver.GetSensorInfo();
                                    // TriggerLevel and Gain are forced into their allowed lists
                                    // before being written to the sensor, e.g. a configured gain
                                    // of 0 is sent as 1.
                                    CheckTriggerLevel(ref DeviceInfo.TriggerLevel);
                                    CheckGain(ref DeviceInfo.Gain);

                                    Driver.TriggeringLevel = DeviceInfo.TriggerLevel;
                                    Driver.IntegerMode = DeviceInfo.IntegrationMode;
                                    Driver.IntegrationTime = DeviceInfo.IntegrationTime;
                                    Driver.TriggerMode = DeviceInfo.TriggerMode;
                                    Driver.Gain = DeviceInfo.Gain;
                                    Driver.AutoRearm = DeviceInfo.AutoRearm;
                                    Driver.ArmMode = DeviceInfo.ArmMode; 
                                    Driver.BiningMode = DeviceInfo.BinningMode;
                                    if (Driver.BiningMode == 0)
                                    {
                                        Resolution = Resolution.Raw;
                                    }
                                    else
                                    {
                                        Resolution = Resolution.Default;
                                    }

                                    // A failed write is only traced; the read-back below then
                                    // replaces DeviceInfo with whatever the driver reports.
                                    if (!Driver.SetParameters())
                                    {
                                        VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 6,
                                            "Product630: Error saving parameters to the device"); 
                                    }
                                    Driver.GetParameters();
                                    Driver.GetSensorInfo();

                                    // Both DeviceInfo.BinningMode and the Resolution field follow
                                    // the binning the driver reports after the write.
                                    DeviceInfo.BinningMode = Driver.BiningMode;
                                    if (Driver.BiningMode == 0)
                                    {
                                        Resolution = Resolution.Raw;
                                    }
                                    else
                                    {
                                        Resolution = Resolution.Default;
                                    }
                                    // The serial number is the ID from GetDeviceID.
                                    // LoadSensorCalFile parses it as hexadecimal to name the
                                    // calibration files.
                                    DeviceInfo.SensorSerialNum = DeviceID;
                                    DeviceInfo.SensorType = Driver.SensorType;
                                    DeviceInfo.USBSpeed = Driver.SensorSpeed;
                                    DeviceInfo.ControllerModel = Driver.ControllerModel;
                                    DeviceInfo.FirmwareVersion = Driver.FirmwareNumber;
                                    DeviceInfo.SensorHeight = Driver.Height;
                                    DeviceInfo.SensorWidth = Driver.Width;
                                    DeviceInfo.ArmMode = Driver.ArmMode;
                                    DeviceInfo.IntegrationTime = Driver.IntegrationTime;
                                    DeviceInfo.IntegrationMode = Driver.IntegerMode;
                                    DeviceInfo.TriggerMode = Driver.TriggerMode;
                                    DeviceInfo.TriggerLevel = Driver.TriggeringLevel;
                                    DeviceInfo.Gain = Driver.Gain;
                                    DeviceInfo.CustField1 = Driver.CustomField1;
                                    DeviceInfo.CustField2 = Driver.CustomField2;

                                    // Checked again so DeviceInfo holds a level and gain from the
                                    // lists whatever the sensor returned.
                                    CheckTriggerLevel(ref DeviceInfo.TriggerLevel);
                                    CheckGain(ref DeviceInfo.Gain);
                                    

                                    // With FastTransfer and no dark file, LoadSensorCalFile sets
                                    // Require630CalibrationForFastTransfer, but the assignment
                                    // below overwrites it. The next beat's MissingSensorCalFile
                                    // step calls LoadSensorCalFile again, and that state then
                                    // stays.
                                    if (LoadSensorCalFile())
                                    {
                                        Status = DeviceStatusType.Opened;
                                    }
                                    else
                                    {
                                        Status = DeviceStatusType.MissingSensorCalFile;
                                    }
                                }
                                else
                                {
                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 1,
                                        "Unable to open device");
                                }
                            }
                        }
                        else
                        {
                            Status = DeviceStatusType.Closed;
                            VDX630DeviceTraceSource.TraceEvent(TraceEventType.Warning, 2,
                                    "No devices found");
                        }
                    }
                    else
                    {
                        Status = DeviceStatusType.Closed;
                        VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 3,
                                    "Driver instance is null");

                    }
                    result = true;
                    break;
                
                 // Polls the count each beat: 0 closes the device and goes to Closed, more than 1
                 // goes to InvalidHardware, and 1 leaves Status unchanged.
                 case DeviceStatusType.Opened: // Check number of devices
                    if (Driver == null)
                    {
                        Status = DeviceStatusType.Closed;
                    }
                    else
                    {
                        DeviceInfo.Numdevices = Driver.SearchDevices();
                        DeviceID = Driver.GetDeviceID();
                        if (DeviceInfo.Numdevices == 0)
                        {
                            Driver.CloseDevice();
                            Status = DeviceStatusType.Closed;
                        }
                        if (DeviceInfo.Numdevices > 1)
                        {
                            Status = DeviceStatusType.InvalidHardware;
                        }
                        result = true;
                    }
                    break;
                // Retries the calibration load each beat, so calibration files placed in the
                // folder later open the device without replugging the sensor.
                case DeviceStatusType.MissingSensorCalFile:
                    DeviceInfo.Numdevices = Driver.SearchDevices();
                    DeviceID = Driver.GetDeviceID();
                    if (DeviceInfo.Numdevices == 0)
                    {
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    if (DeviceInfo.Numdevices > 1)
                    {
                        Status = DeviceStatusType.InvalidHardware;
                    }
                    if (LoadSensorCalFile())
                    {
                        Status = DeviceStatusType.Opened;
                    }
                    result = true;
                    break;

                // Stays here while more than one sensor is connected; with none it goes to Closed.
                case DeviceStatusType.InvalidHardware:
                    DeviceInfo.Numdevices = Driver.SearchDevices();
                    DeviceID = Driver.GetDeviceID();
                    if (DeviceInfo.Numdevices == 0)
                    {
                        Status = DeviceStatusType.Closed;
                    }
                    // The search opens the one sensor left afresh and loads its calibration.
                    if (DeviceInfo.Numdevices == 1)
                    {
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Searching;
                    }
                    result = true;
                    break;
                // Set by the capture thread once the sensor is armed. Each beat checks that the
                // sensor is still connected and moves to XRayDetected when the driver reports
                // exposure. Unplugging cancels the capture, closes the device and goes to Closed.
                case DeviceStatusType.XRayOn:
                    result = true;
                
                    if (!Driver.IsSensorConnected())
                    {
                        DeviceCaptureCancel();
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    else if (Driver.IsXrayDetected())
                    {
                        Status = DeviceStatusType.XRayDetected;
                    }
                    break;
                case DeviceStatusType.XRayDetected:
                    if (!Driver.IsSensorConnected())
                    {
                        DeviceCaptureCancel();
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    result = true;
                    break;
                // The STATUS message, built before the switch, reports ImageAvailable once, and
                // the state returns to Opened.
                case DeviceStatusType.ImageAvailable:
                    result = true;
                    if (!Driver.IsSensorConnected())
                    {
                        DeviceCaptureCancel();
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    else
                    {
                        Status = DeviceStatusType.Opened;
                    }
                    break;
                // Like ImageAvailable: reported once, then back to Opened unless the sensor was
                // unplugged.
                case DeviceStatusType.RecalibrationRequired:
                    result = true;
                    if (!Driver.IsSensorConnected())
                    {
                        DeviceCaptureCancel();
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    else
                    {
                        Status = DeviceStatusType.Opened;
                    }
                    break;
                // Sends no STATUS message. With FastTransfer on, the first beat sets up a one-off
                // capture that the capture thread saves as the dark file: DarkImage is cleared so
                // the frame is taken uncorrected, and ArmMode 2 and TriggerMode 1 are written for
                // it. CalibrationInProgress stops later beats from starting it again. With
                // FastTransfer off, the device goes back to Searching.
                case DeviceStatusType.Require630CalibrationForFastTransfer:
                    result = false;

                    if (!Driver.IsSensorConnected())
                    {
                        DeviceCaptureCancel();
                        Driver.CloseDevice();
                        Status = DeviceStatusType.Closed;
                    }
                    else if (FastTransfer)
                    {
                        if (!CalibrationInProgress)
                        {
                            DarkImage = null;
                            CalibrationInProgress = true;
                            Driver.ArmMode = 2;
                            Driver.TriggerMode = 1;

                            if (!Driver.SetParameters())
                            {
                                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 71,
                                    "Product630: Error saving parameters to the device");
                            }

                            // The capture runs on its own thread, so this beat returns at once and
                            // the thread moves Status on when it finishes.
                            DeviceCapture(ImageMode.Scan);
                        }
                    }
                    else
                    {
                        Status = DeviceStatusType.Searching;
                    }
                        
                    break;
            }

                // Handlers are called directly here, not through FireDeviceMessageArrivedEvent. A
                // throwing handler is traced, and the remaining handlers still run.
                if (m_deviceMessageHandler != null)
                {
                    // result is false for Uninitialized and Require630CalibrationForFastTransfer,
                    // so those beats send nothing.
                    if (result)
                    {
                        DeviceMessageHandler handler = null;
                        foreach (DeviceMessageHandler sink in m_deviceMessageHandler.GetInvocationList())
                        {
                            handler = (DeviceMessageHandler)sink;

                            if (handler != null)
                            {
                                try
                                {
                                    // Each handler gets its own DeviceMessageArgs wrapping the
                                    // same DeviceMessage.
                                    handler(this, new DeviceMessageArgs(dev_prod));
                                }
                                catch (System.Exception ex)
                                {
                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 14,
                                        "Product630: device message handler exception: {0}", ex.Message);
                                }
                            }
                        }
                        result = false;
                    }
                }

            return CommandResult.Success;
        }

        /// <summary>
        /// Only changes Status; the sensor is not closed here, and the next heartbeat moves from
        /// Closed to Searching and opens it again.
        /// </summary>
        public override CommandResult DeviceClose()
        {
            if (Status != DeviceStatusType.Uninitialized)
            {
                Status = DeviceStatusType.Closed;
            }
            return CommandResult.Success;
        }

        /// <summary>
        /// Opening is left to the heartbeat's search; this only reports Success.
        /// </summary>
        public override CommandResult DeviceOpen()
        {
            try
            {
                return CommandResult.Success;
            }
            catch (System.Exception e)
            {
                Status = DeviceStatusType.Closed;
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 15,
                    "VisionDX630.DeviceOpen exception: ", e);
                return CommandResult.Failure;
            }
        }

        /// <summary>
        /// Driver must not be null here.
        /// </summary>
        public override CommandResult DeviceCaptureClose()
        {
            // Cancelling first disarms the sensor and stops the capture thread before the driver
            // is closed. Afterwards the heartbeat finds Driver null and cycles between Closed and
            // Searching.
            DeviceCaptureCancel();
            Driver.Close();
            Driver = null;
            return CommandResult.Success;
        }

        /// <summary>
        /// Finds the gain calibration file by sensor serial, trying the decimal name before the
        /// hexadecimal one, and requires it to be at least as long as the pixel data. With
        /// FastTransfer it keeps the file in CalData and loads the matching dark file into
        /// DarkImage; otherwise it hands the file path to the driver. It returns false for a
        /// missing or short file; with FastTransfer and no dark file it also sets
        /// Require630CalibrationForFastTransfer.
        /// </summary>
        protected virtual bool LoadSensorCalFile()
        {
            bool result = false;

            byte[] tempPath;

            string Calpath;
            string altCalpath;
            
            string SnHex = DeviceInfo.SensorSerialNum;
            // The serial is parsed as hexadecimal, e.g. "1A2B" gives 6699, so the files tried are
            // 6699_CAL.raw and then 1A2B_CAL.raw in the calibration folder.
            string SnDec = Convert.ToInt32(SnHex, 16).ToString();

            // With the bypass set, no file is read and CalData keeps whatever it held before.
            if (DeviceInfo.CalBypass)
            {
                return true;
            }
            Calpath = Rules.MelraviaSensors630Directory +
                SnDec + "_CAL" + ".raw";

            altCalpath = Rules.MelraviaSensors630Directory +
                SnHex + "_CAL" + ".raw";

            string dkpath = "";
            // The dark file name depends on DeviceInfo.Resolution: .dk for Raw and .dk2 otherwise,
            // matching what the calibration capture writes.
            if (DeviceInfo.Resolution == Resolution.Raw)
            {
                dkpath = Rules.MelraviaSensors630Directory +
                    SnDec + "_CAL" + ".dk"; //dark field correction file  
            }
            else
            {
                dkpath = Rules.MelraviaSensors630Directory +
                    SnDec + "_CAL" + ".dk2"; //dark field correction file  
            }


            result = System.IO.File.Exists(Calpath);
            if (result)
            {
                int len = 0;
                System.IO.FileInfo CalFileInfo = new System.IO.FileInfo(Calpath);
                if (DeviceInfo.BinningMode == 1)
                {
                    // Binned mode needs a full-resolution file. For a 500×750 binned sensor the
                    // minimum is 500·750·4·2 = 3,000,000 bytes, four 2-byte pixels per binned
                    // pixel; unbinned it is 500·750·2 = 750,000. Longer files, such as one with
                    // the 512-byte header BinCorr skips, are accepted.
                    len = DeviceInfo.SensorHeight * DeviceInfo.SensorWidth * 4 * 2;
                }
                else
                {
                    len = DeviceInfo.SensorHeight * DeviceInfo.SensorWidth * 2;
                }

                if (CalFileInfo.Length < len)
                {
                    return false;
                }

                // Null-terminated ASCII bytes for the native LoadCorrectionImageFile call below,
                // which takes a C string.
                tempPath = Encoding.ASCII.GetBytes(Calpath + "\0");

                System.IO.Stream calStream = new System.IO.FileStream
                         (Calpath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                System.IO.BinaryReader totalBinaryReader = new System.IO.BinaryReader(calStream);
                // The whole file, header included, is kept in memory for the fast-transfer
                // correction.
                CalData = totalBinaryReader.ReadBytes((int)calStream.Length);
                totalBinaryReader.Close();
            }
            else if (result = System.IO.File.Exists(altCalpath))
            {
                int len = 0;
                System.IO.FileInfo CalFileInfo = new System.IO.FileInfo(altCalpath);
                if (DeviceInfo.BinningMode == 1)
                {
                    len = DeviceInfo.SensorHeight * DeviceInfo.SensorWidth * 4 * 2;
                }
                else
                {
                    len = DeviceInfo.SensorHeight * DeviceInfo.SensorWidth * 2;
                }

                if (CalFileInfo.Length < len)
                {
                    return false;
                }
               
                tempPath = Encoding.ASCII.GetBytes(altCalpath + "\0");

                System.IO.Stream calStream = new System.IO.FileStream
                         (altCalpath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                System.IO.BinaryReader totalBinaryReader = new System.IO.BinaryReader(calStream);
                CalData = totalBinaryReader.ReadBytes((int)calStream.Length);
                totalBinaryReader.Close();
            }
            else
            {
                return result;
            }

            if (CalData != null)
            {
                if (FastTransfer)
                {
                    if (System.IO.File.Exists(dkpath))
                    {
                        System.IO.Stream dkStream = new System.IO.FileStream
                             (dkpath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                        // The dark file is read as TIFF, the format the calibration capture writes
                        // it in.
                        DarkImage = new PFImage(dkStream, "TIFF");
                        result = true;
                    }
                    else
                    {
                        // The next heartbeat steps act on this state: they capture a dark frame
                        // and write this file.
                        Status = DeviceStatusType.Require630CalibrationForFastTransfer;
                        return false;
                    }
                } 
                else
                {
                    unsafe
                    {
                        // tempPath is pinned so the driver gets a stable pointer for the length of
                        // the call.
                        fixed (byte* calPtr = &tempPath[0])
                        {
                            sbyte* CalPath;
                            CalPath = (sbyte*)calPtr;
                            result = Driver.LoadCorrectionImageFile(CalPath);

                        }                       
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Starts a capture thread only when none is running and a driver exists, and returns
        /// Failure otherwise.
        /// </summary>
        public override CommandResult DeviceCapture(ImageMode picMode)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(armLock, ref lockTaken);

                if ((CaptureThread == null) && (Driver != null))
                {
                    CaptureThread = new System.Threading.Thread(this.DeviceCaptureThreadHandler);
                    CaptureThread.Name = "Product630 Capture";
                    CaptureThread.Priority = ThreadPriority.Normal;
                    // Returning inside the try still runs the finally, so armLock is released
                    // before the caller continues.
                    CaptureThread.Start();
                    return CommandResult.Success;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(armLock);
            }
            return CommandResult.Failure;
        }
        /// <summary>
        /// Builds the name VDX630_&lt;type&gt;_&lt;sensor type&gt;_&lt;serial&gt;_&lt;local time to
        /// the second&gt;.&lt;format&gt; in a fixed subfolder of the common application data
        /// folder. Two saves of the same type within one second overwrite each other, since
        /// File.Create replaces an existing file.
        /// </summary>
        public void SaveImg(PFImage pfimage, string type, string format)
        {
            DateTime now = DateTime.Now;
            string dateNow = now.ToString("yyyyMMddHHmmss");
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            path = path + "\\Melravia\\RawImageCash";
            string filename = "VDX630_" + type + "_";
            filename = filename + DeviceInfo.SensorType + "_";
            filename = filename + DeviceInfo.SensorSerialNum + "_";
            filename = filename + now.ToString("yyyyMMddHHmmss");
            filename = filename + "." + format;

            SaveImgFile(path, filename, pfimage, format);
        }
        /// <summary>
        /// An empty path saves nothing. format "tiff" writes TIFF and any other value writes JPEG,
        /// both with the DPI chosen from the resolution field. Errors, such as an unwritable
        /// folder, are traced and not rethrown.
        /// </summary>
        public void SaveImgFile(string path, string filename, PFImage pfimage, string format)
        {
            if (path == "")
            {
                return;
            }

            try
            {
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                uint dpix;
                using (System.IO.FileStream fs = System.IO.File.Create(path + "\\" + filename))
                {
                    if (resolution == Resolution.Raw)
                    {
                        dpix = (uint)(52631);
                    }
                    else
                    {
                        dpix = (uint)(26315);
                    }

                    if (format == "tiff")
                    {
                        pfimage.SaveToTiff(fs, dpix, dpix);
                    }
                    else
                    {
                        pfimage.SaveToJpg(fs, dpix, dpix);
                    }
                    fs.Close();
                }
            }
            catch (System.Exception error)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 16,
                    "Save raw image failed", error);
            }

        }

        /// <summary>
        /// Halves a 16-bit calibration image in each direction, starting after its 512-byte header.
        /// Each output value is the mean of a 2×2 block, or 0 if any of the four is 0. Example:
        /// 100, 104, 96 and 100 give 400/4 = 100, while 100, 0, 96 and 100 give 0. Output values
        /// are written in row order through k.
        /// </summary>
        private void BinCorr(ref byte[] bincal, byte[] caldata, int sensorheight, int sensorwidth)
        {
            unsafe
            {
                if (caldata != null)
                {
                    bincal = new byte[((((caldata.Length - 512) / 2) + 512))];

                    fixed (byte* caldataptr = &caldata[512])
                    fixed (byte* calbinptr = &bincal[512])
                    {

                        ushort* caldataptr2 = (ushort*)caldataptr;
                        ushort* calbinptr2 = (ushort*)calbinptr;

                        int i = 0;
                        int k = 0;
                        // Bounds of height − 1 and width − 1 with steps of 2 visit the top-left
                        // corner of each full block; with an odd width or height the last row or
                        // column is left out.
                        while (i < sensorheight - 1)
                        {
                            int j = 0;
                            while (j < sensorwidth - 1)
                            {
                                if (
                                (caldataptr2[i * sensorwidth + j] == 0) ||
                                (caldataptr2[i * sensorwidth + j + 1] == 0) ||
                                (caldataptr2[(i + 1) * sensorwidth + j] == 0) ||
                                (caldataptr2[(i + 1) * sensorwidth + j + 1] == 0))
                                {
                                    calbinptr2[k] = 0;
                                }
                                else
                                {
                                    calbinptr2[k] =
                                    (ushort)((caldataptr2[i * sensorwidth + j] + caldataptr2[i * sensorwidth + j + 1] + caldataptr2[(i + 1) * sensorwidth + j] + caldataptr2[(i + 1) * sensorwidth + j + 1]) / 4);
                                }
                                j = j + 2;
                                k++;
                            }
                            i = i + 2;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs one capture on its own thread. It arms the sensor, waits up to
        /// DeviceInfo.XRayTimeout ms for an image, reads it, corrects and filters it, and reports
        /// it in a CAPTURE message. In calibration mode the frame is saved as the dark file and no
        /// message is sent. Every outcome ends in the finally, which settles Status and clears
        /// CaptureThread so a new capture can start.
        /// </summary>
        public unsafe void DeviceCaptureThreadHandler()
        {
            // Edge margin removed from every image when calibration isn't bypassed; see the Trimm
            // call.
            ushort DarkMargin = (ushort)4;
            
            string strThreshold = "";

            PFImage pfimage=null;
            string SnHex = DeviceInfo.SensorSerialNum;
            // Same decimal serial naming as LoadSensorCalFile; used here for the dark file path.
            string SnDec = Convert.ToInt32(SnHex, 16).ToString();
            string Calpath = Rules.MelraviaSensors630Directory +
                    SnDec + "_CAL" + ".raw";

            string dkpath = "";

           
            // If arming fails, the thread exits before the try block, so no message is sent and
            // the status is unchanged; a dark-field calibration is armed again by the next heartbeat.
            bool result = Driver.ArmSensor();
            if (!result)
            {
                CalibrationInProgress = false;
                CaptureThread = null;
                return;
            }
            // From here the heartbeat's XRayOn step watches for exposure and unplugging while this
            // thread waits.
            Status = DeviceStatusType.XRayOn;

            DeviceMessage dev_img = new DeviceMessage();
            dev_img.Command = Product630Command.CAPTURE;
            dev_img.IsCorrect = true;
            dev_img.IsImage = true;
            dev_img.IsImageCompleted = true;

            dev_img.ParamName = "Type";
            // ParamName and ParamValue carry the sensor type and Text the serial number; on a
            // successful image Text is replaced by the threshold label.
            dev_img.ParamValue = DeviceInfo.SensorType;
            dev_img.Text = DeviceInfo.SensorSerialNum;
            dev_img.PdsImage = new PDSImage();
            // Casting through ushort keeps only the low 16 bits of the driver's size.
            dev_img.PdsImage.ImageHeight = (uint)(ushort)Driver.Height;
            dev_img.PdsImage.ImageWidth = (uint)(ushort)Driver.Width;
            dev_img.PdsImage.Chromaticity = ImageChromaticity.Gray;
            // This is the time the sensor was armed, not when the image arrived.
            dev_img.PdsImage.ImageDateTime = DateTime.Now;
            dev_img.PdsImage.SensorSerialNumber = DeviceInfo.SensorSerialNum;
            dev_img.PdsImage.ImgMode = ImageMode.Scan;

            try
            {
                int HasImage;

                // Blocks until an image arrives, the timeout passes, or DeviceCaptureCancel
                // disarms the sensor. A positive result means an image; 0 is reported as an error
                // and a negative value as a cancel.
                HasImage = Driver.WaitForImage(DeviceInfo.XRayTimeout);
                if (HasImage > 0)
                {
                    Int32 ImageFileSize;
                    Int32 ContextualDatasSize;

                    // Both sizes come from the driver and are passed back to GetImageFile below.
                    ImageFileSize = Driver.GetImageFileSize();
                    ContextualDatasSize = Driver.GetContextualDatasSize();

                    // Zero sizes count as a failed read: the user sees the driver's last error and
                    // the message carries no image. The check also keeps &tempImageData[0] below
                    // from indexing an empty array.
                    if ((ImageFileSize == 0) || (ContextualDatasSize == 0))
                    {
                        dev_img.IsCorrect = true;
                        dev_img.IsImage = false;
                        Status = DeviceStatusType.ImageCancelled;

                        string errmsg = Driver.GetLastError();
                        TopMostMessageBox.Show("Sensor acquisition error: " + errmsg, Rules.ApplicationTitle);
                    }
                    else
                    {
                        Status = DeviceStatusType.XRayDetected;

                        // Buffer of exactly the reported size, pinned while the driver writes into
                        // it.
                        byte[] tempImageData = new byte[ImageFileSize];
                        fixed (byte* tempImageDataPtr = &tempImageData[0])
                        {
                            sbyte* ImagePointer = (sbyte*)tempImageDataPtr;
                            result = Driver.GetImageFile(ImageFileSize, ContextualDatasSize, ImagePointer);
                            if (result)
                            {
                                int width = Driver.Width;
                                int height = Driver.Height;
                                // The row-length argument is the byte width in 4-byte units,
                                // rounded up: width 1001 gives (2002 + 3) >> 2 = 501.
                                pfimage = new PFImage(tempImageData, 16, 0,
                                    (ushort)height, (ushort)width, (ushort)((((width * 16) / 8) + 3) >> 2),
                                    ImageChromaticity.Gray, true);
                                pfimage.Mode = ImageMode.Scan;


                                // Fast-transfer frames are corrected here: the dark frame is
                                // added, the gain data applied (reduced by BinCorr when binned),
                                // then a median filter runs. During calibration DarkImage is null,
                                // so the frame stays uncorrected.
                                if (FastTransfer && DarkImage != null)
                                {
                                    PFImage temp = new PFImage(pfimage);
                                    pfimage = null;
                                    pfimage = temp.Add(ref DarkImage);

                                    if (DeviceInfo.BinningMode == 0)
                                    {
                                        if (CalData != null)
                                        {
                                            pfimage.ApplyCorrection(CalData, 0);
                                        }
                                    }
                                    else
                                    {
                                        // IO_600 uses full-resolution rows two pixels wider and
                                        // passes 1 as ApplyCorrection's second argument; other
                                        // sensor types use the plain doubled width and 0.
                                        if (DeviceInfo.SensorType == "IO_600")
                                        {
                                            BinCorr(ref CalData2, CalData, DeviceInfo.SensorHeight * 2, DeviceInfo.SensorWidth * 2 + 2);
                                        }
                                        else
                                        {
                                            BinCorr(ref CalData2, CalData, DeviceInfo.SensorHeight * 2, DeviceInfo.SensorWidth * 2);
                                        }
                                        if (CalData2 != null)
                                        {
                                            if (DeviceInfo.SensorType == "IO_600")
                                            {
                                                pfimage.ApplyCorrection(CalData2, 1);
                                            }
                                            else
                                            {
                                                pfimage.ApplyCorrection(CalData2, 0);
                                            }
                                        }
                                    }
                                    MedianFilter MFr = new MedianFilter(1);
                                    MFr.ApplyFilter(pfimage);
                                }

                                try
                                {
                                    
                                    // Raw caching happens after the fast-transfer correction but
                                    // before flips, filters and trim. A failed save is traced and
                                    // the capture continues.
                                    if ((ImageCash == ImageCashType.RAWTIFF) || (ImageCash == ImageCashType.RAWPROCESSEDTIFF))
                                    {
                                        SaveImg(pfimage, "RAW", "tiff");
                                    }
                                    if ((ImageCash == ImageCashType.RAWJPG) || (ImageCash == ImageCashType.RAWPROCESSEDJPG))
                                    {
                                        SaveImg(pfimage, "RAW", "jpg");
                                    }
                                }
                                catch (System.Exception e2)
                                {
                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 17,
                                        "raw image cash failure:" + e2.Message.ToString());
                                }

                                // The calibration frame is not flipped or filtered. It is
                                // inverted, its 65535 values are set to 0, and it is saved as TIFF
                                // to the dark file LoadSensorCalFile reads; subscribers get no
                                // image.
                                if (CalibrationInProgress)
                                {
                                    uint dpix = 0;

                                    if (DeviceInfo.Resolution == Resolution.Raw)
                                    {
                                        dkpath = Rules.MelraviaSensors630Directory +
                                            SnDec + "_CAL" + ".dk"; //dark field correction file         
                                    }
                                    else
                                    {
                                        dkpath = Rules.MelraviaSensors630Directory +
                                            SnDec + "_CAL" + ".dk2"; //dark field correction file         
                                    }
                                    // File.Create overwrites any earlier dark file for this serial
                                    // and resolution.
                                    using (System.IO.FileStream fs = System.IO.File.Create(dkpath))
                                    {
                                        if (DeviceInfo.Resolution == Resolution.Raw)
                                        {
                                            dpix = (uint)(52631);
                                        }
                                        else
                                        {
                                            dpix = (uint)(26315);
                                        }

                                        pfimage.Invert();
                                        pfimage.Replace(65535, 0);
                                        pfimage.SaveToTiff(fs, dpix, dpix);

                                        fs.Close();
                                    }
                                }
                                else
                                {
                                    // Text gets the median ROI value with a prefix: ">" when
                                    // XRayHighThreshold is above it, "<" when XRayLowThreshold is
                                    // below it, and "=" otherwise. The high test runs first.
                                    ushort MedianROIval = pfimage.MedianROI();
                                    if (XRayHighThreshold > MedianROIval)
                                    {
                                        strThreshold = ">" + MedianROIval.ToString();
                                    }
                                    else if (XRayLowThreshold < MedianROIval)
                                    {
                                        strThreshold = "<" + MedianROIval.ToString();
                                    }
                                    else
                                    {
                                        strThreshold = "=" + MedianROIval.ToString();
                                    }

                                    try
                                    {
                                        // Flipping comes before the prefilters, so every filter
                                        // sees the flipped image.
                                        FlipImageFilter FIL = new FlipImageFilter(HorizontalFlip, VerticalFlip);
                                        FIL.ApplyFilter(pfimage);

                                        // The prefilters, the trim and the processed caching all
                                        // run only when PreFilters is non-null.
                                        if (PreFilters != null)
                                        {
                                            foreach (BaseFilter f in PreFilters)
                                            {
                                                try
                                                {
                                                    // A failing filter is traced and skipped; later
                                                    // filters still run on the image as it was left.
                                                    if (f != null)
                                                    {
                                                        f.ApplyFilter(pfimage);
                                                    }
                                                }
                                                catch (System.Exception e)
                                                {
                                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 18,
                                                        "prefilter - failure:" + e.Message.ToString());
                                                }
                                            }

                                            if (!DeviceInfo.CalBypass)
                                            {
                                                // Trimm gets DarkMargin and width minus DarkMargin,
                                                // e.g. 4 and 996 for an image 1000 pixels wide.
                                                pfimage.Trimm(0, DarkMargin, pfimage.Size.H, (ushort)(pfimage.Size.W-DarkMargin));
                                            }
                                            
                                            try
                                            {
                                                if ((ImageCash == ImageCashType.PROCESSEDTIFF) || (ImageCash == ImageCashType.RAWPROCESSEDTIFF))
                                                {
                                                    SaveImg(pfimage, "PROCESSED", "tiff");
                                                }
                                                if ((ImageCash == ImageCashType.PROCESSEDJPG) || (ImageCash == ImageCashType.RAWPROCESSEDJPG))
                                                {
                                                    SaveImg(pfimage, "PROCESSED", "jpg");
                                                }
                                            }
                                            catch (System.Exception e2)
                                            {
                                                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 19,
                                                    "raw image cash failure:" + e2.Message.ToString());
                                            }
                                        }

                                    }
                                    catch (System.Exception ex)
                                    {
                                        VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 20,
                                            "Product630.DeviceCapture.ApplyDefaultFilter Exception: {0}",
                                            ex.Message.ToString());
                                    }

                                    MelraviaStopWatch.Report("Default Filters Finished");
                                    // Sets both the message status and Status; the finally resets
                                    // Status to Opened after the message has been sent.
                                    dev_img.Status= Status = DeviceStatusType.ImageAvailable;
                                    dev_img.PdsImage.FilterImage = pfimage;
                                    dev_img.IsImageCompleted = true;
                                    dev_img.Text = strThreshold;

                                    // Only TargetResolution values 0 and 12 set a DPI, the second
                                    // being half the first; any other value leaves the PDSImage
                                    // default.
                                    if (TargetResolution == 0)
                                    {
                                        dev_img.PdsImage.DpiX = 1336.8422f;
                                        dev_img.PdsImage.DpiY = 1336.8422f;
                                    }
                                    else if (TargetResolution == 12)
                                    {
                                        dev_img.PdsImage.DpiX = 668.4211f;
                                        dev_img.PdsImage.DpiY = 668.4211f;
                                    }
                                }
                            }
                            else
                            {
                                // Failed read: the device returns to Opened and the message
                                // carries no image.
                                dev_img.IsCorrect = true;
                                dev_img.IsImage = false;
                                Status = DeviceStatusType.Opened;

                                string errmsg = Driver.GetLastError();
                                TopMostMessageBox.Show("Sensor acquisition error: " + errmsg, Rules.ApplicationTitle);
                            }
                        }
                    }
                    // Disarms after every image attempt, whether the read succeeded or not.
                    Driver.DisarmSensor();                 
                    
                }
                else
                {
                    string errmsg = Driver.GetLastError();
                    // A result of 0 shows the driver error and reports CustomMessage; a negative
                    // result, as after a cancel, reports ImageCancelled without a dialog. Both are
                    // sent as CLOSE messages.
                    if (HasImage == 0)
                    {
                        TopMostMessageBox.Show("Sensor acquisition error: " + errmsg, Rules.ApplicationTitle);
                        dev_img.Status = DeviceStatusType.CustomMessage;

                    }
                    else
                    {
                        dev_img.Status = DeviceStatusType.ImageCancelled;
                    }
                    Driver.DisarmSensor();
                    dev_img.Command = Product630Command.CLOSE;
                    dev_img.IsCorrect = true;
                    dev_img.IsImage = false;
                }
                

               

            }
            catch (System.Exception essop)
            {
                // Any exception while reading or processing is shown to the user, the sensor is
                // disarmed, and a cancelled CLOSE message is reported.
                Status = DeviceStatusType.Opened;

                TopMostMessageBox.Show("Sensor acquisition error: " + essop.Message, Rules.ApplicationTitle);

                if (Driver != null)
                {
                    Driver.DisarmSensor();
                }

                dev_img.Command = Product630Command.CLOSE;
                dev_img.Status = DeviceStatusType.ImageCancelled;
                dev_img.IsCorrect = true;
                dev_img.IsImage = false;
               
            }
            finally
            {
                DeviceMessageHandler handler = null;

                // After a calibration capture, ArmMode and TriggerMode are written again, the
                // device is closed, and Status goes to Searching, so the next beats reopen it and
                // LoadSensorCalFile finds the new dark file. Subscribers are not told.
                if (CalibrationInProgress)
                {
                    Driver.ArmMode = DeviceInfo.TriggerMode;
                    Driver.TriggerMode = DeviceInfo.ArmMode;

                    if (!Driver.SetParameters())
                    {
                        VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 71,
                            "Product630: Error saving parameters to the device");
                    }
                    Driver.CloseDevice();
                    CalibrationInProgress = false;
                    Status = DeviceStatusType.Searching;
                }
                else
                {
                    // Handlers run on this capture thread; one that throws is traced and the rest
                    // still get the message.
                    if (m_deviceMessageHandler != null)
                    {
                        foreach (DeviceMessageHandler sink in m_deviceMessageHandler.GetInvocationList())
                        {
                            handler = (DeviceMessageHandler)sink;

                            if (handler != null)
                            {
                                try
                                {
                                    handler(this, new DeviceMessageArgs(dev_img));
                                }
                                catch (System.Exception ex)
                                {
                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 14,
                                        "Product630: device message handler exception: {0}", ex.Message);
                                }
                            }
                        }

                    }
                    // Set only after the handlers return, so the message they received still says
                    // ImageAvailable.
                    Status = DeviceStatusType.Opened;
                }

                // Cleared last, so DeviceCapture refuses a new capture until this thread has
                // finished everything else.
                CaptureThread = null;
            }
            
        }

        /// <summary>
        /// Disarms the sensor first, so that a blocked WaitForImage returns. It then waits up to
        /// 1.1 s for the capture thread, and always sends an ImageCancelled CLOSE message, even
        /// when no capture was running or there is no driver.
        /// </summary>
        public override CommandResult DeviceCaptureCancel()
        {
            bool lockTaken = false;
            try
            {
                // Holding armLock stops DeviceCapture from starting a thread between the disarm
                // and the clearing of CaptureThread.
                Monitor.Enter(armLock, ref lockTaken);
                if (Driver != null)
                    Driver.DisarmSensor();
                if (CaptureThread != null)
                {
                    CaptureThread.Join(1100);
                }
                CaptureThread = null;

                DeviceMessage dev_img = new DeviceMessage();
                dev_img.Command = Product630Command.CLOSE;
                dev_img.IsCorrect = true;
                dev_img.IsImage = false;
                dev_img.IsImageCompleted = true;
                dev_img.ParamName = "";
                dev_img.ParamValue = "";
                dev_img.Status = DeviceStatusType.ImageCancelled;

                DeviceMessageHandler handler = null;

                if (m_deviceMessageHandler != null)
                {
                    bool lockTaken2 = false;
                    try
                    {
                        // deviceLock keeps the CLOSE message apart from heartbeat passes. Monitor
                        // is reentrant, so calls from DeviceStatus, which already holds it, go
                        // straight through.
                        Monitor.Enter(deviceLock, ref lockTaken2);
                        foreach (DeviceMessageHandler sink in m_deviceMessageHandler.GetInvocationList())
                        {
                            handler = (DeviceMessageHandler)sink;

                            if (handler != null)
                            {
                                try
                                {
                                    handler(this, new DeviceMessageArgs(dev_img));
                                }
                                catch (System.Exception ex)
                                {
                                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 14,
                                        "Product630: device message handler exception: {0}", ex.Message);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (lockTaken2)
                            Monitor.Exit(deviceLock);
                    }
                }
                return CommandResult.Success;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(armLock);
            } 
        }

        /// <summary>
        /// Each recognised name is tested in turn; an unknown name does nothing and still returns
        /// Success. Custom fields and gain are stored in DeviceInfo and written to the sensor with
        /// SetSensoInfo. LOADCALFILE and UNLOADCALFILE act only while Opened: they recreate the
        /// driver and set WaitForPlugin, so the heartbeat searches, opens and loads calibration
        /// again with CalBypass off or on.
        /// </summary>
        public override CommandResult DeviceParameterSet(string param, string value)
        {
            if (param == "CUSTFIELD1")
            {
                DeviceInfo.CustField1 = value;
                if (Driver != null)
                {
                    Driver.CustomField1 = value;
                    Driver.SetSensoInfo();
                }
            }
            if (param == "CUSTFIELD2")
            {
                DeviceInfo.CustField2 = value;
                if (Driver != null)
                {
                    Driver.CustomField2 = value;
                    Driver.SetSensoInfo();
                }
            }
            if (param == "SENSORGAIN")
            {
                // Convert.ToInt32 throws on non-numeric text, and nothing in this method catches
                // it.
                DeviceInfo.Gain = Convert.ToInt32(value);
                if (Driver != null)
                {
                    Driver.Gain = Convert.ToInt32(value);
                    Driver.SetSensoInfo();
                }
            }
            if (param == "LOADCALFILE")
            {
                // The lock covers the whole if statement that follows, so the Status check and the
                // driver swap happen with no heartbeat pass in between.
                lock (deviceLock)
                if (Status == DeviceStatusType.Opened)
                {
                    if (Driver != null)
                    {
                        // Pauses polling while Driver is briefly null. deviceLock is held, so a
                        // poll under way has ended first.
                        StopHeartbeat = true;
                        Driver.Close();
                        Driver = null;
                        Driver = new RalteRel.Device630();
                        // If the new driver can't be created, Driver stays null and Failure is
                        // returned; the heartbeat resumes, and its Opened step then moves to
                        // Closed.
                        if (!Driver.Create(""))
                        {
                            Driver = null;
                            StopHeartbeat = false;
                            return CommandResult.Failure;
                        }
                        // WaitForPlugin is handled like Searching: the next beat searches, opens
                        // and loads calibration, reading the files because CalBypass is false.
                        Status = DeviceStatusType.WaitForPlugin;
                        DeviceInfo.CalBypass = false;
                        StopHeartbeat = false;
                    }
                }
            }
            if (param == "UNLOADCALFILE")
            {
                lock (deviceLock)
                if (Status == DeviceStatusType.Opened)
                {
                    if (Driver != null)
                    {
                        StopHeartbeat = true;
                        Driver.Close();
                        Driver = null;
                        Driver = new RalteRel.Device630();
                        if (!Driver.Create(""))
                        {
                            Driver = null;
                            StopHeartbeat = false;
                            return CommandResult.Failure;
                        }
                        Status = DeviceStatusType.WaitForPlugin;
                        // With CalBypass true, the coming search opens the sensor without reading
                        // calibration files.
                        DeviceInfo.CalBypass = true;
                        StopHeartbeat = false;
                    }
                }
            }

            return CommandResult.Success;
        }

        /// <summary>
        /// Answers by sending a GETPARAM message to subscribers rather than through the return
        /// value; the value comes from DeviceInfo or the threshold properties. An unknown name
        /// sends nothing and returns Success. Any exception, including one from a handler, stops
        /// the sending, is traced, and is reported with an INTERNAL message and Failure.
        /// </summary>
        public override CommandResult DeviceParameterGet(string param)
        {
            bool result = false;
            CommandResult r = CommandResult.Success;
            DeviceMessage DevMsg = new DeviceMessage();
            try
            {
                switch (param)
                {
                    case "CUSTFIELD1":
                        if (Driver != null)
                        {
                            Driver.GetSensorInfo();
                        }
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "CUSTFIELD1";
                        DevMsg.ParamValue = DeviceInfo.CustField1;
                        result = true;
                        break;
                    case "CUSTFIELD2":
                        if (Driver != null)
                        {
                            Driver.GetSensorInfo();
                        }
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "CUSTFIELD2";
                        DevMsg.ParamValue = DeviceInfo.CustField2;
                        result = true;
                        break;
                    case "SENSORGAIN":
                        if (Driver != null)
                        {
                            Driver.GetSensorInfo();
                        }
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "SENSORGAIN";
                        DevMsg.ParamValue = DeviceInfo.Gain.ToString();
                        result = true;
                        break;
                    case "SERIALNUM":
                        if (Driver != null)
                        {
                            Driver.GetSensorInfo();
                        }
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "SERIALNUM";
                        DevMsg.ParamValue = DeviceInfo.SensorSerialNum;
                        result = true;
                        break;
                    case "SENSORTYPE":
                        if (Driver != null)
                        {
                            Driver.GetSensorInfo();
                        }
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "SENSORTYPE";
                        DevMsg.ParamValue = DeviceInfo.SensorType;
                        result = true;
                        break;
                    case "XRAYLOWTHRESHOLD":
                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "XRAYLOWTHRESHOLD";
                        DevMsg.ParamValue = XRayLowThreshold.ToString();
                        result = true;
                        break;
                    case "XRAYHIGHTHRESHOLD":

                        DevMsg.IsImage = false;
                        DevMsg.Command = "GETPARAM";
                        DevMsg.ParamName = "XRAYHIGHTHRESHOLD";
                        DevMsg.ParamValue = XRayHighThreshold.ToString();
                        result = true;
                        break;
                }

                if (result)
                {
                    DevMsg.Status = Status;
                    foreach (DeviceMessageHandler h in m_deviceMessageHandler.GetInvocationList())
                    {
                        DeviceMessageHandler handler = (DeviceMessageHandler)h;
                        DeviceMessageArgs arg = new DeviceMessageArgs();
                        arg.SrvMessage = DevMsg;
                        handler(this, arg);

                    }
                }
            }
            catch (System.Exception e)
            {
                VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 21,
                    "PAN.GetParameter: exception: ", e);
                SendMessage(Product630Command.INTERNAL, "", "Get parameter " + param + " FAILED. Please check the device and restart melravia imaging.");
                r = CommandResult.Failure;
            }
            return r;
        }

        /// <summary>
        /// Only sets the field that picks the DPI of cached files; DeviceInfo.Resolution and the
        /// sensor binning are unchanged.
        /// </summary>
        public override CommandResult DeviceSetResolution(Resolution res)
        {
            this.resolution = res;
            return CommandResult.Success;
        }

        public override CommandResult DeviceSetSaturatedPixelValue(float spv)
        {
            return CommandResult.Success;
        }

        /// <summary>
        /// Holds deviceLock for the whole modal dialog, so the heartbeat pauses until it closes.
        /// The dialog edits DeviceInfo. On ApplyChanges the settings are pushed to the sensor, read
        /// back, saved to the configuration file, and the calibration reloaded. Abort marks the
        /// device removed and sends a FATAL message.
        /// </summary>
        public override CommandResult DeviceConfigure(object owner)
        {

            bool lockTaken = false;

            try
            {
                Monitor.Enter(deviceLock, ref lockTaken);
                try
                {
                    if (Driver != null)
                    {
                        Driver.GetParameters();
                        Driver.GetSensorInfo();
                        // A device file without XRayTimeout leaves the sensor's own timeout.
                        if (DeviceInfo.XRayTimeout == 0)
                            DeviceInfo.XRayTimeout = Driver.XRayTimeout;
                    }
                    // show device config form
                    ConfigureDeviceDialog cdf = new ConfigureDeviceDialog(this);
                    System.Windows.Forms.DialogResult r;
                    if (owner is System.Windows.Forms.Form)
                    {
                        r = cdf.ShowDialog(owner as System.Windows.Forms.IWin32Window);
                    }
                    else
                    {
                        r = cdf.ShowDialog();
                    }


                    if (r == System.Windows.Forms.DialogResult.Abort)
                    {
                        DeviceStateMachine = DeviceState.DeviceRemoved;
                        Status = DeviceStatusType.DeviceRemoved;
                        SendMessage(Product630Command.FATAL, "", "Device Removed");
                        return CommandResult.ConfigureAbort;

                    }
                    if (cdf.ApplyChanges && Driver != null)
                    {
                        // Binning follows the resolution chosen in the dialog: Raw → 0, anything
                        // else → 1.
                        if (DeviceInfo.Resolution == Resolution.Raw)
                        {
                            DeviceInfo.BinningMode = 0;
                        }
                        else
                        {
                            DeviceInfo.BinningMode = 1;
                        }
                        // ArmMode is saved here and restored after the read-back below, so
                        // DeviceInfo and the saved file keep the dialog's value whatever the
                        // driver reports.
                        int ArmMode = DeviceInfo.ArmMode;
                        Driver.IntegerMode = DeviceInfo.IntegrationMode;
                        Driver.IntegrationTime = DeviceInfo.IntegrationTime;
                        Driver.TriggeringLevel = DeviceInfo.TriggerLevel;
                        Driver.TriggerMode = DeviceInfo.TriggerMode;
                        Driver.Gain = DeviceInfo.Gain;
                        Driver.AutoRearm = DeviceInfo.AutoRearm;
                        Driver.BiningMode = DeviceInfo.BinningMode;
                        Driver.XRayTimeout = DeviceInfo.XRayTimeout;
                        Driver.ArmMode = DeviceInfo.ArmMode;

                        if (!Driver.SetParameters())
                        {
                            VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 21,
                                "Product630: Error saving parameters to the device");
                        }

                        Driver.GetParameters();
                        Driver.GetSensorInfo();

                        DeviceInfo.IntegrationMode = Driver.IntegerMode;
                        DeviceInfo.IntegrationTime = Driver.IntegrationTime;
                        DeviceInfo.TriggerLevel = Driver.TriggeringLevel;
                        DeviceInfo.TriggerMode = Driver.TriggerMode;
                        DeviceInfo.Gain = Driver.Gain;
                        DeviceInfo.AutoRearm = Driver.AutoRearm;
                        DeviceInfo.XRayTimeout = Driver.XRayTimeout;
                        // Base XRayTimeout in seconds, e.g. 17000 ms → 17.
                        this.XRayTimeout = DeviceInfo.XRayTimeout / 1000;
                        DeviceInfo.ArmMode = Driver.ArmMode;
                        DeviceInfo.SensorWidth = Driver.Width;
                        DeviceInfo.SensorHeight = Driver.Height;
                        DeviceInfo.BinningMode = Driver.BiningMode;
                        if (Driver.BiningMode == 0)
                        {
                            DeviceInfo.Resolution = Resolution.Raw;
                        }
                        else
                        {
                            DeviceInfo.Resolution = Resolution.Default;
                        }
                        DeviceInfo.CustField1 = Driver.CustomField1;
                        DeviceInfo.CustField2 = Driver.CustomField2;

                        DeviceInfo.ArmMode = ArmMode;

                        // Saves under Name, the same name the constructor read the configuration
                        // with.
                        ConfigurationSave(Name);

                        // Reloads calibration for a possibly changed binning. Status is left as it
                        // was, except that a missing fast-transfer dark file sets
                        // Require630CalibrationForFastTransfer.
                        LoadSensorCalFile();
                    }
                    return CommandResult.Success;
                }
                catch (System.Exception ex)
                {
                    VDX630DeviceTraceSource.TraceEvent(TraceEventType.Error, 22, ex.Message);
                    return CommandResult.Failure;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(deviceLock);
            }



        }

        /// <summary>
        /// The sensor keeps no image after sending it, so there is nothing to get again.
        /// </summary>
        public override CommandResult DeviceGet(ImageMode picMode)
        {
            return CommandResult.Failure;
        }

        /// <summary>
        /// Cancels any capture and closes the sensor; the heartbeat searches and opens it again.
        /// </summary>
        public override CommandResult DeviceReset()
        {
            // With no driver, returns Failure without cancelling anything.
            if (Driver == null)
                return CommandResult.Failure;
            DeviceCaptureCancel();
            // The lock keeps the close from landing in the middle of a heartbeat pass; the next
            // beat moves from Closed to Searching.
            lock (deviceLock)
            {
                Driver.CloseDevice();
                Status = DeviceStatusType.Closed;
            }
            return CommandResult.Success;
        }

        /// <summary>
        /// There is nothing to configure per sensor here; the call just reports Success.
        /// </summary>
        public override CommandResult DeviceConfigureSensors(object owner)
        {
            return CommandResult.Success;
        }
    }
}
