/*
 * Introductory exterior page of the add-device wizard: it shows one resource-styled label over the
 * wizard background and, once shown, offers only Next and Cancel.
 */
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	/// <summary>
	/// AddNew_Step1.
	/// </summary>
	public class AddNew_Step1 : SolriDor.Wizard.ExteriorWizardPage
	{
		private	Label label;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_Step1.
		/// </summary>
		public AddNew_Step1()
		{
			InitializeComponent();
		}//AddNew_Step1(constructor)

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Step1));
			this.label = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.watermarkPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.UseCompatibleTextRendering = true;
			// 
			// watermarkPicture
			// 
			resources.ApplyResources(this.watermarkPicture, "watermarkPicture");
			// 
			// label
			// 
			this.label.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.label, "label");
			this.label.Name = "label";
			// 
			// AddNew_Step1
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.label);
			this.Name = "AddNew_Step1";
			resources.ApplyResources(this, "$this");
			this.Controls.SetChildIndex(this.titleLabel, 0);
			this.Controls.SetChildIndex(this.watermarkPicture, 0);
			this.Controls.SetChildIndex(this.label, 0);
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
			// No Back button is offered on this page. When the base class refuses activation, the
			// method returns before this point, so the buttons are set only on a page that was
			// accepted.
			this.Wizard.SetWizardButtons( WizardButton.Next | WizardButton.Cancel );
			return true;
		}//OnSetActive(method)

	}//AddNew_Step1(class)

}//SolriDor.Wizard(namespace)
