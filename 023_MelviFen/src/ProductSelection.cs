/*
 * A Windows Forms dialog that lets the user tick which imaging devices to install, shows serial
 * numbers from calibration-file setup, and on Install copies device configuration files into the
 * common application data folder. The checkbox handlers and the public Select and Remove methods
 * set the public selection flags and then call CheckInstallButton, so the Install button is
 * visible only while a flag is set. Install runs on the UI thread. For the 630 device it clears
 * DriverInstalled and starts a driver thread. It then starts an SDK thread that polls
 * DriverInstalled every 500 ms until the driver thread sets it true again. The file also declares
 * the COM IPersistFile interface for interop.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace MelviFen
{
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Threading;

    public class ProductSelection : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        private CheckBox cbVantagePan;
        private CheckBox cbVisionDX500;
        private CheckBox cbVisionDX600;
        private CheckBox cbVisionDX630;
        private Button pbInstall;
        private Button pbCancel;
        private PictureBox pbVantagePan;
        private PictureBox pbVisionDX500;
        private PictureBox pbVisionDX600;
        private PictureBox pbVisionDx630;
        private Label lbVisionDx630SerNum;
        private Label lbVisionDX600SerNum;
        private Label lbVantagePanSerNUm;
        /// <summary>
        /// The owning window. It is notified by SDKInstaller when the SDK setup returns, and that
        /// call is skipped when it is null.
        /// </summary>
        private MelviFen Parent;
        /// <summary>
        /// The four device flags are read by Install and by callers after the form closes. They are
        /// written by the checkbox handlers and cleared by Cancel.
        /// </summary>
        public Boolean IsVantagePanSelected; 
        public Boolean IsVisionDx500Selected;
        public Boolean IsVisionDx600Selected;
        public Boolean IsVisionDx630Selected;
        /// <summary>
        /// Chooses which 630 driver Install starts: ClearVision when true, VetPro VDX when false.
        /// It is set only by SelectVisionDx630.
        /// </summary>
        public Boolean IsHuman630;        
        /// <summary>
        /// Holds only the most recently started worker thread. Each Install* starter overwrites it,
        /// and nothing joins the earlier threads.
        /// </summary>
        private Thread helperThread;

        /// <summary>
        /// These folder paths are fixed in the constructor and reused by every install step.
        /// </summary>
        private string theDirectory;
        private string theExecFolder;
        private string theDriverDir;
        private string theCommonAppFolder;
        private string theSystemDir;
        private string theWindowsDir;
        /// <summary>
        /// The progress window shown while a 630 driver thread runs. It is created with this form
        /// as its argument.
        /// </summary>
        private DriverInstallation di;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductSelection));
            this.cbVantagePan = new System.Windows.Forms.CheckBox();
            this.cbVisionDX500 = new System.Windows.Forms.CheckBox();
            this.cbVisionDX600 = new System.Windows.Forms.CheckBox();
            this.cbVisionDX630 = new System.Windows.Forms.CheckBox();
            this.pbInstall = new System.Windows.Forms.Button();
            this.pbCancel = new System.Windows.Forms.Button();
            this.pbVisionDx630 = new System.Windows.Forms.PictureBox();
            this.pbVisionDX600 = new System.Windows.Forms.PictureBox();
            this.pbVisionDX500 = new System.Windows.Forms.PictureBox();
            this.pbVantagePan = new System.Windows.Forms.PictureBox();
            this.lbVisionDx630SerNum = new System.Windows.Forms.Label();
            this.lbVisionDX600SerNum = new System.Windows.Forms.Label();
            this.lbVantagePanSerNUm = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDx630)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDX600)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDX500)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVantagePan)).BeginInit();
            this.SuspendLayout();
            // 
            // cbVantagePan
            // 
            this.cbVantagePan.AutoSize = true;
            this.cbVantagePan.BackColor = System.Drawing.Color.Transparent;
            this.cbVantagePan.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbVantagePan.Location = new System.Drawing.Point(110, 232);
            this.cbVantagePan.Name = "cbVantagePan";
            this.cbVantagePan.Size = new System.Drawing.Size(99, 17);
            this.cbVantagePan.TabIndex = 4;
            this.cbVantagePan.Text = "Vantage Pan";
            this.cbVantagePan.UseVisualStyleBackColor = false;
            this.cbVantagePan.CheckStateChanged += new System.EventHandler(this.OnVantagePanStateChanged);
            // 
            // cbVisionDX500
            // 
            this.cbVisionDX500.AutoSize = true;
            this.cbVisionDX500.BackColor = System.Drawing.Color.Transparent;
            this.cbVisionDX500.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbVisionDX500.Location = new System.Drawing.Point(110, 44);
            this.cbVisionDX500.Name = "cbVisionDX500";
            this.cbVisionDX500.Size = new System.Drawing.Size(102, 17);
            this.cbVisionDX500.TabIndex = 5;
            this.cbVisionDX500.Text = "VisionDX 500";
            this.cbVisionDX500.UseVisualStyleBackColor = false;
            this.cbVisionDX500.CheckedChanged += new System.EventHandler(this.OnVisionDX500StateChanged);
            // 
            // cbVisionDX600
            // 
            this.cbVisionDX600.AutoSize = true;
            this.cbVisionDX600.BackColor = System.Drawing.Color.Transparent;
            this.cbVisionDX600.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbVisionDX600.Location = new System.Drawing.Point(110, 99);
            this.cbVisionDX600.Name = "cbVisionDX600";
            this.cbVisionDX600.Size = new System.Drawing.Size(102, 17);
            this.cbVisionDX600.TabIndex = 6;
            this.cbVisionDX600.Text = "VisionDX 600";
            this.cbVisionDX600.UseVisualStyleBackColor = false;
            this.cbVisionDX600.CheckedChanged += new System.EventHandler(this.OnVisionDx600StateChanged);
            // 
            // cbVisionDX630
            // 
            this.cbVisionDX630.AutoSize = true;
            this.cbVisionDX630.BackColor = System.Drawing.Color.Transparent;
            this.cbVisionDX630.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbVisionDX630.Location = new System.Drawing.Point(110, 169);
            this.cbVisionDX630.Name = "cbVisionDX630";
            this.cbVisionDX630.Size = new System.Drawing.Size(89, 17);
            this.cbVisionDX630.TabIndex = 7;
            this.cbVisionDX630.Text = "ClearVision";
            this.cbVisionDX630.UseVisualStyleBackColor = false;
            this.cbVisionDX630.CheckedChanged += new System.EventHandler(this.OnVisionDx630StateChanged);
            // 
            // pbInstall
            // 
            this.pbInstall.Location = new System.Drawing.Point(421, 229);
            this.pbInstall.Name = "pbInstall";
            this.pbInstall.Size = new System.Drawing.Size(109, 36);
            this.pbInstall.TabIndex = 8;
            this.pbInstall.Text = "Install";
            this.pbInstall.UseVisualStyleBackColor = true;
            this.pbInstall.Click += new System.EventHandler(this.pbInstall_Click);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(421, 272);
            this.pbCancel.Name = "pbCancel";
            this.pbCancel.Size = new System.Drawing.Size(109, 36);
            this.pbCancel.TabIndex = 9;
            this.pbCancel.Text = "Cancel";
            this.pbCancel.UseVisualStyleBackColor = true;
            this.pbCancel.Click += new System.EventHandler(this.OnClancelClick);
            // 
            // pbVisionDx630
            // 
            this.pbVisionDx630.BackColor = System.Drawing.Color.Transparent;
            this.pbVisionDx630.BackgroundImage = global::MelviFen.Properties.Resources.E2V1;
            this.pbVisionDx630.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbVisionDx630.Location = new System.Drawing.Point(30, 154);
            this.pbVisionDx630.Name = "pbVisionDx630";
            this.pbVisionDx630.Size = new System.Drawing.Size(62, 50);
            this.pbVisionDx630.TabIndex = 13;
            this.pbVisionDx630.TabStop = false;
            // 
            // pbVisionDX600
            // 
            this.pbVisionDX600.BackColor = System.Drawing.Color.Transparent;
            this.pbVisionDX600.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbVisionDX600.Image = global::MelviFen.Properties.Resources.Device_600;
            this.pbVisionDX600.Location = new System.Drawing.Point(30, 89);
            this.pbVisionDX600.Name = "pbVisionDX600";
            this.pbVisionDX600.Size = new System.Drawing.Size(62, 50);
            this.pbVisionDX600.TabIndex = 12;
            this.pbVisionDX600.TabStop = false;
            // 
            // pbVisionDX500
            // 
            this.pbVisionDX500.BackColor = System.Drawing.Color.Transparent;
            this.pbVisionDX500.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbVisionDX500.Image = global::MelviFen.Properties.Resources.Device_500;
            this.pbVisionDX500.Location = new System.Drawing.Point(30, 25);
            this.pbVisionDX500.Name = "pbVisionDX500";
            this.pbVisionDX500.Size = new System.Drawing.Size(62, 50);
            this.pbVisionDX500.TabIndex = 11;
            this.pbVisionDX500.TabStop = false;
            // 
            // pbVantagePan
            // 
            this.pbVantagePan.BackColor = System.Drawing.Color.Transparent;
            this.pbVantagePan.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbVantagePan.Image = global::MelviFen.Properties.Resources.Device_Pan;
            this.pbVantagePan.Location = new System.Drawing.Point(30, 223);
            this.pbVantagePan.Name = "pbVantagePan";
            this.pbVantagePan.Size = new System.Drawing.Size(62, 50);
            this.pbVantagePan.TabIndex = 10;
            this.pbVantagePan.TabStop = false;
            // 
            // lbVisionDx630SerNum
            // 
            this.lbVisionDx630SerNum.AutoSize = true;
            this.lbVisionDx630SerNum.BackColor = System.Drawing.Color.Transparent;
            this.lbVisionDx630SerNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbVisionDx630SerNum.ForeColor = System.Drawing.Color.Green;
            this.lbVisionDx630SerNum.Location = new System.Drawing.Point(132, 193);
            this.lbVisionDx630SerNum.Name = "lbVisionDx630SerNum";
            this.lbVisionDx630SerNum.Size = new System.Drawing.Size(38, 13);
            this.lbVisionDx630SerNum.TabIndex = 14;
            this.lbVisionDx630SerNum.Text = "S/N: ";
            // 
            // lbVisionDX600SerNum
            // 
            this.lbVisionDX600SerNum.AutoSize = true;
            this.lbVisionDX600SerNum.BackColor = System.Drawing.Color.Transparent;
            this.lbVisionDX600SerNum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbVisionDX600SerNum.ForeColor = System.Drawing.Color.Green;
            this.lbVisionDX600SerNum.Location = new System.Drawing.Point(132, 119);
            this.lbVisionDX600SerNum.Name = "lbVisionDX600SerNum";
            this.lbVisionDX600SerNum.Size = new System.Drawing.Size(38, 13);
            this.lbVisionDX600SerNum.TabIndex = 15;
            this.lbVisionDX600SerNum.Text = "S/N: ";
            // 
            // lbVantagePanSerNUm
            // 
            this.lbVantagePanSerNUm.AutoSize = true;
            this.lbVantagePanSerNUm.BackColor = System.Drawing.Color.Transparent;
            this.lbVantagePanSerNUm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbVantagePanSerNUm.ForeColor = System.Drawing.Color.Green;
            this.lbVantagePanSerNUm.Location = new System.Drawing.Point(132, 252);
            this.lbVantagePanSerNUm.Name = "lbVantagePanSerNUm";
            this.lbVantagePanSerNUm.Size = new System.Drawing.Size(38, 13);
            this.lbVantagePanSerNUm.TabIndex = 16;
            this.lbVantagePanSerNUm.Text = "S/N: ";
            // 
            // ProductSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.BackgroundImage = global::MelviFen.Properties.Resources.Splash;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(542, 320);
            this.ControlBox = false;
            this.Controls.Add(this.lbVantagePanSerNUm);
            this.Controls.Add(this.lbVisionDX600SerNum);
            this.Controls.Add(this.lbVisionDx630SerNum);
            this.Controls.Add(this.pbVisionDx630);
            this.Controls.Add(this.pbVisionDX600);
            this.Controls.Add(this.pbVisionDX500);
            this.Controls.Add(this.pbVantagePan);
            this.Controls.Add(this.pbCancel);
            this.Controls.Add(this.pbInstall);
            this.Controls.Add(this.cbVisionDX630);
            this.Controls.Add(this.cbVisionDX600);
            this.Controls.Add(this.cbVisionDX500);
            this.Controls.Add(this.cbVantagePan);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProductSelection";
            this.Text = "Select Devices To Install";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDx630)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDX600)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVisionDX500)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVantagePan)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Handshake flag between the driver threads and SDKInstaller. It starts true, so the SDK
        /// thread waits only when Install has set it to false for a 630 install.
        /// </summary>
        public Boolean DriverInstalled = true;
        /// <summary>
        /// Used only by Log.
        /// </summary>
        private String logfilename = @"C:\Temp\test.log";
        String[] destpath = new string[6];
        String[] sourcepath = new string[6];

        /// <summary>
        /// For the "Install" action, the serial labels are hidden and the Install button is hidden
        /// too, because all flags are still false at this point. Any other action leaves the labels
        /// showing "S/N: ". The exec and driver folders come from the working directory at
        /// construction time, so they depend on where the process was started.
        /// </summary>
        public ProductSelection(MelviFen parent, String action)
        {
            Parent = parent;
            InitializeComponent();
            if (action == "Install")
            {
                CheckInstallButton();
                lbVantagePanSerNUm.Visible = false;
                lbVisionDX600SerNum.Visible = false;
                lbVisionDx630SerNum.Visible = false;
            }

            theWindowsDir = InstallHelper.GetFolderPath(Environment.SpecialFolder.Windows);
            theSystemDir = InstallHelper.GetFolderPath(Environment.SpecialFolder.System);
            theDirectory = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Melravia";
            theExecFolder = Environment.CurrentDirectory;
            theDriverDir = Environment.CurrentDirectory + @"\Firmware";
            theCommonAppFolder = InstallHelper.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// An empty serial number leaves the checkbox untouched but still refreshes the button. A
        /// non-empty one ticks the box. That change raises CheckStateChanged, and
        /// OnVantagePanStateChanged runs before the label lines below. The label is then
        /// overwritten with the serial passed in here.
        /// </summary>
        public void SelectVantagePan(String sernum)
        {
            if (sernum != "")
            {
                IsVantagePanSelected = true;
                cbVantagePan.CheckState = CheckState.Checked;
                lbVantagePanSerNUm.Visible = true;
                lbVantagePanSerNUm.Text = "S/N: " + sernum;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// Unchecking fires the handler, which clears the flag and label anyway. Hiding the
        /// checkbox and picture also stops the user from selecting the device again.
        /// </summary>
        public void RemoveVantagePan()
        {
            IsVantagePanSelected = false;
            cbVantagePan.CheckState = CheckState.Unchecked;
            cbVantagePan.Visible = false;
            pbVantagePan.Visible = false;
            lbVantagePanSerNUm.Visible = false;
            CheckInstallButton();
        }

        /// <summary>
        /// Ticking the box raises CheckedChanged, so OnVisionDx600StateChanged runs its calibration
        /// step first. The label is then reset to the serial passed in here.
        /// </summary>
        public void SelectVisionDx600(String sernum)
        {
            if (sernum != "")
            {
                IsVisionDx600Selected = true;
                cbVisionDX600.CheckState = CheckState.Checked;
                lbVisionDX600SerNum.Visible = true;
                lbVisionDX600SerNum.Text = "S/N: " + sernum;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// The type must equal "ClearVision" exactly (case-sensitive) to pick the ClearVision
        /// driver, and it also becomes the checkbox caption. IsVisionDx630Selected is not set here.
        /// It changes only through the checkbox event, which fires only when the check state
        /// actually changes.
        /// </summary>
        public void SelectVisionDx630(String type, String sernum)
        {
            if (type == "ClearVision")
            {
                IsHuman630 = true;
            }
            else
            {
                IsHuman630 = false;
            }
            cbVisionDX630.Text = type;
            if (sernum != "")
            {
                cbVisionDX630.CheckState = CheckState.Checked;
                lbVisionDx630SerNum.Visible = true;
                lbVisionDx630SerNum.Text = "S/N: " + sernum;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// DialogResult is set before the synchronous Install, so the result is already OK even if
        /// Install reports an error.
        /// </summary>
        private void pbInstall_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Install();
            Close();
        }

        /// <summary>
        /// When InstallHelper.IsVetProVDX() is true, a tick is treated like an untick. The flag is
        /// cleared and the label hidden, although the box stays checked. Otherwise the serial
        /// string returned by InstallCalFiles is shown only when it is non-empty.
        /// </summary>
        private void OnVantagePanStateChanged(object sender, EventArgs e)
        {
            if (cbVantagePan.CheckState == CheckState.Checked && !InstallHelper.IsVetProVDX())
            {
                IsVantagePanSelected = true;
                String sernum = InstallHelper.InstallCalFiles("", "Pan", "dat");
                if (sernum != "")
                {
                    lbVantagePanSerNUm.Visible = true;
                    lbVantagePanSerNUm.Text = "S/N: " + sernum;
                }
            }
            else
            {
                IsVantagePanSelected = false;
                lbVantagePanSerNUm.Visible = false;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// Same pattern as the Pan handler, but with the "600" arguments and no extra condition on
        /// the tick.
        /// </summary>
        private void OnVisionDx600StateChanged(object sender, EventArgs e)
        {
            if (cbVisionDX600.CheckState == CheckState.Checked)
            {
                IsVisionDx600Selected = true;
                String sernum = InstallHelper.InstallCalFiles("", "600", "");
                if (sernum != "")
                {
                    lbVisionDX600SerNum.Visible = true;
                    lbVisionDX600SerNum.Text = "S/N: " + sernum;
                }

            }
            else
            {
                IsVisionDx600Selected = false;
                lbVisionDX600SerNum.Visible = false;
            }
            CheckInstallButton();
        }
        /// <summary>
        /// The 500 device has no calibration step and no serial label, so only the flag changes.
        /// </summary>
        private void OnVisionDX500StateChanged(object sender, EventArgs e)
        {
            if (cbVisionDX500.CheckState == CheckState.Checked)
            {
                IsVisionDx500Selected = true;
            }
            else
            {
                IsVisionDx500Selected = false;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// The calibration call here uses "630" and "raw". An empty return leaves the serial label
        /// as it was.
        /// </summary>
        private void OnVisionDx630StateChanged(object sender, EventArgs e)
        {
            if (cbVisionDX630.CheckState == CheckState.Checked)
            {
                IsVisionDx630Selected = true;
                String sernum = InstallHelper.InstallCalFiles("", "630", "raw");
                if (sernum != "")
                {
                    lbVisionDx630SerNum.Visible = true;
                    lbVisionDx630SerNum.Text = "S/N: " + sernum;
                }

            }
            else
            {
                IsVisionDx630Selected = false;
                lbVisionDx630SerNum.Visible = false;
            }
            CheckInstallButton();
        }

        /// <summary>
        /// IsHuman630 is not part of this test. Only the four selection flags decide visibility, so
        /// with all four false the button is hidden.
        /// </summary>
        public void CheckInstallButton()
        {
            if ((IsVisionDx630Selected == false) && (IsVantagePanSelected == false) && (IsVisionDx500Selected == false) && (IsVisionDx600Selected == false))

            {
                pbInstall.Visible = false;
                return;
            }
            pbInstall.Visible = true;
        }

        /// <summary>
        /// Clearing every flag lets a caller that reads them after Close see that nothing was
        /// selected. DialogResult is not set here.
        /// </summary>
        private void OnClancelClick(object sender, EventArgs e)
        {
            IsVisionDx630Selected = false;
            IsVantagePanSelected = false;
            IsVisionDx500Selected = false;
            IsVisionDx600Selected = false;
            Close();
        }

        /// <summary>
        /// The full Devices and Sensors folder tree is created first, so the later copies into
        /// Devices have a target. The device blocks run independently, so several devices can be
        /// installed in one call.
        /// </summary>
        public void Install()
        {
            try
            {
                this.SendToBack();
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Devices\");
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Sensors\");
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Sensors\500");
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Sensors\600");
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Sensors\630");
                InstallHelper.Files.CreateDir(theCommonAppFolder + @"\Melravia\Sensors\Pan");
                if (IsVantagePanSelected)
                {
                    InstallHelper.Files.CopyFile(theExecFolder + @"\ConfigFiles\Vantage Pan.xml", theCommonAppFolder + @"\Melravia\Devices\Vantage Pan.xml");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\DexDentalLic", theCommonAppFolder + @"\Melravia\DexDentalLic");
                    //create a shortcut on startup
                    String targetpath = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Melravia\SolriDor.Panoramic.Server.exe";
                    String startuppath = InstallHelper.GetFolderPath(Environment.SpecialFolder.Startup);
                    String desktoppath = InstallHelper.GetFolderPath(Environment.SpecialFolder.Desktop);
                    String shortcutname = "Vantage Pan";

                    //create a shortcut on desktop
                    InstallHelper.CreateShortcutSHL(targetpath, shortcutname, startuppath);
                    InstallHelper.CreateShortcutSHL(targetpath, shortcutname, desktoppath);
                    DriverInstalled = true;
                }
                if (IsVisionDx500Selected)
                {
                    InstallHelper.Files.CopyFile(theExecFolder + @"\ConfigFiles\VisionDX 500.xml", theCommonAppFolder + @"\Melravia\Devices\VisionDX 500.xml");
                    DriverInstalled = true;
                }
                if (IsVisionDx600Selected)
                {
                    InstallHelper.Files.CopyFile(theExecFolder + @"\ConfigFiles\VisionDX 600.xml", theCommonAppFolder + @"\Melravia\Devices\VisionDX 600.xml");
                    DriverInstalled = true;
                }
                if (IsVisionDx630Selected)
                {
                    // DriverInstalled is cleared before the driver thread starts. The SDK thread
                    // started below waits until the driver thread's finally block sets it back to
                    // true. Both 630 config files are removed so that only the one copied by the
                    // chosen installer remains.
                    DriverInstalled = false;
                    InstallHelper.Files.RemoveFile(theCommonAppFolder + @"\Melravia\Devices\ClearVision.xml");
                    InstallHelper.Files.RemoveFile(theCommonAppFolder + @"\Melravia\Devices\VetPro VDX.xml");
                    WindowState = FormWindowState.Normal;
                    InstallHelper.getOSInfo();
                    di = new DriverInstallation(this);
                    if (IsHuman630)
                    {
                        di.Show();
                        InstallClearVisionDriver();
                    }
                    else
                    {
                        di.Show();
                        InstallVetProVDXDriver();
                    }
                }
                //install SDK files
                if (InstallHelper.IsSDK())
                {

                    //Create SDK .NET shortcut on desktop
                    String sdkpath = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Melravia\SDK\References\Melravia.Sample.Net.exe";
                    String programpath = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    String desktoppath = InstallHelper.GetFolderPath(Environment.SpecialFolder.Desktop);
                    String sdkshortcutname = "SolriDor .NET Sample";
                    InstallHelper.CreateShortcutSHL(sdkpath, sdkshortcutname, desktoppath);

                    //Create SDK CPP shortcut on desktop
                    sdkpath = InstallHelper.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Melravia\SDK\References\Melravia.Sample.Vcpp.exe";
                    sdkshortcutname = "SolriDor MFC Sample";
                    InstallHelper.CreateShortcutSHL(sdkpath, sdkshortcutname, desktoppath);
                }

                InstallSDK();


            }
            catch (Exception e)
            {
                // DriverInstalled is forced to true so the flag is not left false after a failure.
                InstallHelper.TopMostMessageBox.Show("Error installing files: " + e.Message, "Melravia Device Suite",
                    MessageBoxButtons.OK);
                Opacity = 50;
                this.Refresh();
                WindowState = FormWindowState.Normal;
                DriverInstalled = true;
            }
        }

        /// <summary>
        /// Runs on the "vetprovdx" thread. The uninstall batch runs first, before the config and
        /// firmware copies. The firmware files are copied once normally, then again on 64-bit
        /// systems between DisableWow64Redirection and RevertWow64Redirection. The revert must
        /// follow so later file access on this thread behaves normally. Errors are shown in a
        /// top-most message box.
        /// </summary>
        public void VetProVDXDriverInstaller()
        {
            try
            {
                string osType = InstallHelper.getOSInfo();

                InstallHelper.ExecuteCommandSync(theExecFolder + @"\UninstallVetProVDX.bat", "");
                InstallHelper.Files.CopyFile(theExecFolder + @"\ConfigFiles\VetPro VDX.xml", theCommonAppFolder + @"\Melravia\Devices\VetPro VDX.xml");
                InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU213.hex", theSystemDir + @"\EV71JU213.hex");
                InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU215.hex", theSystemDir + @"\EV71JU215.hex");

                if (InstallHelper.Is64BitOperatingSystem())
                {
                    InstallHelper.DisableWow64Redirection();

                    InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU213.hex", theSystemDir + @"\EV71JU213.hex");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU215.hex", theSystemDir + @"\EV71JU215.hex");

                    InstallHelper.RevertWow64Redirection();
                }

                // Only the exact string "XP" takes the manual path. It copies the .sys file and
                // the .cat file, and renames the .xp file to an .inf under Windows\inf. Every
                // other OS value runs the install batch instead.
                if (osType == "XP")
                {
                    InstallHelper.Files.CopyFile(theExecFolder + @"\i386\VetVisionDX630.sys", theSystemDir + @"\Drivers\VisionDX630.sys");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\VetVisionDX630.xp", theWindowsDir + @"\inf\VetVisionDX630.inf");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\VetVisionDX630.cat", theWindowsDir + @"\inf\VetVisionDX630.cat");
                }
                else //Win7
                {
                    InstallHelper.ExecuteCommandSync(theExecFolder + @"\InstallVetProVDX.bat", "");
                }



            }
            catch (Exception e)
            {
                InstallHelper.TopMostMessageBox.Show("Error installing driver: " + e.Message, "Melravia Device Suite",
                    MessageBoxButtons.OK);
            }
            finally
            {
                // This runs even after a failure, which is what releases the waiting SDK thread.
                DriverInstalled = true;
            }
        }

        /// <summary>
        /// Runs on the "clearvision" thread and follows the same steps as VetProVDXDriverInstaller
        /// with ClearVision files. On XP both installers write the same Drivers\VisionDX630.sys
        /// target, so the later copy replaces the earlier one.
        /// </summary>
        public void ClearVisionDriverInstaller()
        {
            try
            {
                string osType = InstallHelper.getOSInfo();


                InstallHelper.ExecuteCommandSync(theExecFolder + @"\UninstallClearVision.bat", "");
                InstallHelper.Files.CopyFile(theExecFolder + @"\ConfigFiles\ClearVision.xml", theCommonAppFolder + @"\Melravia\Devices\ClearVision.xml");
                InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU213.hex", theSystemDir + @"\EV71JU213.hex");
                InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU215.hex", theSystemDir + @"\EV71JU215.hex");

                if (InstallHelper.Is64BitOperatingSystem())
                {
                    InstallHelper.DisableWow64Redirection();

                    InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU213.hex", theSystemDir + @"\EV71JU213.hex");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\Firmware\EV71JU215.hex", theSystemDir + @"\EV71JU215.hex");

                    InstallHelper.RevertWow64Redirection();
                }

                if (osType == "XP")
                {
                    InstallHelper.Files.CopyFile(theExecFolder + @"\i386\VisionDX630.sys", theSystemDir + @"\Drivers\VisionDX630.sys");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\VisionDX630.xp", theWindowsDir + @"\inf\VisionDX630.inf");
                    InstallHelper.Files.CopyFile(theExecFolder + @"\VisionDX630.cat", theWindowsDir + @"\inf\VisionDX630.cat");
                }
                else //Win7
                {
                    InstallHelper.ExecuteCommandSync(theExecFolder + @"\InstallClearVision.bat", "");
                }



            }
            catch (Exception e)
            {
                InstallHelper.TopMostMessageBox.Show("Error installing driver: " + e.Message, "Melravia Device Suite",
                    MessageBoxButtons.OK);
            }
            finally
            {
                // This runs on success and failure alike, so SDKInstaller is never held up by a
                // driver error.
                DriverInstalled = true;
            }
        }

        /// <summary>
        /// Runs on the "sdk" thread. It sleeps in 500 ms steps while DriverInstalled is false, and
        /// if the flag never becomes true this loop never ends. SDK Setup.exe then runs and the
        /// parent is notified.
        /// </summary>
        public void SDKInstaller()
        {
            while (!DriverInstalled)
                Thread.Sleep(500);
            InstallHelper.ExecuteCommandSync(theExecFolder + @"\SDK\Setup.exe", "");
            if (Parent != null)
                Parent.UpdateSDKStatus();

        }

        /// <summary>
        /// Appends one line per call, opening and closing the file each time. If AppendText itself
        /// throws, sw is still null, so the exception is dropped without any output.
        /// </summary>
        public void Log(String s)
        {
            // Create an instance of StreamWriter to write text to a file.
            System.IO.StreamWriter sw = null;
            try
            {
                sw = System.IO.File.AppendText(logfilename);

                // Write a string to the file.
                sw.WriteLine(s);

            }
            catch (Exception e)
            {
                if (sw != null)
                    sw.WriteLine(" Log got exception: " + e.Message);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Each starter creates a new thread that is a foreground thread by default, so the process
        /// keeps running until that installer finishes even after this form closes.
        /// </summary>
        public void InstallClearVisionDriver()
        {
            helperThread = new System.Threading.Thread(new System.Threading.ThreadStart(ClearVisionDriverInstaller));
            helperThread.Name = "clearvision";
            helperThread.Start();
        }

        public void InstallVetProVDXDriver()
        {
            helperThread = new System.Threading.Thread(new System.Threading.ThreadStart(VetProVDXDriverInstaller));
            helperThread.Name = "vetprovdx";
            helperThread.Start();
        }

        public void InstallSDK()
        {
            helperThread = new System.Threading.Thread(new System.Threading.ThreadStart(SDKInstaller));
            helperThread.Name = "sdk";
            helperThread.Start();
        }
    }

   /// <summary>
   /// COM interop declaration of the standard IPersistFile interface. The methods must stay in this
   /// order because COM calls them by vtable position. Only IsDirty keeps its raw HRESULT through
   /// PreserveSig: S_OK means changed, S_FALSE unchanged. A failing HRESULT from the other methods
   /// is raised as an exception.
   /// </summary>
   [ComImportAttribute()]
   [GuidAttribute("0000010B-0000-0000-C000-000000000046")]
   [InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
   public interface IPersistFile
   {
       void GetClassID(out Guid pClassID);
       [PreserveSig]
       int IsDirty();
       /// <summary>
       /// File names are marshalled as wide (UTF-16) strings, and dwMode takes STGM flags.
       /// </summary>
       void Load([In,MarshalAs(UnmanagedType.LPWStr)] string pszFileName, int dwMode);
       void Save([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In, MarshalAs(UnmanagedType.Bool)] bool fRemember);
       void SaveCompleted([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName);
       /// <summary>
       /// Under COM rules the returned string pointer belongs to the caller, who must free it with
       /// CoTaskMemFree.
       /// </summary>
       void GetCurFile(out IntPtr ppszFileName);
   }
}
