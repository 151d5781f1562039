/*
 * Exchanges files with an external imaging program under a fixed C:\YCINC folder. WritePatientData
 * writes the patient XML whose path StartOneSystem then passes to OneRun.exe on its command line,
 * so it has to run first. IsInitialized and IsAcquired follow the program's state through two lock
 * files. GetDicomPaths collects the .dcm files from a patient's newest Vol_ folder, and
 * DeleteFiles removes the patient file and both locks.
 */
using IniParser.Model;
using GalneZo.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace Acquisition_Agent.Wrappers.ImageWorks
{
    public static class OneSystemHelper
    {
        // OneSystem's fixed folder C:\YCINC (on Linux, C:/YCINC under the current directory).
        static readonly string OneSystemPath = Path.Combine("C:" + Path.DirectorySeparatorChar, "YCINC");
        static readonly string PatientInfoFile = Path.Combine(OneSystemPath, "PatientInfo_EN.XML");
        static readonly string StatusRunningFile = Path.Combine(OneSystemPath, "XP81", "Status", "Running.lock");
        static readonly string StatusAcquisitionFile = Path.Combine(OneSystemPath, "XP81", "Status", "Acquisition.lock");
        static readonly string DicomFolderPath = Path.Combine(OneSystemPath, "XP81", "imageData");

        /// <summary>
        /// Overwrites any existing patient file. The name is FirstName, a space, then LastName;
        /// DateOfBirth holds epoch milliseconds, written as yyyy-MM-dd, or as an empty string when
        /// absent.
        /// </summary>
        public static void WritePatientData(Agent.Common.Models.AcquisitionParameters parameters)
        {
            var patientInfoFile = PatientInfoFile;
            var xmlWriterSettings = new XmlWriterSettings()
            {
                Indent = true
            };

            using (var xmlWriter = XmlWriter.Create(patientInfoFile, xmlWriterSettings))
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("Patient");

                xmlWriter.WriteStartElement("PatientID");
                xmlWriter.WriteString(parameters.PreferredPatientId ?? "");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("CodePage");//(UTF-8) 65001
                xmlWriter.WriteString("65001");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("PatientInfo");

                xmlWriter.WriteStartElement("Name");
                xmlWriter.WriteString(parameters.FirstName + " " + parameters.LastName);
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("BirthDate");
                xmlWriter.WriteString(parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("yyyy-MM-dd") : "");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Sex");
                // Only the exact strings Male and Female map to M and F; anything else, including
                // null, becomes O.
                xmlWriter.WriteString(parameters.Gender == "Male" ? "M" : parameters.Gender == "Female" ? "F" : "O");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Comment");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Close();
            }
        }

        public static void StartOneSystem()
        {
            // An empty or missing setting falls back to the default install path under Program
            // Files (x86).
            var filename = AgentSettings.OneRunPath;
            if (string.IsNullOrEmpty(filename))
                filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"YOSHIDA DENTAL\ONESYSTEM\OneRun\OneRun.exe");
            // Starts the program without waiting for it; its progress is followed only through the
            // lock files.
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = filename,
                Arguments = "/app:IwPMSBridge /patientFile:" + PatientInfoFile,
                CreateNoWindow = true,
                UseShellExecute = false,
            });
            if (process == null)
                throw new Exception("OneRun process could not be started!");
        }

        public static bool IsInitialized() => File.Exists(StatusRunningFile);

        /// <summary>
        /// True when both lock files are absent. That is also the state before Running.lock first
        /// appears, so it marks a finished acquisition only after IsInitialized has been seen true.
        /// </summary>
        public static bool IsAcquired() => !File.Exists(StatusRunningFile) && !File.Exists(StatusAcquisitionFile);

        public static string[] GetDicomPaths(string patientId)
        {
            var safePatientId = patientId;
            // Numeric IDs are zero-padded to ten digits, e.g. 12345 becomes 0000012345; other IDs
            // are used unchanged.
            if (long.TryParse(patientId, out var longPatientId))
                safePatientId = longPatientId.ToString("D10");
            var patientDicomFolderPath = Path.Combine(DicomFolderPath, safePatientId);
            // The resolved patient folder must lie strictly below the image root. IDs with ..
            // segments or rooted paths throw ArgumentException, as does an empty ID, which
            // resolves to the root itself.
            var dicomRoot = Path.GetFullPath(DicomFolderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(patientDicomFolderPath).StartsWith(dicomRoot, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid patient id.", nameof(patientId));
            // Directory.GetDirectories throws if the patient folder does not exist. The Vol_ test
            // and the split run on the full path, so the text after the first Vol_ in that path is
            // what gets parsed.
            var volDirectories = Directory.GetDirectories(patientDicomFolderPath).Where(directory => directory.Contains("Vol_")).ToArray();
            var dicomPaths = Array.Empty<string>();
            if (volDirectories.Length != 0)
            {
                // Sorts numerically, so Vol_12 wins over Vol_3. Only the top-level .dcm files of
                // that one folder are returned, and no Vol_ folder gives an empty array.
                var latestVolFolder = volDirectories.OrderByDescending(directory => int.Parse(directory.Split(new string[] { "Vol_" }, StringSplitOptions.None)[1])).First().ToString();
                dicomPaths = Directory.GetFiles(latestVolFolder, "*.dcm", SearchOption.TopDirectoryOnly);
            }
            return dicomPaths;
        }
        
        /// <summary>
        /// Each file is deleted only if present, so a missing file never causes an exception.
        /// </summary>
        public static void DeleteFiles()
        {
            if (File.Exists(PatientInfoFile))
                File.Delete(PatientInfoFile);
            if (File.Exists(StatusRunningFile))
                File.Delete(StatusRunningFile);
            if (File.Exists(StatusAcquisitionFile))
                File.Delete(StatusAcquisitionFile);
        }
    }
}
