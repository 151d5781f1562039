using System;
using System.Windows.Forms;
using SolriDor.Common;

namespace SolriDor.ProductPAN
{
	/// <summary>
	/// RemoteConfiguration is only used for a remote machine, for local machine, IP address
	/// is fixed to 127.0.0.1 and port to 545
	/// </summary>
	public class RemoteConfiguration : System.Windows.Forms.Form
	{

		System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox tbRemotePort;
		private System.Windows.Forms.Label lbRemotePort;
		private System.Windows.Forms.Label lbRemoteIP;
		private System.Windows.Forms.TextBox tbRemoteIP;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox cbLocal;
		private System.Windows.Forms.Button pbOK;

		// dispose method
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		// initialize method
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteConfiguration));
			this.tbRemotePort = new System.Windows.Forms.TextBox();
			this.lbRemotePort = new System.Windows.Forms.Label();
			this.lbRemoteIP = new System.Windows.Forms.Label();
			this.tbRemoteIP = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbLocal = new System.Windows.Forms.CheckBox();
			this.pbOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tbRemotePort
			// 
			this.tbRemotePort.Location = new System.Drawing.Point(106, 72);
			this.tbRemotePort.Name = "tbRemotePort";
			this.tbRemotePort.Size = new System.Drawing.Size(124, 20);
			this.tbRemotePort.TabIndex = 0;
			// 
			// lbRemotePort
			// 
			this.lbRemotePort.AutoSize = true;
			this.lbRemotePort.Location = new System.Drawing.Point(34, 75);
			this.lbRemotePort.Name = "lbRemotePort";
			this.lbRemotePort.Size = new System.Drawing.Size(60, 13);
			this.lbRemotePort.TabIndex = 1;
			this.lbRemotePort.Text = "Server Port";
			// 
			// lbRemoteIP
			// 
			this.lbRemoteIP.AutoSize = true;
			this.lbRemoteIP.Location = new System.Drawing.Point(34, 39);
			this.lbRemoteIP.Name = "lbRemoteIP";
			this.lbRemoteIP.Size = new System.Drawing.Size(51, 13);
			this.lbRemoteIP.TabIndex = 2;
			this.lbRemoteIP.Text = "Server IP";
			// 
			// tbRemoteIP
			// 
			this.tbRemoteIP.Location = new System.Drawing.Point(106, 39);
			this.tbRemoteIP.Name = "tbRemoteIP";
			this.tbRemoteIP.Size = new System.Drawing.Size(124, 20);
			this.tbRemoteIP.TabIndex = 3;
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.ForeColor = System.Drawing.Color.Black;
			this.groupBox1.Location = new System.Drawing.Point(13, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(248, 114);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Setup";
			// 
			// cbLocal
			// 
			this.cbLocal.AutoCheck = false;
			this.cbLocal.AutoSize = true;
			this.cbLocal.Location = new System.Drawing.Point(13, 156);
			this.cbLocal.Name = "cbLocal";
			this.cbLocal.Size = new System.Drawing.Size(52, 17);
			this.cbLocal.TabIndex = 7;
			this.cbLocal.Text = "Local";
			this.cbLocal.UseVisualStyleBackColor = true;
			this.cbLocal.Click += new System.EventHandler(this.cbLocal_CheckedChanged);
			// 
			// pbOK
			// 
			this.pbOK.Location = new System.Drawing.Point(203, 152);
			this.pbOK.Name = "pbOK";
			this.pbOK.Size = new System.Drawing.Size(58, 23);
			this.pbOK.TabIndex = 8;
			this.pbOK.Text = "Set";
			this.pbOK.UseVisualStyleBackColor = true;
			this.pbOK.Click += new System.EventHandler(this.pbOK_Click);
			// 
			// RemoteConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ActiveCaption;
			this.ClientSize = new System.Drawing.Size(277, 196);
			this.Controls.Add(this.pbOK);
			this.Controls.Add(this.cbLocal);
			this.Controls.Add(this.tbRemoteIP);
			this.Controls.Add(this.lbRemoteIP);
			this.Controls.Add(this.lbRemotePort);
			this.Controls.Add(this.tbRemotePort);
			this.Controls.Add(this.groupBox1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemoteConfiguration";
			this.Text = "Pan Device IP Configuration";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#region Private variables
		/// <summary>
		/// Defaults used as the local pair; the constructor and the Local handler compare against
		/// and reset to these exact values.
		/// </summary>
		private string ipAddress = "127.0.0.1";
		private int port = 545;
		#endregion

		#region Public properties
		public string IPAddress
		{
			set
			{
				this.ipAddress = value;
			}
			get
			{
				return this.ipAddress;
			}
		}
		public int Port
		{
			set
			{
				this.port = value;
			}
			get
			{
				return this.port;
			}
		}
		#endregion 

		#region Constructors & Destructor
		public RemoteConfiguration(string IP, int port)
		{
			this.port = port;
			this.ipAddress = IP;
			InitializeComponent();
			if ((this.ipAddress == "127.0.0.1") && (this.port == 545))
			{
				this.tbRemoteIP.Enabled = false;
				this.tbRemotePort.Enabled = false;
				this.tbRemotePort.Text = port.ToString();
				this.tbRemoteIP.Text = this.ipAddress;
				this.cbLocal.CheckState = CheckState.Checked;
			}
			else
			{
				this.tbRemoteIP.Enabled = true;
				this.tbRemotePort.Enabled = true;
				this.tbRemotePort.Text = port.ToString();
				this.tbRemoteIP.Text = this.ipAddress;
				this.cbLocal.CheckState = CheckState.Unchecked;
			}
		}
		#endregion

		#region Event Handler functions
		private void cbLocal_CheckedChanged(object sender, EventArgs e)
		{
			// cbLocal has AutoCheck false, so a click does not change it; this handler flips the
			// check state itself, and Checked here is the state before the click.
			if (this.cbLocal.Checked) 
			{
				this.tbRemoteIP.Enabled = true;
				this.tbRemotePort.Enabled = true;
				this.tbRemotePort.Text = port.ToString();
				this.tbRemoteIP.Text = this.ipAddress;
				this.cbLocal.CheckState = CheckState.Unchecked;
			}
			else
			{
				// Entering local mode overwrites the stored address and port right away, before
				// Set is pressed.
				this.ipAddress = "127.0.0.1";
				this.port = 545;
				this.tbRemoteIP.Enabled = false;
				this.tbRemotePort.Enabled = false;
				this.tbRemotePort.Text = port.ToString();
				this.tbRemoteIP.Text = this.ipAddress;
				this.cbLocal.CheckState = CheckState.Checked;
			}
		}


		private void pbOK_Click(object sender, EventArgs e)
		{
			// The IP text is stored as typed; a port that int.TryParse rejects keeps the previous
			// port.
			this.ipAddress = this.tbRemoteIP.Text;
			int newPort;
			if (int.TryParse(this.tbRemotePort.Text, out newPort))
			{
				this.port = newPort;
			}
			this.Close();
		}
		#endregion

	}
}
