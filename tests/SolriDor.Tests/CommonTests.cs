/*
 * Exercises the common layer against the dataDirectory that the MelraviaDataTest base provides.
 * Device XML files are written, found by bare device name, edited, saved and read back. The tests
 * also cover the string table lookup, the trace log file, the property-grid sorter, the undo of an
 * ID change whose handler throws, the text round trip of panel sensor parameters, and the chaining
 * and disposal of MultiStream. Tests that change static settings (library culture, trace switch)
 * put the originals back in a finally block.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using SolriDor.Common;
using SolriDor.Generics;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// SolriDor.Common: the device files read and written through Rules.Utilities and XmlManager,
    /// the string table and the trace. Tests that set MELRAVIA_DATA share this collection so they
    /// do not run at the same time.
    /// </summary>
    [Collection("MelraviaData")]
    public class CommonTests : MelraviaDataTest
    {
        public CommonTests() : base("common")
        {
        }

        [Fact]
        public void DeviceFileIsFoundByNameChangedAndSaved()
        {
            // The steps of DeviceBase.CreateInstanceFromXml and ActionButtons.SetEnable.
            Assert.Equal(Path.Combine(dataDirectory, "Devices") + Path.DirectorySeparatorChar, Rules.MelraviaDevicesDirectory);
            // The devices directory ends with a separator, so a file name can be appended by plain
            // concatenation, as the reload below does.
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "PDC17.xml"),
                "<Configuration><Device><Attribute Family=\"600\"/></Device>" +
                "<Action><Attribute Name=\"!FE_DEFAULT_ACTION_1\"/></Action></Configuration>");

            // The file is looked up by the bare name PDC17. The first node returned is the Device
            // Attribute element, the only one carrying Family.
            XmlNodeList deviceNodes = Rules.Utilities.__GetXmlNodeList("PDC17");
            Assert.Equal("600", XmlManager.GetAttributeValue(deviceNodes[0], "Family"));

            // LoadXmlFromFile takes the bare name here and a full path in the reload below, and
            // both reach the same file.
            XmlDocument document = Rules.Utilities.LoadXmlFromFile("PDC17");
            XmlNode action = document.SelectSingleNode("/Configuration/Action/Attribute");
            // SetAttributeValue returns true when it replaced an existing attribute. It returns
            // false when the attribute is absent, and then nothing is added, as the null Sequence
            // after the save shows. CreateAttribute is what adds a new one.
            Assert.True(XmlManager.SetAttributeValue(action, "Name", "FE_DEFAULT_ACTION_1"));
            Assert.False(XmlManager.SetAttributeValue(action, "Sequence", "1"));
            XmlManager.CreateAttribute(action, "Condition", "Ceph");
            Rules.Utilities.SaveXmlToFile(document, "PDC17");

            // The document is reloaded from disk, so the asserts see what SaveXmlToFile wrote
            // rather than the document still in memory.
            XmlNode saved = Rules.Utilities.LoadXmlFromFile(Rules.MelraviaDevicesDirectory + "PDC17.xml")
                .SelectSingleNode("/Configuration/Action/Attribute");
            Assert.Equal("FE_DEFAULT_ACTION_1", XmlManager.GetAttributeValue(saved, "Name"));
            Assert.Equal("Ceph", XmlManager.GetAttributeValue(saved, "Condition"));
            Assert.Null(XmlManager.GetAttributeValue(saved, "Sequence"));
        }

        [Fact]
        public void MissingAndEncryptedDeviceFilesAreRefused()
        {
            // For a missing device, LoadXmlFromFile gives null while __GetXmlNodeList throws
            // ArgumentOutOfRangeException.
            Assert.Null(Rules.Utilities.LoadXmlFromFile("NoSuchDevice"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Rules.Utilities.__GetXmlNodeList("NoSuchDevice"));
            // DecryptPayload refuses this payload with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Rules.Utilities.DecryptPayload("payload", "pass"));
        }

        [Fact]
        public void StringTableIsEmbeddedAndFallsBackFromOtherCultures()
        {
            // LibraryCulture is static state, so it is saved here and restored in finally to leave
            // other tests on the original culture.
            CultureInfo culture = Rules.LibraryCulture;
            try
            {
                Rules.LibraryCulture = new CultureInfo("de-DE");
                // Under de-DE the English text is returned for this key, and an unknown key yields
                // null rather than throwing.
                Assert.Equal("Please click next", Rules.GetString("PROMPT_PLZ_CLICK_NEXT"));
                Assert.Null(Rules.GetString("NO_SUCH_KEY"));
            }
            finally
            {
                Rules.LibraryCulture = culture;
            }
        }

        [Fact]
        public void TraceWritesFormattedAndLiteralTextToTheLogFileAtItsLevel()
        {
            // The switch is static and is restored in finally. With Level set to Warning, errors
            // and warnings reach the log but information does not, which the last asserts check.
            TraceSwitch traceSwitch = MelraviaTrace.MelraviaTraceSwitch;
            MelraviaTrace.MelraviaTraceSwitch = new TraceSwitch("MelraviaTraceSwitch", "test") { Level = TraceLevel.Warning };
            MelraviaTrace.InitTrace();
            // The version given here is expected in the log as "version 1.2.3".
            MelraviaTraceListener listener = MelraviaTraceListener.CreateInstance("1.2.3");
            try
            {
                // This call formats its arguments into the placeholders. The next one has no
                // arguments, so its braces are written as they stand instead of being parsed.
                MelraviaTrace.TraceError("Session.Ping: ping {0} failed due to {1}.", 3, "TimedOut");
                MelraviaTrace.TraceError("literal {braces} in an exception text");
                // The expected text shows the message and the extra argument joined by a space,
                // which gives two spaces after the colon.
                MelraviaTrace.TraceWarning("VisionDX.Capture FAILED due to exception: ", "boom");
                // The exception follows the message as its full type name, a colon and its
                // message.
                MelraviaTrace.TraceException("LoadDevices failed", new InvalidOperationException("no folder"));
                MelraviaTrace.TraceInformation("below the level");
            }
            finally
            {
                // The log is read only after Close, and the final assert checks that Close took
                // the listener out of Trace.Listeners.
                listener.Close();
                MelraviaTrace.MelraviaTraceSwitch = traceSwitch;
            }

            string log = File.ReadAllText(Path.Combine(dataDirectory, "MelraviaTrace.log"));
            Assert.Contains("version 1.2.3", log);
            Assert.Contains("ping 3 failed due to TimedOut.", log);
            Assert.Contains("literal {braces} in an exception text", log);
            Assert.Contains("FAILED due to exception:  boom", log);
            Assert.Contains("LoadDevices failed System.InvalidOperationException: no folder", log);
            Assert.DoesNotContain("below the level", log);
            Assert.DoesNotContain(listener, Trace.Listeners.Cast<TraceListener>());
        }

        [Fact]
        public void PropertySorterOrdersByPropertyOrderThenName()
        {
            // As 009's PIEBaseProperties shows its properties in the property grid.
            PropertyDescriptorCollection properties = TypeDescriptor.GetConverter(typeof(SortedProperties))
                .GetProperties(null, new SortedProperties(), null);
            // Zulu has no PropertyOrder and comes first. Alpha and Bravo share order 1, so they
            // are ordered by name. Second, with order 2, comes last.
            Assert.Equal(new[] { "Zulu", "Alpha", "Bravo", "Second" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
        }

        [Fact]
        public void IdValueChangeIsUndoneWhenAHandlerThrows()
        {
            // The explicit conversion from ushort builds a value whose ID is 5.
            IdValueData<ushort> sensorType = (IdValueData<ushort>)(ushort)5;
            Assert.Equal(5, sensorType.ID);
            System.Collections.Generic.List<bool> recoveries = new System.Collections.Generic.List<bool>();
            // The handler records IsRecovery for each raise and throws every time, the recovery
            // raise included.
            sensorType.Changed += (sender, e) => { recoveries.Add(e.IsRecovery); throw new InvalidOperationException("refused"); };

            // Setting ID to 7 raises Changed and the handler throws. The ID returns to 5 with a
            // second raise marked as recovery, and the failure surfaces as
            // InvalidEventHandlingException.
            Assert.Throws<IdData<IdValueData<ushort>.IdType>.InvalidEventHandlingException>(() => sensorType.ID = 7);
            Assert.Equal(5, sensorType.ID);
            // The handler hears the change and then its undoing.
            Assert.Equal(new[] { false, true }, recoveries);
        }

        [Fact]
        public void SensorParametersAreReadBackAsWritten()
        {
            // As the control-module manager sends them to the panel and reads the panel's.
            SolriDor.ProductPAN.SensorParameters parameters = new SolriDor.ProductPAN.SensorParameters();
            // The defaults left by Reset must already survive ToString followed by Parse. The
            // second check repeats this after the fields below are set.
            parameters.Reset();
            Assert.Equal(parameters, SolriDor.ProductPAN.SensorParameters.Parse(parameters.ToString()));
            parameters.Type = "Panoramic";
            parameters.SerialNumber = "PAN 1042";
            parameters.SetFirmwareVersion("1642241");
            parameters.Calibrated = true;
            parameters.AverageGain = 7;
            Assert.Equal(parameters, SolriDor.ProductPAN.SensorParameters.Parse(parameters.ToString()));
        }

        [Fact]
        public void MultiStreamReadsWhatIsWrittenAfterItWasReadToTheEnd()
        {
            MultiStream stream = new MultiStream(new MemoryStream(new byte[] { 1, 2 }));
            byte[] buffer = new byte[4];
            // The first read drains both bytes of the substream.
            Assert.Equal(2, stream.Read(buffer, 0, 4));
            // A write made after the substream is read to its end is what the next read returns:
            // one byte, the 3.
            stream.Write(new byte[] { 3 }, 0, 1);
            Assert.Equal(1, stream.Read(buffer, 0, 4));
            Assert.Equal(3, buffer[0]);
        }

        [Fact]
        public void ClosingAMultiStreamDisposesItsSubstreams()
        {
            MemoryStream read = new MemoryStream(new byte[] { 1, 2 }), unread = new MemoryStream(new byte[] { 3 });
            // With DisposeOnRelease set, Close disposes the substreams, including the partly read
            // first one, whose CanRead becomes false.
            MultiStream stream = new MultiStream(new Stream[] { read, new MemoryStream(new byte[] { 4 }) }) { DisposeOnRelease = true };
            stream.Read(new byte[1], 0, 1);
            stream.Close();
            Assert.False(read.CanRead);
            // Dispose does the same for a MultiStream that was never read.
            new MultiStream(unread) { DisposeOnRelease = true }.Dispose();
            Assert.False(unread.CanRead);
        }

        [TypeConverter(typeof(PropertySorter))]
        public class SortedProperties
        {
            [PropertyOrder(2)] public int Second { get; set; }
            [PropertyOrder(1)] public int Bravo { get; set; }
            [PropertyOrder(1)] public int Alpha { get; set; }
            public int Zulu { get; set; }
        }
    }
}
