/*
 * Scrolls one line of text leftward across the control. A timer started in the constructor moves
 * the draw position left by ScrollPixelAmount pixels on each tick and invalidates. OnPaint then
 * draws the text at that position, wrapping it back to the right edge once it has fully left on
 * the left.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    public class ScrollingText : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Timer scrollTimer;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScrollingText));
            this.scrollTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // ScrollingText
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "ScrollingText";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }
        #endregion Component Designer generated code
        /// <summary>
        /// X coordinate of the text's left edge; it stays at 10 until TextScroll is first set,
        /// which moves it to the right edge.
        /// </summary>
        private int position = 10;
        private String textScroll = "";
        private int scrollAmount = 10;
        public string TextScroll
        {
            set
            {
                textScroll = value;
                position = this.Width;
                this.Invalidate();
            }
            get
            {
                return textScroll;
            }
        }
        public int ScrollTimeInterval
        {
            set
            {
                scrollTimer.Interval = value;
            }
            get
            {
                return scrollTimer.Interval;
            }
        }
        public int ScrollPixelAmount
        {
            set
            {
                scrollAmount = value;
            }
            get
            {
                return scrollAmount;
            }
        }


        public ScrollingText()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            scrollTimer.Tick += new EventHandler(scrollTimer_Tick);

            // Scrolling starts as soon as the control is built.
            scrollTimer.Enabled = true;
        }
        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            position -= scrollAmount;
            this.Invalidate();
        }

        /// <summary>
        /// Left empty so the background is not erased separately; OnPaint fills it itself when it
        /// clears the off-screen bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A Bitmap cannot be created with zero width, so such paints are skipped.
            if (e.ClipRectangle.Width == 0)
                return;

            base.OnPaint(e);

			// Wraps once the text has completely left. With width 200, text 150 wide and a step of
			// 10, position goes 200, 190, and so on, reaching -160 after 36 ticks. That is below
			// -150, so it resets to 200.
			if (position < -(int)e.Graphics.MeasureString(textScroll, this.Font).Width)
			{
				position = (this.Width);
			}
			// Drawing into a bitmap and copying it in one call avoids the flicker of clearing and
			// drawing text straight on screen.
			using (Bitmap bitmap = new Bitmap(e.ClipRectangle.Width, e.ClipRectangle.Height))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(this.BackColor);
				g.DrawString(textScroll, this.Font, new SolidBrush(this.ForeColor), position, 0);
				e.Graphics.DrawImage(bitmap, 0, 0);
			}
        }

    }
}
