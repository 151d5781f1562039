/*
 * Shows an image in its own window, fitted to the window with its aspect ratio kept, and lets the
 * user zoom in by dragging with the left button held. The constructor and UpdateImage turn the
 * image into a 32-bit bitmap and call DisplayImage, which computes the fitted view rectangle.
 * OnPaint then draws a cropped part of the bitmap into that rectangle. Mouse moves set the zoom
 * factor and pointer position that pick the crop, and a size change resets them.
 */
using SolriDor.Filters;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.ProductPAN
{
	public class Zoom : Form
	{
		private PFImage currentimage;

		/// <summary>
		/// Zoom in percent, held at 100 or above so the crop never exceeds the bitmap.
		/// </summary>
		private float CurrentZoom = 100;

		/// <summary>
		/// A value of -1 marks that no drag position has been recorded yet.
		/// </summary>
		private int CurrentMousePosX = -1;

		private int CurrentMousePosY = -1;

		/// <summary>
		/// Fraction of the bitmap's width and height that is shown, equal to 100 divided by the
		/// zoom.
		/// </summary>
		private double aspectratioX = 1;

		private double aspectratioY = 1;

		/// <summary>
		/// Set by a size change and cleared after the next paint, and mouse moves are ignored in
		/// between.
		/// </summary>
		private bool ResizeUpdate;

		private ImgPanel parentform;

		private Bitmap ImgBitmap;

		private System.Drawing.Size ImageViewSize;

		private System.Drawing.Point ImageCorner;

		private System.Drawing.Size ZoomViewsize;

		private IContainer components;

		public Zoom(object parent, PFImage img)
		{
			parentform = (ImgPanel)parent;
			currentimage = img;
			if (parent != null)
			{
				// The owning panel's flag stays true until this form's closing handler clears it.
				parentform.ZoomWindowOpened = true;
			}
			InitializeComponent();

			ImgBitmap = img.ToBitmap(System.Drawing.Imaging.PixelFormat.Format32bppRgb, 0);
			DisplayImage(0, true);
		}

		private void DisplayImage(int offset, bool refresh)
		{
			SuspendLayout();
			int IMAGE_SIDE_MARGIN_SIZE = 12;
			int IMAGE_VERTICAL_MARGIN_SIZE = 19;

			if (ImgBitmap == null)
			{
				return;
			}
			if (refresh)
			{
				// Starts from the outer window size less the margins, then shrinks one side to
				// keep the image's ratio. For example, a 600x400 window and a 1000x500 image give
				// 584x377, then 584x292, with the corner at Y = 190 - 146 = 44.
				ImageViewSize = new System.Drawing.Size(Size.Width - IMAGE_SIDE_MARGIN_SIZE - 4 - offset, Size.Height - IMAGE_VERTICAL_MARGIN_SIZE - 4);
				ImageCorner.Y = 2;
				ImageCorner.X = 2;
				if (currentimage.Size.H > currentimage.Size.W)
				{
					double aspecratio = currentimage.Size.W / (double)currentimage.Size.H;
					ImageViewSize = new System.Drawing.Size((int)(ImageViewSize.Height * aspecratio), ImageViewSize.Height);
					ImageCorner.X = (Size.Width - IMAGE_SIDE_MARGIN_SIZE) / 2 - ImageViewSize.Width / 2;
				}
				else
				{
					double aspecratio = currentimage.Size.H / (double)currentimage.Size.W;
					ImageViewSize = new System.Drawing.Size(ImageViewSize.Width, (int)(ImageViewSize.Width * aspecratio));
					ImageCorner.Y = (Size.Height - IMAGE_VERTICAL_MARGIN_SIZE) / 2 - ImageViewSize.Height / 2;
				}
			}
			ZoomViewsize.Height = ImageViewSize.Height;
			ZoomViewsize.Width = ImageViewSize.Width;
			ResumeLayout();
			Invalidate();
		}

		private void Zoom_ResizeEnd(object sender, EventArgs e)
		{
		}

		private void Zoom_SizeChanged(object sender, EventArgs e)
		{
			ResizeUpdate = true;
			CurrentMousePosX = 0;
			CurrentMousePosY = 0;
			// A new view size starts unzoomed, with the crop anchored at the top left.
			CurrentZoom = 100;
			aspectratioX = 1;
			aspectratioY = 1;
			if (currentimage != null)
			{
				DisplayImage(0, true);
			}
		}

		public void UpdateImage(PFImage image)
		{
			currentimage = image;
			ImgBitmap = image.ToBitmap(System.Drawing.Imaging.PixelFormat.Format32bppRgb, 0);
			DisplayImage(0, true);
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (parentform != null)
			{
				parentform.ZoomWindowOpened = false;
			}
		}

		private void ZoomMouseDoubleClick(object sender, MouseEventArgs e)
		{
			Close();
		}

		private void OnPaint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			int mousebufferx, mousebuffery;

			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			Rectangle destrect = new Rectangle(ImageCorner.X, ImageCorner.Y, ImageViewSize.Width, ImageViewSize.Height);

			if (CurrentMousePosX >= destrect.X)
			{
				mousebufferx = CurrentMousePosX - destrect.X;
				if (mousebufferx > ImageViewSize.Width)
				{
					mousebufferx = ImageViewSize.Width;
				}
			}
			else
			{
				mousebufferx = 0;
			}
			if (CurrentMousePosY >= destrect.Y)
			{
				mousebuffery = CurrentMousePosY - destrect.Y;
				if (mousebuffery > ImageViewSize.Height)
				{
					mousebuffery = ImageViewSize.Height;
				}
			}
			else
			{
				mousebuffery = 0;
			}
			// The pointer's offset inside the view, clamped to between 0 and the view size, is
			// mapped proportionally onto the bitmap so the source rectangle stays inside it.
			int srcw = (int)(ImgBitmap.Width * aspectratioX);
			int srch = (int)(ImgBitmap.Height * aspectratioY);
			// The long cast keeps the product from overflowing, and Math.Max avoids dividing by
			// zero for a collapsed view. For example, zoom 200 on a 1000-wide bitmap gives srcw
			// 500, and a pointer 292 px into a 584-wide view gives srcx = 292*500/584 = 250.
			int srcx = (int)((long)mousebufferx * (ImgBitmap.Width - srcw) / Math.Max(ImageViewSize.Width, 1));
			int srcy = (int)((long)mousebuffery * (ImgBitmap.Height - srch) / Math.Max(ImageViewSize.Height, 1));
			Rectangle rect = new Rectangle(srcx, srcy, srcw, srch);

			g.DrawImage(ImgBitmap, destrect, rect, GraphicsUnit.Pixel);
			ResizeUpdate = false;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && !ResizeUpdate)
			{
				// The first left-drag sample only records where the drag starts.
				if (CurrentMousePosY == -1)
				{
					CurrentMousePosY = e.Y;
					return;
				}
				// Each move event changes the zoom by 5 whatever the distance moved: moving up
				// zooms in and moving down zooms out.
				if (CurrentMousePosY - e.Y > 0)
				{
					CurrentZoom += 5;
				}
				else if (CurrentMousePosY - e.Y < 0)
				{
					CurrentZoom -= 5;
				}
				if (CurrentZoom < 100)
				{
					CurrentZoom = 100;
				}
				CurrentMousePosY = e.Y;
				CurrentMousePosX = e.X;
				// For example, zoom 125 shows 0.8 of each side of the bitmap.
				aspectratioX = aspectratioY = 100 / CurrentZoom;
				Invalidate();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires the paint, size change, closing and mouse-move handlers that drive the zoom view.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SolriDor.ProductPAN.Zoom));
			this.SuspendLayout();
			// 
			// Zoom
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ClientSize = new System.Drawing.Size(587, 376);
			this.DoubleBuffered = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Zoom";
			this.Text = "Zoom";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
			this.SizeChanged += new System.EventHandler(this.Zoom_SizeChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Resize += new System.EventHandler(this.Zoom_ResizeEnd);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.ResizeEnd += new System.EventHandler(this.Zoom_ResizeEnd);
			this.ResumeLayout(false);
		}
	}
}
