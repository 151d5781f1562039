/*
 * Holds the fixed text used for messages exchanged with the control module. Most entries end in
 * "=", the same character as ValueSeparator, and are shaped as the name part of a name=value pair
 * to which a value is appended. Entries without it, such as PreviewAccepted or Terminate, are
 * complete words on their own. Every member is const, so its text is compiled into each assembly
 * that uses it, and changing a value means rebuilding those callers as well.
 */
#region Using directives

using System;

#endregion

namespace SolriDor.Panoramic.ControlModuleManager
{
  /// <summary>
  /// Define the Commands.
  /// </summary>
  public static class ModuleCommand
  {
    /*preview data*/
    public const String PreviewWidth = "PreviewWidth=";
    public const String PreviewHeight = "PreviewHeight=";
    /// <summary>
    /// Unlike its neighbours, FinalPreviewData has no trailing "=", so it is a bare word rather
    /// than a name prefix.
    /// </summary>
    public const String FinalPreviewData = "FinalPreviewData";

    public const String BlockWidth = "BlockWidth=";
    public const String BlockHeight = "BlockHeight=";
    public const String ImgData = "ImgData=";

    public const String Segment1 = "Segment1=";
    public const String Segment2 = "Segment2=";
    public const String Segment3 = "Segment3=";
    public const String Segment4 = "Segment4=";
    public const String Segment5 = "Segment5=";
    public const String ExposureTime = "ExposureTime=";
    public const String ExposureDose = "ExposureDose=";
    /// <summary>
    /// Because of the trailing "=", a StartsWith test with ExposureDose= does not match
    /// ExposureDoseVisible= text, and the two keys stay distinct.
    /// </summary>
    public const String ExposureDoseVisible = "ExposureDoseVisible=";
    public const String SegmentLock = "SegmentLock=";
    public const String CoolDownTime = "CoolDownTime=";

    public const String StartupSynchronize = "$StartupSynchronize";

    /// <summary>
    /// The texts are upper-case "KV=" and "MA=", while the other kV and mA keys use mixed case;
    /// ordinal comparisons tell them apart.
    /// </summary>
    public const String kV = "KV=";
    public const String mA = "MA=";

    public const String ModeIndex = "ModeIndex=";
    public const String JawIndex = "JawIndex=";
    public const String PatientSizeIndex = "PatientSizeIndex=";

    public const String CurrentScreen = "CurrentScreen=";
    public const String Language = "Language=";

    /// <summary>
    /// Profile keys cover four patient sizes with kV, mA and Jaw each; the TMJ group repeats kV and
    /// mA only, with no Jaw key.
    /// </summary>
    public const String ProfileProps_LargeAdult_kV = "ProfileProps_LargeAdult_kV=";
    public const String ProfileProps_LargeAdult_mA = "ProfileProps_LargeAdult_mA=";
    public const String ProfileProps_LargeAdult_Jaw = "ProfileProps_LargeAdult_Jaw=";
    public const String ProfileProps_Adult_kV = "ProfileProps_Adult_kV=";
    public const String ProfileProps_Adult_mA = "ProfileProps_Adult_mA=";
    public const String ProfileProps_Adult_Jaw = "ProfileProps_Adult_Jaw=";
    public const String ProfileProps_SmallAdult_kV = "ProfileProps_SmallAdult_kV=";
    public const String ProfileProps_SmallAdult_mA = "ProfileProps_SmallAdult_mA=";
    public const String ProfileProps_SmallAdult_Jaw = "ProfileProps_SmallAdult_Jaw=";
    public const String ProfileProps_Pedo_kV = "ProfileProps_Pedo_kV=";
    public const String ProfileProps_Pedo_mA = "ProfileProps_Pedo_mA=";
    public const String ProfileProps_Pedo_Jaw = "ProfileProps_Pedo_Jaw=";
    public const String ProfileProps_LargeAdult_kV_TMJ = "ProfileProps_LargeAdult_kV_TMJ=";
    public const String ProfileProps_LargeAdult_mA_TMJ = "ProfileProps_LargeAdult_mA_TMJ=";
    public const String ProfileProps_Adult_kV_TMJ = "ProfileProps_Adult_kV_TMJ=";
    public const String ProfileProps_Adult_mA_TMJ = "ProfileProps_Adult_mA_TMJ=";
    public const String ProfileProps_SmallAdult_kV_TMJ = "ProfileProps_SmallAdult_kV_TMJ=";
    public const String ProfileProps_SmallAdult_mA_TMJ = "ProfileProps_SmallAdult_mA_TMJ=";
    public const String ProfileProps_Pedo_kV_TMJ = "ProfileProps_Pedo_kV_TMJ=";
    public const String ProfileProps_Pedo_mA_TMJ = "ProfileProps_Pedo_mA_TMJ=";

    /// <summary>
    /// Limits come in four Max/Min pairs: kV, mA, and their TMJ variants.
    /// </summary>
    public const String Max_kV = "Max_kV=";
    public const String Min_kV = "Min_kV=";

    public const String Max_mA = "Max_mA=";
    public const String Min_mA = "Min_mA=";

    public const String Max_kV_TMJ = "Max_kV_TMJ=";
    public const String Min_kV_TMJ = "Min_kV_TMJ=";

    public const String Max_mA_TMJ = "Max_mA_TMJ=";
    public const String Min_mA_TMJ = "Min_mA_TMJ=";

    public const String ModuleAction = "ModuleAction=";

    public const String NotificationClosed = "NotificationClosed";
    public const String MessageCenterClosed = "MessageCenterClosed";
    public const String kVmAPropertiesClosed = "kVmAPropertiesClosed";
    public const String PreviewAccepted = "PreviewAccepted";

    public const String ServiceLoadProcedure = "ServiceLoadProcedure=";
    public const String ServiceFinishProcedure = "ServiceFinishProcedure=";
    public const String ServiceSelectComponent = "ServiceSelectComponent=";
    /// <summary>
    /// These three entries and ShowSystemCenter already contain a value after "=", so they are
    /// whole pairs rather than prefixes.
    /// </summary>
    public const String ServiceSelectShipping = "ServiceSelectShipping=Start"; //Start;
    public const String ServiceSelectNetwork = "ServiceSelectNetwork=Start"; //Start;
    public const String ServiceSelectMessaging = "ServiceSelectMessaging=Start";//Start
    public const String ServiceSwitchProcedure = "ServiceSwitchProcedure=";
    public const String ShowSystemCenter = "ShowSystemCenter=Service"; //Service;
      
    public const String Service_kV = "Service_kV=";
    public const String Service_mA = "Service_mA=";
    public const String Service_DataType = "Service_DataType=";

    public const String CalibrateSensor_kV = "CalibrateSensor_kV=";
    public const String CalibrateSensor_mA = "CalibrateSensor_mA=";
    public const String CalibrateSensor_mAStep = "CalibrateSensor_mAStep=";

    public const String VerifyAdjustCollimator_kV = "VerifyAdjustCollimator_kV=";
    public const String VerifyAdjustCollimator_mA = "VerifyAdjustCollimator_mA=";

    /// <summary>
    /// StmMessageSign, StartupSynchronize, StmUserAction, StmMaintenance and Heartbeat are the
    /// entries that begin with "$".
    /// </summary>
    public const String StmMessageSign = "$STM";
    public const String StmCommandToControlModule = "Command=";

    public const String RealTimeMessageCode = "RealTimeMessageCode=";
    public const String DeviceErrorCode = "DeviceErrorCode=";
    public const String CommStatus = "CommStatus=";
    public const String SensorMessageCode = "SensorMessageCode=";
    public const String UserMessageCode = "UserMessageCode=";
    public const String MaintenanceMessageCode = "MaintenanceMessageCode=";
    public const String MaintenanceProcedure = "MaintenanceProcedure=";
    public const String CollimatorParameters = "CollimatorParameters=";
    public const String SensorParameters = "SensorParameters=";
    public const String RealTimeParameters = "RealTimeParameters=";

    public const String KeypadStatus = "KeypadStatus=";
    public const String LasersStatus = "LasersStatus=";
    public const String SwitchStatus = "SwitchStatus=";

    /// <summary>
    /// Eight motor status keys follow, one per letter as given, plus XRayStatus.
    /// </summary>
    public const String RMotorStatus = "RMotorStatus=";
    public const String XMotorStatus = "XMotorStatus=";
    public const String YMotorStatus = "YMotorStatus=";
    public const String SXMotorStatus = "SXMotorStatus=";
    public const String SYMotorStatus = "SYMotorStatus=";
    public const String WMotorStatus = "WMotorStatus=";
    public const String CMotorStatus = "CMotorStatus=";
    public const String LMotorStatus = "LMotorStatus=";
    public const String XRayStatus = "XRayStatus=";

    public const String RealTimeData = "RealTimeData=";
    public const String CycleCount = "CycleCount=";

    public const String XRayParameters = "XRayParameters=";

    public const String StmUserAction = "$UserAction=";
    public const String StmMaintenance = "$Maintenance";
    /// <summary>
    /// Heartbeat's text is "$Version="; Version is a separate constant holding only "13", with no
    /// prefix.
    /// </summary>
    public const String Heartbeat = "$Version=";

    public const String Version = "13";

    /// <summary>
    /// The preview commands are bare words with no "=" and no value.
    /// </summary>
    public const String ResetPreview = "ResetPreview";
    public const String ClearPreview = "ClearPreview";
    public const String ShowPreview = "ShowPreview";
    public const String ShowFinalPreview = "ShowFinalPreview";

    public const String Terminate = "Terminate";

    /// <summary>
    /// PatientName and ClinicName lack the trailing "=" that the other value names carry.
    /// </summary>
    public const String PatientName = "PatientName";
    public const String ClinicName = "ClinicName";

    /// <summary>
    /// Both separators are single characters.
    /// </summary>
    public const String MessageSeparator = "^";
    public const String ValueSeparator = "=";

    /// <summary>
    /// NoParameter is the literal word "Nothing", not an empty string.
    /// </summary>
    public const String NoParameter = "Nothing";
  }
}
