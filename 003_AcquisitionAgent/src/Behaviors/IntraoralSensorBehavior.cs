using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Acquisition_Agent.Models;
using Acquisition_Agent.Win32;
using Acquisition_Agent.Wrappers.Acuity;
using Acquisition_Agent.Wrappers.AgentNative;
using Acquisition_Agent.Wrappers.BAE;
using Acquisition_Agent.Wrappers.DCAir;
using Acquisition_Agent.Wrappers.Fusion;
using Acquisition_Agent.Wrappers.GxPicture;
using Acquisition_Agent.Wrappers.Handy;
using Acquisition_Agent.Wrappers.IRayPluto;
using Acquisition_Agent.Wrappers.Owandy;
using Acquisition_Agent.Wrappers.Schick;
using Acquisition_Agent.Wrappers.Sirona;
using Acquisition_Agent.Wrappers.Vatech;
using Agent.Common;
using Agent.Common.Models;
using ImageUtility;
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
            switch (parameters.Name)
            {
                case "Dexis":
                    RunAcquisitionTask(AcquireFusion);
                    break;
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
                case "VisualixGxs":
                case "VisualixEhd":
                case "GxPictureSensor":
                    RunAcquisitionTask(AcquireGendex);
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
            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            bool triggered = false;
            while (!cancellationToken.IsCancellationRequested)
            {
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

                Image image = getImage();
                if (image == null)
                {
                    continue;
                }

                SendAgentMessage("ImageReady", getAttributes());
                SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                if (parameters.IsSingleAcquisition)
                {
                    break;
                }

                triggered = false;
                rearm?.Invoke();
            }
        }

        private void AcquireFusion(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fusion = new FusionWrapper();
            try
            {
                CheckFusion("Initialize", fusion.Initialize());
                CheckFusion("Enumerate", fusion.Enumerate());
                if (fusion.SensorCount == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                CheckFusion("GetSensorInfo", fusion.GetSensorInfo());
                CheckFusion("Arm", fusion.Arm());

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        if (fusion.HardwareError)
                        {
                            throw new Exception("The sensor reported a hardware error.");
                        }

                        return fusion.XrayDetected || fusion.ImageReady;
                    },
                    () =>
                    {
                        if (!fusion.ImageReady)
                        {
                            return null;
                        }

                        CheckFusion("GetImageSize", fusion.GetImageSize());
                        CheckFusion("GetImage", fusion.GetImage());
                        return Image.LoadPixelData<L8>(fusion.Image, (int)fusion.Width, (int)fusion.Height);
                    },
                    () => new DeviceAttributes { SerialNumber = fusion.FusionSensorInfo.SerialNumber },
                    () =>
                    {
                        // Initialize clears the event flags for the next exposure.
                        CheckFusion("Initialize", fusion.Initialize());
                        CheckFusion("Enumerate", fusion.Enumerate());
                        CheckFusion("Arm", fusion.Arm());
                    });

                fusion.Disarm();
            }
            finally
            {
                fusion.Free();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private static void CheckFusion(string function, int result)
        {
            if (result != FusionLib.FuseErrorSuccess)
            {
                throw new Exception($"Dexis sensor {function} failed. Code: {result}");
            }
        }

        private void AcquireBae(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var bae = new BAEWrapper();
            bae.Initialize(parameters.Name);
            try
            {
                bae.EnumerateDevices();
                if (bae.DeviceList.Length == 0)
                {
                    throw new Exception("No sensors are connected.");
                }

                bae.ArmDevices(parameters.Name);

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        if (bae.CorrectionFilesError)
                        {
                            throw new Exception("Correction files are not available.");
                        }

                        if (bae.HardwareError)
                        {
                            throw new Exception("The sensor reported a hardware error.");
                        }

                        return bae.XrayDetected || bae.ImageReady;
                    },
                    () => bae.ImageReady ? bae.TransferImage() : null,
                    () => new DeviceAttributes { SerialNumber = bae.GetSerialNumber(), PixelSpacing = bae.GetPixelSpacing() },
                    () =>
                    {
                        // Initialize clears the notice flags for the next exposure.
                        bae.Initialize(parameters.Name);
                        bae.EnumerateDevices();
                        bae.ArmDevices(parameters.Name);
                    });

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

            if (HandyWrapper.GetDeviceCount() == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            HandyWrapper.InitializeSensor();
            try
            {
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

            VatechWrapper.CheckFiles();
            if (VatechWrapper.GetDeviceCount() == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            VatechWrapper.InitializeSensor();
            try
            {
                // Each frame is captured once; a series connects again for the next frame.
                PollExposures(parameters, cancellationToken, VatechWrapper.IsTriggered, VatechWrapper.GetCorrectionImage,
                    () => new DeviceAttributes { SerialNumber = VatechWrapper.SerialNumber },
                    () =>
                    {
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

            DCAirWrapper.InitializeLibrary();
            try
            {
                DCAirWrapper.OpenDevice();
                DCAirWrapper.GetDeviceStatus();

                bool downloading = false, previewSent = false;
                PollExposures(parameters, cancellationToken,
                    () => downloading = downloading || DCAirWrapper.DownloadImage(),
                    () =>
                    {
                        // One preview is sent while the final image is still being processed.
                        Image image = DCAirWrapper.GetImage(!previewSent, out bool isPreview);
                        if (isPreview)
                        {
                            previewSent = true;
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
                DCAirWrapper.CloseDeviceAndFreeLibrary();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireAcuity(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var acuity = new AcuityWrapper();
            acuity.Initialize();
            try
            {
                if (!acuity.Arm())
                {
                    throw new Exception("No sensors are connected.");
                }

                PollExposures(parameters, cancellationToken,
                    () => acuity.IsTriggered,
                    () =>
                    {
                        Image image = acuity.Image;
                        acuity.Image = null;
                        return image;
                    },
                    () => new DeviceAttributes(),
                    () =>
                    {
                        acuity.IsTriggered = false;
                        acuity.Arm();
                    });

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

            var pluto = new IRayPlutoWrapper();
            try
            {
                pluto.Initialize();

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        if (!pluto.IsConnected())
                        {
                            throw new Exception("The sensor was disconnected.");
                        }

                        return pluto.Triggered;
                    },
                    () =>
                    {
                        if (pluto.ImageError != null)
                        {
                            throw new Exception("Image error: " + pluto.ImageError);
                        }

                        Image image = pluto.AcquiredImage;
                        pluto.AcquiredImage = null;
                        return image;
                    },
                    () => new DeviceAttributes { SerialNumber = pluto.SerialNumber, PixelSpacing = pluto.PixelSpacing },
                    () => pluto.Triggered = false);
            }
            finally
            {
                pluto.Dispose();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireSirona(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var sirona = new SironaWrapper();
            if (!sirona.Initialize())
            {
                throw new Exception("Sirona modality service is not available.");
            }

            var device = sirona.GetConnectedDevices().FirstOrDefault();
            if (device == null)
            {
                throw new Exception("No sensors are connected.");
            }

            var sensor = sirona.GetSensorInfo(device.DeviceId);
            var session = sirona.StartAcquisition(device.DeviceId);
            try
            {
                var sentImages = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).ToList();
                string nextImageId = null;

                PollExposures(parameters, cancellationToken,
                    () =>
                    {
                        var status = sirona.GetAcquisitionStatus(session.SessionId);
                        if (!string.IsNullOrEmpty(status.Error))
                        {
                            throw new Exception("Sirona acquisition error: " + status.Error);
                        }

                        nextImageId = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).FirstOrDefault(id => !sentImages.Contains(id));
                        return status.IsExposing || nextImageId != null;
                    },
                    () =>
                    {
                        if (nextImageId == null)
                        {
                            nextImageId = sirona.GetAllImages(session.SessionId).Select(i => i.ImageId).FirstOrDefault(id => !sentImages.Contains(id));
                            if (nextImageId == null)
                            {
                                return null;
                            }
                        }

                        sentImages.Add(nextImageId);
                        Image image = sirona.GetImage(session.SessionId, nextImageId, sensor.Family, "No Filter");
                        nextImageId = null;
                        return image;
                    },
                    () => new DeviceAttributes { SerialNumber = sensor.SerialNumber, PixelSpacing = sensor.PixelSize });
            }
            finally
            {
                sirona.DeleteSession(session.SessionId);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireSchick(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SchickWrapper.CheckBinningOption();
            var schick = new SchickWrapper();
            schick.CreateAcquireCtrl();
            try
            {
                schick.SetAutoAcquire(true);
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
                schick.FreeAcquireCtrl();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireAgentNative(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.InitializeAgentNative),
                AgentNativeWrapper.InitializeAgentNative(Application.StartupPath, AgentSettings.DexisCorrectionFilePath, AgentSettings.EnableDebugLogging, AgentSettings.AppDataPath));

            int count = 0;
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetDeviceCount), AgentNativeWrapper.GetDeviceCount(ref count));
            if (count == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            var binning = AgentSettings.DexisUseBinnedCapture ? AgentNativeWrapper.BinningMode.Binned : AgentNativeWrapper.BinningMode.UnBinned;
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.Arm), AgentNativeWrapper.Arm());
            try
            {
                PollExposures(parameters, cancellationToken, AgentNativeWrapper.IsTriggered,
                    () => AgentNativeWrapper.IsImageReady() ? GetAgentNativeImage(binning) : null,
                    () =>
                    {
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
                AgentNativeWrapper.Disarm();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Reads the 16-bit image, auto-exposes it over the whole sensor area and keeps the high
        /// byte of each pixel, inverted, as an 8-bit image.
        /// </summary>
        private static Image GetAgentNativeImage(AgentNativeWrapper.BinningMode binning)
        {
            int width = 0, height = 0;
            AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetImageSize), AgentNativeWrapper.GetImageSize(ref width, ref height, binning));

            IntPtr buffer = Marshal.AllocHGlobal(width * height * 2);
            try
            {
                AgentNativeWrapper.CheckReturn(nameof(AgentNativeWrapper.GetImage), AgentNativeWrapper.GetImage(buffer, width, height, binning));

                using (var mask = new Image<L8>(width, height, new L8(255)))
                {
                    AutoExposure.Apply(buffer, mask, width, height, false);
                }

                var bytes = new byte[width * height * 2];
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
                var pixels = new byte[width * height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = (byte)(255 - bytes[i * 2 + 1]);
                }

                return Image.LoadPixelData<L8>(pixels, width, height);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void AcquireOwandySensor(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (OwandyLib.XRaySensorOpen(IntPtr.Zero) == 0)
            {
                throw new Exception("No sensors are connected.");
            }

            try
            {
                OwandyLib.XraySensorSet16BitMode(0);
                OwandyLib.XRaySensorEnableSensor(1);

                PollExposures(parameters, cancellationToken,
                    () => OwandyLib.XRaySensorIsImageAvailable() != 0,
                    () => BitmapInfoHeader.DibToImage(OwandyLib.XRaySensorGetDIB()),
                    () => new DeviceAttributes(),
                    () => OwandyLib.XRaySensorEnableSensor(1));

                OwandyLib.XRaySensorEnableSensor(0);
            }
            finally
            {
                OwandyLib.XRaySensorClose();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireGendex(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var gxPictureWrapper = new GxPictureWrapper();
            gxPictureWrapper.CreateGxPicture();
            try
            {
                if (!gxPictureWrapper.SelectGxPictureDevice(parameters.Name))
                {
                    throw new Exception("No sensors are connected.");
                }

                gxPictureWrapper.StartAcquisition();

                PollExposures(parameters, cancellationToken, gxPictureWrapper.IsImageReady, gxPictureWrapper.GetImage,
                    gxPictureWrapper.GetDeviceAttributes, gxPictureWrapper.StartAcquisition);

                gxPictureWrapper.Commit();
            }
            finally
            {
                gxPictureWrapper.FreeGxPicture();
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
