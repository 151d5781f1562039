using System.Collections.Generic;
using Agent.Common.Models.Dto;

namespace Agent.Common.Behaviors
{
    /// <summary>
    /// An endpoint that takes a volume's files from the browser: after a message that names the
    /// volume, ExpectVolumeFiles, one binary frame follows for each of its VolumePaths, in that
    /// order; once all are in, OnVolumeFiles gets the volume and the files. A frame that no
    /// volume awaits is refused, as LoggedBehavior refuses it.
    /// </summary>
    public abstract class VolumeFilesBehavior : LoggedBehavior
    {
        private ShareImage _pendingVolume;
        private readonly List<byte[]> _pendingFiles = new List<byte[]>();

        /// <summary>
        /// The frames that follow are the volume's files; null awaits none.
        /// </summary>
        protected void ExpectVolumeFiles(ShareImage volume)
        {
            _pendingVolume = volume;
            _pendingFiles.Clear();
        }

        protected override void OnBinary(byte[] data)
        {
            if (_pendingVolume == null)
            {
                base.OnBinary(data);
                return;
            }

            _pendingFiles.Add(data);
            if (_pendingFiles.Count < _pendingVolume.VolumePaths.Length)
            {
                return;
            }

            var volume = _pendingVolume;
            var files = _pendingFiles.ToArray();
            ExpectVolumeFiles(null);
            OnVolumeFiles(volume, files);
        }

        protected abstract void OnVolumeFiles(ShareImage volume, byte[][] files);
    }
}
