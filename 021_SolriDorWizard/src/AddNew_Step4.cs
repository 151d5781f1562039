// Missing page of the device wizard (021): after AddNew_Step3 it shows what the new 500 unit
// reported (serial number, hardware version) before its network settings are asked for.
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	/// <summary>
	/// AddNew_Step4: the new unit's serial number and hardware version.
	/// </summary>
	public class AddNew_Step4 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelSerialNumber;
		private TextBox textBoxSerialNumber;
		private Label labelVersion;
		private TextBox textBoxVersion;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_Step4.
		/// </summary>
		public AddNew_Step4()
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
			textBoxSerialNumber.Text = ((AddNew_Device)this.Wizard).NewserialNum;
			textBoxVersion.Text = ((AddNew_Device)this.Wizard).Mpse.HardwareVersion;
			this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Next | WizardButton.Cancel );
			return true;
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			return "AddNew_Step5";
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Step4));
			this.labelSerialNumber = new System.Windows.Forms.Label();
			this.textBoxSerialNumber = new System.Windows.Forms.TextBox();
			this.labelVersion = new System.Windows.Forms.Label();
			this.textBoxVersion = new System.Windows.Forms.TextBox();
			this.headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			// 
			// labelSerialNumber
			// 
			this.labelSerialNumber.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelSerialNumber, "labelSerialNumber");
			this.labelSerialNumber.Name = "labelSerialNumber";
			// 
			// textBoxSerialNumber
			// 
			resources.ApplyResources(this.textBoxSerialNumber, "textBoxSerialNumber");
			this.textBoxSerialNumber.Name = "textBoxSerialNumber";
			this.textBoxSerialNumber.ReadOnly = true;
			// 
			// labelVersion
			// 
			this.labelVersion.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelVersion, "labelVersion");
			this.labelVersion.Name = "labelVersion";
			// 
			// textBoxVersion
			// 
			resources.ApplyResources(this.textBoxVersion, "textBoxVersion");
			this.textBoxVersion.Name = "textBoxVersion";
			this.textBoxVersion.ReadOnly = true;
			// 
			// AddNew_Step4
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelSerialNumber);
			this.Controls.Add(this.textBoxSerialNumber);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.textBoxVersion);
			this.Name = "AddNew_Step4";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}//InitializeComponent(method)
	}//AddNew_Step4(class)
}//SolriDor.Wizard(namespace)
