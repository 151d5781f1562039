/*
 * First page of the add-device wizard. Two radio buttons let the user pick a new or an existing
 * device, and both constructors preselect the new-device option. When the page is activated it
 * enables only Next and Cancel. The Next handler turns the choice into a "YES" or "NO" string, and
 * going Back clears the wizard's connection type.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SolriDor.Common;

namespace SolriDor.Wizard
{
    public class AddDevice_Step1 : InteriorWizardPage
    {      
        private Add_Device WizParent = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private RadioButton rbNewDevice;
        private RadioButton rbExistingDevice;
        private Label label1;
        private Label label5;

        public AddDevice_Step1()
        {
            InitializeComponent();
            // Selecting here means that, until the user changes it, rbNewDevice is checked and
            // OnWizardNext answers "YES".
            rbNewDevice.Select();
        }

        public AddDevice_Step1(WizardForm parent)
        {
            InitializeComponent();
            rbNewDevice.Select();
            // The explicit cast throws InvalidCastException when the supplied form is not an
            // Add_Device. The parameterless constructor leaves WizParent null.
            WizParent = (Add_Device)parent;
        }


        public override bool OnSetActive()
        {
            if (!base.OnSetActive())
            {
                return false;
            }
            Wizard.SetWizardButtons(WizardButton.Next | WizardButton.Cancel);
            return true;
        }

        public override string OnWizardNext()
        {
            // Only the two radio buttons decide the result: "YES" when rbNewDevice is checked,
            // otherwise "NO".
            if (rbNewDevice.Checked)
                return "YES";
            else
                return ("NO");
        }

        public override string OnWizardBack()
        {
            // Reset before the base Back handling runs, so the shared wizard holds NotDefined once
            // this step is left backwards.
            Wizard.ConnectionType = DeviceConnectionType.NotDefined;
            return base.OnWizardBack();
        }

        #region designer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddDevice_Step1));
            this.rbNewDevice = new System.Windows.Forms.RadioButton();
            this.rbExistingDevice = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // rbNewDevice
            // 
            resources.ApplyResources(this.rbNewDevice, "rbNewDevice");
            this.rbNewDevice.BackColor = System.Drawing.Color.Transparent;
            this.rbNewDevice.Name = "rbNewDevice";
            this.rbNewDevice.TabStop = true;
            this.rbNewDevice.UseVisualStyleBackColor = false;
            // 
            // rbExistingDevice
            // 
            resources.ApplyResources(this.rbExistingDevice, "rbExistingDevice");
            this.rbExistingDevice.BackColor = System.Drawing.Color.Transparent;
            this.rbExistingDevice.Name = "rbExistingDevice";
            this.rbExistingDevice.TabStop = true;
            this.rbExistingDevice.UseVisualStyleBackColor = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label1.Name = "label1";
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label5.Name = "label5";
            // 
            // AddDevice_Step1
            // 
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbExistingDevice);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.rbNewDevice);
            this.Name = "AddExisting_Step11";
            this.Controls.SetChildIndex(this.rbNewDevice, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.rbExistingDevice, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.headerPanel, 0);
            this.Controls.SetChildIndex(this.headerSeparator, 0);
            this.Controls.SetChildIndex(this.headerPicture, 0);
            this.headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
