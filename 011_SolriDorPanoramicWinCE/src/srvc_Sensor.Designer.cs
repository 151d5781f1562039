namespace SolriDor.Panoramic.WinCE
{
    partial class srvc_Sensor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_Sensor));
            this.lblExposing = new System.Windows.Forms.Label();
            this.lblCooling = new System.Windows.Forms.Label();
            this.lblCalibrated = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblReady = new System.Windows.Forms.Label();
            this.pbPanelExpander = new System.Windows.Forms.PictureBox();
            this.pnlVoltageCurrent = new System.Windows.Forms.Panel();
            this.btnkVDown = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnkVUp = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnmADown = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnmAUp = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblkV = new SolriDor.Panoramic.WinCE.VoltageCurrent();
            this.lblmA = new SolriDor.Panoramic.WinCE.VoltageCurrent();
            this.pnlTasks = new System.Windows.Forms.Panel();
            this.panbuttonAdjustSensor = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonVerifyAlignment = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblTasks = new System.Windows.Forms.Label();
            this.panbuttonCalibrate = new SolriDor.Panoramic.WinCE.PanButton();
            this.pnlStatistics = new System.Windows.Forms.Panel();
            this.panbuttonMoving = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblAligned = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.scrollingText1 = new SolriDor.Panoramic.WinCE.ScrollingText();
            this.panbuttonFinish = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonContinue = new SolriDor.Panoramic.WinCE.PanButton();
            this.label1 = new System.Windows.Forms.Label();
            this.pswOffset = new SolriDor.Panoramic.WinCE.PanSwitch();
            this.stbStatus = new SolriDor.Panoramic.WinCE.ScrollingTextBorder();
            this.pnlVoltageCurrent.SuspendLayout();
            this.pnlTasks.SuspendLayout();
            this.pnlStatistics.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblExposing
            // 
            resources.ApplyResources(this.lblExposing, "lblExposing");
            this.lblExposing.ForeColor = System.Drawing.Color.Gray;
            this.lblExposing.Name = "lblExposing";
            // 
            // lblCooling
            // 
            resources.ApplyResources(this.lblCooling, "lblCooling");
            this.lblCooling.ForeColor = System.Drawing.Color.Gray;
            this.lblCooling.Name = "lblCooling";
            // 
            // lblCalibrated
            // 
            resources.ApplyResources(this.lblCalibrated, "lblCalibrated");
            this.lblCalibrated.ForeColor = System.Drawing.Color.Gray;
            this.lblCalibrated.Name = "lblCalibrated";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // lblReady
            // 
            resources.ApplyResources(this.lblReady, "lblReady");
            this.lblReady.ForeColor = System.Drawing.Color.Gray;
            this.lblReady.Name = "lblReady";
            // 
            // pbPanelExpander
            // 
            resources.ApplyResources(this.pbPanelExpander, "pbPanelExpander");
            this.pbPanelExpander.Name = "pbPanelExpander";
            this.pbPanelExpander.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbPanelExpander_MouseDown);
            this.pbPanelExpander.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbPanelExpander_MouseUp);
            // 
            // pnlVoltageCurrent
            // 
            this.pnlVoltageCurrent.BackColor = System.Drawing.Color.Black;
            this.pnlVoltageCurrent.Controls.Add(this.btnkVDown);
            this.pnlVoltageCurrent.Controls.Add(this.btnkVUp);
            this.pnlVoltageCurrent.Controls.Add(this.btnmADown);
            this.pnlVoltageCurrent.Controls.Add(this.btnmAUp);
            this.pnlVoltageCurrent.Controls.Add(this.lblkV);
            this.pnlVoltageCurrent.Controls.Add(this.pbPanelExpander);
            this.pnlVoltageCurrent.Controls.Add(this.lblmA);
            resources.ApplyResources(this.pnlVoltageCurrent, "pnlVoltageCurrent");
            this.pnlVoltageCurrent.Name = "pnlVoltageCurrent";
            // 
            // btnkVDown
            // 
            this.btnkVDown.BackColor = System.Drawing.Color.Black;
            this.btnkVDown.BorderColor = System.Drawing.Color.Red;
            this.btnkVDown.BorderWidth = 1;
            this.btnkVDown.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVDown.ColorStart = System.Drawing.Color.Red;
            this.btnkVDown.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnkVDown, "btnkVDown");
            this.btnkVDown.ForeColor = System.Drawing.Color.White;
            this.btnkVDown.Image = ((System.Drawing.Image)(resources.GetObject("btnkVDown.Image")));
            this.btnkVDown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVDown.ImagePressed")));
            this.btnkVDown.Name = "btnkVDown";
            this.btnkVDown.OffsetEnd = 0;
            this.btnkVDown.OffsetStart = 0;
            this.btnkVDown.Selected = true;
            this.btnkVDown.ShowKnob = false;
            this.btnkVDown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVDown.TextSecondary = "";
            this.btnkVDown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVDown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnkVDown.Click += new System.EventHandler(this.btnkVDown_Click);
            // 
            // btnkVUp
            // 
            this.btnkVUp.BackColor = System.Drawing.Color.Black;
            this.btnkVUp.BorderColor = System.Drawing.Color.Red;
            this.btnkVUp.BorderWidth = 1;
            this.btnkVUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVUp.ColorStart = System.Drawing.Color.Red;
            this.btnkVUp.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnkVUp, "btnkVUp");
            this.btnkVUp.ForeColor = System.Drawing.Color.White;
            this.btnkVUp.Image = ((System.Drawing.Image)(resources.GetObject("btnkVUp.Image")));
            this.btnkVUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVUp.ImagePressed")));
            this.btnkVUp.Name = "btnkVUp";
            this.btnkVUp.OffsetEnd = 0;
            this.btnkVUp.OffsetStart = 0;
            this.btnkVUp.Selected = true;
            this.btnkVUp.ShowKnob = false;
            this.btnkVUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVUp.TextSecondary = "";
            this.btnkVUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnkVUp.Click += new System.EventHandler(this.btnkVUp_Click);
            // 
            // btnmADown
            // 
            this.btnmADown.BackColor = System.Drawing.Color.Black;
            this.btnmADown.BorderColor = System.Drawing.Color.Red;
            this.btnmADown.BorderWidth = 1;
            this.btnmADown.ColorEnd = System.Drawing.Color.Blue;
            this.btnmADown.ColorStart = System.Drawing.Color.Red;
            this.btnmADown.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnmADown, "btnmADown");
            this.btnmADown.ForeColor = System.Drawing.Color.White;
            this.btnmADown.Image = ((System.Drawing.Image)(resources.GetObject("btnmADown.Image")));
            this.btnmADown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmADown.ImagePressed")));
            this.btnmADown.Name = "btnmADown";
            this.btnmADown.OffsetEnd = 0;
            this.btnmADown.OffsetStart = 0;
            this.btnmADown.Selected = true;
            this.btnmADown.ShowKnob = false;
            this.btnmADown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmADown.TextSecondary = "";
            this.btnmADown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmADown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnmADown.Click += new System.EventHandler(this.btnmADown_Click);
            // 
            // btnmAUp
            // 
            this.btnmAUp.BackColor = System.Drawing.Color.Black;
            this.btnmAUp.BorderColor = System.Drawing.Color.Red;
            this.btnmAUp.BorderWidth = 1;
            this.btnmAUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnmAUp.ColorStart = System.Drawing.Color.Red;
            this.btnmAUp.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnmAUp, "btnmAUp");
            this.btnmAUp.ForeColor = System.Drawing.Color.White;
            this.btnmAUp.Image = ((System.Drawing.Image)(resources.GetObject("btnmAUp.Image")));
            this.btnmAUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmAUp.ImagePressed")));
            this.btnmAUp.Name = "btnmAUp";
            this.btnmAUp.OffsetEnd = 0;
            this.btnmAUp.OffsetStart = 0;
            this.btnmAUp.Selected = true;
            this.btnmAUp.ShowKnob = false;
            this.btnmAUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmAUp.TextSecondary = "";
            this.btnmAUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmAUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnmAUp.Click += new System.EventHandler(this.btnmAUp_Click);
            // 
            // lblkV
            // 
            this.lblkV.AutoSize = false;
            this.lblkV.BackColor = System.Drawing.Color.Black;
            this.lblkV.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblkV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblkV.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblkV, "lblkV");
            this.lblkV.ForeColor = System.Drawing.Color.Lime;
            this.lblkV.Index = 0;
            this.lblkV.IsPressed = false;
            this.lblkV.Name = "lblkV";
            this.lblkV.PressedColor = System.Drawing.Color.Lime;
            this.lblkV.TextDefault = "";
            this.lblkV.TextSuffix = "kV";
            // 
            // lblmA
            // 
            this.lblmA.AutoSize = false;
            this.lblmA.BackColor = System.Drawing.Color.Black;
            this.lblmA.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblmA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblmA.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblmA, "lblmA");
            this.lblmA.ForeColor = System.Drawing.Color.Lime;
            this.lblmA.Index = 0;
            this.lblmA.IsPressed = false;
            this.lblmA.Name = "lblmA";
            this.lblmA.PressedColor = System.Drawing.Color.Lime;
            this.lblmA.TextDefault = "";
            this.lblmA.TextSuffix = "mA";
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = System.Drawing.Color.Black;
            this.pnlTasks.Controls.Add(this.panbuttonAdjustSensor);
            this.pnlTasks.Controls.Add(this.panbuttonVerifyAlignment);
            this.pnlTasks.Controls.Add(this.lblTasks);
            this.pnlTasks.Controls.Add(this.panbuttonCalibrate);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            // 
            // panbuttonAdjustSensor
            // 
            this.panbuttonAdjustSensor.BackColor = System.Drawing.Color.Black;
            this.panbuttonAdjustSensor.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonAdjustSensor, "panbuttonAdjustSensor");
            this.panbuttonAdjustSensor.ForeColor = System.Drawing.Color.White;
            this.panbuttonAdjustSensor.Name = "panbuttonAdjustSensor";
            this.panbuttonAdjustSensor.Selected = true;
            this.panbuttonAdjustSensor.ShowKnob = true;
            this.panbuttonAdjustSensor.TextShadow = true;
            this.panbuttonAdjustSensor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonAdjustSensor_MouseDown);
            // 
            // panbuttonVerifyAlignment
            // 
            this.panbuttonVerifyAlignment.BackColor = System.Drawing.Color.Black;
            this.panbuttonVerifyAlignment.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonVerifyAlignment, "panbuttonVerifyAlignment");
            this.panbuttonVerifyAlignment.ForeColor = System.Drawing.Color.White;
            this.panbuttonVerifyAlignment.Name = "panbuttonVerifyAlignment";
            this.panbuttonVerifyAlignment.Selected = true;
            this.panbuttonVerifyAlignment.ShowKnob = true;
            this.panbuttonVerifyAlignment.TextShadow = true;
            this.panbuttonVerifyAlignment.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonVerifyAlignment_MouseDown);
            // 
            // lblTasks
            // 
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = System.Drawing.Color.White;
            this.lblTasks.Name = "lblTasks";
            // 
            // panbuttonCalibrate
            // 
            this.panbuttonCalibrate.BackColor = System.Drawing.Color.Black;
            this.panbuttonCalibrate.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCalibrate, "panbuttonCalibrate");
            this.panbuttonCalibrate.ForeColor = System.Drawing.Color.White;
            this.panbuttonCalibrate.Name = "panbuttonCalibrate";
            this.panbuttonCalibrate.Selected = true;
            this.panbuttonCalibrate.ShowKnob = true;
            this.panbuttonCalibrate.TextShadow = true;
            this.panbuttonCalibrate.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonCalibrate_MouseDown);
            // 
            // pnlStatistics
            // 
            this.pnlStatistics.BackColor = System.Drawing.Color.Black;
            this.pnlStatistics.Controls.Add(this.panbuttonMoving);
            this.pnlStatistics.Controls.Add(this.lblAligned);
            this.pnlStatistics.Controls.Add(this.lblCooling);
            this.pnlStatistics.Controls.Add(this.lblReady);
            this.pnlStatistics.Controls.Add(this.lblExposing);
            this.pnlStatistics.Controls.Add(this.lblCalibrated);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            // 
            // panbuttonMoving
            // 
            this.panbuttonMoving.BackColor = System.Drawing.Color.Black;
            this.panbuttonMoving.EnableSound = false;
            resources.ApplyResources(this.panbuttonMoving, "panbuttonMoving");
            this.panbuttonMoving.ForeColor = System.Drawing.Color.Gray;
            this.panbuttonMoving.Name = "panbuttonMoving";
            this.panbuttonMoving.Selected = true;
            this.panbuttonMoving.TextShadow = false;
            // 
            // lblAligned
            // 
            resources.ApplyResources(this.lblAligned, "lblAligned");
            this.lblAligned.ForeColor = System.Drawing.Color.Gray;
            this.lblAligned.Name = "lblAligned";
            // 
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            // 
            // scrollingText1
            // 
            this.scrollingText1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = System.Drawing.Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            // 
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonFinish_MouseDown);
            // 
            // panbuttonContinue
            // 
            this.panbuttonContinue.BackColor = System.Drawing.Color.Black;
            this.panbuttonContinue.EnableSound = true;
            resources.ApplyResources(this.panbuttonContinue, "panbuttonContinue");
            this.panbuttonContinue.ForeColor = System.Drawing.Color.White;
            this.panbuttonContinue.Name = "panbuttonContinue";
            this.panbuttonContinue.Selected = true;
            this.panbuttonContinue.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonContinue_MouseDown);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // pswOffset
            // 
            this.pswOffset.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pswOffset, "pswOffset");
            this.pswOffset.ForeColor = System.Drawing.Color.SteelBlue;
            this.pswOffset.Name = "pswOffset";
            this.pswOffset.TextSecondary = "OFF";
            this.pswOffset.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pswOffset.OnSelectionChanged += new System.EventHandler(this.pswOffset_OnSelectionChanged);
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // srvc_Sensor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pswOffset);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.panbuttonContinue);
            this.Controls.Add(this.pnlVoltageCurrent);
            this.Controls.Add(this.pnlTasks);
            this.Controls.Add(this.pnlStatistics);
            this.Controls.Add(this.stbStatus);
            resources.ApplyResources(this, "$this");
            this.Name = "srvc_Sensor";
            this.pnlVoltageCurrent.ResumeLayout(false);
            this.pnlTasks.ResumeLayout(false);
            this.pnlStatistics.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lblExposing;
        private System.Windows.Forms.Label lblCooling;
        public PanButton btnkVDown;
        private System.Windows.Forms.Label lblCalibrated;
        public PanButton btnkVUp;
        public PanButton btnmADown;
        private System.Windows.Forms.PictureBox pictureBox1;
        public PanButton btnmAUp;
        private System.Windows.Forms.Label lblReady;
        private PanButton panbuttonFinish;
        public VoltageCurrent lblkV;
        private System.Windows.Forms.PictureBox pbPanelExpander;
        public VoltageCurrent lblmA;
        private System.Windows.Forms.Panel pnlVoltageCurrent;
        private System.Windows.Forms.Panel pnlTasks;
        private System.Windows.Forms.Label lblTasks;
        private PanButton panbuttonCalibrate;
        private System.Windows.Forms.Panel pnlStatistics;
        private System.Windows.Forms.PictureBox pictureBox4;
        private PanButton panbuttonContinue;
        private ScrollingText scrollingText1;
        private System.Windows.Forms.Label lblAligned;
        private PanButton panbuttonVerifyAlignment;
        private PanButton panbuttonAdjustSensor;
        private System.Windows.Forms.Label label1;
        private PanSwitch pswOffset;
        private PanButton panbuttonMoving;
        private ScrollingTextBorder stbStatus;
    }
}
