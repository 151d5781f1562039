/*
 * Runs the Carestream acquisition and 2D processing command-line tools through files in a private
 * temp folder. Initialize must run first: it sets that folder and empties it, and every other
 * method uses it. An acquisition writes Input.xml with device and patient details, starts
 * acquisition.exe pointing at it and at Output.xml, and returns the process. Once that process has
 * finished, AcquireWasSuccessful reads the status from Output.xml and GetAcquiredImages lists the
 * DICOM files left there. ProcessImage then runs the processing tool on one image to produce a
 * TIF.
 */
using System;
using System.IO;
using System.Diagnostics;
using Agent.Common.Models;
using System.Xml;
using System.Security;
using System.Windows.Forms;

namespace Acquisition_Agent.Wrappers.Carestream
{
    public static class RvgWrapper
    {
        /// <summary>
        /// Null until Initialize runs, and the other methods build their paths from it.
        /// </summary>
        private static string _acquisitionFolder;

        public static void Initialize()
        {
            _acquisitionFolder = Path.Combine(Path.GetTempPath(), "CarestreamRvg");
            if (!Directory.Exists(_acquisitionFolder))
            {
                Directory.CreateDirectory(_acquisitionFolder);
            }

            // Removes only top-level files and leaves subfolders. Any failure, such as a file
            // still in use, is rethrown with a restart message.
            try
            {
                foreach (var file in Directory.GetFiles(_acquisitionFolder, "*.*", SearchOption.TopDirectoryOnly))
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred attempting to clean up temporary files. Please restart and try again.", e);
            }
        }

        /// <summary>
        /// Intraoral acquisition, identical to AcquireCS7600 except for the device DLL and the line
        /// id in the request.
        /// </summary>
        public static Process AcquireIO(AcquisitionParameters parameters)
        {
            // The folder and patient values are XML-escaped, so a name such as O'Neil or A&B stays
            // a valid attribute value.
            var xmlContents = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><trophy type=\"acquisition\" version=\"1.0\">" +
                              "<acquisition command=\"acquire\" version=\"1.0\"><parameters><device id=\"AcqIO.dll\"/>" +
                              "<line id=\"58810000\"/><outputdirectory path=\"" + SecurityElement.Escape(_acquisitionFolder) + "\" />" +
                              "<outputencoding language=\"unicode\"/></parameters><information><patient>" +
                              "<string key=\"id\" value=\"" + SecurityElement.Escape(parameters.PreferredPatientId) + "\"/>" +
                              "<name key=\"patient\" family=\"" + SecurityElement.Escape(parameters.LastName) + "\" " +
                              "given=\"" + SecurityElement.Escape(parameters.FirstName) + "\" middle=\"\" prefix=\"\" suffix=\"\"/>" +
                              "</patient></information></acquisition></trophy>";

            // Overwrites any earlier Input.xml, so only one acquisition request exists at a time.
            File.WriteAllText(Path.Combine(_acquisitionFolder, "Input.xml"), xmlContents);
            var args = "-exec \"" + Path.Combine(_acquisitionFolder, "Input.xml") + "\" " +
                       " -so \"" + Path.Combine(_acquisitionFolder, "Output.xml") + "\"";

            // The process is returned unwaited, and the caller must let it finish before reading
            // Output.xml.
            return Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(GetCommonFilesPath(), "Acquisition", "acquisition.exe"),
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }

        public static Process AcquireCS7600(AcquisitionParameters parameters)
        {
            var xmlContents = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><trophy type=\"acquisition\" version=\"1.0\">" +
                              "<acquisition command=\"acquire\" version=\"1.0\"><parameters><device id=\"AcqCS7600.dll\"/>" +
                              "<line id=\"70810000\"/><outputdirectory path=\"" + SecurityElement.Escape(_acquisitionFolder) + "\" />" +
                              "<outputencoding language=\"unicode\"/></parameters><information><patient>" +
                              "<string key=\"id\" value=\"" + SecurityElement.Escape(parameters.PreferredPatientId) + "\"/>" +
                              "<name key=\"patient\" family=\"" + SecurityElement.Escape(parameters.LastName) + "\" " +
                              "given=\"" + SecurityElement.Escape(parameters.FirstName) + "\" middle=\"\" prefix=\"\" suffix=\"\"/>" +
                              "</patient></information></acquisition></trophy>";

            File.WriteAllText(Path.Combine(_acquisitionFolder, "Input.xml"), xmlContents);
            var args = "-exec \"" + Path.Combine(_acquisitionFolder, "Input.xml") + "\" " +
                       " -so \"" + Path.Combine(_acquisitionFolder, "Output.xml") + "\"";

            return Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(GetCommonFilesPath(), "Acquisition", "acquisition.exe"),
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// True only when the code attribute of /trophy/acquisition/status is exactly "0". Loading
        /// throws if Output.xml does not exist.
        /// </summary>
        public static bool AcquireWasSuccessful()
        {
            var outputLocation = Path.Combine(_acquisitionFolder, "Output.xml");

            var doc = new XmlDocument();
            doc.Load(outputLocation);
            var status = doc.SelectSingleNode("/trophy/acquisition/status");
            return status.Attributes["code"].Value.Equals("0");
        }

        public static string[] GetAcquiredImages()
        {
            // Lists only .dcm files directly in the folder. Because Initialize empties it, these
            // are files written after that call.
            return Directory.GetFiles(_acquisitionFolder, "*.dcm", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// The output path is the input path with a .tif extension, so
        /// C:\Temp\CarestreamRvg\img1.dcm becomes ...\img1.tif. It is set before the tool runs, so
        /// the caller must wait for the returned process before reading it.
        /// </summary>
        public static Process ProcessImage(string imagePath, string processingXmlPath, string modelName, out string processedPath)
        {
            processedPath = Path.ChangeExtension(imagePath, "tif");

            // A <modelName>.xml in the application's startup folder, when present, replaces the
            // processing XML that was passed in.
            var threeMProcessingXmlPath = Path.Combine(Application.StartupPath, $"{modelName}.xml");

            if (File.Exists(threeMProcessingXmlPath))
            {
                processingXmlPath = threeMProcessingXmlPath;
            }

            // Arguments are -r followed by the quoted input, output and processing XML paths.
            var args = "-r \"" + imagePath + "\" \"" + processedPath + "\" \"" + processingXmlPath + "\"";
            
            return Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(GetCommonFilesPath(), "SDK", "Processings2D", "bin", "win32", "release", "Processings2DSampleBasic.exe"),
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }

        /// <summary>
        /// Resolves the Trophy folder under Common Files, and both acquisition.exe and the
        /// processing tool are located relative to it.
        /// </summary>
        private static string GetCommonFilesPath()
        {
            // Uses the 32-bit Program Files folder on a 64-bit OS. Where the system has no Program
            // Files folder (Linux), the folder is taken from the current directory.
            return Path.GetFullPath(Path.Combine(Environment.Is64BitOperatingSystem
                ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)
                : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Common Files", "Trophy"));
        }
    }
}
