/*
 * Runs MelviFen's uninstall, install and registry check inside a throwaway folder under the system
 * temp path. The constructor points MELVIFEN_ROOT at a root inside it, and a test that installs
 * switches the current directory to its own media folder, from which Install reads. Dispose
 * restores the current directory and clears the variable before deleting the folder, so each test
 * starts from its own GUID-named tree.
 */
using System;
using System.IO;
using MelviFen;
using Microsoft.Win32;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// MelviFen (023): its jobs run against a sandbox root (MELVIFEN_ROOT) and a temporary
    /// install media folder (the current directory).
    /// </summary>
    public class MelviFenTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance, so repeated or parallel runs do not share files.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "MelviFenTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before any test changes it, since the install test moves into its media folder
        /// and Dispose must put it back.
        /// </summary>
        private readonly string savedDirectory = Environment.CurrentDirectory;
        private readonly string root;
        private readonly string devices;

        public MelviFenTests()
        {
            root = Path.Combine(temp, "root");
            // Where the tests expect MelviFen to keep device files beneath the sandbox root; both
            // file tests assert here.
            devices = Path.Combine(root, "CommonApplicationData", "Melravia", "Devices");
            Environment.SetEnvironmentVariable("MELVIFEN_ROOT", root);
        }

        public void Dispose()
        {
            // Restored before the tree is deleted, so the media folder is no longer the current
            // directory when it goes.
            Environment.CurrentDirectory = savedDirectory;
            Environment.SetEnvironmentVariable("MELVIFEN_ROOT", null);
            // The registry test writes no files, so the folder may not exist.
            if (Directory.Exists(temp))
                Directory.Delete(temp, true);
        }

        /// <summary>
        /// Creates any missing parent folders and writes a minimal configuration body, returning
        /// the path; for example, Touch(root, "Desktop", "X.lnk") yields root/Desktop/X.lnk.
        /// </summary>
        private static string Touch(params string[] parts)
        {
            string path = Path.Combine(parts);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<Configuration />");
            return path;
        }

        [Fact]
        public void UninstallRemovesTheNamedShortcutsAndDeviceFiles()
        {
            string[] named =
            {
                Touch(root, "Startup", "Vantage Pan.lnk"), Touch(root, "Desktop", "Vantage Pan.lnk"),
                Touch(root, "Desktop", "SolriDor .NET Sample.lnk"), Touch(root, "Desktop", "SolriDor MFC Sample.lnk"),
                Touch(devices, "Vantage Pan.xml"), Touch(devices, "VisionDX 500.xml"), Touch(devices, "VisionDX 600.xml"),
                Touch(devices, "ClearVision.xml"), Touch(devices, "VetPro VDX.xml"),
            };
            // A device file not among the named ones, which uninstall must leave in place.
            string other = Touch(devices, "My Sensor.xml");

            // Runs MelviFen's entry point with the single argument Uninstall, as a command line
            // would.
            typeof(ProductSelection).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "Uninstall" } });

            Assert.All(named, path => Assert.False(File.Exists(path), path));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void InstallCopiesTheSelectedDeviceFilesAndCalibration()
        {
            string media = Path.Combine(temp, "media");
            Touch(media, "ConfigFiles", "VisionDX 600.xml");
            Touch(media, "ConfigFiles", "VisionDX 500.xml");
            Touch(media, "CalFiles", "600", "SN0600123.cal");
            // Install takes its ConfigFiles and CalFiles from the current directory, so the test
            // moves into the media folder.
            Environment.CurrentDirectory = media;

            using (ProductSelection selection = new ProductSelection(null, "Install"))
            {
                // Only VisionDX 600 is selected, so the 500 device file in the media must not be
                // copied.
                selection.SelectVisionDx600(InstallHelper.InstallCalFiles("", "600", ""));
                Assert.True(selection.IsVisionDx600Selected);
                selection.Install();
            }

            Assert.True(File.Exists(Path.Combine(devices, "VisionDX 600.xml")));
            Assert.False(File.Exists(Path.Combine(devices, "VisionDX 500.xml")));
            Assert.True(File.Exists(Path.Combine(root, "CommonApplicationData", "Melravia", "Sensors", "600", "SN0600123.cal")));
            // The media holds no 630 calibration files, and the call then returns an empty string.
            Assert.Equal("", InstallHelper.InstallCalFiles("", "630", "raw"));
        }

        [Fact]
        public void CheckInstalledAppFindsTheUninstallEntryByDisplayName()
        {
            // A unique key under the current user's Uninstall branch, so it cannot collide with a
            // real entry.
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MelviFenTest" + Guid.NewGuid().ToString("N");
            string name = "Melravia Test Suite " + Guid.NewGuid().ToString("N");
            // Checked before the key exists, so the later true result is due to the entry written
            // here.
            Assert.False(InstallHelper.CheckInstalledApp(name));
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(key))
                app.SetValue("DisplayName", name);
            try
            {
                Assert.True(InstallHelper.CheckInstalledApp(name));
            }
            finally
            {
                // Removed in finally so a failed assert leaves no entry behind.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
