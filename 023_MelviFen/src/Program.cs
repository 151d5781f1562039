/*
 * Entry point that either launches the MelviFen window or, when the first argument contains
 * "Uninstall", removes shortcuts and device XML files and exits without showing any window. No
 * other argument changes behaviour.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace MelviFen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Visual styles and text rendering are set here because both must happen before the
            // first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length > 0)
            {
                // Contains is a case-sensitive substring test, so "/Uninstall" matches but
                // "uninstall" does not.
                if (args[0].Contains("Uninstall"))
                {
                    String serverBinary = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Melravia\\SolriDor.Panoramic.Server.exe";
                    String StartupFolderFull = InstallHelper.GetFolderPath(Environment.SpecialFolder.Startup);
                    String DesktopFolderFull = InstallHelper.GetFolderPath(Environment.SpecialFolder.Desktop);
                    String StartupFolderShortcut = "Vantage Pan";

                    // Only the "Vantage Pan" shortcut is removed from both the Startup folder and
                    // the desktop. The two sample shortcuts are removed from the desktop only.
                    InstallHelper.DeleteStartupFolderShortcut(StartupFolderShortcut);
                    InstallHelper.DeleteDesktopShortcut(StartupFolderShortcut);
                    StartupFolderShortcut = "SolriDor .NET Sample";
                    InstallHelper.DeleteDesktopShortcut(StartupFolderShortcut);
                    StartupFolderShortcut = "SolriDor MFC Sample";
                    InstallHelper.DeleteDesktopShortcut(StartupFolderShortcut);

                    // The five device profiles live under the all-users application data folder,
                    // in Melravia\Devices.
                    InstallHelper.Files.RemoveFile(InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melravia\\Devices\\Vantage Pan.xml");
                    InstallHelper.Files.RemoveFile(InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melravia\\Devices\\VisionDX 500.xml");
                    InstallHelper.Files.RemoveFile(InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melravia\\Devices\\VisionDX 600.xml");
                    InstallHelper.Files.RemoveFile(InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melravia\\Devices\\ClearVision.xml");
                    InstallHelper.Files.RemoveFile(InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melravia\\Devices\\VetPro VDX.xml");
                }
                else
                {
                    // A first argument without "Uninstall" still launches the window, the same as
                    // starting with no arguments.
                    Application.Run(new MelviFen());
                }
            }
            else
            {
                Application.Run(new MelviFen());
            }
        }
    }
}
