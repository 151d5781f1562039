/*
 * A Windows Forms control that shows a status light as one of five caller-supplied images,
 * stretched over the client area, with text centered on top. SetValues sets the text, color and
 * flashing, draws once, then starts or stops a 500 ms timer. Each tick alternates between the
 * chosen color's image (with a tap sound) and the off image. All drawing goes straight onto the
 * control's surface through Draw, which OnPaint, Stop and the timer call. The image for a color
 * must be assigned before that color is drawn, because Draw casts it to Bitmap and reads its size.
 */
namespace SolriDor.Panoramic.WinCE
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// Property setters for text, secondary text, font, darkening and border width call Refresh, so
    /// the control repaints through OnPaint as soon as any of them changes.
    /// </summary>
    public class StatusIndicator : Control
    {
        public enum IndicatorColor
        {
            Off,
            Blue,
            Green,
            Red,
            Yellow
        }

        #region Properties

        private Timer flashTimer = new Timer();

        private bool flash;

        /// <summary>
        /// Blink phase read and flipped by each timer tick. It starts false, so the first tick
        /// after Start shows the off image.
        /// </summary>
        private bool on;

        private IndicatorColor colorState;

        private string textSecondary = "";

        /// <summary>
        /// Secondary text and its font are stored and trigger a repaint, but Draw only renders
        /// Text.
        /// </summary>
        private Font textSecondaryFont = new Font("Tahoma", 14, FontStyle.Bold);

        /// <summary>
        /// Multiplier applied by Darken to the HSV value component; 0.33 keeps about a third of the
        /// brightness.
        /// </summary>
        private double darken = 0.33;

        private int borderWidth = 1;

        private Bitmap bmDoubleBuffer;

        private Image imageOff;

        private Image imageRed;

        private Image imageBlue;

        private Image imageGreen;

        private Image imageYellow;

        private System.ComponentModel.IContainer components;

        public bool Flash
        {
            get { return flash; }
            set { flash = value; }
        }

        private bool On
        {
            get { return on; }
            set { on = value; }
        }

        public IndicatorColor ColorState
        {
            get { return colorState; }
            set { colorState = value; }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
                this.Refresh();
            }
        }

        public string TextSecondary
        {
            get
            {
                return textSecondary;
            }

            set
            {
                textSecondary = value;
                this.Refresh();
            }
        }

        public Font TextSecondaryFont
        {
            get 
            {
                return textSecondaryFont; 
            }
            
            set 
            {
                textSecondaryFont = value;
                this.Refresh();
            }
        }

        public double DarkenAmount
        {
            get
            {
                return darken;
            }

            set
            {
                darken = value;
                this.Refresh();
            }
        }

        public int BorderWidth
        {
            get
            {
                return borderWidth;
            }
            
            set
            {
                borderWidth = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// The getter creates a buffer the size of the client area on first use. Assigning through
        /// the setter disposes any previous buffer before storing the new one.
        /// </summary>
        private Bitmap DoubleBufferImage
        {
            get
            {
                // init if null
                if (bmDoubleBuffer == null)
                {
                    bmDoubleBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
                }

                // return reference
                return bmDoubleBuffer;
            }

            set 
            {
                // Get rid of old buffer
                if (bmDoubleBuffer != null)
                {
                    bmDoubleBuffer.Dispose();
                }

                // assign NEW value
                bmDoubleBuffer = value;
            }
        }
        #endregion

        public StatusIndicator()
        {
            InitializeComponent();

            // Builds a bold copy of the inherited font with the same name and size, so the main
            // text draws in bold.
            Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
        }

        public Image ImageOff
        {
            get { return imageOff; }
            set { imageOff = value; }
        }

        public Image ImageRed
        {
            get { return imageRed; }
            set { imageRed = value; }
        }

        public Image ImageBlue
        {
            get { return imageBlue; }
            set { imageBlue = value; }
        }

        public Image ImageGreen
        {
            get { return imageGreen; }
            set { imageGreen = value; }
        }

        public Image ImageYellow
        {
            get { return imageYellow; }
            set { imageYellow = value; }
        }

        /// <summary>
        /// textAltColor is accepted but not stored. Update forces the pending repaint from setting
        /// Text to complete before the timer is started or stopped.
        /// </summary>
        public void SetValues(string text,
                                Color textColor,
                                Color textAltColor,
                                IndicatorColor color, 
                                bool willFlash
                                )
        {
            Text = text;
            ForeColor = textColor;
            ColorState = color;
            Flash = willFlash;

            // draw
            Draw(ColorState);
            Update();
            if (Flash)
            {
                Start();
            }
            else
            {
                Stop();
            }        
        }

        /// <summary>
        /// Calling Stop first redraws the steady color and disables any existing timer, so repeated
        /// Start calls leave only the newest timer ticking.
        /// </summary>
        public void Start()
        {
            // stop 
            Stop();
            
            // Inits flashTimer member variable.
            flashTimer = new Timer();
            flashTimer.Interval = 500;
            flashTimer.Tick += new EventHandler(flashTimer_Tick); 
            flashTimer.Enabled = true;
        }

        /// <summary>
        /// Redraws the steady color first, so a light stopped during its off phase does not stay
        /// dark.
        /// </summary>
        public void Stop()
        {
            Draw(ColorState);
            flashTimer.Enabled = false;
        }

        public Color Darken(Color c)
        {
            ColorHandler.RGB rgb = new ColorHandler.RGB(c.R, c.G, c.B);
            ColorHandler.HSV hsv = ColorHandler.RGBtoHSV(rgb);
            // The value is scaled and truncated to an int. For example, a value of 90 with the
            // default 0.33 gives 29.7, which becomes 29. Hue and saturation are unchanged.
            hsv.value = (int)((float)hsv.value * DarkenAmount);

            return ColorHandler.HSVtoColor(hsv);
        }

        #region private Members
        private void Draw(IndicatorColor color)
        {
            // get graphics object
            Graphics graphics = CreateGraphics();

            // get the appropriate image.
            Bitmap image = null;
            // Off and any other enum value fall through to ImageOff.
            switch (color)
            {
                case IndicatorColor.Blue:
                    image = (Bitmap)ImageBlue;
                    break;

                case IndicatorColor.Green:
                    image = (Bitmap)ImageGreen;
                    break;

                case IndicatorColor.Red:
                    image = (Bitmap)ImageRed;
                    break;

                case IndicatorColor.Yellow:
                    image = (Bitmap)ImageYellow;
                    break;

                default:
                    image = (Bitmap)ImageOff;
                    break;
            }

            Rectangle destRect = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);

            System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();

            // Stretches the whole source image, from pixel (0,0) to its full width and height,
            // onto the full client rectangle, whatever the image's own size.
            graphics.DrawImage(image, destRect, ClientRectangle.X, ClientRectangle.Y, image.Width, image.Height, GraphicsUnit.Pixel, imageAttr);

            // The text is centered both ways on a single line, so long text is clipped at the
            // edges rather than wrapped.
            StringFormat sFormat = new StringFormat();
            sFormat.Alignment = StringAlignment.Center;
            sFormat.LineAlignment = StringAlignment.Center;
            sFormat.FormatFlags = StringFormatFlags.NoWrap;
            Rectangle textDestRect = ClientRectangle;
            textDestRect.Inflate((BorderWidth * -1), (BorderWidth * -1));
            using (SolidBrush textBrush = new SolidBrush(ForeColor))
            {
                // Draws with ForeColor and the control's Font over the whole client rectangle, on
                // top of the image just drawn.
                graphics.DrawString(Text, Font, textBrush, ClientRectangle, sFormat);
            }

            sFormat.Dispose();
            imageAttr.Dispose();
            graphics.Dispose();
        }

        /// <summary>
        /// Ticks alternate phases. When On is true, the colored image is shown and a tap plays.
        /// When it is false, the off image is shown. One full on/off cycle spans two 500 ms ticks.
        /// </summary>
        private void flashTimer_Tick(object sender, EventArgs e)
        {
            if (On)
            {
                Draw(ColorState);
                PanSounds.PlayTap();
            }
            else
            {
                Draw(IndicatorColor.Off);
            }

            On = !On;
            // Flushes any pending paint so the blink phase appears immediately.
            Update();
        }
        #endregion

        #region Overrides

        protected override void OnResize(EventArgs e)
        {
            // The size is read from ClientSize after the resize, and the setter disposes the
            // buffer sized for the old dimensions.
            DoubleBufferImage = new Bitmap(ClientSize.Width, ClientSize.Height);
            base.OnResize(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Repaints on focus changes so the light is redrawn over anything the system painted
            // during the focus change.
            Refresh();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The image and text are redrawn on every paint, before the base handler raises Paint
            // for any subscribers.
            Draw(ColorState);
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }

            // Disables and disposes the flash timer so no tick draws on a disposed control.
            // Assigning null releases the buffer bitmap through the DoubleBufferImage setter.
            if (disposing)
            {
                flashTimer.Enabled = false;
                flashTimer.Dispose();
                DoubleBufferImage = null;
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ResumeLayout(false);
        }
        #endregion
    }
}
