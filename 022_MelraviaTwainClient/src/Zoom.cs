// Missing part of the TWAIN client, written from PTwain.pbZoom_Click and DisplayImage (013's
// ProductPAN.Zoom is a cousin for PFImage): the current image in a window of its own. Dragging
// up with the left button zooms in around the pointer, dragging down zooms out, a double click
// closes. Opening and closing are reported through CloseingEvent.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Melravia.TwainClient
{
    public class Zoom : Form
    {
        private Bitmap imageBitmap;
        private float zoom = 1;
        private Point focus;
        private int lastY = -1;

        public event InComingTwainEventHandler CloseingEvent;

        public Zoom(ImgContainer image)
        {
            Text = "Zoom";
            ClientSize = new Size(640, 480);
            BackColor = Color.Black;
            DoubleBuffered = true;
            UpdateImage(image);

            Load += delegate { CloseingEvent?.Invoke(this, new TwainEventArgs(false)); };
            FormClosed += delegate { CloseingEvent?.Invoke(this, new TwainEventArgs(true)); };
            MouseDoubleClick += delegate { Close(); };
            Resize += delegate { Invalidate(); };
        }

        /// <summary>Shows the image's treated version.</summary>
        public void UpdateImage(ImgContainer image)
        {
            Bitmap previous = imageBitmap;
            imageBitmap = ImgContainer.CreateBitmapFrom16Bit(image.Image);
            if (previous != null)
                previous.Dispose();
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left)
            {
                lastY = -1;
                return;
            }
            if (lastY >= 0)
            {
                // 5 percent a step, never below the whole image.
                zoom = Math.Max(1, zoom + Math.Sign(lastY - e.Y) * 0.05f);
                focus = e.Location;
                Invalidate();
            }
            lastY = e.Y;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (imageBitmap == null)
            {
                return;
            }

            // The whole image fits the window at zoom 1, keeping its proportions.
            float fit = Math.Min((float)ClientSize.Width / imageBitmap.Width, (float)ClientSize.Height / imageBitmap.Height);
            SizeF shown = new SizeF(imageBitmap.Width * fit, imageBitmap.Height * fit);
            RectangleF destination = new RectangleF((ClientSize.Width - shown.Width) / 2, (ClientSize.Height - shown.Height) / 2, shown.Width, shown.Height);

            // The source is 1/zoom of the image, centred on the image point under the pointer.
            SizeF part = new SizeF(imageBitmap.Width / zoom, imageBitmap.Height / zoom);
            float cx = zoom == 1 ? imageBitmap.Width / 2f : (focus.X - destination.X) / fit;
            float cy = zoom == 1 ? imageBitmap.Height / 2f : (focus.Y - destination.Y) / fit;
            float left = Math.Max(0, Math.Min(imageBitmap.Width - part.Width, cx - part.Width / 2));
            float top = Math.Max(0, Math.Min(imageBitmap.Height - part.Height, cy - part.Height / 2));

            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.DrawImage(imageBitmap, destination, new RectangleF(left, top, part.Width, part.Height), GraphicsUnit.Pixel);
        }
    }
}
