namespace SolriDor.Panoramic.WinCE
{
    partial class srvc_Wands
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_Wands));
            this.panbuttonFinish = new SolriDor.Panoramic.WinCE.PanButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlTasks = new System.Windows.Forms.Panel();
            this.panbuttonReturnToFlag = new SolriDor.Panoramic.WinCE.PanButton();
            this.lblTasks = new System.Windows.Forms.Label();
            this.scrollingText1 = new SolriDor.Panoramic.WinCE.ScrollingText();
            this.pnlStatistics = new System.Windows.Forms.Panel();
            this.panbuttonHome = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonPending = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonMoving = new SolriDor.Panoramic.WinCE.PanButton();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.stbStatus = new SolriDor.Panoramic.WinCE.ScrollingTextBorder();
            this.pbWandsIn = new System.Windows.Forms.PictureBox();
            this.pbWandsOut = new System.Windows.Forms.PictureBox();
            this.pnlTasks.SuspendLayout();
            this.pnlStatistics.SuspendLayout();
            this.SuspendLayout();
            // 
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonFinish_MouseDown);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            // 
            // lblTitle
            // 
            this.lblTitle.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = System.Drawing.Color.Black;
            this.pnlTasks.Controls.Add(this.panbuttonReturnToFlag);
            this.pnlTasks.Controls.Add(this.lblTasks);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            // 
            // panbuttonReturnToFlag
            // 
            this.panbuttonReturnToFlag.BackColor = System.Drawing.Color.Black;
            this.panbuttonReturnToFlag.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonReturnToFlag, "panbuttonReturnToFlag");
            this.panbuttonReturnToFlag.ForeColor = System.Drawing.Color.White;
            this.panbuttonReturnToFlag.Name = "panbuttonReturnToFlag";
            this.panbuttonReturnToFlag.Selected = true;
            this.panbuttonReturnToFlag.ShowKnob = true;
            this.panbuttonReturnToFlag.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonReturnToFlag_MouseDown);
            // 
            // lblTasks
            // 
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = System.Drawing.Color.White;
            this.lblTasks.Name = "lblTasks";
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
            // pnlStatistics
            // 
            this.pnlStatistics.BackColor = System.Drawing.Color.Black;
            this.pnlStatistics.Controls.Add(this.panbuttonHome);
            this.pnlStatistics.Controls.Add(this.panbuttonPending);
            this.pnlStatistics.Controls.Add(this.panbuttonMoving);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            // 
            // panbuttonHome
            // 
            this.panbuttonHome.BackColor = System.Drawing.Color.Black;
            this.panbuttonHome.EnableSound = false;
            resources.ApplyResources(this.panbuttonHome, "panbuttonHome");
            this.panbuttonHome.ForeColor = System.Drawing.Color.Gray;
            this.panbuttonHome.Name = "panbuttonHome";
            this.panbuttonHome.Selected = true;
            this.panbuttonHome.TextShadow = false;
            // 
            // panbuttonPending
            // 
            this.panbuttonPending.BackColor = System.Drawing.Color.Black;
            this.panbuttonPending.EnableSound = false;
            resources.ApplyResources(this.panbuttonPending, "panbuttonPending");
            this.panbuttonPending.ForeColor = System.Drawing.Color.Gray;
            this.panbuttonPending.Name = "panbuttonPending";
            this.panbuttonPending.Selected = true;
            this.panbuttonPending.TextShadow = false;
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
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // pbWandsIn
            // 
            resources.ApplyResources(this.pbWandsIn, "pbWandsIn");
            this.pbWandsIn.Name = "pbWandsIn";
            // 
            // pbWandsOut
            // 
            resources.ApplyResources(this.pbWandsOut, "pbWandsOut");
            this.pbWandsOut.Name = "pbWandsOut";
            // 
            // srvc_Wands
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pbWandsOut);
            this.Controls.Add(this.pnlStatistics);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.pnlTasks);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.stbStatus);
            this.Controls.Add(this.pbWandsIn);
            this.Controls.Add(this.pictureBox1);
            this.Name = "srvc_Wands";
            resources.ApplyResources(this, "$this");
            this.pnlTasks.ResumeLayout(false);
            this.pnlStatistics.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Panel pnlTasks;
        private System.Windows.Forms.Label lblTasks;
        public PanButton panbuttonReturnToFlag;
        private ScrollingText scrollingText1;
        private System.Windows.Forms.Panel pnlStatistics;
        private System.Windows.Forms.PictureBox pictureBox4;
        private PanButton panbuttonHome;
        private PanButton panbuttonPending;
        private PanButton panbuttonMoving;
        private ScrollingTextBorder stbStatus;
        private System.Windows.Forms.PictureBox pbWandsIn;
        private System.Windows.Forms.PictureBox pbWandsOut;
        private PanButton panbuttonFinish;
    }
}
