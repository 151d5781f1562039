using System;

namespace SolriDor.Filters
{
  public enum DatabaseType : uint
  {
    NotDefined = 0,
    Single = 1,
    NetworkClient = 2,
    NetworkServer = 3
  };

  public enum Resolution : uint
  {
    Raw = 0,
    TWO_LPMM = 2,
    SIX_LPMM = 6,
    TWELVE_LPMM = 12,
    USER_LPMM = 255
  }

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
    Romm = 18
  };

  public enum ImageMode : uint
  {
    NotDefined = 0,
    ImagePreview = 1,
    Image8bit = 8,
    Image12bit = 12,
    Image16bit = 16,
    ImageStream = 100
  };

  public enum ImageCorrection : uint
  {
    Static = 0,
    Dynamic = 1,
    DynamicEstimate = 2
  }

  public enum BlemishCorrection : uint
  {
    Linear = 0,
    Gradient = 1,
    Median = 2,
  }

  public enum CommandResult : int
  {
    NotDefined = -1,
    FAIL = 0,
    SUCCESS = 1,
    CLOSE = 2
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
    MAX_ACTIONS = 10
  };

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
    ImageTimeout = 23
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

  public enum Gender
  {
    Male,
    Female
  }

}
