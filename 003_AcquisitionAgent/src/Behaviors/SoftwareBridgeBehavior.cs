/*
 * Connects an acquisition agent to several outside imaging programs and reopens items in them
 * afterwards. Each acquisition name picks a method that hands the patient to one program and then
 * sends Initialized and Armed. The method then looks for new images, volumes or models by
 * recording what already exists and polling, watching folders or waiting for the program to exit.
 * Found items are reported with ImageReady and bridge attributes (key, teeth, auto-rotate flag),
 * then passed to SendImageAndThumbnail, SendVolumeAndThumbnail or SendModelAndThumbnail. The
 * BridgeKey stored at that point is what the matching Open method later uses, and each Open method
 * ends by sending ImageOpened. Most loops stop on the cancellation token, and after one item when
 * IsSingleAcquisition is set.
 */
using Acquisition_Agent.Models;
using Acquisition_Agent.Wrappers.IDixel;
using Acquisition_Agent.Wrappers.ITero;
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using BitFactory.Logging;
using BitMiracle.LibTiff.Classic;
using FellowOakDicom;
using FellowOakDicom.Imaging;
using IniParser;
using IniParser.Model;
using GalneZo.Common;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    using Acteon = Acquisition_Agent.Wrappers.Acteon;
    using Carestream = Acquisition_Agent.Wrappers.Carestream;
    using DexisSoftware = Acquisition_Agent.Wrappers.DexisSoftware;
    using DSCore = Acquisition_Agent.Wrappers.DSCore;
    using ImageWorks = Acquisition_Agent.Wrappers.ImageWorks;
    using OppWebAPI = Acquisition_Agent.Wrappers.OppWebAPI;
    using Planmeca = Acquisition_Agent.Wrappers.Planmeca;
    using Shadewave = Acquisition_Agent.Wrappers.Shadewave;
    using Sidexis = Acquisition_Agent.Wrappers.Sidexis;
    using Vatech = Acquisition_Agent.Wrappers.Vatech;
    using VixWin = Acquisition_Agent.Wrappers.VixWin;

    /// <summary>
    /// Acquisition behavior whose device names each stand for an outside program. It adds one
    /// message, OpenImage, on top of what AcquisitionBehavior handles, and routes both acquisitions
    /// and open requests by the Name string. The two switches do not list the same names:
    /// ImageWorksSoftware and ActeonAisSoftware can be acquired, but an OpenImage for them reaches
    /// the default branch and is reported through Error.
    /// </summary>
    public class SoftwareBridgeBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// TIFF tag ids read from images found by the DexisSoftware path. AcquireDexisSoftware
        /// expects each field to come back as two values and uses the second one. For the patient
        /// tag that value is text that must contain the patient id; for the tooth-mask tag it holds
        /// the mask.
        /// </summary>
        private const TiffTag DexisPatientTag = (TiffTag)1797;
        private const TiffTag DexisToothMaskTag = (TiffTag)1810;

        /// <summary>
        /// Calls the base handler first, then also deserializes and handles OpenImage; any other
        /// message text passes through this switch untouched.
        /// </summary>
        protected override void OnMessage(AgentMessage agentMessage)
        {
            base.OnMessage(agentMessage);

            switch (agentMessage.Message)
            {
                case "OpenImage":
                    OpenImage(MessageBroker.Deserialize<OpenImage>(agentMessage.Data));
                    break;
            }
        }
        /// <summary>
        /// Picks the acquire method for parameters.Name and passes it to RunAcquisitionTask. Every
        /// acquire method has the same shape, taking the parameters and a cancellation token and
        /// checking that token itself. Names are matched exactly and case-sensitively, so
        /// iTeroSoftware written with a capital I, for example, reaches the default branch and is
        /// reported through Error.
        /// </summary>
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            switch (parameters.Name)
            {
                case "RomexisSoftware":
                    RunAcquisitionTask(AcquireRomexisSoftware);
                    break;
                case "DexisSoftware":
                    RunAcquisitionTask(AcquireDexisSoftware);
                    break;
                case "SidexisSoftware":
                    RunAcquisitionTask(AcquireSidexisSoftware);
                    break;
                case "DtxStudioSoftware":
                    RunAcquisitionTask(AcquireDtxStudioSoftware);
                    break;
                case "JMoritaSoftware":
                    RunAcquisitionTask(AcquireJMoritaSoftware);
                    break;
                case "CarestreamSoftware":
                    RunAcquisitionTask(AcquireCarestreamSoftware);
                    break;
                case "ShadewaveSoftware":
                    RunAcquisitionTask(AcquireShadewaveSoftware);
                    break;
                case "iTeroSoftware":
                    RunAcquisitionTask(AcquireITeroSoftware);
                    break;
                case "VatechSoftware":
                    RunAcquisitionTask(AcquireVatechSoftware);
                    break;
                case "ImageWorksSoftware":
                    RunAcquisitionTask(AcquireImageWorksSoftware);
                    break;
                case "VixWinSoftware":
                    RunAcquisitionTask(AcquireVixWinSoftware);
                    break;
                case "ActeonAisSoftware":
                    RunAcquisitionTask(AcquireActeonAisSoftware);
                    break;
                case "PrexionSoftware":
                    RunAcquisitionTask(AcquirePrexionSoftware);
                    break;
                case "DSCoreSoftware":
                    RunAcquisitionTask(AcquireDSCoreSoftware);
                    break;
                default:
                    Error($"Unknown device name: {parameters.Name} in {BehaviorName} {nameof(BeginAcquisition)}.");
                    break;
            }
        }

        /// <summary>
        /// Routes an OpenImage request to the program that produced the item. Several targets use
        /// openImage.BridgeKey, the key set in the ImageReady attributes during acquisition, to
        /// find the item again. This switch runs inline with no cancellation token and no error
        /// handling of its own, so a failure in any open method propagates out of OnMessage.
        /// </summary>
        private void OpenImage(OpenImage openImage)
        {
            switch (openImage.Name)
            {
                case "RomexisSoftware":
                    OpenRomexisImage(openImage);
                    break;
                case "DexisSoftware":
                    OpenDexisImage(openImage);
                    break;
                case "SidexisSoftware":
                    OpenSidexisImage(openImage);
                    break;
                case "DtxStudioSoftware":
                    OpenDtxStudioImage(openImage);
                    break;
                case "JMoritaSoftware":
                    OpenJMoritaImage(openImage);
                    break;
                case "CarestreamSoftware":
                    OpenCarestreamImage(openImage);
                    break;
                case "ShadewaveSoftware":
                    OpenShadewaveImage(openImage);
                    break;
                case "iTeroSoftware":
                    OpenITeroImage(openImage);
                    break;
                case "VatechSoftware":
                    OpenVatechImage(openImage);
                    break;
                case "VixWinSoftware":
                    OpenVixWinImage(openImage);
                    break;
                case "PrexionSoftware":
                    OpenPrexionImage(openImage);
                    break;
                case "DSCoreSoftware":
                    OpenDSCoreImage(openImage);
                    break;
                default:
                    Error($"Unknown device name: {openImage.Name} in {BehaviorName} {nameof(OpenImage)}.");
                    break;
            }
        }
        /// <summary>
        /// Works in two modes. For 2D categories it opens the program with the patient, then
        /// watches folders for TIFF and, in some cases, PNG files written after the start time,
        /// checking the embedded patient id before import. For ThreeDeeVolume it records the volume
        /// folder tree, waits for the program to exit, and imports each new folder of DICOM files
        /// that passes the modality and patient checks.
        /// </summary>
        private void AcquireDexisSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (parameters.Category != "ThreeDeeVolume")
            {
                // locker serializes both watcher callbacks, which are raised on thread-pool
                // threads and both read and add to importedFiles. acquireTime lets files created
                // before this run be ignored.
                object locker = new object();
                DateTime acquireTime = DateTime.Now;
                List<string> importedFiles = new List<string>();
                // dexis9 decides both the TIFF extension to watch (.tif or .tiff) and whether the
                // PNG capture folder is watched at all. dexisPatientId is the text searched for
                // inside each TIFF's patient tag.
                bool dexis9 = DexisSoftware.DexisSoftwareWrapper.IsDexisNine();

                string dexisPatientId = DexisSoftware.DexisSoftwareWrapper.GetDexisPatientId(parameters.PreferredPatientId);
                Process process = DexisSoftware.DexisSoftwareWrapper.OpenDexis(parameters.PreferredPatientId, parameters.LastName, parameters.FirstName, parameters.DateOfBirth, parameters.Gender, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                SendAgentMessage("Initialized");
                SendAgentMessage("Armed");

                // Both watchers are created in one using block so that both are disposed together;
                // pngWatcher is only configured and enabled in the branch below, otherwise it
                // stays idle until disposal.
                using (FileSystemWatcher imageWatcher = new FileSystemWatcher(), pngWatcher = new FileSystemWatcher())
                {
                    // Watches LastWrite changes in all subfolders of the images path, with the
                    // file pattern chosen by dexis9.
                    imageWatcher.Filter = dexis9 ? "*.tif" : "*.tiff";
                    imageWatcher.IncludeSubdirectories = true;
                    imageWatcher.NotifyFilter = NotifyFilters.LastWrite;
                    imageWatcher.Path = AgentSettings.DexisImagesPath;
                    // Changed can fire several times for one write, and a write may still be in
                    // progress. The handler therefore skips paths already imported, waits in 25 ms
                    // steps until the file is no longer locked, and ignores files created before
                    // acquireTime. Every early return leaves the path out of importedFiles, so a
                    // later event for the same file checks it again.
                    imageWatcher.Changed += (sender, e) =>
                    {
                        string fullPath = string.Empty;
                        lock (locker)
                        {
                            try
                            {
                                // e.Name is relative to the watched root, including any subfolder.
                                // Combining it with the root gives the same full path each time an
                                // event repeats, which is what the importedFiles check compares.
                                fullPath = Path.Combine(AgentSettings.DexisImagesPath, e.Name);
                                if (importedFiles.Contains(fullPath) || !File.Exists(fullPath))
                                {
                                    return;
                                }

                                // A cancellation during this wait is thrown by the next line but
                                // caught by the catch below, which only logs it. The polling loop
                                // further down is what actually ends the acquisition.
                                while (!cancellationToken.IsCancellationRequested && Agent.Common.Utility.IsFileLocked(fullPath))
                                {
                                    Thread.Sleep(25);
                                }
                                cancellationToken.ThrowIfCancellationRequested();

                                // Example: with acquireTime 10:00:00, a file created at 09:59 and
                                // merely rewritten now is skipped, while one created at 10:00:05
                                // goes on to the tag checks.
                                if (File.GetCreationTime(fullPath) < acquireTime)
                                {
                                    return;
                                }
                                int toothNumberMask = 0;
                                // The TIFF is opened only to read tags and is closed before
                                // ImageSharp loads the pixels. The handler ends without importing
                                // if the open returns null, if the patient field is missing or
                                // does not hold exactly two values, or if it does not contain
                                // dexisPatientId, compared in lower case.
                                using (Tiff tiffFile = Tiff.Open(fullPath, "r"))
                                {
                                    if (tiffFile == null)
                                    {
                                        return;
                                    }

                                    FieldValue[] fieldValues = tiffFile.GetField(DexisPatientTag);
                                    if (fieldValues == null || fieldValues.Length != 2 || !fieldValues[1].ToString().ToLower().Contains(dexisPatientId.ToLower()))
                                    {
                                        return;
                                    }

                                    // Sensor images also need a tooth mask whose first integer is
                                    // non-zero. The mask is then read as a 32-bit integer from the
                                    // first four bytes of the field, in the machine's byte order,
                                    // and GetToothNumbers turns it into the tooth numbers for
                                    // BridgeTeeth.
                                    if (parameters.Category == "DigitalSensor")
                                    {
                                        fieldValues = tiffFile.GetField(DexisToothMaskTag);
                                        if (fieldValues == null || fieldValues.Length != 2 || fieldValues[1].ToIntArray()[0] == 0)
                                        {
                                            return;
                                        }

                                        toothNumberMask = BitConverter.ToInt32(fieldValues[1].ToByteArray(), 0);
                                    }
                                }

                                SendAgentMessage("Triggered");
                                // Triggered is sent before the load, so a file that then fails to
                                // load has still produced Triggered. The failure is logged, and
                                // the path stays out of importedFiles.
                                SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(fullPath);

                                if (parameters.Category == "DigitalSensor")
                                {
                                    // Sensor images are turned by 270 degrees here, before
                                    // sending; images from other categories are sent as loaded.
                                    image.Mutate(x =>
                                    {
                                        x.Rotate(RotateMode.Rotate270);
                                    });
                                }

                                // BridgeFilename is the name without its extension, for example
                                // 12345_3 for a file 12345_3.tif. The path is added to
                                // importedFiles only after the image and thumbnail were sent, so a
                                // send failure leaves the file eligible on the next Changed event.
                                DexisSoftwareDeviceAttributes attributes = new DexisSoftwareDeviceAttributes
                                {
                                    BridgeKey = "DEXIS",
                                    BridgeFilename = Path.GetFileNameWithoutExtension(fullPath),
                                    BridgeTeeth = DexisSoftware.DexisSoftwareWrapper.GetToothNumbers(toothNumberMask),
                                    PerformAutoRotate = true
                                };
                                SendAgentMessage("ImageReady", attributes);
                                SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                importedFiles.Add(fullPath);
                            }
                            catch (Exception ex)
                            {
                                // Any failure, including a cancellation thrown above, is only
                                // logged as a warning and never rethrown, so no exception leaves
                                // the watcher callback.
                                Program.Logger.LogWarning($"An error occurred during software bridge import of file: {fullPath} Message: {ex.Message}");
                            }
                        }
                    };
                    imageWatcher.EnableRaisingEvents = true;

                    // Second image source: a PNG folder under the common application data path. It
                    // is watched only when dexis9 is false and the folder already exists at start,
                    // and its subfolders are not included.
                    string pngWatcherPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Danaher_Dental", "DexCaptureImages");

                    if (!dexis9 && Directory.Exists(pngWatcherPath))
                    {
                        pngWatcher.Filter = "*.png";
                        pngWatcher.IncludeSubdirectories = false;
                        pngWatcher.NotifyFilter = NotifyFilters.LastWrite;
                        pngWatcher.Path = pngWatcherPath;
                        // Follows the same skip, lock-wait and creation-time rules as the TIFF
                        // handler and shares its importedFiles list. No TIFF tags are read, so PNG
                        // files get no patient check and no tooth numbers, and their attributes
                        // carry no BridgeKey.
                        pngWatcher.Changed += (sender, e) =>
                        {
                            string fullPath = string.Empty;
                            lock (locker)
                            {
                                try
                                {
                                    fullPath = Path.Combine(pngWatcherPath, e.Name);
                                    if (importedFiles.Contains(fullPath) || !File.Exists(fullPath))
                                    {
                                        return;
                                    }

                                    while (!cancellationToken.IsCancellationRequested && Agent.Common.Utility.IsFileLocked(fullPath))
                                    {
                                        Thread.Sleep(25);
                                    }
                                    cancellationToken.ThrowIfCancellationRequested();

                                    if (File.GetCreationTime(fullPath) < acquireTime)
                                    {
                                        return;
                                    }

                                    SendAgentMessage("Triggered");
                                    SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(fullPath);

                                    if (parameters.Category == "DigitalSensor")
                                    {
                                        image.Mutate(x =>
                                        {
                                            x.Rotate(RotateMode.Rotate270);
                                        });
                                    }

                                    DexisSoftwareDeviceAttributes attributes = new DexisSoftwareDeviceAttributes
                                    {
                                        BridgeFilename = Path.GetFileNameWithoutExtension(fullPath),
                                        PerformAutoRotate = true
                                    };
                                    SendAgentMessage("ImageReady", attributes);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                    importedFiles.Add(fullPath);
                                }
                                catch (Exception ex)
                                {
                                    Program.Logger.LogWarning($"An error occurred during software bridge import of file: {fullPath} Message: {ex.Message}");
                                }
                            }
                        };
                        pngWatcher.EnableRaisingEvents = true;
                    }

                    // Keeps the watchers alive by polling every 100 ms. With IsSingleAcquisition,
                    // the first successful import from either watcher ends the wait; otherwise
                    // only cancellation does. Leaving the using block disposes both watchers and
                    // stops further events.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(100);

                        if (parameters.IsSingleAcquisition && importedFiles.Count > 0)
                        {
                            break;
                        }
                    }
                }

                // The program window is asked to close whether the wait ended by cancellation or
                // by a finished single import. The token check after it then turns a cancellation
                // into an exception.
                if (process != null && !process.HasExited)
                {
                    process.CloseMainWindow();
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                // Volume mode searches either the volumes root or, when DexisSearchPatFolder is
                // set, a subfolder named by the program's patient id. All subfolders that exist
                // now are recorded, so only folders created during this run count as new.
                string acquisitionVolumePath = AgentSettings.DexisSearchPatFolder ? Path.Combine(AgentSettings.DexisVolumesPath, DexisSoftware.DexisSoftwareWrapper.GetDexisPatientId(parameters.PreferredPatientId)) : AgentSettings.DexisVolumesPath;
                string[] preAcquisitionDirectories = Array.Empty<string>();

                if (Directory.Exists(acquisitionVolumePath))
                {
                    preAcquisitionDirectories = Directory.GetDirectories(acquisitionVolumePath, "*", SearchOption.AllDirectories);
                }

                Process process = DexisSoftware.DexisSoftwareWrapper.OpenDexis(parameters.PreferredPatientId, parameters.LastName, parameters.FirstName, parameters.DateOfBirth, parameters.Gender, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                SendAgentMessage("Initialized");
                SendAgentMessage("Armed");

                // Waits for the program process to exit, refreshing its state every 100 ms.
                // Volumes are searched for only after that, so nothing is imported while the
                // program is still open.
                while (!cancellationToken.IsCancellationRequested && !process.HasExited)
                {
                    Thread.Sleep(100);

                    process.Refresh();
                }
                cancellationToken.ThrowIfCancellationRequested();

                // Example: before the run the tree held A and A\B; afterwards it holds A, A\B and
                // A\C, so only A\C is examined. A folder must hold at least two .dcm files
                // directly inside it, so one holding a single file is skipped.
                string[] acquiredDirectories = Directory.GetDirectories(acquisitionVolumePath, "*", SearchOption.AllDirectories);
                bool isAcquisitionSuccessful = false;
                foreach (var directory in acquiredDirectories)
                {
                    if (preAcquisitionDirectories.Contains(directory))
                    {
                        continue;
                    }

                    string[] files = Directory.GetFiles(directory, "*.dcm", SearchOption.TopDirectoryOnly);
                    if (files.Length <= 1)
                    {
                        continue;
                    }

                    // Only the first file's Modality is read. A value other than CT skips the
                    // folder, while a missing Modality does not. IsVolumeOwnedByPatient then gates
                    // the folder on that same file and the preferred patient id.
                    if (DicomFile.Open(files[0]).Dataset.TryGetString(DicomTag.Modality, out var modality) && !modality.Equals("CT"))
                    {
                        continue;
                    }

                    if (IsVolumeOwnedByPatient(files[0], parameters.PreferredPatientId) == false)
                    {
                        Program.Logger.LogWarning($"DCM {directory} is not owned by patient with id ${parameters.PreferredPatientId}");
                        continue;
                    }

                    try
                    {
                        SendAgentMessage("Triggered");

                        // BridgeKey is the folder's last path segment, so A\C gives C. Any failure
                        // while sending is rethrown with the folder path, which ends the
                        // acquisition instead of moving on to the next folder.
                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {
                            BridgeTeeth = Array.Empty<int>(),
                            BridgeKey = directory.Split(Path.DirectorySeparatorChar).Last(),
                            PerformAutoRotate = false
                        };
                        SendAgentMessage("ImageReady", attributes);
                        SendVolumeAndThumbnail(files);
                        isAcquisitionSuccessful = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"An error occurred during software bridge import of folder: {directory}", ex);
                    }

                    // A single acquisition returns right after the first imported folder.
                    // Otherwise the loop goes through every new folder, and CancelAcquisitionTask
                    // is called afterwards whether folders were imported or none were found.
                    if (isAcquisitionSuccessful && parameters.IsSingleAcquisition)
                    {
                        return;
                    }
                }

                CancelAcquisitionTask();
            }
        }
        /// <summary>
        /// Opens the program for the patient without waiting or watching, then reports ImageOpened.
        /// openImage.BridgeKey is not used here, so the program is brought to the patient rather
        /// than to one image.
        /// </summary>
        private void OpenDexisImage(OpenImage openImage)
        {
            DexisSoftware.DexisSoftwareWrapper.OpenDexis(openImage.PreferredPatientId, openImage.LastName, openImage.FirstName, openImage.DateOfBirth, openImage.Gender, CancellationToken.None);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Drives the Slida wrapper: the patient and the request are passed through WriteN, WriteX
        /// and WriteA, the program is activated, and finished items appear in a mailbox that is
        /// polled every 100 ms.
        /// </summary>
        private void AcquireSidexisSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A date of birth is required. The epoch-milliseconds value is converted to a DateTime
            // once, and that birthdate goes to all three writes.
            if (!parameters.DateOfBirth.HasValue)
            {
                throw new Exception("SIDEXIS requires a patient date of birth!");
            }

            // The program's card id for this patient. It is written into the requests and is also
            // used below to ignore mailbox entries that belong to any other patient.
            string sidexisPatientId = Sidexis.Slida.PatientIdToCardId(parameters.PreferredPatientId);
            DateTime birthdate = parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds();

            // WriteX carries the category and tooth numbers, while WriteA gets "0" as its last
            // argument. OpenSidexisImage calls WriteA with a stored BridgeKey in that place
            // instead.
            Sidexis.Slida.WriteN(parameters.LastName, parameters.FirstName, birthdate, sidexisPatientId);
            Sidexis.Slida.WriteX(parameters.LastName, parameters.FirstName, birthdate, sidexisPatientId, parameters.Category, parameters.ToothNumbers);
            Sidexis.Slida.WriteA(parameters.LastName, parameters.FirstName, birthdate, sidexisPatientId, "0");
            Sidexis.Slida.ActivateSidexis();
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            bool acquiredImage = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);
                // Each mailbox entry names a file or folder relative to the agent mailbox path.
                // Entries for another card id are skipped without being deleted.
                foreach (var imageTransfer in Sidexis.Slida.ReadMailbox())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (imageTransfer.CardId != sidexisPatientId)
                    {
                        continue;
                    }

                    SendAgentMessage("Triggered");

                    // A volume is either a folder or a single file whose extension is exactly
                    // .dcm. The comparison is case-sensitive, so a .DCM file is treated as a 2D
                    // image and loaded through ImageSharp. Volumes are accepted only for
                    // ThreeDeeVolume when IsImageAcquisition is false; in any other case the code
                    // throws and the acquisition stops.
                    string imagePath = Path.Combine(AgentSettings.AgentMailboxPath, imageTransfer.ImageFile);
                    bool isVolumeFolder = Directory.Exists(imagePath);
                    bool isVolumeFile = isVolumeFolder || Path.GetExtension(imagePath) == ".dcm";
                    bool handleVolume = parameters.Category == "ThreeDeeVolume" && (!parameters.IsImageAcquisition);

                    try
                    {
                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {
                            BridgeTeeth = new int[0],
                            BridgeKey = imageTransfer.ImageNumber,
                            PerformAutoRotate = false
                        };

                        // If ImageType starts with two digits, they become the single tooth
                        // number. For example, an ImageType of "36ABC" gives BridgeTeeth [36],
                        // while "A1" leaves the empty array.
                        if (!string.IsNullOrEmpty(imageTransfer.ImageType) && imageTransfer.ImageType.Length >= 2 && int.TryParse(imageTransfer.ImageType.Substring(0, 2), out int toothNumber))
                        {
                            attributes.BridgeTeeth = new[] { toothNumber };
                        }

                        if (isVolumeFile)
                        {
                            if (!handleVolume)
                            {
                                throw new Exception("Encountered DICOM file from SIDEXIS while DICOM support is not enabled.");
                            }
                            
                            // A volume folder contributes its top-level .dcm files; a single .dcm
                            // file is sent on its own.
                            string[] volumePaths = isVolumeFolder ? Directory.GetFiles(imagePath, "*.dcm", SearchOption.TopDirectoryOnly) : new string[] { imagePath };

                            SendAgentMessage("ImageReady", attributes);
                            SendVolumeAndThumbnail(volumePaths);
                        }
                        else
                        {
                            SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(imagePath);
                            SendAgentMessage("ImageReady", attributes);
                            SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                        }

                        // After a successful send the mailbox item is removed (a folder
                        // recursively), so the next poll does not find it again. A failure
                        // anywhere in this block is rethrown with the path and ends the
                        // acquisition.
                        if (isVolumeFolder)
                        {
                            Directory.Delete(imagePath, true);
                        }
                        else
                        {
                            File.Delete(imagePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"An error occurred during software bridge import of file: {imagePath}", ex);
                    }

                    // With IsSingleAcquisition, the first imported entry breaks the mailbox loop
                    // and the flag below ends polling. Otherwise polling continues until
                    // cancellation, which the final check turns into an exception.
                    if (parameters.IsSingleAcquisition)
                    {
                        acquiredImage = true;
                        break;
                    }
                }

                if (parameters.IsSingleAcquisition && acquiredImage)
                {
                    break;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Reopens a stored item. The card id is derived the same way as during acquisition, and
        /// WriteA receives the stored BridgeKey, which acquisition set to the mailbox ImageNumber.
        /// DateOfBirth.Value throws if the request carries no date of birth.
        /// </summary>
        private void OpenSidexisImage(OpenImage openImage)
        {
            string sidexisPatientId = Sidexis.Slida.PatientIdToCardId(openImage.PreferredPatientId);
            Sidexis.Slida.WriteN(openImage.LastName, openImage.FirstName, openImage.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds(), sidexisPatientId);
            Sidexis.Slida.WriteA(openImage.LastName, openImage.FirstName, openImage.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds(), sidexisPatientId, openImage.BridgeKey);
            Sidexis.Slida.ActivateSidexis();

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Uses the PmBridge API. It selects or creates the patient, records the ids of images
        /// already present, and selects a module by category. It then polls the patient's image
        /// count and exports each image whose id was not recorded, as an overview bitmap, a full
        /// bitmap, an STL model or a DICOM volume.
        /// </summary>
        private void AcquireRomexisSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Planmeca.PmBridge.DxStart();
            Planmeca.PmBridge.ImageCount imageCount = new Planmeca.PmBridge.ImageCount();

            // Birthdate is passed as yyyyMMdd text, for example 19800131, or as an empty string
            // when unknown. It and the patient id are handed over as ASCII bytes.
            string birthdate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd") : string.Empty;

            string acqPatientId = parameters.PreferredPatientId;
            // Selecting the patient also fills imageCount. A return of 3 takes the insert path;
            // any other return is first validated by CheckPmBridgeReturn, and then the existing
            // patient's details are updated.
            short ecode = Planmeca.PmBridge.DxSelectPatient_Ext(acqPatientId, ref imageCount);
            if (ecode == 3)
            {
                ecode = Planmeca.PmBridge.DxInsertPatientW(Encoding.ASCII.GetBytes(acqPatientId), parameters.LastName, parameters.FirstName, Encoding.ASCII.GetBytes(birthdate), string.Empty);
                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxInsertPatientW), ecode);
            }
            else
            {
                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSelectPatient_Ext), ecode);
                ecode = Planmeca.PmBridge.DxUpdatePatientW(Encoding.ASCII.GetBytes(acqPatientId), parameters.LastName, parameters.FirstName, Encoding.ASCII.GetBytes(birthdate), string.Empty);
                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxUpdatePatientW), ecode);
            }

            // Baseline of ids already present. Each index is queried into a 20-int info buffer and
            // a 33-short tooth mask, both passed by reference to their first element, and entry 10
            // of the info buffer is the image id used throughout.
            List<int> preAcquireImageIds = new List<int>();
            for (short i = 0; i < imageCount.nImageCount; i++)
            {
                int[] PmInfo = new int[20];
                short[] PmTeethMask = new short[33];
                ecode = Planmeca.PmBridge.DxInquireImage(i, ref PmInfo[0], ref PmTeethMask[0]);
                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxInquireImage), ecode);

                int ID = PmInfo[10];
                preAcquireImageIds.Add(ID);
            }

            ecode = Planmeca.PmBridge.DxSetWindowPlacement(1);
            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSetWindowPlacement), ecode);

            // The module number defaults to 1 and changes only for the listed categories. The
            // values are passed to DxSelectRmxModule as they stand.
            short moduleNumber = 1;
            switch (parameters.Category)
            {
                case "DigitalSensor":
                case "Panoramic":
                case "Cephalometric":
                case "IntraoralCamera":
                    moduleNumber = 4;
                    break;
                case "ThreeDeeModel":
                    moduleNumber = 7;
                    break;
                case "ThreeDeeVolume":
                    moduleNumber = 5;
                    break;
            }
            ecode = Planmeca.PmBridge.DxSelectRmxModule(moduleNumber);
            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSelectRmxModule), ecode);

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            bool acquiredImage = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);

                // Each poll selects the patient again to refresh imageCount. A return of 1 cancels
                // the task and stops polling; a return of 9 skips this poll without an error
                // check. Any other return is validated before the count is compared.
                ecode = Planmeca.PmBridge.DxSelectPatient_Ext(acqPatientId, ref imageCount);
                if (ecode == 1) // Cancelled
                {
                    CancelAcquisitionTask();
                    break;
                }
                else if (ecode != 9)
                {
                    Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSelectPatient_Ext), ecode);

                    // A rescan happens only while the number of recorded ids differs from the
                    // program's count. Example: 5 recorded ids and a count of 6 start a scan that
                    // records the new id, so the next poll sees 6 against 6 and scans nothing.
                    // Items skipped below are not recorded, so the difference remains and they are
                    // looked at again on later polls.
                    if (preAcquireImageIds.Count != imageCount.nImageCount)
                    {
                        for (short i = 0; i < imageCount.nImageCount; i++)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            int[] PmInfo = new int[20];
                            short[] PmTeethMask = new short[33];

                            ecode = Planmeca.PmBridge.DxInquireImage(i, ref PmInfo[0], ref PmTeethMask[0]);
                            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxInquireImage), ecode);

                            int ID = PmInfo[10];

                            if (preAcquireImageIds.Contains(ID))
                            {
                                continue;
                            }

                            if (PmInfo[1] == 9 || PmInfo[1] == 12) // Ignore model/mesh before it is closed
                            {
                                continue;
                            }
                            preAcquireImageIds.Add(ID);

                            SendAgentMessage("Triggered");

                            // The export goes to a temporary Romexis_<id>.bmp, renamed to .stl or
                            // .dcm when a finished model or volume is handled natively. A finished
                            // model or volume that this category does not handle natively is
                            // exported only as an overview image.
                            string tempFile = Path.Combine(Path.GetTempPath(), $"Romexis_{ID}.bmp");
                            bool finalizedModel = PmInfo[1] == 8 || PmInfo[1] == 11;
                            bool handleModel = parameters.Category == "ThreeDeeModel" && (!parameters.IsImageAcquisition);
                            bool finalizedVolume = PmInfo[1] == 7;
                            bool handleVolume = parameters.Category == "ThreeDeeVolume" && (!parameters.IsImageAcquisition);

                            DateTime saveStart = DateTime.Now;
                            if ((finalizedModel && !handleModel) || (finalizedVolume && !handleVolume))
                            {
                                ecode = 14;
                                // The export is retried every 250 ms while the API returns 14, for
                                // up to 60 seconds from saveStart. Whatever code comes back last,
                                // including 14 after time runs out, goes to CheckPmBridgeReturn.
                                while (ecode == 14 && (DateTime.Now - saveStart) < TimeSpan.FromSeconds(60))
                                {
                                    Thread.Sleep(250);
                                    ecode = Planmeca.PmBridge.DxGetOverviewImageByID(ID, 2, Encoding.ASCII.GetBytes(tempFile));
                                }

                                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxGetOverviewImageByID), ecode);
                            }
                            else
                            {
                                if (finalizedModel & handleModel)
                                {
                                    tempFile = Path.ChangeExtension(tempFile, "stl");
                                }
                                else if (finalizedVolume & handleVolume)
                                {
                                    tempFile = Path.ChangeExtension(tempFile, "dcm");
                                }

                                ecode = 14;
                                while (ecode == 14 && (DateTime.Now - saveStart) < TimeSpan.FromSeconds(60))
                                {
                                    Thread.Sleep(250);
                                    ecode = Planmeca.PmBridge.DxGetImageByID(ID, 1, 1, 2, Encoding.ASCII.GetBytes(tempFile));
                                }

                                Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxGetImageByID), ecode);
                            }

                            try
                            {
                                // Tooth numbers come from this image's 33-short mask. The
                                // BridgeKey is the id written in invariant culture, which
                                // OpenRomexisImage later reads back with int.Parse.
                                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                {
                                    BridgeTeeth = Planmeca.PmBridge.DxToothMaskToToothNumbers(PmTeethMask),
                                    BridgeKey = ID.ToString(CultureInfo.InvariantCulture),
                                    PerformAutoRotate = false
                                };

                                // Models and 2D images are read into memory before the temporary
                                // file is deleted. A volume is passed by path, so its file is
                                // deleted only after SendVolumeAndThumbnail returns.
                                if (finalizedModel && handleModel)
                                {
                                    byte[] modelData = File.ReadAllBytes(tempFile);
                                    File.Delete(tempFile);
                                    SendAgentMessage("ImageReady", attributes);
                                    SendModelAndThumbnail(modelData);
                                }
                                else if (finalizedVolume && handleVolume)
                                {
                                    SendAgentMessage("ImageReady", attributes);
                                    SendVolumeAndThumbnail(new[] { tempFile });
                                    File.Delete(tempFile);
                                }
                                else
                                {
                                    SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(tempFile);
                                    File.Delete(tempFile);
                                    SendAgentMessage("ImageReady", attributes);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception($"An error occurred during software bridge import of file: {tempFile}", ex);
                            }

                            // With IsSingleAcquisition, the first export ends the scan and the
                            // flag ends polling. Otherwise polling continues until cancellation or
                            // a return of 1.
                            if (parameters.IsSingleAcquisition)
                            {
                                acquiredImage = true;
                                break;
                            }
                        }

                        if (parameters.IsSingleAcquisition && acquiredImage)
                        {
                            break;
                        }
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Selects the stored patient, sets window placement, then opens the image whose id is the
        /// BridgeKey. The first DxOpenImage argument is passed as -1, and a non-numeric key makes
        /// int.Parse throw.
        /// </summary>
        private void OpenRomexisImage(OpenImage openImage)
        {
            Planmeca.PmBridge.DxStart();
            Planmeca.PmBridge.ImageCount imageCount = new Planmeca.PmBridge.ImageCount();

            short ecode = Planmeca.PmBridge.DxSelectPatient_Ext(openImage.PreferredPatientId, ref imageCount);
            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSelectPatient_Ext), ecode);

            ecode = Planmeca.PmBridge.DxSetWindowPlacement(1);
            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxSetWindowPlacement), ecode);

            ecode = Planmeca.PmBridge.DxOpenImage(-1, int.Parse(openImage.BridgeKey));
            Planmeca.PmBridge.CheckPmBridgeReturn(nameof(Planmeca.PmBridge.DxOpenImage), ecode);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Talks to the program through a web client. The patient is sent with UpdatePatient, and
        /// the ids of existing 2D images are recorded, plus CT scans or 3D surfaces depending on
        /// the category. An acquisition is then requested, and each list is polled every 100 ms for
        /// ids not seen before.
        /// </summary>
        private void AcquireDtxStudioSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            try
            {
                using (OppWebAPI.OPPWebAPIClient oppWebClient = new OppWebAPI.OPPWebAPIClient())
                {
                    // Calls here are blocking waits on tasks. A Wait given the token throws
                    // OperationCanceledException directly when cancelled, while failures that
                    // surface through Result arrive wrapped in an AggregateException, which is
                    // handled at the end.
                    oppWebClient.Connect().Wait(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    string acqPatientId = parameters.PreferredPatientId;

                    OppWebAPI.OPPWebAPIContracts.DTXPatient dtxPatient = new OppWebAPI.OPPWebAPIContracts.DTXPatient
                    {
                        id = acqPatientId,
                        birthdate = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyy-MM-dd") : string.Empty,
                        firstName = parameters.FirstName,
                        lastName = parameters.LastName,
                        gender = parameters.Gender
                    };

                    oppWebClient.UpdatePatient(dtxPatient, true).Wait(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    OppWebAPI.OPPWebAPIContracts.ImageResponseMessage imageResponse = oppWebClient.RequestImages(acqPatientId, cancellationToken).Result;
                    cancellationToken.ThrowIfCancellationRequested();
                    List<string> preAcquireImageIds = imageResponse.images.Select(image => image.id).ToList();

                    List<string> preAcquireVolumeIds = new List<string>();
                    List<string> preAcquireSurfaceIds = new List<string>();

                    bool handleVolume = false;
                    bool handleSurface = false;

                    // If the baseline of CT scans cannot be read, volume polling is switched off
                    // for the whole run and only 2D images are polled; surfaces below follow the
                    // same rule.
                    if (parameters.Category == "ThreeDeeVolume")
                    {
                        try
                        {
                            handleVolume = true;
                            OppWebAPI.OPPWebAPIContracts.CTDataResponseMessage ctDataResponse = oppWebClient.RequestCTData(acqPatientId, cancellationToken).Result;
                            cancellationToken.ThrowIfCancellationRequested();
                            preAcquireVolumeIds = ctDataResponse.scans.Select(scan => scan.id).ToList();
                        }
                        catch (Exception ex)
                        {
                            Program.Logger.LogWarning("Error retrieving DTX Studio CT Data: " + ex.Message);
                            Program.Logger.LogWarning(ex);
                            handleVolume = false;
                        }
                    }

                    if (parameters.Category == "ThreeDeeModel")
                    {
                        try
                        {
                            handleSurface = true;
                            OppWebAPI.OPPWebAPIContracts.ThreeDeeSurfacesResponseMessage surfaceDataResponse = oppWebClient.RequestThreeDeeSurfaces(acqPatientId, cancellationToken).Result;
                            cancellationToken.ThrowIfCancellationRequested();
                            preAcquireSurfaceIds = surfaceDataResponse.scans.Select(scan => scan.id).ToList();
                        }
                        catch (Exception ex)
                        {
                            Program.Logger.LogWarning("Error retrieving DTX Studio 3D Surfaces: " + ex.Message);
                            Program.Logger.LogWarning(ex);
                            handleSurface = false;
                        }
                    }

                    oppWebClient.Acquire(acqPatientId).Wait(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    SendAgentMessage("Initialized");
                    SendAgentMessage("Armed");

                    bool acquiredImage = false;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(100);

                        if (handleVolume)
                        {
                            OppWebAPI.OPPWebAPIContracts.CTDataResponseMessage ctDataResponse = oppWebClient.RequestCTData(acqPatientId, cancellationToken).Result;
                            cancellationToken.ThrowIfCancellationRequested();
                            foreach (var scan in ctDataResponse.scans)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                string volumeId = scan.id;
                                // A scan counts as new only if its id was not seen and its preview
                                // URL parses as absolute. A scan without such a URL is not
                                // recorded, so it is checked again on each poll. Volumes and
                                // surfaces are sent as their preview image with an empty
                                // BridgeKey, which makes OpenDtxStudioImage fall back to updating
                                // the patient.
                                if (!preAcquireVolumeIds.Contains(volumeId) && Uri.TryCreate(scan.previewURL, UriKind.Absolute, out Uri uriResult))
                                {
                                    preAcquireVolumeIds.Add(volumeId);
                                    SendAgentMessage("Triggered");

                                    SixLabors.ImageSharp.Image image = oppWebClient.GetImage(scan.previewURL, cancellationToken).Result;

                                    SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                    {
                                        BridgeTeeth = scan.toothNumbers,
                                        BridgeKey = string.Empty,
                                        PerformAutoRotate = false
                                    };
                                    SendAgentMessage("ImageReady", attributes);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                                    if (parameters.IsSingleAcquisition)
                                    {
                                        acquiredImage = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (handleSurface)
                        {
                            OppWebAPI.OPPWebAPIContracts.ThreeDeeSurfacesResponseMessage surfaceDataResponse = oppWebClient.RequestThreeDeeSurfaces(acqPatientId, cancellationToken).Result;
                            cancellationToken.ThrowIfCancellationRequested();
                            foreach (var surface in surfaceDataResponse.scans)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                string surfaceId = surface.id;
                                if (!preAcquireSurfaceIds.Contains(surfaceId) && Uri.TryCreate(surface.previewURL, UriKind.Absolute, out Uri uriResult))
                                {
                                    preAcquireSurfaceIds.Add(surfaceId);
                                    SendAgentMessage("Triggered");

                                    SixLabors.ImageSharp.Image image = oppWebClient.GetImage(surface.previewURL, cancellationToken).Result;

                                    SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                    {
                                        BridgeTeeth = surface.toothNumbers,
                                        BridgeKey = string.Empty,
                                        PerformAutoRotate = false
                                    };
                                    SendAgentMessage("ImageReady", attributes);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                                    if (parameters.IsSingleAcquisition)
                                    {
                                        acquiredImage = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // 2D images are polled on every pass whatever the category. Their
                        // BridgeKey is the image id, which OpenDtxStudioImage passes to ViewImage.
                        imageResponse = oppWebClient.RequestImages(acqPatientId, cancellationToken).Result;
                        cancellationToken.ThrowIfCancellationRequested();
                        foreach (var image2D in imageResponse.images)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                            string imageId = image2D.id;
                            if (!preAcquireImageIds.Contains(imageId) && Uri.TryCreate(image2D.URL, UriKind.Absolute, out Uri uriResult))
                            {
                                preAcquireImageIds.Add(imageId);
                                SendAgentMessage("Triggered");

                                SixLabors.ImageSharp.Image image = oppWebClient.GetImage(image2D.URL, cancellationToken).Result;

                                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                {
                                    BridgeTeeth = image2D.toothNumbers,
                                    BridgeKey = imageId.ToString(CultureInfo.InvariantCulture),
                                    PerformAutoRotate = false
                                };
                                SendAgentMessage("ImageReady", attributes);
                                SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                                if (parameters.IsSingleAcquisition)
                                {
                                    acquiredImage = true;
                                    break;
                                }
                            }
                        }

                        if (parameters.IsSingleAcquisition && acquiredImage)
                        {
                            break;
                        }
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Unwraps task failures. A wrapped cancellation is dropped, and the token check
                // below rethrows it as a cancellation. Any other innermost exception is thrown on
                // its own, without the aggregate around it.
                Exception baseException = ae.GetBaseException();
                if (!(baseException is OperationCanceledException))
                {
                    throw baseException;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Waits on each call without a token. A non-empty BridgeKey opens that image for the
        /// patient; an empty key, as stored for volumes and surfaces, only sends the patient
        /// through UpdatePatient with false as its second argument.
        /// </summary>
        private void OpenDtxStudioImage(OpenImage openImage)
        {
            using (OppWebAPI.OPPWebAPIClient oppWebClient = new OppWebAPI.OPPWebAPIClient())
            {
                oppWebClient.Connect().Wait();

                if (!string.IsNullOrEmpty(openImage.BridgeKey))
                {
                    oppWebClient.ViewImage(openImage.PreferredPatientId, openImage.BridgeKey).Wait();
                }
                else
                {
                    OppWebAPI.OPPWebAPIContracts.DTXPatient dtxPatient = new OppWebAPI.OPPWebAPIContracts.DTXPatient
                    {
                        id = openImage.PreferredPatientId,
                        birthdate = openImage.DateOfBirth.HasValue ? openImage.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyy-MM-dd") : string.Empty,
                        firstName = openImage.FirstName,
                        lastName = openImage.LastName,
                        gender = openImage.Gender
                    };

                    oppWebClient.UpdatePatient(dtxPatient, false).Wait();
                }
            }

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// The IDixel wrapper exchanges files in ImageFolderPath, which is emptied first so
        /// anything found there afterwards belongs to this run. Volumes are read from groups of
        /// ini, bmp and txt files plus a DICOM subfolder; other categories poll the wrapper's image
        /// list for new image ids.
        /// </summary>
        private void AcquireJMoritaSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Clear out directory before acquiring
            if (Directory.Exists(IDixelWrapper.ImageFolderPath))
            {
                Directory.Delete(IDixelWrapper.ImageFolderPath, true);
            }
            Directory.CreateDirectory(IDixelWrapper.ImageFolderPath);

            IDixelWrapper.OpenOrCreateDixelPatient(parameters);

            bool acquiredImage = false;
            if (parameters.Category == "ThreeDeeVolume")
            {
                cancellationToken.ThrowIfCancellationRequested();
                SendAgentMessage("Initialized");
                SendAgentMessage("Armed");

                while (!cancellationToken.IsCancellationRequested)
                {
                    // Each ini file is one item, considered only once the bmp of the same name
                    // exists. The subfolders are listed at this point and later serve as the
                    // item's volume folders.
                    foreach (string iniFile in Directory.GetFiles(IDixelWrapper.ImageFolderPath, "*.ini", SearchOption.TopDirectoryOnly))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        string volumeFile = Path.ChangeExtension(iniFile, ".bmp");
                        string infoFile = Path.ChangeExtension(iniFile, ".txt");
                        string[] volumeDirs = Directory.GetDirectories(IDixelWrapper.ImageFolderPath);

                        if (!File.Exists(volumeFile))
                        {
                            continue;
                        }

                        var parser = new FileIniDataParser();
                        // The 250 ms pause comes before reading the ini. A parse failure is logged
                        // and the ini is left in place, so it is tried again on the next pass.
                        System.Threading.Thread.Sleep(250);
                        IniData volumeImage;
                        try
                        {
                            volumeImage = parser.ReadFile(iniFile);
                        }
                        catch (Exception)
                        {
                            Program.Logger.LogWarning("Couldn't parse IDixel data. " + iniFile);
                            continue;
                        }

                        if (volumeImage["Patient"]["ID"] != IDixelWrapper.TrimPatientID(parameters.PreferredPatientId)) // This isn't our image.
                        {
                            // A mismatch throws and ends the whole acquisition rather than
                            // skipping the item.
                            throw new Exception("IDixel image captured was not for the selected patient!");
                        }

                        // With IsImageAcquisition the bmp is sent as a 2D image. Otherwise the
                        // DICOM files of the first subfolder are sent as a volume, and the item
                        // waits until such a subfolder exists.
                        if (parameters.IsImageAcquisition)
                        {
                            SendAgentMessage("Triggered");

                            SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                            {
                                BridgeKey = volumeImage["Image"]["UID"],
                                PerformAutoRotate = false
                            };

                            SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(volumeFile);

                            SendAgentMessage("ImageReady", attributes);
                            SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                        }
                        else
                        {
                            if (volumeDirs.Length == 0) // Volume isn't fully created yet
                            {
                                continue;
                            }

                            SendAgentMessage("Triggered");

                            // Need to wait for all Dicom images to be created. Completion isn't indicated, so use time since last file created.
                            DateTime startTime = DateTime.Now;
                            string[] dicomFiles = Directory.GetFiles(volumeDirs[0]);
                            // Example: 40 files at the start and 60 after 250 ms resets the timer;
                            // once the count stops growing, roughly eight more quiet checks pass
                            // before two seconds are reached. The wait therefore always lasts at
                            // least two seconds.
                            while ((DateTime.Now - startTime) < TimeSpan.FromSeconds(2))
                            {
                                System.Threading.Thread.Sleep(250);
                                int dcmFilesBefore = dicomFiles.Length;
                                dicomFiles = Directory.GetFiles(volumeDirs[0]);
                                if (dicomFiles.Length > dcmFilesBefore) // Image is still processing
                                {
                                    startTime = DateTime.Now;
                                }
                            }

                            SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                            {
                                BridgeKey = volumeImage["Image"]["UID"],
                                PerformAutoRotate = false
                            };

                            SendAgentMessage("ImageReady", attributes);
                            SendVolumeAndThumbnail(dicomFiles);
                        }

                        // After sending, the ini, bmp and txt files and every subfolder listed
                        // earlier are deleted, so the folder is empty for the next item.
                        File.Delete(iniFile);
                        File.Delete(volumeFile);
                        File.Delete(infoFile);
                        foreach (var dir in volumeDirs)
                        {
                            Directory.Delete(dir, true);
                        }

                        if (parameters.IsSingleAcquisition)
                        {
                            acquiredImage = true;
                            break;
                        }
                    }

                    if (parameters.IsSingleAcquisition && acquiredImage)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            else             // Poll for updates.
            {
                // Baseline list of the images the wrapper reports for this patient. The loop below
                // compares ids against it and adds each new one before importing it.
                List<IDixelWrapper.IDixelImage> currentImagesInfo = new List<IDixelWrapper.IDixelImage>(IDixelWrapper.RetrieveImageInfo(parameters.PreferredPatientId));

                cancellationToken.ThrowIfCancellationRequested();
                SendAgentMessage("Initialized");
                SendAgentMessage("Armed");
                while (!cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(100);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Each poll fetches the full list again; ids are compared only when its length
                    // has changed.
                    IDixelWrapper.IDixelImage[] patientImagesInfo = IDixelWrapper.RetrieveImageInfo(parameters.PreferredPatientId);
                    if (currentImagesInfo.Count != patientImagesInfo.Length)// This isn't a sure fire way to detect new images.
                    {
                        foreach (IDixelWrapper.IDixelImage dixelImage in patientImagesInfo)// Loop through the list of patients and find the most recent.
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            if (!currentImagesInfo.Any(i => i.ImageId == dixelImage.ImageId))// Compare the image ids with what is already compared.
                            {
                                currentImagesInfo.Add(dixelImage);// Add it so it's not acquired again.
                                SendAgentMessage("Triggered");

                                // The diagnostic image is fetched from the wrapper by id. The
                                // tooth numbers go into the attributes, and the id itself becomes
                                // the BridgeKey.
                                SixLabors.ImageSharp.Image image = IDixelWrapper.RetrieveDiagnostic(dixelImage.ImageId);

                                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                {
                                    BridgeTeeth = dixelImage.ToothNumbers,
                                    BridgeKey = dixelImage.ImageId,
                                    PerformAutoRotate = false
                                };

                                SendAgentMessage("ImageReady", attributes);
                                SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                                if (parameters.IsSingleAcquisition)
                                {
                                    acquiredImage = true;
                                    break;
                                }
                            }
                        }
                        if (parameters.IsSingleAcquisition && acquiredImage)
                        {
                            break;
                        }
                    }
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Hands the whole request to the wrapper to open, then reports ImageOpened.
        /// </summary>
        private void OpenJMoritaImage(OpenImage openImage)
        {
            IDixelWrapper.OpenIDixelImage(openImage);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Works through the patient's folder. It records existing files and VOL_/TASK_ folders,
        /// starts the program with the patient and category, and waits while the program runs. It
        /// then polls the folder every 100 ms for entries that were not recorded before.
        /// </summary>
        private void AcquireCarestreamSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Carestream.CarestreamWrapper.Stop();
            // GetPatientDirectory builds the folder from the preferred id and last name. The
            // folder is created if missing, and a creation failure is rethrown with the message
            // text only.
            string patientVolumePath = Carestream.CarestreamWrapper.GetPatientDirectory(parameters.PreferredPatientId, parameters.LastName);
            if (!Directory.Exists(patientVolumePath))
            {
                try
                {
                    Directory.CreateDirectory(patientVolumePath);
                }
                catch (Exception ex)
                {
                    throw new Exception($"Could not create patient directory at: {patientVolumePath}. Message: {ex.Message}");
                }
            }
            // Baseline: every file at the top of the patient folder, plus folders named VOL_* and
            // TASK_*. Later comparisons use full paths from the same calls, so entries match
            // exactly.
            List<string> preAcquireImageFiles = new List<string>(Directory.GetFiles(patientVolumePath, "*.*", SearchOption.TopDirectoryOnly));
            List<string> preAcquireVolumeFiles = new List<string>(Directory.GetDirectories(patientVolumePath, "VOL_*", SearchOption.TopDirectoryOnly));
            preAcquireVolumeFiles.AddRange(Directory.GetDirectories(patientVolumePath, "TASK_*", SearchOption.TopDirectoryOnly));

            SendAgentMessage("Initialized");
            Carestream.CarestreamWrapper.StartAndSendPatient(parameters.PreferredPatientId, parameters.FirstName, parameters.LastName, parameters.DateOfBirth, parameters.Gender);
            Carestream.CarestreamWrapper.Acquire(parameters.Category);

            SendAgentMessage("Armed");

            // Waits, checking every 250 ms, while the wrapper reports the program running. A
            // cancellation stops the program and leaves the wait, and the polling loop below is
            // then skipped because the token is already cancelled.
            while (Carestream.CarestreamWrapper.GetRunningState())
            {
                System.Threading.Thread.Sleep(250);

                if (cancellationToken.IsCancellationRequested)
                {
                    Carestream.CarestreamWrapper.Stop();
                    break;
                }
            }

            bool acquiredDevice = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                System.Threading.Thread.Sleep(100);

                // Volume mode has two sources. New VOL_/TASK_ folders are sent as all their
                // top-level .dcm files, with the folder name as BridgeKey. New .dcm files at the
                // top of the patient folder whose Modality reads CT are sent on their own, with
                // the file name as key.
                if (parameters.Category == "ThreeDeeVolume")
                {
                    List<string> acquiredVolumeFiles = new List<string>(Directory.GetDirectories(patientVolumePath, "VOL_*", SearchOption.TopDirectoryOnly));
                    acquiredVolumeFiles.AddRange(Directory.GetDirectories(patientVolumePath, "TASK_*", SearchOption.TopDirectoryOnly));

                    foreach (string taskFolder in acquiredVolumeFiles)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        if (!preAcquireVolumeFiles.Contains(taskFolder))
                        {
                            preAcquireVolumeFiles.Add(taskFolder);
                            SendAgentMessage("Triggered");

                            string[] dicomFiles = Directory.GetFiles(taskFolder, "*.dcm", SearchOption.TopDirectoryOnly);

                            try
                            {
                                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                {
                                    BridgeTeeth = new int[0],
                                    BridgeKey = taskFolder.Split(Path.DirectorySeparatorChar).Last(),
                                    PerformAutoRotate = false
                                };

                                SendAgentMessage("ImageReady", attributes);
                                SendVolumeAndThumbnail(dicomFiles);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception($"An error occurred during software bridge import of folder: {taskFolder}", ex);
                            }

                            if (parameters.IsSingleAcquisition)
                            {
                                acquiredDevice = true;
                                break;
                            }
                        }
                    }

                    string[] acquiredImageFiles = Directory.GetFiles(patientVolumePath, "*.dcm", SearchOption.TopDirectoryOnly);
                    foreach (string imageFile in acquiredImageFiles)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        if (!preAcquireImageFiles.Contains(imageFile))
                        {
                            // The file is recorded before it is checked, so a file that fails to
                            // open or is not CT is never looked at again. A failure to open the
                            // file or read its tag is logged and counts as not CT.
                            preAcquireImageFiles.Add(imageFile);

                            bool isCTTask = false;
                            try
                            {
                                isCTTask = DicomFile.Open(imageFile).Dataset.GetString(DicomTag.Modality) == "CT";
                            }
                            catch
                            {
                                Program.Logger.LogWarning($"Invalid CT file in Carestream software bridge: {imageFile}");
                            }

                            // Exclude xrays and acquire CT image
                            if (isCTTask)
                            {
                                try
                                {
                                    SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                    {
                                        BridgeTeeth = new int[0],
                                        BridgeKey = Path.GetFileName(imageFile),
                                        PerformAutoRotate = false
                                    };

                                    SendAgentMessage("ImageReady", attributes);
                                    SendVolumeAndThumbnail(new string[] { imageFile });
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception($"An error occurred during software bridge import of file: {imageFile}", ex);
                                }

                                if (parameters.IsSingleAcquisition)
                                {
                                    acquiredDevice = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Poll for updates.
                    string[] patientFiles = Directory.GetFiles(patientVolumePath, "*.*", SearchOption.TopDirectoryOnly);
                    foreach (string patientFile in patientFiles)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        if (!preAcquireImageFiles.Contains(patientFile))// compare files strings, this is copied over time, so it makes recording change files difficult
                        {
                            // Every new file is recorded first. RALoadImage must succeed and the
                            // type must not be IMAGE_FMS; otherwise the file is passed over for
                            // good without a message.
                            preAcquireImageFiles.Add(patientFile);
                            Carestream.CarestreamWrapper.ImageInfo imageInfo = new Carestream.CarestreamWrapper.ImageInfo();
                            if (Carestream.CarestreamWrapper.RALoadImage(patientFile, ref imageInfo) && imageInfo.eImageType != Carestream.CarestreamWrapper.E_IMAGE_TYPE.IMAGE_FMS) // Exclude FMS errors.
                            {
                                SendAgentMessage("Triggered");

                                try
                                {
                                    SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                    {
                                        BridgeTeeth = (Carestream.CarestreamWrapper.TeethNumberToArray(imageInfo.wcTeethNumber)),
                                        BridgeKey = Path.GetFileName(patientFile),
                                        PerformAutoRotate = false
                                    };

                                    // The wrapper converts the full subfile to a global-memory
                                    // DIB, which is then turned into an ImageSharp image. Tooth
                                    // numbers are parsed from the teeth field, and the file name
                                    // becomes the BridgeKey.
                                    SixLabors.ImageSharp.Image image = Win32.BitmapInfoHeader.DibToImage(Carestream.CarestreamWrapper.RAConvertToHGlobal(patientFile, Carestream.CarestreamWrapper.E_SUBFILETYPE.SUBFILE_FULL));
                                    SendAgentMessage("ImageReady", attributes);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception($"An error occurred during software bridge import of file: {patientFile}", ex);
                                }

                                if (parameters.IsSingleAcquisition)
                                {
                                    acquiredDevice = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // With IsSingleAcquisition the first import ends polling; otherwise only
                // cancellation does, and the final check then throws.
                if (parameters.IsSingleAcquisition && acquiredDevice)
                {
                    break;
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// The BridgeKey is a folder or file name inside the patient folder, as stored by
        /// acquisition. The program is stopped, restarted with the patient, and told to open that
        /// path.
        /// </summary>
        private void OpenCarestreamImage(OpenImage openImage)
        {
            string volumeFolderPath = Path.Combine(Carestream.CarestreamWrapper.GetPatientDirectory(openImage.PreferredPatientId, openImage.LastName), openImage.BridgeKey);
            Carestream.CarestreamWrapper.Stop();
            Carestream.CarestreamWrapper.StartAndSendPatient(openImage.PreferredPatientId, openImage.FirstName, openImage.LastName, openImage.DateOfBirth, openImage.Gender);
            Carestream.CarestreamWrapper.OpenFile(volumeFolderPath);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Uses a web session. A session is created for the patient and its URL is opened in
        /// chrome.exe. GetImages is then called repeatedly until it no longer answers with error
        /// code 1, and every image in the answer is downloaded and sent.
        /// </summary>
        private void AcquireShadewaveSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Shadewave.ShadewaveContracts.CreateSessionResponse createSession = Shadewave.ShadewaveWrapper.CreateSession(parameters.PreferredPatientId, parameters.FirstName, parameters.LastName, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // Error code "1" from session creation is fatal. The same code from GetImages means
            // ask again, and that loop calls again at once, with no pause of its own.
            if (createSession.ErrorCode == "1")
            {
                throw new Exception("Shadewave software creating session failed");
            }

            Process.Start("chrome.exe", createSession.Data.Url);

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            Shadewave.ShadewaveContracts.GetImagesResponse getImages;
            do
            {
                getImages = Shadewave.ShadewaveWrapper.GetImages(createSession.Data.Token, cancellationToken);
            } while (!cancellationToken.IsCancellationRequested && getImages.ErrorCode == "1");

            // Error code "3" from GetImages calls CancelAcquisitionTask; the token check after it
            // decides whether the method stops before reading the image list.
            if (getImages.ErrorCode == "3")
            {
                CancelAcquisitionTask();
            }
            cancellationToken.ThrowIfCancellationRequested();

            for (short i = 0; i < getImages.Data.ImageList.Length; i++)
            {
                string imageUrl = getImages.Data.ImageList[i].Url;
                // The case id is the fifth segment when the case URL is split on '/': for example,
                // a/b/c/d/e gives e. It becomes the BridgeKey that OpenShadewaveImage appends
                // after /case/.
                string caseId = getImages.Data.ImageList[i].CaseUrl.Split('/')[4];
                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                {
                    BridgeTeeth = new int[0],
                    BridgeKey = caseId,
                    PerformAutoRotate = false
                };

                byte[] imageData;
                SixLabors.ImageSharp.Image image;
                // Each image is downloaded fully into memory with WebClient and decoded from those
                // bytes. With IsSingleAcquisition only the first listed image is sent.
                using (WebClient httpClient = new WebClient())
                {
                    imageData = httpClient.DownloadData(imageUrl);
                }

                image = SixLabors.ImageSharp.Image.Load(imageData);

                SendAgentMessage("ImageReady", attributes);
                SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                if (parameters.IsSingleAcquisition)
                {
                    break;
                }

                cancellationToken.ThrowIfCancellationRequested();
            }
        }
        private void OpenShadewaveImage(OpenImage openImage)
        {
            // Rebuilds the case page from the configured base URL and the stored case id, and
            // opens it in chrome.exe.
            string url = AgentSettings.ShadewaveURL + "/case/" + openImage.BridgeKey;
            Process.Start("chrome.exe", url);

            SendAgentMessage("ImageOpened");
        }
        private void AcquireVatechSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The search results taken before the patient is created and the bridge is started
            // form the baseline, so images already stored for the patient are never imported.
            List<Vatech.EzBridgeImageResult> acquiredImageList = new List<Vatech.EzBridgeImageResult>();
            acquiredImageList.AddRange(Vatech.EzBridgeHelper.SearchImages(parameters.PreferredPatientId, cancellationToken));
            cancellationToken.ThrowIfCancellationRequested();
            Vatech.EzBridgeHelper.CreatePatient(parameters, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            Vatech.EzBridgeHelper.StartEzBridge(parameters.PreferredPatientId, cancellationToken);
            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            bool acquiredDevice = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);

                // Each poll runs a full search; names are compared only when the number of results
                // has changed.
                Vatech.EzBridgeImageResult[] patientImages = Vatech.EzBridgeHelper.SearchImages(parameters.PreferredPatientId, cancellationToken);
                if (patientImages.Length != acquiredImageList.Count)
                {
                    foreach (Vatech.EzBridgeImageResult ezBridgeImage in patientImages)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // An image is new when no recorded result has its ImgFileName, and the
                        // modalities Impression, IOScanner and ThreeDObject are never imported. A
                        // name without an extension is treated as a CT volume folder, and a .dcm
                        // name in any letter case as a DICOM file.
                        if (!acquiredImageList.Any(i => i.ImgFileName == ezBridgeImage.ImgFileName) && ezBridgeImage.Modality != "Impression" && ezBridgeImage.Modality != "IOScanner" && ezBridgeImage.Modality != "ThreeDObject")
                        {
                            bool isCTImage = string.IsNullOrEmpty(Path.GetExtension(ezBridgeImage.ImgFileName));
                            bool isDICOM = Path.GetExtension(ezBridgeImage.ImgFileName).ToLower() == ".dcm";

                            string tempFile;
                            try
                            {
                                // For ThreeDeeVolume with IsImageAcquisition, only the thumbnail
                                // is downloaded. Otherwise a CT volume outside ThreeDeeVolume
                                // throws, and the full image is downloaded. The file name the
                                // helper returns is the local path used below.
                                if ((isCTImage || isDICOM) && parameters.Category == "ThreeDeeVolume" && parameters.IsImageAcquisition)
                                {
                                    tempFile = Vatech.EzBridgeHelper.DownloadThumbnail(ezBridgeImage.ImgFileName).ThmFileName;
                                }
                                else
                                {
                                    if (isCTImage && parameters.Category != "ThreeDeeVolume")
                                    {
                                        throw new Exception("Volume was detected for non-volume acquisition!");
                                    }

                                    tempFile = Vatech.EzBridgeHelper.DownloadImage(ezBridgeImage.ImgFileName).ImgFileName;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Value: -200200 is when the download image fails, or Value: -1002 is when the image is not filled yet
                                if (ex.Message.Contains("Value: -200200") || ex.Message.Contains("Value: -1002"))
                                {
                                    continue;
                                }
                                throw;
                            }

                            // The image is recorded only after a successful download, so the two
                            // tolerated download errors above leave it to be tried again on the
                            // next poll.
                            acquiredImageList.Add(ezBridgeImage);
                            SendAgentMessage("Triggered");

                            try
                            {
                                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                                {
                                    BridgeTeeth = Vatech.EzBridgeHelper.EzAcqModeToToothNumbers(ezBridgeImage.AcqMode, parameters.DateOfBirth),
                                    BridgeKey = ezBridgeImage.ImgFileName,
                                    PerformAutoRotate = false
                                };
                                SendAgentMessage("ImageReady", attributes);

                                // Native volume: a CT result is a folder whose top-level .dcm
                                // files are sent before the folder is deleted, while a single .dcm
                                // file is sent and then deleted.
                                if (parameters.Category == "ThreeDeeVolume" && (!parameters.IsImageAcquisition))
                                {
                                    if (isCTImage)
                                    {
                                        SendVolumeAndThumbnail(Directory.GetFiles(tempFile, "*.dcm", SearchOption.TopDirectoryOnly));
                                        Directory.Delete(tempFile, true);
                                    }
                                    else
                                    {
                                        SendVolumeAndThumbnail(new[] { tempFile });
                                        File.Delete(tempFile);
                                    }
                                }
                                else
                                {
                                    SixLabors.ImageSharp.Image image;
                                    // DICOM images are rendered into a cloned Bitmap, saved as BMP
                                    // into a memory stream and reloaded with ImageSharp. The
                                    // stream is rewound first because Save leaves its position at
                                    // the end.
                                    if (isDICOM)
                                    {
                                        Bitmap bitmap = new DicomImage(tempFile).RenderImage().AsClonedBitmap();
                                        using (MemoryStream ms = new MemoryStream())
                                        {
                                            bitmap.Save(ms, ImageFormat.Bmp);
                                            ms.Position = 0;
                                            image = SixLabors.ImageSharp.Image.Load(ms);
                                        }
                                        bitmap.Dispose();
                                    }
                                    else
                                    {
                                        image = SixLabors.ImageSharp.Image.Load(tempFile);
                                    }

                                    File.Delete(tempFile);
                                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new Exception($"An error occurred during software bridge import of file: {tempFile}", ex);
                            }

                            if (parameters.IsSingleAcquisition)
                            {
                                acquiredDevice = true;
                                break;
                            }
                        }
                    }

                    if (parameters.IsSingleAcquisition && acquiredDevice)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Starts the bridge for the patient, with the stored ImgFileName as the item to show.
        /// </summary>
        private void OpenVatechImage(OpenImage openImage)
        {
            Vatech.EzBridgeHelper.StartEzBridge(openImage.PreferredPatientId, openImage.BridgeKey);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Works through a web wrapper. A scan request returns an Rx id, and the order for it is
        /// polled every 2 seconds until its status is Completed. The scan zip is then downloaded
        /// and extracted into a per-patient temp cache, and the matching files are sent.
        /// </summary>
        private void AcquireITeroSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            const string plyScanExt = ".ply";
            const string stlScanExt = ".stl";

            // The cache folder is named after the patient id under the temp path and emptied
            // first, so extraction below does not meet files left from an earlier run.
            string cacheDir = Path.Combine(Path.GetTempPath(), "iTeroCache", parameters.PreferredPatientId);
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
            Directory.CreateDirectory(cacheDir);

            var itero = new ITeroWrapper();
            SendAgentMessage("Initialized");

            ScanRequest scanRequest = new ScanRequest
            {
                CompanyId = AgentSettings.iTeroAccountId,
                DoctorId = AgentSettings.iTeroDoctorId,
                LicenseNumber = string.Empty,
                PatientFirstName = parameters.FirstName,
                PatientLastName = parameters.LastName,
                PatientChartNumber = parameters.PreferredPatientId
            };
            // Gender is reduced to two values: exactly "Male" stays Male, and anything else,
            // including null or "male", is sent as Female. The birth date uses the current
            // culture's short date format, or is empty.
            scanRequest.Gender = parameters.Gender == "Male" ? "Male" : "Female";
            scanRequest.DateOfBirth = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToShortDateString() : string.Empty;
            string rxId = itero.ScanRequest(scanRequest, cancellationToken).Result;

            if (string.IsNullOrEmpty(rxId))
            {
                throw new Exception("Failed to load Rx ID for patient: " + parameters.PreferredPatientId);
            }

            SendAgentMessage("Armed");

            PracticeOrder orderData = null;

            // There is no time limit: only cancellation, checked every 2 seconds, ends the wait
            // for a Completed order, and a null order keeps the loop going.
            while (orderData == null || orderData.Status != "Completed")
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
                cancellationToken.ThrowIfCancellationRequested();
                orderData = itero.GetOrderData(rxId, cancellationToken).Result;
            }

            byte[] iTeroScan = Array.Empty<byte>();

            // The download is retried every 250 ms until a non-empty byte array arrives. The kind
            // requested is IDE for ThreeDeeModel and SCREEN_CAPTURE for other categories.
            while (iTeroScan.Length == 0)
            {
                Thread.Sleep(250);
                cancellationToken.ThrowIfCancellationRequested();
                iTeroScan = itero.DownloadScan(orderData.OrderId, parameters.Category == "ThreeDeeModel" ? "IDE" : "SCREEN_CAPTURE", cancellationToken).Result;
            }

            SendAgentMessage("Triggered");

            string scanZipPath = Path.Combine(cacheDir, string.Format("{0}.zip", orderData.OrderId));
            File.WriteAllBytes(scanZipPath, iTeroScan);
            ZipFile.ExtractToDirectory(scanZipPath, cacheDir);
            bool handle3DModels = parameters.Category == "ThreeDeeModel" && (!parameters.IsImageAcquisition);
            // Native models take .ply and .stl files from the extracted cache; otherwise .jpg,
            // .jpeg and .png are taken, compared in lower case, and only the top level of the
            // cache is searched. Every file gets the order's ViewerUrl as BridgeKey, which
            // OpenITeroImage opens in chrome.exe.
            string[] extensions = handle3DModels ? new[] { plyScanExt, stlScanExt } : new[] { ".jpg", ".jpeg", ".png" };
            string[] downloadedFiles = Directory.GetFiles(cacheDir).Where(p => extensions.Contains(Path.GetExtension(p).ToLower())).ToArray();

            foreach (string file in downloadedFiles)
            {
                SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                {
                    BridgeTeeth = Array.Empty<int>(),
                    BridgeKey = orderData.ViewerUrl,
                    PerformAutoRotate = false
                };
                if (handle3DModels)
                {
                    byte[] modelData = File.ReadAllBytes(file);
                    SendAgentMessage("ImageReady", attributes);
                    SendModelAndThumbnail(modelData);
                }
                else
                {
                    SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(file);
                    SendAgentMessage("ImageReady", attributes);
                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                }

                if (parameters.IsSingleAcquisition)
                {
                    break;
                }
            }

            // The cache is removed only when the method gets this far; an exception earlier leaves
            // it in place until the next run for the patient clears it at start.
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
        }
        /// <summary>
        /// The BridgeKey here is a viewer URL, passed to chrome.exe as it is.
        /// </summary>
        private void OpenITeroImage(OpenImage openImage)
        {
            Process.Start("chrome.exe", openImage.BridgeKey);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Clears and writes the OneSystem helper's exchange data and starts it. It waits in 25 ms
        /// steps until the helper reports initialized, then in 100 ms steps until it reports an
        /// acquisition, and sends the DICOM paths found for the patient as one volume. Only one
        /// volume is sent, whatever IsSingleAcquisition says.
        /// </summary>
        private void AcquireImageWorksSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ImageWorks.OneSystemHelper.DeleteFiles();
            ImageWorks.OneSystemHelper.WritePatientData(parameters);
            ImageWorks.OneSystemHelper.StartOneSystem();

            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(25);
                // Initialized and Armed are sent together, and only once the helper reports ready;
                // a cancellation before that sends neither, and the check below throws.
                if (ImageWorks.OneSystemHelper.IsInitialized())
                {
                    SendAgentMessage("Initialized");
                    SendAgentMessage("Armed");
                    break;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();

            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);
                if (ImageWorks.OneSystemHelper.IsAcquired())
                {
                    SendAgentMessage("Triggered");

                    string[] dicomPaths = ImageWorks.OneSystemHelper.GetDicomPaths(parameters.PreferredPatientId);
                    // An acquisition with no DICOM paths is an error. A send failure is rethrown
                    // naming the folder of the first path.
                    if (dicomPaths.Length == 0)
                    {
                        throw new Exception("No dicom volumes acquired.");
                    }
                    try
                    {
                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {
                            PerformAutoRotate = false
                        };

                        SendAgentMessage("ImageReady", attributes);
                        SendVolumeAndThumbnail(dicomPaths);
                    }
                    catch (Exception ex)
                    {
                        string imagePath = Path.GetDirectoryName(dicomPaths[0]);
                        throw new Exception($"An error occurred during software bridge import of file: {imagePath}", ex);
                    }

                    break;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Records the volume folder tree and all .dcm files in it, runs the program and waits for
        /// it to exit. It then imports new folders that hold .dcm files, and after that new .dcm
        /// files anywhere in the tree. It throws if the program cannot start, if the folder is
        /// missing afterwards, or if nothing new was imported.
        /// </summary>
        private void AcquireVixWinSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            List<string> directoryList = new List<string>();
            List<string> fileList = new List<string>();

            // With VixWinSearchPatFolder set, the search root is the patient's own subfolder,
            // named by the preferred id; otherwise it is the shared volumes root.
            string vixWinVolumePath = AgentSettings.VixWinSearchPatFolder ? Path.Combine(AgentSettings.VixWinVolumesPath, parameters.PreferredPatientId) : AgentSettings.VixWinVolumesPath;
            if (Directory.Exists(vixWinVolumePath))
            {
                directoryList = new List<string>(Directory.GetDirectories(vixWinVolumePath, "*", SearchOption.AllDirectories));
                fileList = new List<string>(Directory.GetFiles(vixWinVolumePath, "*.dcm", SearchOption.AllDirectories));
            }

            Process process = VixWin.VixWinWrapper.StartVixWin(parameters.PreferredPatientId, parameters.LastName, parameters.FirstName, true);
            if (process == null)
            {
                throw new Exception("Unable to start VixWin!");
            }

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            while (!process.HasExited && !cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(250);
                process.Refresh();
            }
            cancellationToken.ThrowIfCancellationRequested();

            if (!Directory.Exists(vixWinVolumePath))
            {
                throw new Exception("Configured volume path was not found after acquisition!");
            }

            bool acquiredDevice = false;
            List<string> allDirectories = new List<string>(Directory.GetDirectories(vixWinVolumePath, "*", SearchOption.AllDirectories));
            foreach (string directory in allDirectories)
            {
                if (!directoryList.Contains(directory))
                {
                    directoryList.Add(directory);
                    string[] dicomFiles = Directory.GetFiles(directory, "*.dcm", SearchOption.TopDirectoryOnly);
                    if (dicomFiles.Length == 0)
                    {
                        continue;
                    }

                    // Ownership is checked only when no segment of the folder path equals the
                    // patient id. Example: for patient 12345, a folder root\12345\scan1 is
                    // accepted directly, while root\scan1 needs IsVolumeOwnedByPatient to accept
                    // its first .dcm file.
                    if (directory.Split(Path.DirectorySeparatorChar).Contains(parameters.PreferredPatientId) == false)
                    {
                        if (IsVolumeOwnedByPatient(dicomFiles[0], parameters.PreferredPatientId) == false)
                        {
                            Program.Logger.LogWarning($"DCM {directory} is not owned by patient with id ${parameters.PatientId}");
                            continue;
                        }
                    }

                    try
                    {
                        SendAgentMessage("Triggered");

                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {
                            BridgeTeeth = Array.Empty<int>(),
                            BridgeKey = directory.Split(Path.DirectorySeparatorChar).Last(),
                            PerformAutoRotate = false
                        };
                        SendAgentMessage("ImageReady", attributes);
                        SendVolumeAndThumbnail(dicomFiles);
                        acquiredDevice = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"An error occurred during software bridge import of folder: {directory}", ex);
                    }

                    // Returns after the first imported folder or file when IsSingleAcquisition is
                    // set. acquiredDevice is set only by a successful send and decides the final
                    // exception.
                    if (parameters.IsSingleAcquisition)
                    {
                        return;
                    }
                }
            }

            // Second pass, over individual .dcm files anywhere under the root that were not in the
            // baseline. Each must pass IsVolumeOwnedByPatient and is sent alone, with its file
            // name as BridgeKey.
            string[] allFiles = Directory.GetFiles(vixWinVolumePath, "*.dcm", SearchOption.AllDirectories);
            foreach (string file in allFiles)
            {
                if (!fileList.Contains(file))
                {
                    fileList.Add(file);
                    try
                    {
                        if (IsVolumeOwnedByPatient(file, parameters.PreferredPatientId) == false)
                        {
                            Program.Logger.LogWarning($"DCM File is not owned by patient with id ${parameters.PatientId}: {file}");
                            continue;
                        }

                        SendAgentMessage("Triggered");

                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {
                            BridgeTeeth = Array.Empty<int>(),
                            BridgeKey = Path.GetFileName(file),
                            PerformAutoRotate = false
                        };
                        SendAgentMessage("ImageReady", attributes);
                        SendVolumeAndThumbnail(new string[] { file });
                        acquiredDevice = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"An error occurred during software bridge import of file: {file}", ex);
                    }

                    if (parameters.IsSingleAcquisition)
                    {
                        return;
                    }
                }
            }

            if (!acquiredDevice)
            {
                throw new Exception("No new volumes found in VixWin Volume directory!");
            }
        }
        /// <summary>
        /// Starts the program for the patient with false as the last argument, where acquisition
        /// passes true; no BridgeKey is used.
        /// </summary>
        private void OpenVixWinImage(OpenImage openImage)
        {
            VixWin.VixWinWrapper.StartVixWin(openImage.PreferredPatientId, openImage.LastName, openImage.FirstName, false);

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Requires AIS version 1.4 or later. It sends the patient and gets back the ids already
        /// present, then once a second compares the patient's volume ids against them. The DICOM
        /// folder of the first new id is sent as one volume, and the method ends.
        /// </summary>
        private void AcquireActeonAisSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Version aisVersion = Acteon.AisWrapper.CheckAisSoftwareVersion();
            // Version compares component by component, so 1.3.9 is rejected while 1.4 and 1.10 are
            // accepted.
            if (aisVersion < new Version("1.4"))
            {
                throw new Exception("The version of the AIS software is not supported.");
            }

            string[] preAcquireImageIds = Acteon.AisWrapper.StartAndSendPatient(parameters);

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            cancellationToken.ThrowIfCancellationRequested();
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);// One second delay for User Acquisition

                // Except removes the baseline ids and any duplicates; only the first remaining id
                // is imported, even if several appeared.
                string[] postAcquireImageIds = Acteon.AisWrapper.GetThreeDeeVolumeImageIds(parameters.PreferredPatientId).Except(preAcquireImageIds).ToArray();
                if (postAcquireImageIds.Length != 0)
                {
                    SendAgentMessage("Triggered");
                    string dicomFolder = Acteon.AisWrapper.GetDicomFolder(postAcquireImageIds[0]);

                    try
                    {
                        string[] dicomFiles = Directory.GetFiles(dicomFolder, "*.dcm", SearchOption.TopDirectoryOnly);

                        SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
                        {

                        };
                        SendAgentMessage("ImageReady", attributes);
                        SendVolumeAndThumbnail(dicomFiles);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"An error occurred during software bridge import of files: {dicomFolder}", ex);
                    }

                    break;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Writes a request file into the shared folder, starts the viewer for the patient and
        /// waits for it to exit. It then compares the newest JPEG in the patient's Thumbnail output
        /// folder with the newest one from before, and sends a changed newest file as one image.
        /// </summary>
        private void AcquirePrexionSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string preXionApplicationFile = Path.Combine(AgentSettings.PreXionApplicationPath, "PreXion3DViewer.exe");

            string preXionOutputJPEGDirectory = Path.Combine(AgentSettings.PreXionOutputJPEGDirectory, parameters.PreferredPatientId, "Thumbnail");

            // Gender becomes F if its lower-case text contains f, else M: for example, Female
            // gives F, while Male and Unknown give M. A null Gender throws here.
            string gender = parameters.Gender.ToLower().Contains("f") ? "F" : "M";
            // The request file is named by local time in yyyyMMddHHmmssfff form with a .req
            // extension. Its content is comma-separated: id, first name, last name, gender, birth
            // date as yyyyMMdd (empty when unknown) and a quoted label.
            string requestFile = Path.Combine(AgentSettings.PreXionSharedFolder, $"{DateTime.Now:yyyyMMddHHmmssfff}.req");
            string requestData = $"{parameters.PreferredPatientId}, {parameters.FirstName}, {parameters.LastName}, {gender}, {parameters.DateOfBirth?.ToDateTimeFromEpochMilliseconds().ToString("yyyyMMdd")}, 'Example Bridge'";

            if (File.Exists(requestFile))
            {
                File.Delete(requestFile);
            }
            using (FileStream fs = File.Create(requestFile))
            {
                byte[] info = new UTF8Encoding(true).GetBytes(requestData);
                fs.Write(info, 0, info.Length);
            }

            if (!Directory.Exists(preXionOutputJPEGDirectory))
            {
                Directory.CreateDirectory(preXionOutputJPEGDirectory);
            }

            DirectoryInfo preXionOutputInfo = new DirectoryInfo(preXionOutputJPEGDirectory);
            // Baseline: JPEG files ordered newest first by creation time, of which only the first
            // entry is compared later. The folder is created beforehand so this listing does not
            // throw on a first run.
            FileInfo[] preImages = preXionOutputInfo.GetFiles("*.jpeg").OrderByDescending(p => p.CreationTime).ToArray();

            Process process = Process.Start(new ProcessStartInfo
            {
                FileName = preXionApplicationFile,
                Arguments = "-l shared -p shared -OneInstance -pid " + parameters.PreferredPatientId,
                UseShellExecute = false
            });

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            while (!process.HasExited && !cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(250);
                process.Refresh();
            }
            cancellationToken.ThrowIfCancellationRequested();

            FileInfo[] postImages = preXionOutputInfo.GetFiles("*.jpeg").OrderByDescending(p => p.CreationTime).ToArray();
            // The run counts as empty when there is no JPEG now or the newest one is the same file
            // as before, and CancelAcquisitionTask is called; the next token check decides whether
            // loading goes ahead. Only the newest JPEG is ever sent.
            if (postImages.Length == 0 || (preImages.Length != 0 && postImages[0].FullName == preImages[0].FullName))
            {
                CancelAcquisitionTask();
            }

            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage("Triggered");

            SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
            {
                PerformAutoRotate = false
            };

            SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(postImages[0].FullName);
            SendAgentMessage("ImageReady", attributes);
            SendImageAndThumbnail(image, parameters.Category, parameters.Name);
        }
        /// <summary>
        /// Starts the viewer with the same shared arguments and patient id used for acquisition; no
        /// request file is written and no BridgeKey is used.
        /// </summary>
        private void OpenPrexionImage(OpenImage openImage)
        {
            string preXionApplicationFile = Path.Combine(AgentSettings.PreXionApplicationPath, "PreXion3DViewer.exe");

            Process.Start(new ProcessStartInfo
            {
                FileName = preXionApplicationFile,
                Arguments = "-l shared -p shared -OneInstance -pid " + openImage.PreferredPatientId,
                UseShellExecute = false
            });

            SendAgentMessage("ImageOpened");
        }
        /// <summary>
        /// Finds or creates the patient and records the digital impressions already listed, then
        /// polls every 2 seconds until the total grows. The new impression is downloaded as STL or
        /// PLY inside a zip, extracted into a per-patient temp cache, and its largest model file is
        /// sent.
        /// </summary>
        private void AcquireDSCoreSoftware(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string cacheDir = Path.Combine(Path.GetTempPath(), "DSCoreCache", parameters.PreferredPatientId);
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
            Directory.CreateDirectory(cacheDir);

            DSCore.DSCoreWrapper dsCore = new DSCore.DSCoreWrapper();
            SendAgentMessage("Initialized");

            string patientId;
            DSCore.DSCoreWrapper.SearchPatientResponse patientSearch = dsCore.SearchPatients(parameters.PreferredPatientId, cancellationToken).Result;
            // Zero matches create the patient. Exactly one match must agree on family name, first
            // given name and, when a birth date is known, the yyyy-MM-dd birth date, or the run
            // throws. More than one match also throws.
            if (patientSearch.total == 0)
            {
                DSCore.DSCoreWrapper.CreatePatientResponse patient = dsCore.CreatePatient(parameters, cancellationToken).Result;
                patientId = patient.id;
            }
            else if (patientSearch.total == 1)
            {
                DSCore.DSCoreWrapper.Resource resource = patientSearch.entry[0].resource;
                string birthDate;
                if (parameters.DateOfBirth != null)
                {
                    birthDate = parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyy-MM-dd");
                }
                else
                {
                    birthDate = string.Empty;
                }

                if (resource.name[0].family != parameters.LastName || resource.name[0].given[0] != parameters.FirstName || (parameters.DateOfBirth != null && resource.birthDate != birthDate))
                {
                    throw new Exception("DS Core patient with same ID exists but demographic information does not match!");
                }
                patientId = resource.id;
            }
            else
            {
                throw new Exception("Multiple DS Core patients with ID found!");
            }

            // The baseline list is taken before Armed is sent; its totalSize and names are what
            // each poll compares against.
            DSCore.DSCoreWrapper.ListDigitalImpressionsResult existingDigitalImpressions = dsCore.ListDigitalImpressions(patientId, cancellationToken).Result;

            SendAgentMessage("Armed");
            DSCore.DSCoreWrapper.DigitalImpression mostRecentDigitalImpression = null;
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
                DSCore.DSCoreWrapper.ListDigitalImpressionsResult latestDigitalImpressions = dsCore.ListDigitalImpressions(patientId, cancellationToken).Result;

                // Growth in totalSize signals a new impression. The new one is the first entry in
                // the latest list whose name is not in the baseline list; when the baseline list
                // itself is null, the first entry of the latest list is taken.
                if (latestDigitalImpressions.totalSize > existingDigitalImpressions.totalSize)
                {
                    mostRecentDigitalImpression = existingDigitalImpressions.digitalImpressions == null ? latestDigitalImpressions.digitalImpressions[0] : latestDigitalImpressions.digitalImpressions
                                                     .First(ci => existingDigitalImpressions.digitalImpressions.All(di => di.name != ci.name));
                    break;
                }
            }

            // If the loop ended by cancellation, mostRecentDigitalImpression is still null; this
            // check throws before it is used.
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Triggered");

            string fileType = null;

            // STL is preferred when it is offered, otherwise PLY; if neither is offered, the code
            // throws.
            if (mostRecentDigitalImpression.supportedFileTypes.Contains("STL"))
            {
                fileType = "STL";
            }
            else if (mostRecentDigitalImpression.supportedFileTypes.Contains("PLY"))
            {
                fileType = "PLY";
            }

            if (string.IsNullOrEmpty(fileType))
            {
                throw new Exception("Digital impression does not support usable file type.");
            }

            byte[] digitalImpression = dsCore.GetDigitalImpressionContent(mostRecentDigitalImpression.contentUri, fileType, cancellationToken).Result;

            // The zip is named by the impression's creation-time ticks and extracted next to
            // itself in the emptied cache; only top-level .ply and .stl files are considered.
            string scanZipPath = Path.Combine(cacheDir, $"{mostRecentDigitalImpression.createTime.Ticks}.zip");

            File.WriteAllBytes(scanZipPath, digitalImpression);

            ZipFile.ExtractToDirectory(scanZipPath, cacheDir);

            string[] extensions = new[] { ".ply", ".stl" };

            string[] downloadedFiles = Directory.GetFiles(cacheDir).Where(p => extensions.Contains(Path.GetExtension(p).ToLower())).ToArray();

            if (downloadedFiles.Length == 0)
            {
                throw new Exception("No model files were downloaded!");
            }

            // Picks the largest model file. The empty-path test makes the first file the starting
            // pick even at zero bytes, and a tie keeps the earlier file because the comparison is
            // strict. Example: sizes 0, 800 and 800 pick the second file.
            long largestFile = 0;
            string largestPath = string.Empty;
            foreach (string path in downloadedFiles)
            {
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Length > largestFile || largestPath == string.Empty)
                {
                    largestFile = fileInfo.Length;
                    largestPath = path;
                }
            }

            byte[] modelData = File.ReadAllBytes(largestPath);
            SoftwareBridgeDeviceAttributes attributes = new SoftwareBridgeDeviceAttributes
            {
                BridgeTeeth = Array.Empty<int>(),
                BridgeKey = mostRecentDigitalImpression.name,
                PerformAutoRotate = false
            };

            SendAgentMessage("ImageReady", attributes);
            SendModelAndThumbnail(modelData);

            // The cache is deleted after a successful send; an exception earlier leaves it in
            // place until the next run clears it at start.
            if (Directory.Exists(cacheDir))
            {
                Directory.Delete(cacheDir, true);
            }
        }
        /// <summary>
        /// Opens the configured app URL in chrome.exe; the stored impression name is not used.
        /// </summary>
        private void OpenDSCoreImage(OpenImage openImage)
        {
            Process.Start("chrome.exe", AgentSettings.DSCoreAppURL);

            SendAgentMessage("ImageOpened");
        }
    }
}
