/*
 * Holds the program's settings as process-wide static state in nested groups and persists part of
 * them to one XML file. Save reads General, Audio, ProfileProperties, VoltageLimits,
 * AcquisitionSetup and ServiceSetup, builds an XmlDocument in memory and writes it to a path under
 * the directory from Common.Rules. Load streams that same file with an XmlReader, copies each
 * recognised attribute back into its property, and clamps the voltage limits on the way. The two
 * sensor groups and Preview hold only runtime state, are never saved, and take a lock object per
 * group in every accessor. Save and Load both swallow every exception, so callers learn of no
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace SolriDor.ProductPAN
{
    [Serializable()]
    public static class VantageTouchConfig
    {
        /// <summary>
        /// Ten of these values round-trip through the file: SlidingControls, IsCephDefaultHalf,
        /// IsCephSegmentsLocked, Theme, SpineCompensation, DisplayDosage, Version, Language,
        /// IsCuspidReminderOn and YoutubeUrl. PatientName, ClinicName and NetworkConfigurationType
        /// are neither saved nor loaded, so they hold only what code sets during the run.
        /// </summary>
        public static class General
        {
            /// <summary>
            /// This is the value used when the file has no YoutubeUrl attribute, because Load
            /// replaces it only when the attribute is present.
            /// </summary>
            private static string youTubeUrl = "http://gdata.youtube.com/feeds/api/users/EXAMPLE_CHANNEL_ID/uploads";
            /// <summary>
            /// A plain static get/set with no lock and no validation. The same holds for every
            /// property in General, Audio, ProfileProperties, VoltageLimits, AcquisitionSetup and
            /// ServiceSetup, unlike the sensor and preview groups further down.
            /// </summary>
            public static string YoutubeUrl { get { return youTubeUrl; } set { youTubeUrl = value; } }
            /// <summary>
            /// Load reads this flag with Convert.ToBoolean, which turns a missing attribute (null)
            /// into false. A file lacking IsCephSegmentsLocked therefore switches this default true
            /// to false rather than keeping it.
            /// </summary>
            private static bool isCephSegmentsLocked = true;
            public static bool IsCephSegmentsLocked { get { return isCephSegmentsLocked; } set { isCephSegmentsLocked = value; } }
            private static bool isCephDefaultHalf = false;
            public static bool IsCephDefaultHalf { get { return isCephDefaultHalf; } set { isCephDefaultHalf = value; } }
            /// <summary>
            /// SlidingControls, SpineCompensation and DisplayDosage are loaded the same unguarded
            /// way, so each comes back false when its attribute is absent from the file.
            /// </summary>
            private static bool slidingControls = true;
            public static bool SlidingControls { get { return slidingControls; } set { slidingControls = value; } }
            private static bool spineCompensation = true;
            public static bool SpineCompensation { get { return spineCompensation; } set { spineCompensation = value; } }
            private static bool displayDosage = false;
            public static bool DisplayDosage { get { return displayDosage; } set { displayDosage = value; } }
            /// <summary>
            /// Save writes Theme directly, without calling ToString. Load keeps the current value
            /// when the attribute is missing and accepts any text, including an empty string.
            /// </summary>
            private static string theme = "Blue";
            public static string Theme { get { return theme; } set { theme = value; } }
            /// <summary>
            /// Starts as an empty string. Save writes it as the Version attribute, but Load has no
            /// branch reading Version, so a value from the file does not come back into this
            /// property.
            /// </summary>
            private static string version = "";
            public static string Version { get { return version; } set { version = value; } }
            /// <summary>
            /// Has no initializer, so it is null until something sets it. Neither Save nor Load
            /// touches it.
            /// </summary>
            private static string patientName;
            public static string PatientName { get { return patientName; } set { patientName = value; } }
            private static string clinicName;
            public static string ClinicName { get { return clinicName; } set { clinicName = value; } }
            /// <summary>
            /// Save calls ToString on this value, so a null Language throws inside Save. The catch
            /// then drops the save before the file is written.
            /// </summary>
            private static string language = "en-US";
            public static string Language { get { return language; } set { language = value; } }
            /// <summary>
            /// Not persisted, so it is Automatic at every start until code changes it.
            /// </summary>
            private static NetworkConfiguration networkConfigurationType = NetworkConfiguration.Automatic;
            public static NetworkConfiguration NetworkConfigurationType { get { return networkConfigurationType; } set { networkConfigurationType = value; } }
            /// <summary>
            /// Load is stricter here than for the other General flags. It assigns only when the
            /// attribute is neither null nor empty, so a file without it keeps this true default
            /// instead of reading false.
            /// </summary>
            private static bool isCuspidReminderOn = true;
            public static bool IsCuspidReminderOn { get { return isCuspidReminderOn; } set { isCuspidReminderOn = value; } }
        }

        /// <summary>
        /// CurrentVolume is an int with no range check here. Load reads it through Convert.ToInt16,
        /// so a file value outside -32768..32767 throws and ends the load.
        /// </summary>
        public static class Audio
        {
            private static int currentVolume = 60;
            public static int CurrentVolume { get { return currentVolume; } set { currentVolume = value; } }
            /// <summary>
            /// Load calls ToString on the ClickSound attribute, so the load throws when the
            /// attribute is missing and the swallowed exception ends it there. Save writes Audio
            /// last, so in a file Save produced every other group has already been read by then.
            /// </summary>
            private static string clickSound = "Loud";
            public static string ClickSound { get { return clickSound; } set { clickSound = value; } }
        }

        /// <summary>
        /// Exposure presets for four sizes (LargeAdult, Adult, SmallAdult, Pedo), each in four
        /// variants: plain, _TMJ, _CEPH and _CEPH_L. Only the plain variant carries a jaw shape.
        /// Setters store any int, and nothing here keeps a preset inside VoltageLimits. Save writes
        /// each size and variant as its own element under PatientSizes, sixteen elements in all.
        /// </summary>
        public static class ProfileProperties
        {
            /// <summary>
            /// For the plain variant, the default kV falls from 78 (LargeAdult) to 66 (Pedo) in
            /// steps of 4, and mA runs 10, 8, 8, 6. All of these lie inside the default plain
            /// limits 64..84 kV and 4..14 mA; for example, Adult is 74 kV and 8 mA.
            /// </summary>
            private static int largeAdult_kV = 78;
            public static int LargeAdult_kV { get { return largeAdult_kV; } set { largeAdult_kV = value; } }
            private static int largeAdult_mA = 10;
            public static int LargeAdult_mA { get { return largeAdult_mA; } set { largeAdult_mA = value; } }
            /// <summary>
            /// Load maps the JawShape attribute through a switch on the names Narrow, Normal and
            /// Wide. Any other text, or no attribute at all, keeps the value this field already
            /// holds.
            /// </summary>
            private static JawType largeAdult_JawShape = JawType.Normal;
            public static JawType LargeAdult_JawShape { get { return largeAdult_JawShape; } set { largeAdult_JawShape = value; } }
            private static int adult_kV = 74;
            public static int Adult_kV { get { return adult_kV; } set { adult_kV = value; } }
            private static int adult_mA = 8;
            public static int Adult_mA { get { return adult_mA; } set { adult_mA = value; } }
            private static JawType adult_JawShape = JawType.Normal;
            public static JawType Adult_JawShape { get { return adult_JawShape; } set { adult_JawShape = value; } }
            private static int smallAdult_kV = 70;
            public static int SmallAdult_kV { get { return smallAdult_kV; } set { smallAdult_kV = value; } }
            private static int smallAdult_mA = 8;
            public static int SmallAdult_mA { get { return smallAdult_mA; } set { smallAdult_mA = value; } }
            private static JawType smallAdult_JawShape = JawType.Normal;
            public static JawType SmallAdult_JawShape { get { return smallAdult_JawShape; } set { smallAdult_JawShape = value; } }
            private static int pedo_kV = 66;
            public static int Pedo_kV { get { return pedo_kV; } set { pedo_kV = value; } }
            private static int pedo_mA = 6;
            public static int Pedo_mA { get { return pedo_mA; } set { pedo_mA = value; } }
            private static JawType pedo_JawShape = JawType.Normal;
            public static JawType Pedo_JawShape { get { return pedo_JawShape; } set { pedo_JawShape = value; } }
            /// <summary>
            /// The _TMJ defaults sit lower, from 70 kV (LargeAdult) to 62 kV (Pedo), with mA 12,
            /// 10, 8, 8. All of them fall inside the TMJ limits of 54..84 kV and 4..14 mA.
            /// </summary>
            private static int largeAdult_kV_TMJ = 70;
            public static int LargeAdult_kV_TMJ { get { return largeAdult_kV_TMJ; } set { largeAdult_kV_TMJ = value; } }
            private static int largeAdult_mA_TMJ = 12;
            public static int LargeAdult_mA_TMJ { get { return largeAdult_mA_TMJ; } set { largeAdult_mA_TMJ = value; } }
            private static int adult_kV_TMJ = 68;
            public static int Adult_kV_TMJ { get { return adult_kV_TMJ; } set { adult_kV_TMJ = value; } }
            private static int adult_mA_TMJ = 10;
            public static int Adult_mA_TMJ { get { return adult_mA_TMJ; } set { adult_mA_TMJ = value; } }
            private static int smallAdult_kV_TMJ = 64;
            public static int SmallAdult_kV_TMJ { get { return smallAdult_kV_TMJ; } set { smallAdult_kV_TMJ = value; } }
            private static int smallAdult_mA_TMJ = 8;
            public static int SmallAdult_mA_TMJ { get { return smallAdult_mA_TMJ; } set { smallAdult_mA_TMJ = value; } }
            private static int pedo_kV_TMJ = 62;
            public static int Pedo_kV_TMJ { get { return pedo_kV_TMJ; } set { pedo_kV_TMJ = value; } }
            private static int pedo_mA_TMJ = 8;
            public static int Pedo_mA_TMJ { get { return pedo_mA_TMJ; } set { pedo_mA_TMJ = value; } }
            /// <summary>
            /// The _CEPH defaults run from 68 to 82 kV and 11 to 14 mA, inside the CEPH limits of
            /// 60..84 kV and 4..14 mA. LargeAdult_mA_CEPH at 14 sits exactly on the default
            /// Max_mA_CEPH.
            /// </summary>
            private static int largeAdult_kV_CEPH = 82;
            public static int LargeAdult_kV_CEPH { get { return largeAdult_kV_CEPH; } set { largeAdult_kV_CEPH = value; } }
            private static int largeAdult_mA_CEPH = 14;
            public static int LargeAdult_mA_CEPH { get { return largeAdult_mA_CEPH; } set { largeAdult_mA_CEPH = value; } }
            private static int adult_kV_CEPH = 78;
            public static int Adult_kV_CEPH { get { return adult_kV_CEPH; } set { adult_kV_CEPH = value; } }
            private static int adult_mA_CEPH = 13;
            public static int Adult_mA_CEPH { get { return adult_mA_CEPH; } set { adult_mA_CEPH = value; } }
            private static int smallAdult_kV_CEPH = 74;
            public static int SmallAdult_kV_CEPH { get { return smallAdult_kV_CEPH; } set { smallAdult_kV_CEPH = value; } }
            private static int smallAdult_mA_CEPH = 13;
            public static int SmallAdult_mA_CEPH { get { return smallAdult_mA_CEPH; } set { smallAdult_mA_CEPH = value; } }
            private static int pedo_kV_CEPH = 68;
            public static int Pedo_kV_CEPH { get { return pedo_kV_CEPH; } set { pedo_kV_CEPH = value; } }
            private static int pedo_mA_CEPH = 11;
            public static int Pedo_mA_CEPH { get { return pedo_mA_CEPH; } set { pedo_mA_CEPH = value; } }
            /// <summary>
            /// The _CEPH_L set shares its kV defaults with _CEPH except for Pedo (66 here against
            /// 68) and uses lower mA: 12, 11, 11, 9. VoltageLimits has no separate _CEPH_L family.
            /// </summary>
            private static int largeAdult_kV_CEPH_L = 82;
            public static int LargeAdult_kV_CEPH_L { get { return largeAdult_kV_CEPH_L; } set { largeAdult_kV_CEPH_L = value; } }
            private static int largeAdult_mA_CEPH_L = 12;
            public static int LargeAdult_mA_CEPH_L { get { return largeAdult_mA_CEPH_L; } set { largeAdult_mA_CEPH_L = value; } }
            private static int adult_kV_CEPH_L = 78;
            public static int Adult_kV_CEPH_L { get { return adult_kV_CEPH_L; } set { adult_kV_CEPH_L = value; } }
            private static int adult_mA_CEPH_L = 11;
            public static int Adult_mA_CEPH_L { get { return adult_mA_CEPH_L; } set { adult_mA_CEPH_L = value; } }
            private static int smallAdult_kV_CEPH_L = 74;
            public static int SmallAdult_kV_CEPH_L { get { return smallAdult_kV_CEPH_L; } set { smallAdult_kV_CEPH_L = value; } }
            private static int smallAdult_mA_CEPH_L = 11;
            public static int SmallAdult_mA_CEPH_L { get { return smallAdult_mA_CEPH_L; } set { smallAdult_mA_CEPH_L = value; } }
            private static int pedo_kV_CEPH_L = 66;
            public static int Pedo_kV_CEPH_L { get { return pedo_kV_CEPH_L; } set { pedo_kV_CEPH_L = value; } }
            private static int pedo_mA_CEPH_L = 9;
            public static int Pedo_mA_CEPH_L { get { return pedo_mA_CEPH_L; } set { pedo_mA_CEPH_L = value; } }
        }

        /// <summary>
        /// Holds kV and mA bounds for three families: plain, _TMJ and _CEPH. The defaults equal the
        /// bounds Load clamps to, so a loaded file can narrow a range but not widen it past them;
        /// for example, Max_kV="90" becomes 84. Setters do no clamping, and nothing checks that a
        /// minimum stays below its maximum.
        /// </summary>
        public static class VoltageLimits
        {
            /// <summary>
            /// The plain ceiling is 84 kV and 14 mA. Load lowers file values above these, and Save
            /// writes whatever is held, even when it lies outside these bounds.
            /// </summary>
            private static int max_kV = 84;
            public static int Max_kV { get { return max_kV; } set { max_kV = value; } }
            private static int max_mA = 14;
            public static int Max_mA { get { return max_mA; } set { max_mA = value; } }
            /// <summary>
            /// The plain floor is 64 kV and 4 mA. Load raises smaller file values to these numbers,
            /// so Min_kV="60" is stored as 64.
            /// </summary>
            private static int min_kV = 64;
            public static int Min_kV { get { return min_kV; } set { min_kV = value; } }
            private static int min_mA = 4;
            public static int Min_mA { get { return min_mA; } set { min_mA = value; } }
            private static int max_kV_TMJ = 84;
            public static int Max_kV_TMJ { get { return max_kV_TMJ; } set { max_kV_TMJ = value; } }
            private static int max_mA_TMJ = 14;
            public static int Max_mA_TMJ { get { return max_mA_TMJ; } set { max_mA_TMJ = value; } }
            /// <summary>
            /// At 54, this is the lowest kV floor of the three families. Load raises anything below
            /// it, including a missing attribute read as 0, up to 54.
            /// </summary>
            private static int min_kV_TMJ = 54;
            public static int Min_kV_TMJ { get { return min_kV_TMJ; } set { min_kV_TMJ = value; } }
            private static int min_mA_TMJ = 4;
            public static int Min_mA_TMJ { get { return min_mA_TMJ; } set { min_mA_TMJ = value; } }
            private static int max_kV_CEPH = 84;
            public static int Max_kV_CEPH { get { return max_kV_CEPH; } set { max_kV_CEPH = value; } }
            private static int max_mA_CEPH = 14;
            public static int Max_mA_CEPH { get { return max_mA_CEPH; } set { max_mA_CEPH = value; } }
            /// <summary>
            /// The CEPH kV floor of 60 lies between the plain 64 and the TMJ 54. The mA bounds of
            /// 4..14 are the same in all three families.
            /// </summary>
            private static int min_kV_CEPH = 60;
            public static int Min_kV_CEPH { get { return min_kV_CEPH; } set { min_kV_CEPH = value; } }
            private static int min_mA_CEPH = 4;
            public static int Min_mA_CEPH { get { return min_mA_CEPH; } set { min_mA_CEPH = value; } }
        }

        /// <summary>
        /// Holds the acquisition choices that Load restores from the AcquisitionSetup element. The
        /// three enum-typed values keep their current setting when the file holds an unrecognised
        /// name. The five segment flags and the two indices do not: they become false and 0 when
        /// their attribute is missing.
        /// </summary>
        public static class AcquisitionSetup
        {
            /// <summary>
            /// Segment1 through Segment5 all default to true. Load reads each with
            /// Convert.ToBoolean, so a missing SegmentN attribute sets that flag to false.
            /// </summary>
            private static bool segment1 = true;
            public static bool Segment1 { get { return segment1; } set { segment1 = value; } }
            private static bool segment2 = true;
            public static bool Segment2 { get { return segment2; } set { segment2 = value; } }
            private static bool segment3 = true;
            public static bool Segment3 { get { return segment3; } set { segment3 = value; } }
            private static bool segment4 = true;
            public static bool Segment4 { get { return segment4; } set { segment4 = value; } }
            private static bool segment5 = true;
            public static bool Segment5 { get { return segment5; } set { segment5 = value; } }
            /// <summary>
            /// Save writes the enum member name via ToString. Load matches five names: StandardPAN,
            /// EnhancedPAN, BitewingPAN, TMJ and Cephalometric. Renaming a ProjectionType member
            /// without updating that switch makes Load ignore the saved value.
            /// </summary>
            private static ProjectionType projection = ProjectionType.StandardPAN;
            public static ProjectionType Projection { get { return projection; } set { projection = value; } }
            private static JawType jawShape = JawType.Normal;
            public static JawType JawShape { get { return jawShape; } set { jawShape = value; } }
            /// <summary>
            /// Load recognises the PatientType names Child, Small, Adult and Large. These are
            /// separate from the LargeAdult, SmallAdult and Pedo element names used for
            /// ProfileProperties.
            /// </summary>
            private static PatientType patientSize = PatientType.Adult;
            public static PatientType PatientSize { get { return patientSize; } set { patientSize = value; } }
            /// <summary>
            /// Stored and reloaded as a plain number through Convert.ToInt16. Nothing in this file
            /// ties it to VoltageLimits or to a profile preset.
            /// </summary>
            private static int kvIndex = 74;
            public static int KVIndex { get { return kvIndex; } set { kvIndex = value; } }
            private static int maIndex = 10;
            public static int MAIndex { get { return maIndex; } set { maIndex = value; } }
        }

        /// <summary>
        /// Holds kV, mA and mA-step values, saved as seven attributes of one ServiceSetup element.
        /// Load reads every attribute without a guard, so a missing one sets its property to 0.
        /// </summary>
        public static class ServiceSetup
        {
            /// <summary>
            /// CalibrateSensor_kV 64 and CalibrateSensor_mA 4 equal the plain Min_kV and Min_mA
            /// defaults.
            /// </summary>
            private static int calibrateSensor_kV = 64;
            public static int CalibrateSensor_kV { get { return calibrateSensor_kV; } set { calibrateSensor_kV = value; } }
            private static int calibrateSensor_mA = 4;
            public static int CalibrateSensor_mA { get { return calibrateSensor_mA; } set { calibrateSensor_mA = value; } }
            /// <summary>
            /// The backing field is named calibrateSensor_StepmA, while the property and the XML
            /// attribute are both CalibrateSensor_mAStep. Save and Load use only the property.
            /// </summary>
            private static int calibrateSensor_StepmA = 2;
            public static int CalibrateSensor_mAStep { get { return calibrateSensor_StepmA; } set { calibrateSensor_StepmA = value; } }
            /// <summary>
            /// The CalibrateCollimator and VerifyAdjustCollimator pairs share the same defaults, 70
            /// kV and 5 mA, but are stored and saved separately.
            /// </summary>
            private static int calibrateCollimator_kV = 70;
            public static int CalibrateCollimator_kV { get { return calibrateCollimator_kV; } set { calibrateCollimator_kV = value; } }
            private static int calibrateCollimator_mA = 5;
            public static int CalibrateCollimator_mA { get { return calibrateCollimator_mA; } set { calibrateCollimator_mA = value; } }
            private static int verifyAdjustCollimator_kV = 70;
            public static int VerifyAdjustCollimator_kV { get { return verifyAdjustCollimator_kV; } set { verifyAdjustCollimator_kV = value; } }
            private static int verifyAdjustCollimator_mA = 5;
            public static int VerifyAdjustCollimator_mA { get { return verifyAdjustCollimator_mA; } set { verifyAdjustCollimator_mA = value; } }
        }

        /// <summary>
        /// Holds runtime sensor facts for this group: five strings and one calibration flag. None
        /// of it is saved or loaded. Every accessor takes sensorPropLock, and Reset clears all six
        /// fields while holding it.
        /// </summary>
        public static class SensorPropertiesPan
        {
            /// <summary>
            /// Because this lock object is public, callers can take it around several reads or
            /// writes and see them as one unit. Each property on its own locks only for its single
            /// read or write. It is a different object from SensorPropertiesCeph.sensorPropLockC,
            /// so the two groups never wait on each other.
            /// </summary>
            public static object sensorPropLock = new Object();

            /// <summary>
            /// Starts as an empty string, the same value Reset writes back.
            /// </summary>
            private static string sensorCalibrationTimestamp = "";
            public static string SensorCalibrationTimestamp
            {
                get
                {
                    // Even a single reference read is done under the lock, so it is ordered with
                    // Reset, which holds the same lock across all six assignments.
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorCalibrationTimestamp;
                    }
                }
                set
                {
                    // Writes take the same lock as reads and Reset, so a value set while Reset
                    // runs lands either before the clearing or after it, never in the middle.
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.sensorCalibrationTimestamp = value;
                    }
                }
            }
            /// <summary>
            /// Like the timestamp, the serial, type, version and cal-file strings start empty and
            /// return to empty on Reset. Empty rather than null is their starting value.
            /// </summary>
            private static string sensorSerialValue = "";
            public static string SensorSerialValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorSerialValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.sensorSerialValue = value;
                    }
                }
            }
            /// <summary>
            /// One bool backs two properties: SensorCalibrationStatus reads and writes it, while
            /// SensorCalibrationStatusValue only reads it as text.
            /// </summary>
            private static bool sensorCalibrationStatus = false;
            /// <summary>
            /// A read-only text form of the flag. bool.ToString yields "True" or "False",
            /// capitalised.
            /// </summary>
            public static string SensorCalibrationStatusValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorCalibrationStatus.ToString();
                    }
                }
            }
            /// <summary>
            /// This is the only way to change the flag; it starts false, and Reset sets it false
            /// again.
            /// </summary>
            public static bool SensorCalibrationStatus
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorCalibrationStatus;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.sensorCalibrationStatus = value;
                    }
                }
            }
            /// <summary>
            /// Holds plain text with no parsing or validation; whatever string is set is returned
            /// as is.
            /// </summary>
            private static string sensorTypeValue = "";
            public static string SensorTypeValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorTypeValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.sensorTypeValue = value;
                    }
                }
            }
            private static string sensorVersionValue = "";
            public static string SensorVersionValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.sensorVersionValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.sensorVersionValue = value;
                    }
                }
            }
            /// <summary>
            /// Another lock-guarded string that starts empty and is cleared by Reset, like the
            /// others in this group.
            /// </summary>
            private static string calFileVersion = "";
            public static string CalFileVersion
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        return VantageTouchConfig.SensorPropertiesPan.calFileVersion;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                    {
                        VantageTouchConfig.SensorPropertiesPan.calFileVersion = value;
                    }
                }
            }
            /// <summary>
            /// Holds the lock across all six assignments, so a thread that takes sensorPropLock
            /// sees either the old values or the cleared ones, never a mix. The setters take the
            /// same lock again. A C# lock is reentrant for the thread that owns it, so this nested
            /// acquire does not deadlock.
            /// </summary>
            public static void Reset()
            {
                lock (VantageTouchConfig.SensorPropertiesPan.sensorPropLock)
                {
                    VantageTouchConfig.SensorPropertiesPan.SensorCalibrationTimestamp = "";
                    VantageTouchConfig.SensorPropertiesPan.SensorSerialValue = "";
                    VantageTouchConfig.SensorPropertiesPan.SensorCalibrationStatus = false;
                    VantageTouchConfig.SensorPropertiesPan.SensorTypeValue = "";
                    VantageTouchConfig.SensorPropertiesPan.SensorVersionValue = "";
                    VantageTouchConfig.SensorPropertiesPan.CalFileVersion = "";
                }
            }
        }

        /// <summary>
        /// Has the same layout and behaviour as SensorPropertiesPan, but with its own lock object,
        /// sensorPropLockC. Updates to the Pan and Ceph groups therefore do not block each other,
        /// and clearing one group leaves the other untouched.
        /// </summary>
        public static class SensorPropertiesCeph
        {
            /// <summary>
            /// Public like sensorPropLock. Holding it makes a group of Ceph reads or writes atomic
            /// with respect to Reset and every Ceph accessor.
            /// </summary>
            public static object sensorPropLockC = new Object();

            /// <summary>
            /// Starts empty and is written back as empty by Reset below, like every string in this
            /// group.
            /// </summary>
            private static string sensorCalibrationTimestamp = "";
            public static string SensorCalibrationTimestamp
            {
                get
                {
                    // Locks on the Ceph object, not the Pan one; the two groups' locks are
                    // independent.
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.sensorCalibrationTimestamp;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.sensorCalibrationTimestamp = value;
                    }
                }
            }
            private static string sensorSerialValue = "";
            public static string SensorSerialValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.sensorSerialValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.sensorSerialValue = value;
                    }
                }
            }
            /// <summary>
            /// A single bool shared by SensorCalibrationStatusValue (text, read-only) and
            /// SensorCalibrationStatus (read and write).
            /// </summary>
            private static bool sensorCalibrationStatus = false;
            public static string SensorCalibrationStatusValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        // Yields "True" or "False" through bool.ToString, taken under
                        // sensorPropLockC.
                        return VantageTouchConfig.SensorPropertiesCeph.sensorCalibrationStatus.ToString();
                    }
                }
            }
            public static bool SensorCalibrationStatus
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.sensorCalibrationStatus;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.sensorCalibrationStatus = value;
                    }
                }
            }
            private static string sensorTypeValue = "";
            public static string SensorTypeValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.sensorTypeValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.sensorTypeValue = value;
                    }
                }
            }
            private static string sensorVersionValue = "";
            public static string SensorVersionValue
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.sensorVersionValue;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.sensorVersionValue = value;
                    }
                }
            }
            private static string calFileVersion = "";
            public static string CalFileVersion
            {
                get
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        return VantageTouchConfig.SensorPropertiesCeph.calFileVersion;
                    }
                }
                set
                {
                    lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                    {
                        VantageTouchConfig.SensorPropertiesCeph.calFileVersion = value;
                    }
                }
            }

            /// <summary>
            /// Takes sensorPropLockC, so it orders only with Ceph accessors. As in the Pan group,
            /// the setters re-enter the lock already held on this thread.
            /// </summary>
            public static void Reset()
            {
                lock (VantageTouchConfig.SensorPropertiesCeph.sensorPropLockC)
                {
                    VantageTouchConfig.SensorPropertiesCeph.SensorCalibrationTimestamp = "";
                    VantageTouchConfig.SensorPropertiesCeph.SensorSerialValue = "";
                    VantageTouchConfig.SensorPropertiesCeph.SensorCalibrationStatus = false;
                    VantageTouchConfig.SensorPropertiesCeph.SensorTypeValue = "";
                    VantageTouchConfig.SensorPropertiesCeph.SensorVersionValue = "";
                    VantageTouchConfig.SensorPropertiesCeph.CalFileVersion = "";
                }
            }
        }

        /// <summary>
        /// A shared list of preview objects with a read cursor, ImageCount. AddToPreview appends
        /// and GetFromPreview() returns the item at the cursor, then advances it. RemoveFromPreview
        /// drops the oldest item and shifts the cursor so it still points at the same next item,
        /// and InitPreview empties everything. Each method takes previewLock1, but ShowPreview and
        /// PreviewList are public fields, so code touching them directly is outside that lock.
        /// </summary>
        public static class Preview
        {
            /// <summary>
            /// Every Preview method takes this lock. Code that reads or changes PreviewList
            /// directly needs to take it too to stay ordered with these methods.
            /// </summary>
            public static object previewLock1 = new Object();

            /// <summary>
            /// A plain public field: it is not locked, not persisted, and not read by any method in
            /// this group.
            /// </summary>
            public static bool ShowPreview = false;

            /// <summary>
            /// The index of the next item GetFromPreview() returns; it is not the list length,
            /// which GetImageCount reports. The methods below keep it between 0 and
            /// PreviewList.Count, except Tick, which can move it past the end.
            /// </summary>
            private static int ImageCount = 0;

            /// <summary>
            /// Holds items as object, so callers cast on retrieval. A null can be added, and it
            /// then looks the same as the null GetFromPreview returns when nothing is left.
            /// </summary>
            public static List<Object> PreviewList = new List<Object>();

            /// <summary>
            /// Performs a full reset: drops every stored item and rewinds the cursor inside one
            /// lock, so no other Preview method sees an emptied list with an old cursor.
            /// </summary>
            public static void InitPreview()
            {
                lock (Preview.previewLock1)
                {
                    VantageTouchConfig.Preview.ImageCount = 0;

                    VantageTouchConfig.Preview.PreviewList.Clear();
                }
            }

            /// <summary>
            /// Rewinds the cursor only, so stored items stay and the next GetFromPreview() calls
            /// replay them from the start. For example, after three items were read, the next call
            /// returns item 0 again.
            /// </summary>
            public static void ResetPreview()
            {
                lock (Preview.previewLock1)
                {
                    VantageTouchConfig.Preview.ImageCount = 0;
                }
            }

            /// <summary>
            /// Advances the cursor without returning an item, so the next GetFromPreview() skips
            /// one entry. There is no upper bound. Ticking past PreviewList.Count makes
            /// GetFromPreview() return null until the list grows beyond the cursor or the cursor is
            /// rewound.
            /// </summary>
            public static void Tick()
            {
                lock (Preview.previewLock1)
                {
                    VantageTouchConfig.Preview.ImageCount++;
                }
            }

            /// <summary>
            /// Appends at the tail; the cursor reads items front to back in insertion order.
            /// </summary>
            public static void AddToPreview(Object preview)
            {
                lock (Preview.previewLock1)
                {
                    VantageTouchConfig.Preview.PreviewList.Add(preview);
                }
            }

            /// <summary>
            /// Returns the item at the cursor and post-increments the cursor, so consecutive calls
            /// walk the list in order. With list [A, B] and cursor 0, calls return A (cursor 1),
            /// then B (cursor 2), then null. The item stays in the list; only RemoveFromPreview or
            /// InitPreview take items out.
            /// </summary>
            public static Object GetFromPreview()
            {
                lock (Preview.previewLock1)
                {
                    if (VantageTouchConfig.Preview.PreviewList.Count > 0 && VantageTouchConfig.Preview.ImageCount < VantageTouchConfig.Preview.PreviewList.Count)
                    {
                        return VantageTouchConfig.Preview.PreviewList[VantageTouchConfig.Preview.ImageCount++];
                    }

                    return null;
                }
            }

            /// <summary>
            /// Gives random access by index and leaves the cursor alone. Only the upper bound is
            /// checked, so the caller must pass a non-negative index. An index at or past Count
            /// returns null.
            /// </summary>
            public static Object GetFromPreview(int imagechunk)
            {
                lock (Preview.previewLock1)
                {
                    if (VantageTouchConfig.Preview.PreviewList.Count > 0 && imagechunk < VantageTouchConfig.Preview.PreviewList.Count)
                    {
                        return VantageTouchConfig.Preview.PreviewList[imagechunk];
                    }

                    return null;
                }
            }

            /// <summary>
            /// Drops the oldest item. Decrementing the cursor keeps it on the same next item, since
            /// every remaining item shifts down by one: [A, B, C] with cursor 2 (next C) becomes
            /// [B, C] with cursor 1, still C. With cursor 0, the cursor stays 0 and the next item
            /// is the new head. An empty list is left as is.
            /// </summary>
            public static void RemoveFromPreview()
            {
                lock (Preview.previewLock1)
                {
                    if (VantageTouchConfig.Preview.PreviewList.Count > 0)
                    {
                        if (VantageTouchConfig.Preview.ImageCount > 0)
                            VantageTouchConfig.Preview.ImageCount--;
                        VantageTouchConfig.Preview.PreviewList.RemoveAt(0);
                    }
                }
            }

            /// <summary>
            /// Returns how many items are stored, not the cursor. Items already handed out still
            /// count until RemoveFromPreview or InitPreview takes them out.
            /// </summary>
            public static int GetImageCount()
            {
                lock (Preview.previewLock1)
                {
                    return VantageTouchConfig.Preview.PreviewList.Count;
                }
            }
        }

        /// <summary>
        /// Writes every persisted setting as attributes on one child element per group under
        /// ModuleConfiguration, then saves the file. Any exception, including a missing
        /// Melravia\Vantage folder, is swallowed, so a failed save leaves the previous file, or
        /// none, on disk and the caller is not told. XmlDocument.Save does not create folders, so
        /// the folder must already exist.
        /// </summary>
        public static void Save()
        {
            // Every value is read straight from the static properties. Nothing here takes the
            // sensor or preview locks, and those groups are not part of the file.
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", "");
                // The declaration is inserted while the document has no root yet, so
                // DocumentElement is null. InsertBefore with a null reference node appends, which
                // makes the declaration the first child; the root appended next then follows it,
                // as XML requires. Passing "" as the standalone value leaves that part out of the
                // declaration.
                doc.InsertBefore(dec, doc.DocumentElement);

                // Every group becomes a direct child of this root. Load does not check nesting; it
                // finds each element by name wherever it appears.
                XmlNode mainnode = doc.CreateElement("ModuleConfiguration");
                doc.AppendChild(mainnode);

                //PatientSizes node
                XmlNode parentnode = doc.CreateElement("PatientSizes");
                // Sixteen preset elements go under PatientSizes: four sizes times the plain, _TMJ,
                // _CEPH and _CEPH_L variants. Element and attribute names here must match the
                // string literals in Load exactly, because Load compares them with == and
                // therefore case-sensitively.
                mainnode.AppendChild(parentnode);

                //LargeAdult
                XmlNode xmlNodeLargeAdultUI = doc.CreateElement("LargeAdult");
                parentnode.AppendChild(xmlNodeLargeAdultUI);
                XmlAttribute attributeLargeAdultkV = doc.CreateAttribute("kV");
                // Numbers and enums go out through ToString. For an enum that is the member name,
                // which is what the JawShape switch in Load matches; for example, JawType.Wide is
                // written as "Wide".
                attributeLargeAdultkV.Value = VantageTouchConfig.ProfileProperties.LargeAdult_kV.ToString();
                xmlNodeLargeAdultUI.Attributes.Append(attributeLargeAdultkV);
                XmlAttribute attributeLargeAdultmA = doc.CreateAttribute("mA");
                attributeLargeAdultmA.Value = VantageTouchConfig.ProfileProperties.LargeAdult_mA.ToString();
                xmlNodeLargeAdultUI.Attributes.Append(attributeLargeAdultmA);
                XmlAttribute attributeLargeAdultJawShape = doc.CreateAttribute("JawShape");
                attributeLargeAdultJawShape.Value = VantageTouchConfig.ProfileProperties.LargeAdult_JawShape.ToString();
                xmlNodeLargeAdultUI.Attributes.Append(attributeLargeAdultJawShape);

                //Adult
                XmlNode xmlNodeAdultUI = doc.CreateElement("Adult");
                // Adult, SmallAdult and Pedo repeat the LargeAdult pattern: one element each with
                // kV, mA and JawShape attributes.
                parentnode.AppendChild(xmlNodeAdultUI);
                XmlAttribute attributeAdultkV = doc.CreateAttribute("kV");
                attributeAdultkV.Value = VantageTouchConfig.ProfileProperties.Adult_kV.ToString();
                xmlNodeAdultUI.Attributes.Append(attributeAdultkV);
                XmlAttribute attributeAdultmA = doc.CreateAttribute("mA");
                attributeAdultmA.Value = VantageTouchConfig.ProfileProperties.Adult_mA.ToString();
                xmlNodeAdultUI.Attributes.Append(attributeAdultmA);
                XmlAttribute attributeAdultJawShape = doc.CreateAttribute("JawShape");
                attributeAdultJawShape.Value = VantageTouchConfig.ProfileProperties.Adult_JawShape.ToString();
                xmlNodeAdultUI.Attributes.Append(attributeAdultJawShape);

                //Small Adult
                XmlNode xmlNodeSmallAdultUI = doc.CreateElement("SmallAdult");
                parentnode.AppendChild(xmlNodeSmallAdultUI);
                XmlAttribute attributeSmallAdultkV = doc.CreateAttribute("kV");
                attributeSmallAdultkV.Value = VantageTouchConfig.ProfileProperties.SmallAdult_kV.ToString();
                xmlNodeSmallAdultUI.Attributes.Append(attributeSmallAdultkV);
                XmlAttribute attributeSmallAdultmA = doc.CreateAttribute("mA");
                attributeSmallAdultmA.Value = VantageTouchConfig.ProfileProperties.SmallAdult_mA.ToString();
                xmlNodeSmallAdultUI.Attributes.Append(attributeSmallAdultmA);
                XmlAttribute attributeSmallAdultJawShape = doc.CreateAttribute("JawShape");
                attributeSmallAdultJawShape.Value = VantageTouchConfig.ProfileProperties.SmallAdult_JawShape.ToString();
                xmlNodeSmallAdultUI.Attributes.Append(attributeSmallAdultJawShape);

                //Pedo
                XmlNode xmlNodePedoUI = doc.CreateElement("Pedo");
                parentnode.AppendChild(xmlNodePedoUI);
                XmlAttribute attributePedokV = doc.CreateAttribute("kV");
                attributePedokV.Value = VantageTouchConfig.ProfileProperties.Pedo_kV.ToString();
                xmlNodePedoUI.Attributes.Append(attributePedokV);
                XmlAttribute attributePedomA = doc.CreateAttribute("mA");
                attributePedomA.Value = VantageTouchConfig.ProfileProperties.Pedo_mA.ToString();
                xmlNodePedoUI.Attributes.Append(attributePedomA);
                XmlAttribute attributePedoJawShape = doc.CreateAttribute("JawShape");
                attributePedoJawShape.Value = VantageTouchConfig.ProfileProperties.Pedo_JawShape.ToString();
                xmlNodePedoUI.Attributes.Append(attributePedoJawShape);

                //LargeAdult_TMJ
                XmlNode xmlNodeLargeAdultTMJUI = doc.CreateElement("LargeAdult_TMJ");
                parentnode.AppendChild(xmlNodeLargeAdultTMJUI);
                // The variant elements carry suffixed attribute names, kV_TMJ and mA_TMJ, instead
                // of kV and mA, and no JawShape. Load reads them back under the same suffixed
                // names.
                XmlAttribute attributeLargeAdultkV_TMJ = doc.CreateAttribute("kV_TMJ");
                attributeLargeAdultkV_TMJ.Value = VantageTouchConfig.ProfileProperties.LargeAdult_kV_TMJ.ToString();
                xmlNodeLargeAdultTMJUI.Attributes.Append(attributeLargeAdultkV_TMJ);
                XmlAttribute attributeLargeAdultmA_TMJ = doc.CreateAttribute("mA_TMJ");
                attributeLargeAdultmA_TMJ.Value = VantageTouchConfig.ProfileProperties.LargeAdult_mA_TMJ.ToString();
                xmlNodeLargeAdultTMJUI.Attributes.Append(attributeLargeAdultmA_TMJ);

                //Adult_TMJ
                XmlNode xmlNodeAdultTMJUI = doc.CreateElement("Adult_TMJ");
                parentnode.AppendChild(xmlNodeAdultTMJUI);
                XmlAttribute attributeAdultkV_TMJ = doc.CreateAttribute("kV_TMJ");
                attributeAdultkV_TMJ.Value = VantageTouchConfig.ProfileProperties.Adult_kV_TMJ.ToString();
                xmlNodeAdultTMJUI.Attributes.Append(attributeAdultkV_TMJ);
                XmlAttribute attributeAdultmA_TMJ = doc.CreateAttribute("mA_TMJ");
                attributeAdultmA_TMJ.Value = VantageTouchConfig.ProfileProperties.Adult_mA_TMJ.ToString();
                xmlNodeAdultTMJUI.Attributes.Append(attributeAdultmA_TMJ);

                //SmallAdult_TMJ
                XmlNode xmlNodeSmallAdultTMJUI = doc.CreateElement("SmallAdult_TMJ");
                parentnode.AppendChild(xmlNodeSmallAdultTMJUI);
                XmlAttribute attributeSmallAdultkV_TMJ = doc.CreateAttribute("kV_TMJ");
                attributeSmallAdultkV_TMJ.Value = VantageTouchConfig.ProfileProperties.SmallAdult_kV_TMJ.ToString();
                xmlNodeSmallAdultTMJUI.Attributes.Append(attributeSmallAdultkV_TMJ);
                XmlAttribute attributeSmallAdultmA_TMJ = doc.CreateAttribute("mA_TMJ");
                attributeSmallAdultmA_TMJ.Value = VantageTouchConfig.ProfileProperties.SmallAdult_mA_TMJ.ToString();
                xmlNodeSmallAdultTMJUI.Attributes.Append(attributeSmallAdultmA_TMJ);

                //Pedo_TMJ
                XmlNode xmlNodePedoTMJUI = doc.CreateElement("Pedo_TMJ");
                parentnode.AppendChild(xmlNodePedoTMJUI);
                XmlAttribute attributePedokV_TMJ = doc.CreateAttribute("kV_TMJ");
                attributePedokV_TMJ.Value = VantageTouchConfig.ProfileProperties.Pedo_kV_TMJ.ToString();
                xmlNodePedoTMJUI.Attributes.Append(attributePedokV_TMJ);
                XmlAttribute attributePedomA_TMJ = doc.CreateAttribute("mA_TMJ");
                attributePedomA_TMJ.Value = VantageTouchConfig.ProfileProperties.Pedo_mA_TMJ.ToString();
                xmlNodePedoTMJUI.Attributes.Append(attributePedomA_TMJ);

                //LargeAdult_CEPH
                XmlNode xmlNodeLargeAdultCEPHUI = doc.CreateElement("LargeAdult_CEPH");
                parentnode.AppendChild(xmlNodeLargeAdultCEPHUI);
                // The CEPH elements follow the same pattern with the attribute names kV_CEPH and
                // mA_CEPH.
                XmlAttribute attributeLargeAdultkV_CEPH = doc.CreateAttribute("kV_CEPH");
                attributeLargeAdultkV_CEPH.Value = VantageTouchConfig.ProfileProperties.LargeAdult_kV_CEPH.ToString();
                xmlNodeLargeAdultCEPHUI.Attributes.Append(attributeLargeAdultkV_CEPH);
                XmlAttribute attributeLargeAdultmA_CEPH = doc.CreateAttribute("mA_CEPH");
                attributeLargeAdultmA_CEPH.Value = VantageTouchConfig.ProfileProperties.LargeAdult_mA_CEPH.ToString();
                xmlNodeLargeAdultCEPHUI.Attributes.Append(attributeLargeAdultmA_CEPH);

                //Adult_CEPH
                XmlNode xmlNodeAdultCEPHUI = doc.CreateElement("Adult_CEPH");
                parentnode.AppendChild(xmlNodeAdultCEPHUI);
                XmlAttribute attributeAdultkV_CEPH = doc.CreateAttribute("kV_CEPH");
                attributeAdultkV_CEPH.Value = VantageTouchConfig.ProfileProperties.Adult_kV_CEPH.ToString();
                xmlNodeAdultCEPHUI.Attributes.Append(attributeAdultkV_CEPH);
                XmlAttribute attributeAdultmA_CEPH = doc.CreateAttribute("mA_CEPH");
                attributeAdultmA_CEPH.Value = VantageTouchConfig.ProfileProperties.Adult_mA_CEPH.ToString();
                xmlNodeAdultCEPHUI.Attributes.Append(attributeAdultmA_CEPH);

                //SmallAdult_CEPH
                XmlNode xmlNodeSmallAdultCEPHUI = doc.CreateElement("SmallAdult_CEPH");
                parentnode.AppendChild(xmlNodeSmallAdultCEPHUI);
                XmlAttribute attributeSmallAdultkV_CEPH = doc.CreateAttribute("kV_CEPH");
                attributeSmallAdultkV_CEPH.Value = VantageTouchConfig.ProfileProperties.SmallAdult_kV_CEPH.ToString();
                xmlNodeSmallAdultCEPHUI.Attributes.Append(attributeSmallAdultkV_CEPH);
                XmlAttribute attributeSmallAdultmA_CEPH = doc.CreateAttribute("mA_CEPH");
                attributeSmallAdultmA_CEPH.Value = VantageTouchConfig.ProfileProperties.SmallAdult_mA_CEPH.ToString();
                xmlNodeSmallAdultCEPHUI.Attributes.Append(attributeSmallAdultmA_CEPH);

                //Pedo_CEPH
                XmlNode xmlNodePedoCEPHUI = doc.CreateElement("Pedo_CEPH");
                parentnode.AppendChild(xmlNodePedoCEPHUI);
                XmlAttribute attributePedokV_CEPH = doc.CreateAttribute("kV_CEPH");
                attributePedokV_CEPH.Value = VantageTouchConfig.ProfileProperties.Pedo_kV_CEPH.ToString();
                xmlNodePedoCEPHUI.Attributes.Append(attributePedokV_CEPH);
                XmlAttribute attributePedomA_CEPH = doc.CreateAttribute("mA_CEPH");
                attributePedomA_CEPH.Value = VantageTouchConfig.ProfileProperties.Pedo_mA_CEPH.ToString();
                xmlNodePedoCEPHUI.Attributes.Append(attributePedomA_CEPH);

                //LargeAdult_CEPH_L
                XmlNode xmlNodeLargeAdultCEPH_LUI = doc.CreateElement("LargeAdult_CEPH_L");
                parentnode.AppendChild(xmlNodeLargeAdultCEPH_LUI);
                // The CEPH_L elements use their own attribute names, kV_CEPH_L and mA_CEPH_L,
                // which Load expects on the elements ending in _CEPH_L.
                XmlAttribute attributeLargeAdultkV_CEPH_L = doc.CreateAttribute("kV_CEPH_L");
                attributeLargeAdultkV_CEPH_L.Value = VantageTouchConfig.ProfileProperties.LargeAdult_kV_CEPH_L.ToString();
                xmlNodeLargeAdultCEPH_LUI.Attributes.Append(attributeLargeAdultkV_CEPH_L);
                XmlAttribute attributeLargeAdultmA_CEPH_L = doc.CreateAttribute("mA_CEPH_L");
                attributeLargeAdultmA_CEPH_L.Value = VantageTouchConfig.ProfileProperties.LargeAdult_mA_CEPH_L.ToString();
                xmlNodeLargeAdultCEPH_LUI.Attributes.Append(attributeLargeAdultmA_CEPH_L);

                //Adult_CEPH_L
                XmlNode xmlNodeAdultCEPH_LUI = doc.CreateElement("Adult_CEPH_L");
                parentnode.AppendChild(xmlNodeAdultCEPH_LUI);
                XmlAttribute attributeAdultkV_CEPH_L = doc.CreateAttribute("kV_CEPH_L");
                attributeAdultkV_CEPH_L.Value = VantageTouchConfig.ProfileProperties.Adult_kV_CEPH_L.ToString();
                xmlNodeAdultCEPH_LUI.Attributes.Append(attributeAdultkV_CEPH_L);
                XmlAttribute attributeAdultmA_CEPH_L = doc.CreateAttribute("mA_CEPH_L");
                attributeAdultmA_CEPH_L.Value = VantageTouchConfig.ProfileProperties.Adult_mA_CEPH_L.ToString();
                xmlNodeAdultCEPH_LUI.Attributes.Append(attributeAdultmA_CEPH_L);

                //SmallAdult_CEPH_L
                XmlNode xmlNodeSmallAdultCEPH_LUI = doc.CreateElement("SmallAdult_CEPH_L");
                parentnode.AppendChild(xmlNodeSmallAdultCEPH_LUI);
                XmlAttribute attributeSmallAdultkV_CEPH_L = doc.CreateAttribute("kV_CEPH_L");
                attributeSmallAdultkV_CEPH_L.Value = VantageTouchConfig.ProfileProperties.SmallAdult_kV_CEPH_L.ToString();
                xmlNodeSmallAdultCEPH_LUI.Attributes.Append(attributeSmallAdultkV_CEPH_L);
                XmlAttribute attributeSmallAdultmA_CEPH_L = doc.CreateAttribute("mA_CEPH_L");
                attributeSmallAdultmA_CEPH_L.Value = VantageTouchConfig.ProfileProperties.SmallAdult_mA_CEPH_L.ToString();
                xmlNodeSmallAdultCEPH_LUI.Attributes.Append(attributeSmallAdultmA_CEPH_L);

                //Pedo_CEPH_L
                XmlNode xmlNodePedoCEPH_LUI = doc.CreateElement("Pedo_CEPH_L");
                parentnode.AppendChild(xmlNodePedoCEPH_LUI);
                XmlAttribute attributePedokV_CEPH_L = doc.CreateAttribute("kV_CEPH_L");
                attributePedokV_CEPH_L.Value = VantageTouchConfig.ProfileProperties.Pedo_kV_CEPH_L.ToString();
                xmlNodePedoCEPH_LUI.Attributes.Append(attributePedokV_CEPH_L);
                XmlAttribute attributePedomA_CEPH_L = doc.CreateAttribute("mA_CEPH_L");
                attributePedomA_CEPH_L.Value = VantageTouchConfig.ProfileProperties.Pedo_mA_CEPH_L.ToString();
                xmlNodePedoCEPH_LUI.Attributes.Append(attributePedomA_CEPH_L);

                //Voltage Limits
                XmlNode xmlNodeVoltageLimits = doc.CreateElement("VoltageLimits");
                // VoltageLimits is written as one element with twelve attributes: a kV and mA
                // minimum and maximum for each of the plain, TMJ and CEPH families. Values are
                // written as held, even outside the bounds Load clamps to; clamping happens only
                // when the file is read back.
                mainnode.AppendChild(xmlNodeVoltageLimits);

                XmlAttribute attributeMax_kV = doc.CreateAttribute("Max_kV");
                attributeMax_kV.Value = VantageTouchConfig.VoltageLimits.Max_kV.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_kV);

                XmlAttribute attributeMax_mA = doc.CreateAttribute("Max_mA");
                attributeMax_mA.Value = VantageTouchConfig.VoltageLimits.Max_mA.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_mA);

                XmlAttribute attributeMin_kV = doc.CreateAttribute("Min_kV");
                attributeMin_kV.Value = VantageTouchConfig.VoltageLimits.Min_kV.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_kV);

                XmlAttribute attributeMin_mA = doc.CreateAttribute("Min_mA");
                attributeMin_mA.Value = VantageTouchConfig.VoltageLimits.Min_mA.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_mA);

                XmlAttribute attributeMax_kV_TMJ = doc.CreateAttribute("Max_kV_TMJ");
                attributeMax_kV_TMJ.Value = VantageTouchConfig.VoltageLimits.Max_kV_TMJ.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_kV_TMJ);

                XmlAttribute attributeMax_mA_TMJ = doc.CreateAttribute("Max_mA_TMJ");
                attributeMax_mA_TMJ.Value = VantageTouchConfig.VoltageLimits.Max_mA_TMJ.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_mA_TMJ);

                XmlAttribute attributeMin_kV_TMJ = doc.CreateAttribute("Min_kV_TMJ");
                attributeMin_kV_TMJ.Value = VantageTouchConfig.VoltageLimits.Min_kV_TMJ.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_kV_TMJ);

                XmlAttribute attributeMin_mA_TMJ = doc.CreateAttribute("Min_mA_TMJ");
                attributeMin_mA_TMJ.Value = VantageTouchConfig.VoltageLimits.Min_mA_TMJ.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_mA_TMJ);

                XmlAttribute attributeMax_kV_CEPH = doc.CreateAttribute("Max_kV_CEPH");
                attributeMax_kV_CEPH.Value = VantageTouchConfig.VoltageLimits.Max_kV_CEPH.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_kV_CEPH);

                XmlAttribute attributeMax_mA_CEPH = doc.CreateAttribute("Max_mA_CEPH");
                attributeMax_mA_CEPH.Value = VantageTouchConfig.VoltageLimits.Max_mA_CEPH.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMax_mA_CEPH);

                XmlAttribute attributeMin_kV_CEPH = doc.CreateAttribute("Min_kV_CEPH");
                attributeMin_kV_CEPH.Value = VantageTouchConfig.VoltageLimits.Min_kV_CEPH.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_kV_CEPH);

                XmlAttribute attributeMin_mA_CEPH = doc.CreateAttribute("Min_mA_CEPH");
                attributeMin_mA_CEPH.Value = VantageTouchConfig.VoltageLimits.Min_mA_CEPH.ToString();
                xmlNodeVoltageLimits.Attributes.Append(attributeMin_mA_CEPH);

                //General node
                XmlNode xmlNodeGeneral = doc.CreateElement("General");
                mainnode.AppendChild(xmlNodeGeneral);

                // Booleans are written through bool.ToString as "True" or "False", which
                // Convert.ToBoolean in Load parses back without regard to case.
                XmlAttribute attributeSlidingControls = doc.CreateAttribute("SlidingControls");
                attributeSlidingControls.Value = VantageTouchConfig.General.SlidingControls.ToString();
                xmlNodeGeneral.Attributes.Append(attributeSlidingControls);

                XmlAttribute attributeIsCephDefaultHalf = doc.CreateAttribute("IsCephDefaultHalf");
                attributeIsCephDefaultHalf.Value = VantageTouchConfig.General.IsCephDefaultHalf.ToString();
                xmlNodeGeneral.Attributes.Append(attributeIsCephDefaultHalf);

                XmlAttribute attributeIsCephSegmentsLocked = doc.CreateAttribute("IsCephSegmentsLocked");
                attributeIsCephSegmentsLocked.Value = VantageTouchConfig.General.IsCephSegmentsLocked.ToString();
                xmlNodeGeneral.Attributes.Append(attributeIsCephSegmentsLocked);

                XmlAttribute attributeTheme = doc.CreateAttribute("Theme");
                // Unlike most values here, Theme is assigned without ToString.
                attributeTheme.Value = VantageTouchConfig.General.Theme;
                xmlNodeGeneral.Attributes.Append(attributeTheme);

                XmlAttribute attributeSpineCompensation = doc.CreateAttribute("SpineCompensation");
                attributeSpineCompensation.Value = VantageTouchConfig.General.SpineCompensation.ToString();
                xmlNodeGeneral.Attributes.Append(attributeSpineCompensation);

                XmlAttribute attributeDisplayDosage = doc.CreateAttribute("DisplayDosage");
                attributeDisplayDosage.Value = VantageTouchConfig.General.DisplayDosage.ToString();
                xmlNodeGeneral.Attributes.Append(attributeDisplayDosage);

                XmlAttribute attributeVersion = doc.CreateAttribute("Version");
                // ToString on a null Version, Language or YoutubeUrl throws here. The catch then
                // drops the whole save, because the file is written only at the end.
                attributeVersion.Value = VantageTouchConfig.General.Version.ToString();
                xmlNodeGeneral.Attributes.Append(attributeVersion);

                XmlAttribute attributeLanguage = doc.CreateAttribute("Language");
                attributeLanguage.Value = VantageTouchConfig.General.Language.ToString();
                xmlNodeGeneral.Attributes.Append(attributeLanguage);

                //IsCuspidReminderOn
                XmlAttribute attributeIsCuspidReminderOn = doc.CreateAttribute("IsCuspidReminderOn");
                attributeIsCuspidReminderOn.Value = VantageTouchConfig.General.IsCuspidReminderOn.ToString();
                xmlNodeGeneral.Attributes.Append(attributeIsCuspidReminderOn);

                XmlAttribute attributeYoutubeUrl = doc.CreateAttribute("YoutubeUrl");
                attributeYoutubeUrl.Value = VantageTouchConfig.General.YoutubeUrl.ToString();
                xmlNodeGeneral.Attributes.Append(attributeYoutubeUrl);

                //AcquisitionSetup node
                XmlNode xmlNodeAcquisitionSetup = doc.CreateElement("AcquisitionSetup");
                // Load restores these same attributes. The three enum values are written as member
                // names, which the switches in Load match.
                mainnode.AppendChild(xmlNodeAcquisitionSetup);

                XmlAttribute attributeAcqJawShape = doc.CreateAttribute("JawShape");
                attributeAcqJawShape.Value = VantageTouchConfig.AcquisitionSetup.JawShape.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqJawShape);

                XmlAttribute attributeAcqPatientSize = doc.CreateAttribute("PatientSize");
                attributeAcqPatientSize.Value = VantageTouchConfig.AcquisitionSetup.PatientSize.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqPatientSize);

                XmlAttribute attributeAcqProjection = doc.CreateAttribute("Projection");
                attributeAcqProjection.Value = VantageTouchConfig.AcquisitionSetup.Projection.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqProjection);

                XmlAttribute attributeAcqSegment1 = doc.CreateAttribute("Segment1");
                attributeAcqSegment1.Value = VantageTouchConfig.AcquisitionSetup.Segment1.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqSegment1);

                XmlAttribute attributeAcqSegment2 = doc.CreateAttribute("Segment2");
                attributeAcqSegment2.Value = VantageTouchConfig.AcquisitionSetup.Segment2.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqSegment2);

                XmlAttribute attributeAcqSegment3 = doc.CreateAttribute("Segment3");
                attributeAcqSegment3.Value = VantageTouchConfig.AcquisitionSetup.Segment3.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqSegment3);

                XmlAttribute attributeAcqSegment4 = doc.CreateAttribute("Segment4");
                attributeAcqSegment4.Value = VantageTouchConfig.AcquisitionSetup.Segment4.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqSegment4);

                XmlAttribute attributeAcqSegment5 = doc.CreateAttribute("Segment5");
                attributeAcqSegment5.Value = VantageTouchConfig.AcquisitionSetup.Segment5.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqSegment5);

                // KVIndex and MAIndex are written as integers and read back through
                // Convert.ToInt16.
                XmlAttribute attributeAcqKVIndex = doc.CreateAttribute("KVIndex");
                attributeAcqKVIndex.Value = VantageTouchConfig.AcquisitionSetup.KVIndex.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqKVIndex);

                XmlAttribute attributeAcqMAIndex = doc.CreateAttribute("MAIndex");
                attributeAcqMAIndex.Value = VantageTouchConfig.AcquisitionSetup.MAIndex.ToString();
                xmlNodeAcquisitionSetup.Attributes.Append(attributeAcqMAIndex);

                //ServiceSetup node
                XmlNode xmlNodeServiceSetup = doc.CreateElement("ServiceSetup");
                // Writes seven integer attributes, each named exactly as its ServiceSetup
                // property.
                mainnode.AppendChild(xmlNodeServiceSetup);

                XmlAttribute attributeCalibrateSensor_kV = doc.CreateAttribute("CalibrateSensor_kV");
                attributeCalibrateSensor_kV.Value = VantageTouchConfig.ServiceSetup.CalibrateSensor_kV.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeCalibrateSensor_kV);

                XmlAttribute attributeCalibrateSensor_mA = doc.CreateAttribute("CalibrateSensor_mA");
                attributeCalibrateSensor_mA.Value = VantageTouchConfig.ServiceSetup.CalibrateSensor_mA.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeCalibrateSensor_mA);

                XmlAttribute attributeCalibrateSensor_mAStep = doc.CreateAttribute("CalibrateSensor_mAStep");
                attributeCalibrateSensor_mAStep.Value = VantageTouchConfig.ServiceSetup.CalibrateSensor_mAStep.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeCalibrateSensor_mAStep);

                XmlAttribute attributeCalibrateCollimator_kV = doc.CreateAttribute("CalibrateCollimator_kV");
                attributeCalibrateCollimator_kV.Value = VantageTouchConfig.ServiceSetup.CalibrateCollimator_kV.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeCalibrateCollimator_kV);

                XmlAttribute attributeCalibrateCollimator_mA = doc.CreateAttribute("CalibrateCollimator_mA");
                attributeCalibrateCollimator_mA.Value = VantageTouchConfig.ServiceSetup.CalibrateCollimator_mA.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeCalibrateCollimator_mA);

                XmlAttribute attributeVerifyAdjustCollimator_kV = doc.CreateAttribute("VerifyAdjustCollimator_kV");
                attributeVerifyAdjustCollimator_kV.Value = VantageTouchConfig.ServiceSetup.VerifyAdjustCollimator_kV.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeVerifyAdjustCollimator_kV);

                XmlAttribute attributeVerifyAdjustCollimator_mA = doc.CreateAttribute("VerifyAdjustCollimator_mA");
                attributeVerifyAdjustCollimator_mA.Value = VantageTouchConfig.ServiceSetup.VerifyAdjustCollimator_mA.ToString();
                xmlNodeServiceSetup.Attributes.Append(attributeVerifyAdjustCollimator_mA);

                //Audio node
                XmlNode xmlNodeAudio = doc.CreateElement("Audio");
                // Audio is the last element written. ClickSound is written raw, and Load needs it
                // to be present.
                mainnode.AppendChild(xmlNodeAudio);

                XmlAttribute attributeCurrentVolume = doc.CreateAttribute("CurrentVolume");
                attributeCurrentVolume.Value = VantageTouchConfig.Audio.CurrentVolume.ToString();
                xmlNodeAudio.Attributes.Append(attributeCurrentVolume);

                XmlAttribute attributeClickSoundType = doc.CreateAttribute("ClickSound");
                attributeClickSoundType.Value = VantageTouchConfig.Audio.ClickSound;
                xmlNodeAudio.Attributes.Append(attributeClickSoundType);

                // Load rebuilds the same three-part path. Changing the folder or file name in only
                // one of the two places makes Load find no file and keep the current values. The
                // save replaces the whole file, so any attribute not written above is lost from
                // it.
                doc.Save(Path.Combine(Common.Rules.MelraviaDirectory, "Vantage", "VantageTouch.config"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the file written by Save and copies each recognised attribute into the matching
        /// static property. Each element is matched by name alone. An unrecognised JawShape,
        /// PatientSize or Projection keeps the current value, while missing numbers and flags
        /// become 0 and false through Convert. Any exception ends the load silently, so properties
        /// assigned before the failing attribute hold file values and the rest keep their previous
        /// values.
        /// </summary>
        public static void Load()
        {
            try
            {
                String vantageTouchConfiFilePath = "";
                vantageTouchConfiFilePath = Path.Combine(Common.Rules.MelraviaDirectory, "Vantage", "VantageTouch.config");
                // Without the file nothing is read, and the initializers or earlier values stay in
                // force; this method does not create a default file.
                if (File.Exists(vantageTouchConfiFilePath))
                {
                    // Uses XmlReader default settings. Whitespace and end tags also arrive through
                    // Read as nodes, but their names match none of the branches below.
                    XmlReader xmlReader = XmlReader.Create(vantageTouchConfiFilePath);
                    // MoveToContent skips the XML declaration and stops on the root element. The
                    // first Read then moves past the root into its children, so the root itself is
                    // never compared.
                    xmlReader.MoveToContent();
                    // Visits every node in document order, so element order in the file does not
                    // matter. If a name appears twice, both are applied and the later one wins.
                    while (xmlReader.Read())
                    {
                        // Sizes and variants form one if/else-if chain. VoltageLimits, General,
                        // AcquisitionSetup, ServiceSetup and Audio each get their own if below;
                        // since all the names differ, a node matches at most one branch overall.
                        if (xmlReader.Name == "LargeAdult")
                        {
                            // GetAttribute returns null for a missing attribute, and no case
                            // matches null, so the jaw shape keeps its current value. The match is
                            // case-sensitive, so "wide" is ignored too.
                            switch (xmlReader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    VantageTouchConfig.ProfileProperties.LargeAdult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    VantageTouchConfig.ProfileProperties.LargeAdult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    VantageTouchConfig.ProfileProperties.LargeAdult_JawShape = JawType.Wide;
                                    break;
                            }
                            // Convert.ToInt16 turns a missing attribute (null) into 0 and throws
                            // on text that is not a whole number or lies outside -32768..32767.
                            // The result is widened into the int property: kV="78" gives 78, and
                            // no kV attribute gives 0.
                            VantageTouchConfig.ProfileProperties.LargeAdult_kV = Convert.ToInt16(xmlReader.GetAttribute("kV"));
                            VantageTouchConfig.ProfileProperties.LargeAdult_mA = Convert.ToInt16(xmlReader.GetAttribute("mA"));
                        }
                        else if (xmlReader.Name == "Adult")
                        {
                            switch (xmlReader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    VantageTouchConfig.ProfileProperties.Adult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    VantageTouchConfig.ProfileProperties.Adult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    VantageTouchConfig.ProfileProperties.Adult_JawShape = JawType.Wide;
                                    break;
                            }
                            VantageTouchConfig.ProfileProperties.Adult_kV = Convert.ToInt16(xmlReader.GetAttribute("kV"));
                            VantageTouchConfig.ProfileProperties.Adult_mA = Convert.ToInt16(xmlReader.GetAttribute("mA"));
                        }
                        else if (xmlReader.Name == "SmallAdult")
                        {
                            switch (xmlReader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    VantageTouchConfig.ProfileProperties.SmallAdult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    VantageTouchConfig.ProfileProperties.SmallAdult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    VantageTouchConfig.ProfileProperties.SmallAdult_JawShape = JawType.Wide;
                                    break;
                            }
                            VantageTouchConfig.ProfileProperties.SmallAdult_kV = Convert.ToInt16(xmlReader.GetAttribute("kV"));
                            VantageTouchConfig.ProfileProperties.SmallAdult_mA = Convert.ToInt16(xmlReader.GetAttribute("mA"));
                        }
                        else if (xmlReader.Name == "Pedo")
                        {
                            switch (xmlReader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    VantageTouchConfig.ProfileProperties.Pedo_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    VantageTouchConfig.ProfileProperties.Pedo_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    VantageTouchConfig.ProfileProperties.Pedo_JawShape = JawType.Wide;
                                    break;
                            }
                            VantageTouchConfig.ProfileProperties.Pedo_kV = Convert.ToInt16(xmlReader.GetAttribute("kV"));
                            VantageTouchConfig.ProfileProperties.Pedo_mA = Convert.ToInt16(xmlReader.GetAttribute("mA"));
                        }
                        else if (xmlReader.Name == "LargeAdult_TMJ")
                        {
                            // TMJ elements are read only through the suffixed attribute names; a
                            // plain kV or mA attribute on these elements is ignored.
                            VantageTouchConfig.ProfileProperties.LargeAdult_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("kV_TMJ"));
                            VantageTouchConfig.ProfileProperties.LargeAdult_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("mA_TMJ"));
                        }
                        else if (xmlReader.Name == "Adult_TMJ")
                        {
                            VantageTouchConfig.ProfileProperties.Adult_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("kV_TMJ"));
                            VantageTouchConfig.ProfileProperties.Adult_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("mA_TMJ"));
                        }
                        else if (xmlReader.Name == "SmallAdult_TMJ")
                        {
                            VantageTouchConfig.ProfileProperties.SmallAdult_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("kV_TMJ"));
                            VantageTouchConfig.ProfileProperties.SmallAdult_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("mA_TMJ"));

                        }
                        else if (xmlReader.Name == "Pedo_TMJ")
                        {
                            VantageTouchConfig.ProfileProperties.Pedo_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("kV_TMJ"));
                            VantageTouchConfig.ProfileProperties.Pedo_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("mA_TMJ"));
                        }
                        else if (xmlReader.Name == "LargeAdult_CEPH")
                        {
                            // CEPH elements work the same way through kV_CEPH and mA_CEPH; a
                            // missing one sets its preset to 0.
                            VantageTouchConfig.ProfileProperties.LargeAdult_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH"));
                            VantageTouchConfig.ProfileProperties.LargeAdult_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH"));
                        }
                        else if (xmlReader.Name == "Adult_CEPH")
                        {
                            VantageTouchConfig.ProfileProperties.Adult_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH"));
                            VantageTouchConfig.ProfileProperties.Adult_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH"));
                        }
                        else if (xmlReader.Name == "SmallAdult_CEPH")
                        {
                            VantageTouchConfig.ProfileProperties.SmallAdult_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH"));
                            VantageTouchConfig.ProfileProperties.SmallAdult_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH"));
                        }
                        else if (xmlReader.Name == "Pedo_CEPH")
                        {
                            VantageTouchConfig.ProfileProperties.Pedo_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH"));
                            VantageTouchConfig.ProfileProperties.Pedo_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH"));
                        }
                        else if (xmlReader.Name == "LargeAdult_CEPH_L")
                        {
                            // CEPH_L elements are read through kV_CEPH_L and mA_CEPH_L, with the
                            // same Int16 conversion and the same 0 for a missing attribute.
                            VantageTouchConfig.ProfileProperties.LargeAdult_kV_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH_L"));
                            VantageTouchConfig.ProfileProperties.LargeAdult_mA_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH_L"));
                        }
                        else if (xmlReader.Name == "Adult_CEPH_L")
                        {
                            VantageTouchConfig.ProfileProperties.Adult_kV_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH_L"));
                            VantageTouchConfig.ProfileProperties.Adult_mA_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH_L"));
                        }
                        else if (xmlReader.Name == "SmallAdult_CEPH_L")
                        {
                            VantageTouchConfig.ProfileProperties.SmallAdult_kV_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH_L"));
                            VantageTouchConfig.ProfileProperties.SmallAdult_mA_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH_L"));
                        }
                        else if (xmlReader.Name == "Pedo_CEPH_L")
                        {
                            VantageTouchConfig.ProfileProperties.Pedo_kV_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("kV_CEPH_L"));
                            VantageTouchConfig.ProfileProperties.Pedo_mA_CEPH_L = Convert.ToInt16(xmlReader.GetAttribute("mA_CEPH_L"));
                        }
                        // Each family is read in full and then clamped, family by family. The
                        // plain limits are clamped so that Min_mA is at least 4, Max_mA at most
                        // 14, Min_kV at least 64 and Max_kV at most 84. For example, Min_kV="60"
                        // and Max_kV="90" are stored as 64 and 84, while values already inside the
                        // range pass unchanged.
                        if (xmlReader.Name == "VoltageLimits")
                        {
                            VantageTouchConfig.VoltageLimits.Max_kV = Convert.ToInt16(xmlReader.GetAttribute("Max_kV"));
                            VantageTouchConfig.VoltageLimits.Max_mA = Convert.ToInt16(xmlReader.GetAttribute("Max_mA"));
                            VantageTouchConfig.VoltageLimits.Min_kV = Convert.ToInt16(xmlReader.GetAttribute("Min_kV"));
                            VantageTouchConfig.VoltageLimits.Min_mA = Convert.ToInt16(xmlReader.GetAttribute("Min_mA"));
                            if (VantageTouchConfig.VoltageLimits.Min_mA < 4)
                                VantageTouchConfig.VoltageLimits.Min_mA = 4;
                            if (VantageTouchConfig.VoltageLimits.Max_mA > 14)
                                VantageTouchConfig.VoltageLimits.Max_mA = 14;
                            if (VantageTouchConfig.VoltageLimits.Min_kV < 64)
                                VantageTouchConfig.VoltageLimits.Min_kV = 64;
                            if (VantageTouchConfig.VoltageLimits.Max_kV > 84)
                                VantageTouchConfig.VoltageLimits.Max_kV = 84;
                            VantageTouchConfig.VoltageLimits.Max_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("Max_kV_TMJ"));
                            VantageTouchConfig.VoltageLimits.Max_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("Max_mA_TMJ"));
                            VantageTouchConfig.VoltageLimits.Min_kV_TMJ = Convert.ToInt16(xmlReader.GetAttribute("Min_kV_TMJ"));
                            VantageTouchConfig.VoltageLimits.Min_mA_TMJ = Convert.ToInt16(xmlReader.GetAttribute("Min_mA_TMJ"));
                            if (VantageTouchConfig.VoltageLimits.Min_mA_TMJ < 4 || VantageTouchConfig.VoltageLimits.Min_mA_TMJ == 0)
                                VantageTouchConfig.VoltageLimits.Min_mA_TMJ = 4;
                            // For TMJ and CEPH, a maximum of 0, which is what a missing attribute
                            // reads as, is replaced by the ceiling. No Max_kV_TMJ gives 84, and no
                            // Max_mA_TMJ gives 14.
                            if (VantageTouchConfig.VoltageLimits.Max_mA_TMJ > 14 || VantageTouchConfig.VoltageLimits.Max_mA_TMJ == 0)
                                VantageTouchConfig.VoltageLimits.Max_mA_TMJ = 14;
                            // The TMJ kV floor is 54, lower than the plain 64. Min_kV_TMJ="50"
                            // becomes 54, while "58" stays 58.
                            if (VantageTouchConfig.VoltageLimits.Min_kV_TMJ < 54 || VantageTouchConfig.VoltageLimits.Min_kV_TMJ == 0)
                                VantageTouchConfig.VoltageLimits.Min_kV_TMJ = 54;
                            if (VantageTouchConfig.VoltageLimits.Max_kV_TMJ > 84 || VantageTouchConfig.VoltageLimits.Max_kV_TMJ == 0)
                                VantageTouchConfig.VoltageLimits.Max_kV_TMJ = 84;
                            // CEPH bounds are 60..84 kV and 4..14 mA. Min_kV_CEPH="62" stays 62,
                            // "55" becomes 60, and a missing Max_mA_CEPH becomes 14.
                            VantageTouchConfig.VoltageLimits.Max_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("Max_kV_CEPH"));
                            VantageTouchConfig.VoltageLimits.Max_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("Max_mA_CEPH"));
                            VantageTouchConfig.VoltageLimits.Min_kV_CEPH = Convert.ToInt16(xmlReader.GetAttribute("Min_kV_CEPH"));
                            VantageTouchConfig.VoltageLimits.Min_mA_CEPH = Convert.ToInt16(xmlReader.GetAttribute("Min_mA_CEPH"));
                            if (VantageTouchConfig.VoltageLimits.Min_mA_CEPH < 4 || VantageTouchConfig.VoltageLimits.Min_mA_CEPH == 0)
                                VantageTouchConfig.VoltageLimits.Min_mA_CEPH = 4;
                            if (VantageTouchConfig.VoltageLimits.Max_mA_CEPH > 14 || VantageTouchConfig.VoltageLimits.Max_mA_CEPH == 0)
                                VantageTouchConfig.VoltageLimits.Max_mA_CEPH = 14;
                            if (VantageTouchConfig.VoltageLimits.Min_kV_CEPH < 60 || VantageTouchConfig.VoltageLimits.Min_kV_CEPH == 0)
                                VantageTouchConfig.VoltageLimits.Min_kV_CEPH = 60;
                            if (VantageTouchConfig.VoltageLimits.Max_kV_CEPH > 84 || VantageTouchConfig.VoltageLimits.Max_kV_CEPH == 0)
                                VantageTouchConfig.VoltageLimits.Max_kV_CEPH = 84;
                        }
                        if (xmlReader.Name == "General")
                        {
                            // These five flags are read without a guard, so any one that is
                            // missing becomes false through Convert.ToBoolean. Convert.ToBoolean
                            // accepts "True" or "False" in any case and throws on other text,
                            // which ends the load.
                            VantageTouchConfig.General.SlidingControls = Convert.ToBoolean(xmlReader.GetAttribute("SlidingControls"));
                            VantageTouchConfig.General.IsCephDefaultHalf = Convert.ToBoolean(xmlReader.GetAttribute("IsCephDefaultHalf"));
                            VantageTouchConfig.General.IsCephSegmentsLocked = Convert.ToBoolean(xmlReader.GetAttribute("IsCephSegmentsLocked"));
                            VantageTouchConfig.General.SpineCompensation = Convert.ToBoolean(xmlReader.GetAttribute("SpineCompensation"));
                            VantageTouchConfig.General.DisplayDosage = Convert.ToBoolean(xmlReader.GetAttribute("DisplayDosage"));
                            // Language is taken only when present, so a missing Language
                            // attribute keeps the current value.
                            if (xmlReader.GetAttribute("Language") != null)
                                VantageTouchConfig.General.Language = Convert.ToString(xmlReader.GetAttribute("Language"));

                            // Checking for the empty string as well as null matters here.
                            // Convert.ToBoolean(null) would give false, but Convert.ToBoolean("")
                            // throws, so both cases fall back to keeping the current value.
                            if (xmlReader.GetAttribute("IsCuspidReminderOn") != "" && xmlReader.GetAttribute("IsCuspidReminderOn") != null)
                                VantageTouchConfig.General.IsCuspidReminderOn = Convert.ToBoolean(xmlReader.GetAttribute("IsCuspidReminderOn"));
                            // Theme and YoutubeUrl are taken as raw text with no check against
                            // known values. An empty attribute is accepted and stored as empty;
                            // only a missing one keeps the current value.
                            if (xmlReader.GetAttribute("Theme") != null)
                                VantageTouchConfig.General.Theme = xmlReader.GetAttribute("Theme");
                            if (xmlReader.GetAttribute("YoutubeUrl") != null)
                                VantageTouchConfig.General.YoutubeUrl = xmlReader.GetAttribute("YoutubeUrl");
                        }
                        if (xmlReader.Name == "AcquisitionSetup")
                        {
                            // A missing or unknown name keeps the current JawShape, as in the size
                            // presets above.
                            switch (xmlReader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    VantageTouchConfig.AcquisitionSetup.JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    VantageTouchConfig.AcquisitionSetup.JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    VantageTouchConfig.AcquisitionSetup.JawShape = JawType.Wide;
                                    break;
                            }
                            // The file holds PatientType names, which Save produces through
                            // PatientSize.ToString(). Any other spelling leaves PatientSize
                            // unchanged.
                            switch (xmlReader.GetAttribute("PatientSize"))
                            {
                                case "Child":
                                    VantageTouchConfig.AcquisitionSetup.PatientSize = PatientType.Child;
                                    break;
                                case "Small":
                                    VantageTouchConfig.AcquisitionSetup.PatientSize = PatientType.Small;
                                    break;
                                case "Adult":
                                    VantageTouchConfig.AcquisitionSetup.PatientSize = PatientType.Adult;
                                    break;
                                case "Large":
                                    VantageTouchConfig.AcquisitionSetup.PatientSize = PatientType.Large;
                                    break;
                            }
                            // A projection name outside these five, or one spelled with different
                            // case, leaves Projection unchanged.
                            switch (xmlReader.GetAttribute("Projection"))
                            {
                                case "StandardPAN":
                                    VantageTouchConfig.AcquisitionSetup.Projection = ProjectionType.StandardPAN;
                                    break;
                                case "EnhancedPAN":
                                    VantageTouchConfig.AcquisitionSetup.Projection = ProjectionType.EnhancedPAN;
                                    break;
                                case "BitewingPAN":
                                    VantageTouchConfig.AcquisitionSetup.Projection = ProjectionType.BitewingPAN;
                                    break;
                                case "TMJ":
                                    VantageTouchConfig.AcquisitionSetup.Projection = ProjectionType.TMJ;
                                    break;
                                case "Cephalometric":
                                    VantageTouchConfig.AcquisitionSetup.Projection = ProjectionType.Cephalometric;
                                    break;
                            }
                            // Each segment flag needs its attribute present to stay true; a
                            // missing Segment3, for example, sets Segment3 to false.
                            VantageTouchConfig.AcquisitionSetup.Segment1 = Convert.ToBoolean(xmlReader.GetAttribute("Segment1"));
                            VantageTouchConfig.AcquisitionSetup.Segment2 = Convert.ToBoolean(xmlReader.GetAttribute("Segment2"));
                            VantageTouchConfig.AcquisitionSetup.Segment3 = Convert.ToBoolean(xmlReader.GetAttribute("Segment3"));
                            VantageTouchConfig.AcquisitionSetup.Segment4 = Convert.ToBoolean(xmlReader.GetAttribute("Segment4"));
                            VantageTouchConfig.AcquisitionSetup.Segment5 = Convert.ToBoolean(xmlReader.GetAttribute("Segment5"));
                            // A value beyond the Int16 range throws here and ends the load, so
                            // elements that come later in the file keep their previous values.
                            VantageTouchConfig.AcquisitionSetup.KVIndex = Convert.ToInt16(xmlReader.GetAttribute("KVIndex"));
                            VantageTouchConfig.AcquisitionSetup.MAIndex = Convert.ToInt16(xmlReader.GetAttribute("MAIndex"));
                        }
                        // All seven values are read without a guard; a missing one becomes 0, and
                        // a non-numeric one ends the load.
                        if (xmlReader.Name == "ServiceSetup")
                        {
                            VantageTouchConfig.ServiceSetup.CalibrateSensor_kV = Convert.ToInt16(xmlReader.GetAttribute("CalibrateSensor_kV"));
                            VantageTouchConfig.ServiceSetup.CalibrateSensor_mA = Convert.ToInt16(xmlReader.GetAttribute("CalibrateSensor_mA"));
                            VantageTouchConfig.ServiceSetup.CalibrateSensor_mAStep = Convert.ToInt16(xmlReader.GetAttribute("CalibrateSensor_mAStep"));
                            VantageTouchConfig.ServiceSetup.CalibrateCollimator_kV = Convert.ToInt16(xmlReader.GetAttribute("CalibrateCollimator_kV"));
                            VantageTouchConfig.ServiceSetup.CalibrateCollimator_mA = Convert.ToInt16(xmlReader.GetAttribute("CalibrateCollimator_mA"));
                            VantageTouchConfig.ServiceSetup.VerifyAdjustCollimator_kV = Convert.ToInt16(xmlReader.GetAttribute("VerifyAdjustCollimator_kV"));
                            VantageTouchConfig.ServiceSetup.VerifyAdjustCollimator_mA = Convert.ToInt16(xmlReader.GetAttribute("VerifyAdjustCollimator_mA"));
                        }
                        if (xmlReader.Name == "Audio")
                        {
                            VantageTouchConfig.Audio.CurrentVolume = Convert.ToInt16(xmlReader.GetAttribute("CurrentVolume"));
                            // ToString on the returned string throws when ClickSound is absent.
                            // The catch below then ends the load, and CurrentVolume, already
                            // assigned on the line above, keeps the value read from the file.
                            VantageTouchConfig.Audio.ClickSound = xmlReader.GetAttribute("ClickSound").ToString();
                        }
                    }
                    // Read returns false at the end of the document, which ends the loop before
                    // the reader is closed here.
                    xmlReader.Close();
                }
            }
            catch
            {
            }
        }
    }
}
