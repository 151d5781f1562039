using Agent.Common;
using IniParser.Model;
using Xunit;

namespace Agent.Tests
{
    public class SettingsUtilityTests
    {
        [SettingSection("General")]
        [SettingDefault("5")]
        private static int Interval { get; set; }

        [SettingSection("General")]
        private static string Name { get; set; }

        /// <summary>
        /// A setting reads its INI value, else its default (also when the value does not parse),
        /// and a written value is read back; without a default a string is empty, never null.
        /// </summary>
        [Fact]
        public void ReadFallsBackToTheDefaultAndWriteIsReadBack()
        {
            var iniData = new IniData();
            Assert.Equal(5, SettingsUtility.ReadPropertyValue(iniData, nameof(Interval), typeof(SettingsUtilityTests)));
            Assert.Equal(string.Empty, SettingsUtility.ReadPropertyValue(iniData, nameof(Name), typeof(SettingsUtilityTests)));

            iniData.Sections.AddSection("General");
            iniData["General"]["Interval"] = "soon";
            Assert.Equal(5, SettingsUtility.ReadPropertyValue(iniData, nameof(Interval), typeof(SettingsUtilityTests)));

            SettingsUtility.WritePropertyValue(iniData, nameof(Interval), typeof(SettingsUtilityTests), 12);
            Assert.Equal("12", iniData["General"]["Interval"]);
            Assert.Equal(12, SettingsUtility.ReadPropertyValue(iniData, nameof(Interval), typeof(SettingsUtilityTests)));
        }

        /// <summary>
        /// Per-device filters keep their own section; a device without one gets the defaults.
        /// </summary>
        [Fact]
        public void FilterSettingsArePerDevice()
        {
            var iniData = new IniData();
            SettingsUtility.WriteFilterSettings(iniData, "ScanX", new FilterSettings { ApplyGamma = true, GammaAmount = 150 });

            var scanX = SettingsUtility.ReadFilterSettings(iniData, "ScanX");
            var other = SettingsUtility.ReadFilterSettings(iniData, "VistaScan");

            Assert.True(scanX.ApplyGamma);
            Assert.Equal(150, scanX.GammaAmount);
            Assert.False(other.ApplyGamma);
            Assert.Equal(100, other.GammaAmount);
        }
    }
}
