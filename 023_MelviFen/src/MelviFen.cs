/*
 * Main setup window that shows version strings from InstallHelper's config values, marks which
 * Melravia products are installed, and runs installers from its buttons. Device Suite installation
 * runs pre-checks and then shows a modal ProductSelection form. Imaging installation runs
 * Setup.exe through InstallHelper. Calibration files and manuals are also handled through
 * InstallHelper. After each install, the product's state is read again with CheckInstalledApp,
 * which updates the check mark and appends " - Installed" to the version label. UpdateSDKStatus
 * makes the same Device Suite update through BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace MelviFen
{
    public partial class MelviFen : Form
    {
        /// <summary>
        /// Parameterless delegate that wraps the label and check-mark updates posted by
        /// UpdateSDKStatus.
        /// </summary>
        public delegate void InstallInvoker();
               

        public MelviFen()
        {
            InitializeComponent();
            lbDeviceSuiteVersion.Text = "Version: " + InstallHelper.GetConfigValue("Version");
            lbMelraviaImagingVersion.Text = "Version: " + InstallHelper.GetConfigValue("PIVersion");

            // The check mark and the " - Installed" suffix come only from the live
            // CheckInstalledApp result, not from stored state.
            if (InstallHelper.CheckInstalledApp("Melravia Device Suite"))
            {
                pbPDSInstalled.Visible = true;
                lbDeviceSuiteVersion.Text += " - Installed";
            }
            else
            {
                pbPDSInstalled.Visible = false;
            }

            if (InstallHelper.CheckInstalledApp("Melravia Imaging"))
            {
                pbPIInstalled.Visible = true;
                lbMelraviaImagingVersion.Text += " - Installed";
            }
            else
            {
                pbPIInstalled.Visible = false;
            }

            // Config type "IO" disables both product install buttons. Add Calibration Files and
            // View Manuals stay enabled.
            if (InstallHelper.GetConfigValue("Type") == "IO")
            {
                pbMelraviaImaging.Enabled = false;
                pbDeviceSuite.Enabled = false;
            }

            if ((lbDeviceSuiteVersion.Text == "") || (lbMelraviaImagingVersion.Text == ""))
            {
                InstallHelper.TopMostMessageBox.Show("Setup was not started correctly, please close the program and try again");
                Close();
            }
        }

        /// <summary>
        /// Updates the Device Suite status through BeginInvoke, so it can be called from a thread
        /// other than the UI thread. BeginInvoke needs this form's window handle to exist. The
        /// update runs later on the UI thread, not before this method returns.
        /// </summary>
        public void UpdateSDKStatus()
        {
            if (InstallHelper.CheckInstalledApp("Melravia Device Suite"))
            {               
                InstallInvoker invoker = new InstallInvoker(delegate()
                {
                    pbPDSInstalled.Visible = true;
                    lbDeviceSuiteVersion.Text += " - Installed";
                }
                        );
                this.BeginInvoke(invoker);
            }
            else
            {
                InstallInvoker invoker = new InstallInvoker(() =>
                        {
                            pbPDSInstalled.Visible = false;
                        }
                        );
                this.BeginInvoke(invoker);
            }
        }
        
        private void pbDeviceSuite_Click(object sender, EventArgs e)
        {
            
            try
            {                
                // Block reinstalling over an existing suite and installing while Melravia programs
                // run, in that order.
                if (InstallHelper.CheckInstalledApp("Melravia Device Suite"))
                {
                    InstallHelper.TopMostMessageBox.Show("Melravia Device Suite is already installed, please uninstall it first.");
                    return;
                }

                if (InstallHelper.CheckForRunningProcess("MelraviaImaging.exe") ||
                     InstallHelper.CheckForRunningProcess("SolriDor"))
                {
                     InstallHelper.TopMostMessageBox.Show("Please close all Melravia application(s) to continue installation");
                     return;  
                }



                // Each Select call receives the result of InstallCalFiles for its own arguments.
                // The VetPro branch labels the 630 entry "VetPro VDX" and removes the Vantage pan
                // entry. Otherwise the 630 entry is labelled "ClearVision" and the pan entry is
                // added.
                ProductSelection selectionForm = new ProductSelection(this, "Install");
                selectionForm.SelectVisionDx600(InstallHelper.InstallCalFiles("", "600", ""));
                if (InstallHelper.IsVetProVDX())
                {
                    selectionForm.SelectVisionDx630("VetPro VDX", InstallHelper.InstallCalFiles("", "630", "raw"));
                    selectionForm.RemoveVantagePan();
                }
                else
                {
                    selectionForm.SelectVisionDx630("ClearVision", InstallHelper.InstallCalFiles("", "630", "raw"));
                    selectionForm.SelectVantagePan(InstallHelper.InstallCalFiles("", "Pan", "dat"));
                }

                InstallHelper iHelper = new InstallHelper();
                InstallHelper.QueryAssemblyInfo("SolriDor.Common");

                // ShowDialog blocks until the selection form closes. The installed check after it
                // therefore sees the state left by that form. The main window stays minimized
                // while the dialog is open.
                WindowState = FormWindowState.Minimized;
                selectionForm.ShowDialog();
                

              
                if (InstallHelper.CheckInstalledApp("Melravia Device Suite"))
                {
                    pbPDSInstalled.Visible = true;
                    lbDeviceSuiteVersion.Text += " - Installed";
                    this.Invalidate();
                }
                else
                {
                    pbPDSInstalled.Visible = false;
                }

                // The catch block also restores the window, so an exception cannot leave the main
                // form minimized.
                WindowState = FormWindowState.Normal;
            }
            catch (Exception ex)
            {
                WindowState = FormWindowState.Normal;
                InstallHelper.TopMostMessageBox.Show("Installation could not be completed: " + ex.Message);
            }

        }

        /// <summary>
        /// Checks run in this order: on Windows XP, a missing Service Pack 3 gives a Yes/No warning
        /// and No aborts; Device Suite must already be installed; Imaging must not already be
        /// installed.
        /// </summary>
        private void pbMelraviaImaging_Click(object sender, EventArgs e)
        {
            string os = InstallHelper.getOSInfo();
            if (os == "XP")
            {
                if (InstallHelper.CheckInstalledApp("Windows XP Service Pack 3") == false)
                {
                    DialogResult diagresult = InstallHelper.TopMostMessageBox.Show("Windows XP Service Pack 3 is not installed,\n Software may not function correctly, do you want to continue?",
                        "Warning", MessageBoxButtons.YesNo);
                    if (diagresult == DialogResult.No)
                    {
                        return;
                    }
                }
            }
            if (InstallHelper.CheckInstalledApp("Melravia Device Suite") == false)
            {
                InstallHelper.TopMostMessageBox.Show("Melravia Device Suite is not installed, please install it first.");
                return;
            }

            if (InstallHelper.CheckInstalledApp("Melravia Imaging"))
            {
                InstallHelper.TopMostMessageBox.Show("Melravia Imaging is already installed, please uninstall it first.");
                return;
            }

            // The HUMANVET value chooses the vet or human edition. Setup.exe is resolved against
            // the current directory, so the launcher must start from the folder that holds
            // MelraviaImaging.
            if (InstallHelper.IsVetProVDX())
            {
                InstallHelper.ExecuteCommandSync(Environment.CurrentDirectory + "\\MelraviaImaging\\Setup.exe", "/qb HUMANVET=\"vet\"");
            }
            else
            {
                InstallHelper.ExecuteCommandSync(Environment.CurrentDirectory + "\\MelraviaImaging\\Setup.exe", "/qb HUMANVET=\"human\"");
            }
        
            // This check runs as soon as ExecuteCommandSync returns, and it refreshes the Imaging
            // check mark and label from the registry-independent CheckInstalledApp result.
            if (InstallHelper.CheckInstalledApp("Melravia Imaging"))
            {
                pbPIInstalled.Visible = true;
                lbMelraviaImagingVersion.Text += " - Installed";
            }
            else
            {
                pbPIInstalled.Visible = false;
            }     

        }


        private void pbAddCalFiles_Click(object sender, EventArgs e)
        {
            // Type "VP" selects the MELRAVIA_VP calibration set and any other type MELRAVIA. The
            // check mark shows only when AddCalFiles returns true.
            if (InstallHelper.GetConfigValue("Type") == "VP")
            {
                // The check mark is shown only when AddCalFiles returns true, and a false result
                // hides it again.
                pbCallFiles.Visible = InstallHelper.AddCalFiles("MELRAVIA_VP");
            }
            else
            {
                pbCallFiles.Visible = InstallHelper.AddCalFiles("MELRAVIA"); ;
            }
        }
        
        private void pbViewManuals_Click(object sender, EventArgs e)
        {
            InstallHelper.ExecuteCommandSync("explorer.exe", "\\User Manuals");
        }
               
        /// <summary>
        /// Hovering over the Device Suite button highlights its version label, and leaving restores
        /// a transparent background. OnMouseEnterPI and OnMouseLeavePI do the same for the Imaging
        /// label.
        /// </summary>
        private void OnMouseEnter(object sender, EventArgs e)
        {
            lbDeviceSuiteVersion.BackColor = Color.PaleTurquoise;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            lbDeviceSuiteVersion.BackColor = Color.Transparent;
        }

        private void OnMouseEnterPI(object sender, EventArgs e)
        {
            lbMelraviaImagingVersion.BackColor = Color.PaleTurquoise;
        }

        private void OnMouseLeavePI(object sender, EventArgs e)
        {
            lbMelraviaImagingVersion.BackColor = Color.Transparent;
        }

        private void pbExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The exit picture box switches images by state: it shows the hover image on enter or
        /// hover, the pressed image on mouse down, and the normal image on mouse up or leave. A
        /// click closes the form.
        /// </summary>
        private void OnExitEnter(object sender, EventArgs e)
        {
            pbExit.BackgroundImage = global::MelviFen.Properties.Resources.exit_hoover;
        }

        private void OnExitLeave(object sender, EventArgs e)
        {
            pbExit.BackgroundImage = global::MelviFen.Properties.Resources.exit;
        }

        private void OnExitDown(object sender, MouseEventArgs e)
        {
            pbExit.BackgroundImage = global::MelviFen.Properties.Resources.exit_pressed;
        }

        private void OnExitUp(object sender, MouseEventArgs e)
        {
            pbExit.BackgroundImage = global::MelviFen.Properties.Resources.exit;
        }
      
    }
}
