/*
 * Holds device, status and image details as read-only text for a property grid. Attributes place
 * each property in a numbered category and give it a rank inside that category. The PropertySorter
 * type converter is attached to the class to apply that ranking. The constructor runs Reset, so
 * every property starts as an empty string rather than null, and Reset can be called again to
 * clear them all.
 */
using System.ComponentModel;
using SolriDor.Common;

namespace Melravia.Sample.Net
{
    /// <summary>
    /// Categories are prefixed "1-" to "4-" because the property grid sorts category names
    /// alphabetically, and the prefixes make that sort follow the intended sequence.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    [DefaultProperty("Name")]
    public class PIEBaseProperties
    {
        /// <summary>
        /// ReadOnly(true) only stops editing in the grid. The setters stay public, so code can
        /// still fill in the values.
        /// </summary>
        [PropertyOrder(1)]
        [Category("1-Device Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Name")]
        public string Name { get; set; }

        [PropertyOrder(2)]
        [Category("1-Device Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Description")]
        public string Description { get; set; }

        [PropertyOrder(3)]
        [Category("1-Device Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Manufacturer")]
        public string Manufacturer { get; set; }

        [PropertyOrder(4)]
        [Category("1-Device Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Serial Number")]
        public string SerialNumber { get; set; }

        [PropertyOrder(5)]
        [Category("1-Device Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Sensor Type")]
        public string SensorType { get; set; }

        /// <summary>
        /// PropertyOrder numbering starts again at 1 in each category, so ranks only order
        /// properties within the same category.
        /// </summary>
        [PropertyOrder(1)]
        [Category("2-Device Status")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Status")]
        public string Status { get; set; }

        [PropertyOrder(1)]
        [Category("3-Image Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Image Type")]
        public string ImageType { get; set; }

        /// <summary>
        /// Numeric values such as bit depth and dimensions are kept as strings, so the grid shows
        /// them exactly as assigned and does no parsing or validation.
        /// </summary>
        [PropertyOrder(2)]
        [Category("3-Image Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Bits per pixel")]
        public string BitsPerPixel { get; set; }

        [PropertyOrder(3)]
        [Category("3-Image Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Image Width")]
        public string ImageWidth { get; set; }


        [PropertyOrder(4)]
        [Category("3-Image Properties")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Image Height")]
        public string ImageHeight { get; set; }


        [PropertyOrder(1)]
        [Category("4-Image Attributes ( PAN Only )")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Selected Acquisition Projection Type")]
        public string ProjectionType { get; set; }

        [PropertyOrder(2)]
        [Category("4-Image Attributes ( PAN Only )")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Selected Acquisition Voltage (kV)")]
        public string Voltage { get; set; }

        /// <summary>
        /// Units appear only in the descriptions (kV for voltage, mA for current). The stored text
        /// carries no unit unless the caller includes it.
        /// </summary>
        [PropertyOrder(3)]
        [Category("4-Image Attributes ( PAN Only )")]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(true)]
        [Description("Selected Acquisition Current (mA)")]
        public string Current { get; set; }

        /// <summary>
        /// Calling Reset here means a new instance never shows null values in the grid.
        /// </summary>
        public PIEBaseProperties()
        {
            Reset();
        }

        /// <summary>
        /// Sets all thirteen properties back to empty strings, so one instance can be cleared and
        /// reused without recreating it.
        /// </summary>
        public void Reset()
        {
            Name = string.Empty;
            Description = string.Empty;
            Manufacturer = string.Empty;
            SerialNumber = string.Empty;
            Status = string.Empty;
            SensorType = string.Empty;
            ImageWidth = string.Empty;
            ImageHeight = string.Empty;
            ImageType = string.Empty;
            BitsPerPixel = string.Empty;
            ProjectionType = string.Empty;
            Voltage = string.Empty;
            Current = string.Empty;
        }
    }
}
