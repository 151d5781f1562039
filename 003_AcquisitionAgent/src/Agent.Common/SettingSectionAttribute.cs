using System;

namespace Agent.Common
{
    /// <summary>
    /// The INI section a setting property is stored in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingSectionAttribute : Attribute
    {
        public SettingSectionAttribute(string section)
        {
            Section = section;
        }

        public string Section { get; }
    }

    /// <summary>
    /// The value, as INI text, a setting property has when the INI data holds none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingDefaultAttribute : Attribute
    {
        public SettingDefaultAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
