namespace SolriDor.Panoramic.WinCE
{
    partial class PanSelector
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanSelector));
            this.panSensor_Selected = new System.Windows.Forms.PictureBox();
            this.panOverhead_Selected = new System.Windows.Forms.PictureBox();
            this.pbPanoramic = new System.Windows.Forms.PictureBox();
            this.panSensor_UnSelected = new System.Windows.Forms.PictureBox();
            this.panTubeHead_UnSelected = new System.Windows.Forms.PictureBox();
            this.panTubeHead_Selected = new System.Windows.Forms.PictureBox();
            this.panControlModule_UnSelected = new System.Windows.Forms.PictureBox();
            this.panControlModule_Selected = new System.Windows.Forms.PictureBox();
            this.panOverhead_Unselected = new System.Windows.Forms.PictureBox();
            this.panPatientTable_UnSelected = new System.Windows.Forms.PictureBox();
            this.panPatientTable_Selected = new System.Windows.Forms.PictureBox();
            this.panColumn_Unselected = new System.Windows.Forms.PictureBox();
            this.panColumn_Selected = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // panSensor_Selected
            // 
            this.panSensor_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panSensor_Selected.Image")));
            this.panSensor_Selected.Location = new System.Drawing.Point(108, 90);
            this.panSensor_Selected.Name = "panSensor_Selected";
            this.panSensor_Selected.Size = new System.Drawing.Size(41, 78);
            // 
            // panOverhead_Selected
            // 
            this.panOverhead_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panOverhead_Selected.Image")));
            this.panOverhead_Selected.Location = new System.Drawing.Point(59, 3);
            this.panOverhead_Selected.Name = "panOverhead_Selected";
            this.panOverhead_Selected.Size = new System.Drawing.Size(192, 62);
            // 
            // pbPanoramic
            // 
            this.pbPanoramic.Image = ((System.Drawing.Image)(resources.GetObject("pbPanoramic.Image")));
            this.pbPanoramic.Location = new System.Drawing.Point(0, 0);
            this.pbPanoramic.Name = "pbPanoramic";
            this.pbPanoramic.Size = new System.Drawing.Size(266, 480);
            this.pbPanoramic.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbPanoramic_MouseDown);
            // 
            // panSensor_UnSelected
            // 
            this.panSensor_UnSelected.Image = ((System.Drawing.Image)(resources.GetObject("panSensor_UnSelected.Image")));
            this.panSensor_UnSelected.Location = new System.Drawing.Point(108, 90);
            this.panSensor_UnSelected.Name = "panSensor_UnSelected";
            this.panSensor_UnSelected.Size = new System.Drawing.Size(41, 78);
            this.panSensor_UnSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panSensor_UnSelected_MouseDown);
            // 
            // panTubeHead_UnSelected
            // 
            this.panTubeHead_UnSelected.Image = ((System.Drawing.Image)(resources.GetObject("panTubeHead_UnSelected.Image")));
            this.panTubeHead_UnSelected.Location = new System.Drawing.Point(13, 119);
            this.panTubeHead_UnSelected.Name = "panTubeHead_UnSelected";
            this.panTubeHead_UnSelected.Size = new System.Drawing.Size(75, 77);
            this.panTubeHead_UnSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panTubeHead_UnSelected_MouseDown);
            // 
            // panTubeHead_Selected
            // 
            this.panTubeHead_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panTubeHead_Selected.Image")));
            this.panTubeHead_Selected.Location = new System.Drawing.Point(13, 119);
            this.panTubeHead_Selected.Name = "panTubeHead_Selected";
            this.panTubeHead_Selected.Size = new System.Drawing.Size(75, 77);
            // 
            // panControlModule_UnSelected
            // 
            this.panControlModule_UnSelected.Image = ((System.Drawing.Image)(resources.GetObject("panControlModule_UnSelected.Image")));
            this.panControlModule_UnSelected.Location = new System.Drawing.Point(190, 210);
            this.panControlModule_UnSelected.Name = "panControlModule_UnSelected";
            this.panControlModule_UnSelected.Size = new System.Drawing.Size(42, 37);
            this.panControlModule_UnSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panControlModule_UnSelected_MouseDown);
            // 
            // panControlModule_Selected
            // 
            this.panControlModule_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panControlModule_Selected.Image")));
            this.panControlModule_Selected.Location = new System.Drawing.Point(190, 210);
            this.panControlModule_Selected.Name = "panControlModule_Selected";
            this.panControlModule_Selected.Size = new System.Drawing.Size(42, 37);
            // 
            // panOverhead_Unselected
            // 
            this.panOverhead_Unselected.Image = ((System.Drawing.Image)(resources.GetObject("panOverhead_Unselected.Image")));
            this.panOverhead_Unselected.Location = new System.Drawing.Point(59, 3);
            this.panOverhead_Unselected.Name = "panOverhead_Unselected";
            this.panOverhead_Unselected.Size = new System.Drawing.Size(192, 62);
            this.panOverhead_Unselected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panOverhead_Unselected_MouseDown);
            // 
            // panPatientTable_UnSelected
            // 
            this.panPatientTable_UnSelected.Image = ((System.Drawing.Image)(resources.GetObject("panPatientTable_UnSelected.Image")));
            this.panPatientTable_UnSelected.Location = new System.Drawing.Point(89, 169);
            this.panPatientTable_UnSelected.Name = "panPatientTable_UnSelected";
            this.panPatientTable_UnSelected.Size = new System.Drawing.Size(122, 42);
            this.panPatientTable_UnSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panPatientTable_UnSelected_MouseDown);
            // 
            // panPatientTable_Selected
            // 
            this.panPatientTable_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panPatientTable_Selected.Image")));
            this.panPatientTable_Selected.Location = new System.Drawing.Point(89, 169);
            this.panPatientTable_Selected.Name = "panPatientTable_Selected";
            this.panPatientTable_Selected.Size = new System.Drawing.Size(122, 42);
            // 
            // panColumn_Unselected
            // 
            this.panColumn_Unselected.Image = ((System.Drawing.Image)(resources.GetObject("panColumn_Unselected.Image")));
            this.panColumn_Unselected.Location = new System.Drawing.Point(169, 311);
            this.panColumn_Unselected.Name = "panColumn_Unselected";
            this.panColumn_Unselected.Size = new System.Drawing.Size(92, 169);
            this.panColumn_Unselected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panColumn_Unselected_MouseDown);
            // 
            // panColumn_Selected
            // 
            this.panColumn_Selected.Image = ((System.Drawing.Image)(resources.GetObject("panColumn_Selected.Image")));
            this.panColumn_Selected.Location = new System.Drawing.Point(169, 311);
            this.panColumn_Selected.Name = "panColumn_Selected";
            this.panColumn_Selected.Size = new System.Drawing.Size(92, 169);
            // 
            // PanSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.panColumn_Unselected);
            this.Controls.Add(this.panColumn_Selected);
            this.Controls.Add(this.panPatientTable_UnSelected);
            this.Controls.Add(this.panControlModule_UnSelected);
            this.Controls.Add(this.panTubeHead_UnSelected);
            this.Controls.Add(this.panSensor_UnSelected);
            this.Controls.Add(this.panSensor_Selected);
            this.Controls.Add(this.panOverhead_Unselected);
            this.Controls.Add(this.panOverhead_Selected);
            this.Controls.Add(this.panTubeHead_Selected);
            this.Controls.Add(this.panControlModule_Selected);
            this.Controls.Add(this.pbPanoramic);
            this.Controls.Add(this.panPatientTable_Selected);
            this.Name = "PanSelector";
            this.Size = new System.Drawing.Size(266, 480);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox panSensor_Selected;
        private System.Windows.Forms.PictureBox panOverhead_Selected;
        private System.Windows.Forms.PictureBox pbPanoramic;
        private System.Windows.Forms.PictureBox panSensor_UnSelected;
        private System.Windows.Forms.PictureBox panTubeHead_UnSelected;
        private System.Windows.Forms.PictureBox panTubeHead_Selected;
        private System.Windows.Forms.PictureBox panControlModule_UnSelected;
        private System.Windows.Forms.PictureBox panControlModule_Selected;
        private System.Windows.Forms.PictureBox panOverhead_Unselected;
        private System.Windows.Forms.PictureBox panPatientTable_UnSelected;
        private System.Windows.Forms.PictureBox panPatientTable_Selected;
        private System.Windows.Forms.PictureBox panColumn_Unselected;
        private System.Windows.Forms.PictureBox panColumn_Selected;

        #region Delegates and Events

        #region EventHandler SelectionChanged

        /// <summary>
        ///  Handles what happens when SelectionChanged 
        /// </summary>
        public event System.EventHandler SelectionChanged;
        #endregion

        #endregion

        public PanSelector.Component SelectedComponent
        {
            get { return selectedComponent; }
            set { selectedComponent = value; }
        }
        private PanSelector.Component selectedComponent = Component.Workstation;

        public enum Component
        {
            None,
            RTC,
            TubeHead,
            Pan_Sensor,
            Ceph_Sensor,                   
            Control_Panel,
            Ext_Control_Panel,
            Workstation,
            PatientTable,
            Column,            
            Default,
            // Task groups of the service screen (same values as ScreenService.TaskGroup)
            ReturnToShipping = 11,
            Network = 12,
            Update = 13,
            LifeTest = 14,
            Messaging = 15,
            PatientEntry = 16
        }
    }
}
