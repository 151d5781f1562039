/*
 * A button control that draws one of three images and switches between them on mouse and keyboard
 * input. Every drawing pass goes through DrawButton, which composes into an offscreen bitmap and
 * then copies it to the screen. OnPaint decides the pressed look from the mouse capture and the
 * last recorded pointer position. The mouse handlers take capture on a left press, redraw when the
 * pointer crosses the edge, and release capture on mouse up. Return or Space show the pressed look
 * on key down and raise Click on the matching key up; arrow keys move focus through the parent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace SolriDor.Panoramic.WinCE
{

    /// <summary>
    /// Image based button with pressed, selected and unselected states.
    /// </summary>
    public class ManButton : Control
    {

        #region Private Members

        /// <summary>
        /// Created in the constructor and disposed in Dispose(bool) when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Created on the first draw at the client size of that moment, then reused by every later
        /// draw.
        /// </summary>
        private Bitmap m_bmpOffscreen;

        /*
         * Store the coordinates of the last mouse move event.
         */
        private Point lastCursorCoordinates;

        /*
         * Set to true if a keydown has been handled. Prevents false keyup.
         */
        private bool bGotKeyDown = false;

        /// <summary>
        /// DrawButton picks among these three images: the highlighted one while pressed, the
        /// selected one when Selected is true, and the unselected one otherwise.
        /// </summary>
        private Image imageSelected;
        private Image imageUnSelected;
        private Image imageHighlighted;
        private bool selected = false;

        #endregion Private Members

        #region Public Properties

        public Image ImageSelected
        {
            get
            {
                return imageSelected;
            }
            set
            {
                imageSelected = value;
            }
        }

        public Image ImageUnSelected
        {
            get
            {
                return imageUnSelected;
            }
            set
            {
                imageUnSelected = value;
            }
        }

        public Image ImageHighlighted
        {
            get
            {
                return imageHighlighted;
            }
            set
            {
                imageHighlighted = value;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Invalidate makes the new state show through the next OnPaint.
                Invalidate();
            }
        }

        /// <summary>
        /// When false, the mouse and key overrides return at once without calling their base
        /// handlers, so those input events are not passed on.
        /// </summary>
        public bool EnableFunction
        {
            get
            {
                return this.enableFunction;
            }
            set
            {
                this.enableFunction = value;
            }
        }

        public bool EnableSound
        {
            get
            {
                return this.enableSound;
            }
            set
            {
                this.enableSound = value;
            }
        }

        private bool enableFunction = true;
        private bool enableSound = true;

        #endregion Public Properties

        #region Constructor

        public ManButton()
        {

            this.components = new System.ComponentModel.Container();

            // The default size is 21 by 21 pixels.
            this.Size = new Size(21, 21);
        }

        #endregion Constructor

        #region Events

        protected override void OnPaint(PaintEventArgs e)
        {
            // The button looks pressed only while it holds mouse capture and the last recorded
            // pointer point is inside it. After a press followed by a drag outside, it paints
            // unpressed.
            DrawButton(e.Graphics, Capture && ClientRectangle.Contains(lastCursorCoordinates));
        }

        #endregion Events

        #region Private Methods

        /// <summary>
        /// Used outside paint events: it makes its own Graphics for the control, draws, and
        /// disposes it.
        /// </summary>
        private void DrawButton(bool pressed)
        {
            Graphics gr = this.CreateGraphics();
            DrawButton(gr, pressed);
            gr.Dispose();
        }


        /// <summary>
        /// Draws into the offscreen bitmap first and copies the finished frame at (0,0), so the
        /// screen gets one complete image per draw. The order of the checks gives pressed priority
        /// over Selected.
        /// </summary>
        private void DrawButton(Graphics gr, bool pressed)
        {

            Rectangle rectDestination = this.ClientRectangle;

            if (m_bmpOffscreen == null)
                m_bmpOffscreen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            Graphics grOffscr = Graphics.FromImage(m_bmpOffscreen);
            // Clearing to BackColor stops transparent parts of the new image from showing the
            // previous frame.
            grOffscr.Clear(this.BackColor);

            System.Drawing.Imaging.ImageAttributes imageAttrib = new System.Drawing.Imaging.ImageAttributes();

            if (pressed)
            {
                int x = (Width - imageHighlighted.Width)/2;
                int y = (Height - imageHighlighted.Height)/2;
                Rectangle RectSrc = new Rectangle(x, y, imageHighlighted.Width, imageHighlighted.Height);
                // The source is the whole image and the destination is the whole client rectangle,
                // so the image is scaled to fit. For example, a 15x15 image on a 21x21 button is
                // stretched to 21x21.
                grOffscr.DrawImage(imageHighlighted, rectDestination, 0, 0, imageHighlighted.Width, imageHighlighted.Height, GraphicsUnit.Pixel, imageAttrib);
            }
            else if (this.Selected)
            {
                int x = (Width - ImageSelected.Width)/2;
                int y = (Height - ImageSelected.Height)/2;
                Rectangle RectSrc = new Rectangle(x, y, ImageSelected.Width, ImageSelected.Height);
                grOffscr.DrawImage(ImageSelected, rectDestination, 0, 0, ImageSelected.Width, ImageSelected.Height, GraphicsUnit.Pixel, imageAttrib);
            }
            else
            {
                int x = (Width - ImageUnSelected.Width)/2;
                int y = (Height - ImageUnSelected.Height)/2;
                Rectangle RectSrc = new Rectangle(x, y, ImageUnSelected.Width, ImageUnSelected.Height);
                grOffscr.DrawImage(ImageUnSelected,rectDestination, 0, 0, ImageUnSelected.Width, ImageUnSelected.Height, GraphicsUnit.Pixel, imageAttrib);
            }
				
            //draw offscreen image to client area
            gr.DrawImage(m_bmpOffscreen, 0, 0);
            grOffscr.Dispose();
            imageAttrib.Dispose();
        }

        /// <summary>
        /// Copies the image into a new Bitmap and returns the colour of its top-left pixel.
        /// </summary>
        private Color BackgroundImageColor(Image image)
        {
            Bitmap bitmapImage = new Bitmap(image);
            return bitmapImage.GetPixel(0, 0);
        }

        #endregion Private Methods

        #region Events

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Invalidates on a focus change so the control repaints.
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.EnableFunction == false)
                return;

            // Positions are tracked only while this control holds the capture, which is taken in
            // OnMouseDown.
            if (Capture)
            {
                Point p = new Point(e.X, e.Y);
                Rectangle client = this.ClientRectangle;
                // Redraws only when the pointer's inside-or-outside state changes. On a 21-wide
                // button, moving from (5,5) to (30,5) changes from inside to outside and draws the
                // unpressed image. Moving from (5,5) to (8,5) draws nothing.
                if (client.Contains(p) != this.ClientRectangle.Contains(lastCursorCoordinates))
                    DrawButton(this.ClientRectangle.Contains(p));

                // Remember the current coordinates.
                lastCursorCoordinates = p;
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.EnableFunction == false)
                return;
            // If the left mouse button has been pressed, take the mouse capture
            // and redraw the button to give visual feedback.
            if (e.Button == MouseButtons.Left)
            {
                // Capture keeps move and up events coming to this control after the pointer leaves
                // it, which the edge tracking in OnMouseMove depends on.
                Capture = true;
                // Taking focus here lets the key handlers act on this button next.
                this.Focus();
                DrawButton(true);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.EnableFunction == false)
                return;
            // If the button has the mouse captured, release the capture and
            // redraw the button to give visual feedback.
            Capture = false;
            // Capture is already false here, so a later OnPaint also draws the unpressed image.
            DrawButton(false);
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.EnableFunction == false)
                return;
            // The flag is set first and cleared in the default branch, so it stays true only after
            // Return, Space or an arrow key.
            bGotKeyDown = true;

            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.Space:
                    DrawButton(true);
                    break;
                // Navigation keys are not used.
                // Pass the message over to the container.
                case Keys.Left:
                case Keys.Up:
                    // Moves focus to the previous tab-stop sibling, including nested controls and
                    // wrapping at the end. The arrow keys in the next case move forward instead.
                    Parent.SelectNextControl((Control)this, false, false, true, true);
                    break;
                case Keys.Right:
                case Keys.Down:
                    Parent.SelectNextControl((Control)this, true, false, true, true);
                    break;
                default:
                    // If the keycode is not one being handled, set bGotKeyDown
                    // to false to make sure we don't do any key up processing.
                    bGotKeyDown = false;
                    // Keys not handled above go to the base handler.
                    base.OnKeyDown(e);
                    break;

            }
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (this.EnableFunction == false)
                return;
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                // Make sure we got a valid key down first.
                if (bGotKeyDown)
                {
                    // Restores the unpressed image and then raises Click. The flag is cleared
                    // afterwards, so a second key up with no new key down does not click again.
                    DrawButton(false);
                    // Fire the native click event when the user releases the Return or Space key.

                    OnClick(EventArgs.Empty);
                    bGotKeyDown = false;
                }
            }
            else
                base.OnKeyUp(e);
        }

        #endregion Events

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Releases the container only on an explicit dispose, not during finalization.
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
        #endregion Protected Methods
    }
}
