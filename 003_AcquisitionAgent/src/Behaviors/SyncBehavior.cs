using Agent.Common.Models;
using System.IO;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// /Sync: a "Sync" acquisition sends the images that Offline mode saved in SyncPath
    /// (Offline\App_Data) to the browser, as /ImageRecovery does, and moves each image sent into
    /// RecoveryPath, where /ImageRecovery can send it again.
    /// </summary>
    public class SyncBehavior : ImageRecoveryBehavior
    {
        public string SyncPath { get; set; }

        protected override string DeviceName => "Sync";

        protected override void AcquireImages(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            SendImages(SyncPath, parameters, cancellationToken, file =>
            {
                Directory.CreateDirectory(RecoveryPath);
                var recoveryFile = Path.Combine(RecoveryPath, Path.GetFileName(file));
                if (File.Exists(recoveryFile))
                {
                    File.Delete(recoveryFile);
                }

                File.Move(file, recoveryFile);
            });
        }
    }
}
