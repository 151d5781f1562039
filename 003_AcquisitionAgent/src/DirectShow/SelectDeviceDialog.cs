/*
 * Lets the user pick one camera name from a list, with the saved name preselected. Select stays
 * disabled until an item is selected, and GetSelectedDevice returns an empty string when none is.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Acquisition_Agent.DirectShow
{
    public class SelectDeviceDialog : Form
    {
        private IContainer components;
        private ListBox listBoxDevices;
        private Button buttonSelect;

        public SelectDeviceDialog()
        {
            InitializeComponent();
        }

        public void SetDevices(string[] devices, string selectedDevice)
        {
            // If the saved name appears more than once, the last match ends up selected; with no
            // match, nothing is selected.
            for (var i = 0; i < devices.Length; ++i)
            {
                listBoxDevices.Items.Add(devices[i]);
                if (devices[i] == selectedDevice)
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which enables Select.
                    listBoxDevices.SelectedIndex = i;
                }
            }
        }

        public string GetSelectedDevice()
        {
            return listBoxDevices.SelectedIndex != -1 ? (string)listBoxDevices.Items[listBoxDevices.SelectedIndex] : string.Empty;
        }

        private void listBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonSelect.Enabled = listBoxDevices.SelectedIndex != -1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listBoxDevices = new ListBox();
            buttonSelect = new Button();
            SuspendLayout();
            // 
            // listBoxDevices
            // 
            listBoxDevices.FormattingEnabled = true;
            listBoxDevices.Location = new System.Drawing.Point(12, 12);
            listBoxDevices.Name = "listBoxDevices";
            listBoxDevices.Size = new System.Drawing.Size(300, 160);
            listBoxDevices.TabIndex = 0;
            listBoxDevices.SelectedIndexChanged += listBoxDevices_SelectedIndexChanged;
            // 
            // buttonSelect
            // 
            buttonSelect.DialogResult = DialogResult.OK;
            buttonSelect.Enabled = false;
            buttonSelect.Location = new System.Drawing.Point(127, 178);
            buttonSelect.Name = "buttonSelect";
            buttonSelect.Size = new System.Drawing.Size(75, 23);
            buttonSelect.TabIndex = 1;
            buttonSelect.Text = "Select";
            buttonSelect.UseVisualStyleBackColor = true;
            // 
            // SelectDeviceDialog
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(329, 215);
            Controls.Add(buttonSelect);
            Controls.Add(listBoxDevices);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "SelectDeviceDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select Camera";
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
