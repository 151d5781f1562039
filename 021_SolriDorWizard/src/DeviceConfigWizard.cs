/*
 * Exterior wizard page showing one resource-driven label beside the inherited title and watermark.
 * When it becomes active, it enables only Next and Cancel.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Wizard
{
    public class DeviceConfigWizard : ExteriorWizardPage
    {
        private Label label;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceConfigWizard));
            this.label = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.UseCompatibleTextRendering = true;
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            // 
            // DeviceConfigWizard
            // 
            this.Controls.Add(this.label);
            this.Name = "DeviceConfigWizard";
            this.Controls.SetChildIndex(this.titleLabel, 0);
            this.Controls.SetChildIndex(this.watermarkPicture, 0);
            this.Controls.SetChildIndex(this.label, 0);
            ((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
#endregion


        public DeviceConfigWizard(): base()
        {
            // InitializeComponent runs after the base constructor because it configures titleLabel
            // and watermarkPicture, which this class uses but does not declare.
            InitializeComponent();
        }

        public override bool OnSetActive()
        {
            // If the base page refuses activation, this page returns false without changing the
            // wizard buttons.
            if (!base.OnSetActive())
            {
                return false;
            }
            // Back is not enabled while this page is shown.
            Wizard.SetWizardButtons(WizardButton.Next | WizardButton.Cancel);
            return true;
        }
    }
}
