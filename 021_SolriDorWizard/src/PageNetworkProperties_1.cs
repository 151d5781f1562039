/*
 * Collects a device's host name, unit address, subnet mask and gateway on one wizard page, reading
 * and writing them on the Mpse object of the owning AddNew_Device wizard. When the page is shown,
 * OnSetActive fills each text box from Mpse or, when that value is empty, from a localized
 * placeholder drawn in dark gray. The Enter, Leave, KeyPress and Click handlers of each box keep
 * that placeholder behaviour while the user edits. OnWizardNext checks the entries with
 * ValidateAddress, writes them back to Mpse and names the next page, or shows a message and
 * returns null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using SolriDor.Common;

namespace SolriDor.Wizard
{
    /// <summary>
    /// The Wizard property is cast to AddNew_Device throughout, so this page works only when hosted
    /// in that wizard type.
    /// </summary>
    public class PageNetworkProperties_1 : InteriorWizardPage
    {
        /// <summary>
        /// Container released in Dispose when disposing is true and it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TextBox tbHostName;
        private Label labelStatus;
        private TextBox tbUnitAddress;
        private TextBox tbSubnetMask;
        private TextBox tbGateway;

        public PageNetworkProperties_1()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        /// <summary>
        /// Returns false without touching the boxes when the base page refuses activation;
        /// otherwise every box is set to dark gray, so even a stored value first appears in
        /// placeholder color until a key is pressed.
        /// </summary>
        public override bool OnSetActive()
        {
            if (!base.OnSetActive())
                return false;

            tbHostName.ForeColor = Color.DarkGray;
            // An empty ModuleName counts as unset, so the box shows the localized WIZ_HOSTNAME
            // placeholder instead; the three address boxes below follow the same rule.
            if (((AddNew_Device)Wizard).Mpse.ModuleName != "")
            {
                tbHostName.Text = ((AddNew_Device)Wizard).Mpse.ModuleName;
            }
            else
            {
                tbHostName.Text = Rules.GetString("WIZ_HOSTNAME");
            }

            tbUnitAddress.ForeColor = Color.DarkGray;
            if (((AddNew_Device)Wizard).Mpse.UnitAddress != "")
            {
                tbUnitAddress.Text = ((AddNew_Device)Wizard).Mpse.UnitAddress;
            }
            else
            {
                tbUnitAddress.Text = Rules.GetString("WIZ_IPADDRESS");
            }

            tbSubnetMask.ForeColor = Color.DarkGray;
            if (((AddNew_Device)Wizard).Mpse.UnitNetMask != "")
            {
                tbSubnetMask.Text = ((AddNew_Device)Wizard).Mpse.UnitNetMask;
            }
            else
            {
                tbSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
            }

            tbGateway.ForeColor = Color.DarkGray;
            if (((AddNew_Device)Wizard).Mpse.UnitGateway != "")
            {
                tbGateway.Text = ((AddNew_Device)Wizard).Mpse.UnitGateway;
            }
            else
            {
                tbGateway.Text = Rules.GetString("WIZ_GATEWAY");
            }

            // Back, Next and Cancel are the buttons enabled on this page.
            Wizard.SetWizardButtons(WizardButton.Back | WizardButton.Next | WizardButton.Cancel);

            return true;
        }
        public override string OnWizardNext()
        {
            // The host name is stored only when it changed and is not the placeholder text, and it
            // is written before any address check, so it stays stored even if a later check fails.
            if (((AddNew_Device)Wizard).Mpse.ModuleName != tbHostName.Text && tbHostName.Text != Rules.GetString("WIZ_HOSTNAME"))
            {
                ((AddNew_Device)Wizard).Mpse.ModuleName = tbHostName.Text;
            }

            // Needed only as the out target of TryParse; the parsed value is not used, and Mpse
            // keeps the text as typed.
            IPAddress ip;
            // The unit address must pass both ValidateAddress and IPAddress.TryParse, while mask
            // and gateway use ValidateAddress alone.
            if (ValidateAddress(tbUnitAddress.Text) && IPAddress.TryParse(tbUnitAddress.Text, out ip))
            {
                ((AddNew_Device)Wizard).Mpse.UnitAddress = tbUnitAddress.Text;
            }
            else
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_IP"), Rules.ApplicationTitle);
                return null;
            }

            // Each value is written to Mpse as soon as its check passes, so a mask failure leaves
            // the new unit address already stored.
            if (!ValidateAddress(tbSubnetMask.Text))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_SUBNET"), Rules.ApplicationTitle);
                return null;
                
            }
            else
            {
                ((AddNew_Device)Wizard).Mpse.UnitNetMask = tbSubnetMask.Text;
            }

            if (!ValidateAddress(tbGateway.Text))
            {
                MessageBox.Show(Rules.GetString("DEVICE_INVALID_GATEWAY"), Rules.ApplicationTitle);
                return null;
                
            }
            else
            {
                ((AddNew_Device)Wizard).Mpse.UnitGateway = tbGateway.Text;
            }

            // Names the next wizard page; the null returns above are used instead of a page name
            // when a check fails.
            return "MPSeAddNew_Step7_2";
        }

        public override string OnWizardBack()
        {
            // Back always goes to AddNew_Step5, whatever was typed.
            return "AddNew_Step5";
        }
        public bool ValidateAddress(string address)
        {
            char[] Delimiter = new Char[] { '.' };
            string[] NumberSegments = address.Split(Delimiter);
            bool result = false;
            short segment;

            // An upper bound of 3 means four segments; an empty string splits into one empty
            // segment and returns false here.
            if (NumberSegments.GetUpperBound(0) == 3)
            {
                // Segments are checked left to right, returning false at the first one that fails
                // to parse or is out of range.
                if (short.TryParse(NumberSegments[0], out segment) && segment >= 0 && segment <= 255)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    return result;
                }
                if (short.TryParse(NumberSegments[1], out segment) && segment >= 0 && segment <= 255)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    return result;
                }

                if (short.TryParse(NumberSegments[2], out segment) && segment >= 0 && segment <= 255)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    return result;
                }

                if (short.TryParse(NumberSegments[3], out segment) && segment >= 0 && segment <= 255)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    return result;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Selecting all on entry lets the first keystroke replace the placeholder or the stored
        /// value.
        /// </summary>
        private void tbHostName_Enter(object sender, EventArgs e)
        {
            tbHostName.SelectAll();
        }

        /// <summary>
        /// Emptying the box and leaving it restores the placeholder text and its dark gray color,
        /// so OnWizardNext sees the placeholder rather than an empty name.
        /// </summary>
        private void tbHostName_Leave(object sender, EventArgs e)
        {
            if (tbHostName.Text == "")
            {
                tbHostName.Text = Rules.GetString("WIZ_HOSTNAME");
                tbHostName.ForeColor = Color.DarkGray;
            }
        }

        /// <summary>
        /// A key press switches the text to the normal window color, marking the content as typed
        /// by the user.
        /// </summary>
        private void tbHostName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (tbHostName.SelectedText != null)
            {
                tbHostName.ForeColor = SystemColors.WindowText;
            }
            else
            {
                tbHostName.Text = Rules.GetString("WIZ_HOSTNAME");
            }
        }

        /// <summary>
        /// Repeats the select-all from Enter, so clicking into the box also selects its whole text.
        /// </summary>
        private void tbHostName_Click(object sender, EventArgs e)
        {
            if (tbHostName.Text != null)
            {
                tbHostName.SelectAll();
            }
        }
        /// <summary>
        /// The unit address box uses the same placeholder handlers as the host name box, with
        /// WIZ_IPADDRESS as its text.
        /// </summary>
        private void tbUnitAddress_Enter(object sender, EventArgs e)
        {
            tbUnitAddress.SelectAll();
        }

        private void tbUnitAddress_Leave(object sender, EventArgs e)
        {
            if (tbUnitAddress.Text == "")
            {
                tbUnitAddress.Text = Rules.GetString("WIZ_IPADDRESS");
                tbUnitAddress.ForeColor = Color.DarkGray;
            }
        }

        private void tbUnitAddress_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (tbUnitAddress.SelectedText != null)
            {
                tbUnitAddress.ForeColor = SystemColors.WindowText;
            }
            else
            {
                tbUnitAddress.Text = Rules.GetString("WIZ_IPADDRESS");
            }
        }

        private void tbUnitAddress_Click(object sender, EventArgs e)
        {
            if (tbUnitAddress.Text != null)
            {
                tbUnitAddress.SelectAll();
            }
        }
        /// <summary>
        /// Subnet mask handlers mirror the others, with WIZ_SUBNETMASK as the placeholder.
        /// </summary>
        private void tbSubnetMask_Enter(object sender, EventArgs e)
        {
            tbSubnetMask.SelectAll();
        }

        private void tbSubnetMask_Leave(object sender, EventArgs e)
        {
            if (tbSubnetMask.Text == "")
            {
                tbSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
                tbSubnetMask.ForeColor = Color.DarkGray;
            }
        }

        private void tbSubnetMask_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (tbSubnetMask.SelectedText != null)
            {
                tbSubnetMask.ForeColor = SystemColors.WindowText;
            }
            else
            {
                tbSubnetMask.Text = Rules.GetString("WIZ_SUBNETMASK");
            }
        }

        private void tbSubnetMask_Click(object sender, EventArgs e)
        {
            if (tbSubnetMask.Text != null)
            {
                tbSubnetMask.SelectAll();
            }
        }
        /// <summary>
        /// Gateway handlers mirror the others, with WIZ_GATEWAY as the placeholder.
        /// </summary>
        private void tbGateway_Enter(object sender, EventArgs e)
        {
            tbGateway.SelectAll();
        }

        private void tbGateway_Leave(object sender, EventArgs e)
        {
            if (tbGateway.Text == "")
            {
                tbGateway.Text = Rules.GetString("WIZ_GATEWAY");
                tbGateway.ForeColor = Color.DarkGray;
            }
        }

        private void tbGateway_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (tbGateway.SelectedText != null)
            {
                tbGateway.ForeColor = SystemColors.WindowText;
            }
            else
            {
                tbGateway.Text = Rules.GetString("WIZ_GATEWAY");
            }
        }

        private void tbGateway_Click(object sender, EventArgs e)
        {
            if (tbGateway.Text != null)
            {
                tbGateway.SelectAll();
            }
        }

        /// <summary>
        /// Releases the designer components only on an explicit dispose, then lets the base page
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies localized layout from the page's resources and wires each box's Click, Leave,
        /// KeyPress and Enter events to the handlers above. Each SetChildIndex to 0 brings that
        /// control to the front, so the last call, for tbGateway, leaves it topmost.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageNetworkProperties_1));
            this.tbHostName = new System.Windows.Forms.TextBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.tbUnitAddress = new System.Windows.Forms.TextBox();
            this.tbSubnetMask = new System.Windows.Forms.TextBox();
            this.tbGateway = new System.Windows.Forms.TextBox();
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
            // tbHostName
            // 
            resources.ApplyResources(this.tbHostName, "tbHostName");
            this.tbHostName.Name = "tbHostName";
            this.tbHostName.Click += new System.EventHandler(this.tbHostName_Click);
            this.tbHostName.Leave += new System.EventHandler(this.tbHostName_Leave);
            this.tbHostName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbHostName_KeyPress);
            this.tbHostName.Enter += new System.EventHandler(this.tbHostName_Enter);
            // 
            // labelStatus
            // 
            this.labelStatus.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // tbUnitAddress
            // 
            resources.ApplyResources(this.tbUnitAddress, "tbUnitAddress");
            this.tbUnitAddress.Name = "tbUnitAddress";
            this.tbUnitAddress.Click += new System.EventHandler(this.tbUnitAddress_Click);
            this.tbUnitAddress.Leave += new System.EventHandler(this.tbUnitAddress_Leave);
            this.tbUnitAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbUnitAddress_KeyPress);
            this.tbUnitAddress.Enter += new System.EventHandler(this.tbUnitAddress_Enter);
            // 
            // tbSubnetMask
            // 
            resources.ApplyResources(this.tbSubnetMask, "tbSubnetMask");
            this.tbSubnetMask.Name = "tbSubnetMask";
            this.tbSubnetMask.Click += new System.EventHandler(this.tbSubnetMask_Click);
            this.tbSubnetMask.Leave += new System.EventHandler(this.tbSubnetMask_Leave);
            this.tbSubnetMask.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbSubnetMask_KeyPress);
            this.tbSubnetMask.Enter += new System.EventHandler(this.tbSubnetMask_Enter);
            // 
            // tbGateway
            // 
            resources.ApplyResources(this.tbGateway, "tbGateway");
            this.tbGateway.Name = "tbGateway";
            this.tbGateway.Click += new System.EventHandler(this.tbGateway_Click);
            this.tbGateway.Leave += new System.EventHandler(this.tbGateway_Leave);
            this.tbGateway.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbGateway_KeyPress);
            this.tbGateway.Enter += new System.EventHandler(this.tbGateway_Enter);
            // 
            // PageNetworkProperties_1
            // 
            this.BackgroundImage = global::SolriDor.Wizard.Properties.Resources.WizardBackground;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tbGateway);
            this.Controls.Add(this.tbSubnetMask);
            this.Controls.Add(this.tbUnitAddress);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.tbHostName);
            this.Name = "PageNetworkProperties_1";
            this.Controls.SetChildIndex(this.tbHostName, 0);
            this.Controls.SetChildIndex(this.headerPanel, 0);
            this.Controls.SetChildIndex(this.headerSeparator, 0);
            this.Controls.SetChildIndex(this.headerPicture, 0);
            this.Controls.SetChildIndex(this.labelStatus, 0);
            this.Controls.SetChildIndex(this.tbUnitAddress, 0);
            this.Controls.SetChildIndex(this.tbSubnetMask, 0);
            this.Controls.SetChildIndex(this.tbGateway, 0);
            this.headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
