namespace SolriDor.Wizard
{
	using System;
	using System.Threading;
	using System.Windows.Forms;

	using SolriDor.Common;

	/// <summary>
	/// MPSeAddNew_Step7_4.
	/// </summary>
	public class MPSeAddNew_Step7_4 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelStatus;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// MPSeAddNew_Step7_4.
		/// </summary>
		public MPSeAddNew_Step7_4()
		{
			InitializeComponent();
		}

		/// <summary>
		/// OnSetActive.
		/// </summary>
		public override bool OnSetActive()
		{
			if (!base.OnSetActive())
			{
				return false;
			}
			this.labelStatus.Text = Rules.GetString( "STATUSMSG_DEVICE_LOOKING" );

			// Buttons are disabled and Update forces a repaint first, because the save, reset and
			// sleep below run on the UI thread and nothing redraws until they return.
			this.Wizard.SetWizardButtons( WizardButton.None );
			this.Wizard.Cursor = Cursors.WaitCursor;
			this.Wizard.Update();

			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			((AddNew_Device)this.Wizard).Mpse.DeviceMessageEvent += new DeviceMessageHandler( MyMessageHandler );

			((AddNew_Device)this.Wizard).Mpse.ConfigurationSave();

			((AddNew_Device)this.Wizard).Mpse.DeviceReset();
			// Blocks the UI thread for 2000 ms after the reset request before the page is reported
			// active.
			Thread.Sleep( 2000 );

			// Move to next page
			return true;

		}//OnSetActive(method)

		/// <summary>
		///  User clicked Back.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardBack()
		{
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			// Handlers are cleared before leaving so this page no longer receives device replies.
			return "AddNew_Step2";
		}

		/// <summary>
		///  User clicked Next.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardNext()
		{
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			return "AddNew_StepFinal";
		}//OnWizardNext(method)

		/// <summary>
		/// My Message Handler.
		/// </summary>
		public void MyMessageHandler( object sender, DeviceMessageArgs arg )
		{
			try
			{
				if( arg.SrvMessage != null )
				{
					// Device replies may arrive on another thread; BeginInvoke moves handling to
					// the UI thread without blocking the sender.
					if( this.InvokeRequired )
					{
						this.BeginInvoke( new MethodInvoker( delegate { MPSeMessageHandler( sender, arg ); } ) );
					}
					else
					{
						MPSeMessageHandler( sender, arg );
					}
				}
			}
			catch( Exception ex )
			{
				MelraviaTrace.TraceInformation( "MPSeAddNew_Step7_4.MyMessageHandler: " + ex.Message );
				if( ex.InnerException != null )
				{
					MelraviaTrace.TraceInformation( "MPSeAddNew_Step7_4.MyMessageHandler: " + ex.InnerException );
				}
			}
		}

		/// <summary>
		/// MPSe Message Handler.
		/// </summary>
		public void MPSeMessageHandler( object sender, DeviceMessageArgs arg )
		{
			try
			{
				// Is this and message handler we're interested in?
				if (arg.SrvMessage != null)
				{
					DeviceMessage msg = arg.SrvMessage;
					// Only a STATUS reply enables Next; any other command leaves just Back and
					// Cancel.
					if( msg.Command.Equals( "STATUS" ) )
					{
						labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVING" );
						labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVED" );
						this.Wizard.SetWizardButtons(WizardButton.Next);
						return;
					}
					else
					{
						MelraviaTrace.TraceWarning( "Step7_4.MPSeMessageHandler got unprocessing command: {0}", msg.Command );
						this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
						return;
					}
				}
				else
				{
					MessageBox.Show( Rules.GetString( "DEVICE_INVALID_MESSAGE" ), Rules.ApplicationTitle );
					MelraviaTrace.TraceInformation( "Step7_4.MPSeMessageHandler got non device message:" );
				}
			}
			catch( Exception ex )
			{
				MelraviaTrace.Fail( "Step7_4.MPSeMessageHandler got exception: ", ex );
				this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
			}
			finally
			{
				// The message is disposed on every path, including after a BeginInvoke, since
				// disposal happens only once handling has run.
				if( arg != null )
				{
					if( arg.SrvMessage != null )
					{
						arg.SrvMessage.Dispose();
					}
				}
				// The wait cursor from OnSetActive is cleared on any reply, success or error.
				this.Wizard.Cursor = Cursors.Default;
			}
		}//MPSeMessageHandler(method)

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPSeAddNew_Step7_4));
			this.labelStatus = new System.Windows.Forms.Label();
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
			// labelStatus
			// 
			this.labelStatus.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.labelStatus, "labelStatus");
			this.labelStatus.Name = "labelStatus";
			// 
			// MPSeAddNew_Step7_4
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelStatus);
			this.Name = "MPSeAddNew_Step7_4";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)

	}//MPSeAddNew_Step7_4(class)
}//SolriDor.Wizard(namespace)
