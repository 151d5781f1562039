/*
 * Starts the agent. It hooks the exit and crash handlers, sets up trace logging and file logging,
 * and then either passes ExitMessage to the running agent or, when it gets the named mutex, runs
 * the tray form until its message loop ends. After that it detaches the handlers it attached.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Acquisition_Agent.Win32;
using BitFactory.Logging;
using Microsoft.Win32;

namespace Acquisition_Agent
{
    public static class Program
    {
        public static readonly CompositeLogger Logger = new CompositeLogger();

        /// <summary>
        /// 0x8000 plus 0x400, the private window message on which MainForm exits.
        /// </summary>
        public const int ExitMessage = 0x8400;

        /// <summary>
        /// The tray form; behaviors show their dialogs on its thread.
        /// </summary>
        public static MainForm MainForm { get; private set; }

        /// <summary>
        /// "Exit" closes the running agent; "Secure" serves wss:// with AcquisitionAgent.pfx;
        /// otherwise one instance (by the mutex the watchdog watches) serves ws://.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The handlers are hooked first, so that an exception from any later step is logged if
            // possible and then closes the application.
            Application.ApplicationExit += ApplicationApplicationExit;
            Application.ThreadException += ApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logger.AddLogger("TraceLogger", new TraceLogger());
            // The {timestamp:yyyy_MM_dd} pattern names each log file by its day.
            Logger.AddLogger("RollingFileLogger",
                new RollingFileLogger(new RollingFileLogger.RollOverDateStrategy(
                    Path.Combine(AgentSettings.AppDataPath, "Acquisition Agent_{timestamp:yyyy_MM_dd}.txt"))));
            Logger.Application = "Acquisition Agent";
            Logger.LogInfo("Application start. Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            Logger.LogInfo($"Logging to: {AgentSettings.AppDataPath}");

            // Only a single argument that is exactly "Exit" takes this path. "Exit" given together
            // with other arguments, or in other letter case, starts the agent normally.
            if (args.Length == 1 && args[0] == "Exit")
            {
                // Receives the name and ExitMessage, and this process opens no form and goes
                // straight on to detach its handlers and end.
                ActivateInstance.Activate("Acquisition Agent", ExitMessage, true);
            }
            else
            {
                // Unlike "Exit", "Secure" is matched in any letter case and at any position among
                // the arguments.
                var secure = args.Any(arg => string.Equals(arg, "Secure", StringComparison.OrdinalIgnoreCase));
                bool ownsMutex;
                // The mutex handle stays open until Application.Run returns, so a second start
                // during that time gets ownsMutex false.
                using (Kernel32.CreateMutex("Acquisition Agent Mutex", out ownsMutex))
                {
                    if (ownsMutex)
                    {
                        // MainForm is set before the SessionSwitch handler is attached, so the
                        // handler never sees it null.
                        MainForm = new MainForm(secure);
                        // A console session switch hands port 8844 to the agent of the active
                        // session.
                        SystemEvents.SessionSwitch += SystemEventsSessionSwitch;
                        Application.Run(MainForm);
                        // SystemEvents is static, so without this detach the handler would stay
                        // attached after the form has closed.
                        SystemEvents.SessionSwitch -= SystemEventsSessionSwitch;
                    }
                    else
                    {
                        // A second instance only logs this line and ends, and the running agent is
                        // left as it is.
                        Logger.LogInfo("Another Acquisition Agent is running. Application will exit.");
                    }
                }
            }

            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
            Application.ThreadException -= ApplicationThreadException;
        }

        private static void SystemEventsSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            MainForm.UpdateWebSocketServer();
        }

        private static void ApplicationApplicationExit(object sender, EventArgs e)
        {
            Logger.LogInfo("Application exit.");
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, and in that case nothing is logged before
            // the exit.
            if (e.ExceptionObject is Exception exception)
            {
                Logger.LogFatal(exception);
            }

            Application.Exit();
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Exceptions on the UI thread are logged as fatal and close the application instead of
            // letting it carry on.
            Logger.LogFatal(e.Exception);

            Application.Exit();
        }
    }
}
