/*
 * Shows a progress window that polls the owning ProductSelection every half second and closes
 * itself once that form reports DriverInstalled. Each tick that finds no completion advances the
 * bar by one step, and the timer is disposed when the window closes. If Parent is null the ticks
 * change nothing and the window stays open.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace MelviFen
{
    public partial class DriverInstallation : Form
    {
        private ProductSelection Parent;
        private System.Windows.Forms.Timer exptimer = new System.Windows.Forms.Timer();
        public DriverInstallation(ProductSelection parent)
        {
            Parent = parent;
            InitializeComponent();
            StartPosition = FormStartPosition.CenterParent;
            BringToFront();
            exptimer.Interval = 500;   // 0.5 seconds
            exptimer.Tick += OnExpTimer;
            exptimer.Enabled = true;

            pProgressBar.Minimum = 0;
            // With Maximum 120 and Step 1 at 500 ms per tick, the bar fills after 120 ticks, about
            // 60 seconds. PerformStep does not go past Maximum, so later ticks leave it full.
            pProgressBar.Maximum = 120;
            pProgressBar.Step = 1;
            pProgressBar.Value = 0;
            
        }

        private void OnExpTimer(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                if (Parent.DriverInstalled)
                {
                    // Stops the timer before Close so that no further tick runs against the
                    // closing form.
                    exptimer.Enabled = false;
                    pProgressBar.Value = pProgressBar.Maximum;
                    Close();
                }
                else
                {
                    pProgressBar.PerformStep();
                }

            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (exptimer != null)
            {
                exptimer.Dispose();
            }
        }

    }
}
