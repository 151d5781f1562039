// Missing part of SolriDor.Common, written from its callers in parts 002-023: the application's
// title, culture and data folders, its string table, and small helpers for the device XML files.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SolriDor.Common
{
    /// <summary>
    /// Application-wide settings and helpers shared by the SolriDor libraries and programs.
    /// </summary>
    public static class Rules
    {
        /// <summary>
        /// Environment variable that, when set, replaces the data folder
        /// (CommonApplicationData\Melravia) by the folder it names.
        /// </summary>
        public const string DataDirectoryVariable = "MELRAVIA_DATA";

        /// <summary>Caption of the message boxes.</summary>
        public static string ApplicationTitle
        {
            get { return "Melravia"; }
        }

        /// <summary>Culture of the library's messages and of the threads it starts.</summary>
        public static CultureInfo LibraryCulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>The data folder, ending with a directory separator.</summary>
        public static string MelraviaDirectory
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melravia");
                }

                return WithSeparator(root);
            }
        }

        /// <summary>Folder of the device configuration files, ending with a separator.</summary>
        public static string MelraviaDevicesDirectory
        {
            get { return WithSeparator(Path.Combine(MelraviaDirectory, "Devices")); }
        }

        /// <summary>Calibration folder of the 500 sensors, ending with a separator.</summary>
        public static string MelraviaSensors500Directory
        {
            get { return SensorsDirectory("500"); }
        }

        /// <summary>Calibration folder of the 600 sensors, ending with a separator.</summary>
        public static string MelraviaSensors600Directory
        {
            get { return SensorsDirectory("600"); }
        }

        /// <summary>Calibration folder of the 630 sensors, ending with a separator.</summary>
        public static string MelraviaSensors630Directory
        {
            get { return SensorsDirectory("630"); }
        }

        /// <summary>The text of a string table entry in LibraryCulture; null when the key is unknown.</summary>
        public static string GetString(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, LibraryCulture);
        }

        /// <summary>
        /// True when at least <paramref name="count"/> processes of that name run (the caller's own
        /// process counts, so 2 means "another copy is running").
        /// </summary>
        public static bool CheckProcess(string processName, int count)
        {
            // Mono's GetProcessesByName misses names with dots (SolriDor.Panoramic.Server), so
            // the names are compared here.
            int found = 0;
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (string.Equals(process.ProcessName, processName, StringComparison.OrdinalIgnoreCase) || RunsAssembly(process.Id, processName)) found++;
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
            }

            return found >= count;
        }

        /// <summary>
        /// Under Mono another process running a program shows as mono-sgen; its command line
        /// (Linux) names the program.
        /// </summary>
        private static bool RunsAssembly(int id, string processName)
        {
            string cmdline = Path.Combine("/proc", id.ToString(CultureInfo.InvariantCulture), "cmdline");
            if (Environment.OSVersion.Platform != PlatformID.Unix || !File.Exists(cmdline)) return false;
            try
            {
                string[] args = File.ReadAllText(cmdline).Split('\0');
                return args.Length > 1 && args[0].Contains("mono") && Array.Exists(args, a =>
                    string.Equals(Path.GetFileName(a), processName + ".exe", StringComparison.OrdinalIgnoreCase));
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static string SensorsDirectory(string product)
        {
            return WithSeparator(Path.Combine(MelraviaDirectory, "Sensors", product));
        }

        private static string WithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Message boxes that show above every other window, also from worker threads.
        /// </summary>
        public static class TopMostMessageBox
        {
            public static DialogResult Show(string message)
            {
                return Show(message, string.Empty, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title)
            {
                return Show(message, title, MessageBoxButtons.OK);
            }

            public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
            {
                // A hidden 1x1 topmost form outside the screen owns the box.
                using (Form topmostForm = new Form())
                {
                    topmostForm.Size = new System.Drawing.Size(1, 1);
                    topmostForm.StartPosition = FormStartPosition.Manual;
                    System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
                    topmostForm.Location = new System.Drawing.Point(rect.Right + 10, rect.Bottom + 10);
                    topmostForm.TopMost = true;
                    topmostForm.Show();
                    topmostForm.Focus();
                    topmostForm.BringToFront();
                    return MessageBox.Show(topmostForm, message, title, buttons);
                }
            }
        }

        /// <summary>
        /// Reading and writing the XML configuration files. A file name without a directory is a
        /// device name: its file is &lt;name&gt;.xml in MelraviaDevicesDirectory.
        /// </summary>
        public static class Utilities
        {
            /// <summary>The document in the file, or null when the file does not exist.</summary>
            public static XmlDocument LoadXmlFromFile(string fileName)
            {
                string path = ConfigurationPath(fileName);
                if (!File.Exists(path))
                {
                    return null;
                }

                XmlDocument document = XmlManager.CreateXmlDocument();
                document.Load(path);
                return document;
            }

            public static void SaveXmlToFile(XmlDocument document, string fileName)
            {
                document.Save(ConfigurationPath(fileName));
            }

            /// <summary>The /Configuration/Device/Attribute nodes of a device file.</summary>
            /// <exception cref="ArgumentOutOfRangeException">The file does not exist.</exception>
            public static XmlNodeList __GetXmlNodeList(string fileName)
            {
                XmlDocument document = LoadXmlFromFile(fileName);
                if (document == null)
                {
                    throw new ArgumentOutOfRangeException("fileName", "Unable to find XML description for the selected device.");
                }

                return document.SelectNodes("/Configuration/Device/Attribute");
            }

            /// <summary>
            /// Would decrypt an encrypted (.cfg) device file. The product hides that data from a
            /// reader, so this build has no decoder: it always throws, and callers skip .cfg files.
            /// </summary>
            /// <exception cref="NotSupportedException">Always.</exception>
            public static string DecryptPayload(string payload, string passPhrase)
            {
                throw new NotSupportedException("Encrypted device files (.cfg) are not supported; use a plain .xml device file.");
            }

            private static string ConfigurationPath(string fileName)
            {
                return Path.IsPathRooted(fileName) ? fileName : Path.Combine(MelraviaDevicesDirectory, fileName + ".xml");
            }
        }
    }
}
