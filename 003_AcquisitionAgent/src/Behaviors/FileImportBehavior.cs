/*
 * Runs a file-based acquisition for the "FileImport" device. It lets the user pick a 3D model, a
 * set of volume files, or a single image, and sends the content on as if it came from a device.
 * BeginAcquisition picks one of three acquire methods by category and hands it to
 * RunAcquisitionTask. Each method sends "Initialized" and "Armed", shows an open-file dialog on
 * the main form's thread, and then sends "Triggered" and "ImageReady". Last, it sends the loaded
 * data. The folder the user last picked is written back to AgentSettings.InitialDirectory, and the
 * next dialog opens there.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Acquisition_Agent.Models;
using Agent.Common.Models;
using ImageUtility;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Defines the <see cref="FileImportBehavior" />
    /// </summary>
    public class FileImportBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// The BeginAcquisition
        /// </summary>
        /// <param name="parameters">The parameters<see cref="AcquisitionParameters"/></param>
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            // Only the "FileImport" device name is handled here; any other name returns no task
            // and is reported through base.Error instead.
            if (parameters.Name == "FileImport")
            {
                // The default branch covers every category not named here. AcquireFileImport then
                // passes that category to ShowOpenFileDialog, which throws
                // ArgumentOutOfRangeException unless it is one of its listed image categories.
                switch (parameters.Category)
                {
                    case "ThreeDeeModel":
                        RunAcquisitionTask(AcquireModelImport);
                        break;
                    case "ThreeDeeVolume":
                        RunAcquisitionTask(AcquireVolumeImport);
                        break;
                    default:
                        RunAcquisitionTask(AcquireFileImport);
                        break;
                }

                return;
            }

            base.Error($"Unknown device name: {parameters.Name} in {BehaviorName} BeginAcquisition.");
        }

        /// <summary>
        /// The AcquireModelImport
        /// </summary>
        /// <param name="parameters">The parameters<see cref="AcquisitionParameters"/></param>
        /// <param name="cancellationToken">The cancellationToken<see cref="System.Threading.CancellationToken"/></param>
        private void AcquireModelImport(AcquisitionParameters parameters, System.Threading.CancellationToken cancellationToken)
        {
            // A cancel that arrives before anything is shown stops the method here, before any
            // status message is sent.
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            // An empty string means the dialog was closed without choosing a file.
            var fileName = ShowOpenFileDialog(parameters.Category);
            if (string.IsNullOrEmpty(fileName))
            {
                CancelAcquisitionTask();
            }

            // If CancelAcquisitionTask has cancelled the token, this check stops the method before
            // "Triggered" is sent and before the empty file name is used.
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Triggered");

            var deviceAttributes = new FileImportDeviceAttributes { ImportPath = fileName };

            try
            {
                // The whole file is read into memory, because IsModelFile checks the bytes and
                // SendModelAndThumbnail sends them.
                var fileBytes = File.ReadAllBytes(fileName);
                if (!BitmapHelper.IsModelFile(fileBytes))
                {
                    // This is thrown inside the try block, so the caller sees it as the inner
                    // exception of the wrapping error that names the file.
                    throw new Exception("An invalid model file type was imported.");
                }

                // "ImageReady", carrying the import path, is sent before the model bytes, in the
                // same order as the other two import methods.
                SendAgentMessage("ImageReady", deviceAttributes);
                SendModelAndThumbnail(fileBytes);
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred during file import of file: {fileName}", exception);
            }
        }
        private void AcquireVolumeImport(AcquisitionParameters parameters, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            // The parameterless overload allows several files to be selected and returns an empty
            // array on cancel, never null.
            var filesNames = ShowOpenFileDialog();
            if (filesNames.Length == 0)
            {
                CancelAcquisitionTask();
            }

            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage("Triggered");

            // With IgnoreInvalidDicomHeader set, every selected file is passed on unchecked.
            // Otherwise only files that BitmapHelper.IsVolumeFile accepts are kept, so a selection
            // with no accepted files ends up empty.
            var fileToImport = AgentSettings.IgnoreInvalidDicomHeader
                ? filesNames.ToArray()
                : filesNames.Where(BitmapHelper.IsVolumeFile).ToArray();
            if (fileToImport.Length == 0)
            {
                // This check is outside the try block, so it reaches the caller unwrapped.
                throw new Exception("No valid volume files were selected.");
            }

            // For a single file the path is that file. For several it is the folder of the first,
            // e.g. "scans\a.dcm" and "scans\b.dcm" give "scans".
            var deviceAttributes = new FileImportDeviceAttributes
            {
                ImportPath = fileToImport.Length == 1 ? fileToImport[0] : Path.GetDirectoryName(fileToImport[0])
            };

            try
            {
                SendAgentMessage("ImageReady", deviceAttributes);
                SendVolumeAndThumbnail(fileToImport);
            }
            catch (Exception exception)
            {
                throw new Exception("An error occurred during file import of volume.", exception);
            }
        }

        /// <summary>
        /// The AcquireFileImport
        /// </summary>
        /// <param name="parameters">The parameters<see cref="AcquisitionParameters"/></param>
        /// <param name="cancellationToken">The cancellationToken<see cref="System.Threading.CancellationToken"/></param>
        private void AcquireFileImport(AcquisitionParameters parameters, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            var fileName = ShowOpenFileDialog(parameters.Category);
            if (string.IsNullOrEmpty(fileName))
            {
                CancelAcquisitionTask();
            }

            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage("Triggered");

            var deviceAttributes = new FileImportDeviceAttributes { ImportPath = fileName };

            try
            {
                // TIFF files go through BitmapHelper's own loader; any other format is left to
                // ImageSharp, which throws on data it cannot decode, and that error is wrapped
                // below.
                var image = BitmapHelper.IsTiffFile(fileName)
                    ? BitmapHelper.LoadTiffFromFile(fileName)
                    : SixLabors.ImageSharp.Image.Load(fileName);

                SendAgentMessage("ImageReady", deviceAttributes);
                SendImageAndThumbnail(image, parameters.Category, parameters.Name);
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred during file import of file: {fileName}", exception);
            }
        }

        /// <summary>
        /// The ShowOpenFileDialog
        /// </summary>
        /// <param name="category">The category<see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string ShowOpenFileDialog(string category)
        {
            // WinForms dialogs must be shown on the UI thread, so a call from the acquisition task
            // re-enters this method through Invoke and returns its result.
            if (Program.MainForm.InvokeRequired)
            {
                return (string)Program.MainForm.Invoke(new Func<string, string>(ShowOpenFileDialog), category);
            }

            string filter;

            // Only the listed image categories and "ThreeDeeModel" have a filter; volumes use the
            // other overload.
            switch (category)
            {
                case "DigitalSensor":
                case "Cephalometric":
                case "PhosphorPlate":
                case "DigitalCamera":
                case "Panoramic":
                case "IntraoralCamera":
                    filter = Properties.Resources.StringImportImageFilter;
                    break;
                case "ThreeDeeModel":
                    filter = Properties.Resources.StringImportModelFilter;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = filter;
                // If the remembered folder no longer exists, the dialog falls back to the user's
                // desktop.
                openFileDialog.InitialDirectory = Directory.Exists(AgentSettings.InitialDirectory)
                    ? AgentSettings.InitialDirectory
                    : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                openFileDialog.Multiselect = false;
                openFileDialog.Title = Properties.Resources.StringImportFile;
                if (openFileDialog.ShowDialog(Program.MainForm) != DialogResult.OK)
                {
                    return string.Empty;
                }

                // Storing the chosen folder makes the next import dialog start where this one
                // ended.
                AgentSettings.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);

                return openFileDialog.FileName;
            }
        }
        private string[] ShowOpenFileDialog()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (string[])Program.MainForm.Invoke(new Func<string[]>(ShowOpenFileDialog));
            }

            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = Properties.Resources.StringImportVolumeFilter;
                openFileDialog.InitialDirectory = Directory.Exists(AgentSettings.InitialDirectory)
                    ? AgentSettings.InitialDirectory
                    : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                openFileDialog.Multiselect = true;
                openFileDialog.Title = Properties.Resources.StringImportFile;
                if (openFileDialog.ShowDialog(Program.MainForm) != DialogResult.OK)
                {
                    return new string[0];
                }

                // Multiselect can return files from one folder only, so the first file's folder is
                // remembered.
                AgentSettings.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileNames[0]);

                return openFileDialog.FileNames;
            }
        }
    }
}
