/*
 * Converts a brightness from -100 to 100, given directly or read from the XML parameter
 * Brightness, into one call to the inherited SetImgAdjustmentLUT, with 100, 0 and 0xffff as its
 * first three arguments.
 */
namespace SolriDor.Filters
{
    using System;
    using System.Xml;

    public class BrightnessAdjustmentFilter : IntensityFilter
    {
        public const short brightnessMax = 100;
        public const short brightnessMin = -100;
        public const string XmlFilterName = "Brightness";
        public short brightness;

        public BrightnessAdjustmentFilter(short brightness, bool useWhiteReference)
        {
            this.brightness = brightness;
            if ((-100 > brightness) || (brightness > 100))
            {
                throw new ArgumentOutOfRangeException("brightness", brightness, string.Format("Must be between {0} and {1}", -100, 100));
            }
            // The magnitude scales to 0x1fffe*|brightness|/200 with integer division. A brightness
            // of 50 gives 32767 and raises the fourth argument; -50 lowers the fifth argument to
            // 65535 - 32767 = 32768.
            if (brightness < 0)
            {
                base.SetImgAdjustmentLUT(100, 0, 0xffff, 0, (ushort) (0xffff - ((uint) (0x1fffe * Math.Abs(brightness)) / 200L)), useWhiteReference);
            }
            else
            {
                base.SetImgAdjustmentLUT(100, 0, 0xffff, (ushort) ((uint) (0x1fffe * brightness) / 200L), 0xffff, useWhiteReference);
            }
        }

        public BrightnessAdjustmentFilter(XmlNodeReader reader) : this((short) BaseFilter.getXmlParameter(reader, "Brightness", "Brightness", 0.0M), true)
        {
        }
    }
}
