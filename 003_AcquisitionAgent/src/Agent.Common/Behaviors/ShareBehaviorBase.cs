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
    public abstract class ShareBehaviorBase : LoggedBehavior
    {
        private ShareImage _pendingShareImage;
        private readonly List<byte[]> _pendingFiles = new List<byte[]>();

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

                    _pendingShareImage = shareImage;
                    _pendingFiles.Clear();
                    break;
            }
        }

        protected override void OnBinary(byte[] data)
        {
            if (_pendingShareImage == null)
            {
                base.OnBinary(data);
                return;
            }

            _pendingFiles.Add(data);
            if (_pendingFiles.Count < _pendingShareImage.VolumePaths.Length)
            {
                return;
            }

            var shareImage = _pendingShareImage;
            _pendingShareImage = null;
            StoreVolume(shareImage);
            ShareImage(shareImage);
        }

        protected abstract void SendDeviceList();

        protected abstract void ShareImage(ShareImage shareImage);

        private void StoreVolume(ShareImage shareImage)
        {
            var directory = SharePath;
            if (_pendingFiles.Count > 1)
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
            for (var i = 0; i < _pendingFiles.Count; i++)
            {
                var path = Path.Combine(directory, Path.GetFileName(shareImage.VolumePaths[i]));
                File.WriteAllBytes(path, _pendingFiles[i]);
                shareImage.VolumePaths[i] = path;
            }

            _pendingFiles.Clear();
        }
    }
}
