// Missing part of SolriDor.Common, written from its callers in parts 002-021: small helpers on
// System.Xml for the configuration files.
using System.Xml;

namespace SolriDor.Common
{
    /// <summary>
    /// Creates documents and reads, changes and adds attributes of their nodes.
    /// </summary>
    public static class XmlManager
    {
        public static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument();
        }

        /// <summary>The attribute's value, or null when the node has no such attribute.</summary>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes?[name];
            return attribute?.Value;
        }

        /// <summary>Changes an existing attribute; false when the node has no such attribute.</summary>
        public static bool SetAttributeValue(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.Attributes?[name];
            if (attribute == null)
            {
                return false;
            }

            attribute.Value = value;
            return true;
        }

        /// <summary>Adds an attribute with that value to the node.</summary>
        public static XmlAttribute CreateAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
            return attribute;
        }
    }
}
