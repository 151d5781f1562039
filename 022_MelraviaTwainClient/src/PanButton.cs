/*
 * Implements an owner-drawn button that stretches one of several images across its client area,
 * draws one or two centred lines of text on top and can add a small round knob at the left. Normal
 * painting runs from OnPaint into the private DrawButton(bool, PaintEventArgs). Mouse, key and
 * click handlers give instant pressed or released feedback by drawing straight to the screen
 * through the DrawButton overloads, which get their own Graphics from CreateGraphics. Flashing
 * uses a timer that flips Enabled, so the control switches between its enabled drawing and its
 * disabled drawing, which uses ImageNotSelected and darker text. FlashStart saves the Enabled
 * state that FlashStop later restores, so the two are meant to be called in that order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using SolriDor.Panoramic.WinCE;

namespace Melravia.TwainClient
{
    /// <summary>
    /// Image button with optional secondary text, knob and flashing.
    /// </summary>
    public class PanButton : System.Windows.Forms.Control
    {
        /// <summary>
        /// Timer interval in milliseconds for flashing; with the default of 500, Enabled flips
        /// twice a second, so one on/off cycle takes one second.
        /// </summary>
        private int animationSpeed = 500;

        /// <summary>
        /// Stored and returned by TextAlignment, but the drawing code below centres the text
        /// through its own StringFormat.
        /// </summary>
        private ContentAlignment textAlignment = ContentAlignment.TopCenter;
        private string textSecondary = "";
        private Color textSecondaryColor = Color.SteelBlue;
        /// <summary>
        /// Used only when TextSecondary is non-empty, for the lower of the two text lines.
        /// </summary>
        private Font textSecondaryFont = new Font("Tahoma", 14, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Factor applied to the HSV value in Darken; the default of 0.33 keeps about a third of
        /// the brightness.
        /// </summary>
        private double darken = 0.33;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pointer position from the previous captured mouse move, used to detect when the pointer
        /// crosses the control's edge; it starts at (0,0).
        /// </summary>
        private System.Drawing.Point lastCursorCoordinates;

        /// <summary>
        /// Whether or not a Space or Enter key press is being tracked so that
        /// the click is performed on key up
        /// </summary>
        private bool bGotKeyDown = false;

        /// <summary>
        /// This variable is used to determine if the control was selected
        /// when the flashing starts, and to set it back on finish.
        /// </summary>
        private bool wasSelected = false;

        /// <summary>
        /// The alignment of the text
        /// </summary>
        private StringAlignment textAlign = StringAlignment.Center;

        /// <summary>
        /// Timer for flashing
        /// </summary>
        private Timer flashTimer;

        /// <summary>
        /// Fill colour of the knob when the control is enabled.
        /// </summary>
        private Color borderColor = Color.Red;

        /// <summary>
        /// Inset in pixels from each edge of the client area, used to lay out the two text lines
        /// when secondary text is shown.
        /// </summary>
        private int borderWidth = 1;

        /// <summary>
        /// Created at the start of a DrawButton call when BackgroundImage is set and disposed at
        /// the end of the same call, so it never outlives one draw.
        /// </summary>
        private TextureBrush BackgroundTextureBrush;

        private SolidBrush BackgroundBrush;

        /// <summary>
        /// Checked in OnClick before the click sound is played.
        /// </summary>
        private bool enableSound = true;

        private bool textShadow = false;

        private bool toggleButton = false;

        private bool toggleActivated = false;

        /// <summary>
        /// When set, the paint path draws a filled circle at the left edge; the direct-draw
        /// overloads never draw it.
        /// </summary>
        private bool showKnob = false;

        private Image image;

        /// <summary>
        /// Shown while pressed; if it is null, a pressed draw paints no image, only text.
        /// </summary>
        private Image imagePressed;

        /// <summary>
        /// Drawn only from OnMouseEnter, through DrawButton(Image).
        /// </summary>
        private Image imageHover;

        /// <summary>
        /// Used in place of the normal or pressed image while the control is disabled; when it is
        /// null, Image is used instead.
        /// </summary>
        private Image imageNotSelected;

        private int offsetStart = 0;

        private int offsetEnd = 0;

        /// <summary>
        /// Created on first read of DoubleBufferImage and dropped on every resize.
        /// </summary>
        private Bitmap bmDoubleBuffer = null;
        /// <summary>
        /// Sets up an empty designer layout and then makes the font bold.
        /// </summary>
        public PanButton()
        {
            InitializeComponent();

            // Replaces the inherited font with a bold one of the same name and size, so the main
            // text is drawn bold unless Font is set again later.
            this.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }

        /// <summary>
        /// Duration of animation
        /// </summary>
        public int AnimationSpeed
        {
            get { return this.animationSpeed; }
            set
            {
                // Read only when FlashStart creates the timer, so a change while flashing takes
                // effect at the next FlashStart after FlashStop.
                this.animationSpeed = value;
            }
        }

        /// <summary>
        /// Whether or not to draw a shadow behind the text
        /// </summary>
        public bool TextShadow
        {
            get { return this.textShadow; }
            set
            {
                this.textShadow = value;
            }
        }

        /// <summary>
        /// Whether or not the button acts as a toggle
        /// </summary>
        public bool ToggleButton
        {
            get { return this.toggleButton; }
            set
            {
                // Changes how clicks and mouse presses draw but does not repaint; the new
                // behaviour shows from the next event or paint.
                this.toggleButton = value;
            }
        }

        /// <summary>
        /// Whether or not the toggle is currently activated
        /// </summary>
        public bool ToggleActivated
        {
            get { return this.toggleActivated; }
            set
            {
                // No repaint here; OnPaint draws this as pressed only when ToggleButton is also
                // true.
                this.toggleActivated = value;
            }
        }

        /// <summary>
        /// Text alignment
        /// </summary>
        public ContentAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                textAlignment = value;

                // Refresh repaints at once through OnPaint; most of the visual setters below do
                // the same after storing their value.
                this.Refresh();
            }
        }

        /// <summary>
        /// Get/Set the textstring on the button
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;

                this.Refresh();

            }
        }

        /// <summary>
        /// Get/Set the secondary textstring on the button
        /// </summary>
        public string TextSecondary
        {
            get { return this.textSecondary; }
            set
            {
                // An empty or null value switches all drawing paths back to the single centred
                // text line.
                this.textSecondary = value;

                this.Refresh();

            }
        }

        /// <summary>
        /// Get/Set the color of the secondary text
        /// </summary>
        public Color TextSecondaryColor
        {
            get { return this.textSecondaryColor; }
            set
            {
                this.textSecondaryColor = value;

                this.Refresh();

            }
        }

        /// <summary>
        /// Get/Set the font of the secondary text
        /// </summary>
        public Font TextSecondaryFont
        {
            get { return this.textSecondaryFont; }
            set
            {
                this.textSecondaryFont = value;

                this.Refresh();

            }
        }

        /// <summary>
        /// Amount, between 0.0 and 1.0 of how much to darken the image
        /// </summary>
        public double DarkenAmount
        {
            get { return this.darken; }
            set
            {
                // Smaller values give darker colours in Darken, and 1.0 leaves the colour
                // unchanged; the value is not range-checked.
                this.darken = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// Whether or not to show the knob
        /// </summary>
        public bool ShowKnob
        {
            get { return this.showKnob; }
            set
            {
                this.showKnob = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// Text alignment
        /// </summary>
        public StringAlignment TextAlign
        {
            get { return textAlign; }
            set
            {
                // Unlike TextAlignment, this setter does not repaint.
                textAlign = value;
            }
        }

        /// <summary>
        /// The image to display on the button
        /// </summary>
        public Image Image
        {
            get { return image; }
            set
            {
                image = value;

                Refresh();
            }
        }

        /// <summary>
        /// The image to display on the button when its pressed
        /// </summary>
        public Image ImagePressed
        {
            get { return imagePressed; }
            set
            {
                imagePressed = value;

                Refresh();
            }
        }

        /// <summary>
        /// The image to display on the button when its moused over
        /// </summary>
        public Image ImageHover
        {
            get { return imageHover; }
            set
            {
                imageHover = value;

                Refresh();
            }
        }

        /// <summary>
        /// The image to display on the button when its not Selected
        /// </summary>
        public Image ImageNotSelected
        {
            get { return imageNotSelected; }
            set
            {
                imageNotSelected = value;

                // Assigning null does not repaint, so the old disabled look stays on screen until
                // something else causes a paint.
                if (imageNotSelected != null)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// The border color
        /// </summary>
        public Color BorderColor
        {
            get { return this.borderColor; }
            set
            {
                this.borderColor = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// The border width in pixels
        /// </summary>
        public int BorderWidth
        {
            get { return this.borderWidth; }
            set
            {
                // A width of 2 shrinks the text area by 2 pixels on every side, so an
                // 80-pixel-high button lays its two text lines out in 76 pixels.
                this.borderWidth = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// the pixel offset to use before starting the drawing of the text after the knob, if the knob is displayed
        /// </summary>
        public int OffsetStart
        {
            get { return this.offsetStart; }
            set
            {
                this.offsetStart = value;

                this.Refresh();
            }
        }

        /// <summary>
        /// the pixel offset to use after the end of the drawing of the text
        /// </summary>
        public int OffsetEnd
        {
            get { return this.offsetEnd; }
            set
            {
                this.offsetEnd = value;

                this.Refresh();
            }
        }

        #region Properties

        /// <summary>
        /// Lazily creates a bitmap sized to the current client area; OnResize sets it to null so
        /// the next read builds one at the new size.
        /// </summary>
        private Bitmap DoubleBufferImage
        {
            get
            {
                if (bmDoubleBuffer == null)
                {
                    bmDoubleBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                }

                return bmDoubleBuffer;
            }
            set
            {
                // The old bitmap is disposed before it is replaced, so assigning null both frees
                // and resets the buffer.
                if (bmDoubleBuffer != null)
                {
                    bmDoubleBuffer.Dispose();
                }

                bmDoubleBuffer = value;
            }
        }

        /// <summary>
        /// Whether or not to enable the sound
        /// </summary>
        public bool EnableSound
        {
            get { return this.enableSound; }
            set
            {
                this.enableSound = value;
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Converts the colour to HSV through ColorHandler, scales only the value (brightness)
        /// component by DarkenAmount and converts back, so hue and saturation are kept.
        /// </summary>
        public Color Darken(Color c)
        {
            ColorHandler.RGB rgb = new ColorHandler.RGB(c.R, c.G, c.B);

            ColorHandler.HSV hsv = ColorHandler.RGBtoHSV(rgb);

            // With the default 0.33, a value of 200 becomes (int)(200 * 0.33) = 66; the cast
            // truncates toward zero.
            hsv.value = (int)((double)hsv.value * this.DarkenAmount);

            return ColorHandler.HSVtoColor(hsv);
        }

        /// <summary>
        /// Default clean-up
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (flashTimer != null)
                {
                    flashTimer.Dispose();
                    // Clearing the field makes a later FlashStop skip the timer code instead of
                    // touching a disposed timer.
                    flashTimer = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Events

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Redraws the released look straight to the screen through DrawButton(bool).
        /// </summary>
        private void OnSelectedChanged(EventArgs e)
        {
            this.DrawButton(false);
        }

        protected override void OnClick(EventArgs e)
        {
            // Returning before base.OnClick means a disabled button raises no Click event and
            // plays no sound.
            if (!this.Enabled)
            {
                return;
            }

            if (ToggleButton)
            {
                // The state is flipped before drawing, so a toggle button is drawn pressed when it
                // has just been switched on and released when just switched off.
                ToggleActivated = !ToggleActivated;

                // Draws at once with a new Graphics from CreateGraphics instead of waiting for a
                // paint; the next OnPaint redraws from ToggleActivated.
                DrawButton(ToggleActivated, new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle));
            }
            else
            {
                // A plain button is drawn pressed here; OnMouseUp draws the released look for
                // mouse clicks.
                DrawButton(true, new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle));
            }

            if (enableSound)
            {
                // Any exception from the sound call is swallowed, so a failing sound never stops
                // the Click event below.
                try
                {
                    PanSounds.PlayClick();
                }
                catch (Exception)
                {

                }
            }

            // Raises the Click event after the visual feedback and sound.
            base.OnClick(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The old buffer is released on every resize; a new one matching the client size is created on first use.
            DoubleBufferImage = null;

            base.OnResize(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Forces an immediate repaint through OnPaint whenever focus is gained or lost.
            Refresh();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Refresh();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!this.Enabled)
            {
                return;
            }

            // Only tracked while the control holds mouse capture, that is while a button pressed
            // on it is still down.
            if (this.Capture)
            {
                Point p = new Point(e.X, e.Y);

                Rectangle r = this.ClientRectangle;

                // Redraws only when inside-ness changes: moving from (10,10) to (12,10) on a
                // 100x40 button does nothing, but moving to (120,10) draws the released look and
                // moving back draws the pressed look.
                if (r.Contains(p) != this.ClientRectangle.Contains(lastCursorCoordinates))
                {
                    this.DrawButton(this.ClientRectangle.Contains(p), new PaintEventArgs(this.CreateGraphics(), this.ClientRectangle));
                }

                lastCursorCoordinates = p;
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (this.Enabled)
            {
                // If ImageHover is null, DrawButton(Image) draws nothing at all, so the previous
                // drawing stays.
                this.DrawButton(this.ImageHover);
            }

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (this.Enabled)
            {
                // Puts the normal image back when the pointer leaves; no text is drawn by this
                // overload.
                DrawButton(Image);
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.Enabled)
            {
                // Toggle buttons get no pressed look on mouse down; their look changes only in
                // OnClick.
                if (!ToggleButton)
                {
                    DrawButton(true, new PaintEventArgs(this.CreateGraphics(), ClientRectangle));
                }
                // The MouseDown event is raised only for an enabled control.
                base.OnMouseDown(e);
            }

            return;
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!this.Enabled)
            {
                return;
            }

            try
            {
                // Releases capture so OnMouseMove stops tracking the pointer.
                this.Capture = false;

                if (!ToggleButton)
                {
                    DrawButton(false, new PaintEventArgs(this.CreateGraphics(), ClientRectangle));

                    // Only plain buttons pass the mouse-up to the base, so toggle buttons raise no
                    // MouseUp event.
                    base.OnMouseUp(e);
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            // Set before the switch and cleared only in the default branch, so it stays set after
            // Space, Enter and the arrow keys.
            bGotKeyDown = true;

            switch (e.KeyCode)
            {
                case Keys.Space:
                case Keys.Enter:

                    {
                        // Shows the pressed look at once; the click itself is performed on key up.
                        DrawButton(true);
                        break;
                    }

                case Keys.Left:
                case Keys.Up:
                    {
                        // Moves to the previous control, counting controls that are not tab stops,
                        // looking into nested containers and wrapping at the start; this needs the
                        // button to have a parent.
                        Parent.SelectNextControl(this, false, false, true, true);
                        break;
                    }

                case Keys.Right:
                case Keys.Down:
                    {
                        // Same as the previous case but moving to the next control and wrapping at
                        // the end.
                        Parent.SelectNextControl(this, true, false, true, true);
                        break;
                    }

                default:
                    {
                        bGotKeyDown = false;
                        base.OnKeyDown(e);
                        break;
                    }
            }
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            switch (e.KeyCode)
            {
                case Keys.Space:
                case Keys.Enter:
                    {
                        // Clicks only if a key down was tracked on this control, so a key up whose
                        // key down went to another control does nothing.
                        if (bGotKeyDown == true)
                        {
                            DrawButton(false);
                            // Goes through OnClick, which handles toggling, drawing, sound and
                            // raising the Click event in one place.
                            OnClick(System.EventArgs.Empty);
                            // Cleared after the click so one key press gives one click.
                            bGotKeyDown = false;
                        }
                        break;
                    }

                default:
                    {
                        base.OnKeyUp(e);
                        break;
                    }


            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            bool buttonPressed = false;

            // During painting, only an activated toggle counts as pressed; the momentary pressed
            // look of a plain button is drawn directly by the event handlers and lasts until the
            // next repaint.
            if (ToggleButton && ToggleActivated)
            {
                buttonPressed = true;
            }

            // DrawButton draws into e.Graphics and returns the same arguments, so the base then
            // raises the Paint event over the finished button.
            base.OnPaint(this.DrawButton(buttonPressed, e));
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PanButton
            // 
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Draws the button 
        /// </summary>
        /// <param name="img"></param>
        public void DrawButton(Image img)
        {
            // Draws straight to the screen outside the paint cycle; the next OnPaint replaces what
            // is drawn here.
            Graphics objGraphics = this.CreateGraphics();

            if (this.BackgroundImage != null)
            {
                // A TextureBrush tiles BackgroundImage across the filled rectangle, so transparent
                // parts of the button image show the tiled background.
                BackgroundTextureBrush = new TextureBrush(this.BackgroundImage);
            }

            BackgroundBrush = new SolidBrush(this.BackColor);

            //------------------------------
            // Draw Image
            //------------------------------
            Bitmap bitmap = null;

            //Create bitmap
            bitmap = (Bitmap)img;

            //------------------------------
            // Draw Bitmap
            //------------------------------

            Rectangle rDest = new Rectangle(0,
                                                  0,
                                                  this.ClientRectangle.Width,
                                                  this.ClientRectangle.Height);

            //Bitmaps
            ImageAttributes attr = new ImageAttributes();

            // A null image draws nothing, not even the background fill; img must be a Bitmap or
            // null, since the cast above throws for other Image types.
            if (bitmap != null)
            {
                // A zero-width control is skipped entirely.
                if (this.ClientRectangle.Width != 0)
                {
                    if (this.BackgroundImage != null)
                    {
                        objGraphics.FillRectangle(BackgroundTextureBrush, rDest);
                    }
                    else
                    {
                        objGraphics.FillRectangle(BackgroundBrush, rDest);
                    }

                    // The whole source bitmap is scaled into the client rectangle, so a 64x64
                    // image on a 120x40 button is stretched to 120x40.
                    objGraphics.DrawImage(bitmap, rDest,
                                         this.ClientRectangle.X, this.ClientRectangle.Y,
                                         bitmap.Width, bitmap.Height,
                                         GraphicsUnit.Pixel, attr);
                }
            }

            if (this.BackgroundImage != null)
            {
                // The brushes are created and disposed within each call.
                BackgroundTextureBrush.Dispose();
            }

            BackgroundBrush.Dispose();
        }

        /// <summary>
        /// Draws the entire button
        /// </summary>
        /// <param name="pressed"></param>
        public void DrawButton(bool pressed)
        {
            // Same image choice as the paint path but drawn to the screen at once, with its own
            // text colours and without the knob.
            Graphics objGraphics = this.CreateGraphics();


            // This local brush hides the field of the same name, and it is disposed once the image
            // has been drawn.
            SolidBrush BackgroundBrush = new SolidBrush(this.BackColor);

            if (this.BackgroundImage != null)
            {
                BackgroundTextureBrush = new TextureBrush(this.BackgroundImage);
            }

            //------------------------------
            // Draw Image
            //------------------------------
            Bitmap bitmap = null;

            if (pressed)
            {
                bitmap = (Bitmap)this.ImagePressed;
            }
            else
            {
                bitmap = (Bitmap)this.Image;
            }
            // A disabled state overrides pressed: ImageNotSelected is used if set, otherwise
            // Image.
            if (!this.Enabled)
            {
                if (this.ImageNotSelected != null)
                {
                    bitmap = (Bitmap)this.ImageNotSelected;
                }
                else
                {
                    bitmap = (Bitmap)this.Image;
                }
            }

            //------------------------------
            // Draw Bitmap
            //------------------------------

            Rectangle rDest = new Rectangle(0,
                                                  0,
                                                  this.ClientRectangle.Width,
                                                  this.ClientRectangle.Height);

            //Bitmaps
            ImageAttributes attr = new ImageAttributes();

            if (bitmap != null)
            {
                if (this.ClientRectangle.Width != 0)
                {
                    if (BackgroundImage != null)
                    {
                        objGraphics.FillRectangle(BackgroundTextureBrush, rDest);
                    }
                    else
                    {
                        objGraphics.FillRectangle(BackgroundBrush, rDest);
                    }
                    objGraphics.DrawImage(bitmap, rDest,
                                         this.ClientRectangle.X, this.ClientRectangle.Y,
                                         bitmap.Width, bitmap.Height,
                                         GraphicsUnit.Pixel, attr);
                }
            }

            if (this.BackgroundImage != null)
            {
                BackgroundTextureBrush.Dispose();
            }
            BackgroundBrush.Dispose();

            //------------------------------
            // String Formatter
            //------------------------------

            StringFormat strFormat = new StringFormat();
            // Text is centred both ways, and NoClip lets glyphs spill past the layout rectangle
            // instead of being cut off.
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;
            strFormat.FormatFlags = StringFormatFlags.NoClip;

            Rectangle r2 = this.ClientRectangle;
            // Shrinks the area on every side: a 100x80 client with BorderWidth 1 gives r2 =
            // (1,1,98,78).
            r2.Inflate(this.BorderWidth * -1, this.BorderWidth * -1);

            SolidBrush paintBrush;

            if (pressed)
            {
                // This brush is used only for the main text when the control is disabled and
                // pressed with secondary text shown.
                paintBrush = new SolidBrush(Color.DarkGray);
            }
            else
            {
                paintBrush = new SolidBrush(this.ForeColor);
            }

            if (!this.Enabled)
            {
                paintBrush = new SolidBrush(Color.DarkGray);
            }

            // Two lines are drawn only for non-empty secondary text; otherwise one line fills the
            // whole client area.
            if (TextSecondary != null && TextSecondary != "")
            {
                Rectangle textRect = new Rectangle(r2.X, r2.Y, r2.Width, r2.Height / 2);
                // For r2 = (1,1,98,78), textRect is (1,1,98,39) and text2Rect is (1,43,98,39); the
                // second line's top is computed from r2.Height alone, 4 pixels below the middle.
                Rectangle text2Rect = new Rectangle(r2.X, (r2.Height / 2) + 4, r2.Width, r2.Height / 2);

                if (this.Enabled)
                {
                    // In this overload an enabled two-line button draws its main text in DarkGray,
                    // while the paint path uses ForeColor.
                    objGraphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(Color.DarkGray), textRect, strFormat);
                    objGraphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(this.TextSecondaryColor), text2Rect, strFormat);
                }
                else
                {
                    if (pressed)
                    {
                        objGraphics.DrawString((String)this.Text, (Font)this.Font, paintBrush, textRect, strFormat);
                        objGraphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(this.TextSecondaryColor), text2Rect, strFormat);
                    }
                    else
                    {
                        objGraphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(this.ForeColor), textRect, strFormat);
                        // Disabled and not pressed: the main text stays in ForeColor and the
                        // secondary text is darkened through Darken.
                        objGraphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(Darken(this.TextSecondaryColor)), text2Rect, strFormat);
                    }
                }
            }
            else
            {
                if (this.TextShadow && this.Enabled)
                {
                    // The shadow is drawn first, 2 pixels left and 2 down, so the main text lands
                    // on top of it.
                    objGraphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(Darken(Color.DarkGray)),
                                (RectangleF)
                                (new Rectangle(this.ClientRectangle.X - 2,
                                               this.ClientRectangle.Y + 2,
                                               this.ClientRectangle.Width,
                                               this.ClientRectangle.Height)),
                                strFormat);
                }



                SolidBrush color = new SolidBrush(this.ForeColor);

                // Disabled or pressed text turns DarkGray only when there is no Image, so image
                // buttons keep ForeColor text.
                if (!this.Enabled || pressed)
                {
                    if (this.Image == null)
                    {
                        color = new SolidBrush(Color.DarkGray);
                    }
                }

                objGraphics.DrawString((String)this.Text, (Font)this.Font, color,
                            (RectangleF)
                            (new Rectangle(this.ClientRectangle.X,
                                           this.ClientRectangle.Y,
                                           this.ClientRectangle.Width,
                                           this.ClientRectangle.Height)),
                            strFormat);
            }
        }

        /// <summary>
        /// Paint-path drawing into the given Graphics; unlike the direct-draw overloads it does not
        /// fill the background first and it adds the knob.
        /// </summary>
        private PaintEventArgs DrawButton(bool pressed, PaintEventArgs pe)
        {
            //------------------------------
            // Draw Image
            //------------------------------
            Bitmap bitmap = null;

            if (pressed)
            {
                bitmap = (Bitmap)this.ImagePressed;
            }
            else
            {
                bitmap = (Bitmap)this.Image;
            }

            if (!this.Enabled)
            {
                if (this.ImageNotSelected != null)
                {
                    bitmap = (Bitmap)this.ImageNotSelected;
                }
                else
                {
                    bitmap = (Bitmap)this.Image;
                }
            }

            //------------------------------
            // Draw Bitmap
            //------------------------------

            Rectangle rDest = new Rectangle(0,
                                                  0,
                                                  this.ClientRectangle.Width,
                                                  this.ClientRectangle.Height);

            //Bitmaps
            ImageAttributes attr = new ImageAttributes();

            // A null bitmap skips the image and the text is drawn over whatever background was
            // already painted.
            if (bitmap != null)
            {
                pe.Graphics.DrawImage(bitmap, rDest,
                                     this.ClientRectangle.X, this.ClientRectangle.Y,
                                     bitmap.Width, bitmap.Height,
                                     GraphicsUnit.Pixel, attr);
            }

            //------------------------------
            // String Formatter
            //------------------------------

            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            strFormat.LineAlignment = StringAlignment.Center;
            strFormat.FormatFlags = StringFormatFlags.NoClip;

            Rectangle r2 = this.ClientRectangle;
            r2.Inflate(this.BorderWidth * -1, this.BorderWidth * -1);

            if (TextSecondary != null && TextSecondary != "")
            {
                Rectangle textRect = new Rectangle(r2.X, r2.Y, r2.Width, r2.Height / 2);
                Rectangle text2Rect = new Rectangle(r2.X, (r2.Height / 2) + 4, r2.Width, r2.Height / 2);

                // The shadow is drawn 2 pixels below each line and before the text so it appears
                // behind it.
                if (this.TextShadow)
                {
                    pe.Graphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(Color.DarkGray), (RectangleF)new Rectangle(textRect.X, textRect.Y + 2, textRect.Width, textRect.Height), strFormat);
                    pe.Graphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(Color.DarkGray), (RectangleF)new Rectangle(text2Rect.X, text2Rect.Y + 2, text2Rect.Width, text2Rect.Height), strFormat);
                }


                if (this.Enabled)
                {
                    pe.Graphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(this.ForeColor), (RectangleF)textRect, strFormat);
                    pe.Graphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(this.TextSecondaryColor), (RectangleF)text2Rect, strFormat);
                }
                else if (pressed)
                {
                    // Disabled and pressed: the main text is drawn in BackColor, while the
                    // secondary text keeps its own colour.
                    pe.Graphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(this.BackColor), (RectangleF)textRect, strFormat);
                    pe.Graphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(this.TextSecondaryColor), (RectangleF)text2Rect, strFormat);
                }
                else
                {
                    // Disabled and not pressed: both lines are drawn with darkened colours.
                    pe.Graphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(Darken(this.ForeColor)), (RectangleF)textRect, strFormat);
                    pe.Graphics.DrawString((String)this.TextSecondary, (Font)this.TextSecondaryFont, new SolidBrush(Darken(this.TextSecondaryColor)), (RectangleF)text2Rect, strFormat);
                }
            }
            else
            {
                if (this.TextShadow && this.Enabled)
                {
                    pe.Graphics.DrawString((String)this.Text, (Font)this.Font, new SolidBrush(Darken(Color.DarkGray)),
                                (RectangleF)
                                (new Rectangle(this.ClientRectangle.X - 2, this.ClientRectangle.Y + 2, this.ClientRectangle.Width, this.ClientRectangle.Height)),
                                strFormat);
                }



                SolidBrush color = new SolidBrush(this.ForeColor);

                // Same colour rule as in DrawButton(bool): DarkGray is used only when the button
                // has no Image.
                if (!this.Enabled || pressed)
                {
                    if (this.Image == null)
                    {
                        color = new SolidBrush(Color.DarkGray);
                    }
                }

                pe.Graphics.DrawString((String)this.Text, (Font)this.Font, color,
                            (RectangleF)
                            (new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, this.ClientRectangle.Height)),
                            strFormat);
            }


            Rectangle r = this.ClientRectangle;

            if (ShowKnob)
            {
                int size = 12;
                // The knob area is a third of the height: for a 60-pixel button appHeight =
                // (int)19.8 = 19 and start = (60 - 19) / 2 = 20, so the knob is centred
                // vertically.
                int appHeight = (int)(r.Height * 0.33);
                int start = (r.Height - appHeight) / 2;
                // The knob is at most 12 pixels; a 24-pixel button gets appHeight 7 and a 7-pixel
                // knob.
                int knobSize = Math.Min(size, appHeight);
                if (Enabled)
                {
                    // Enabled knobs use BorderColor; disabled ones use BackColor so they blend
                    // into the background colour.
                    using (SolidBrush brush = new SolidBrush(this.BorderColor))
                    {
                        pe.Graphics.FillEllipse(brush, r.X, start,
                            knobSize, knobSize);
                    }
                }
                else
                {
                    using (SolidBrush brush = new SolidBrush(this.BackColor))
                    {
                        pe.Graphics.FillEllipse(brush, r.X, start,
                            knobSize, knobSize);
                    }
                }

                r.X = r.X + size;

                r.Width = r.Width - size;
            }

            // The same object that came in is returned for base.OnPaint.
            return pe;
        }

        //----------------------------
        // Animation
        //----------------------------

        #region Animation

        /// <summary>
        /// Control starts flashing; its current enabled state is remembered
        /// so it can be restored when flashing stops.
        /// </summary>
        public void FlashStart()
        {
            // The current Enabled value is saved so FlashStop() can restore it; a call while
            // already flashing keeps the timer below but still overwrites this value.
            wasSelected = this.Enabled;

            // Only one timer is created; later calls reuse the running one.
            if (flashTimer == null)
            {
                flashTimer = new Timer();
                // The interval is read once here, so AnimationSpeed changes need a restart of
                // flashing.
                flashTimer.Interval = AnimationSpeed;
                flashTimer.Tick += new EventHandler(flashTimer_Tick);

                flashTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Control should stop flashing and returns to its original state.
        /// </summary>
        public void FlashStop()
        {
            if (flashTimer != null)
            {
                // The timer is stopped before disposal so no further Tick flips Enabled.
                flashTimer.Enabled = false;
                flashTimer.Dispose();
                flashTimer = null;
            }
            // Restores the state saved by FlashStart; without an earlier FlashStart, wasSelected
            // is still false and the control ends up disabled.
            this.Enabled = wasSelected;
        }


        /// <summary>
        /// Control should stop flashing and states state passed,
        /// if true control is enabled, else control is disabled.
        /// </summary>
        public void FlashStop(bool state)
        {
            if (flashTimer != null)
            {
                flashTimer.Enabled = false;
                flashTimer.Dispose();
                flashTimer = null;
            }
            // Uses the given state instead of the one saved by FlashStart.
            this.Enabled = state;
        }

        private void flashTimer_Tick(object sender, EventArgs e)
        {
            // Each tick inverts Enabled, which swaps between the enabled and disabled drawing
            // rules used by DrawButton.
            this.Enabled = !Enabled;
        }
        #endregion
    }
}
