using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MelviFen
{
    /// <summary>
    /// The installer's file, shortcut, process and setting work. Windows folders come from
    /// GetFolderPath: with MELVIFEN_ROOT set (or off Windows, under ~/.melvifen) each one is a
    /// folder named after its Environment.SpecialFolder under that root. Shortcuts are .lnk files
    /// that hold their target path.
    /// </summary>
    public class InstallHelper
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private static IntPtr wow64Value = IntPtr.Zero;

        public static class Files
        {
            public static void CopyFile(string source, string destination)
            {
                File.Copy(LocalPath(source), LocalPath(destination), true);
            }

            public static void CreateDir(string path)
            {
                Directory.CreateDirectory(LocalPath(path));
            }

            public static void RemoveFile(string path)
            {
                if (File.Exists(LocalPath(path)))
                    File.Delete(LocalPath(path));
            }
        }

        #region TopMost MessageBox
        public static class TopMostMessageBox
        {
            public static System.Windows.Forms.DialogResult Show(string message)
            {
                return Show(message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK);
            }
            public static System.Windows.Forms.DialogResult Show(string message, string title)
            {
                return Show(message, title, System.Windows.Forms.MessageBoxButtons.OK);
            }
            /// <summary>
            /// Shows the message box owned by a hidden 1x1 topmost form, so that it appears above
            /// other windows. It can be called from a worker thread.
            /// </summary>
            public static System.Windows.Forms.DialogResult Show(string message, string title,
            System.Windows.Forms.MessageBoxButtons buttons)
            {
                System.Windows.Forms.Form topmostForm = new System.Windows.Forms.Form();
                // Make it as small as possible and move it far away from 
                // the user's sight
                topmostForm.Size = new System.Drawing.Size(1, 1);
                topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                System.Drawing.Rectangle rect =
                System.Windows.Forms.SystemInformation.VirtualScreen;
                topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10,
                  rect.Right + 10);
                topmostForm.TopMost = true;
                // Show the form to become the foreground process for a while
                topmostForm.Show();
                topmostForm.Focus();
                topmostForm.BringToFront();
                // The dialog now appears as a topmost window
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                    topmostForm, message, title, buttons);
                // Clean up the form
                topmostForm.Dispose();
                return result;
            }
        }
        #endregion

        /// <summary>
        /// The Windows folder, or its stand-in under MELVIFEN_ROOT, which is created when missing.
        /// </summary>
        public static string GetFolderPath(Environment.SpecialFolder folder)
        {
            string root = Environment.GetEnvironmentVariable("MELVIFEN_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                if (Path.DirectorySeparatorChar == '\\')
                    return Environment.GetFolderPath(folder);
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melvifen");
            }
            string path = Path.Combine(root, folder.ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The callers join paths with backslashes; this turns them into the local form.
        /// </summary>
        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A setting of the install media (appSettings in MelviFen.exe.config): Version,
        /// PIVersion, Type ("IO", "VP" or empty) and SDK ("true" or "false"). "" when missing.
        /// </summary>
        public static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }

        public static bool IsVetProVDX()
        {
            return GetConfigValue("Type") == "VP";
        }

        public static bool IsSDK()
        {
            return string.Equals(GetConfigValue("SDK"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when a program of that display name is registered for uninstall, machine-wide or
        /// for this user.
        /// </summary>
        public static bool CheckInstalledApp(string displayName)
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey uninstall = hive.OpenSubKey(UninstallKey))
                {
                    if (uninstall == null)
                        continue;
                    foreach (string name in uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey app = uninstall.OpenSubKey(name))
                        {
                            if (app != null && string.Equals(app.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when a running process's name starts with the given name (".exe" left off).
        /// </summary>
        public static bool CheckForRunningProcess(string processName)
        {
            if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                processName = processName.Substring(0, processName.Length - 4);
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.ProcessName.StartsWith(processName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                catch (InvalidOperationException)
                {
                    // The process has exited meanwhile.
                }
            }
            return false;
        }

        /// <summary>
        /// "XP", "Vista", "7", the version number of a later Windows, or the platform name off
        /// Windows.
        /// </summary>
        public static string getOSInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return os.Platform.ToString();
            if (os.Version.Major == 5 && os.Version.Minor >= 1)
                return "XP";
            if (os.Version.Major == 6 && os.Version.Minor == 0)
                return "Vista";
            if (os.Version.Major == 6 && os.Version.Minor == 1)
                return "7";
            return os.Version.Major + "." + os.Version.Minor;
        }

        /// <summary>
        /// The file of the named assembly where the loader finds it, or "" when it is not found.
        /// </summary>
        public static string QueryAssemblyInfo(string assemblyName)
        {
            try
            {
                return Assembly.ReflectionOnlyLoad(assemblyName).Location;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Copies the calibration files of a sensor model (source\model\*.ext, every file when
        /// ext is empty) into the model's Sensors folder and returns the serial number, which is
        /// the name of the first file. An empty source means the CalFiles folder of the install
        /// media (the current directory). Returns "" when there are none.
        /// </summary>
        public static string InstallCalFiles(string source, string model, string ext)
        {
            if (source == "")
                source = Path.Combine(Environment.CurrentDirectory, "CalFiles");
            string sourceDir = Path.Combine(source, model);
            if (!Directory.Exists(sourceDir))
                return "";
            string[] files = Directory.GetFiles(sourceDir, ext == "" ? "*" : "*." + ext);
            if (files.Length == 0)
                return "";
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            string destDir = Path.Combine(GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melravia", "Sensors", model);
            Directory.CreateDirectory(destDir);
            foreach (string file in files)
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            return Path.GetFileNameWithoutExtension(files[0]);
        }

        /// <summary>
        /// Installs the calibration files of every sensor model from the disks whose volume label
        /// is the given set name. True when any were installed.
        /// </summary>
        public static bool AddCalFiles(string calibrationSet)
        {
            bool added = false;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (!drive.IsReady || !string.Equals(drive.VolumeLabel, calibrationSet, StringComparison.OrdinalIgnoreCase))
                    continue;
                string root = drive.RootDirectory.FullName;
                added |= InstallCalFiles(root, "600", "") != "";
                added |= InstallCalFiles(root, "630", "raw") != "";
                added |= InstallCalFiles(root, "Pan", "dat") != "";
            }
            return added;
        }

        /// <summary>
        /// Writes the shortcut "name.lnk" in the folder; the file holds the target path.
        /// </summary>
        public static void CreateShortcutSHL(string targetPath, string shortcutName, string folder)
        {
            File.WriteAllText(Path.Combine(LocalPath(folder), shortcutName + ".lnk"), LocalPath(targetPath));
        }

        public static void DeleteDesktopShortcut(string shortcutName)
        {
            Files.RemoveFile(Path.Combine(GetFolderPath(Environment.SpecialFolder.Desktop), shortcutName + ".lnk"));
        }

        public static void DeleteStartupFolderShortcut(string shortcutName)
        {
            Files.RemoveFile(Path.Combine(GetFolderPath(Environment.SpecialFolder.Startup), shortcutName + ".lnk"));
        }

        /// <summary>
        /// Runs a program or batch file and waits for it to end. A program that cannot be started
        /// is reported on the error output and the install goes on.
        /// </summary>
        public static void ExecuteCommandSync(string command, string arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(LocalPath(command), arguments);
                startInfo.UseShellExecute = false;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not run " + command + ": " + e.Message);
            }
        }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Turns off WOW64 file system redirection for this thread (Windows only; elsewhere
        /// nothing is redirected).
        /// </summary>
        public static void DisableWow64Redirection()
        {
            if (Path.DirectorySeparatorChar == '\\')
                Wow64DisableWow64FsRedirection(out wow64Value);
        }

        public static void RevertWow64Redirection()
        {
            if (Path.DirectorySeparatorChar == '\\')
                Wow64RevertWow64FsRedirection(wow64Value);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);
    }
}
