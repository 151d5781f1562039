/*
 * Discovers TWAIN sources and acquires images from them by running the TwainNative.exe helper and
 * exchanging data with it through files in the temp folder. GetTwainSources runs the helper with
 * "Enumerate", reads the list it writes to TwainSources.txt, and caches that list in
 * AgentSettings.TwainLastSourceList as a fallback. AcquireTwain starts the helper with a mode
 * string, polls for TwainNative*.dat files, decodes each one as a DIB, orients it, and sends
 * status messages, the image and a thumbnail. Orientation and pixel spacing come from INI sections
 * named after the category. GetRotateFlip also migrates a legacy section and writes missing
 * defaults back into AgentSettings.IniData.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Acquisition_Agent.Models;
using Agent.Common;
using Agent.Common.Models;
using IniParser.Model;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Acquisition behavior for TWAIN devices; the actual scanning happens in the helper process,
    /// and this class only launches it, watches its output files and forwards the results.
    /// </summary>
    public class TwainBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// INI section whose keys are trimmed source names and whose values are comma-separated
        /// category lists that replace the default four categories for that source.
        /// </summary>
        public const string CategorySection = @"Twain Categories";

        /// <summary>
        /// Returns one device per non-empty source line. It throws only if the helper cannot be
        /// started; timeouts and read failures fall back to the cached list.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<AgentDevice> GetTwainSources()
        {
            Program.Logger.LogInfo(@"Enumerating TWAIN Sources.");
            const string twainSourcesFileName = @"TwainSources.txt";
            // Any stale file is deleted first so that a list from an earlier run is not read as
            // fresh output; a failed delete is only logged.
            var twainSourcesFilePath = Path.Combine(Path.GetTempPath(), twainSourcesFileName);

            try
            {
                if (File.Exists(twainSourcesFilePath))
                    File.Delete(twainSourcesFilePath);
            }
            catch (Exception exception)
            {
                Program.Logger.LogWarning($@"An error occurred while trying to delete the twain sources file. Message: {exception.Message}");
            }

            var twainNativeProcess = Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, @"TwainNative.exe"), @"Enumerate");

            if (twainNativeProcess is null)
                throw new Exception(@"Could not start the Twain Native process.");

            // Polls every 250 ms on the calling thread for at most 15 seconds, so this method can
            // block the caller for up to about 30 seconds in total.
            var start = DateTime.Now;
            do
            {
                Thread.Sleep(250);
            } while (!twainNativeProcess.HasExited && DateTime.Now - start < TimeSpan.FromMilliseconds(15000));

            var killed = false;

            // A killed helper may have left a partial or empty file, so reading is skipped and the
            // stored list is used instead.
            if (!twainNativeProcess.HasExited)
            {
                Program.Logger.LogWarning(@"The Twain Native process did not exit before time out. Killing TWAIN process.");
                twainNativeProcess.Kill();
                killed = true;
            }

            var read = false;
            var twainSourceLines = Array.Empty<string>();

            if (!killed)
            {
                // Second 15 second window, this time waiting for the helper's file lock to clear;
                // a read exception exits the loop with read still false.
                var readStart = DateTime.Now;
                do
                {
                    Thread.Sleep(250);

                    if (!Utility.IsFileLocked(twainSourcesFilePath))
                    {
                        try
                        {
                            twainSourceLines = File.ReadAllLines(twainSourcesFilePath, System.Text.Encoding.Default);
                        }
                        catch (Exception exception)
                        {
                            Program.Logger.LogWarning($@"An error occurred while trying to read twain sources. Message: {exception.Message}");
                            break;
                        }

                        // The cache is stored as a tab-joined string and is written only when it
                        // changes. For example, lines "A" and "B" are stored as "A\tB".
                        if (string.Join("\t", twainSourceLines) != AgentSettings.TwainLastSourceList)
                        {
                            Program.Logger.LogInfo(@"Saving twain source list.");
                            AgentSettings.TwainLastSourceList = string.Join("\t", twainSourceLines);
                        }

                        read = true;
                    }
                } while (!read && DateTime.Now - readStart < TimeSpan.FromMilliseconds(15000));
            }

            if (!read)
            {
                Program.Logger.LogInfo(@"Could not read twain sources file. Using stored source list.");
                // Empty segments are dropped, so an empty cached value yields zero devices instead
                // of one device with an empty name.
                twainSourceLines = AgentSettings.TwainLastSourceList.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Removes blank lines, such as a trailing empty line, from the file so they do not
            // become devices.
            twainSourceLines = twainSourceLines.Where(s => !string.IsNullOrEmpty(s)).ToArray();

            var devices = new AgentDevice[twainSourceLines.Length];
            for (var i = 0; i < twainSourceLines.Length; i++)
            {
                devices[i] = new AgentDevice
                {
                    Name = twainSourceLines[i],
                    Endpoint = "/Twain",
                    Categories = new[] { "Panoramic", "Cephalometric", "DigitalSensor", "IntraoralCamera" }
                };

                // Only the lookup key is trimmed; Name keeps the raw line. Category entries are
                // not trimmed, so "Panoramic, DigitalSensor" yields " DigitalSensor" with a
                // leading space.
                var name = devices[i].Name.Trim();
                if (AgentSettings.IniData.Sections.ContainsSection(CategorySection) && AgentSettings.IniData[CategorySection].ContainsKey(name))
                    devices[i].Categories = AgentSettings.IniData[CategorySection][name].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return devices;
        }

        /// <summary>
        /// The parameters argument is not used here; AcquireTwain receives the parameters and the
        /// cancellation token through its delegate signature.
        /// </summary>
        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            RunAcquisitionTask(AcquireTwain);
        }

        private void AcquireTwain(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Leftover dat files from an earlier run would otherwise be picked up as new
                // images, so a failed cleanup aborts the acquisition.
                var oldDatFiles = Directory.GetFiles(Path.GetTempPath(), @"TwainNative*.dat", SearchOption.TopDirectoryOnly);
                foreach (var oldDatFile in oldDatFiles)
                    File.Delete(oldDatFile);
            }
            catch (Exception exception)
            {
                throw new Exception(@"An error occurred attempting to clean up the twain dat files. Please restart and try again.", exception);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Mode letters are followed directly by the source name with no separator. For
            // example, buffered transfer, a single acquisition and "RVG Twain" give "BSRVG Twain".
            var twainNativeArguments = (AgentSettings.TwainUseBufferedTransfer ? @"B" : @"N")
                                       + (parameters.IsSingleAcquisition ? @"S" : @"M")
                                       + parameters.Name;

            Program.Logger.LogInfo($@"Starting TwainNative with command line: {twainNativeArguments}");
            var twainNativeProcess = Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, @"TwainNative.exe"), twainNativeArguments);

            if (twainNativeProcess is null)
                throw new Exception(@"Could not start the Twain Native process.");

            // Both states are reported as soon as the helper has started, before any image exists.
            SendAgentMessage(@"Initialized");
            SendAgentMessage(@"Armed");

            var imageReady = false;
            var processExited = false;

            do
            {
                Thread.Sleep(250);

                // Each pass rescans the temp folder. A file is skipped while the helper still
                // holds a lock on it and is retried on the next pass.
                var datFiles = Directory.GetFiles(Path.GetTempPath(), @"TwainNative*.dat", SearchOption.TopDirectoryOnly);
                foreach (var datFile in datFiles)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    if (Utility.IsFileLocked(datFile))
                        continue;

                    SendAgentMessage(@"Triggered");

                    byte[] dataBuffer;

                    try
                    {
                        dataBuffer = File.ReadAllBytes(datFile);
                    }
                    catch (Exception exception)
                    {
                        throw new Exception(@"An error occurred attempting to read the twain data file.", exception);
                    }

                    // DibToImage takes a pointer, so the bytes are copied into unmanaged memory;
                    // the finally block frees it on both success and failure.
                    var imageBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataBuffer.Length);

                    try
                    {
                        System.Runtime.InteropServices.Marshal.Copy(dataBuffer, 0, imageBuffer, dataBuffer.Length);
                        var image = Win32.BitmapInfoHeader.DibToImage(imageBuffer);

                        // Buffered-transfer data is flipped vertically before any configured
                        // rotation is applied.
                        if (AgentSettings.TwainUseBufferedTransfer)
                            image.Mutate(x => x.Flip(FlipMode.Vertical));

                        var rotateFlip = GetRotateFlip(parameters.Category, parameters.Name);
                        Program.Logger.LogInfo($@"Applying RotateFlipType: {rotateFlip}");

                        // Each transform case applies its change and then jumps to
                        // RotateNoneFlipNone, which holds the shared send-and-delete steps. Alias
                        // names in RotateFlipType share these eight values; for example,
                        // RotateNoneFlipY equals Rotate180FlipX, and Rotate180FlipXY equals
                        // RotateNoneFlipNone.
                        switch (rotateFlip)
                        {
                            case System.Drawing.RotateFlipType.Rotate90FlipNone:
                                image.Mutate(x => x.Rotate(RotateMode.Rotate90));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.Rotate180FlipNone:
                                image.Mutate(x => x.Rotate(RotateMode.Rotate180));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.Rotate270FlipNone:
                                image.Mutate(x => x.Rotate(RotateMode.Rotate270));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.RotateNoneFlipX:
                                image.Mutate(x => x.Flip(FlipMode.Horizontal));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.Rotate90FlipX:
                                image.Mutate(x => x.RotateFlip(RotateMode.Rotate90, FlipMode.Horizontal));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.Rotate180FlipX:
                                image.Mutate(x => x.RotateFlip(RotateMode.Rotate180, FlipMode.Horizontal));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.Rotate270FlipX:
                                image.Mutate(x => x.RotateFlip(RotateMode.Rotate270, FlipMode.Horizontal));
                                goto case System.Drawing.RotateFlipType.RotateNoneFlipNone;
                            case System.Drawing.RotateFlipType.RotateNoneFlipNone:
                                // PixelSpacing is set only when a valid value is configured for
                                // this category and source.
                                var twainDeviceAttributes = new TwainDeviceAttributes { SourceName = parameters.Name };
                                if (TryGetPixelSpacing(parameters.Category, parameters.Name, out var pixelSpacing))
                                    twainDeviceAttributes.PixelSpacing = pixelSpacing;

                                SendAgentMessage(@"ImageReady", twainDeviceAttributes);
                                SendImageAndThumbnail(image, parameters.Category, parameters.Name);
                                imageReady = true;
                                // Deleting the file only after a successful send keeps the next
                                // poll from processing the same image again.
                                File.Delete(datFile);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception exception)
                    {
                        // On any failure in conversion or sending, the raw bytes are saved under
                        // the user app-data folder for diagnosis, and the error is rethrown. The
                        // finally block still frees the buffer.
                        var datErrorFileName = $@"Twain crash {DateTime.Now.ToString(@"yyyy-MM-dd hh_mm_ss", System.Globalization.CultureInfo.InvariantCulture)}.dat";
                        var datErrorFilePath = Path.Combine(System.Windows.Forms.Application.UserAppDataPath, datErrorFileName);

                        Program.Logger.LogError($@"Twain crash detected. Outputting data to: {datErrorFilePath}");
                        Program.Logger.LogError($@"Twain source: {parameters.Name} Buffered: {AgentSettings.TwainUseBufferedTransfer}");
                        File.WriteAllBytes(datErrorFilePath, dataBuffer);

                        throw new Exception(@"An error occurred during twain dat conversion.", exception);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(imageBuffer);
                    }

                    // In single mode, only the first unlocked file of this pass is handled.
                    if (parameters.IsSingleAcquisition)
                        break;
                }

                if (parameters.IsSingleAcquisition && imageReady)
                    break;

                datFiles = Directory.GetFiles(Path.GetTempPath(), @"TwainNative*.dat", SearchOption.TopDirectoryOnly);

                // The loop ends only when the helper has exited and no dat files remain, so files
                // written just before the exit are still processed.
                processExited = twainNativeProcess.HasExited && datFiles.Length == 0;
            } while (!processExited && !cancellationToken.IsCancellationRequested);

            // Exit code 1 counts as success and any other code throws. A successful exit with no
            // image cancels the task instead of failing it.
            if (twainNativeProcess.HasExited)
            {
                if (twainNativeProcess.ExitCode != 1)
                    throw new Exception($@"A Twain error occurred. Exit code: {twainNativeProcess.ExitCode}");

                if (!imageReady)
                    CancelAcquisitionTask();
            }
            else
            {
                // The helper is still running, for example after a single image or a cancellation.
                // Its dialog window (class #32770) is first asked to close, then killed if it has
                // not exited within 5 seconds.
                var hwnd = Win32.User32.FindWindow(@"#32770", @"TwainNative");
                Win32.User32.SendMessage(hwnd, Win32.User32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                twainNativeProcess.WaitForExit(5000);

                if (!twainNativeProcess.HasExited)
                {
                    Program.Logger.LogWarning(@"Killing TWAIN process.");
                    twainNativeProcess.Kill();
                }
            }

            // Cancellation is raised only after the helper has been shut down, so the helper is
            // not left running.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Any legacy "{category}Twain" section is copied key by key into
        /// "{category}TwainRotation", overwriting existing keys, and then removed. The value is
        /// then read, or the default is written back if the key is missing. For example, category
        /// "DigitalSensor" with source "RVG Twain" uses section DigitalSensorTwainRotation and,
        /// when unset, stores "Rotate180FlipNone".
        /// </summary>
        private System.Drawing.RotateFlipType GetRotateFlip(string category, string name)
        {
            var oldCategory = $@"{category}Twain";
            var newCategory = $@"{category}TwainRotation";

            if (AgentSettings.IniData.Sections.ContainsSection(oldCategory))
            {
                Program.Logger.LogInfo($@"Copying settings section: {oldCategory} to section: {newCategory}");
                if (!AgentSettings.IniData.Sections.ContainsSection(newCategory))
                    AgentSettings.IniData.Sections.AddSection(newCategory);

                foreach (var keyData in AgentSettings.IniData[oldCategory])
                {
                    if (!AgentSettings.IniData[newCategory].ContainsKey(keyData.KeyName))
                        AgentSettings.IniData[newCategory].AddKey(keyData.KeyName);

                    AgentSettings.IniData[newCategory][keyData.KeyName] = AgentSettings.IniData[oldCategory][keyData.KeyName];
                }

                AgentSettings.IniData.Sections.RemoveSection(oldCategory);
            }

            var rotateFlip = GetDefaultRotateFlip(newCategory, name);

            Program.Logger.LogInfo($@"Reading Section: {newCategory} Key: {name} for RotateFlipType");
            if (AgentSettings.IniData.Sections.ContainsSection(newCategory) && AgentSettings.IniData[newCategory].ContainsKey(name))
            {
                // Enum.Parse accepts member names or numeric strings. Unrecognised text throws
                // here, and inside AcquireTwain that leads to the crash-dump path.
                rotateFlip = (System.Drawing.RotateFlipType) Enum.Parse(typeof(System.Drawing.RotateFlipType), AgentSettings.IniData[newCategory][name]);
            }
            else
            {
                Program.Logger.LogInfo($@"Writing default RotateFlipType: {rotateFlip} Section: {newCategory} Key: {name}");
                if (!AgentSettings.IniData.Sections.ContainsSection(newCategory))
                    AgentSettings.IniData.Sections.AddSection(newCategory);

                if (!AgentSettings.IniData[newCategory].ContainsKey(name))
                    AgentSettings.IniData[newCategory].AddKey(name);

                AgentSettings.IniData[newCategory][name] = rotateFlip.ToString();
            }

            return rotateFlip;
        }

        /// <summary>
        /// Only two source names in the DigitalSensor rotation section have non-identity defaults;
        /// every other section and key defaults to no rotation.
        /// </summary>
        private System.Drawing.RotateFlipType GetDefaultRotateFlip(string section, string key)
        {
            var rotateFlip = System.Drawing.RotateFlipType.RotateNoneFlipNone;

            if (section == @"DigitalSensorTwainRotation")
            {
                switch (key)
                {
                    case @"CDR Intra-oral X-Ray Acquisition":
                        rotateFlip = System.Drawing.RotateFlipType.Rotate90FlipNone;
                        break;
                    case @"RVG Twain":
                        rotateFlip = System.Drawing.RotateFlipType.Rotate180FlipNone;
                        break;
                }
            }

            return rotateFlip;
        }

        private bool TryGetPixelSpacing(string category, string key, out double pixelSpacing)
        {
            // Pixel spacing is read from "{category}TwainPixelSize" under the source name and
            // parsed with the current culture's number format. A missing or unparsable value
            // returns false, with pixelSpacing set to 0.
            var section = $@"{category}TwainPixelSize";

            pixelSpacing = 0;

            if (!AgentSettings.IniData.Sections.ContainsSection(section) || !AgentSettings.IniData[section].ContainsKey(key))
                return false;

            if (!double.TryParse(AgentSettings.IniData[section][key], out pixelSpacing))
                return false;

            return true;
        }
    }
}
