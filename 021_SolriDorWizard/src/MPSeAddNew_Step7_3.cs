// Missing page of the device wizard (021), between MPSeAddNew_Step7_2 (the unit has stored its network settings) and MPSeAddNew_Step7_4 (which saves the device's configuration and resets the unit).
namespace SolriDor.Wizard
{
	using System.Windows.Forms;

	/// <summary>
	/// MPSeAddNew_Step7_3: the unit took its settings; Next saves the device and restarts the unit.
	/// </summary>
	public class MPSeAddNew_Step7_3 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelInfo;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// MPSeAddNew_Step7_3.
		/// </summary>
		public MPSeAddNew_Step7_3()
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
			// The 500 driver saves into an existing device file only, so a new device gets one first.
			CreateDeviceFile( ((AddNew_Device)this.Wizard).Mpse );
			((AddNew_Device)this.Wizard).ConfigFilePath = ((AddNew_Device)this.Wizard).Mpse.ConfigurationFilePath + ((AddNew_Device)this.Wizard).Mpse.Name + ".xml";
			return "MPSeAddNew_Step7_4";
		}

		/// <summary>
		///  User clicked Back.
		/// </summary>
		public override string OnWizardBack()
		{
			return "PageNetworkProperties_1";
		}

		/// <summary>
		/// Makes the device file that the 500 driver saves into, with the attributes its save
		/// writes back, unless the file is there already.
		/// </summary>
		public static void CreateDeviceFile( Product500.Product500Device device )
		{
			string filePath = device.ConfigurationFilePath + device.Name + ".xml";
			if( System.IO.File.Exists( filePath ) )
			{
				return;
			}
			System.IO.Directory.CreateDirectory( device.ConfigurationFilePath );
			System.Xml.XmlDocument doc = SolriDor.Common.XmlManager.CreateXmlDocument();
			System.Xml.XmlNode node = doc.AppendChild( doc.CreateElement( "Configuration" ) ).AppendChild( doc.CreateElement( "Device" ) );
			foreach( string attribute in new string[] { "Name", "Family", "Description", "Manufacture", "Resolution", "SerialNumber", "UnitAddress", "UnitPort", "SubnetMask", "Gateway" } )
			{
				node.AppendChild( doc.CreateElement( "Attribute" ) ).Attributes.Append( doc.CreateAttribute( attribute ) );
			}
			doc.Save( filePath );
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPSeAddNew_Step7_3));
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
			// MPSeAddNew_Step7_3
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelInfo);
			this.Name = "MPSeAddNew_Step7_3";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//MPSeAddNew_Step7_3(class)
}//SolriDor.Wizard(namespace)
