/*
 * Holds one device's filter switches and amounts; each initializer is the value ReadFilterSettings
 * keeps when the INI has no convertible entry, and WriteFilterSettings writes every property back
 * under its own name.
 */
namespace Agent.Common
{
    /// <summary>
    /// Per-device acquisition filters, stored in the INI by SettingsUtility.
    /// </summary>
    public class FilterSettings
    {
        public bool ApplyGamma { get; set; }

        public int GammaAmount { get; set; } = 100;

        public bool ApplyPreMedian { get; set; }

        public int PreMedianRadius { get; set; } = 3;

        public bool ApplyUnsharpMask { get; set; }

        public int UnsharpMaskRadius { get; set; } = 15;

        public int UnsharpMaskAmount { get; set; } = 20;

        public bool ApplyPostMedian { get; set; }

        public int PostMedianRadius { get; set; } = 3;
    }
}
