/*
 * Shows one of four stretched images stacked in the same spot. Every picture box is docked to fill
 * the control, so only the box on top can be seen, and ChangeSelection picks which one by bringing
 * that box to the front. No other state is kept: the image shown is simply whichever box is
 * frontmost.
 */
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    public class ModeSelectionIndicator : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pbCircle1;
        private System.Windows.Forms.PictureBox pbCircle2;
        private System.Windows.Forms.PictureBox pbCircle3;
        private System.Windows.Forms.PictureBox pbCircle4;

        public ModeSelectionIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One to Four map to pbCircle1 to pbCircle4. A value outside the four named cases matches
        /// nothing and leaves the current image showing.
        /// </summary>
        public void ChangeSelection(CircleSelection sel)
        {
            switch(sel)
            {
                case CircleSelection.One:
                    pbCircle1.BringToFront();
                    break;
                case CircleSelection.Two:
                    pbCircle2.BringToFront();
                    break;
                case CircleSelection.Three:
                    pbCircle3.BringToFront();
                    break;
                case CircleSelection.Four:
                    pbCircle4.BringToFront();
                    break;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModeSelectionIndicator));
            this.pbCircle1 = new System.Windows.Forms.PictureBox();
            this.pbCircle2 = new System.Windows.Forms.PictureBox();
            this.pbCircle3 = new System.Windows.Forms.PictureBox();
            this.pbCircle4 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pbCircle1
            // 
            this.pbCircle1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbCircle1.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle1.Image")));
            this.pbCircle1.Location = new System.Drawing.Point(0, 0);
            this.pbCircle1.Name = "pbCircle1";
            this.pbCircle1.Size = new System.Drawing.Size(146, 20);
            this.pbCircle1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbCircle2
            // 
            this.pbCircle2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbCircle2.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle2.Image")));
            this.pbCircle2.Location = new System.Drawing.Point(0, 0);
            this.pbCircle2.Name = "pbCircle2";
            this.pbCircle2.Size = new System.Drawing.Size(146, 20);
            this.pbCircle2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbCircle3
            // 
            this.pbCircle3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbCircle3.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle3.Image")));
            this.pbCircle3.Location = new System.Drawing.Point(0, 0);
            this.pbCircle3.Name = "pbCircle3";
            this.pbCircle3.Size = new System.Drawing.Size(146, 20);
            this.pbCircle3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // pbCircle4
            // 
            this.pbCircle4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbCircle4.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle4.Image")));
            this.pbCircle4.Location = new System.Drawing.Point(0, 0);
            this.pbCircle4.Name = "pbCircle4";
            this.pbCircle4.Size = new System.Drawing.Size(146, 20);
            this.pbCircle4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // ModeSelectionIndicator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pbCircle4);
            this.Controls.Add(this.pbCircle3);
            this.Controls.Add(this.pbCircle1);
            this.Controls.Add(this.pbCircle2);
            this.Name = "ModeSelectionIndicator";
            this.Size = new System.Drawing.Size(146, 20);
            this.ResumeLayout(false);

        }
    
        #endregion

        /// <summary>
        /// Values 0 to 3 follow the order of the four picture boxes.
        /// </summary>
        public enum CircleSelection
        {
            One = 0,
            Two = 1,
            Three = 2,
            Four = 3

        }
    }
}
