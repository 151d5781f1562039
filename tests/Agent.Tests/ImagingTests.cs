/*
 * Exercises the acquisition agent's WebSocket behaviors end to end, and the imaging helpers
 * directly. Each endpoint test calls Connect to host one behavior on a free loopback port and open
 * an AgentClient to it, then sends an AgentMessage. It then calls Collect, which gathers text
 * messages by name and binary frames as "#" parts until an ending message, and answers Armed with
 * TriggerSimulation. The constructor sets the static sanitize handler, INI data and simulation
 * images that the behaviors share, and Dispose closes the client before stopping the server. The
 * remaining tests call BitmapHelper, the tooth and date utilities and a hand-written TIFF without
 * a server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Acquisition_Agent;
using Acquisition_Agent.Behaviors;
using Agent.Common;
using Agent.Common.Models;
using Agent.Common.Models.Dto;
using BitMiracle.LibTiff.Classic;
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using BaseAcquisitionBehavior = Agent.Common.Behaviors.AcquisitionBehavior;

namespace Agent.Tests
{
    public class ImagingTests : IDisposable
    {
        /// <summary>
        /// Sample images are read from the test output folder, and the simulation tests compare
        /// sent images against files in its category subfolders.
        /// </summary>
        private static readonly string SimulationImages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimulationImages");
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty temporary
        /// folder under a fresh GUID name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both are set only by Connect and stay null in tests that never connect, which is why
        /// Dispose uses null-conditional calls.
        /// </summary>
        private WebSocketServer _server;
        private AgentClient _client;

        public ImagingTests()
        {
            Directory.CreateDirectory(_folder);
            // Static members of the common base class are pointed at the agent's SanitizeImage and
            // INI data before any behavior is hosted; being static, they are shared by all tests.
            BaseAcquisitionBehavior.SanitizeImageHandler = Acquisition_Agent.Behaviors.AcquisitionBehavior.SanitizeImage;
            BaseAcquisitionBehavior.IniData = AgentSettings.IniData;
            // Loads the samples that the simulation behaviors choose from.
            SimulationImage.InitializeSimulationImages(SimulationImages);
        }

        public void Dispose()
        {
            // The client is closed first, so its socket ends before the server stops.
            _client?.Dispose();
            _server?.Stop();
        }

        [Fact]
        public void SimulationSendsTheFirstMatchingSample()
        {
            // A null initializer, because the simulation needs no paths.
            Connect<SimulationBehavior>("/Simulation", null);
            _client.Send("BeginAcquisition", new AcquisitionParameters { Name = "Simulation", Category = "DigitalCamera", Gender = "Female" });

            // Collect answers Armed with TriggerSimulation, so the exchange runs through to
            // Completed without further sends here.
            var (names, messages, parts) = _client.Collect();
            Assert.Equal(AcquiredOne, names);
            // The ImageReady data is itself a serialized string inside the message, so it is
            // deserialized a second time to read the device attributes.
            Assert.Equal("Female", MessageBroker.Deserialize<SimulationDeviceAttributes>(messages["ImageReady"]).Gender);
            // parts[0] is the frame after Image and parts[1] the frame after Thumbnail, as in
            // AcquiredOne.
            using (var image = Image.Load<Rgb24>(parts[0]))
            using (var sample = Image.Load<Rgb24>(Path.Combine(SimulationImages, "DigitalCamera", "portrait_Female.png")))
            {
                Assert.Equal(sample.Size(), image.Size());
                // Only one pixel's red channel is compared, with a tolerance of 8, so the sent
                // image need not be byte-identical to the sample.
                Assert.InRange(Math.Abs(image[20, 30].R - sample[20, 30].R), 0, 8);
            }
        }

        [Fact]
        public void PhosphorPlateSimulationSendsPlatesThroughTheIniFilters()
        {
            // The gamma filter is written under the device's own section of the shared INI data
            // before the behavior starts, so the plate should come back filtered.
            SettingsUtility.WriteFilterSettings(AgentSettings.IniData, "PhosphorPlateSimulation", new FilterSettings { ApplyGamma = true, GammaAmount = 200 });
            Connect<PhosphorPlateSimulationBehavior>("/PhosphorPlateSimulation", null);
            _client.Send("BeginAcquisition", new AcquisitionParameters { Name = "PhosphorPlateSimulation", Category = "PhosphorPlate", IsSingleAcquisition = true });

            var (names, _, parts) = _client.Collect();
            Assert.Equal(AcquiredOne, names);
            using (var image = Image.Load<L8>(parts[0]))
            using (var sample = Image.Load<L8>(Path.Combine(SimulationImages, "PhosphorPlate", "plate.png")))
            {
                // The expected value is the square root of the normalized sample. For example, a
                // sample of 64 gives 255*sqrt(64/255) = 127.75, rounded to 128.
                Assert.Equal((byte)Math.Round(255 * Math.Sqrt(sample[40, 20].PackedValue / 255.0)), image[40, 20].PackedValue);
            }
        }

        [Fact]
        public void SyncSendsTheOfflineImagesAndMovesThemToRecovery()
        {
            // The behavior takes its files from syncPath and moves them to recoveryPath; only the
            // sync folder is created here.
            var syncPath = Directory.CreateDirectory(Path.Combine(_folder, "App_Data")).FullName;
            var recoveryPath = Path.Combine(_folder, "Recovery");
            File.Copy(Path.Combine(SimulationImages, "DigitalSensor", "sensor.png"), Path.Combine(syncPath, "offline.png"));
            Connect<SyncBehavior>("/Sync", behavior => { behavior.SyncPath = syncPath; behavior.RecoveryPath = recoveryPath; });
            _client.Send("BeginAcquisition", new AcquisitionParameters { Name = "Sync", Category = "DigitalSensor" });

            Assert.Equal(AcquiredOne, _client.Collect().Names);
            // After the exchange, the file must be gone from the sync folder and present under the
            // same name in recovery.
            Assert.Empty(Directory.GetFiles(syncPath));
            Assert.True(File.Exists(Path.Combine(recoveryPath, "offline.png")));
        }

        [Fact]
        public void RecoveryKeepsEachImageFormAndReportsFilesThatAreNoImage()
        {
            using (var ramp = Ramp(64, 48))
            {
                ramp.SaveAsPng(Path.Combine(_folder, "1.png"));
                File.WriteAllText(Path.Combine(_folder, "2.txt"), "no image");
                ramp.SaveAsJpeg(Path.Combine(_folder, "3.jpg"));
                // 1.png keeps the current time and the other files are set one and two minutes
                // later, giving the write-time order png, txt, jpg that the expected names below
                // follow.
                File.SetLastWriteTimeUtc(Path.Combine(_folder, "2.txt"), DateTime.UtcNow.AddMinutes(1));
                File.SetLastWriteTimeUtc(Path.Combine(_folder, "3.jpg"), DateTime.UtcNow.AddMinutes(2));
                Connect<ImageRecoveryBehavior>("/ImageRecovery", behavior => behavior.RecoveryPath = _folder);
                _client.Send("BeginAcquisition", new AcquisitionParameters { Name = "Recovery", Category = "DigitalSensor" });

                var (names, _, parts) = _client.Collect();
                // Each image yields ImageReady, Image, a frame, Thumbnail and a frame. The text
                // file yields only Error, and the exchange still goes on to the JPEG and
                // Completed.
                Assert.Equal(new[] { "Initialized", "Armed", "Triggered", "ImageReady", "Image", "#", "Thumbnail", "#", "Error",
                    "ImageReady", "Image", "#", "Thumbnail", "#", "Completed" }, names);
                // parts holds four frames in this order: the png image, the png thumbnail, the jpg
                // image and the jpg thumbnail.
                using (var png = Image.Load<L8>(parts[0]))
                {
                    // An exact pixel match shows that the PNG's pixel values came through
                    // unchanged.
                    Assert.Equal(ramp[33, 7], png[33, 7]);
                }

                // Each image keeps its form: the PNG is not sent as a JPEG, while the JPEG is.
                Assert.False(BitmapHelper.IsJpegFile(parts[0]));
                Assert.True(BitmapHelper.IsJpegFile(parts[2]));
            }
        }

        [Fact]
        public void CacheStoresAVolumeAndGivesItsPaths()
        {
            // CachePath is static, so it is set before the behavior is hosted and stays set
            // afterwards.
            CacheBehavior.CachePath = _folder;
            Connect<CacheBehavior>("/Cache", null);
            _client.Send("GetCachedVolume", new ShareImage { ImagePath = "volume.zip" });
            // Collect is told to stop at VolumeNotCached, because this exchange never sends
            // Completed.
            Assert.Equal("VolumeNotCached", _client.Collect("VolumeNotCached").Names.Single());

            // Each binary frame sent after CacheVolume is stored at the volume path in the same
            // position: the first frame goes to 1.dcm and the second to 2.dcm.
            _client.Send("CacheVolume", new ShareImage { ImagePath = "server/volume.zip", VolumePaths = new[] { "1.dcm", "2.dcm" } });
            _client.Send(new byte[] { 1 });
            _client.Send(new byte[] { 2 });
            var cached = MessageBroker.Deserialize<ShareImage>(_client.Collect("VolumeCached").Messages["VolumeCached"]);
            // The directory is the cache folder plus the archive name without its folder or
            // extension: server/volume.zip gives <folder>/volume.
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(cached.VolumePaths[1]));
            Assert.Equal(Path.Combine(_folder, "volume"), cached.VolumeDirectory);
        }

        [Fact]
        public void UtilityTellsTheVersion()
        {
            Connect<UtilityBehavior>("/Utility", null);
            _client.Send("GetVersion");
            Assert.Equal(AutoUpdate.CoreVersion, _client.Collect("Version").Messages["Version"]);
        }

        [Fact]
        public void UniversalToothNumbersAndEpochDatesConvert()
        {
            // USA numbers run from 1 to 32 and letters from A to T. The pairs checked are the ends
            // of each quadrant, such as 1 to 18, 8 to 11, 9 to 21, A to 55 and T to 85.
            Assert.Equal(new[] { 18, 11, 21, 28, 38, 31, 41, 48, 55, 61, 75, 85 },
                new[] { "1", "8", "9", "16", "17", "24", "25", "32", "A", "F", "K", "T" }.Select(GalneZo.Common.ToothUtility.UsaToFdi));
            // 33 lies past the last number the conversion accepts, so it must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => GalneZo.Common.ToothUtility.UsaToFdi("33"));
            // 320630400000 ms is exactly 3711 days after the Unix epoch, which is 3652 days to 1
            // January 1980 plus 59 days, landing on 29 February 1980.
            Assert.Equal(new DateTime(1980, 2, 29), GalneZo.Common.DateTimeExtensions.ToDateTimeFromEpochMilliseconds(320630400000L));
        }

        /// <summary>
        /// These are the names of one successful acquisition of a single image, where each "#" is
        /// the binary frame following Image or Thumbnail.
        /// </summary>
        private static readonly string[] AcquiredOne =
            { "Initialized", "Armed", "Triggered", "ImageReady", "Image", "#", "Thumbnail", "#", "Completed" };

        private void Connect<T>(string path, Action<T> initialize) where T : Agent.Common.Behaviors.LoggedBehavior, new()
        {
            // Binding to port 0 lets the system pick a free port. The listener is then stopped, so
            // that the WebSocket server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new WebSocketServer(IPAddress.Loopback, port, false);
            // The callback runs for each behavior instance the server creates. It names the
            // instance after its type, then applies the test's settings.
            _server.AddWebSocketService<T>(path, behavior =>
            {
                behavior.BehaviorName = typeof(T).Name;
                initialize?.Invoke(behavior);
            });
            _server.Start();
            _client = new AgentClient($"ws://127.0.0.1:{port}{path}");
        }

        private static Image<L8> Ramp(int width, int height) =>
            Image.LoadPixelData<L8>(Enumerable.Range(0, width * height).Select(i => (byte)(i % width * 255 / (width - 1))).ToArray(), width, height);

        [Fact]
        public void SanitizeAppliesTheFiltersAndEncodesByTheSettings()
        {
            using (var ramp = Ramp(64, 48))
            {
                // SanitizeBitmap returns the encoded image first and its thumbnail second.
                var gamma = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings { CreateGrayscale = true, ApplyGamma = true, GammaAmount = 200 });
                Assert.False(BitmapHelper.IsJpegFile(gamma[0]));
                using (var result = Image.Load<L8>(gamma[0]))
                using (var thumbnail = Image.Load<L8>(gamma[1]))
                {
                    // The image keeps its 64x48 size, while the thumbnail must fit within 320x240.
                    Assert.Equal((64, 48), (result.Width, result.Height));
                    Assert.True(thumbnail.Width <= 320 && thumbnail.Height <= 240);
                    // Column 32 of the ramp is 129, so the expected value is 255*sqrt(129/255) =
                    // 181.4, rounded to 181.
                    var expected = (byte)Math.Round(255 * Math.Sqrt(ramp[32, 10].PackedValue / 255.0));
                    Assert.Equal(expected, result[32, 10].PackedValue);
                }

                // ForceJpeg makes both the image and the thumbnail JPEG, even for grayscale.
                var jpeg = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings { CreateGrayscale = true, ForceJpeg = true });
                Assert.True(BitmapHelper.IsJpegFile(jpeg[0]) && BitmapHelper.IsJpegFile(jpeg[1]));
                // Default settings, without grayscale, give a JPEG image.
                var color = BitmapHelper.SanitizeBitmap(ramp, new SanitizeSettings());
                Assert.True(BitmapHelper.IsJpegFile(color[0]));
            }
        }

        [Fact]
        public void TypeChecksTellModelsVolumesJpegsAndTiffsApart()
        {
            // A binary STL is an 80-byte header, a 4-byte triangle count and 50 bytes per
            // triangle. With a count of 2 written at offset 80, that is 84 + 100 = 184 bytes.
            var binaryStl = new byte[84 + 2 * 50];
            BitConverter.GetBytes(2u).CopyTo(binaryStl, 80);
            Assert.True(BitmapHelper.IsModelFile(Encoding.ASCII.GetBytes("ply\nformat ascii 1.0")));
            Assert.True(BitmapHelper.IsModelFile(Encoding.ASCII.GetBytes("solid cube")));
            Assert.True(BitmapHelper.IsModelFile(binaryStl));
            // Cut to 150 bytes, the length no longer matches the stated count, so the data is not
            // taken as a model.
            Assert.False(BitmapHelper.IsModelFile(binaryStl.Take(150).ToArray()));

            var dicom = Path.GetTempFileName();
            var other = Path.GetTempFileName();
            // A DICOM file has 128 zero bytes followed by DICM, which counts as a volume. The
            // other file starts with a TIFF header instead.
            File.WriteAllBytes(dicom, new byte[128].Concat(Encoding.ASCII.GetBytes("DICM")).ToArray());
            File.WriteAllBytes(other, Encoding.ASCII.GetBytes("II*\0").Concat(new byte[128]).ToArray());
            Assert.True(BitmapHelper.IsVolumeFile(dicom));
            Assert.False(BitmapHelper.IsVolumeFile(other));
            Assert.True(BitmapHelper.IsTiffFile(other));
            Assert.False(BitmapHelper.IsTiffFile(dicom));
            // Only four leading bytes are given, so each check here works from the start of the
            // data alone.
            Assert.True(BitmapHelper.IsJpegFile(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }));
            Assert.False(BitmapHelper.IsJpegFile(new byte[] { 0x89, 0x50, 0x4E, 0x47 }));
        }

        [Fact]
        public void SixteenBitTiffLoadsScaledToEightBits()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
            using (var tiff = Tiff.Open(path, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 4);
                tiff.SetField(TiffTag.IMAGELENGTH, 2);
                // The image holds one 16-bit gray sample per pixel, stored contiguously, in 4
                // pixels by 2 rows.
                tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                for (var y = 0; y < 2; y++)
                {
                    // 12 bit data (maximum 4095) is divided by 16.
                    var row = new ushort[] { 0, 160, 1600, 4095 }.SelectMany(BitConverter.GetBytes).ToArray();
                    // Both rows hold the same values, so the check on row 1 reads these four.
                    tiff.WriteScanline(row, y);
                }
            }

            Assert.True(BitmapHelper.IsTiffFile(path));
            using (var image = BitmapHelper.LoadTiffFromFile(path).CloneAs<L8>())
            {
                // The expected bytes follow from dividing by 16: 160 gives 10, 1600 gives 100, and
                // 4095 falls to 255.
                Assert.Equal(new byte[] { 0, 10, 100, 255 }, Enumerable.Range(0, 4).Select(x => image[x, 1].PackedValue));
            }
        }
    }

    /// <summary>
    /// The browser's side of an endpoint: sends AgentMessages and collects the answers.
    /// </summary>
    internal sealed class AgentClient : IDisposable
    {
        /// <summary>
        /// Filled by the socket's message event and drained by Collect, so messages that arrive
        /// between calls are kept in arrival order.
        /// </summary>
        private readonly BlockingCollection<MessageEventArgs> _received = new BlockingCollection<MessageEventArgs>();
        private readonly WebSocket _socket;

        /// <summary>Connects, trying for up to a minute while the agent starts.</summary>
        public AgentClient(string url)
        {
            _socket = new WebSocket(url);
            // The handler is attached before connecting, so no early message is missed.
            _socket.OnMessage += (sender, e) => _received.Add(e);
            // Connect is retried every 500 ms until the socket opens or a minute has passed; on
            // timeout, the assertion after the loop fails the test.
            for (var deadline = DateTime.UtcNow.AddMinutes(1); _socket.ReadyState != WebSocketState.Open && DateTime.UtcNow < deadline; Thread.Sleep(500))
            {
                _socket.Connect();
            }

            Assert.Equal(WebSocketState.Open, _socket.ReadyState);
        }

        public void Send(string message, object data = null)
        {
            // The payload is serialized on its own and carried as a string in Data, inside the
            // serialized AgentMessage; with no payload, Data stays null.
            _socket.Send(MessageBroker.Serialize(new AgentMessage { Message = message, Data = data == null ? null : MessageBroker.Serialize(data) }));
        }

        /// <summary>
        /// Sent as a binary frame, which the cache behavior stores as file contents.
        /// </summary>
        public void Send(byte[] data) => _socket.Send(data);

        /// <summary>
        /// The messages up to the end of the exchange; binary frames are named "#". Armed is
        /// answered with TriggerSimulation.
        /// </summary>
        public (List<string> Names, Dictionary<string, string> Messages, List<byte[]> Parts) Collect(params string[] last)
        {
            var names = new List<string>();
            var messages = new Dictionary<string, string>();
            var parts = new List<byte[]>();
            // Without explicit end names, either Completed or Cancelled ends the exchange.
            var ends = last.Length > 0 ? last : new[] { "Completed", "Cancelled" };
            // Only the latest name is checked, so an end name seen earlier does not stop the loop.
            while (names.Count == 0 || !ends.Contains(names.Last()))
            {
                // Waits up to 30 seconds for each message; on timeout, the assertion lists the
                // names that had already arrived.
                Assert.True(_received.TryTake(out var e, TimeSpan.FromSeconds(30)), "No answer after " + string.Join(", ", names));
                if (e.IsBinary)
                {
                    names.Add("#");
                    parts.Add(e.RawData);
                    continue;
                }

                var message = MessageBroker.Deserialize<AgentMessage>(e.Data);
                names.Add(message.Message);
                // A repeated message name keeps only its latest data.
                messages[message.Message] = message.Data;
                if (message.Message == "Armed")
                {
                    Send("TriggerSimulation");
                }
            }

            return (names, messages, parts);
        }

        public void Dispose() => _socket.Close();
    }
}
