/*
 * Holds a device's descriptive and network settings as plain string and integer properties for
 * display in a property grid. The attributes on each property shape that display: Category groups
 * them under two numbered headings, ReadOnly blocks editing in the grid, and PropertyOrder values
 * are paired with the PropertySorter type converter. Nothing is validated or derived; each
 * property only reads or writes its own backing field.
 */
using System;
using System.ComponentModel;
using System.Linq;

using SolriDor.Common;
namespace MelraviaInterfaceExample
{
    /// <summary>
    /// DefaultProperty makes Description the property a grid selects first when an instance is
    /// shown.
    /// </summary>
    [DefaultProperty("Description")]
    [TypeConverter(typeof(PropertySorter))]
    public class pieBase
    {
        /// <summary>
        /// Does nothing, so every field keeps its initializer below.
        /// </summary>
        public pieBase()
        {
        }

        /// <summary>
        /// String fields start as empty text, so getters return "" rather than null until set; the
        /// setters accept any value, null included.
        /// </summary>
        private string configurationFilePath = "";
        private string description = "";
        private string name = "";
        private string manufacturer = "";
        private string status = "";
        private string serialNumber = "";
        private string hostID = "";
        private string hostIP = "";
        private string netMask = "";
        private string gateway = "";
        /// <summary>
        /// Starts at 0 and has no unit stated anywhere in this class.
        /// </summary>
        private int xrayTimeout;
        private string hardwareVersion = "";
        private string firmwareVersion = "";

        #region properties

        /// <summary>
        /// ReadOnly(true) only stops editing through the grid; the public setter still lets code
        /// assign the value. RefreshProperties.All asks the grid to re-query every property after
        /// this one changes.
        /// </summary>
        [Category("1-Device Properties")]
        [Description("Configuration File Path")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string ConfigurationFilePath
        {
            get { return configurationFilePath; }
            set { configurationFilePath = value; }
        }

        /// <summary>
        /// All six properties in the first category share PropertyOrder(1), so the order value does
        /// not separate them from one another.
        /// </summary>
        [Category("1-Device Properties")]
        [Description("Description")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [Category("1-Device Properties")]
        [Description("Name")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [Category("1-Device Properties")]
        [Description("Manufacturer")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        [Category("1-Device Properties")]
        [Description("Status")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        [Category("1-Device Properties")]
        [Description("Serial Number")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        /// <summary>
        /// In this second category the PropertyOrder values run from 1 to 7 in declaration order,
        /// unlike the first category.
        /// </summary>
        [Category("2-Device Parameters")]
        [Description("HostID")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        [RefreshProperties(RefreshProperties.All)]
        public string HostID
        {
            get { return hostID; }
            set { hostID = value; }
        }

        [Category("2-Device Parameters")]
        [Description("HostIP")]
        [ReadOnly(true)]
        [PropertyOrder(2)]
        [RefreshProperties(RefreshProperties.All)]
        public string HostIP
        {
            // Network values are kept as raw strings with no parsing, so a malformed address is
            // stored and shown exactly as given.
            get { return hostIP; }
            set { hostIP = value; }
        }

        [Category("2-Device Parameters")]
        [Description("Network Mask")]
        [ReadOnly(true)]
        [PropertyOrder(3)]
        [RefreshProperties(RefreshProperties.All)]
        public string NetMask
        {
            get { return netMask; }
            set { netMask = value; }
        }

        [Category("2-Device Parameters")]
        [Description("Gateway")]
        [ReadOnly(true)]
        [PropertyOrder(4)]
        [RefreshProperties(RefreshProperties.All)]
        public string Gateway
        {
            get { return gateway; }
            set { gateway = value; }
        }

        [Category("2-Device Parameters")]
        [Description("X-Ray Timeout")]
        [ReadOnly(true)]
        [PropertyOrder(5)]
        [RefreshProperties(RefreshProperties.All)]
        public int XRayTimeOut
        {
            // Any int is accepted, including zero and negative values.
            get { return xrayTimeout; }
            set { xrayTimeout = value; }
        }

        [Category("2-Device Parameters")]
        [Description("Hardware Version")]
        [ReadOnly(true)]
        [PropertyOrder(6)]
        [RefreshProperties(RefreshProperties.All)]
        public string HardwareVersion
        {
            get { return hardwareVersion; }
            set { hardwareVersion = value; }
        }

        [Category("2-Device Parameters")]
        [Description("Firmware Version")]
        [ReadOnly(true)]
        [PropertyOrder(7)]
        [RefreshProperties(RefreshProperties.All)]
        public string FirmwareVersion
        {
            // Like the other version string, this is stored as given, with no format imposed.
            get { return firmwareVersion; }
            set { firmwareVersion = value; }
        }
        #endregion


    }

}
