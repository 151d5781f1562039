using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SolriDor.Common;
using SolriDor.Filters;

namespace SolriDor.Product600
{
    /// <summary>
    /// The 600 USB sensor. It runs on the 630's driver and vendor SDK; what differs is its sensor
    /// record (serial number, type) and its offset calibration files, which the sensors dialog
    /// lists as "&lt;serial number&gt; Offset Image.*" in the 600 sensors folder.
    /// </summary>
    public class Product600Device : Product630.Product630Device
    {
        public Product600Device()
        {
            Product = "600";
            DeviceSensor = new UnknownDeviceSensor();
        }

        public Product600Device(string filepath) : base(filepath)
        {
            Product = "600";
            DeviceSensor = new UnknownDeviceSensor();
        }

        /// <summary>
        /// The serial number of the plugged sensor, 12 characters as the offset files name it.
        /// </summary>
        public string GetSensorSerialNumber()
        {
            DeviceSensor.SerialNumber = DeviceInfo.SensorSerialNum;
            return DeviceSensor.SerialNumber;
        }

        public uint GetSensorType()
        {
            return Driver == null ? 0u : (uint)Driver.vSensorType;
        }

        /// <summary>
        /// Hands the sensor's offset image to the driver; without one the device reports that
        /// its calibration file is missing.
        /// </summary>
        protected override bool LoadSensorCalFile()
        {
            if (DeviceInfo.CalBypass)
                return true;
            string serialNumber = GetSensorSerialNumber();
            if (Driver == null || !Directory.Exists(Rules.MelraviaSensors600Directory))
                return false;
            foreach (string file in Directory.GetFiles(Rules.MelraviaSensors600Directory, serialNumber + " Offset Image.*"))
            {
                unsafe
                {
                    fixed (byte* path = Encoding.ASCII.GetBytes(file + "\0"))
                    {
                        return Driver.LoadCorrectionImageFile((sbyte*)path);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The wizard saves a new 600 before any file exists: one is made with the attributes the
        /// save writes back, then the device's own save fills it.
        /// </summary>
        public override void ConfigurationSave(string name, string description)
        {
            string filePath = ConfigurationFilePath + name + ".xml";
            if (!File.Exists(filePath))
            {
                Directory.CreateDirectory(ConfigurationFilePath);
                XmlDocument doc = XmlManager.CreateXmlDocument();
                XmlNode device = doc.AppendChild(doc.CreateElement("Configuration")).AppendChild(doc.CreateElement("Device"));
                foreach (string attribute in new[] { "Name", "Family", "Description", "Manufacture", "XRayTimeout", "Resolution" })
                {
                    device.AppendChild(doc.CreateElement("Attribute")).Attributes.Append(doc.CreateAttribute(attribute));
                }
                doc.Save(filePath);
            }
            base.ConfigurationSave(name, description);
        }

        /// <summary>
        /// Shows the sensors dialog under deviceLock, as the 630 shows its settings dialog: the
        /// heartbeat waits until it closes, so its missing-calibration status opens no second one.
        /// An offset file added there is loaded before the heartbeat runs again, whose next status
        /// is then Opened rather than the missing calibration it found at the start of its tick.
        /// </summary>
        public override CommandResult DeviceConfigureSensors(object owner)
        {
            lock (deviceLock)
            {
                ConfigureSensorsDialog dialog = new ConfigureSensorsDialog(this);
                if (owner is IWin32Window)
                    dialog.ShowDialog((IWin32Window)owner);
                else
                    dialog.ShowDialog();
                if (Status == DeviceStatusType.MissingSensorCalFile && LoadSensorCalFile())
                    Status = DeviceStatusType.Opened;
            }
            return CommandResult.Success;
        }
    }
}
