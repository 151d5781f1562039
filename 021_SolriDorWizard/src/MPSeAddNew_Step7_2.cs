/*
 * Interior page that writes the 500-series device's configuration to the hardware and follows the
 * device's acknowledgements. OnSetActive swaps every registered device-message handler for
 * MyMessageHandler, then starts SaveConfigToDevice. Incoming messages are moved onto the UI thread
 * and handed to MPSeMessageHandler, which reports each SETPARAM acknowledgement for HostID,
 * HostIP, NetMask and Gateway and enables Next only on Gateway. Leaving by Next or Back removes
 * the handlers again, and each message is disposed after handling.
 */
namespace SolriDor.Wizard
{
	using System;
	using System.Windows.Forms;

	using SolriDor.Common;

	/// <summary>
	/// MPSeAddNew_Step7_2.
	/// </summary>
	public class MPSeAddNew_Step7_2 : SolriDor.Wizard.InteriorWizardPage
	{
		private Label labelStatus;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// MPSeAddNew_Step7_2.
		/// </summary>
		public MPSeAddNew_Step7_2()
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

			this.Wizard.SetWizardButtons( WizardButton.None );

			labelStatus.Text = Rules.GetString( "DEVICE_SETTINGS_SAVING" );
			this.Wizard.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.Wizard.Update();


			//Handle DeviceMessage
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			((AddNew_Device)this.Wizard).Mpse.DeviceMessageEvent += new DeviceMessageHandler( MyMessageHandler );

			((AddNew_Device)this.Wizard).Mpse.SaveConfigToDevice();

			// This runs right after the save call returns, so the wait cursor covers only that
			// call and Back and Cancel stay available while acknowledgements arrive; Next appears
			// later, from the Gateway acknowledgement.
			this.BackOrCancel();

			// Move to next page
			return true;

		}//OnSetActive(method)

		/// <summary>
		///  User clicked Next.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardNext()
		{
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			// With the handlers removed just above, later device messages no longer reach this
			// page once it is left; Back does the same.
			return "MPSeAddNew_Step7_3";
		}
		
		/// <summary>
		///  User clicked Back.
		/// </summary>
		/// <returns>Return the ClassName (string) of the UserControl to display when this routine is complete.</returns>
		public override string OnWizardBack()
		{
			((AddNew_Device)this.Wizard).Mpse.RemoveAllDeviceMessageHandler();
			return "PageNetworkProperties_1";
		}

		/// <summary>
		/// My Message Handler.
		/// </summary>
		public void MyMessageHandler( object sender, DeviceMessageArgs arg )
		{
			try
			{
				if( arg.SrvMessage != null )
				{
					if( this.InvokeRequired )
					{
						// BeginInvoke queues the call without waiting, so exceptions thrown inside
						// MPSeMessageHandler do not reach this catch.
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
				MelraviaTrace.TraceInformation( "MPSeAddNew_Step7_2.MyMessageHandler: " + ex.Message );
				if( ex.InnerException != null )
				{
					MelraviaTrace.TraceInformation( "MPSeAddNew_Step7_2.MyMessageHandler: " + ex.InnerException );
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

					// Only correct SETPARAM replies are handled, and parameter names are matched
					// case-sensitively; any other command or name is ignored apart from disposal.
					if( msg.IsCorrect && msg.Command.Equals( "SETPARAM" ) )
					{
						if( msg.ParamName.Equals( "HostID" ) )
						{
							MelraviaTrace.TraceInformation( "Step7_2: HostID has been saved" );
							// Each acknowledgement's branch traces the saved parameter and the one
							// after it in the HostID, HostIP, NetMask, Gateway sequence.
							labelStatus.Text = "Saving HostID to device...";
							MelraviaTrace.TraceInformation("Step7_2: Saving HostIP to device");
						}
						else if( msg.ParamName.Equals( "HostIP" ) )
						{
							MelraviaTrace.TraceInformation( "Step7_2: HostIP has been saved" );
							labelStatus.Text = "Saving HostIP to device...";
							MelraviaTrace.TraceInformation("Step7_2: Saving Network Mask to device.");
						}
						else if( msg.ParamName.Equals( "NetMask" ) )
						{
							MelraviaTrace.TraceInformation("Step7_2: NetMask has been saved");
							labelStatus.Text = "Saving Network Mask to device...";
						}
						else if( msg.ParamName.Equals( "Gateway" ) )
						{
							// Gateway is the last parameter acknowledged; only here does Next
							// appear and the default cursor return.
							MelraviaTrace.TraceInformation("Step7_2: Configuration has been successfully saved to device.");
							labelStatus.Text = Rules.GetString( "DEVICE_CONFIG_SAVED" );
							this.Wizard.SetWizardButtons( WizardButton.Next );
							this.Wizard.Cursor = System.Windows.Forms.Cursors.Default;
						}
					}
				}
				else
				{
					// MyMessageHandler forwards only messages with SrvMessage set, so this branch
					// is reached only when the method is called another way.
					MessageBox.Show( Rules.GetString( "DEVICE_INVALID_MESSAGE" ), Rules.ApplicationTitle );
					MelraviaTrace.TraceInformation( "Step7_2.MPSeMessageHandler got non device message:" );
					this.BackOrCancel();
				}
			}
			catch( Exception ex )
			{
				MessageBox.Show( ex.Message, Rules.ApplicationTitle );
				MelraviaTrace.TraceError( "Step7_2.MPSeMessageHandler got exception: ", ex );
				this.BackOrCancel();
			}
			finally
			{
				// The message is disposed whether it was handled, ignored or raised an exception.
				if( arg != null )
				{
					if( arg.SrvMessage != null )
					{
						arg.SrvMessage.Dispose();
					}
				}
			}
		}//MPSeMessageHandler(method)

		/// <summary>
		/// BackOrCancel.
		/// </summary>
		public void BackOrCancel()
		{
			this.Wizard.Cursor = System.Windows.Forms.Cursors.Default;
			// Restores the cursor and limits the buttons to Back and Cancel, leaving Next off.
			this.Wizard.SetWizardButtons( WizardButton.Back | WizardButton.Cancel );
		}//BackOrCancel(method)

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPSeAddNew_Step7_2));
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
			// MPSeAddNew_Step7_2
			// 
			this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.labelStatus);
			this.Name = "MPSeAddNew_Step7_2";
			this.Controls.SetChildIndex(this.headerPanel, 0);
			this.Controls.SetChildIndex(this.headerSeparator, 0);
			this.Controls.SetChildIndex(this.headerPicture, 0);
			this.Controls.SetChildIndex(this.labelStatus, 0);
			this.headerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
			this.ResumeLayout(false);
		}//InitializeComponent(method)
	}//MPSeAddNew_Step7_2(class)
}//SolriDor.Wizard(namespace)
