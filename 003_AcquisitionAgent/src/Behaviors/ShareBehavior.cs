/*
 * Publishes a fixed list of share targets for 3D volumes and, when a share request arrives, hands
 * it to the handler whose case matches the request's target name. Most handlers find an executable
 * path in the local-machine registry or in agent settings, start that program with the volume
 * path, send "ImageShared" once it starts, and then block until it exits. One handler first
 * fetches a token over HTTP and writes an import folder and INI file. Another writes a one-line
 * input file. The download handler moves the volume into a folder and opens it. Registry lookup
 * and process launch failures are rethrown wrapped in an exception that names the step that
 * failed.
 */
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using Agent.Common.Models.Dto;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using GalneZo.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Implements the two overrides from ShareBehaviorBase: SendDeviceList advertises the targets,
    /// and ShareImage serves them. The Name strings in both places must match exactly, or a request
    /// goes to the default case.
    /// </summary>
    public class ShareBehavior : ShareBehaviorBase
    {
        /// <summary>
        /// Every entry uses the same "/Share" endpoint and lists only the ThreeDeeVolume category,
        /// so a request is told apart from the others only by its Name. That Name is what
        /// ShareImage switches on.
        /// </summary>
        protected override void SendDeviceList()
        {
            var devices = new[]
            {
                new ShareDevice
                {
                    Name = "SICAT Suite",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "BlueSky Bio",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "Anatomage Invivo",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "QuickVision 3D",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "Nemotec",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "3DIEMME",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                },
                new ShareDevice
                {
                    Name = "Download",
                    Endpoint = "/Share",
                    Categories = new[]
                    {
                        nameof(ImageCategory.ThreeDeeVolume)
                    }
                }
            };

            // The seven entries are sent as one "ListDevices" message. Adding a target means
            // adding an entry here and a matching case in ShareImage.
            SendAgentMessage("ListDevices", devices);
        }

        /// <summary>
        /// The switch compares names by ordinal, case-sensitive string equality. An unknown name is
        /// reported through Error and is not thrown, so the caller sees no exception for it.
        /// </summary>
        protected override void ShareImage(ShareImage shareImage)
        {
            switch (shareImage.Name)
            {
                case "SICAT Suite":
                    ShareSicatImage(shareImage);
                    break;

                case "BlueSky Bio":
                    ShareBlueskyImage(shareImage);
                    break;

                case "Anatomage Invivo":
                    ShareAnatomageImage(shareImage);
                    break;

                case "QuickVision 3D":
                    ShareQuickVision3DImage(shareImage);
                    break;

                case "Nemotec":
                    ShareNemotecImage(shareImage);
                    break;

                case "3DIEMME":
                    Share3DIEMMEImage(shareImage);
                    break;

                case "Download":
                    DownloadImage(shareImage);
                    break;

                default:
                    Error($"Unknown device name: {shareImage.Name} in {BehaviorName} {nameof(ShareImage)}.");
                    break;

            }
        }

        /// <summary>
        /// Opens the 64-bit registry view on a 64-bit OS so a 32-bit agent still reads the native
        /// hive. A missing key or an empty InstallationPath throws. The catch below wraps that
        /// error, and any non-string value that fails the cast, into one lookup error.
        /// </summary>
        private void ShareSicatImage(ShareImage shareImage)
        {
            // Fetch SICAT path
            string sicatPath;
            try
            {
                using (var parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                           Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (var sicatSettingsKey = parentKey.OpenSubKey(
                           @"SOFTWARE\SICAT\SICAT Suite\Installer\Settings"))
                {
                    if (sicatSettingsKey == null)
                    {
                        throw new Exception($"SICAT Setting key was not found.");
                    }

                    // GetValue returns string.Empty when the value is absent, so the IsNullOrEmpty
                    // check covers both a missing value and an empty one.
                    var installationPath = (string)sicatSettingsKey.GetValue("InstallationPath", string.Empty);
                    if (string.IsNullOrEmpty(installationPath))
                    {
                        throw new Exception($"SICAT InstallationPath was not retrieved.");
                    }

                    sicatPath = Path.Combine(installationPath, "SICATSuite.exe");
                }
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while retrieving the SICAT Suite path.", exception);
            }
            
            Process process = null;
            try
            {
                // Only the first volume path is passed, after the "-input" flag. An empty
                // VolumePaths array throws IndexOutOfRangeException, which the catch wraps.
                process = Process.Start(sicatPath, $"-input {QuoteArgument(shareImage.VolumePaths[0])}");
                if (process == null)
                {
                    throw new Exception($"SICAT process could not be started.");
                }

                // "ImageShared" is sent as soon as the process exists, not after it closes.
                // WaitForExit then blocks this thread for as long as the user keeps the program
                // open.
                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                // This wrapper also covers exceptions thrown by SendAgentMessage and WaitForExit,
                // not just by the start call.
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                // Disposal sits in finally so the Process handle is released on both success and
                // failure. The variable is null if Start threw.
                process?.Dispose();
            }
        }

        /// <summary>
        /// Follows the same lookup-then-launch pattern as the previous handler. It uses a different
        /// subkey and the value name "InstallPath", and it passes the quoted first volume path with
        /// no flag.
        /// </summary>
        private void ShareBlueskyImage(ShareImage shareImage)
        {
            string bluePath;
            try
            {
                using (var parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                           Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (var sicatSettingsKey = parentKey.OpenSubKey(
                           @"SOFTWARE\Blue Sky Bio\Blue Sky Plan 4\Settings"))
                {
                    if (sicatSettingsKey == null)
                    {
                        throw new Exception($"Blue Sky Setting key was not found.");
                    }

                    var installationPath = (string)sicatSettingsKey.GetValue("InstallPath", string.Empty);
                    if (string.IsNullOrEmpty(installationPath))
                    {
                        throw new Exception($"Blue Sky InstallPath was not retrieved.");
                    }

                    bluePath = Path.Combine(installationPath, "BlueSkyPlan.exe");
                }
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while retrieving the Blue Sky Plan path.", exception);
            }

            Process process = null;
            try
            {
                process = Process.Start(bluePath, QuoteArgument(shareImage.VolumePaths[0]));
                if (process == null)
                {
                    throw new Exception($"Blue Sky process could not be started.");
                }

                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                process?.Dispose();
            }
        }

        /// <summary>
        /// Tries the first subkey and falls back to the second when it is absent. Both branches try
        /// the same two subkeys in the same order. The registry view is already fixed by
        /// OpenBaseKey above.
        /// </summary>
        private void ShareAnatomageImage(ShareImage shareImage)
        {
            string anatomagePath;
            try
            {
                using (var parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                           Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                {
                    RegistryKey anatomageSettingsKey;

                    if (Environment.Is64BitOperatingSystem)
                    {
                        anatomageSettingsKey = parentKey.OpenSubKey(
                            @"SOFTWARE\Anatomage\Invivo");

                        // Anatomage product was renamed
                        if (anatomageSettingsKey == null)
                        {
                            anatomageSettingsKey = parentKey.OpenSubKey(
                                @"SOFTWARE\Anatomage\InVivoDental");
                        }
                    }
                    else
                    {
                        anatomageSettingsKey = parentKey.OpenSubKey(
                            @"SOFTWARE\Anatomage\Invivo");

                        // Anatomage product renamed
                        if (anatomageSettingsKey == null)
                        {
                            anatomageSettingsKey = parentKey.OpenSubKey(
                                @"SOFTWARE\Anatomage\InVivoDental");
                        }
                    }

                    if (anatomageSettingsKey == null)
                    {
                        throw new Exception($"Invivo Setting key was not found.");
                    }

                    // The value read here is "InstallLocation", and the executable name is
                    // appended to it.
                    var installationPath = (string)anatomageSettingsKey.GetValue("InstallLocation", string.Empty);
                    if (string.IsNullOrEmpty(installationPath))
                    {
                        throw new Exception($"Invivo InstallationPath was not retrieved.");
                    }

                    anatomagePath = Path.Combine(installationPath, "InVivoDental.exe");
                    // The settings key is opened outside a using block, so it is disposed
                    // explicitly once the path is built.
                    anatomageSettingsKey.Dispose();
                }
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while retrieving the Invivo path.", exception);
            }

            Process process = null;
            try
            {
                process = Process.Start(anatomagePath, QuoteArgument(shareImage.VolumePaths[0]));
                if (process == null)
                {
                    throw new Exception($"Invivo process could not be started.");
                }

                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                process?.Dispose();
            }
        }

        /// <summary>
        /// The path comes from the default (unnamed) value of a DefaultIcon key, not from an
        /// install-folder value. No file name is appended; the value itself names the executable.
        /// </summary>
        private void ShareQuickVision3DImage(ShareImage shareImage)
        {
            string qvPath;
            try
            {
                using (var parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                           Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (var qv3DSettingsKey = parentKey.OpenSubKey(
                           @"SOFTWARE\Classes\QuickVision 3D\DefaultIcon"))
                {
                    if (qv3DSettingsKey == null)
                    {
                        throw new Exception($"QuickVision 3D Setting key was not found.");
                    }

                    // An empty string as the value name reads the key's default value, and
                    // string.Empty is returned when it is unset.
                    qvPath = (string)qv3DSettingsKey.GetValue("", string.Empty);
                    // Keeps only the text before the first comma, which drops an icon index
                    // suffix. For example, "D:\Viewer\app.exe,0" becomes "D:\Viewer\app.exe". A
                    // value without a comma is kept whole.
                    qvPath = qvPath.Split(',')[0];
                    if (string.IsNullOrEmpty(qvPath))
                    {
                        throw new Exception($"QuickVision 3D InstallPath was not retrieved.");
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while retrieving the QuickVision 3D path.", exception);
            }

            Process process = null;
            try
            {
                process = Process.Start(qvPath, QuoteArgument(shareImage.VolumePaths[0]));
                if (process == null)
                {
                    throw new Exception($"QuickVision 3D process could not be started.");
                }

                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                process?.Dispose();
            }
        }

        /// <summary>
        /// Runs in three stages: request an auth token, stage the volume files and an INI file,
        /// then launch the studio program. Failures in the HTTP and file stages are not wrapped and
        /// reach the caller unchanged. Only the launch is wrapped.
        /// </summary>
        private void ShareNemotecImage(ShareImage shareImage)
        {
            string nmskey;
            // Builds the Basic credential by encoding "username:password" as ISO-8859-1 bytes and
            // then Base64. Characters outside that code page are not represented faithfully.
            var credencials = System.Convert.ToBase64String(
                System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(AgentSettings.NemoUsername + ":" + AgentSettings.NemoPassword));

            using (var client = new HttpClient())
            {
                // The headers are set on this client's defaults, so they apply to the single GET
                // below.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credencials);
                client.DefaultRequestHeaders.Add("CenterID", AgentSettings.NemoCenterId);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                using HttpResponseMessage response = client.GetAsync(AgentSettings.NemoAuthUrl).Result;

                // A non-2xx status throws HttpRequestException here. The token parsing that
                // follows never runs in that case.
                response.EnsureSuccessStatusCode(); // Lanza excepción si falla

                var responseContent = response.Content.ReadAsStringAsync().Result;

                // Using System.Text.Json
                using var doc = JsonDocument.Parse(responseContent);
                var rootElement = doc.RootElement;
                // GetProperty throws KeyNotFoundException if the JSON root has no "authHeader"
                // property. GetString throws if that property is neither a string nor null.
                rootElement = rootElement.GetProperty("authHeader");
                nmskey = rootElement.GetString();                             
            }

            // Generate temp path
            var importPath = Path.Combine(Path.GetTempPath(), "import_files");

            // The import folder is deleted recursively and rebuilt on each share, so files from an
            // earlier share never mix with this one.
            if (Directory.Exists(importPath))
            {
                Directory.Delete(importPath, true);
            }
            // Create directory structure
            Directory.CreateDirectory(importPath);
            // Creates the fixed sub-layout 3D/DICOM, 3D/MESH and IMAGES. Only 3D/DICOM receives
            // files here.
            Directory.CreateDirectory(Path.Combine(importPath, "3D", "DICOM"));
            Directory.CreateDirectory(Path.Combine(importPath, "3D", "MESH"));
            Directory.CreateDirectory(Path.Combine(importPath, "IMAGES"));

            // Copy the .dcm (volume) to the the temp path
            foreach (string filePath in shareImage.VolumePaths)
            {                
                // Files keep their own names. File.Copy without overwrite throws if two volume
                // paths share a file name.
                string fileName = Path.GetFileName(filePath);
                File.Copy(filePath, Path.Combine(importPath, "3D", "DICOM", fileName));
            }

            // Remove an existing nmsImport file (if exists) before the creation of a new one
            var iniFilePath = Path.Combine(AgentSettings.NemoStudioPath, "NMSTUDIO_IMPORT.INI");

            // The INI file lives in the configured studio folder, and any previous one is removed
            // before the new file is written.
            if (File.Exists(iniFilePath))
            {
                File.Delete(iniFilePath);
            }

            // nmsImport file content
            var parser = new FileIniDataParser();

            // Section and key names are written as given. Null patient fields are passed straight
            // to the INI model.
            IniParser.Model.IniData ini = new IniData();
            ini["Patient Personal Data"]["Code"] = shareImage.PreferredPatientId;
            ini["Patient Personal Data"]["FirstName"] = shareImage.FirstName;
            ini["Patient Personal Data"]["LastName"] = shareImage.LastName;
            // The birth date is stored as epoch milliseconds, converted by the
            // ToDateTimeFromEpochMilliseconds extension, and formatted month/day/year. In a .NET
            // custom format, "/" is the current culture's date separator. A missing date is
            // written as an empty string.
            ini["Patient Personal Data"]["BirthDate"] = shareImage.DateOfBirth.HasValue ? shareImage.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds().ToString("MM/dd/yyyy") : string.Empty;

            // Maps "Male" to SexCode "0" and "Female" to "1". Any other value, including null,
            // leaves the SexCode key out of the file.
            switch (shareImage.Gender)
            {
                case "Male":
                    ini["Patient Personal Data"]["SexCode"] = "0";
                    break;
                case "Female":
                    ini["Patient Personal Data"]["SexCode"] = "1";
                    break;
                default:
                    break;
            }
            // Points the import at the root staging folder, not at its 3D/DICOM subfolder.
            ini["Patient Data"]["Images_Path"] = importPath;


            // No BOM header added
            var utf8NoBom = new UTF8Encoding(false); // false = without BOM
            // Passing UTF8Encoding(false) writes the file without a byte-order mark. This pairs
            // with the "-utf8" switch given to the program below.
            parser.WriteFile(iniFilePath, ini, utf8NoBom);
            
            string nmsProcessPath = Path.Combine(AgentSettings.NemoStudioPath, "nemostudio.exe");
            // The token is placed unquoted and unescaped inside the quoted action URL as the auth
            // query value. QuoteArgument is not used here.
            string nmsProcessParams = @$"-utf8 -clear-web-cache -url ""action://importpatient?auth={nmskey}""";

            Process process = null;
            try
            {
                // The launch uses the same pattern as the other handlers: start, check for null,
                // send "ImageShared", wait for exit.
                process = Process.Start(nmsProcessPath, nmsProcessParams);
                if (process == null)
                {
                    throw new Exception($"NemoStudio process could not be started.");
                }

                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                process?.Dispose();
            }
        }

        private void Share3DIEMMEImage(ShareImage shareImage)
        {
            // An empty or null RealGUIDEPath setting falls back to the fixed default executable
            // path.
            string realGuidePath = !string.IsNullOrEmpty(AgentSettings.RealGUIDEPath) ? AgentSettings.RealGUIDEPath : @"C:\Program Files\RealGUIDE5\bin\RealGUIDE.exe";
            string inputFileName = Path.Combine(Path.GetTempPath(), "realGuideInput.txt");

            // Overwriting the inputFile with volume path.
            foreach (string filePath in shareImage.VolumePaths)
            {
                // WriteAllText overwrites on each pass, so the file ends up holding only the last
                // volume path. Backslashes become forward slashes, so "C:\Vol\scan.dcm" is written
                // as "C:/Vol/scan.dcm". With no paths, nothing is written here.
                File.WriteAllText(inputFileName, filePath.Replace("\\", "/"));
            }

            // The output folder is the temp folder itself, which the program receives as its
            // second argument.
            var outputFilesFolder = Path.GetTempPath();
            Process process = null;
            try
            {
                // Both paths are quoted by QuoteArgument. For example, a temp folder "C:\Temp\" is
                // passed as "C:\Temp\\" so its trailing backslash does not escape the closing
                // quote.
                process = Process.Start(realGuidePath, $"{QuoteArgument(inputFileName)} {QuoteArgument(outputFilesFolder)} -orderfiles");
                if (process == null)
                {
                    throw new Exception($"3DIEMME process could not be started.");
                }

                SendAgentMessage("ImageShared");
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                throw new Exception($"An error occurred while sharing the volume", exception);
            }
            finally
            {
                process?.Dispose();
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one moves files rather than launching a program, and it
        /// deletes the source volume. The destination is the configured folder if it exists,
        /// otherwise the user's Personal (Documents) folder.
        /// </summary>
        private void DownloadImage(ShareImage shareImage)
        {
            var downloadDirectory = Directory.Exists(AgentSettings.ThreeDeeVolumeDownloadDirectory)
                                        ? AgentSettings.ThreeDeeVolumeDownloadDirectory
                                        : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // An empty VolumeDirectory means the volume is a single file at VolumePaths[0]. Any
            // other value means a whole folder.
            if (string.IsNullOrEmpty(shareImage.VolumeDirectory))
            {
                // Goes here when the volume is only one file.
                var newPath = Path.Combine(downloadDirectory, Path.GetFileName(shareImage.VolumePaths[0]));

                if (File.Exists(newPath))
                {
                    // An existing file of the same name is deleted first, because File.Move throws
                    // when the target already exists.
                    File.Delete(newPath);
                }

                File.Move(shareImage.VolumePaths[0], newPath);
            }
            else
            {
                // Goes here when the volume is a folder of many files.
                downloadDirectory = Path.Combine(downloadDirectory, Path.GetFileNameWithoutExtension(shareImage.ImagePath));

                if (Directory.Exists(downloadDirectory))
                {
                    // Any existing folder with that name is removed recursively, so the result
                    // holds only this volume.
                    Directory.Delete(downloadDirectory, true);
                }

                // Compares the drive roots of the two full paths, case-insensitively.
                // Directory.Move only works within one volume, so a move across roots falls back
                // to copy-then-delete.
                if (string.Equals(Path.GetPathRoot(Path.GetFullPath(shareImage.VolumeDirectory)),
                                  Path.GetPathRoot(Path.GetFullPath(downloadDirectory)),
                                  StringComparison.OrdinalIgnoreCase))
                {
                    Directory.Move(shareImage.VolumeDirectory, downloadDirectory);
                }
                else
                {
                    CopyDirectory(shareImage.VolumeDirectory, downloadDirectory);
                    // The source is deleted only after the recursive copy returns. If any copy
                    // throws, the source is left in place.
                    Directory.Delete(shareImage.VolumeDirectory, true);
                }
            }

            try
            {
                // Opens the single-file destination's parent folder, or the new volume folder.
                // Failures are logged and swallowed because the files are already in place.
                Process.Start(downloadDirectory);
            }
            catch (Exception e)
            {
                Program.Logger.LogError($"Error launching download folder: {e.Message}");
                Program.Logger.LogError(e);
            }

            // "ImageShared" is sent whether or not the folder opened, and only after the move or
            // copy finished.
            SendAgentMessage("ImageShared");
        }

        /// <summary>
        /// Recreates the folder tree depth-first: this level's files first, then one recursive call
        /// per subfolder. File.Copy without overwrite throws on an existing file. DownloadImage
        /// clears the destination before calling this.
        /// </summary>
        private static void CopyDirectory(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            }

            foreach (var directory in Directory.GetDirectories(source))
            {
                CopyDirectory(directory, Path.Combine(destination, Path.GetFileName(directory)));
            }
        }

        /// <summary>
        /// Quotes one argument for the Windows command-line parsing convention. Backslashes are
        /// counted rather than copied at once, because their meaning depends on what follows them.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A run of n backslashes before a quote becomes 2n+1, which keeps the backslashes
                // literal and escapes the quote. Before any other character, they are copied
                // unchanged. For example, a"b becomes "a\"b".
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they are not read as escaping the closing quote.
            // For example, C:\Temp\ becomes "C:\Temp\\". An empty argument yields "".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
    }
}
