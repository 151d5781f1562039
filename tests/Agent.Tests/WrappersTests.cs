/*
 * Runs the acquisition agent end to end and checks what it sends back. The shared RunningAgent
 * fixture copies the test output folder into a new temporary folder, writes an INI that points
 * every vendor setting at files and loopback services inside that folder, starts those services
 * and then the agent under Mono, and tests talk to port 8844 over WebSocket. Each test opens an
 * endpoint with Connect, sends one message with Send, and reads replies with Next until Completed
 * or Error, so results are checked as ordered lists of message names. Binary frames become a
 * "<binary>" entry whose Data holds the frame length. Other classes compile a small Windows Forms
 * driver against the agent's executable, run it in a prepared folder with no agent, and read the
 * text it leaves in driver.txt.
 */
using System;
using System.Collections.Concurrent;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Agent.Common;
using Agent.Common.Models;
using Microsoft.CSharp;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using WebSocketSharp;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// xUnit builds one RunningAgent, through its parameterless constructor, for all tests in this
    /// collection and disposes it after the last one. DisableParallelization stops the collection
    /// from running beside others, because only one agent can listen on 8844.
    /// </summary>
    [CollectionDefinition("Acquisition Agent with device stand-ins", DisableParallelization = true)]
    public class WrappersCollection : ICollectionFixture<WrappersTests.RunningAgent>
    {
    }

    /// <summary>
    /// Has no fixture: each class in it builds its own RunningAgent. Running them one at a time
    /// keeps them from competing for port 8844 and for the data folder that every RunningAgent
    /// opens under the common application data path.
    /// </summary>
    [CollectionDefinition("Vendor settings dialogs", DisableParallelization = true)]
    public class VendorDialogsCollection
    {
    }

    /// <summary>
    /// The Preferences buttons of the vendor settings: a small program beside the agent opens
    /// Preferences over the agent's own MainForm, presses each button and closes the dialog that
    /// opens, noting its title.
    /// </summary>
    [Collection("Vendor settings dialogs")]
    public class VendorSettingsButtonsTests
    {
        [Fact]
        public void EachVendorSettingsButtonOpensItsDialog()
        {
            // Titles are joined with '|' in the order of the driver's button queue. The second and
            // third buttons open dialogs with the same title, so that title appears twice.
            Assert.Equal("CDR Properties|DSD Setup|DSD Setup|XDR Sensor Settings|iTero Settings|e2v Sensor Settings", RunDriver(ButtonsDriver));
        }

        /// <summary>Builds the driver program in a prepared agent folder, runs it and returns what it wrote.</summary>
        internal static string RunDriver(string source)
        {
            // RunningAgent(false) prepares the folder, INI and permissions and waits for port
            // 8844, but starts no services and no agent. Its Dispose deletes the folder, so
            // driver.txt has to be read inside this using block.
            using (var agent = new WrappersTests.RunningAgent(false))
            {
                var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Windows.Forms.dll",
                    Path.Combine(agent.Directory, "Acquisition Agent.exe") }, Path.Combine(agent.Directory, "Driver.exe"))
                {
                    GenerateExecutable = true
                };
                // CodeDom compiles inside the test process. If compilation fails, the assertion
                // message lists every compiler error, one per line.
                var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));

                // Start runs chmod over the folder first, so the Driver.exe just written can be
                // read and run by nobody when the tests run as root.
                using (var driver = agent.Start("Driver.exe"))
                {
                    // A driver still running after two minutes is killed before the test fails, so
                    // it does not outlive the test while Dispose tries to delete the folder.
                    if (!driver.WaitForExit(120000))
                    {
                        driver.Kill();
                        Assert.Fail("dialogs still open");
                    }
                }

                // The driver writes this file only in its last step. A driver that exits early
                // without writing it makes ReadAllText throw FileNotFoundException, which fails
                // the test.
                return File.ReadAllText(Path.Combine(agent.Directory, "driver.txt"));
            }
        }

        /// <summary>
        /// A 500 ms WinForms timer drives the steps on the UI thread. On each tick it first closes
        /// any other visible form and records its title. Otherwise it opens Preferences once;
        /// otherwise, with the queue empty, it writes the titles and closes MainForm; otherwise it
        /// finds the next button, walks its parents up to the TabPage that holds it, selects that
        /// tab, and posts the click with BeginInvoke. The tick therefore returns before the click
        /// opens a dialog, and later ticks can close that dialog.
        /// </summary>
        private const string ButtonsDriver = @"
using System; using System.Collections.Generic; using System.IO; using System.Linq; using System.Windows.Forms; using Acquisition_Agent;
static class ButtonsDriver {
    static void Main() {
        var mainForm = new MainForm(false);
        typeof(Program).GetProperty(""MainForm"").SetValue(null, mainForm);
        var buttons = new Queue<string>(new[] { ""buttonSchickSettings"", ""buttonOptimeSettings"", ""buttonOpSettings"", ""buttonXDRSettings"", ""buttonITeroSettings"", ""buttonE2VSettings"" });
        var opened = new List<string>();
        PreferencesDialog dialog = null;
        var timer = new Timer { Interval = 500 };
        timer.Tick += (s, e) => {
            var open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != mainForm && f != dialog && f.Visible);
            if (open != null) { opened.Add(open.Text); open.Close(); return; }
            if (dialog == null) { dialog = new PreferencesDialog(); dialog.Show(); return; }
            if (buttons.Count == 0) { timer.Stop(); File.WriteAllText(Path.Combine(Application.StartupPath, ""driver.txt""), string.Join(""|"", opened)); mainForm.Close(); return; }
            var button = (Button)dialog.Controls.Find(buttons.Dequeue(), true).Single();
            Control page = button;
            while (!(page is TabPage)) page = page.Parent;
            ((TabControl)page.Parent).SelectedTab = (TabPage)page;
            dialog.BeginInvoke(new Action(button.PerformClick));
        };
        mainForm.Shown += (s, e) => timer.Start();
        Application.Run(mainForm);
    }
}";
    }

    /// <summary>
    /// The TWAIN sources that Preferences lists, from the helper's enumeration: a small program
    /// beside the agent opens Preferences over the agent's own MainForm and notes the sources of
    /// the TWAIN tab.
    /// </summary>
    [Collection("Vendor settings dialogs")]
    public class TwainPreferencesTests
    {
        [Fact]
        public void PreferencesListTheSourcesTheHelperEnumerates()
        {
            // The TWAIN combo box must hold exactly one item, this source name. Several items
            // would be joined with '|' and the comparison would fail.
            Assert.Equal("Stand-in Scanner", VendorSettingsButtonsTests.RunDriver(SourcesDriver));
        }

        /// <summary>
        /// Unlike ButtonsDriver, this driver reads the combo box synchronously inside MainForm's
        /// Shown handler, right after Show returns. The items are taken as they stand at that
        /// moment. Closing MainForm afterwards ends Application.Run, and the driver exits.
        /// </summary>
        private const string SourcesDriver = @"
using System; using System.IO; using System.Linq; using System.Windows.Forms; using Acquisition_Agent;
static class SourcesDriver {
    static void Main() {
        var mainForm = new MainForm(false);
        typeof(Program).GetProperty(""MainForm"").SetValue(null, mainForm);
        mainForm.Shown += (s, e) => {
            var dialog = new PreferencesDialog();
            dialog.Show();
            var sources = (ComboBox)dialog.Controls.Find(""comboBoxTwainDeviceCategories"", true).Single();
            File.WriteAllText(Path.Combine(Application.StartupPath, ""driver.txt""), string.Join(""|"", sources.Items.Cast<object>()));
            dialog.Close();
            mainForm.Close();
        };
        Application.Run(mainForm);
    }
}";
    }

    /// <summary>
    /// A generic camera's button when the agent is set to the still pin driver and not to a
    /// joystick; its own agent, as the setting is read at start. The still pin setting also makes
    /// the alternate buttons the default, so button one comes as ButtonThree.
    /// </summary>
    [Collection("Vendor settings dialogs")]
    public class StillPinButtonTests
    {
        [Fact]
        public void GenericIntraoralCameraReportsTheStillPinButton()
        {
            // A separate agent is needed because the INI is written when RunningAgent is
            // constructed. This argument replaces the default "UseJoyForGeneric=True" line in
            // [General] with "UseStillForGeneric=True".
            using (var agent = new WrappersTests.RunningAgent(true, "UseStillForGeneric=True"))
            {
                var received = agent.Connect("/IntraoralCamera");
                agent.Send("BeginAcquisition", new AcquisitionParameters { Name = "GenericIntraoralCamera", Category = "IntraoralCamera" });

                // The first reply on the connection is expected to be the button report itself,
                // with no Initialized before it.
                Assert.Equal("ButtonThree", WrappersTests.RunningAgent.Next(received).Message);
            }
        }
    }

    /// <summary>
    /// Phosphor plate scans on a machine whose culture writes decimals with a comma; its own agent,
    /// started under the German culture. The scanners' files write the pixel size with a dot.
    /// </summary>
    [Collection("Vendor settings dialogs")]
    public class CommaCulturePixelSpacingTests
    {
        [Fact]
        public void PhosphorPlateReadsThePixelSpacingOfTheScannersFiles()
        {
            // LC_ALL is changed only while the agent and its services start. ProcessStartInfo
            // copies the test process's environment when Run builds it, so the child processes
            // inherit the German locale. The finally block restores the old value even if startup
            // throws; when the saved value is null, setting it removes the variable again.
            var culture = Environment.GetEnvironmentVariable("LC_ALL");
            Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
            WrappersTests.RunningAgent agent;
            try
            {
                agent = new WrappersTests.RunningAgent(true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LC_ALL", culture);
            }

            using (agent)
            {
                // Each pair is a device name and the pixel spacing the agent has to report for it.
                // Each device gets its own connection, because Connect closes the previous client
                // first.
                foreach (var (device, pixelSpacing) in new[] { ("SoProPsPix", 0.03), ("VistaScan", 0.025) })
                {
                    var received = agent.Connect("/PhosphorPlate");
                    agent.Send("BeginAcquisition", new AcquisitionParameters { Name = device, Category = "PhosphorPlate", IsSingleAcquisition = true });
                    var answers = new List<AgentMessage>();
                    // Replies are collected up to and including Completed or Error, so a failed
                    // scan ends the loop instead of waiting. If nothing arrives for 60 seconds,
                    // Next fails the test.
                    do
                    {
                        answers.Add(WrappersTests.RunningAgent.Next(received));
                    }
                    while (answers.Last().Message != "Completed" && answers.Last().Message != "Error");

                    Assert.Equal("Completed", answers.Last().Message);
                    // Single also requires exactly one ImageReady reply. Its Data is
                    // DeviceAttributes JSON, and precision 6 rounds both values to six decimals
                    // before comparing them.
                    Assert.Equal(pixelSpacing, MessageBroker.Deserialize<DeviceAttributes>(answers.Single(a => a.Message == "ImageReady").Data).PixelSpacing, 6);
                }
            }
        }
    }

    /// <summary>
    /// The device and program endpoints of the running agent (port 8844) against the stand-ins
    /// in stubs/, through a WebSocket client as the browser uses them. The agent runs from a
    /// folder of its own, as nobody when root, with an INI that points the vendor settings into
    /// that folder; it runs alone, as the agent start tests also serve port 8844.
    /// </summary>
    [Collection("Acquisition Agent with device stand-ins")]
    public class WrappersTests
    {
        /// <summary>
        /// The collection fixture, shared by all tests in this class. Each test opens its own
        /// WebSocket through it, and opening one closes the previous one.
        /// </summary>
        private readonly RunningAgent _agent;

        /// <summary>
        /// xUnit passes in the collection's single RunningAgent, which is already serving port
        /// 8844.
        /// </summary>
        public WrappersTests(RunningAgent agent)
        {
            _agent = agent;
        }

        [Theory]
        [InlineData("ScanX", "SCANX-STANDIN")]
        [InlineData("CarestreamCS7600", null)]
        [InlineData("Gxps500", "STANDIN-7")]
        [InlineData("SoProPsPix", "PSPIX-STANDIN")]
        [InlineData("DigoraOptime", "DSD-STANDIN-4")]
        [InlineData("VistaScan", "VS-STANDIN-0001")]
        [InlineData("KavoSeOne", null)]
        public void PhosphorPlateScansOnePlate(string device, string serialNumber)
        {
            // A null serial number means the device's attributes are expected to carry none.
            // AssertImageAcquired compares with Equal, so an empty string would not match null.
            AssertImageAcquired(Acquire("/PhosphorPlate", device, "PhosphorPlate"), serialNumber);
        }

        [Fact]
        public void ScanXRefusesACategoryItHasNoModeFor()
        {
            // For a category the device has no mode for, the only reply must be Error. Single
            // fails if Initialized or any other message arrives first.
            Assert.Equal("Error", Acquire("/PhosphorPlate", "ScanX", "IntraoralCamera").Single().Message);
        }

        [Theory]
        [InlineData("Owandy", 32)]
        [InlineData("KavoDevices", 16)]
        public void ConeBeamSendsTheVolumeAsDicomFiles(string device, int files)
        {
            var answers = Acquire("/ConeBeam", device, "ThreeDeeVolume");

            Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Volume" }, answers.Take(5).Select(a => a.Message));
            Assert.Equal($"{{\"Files\":{files},\"Compressed\":false}}", answers[4].Data);
            // One binary frame per file plus one more for the thumbnail. For example, the 32-file
            // row expects 33 binary frames.
            Assert.Equal(files + 1, answers.Count(a => a.Message == Binary));
            Assert.Equal("Completed", answers.Last().Message);
            // The thumbnail is the middle slice as DCMTK's dcmj2pnm renders it, not the uniform placeholder.
            using (var thumbnail = Image.Load<L8>(_agent.LastBinary))
            {
                // The L8 image holds one 8-bit grey value per pixel, and all of them are copied
                // out. A spread above 64 between the darkest and brightest value, on a 0 to 255
                // scale, rules out a flat image.
                var pixels = new L8[thumbnail.Width * thumbnail.Height];
                thumbnail.CopyPixelDataTo(pixels);
                Assert.True(pixels.Max(p => p.PackedValue) - pixels.Min(p => p.PackedValue) > 64, "uniform thumbnail");
            }
        }

        [Fact]
        public void BeginAcquisitionWithoutDataIsRefused()
        {
            var received = _agent.Connect("/ConeBeam");
            // With null data, Send sets Data to null instead of serializing a JSON "null", so the
            // agent gets a request with no parameters.
            _agent.Send("BeginAcquisition", null);

            var answer = RunningAgent.Next(received);
            Assert.Equal("Error", answer.Message);
            Assert.Contains("BeginAcquisition in ConeBeamBehavior carries no parameters.", answer.Data);
        }

        [Fact]
        public void TwainAcquiresFromTheSourceTheHelperLists()
        {
            var answers = Acquire("/Twain", "Stand-in Scanner", "DigitalSensor");

            AssertImageAcquired(answers, null);
            // Index 3 can be trusted to be ImageReady because AssertImageAcquired has just checked
            // the full order of messages.
            Assert.Contains("\"SourceName\":\"Stand-in Scanner\"", answers[3].Data);
        }

        [Theory]
        [InlineData("GenericIntraoralCamera")]
        [InlineData("DexisDexcam3")]
        [InlineData("SoProActeon")]
        [InlineData("DigitalDocIris")]
        public void IntraoralCameraReportsTheCameraButton(string camera)
        {
            var received = _agent.Connect("/IntraoralCamera");
            _agent.Send("BeginAcquisition", new AcquisitionParameters { Name = camera, Category = "IntraoralCamera" });

            // With the fixture's INI line UseJoyForGeneric=True, each of these cameras reports
            // ButtonOne as its first reply. StillPinButtonTests covers the still pin setting.
            Assert.Equal("ButtonOne", RunningAgent.Next(received).Message);
        }

        [Fact]
        public void IntraoralCameraTunesTheCameraItWasNamed()
        {
            var received = _agent.Connect("/IntraoralCamera");
            _agent.Send("BeginAcquisition", new AcquisitionParameters { Name = "Stand-in Camera", Category = "IntraoralCamera" });
            // TuneCamera goes out right after BeginAcquisition, on the same connection and without
            // data. The test expects TuningComplete to be the first reply, with nothing from the
            // acquisition before it.
            _agent.Send("TuneCamera", null);

            Assert.Equal("TuningComplete", RunningAgent.Next(received).Message);
        }

        [Fact]
        public void LegacyCaptureDialogCapturesTheFrozenFrame()
        {
            var received = _agent.Connect("/LegacyIntraoralCamera");
            _agent.Send("BeginAcquisition", new AcquisitionParameters { Name = "LegacyCaptureDevice", Category = "IntraoralCamera", IsSingleAcquisition = true });
            var answers = new List<AgentMessage> { RunningAgent.Next(received), RunningAgent.Next(received) };
            // Keys are sent only after the second reply has come back as Armed, so the capture
            // window has a state to react to.
            Assert.Equal("Armed", answers[1].Message);

            // F freezes the video, a second F captures the frozen frame.
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", "search --sync --onlyvisible --name \"Legacy Video Capture - Stand-in Camera\" "
                + "windowfocus --sync key --delay 500 f f") { UseShellExecute = false }))
            {
                // xdotool waits (--sync) until a visible window with that title exists, focuses
                // it, and types f twice with 500 ms between the keys. If the window never shows,
                // xdotool keeps searching, so after 30 seconds it is killed and the test fails.
                if (!xdotool.WaitForExit(30000))
                {
                    xdotool.Kill();
                    Assert.Fail("capture dialog not shown");
                }
            }

            do
            {
                // The list already holds the first two replies, so AssertImageAcquired sees the
                // whole sequence starting at Initialized.
                answers.Add(RunningAgent.Next(received));
            }
            while (answers.Last().Message != "Completed" && answers.Last().Message != "Error");

            AssertImageAcquired(answers, null);
        }

        [Fact]
        public void LegacyIntraoralCameraTakesTheDtxStudioImage()
        {
            // The serial number here is the one the exporting program's image carries, checked
            // through the ImageReady attributes.
            AssertImageAcquired(Acquire("/LegacyIntraoralCamera", "DexisDexcam4", "IntraoralCamera"), "DTX-STANDIN");
        }

        [Theory]
        [InlineData("RomexisSoftware", "\"BridgeKey\":\"1000\"")]
        [InlineData("DexisSoftware", "\"BridgeKey\":\"DEXIS\"")]
        [InlineData("SidexisSoftware", "\"BridgeKey\":\"")]
        [InlineData("JMoritaSoftware", "\"BridgeKey\":\"IDX1\"")]
        [InlineData("VatechSoftware", ".png\"")]
        [InlineData("DtxStudioSoftware", "\"BridgeKey\":\"opp-")]
        [InlineData("iTeroSoftware", "/viewer/5")]
        [InlineData("PrexionSoftware", "\"PerformAutoRotate\":false")]
        public void SoftwareBridgeImportsTheProgramsNewImage(string program, string bridgeKey)
        {
            var answers = Acquire("/SoftwareBridge", program, "DigitalSensor");

            AssertImageAcquired(answers, null);
            // bridgeKey is a fragment searched for in the ImageReady JSON, not always a whole key.
            // Depending on the row it matches a key prefix, a file extension, a URL path or a
            // different field.
            Assert.Contains(bridgeKey, answers[3].Data);
        }

        [Fact]
        public void PrexionTakesThePatientsDateOfBirth()
        {
            AssertImageAcquired(Acquire("/SoftwareBridge", "PrexionSoftware", "DigitalSensor"), null);
            // The receiving program appends one line per patient to this file in the agent's
            // folder. The expected line joins id, first name, last name, gender letter and date of
            // birth with '|'.
            Assert.Contains("1234|John|Doe|M|19800101", File.ReadAllLines(Path.Combine(_agent.Directory, "PreXionPatients.txt")));
        }

        [Fact]
        public void CarestreamOpensTheImageItAcquired()
        {
            var answers = Acquire("/SoftwareBridge", "CarestreamSoftware", "DigitalSensor");
            AssertImageAcquired(answers, null);
            // BridgeKey in the ImageReady data is sent back in OpenImage. The program's log must
            // then contain D.rvg, the patient folder and this key joined as one path.
            string image = MessageBroker.Deserialize<Acquisition_Agent.Models.SoftwareBridgeDeviceAttributes>(answers[3].Data).BridgeKey;

            // The second request needs its own connection; Connect closes the one Acquire opened.
            var received = _agent.Connect("/SoftwareBridge");
            _agent.Send("OpenImage", OpenImage("CarestreamSoftware", image));
            Assert.Equal("ImageOpened", RunningAgent.Next(received).Message);
            Assert.Contains(Path.Combine("D.rvg", "D0001234", image), File.ReadAllText(Path.Combine(_agent.Directory, "Carestream", "Carestream.txt")));
        }

        [Fact]
        public void CarestreamReportsAnAcquisitionTheProgramRefuses()
        {
            // Only the final reply is checked, whatever arrived before it.
            var answer = Acquire("/SoftwareBridge", "CarestreamSoftware", "ThreeDeeVolume").Last();

            // Mono's Control.Invoke passes the wrapper's "TWAcquire returned: TI_UNSUPPORTED" on wrapped.
            Assert.Equal("Error", answer.Message);
            Assert.Contains("SoftwareBridgeBehavior", answer.Data);
        }

        [Fact]
        public void ShadewaveImportsThePhotoOfTheSessionItOpened()
        {
            var answers = Acquire("/SoftwareBridge", "ShadewaveSoftware", "IntraoralCamera");

            Assert.Equal(new[] { "Initialized", "Armed", "ImageReady", "Image", Binary, "Thumbnail", Binary, "Completed" }, answers.Select(a => a.Message));
            // There is no Triggered step here, so ImageReady is at index 2 instead of 3. That is
            // why AssertImageAcquired is not used for this test.
            Assert.Contains("\"BridgeKey\":\"SW", answers[2].Data);
        }

        [Theory]
        [InlineData("DSCoreSoftware", "impression-")]
        [InlineData("iTeroSoftware", "/viewer/5")]
        public void SoftwareBridgeImportsTheScannedModel(string program, string bridgeKey)
        {
            // With isImageAcquisition false the reply names Model instead of Image. The shape
            // stays the same, with one binary frame after Model and one after Thumbnail.
            var answers = Acquire("/SoftwareBridge", program, "ThreeDeeModel", isImageAcquisition: false);

            Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Model", Binary, "Thumbnail", Binary, "Completed" }, answers.Select(a => a.Message));
            Assert.Contains(bridgeKey, answers[3].Data);
        }

        [Theory]
        [InlineData("VixWinSoftware")]
        [InlineData("ImageWorksSoftware")]
        [InlineData("ActeonAisSoftware")]
        [InlineData("JMoritaSoftware")]
        public void SoftwareBridgeImportsTheProgramsNewVolume(string program)
        {
            var answers = Acquire("/SoftwareBridge", program, "ThreeDeeVolume", isImageAcquisition: false);

            Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Volume" }, answers.Take(5).Select(a => a.Message));
            // Each of these programs yields eight uncompressed files in the fixture's folder. The
            // binary frames that follow Volume are not counted in this test.
            Assert.Equal("{\"Files\":8,\"Compressed\":false}", answers[4].Data);
            Assert.Equal("Completed", answers.Last().Message);
        }

        [Theory]
        [InlineData("ThreeDeeVolume")]
        [InlineData("ThreeDeeModel")]
        public void DtxStudioSendsThePreviewOfTheNewScan(string category)
        {
            var answers = Acquire("/SoftwareBridge", "DtxStudioSoftware", category);

            AssertImageAcquired(answers, null);
            // With either category the result is a still preview that passes AssertImageAcquired,
            // and its BridgeKey is the empty string.
            Assert.Contains("\"BridgeKey\":\"\"", answers[3].Data);
        }

        [Fact]
        public void SidexisNeedsTheDateOfBirth()
        {
            // Passing null replaces Acquire's default date of birth. The refusal must be the only
            // reply, so Single fails if Initialized arrives first.
            var answer = Acquire("/SoftwareBridge", "SidexisSoftware", "DigitalSensor", null).Single();

            Assert.Equal("Error", answer.Message);
            Assert.Contains("SIDEXIS requires a patient date of birth!", answer.Data);
        }

        [Theory]
        [InlineData("SidexisSoftware", "A|1234|Doe|John|01.01.1980|77")]
        [InlineData("DexisSoftware", "DA0001234|Doe|John|")]
        [InlineData("ShadewaveSoftware", "case|77", "ShadewavePatients.txt")]
        [InlineData("PrexionSoftware", "open|1234", "PreXionPatients.txt")]
        public void SoftwareBridgeOpensTheImageInTheProgram(string program, string patient, string log = "Patients.txt")
        {
            var received = _agent.Connect("/SoftwareBridge");
            // Every row opens key 77 for patient 1234. The expected start of the logged line shows
            // how each program received the patient.
            _agent.Send("OpenImage", OpenImage(program, "77"));

            Assert.Equal("ImageOpened", RunningAgent.Next(received).Message);
            // The log may be written after ImageOpened arrives, so WaitFor polls for up to its
            // default 10 seconds for the file and for a line starting with the expected text. On
            // failure, that text is the assertion message.
            Assert.True(RunningAgent.WaitFor(() => File.Exists(Path.Combine(_agent.Directory, log)) &&
                File.ReadLines(Path.Combine(_agent.Directory, log)).Any(line => line.StartsWith(patient))), patient);
        }

        [Fact]
        public void RomexisReportsAnImageItDoesNotHold()
        {
            var received = _agent.Connect("/SoftwareBridge");
            // Key 999 is one the program does not hold, so the only reply must be an Error that
            // names the bridge call.
            _agent.Send("OpenImage", OpenImage("RomexisSoftware", "999"));

            var answer = RunningAgent.Next(received);
            Assert.Equal("Error", answer.Message);
            Assert.Contains("Romexis bridge call Dx", answer.Data);
        }

        [Theory]
        [InlineData("Romexis", "tmp/PmBridge/patients.txt", "4321|Roe|Ann|19800101")]
        [InlineData("Dexis", "Patients.txt", "DA0004321|Roe|Ann|")]
        public void BridgePatientHandsThePatientToTheProgram(string bridge, string patientLog, string patient)
        {
            var received = _agent.Connect("/Bridge");
            _agent.Send("BridgePatient", new BridgePatientParameters
            {
                Bridge = bridge, PatientId = 4321, LastName = "Roe", FirstName = "Ann", DateOfBirth = 315532800000, Gender = "Female"
            });

            Assert.Equal("PatientBridged", RunningAgent.Next(received).Message);
            // The first row's log is under tmp, which Run sets as TMPDIR for the agent and the
            // programs it starts. The file is polled because it may appear after PatientBridged.
            Assert.True(RunningAgent.WaitFor(() => File.ReadLines(Path.Combine(_agent.Directory, patientLog)).Any(line => line.StartsWith(patient))), patient);
        }

        [Theory]
        [InlineData("Handy", "HDY0001")]
        [InlineData("DCAir", null)]
        [InlineData("AgentNative", "AGN-STANDIN-01")]
        [InlineData("OwandySensor", null)]
        [InlineData("IRayPluto", "PLUTO-STANDIN")]
        [InlineData("Sirona", "SIRONA-STANDIN")]
        [InlineData("Schick", "CDR-STANDIN")]
        [InlineData("GxPictureSensor", "STANDIN-1")]
        [InlineData("CARINA", "BAE-STANDIN")]
        [InlineData("EzSensor", "EZS-STANDIN")]
        [InlineData("Acuity", null)]
        [InlineData("e2v", "16909060")]
        [InlineData("Jazz", "JAZZ-STANDIN")]
        [InlineData("Hamamatsu", "4242")]
        public void IntraoralSensorTakesOneExposure(string device, string serialNumber)
        {
            var answers = Acquire("/IntraoralSensor", device, "DigitalSensor");

            // A sensor may send one preview (message and its binary) before the image.
            var preview = answers.FindIndex(a => a.Message == "PreviewImage");
            if (preview >= 0)
            {
                // RemoveRange(preview, 2) drops the PreviewImage reply and the binary frame after
                // it, so what remains should match the nine-message sequence. Only the first
                // preview is removed.
                answers.RemoveRange(preview, 2);
            }

            AssertImageAcquired(answers, serialNumber);
        }

        [Fact]
        public void DexisSensorIsRefusedWithoutALicence()
        {
            var answer = Acquire("/IntraoralSensor", "Dexis", "DigitalSensor").Single();

            Assert.Equal("Error", answer.Message);
            // The refusal must be the only reply. Its text carries the return code of the device's
            // initialization.
            Assert.Contains("Dexis sensor Initialize failed. Code: -2", answer.Data);
        }

        [Theory]
        [InlineData("Planmeca", "Panoramic", "PM-STANDIN-0001")]
        [InlineData("Gxdp700", "Cephalometric", "STANDIN-6")]
        public void DigitalPanCephTakesOneImage(string device, string category, string serialNumber)
        {
            // Each row sends its own category, panoramic or cephalometric, and expects the same
            // nine-message sequence and the row's serial number.
            AssertImageAcquired(Acquire("/DigitalPanCeph", device, category), serialNumber);
        }

        /// <summary>
        /// Connect's handler uses this as the message name for a binary frame, with the frame's
        /// byte count as Data, so a frame can be checked against the size another message
        /// announced.
        /// </summary>
        private const string Binary = "<binary>";

        /// <summary>
        /// Checks the exact nine-reply order of a still image. The Error check comes first so that
        /// a failure shows the agent's text instead of a list mismatch. Index 3 is ImageReady,
        /// whose DeviceAttributes give the serial; index 4 is Image and index 5 its frame, and
        /// comparing their Data requires Image to state the frame's length in bytes.
        /// </summary>
        private static void AssertImageAcquired(IList<AgentMessage> answers, string serialNumber)
        {
            Assert.True(answers.Last().Message != "Error", answers.Last().Data);
            Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Image", Binary, "Thumbnail", Binary, "Completed" },
                answers.Select(a => a.Message));
            Assert.Equal(serialNumber, MessageBroker.Deserialize<DeviceAttributes>(answers[3].Data).SerialNumber);
            Assert.Equal(answers[4].Data, answers[5].Data);
        }

        /// <summary>
        /// Every OpenImage request names patient 1234, John Doe, male, with the same date of birth
        /// as Acquire's default, so the programs' logs can be checked against fixed text.
        /// </summary>
        private static OpenImage OpenImage(string program, string bridgeKey)
        {
            return new OpenImage
            {
                Name = program, BridgeKey = bridgeKey, PreferredPatientId = "1234", LastName = "Doe", FirstName = "John", DateOfBirth = 315532800000, Gender = "Male"
            };
        }

        /// <summary>
        /// Opens the endpoint, sends one BeginAcquisition for patient 1234, and collects replies up
        /// to and including Completed or Error. Passing null for dateOfBirth sends the request with
        /// no date of birth. Each Next waits up to 60 seconds, so a device that never finishes
        /// fails with "no answer".
        /// </summary>
        private List<AgentMessage> Acquire(string endpoint, string device, string category, long? dateOfBirth = 315532800000, bool isImageAcquisition = true)
        {
            var received = _agent.Connect(endpoint);
            _agent.Send("BeginAcquisition", new AcquisitionParameters
            {
                Name = device, Category = category, IsSingleAcquisition = true, IsImageAcquisition = isImageAcquisition, PatientId = "1234",
                PreferredPatientId = "1234", FirstName = "John", LastName = "Doe", DateOfBirth = dateOfBirth, Gender = "Male"
            });

            var answers = new List<AgentMessage>();
            do
            {
                answers.Add(RunningAgent.Next(received));
            }
            while (answers.Last().Message != "Completed" && answers.Last().Message != "Error");

            return answers;
        }

        /// <summary>The agent process, started once for these tests.</summary>
        public sealed class RunningAgent : IDisposable
        {
            /// <summary>
            /// As root, programs start through setpriv as uid and gid 65534, and XAUTHORITY is
            /// pointed at the folder's copy.
            /// </summary>
            private readonly bool _isRoot = Environment.UserName == "root";
            private readonly Process _process;
            /// <summary>
            /// Services started beside the agent. Dispose kills any that are still running.
            /// </summary>
            private readonly List<Process> _services = new List<Process>();
            /// <summary>
            /// Each URL gets its own free loopback port when the object is built, before WriteIni
            /// puts the URLs in the INI and the services start on them. Two of them carry a path
            /// after the port.
            /// </summary>
            private readonly string _dtxBridgeUrl = LoopbackUrl(), _iDixelUrl = LoopbackUrl() + "/idixel", _ezBridgeUrl = LoopbackUrl() + "/ezbridge",
                _shadewaveUrl = LoopbackUrl(), _iTeroUrl = LoopbackUrl(), _dsCoreUrl = LoopbackUrl();
            /// <summary>
            /// The single open client. Connect replaces it, so only one endpoint is in use at a
            /// time.
            /// </summary>
            private WebSocket _client;

            /// <summary>
            /// The parameterless constructor xUnit uses for the collection fixture: it starts the
            /// services and the agent with the joystick camera line.
            /// </summary>
            public RunningAgent() : this(true)
            {
            }

            /// <summary>Prepares the agent's folder, and starts the agent when asked.</summary>
            internal RunningAgent(bool startAgent, string cameraButton = "UseJoyForGeneric=True")
            {
                // A new GUID-named folder for each instance, so separate RunningAgents never share
                // files. Only the data folder under the common application data path is common to
                // all of them.
                Directory = Path.Combine(Path.GetTempPath(), "WrappersTests_" + Guid.NewGuid().ToString("N"));
                // Copies the whole test output folder, which holds the agent, its libraries and
                // the programs it calls.
                CopyFolder(AppDomain.CurrentDomain.BaseDirectory, Directory);
                // Shared and C:/YCINC: the PreXion and OneSystem installations' folders (OneSystem's is C:\YCINC).
                foreach (var folder in new[] { "home", "tmp", "Correction", "Pluto", "Images", "Carestream", "Shared", Path.Combine("C:", "YCINC") })
                {
                    // The type is written as System.IO.Directory because this class's own
                    // Directory property hides the type name.
                    System.IO.Directory.CreateDirectory(Path.Combine(Directory, folder));
                }

                // Files the INI points at: a calibration INI in one sensor's work directory, an
                // empty correction file and an empty mailbox. The correction file's name is the
                // serial number one IntraoralSensorTakesOneExposure row expects.
                File.WriteAllText(Path.Combine(Directory, "Pluto", "calib.ini"), "[else]\nCfg_ChamferingLength=40\n");
                File.WriteAllText(Path.Combine(Directory, "Correction", "16909060.cor"), string.Empty);
                File.WriteAllText(Path.Combine(Directory, "Agent.mbx"), string.Empty);
                // The INI is written before chmod runs, so programs running as nobody can read it
                // too.
                WriteIni(cameraButton);
                var xauthority = Environment.GetEnvironmentVariable("XAUTHORITY");
                // Only as root is the display's authority file copied in; Run then points
                // XAUTHORITY at the copy so programs started as nobody can use the display.
                if (_isRoot && File.Exists(xauthority))
                {
                    File.Copy(xauthority, Path.Combine(Directory, "xauth"));
                }

                // Opens every file and folder to all users. a+rwX adds execute only to folders and
                // to files that are already executable.
                Run("chmod", $"-R a+rwX \"{Directory}\"").WaitForExit();
                // The DSD software's data folder, which its installation leaves writable for everyone.
                var dsdFolder = System.IO.Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Acquisition Agent", "DSD"));
                // chmod runs on the parent, so the agent's folder under the common data path is
                // opened along with its DSD subfolder.
                Run("chmod", $"-R a+rwX \"{dsdFolder.Parent.FullName}\"").WaitForExit();
                // Another agent still serving port 8844 would take these requests.
                Assert.True(WaitFor(IsPortFree, 120), "port 8844 in use");
                // With startAgent false nothing more starts and _process stays null. Connect
                // checks _process.HasExited, so it needs a started agent.
                if (startAgent)
                {
                    // The vendor services run beside the agent, on the addresses its INI names.
                    _services.Add(Run("mono", $"\"{Path.Combine(Directory, "DtxStudioBridge.exe")}\" {_dtxBridgeUrl}/"));
                    // i-Dixel exports into the agent's folders, as the agent's user.
                    _services.Add(Start("IDixelService.exe", $"{_iDixelUrl}/"));
                    // This service starts through Start, so it runs as nobody when root, with a
                    // --service flag before its URL. The URLs get a trailing slash here but not in
                    // the INI.
                    _services.Add(Start("EzBridge.exe", $"--service {_ezBridgeUrl}/"));
                    _services.Add(Run("mono", $"\"{Path.Combine(Directory, "ShadewaveService.exe")}\" {_shadewaveUrl}/"));
                    // The client id, secret and key passed here are the same values WriteIni puts
                    // in the INI, so the agent's requests carry the credentials these services are
                    // started with.
                    _services.Add(Run("mono", $"\"{Path.Combine(Directory, "ITeroService.exe")}\" {_iTeroUrl}/ agent secret"));
                    _services.Add(Run("mono", $"\"{Path.Combine(Directory, "DSCoreService.exe")}\" {_dsCoreUrl}/ key"));
                    // The install step may take up to 30 seconds to finish before the agent
                    // starts. Its Process is not kept, so Dispose does not kill it.
                    Start("AIS.exe", "--install").WaitForExit(30000);
                    // The agent starts last, after every service it calls has been launched.
                    _process = Start("Acquisition Agent.exe");
                }
            }

            /// <summary>
            /// The prepared folder. Tests read the programs' logs and files from here.
            /// </summary>
            public string Directory { get; }

            /// <summary>The last binary frame the agent sent.</summary>
            public byte[] LastBinary { get; private set; }

            /// <summary>Runs a program of the folder under Mono, as nobody when root.</summary>
            public Process Start(string program, string arguments = "")
            {
                // chmod runs again before every start, so files written since construction, such
                // as a compiled Driver.exe, are open to nobody as well.
                Run("chmod", $"-R a+rwX \"{Directory}\"").WaitForExit();
                var mono = $"mono \"{Path.Combine(Directory, program)}\" {arguments}";
                // As root, setpriv switches to uid and gid 65534 and clears supplementary groups
                // before running Mono. Otherwise sh -c runs the command line, with the program
                // path in double quotes inside single quotes.
                return _isRoot ? Run("setpriv", "--reuid=65534 --regid=65534 --clear-groups " + mono) : Run("sh", $"-c '{mono}'");
            }

            public void Dispose()
            {
                // Teardown order: close the client, kill the agent and wait up to 10 seconds, kill
                // the services that are still running, and only then delete the folder.
                _client?.Close();
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                }

                _process?.WaitForExit(10000);
                foreach (var service in _services.Where(s => !s.HasExited))
                {
                    service.Kill();
                }
                // Programs the agent started may still be closing in the folder.
                for (var i = 0; i < 10 && System.IO.Directory.Exists(Directory); i++)
                {
                    // Up to ten tries, one second apart. An IOException while files are still in
                    // use leaves the folder in place, and after ten failures it stays.
                    try
                    {
                        System.IO.Directory.Delete(Directory, true);
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }

            /// <summary>
            /// Opens a new WebSocket to the endpoint and returns the queue its handler fills. Text
            /// frames are parsed as AgentMessage; binary frames become a Binary entry with the
            /// length as Data and are also kept in LastBinary. Connection attempts repeat every 500
            /// ms for up to 60 seconds and stop early if the agent has exited, in which case the
            /// test fails with "agent not listening".
            /// </summary>
            public BlockingCollection<AgentMessage> Connect(string endpoint)
            {
                // Closing the previous client first means its queue stops filling, and a single
                // connection to the agent is in use.
                _client?.Close();
                var received = new BlockingCollection<AgentMessage>();
                _client = new WebSocket("ws://127.0.0.1:8844" + endpoint);
                _client.OnMessage += (sender, e) =>
                {
                    // LastBinary is set before the entry is queued, so a test that has taken the
                    // Binary entry already sees that frame in LastBinary.
                    if (!e.IsText)
                    {
                        LastBinary = e.RawData;
                    }

                    received.Add(e.IsText
                        ? MessageBroker.Deserialize<AgentMessage>(e.Data)
                        : new AgentMessage { Message = Binary, Data = e.RawData.Length.ToString() });
                };
                // The handler is attached before the first Connect, so no early message is missed.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (_client.ReadyState != WebSocketState.Open && DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    _client.Connect();
                    // A refused attempt leaves ReadyState short of Open, and the loop waits 500 ms
                    // before trying again.
                    if (_client.ReadyState != WebSocketState.Open)
                    {
                        Thread.Sleep(500);
                    }
                }

                Assert.True(_client.ReadyState == WebSocketState.Open, "agent not listening");
                return received;
            }

            public void Send(string message, object data)
            {
                // The payload is serialized twice: data becomes a JSON string placed in Data, and
                // then the whole AgentMessage is serialized. Replies are built the same way, which
                // is why tests call Deserialize on their Data.
                _client.Send(MessageBroker.Serialize(new AgentMessage { Message = message, Data = data == null ? null : MessageBroker.Serialize(data) }));
            }

            /// <summary>True once the condition holds, polling for up to the given seconds.</summary>
            public static bool WaitFor(Func<bool> condition, int seconds = 10)
            {
                // Polls every 200 ms. The condition is checked once more after the loop ends, so
                // it runs at least twice, and a condition that turns true right at the deadline
                // still counts.
                var deadline = DateTime.UtcNow.AddSeconds(seconds);
                while (!condition() && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }

                return condition();
            }

            public static AgentMessage Next(BlockingCollection<AgentMessage> received)
            {
                // Waits up to 60 seconds for the next reply; on timeout the test fails with "no
                // answer".
                Assert.True(received.TryTake(out var message, TimeSpan.FromSeconds(60)), "no answer");
                return message;
            }

            /// <summary>Ports handed out so far: a port just freed can be given again, and two services would then share it.</summary>
            private static readonly HashSet<int> GivenPorts = new HashSet<int>();

            /// <summary>
            /// Binds port 0 on loopback, reads the port the system chose, and releases it. If that
            /// port was handed out before, it asks again. The static set grows for the life of the
            /// test process, so no port is given twice, and the lock guards the set when several
            /// callers use it.
            /// </summary>
            private static string LoopbackUrl()
            {
                lock (GivenPorts)
                {
                    int port;
                    do
                    {
                        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                        listener.Start();
                        port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                        listener.Stop();
                    }
                    while (!GivenPorts.Add(port));

                    return $"http://127.0.0.1:{port}";
                }
            }

            /// <summary>
            /// Binding 8844 on loopback succeeds only when nothing else listens there. The listener
            /// is stopped straight away, so the check itself leaves the port free.
            /// </summary>
            private static bool IsPortFree()
            {
                try
                {
                    var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 8844);
                    listener.Start();
                    listener.Stop();
                    return true;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;
                }
            }

            /// <summary>
            /// Writes the INI from scratch: the camera button line and JoyNum in [General], then
            /// one section per vendor with paths inside this folder and URLs on the loopback ports
            /// chosen for the services. The final empty string makes the file end with a newline.
            /// </summary>
            private void WriteIni(string cameraButton)
            {
                // One Correction folder serves the correction settings of several sensors.
                string correction = Path.Combine(Directory, "Correction");
                File.WriteAllText(Path.Combine(Directory, "Acquisition Agent.ini"), string.Join("\n",
                    "[General]", cameraButton, "JoyNum=0",
                    "[DtxStudio]", "DtxBridgeUrl=" + _dtxBridgeUrl,
                    "[JMorita]", "IDixelServiceUrl=" + _iDixelUrl,
                    "[Vatech]", "EzBridgeServiceUrl=" + _ezBridgeUrl, "EzBridgePath=" + Path.Combine(Directory, "EzBridge.exe"),
                    "[Nci]", "NciLibraryPath=" + Path.Combine(Directory, "libNCI.so"),
                    "[Handy]", "HandyCorrectionFilePath=" + correction,
                    "[Acuity]", "AcuityConfigDirectory=" + correction,
                    "[e2v]", "e2vCorrectionPath=" + correction,
                    "[DCAir]", "DCAirCorrectionFilePath=" + correction,
                    "[Dexis]", "DexisCorrectionFilePath=" + correction, "CarinaCorrectionFilePath=" + correction, "DexisApplicationPath=" + Directory, "DexisImagesPath=" + Path.Combine(Directory, "Images"),
                    "[IRayPluto]", "IRayPlutoWorkDirectory=" + Path.Combine(Directory, "Pluto"),
                    "[Sidexis]", "SidexisPath=" + Directory, "SlidaMailboxPath=" + Directory, "SlidaMailboxFile=Slida.mbx",
                    "AgentMailboxPath=" + Directory, "AgentMailboxFile=Agent.mbx",
                    "[Carestream]", "CarestreamPatientsPath=" + Path.Combine(Directory, "Carestream"),
                    "[Shadewave]", "ShadewaveURL=" + _shadewaveUrl,
                    "[iTero]", "iTeroBaseUrl=" + _iTeroUrl, "iTeroOAuthBaseUrl=" + _iTeroUrl, "iTeroClientId=agent", "iTeroClientSecret=secret", "iTeroAccountId=1001", "iTeroDoctorId=D1",
                    "[DSCore]", "DSCoreApiURL=" + _dsCoreUrl, "DSCoreAppURL=" + _dsCoreUrl + "/app", "DSCoreAPIKey=key",
                    "[PreXion]", "PreXionApplicationPath=" + Directory, "PreXionOutputJPEGDirectory=" + Path.Combine(Directory, "Output"), "PreXionSharedFolder=" + Path.Combine(Directory, "Shared"),
                    "[ImageWorks]", "OneRunPath=" + Path.Combine(Directory, "OneRun.exe"),
                    "[VixWin]", "VixWinSearchPatFolder=True", "VixWinVolumesPath=" + Path.Combine(Directory, "VixWin", "Volumes"), string.Empty));
            }

            /// <summary>
            /// Copies the files, then recurses into each subfolder. File.Copy is called without
            /// overwrite, and the target is a new GUID-named folder.
            /// </summary>
            private static void CopyFolder(string source, string target)
            {
                System.IO.Directory.CreateDirectory(target);
                foreach (var file in System.IO.Directory.GetFiles(source))
                {
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
                }

                foreach (var folder in System.IO.Directory.GetDirectories(source))
                {
                    CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
                }
            }

            /// <summary>
            /// Starts a process in the folder with its own HOME and TMPDIR, so the programs' home
            /// and temp files land there. XAUTHORITY is redirected only when running as root.
            /// </summary>
            private Process Run(string fileName, string arguments)
            {
                var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Directory };
                startInfo.EnvironmentVariables["HOME"] = Path.Combine(Directory, "home");
                startInfo.EnvironmentVariables["TMPDIR"] = Path.Combine(Directory, "tmp");
                // Mono's machine registry (HKEY_USERS for the Jazz settings), which nobody may create under /etc.
                startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Directory, "registry");
                // MONO_IOMAP=all makes Mono map Windows path spellings, such as backslashes and
                // letter case, onto the file system.
                startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
                if (_isRoot)
                {
                    startInfo.EnvironmentVariables["XAUTHORITY"] = Path.Combine(Directory, "xauth");
                }

                return Process.Start(startInfo);
            }
        }
    }
}
