/*
 * Routes an acquisition request to a device-specific routine chosen by the parameters' Name. Each
 * routine takes the parameters and a cancellation token and reports progress in a fixed order:
 * Initialized and Armed once the device or helper program is ready, then Triggered, ImageReady
 * with device attributes, and SendImageAndThumbnail for every image. Each routine polls a driver,
 * a process or a folder in 100 ms steps until cancellation. Most stop after the first image when
 * IsSingleAcquisition is set, release their device or program, and then call
 * ThrowIfCancellationRequested so that a cancelled run ends by exception. Images are loaded as
 * ImageSharp images and rotated or flipped per device before they are sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using BitFactory.Logging;

using Agent.Common;
using Agent.Common.Models;
using Acquisition_Agent.Models;
using Acquisition_Agent.Wrappers.AirTechniques;
using Acquisition_Agent.Wrappers.Carestream;
using Acquisition_Agent.Wrappers.GxPicture;
using Acquisition_Agent.Wrappers.DSD;
using Acquisition_Agent.Wrappers.VistaScan;
using Acquisition_Agent.Wrappers.NCI;

using IniParser;
using IniParser.Model;
using BitMiracle.LibTiff.Classic;
using FellowOakDicom;
using ImageUtility;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Processing;
using Acquisition_Agent.Win32;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Keeps no fields of its own: each routine creates, uses and releases its own wrapper, process
    /// or temp folder, and the only values carried between runs are those written back to
    /// AgentSettings.
    /// </summary>
    public class PhosphorPlateBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// The Name must match a case exactly, and several names share one routine. A name with no
        /// case is reported through Error, and no task is started for it.
        /// </summary>
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            switch (parameters.Name)
            {
                case "ScanX":
                    RunAcquisitionTask(AcquireScanX);
                    break;
                case "CarestreamCS7600":
                    RunAcquisitionTask(AcquireCarestreamCS7600);
                    break;
                case "Gxps500":
                case "DenoptixQst":
                case "KavoSe":
                case "GxPicturePhosphorPlate":
                    RunAcquisitionTask(AcquireGendex);
                    break;
                case "SoProPsPix":
                    RunAcquisitionTask(AcquirePsPix);
                    break;
                case "InstruOrigo":
                case "DigoraOptime":
                case "InstruExpress":
                    RunAcquisitionTask(AcquireInstrumentarium);
                    break;
                case "VistaScan":
                    RunAcquisitionTask(AcquireVistaScan);
                    break;
                case "KavoSeOne":
                    RunAcquisitionTask(AcquireKavo);
                    break;
                default:
                    Error($"Unknown device name: {parameters.Name} in {BehaviorName} {nameof(BeginAcquisition)}.", null);
                    break;
            };
        }

        /// <summary>
        /// The scanner mode comes from the setting for the category. Any category other than the
        /// three listed throws ArgumentOutOfRangeException before the scanner is touched.
        /// </summary>
        private void AcquireScanX(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            int mode;
            switch (parameters.Category)
            {
                case "PhosphorPlate":
                    mode = AgentSettings.ScanXIntraoralMode;
                    break;
                case "Panoramic":
                    mode = AgentSettings.ScanXPanoramicMode;
                    break;
                case "Cephalometric":
                    mode = AgentSettings.ScanXCephalometricMode;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Order matters: the scanner is opened with the chosen mode, then its prescan mode is
            // set, then it is activated. Each return code goes to CheckVistaScanError together
            // with the call's name.
            VistaScanWrapper.CheckVistaScanError(VistaScan.Open_Scanner(mode), nameof(VistaScan.Open_Scanner));
            VistaScanWrapper.CheckVistaScanError(VistaScan.Set_Prescanmode(0), nameof(VistaScan.Set_Prescanmode));
            VistaScanWrapper.CheckVistaScanError(VistaScan.Aktivate_Scanner(), nameof(VistaScan.Aktivate_Scanner));

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            while (!cancellationToken.IsCancellationRequested)
            {
                // Only the NumImages flag of the status word is tested, and any set bit there
                // means an image is waiting. Otherwise the status is read again after the 100 ms
                // sleep.
                if ((VistaScanWrapper.GetVistaStatus() & VistaScan.VistaStatus.NumImages) != 0)
                {
                    SendAgentMessage("Triggered");

                    // The filename is fetched first because both the image information and the
                    // pixel read are keyed by it. The resolution and serial number from that
                    // information become the attributes sent with ImageReady.
                    string image_filename = VistaScanWrapper.GetScannerImageFilename();
                    VistaScan.ImageInfo image_info = VistaScanWrapper.GetImageInformation(image_filename);
                    VistaScanDeviceAttributes deviceAttributes = new VistaScanDeviceAttributes { ResX = image_info.Res_X, ResY = image_info.Res_Y, SerialNumber = image_info.SN };

                    Image image = VistaScanWrapper.GetScannerImage(image_filename, image_info);

                    SendAgentMessage("ImageReady", deviceAttributes);
                    SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                    // Only grab one image
                    if (parameters.IsSingleAcquisition)
                        break;
                }
                Thread.Sleep(100);
            }
            // This is reached after either a single-image break or cancellation, so the scanner is
            // stopped and closed before the token is rethrown.
            VistaScanWrapper.StopScanAndClose();
            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireCarestreamCS7600(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Initialize RVG
            RvgWrapper.Initialize();
            // The launched process is given a fixed 5 seconds before its main window is checked. A
            // null process means the wrapper started nothing and is reported as no sensors.
            Process rvgProcess = RvgWrapper.AcquireCS7600(parameters);
            Thread.Sleep(5000);

            // Check for no sensors
            if (rvgProcess == null) throw new Exception("No sensors are connected.");

            // Make sure the RVG application window is open and visible
            if (!User32.IsWindowVisible(rvgProcess.MainWindowHandle))
            {
                // An invisible window leads to a restart: the running process is asked to close,
                // given 5 seconds, killed if still alive, and then the helper is initialized and
                // launched once more.
                if (!rvgProcess.HasExited)
                {
                    rvgProcess.CloseMainWindow();
                    rvgProcess.WaitForExit(5000);
                    if (!rvgProcess.HasExited) rvgProcess.Kill();
                }
                RvgWrapper.Initialize();
                rvgProcess = RvgWrapper.AcquireCS7600(parameters);
            }

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            // Wait for acquisition to complete
            while (!rvgProcess.HasExited && !cancellationToken.IsCancellationRequested)
                Thread.Sleep(100);

            // If cancellation requested, attempt to close RVG software
            if (cancellationToken.IsCancellationRequested)
            {
                // The same close, wait up to 5 seconds, then kill sequence is used on
                // cancellation, so the external program is not left running before the token is
                // rethrown.
                if (!rvgProcess.HasExited)
                {
                    rvgProcess.CloseMainWindow();
                    rvgProcess.WaitForExit(5000);
                    if (!rvgProcess.HasExited) rvgProcess.Kill();
                }
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Check to see if acquisition was successful
            if (!RvgWrapper.AcquireWasSuccessful())
                throw new Exception("CS7600 Acquisition service failed. Ensure the necessary drivers are installed for this device.");

            // Get the acquired image files
            string[] imageFiles = RvgWrapper.GetAcquiredImages();
            // An empty result calls CancelAcquisitionTask and then checks the token. The routine
            // exits here only if that token is now cancelled; otherwise the foreach below simply
            // sends nothing.
            if (imageFiles.Length == 0)
            {
                CancelAcquisitionTask();
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Loop through each acquired image and send to dispatcher
            foreach (var imageFile in imageFiles)
            {
                SendAgentMessage("Triggered");

                DicomFile dcmCheck = DicomFile.Open(imageFile);
                // The first ImagerPixelSpacing value, in millimetres per DICOM, is scaled by 1000;
                // for example, 0.0185 mm becomes 18.5. A missing tag yields 0.
                double pixelSpacing = dcmCheck.Dataset.GetValueOrDefault(DicomTag.ImagerPixelSpacing, 0, 0.0) * 1000.0;

                string model = dcmCheck.Dataset.GetSingleValueOrDefault(DicomTag.ManufacturerModelName, string.Empty);

                // Process the image
                string path = Path.GetDirectoryName(imageFile);
                string fileName = Path.GetFileNameWithoutExtension(imageFile);
                // The config name drops the first character of the image's file name: A1234.dcm
                // gives Processing1234.xml in the same folder. An empty file name would make
                // Substring throw.
                string configPath = Path.Combine(path, $"Processing{fileName.Substring(1)}.xml");
                Process p = RvgWrapper.ProcessImage(imageFile, configPath, model, out string processedImage);
                if (p == null) throw new Exception("An error occurred during acquisition. Could not start RVG processing process.");
                // The processing process is polled for up to 15 seconds in 100 ms steps. If it is
                // still running after that, the acquisition fails with an exception.
                DateTime start = DateTime.Now;
                while (!p.HasExited && DateTime.Now - start < TimeSpan.FromMilliseconds(15000)) Thread.Sleep(100);
                if (!p.HasExited) throw new Exception("An error occurred during acquisition. RVG processing process did not complete.");

                // processedImage is the output path filled in by ProcessImage. The model read from
                // the DICOM file is used only to pick the processing, and only the pixel spacing
                // goes into the attributes.
                var bmp = Image.Load(processedImage);
                bmp.Mutate((x) =>
                {
                    x.Rotate(RotateMode.Rotate180);
                });

                DeviceAttributes deviceAttributes = new DeviceAttributes() { PixelSpacing = pixelSpacing };

                // Send back device specific attributes
                SendAgentMessage("ImageReady", deviceAttributes);

                // Send back image
                SendImageAndThumbnail(bmp, parameters.Category, parameters.Name);

                // Only grab one image
                if (parameters.IsSingleAcquisition) break;
            }
        }

        /// <summary>
        /// Device selection, optional start, polling and the final Commit and Free all go through
        /// one GxPictureWrapper instance, created fresh for each run.
        /// </summary>
        private void AcquireGendex(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var gxPictureWrapper = new GxPictureWrapper();
            gxPictureWrapper.CreateGxPicture();

            // The wrapper is freed before throwing so that a failed selection does not leave the
            // created instance allocated.
            if (!gxPictureWrapper.SelectGxPictureDevice(parameters.Name))
            {
                gxPictureWrapper.FreeGxPicture();
                throw new Exception("No sensors are connected.");
            }

            // Only this device name gets an explicit StartAcquisition. The other names sharing
            // this routine go straight to polling.
            if (parameters.Name == "DenoptixQst")
                gxPictureWrapper.StartAcquisition();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            // MinValue works as a sentinel meaning the end of the scan has not been seen yet.
            DateTime readerCompleteTime = DateTime.MinValue;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (gxPictureWrapper.IsImageReady())
                {
                    SendAgentMessage("Triggered");

                    GendexDeviceAttributes deviceAttributes = gxPictureWrapper.GetDeviceAttributes();

                    Image gxImage = gxPictureWrapper.GetImage();
                    // The 90-degree turn applies only to this name with the PhosphorPlate
                    // category. Other names and categories are sent as read.
                    if (parameters.Name == "DenoptixQst" && parameters.Category == "PhosphorPlate")
                    {
                        gxImage.Mutate((x) =>
                        {
                            x.Rotate(RotateMode.Rotate90);
                        });
                    }
                    SendAgentMessage("ImageReady", deviceAttributes);
                    SendImageAndThumbnail(gxImage, parameters.Category, parameters.Name);

                    // Only grab one image
                    if (parameters.IsSingleAcquisition)
                        break;
                }
                // The first time IsScanEnded reports true, the time is stored, and the loop exits
                // 5 seconds later. Images that become ready during that window are still sent. The
                // stamp is never reset, so a later false does not restart the wait.
                if (gxPictureWrapper.IsScanEnded())
                {
                    if (readerCompleteTime == DateTime.MinValue) readerCompleteTime = DateTime.Now;
                    if (DateTime.Now - readerCompleteTime >= TimeSpan.FromSeconds(5))
                        break;
                }
                Thread.Sleep(100);
            }
            // Runs after a break, the scan-end timeout or cancellation, so the session is always
            // committed and freed before the token is checked.
            gxPictureWrapper.Commit();
            gxPictureWrapper.FreeGxPicture();

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquirePsPix(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Images arrive through a fixed folder under the temp path, created if missing and
            // reused across runs.
            string outputDir = Path.Combine(Path.GetTempPath(), "SoProPsPix");
            if (!Directory.Exists(outputDir)) Directory.CreateDirectory(outputDir);

            // Double quotes are stripped so a name cannot close the quoted argument early: Ann and
            // O"Neil give /patient "Ann ONeil". Null names become empty text.
            string arg = $"/image_path \"{outputDir}\" /patient \"{parameters.FirstName?.Replace("\"", string.Empty)} {parameters.LastName?.Replace("\"", string.Empty)}\"";
            Process p = Process.Start(Path.Combine(Application.StartupPath, "MAP2W.EXE"), arg);
            // Process.Start returns null when no new process was started, and that case is
            // reported as no sensors.
            if (p == null) throw new Exception("No sensors are connected.");

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            while (!cancellationToken.IsCancellationRequested)
            {
                bool done = false;
                // The folder is rescanned on every pass. An info file counts only once a .bmp of
                // the same name sits beside it, but the image actually loaded is the File8 path
                // named inside the info file.
                string[] infoFiles = Directory.GetFiles(outputDir, "*.nfo", SearchOption.TopDirectoryOnly);
                foreach (string infoFile in infoFiles)
                {
                    if (cancellationToken.IsCancellationRequested) break;
                    if (File.Exists(Path.ChangeExtension(infoFile, "bmp")))
                    {
                        SendAgentMessage("Triggered");

                        FileIniDataParser file_parser = new FileIniDataParser();
                        Thread.Sleep(250);
                        IniData data;
                        try
                        {
                            data = file_parser.ReadFile(infoFile);
                        }
                        catch (Exception)
                        {
                            // If we can't parse PSPIX data, then return from this acquisition pass
                            // without throwing an exception. Agent will pick up the image next time.
                            Program.Logger.LogWarning($"Couldn't parse PSPIX data. {infoFile}");
                            continue;
                        }

                        // The attributes come from the SENSOR and ACQUISITION sections. PixelWidth
                        // is parsed with the invariant culture, so 0.02 reads the same on any
                        // locale, and a missing PixelWidth key makes double.Parse throw out of the
                        // routine.
                        var deviceAttributes = new PsPixDeviceAttributes
                        {
                            SerialNumber = data["SENSOR"]["Serial"],
                            Size = data["SENSOR"]["Size"],
                            Resolution = data["ACQUISITION"]["Resolution"],
                            PixelSpacing = double.Parse(data["ACQUISITION"]["PixelWidth"], CultureInfo.InvariantCulture)
                        };

                        Image image = Image.Load(data["ACQUISITION"]["File8"]);
                        image.Mutate((x) => { x.Rotate(RotateMode.Rotate270); });
                        SendAgentMessage("ImageReady", deviceAttributes);
                        SendImageAndThumbnail(image, parameters.Category, parameters.Name);

                        // The info file and the image files it names are deleted so the next
                        // folder scan does not send the same image again. File16 is optional and
                        // removed only if present.
                        File.Delete(infoFile);
                        File.Delete(data["ACQUISITION"]["File8"]);
                        if (File.Exists(data["ACQUISITION"]["File16"])) File.Delete(data["ACQUISITION"]["File16"]);
                        done = true;

                        // Only grab one image
                        if (parameters.IsSingleAcquisition)
                            break;
                    }
                }
                // done is set only after an image was sent. Together with single mode, this ends
                // the outer loop after the inner foreach broke.
                if (parameters.IsSingleAcquisition & done)
                    break;
                Thread.Sleep(100);
            }
            // A second launch with /close asks the program to shut down. It runs on both normal
            // exit and cancellation.
            Process.Start(Path.Combine(Application.StartupPath, "MAP2W.EXE"), "/close");

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireInstrumentarium(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            DsdWrapper dsdWrapper = new DsdWrapper();

            dsdWrapper.CreateDsd();

            // Both OpenScanner and Initialize must return exactly 1. Any other value aborts the
            // run before Initialized is sent.
            if (dsdWrapper.OpenScanner(4) != 1) throw new Exception("Could not open DSD scanner.");

            if (dsdWrapper.Initialize(4) != 1) throw new Exception("Could not initialize DSD.");

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            while (!cancellationToken.IsCancellationRequested)
            {
                if (dsdWrapper.IsImageReady())
                {
                    SendAgentMessage("Triggered");

                    DeviceAttributes dsdDeviceAttributes = dsdWrapper.GetDeviceAttributes();

                    var dsdImage = dsdWrapper.GetImage();
                    // Every image from this driver is turned 90 degrees, whatever the category.
                    dsdImage.Mutate((x) => { x.Rotate(RotateMode.Rotate90); });
                    SendAgentMessage("ImageReady", dsdDeviceAttributes);
                    SendImageAndThumbnail(dsdImage, parameters.Category, parameters.Name);

                    // Only grab one image
                    if (parameters.IsSingleAcquisition)
                        break;
                }
                Thread.Sleep(100);
            }
            // The scanner is closed before the wrapper is freed, after both a single-image break
            // and cancellation.
            dsdWrapper.CloseScanner();
            dsdWrapper.FreeDsd();

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireVistaScan(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Locate VistaEasy
            StringBuilder buffer = new StringBuilder(1024);
            // DDCGetDir writes a folder path into the buffer and returns 0 on success. The buffer
            // is cleared between the two calls so the job path is not appended to the application
            // path.
            if (VistaEasyWrapper.DDCGetDir(16, buffer, IntPtr.Zero) != 0)
                throw new Exception("Could not retrieve the VistaEasy path.");
            string appDir = buffer.ToString();
            buffer.Clear();
            if (VistaEasyWrapper.DDCGetDir(8, buffer, IntPtr.Zero) != 0)
                throw new Exception("Could not retrieve the job path.");
            string jobsDir = buffer.ToString();
            // The helper program is treated as loaded once running.dat exists in the job folder
            // and is not locked.
            string runningDatFile = Path.Combine(jobsDir, "running.dat");

            // Start VistaEasy and wait for it to load
            Process vistaEasy = Process.Start(Path.Combine(appDir, "VistaScanConfig.exe"), "/vistascaneasy");
            if (vistaEasy == null) throw new Exception("Could not start VistaEasy. Please verify that the VistaScan drivers are installed correctly.");
            // Each pass waits up to 100 ms for the program's input idle state, then checks
            // running.dat. If the program exits first, the existence check below decides whether
            // to go on.
            while (!vistaEasy.HasExited && !cancellationToken.IsCancellationRequested)
            {
                vistaEasy.WaitForInputIdle(100);
                if (!File.Exists(runningDatFile) || Utility.IsFileLocked(runningDatFile)) continue;
                else break;
            }

            cancellationToken.ThrowIfCancellationRequested();

            if (!File.Exists(runningDatFile)) throw new Exception("VistaEasy running.dat file could not be found. Please verify that VistaEasy is running and try again.");

            // Open running.dat and retrieve scanner info
            FileIniDataParser fileIniDataParser = new FileIniDataParser();
            // Invalid lines are skipped, so lines the parser cannot read do not fail the whole
            // running.dat read.
            fileIniDataParser.Parser.Configuration.SkipInvalidLines = true;
            IniData runningDat = fileIniDataParser.ReadFile(runningDatFile);
            // An ActiveJob section means another job is in progress, and no new job is written.
            if (runningDat.Sections.ContainsSection("ActiveJob")) throw new Exception("VistaEasy currently has an active job running. Please try again after the scanner is finished.");

            // Both lists are comma-separated with empty entries dropped, so A,,B gives two
            // entries.
            string[] availableDevices = runningDat["GeneralInfo"]["AvailableDevices"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (availableDevices.Length == 0) throw new Exception("VistaEasy reports no available devices for job.");

            string[] registeredDevices = runningDat["GeneralInfo"]["RegisteredDevices"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (registeredDevices.Length == 0) throw new Exception("VistaEasy reports no registered devices for job.");

            // Pick a device, default to first one
            string deviceType;
            // Device-type choice: a single entry wins outright; otherwise the saved setting is
            // used if it is listed; otherwise the first entry is used and saved. With A,B
            // available and a setting of C, A is chosen and stored.
            if (availableDevices.Length == 1)
                deviceType = availableDevices[0];
            else if (availableDevices.Contains(AgentSettings.VistaEasyDeviceType))
                deviceType = AgentSettings.VistaEasyDeviceType;
            else
            {
                deviceType = availableDevices[0];
                AgentSettings.VistaEasyDeviceType = availableDevices[0];
            }

            // Filter registered devices to find one that matches our selected device type
            registeredDevices = registeredDevices.Where((d) => { return runningDat[d]["DeviceType"] == deviceType; }).ToArray();
            // Each registered device name is also a section in running.dat, whose DeviceType is
            // compared exactly with the chosen type by the filter above.
            if (registeredDevices.Length == 0) throw new Exception($"Selected DeviceType is {deviceType} but no registered devices exist that match this type.");

            // Pick a registered device, or default to first one
            string vistaDeviceUID;
            // The registered device is chosen by the same rule as the type: the only one, else the
            // saved one if present, else the first, which is then saved.
            if (registeredDevices.Length == 1)
                vistaDeviceUID = registeredDevices[0];
            else if (registeredDevices.Contains(AgentSettings.VistaEasyRegisteredDevice))
                vistaDeviceUID = AgentSettings.VistaEasyRegisteredDevice;
            else
            {
                vistaDeviceUID = registeredDevices[0];
                AgentSettings.VistaEasyRegisteredDevice = registeredDevices[0];
            }

            // Get scan modes for registered device
            var vistaDevice = fileIniDataParser.ReadFile(runningDat[vistaDeviceUID]["ModeListFileName"]).Sections.First();
            // ModeListFileName names a further INI file. Only the ModeFlags key of that file's
            // first section is used, and it is passed on as ScanTypes.
            string scanModes = vistaDevice.Keys["ModeFlags"];

            // The previous status file is removed before the job is written so the loop reads only
            // this job's events. File.Delete does not throw when the file is absent.
            string jobStatusFile = Path.Combine(jobsDir, "AcquisitionAgentJobStatus.dat");
            File.Delete(jobStatusFile);
            IniData jobSettings = new IniData();
            jobSettings.Sections.AddSection("Parameter");
            jobSettings["Parameter"].AddKey("DeviceType", deviceType);
            jobSettings["Parameter"].AddKey("DeviceUID", vistaDeviceUID);
            jobSettings["Parameter"].AddKey("Scanmode", "-2");
            jobSettings["Parameter"].AddKey("ScanTypes", scanModes);
            jobSettings["Parameter"].AddKey("IdentifierString", "AcquisitionAgent");
            jobSettings["Parameter"].AddKey("JobName", "Acquisition for: " + parameters.LastName + ", " + parameters.FirstName);
            jobSettings["Parameter"].AddKey("StatusFile", "AcquisitionAgentJobStatus.dat");
            jobSettings["Parameter"].AddKey("CreateBMP", "0");
            jobSettings["Parameter"].AddKey("CreatePNG", "1");
            jobSettings["Parameter"].AddKey("CreateXYZ", "0");
            // Unlike the other routines, this loop has no single-image break. It ends only on
            // cancellation or on the status events checked below.
            jobSettings["Parameter"].AddKey("AutoClose", parameters.IsSingleAcquisition ? "1" : "0");
            jobSettings.Sections.AddSection("AdditionalInformation");
            jobSettings["AdditionalInformation"].AddKey("PatientLastName", parameters.LastName);
            jobSettings["AdditionalInformation"].AddKey("PatientFirstName", parameters.FirstName);
            // The patient ID is written only when the VistaEasySendPatientId setting is on.
            if (AgentSettings.VistaEasySendPatientId)
                jobSettings["AdditionalInformation"].AddKey("PatientID", parameters.PreferredPatientId);
            // With an empty spacer, keys are written as Key=Value rather than with spaces around
            // the equals sign.
            jobSettings.Configuration.AssigmentSpacer = string.Empty;
            fileIniDataParser.WriteFile(Path.Combine(jobsDir, "VSJob00001.ini"), jobSettings, Encoding.Default);

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");

            cancellationToken.ThrowIfCancellationRequested();

            // Status sections are read strictly in order, 0, 1, 2 and so on. The index advances
            // only after section n was found with a parseable EventID, so a status file still
            // being written is reread until that section appears.
            int expectedStatusIndex = 0;

            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);

                // Check the job status file
                if (!File.Exists(jobStatusFile) || Utility.IsFileLocked(jobStatusFile)) continue;

                string eventID = expectedStatusIndex.ToString(CultureInfo.InvariantCulture);
                IniData jobStatus = fileIniDataParser.ReadFile(jobStatusFile);
                if (!jobStatus.Sections.ContainsSection(eventID) || !jobStatus[eventID].ContainsKey("EventID")) continue;

                int curEventID;
                if (!int.TryParse(jobStatus[eventID]["EventID"], out curEventID)) continue;
                if (curEventID == 2) // New image file creation
                {
                    // A new-image event is retried on later passes, without advancing, until the
                    // image and its .dat sibling both exist; for example, scan.png needs scan.dat.
                    if (!jobStatus[eventID].ContainsKey("ImageFilePath")) continue;

                    // Check if the image file exists and is accessible
                    string imageFile = jobStatus[eventID]["ImageFilePath"];
                    string xyzFile = Path.ChangeExtension(imageFile, "dat");
                    if (!File.Exists(imageFile) || !File.Exists(xyzFile)) continue;

                    IniData xyzData = fileIniDataParser.ReadFile(xyzFile);

                    SendAgentMessage("Triggered");

                    var deviceAttributes = new DeviceAttributes();

                    // Pixelsize is divided by 1000 and then multiplied by the projection factor
                    // when present: 40 with a factor of 1.1 gives 0.044. Without Pixelsize, the
                    // spacing keeps its default.
                    if (xyzData["imageinfo"].ContainsKey("Pixelsize"))
                    {
                        deviceAttributes.PixelSpacing = double.Parse(xyzData["imageinfo"]["Pixelsize"], CultureInfo.InvariantCulture) / 1000.0;
                        if (xyzData["imageinfo"].ContainsKey("Used_projection_factor"))
                            deviceAttributes.PixelSpacing *= double.Parse(xyzData["imageinfo"]["Used_projection_factor"], CultureInfo.InvariantCulture);
                    }
                    if (xyzData["imageinfo"].ContainsKey("ScannerSerial"))
                        deviceAttributes.SerialNumber = xyzData["imageinfo"]["ScannerSerial"];

                    Image img = Image.Load(imageFile);
                    // With the mirror setting on, the image is turned 180 degrees and flipped
                    // horizontally; otherwise it is only turned.
                    if (AgentSettings.VistaEasyMirror) img.Mutate((x) => { x.RotateFlip(RotateMode.Rotate180, FlipMode.Horizontal); });
                    else img.Mutate((x) => { x.Rotate(RotateMode.Rotate180); });
                    SendAgentMessage("ImageReady", deviceAttributes);
                    SendImageAndThumbnail(img, parameters.Category, parameters.Name);

                    // Delete the acquired image
                    File.Delete(imageFile);

                    // Delete the log file if it's there
                    string logFile = Path.ChangeExtension(imageFile, "txt");
                    if (File.Exists(logFile)) File.Delete(logFile);

                    // Delete the xyz file
                    File.Delete(xyzFile);
                }

                // Event 5 or 6 ends the loop. The check runs after any image handling for that
                // same section.
                if (curEventID == 5 || curEventID == 6)
                    break;

                expectedStatusIndex++;
            }
            // Runs after the loop ends for any reason, removing this job's status file after a
            // short pause.
            Thread.Sleep(100);
            File.Delete(jobStatusFile);

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void AcquireKavo(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The library is loaded from the configured path only after the install check passes.
            if (!NciWrapper.IsNciInstalled())
                throw new Exception("IAM driver is not installed or is out of date.");

            NciWrapper.LoadLibrary(AgentSettings.NciLibraryPath);

            string acqDir = Path.Combine(Path.GetTempPath(), "KavoImageTemp");
            string volumeDir = Path.Combine(Path.GetTempPath(), "KavoVolumeTemp");
            // Both temp folders are deleted and recreated so that files left from an earlier run
            // are not taken as new images.
            if (Directory.Exists(acqDir)) Directory.Delete(acqDir, true);
            Directory.CreateDirectory(acqDir);
            if (Directory.Exists(volumeDir)) Directory.Delete(volumeDir, true);
            Directory.CreateDirectory(volumeDir);

            int open = NciWrapper.Open(parameters, acqDir, volumeDir);
            // Any nonzero result from Open aborts the run, and the code is included in the
            // message.
            if (open != 0) throw new Exception($"An error occurred opening NCI! Code: {open}");
            NciWrapper.Show();

            SendAgentMessage("Initialized");
            SendAgentMessage("Armed");
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(100);

                // Check if the image file exists and is accessible
                string tiffFile = Directory.GetFiles(acqDir).FirstOrDefault((i) => { return Path.GetExtension(i).ToLower() == ".tif"; });
                // The first file whose lowercased extension is .tif is taken, so A.TIF matches but
                // .tiff files do not. A locked file is skipped until its writer releases it.
                if (string.IsNullOrEmpty(tiffFile) || Utility.IsFileLocked(tiffFile)) continue;

                SendAgentMessage("Triggered");

                // IsTiffFile decides between the helper's TIFF loader and ImageSharp's general
                // loader.
                Image img = BitmapHelper.IsTiffFile(tiffFile) ? BitmapHelper.LoadTiffFromFile(tiffFile) : Image.Load(tiffFile);

                SendAgentMessage("ImageReady", new DeviceAttributes());

                // The TIFF is deleted after sending so the next pass picks up the next file rather
                // than resending this one.
                SendImageAndThumbnail(img, parameters.Category, parameters.Name);

                // Delete the acquired image
                File.Delete(tiffFile);

                // Only grab one image
                if (parameters.IsSingleAcquisition) break;
            }
            // The library is closed and both temp folders removed whether the loop ended by break
            // or cancellation.
            NciWrapper.Close();

            if (Directory.Exists(acqDir)) Directory.Delete(acqDir, true);
            if (Directory.Exists(volumeDir)) Directory.Delete(volumeDir, true);

            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
