/*
 * Runs the agent's MainForm inside a compiled driver program in a scratch folder and talks to it
 * over WebSocket through AgentClient, one connection per endpoint. Each import writes the wanted
 * path or names to pick.txt, sends BeginAcquisition and collects message names and binary parts
 * until Completed or Error. Meanwhile the driver's timer finds the agent's modal file dialog,
 * types the picked name and presses Open. The constructor's INI sets the dialogs' starting folder,
 * a gamma filter for FileImport and the volume download folder, all of which the tests check in
 * the output.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agent.Common;
using Agent.Common.Models;
using Agent.Common.Models.Dto;
using BitMiracle.LibTiff.Classic;
using Microsoft.CSharp;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// /FileImport, /MultiFileImport and /Share through the running agent on ws://127.0.0.1:8844.
    /// A small program beside the agent runs its MainForm (as nobody when root) and answers the
    /// agent's file dialogs with the paths in pick.txt, as the user would pick them.
    /// </summary>
    [Collection("Agent processes")]
    public class ImagingAgentTests : ProgramFolderTest, IDisposable
    {
        private readonly string _files;
        private readonly Process _agent;

        public ImagingAgentTests() : base("ImagingAgentTests")
        {
            _files = Path.Combine(_directory, "files");
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The whole build output is copied with subfolders kept, so SimulationImages and the
            // agent's libraries sit beside the driver.
            foreach (var file in Directory.GetFiles(baseDirectory, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(_directory, file.Substring(baseDirectory.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            Directory.CreateDirectory(Path.Combine(_directory, "Downloads"));
            // The dialogs open in the folder of the files to pick.
            Directory.CreateDirectory(_files);
            // InitialDirectory points the dialogs at _files, so a multiple pick can use bare file
            // names; GammaAmount=200 is what the first test's pixel check depends on.
            File.WriteAllText(Path.Combine(_directory, "Acquisition Agent.ini"), "[General]\nInitialDirectory=" + _files +
                "\n[Filter_FileImport]\nApplyGamma=True\nGammaAmount=200\n[Dicom]\nThreeDeeVolumeDownloadDirectory=" + Path.Combine(_directory, "Downloads") + "\n");
            foreach (var sample in new[] { "DigitalSensor/sensor.png", "PhosphorPlate/plate.png", "ThreeDeeModel/model.stl", "ThreeDeeVolume/volume.dcm" })
            {
                File.Copy(Path.Combine(_directory, "SimulationImages", sample), Path.Combine(_files, Path.GetFileName(sample)));
            }

            // The agent may be built as an .exe or a .dll; the first that exists is referenced
            // when compiling the driver.
            var agentAssembly = new[] { "Acquisition Agent.exe", "Acquisition Agent.dll" }.Select(name => Path.Combine(_directory, name)).First(File.Exists);
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Windows.Forms.dll", agentAssembly },
                Path.Combine(_directory, "ImportDriver.exe")) { GenerateExecutable = true };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, ImportDriver);
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            OpenFolder();
            // The agent runs inside the driver, so _agent is the driver process, and killing it in
            // Dispose ends the agent too.
            _agent = StartProgram("ImportDriver.exe", string.Empty);
        }

        public void Dispose()
        {
            // The driver is still running after each test, so it is killed here, with up to ten
            // seconds for it to exit before the folder is deleted.
            if (!_agent.HasExited)
            {
                _agent.Kill();
                _agent.WaitForExit(10000);
            }

            Directory.Delete(_directory, true);
        }

        [Fact]
        public void FileImportSendsAnImageAModelAndAVolumeSeriesAndRefusesAWrongModel()
        {
            var sensor = Path.Combine(_files, "sensor.png");
            var model = Path.Combine(_files, "model.stl");
            var volume = Path.Combine(_files, "volume.dcm");
            using (var client = new AgentClient("ws://127.0.0.1:8844/FileImport"))
            {
                // In the expected sequences # marks each binary part, and parts holds those
                // payloads in order, so parts[0] here is the image itself.
                var (names, _, parts) = Import(client, "FileImport", "DigitalSensor", sensor);
                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Image", "#", "Thumbnail", "#", "Completed" }, names);
                // Gamma 200 maps a value v to 255·sqrt(v/255): for example 64 gives
                // 255·sqrt(0.251) ≈ 127.75, rounded to 128.
                using (var image = Image.Load<L8>(parts[0]))
                using (var sample = Image.Load<L8>(sensor))
                {
                    // Gamma 200 from the INI's Filter_FileImport section.
                    Assert.Equal((byte)Math.Round(255 * Math.Sqrt(sample[40, 20].PackedValue / 255.0)), image[40, 20].PackedValue);
                }

                (names, _, parts) = Import(client, "FileImport", "ThreeDeeModel", model);
                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Model", "#", "Thumbnail", "#", "Completed" }, names);
                // A model is passed through byte for byte.
                Assert.Equal(File.ReadAllBytes(model), parts[0]);

                // Two copies of the volume sample form a two-file series, each sent as its own
                // binary part before the thumbnail.
                var series = new[] { Path.Combine(_files, "slice1.dcm"), Path.Combine(_files, "slice2.dcm") };
                Array.ForEach(series, slice => File.Copy(volume, slice));
                (names, _, parts) = Import(client, "FileImport", "ThreeDeeVolume", series);
                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Volume", "#", "#", "Thumbnail", "#", "Completed" }, names);
                // parts[1] is the second slice, which must equal the sample it was copied from.
                Assert.Equal(File.ReadAllBytes(volume), parts[1]);

                // Picking a PNG for the ThreeDeeModel category must end in Error straight after
                // Triggered, with no data sent.
                var (wrong, messages, _) = Import(client, "FileImport", "ThreeDeeModel", sensor);
                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "Error" }, wrong);
                Assert.Contains("file import of file", messages["Error"]);
            }
        }

        [Fact]
        public void MultiFileImportSendsEachFileAsAnImage()
        {
            // A 2×1, 8-bit grayscale TIFF whose pixels 30 and 220 can be checked exactly after
            // import.
            var tiff = Path.Combine(_files, "plate.tif");
            using (var writer = Tiff.Open(tiff, "w"))
            {
                writer.SetField(TiffTag.IMAGEWIDTH, 2);
                writer.SetField(TiffTag.IMAGELENGTH, 1);
                writer.SetField(TiffTag.BITSPERSAMPLE, 8);
                writer.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                writer.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                writer.WriteScanline(new byte[] { 30, 220 }, 0);
            }

            using (var client = new AgentClient("ws://127.0.0.1:8844/MultiFileImport"))
            {
                // Two files are picked at once, so pick.txt gets their quoted names, which the
                // dialog resolves in _files.
                var (names, _, parts) = Import(client, "PhosphorPlateFileImport", "PhosphorPlate",
                    Path.Combine(_files, "plate.png"), tiff);

                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Image", "#", "Thumbnail", "#",
                    "ImageReady", "Image", "#", "Thumbnail", "#", "Completed" }, names);
                // parts[2] is the TIFF's image, after the PNG's image and thumbnail at parts[0]
                // and parts[1].
                using (var image = Image.Load<L8>(parts[2]))
                {
                    Assert.Equal(new byte[] { 30, 220 }, new[] { image[0, 0].PackedValue, image[1, 0].PackedValue });
                }
            }
        }

        [Fact]
        public void ShareListsTheTargetsDownloadsAVolumeAndReportsAMissingProgram()
        {
            using (var client = new AgentClient("ws://127.0.0.1:8844/Share"))
            {
                // ListDevices is sent without a payload, and its reply's data holds an array of
                // share targets.
                client.Send("ListDevices");
                Assert.Contains("Download", MessageBroker.Deserialize<ShareDevice[]>(client.Collect("ListDevices").Messages["ListDevices"]).Select(device => device.Name));

                // The message names two volume paths, and the two binary frames that follow are
                // their contents in that order, so 2.dcm must hold the byte 2.
                client.Send("ShareImage", new ShareImage { Name = "Download", ImagePath = "scan.zip", VolumePaths = new[] { "1.dcm", "2.dcm" } });
                client.Send(new byte[] { 1 });
                client.Send(new byte[] { 2 });
                client.Collect("ImageShared");
                // The download lands under Downloads in a folder named after ImagePath without its
                // .zip extension.
                Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(_directory, "Downloads", "scan", "2.dcm")));

                // This target needs a program path the INI does not give, so the agent is expected
                // to answer Error mentioning that path.
                client.Send("ShareImage", new ShareImage { Name = "SICAT Suite", VolumePaths = new[] { Path.Combine(_directory, "SimulationImages", "ThreeDeeVolume", "volume.dcm") } });
                Assert.Contains("SICAT Suite path", client.Collect("Error").Messages["Error"]);
            }
        }

        /// <summary>
        /// Names the files to pick (several by their names in the dialog's folder), then begins the acquisition whose dialog picks them.
        /// </summary>
        private (List<string> Names, Dictionary<string, string> Messages, List<byte[]> Parts) Import(AgentClient client, string device, string category, params string[] files)
        {
            // One file goes in as its full path; several go in as quoted names joined by spaces,
            // the form a file dialog's name box takes for a multiple pick.
            File.WriteAllText(Path.Combine(_directory, "pick.txt"), files.Length == 1 ? files[0] : string.Join(" ", files.Select(file => "\"" + Path.GetFileName(file) + "\"")));
            client.Send("BeginAcquisition", new AcquisitionParameters { Name = device, Category = category });
            // Collect stops at Completed or Error, so a refused import returns too.
            var result = client.Collect("Completed", "Error");
            // Removing pick.txt leaves any later dialog unanswered until the next import writes it
            // again.
            File.Delete(Path.Combine(_directory, "pick.txt"));
            return result;
        }

        /// <summary>
        /// The driver treats any modal form as the file dialog and answers it only after the same
        /// form has been seen for a full second. Its name box is the combo box that is empty or
        /// already holds the name.
        /// </summary>
        private const string ImportDriver = @"
using System; using System.IO; using System.Linq; using System.Windows.Forms; using Acquisition_Agent;
static class ImportDriver {
    [STAThread]
    static void Main() {
        var mainForm = new MainForm(false);
        typeof(Program).GetProperty(""MainForm"").SetValue(null, mainForm, null);
        var pick = Path.Combine(Application.StartupPath, ""pick.txt"");
        Form seen = null;
        var seenAt = DateTime.MinValue;
        var timer = new Timer { Interval = 200 };
        timer.Tick += (s, e) => {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog != seen) { seen = dialog; seenAt = DateTime.Now; }
            // Answered once the dialog has listed its folder.
            if (dialog == null || !File.Exists(pick) || DateTime.Now - seenAt < TimeSpan.FromSeconds(1)) return;
            var name = File.ReadAllText(pick);
            dialog.Controls.OfType<ComboBox>().First(c => c.Text == """" || c.Text == name).Text = name;
            dialog.Controls.OfType<Button>().First(b => b.Text == ""Open"").PerformClick();
        };
        timer.Start();
        Application.Run(mainForm);
    }
}";
    }
}
