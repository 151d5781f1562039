namespace SolriDor.Panoramic.WinCE
{
    partial class ScreenMessage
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenMessage));
            this.dgMessages = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.colTime = new System.Windows.Forms.DataGridTextBoxColumn();
            this.colComponent = new System.Windows.Forms.DataGridTextBoxColumn();
            this.colDescription = new System.Windows.Forms.DataGridTextBoxColumn();
            this.lblMessagesTitle = new System.Windows.Forms.Label();
            this.panbuttonExport = new SolriDor.Panoramic.WinCE.PanButton();
            this.panbuttonCenterSwitcher = new SolriDor.Panoramic.WinCE.PanButton();
            this.btnCloseScreen = new SolriDor.Panoramic.WinCE.PanButton();
            this.panSelectorMC = new SolriDor.Panoramic.WinCE.PanSelector();
            this.SuspendLayout();
            // 
            // dgMessages
            // 
            this.dgMessages.BackColor = System.Drawing.Color.White;
            this.dgMessages.BackgroundColor = System.Drawing.Color.Black;
            this.dgMessages.Font = new System.Drawing.Font("Arial", 10F);
            this.dgMessages.ForeColor = System.Drawing.Color.Black;
            this.dgMessages.Location = new System.Drawing.Point(268, 51);
            this.dgMessages.Name = "dgMessages";
            this.dgMessages.SelectionBackColor = System.Drawing.Color.Blue;
            this.dgMessages.SelectionForeColor = System.Drawing.Color.White;
            this.dgMessages.Size = new System.Drawing.Size(527, 355);
            this.dgMessages.TabIndex = 4;
            this.dgMessages.TableStyles.Add(this.dataGridTableStyle1);
            this.dgMessages.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgMessages_MouseDown);
            this.dgMessages.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dgMessages_KeyPress);
            this.dgMessages.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgMessages_KeyDown);
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.GridColumnStyles.Add(this.colTime);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.colComponent);
            this.dataGridTableStyle1.GridColumnStyles.Add(this.colDescription);
            this.dataGridTableStyle1.MappingName = "MessageCenter";
            // 
            // colTime
            // 
            this.colTime.Format = "";
            this.colTime.HeaderText = "Date and Time";
            this.colTime.MappingName = "Date";
            this.colTime.NullText = "";
            this.colTime.Width = 135;
            // 
            // colComponent
            // 
            this.colComponent.Format = "";
            this.colComponent.HeaderText = "Component";
            this.colComponent.MappingName = "Component";
            this.colComponent.NullText = "";
            this.colComponent.Width = 100;
            // 
            // colDescription
            // 
            this.colDescription.Format = "";
            this.colDescription.HeaderText = "Description";
            this.colDescription.MappingName = "Description";
            this.colDescription.NullText = "";
            this.colDescription.Width = 600;
            // 
            // lblMessagesTitle
            // 
            this.lblMessagesTitle.Font = new System.Drawing.Font("Tahoma", 18F);
            this.lblMessagesTitle.ForeColor = System.Drawing.Color.White;
            this.lblMessagesTitle.Location = new System.Drawing.Point(359, 13);
            this.lblMessagesTitle.Name = "lblMessagesTitle";
            this.lblMessagesTitle.Size = new System.Drawing.Size(343, 30);
            this.lblMessagesTitle.Text = "Message Center";
            this.lblMessagesTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panbuttonExport
            // 
            this.panbuttonExport.BackColor = System.Drawing.Color.Black;
            this.panbuttonExport.BorderColor = System.Drawing.Color.Red;
            this.panbuttonExport.BorderWidth = 1;
            this.panbuttonExport.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonExport.ColorStart = System.Drawing.Color.Red;
            this.panbuttonExport.DarkenAmount = 0.33D;
            this.panbuttonExport.Font = new System.Drawing.Font("Tahoma", 14F);
            this.panbuttonExport.ForeColor = System.Drawing.Color.White;
            this.panbuttonExport.Location = new System.Drawing.Point(598, 417);
            this.panbuttonExport.Name = "panbuttonExport";
            this.panbuttonExport.OffsetEnd = 0;
            this.panbuttonExport.OffsetStart = 0;
            this.panbuttonExport.Selected = true;
            this.panbuttonExport.ShowKnob = false;
            this.panbuttonExport.Size = new System.Drawing.Size(140, 60);
            this.panbuttonExport.TabIndex = 459;
            this.panbuttonExport.Text = "UI_BTN_EXPORT";
            this.panbuttonExport.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonExport.TextLocalized = true;
            this.panbuttonExport.TextSecondary = "";
            this.panbuttonExport.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonExport.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonExport.Visible = false;
            this.panbuttonExport.Click += new System.EventHandler(this.panbuttonExport_Click);
            // 
            // panbuttonCenterSwitcher
            // 
            this.panbuttonCenterSwitcher.BackColor = System.Drawing.Color.Black;
            this.panbuttonCenterSwitcher.Font = new System.Drawing.Font("Tahoma", 14F);
            this.panbuttonCenterSwitcher.ForeColor = System.Drawing.Color.White;
            this.panbuttonCenterSwitcher.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonCenterSwitcher.Image")));
            this.panbuttonCenterSwitcher.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonCenterSwitcher.ImagePressed")));
            this.panbuttonCenterSwitcher.Location = new System.Drawing.Point(738, 417);
            this.panbuttonCenterSwitcher.Name = "panbuttonCenterSwitcher";
            this.panbuttonCenterSwitcher.Selected = true;
            this.panbuttonCenterSwitcher.Size = new System.Drawing.Size(60, 60);
            this.panbuttonCenterSwitcher.TabIndex = 457;
            this.panbuttonCenterSwitcher.Visible = false;
            this.panbuttonCenterSwitcher.Click += new System.EventHandler(this.panbuttonCenterSwitcher_Click);
            // 
            // btnCloseScreen
            // 
            this.btnCloseScreen.BackColor = System.Drawing.Color.Black;
            this.btnCloseScreen.BorderColor = System.Drawing.Color.Red;
            this.btnCloseScreen.BorderWidth = 1;
            this.btnCloseScreen.ColorEnd = System.Drawing.Color.Blue;
            this.btnCloseScreen.ColorStart = System.Drawing.Color.Red;
            this.btnCloseScreen.DarkenAmount = 0.33D;
            this.btnCloseScreen.Font = new System.Drawing.Font("Tahoma", 14F);
            this.btnCloseScreen.ForeColor = System.Drawing.Color.White;
            this.btnCloseScreen.Location = new System.Drawing.Point(456, 417);
            this.btnCloseScreen.Name = "btnCloseScreen";
            this.btnCloseScreen.OffsetEnd = 0;
            this.btnCloseScreen.OffsetStart = 0;
            this.btnCloseScreen.Selected = true;
            this.btnCloseScreen.ShowKnob = false;
            this.btnCloseScreen.Size = new System.Drawing.Size(140, 60);
            this.btnCloseScreen.TabIndex = 199;
            this.btnCloseScreen.Text = "UI_BTN_CLOSE";
            this.btnCloseScreen.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnCloseScreen.TextLocalized = true;
            this.btnCloseScreen.TextSecondary = "";
            this.btnCloseScreen.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnCloseScreen.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnCloseScreen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnCloseScreen_MouseDown);
            // 
            // panSelectorMC
            // 
            this.panSelectorMC.Location = new System.Drawing.Point(-2, 0);
            this.panSelectorMC.Name = "panSelectorMC";
            this.panSelectorMC.Size = new System.Drawing.Size(266, 480);
            this.panSelectorMC.TabIndex = 5;
            this.panSelectorMC.SelectionChanged += new System.EventHandler(this.panSelectorMC_SelectionChanged);
            // 
            // ScreenMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.panbuttonExport);
            this.Controls.Add(this.panbuttonCenterSwitcher);
            this.Controls.Add(this.btnCloseScreen);
            this.Controls.Add(this.panSelectorMC);
            this.Controls.Add(this.lblMessagesTitle);
            this.Controls.Add(this.dgMessages);
            this.Name = "ScreenMessage";
            this.Size = new System.Drawing.Size(800, 480);
            this.ResumeLayout(false);
        }

        #endregion

        public System.Windows.Forms.DataGrid dgMessages;
        public System.Windows.Forms.DataGridTextBoxColumn colTime;
        public System.Windows.Forms.DataGridTextBoxColumn colComponent;
        public System.Windows.Forms.DataGridTextBoxColumn colDescription;
        private PanSelector panSelectorMC; //msg center selector
        private PanButton panbuttonCenterSwitcher;
        public PanButton btnCloseScreen;
        public PanButton panbuttonExport;
        public System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        public System.Windows.Forms.Label lblMessagesTitle;
    }
}
