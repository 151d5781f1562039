/*
 * Drives panoramic and cephalometric units: BeginAcquisition chooses one of two acquire methods by
 * device name and runs it as an acquisition task. The Didapi path initializes the library once,
 * then for each exposure arms a grab, polls the device status every 100 ms, reads and converts the
 * image and finishes the grab. The GxPicture path polls its wrapper for a ready image and restarts
 * acquisition between exposures. Both send Initialized, Armed, Triggered, ImageReady and the image
 * in that order. Both stop after one image for a single acquisition, release the library in a
 * finally block and rethrow a pending cancellation at the end.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Acquisition_Agent.Models;
using Acquisition_Agent.Wrappers.GxPicture;
using Acquisition_Agent.Wrappers.Planmeca;
using Agent.Common.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Digital panoramic and cephalometric units: the Planmeca units through Didapi and the
    /// Gendex units through GxPicture. The category chooses the panoramic or cephalometric sensor.
    /// </summary>
    public class DigitalPanCephBehavior : AcquisitionBehavior
    {
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            // Names are matched exactly and case-sensitively; an unknown name is reported through
            // Error and no task is started.
            switch (parameters.Name)
            {
                case "Planmeca":
                    RunAcquisitionTask(AcquirePlanmeca);
                    break;
                // Five names share the GxPicture path, which selects the unit by this same name.
                case "Orthoralix":
                case "DigeXam":
                case "Gxdp300":
                case "Gxdp700":
                case "GxPicture":
                    RunAcquisitionTask(AcquireGendex);
                    break;
                default:
                    Error($"Unknown device name: {parameters.Name} in {BehaviorName} {nameof(BeginAcquisition)}.", null);
                    break;
            }
        }

        /// <summary>
        /// Runs on the acquisition task; parameters and the token come from RunAcquisitionTask.
        /// </summary>
        private void AcquirePlanmeca(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Receives the library version through the ref argument; the value is not used
            // afterwards.
            short version = 0;
            // Initialize runs before the try, so DIDAPI_exit in the finally runs only once
            // initialization has succeeded.
            Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_initialize), Didapi.DIDAPI_initialize(ref version));
            try
            {
                // Selects device 0 and marks a patient as selected before any grab; a failing
                // return code throws through CheckDidapiReturn and still reaches DIDAPI_exit.
                Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_select_device), Didapi.DIDAPI_select_device(0));
                Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_patient_selected), Didapi.DIDAPI_patient_selected(1));

                // A binned capture reads every second pixel of every second line.
                short skipFactor = (short)(AgentSettings.PlanmecaUseBinnedCapture ? 2 : 1);

                // Sent once per run; Armed follows before every grab, including each one of a
                // series.
                SendAgentMessage("Initialized");
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Arms a fresh grab for each exposure; the outer loop runs once per image
                    // until cancellation, a single acquisition or a grab that did not complete.
                    Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_init_grabbing), Didapi.DIDAPI_init_grabbing(1));
                    SendAgentMessage("Armed");

                    // triggered makes Triggered go out at most once per grab, however many BUSY
                    // statuses follow.
                    bool triggered = false;
                    // Starts as NOT_READY so that, if cancellation is already set, the inner loop
                    // never runs and the check after it ends the run.
                    short status = Didapi.DIDAPI_GRAB_NOT_READY;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // The device is polled about ten times a second; cancellation is noticed
                        // within one interval plus the status call.
                        Thread.Sleep(100);

                        short scanLength = 0;
                        status = Didapi.DIDAPI_get_device_status(ref scanLength);
                        // Leaving the loop with DONE is the only way to reach the image read
                        // below.
                        if (status == Didapi.DIDAPI_GRAB_DONE)
                        {
                            break;
                        }

                        // The first BUSY status counts as the trigger.
                        if (status == Didapi.DIDAPI_GRAB_BUSY && !triggered)
                        {
                            triggered = true;
                            SendAgentMessage("Triggered");
                        }
                        else if (status != Didapi.DIDAPI_GRAB_BUSY && status != Didapi.DIDAPI_GRAB_NOT_READY && status != Didapi.DIDAPI_OK)
                        {
                            // Any status other than BUSY, NOT_READY, OK or DONE goes to
                            // CheckDidapiReturn, which throws for an error code and ends the
                            // acquisition through the finally.
                            Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_get_device_status), status);
                        }
                    }

                    // The inner loop ended on cancellation without a finished grab. The grab is
                    // ended without checking its return, and the run stops.
                    if (status != Didapi.DIDAPI_GRAB_DONE)
                    {
                        Didapi.DIDAPI_finish_grabbing();
                        break;
                    }

                    // If the exposure finished between two polls, no BUSY status was seen.
                    // Triggered is still sent here so that clients always get it before
                    // ImageReady.
                    if (!triggered)
                    {
                        SendAgentMessage("Triggered");
                    }

                    // The image is read while the grab is still open and only then finished.
                    Image image = GetPlanmecaImage(parameters, skipFactor, out double pixelSpacing);
                    Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_finish_grabbing), Didapi.DIDAPI_finish_grabbing());

                    // The sensor serial is read for each image, and trailing NUL characters from
                    // the fixed-length parameter string are trimmed.
                    SendAgentMessage("ImageReady", new DeviceAttributes { PixelSpacing = pixelSpacing, SerialNumber = Didapi.TryGetSParam(Didapi.DIDAPI_PTAG_SENSOR_SERIALNUMBER).TrimEnd('\0') });
                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                    // A single acquisition ends after its first image; a series goes back to arm
                    // another grab.
                    if (parameters.IsSingleAcquisition)
                    {
                        break;
                    }
                }

                // Clears the patient selection only on a normal exit; on an exception, only
                // DIDAPI_exit runs.
                Didapi.DIDAPI_patient_selected(0);
            }
            finally
            {
                Didapi.DIDAPI_exit();
            }

            // Throws OperationCanceledException after the library has been released, so a
            // cancelled run does not end as a normal completion.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Reads the grabbed 16-bit image of the current mode and program, auto-exposes it over
        /// the whole image and keeps the high byte of each pixel, inverted, as an 8-bit image.
        /// </summary>
        private static Image GetPlanmecaImage(AcquisitionParameters parameters, short skipFactor, out double pixelSpacing)
        {
            // Receives the current device parameters; the mode and program slots choose the image
            // geometry below.
            var param = new short[Didapi.DIDAPI_MAX_PARAM];
            Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_get_set_params), Didapi.DIDAPI_get_set_params(Didapi.DIDAPI_GET_PARAM, ref param[0]));

            // A nonzero mode reported by the device wins. Otherwise the category decides: exactly
            // "Cephalometric" gives the ceph mode, and any other category gives pan.
            short mode = param[Didapi.DIDAPI_PARAM_MODE] != 0
                ? param[Didapi.DIDAPI_PARAM_MODE]
                : (short)(parameters.Category == "Cephalometric" ? Didapi.DIDAPI_XRAY_CEPH : Didapi.DIDAPI_XRAY_PAN);
            short width = 0, height = 0, pixelSizeH = 0, pixelSizeV = 0, pixelDepth = 0, scanDirection = 0;
            Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_inquire_image),
                Didapi.DIDAPI_inquire_image(mode, param[Didapi.DIDAPI_PARAM_PROG], 1, ref width, ref height, ref pixelSizeH, ref pixelSizeV, ref pixelDepth, ref scanDirection));

            // Integer division drops a leftover pixel: with skip factor 2, a 2001 x 1000 image
            // becomes 1000 x 500. With factor 1 the size is unchanged.
            int outWidth = width / skipFactor, outHeight = height / skipFactor;
            // Spacing scales with the skip factor, since each kept pixel spans that many sensor
            // pixels; only the horizontal pixel size is used.
            pixelSpacing = pixelSizeH * skipFactor;

            // Two bytes per 16-bit pixel at the output size; 1000 x 500 needs 1,000,000 bytes.
            IntPtr buffer = Marshal.AllocHGlobal(outWidth * outHeight * 2);
            try
            {
                // Asks for 16-bit pixels of the full width x height area, reduced by the skip
                // factor into the buffer.
                Didapi.CheckDidapiReturn(nameof(Didapi.DIDAPI_get_image), Didapi.DIDAPI_get_image(buffer, 16, skipFactor, 0, 0, width, height));

                // A new Image<L8> starts all black, so no corners are masked out of the exposure.
                using (var mask = new Image<L8>(outWidth, outHeight))
                {
                    return IntraoralSensorBehavior.ToExposedImage(buffer, mask, outWidth, outHeight);
                }
            }
            finally
            {
                // Freed in the finally, whether the read or the conversion throws; the returned
                // image does not use this buffer.
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void AcquireGendex(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The wrapper object is created and its GxPicture instance made before the try, so
            // FreeGxPicture runs only once creation has succeeded.
            var gxPictureWrapper = new GxPictureWrapper();
            gxPictureWrapper.CreateGxPicture();
            try
            {
                // Selection by device name; false means no matching unit, and the exception still
                // frees the instance.
                if (!gxPictureWrapper.SelectGxPictureDevice(parameters.Name))
                {
                    throw new Exception("No sensors are connected.");
                }

                // Acquisition is started before Initialized and Armed are sent, so both messages
                // follow at once.
                gxPictureWrapper.StartAcquisition();
                SendAgentMessage("Initialized");
                SendAgentMessage("Armed");

                // Polls for a ready image every 100 ms; this path has no separate trigger status.
                while (!cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(100);
                    if (!gxPictureWrapper.IsImageReady())
                    {
                        continue;
                    }

                    // Triggered, the attributes and the image all come in the same pass once the
                    // wrapper reports a ready image.
                    SendAgentMessage("Triggered");
                    GendexDeviceAttributes deviceAttributes = gxPictureWrapper.GetDeviceAttributes();
                    Image image = gxPictureWrapper.GetImage();
                    SendAgentMessage("ImageReady", deviceAttributes);
                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                    if (parameters.IsSingleAcquisition)
                    {
                        break;
                    }

                    // Restarts acquisition for the next exposure of a series.
                    gxPictureWrapper.StartAcquisition();
                }

                // Commit runs only when the loop ends without an exception.
                gxPictureWrapper.Commit();
            }
            finally
            {
                gxPictureWrapper.FreeGxPicture();
            }

            // Same cancellation rethrow as the Didapi path, after the instance has been freed.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
