/*
 * Shows a borderless shutdown window whose splash control reports closing progress on a status
 * label and a 0–10 progress bar. When the splash control loads, the handler sets the label and bar
 * range and centers the form. SetProgress queues each update onto the form's UI thread with
 * BeginInvoke. A named item advances the bar one step, and an empty string marks completion.
 */
using System;
using System.Windows.Forms;

namespace SolriDor.ProductPAN 
{
    public class ExitScreen : Form
    {
        #region Designer
        private System.ComponentModel.IContainer components = null;
        private SolriDor.Panoramic.WinCE.SplashControl splashControl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.splashControl = new SolriDor.Panoramic.WinCE.SplashControl();
            this.SuspendLayout();
            this.splashControl.BackColor = System.Drawing.Color.White;
            this.splashControl.ForeColor = System.Drawing.Color.Coral;
            this.splashControl.Location = new System.Drawing.Point(3, 0);
            this.splashControl.Name = "splashControl";
            this.splashControl.Size = new System.Drawing.Size(777, 472);
            this.splashControl.TabIndex = 0;
            this.splashControl.Load += new System.EventHandler(this.splashControl_Load);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(784, 471);
            this.ControlBox = false;
            this.Controls.Add(this.splashControl);
            this.DoubleBuffered = true;
            this.Name = "ExitScreen";
            this.Text = "Vantage Pan";
            this.TransparencyKey = System.Drawing.Color.FromArgb(255, 128, 128);
            this.ResumeLayout(false);
        }
        #endregion Designer

        public void SetProgress(string progress)
        {
            // BeginInvoke queues the update without waiting, so callers on other threads don't
            // block while the window repaints.
            this.BeginInvoke(new MethodInvoker(
                () =>
                {
                    string status = "Closing " + progress;
                    this.splashControl.lblStatus.Text = status;
                    // Each non-empty name adds one step, so ten calls fill the 0–10 bar;
                    // ProgressBar.Increment stops at Maximum.
                    if (progress != "")
                    {
                        this.splashControl.progressSplash.Increment(1);
                    }
                    else
                    {
                        // An empty string replaces the "Closing " text and forces the bar to full.
                        this.splashControl.lblStatus.Text = "Exiting Vantage Pan";
                        this.splashControl.progressSplash.Value = 10;
                    }
                }
                ));
        }

        public ExitScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the 0–10 range that SetProgress steps through.
        /// </summary>
        void splashControl_Load(object sender, EventArgs e)
        {
            this.splashControl.lblStatus.Text = "Vantage Pan Shutdown";
            this.splashControl.lblStatus.ForeColor = System.Drawing.Color.Black;
            this.splashControl.progressSplash.Minimum = 0;
            this.splashControl.progressSplash.Maximum = 10;
            this.splashControl.progressSplash.Value = 0;
            CenterToScreen();
        }

    }
}
