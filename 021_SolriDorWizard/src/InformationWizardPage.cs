// Shared layout of the added wizard pages that only tell what comes next (AddNew_Step5,
// AddNewUSB_Step2, MPSeAddNew_Step7_3): one label, texts and layout from the page's own .resx.
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	/// <summary>
	/// InformationWizardPage: an interior page with one label; Back, Next and Cancel are enabled.
	/// </summary>
	public class InformationWizardPage : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelInfo;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// InformationWizardPage.
		/// </summary>
		public InformationWizardPage()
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
		/// Lays the page out from the resources of the page's own class.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(GetType());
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
			// InformationWizardPage
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelInfo);
			this.Name = GetType().Name;
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//InformationWizardPage(class)
}//SolriDor.Wizard(namespace)
