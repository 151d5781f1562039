// Missing page of the device wizard (021), written from AddNew_Step2 (which opens the new 500
// unit and comes here) and from the replies the 500 driver sends once it reaches the unit.
namespace SolriDor.Wizard
{
	using System;
	using System.Configuration;
	using System.Windows.Forms;

	using SolriDor.Common;
	using SolriDor.Filters;

	/// <summary>
	/// AddNew_Step3: waits until the new unit answers and has sent its serial number.
	/// </summary>
	public class AddNew_Step3 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelInfo;
		private Label labelStatus;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// AddNew_Step3.
		/// </summary>
		public AddNew_Step3()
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

			// Next stays off until the unit's serial number arrives.
			this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
			labelStatus.Text = Rules.GetString( "STATUSMSG_DEVICE_LOOKING" );
			this.Wizard.Cursor = Cursors.WaitCursor;

			// A new unit answers on its factory address unless the UnitAddress setting names
			// another one.
			string address = ConfigurationManager.AppSettings["UnitAddress"];
			if( !String.IsNullOrEmpty( address ) )
			{
				((AddNew_Device)this.Wizard).Mpse.UnitAddress = address;
			}

			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			((AddNew_Device)this.Wizard).Mpse.DeviceMessageEvent += new DeviceMessageHandler( MyMessageHandler );
			return true;
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		public override string OnWizardNext()
		{
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			return "AddNew_Step4";
		}

		/// <summary>
		///  User clicked Back: the unit is closed, AddNew_Step2 opens a new one.
		/// </summary>
		public override string OnWizardBack()
		{
			((AddNew_Device)this.Wizard).Mpse.DeviceClose();
			((AddNew_Device)this.Wizard).Mpse.Dispose();
			((AddNew_Device)this.Wizard).Mpse = null;
			this.Wizard.Cursor = Cursors.Default;
			return "AddNew_Step2";
		}

		/// <summary>
		/// My Message Handler: replies come on the driver's thread and are handled on the UI thread.
		/// </summary>
		public void MyMessageHandler( object sender, DeviceMessageArgs arg )
		{
			try
			{
				if( arg.SrvMessage != null && this.IsHandleCreated )
				{
					this.BeginInvoke( new MethodInvoker( delegate { MPSeMessageHandler( sender, arg ); } ) );
				}
			}
			catch( Exception ex )
			{
				MelraviaTrace.TraceInformation( "AddNew_Step3.MyMessageHandler: " + ex.Message );
			}
		}

		/// <summary>
		/// MPSe Message Handler.
		/// </summary>
		public void MPSeMessageHandler( object sender, DeviceMessageArgs arg )
		{
			try
			{
				DeviceMessage msg = arg.SrvMessage;
				AddNew_Device wizard = (AddNew_Device)this.Wizard;
				if( wizard == null || wizard.Mpse == null || msg.IsImage )
				{
					return;
				}
				if( msg.Command.Equals( "STATUS" ) )
				{
					// ARRIVING: the unit does not answer yet; any other status: it is connected.
					labelStatus.Text = Rules.GetString( msg.Status == DeviceStatusType.DEVICE_ARRIVING ? "STATUSMSG_DEVICE_LOOKING" : "DEVICE_CONFIG_VERSION" );
				}
				else if( msg.Command.Equals( "GETPARAM" ) && msg.ParamName.Equals( "HardwareVersion" ) )
				{
					labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SERIAL" );
				}
				else if( msg.Command.Equals( "GETPARAM" ) && msg.ParamName.Equals( "SerialNumber" ) )
				{
					wizard.NewserialNum = wizard.Mpse.SerialNumber;
					labelStatus.Text = Rules.GetString( "PROMPT_PLZ_CLICK_NEXT" );
					this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Next | WizardButton.Cancel );
					this.Wizard.Cursor = Cursors.Default;
				}
			}
			catch( Exception ex )
			{
				MelraviaTrace.TraceError( "AddNew_Step3.MPSeMessageHandler got exception: ", ex );
			}
			finally
			{
				arg.SrvMessage.Dispose();
			}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNew_Step3));
			this.labelInfo = new System.Windows.Forms.Label();
			this.labelStatus = new System.Windows.Forms.Label();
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
			// labelStatus
			// 
			this.labelStatus.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// AddNew_Step3
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.labelStatus);
			this.Name = "AddNew_Step3";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.Controls.SetChildIndex(this.labelInfo, 0);
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//AddNew_Step3(class)
}//SolriDor.Wizard(namespace)
