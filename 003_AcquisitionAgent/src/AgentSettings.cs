/*
 * Exposes the agent's settings as static typed properties over one in-memory INI document. LoadIni
 * replaces that document with the file's contents when the file exists. Each getter looks its
 * property up by name through SettingsUtility and converts the stored text or the declared
 * default. Each setter writes text back into the same document. Nothing reaches disk until SaveIni
 * writes the whole document. Device enablement, the data folder and DPAPI string protection live
 * in the same class.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Agent.Common;
using IniParser;
using IniParser.Model;

namespace Acquisition_Agent
{
    /// <summary>
    /// The agent's settings, kept in "Acquisition Agent.ini" beside the program, as the
    /// watchdog's are: each property is read from and written to the loaded INI data by its
    /// name, in the section and with the default its attributes give.
    /// </summary>
    public static class AgentSettings
    {
        /// <summary>
        /// Section of per-device True/False entries read by IsDeviceEnabled; no property in this
        /// class reads from it.
        /// </summary>
        public const string DevicesSection = "Devices";
        /// <summary>
        /// Resolved once, when the type first initializes, from the running executable's folder;
        /// LoadIni and SaveIni both use it.
        /// </summary>
        public static readonly string GlobalSettingsPath = Path.Combine(Application.StartupPath, "Acquisition Agent.ini");
        /// <summary>
        /// Cache for AppDataPath; empty means not yet computed.
        /// </summary>
        private static string _appDataPath = string.Empty;
        /// <summary>
        /// Starts empty, so before LoadIni, or when the file is absent, every getter returns its
        /// declared default.
        /// </summary>
        private static IniData _iniData = new IniData();

        /// <summary>
        /// Returns the current instance. LoadIni swaps in a new object, so a reference taken
        /// earlier keeps the old data and misses later reads and writes.
        /// </summary>
        public static IniData IniData => _iniData;

        /// <summary>
        /// Folder of the logs and other data: the agent's version under the parent of
        /// UserAppDataPath, where the watchdog looks for the agent's logs.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                // Computed once; later calls return the cache without touching the file system.
                if (!string.IsNullOrEmpty(_appDataPath))
                {
                    return _appDataPath;
                }

                // Drops the last folder of UserAppDataPath, so "<root>\A\B\C" gives "<root>\A\B".
                var basePath = Path.GetDirectoryName(Application.UserAppDataPath);
                if (string.IsNullOrEmpty(basePath))
                {
                    throw new Exception("Could not retrieve the UserAppDataPath.");
                }

                _appDataPath = Path.Combine(basePath, Assembly.GetExecutingAssembly().GetName().Version.ToString());
                Directory.CreateDirectory(_appDataPath);
                return _appDataPath;
            }
        }

        /// <summary>
        /// Empty default: with no key this reads as "", never null, because for strings the
        /// converter step returns the text itself.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("")]
        public static string AutoUpdateUrl
        {
            // The literal must equal the property's name, since it is both the reflection lookup
            // for the attributes and the INI key; a name with no matching property throws
            // ArgumentException.
            get { return (string) ReadPropertyValue("AutoUpdateUrl"); }
            // Only the in-memory data changes; SaveIni must run for the value to persist.
            set { WritePropertyValue("AutoUpdateUrl", value); }
        }

        /// <summary>
        /// Stored text is matched by the boolean converter ignoring case, so "true" reads as true,
        /// while "yes" fails and falls back to false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool HideCheckForUpdatesLink
        {
            // The unboxing cast holds because ReadPropertyValue converts to the property's own
            // type, bool here, in each branch.
            get { return (bool) ReadPropertyValue("HideCheckForUpdatesLink"); }
            // A bool is written as "True" or "False" through its converter with the invariant
            // culture.
            set { WritePropertyValue("HideCheckForUpdatesLink", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool EnableDebugLogging
        {
            get { return (bool) ReadPropertyValue("EnableDebugLogging"); }
            set { WritePropertyValue("EnableDebugLogging", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool EnableSimulationDevices
        {
            get { return (bool) ReadPropertyValue("EnableSimulationDevices"); }
            set { WritePropertyValue("EnableSimulationDevices", value); }
        }

        /// <summary>
        /// Unlike its neighbours, an absent key reads true; turning it off takes a stored "False".
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("True")]
        public static bool RandomizeSimulationImages
        {
            get { return (bool) ReadPropertyValue("RandomizeSimulationImages"); }
            set { WritePropertyValue("RandomizeSimulationImages", value); }
        }

        /// <summary>
        /// Kept exactly as stored, with no trimming, unlike numeric settings.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("")]
        public static string InitialDirectory
        {
            get { return (string) ReadPropertyValue("InitialDirectory"); }
            set { WritePropertyValue("InitialDirectory", value); }
        }

        /// <summary>
        /// Parsed as Int32 with the invariant culture: " 75 " gives 75, while "75%" fails and falls
        /// back to 90.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("90")]
        public static int GrayscaleJpegQuality
        {
            get { return (int) ReadPropertyValue("GrayscaleJpegQuality"); }
            set { WritePropertyValue("GrayscaleJpegQuality", value); }
        }

        /// <summary>
        /// Default 100; "3000000000" overflows Int32, so the converter throws and the default is
        /// used.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("100")]
        public static int OversizeImageLimit
        {
            get { return (int) ReadPropertyValue("OversizeImageLimit"); }
            set { WritePropertyValue("OversizeImageLimit", value); }
        }

        /// <summary>
        /// Default 500; a group separator as in "1,000" does not parse, giving 500.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("500")]
        public static int OversizeModelLimit
        {
            get { return (int) ReadPropertyValue("OversizeModelLimit"); }
            set { WritePropertyValue("OversizeModelLimit", value); }
        }

        /// <summary>
        /// Default 2000 when the key is missing or not a whole number.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("2000")]
        public static int OversizeVolumeLimit
        {
            get { return (int) ReadPropertyValue("OversizeVolumeLimit"); }
            set { WritePropertyValue("OversizeVolumeLimit", value); }
        }

        /// <summary>
        /// Default 0 when absent; a negative number is accepted as stored, since no range is
        /// checked here.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("0")]
        public static int JoyNum
        {
            get { return (int) ReadPropertyValue("JoyNum"); }
            set { WritePropertyValue("JoyNum", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool UseJoyForGeneric
        {
            get { return (bool) ReadPropertyValue("UseJoyForGeneric"); }
            set { WritePropertyValue("UseJoyForGeneric", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool UseStillForGeneric
        {
            get { return (bool) ReadPropertyValue("UseStillForGeneric"); }
            set { WritePropertyValue("UseStillForGeneric", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool AddVideoGraphToROT
        {
            get { return (bool) ReadPropertyValue("AddVideoGraphToROT"); }
            set { WritePropertyValue("AddVideoGraphToROT", value); }
        }

        /// <summary>
        /// An empty stored value and a missing key both read as "".
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("")]
        public static string LegacyCaptureDevice
        {
            get { return (string) ReadPropertyValue("LegacyCaptureDevice"); }
            set { WritePropertyValue("LegacyCaptureDevice", value); }
        }

        /// <summary>
        /// Read as four comma-separated integers; "10, 20, 640, 480" gives X=10, Y=20, Width=640,
        /// Height=480, and text that does not convert gives the all-zero default.
        /// </summary>
        [SettingSection("General")]
        [SettingDefault("0, 0, 0, 0")]
        public static Rectangle LegacyCaptureBounds
        {
            get { return (Rectangle) ReadPropertyValue("LegacyCaptureBounds"); }
            // Written back through the same converter and invariant culture, in a form the getter
            // parses again.
            set { WritePropertyValue("LegacyCaptureBounds", value); }
        }

        /// <summary>
        /// Properties in this section are looked up under "Dicom"; moving one to another section
        /// leaves existing entries under the old section unread.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("False")]
        public static bool IgnoreInvalidDicomHeader
        {
            get { return (bool) ReadPropertyValue("IgnoreInvalidDicomHeader"); }
            set { WritePropertyValue("IgnoreInvalidDicomHeader", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("False")]
        public static bool CompressVolumes
        {
            get { return (bool) ReadPropertyValue("CompressVolumes"); }
            set { WritePropertyValue("CompressVolumes", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("False")]
        public static bool RetainLastVolume
        {
            get { return (bool) ReadPropertyValue("RetainLastVolume"); }
            set { WritePropertyValue("RetainLastVolume", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("False")]
        public static bool UseInternalPatientId
        {
            get { return (bool) ReadPropertyValue("UseInternalPatientId"); }
            set { WritePropertyValue("UseInternalPatientId", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("False")]
        public static bool UseVolumeCache
        {
            get { return (bool) ReadPropertyValue("UseVolumeCache"); }
            set { WritePropertyValue("UseVolumeCache", value); }
        }

        /// <summary>
        /// A folder path kept as plain text; nothing here checks that it exists.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("")]
        public static string VolumeCachePath
        {
            get { return (string) ReadPropertyValue("VolumeCachePath"); }
            set { WritePropertyValue("VolumeCachePath", value); }
        }

        /// <summary>
        /// A folder path kept as plain text; nothing here checks that it exists.
        /// </summary>
        [SettingSection("Dicom")]
        [SettingDefault("")]
        public static string ThreeDeeVolumeDownloadDirectory
        {
            get { return (string) ReadPropertyValue("ThreeDeeVolumeDownloadDirectory"); }
            set { WritePropertyValue("ThreeDeeVolumeDownloadDirectory", value); }
        }

        /// <summary>
        /// Section "Twain" for this and the next property.
        /// </summary>
        [SettingSection("Twain")]
        [SettingDefault("False")]
        public static bool TwainUseBufferedTransfer
        {
            get { return (bool) ReadPropertyValue("TwainUseBufferedTransfer"); }
            set { WritePropertyValue("TwainUseBufferedTransfer", value); }
        }

        /// <summary>
        /// Stored as one INI value; whatever separators it holds are kept untouched.
        /// </summary>
        [SettingSection("Twain")]
        [SettingDefault("")]
        public static string TwainLastSourceList
        {
            get { return (string) ReadPropertyValue("TwainLastSourceList"); }
            set { WritePropertyValue("TwainLastSourceList", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool ApplyDexisDeviceFilter
        {
            get { return (bool) ReadPropertyValue("ApplyDexisDeviceFilter"); }
            set { WritePropertyValue("ApplyDexisDeviceFilter", value); }
        }

        /// <summary>
        /// The DTX Studio Bridge service, on this machine.
        /// </summary>
        [SettingSection("DtxStudio")]
        [SettingDefault("http://localhost:4433")]
        public static string DtxBridgeUrl
        {
            // A key present with an empty value reads back as "", not the default, because empty
            // text still converts for strings; only a missing key yields the default.
            get { return (string) ReadPropertyValue("DtxBridgeUrl"); }
            set { WritePropertyValue("DtxBridgeUrl", value); }
        }

        /// <summary>
        /// The J. Morita i-Dixel service, on this machine.
        /// </summary>
        [SettingSection("JMorita")]
        [SettingDefault("http://localhost:8077/idixel")]
        public static string IDixelServiceUrl
        {
            // Same rule: only a missing key gives the default address, and an empty stored value
            // stays empty.
            get { return (string) ReadPropertyValue("IDixelServiceUrl"); }
            set { WritePropertyValue("IDixelServiceUrl", value); }
        }

        /// <summary>
        /// The Vatech EzBridge service, on this machine.
        /// </summary>
        [SettingSection("Vatech")]
        [SettingDefault("http://localhost:8099/ezbridge")]
        public static string EzBridgeServiceUrl
        {
            // Same rule: only a missing key gives the default address, and an empty stored value
            // stays empty.
            get { return (string) ReadPropertyValue("EzBridgeServiceUrl"); }
            set { WritePropertyValue("EzBridgeServiceUrl", value); }
        }

        /// <summary>
        /// The EzBridge program; empty for its place under Program Files (x86)\VATECH\EzBridge.
        /// </summary>
        [SettingSection("Vatech")]
        [SettingDefault("")]
        public static string EzBridgePath
        {
            // A missing key and an empty value both read as "".
            get { return (string) ReadPropertyValue("EzBridgePath"); }
            set { WritePropertyValue("EzBridgePath", value); }
        }

        /// <summary>
        /// A file path kept as plain text; nothing here checks that it exists.
        /// </summary>
        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string DexisApplicationPath
        {
            get { return (string) ReadPropertyValue("DexisApplicationPath"); }
            set { WritePropertyValue("DexisApplicationPath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string DexisImagesPath
        {
            get { return (string) ReadPropertyValue("DexisImagesPath"); }
            set { WritePropertyValue("DexisImagesPath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string DexisVolumesPath
        {
            get { return (string) ReadPropertyValue("DexisVolumesPath"); }
            set { WritePropertyValue("DexisVolumesPath", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool DexisSearchPatFolder
        {
            get { return (bool) ReadPropertyValue("DexisSearchPatFolder"); }
            set { WritePropertyValue("DexisSearchPatFolder", value); }
        }

        /// <summary>
        /// A file path kept as plain text; nothing here checks that it exists.
        /// </summary>
        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string DexisCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("DexisCorrectionFilePath"); }
            set { WritePropertyValue("DexisCorrectionFilePath", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool DexisUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("DexisUseBinnedCapture"); }
            set { WritePropertyValue("DexisUseBinnedCapture", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string CarinaCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("CarinaCorrectionFilePath"); }
            set { WritePropertyValue("CarinaCorrectionFilePath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool CarinaUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("CarinaUseBinnedCapture"); }
            set { WritePropertyValue("CarinaUseBinnedCapture", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string ClioPrimeCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("ClioPrimeCorrectionFilePath"); }
            set { WritePropertyValue("ClioPrimeCorrectionFilePath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool ClioPrimeUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("ClioPrimeUseBinnedCapture"); }
            set { WritePropertyValue("ClioPrimeUseBinnedCapture", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string DuoCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("DuoCorrectionFilePath"); }
            set { WritePropertyValue("DuoCorrectionFilePath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool DuoUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("DuoUseBinnedCapture"); }
            set { WritePropertyValue("DuoUseBinnedCapture", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("")]
        public static string GemCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("GemCorrectionFilePath"); }
            set { WritePropertyValue("GemCorrectionFilePath", value); }
        }

        [SettingSection("Dexis")]
        [SettingDefault("False")]
        public static bool GemUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("GemUseBinnedCapture"); }
            set { WritePropertyValue("GemUseBinnedCapture", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Planmeca")]
        [SettingDefault("False")]
        public static bool PlanmecaUseBinnedCapture
        {
            get { return (bool) ReadPropertyValue("PlanmecaUseBinnedCapture"); }
            set { WritePropertyValue("PlanmecaUseBinnedCapture", value); }
        }

        /// <summary>
        /// Typed as text, not a number, so whatever is stored comes back unparsed and untrimmed.
        /// </summary>
        [SettingSection("Schick")]
        [SettingDefault("")]
        public static string GeneralSharp
        {
            get { return (string) ReadPropertyValue("GeneralSharp"); }
            set { WritePropertyValue("GeneralSharp", value); }
        }

        [SettingSection("Schick")]
        [SettingDefault("")]
        public static string EndodonticSharp
        {
            get { return (string) ReadPropertyValue("EndodonticSharp"); }
            set { WritePropertyValue("EndodonticSharp", value); }
        }

        [SettingSection("Schick")]
        [SettingDefault("")]
        public static string PeriodonticSharp
        {
            get { return (string) ReadPropertyValue("PeriodonticSharp"); }
            set { WritePropertyValue("PeriodonticSharp", value); }
        }

        [SettingSection("Schick")]
        [SettingDefault("")]
        public static string CariesSharp
        {
            get { return (string) ReadPropertyValue("CariesSharp"); }
            set { WritePropertyValue("CariesSharp", value); }
        }

        [SettingSection("Schick")]
        [SettingDefault("")]
        public static string HygieneSharp
        {
            get { return (string) ReadPropertyValue("HygieneSharp"); }
            set { WritePropertyValue("HygieneSharp", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("Schick")]
        [SettingDefault("False")]
        public static bool UseEdgePro
        {
            get { return (bool) ReadPropertyValue("UseEdgePro"); }
            set { WritePropertyValue("UseEdgePro", value); }
        }

        /// <summary>
        /// Starts false; once true is written and saved, it reads true on later runs.
        /// </summary>
        [SettingSection("Schick")]
        [SettingDefault("False")]
        public static bool SchickBinnedCheckComplete
        {
            get { return (bool) ReadPropertyValue("SchickBinnedCheckComplete"); }
            set { WritePropertyValue("SchickBinnedCheckComplete", value); }
        }

        /// <summary>
        /// This and the next eight settings default to 70 when absent or not a whole number.
        /// </summary>
        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaSupremeGeneralSharp
        {
            get { return (int) ReadPropertyValue("SironaSupremeGeneralSharp"); }
            set { WritePropertyValue("SironaSupremeGeneralSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaSupremeEndodonticSharp
        {
            get { return (int) ReadPropertyValue("SironaSupremeEndodonticSharp"); }
            set { WritePropertyValue("SironaSupremeEndodonticSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaSupremePeriodonticSharp
        {
            get { return (int) ReadPropertyValue("SironaSupremePeriodonticSharp"); }
            set { WritePropertyValue("SironaSupremePeriodonticSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaSupremeRestorativeSharp
        {
            get { return (int) ReadPropertyValue("SironaSupremeRestorativeSharp"); }
            set { WritePropertyValue("SironaSupremeRestorativeSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaSupremeHygieneSharp
        {
            get { return (int) ReadPropertyValue("SironaSupremeHygieneSharp"); }
            set { WritePropertyValue("SironaSupremeHygieneSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaVelocityGeneralSharp
        {
            get { return (int) ReadPropertyValue("SironaVelocityGeneralSharp"); }
            set { WritePropertyValue("SironaVelocityGeneralSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaVelocityEndodonticSharp
        {
            get { return (int) ReadPropertyValue("SironaVelocityEndodonticSharp"); }
            set { WritePropertyValue("SironaVelocityEndodonticSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaVelocityPeriodonticSharp
        {
            get { return (int) ReadPropertyValue("SironaVelocityPeriodonticSharp"); }
            set { WritePropertyValue("SironaVelocityPeriodonticSharp", value); }
        }

        [SettingSection("Sirona")]
        [SettingDefault("70")]
        public static int SironaVelocityRestorativeSharp
        {
            get { return (int) ReadPropertyValue("SironaVelocityRestorativeSharp"); }
            set { WritePropertyValue("SironaVelocityRestorativeSharp", value); }
        }

        /// <summary>
        /// A path kept as plain text; nothing here checks that it exists.
        /// </summary>
        [SettingSection("Hamamatsu")]
        [SettingDefault("")]
        public static string HamamatsuCorrectionPath
        {
            get { return (string) ReadPropertyValue("HamamatsuCorrectionPath"); }
            set { WritePropertyValue("HamamatsuCorrectionPath", value); }
        }

        /// <summary>
        /// Default 100 when absent or unreadable.
        /// </summary>
        [SettingSection("Hamamatsu")]
        [SettingDefault("100")]
        public static int HamamatsuGamma
        {
            get { return (int) ReadPropertyValue("HamamatsuGamma"); }
            set { WritePropertyValue("HamamatsuGamma", value); }
        }

        /// <summary>
        /// This and the next two settings default to 1.
        /// </summary>
        [SettingSection("Hamamatsu")]
        [SettingDefault("1")]
        public static int HamamatsuIntegrationTime
        {
            get { return (int) ReadPropertyValue("HamamatsuIntegrationTime"); }
            set { WritePropertyValue("HamamatsuIntegrationTime", value); }
        }

        [SettingSection("Hamamatsu")]
        [SettingDefault("1")]
        public static int HamamatsuIncidentThreshold
        {
            get { return (int) ReadPropertyValue("HamamatsuIncidentThreshold"); }
            set { WritePropertyValue("HamamatsuIncidentThreshold", value); }
        }

        [SettingSection("Hamamatsu")]
        [SettingDefault("1")]
        public static int HamamatsuIntegrationEndThreshold
        {
            get { return (int) ReadPropertyValue("HamamatsuIntegrationEndThreshold"); }
            set { WritePropertyValue("HamamatsuIntegrationEndThreshold", value); }
        }

        /// <summary>
        /// Properties in this section keep their names as the INI keys, so the keys begin with a
        /// lowercase letter.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("")]
        public static string e2vCorrectionPath
        {
            get { return (string) ReadPropertyValue("e2vCorrectionPath"); }
            set { WritePropertyValue("e2vCorrectionPath", value); }
        }

        [SettingSection("e2v")]
        [SettingDefault("False")]
        public static bool e2vDoNotUseCalibration
        {
            get { return (bool) ReadPropertyValue("e2vDoNotUseCalibration"); }
            set { WritePropertyValue("e2vDoNotUseCalibration", value); }
        }

        [SettingSection("e2v")]
        [SettingDefault("False")]
        public static bool e2vSizeOneSensorBinning
        {
            get { return (bool) ReadPropertyValue("e2vSizeOneSensorBinning"); }
            set { WritePropertyValue("e2vSizeOneSensorBinning", value); }
        }

        /// <summary>
        /// Default 0 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("0")]
        public static int e2vSizeOneSensorGain
        {
            get { return (int) ReadPropertyValue("e2vSizeOneSensorGain"); }
            set { WritePropertyValue("e2vSizeOneSensorGain", value); }
        }

        /// <summary>
        /// Default 85 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("85")]
        public static int e2vSizeOneSensorGamma
        {
            get { return (int) ReadPropertyValue("e2vSizeOneSensorGamma"); }
            set { WritePropertyValue("e2vSizeOneSensorGamma", value); }
        }

        /// <summary>
        /// Default 700 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("700")]
        public static int e2vSizeOneSensorIntegrationTime
        {
            get { return (int) ReadPropertyValue("e2vSizeOneSensorIntegrationTime"); }
            set { WritePropertyValue("e2vSizeOneSensorIntegrationTime", value); }
        }

        /// <summary>
        /// Default 250 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("250")]
        public static int e2vSizeOneTriggeringLevel
        {
            get { return (int) ReadPropertyValue("e2vSizeOneTriggeringLevel"); }
            set { WritePropertyValue("e2vSizeOneTriggeringLevel", value); }
        }

        [SettingSection("e2v")]
        [SettingDefault("False")]
        public static bool e2vSizeTwoRotate180
        {
            get { return (bool) ReadPropertyValue("e2vSizeTwoRotate180"); }
            set { WritePropertyValue("e2vSizeTwoRotate180", value); }
        }

        [SettingSection("e2v")]
        [SettingDefault("False")]
        public static bool e2vSizeTwoSensorBinning
        {
            get { return (bool) ReadPropertyValue("e2vSizeTwoSensorBinning"); }
            set { WritePropertyValue("e2vSizeTwoSensorBinning", value); }
        }

        /// <summary>
        /// Same defaults as the matching settings above: gain 0.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("0")]
        public static int e2vSizeTwoSensorGain
        {
            get { return (int) ReadPropertyValue("e2vSizeTwoSensorGain"); }
            set { WritePropertyValue("e2vSizeTwoSensorGain", value); }
        }

        /// <summary>
        /// Default 85 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("85")]
        public static int e2vSizeTwoSensorGamma
        {
            get { return (int) ReadPropertyValue("e2vSizeTwoSensorGamma"); }
            set { WritePropertyValue("e2vSizeTwoSensorGamma", value); }
        }

        /// <summary>
        /// Default 700 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("700")]
        public static int e2vSizeTwoSensorIntegrationTime
        {
            get { return (int) ReadPropertyValue("e2vSizeTwoSensorIntegrationTime"); }
            set { WritePropertyValue("e2vSizeTwoSensorIntegrationTime", value); }
        }

        /// <summary>
        /// Default 250 when absent or unreadable.
        /// </summary>
        [SettingSection("e2v")]
        [SettingDefault("250")]
        public static int e2vSizeTwoTriggeringLevel
        {
            get { return (int) ReadPropertyValue("e2vSizeTwoTriggeringLevel"); }
            set { WritePropertyValue("e2vSizeTwoTriggeringLevel", value); }
        }

        [SettingSection("Acuity")]
        [SettingDefault("")]
        public static string AcuityConfigDirectory
        {
            get { return (string) ReadPropertyValue("AcuityConfigDirectory"); }
            set { WritePropertyValue("AcuityConfigDirectory", value); }
        }

        /// <summary>
        /// This and the next two settings default to 0.
        /// </summary>
        [SettingSection("Acuity")]
        [SettingDefault("0")]
        public static int AcuityDenoising
        {
            get { return (int) ReadPropertyValue("AcuityDenoising"); }
            set { WritePropertyValue("AcuityDenoising", value); }
        }

        [SettingSection("Acuity")]
        [SettingDefault("0")]
        public static int AcuitySharpness
        {
            get { return (int) ReadPropertyValue("AcuitySharpness"); }
            set { WritePropertyValue("AcuitySharpness", value); }
        }

        [SettingSection("Acuity")]
        [SettingDefault("0")]
        public static int AcuityContrast
        {
            get { return (int) ReadPropertyValue("AcuityContrast"); }
            set { WritePropertyValue("AcuityContrast", value); }
        }

        [SettingSection("Acuity")]
        [SettingDefault("False")]
        public static bool AcuityRequireCalibration
        {
            get { return (bool) ReadPropertyValue("AcuityRequireCalibration"); }
            set { WritePropertyValue("AcuityRequireCalibration", value); }
        }

        /// <summary>
        /// Parsed as UInt32: "-1" fails to convert and gives 0, while values up to 4294967295 are
        /// accepted.
        /// </summary>
        [SettingSection("Bae")]
        [SettingDefault("0")]
        public static uint BaeIntegrationTime
        {
            // The cast unboxes a uint; ReadPropertyValue converts to the property's own type, so
            // it is not an int here.
            get { return (uint) ReadPropertyValue("BaeIntegrationTime"); }
            set { WritePropertyValue("BaeIntegrationTime", value); }
        }

        [SettingSection("Bae")]
        [SettingDefault("False")]
        public static bool BaeDynamicLineCorrection
        {
            get { return (bool) ReadPropertyValue("BaeDynamicLineCorrection"); }
            set { WritePropertyValue("BaeDynamicLineCorrection", value); }
        }

        [SettingSection("Bae")]
        [SettingDefault("False")]
        public static bool BaeSetTriggerParameters
        {
            get { return (bool) ReadPropertyValue("BaeSetTriggerParameters"); }
            set { WritePropertyValue("BaeSetTriggerParameters", value); }
        }

        /// <summary>
        /// Default 0 when absent or unreadable.
        /// </summary>
        [SettingSection("Bae")]
        [SettingDefault("0")]
        public static int BaeBinningThreshold
        {
            get { return (int) ReadPropertyValue("BaeBinningThreshold"); }
            set { WritePropertyValue("BaeBinningThreshold", value); }
        }

        /// <summary>
        /// Default 0 when absent or unreadable.
        /// </summary>
        [SettingSection("Bae")]
        [SettingDefault("0")]
        public static int BaeClusterCounterThreshold
        {
            get { return (int) ReadPropertyValue("BaeClusterCounterThreshold"); }
            set { WritePropertyValue("BaeClusterCounterThreshold", value); }
        }

        [SettingSection("DCAir")]
        [SettingDefault("")]
        public static string DCAirCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("DCAirCorrectionFilePath"); }
            set { WritePropertyValue("DCAirCorrectionFilePath", value); }
        }

        [SettingSection("DCAir")]
        [SettingDefault("False")]
        public static bool DCAirEnableCustomImageFilter
        {
            get { return (bool) ReadPropertyValue("DCAirEnableCustomImageFilter"); }
            set { WritePropertyValue("DCAirEnableCustomImageFilter", value); }
        }

        [SettingSection("DCAir")]
        [SettingDefault("False")]
        public static bool DCAirEnableLogging
        {
            get { return (bool) ReadPropertyValue("DCAirEnableLogging"); }
            set { WritePropertyValue("DCAirEnableLogging", value); }
        }

        /// <summary>
        /// This and the next two settings default to 0.
        /// </summary>
        [SettingSection("DCAir")]
        [SettingDefault("0")]
        public static int DCAirEqDetail
        {
            get { return (int) ReadPropertyValue("DCAirEqDetail"); }
            set { WritePropertyValue("DCAirEqDetail", value); }
        }

        [SettingSection("DCAir")]
        [SettingDefault("0")]
        public static int DCAirEqStrength
        {
            get { return (int) ReadPropertyValue("DCAirEqStrength"); }
            set { WritePropertyValue("DCAirEqStrength", value); }
        }

        [SettingSection("DCAir")]
        [SettingDefault("0")]
        public static int DCAirSmoothStrength
        {
            get { return (int) ReadPropertyValue("DCAirSmoothStrength"); }
            set { WritePropertyValue("DCAirSmoothStrength", value); }
        }

        [SettingSection("Handy")]
        [SettingDefault("")]
        public static string HandyCorrectionFilePath
        {
            get { return (string) ReadPropertyValue("HandyCorrectionFilePath"); }
            set { WritePropertyValue("HandyCorrectionFilePath", value); }
        }

        /// <summary>
        /// Default 100 when absent or unreadable.
        /// </summary>
        [SettingSection("Handy")]
        [SettingDefault("100")]
        public static int HandyGamma
        {
            get { return (int) ReadPropertyValue("HandyGamma"); }
            set { WritePropertyValue("HandyGamma", value); }
        }

        [SettingSection("IRayPluto")]
        [SettingDefault("")]
        public static string IRayPlutoWorkDirectory
        {
            get { return (string) ReadPropertyValue("IRayPlutoWorkDirectory"); }
            set { WritePropertyValue("IRayPlutoWorkDirectory", value); }
        }

        /// <summary>
        /// Default 100 when absent or unreadable.
        /// </summary>
        [SettingSection("ScanX")]
        [SettingDefault("100")]
        public static int ScanXGamma
        {
            get { return (int) ReadPropertyValue("ScanXGamma"); }
            set { WritePropertyValue("ScanXGamma", value); }
        }

        /// <summary>
        /// This and the next two settings default to 1.
        /// </summary>
        [SettingSection("ScanX")]
        [SettingDefault("1")]
        public static int ScanXIntraoralMode
        {
            get { return (int) ReadPropertyValue("ScanXIntraoralMode"); }
            set { WritePropertyValue("ScanXIntraoralMode", value); }
        }

        [SettingSection("ScanX")]
        [SettingDefault("1")]
        public static int ScanXPanoramicMode
        {
            get { return (int) ReadPropertyValue("ScanXPanoramicMode"); }
            set { WritePropertyValue("ScanXPanoramicMode", value); }
        }

        [SettingSection("ScanX")]
        [SettingDefault("1")]
        public static int ScanXCephalometricMode
        {
            get { return (int) ReadPropertyValue("ScanXCephalometricMode"); }
            set { WritePropertyValue("ScanXCephalometricMode", value); }
        }

        [SettingSection("VistaEasy")]
        [SettingDefault("")]
        public static string VistaEasyDeviceType
        {
            get { return (string) ReadPropertyValue("VistaEasyDeviceType"); }
            set { WritePropertyValue("VistaEasyDeviceType", value); }
        }

        [SettingSection("VistaEasy")]
        [SettingDefault("")]
        public static string VistaEasyRegisteredDevice
        {
            get { return (string) ReadPropertyValue("VistaEasyRegisteredDevice"); }
            set { WritePropertyValue("VistaEasyRegisteredDevice", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("VistaEasy")]
        [SettingDefault("False")]
        public static bool VistaEasyMirror
        {
            get { return (bool) ReadPropertyValue("VistaEasyMirror"); }
            set { WritePropertyValue("VistaEasyMirror", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("VistaEasy")]
        [SettingDefault("False")]
        public static bool VistaEasySendPatientId
        {
            get { return (bool) ReadPropertyValue("VistaEasySendPatientId"); }
            set { WritePropertyValue("VistaEasySendPatientId", value); }
        }

        /// <summary>
        /// This and the next four settings are plain text paths or file names, empty by default.
        /// </summary>
        [SettingSection("Sidexis")]
        [SettingDefault("")]
        public static string SidexisPath
        {
            get { return (string) ReadPropertyValue("SidexisPath"); }
            set { WritePropertyValue("SidexisPath", value); }
        }

        [SettingSection("Sidexis")]
        [SettingDefault("")]
        public static string SlidaMailboxPath
        {
            get { return (string) ReadPropertyValue("SlidaMailboxPath"); }
            set { WritePropertyValue("SlidaMailboxPath", value); }
        }

        [SettingSection("Sidexis")]
        [SettingDefault("")]
        public static string SlidaMailboxFile
        {
            get { return (string) ReadPropertyValue("SlidaMailboxFile"); }
            set { WritePropertyValue("SlidaMailboxFile", value); }
        }

        [SettingSection("Sidexis")]
        [SettingDefault("")]
        public static string AgentMailboxPath
        {
            get { return (string) ReadPropertyValue("AgentMailboxPath"); }
            set { WritePropertyValue("AgentMailboxPath", value); }
        }

        [SettingSection("Sidexis")]
        [SettingDefault("")]
        public static string AgentMailboxFile
        {
            get { return (string) ReadPropertyValue("AgentMailboxFile"); }
            set { WritePropertyValue("AgentMailboxFile", value); }
        }

        [SettingSection("Carestream")]
        [SettingDefault("")]
        public static string CarestreamPatientsPath
        {
            get { return (string) ReadPropertyValue("CarestreamPatientsPath"); }
            set { WritePropertyValue("CarestreamPatientsPath", value); }
        }

        [SettingSection("VixWin")]
        [SettingDefault("")]
        public static string VixWinVolumesPath
        {
            get { return (string) ReadPropertyValue("VixWinVolumesPath"); }
            set { WritePropertyValue("VixWinVolumesPath", value); }
        }

        /// <summary>
        /// Absent or unreadable text gives false.
        /// </summary>
        [SettingSection("VixWin")]
        [SettingDefault("False")]
        public static bool VixWinSearchPatFolder
        {
            get { return (bool) ReadPropertyValue("VixWinSearchPatFolder"); }
            set { WritePropertyValue("VixWinSearchPatFolder", value); }
        }

        [SettingSection("PreXion")]
        [SettingDefault("")]
        public static string PreXionApplicationPath
        {
            get { return (string) ReadPropertyValue("PreXionApplicationPath"); }
            set { WritePropertyValue("PreXionApplicationPath", value); }
        }

        [SettingSection("PreXion")]
        [SettingDefault("")]
        public static string PreXionOutputJPEGDirectory
        {
            get { return (string) ReadPropertyValue("PreXionOutputJPEGDirectory"); }
            set { WritePropertyValue("PreXionOutputJPEGDirectory", value); }
        }

        [SettingSection("PreXion")]
        [SettingDefault("")]
        public static string PreXionSharedFolder
        {
            get { return (string) ReadPropertyValue("PreXionSharedFolder"); }
            set { WritePropertyValue("PreXionSharedFolder", value); }
        }

        [SettingSection("ImageWorks")]
        [SettingDefault("")]
        public static string OneRunPath
        {
            get { return (string) ReadPropertyValue("OneRunPath"); }
            set { WritePropertyValue("OneRunPath", value); }
        }

        [SettingSection("Nci")]
        [SettingDefault("")]
        public static string NciLibraryPath
        {
            get { return (string) ReadPropertyValue("NciLibraryPath"); }
            set { WritePropertyValue("NciLibraryPath", value); }
        }

        [SettingSection("RealGUIDE")]
        [SettingDefault("")]
        public static string RealGUIDEPath
        {
            get { return (string) ReadPropertyValue("RealGUIDEPath"); }
            set { WritePropertyValue("RealGUIDEPath", value); }
        }

        [SettingSection("Nemo")]
        [SettingDefault("")]
        public static string NemoStudioPath
        {
            get { return (string) ReadPropertyValue("NemoStudioPath"); }
            set { WritePropertyValue("NemoStudioPath", value); }
        }

        [SettingSection("Nemo")]
        [SettingDefault("")]
        public static string NemoAuthUrl
        {
            get { return (string) ReadPropertyValue("NemoAuthUrl"); }
            set { WritePropertyValue("NemoAuthUrl", value); }
        }

        [SettingSection("Nemo")]
        [SettingDefault("")]
        public static string NemoCenterId
        {
            get { return (string) ReadPropertyValue("NemoCenterId"); }
            set { WritePropertyValue("NemoCenterId", value); }
        }

        [SettingSection("Nemo")]
        [SettingDefault("")]
        public static string NemoUsername
        {
            get { return (string) ReadPropertyValue("NemoUsername"); }
            set { WritePropertyValue("NemoUsername", value); }
        }

        /// <summary>
        /// Stored and returned exactly as given; ProtectString and UnprotectString are separate
        /// calls and are not applied by this property.
        /// </summary>
        [SettingSection("Nemo")]
        [SettingDefault("")]
        public static string NemoPassword
        {
            get { return (string) ReadPropertyValue("NemoPassword"); }
            set { WritePropertyValue("NemoPassword", value); }
        }

        [SettingSection("DSCore")]
        [SettingDefault("")]
        public static string DSCoreApiURL
        {
            get { return (string) ReadPropertyValue("DSCoreApiURL"); }
            set { WritePropertyValue("DSCoreApiURL", value); }
        }

        [SettingSection("DSCore")]
        [SettingDefault("")]
        public static string DSCoreAppURL
        {
            get { return (string) ReadPropertyValue("DSCoreAppURL"); }
            set { WritePropertyValue("DSCoreAppURL", value); }
        }

        [SettingSection("DSCore")]
        [SettingDefault("")]
        public static string DSCoreAPIKey
        {
            get { return (string) ReadPropertyValue("DSCoreAPIKey"); }
            set { WritePropertyValue("DSCoreAPIKey", value); }
        }

        [SettingSection("Shadewave")]
        [SettingDefault("")]
        public static string ShadewaveURL
        {
            get { return (string) ReadPropertyValue("ShadewaveURL"); }
            set { WritePropertyValue("ShadewaveURL", value); }
        }

        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroBaseUrl
        {
            get { return (string) ReadPropertyValue("iTeroBaseUrl"); }
            set { WritePropertyValue("iTeroBaseUrl", value); }
        }

        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroOAuthBaseUrl
        {
            get { return (string) ReadPropertyValue("iTeroOAuthBaseUrl"); }
            set { WritePropertyValue("iTeroOAuthBaseUrl", value); }
        }

        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroClientId
        {
            get { return (string) ReadPropertyValue("iTeroClientId"); }
            set { WritePropertyValue("iTeroClientId", value); }
        }

        /// <summary>
        /// Stored and returned exactly as given; this property applies no conversion to it.
        /// </summary>
        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroClientSecret
        {
            get { return (string) ReadPropertyValue("iTeroClientSecret"); }
            set { WritePropertyValue("iTeroClientSecret", value); }
        }

        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroRedirectUri
        {
            get { return (string) ReadPropertyValue("iTeroRedirectUri"); }
            set { WritePropertyValue("iTeroRedirectUri", value); }
        }

        /// <summary>
        /// The setter writes into memory only; SaveIni must run for a new value to persist.
        /// </summary>
        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroRefreshToken
        {
            get { return (string) ReadPropertyValue("iTeroRefreshToken"); }
            set { WritePropertyValue("iTeroRefreshToken", value); }
        }

        /// <summary>
        /// The converter accepts the sign, so with no key this reads -1, and any stored whole
        /// number replaces it.
        /// </summary>
        [SettingSection("iTero")]
        [SettingDefault("-1")]
        public static int iTeroAccountId
        {
            get { return (int) ReadPropertyValue("iTeroAccountId"); }
            set { WritePropertyValue("iTeroAccountId", value); }
        }

        [SettingSection("iTero")]
        [SettingDefault("")]
        public static string iTeroDoctorId
        {
            get { return (string) ReadPropertyValue("iTeroDoctorId"); }
            set { WritePropertyValue("iTeroDoctorId", value); }
        }

        public static void LoadIni()
        {
            // With no file, the current data stays as it is, including any writes made before this
            // call.
            if (!File.Exists(GlobalSettingsPath))
            {
                return;
            }

            var parser = new FileIniDataParser();
            // Replaces the whole document; writes made earlier and not saved are lost. It uses the
            // same encoding as SaveIni so text round-trips.
            _iniData = parser.ReadFile(GlobalSettingsPath, Encoding.Default);
        }

        public static void SaveIni()
        {
            var parser = new FileIniDataParser();
            // Writes every section of the in-memory data, replacing the file's previous contents.
            parser.WriteFile(GlobalSettingsPath, _iniData, Encoding.Default);
        }

        /// <summary>
        /// Whether the [Devices] section offers the device (Name=True), else the default.
        /// </summary>
        public static bool IsDeviceEnabled(string deviceName, bool defaultValue)
        {
            // Checks run in order: a missing section, a missing key, or text bool.TryParse rejects
            // (such as "1" or "yes") gives defaultValue; "Sensor=false" gives false.
            return _iniData.Sections.ContainsSection(DevicesSection) && _iniData[DevicesSection].ContainsKey(deviceName) &&
                   bool.TryParse(_iniData[DevicesSection][deviceName], out var enabled)
                ? enabled
                : defaultValue;
        }

        /// <summary>
        /// Encrypts the text for this machine or user (DPAPI) as Base64; empty stays empty.
        /// </summary>
        public static string ProtectString(string text, DataProtectionScope scope)
        {
            // Null or empty input skips DPAPI and gives "", so empty values round-trip.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // UTF-8 bytes, no extra entropy, Base64 output so it fits in one INI value; with
            // CurrentUser scope only the same user can unprotect it, with LocalMachine only the
            // same machine.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, scope));
        }

        public static string UnprotectString(string protectedText, DataProtectionScope scope)
        {
            // Null or empty input gives "" without calling DPAPI.
            if (string.IsNullOrEmpty(protectedText))
            {
                return string.Empty;
            }

            // Text that is not Base64 throws FormatException, and data protected under another
            // scope, user or machine throws CryptographicException; neither is caught here.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, scope));
        }

        private static object ReadPropertyValue(string propertyName)
        {
            // Passing this class's type lets GetProperty find the static properties declared
            // above, along with their attributes.
            return SettingsUtility.ReadPropertyValue(_iniData, propertyName, typeof(AgentSettings));
        }

        private static void WritePropertyValue(string propertyName, object value)
        {
            // The setter's value is converted by the property's declared type, not by the runtime
            // type of the object.
            SettingsUtility.WritePropertyValue(_iniData, propertyName, typeof(AgentSettings), value);
        }
    }
}
