using System.Drawing;
namespace SolriDor.Panoramic.WinCE
{
    partial class FormMessage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMessage));
            this.lbCaption = new System.Windows.Forms.Label();
            this.pnlOK = new System.Windows.Forms.Panel();
            this.btnOK = new SolriDor.Panoramic.WinCE.PanButton();
            this.pnlYesNo = new System.Windows.Forms.Panel();
            this.btnNo = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnYes = new SolriDor.Panoramic.WinCE.PanButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pbMessageImage = new System.Windows.Forms.PictureBox();
            this.panbuttonMessageCenter = new SolriDor.Panoramic.WinCE.PanButton();
            this.pnlOKCancel = new System.Windows.Forms.Panel();
            this.btn_OKCancel_Cancel = new SolriDor.Panoramic.WinCE.PanButton();
            this.btn_OKCancel_OK = new SolriDor.Panoramic.WinCE.PanButton();
            this.label1 = new System.Windows.Forms.Label();
            this.pbTitleArea = new System.Windows.Forms.PictureBox();
            this.pnlOK.SuspendLayout();
            this.pnlYesNo.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pnlOKCancel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbCaption
            // 
            this.lbCaption.BackColor = System.Drawing.Color.Gold;
            resources.ApplyResources(this.lbCaption, "lbCaption");
            this.lbCaption.ForeColor = System.Drawing.Color.White;
            this.lbCaption.Name = "lbCaption";
            // 
            // pnlOK
            // 
            this.pnlOK.BackColor = System.Drawing.Color.Black;
            this.pnlOK.Controls.Add(this.btnOK);
            resources.ApplyResources(this.pnlOK, "pnlOK");
            this.pnlOK.Name = "pnlOK";
            this.pnlOK.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlOK_Paint);
            this.pnlOK.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.pnlOK.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.pnlOK.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.Black;
            this.btnOK.BorderColor = System.Drawing.Color.Red;
            this.btnOK.BorderWidth = 1;
            this.btnOK.ColorEnd = System.Drawing.Color.Blue;
            this.btnOK.ColorStart = System.Drawing.Color.Red;
            this.btnOK.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Image = ((System.Drawing.Image)(resources.GetObject("btnOK.Image")));
            this.btnOK.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnOK.ImagePressed")));
            this.btnOK.Name = "btnOK";
            this.btnOK.OffsetEnd = 0;
            this.btnOK.OffsetStart = 0;
            this.btnOK.Selected = true;
            this.btnOK.ShowKnob = false;
            this.btnOK.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnOK.TextSecondary = "";
            this.btnOK.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnOK.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // pnlYesNo
            // 
            this.pnlYesNo.BackColor = System.Drawing.Color.Black;
            this.pnlYesNo.Controls.Add(this.btnNo);
            this.pnlYesNo.Controls.Add(this.btnYes);
            resources.ApplyResources(this.pnlYesNo, "pnlYesNo");
            this.pnlYesNo.Name = "pnlYesNo";
            this.pnlYesNo.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlYesNo_Paint);
            this.pnlYesNo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.pnlYesNo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.pnlYesNo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // btnNo
            // 
            this.btnNo.BackColor = System.Drawing.Color.Black;
            this.btnNo.BorderColor = System.Drawing.Color.Red;
            this.btnNo.BorderWidth = 1;
            this.btnNo.ColorEnd = System.Drawing.Color.Blue;
            this.btnNo.ColorStart = System.Drawing.Color.Red;
            this.btnNo.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnNo, "btnNo");
            this.btnNo.ForeColor = System.Drawing.Color.White;
            this.btnNo.Image = ((System.Drawing.Image)(resources.GetObject("btnNo.Image")));
            this.btnNo.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnNo.ImagePressed")));
            this.btnNo.Name = "btnNo";
            this.btnNo.OffsetEnd = 0;
            this.btnNo.OffsetStart = 0;
            this.btnNo.Selected = true;
            this.btnNo.ShowKnob = false;
            this.btnNo.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnNo.TextSecondary = "";
            this.btnNo.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnNo.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // btnYes
            // 
            this.btnYes.BackColor = System.Drawing.Color.Black;
            this.btnYes.BorderColor = System.Drawing.Color.Red;
            this.btnYes.BorderWidth = 1;
            this.btnYes.ColorEnd = System.Drawing.Color.Blue;
            this.btnYes.ColorStart = System.Drawing.Color.Red;
            this.btnYes.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnYes, "btnYes");
            this.btnYes.ForeColor = System.Drawing.Color.White;
            this.btnYes.Image = ((System.Drawing.Image)(resources.GetObject("btnYes.Image")));
            this.btnYes.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnYes.ImagePressed")));
            this.btnYes.Name = "btnYes";
            this.btnYes.OffsetEnd = 0;
            this.btnYes.OffsetStart = 0;
            this.btnYes.Selected = true;
            this.btnYes.ShowKnob = false;
            this.btnYes.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnYes.TextSecondary = "";
            this.btnYes.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnYes.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Controls.Add(this.pbMessageImage);
            this.panel1.Controls.Add(this.panbuttonMessageCenter);
            this.panel1.Controls.Add(this.pnlOKCancel);
            this.panel1.Controls.Add(this.pnlOK);
            this.panel1.Controls.Add(this.pnlYesNo);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.panel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // pbMessageImage
            // 
            resources.ApplyResources(this.pbMessageImage, "pbMessageImage");
            this.pbMessageImage.Name = "pbMessageImage";
            // 
            // panbuttonMessageCenter
            // 
            this.panbuttonMessageCenter.BackColor = System.Drawing.Color.Black;
            this.panbuttonMessageCenter.ForeColor = System.Drawing.Color.White;
            this.panbuttonMessageCenter.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonMessageCenter.Image")));
            this.panbuttonMessageCenter.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonMessageCenter.ImagePressed")));
            resources.ApplyResources(this.panbuttonMessageCenter, "panbuttonMessageCenter");
            this.panbuttonMessageCenter.Name = "panbuttonMessageCenter";
            this.panbuttonMessageCenter.Selected = true;
            this.panbuttonMessageCenter.Click += new System.EventHandler(this.panbuttonMessageCenter_Click);
            // 
            // pnlOKCancel
            // 
            this.pnlOKCancel.BackColor = System.Drawing.Color.Black;
            this.pnlOKCancel.Controls.Add(this.btn_OKCancel_Cancel);
            this.pnlOKCancel.Controls.Add(this.btn_OKCancel_OK);
            resources.ApplyResources(this.pnlOKCancel, "pnlOKCancel");
            this.pnlOKCancel.Name = "pnlOKCancel";
            this.pnlOKCancel.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlOKCancel_Paint);
            this.pnlOKCancel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.pnlOKCancel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.pnlOKCancel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // btn_OKCancel_Cancel
            // 
            this.btn_OKCancel_Cancel.BackColor = System.Drawing.Color.Black;
            this.btn_OKCancel_Cancel.BorderColor = System.Drawing.Color.Red;
            this.btn_OKCancel_Cancel.BorderWidth = 1;
            this.btn_OKCancel_Cancel.ColorEnd = System.Drawing.Color.Blue;
            this.btn_OKCancel_Cancel.ColorStart = System.Drawing.Color.Red;
            this.btn_OKCancel_Cancel.DarkenAmount = 0.33;
            resources.ApplyResources(this.btn_OKCancel_Cancel, "btn_OKCancel_Cancel");
            this.btn_OKCancel_Cancel.ForeColor = System.Drawing.Color.White;
            this.btn_OKCancel_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("btn_OKCancel_Cancel.Image")));
            this.btn_OKCancel_Cancel.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btn_OKCancel_Cancel.ImagePressed")));
            this.btn_OKCancel_Cancel.Name = "btn_OKCancel_Cancel";
            this.btn_OKCancel_Cancel.OffsetEnd = 0;
            this.btn_OKCancel_Cancel.OffsetStart = 0;
            this.btn_OKCancel_Cancel.Selected = true;
            this.btn_OKCancel_Cancel.ShowKnob = false;
            this.btn_OKCancel_Cancel.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btn_OKCancel_Cancel.TextSecondary = "";
            this.btn_OKCancel_Cancel.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btn_OKCancel_Cancel.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btn_OKCancel_Cancel.Click += new System.EventHandler(this.btn_OKCancel_Cancel_Click);
            // 
            // btn_OKCancel_OK
            // 
            this.btn_OKCancel_OK.BackColor = System.Drawing.Color.Black;
            this.btn_OKCancel_OK.BorderColor = System.Drawing.Color.Red;
            this.btn_OKCancel_OK.BorderWidth = 1;
            this.btn_OKCancel_OK.ColorEnd = System.Drawing.Color.Blue;
            this.btn_OKCancel_OK.ColorStart = System.Drawing.Color.Red;
            this.btn_OKCancel_OK.DarkenAmount = 0.33;
            resources.ApplyResources(this.btn_OKCancel_OK, "btn_OKCancel_OK");
            this.btn_OKCancel_OK.ForeColor = System.Drawing.Color.White;
            this.btn_OKCancel_OK.Image = ((System.Drawing.Image)(resources.GetObject("btn_OKCancel_OK.Image")));
            this.btn_OKCancel_OK.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btn_OKCancel_OK.ImagePressed")));
            this.btn_OKCancel_OK.Name = "btn_OKCancel_OK";
            this.btn_OKCancel_OK.OffsetEnd = 0;
            this.btn_OKCancel_OK.OffsetStart = 0;
            this.btn_OKCancel_OK.Selected = true;
            this.btn_OKCancel_OK.ShowKnob = false;
            this.btn_OKCancel_OK.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btn_OKCancel_OK.TextSecondary = "";
            this.btn_OKCancel_OK.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btn_OKCancel_OK.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btn_OKCancel_OK.Click += new System.EventHandler(this.btn_OKCancel_OK_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // pbTitleArea
            // 
            this.pbTitleArea.BackColor = System.Drawing.Color.Gold;
            resources.ApplyResources(this.pbTitleArea, "pbTitleArea");
            this.pbTitleArea.Name = "pbTitleArea";
            this.pbTitleArea.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            this.pbTitleArea.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            this.pbTitleArea.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseUp);
            // 
            // FormMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.LightGray;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.lbCaption);
            this.Controls.Add(this.pbTitleArea);
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMessage";
            this.TopMost = true;
            this.pnlOK.ResumeLayout(false);
            this.pnlYesNo.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.pnlOKCancel.ResumeLayout(false);
            this.ResumeLayout(false);
    
        }

        public PanButton btnOK;
        public PanButton btnNo;
        public PanButton btnYes;
        public PanButton btn_OKCancel_Cancel;
        public PanButton btn_OKCancel_OK;
        private PanButton panbuttonMessageCenter;
        private System.Windows.Forms.Label lbCaption;
        private System.Windows.Forms.Panel pnlOK;
        private System.Windows.Forms.Panel pnlYesNo;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pbTitleArea;
        private System.Windows.Forms.Panel pnlOKCancel;
        private System.Windows.Forms.PictureBox pbMessageImage;
    }
}
