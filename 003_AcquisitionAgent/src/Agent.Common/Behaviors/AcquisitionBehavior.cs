using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Agent.Common.Models;
using IniParser.Model;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using WebSocketSharp;

namespace Agent.Common.Behaviors
{
    /// <summary>
    /// An endpoint that acquires images. "BeginAcquisition" hands its AcquisitionParameters to
    /// BeginAcquisition, which picks the device and calls RunAcquisitionTask; the acquisition then
    /// runs on its own thread until it returns ("Completed"), is cancelled by
    /// "CancelAcquisition" or a closed session ("Cancelled"), or fails ("Error"). Results go out
    /// as a text message naming the part ("Image", "Model", "Volume", "Thumbnail",
    /// "PreviewImage", data the byte count) followed by one binary frame of its bytes.
    /// </summary>
    public abstract class AcquisitionBehavior : LoggedBehavior
    {
        public const int ThumbnailSize = 128;

        private readonly object _taskLock = new object();
        private CancellationTokenSource _cancellationTokenSource;
        private Thread _acquisitionThread;
        private AcquisitionParameters _parameters;

        /// <summary>
        /// Largest image, model and volume sent, in megabytes; 0 sends any size.
        /// </summary>
        public static int OversizeImageLimit { get; set; }

        public static int OversizeModelLimit { get; set; }

        public static int OversizeVolumeLimit { get; set; }

        /// <summary>
        /// The agent's settings, for the per-device settings of the sanitize step.
        /// </summary>
        public static IniData IniData { get; set; } = new IniData();

        /// <summary>
        /// Folder of the DCMTK tools (dcmj2pnm renders volume thumbnails); when it lacks them the
        /// tools are looked up on the PATH.
        /// </summary>
        public static string DCMTKPath { get; set; }

        /// <summary>
        /// Sends a volume as one zip archive instead of one frame per file.
        /// </summary>
        public static bool CompressVolumes { get; set; }

        /// <summary>
        /// Keeps a copy of the last volume sent in LastVolumePath.
        /// </summary>
        public static bool RetainLastVolume { get; set; }

        public static bool UseInternalPatientId { get; set; }

        /// <summary>
        /// Turns encoded image bytes, the category and the device name into the image and its
        /// thumbnail (index 0 and 1); set by the program.
        /// </summary>
        public static Func<byte[], string, string, byte[][]> SanitizeImageHandler { get; set; }

        public static string LastVolumePath { get; set; } =
            Path.Combine(Path.GetTempPath(), "Acquisition Agent", "LastVolume");

        protected AcquisitionParameters Parameters => _parameters;

        protected override void OnMessage(AgentMessage agentMessage)
        {
            switch (agentMessage.Message)
            {
                case AgentMessageType.BeginAcquisition:
                    var parameters = agentMessage.Data == null ? null : MessageBroker.Deserialize<AcquisitionParameters>(agentMessage.Data);
                    if (parameters == null)
                    {
                        Error($"BeginAcquisition in {BehaviorName} carries no parameters.");
                        return;
                    }

                    _parameters = parameters;
                    BeginAcquisition(parameters);
                    break;
                case AgentMessageType.CancelAcquisition:
                    CancelAcquisitionTask();
                    break;
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            CancelAcquisitionTask();
        }

        protected virtual void BeginAcquisition(AcquisitionParameters parameters)
        {
            Error($"Unknown device name: {parameters.Name} in {BehaviorName} BeginAcquisition.");
        }

        /// <summary>
        /// Runs the acquisition with the last BeginAcquisition's parameters on a new STA thread;
        /// refused while another acquisition of this session runs.
        /// </summary>
        protected void RunAcquisitionTask(Action<AcquisitionParameters, CancellationToken> acquisition)
        {
            lock (_taskLock)
            {
                if (_acquisitionThread != null && _acquisitionThread.IsAlive)
                {
                    Error($"An acquisition is already running in {BehaviorName}.");
                    return;
                }

                var cancellationTokenSource = new CancellationTokenSource();
                var parameters = _parameters;
                _cancellationTokenSource = cancellationTokenSource;
                _acquisitionThread = new Thread(() => RunAcquisition(acquisition, parameters, cancellationTokenSource))
                {
                    IsBackground = true,
                    Name = BehaviorName + " acquisition"
                };
                _acquisitionThread.SetApartmentState(ApartmentState.STA);
                _acquisitionThread.Start();
            }
        }

        protected void CancelAcquisitionTask()
        {
            lock (_taskLock)
            {
                _cancellationTokenSource?.Cancel();
            }
        }

        protected void SendImageAndThumbnail(byte[] image, byte[] thumbnail)
        {
            CheckOversize("image", image.LongLength, OversizeImageLimit);
            SendPart(AgentMessageType.Image, image);
            SendPart(AgentMessageType.Thumbnail, thumbnail);
        }

        protected void SendPreviewImage(byte[] image)
        {
            SendPart(AgentMessageType.PreviewImage, image);
        }

        /// <summary>
        /// Sends a 3D model (STL, PLY) with a plain placeholder thumbnail.
        /// </summary>
        protected void SendModelAndThumbnail(byte[] model)
        {
            CheckOversize("model", model.LongLength, OversizeModelLimit);
            SendPart(AgentMessageType.Model, model);
            SendPart(AgentMessageType.Thumbnail, CreatePlaceholderThumbnail());
        }

        /// <summary>
        /// Sends the DICOM files of a volume, and a thumbnail of its middle file.
        /// </summary>
        protected void SendVolumeAndThumbnail(string[] dicomPaths)
        {
            if (dicomPaths == null || dicomPaths.Length == 0)
            {
                throw new ArgumentException("The volume has no files.", nameof(dicomPaths));
            }

            CheckOversize("volume", dicomPaths.Sum(path => new FileInfo(path).Length), OversizeVolumeLimit);
            if (RetainLastVolume)
            {
                RetainVolume(dicomPaths);
            }

            if (CompressVolumes)
            {
                var archive = CompressVolume(dicomPaths);
                SendAgentMessage(AgentMessageType.Volume, new { Files = 1, Compressed = true });
                SendBinary(archive);
            }
            else
            {
                SendAgentMessage(AgentMessageType.Volume, new { Files = dicomPaths.Length, Compressed = false });
                foreach (var dicomPath in dicomPaths)
                {
                    SendBinary(File.ReadAllBytes(dicomPath));
                }
            }

            SendPart(AgentMessageType.Thumbnail, CreateVolumeThumbnail(dicomPaths[dicomPaths.Length / 2]));
        }

        /// <summary>
        /// True when the DICOM file's PatientID (0010,0020) is the patient's id; a file without
        /// one belongs to nobody.
        /// </summary>
        protected bool IsVolumeOwnedByPatient(string dicomPath, string patientId)
        {
            var dicomPatientId = DicomTagReader.ReadString(dicomPath, 0x0010, 0x0020);
            return !string.IsNullOrEmpty(dicomPatientId) &&
                   string.Equals(dicomPatientId, patientId?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private void RunAcquisition(Action<AcquisitionParameters, CancellationToken> acquisition,
            AcquisitionParameters parameters, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                acquisition(parameters, cancellationTokenSource.Token);
                SendAgentMessage(AgentMessageType.Completed);
            }
            catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested)
            {
                MessageBroker.Logger?.LogInfo($"Acquisition cancelled in {BehaviorName}.");
                SendAgentMessage(AgentMessageType.Cancelled);
            }
            catch (Exception exception)
            {
                Error($"An error occurred during acquisition in {BehaviorName}.", exception);
            }
            finally
            {
                cancellationTokenSource.Dispose();
                lock (_taskLock)
                {
                    if (_cancellationTokenSource == cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }
            }
        }

        private void SendPart(string part, byte[] data)
        {
            SendAgentMessage(part, data.Length.ToString());
            SendBinary(data);
        }

        private static void CheckOversize(string kind, long length, int limitMegabytes)
        {
            if (limitMegabytes > 0 && length > limitMegabytes * 1024L * 1024L)
            {
                throw new Exception($"The {kind} is {length / (1024 * 1024)} MB, over the limit of {limitMegabytes} MB.");
            }
        }

        private static byte[] CompressVolume(string[] dicomPaths)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    for (var i = 0; i < dicomPaths.Length; i++)
                    {
                        archive.CreateEntryFromFile(dicomPaths[i], $"{i:D5}_{Path.GetFileName(dicomPaths[i])}", CompressionLevel.Optimal);
                    }
                }

                return memoryStream.ToArray();
            }
        }

        private static void RetainVolume(string[] dicomPaths)
        {
            if (Directory.Exists(LastVolumePath))
            {
                Directory.Delete(LastVolumePath, true);
            }

            Directory.CreateDirectory(LastVolumePath);
            foreach (var dicomPath in dicomPaths)
            {
                File.Copy(dicomPath, Path.Combine(LastVolumePath, Path.GetFileName(dicomPath)), true);
            }
        }

        /// <summary>
        /// Renders the DICOM file with DCMTK's dcmj2pnm and shrinks it to a JPEG thumbnail; when
        /// that fails the thumbnail is a plain placeholder.
        /// </summary>
        private static byte[] CreateVolumeThumbnail(string dicomPath)
        {
            var pngPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                var tool = new[] { "dcmj2pnm.exe", "dcmj2pnm" }
                    .Select(name => string.IsNullOrEmpty(DCMTKPath) ? name : Path.Combine(DCMTKPath, name))
                    .FirstOrDefault(File.Exists) ?? "dcmj2pnm";
                var startInfo = new ProcessStartInfo(tool, $"+on +Wm \"{dicomPath}\" \"{pngPath}\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                using (var process = Process.Start(startInfo))
                {
                    if (process == null || !process.WaitForExit(30000) || process.ExitCode != 0 || !File.Exists(pngPath))
                    {
                        throw new Exception($"dcmj2pnm could not render {dicomPath}.");
                    }
                }

                using (var image = Image.Load(pngPath))
                using (var memoryStream = new MemoryStream())
                {
                    image.Mutate(context => context.Resize(new ResizeOptions
                    {
                        Size = new Size(ThumbnailSize, ThumbnailSize),
                        Mode = ResizeMode.Max
                    }));
                    image.SaveAsJpeg(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception exception)
            {
                MessageBroker.Logger?.LogWarning($"No volume thumbnail: {exception.Message}");
                return CreatePlaceholderThumbnail();
            }
            finally
            {
                if (File.Exists(pngPath))
                {
                    File.Delete(pngPath);
                }
            }
        }

        private static byte[] CreatePlaceholderThumbnail()
        {
            using (var image = new Image<L8>(ThumbnailSize, ThumbnailSize, new L8(128)))
            using (var memoryStream = new MemoryStream())
            {
                image.SaveAsJpeg(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
