/*
 * Declares enumerations and one struct shared across the filters namespace: database kinds,
 * resolutions, chromaticities, image modes, correction and blemish methods, command results,
 * device states, filter engine results and gender. Many enums add alias members that reuse the
 * value of a primary member, so differently named constants compare equal and converting such a
 * value to a string may yield any of its names. Code should therefore compare and store these
 * enums by value, not by name.
 */
using System;

namespace SolriDor.Filters
{
  /// <summary>
  /// NotDefined is 0, so it is also default(DatabaseType), the value of an unassigned field of this
  /// type.
  /// </summary>
  public enum DatabaseType : uint
  {
    NotDefined = 0,
    Single = 1,
    NetworkClient = 2,
    NetworkServer = 3
  };

  /// <summary>
  /// The aliases below collapse onto existing values: RES_600BPI, R_2X2, Default and R_3X3 all
  /// equal 12. A switch that lists two of them as separate case labels will not compile, because
  /// the labels repeat a value.
  /// </summary>
  public enum Resolution : uint
  {
    Raw = 0,
    TWO_LPMM = 2,
    SIX_LPMM = 6,
    TWELVE_LPMM = 12,
    /// <summary>
    /// USER_LPMM is 255 and is not aliased by any other member.
    /// </summary>
    USER_LPMM = 255,

    // Names other parts use (values in line pairs per mm, as ResizeImage reads them).
    Undefined = Raw,
    RES_FULLACC = Raw,
    R_1X1 = Raw,
    RES_300BPI = SIX_LPMM,
    RES_600BPI = TWELVE_LPMM,
    R_2X2 = TWELVE_LPMM,
    Default = TWELVE_LPMM,
    R_3X3 = TWELVE_LPMM
  }

  /// <summary>
  /// Values 1 to 7 are the basic chromaticities and 8 to 18 the colour spaces; every alias further
  /// down equals Monochrome (2).
  /// </summary>
  public enum ImageChromaticity : uint
  {
    NotDefined = 0,
    BiTonal = 1,
    Monochrome = 2,
    Indexed = 3,
    Rgb = 4,
    MonochromeA = 5,
    IndexedA = 6,
    RgbA = 7,

    XYZ = 8,
    CMY = 9,
    CMYK = 10,
    Lab = 11,
    Luv = 12,
    YCbr = 13,
    Yxy = 14,
    HSV = 15,
    HLS = 16,
    Bgr = 17,
    Romm = 18,

    // Names other parts use.
    MONOCHROME = Monochrome,
    MONOCHROMATIC = Monochrome,
    GrayScale = Monochrome,
    Gray = Monochrome,
    GRAY_IMAGE = Monochrome
  };

  /// <summary>
  /// The bit depth members equal their bit counts (8, 12, 16), so most aliases below resolve to 16
  /// or 8.
  /// </summary>
  public enum ImageMode : uint
  {
    NotDefined = 0,
    ImagePreview = 1,
    Image8bit = 8,
    Image12bit = 12,
    Image16bit = 16,
    ImageStream = 100,

    // Names other parts use.
    Grey = Image16bit,
    IMAGE_MODE_GREY16 = Image16bit,
    IMAGE_MODE_NORMAL = Image16bit,
    IMAGE_MODE_GREY8 = Image8bit,
    BPP16 = Image16bit,
    ANIMAGE = Image16bit,
    Raw = Image16bit,
    Scan = Image16bit,
    SINGLEPIX = Image16bit,
    GRAY8 = Image8bit,
    GRAY_SCALE = Image8bit,
    /// <summary>
    /// BINARY is 2, a value no other member uses, so it is not an alias despite its position.
    /// </summary>
    BINARY = 2,
    /// <summary>
    /// Corrected (101) and the power members (200 to 202) are new values, not aliases.
    /// </summary>
    Corrected = 101,
    NOPOWER = 200,
    HALFPOWER = 201,
    HIGHPOWER = 202
  };

  public enum ImageCorrection : uint
  {
    Static = 0,
    Dynamic = 1,
    DynamicEstimate = 2,

    // Names other parts use.
    STATIC = Static,
    DYNAMIC = Dynamic,
    /// <summary>
    /// NONE is a new value, 3, not an alias of Static or Dynamic.
    /// </summary>
    NONE = 3
  }

  public enum BlemishCorrection : uint
  {
    Linear = 0,
    Gradient = 1,
    Median = 2,
    Mean = 3,
  }

  /// <summary>
  /// The underlying type is int, so NotDefined can be -1; FAIL is 0, which is
  /// default(CommandResult).
  /// </summary>
  public enum CommandResult : int
  {
    NotDefined = -1,
    FAIL = 0,
    SUCCESS = 1,
    CLOSE = 2,

    // Names other parts use.
    NONE = NotDefined,
    FAILED = FAIL,
    Failed = FAIL,
    Failure = FAIL,
    COMMAND_RESULT_FAILED = FAIL,
    OK = SUCCESS,
    Success = SUCCESS,
    Succeeded = SUCCESS,
    COMMAND_RESULT_SUCCESS = SUCCESS,
    /// <summary>
    /// Aborted adds the value 3, and ConfigureAbort is its alias.
    /// </summary>
    Aborted = 3,
    ConfigureAbort = Aborted
  };

  public enum DefaultFilteringType : uint
  {
    None = 0,
    Median = 1,
    MedianSharp = 2,
    MedianSharpGamma = 3
  };

  public enum MaxActions : uint
  {
    /// <summary>
    /// The only member holds 10.
    /// </summary>
    MAX_ACTIONS = 10
  };

  /// <summary>
  /// Being a struct, each assignment or argument pass copies all four fields.
  /// </summary>
  public struct ActionButton
  {
    public string Name;
    public string Sequence;
    public string Condition;
    public bool Enabled;
  }

  public enum DeviceServiceLevel
  {
    None = 0,
    TechService = 1,
    Developement = 2,
    FullDev = 3
  };

  /// <summary>
  /// Values 0 to 23 are the primary states; the first alias group maps other names onto them, and
  /// the second group adds values 24 to 46.
  /// </summary>
  public enum DeviceStatusType
  {
    NotDefined = 0,
    NotReady = 1,
    NotFound = 2,
    Ready = 3,
    ImageReady = 4,
    Processing = 5,
    Attention = 6,
    Busy = 7,
    MissingCalibrationFile = 8,
    CaptureCancelled = 9,
    ImageNotSupported8bit = 10,
    DeviceRemoved = 11,
    DeviceAdded = 12,
    Clear = 13,
    WaitXray = 14,
    Capture = 15,
    AcqStarted = 16,
    AcqFinished = 17,
    ImageAcquired = 18,
    WrongImageType = 19,
    CalibrationFailed = 20,
    CorrectionNotAvailable = 21,
    CalibrationMode = 22,
    ImageTimeout = 23,

    // Names other parts use, as aliases of the members above that mean the same.
    Unknown = NotDefined,
    NOT_READY = NotReady,
    NOTREADY = NotReady,
    DEV_STATUS_NOT_READY = NotReady,
    StDeviceNotReady = NotReady,
    NOTFOUND = NotFound,
    NOTPRESENT = NotFound,
    READY = Ready,
    DEVICE_READY = Ready,
    DEVICE_IDLE = Ready,
    DEV_STATUS_READY = Ready,
    Opened = Ready,
    ST_READY = Ready,
    StDeviceReady = Ready,
    IMGRDY = ImageReady,
    DEVICE_IMGRDY = ImageReady,
    ImageAvailable = ImageReady,
    PROCESSING = Processing,
    DEVICE_PROC = Processing,
    StCheckDevice = Attention,
    BUSY = Busy,
    DEV_STATUS_BUSY = Busy,
    MissingSensorCalFile = MissingCalibrationFile,
    DEV_STATUS_NO_CALIB_DATA = MissingCalibrationFile,
    StMissingSensorCalibration = MissingCalibrationFile,
    ImageCancelled = CaptureCancelled,
    DEVICE_REMOVED = DeviceRemoved,
    DEVICE_MIA = DeviceRemoved,
    DEVICE_ARRIVING = DeviceAdded,
    CLEAR = Clear,
    WAITXRAY = WaitXray,
    Exposure = WaitXray,
    XRayOn = WaitXray,
    StDeviceArmed = WaitXray,
    DEVICE_CAPTURE = Capture,
    /// <summary>
    /// Acquisition equals Processing (5), while StDeviceAcquisition equals Capture (15), so the two
    /// names are not equal.
    /// </summary>
    Acquisition = Processing,
    StDeviceAcquisition = Capture,
    XRayDetected = AcqStarted,
    StDeviceRadiationOn = AcqStarted,
    /// <summary>
    /// DataTransfer equals ImageReady (4), the same value as IMGRDY and ImageAvailable.
    /// </summary>
    DataTransfer = ImageReady,
    DeviceErrorCorrectionMissing = CorrectionNotAvailable,
    DeviceErrorCalibrationMode = CalibrationMode,
    DEV_STATUS_CALIBRATING = CalibrationMode,

    // Names other parts use that have no counterpart above.
    Error = 24,
    FAIL = Error,
    DeviceErrorUnknown = Error,
    Uninitialized = 25,
    DEV_STATUS_NOT_INITIALIZED = Uninitialized,
    INIT = Uninitialized,
    INITIALIZE = Uninitialized,
    Closed = 26,
    DEV_STATUS_DEVICE_CLOSED = Closed,
    CONNECTED = 27,
    Searching = 28,
    CONNECTINPROG = Searching,
    WaitForPlugin = 29,
    InvalidHardware = 30,
    Saturated = 31,
    /// <summary>
    /// The value 32 is skipped; DEVICE_OFFLINE is 33, and its three aliases share it.
    /// </summary>
    DEVICE_OFFLINE = 33,
    NOT_CONNECTED = DEVICE_OFFLINE,
    PINGFAILED = DEVICE_OFFLINE,
    StDeviceDisconnected = DEVICE_OFFLINE,
    RecalibrationRequired = 34,
    Require630CalibrationForFastTransfer = 35,
    CustomMessage = 36,
    InvalidArgument = 37,
    DeviceErrorInvalidStorage = 38,
    DEV_STATUS_WARMING_UP = 39,
    DEV_STATUS_AUTO_EXPOSURE = 40,
    DEV_STATUS_PANORAMIC_MODE = 41,
    StDeviceAttanuation = 42,
    StDeviceLocked = 43,
    StMissingDeviceProperties = 44,
    StXrayOn = 45,
    StDeviceDisarmed = 46
  };

  /// <summary>
  /// Enums with exact same names/values as used in the FilterEngine
  /// </summary>
  public enum FilterEngineResultType
  {
    /// <summary>
    /// Everything is ok
    /// </summary>
    FE_SUSSECC = 0,
    /// <summary>
    /// Filter parameters dont match algorithm format
    /// </summary>
    FE_WRONGPARAM = 1,
    /// <summary>
    /// Filter parameters are out of the allowed range
    /// </summary>
    FE_PARAMOUTOFRANGE = 2,
    /// <summary>
    /// The image is invalid
    /// </summary>
    FE_INVALIDIMAGE = 3,
    /// <summary>
    /// Algorithm not found
    /// </summary>
    FE_INVALIDALGORITHM = 4,
    /// <summary>
    /// Algorithm failed to execute
    /// </summary>
    FE_ALGORITHMFAIL = 5,
    /// <summary>
    /// Something unknown happened
    /// </summary>
    FE_UNKNOWN = 255
  }

  /// <summary>
  /// Without explicit values, Male is 0 and Female is 1, so default(Gender) is Male.
  /// </summary>
  public enum Gender
  {
    Male,
    Female
  }

}
