/*
 * Drives the PTwain window on the test thread and checks acquisition, storage, image treatments,
 * file drops, transfer to the host, and the notes and zoom windows. Each test opens the window,
 * pumps Windows messages until a condition holds, and reaches private handlers and fields through
 * reflection. The constructor points the process-wide data directory at a fresh temp folder, and
 * Dispose removes it. OpenOnTheBench makes a BenchSensor the library's current device, so every
 * capture returns a known 6 x 4 ramp. Acquire is the shared step: it clicks Acquire, waits for
 * exactly one more image with no acquisition running, and returns that image.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Melravia.TwainClient;
using SolriDor.Common;
using SolriDor.Filters;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The TWAIN client (022): PTwain shown as its host shows it, acquiring from a bench sensor
    /// that answers captures with a 6 x 4 ramp and parameter reads with fixed exposure values.
    /// </summary>
    [Collection("TwainClient")]
    public class TwainClientTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own GUID-named folder, so runs never see each other's images
        /// or device files.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "TwainClientTests", Guid.NewGuid().ToString("N"));
        private readonly string storage;
        private PTwain twain;

        public TwainClientTests()
        {
            // Acquired and dropped images are written to this folder, and the tests count its
            // files to check storing and discarding.
            storage = Path.Combine(temp, "Unprocessed");
            Directory.CreateDirectory(storage);
            // This is set before any PTwain is built, so every path derived from the variable
            // lands under the temp folder.
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, temp);
        }

        public void Dispose()
        {
            // A requested transfer lets the window close without asking about the images.
            if (twain != null && !twain.IsDisposed)
            {
                Set("TransferInProgress", true);
                // Close comes before Dispose so the window's closing path runs with the transfer
                // flag already set.
                twain.Close();
                twain.Dispose();
            }
            // Clearing the variable keeps the next test from inheriting a folder that is about to
            // be deleted.
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            Directory.Delete(temp, true);
        }

        private void Open()
        {
            twain = new PTwain();
            twain.ImageStoragePath = storage;
            twain.ShowTwain();
            // Pumping messages until Visible means each test starts on a form that is already
            // shown.
            Pump(() => twain.Visible);
        }

        private void OpenOnTheBench()
        {
            Open();

            // The library's own relay hands the sensor's messages to PTwain, as after SelectDevice.
            MelraviaLibrary library = twain.DeviceClient;
            BenchSensor sensor = new BenchSensor();
            // The sensor is assigned through reflection rather than through SelectDevice.
            typeof(MelraviaLibrary).GetProperty("CurrentDevice").SetValue(library, sensor);
            // The delegate is bound to this library instance and its non-public OnDeviceMessage,
            // so each message the sensor raises enters the library as a device message would.
            sensor.DeviceMessageEvent += (DeviceMessageHandler)Delegate.CreateDelegate(typeof(DeviceMessageHandler), library,
                typeof(MelraviaLibrary).GetMethod("OnDeviceMessage", BindingFlags.Instance | BindingFlags.NonPublic));
            library.IsArmRequired = true;
        }

        /// <summary>
        /// Polls every 10 ms while processing messages, for at most 20 s; the final assert turns a
        /// timeout into a failure instead of a hang.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private object Call(string method, params object[] args)
        {
            // DeclaredOnly restricts the lookup to members PTwain declares itself; exceptions
            // thrown by the handler arrive wrapped in TargetInvocationException.
            return typeof(PTwain).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Invoke(twain, args);
        }

        private object Get(string field)
        {
            // A misspelled field name gives GetField null, which then fails at GetValue.
            return typeof(PTwain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(twain);
        }

        private void Set(string field, object value)
        {
            typeof(PTwain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(twain, value);
        }

        private ImgContainer Acquire()
        {
            // The count is taken before the click, and the new image lands at that index: with 0
            // images, it waits for 1 and returns pImage[0].
            int count = twain.NumImages;
            Call("pbAcquire_Click", twain, EventArgs.Empty);
            // Checking AcquisitionInProgress as well ensures the whole acquisition has ended, not
            // just that the image was added.
            Pump(() => twain.NumImages == count + 1 && !(bool)Get("AcquisitionInProgress"));
            return twain.pImage[count];
        }

        private static ushort Pixel(PDSImage image, int x, int y)
        {
            // Rows are padded to whole DWORDs, so the offset is y * NumLineDWords * 4 + 2x; for
            // the 12-byte bench rows, pixel (5, 0) starts at byte 10.
            return BitConverter.ToUInt16(image.FilterImage.Pixels, (y * image.FilterImage.NumLineDWords * 4) + (2 * x));
        }

        [Fact]
        public void TheDeviceFoundAtStartIsSelectedAndItsSensorAcquires()
        {
            // A 600 sensor, which runs on the stand-in of its vendor's SDK (stubs/XRaySdk630).
            Directory.CreateDirectory(Rules.MelraviaDevicesDirectory);
            // The device file goes where PTwain looks at start, and the test then waits for its
            // Name, Sensor600, to become the chosen configuration.
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "Sensor600.xml"),
                "<Configuration><Device><Attribute Name=\"Sensor600\"/><Attribute Family=\"600\"/><Attribute Description=\"\"/>" +
                "<Attribute Manufacture=\"Melravia\"/><Attribute XRayTimeout=\"20\"/><Attribute CalBypass=\"True\"/></Device>" +
                "<Action><Attribute Name=\"!Default\" Sequence=\"Default\"/></Action><Filter Name=\"Default\"/></Configuration>");

            Open();
            Pump(() => twain.DeviceConfig.Name == "Sensor600");
            Assert.True(twain.DeviceClient.IsArmRequired);
            // As a user waits for the ready light: the sensor arms only once the device has opened it.
            Pump(() => twain.DeviceClient.CurrentDevice.Status == DeviceStatusType.Opened);

            ImgContainer image = Acquire();
            Assert.True(image.Image.ImageWidth > 1);
            // The single acquisition leaves exactly one stored file.
            Assert.Single(Directory.GetFiles(storage));
        }

        [Fact]
        public void AcquisitionKeepsTheImageWithItsExposureUntilItIsDiscarded()
        {
            OpenOnTheBench();
            ImgContainer image = Acquire();

            // CurrImage counts from 1, while the image itself sits at pImage[0].
            Assert.Equal(1, twain.CurrImage);
            // These values are BenchSensor's answers to its parameter reads.
            Assert.Equal(new[] { "70", "7", "PA" }, new[] { image.kV, image.mA, image.Projection });
            // Image and OriginalImage are separate objects, so a treatment can change Image while
            // the original stays available to rebuild from.
            Assert.NotSame(image.Image, image.OriginalImage);
            // The ramp gives 1000 * (5 + 6 * 0) = 5000.
            Assert.Equal(5000, Pixel(image.Image, 5, 0));

            // Stored as it came, and read back at the next start.
            string stored = Directory.GetFiles(storage).Single();
            ImgContainer reloaded = new ImgContainer();
            reloaded.Load(stored);
            Assert.Equal(image.Image.FilterImage.Pixels, reloaded.Image.FilterImage.Pixels);

            // RemoveFromDisplay takes the same 1-based number as CurrImage, and discarding the
            // image also deletes its stored file.
            twain.RemoveFromDisplay(1);
            Pump(() => twain.NumImages == 0);
            Assert.Empty(Directory.GetFiles(storage));
        }

        [Fact]
        public void SequenceAcquiresUntilStopped()
        {
            OpenOnTheBench();
            Call("pbAcquireSequence_Click", twain, EventArgs.Empty);
            Pump(() => twain.NumImages >= 2);

            Call("pbStop_Click", twain, EventArgs.Empty);
            // The stop handler clears the flag and the thread field before it returns.
            Assert.False((bool)Get("AcquisitionInProgress"));
            Assert.Null(Get("acquisitionThread"));

            // At most the capture already under way still arrives.
            int count = twain.NumImages;
            // Half a second covers the sensor's 100 ms delay, and one DoEvents lets a queued
            // arrival be handled.
            Thread.Sleep(500);
            Application.DoEvents();
            Assert.InRange(twain.NumImages, count, count + 1);
        }

        [Fact]
        public void TreatmentsRebuildTheImageFromTheOriginalAndFlipSurvivesUndo()
        {
            OpenOnTheBench();
            ImgContainer image = Acquire();
            TrackBar gamma = (TrackBar)Get("tbGamma");

            // The undo check below shows that 100 is the neutral gamma, so 200 must change the
            // original 7000 at (1, 1).
            gamma.Value = 200;
            Call("OnGammaScroll", gamma, EventArgs.Empty);
            Assert.Equal(200, image.Gamma);
            Assert.NotEqual(Pixel(image.OriginalImage, 1, 1), Pixel(image.Image, 1, 1));

            // Dragging up over the image raises the brightness.
            Call("OnMouseMove", twain, new MouseEventArgs(MouseButtons.Left, 0, 100, 200, 0));
            Call("OnMouseMove", twain, new MouseEventArgs(MouseButtons.Left, 0, 100, 100, 0));
            Assert.True(image.Brightness > 0);

            // Bottom-left of the ramp is 1000 * (0 + 6 * 3) = 18000.
            ushort bottomLeft = Pixel(image.OriginalImage, 0, 3);
            Call("lbFlipv_Click", twain, EventArgs.Empty);
            // The flip changes OriginalImage itself, which is why it outlasts the undo.
            Assert.Equal(bottomLeft, Pixel(image.OriginalImage, 0, 0));

            Call("pbUndo_Click", twain, EventArgs.Empty);
            // Undo restores gamma 100 and brightness 0, then rebuilds Image from the flipped
            // original, so 18000 stays at (0, 0).
            Assert.Equal(new[] { 100, 0 }, new[] { (int)image.Gamma, image.Brightness });
            Assert.Equal(bottomLeft, Pixel(image.Image, 0, 0));
        }

        [Fact]
        public void SavedTiffDropsBackAsTheSameImageAndOnlySixteenBitGreyIsTaken()
        {
            OpenOnTheBench();
            ImgContainer image = Acquire();
            string tiff = Path.Combine(temp, "saved.tif");
            string colour = Path.Combine(temp, "colour.tif");
            using (Stream file = File.Create(tiff))
            {
                // The last argument is the only difference between the two files; false gives the
                // colour file that the drop has to refuse.
                twain.SaveFrame(image.Image.FilterImage, ImageFormat.Tiff, file, 264.58, 264.58, true);
            }
            using (Stream file = File.Create(colour))
            {
                twain.SaveFrame(image.Image.FilterImage, ImageFormat.Tiff, file, 264.58, 264.58, false);
            }

            // Both files are dropped in one DataObject, yet only one is taken: 1 acquired plus 1
            // dropped makes 2 images and 2 stored files.
            Call("OnDragDropFile", twain, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { tiff, colour }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));

            Assert.Equal(2, twain.NumImages);
            // pImage[1] is the dropped TIFF, and it reads back the same pixels that were saved.
            Assert.Equal(image.Image.FilterImage.Pixels, twain.pImage[1].OriginalImage.FilterImage.Pixels);
            Assert.Equal(2, Directory.GetFiles(storage).Length);
        }

        [Fact]
        public void TheHostGetsTheCurrentImageThenAllAndTheEndOfTransfer()
        {
            OpenOnTheBench();
            Acquire();

            Call("pbGetImage_Click", twain, EventArgs.Empty);
            // ImgStatus reports the transfer stage: 1 after getting the current image, 2 after
            // GetAll, and 3 once the window closes.
            Assert.Equal(1, twain.ImgStatus);
            Assert.Equal(6u, twain.pImage[twain.CurrImage - 1].Image.ImageWidth);

            Acquire();
            Call("GetAll_Click", twain, EventArgs.Empty);
            Assert.Equal(2, twain.ImgStatus);
            Assert.True(twain.IsMultitransfer);
            Assert.Equal(2, twain.pImage.Count);

            twain.Close();
            Assert.Equal(3, twain.ImgStatus);
        }

        [Fact]
        public void NotesAndZoomWindowsReportToTheirImage()
        {
            OpenOnTheBench();
            ImgContainer image = Acquire();

            Call("OnNotePadClick", twain, null);
            // Single also asserts that exactly one notes window is open.
            NotesForm notes = Application.OpenForms.OfType<NotesForm>().Single();
            notes.Controls.OfType<TextBox>().First().Text = "Jane Roe";
            notes.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            Assert.Equal("Jane Roe", image.PatientName);
            Assert.False((bool)Get("NotesActive"));

            Call("pbZoom_Click", twain, EventArgs.Empty);
            // The zoom window comes up through the message loop, but closing it clears ZoomActive
            // at once.
            Pump(() => (bool)Get("ZoomActive"));
            ((Form)Get("ZoomDlg")).Close();
            Assert.False((bool)Get("ZoomActive"));
        }

        /// <summary>
        /// Run alone: the data folder is set for the whole process, and Mono's WinForms fails when
        /// another test starts it on another thread at the same time.
        /// </summary>
        [CollectionDefinition("TwainClient", DisableParallelization = true)]
        public class Alone
        {
        }

        /// <summary>
        /// A sensor on the bench: a capture gives, 100 ms later, a 6 x 4 image whose pixel (x, y)
        /// is 1000 (x + 6 y); kV, mA and PROJECTION read as 70, 7 and PA.
        /// </summary>
        private class BenchSensor : IdleTestDevice
        {
            /// <summary>
            /// Overriding the event lets Send raise it from this class.
            /// </summary>
            public override event DeviceMessageHandler DeviceMessageEvent;

            private void Send(DeviceMessage message)
            {
                // With no subscriber, the message is simply dropped.
                DeviceMessageEvent?.Invoke(this, new DeviceMessageArgs(message));
            }

            public override CommandResult DeviceCapture(ImageMode picMode)
            {
                // 24 pixels of 2 bytes each make 12-byte rows that fill 3 DWORDs exactly, so no
                // row padding is needed.
                byte[] pixels = new byte[6 * 4 * 2];
                for (int i = 0; i < 24; i++)
                {
                    // Pixel i holds 1000 * i; the largest value, 23000, fits in a ushort.
                    BitConverter.GetBytes((ushort)(1000 * i)).CopyTo(pixels, 2 * i);
                }
                PDSImage image = new PDSImage();
                image.FilterImage = new PFImage(pixels, 16, 0, 4, 6, 3, ImageChromaticity.GrayScale, false);
                // The exposure takes a moment, so the image comes from another thread.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    // The image arrives on a pool thread after CommandResult.SUCCESS has already
                    // been returned, so callers have to wait for the message.
                    Thread.Sleep(100);
                    Send(new DeviceMessage { IsImage = true, IsCorrect = true, IsImageCompleted = true, PdsImage = image });
                });
                return CommandResult.SUCCESS;
            }

            public override CommandResult DeviceParameterGet(string param)
            {
                // Any name other than kV or mA reads PA, which is how PROJECTION gets its value.
                string value = param == "kV" ? "70" : param == "mA" ? "7" : "PA";
                // The answer is sent synchronously, before DeviceParameterGet returns.
                Send(new DeviceMessage { Command = "GETPARAM", ParamName = param, ParamValue = value });
                return CommandResult.SUCCESS;
            }
        }
    }
}
