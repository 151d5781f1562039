/*
 * Defines the abstract base for capture devices. It holds per-device settings with their default
 * values, tracks a flag-style device state under a lock, and builds the filter preset buttons and
 * filter engines from a device's configuration file. Static factories read a device family from an
 * XML descriptor and resolve a class name through a lookup the caller supplies. They then
 * construct the device through its one-string constructor, which reads the configuration through
 * the abstract ConfigurationRead before it creates the presets. Derived classes supply capture,
 * configuration and heartbeat behaviour through the abstract members, and Dispose stops the
 * heartbeat thread and releases the sensor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using SolriDor.Common;
using SolriDor.Filters;


namespace SolriDor
{
    /// <summary>
    /// Declares IDeviceEvent as the COM source interface, so COM clients receive this class's
    /// events through it. Deriving from MarshalByRefObject lets instances be used across
    /// application domain boundaries through a proxy.
    /// </summary>
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDeviceEvent))]
    public abstract class DeviceBase : MarshalByRefObject, IDevice, IDisposable
    {
        /// <summary>
        /// Set to true by Dispose(bool) once it has run, even if its cleanup raised; later calls
        /// then skip the cleanup.
        /// </summary>
        public bool disposed = false;

        /// <summary>
        /// CreateInstanceByFamily calls this lookup with each candidate class name. A null result
        /// means the name did not resolve, and the next candidate is tried.
        /// </summary>
        public delegate Type GetQualifiedType(System.String className);
        protected Thread HeartbeatThread = null;
        /// <summary>
        /// Static, so a single event is shared by every device instance in the process.
        /// </summary>
        protected static AutoResetEvent HeartbeatAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// The one-argument constructor leaves both Ceph members (the C suffix) null. The
        /// two-argument constructor fills both from the file, or only the Ceph buttons when no file
        /// is given.
        /// </summary>
        protected FilterEngine preFilters = null;
        protected FilterEngine preFiltersC = null;
        protected ActionButtons preFilterButtons = null;
        protected ActionButtons preFilterButtonsC = null;
        protected Boolean cephSupported;
        protected Int16 flipFilterPosition = -1; //Not valid until proven otherwise
        protected Int16 calibrationFilterPosition = -1; //Not valid until proven otherwise
        /// <summary>
        /// Guards the read-modify-write updates of deviceStateMachine in DeviceStateTurnOn and
        /// DeviceStateTurnOff.
        /// </summary>
        private object stateMachineLock = new object();
        private DeviceState deviceStateMachine;
        private int deviceSessionID = -1; // -1 is invalid

        /// <summary>
        /// Maximum and Target resolution of device captured image
        /// </summary>
        protected UInt32 targetResolution = 0;
        protected UInt32 maxResolution = 0;
        /// <summary>
        /// Initial contents of displayresolution, so GetDisplayResolution returns "000" until it is
        /// called with a recognised value.
        /// </summary>
        private static char[] resholder = new char[3] { '0', '0', '0' };
        private string displayresolution = new string(resholder);
        private DeviceStatusType status;
        private DeviceServiceLevel deviceServiceLevel;



        /// <summary>
        /// The file constructors clear these three messages to null at construction.
        /// </summary>
        public object LastDeviceMessage { get; set; }
        public object LastDeviceMessage1 { get; set; }
        public object LastDeviceMessageCeph { get; set; }

        public string ConfigFileName { get; set; }
        public string CurrentSensorID { get; set; }

        /// <summary>
        /// Prefilter Engine
        /// </summary>
        public FilterEngine PreFilters { get { return preFilters; } }
        /// <summary>
        /// Ceph Prefilter Engine
        /// </summary>
        public FilterEngine PreFiltersC { get { return preFiltersC; } }

        /// <summary>
        /// Prefilter Named Buttons
        /// </summary>
        public ActionButtons PreFilterButtons { get { return preFilterButtons; } }
        /// <summary>
        /// Ceph Prefilter Named Buttons
        /// </summary>
        public ActionButtons PreFilterButtonsC { get { return preFilterButtonsC; } }


        public bool CephSupported
        {
            get { return cephSupported; }
            set { cephSupported = value; }
        }

        public DeviceState DeviceStateMachine
        {
            get { return deviceStateMachine; }
            set { deviceStateMachine = value; }
        }

        /// <summary>
        /// Sets every bit of flg in the state without clearing other bits, under stateMachineLock.
        /// Monitor.Enter with the ref flag makes the finally block exit only a lock that was
        /// actually taken, and objFoo keeps the same object for the exit.
        /// </summary>
        public void DeviceStateTurnOn(DeviceState flg)
        {
            bool lockAcquired = false;
            object objFoo = null;
            try
            {
                Monitor.Enter(objFoo = stateMachineLock, ref lockAcquired);
                DeviceStateMachine |= flg;
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(objFoo);
                }
            }
        }

        /// <summary>
        /// Clears the bits of flg only when all of them are set, using the test in DeviceStateIsOn.
        /// Example: with state A|B, turning off B clears B and leaves A; turning off B|C changes
        /// nothing, because C is not on.
        /// </summary>
        public void DeviceStateTurnOff(DeviceState flg)
        {
            bool lockAcquired = false;
            object objFoo = null;
            try
            {
                Monitor.Enter(objFoo = stateMachineLock, ref lockAcquired);
                if (DeviceStateIsOn(flg))
                {
                    DeviceStateMachine &= ~flg;
                }
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(objFoo);
                }
            }
        }

        /// <summary>
        /// True when every bit of flg is set in the state. A flg with no bits always gives true.
        /// </summary>
        public bool DeviceStateIsOn(DeviceState flg)
        {
            return ((DeviceStateMachine & flg) == flg);
        }

        /// <summary>
        /// UID returned from USBAccessServices
        /// </summary>
        public int DeviceSessionID
        {
            get { return deviceSessionID; }
            set { deviceSessionID = value; }

        }

        /// <summary>
        /// Targeted Capture Resolution
        /// </summary>
        public UInt32 TargetResolution
        {
            get
            {
                return targetResolution;
            }
            // A value of 255 is ignored. With MaxResolution 6 a value of 0 or 12 is stored as 6;
            // any other value is stored as given. Example: MaxResolution 6, value 12 gives 6.
            set
            {
                if (value == 255)
                {
                    return;
                }
                if (this.MaxResolution == 6 && (value == 0 || value == 12))
                {
                    targetResolution = 6;
                }
                else
                {
                    this.targetResolution = value;
                }
            }
        }

        public UInt32 MaxResolution
        {
            get
            {
                return maxResolution;
            }
            set
            {
                maxResolution = value;
            }
        }

        /// <summary>
        /// Name for device instance
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Configuration file name
        /// </summary>
        public string ConfigurationFilePath
        {
            get
            {
                return configurationFilePath;
            }
            set
            {
                configurationFilePath = value;
            }
        }

        /// <summary>
        /// Product Name
        /// </summary>
        public string Product
        {
            get
            {
                return product;
            }
            set
            {
                product = value;
            }
        }

        /// <summary>
        /// Product System
        /// </summary>
        public string ProductSystem
        {
            get
            {
                return productsystem;
            }
            set
            {
                productsystem = value;
            }
        }

        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Manufacture
        /// </summary>
        public string Manufacture
        {
            get
            {
                return manufacture;
            }
            set
            {
                manufacture = value;
            }
        }

        /// <summary>
        /// Device Status
        /// </summary>
        public DeviceStatusType Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }


        /// <summary>
        /// Device Service Level
        /// </summary>
        public DeviceServiceLevel DeviceServiceLevel
        {
            get { return deviceServiceLevel; }
            set { deviceServiceLevel = value; }
        }


        private bool useresolutionselection = false;
        public bool UseResolutionSelection
        {
            get
            {
                return useresolutionselection;
            }
            set
            {
                useresolutionselection = value;
            }
        }
        /// <summary>
        /// Use a black image if timeout
        /// </summary>        
        private bool generateTimeoutImage = true;
        public bool GenerateTimeoutImage
        {
            get
            {
                return generateTimeoutImage;
            }
            set
            {
                generateTimeoutImage = value;
            }
        }

        /// <summary>
        /// Defaults to 90. The setter stores any value without checking it against XRayTimeoutMin
        /// or XRayTimeoutMax.
        /// </summary>
        private int xRayTimeout = 90;
        public int XRayTimeout
        {
            get
            {
                return xRayTimeout;
            }
            set

            {
                xRayTimeout = value;
            }
        }

        /// <summary>
        /// Bounds for XRayTimeout that derived devices can override; this class does not apply
        /// them.
        /// </summary>
        public virtual int XRayTimeoutMax { get { return 300; } }
        public virtual int XRayTimeoutMin { get { return 17; } }

        /// <summary>
        /// Sensitivity calibration table
        /// </summary>
        private int sensitivity = 2;
        public int Sensitivity
        {
            get
            {
                return sensitivity;
            }
            set
            {
                sensitivity = value;
            }
        }
        /// <summary>
        /// Sensitivity range of 1 to 2 by default; the default Sensitivity of 2 is the upper bound.
        /// </summary>
        public virtual int SensitivityMax { get { return 2; } }
        public virtual int SensitivityMin { get { return 1; } }

        private int threshold = 850;
        public int Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
            }
        }
        /// <summary>
        /// Threshold range of 1 to 65535, the whole unsigned 16-bit range above zero; the default
        /// Threshold is 850.
        /// </summary>
        public virtual int ThresholdMax { get { return 65535; } }
        public virtual int ThresholdMin { get { return 1; } }

        private int refreshRate = 4;
        public int RefreshRate
        {
            get
            {
                return refreshRate;
            }
            set
            {
                refreshRate = value;
            }
        }
        /// <summary>
        /// RefreshRate range of 1 to 5; the default RefreshRate is 4.
        /// </summary>
        public virtual int RefreshRateMax { get { return 5; } }
        public virtual int RefreshRateMin { get { return 1; } }

        private bool autoFlush = true;
        public bool AutoFlush
        {
            get
            {
                return autoFlush;
            }
            set
            {
                autoFlush = value;
            }
        }

        private int gainCorrection = 1;

        public int GainCorrection
        {
            get
            {
                return gainCorrection;
            }
            set

            {
                gainCorrection = value;
            }
        }

        private int offsetCorrection = 1;

        public int OffsetCorrection
        {
            get
            {
                return offsetCorrection;
            }
            set

            {
                offsetCorrection = value;
            }

        }

        /// <summary>
        ///  Time in milliseconds to extend the TBL or Snaptronix high voltage pulse.
        /// </summary>
        private int integrationTime = 0;
        public int IntegrationTime
        {
            get
            {
                return integrationTime;
            }
            set
            {
                integrationTime = value;
            }

        }




        /// <summary>
        /// Configuration file name
        /// </summary>        
        private string configurationFilePath = Rules.MelraviaDevicesDirectory;

        private string _name = "";
        private string product = "";
        private string productsystem = "";
        private string serialNumber = "";
        private string description = "";
        private string manufacture = "";

        /// <summary>
        /// Describes the capabilities of the device implemenations and their sensors
        /// </summary>
        private DeviceSensor deviceSensor;
        /// <summary>
        /// Virtual, so derived devices can supply their own sensor description. Dispose(true)
        /// disposes the object this property returns and then sets it to null.
        /// </summary>
        public virtual DeviceSensor DeviceSensor
        {
            get
            {
                return deviceSensor;
            }
            set
            {
                deviceSensor = value;
            }

        }

        private bool configurationSync = false;
        public virtual bool ConfigurationSync
        {
            get
            {
                return configurationSync;
            }
            set
            {
                configurationSync = value;
            }

        }

        //
        // Device Class factories
        //
        /// <summary>
        /// Creates an instance of the device by the XML specification device class family instance attribute is not null and valid.
        /// </summary>
        /// <param name="xmlFileName">name of xml file containing device class instantiation criteria</param>
        /// <param name="getClassType">.NET callback to search through assemblies to find qualified class name from device class</param>
        /// <returns>a newly instantiated device instance or null</returns>
        public static DeviceBase CreateInstanceFromXml(string xmlFileName, GetQualifiedType getClassType)
        {
            if (xmlFileName == null)
            {
                throw new ArgumentNullException("xmlFileName");
            }

            const string ATTR_FAMILY = "Family";

            // Scans the descriptor's nodes in order and keeps the first Family attribute found;
            // later nodes are not checked.
            XmlNodeList nodeList = Rules.Utilities.__GetXmlNodeList(xmlFileName);

            String deviceFamily = null;

            foreach (System.Xml.XmlNode node in nodeList)
            {
                deviceFamily = XmlManager.GetAttributeValue(node, ATTR_FAMILY);

                if (deviceFamily != null)
                {
                    break;
                }
            }

            // No node carried a Family attribute, so no device class can be chosen.
            if (deviceFamily == null)
            {
                throw new ArgumentOutOfRangeException("Corrupted XML description found - unknown device family.");
            }

            // The full xmlFileName is passed on; the device constructor strips the directory and
            // extension itself.
            return CreateInstanceByFamily(deviceFamily, xmlFileName, getClassType);
        }

        /// <summary>
        /// Creates and instance of the device class for the device family passed.
        /// </summary>
        /// <param name="family">device instance's family</param>
        /// <param name="xmlFileName">the xml descriptor path and file name</param>
        /// <param name="getClassType">.NET callback to search through assemblies to find qualified class name from device class</param>
        /// <returns>a newly instantiated device or null</returns>
        public static DeviceBase CreateInstanceByFamily(string family,
                                                        string xmlFileName,
                                                        GetQualifiedType getClassType)
        {
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }

            if (getClassType == null)
            {
                throw new ArgumentNullException("getClassType");
            }

            //
            // Try to match on the family name plus decorations - this is a very 'private
            // to this method' convention, it's not meant to be used by others but
            // if you must follow the conventions.
            //

            string[] tries = new string[]
            {
                // PDC17
                "{0}",
                // PProductPDC17
                "Product{0}",
                // PProductPDC17Device
                "Product{0}Device"
            };

            // The device class must have a public constructor that takes one string, and that
            // constructor receives the descriptor file name.
            Type[] constructorParms = new Type[1]
            {
                typeof(String)
            };

            StringBuilder memberClassName = new StringBuilder();

            int i = 0;
            Type theDevice = null;
            // Tries the candidate names in order and stops at the first one that resolves.
            // Example: family "X1" tries "X1", then "ProductX1", then "ProductX1Device".
            for (; i < tries.Length && theDevice == null; i++)
            {
                // Empties the builder so each guess starts fresh instead of being appended to the
                // previous one.
                memberClassName.Remove(0, memberClassName.Length);

                // construct the next guess
                memberClassName.AppendFormat(tries[i], family);

                // ask .NET
                theDevice = getClassType(memberClassName.ToString());

                // stop once you have a potential device
                if (null != theDevice)
                {
                    break;
                }
            }

            ConstructorInfo ci;
            // Returns null when no candidate resolved or the resolved type lacks the one-string
            // constructor. The cast to DeviceBase throws if the type is not a DeviceBase.
            if (theDevice != null && (ci = theDevice.GetConstructor(constructorParms)) != null)
            {
                return (DeviceBase)(ci.Invoke(new Object[] { xmlFileName }));
            }

            return null; 
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceBase()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlFileName">Device Specific Configuratio Information</param>
        public DeviceBase(string xmlFileName)
        {
            // Any exception here is traced and swallowed, so the object is still created. Members
            // assigned after the failing step keep their defaults, which may be null.
            try
            {
                //Set Initial value for CurrentSensorID
                CurrentSensorID = SensorUniqueID.UNKNOWN;

                LastDeviceMessage = null;
                LastDeviceMessage1 = null;
                LastDeviceMessageCeph = null;

                // Without a file, empty preset buttons and an empty engine are created and the
                // Ceph members stay null. Name stays empty and ConfigurationRead is not called.
                if (xmlFileName == null)
                {
                    preFilterButtons = new ActionButtons();

                    preFilterButtonsC = null;
                    preFilters = new FilterEngine();
                    preFiltersC = null;
                }
                else
                {
                    // Path.GetDirectoryName returns an empty string, not null, for a bare name, so
                    // most inputs take this branch. For example "C:\cfg\Dev1.xml" becomes "Dev1",
                    // which is then used both as Name and as the configuration name.
                    if (Path.GetDirectoryName(xmlFileName) != null)
                    {
                        xmlFileName = Path.GetFileNameWithoutExtension(xmlFileName);
                    }

                    _name = xmlFileName;
                    // ConfigurationRead is abstract, so the derived override runs here, before the
                    // body of the derived constructor has run.
                    ConfigurationRead(xmlFileName);

                    // Initialize Prefilters from Configuration File
                    preFilterButtons = new ActionButtons(xmlFileName, "");
                    // The buttons are built first because the engine takes their DefaultSequence
                    // as its starting sequence.
                    preFilters = new FilterEngine(xmlFileName, preFilterButtons.DefaultSequence);
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("DeviceBase Exception: " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlFileName">Device Specific Configuratio Information</param>
        public DeviceBase(string xmlFileName, string condition)
        {
            // As in the one-argument constructor, failures are traced and swallowed rather than
            // thrown.
            try
            {
                //Set Initial value for CurrentSensorID
                CurrentSensorID = SensorUniqueID.UNKNOWN;

                LastDeviceMessage = null;
                LastDeviceMessage1 = null;
                LastDeviceMessageCeph = null;

                // With no file, both preset button sets and the main engine are created empty, but
                // preFiltersC stays null. The early return skips the configuration read below.
                if (xmlFileName == null)
                {
                    preFilterButtons = new ActionButtons();
                    preFilterButtonsC = new ActionButtons();
                    preFilters = new FilterEngine();

                    // EARLY EXIT
                    return;
                }

                if (Path.GetDirectoryName(xmlFileName) != null)
                {
                    xmlFileName = Path.GetFileNameWithoutExtension(xmlFileName);
                }

                _name = xmlFileName;
                ConfigurationRead(xmlFileName);

                // Initialize Prefilters from Configuration File
                preFilterButtons = new ActionButtons(xmlFileName, "");
                // The Ceph set is read from the same file with the caller's condition, while the
                // main set uses an empty condition.
                preFilterButtonsC = new ActionButtons(xmlFileName, condition);

                preFilters = new FilterEngine(xmlFileName, preFilterButtons.DefaultSequence);
                preFiltersC = new FilterEngine(xmlFileName, preFilterButtonsC.DefaultSequence);

            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("DeviceBase Exception: " + e.Message.ToString());
            }
        }

        /// <summary>
        /// The base version reports false; derived devices can override it.
        /// </summary>
        public virtual bool LoadSensorCalibrationFiles()
        {
            return false;
        }


        /// <summary>
        /// Event subsciber. Any application can subscribe to this event
        /// </summary>  
        public virtual event DeviceMessageHandler DeviceMessageEvent;
        public virtual string DeviceName()
        {
            return Name.ToString();
        }

        /// <summary>
        /// Maps 0 to "Raw", 6 to "300" and 12 to "600", storing the text in displayresolution. Any
        /// other value returns the text from the previous recognised call, or "000" before there
        /// has been one.
        /// </summary>
        public virtual string GetDisplayResolution(uint targetres)
        {


            if (targetres == 0)
            {
                displayresolution = "Raw";

            }
            if (targetres == 6)
            {
                displayresolution = "300";

            }
            if (targetres == 12)
            {
                displayresolution = "600";

            }

            return displayresolution;
        }

        /// <summary>
        /// Inverse of GetDisplayResolution: "Raw" gives 0, "300" gives 6 and "600" gives 12. Any
        /// other text, including null, also gives 0, so with MaxResolution 6 assigning that result
        /// to TargetResolution stores 6.
        /// </summary>
        public virtual UInt32 GetTargetResolution(string dispres)
        {

            UInt32 targetres = 0;

            if (dispres == "Raw")
            {
                targetres = 0;

            }
            if (dispres == "300")
            {
                targetres = 6;

            }
            if (dispres == "600")
            {
                targetres = 12;

            }

            return targetres;
        }



        public override string ToString()
        {
            // Example: ProductSystem "S" and Description "D" give "S - D".
            return string.Format("{0} - {1}", this.ProductSystem, this.Description);
        }

        /// <summary>
        /// These base versions report success without doing anything; derived devices override
        /// them.
        /// </summary>
        public virtual CommandResult DeviceResendLastImage()
        {
            return CommandResult.Success;
        }

        public virtual CommandResult DeviceClose()
        {
            return CommandResult.Success;
        }

        /// <summary>
        /// The finalizer passes false, so only the disposed flag is set; the thread and the sensor
        /// are released only through Dispose().
        /// </summary>
        ~DeviceBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already run, so the runtime does not need to call the finalizer.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    // Managed cleanup aborts the heartbeat thread, then disposes the sensor and
                    // drops the lock object. A failed abort is traced, and the sensor is still
                    // disposed afterwards.
                    if (disposing) // Dispose Managed Objects
                    {
                        try
                        {
                            if (HeartbeatThread != null)
                            {
                                HeartbeatThread.Abort();
                            }

                            HeartbeatThread = null;
                        }
                        catch (Exception e)
                        {
                            MelraviaTrace.TraceWarning("DeviceBase.HeartbeatAbort() Error:" + e.Message);
                        }
                        this.DeviceSensor.Dispose();
                        this.DeviceSensor = null;
                        this.stateMachineLock = null;
                    }
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceWarning("DeviceBase.Dispose() Error:" + e.Message);
            }
            // Set outside the try, so a failure during cleanup still marks the object disposed and
            // a second call does nothing.
            disposed = true;
        }

        [Obsolete] // depricated by CR11972
        public void SetDefaultFilter()
        {
            DeviceSensor.GetScalingFactor((ushort)TargetResolution);
        }

        /// <summary>
        /// Derived devices implement the heartbeat; Dispose(true) aborts the protected
        /// HeartbeatThread.
        /// </summary>
        public abstract void HeartbeatEventHandler();
        public abstract void ConfigurationSave(string fileName);

        /// <summary>
        /// Saves the device under a new name and description, as the device wizard does for a
        /// new 600 or PAN device: both are set on the device, then the device's own save writes
        /// its configuration under that name.
        /// </summary>
        public virtual void ConfigurationSave(string name, string description)
        {
            Name = name;
            Description = description;
            ConfigurationSave(name);
        }

        /// <summary>
        /// The file constructors call this with the file name already stripped of its directory and
        /// extension.
        /// </summary>
        public abstract bool ConfigurationRead(string fileName);

        public abstract CommandResult DeviceStatus();

        public abstract CommandResult DeviceCaptureClose();

        // To start a capture
        public abstract CommandResult DeviceCapture(ImageMode picMode);

        // To get an image from the device - depricated
        public abstract CommandResult DeviceGet(ImageMode picMode);

        // To cancel a capture in progress - best off terminating the transaction anyway
        public abstract CommandResult DeviceCaptureCancel();

        /// <summary>
        /// Parameters travel as name and value strings, and each derived device interprets them.
        /// </summary>
        public abstract CommandResult DeviceParameterSet(string param, string value);

        public abstract CommandResult DeviceParameterGet(string param);

        public abstract CommandResult DeviceReset();

        public abstract CommandResult DeviceSetResolution(Resolution res);

        public abstract CommandResult DeviceSetSaturatedPixelValue(float spv);

        public abstract CommandResult DeviceConfigure(Object owner);

        public abstract CommandResult DeviceConfigureSensors(object owner);

        public abstract CommandResult DeviceOpen();



    }
}
