/*
 * Describes a fingerprint sensor through a table of Sensor entries supplied by each subclass,
 * indexed by the current sensor type to give size, bit depth, resolution and active area. The
 * current type and unique ID sit in observable wrappers whose Changed events the constructor ties
 * to two handlers. A type change reschedules orientation in the pre-filter and preview sequences
 * when flip flags differ, commits both, then resets the ID to the unknown sentinel; an ID change
 * schedules the response-correction slot and commits the pre-filters. Other members guess a type
 * from image size, compute overflow-checked buffer sizes and drive calibration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolriDor.Filters;

namespace SolriDor
{
    #region DeviceSensor class with no dependancies on Calibration

    #region SensorType type
    /// <summary>
    /// A sensor type number. The explicit conversion from ushort always builds a new instance;
    /// _currentType below is created that way.
    /// </summary>
    public class SensorType : Generics.IdValueData<ushort> // type of device sensor
    {
        static public explicit operator SensorType(ushort d) { return new SensorType(d); }

        public SensorType() : base() { }
        
        public SensorType(ushort value) : base(value) { }
    }
    #endregion //SensorType type

    #region SensorUniqueID type
    /// <summary>
    /// A sensor's unique string ID. Both the constructor and the ID setter replace a value whose
    /// text equals the sentinel with the shared UNKNOWN_ID instance and wrap any other string in a
    /// new IdType, so a real ID with the sentinel's text cannot be told apart from unknown.
    /// </summary>
    public class SensorUniqueID : Generics.IdData<SensorUniqueID.IdType>
    {
        public struct IdType : IEquatable<IdType>, IEquatable<string>
        {
            /// <summary>
            /// Compares the Value strings with object.Equals, which for strings is an ordinal,
            /// case-sensitive match; two null Values compare equal.
            /// </summary>
            public bool Equals(IdType data)
            {
                return !object.ReferenceEquals(data, null)
                && object.Equals(data.Value, this.Value);
            }
            public bool Equals(string value)
            {
                return object.Equals(this.Value, value);
            }
            /// <summary>
            /// The implicit conversions let an IdType go where a string is expected, as when the
            /// ID-change handler passes the new value to ScheduleResponceCorrectionFilterUpdate.
            /// </summary>
            static public implicit operator string(IdType d) { return d.Value; }
            static public implicit operator IdType(string d) { return new IdType() { Value = d }; }
            public override string ToString() { return Value; }
            public static readonly IdType UNKNOWN_ID = new IdType() { Value = "*** UNKNOWN UINIQUE SENSOR ID ***" };
            public string Value;
        }

        /// <summary>
        /// Text of the sentinel; assigning it to CurrentSensorID selects UNKNOWN_ID through the ID
        /// setter.
        /// </summary>
        static public string UNKNOWN { get { return SensorUniqueID.IdType.UNKNOWN_ID.Value; } }

        /// <summary>Sensor types of the panoramic unit (indexes of SC_Sensor's sensor table).</summary>
        public const ushort PANORAMIC_SENSOR = 1;
        public const ushort DEMO_SENSOR = 5;

        public string ID
        {
            get { return base.ID.Value; }
            set { base.ID = SensorUniqueID.IdType.UNKNOWN_ID.Equals(value) ? SensorUniqueID.IdType.UNKNOWN_ID : new IdType() { Value = value }; }
        }

        static public explicit operator string(SensorUniqueID d) { return d.ID; }
        static public explicit operator SensorUniqueID(string d) { return new SensorUniqueID(d); }

        public SensorUniqueID() : base(IdType.UNKNOWN_ID) { }

        public SensorUniqueID(string value) : base((IdType.UNKNOWN_ID.Equals(value)) ? IdType.UNKNOWN_ID : new IdType() { Value = value })
        {
        }
    }
    #endregion //SensorUniqueID type



	/// <summary>
	/// DeviceSensor provides a common interface for accessing device sensor
	/// configurations and corresponding settings. A device sensor is an imaging
	/// element that, when queried by the device, returns a PGM-style, binary
	/// grayscale image of the fingerprint impression made on some surface. The device
	/// sensor also provides calibration interfaces used to calculate response
	/// correction offsets that may be applied when creating the fingerprint image.
	/// 
	/// You may use the DeviceSensor to calculate the size of a fingerprint image
	/// that is returned by the device. You may also use it to apply correction
	/// filters to the image returned, based on the specific device model in use.
	/// Typically, use this object to correct for image aberrations caused by the
	/// fingerprint device or to normalize images from a number of manufactured
	/// devices.
	/// 
	/// This base class is abstract, and should not be instantiated on it's own.
	/// Instead, use the DeviceSensorWithoutCalibration or
	/// DeviceSensorWithCalibration derived member classes.
    /// </summary>
    /// <illustration type="FriendClassDiagram" />
    /// <seealso class="DeviceSensorWithoutCalibration" />
    /// <seealso class="DeviceSensorWithCalibration" />
	abstract public class DeviceSensor : IDisposable
	{
        /// <summary>
        /// Set by Dispose(bool) on its first run and never cleared.
        /// </summary>
        public bool disposed = false;

        #region Sensors description
        /// <summary>
        /// Upper bound over all table entries: the largest height, width and bytes per pixel may
        /// come from different entries. The ushort product is computed in int and may wrap past
        /// int.MaxValue, but the cast to uint restores it, since two ushorts multiply to at most
        /// 4,294,836,225. Example: 1000 × 800 × 2 gives 1,600,000. Only the final byte count is
        /// checked against the uint range.
        /// </summary>
        public virtual uint MAX_BUFFERSIZE
        {
            get
            {
                ulong numberOfPixel = (ulong)(uint)(this.MAX_HEIGHT * this.MAX_WIDTH) * (ulong)this.MAX_BYTESPERPIXEL;
                if (numberOfPixel > 0xFFFFFFFFu)
                {
                    throw new OverflowException("DeviceSensor::MAX_BUFFERSIZE overflow.");
                }
                return (uint)numberOfPixel;
            }
        }

        /// <summary>
        /// Returns 0 for an empty table; MAX_WIDTH works the same way.
        /// </summary>
        public virtual ushort MAX_HEIGHT
        {
            get
            {
                ushort temp = 0;
                foreach (var element in SENSOR_ARRAY)
                {
                    if (temp < element.Size.H)
                    {
                        temp = element.Size.H;
                    }
                }
                return temp;
            }
        }

        public virtual ushort MAX_WIDTH
        {
            get
            {
                ushort temp = 0;
                foreach (var element in SENSOR_ARRAY)
                {
                    if (temp < element.Size.W)
                    {
                        temp = element.Size.W;
                    }
                }
                return temp;
            }
        }

        public virtual ushort MAX_BYTESPERPIXEL
        {
            get
            {
                ushort temp = 0;
                foreach (var element in SENSOR_ARRAY)
                {
                    if (temp < element.NumberOfBits)
                    {
                        temp = element.NumberOfBits;
                    }
                }
                // Rounds the bit depth up to whole bytes: 16 bits give 2, 12 give 2, 8 give 1, 0
                // gives 0.
                return (byte)((ushort)(temp + 7) >> 3);
            }
        }
        #endregion //Sensors description

        #region Sensor types description
        /// <summary>
        /// Indexed by sensor type number; Height, Width and the other current-type properties index
        /// it with CurrentType directly, so a type outside the table makes them throw
        /// IndexOutOfRangeException.
        /// </summary>
        protected abstract Sensor[] SENSOR_ARRAY { get; }
        #endregion // Sensor types description

        #region Sensor type state
        /// <summary>
        /// The value lives in _currentType, whose Changed event the constructor connects to
        /// HandleCurrentTypeChange.
        /// </summary>
        public virtual ushort CurrentType
        {
            get { return _currentType.ID; }
            set { _currentType.ID = value; }
        }

        /// <summary>
        /// Forwards add and remove to _currentType.Changed, so outside subscribers share one list
        /// with the internal handler.
        /// </summary>
        public event Generics.IdData<SensorType.IdType>.EventHandler CurrentTypeChanged
        {
            add { _currentType.Changed += value; }
            remove { _currentType.Changed -= value; }
        }

        /// <summary>
        /// Skips null or invalid arguments and assignments that leave the value unchanged. Any
        /// exception, including an out-of-range table index, is stored in data.LastException
        /// instead of escaping to the code that set CurrentType.
        /// </summary>
        void HandleCurrentTypeChange(object sender, SensorType.ChangeArgs data)
        {
            if(data == null || !data.IsValid)
            {
                return;
            }
            
            SensorType.IdType oldValue = data.OldIdValue;
            SensorType.IdType newValue = data.NewIdValue;
            if(newValue != oldValue)
            {
                try
                {
                    // The orientation filter is rescheduled only when a flip flag differs; the
                    // filter is looked up in the shared _orientationFilters collection by the new
                    // entry's flags, and both the pre-filter and preview sequences get the same
                    // one.
                    if(SENSOR_ARRAY[newValue].FlipVert != SENSOR_ARRAY[oldValue].FlipVert
                        || SENSOR_ARRAY[newValue].FlipHorz != SENSOR_ARRAY[oldValue].FlipHorz)
                    {
                        HwPreFilters.ScheduleUpdate(FilterName.OrientationCorrection, 
                                                    _orientationFilters
                                                    [
                                                        new FlipImageFilterCollection.Parameters()
                                                        {
                                                            Horizontal = SENSOR_ARRAY[newValue].FlipHorz,
                                                            Vertical = SENSOR_ARRAY[newValue].FlipVert
                                                        }
                                                    ]
                                                   );
                        HwPreviewFilters.ScheduleUpdate(FilterName.OrientationCorrection, 
                                                    _orientationFilters
                                                    [
                                                        new FlipImageFilterCollection.Parameters()
                                                        {
                                                            Horizontal = SENSOR_ARRAY[newValue].FlipHorz,
                                                            Vertical = SENSOR_ARRAY[newValue].FlipVert
                                                        }
                                                    ]
                                                   );
                    }
                    // Both sequences are committed even when nothing was scheduled. The ID reset
                    // comes after these commits, so any work the ID handler does for that reset
                    // forms its own schedule-and-commit step.
                    HwPreFilters.FinishUpdate();
                    HwPreviewFilters.FinishUpdate();
                    CurrentSensorID = SensorUniqueID.UNKNOWN; // force re-calculation of device calibration on next call
                }
                catch(System.Exception ex)
                {
                    data.LastException = new Exception("Unable to process CurrentTypeChanged event in DeviceSensor", ex);
                }
            }
        }
        #endregion // Sensor type state

        #region Guessing Sensor type
        /// <summary>
        /// Returns the first index whose height and width both match exactly. The loop stops at the
        /// last index, so when nothing earlier matched, the check after the loop tests that last
        /// entry. Example: a table of 0×0 then 1000×800 with h=1000, w=800 stops at 1 and returns
        /// 1; h=900 reaches 1, fails the check and throws. An empty table makes SENSOR_ARRAY[0]
        /// throw IndexOutOfRangeException.
        /// </summary>
        public ushort GuessSensorTypeFromImageSize(ushort h, ushort w)
        {
            ushort temp = 0;

            for (; temp < SENSOR_ARRAY.Length - 1; temp++)
            {
                if (SENSOR_ARRAY[temp].Size.H == h && SENSOR_ARRAY[temp].Size.W == w)
                {
                    break;
                }
            }
            if (SENSOR_ARRAY[temp].Size.H != h || SENSOR_ARRAY[temp].Size.W != w)
            {
                throw new ArgumentOutOfRangeException
                (new StringBuilder().AppendFormat("DeviceSensor::GuessSensorTypeFromImageSize is unable to find sensor type for {0}x{1} image", h, w).ToString());
            }

            return temp;
        }

        /// <summary>
        /// Keeps the highest index whose expected byte count fits within imageSize. That count is
        /// height times the DWORD-aligned width times 4, plus headerLength. Index 0 doubles as "not
        /// found", so entry 0 is never returned. With a one-entry table only entry 0 is checked, and
        /// this always throws.
        /// </summary>
        virtual public ushort GuessSensorTypeFromImageSize(uint imageSize, uint headerLength)
        {
            ushort result = 0;
            ushort calculatedSensorType = 0;
            // A later fitting index overwrites an earlier one, so the result depends on table
            // order, not on the closest size: an oversized image also fits every smaller entry.
            for(; calculatedSensorType < SENSOR_ARRAY.Length; calculatedSensorType++)
            {
                uint calculatedSize;
                // Example: H=100, W=101 at 16 bits gives an aligned width of 102, so the entry
                // needs 100 × 102 × 4 = 40,800 bytes plus headerLength. The product is computed in
                // int before the cast to uint.
                var sensorDescription = SENSOR_ARRAY[calculatedSensorType];
                { calculatedSize = (uint)(sensorDescription.Size.H * GetDwordAlignedWidth(sensorDescription.Size.W, sensorDescription.NumberOfBits) * 4 + headerLength); }
                if(imageSize >= calculatedSize)
                {
                    result = calculatedSensorType;
                }
            }
            if(result == 0)
            {
                throw new ArgumentOutOfRangeException
                (
                    new StringBuilder().AppendFormat("DeviceSensor::GuessSensorTypeFromImageSize is unable to find sensor type for {0} size image", imageSize).ToString()
                );
            }
            return result;
            }
        #endregion // Guessing Sensor type

        #region Sensor serial number state
        /// <summary>
        /// Stored in _currentSensorID, whose ID setter turns the sentinel text into UNKNOWN_ID; the
        /// constructor connects its Changed event to HandleCurrentSensorIDChange.
        /// </summary>
        virtual public string CurrentSensorID
        {
            get { return _currentSensorID.ID; }
            set { _currentSensorID.ID = value; }
        }
        /// <exception cref="Exception">In case of exceptions inside handlers registered with this event.</exception>
        public event Generics.IdData<SensorUniqueID.IdType>.EventHandler CurrentSensorIDChanged
        {
            add { _currentSensorID.Changed += value; }
            remove { _currentSensorID.Changed -= value; }
        }

        /// <summary>
        /// Same guards as the type handler. The response-correction slot is scheduled for the
        /// current type and the new ID; if that returns an exception, it is stored in
        /// data.LastException and FinishUpdate is not called for the pre-filters. Only the
        /// pre-filter sequence is touched, as the preview sequence has no response-correction slot.
        /// </summary>
        void HandleCurrentSensorIDChange(object sender, SensorUniqueID.ChangeArgs data)
        {
            if (data == null || !data.IsValid)
            {
                return;
            }
            
            SensorUniqueID.IdType oldValue = data.OldIdValue;
            SensorUniqueID.IdType newValue = data.NewIdValue;
            if(newValue != oldValue)
            {
                try
                {
                    if((data.LastException = ScheduleResponceCorrectionFilterUpdate(CurrentType, newValue, false)) != null)
                    {
                        return;
                    }

                    HwPreFilters.FinishUpdate();
                }
                catch(System.Exception ex)
                {
                    data.LastException = new Exception("Unable to process CurrentSensorID.Changed event in DeviceSensor", ex);
                }
            }
        }
        #endregion // Sensor serial number state

        #region Image-related device information

        /// <summary>
        /// Same computation and overflow check as MAX_BUFFERSIZE, but for the current type's entry
        /// only.
        /// </summary>
        virtual public uint BufferSize
        {
            get
            {
                ulong numberOfPixel = (ulong)(uint)(this.Height * this.Width) * (ulong)this.BytesPerPixel;
                if (numberOfPixel > 0xFFFFFFFFu)
                {
                    throw new OverflowException("DeviceSensor::BufferSize overflow.");
                }
                return (uint)numberOfPixel;
            }
        }

        virtual public ushort Height
        {
            get { return SENSOR_ARRAY[CurrentType].Size.H; }
        }

        virtual public ushort Width
        {
            get { return SENSOR_ARRAY[CurrentType].Size.W; }
        }

        virtual public byte BytesPerPixel
        {
            get
            {
                return (byte)((ushort)(NumberBitsPerPixel + 7) >> 3);
            }
        }

        /// <summary>
        /// Rounds a row's byte length up to a multiple of 4, then divides by bytes per pixel to
        /// return a width in pixels. Examples: W=101 at 16 bits gives 202 bytes, rounded to 204, so
        /// 102; at 24 bits 303 bytes round to 304, and integer division by 3 gives 101 again. A bit
        /// depth of 0 gives 0 bytes per pixel, and the division throws DivideByZeroException.
        /// </summary>
        protected static ushort GetDwordAlignedWidth(ushort notAlignedWidth, ushort numberOfBits)
        {
            ushort bytesPerPixel = (ushort)((ushort)(numberOfBits + 7) >> 3);
            return (ushort)((((((ulong)notAlignedWidth) * bytesPerPixel + 3ul) >> 2) << 2) / bytesPerPixel);
        }

        /// <summary>
        /// Padding pixels per row: W=101 at 16 bits gives 102 − 101 = 1.
        /// </summary>
        protected static ushort GetOffsetToDwordAlignedWidth(ushort notAlignedWidth, ushort numberOfBits)
        {
            return (ushort)(GetDwordAlignedWidth(notAlignedWidth, numberOfBits) - notAlignedWidth);
        }

        virtual public ushort NumberBitsPerPixel
        {
            get { return SENSOR_ARRAY[CurrentType].NumberOfBits; }
        }

        virtual public ushort MarkerWidth
        {
            get { return SENSOR_ARRAY[CurrentType].MarkerWidth; }
        }

        /// <summary>
        /// X is read from the H member and Y from the W member of the entry's PixelsPerMeter.
        /// </summary>
        virtual public uint PixelsPerMeterX
        {
            get { return SENSOR_ARRAY[CurrentType].PixelsPerMeter.H; }
        }

        virtual public uint PixelsPerMeterY
        {
            get { return SENSOR_ARRAY[CurrentType].PixelsPerMeter.W; }
        }

        // suggested scaling factor (integer-based) to get specific device optical resolution
        public ushort GetScalingFactor(int resolution)
        {
            // Returns the ceiling of PixelsPerMeterX / (2000 × resolution), clamped to 1..10; a
            // resolution of 0 returns 1. Example: 19,685 pixels per meter with resolution 5 gives
            // (19,685 + 9,999) / 10,000 = 2. A zero PixelsPerMeterX yields 0, which is raised to
            // 1.
            ushort result = 1;
            if (resolution != 0)
            {
                result = (ushort)((((long)this.PixelsPerMeterX) + ((long)2000 * resolution) - 1) / ((long)2000 * resolution));
                if (result < 1)
                {
                    result = 1;
                }
                else if (result > 10)
                {
                    result = 10;
                }
            }
            return result;
        }

        /// <summary>
        /// Row length in 4-byte words, rounded up: Width 101 at 2 bytes per pixel gives (202 + 3)
        /// &gt;&gt; 2 = 51.
        /// </summary>
        virtual public ushort NumDWords
        {
            get
            {
                return (ushort)((ulong)((ulong)this.Width * (ulong)this.BytesPerPixel + 3) >> 2);
            }
        }

        /// <summary>
        /// With image segments, sums each segment's inclusive area (both corners counted) times
        /// bytes per pixel, so overlapping segments are counted twice; without them, uses the full
        /// height times the width less MarkerWidth. Example: a segment X 0..99, Y 0..49 at 2 bytes
        /// gives 50 × 100 × 2 = 10,000 bytes.
        /// </summary>
        virtual public uint ActiveImageSize
        {
            get
            {
                var activeImageSegments = SENSOR_ARRAY[CurrentType].ImageSegments;
                ulong numberOfPixels = 0;
                if(activeImageSegments != null && activeImageSegments.Length > 0)
                {
                    for(int i = 0; i<activeImageSegments.Length; i++)
                    {
                        var segment = activeImageSegments[i];
                        segment.EnforceOrder();
                        numberOfPixels += ((ulong)(uint)((segment.Y2 - segment.Y1 + 1) * (segment.X2 - segment.X1 + 1))) * this.BytesPerPixel;
                    }
                }
                else
                {
                    numberOfPixels = ((ulong)(uint)(this.Height * (this.Width - this.MarkerWidth))) * this.BytesPerPixel;
                }
                if (numberOfPixels > 0xFFFFFFFFu)
                {
                    throw new OverflowException("DeviceSensor::BufferSize overflow.");
                }
                return (uint)numberOfPixels;
            }
        }
        #endregion // Image-related device information

        #region Prefilters
        /// <summary>
        /// The pre-filter sequence holds both the response-correction and orientation slots; the
        /// preview sequence used by ApplyPreviewFilters holds orientation only.
        /// </summary>
        public void ApplyPreFilters(PFImage image)
        {
            this.HwPreFilters.ApplyFilters(image);
        }

        public void ApplyPreviewFilters(PFImage image)
        {
            this.HwPreviewFilters.ApplyFilters(image);
        }
        #endregion // Prefilters


        #region Calibration in general
        /// <summary>
        /// True only when the response-correction slot holds a ResponceCorrectionFilter other than
        /// NoFilter; the calibration members below return false or null otherwise.
        /// </summary>
        virtual public bool ResponceCorrectionFilter_IsAvailable
        {
            get 
            {
                var filter = this.HwPreFilters[FilterName.SensorResponceCorrection];
                return 
                    !(filter is NoFilter) &&
                    (filter is ResponceCorrectionFilter) && 
                    (filter as ResponceCorrectionFilter) != null;
            }
        }

        virtual public bool ResponceCorrectionFilter_IsCalibrationMode
        {
            get 
            {
                if (!ResponceCorrectionFilter_IsAvailable)
                {
                    return false;
                }
                return (this.HwPreFilters[FilterName.SensorResponceCorrection] as ResponceCorrectionFilter).IsCalibrationMode;
            }
        }

        /// <summary>
        /// A null result means either that no correction filter is installed or that
        /// ValidateCalibration(false) returned null.
        /// </summary>
        virtual public System.Exception ResponceCorrectionFilter_Status
        {
            get
            {
                if (!ResponceCorrectionFilter_IsAvailable)
                {
                    return null;
                }
                return (this.HwPreFilters[FilterName.SensorResponceCorrection] as ResponceCorrectionFilter).ValidateCalibration(false);
            }
        }

        virtual public bool ResponceCorrectionFilter_SwitchToCalibrationMode()
        {
            if (!ResponceCorrectionFilter_IsAvailable)
            {
                return false;
            }
            return (this.HwPreFilters[FilterName.SensorResponceCorrection] as ResponceCorrectionFilter).SwitchToCalibrationMode();
        }
        #endregion //Calibration in general

        #region Changing response correction mode
        /// <summary>
        /// The base version ignores sensorType, sensorID and displayErrorMessage and schedules
        /// NoFilter in the response-correction slot unless that slot already holds the same
        /// NoFilter reference; overrides may pick a real filter. Errors are returned, not thrown,
        /// and null means success; committing is left to the caller.
        /// </summary>
        virtual protected System.Exception ScheduleResponceCorrectionFilterUpdate(ushort sensorType, string sensorID, bool displayErrorMessage)
        {
            
            Exception caughtException = null;
            try
            {
                var filter = this.HwPreFilters[FilterName.SensorResponceCorrection];
                if(filter != BaseFilter.NoFilter)
                {
                    this.HwPreFilters.ScheduleUpdate(FilterName.SensorResponceCorrection, BaseFilter.NoFilter);
                }
            }
            catch(Exception ex)
            {
                caughtException = ex;
            }
            return caughtException;
        }
        #endregion //Changing response correction mode

        #region Immediate calibration
        /// <summary>
        /// Throws when no correction filter is installed, switches the filter into calibration mode
        /// if needed and throws when that fails, and only then runs one iteration on the given
        /// images.
        /// </summary>
        public void ExecuteCalibrationIteration(Filters.PFImage[] image)
        {
            if(!ResponceCorrectionFilter_IsAvailable)
            {
                throw new InvalidOperationException("The sensor responce correction filter is not available.");
            }
            else if(!ResponceCorrectionFilter_IsCalibrationMode)
            {
                if(!ResponceCorrectionFilter_SwitchToCalibrationMode())
                {
                    throw new InvalidOperationException("Imposible to enter in 'Calibration' mode.");
                }
            }
            (this.HwPreFilters[FilterName.SensorResponceCorrection] as ResponceCorrectionFilter).ExecuteIteration(image);
        }

        #region Calibration responce correction filter constants
        /// <summary>
        /// Static, so all sensor instances look orientation filters up in one shared collection
        /// keyed by flip parameters.
        /// </summary>
        private static readonly FlipImageFilterCollection _orientationFilters = new FlipImageFilterCollection();
        #endregion //Calibration responce correction filter constants
        #endregion //Immediate calibration
        #region Obsolete members

        [Obsolete]
        public static string INVALIDID = "!Invalid ID!";

        /// <summary>
        /// The getter returns CurrentSensorID unchanged. The setter left-pads with zeros and keeps
        /// the rightmost 12 characters: "12345" becomes "000000012345", a 14-character value loses
        /// its first 2, and null becomes twelve zeros.
        /// </summary>
        public virtual string SerialNumber
        {
            get { return CurrentSensorID; }

            set
            {
                string temp = "000000000000" + (string)value;
                temp = temp.Substring(temp.Length - 12, 12);
                CurrentSensorID = temp;
            }
        }

        /// <summary>
        /// A direct cast, so the getter throws InvalidCastException if the orientation slot holds a
        /// filter of another type.
        /// </summary>
        [Obsolete]
        public virtual SolriDor.Filters.FlipImageFilter FlipImageFilter
        {
            get { return (SolriDor.Filters.FlipImageFilter)HwPreFilters[FilterName.OrientationCorrection]; }
        }

        /// <summary>
        /// One table entry: pixel size, bit depth, marker width, resolution, flip flags and
        /// rectangle lists; ActiveImageSize uses ImageSegments when it is non-empty.
        /// </summary>
        [Serializable]
        protected struct Sensor
        {
            public Size16   Size;
            public ushort   NumberOfBits;
            public ushort   MarkerWidth;
            public Size32   PixelsPerMeter;
            public bool     FlipVert;
            public bool     FlipHorz;
            public Rectangle16[]
                            ImageSegments;
            public Rectangle16[]
                            LineBiasSegments;
            public Rectangle16[]
                            FixedDefects;
        };
        #endregion //Obsolete members

        #region Sensor type state
        /// <summary>
        /// Both start at their unknown values; these initializers run before the constructor
        /// subscribes the change handlers.
        /// </summary>
        private SensorType      _currentType        = (SensorType)SensorType.UNKNOWN;
        private SensorUniqueID  _currentSensorID    = (SensorUniqueID)SensorUniqueID.UNKNOWN;
        #endregion // Sensor type state

        #region Filter constants
        /// <summary>
        /// Keys that name the slots in the filter sequences.
        /// </summary>
        protected class FilterName
        {
            public const string SensorResponceCorrection = "Sensor Correction";
            public const string OrientationCorrection = "Orientation Correction";
        };
        #endregion //Filter constants
        #region Filter collections
        /// <summary>
        /// Both slots start as NoFilter and change through ScheduleUpdate followed by FinishUpdate.
        /// </summary>
        protected Filters.FilterSequenceManager
        HwPreFilters = new FilterSequenceManager(
                                                    new FilterSequence(
                                                                        new KeyValuePair<string, BaseFilter>(FilterName.SensorResponceCorrection, BaseFilter.NoFilter),
                                                                        new KeyValuePair<string, BaseFilter>(FilterName.OrientationCorrection, BaseFilter.NoFilter)
                                                                      )
                                                );

        /// <summary>
        /// Only the orientation slot exists here, so the response-correction filter is not part of
        /// the preview sequence as built.
        /// </summary>
        protected Filters.FilterSequenceManager
        HwPreviewFilters = new FilterSequenceManager(
                                                        new FilterSequence(
                                                                            new KeyValuePair<string, BaseFilter>(FilterName.OrientationCorrection, BaseFilter.NoFilter)
                                                                          )
                                                    );
        #endregion //Filter collections
        #region Construction/destruction
        /// <summary>
        /// Subscribes the internal handlers, so type and ID changes made by callers or subclasses
        /// reach the filter sequences.
        /// </summary>
        public DeviceSensor()
        {
            CurrentTypeChanged += new Generics.IdData<SensorType.IdType>.EventHandler(HandleCurrentTypeChange);
            CurrentSensorIDChanged += new Generics.IdData<SensorUniqueID.IdType>.EventHandler(HandleCurrentSensorIDChange);
        }

        ~DeviceSensor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the DeviceSensor.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base class holds nothing to release and only marks itself disposed; overrides add
        /// their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose of other managed objects.
                }
                // Release any unmanaged objects here.
            }
            this.disposed = true;
        }
        #endregion //Construction/destruction
	}
	#endregion //DeviceSensor class with dependancy on Calibration

    #region DeviceSensor implementation classes
    /***********************************************************/

	/// <summary>
    /// Provides uniform access to device sensors that have no calibration filters. The
	/// specific fingerprint device that you use may or may not have reponse
	/// correction filters or factory calibration as a part of the imaging sensor, so
	/// use DeviceSensorWithCalibration or DeviceSensorWithoutCalibration depending
	/// on the capabilities of your device.
    /// </summary>
    /// <illustration type="FriendClassDiagram" />
    /// <seealso class="DeviceSensor" />
    /// <seealso class="DeviceSensorWithoutCalibration" />
    abstract public class DeviceSensorWithoutCalibration : DeviceSensor
	{
		#region DeviceSensor Methods

        /// <summary>
        /// Protected: the class is abstract and only subclasses construct it.
        /// </summary>
        protected DeviceSensorWithoutCalibration() : base() { }

		#endregion
	}

    /// <summary>
    /// Specific device sensor. Do not use for getting device information.
    /// </summary>
    /// <illustration type="FriendClassDiagram" />
    /// <seealso class="DeviceSensorWithoutCalibration" />
    public class UnknownDeviceSensor : DeviceSensorWithoutCalibration
	{
        #region Device parameters under modification [read-only]
        /// <summary>
        /// A single entry of 0×0 pixels at 16 bits with zero resolution, so Height, Width,
        /// BufferSize and ActiveImageSize are 0, GuessSensorTypeFromImageSize(0, 0) returns 0, and
        /// GetScalingFactor returns 1.
        /// </summary>
        private static readonly Sensor[] _SENSOR_ARRAY = new[]
        {
            new Sensor
            {
                Size = new Size16
                {
                    H = 0,
                    W = 0,
                },
                NumberOfBits = 16,
                MarkerWidth = 0,
                PixelsPerMeter = new Size32
                {
                    H = 0,
                    W = 0,
                },
                FlipHorz = false,
                FlipVert = false,
                ImageSegments = null,
                LineBiasSegments = null
            }
        };
        #endregion //Device parameters under modification [read-only]
        #region Device Parameters
        /// <summary>
        /// Returns the static table, so every UnknownDeviceSensor shares the same entry.
        /// </summary>
        protected override Sensor[] SENSOR_ARRAY { get { return _SENSOR_ARRAY; } }
        #endregion //Device Parameters
    }
    /***********************************************************/
    #endregion
}
