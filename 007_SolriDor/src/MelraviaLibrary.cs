namespace SolriDor
{
    using SolriDor.Common;
    using SolriDor.Filters;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Security;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Contains fields, properties, and methods shared across all devices.
    /// </summary>
    public class MelraviaLibrary : IDisposable
    {
        #region Fields

        /// <summary>
        /// The trace listener used for file based tracing.
        /// </summary>
        private MelraviaTraceListener traceListener;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The list of available device names.
        /// </summary>
        private List<string> deviceNameList = new List<string>();

        /// <summary>
        /// The queue of messages waiting to be sent to the thin client server.
        /// </summary>
        private List<DeviceMessage> DeviceMessageList = new List<DeviceMessage>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the MelraviaLibrary class.
        /// </summary>
        [SecurityCritical]
        public MelraviaLibrary()
        {
            CurrentDevice = null;
            IsArmRequired = true;

            //Added for PAN / NGET - 18195 - Begin
            IsPSPScanner = false;
            //Added for PAN / NGET - 18195 - End

            UseResolutionSelection = false;
            UseDeviceWizard = false;

            // Get the version of this library.
            this.SDKVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            //Pass the version no. in element separator for File based tracing
            MelraviaTrace.MelraviaTraceSwitch = new TraceSwitch("MelraviaTraceSwitch", "MelraviaTraceSwitch");
            MelraviaTrace.InitTrace();
            this.traceListener = MelraviaTraceListener.CreateInstance(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            
            this.ThinClientConnected = false;
            // Thin-client mode is decided once, here. It is on only when the device configuration
            // file yields a non-empty IPAddress attribute. A missing or unreadable file returns
            // "", which means local mode.
            this.ThinClient = this.IPConfigurationRead("ClearVision") != "";
            if (this.ThinClient)
            {
                this.StartClientService();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Internal event raised for device messages.
        /// </summary>
        private event EventHandler<DeviceMessageArgs> SendDeviceMessage;

        /// <summary>
        /// Provides a mechanism that library users can listen to for device messages.
        /// </summary>
        public event EventHandler<DeviceMessageArgs> SendDeviceMessageEvent
        {
            add
            {
                SendDeviceMessage += value;
            }
            remove
            {
                SendDeviceMessage -= value;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the XML file name that is associated with the current device instance.
        /// </summary>       
        private string DeviceXMLName { get; set; }

        /// <summary>
        /// Gets the Software Development
        /// Kit version number. The version is retrieved from the PFSDK assembly. If the version could not be
        /// determined, the value is null.
        /// </summary>
        /// <value>The SDK version.</value>
        public string SDKVersion { get; private set; }

        /// <summary>
        /// Gets the current device instance.
        /// </summary>
        public DeviceBase CurrentDevice { get; private set; }

        /// <summary>
        /// Gets the sensor id for the current device.
        /// </summary>
        public string CurrentSensorID
        {
            get
            {
                // An empty string is returned whenever the sensor is missing, even if a device is
                // open.
                if ((this.CurrentDevice != null) && (this.CurrentDevice.DeviceSensor != null))
                {
                    return this.CurrentDevice.CurrentSensorID;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseTwainDevice.  
        /// </summary>
        /// <value>Deprecated.</value>
        [Obsolete("Do not use directly", true)]
        public bool UseTwainDevice { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether IsArmRequired.  Set True by default, False for PAN, PSP.
        /// ProductPAN will override and always set to False.
        /// </summary>
        public bool IsArmRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsPSPScanner (new Summer 2016).
        /// </summary>
        public bool IsPSPScanner { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether UseResolutionSelection which
        /// is true to send capture requests with applications request resolution for SatinScanners
        /// otherwise sends the selected resolution.
        /// </summary>
        public bool UseResolutionSelection { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether UseDeviceWizard.  
        /// </summary>
        public bool UseDeviceWizard { get; set; }

        /// <summary>
        /// Gets the MAX_BUFFERSIZE.
        /// </summary>
        public uint MAX_BUFFERSIZE
        {
            get
            {
                // 0 means no device or no sensor is available.
                if ((this.CurrentDevice != null) && (this.CurrentDevice.DeviceSensor != null))
                {
                    return this.CurrentDevice.DeviceSensor.MAX_BUFFERSIZE;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the MAX_HEIGHT.
        /// </summary>
        public UInt16 MAX_HEIGHT
        {
            get
            {
                if ((this.CurrentDevice != null) && (this.CurrentDevice.DeviceSensor != null))
                {
                    return this.CurrentDevice.DeviceSensor.MAX_HEIGHT;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the MAX_WIDTH.
        /// </summary>
        public UInt16 MAX_WIDTH
        {
            get
            {
                if ((this.CurrentDevice != null) && (this.CurrentDevice.DeviceSensor != null))
                {
                    return this.CurrentDevice.DeviceSensor.MAX_WIDTH;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the MAX_BYTESPERPIXEL.
        /// </summary>
        public UInt16 MAX_BYTESPERPIXEL
        {
            get
            {
                if ((this.CurrentDevice != null) && (this.CurrentDevice.DeviceSensor != null))
                {
                    return this.CurrentDevice.DeviceSensor.MAX_BYTESPERPIXEL;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sets the Culture used in the error messages. Must contain a resources file
        /// with the error messages for the passed culture info...falls back to default
        /// "en-US" format if the satellite assembly cannot be found.
        /// </summary>
        public CultureInfo Culture
        {
            set
            {
                // This writes a static value, so it affects every instance. There is no getter.
                Common.Rules.LibraryCulture = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This function loads the device names on list passed to deviceNameList (which
        /// is a class variable).  Exceptions are handled in the other overload method.
        /// </summary>
        /// <param name="list">
        /// The list to populate.
        /// </param>
        public void LoadDeviceNamesList(ref List<string> list)
        {
            if (list == null)
            {
                return;
            }

            // The list is cleared, then filled with xml names followed by cfg names. A null list
            // is ignored without any error.
            list.Clear();

            this.LoadDeviceNamesList(ref list, "xml");
            this.LoadDeviceNamesList(ref list, "cfg");
        }

        /// <summary>
        /// This is a dangerous function because the corporactive file can be "opened" without password
        /// as xml strings are written to memory in XmlDocument.load() and just sits in memory waiting to garbage
        /// collected.  "Enhancement" would be checking password.
        /// </summary>
        /// <param name="configfilepath">
        /// The configfilepath.
        /// </param>
        /// <returns>
        /// xml node value as string
        /// </returns>
        private string GetDeviceNameFromCfg(string configfilepath)
        {
            string devicename = "";

            try
            {
                XmlDocument doc = XmlManager.CreateXmlDocument();
                string tempStr = configfilepath.ToUpper();
                // A path containing neither .XML nor .CFG leaves the document empty, so "" is
                // returned.
                if (tempStr.Contains(".XML"))
                {
                    doc.Load(configfilepath);
                }

                if (tempStr.Contains(".CFG"))
                {
                    StreamReader inStream = new StreamReader(configfilepath);
                    string myString = inStream.ReadToEnd();
                    inStream.Close();

                    string decryptedString = Rules.Utilities.DecryptPayload(myString, MelraviaLibrary.PassFrase);
                    doc.LoadXml(decryptedString);
                }

                XmlNodeList nodeList = doc.SelectNodes("/Configuration/Device/Attribute");
                foreach (XmlNode node in nodeList)
                {
                    // Stops at the first attribute that has a Name. If every attribute lacks one,
                    // the last lookup result is returned, which can be null. No attributes at all
                    // gives "".
                    if ((devicename = XmlManager.GetAttributeValue(node, "Name")) != null)
                    {
                        break;
                    }
                }

                return devicename;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("LoadDeviceNameList GetFiles error", e);
            }

            return "";
        }

        /// <summary>
        /// This function loads the device names on list passed to deviceNameList (which
        /// is a class variable).
        /// </summary>
        /// <param name="list">
        /// The list to populate.
        /// </param>
        /// <param name="type">
        /// The filetype.
        /// </param>
        public void LoadDeviceNamesList(ref List<string> list, string type)
        {
            if (list == null)
            {
                return;
            }

            try
            {
                // A three-letter extension pattern also returns files whose extension only starts
                // with it, such as ".xmlbak". The Contains checks below then decide how each file
                // is handled.
                string[] files = Directory.GetFiles(Common.Rules.MelraviaDevicesDirectory, "*." + type);
                foreach (string filepath in files)
                {
                    try
                    {
                        // This is a dangerous function because the corporactive file can be "opened" without password
                        // as xml strings are written to memory in XmlDocument.load() and just sits in memory waiting to garbage
                        // collected.  "Enhancement" would be checking password.
                        XmlDocument doc = XmlManager.CreateXmlDocument();
                        string tempStr = filepath.ToUpper();
                        if (tempStr.Contains(".XML"))
                        {
                            doc.Load(filepath);
                        }
                        else if (tempStr.Contains(".CFG"))
                        {
                            // BEGIN NON-NLS                             
                            string xmlPath = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath) + ".xml");
                            // When a .xml file with the same base name exists, the .cfg is
                            // skipped, so each device is listed once and the xml wins. This
                            // matches the lookup order in SelectDevice.
                            if (File.Exists(xmlPath))
                            {
                                continue;
                            }

                            StreamReader inStream = new StreamReader(filepath);
                            string myString = inStream.ReadToEnd();
                            inStream.Close();

                            // The file is decrypted and parsed only to validate it. One that fails
                            // is traced and left off the list. The listed name is the file name,
                            // not the Name attribute.
                            string decryptedString = Rules.Utilities.DecryptPayload(myString, MelraviaLibrary.PassFrase);
                            doc.LoadXml(decryptedString);
                            // END NON-NLS
                        }
                        else
                        {
                            continue;
                        }

                        var plainName = Path.GetFileNameWithoutExtension(filepath);
                        list.Add(plainName);
                    }
                    catch (Exception e)
                    {
                        MelraviaTrace.TraceException("LoadDeviceNameList XmlDocument error", e);
                    }
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("LoadDeviceNameList GetFiles error", e);
            }
        }

        /// <summary>
        /// The select device.
        /// </summary>
        /// <param name="deviceName">
        /// The device name.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SelectDevice(string deviceName)
        {
            // A null name clears DeviceXMLName but leaves any open device untouched.
            if (deviceName == null)
            {
                this.DeviceXMLName = "";
                return MelraviaLibraryErrorCode.GeneralFailure;
            }

            try
            {
                this.DeviceXMLName = Path.Combine(Common.Rules.MelraviaDirectory, "Devices", deviceName + ".xml");
                // The .xml file takes precedence over a .cfg file of the same name. DeviceXMLName
                // ends up holding whichever path was found.
                if (!File.Exists(this.DeviceXMLName))
                {
                    // If the xml doesn't exist, look for the *.cfg, if it doesn't exist then error!          
                    this.DeviceXMLName = Path.Combine(Common.Rules.MelraviaDirectory, "Devices", deviceName + ".cfg");
                    if (!File.Exists(this.DeviceXMLName))
                    {
                        return MelraviaLibraryErrorCode.DeviceNotFound;
                    }
                }

                // The previous device is closed first, which costs the fixed 2 s wait in
                // CurrentDeviceClose. When a thin client is connected, this also queues "Close"
                // ahead of the "Open" below.
                if (this.CurrentDevice != null)
                {
                    this.CurrentDeviceClose();
                }

                this.GetDeviceNameFromCfg(this.DeviceXMLName);

                // In thin-client mode no local device is opened, so CurrentDevice stays null and
                // local-only calls return DeviceNotOpen. Success is returned even when not
                // connected, and in that case nothing is queued.
                if (this.ThinClient)
                {
                    if (this.ThinClientConnected)
                    {
                        DeviceMessage deviceMessage = new DeviceMessage();
                        deviceMessage.Command = "Open";
                        this.DeviceMessageList.Add(deviceMessage);
                    }

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    // CurrentDeviceOpen reports Success even when no device was created. In that
                    // case the next call throws, and the outer catch returns GeneralFailure.
                    if (CurrentDeviceOpen(deviceName) != MelraviaLibraryErrorCode.Success)
                    {
                        return MelraviaLibraryErrorCode.DeviceInitFailed;
                    }

                    MelraviaLibraryErrorCode returnCode = MelraviaLibraryErrorCode.Success;
                    // Resolution and saturation failures do not stop the open. returnCode keeps
                    // the last failure, so a saturation failure replaces a resolution failure.
                    if (CommandResult.OK != this.CurrentDevice.DeviceSetResolution(Resolution.Undefined))
                    {
                        returnCode = MelraviaLibraryErrorCode.DeviceSetResolutionFailed;
                    }

                    // Both flags are forced to true here, overriding whatever the caller set on
                    // UseResolutionSelection.
                    this.CurrentDevice.UseResolutionSelection = this.UseResolutionSelection = true;

                    if (CommandResult.OK != this.CurrentDevice.DeviceSetSaturatedPixelValue(0))
                    {
                        returnCode = MelraviaLibraryErrorCode.DeviceSetSaturationFailed;
                    }

                    // The product code decides the capture flags. "PAN" needs no arm and supports
                    // ceph. "800" is a PSP scanner with no arm. Every other product requires the
                    // arm. IsArmRequired false makes SendCapture and SendCancelCapture succeed
                    // without contacting the device.
                    if (this.CurrentDevice.Product == "PAN")
                    {
                        this.IsArmRequired = false;
                        this.IsPSPScanner = false;                        
                        this.CurrentDevice.CephSupported = true;
                    }
                    else
                    {
                        this.IsArmRequired = true;
                        this.IsPSPScanner = false;

                        if (this.CurrentDevice.Product == "800")
                        {
                            this.IsPSPScanner = true;
                            this.IsArmRequired = false;
                        }
                    }

                    // The handler is attached before DeviceOpen so messages raised while opening
                    // reach subscribers. If DeviceOpen fails, the device stays current with the
                    // handler still attached until CurrentDeviceClose.
                    this.CurrentDevice.DeviceMessageEvent += new DeviceMessageHandler(this.OnDeviceMessage);

                    if (CommandResult.OK != this.CurrentDevice.DeviceOpen())
                    {
                        return MelraviaLibraryErrorCode.DeviceOpenFailed;
                    }

                    System.Threading.Thread.Sleep(2000);
                    return returnCode;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SelectDevice error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The select device.
        /// </summary>
        /// <param name="deviceName">
        /// The device name.
        /// </param>
        /// <param name="resolution">
        /// The resolution.
        /// </param>
        /// <param name="saturation">
        /// The saturation.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        [Obsolete("Use SelectDevice(string deviceName)", true)]
        public MelraviaLibraryErrorCode SelectDevice(string deviceName, Resolution resolution, float saturation)
        {
            // Obsolete with error set to true, so compiled callers cannot reach this overload.
            if (deviceName == null)
            {
                this.DeviceXMLName = "";
                return MelraviaLibraryErrorCode.GeneralFailure;
            }

            try
            {
                this.DeviceXMLName = Path.Combine(Common.Rules.MelraviaDirectory, "Devices", deviceName + ".xml");
                if (!File.Exists(this.DeviceXMLName))
                {
                    // If the xml doesn't exist, look for the *.cfg, if it doesn't exist then error!          
                    this.DeviceXMLName = Path.Combine(Common.Rules.MelraviaDirectory, "Devices", deviceName + ".cfg");
                    if (!File.Exists(this.DeviceXMLName))
                    {
                        return MelraviaLibraryErrorCode.DeviceNotFound;
                    }
                }

                if (this.CurrentDevice != null)
                {
                    this.CurrentDeviceClose();
                }

                if (this.ThinClient && this.ThinClientConnected)
                {
                    DeviceMessage deviceMessage = new DeviceMessage();
                    deviceMessage.Command = "Open";
                    this.DeviceMessageList.Add(deviceMessage);

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    // Create a list of the available device names found in the devices directory...
                    this.LoadDeviceNamesList(ref this.deviceNameList);
                    if (this.deviceNameList.Count == 0)
                    {
                        return MelraviaLibraryErrorCode.NoDevicesPresent;
                    }

                    foreach (string name in this.deviceNameList)
                    {
                        if (name.Equals(deviceName))
                        {
                            if (CurrentDeviceOpen(deviceName) != MelraviaLibraryErrorCode.Success)
                            {
                                return MelraviaLibraryErrorCode.DeviceInitFailed;
                            }

                            if (this.CurrentDevice == null)
                            {
                                return MelraviaLibraryErrorCode.DeviceInitFailed;
                            }

                            MelraviaLibraryErrorCode returnCode = MelraviaLibraryErrorCode.Success;
                            if (CommandResult.OK != this.CurrentDevice.DeviceSetResolution(resolution))
                            {
                                returnCode = MelraviaLibraryErrorCode.DeviceSetResolutionFailed;
                            }

                            this.CurrentDevice.UseResolutionSelection = this.UseResolutionSelection;

                            if (CommandResult.OK != this.CurrentDevice.DeviceSetSaturatedPixelValue(saturation))
                            {
                                returnCode = MelraviaLibraryErrorCode.DeviceSetSaturationFailed;
                            }

                            if (this.CurrentDevice.Product == "PAN" || this.CurrentDevice.Product == "800")
                            {
                                this.IsArmRequired = false;
                            }
                            else
                            {
                                this.IsArmRequired = true;
                            }

                            this.CurrentDevice.DeviceMessageEvent += new DeviceMessageHandler(this.OnDeviceMessage);

                            if (CommandResult.OK != this.CurrentDevice.DeviceOpen())
                            {
                                return MelraviaLibraryErrorCode.DeviceOpenFailed;
                            }

                            if (CommandResult.OK != this.CurrentDevice.DeviceStatus())
                            {
                                return MelraviaLibraryErrorCode.DeviceStatusFailed;
                            }

                            System.Threading.Thread.Sleep(2000);
                            return returnCode;
                        }
                    }

                    return MelraviaLibraryErrorCode.DeviceNotFound;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SelectDevice error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// Closes the current device and nulls all object references to
        /// force garbage collection and release of the device lock.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode CurrentDeviceClose()
        {
            try
            {
                // "Close" is queued whenever a thin client is connected, whether or not a local
                // device exists.
                if (this.ThinClient && this.ThinClientConnected)
                {
                    DeviceMessage deviceMessage = new DeviceMessage();
                    deviceMessage.Command = "Close";
                    this.DeviceMessageList.Add(deviceMessage);
                }

                if (this.CurrentDevice != null)
                {
                    // A fresh delegate still detaches the earlier one, because delegate equality
                    // compares target and method.
                    this.CurrentDevice.DeviceMessageEvent -= new DeviceMessageHandler(this.OnDeviceMessage);

                    this.CurrentDevice.Dispose();
                    // DeviceXMLName is cleared only when a device was actually open.
                    this.DeviceXMLName = "";
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("CurrentDeviceClose error", e);
            }
            finally
            {
                // The finally block clears the reference even when Dispose throws. The method
                // always returns Success and always waits 2 s, even when no device was open.
                CurrentDevice = null;

                // Explicitly force the garbage collection to run and finalize the device.
                System.GC.Collect();
            }

            // Wait for device termination.
            System.Threading.Thread.Sleep(2000);

            return MelraviaLibraryErrorCode.Success;
        }

        /// <summary>
        /// The get status.
        /// </summary>
        /// <returns>
        /// Device status
        /// </returns>
        public DeviceStatusType GetStatus()
        {
            DeviceStatusType returnValue = DeviceStatusType.Unknown;
            try
            {
                if (this.CurrentDevice != null)
                {
                    returnValue = this.CurrentDevice.Status;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("GetStatus error", e);
            }

            return returnValue;
        }

        /// <summary>
        /// The send status.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendStatus()
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    // The command's result is not checked. Success here means only that a device
                    // was open and the call did not throw.
                    this.CurrentDevice.DeviceStatus();
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendStatus error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The resend last image.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode ResendLastImage()
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    // Any result other than the default CommandResult counts as success. Only the
                    // default value maps to CommandNotSupported.
                    if (default(CommandResult) != this.CurrentDevice.DeviceResendLastImage())
                    {
                        return MelraviaLibraryErrorCode.Success;
                    }
                    else
                    {
                        return MelraviaLibraryErrorCode.CommandNotSupported;
                    }
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("ResendLastImage error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// Send set param.
        /// </summary>
        /// <param name="param">
        /// The set param.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendSetParam(string param, string value)
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.DeviceParameterSet(param, value);
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendSetParam error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// Send get param.
        /// </summary>
        /// <param name="param">
        /// The get param.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendGetParam(string param)
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.DeviceParameterGet(param);
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendGetParam error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// Send capture.
        /// </summary>
        /// <param name="mode">
        /// The capture mode.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendCapture(ImageMode mode)
        {
            try
            {
                // A connected thin client takes precedence over a local device. The command is
                // only queued, and Success means queued, not sent.
                if (this.ThinClient && this.ThinClientConnected)
                {
                    DeviceMessage deviceMessage = new DeviceMessage();
                    deviceMessage.Command = "Acquire";
                    this.DeviceMessageList.Add(deviceMessage);
                    return MelraviaLibraryErrorCode.Success;
                }
                else if (this.CurrentDevice != null)
                {
                    // With IsArmRequired false, Success is returned without contacting the device.
                    if (this.IsArmRequired)
                    {
                        this.CurrentDevice.DeviceCapture(mode);
                    }

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendCapture error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// Send cancel capture.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendCancelCapture()
        {
            try
            {
                if (this.ThinClient && this.ThinClientConnected)
                {
                    DeviceMessage deviceMessage = new DeviceMessage();
                    deviceMessage.Command = "CancelAcquisition";
                    this.DeviceMessageList.Add(deviceMessage);

                    return MelraviaLibraryErrorCode.Success;
                }
                else if (this.CurrentDevice != null)
                {
                    if (this.IsArmRequired)
                    {
                        this.CurrentDevice.DeviceCaptureCancel();
                    }

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendCancelCapture error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The send reset.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SendReset()
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.DeviceReset();
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SendReset error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// broughtforward based on old code.
        /// </summary>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode SyncFilterEngine()
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    // The default sequence (condition "") goes out as FilterSeq and the "Ceph" one
                    // as FilterSeqCeph. An empty result means no match, and that parameter is then
                    // not sent.
                    string seqFilterString = GetCurrentFilterSeq(this.DeviceXMLName, "");
                    if (seqFilterString != "")
                    {
                        SendSetParam("FilterSeq", seqFilterString);
                    }

                    seqFilterString = GetCurrentFilterSeq(this.DeviceXMLName, "Ceph");
                    if (seqFilterString != "")
                    {
                        SendSetParam("FilterSeqCeph", seqFilterString);
                    }

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("SyncFilterEngine error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The configure device.
        /// </summary>
        /// <param name="owner">
        /// The owner.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode ConfigureDevice(object owner)
        {
            try
            {
                if (this.ThinClient && this.ThinClientConnected)
                {
                    DeviceMessage deviceMessage = new DeviceMessage();
                    deviceMessage.Command = "Configure";
                    this.DeviceMessageList.Add(deviceMessage);
                    return MelraviaLibraryErrorCode.Success;
                }
                else if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.DeviceConfigure(owner);
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("ConfigureDevice error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// broughtforward code from old version.
        /// </summary>
        /// <param name="strFile">
        /// The str file.
        /// </param>
        /// <param name="condition">
        /// The condition.
        /// </param>
        /// <returns>
        /// string
        /// </returns>
        private string GetCurrentFilterSeq(string strFile, string condition)
        {
            XmlDocument doc;
            try
            {
                if (this.CurrentDevice != null)
                {
                    doc = Rules.Utilities.LoadXmlFromFile(this.CurrentDevice.Name);
                }
                else
                {
                    return "";
                }

                string attType = @"/Configuration/Action/Attribute";
                XmlNodeList nodeList = doc.SelectNodes(attType);

                foreach (XmlNode node in nodeList)
                {
                    if (XmlManager.GetAttributeValue(node, "Name") != null)
                    {
                        string strAttribute = XmlManager.GetAttributeValue(node, "Name");
                        // Only actions whose Name starts with '!' are considered. An empty Name
                        // makes the index throw, which is not an XmlException and so propagates to
                        // the caller.
                        if (strAttribute[0] == '!')
                        {
                            // Query the Condition and Squence attributes.
                            if (XmlManager.GetAttributeValue(node, "Condition") != null)
                            {
                                string condString = XmlManager.GetAttributeValue(node, "Condition");
                                // An action with a Condition matches only when it equals the
                                // requested condition. An action without a Condition counts only
                                // for the default "" lookup.
                                if (condString == condition)
                                {
                                    if (XmlManager.GetAttributeValue(node, "Sequence") != null)
                                    {
                                        string sequenceString = XmlManager.GetAttributeValue(node, "Sequence");

                                        string fltType = @"/Configuration/Filter";

                                        XmlNodeList filterList = doc.SelectNodes(fltType);
                                        foreach (XmlNode node1 in filterList)
                                        {
                                            strAttribute = XmlManager.GetAttributeValue(node1, "Name");

                                            // The first Filter in document order whose Name equals
                                            // the action's Sequence wins. Its element is returned
                                            // as indented XML.
                                            if (strAttribute == sequenceString)
                                            {
                                                StringWriter sw = new StringWriter();
                                                XmlTextWriter xr = new XmlTextWriter(sw);
                                                xr.Formatting = Formatting.Indented;
                                                node1.WriteTo(xr);
                                                return sw.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (condition == "")
                            {
                                if (XmlManager.GetAttributeValue(node, "Sequence") != null)
                                {
                                    string sequenceString = XmlManager.GetAttributeValue(node, "Sequence");

                                    string fltType = @"/Configuration/Filter";

                                    XmlNodeList filterList = doc.SelectNodes(fltType);
                                    foreach (XmlNode node1 in filterList)
                                    {
                                        strAttribute = XmlManager.GetAttributeValue(node1, "Name");

                                        if (strAttribute == sequenceString)
                                        {
                                            StringWriter sw = new StringWriter();
                                            XmlTextWriter xr = new XmlTextWriter(sw);
                                            xr.Formatting = Formatting.Indented;
                                            node1.WriteTo(xr);
                                            return sw.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only XML parse errors are absorbed here. Anything else propagates to the
                // caller's catch.
                System.Console.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The configure device sensors.
        /// </summary>
        /// <param name="owner">
        /// The owner.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode ConfigureDeviceSensors(object owner)
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.DeviceConfigureSensors(owner);
                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("ConfigureDeviceSensors error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The apply all filters.
        /// </summary>
        /// <param name="Image">
        /// The image.
        /// </param>
        /// <param name="BitsPerPixel">
        /// The bits per pixel.
        /// </param>
        /// <param name="Height">
        /// The height.
        /// </param>
        /// <param name="Width">
        /// The width.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        public MelraviaLibraryErrorCode ApplyAllFilters(ref byte[] Image, ushort BitsPerPixel, ushort Height, ushort Width)
        {
            try
            {
                if (this.CurrentDevice != null)
                {
                    // Stride is counted in 4-byte units, not bytes: bytes per pixel are rounded
                    // up, then the row length is divided by 4 and rounded up. For example, Width
                    // 1000 at 12 bits gives (12 + 7) >> 3 = 2 bytes per pixel, 2000 bytes per row,
                    // and (2000 + 3) >> 2 = 500. The cast keeps only the low 16 bits, so rows
                    // longer than 262140 bytes wrap.
                    ushort stride = (ushort)(((Width * ((BitsPerPixel + 7) >> 3)) + 3) >> 2);
                    PFImage ppFilterImage = new PFImage(Image, BitsPerPixel, 0, Height, Width, stride, ImageChromaticity.Monochrome, true);

                    this.CurrentDevice.PreFilters.ApplyAllFilters(ppFilterImage);

                    // The caller's reference is replaced with the filtered pixel buffer, which may
                    // be a different array from the one passed in.
                    Image = ppFilterImage.Pixels;

                    return MelraviaLibraryErrorCode.Success;
                }
                else
                {
                    return MelraviaLibraryErrorCode.DeviceNotOpen;
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("ApplyAllFilters error", e);
                return MelraviaLibraryErrorCode.GeneralFailure;
            }
        }

        /// <summary>
        /// The on device message.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void OnDeviceMessage(object sender, DeviceMessageArgs args)
        {
            if (this.SendDeviceMessage != null)
            {
                // Each handler is invoked separately so an exception in one does not prevent the
                // rest from running. The library itself is passed as sender.
                Delegate[] delegateArray = this.SendDeviceMessage.GetInvocationList();
                foreach (Delegate item in delegateArray)
                {
                    try
                    {
                        ((EventHandler<DeviceMessageArgs>)item)(this, args);
                    }
                    catch (Exception e)
                    {
                        MelraviaTrace.Fail("OnDeviceMessage Exception: ", e);
                    }
                }
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.Collect();
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing flag.
        /// </param>
        protected void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first. The device is closed before the listener
            // is stopped.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.CurrentDeviceClose();
                    this.SendDeviceMessage = null;
                    if (this.traceListener != null)
                    {
                        this.traceListener.Close();
                    }

                    // Clearing this first stops the public methods from queuing further commands
                    // while the listener shuts down.
                    this.ThinClientConnected = false;
                    if (this.ThinClient)
                    {
                        this.StopClientService();
                    }
                }
            }

            this.disposed = true;
        }

        #endregion

        #region Passphrase
        /// <summary>
        /// Passphrase used to decrypt the device configuration files.
        /// </summary>
        internal static string PassFrase = "CONFIG_PASSPHRASE_PLACEHOLDER";
        #endregion Passphrase

        #region Thin Client and RDP

        /// <summary>
        /// The status of the ThinClient flag (for RDP client and server) respresents the
        /// MachineName or IPAddress as entered in the application by the library integrator.
        /// </summary>
        private bool ThinClient;

        /// <summary>
        /// The listenerThreadActive flag.
        /// </summary>
        private bool listenerThreadActive;

        /// <summary>
        /// A value indicating whether ThinClientConnected.
        /// </summary>
        private bool ThinClientConnected;
        
        /// <summary>
        /// The TCPListenerThread.
        /// </summary>
        private Thread TCPListenerThread;

        /// <summary>
        /// Start the Client RDP Service as a thread process
        /// </summary>
        private void StartClientService()
        {
            // Only one listener thread is ever started. It is a background thread, so it does not
            // keep the process alive.
            if (this.TCPListenerThread == null)
            {
                this.listenerThreadActive = true;

                // Startup the ProductPAN Client listener thread
                this.TCPListenerThread = new Thread(new ThreadStart(this.ClientListener));
                this.TCPListenerThread.Name = "ProductPAN Server Listener";
                this.TCPListenerThread.Priority = ThreadPriority.BelowNormal;
                this.TCPListenerThread.IsBackground = true;

                // Sets the current UI culture of the thread to get the customized error message from the launching application.
                this.TCPListenerThread.CurrentUICulture = Common.Rules.LibraryCulture;
                this.TCPListenerThread.Start();
            }
        }
               
        /// <summary>
        /// StopClientService.
        /// </summary>
        private void StopClientService()
        {
            this.listenerThreadActive = false;
            if (this.TCPListenerThread != null)
            {
                // The listener sees the cleared flag only between loop passes, so it gets up to 10
                // s to exit before being aborted.
                this.TCPListenerThread.Join(10000);
                if (this.TCPListenerThread.IsAlive)
                {
                    this.TCPListenerThread.Abort();
                }

                this.TCPListenerThread = null;
            }
        }

        #region RDP Client
        // This code is used when the SDK launches using a RDP session in the ProductPAN Server
        // The ProductPAN - Device Communications code will use this code instead of accessing the IS service
        // which is usually the default operation

        /// <summary>
        /// The function that gets the DeviceXMLConfiguration file and obtains the IPAddress node information to be
        /// used by the ProductPAN Device Communications code which is IS services HTTP SOAP transacation
        /// </summary>
        /// <param name="fileName">
        /// The file name is the "ClearVisionPAN" default that the integrator must modify during install to if this
        /// is a client to the ProductPAN server instance or a standard deployment (in which case the IPAddress is empty)
        /// </param>
        /// <returns>
        /// The value of the node.
        /// </returns>
        public string IPConfigurationRead(string fileName)
        {
            XmlNodeList nodeList;
            try
            {
                // Returns the first IPAddress attribute found among the Device attributes. Returns
                // "" when none exists or when loading the file fails for any reason.
                nodeList = __GetXmlNodeList(fileName);
                foreach (XmlNode node in nodeList)
                {
                    if (XmlManager.GetAttributeValue(node, "IPAddress") != null)
                    {
                        string returnValue = XmlManager.GetAttributeValue(node, "IPAddress");
                        return returnValue;
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }

            return "";
        }

        /// <summary>
        /// This is a copy of ProductPAN' - Xml - Device - Generic GetXmlNodeList which is a protected static function
        /// that returns a list of node attributes so that the IP address node value information can be extracted from
        /// the associated xml node attribute list.
        /// </summary>
        /// <param name="fileName">
        /// File Name that corresponds to a ProductPAN xml file in this case "ClearVisionPAN"
        /// </param>
        /// <returns>
        /// XmlNodeList
        /// </returns>
        protected static XmlNodeList __GetXmlNodeList(string fileName)
        {
            XmlDocument doc = XmlManager.CreateXmlDocument();
            try
            {
                // The name is resolved inside MelraviaDevicesDirectory with ".xml" appended. Any
                // load failure surfaces as ArgumentOutOfRangeException.
                doc.Load(Path.Combine(Common.Rules.MelraviaDevicesDirectory, fileName + ".xml"));

                string path = @"/Configuration/Device/Attribute";
                XmlNodeList nodeList = doc.SelectNodes(path);
                return nodeList;
            }
            catch
            {
                throw new ArgumentOutOfRangeException("Unable to find XML description for the selected device.");
            }
        }

        /// <summary>
        /// This is the RDP Clients TCP RDP client side user socket code which connects to the
        /// ProductPAN server (usually selected via the existence of an ipaddress node in the xml config file)
        /// </summary>
        private void ClientListener()
        {
            TcpClient tcpClient = null;
            SoapFormatter formatter = new SoapFormatter();
            // Low filter level plus the binder below limit which types the formatter will create
            // from the server's stream.
            formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            formatter.Binder = new DeviceMessageBinder();
            DeviceMessage returnMessage = new DeviceMessage();

            while (this.listenerThreadActive)
            {
                try
                {
                    string returnValue = IPConfigurationRead("ClearVision");

                    // Note, the ProductPAN server listens on port 899 for any incoming connection requests
                    tcpClient = new TcpClient();
                    // The address is re-read from the configuration file on every attempt, so
                    // edits take effect on the next retry. IPAddress.Parse accepts only a literal
                    // address: a host name or empty value throws, and the outer catch retries
                    // after one second.
                    tcpClient.Connect(new IPEndPoint(IPAddress.Parse(returnValue), 899));

                    // Set the client stream to this client
                    Stream tcpClientStream = tcpClient.GetStream();

                    // ClientConnected
                    this.ThinClientConnected = true;

                    // Inner loop processes requests for captures etc. and will exit if something goes wrong at the socket
                    // level or an exception occurs, sending RDP requests to physically open and communicate with the device
                    // (type depends on the XML configuration file on the server).
                    while (this.listenerThreadActive)
                    {
                        try
                        {
                            // Reading only when bytes are already available keeps the loop from
                            // blocking. This lets it also send queued commands and notice when
                            // listenerThreadActive is cleared.
                            if (tcpClient.Available > 0)
                            {
                                // Incoming messages take priority. A queued command is sent only
                                // on a pass where nothing is waiting to be read.
                                returnMessage = (DeviceMessage)ProductPAN.SoapEnvelope.Deserialize(formatter, tcpClientStream);

                                DeviceMessageArgs args = new DeviceMessageArgs(returnMessage);
                                // Server messages are raised on this background listener thread,
                                // not on the caller's thread. The null sender is replaced by this
                                // library in OnDeviceMessage.
                                this.OnDeviceMessage(null, args);
                                System.Threading.Thread.Sleep(50);
                            }
                            else if (this.DeviceMessageList.Count > 0)
                            {
                                // Commands go out one per pass in queue order. An entry is removed
                                // only after Serialize returns, so a failed send leaves it for the
                                // catch below to discard.
                                formatter.Serialize(tcpClient.GetStream(), this.DeviceMessageList[0]);
                                this.DeviceMessageList.RemoveAt(0);
                            }
                        }
                        catch (Exception e)
                        {
                            this.ThinClientConnected = false;
                            tcpClient.Close();
                            tcpClient = null;
                            // Pending commands are dropped on any socket or serialization error,
                            // so none carry over to the next connection.
                            this.DeviceMessageList.Clear();

                            MelraviaTrace.TraceError("PanClientListener: Receive error " + e.ToString());
                            break;
                        }
                    }

                    // After an inner-loop error, tcpClient is already closed and null. The socket
                    // reaches this point open only when the stop flag ended the inner loop.
                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                    }
                }
                catch (Exception)
                {
                    // Connect, parse and stream failures all land here. The outer loop keeps
                    // retrying once a second until listenerThreadActive is cleared.
                    tcpClient = null;

                    // Wait to re-acquire the proper server ipaddress.
                    Thread.Sleep(1000);
                }
            }

            tcpClient = null;
        }

        /// <summary>
        /// Restricts the types that may be created when reading device messages from the network.
        /// </summary>
        public sealed class DeviceMessageBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unresolvable name yields null. That is reported as
                // the same SerializationException as a type that is found but not allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }

                throw new System.Runtime.Serialization.SerializationException("Unexpected type in device message: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively. For example, int[][] is
                // checked as int.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // Generic collections from the core library's System.Collections.Generic are
                // accepted only when every type argument is itself allowed. For example,
                // List<string> passes, and a Dictionary with any disallowed argument fails.
                if (type.IsGenericType && type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic")
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // The namespace test is an ordinal prefix match, so any namespace beginning with
                // "SolriDor" passes. Enums are not primitive, so they pass only through the
                // assembly or namespace tests.
                return type.Assembly == typeof(DeviceMessage).Assembly
                    || (type.Namespace != null && type.Namespace.StartsWith("SolriDor", StringComparison.Ordinal))
                    || type.IsPrimitive || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }

        /// <summary>
        /// The current device open.
        /// </summary>
        /// <param name="deviceName">
        /// The device name.
        /// </param>
        /// <returns>
        /// The success or error.
        /// </returns>
        private MelraviaLibraryErrorCode CurrentDeviceOpen(string deviceName)
        {
            try
            {
                // Use the DeviceBase.CreateInstanceFromXml method to create the current device.
                this.CurrentDevice = DeviceBase.CreateInstanceFromXml(deviceName, new DeviceBase.GetQualifiedType(DeviceCatalog.GetQualifiedType));
                // Success is returned even when no device was created. ConfigFileName stores the
                // bare name without an extension.
                if (this.CurrentDevice != null)
                {
                    this.CurrentDevice.ConfigFileName = deviceName;
                }

                return MelraviaLibraryErrorCode.Success;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("CurrentDeviceOpen error", e);
                return MelraviaLibraryErrorCode.DeviceInitFailed;
            }
        }
        #endregion

        #endregion
    }
}
