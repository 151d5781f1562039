using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SolriDor.Filters;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.Panoramic.Stm;
using SolriDor.ProductPAN;
using SolriDor.Stubs;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The PAN server's device (013): ProductPANDevice opened as the PAN server opens it, with
    /// the sensor controller played by the stand-in in stubs/SensorController; and its
    /// calibration file.
    /// </summary>
    [Collection("Panoramic")]
    public class PanServerTests
    {
        private static int port = 43000 + Process.GetCurrentProcess().Id % 1000 * 10;

        [Fact]
        public void Acquisition_ImageReachesTheLibraryClientThroughDeviceMessageEvent()
        {
            PanoramicConfiguration.InitializeDefaultConfiguration();
            PanoramicConfiguration.PanCommProperties.SensorControllerPort = ++port;
            PanoramicConfiguration.PanCommProperties.RealTimePort = ++port;
            PanoramicConfiguration.PanCommProperties.ControlModulePort = ++port;
            PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress = "127.0.0.2";
            string data = Path.Combine(Path.GetTempPath(), "PanServerTests" + port);
            Environment.SetEnvironmentVariable(Common.Rules.DataDirectoryVariable, data);
            Directory.CreateDirectory(Path.Combine(data, "Devices"));
            File.WriteAllText(Path.Combine(data, "Devices", "PanServer.xml"),
                "<Configuration><Device><Attribute Name=\"PanServer\"/><Attribute Family=\"PAN\"/><Attribute Description=\"Pan Server\"/><Attribute Manufacture=\"Melravia\"/></Device></Configuration>");
            // The stand-in sensor's calibration, as the PAN server installs it: the image is gain corrected with it.
            SensorControllerStandIn.InstallCalibration(Path.Combine(data, "Sensors", "PAN"));

            // The sensor as the PAN server starts it: armed, it waits for the X-ray until the image is fetched at the exposure's end.
            using (SensorControllerStandIn unit = new SensorControllerStandIn(new IPEndPoint(IPAddress.Loopback, PanComm.SensorControllerPanPort)))
            using (MelraviaLibrary library = new MelraviaLibrary())
            {
                DeviceMessage image = null;
                bool previewBeforeFetch = false;
                ManualResetEvent captured = new ManualResetEvent(false), arrived = new ManualResetEvent(false);
                library.SendDeviceMessageEvent += (sender, args) =>
                {
                    if (args.SrvMessage != null && args.SrvMessage.Command == "CAPTURE")
                    {
                        previewBeforeFetch |= !unit.Commands.Contains("GET");
                        captured.Set();
                    }
                    if (args.SrvMessage != null && args.SrvMessage.IsImage && args.SrvMessage.IsImageCompleted)
                    {
                        image = args.SrvMessage;
                        arrived.Set();
                    }
                };
                RealTimeControllerStandIn controller = null;
                ControlPanelStandIn panel = null;
                try
                {
                    Assert.Equal(MelraviaLibraryErrorCode.Success, library.SelectDevice("PanServer"));
                    ProductPANDevice device = Assert.IsType<ProductPANDevice>(library.CurrentDevice);
                    StmStateManager stm = device.GetStmState();
                    // The unit's controller (once the link holds its port) and touch panel, as the PAN server starts them.
                    controller = PanelFixture.StartController(10000);
                    panel = new ControlPanelStandIn(new IPEndPoint(PanComm.IPControlModule, PanComm.ControlModulePort));
                    // An imaging client is there (the PAN server marks it) once the sensor's calibration is loaded.
                    Assert.True(PanelFixture.WaitFor(() => device.IsSensorCalibrated, 40000));
                    device.IsPanConnected = true;
                    // The panel shows its acquisition controls (CmStartupSoftDone), which READY needs.
                    Assert.True(PanelFixture.WaitFor(() => stm.LastSystemState.DriverState == StmDriverState.AcquisitionSetup && stm.LastSystemState.RealTimeState == StmRealTimeState.Ready
                        && stm.LastSystemState.SensorState == StmSensorState.StopAtCurrentStandardPosition
                        && stm.LastSystemState.ControlModuleState == StmControlModuleState.CmStartupSoftDone, 40000), Describe(stm));

                    // The user presses READY on the unit's touch panel, then holds the unit's exposure switch.
                    panel.Send(ModuleCommand.StmUserAction + StmUserAction.PressRFI);
                    Assert.True(PanelFixture.WaitFor(() => stm.LastSystemState.DriverState == StmDriverState.AcquisitionMotionToEntryExit, 20000), Describe(stm));
                    controller.ExposureSwitch = true;
                    Assert.True(PanelFixture.WaitFor(() => stm.LastSystemState.DriverState != StmDriverState.AcquisitionMotionToEntryExit, 20000), Describe(stm));
                    controller.ExposureSwitch = false;

                    // At the exposure's end the image is fetched (GET), which ends the sensor's wait
                    // for the X-ray: the capture's chunks, the preview, then the image.
                    Assert.True(captured.WaitOne(30000), Describe(stm));
                    Assert.True(arrived.WaitOne(30000), Describe(stm) + " " + string.Join(",", unit.Commands));
                    Assert.False(previewBeforeFetch, "the sensor ended the exposure before the GET");
                    Assert.Equal(new[] { "CAPTURE", "GET" }, unit.Commands.Where(c => c == "CAPTURE" || c == "GET"));
                    Assert.Equal(16, image.PdsImage.FilterImage.NumBitsPerPixel);
                    Assert.Equal(300, image.PdsImage.DpiX);
                    Assert.NotNull(device.ImageSnapshot2);
                    // The sensor back at rest ends the acquisition.
                    Assert.True(PanelFixture.WaitFor(() => stm.LastSystemState.DriverState == StmDriverState.AcquisitionSetup, 20000), Describe(stm));
                }
                finally
                {
                    library.CurrentDeviceClose();
                    if (panel != null) panel.Dispose();
                    if (controller != null) controller.Dispose();
                    Environment.SetEnvironmentVariable(Common.Rules.DataDirectoryVariable, null);
                }
            }
        }

        private static string Describe(StmStateManager stm)
        {
            return stm.LastSystemState.DriverState + " " + stm.LastSystemState.RealTimeState + " " + stm.LastSystemState.SensorState + " " + stm.LastSystemState.ControlModuleState;
        }

        [Fact]
        public void UnitKeys_ReadyAndTheExposureSwitchTakeTheImageTheServersClientGets()
        {
            // The PAN server started as its command starts it, the unit played by its stand-ins,
            // and a thin client on this machine.
            string data = ThinClientData();
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolriDor.Panoramic.Server.exe") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables[Common.Rules.DataDirectoryVariable] = data;
            Environment.SetEnvironmentVariable(Common.Rules.DataDirectoryVariable, data);
            using (Process server = Process.Start(start))
            using (MelraviaLibrary library = new MelraviaLibrary())
            {
                ClientImage client = new ClientImage(library);
                try
                {
                    // As a user would, until the unit starts the exposure: OK on the panel's
                    // message, READY in the unit's keys, then the exposure switch held down.
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!client.Captured.WaitOne(5000) && watch.ElapsedMilliseconds < 120000)
                    {
                        Xdotool("search --onlyvisible --name \"^OK$\" mousemove --window %1 75 26 click 1");
                        Xdotool("search --sync --onlyvisible --name \"^Unit keys$\" mousemove --window %1 70 46 click 1 sleep 1 mousemove --window %1 70 91 mousedown 1 sleep 3 mouseup 1");
                    }
                    Assert.True(client.Arrived.WaitOne(30000), "no image");
                    Assert.Equal(16, client.Image.PdsImage.FilterImage.NumBitsPerPixel);
                    Assert.Equal(DateTimeKind.Local, client.Image.PdsImage.ImageDateTime.Kind);
                }
                finally
                {
                    if (!server.HasExited) server.Kill();
                    Environment.SetEnvironmentVariable(Common.Rules.DataDirectoryVariable, null);
                }
            }
        }

        /// <summary>
        /// A data folder whose PAN server takes the next three ports; the library is a thin client
        /// there, as its ClearVision device names the PAN server's address.
        /// </summary>
        private static string ThinClientData()
        {
            string data = Path.Combine(Path.GetTempPath(), "PanServerTests" + (port += 3));
            Directory.CreateDirectory(Path.Combine(data, "Devices"));
            File.WriteAllText(Path.Combine(data, "Panoramic.device"), string.Format(
                "<Panoramic><Communications><PanCommProperties SensorControllerPort=\"{0}\" RealTimePort=\"{1}\" ControlModulePort=\"{2}\"/></Communications></Panoramic>",
                port - 2, port - 1, port));
            File.WriteAllText(Path.Combine(data, "Devices", "ClearVision.xml"),
                "<Configuration><Device><Attribute Name=\"ClearVision\"/><Attribute IPAddress=\"127.0.0.1\"/></Device></Configuration>");
            return data;
        }

        /// <summary>What a thin client hears from the PAN server: the capture, then the completed image.</summary>
        private sealed class ClientImage
        {
            public readonly ManualResetEvent Captured = new ManualResetEvent(false), Arrived = new ManualResetEvent(false);
            public DeviceMessage Image;

            public ClientImage(MelraviaLibrary library)
            {
                library.SendDeviceMessageEvent += (sender, args) =>
                {
                    if (args.SrvMessage.Command == "CAPTURE") Captured.Set();
                    if (args.SrvMessage.IsImage && args.SrvMessage.IsImageCompleted)
                    {
                        Image = args.SrvMessage;
                        Arrived.Set();
                    }
                };
            }
        }

        /// <summary>Runs xdotool (at most 30 s); true when it found its window and did its work.</summary>
        private static bool Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                if (!xdotool.WaitForExit(30000)) xdotool.Kill();
                return xdotool.HasExited && xdotool.ExitCode == 0;
            }
        }

        [Fact]
        public void SecondCopy_ShowsAlreadyRunningAndEnds()
        {
            // The first copy: a program running under the server's name (the 500 unit's stand-in).
            string data = Path.Combine(Path.GetTempPath(), "PanServerTests" + ++port);
            Directory.CreateDirectory(data);
            string first = Path.Combine(data, "SolriDor.Panoramic.Server.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "P500Unit.exe"), first, true);
            ProcessStartInfo second = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SolriDor.Panoramic.Server.exe") + "\"") { UseShellExecute = false };
            second.EnvironmentVariables[Common.Rules.DataDirectoryVariable] = data;
            using (Process running = Process.Start(new ProcessStartInfo("mono", "\"" + first + "\" 127.0.0.1 " + ++port + " 1000") { UseShellExecute = false }))
            using (Process server = Process.Start(second))
            {
                try
                {
                    // The second copy only tells the user ("already running"); OK ends it.
                    Assert.True(Xdotool("search --sync --onlyvisible --name \"^OK$\" mousemove --window %1 5 5 click 1"), "no message shown");
                    Assert.True(server.WaitForExit(15000), "the second copy runs");
                }
                finally
                {
                    foreach (Process process in new[] { running, server })
                        if (!process.HasExited) process.Kill();
                }
            }
        }

        [Fact]
        public void Calibration_SavedFileLoadsBackEqual()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PanServerTests" + ++port, "Sensors", "PAN");
            ProductPANDevice device = new ProductPANDevice();
            device.SerialNumber = "PAN000002";
            SENSOR_CAL cal = new SENSOR_CAL
            {
                numcalpoints = 2, gapstart = 772, gapend = 838, numblemishes = 1, blemish = new[] { 10.0, 20.5 },
                gainprofile = new[]
                {
                    new GAIN_PROFILE { targetgain = 1000, gaincorr = new[] { 1.25, 0.75 }, tileaverage = new[] { 30.0, 31.5, 32 } },
                    new GAIN_PROFILE { targetgain = 4000, gaincorr = new[] { 1.5, 0.5 }, tileaverage = new[] { 40.0 } },
                },
            };

            device.SaveCalFile(folder, "PAN000002", SensorUniqueID.PANORAMIC_SENSOR, cal);

            Assert.True(File.Exists(Path.Combine(folder, "PPAN000002_CAL.dat")));
            SENSOR_CAL loaded = new SENSOR_CAL();
            SENSOR_SETUP setup = new SENSOR_SETUP();
            Assert.True(device.LoadCalFile(folder, "PAN000002", SensorUniqueID.PANORAMIC_SENSOR, ref loaded, ref setup));
            Assert.Equal(new object[] { "PAN000002", SensorUniqueID.PANORAMIC_SENSOR, (ushort)772, (ushort)838, 2, 1 },
                new object[] { loaded.serialnum, loaded.sensortype, loaded.gapstart, loaded.gapend, loaded.numcalpoints, loaded.numblemishes });
            Assert.Equal(cal.blemish, loaded.blemish);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(cal.gainprofile[i].targetgain, loaded.gainprofile[i].targetgain);
                Assert.Equal(cal.gainprofile[i].gaincorr, loaded.gainprofile[i].gaincorr);
                Assert.Equal(cal.gainprofile[i].tileaverage, loaded.gainprofile[i].tileaverage);
            }
            Assert.Equal(1, setup.CalFileVersion);
            Assert.Equal(setup.CalibrationID, device.CalibrationTimestamp.ToString("yyyyMMddHHmmss"));

            // A file made for another sensor is not taken.
            Assert.False(device.LoadCalFile(folder, "PAN000003", SensorUniqueID.PANORAMIC_SENSOR, ref loaded, ref setup));
        }
    }
}
