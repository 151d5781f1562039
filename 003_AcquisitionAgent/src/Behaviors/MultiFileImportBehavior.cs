/*
 * Lets the user pick one or more image files and sends each one as an acquired image. The
 * open-file dialog is marshalled onto the main form's UI thread. Each file is loaded, as TIFF
 * through BitmapHelper or otherwise through ImageSharp, and sent with its path in the attributes.
 * A file that fails to load is reported through Error, and the remaining files are still
 * processed.
 */
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using Acquisition_Agent.Models;
using Acquisition_Agent.Properties;
using ImageUtility;
using SixLabors.ImageSharp;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Acquisition_Agent.Behaviors
{
    public class MultiFileImportBehavior : AcquisitionBehavior
    {
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            switch (parameters.Name)
            {
                case "FileImport":
                case "PhosphorPlateFileImport":
                    RunAcquisitionTask(AcquireFileImport);
                    break;
                default:
                    Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
                    break;
            }
        }
        
        private void AcquireFileImport(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            // Returns an empty array when the dialog is closed without OK.
            var importFilePaths = ShowOpenFileDialog();
            if (importFilePaths.Length == 0)
            {
                // Cancelled by user if the user did not select any images.
                CancelAcquisitionTask();
            }
            // Runs after the possible cancel above, so Triggered is not sent once cancellation is
            // in effect.
            cancellationToken.ThrowIfCancellationRequested();
            // Triggered is sent once for the whole batch, while ImageReady and the image are sent
            // once per file.
            SendAgentMessage(AgentMessageType.Triggered);
            foreach (var importFilePath in importFilePaths)
            {
                try
                {
                    var image = BitmapHelper.IsTiffFile(importFilePath)
                        ? BitmapHelper.LoadTiffFromFile(importFilePath)
                        : Image.Load(importFilePath);
                    var attributes = new FileImportDeviceAttributes()
                    {
                        ImportPath = importFilePath
                    };
                    SendAgentMessage(AgentMessageType.ImageReady, attributes);
                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                    // Pauses 100 ms between files.
                    Thread.Sleep(100);
                    // In single mode only the first file that loads is sent; a file that throws
                    // skips this break, so the next file is tried.
                    if (parameters.IsSingleAcquisition)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // The error names the failing path, and the loop goes on to the next file.
                    Error(string.Format("An error occurred during file import of file: {0}", importFilePath), e);
                }
                // Checked after each file, so a cancel stops the batch between files.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        private string[] ShowOpenFileDialog()
        {
            // Windows Forms dialogs must run on the UI thread; the recursive Invoke call runs this
            // same method there and returns its result.
            if (Program.MainForm.InvokeRequired)
            {
                return (string[])Program.MainForm.Invoke(new Func<string[]>(ShowOpenFileDialog));
            }
            using (var openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = Resources.StringImportImageFilter;
                // Falls back to the Desktop when the remembered folder no longer exists.
                openFileDialog.InitialDirectory = Directory.Exists(AgentSettings.InitialDirectory)
                    ? AgentSettings.InitialDirectory
                    : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                openFileDialog.Multiselect = true;
                openFileDialog.Title = Resources.StringImportFile;
                if (openFileDialog.ShowDialog(Program.MainForm) != DialogResult.OK)
                {
                    return new string[0];
                }
                // Remembers the folder of the first selected file for the next import.
                AgentSettings.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileNames[0]);
                return openFileDialog.FileNames;
            }
        }
    }
}
