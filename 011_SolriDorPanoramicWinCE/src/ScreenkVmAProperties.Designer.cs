namespace SolriDor.Panoramic.WinCE
{
    partial class ScreenkVmAProperties
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenkVmAProperties));
            this.label1_en = new System.Windows.Forms.Label();
            this.lblMinimum = new System.Windows.Forms.Label();
            this.lblMaximum = new System.Windows.Forms.Label();
            this.lblProfileCheck = new System.Windows.Forms.Label();
            this.pbWarning = new System.Windows.Forms.PictureBox();
            this.psPANTMJ = new PanSwitch();
            this.panbuttonReset = new PanButton();
            this.btnClose = new PanButton();
            this.btnIncrementUp = new PanButton();
            this.btnIncrementDown = new PanButton();
            this.lblMax_kV = new VoltageCurrent();
            this.lblMax_mA = new VoltageCurrent();
            this.lblMin_mA = new VoltageCurrent();
            this.lblMin_kV = new VoltageCurrent();
            this.SuspendLayout();
            // 
            // label1_en
            // 
            this.label1_en.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.label1_en, "label1_en");
            this.label1_en.ForeColor = System.Drawing.Color.White;
            this.label1_en.Name = "label1_en";
            // 
            // lblMinimum
            // 
            this.lblMinimum.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblMinimum, "lblMinimum");
            this.lblMinimum.ForeColor = System.Drawing.Color.White;
            this.lblMinimum.Name = "lblMinimum";
            // 
            // lblMaximum
            // 
            this.lblMaximum.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblMaximum, "lblMaximum");
            this.lblMaximum.ForeColor = System.Drawing.Color.White;
            this.lblMaximum.Name = "lblMaximum";
            // 
            // lblProfileCheck
            // 
            resources.ApplyResources(this.lblProfileCheck, "lblProfileCheck");
            this.lblProfileCheck.ForeColor = System.Drawing.Color.White;
            this.lblProfileCheck.Name = "lblProfileCheck";
            // 
            // pbWarning
            // 
            resources.ApplyResources(this.pbWarning, "pbWarning");
            this.pbWarning.Name = "pbWarning";
            // 
            // psPANTMJ
            // 
            this.psPANTMJ.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.psPANTMJ, "psPANTMJ");
            this.psPANTMJ.ForeColor = System.Drawing.Color.SteelBlue;
            this.psPANTMJ.Name = "psPANTMJ";
            this.psPANTMJ.TextSecondary = "TMJ";
            this.psPANTMJ.TextSecondaryFont = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold);
            // 
            // panbuttonReset
            // 
            this.panbuttonReset.BackColor = System.Drawing.Color.Black;
            this.panbuttonReset.BorderColor = System.Drawing.Color.Red;
            this.panbuttonReset.BorderWidth = 1;
            this.panbuttonReset.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonReset.ColorStart = System.Drawing.Color.Red;
            this.panbuttonReset.DarkenAmount = 0.33D;
            resources.ApplyResources(this.panbuttonReset, "panbuttonReset");
            this.panbuttonReset.ForeColor = System.Drawing.Color.White;
            this.panbuttonReset.Name = "panbuttonReset";
            this.panbuttonReset.OffsetEnd = 0;
            this.panbuttonReset.OffsetStart = 0;
            this.panbuttonReset.Selected = true;
            this.panbuttonReset.ShowKnob = false;
            this.panbuttonReset.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonReset.TextLocalized = true;
            this.panbuttonReset.TextSecondary = "";
            this.panbuttonReset.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonReset.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonReset.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonReset_MouseDown);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Black;
            this.btnClose.BorderColor = System.Drawing.Color.Red;
            this.btnClose.BorderWidth = 1;
            this.btnClose.ColorEnd = System.Drawing.Color.Blue;
            this.btnClose.ColorStart = System.Drawing.Color.Red;
            this.btnClose.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Name = "btnClose";
            this.btnClose.OffsetEnd = 0;
            this.btnClose.OffsetStart = 0;
            this.btnClose.Selected = true;
            this.btnClose.ShowKnob = false;
            this.btnClose.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnClose.TextLocalized = true;
            this.btnClose.TextSecondary = "";
            this.btnClose.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnClose.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnIncrementUp
            // 
            this.btnIncrementUp.BackColor = System.Drawing.Color.Black;
            this.btnIncrementUp.BorderColor = System.Drawing.Color.Red;
            this.btnIncrementUp.BorderWidth = 1;
            this.btnIncrementUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnIncrementUp.ColorStart = System.Drawing.Color.Red;
            this.btnIncrementUp.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnIncrementUp, "btnIncrementUp");
            this.btnIncrementUp.ForeColor = System.Drawing.Color.White;
            this.btnIncrementUp.Image = ((System.Drawing.Image)(resources.GetObject("btnIncrementUp.Image")));
            this.btnIncrementUp.ImageNotSelected = null;
            this.btnIncrementUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnIncrementUp.ImagePressed")));
            this.btnIncrementUp.Name = "btnIncrementUp";
            this.btnIncrementUp.OffsetEnd = 0;
            this.btnIncrementUp.OffsetStart = 0;
            this.btnIncrementUp.Selected = true;
            this.btnIncrementUp.ShowKnob = false;
            this.btnIncrementUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnIncrementUp.TextSecondary = "";
            this.btnIncrementUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnIncrementUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnIncrementUp.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnIncrementUp_MouseDown);
            // 
            // btnIncrementDown
            // 
            this.btnIncrementDown.BackColor = System.Drawing.Color.Black;
            this.btnIncrementDown.BorderColor = System.Drawing.Color.Red;
            this.btnIncrementDown.BorderWidth = 1;
            this.btnIncrementDown.ColorEnd = System.Drawing.Color.Blue;
            this.btnIncrementDown.ColorStart = System.Drawing.Color.Red;
            this.btnIncrementDown.DarkenAmount = 0.33D;
            resources.ApplyResources(this.btnIncrementDown, "btnIncrementDown");
            this.btnIncrementDown.ForeColor = System.Drawing.Color.White;
            this.btnIncrementDown.Image = ((System.Drawing.Image)(resources.GetObject("btnIncrementDown.Image")));
            this.btnIncrementDown.ImageNotSelected = null;
            this.btnIncrementDown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnIncrementDown.ImagePressed")));
            this.btnIncrementDown.Name = "btnIncrementDown";
            this.btnIncrementDown.OffsetEnd = 0;
            this.btnIncrementDown.OffsetStart = 0;
            this.btnIncrementDown.Selected = true;
            this.btnIncrementDown.ShowKnob = false;
            this.btnIncrementDown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnIncrementDown.TextSecondary = "";
            this.btnIncrementDown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnIncrementDown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnIncrementDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnIncrementDown_MouseDown);
            // 
            // lblMax_kV
            // 
            this.lblMax_kV.AutoSize = false;
            this.lblMax_kV.BackColor = System.Drawing.Color.Black;
            this.lblMax_kV.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblMax_kV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMax_kV.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblMax_kV, "lblMax_kV");
            this.lblMax_kV.ForeColor = System.Drawing.Color.Lime;
            this.lblMax_kV.Index = 0;
            this.lblMax_kV.IsPressed = false;
            this.lblMax_kV.Name = "lblMax_kV";
            this.lblMax_kV.PressedColor = System.Drawing.Color.White;
            this.lblMax_kV.TextDefault = "";
            this.lblMax_kV.TextSuffix = "kV";
            this.lblMax_kV.Click += new System.EventHandler(this.lblMax_kV_Click);
            // 
            // lblMax_mA
            // 
            this.lblMax_mA.AutoSize = false;
            this.lblMax_mA.BackColor = System.Drawing.Color.Black;
            this.lblMax_mA.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblMax_mA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMax_mA.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblMax_mA, "lblMax_mA");
            this.lblMax_mA.ForeColor = System.Drawing.Color.Lime;
            this.lblMax_mA.Index = 0;
            this.lblMax_mA.IsPressed = false;
            this.lblMax_mA.Name = "lblMax_mA";
            this.lblMax_mA.PressedColor = System.Drawing.Color.White;
            this.lblMax_mA.TextDefault = "";
            this.lblMax_mA.TextSuffix = "mA";
            this.lblMax_mA.Click += new System.EventHandler(this.lblMax_mA_Click);
            // 
            // lblMin_mA
            // 
            this.lblMin_mA.AutoSize = false;
            this.lblMin_mA.BackColor = System.Drawing.Color.Black;
            this.lblMin_mA.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblMin_mA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMin_mA.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblMin_mA, "lblMin_mA");
            this.lblMin_mA.ForeColor = System.Drawing.Color.Lime;
            this.lblMin_mA.Index = 0;
            this.lblMin_mA.IsPressed = false;
            this.lblMin_mA.Name = "lblMin_mA";
            this.lblMin_mA.PressedColor = System.Drawing.Color.White;
            this.lblMin_mA.TextDefault = "";
            this.lblMin_mA.TextSuffix = "mA";
            this.lblMin_mA.Click += new System.EventHandler(this.lblMin_mA_Click);
            // 
            // lblMin_kV
            // 
            this.lblMin_kV.AutoSize = false;
            this.lblMin_kV.BackColor = System.Drawing.Color.Black;
            this.lblMin_kV.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblMin_kV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblMin_kV.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblMin_kV, "lblMin_kV");
            this.lblMin_kV.ForeColor = System.Drawing.Color.Lime;
            this.lblMin_kV.Index = 0;
            this.lblMin_kV.IsPressed = false;
            this.lblMin_kV.Name = "lblMin_kV";
            this.lblMin_kV.PressedColor = System.Drawing.Color.White;
            this.lblMin_kV.TextDefault = "";
            this.lblMin_kV.TextSuffix = "kV";
            this.lblMin_kV.Click += new System.EventHandler(this.lblMin_kV_Click);
            // 
            // ScreenkVmAProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pbWarning);
            this.Controls.Add(this.lblProfileCheck);
            this.Controls.Add(this.psPANTMJ);
            this.Controls.Add(this.panbuttonReset);
            this.Controls.Add(this.lblMin_mA);
            this.Controls.Add(this.lblMin_kV);
            this.Controls.Add(this.lblMax_mA);
            this.Controls.Add(this.lblMax_kV);
            this.Controls.Add(this.btnIncrementDown);
            this.Controls.Add(this.btnIncrementUp);
            this.Controls.Add(this.lblMinimum);
            this.Controls.Add(this.lblMaximum);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1_en);
            this.Name = "ScreenkVmAProperties";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1_en;
        public PanButton btnClose;
        public PanButton btnIncrementUp;
        public PanButton btnIncrementDown;
        public VoltageCurrent lblMax_kV;
        public VoltageCurrent lblMax_mA;
        public VoltageCurrent lblMin_mA;
        public VoltageCurrent lblMin_kV;
        public PanButton panbuttonReset;
        public PanSwitch psPANTMJ;
        private System.Windows.Forms.Label lblProfileCheck;
        private System.Windows.Forms.PictureBox pbWarning;
        public System.Windows.Forms.Label lblMinimum;
        public System.Windows.Forms.Label lblMaximum;
    }
}
