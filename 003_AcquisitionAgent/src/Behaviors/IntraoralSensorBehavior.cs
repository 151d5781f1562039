/*
 * Routes each intraoral sensor name to an acquire method that runs as an acquisition task and
 * opens that sensor's wrapper or native library. The acquire method then hands PollExposures a
 * trigger check, an image getter, an attribute reader and an optional re-arm action. PollExposures
 * owns the message order and the series loop; the acquire methods own setup, release in finally
 * blocks and a final cancellation check. Several paths read a raw 16-bit buffer and pass it
 * through ToExposedImage, which DigitalPanCephBehavior also calls. The e2v, Hamamatsu and Jazz
 * paths then apply their own gamma, rotation or post-processing.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Acquisition_Agent.Models;
using Acquisition_Agent.Win32;
using Acquisition_Agent.Wrappers.Acuity;
using Acquisition_Agent.Wrappers.AgentNative;
using Acquisition_Agent.Wrappers.BAE;
using Acquisition_Agent.Wrappers.DCAir;
using Acquisition_Agent.Wrappers.Fusion;
using Acquisition_Agent.Wrappers.e2v;
using Acquisition_Agent.Wrappers.GxPicture;
using Acquisition_Agent.Wrappers.Hamamatsu;
using Acquisition_Agent.Wrappers.Handy;
using Acquisition_Agent.Wrappers.IRayPluto;
using Acquisition_Agent.Wrappers.Jazz;
using Acquisition_Agent.Wrappers.Owandy;
using Acquisition_Agent.Wrappers.Schick;
using Acquisition_Agent.Wrappers.Sirona;
using Acquisition_Agent.Wrappers.Vatech;
using Agent.Common;
using Agent.Common.Models;
using ImageUtility;
using JazzClientSDK_NET;
using JazzSDKTypes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Direct intraoral sensors: routes each device name to its wrapper, waits for the exposure
    /// and sends the image. Each acquire method reports Initialized and Armed once the sensor is
    /// ready, then Triggered, ImageReady and the image for every exposure, and releases the sensor
    /// on every way out.
    /// </summary>
    public class IntraoralSensorBehavior : AcquisitionBehavior
    {
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            // Names are matched exactly; an unknown name is reported through Error and no task is
            // started.
            switch (parameters.Name)
            {
                case "Dexis":
                    RunAcquisitionTask(AcquireFusion);
                    break;
                // Four names share the BAE wrapper, which receives the name in Initialize and
                // ArmDevices.
                case "ClioPrime":
                case "GEM":
                case "CARINA":
                case "Duo":
                    RunAcquisitionTask(AcquireBae);
                    break;
                case "Handy":
                    RunAcquisitionTask(AcquireHandy);
                    break;
                case "EzSensor":
                    RunAcquisitionTask(AcquireEzSensor);
                    break;
                case "DCAir":
                    RunAcquisitionTask(AcquireDCAir);
                    break;
                case "Acuity":
                    RunAcquisitionTask(AcquireAcuity);
                    break;
                case "IRayPluto":
                    RunAcquisitionTask(AcquireIRayPluto);
                    break;
                case "Sirona":
                    RunAcquisitionTask(AcquireSirona);
                    break;
                case "Schick":
                    RunAcquisitionTask(AcquireSchick);
                    break;
                case "AgentNative":
                    RunAcquisitionTask(AcquireAgentNative);
                    break;
                case "OwandySensor":
                    RunAcquisitionTask(AcquireOwandySensor);
                    break;
                // Three names share the GxPicture path, which selects the unit by this same name.
                case "VisualixGxs":
                case "VisualixEhd":
                case "GxPictureSensor":
                    RunAcquisitionTask(AcquireGendex);
                    break;
                case "e2v":
                    RunAcquisitionTask(AcquireE2v);
                    break;
                case "Jazz":
                    RunAcquisitionTask(AcquireJazz);
                    break;
                case "Hamamatsu":
                    RunAcquisitionTask(AcquireHamamatsu);
                    break;
                default:
                    Error($"Unknown device name: {parameters.Name} in {BehaviorName} {nameof(BeginAcquisition)}.", null);
                    break;
            }
        }

        /// <summary>
        /// Polls until isTriggered holds, then sends the image that getImage returns, once or (for
        /// a series) until cancelled. getImage may return null while the image is not ready yet.
        /// </summary>
        private void PollExposures(AcquisitionParameters parameters, CancellationToken cancellationToken, Func<bool> isTriggered,
                                   Func<Image> getImage, Func<DeviceAttributes> getAttributes, Action rearm = null)
        {
            // Both messages are sent before the first poll, so callers must have the sensor set up
            // and armed before calling.
            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            // isTriggered is asked only until it first returns true for an exposure. After that,
            // getImage alone is polled until it returns an image.
            bool triggered = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                // Sleeps before each check, so the first check comes about 100 ms after Armed.
                // Cancellation is seen within one interval plus the callback's own time.
                Thread.Sleep(100);

                if (!triggered)
                {
                    if (!isTriggered())
                    {
                        continue;
                    }

                    triggered = true;
                    SendAgentMessage("Triggered");
                }

                // getImage is called in the same pass that noticed the trigger, so an image that
                // is already ready goes out without an extra wait.
                Image image = getImage();
                if (image == null)
                {
                    continue;
                }

                // Attributes are read after the image is obtained and before it is sent, so
                // ImageReady always precedes the image.
                SendAgentMessage("ImageReady", getAttributes());
                SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                // A single acquisition leaves here without calling rearm; the caller's cleanup
                // then disarms or closes the sensor.
                if (parameters.IsSingleAcquisition)
                {
                    break;
                }

                // Reset before rearm, so the next exposure of a series sends Triggered again. An
                // exception from any callback leaves the loop and reaches the caller's finally.
                triggered = false;
                rearm?.Invoke();
            }
        }

        private void AcquireFusion(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            // Checked before any hardware call, so a run cancelled before it starts touches no
            // sensor.
            cancellationToken.ThrowIfCancellationRequested();

            // Constructed before the try; every later failure, including Initialize, still reaches
            // Free.
            var fusion = new FusionWrapper();
            try
            {
                CheckFusion("Initialize", fusion.Initialize());
                CheckFusion("Enumerate", fusion.Enumerate());
                // Enumerate must have run for SensorCount to be current; zero sensors throws and
                // Free still runs.
                if (fusion.SensorCount == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                CheckFusion("GetSensorInfo", fusion.GetSensorInfo());
                // Sensor info is fetched before arming; its SerialNumber is reused for every image
                // of a series.
                CheckFusion("Arm", fusion.Arm());

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        // A hardware error is checked on every trigger poll and ends the
                        // acquisition by throwing out of PollExposures.
                        if (fusion.HardwareError)
                        {
                            throw new Exception("The sensor reported a hardware error.");
                        }

                        // ImageReady also counts as a trigger, in case the exposure finished
                        // between two polls.
                        return fusion.XrayDetected || fusion.ImageReady;
                    },
                    () =>
                    {
                        // Returning null keeps PollExposures polling until the image is ready.
                        if (!fusion.ImageReady)
                        {
                            return null;
                        }

                        // The size is fetched before the image so that Width and Height match the
                        // pixel data.
                        CheckFusion("GetImageSize", fusion.GetImageSize());
                        CheckFusion("GetImage", fusion.GetImage());
                        // Loads one byte per pixel at the reported width and height into a new
                        // ImageSharp image.
                        return Image.LoadPixelData<L8>(fusion.Image, (int)fusion.Width, (int)fusion.Height);
                    },
                    () => new DeviceAttributes { SerialNumber = fusion.FusionSensorInfo.SerialNumber },
                    () =>
                    {
                        // Initialize clears the event flags for the next exposure.
                        CheckFusion("Initialize", fusion.Initialize());
                        // After Initialize the sensor is enumerated and armed again, as at start.
                        CheckFusion("Enumerate", fusion.Enumerate());
                        CheckFusion("Arm", fusion.Arm());
                    });

                // Disarm runs only on a normal exit; Free runs on every exit from the try.
                fusion.Disarm();
            }
            finally
            {
                fusion.Free();
            }

            // Throws OperationCanceledException after the sensor is freed, so a cancelled run does
            // not end as completed.
            cancellationToken.ThrowIfCancellationRequested();
        }

        private static void CheckFusion(string function, int result)
        {
            // Any code other than success throws, naming the function and the raw code.
            if (result != FusionLib.FuseErrorSuccess)
            {
                throw new Exception($"Dexis sensor {function} failed. Code: {result}");
            }
        }

        private void AcquireBae(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Initialize runs before the try, so Free runs only once it has returned.
            var bae = new BAEWrapper();
            bae.Initialize(parameters.Name);
            try
            {
                bae.EnumerateDevices();
                // An empty device list after enumeration throws; Free still runs.
                if (bae.DeviceList.Length == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                // Arms by device name, so one of the four names is chosen here.
                bae.ArmDevices(parameters.Name);

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        // The correction file error is checked before the hardware error on each
                        // poll; either one throws and ends the run.
                        if (bae.CorrectionFilesError)
                        {
                            throw new Exception("Correction files are not available.");
                        }

                        if (bae.HardwareError)
                        {
                            throw new Exception("The sensor reported a hardware error.");
                        }

                        // ImageReady counts as a trigger too, covering an exposure that finished
                        // between polls.
                        return bae.XrayDetected || bae.ImageReady;
                    },
                    () => bae.ImageReady ? bae.TransferImage() : null,
                    () => new DeviceAttributes { SerialNumber = bae.GetSerialNumber(), PixelSpacing = bae.GetPixelSpacing() },
                    () =>
                    {
                        // Initialize clears the notice flags for the next exposure.
                        bae.Initialize(parameters.Name);
                        // After Initialize the devices are enumerated and armed again by name, as
                        // at start.
                        bae.EnumerateDevices();
                        bae.ArmDevices(parameters.Name);
                    });

                // Runs only on a normal exit; Free in the finally runs either way.
                bae.DisarmDevices();
            }
            finally
            {
                bae.Free();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireHandy(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Devices are counted before initialization, so an empty system throws with nothing to
            // close.
            if (HandyWrapper.GetDeviceCount() == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            // Initialized before the try, so CloseSensor runs only once initialization has
            // returned.
            HandyWrapper.InitializeSensor();
            try
            {
                // No rearm is passed: after each image of a series, IsTriggered is simply polled
                // again.
                PollExposures(parameters, cancellationToken, HandyWrapper.IsTriggered, HandyWrapper.GetImage,
                    () => new DeviceAttributes { SerialNumber = HandyWrapper.GetSerialNumber() });
            }
            finally
            {
                HandyWrapper.CloseSensor();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireEzSensor(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The files are checked before counting devices.
            VatechWrapper.CheckFiles();
            if (VatechWrapper.GetDeviceCount() == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            // Initialized before the try; CloseSensor in the finally covers every later failure.
            VatechWrapper.InitializeSensor();
            try
            {
                // Each frame is captured once; a series connects again for the next frame.
                PollExposures(parameters, cancellationToken, VatechWrapper.IsTriggered, VatechWrapper.GetCorrectionImage,
                    () => new DeviceAttributes { SerialNumber = VatechWrapper.SerialNumber },
                    () =>
                    {
                        // The sensor is closed and opened again for each next frame of a series.
                        VatechWrapper.CloseSensor();
                        VatechWrapper.InitializeSensor();
                    });
            }
            finally
            {
                VatechWrapper.CloseSensor();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireDCAir(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The library is loaded before the try, and OpenDevice runs inside it. A failed open
            // still reaches CloseDeviceAndFreeLibrary.
            DCAirWrapper.InitializeLibrary();
            try
            {
                DCAirWrapper.OpenDevice();
                DCAirWrapper.GetDeviceStatus();

                // Both flags are captured by the lambdas below and shared by every poll of one
                // exposure; the re-arm action resets both.
                bool downloading = false, previewSent = false;
                // Once downloading is true, the || short-circuits and DownloadImage is not called
                // again until the re-arm resets the flag.
                PollExposures(parameters, cancellationToken,
                    () => downloading = downloading || DCAirWrapper.DownloadImage(),
                    () =>
                    {
                        // One preview is sent while the final image is still being processed.
                        Image image = DCAirWrapper.GetImage(!previewSent, out bool isPreview);
                        // A preview result is never returned to PollExposures, which keeps polling
                        // until the final image arrives.
                        if (isPreview)
                        {
                            previewSent = true;
                            // previewSent is set even for a null preview, so no further preview is
                            // requested for this exposure.
                            if (image != null)
                            {
                                SendPreviewImage(image, parameters.Category);
                            }

                            return null;
                        }

                        return image;
                    },
                    () => new DeviceAttributes(),
                    () => downloading = previewSent = false);
            }
            finally
            {
                // Closes the device and frees the library on every exit, including a failed open.
                DCAirWrapper.CloseDeviceAndFreeLibrary();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireAcuity(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Initialized before the try, so Free runs only once Initialize has returned.
            var acuity = new AcuityWrapper();
            acuity.Initialize();
            try
            {
                // A false return from Arm is treated as no sensor; Free still runs.
                if (!acuity.Arm())
                {
                    throw new Exception("No sensors are connected.");
                }

                PollExposures(parameters, cancellationToken,
                    () => acuity.IsTriggered,
                    () =>
                    {
                        // The image is taken and the field cleared, so the same image is not
                        // returned twice; null keeps PollExposures polling.
                        Image image = acuity.Image;
                        acuity.Image = null;
                        return image;
                    },
                    () => new DeviceAttributes(),
                    () =>
                    {
                        // The trigger flag is cleared before re-arming so that the next exposure
                        // starts untriggered.
                        acuity.IsTriggered = false;
                        acuity.Arm();
                    });

                // Disarm runs only on a normal exit; Free runs in the finally.
                acuity.Disarm();
            }
            finally
            {
                acuity.Free();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireIRayPluto(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Constructed before the try and initialized inside it, so Dispose also runs when
            // Initialize throws.
            var pluto = new IRayPlutoWrapper();
            try
            {
                pluto.Initialize();

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        // The connection is checked on each trigger poll; a lost sensor ends the
                        // acquisition.
                        if (!pluto.IsConnected())
                        {
                            throw new Exception("The sensor was disconnected.");
                        }

                        return pluto.Triggered;
                    },
                    () =>
                    {
                        // An image error is checked before the image is taken and ends the
                        // acquisition.
                        if (pluto.ImageError != null)
                        {
                            throw new Exception("Image error: " + pluto.ImageError);
                        }

                        // The image is taken and the field cleared, so each image is returned
                        // once.
                        Image image = pluto.AcquiredImage;
                        pluto.AcquiredImage = null;
                        return image;
                    },
                    () => new DeviceAttributes { SerialNumber = pluto.SerialNumber, PixelSpacing = pluto.PixelSpacing },
                    () => pluto.Triggered = false);
            }
            finally
            {
                // Disposes the wrapper on every exit.
                pluto.Dispose();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireSirona(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sirona = new SironaWrapper();
            // A false Initialize throws before any session exists, so nothing needs cleaning up.
            if (!sirona.Initialize())
            {
                throw new Exception("Sirona modality service is not available.");
            }

            // Only the first connected device is used.
            var device = sirona.GetConnectedDevices().FirstOrDefault();
            if (device == null)
            {
                throw new Exception("No sensors are connected.");
            }

            // Read once before the session; Family drives GetImage, while SerialNumber and
            // PixelSize fill every image's attributes.
            var sensor = sirona.GetSensorInfo(device.DeviceId);
            // Started before the try; DeleteSession in the finally runs once the session exists.
            var session = sirona.StartAcquisition(device.DeviceId);
            try
            {
                // Images already in the session at start count as sent, so only images that arrive
                // later are delivered.
                var sentImages = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).ToList();
                string nextImageId = null;

                // No re-arm is passed; one session serves every exposure of a series, and new
                // image ids mark each new exposure.
                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        var status = sirona.GetAcquisitionStatus(session.SessionId);
                        if (!string.IsNullOrEmpty(status.Error))
                        {
                            throw new Exception("Sirona acquisition error: " + status.Error);
                        }

                        // The next image is the first id not yet sent. For example, with A sent
                        // and the session listing A and B, nextImageId is B.
                        nextImageId = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).FirstOrDefault(id => !sentImages.Contains(id));
                        // An exposure in progress or an unsent image both count as the trigger.
                        return status.IsExposing || nextImageId != null;
                    },
                    () =>
                    {
                        // When the trigger came from IsExposing with no image yet, the list is
                        // searched again on each poll until an image appears.
                        if (nextImageId == null)
                        {
                            nextImageId = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).FirstOrDefault(id => !sentImages.Contains(id));
                            if (nextImageId == null)
                            {
                                return null;
                            }
                        }

                        // The id is marked as sent before the fetch; a failing fetch throws and
                        // ends the acquisition.
                        sentImages.Add(nextImageId);
                        Image image = sirona.GetImage(session.SessionId, nextImageId, sensor.Family, "No Filter");
                        // Cleared so that the next exposure's trigger poll searches afresh.
                        nextImageId = null;
                        return image;
                    },
                    () => new DeviceAttributes { SerialNumber = sensor.SerialNumber, PixelSpacing = sensor.PixelSize });
            }
            finally
            {
                // The session is deleted on every exit once it was started.
                sirona.DeleteSession(session.SessionId);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireSchick(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The binning option is checked before the control is created.
            SchickWrapper.CheckBinningOption();
            var schick = new SchickWrapper();
            // Created before the try, so FreeAcquireCtrl runs only once creation has returned.
            schick.CreateAcquireCtrl();
            try
            {
                schick.SetAutoAcquire(true);
                // Starts the first capture with auto acquire on; the same call serves as the
                // re-arm after each image.
                schick.AcquireImage();

                // An image status of 1 means the acquisition holds an image.
                PollExposures(parameters, cancellationToken,
                    () => schick.GetImageStatus() == 1,
                    () => schick.GetImage("No Filter"),
                    schick.GetDeviceAttributes,
                    schick.AcquireImage);
            }
            finally
            {
                // Frees the control on every exit.
                schick.FreeAcquireCtrl();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireAgentNative(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Initialized with the startup folder, the correction file path, the debug logging
            // flag and the app data folder. This happens before the try, so no Disarm runs if
            // initialization or the device count fails.
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.InitializeAgentNative),
                AgentNativeWrapper.InitializeAgentNative(Application.StartupPath, AgentSettings.DexisCorrectionFilePath, AgentSettings.EnableDebugLogging, AgentSettings.AppDataPath));

            int count = 0;
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetDeviceCount), AgentNativeWrapper.GetDeviceCount(ref count));
            // Zero devices throws before arming.
            if (count == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            // Binning is chosen once per run and used for both the image size and the image read,
            // so the two stay consistent.
            var binning = AgentSettings.DexisUseBinnedCapture ? AgentNativeWrapper.BinningMode.Binned : AgentNativeWrapper.BinningMode.UnBinned;
            // Armed before the try; Disarm in the finally runs only once arming succeeded.
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.Arm), AgentNativeWrapper.Arm());
            try
            {
                PollExposures(parameters, cancellationToken, AgentNativeWrapper.IsTriggered,
                    () => AgentNativeWrapper.IsImageReady() ? GetAgentNativeImage(binning) : null,
                    () =>
                    {
                        // The serial buffer holds 64 characters, and its capacity is passed as the
                        // size.
                        var serial = new StringBuilder(64);
                        AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetSensorSerial), AgentNativeWrapper.GetSensorSerial(serial, serial.Capacity));
                        int pixelSpacing = 0;
                        AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetPixelSpacing), AgentNativeWrapper.GetPixelSpacing(ref pixelSpacing));
                        return new DeviceAttributes { SerialNumber = serial.ToString(), PixelSpacing = pixelSpacing };
                    },
                    () => AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.Arm), AgentNativeWrapper.Arm()));
            }
            finally
            {
                // Disarms on every exit after arming, including a throw from the re-arm.
                AgentNativeWrapper.Disarm();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Reads the 16-bit image and auto-exposes it over the whole sensor area.
        /// </summary>
        private static Image GetAgentNativeImage(AgentNativeWrapper.BinningMode binning)
        {
            int width = 0, height = 0;
            // The size depends on binning and must match the GetImage call below.
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetImageSize), AgentNativeWrapper.GetImageSize(ref width, ref height, binning));

            // Two bytes per 16-bit pixel; 1000 x 1500 needs 3,000,000 bytes.
            IntPtr buffer = Marshal.AllocHGlobal(width * height * 2);
            try
            {
                AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetImage), AgentNativeWrapper.GetImage(buffer, width, height, binning));

                // A new Image<L8> is all black, so no corner is excluded.
                using (var mask = new Image<L8>(width, height))
                {
                    return ToExposedImage(buffer, mask, width, height);
                }
            }
            finally
            {
                // Freed on every exit; the returned image does not use this buffer.
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void AcquireOwandySensor(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A zero return from open means no sensor; the close in the finally runs only once
            // open succeeded.
            if (OwandyLib.XRaySensorOpen(IntPtr.Zero) == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            try
            {
                // Before polling, 16-bit mode is called with 0 and enable is called with 1. The
                // same enable call re-arms after each image, and enable with 0 runs on a normal
                // exit.
                OwandyLib.XraySensorSet16BitMode(0);
                OwandyLib.XRaySensorEnableSensor(1);

                // Availability is a nonzero return; the DIB the library returns is converted
                // through BitmapInfoHeader.DibToImage.
                PollExposures(parameters, cancellationToken,
                    () => OwandyLib.XRaySensorIsImageAvailable() != 0,
                    () => BitmapInfoHeader.DibToImage(OwandyLib.XRaySensorGetDIB()),
                    () => new DeviceAttributes(),
                    () => OwandyLib.XRaySensorEnableSensor(1));

                OwandyLib.XRaySensorEnableSensor(0);
            }
            finally
            {
                // Closes the sensor on every exit once it is open.
                OwandyLib.XRaySensorClose();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireGendex(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The instance is created before the try, so FreeGxPicture runs only once it exists.
            var gxPictureWrapper = new GxPictureWrapper();
            gxPictureWrapper.CreateGxPicture();
            try
            {
                // Selected by device name; false throws, and the instance is still freed.
                if (!gxPictureWrapper.SelectGxPictureDevice(parameters.Name))
                {
                    throw new Exception("No sensors are connected.");
                }

                gxPictureWrapper.StartAcquisition();

                // Image readiness doubles as the trigger, so Triggered and the image come in one
                // pass, and StartAcquisition re-arms each next exposure.
                PollExposures(parameters, cancellationToken, gxPictureWrapper.IsImageReady, gxPictureWrapper.GetImage,
                    gxPictureWrapper.GetDeviceAttributes, gxPictureWrapper.StartAcquisition);

                // Commit runs only on a normal exit.
                gxPictureWrapper.Commit();
            }
            finally
            {
                gxPictureWrapper.FreeGxPicture();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    
        /// <summary>
        /// Auto-exposes the 16-bit little-endian image outside the mask's white corners and keeps
        /// the high byte of each pixel, inverted, as an 8-bit image (DigitalPanCephBehavior's too).
        /// </summary>
        internal static Image<L8> ToExposedImage(IntPtr buffer, Image<L8> mask, int width, int height)
        {
            // The buffer is read after AutoExposure.Apply, so what Apply leaves there is what gets
            // converted.
            AutoExposure.Apply(buffer, mask, width, height, false);

            // Two little-endian bytes per pixel; width x height must match the buffer the caller
            // filled.
            var bytes = new byte[width * height * 2];
            Marshal.Copy(buffer, bytes, 0, bytes.Length);
            var pixels = new byte[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Keeps the high byte, inverted. Bytes 0x34, 0x12 form 0x1234, whose high byte
                // 0x12 (18) becomes 255 - 18 = 237, so a higher raw value becomes darker.
                pixels[i] = (byte)(255 - bytes[i * 2 + 1]);
            }

            // The pixels are loaded into a new image, so the caller may free the buffer and
            // dispose the mask afterwards.
            return Image.LoadPixelData<L8>(pixels, width, height);
        }

        /// <summary>
        /// The e2v sensors: the first free sensor is opened and set up with the e2v dialog's
        /// settings for its size (the 900 is size two), corrected with its file from the e2v
        /// correction folder unless calibration is switched off, and armed for each exposure.
        /// </summary>
        private void AcquireE2v(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The search reports at most four devices; the list buffer holds that many info
            // records.
            const int maxDevices = 4;
            int infoSize = Marshal.SizeOf(typeof(e2vWrapper.XRay_DEVICE_INFO));
            IntPtr list = Marshal.AllocHGlobal(infoSize * maxDevices);
            // Stays IntPtr.Zero until the device is opened, so the finally disarms and closes only
            // an opened device.
            IntPtr device = IntPtr.Zero;
            try
            {
                // count goes in as the list capacity and comes back as the number of devices
                // found.
                int count = maxDevices;
                int result = e2vWrapper.NativeMethods.XRay_SearchDevices(list, ref count,
                    e2vWrapper.NativeConstants.XRAY_FLAGS_ALL_SENSORS | e2vWrapper.NativeConstants.XRAY_FLAGS_FREE_DEVICES);
                // The more-devices warning skips the check; every other result goes through
                // ThrowSensorExceptionForRetCode.
                if (result != e2vWrapper.NativeConstants.XRAY_WARNING_MORE_DEVICE_FOUND)
                {
                    e2vWrapper.ThrowSensorExceptionForRetCode(result, nameof(e2vWrapper.NativeMethods.XRay_SearchDevices), IntPtr.Zero);
                }

                if (count == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                // Only the first record is used.
                var info = (e2vWrapper.XRay_DEVICE_INFO)Marshal.PtrToStructure(list, typeof(e2vWrapper.XRay_DEVICE_INFO));
                CheckE2v(e2vWrapper.NativeMethods.XRay_OpenDevice(info.pcDeviceName, ref device), nameof(e2vWrapper.NativeMethods.XRay_OpenDevice));
                var sensorInfo = new e2vWrapper.XRay_SENSOR_INFO();
                CheckE2v(e2vWrapper.NativeMethods.XRay_GetSensorInfo(device, ref sensorInfo), nameof(e2vWrapper.NativeMethods.XRay_GetSensorInfo));
                // The serial serves both for finding the correction file and for every image's
                // attributes.
                string serialNumber = e2vWrapper.GetE2VSerial(sensorInfo.pcSerialNumber).ToString();

                // Only the 900 type counts as size two; every other type takes the size one
                // settings.
                bool sizeTwo = info.eSensorType == e2vWrapper.tSensorType.eDemoniac900;
                bool binned = sizeTwo ? AgentSettings.e2vSizeTwoSensorBinning : AgentSettings.e2vSizeOneSensorBinning;
                SetE2vParameters(device, info.eSensorType, sizeTwo, binned);

                if (!AgentSettings.e2vDoNotUseCalibration)
                {
                    // Takes the first file, in the order GetFiles returns them, whose name
                    // contains the serial as a substring. A missing folder gives null.
                    string correctionFile = Directory.Exists(AgentSettings.e2vCorrectionPath)
                        ? Directory.GetFiles(AgentSettings.e2vCorrectionPath).FirstOrDefault(f => Path.GetFileName(f).Contains(serialNumber))
                        : null;
                    if (correctionFile == null)
                    {
                        throw new Exception("Correction files are not available.");
                    }

                    CheckE2v(e2vWrapper.NativeMethods.XRay_LoadCorrectionImageFile(device, correctionFile), nameof(e2vWrapper.NativeMethods.XRay_LoadCorrectionImageFile));
                }

                // Binning halves each side with integer division: 1001 becomes 500.
                int width = binned ? sensorInfo.usWidth / 2 : sensorInfo.usWidth;
                int height = binned ? sensorInfo.usHeight / 2 : sensorInfo.usHeight;
                // The first arming; the same call is the re-arm for each next exposure.
                CheckE2v(e2vWrapper.NativeMethods.XRay_ArmDevice(device, e2vWrapper.NativeConstants.XRAY_USB_NORMAL), nameof(e2vWrapper.NativeMethods.XRay_ArmDevice));

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        // Waits up to 100 ms on top of PollExposures' own 100 ms sleep. A timeout
                        // is not an error, while any other code is checked, and only NONE counts
                        // as a trigger.
                        int wait = e2vWrapper.NativeMethods.XRay_WaitForImage(device, 100);
                        if (wait != e2vWrapper.NativeConstants.XRAY_ERR_TIMED_OUT)
                        {
                            CheckE2v(wait, nameof(e2vWrapper.NativeMethods.XRay_WaitForImage));
                        }

                        return wait == e2vWrapper.NativeConstants.XRAY_ERR_NONE;
                    },
                    () => GetE2vImage(device, info.eSensorType, sizeTwo, binned, width, height),
                    () => new DeviceAttributes { SerialNumber = serialNumber },
                    () => CheckE2v(e2vWrapper.NativeMethods.XRay_ArmDevice(device, e2vWrapper.NativeConstants.XRAY_USB_NORMAL), nameof(e2vWrapper.NativeMethods.XRay_ArmDevice)));
            }
            finally
            {
                // Disarms and closes only an opened device; the list is freed on every exit.
                if (device != IntPtr.Zero)
                {
                    e2vWrapper.NativeMethods.XRay_DisarmDevice(device);
                    e2vWrapper.NativeMethods.XRay_CloseDevice(device);
                }

                Marshal.FreeHGlobal(list);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>The device is closed in the acquisition's finally, so errors leave it open here.</summary>
        private static void CheckE2v(int result, string function)
        {
            e2vWrapper.ThrowSensorExceptionForRetCode(result, function, IntPtr.Zero);
        }

        /// <summary>
        /// Sets the integration time, binning, gain and triggering level of the sensor's size and
        /// the X-ray trigger, keeping the sensor's other parameters.
        /// </summary>
        private static void SetE2vParameters(IntPtr device, e2vWrapper.tSensorType sensorType, bool sizeTwo, bool binned)
        {
            // The 600 and 900 parameter blocks share one layout.
            IntPtr block = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(e2vWrapper.XRay_PARAM_DEMONIAC_600)));
            try
            {
                // Reads the current parameters into the block, so that fields not set below keep
                // their device values.
                CheckE2v(e2vWrapper.NativeMethods.XRay_GetParameters(device, block, sensorType), nameof(e2vWrapper.NativeMethods.XRay_GetParameters));
                var settings = (e2vWrapper.XRay_PARAM_DEMONIAC_600)Marshal.PtrToStructure(block, typeof(e2vWrapper.XRay_PARAM_DEMONIAC_600));
                settings.nIntegrationTime = sizeTwo ? AgentSettings.e2vSizeTwoSensorIntegrationTime : AgentSettings.e2vSizeOneSensorIntegrationTime;
                // 3 when binned, otherwise 0.
                settings.nBiningMode = binned ? 3 : 0;
                settings.nGain = sizeTwo ? AgentSettings.e2vSizeTwoSensorGain : AgentSettings.e2vSizeOneSensorGain;
                settings.nTriggeringLevel = sizeTwo ? AgentSettings.e2vSizeTwoTriggeringLevel : AgentSettings.e2vSizeOneTriggeringLevel;
                settings.nTriggerMode = 1;
                // fDeleteOld is false, so nothing in the native-filled block is freed before the
                // write.
                Marshal.StructureToPtr(settings, block, false);
                // Writes the changed block back; the block is freed on every exit.
                CheckE2v(e2vWrapper.NativeMethods.XRay_SetParameters(device, block, sensorType), nameof(e2vWrapper.NativeMethods.XRay_SetParameters));
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        /// <summary>
        /// Reads the image file (16-bit pixels), corrects it through a temporary file unless
        /// calibration is switched off, auto-exposes it outside the cut corners and applies the
        /// size's gamma (and the size two rotation).
        /// </summary>
        private static Image GetE2vImage(IntPtr device, e2vWrapper.tSensorType sensorType, bool sizeTwo, bool binned, int width, int height)
        {
            int fileSize = 0, contextSize = 0;
            CheckE2v(e2vWrapper.NativeMethods.XRay_GetImageFileSize(device, ref fileSize), nameof(e2vWrapper.NativeMethods.XRay_GetImageFileSize));
            CheckE2v(e2vWrapper.NativeMethods.XRay_GetContextualDatasSize(device, ref contextSize), nameof(e2vWrapper.NativeMethods.XRay_GetContextualDatasSize));
            // The image must hold exactly two bytes per pixel at the expected size. Binned 500 x
            // 700 expects 700,000 bytes, and any other size throws before any allocation.
            if (fileSize != width * height * 2)
            {
                throw new Exception($"The e2v image holds {fileSize} bytes, not {width} x {height} pixels.");
            }

            IntPtr buffer = Marshal.AllocHGlobal(fileSize);
            // Allocates at least one byte, so a zero context size still gives a valid pointer.
            IntPtr context = Marshal.AllocHGlobal(Math.Max(contextSize, 1));
            // Stays null unless a temporary file is created, so the finally deletes only a file
            // that exists.
            string imageFile = null;
            try
            {
                CheckE2v(e2vWrapper.NativeMethods.XRay_GetImageFile(device, buffer, fileSize, context, contextSize), nameof(e2vWrapper.NativeMethods.XRay_GetImageFile));
                if (!AgentSettings.e2vDoNotUseCalibration)
                {
                    var bytes = new byte[fileSize];
                    Marshal.Copy(buffer, bytes, 0, fileSize);
                    // GetTempFileName creates an empty file, which the raw bytes then overwrite.
                    imageFile = Path.GetTempFileName();
                    File.WriteAllBytes(imageFile, bytes);
                    // The correction is applied to the file, with 1 for binned and 0 otherwise.
                    CheckE2v(e2vWrapper.NativeMethods.XRay_ApplyCorrectionToImage(device, imageFile, binned ? 1 : 0), nameof(e2vWrapper.NativeMethods.XRay_ApplyCorrectionToImage));
                    bytes = File.ReadAllBytes(imageFile);
                    // At most fileSize bytes are copied back; if the corrected file is shorter,
                    // the rest of the buffer keeps uncorrected data.
                    Marshal.Copy(bytes, 0, buffer, Math.Min(bytes.Length, fileSize));
                }

                Image<L8> image;
                // The mask comes from the sensor type, size and binning, and it is disposed once
                // the image is exposed.
                using (var mask = e2vWrapper.CreateSensorMask(sensorType, width, height, binned))
                {
                    image = ToExposedImage(buffer, mask, width, height);
                }

                // The gamma setting is in hundredths: 120 gives 1.2.
                Imaging.Gamma(image, (sizeTwo ? AgentSettings.e2vSizeTwoSensorGamma : AgentSettings.e2vSizeOneSensorGamma) / 100d);
                if (sizeTwo && AgentSettings.e2vSizeTwoRotate180)
                {
                    image.Mutate(x => x.Rotate(RotateMode.Rotate180));
                }

                return image;
            }
            finally
            {
                // Both buffers and the temporary file are released on every exit.
                Marshal.FreeHGlobal(buffer);
                Marshal.FreeHGlobal(context);
                if (imageFile != null)
                {
                    File.Delete(imageFile);
                }
            }
        }

        /// <summary>
        /// The Jazz sensors: the first sensor is armed once per exposure; the SDK's events set the
        /// wrapper's flags, and the image gets the processing the Jazz settings in the registry ask
        /// for.
        /// </summary>
        private void AcquireJazz(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Initialized before the try, so Jazz_Close runs only once Initialize has succeeded.
            CheckJazz(nameof(NativeMethods.Jazz_Initialize), NativeMethods.Jazz_Initialize());
            try
            {
                // The global event callback is registered before the sensor is used and cleared in
                // the outer finally.
                CheckJazz(nameof(NativeMethods.Jazz_SetGlobalEventCallback), NativeMethods.Jazz_SetGlobalEventCallback(JazzWrapper.MyEventDelegate));
                uint count = 0;
                CheckJazz(nameof(NativeMethods.Jazz_GetNumberOfSensors), NativeMethods.Jazz_GetNumberOfSensors(ref count));
                if (count == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                long sensor = 0;
                // Only the first sensor, index 0, is used.
                CheckJazz(nameof(NativeMethods.Jazz_GetSensorHandleByIndex), NativeMethods.Jazz_GetSensorHandleByIndex(0, ref sensor));
                var sensorInfo = new Jazz_SensorInfo();
                CheckJazz(nameof(NativeMethods.Jazz_GetSensorInfo), NativeMethods.Jazz_GetSensorInfo(sensor, ref sensorInfo));

                // The wrapper's flags are reset before the first arming, as they are before each
                // re-arm.
                JazzWrapper.ResetProperties();
                // The output modes set here are passed to every GetNextImage call.
                ImageOutputModes outputModes = JazzWrapper.SetJazzImageProcessing(sensor);
                // Arms once per exposure; the re-arm resets the flags and arms again.
                CheckJazz(nameof(NativeMethods.Jazz_SetTriggerMode), NativeMethods.Jazz_SetTriggerMode(sensor, Jazz_TriggerModes.JAZZ_ARM_ONCE));
                try
                {
                    // An image that is already ready also counts as a trigger.
                    PollExposures(parameters, cancellationToken,
                        () => JazzWrapper.IsTriggered || JazzWrapper.IsImageReady,
                        () => JazzWrapper.IsImageReady ? GetJazzImage(sensor, outputModes) : null,
                        () => new DeviceAttributes { SerialNumber = sensorInfo.SerialNumber },
                        () =>
                        {
                            JazzWrapper.ResetProperties();
                            CheckJazz(nameof(NativeMethods.Jazz_SetTriggerMode), NativeMethods.Jazz_SetTriggerMode(sensor, Jazz_TriggerModes.JAZZ_ARM_ONCE));
                        });
                }
                finally
                {
                    // The sensor is disarmed before the callback is cleared and the library
                    // closed.
                    NativeMethods.Jazz_SetTriggerMode(sensor, Jazz_TriggerModes.JAZZ_DISARMED);
                }
            }
            finally
            {
                // Clears the callback and closes the library on every exit after Initialize.
                NativeMethods.Jazz_ClearGlobalEventCallback();
                NativeMethods.Jazz_Close();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private static void CheckJazz(string function, JazzStatusCode status)
        {
            // Any status but success throws with the SDK's message for it.
            if (status != JazzStatusCode.JAZZ_STATUS_SUCCESS)
            {
                throw new Exception($"Jazz sensor {function} failed: {JazzHelper.Jazz_GetErrorMessage(status)}");
            }
        }

        /// <summary>
        /// Takes the next image from the sensor's queue and post-processes it to 8 bits; a
        /// rotation by 90 or 270 degrees swaps its width and height.
        /// </summary>
        private static Image GetJazzImage(long sensor, ImageOutputModes outputModes)
        {
            var imageInfo = new Jazz_ImageInfo();
            // The image info is fetched first; its size sets the buffer and its dimensions shape
            // the result.
            CheckJazz(nameof(NativeMethods.Jazz_GetNextImageInfo), NativeMethods.Jazz_GetNextImageInfo(sensor, ref imageInfo));

            uint size = imageInfo.imageSize;
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                // size goes in as the buffer length and may come back changed.
                CheckJazz(nameof(NativeMethods.Jazz_GetNextImage), NativeMethods.Jazz_GetNextImage(sensor, buffer, ref size, outputModes));
                byte[] pixels = JazzWrapper.JazzDoImagePostProcessing(sensor, imageInfo, buffer);

                JazzImageRotateFormat rotation = JazzWrapper.GetJazzRotation();
                // A 90 or 270 degree rotation swaps the sides: a 1000 x 1500 image becomes 1500
                // wide and 1000 high.
                bool swapped = rotation == JazzImageRotateFormat.ROTATE_90 || rotation == JazzImageRotateFormat.ROTATE_270;
                return Image.LoadPixelData<L8>(pixels, (int)(swapped ? imageInfo.height : imageInfo.width), (int)(swapped ? imageInfo.width : imageInfo.height));
            }
            finally
            {
                // Freed on every exit; the returned image holds its own pixels.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// USB product id of the Hamamatsu intraoral sensor interface. No file of the program names
        /// it; the first one is taken.
        /// </summary>
        private const ushort HamamatsuProductId = 0x0001;

        /// <summary>
        /// The Hamamatsu sensors: HPK_GetXrayImage waits for the exposure and returns the image;
        /// it runs beside the polling, which learns of the exposure from HPK_WaitEvent and aborts
        /// the transfer when the acquisition is cancelled. The integration parameters and the gamma
        /// are the Hamamatsu settings.
        /// </summary>
        private void AcquireHamamatsu(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Opens the device by product id; both a zero handle and INVALID_HANDLE_VALUE mean no
            // sensor.
            IntPtr device = IO_API.USB_OpenDevice(HamamatsuProductId);
            if (device == IntPtr.Zero || device == IO_API.INVALID_HANDLE_VALUE)
            {
                throw new Exception("No sensors are connected.");
            }

            try
            {
                // The integration settings fill IntegParam. The thresholds are cast to ushort, so
                // only their low 16 bits remain.
                var xrayImage = new IO_API.UnitXrayImage
                {
                    IntegParam = new IO_API.UnitIntegrationParameter
                    {
                        Xray_Incident_Threshold = (ushort)AgentSettings.HamamatsuIncidentThreshold,
                        Xray_Integration_End_Threshold = (ushort)AgentSettings.HamamatsuIntegrationEndThreshold,
                        Integration_Time = AgentSettings.HamamatsuIntegrationTime
                    }
                };
                // Sensor information is read with the integration parameters; its Sensor_Type
                // selects the image size.
                CheckHamamatsu(nameof(IO_API.HPK_GetSensorInformation), IO_API.HPK_GetSensorInformation(device, ref xrayImage.IntegParam, out var sensorInfo));
                // An unknown sensor type throws before any transfer starts.
                GetHamamatsuImageSize(sensorInfo.Sensor_Type, out int width, out int height);

                // Each call starts one HPK_GetXrayImage on the thread pool, into a new buffer of
                // two bytes per pixel. A failure in that call surfaces when the task's Result is
                // read.
                Func<Task<byte[]>> startImage = () => Task.Run(() =>
                {
                    var image = new byte[width * height * 2];
                    var request = xrayImage;
                    CheckHamamatsu(nameof(IO_API.HPK_GetXrayImage), IO_API.HPK_GetXrayImage(device, image, out uint length, ref request));
                    return image;
                });
                // The first transfer starts before polling, so it is already waiting when
                // Initialized and Armed go out.
                Task<byte[]> nextImage = startImage();
                try
                {
                    PollExposures(parameters, cancellationToken,
                        () =>
                        {
                            uint status = 0;
                            // Waits up to 100 ms for an event; only the status bits are used.
                            IO_API.HPK_WaitEvent(device, ref status, 100, IntPtr.Zero);
                            // An internal abort bit ends the acquisition.
                            if ((status & (uint)IO_API.AbortEvents.CMOSUSB_EVENT_INTERNAL_ABORT) != 0)
                            {
                                throw new Exception("The sensor aborted the image.");
                            }

                            // An image-started event or a finished transfer counts as the trigger.
                            return (status & (uint)IO_API.ImageEvents.CMOSUSB_EVENT_IMAGE_STARTED) != 0 || nextImage.IsCompleted;
                        },
                        () => nextImage.IsCompleted ? GetHamamatsuImage(nextImage.Result, width, height) : null,
                        () => new DeviceAttributes { SerialNumber = sensorInfo.Lot_Serial_No.ToString() },
                        () => nextImage = startImage());
                }
                finally
                {
                    // A transfer still running on cancellation or error is aborted. Its exception
                    // is observed through ContinueWith, and the device closes only after up to 5
                    // seconds of waiting for the task.
                    if (!nextImage.IsCompleted)
                    {
                        IO_API.HPK_AbortBulkPipe(device);
                        nextImage.ContinueWith(t => t.Exception);
                        nextImage.Wait(5000);
                    }
                }
            }
            finally
            {
                // Closes the device on every exit once it is open.
                IO_API.USB_CloseDevice(device);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private static void CheckHamamatsu(string function, uint result)
        {
            // Any nonzero result throws with the function name and code.
            if (result != 0)
            {
                throw new Exception($"Hamamatsu sensor {function} failed. Code: {result}");
            }
        }

        /// <summary>
        /// The image size of the Hamamatsu sensor sizes 1 to 3, in pixels. The library reports only
        /// the size, and no file of the program names the pixel counts.
        /// </summary>
        private static void GetHamamatsuImageSize(byte sensorType, out int width, out int height)
        {
            // Sizes 1 to 3 map to fixed pixel counts; any other value throws.
            switch (sensorType)
            {
                case 1:
                    width = 1000;
                    height = 1500;
                    break;
                case 2:
                    width = 1300;
                    height = 1800;
                    break;
                case 3:
                    width = 1700;
                    height = 2300;
                    break;
                default:
                    throw new Exception($"Unknown Hamamatsu sensor type: {sensorType}");
            }
        }

        private static Image GetHamamatsuImage(byte[] raw, int width, int height)
        {
            IntPtr buffer = Marshal.AllocHGlobal(raw.Length);
            try
            {
                // The managed bytes are copied into unmanaged memory, because ToExposedImage reads
                // from a pointer.
                Marshal.Copy(raw, 0, buffer, raw.Length);
                Image<L8> image;
                // A new all-black mask, so no corner is excluded.
                using (var mask = new Image<L8>(width, height))
                {
                    image = ToExposedImage(buffer, mask, width, height);
                }

                // The gamma setting is in hundredths: 150 gives 1.5.
                Imaging.Gamma(image, AgentSettings.HamamatsuGamma / 100d);
                return image;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
