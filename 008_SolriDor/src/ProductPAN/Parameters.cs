using System;
using System.Runtime.InteropServices;

namespace SolriDor.ProductPAN
{
	/// <summary>
	/// Provides details on calibration process at runtime.
	/// </summary>
	public struct XRayCalibrationParameters
	{
		#region Default values
		/// <summary>
		/// Zero value of the modulation factor for no blanking
		/// </summary>
		public const int DefaultFactor = 0;
		/// <summary>
		/// Maximum value of the modulation level for no blanking
		/// </summary>
		public const int DefaultLevel = 65535;
		#endregion

		#region Fields
		private XRayCalibrationStatus status;
		private byte voltage;
		private byte current;
		private int duration;
		private float feedbackVoltageLevel;
		private float feedbackCurrentLevel;
		private int modulationLevel;
		#endregion

		#region Properties
		/// <summary>
		/// Calibration process status
		/// </summary>
		public XRayCalibrationStatus Status
		{
			get { return this.status; }
			set { this.status = value; }
		}
		/// <summary>
		/// Configured output voltage
		/// </summary>
		public byte Voltage
		{
			get { return this.voltage; }
			set { this.voltage = value; }
		}
		/// <summary>
		/// Configured output current
		/// </summary>
		public byte Current
		{
			get { return this.current; }
			set { this.current = value; }
		}
		/// <summary>
		/// Exposure duration value. Negative values indicate fixed millisecond durations, 
		/// non-negative values indicate multiples of 100 milliseconds (i.e. 0 for 0 ms and 
		/// 2 for 200 ms etc.)
		/// </summary>
		public int ExposureTime
		{
			get { return this.duration; }
			set { this.duration = value; }
		}
		/// <summary>
		/// Output tube voltage feedback back voltage level in kilovolts
		/// </summary>
		public float FeedbackVoltageLevel
		{
			get { return this.feedbackVoltageLevel; }
			set { this.feedbackVoltageLevel = value; }
		}
		/// <summary>
		/// Output tube current level in micro-amperes
		/// </summary>
		public float FeedbackCurrentLevel
		{
			get { return this.feedbackCurrentLevel; }
			set { this.feedbackCurrentLevel = value; }
		}
		/// <summary>
		/// The applied level (i.e. actual analog level) of the X-ray modulation
		/// </summary>
		public int ModulationLevel
		{
			get { return this.modulationLevel; }
			set { this.modulationLevel = value; }
		}
		#endregion

		/// <summary>
		/// Resets all instance fields to their default values.
		/// </summary>
		public void Reset()
		{
			this.Status = XRayCalibrationStatus.Idle;
			this.Voltage = 0;
			this.Current = 0;
			this.ExposureTime = 0;
			this.FeedbackVoltageLevel = 0;
			this.FeedbackCurrentLevel = 0;
			this.ModulationLevel = DefaultLevel;
		}

		/// <summary>
		/// Converts specified 'encoded' value to a 'decoded' one, which is then assigned 
		/// to <see cref="ExposureTime"/>. If the specified value is greater than 
		/// <b>160</b> then it directly represents a negative exposure duration in 
		/// milliseconds, otherwise it indicates a number of 100 millisecond intervals.
		/// </summary>
		/// <param name="time">Encoded exposure duration time value.</param>
		public void SetExposureTime(byte time)
		{
			// Convert to slot number to a value in milliseconds, less any encoded sign
			this.ExposureTime = (time > 160) ? -(sbyte)time : time * 100;
		}
		/// <summary>
		/// Converts specified 'channel' value pairs to their feedback equivalents, used 
		/// to convert device <b>timing</b> message parameters.
		/// </summary>
		/// <param name="vLevel">Output voltage feedback channel value.</param>
		/// <param name="aLevel">Output current feedback channel value.</param>
		public void SetFeedbackParameters(byte vLevel, byte aLevel)
		{
			// Only update the feedback levels while a current is reported
			if (aLevel != 0)
			{
				this.FeedbackVoltageLevel = (float)Math.Round(vLevel * (100 / 255.0), digits: 1);
				this.FeedbackCurrentLevel = (float)Math.Round(aLevel * (16.5 / 255.0), digits: 2);
			}
		}
		/// <summary>
		/// Returns all instance field values as a single string argument.
		/// </summary>
		/// <returns>Calibration parameters with space-delimited value encoding</returns>
		public override string ToString()
		{
			string result = String.Empty;
			string.Empty.SetNextValue(this.Status, ref result);
			string.Empty.SetNextValue(this.Voltage, ref result);
			string.Empty.SetNextValue(this.Current, ref result);
			string.Empty.SetNextValue(this.ExposureTime, ref result);
			string.Empty.SetNextValue(this.FeedbackVoltageLevel, ref result);
			string.Empty.SetNextValue(this.FeedbackCurrentLevel, ref result);
			string.Empty.SetNextValue(this.ModulationLevel, ref result);
			return result;
		}
		/// <summary>
		/// Initializes an instance using values parsed from specified arguments.
		/// </summary>
		/// <param name="stringValue">Calibration parameters with space-delimited value encoding</param>
		public static XRayCalibrationParameters Parse(string stringValue)
		{
			XRayCalibrationParameters value = new XRayCalibrationParameters();
			value.Status = value.Status.GetNextValue(ref stringValue);
			value.Voltage = value.Voltage.GetNextValue(ref stringValue);
			value.Current = value.Current.GetNextValue(ref stringValue);
			value.ExposureTime = value.ExposureTime.GetNextValue(ref stringValue);
			value.FeedbackVoltageLevel = value.FeedbackVoltageLevel.GetNextValue(ref stringValue);
			value.FeedbackCurrentLevel = value.FeedbackCurrentLevel.GetNextValue(ref stringValue);
			value.ModulationLevel = value.ModulationLevel.GetNextValue(ref stringValue);
			return value;
		}
		/// <summary>
		/// Returns a hashcode representation of an instance of <see cref="XRayCalibrationParameters"/>, based in 
		/// whole or in part on its constituent header fields.
		/// </summary>
		/// <returns>
		/// Integer representing all instance fields.
		/// </returns>
		public override int GetHashCode()
		{
			return this.Status.GetHashCode() ^
				this.Voltage.GetHashCode() << 7 ^
				this.Current.GetHashCode() << 5 ^
			   this.ExposureTime.GetHashCode() << 2 ^
				this.FeedbackVoltageLevel.GetHashCode() << 11 ^
				this.FeedbackCurrentLevel.GetHashCode() << 15 ^
				this.ModulationLevel.GetHashCode() << 18;
		}
		/// <summary>
		/// Determines if the specified parameter object is equal to the current instance object.
		/// </summary>
		/// <param name="obj">Any object to compare to the current instance</param>
		/// <returns>
		/// true if the specified object is an instance of <see cref="XRayCalibrationParameters"/> and all constituent 
		/// fields are equal; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return (obj is XRayCalibrationParameters) && (this == (XRayCalibrationParameters)obj);
		}
		/// <summary>
		/// Tests two instances of <see cref="XRayCalibrationParameters"/> to determine if their 
		/// header values are the same.
		/// </summary>
		/// <param name="a">First header value to compare with second</param>
		/// <param name="b">Second header value to compare with first</param>
		/// <returns>
		/// true if the header constituent field values are equal; otherwise, false.
		/// </returns>
		public static bool operator ==(XRayCalibrationParameters a, XRayCalibrationParameters b)
		{
			return a.Status == b.Status &&
				a.Voltage == b.Voltage &&
				a.Current == b.Current &&
				a.ExposureTime == b.ExposureTime &&
				a.FeedbackVoltageLevel == b.FeedbackVoltageLevel &&
				a.FeedbackCurrentLevel == b.FeedbackCurrentLevel &&
				a.ModulationLevel == b.ModulationLevel;
		}
		/// <summary>
		/// Tests two instances of <see cref="XRayCalibrationParameters"/> to determine if their 
		/// header values are different.
		/// </summary>
		/// <param name="a">First header value to compare with second</param>
		/// <param name="b">Second header value to compare with first</param>
		/// <returns>
		/// true if the header constituent field values are not equal; otherwise, false.
		/// </returns>
		public static bool operator !=(XRayCalibrationParameters a, XRayCalibrationParameters b)
		{
			return !(a == b);
		}
	}
	/// <summary>
	/// Provides a convenient method of packing and parsing real-time settings and output data.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct RealTimeDataParameters
	{
		#region Dword fields
		/// <summary>
		/// Real-time sub-data <b>DWORD</b> byte1 (right to left index order)
		/// </summary>
		[FieldOffset(3)] public byte Part1;
		/// <summary>
		/// Real-time sub-data <b>DWORD</b> byte2 (right to left index order)
		/// </summary>
		[FieldOffset(2)] public byte Part2;
		/// <summary>
		/// Real-time sub-data <b>DWORD</b> byte3 (right to left index order)
		/// </summary>
		[FieldOffset(1)] public byte Part3;
		/// <summary>
		/// Real-time sub-data <b>DWORD</b> byte4 (right to left index order)
		/// </summary>
		[FieldOffset(0)] public byte Part4;
		#endregion

		#region Data field overlays
		/// <summary>
		/// Real-time sub-data as unsigned 32 bit value.
		/// </summary>
		[FieldOffset(0)] public uint UInt32Data;
		/// <summary>
		/// Real-time sub-data as signed 32 bit value.
		/// </summary>
		[FieldOffset(0)] public int Int32Data;
		/// <summary>
		/// Real-time sub-data pair #1 as unsigned 16 bit value.
		/// </summary>
		[FieldOffset(2)] public ushort UInt16Data;
		/// <summary>
		/// Real-time sub-data pair #1 as signed 16 bit value.
		/// </summary>
		[FieldOffset(2)] public short Int16Data;
		/// <summary>
		/// Real-time sub-data part #4 as unsigned 8 bit value.
		/// </summary>
		[FieldOffset(3)] public byte UInt8Data;
		/// <summary>
		/// Real-time sub-data part #4 as signed 8 bit value.
		/// </summary>
		[FieldOffset(3)] public sbyte Int8Data;
		#endregion

		/// <summary>
		/// Resets <see cref="RealTimeDataParameters.Part1"/>, <see cref="RealTimeDataParameters.Part2"/>, <see cref="RealTimeDataParameters.Part3"/> and 
		/// <see cref="RealTimeDataParameters.Part4"/> properties to zero.
		/// </summary>
		public void Reset()
		{
			this.Part1 = this.Part2 = this.Part3 = this.Part4 = 0;
		}
		/// <summary>
		/// Do nothing but return true. 
		/// </summary>
		/// <returns>
		/// true if the constituent field values are within acceptable ranges;
		/// otherwise, false.
		/// </returns>
		public bool IsValid()
		{
			return true;
		}
		/// <summary>
		/// Returns all instance field values as a single string argument.
		/// </summary>
		/// <returns>
		/// Header constituent field values as a single string.
		/// </returns>
		public override string ToString()
		{
			string result = String.Empty;
			string.Empty.SetNextValue(this.Part1, ref result);
			string.Empty.SetNextValue(this.Part2, ref result);
			string.Empty.SetNextValue(this.Part3, ref result);
			string.Empty.SetNextValue(this.Part4, ref result);
			return result;
		}
		/// <summary>
		/// Initializes an instance using values parsed from the specified string.
		/// </summary>
		/// <param name="stringValue">Encoded string of value parameters</param>
		/// <returns>
		/// Instance representing the encoded string values specified
		/// </returns>
		public static RealTimeDataParameters Parse(string stringValue)
		{
			RealTimeDataParameters value = new RealTimeDataParameters();
			value.Part1 = value.Part1.GetNextValue(ref stringValue);
			value.Part2 = value.Part2.GetNextValue(ref stringValue);
			value.Part3 = value.Part3.GetNextValue(ref stringValue);
			value.Part4 = value.Part4.GetNextValue(ref stringValue);
			return value;
		}
		/// <summary>
		/// Returns a hashcode representation of an instance of <see cref="RealTimeDataParameters"/>, based in 
		/// whole or in part on its constituent header fields.
		/// </summary>
		/// <returns>
		/// Overridden integer value representing this instance of <see cref="RealTimeDataParameters"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return this.Part1.GetHashCode() ^
				this.Part2.GetHashCode() << 1 ^
				this.Part3.GetHashCode() << 2 ^
				this.Part4.GetHashCode() << 3;
		}
		/// <summary>
		/// Determines if the specified parameter object is equal to the current instance object.
		/// </summary>
		/// <param name="obj">Any object value to compare to the current instance</param>
		/// <returns>
		/// True if the specified object is an instance of <see cref="RealTimeDataParameters"/> and all constituent 
		/// fields are equal; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			return (obj is RealTimeDataParameters) && (this == (RealTimeDataParameters)obj);
		}
		/// <summary>
		/// Tests two instances of <see cref="RealTimeDataParameters"/> to determine if their 
		/// header values are the same.
		/// </summary>
		/// <param name="a">First header value to compare with second</param>
		/// <param name="b">Second header value to compare with first</param>
		/// <returns>
		/// true if the header constituent field values are equal; otherwise, false.
		/// </returns>
		public static bool operator ==(RealTimeDataParameters a, RealTimeDataParameters b)
		{
			return a.Part1 == b.Part1 && a.Part2 == b.Part2 && a.Part3 == b.Part3 && a.Part4 == b.Part4;
		}
		/// <summary>
		/// Tests two instances of <see cref="RealTimeDataParameters"/> to determine if their 
		/// header values are different.
		/// </summary>
		/// <param name="a">First header value to compare with second</param>
		/// <param name="b">Second header value to compare with first</param>
		/// <returns>
		/// true if the header constituent field values are not equal; otherwise, false.
		/// </returns>
		public static bool operator !=(RealTimeDataParameters a, RealTimeDataParameters b)
		{
			return !(a == b);
		}
	}
	/// <summary>
	/// Provides a descriptive collection of parameters based on a single scanning profile.
	/// </summary>
	public struct ScanProfileParameters
	{
		#region Fields
		private float fillFactor;
		private float[] voltageRamp;
		private int startDelay;
		private int[] segmentDurations;
		private bool[] enabledSegmentMap;
		private static Converter<float, int> toQuarterMilliseconds = delegate(float duration)
		{
			return (int)Math.Ceiling(duration / 0.25f);
		};
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the duty cycle fill factor ("firing per delay ratio").
		/// </summary>
		public float FillFactor
		{
			get { return this.fillFactor; }
			set { this.fillFactor = value; }
		}
		/// <summary>
		/// Gets or sets an array of slope factors, one for each respective timed segment. Use an 
		/// empty array for a duration defined ramp type, or fill with zero values for step or ramps 
		/// of equal slope that specify a valid duration.
		/// </summary>
		public float[] VoltageRamp
		{
			get { return this.voltageRamp; }
			set { this.voltageRamp = value; }
		}
		/// <summary>
		/// Gets or sets the query trigger onset duration in quarter milliseconds.
		/// </summary>
		public int StartDelay
		{
			get { return this.startDelay; }
			set { this.startDelay = value; }
		}
		/// <summary>
		/// Gets or sets an array of profile segment times in quarter milliseconds.
		/// </summary>
		public int[] SegmentDurations
		{
			get { return this.segmentDurations; }
			set { this.segmentDurations = value; }
		}
		/// <summary>
		/// Gets or sets an array of true or false timed-segment enable specifications. If an element 
		/// is set true, the timed segment is to be generated during the series of sequence contributions 
		/// (as detailed in <see cref="SegmentDurations"/>.
		/// </summary>
		public bool[] EnabledSegmentMap
		{
			get { return this.enabledSegmentMap; }
			set { this.enabledSegmentMap = value; }
		}
		#endregion

		/// <summary>
		/// Constructor used to explicitly set all instance field descriptions.
		/// </summary>
		/// <param name="factor">Fill factor as a float between 0.5 and 1.0</param>
		/// <param name="ramp">Ramp slope factors as an array of floats between 0.0 and 1.0</param>
		/// <param name="delay">Initial query trigger delay as an int between 0 and 16383</param>
		/// <param name="durations">Segment durations as an array of unsigned integers between 4 and 16383</param>
		/// <param name="map">Segment durations enable state as an array of boolean values</param>
		public ScanProfileParameters(float factor, float[] ramp, int delay, int[] durations, bool[] map) :
			this()
		{
			this.VoltageRamp = ramp;
			this.StartDelay = delay;
			this.SegmentDurations = durations;
			this.EnabledSegmentMap = map;
			this.FillFactor = factor;
		}
		/// <summary>
		/// Constructor used to explicitly set all instance field descriptions.
		/// </summary>
		/// <param name="factor">Fill factor as a float between 0.5 and 1.0</param>
		/// <param name="ramp">Ramp slope factors as an array of floats between 0.0 and 1.0</param>
		/// <param name="delay">Scan query trigger delay as a float in milliseconds</param>
		/// <param name="durations">Segment times as an array of floats in millisconds</param>
		/// <param name="map">Segment durations enable state as an array of boolean values</param>
		public ScanProfileParameters(float factor, float[] ramp, float delay, float[] durations, bool[] map) :
			this(factor, ramp, toQuarterMilliseconds(delay), Array.ConvertAll(durations, toQuarterMilliseconds), map)
		{
		}
	}
}
