using System;
using System.IO;
using System.Text;
using System.Xml;
using SolriDor.Common;

namespace SolriDor
{
    #region DeviceCatalog class

    /// <summary>
    /// The class that manages the Catalog.
    /// </summary>
    public class DeviceCatalog
    {
        /// <summary>
        /// Runs once before first use of the type; if the embedded resource is missing or its XML
        /// is malformed, the exception surfaces as a TypeInitializationException and the class
        /// stays unusable.
        /// </summary>
        static DeviceCatalog ()
        {
            // Get the Device catalog...
            string resource = "SolriDor.DeviceCatalog.xml";
            _deviceCatalogXML = new XmlDocument();
            StreamReader streamReader = new StreamReader (System.Reflection.Assembly.GetExecutingAssembly ().GetManifestResourceStream(resource));
            _deviceCatalogXML.LoadXml (streamReader.ReadToEnd ());
        }

        private static XmlDocument _deviceCatalogXML;
        protected static XmlDocument DeviceCatalogXML { get { return _deviceCatalogXML; } }


        /// <summary>
        /// Gets the qualified type of a device object.
        /// </summary>
        /// <param name="className">
        /// The product family name, for example 500 or PAN.
        /// </param>
        /// <returns>The device type, or null if the family is unknown.</returns>
        public static Type GetQualifiedType (string className)
        {
            // The fixed family codes are matched before the TWAIN check, so a TWAIN name that
            // equals one of them would resolve to that family instead.
            switch (className)
            {
            case "500":
                return DriverType ("SolriDor.Product500.Product500Device");
            case "600":
                return DriverType ("SolriDor.Product600.Product600Device");
            case "PAN":
                return DriverType ("SolriDor.ProductPAN.ProductPANDevice");
            case "630":
                return DriverType ("SolriDor.Product630.Product630Device");
            case "700":
                return DriverType ("SolriDor.Product700.Product700Device");
            case "800":
                return DriverType ("SolriDor.Product800.Product800Device");
            default:
                // The TWAIN name is looked up through Rules rather than written as a literal, so
                // it matches whatever that string table holds.
                if (className == Rules.GetString ("TWAIN_SELECT_DEVICE"))
                {
                    return DriverType ("SolriDor.ProductTwain.TwainDevice");
                }
                break;
            }
            // Unknown families, including null, return null rather than throwing; callers must
            // check.
            return null;
        }

        /// <summary>
        /// The drivers are named rather than referenced, so this assembly builds without them: a
        /// driver class that is not in this assembly gives null, like an unknown family. The
        /// 700, 800 and TWAIN classes exist nowhere, so those families always give null.
        /// </summary>
        private static Type DriverType (string fullName)
        {
            return typeof (DeviceCatalog).Assembly.GetType (fullName, false);
        }

        public DeviceBase this[int i]
        {
            get
            {
                string xpath = "/Devices/Device";
                XmlNodeList xNodes = _deviceCatalogXML.SelectNodes (xpath);

                // Out-of-range indexes give a null node here rather than an exception, so valid
                // indexes run from 0 to Length - 1.
                XmlNode xNode = xNodes[i];

                // The catalog's Product attribute is used as the family code passed to
                // GetQualifiedType.
                DeviceBase device = DeviceBase.CreateInstanceByFamily (XmlManager.GetAttributeValue (xNode, "Product"),
                                                                       null,
                                                                       new DeviceBase.GetQualifiedType (GetQualifiedType));
                device.Product = XmlManager.GetAttributeValue (xNode, "Product");
                device.ProductSystem = XmlManager.GetAttributeValue (xNode, "System");
                device.Description = XmlManager.GetAttributeValue (xNode, "Description");
                
                return device;
            }
        }

        /// <summary>
        /// Re-queries the document on every call, so cache the value in loops.
        /// </summary>
        public int Length
        {
            get
            {
                string xpath = "/Devices/Device";
                XmlNodeList xNodes = _deviceCatalogXML.SelectNodes (xpath);

                return xNodes.Count;
            }
        }
    }
    #endregion

    #region Error handling

    /// <summary>
    /// Success is zero and every failure is negative, so callers can test for a result below zero.
    /// </summary>
    public enum MelraviaLibraryErrorCode
    {
        Success = 0,
        GeneralFailure = -10,
        NoDevicesPresent = -105,
        DeviceInitFailed = -110,
        DeviceNotOpen = -120,
        AddDeviceFailed = -300,
        AddNewDeviceFailed = -305,
        AddExistingDeviceFailed = -310,
        DeviceSetResolutionFailed = -320,
        DeviceSetSaturationFailed = -330,
        DeviceOpenFailed = -340,
        DeviceStatusFailed = -350,
        DeviceNotFound = -360,
        CommandNotSupported = -370,

        // Names used by the sample (009), the Win32 wrapper (020) and the TWAIN client (022).
        SUCCESS = Success,
        PLERR_NONE = Success,
        INITIALIZATION_ERROR = DeviceInitFailed,
        DEVICE_DLL_NOT_FOUND = DeviceNotFound,
        DEVICE_DLL_IO_CONFIGURATION_FAILED = GeneralFailure
    }

    #endregion
}
