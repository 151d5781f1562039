/*
 * Draws a button from images the caller supplies, stretching the released, pressed or not-selected
 * image over the whole client area and centering one or two lines of text on top, with an optional
 * shadow and a round knob on the left edge. Drawing goes through two DrawButton overloads: the
 * public one paints straight to the screen via CreateGraphics, while the private one draws into
 * the PaintEventArgs it is given and is used by OnPaint and by the mouse and click handlers.
 * Unless IsRFI is true, Selected gates input: while it is false, clicks, mouse and key events are
 * dropped before the base class, so no Click is raised. A press or a Return/Space key-down draws
 * the pressed image and a release draws the released one, while toggle buttons instead flip
 * ToggleActivated on each click. FlashStart flips Selected every half second until FlashStop sets
 * it back to true.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// PanButton is a panoramic style button control.
    /// The class expects two images to be passed in (one for the button in a pressed state and another
    /// for the button in an unpressed state).  It overlays text in the center of the button.
    /// </summary>
    public class PanButton : Control
    {
        IContainer components;

        // used to make sure that the last mouse click was made in proximity of the button
        Point lastCursorCoordinates = new Point(0, 0);

        // used to make sure that the last key press was on this button as well
        bool bGotKeyDown = false;

        // graphics variables
        private Bitmap offBitmap;
        private Graphics gxBuffer;


        /// <summary>
        /// When true, the click and mouse handlers pass the event straight to the base control,
        /// skipping the Selected check and all drawing. The key handlers do not look at it.
        /// </summary>
        private bool IsRFI=false;

        private bool wasSelected = false;
        /// <summary>
        /// Created by FlashStart and torn down by FlashStop or Dispose; null means no flashing is
        /// running.
        /// </summary>
        private Timer flashTimer;


        private bool textLocalized;
        private bool textShadow = false;
        private bool toggleButton = false;
        private bool toggleActivated = false;
        private bool showKnob = false;
        /// <summary>
        /// Defaults to false, so a new button ignores input and paints its not-selected look until
        /// something sets Selected to true.
        /// </summary>
        private bool selected;

        private Image image = null;
        private Image imagePressed = null;
        private Image imageNotSelected = null;
        private int offsetStart;
        private int offsetEnd;
        private Bitmap bmDoubleBuffer = null;
        private int currentImage = 0;

        /// <summary>
        /// Cleanup any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing and nulling the flash timer stops its ticks from flipping Selected on a
            // disposed control, and it makes a later FlashStop do nothing.
            if (disposing)
            {
                if (flashTimer != null)
                {
                    flashTimer.Dispose();
                    flashTimer = null;
                }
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
            this.SuspendLayout();
            // 
            // PanButton
            // 
            this.ResumeLayout(false);

        }
        #endregion

        #region Button Properties 
        private ContentAlignment textAlignment = ContentAlignment.TopCenter;
        
        /// <summary>
        /// Empty by default, which selects the single-line layout in both drawing paths.
        /// </summary>
        private string textSecondary = "";
        
        private Color textSecondaryColor = Color.SteelBlue;
        /// <summary>
        /// The fitting loop in the private DrawButton can replace this with smaller bold fonts when
        /// the second line is too wide, so it may shrink after it has been assigned.
        /// </summary>
        private Font textSecondaryFont = new Font("Tahoma", 14, FontStyle.Bold);
        /// <summary>
        /// Multiplier that Darken applies to a color's HSV value. At the default 0.33, about a
        /// third of the value is kept.
        /// </summary>
        private double darken = .33;
        private StringAlignment textAlign = StringAlignment.Center;

        private Color borderColor = Color.Red;
        private int borderWidth = 1;
        private Color startColorValue = Color.Red;
        private Color endColorValue = Color.Blue;

        /// <summary>
        /// When true, OnClick plays PanSounds.PlayClick after drawing, and any exception it throws
        /// is ignored.
        /// </summary>
        private bool enableSound = true;
        #endregion

        public PanButton()
        {
            InitializeComponent();

            // Swaps the inherited font for a bold one of the same name and size. The fitting loops
            // later rebuild it from Font.Name and Font.Size, also in bold.
            this.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
        }

        ~PanButton()
        {
            // From the finalizer only unmanaged state may be released: the fonts, bitmaps and the
            // window belong to other threads (GDI+ fails on them here).
            Dispose(false);

            GC.Collect();
        }

        #region Button Properties

        public bool TextLocalized
        {
            get { return textLocalized; }
            set { textLocalized = value; }
        }

        public bool TextShadow
        {
            get { return textShadow; }
            set { textShadow = value; }
        }

        /// <summary>
        /// Neither ToggleButton nor ToggleActivated repaints when set. The new state appears on the
        /// next paint, where a toggled-on toggle button is drawn pressed.
        /// </summary>
        public bool ToggleButton
        {
            get { return toggleButton; }
            set { toggleButton = value; }
        }

        public bool ToggleActivated
        {
            get { return toggleActivated; }
            set { toggleActivated = value; }
        }

        public ContentAlignment TextAlignment
        {
            get { return textAlignment; }
            set
            {
                textAlignment = value;
                // Refresh invalidates and repaints at once, so each setter that calls it costs a
                // full redraw through OnPaint.
                Refresh();
            }
        }

        /// <summary>
        /// Overridden so that changing the caption repaints immediately.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Refresh();
            }
        }

        public string TextSecondary
        {
            get { return this.textSecondary; }
            set
            {
                this.textSecondary = value;
                Refresh();
            }
        }

        public Color TextSecondaryColor
        {
            get { return this.textSecondaryColor; }
            set
            {
                this.textSecondaryColor = value;
                Refresh();
            }
        }

        public Font TextSecondaryFont
        {
            get { return this.textSecondaryFont; }
            set
            {
                this.textSecondaryFont = value;
                Refresh();
            }
        }

        public double DarkenAmount
        {
            get { return this.darken; }
            set
            {
                this.darken = value;
                Refresh();
            }
        }

        public bool ShowKnob
        {
            get { return this.showKnob; }
            set
            {
                this.showKnob = value;
                Refresh();
            }
        }

        /// <summary>
        /// Besides repainting, this gates every input handler, and FlashStart's timer flips it
        /// every 500 ms.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                Refresh();
            }
        }

        public StringAlignment TextAlign
        {
            get { return this.textAlign; }
            set { this.textAlign = value; }
        }

        public Image Image
        {
            get { return image;}
            set
            {
                // Used for the released state and as the fallback for the not-selected state. Both
                // drawing paths cast it to Bitmap, so any other Image type throws
                // InvalidCastException when drawn.
                image = (Image)value;
                Refresh();
            }
        }

        public Image ImagePressed
        {
            get { return imagePressed;}
            set
            {
                imagePressed = value;
                Refresh();
            }
        }

        public Image ImageNotSelected
        {
            get { return imageNotSelected; }
            set
            {
                imageNotSelected = (Image)value;
                // Assigning null skips the repaint, and from then on the not-selected state falls
                // back to Image.
                if (imageNotSelected != null)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Fill color of the knob while Selected; an unselected knob is filled with BackColor
        /// instead.
        /// </summary>
        public Color BorderColor
        {
            get { return this.borderColor; }
            set
            {
                borderColor = value;
                Refresh();
            }

        }

        public int BorderWidth
        {
            get { return this.borderWidth; }
            set
            {
                borderWidth = value;
                Refresh();
            }
        }

        public Color ColorStart
        {
            get { return startColorValue; }
            set
            {
                startColorValue = value;
                Refresh();
            }
        }

        public Color ColorEnd
        {
            get { return endColorValue; }
            set
            {
                endColorValue = value;
                Refresh();
            }
        }

        public int OffsetStart
        {
            get { return offsetStart; }
            set
            {
                offsetStart = value;
                Refresh();
            }
        }

        public int OffsetEnd
        {
            get { return offsetEnd; }
            set
            {
                offsetEnd = value;
                Refresh();
            }
        }

        #endregion

        /// <summary>
        /// DobuleBufferImage is a bitmap representation of the button control which can be used to draw to and
        /// swap into the OnPaint event
        /// </summary>
        private Bitmap DoubleBufferImage
        {
            get
            {
                if (bmDoubleBuffer == null)
                    bmDoubleBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
                return bmDoubleBuffer;
            }
            set
            {
                if (bmDoubleBuffer != null)
                    bmDoubleBuffer.Dispose();
                bmDoubleBuffer = value;
            }

        }

        public bool EnableSound
        {
            get { return enableSound; }
            set { enableSound = value; }
        }

        /// <summary>
        /// Darkens a color for drawing highlights
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public Color Darken(Color c)
        {
            // Converts the color to HSV through ColorHandler, scales only the value component by
            // DarkenAmount and truncates, keeping hue and saturation. With the default 0.33, a
            // value of 100 becomes 33.
            ColorHandler.RGB rgb = new ColorHandler.RGB(c.R, c.G, c.B);
            ColorHandler.HSV hsv = ColorHandler.RGBtoHSV(rgb);
            hsv.value = (int)(hsv.value * this.DarkenAmount);
            return (ColorHandler.HSVtoColor(hsv));
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Select the control or deslect it
        /// </summary>
        /// 
        private void OnSelectedChanged(EventArgs e)
        {
            DrawButton(false);
        }
         
        protected override void OnClick(EventArgs e)
        {
            // With IsRFI set, the click passes through untouched. Otherwise an unselected button
            // swallows it, so no Click event is raised.
            if (this.IsRFI == true)
            {
                base.OnClick(e);
                return;
            }
            if (!Selected)
                return;

            #region toggle button
            if (this.ToggleButton)
            {
                // Each click flips the toggle and paints the new state directly, so the pressed
                // image stays until the next click turns it off.
                this.ToggleActivated = !this.ToggleActivated;
                using (Graphics g = this.CreateGraphics()) DrawButton(this.ToggleActivated, new PaintEventArgs(g, this.ClientRectangle));
            }
            #endregion
            else
            {
                // Non-toggle buttons are drawn pressed here; OnMouseUp or OnKeyUp draws the
                // released image.
                using (Graphics g = this.CreateGraphics()) DrawButton(true, new PaintEventArgs(g, this.ClientRectangle));
            }
            if (enableSound == true)
            {
                try
                {
                    PanSounds.PlayClick();
                }
                catch (Exception exce) { }
            }
            // Raised after the drawing and the sound, so Click handlers run with the pressed image
            // already on screen.
            base.OnClick(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Setting null disposes the cached bitmap, and the getter then creates a new one at
            // the new ClientSize on its next use.
            DoubleBufferImage = null;
            base.OnResize(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            Refresh();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            Refresh();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsRFI == true)
            {
                base.OnMouseMove(e);
                return;
            }
            if (!Selected)
                return;
            // Capture stays set while a press that started here is held, so moves are seen even
            // outside the control. The button is redrawn only when the point crosses the client
            // edge: pressed while inside, released while outside.
            if (Capture)
            {
                Point p = new Point(e.X, e.Y);
                if (ClientRectangle.Contains(p) !=
                    ClientRectangle.Contains(lastCursorCoordinates))
                {
                    using (Graphics g = this.CreateGraphics()) DrawButton(ClientRectangle.Contains(p), new PaintEventArgs(g, this.ClientRectangle));
                }
                // Kept for the next move's crossing test. It starts at (0,0), which lies inside
                // any non-empty client area, so the first move outside counts as a crossing.
                lastCursorCoordinates = p;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.IsRFI == true)
            {
                base.OnMouseDown(e);
                return;
            }
            if (!Selected)
                return;
            // Toggle buttons draw nothing on press; their look changes only in OnClick.
            if (!ToggleButton)
                using (Graphics g = this.CreateGraphics()) DrawButton(true, new PaintEventArgs(g, this.ClientRectangle));
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.IsRFI == true)
            {
                base.OnMouseUp(e);
                return;
            }
            if (!Selected)
                return;


            try
            {
                // Releasing capture ends move tracking. Toggle buttons keep the image OnClick drew
                // and do not raise MouseUp.
                this.Capture = false;
                if (!ToggleButton)
                {
                    using (Graphics g = this.CreateGraphics()) DrawButton(false, new PaintEventArgs(g, this.ClientRectangle));
                    base.OnMouseUp(e);
                }
            }
            catch (Exception ex) { };
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!Selected)
                return;
            // Records that the key-down happened on this button, so OnKeyUp clicks only for a
            // press that started here. Return, Space and the arrow keys are not passed to the
            // base, so KeyDown handlers never see them.
            bGotKeyDown = true;
            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.Space:
                    DrawButton(true);
                    break;
                case Keys.Left:
                case Keys.Up:
                     // Left and Up move focus backward among the parent's selectable controls,
                     // including nested ones and not only tab stops, wrapping around at the ends;
                     // Right and Down move forward the same way.
                     Parent.SelectNextControl(this, false, false, true, true);
                    break;
                case Keys.Right:
                case Keys.Down:
                     Parent.SelectNextControl(this, true, false, true, true);
                    break;
                default:
                    // Any other key cancels a pending key click and goes to the base handler.
                    bGotKeyDown = false;
                    base.OnKeyDown(e);
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!Selected)
                return;
            Keys key = e.KeyCode;
            // Only Return and Space can click. If either arrives without a matching key-down on
            // this button, it is dropped rather than passed to the base.
            if (key == Keys.Return || key == Keys.Space)
            {
                if (bGotKeyDown)
                {
                    // The click is raised on key-up, before the released image is drawn; a
                    // toggle button keeps the image OnClick drew, and a click that closed the
                    // page leaves nothing to draw.
                    OnClick(EventArgs.Empty);
                    if (!ToggleButton && !IsDisposed)
                        DrawButton(false);
                    bGotKeyDown = false;
                }
            }
            else
                base.OnKeyUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            bool ButtonPressed = false;

            // if toggled on, show as pressed:
            if (this.ToggleButton && this.ToggleActivated)
            {
                ButtonPressed = true;
            }

            // The private DrawButton draws into e and returns it, so Paint event handlers draw on
            // top of the image and text.
            base.OnPaint(DrawButton(ButtonPressed, e));
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // When both images are set, one of them is always stretched over the whole client
            // area, so the background erase is skipped. If either is missing, the base fills in
            // BackColor first.
            if (this.Image == null || this.ImagePressed == null)
            {
                base.OnPaintBackground(e);
            }
        }

        /// <summary>
        /// Paints straight to the screen through CreateGraphics rather than in a paint event, so
        /// the pressed look from Return or Space appears at once. It chooses the image the same way
        /// as the private overload but uses its own text colors and never shrinks fonts.
        /// </summary>
        public void DrawButton(bool pressed)
        {
            Graphics g = CreateGraphics();
            Bitmap bmap = null;

            if (pressed == true)
            {
                bmap = (Bitmap)this.ImagePressed;
            }
            else
            {
                bmap = (Bitmap)this.Image;
            }

            // Selected overrides pressed: an unselected button shows ImageNotSelected, or Image
            // when that is null, whatever pressed says.
            if (Selected == false)
            {
                if (ImageNotSelected != null)
                {
                    bmap = (Bitmap)ImageNotSelected;
                }
                else
                {
                    bmap = (Bitmap)Image;
                }
            }

            Rectangle rectImageDest = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
            ImageAttributes imageAttributes = new ImageAttributes();

            if (bmap != null)
            {
                // Skips a zero-width control. The source rectangle covers the whole bitmap, so the
                // image is stretched into the client area.
                if (this.ClientRectangle.Width != 0)
                {
                    g.DrawImage(bmap, rectImageDest, ClientRectangle.X, ClientRectangle.Y,
                        bmap.Width, bmap.Height, GraphicsUnit.Pixel, imageAttributes);
                }
            }
            imageAttributes.Dispose();
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoClip;

            Rectangle rect = ClientRectangle;
            // A negative inflate shrinks the text area by BorderWidth on every side. With the
            // default 1 and a 100x40 client area, text is laid out in (1,1,98,38).
            rect.Inflate(BorderWidth * -1, BorderWidth * -1);

            SolidBrush b;
            

            
            if (pressed == true)
            {
                
                b = new SolidBrush(Color.DarkGray);
            }
            else
            {
                b = new SolidBrush(this.ForeColor);
            }

            if (Selected == false)
            {
                // An unselected button always gets a dark gray brush, replacing the pressed or
                // released choice above.
                b = new SolidBrush(Color.DarkGray);
            }
            
          
            // A non-empty TextSecondary splits the area into two half-height lines; otherwise Text
            // is centered in the full client rectangle.
            if (TextSecondary != null
                && TextSecondary != "")
            {
                Rectangle rectFirstLine = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height / 2);
                // The second line starts at rect.Height/2 + 4, measured from 0 rather than from
                // rect.Y. With a 40-pixel client and BorderWidth 1, rect is 38 high, so the lines
                // start at y=1 and y=23 and are each 19 high.
                Rectangle rectSecondLine = new Rectangle(rect.X, rect.Height/2+4, rect.Width, rect.Height / 2);

                    // Here a selected button draws its first line in dark gray, while the painted
                    // overload uses ForeColor.
                    if (Selected)
                    {
                        g.DrawString(Text, Font, new SolidBrush(Color.DarkGray), rectFirstLine, format);
                        g.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(textSecondaryColor), rectSecondLine, format);
                    }
                    else
                    {
                        if (pressed)
                        {
                            g.DrawString(Text, Font, b, rectFirstLine, format);
                            g.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(textSecondaryColor), rectSecondLine, format);
                        }
                        else
                        {
                            g.DrawString(Text, Font, new SolidBrush(ForeColor), rectFirstLine, format);
                            g.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(Darken(textSecondaryColor)), rectSecondLine, format);
                        }
                    }
                }
                else
                {
                    // The shadow is drawn first, two pixels left and down, so the main text
                    // overlays it; it is skipped when the button is unselected.
                    if (TextShadow && Selected)
                    {
                        g.DrawString(Text, Font, new SolidBrush(Darken(Color.DarkGray)), new Rectangle(ClientRectangle.X - 2, ClientRectangle.Y + 2, ClientRectangle.Width, ClientRectangle.Height), format);
                    }
                    SolidBrush gb = new SolidBrush(this.ForeColor);
       
                    // Text turns gray for unselected or pressed buttons only when there is no
                    // Image; with an image it stays ForeColor.
                    if ((Selected == false) ||
                        (pressed == true))
                    {
                        if (Image == null)
                        {
                            gb = new SolidBrush(Color.DarkGray);
                        }
                    }
                     
                    g.DrawString(Text, Font, gb, new Rectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height), format);
                }
            g.Dispose();
        }

        /// <summary>
        /// Draws the image, the text and the optional knob into pe.Graphics and hands pe back, so
        /// OnPaint can pass the same arguments on to the base class. Unlike the public overload, it
        /// shrinks fonts that are too wide to fit and has no zero-width check.
        /// </summary>
        private PaintEventArgs DrawButton(bool pressed, PaintEventArgs pe)
        {
            Bitmap bmap = null;

            if (pressed == true)
            {
                bmap = (Bitmap)this.ImagePressed;
                this.currentImage = -1;
            }
            else
            {
                bmap = (Bitmap)this.Image;
                this.currentImage = 1;
            }

           if(Selected == false)
            {
                if(ImageNotSelected != null)
                {
                    bmap = (Bitmap)ImageNotSelected;
                   
                }
                else
                {
                    bmap = (Bitmap)Image;
                }
            }

            Rectangle rectImageDest = new Rectangle(0,0,ClientRectangle.Width, ClientRectangle.Height);
            ImageAttributes imageAttributes = new ImageAttributes();

            if (bmap != null)
            {
                pe.Graphics.DrawImage(bmap, rectImageDest, ClientRectangle.X, ClientRectangle.Y,
                    bmap.Width, bmap.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            imageAttributes.Dispose();

            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoClip;

            Rectangle rect = ClientRectangle;
            rect.Inflate(BorderWidth * -1, BorderWidth * -1);
#region draw text
            
            if (TextSecondary != null
                && TextSecondary != "")
            {
                Rectangle rectFirstLine = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height / 2);
                Rectangle rectSecondLine = new Rectangle(rect.X, rect.Height / 2 + 4, rect.Width, rect.Height / 2);

                SizeF size;
                size = pe.Graphics.MeasureString(this.Text, this.Font);

                    // make sure the text fits within the Client rectangle

                    if (size.Width > rectFirstLine.Width)
                    {

                        // Each pass measures with the current font and then replaces Font with one
                        // a point smaller, repeating while the last measurement was too wide and
                        // the new size is at least 6. A 12-point caption that is too wide at 12
                        // and 11 but fits at 10 leaves Font at 9. The smaller font stays on the
                        // control for later paints.
                        do
                        {
                            size = pe.Graphics.MeasureString(this.Text, this.Font); ;
                            Font = new Font(Font.Name, Font.Size - 1, FontStyle.Bold);
                        } while (size.Width > rectFirstLine.Width && Font.Size >= 6);
                    }


                    size = pe.Graphics.MeasureString(TextSecondary, textSecondaryFont);
                    // make sure the text fits within the Client rectangle

                    if (size.Width > rectSecondLine.Width)
                    {

                        // The second line is fitted the same way against rectSecondLine, shrinking
                        // TextSecondaryFont through its setter, which also calls Refresh.
                        do
                        {
                            size = pe.Graphics.MeasureString(TextSecondary, TextSecondaryFont);
                            TextSecondaryFont = new Font(TextSecondaryFont.Name, TextSecondaryFont.Size - 1, FontStyle.Bold);
                        } while (size.Width > rectSecondLine.Width && TextSecondaryFont.Size >= 6);
                    }

                    // In the two-line layout, the shadow sits two pixels below each line and is
                    // drawn whether or not the button is selected.
                    if (TextShadow)
                    {
                       
                        pe.Graphics.DrawString(Text, Font, new SolidBrush(Color.DarkGray), new Rectangle(rectFirstLine.X, rectFirstLine.Y + 2, rectFirstLine.Width, rectFirstLine.Height), format);
                        pe.Graphics.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(Color.DarkGray), new Rectangle(rectSecondLine.X, rectSecondLine.Y+2, rectSecondLine.Width, rectSecondLine.Height), format);
                    }
                    
                    if (Selected)
                    {
                        pe.Graphics.DrawString(Text, Font, new SolidBrush(ForeColor), rectFirstLine, format);
                        pe.Graphics.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(textSecondaryColor), rectSecondLine, format);
                    }
                    else
                    {
                        // An unselected but pressed button draws its first line in BackColor; an
                        // unselected, unpressed one darkens both lines through Darken.
                        if (pressed)
                        {
                           
                            pe.Graphics.DrawString(Text, Font, new SolidBrush(BackColor), rectFirstLine, format);
                            pe.Graphics.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(textSecondaryColor), rectSecondLine, format);
                        }
                        else
                        {
                            pe.Graphics.DrawString(Text, Font, new SolidBrush(Darken(ForeColor)), rectFirstLine, format);
                            pe.Graphics.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(Darken(textSecondaryColor)), rectSecondLine, format);
                        }
                    }
                }
                else
                {
                    SizeF sizesingle = pe.Graphics.MeasureString(this.Text, this.Font);

                    // make sure the text fits within the Client rectangle

                    if (sizesingle.Width > ClientRectangle.Width)
                    {

                        // Same fitting loop as above, but measured against the whole client width
                        // rather than the border-inset rectangle.
                        do
                        {
                            sizesingle = pe.Graphics.MeasureString(this.Text, this.Font); ;
                            Font = new Font(Font.Name, Font.Size - 1, FontStyle.Bold);
                        } while (sizesingle.Width > ClientRectangle.Width && Font.Size >= 6);
                    }

                    if (TextShadow && Selected)
                    {
                        pe.Graphics.DrawString(Text, Font, new SolidBrush(Darken(Color.DarkGray)), new Rectangle(ClientRectangle.X - 2, ClientRectangle.Y + 2, ClientRectangle.Width, ClientRectangle.Height), format);
                    }
                    SolidBrush gb = new SolidBrush(this.ForeColor);

                    if ((Selected == false) ||
                        (pressed == true))
                    {
                        if (Image == null)
                        {
                            gb = new SolidBrush(Color.DarkGray);
                        }
                    }

                    pe.Graphics.DrawString(Text, Font, gb, new Rectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height), format);
                }

            Rectangle rectKnob = ClientRectangle;

            #region draw left edge knob

            if (ShowKnob)
            {
                const int knobWidth = 12;
                
               
                // The knob is a circle at the left edge, centered vertically and sized to a third
                // of the height, capped at 12 pixels. For a 60-pixel-high button, relHeight is 19,
                // knobY is 20 and the circle is 12 across.
                int relHeight = (int)(rectKnob.Height*0.33);
                int knobY = (rectKnob.Height - relHeight) / 2;
                int knobSize = (int)Math.Min(knobWidth, relHeight);
                // Selected knobs use BorderColor; unselected ones are painted in BackColor.
                if (Selected)
                {
                    SolidBrush bEllipse = new SolidBrush(borderColor);
                    try
                    {
                        pe.Graphics.FillEllipse(bEllipse, rectKnob.X, knobY, knobSize, knobSize);
                    }
                    finally
                    {
                        if (bEllipse != null) bEllipse.Dispose();
                    }
                }
                else
                {
                    SolidBrush bEllipse= new SolidBrush(BackColor);
                    try
                    {
                        pe.Graphics.FillEllipse(bEllipse, rectKnob.X, knobY, knobSize, knobSize);
                    }
                    finally
                    {
                        if (bEllipse != null) bEllipse.Dispose();
                    }

                }
                rectKnob.X += knobWidth;
                rectKnob.Width -= knobWidth;
            }

            #endregion

            return pe;
        }
#endregion

        /// <summary>
        /// Any running timer is stopped and disposed before a new 500 ms one is created, so
        /// repeated calls leave only one timer flipping Selected. While flashing, input is ignored
        /// whenever Selected is false.
        /// </summary>
        public void FlashStart()
        {
            wasSelected = Selected;
            if (flashTimer != null) { flashTimer.Enabled = false; flashTimer.Dispose(); }
            flashTimer = new Timer();
            flashTimer.Interval = 500;
            flashTimer.Tick += new EventHandler(flashTimer_Tick);
            flashTimer.Enabled = true;
        }

        /// <summary>
        /// Stops the timer and always leaves the button selected, whatever its state was before
        /// FlashStart.
        /// </summary>
        public void FlashStop()
        {
            if (flashTimer != null)
            {
                flashTimer.Enabled = false;
                flashTimer.Dispose();
                flashTimer = null;
            }
            
            Selected = true;
            
        }

        private void flashTimer_Tick(Object sender, EventArgs e)
        {
            // The Selected setter repaints, so the button alternates between its selected and
            // not-selected look on every tick.
            Selected = !Selected;
        }

    }
}
