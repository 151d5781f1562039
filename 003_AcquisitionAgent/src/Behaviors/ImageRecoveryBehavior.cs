using Acquisition_Agent.Models;
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// /ImageRecovery: a "Recovery" acquisition sends again the images kept in RecoveryPath (the
    /// offline images that /Sync has handed on), oldest first, each as its own image. They go
    /// through the sanitize handler as the "Recovery" device, which keeps their JPEG or PNG form
    /// and applies no filters a second time. The files stay, so an image can be recovered again.
    /// </summary>
    public class ImageRecoveryBehavior : AcquisitionBehavior
    {
        public string RecoveryPath { get; set; }

        /// <summary>
        /// The device name a BeginAcquisition must carry; SyncBehavior serves "Sync".
        /// </summary>
        protected virtual string DeviceName => "Recovery";

        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            if (parameters.Name == DeviceName)
            {
                RunAcquisitionTask(AcquireImages);
            }
            else
            {
                Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
            }
        }

        protected virtual void AcquireImages(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            SendImages(RecoveryPath, parameters, cancellationToken, null);
        }

        /// <summary>
        /// Initialized, Armed and Triggered, then ImageReady, the image and its thumbnail for each
        /// image file of the folder; a file that fails is reported and the next one is tried.
        /// Each sent file is handed to afterSent.
        /// </summary>
        internal void SendImages(string folder, AcquisitionParameters parameters, CancellationToken cancellationToken, Action<string> afterSent)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            var files = Directory.Exists(folder)
                ? new DirectoryInfo(folder).GetFiles().OrderBy(file => file.LastWriteTimeUtc).Select(file => file.FullName).ToArray()
                : new string[0];
            if (files.Length == 0)
            {
                throw new Exception($"There are no images in {folder}.");
            }

            SendAgentMessage(AgentMessageType.Triggered);
            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var images = SanitizeImageHandler(File.ReadAllBytes(file), parameters.Category, "Recovery");
                    SendAgentMessage(AgentMessageType.ImageReady, new FileImportDeviceAttributes { ImportPath = file });
                    SendImageAndThumbnail(images[0], images[1]);
                    afterSent?.Invoke(file);
                }
                catch (Exception exception)
                {
                    Error($"An error occurred while sending the image: {file}", exception);
                }

                if (parameters.IsSingleAcquisition)
                {
                    break;
                }
            }
        }
    }
}
