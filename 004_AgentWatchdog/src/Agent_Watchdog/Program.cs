/*
 * Entry point that sets up logging, deletes old watchdog logs, and then either asks a running
 * watchdog to exit or starts one. With the single argument "Exit", it finds the window titled
 * exactly "Agent Watchdog" and sends it ExitMessage. Otherwise it refuses to run under the SYSTEM
 * account, and it runs MainForm only when creating a named mutex sets its flag to true. Unhandled
 * exceptions are logged as fatal and end the application.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Acquisition_Agent.Win32;
using BitFactory.Logging;

namespace Agent_Watchdog
{
    public static class Program
    {
        /// <summary>
        /// Shared by all classes of the watchdog; Main adds a trace target and a rolling file under
        /// WatchdogSettings.AppDataPath.
        /// </summary>
        public static readonly CompositeLogger Logger = new CompositeLogger();

        /// <summary>
        /// MainForm.WndProc answers this message with Application.Exit. Because it differs from
        /// ActivateInstance's default WM_APP value, ActivateInstance sends it after restoring or
        /// activating the window.
        /// </summary>
        public const int ExitMessage = 0x8400; // WM_APP + 0x400

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The handlers are attached first so that errors during logger setup, such as a
            // failing AppDataPath, are also logged.
            Application.ApplicationExit += ApplicationApplicationExit;
            Application.ThreadException += ApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logger.AddLogger("TraceLogger", new TraceLogger());
            // The file name pattern matches the "Agent Watchdog_*.txt" filter used by the cleanup
            // below.
            Logger.AddLogger("RollingFileLogger",
                new RollingFileLogger(new RollingFileLogger.RollOverDateStrategy(
                    Path.Combine(WatchdogSettings.AppDataPath, "Agent Watchdog_{timestamp:yyyy_MM_dd}.txt")))
            );
            Logger.Application = "Agent Watchdog";
            Logger.LogInfo("Application start. Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            Logger.LogInfo($"Logging to: {WatchdogSettings.AppDataPath}");

            try
            {
                // Where is lazy, so the age checks and deletes all run inside this try. Files
                // created 180 or more days ago are removed, and the first failure stops the rest
                // and is logged.
                var oldLogFiles = Directory.GetFiles(WatchdogSettings.AppDataPath, "Agent Watchdog_*.txt")
                    .Where(logfilePath =>
                    {
                        var logFileLifespan = DateTime.Now - File.GetCreationTime(logfilePath);
                        return logFileLifespan.TotalDays >= 180;
                    });

                foreach (var oldLogFile in oldLogFiles)
                {
                    File.Delete(oldLogFile);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }

            // Any other argument list, including none, starts the watchdog normally.
            if (args.Length == 1 && args[0] == "Exit")
            {
                // EnumWindows also visits hidden top-level windows, so the hidden MainForm is
                // found by its exact caption.
                ActivateInstance.Activate("Agent Watchdog", ExitMessage, true);
            }
            else
            {
                // If the identity check fails, isSystem stays false and startup continues.
                var isSystem = false;
                try
                {
                    using (var currentIdentity = WindowsIdentity.GetCurrent())
                    {
                        isSystem = currentIdentity.IsSystem;
                    }

                    Logger.LogInfo(
                        isSystem
                            ? "Application was started under SYSTEM account. Application will exit."
                            : "Application was started under a non-SYSTEM account.");
                }
                catch (Exception e)
                {
                    Logger.LogError($"Error determining if current identity is system. Message: {e.Message}");
                }

                if (!isSystem)
                {
                    bool foundMutex;
                    // The mutex stays open while Application.Run blocks, so it is held for the
                    // watchdog's whole lifetime; when the flag is false, Main returns without
                    // showing a form.
                    using (Kernel32.CreateMutex("Agent Watchdog Mutex", out foundMutex))
                    {
                        if (foundMutex)
                        {
                            Application.Run(new MainForm());
                        }
                    }
                }
            }

            // The exception handlers are detached once the message loop has ended.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
            Application.ThreadException -= ApplicationThreadException;
        }

        private static void ApplicationApplicationExit(object sender, EventArgs e)
        {
            Logger.LogInfo("Application exit.");
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be something other than an Exception, which is not logged; the
            // application exits either way.
            if (e.ExceptionObject is Exception)
            {
                Logger.LogFatal((Exception)e.ExceptionObject);
            }

            Application.Exit();
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.LogFatal(e.Exception);

            Application.Exit();
        }
    }
}
