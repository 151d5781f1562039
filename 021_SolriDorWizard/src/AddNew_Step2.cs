namespace SolriDor.Wizard
{
	using System;
	using System.Windows.Forms;
	using System.IO;
	using System.Drawing;
	using System.Xml;

	using SolriDor.Common;
	using Product500;
	using Product600;
	using ProductPAN;

	/// <summary>
	/// AddNew_Step2.
	/// </summary>
	public class AddNew_Step2 : SolriDor.Wizard.InteriorWizardPage
	{
		private ComboBox		comboBoxSystem;
		private TextBox			textBoxName;
		private TextBox			textBoxDescription;
		private Label			labelModality;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_Step2.
		/// </summary>
		public AddNew_Step2()
		{
			InitializeComponent();

			// instantiate the collection of devices
			DeviceCatalog catalog = new DeviceCatalog();

			// put the devices in the combo
			for ( int i = 0; i < catalog.Length; i++ )
			{
				// Items must be DeviceBase, since OnWizardNext casts the selection to it.
				comboBoxSystem.Items.Add( catalog[i] );
			}

			// default to the first device
			if( comboBoxSystem.Items.Count >= 1 )
			{
				// Items are sorted, so index 0 is the alphabetically first entry, not catalog[0].
				// An empty catalog leaves SelectedIndex at -1, which OnWizardNext reports as no
				// model selected.
				comboBoxSystem.SelectedIndex = 0;
			}

		}//AddNew_Step2(constructor)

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
				// The catalog's devices: the 600's heartbeat thread would keep the process alive.
				foreach( DeviceBase device in comboBoxSystem.Items )
					device.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Step2));
			this.comboBoxSystem = new System.Windows.Forms.ComboBox();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.textBoxDescription = new System.Windows.Forms.TextBox();
			this.labelModality = new System.Windows.Forms.Label();
			this.headerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			// 
			// headerSeparator
			// 
			resources.ApplyResources(this.headerSeparator, "headerSeparator");
			// 
			// comboBoxSystem
			// 
			this.comboBoxSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxSystem, "comboBoxSystem");
			this.comboBoxSystem.FormattingEnabled = true;
			this.comboBoxSystem.Name = "comboBoxSystem";
			this.comboBoxSystem.Sorted = true;
			// 
			// textBoxName
			// 
			resources.ApplyResources(this.textBoxName, "textBoxName");
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Click += new System.EventHandler(this.textBoxName_Click);
			this.textBoxName.Leave += new System.EventHandler(this.textBoxName_Leave);
			this.textBoxName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxName_KeyPress);
			this.textBoxName.Enter += new System.EventHandler(this.textBoxName_Enter);
			this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxName_Validating);
			// 
			// textBoxDescription
			// 
			resources.ApplyResources(this.textBoxDescription, "textBoxDescription");
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Click += new System.EventHandler(this.textBoxDescription_Click);
			this.textBoxDescription.Leave += new System.EventHandler(this.textBoxDescription_Leave);
			this.textBoxDescription.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxDescription_KeyPress);
			this.textBoxDescription.Enter += new System.EventHandler(this.textBoxDescription_Enter);
			// 
			// labelModality
			// 
			this.labelModality.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelModality, "labelModality");
			this.labelModality.Name = "labelModality";
			// 
			// AddNew_Step2
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelModality);
			this.Controls.Add(this.comboBoxSystem);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.textBoxDescription);
			this.Name = "AddNew_Step2";
			this.Controls.SetChildIndex(this.textBoxDescription, 0);
			this.Controls.SetChildIndex(this.textBoxName, 0);
			this.Controls.SetChildIndex(this.comboBoxSystem, 0);
			this.Controls.SetChildIndex(this.labelModality, 0);
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}//InitializeComponent(method)
		#endregion

		/// <summary>
		/// OnSetActive.
		/// </summary>
		public override bool OnSetActive()
		{
			// The watermarks are reset every time the page is shown, before the base check, so
			// earlier input never survives a return to this page.
			this.textBoxName.Text = Rules.GetString( "GEN_NAME" );
			this.textBoxName.ForeColor = System.Drawing.Color.DarkGray;
			this.textBoxDescription.Text = Rules.GetString( "GEN_DESCRIPTION" );
			this.textBoxDescription.ForeColor = System.Drawing.Color.DarkGray;

			if (!base.OnSetActive())
			{
				return false;
			}

			// show buttons
			this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Next | WizardButton.Cancel );

			return true;

		}//OnSetActive(method)

		#region Wizard Event Handlers

		/// <summary>
		///  User clicked Back.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardBack()
		{
			// Reset runs before the base navigation so the page's state is cleared when going
			// back.
			base.Reset();
			return base.OnWizardBack();
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardNext()
		{
			try
			{
				// A name counts as entered only if it is non-empty, differs from the watermark
				// text and is no longer DarkGray. The description isn't checked, so an untouched
				// one passes on its watermark text.
				if( comboBoxSystem.SelectedIndex >= 0 &&
					textBoxName.Text.Length > 0 &&
					textBoxName.Text != Rules.GetString( "GEN_NAME" ) &&
					textBoxName.ForeColor != System.Drawing.Color.DarkGray )
				{
					DeviceBase catalog = (DeviceBase)comboBoxSystem.SelectedItem;

					// "500" and "DeviceMPSe" share one path and both are stored as product "500".
					// This path opens the device and continues to AddNew_Step3, while 600 and PAN
					// save at once and skip to AddNew_StepSave.
					if (catalog.Product == "500" || catalog.Product == "DeviceMPSe" )
					{
						((AddNew_Device)this.Wizard).Mpse = new Product500Device( this.Wizard );
						((AddNew_Device)this.Wizard).Mpse.Name = textBoxName.Text;
						((AddNew_Device)this.Wizard).NewconfigName = textBoxName.Text;
						((AddNew_Device)this.Wizard).Mpse.Description = textBoxDescription.Text;
						((AddNew_Device)this.Wizard).NewdescriptionName = textBoxDescription.Text;
						((AddNew_Device)this.Wizard).Mpse.Product = "500";
						((AddNew_Device)this.Wizard).Mpse.Manufacture = "Melravia";
						((AddNew_Device)this.Wizard).Mpse.DeviceOpen();
						
						return "AddNew_Step3";
					}
					else if (catalog.Product == "600")
					{
						((AddNew_Device)this.Wizard).Pr600 = new Product600Device();
						((AddNew_Device)this.Wizard).Pr600.Name = textBoxName.Text;
						((AddNew_Device)this.Wizard).Pr600.Description = textBoxDescription.Text;
						((AddNew_Device)this.Wizard).Pr600.Product = "600";
						((AddNew_Device)this.Wizard).Pr600.Manufacture = "Melravia";
						
						((AddNew_Device)this.Wizard).Pr600.ConfigurationSave( textBoxName.Text, textBoxDescription.Text );
						
						return "AddNew_StepSave";
					}
					else if (catalog.Product == "PAN")
					{
						((AddNew_Device)this.Wizard).PrPAN = new ProductPANDevice();
						((AddNew_Device)this.Wizard).PrPAN.Name = textBoxName.Text;
						((AddNew_Device)this.Wizard).PrPAN.Description = textBoxDescription.Text;
						((AddNew_Device)this.Wizard).PrPAN.Product = "PAN";
						((AddNew_Device)this.Wizard).PrPAN.Manufacture = "Melravia";
						
						((AddNew_Device)this.Wizard).PrPAN.ConfigurationSave( textBoxName.Text, textBoxDescription.Text );
						
						return "AddNew_StepSave";
					}
				}
				else
				{
					// With a model selected, the failed check can only be the name.
					if( comboBoxSystem.SelectedIndex == -1 )
					{
						MessageBox.Show( Rules.GetString( "DEVICE_SELECT_MODALITY" ), Rules.ApplicationTitle );
					}
					else
					{
						MessageBox.Show( Rules.GetString( "DEVICE_ENTER_NAME" ), Rules.ApplicationTitle );
					}
				}
			}
			catch( Exception ex )
			{
				// The exception is only traced; the user gets no message and stays on the page.
				MelraviaTrace.TraceError( ex.Message );
			}
			// Also reached for a product other than 500, DeviceMPSe, 600 or PAN, with no message
			// shown.
			return null;	// Do not move to the next page.
		}//OnWizardNext(method)

		#endregion Wizard Event Handlers

		#region Name/Description Event Handlers

		/// <summary>
		/// textBoxName_Validating.
		/// </summary>
		private void textBoxName_Validating( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// Create the devices subdirectory if it doesn't exist
			if( !System.IO.Directory.Exists( Rules.MelraviaDevicesDirectory ) )
			{
				System.IO.Directory.CreateDirectory( Rules.MelraviaDevicesDirectory );
			}

			string[] init;
			// Every file in the directory is loaded as XML, whatever its extension; one that is not
			// XML holds no name and is passed over.
			init= System.IO.Directory.GetFiles(Rules.MelraviaDevicesDirectory);

			foreach (string st in init)
			{
				XmlDocument xmlDoc;
                xmlDoc = XmlManager.CreateXmlDocument();
				try
				{
					xmlDoc.Load(st);
				}
				catch( XmlException )
				{
					continue;
				}
				XmlNodeList list;
				list = xmlDoc.SelectNodes("/Configuration/Device/Attribute");
				foreach(XmlNode nav in list)
				{
					// Exact, case-sensitive match against each Name attribute. A duplicate shows a
					// message, once per matching node, and keeps the focus in the box.
					if( XmlManager.GetAttributeValue( nav, "Name" ) != null && XmlManager.GetAttributeValue( nav, "Name" ).Equals( textBoxName.Text ) )
					{
						MessageBox.Show( Rules.GetString( "DEVICE_NAME_IN_USE" ), Rules.ApplicationTitle );
						e.Cancel = true;
					}
				}
			}
		}//textBoxName_Validating(method)
		
		/// <summary>
		/// Highlights Name text when user enters name textbox.
		/// </summary>
		private void textBoxName_Enter(object sender, System.EventArgs e)
		{
			// Selecting all makes the first keystroke replace the watermark text.
			this.textBoxName.SelectAll();
		}//textBoxName_Enter(method)

		/// <summary>
		/// Replaces Name watermark when user vacates the name textbox.
		/// </summary>
		private void textBoxName_Leave(object sender, System.EventArgs e)
		{
			// An emptied box gets the watermark and DarkGray back, which OnWizardNext rejects as
			// no name.
			if( this.textBoxName.Text == "" )
			{
				this.textBoxName.Text = Rules.GetString( "GEN_NAME" );
				this.textBoxName.ForeColor = System.Drawing.Color.DarkGray;
			}
		}//textBoxName_Leave(method)

		/// <summary>
		/// Set text color depending on existence of watermark text.
		/// </summary>
		private void textBoxName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if( this.textBoxName.SelectedText != null )
			{
				// The normal colour marks the text as user input; OnWizardNext treats DarkGray as
				// still showing the watermark.
				this.textBoxName.ForeColor = System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.WindowText );
			}
			else
			{
				this.textBoxName.Text = Rules.GetString( "GEN_NAME" );
			}
		}//textBoxName_KeyPress(method)

		/// <summary>
		/// Select all textBoxName text on click.
		/// </summary>
		private void textBoxName_Click(object sender, System.EventArgs e)
		{
			if( this.textBoxName.Text != null )
			{
				this.textBoxName.SelectAll();
			}
		}//textBoxName_Click(method)

		/// <summary>
		/// Highlight textBoxDescription text on entrance.
		/// </summary>
		private void textBoxDescription_Enter(object sender, System.EventArgs e)
		{
			this.textBoxDescription.SelectAll();
		}//textBoxDescription_Enter(method)
		
		/// <summary>
		/// Show watermark on textBoxDescription when not in use.
		/// </summary>
		private void textBoxDescription_Leave(object sender, System.EventArgs e)
		{
			// An empty description goes back to its watermark, which is then passed on as the
			// description if left as is.
			if( this.textBoxDescription.Text == "" )
			{
				this.textBoxDescription.Text = Rules.GetString( "GEN_DESCRIPTION" );
				this.textBoxDescription.ForeColor = System.Drawing.Color.DarkGray;
			}
		}//textBoxDescription_Leave(method)
		
		/// <summary>
		/// Change text color when watermark is changed.
		/// </summary>
		private void textBoxDescription_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if( this.textBoxDescription.SelectedText != null )
			{
				this.textBoxDescription.ForeColor = System.Drawing.Color.FromKnownColor( System.Drawing.KnownColor.WindowText );
			}
			else
			{
				this.textBoxDescription.Text = Rules.GetString( "GEN_DESCRIPTION" );
			}
		}//textBoxDescription_KeyPress(method)
		
		/// <summary>
		/// Highlight textBoxDescription text on mouse click.
		/// </summary>
		private void textBoxDescription_Click(object sender, System.EventArgs e)
		{
			if( this.textBoxDescription.Text != null )
			{
				this.textBoxDescription.SelectAll();
			}
		}//textBoxDescription_Click(method)

		#endregion Name/Description Event Handlers
		
	}//AddNew_Step2(class)
}//SolriDor.Wizard(namespace)
