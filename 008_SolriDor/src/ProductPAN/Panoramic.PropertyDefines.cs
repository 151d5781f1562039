using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using SolriDor.Common.VantageView;

namespace SolriDor.ProductPAN
{
    #region Panoramic Properties

    /// <summary>
    /// A set of static classes with constant variables that for access/modify generia application 
    /// defines and initialization values.
    /// </summary>
    public static class PanoramicConfiguration
    {
        #region Initialization/Update Methods

        /// <summary>
        /// The XML file containing configuration data.
        /// </summary>
        private static string ConfigurationFilePath
        {
            get
            {
                // The device file is in the Melravia data folder (MELRAVIA_DATA, else common
                // application data). On
                // Windows this usually resolves to something like
                // C:\ProgramData\Melravia\Panoramic.device.
                return Path.Combine(Common.Rules.MelraviaDirectory, "Panoramic.device");
            }
        }

        /// <summary>
        /// The XML file containing configuration data.
        /// </summary>
        private static string VTConfigurationFilePath
        {
            get
            {
                // The registration file is in a subfolder of the same common application data
                // folder, separate from the device file.
                return Path.Combine(Common.Rules.MelraviaDirectory, "VantageTrust", "VantageTrust.xml");
            }
        }

        /// <summary>
        /// Initialize the module with default configuration.
        /// </summary>
        public static void InitializeDefaultConfiguration()
        {
            //Server
            PanServerProperties.AdapterName = "";
            // ReadConfiguration reuses this loopback address as its literal fallback for RemoteIP.
            PanServerProperties.RemoteIP = System.Net.IPAddress.Loopback.ToString();
            PanServerProperties.RemotePort = VantageInfo.DataPort;
            // A single space rather than an empty string lets the string read treat this as a
            // non-empty default.
            PanServerProperties.ServiceLevel = " ";
            
            PanServerProperties.ExposureThreshold = 400;
            PanServerProperties.CollimatorExposureThreshold = 600;
            PanServerProperties.MarkerWidth = 10;
            PanServerProperties.DigitalGain = 15;
            PanServerProperties.BootUpDelay = 15;
            PanServerProperties.TransferMode = 0;

            PanServerProperties.CorrectionType = 0;
            
            //Bytewing
            PanoramicBytewingProperties.BytewingTopOffset = 1300;
            PanoramicBytewingProperties.BytewingBottomOffset = 1300;

            //Pedo
            PanoramicPedoProperties.PedoOffset = 19;
            PanoramicPedoProperties.EnPanLeft = 200;
            PanoramicPedoProperties.StdPanLeft = 56;
            PanoramicPedoProperties.BytewingLeft = 200;
            PanoramicPedoProperties.BytewingTop = 56;
            
            //TMJ segmentation constants
            PanoramicTMJProperties.TMJ1Offset = 1;
            PanoramicTMJProperties.TMJ2Offset = 2328;
            PanoramicTMJProperties.TMJBoarder = 60;
            // 65535 is the largest ushort value.
            PanoramicTMJProperties.TMJFiller = 65535;
            PanoramicTMJProperties.TMJLength = 716;

            //Ceph
            CephProperties.APPACutoff = 50;
            CephProperties.LFCutoff = 100;
            CephProperties.LRCutoff = 100;
            CephProperties.BiasSize = 12;
            CephProperties.LineBias = 4;
            CephProperties.CephCalMode = 0;

            //PanComm
            PanCommProperties.PingInterval = 1500;
            // ReadConfiguration stores this scheme as an integer and casts it back.
            PanComm.CurrentScheme = PanComm.AddressScheme.Primary;
            PanCommProperties.RealTimeControllerAddress = PanCommProperties.ControlModuleAddress = PanCommProperties.SensorControllerAddress = System.Net.IPAddress.Loopback.ToString();
            PanCommProperties.RealTimePort = 9001;
            PanCommProperties.ControlModulePort = 9002;
            PanCommProperties.SensorControllerPort = 9003;

            //CommRealTimeSocket
            CommRealTimeSocketProperties.RecycleInterval = 1000;
            CommRealTimeSocketProperties.ReceiveTimeout = 4000;
            CommRealTimeSocketProperties.ReceiveBufferSize = 2048;
            CommRealTimeSocketProperties.SendBufferSize = 2048;
            CommRealTimeSocketProperties.ConnectTimeout = 10000;
            CommRealTimeSocketProperties.CheckAddressCount = 5;

            //CommRealTime
            CommRealTimeProperties.SignalOutInterval = 200;
            CommRealTimeProperties.SignalInInterval = 10000;
            CommRealTimeProperties.MaxBadSignalCount = 20;
            CommRealTimeProperties.TerminateWaitInterval = 5000;
            CommRealTimeProperties.EventArgsListCapacity = 50;
            CommRealTimeProperties.EventArgsListAllocations = 3;

            //CommControlModule
            CommControlModuleProperties.MessageOutInterval = 3000;
            CommControlModuleProperties.MessageInInterval = 250;
            CommControlModuleProperties.TerminateWaitInterval = 5000;
            CommControlModuleProperties.EventArgsListCapacity = 50;
            CommControlModuleProperties.EventArgsListAllocations = 3;
            CommControlModuleProperties.PreviewBlockWidth = 3;
            CommControlModuleProperties.FinalPreviewBlockWidth = 50;            

            //CommSensor
            CommSensorProperties.CommandQueueCheckInterval = 3000;
            CommSensorProperties.TerminateWaitInterval = 5000;
            CommSensorProperties.EventArgsListCapacity = 50;
            CommSensorProperties.EventArgsListAllocations = 3;

            //Stm
            StmProperties.TerminateAttemptInterval = 5000;
            StmProperties.TerminateWaitInterval = 5000;
            StmProperties.RequiredWorkerThreads = 100;

            //StmBaseConnector
            StmBaseConnectorProperties.SignalInWaitInterval = 5000;
            StmBaseConnectorProperties.SignalQueueLimit = 3;

            //StmBaseState
            StmBaseStateProperties.EventArgsListCapacity = 50;
            StmBaseStateProperties.EventArgsListAllocations = 3;

            //StmTerminating
            StmTerminatingStateProperties.StateTimeout = 10000;

            //StmSafe
            StmSafeStateProperties.SensorMaxResetAttempts = 3;
            StmSafeStateProperties.SafeMaxAttempts = 30;
            StmSafeStateProperties.OfflineMaxAttempts = 0;
            StmSafeStateProperties.SensorResetTimeout = 15000;
            StmSafeStateProperties.SensorMaxIncorrectStates = 10;

            //StmAcquisitionMotionToReady
            StmAcquisitionMotionToReadyStateProperties.SensorPreparationTimeout = 15000;

            //StmAcquisitionCancelMotionToReady
            StmAcquisitionCancelMotionToReadyStateProperties.SensorCaptureTimeout = 6000;

            //StmAcquisitionReady
            StmAcquisitionReadyStateProperties.StateTimeout = 900000;
            
            //StmAcqisition
            StmAcquisitionStateProperties.RealTimeMaxIncorrectStates = 2;
            StmAcquisitionStateProperties.SensorMaxIncorrectStates = 3;
            StmAcquisitionStateProperties.SensorClosingTimeout = 30000;

            //StmAcquisitionImageRetransmitFrom
            StmAcquisitionImageRetransmitStateProperties.SensorImageAcquiredTimeout = 25000;

            //StmTestReady
            StmTestReadyStateProperties.StateTimeout = 900000;

            //StmTest
            StmTestStateProperties.RealTimeMaxIncorrectStates = 2;

            //TableAlignmentProperties
            TableAlignmentProperties.TableYSkewFactor = 0.003;
            // Several table values here are set in final units, while the file stores them scaled.
            // TableYSkewFactor 0.003 is stored as 30, and TableXResolution 0.45 is stored as 450.
            TableAlignmentProperties.TableYTolarance = 0.02;
            TableAlignmentProperties.TableXNominalZoom = 1580;
            TableAlignmentProperties.TableXZoomTolarance = 5;
            TableAlignmentProperties.TableXResolution = 0.45;
            TableAlignmentProperties.CuspidPotMax = 537;
            TableAlignmentProperties.CuspidPotMin = 487;

            //CollimatorCalibrationProperties
            CollimatorCalibrationProperties.ScanRate = 26.321M;
            CollimatorCalibrationProperties.TDIRate = 312.5M;
            CollimatorCalibrationProperties.StartOffset = 165;
            CollimatorCalibrationProperties.ZeroOffset = -60;
            CollimatorCalibrationProperties.ZeroOffsetCeph = 0;
            CollimatorCalibrationProperties.ZeroOffsetCeph2 = 0;
            CollimatorCalibrationProperties.ZeroOffsetCeph3 = 0;
            CollimatorCalibrationProperties.ZeroOffsetCephCArm = 0;
            CollimatorCalibrationProperties.ZeroOffsetCephTransit = 0;
            CollimatorCalibrationProperties.MaxSlope = 5000;

            CollimatorCalibrationProperties.MaxNoiseLevel = 2400;
            CollimatorCalibrationProperties.MaxExpLevel = 27000;
            CollimatorCalibrationProperties.MinExpLevel = 20000;

            CollimatorCalibrationProperties.SearchOffsetCeph = 20;
            CollimatorCalibrationProperties.BottomBladeCeph = 10;
            CollimatorCalibrationProperties.EnableZeroOffset = true;
            CollimatorCalibrationProperties.CollimatorWidth = 48;

            //StmDevelopmentTest
            StmDevelopmentTestStateProperties.ExposureTimeout = 15000;
            StmDevelopmentTestStateProperties.ColumnMotionTimeout = 30000;
            StmDevelopmentTestStateProperties.WandsMotionTimeout = 1000;
            StmDevelopmentTestStateProperties.LaserSwitchTimeout = 1000;
            StmDevelopmentTestStateProperties.OperationDelayInterval = 500;
            StmDevelopmentTestStateProperties.SensorTestRequired = true;
            StmDevelopmentTestStateProperties.RtcErrorIgnored = true;
            StmDevelopmentTestStateProperties.PositionErrorIgnored = true;
            StmDevelopmentTestStateProperties.ImageErrorsIgnored = true;
            StmDevelopmentTestStateProperties.MaxCycleCount = 50;
            StmDevelopmentTestStateProperties.ImageWaitTimeout = 6000;
            // Development tests start from cycle zero. This counter is not read from or written to
            // the file.
            StmDevelopmentTestStateProperties.CurrCycleCount = 0;
            // These ports differ from the Default constants that ReadConfiguration uses when the
            // attributes are missing.
            StmDevelopmentTestStateProperties.ComPortNumber = "COM3";
            StmDevelopmentTestStateProperties.ComTXPortNumber = "COM5";
            StmDevelopmentTestStateProperties.ComRXPortNumber = "COM6";
            StmDevelopmentTestStateProperties.TestPause = false;
            StmDevelopmentTestStateProperties.SerialBusRecord = 0;

            //StmServiceProcedures
            StmServiceProceduresProperties.WaitExposureTimeout = 600000;  // ten minutes

            //Real-time
            RealTimeScanProfilesProperties.Factor1 = -171.22133f;
            RealTimeScanProfilesProperties.Factor2 = 4.897864f;
            RealTimeScanProfilesProperties.Factor3 = -0.00407f;
            RealTimeScanProfilesProperties.Factor4 = 1150.9678f;
            RealTimeScanProfilesProperties.Factor5 = -33.92478f;
            RealTimeScanProfilesProperties.Factor6 = 0.231523f;

            //VantageTrust
            PanoramicConfiguration.VantageTrustProperties.City = "";
            PanoramicConfiguration.VantageTrustProperties.DeviceID = "";
            PanoramicConfiguration.VantageTrustProperties.EMailAddress = "";
            PanoramicConfiguration.VantageTrustProperties.IsActive = false;
            PanoramicConfiguration.VantageTrustProperties.LicenseData = "";
            PanoramicConfiguration.VantageTrustProperties.PhoneNumber = "";
            PanoramicConfiguration.VantageTrustProperties.PostalCode = "";
            PanoramicConfiguration.VantageTrustProperties.PracticeLocation = "";
            PanoramicConfiguration.VantageTrustProperties.PracticeName = "";
            PanoramicConfiguration.VantageTrustProperties.PracticePassword = "";
            PanoramicConfiguration.VantageTrustProperties.StateCountry = "";
            PanoramicConfiguration.VantageTrustProperties.StreetAddress = "";

        }

        /// <summary>
        /// Stores the practice registration values in their own XML file. If the file does not
        /// exist yet, an empty skeleton is written first, because GetDocument returns null for a
        /// missing file and nothing would be saved. Any existing attributes are overwritten, and
        /// any other content in the file is kept.
        /// </summary>
        public static void WriteVTConfiguration()
        {
            // Create a new XML file if file does not exist.
            if (!File.Exists(VTConfigurationFilePath))
            {
                // The skeleton already contains the "Panoramic" root, so GetDocument accepts it
                // without rebuilding it. GetElement then adds the "VantageTrustProperties" child
                // underneath.
                StringBuilder builder = new StringBuilder();

                builder.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                builder.AppendLine("<Panoramic>");
                builder.AppendLine("   <VantageTrust>");
                builder.AppendLine("   </VantageTrust>");
                builder.AppendLine("</Panoramic>");

                // The VantageTrust folder under the common application data folder must already
                // exist. If it does not, this constructor throws and the exception propagates to
                // the caller.
                StreamWriter sw = new StreamWriter(VTConfigurationFilePath);
                sw.Write(builder.ToString());
                sw.Close();
            }

            // Load the XML data.
            XmlDocument doc

                = GetDocument(VTConfigurationFilePath);

            if (doc != null)
            {
                //Server Element
                XmlElement serverElement

                    = GetElement(doc.DocumentElement,
                                "VantageTrust");

                if (serverElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(serverElement,
                                "VantageTrustProperties");

                    if (propertiesElement != null)
                    {
                        propertiesElement.SetAttribute("City", VantageTrustProperties.City);
                        propertiesElement.SetAttribute("DeviceID", VantageTrustProperties.DeviceID);
                        propertiesElement.SetAttribute("EMailAddress", VantageTrustProperties.EMailAddress);
                        // bool.ToString writes "True" or "False". bool.Parse accepts both when the
                        // file is read back, regardless of case.
                        propertiesElement.SetAttribute("IsActive", VantageTrustProperties.IsActive.ToString());
                        propertiesElement.SetAttribute("LicenseData", VantageTrustProperties.LicenseData);
                        propertiesElement.SetAttribute("PhoneNumber", VantageTrustProperties.PhoneNumber);
                        propertiesElement.SetAttribute("PostalCode", VantageTrustProperties.PostalCode);
                        propertiesElement.SetAttribute("PracticeLocation", VantageTrustProperties.PracticeLocation);
                        propertiesElement.SetAttribute("PracticeName", VantageTrustProperties.PracticeName);
                        // The password is stored as the same plain attribute text it holds in
                        // memory.
                        propertiesElement.SetAttribute("PracticePassword", VantageTrustProperties.PracticePassword);
                        propertiesElement.SetAttribute("StateCountry", VantageTrustProperties.StateCountry);
                        propertiesElement.SetAttribute("StreetAddress", VantageTrustProperties.StreetAddress);

                    }
                }

                // Save the XML data.
                doc.Save(VTConfigurationFilePath);
            }
        }


        /// <summary>
        /// Save the current configuration into the file.
        /// </summary>
        public static void WriteConfiguration()
        {
            // Load the XML data.
            XmlDocument doc

                = GetDocument(ConfigurationFilePath);            

            // A null document here means the file is missing or could not be opened. In that case
            // the current values are not saved anywhere.
            if (doc != null)
            {
                //Server Element
                XmlElement serverElement
                    
                    = GetElement(doc.DocumentElement,
                                "PanServer");

                if (serverElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(serverElement,
                                "PanServerProperties");

                    if (propertiesElement != null)
                    {
                        //update properties
                        propertiesElement.SetAttribute("XMLVersion", PanServerProperties.XMLVersion);
                        // The GreenReadyMode property is stored under the attribute name
                        // "GreenReady". ReadConfiguration reads it back under that same name.
                        propertiesElement.SetAttribute("GreenReady", PanServerProperties.GreenReadyMode);

                        // XMLVersion, PanName and GreenReadyMode must not be null here, because
                        // SetAttribute is given the value directly. ReadConfiguration always
                        // assigns them a string. Calling this method before any read or
                        // initialization leaves those properties null.
                        propertiesElement.SetAttribute("RemoteIP",
                                    PanServerProperties.RemoteIP.ToString());
                        propertiesElement.SetAttribute("RemotePort",
                                    PanServerProperties.RemotePort.ToString());
                        propertiesElement.SetAttribute("AdapterName",
                                    PanServerProperties.AdapterName);
                        propertiesElement.SetAttribute("PanName",
                                    PanServerProperties.PanName);
                        propertiesElement.SetAttribute("NetTimeout",
                                    PanServerProperties.NetTimeout.ToString());                        
                    }
                }                

                //Maintenance  Element
                XmlElement maintenanceElement
                    
                    = GetElement(doc.DocumentElement,
                                "Maintenance");
                
                // When the Maintenance section is missing, it is created so that the calibration
                // offsets below are stored after a first-time calibration.
                if(maintenanceElement != null)
                {
                    //CollimatorCalibrationProperties  Element
                    XmlElement propertiesElement
                    
                                 = GetElement(maintenanceElement,
                                            "CollimatorCalibrationProperties");
                                        
                    if(propertiesElement != null)
                    {
                        propertiesElement.SetAttribute("ZeroOffset",
                                    CollimatorCalibrationProperties.ZeroOffset.ToString());

                        propertiesElement.SetAttribute("ZeroOffsetCeph",
                                    CollimatorCalibrationProperties.ZeroOffsetCeph.ToString());

                        propertiesElement.SetAttribute("ZeroOffsetCeph2",
                                    CollimatorCalibrationProperties.ZeroOffsetCeph2.ToString());

                        propertiesElement.SetAttribute("ZeroOffsetCeph3",
                                    CollimatorCalibrationProperties.ZeroOffsetCeph3.ToString());

                        propertiesElement.SetAttribute("ZeroOffsetCephTransit",
                                    CollimatorCalibrationProperties.ZeroOffsetCephTransit.ToString());

                        propertiesElement.SetAttribute("ZeroOffsetCephCArm",
                                    CollimatorCalibrationProperties.ZeroOffsetCephCArm.ToString());

                        propertiesElement.SetAttribute("SearchOffsetCeph",
                                    CollimatorCalibrationProperties.SearchOffsetCeph.ToString());

                        propertiesElement.SetAttribute("BottomBladeCeph",
                                    CollimatorCalibrationProperties.BottomBladeCeph.ToString());

                        propertiesElement.SetAttribute("MaxSlope",
                                    CollimatorCalibrationProperties.MaxSlope.ToString());

                        propertiesElement.SetAttribute("MaxNoiseLevel",
                                    CollimatorCalibrationProperties.MaxNoiseLevel.ToString());

                        propertiesElement.SetAttribute("MaxExpLevel",
                                    CollimatorCalibrationProperties.MaxExpLevel.ToString());

                        propertiesElement.SetAttribute("MinExpLevel",
                                    CollimatorCalibrationProperties.MinExpLevel.ToString());
                    }
                }
                                

                //Stm Element
                XmlElement stmElement
                
                    = GetElement(doc.DocumentElement,
                                "Stm");
                if(stmElement != null)
                {
                    //StmDevelopmentTestStateProperties Element
                    XmlElement propertiesElement
                    
                        = GetElement(stmElement,
                                    "StmDevelopmentTestStateProperties");
                                    
                    if(propertiesElement != null)
                    {
                        propertiesElement.SetAttribute("RtcErrorIgnored", 
                            StmDevelopmentTestStateProperties.RtcErrorIgnored.ToString());
                        propertiesElement.SetAttribute("PositionErrorIgnored", 
                            StmDevelopmentTestStateProperties.PositionErrorIgnored.ToString());
                        propertiesElement.SetAttribute("SensorTestRequired", 
                            StmDevelopmentTestStateProperties.SensorTestRequired.ToString());
                        propertiesElement.SetAttribute("ImageErrorsIgnored",
                            StmDevelopmentTestStateProperties.ImageErrorsIgnored.ToString());
                        propertiesElement.SetAttribute("MaxCycleCount",
                            StmDevelopmentTestStateProperties.MaxCycleCount.ToString());
                        propertiesElement.SetAttribute("ImageWaitTimeout",
                            StmDevelopmentTestStateProperties.ImageWaitTimeout.ToString());
                        propertiesElement.SetAttribute("ExposureTimeout",
                            StmDevelopmentTestStateProperties.ExposureTimeout.ToString());
                        propertiesElement.SetAttribute("ColumnMotionTimeout",
                            StmDevelopmentTestStateProperties.ColumnMotionTimeout.ToString());
                        propertiesElement.SetAttribute("WandsMotionTimeout",
                            StmDevelopmentTestStateProperties.WandsMotionTimeout.ToString());
                        propertiesElement.SetAttribute("LaserSwitchTimeout",
                            StmDevelopmentTestStateProperties.LaserSwitchTimeout.ToString());
                        propertiesElement.SetAttribute("OperationDelayInterval",
                            StmDevelopmentTestStateProperties.OperationDelayInterval.ToString());
                        propertiesElement.SetAttribute("ComPortNumber",
                            StmDevelopmentTestStateProperties.ComPortNumber.ToString());
                        propertiesElement.SetAttribute("ComTXPortNumber",
                            StmDevelopmentTestStateProperties.ComTXPortNumber.ToString());
                        propertiesElement.SetAttribute("ComRXPortNumber",
                            StmDevelopmentTestStateProperties.ComRXPortNumber.ToString());
                    }
                }

                //Save configuration file
                doc.Save(ConfigurationFilePath);
            }
        }

        /// <summary>
        /// Load the optional VantageTrust iformation configuration from the file
        /// </summary>
        public static void ReadVantageTrustConfiguration()
        {
            //Load the XML data
            XmlDocument doc
                = GetDocument(VTConfigurationFilePath);
            
            if(doc != null)
            {
                //Server Element
                XmlElement serverElement

                    = GetElement(doc.DocumentElement,
                                "VantageTrust");

                if (serverElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(serverElement,
                                    "VantageTrustProperties");

                    if (propertiesElement != null)
                    {
                        VantageTrustProperties.City = GetAttributeValue(propertiesElement,
                                                            "City",
                                                             VantageTrustProperties.City);
                        VantageTrustProperties.DeviceID = GetAttributeValue(propertiesElement,
                                                            "DeviceID",
                                                            VantageTrustProperties.DeviceID);
                        VantageTrustProperties.EMailAddress = GetAttributeValue(propertiesElement,
                                                            "EMailAddress",
                                                            VantageTrustProperties.EMailAddress);
                        VantageTrustProperties.LicenseData = GetAttributeValue(propertiesElement,
                                                            "LicenseData",
                                                            VantageTrustProperties.LicenseData);
                        VantageTrustProperties.PhoneNumber = GetAttributeValue(propertiesElement,
                                                            "PhoneNumber",
                                                            VantageTrustProperties.PhoneNumber);
                        VantageTrustProperties.PostalCode = GetAttributeValue(propertiesElement,
                                                            "PostalCode",
                                                            VantageTrustProperties.PostalCode);
                        VantageTrustProperties.PracticeLocation = GetAttributeValue(propertiesElement,
                                                            "PracticeLocation",
                                                            VantageTrustProperties.PracticeLocation);
                        VantageTrustProperties.PracticeName = GetAttributeValue(propertiesElement,
                                                            "PracticeName",
                                                            VantageTrustProperties.PracticeName);
                        VantageTrustProperties.PracticePassword = GetAttributeValue(propertiesElement,
                                                            "PracticePassword",
                                                            VantageTrustProperties.PracticePassword);
                        VantageTrustProperties.StateCountry = GetAttributeValue(propertiesElement,
                                                            "StateCountry",
                                                            VantageTrustProperties.StateCountry);
                        VantageTrustProperties.StreetAddress = GetAttributeValue(propertiesElement,
                                                            "StreetAddress",
                                                            VantageTrustProperties.StreetAddress);
                        // IsActive uses the bool overload. A missing or unparsable value keeps
                        // the passed current value.
                        VantageTrustProperties.IsActive = GetAttributeValue(propertiesElement,
                                                            "IsActive",
                                                            VantageTrustProperties.IsActive);

                    }
                }
            }
        }

        /// <summary>
        /// Load the current configuration from the file.
        /// </summary>
        public static void ReadConfiguration()
        {
            //Load the XML data
            XmlDocument doc

                = GetDocument(ConfigurationFilePath);
                        
            if(doc != null)
            {
                //Server Element
                XmlElement serverElement
                
                    = GetElement(doc.DocumentElement,
                                "PanServer");

                if(serverElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement
                    
                        = GetElement(serverElement, 
                                    "PanServerProperties");

                    if(propertiesElement != null)
                    {
                        // An empty default means a missing XMLVersion or GreenReady attribute
                        // gives an empty string, and the defaults flag is left unset for these
                        // two.
                        PanServerProperties.XMLVersion = GetAttributeValue(propertiesElement, "XMLVersion", "");
                        PanServerProperties.GreenReadyMode = GetAttributeValue(propertiesElement, "GreenReady", "");
                        // NetTimeout is never set by InitializeDefaultConfiguration. If the
                        // attribute is missing, it keeps the current static value, which is 0 on
                        // first use.
                        PanServerProperties.NetTimeout = GetAttributeValue(propertiesElement, "NetTimeout", PanServerProperties.NetTimeout);
                        PanServerProperties.PanName = GetAttributeValue(propertiesElement, "PanName", "");
                        PanServerProperties.AdapterName = GetAttributeValue(propertiesElement, "AdapterName", "");                                                
                        PanServerProperties.RemoteIP = GetAttributeValue(propertiesElement, "RemoteIP", "127.0.0.1");
                        // VantageInfo.DataPort is the fallback, the same value used in
                        // InitializeDefaultConfiguration.
                        PanServerProperties.RemotePort = GetAttributeValue(propertiesElement, "RemotePort", VantageInfo.DataPort);
                        // ServiceLevel is initialized to a single space, not an empty string. This
                        // makes the string overload treat it as a real default and write it back
                        // when the attribute is absent.
                        PanServerProperties.ServiceLevel = GetAttributeValue(propertiesElement, "ServiceLevel", PanServerProperties.ServiceLevel);

                        PanServerProperties.ExposureThreshold = GetAttributeValue(propertiesElement, "ExposureThreshold", PanServerProperties.ExposureThreshold);
                        PanServerProperties.CollimatorExposureThreshold = GetAttributeValue(propertiesElement, "CollimatorExposureThreshold", PanServerProperties.CollimatorExposureThreshold);
                        PanServerProperties.MarkerWidth = GetAttributeValue(propertiesElement, "MarkerWidth", PanServerProperties.MarkerWidth);
                        PanServerProperties.DigitalGain = GetAttributeValue(propertiesElement, "DigitalGain", PanServerProperties.DigitalGain);
                        PanServerProperties.BootUpDelay = GetAttributeValue(propertiesElement, "BootUpDelay", PanServerProperties.BootUpDelay);
                        PanServerProperties.TransferMode = GetAttributeValue(propertiesElement, "TransferMode", PanServerProperties.TransferMode);
                        PanServerProperties.CorrectionType = GetAttributeValue(propertiesElement, "CorrectionType", PanServerProperties.CorrectionType);
                    }
                }

                //TMJ Element
                XmlElement tmjElement

                    = GetElement(doc.DocumentElement,
                                "PanTMJ");

                if (tmjElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(tmjElement,
                                    "PanoramicTMJProperties");

                    if (propertiesElement != null)
                    {                        
                        // The TMJ fallbacks are literals equal to the TMJ default constants and
                        // the initialized values. A change to one should be made to all three.
                        PanoramicTMJProperties.TMJ1Offset = GetAttributeValue(propertiesElement, "TMJ1Offset", 1);
                        PanoramicTMJProperties.TMJ2Offset = GetAttributeValue(propertiesElement, "TMJ2Offset", 2328);
                        PanoramicTMJProperties.TMJLength = GetAttributeValue(propertiesElement, "TMJLength", 716);
                        PanoramicTMJProperties.TMJBoarder = GetAttributeValue(propertiesElement, "TMJBoarder", 60);
                        // 65535 is the largest value a ushort can hold. It is kept in an int
                        // property here.
                        PanoramicTMJProperties.TMJFiller = GetAttributeValue(propertiesElement, "TMJFiller", 65535);
                    }
                }

                //Ceph
                XmlElement cephElement

                    = GetElement(doc.DocumentElement,
                                "Ceph");

                if (cephElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(cephElement,
                                    "CephProperties");

                    if (propertiesElement != null)
                    {
                        // These reads use the int overload without a bound, so unparsable values
                        // fall back silently to the literals.
                        try
                        {
                            CephProperties.APPACutoff = GetAttributeValue(propertiesElement, "APPACutoff", 50);
                            CephProperties.LFCutoff = GetAttributeValue(propertiesElement, "LFCutoff", 100);
                            CephProperties.LRCutoff = GetAttributeValue(propertiesElement, "LRCutoff", 100);
                            CephProperties.BiasSize = GetAttributeValue(propertiesElement, "BiasSize", 12);
                            CephProperties.LineBias = GetAttributeValue(propertiesElement, "LineBias", 4);
                            CephProperties.CephCalMode = GetAttributeValue(propertiesElement, "CephCalMode", 0);
                        }
                        catch
                        { 
                        }
                    }
                }

                //Bytewing
                XmlElement bytewingElement

                    = GetElement(doc.DocumentElement,
                                "PanBytewing");

                if (bytewingElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(bytewingElement,
                                    "BytewingProperties");

                    if (propertiesElement != null)
                    {                        
                        // The fallback 430 is BytewingTopOffsetDefault. It differs from the 1300
                        // set by InitializeDefaultConfiguration, so a file that has the section
                        // but lacks this attribute gives 430.
                        PanoramicBytewingProperties.BytewingTopOffset = GetAttributeValue(propertiesElement, "BytewingTopOffset", 430);
                        PanoramicBytewingProperties.BytewingBottomOffset = GetAttributeValue(propertiesElement, "BytewingBottomOffset", 1300);
                    }
                }

                //Pedo
                XmlElement pedoElement

                    = GetElement(doc.DocumentElement,
                                "PanPedo");

                if (pedoElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(pedoElement,
                                    "PedoProperties");

                    if (propertiesElement != null)
                    {                        
                        PanoramicPedoProperties.PedoOffset = GetAttributeValue(propertiesElement, "PedoOffset", 19);
                        // The attribute names end in "Offset" (for example "EnPanLeftOffset"),
                        // while the property names do not.
                        PanoramicPedoProperties.EnPanLeft = GetAttributeValue(propertiesElement, "EnPanLeftOffset", 200);
                        PanoramicPedoProperties.StdPanLeft = GetAttributeValue(propertiesElement, "StdPanLeftOffset", 56);
                        PanoramicPedoProperties.BytewingLeft = GetAttributeValue(propertiesElement, "BytewingLeftOffset", 200);
                        PanoramicPedoProperties.BytewingTop = GetAttributeValue(propertiesElement, "BytewingTopOffset", 56);
                    }
                }

                //Communications  Element
                XmlElement communicationsElement

                    = GetElement(doc.DocumentElement,
                                "Communications");

                if (communicationsElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(communicationsElement,
                                    "PanCommProperties");

                    if (propertiesElement != null)
                    {
                        // With PingIntervalLowest at 0, any non-negative interval is accepted.
                        // Negative or unparsable values fall back to the current 1500.
                        PanCommProperties.PingInterval = GetAttributeValue(propertiesElement, "PingInterval", PanCommProperties.PingInterval, PanCommProperties.PingIntervalLowest);
                        // The scheme is stored as its integer value. Any integer of 0 or more is
                        // accepted and cast to the enum, even one that has no named member.
                        PanComm.CurrentScheme = (PanComm.AddressScheme)GetAttributeValue(propertiesElement, "CurrentScheme", (int)PanComm.CurrentScheme, 0);
                        PanCommProperties.RealTimeControllerAddress = GetAttributeValue(propertiesElement, "RealTimeControllerAddress", PanCommProperties.RealTimeControllerAddress);
                        PanCommProperties.ControlModuleAddress = GetAttributeValue(propertiesElement, "ControlModuleAddress", PanCommProperties.ControlModuleAddress);
                        PanCommProperties.SensorControllerAddress = GetAttributeValue(propertiesElement, "SensorControllerAddress", PanCommProperties.SensorControllerAddress);
                        PanCommProperties.RealTimePort = GetAttributeValue(propertiesElement, "RealTimePort", PanCommProperties.RealTimePort, 1);
                        PanCommProperties.ControlModulePort = GetAttributeValue(propertiesElement, "ControlModulePort", PanCommProperties.ControlModulePort, 1);
                        PanCommProperties.SensorControllerPort = GetAttributeValue(propertiesElement, "SensorControllerPort", PanCommProperties.SensorControllerPort, 1);
                    }
                }

                //Rtc  Element
                XmlElement rtcElement

                    = GetElement(doc.DocumentElement,
                                "Rtc");

                if(rtcElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement
                    
                        = GetElement(rtcElement,
                                    "CommRealTimeProperties");

                    if(propertiesElement != null)
                    {
                        // With a lower bound of 0, a stored interval of 0 is accepted.
                        CommRealTimeProperties.SignalOutInterval = GetAttributeValue(
                            propertiesElement, "SignalOutInterval",
                            CommRealTimeProperties.SignalOutInterval,
                            CommRealTimeProperties.SignalOutIntervalLowest);

                        CommRealTimeProperties.SignalInInterval = GetAttributeValue(
                            propertiesElement, "SignalInInterval",
                            CommRealTimeProperties.SignalInInterval,
                            CommRealTimeProperties.SignalInIntervalLowest);

                        CommRealTimeProperties.EventArgsListAllocations = GetAttributeValue(
                            propertiesElement, "EventArgsListAllocations",
                            CommRealTimeProperties.EventArgsListAllocations,
                            CommRealTimeProperties.EventArgsListAllocationsLowest);

                        // EventArgsListCapacity must be at least 2 and EventArgsListAllocations at
                        // least 1. Smaller values are replaced by the current defaults of 50 and
                        // 3.
                        CommRealTimeProperties.EventArgsListCapacity = GetAttributeValue(
                            propertiesElement, "EventArgsListCapacity",
                            CommRealTimeProperties.EventArgsListCapacity,
                            CommRealTimeProperties.EventArgsListCapacityLowest);

                        CommRealTimeProperties.MaxBadSignalCount = GetAttributeValue(
                            propertiesElement, "MaxBadSignalCount",
                            CommRealTimeProperties.MaxBadSignalCount,
                            CommRealTimeProperties.MaxBadSignalCountLowest);

                        CommRealTimeProperties.TerminateWaitInterval = GetAttributeValue(
                            propertiesElement, "TerminateWaitInterval",
                            CommRealTimeProperties.TerminateWaitInterval,
                            CommRealTimeProperties.TerminateWaitIntervalLowest);
                    }

                    //Properties Element
                    propertiesElement

                        = GetElement(rtcElement,
                                    "CommRealTimeSocketProperties");

                    if (propertiesElement != null)
                    {
                        // Buffer sizes below 1024 and connect timeouts below 1000 fall back to
                        // 2048 and 10000.
                        CommRealTimeSocketProperties.ReceiveBufferSize = GetAttributeValue(
                            propertiesElement, "ReceiveBufferSize",
                            CommRealTimeSocketProperties.ReceiveBufferSize,
                            CommRealTimeSocketProperties.ReceiveBufferSizeLowest);

                        CommRealTimeSocketProperties.ReceiveTimeout = GetAttributeValue(
                            propertiesElement, "ReceiveTimeout",
                            CommRealTimeSocketProperties.ReceiveTimeout,
                            CommRealTimeSocketProperties.ReceiveTimeoutLowest);

                        CommRealTimeSocketProperties.RecycleInterval = GetAttributeValue(
                            propertiesElement, "RecycleInterval",
                            CommRealTimeSocketProperties.RecycleInterval,
                            CommRealTimeSocketProperties.RecycleIntervalLowest);

                        CommRealTimeSocketProperties.SendBufferSize = GetAttributeValue(
                            propertiesElement, "SendBufferSize",
                            CommRealTimeSocketProperties.SendBufferSize,
                            CommRealTimeSocketProperties.SendBufferSizeLowest);

                        CommRealTimeSocketProperties.ConnectTimeout = GetAttributeValue(
                            propertiesElement, "ConnectTimeout",
                            CommRealTimeSocketProperties.ConnectTimeout,
                            CommRealTimeSocketProperties.ConnectTimeoutLowest);

                        CommRealTimeSocketProperties.CheckAddressCount = GetAttributeValue(
                            propertiesElement, "CheckAddressCount",
                            CommRealTimeSocketProperties.CheckAddressCount,
                            CommRealTimeSocketProperties.CheckAddressCountLowest);
                    }

                    //RealTimeScanProfilesProperties Element
                    propertiesElement

                        = GetElement(rtcElement,
                                    "RealTimeScanProfilesProperties");

                    if (propertiesElement != null)
                    {
                        // The float reads catch their own errors, so this catch sees only
                        // exceptions thrown before or outside the parse itself.
                        try
                        {
                            RealTimeScanProfilesProperties.Factor1 = GetAttributeValue(
                                propertiesElement, "Factor1",
                                RealTimeScanProfilesProperties.Factor1);

                            RealTimeScanProfilesProperties.Factor2 = GetAttributeValue(
                                propertiesElement, "Factor2",
                                RealTimeScanProfilesProperties.Factor2);

                            RealTimeScanProfilesProperties.Factor3 = GetAttributeValue(
                                propertiesElement, "Factor3",
                                RealTimeScanProfilesProperties.Factor3);

                            RealTimeScanProfilesProperties.Factor4 = GetAttributeValue(
                                propertiesElement, "Factor4",
                                RealTimeScanProfilesProperties.Factor4);

                            RealTimeScanProfilesProperties.Factor5 = GetAttributeValue(
                                propertiesElement, "Factor5",
                                RealTimeScanProfilesProperties.Factor5);

                            RealTimeScanProfilesProperties.Factor6 = GetAttributeValue(
                                propertiesElement, "Factor6",
                                RealTimeScanProfilesProperties.Factor6);
                        }
                        catch
                        {
                        }
                    }
                }

                //Cm Element
                XmlElement cmElement

                    = GetElement(doc.DocumentElement,
                                "Cm");

                if (cmElement != null)
                {
                    //CommControlModule Element
                    XmlElement propertiesElement

                        = GetElement(cmElement,
                                    "CommControlModuleProperties");

                    if (propertiesElement != null)
                    {
                        CommControlModuleProperties.MessageOutInterval = GetAttributeValue(
                            propertiesElement, "MessageOutInterval",
                            CommControlModuleProperties.MessageOutInterval,
                            CommControlModuleProperties.MessageOutIntervalLowest);

                        CommControlModuleProperties.MessageInInterval = GetAttributeValue(
                            propertiesElement, "MessageInInterval",
                            CommControlModuleProperties.MessageInInterval,
                            CommControlModuleProperties.MessageInIntervalLowest);

                        CommControlModuleProperties.TerminateWaitInterval = GetAttributeValue(
                            propertiesElement, "TerminateWaitInterval",
                            CommControlModuleProperties.TerminateWaitInterval,
                            CommControlModuleProperties.TerminateWaitIntervalLowest);

                        CommControlModuleProperties.EventArgsListAllocations = GetAttributeValue(
                            propertiesElement, "EventArgsListAllocations",
                            CommControlModuleProperties.EventArgsListAllocations,
                            CommControlModuleProperties.EventArgsListAllocationsLowest);

                        CommControlModuleProperties.EventArgsListCapacity = GetAttributeValue(
                            propertiesElement, "EventArgsListCapacity",
                            CommControlModuleProperties.EventArgsListCapacity,
                            CommControlModuleProperties.EventArgsListCapacityLowest);

                        CommControlModuleProperties.PreviewBlockWidth = GetAttributeValue(
                            propertiesElement, "PreviewBlockWidth",
                            CommControlModuleProperties.PreviewBlockWidth,
                            CommControlModuleProperties.PreviewBlockWidthLowest);

                        CommControlModuleProperties.FinalPreviewBlockWidth = GetAttributeValue(
                            propertiesElement, "FinalPreviewBlockWidth",
                            CommControlModuleProperties.FinalPreviewBlockWidth,
                            CommControlModuleProperties.FinalPreviewBlockWidthLowest);
                    }
                }

                //Sc  Element
                XmlElement scElement

                    = GetElement(doc.DocumentElement,
                                "Sc");

                if (scElement != null)
                {
                    //Properties Element
                    XmlElement propertiesElement

                        = GetElement(scElement,
                                    "CommSensorProperties");

                    if (propertiesElement != null)
                    {
                        CommSensorProperties.CommandQueueCheckInterval = GetAttributeValue(
                            propertiesElement, "CommandQueueCheckInterval",
                            CommSensorProperties.CommandQueueCheckInterval,
                            CommSensorProperties.CommandQueueCheckIntervalLowest);

                        CommSensorProperties.TerminateWaitInterval = GetAttributeValue(
                            propertiesElement, "TerminateWaitInterval",
                            CommSensorProperties.TerminateWaitInterval,
                            CommSensorProperties.TerminateWaitIntervalLowest);

                        CommSensorProperties.EventArgsListAllocations = GetAttributeValue(
                            propertiesElement, "EventArgsListAllocations",
                            CommSensorProperties.EventArgsListAllocations,
                            CommSensorProperties.EventArgsListAllocationsLowest);

                        CommSensorProperties.EventArgsListCapacity = GetAttributeValue(
                            propertiesElement, "EventArgsListCapacity",
                            CommSensorProperties.EventArgsListCapacity,
                            CommSensorProperties.EventArgsListCapacityLowest);
                    }
                }

                //Stm  Element
                XmlElement stmElement

                    = GetElement(doc.DocumentElement,
                                "Stm");

                if (stmElement != null)
                {
                    //StmProperties Element
                    XmlElement propertiesElement

                        = GetElement(stmElement, 
                                    "StmProperties");

                    if (propertiesElement != null)
                    {
                        StmProperties.TerminateAttemptInterval = GetAttributeValue(
                            propertiesElement, "TerminateAttemptInterval",
                            StmProperties.TerminateAttemptInterval,
                            StmProperties.TerminateAttemptIntervalLowest);

                        StmProperties.TerminateWaitInterval = GetAttributeValue(
                            propertiesElement, "TerminateWaitInterval",
                            StmProperties.TerminateWaitInterval,
                            StmProperties.TerminateWaitIntervalLowest);

                        // RequiredWorkerThreads must be at least 20. A stored value of 10 falls
                        // back to the initialized 100.
                        StmProperties.RequiredWorkerThreads = GetAttributeValue(
                            propertiesElement, "RequiredWorkerThreads",
                            StmProperties.RequiredWorkerThreads,
                            StmProperties.RequiredWorkerThreadsLowest);
                    }

                    //StmBaseConnectorProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmBaseConnectorProperties");

                    if (propertiesElement != null)
                    {
                        StmBaseConnectorProperties.SignalInWaitInterval = GetAttributeValue(
                            propertiesElement, "SignalInWaitInterval",
                            StmBaseConnectorProperties.SignalInWaitInterval,
                            StmBaseConnectorProperties.SignalInWaitIntervalLowest);

                        // SignalQueueLimit must be at least 2, so the smallest accepted value is
                        // 2.
                        StmBaseConnectorProperties.SignalQueueLimit = GetAttributeValue(
                            propertiesElement, "SignalQueueLimit",
                            StmBaseConnectorProperties.SignalQueueLimit,
                            StmBaseConnectorProperties.SignalQueueLimitLowest);
                    }

                    //StmBaseStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmBaseStateProperties");

                    if (propertiesElement != null)
                    {
                        StmBaseStateProperties.EventArgsListAllocations = GetAttributeValue(
                            propertiesElement, "EventArgsListAllocations",
                            StmBaseStateProperties.EventArgsListAllocations,
                            StmBaseStateProperties.EventArgsListAllocationsLowest);

                        StmBaseStateProperties.EventArgsListCapacity = GetAttributeValue(
                            propertiesElement, "EventArgsListCapacity",
                            StmBaseStateProperties.EventArgsListCapacity,
                            StmBaseStateProperties.EventArgsListCapacityLowest);
                    }

                    //StmTerminatingStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmTerminatingStateProperties");

                    if (propertiesElement != null)
                    {
                        StmTerminatingStateProperties.StateTimeout = GetAttributeValue(
                            propertiesElement, "StateTimeout",
                            StmTerminatingStateProperties.StateTimeout,
                            StmTerminatingStateProperties.StateTimeoutLowest);
                    }

                    //StmSafeStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmSafeStateProperties");

                    if (propertiesElement != null)
                    {
                        StmSafeStateProperties.SensorMaxIncorrectStates = GetAttributeValue(
                            propertiesElement, "SensorMaxIncorrectStates",
                            StmSafeStateProperties.SensorMaxIncorrectStates,
                            StmSafeStateProperties.SensorMaxIncorrectStatesLowest);

                        StmSafeStateProperties.SensorMaxResetAttempts = GetAttributeValue(
                            propertiesElement, "SensorMaxResetAttempts",
                            StmSafeStateProperties.SensorMaxResetAttempts,
                            StmSafeStateProperties.SensorMaxResetAttemptsLowest);

                        StmSafeStateProperties.SensorResetTimeout = GetAttributeValue(
                            propertiesElement, "SensorResetTimeout",
                            StmSafeStateProperties.SensorResetTimeout,
                            StmSafeStateProperties.SensorResetTimeoutLowest);

                        // SafeAttemptsDefault acts as the lower bound here. Any stored value below
                        // 30 is rejected in favour of the current value.
                        StmSafeStateProperties.SafeMaxAttempts = GetAttributeValue(
                            propertiesElement, "SafeMaxAttempts",
                            StmSafeStateProperties.SafeMaxAttempts,
                            StmSafeStateProperties.SafeAttemptsDefault);

                        // OfflineAttamptsDefault, which is 0, is the lower bound here, so any
                        // non-negative count is accepted.
                        StmSafeStateProperties.OfflineMaxAttempts = GetAttributeValue(
                            propertiesElement, "OfflineMaxAttempts",
                            StmSafeStateProperties.OfflineMaxAttempts,
                            StmSafeStateProperties.OfflineAttamptsDefault);
                    }

                    //StmAcquisitionMotionToReadyStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmAcquisitionMotionToReadyStateProperties");

                    if (propertiesElement != null)
                    {
                        StmAcquisitionMotionToReadyStateProperties.SensorPreparationTimeout = GetAttributeValue(
                            propertiesElement, "SensorPreparationTimeout",
                            StmAcquisitionMotionToReadyStateProperties.SensorPreparationTimeout,
                            StmAcquisitionMotionToReadyStateProperties.SensorPreparationTimeoutLowest);
                    }

                    //StmAcquisitionCancelMotionToReadyStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmAcquisitionCancelMotionToReadyStateProperties");

                    if (propertiesElement != null)
                    {
                        StmAcquisitionCancelMotionToReadyStateProperties.SensorCaptureTimeout = GetAttributeValue(
                            propertiesElement, "SensorCaptureTimeout",
                            StmAcquisitionCancelMotionToReadyStateProperties.SensorCaptureTimeout,
                            StmAcquisitionCancelMotionToReadyStateProperties.SensorCaptureTimeoutLowest);
                    }

                    //StmAcquisitionReadyStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmAcquisitionReadyStateProperties");

                    if (propertiesElement != null)
                    {
                        StmAcquisitionReadyStateProperties.StateTimeout = GetAttributeValue(
                            propertiesElement, "StateTimeout",
                            StmAcquisitionReadyStateProperties.StateTimeout,
                            StmAcquisitionReadyStateProperties.StateTimeoutLowest);
                    }

                    //StmAcquisitionStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmAcquisitionStateProperties");

                    if (propertiesElement != null)
                    {
                        StmAcquisitionStateProperties.RealTimeMaxIncorrectStates = GetAttributeValue(
                            propertiesElement, "RealTimeMaxIncorrectStates",
                            StmAcquisitionStateProperties.RealTimeMaxIncorrectStates,
                            StmAcquisitionStateProperties.RealTimeMaxIncorrectStatesLowest);

                        StmAcquisitionStateProperties.SensorMaxIncorrectStates = GetAttributeValue(
                            propertiesElement, "SensorMaxIncorrectStates",
                            StmAcquisitionStateProperties.SensorMaxIncorrectStates,
                            StmAcquisitionStateProperties.SensorMaxIncorrectStatesLowest);

                        StmAcquisitionStateProperties.SensorClosingTimeout = GetAttributeValue(
                            propertiesElement, "SensorClosingTimeout",
                            StmAcquisitionStateProperties.SensorClosingTimeout,
                            StmAcquisitionStateProperties.SensorClosingTimeoutLowest);
                    }

                    //StmAcquisitionImageRetransmitStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmAcquisitionImageRetransmitStateProperties");

                    if (propertiesElement != null)
                    {
                        StmAcquisitionImageRetransmitStateProperties.SensorImageAcquiredTimeout = GetAttributeValue(
                            propertiesElement, "SensorImageAcquiredTimeout",
                            StmAcquisitionImageRetransmitStateProperties.SensorImageAcquiredTimeout,
                            StmAcquisitionImageRetransmitStateProperties.SensorImageAcquiredTimeoutLowest);
                    }

                    //StmTestReadyStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmTestReadyStateProperties");

                    if (propertiesElement != null)
                    {
                        StmTestReadyStateProperties.StateTimeout = GetAttributeValue(
                            propertiesElement, "StateTimeout",
                            StmTestReadyStateProperties.StateTimeout,
                            StmTestReadyStateProperties.StateTimeoutLowest);
                    }

                    //StmTestStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmTestStateProperties");

                    if (propertiesElement != null)
                    {
                        StmTestStateProperties.RealTimeMaxIncorrectStates = GetAttributeValue(
                            propertiesElement, "RealTimeMaxIncorrectStates",
                            StmTestStateProperties.RealTimeMaxIncorrectStates,
                            StmTestStateProperties.RealTimeMaxIncorrectStatesLowest);
                    }

                    //StmDevelopmentTestStateProperties Element
                    propertiesElement

                        = GetElement(stmElement,
                                    "StmDevelopmentTestStateProperties");

                    if (propertiesElement != null)
                    {
                        // These ports fall back to the Default constants (COM7, COM11, COM12), not
                        // to the COM3, COM5 and COM6 set by InitializeDefaultConfiguration. A file
                        // that has the section but lacks these attributes therefore uses the
                        // constants.
                        StmDevelopmentTestStateProperties.ComPortNumber = GetAttributeValue(
                            propertiesElement, "ComPortNumber",
                            StmDevelopmentTestStateProperties.ComPortNumberDefault);

                        StmDevelopmentTestStateProperties.ComTXPortNumber = GetAttributeValue(
                            propertiesElement, "ComTXPortNumber",
                            StmDevelopmentTestStateProperties.ComTXPortNumberDefault);

                        StmDevelopmentTestStateProperties.ComRXPortNumber = GetAttributeValue(
                            propertiesElement, "ComRXPortNumber",
                            StmDevelopmentTestStateProperties.ComRXPortNumberDefault);

                        // Development test timeouts have raised lower bounds. ExposureTimeout must
                        // be at least 5000 and ColumnMotionTimeout at least 15000. Smaller stored
                        // values fall back to the current values.
                        StmDevelopmentTestStateProperties.ExposureTimeout = GetAttributeValue(
                            propertiesElement, "ExposureTimeout",
                            StmDevelopmentTestStateProperties.ExposureTimeout,
                            StmDevelopmentTestStateProperties.ExposureTimeoutLowest);

                        StmDevelopmentTestStateProperties.ColumnMotionTimeout = GetAttributeValue(
                            propertiesElement, "ColumnMotionTimeout", 
                            StmDevelopmentTestStateProperties.ColumnMotionTimeout,
                            StmDevelopmentTestStateProperties.ColumnMotionTimeoutLowest);

                        StmDevelopmentTestStateProperties.WandsMotionTimeout = GetAttributeValue(
                            propertiesElement, "WandsMotionTimeout", 
                            StmDevelopmentTestStateProperties.WandsMotionTimeout,
                            StmDevelopmentTestStateProperties.WandsMotionTimeoutLowest);

                        StmDevelopmentTestStateProperties.LaserSwitchTimeout = GetAttributeValue(
                            propertiesElement, "LaserSwitchTimeout", 
                            StmDevelopmentTestStateProperties.LaserSwitchTimeout,
                            StmDevelopmentTestStateProperties.LaserSwitchTimeoutLowest);

                        StmDevelopmentTestStateProperties.OperationDelayInterval = GetAttributeValue(
                            propertiesElement, "OperationDelayInterval", 
                            StmDevelopmentTestStateProperties.OperationDelayInterval,
                            StmDevelopmentTestStateProperties.OperationDelayIntervalLowest);

                        // With the bool overload, a missing or unparsable flag keeps its current
                        // value.
                        StmDevelopmentTestStateProperties.SensorTestRequired = GetAttributeValue(
                            propertiesElement, "SensorTestRequired", 
                            StmDevelopmentTestStateProperties.SensorTestRequired);

                        StmDevelopmentTestStateProperties.RtcErrorIgnored = GetAttributeValue(
                            propertiesElement, "RtcErrorIgnored", 
                            StmDevelopmentTestStateProperties.RtcErrorIgnored);

                        StmDevelopmentTestStateProperties.PositionErrorIgnored = GetAttributeValue(
                            propertiesElement, "PositionErrorIgnored", 
                            StmDevelopmentTestStateProperties.PositionErrorIgnored);

                        StmDevelopmentTestStateProperties.ImageErrorsIgnored = GetAttributeValue(
                            propertiesElement, "ImageErrorsIgnored", 
                            StmDevelopmentTestStateProperties.ImageErrorsIgnored);

                        StmDevelopmentTestStateProperties.MaxCycleCount = GetAttributeValue(
                            propertiesElement, "MaxCycleCount",
                            StmDevelopmentTestStateProperties.MaxCycleCount,
                            StmDevelopmentTestStateProperties.MaxCycleCountLowest);

                        // ImageWaitTimeoutLowest equals the initialized 6000, so only 6000 or more
                        // is accepted.
                        StmDevelopmentTestStateProperties.ImageWaitTimeout = GetAttributeValue(
                            propertiesElement, "ImageWaitTimeout", 
                            StmDevelopmentTestStateProperties.ImageWaitTimeout,
                            StmDevelopmentTestStateProperties.ImageWaitTimeoutLowest);
                    }
                }

                //Maintenance Element
                XmlElement maintenanceElement

                    = GetElement(doc.DocumentElement,
                                "Maintenance");

                if(maintenanceElement != null)
                {
                    //StmServiceProceduresProperties Element
                    XmlElement propertiesElement

                        = GetElement(maintenanceElement, 
                                    "StmServiceProceduresProperties");

                    if (propertiesElement != null)
                    {
                        StmServiceProceduresProperties.WaitExposureTimeout = GetAttributeValue(
                            propertiesElement, "WaitExposureTimeout",
                            StmServiceProceduresProperties.WaitExposureTimeout,
                            StmServiceProceduresProperties.WaitExposureTimeoutLowest);
                    }

                    //CollimatorCal Calibration  Element
                    propertiesElement

                        = GetElement(maintenanceElement,
                                    "CollimatorCalibrationProperties");

                    if (propertiesElement != null)
                    { 
                        // The bounds are inclusive at 0, so a rate of 0 is accepted while negative
                        // rates fall back.
                        CollimatorCalibrationProperties.ScanRate = GetAttributeValue(
                            propertiesElement, "ScanRate",
                            CollimatorCalibrationProperties.ScanRate, CollimatorCalibrationProperties.ScanRateLowest);

                        CollimatorCalibrationProperties.TDIRate = GetAttributeValue(
                            propertiesElement, "TDIRate",
                            CollimatorCalibrationProperties.TDIRate, CollimatorCalibrationProperties.TDIRateLowest);

                        CollimatorCalibrationProperties.StartOffset = GetAttributeValue(propertiesElement, 
                            "StartOffset", CollimatorCalibrationProperties.StartOffset);

                        // The offsets have no bounds and may be negative.
                        // InitializeDefaultConfiguration sets ZeroOffset to -60.
                        CollimatorCalibrationProperties.ZeroOffset = GetAttributeValue(propertiesElement,
                            "ZeroOffset", CollimatorCalibrationProperties.ZeroOffset);

                        CollimatorCalibrationProperties.SearchOffsetCeph = GetAttributeValue(propertiesElement,
                            "SearchOffsetCeph", CollimatorCalibrationProperties.SearchOffsetCeph);

                        CollimatorCalibrationProperties.BottomBladeCeph = GetAttributeValue(propertiesElement,
                            "BottomBladeCeph", CollimatorCalibrationProperties.BottomBladeCeph);                        

                        CollimatorCalibrationProperties.ZeroOffsetCeph = GetAttributeValue(propertiesElement,
                            "ZeroOffsetCeph", CollimatorCalibrationProperties.ZeroOffsetCeph);

                        CollimatorCalibrationProperties.ZeroOffsetCephCArm = GetAttributeValue(propertiesElement,
                            "ZeroOffsetCephCArm", CollimatorCalibrationProperties.ZeroOffsetCephCArm);

                        CollimatorCalibrationProperties.ZeroOffsetCephTransit = GetAttributeValue(propertiesElement,
                            "ZeroOffsetCephTransit", CollimatorCalibrationProperties.ZeroOffsetCephTransit);

                        CollimatorCalibrationProperties.ZeroOffsetCeph2 = GetAttributeValue(propertiesElement,
                            "ZeroOffsetCeph2", CollimatorCalibrationProperties.ZeroOffsetCeph2);

                        CollimatorCalibrationProperties.ZeroOffsetCeph3 = GetAttributeValue(propertiesElement,
                            "ZeroOffsetCeph3", CollimatorCalibrationProperties.ZeroOffsetCeph3);

                        // EnableZeroOffset goes through the bool overload, so a missing or
                        // unparsable value keeps the current one.
                        CollimatorCalibrationProperties.EnableZeroOffset = GetAttributeValue(propertiesElement,
                            "EnableZeroOffset", CollimatorCalibrationProperties.EnableZeroOffset);

                        CollimatorCalibrationProperties.CollimatorWidth = GetAttributeValue(propertiesElement,
                            "CollimatorWidth", CollimatorCalibrationProperties.CollimatorWidth);                        

                        CollimatorCalibrationProperties.MaxSlope = GetAttributeValue(propertiesElement,
                            "MaxSlope", CollimatorCalibrationProperties.MaxSlope);

                        CollimatorCalibrationProperties.MaxNoiseLevel = GetAttributeValue(propertiesElement,
                            "MaxNoiseLevel", CollimatorCalibrationProperties.MaxNoiseLevel);

                        CollimatorCalibrationProperties.MaxExpLevel = GetAttributeValue(propertiesElement,
                            "MaxExpLevel", CollimatorCalibrationProperties.MaxExpLevel);

                        CollimatorCalibrationProperties.MinExpLevel = GetAttributeValue(propertiesElement,
                            "MinExpLevel", CollimatorCalibrationProperties.MinExpLevel);
                    }

                    //Table Alignment  Element
                    propertiesElement

                        = GetElement(maintenanceElement,
                                    "TableAlignmentProperties");

                    if (propertiesElement != null)
                    {
                        // The file holds the skew as an integer in ten-thousandths. For example,
                        // the fallback 25 becomes 25 / 10000.0 = 0.0025. To match the 0.003 set by
                        // InitializeDefaultConfiguration, the file would need the value 30.
                        TableAlignmentProperties.TableYSkewFactor = GetAttributeValue(propertiesElement,
                            "TableYSkewFactor", TableAlignmentProperties.TableYSkewFactorDefault) / 10000.0;

                        // The integer read from the file is cast to ushort without range checking.
                        // C# casts are unchecked by default, so out-of-range values wrap: 65536
                        // becomes 0 and -1 becomes 65535. The same applies to TableXZoomTolarance
                        // below.
                        TableAlignmentProperties.TableXNominalZoom = (ushort)GetAttributeValue(propertiesElement,
                            "TableXNominalZoom", TableAlignmentProperties.TableXNominalZoomDefault);

                        TableAlignmentProperties.TableXZoomTolarance = (ushort)GetAttributeValue(propertiesElement,
                            "TableXZoomTolarance", TableAlignmentProperties.TableXZoomTolaranceDefault);

                        // The file holds the resolution in thousandths. The fallback 400 becomes
                        // 0.4, and the 0.45 set by InitializeDefaultConfiguration corresponds to a
                        // stored value of 450.
                        TableAlignmentProperties.TableXResolution = (double)GetAttributeValue(propertiesElement,
                            "TableXResolution", TableAlignmentProperties.TableXResolutionDefault) / 1000.0;

                        // The stored value is also in thousandths, so the fallback 20 becomes
                        // 0.02. This matches the 0.02 set by InitializeDefaultConfiguration.
                        TableAlignmentProperties.TableYTolarance = (double)GetAttributeValue(propertiesElement,
                            "TableYResolution", TableAlignmentProperties.TableYResolutionDefault) / 1000.0;

                        // Neither CuspidPotMin nor CuspidPotMax has a lower bound. A missing or
                        // unparsable value falls back to 487 or 537, and the fallback is not
                        // written back into the document.
                        TableAlignmentProperties.CuspidPotMin = GetAttributeValue(propertiesElement,
                            "CuspidPotMin", TableAlignmentProperties.CuspidPotMinDefault);
                        TableAlignmentProperties.CuspidPotMax = GetAttributeValue(propertiesElement,
                            "CuspidPotMax", TableAlignmentProperties.CuspidPotMaxDefault);
                    }
                }                
            }
        }

        /// <summary>
        /// Get the ConfigurationFile if it is valid.  Otherwise return null and
        /// set field IsDefaultConfiguration to true.
        /// </summary>
        /// <param name="fileName">File path</param>
        /// <returns>A valid XmlDocument object or null.</returns>
        private static XmlDocument GetDocument(string fileName)
        {
            try
            {
                //load the XML document from the file.
                XmlDocument document = new XmlDocument();
                // Clearing the resolver stops the load from fetching any DTD or external entity
                // the file refers to, so only the file itself is read.
                document.XmlResolver = null;

                try
                {
                    // A missing file throws FileNotFoundException here, not XmlException. That
                    // skips the inner catch and reaches the outer one, which returns null. This is
                    // why WriteVTConfiguration creates its file before loading it.
                    document.Load(fileName);

                    // A well-formed document with a different root element is discarded. It is
                    // then handled the same as an empty document, and a fresh "Panoramic" root is
                    // created below.
                    if (document.DocumentElement.Name != "Panoramic")
                    {
                        // Only the root element is removed. Any declaration or comments already in
                        // the document stay and are reused.
                        document.RemoveChild(document.DocumentElement);
                    }
                }
                catch (XmlException)
                {

                }
                
                //if document is still empty, create the root element.
                if (document.DocumentElement == null)
                {
                    //mark defaults
                    IsDefaultConfiguration = true;

                    document.AppendChild(document.CreateElement("Panoramic"));

                }

                // For a freshly created document, FirstChild is the new root, so a UTF-8
                // declaration is added in front of it. A document loaded with its own declaration
                // keeps that declaration unchanged.
                if (document.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
                {
                    document.PrependChild(
                        document.CreateXmlDeclaration("1.0", "UTF-8", null));
                }

                return document;
            }
            catch
            {
                IsDefaultConfiguration = true;
                return null;
            }
        }

        /// <summary>
        /// Get the element with the specified element name.
        /// </summary>
        /// <param name="parent">Parent element</param>
        /// <param name="elementName">Element name</param>
        /// <returns>XmlElement object</returns>
        private static XmlElement GetElement(XmlElement parent, string elementName)
        {
            // The element name is used as a relative XPath expression, so only a direct child with
            // exactly that name matches. Names must be valid XPath names.
            XmlElement element
                = (XmlElement)parent.SelectSingleNode(elementName);

            // A missing child is created and attached, so later SetAttribute calls have somewhere
            // to store their values. Because of this, WriteConfiguration adds any section that is
            // absent from the file before it saves.
            if (element == null)
            {
                // OwnerDocument is null only for a node that has no document. Every element passed
                // in here comes from a loaded or created document.
                if (parent.OwnerDocument != null)
                {
                    element 
                        = parent.OwnerDocument.CreateElement(elementName);

                    try
                    {
                        parent.AppendChild(element);
                    }
                    catch
                    { 
                    }
                }

                //mark defaults
                IsDefaultConfiguration = true;
            }

            // When the parent has no owner document, null is returned. Every caller checks for
            // null before reading attributes.
            return element;
        }

        /// <summary>
        /// Get the attribute of the element of element name and attribute name.
        /// </summary>
        /// <param name="element"> Element</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>String type of attribute value</returns>
        private static string GetAttributeValue(XmlElement element,
                                                string attributeName,
                                                string defaultValue)
        {
            string attributeValue
                = element.GetAttribute(attributeName);

            // The length checks mean defaultValue must not be null. Every caller passes a literal
            // or a property that InitializeDefaultConfiguration has set to a non-null string.
            if (defaultValue.Length > 0
                && attributeValue.Length == 0)
            {
                try
                {
                    element.SetAttribute(attributeName, defaultValue);
                }
                catch
                {
                }

                //mark defaults
                IsDefaultConfiguration = true;

                return defaultValue;
            }

            return attributeValue;
        }

        /// <summary>
        /// Get the attribute of the element of element name and attribute name.
        /// </summary>
        /// <param name="element"> Element</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Int32 type of attribute value</returns>
        private static int GetAttributeValue(XmlElement element, 
                                                string attributeName, 
                                                int defaultValue)
        {
            int value;

            try
            {
                // GetAttribute returns an empty string for a missing attribute. int.Parse then
                // throws, and that exception is what routes a missing value to the default. Values
                // outside the int range also throw and fall back.
                value = int.Parse(element.GetAttribute(attributeName));
            }
            catch
            {
                //mark defaults
                IsDefaultConfiguration = true;

                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Get the attribute of the element of element name and attribute name.
        /// </summary>
        /// <param name="element"> Element</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Single type of attribute value</returns>
        private static float GetAttributeValue(XmlElement element,
                                            string attributeName,
                                            float defaultValue)
        {
            float value;

            try
            {
                // float.Parse uses the invariant culture, and so does the "F10" text written
                // back below. The file therefore reads the same whatever the machine culture.
                value = float.Parse(element.GetAttribute(attributeName), CultureInfo.InvariantCulture);
            }
            catch
            {
                try
                {
                    // "F10" gives fixed notation with ten decimals. For example, -0.00407f is
                    // written as roughly -0.0040700000, with the tail digits coming from float
                    // precision.
                    element.SetAttribute(attributeName, defaultValue.ToString("F10", CultureInfo.InvariantCulture));
                }
                catch
                {
                }

                //mark defaults
                IsDefaultConfiguration = true;

                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Get the int type attribute of the element of element 
        /// name and attribute name.
        /// </summary>
        /// <param name="element"> Element</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="defaultValue">Default value</param>
        /// <param name="valueLowest">The lower bound of the attribute value</param>
        /// <returns>Int type of attribute value</returns>
        private static int GetAttributeValue(XmlElement element,
                                            string attributeName,
                                            int defaultValue,
                                            int valueLowest)
        {
            try
            {
                int value = int.Parse(element.GetAttribute(attributeName));

                // The bound is inclusive: a value equal to valueLowest is accepted. Nothing limits
                // the upper end.
                if (value >= valueLowest)
                {
                    return value;
                }
            }
            catch
            {
            }

            // The default is written into the element so that a later save of this same document
            // would store it. ReadConfiguration itself never saves, so the file on disk keeps its
            // old contents.
            try
            {
                element.SetAttribute(attributeName, defaultValue.ToString());
            }
            catch
            {
            }

            //mark defaults
            IsDefaultConfiguration = true;

            return defaultValue;
        }

        /// <summary>
        /// Get the decimal type attribute of the element of element 
        /// name and attribute name.
        /// </summary>
        /// <param name="element"> Element</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="defaultValue">Default value</param>
        /// <param name="valueLowest">The lower bound of the attribute value</param>
        /// <returns>Decimal type of attribute value</returns>
        private static decimal GetAttributeValue(XmlElement element,
                                    string attributeName,
                                    decimal defaultValue,
                                    decimal valueLowest)
        {
            try
            {
                // decimal.Parse uses the invariant culture, so a period is the decimal separator
                // whatever the machine culture.
                decimal value = decimal.Parse(element.GetAttribute(attributeName), CultureInfo.InvariantCulture);

                if (value >= valueLowest)
                {
                    return value;
                }
            }
            catch
            {
            }

            try
            {
                // decimal.ToString also uses the invariant culture, so the value written back uses
                // the same separator that Parse expects.
                element.SetAttribute(attributeName, defaultValue.ToString(CultureInfo.InvariantCulture));
            }
            catch
            {
            }

            //mark defaults
            IsDefaultConfiguration = true;

            return defaultValue;
        }

        /// <summary>
        /// Get the bool type of attribute value of the element 
        /// with the specified element name and attribute name.
        /// </summary>
        /// <param name="element">Element object</param>
        /// <param name="attributeName">Attribute Name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Boolean type of attribute value</returns>
        private static bool GetAttributeValue(XmlElement element,
                                            string attributeName,
                                            bool defaultValue)
        {
            try
            {
                string tempValue = element.GetAttribute(attributeName);
                if (tempValue != "")
                    return bool.Parse(tempValue);
            }
            catch
            {
            }

            try
            {
                element.SetAttribute(attributeName, defaultValue.ToString());
            }
            catch
            {
            }

            //mark defaults
            IsDefaultConfiguration = true;

            return defaultValue;
        }

        /// <summary>
        /// Set when any configuration value had to fall back to its default.
        /// </summary>
        private static bool IsDefaultConfiguration = false;

        #endregion

        /// <summary>
        /// Class with constant variables for Panoramic server configuration parameters.
        /// </summary>
        public static class PanServerProperties
        {
            /// <summary>
            /// Version of the XML configuration.
            /// </summary>
            public static string XMLVersion { get; set; }

            /// <summary>
            /// Green ready mode setting.
            /// </summary>
            public static string GreenReadyMode { get; set; }

            /// <summary>
            /// Network timeout.
            /// </summary>
            public static int NetTimeout { get; set; }

            /// <summary>
            /// Name of the panoramic unit.
            /// </summary>
            public static string PanName { get; set; }

            /// <summary>
            /// Name of the network adapter.
            /// </summary>
            public static string AdapterName { get; set; }

            /// <summary>
            /// Remote port of the panoramic server.
            /// </summary>
            public static int RemotePort { get; set; }

            /// <summary>
            /// Remote IP address of the panoramic server.
            /// </summary>
            public static string RemoteIP { get; set; }

            /// <summary>
            /// Service level.
            /// </summary>
            public static string ServiceLevel { get; set; }

            /// <summary>
            /// The method to compensate for Flat panel response.  Valid values
            /// are "OFFSET_NORMALIZATION", "NO_CORRECTION_SHADING" and "CORRECT"
            /// </summary>
            public static int CorrectionType { get; set; }

            /// <summary>
            /// Minimum Exposured mAs to move the scanner.
            /// </summary>
            public static int ExposureThreshold { get; set; }

            /// <summary>
            /// Minimum Exposured mAs to move the collimator during calibration.
            /// </summary>
            public static int CollimatorExposureThreshold { get; set; }

            /// <summary>
            /// Marker width to mark position on the saved image.
            /// </summary>
            public static int MarkerWidth { get; set; }

            /// <summary>
            /// Digital Gain applied to image before sent to client side.
            /// </summary>
            public static int DigitalGain { get; set; }

            /// <summary>
            /// Number of seconds to delay before returning READY command.
            /// </summary>
            public static int BootUpDelay { get; set; }


            /// <summary>
            /// 0 - Normal
            /// 1- Test
            /// 2 - Developer
            /// </summary>
            public static int TransferMode { get; set; }


        }

        /// <summary>
        /// Parallel port address and the data values that press the unit's keys, used by the
        /// production automation (life test).
        /// </summary>
        public static class PanoramicAutomationProperties
        {
            public static ushort ParallelPortDataAddress { get; set; } = 0x378;
            public static ushort ExposureSwitchOn { get; set; } = 0x01;
            public static ushort ColumnUpOn { get; set; } = 0x02;
            public static ushort ColumnDownOn { get; set; } = 0x04;
            public static ushort WandsOn { get; set; } = 0x08;
            public static ushort LasersOn { get; set; } = 0x10;
            public static ushort ColumnHome1On { get; set; } = 0x20;
            public static ushort ColumnHome2On { get; set; } = 0x40;
            public static ushort AllOff { get; set; } = 0x00;
        }

        /// <summary>
        /// Class with constant variables for PanComm configuration parameters.
        /// </summary>
        public static class PanCommProperties
        {
            /// <summary>
            /// Lowest value for PingInterval.
            /// </summary>
            public const int PingIntervalLowest = 0;

            /// <summary>
            /// Gets or sets the part of part of the interval during which 
            /// the PanServer sends the ping message of the product PAN communication.
            /// </summary>
            public static int PingInterval { get; set; }

            /// <summary>
            /// Addresses and ports of the real-time controller, the control module and the
            /// sensor controller, read by PanComm.
            /// </summary>
            public static string RealTimeControllerAddress { get; set; }
            public static string ControlModuleAddress { get; set; }
            public static string SensorControllerAddress { get; set; }
            public static int RealTimePort { get; set; }
            public static int ControlModulePort { get; set; }
            public static int SensorControllerPort { get; set; }
        }

        /// <summary>
        /// Class with constant variables for CommRealTime configuration parameters.
        /// </summary>
        public static class CommRealTimeProperties
        {
            /// <summary>
            /// Lowest value for SignalOutInterval.
            /// </summary>
            public const int SignalOutIntervalLowest = 0;

            /// <summary>
            /// Lowest value for SignalInInterval.
            /// </summary>
            public const int SignalInIntervalLowest = 0;

            /// <summary>
            /// Lowest value for MaxBadSignalCount.
            /// </summary>
            public const int MaxBadSignalCountLowest = 0;

            /// <summary>
            /// Lowest value for TerminateWaitInterval.
            /// </summary>
            public const int TerminateWaitIntervalLowest = 0;

            /// <summary>
            /// Lowest value for EventArgsListCapacity.
            /// </summary>
            public const int EventArgsListCapacityLowest = 2;

            /// <summary>
            /// Lowest value for EventArgsListAllocations.
            /// </summary>
            public const int EventArgsListAllocationsLowest = 1;

            /// <summary>
            /// Gets or sets the part of part of the interval during which the Rtc
            /// sends the signal of the real time sockets.
            /// </summary>
            public static int SignalOutInterval { get; set; }

            /// <summary>
            /// Gets or sets the part of part of the interval during which the Rtc
            /// checks whether the signal, which Rtc receives, is good.
            /// </summary>
            public static int SignalInInterval { get; set; }

            /// <summary>
            /// Gets or sets the maximum number of the SignalInterval which
            /// the Rtc can miss.
            /// </summary>
            public static int MaxBadSignalCount { get; set; }

            /// <summary>
            /// Gets or sets the wait time for terminating threads.
            /// </summary>
            public static int TerminateWaitInterval { get; set; }

            /// <summary>
            /// Gets or sets the capacity of the real-time event arguments.
            /// </summary>
            public static int EventArgsListCapacity { get; set; }

            /// <summary>
            /// Gets or sets the number of the allocated event arguments.
            /// </summary>
            public static int EventArgsListAllocations { get; set; }
        }

        /// <summary>
        /// Class with constant variables for CommRealTimeSocket configuration parameters.
        /// </summary>
        public static class CommRealTimeSocketProperties
        {
            /// <summary>
            /// Lowest value for RecycleInterval.
            /// </summary>
            public const int RecycleIntervalLowest = 0;            

            /// <summary>
            /// Lowest value for ReceiveTimeout.
            /// </summary>
            public const int ReceiveTimeoutLowest = 0;            

            /// <summary>
            /// Lowest value for ReceiveBufferSize.
            /// </summary>
            public const int ReceiveBufferSizeLowest = 1024;            

            /// <summary>
            /// Lowest value for SendBufferSize.
            /// </summary>
            public const int SendBufferSizeLowest = 1024;            

            /// <summary>
            /// Lowest value for ConnectTimeout.
            /// </summary>
            public const int ConnectTimeoutLowest = 1000;            

            /// <summary>
            /// Lowest value for CheckAddressCount.
            /// </summary>
            public const int CheckAddressCountLowest = 1;

            /// <summary>
            /// Gets or sets the time when the realtime socket recycle the socket actions.
            /// </summary>
            public static int RecycleInterval { get; set; }             

            /// <summary>
            /// Gets or sets the time when the socket client who receive the data 
            /// with the realtime socket is regarded as having a timeout.
            /// </summary>
            public static int ReceiveTimeout { get; set; }            

            /// <summary>
            /// Gets or sets size of the buffer, which the socket client 
            /// of the realtime socket receive the data.
            /// </summary>
            public static int ReceiveBufferSize { get; set; }            

            /// <summary>
            /// Gets or sets size of the buffer, which the socket client 
            /// of the realtime socket send the data.
            /// </summary>
            public static int SendBufferSize { get; set; }            

            /// <summary>
            /// Gets or sets the time when the socket client of the realtime socket
            /// is regarded as having a timeout while connecting to the server.
            /// </summary>
            public static int ConnectTimeout { get; set; }            

            /// <summary>
            /// Gets or sets the time when the realtime socket checks whether ip address is available.
            /// </summary>
            public static int CheckAddressCount { get; set; }
        }

        /// <summary>
        /// Class with constant variables for CommControlModule 
        /// configuration parameters.
        /// </summary>
        public static class CommControlModuleProperties
        {
            /// <summary>
            /// Lowest value for MessageOutInterval.
            /// </summary>
            public const int MessageOutIntervalLowest = 1;            

            /// <summary>
            /// Lowest value for MessageInInterval.
            /// </summary>
            public const int MessageInIntervalLowest = 1;            

            /// <summary>
            /// Lowest value for TerminateWaitInterval.
            /// </summary>
            public const int TerminateWaitIntervalLowest = 0;           

            /// <summary>
            /// Lowest value for EventArgsListCapacity.
            /// </summary>
            public const int EventArgsListCapacityLowest = 2;            

            /// <summary>
            /// Lowest value for EventArgsListAllocations.
            /// </summary>
            public const int EventArgsListAllocationsLowest = 1;

            /// <summary>
            /// Lowest value for PreviewBlockWidth.
            /// </summary>
            public const int PreviewBlockWidthLowest = 1;

            /// <summary>
            /// Lowest value for FinalPreviewBlockWidth.
            /// </summary>
            public const int FinalPreviewBlockWidthLowest = 10;

            /// <summary>
            /// Gets or sets the time interval to send the Ping message.
            /// </summary>
            public static int MessageOutInterval { get; set; }

            /// <summary>
            /// Gets or sets the time to receive the message.
            /// </summary>
            public static int MessageInInterval { get; set; }

            /// <summary>
            /// Gets or sets the wait time for terminating threads.
            /// </summary>
            public static int TerminateWaitInterval { get; set; }            

            /// <summary>
            /// Gets or sets the capacity of the control module event arguments.
            /// </summary>
            public static int EventArgsListCapacity { get; set; }

            /// <summary>
            /// Gets or sets the number of the allocated control module event arguments.
            /// </summary>
            public static int EventArgsListAllocations { get; set; }

            /// <summary>
            /// Gets or sets width of the blocks to display preview dynamically while 
            /// processing the bitmap data. The smaller of this value is, the more frequently 
            /// the preview image is displayed, requiring more time to process the image.
            /// </summary>
            public static int PreviewBlockWidth { get; set; }

            /// <summary>
            /// Gets or sets width of the blocks to display preview dynamically while 
            /// processing the bitmap data. The smaller of this value is, the more frequently 
            /// the final preview image is displayed, requiring more time to process the image.
            /// </summary>
            public static int FinalPreviewBlockWidth { get; set; }
        }

        /// <summary>
        /// Class with constant variables for CommSensor configuration parameters.
        /// </summary>
        public static class CommSensorProperties
        {
            /// <summary>
            /// Lowest value for CommandQueueCheckInterval.
            /// </summary>
            public const int CommandQueueCheckIntervalLowest = 1;

            /// <summary>
            /// Lowest value for TerminateWaitInterval.
            /// </summary>
            public const int TerminateWaitIntervalLowest = 0;            

            /// <summary>
            /// Lowest value for EventArgsListCapacity.
            /// </summary>
            public const int EventArgsListCapacityLowest = 2;            

            /// <summary>
            /// Lowest value for EventArgsListAllocations.
            /// </summary>
            public const int EventArgsListAllocationsLowest = 1;            

            /// <summary>
            /// Gets or sets the time interval to check the command queue.
            /// </summary>
            public static int CommandQueueCheckInterval { get; set; } 

            /// <summary>
            /// Gets or sets the wait time for terminating threads.
            /// </summary>
            public static int TerminateWaitInterval { get; set; }            

            /// <summary>
            /// Gets or sets the capacity of the sensor event arguments.
            /// </summary>
            public static int EventArgsListCapacity { get; set; }

            /// <summary>
            /// Gets or sets the number of the allocated sensor event arguments.
            /// </summary>
            public static int EventArgsListAllocations { get; set; }
        }

        /// <summary>
        /// Class with constant variables for Stm configuration parameters.
        /// </summary>
        public static class StmProperties
        {
            /// <summary>
            /// Lowest value for TerminateAttemptInterval;
            /// </summary>
            public const int TerminateAttemptIntervalLowest = 0;           

            /// <summary>
            /// Lowest value for TerminateWaitInterval.
            /// </summary>
            public const int TerminateWaitIntervalLowest = 0;            

            /// <summary>
            /// Lowest value for RequiredWorkerThreads;
            /// </summary>
            public const int RequiredWorkerThreadsLowest = 20;

            /// <summary>
            /// Gets or sets the time interval when the Stm terminates the states again.
            /// </summary>
            public static int TerminateAttemptInterval { get; set; }            

            /// <summary>
            /// Gets or sets the wait time for terminating threads.
            /// </summary>
            public static int TerminateWaitInterval { get; set; }            

            /// <summary>
            /// Gets or sets the number of required worker thread.
            /// </summary>
            public static int RequiredWorkerThreads { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmBaseConnector configuration parameters.
        /// </summary>
        public static class StmBaseConnectorProperties
        {
            /// <summary>
            /// Lowest value for SignalInWaitInterval.
            /// </summary>
            public const int SignalInWaitIntervalLowest = 1;            

            /// <summary>
            /// Lowest value for SignalQueueLimit.
            /// </summary>
            public const int SignalQueueLimitLowest = 2;

            /// <summary>
            /// Gets or sets the time interval for a worker thread in the 
            /// basic connection state to wait for incoming signals.
            /// </summary>
            public static int SignalInWaitInterval { get; set; }            

            /// <summary>
            /// Gets or sets the maximum number of signals of any one type 
            /// to be queued by the state machine for processing.
            /// </summary>
            public static int SignalQueueLimit { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmBaseState configuration parameters.
        /// </summary>
        public static class StmBaseStateProperties
        {
            /// <summary>
            /// Lowest value for EventArgsListCapacity.
            /// </summary>
            public const int EventArgsListCapacityLowest = 2;            

            /// <summary>
            /// Lowest value for EventArgsListAllocations.
            /// </summary>
            public const int EventArgsListAllocationsLowest = 1;            

            /// <summary>
            /// Gets or sets the capacity of the state event arguments.
            /// </summary>
            public static int EventArgsListCapacity { get; set; }

            /// <summary>
            /// Gets or sets the number of the allocated state event arguments.
            /// </summary>
            public static int EventArgsListAllocations { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmTerminatingState 
        /// configuration parameters.
        /// </summary>
        public static class StmTerminatingStateProperties
        {
            /// <summary>
            /// Lowest value for StateTimeout.
            /// </summary>
            public const int StateTimeoutLowest = 0;           

            /// <summary>
            /// Gets or sets the maximum time which the Stm wait 
            /// before the server gets the respond.
            /// </summary>
            public static int StateTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmSafeState configuration parameters.
        /// </summary>
        public static class StmSafeStateProperties
        {
            /// <summary>
            /// Lowest value for SensorMaxResetAttempts.
            /// </summary>
            public const int SensorMaxResetAttemptsLowest = 0;

            /// <summary>
            /// Lowest value for SensorResetTimeout.
            /// </summary>
            public const int SensorResetTimeoutLowest = 0;

            /// <summary>
            /// Lowest value for SensorMaxIncorrectStates.
            /// </summary>
            public const int SensorMaxIncorrectStatesLowest = 0;

            /// <summary>
            /// Default value for OfflineMaxAttempts.
            /// </summary>
            public const int OfflineAttamptsDefault = 0;

            /// <summary>
            /// Default value for SafeMaxAttempts.
            /// </summary>
            public const int SafeAttemptsDefault = 30;

            /// <summary>
            /// Gets or sets the maximum number of multiple attempts 
            /// by the state machine to obtain a safe state from its offline states.
            /// </summary>
            public static int OfflineMaxAttempts { get; set; }            

            /// <summary>
            /// Gets or sets the maximum number of multiple attempts by the 
            /// state machine to obtain a safe state from other states.
            /// </summary>
            public static int SafeMaxAttempts { get; set; }
            
            /// <summary>
            /// Gets or sets the time counted until the acquired sensor incorrect.
            /// </summary>
            public static int SensorMaxResetAttempts { get; set; }

            /// <summary>
            /// Gets or sets the number of multiple attempts acquired 
            /// sensor state not corrected.
            /// </summary>
            public static int SensorResetTimeout { get; set; }

            /// <summary>
            /// Gets or sets the maximum number of sensor state resets 
            /// attempted by the state machine to restore correct sensor state.            
            /// </summary>
            public static int SensorMaxIncorrectStates { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmAcquisitionMotionToReadyState 
        /// configuration parameters.
        /// </summary>
        public static class StmAcquisitionMotionToReadyStateProperties
        {
            /// <summary>
            /// Lowest value for SensorPreparationTimeout.
            /// </summary>
            public const int SensorPreparationTimeoutLowest = 0;            

            /// <summary>
            /// Gets or sets the maximum amount of time during which the Stm and
            /// Melravia16 sensor ready.
            /// </summary>
            public static int SensorPreparationTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmAcquisitionCancelMotionToReadyState
        /// configuration parameters.
        /// </summary>
        public static class StmAcquisitionCancelMotionToReadyStateProperties
        {
            /// <summary>
            /// Lowest value for SensorCaptureTimeout.
            /// </summary>
            public const int SensorCaptureTimeoutLowest = 0;            

            /// <summary>
            /// Gets or sets the maximum time to wait until the sensor gets to an os state
            /// during the cancellation process.
            /// </summary>
            public static int SensorCaptureTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmAcquisitionReadyState 
        /// configuration parameters.
        /// </summary>
        public static class StmAcquisitionReadyStateProperties
        {
            /// <summary>
            /// Lowest value for StateTimeout.
            /// </summary>
            public const int StateTimeoutLowest = 0;

            /// <summary>
            /// Gets or sets the maximum amount of time to wait in this state.
            /// </summary>
            public static int StateTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmAcquisitionState 
        /// configuration parameters.
        /// </summary>
        public static class StmAcquisitionStateProperties
        {
            /// <summary>
            /// Lowest value for RealTimeMaxIncorrectStates.
            /// </summary>
            public const int RealTimeMaxIncorrectStatesLowest = 0;

            /// <summary>
            /// Lowest value for SensorMaxIncorrectStates.
            /// </summary>
            public const int SensorMaxIncorrectStatesLowest = 0;

            /// <summary>
            /// Lowest value for SensorClosingTimeout.
            /// </summary>
            public const int SensorClosingTimeoutLowest = 0;            

            /// <summary>
            /// Gets or sets the maximum number of realtime state error 
            /// which may exist during exposure.
            /// </summary>
            public static int RealTimeMaxIncorrectStates { get; set; }

            /// <summary>
            /// Gets or sets the maximum number of sensor state error 
            /// which may exist during exposure.
            /// </summary>
            public static int SensorMaxIncorrectStates { get; set; }

            /// <summary>
            /// Gets or sets the maximum amount of time to wait during end exposure,
            /// for the Melravia16 sensor to close after end exposure command 
            /// has been issued.
            /// </summary>
            public static int SensorClosingTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmAcquisitionImageRetransmitState 
        /// configuration parameters.
        /// </summary>
        public static class StmAcquisitionImageRetransmitStateProperties
        {
            /// <summary>
            /// Lowest value for SensorImageAcquiredTimeout.
            /// </summary>
            public const int SensorImageAcquiredTimeoutLowest = 0;            

            /// <summary>
            /// Gets or sets the maximum amount of time Stm sensor state waits to receive 
            /// the sensor has finished processing the image.
            /// </summary>
            public static int SensorImageAcquiredTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmTestReadyState 
        /// configuration parameters.
        /// </summary>
        public static class StmTestReadyStateProperties
        {
            /// <summary>
            /// Lowest value for StateTimeout.
            /// </summary>
            public const int StateTimeoutLowest = 0;

            /// <summary>
            /// Gets or sets the maximum amount of time the Stm waits in this state 
            /// after a request for a viable test has been made.
            /// </summary>
            public static int StateTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for StmTestState 
        /// configuration parameters.
        /// </summary>
        public static class StmTestStateProperties
        {
            /// <summary>
            /// Lowest value for RealTimeMaxIncorrectStates.
            /// </summary>
            public const int RealTimeMaxIncorrectStatesLowest = 0;

            /// <summary>
            /// Gets or sets the maximum number of realtime state errors 
            /// which may exist while performing tests.
            /// </summary>
            public static int RealTimeMaxIncorrectStates { get; set; }
        }

        /// <summary>
        /// Class with constant variables for TableAlignment 
        /// configuration parameters.
        /// </summary>
        public static class TableAlignmentProperties
        {
            /// <summary>
            /// Default value for TableYSkewFactor.
            /// </summary>
            public const int TableYSkewFactorDefault = 25;

            /// <summary>
            /// Default value for TableXNominalZoom.
            /// </summary>
            public const ushort TableXNominalZoomDefault = 1560;

            /// <summary>
            /// Default value for TableXZoomTolarance.
            /// </summary>
            public const ushort TableXZoomTolaranceDefault = 20;

            /// <summary>
            /// Default value for TableXResolution.
            /// </summary>
            public const int TableXResolutionDefault = 400;

            /// <summary>
            /// Default value for TableYResolution.
            /// </summary>
            public const int TableYResolutionDefault = 20;

            /// <summary>
            /// Default value for CuspidPotMin
            /// </summary>
            public const int CuspidPotMinDefault = 487;

            /// <summary>
            /// Default value for CuspidPotMax
            /// </summary>
            public const int CuspidPotMaxDefault = 537;

            /// <summary>
            /// Returns or sets the 'Y' skew factor.
            /// </summary>
            public static double TableYSkewFactor { get; set; }

            /// <summary>
            /// Returns or sets the nominal 'X' zoom from the Pano X-Ray zoom.
            /// </summary>
            public static ushort TableXNominalZoom { get; set; }

            /// <summary>
            /// The tolerance in the 'X' zoom reading that is permitted when aligning the table.
            /// </summary>
            public static ushort TableXZoomTolarance { get; set; }

            /// <summary>
            /// The resolution of the readings taken from x-ray zoom potentiometer.
            /// If the value returned (mm/1000) is 0.45 this would indicate a resolution of 0.0005
            /// </summary>
            public static double TableXResolution { get; set; }

            /// <summary>
            /// The method for table alignment uses the go-no-go method for adjusting the table.  This means that
            /// the readings will fall into three categeories: 'yes' (between Min and Max, though &lt; Min) 
            /// 'retry' (between Min and Max, though &gt; Min). 
            /// </summary>
            public static double TableYTolarance { get; set; }

            /// <summary>
            /// Lower limit of the accepted cuspid potentiometer reading. Default 487, read from
            /// "CuspidPotMin" with no bound.
            /// </summary>
            public static int CuspidPotMin { get; set; }

            /// <summary>
            /// Upper limit of the accepted cuspid potentiometer reading. Default 537, together with
            /// CuspidPotMin giving a range 50 wide.
            /// </summary>
            public static int CuspidPotMax { get; set; }
        }

        /// <summary>
        /// Class with constant variables for CollimatorCalibration
        /// configuration parameters.
        /// </summary>
        public static class CollimatorCalibrationProperties
        {
            /// <summary>
            /// Lowest value for ScanRate
            /// </summary>
            public static readonly decimal ScanRateLowest = 0;

            /// <summary>
            /// Lowest value for TDIRate
            /// </summary>
            public static readonly decimal TDIRateLowest = 0;            

            /// <summary>
            /// Gets or sets the scan rate.
            /// </summary>
            public static decimal ScanRate { get; set; }

            /// <summary>
            /// Gets or sets the TDI rate.
            /// </summary>
            public static decimal TDIRate { get; set; }

            /// <summary>
            /// Gets or sets the maximum slope value in AD to equate to an edge on the 
            /// other side of a pixel and not a collimator blade.
            /// </summary>
            public static int MaxSlope { get; set; }

            /// <summary>
            /// Gets or sets the maximum noise in image where slope is less than the MaxSlope.
            /// </summary>
            public static int MaxNoiseLevel { get; set; }

            /// <summary>
            /// Gets or sets the maximum exposure level for calibration.
            /// </summary>
            public static int MaxExpLevel { get; set; }

            /// <summary>
            /// Gets or sets the minimum exposure level for calibration.
            /// </summary>
            public static int MinExpLevel { get; set; }

            /// <summary>
            /// Gets or sets the start position of calibration exposure.
            /// </summary>
            public static int StartOffset { get; set; }

            /// <summary>
            /// Gets or sets the Zero Offset.
            /// </summary>
            public static int ZeroOffset { get; set; }

            /// <summary>
            /// Gets or sets the ZeroOffsetCeph.
            /// </summary>
            public static int ZeroOffsetCeph { get; set; }

            /// <summary>
            /// Gets or sets the ZeroOffsetCeph2.
            /// </summary>
            public static int ZeroOffsetCeph2 { get; set; }

            /// <summary>
            /// Gets or sets the ZeroOffsetCeph3.
            /// </summary>
            public static int ZeroOffsetCeph3 { get; set; }

            /// <summary>
            /// Gets or sets the ZeroOffsetCephCArm.
            /// </summary>
            public static int ZeroOffsetCephCArm { get; set; }

            /// <summary>
            /// Gets or sets the ZeroOffsetCephTransit.
            /// </summary>
            public static int ZeroOffsetCephTransit { get; set; }

            /// <summary>
            /// Read from "SearchOffsetCeph" with no bound, and saved by WriteConfiguration. Default
            /// 20.
            /// </summary>
            public static int SearchOffsetCeph { get; set; }

            /// <summary>
            /// Read from "BottomBladeCeph" with no bound, and saved by WriteConfiguration. Default
            /// 10.
            /// </summary>
            public static int BottomBladeCeph { get; set; }

            /// <summary>
            /// Read through the bool overload, so a missing value keeps the current one. It is not
            /// saved by WriteConfiguration.
            /// </summary>
            public static bool EnableZeroOffset { get; set; }

            /// <summary>
            /// Default 48. It is read from the file but not saved by WriteConfiguration.
            /// </summary>
            public static int CollimatorWidth { get; set; }

        }

        /// <summary>
        /// Class with constant variables for StmDevelopmentTestState
        /// configuration parameters.
        /// </summary>
        public static class StmDevelopmentTestStateProperties
        {
            /// <summary>
            /// Lowest value for ExposureTimeout.
            /// </summary>
            public const int ExposureTimeoutLowest = 5000;            

            /// <summary>
            /// Lowest value for ColumnMotionTimeout.
            /// </summary>
            public const int ColumnMotionTimeoutLowest = 15000;            

            /// <summary>
            /// Lowest value for WandsMotionTimeout.
            /// </summary>
            public const int WandsMotionTimeoutLowest = 500;            

            /// <summary>
            /// Lowest value for LaserSwitchTimeout.
            /// </summary>
            public const int LaserSwitchTimeoutLowest = 500;            

            /// <summary>
            /// Lowest value for OperationDelayInterval.
            /// </summary>
            public const int OperationDelayIntervalLowest = 500;            

            /// <summary>
            /// Lowest value for MaxCycleCount.
            /// </summary>
            public const int MaxCycleCountLowest = 1;            

            /// <summary>
            /// Lowest value for ImageWaitTimeout.
            /// </summary>
            public const int ImageWaitTimeoutLowest = 6000;            

            /// <summary>
            /// Default value for ComPortNumber.
            /// </summary>
            public const string ComPortNumberDefault = "COM7";            

            /// <summary>
            /// Default value for ComRXPortNumber.
            /// </summary>
            public const string ComRXPortNumberDefault = "COM12";            

            /// <summary>
            /// Default value for ComTXPortNumber.
            /// </summary>
            public const string ComTXPortNumberDefault = "COM11";

            /// <summary>
            /// 0, 1 or 2, as listed on SerialBusRecord. It is not read from or written to the file.
            /// </summary>
            private static int serialBusRecord;

            /// <summary>
            /// Gets or sets the record Serial bus communication.
            /// 0 - Do Nothing, 1 - Read, 2 - Write
            /// </summary>
            public static int SerialBusRecord
            {
                get { return serialBusRecord; }
                set { serialBusRecord = value; }
            }

            /// <summary>
            /// It is neither read from nor written to the configuration file.
            /// </summary>
            private static bool testPause;
            public static bool TestPause
            {
                get { return testPause; }
                set { testPause = value; }
            }

            /// <summary>
            /// It is not set by InitializeDefaultConfiguration and is not stored in the file, so it
            /// starts as false.
            /// </summary>
            private static bool remoteBypass;
            public static bool RemoteBypass
            {
                get { return remoteBypass; }
                set { remoteBypass = value; }
            }

            private static string comPortNumber;


            /// <summary>
            /// Gets or sets the com port number.
            /// </summary>
            public static string ComPortNumber
            {
                get { return comPortNumber; }
                set { comPortNumber = value; }
            }

            private static string comTxPortNumber;


            /// <summary>
            /// Gets or sets the com port number ( Send to server).
            /// </summary>
            public static string ComTXPortNumber
            {
                get { return comTxPortNumber; }
                set { comTxPortNumber = value; }
            }

            private static string comRXPortNumber;


            /// <summary>
            /// Gets or sets the com port number ( Receive from Server).
            /// </summary>
            public static string ComRXPortNumber
            {
                get { return comRXPortNumber; }
                set { comRXPortNumber = value; }
            }

            private static int exposureTimeout;


            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Melravia16 sensor
            /// to move to the exposure run state after an exposure motion task.
            /// </summary>
            public static int ExposureTimeout
            {
                get { return exposureTimeout; }
                set { exposureTimeout = value; }
            }

            private static int columnMotionTimeout;


            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Melravia16 sensor
            /// to move the column to a new position.
            /// </summary>
            public static int ColumnMotionTimeout
            {
                get { return columnMotionTimeout; }
                set { columnMotionTimeout = value; }
            }

            private static int wandsMotionTimeout;


            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Melravia16 sensor to 
            /// move the wands to the open position.
            /// </summary>
            public static int WandsMotionTimeout
            {
                get { return wandsMotionTimeout; }
                set { wandsMotionTimeout = value; }
            }

            private static int laserSwitchTimeout;


            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Lasers to         
            /// to respond to the On/Off request.
            /// </summary>
            public static int LaserSwitchTimeout
            {
                get { return laserSwitchTimeout; }
                set { laserSwitchTimeout = value; }
            }


            private static int operationDelayInterval;


            /// <summary>
            /// Gets or sets the interval time to delay each acquisition operation.
            /// </summary>
            public static int OperationDelayInterval
            {
                get { return operationDelayInterval; }
                set { operationDelayInterval = value; }
            }

            private static bool sensorTestRequired;


            /// <summary>
            /// Gets or sets the boolean flag value to indicate whether the Melravia16 
            /// properly closes after exposure action.
            /// </summary>
            public static bool SensorTestRequired
            {
                get { return sensorTestRequired; }
                set { sensorTestRequired = value; }
            }

            private static bool rtcErrorIgnored;


            /// <summary>
            /// Gets or sets the boolean flag value to indicate whether system ignores 
            /// RTC errors when determining if exposure cycle was valid.
            /// </summary>
            public static bool RtcErrorIgnored
            {
                get { return rtcErrorIgnored; }
                set { rtcErrorIgnored = value; }
            }

            private static bool positionErrorIgnored;


            /// <summary>
            /// Gets or sets the boolean flag value to indicate whether system ignores 
            /// Position sensor errors when determining if exposure cycle was valid.
            /// </summary>
            public static bool PositionErrorIgnored
            {
                get { return positionErrorIgnored; }
                set { positionErrorIgnored = value; }
            }

            private static bool imageErrorsIgnored;


            /// <summary>
            /// Gets or sets the boolean flag value to indicate whether the system ignores
            /// missing sensor image data during development testing.
            /// </summary>
            public static bool ImageErrorsIgnored
            {
                get { return imageErrorsIgnored; }
                set { imageErrorsIgnored = value; }
            }

            private static int maxCycleCount;


            /// <summary>
            /// Gets or sets the maximum number exposure tests to perform.
            /// </summary>
            public static int MaxCycleCount
            {
                get { return maxCycleCount; }
                set { maxCycleCount = value; }
            }

            private static int currCycleCount;


            /// <summary>
            /// Gets or sets the current number exposure tests performed.
            /// </summary>
            public static int CurrCycleCount
            {
                get { return currCycleCount; }
                set { currCycleCount = value; }
            }

            private static int imageWaitTimeout;


            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Melravia16 sensor 
            /// to generate the exposure data.
            /// </summary>
            public static int ImageWaitTimeout
            {
                get { return imageWaitTimeout; }
                set { imageWaitTimeout = value; }
            }
        }

        /// <summary>
        /// Class with constant variables for PanoramicSegmentation 
        /// configuration parameters.
        /// </summary>
        public static class PanoramicSegmentationProperties
        {
            /// <summary>
            /// Default value for SegmentSize.
            /// </summary>
            public const ushort SegmentSizeDefault = 636;            

            /// <summary>
            /// Default value for Filler.
            /// </summary>
            public const ushort FillerDefault = 64335;            

            /// <summary>
            /// Default value for PedoSegmentSize.
            /// </summary>
            public const ushort PedoSegmentSizeDefault = 600;

            /// <summary>
            /// Gets or sets the Segmentation size.
            /// </summary>
            public static int SegmentSize { get; set; }

            /// <summary>
            /// Gets or sets the pedo segmentation size. 
            /// </summary>
            public static int PedoSegmentSize { get; set; }            

            /// <summary>
            /// Gets or sets the segmentation filter.
            /// </summary>
            public static int Filler { get; set; }
        }

        /// <summary>
        /// Class with constant variables for Ceph configuration
        /// parameters.
        /// </summary>
        public static class CephProperties
        {
            /// <summary>
            /// Default value for APPACutoff
            /// </summary>
            public const ushort APPACutoffDefault = 50;

            /// <summary>
            /// Default value for LFCutoff
            /// </summary>
            public const ushort LFCutoffDefault = 100;

            /// <summary>
            /// Default value for LRCutoff
            /// </summary>
            public const ushort LRCutoffDefault = 100;

            /// <summary>
            /// Default value for LineBias
            /// </summary>
            public const int LineBiasDefault = 4;

            /// <summary>
            /// Default value for BiasSize
            /// </summary>
            public const int BiasSizeDefault = 12;

            /// <summary>
            /// Default value for CephCalMode
            /// </summary>
            public const int CephCalModeDefault = 0;
                        
            /// <summary>
            /// Read from "APPACutoff" with fallback 50, matching APPACutoffDefault.
            /// </summary>
            public static int APPACutoff { get; set; }

            public static int LFCutoff { get; set; }

            public static int LRCutoff { get; set; }

            /// <summary>
            /// Read from "LineBias" with fallback 4, matching LineBiasDefault.
            /// </summary>
            public static int LineBias { get; set; }

            public static int BiasSize { get; set; }

            /// <summary>
            /// Read from "CephCalMode" with fallback 0, matching CephCalModeDefault.
            /// </summary>
            public static int CephCalMode { get; set; }
        }

        /// <summary>
        /// Class with constant variables for TMJ configuration
        /// parameters.
        /// </summary>
        public static class PanoramicTMJProperties
        {
            /// <summary>
            /// Default value for TMJ1Offset.
            /// </summary>
            public const ushort TMJ1OffsetDefault = 1;            

            /// <summary>
            /// Default value for TMJ2Offset.
            /// </summary>
            public const ushort TMJ2OffsetDefault = 2328;            

            /// <summary>
            /// Default value for TMJLength.
            /// </summary>
            public const ushort TMJLengthDefault = 716;            

            /// <summary>
            /// Default value for TMJBoarder.
            /// </summary>
            public const ushort TMJBoarderDefault = 60;            

            /// <summary>
            /// Default value for TMJFiller.
            /// </summary>
            public const ushort TMJFillerDefault = 65535;

            /// <summary>
            /// Gets or sets the segmentation size.
            /// </summary>
            public static int TMJ1Offset { get; set; }

            /// <summary>
            /// Gets or sets the pedo segmentation size. 
            /// </summary>
            public static int TMJ2Offset { get; set; }            

            /// <summary>
            /// Gets or sets the TJM length
            /// </summary>
            public static int TMJLength { get; set; }

            /// <summary>
            /// Gets or sets the TMJ boarder value
            /// </summary>
            public static int TMJBoarder { get; set; }

            /// <summary>
            /// Gets or sets the TMJ filler value
            /// </summary>
            public static int TMJFiller { get; set; }
        }

        /// <summary>
        /// Class with constant variables for Pano Bytewing configuration
        /// parameters.
        /// </summary>
        public static class PanoramicBytewingProperties
        {
            /// <summary>
            /// Default value for BytewingTopOffset.
            /// </summary>
            public const ushort BytewingTopOffsetDefault = 430;            

            /// <summary>
            /// Default value for BytewingBottomOffset.
            /// </summary>
            public const ushort BytewingBottomOffsetDefault = 1300;

            /// <summary>
            /// Gets or sets the BitewingtopOffset.
            /// </summary>
            public static int BytewingTopOffset { get; set; }

            /// <summary>
            /// Gets or sets the BytewingBottomOffset. 
            /// </summary>
            public static int BytewingBottomOffset { get; set; }
        }

        /// <summary>
        /// Class with constant variables for Pano Pedo configuration
        /// parameters.
        /// </summary>
        public static class PanoramicPedoProperties
        {
            /// <summary>
            /// Default value for PedoOffset.
            /// </summary>
            public const ushort PedoOffsetDefault = 19;            

            /// <summary>
            /// Default value for StdPanLeft.
            /// </summary>
            public const ushort StdPanLeftDefault = 56;            

            /// <summary>
            /// Default value for EnPanLefftDefault.
            /// </summary>
            public const ushort EnPanLefttDefault = 200;            

            /// <summary>
            /// Default value for BytewingLeft.
            /// </summary>
            public const ushort BytewingLeftDefault = 200;            

            /// <summary>
            /// Default value for BytewingTop.
            /// </summary>
            public const ushort BytewingTopDefault = 56;            


            /// <summary>
            /// Gets or sets the pedo offset.
            /// </summary>
            public static int PedoOffset { get; set; }            

            /// <summary>
            /// Gets or sets the pedo left start position.
            /// </summary>
            public static int StdPanLeft { get; set; }            

            /// <summary>
            /// Gets or sets the enhanced pan pedo left start position.
            /// </summary>
            public static int EnPanLeft { get; set; }            

            /// <summary>
            /// Gets or sets the bytewing left start position.
            /// </summary>
            public static int BytewingLeft { get; set; }

            /// <summary>
            /// Gets or sets the bytewing top end position.
            /// </summary>
            public static int BytewingTop { get; set; }
        }

        /// <summary>
        /// Class with constant variables for the StmServiceProcedures 
        /// configuration parameters.
        /// </summary>
        public static class StmServiceProceduresProperties
        {
            /// <summary>
            /// Lowest value for WaitExposureTimeout.
            /// </summary>
            public const int WaitExposureTimeoutLowest = 0;

            /// <summary>
            /// Gets or sets the maximum amount of time to wait for the Melravia16 sensor
            /// to generate the exposure data in order to match light size.
            /// </summary>
            public static int WaitExposureTimeout { get; set; }
        }

        /// <summary>
        /// Class with constant variables for RealTimeScanProfiles
        /// configuration parameters.
        /// </summary>
        public static class RealTimeScanProfilesProperties
        {
            /// <summary>
            /// The sample duration in seconds.
            /// </summary>
            public const float SampleDuration = 18;

            /// <summary>
            /// The duration of a sample in seconds.
            /// </summary>
            public const float SamplingInterval = (float)0.25;

            /// <summary>
            /// The number of samples.
            /// </summary>
            public const int SamplingCount = 72;


            /// <summary>
            /// Predefined scan profiles for different types of acquisition. Uses AcquisitionParameters as the key.
            /// </summary>
            public static Dictionary<AcquisitionParameters, ScanProfileParameters> Profiles 
                = new Dictionary<AcquisitionParameters, ScanProfileParameters>(20);

            #region Scan Profile Ramps (Current Profile)

            /// <summary>
            /// There are 72 entries, one per 0.25 s sample over 18 s, matching SamplingCount.
            /// </summary>
            private static float[] GeneralProfileRamp = new float[]{78, 78, 78, 78, 
                78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 77, 77, 76, 76, 76, 76, 
                76, 76, 76, 76, 76, 76, 79, 83, 84, 84, 84, 84, 83, 79, 76, 76, 76, 76, 
                76, 76, 76, 76, 76, 76, 77, 77, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 
                78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78};

            /// <summary>
            /// The enhanced ramp also has 72 entries. Any replacement must keep that length.
            /// </summary>
            private static float[] EnchancedProfileRamp = new float[]{77, 77, 77, 77, 
                77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 76, 76, 76, 75, 75, 74, 74, 
                74, 74, 74, 74, 74, 75, 76, 82, 84, 84, 84, 84, 82, 76, 75, 74, 74, 74, 
                74, 74, 74, 74, 75, 75, 76, 76, 76, 77, 77, 77, 77, 77, 77, 77, 77, 77, 
                77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 77, 77};

            /// <summary>
            /// The values are currently identical to GeneralProfileRamp but held as a separate
            /// array, so the Ceph profile can be changed without affecting the panoramic ones.
            /// </summary>
            private static float[] GeneralProfileRampCeph = new float[]{78, 78, 78, 78, 
                78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 77, 77, 76, 76, 76, 76, 
                76, 76, 76, 76, 76, 76, 79, 83, 84, 84, 84, 84, 83, 79, 76, 76, 76, 76, 
                76, 76, 76, 76, 76, 76, 77, 77, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 
                78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78};

            #endregion

            /// <summary>
            /// Fills Profiles once, on first use of this class. Dictionary.Add throws on a
            /// duplicate key, so each combination of projection, patient and jaw may be added only
            /// once. A repeated key would make the type initializer fail.
            /// </summary>
            static RealTimeScanProfilesProperties()
            {
                /* Standard Pan Profiles */

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN, 
                                    PatientType.Adult, 
                                    JawType.Normal),

                             new ScanProfileParameters(1, 
                                                       GeneralProfileRamp, 
                                                       0.0f, 
                                                       new float[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                                       new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN,
                                    PatientType.Adult,
                                    JawType.Narrow),

                             new ScanProfileParameters(1,
                                                       GeneralProfileRamp,
                                                       0.0f,
                                                       new float[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                                       new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN,
                                    PatientType.Adult,
                                    JawType.Wide),

                             new ScanProfileParameters(1,
                                                       GeneralProfileRamp,
                                                       0.0f,
                                                       new float[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                                       new bool[]{true, true, true, true, true}));

                // The child profiles use the same ramp as the adult ones, with 0.95 instead of 0.0
                // as the third argument and a lower 2.8 for every value in the first array.
                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN,
                                    PatientType.Child,
                                    JawType.Normal),

                             new ScanProfileParameters(1,
                                                       GeneralProfileRamp,
                                                       0.95f,
                                                       new float[]{2.8f, 2.8f, 2.8f, 2.8f, 2.8f},
                                                       new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN,
                                    PatientType.Child,
                                    JawType.Narrow),

                             new ScanProfileParameters(1,
                                                       GeneralProfileRamp,
                                                       0.95f,
                                                       new float[]{2.8f, 2.8f, 2.8f, 2.8f, 2.8f},
                                                       new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.StandardPAN,
                                    PatientType.Child,
                                    JawType.Wide),

                             new ScanProfileParameters(1,
                                                       GeneralProfileRamp,
                                                       0.95f,
                                                       new float[]{2.8f, 2.8f, 2.8f, 2.8f, 2.8f},
                                                       new bool[]{true, true, true, true, true}));

                /* Enhanced Pan Profiles */

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.EnhancedPAN,
                                    PatientType.Adult,
                                    JawType.Normal),

                             new ScanProfileParameters(1,
                                       EnchancedProfileRamp,
                                       3.2f,
                                       new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                       new bool[]{false, true, true, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.EnhancedPAN,
                                     PatientType.Adult,
                                     JawType.Narrow),

                              new ScanProfileParameters(1,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                        new bool[]{false, true, true, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.EnhancedPAN,
                                     PatientType.Adult,
                                     JawType.Wide),

                              new ScanProfileParameters(1,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                        new bool[]{false, true, true, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.EnhancedPAN,
                                     PatientType.Child,
                                     JawType.Normal),

                              new ScanProfileParameters(1,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                        new bool[]{false, true, true, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.EnhancedPAN,
                                     PatientType.Child,
                                     JawType.Narrow),

                              new ScanProfileParameters(1,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                        new bool[]{false, true, true, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.EnhancedPAN,
                                    PatientType.Child,
                                    JawType.Wide),

                             new ScanProfileParameters(1,
                                       EnchancedProfileRamp,
                                       3.2f,
                                       new[]{0.0f, 3.2f, 3.1f, 3.2f, 0.0f},
                                       new bool[]{false, true, true, true, false}));

                /* Bitewing Pan Profiles */

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.BitewingPAN,
                                    PatientType.Adult,
                                    JawType.Normal),

                             new ScanProfileParameters(0.6f,
                                       EnchancedProfileRamp,
                                       3.2f,
                                       new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                       new bool[]{false, true, false, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.BitewingPAN,
                                     PatientType.Adult,
                                     JawType.Narrow),

                              new ScanProfileParameters(0.6f,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                        new bool[]{false, true, false, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.BitewingPAN,
                                     PatientType.Adult,
                                     JawType.Wide),

                              new ScanProfileParameters(0.6f,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                        new bool[]{false, true, false, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.BitewingPAN,
                                     PatientType.Child,
                                     JawType.Normal),

                              new ScanProfileParameters(0.6f,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                        new bool[]{false, true, false, true, false}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.BitewingPAN,
                                     PatientType.Child,
                                     JawType.Narrow),

                              new ScanProfileParameters(0.6f,
                                        EnchancedProfileRamp,
                                        3.2f,
                                        new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                        new bool[]{false, true, false, true, false}));

                // The flags for this entry are {false, true, true, true, false}, unlike the other
                // bitewing entries.
                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.BitewingPAN,
                                    PatientType.Child,
                                    JawType.Wide),

                             new ScanProfileParameters(0.6f,
                                       EnchancedProfileRamp,
                                       3.2f,
                                       new[]{0.0f, 4.2f, 1.1f, 4.2f, 0.0f},
                                       new bool[]{false, true, true, true, false}));

                /* TMJ */

                Profiles.Add(new AcquisitionParameters(
                                    ProjectionType.TMJ,
                                    PatientType.Adult,
                                    JawType.Normal),

                             new ScanProfileParameters(2,
                                       null,
                                       0,
                                       new[]{3.8f, 0, 8.3f, 0, 3.8f},
                                       new bool[]{true, false, false, false, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.TMJ,
                                     PatientType.Child,
                                     JawType.Normal),

                              new ScanProfileParameters(2,
                                        null,
                                        0,
                                        new[]{3.8f, 0, 8.3f, 0, 3.8f},
                                        new bool[]{true, false, false, false, true}));

                /* Cephalometric */

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Adult,
                                     JawType.Normal),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Adult,
                                     JawType.Wide),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Adult,
                                     JawType.Narrow),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Child,
                                     JawType.Normal),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Child,
                                     JawType.Wide),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));

                Profiles.Add(new AcquisitionParameters(
                                     ProjectionType.Cephalometric,
                                     PatientType.Child,
                                     JawType.Narrow),

                              new ScanProfileParameters(1,
                                        GeneralProfileRampCeph,
                                        0.0f,
                                        new[]{3.2f, 3.2f, 3.1f, 3.2f, 3.2f},
                                        new bool[]{true, true, true, true, true}));
            }
            #region RampScaling

            /// <summary>
            /// This initializer matches the value set in InitializeDefaultConfiguration. The same
            /// holds for the other five factors.
            /// </summary>
            private static float factor1 = -171.22133f;

            public static float Factor1
            {
                get { return factor1; }
                set { factor1 = value; }
            }


            private static float factor2 = 4.897864f;

            public static float Factor2
            {
                get { return factor2; }
                set { factor2 = value; }
            }


            private static float factor3 = -0.00407f;


            public static float Factor3
            {
                get { return factor3; }
                set { factor3 = value; }
            }


            private static float factor4 = 1150.9678f;


            public static float Factor4
            {
                get { return factor4; }
                set { factor4 = value; }
            }


            private static float factor5 = -33.92478f;


            public static float Factor5
            {
                get { return factor5; }
                set { factor5 = value; }
            }


            private static float factor6 = 0.231523f;


            public static float Factor6
            {
                get { return factor6; }
                set { factor6 = value; }
            }
            #endregion
        }      

        /// <summary>
        /// Class with constant variables for VantageTrust configuration parameters.
        /// </summary>
        public static class VantageTrustProperties
        {
            /// <summary>
            /// Saved as "True" or "False" by WriteVTConfiguration.
            /// </summary>
            private static bool isActive;

            /// <summary>
            /// Flag to indicated if VantageTrust is active
            /// </summary>
            public static bool IsActive
            {
                get { return isActive; }
                set { isActive = value; }
            }

            private static string practiceName;

            /// <summary>
            /// The name of the practice
            /// </summary>
            public static string PracticeName
            {
                get { return practiceName; }
                set { practiceName = value; }
            }

            private static string practiceLocation;

            /// <summary>
            /// The location of the practice 
            /// </summary>
            public static string PracticeLocation
            {
                get { return practiceLocation; }
                set { practiceLocation = value; }
            }            

            private static string practicePassword;

            /// <summary>
            /// The password to keep query info to practice
            /// </summary>
            public static string PracticePassword
            {
                get { return practicePassword; }
                set { practicePassword = value; }
            }

            private static string licenseData;

            /// <summary>
            /// VantageTrust License data
            /// </summary>
            public static string LicenseData
            {
                get { return licenseData; }
                set { licenseData = value; }
            }

            private static string deviceId;

            /// <summary>
            /// Unique DeviceID of the Xray device
            /// </summary>
            public static string DeviceID
            {
                get { return deviceId; }
                set { deviceId = value; }
            }

            private static string email;

            /// <summary>
            /// User Email address
            /// </summary>
            public static string EMailAddress
            {
                get { return email; }
                set { email = value; }
            }

            private static string streetAddress;

            /// <summary>
            /// User Streen Address
            /// </summary>
            public static string StreetAddress
            {
                get { return streetAddress; }
                set { streetAddress = value; }
            }

            private static string city;

            /// <summary>
            /// User city location
            /// </summary>
            public static string City
            {
                get { return city; }
                set { city = value; }
            }


            private static string stateCountry;

            /// <summary>
            /// User state or country
            /// </summary>
            public static string StateCountry
            {
                get { return stateCountry; }
                set { stateCountry = value; }
            }

            private static string postalCode;

            /// <summary>
            /// User Postal code
            /// </summary>
            public static string PostalCode
            {
                get { return postalCode; }
                set { postalCode = value; }
            }

            private static string phoneNumber;

            /// <summary>
            /// User Phone number
            /// </summary>
            public static string PhoneNumber
            {
                get { return phoneNumber; }
                set { phoneNumber = value; }
            }
        }
        #endregion
    }
}
