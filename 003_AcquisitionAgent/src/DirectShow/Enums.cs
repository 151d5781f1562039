/*
 * Holds a camera's video processing amplifier values, each an int level paired with an auto flag.
 * These convert to and from one comma-separated string. The struct compares field by field. Its
 * TypeConverter writes all twenty values in a fixed order that ConvertFrom reads back by position,
 * so the two methods have to keep the same order. An empty string converts to Empty, whose fields
 * are all zero or false.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Acquisition_Agent.DirectShow;

/// <summary>
/// The attribute makes TypeDescriptor.GetConverter return the string converter below for this
/// struct.
/// </summary>
[TypeConverter(typeof(VideoProcAmpPropertiesConverter))]
public struct VideoProcAmpProperties
{
    public int Brightness;
    public bool BrightnessAuto;
    public int Contrast;
    public bool ContrastAuto;
    public int Hue;
    public bool HueAuto;
    public int Saturation;
    public bool SaturationAuto;
    public int Sharpness;
    public bool SharpnessAuto;
    public int Gamma;
    public bool GammaAuto;
    public int ColorEnable;
    public bool ColorEnableAuto;
    public int WhiteBalance;
    public bool WhiteBalanceAuto;
    public int BacklightCompensation;
    public bool BacklightCompensationAuto;
    public int Gain;
    public bool GainAuto;

    /// <summary>
    /// Equal to default(VideoProcAmpProperties), since every field is set to its type's default
    /// value; a new instance is built on each access.
    /// </summary>
    public static VideoProcAmpProperties Empty => new()
    {
        Brightness = 0,
        BrightnessAuto = false,
        Contrast = 0,
        ContrastAuto = false,
        Hue = 0,
        HueAuto = false,
        Saturation = 0,
        SaturationAuto = false,
        Sharpness = 0,
        SharpnessAuto = false,
        Gamma = 0,
        GammaAuto = false,
        ColorEnable = 0,
        ColorEnableAuto = false,
        WhiteBalance = 0,
        WhiteBalanceAuto = false,
        BacklightCompensation = 0,
        BacklightCompensationAuto = false,
        Gain = 0,
        GainAuto = false,
    };

    /// <summary>
    /// Compares all twenty fields. A field added to the struct has to be added here too, or values
    /// differing only in that field will compare equal.
    /// </summary>
    public static bool operator ==(VideoProcAmpProperties x, VideoProcAmpProperties y) =>
        x.Brightness == y.Brightness &&
        x.BrightnessAuto == y.BrightnessAuto &&
        x.Contrast == y.Contrast &&
        x.ContrastAuto == y.ContrastAuto &&
        x.Hue == y.Hue &&
        x.HueAuto == y.HueAuto &&
        x.Saturation == y.Saturation &&
        x.SaturationAuto == y.SaturationAuto &&
        x.Sharpness == y.Sharpness &&
        x.SharpnessAuto == y.SharpnessAuto &&
        x.Gamma == y.Gamma &&
        x.GammaAuto == y.GammaAuto &&
        x.ColorEnable == y.ColorEnable &&
        x.ColorEnableAuto == y.ColorEnableAuto &&
        x.WhiteBalance == y.WhiteBalance &&
        x.WhiteBalanceAuto == y.WhiteBalanceAuto &&
        x.BacklightCompensation == y.BacklightCompensation &&
        x.BacklightCompensationAuto == y.BacklightCompensationAuto &&
        x.Gain == y.Gain &&
        x.GainAuto == y.GainAuto;

    public static bool operator !=(VideoProcAmpProperties x, VideoProcAmpProperties y) => !(x == y);

    /// <summary>
    /// Boxed values of any other type, and null, return false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is VideoProcAmpProperties)
        {
            var other = (VideoProcAmpProperties)obj;
            return this == other;
        }

        return false;
    }

    /// <summary>
    /// A constant hash keeps equal values hashing alike, as the field-wise equality requires.
    /// </summary>
    public override int GetHashCode() => 0;
}

public class VideoProcAmpPropertiesConverter : TypeConverter
{
    /// <summary>
    /// Strings are accepted in addition to whatever the base converter handles.
    /// </summary>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string)
                                                                                            ||
                                                                                            base.CanConvertFrom(
                                                                                                context, sourceType);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string stringValue)
        {
            // Null or empty strings give Empty, so a missing value loads as all zeros with every
            // auto flag off.
            if (string.IsNullOrEmpty(stringValue))
            {
                return VideoProcAmpProperties.Empty;
            }

            // Parts are read by position in alphabetical order by property, not the struct's
            // declaration order. Index 0 is BacklightCompensation, 2 is Brightness and 18 is
            // WhiteBalance, each odd index holding the auto flag of the value before it. Fewer
            // than twenty parts throw IndexOutOfRangeException. A malformed number or flag throws
            // FormatException. Parts beyond the twentieth are ignored.
            var stringValues = stringValue.Split(',');

            // Example: a string starting "5,True,128,False" gives BacklightCompensation 5 with
            // auto on and Brightness 128 with auto off.
            return new VideoProcAmpProperties()
            {
                BacklightCompensation = int.Parse(stringValues[0], CultureInfo.InvariantCulture),
                BacklightCompensationAuto = bool.Parse(stringValues[1]),
                Brightness = int.Parse(stringValues[2], CultureInfo.InvariantCulture),
                BrightnessAuto = bool.Parse(stringValues[3]),
                ColorEnable = int.Parse(stringValues[4], CultureInfo.InvariantCulture),
                ColorEnableAuto = bool.Parse(stringValues[5]),
                Contrast = int.Parse(stringValues[6], CultureInfo.InvariantCulture),
                ContrastAuto = bool.Parse(stringValues[7]),
                Gain = int.Parse(stringValues[8], CultureInfo.InvariantCulture),
                GainAuto = bool.Parse(stringValues[9]),
                Gamma = int.Parse(stringValues[10], CultureInfo.InvariantCulture),
                GammaAuto = bool.Parse(stringValues[11]),
                Hue = int.Parse(stringValues[12], CultureInfo.InvariantCulture),
                HueAuto = bool.Parse(stringValues[13]),
                Saturation = int.Parse(stringValues[14], CultureInfo.InvariantCulture),
                SaturationAuto = bool.Parse(stringValues[15]),
                Sharpness = int.Parse(stringValues[16], CultureInfo.InvariantCulture),
                SharpnessAuto = bool.Parse(stringValues[17]),
                WhiteBalance = int.Parse(stringValues[18], CultureInfo.InvariantCulture),
                WhiteBalanceAuto = bool.Parse(stringValues[19]),
            };
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
        destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
        object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            // The cast assumes value is a boxed VideoProcAmpProperties; anything else throws here.
            var p = (VideoProcAmpProperties)value;

            // Booleans are written as "True" or "False", which bool.Parse reads back regardless of
            // case, so a string produced here round-trips through ConvertFrom. Empty converts to
            // "0,False,0,False" and so on rather than to an empty string, and that still reads
            // back as Empty.
            var stringValues = new[]
            {
                p.BacklightCompensation.ToString(CultureInfo.InvariantCulture),
                p.BacklightCompensationAuto.ToString(CultureInfo.InvariantCulture),
                p.Brightness.ToString(CultureInfo.InvariantCulture),
                p.BrightnessAuto.ToString(CultureInfo.InvariantCulture),
                p.ColorEnable.ToString(CultureInfo.InvariantCulture),
                p.ColorEnableAuto.ToString(CultureInfo.InvariantCulture),
                p.Contrast.ToString(CultureInfo.InvariantCulture),
                p.ContrastAuto.ToString(CultureInfo.InvariantCulture),
                p.Gain.ToString(CultureInfo.InvariantCulture),
                p.GainAuto.ToString(CultureInfo.InvariantCulture),
                p.Gamma.ToString(CultureInfo.InvariantCulture),
                p.GammaAuto.ToString(CultureInfo.InvariantCulture),
                p.Hue.ToString(CultureInfo.InvariantCulture),
                p.HueAuto.ToString(CultureInfo.InvariantCulture),
                p.Saturation.ToString(CultureInfo.InvariantCulture),
                p.SaturationAuto.ToString(CultureInfo.InvariantCulture),
                p.Sharpness.ToString(CultureInfo.InvariantCulture),
                p.SharpnessAuto.ToString(CultureInfo.InvariantCulture),
                p.WhiteBalance.ToString(CultureInfo.InvariantCulture),
                p.WhiteBalanceAuto.ToString(CultureInfo.InvariantCulture),
            };

            // Example: Brightness 128 with auto off and every other field at its default gives
            // "0,False,128,False,0,False" and so on, twenty parts in total.
            return string.Join(",", stringValues);
        }

        // Target types other than string go to the base converter.
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
