/*
 * Keeps the watchdog's settings in an INI file beside the executable and supplies the folder used
 * for its logs. LoadIni replaces the in-memory IniData with the file's contents when the file
 * exists. The typed properties, each tagged with a section and a default, read and write that data
 * through SettingsUtility, and SaveIni writes it all back, so changes stay in memory until then.
 * MainForm loads the settings at construction and saves them on closing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Agent.Common;
using IniParser;
using IniParser.Model;

namespace Agent_Watchdog
{
    public static class WatchdogSettings
    {
        /// <summary>
        /// Stored beside the executable, so every user of this installation shares one settings
        /// file.
        /// </summary>
        public static readonly string GlobalSettingsPath = Path.Combine(Application.StartupPath, "Agent Watchdog.ini");
        private static string _appDataPath = string.Empty;
        /// <summary>
        /// Starts empty, so until LoadIni finds a file, every read works on empty data.
        /// </summary>
        private static IniData _iniData = new IniData();

        /// <summary>
        ///     Directory for storing application temporary data and log files
        /// </summary>
        /// <returns>internal data folder path</returns>
        public static string AppDataPath
        {
            get
            {
                // Computed once and cached; an empty string means the path has not been computed
                // yet.
                if (!string.IsNullOrEmpty(_appDataPath))
                {
                    return _appDataPath;
                }

                // UserAppDataPath ends in a version folder, so its parent is the per-product
                // folder, and a folder named after the watchdog's version is created under it.
                var agentWatchdogAppDataPath = Path.GetDirectoryName(Application.UserAppDataPath);
                if (string.IsNullOrEmpty(agentWatchdogAppDataPath))
                {
                    throw new Exception("Could not retrieve the UserAppDataPath.");
                }

                var agentWatchdogPath = Path.Combine(Application.StartupPath, "Agent Watchdog.exe");
                if (!File.Exists(agentWatchdogPath))
                {
                    throw new Exception("Agent Watchdog.exe does not exist.");
                }

                var assemblyName = AssemblyName.GetAssemblyName(agentWatchdogPath);
                var agentWatchdogVersion = assemblyName.Version.ToString();

                _appDataPath = Path.Combine(agentWatchdogAppDataPath, agentWatchdogVersion);

                // The existence check only skips a call for a folder that is already there.
                if (!Directory.Exists(_appDataPath))
                {
                    Directory.CreateDirectory(_appDataPath);
                }

                return _appDataPath;
            }
        }

        [SettingSection("General")]
        [SettingDefault("True")]
        public static bool WatchdogEnabled
        {
            get { return (bool) ReadPropertyValue("WatchdogEnabled"); }
            set { WritePropertyValue("WatchdogEnabled", value); }
        }

        [SettingSection("General")]
        [SettingDefault("5")]
        public static int WatchdogInterval
        {
            // Seconds between timer ticks in MainForm.
            get { return (int) ReadPropertyValue("WatchdogInterval"); }
            set { WritePropertyValue("WatchdogInterval", value); }
        }

        [SettingSection("General")]
        [SettingDefault("30")]
        public static int StartupDelay
        {
            // Seconds after startup during which MainForm's ticks do nothing.
            get { return (int) ReadPropertyValue("StartupDelay"); }
            set { WritePropertyValue("StartupDelay", value); }
        }

        [SettingSection("General")]
        [SettingDefault("5")]
        public static int AgentStartTries
        {
            // Number of start attempts per outage before MainForm stops trying and logs a single
            // error.
            get { return (int) ReadPropertyValue("AgentStartTries"); }
            set { WritePropertyValue("AgentStartTries", value); }
        }

        [SettingSection("General")]
        [SettingDefault("False")]
        public static bool RunAgentAsAdmin
        {
            // When true, MainForm starts the agent through the shell with the runas verb.
            get { return (bool) ReadPropertyValue("RunAgentAsAdmin"); }
            set { WritePropertyValue("RunAgentAsAdmin", value); }
        }

        public static void LoadIni()
        {
            // A missing file is not an error; the current data is kept, and SaveIni creates the
            // file later.
            if (!File.Exists(GlobalSettingsPath))
            {
                return;
            }

            var parser = new FileIniDataParser();
            // Replaces the whole IniData, so changes made in memory before this call are lost.
            _iniData = parser.ReadFile(GlobalSettingsPath, Encoding.Default);
        }

        public static void SaveIni()
        {
            var parser = new FileIniDataParser();
            // Writes every section held in memory, using the same encoding as LoadIni, and
            // overwrites the file.
            parser.WriteFile(GlobalSettingsPath, _iniData, Encoding.Default);
        }

        private static object ReadPropertyValue(string propertyName)
        {
            // The name passed must equal the property's name; each property getter and setter
            // passes its own name.
            return SettingsUtility.ReadPropertyValue(_iniData, propertyName, typeof(WatchdogSettings));
        }

        private static void WritePropertyValue(string propertyName, object value)
        {
            SettingsUtility.WritePropertyValue(_iniData, propertyName, typeof(WatchdogSettings), value);
        }
    }
}
