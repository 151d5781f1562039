using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Data;
using System.Windows.Forms;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
	/// <summary>
	/// Preview screen that builds the incoming image block by block into an off-screen bitmap and
	/// scales it to fit the fixed preview area.
	/// </summary>
	public class ScreenPreview : System.Windows.Forms.UserControl
	{
		#region designer members

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblPatientName_en;
		private System.Windows.Forms.Label lblClinicName_en;
		private System.Windows.Forms.PictureBox pbPreview;
		private System.Windows.Forms.Panel ImagePanel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pbDemoPreview;
		private System.Windows.Forms.Timer demoPreviewTimer;
		private System.Windows.Forms.Timer pbOKTimer;
		public StatusIndicator Indicator;
		public PanButton panbuttonXRay;
		public PanButton pbOK;
		public System.Windows.Forms.Label lblPreview;

		#endregion

		#region private members

		int pbOKConfirmInterval = 10000; //10 seconds
		int demoPreviewUpdateInterval = 500; //half of a second
		int demoPreviewRegions = 20; //update preview in twenty regions
		int demoPreviewRegionsWidth;
		Size maxPreviewSize; //maximum size from initialization
		Size maxPreviewMargin; //difference between the unalterable panel that houses the preview and that of maximum preview size
		readonly Object ImageLock = new object();

		Point maxPreviewLocation; //initial preview image panel location
		Size currentPreviewSize; //size of the preview image being compiled

		Bitmap FinalPreviewImage;
		Bitmap PreviewImage;

		int currentColumn; //for drawing buffers, this is the current column of the image holding the preview
		bool updateLeftToRight; //for drawing buffers, this indicates if the image should be filled from left to right or from right to left

		#endregion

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScreenPreview));
			this.lblPatientName_en = new System.Windows.Forms.Label();
			this.lblClinicName_en = new System.Windows.Forms.Label();
			this.pbPreview = new System.Windows.Forms.PictureBox();
			this.ImagePanel = new System.Windows.Forms.Panel();
			this.pbDemoPreview = new System.Windows.Forms.PictureBox();
			this.lblPreview = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.demoPreviewTimer = new System.Windows.Forms.Timer();
			this.pbOKTimer = new System.Windows.Forms.Timer();
			this.Indicator = new StatusIndicator();
			this.pbOK = new PanButton();
			this.panbuttonXRay = new PanButton();
			this.ImagePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblPatientName_en
			// 
			this.lblPatientName_en.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblPatientName_en.ForeColor = System.Drawing.Color.FromArgb(0, 203, 255);
			this.lblPatientName_en.Location = new System.Drawing.Point(5, 9);
			this.lblPatientName_en.Name = "lblPatientName_en";
			this.lblPatientName_en.Size = new System.Drawing.Size(240, 23);
			// 
			// lblClinicName_en
			// 
			this.lblClinicName_en.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.lblClinicName_en.ForeColor = System.Drawing.Color.FromArgb(0, 203, 255);
			this.lblClinicName_en.Location = new System.Drawing.Point(5, 38);
			this.lblClinicName_en.Name = "lblClinicName_en";
			this.lblClinicName_en.Size = new System.Drawing.Size(240, 23);
			// 
			// pbPreview
			// 
			this.pbPreview.BackColor = System.Drawing.Color.Black;
			this.pbPreview.Location = new System.Drawing.Point(1, 1);
			this.pbPreview.Name = "pbPreview";
			this.pbPreview.Size = new System.Drawing.Size(530, 254);
			this.pbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// ImagePanel
			// 
			this.ImagePanel.BackColor = System.Drawing.Color.SteelBlue;
			this.ImagePanel.Controls.Add(this.pbPreview);
			this.ImagePanel.Controls.Add(this.pbDemoPreview);
			this.ImagePanel.Location = new System.Drawing.Point(51, 110);
			this.ImagePanel.Name = "ImagePanel";
			this.ImagePanel.Size = new System.Drawing.Size(532, 256);
			// 
			// pbDemoPreview
			// 
			this.pbDemoPreview.BackColor = System.Drawing.Color.Black;
			this.pbDemoPreview.Image = ((System.Drawing.Image)(resources.GetObject("pbDemoPreview.Image")));
			this.pbDemoPreview.Location = new System.Drawing.Point(1, 1);
			this.pbDemoPreview.Name = "pbDemoPreview";
			this.pbDemoPreview.Size = new System.Drawing.Size(530, 254);
			this.pbDemoPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// lblPreview
			// 
			this.lblPreview.Font = new System.Drawing.Font("Tahoma", 26F, System.Drawing.FontStyle.Regular);
			this.lblPreview.ForeColor = System.Drawing.Color.White;
			this.lblPreview.Location = new System.Drawing.Point(52, 63);
			this.lblPreview.Name = "lblPreview";
			this.lblPreview.Size = new System.Drawing.Size(531, 44);
			this.lblPreview.Text = "Image Preview";
			this.lblPreview.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(644, 1);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(8, 477);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// demoPreviewTimer
			// 
			this.demoPreviewTimer.Interval = 1000;
			this.demoPreviewTimer.Tick += new System.EventHandler(this.OnDemoPreviewTimer);
			// 
			// pbOKTimer
			// 
			this.pbOKTimer.Interval = 1000;
			this.pbOKTimer.Tick += new System.EventHandler(this.OnOKTimer);
			// 
			// Indicator
			// 
			this.Indicator.BackColor = System.Drawing.Color.Black;
			this.Indicator.Flash = true;
			this.Indicator.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.Indicator.ForeColor = System.Drawing.Color.LightGray;
			this.Indicator.ImageBlue = ((System.Drawing.Image)(resources.GetObject("Indicator.ImageBlue")));
			this.Indicator.ImageGreen = ((System.Drawing.Image)(resources.GetObject("Indicator.ImageGreen")));
			this.Indicator.ImageOff = ((System.Drawing.Image)(resources.GetObject("Indicator.ImageOff")));
			this.Indicator.ImageRed = ((System.Drawing.Image)(resources.GetObject("Indicator.ImageRed")));
			this.Indicator.ImageYellow = ((System.Drawing.Image)(resources.GetObject("Indicator.ImageYellow")));
			this.Indicator.Location = new System.Drawing.Point(659, 245);
			this.Indicator.Name = "Indicator";
			this.Indicator.Size = new System.Drawing.Size(136, 40);
			this.Indicator.TabIndex = 340;
			this.Indicator.Text = "READY";
			// 
			// pbOK
			// 
			this.pbOK.BackColor = System.Drawing.Color.Black;
			this.pbOK.BorderColor = System.Drawing.Color.Red;
			this.pbOK.BorderWidth = 1;
			this.pbOK.ColorEnd = System.Drawing.Color.Blue;
			this.pbOK.ColorStart = System.Drawing.Color.Red;
			this.pbOK.DarkenAmount = 0.33;
			this.pbOK.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
			this.pbOK.ForeColor = System.Drawing.Color.White;
			this.pbOK.Location = new System.Drawing.Point(249, 405);
			this.pbOK.Name = "pbOK";
			this.pbOK.OffsetEnd = 0;
			this.pbOK.OffsetStart = 0;
			this.pbOK.Selected = true;
			this.pbOK.ShowKnob = false;
			this.pbOK.Size = new System.Drawing.Size(136, 45);
			this.pbOK.TabIndex = 150;
			this.pbOK.Text = "UI_BTN_OK";
			this.pbOK.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
			this.pbOK.TextLocalized = true;
			this.pbOK.TextSecondary = "";
			this.pbOK.TextSecondaryColor = System.Drawing.Color.SteelBlue;
			this.pbOK.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
			this.pbOK.Click += new System.EventHandler(this.pbOK_Click);
			// 
			// panbuttonXRay
			// 
			this.panbuttonXRay.BackColor = System.Drawing.Color.Black;
			this.panbuttonXRay.ForeColor = System.Drawing.Color.White;
			this.panbuttonXRay.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonXRay.Image")));
			this.panbuttonXRay.Location = new System.Drawing.Point(672, 288);
			this.panbuttonXRay.Name = "panbuttonXRay";
			this.panbuttonXRay.Size = new System.Drawing.Size(109, 189);
			this.panbuttonXRay.TabIndex = 346;
			// 
			// ScreenPreview
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.Indicator);
			this.Controls.Add(this.panbuttonXRay);
			this.Controls.Add(this.lblPreview);
			this.Controls.Add(this.pbOK);
			this.Controls.Add(this.lblPatientName_en);
			this.Controls.Add(this.lblClinicName_en);
			this.Controls.Add(this.ImagePanel);
			this.Name = "ScreenPreview";
			this.Size = new System.Drawing.Size(800, 480);
			this.ImagePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#region constructors

		public ScreenPreview()
		{
			InitializeComponent();
			//set button images
			try
			{
				// Concatenating with "" turns a null translation into empty text. If any step here
				// throws, the designer defaults stay.
				this.lblPreview.Text = "" + Translator.GetString("UI_LBL_IMAGEPREVIEW");
                this.pbOK.Image = VTouchCommon.ImageButtonWide;
                this.pbOK.ImagePressed = VTouchCommon.ImageButtonWidePressed;
                this.pbOK.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
			}
			catch (Exception)
			{
			}

			// set up demo preview
			demoPreviewTimer.Interval = demoPreviewUpdateInterval;
			// Integer division: 530 / 20 gives 26 px per tick, and the 10 px remainder is dropped.
			demoPreviewRegionsWidth = (int)(pbDemoPreview.Width / demoPreviewRegions);
			
			// set up timer for pbOK timeouts
			pbOKTimer.Interval = pbOKConfirmInterval;			

			// This must run after InitializeComponent, because the designer size of pbPreview
			// becomes the maximum display size.
			currentPreviewSize = maxPreviewSize = pbPreview.Size;
			// With 532x256 around 530x254 the margin is 2x2, which is a 1 px frame on each side.
			maxPreviewMargin.Width = ImagePanel.Width - pbPreview.Width;
			maxPreviewMargin.Height = ImagePanel.Height - pbPreview.Height;
			maxPreviewLocation = ImagePanel.Location;

			// By default the image fills from right to left, so the column starts at the right
			// edge.
			updateLeftToRight = false;

			ResetPreview(); //start out fresh
		}
		#endregion

		/// <summary>
		/// Write-only. Width and height must both be set after ResetPreview and before the first
		/// block, because the bitmap takes this size when it is created.
		/// </summary>
		public int PreviewWidth
		{
			set
			{
				currentPreviewSize.Width = value;
			}
		}

		public int PreviewHeight
		{
			set
			{
				currentPreviewSize.Height = value;
			}
		}
		public void ResetPreview()
		{
			pbOK.Selected = false;
			panbuttonXRay.Visible = false;
			ImagePanel.Visible = false;
			currentPreviewSize = System.Drawing.Size.Empty;
			// The image is detached before the bitmaps are disposed, so the PictureBox never
			// paints a disposed bitmap.
			pbPreview.Image = null;
			if (PreviewImage != null)
			{
				PreviewImage.Dispose();
				PreviewImage = null;
			}
			if (FinalPreviewImage != null)
			{
				FinalPreviewImage.Dispose();
				FinalPreviewImage = null;
			}
			pbPreview.Location = pbDemoPreview.Location;
			pbPreview.Size = pbDemoPreview.Size;
			this.ImagePanel.Location = maxPreviewLocation;
			this.ImagePanel.Width = pbPreview.Width + maxPreviewMargin.Width;
			this.ImagePanel.Height = pbPreview.Height + maxPreviewMargin.Height;
			demoPreviewTimer.Enabled = false;
			pbOKTimer.Enabled = false;
		}

		public void ClearPreview()
		{
			if (PreviewImage != null)
			{
				for (int i = 0; i < PreviewImage.Width; i++)
				{
					for (int j = 0; j < PreviewImage.Height; j++)
					{
						PreviewImage.SetPixel(i, j, Color.Black);
					}
				}
				// This rewinds the fill column, so the next block starts at the edge again.
				currentColumn = updateLeftToRight ? 0 : PreviewImage.Width;
			}
		}

		public void SetPreviewBlock(Bitmap block)
		{
			if (block != null)
			{
				SetPreviewBlock(ref PreviewImage, block);
			}
		}

		public void SetFinalPreviewBlock(Bitmap block)
		{
			if (block != null)
			{
				SetPreviewBlock(ref FinalPreviewImage, block);
			}
		}

		/// <summary>
		/// The bitmap is passed by ref so that the one created lazily here is stored back into the
		/// caller's field. The lock serializes the column bookkeeping.
		/// </summary>
		private void SetPreviewBlock(ref Bitmap preview, Bitmap block)
		{
			lock (ImageLock)
			{
				if (preview == null)
				{
					// size changed; create the new image to compile the preview
					preview = new Bitmap(this.currentPreviewSize.Width, this.currentPreviewSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
					// got the size, adjust the display
					AdjustPreviewDisplay();
					currentColumn = updateLeftToRight ? 0 : preview.Width;
				}
				// Worked example, right to left with width 1000 and 100 px blocks: the first block
				// lands at x 900 and the column moves to 900. After ten blocks the column is 0,
				// and any further blocks are ignored.
				int columnsRemaining = updateLeftToRight ? (preview.Width - currentColumn) : currentColumn;
				if (columnsRemaining <= 0)
				{
					// this frame was not transmitted, do not do the drawing
					return;
				}
				// figure out where to blit this to
				int blockWidth = block.Width;
				int blockHeight = block.Height;
				// assume the block is the full width if transmitted properly (it should be); just checking that there won't be null-reference drawing errors
				if (blockWidth > columnsRemaining)
				{
					// Only the left part of a block that is too wide is drawn.
					blockWidth = columnsRemaining;
				}
				// this is where we draw
				int screenX = updateLeftToRight ? currentColumn : (currentColumn - blockWidth);
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(preview))
				{
					graphics.DrawImage(block, new Rectangle(screenX, 0, blockWidth, blockHeight), new Rectangle(0, 0, blockWidth, blockHeight), System.Drawing.GraphicsUnit.Pixel);
				}
				// move up for the next frame
				currentColumn = updateLeftToRight ? (currentColumn + blockWidth) : (currentColumn - blockWidth);
			}
		}

		public void UpdatePreview()
		{
			// The image is only reassigned when it changes, but Refresh always runs so newly drawn
			// columns appear.
			if (pbPreview.Image != PreviewImage)
			{
				UpdatePreview(ref PreviewImage);
			}
			// always refresh visible image
			pbPreview.Refresh();
		}

		public void UpdateFinalPreview()
		{
			if (pbPreview.Image != FinalPreviewImage)
			{
				UpdatePreview(ref FinalPreviewImage);
			}
			// always refresh visible image
			pbPreview.Refresh();
		}

		/// <summary>
		/// A null bitmap keeps the current image and still shows the panel.
		/// </summary>
		private void UpdatePreview(ref Bitmap newPreview)
		{
			if (newPreview != null)
			{
				pbPreview.Image = newPreview;
			}
			ImagePanel.Visible = true;
			this.Refresh();
		}

		private void AdjustPreviewDisplay()
		{
			// size is now provided; adjust the display; this adjusts the containing panel as well as the preview image
			double previewPictureScaling = (double)currentPreviewSize.Width / (double)currentPreviewSize.Height;
			double previewScaledWidth = maxPreviewSize.Height * previewPictureScaling;
			// the pbPreview Picture control has a 1 pixel boundary on all sides and is located 1x1 from the top.left of the ImagePanel
			if ((int)previewScaledWidth > maxPreviewSize.Width)
			{
				// too wide for the maximum display size
				pbPreview.Width = maxPreviewSize.Width;
				pbPreview.Height = (int)((double)pbPreview.Width / previewPictureScaling);
				// preview panel left locaiton remains the same
				ImagePanel.Left = maxPreviewLocation.X;
				// vertical location of the panel is adjusted lower from the initialized top location
				ImagePanel.Top = maxPreviewLocation.Y + (maxPreviewSize.Height - pbPreview.Height) / 2;
			}
			else if ((int)previewScaledWidth < maxPreviewSize.Width)
			{
				// too tall for the maximum display size
				pbPreview.Width = (int)previewScaledWidth;
				pbPreview.Height = maxPreviewSize.Height;
				// horizontal location of the panel is adjusted more to the right than the initialized left location
				ImagePanel.Left = maxPreviewLocation.X + (maxPreviewSize.Width - pbPreview.Width) / 2;
				// vertical locaiton of the panel is the same
				ImagePanel.Top = maxPreviewLocation.Y;
			}
			else
			{
				// it fits perfectly
				pbPreview.Width = maxPreviewSize.Width;
				pbPreview.Height = maxPreviewSize.Height;
				// no offsets
				ImagePanel.Left = maxPreviewLocation.X;
				ImagePanel.Top = maxPreviewLocation.Y;
			}
			// adjust panel dimensions based on the offset margins and the resized preview image
			ImagePanel.Width = pbPreview.Width + maxPreviewMargin.Width;
			ImagePanel.Height = pbPreview.Height + maxPreviewMargin.Height;
		}

		/// <summary>
		/// This leaves pbOKTimer as it is.
		/// </summary>
		public void DisplayAcceptImage()
		{
			// this is not a timed function
			pbOK.Selected = true;
			pbOK.Refresh();
		}

		public void ShowAcceptImage(bool show)
		{
			pbOK.Selected = show;
			pbOK.Refresh();
			// enable the pbOK timer to automatically show the accept image (if not showing) after a period of time
			pbOKTimer.Enabled = !show;
		}

		public void ShowRadiation(bool show)
		{
			panbuttonXRay.Visible = show;
		}

		public void ShowMotion(bool show)
		{
			if (show)
			{
				Indicator.SetValues(Translator.GetString("UI_INDICATOR_WAIT"), Color.White, Color.Yellow, StatusIndicator.IndicatorColor.Yellow, true);
			}
			else
			{
				Indicator.SetValues(Translator.GetString("UI_INDICATOR_WAIT"), Color.DimGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);
			}
		}

		public void ShowDemoPreview(bool show)
		{
			pbDemoPreview.Visible = show;
			demoPreviewTimer.Enabled = show;
			ImagePanel.Visible = show;
		}		

		public void UpdatePatientName(string name)
		{
			lblPatientName_en.Text = name;
		}

		public void UpdateClinicName(string name)
		{
			lblClinicName_en.Text = name;
		}

		private void pbOK_Click(object sender, EventArgs args)
		{
			// Deselecting starts the 10-second re-select timer before the state machine is
			// signalled.
			CMManager.ControlModule.SendMessage("ModuleAction=PreviewAccepted");
			this.ShowAcceptImage(false);
            CMManager.ControlModule.OnSignalToStm(StmUserAction.UserAcceptsImage);
		}


		private void OnDemoPreviewTimer(object sender, EventArgs args)
		{
			// pbPreview was added first, so it sits in front of pbDemoPreview. Shrinking it
			// uncovers the demo image from the right.
			if (pbPreview.Width > 0)
			{
				pbPreview.Width = pbPreview.Width - demoPreviewRegionsWidth;
				this.Update();
			}
			else
			{
				demoPreviewTimer.Enabled = false;
			}
		}

		private void OnOKTimer(object sender, EventArgs args)
		{
            pbOKTimer.Enabled = false;
			pbOK.Selected = true;
			pbOK.Refresh();
		}
	} // class ScreenPreview : Control
} // SolriDor.Panoramic.WinCE
