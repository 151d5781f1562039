/*
 * Runs a panoramic X-ray sensor as a device and connects it to a state machine, a real-time
 * manager, a sensor controller and a control-module manager. Commands from the state machine are
 * queued by OnSignalFromStm. A background pump in SensorCommandPump drains that queue and turns
 * each command into sensor-controller calls or replies sent through SignalToStm. Sensor-controller
 * messages pass through InvokeSCMessageHandler under one lock. InComingMsgHandler uses them to
 * update StmStatus and timeouts, correct and lay out finished images, run the calibration
 * procedures, and forward results to DeviceMessageEvent subscribers. A heartbeat thread started by
 * DeviceOpen polls StmStatus to connect, ping, send queued setup requests and time out stuck
 * states. DeviceClose stops that thread and tears the managers down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;
using System.Threading;
using System.Windows.Forms;

using SolriDor;
using SolriDor.Common;
using SolriDor.Generics;
using SolriDor.Filters;
using static SolriDor.Filters.CalibrationStorage;
using SolriDor.Panoramic.SensorController;
using SolriDor.Panoramic.Stm;
using SolriDor.Panoramic.Rtc;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.Panoramic.WinCE;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Implements both halves of the sensor's state-machine contract: commands arrive as
    /// StmToSensorEventArgs through the delegate from SignalFromStmHandler, and states leave as
    /// StmFromSensorEventArgs through the delegate set on SignalToStmHandler.
    /// </summary>
    public class ProductPANDevice : DeviceBase, IStmCommunicableFromStm<StmToSensorEventArgs>, IStmCommunicableToStm<StmFromSensorEventArgs>
    {
        private Control owner_control;
        /// <summary>
        /// Shared by all instances. Events use numeric ids grouped by source: 5000s for
        /// state-machine commands and status checks, 9000s for the collimator calibration analysis.
        /// </summary>
        public static TraceSource PanDeviceTraceSource = new TraceSource("Panoramic.PanDevice");

        /// <summary>
        /// Counts how many kvScanRate-sized blocks of ImageAECProfile have received kV and mA
        /// during the current exposure. rtc_profile_update advances it by one per exposing event
        /// and returns it to 0 when exposure stops.
        /// </summary>
        private ushort kvProfilelIndex = 0;
        public ushort KvProfileIndex
        {
            get { return kvProfilelIndex; }
            set { kvProfilelIndex = value; }
        }
        /// <summary>
        /// Results of the last verify-calibration pass in InComingMsgHandler: the mean and the
        /// spread of column averages of the dark frame. SignalToStm copies both into the reply for
        /// SignalCompleted or ExposureSaturated.
        /// </summary>
        public ushort FlatFieldStdDev = 0;
        public ushort AverageGain = 0;

        /// <summary>
        /// Segment delay from the last ArmSubSystem or SetSegmentationMap command. Outgoing images
        /// carry it as CurrentLength, and SimulateAcquisition shortens the demo image by
        /// ImageOffset times 0.2 columns.
        /// </summary>
        private ushort imageOffset;
        public ushort ImageOffset
        {
            get { return imageOffset; }
            set { imageOffset = value; }
        }

        private Thread PreviewThread;
        /// <summary>
        /// Reads the map from the state machine's last system state, not the local segmentMap
        /// field. The value is cut to a byte before widening, so a map of 300 reads as 44.
        /// GetStmState returns null until InitializeComponents has run.
        /// </summary>
        public ushort SegmentMap
        {
            get { return (byte)GetStmState().LastSystemState.AcquisitionParameters.CurrentSegmentationMap; }
        }

        /// <summary>
        /// Test-tool copies of the same frame at three stages: raw as received, after calibration
        /// pre-filters, and after final layout. They are taken only while TestToolClose is false.
        /// </summary>
        public PFImage ImageSnapshot1 = null;
        public PFImage ImageSnapshot2 = null;
        public PFImage ImageSnapshot3 = null;
        /// <summary>
        /// Preview strips sent since the panel was last cleared. A value of 0 makes the next
        /// preview call clear the panel first.
        /// </summary>
        private int previewChunkCount = 0;

        private bool disposed = false;
        private bool isCaptureCancel = false;
        private bool isARPTableCleanedup = false;

        /// <summary>
        /// True from the ConnectSensor command until the first heartbeat or until BootUpDelay is
        /// used up. While it is true, the heartbeat loop keeps retrying in Initializing instead of
        /// giving up and moving to On.
        /// </summary>
        private bool isInitialBootUp;
        /// <summary>
        /// Keeps the heartbeat loop alive and makes a repeated DeviceOpen return at once.
        /// DeviceClose clears it so the loop ends after its current pass.
        /// </summary>
        private bool isPanoramicRunning = false;
        /// <summary>
        /// Set by RecallLastImage. While set, GET previews take the resend path and a first-pass
        /// TMJ image is still forwarded. It is cleared after each finished image or any handler
        /// exception.
        /// </summary>
        private bool isImagerecall = false;

        /// <summary>
        /// Milliseconds left in the current timed state. Handlers and DeviceCapture set it, and
        /// each heartbeat pass in a waiting state subtracts IdlePollingTime. Example: 80000 is
        /// reduced on 37 passes (to -1400), and the 38th pass gives up on the state.
        /// </summary>
        private int CurrentStateTimeout = 0;

        private int PreviewChunksize;
        /// <summary>
        /// Written into the SENSOR_SETUP record of each calibration file saved by SaveCalFile.
        /// </summary>
        private int AFEGain = 255;
        private int AFEOffset;
        /// <summary>
        /// Marker values sent as ExposureThreshold or MaxIntegrationTime setup requests. When the
        /// sensor echoes one in a SETPARAM reply during a service procedure, the handler starts the
        /// matching capture: DKTHRESHOLD starts dark calibration, TDITHRESHOLD starts angle
        /// calibration, and TDITHRESHOLD1 starts sensor alignment. NONTDITHRESHOLD restores normal
        /// integration. The comparison is exact string equality, so the values must stay distinct.
        /// </summary>
        private string DKTHRESHOLD = "1";
        private string TDITHRESHOLD = "500";
        private string TDITHRESHOLD1 = "502";
        private string NONTDITHRESHOLD = "0";

        public int BootUpDelay
        {
            get { return bootUpDelay; }
            set { bootUpDelay = value; }
        }
        /// <summary>
        /// The configuration holds seconds and this field holds milliseconds; a configured 30
        /// becomes 30000.
        /// </summary>
        private int bootUpDelay = PanoramicConfiguration.PanServerProperties.BootUpDelay * 1000;
        
        // these are the default PAN timeouts
        private int IdlePollingTime = 2200;
        /// <summary>
        /// Wait for the first heartbeat after SensorController.DeviceOpen in the Initializing and
        /// On states. DeviceClose sets it to 1 so any later wait gives up almost at once.
        /// </summary>
        private int HeartbitTimeout = 30000;
        /// <summary>
        /// Timeout for each wait in SensorStatus and in the transfer states, and the default
        /// timeout attached to every queued setup request.
        /// </summary>
        private int StatusHeartbitTimeout = 4000;
        /// <summary>
        /// Countdown used in CalibrationDelay while the sensor waits for X-rays. DeviceOpen
        /// replaces it with the configured ready-state timeout plus 60000.
        /// </summary>
        private int WaitXrayTimeout = 960000;
        /// <summary>
        /// Sent to the sensor as its XRayTimeout parameter by SensorSetupInit.
        /// </summary>
        private int SensorXrayTimeout = 970;
        /// <summary>
        /// Countdowns for the Exposing state, for entering a transfer, and for a finished 16-bit
        /// image.
        /// </summary>
        private int AcqusitionTimeout = 80000;
        private int ImageTransferTimeout = 80000;
        private int ImageAcquiredTimeout = 120000;
        /// <summary>
        /// Limits on consecutive missed beats. The counter is post-incremented and compared with
        /// &gt;, so NotReadyCountMax 1 acts on the third miss in a row. OfflineCountMax 30 resets
        /// the sensor on the 32nd.
        /// </summary>
        private int NotReadyCountMax = 1;
        private int OfflineCountMax = 30;
        
        /// <summary>
        /// Current sensor state. The heartbeat loop acts on it and message handlers move it.
        /// SetState writes it under stateLock.
        /// </summary>
        private StmSensorState StmStatus = StmSensorState.Initializing;
        /// <summary>
        /// Result of the last calibration load or CalibrateSernsorProc run, exposed through
        /// SensorErrorState.
        /// </summary>
        private SensorCalibrationErrors sensorErrorState = SensorCalibrationErrors.Unknown;
        /// <summary>
        /// Created in GetSensorManager during DeviceOpen and null before that. DeviceCapture,
        /// DeviceCaptureClose and DeviceGet return failure while it is null.
        /// </summary>
        private SC_Controller SensorController;
        /// <summary>
        /// Calibration record for the current serial number. It holds the gap columns, a blemish
        /// map and one gain profile per calibration point. LoadCalFile fills it, and dark and gain
        /// calibration rebuild it.
        /// </summary>
        public SENSOR_CAL SensorCal;
        public SENSOR_SETUP SensorSetup;
        /// <summary>
        /// Correction mode from configuration, passed to ApplyGainCorrection for every corrected
        /// image.
        /// </summary>
        public ImageCorrection ImageCorrectionType;

        /// <summary>
        /// Segmentation map from the latest arm, recall or SetSegmentationMap command. Outgoing
        /// images carry it as RemoteTimestamp.
        /// </summary>
        private ushort segmentMap = 0;
        private decimal centerOffset = 0;

        /// <summary>
        /// The setter stores a derived value, not the one assigned: StartOffset minus value times
        /// ScanRate over TDIRate. Example: with StartOffset 100, ScanRate 2 and TDIRate 4,
        /// assigning 10 stores 95, and 95 is what the getter returns.
        /// </summary>
        public decimal CenterOffset
        {
            get { return centerOffset; }
            set
            {
                centerOffset = (decimal)PanoramicConfiguration.CollimatorCalibrationProperties.StartOffset -
                    value * PanoramicConfiguration.CollimatorCalibrationProperties.ScanRate / PanoramicConfiguration.CollimatorCalibrationProperties.TDIRate;
            }
        }

        /// <summary>
        /// One AECData per sensor row, created on the first heartbeat that supplies a serial
        /// number. AEC values come from heartbeats and kV/mA from real-time events, both under
        /// aeclock. The value -1 marks a field not yet filled.
        /// </summary>
        private AECData[] imageAECProfile = null;
        public AECData[] ImageAECProfile
        {
            get { return imageAECProfile; }
            set { imageAECProfile = value; }
        }
        public SensorCalibrationErrors SensorErrorState
        {
            get { return sensorErrorState; }
        }

        public string SaveImageFolderName
        {
            get { return saveImageFolderName; }
            set { saveImageFolderName = value; }
        }
        private string saveImageFolderName = "";

        /// <summary>
        /// Set by each accepted HEARTBEAT and cleared by the heartbeat loop when a wait for the
        /// heartbeat event times out.
        /// </summary>
        private bool isHeartbitReceived = false;
        public bool IsHeartbitReceived
        {
            get { return isHeartbitReceived; }
        }

        /// <summary>
        /// While true, HEARTBEAT messages are dropped before they set the heartbeat event, update
        /// state or reach subscribers. Calibration analysis sets it for its duration, and the
        /// SignalCompleted branch of the heartbeat loop clears it.
        /// </summary>
        private bool heartbitBypass = false;
        public bool HeartbitBypass
        {
            get { return heartbitBypass; }
            set { heartbitBypass = value; }
        }

        /// <summary>
        /// Preview downscale, replaced by the sensor's PreviewZoom reply. The sensor gap columns
        /// are divided by it before being cut from preview strips. Example: gapstart 600, gapend
        /// 660 and zoom 6 pass 99 and 111 to Remove.
        /// </summary>
        private int zoomFactor = 6;
        public int ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }

        /// <summary>
        /// Passed to ApplyGainCorrection for every corrected image.
        /// </summary>
        private int digitalGain = PanoramicConfiguration.PanServerProperties.DigitalGain;
        public int DigitalGain
        {
            get { return digitalGain; }
            set { digitalGain = value; }
        }

        private ushort zeroOffset = (ushort)PanoramicConfiguration.CollimatorCalibrationProperties.ZeroOffset;
        private bool enableZeroOffset = PanoramicConfiguration.CollimatorCalibrationProperties.EnableZeroOffset;

        /// <summary>
        /// When set, angle calibration and sensor alignment report SignalCompleted whatever was
        /// measured. Alignment clears it afterwards. Angle calibration clears it only in a
        /// verification run, and entering a service or calibrate mode also clears it.
        /// </summary>
        private bool collimatorCalBypass = false;
        
        /// <summary>
        /// check if Blades Alignment Cal is bypassed
        /// </summary>
        public bool CollimatorCalBypass
        {
            get { return collimatorCalBypass; }
            set { collimatorCalBypass = value; }
        }
        
        /// <summary>
        /// Expected blade opening in pixels. Angle calibration accepts the measured opening when it
        /// lies within center_offset of this value.
        /// </summary>
        private int collimatorWidth = PanoramicConfiguration.CollimatorCalibrationProperties.CollimatorWidth;
        public int CollimatorWidth
        {
            get { return collimatorWidth; }
            set { collimatorWidth = value; }
        }

        /// <summary>
        /// When true, each heartbeat pass skips all state handling and only reports
        /// SensorBypassState with SensorError.
        /// </summary>
        private bool sensorBypass = false;
        public bool SensorBypass
        {
            get { return sensorBypass; }
            set { sensorBypass = value; }
        }

        /// <summary>
        /// The error sent with the report at the end of every ordinary heartbeat pass.
        /// </summary>
        private StmSensorError sensorError = StmSensorError.NoError;
        public StmSensorError SensorError
        {
            get { return sensorError; }
            set { sensorError = value; }
        }

        private StmSensorState sensorBypassState = StmSensorState.Initializing;
        public StmSensorState SensorBypassState
        {
            get { return sensorBypassState; }
            set { sensorBypassState = value; }
        }

        private bool testToolClose = false;
        public bool TestToolClose
        {
            get { return testToolClose; }
            set { testToolClose = value; }
        }

        /// <summary>
        /// Set by EnterServiceProcedureMode and ExecuteMaintenanceProcedures. It suppresses
        /// preview, and a SETPARAM echo can start a dark, angle or alignment capture only while it
        /// is set.
        /// </summary>
        private bool isServiceProcedure = false;
        public bool IsServiceProcedure
        {
            get { return isServiceProcedure; }
        }

        /// <summary>
        /// While set, SignalToStm passes on only the SensorStatus state, so ordinary state reports
        /// are held back from the state machine during a dark capture.
        /// </summary>
        private bool isDkCalibration = false;
        public bool IsDkCalibration
        {
            get { return isDkCalibration; }
        }

        /// <summary>
        /// Set by DkVerification. The next finished frame is measured for flat-field spread instead
        /// of being used as a gain point.
        /// </summary>
        private bool isVerifyCal = false;
        public bool IsVerifyCal
        {
            get { return isVerifyCal; }
        }

        /// <summary>
        /// While set, the status checks in GetSensorStatus, ArmSubSystem and TransferLastImage are
        /// skipped, and the next finished frame becomes a gain calibration point.
        /// </summary>
        private bool isGainCalibration = false;
        public bool IsGainCalibration
        {
            get { return isGainCalibration; }
        }

        /// <summary>
        /// Set when the sensor echoes TDITHRESHOLD. The next finished frame is analysed for blade
        /// edges, offsets and tilt.
        /// </summary>
        private bool isAngleCalibration = false;
        public bool IsAngleCalibration
        {
            get { return isAngleCalibration; }
        }

        /// <summary>
        /// Set when the sensor echoes TDITHRESHOLD1. The next finished frame is checked only for
        /// the X position of the blade edge.
        /// </summary>
        private bool isSensorAllignment = false;
        public bool IsSensorAllignment
        {
            get { return isSensorAllignment; }
        }

        /// <summary>
        /// Marks an AngleVerification2 run. A bypassed angle calibration clears CollimatorCalBypass
        /// only when this is set.
        /// </summary>
        private bool isVerifyCalibration = false;
        public bool IsVerifyCalibration
        {
            get { return isVerifyCalibration; }
        }

        private bool isVerifySensorAllignment = false;
        public bool IsVerifySensorAllignment
        {
            get { return isVerifySensorAllignment; }
        }


        /// <summary>
        /// Collimator results of the last angle calibration or sensor alignment, in image pixels.
        /// Starting a collimator procedure resets them to zero. SignalToStm sends them with
        /// SignalCompleted or ExposureSaturated.
        /// </summary>
        private ushort centerX = 0;
        private short collimatorLX = 0;
        private short collimatorRX = 0;
        private short collimatorLY = 0;
        private short collimatorRY = 0;
        
        public ushort CenterX
        {
            get { return centerX; }
            set { centerX = value; }
        }
        public short CollimatorLX
        {
            get { return collimatorLX; }
            set { collimatorLX = value; }
        }
        public short CollimatorRX
        {
            get { return collimatorRX; }
            set { collimatorRX = value; }
        }
        public short CollimatorLY
        {
            get { return collimatorLY; }
            set { collimatorLY = value; }
        }
        public short CollimatorRY
        {
            get { return collimatorRY; }
            set { collimatorRY = value; }
        }
        
        /// <summary>
        /// Y position of the blade edge found by the second edge search in angle calibration.
        /// </summary>
        private ushort centerY = 0;
        public ushort CenterY
        {
            get { return centerY; }
        }

        /// <summary>
        /// Blade tilt from EstimateBlades, with the sign flipped for sensor orientation. It is sent
        /// to the state machine with the collimator offsets.
        /// </summary>
        private double angleX = 0;
        public double AngleX
        {
            get { return angleX; }
        }
        
        /// <summary>
        /// True once a calibration file matching the serial number has loaded or a calibration has
        /// been saved. Status checks report NoCalibration while it is false.
        /// </summary>
        private bool isSensorCalibrated = false;
        public bool IsSensorCalibrated
        {
            get { return isSensorCalibrated; }
            set { isSensorCalibrated = value; }
        }

        /// <summary>
        /// Parsed from the CalibrationID of the loaded calibration file and sent with
        /// IdleCompleted.
        /// </summary>
        public DateTime CalibrationTimestamp{ get; set; }

        private string sensorFirmwareVersion = "";
        /// <summary>
        /// Version of the running assembly, reported as StmVersion.
        /// </summary>
        private string stmversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private string cmVersion = "";

        public string SensorFirmwareVersion
        {
            get { return sensorFirmwareVersion; }
        }
        public string StmVersion
        {
            get { return stmversion; }
        }
        public string CmVersion
        {
            get { return cmVersion; }
        }

        /// <summary>
        /// Last dark and gain calibration frames with the gap removed. CalibrateSensor needs both,
        /// and EnterOrLeaveUpdateCalibrateMode clears them.
        /// </summary>
        private PFImage darkCurrentImage = null;
        private PFImage gainOffsetImage = null;

        public PFImage DarkCurrentImage
        {
            get { return darkCurrentImage; }
        }
        public PFImage GainOffsetImage
        {
            get { return gainOffsetImage; }
        }

        /// <summary>
        /// Loaded from embedded TIFF resources when the object is built. TMJ layout stamps R,
        /// rotated 90 degrees, on the first strip and L, rotated 270 degrees, on the second.
        /// </summary>
        private PFImage orientationMarkerL = new PFImage(
            Assembly.GetAssembly(typeof(ProductPANDevice)).GetManifestResourceStream("SolriDor.PanServer.Resources.L.tif"), "TIFF");
        private PFImage orientationMarkerR = new PFImage(
            Assembly.GetAssembly(typeof(ProductPANDevice)).GetManifestResourceStream("SolriDor.PanServer.Resources.R.tif"), "TIFF");

        public PFImage OrientationMarkerL
        {
            get { return orientationMarkerL; }
            set { orientationMarkerL = value; }
        }

        public PFImage OrientationMarkerR
        {
            get { return orientationMarkerR; }
            set { orientationMarkerR = value; }
        }

        /// <summary>
        /// previewImage is the last CAPTURE strip after gap removal and flipping; GET resends it.
        /// tmjImage holds the composite after the first TMJ pass so the second pass can draw into
        /// it.
        /// </summary>
        private PFImage previewImage = null;
        private PFImage tmjImage = null;
        private int tmjPass = 0;

        public PFImage PreviewImage
        {
            get { return previewImage; }
        }

        public PFImage TMJImage
        {
            get { return tmjImage; }
            set { tmjImage = value; }
        }

        private int TMJPass
        {
            get { return tmjPass; }
            set { tmjPass = value; }
        }

        /// <summary>
        /// Descriptive strings returned by their properties. Sensortype is overwritten with the
        /// numeric sensor type on Exposure and Ready heartbeats.
        /// </summary>
        private string sensorMF = "Melravia";
        private string sensorFamily = "PAN";
        private string sensorDescription = "My Sensor";
        private string sensortype = "0";

        private int pixelSizeX = 22; 
        private int pixelSizeY = 22;
        //In pixels
        private int imageSizeX = 1262; 
        private int imageSizeY = 1640;
   
        /// <summary>
        /// Last state passed to SignalToStm, recorded before the check that may stop the signal
        /// from being sent.
        /// </summary>
        public StmSensorState SensorCalibrationState
        {
            get { return sensorCalibrationState; }
        }
        private StmSensorState sensorCalibrationState;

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
        public string Sensortype
        {
            get { return sensortype; }
            set { sensortype = value; }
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

        /// <summary>
        /// Checked by GetSensorStatus, ArmSubSystem and TransferLastImage, which report
        /// PanoramicNotConnected while it is false. Nothing in this class sets it except through
        /// the property.
        /// </summary>
        private bool isPanConnected = false;
        public bool IsPanConnected
        {
            get { return isPanConnected; }
            set { isPanConnected = value; }
        }

        /// <summary>
        /// Toggled by StartPreviewImage and StopPreviewImage. It gates preview strips from CAPTURE
        /// and GET messages, and decides whether a finished image moves the state to
        /// PreviewAcquisitionTransfer.
        /// </summary>
        private bool isPreviewAllowed = false;
        public bool IsPreviewAllowed
        {
            get { return isPreviewAllowed; }
            set { isPreviewAllowed = value; }
        }

        /// <summary>
        /// Both limits report 0 for this device.
        /// </summary>
        public override int XRayTimeoutMax
        {
            get { return 0; }
        }

        public override int XRayTimeoutMin
        {
            get { return 0; }
        }

        /// <summary>
        /// Receives every message this device passes on: finished images, parameter replies and
        /// errors. Handlers run on whichever thread raised the message, such as the command pump or
        /// the sensor-controller callback.
        /// </summary>
        public override event DeviceMessageHandler DeviceMessageEvent;

        /// <summary>
        /// stateLock guards StmStatus writes and the outgoing args ring. clientrequestlock
        /// serializes sensor-controller messages. heartbitLock wraps each heartbeat pass. aeclock
        /// guards the AEC profile. deviceLock serializes preview sending and capture cancel.
        /// </summary>
        private object stateLock = new object();
        private object eventLock = new object();
        private object clientrequestlock = new object();
        private object heartbitLock = new object();
        private object aeclock = new object();
        private object deviceLock = new object();

        /// <summary>
        /// Each constructor runs InitializeDevice, which leaves the device in Initializing. Nothing
        /// connects until DeviceOpen.
        /// </summary>
        public ProductPANDevice()
        {
            InitializeDevice();
        }

        public ProductPANDevice(Control c)
        {
            owner_control = c;
            InitializeDevice();
        }

        public ProductPANDevice(string deviceName)
            : base(deviceName)
        {
            InitializeDevice();
        }

        /// <summary>
        /// Sets the product identity and a target and maximum resolution of 6. It also creates a
        /// sensor object rooted at a Sensors/&lt;Product&gt; folder under the program directory,
        /// and reads the exposure threshold and correction type from configuration. The SetState
        /// call must come before DeviceOpen reads StmStatus.
        /// </summary>
        private void InitializeDevice()
        {
            base.Product = "PAN";
            base.Manufacture = "Melravia";
            base.Name = "PanServer";
            base.Description = "Pan Server";
            base.TargetResolution = 6;
            base.MaxResolution = 6;
            this.DeviceSensor = new SC_Sensor(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product) + Path.DirectorySeparatorChar);
            this.DeviceSensor.CurrentType = IdValueData<ushort>.UNKNOWN;
            base.Threshold = PanoramicConfiguration.PanServerProperties.ExposureThreshold;
            ImageCorrectionType = (ImageCorrection)PanoramicConfiguration.PanServerProperties.CorrectionType;
            SetState(StmSensorState.Initializing);
            DeviceStateTurnOn(DeviceState.Initialized);
        }

        /// <summary>
        /// Runs DeviceClose on the first call only. Later calls find disposed set and do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposed flag is set whether or not disposing was true, so no second call ever
        /// reaches DeviceClose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    DeviceClose();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Interactive configuration is not offered for this device, so it reports failure.
        /// </summary>
        public override CommandResult DeviceConfigure(object owner)
        {
            return CommandResult.COMMAND_RESULT_FAILED;
        }

        #region STM Management
        /// <summary>
        /// Delegate given by the state machine through SignalToStmHandler. SignalToStm calls it
        /// only while signalToStmValid is true.
        /// </summary>
        private event StmSignalInType<StmFromSensorEventArgs> SendSignalToStm;

        private volatile bool signalToStmValid = false;
        private object CommandLock = new object(); //Synchronize all requests from the State Machine
        /// <summary>
        /// Filled by OnSignalFromStm and drained in FIFO order by SensorCommandPump, both under
        /// CommandLock.
        /// </summary>
        private Queue<StmToSensorEventArgs> CommandQueue = new Queue<StmToSensorEventArgs>();
        /// <summary>
        /// Current node of a pre-allocated linked list of outgoing args. SignalToStm moves to the
        /// next node for each signal so a node already handed to the state machine is not reused at
        /// once.
        /// </summary>
        private StmFromSensorEventArgs scArgs = new StmFromSensorEventArgs();

        /// <summary>
        /// Gives out the live queue itself; callers that touch it must take CommandLock as the pump
        /// does.
        /// </summary>
        public Queue<StmToSensorEventArgs> commandQueue
        {
            get
            {
                return CommandQueue;
            }
        }

        /// <summary>
        /// Each read makes a new delegate bound to OnSignalFromStm. The state machine stores it to
        /// push commands into this object.
        /// </summary>
        public StmSignalOutType<StmToSensorEventArgs> SignalFromStmHandler
        {
            get { return new StmSignalOutType<StmToSensorEventArgs>(OnSignalFromStm); }
        }

        /// <summary>
        /// A null value only disables sending and keeps the old delegate. A non-null value replaces
        /// the delegate and enables sending again.
        /// </summary>
        public StmSignalInType<StmFromSensorEventArgs> SignalToStmHandler
        {
            set
            {
                if (value != null)
                {
                    SendSignalToStm = value;
                    signalToStmValid = true;
                }
                else
                {
                    signalToStmValid = false;
                }
            }
        }

        /// <summary>
        /// Ignores null. Otherwise queues a new args object built from the caller's command and
        /// parameter objects rather than the caller's own object. Monitor.Pulse wakes the pump at
        /// once instead of at its next timed check.
        /// </summary>
        private void OnSignalFromStm(StmToSensorEventArgs args)
        {
            if (args == null) return;
            lock (CommandLock)
            {
                CommandQueue.Enqueue(new StmToSensorEventArgs(args.CurrentCommand, args.CurrentParameters, args.CurrentMaintenanceParameters));
                Monitor.Pulse(CommandLock);
            }
        }

        /// <summary>
        /// Records the state, then fills the next node of the args ring and calls the state
        /// machine's delegate, all under stateLock. Status carries the error. IdleCompleted carries
        /// type, serial number, firmware and calibration data. SignalCompleted and
        /// ExposureSaturated carry the error plus collimator and flat-field results. Nothing is
        /// sent without a delegate, or during dark calibration unless the state is SensorStatus.
        /// </summary>
        private void SignalToStm(StmSensorState state, StmSensorError error)
        {
            lock (stateLock)
            {
                sensorCalibrationState = state;
                if (!signalToStmValid || (IsDkCalibration && state != StmSensorState.SensorStatus)) return;

                // A fresh ring starts with an empty current node, which is used in place. Once a
                // node has been sent, each later call moves on to the next node.
                if (!scArgs.IsEmpty)
                {
                    if (!scArgs.Next.IsEmpty)
                    {
                        try
                        {
                            // When the next node is still marked in use, more links are requested
                            // first. An out-of-memory failure drops this one signal after tracing
                            // it.
                            scArgs.AllocateLinks(PanoramicConfiguration.CommSensorProperties.EventArgsListCapacity);
                        }
                        catch (OutOfMemoryException ex)
                        {
                            MelraviaTrace.TraceException("Ignored: ", ex);
                            return;
                        }
                    }
                    scArgs = scArgs.Next;
                }

                scArgs.CurrentState = state;
                if (scArgs.CurrentState == StmSensorState.Status)
                {
                    scArgs.CurrentError = error;
                }
                else if (scArgs.CurrentState == StmSensorState.IdleCompleted)
                {
                    scArgs.CurrentParameters.Type = "Panoramic";
                    scArgs.CurrentParameters.SerialNumber = this.SerialNumber;
                    scArgs.CurrentParameters.SetFirmwareVersion(SensorFirmwareVersion);
                    scArgs.CurrentParameters.Calibrated = IsSensorCalibrated;
                    scArgs.CurrentParameters.CalibrationTimestamp = CalibrationTimestamp;
                }
                else if (scArgs.CurrentState == StmSensorState.SignalCompleted || scArgs.CurrentState == StmSensorState.ExposureSaturated)
                {
                    scArgs.CurrentError = error;
                    scArgs.CollimatorParameters.InitialCenterX = centerX;
                    scArgs.CollimatorParameters.OffsetLeftX = collimatorLX;
                    scArgs.CollimatorParameters.OffsetLeftY = collimatorLY;
                    scArgs.CollimatorParameters.OffsetRightX = collimatorRX;
                    scArgs.CollimatorParameters.OffsetRightY = collimatorRY;
                    scArgs.CollimatorParameters.AngleX = angleX;
                    scArgs.CurrentParameters.StandardDeviation = FlatFieldStdDev;
                    scArgs.CurrentParameters.AverageGain = AverageGain;
                }
                // Marking the node in use before the call makes the next SignalToStm move past it.
                scArgs.IsEmpty = false;
                SendSignalToStm(scArgs);
            }
        }

        /// <summary>
        /// Reads the queue poll interval, pre-allocates the args ring and starts the pump as a
        /// background thread. InitializeComponents calls it after the state machine has been wired
        /// to this object.
        /// </summary>
        private void RunManager()
        {
            commandQueueCheckInterval = PanoramicConfiguration.CommSensorProperties.CommandQueueCheckInterval;
            // Monitor.Wait returns at once for 0 and waits forever for -1, so the interval is kept
            // at 1 ms or more and the loop still checks IsTerminating.
            if (commandQueueCheckInterval < 1) commandQueueCheckInterval = 1;
            IsTerminating = false;
            scArgs.AllocateLinks(PanoramicConfiguration.CommSensorProperties.EventArgsListCapacity);
            CommandPumpThread = new System.Threading.Thread(SensorCommandPump);
            CommandPumpThread.IsBackground = true;
            CommandPumpThread.Name = "SensorCommandPump";
            CommandPumpThread.Start();
        }

        /// <summary>
        /// Sets IsTerminating so the pump returns at its next wake-up. It waits
        /// TerminateWaitInterval for the pump to finish and then signals terminationDoneEvent,
        /// which FinalizeComponents waits on.
        /// </summary>
        private void TerminateManager(ManualResetEvent terminationDoneEvent)
        {
            this.IsTerminating = true;
            try
            {
                // An abort is attempted if the pump outlives the wait. Any exception from Join or
                // Abort is swallowed so the done event is still set.
                if (CommandPumpThread != null && !CommandPumpThread.Join(PanoramicConfiguration.CommSensorProperties.TerminateWaitInterval)) CommandPumpThread.Abort();
            }
            catch { }
            CommandPumpThread = null;
            if (terminationDoneEvent != null) terminationDoneEvent.Set();
        }

        private int commandQueueCheckInterval;
        private Thread CommandPumpThread = null;
        private volatile bool IsTerminating = false; //Set this when a caller wants to dry up the queue and terminate operation
        /// <summary>
        /// Runs on the SensorCommandPump thread. It takes one command at a time under CommandLock
        /// and handles it outside the lock, so OnSignalFromStm never waits on sensor work. Commands
        /// still queued when IsTerminating is set are dropped.
        /// </summary>
        private void SensorCommandPump()
        {
            // we will iterate periodically until we get terminated
            while (!this.IsTerminating)
            {
                // try to get some from the queue
                StmToSensorEventArgs nextCommand;
                lock (this.CommandLock)
                {
                    while (this.CommandQueue.Count == 0)
                    {
                        // wait a while and then check for termination
                        System.Threading.Monitor.Wait(this.CommandLock, commandQueueCheckInterval);
                        if (this.IsTerminating) return;
                    }
                    // at this point we know we got something to process in the queue
                    nextCommand = this.CommandQueue.Dequeue();
                } // unlock

                // Every dequeued command is traced before it is handled, including ones the switch
                // ignores.
                PanDeviceTraceSource.TraceEvent(TraceEventType.Information, 5000, "Received STM command is {0}", nextCommand.CurrentCommand);
                switch (nextCommand.CurrentCommand)
                {
                    // Restarts the boot-up grace period, so the heartbeat loop keeps retrying the
                    // connection instead of moving straight to On.
                    case StmCommandToSensor.ConnectSensor:
                        bootUpDelay = PanoramicConfiguration.PanServerProperties.BootUpDelay * 1000;
                        isInitialBootUp = true;
                        StmStatus = StmSensorState.Initializing;
                        break;

                    // Passes the reset straight to the sensor controller; StmStatus is left as it
                    // is.
                    case StmCommandToSensor.ResetSensor:
                        SensorController.DeviceReset();
                        break;

                    // Closes the capture only when one may be running: not during dark
                    // calibration, and not in Initializing, On or Ready. A recall in progress is
                    // abandoned.
                    case StmCommandToSensor.CancelAcquisition:
                        if (!this.IsDkCalibration &&
                        StmStatus != StmSensorState.Initializing &&
                        StmStatus != StmSensorState.On &&
                        StmStatus != StmSensorState.Ready
                        )
                        {
                            SensorController.DeviceCaptureClose();
                            isImagerecall = false;
                        }
                        break;

                    // Reports PanoramicNotConnected first, then NoCalibration, otherwise Ready.
                    // During gain calibration it sends nothing.
                    case StmCommandToSensor.GetSensorStatus:
                        if (!IsGainCalibration)
                        {
                            if (!isPanConnected)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5011, "Error detected: {0}", StmSensorError.PanoramicNotConnected);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.PanoramicNotConnected);
                            }
                            else if (!isSensorCalibrated)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5012, "Error detected: {0}", StmSensorError.NoCalibration);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.NoCalibration);
                            }
                            else // no error detected...
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 5013, "No Error detected");
                                this.SignalToStm(StmSensorState.Ready, StmSensorError.SensorReady);
                            }
                        }
                        break;

                    // Outside gain calibration, checks connection and calibration, reports Ready,
                    // and stores the segment delay and map. Preview state is then reset and a
                    // corrected capture requested, also during gain calibration.
                    case StmCommandToSensor.ArmSubSystem:
                        if (!IsGainCalibration)
                        {
                            if (!isPanConnected)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5001, "Error detected: {0}", StmSensorError.PanoramicNotConnected);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.PanoramicNotConnected);
                                break;
                            }

                            if (!isSensorCalibrated)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5002, "Error detected: {0}", StmSensorError.NoCalibration);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.NoCalibration);
                                break;
                            }
                            PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 5003, "No Error detected");
                            this.SignalToStm(StmSensorState.Ready, StmSensorError.SensorReady); // keep going and arm the system...
                            // A delay of -1 means no delay and is stored as 0; any other value is
                            // cast to ushort.
                            if (nextCommand.CurrentParameters.SegmentDelayTime != -1)
                            {
                                ImageOffset = (ushort)nextCommand.CurrentParameters.SegmentDelayTime;
                            }
                            else
                            {
                                ImageOffset = 0;
                            }

                            segmentMap = (byte)nextCommand.CurrentParameters.CurrentSegmentationMap;
                        }

                        this.previewImage = null;
                        this.previewChunkCount = 0;

                        // DeviceCapture sends nothing and returns failure unless StmStatus is
                        // SensorStatus.
                        DeviceCapture(ImageMode.Corrected);

                        // While the test tool is open, snapshots from the previous image are
                        // dropped before the new capture.
                        if (!TestToolClose)
                        {
                            ImageSnapshot1 = null;
                            ImageSnapshot2 = null;
                            ImageSnapshot3 = null;
                        }
                        break;

                    // Outside gain calibration, checks connection and calibration and reports
                    // Status with SensorReady. An image is requested only while the sensor waits
                    // for or is in exposure, and the acquisition timeout is restarted.
                    case StmCommandToSensor.TransferLastImage:
                        if (!IsGainCalibration)
                        {
                            if (!isPanConnected)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5021, "Error detected: {0}", StmSensorError.PanoramicNotConnected);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.PanoramicNotConnected);
                                break;
                            }
                            if (!isSensorCalibrated)
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5022, "Error detected: {0}", StmSensorError.NoCalibration);
                                this.SignalToStm(StmSensorState.Status, StmSensorError.NoCalibration);
                                break;
                            }
                            PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 5023, "No Error detected");
                            this.SignalToStm(StmSensorState.Status, StmSensorError.SensorReady); // keep going to transfer last image to PC...
                        }

                        // In any other state the command only produces the status reply above.
                        if (StmStatus == StmSensorState.CalibrationDelay || StmStatus == StmSensorState.Exposing)
                        {
                            SensorController.DeviceGet(ImageMode.Raw);
                            CurrentStateTimeout = AcqusitionTimeout;
                        }
                        break;

                    // Stores the map and delay without arming a capture; they are stamped on the
                    // next outgoing image.
                    case StmCommandToSensor.SetSegmentationMap:
                        segmentMap = (byte)nextCommand.CurrentParameters.CurrentSegmentationMap;
                        ImageOffset = (ushort)nextCommand.CurrentParameters.SegmentDelayTime;
                        break;

                    // Builds a finished image without the sensor. It loads a TIFF or the embedded
                    // demo bitmap, pastes it onto a blank canvas shifted by the segment delay, and
                    // for TMJ and bitewing rearranges it like real images. The result goes
                    // straight to DeviceMessageEvent subscribers. DataLength tags the layout: 4
                    // bitewing, 1 TMJ, 0 otherwise here.
                    case StmCommandToSensor.SimulateAcquisition:
                        DeviceMessage m = new DeviceMessage();
                        m.IsImage = true;
                        m.IsImageCompleted = true;
                        m.PdsImage = new PDSImage();
                        m.DataLength = 0;
                        try
                        {
                            String str = null;
                            // Fill value for the canvas area that the shifted image leaves
                            // uncovered.
                            ushort backgroungcolor = 0xFB4F;

                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.PAN)
                            {
                                str = "Demo.tiff";
                            }
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.ePAN)
                            {
                                str = "Demo.tiff";
                            }
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.Bytewing)
                            {
                                str = "Demo.tiff";
                                m.DataLength = 4;
                                ImageOffset = 0;
                            }
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.TMJ)
                            {
                                str = "Demo.tiff";
                                m.DataLength = 1;
                            }
                            // A projection outside the four checked leaves str null and uses the
                            // embedded demo bitmap; a missing file does the same.
                            if (str == null)
                            {
                                m.PdsImage.LoadFromBmp(SolriDor.PanServer.Properties.Resources.DemoImage);
                            }
                            else if (File.Exists(str))
                            {
                                FileStream stream = new FileStream(str, FileMode.Open, FileAccess.Read, FileShare.Read);
                                m.PdsImage.FilterImage = LoadImage(stream, "TIFF");
                            }
                            else
                            {
                                m.PdsImage.LoadFromBmp(SolriDor.PanServer.Properties.Resources.DemoImage);
                            }
                            // Canvas buffer of line DWORDs times 4 bytes times height, matching
                            // the loaded image's stride. Example: 631 DWORDs per line and height
                            // 1640 give 4,139,360 bytes of 16-bit gray.
                            byte[] pixels = new byte[m.PdsImage.FilterImage.NumLineDWords * 4 * m.PdsImage.FilterImage.Size.H];
                            PFImage sim1 = new PFImage(pixels, 16, 0, m.PdsImage.FilterImage.Size.H, m.PdsImage.FilterImage.Size.W, m.PdsImage.FilterImage.NumLineDWords, ImageChromaticity.GRAY_IMAGE, true);
                            sim1.Fill(backgroungcolor);
                            //Panoramic TMJ
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.TMJ)
                            {
                                // TMJ layout: a strip of width W/5 from column 1 and one from the
                                // last W/5 columns get orientation markers. The source is then
                                // cleared, and the strips are pasted into a four-strip composite
                                // over two passes.
                                ushort imgHeight = m.PdsImage.FilterImage.Size.H;
                                ushort imgWidth = m.PdsImage.FilterImage.Size.W;
                                ushort oFset = 1; // offset from the beginning of the offset marker
                                ushort segSize = (ushort)(imgWidth / 5);    // Segment size
                                ushort broder = 30;
                                // Four strips plus three borders must fit the width. Since the
                                // strip is W/5, this throws only for narrow images, e.g. W 400
                                // gives 320+90 = 410. The empty catch below swallows it, and the
                                // partly built message is still sent.
                                if (segSize * 4 + 3 * broder > imgWidth)
                                {
                                    throw new ArgumentOutOfRangeException("TMJ segment length and/or boarder size is too big");
                                }

                                // The pass number comes from the state machine's current image
                                // index; pass 2 is the second TMJ exposure.
                                TMJPass = GetStmState().LastSystemState.AcquisitionParameters.CurrentImageIndex;
                                PFImage tmj1 = new PFImage(m.PdsImage.FilterImage);
                                tmj1.Trimm(0, oFset, imgHeight, (ushort)(oFset + segSize));
                                tmj1.AddImage(orientationMarkerR, PFImage.ImageOrientation.Rotate90, 10, 10, true);
                                PFImage tmj2 = new PFImage(m.PdsImage.FilterImage);
                                tmj2.Trimm(0, (ushort)(imgWidth - segSize), imgHeight, imgWidth);
                                tmj2.AddImage(orientationMarkerL, PFImage.ImageOrientation.Rotate270, 10, 10, true);

                                // The strip copies were taken before this fill, so the source can
                                // be cleared to the TMJ filler and reused as the canvas.
                                m.PdsImage.FilterImage.Fill((ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJFiller); //Background/Dark

                                // From pass 2 on, drawing goes into the composite stored after
                                // pass 1, when there is one.
                                if (TMJPass > 1 && TMJImage != null) m.PdsImage.FilterImage = TMJImage;
                                int x1 = 0;
                                int x2 = 0;
                                // Pass 2 fills the inner slots and other passes the outer ones.
                                // Example: W 1000, strip 200, border 30: pass 1 pastes at 55 and
                                // 745, pass 2 at 285 and 515, leaving 30-column gaps between all
                                // four strips.
                                if (TMJPass == 2)
                                {
                                    x1 = imgWidth / 2 - (broder / 2 + segSize);
                                    x2 = imgWidth / 2 + broder / 2;
                                }
                                else
                                {
                                    x1 = imgWidth / 2 - (3 * broder / 2 + 2 * segSize);
                                    x2 = imgWidth / 2 + (3 * broder / 2 + segSize);
                                }
                                m.PdsImage.FilterImage.AddImage(tmj1, PFImage.ImageOrientation.Rotate0, x1, 0, false);
                                m.PdsImage.FilterImage.AddImage(tmj2, PFImage.ImageOrientation.Rotate0, x2, 0, false);

                                // Passes 0 and 1 keep the composite for the next pass. Pass 2 or
                                // later drops it and returns TMJPass to 0.
                                if (TMJPass < 2)
                                {
                                    TMJImage = new PFImage(m.PdsImage.FilterImage);
                                }
                                else
                                {
                                    TMJImage = null;
                                    TMJPass = 0;
                                }
                                m.DataLength = 1;
                            }
                            else
                            {
                                // Cuts ImageOffset times 0.2 columns from the right edge, not
                                // below zero, and pastes the result right-aligned on the canvas.
                                // Example: width 1262 and ImageOffset 100 keep 1242 columns,
                                // pasted at x 20.
                                m.PdsImage.FilterImage.Trimm(0, 0, m.PdsImage.FilterImage.Size.H, (ushort)Math.Max(0, m.PdsImage.FilterImage.Size.W - ImageOffset * 0.2));
                                sim1.AddImage(m.PdsImage.FilterImage, PFImage.ImageOrientation.Rotate0, (int)(ushort)(sim1.Size.W - m.PdsImage.FilterImage.Size.W), 0, false);
                                m.PdsImage.FilterImage = sim1;

                                //Panoramic Bytewing specific
                                if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.Bytewing)
                                {
                                    // Bitewing: two rectangles are cut at fixed fractions of the
                                    // image, rows 45% to 93% and columns 17% to 43% and 56% to
                                    // 82%. The rest is filled with 65000, and the rectangles are
                                    // pasted at 40% and 72% of the width, 34% down. For width 1262
                                    // the first cut spans columns 214 to 542.
                                    ushort bwHeight = m.PdsImage.FilterImage.Size.H;
                                    ushort bwWidth = m.PdsImage.FilterImage.Size.W;

                                    PFImage topBW = new PFImage(m.PdsImage.FilterImage);
                                    topBW.Trimm((ushort)(0.45 * bwHeight), (ushort)(0.17 * bwWidth), (ushort)(0.93 * bwHeight), (ushort)(0.43 * bwWidth));

                                    PFImage bottomBW = new PFImage(m.PdsImage.FilterImage);
                                    bottomBW.Trimm((ushort)(0.45 * bwHeight), (ushort)(0.56 * bwWidth), (ushort)(0.93 * bwHeight), (ushort)(0.82 * bwWidth));

                                    m.PdsImage.FilterImage.Fill(65000);

                                    m.PdsImage.FilterImage.AddImage(topBW, PFImage.ImageOrientation.Rotate0, (int)(ushort)(0.4 * bwWidth), (int)(ushort)(0.34 * bwHeight), false);
                                    m.PdsImage.FilterImage.AddImage(bottomBW, PFImage.ImageOrientation.Rotate0, (int)(ushort)(0.72 * bwWidth), (int)(ushort)(0.34 * bwHeight), false);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Each subscriber gets its own args wrapping the same message, with
                        // segmentMap and ImageOffset stamped into it.
                        if (DeviceMessageEvent != null)
                        {
                            foreach (DeviceMessageHandler fd in DeviceMessageEvent.GetInvocationList())
                            {
                                DeviceMessageArgs args = new DeviceMessageArgs();
                                args.SrvMessage = m;
                                m.RemoteTimestamp = (long)segmentMap;   //These are Panoramic Specific
                                m.CurrentLength = (int)ImageOffset;     //These are Panoramic Specific
                                fd(this, args);
                            }
                        }
                        break;

                    // Acts only in SensorStatus. Outside gain calibration it requires calibration;
                    // during gain calibration it reports SensorReady instead. It then sets recall
                    // mode so the arriving image and GET previews take the recall path, and
                    // requests the last raw image.
                    case StmCommandToSensor.RecallLastImage:
                        if (StmStatus == StmSensorState.SensorStatus)
                        {
                            if (!IsGainCalibration)
                            {
                                if (!isSensorCalibrated)
                                {
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Warning, 5032, "Error detected: {0}", StmSensorError.NoCalibration);
                                    this.SignalToStm(StmSensorState.Status, StmSensorError.NoCalibration);
                                    break;
                                }
                            }
                            else
                            {
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 5033, "No Error detected");
                                this.SignalToStm(StmSensorState.Status, StmSensorError.SensorReady); // keep going to send the image to PC...
                            }
                            // The map comes from the command so the recalled image is stamped with
                            // it, not with the map of the earlier acquisition.
                            segmentMap = (byte)nextCommand.CurrentParameters.CurrentSegmentationMap;
                            isImagerecall = true;
                            this.previewImage = null;
                            this.previewChunkCount = 0;
                            SensorController.DeviceGet(ImageMode.Raw);
                        }
                        break;

                    // Replies IdleCompleted, which SignalToStm fills with type, serial number,
                    // firmware and calibration data.
                    case StmCommandToSensor.SignalCompleted:
                        this.SignalToStm(StmSensorState.IdleCompleted, StmSensorError.NoError);
                        break;

                    // Enters service mode with every procedure flag and the bypass cleared, so no
                    // earlier procedure can catch the next frame.
                    case StmCommandToSensor.EnterServiceProcedureMode:
                        isServiceProcedure = true;
                        isDkCalibration = false;
                        isGainCalibration = false;
                        isAngleCalibration = false;
                        isVerifyCalibration = false;
                        isVerifySensorAllignment = false;
                        isSensorAllignment = false;
                        isVerifyCal = false;
                        this.CollimatorCalBypass = false;
                        break;

                    // Leaves every procedure. It clears the flags and calibration frames and
                    // queues setup requests that restore the normal threshold and integration
                    // time.
                    case StmCommandToSensor.EnterOrLeaveUpdateCalibrateMode:
                        isDkCalibration = false;
                        isGainCalibration = false;
                        isAngleCalibration = false;
                        isVerifyCalibration = false;
                        isServiceProcedure = false;
                        collimatorCalBypass = false;
                        isVerifySensorAllignment = false;
                        isSensorAllignment = false;
                        isVerifyCal = false;
                        darkCurrentImage = null;
                        gainOffsetImage = null;
                        AddSetupRequest("ExposureThreshold", Threshold.ToString(), StatusHeartbitTimeout);
                        AddSetupRequest("MaxIntegrationTime", NONTDITHRESHOLD, StatusHeartbitTimeout);
                        // An empty SerialNumber makes the next heartbeat or SerialNumber reply
                        // reload the sensor identity and its calibration file.
                        SerialNumber = ""; // clear out serial number for future service verification steps
                        break;

                    // Prepares one service procedure. The collimator procedures zero earlier
                    // results and queue the collimator threshold plus a MaxIntegrationTime marker.
                    // Their capture starts later, when the sensor echoes the marker in a SETPARAM
                    // reply.
                    case StmCommandToSensor.ExecuteMaintenanceProcedures:
                        isServiceProcedure = true;
                        MaintenanceProcedure procedure = nextCommand.CurrentMaintenanceParameters.CurrentProcedure;
                        switch (procedure)
                        {
                            // No action here; a dark capture starts from the SETPARAM handler when
                            // ExposureThreshold is echoed with DKTHRESHOLD during a service
                            // procedure.
                            case MaintenanceProcedure.DkDataGraber: //Dark data calibration
                                break;

                            // Starts a raw capture directly when idle in SensorStatus. isVerifyCal
                            // makes the finished frame be measured for flat-field spread.
                            case MaintenanceProcedure.DkVerification: //Dark Value Verification
                                if (StmStatus == StmSensorState.SensorStatus)
                                {
                                    isVerifyCal = true;
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Reset();
                                    CurrentStateTimeout = StatusHeartbitTimeout;
                                    SensorController.DeviceCapture(ImageMode.Raw);
                                }
                                break;

                            // Queues TDITHRESHOLD1, so the echo sets isSensorAllignment and the
                            // frame is checked only for the blade's X position.
                            case MaintenanceProcedure.CollAlign:
                                isSensorAllignment = false;
                                centerX = 0;
                                centerY = 0;
                                collimatorLX = collimatorLY = collimatorRX = collimatorRY = 0;
                                angleX = 0;
                                AddSetupRequest("ExposureThreshold", PanoramicConfiguration.PanServerProperties.CollimatorExposureThreshold.ToString(), StatusHeartbitTimeout);
                                AddSetupRequest("MaxIntegrationTime", TDITHRESHOLD1, StatusHeartbitTimeout);
                                break;

                            // Queues TDITHRESHOLD, so the echo sets isAngleCalibration and the
                            // frame goes through the full blade analysis.
                            case MaintenanceProcedure.AngleCalibration:  //This is calibration tab in Panoramic
                                centerX = 0;
                                centerY = 0;
                                collimatorLX = collimatorLY = collimatorRX = collimatorRY = 0;
                                angleX = 0;
                                AddSetupRequest("ExposureThreshold", PanoramicConfiguration.PanServerProperties.CollimatorExposureThreshold.ToString(), StatusHeartbitTimeout);
                                AddSetupRequest("MaxIntegrationTime", TDITHRESHOLD, StatusHeartbitTimeout);
                                isAngleCalibration = false;
                                break;

                            // Same alignment check as CollAlign, marked as a verification run.
                            case MaintenanceProcedure.AngleVerification:
                                centerX = 0;
                                centerY = 0;
                                collimatorLX = collimatorLY = collimatorRX = collimatorRY = 0;
                                angleX = 0;
                                AddSetupRequest("ExposureThreshold", PanoramicConfiguration.PanServerProperties.CollimatorExposureThreshold.ToString(), StatusHeartbitTimeout);
                                AddSetupRequest("MaxIntegrationTime", TDITHRESHOLD1, StatusHeartbitTimeout);
                                isSensorAllignment = false;
                                isVerifySensorAllignment = true;
                                break;

                            // Same analysis as AngleCalibration, marked as verification so that a
                            // bypass is cleared afterwards.
                            case MaintenanceProcedure.AngleVerification2:  //Verification tab 
                                centerX = 0;
                                centerY = 0;
                                collimatorLX = collimatorLY = collimatorRX = collimatorRY = 0;
                                angleX = 0;
                                AddSetupRequest("ExposureThreshold", PanoramicConfiguration.PanServerProperties.CollimatorExposureThreshold.ToString(), StatusHeartbitTimeout);
                                AddSetupRequest("MaxIntegrationTime", TDITHRESHOLD, StatusHeartbitTimeout);
                                isAngleCalibration = false;
                                isVerifyCalibration = true;
                                break;
                        }
                        break;

                    // Closes any capture. The normal threshold is restored after a dark, angle or
                    // alignment run, and the integration time only after angle or alignment, the
                    // procedures that queue a MaxIntegrationTime marker.
                    case StmCommandToSensor.CancelMaintenanceProcedure:
                        SensorController.DeviceCaptureClose();
                        if (IsDkCalibration || IsAngleCalibration || IsSensorAllignment)
                            AddSetupRequest("ExposureThreshold", Threshold.ToString(), StatusHeartbitTimeout);
                        if (IsAngleCalibration || IsSensorAllignment)
                            AddSetupRequest("MaxIntegrationTime", NONTDITHRESHOLD, StatusHeartbitTimeout);
                        isDkCalibration = false;
                        isGainCalibration = false;
                        isVerifyCal = false;
                        break;

                    // Sends a copy of the stored first-pass TMJ composite as a raw finished image
                    // tagged DataLength 5, then drops it. Nothing is sent when no composite is
                    // stored.
                    case StmCommandToSensor.GetTMJTestPattern:
                        if (tmjImage != null)
                        {
                            DeviceMessageArgs evArgs = new DeviceMessageArgs(
                                new DeviceMessage
                                {
                                    IsCorrect = true,
                                    IsImage = true,
                                    IsImageCompleted = true,
                                    PdsImage =
                                        {
                                            FilterImage = new PFImage(tmjImage),
                                            ImgMode = ImageMode.Raw,
                                            ImageHeight = tmjImage.Size.H,
                                            ImageWidth = tmjImage.Size.W
                                        },
                                    RemoteTimestamp = (long)segmentMap, //These are Panoramic Specific
                                    CurrentLength = (int)ImageOffset,    //These are Panoramic Specific
                                    DataLength = 5
                                });
                            if (DeviceMessageEvent != null)
                            {
                                foreach (DeviceMessageHandler fd in DeviceMessageEvent.GetInvocationList())
                                    fd(this, evArgs);
                            }
                            // Dropping the composite means a later second TMJ pass starts from a
                            // freshly cleared image.
                            tmjImage = null;
                        }
                        break;

                    //To Enable/Disable Image Preview when warming up
                    case StmCommandToSensor.StartPreviewImage:
                        // Only the flag changes; strips already in flight still reach the panel.
                        isPreviewAllowed = true;
                        break;
                    case StmCommandToSensor.StopPreviewImage:
                        isPreviewAllowed = false;
                        break;

                    // Opens the test tool on its own STA thread; a tool that is already open is
                    // left alone.
                    case StmCommandToSensor.ShowSupportTool:
                        PanDeviceTraceSource.TraceEvent(TraceEventType.Information, 5040, "Support Tool activated");
                        this.ShowTestTool(true);
                        break;

                    // Only raises RestartRequired; the pump keeps running until it is terminated.
                    case StmCommandToSensor.TerminateSensorSubsystem:
                        RestartRequired = true;
                        PanDeviceTraceSource.TraceEvent(TraceEventType.Information, 5050, "Server shutdown requested");
                        break;
                }
            } // main while loop
        }


        /// <summary>
        /// Decodes the stream as imgtype and accepts only 16 bits per pixel. An 8-bit TIFF, for
        /// example, throws ArgumentOutOfRangeException.
        /// </summary>
        public static PFImage LoadImage(Stream stream, String imgtype)
        {
            // PFImage reads TIFF with LibTiff (no WPF decoder).
            PFImage outputImage = new PFImage(stream, imgtype);
            if (outputImage.NumBitsPerPixel != 16)
            {
                throw new ArgumentOutOfRangeException("bitmapFrame.Format",
                    outputImage.NumBitsPerPixel, "The image has to be in 16-bit grayscale format.");
            }
            return outputImage;
        }

        #endregion

        #region RTC Profile Management Code

        /// <summary>
        /// helper for detecting image AEC profile from RTC
        /// </summary>
        private void rtc_profile_update(object sender, StmFromRealTimeEventArgs Args)
        {
            // Forwards the event and the raw communication buffers to an open test tool before any
            // profile work.
            if (TestToolPanel != null)
            {
                TestToolPanel.rtcstate_DebugRtcEvent(this, Args, rtcManager.GetRTCCommBuffer(), rtcManager.GetSTMCommBuffer());
            }

            lock (aeclock)
            {
                if (Args.Exposing)
                {
                    try
                    {
                        // Index 0 marks a new exposure, so the kV and mA of every row are reset to
                        // -1 first; AEC values are not reset here.
                        if (KvProfileIndex == 0)
                        {
                            for (int i = 0; i < ImageAECProfile.Length; i++)
                            {
                                ImageAECProfile[i].kV = -1;
                                ImageAECProfile[i].mA = -1;
                            }
                        }
                        // Fills the next kvScanRate rows with the current kV and mA. Example with
                        // kvScanRate 40 and 1640 rows: index 0 fills rows 0 to 39 and index 39
                        // fills 1560 to 1599. Index 40 fails the check (41 times 40 is not below
                        // 1640), so rows 1600 to 1639 keep -1.
                        if ((KvProfileIndex + 1) * kvScanRate < ImageAECProfile.Length)
                        {
                            for (int i = KvProfileIndex * kvScanRate; i < ((KvProfileIndex + 1) * kvScanRate); i++)
                            {
                                ImageAECProfile[i].kV = Args.AcquisitionVoltageLevel;
                                ImageAECProfile[i].mA = Args.AcquisitionCurrentLevel;
                            }
                            KvProfileIndex++;
                        }
                    }
                    catch (Exception e)
                    {
                        MelraviaTrace.TraceException("PAN: RTC Profile update exception: ", e); 
                    }
                }
                else
                {
                    // Any event outside exposure makes the next exposing event start a new
                    // profile.
                    KvProfileIndex = 0;
                }
            }
        }

        #endregion

        #region MsgEvt Handler - Messages from the sensor controller

        /// <summary>
        /// Subscribed to the sensor controller's DeviceMessageEvent. clientrequestlock lets only
        /// one message be processed at a time, so a frame finishes processing before the next
        /// status is handled.
        /// </summary>
        public void InvokeSCMessageHandler(object sender, DeviceMessageArgs arg)
        {
            lock (clientrequestlock)
            {
                InComingMsgHandler(arg);
            }
        }

        /// <summary>
        /// Thread body for recalled images. It resizes the strip, cuts the zoomed gap, rotates it
        /// and flips it vertically, then sends it the way PreviewProc does.
        /// </summary>
        private void ResendPreviewProc(object data)
        {
            if (data == null) return;
            PFImage image = (PFImage)data;
            lock (deviceLock)
            {
                // The first strip of a sequence clears the panel: a block size of 0 makes
                // SendToPreview send ClearPreview.
                if (previewChunkCount == 0) SendToPreview(null, 0, false);
                // A received GET image still has the gap, so the same gap removal and flip CAPTURE
                // applies are done here.
                image.ResizeImage(this.DeviceSensor.PixelsPerMeterX, 1);
                image.Remove((ushort)((SensorCal.gapstart / ZoomFactor) - 1), (ushort)((SensorCal.gapend / ZoomFactor) + 1));
                image.Rotate90();
                FlipImageFilter f = new FlipImageFilter(false, true);
                f.ApplyFilter(image);

                int blockWidth = PanoramicConfiguration.CommControlModuleProperties.PreviewBlockWidth;
                // The size argument is the strip width divided by PreviewBlockWidth. A strip
                // narrower than the block width gives 0, which clears the panel. Once the strip
                // count reaches the block width, the leftover columns are sent too. Example: width
                // 130 and block 8 send 16 each time, and 2 more on the eighth strip.
                SendToPreview(image, image.Size.W / blockWidth, false);
                previewChunkCount++;
                if (previewChunkCount >= blockWidth)
                {
                    int remainder = image.Size.W - image.Size.W / blockWidth * blockWidth;
                    if (remainder > 0) SendToPreview(image, remainder, false);
                }
            }
        }

        /// <summary>
        /// Thread body for ordinary preview strips. It sends strips already prepared by the CAPTURE
        /// handler.
        /// </summary>
        private void PreviewProc(object data)
        {
            if (data == null) return;
            PFImage image = (PFImage)data;
            lock (deviceLock)
            {
                if (previewChunkCount == 0) SendToPreview(null, 0, false);

                // Same block arithmetic as ResendPreviewProc.
                int blockWidth = PanoramicConfiguration.CommControlModuleProperties.PreviewBlockWidth;
                SendToPreview(image, image.Size.W / blockWidth, false);
                previewChunkCount++;
                if (previewChunkCount >= blockWidth)
                {
                    int remainder = image.Size.W - image.Size.W / blockWidth * blockWidth;
                    if (remainder > 0) SendToPreview(image, remainder, false);
                    // After the leftover columns are sent, the count restarts, so the next strip
                    // clears the panel first.
                    previewChunkCount = 0;
                }
            }
        }

        /// <summary>
        /// Set by DeviceSetSaturatedPixelValue on a 0 to 1024 scale.
        /// </summary>
        int saturatedPixelValue = 5;
        /// <summary>
        /// Handles one sensor-controller message. The command switch updates state, timeouts,
        /// parameters and previews. A finished 16-bit image is then corrected, resized, analysed
        /// for any active calibration, rotated and laid out for its projection. lirm decides
        /// whether the finally block forwards the message: it is cleared for bypassed heartbeats,
        /// unknown commands or statuses, partial images and first TMJ passes. Any exception clears
        /// all procedure flags.
        /// </summary>
        private void InComingMsgHandler(DeviceMessageArgs e)
        {
            DeviceMessage lds = null;
            bool lirm = false;
            try
            {
                lds = new DeviceMessage();
                lds = e.SrvMessage;
                lirm = true;
                switch (lds.Command)
                {
                    // A heartbeat ends the boot grace period. Unless bypassed, it then sets the
                    // heartbeat event the watchdog waits on, stores AEC values, loads identity and
                    // calibration on first contact, and updates the state from lds.Status.
                    case "HEARTBEAT":
                        if (isInitialBootUp)
                        {
                            this.BootUpDelay = 0;
                            isInitialBootUp = false;
                        }

                        // A bypassed heartbeat is not forwarded and never reaches the status
                        // switch below.
                        if (HeartbitBypass)
                        {
                            lirm = false;
                            break;
                        }

                        SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        try
                        {
                            isHeartbitReceived = true;
                            // ParamValue holds up to ten "(row,value)" pairs. A trailing comma
                            // lets each pair and its separator be cut away after use. Example:
                            // "(12,340),(13,350)" becomes "(12,340),(13,350),"; the first pass
                            // stores 340 for row 12 and leaves "(13,350),". The loop stops when
                            // fewer than 5 characters remain.
                            if (lds.ParamName == P500ResponseHeader.AEC)
                            {
                                int max_count = 10;
                                int intdex = 0;
                                if (ImageAECProfile != null)
                                {
                                    lds.ParamValue += ",";
                                    for (int i = 0; i < max_count; i++)
                                    {
                                        if (lds.ParamValue.Length < 5) break;
                                        int startind = lds.ParamValue.IndexOf('(');
                                        int endind = lds.ParamValue.IndexOf(')');
                                        String snippet = lds.ParamValue.Substring(startind + 1, endind - 1);
                                        String rowstr = snippet.Substring(0, snippet.IndexOf(','));
                                        intdex = Convert.ToInt32(rowstr);
                                        String valstr = snippet.Substring(snippet.IndexOf(',') + 1,
                                            snippet.Length - snippet.IndexOf(',') - 1);
                                        int value = Convert.ToInt32(valstr);
                                        lock (aeclock)
                                        {
                                            // A row is written only while its aecvalue is still -1
                                            // and only if it lies inside both the sensor height
                                            // and the array; other rows are skipped.
                                            if (intdex >= 0 && intdex < this.DeviceSensor.Height && intdex < imageAECProfile.Length &&
                                                imageAECProfile[intdex].aecvalue == -1)
                                            {
                                                imageAECProfile[intdex].aecvalue = value;
                                                imageAECProfile[intdex].timestamp = lds.LocalTimestamp;
                                                imageAECProfile[intdex].remotetimestamp = lds.RemoteTimestamp;
                                            }
                                        }
                                        lds.ParamValue = lds.ParamValue.Remove(startind, endind - startind + 2);
                                    }
                                }
                            }

                            // An empty SerialNumber means no identity yet. The heartbeat's
                            // MessageId becomes the serial number and its calibration file is
                            // loaded.
                            if (this.SerialNumber == "")
                            {
                                this.DeviceSensor.CurrentType = (ushort)SensorUniqueID.PANORAMIC_SENSOR;
                                this.DeviceSensor.CurrentSensorID = lds.MessageId;
                                this.SerialNumber = lds.MessageId;
                                isSensorCalibrated = LoadCalFile(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product),
                                    this.SerialNumber, this.DeviceSensor.CurrentType, ref SensorCal, ref SensorSetup);
                                // A new profile gets one entry per sensor row, with AEC, kV and mA
                                // at -1 and timestamps at 0.
                                imageAECProfile = new AECData[this.DeviceSensor.Height];
                                for (int i = 0; i < imageAECProfile.Length; i++)
                                {
                                    imageAECProfile[i].aecvalue = -1;
                                    imageAECProfile[i].kV = -1;
                                    imageAECProfile[i].mA = -1;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // Maps the sensor status to a state and arms that state's countdown for
                        // the heartbeat loop: Exposure to CalibrationDelay, Acquisition to
                        // Exposing, Saturated to CalibrationAcquisition, DataTransfer to a
                        // transfer state, Ready to SensorStatus and NotReady to On.
                        switch (lds.Status)
                        {
                            case Filters.DeviceStatusType.Unknown:
                                break;
                            case Filters.DeviceStatusType.Error:
                                break;
                            case Filters.DeviceStatusType.Closed:
                                break;

                            case Filters.DeviceStatusType.DataTransfer:
                                // A completed transfer only restarts the acquisition countdown and
                                // reports the current state again; the image itself is handled
                                // after the switch.
                                if (lds.IsImageCompleted)
                                {
                                    CurrentStateTimeout = AcqusitionTimeout;
                                    SignalToStm(StmStatus, StmSensorError.NoError);
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                }
                                else
                                {
                                    // The transfer timeout is armed only when a transfer state is
                                    // entered, so repeated progress messages do not extend it.
                                    if (StmStatus != StmSensorState.AcquisitionTransfer && StmStatus != StmSensorState.PreviewAcquisitionTransfer)
                                    {
                                        CurrentStateTimeout = ImageTransferTimeout;
                                    }
                                    // A preview transfer keeps its own state; the heartbeat loop
                                    // handles both transfer states the same way.
                                    if (StmStatus != StmSensorState.PreviewAcquisitionTransfer)
                                    {
                                        SetState(StmSensorState.AcquisitionTransfer);
                                    }
                                    SignalToStm(StmStatus, StmSensorError.NoError);
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                }
                                break;

                            case Filters.DeviceStatusType.Saturated:
                                CurrentStateTimeout = AcqusitionTimeout;
                                SetState(StmSensorState.CalibrationAcquisition);
                                SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            case Filters.DeviceStatusType.Acquisition:
                                CurrentStateTimeout = AcqusitionTimeout;
                                SetState(StmSensorState.Exposing);
                                SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            // The sensor is waiting for X-rays, so the long WaitXrayTimeout
                            // applies and the link is pinged each pass.
                            case Filters.DeviceStatusType.Exposure:
                                CurrentStateTimeout = WaitXrayTimeout;
                                SetState(StmSensorState.CalibrationDelay);
                                // Dark calibration keeps this state change from the state machine.
                                if (!isDkCalibration) SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                //Serial Number of 10 is demo file
                                switch (lds.ParamValue)
                                {
                                    case "10":
                                        this.DeviceSensor.CurrentType = (ushort)SensorUniqueID.DEMO_SENSOR;
                                        this.DeviceSensor.CurrentSensorID = SensorUniqueID.UNKNOWN;
                                        break;
                                    // Any other value marks the sensor as panoramic with the
                                    // current serial number.
                                    default:
                                        this.DeviceSensor.CurrentType = (ushort)SensorUniqueID.PANORAMIC_SENSOR;
                                        this.DeviceSensor.CurrentSensorID = this.SerialNumber;
                                        break;
                                }
                                this.Sensortype = this.DeviceSensor.CurrentType.ToString();
                                break;

                            // Entering SensorStatus lets the heartbeat loop start sending queued
                            // setup requests and allows DeviceCapture again.
                            case Filters.DeviceStatusType.Ready:
                                SetState(StmSensorState.SensorStatus);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                this.Sensortype = this.DeviceSensor.CurrentType.ToString();

                                break;

                            // NotReady sends the heartbeat loop back to the reconnect branch.
                            case Filters.DeviceStatusType.NotReady:
                                SetState(StmSensorState.On);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            default:
                                MelraviaTrace.TraceError("ProductPAN.InComingMsgHandler - unknown status");
                                lirm = false;
                                break;
                        }
                        break;

                    // Preview of an image pulled with GET. The heartbeat event is set first, so
                    // even an ignored GET counts as a reply.
                    case "GET":
                        SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();

                        // Service procedures and disabled preview forward the message without
                        // drawing any preview.
                        if (isServiceProcedure || !isPreviewAllowed) break;

                        // A recall resends the image that just arrived; otherwise the stored
                        // CAPTURE strip is sent again.
                        if (isImagerecall)
                        {
                            PFImage defclonepfimage = new PFImage(lds.PdsImage.FilterImage);
                            PreviewThread = new System.Threading.Thread(ResendPreviewProc);
                            PreviewThread.Name = "ResendPreviewThread";
                            PreviewThread.Start(defclonepfimage);
                            break;
                        }
                        PFImage clonepfimage = new PFImage(previewImage);
                        PreviewThread = new System.Threading.Thread(PreviewProc);
                        PreviewThread.Name = "PreviewThread";
                        PreviewThread.Start(clonepfimage);
                        break;

                    // A preview strip during acquisition. The zoomed gap is cut, the strip is
                    // rotated and flipped, stored as previewImage and sent on a new thread.
                    // Outside service procedures the message is then marked as not an image, so
                    // the finished-image block is skipped, but lirm stays true and it is still
                    // forwarded.
                    case "CAPTURE":
                        SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        try
                        {
                            if (!isServiceProcedure && isPreviewAllowed)
                            {
                                lds.PdsImage.FilterImage.Remove((ushort)((SensorCal.gapstart / ZoomFactor) - 1), (ushort)((SensorCal.gapend / ZoomFactor) + 1));
                                lds.PdsImage.FilterImage.Rotate90();
                                FlipImageFilter f = new FlipImageFilter(false, true);
                                f.ApplyFilter(lds.PdsImage.FilterImage);

                                previewImage = new PFImage(lds.PdsImage.FilterImage);
                                PreviewThread = new System.Threading.Thread(PreviewProc);
                                PreviewThread.Name = "PreviewThread";
                                PreviewThread.Start(previewImage);
                            }
                        }
                        catch (Exception ex)
                        {
                            MelraviaTrace.TraceError("CAPTURE: - preview exception: " + ex);
                        }
                        //Preview chunks get processed async via a thread
                        if (isServiceProcedure) break;
                        lds.IsImage = false;
                        lds.IsImageCompleted = false;
                        break;

                    // Same state mapping as the HEARTBEAT status switch, without the boot, AEC,
                    // identity or demo-sensor handling.
                    case "STATUS":
                        switch (lds.Status)
                        {
                            case Filters.DeviceStatusType.Unknown:
                                break;
                            case Filters.DeviceStatusType.Error:
                                break;
                            case Filters.DeviceStatusType.Closed:
                                break;

                            case Filters.DeviceStatusType.DataTransfer:
                                if (lds.IsImageCompleted)
                                {
                                    CurrentStateTimeout = AcqusitionTimeout;
                                    SignalToStm(StmStatus, StmSensorError.NoError);
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                }
                                else
                                {
                                    if (StmStatus != StmSensorState.AcquisitionTransfer && StmStatus != StmSensorState.PreviewAcquisitionTransfer)
                                        CurrentStateTimeout = ImageTransferTimeout;
                                    if (StmStatus != StmSensorState.PreviewAcquisitionTransfer)
                                    {
                                        SetState(StmSensorState.AcquisitionTransfer);
                                    }
                                    SignalToStm(StmStatus, StmSensorError.NoError);
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                }
                                break;

                            case Filters.DeviceStatusType.Saturated:
                                CurrentStateTimeout = AcqusitionTimeout;
                                SetState(StmSensorState.CalibrationAcquisition);
                                SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            case Filters.DeviceStatusType.Acquisition:
                                CurrentStateTimeout = AcqusitionTimeout;
                                SetState(StmSensorState.Exposing);
                                SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            case Filters.DeviceStatusType.Exposure:
                                CurrentStateTimeout = WaitXrayTimeout;
                                SetState(StmSensorState.CalibrationDelay);
                                if (!isDkCalibration) SignalToStm(StmStatus, StmSensorError.NoError);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            case Filters.DeviceStatusType.Ready:
                                SetState(StmSensorState.SensorStatus);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            case Filters.DeviceStatusType.NotReady:
                                SetState(StmSensorState.On);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            default:
                                MelraviaTrace.TraceError("ProductPAN.InComingMsgHandler - unknown status");
                                lirm = false;
                                break;
                        }

                        break; //Status break

                    // Replies to queued status requests. Setting the heartbeat event tells the
                    // heartbeat loop that the request at the head of its queue was answered, so it
                    // is removed.
                    case "GETPARAM":
                        switch (lds.ParamName)
                        {
                            // The first SerialNumber reply sets the identity and loads calibration
                            // when no heartbeat has done so already.
                            case "SerialNumber":
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                try
                                {
                                    if (this.SerialNumber == "")
                                    {
                                        this.SerialNumber = lds.ParamValue;
                                        this.DeviceSensor.CurrentType = (ushort)SensorUniqueID.PANORAMIC_SENSOR;
                                        this.DeviceSensor.CurrentSensorID = this.SerialNumber;
                                        this.SerialNumber = this.SerialNumber;
                                        isSensorCalibrated = LoadCalFile(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product),
                                            this.SerialNumber, this.DeviceSensor.CurrentType, ref SensorCal, ref SensorSetup);
                                    }
                                }
                                catch (Exception cal_ex)
                                {
                                    switch (((InvalidStorageException)cal_ex).Kind)
                                    {
                                        case InvalidStorageException.Failure.StorageNotFound:
                                            sensorErrorState = SensorCalibrationErrors.StorageNotFound;
                                            break;

                                        case InvalidStorageException.Failure.StorageCorrupted:
                                            sensorErrorState = SensorCalibrationErrors.StorageCorrupted;
                                            break;

                                        case InvalidStorageException.Failure.Unknown:
                                        default:
                                            sensorErrorState = SensorCalibrationErrors.Unknown;
                                            break;
                                    }
                                }
                                break;

                            // Firmware version reported later with IdleCompleted.
                            case "HardwareVersion":
                                sensorFirmwareVersion = lds.ParamValue;
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            // Later strips divide the gap columns by this zoom.
                            case "PreviewZoom":
                                ZoomFactor = Convert.ToInt32(lds.ParamValue);
                                SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                break;

                            // Other names are answered locally by DeviceParameterGet, and the
                            // sensor's own message is not forwarded.
                            default:
                                DeviceParameterGet(lds.ParamName);
                                lirm = false;
                                break;

                        }
                        break; //GETPARAM break

                    // Echoes of setup requests. Patient and clinic names go on to the control
                    // module. Threshold, timeout and integration echoes set the heartbeat event so
                    // the queued request counts as answered.
                    case "SETPARAM":
                        if (lds.ParamName == "PatientName" || lds.ParamName == "ClinicName")
                        {
                            DeviceParameterSet(lds.ParamName, lds.ParamValue);
                        }

                        // A DKTHRESHOLD echo during a service procedure starts a raw dark capture;
                        // the capture goes out only if the sensor is in SensorStatus.
                        if (lds.ParamName == "ExposureThreshold")
                        {
                            if (lds.ParamValue == DKTHRESHOLD && IsServiceProcedure)
                            {
                                DeviceCapture(ImageMode.Raw);
                                isDkCalibration = true;
                            }
                            SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        }

                        if (lds.ParamName == "XRayTimeout")
                        {
                            SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        }

                        // During a service procedure, the TDITHRESHOLD echo starts an angle
                        // calibration capture and the TDITHRESHOLD1 echo starts an alignment
                        // capture.
                        if (lds.ParamName == "MaxIntegrationTime" && IsServiceProcedure)
                        {
                            if (lds.ParamValue == TDITHRESHOLD)
                            {
                                isAngleCalibration = true;
                                SensorController.DeviceCapture(ImageMode.Raw);
                            }
                            if (lds.ParamValue == TDITHRESHOLD1)
                            {
                                isSensorAllignment = true;
                                SensorController.DeviceCapture(ImageMode.Raw);
                            }
                            SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        }
                        break; //SETPARAM break

                    case "CLOSE":
                        break;

                    case "RESET":
                        break;

                    case "ERROR":
                        SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                        break;

                    // FATAL messages, including the ones the self-termination handlers post, are
                    // only forwarded to subscribers.
                    case "FATAL":
                        break;

                    default:
                        lirm = false;
                        MelraviaTrace.TraceError("ProductPAN.InComingMsgHandler - unknown command");
                        break;
                }

                // Finished images are processed only at 16 bits per pixel; other depths are not
                // forwarded.
                if (lds.IsImage && lds.IsImageCompleted)
                {
                    lds.CurrentLength = 0;
                    lds.DataLength = 0;
                    if (lds.PdsImage.FilterImage.NumBitsPerPixel == 16)
                    {
                        lirm = true;

                        CurrentStateTimeout = ImageAcquiredTimeout;
                        // With preview on, the finished frame moves the state to
                        // PreviewAcquisitionTransfer so the heartbeat loop watches the transfer.
                        if(isPreviewAllowed)
                        {
                            SetState(StmSensorState.PreviewAcquisitionTransfer);
                            SignalToStm(StmStatus, StmSensorError.NoError);
                        }
                        
                        //Raw Image snapshot for test app.
                        if (!TestToolClose) ImageSnapshot1 = new PFImage(lds.PdsImage.FilterImage);

                        // Pre-filters run for calibrated sensors outside dark and gain
                        // calibration, and only on messages marked correct.
                        if (IsSensorCalibrated && !IsDkCalibration && !IsGainCalibration && lds.IsCorrect)
                        {
                            try
                            {
                                // Correction runs only when the loaded calibration holds all
                                // numcalpoints profiles; otherwise the frame passes on
                                // uncorrected.
                                if (SensorCal.numcalpoints == numcalpoints)
                                {
                                    // Dark current is estimated from the gap columns into per-row
                                    // arrays of height plus one, then the gap columns from
                                    // gapstart+1 to gapend are cut out.
                                    double[] dgap1 = new double[lds.PdsImage.FilterImage.Size.H + 1];
                                    double[] dgap2 = new double[lds.PdsImage.FilterImage.Size.H + 1];
                                    lds.PdsImage.FilterImage.EstimateDarkCurrent(SensorCal.gapstart, SensorCal.gapend, ref dgap1, ref dgap2);
                                    lds.PdsImage.FilterImage.Remove((ushort)(SensorCal.gapstart + 1), SensorCal.gapend);

                                    // Angle and alignment frames skip gain correction but still
                                    // get blemish correction, trimming and flipping.
                                    if (!IsAngleCalibration && !IsSensorAllignment)
                                    {
                                        lds.PdsImage.FilterImage.ApplyGainCorrection(SensorCal, DigitalGain, ref dgap1, ref dgap2, ImageCorrectionType);
                                    }

                                    // Blemishes are replaced by the mean of neighbours with a
                                    // window of 3. Then MarkerWidth columns are trimmed from both
                                    // sides: width 1200 and MarkerWidth 20 keep columns 20 to
                                    // 1180.
                                    lds.PdsImage.FilterImage.Blemishcorrection(SensorCal.blemish, 3, BlemishCorrection.Mean);
                                    lds.PdsImage.FilterImage.Trimm(0, (ushort)PanoramicConfiguration.PanServerProperties.MarkerWidth,
                                         lds.PdsImage.FilterImage.Size.H, (ushort)(lds.PdsImage.FilterImage.Size.W - PanoramicConfiguration.PanServerProperties.MarkerWidth));
                                    FlipImageFilter f = new FlipImageFilter(true, true);
                                    f.ApplyFilter(lds.PdsImage.FilterImage);
                                    SolriDor.DeviceBase.HeartbeatAutoResetEvent.Set();
                                }

                                //Ref Image snapshot for test app.
                                if (!TestToolClose) ImageSnapshot2 = new PFImage(lds.PdsImage.FilterImage);
                            }
                            catch (Exception ex)
                            {
                                MelraviaTrace.TraceException("ProductPAN.ApplyPreFilters Exception: ", ex);
                            }
                        }
                        // Only ordinary images are resized to TargetResolution and tagged 300 dpi;
                        // calibration frames keep sensor pixels.
                        if (!IsDkCalibration && !IsGainCalibration && !IsAngleCalibration && !IsSensorAllignment)
                        {
                            lds.PdsImage.FilterImage.ResizeImage(this.DeviceSensor.PixelsPerMeterX, this.TargetResolution);
                            if (lds.PdsImage.FilterImage.Pixels == null) throw new Exception("Imaging.ResizeImage Failed");

                            //take care of dpi
                            lds.PdsImage.DpiX = 300;
                            lds.PdsImage.DpiY = 300;
                        }

                        //Calculation of Dark Image Stdev
                        if(IsVerifyCal)
                        {
                            // Column averages are taken between SkipPixels and width minus
                            // SkipPixels, and 100 more entries are skipped at each end of the
                            // array. The heartbeat bypass is held while measuring.
                            ushort SkipPixels = 100;
                            heartbitBypass = true;
                            AverageGain = 0;
                            FlatFieldStdDev = 0;

                            double[] LineAverage = lds.PdsImage.FilterImage.Average(SkipPixels, (ushort)(lds.PdsImage.FilterImage.Size.W - SkipPixels));
                            double sumAvg = 0;
                            double stdDev = 0;

                            //find average of all columns
                            for (int i=SkipPixels; i<LineAverage.Length-SkipPixels; i++)
                            {
                                sumAvg = sumAvg + LineAverage[i];
                            }
                            // Mean and deviation both divide by the full window count; zero
                            // columns are left out of the deviation sum only. Example: averages
                            // 1000, 1010 and 990 give mean 1000 and deviation about 8.
                            AverageGain = (ushort)(sumAvg / (LineAverage.Length - 2 * SkipPixels));
                            //find standard deviation of all columns
                            for (int i = SkipPixels; i < LineAverage.Length-SkipPixels; i++)
                            {
                                if(LineAverage[i]!=0)
                                    stdDev = stdDev + (LineAverage[i] - AverageGain) * (LineAverage[i] - AverageGain);
                            }
                            FlatFieldStdDev = (ushort)(Math.Sqrt(stdDev / (LineAverage.Length - 2 * SkipPixels)));
                            heartbitBypass = false;
                            isVerifyCal = false;
                            // A spread above 600 reports ExposureSaturated, otherwise
                            // SignalCompleted; both carry AverageGain and FlatFieldStdDev.
                            if (FlatFieldStdDev > 600)
                            {
                                SetState(StmSensorState.ExposureSaturated);
                            }
                            else
                            {
                                SetState(StmSensorState.SignalCompleted);
                            }
                            SignalToStm(StmStatus, StmSensorError.NoError);
                        }

                        // Dark calibration. This frame minus the gap becomes gain profile 0: its
                        // column averages, gain correction and blemish map. The file is saved only
                        // when all points exist. numcalpoints is raised to at least 1 so gain
                        // frames can follow.
                        if (IsDkCalibration)//Dark calibration
                        {
                            heartbitBypass = true;
                            // With no points yet, the gap is detected from this frame and the
                            // profile array sized to numcalpoints.
                            if (SensorCal.numcalpoints == 0)
                            {
                                DetectGap(lds.PdsImage.FilterImage, out SensorCal.gapstart, out SensorCal.gapend);
                                SensorCal.gainprofile = new GAIN_PROFILE[numcalpoints];
                            }

                            darkCurrentImage = new PFImage(lds.PdsImage.FilterImage);
                            darkCurrentImage.Remove((ushort)(SensorCal.gapstart + 1), SensorCal.gapend);
                            SensorCal.gainprofile[0].tileaverage = darkCurrentImage.Average(SensorCal.gapstart, SensorCal.gapstart, 100);
                            SensorCal.blemish = new double[SensorCal.gainprofile[0].tileaverage.Length];
                            SensorCal.gainprofile[0].gaincorr = ExecuteSensorCorrection(SensorCal.gapstart - 1, SensorCal.gapstart, SensorCal.gainprofile[0].tileaverage,
                                (ushort)PanoramicConfiguration.PanServerProperties.MarkerWidth, ref SensorCal.gainprofile[0].targetgain, ref SensorCal.blemish, ref SensorCal.numblemishes);

                            if (SensorCal.numcalpoints == numcalpoints)
                            {
                                SaveCalFile(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product),
                                    this.SerialNumber, this.DeviceSensor.CurrentType, SensorCal);
                                IsSensorCalibrated = true;
                            }
                            this.SetState(StmSensorState.SignalCompleted);
                            this.SignalToStm(StmStatus, StmSensorError.NoError);
                            // The normal threshold is queued again, since dark capture began from
                            // the DKTHRESHOLD setting.
                            AddSetupRequest("ExposureThreshold", Threshold.ToString(), StatusHeartbitTimeout);
                            if (SensorCal.numcalpoints == 0) SensorCal.numcalpoints++;
                            heartbitBypass = false;
                            isDkCalibration = false;
                            this.SetState(StmSensorState.SignalCompleted);
                            this.SignalToStm(StmStatus, StmSensorError.NoError);
                        }

                        // Gain calibration adds one profile per frame after the dark point.
                        // Example with 5 points: after dark there is 1, and four gain frames bring
                        // it to 5, with the fourth saving the file. Earlier frames report
                        // ExposureSaturated with CalibrationFailed.
                        if (IsGainCalibration)//Gain calibration
                        {
                            heartbitBypass = true;
                            gainOffsetImage = new PFImage(lds.PdsImage.FilterImage);
                            // Without a dark point the frame cannot be used and is rejected.
                            if (SensorCal.numcalpoints == 0)
                            {
                                this.SetState(StmSensorState.ExposureSaturated);
                                this.SignalToStm(StmStatus, StmSensorError.NoError);
                            }
                            else
                            {
                                if (SensorCal.numcalpoints < numcalpoints)
                                {
                                    gainOffsetImage.Remove((ushort)(SensorCal.gapstart + 1), SensorCal.gapend);
                                    SensorCal.gainprofile[SensorCal.numcalpoints].tileaverage =
                                        gainOffsetImage.Average(SensorCal.gapstart, SensorCal.gapstart, 100);
                                    SensorCal.blemish = new double[SensorCal.gainprofile[SensorCal.numcalpoints].tileaverage.Length];
                                    SensorCal.gainprofile[SensorCal.numcalpoints].gaincorr =
                                        ExecuteSensorCorrection(SensorCal.gapstart, SensorCal.gapstart, SensorCal.gainprofile[SensorCal.numcalpoints].tileaverage,
                                    (ushort)PanoramicConfiguration.PanServerProperties.MarkerWidth, ref SensorCal.gainprofile[SensorCal.numcalpoints].targetgain,
                                    ref SensorCal.blemish, ref SensorCal.numblemishes);
                                    SensorCal.numcalpoints++;
                                }
                                // Saving also requires profile 0 to hold a gain correction, which
                                // only dark calibration produces.
                                if (SensorCal.numcalpoints == numcalpoints && SensorCal.gainprofile[0].gaincorr != null)
                                {
                                    SaveCalFile(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product),
                                        this.SerialNumber, this.DeviceSensor.CurrentType, SensorCal);
                                    IsSensorCalibrated = true;
                                    this.SetState(StmSensorState.SignalCompleted);
                                    this.SignalToStm(StmStatus, StmSensorError.NoError);
                                }
                                else
                                {
                                    this.SetState(StmSensorState.ExposureSaturated);
                                    this.SignalToStm(StmStatus, StmSensorError.CalibrationFailed);
                                }
                            }
                            heartbitBypass = false;
                            isGainCalibration = false;
                        }

                        //Angle calibration
                        if (IsAngleCalibration)
                        {
                            // Angle calibration on a copy of the frame. An X edge search between
                            // W/5 and W-W/5 gives min1, centerX and max1. EstimateBlades gives the
                            // tilt, and a Y search near centerX gives min2 and max2. The results
                            // become the collimator offsets sent with the final signal.
                            StmSensorState state = StmSensorState.SignalCompleted;
                            ushort min1 = 0;
                            ushort max1 = 0;
                            ushort min2 = 0;
                            ushort max2 = 0;
                            short center_offset = 2; // Error tolerance window before centering is performed
                            short echo_offset = 2; // Error tolerance window before command sent to blade controller
                            short blade_width = (short)CollimatorWidth;
                            double crossval = 0.7; // 1-edge contrast ratio for edge detection

                            PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9001, "In angle cal procedure");
                            try
                            {
                                heartbitBypass = true;
                                CollimatorControl rapidcollimator = new CollimatorControl();

                                PFImage newImage = new PFImage(lds.PdsImage.FilterImage);

                                if (newImage != null)
                                {
                                    //Find first X along edge of collimator
                                    rapidcollimator.FindInitialOffset(newImage, ref min1, ref centerX, ref max1,
                                     (ushort)(lds.PdsImage.FilterImage.Size.W / 5),
                                        (ushort)(lds.PdsImage.FilterImage.Size.W - lds.PdsImage.FilterImage.Size.W / 5),
                                        (ushort)(SensorCal.gapstart - PanoramicConfiguration.PanServerProperties.MarkerWidth - 10),
                                        (ushort)(SensorCal.gapstart + 1), crossval, CollimatorControl.Directions.XX);
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9003, "Found initial X offset");

                                    angleX = rapidcollimator.EstimateBlades(newImage, 0, newImage.Size.H,
                                        (ushort)(newImage.Size.W / 4),
                                        (ushort)(SensorCal.gapstart - PanoramicConfiguration.PanServerProperties.MarkerWidth - 10),
                                        (ushort)(SensorCal.gapstart + 1), crossval);
                                    angleX = -angleX;//Orientation of the sensor.
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9004, "Estimate blades X finished");
                                    //Find first Y along edge of collimator
                                    ushort xleft;
                                    ushort xright;
                                    // The Y search covers centerX plus or minus 4, clamped:
                                    // centerX 2 searches 0 to 6, and values within 4 of the height
                                    // end at the height.
                                    if (centerX < 4)
                                        xleft = 0;
                                    else
                                        xleft = (ushort)(centerX - 4);

                                    if (centerX > newImage.Size.H - 4)
                                        xright = newImage.Size.H;
                                    else
                                        xright = (ushort)(centerX + 4);

                                    rapidcollimator.FindInitialOffset(newImage, ref min2, ref centerY, ref max2, xleft, xright,
                                        (ushort)(SensorCal.gapstart - PanoramicConfiguration.PanServerProperties.MarkerWidth - 10),
                                        (ushort)(SensorCal.gapstart + 1), crossval, CollimatorControl.Directions.Y);
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9005, "Estimate blades Y finished");

                                    // Left Y offset is the first edge. Right Y offset is minus the
                                    // distance from the far edge to the width: width 1262 and max2
                                    // 1250 give -12.
                                    collimatorLY = (short)min2;
                                    collimatorRY = (short)-(newImage.Size.W - max2);

                                    //X Analysis
                                    if (max1 - min1 >= blade_width - center_offset && max1 - min1 <= blade_width + center_offset)
                                    {
                                        // Reached when the opening max1-min1 lies within
                                        // center_offset of the blade width, e.g. 38 to 42 for
                                        // width 40; X offsets are then zero.
                                        PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9006, "Analyzing CX");
                                        collimatorLX = 0;
                                        collimatorRX = 0;

                                        //Checking if angleX is too much and the blades are opened
                                        if (Math.Abs(angleX) > 0.3 && max1 - min1 < blade_width - center_offset)
                                        {
                                            collimatorRY = 0;
                                            collimatorLY = 0;
                                            state = StmSensorState.ExposureSaturated;
                                        }
                                        else
                                        {
                                            // Y offsets within echo_offset become 0. Larger ones
                                            // are clipped to 127 on the left and -127 on the
                                            // right, and success needs both within 22.
                                            if (Math.Abs(collimatorLY) <= echo_offset) collimatorLY = 0;
                                            else if (Math.Abs(collimatorLY) > 127)
                                                collimatorLY = 127;

                                            if (Math.Abs(collimatorRY) <= echo_offset) collimatorRY = 0;
                                            else if (Math.Abs(collimatorRY) > 127)
                                                collimatorRY = -127;
                                        
                                            if (Math.Abs(collimatorLY) <= 22 && Math.Abs(collimatorRY) <= 22)
                                            {
                                                state = StmSensorState.SignalCompleted;
                                            }
                                            else
                                            {
                                                state = StmSensorState.ExposureSaturated;
                                            }
                                        }
                                        PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9007, "Analyzing CX done");
                                        SetState(state);
                                    }
                                    //Y Analysis
                                    else
                                    {
                                        // Reached when the opening is off. If centerX is more than
                                        // 2 rows off half the height, both X offsets shift by that
                                        // distance: height 1640 and centerX 800 give -20. If it is
                                        // centred, each blade moves half the width error: opening
                                        // 36 with width 40 gives LX 2 and RX -2.
                                        PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9008, "Analyzing CY");
                                        ushort imageHeight = lds.PdsImage.FilterImage.Size.H;
                                        if (centerX < imageHeight / 2 - 2)
                                        {
                                            collimatorLX = (short)-((imageHeight / 2) - centerX);
                                            collimatorRX = (short)-((imageHeight / 2) - centerX);
                                        }
                                        else
                                        {
                                            if (centerX > imageHeight / 2 + 2)
                                            {
                                                collimatorLX = (short)(centerX - imageHeight / 2);
                                                collimatorRX = (short)(centerX - imageHeight / 2);
                                            }
                                            else
                                            {
                                                collimatorRX = (short)-((blade_width - (max1 - min1)) / 2);
                                                collimatorLX = (short)((blade_width - (max1 - min1)) / 2);
                                            }
                                            PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9009, "Analyzing CY done");
                                        }
                                        // Y offsets are zeroed and ExposureSaturated is reported
                                        // while X is being corrected.
                                        collimatorRY = 0;
                                        collimatorLY = 0;
                                        SetState(StmSensorState.ExposureSaturated);
                                    }
                                }
                                else
                                {
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9010, "Procedure failed");
                                    SetState(StmSensorState.ExposureSaturated);
                                }

                                //Blades alignment is bypassed
                                if (CollimatorCalBypass)
                                {
                                    // With the bypass, success is reported whatever was measured.
                                    SetState(StmSensorState.SignalCompleted);
                                    if (this.IsVerifyCalibration) this.CollimatorCalBypass = false;
                                }

                                PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9011, "Angle calibration procedure done");
                                this.SignalToStm(StmStatus, StmSensorError.NoError);
                                heartbitBypass = false;
                            }
                            catch (Exception ex)
                            {
                                // Any analysis failure reports ExposureSaturated and lifts the
                                // heartbeat bypass.
                                MelraviaTrace.TraceException("ProductPAN.InComingMsgHandler AngleCalibration Exception: ", ex);
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Error, 9012, "Calibration Exception {0}", ex.ToString());
                                this.SetState(StmSensorState.ExposureSaturated);
                                this.SignalToStm(StmStatus, StmSensorError.NoError);
                                heartbitBypass = false;
                            }
                        }

                        // Sensor alignment runs only the X edge search. It passes when centerX
                        // lies within blade_width of 32, that is 28 to 36 inclusive, and a bypass
                        // forces success and is then cleared.
                        if (IsSensorAllignment)
                        {
                            ushort min2 = 0;
                            ushort max2 = 0;

                            short blade_width = 4;
                            double crossval = 0.7; // 1-edge contrast ratio for edge detection

                            PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9011, "In sensor alignment procedure");
                            try
                            {
                                heartbitBypass = true;
                                CollimatorControl rapidcollimator = new CollimatorControl();

                                PFImage newImage = new PFImage(lds.PdsImage.FilterImage);

                                if (newImage != null)
                                {
                                    //Find first X along edge of collimator
                                    rapidcollimator.FindInitialOffset(newImage, ref min2, ref centerX, ref max2,
                                     (ushort)(lds.PdsImage.FilterImage.Size.W / 5),
                                        (ushort)(lds.PdsImage.FilterImage.Size.W - lds.PdsImage.FilterImage.Size.W / 5),
                                        (ushort)(SensorCal.gapstart - PanoramicConfiguration.PanServerProperties.MarkerWidth - 10),
                                        (ushort)(SensorCal.gapstart + 1), crossval, CollimatorControl.Directions.XX);
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9003, "Found initial X offset");

                                    if (centerX <= 32 + blade_width && centerX >= 32 - blade_width)
                                    {
                                        SetState(StmSensorState.SignalCompleted);
                                    }
                                    else
                                    {
                                        SetState(StmSensorState.ExposureSaturated);
                                    }
                                    if (this.CollimatorCalBypass)
                                    {
                                        SetState(StmSensorState.SignalCompleted);
                                        this.CollimatorCalBypass = false;
                                    }
                                }
                                else
                                {
                                    PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9010, "Procedure failed");
                                    SetState(StmSensorState.ExposureSaturated);
                                }

                                PanDeviceTraceSource.TraceEvent(TraceEventType.Verbose, 9011, "Angle calibration procedure done");
                                this.SignalToStm(StmStatus, StmSensorError.NoError);
                                heartbitBypass = false;
                            }
                            catch (Exception ex)
                            {
                                MelraviaTrace.TraceException("ProductPAN.InComingMsgHandler AngleCalibration Exception: ", ex);
                                PanDeviceTraceSource.TraceEvent(TraceEventType.Error, 9012, "Calibration Exception {0}", ex.ToString());
                                this.SetState(StmSensorState.ExposureSaturated);
                                this.SignalToStm(StmStatus, StmSensorError.NoError);
                                heartbitBypass = false;
                            }
                        }

                        // Rotation follows the calibration analysis, which therefore worked on the
                        // unrotated frame.
                        lds.PdsImage.Rotate90();

                        // Raw copies are written to the image cache only at the TechSupport or
                        // FullDev service levels.
                        if (PanoramicConfiguration.PanServerProperties.ServiceLevel == "TechSupport" ||
                            PanoramicConfiguration.PanServerProperties.ServiceLevel == "FullDev")
                        {
                            SaveRawImg(lds.PdsImage.FilterImage);
                        }

                        // Ordinary images carry segmentMap and ImageOffset and a layout tag in
                        // DataLength: 4 bitewing, 1 TMJ, 2 other projections, with child PAN
                        // changed to 3 below.
                        if (!IsAngleCalibration && !IsDkCalibration && !IsGainCalibration && !IsSensorAllignment)
                        {
                            lds.RemoteTimestamp = (long)segmentMap;
                            lds.CurrentLength = (int)ImageOffset;
                            lds.DataLength = 0;
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.Bytewing)
                            {
                                // Bitewing keeps rows from BytewingTopOffset to
                                // BytewingBottomOffset over the full width.
                                ushort oTop = (ushort)PanoramicConfiguration.PanoramicBytewingProperties.BytewingTopOffset;
                                ushort oBottom = (ushort)PanoramicConfiguration.PanoramicBytewingProperties.BytewingBottomOffset;
                                lds.PdsImage.FilterImage.Trimm(oTop, 0, oBottom, lds.PdsImage.FilterImage.Size.W);
                                lds.DataLength = 4;
                            }
                            //Need to trim TMJ image
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.TMJ)
                            {
                                // TMJ uses the same two-pass strip composite as
                                // SimulateAcquisition, but strip placement comes from
                                // configuration. Example: width 2000, offsets 100 and length 300
                                // cut columns 100 to 400 and 1600 to 1900.
                                ushort imgHeight = lds.PdsImage.FilterImage.Size.H;
                                ushort imgWidth = lds.PdsImage.FilterImage.Size.W;
                                ushort tmj1Offset = (ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJ1Offset;
                                ushort tmj2Offset = (ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJ2Offset;
                                ushort tmjLength = (ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJLength;
                                ushort tmjBorder = (ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJBoarder;
                                // Configured strip length and border must leave room for four
                                // strips and three borders across the width.
                                if (tmjLength * 4 + 3 * tmjBorder > imgWidth)
                                {
                                    throw new ArgumentOutOfRangeException("TMJ segment length and/or boarder size is too big");
                                }

                                TMJPass = GetStmState().LastSystemState.AcquisitionParameters.CurrentImageIndex;
                                PFImage tmj1 = new PFImage(lds.PdsImage.FilterImage);
                                tmj1.Trimm(0, tmj1Offset, imgHeight, (ushort)(tmj1Offset + tmjLength));
                                tmj1.AddImage(orientationMarkerR, PFImage.ImageOrientation.Rotate90, 10, 10, true);
                                PFImage tmj2 = new PFImage(lds.PdsImage.FilterImage);
                                tmj2.Trimm(0, (ushort)(imgWidth - tmj2Offset - tmjLength), imgHeight, (ushort)(imgWidth - tmj2Offset));
                                tmj2.AddImage(orientationMarkerL, PFImage.ImageOrientation.Rotate270, 10, 10, true);

                                lds.PdsImage.FilterImage.Fill((ushort)PanoramicConfiguration.PanoramicTMJProperties.TMJFiller); //Background/Dark

                                if (TMJPass > 1 && TMJImage != null) lds.PdsImage.FilterImage = TMJImage;
                                int x1 = 0;
                                int x2 = 0;
                                if (TMJPass == 2)
                                {
                                    x1 = imgWidth / 2 - (tmjBorder / 2 + tmjLength);
                                    x2 = imgWidth / 2 + tmjBorder / 2;
                                }
                                else
                                {
                                    x1 = imgWidth / 2 - (3 * tmjBorder / 2 + 2 * tmjLength);
                                    x2 = imgWidth / 2 + (3 * tmjBorder / 2 + tmjLength);
                                }
                                lds.PdsImage.FilterImage.AddImage(tmj1, PFImage.ImageOrientation.Rotate0, x1, 0, false);
                                lds.PdsImage.FilterImage.AddImage(tmj2, PFImage.ImageOrientation.Rotate0, x2, 0, false);
                                // A first pass is stored and not forwarded unless it is a recall.
                                // The second pass forwards the finished composite and, at the
                                // debug service levels, saves it again.
                                if (TMJPass < 2)
                                {
                                    TMJImage = new PFImage(lds.PdsImage.FilterImage);
                                    if (!isImagerecall) lirm = false;
                                }
                                else
                                {
                                    if (PanoramicConfiguration.PanServerProperties.ServiceLevel == "TechSupport" ||
                                        PanoramicConfiguration.PanServerProperties.ServiceLevel == "FullDev")
                                    {
                                        SaveRawImg(lds.PdsImage.FilterImage);
                                    }
                                    TMJImage = null;
                                    TMJPass = 0;
                                }
                                lds.DataLength = 1;
                            }
                            if (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection != ProjectionType.TMJ &&
                                GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection != ProjectionType.Bytewing)
                            {
                                lds.DataLength = 2;
                            }
                        }

                        //Panoramic Pedo
                        if (GetStmState().LastSystemState.AcquisitionParameters.CurrentPatientSize == PatientType.Child &&
                            GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection == ProjectionType.PAN)
                        {
                            // Child PAN images lose their first PedoOffset rows and are tagged 3,
                            // replacing the earlier tag.
                            lds.DataLength = 3;
                            ushort pedoOffset = (ushort)PanoramicConfiguration.PanoramicPedoProperties.PedoOffset;
                            lds.PdsImage.FilterImage.Trimm(pedoOffset, 0, lds.PdsImage.FilterImage.Size.H, lds.PdsImage.FilterImage.Size.W);
                        }

                        //Raw Image snapshot for test app.
                        if (!TestToolClose) ImageSnapshot3 = new PFImage(lds.PdsImage.FilterImage);


                        // Every procedure and the recall mode end with this finished image,
                        // whatever it was used for.
                        isAngleCalibration = false;
                        isVerifyCalibration = false;
                        isDkCalibration = false;
                        isGainCalibration = false;
                        isSensorAllignment = false;
                        isVerifySensorAllignment = false;
                        isImagerecall = false;
                    }
                    else
                    {
                        lirm = false;
                    }
                }
                else if (lds.IsImage)
                {
                    lirm = false;
                }
            }
            catch (Exception ei)
            {
                // lirm keeps its value, so a message that failed partway can still be forwarded by
                // the finally block.
                MelraviaTrace.TraceException("ProductPAN.InComingMsgHandler Exception: ", ei);
                isAngleCalibration = false;//Angle calibration 
                isVerifyCalibration = false;//Verify Angle calibration 
                isDkCalibration = false;//Dark calibration 
                isGainCalibration = false;//Gain calibration 
                isSensorAllignment = false; //Angle Cal Verification
                isVerifySensorAllignment = false; //Angle Cal Verification
                isImagerecall = false; //Image Recall process
            }
            finally
            {
                // Forwarding runs in finally, so subscribers get the message even after a failure
                // whenever lirm is set. They run in turn on this thread while clientrequestlock is
                // held.
                if (lirm && lds != null)
                {
                    DeviceMessageArgs ddd = new DeviceMessageArgs();
                    ddd.SrvMessage = lds;
                    if (DeviceMessageEvent != null)
                    {
                        foreach (DeviceMessageHandler fd in DeviceMessageEvent.GetInvocationList())
                        {
                            fd(this, ddd);
                        }
                    }
                }
            }
        }


        #endregion

        #region "Helper fns"

        //Calibration related helper routines
        public void SaveCalFile(string path, string serialnum, ushort type, SENSOR_CAL sensorcal)
        {
            // Writes two SOAP-serialized records into one file, SENSOR_CAL then SENSOR_SETUP,
            // which LoadCalFile reads in that order. The file name uses this.SerialNumber; the
            // serialnum argument is only stored inside the record.
            SoapFormatter sf = new SoapFormatter();
            DateTime currenttimeStamp = DateTime.Now;

            SENSOR_SETUP sensorsetup = new SENSOR_SETUP();

            // An empty path throws; every later failure is only traced.
            if (path == "")
                throw new ArgumentNullException(" invalid path ");
            try
            {
                if (path != "")
                {
                    Directory.CreateDirectory(path);
                    FileStream fs;
                    // Prefix P is used for the panoramic sensor type and C for any other type,
                    // matching LoadCalFile.
                    if (type == (ushort)SensorUniqueID.PANORAMIC_SENSOR)
                    {
                        fs = new FileStream(GetCalFilePath(path, "P"), FileMode.Create, FileAccess.Write, FileShare.None);
                    }
                    else
                    {
                        fs = new FileStream(GetCalFilePath(path, "C"), FileMode.Create, FileAccess.Write, FileShare.None);
                    }

                    sensorcal.serialnum = serialnum;
                    sensorcal.sensortype = type;

                    sensorcal.serialnum = serialnum;
                    sensorcal.sensortype = type;
                    sf.Serialize(fs, sensorcal);

                    sensorsetup.CalFileVersion = 1;
                    sensorsetup.AFEGain = AFEGain;
                    sensorsetup.ExposureThreshold = this.Threshold;
                    sensorsetup.AFEOffset = AFEOffset;
                    // CalibrationID is the save time as 14 digits, year to second, in the
                    // invariant culture. LoadCalFile parses it back into CalibrationTimestamp.
                    sensorsetup.CalibrationID = currenttimeStamp.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    sf.Serialize(fs, sensorsetup);

                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("SaveCalFile failed", ex);
            }
        }

        public bool LoadCalFile(string path, string serialnum, ushort type, ref SENSOR_CAL sensorcal, ref SENSOR_SETUP SensorSetup)
        {
            // Returns true only when the file's stored serial number and type match the arguments.
            // Any failure, including a missing file, returns false after tracing.
            SoapFormatter sf = new SoapFormatter();

            try
            {
                if (path != "")
                {
                    FileStream fs;
                    if (type == (ushort)SensorUniqueID.PANORAMIC_SENSOR)
                    {
                        fs = new FileStream(GetCalFilePath(path, "P"), FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                    else
                    {
                        fs = new FileStream(GetCalFilePath(path, "C"), FileMode.Open, FileAccess.Read, FileShare.None);
                    }
                    object obj = SoapEnvelope.Deserialize(sf, fs);
                    sensorcal = new SENSOR_CAL();
                    SENSOR_CAL sensorcaltemp = (SENSOR_CAL)obj;

                    // The calibration fields are copied into sensorcal before the match check, so
                    // they are replaced even when false is returned.
                    sensorcal.numblemishes = sensorcaltemp.numblemishes;
                    sensorcal.sensortype = sensorcaltemp.sensortype;
                    sensorcal.serialnum = sensorcaltemp.serialnum;

                    sensorcal.gapstart = sensorcaltemp.gapstart;
                    sensorcal.gapend = sensorcaltemp.gapend;
                    sensorcal.numcalpoints = sensorcaltemp.numcalpoints;
                    sensorcal.blemish = new double[sensorcaltemp.blemish.Length];
                    Array.Copy(sensorcaltemp.blemish, sensorcal.blemish, sensorcaltemp.blemish.Length);

                    // Only the first numcalpoints gain profiles are copied, each into fresh
                    // arrays.
                    sensorcal.gainprofile = new GAIN_PROFILE[sensorcal.numcalpoints];
                    for (int i = 0; i < sensorcal.numcalpoints; i++)
                    {
                        sensorcal.gainprofile[i].targetgain = sensorcaltemp.gainprofile[i].targetgain;

                        sensorcal.gainprofile[i].gaincorr = new double[sensorcaltemp.gainprofile[i].gaincorr.Length];
                        Array.Copy(sensorcaltemp.gainprofile[i].gaincorr, sensorcal.gainprofile[i].gaincorr, sensorcal.gainprofile[i].gaincorr.Length);

                        sensorcal.gainprofile[i].tileaverage = new double[sensorcaltemp.gainprofile[i].tileaverage.Length];
                        Array.Copy(sensorcaltemp.gainprofile[i].tileaverage, sensorcal.gainprofile[i].tileaverage, sensorcal.gainprofile[i].tileaverage.Length);
                    }
                    // Setup data and timestamp are read only after a match; failing to read them
                    // is traced and the load still succeeds.
                    if (sensorcaltemp.serialnum == serialnum && sensorcaltemp.sensortype == type)
                    {
                        try
                        {
                            //Additional Sensor info
                            obj = SoapEnvelope.Deserialize(sf, fs);
                            SENSOR_SETUP tempsenssetup = new SENSOR_SETUP();
                            tempsenssetup = (SENSOR_SETUP)obj;

                            SensorSetup.CalibrationID = tempsenssetup.CalibrationID;
                            SensorSetup.CalFileVersion = tempsenssetup.CalFileVersion;
                            SensorSetup.AFEGain = tempsenssetup.AFEGain;
                            SensorSetup.AFEOffset = tempsenssetup.AFEOffset;
                            SensorSetup.ExposureThreshold = tempsenssetup.ExposureThreshold;
                            CalibrationTimestamp = DateTime.ParseExact(tempsenssetup.CalibrationID, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        }
                        catch (Exception ex)
                        {
                            MelraviaTrace.TraceException("Additional sensor info load failed", ex);
                        }
                        fs.Close();
                        return true;
                    }
                    else
                    {
                        fs.Close();
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("LoadCalFile failed", ex);
                return false;
            }
        }

        private string GetCalFilePath(string path, string prefix)
        {
            // Builds <path>/<prefix><SerialNumber>_CAL.dat and throws when the result would not
            // sit directly in path, as with a serial number holding a separator or "..". Example:
            // path /data/Sensors/PAN and serial 123 give /data/Sensors/PAN/P123_CAL.dat.
            string baseDir = Path.GetFullPath(path).TrimEnd('\\', '/');
            string file = Path.GetFullPath(Path.Combine(path, prefix + this.SerialNumber + "_CAL.dat"));
            if (!string.Equals(Path.GetDirectoryName(file), baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("invalid serial number");
            return file;
        }

        public void SendToPreview(PFImage image, int blocksize, bool final)
        {
            // A block size of 0 sends ClearPreview whatever the image. Otherwise a null image
            // sends nothing and an image sends ShowPreview with the block size as text.
            ModuleMessageArgs megArgs = new ModuleMessageArgs();
            if (blocksize == 0) megArgs.ParamName = "ClearPreview";
            else if (image != null)
            {
                megArgs.ParamName = "ShowPreview";
                megArgs.PreviewPFImage = image;
            }
            else return;
            megArgs.ParamValue = blocksize.ToString();
            CMManager.ControlModule.OnSignalFromDriver(megArgs);
        }

        public void DeleteRawImageCash()
        {
            // Deletes files whose path contains ".tif" from the raw image cache under common
            // application data; a missing folder is traced.
            String pathString = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            pathString += "\\Melravia\\RawImageCash";

            try
            {
                string[] imgFileOnStorage = Directory.GetFiles(pathString);
                foreach (string imgFileName in imgFileOnStorage)
                {
                    if (imgFileName.Contains(".tif"))
                    {
                        File.Delete(imgFileName); //Delete all files at path
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Delete image cash failed -", ex);
            }
        }

        public void SaveRawImg(PFImage pfimage)
        {
            // Names the file from patient size, jaw size, projection, kV and mA plus a timestamp
            // to the second. Two saves in one second with the same settings share a name, and
            // File.Create replaces the first.
            DateTime currenttimeStamp = DateTime.Now;

            String pathString = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            pathString += "\\Melravia\\RawImageCash";

            String filename = "Pan_";
            filename = filename + GetStmState().LastSystemState.AcquisitionParameters.CurrentPatientSize + "_";
            filename = filename + GetStmState().LastSystemState.AcquisitionParameters.CurrentJawSize + "_";
            filename = filename + GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection + "_";
            filename = filename + GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionVoltage + "_";
            filename = filename + GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionCurrent + "_";

            filename += currenttimeStamp.ToString("yyyyMMddHHmmss");
            filename += ".tif";

            SaveImg(pathString, filename, pfimage);
        }

        public void SaveImg(string path, string filename, PFImage pfimage)
        {
            // An empty path does nothing. Otherwise the folder is created if needed and the TIFF
            // is tagged with the sensor's pixels per meter. Errors are only traced.
            if (path == "") return;
            try
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                using (FileStream savestream = File.Create(path + "\\" + filename))
                {
                    pfimage.SaveToTiff(savestream, this.DeviceSensor.PixelsPerMeterX, this.DeviceSensor.PixelsPerMeterY);
                    savestream.Close();
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Save raw image failed", ex);
            }
        }

        public DeviceStatusType LoadSensorCalibrationFiles(ushort sensortype, string serialnumber)
        {
            // Points the sensor at a serial number and type, then reports the state of its
            // correction filter.
            this.DeviceSensor.CurrentSensorID = serialnumber;
            this.DeviceSensor.CurrentType = sensortype;

            bool isinverse = false;
            Exception error = null;
            try
            {
                // Inside the try the sensor ID is replaced with this.SerialNumber, so the
                // serialnumber argument stays in effect only if the two match.
                this.DeviceSensor.CurrentSensorID = this.SerialNumber;
                if (this.DeviceSensor.ResponceCorrectionFilter_IsAvailable)
                {
                    // A storage error seen in calibration mode becomes DeviceErrorInvalidStorage
                    // for a missing or corrupt store and DeviceErrorUnknown otherwise.
                    if ((isinverse && !this.DeviceSensor.ResponceCorrectionFilter_SwitchToCalibrationMode()) || this.DeviceSensor.ResponceCorrectionFilter_IsCalibrationMode)
                    {
                        error = this.DeviceSensor.ResponceCorrectionFilter_Status;
                        if (error != null)
                            if (error is InvalidStorageException)
                            {
                                switch (((InvalidStorageException)error).Kind)
                                {
                                    case InvalidStorageException.Failure.StorageNotFound:
                                    case InvalidStorageException.Failure.StorageCorrupted:
                                        return DeviceStatusType.DeviceErrorInvalidStorage;

                                    case InvalidStorageException.Failure.Unknown:
                                    default:
                                        return DeviceStatusType.DeviceErrorUnknown;
                                }
                            }
                    }
                }
            }
            catch (Exception ex) { error = ex; }
            // Without a storage error, the result comes from the filter flags alone: missing
            // filter, calibration mode or Ready.
            if (!this.DeviceSensor.ResponceCorrectionFilter_IsAvailable) return DeviceStatusType.DeviceErrorCorrectionMissing;
            else if (this.DeviceSensor.ResponceCorrectionFilter_IsCalibrationMode) return DeviceStatusType.DeviceErrorCalibrationMode;
            else return DeviceStatusType.Ready;
        }

        public DeviceStatusType LoadSensorCalibrationFiles(PDSImage img, string serialnumber)
        {
            this.DeviceSensor.CurrentSensorID = serialnumber;

            // The type is guessed from image height and width before the raw check, so it changes
            // even when InvalidArgument is returned.
            this.DeviceSensor.CurrentType = this.DeviceSensor.GuessSensorTypeFromImageSize((ushort)img.ImageHeight, (ushort)img.ImageWidth);
            if (img.ImgMode != ImageMode.Raw) return DeviceStatusType.InvalidArgument;

            return LoadSensorCalibrationFiles(this.DeviceSensor.CurrentType, this.DeviceSensor.CurrentSensorID);
        }

        public void FireDeviceMessageArrivedEvent(DeviceMessageArgs arg)
        {
            if (this.DeviceMessageEvent != null)
            {
                // Calls each subscriber in turn. One that throws is unsubscribed and the rest
                // still run. A full garbage collection and finalizer wait follow every call.
                DeviceMessageHandler eegIt = null;
                foreach (Delegate fd in this.DeviceMessageEvent.GetInvocationList())
                {
                    try
                    {
                        eegIt = null;
                        eegIt = (DeviceMessageHandler)fd;
                        eegIt(this, arg);
                    }
                    catch (Exception ex)
                    {
                        if (eegIt != null)
                        {
                            MelraviaTrace.TraceException("FireDeviceMessageArrivedEvent: Will remove Delegate.", ex);
                            this.DeviceMessageEvent -= eegIt;
                        }
                        else
                            MelraviaTrace.TraceException("FireDeviceMessageArrivedEvent: Exception: ", ex);
                    }
                    finally { System.GC.Collect(); System.GC.WaitForPendingFinalizers(); }
                }
                if (arg != null) arg = null;
            }
            else
            {
                MelraviaTrace.TraceError("FireDeviceMessageArrivedEvent: DeviceMessageArrivedEvent = NULL.");
            }
        }

        public void RemoveAllDeviceMessageHandler()
        {
            // Unsubscribes each handler taken from a snapshot of the invocation list.
            if (this.DeviceMessageEvent != null)
            {
                try
                {
                    DeviceMessageHandler eegIt = null;
                    foreach (Delegate fd in this.DeviceMessageEvent.GetInvocationList())
                    {
                        eegIt = (DeviceMessageHandler)fd;
                        this.DeviceMessageEvent -= eegIt;
                    }
                }
                catch (Exception ex) { MelraviaTrace.TraceException("Product500.RemoveAllDeviceMessageHandler: ", ex); }
            }
            else
            {
                MelraviaTrace.TraceWarning("Product500.RemoveAllDeviceMessageHandler can't remove All DeviceMessageHandler because DeviceMessageEvent is null");
            }
        }

        public void SendMessage(String cmd, String msgId, String text)
        {
            try
            {
                // Builds a text message marked not correct, with the device status read under
                // stateLock, and sends it through FireDeviceMessageArrivedEvent.
                DeviceMessage m = new DeviceMessage();
                m.IsCorrect = false;
                m.Command = cmd;
                m.MessageId = msgId;
                m.Text = text;

                lock (stateLock)
                {
                    m.Status = this.Status;
                }
                DeviceMessageArgs args = new DeviceMessageArgs(m);
                FireDeviceMessageArrivedEvent(args);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("VisionDX.SendMessage exception: ", ex);
            }
        }
        #endregion



        #region P500 Startup

        #region Instance Proxies - SensorController/STM/CM

        /// <summary>
        /// Creates the sensor controller for the configured address and port and subscribes the
        /// message entry point. Returns this because this object also acts as the state machine's
        /// sensor manager.
        /// </summary>
        private ProductPANDevice GetSensorManager()
        {
            SensorController = new SC_Controller(PanComm.IPSensorControllerPan, PanComm.SensorControllerPanPort);
            SensorController.DeviceMessageEvent += new DeviceMessageHandler(InvokeSCMessageHandler);
            return this;
        }

        /// <summary>
        /// Removing a newly built delegate works because delegates for the same method and target
        /// compare equal.
        /// </summary>
        private void StopSensorManager()
        {
            SensorController.DeviceMessageEvent -= new DeviceMessageHandler(InvokeSCMessageHandler);
            SensorController.DeviceClose();
        }

        /// <summary>
        /// Clears identity and calibration state so the next heartbeat carrying a serial number
        /// loads them again.
        /// </summary>
        private void CloseSensorController()
        {
            SensorController.DeviceClose();
            isHeartbitReceived = false;
            isSensorCalibrated = false;
            this.DeviceSensor.CurrentType = (ushort)SensorUniqueID.PANORAMIC_SENSOR;
            this.DeviceSensor.CurrentSensorID = SensorUniqueID.UNKNOWN;
            this.SerialNumber = string.Empty;
        }
        #endregion

        #region Instance Proxies - Management

        /// <summary>
        /// Created in InitializeComponents; null before DeviceOpen. scManager is this object.
        /// </summary>
        private IStmStateManager stm;
        private ICommRealTimeManager rtcManager;
        ProductPANDevice scManager;
        CMManager cmManager;
        FormMain cmEmulator;

        #endregion

        #region API's

        /// <summary>
        /// Rebuilds the setup queue after each connection. It reads PreviewZoom, HardwareVersion
        /// and SerialNumber, then sets the threshold, X-ray timeout and normal integration time.
        /// The heartbeat loop sends them in this order, one per pass, in SensorStatus.
        /// </summary>
        private void SensorSetupInit()
        {
            SensorSetupCommands.Clear();
            AddStatusRequest("PreviewZoom", StatusHeartbitTimeout);
            AddStatusRequest("HardwareVersion", StatusHeartbitTimeout);
            AddStatusRequest("SerialNumber", StatusHeartbitTimeout);
            AddSetupRequest("ExposureThreshold", Threshold.ToString(), StatusHeartbitTimeout);
            AddSetupRequest("XRayTimeout", SensorXrayTimeout.ToString(), StatusHeartbitTimeout);
            AddSetupRequest("MaxIntegrationTime", NONTDITHRESHOLD, StatusHeartbitTimeout);
        }

        /// <summary>
        /// FIFO of pending sensor requests. The heartbeat loop sends the head and removes it only
        /// when the heartbeat event is set within its timeout. Command handlers and calibration
        /// code append to it from other threads.
        /// </summary>
        List<SensorSetupList> SensorSetupCommands = new List<SensorSetupList>();

        /// <summary>
        /// Queues a read; SetCmd false makes the heartbeat loop call DeviceParameterGet.
        /// </summary>
        private void AddStatusRequest(string Status, int Timeout)
        {
            SensorSetupList temp = new SensorSetupList();
            temp.SensorCommand = Status;
            temp.SetCmd = false;
            temp.CmdTimeout = Timeout;
            temp.Value = "";
            SensorSetupCommands.Add(temp);
        }
        /// <summary>
        /// Queues a write; SetCmd true makes the heartbeat loop call DeviceParameterSet with Value.
        /// </summary>
        private void AddSetupRequest(string Command, string Value, int Timeout)
        {
            SensorSetupList temp = new SensorSetupList();
            temp.SensorCommand = Command;
            temp.SetCmd = true;
            temp.CmdTimeout = Timeout;
            temp.Value = Value;
            SensorSetupCommands.Add(temp);
        }

        /// <summary>
        /// One queued request: name, read or write, value for writes, and the wait for a reply in
        /// milliseconds.
        /// </summary>
        private struct SensorSetupList
        {
            public string SensorCommand;
            public bool SetCmd;
            public int CmdTimeout;
            public string Value;
        }

        /// <summary>
        /// Reports success without touching the sensor; the ResetSensor command and ResetSensor()
        /// reset the controller.
        /// </summary>
        public override CommandResult DeviceReset()
        {
            CommandResult rv = CommandResult.COMMAND_RESULT_SUCCESS;

            return rv;
        }

        /// <summary>
        /// Stops the heartbeat loop and closes any capture unless idle in SensorStatus. It then
        /// waits up to five seconds for the heartbeat thread, unhooks the real-time events, tears
        /// down the managers and disposes the sensor object.
        /// </summary>
        public override CommandResult DeviceClose()
        {
            try
            {
                isPanoramicRunning = false;

                if (SensorController != null && StmStatus != StmSensorState.SensorStatus)
                    SensorController.DeviceCaptureClose(); //Clean Up Close Sensor
                isPanoramicRunning = false;
                // With HeartbitTimeout at 1, any later heartbeat wait gives up almost immediately.
                HeartbitTimeout = 1;
                if (this.HeartbeatThread != null)
                    if (!this.HeartbeatThread.Join(5000))
                        this.HeartbeatThread.Abort();
                GetRtcState().DebugRtcEvent -= new EventHandler<StmFromRealTimeEventArgs>(rtc_profile_update);//Testtool related
                FinalizeComponents();
                this.DeviceSensor.Dispose();
                // DeviceSensor is null from here on.
                this.DeviceSensor = null;
                shutdownStatus = 0;
                return CommandResult.COMMAND_RESULT_SUCCESS;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("ProductPAN.Close FAILED due to exception: ", ex);
            }
            return CommandResult.COMMAND_RESULT_FAILED;
        }


        /// <summary>
        /// Opens the device so it is ready for capture and starts the heartbeat monitor
        /// </summary>
        public override CommandResult DeviceOpen()
        {
            //Already initialized
            if (isPanoramicRunning) return CommandResult.COMMAND_RESULT_SUCCESS;

            //Initialize all the components
            try
            {
                // Components start before the heartbeat thread, which uses SensorController and
                // the state machine from its first pass. A failure closes the device again and
                // returns failure.
                PreviewChunksize = PanoramicConfiguration.CommControlModuleProperties.PreviewBlockWidth;

                InitializeComponents();
                GetRtcState().DebugRtcEvent += new EventHandler<StmFromRealTimeEventArgs>(rtc_profile_update);//Testtool related
                // Status is not one of the heartbeat loop's named states, so its first pass runs
                // the default connect branch.
                SetState(StmSensorState.Status);
                isPanoramicRunning = true;
                isARPTableCleanedup = false;

                // Reset before the thread starts so an old signal does not count as a heartbeat.
                DeviceBase.HeartbeatAutoResetEvent.Reset();
                HeartbeatThread = new Thread(HeartbeatEventHandler);
                HeartbeatThread.Name = "ProductPAN Heartbeat";
                HeartbeatThread.Priority = System.Threading.ThreadPriority.AboveNormal;
                HeartbeatThread.CurrentUICulture = Rules.LibraryCulture;
                HeartbeatThread.Start();

                // Set after the thread starts, from the configured ready-state timeout plus 60000.
                WaitXrayTimeout = PanoramicConfiguration.StmAcquisitionReadyStateProperties.StateTimeout + 60000;

                return CommandResult.COMMAND_RESULT_SUCCESS;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("PAN.DeviceOpen: ", ex);
                DeviceClose();
            }
            return CommandResult.COMMAND_RESULT_FAILED;
        }


        /// <summary>
        /// Watchdog loop run while isPanoramicRunning. Each pass holds heartbitLock, acts on
        /// StmStatus, reports the state with SensorError and sleeps IdlePollingTime; branches
        /// ending in continue skip the report and the sleep. Waiting states count down
        /// CurrentStateTimeout. Connected states wait on the heartbeat event that message handlers
        /// set. An exception sends an ERROR message and drops to On.
        /// </summary>
        public override void HeartbeatEventHandler()
        {
            int readyfailedcount = 0;

            while (this.isPanoramicRunning)
            {
                try
                {
                    lock (heartbitLock)
                    {
                        // Bypass skips every state check and reports the forced state.
                        if (SensorBypass)
                        {
                            this.StmStatus = SensorBypassState;
                        }
                        else
                        {
                            switch (this.StmStatus)
                            {
                                //Offline
                                case StmSensorState.On:
                                    // The ARP entry for the controller address is deleted once per
                                    // offline period. isARPTableCleanedup is cleared again
                                    // wherever the link is lost.
                                    if (!isARPTableCleanedup)
                                    {
                                        uint i = 0;
                                        if (PanComm.GetNetworkInterfaceIndex(ref i))
                                        {
                                            PanComm.DeleteARPEntry(PanComm.IPSensorControllerPan, i);
                                            isARPTableCleanedup = true;
                                        }
                                    }
                                    // On a connection the state stays On. A heartbeat within
                                    // HeartbitTimeout rebuilds the setup queue, and the sensor's
                                    // Ready status later moves to SensorStatus.
                                    if (SensorController.DeviceOpen() == CommandResult.COMMAND_RESULT_SUCCESS)
                                    {
                                        DeviceBase.HeartbeatAutoResetEvent.Reset();

                                        if (DeviceBase.HeartbeatAutoResetEvent.WaitOne(HeartbitTimeout, false))
                                        {
                                            readyfailedcount = 0;
                                            SensorController.DeviceCaptureClose();//Clear the Buffer
                                            System.Threading.Thread.Sleep(1000);
                                            SensorSetupInit();
                                            // Do not change this state
                                        }
                                        else
                                        {
                                            // Without a heartbeat, more than OfflineCountMax
                                            // misses in a row reset the sensor.
                                            if (readyfailedcount++ > OfflineCountMax)
                                            {
                                                readyfailedcount = 0;
                                                ResetSensor();
                                            }
                                            // Do not change this state
                                        }
                                        break;
                                    }
                                    // A failed connect reports On and retries at once without the
                                    // IdlePollingTime sleep.
                                    this.SignalToStm(StmStatus, StmSensorError.NoError);
                                    continue;

                                // Pings first; a failed ping drops to On, reports it and clears
                                // the identity. Otherwise the head setup request is sent and its
                                // reply awaited, or with none queued a heartbeat is awaited.
                                case StmSensorState.SensorStatus:
                                    DeviceBase.HeartbeatAutoResetEvent.Reset();
                                    if (SensorController.DevicePing() == CommandResult.COMMAND_RESULT_FAILED)
                                    {
                                        isARPTableCleanedup = false;
                                        this.SetState(StmSensorState.On);
                                        this.SignalToStm(StmStatus, StmSensorError.NoError);
                                        CloseSensorController();
                                    }
                                    else
                                    {
                                        if (SensorSetupCommands.Count > 0)
                                        {
                                            if (SensorSetupCommands[0].SetCmd)
                                                SensorController.DeviceParameterSet(SensorSetupCommands[0].SensorCommand, SensorSetupCommands[0].Value);
                                            else
                                                SensorController.DeviceParameterGet(SensorSetupCommands[0].SensorCommand);
                                            if (DeviceBase.HeartbeatAutoResetEvent.WaitOne(SensorSetupCommands[0].CmdTimeout, false))
                                            {
                                                readyfailedcount = 0;
                                                SensorSetupCommands.RemoveAt(0);
                                            }
                                            else
                                            {
                                                // A request left unanswered drops to On but stays
                                                // queued; SensorSetupInit rebuilds the queue after
                                                // reconnecting.
                                                isARPTableCleanedup = false;
                                                this.SetState(StmSensorState.On);
                                            }
                                        }
                                        else
                                        {
                                            // With NotReadyCountMax 1, the third missed heartbeat
                                            // in a row closes the capture and drops to On.
                                            if (DeviceBase.HeartbeatAutoResetEvent.WaitOne(StatusHeartbitTimeout, false))
                                            {
                                                readyfailedcount = 0;
                                            }
                                            else
                                            {
                                                isHeartbitReceived = false;
                                                if (readyfailedcount++ > NotReadyCountMax)
                                                {
                                                    readyfailedcount = 0;
                                                    isARPTableCleanedup = false;
                                                    SensorController.DeviceCaptureClose();//Clear the Buffer
                                                    this.SetState(StmSensorState.On);
                                                }
                                            }
                                        }
                                    }
                                    break;

                                // Saturated acquisition counts down and, once expired, closes the
                                // capture and drops to On.
                                case StmSensorState.CalibrationAcquisition:
                                    if (CurrentStateTimeout > 0)
                                    {
                                        CurrentStateTimeout -= IdlePollingTime;
                                    }
                                    else
                                    {
                                        isARPTableCleanedup = false;
                                        SensorController.DeviceCaptureClose();//Clear the Buffer
                                        this.SetState(StmSensorState.On);
                                    }
                                    break;

                                // Waiting for X-rays: a lost ping drops to On and clears the
                                // identity. An expired countdown closes the capture and returns to
                                // SensorStatus.
                                case StmSensorState.CalibrationDelay:
                                    if (SensorController.DevicePing() == CommandResult.COMMAND_RESULT_FAILED)
                                    {
                                        isARPTableCleanedup = false;
                                        this.SetState(StmSensorState.On);
                                        this.SignalToStm(StmStatus, StmSensorError.NoError);
                                        CloseSensorController();
                                    }
                                    else
                                    {
                                        if (CurrentStateTimeout > 0)
                                        {
                                            CurrentStateTimeout -= IdlePollingTime;
                                        }
                                        else
                                        {
                                            SensorController.DeviceCaptureClose();//Clear the Buffer
                                            this.SetState(StmSensorState.SensorStatus);
                                        }
                                    }
                                    break;

                                // Exposure counts down and, once expired, closes the capture and
                                // returns to SensorStatus.
                                case StmSensorState.Exposing:
                                    if (CurrentStateTimeout > 0) CurrentStateTimeout -= IdlePollingTime;
                                    else
                                    {
                                        SensorController.DeviceCaptureClose();//Clear the Buffer
                                        this.SetState(StmSensorState.SensorStatus);
                                    }
                                    break;

                                // A transfer needs a heartbeat every StatusHeartbitTimeout; the
                                // fourth miss in a row closes the capture and returns to
                                // SensorStatus.
                                case StmSensorState.AcquisitionTransfer:
                                case StmSensorState.PreviewAcquisitionTransfer:
                                    DeviceBase.HeartbeatAutoResetEvent.Reset();
                                    if (DeviceBase.HeartbeatAutoResetEvent.WaitOne(StatusHeartbitTimeout, false))
                                    {
                                        readyfailedcount = 0;
                                    }
                                    else
                                    {
                                        isHeartbitReceived = false;

                                        if (readyfailedcount++ > 2)
                                        {
                                            readyfailedcount = 0;
                                            SensorController.DeviceCaptureClose();//Clear the Buffer
                                            this.SetState(StmSensorState.SensorStatus);
                                        }
                                    }
                                    break;

                                // Reports completion, lifts the heartbeat bypass and closes the
                                // capture. It then queues the normal threshold and integration
                                // time, which SensorStatus sends next.
                                case StmSensorState.SignalCompleted:
                                    this.SignalToStm(StmStatus, StmSensorError.NoError);

                                    this.HeartbitBypass = false;
                                    SensorController.DeviceCaptureClose();

                                    AddSetupRequest("ExposureThreshold", this.Threshold.ToString(), StatusHeartbitTimeout);
                                    AddSetupRequest("MaxIntegrationTime", NONTDITHRESHOLD, StatusHeartbitTimeout);

                                    this.SetState(StmSensorState.SensorStatus);
                                    break;

                                // Reports the failed or retry result, then returns to
                                // SensorStatus.
                                case StmSensorState.ExposureSaturated:
                                    this.SignalToStm(StmStatus, StmSensorError.NoError);
                                    this.SetState(StmSensorState.SensorStatus);
                                    break;

                                //Initialize - opening connection
                                case StmSensorState.Initializing:
                                default:
                                    // Initial connect, handled like On. During boot-up a missing
                                    // heartbeat only uses up BootUpDelay, and after boot-up the
                                    // state moves to On.
                                    if (!isARPTableCleanedup)
                                    {
                                        uint i = 0;
                                        if (PanComm.GetNetworkInterfaceIndex(ref i))
                                        {
                                            PanComm.DeleteARPEntry(PanComm.IPSensorControllerPan, i);
                                            isARPTableCleanedup = true;
                                        }
                                    }
                                    if (SensorController.DeviceOpen() == CommandResult.COMMAND_RESULT_SUCCESS)
                                    {
                                        DeviceBase.HeartbeatAutoResetEvent.Reset();

                                        if (DeviceBase.HeartbeatAutoResetEvent.WaitOne(HeartbitTimeout, false))
                                        {
                                            SensorController.DeviceCaptureClose();//Clear the Buffer
                                            System.Threading.Thread.Sleep(1000);
                                            SensorSetupInit();
                                            readyfailedcount = 0;
                                            break;
                                        }
                                        // During boot-up each silent connection uses up
                                        // StatusHeartbitTimeout of the grace period before being
                                        // counted as a failure.
                                        if (isInitialBootUp)
                                        {
                                            if (BootUpDelay > 0)
                                                BootUpDelay -= StatusHeartbitTimeout;
                                            else
                                                isInitialBootUp = false;
                                            break;
                                        }

                                        // A connection without a heartbeat after boot-up moves to
                                        // On and retries at once.
                                        this.SetState(StmSensorState.On);
                                        this.SignalToStm(StmStatus, StmSensorError.NoError);
                                        continue;
                                    }
                                    // Connection Not Available
                                    BootUpDelay -= 1500;
                                    // Without a connection the grace period drops by 1500 plus
                                    // IdlePollingTime per pass. 30000 is used up on the ninth
                                    // pass.
                                    if (isInitialBootUp)
                                    {
                                        if (BootUpDelay > 0)
                                            BootUpDelay -= IdlePollingTime;
                                        else
                                            isInitialBootUp = false;
                                        break;
                                    }
                                    // Outside boot-up the fourth failed connection moves to On.
                                    if (readyfailedcount++ > 2)
                                    {
                                        readyfailedcount = 0;
                                        isARPTableCleanedup = false;
                                        this.SetState(StmSensorState.On);
                                        break;
                                    }
                                    // Other failures report the state and retry without sleeping.
                                    this.SignalToStm(StmStatus, StmSensorError.NoError);
                                    continue;
                            }
                        }
                        // Branches that break end here, so the state machine hears the state about
                        // every IdlePollingTime.
                        this.SignalToStm(StmStatus, SensorError);

                        System.Threading.Thread.Sleep(IdlePollingTime);
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is also sent to subscribers as an ERROR message.
                    String str = "Request Status FAILED due to exception ";
                    MelraviaTrace.TraceError(str + ex.ToString());
                    this.SendMessage("ERROR", "", str + ex.ToString()); //Debug Messages for imaging client or TestTool
                    this.SetState(StmSensorState.On);
                }
            }
        }

        public override CommandResult DeviceStatus()
        {
            return CommandResult.COMMAND_RESULT_SUCCESS;
        }

        /// <summary>
        /// Writes StmStatus under stateLock without signalling; callers pair it with SignalToStm
        /// when the change must be reported.
        /// </summary>
        public void SetState(StmSensorState ds)
        {
            lock (stateLock)
            {
                StmStatus = ds;
            }
        }

        /// <summary>
        /// While running, asks the controller for the last raw image, which comes back through
        /// InComingMsgHandler. When not running it sends an ERROR message.
        /// </summary>
        public override CommandResult DeviceResendLastImage()
        {
            string error = "";
            try
            {
                if (isPanoramicRunning)
                {
                    DeviceParameterGet("LASTIMAGE");
                    return CommandResult.COMMAND_RESULT_SUCCESS;
                }
                error = "Get FAILED because PAN session object is NULL.";
                MelraviaTrace.TraceError(error);
                SendMessage("ERROR", "", error);
                return CommandResult.COMMAND_RESULT_FAILED;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("PAN.Get FAILED due to exception: ", ex);
                SendMessage("FATAL", "", "GET FAILED, please restart melravia imaging.");
                return CommandResult.COMMAND_RESULT_FAILED;
            }
        }

        /// <summary>
        /// Passes PatientName and ClinicName to the control module when one exists. Other names are
        /// accepted without effect and return success.
        /// </summary>
        public override CommandResult DeviceParameterSet(string param, string value)
        {
            CommandResult res = CommandResult.COMMAND_RESULT_SUCCESS;
            try
            {
                if (CMManager.ControlModule != null)
                {
                    if (param == "PatientName")
                    {
                        ModuleMessageArgs megArgs = new ModuleMessageArgs();
                        megArgs.ParamName = "PatientName";
                        megArgs.ParamValue = value;
                        CMManager.ControlModule.OnSignalFromDriver(megArgs);
                    }

                    if (param == "ClinicName")
                    {
                        ModuleMessageArgs megArgs = new ModuleMessageArgs();
                        megArgs.ParamName = "ClinicName";
                        megArgs.ParamValue = value;
                        CMManager.ControlModule.OnSignalFromDriver(megArgs);
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("PAN.SetParameter: exception: ", ex);
                this.SendMessage("FATAL", "", "SET parameter " + param + " to " + value +
                    " FAILED. Please check the device and restart.");
            }
            return CommandResult.COMMAND_RESULT_FAILED;
        }

        /// <summary>
        /// Answers kV, mA, projection, serial number and sensor type from current state with a
        /// GETPARAM message to every subscriber. LASTIMAGE requests the raw image from the
        /// controller. Other names do nothing and succeed.
        /// </summary>
        public override CommandResult DeviceParameterGet(string param)
        {
            bool irm = false;
            CommandResult res = CommandResult.COMMAND_RESULT_SUCCESS;
            int ivalue;
            DeviceMessage dmesg = new DeviceMessage();
            try
            {
                switch (param)
                {
                    case "kV":
                        ivalue = (int)GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionVoltage;
                        dmesg.IsImage = false;
                        dmesg.Command = "GETPARAM";
                        dmesg.ParamName = "kV";
                        dmesg.ParamValue = ivalue.ToString();
                        irm = true;
                        break;

                    // Projections map to the codes PAN, E-PAN, B-PAN, TMJ and CEPH; any other
                    // projection leaves ParamValue unset.
                    case "PROJECTION":
                        dmesg.IsImage = false;
                        dmesg.Command = "GETPARAM";
                        dmesg.ParamName = "PROJECTION";
                        switch (GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionProjection)
                        {
                            case ProjectionType.PAN:
                                dmesg.ParamValue = "PAN";
                                break;
                            case ProjectionType.ePAN:
                                dmesg.ParamValue = "E-PAN";
                                break;
                            case ProjectionType.Bytewing:
                                dmesg.ParamValue = "B-PAN";
                                break;
                            case ProjectionType.TMJ:
                                dmesg.ParamValue = "TMJ";
                                break;
                            case ProjectionType.CEPH:
                                dmesg.ParamValue = "CEPH";
                                break;
                        }
                        irm = true;
                        break;

                    case "mA":
                        ivalue = (int)GetStmState().LastSystemState.AcquisitionParameters.CurrentAcquisitionCurrent;
                        dmesg.IsImage = false;
                        dmesg.Command = "GETPARAM";
                        dmesg.ParamName = "mA";
                        dmesg.ParamValue = ivalue.ToString();
                        irm = true;
                        break;

                    case "LASTIMAGE":
                        //Get Last Acquistition Done
                        SensorController.DeviceGet(ImageMode.Raw);
                        break;

                    case "SERIALNUMBER":
                        dmesg.IsImage = false;
                        dmesg.Command = "GETPARAM";
                        dmesg.ParamName = "SERIALNUMBER";
                        dmesg.ParamValue = this.SerialNumber;
                        irm = true;
                        break;

                    case "SENSORTYPE":
                        dmesg.IsImage = false;
                        dmesg.Command = "GETPARAM";
                        dmesg.ParamName = "SENSORTYPE";
                        dmesg.ParamValue = "PAN";
                        irm = true;
                        break;
                   
                    case "PRACTICENAME":
                        break;

                    case "PATIENTNAME":
                        break;

                    default:
                        ivalue = 0;
                        break;

                }
                //Single Callback routine connecting with activex parameter update for testapp
                if (irm)
                {
                    foreach (Delegate fd in this.DeviceMessageEvent.GetInvocationList())
                    {
                        DeviceMessageHandler eegIt = (DeviceMessageHandler)fd;
                        DeviceMessageArgs aa = new DeviceMessageArgs();
                        aa.SrvMessage = dmesg;
                        eegIt(this, aa);
                    }
                }

            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("PAN.GetParameter: exception: ", ex);
                this.SendMessage("ERROR", "", "Get parameter " + param +
                    " FAILED. Please check the device and restart melravia imaging.");
                res = CommandResult.COMMAND_RESULT_FAILED;
            }
            return res;
        }
        /// <summary>
        /// Converts a percentage to a level out of 1024, rounded by Convert.ToInt32: 50 gives 512
        /// and 33.3 gives 341.
        /// </summary>
        public override CommandResult DeviceSetSaturatedPixelValue(float spv)
        {
            saturatedPixelValue = Convert.ToInt32(spv / 100.0f * 1024.0f);
            return CommandResult.COMMAND_RESULT_SUCCESS;
        }
        #endregion

        #endregion

        #region "UPDATE CALIBRATION STUFF and Utility Functions"

        /// <summary>
        /// Finds the sensor gap near the centre from column averages. On each side it searches a
        /// window from 200 to 20 columns off centre, with a threshold 30% of that side's range
        /// below its maximum. An edge not found stays 0.
        /// </summary>
        private void DetectGap(PFImage image, out ushort gapstart, out ushort gapend)
        {
            int g0ffset = 20, gapsize = 200;
            ushort min1 = ushort.MaxValue, max1 = 0;
            ushort min2 = ushort.MaxValue, max2 = 0;
            ushort gap1 = 0, gap2 = 0;
            double[] lavg = image.Average(0, 0, 100);
            double thr;
            int i;
            gap1 = gap2 = 0;

            for (i = image.Size.W / 2 - gapsize; i < image.Size.W / 2 - g0ffset; i++)
            {
                if (max1 < (ushort)lavg[i]) max1 = (ushort)lavg[i];
                if (min1 > (ushort)lavg[i]) min1 = (ushort)lavg[i];
            }

            for (i = image.Size.W / 2 + g0ffset; i < image.Size.W / 2 + gapsize; i++)
            {
                if (max2 < (ushort)lavg[i]) max2 = (ushort)lavg[i];
                if (min2 > (ushort)lavg[i]) min2 = (ushort)lavg[i];
            }

            // Example: left maximum 1000 and minimum 200 give a threshold of 760; the first column
            // below it, moving right from centre-200, starts the gap.
            thr = max1 - (max1 - min1) * 0.3;

            for (i = image.Size.W / 2 - gapsize; i < image.Size.W / 2 - g0ffset; i++)
            {
                if (lavg[i] < thr)
                {
                    gap1 = (ushort)i;
                    break;
                }
            }

            thr = max2 - (max2 - min2) * 0.3;

            // The right side scans leftward from centre+200, so it finds the gap edge nearest the
            // outer window border.
            for (i = image.Size.W / 2 + gapsize; i > image.Size.W / 2 + g0ffset; i--)
            {
                if (lavg[i] < thr)
                {
                    gap2 = (ushort)i;
                    break;
                }
            }
            gapstart = gap1;
            gapend = gap2;
        }


        /// <summary>
        /// Execute a sensor gain correction procedure during calibration
        /// </summary>
        /// <param name="gapstart"></param>
        /// <param name="gapend"></param>
        /// <param name="lineaverage"></param>
        private double[] ExecuteSensorCorrection(
            int gapstart,
            int gapend,
            double[] lineaverage,
            ushort markerwidth,
            ref double targetgain,
            ref double[] blemish,
            ref int numblemishes)
        {
            double[] _gaincorr;
            int imargin = 60;
            int cnt = 0;
            double lsum = 0.0;
            double rsum = 0.0;
            double[] tlineaverage = new double[lineaverage.Length];

            // Target gain is the mean of the positive column averages left of the gap, from column
            // 60, and right of it, up to 60 from the end. Example: left 1000 and right 1200 give
            // 1100, so a column averaging 1000 gets gain 1.1.
            targetgain = 0;
            numblemishes = 0;
            _gaincorr = new double[lineaverage.Length];

            if (gapend < gapstart) throw new ArgumentException("incorrect gap definition");
            if (lineaverage == null || blemish == null) throw new NullReferenceException("argument cannot be null");

            Array.Copy(lineaverage, tlineaverage, lineaverage.Length);
            cnt = gapstart - imargin;
            for (int i = imargin; i < gapstart; i++)
            {
                if (tlineaverage[i] > 0)
                    lsum += tlineaverage[i];
                else
                    cnt--;
            }
            lsum /= cnt;

            cnt = lineaverage.Length - imargin - gapend - 1;
            for (int i = gapend + 1; i < lineaverage.Length - imargin; i++)
            {
                if (tlineaverage[i] > 0)
                    rsum += tlineaverage[i];
                else
                    cnt--;
            }
            rsum /= cnt;

            targetgain = (lsum + rsum) / 2;

            // Each positive column gets target gain over its own average and the others get 0; the
            // blemish map is cleared here.
            for (int i = 0; i < lineaverage.Length; i++)
            {

                if (tlineaverage[i] > 0)
                {
                    _gaincorr[i] = targetgain / tlineaverage[i];
                }
                else
                    _gaincorr[i] = 0.0;
                blemish[i] = 0;
            }

            // Between the marker and the gap, a column 30% or more off its side's mean is a
            // blemish with gain 1; lsum 1000 and a column of 1350 gives 1.35. Non-positive columns
            // are blemishes with gain 0.
            for (int i = markerwidth; i < gapstart; i++)
            {
                if (lineaverage[i] > 0)
                {
                    double tlavg = lineaverage[i] / lsum;
                    if (tlavg >= 1.3 || tlavg <= 0.7)
                    {
                        blemish[i] = 1;
                        _gaincorr[i] = 1;
                        numblemishes++;
                    }
                }
                else
                {
                    blemish[i] = 1;
                    numblemishes++;
                }
            }

            // Every gap column, both ends included, is marked as a blemish.
            for (int i = gapstart; i <= gapend; i++)
            {
                blemish[i] = 1;
                numblemishes++;
            }

            // The right side uses the same test against the right mean; marker columns at both
            // ends are not tested.
            for (int i = gapend + 1; i < lineaverage.Length - markerwidth; i++)
            {
                if (lineaverage[i] > 0)
                {
                    double trvg = lineaverage[i] / rsum;
                    if (trvg >= 1.3 || trvg <= 0.7)
                    {
                        blemish[i] = 1;
                        _gaincorr[i] = 1;
                        numblemishes++;
                    }
                }
                else
                {
                    blemish[i] = 1;
                    numblemishes++;
                }
            }
            return _gaincorr;
        }


        /// <summary>
        /// Helper for executing single applies
        /// </summary>
        /// <param name="img"></param>
        /// <param name="FilterFileName"></param>
        /// <param name="Seq"></param>
        /// <returns></returns>
        public PFImage Helper_ApplyFilter(PFImage img, string FilterFileName, string Seq)
        {
            // Works on a copy, so the input image is left unchanged.
            PFImage clone = new PFImage(img);
            String filterfilename = Rules.MelraviaDevicesDirectory + FilterFileName + ".xml";
            // Loads the named XML filter sequence into preFilters, replacing the previous engine
            // before applying it.
            preFilters = new FilterEngine(filterfilename, Seq);
            base.PreFilters.ApplyAllFilters(clone);
            return clone;
        }
        #endregion

        #region Device Base APIs
        /// <summary>
        /// Fails unless the CaptureInProgress flag is on; otherwise cancels through the controller
        /// under deviceLock and clears the flag.
        /// </summary>
        public override CommandResult DeviceCaptureCancel()
        {
            if (!DeviceStateIsOn(DeviceState.CaptureInProgress))
                return CommandResult.COMMAND_RESULT_FAILED;

            lock (deviceLock)
            {
                if (SensorController != null)
                {
                    SensorController.DeviceCaptureCancel();
                    DeviceStateTurnOff(DeviceState.CaptureInProgress);

                    return CommandResult.COMMAND_RESULT_SUCCESS;
                }
                else
                    return CommandResult.COMMAND_RESULT_FAILED;
            }
        }

        /// <summary>
        /// Refuses unless StmStatus is SensorStatus. Otherwise it sends the capture, resets the
        /// heartbeat event and arms WaitXrayTimeout.
        /// </summary>
        public override CommandResult DeviceCapture(ImageMode picMode)
        {
            lock (deviceLock)
            {
                if (this.StmStatus != StmSensorState.SensorStatus) return CommandResult.COMMAND_RESULT_FAILED;
            }
            if (SensorController != null)
            {
                SensorController.DeviceCapture(picMode);
                DeviceBase.HeartbeatAutoResetEvent.Reset();
                CurrentStateTimeout = WaitXrayTimeout;
                MelraviaTrace.TraceInformation("DeviceCapture: Sent");
                return CommandResult.COMMAND_RESULT_SUCCESS;
            }
            else
                return CommandResult.COMMAND_RESULT_FAILED;

        }

        /// <summary>
        /// Both wrappers fail while the controller is null and otherwise return the controller's
        /// result.
        /// </summary>
        public override CommandResult DeviceCaptureClose()
        {
            if (SensorController == null) return CommandResult.COMMAND_RESULT_FAILED;
            return SensorController.DeviceCaptureClose();
        }

        public override CommandResult DeviceGet(ImageMode picMode)
        {
            if (SensorController == null) return CommandResult.COMMAND_RESULT_FAILED;
            return SensorController.DeviceGet(picMode);
        }

        // The panoramic sensor has one resolution.
        public override CommandResult DeviceSetResolution(Resolution res)
        {
            return CommandResult.COMMAND_RESULT_SUCCESS;
        }

        public override CommandResult DeviceConfigureSensors(object owner)
        {
            return CommandResult.COMMAND_RESULT_FAILED;
        }

        /// <summary>
        /// Reads the first attribute of each child of Device (Name, Family, Description,
        /// Manufacture); the panoramic unit's own settings come from PanoramicConfiguration.
        /// </summary>
        public override bool ConfigurationRead(string fileName)
        {
            try
            {
                foreach (System.Xml.XmlNode node in Rules.Utilities.__GetXmlNodeList(fileName))
                {
                    // Each node gives at most one value, checked in the order Name, Family,
                    // Description, Manufacture. Errors are traced and true is still returned.
                    if (XmlManager.GetAttributeValue(node, "Name") != null) this.Name = XmlManager.GetAttributeValue(node, "Name");
                    else if (XmlManager.GetAttributeValue(node, "Family") != null) this.Product = XmlManager.GetAttributeValue(node, "Family");
                    else if (XmlManager.GetAttributeValue(node, "Description") != null) this.Description = XmlManager.GetAttributeValue(node, "Description");
                    else if (XmlManager.GetAttributeValue(node, "Manufacture") != null) this.Manufacture = XmlManager.GetAttributeValue(node, "Manufacture");
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("ProductPAN.ConfigurationRead Exception: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Writes the device file Devices/&lt;name&gt;.xml with the device's name, family, description
        /// and manufacturer.
        /// </summary>
        public override void ConfigurationSave(string fileName)
        {
            try
            {
                Directory.CreateDirectory(ConfigurationFilePath);
                System.Xml.XmlDocument doc = XmlManager.CreateXmlDocument();
                System.Xml.XmlNode device = doc.AppendChild(doc.CreateElement("Configuration")).AppendChild(doc.CreateElement("Device"));
                // Name is written as the fileName argument, not this.Name, and null values are
                // written as empty strings.
                string[,] attributes = { { "Name", fileName }, { "Family", Product }, { "Description", Description }, { "Manufacture", Manufacture } };
                for (int i = 0; i < attributes.GetLength(0); i++)
                {
                    System.Xml.XmlAttribute attribute = doc.CreateAttribute(attributes[i, 0]);
                    attribute.Value = attributes[i, 1] ?? "";
                    device.AppendChild(doc.CreateElement("Attribute")).Attributes.Append(attribute);
                }
                // The path is ConfigurationFilePath joined directly with fileName, so
                // ConfigurationFilePath must end with a separator.
                doc.Save(ConfigurationFilePath + fileName + ".xml");
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("ProductPAN.ConfigurationSave Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports On first, waits a second, resets the controller and stays On, so the heartbeat
        /// loop reconnects.
        /// </summary>
        public void ResetSensor()
        {
            SignalToStm(StmSensorState.On, StmSensorError.NoError);
            System.Threading.Thread.Sleep(1000);
            SensorController.DeviceReset();
            this.SetState(StmSensorState.On);
        }
        #endregion


        /// <summary>
        /// Counts only SensorInCorrectionMode as calibrated. Any other result clears the serial
        /// number and queues a SerialNumber read, so identity and calibration load again.
        /// </summary>
        public void CalibrateSernsorProc()
        {
            SensorCalibrationErrors res = CalibrateSensor();
            this.sensorErrorState = res;
            if (res == SensorCalibrationErrors.SensorInCorrectionMode)
            {
                isSensorCalibrated = true;
            }
            else
            {
                isSensorCalibrated = false;
                this.SerialNumber = "";
                AddStatusRequest("SerialNumber", StatusHeartbitTimeout);
            }
        }

        /// <summary>
        /// Reloads the file for the current serial number and type; failure leaves the sensor
        /// marked uncalibrated.
        /// </summary>
        public void ReloadCalibrationFiles()
        {
            isSensorCalibrated = LoadCalFile(Path.Combine(Rules.MelraviaDirectory, "Sensors", this.Product),
                this.SerialNumber, this.DeviceSensor.CurrentType, ref SensorCal, ref SensorSetup);
        }

        
        /// <summary>
        /// Needs both the dark and gain frames, which it feeds to the correction filter. A filter
        /// still in calibration mode after the ID is reset yields Success or CalibrationFailure;
        /// one outside it yields SensorInCorrectionMode. Storage exceptions map to their failure
        /// kinds.
        /// </summary>
        public SensorCalibrationErrors CalibrateSensor()
        {
            if (darkCurrentImage != null && gainOffsetImage != null)
            {
                try
                {
                    if (this.DeviceSensor.ResponceCorrectionFilter_SwitchToCalibrationMode())
                    {
                        this.DeviceSensor.ExecuteCalibrationIteration(new PFImage[] { darkCurrentImage, gainOffsetImage });
                    }

                    if (!this.DeviceSensor.ResponceCorrectionFilter_IsAvailable)
                    {
                        return SensorCalibrationErrors.CalibrationNotSupported;
                    }

                    if (this.DeviceSensor.ResponceCorrectionFilter_IsCalibrationMode)
                    {
                        // The ID is cleared and restored before the mode is checked again.
                        string s = this.DeviceSensor.CurrentSensorID;
                        this.DeviceSensor.CurrentSensorID = SensorUniqueID.UNKNOWN;
                        this.DeviceSensor.CurrentSensorID = s;
                        return this.DeviceSensor.ResponceCorrectionFilter_IsCalibrationMode ?
                            SensorCalibrationErrors.Success : SensorCalibrationErrors.CalibrationFailure;
                    }
                    else
                    {
                        return SensorCalibrationErrors.SensorInCorrectionMode;
                    }
                }
                catch (Exception ex)
                {
                    InvalidStorageException storageEx = ex as InvalidStorageException;
                    if (storageEx == null) return SensorCalibrationErrors.Unknown;
                    switch (storageEx.Kind)
                    {
                        case InvalidStorageException.Failure.StorageNotFound:
                            return SensorCalibrationErrors.StorageNotFound;
                        case InvalidStorageException.Failure.StorageCorrupted:
                            return SensorCalibrationErrors.StorageCorrupted;
                        case InvalidStorageException.Failure.Unknown:
                        default:
                            return SensorCalibrationErrors.Unknown;
                    }
                }
            }
            else
            {
                return SensorCalibrationErrors.MissingCalibrationFiles;
            }
        }


        #region Configure Device - for LoadSensors
        /// <summary>
        /// Rows of ImageAECProfile filled by each exposing real-time event.
        /// </summary>
        public ushort kvScanRate = 40;
        /// <summary>
        /// Dark calibration supplies point 0 and gain calibration the rest. Pre-filters run only
        /// when the loaded file holds exactly this many points.
        /// </summary>
        private int numcalpoints = 5; // 5 calibration points

        #endregion

        /// <summary>
        /// Builds the state machine, the real-time manager, this object as sensor manager and the
        /// control-module manager, and binds each to the state machine. It shows the control-module
        /// emulator, then starts the state machine, the three managers and finally RunStateMachine.
        /// </summary>
        private void InitializeComponents()
        {
            stm = new StmStateManager();
            (stm as StmStateManager).TerminationNotificationHandler = OnStateMachineSelfTerminated; // sink to catch errors

            rtcManager = new CommRealTimeManager();
            (rtcManager as CommRealTimeManager).TerminationNotificationHandler = OnCommRealTimeSelfTerminated;

            // instance signals and commands at the given manager communication contract...
            scManager = GetSensorManager();

            cmManager = new CMManager();

            // CommManager behavior models a one-way signal to state machine from its specific external manager
            // that is bound by the particular managers implementation...
            stm.SetCommunication<StmFromRealTimeEventArgs, StmToRealTimeEventArgs>(StmSignal.FromRealTime,
                (IStmCommunicableToStm<StmFromRealTimeEventArgs>)rtcManager, (IStmCommunicableFromStm<StmToRealTimeEventArgs>)rtcManager);
            // The same object serves both directions of the sensor channel: commands in through
            // OnSignalFromStm, states out through SignalToStm.
            stm.SetCommunication<StmFromSensorEventArgs, StmToSensorEventArgs>(StmSignal.FromSensor, scManager, scManager);

            stm.SetCommunication<StmFromControlModuleEventArgs, StmToControlModuleEventArgs>(StmSignal.FromControlModule, cmManager, cmManager);

            cmEmulator = new FormMain();
            // A background thread: on Mono the panel's ShowDialog does not return once the device's
            // Terminate has closed the panel, and would keep the process alive.
            new Thread(ShowControlModuleEmulator) { IsBackground = true }.Start();

            // start the components...
            stm.StartStateMachine();
            // The managers start before RunStateMachine, so their pumps are ready for its first
            // signals.
            rtcManager.RunManager();
            scManager.RunManager();
            cmManager.RunManager();
            stm.RunStateMachine();
        }

        /// <summary>
        /// Stops components in start order: the state machine with up to 40 s, the real-time
        /// manager, the sensor pump and the control module with up to 20 s each, then the sensor
        /// controller. Each step fires ShutdownHandler asynchronously and is wrapped so that a
        /// failure does not stop the rest.
        /// </summary>
        private void FinalizeComponents()
        {
            ManualResetEvent terminationDoneEvent = new ManualResetEvent(false);
            try
            {
                if (stm != null)
                {
                    stm.TerminateStateMachine(terminationDoneEvent);
                    terminationDoneEvent.WaitOne(40000, false);
                    (stm as StmStateManager).Dispose();
                    new ShutdownEventHandler(ShutdownHandler.Invoke).BeginInvoke("Device Manager", null, null);
                }
            }
            catch
            {
            }
            // The same event is reused, so it is reset before each wait.
            terminationDoneEvent.Reset();
            try
            {
                if (rtcManager != null)
                {
                    rtcManager.TerminateManager(terminationDoneEvent);
                    terminationDoneEvent.WaitOne(20000, false);
                    new ShutdownEventHandler(ShutdownHandler.Invoke).BeginInvoke("Device Manager", null, null);
                }
            }
            catch
            {
            }
            terminationDoneEvent.Reset();
            try
            {
                if (scManager != null)
                {
                    scManager.TerminateManager(terminationDoneEvent);
                    terminationDoneEvent.WaitOne(20000, false);
                    new ShutdownEventHandler(ShutdownHandler.Invoke).BeginInvoke("Control Panel", null, null);
                }
            }
            catch
            {
            }
            terminationDoneEvent.Reset();
            try
            {
                if (cmManager != null)
                {
                    cmManager.TerminateManager(terminationDoneEvent);
                    terminationDoneEvent.WaitOne(20000, false);
                    new ShutdownEventHandler(ShutdownHandler.Invoke).BeginInvoke("Control Panel", null, null);
                }
            }
            catch
            {
            }
            try
            {
                // scManager is this object, so this detaches and closes the controller created in
                // GetSensorManager.
                if (SensorController != null)
                {
                    scManager.StopSensorManager();
                    new ShutdownEventHandler(ShutdownHandler.Invoke).BeginInvoke("Sensor", null, null);
                }
            }
            catch
            {
            }
            
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Posts a FATAL message into InComingMsgHandler asynchronously, without clientrequestlock,
        /// so subscribers learn that the state machine stopped.
        /// </summary>
        private void OnStateMachineSelfTerminated()
        {
            try
            {
                DeviceMessageArgs args = new DeviceMessageArgs();
                DeviceMessage m = new DeviceMessage();
                m.Command = "FATAL";
                m.Text = "StateMachineSelfTerminated";
                args.SrvMessage = m;
                new SensorEventHandler(InComingMsgHandler).BeginInvoke(args, null, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as above for the real-time manager.
        /// </summary>
        private void OnCommRealTimeSelfTerminated()
        {
            try
            {
                DeviceMessageArgs args = new DeviceMessageArgs();
                DeviceMessage m = new DeviceMessage();
                m.Command = "FATAL";
                m.Text = "CommRealTimeSelfTerminated";
                args.SrvMessage = m;
                new SensorEventHandler(InComingMsgHandler).BeginInvoke(args, null, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocks its thread in the modal dialog until the form closes.
        /// </summary>
        private void ShowControlModuleEmulator()
        {
            Thread.CurrentThread.Name = "ControlModuleEmulator";
            cmEmulator.ShowDialog();
        }

        #region Test Tool Related Functions
        private Thread TestToolThread;
        private ImgPanel TestToolPanel;

        /// <summary>
        /// Opening starts an STA thread running the panel loop unless one is alive. Closing sets
        /// TestToolClose, waits two seconds, aborts if needed and forgets the panel. TestToolClose
        /// also stops image snapshots.
        /// </summary>
        public void ShowTestTool(bool show)
        {
            if (show)
            {
                if (TestToolThread == null || !TestToolThread.IsAlive)
                {
                    TestToolThread = null;
                    TestToolClose = false;
                    TestToolThread = new Thread(ShowTestTool);
                    TestToolThread.SetApartmentState(ApartmentState.STA);
                    TestToolThread.Name = "TestTool";
                    TestToolThread.Start();
                }
            }
            else
            {
                if (TestToolThread != null)
                {
                    TestToolClose = true;
                    if (!TestToolThread.Join(2000))
                    {
                        TestToolThread.Abort();
                    }
                    TestToolPanel = null;
                    TestToolThread = null;
                }
            }
        }

        /// <summary>
        /// Polls every 50 ms. It creates and shows the panel once, then pumps window messages until
        /// TestToolClose, and closes the panel on the same thread.
        /// </summary>
        public void ShowTestTool()
        {
            ImgPanel p = null;
            while (!TestToolClose)
            {
                if (p == null)
                {
                    p = new ImgPanel(this);
                    p.WindowState = FormWindowState.Normal;
                    p.Show();
                    TestToolPanel = p;
                }
                else
                    Application.DoEvents();
                Thread.Sleep(50);
            }
            if (p != null)
                p.Close();
            TestToolPanel = null;
        }
        #endregion

        #region Module Management
        /// <summary>
        /// Returns null until InitializeComponents runs; many handlers read acquisition parameters
        /// through it.
        /// </summary>
        public StmStateManager GetStmState()
        {
            return (StmStateManager)stm;
        }
        public CommRealTimeManager GetRtcState()
        {
            return (CommRealTimeManager)rtcManager;
        }
        public CMManager GetCMState()
        {
            return cmManager;
        }

        public FormMain GetCMEmulator()
        {
            return cmEmulator;
        }
        #endregion

        #region ISS INTERFACES 
        // support basic ISS interfaces to satisfy SensorServer calls from the outside world...

        private int shutdownStatus;
        /// <summary>
        /// DeviceClose sets it to 0.
        /// </summary>
        public int ShutdownStatus
        {
            get { return shutdownStatus; }
            set { shutdownStatus = value; }
        }
        /// <summary>
        /// Fired asynchronously by FinalizeComponents with the name of each component as it stops.
        /// </summary>
        public event ShutdownEventHandler ShutdownHandler;

        /// <summary>
        /// Set when the state machine asks for the sensor subsystem to terminate; the PAN server
        /// then closes and restarts (Program.RestartRequired).
        /// </summary>
        public static bool RestartRequired { get; set; }
        #endregion

        /// <summary>
        /// Per-row exposure record: AEC value and local and remote timestamps from heartbeats, kV
        /// and mA from real-time events. -1 marks a field not yet filled.
        /// </summary>
        public struct AECData
        {
            public Int64 timestamp;
            public Int64 remotetimestamp;
            public int aecvalue;
            public float kV;
            public float mA;
        }
    }
}
