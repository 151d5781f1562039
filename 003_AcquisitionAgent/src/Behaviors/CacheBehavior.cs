using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using Agent.Common.Models.Dto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// /Cache keeps volumes on this machine, in CachePath (the VolumeCachePath setting, or the
    /// temporary Cache folder beside the program), so that the browser loads a volume once and
    /// /Share can hand it on from there. Each volume has a folder named after its ImagePath.
    /// "CacheVolume" (ImagePath, VolumePaths as file names) is followed by one binary frame per
    /// file; "GetCachedVolume" (ImagePath) asks for one; both are answered with "VolumeCached"
    /// (the files' paths here, as /Share's ShareImage takes them) or "VolumeNotCached".
    /// "ClearCache" empties a temporary cache and answers "CacheCleared".
    /// </summary>
    public class CacheBehavior : VolumeFilesBehavior
    {
        public static string CachePath { get; set; }

        public static bool IsTemporaryCache { get; set; }

        protected override void OnMessage(AgentMessage agentMessage)
        {
            switch (agentMessage.Message)
            {
                case "CacheVolume":
                    var volume = MessageBroker.Deserialize<ShareImage>(agentMessage.Data);
                    if (volume?.VolumePaths == null || volume.VolumePaths.Length == 0 || string.IsNullOrEmpty(volume.ImagePath))
                    {
                        ExpectVolumeFiles(null);
                        Error($"CacheVolume in {BehaviorName} names no volume.");
                        break;
                    }

                    ExpectVolumeFiles(volume);
                    break;
                case "GetCachedVolume":
                    SendCachedVolume(MessageBroker.Deserialize<ShareImage>(agentMessage.Data)?.ImagePath);
                    break;
                case "ClearCache":
                    if (!IsTemporaryCache)
                    {
                        Error($"The volume cache at {CachePath} is kept; only a temporary cache is cleared.");
                        return;
                    }

                    if (Directory.Exists(CachePath))
                    {
                        Directory.Delete(CachePath, true);
                    }

                    SendAgentMessage("CacheCleared");
                    break;
                default:
                    Error($"Unknown message: {agentMessage.Message} in {BehaviorName}.");
                    break;
            }
        }

        protected override void OnVolumeFiles(ShareImage volume, byte[][] files)
        {
            var directory = VolumeDirectory(volume.ImagePath);
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }

            Directory.CreateDirectory(directory);
            for (var i = 0; i < files.Length; i++)
            {
                File.WriteAllBytes(Path.Combine(directory, Path.GetFileName(volume.VolumePaths[i])), files[i]);
            }

            SendCachedVolume(volume.ImagePath);
        }

        private void SendCachedVolume(string imagePath)
        {
            var directory = string.IsNullOrEmpty(imagePath) ? null : VolumeDirectory(imagePath);
            if (directory == null || !Directory.Exists(directory) || Directory.GetFiles(directory).Length == 0)
            {
                SendAgentMessage("VolumeNotCached", new ShareImage { ImagePath = imagePath });
                return;
            }

            var files = Directory.GetFiles(directory).OrderBy(file => file, StringComparer.Ordinal).ToArray();
            SendAgentMessage("VolumeCached", new ShareImage
            {
                ImagePath = imagePath,
                VolumePaths = files,
                VolumeDirectory = files.Length > 1 ? directory : null
            });
        }

        /// <summary>
        /// The volume's folder: the ImagePath's file name without extension, which cannot leave
        /// CachePath.
        /// </summary>
        private static string VolumeDirectory(string imagePath)
        {
            var name = Path.GetFileNameWithoutExtension(imagePath.Replace('\\', '/').Split('/').Last());
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                throw new ArgumentException($"No volume name in {imagePath}.");
            }

            return Path.Combine(CachePath, name);
        }
    }
}
