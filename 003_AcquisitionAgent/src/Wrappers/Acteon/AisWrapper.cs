/*
 * Exchanges requests with Acteon AIS through an INI file. Each public call writes a request
 * section with READY set to 0 into VDDS_MMI.INI in the temp folder, and looks up a module
 * executable in the AIS section of C:\Windows\VDDS_MMI.INI. It then starts that module with the
 * temp file path as its only argument and polls the temp file until the module sets READY to 1.
 * Results and errors come back in the same temp file, which all calls share, so every exchange
 * holds one lock and exchanges run one at a time.
 */
using IniParser;
using IniParser.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Agent.Common;
using Agent.Common.Models;

namespace Acquisition_Agent.Wrappers.Acteon
{
    public static class AisWrapper
    {
        /// <summary>
        /// The single request and response file. Every exchange overwrites it, which is why access
        /// to it goes through Locker.
        /// </summary>
        private static readonly string VddsFilePath = Path.Combine(Path.GetTempPath(), "VDDS_MMI.INI");
        /// <summary>
        /// Held for a whole exchange, including up to 20 seconds of polling, so a concurrent caller
        /// blocks instead of overwriting a request still in progress.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Chooses which request section GetImageIds reads back, and whether its results are
        /// filtered by type.
        /// </summary>
        private enum VddsCommunicationMode
        {
            PatientRegistration = 0,
            ImageAcquisition = 1
        }

        /// <summary>
        /// Registers the patient with AIS by running the module named by PATDATIMPORT, then returns
        /// the MMOID of every item AIS lists in the file for that exchange.
        /// </summary>
        public static string[] StartAndSendPatient(AcquisitionParameters parameters)
        {
            var parser = new FileIniDataParser();
            var data = new IniData();
            lock (Locker)
            {
                data["PATIENT"]["PVS"] = "RCI";
                data["PATIENT"]["BVS"] = "AIS";
                data["PATIENT"]["PATID"] = parameters.PreferredPatientId;
                data["PATIENT"]["LASTNAME"] = parameters.LastName;
                data["PATIENT"]["FIRSTNAME"] = parameters.FirstName;
                data["PATIENT"]["INFO"] = "0";
                data["PATIENT"]["MAKEMMOS"] = "1";
                data["PATIENT"]["PVSIMP"] = "0";
                // READY starts at 0, and the module signals completion by changing it to 1, which
                // GetImageIds waits for.
                data["PATIENT"]["READY"] = "0";

                parser.WriteFile(VddsFilePath, data, Encoding.Default);

                // The module path comes from the PATDATIMPORT key of the AIS section in the
                // system-wide INI, not from the temp file.
                var importExecutablePath = parser.ReadFile("C:\\Windows\\VDDS_MMI.INI")["AIS"]["PATDATIMPORT"];
                
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = importExecutablePath;
                startInfo.Arguments = "\"" + VddsFilePath + "\"";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                // The process is not waited on, and completion is detected only through the READY
                // flag in the temp file.
                var importProcess = Process.Start(startInfo) ?? throw new Exception("Couldn't start the Acteon AIS patient import module: " + importExecutablePath);

                try
                {
                    return GetImageIds(parameters.PreferredPatientId, VddsCommunicationMode.PatientRegistration);
                }
                catch (Exception e)
                {
                    // Timeouts and errors that AIS reports in the file are rethrown wrapped in
                    // this message; a failure to start the module above is not wrapped.
                    throw new Exception("An error occurred while launching AIS.", e);
                }
                finally
                {
                    // Dispose releases the process handle only and does not end the module.
                    importProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks AIS, through the MMOINFEXPORT module, for the items of an existing patient, using
        /// the PATID section instead of PATIENT, and returns only the MMOIDs whose TYPENR is 31.
        /// </summary>
        public static string[] GetThreeDeeVolumeImageIds(string patientId)
        {
            var parser = new FileIniDataParser();
            var data = new IniData();

            lock (Locker)
            {
                data["PATID"]["PVS"] = "RCI";
                data["PATID"]["BVS"] = "AIS";
                data["PATID"]["PATID"] = patientId;
                data["PATID"]["READY"] = "0";

                parser.WriteFile(VddsFilePath, data, Encoding.Default);

                var iniData = parser.ReadFile("C:\\Windows\\VDDS_MMI.INI");
                var exportExecutablePath = iniData["AIS"]["MMOINFEXPORT"];

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = exportExecutablePath;
                startInfo.Arguments = "\"" + VddsFilePath + "\"";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                var exportProcess = Process.Start(startInfo) ?? throw new Exception("Couldn't start the Acteon AIS information export module: " + exportExecutablePath);

                try
                {
                    return GetImageIds(patientId, VddsCommunicationMode.ImageAcquisition);
                }
                catch (Exception e)
                {
                    throw new Exception("An error occurred while acquiring 3d volume image ids from Acteon AIS.", e);
                }
                finally
                {
                    exportProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Polls the temp file every 100 ms for up to 20 seconds until READY in the request section
        /// reads 1, skipping any tick where the file is locked. It then checks ERRORLEVEL and reads
        /// MMOS COUNT and each MMO{i} section. Example: with COUNT=2 it reads MMO1 and MMO2; in
        /// ImageAcquisition mode an item with TYPENR 31 is kept and one with TYPENR 7 is dropped.
        /// Both callers hold Locker while this runs.
        /// </summary>
        private static string[] GetImageIds(string patientId, VddsCommunicationMode mode)
        {
            var parser = new FileIniDataParser();
            var imageIds = new List<string>();
            var ready = 0;
            var startTime = DateTime.Now;
            var section = mode == VddsCommunicationMode.PatientRegistration ? "PATIENT" : "PATID";

            while (ready != 1 && DateTime.Now - startTime < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);

                if (Utility.IsFileLocked(VddsFilePath))
                {
                    continue;
                }

                var vddsData = parser.ReadFile(VddsFilePath);

                // A missing or non-numeric READY counts as not ready, so the loop keeps polling.
                if (!int.TryParse(vddsData[section]["READY"], out ready))
                {
                    ready = 0;
                }
            }

            // Reached on timeout, when 20 seconds passed without READY becoming 1.
            if (ready != 1)
            {
                throw new Exception("An error occurred during software bridge to Acteon AIS. Patient ID: " + patientId);
            }

            {
                var vddsData = parser.ReadFile(VddsFilePath);

                // Only a positive numeric ERRORLEVEL counts as failure; a missing or non-numeric
                // value lets the results be read.
                if (int.TryParse(vddsData[section]["ERRORLEVEL"], out int errorLevel) && errorLevel > 0)
                {
                    var errorText = vddsData[section]["ERRORTEXT"];

                    throw new Exception("An error occurred during software bridge to Acteon AIS. Patient ID: " + patientId + "\n" + errorText);
                }

                var itemList = parser.ReadFile(VddsFilePath)["MMOS"];

                // A missing or non-numeric COUNT yields 0 items and an empty array.
                var count = int.TryParse(itemList["COUNT"], out int result) ? result : 0;

                // Item sections are numbered from 1, so COUNT=3 reads MMO1 through MMO3.
                for (var i = 1; i <= count; i++)
                {
                    var imageId = parser.ReadFile(VddsFilePath)[$"MMO{i}"]["MMOID"];

                    if (mode == VddsCommunicationMode.ImageAcquisition)
                    {
                        if (int.TryParse(parser.ReadFile(VddsFilePath)[$"MMO{i}"]["TYPENR"], out int typeValue) && typeValue == 31)
                        {
                            imageIds.Add(imageId);
                        }
                    }
                    else
                    {
                        imageIds.Add(imageId);
                    }
                }
            }

            return imageIds.ToArray();
        }

        /// <summary>
        /// Asks the MMOEXPORT module for the folder of a single item and returns the MMOID1 entry
        /// of the MMOPATH section. It runs the same READY polling as GetImageIds, inline and
        /// against the MMOIDS section.
        /// </summary>
        public static string GetDicomFolder(string itemId)
        {
            var parser = new FileIniDataParser();
            var data = new IniData();

            lock (Locker)
            {
                data["MMOIDS"]["PVS"] = "RCI";
                // One item per request: COUNT is 1 and MMOID1 is its only entry.
                data["MMOIDS"]["COUNT"] = "1";
                data["MMOIDS"]["MMOID1"] = itemId;
                data["MMOIDS"]["READY"] = "0";

                parser.WriteFile(VddsFilePath, data, Encoding.Default);

                var iniData = parser.ReadFile("C:\\Windows\\VDDS_MMI.INI");
                var exportExecutablePath = iniData["AIS"]["MMOEXPORT"];

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = exportExecutablePath;
                startInfo.Arguments = "\"" + VddsFilePath + "\"";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                var exportProcess = Process.Start(startInfo) ?? throw new Exception("Couldn't start the Acteon AIS export module: " + exportExecutablePath);

                var ready = 0;
                var startTime = DateTime.Now;

                while (ready != 1 && DateTime.Now - startTime < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(100);

                    if (Utility.IsFileLocked(VddsFilePath))
                    {
                        continue;
                    }

                    var readyData = parser.ReadFile(VddsFilePath);

                    if (!int.TryParse(readyData["MMOIDS"]["READY"], out ready))
                    {
                        ready = 0;
                    }
                }

                // The handle is released before the result checks, and the module keeps running if
                // it has not exited.
                exportProcess.Dispose();

                if (ready != 1)
                {
                    throw new Exception("Timeout while getting the dicom folder. Image ID: " + itemId);
                }

                var vddsData = parser.ReadFile(VddsFilePath);

                if (int.TryParse(vddsData["MMOIDS"]["ERRORLEVEL"], out int errorLevel) && errorLevel > 0)
                {
                    var errorText = vddsData["MMOIDS"]["ERRORTEXT"];

                    throw new Exception("Errored while getting the dicom folder. Image ID: " + itemId + "\n" + errorText);
                }

                return parser.ReadFile(VddsFilePath)["MMOPATH"]["MMOID1"];
            }
        }

        /// <summary>
        /// Reads the VERSION entry of the AIS section in the system-wide INI and parses it. A value
        /// such as 5.2 becomes Version 5.2, and a missing or malformed value makes the Version
        /// constructor throw.
        /// </summary>
        public static Version CheckAisSoftwareVersion()
        {
            lock (Locker)
            {
                var parser = new FileIniDataParser();
                var data = parser.ReadFile("C:\\Windows\\VDDS_MMI.INI");
                return new Version(data["AIS"]["VERSION"]);
            }
        }
    }
}
