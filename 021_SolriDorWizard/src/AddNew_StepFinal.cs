/*
 * Closing exterior page of the add-device wizard: it shows a status label, offers only Finish, and
 * on Finish shuts down the 500-series device held by the AddNew_Device wizard. AddNew_Step2
 * creates and opens that device only when the 500 product is chosen.
 */
namespace SolriDor.Wizard
{
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;

	using SolriDor.Common;

	/// <summary>
	/// AddNew_StepFinal.
	/// </summary>
	public class AddNew_StepFinal : SolriDor.Wizard.ExteriorWizardPage
	{
		private Label		labelStatus;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_StepFinal.
		/// </summary>
		public AddNew_StepFinal()
		{
			InitializeComponent();

		}//AddNew_StepFinal(constructor)

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_StepFinal));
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
			// AddNew_StepFinal
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelStatus);
			this.Name = "AddNew_StepFinal";
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.Controls.SetChildIndex(this.titleLabel, 0);
			this.Controls.SetChildIndex(this.watermarkPicture, 0);
			((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
		#endregion

		/// <summary>
		/// OnSetActive.
		/// </summary>
		public override bool OnSetActive()
		{
			if( !base.OnSetActive() )
			{
				return false;
			}

			this.Wizard.SetWizardButtons( WizardButton.Finish );
			
			return true;

		}//OnSetActive(method)

		#region Wizard Event Handlers
	
		/// <summary>
		/// OnWizardFinish.
		/// </summary>
		public override bool OnWizardFinish()
		{
			// AddNew_Step2 does not create Mpse on the 600 and PAN routes; when it is null,
			// finishing skips the close entirely.
			if( ((AddNew_Device)this.Wizard).Mpse != null )
			{
				((AddNew_Device)this.Wizard).Mpse.DeviceClose();
				// The order is close, a two-second pause on the UI thread, then Dispose; the
				// window does not respond during the pause.
				Thread.Sleep( 2000 );
				((AddNew_Device)this.Wizard).Mpse.Dispose();
			}
			// Finishing is always allowed, with or without a device.
			return true;
		}//OnWizardFinish(method)

		#endregion Wizard Event Handlers

	}//AddNew_StepFinal(class)
}//SolriDor.Wizard(namespace)
