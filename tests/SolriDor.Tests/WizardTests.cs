using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SolriDor.Common;
using SolriDor.Wizard;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The device wizard (021) as its user walks it from its first page: a new 500 on the stand-in
    /// unit, a refused duplicate name, a new 600, an existing 500 found on the network, and Cancel.
    /// </summary>
    [Collection("Wizard")]
    public class WizardTests : IDisposable
    {
        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "melravia-wizard-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> unitLog = new List<string>();
        private readonly System.Windows.Forms.Timer messageBoxCloser = new System.Windows.Forms.Timer { Interval = 100 };
        private int messageBoxes;
        private Process unit;

        public WizardTests()
        {
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, dataDirectory);
            Directory.CreateDirectory(Rules.MelraviaDevicesDirectory);
            // The wizard's message boxes are answered as a user would.
            messageBoxCloser.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !(f is WizardForm)).ToList())
                {
                    messageBoxes++;
                    box.Close();
                }
            };
            messageBoxCloser.Start();
        }

        public void Dispose()
        {
            messageBoxCloser.Dispose();
            if (unit != null)
            {
                unit.Kill();
                unit.WaitForExit();
            }
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            try { Directory.Delete(dataDirectory, true); } catch (IOException) { }
        }

        /// <summary>The 500 stand-in unit on this machine; what it is sent goes to unitLog.</summary>
        private void StartUnit()
        {
            unit = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "P500Unit.exe") + "\" 127.0.0.1 104 1500")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            unit.OutputDataReceived += (sender, e) => { lock (unitLog) unitLog.Add(e.Data); };
            unit.BeginOutputReadLine();
            Pump(() => { lock (unitLog) return unitLog.Count > 0; });
        }

        private static void Pump(Func<bool> done, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        private static T Get<T>(object owner, string field)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                if (info != null)
                    return (T)info.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, field);
        }

        private static Button WizardButton(WizardForm wizard, string name)
        {
            return Get<Button>(wizard, name);
        }

        /// <summary>
        /// Next as a mouse click does it: the button takes the focus, which validates the box
        /// left, and clicks only when the focus reached it. Waits until Next is enabled first.
        /// </summary>
        private static void Next(WizardForm wizard)
        {
            Button next = WizardButton(wizard, "nextButton");
            Pump(() => next.Enabled);
            next.Focus();
            Application.DoEvents();
            if (next.Focused)
                next.PerformClick();
            Application.DoEvents();
        }

        /// <summary>Types into a box as the user does (the KeyPress marks it as typed).</summary>
        private static void Type(Control page, string box, string text)
        {
            TextBox textBox = Get<TextBox>(page, box);
            textBox.Focus();
            textBox.Text = text;
            textBox.ForeColor = System.Drawing.SystemColors.WindowText;
        }

        /// <summary>
        /// Shows Add_Device as the program does, picks a new or an existing device on its first
        /// page and returns the wizard that Next opens.
        /// </summary>
        private static T Choose<T>(string choice) where T : WizardForm
        {
            Add_Device chooser = new Add_Device();
            chooser.Show();
            Pump(() => chooser.CurrentPage != null);
            Get<RadioButton>(chooser.CurrentPage, choice).Checked = true;
            Next(chooser);
            T wizard = Application.OpenForms.OfType<T>().Last();
            Pump(() => wizard.CurrentPage != null);
            return wizard;
        }

        /// <summary>Goes from Add_Device's "new" to AddNew_Step2 with the model and name entered.</summary>
        private AddNew_Device NewDevice(string product, string name)
        {
            AddNew_Device wizard = Choose<AddNew_Device>("rbNewDevice");
            Next(wizard);
            Control step2 = wizard.CurrentPage;
            ComboBox models = Get<ComboBox>(step2, "comboBoxSystem");
            models.SelectedItem = models.Items.Cast<DeviceBase>().Single(d => d.Product == product);
            Type(step2, "textBoxName", name);
            Type(step2, "textBoxDescription", "Room 1");
            return wizard;
        }

        private static string Attribute(string file, string name)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document.SelectSingleNode("/Configuration/Device/Attribute[@" + name + "]").Attributes[name].Value;
        }

        private static void Finish(WizardForm wizard)
        {
            Button finish = WizardButton(wizard, "finishButton");
            Pump(() => finish.Enabled);
            finish.PerformClick();
            Pump(() => wizard.IsDisposed || !wizard.Visible);
        }

        [Fact]
        public void New500WalksEveryPageSendsItsNetworkSettingsAndWritesItsDeviceFile()
        {
            StartUnit();
            AddNew_Device wizard = NewDevice("500", "Sensor 500");
            List<string> pages = new List<string> { wizard.CurrentPage.Name };
            Next(wizard);
            // What the UnitAddress setting of the wizard's start does: the unit is on this machine.
            wizard.Mpse.UnitAddress = "127.0.0.1";
            while (wizard.CurrentPage.Name != "AddNew_StepFinal")
            {
                Assert.True(pages.Count < 40, string.Join(",", pages));
                pages.Add(wizard.CurrentPage.Name);
                if (wizard.CurrentPage.Name == "PageNetworkProperties_1")
                {
                    Type(wizard.CurrentPage, "tbHostName", "sensor-500");
                    Type(wizard.CurrentPage, "tbUnitAddress", "127.0.0.1");
                    Type(wizard.CurrentPage, "tbSubnetMask", "255.255.255.0");
                    Type(wizard.CurrentPage, "tbGateway", "127.0.0.1");
                }
                Next(wizard);
            }
            Finish(wizard);

            Assert.Equal(new[] { "AddNew_Step2", "AddNew_Step3", "AddNew_Step4", "AddNew_Step5", "PageNetworkProperties_1",
                "MPSeAddNew_Step7_2", "MPSeAddNew_Step7_3", "MPSeAddNew_Step7_4" }, pages);
            lock (unitLog)
                Assert.Equal(new[] { "SETPARAM HostID", "SETPARAM HostIP", "SETPARAM NetMask", "SETPARAM Gateway" }, unitLog.Where(l => l != null && l.StartsWith("SETPARAM")));
            string file = Path.Combine(Rules.MelraviaDevicesDirectory, "Sensor 500.xml");
            Assert.Equal("500", Attribute(file, "Family"));
            Assert.Equal("500000000001", Attribute(file, "SerialNumber"));
            Assert.Equal("127.0.0.1", Attribute(file, "UnitAddress"));
            Assert.Equal("255.255.255.0", Attribute(file, "SubnetMask"));
        }

        [Fact]
        public void ANameInUseIsRefused()
        {
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "Existing.xml"),
                "<Configuration><Device><Attribute Name=\"Sensor 600\"/><Attribute Family=\"600\"/></Device></Configuration>");
            AddNew_Device wizard = NewDevice("600", "Sensor 600");
            Next(wizard);
            Pump(() => messageBoxes > 0);

            Assert.Equal("AddNew_Step2", wizard.CurrentPage.Name);
            Assert.Single(Directory.GetFiles(Rules.MelraviaDevicesDirectory));
            wizard.Close();
        }

        [Fact]
        public void New600IsSaved()
        {
            // A file in the devices folder that is not a device file is passed over.
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "notes.txt"), "not a device file");
            AddNew_Device wizard = NewDevice("600", "Sensor 600");
            Next(wizard);
            Assert.Equal("AddNew_StepSave", wizard.CurrentPage.Name);
            Next(wizard);
            Finish(wizard);

            string file = Path.Combine(Rules.MelraviaDevicesDirectory, "Sensor 600.xml");
            Assert.Equal("600", Attribute(file, "Family"));
            Assert.Equal("Room 1", Attribute(file, "Description"));
        }

        [Fact]
        public void ExistingUnitConnectsReadsItsSerialNumberAndIsSaved()
        {
            StartUnit();
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "notes.txt"), "not a device file");
            AddExisting_Device wizard = Choose<AddExisting_Device>("rbExistingDevice");
            Control step3 = wizard.CurrentPage;
            Type(step3, "textBoxName", "Sensor 500");
            Type(step3, "textBoxDescription", "Room 2");
            Type(step3, "textBoxIPAddress", "127.0.0.1");
            Type(step3, "textBoxSubnetMask", "255.255.255.0");
            Type(step3, "textBoxGateway", "127.0.0.1");
            Get<Button>(step3, "buttonConnect").PerformClick();
            // As a user reading the page: Next is on (the serial number came), and the unit has
            // answered every read (the heartbeat has gone on to its plain STATUS).
            Button next = WizardButton(wizard, "nextButton");
            Pump(() => { lock (unitLog) return next.Enabled && unitLog.Contains("STATUS "); });
            Next(wizard);
            Assert.Equal("500000000001", Get<TextBox>(step3, "textBoxSerialNumber").Text.Trim());
            Assert.Equal("1.2", Get<TextBox>(step3, "textBoxVersion").Text.Trim());
            Assert.Equal("AddExisting_Step4", wizard.CurrentPage.Name);
            Next(wizard);
            Finish(wizard);

            string file = Path.Combine(Rules.MelraviaDevicesDirectory, "Sensor 500.xml");
            // The page copies the driver's sensor serial (" 500000000001") onto the device.
            Assert.Equal("500000000001", Attribute(file, "SerialNumber").Trim());
            Assert.Equal("127.0.0.1", Attribute(file, "UnitAddress"));
        }

        [Fact]
        public void CancelClosesTheWizardsAndDisposesTheCatalogsDevices()
        {
            AddNew_Device wizard = Choose<AddNew_Device>("rbNewDevice");
            Add_Device chooser = Application.OpenForms.OfType<Add_Device>().Last();
            // The models AddNew_Step2 lists are devices; the 600's runs a foreground thread.
            DeviceBase model600 = Get<ComboBox>(wizard.Controls.OfType<AddNew_Step2>().Single(), "comboBoxSystem").Items.Cast<DeviceBase>().Single(d => d.Product == "600");
            WizardButton(wizard, "cancelButton").PerformClick();
            Pump(() => wizard.IsDisposed && chooser.IsDisposed);

            Assert.True(model600.disposed);
        }

        [Fact]
        public void ExistingUnitPageRefusesAnAddressWithAnEmptyPart()
        {
            using (AddExisting_Step3 page = new AddExisting_Step3())
            {
                Assert.False(page.ValidateAddress("255.255.255."));
            }
        }

        /// <summary>
        /// Run alone: the data folder is set for the whole process, the stand-in unit takes port
        /// 104, and Mono's WinForms fails when another test starts it on another thread at once.
        /// </summary>
        [CollectionDefinition("Wizard", DisableParallelization = true)]
        public class Alone
        {
        }
    }
}
