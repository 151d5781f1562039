/*
 * Shows one of four stacked images as a selection indicator. Each image fills the whole control,
 * so only the front one is visible. ChangeSelection brings the chosen image to the front. Until it
 * is first called, the Controls.Add order in InitializeComponent decides which image shows.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
	public class SystemCenterSelectionIndicator : System.Windows.Forms.UserControl
	{
		public enum CircleSelection
		{
			One = 0,
			Two = 1,
			Three = 2,
			Four = 3
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private PictureBox pbCircle1;
		private PictureBox pbCircle2;
		private PictureBox pbCircle3;
		private PictureBox pbCircle4;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SystemCenterSelectionIndicator));
			this.pbCircle1 = new System.Windows.Forms.PictureBox();
			this.pbCircle2 = new System.Windows.Forms.PictureBox();
			this.pbCircle3 = new System.Windows.Forms.PictureBox();
			this.pbCircle4 = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();

			// 
			// pbCircle1
			// 
			this.pbCircle1.Dock = DockStyle.Fill;
			this.pbCircle1.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle1.Image")));
			this.pbCircle1.Location = new System.Drawing.Point(0, 0);
			this.pbCircle1.Name = "pbCircle1";
			this.pbCircle1.Size = new System.Drawing.Size(146, 20);
			this.pbCircle1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pbCircle2
			// 
			this.pbCircle2.Dock = DockStyle.Fill;
			this.pbCircle2.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle2.Image")));
			this.pbCircle2.Location = new System.Drawing.Point(0, 0);
			this.pbCircle2.Name = "pbCircle2";
			this.pbCircle2.Size = new System.Drawing.Size(146, 20);
			this.pbCircle2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pbCircle3
			// 
			this.pbCircle3.Dock = DockStyle.Fill;
			this.pbCircle3.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle3.Image")));
			this.pbCircle3.Location = new System.Drawing.Point(0, 0);
			this.pbCircle3.Name = "pbCircle3";
			this.pbCircle3.Size = new System.Drawing.Size(146, 20);
			this.pbCircle3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pbCircle4
			// 
			this.pbCircle4.Dock = DockStyle.Fill;
			this.pbCircle4.Image = ((System.Drawing.Image)(resources.GetObject("pbCircle4.Image")));
			this.pbCircle4.Location = new System.Drawing.Point(0, 0);
			this.pbCircle4.Name = "pbCircle4";
			this.pbCircle4.Size = new System.Drawing.Size(146, 20);
			this.pbCircle4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// SystemCenterSelectionIndicator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.pbCircle4);
			this.Controls.Add(this.pbCircle3);
			this.Controls.Add(this.pbCircle1);
			this.Controls.Add(this.pbCircle2);
			this.Name = "SystemCenterSelectionIndicator";
			this.Size = new System.Drawing.Size(146, 20);
			this.ResumeLayout(false);
		}
		#endregion

        public SystemCenterSelectionIndicator()
		{
			InitializeComponent();
		}
        /// <summary>
        /// Only the z-order changes; the images stay in the control. Values outside the four enum
        /// members match no case and leave the current image in front.
        /// </summary>
        public void ChangeSelection(CircleSelection sel)
		{
			switch (sel)
			{
				case CircleSelection.One:
					this.pbCircle1.BringToFront();
					break;
				case CircleSelection.Two:
					this.pbCircle2.BringToFront();
					break;
				case CircleSelection.Three:
					this.pbCircle3.BringToFront();
					break;
				case CircleSelection.Four:
					this.pbCircle4.BringToFront();					
					break;
			}
		}
	}
}
