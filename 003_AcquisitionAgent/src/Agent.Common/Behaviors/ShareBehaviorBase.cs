using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agent.Common.Models;
using Agent.Common.Models.Dto;

namespace Agent.Common.Behaviors
{
    /// <summary>
    /// The Share endpoint: "ListDevices" is answered by SendDeviceList; "ShareImage" names the
    /// target program and the volume. Volume files that are not on this machine are sent after
    /// it, one binary frame each in the order of VolumePaths; they are stored under SharePath (a
    /// single file at its top, several in a folder named after ImagePath) before ShareImage runs.
    /// </summary>
    public abstract class ShareBehaviorBase : VolumeFilesBehavior
    {
        public string SharePath { get; set; }

        protected override void OnMessage(AgentMessage agentMessage)
        {
            switch (agentMessage.Message)
            {
                case AgentMessageType.ListDevices:
                    SendDeviceList();
                    break;
                case "ShareImage":
                    var shareImage = MessageBroker.Deserialize<ShareImage>(agentMessage.Data);
                    if (shareImage?.VolumePaths == null || shareImage.VolumePaths.Length == 0)
                    {
                        Error($"ShareImage in {BehaviorName} names no volume.");
                        return;
                    }

                    if (shareImage.VolumePaths.All(File.Exists))
                    {
                        ShareImage(shareImage);
                        return;
                    }

                    ExpectVolumeFiles(shareImage);
                    break;
            }
        }

        protected override void OnVolumeFiles(ShareImage shareImage, byte[][] files)
        {
            StoreVolume(shareImage, files);
            ShareImage(shareImage);
        }

        protected abstract void SendDeviceList();

        protected abstract void ShareImage(ShareImage shareImage);

        private void StoreVolume(ShareImage shareImage, byte[][] files)
        {
            var directory = SharePath;
            if (files.Length > 1)
            {
                var name = Path.GetFileNameWithoutExtension(shareImage.ImagePath ?? string.Empty);
                directory = Path.Combine(SharePath, string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N") : name);
                shareImage.VolumeDirectory = directory;
            }
            else
            {
                shareImage.VolumeDirectory = null;
            }

            Directory.CreateDirectory(directory);
            for (var i = 0; i < files.Length; i++)
            {
                var path = Path.Combine(directory, Path.GetFileName(shareImage.VolumePaths[i]));
                File.WriteAllBytes(path, files[i]);
                shareImage.VolumePaths[i] = path;
            }
        }
    }
}
