/*
 * Maps settings to INI keys by reflection and type converters. For a property, ReadPropertyValue
 * tries the stored text, then the SettingDefaultAttribute text, then the type's empty value.
 * WritePropertyValue turns the value back into text in the same section. Per-device values live
 * under the device name as key in the Jpeg and AlternateButton sections, and in a
 * "Filter_"-prefixed section per device with one key per FilterSettings property. Conversions use
 * the invariant culture, so the text does not depend on the machine's locale. All writes change
 * only the given IniData.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using IniParser.Model;

namespace Agent.Common
{
    /// <summary>
    /// Reads and writes typed settings in INI data. A setting property names its section and
    /// default with SettingSectionAttribute and SettingDefaultAttribute; per-device settings are
    /// kept in their own sections keyed by device name.
    /// </summary>
    public static class SettingsUtility
    {
        /// <summary>
        /// Used when a property has no SettingSectionAttribute.
        /// </summary>
        public const string DefaultSection = "General";
        public const string JpegSection = "Jpeg";
        public const string AlternateSection = "AlternateButton";
        /// <summary>
        /// Example: device "Sensor A" gets section "Filter_Sensor A", with keys such as GammaAmount
        /// and ApplyGamma.
        /// </summary>
        public const string FilterSectionPrefix = "Filter_";

        /// <summary>
        /// The property's value from the INI data, else its declared default, converted to the
        /// property's type.
        /// </summary>
        public static object ReadPropertyValue(IniData iniData, string propertyName, Type type)
        {
            // Throws ArgumentException when the type has no such property, static or instance,
            // public or not.
            var property = GetProperty(propertyName, type);
            var section = property.GetCustomAttribute<SettingSectionAttribute>()?.Section ?? DefaultSection;
            var defaultText = property.GetCustomAttribute<SettingDefaultAttribute>()?.Value;
            var text = ReadText(iniData, section, propertyName);

            // Stored text wins only if it converts; "abc" for an int setting falls through to the
            // declared default.
            if (text != null && TryConvert(text, property.PropertyType, out var value))
            {
                return value;
            }

            if (defaultText != null && TryConvert(defaultText, property.PropertyType, out var defaultValue))
            {
                return defaultValue;
            }

            // Last resort: "" for strings, the all-zero value for value types (0, false), null for
            // other reference types.
            return property.PropertyType == typeof(string)
                ? string.Empty
                : property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
        }

        public static void WritePropertyValue(IniData iniData, string propertyName, Type type, object value)
        {
            var property = GetProperty(propertyName, type);
            var section = property.GetCustomAttribute<SettingSectionAttribute>()?.Section ?? DefaultSection;
            WriteText(iniData, section, propertyName, ToText(value, property.PropertyType));
        }

        public static bool ReadJpegSetting(IniData iniData, string deviceName)
        {
            // A missing section or key, or text bool.TryParse rejects, reads as false.
            return ReadBool(iniData, JpegSection, deviceName, false);
        }

        public static void WriteJpegSetting(IniData iniData, string deviceName, bool value)
        {
            // bool.ToString gives "True" or "False", which ReadBool parses back.
            WriteText(iniData, JpegSection, deviceName, value.ToString());
        }

        public static bool ReadAlternateSetting(IniData iniData, string deviceName, bool defaultValue)
        {
            return ReadBool(iniData, AlternateSection, deviceName, defaultValue);
        }

        public static void WriteAlternateSetting(IniData iniData, string deviceName, bool value)
        {
            WriteText(iniData, AlternateSection, deviceName, value.ToString());
        }

        /// <summary>
        /// A device's filters; missing or unreadable values keep FilterSettings' defaults.
        /// </summary>
        public static FilterSettings ReadFilterSettings(IniData iniData, string deviceName)
        {
            var settings = new FilterSettings();
            var section = FilterSectionPrefix + deviceName;
            // Every public property of FilterSettings is read, with its name as the key.
            foreach (var property in typeof(FilterSettings).GetProperties())
            {
                var text = ReadText(iniData, section, property.Name);
                if (text != null && TryConvert(text, property.PropertyType, out var value))
                {
                    // Only converted values replace the initializer, so "x" for PreMedianRadius
                    // leaves 3.
                    property.SetValue(settings, value);
                }
            }

            return settings;
        }

        public static void WriteFilterSettings(IniData iniData, string deviceName, FilterSettings filterSettings)
        {
            var section = FilterSectionPrefix + deviceName;
            foreach (var property in typeof(FilterSettings).GetProperties())
            {
                WriteText(iniData, section, property.Name, ToText(property.GetValue(filterSettings), property.PropertyType));
            }
        }

        private static PropertyInfo GetProperty(string propertyName, Type type)
        {
            return type.GetProperty(propertyName,
                       BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                   ?? throw new ArgumentException($"{type.Name} has no setting named {propertyName}.", nameof(propertyName));
        }

        private static bool ReadBool(IniData iniData, string section, string key, bool defaultValue)
        {
            var text = ReadText(iniData, section, key);
            return text != null && bool.TryParse(text, out var value) ? value : defaultValue;
        }

        private static string ReadText(IniData iniData, string section, string key)
        {
            // Null data, an empty key or a missing section all count as absent, so callers fall
            // back to defaults.
            if (iniData == null || string.IsNullOrEmpty(key) || !iniData.Sections.ContainsSection(section))
            {
                return null;
            }

            var keys = iniData.Sections[section];
            return keys.ContainsKey(key) ? keys[key] : null;
        }

        private static void WriteText(IniData iniData, string section, string key, string text)
        {
            // Creates the section and key when needed and overwrites an existing value.
            if (!iniData.Sections.ContainsSection(section))
            {
                iniData.Sections.AddSection(section);
            }

            var keys = iniData.Sections[section];
            if (!keys.ContainsKey(key))
            {
                keys.AddKey(key);
            }

            keys[key] = text;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            try
            {
                // Strings are returned untrimmed; other types are trimmed and parsed with the
                // invariant culture, so " 42 " gives 42 and "1,5" fails for an int.
                value = type == typeof(string)
                    ? text
                    : TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text.Trim());
                // A null result counts as a failure for a value type, letting the caller try its
                // next fallback.
                return value != null || !type.IsValueType;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        private static string ToText(object value, Type type)
        {
            // Null becomes "", which reads back as "" for strings but fails to convert for value
            // types, so those return their default.
            if (value == null)
            {
                return string.Empty;
            }

            // Non-strings go through the same converter and culture that TryConvert uses, so the
            // written text reads back as the same value.
            return value as string ?? TypeDescriptor.GetConverter(type).ConvertToString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
