// Missing page of the device wizard (021), written from AddExisting_Step3 (which connects to the
// unit, reads its serial number and comes here) and AddExisting_StepFinal: it saves the device.
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	using SolriDor.Common;

	/// <summary>
	/// AddExisting_Step4: saves the configuration of the device found.
	/// </summary>
	public class AddExisting_Step4 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelStatus;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddExisting_Step4.
		/// </summary>
		public AddExisting_Step4()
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
				MPSeAddNew_Step7_3.CreateDeviceFile( ((AddExisting_Device)this.Wizard).Mpse );
				((AddExisting_Device)this.Wizard).Mpse.ConfigurationSave();
				labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVED" );
			}
			catch( System.Exception ex )
			{
				MelraviaTrace.TraceError( "AddExisting_Step4 got exception: ", ex );
				labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVE_FAILED" );
				this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
				return false;
			}
			this.Wizard.SetWizardButtons( WizardButton.Next );
			return true;
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			return "AddExisting_StepFinal";
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddExisting_Step4));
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
			this.labelStatus.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// AddExisting_Step4
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelStatus);
			this.Name = "AddExisting_Step4";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//AddExisting_Step4(class)
}//SolriDor.Wizard(namespace)
