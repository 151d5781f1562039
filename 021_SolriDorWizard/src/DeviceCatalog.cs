using System;
using System.Text;
using SolriDor.Common;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SolriDor.Wizard
{
    public class DeviceCatalog
    {
        #region Data Members
        private static XmlDocument _deviceCatalogXML;

        /// <summary>
        /// Property for returning the device catalog XML. 
        /// This XML contains data about which object to create an instance of given a device description.
        /// </summary>
        protected static XmlDocument DeviceCatalogXML
        {
            get
            {
                return _deviceCatalogXML;
            }
        }
        #endregion Data Members

        #region Constructors

        static DeviceCatalog()
        {
            string DEVICE_CATALOG_RESOURCE = "SolriDor.Wizard.DeviceCatalog.xml";

            _deviceCatalogXML = new XmlDocument();
            // The resource name must match the assembly's default namespace plus file name, or the
            // stream is null and the type initializer fails on first use.
            StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(DEVICE_CATALOG_RESOURCE));
            string catalog = sr.ReadToEnd();

            // The catalog is parsed once per AppDomain and shared by every instance.
            _deviceCatalogXML.LoadXml(catalog);
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Given the class of a driver, return the qualfied type of the driver.
        /// </summary>
        /// <param name="className">The class of the driver</param>
        /// <returns></returns>
        public static System.Type GetQualifiedType(string className)
        {
            System.Type rValue;
            switch (className)
            {
                case "500":
                    rValue = DriverType("SolriDor.Product500.Product500Device");
                    break;
                case "600":
                    rValue = DriverType("SolriDor.Product600.Product600Device");
                    break;
                case "PAN":
                    rValue = DriverType("SolriDor.ProductPAN.ProductPANDevice");
                    break;
                case "630":
                    rValue = DriverType("SolriDor.Product630.Product630Device");
                    break;
                default:
                    // The TWAIN entry is matched against a localized resource string rather than a
                    // literal, so it follows the string returned by Rules.
                    if (className == Rules.GetString("TWAIN_SELECT_DEVICE"))
                        rValue = DriverType("SolriDor.ProductTwain.TwainDevice");
                    else
                        rValue = null;
                    break;
            }

            return rValue;

        }

        /// <summary>
        /// The drivers are named, as in the SolriDor library's catalog: a class that is not in
        /// the driver assembly gives null, like an unknown family.
        /// </summary>
        private static System.Type DriverType(string fullName)
        {
            return typeof(DeviceBase).Assembly.GetType(fullName, false);
        }

        /// <summary>
        /// Index into the collection by position.
        /// </summary>
        public DeviceBase this[int i]
        {
            get
            {
                string DEVICE_NODE = "/Devices/Device";

                XmlNodeList nodes = _deviceCatalogXML.SelectNodes(DEVICE_NODE);
                // Each call re-runs the XPath query and builds a new device object, so repeated
                // indexing never returns the same instance. An index outside 0..Length-1 fails on
                // the node lookup.
                XmlNode node = nodes[i];

                // The "Product" attribute is both the family code passed to the factory and the
                // value stored on the device; the same code must be a case in GetQualifiedType.
                DeviceBase device = DeviceBase.CreateInstanceByFamily(XmlManager.GetAttributeValue(node, "Product"), null, new DeviceBase.GetQualifiedType(GetQualifiedType));
                device.Product = XmlManager.GetAttributeValue(node, "Product");
                device.ProductSystem = XmlManager.GetAttributeValue(node, "System");
                device.Description = XmlManager.GetAttributeValue(node, "Description");

                return device;
            }
        }

        /// <summary>
        /// The length of the collection.
        /// </summary>
        public int Length
        {
            get
            {
                // Re-queried on every read, so Length stays consistent with the indexer.
                string DEVICE_NODE = "/Devices/Device";

                XmlNodeList nodes = _deviceCatalogXML.SelectNodes(DEVICE_NODE);
                return nodes.Count;
            }
        }

        #endregion Methods
    }
}
