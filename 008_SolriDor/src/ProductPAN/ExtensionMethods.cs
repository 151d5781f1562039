/*
 * Writes values into one space-delimited text line and reads them back in the same order, with a
 * few small conversions besides. Each SetNextValue call appends one field to the ref output
 * string. Each GetNextValue call removes and parses the leading field of the ref input string, so
 * a reader must call the overloads in the order the writer used. The extended receiver is never
 * read; it only selects the overload for the field's type.
 */
using System;

namespace SolriDor.ProductPAN
{
	/// <summary>
	/// Extension method definitions for primary value types 
	/// </summary>
	public static class ExtensionMethods
	{
		#region String encoding
		private const string Delimiter = " ";
		/// <summary>
		/// Adds no delimiter when output is null or empty, so writing 5 and then 3 yields "5 3"
		/// with no leading space.
		/// </summary>
		private static void SetValue(string value, ref string output)
		{
			if (String.IsNullOrEmpty(output))
				output = String.Empty;
			else
				output += ExtensionMethods.Delimiter;
			output += value;
		}
		// Stands for an empty text, which would otherwise leave no field of its own. A text's
		// '%' and spaces are sent as "%25" and "%20", so no text is sent as a lone '%'.
		private const string EmptyString = "%";
		/// <summary>
		/// For "Idle 5 3" this returns "Idle" and leaves "5 3". For a last field "3" it leaves an
		/// empty string, so a further call throws.
		/// </summary>
		private static string GetValue(ref string input)
		{
			if (String.IsNullOrEmpty(input))
				throw new ArgumentOutOfRangeException();
			int index;
			if ((index = input.IndexOf(ExtensionMethods.Delimiter)) == -1)
				index = input.Length;
			string result = input.Substring(0, index);
			if (index < input.Length)
				input = input.Substring(index + 1);
			else
				input = String.Empty;
			return result;
		}

		internal static void SetNextValue(this string type, StmDeviceComponentStatus value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, XRayCalibrationStatus value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, bool value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, byte value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, short value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, ushort value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, int value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString(), ref output);
		}
		internal static void SetNextValue(this string type, float value, ref string output)
		{
			// The "R" round-trip format keeps enough digits for Single.Parse to restore the same
			// float.
			ExtensionMethods.SetValue(value.ToString("R"), ref output);
		}
		internal static void SetNextValue(this string type, double value, ref string output)
		{
			ExtensionMethods.SetValue(value.ToString("R"), ref output);
		}
		internal static void SetNextValue(this string type, string value, ref string output)
		{
			// Escapes '%' before spaces, so "50% a" becomes "50%25%20a" and the '%' added for the
			// space is not escaped again.
			if (String.IsNullOrEmpty(value))
				value = ExtensionMethods.EmptyString;
			else
				value = value.Replace("%", "%25").Replace(ExtensionMethods.Delimiter, "%20");
			ExtensionMethods.SetValue(value, ref output);
		}
		internal static void SetNextValue(this string type, DateTime value, ref string output)
		{
			// Note: "O" (or "o") format yields roundtrip friendly string!
			ExtensionMethods.SetValue(value.ToString("O"), ref output);
		}

		internal static StmDeviceComponentStatus GetNextValue(this StmDeviceComponentStatus type, ref string input)
		{
			// The false argument makes the name match case-sensitive.
			return (StmDeviceComponentStatus)Enum.Parse(typeof(StmDeviceComponentStatus), ExtensionMethods.GetValue(ref input), false);
		}
		internal static XRayCalibrationStatus GetNextValue(this XRayCalibrationStatus type, ref string input)
		{
			return (XRayCalibrationStatus)Enum.Parse(typeof(XRayCalibrationStatus), ExtensionMethods.GetValue(ref input), false);
		}
		internal static bool GetNextValue(this bool type, ref string input)
		{
			// The field is taken out of input before it is parsed, so a parse exception still
			// leaves input past the bad field.
			return Boolean.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static byte GetNextValue(this byte type, ref string input)
		{
			return Byte.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static short GetNextValue(this short type, ref string input)
		{
			return Int16.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static ushort GetNextValue(this ushort type, ref string input)
		{
			return UInt16.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static int GetNextValue(this int type, ref string input)
		{
			return Int32.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static float GetNextValue(this float type, ref string input)
		{
			return Single.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static double GetNextValue(this double type, ref string input)
		{
			return Double.Parse(ExtensionMethods.GetValue(ref input));
		}
		internal static string GetNextValue(this string type, ref string input)
		{
			string value = ExtensionMethods.GetValue(ref input);
			// Undoes the escapes in reverse order: an encoded "%2520" contains no "%20", so it
			// survives the first replace and then becomes the literal text "%20".
			if (value == ExtensionMethods.EmptyString)
				value = String.Empty;
			else
				value = value.Replace("%20", ExtensionMethods.Delimiter).Replace("%25", "%");
			return value;
		}
		internal static DateTime GetNextValue(this DateTime type, ref string input)
		{
			// Note: "O" (or "o") format yields roundtrip friendly string!
			return DateTime.Parse(ExtensionMethods.GetValue(ref input));
		}
		#endregion

		public static bool ToBoolean(this StmDeviceComponentStatus value)
		{
			// No and Off map to false, Yes and On map to true, and any other value falls through
			// to false.
			switch (value)
			{
				case StmDeviceComponentStatus.No: return false;
				case StmDeviceComponentStatus.Yes: return true;
				case StmDeviceComponentStatus.Off: return false;
				case StmDeviceComponentStatus.On: return true;
			}
			return false;
		}

		public static byte MajorNibble(this byte value)
		{
			// For 0xA7 the upper four bits give 0x0A, and MinorNibble masks the lower four to give
			// 0x07.
			return (byte)(value >> 4);
		}
		public static byte MinorNibble(this byte value)
		{
			return (byte)(value & 0xf);
		}
	}
}
