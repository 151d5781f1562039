using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolriDor.Common;
using SolriDor.Filters;
using SolriDor.Product600;
using SolriDor.Product630;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The 500, 600 and 630 drivers through MelraviaLibrary, each on its stand-in: open, status,
    /// a parameter read and set, a capture delivered with the device's filters, a cancelled
    /// capture, and the error when the unit is gone.
    /// </summary>
    [Collection("MelraviaData")]
    public class DriversTests : IDisposable
    {
        // The stand-ins expose 16383; the device files' Gamma 50 filter makes it 8779.
        private const int Filtered = 8779;
        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "melravia-drivers-" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<DeviceMessage> messages = new BlockingCollection<DeviceMessage>();
        private readonly MelraviaLibrary library;

        public DriversTests()
        {
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, dataDirectory);
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", null);
            Directory.CreateDirectory(Path.Combine(dataDirectory, "Devices"));
            library = new MelraviaLibrary();
            library.SendDeviceMessageEvent += (sender, e) => messages.Add(e.SrvMessage);
        }

        public void Dispose()
        {
            library.Dispose();
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", null);
            Environment.SetEnvironmentVariable("XRAY630_EXPOSURE_MS", null);
            try { Directory.Delete(dataDirectory, true); } catch (IOException) { }
        }

        /// <summary>The 500 stand-in unit on this machine, once it listens.</summary>
        private static Process StartUnit(string address)
        {
            Process unit = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "P500Unit.exe") + "\" " + address + " 104 3000")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.True(unit.StandardOutput.ReadLineAsync().Wait(30000), "unit not listening");
            return unit;
        }

        private void WriteDevice(string family, string attributes)
        {
            File.WriteAllText(Path.Combine(dataDirectory, "Devices", "Sensor" + family + ".xml"),
                "<Configuration><Device><Attribute Name=\"Sensor" + family + "\"/><Attribute Family=\"" + family + "\"/>" +
                "<Attribute Description=\"\"/><Attribute Manufacture=\"Melravia\"/>" + attributes + "</Device>" +
                "<Action><Attribute Name=\"!Default\" Sequence=\"Default\"/></Action>" +
                "<Filter Name=\"Default\"><Filter Name=\"Gamma\" Gamma=\"50\"/></Filter></Configuration>");
        }

        private DeviceMessage WaitFor(Func<DeviceMessage, bool> match, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            DeviceMessage message;
            while (messages.TryTake(out message, TimeSpan.FromSeconds(seconds) - watch.Elapsed))
            {
                if (match(message))
                    return message;
            }
            throw new TimeoutException("No such device message");
        }

        private void CaptureDeliversFilteredImage()
        {
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SendCapture(ImageMode.ANIMAGE));
            PFImage image = WaitFor(m => m.IsImage && m.IsImageCompleted && m.PdsImage.FilterImage != null).PdsImage.FilterImage;
            Assert.InRange(image.GetPixel((ushort)(image.Width / 2), (ushort)(image.Height / 2)), Filtered - 2, Filtered + 2);
        }

        [Fact]
        public void Product500WorksOnItsUnitAndReportsItsLoss()
        {
            // A loopback address of its own, so the unit's fixed port is free whatever else runs here.
            Random random = new Random();
            string address = "127.0." + random.Next(1, 255) + "." + random.Next(2, 255);
            WriteDevice("500", "<Attribute UnitAddress=\"" + address + "\"/><Attribute SubnetMask=\"255.0.0.0\"/><Attribute Gateway=\"127.0.0.1\"/>");
            Process unit = StartUnit(address);
            try
            {
                Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor500"));
                WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.DEVICE_READY);
                Assert.Equal("500000000001", library.CurrentDevice.SerialNumber);
                // The unit's host ID is its module name, which a saved configuration writes back.
                Assert.Equal("P500Unit", ((SolriDor.Product500.Product500Device)library.CurrentDevice).ModuleName);

                library.SendSetParam("XRayTimeout", "30");
                Assert.Equal("30", WaitFor(m => m.Command == "SETPARAM").ParamValue);
                library.SendGetParam("XRayTimeout");
                Assert.Equal("30", WaitFor(m => m.Command == "GETPARAM" && m.ParamName == "XRayTimeout").ParamValue);

                CaptureDeliversFilteredImage();

                // The heartbeat sends the capture within a round; the unit exposes for 3 s.
                library.SendCapture(ImageMode.ANIMAGE);
                Thread.Sleep(2000);
                library.SendCancelCapture();
                DeviceMessage closed = WaitFor(m => m.Command != "STATUS");
                Assert.Equal("CLOSE", closed.Command);
                Assert.False(closed.IsImage);
            }
            finally
            {
                unit.Kill();
                unit.WaitForExit();
            }
            Assert.Contains("internal ERROR", WaitFor(m => m.Status == DeviceStatusType.DEVICE_ARRIVING).Text);

            // A capture asked for then fails, and a second handler on the device is told as well.
            BlockingCollection<string> alsoTold = new BlockingCollection<string>();
            library.CurrentDevice.DeviceMessageEvent += (sender, e) => alsoTold.Add(e.SrvMessage.Text);
            library.SendCapture(ImageMode.ANIMAGE);
            Assert.Contains("Acquisition FAILED", WaitFor(m => m.Command == "CAPTURE").Text);
            string told;
            while (alsoTold.TryTake(out told, 10000) && !told.Contains("Acquisition FAILED")) { }
            Assert.Contains("Acquisition FAILED", told);
        }

        private void UsbSensorWorksOnTheSdk(string family)
        {
            WriteDevice(family, "<Attribute XRayTimeout=\"20\"/><Attribute CalBypass=\"True\"/><Attribute VerticalFlip=\"False\"/>");
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor" + family));
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);

            library.SendSetParam("CUSTFIELD1", "Room 2");
            library.SendGetParam("CUSTFIELD1");
            Assert.Equal("Room 2", WaitFor(m => m.Command == "GETPARAM").ParamValue);

            CaptureDeliversFilteredImage();

            // An exposure long enough for the status poll to see it before it is cancelled. The
            // device refuses a capture until the last one's thread has ended, just after it
            // delivered its image, so the capture is asked for again until the sensor is armed.
            Environment.SetEnvironmentVariable("XRAY630_EXPOSURE_MS", "20000");
            for (int attempt = 1; ; attempt++)
            {
                library.SendCapture(ImageMode.ANIMAGE);
                try
                {
                    WaitFor(m => m.Status == DeviceStatusType.XRayOn, 10);
                    break;
                }
                catch (TimeoutException) when (attempt < 3)
                {
                }
            }
            library.SendCancelCapture();
            Assert.Equal(DeviceStatusType.ImageCancelled, WaitFor(m => m.Command != "STATUS").Status);

            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", "0");
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Closed);
        }

        [Fact]
        public void Product630WorksOnTheSdkAndReportsTheUnpluggedSensor()
        {
            UsbSensorWorksOnTheSdk("630");
        }

        [Fact]
        public void Product630DialogShowsTheSensorsTimeoutAndAppliesAChangeToTheDriver()
        {
            // No XRayTimeout in the device file: the dialog shows the sensor's own (20 s on the stand-in).
            WriteDevice("630", "<Attribute CalBypass=\"True\"/>");
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor630"));
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);

            // The user, once the dialog is up: it is activated (Xvfb has no window manager to do
            // that), the timeout is set to 45 and the dialog closed, and the prompt to apply is
            // answered Yes.
            decimal shown = 0;
            bool edited = false;
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 100 };
            user.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is ConfigureDeviceDialog && !edited)
                    {
                        edited = true;
                        typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
                        NumericUpDown timeout = (NumericUpDown)form.Controls.Find("nudXRayTimeout", true).Single();
                        shown = timeout.Value;
                        timeout.Value = 45;
                        form.BeginInvoke((Action)((Button)form.Controls.Find("buttonClose", true).Single()).PerformClick);
                    }
                    else if (!(form is ConfigureDeviceDialog) && form.Modal)
                    {
                        form.BeginInvoke((Action)form.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick);
                    }
                }
            };
            user.Start();
            try
            {
                Assert.Equal(MelraviaLibraryErrorCode.Success, library.ConfigureDevice(null));
            }
            finally
            {
                user.Dispose();
            }

            Assert.Equal(20, shown);
            // The device reads its timeout back from the driver after Apply.
            Assert.Equal(45, library.CurrentDevice.XRayTimeout);
            // The resolution left on Raw keeps the sensor unbinned.
            Assert.Equal(0, ((Product630Device)library.CurrentDevice).DeviceInfo.BinningMode);
        }

        [Fact]
        public void Product630KeepsWorkingWhenAHandlerOfItsMessagesThrows()
        {
            WriteDevice("630", "<Attribute XRayTimeout=\"20\"/><Attribute CalBypass=\"True\"/><Attribute VerticalFlip=\"False\"/>");
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor630"));
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);
            // A second handler on the device that fails: the capture and the status polls go on.
            library.CurrentDevice.DeviceMessageEvent += (sender, e) => { throw new InvalidOperationException("handler"); };

            CaptureDeliversFilteredImage();
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", "0");
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Closed);
        }

        [Fact]
        public void Product630OpensTheSensorLeftWhenASecondIsUnplugged()
        {
            WriteDevice("630", "<Attribute XRayTimeout=\"20\"/><Attribute CalBypass=\"True\"/><Attribute VerticalFlip=\"False\"/>");
            // Two sensors at the search, then one of them is unplugged.
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", "2");
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor630"));
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.InvalidHardware);

            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", null);
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);
            CaptureDeliversFilteredImage();
        }

        [Fact]
        public void Product630TakesItsFastTransferDarkImageOnceTheSensorArms()
        {
            // The stand-in sensor's calibration file (serial 1A2B3 is 107187), without its dark image.
            WriteDevice("630", "<Attribute XRayTimeout=\"20\"/><Attribute FastTransfer=\"True\"/>");
            Directory.CreateDirectory(Rules.MelraviaSensors630Directory);
            File.WriteAllBytes(Rules.MelraviaSensors630Directory + "107187_CAL.raw", new byte[1000 * 1300 * 2]);
            Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor630"));

            // The heartbeat after this status arms the sensor for the dark image; it is unplugged then.
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.MissingSensorCalFile);
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", "0");
            Thread.Sleep(2500);
            Environment.SetEnvironmentVariable("XRAY630_PLUGGED", null);
            WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);
            Assert.True(File.Exists(Rules.MelraviaSensors630Directory + "107187_CAL.dk"));
        }

        [Fact]
        public void Product630WithoutADriverIsDisposed()
        {
            // Made without a device file, as the wizard makes a 600: there is no sensor to disarm.
            new Product630Device().Dispose();
        }

        [Fact]
        public void Product600WorksOnTheSdkAndReportsTheUnpluggedSensor()
        {
            UsbSensorWorksOnTheSdk("600");
        }

        [Fact]
        public void Product600OpensOneSensorsDialogWhoseOffsetFileReadiesTheDevice()
        {
            WriteDevice("600", "<Attribute XRayTimeout=\"20\"/><Attribute VerticalFlip=\"False\"/>");
            string offsetFile = Path.Combine(dataDirectory, "00000001A2B3 Offset Image.raw");
            File.WriteAllBytes(offsetFile, new byte[16]);
            List<Form> seen = new List<Form>();
            Stopwatch shown = null;
            int rows = -1;
            using (Form sample = new Form())
            using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 250 })
            {
                IntPtr handle = sample.Handle;
                // As the sample: each missing-calibration status asks for the sensors dialog on the UI thread.
                library.SendDeviceMessageEvent += (sender, e) => sample.BeginInvoke((MethodInvoker)delegate
                {
                    if (e.SrvMessage.Status == DeviceStatusType.DEV_STATUS_NO_CALIB_DATA)
                        library.ConfigureDeviceSensors(sample);
                });
                // A dialog after the first is closed at once. Some heartbeats after the first opened,
                // Add... takes the offset file in the calibration files dialog, then Close.
                user.Tick += (sender, e) =>
                {
                    CalibrationFilesDialog files = Application.OpenForms.OfType<CalibrationFilesDialog>().FirstOrDefault();
                    if (files != null)
                    {
                        files.Controls.OfType<ListBox>().Single().Items.Add(offsetFile);
                        files.Controls.OfType<Button>().First(b => b.Text == "Add").PerformClick();
                        return;
                    }
                    foreach (ConfigureSensorsDialog extra in Application.OpenForms.OfType<ConfigureSensorsDialog>().Where(d => !seen.Contains(d)).ToList())
                    {
                        seen.Add(extra);
                        if (seen.Count > 1)
                            extra.Close();
                    }
                    shown = shown ?? (seen.Count > 0 ? Stopwatch.StartNew() : null);
                    if (shown == null || shown.Elapsed.TotalSeconds < 4 || rows >= 0)
                        return;
                    rows = 0;
                    // Clicked outside the tick: a timer does not tick again until its tick returns.
                    seen[0].BeginInvoke((MethodInvoker)delegate
                    {
                        seen[0].Controls.OfType<Button>().Single(b => b.Name == "buttonSensorAdd").PerformClick();
                        rows = seen[0].Controls.OfType<DataGridView>().Single().Rows.Count;
                        seen[0].Controls.OfType<Button>().Single(b => b.Name == "buttonClose").PerformClick();
                    });
                };
                user.Start();
                Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("Sensor600"));
                for (Stopwatch watch = Stopwatch.StartNew(); rows < 1 && watch.Elapsed.TotalSeconds < 60; Thread.Sleep(20))
                    Application.DoEvents();
                WaitFor(m => m.Command == "STATUS" && m.Status == DeviceStatusType.Opened);
                for (Stopwatch watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 3; Thread.Sleep(20))
                    Application.DoEvents();
            }
            Assert.Single(seen);
            Assert.Equal(1, rows);
            Assert.True(File.Exists(Path.Combine(Rules.MelraviaSensors600Directory, Path.GetFileName(offsetFile))));
            CaptureDeliversFilteredImage();
        }
    }
}
