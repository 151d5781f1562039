/*
 * Builds a fixed-size modal form from a 500 device's current settings, one caption and one input
 * per row, with the X-ray timeout clamped into the device's allowed range. On OK, the address
 * fields are compared with the device's values before they are overwritten. The timeout is written
 * as a separate setting only when it changed. The network configuration is pushed to the unit only
 * when the address, mask or gateway differ. The whole configuration is then saved under the device
 * name, and failures are only traced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolriDor.Common;

namespace SolriDor.Product500
{
    /// <summary>
    /// Settings of a 500 unit: its description, its network address and the X-ray timeout. OK
    /// saves them to the device file and queues the changed ones for the unit.
    /// </summary>
    public class ConfigureDeviceDialog : Form
    {
        /// <summary>
        /// The constructor throws for any other device type, so the handlers below use this field
        /// without a null check.
        /// </summary>
        private readonly Product500Device device;
        private readonly TextBox textDescription = new TextBox();
        private readonly TextBox textAddress = new TextBox();
        private readonly TextBox textNetMask = new TextBox();
        private readonly TextBox textGateway = new TextBox();
        private readonly NumericUpDown numericTimeout = new NumericUpDown();

        public ConfigureDeviceDialog(DeviceBase open_device)
        {
            // `as` yields null both for a null argument and for another DeviceBase subclass, so
            // both end in the ArgumentException.
            device = open_device as Product500Device;
            if (device == null)
            {
                throw new ArgumentException("This dialog can only configure Product500 devices");
            }

            Text = device.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 230);

            // The range is set before Value because NumericUpDown throws
            // ArgumentOutOfRangeException for a Value outside Minimum..Maximum.
            numericTimeout.Minimum = device.XRayTimeoutMin;
            numericTimeout.Maximum = device.XRayTimeoutMax;
            // A stored timeout outside the range is pulled to the nearest bound: with a range of
            // 1..30, 45 shows as 30 and 0 shows as 1.
            numericTimeout.Value = Math.Max(numericTimeout.Minimum, Math.Min(numericTimeout.Maximum, device.XRayTimeout));
            textDescription.Text = device.Description;
            textAddress.Text = device.UnitAddress;
            textNetMask.Text = device.UnitNetMask;
            textGateway.Text = device.UnitGateway;

            // AddRow puts row n's caption at y = 15 + 34n, so row 4 sits at 151 and stays clear of
            // the buttons at 190.
            AddRow(0, "Description", textDescription);
            AddRow(1, "Unit address", textAddress);
            AddRow(2, "Subnet mask", textNetMask);
            AddRow(3, "Gateway", textGateway);
            AddRow(4, "X-ray timeout (s)", numericTimeout);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(160, 190) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(250, 190) };
            ok.Click += OkClick;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void AddRow(int row, string caption, Control field)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, 15 + row * 34), AutoSize = true });
            field.Location = new Point(140, 12 + row * 34);
            field.Width = 185;
            Controls.Add(field);
        }

        private void OkClick(object sender, EventArgs e)
        {
            try
            {
                // This is computed before the writes below, because afterwards the device values
                // would equal the text boxes and the flag would always be false.
                bool network = textAddress.Text != device.UnitAddress || textNetMask.Text != device.UnitNetMask ||
                               textGateway.Text != device.UnitGateway;
                int timeout = (int)numericTimeout.Value;

                device.Description = textDescription.Text;
                device.UnitAddress = textAddress.Text;
                device.UnitNetMask = textNetMask.Text;
                device.UnitGateway = textGateway.Text;
                // Comparing before assignment means the separate timeout setting is written only
                // when the value really changed.
                if (timeout != device.XRayTimeout)
                {
                    device.XRayTimeout = timeout;
                    device.SaveSettings("XRayTimeout", timeout.ToString());
                }
                if (network)
                {
                    // A change to the description or the timeout alone does not push the
                    // configuration to the unit.
                    device.SaveConfigToDevice();
                }
                // Runs on every OK, even when nothing was edited.
                device.ConfigurationSave(device.Name);
            }
            catch (Exception ex)
            {
                // Steps that ran before the exception keep their effect, and the user is shown no
                // message.
                MelraviaTrace.TraceError("Product500.ConfigureDeviceDialog Exception: " + ex.Message);
            }
        }
    }
}
