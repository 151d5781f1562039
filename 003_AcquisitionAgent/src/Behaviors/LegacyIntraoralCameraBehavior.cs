/*
 * Acquires intraoral camera images, either through a DTX client for the two Dexis device names or
 * through a legacy capture dialog. On the DTX path the routine connects and reserves the camera.
 * If the reserve callback has not already delivered an image, it starts an acquisition. Each image
 * callback sends Triggered, ImageReady with the serial number and pixel spacing, and then the
 * image. The legacy path polls the dialog every 250 ms and sends each available image until the
 * dialog closes, the token is cancelled or a single shot is done.
 */
using Acquisition_Agent.DirectShow;
using Acquisition_Agent.Wrappers.DtxStudioBridge;
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using SixLabors.ImageSharp;
using System;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    public class LegacyIntraoralCameraBehavior : AcquisitionBehavior
    {
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            switch (parameters.Name)
            {
                case "DexisDexcam4":
                case "DexisCariVu":
                    RunAcquisitionTask(AcquireDtxStudio);
                    break;
                case "LegacyCaptureDevice":
                    RunAcquisitionTask(AcquireLegacyCapture);
                    break;
                default:
                    Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
                    break;
            }
        }
        
        private void AcquireDtxStudio(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A new client is created for each acquisition and is not shared between runs.
            var client = new DtxClient();
            // Set only after Reserve completes, so Release is not attempted when Connect or
            // Reserve failed or was cancelled.
            var isReserved = false;
            try
            {
                // Wait with the token throws OperationCanceledException on cancel; a faulted task
                // throws AggregateException, which is unwrapped below.
                client.Connect().Wait(cancellationToken);
                SendAgentMessage(AgentMessageType.Initialized);
                SendAgentMessage(AgentMessageType.Armed);
                // Captured by the reserve callback; when Reserve itself delivers an image, the
                // separate Acquire call is skipped.
                var isPendingImage = false;
                // The callback gets the device, the image metadata and the decoded image; the
                // pixel spacing is taken from the column component.
                client.Reserve("IOCAMERA", parameters.IsSingleAcquisition,
                        new Action<DtxContracts.Device, DtxContracts.Image2D, Image>((device, image, bitmap) =>
                        {
                            isPendingImage = true;
                            SendAgentMessage(AgentMessageType.Triggered);
                            var attributes = new DeviceAttributes()
                            {
                                SerialNumber = device.serialNumber,
                                PixelSpacing = image.imagerPixelSpacing.column
                            };
                            SendAgentMessage(AgentMessageType.ImageReady, attributes);
                            SendImageAndThumbnail(bitmap, parameters.Category, parameters.Name);
                        }))
                    .Wait(cancellationToken);
                isReserved = true;
                if (isPendingImage)
                {
                    // The reserve call acquired an image.
                    return;
                }
                // The state callback treats the device state "acquireAborted.notification" as a
                // cancellation of the task.
                client.Acquire(parameters.IsSingleAcquisition, cancellationToken,
                        deviceState =>
                        {
                            if (deviceState == "acquireAborted.notification")
                            {
                                CancelAcquisitionTask();
                            }
                        },
                        new Action<DtxContracts.Device, DtxContracts.Image2D, Image>((device, image, bitmap) =>
                        {
                            SendAgentMessage(AgentMessageType.Triggered);
                            var attributes = new DeviceAttributes()
                            {
                                SerialNumber = device.serialNumber,
                                PixelSpacing = image.imagerPixelSpacing.column
                            };
                            SendAgentMessage(AgentMessageType.ImageReady, attributes);
                            SendImageAndThumbnail(bitmap, parameters.Category, parameters.Name);
                        }))
                    .Wait(cancellationToken);
            }
            catch (AggregateException e)
            {
                // Rethrows the innermost exception so that callers see the driver or connection
                // error instead of the task wrapper.
                throw e.GetBaseException();
            }
            finally
            {
                if (isReserved)
                {
                    // Waits at most 5 seconds for the release and ignores whether it finished, so
                    // a slow release cannot hold up the finally block for longer.
                    client.Release().Wait(TimeSpan.FromSeconds(5));
                }
            }
        }

        private void AcquireLegacyCapture(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            LegacyCaptureWrapper.ShowDialog();
            // Wait for Show call to block while acquiring or doing something.
            Thread.Sleep(250);
            // Each pass sends at most one image; with IsSingleAcquisition set, the loop stops
            // after the first one.
            while (LegacyCaptureWrapper.IsDialogShown() && !cancellationToken.IsCancellationRequested)
            {
                if (LegacyCaptureWrapper.IsImageAvailable())
                {
                    SendAgentMessage(AgentMessageType.Triggered);
                    SendAgentMessage(AgentMessageType.ImageReady, new DeviceAttributes());
                    SendImageAndThumbnail(LegacyCaptureWrapper.GetImage(), parameters.Category, parameters.Name);
                    if (parameters.IsSingleAcquisition)
                    {
                        break;
                    }
                }
                Thread.Sleep(250);
            }
            try
            {
                // After a single-shot break or a token cancel the dialog is still shown, so this
                // branch does not run in those cases.
                if (!LegacyCaptureWrapper.IsDialogShown())
                {
                    // Cancelled by user if the dialog has been closed.
                    CancelAcquisitionTask();
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                // Runs whether or not the token check throws, so the dialog is always freed once
                // this block is reached.
                LegacyCaptureWrapper.FreeDialog();
            }
        }
    }
}
