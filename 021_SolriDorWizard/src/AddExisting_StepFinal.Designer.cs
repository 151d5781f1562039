using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Wizard
{
	partial class AddExisting_StepFinal
	{
		private IContainer components;

		private Label labelStatus;

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolriDor.Wizard.AddExisting_StepFinal));
            this.labelStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.titleLabel, "titleLabel");
            // 
            // watermarkPicture
            // 
            resources.ApplyResources(this.watermarkPicture, "watermarkPicture");
            // 
            // labelStatus
            // 
            this.labelStatus.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // AddExisting_StepFinal
            // 
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            this.Controls.Add(this.labelStatus);
            this.Name = "AddExisting_StepFinal";
            this.Controls.SetChildIndex(this.titleLabel, 0);
            this.Controls.SetChildIndex(this.watermarkPicture, 0);
            this.Controls.SetChildIndex(this.labelStatus, 0);
            ((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
	}
}
