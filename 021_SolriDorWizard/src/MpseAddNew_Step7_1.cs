/*
 * Wizard page that collects a host name plus the dotted IPv4 address, subnet mask and gateway for
 * the device held in the AddNew_Device wizard's Mpse object. Each activation reloads the host name
 * from Mpse and, only on the first activation, fills the twelve octet boxes with fixed defaults.
 * Each octet box runs a per-field range check when it loses focus. On Next, the boxes are joined
 * with dots, written to Mpse, and each result is checked with IPAddress.TryParse before moving to
 * MPSeAddNew_Step7_2. Back always goes to MPSeAddNew_Step5.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SolriDor.Common;

namespace SolriDor.Wizard
{
    public class MPSeAddNew_Step7_1 : InteriorWizardPage
    {
        #region members
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label labelHostName;
        private Label labelIP;
        private Label labelSubnetMask;
        private Label labelGateway;
        private TextBox textBoxIpAddress4;
        private Label labelDot3;
        private Label labelDot1;
        private TextBox textBoxHostName;
        private Label labelDot2;
        private TextBox textBoxIpAddress1;
        private TextBox textBoxIpAddress2;
        private TextBox textBoxIpAddress3;
        private TextBox textBoxNetMask4;
        private TextBox textBoxNetMask3;
        private TextBox textBoxNetMask2;
        private TextBox textBoxNetMask1;
        private Label label1;
        private Label label4;
        private Label labelDot4;
        private TextBox textBoxGateway4;
        private TextBox textBoxGateway3;
        private TextBox textBoxGateway2;
        private TextBox textBoxGateway1;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label labelStatus;
        /// <summary>
        /// Set on the first activation so that returning to this page keeps the user's octets
        /// instead of restoring the defaults.
        /// </summary>
        private bool addressDefaultsSet = false;
        #endregion

        #region Constructors
        public MPSeAddNew_Step7_1()
        {
            InitializeComponent();
        }
        #endregion

        #region methods

        public override bool OnSetActive()
        {
            if (!base.OnSetActive())
            {
                return false;
            }

            // Overwritten on every activation, so the box always starts from Mpse.ModuleName. An
            // edit made here survives only if Next stored it.
            textBoxHostName.Text = ((AddNew_Device)Wizard).Mpse.ModuleName;

            if (!addressDefaultsSet)
            {
                addressDefaultsSet = true;

                textBoxIpAddress1.Text = "192";
                textBoxIpAddress2.Text = "168";
                textBoxIpAddress3.Text = "100";
                textBoxIpAddress4.Text = "190";

                textBoxNetMask1.Text = "255";
                textBoxNetMask2.Text = "255";
                textBoxNetMask3.Text = "255";
                textBoxNetMask4.Text = "0";


                textBoxGateway1.Text = "0";
                textBoxGateway2.Text = "0";
                textBoxGateway3.Text = "0";
                textBoxGateway4.Text = "0";
            }

            // All three buttons are enabled because the page has explicit targets for both Back
            // and Next.
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next | WizardButton.Cancel);

            return true;
        }

        public override string OnWizardNext()
        {
            // ModuleName is only assigned when the text differs from the stored value.
            if (((AddNew_Device)Wizard).Mpse.ModuleName != textBoxHostName.Text)
            {
                ((AddNew_Device)Wizard).Mpse.ModuleName = textBoxHostName.Text;
            }

            ((AddNew_Device)Wizard).Mpse.UnitAddress = textBoxIpAddress1.Text + "." + textBoxIpAddress2.Text + "." + textBoxIpAddress3.Text + "." + textBoxIpAddress4.Text;
            ((AddNew_Device)Wizard).Mpse.UnitNetMask = textBoxNetMask1.Text + "." + textBoxNetMask2.Text + "." + textBoxNetMask3.Text + "." + textBoxNetMask4.Text;
            ((AddNew_Device)Wizard).Mpse.UnitGateway = textBoxGateway1.Text + "." + textBoxGateway2.Text + "." + textBoxGateway3.Text + "." + textBoxGateway4.Text;

            System.Net.IPAddress tempAddress;

            // The checks run in order (address, then subnet, then gateway), and only the first
            // failure is reported.
            if (!System.Net.IPAddress.TryParse(((AddNew_Device)Wizard).Mpse.UnitAddress, out tempAddress))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_IP")
                        , Rules.ApplicationTitle);
                // Returning null instead of a page name is how a failed check ends the Next
                // handling.
                return null;
            }

            if (!System.Net.IPAddress.TryParse(((AddNew_Device)Wizard).Mpse.UnitNetMask, out tempAddress))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_SUBNET")
                        , Rules.ApplicationTitle);
                return null;
            }

            if (!System.Net.IPAddress.TryParse(((AddNew_Device)Wizard).Mpse.UnitGateway, out tempAddress))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_GATEWAY")
                        , Rules.ApplicationTitle);
                return null;
            }

            return "MPSeAddNew_Step7_2";

        }


        public override string OnWizardBack()
        {
            // Fixed target regardless of what was entered here; nothing typed on this page is
            // saved on the way back.
            return "MPSeAddNew_Step5";
        }

        /// <summary>
        /// Shared octet check behind all twelve Validating handlers, working on the box passed by
        /// ref. Text that is not a number, or is outside 0 to 65535, makes Convert.ToUInt16 throw.
        /// In range, 256 to 65535 is rejected by the comparison below, and 0 to 255 is written back
        /// in normal form.
        /// </summary>
        private void ValidingAddress(ref TextBox tb)
        {
            try
            {
                UInt16 val = Convert.ToUInt16(tb.Text);
                // For example, "300" parses to 300 and is rejected here with the same message as a
                // parse failure.
                if (val > 255)
                {

                    MessageBox.Show(Rules.GetString("DEVICE_SUBNET_RANGE")
                        , Rules.ApplicationTitle);

                    MelraviaTrace.TraceError("Step7_1.ValidingAddress got value > 255 ");
                    // Focus is put back on the offending box. The text is left as typed.
                    tb.Focus();
                }
                else
                {
                    // Writing the parsed value back normalises the text, so "007" becomes "7"
                    // before Next joins the octets.
                    tb.Text = val.ToString();
                }
            }
            catch (Exception ex)
            {
                // Empty text, letters or a negative number such as "-1" end up here, with the same
                // message as an out-of-range value.
                MessageBox.Show(Rules.GetString("DEVICE_SUBNET_RANGE")
                    , Rules.ApplicationTitle);
                MelraviaTrace.TraceError("Step7_1.ValidingAddress got exception ", ex);
                tb.Focus();
            }
        }

        #endregion

        #region events
        private void textBoxIpAddress1_Validating(object sender, CancelEventArgs e)
        {
            // Each octet box has its own handler, but all of them defer to ValidingAddress with
            // their matching field.
            ValidingAddress(ref textBoxIpAddress1);
        }

        private void textBoxIpAddress2_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxIpAddress2);
        }

        private void textBoxIpAddress3_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxIpAddress3);
        }

        private void textBoxIpAddress4_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxIpAddress4);
        }

        private void textBoxNetMask1_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxNetMask1);
        }

        private void textBoxNetMask2_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxNetMask2);
        }

        private void textBoxNetMask3_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxNetMask3);
        }

        private void textBoxNetMask4_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxNetMask4);
        }

        private void textBoxGateway1_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxGateway1);
        }

        private void textBoxGateway2_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxGateway2);
        }

        private void textBoxGateway3_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxGateway3);
        }

        private void textBoxGateway4_Validating(object sender, CancelEventArgs e)
        {
            ValidingAddress(ref textBoxGateway4);
        }

        #endregion

        #region designer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are only disposed on an explicit Dispose, while the base class
            // is disposed in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MPSeAddNew_Step7_1));
            this.labelHostName = new System.Windows.Forms.Label();
            this.labelIP = new System.Windows.Forms.Label();
            this.labelSubnetMask = new System.Windows.Forms.Label();
            this.labelGateway = new System.Windows.Forms.Label();
            this.textBoxIpAddress4 = new System.Windows.Forms.TextBox();
            this.labelDot3 = new System.Windows.Forms.Label();
            this.labelDot1 = new System.Windows.Forms.Label();
            this.textBoxHostName = new System.Windows.Forms.TextBox();
            this.labelDot2 = new System.Windows.Forms.Label();
            this.textBoxIpAddress1 = new System.Windows.Forms.TextBox();
            this.textBoxIpAddress2 = new System.Windows.Forms.TextBox();
            this.textBoxIpAddress3 = new System.Windows.Forms.TextBox();
            this.textBoxNetMask4 = new System.Windows.Forms.TextBox();
            this.textBoxNetMask3 = new System.Windows.Forms.TextBox();
            this.textBoxNetMask2 = new System.Windows.Forms.TextBox();
            this.textBoxNetMask1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelDot4 = new System.Windows.Forms.Label();
            this.textBoxGateway4 = new System.Windows.Forms.TextBox();
            this.textBoxGateway3 = new System.Windows.Forms.TextBox();
            this.textBoxGateway2 = new System.Windows.Forms.TextBox();
            this.textBoxGateway1 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AccessibleDescription = null;
            this.titleLabel.AccessibleName = null;
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Font = null;
            // 
            // headerPanel
            // 
            this.headerPanel.AccessibleDescription = null;
            this.headerPanel.AccessibleName = null;
            resources.ApplyResources(this.headerPanel, "headerPanel");
            this.headerPanel.BackgroundImage = null;
            this.headerPanel.Font = null;
            // 
            // headerPicture
            // 
            this.headerPicture.AccessibleDescription = null;
            this.headerPicture.AccessibleName = null;
            resources.ApplyResources(this.headerPicture, "headerPicture");
            this.headerPicture.BackgroundImage = null;
            this.headerPicture.Font = null;
            this.headerPicture.ImageLocation = null;
            this.headerPicture.InitialImage = null;
            // 
            // headerSeparator
            // 
            this.headerSeparator.AccessibleDescription = null;
            this.headerSeparator.AccessibleName = null;
            resources.ApplyResources(this.headerSeparator, "headerSeparator");
            this.headerSeparator.BackgroundImage = null;
            this.headerSeparator.Font = null;
            // 
            // labelHostName
            // 
            this.labelHostName.AccessibleDescription = null;
            this.labelHostName.AccessibleName = null;
            resources.ApplyResources(this.labelHostName, "labelHostName");
            this.labelHostName.Name = "labelHostName";
            // 
            // labelIP
            // 
            this.labelIP.AccessibleDescription = null;
            this.labelIP.AccessibleName = null;
            resources.ApplyResources(this.labelIP, "labelIP");
            this.labelIP.Name = "labelIP";
            // 
            // labelSubnetMask
            // 
            this.labelSubnetMask.AccessibleDescription = null;
            this.labelSubnetMask.AccessibleName = null;
            resources.ApplyResources(this.labelSubnetMask, "labelSubnetMask");
            this.labelSubnetMask.Name = "labelSubnetMask";
            // 
            // labelGateway
            // 
            this.labelGateway.AccessibleDescription = null;
            this.labelGateway.AccessibleName = null;
            resources.ApplyResources(this.labelGateway, "labelGateway");
            this.labelGateway.Name = "labelGateway";
            // 
            // textBoxIpAddress4
            // 
            this.textBoxIpAddress4.AccessibleDescription = null;
            this.textBoxIpAddress4.AccessibleName = null;
            resources.ApplyResources(this.textBoxIpAddress4, "textBoxIpAddress4");
            this.textBoxIpAddress4.BackgroundImage = null;
            this.textBoxIpAddress4.Name = "textBoxIpAddress4";
            // 
            // labelDot3
            // 
            this.labelDot3.AccessibleDescription = null;
            this.labelDot3.AccessibleName = null;
            resources.ApplyResources(this.labelDot3, "labelDot3");
            this.labelDot3.Name = "labelDot3";
            // 
            // labelDot1
            // 
            this.labelDot1.AccessibleDescription = null;
            this.labelDot1.AccessibleName = null;
            resources.ApplyResources(this.labelDot1, "labelDot1");
            this.labelDot1.Name = "labelDot1";
            // 
            // textBoxHostName
            // 
            this.textBoxHostName.AccessibleDescription = null;
            this.textBoxHostName.AccessibleName = null;
            resources.ApplyResources(this.textBoxHostName, "textBoxHostName");
            this.textBoxHostName.BackgroundImage = null;
            this.textBoxHostName.Name = "textBoxHostName";
            // 
            // labelDot2
            // 
            this.labelDot2.AccessibleDescription = null;
            this.labelDot2.AccessibleName = null;
            resources.ApplyResources(this.labelDot2, "labelDot2");
            this.labelDot2.Name = "labelDot2";
            // 
            // textBoxIpAddress1
            // 
            this.textBoxIpAddress1.AccessibleDescription = null;
            this.textBoxIpAddress1.AccessibleName = null;
            resources.ApplyResources(this.textBoxIpAddress1, "textBoxIpAddress1");
            this.textBoxIpAddress1.BackgroundImage = null;
            this.textBoxIpAddress1.Name = "textBoxIpAddress1";
            // 
            // textBoxIpAddress2
            // 
            this.textBoxIpAddress2.AccessibleDescription = null;
            this.textBoxIpAddress2.AccessibleName = null;
            resources.ApplyResources(this.textBoxIpAddress2, "textBoxIpAddress2");
            this.textBoxIpAddress2.BackgroundImage = null;
            this.textBoxIpAddress2.Name = "textBoxIpAddress2";
            // 
            // textBoxIpAddress3
            // 
            this.textBoxIpAddress3.AccessibleDescription = null;
            this.textBoxIpAddress3.AccessibleName = null;
            resources.ApplyResources(this.textBoxIpAddress3, "textBoxIpAddress3");
            this.textBoxIpAddress3.BackgroundImage = null;
            this.textBoxIpAddress3.Name = "textBoxIpAddress3";
            // 
            // textBoxNetMask4
            // 
            this.textBoxNetMask4.AccessibleDescription = null;
            this.textBoxNetMask4.AccessibleName = null;
            resources.ApplyResources(this.textBoxNetMask4, "textBoxNetMask4");
            this.textBoxNetMask4.BackgroundImage = null;
            this.textBoxNetMask4.Name = "textBoxNetMask4";
            // 
            // textBoxNetMask3
            // 
            this.textBoxNetMask3.AccessibleDescription = null;
            this.textBoxNetMask3.AccessibleName = null;
            resources.ApplyResources(this.textBoxNetMask3, "textBoxNetMask3");
            this.textBoxNetMask3.BackgroundImage = null;
            this.textBoxNetMask3.Name = "textBoxNetMask3";
            // 
            // textBoxNetMask2
            // 
            this.textBoxNetMask2.AccessibleDescription = null;
            this.textBoxNetMask2.AccessibleName = null;
            resources.ApplyResources(this.textBoxNetMask2, "textBoxNetMask2");
            this.textBoxNetMask2.BackgroundImage = null;
            this.textBoxNetMask2.Name = "textBoxNetMask2";
            // 
            // textBoxNetMask1
            // 
            this.textBoxNetMask1.AccessibleDescription = null;
            this.textBoxNetMask1.AccessibleName = null;
            resources.ApplyResources(this.textBoxNetMask1, "textBoxNetMask1");
            this.textBoxNetMask1.BackgroundImage = null;
            this.textBoxNetMask1.Name = "textBoxNetMask1";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // labelDot4
            // 
            this.labelDot4.AccessibleDescription = null;
            this.labelDot4.AccessibleName = null;
            resources.ApplyResources(this.labelDot4, "labelDot4");
            this.labelDot4.Name = "labelDot4";
            // 
            // textBoxGateway4
            // 
            this.textBoxGateway4.AccessibleDescription = null;
            this.textBoxGateway4.AccessibleName = null;
            resources.ApplyResources(this.textBoxGateway4, "textBoxGateway4");
            this.textBoxGateway4.BackgroundImage = null;
            this.textBoxGateway4.Name = "textBoxGateway4";
            // 
            // textBoxGateway3
            // 
            this.textBoxGateway3.AccessibleDescription = null;
            this.textBoxGateway3.AccessibleName = null;
            resources.ApplyResources(this.textBoxGateway3, "textBoxGateway3");
            this.textBoxGateway3.BackgroundImage = null;
            this.textBoxGateway3.Name = "textBoxGateway3";
            // 
            // textBoxGateway2
            // 
            this.textBoxGateway2.AccessibleDescription = null;
            this.textBoxGateway2.AccessibleName = null;
            resources.ApplyResources(this.textBoxGateway2, "textBoxGateway2");
            this.textBoxGateway2.BackgroundImage = null;
            this.textBoxGateway2.Name = "textBoxGateway2";
            // 
            // textBoxGateway1
            // 
            this.textBoxGateway1.AccessibleDescription = null;
            this.textBoxGateway1.AccessibleName = null;
            resources.ApplyResources(this.textBoxGateway1, "textBoxGateway1");
            this.textBoxGateway1.BackgroundImage = null;
            this.textBoxGateway1.Name = "textBoxGateway1";
            // 
            // label6
            // 
            this.label6.AccessibleDescription = null;
            this.label6.AccessibleName = null;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            this.label7.AccessibleDescription = null;
            this.label7.AccessibleName = null;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            this.label8.AccessibleDescription = null;
            this.label8.AccessibleName = null;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // labelStatus
            // 
            this.labelStatus.AccessibleDescription = null;
            this.labelStatus.AccessibleName = null;
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // MPSeAddNew_Step7_1
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Font = null;
            this.Name = "MPSeAddNew_Step7_1";
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.textBoxGateway1);
            this.Controls.Add(this.textBoxGateway2);
            this.Controls.Add(this.textBoxGateway3);
            this.Controls.Add(this.textBoxGateway4);
            this.Controls.Add(this.labelDot4);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxNetMask1);
            this.Controls.Add(this.textBoxNetMask2);
            this.Controls.Add(this.textBoxNetMask3);
            this.Controls.Add(this.textBoxNetMask4);
            this.Controls.Add(this.textBoxIpAddress3);
            this.Controls.Add(this.textBoxIpAddress2);
            this.Controls.Add(this.textBoxIpAddress1);
            this.Controls.Add(this.labelDot2);
            this.Controls.Add(this.textBoxHostName);
            this.Controls.Add(this.labelDot1);
            this.Controls.Add(this.labelDot3);
            this.Controls.Add(this.textBoxIpAddress4);
            this.Controls.Add(this.labelGateway);
            this.Controls.Add(this.labelSubnetMask);
            this.Controls.Add(this.labelIP);
            this.Controls.Add(this.labelHostName);
            this.textBoxIpAddress1.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxIpAddress1_Validating);
            this.textBoxIpAddress2.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxIpAddress2_Validating);
            this.textBoxIpAddress3.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxIpAddress3_Validating);
            this.textBoxIpAddress4.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxIpAddress4_Validating);
            this.textBoxNetMask1.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxNetMask1_Validating);
            this.textBoxNetMask2.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxNetMask2_Validating);
            this.textBoxNetMask3.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxNetMask3_Validating);
            this.textBoxNetMask4.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxNetMask4_Validating);
            this.textBoxGateway1.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxGateway1_Validating);
            this.textBoxGateway2.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxGateway2_Validating);
            this.textBoxGateway3.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxGateway3_Validating);
            this.textBoxGateway4.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxGateway4_Validating);
            this.headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
