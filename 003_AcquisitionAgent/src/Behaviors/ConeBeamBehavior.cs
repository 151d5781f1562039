/*
 * Acquires a cone-beam volume from one of two device drivers, picked by the device name in the
 * parameters, and runs the chosen routine through RunAcquisitionTask. Both routines report
 * Initialized, Armed, Triggered and ImageReady in that order. Both then hand the DICOM slice files
 * found in a temp folder to SendVolumeAndThumbnail. The Owandy routine makes blocking driver
 * calls. The KaVo routine opens the NCI interface and polls until a DICOM file appears or the run
 * is cancelled. Each temp folder is deleted before use and again after the volume is sent.
 */
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using Acquisition_Agent.Models;
using Acquisition_Agent.Properties;
using Acquisition_Agent.Wrappers.NCI;
using Acquisition_Agent.Wrappers.Owandy;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    public class ConeBeamBehavior : AcquisitionBehavior
    {
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            // Only the names listed below start a task; any other name is reported through Error,
            // and nothing is acquired.
            switch (parameters.Name)
            {
                case "Owandy":
                    RunAcquisitionTask(AcquireOwandyVolume);
                    break;
                case "KavoDevices":
                    RunAcquisitionTask(AcquireKavoVolume);
                    break;
                default:
                    Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
                    break;
            }
        }

        private void AcquireOwandyVolume(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            // Checks for cancellation before any status message is sent, so a run cancelled early
            // reports nothing.
            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            // Blocks in the driver until the acquisition finishes; a false result throws before
            // Triggered is sent.
            var returnCode = OwandyWrapper.AcquireImageOrVolume();
            cancellationToken.ThrowIfCancellationRequested();
            if (!returnCode)
            {
                throw new Exception("Owandy AcquireImageOrVolume did not return success!");
            }
            SendAgentMessage(AgentMessageType.Triggered);
            // FinishLastAcquisition is called on every path after this point, whether the method
            // throws or succeeds, so the driver is finished before this method leaves.
            if (!OwandyWrapper.GetImageOrVolume())
            {
                OwandyWrapper.FinishLastAcquisition();
                throw new Exception("An error occurred retrieving the Owandy image information.");
            }
            // A zero flag means the driver returned a single image, which this volume-only routine
            // rejects.
            if (OwandyWrapper.ImageInfo.dwIsVolume == 0)
            {
                OwandyWrapper.FinishLastAcquisition();
                throw new Exception("Invalid image type returned for volume acquisition!");
            }
            // The temp folder name is fixed, so any leftover folder is removed first; GetFiles
            // then sees only the files written by this SaveVolume call.
            var imageDirectoryPath = Path.Combine(Path.GetTempPath(), "OwandyVolumeTemp");
            if (Directory.Exists(imageDirectoryPath))
            {
                Directory.Delete(imageDirectoryPath, true);
            }
            if (!OwandyWrapper.SaveVolume(imageDirectoryPath, parameters))
            {
                OwandyWrapper.FinishLastAcquisition();
                throw new Exception("An error occurred saving the Owandy volume.");
            }
            OwandyWrapper.FinishLastAcquisition();
            // Only top-level .dcm files are taken; if there are none, an empty array is passed on
            // as is.
            var dicomFilePaths = Directory.GetFiles(imageDirectoryPath, "*.dcm", SearchOption.TopDirectoryOnly);
            SendAgentMessage(AgentMessageType.ImageReady, new DeviceAttributes());
            SendVolumeAndThumbnail(dicomFilePaths);
            if (Directory.Exists(imageDirectoryPath))
            {
                Directory.Delete(imageDirectoryPath, true);
            }
        }

        private void AcquireKavoVolume(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The driver check comes before the library is loaded from the configured path.
            if (!NciWrapper.IsNciInstalled())
            {
                throw new Exception("IAM driver is not installed or is out of date.");
            }
            NciWrapper.LoadLibrary(AgentSettings.NciLibraryPath);
            // Open receives both folders, but only the volume folder is read for results; the
            // image folder is only created and removed.
            var imageDirectoryPath = Path.Combine(Path.GetTempPath(), "KavoImageTemp");
            var volumeDirectoryPath = Path.Combine(Path.GetTempPath(), "KavoVolumeTemp");
            if (Directory.Exists(imageDirectoryPath))
            {
                Directory.Delete(imageDirectoryPath, true);
            }
            Directory.CreateDirectory(imageDirectoryPath);
            if (Directory.Exists(volumeDirectoryPath))
            {
                Directory.Delete(volumeDirectoryPath, true);
            }
            Directory.CreateDirectory(volumeDirectoryPath);
            var nciResult = NciWrapper.Open(parameters, imageDirectoryPath, volumeDirectoryPath);
            // Any non-zero result is an error code and is put into the exception message.
            if (nciResult != 0)
            {
                throw new Exception(string.Format("An error occurred opening NCI! Code: {0}", nciResult));
            }
            NciWrapper.Show();
            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            // Polls every 250 ms with no timeout. The loop ends when the user cancels in NCI, the
            // token is cancelled, or any path in NciWrapper.Images has a .dcm extension in any
            // letter case.
            while (!NciWrapper.IsCancelled && !cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(250);
                if (NciWrapper.Images.Any(i => Path.GetExtension(i).ToLower() == ".dcm"))
                {
                    break;
                }
            }
            // The folder is read whatever ended the loop, so a volume that was written before a
            // cancel is still found here.
            var dicomFilePaths = Directory.GetFiles(volumeDirectoryPath, "*.dcm", SearchOption.TopDirectoryOnly);
            // Both conditions must hold: if NCI was cancelled but DICOM files exist, they are
            // still sent.
            if (dicomFilePaths.Length == 0 && NciWrapper.IsCancelled)
            {
                // Cancelled by user.
                CancelAcquisitionTask();
            }
            // Close runs before the token check, so NCI is closed even when the token cancellation
            // below throws.
            NciWrapper.Close();
            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage(AgentMessageType.Triggered);
            SendAgentMessage(AgentMessageType.ImageReady, new DeviceAttributes());
            SendVolumeAndThumbnail(dicomFilePaths);
            // Both temp folders are removed only after the volume has been sent.
            if (Directory.Exists(imageDirectoryPath))
            {
                Directory.Delete(imageDirectoryPath, true);
            }
            if (Directory.Exists(volumeDirectoryPath))
            {
                Directory.Delete(volumeDirectoryPath, true);
            }
        }
    }
}
