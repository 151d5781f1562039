// Missing page of the device wizard (021): the step between the new 500 unit's identity (AddNew_Step4) and its network settings (PageNetworkProperties_1, whose Back returns here).
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	/// <summary>
	/// AddNew_Step5: tells that the unit's network settings come next.
	/// </summary>
	public class AddNew_Step5 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelInfo;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_Step5.
		/// </summary>
		public AddNew_Step5()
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
			this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Next | WizardButton.Cancel );
			return true;
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			return "PageNetworkProperties_1";
		}

		/// <summary>
		///  User clicked Back.
		/// </summary>
		public override string OnWizardBack()
		{
			return "AddNew_Step4";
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Step5));
			this.labelInfo = new System.Windows.Forms.Label();
			this.headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			// 
			// labelInfo
			// 
			this.labelInfo.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelInfo, "labelInfo");
			this.labelInfo.Name = "labelInfo";
			// 
			// AddNew_Step5
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelInfo);
			this.Name = "AddNew_Step5";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//AddNew_Step5(class)
}//SolriDor.Wizard(namespace)
