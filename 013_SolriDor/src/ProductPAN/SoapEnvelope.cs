using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SolriDor.Filters;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Reads SOAP messages one at a time from a stream holding several (a PAN calibration file:
    /// SENSOR_CAL then SENSOR_SETUP; the PAN server's thin-client connection). Mono's
    /// SoapFormatter reads on past the end of the first envelope, leaves the arrays of struct
    /// array elements (the gain profiles' gaincorr and tileaverage) null, and fails on DateTime
    /// fields; those are then read from the envelope itself. The format stays the SoapFormatter's.
    /// </summary>
    public static class SoapEnvelope
    {
        private const string End = "</SOAP-ENV:Envelope>";
        private static readonly XNamespace SoapEncoding = "http://schemas.xmlsoap.org/soap/encoding/";

        /// <summary>The next message of the stream, up to its envelope's end.</summary>
        public static MemoryStream Read(Stream stream)
        {
            MemoryStream message = new MemoryStream();
            int matched = 0;
            while (matched < End.Length)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                message.WriteByte((byte)b);
                matched = b == End[matched] ? matched + 1 : (b == End[0] ? 1 : 0);
            }
            message.Position = 0;
            return message;
        }

        public static object Deserialize(SoapFormatter formatter, Stream stream)
        {
            MemoryStream message = Read(stream);
            object obj;
            try
            {
                obj = formatter.Deserialize(message);
            }
            catch (TargetInvocationException)
            {
                // Mono's SoapFormatter can't rebuild a DateTime field (a DeviceMessage's
                // PDSImage.imageDateTime): it is taken out of the envelope and set afterwards.
                XDocument envelope = XDocument.Parse(Encoding.UTF8.GetString(message.ToArray()));
                XElement[] dates = envelope.Descendants().Where(e => e.Name.LocalName == "imageDateTime").ToArray();
                foreach (XElement date in dates) date.Remove();
                MemoryStream stripped = new MemoryStream();
                envelope.Save(stripped);
                stripped.Position = 0;
                obj = formatter.Deserialize(stripped);
                DeviceMessage deviceMessage = obj as DeviceMessage;
                if (deviceMessage != null && deviceMessage.PdsImage != null && dates.Length > 0)
                    deviceMessage.PdsImage.ImageDateTime = XmlConvert.ToDateTime(dates[0].Value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (!(obj is SENSOR_CAL)) return obj;
            SENSOR_CAL cal = (SENSOR_CAL)obj;
            if (cal.gainprofile == null || cal.gainprofile.All(g => g.gaincorr != null && g.tileaverage != null)) return obj;

            XDocument doc = XDocument.Parse(Encoding.UTF8.GetString(message.ToArray()));
            Dictionary<string, XElement> byId = new Dictionary<string, XElement>();
            foreach (XElement e in doc.Descendants())
            {
                XAttribute id = e.Attribute("id");
                if (id != null) byId[id.Value] = e;
            }
            XElement profiles = doc.Descendants().FirstOrDefault(e =>
                e.Attribute(SoapEncoding + "arrayType") != null && e.Attribute(SoapEncoding + "arrayType").Value.Contains("GAIN_PROFILE["));
            if (profiles == null) return obj;
            XElement[] items = profiles.Elements().ToArray();
            for (int i = 0; i < cal.gainprofile.Length && i < items.Length; i++)
            {
                if (cal.gainprofile[i].gaincorr == null) cal.gainprofile[i].gaincorr = Doubles(items[i].Element("gaincorr"), byId);
                if (cal.gainprofile[i].tileaverage == null) cal.gainprofile[i].tileaverage = Doubles(items[i].Element("tileaverage"), byId);
            }
            return cal;
        }

        private static double[] Doubles(XElement field, Dictionary<string, XElement> byId)
        {
            if (field == null) return null;
            XAttribute href = field.Attribute("href");
            XElement array = href != null && byId.ContainsKey(href.Value.TrimStart('#')) ? byId[href.Value.TrimStart('#')] : field;
            if (array.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil") != null) return null;
            return array.Elements().Select(e => e.Value == "INF" ? double.PositiveInfinity : e.Value == "-INF" ? double.NegativeInfinity
                : double.Parse(e.Value, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
