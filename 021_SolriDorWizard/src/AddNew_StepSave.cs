namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	using SolriDor.Common;

	/// <summary>
	/// AddNew_StepSave.
	/// </summary>
	public class AddNew_StepSave : SolriDor.Wizard.InteriorWizardPage
	{
		private System.ComponentModel.IContainer components = null;
		private Label labelStatus = null;

		/// <summary>
		/// AddNew_StepSave.
		/// </summary>
		public AddNew_StepSave()
		{
			InitializeComponent();
		}

		/// <summary>
		/// OnSetActive.
		/// </summary>
		public override bool OnSetActive()
		{
			if( !base.OnSetActive() )
			{
				return false;
			}

			try
			{
				// Only the MPSe device is saved here, with name, description and serial number
				// copied back from the wizard. The 600 and PAN paths of AddNew_Step2 have already
				// saved before arriving.
				if( ((AddNew_Device)this.Wizard).Mpse != null )
				{
					((AddNew_Device)this.Wizard).Mpse.Name = ((AddNew_Device)this.Wizard).NewconfigName;
					((AddNew_Device)this.Wizard).Mpse.Description = ((AddNew_Device)this.Wizard).NewdescriptionName;
					((AddNew_Device)this.Wizard).Mpse.SerialNumber = ((AddNew_Device)this.Wizard).NewserialNum;

					((AddNew_Device)this.Wizard).Mpse.ConfigurationSave();
				}
				// Shown even when Mpse is null, since those products were saved earlier.
				labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVED" );
			}
			catch
			{
				// Any failure keeps the page inactive with only Back and Cancel offered.
				labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVE_FAILED" );
				this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
				return false;
			}
			// After a successful save only Next is offered, so the user cannot step back.
			this.Wizard.SetWizardButtons(WizardButton.Next);

			return true;

		}//OnSetActive(method)

		/// <summary>
		///  User clicked Next.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardNext()
		{
			return "AddNew_StepFinal";
		}//OnWizardNext(method)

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_StepSave));
			this.labelStatus = new System.Windows.Forms.Label();
			this.headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			// 
			// labelStatus
			// 
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// AddNew_StepSave
			// 
			this.Controls.Add(this.labelStatus);
			this.Name = "AddNew_StepSave";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//AddNew_StepSave(class)
}//SolriDor.Wizard(namespace)
