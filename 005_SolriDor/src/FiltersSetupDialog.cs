/*
 * Shows a device's filter presets as toggle buttons, one per preset, each placed in its own fixed
 * panel. Clicking a button makes that preset the single enabled one through
 * ActionButtons.SetEnabled. When a device is attached, the click also passes the resulting default
 * sequence to the device's filter engine. The device-bound constructors take the main or the Ceph
 * preset set depending on a flag, while the other constructor edits a bare preset set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;

using SolriDor.Common;
using SolriDor.Filters;


namespace SolriDor
{
    // <summary>
    // Summary description for FilterSetupDialog.
    // </summary>
    public class FiltersSetupDialog : Form
    {
        /// <summary>
        /// The device whose preset buttons are shown; it is null only when the ActionButtons
        /// constructor is used.
        /// </summary>
        DeviceBase pParent;

        /// <summary>
        /// Selects the device's Ceph preset set instead of the main one, both when the buttons are
        /// built and when one is clicked.
        /// </summary>
        bool CephOption = false;

        /// <summary>
        /// Preset set given to the device-less constructor; Default_Click uses it when pParent is null.
        /// </summary>
        ActionButtons PresetButtons;

        private System.ComponentModel.IContainer components = null;
        private Panel pbActions;
        private Label label1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel FilterSetupStatusLabel1;
        private Panel panel1;
        private Panel panel6;
        private Panel panel5;
        private Panel panel4;
        private Panel panel3;
        private Panel panel2;
        private Button bApply;

        /// <summary>
        /// Checkbox i sits in ActionPanel[i]. Only the first six panel slots are filled, so at most
        /// six presets can be shown.
        /// </summary>
        CheckBox[] checkBox = new CheckBox[10];
        Panel[] ActionPanel = new Panel[10];

        public FiltersSetupDialog(Object sender, Boolean cephotion)
        {
            // The cast throws if sender is not a DeviceBase; a null sender passes the cast and is
            // rejected just below.
            this.pParent = (DeviceBase)sender;
            this.CephOption = cephotion;

            if (pParent == null)
            {
                throw new Exception("FilterSetupDialog: must have the base class parent");                
            }
            
            InitializeComponent();
            ActionPanel[0] = panel1;
            ActionPanel[1] = panel2;
            ActionPanel[2] = panel3;
            ActionPanel[3] = panel4;
            ActionPanel[4] = panel5;
            ActionPanel[5] = panel6;

 
		    try 
		    {
			    int i = 0;
                ActionButtons b;
                if (CephOption == true)
                    b = pParent.PreFilterButtonsC;
                else
                    b = pParent.PreFilterButtons;

			    // Builds one toggle-style button per preset, in order. A seventh preset would find
			    // no panel and raise an exception, which the catch traces, so later presets are
			    // not shown.
			    foreach (ActionButton pab in b)
			    {
				    checkBox[i] = new CheckBox();
                    checkBox[i].Appearance = Appearance.Button;
                    // AutoCheck is off so a click does not toggle the box by itself; Default_Click
                    // sets the checked state once the preset set accepts the choice.
                    checkBox[i].AutoCheck = false;
                    checkBox[i].AutoSize = true;
                    checkBox[i].Dock = DockStyle.Fill;
                    checkBox[i].Location = new System.Drawing.Point(0, 0);
                    checkBox[i].Name = "PreFilter";
                    checkBox[i].Size = new System.Drawing.Size(200, 39);
                    checkBox[i].TabIndex = 0;
                    checkBox[i].Text = pab.Name;
                    checkBox[i].TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    checkBox[i].UseVisualStyleBackColor = true;
                    checkBox[i].Click += new System.EventHandler(this.Default_Click);
                    ActionPanel[i].Controls.Add(checkBox[i]);
                    // The initial check mark shows whether the preset is currently enabled.
                    checkBox[i].Checked = pab.Enabled;
				    i++;
			    }
			    // submit Resize
			    base.Update();
		    }
		    catch (Exception e)
		    {
                MelraviaTrace.TraceError("FiltersSetupDialog initialization failed" + e.Message); 
		    }
        }

        /// <summary>
        /// The main (non-Ceph) preset set of the device, as the 630 configure dialog opens it.
        /// </summary>
        public FiltersSetupDialog(Object sender)
            : this(sender, false)
        {
        }

        /// <summary>
        /// Device-less form: works directly on the given preset set, and Default_Click then changes
        /// only that set, with no filter engine to update.
        /// </summary>
        public FiltersSetupDialog( ActionButtons PrefilterButtons)
        {
            this.PresetButtons = PrefilterButtons;
            if (PrefilterButtons == null)
            {
                throw new Exception("FilterSetupDialog: must have the base class parent");                
            }
            InitializeComponent();
            ActionPanel[0] = panel1;
            ActionPanel[1] = panel2;
            ActionPanel[2] = panel3;
            ActionPanel[3] = panel4;
            ActionPanel[4] = panel5;
            ActionPanel[5] = panel6;

 
		    try 
		    {
			    int i = 0;

			    foreach (ActionButton pab in PrefilterButtons)
			    {
				    checkBox[i] = new CheckBox();
                    checkBox[i].Appearance = Appearance.Button;
                    checkBox[i].AutoCheck = false;
                    checkBox[i].AutoSize = true;
                    checkBox[i].Dock = DockStyle.Fill;
                    checkBox[i].Location = new System.Drawing.Point(0, 0);
                    checkBox[i].Name = "PreFilter";
                    checkBox[i].Size = new System.Drawing.Size(200, 39);
                    checkBox[i].TabIndex = 0;
                    checkBox[i].Text = pab.Name;
                    checkBox[i].TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    checkBox[i].UseVisualStyleBackColor = true;
                    checkBox[i].Click += new System.EventHandler(this.Default_Click);
                    ActionPanel[i].Controls.Add(checkBox[i]);
                    checkBox[i].Checked = pab.Enabled;
				    i++;
			    }
			    // submit Resize
			    base.Update();
		    }
		    catch (Exception e)
		    {
                MelraviaTrace.TraceError("FiltersSetupDialog initialization failed" + e.Message); 
		    }
        }
        

        /// <summary>
        /// Makes the clicked preset the only checked one. It clears every box first, counting
        /// through the same set that built them, then calls SetEnabled with the preset's name; if
        /// that fails, every box stays unchecked. Example: with presets A, B and C, clicking B
        /// clears all three, SetEnabled("B") succeeds, and B is checked.
        /// </summary>
        private void Default_Click(object sender, System.EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;

            // reset all states
            uint i = 0;
            if (pParent == null)
            {
                foreach (ActionButton pab in PresetButtons)
                {
                    checkBox[i++].Checked = false;
                }
                if (PresetButtons.SetEnabled(cb.Text) == false)
                {
                    MelraviaTrace.TraceError("Default_Click: default action failed ");
                    return;
                }
                cb.Checked = true;
                return;
            }
            if (this.CephOption)
            {
                foreach (ActionButton pab in pParent.PreFilterButtonsC)
                {                  
                    checkBox[i++].Checked = false;
                }
            }
            else
            {
                foreach (ActionButton pab in pParent.PreFilterButtons)
                {
                    checkBox[i++].Checked = false;
                }

            }


            // ask filter to set selected action as default
            if (this.CephOption)
            {
                if (pParent.PreFilterButtonsC.SetEnabled(cb.Text) == false)
                {
                    MelraviaTrace.TraceError("Default_Click: default action failed ");
                    return;
                }

                cb.Checked = true;
                pParent.PreFilters.SetDefaultSequence(pParent.PreFilterButtonsC.DefaultSequence);
            }
            else
            {
                // The main set's new default sequence is passed on to the device's filter engine.
                if (pParent.PreFilterButtons.SetEnabled(cb.Text) == false)
                {
                    MelraviaTrace.TraceError("Default_Click: default action failed ");
                    return;
                }

                cb.Checked = true;
                pParent.PreFilters.SetDefaultSequence(pParent.PreFilterButtons.DefaultSequence);
            }
        }
               
        private void statusStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Each click has already applied its choice, so Apply only closes the dialog.
        /// </summary>
        private void bApply_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: six 200 by 39 panels stacked 45 pixels apart under the label, with the
        /// Apply button below them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FiltersSetupDialog));
            this.pbActions = new Panel();
            this.panel6 = new Panel();
            this.panel5 = new Panel();
            this.panel4 = new Panel();
            this.panel3 = new Panel();
            this.panel2 = new Panel();
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.statusStrip1 = new StatusStrip();
            this.FilterSetupStatusLabel1 = new ToolStripStatusLabel();
            this.bApply = new Button();
            this.pbActions.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbActions
            // 
            this.pbActions.AutoSize = true;
            this.pbActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pbActions.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.pbActions.Controls.Add(this.bApply);
            this.pbActions.Controls.Add(this.panel6);
            this.pbActions.Controls.Add(this.panel5);
            this.pbActions.Controls.Add(this.panel4);
            this.pbActions.Controls.Add(this.panel3);
            this.pbActions.Controls.Add(this.panel2);
            this.pbActions.Controls.Add(this.panel1);
            this.pbActions.Controls.Add(this.label1);
            this.pbActions.Dock = DockStyle.Fill;
            this.pbActions.Location = new System.Drawing.Point(0, 0);
            this.pbActions.Name = "pbActions";
            this.pbActions.Size = new System.Drawing.Size(226, 399);
            this.pbActions.TabIndex = 0;
            // 
            // panel6
            // 
            this.panel6.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel6.Location = new System.Drawing.Point(13, 263);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(200, 39);
            this.panel6.TabIndex = 3;
            this.panel6.TabStop = true;
            // 
            // panel5
            // 
            this.panel5.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel5.Location = new System.Drawing.Point(12, 218);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(200, 39);
            this.panel5.TabIndex = 3;
            this.panel5.TabStop = true;
            // 
            // panel4
            // 
            this.panel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel4.Location = new System.Drawing.Point(13, 173);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(200, 39);
            this.panel4.TabIndex = 3;
            this.panel4.TabStop = true;
            // 
            // panel3
            // 
            this.panel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel3.Location = new System.Drawing.Point(13, 128);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(200, 39);
            this.panel3.TabIndex = 3;
            this.panel3.TabStop = true;
            // 
            // panel2
            // 
            this.panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel2.Location = new System.Drawing.Point(13, 83);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(200, 39);
            this.panel2.TabIndex = 3;
            this.panel2.TabStop = true;
            // 
            // panel1
            // 
            this.panel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel1.Location = new System.Drawing.Point(13, 38);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(200, 39);
            this.panel1.TabIndex = 2;
            this.panel1.TabStop = true;
            // 
            // label1
            // 
            this.label1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.DarkBlue;
            this.label1.Location = new System.Drawing.Point(61, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Default filter presets";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.FilterSetupStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 377);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(226, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.ItemClicked += new ToolStripItemClickedEventHandler(this.statusStrip1_ItemClicked);
            // 
            // FilterSetupStatusLabel1
            // 
            this.FilterSetupStatusLabel1.Name = "FilterSetupStatusLabel1";
            this.FilterSetupStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // bApply
            // 
            this.bApply.Location = new System.Drawing.Point(64, 332);
            this.bApply.Name = "bApply";
            this.bApply.Size = new System.Drawing.Size(97, 33);
            this.bApply.TabIndex = 4;
            this.bApply.Text = "Apply";
            this.bApply.UseVisualStyleBackColor = true;
            this.bApply.Click += new System.EventHandler(this.bApply_Click);
            // 
            // FiltersSetupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.LightBlue;
            this.ClientSize = new System.Drawing.Size(226, 399);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.pbActions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FiltersSetupDialog";
            this.Text = "Filters Setup";
            this.pbActions.ResumeLayout(false);
            this.pbActions.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
