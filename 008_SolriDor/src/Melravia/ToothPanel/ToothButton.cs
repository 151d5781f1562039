/*
 * Draws a clickable tooth as a WinForms button whose bitmap is tinted by a capture-workflow state,
 * with the tooth number and an optional sequence badge painted on top. The ToothState setter is
 * the only place that picks the tint: it copies one of the per-state colour fields into colorPaint
 * and forces a repaint, and OnPaint reads colorPaint to build a colour matrix. Selection, hover
 * and click handlers change the state only while it compares below SequenceState.ReadyForCapture.
 * Once outside code moves the tooth into a state at or past that point, mouse activity no longer
 * changes its colour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SolriDor.Common;

namespace Melravia.ToothPanel
{
    [Serializable]
    [Localizable(true)]
    public class ToothButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// Disposed in Dispose only when it has been assigned, which is why Dispose checks it for
        /// null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Bitmap tinted and drawn by OnPaint; the property setter keeps the reference it is given.
        /// </summary>
        private System.Drawing.Bitmap activeImage;
        private System.Drawing.Bitmap missingImage;

        /// <summary>
        /// Starts true while toothState starts Stateless, so the flag and the painted colour can
        /// disagree until ToothSelected or ToothState is first assigned.
        /// </summary>
        private bool selected = true;
        private string toothNumber = "";
        private string toothNumberDICOM = "";
        [Browsable(false)]
        private int sequenceNumber = -1;

        private bool missing = false;
        private int toothPositionFromCenter;

        private bool isToothLeft = false;
        private bool isToothAnterior = false;
        private bool isToothMaxillary = false;

        /// <summary>
        /// Current tint read by OnPaint; only the ToothState setter writes it, so it starts as
        /// SlateGray to match the Stateless start state.
        /// </summary>
        private Color colorPaint = Color.SlateGray;
        private Color colorSelected = Color.White;
        private Color colorHovered = Color.LightSteelBlue;
        /// <summary>
        /// Has no property of its own; the ColorDeselected setter writes it too, so stateless and
        /// deselected teeth always share a colour once that property is set.
        /// </summary>
        private Color colorStateless = Color.SlateGray;
        private Color colorDeselected = Color.SlateGray;
        private Color colorReadyForCapture = Color.Orange;
        private Color colorWaitingForXray = Color.Orange;
        private Color colorWaitingForXrayBlink = Color.NavajoWhite;
        private Color colorPaused = Color.Violet;
        private Color colorPausedBlink = Color.Thistle;
        private Color colorCaptured = Color.LawnGreen;
        private Color colorCapturingImage = Color.Yellow;
        private Color colorError = Color.Crimson;
        /// <summary>
        /// Its ordering is used by comparisons against ReadyForCapture to separate interactive
        /// states from capture states.
        /// </summary>
        private SequenceState toothState = SequenceState.Stateless;

        public delegate void ToothSelectedChangedHandler(object sender, bool ToothSelected);

        public ToothButton()
        {
            InitializeComponent();
        }

        public ToothButton(ToothButton tb)
        {
            InitializeComponent();
            // Replaces the ControlText back colour that InitializeComponent has just set.
            this.BackColor = Color.Transparent;
            this.Size = tb.Size;
            this.Location = tb.Location;
            this.Text = tb.Text;
            this.TextAlign = tb.TextAlign;
            this.ToothNumber = tb.ToothNumber;
            this.ToothPositionFromCenter = tb.ToothPositionFromCenter;
            this.SequenceNumber = tb.SequenceNumber;
            // Assigned while the new button is still Stateless, so the setter turns the copied
            // flag into Selected or Deselected if Stateless sorts below ReadyForCapture; the
            // source's ToothState, colours, ToothNumberDICOM and ForeColor are not copied.
            this.ToothSelected = tb.ToothSelected;
            this.ToothMissing = tb.ToothMissing;
            // Both bitmaps are shared by reference with the source button, because the setters
            // just store what they are given.
            this.ToothMissingImage = tb.ToothMissingImage;
            this.ToothImage = tb.ToothImage;
            this.IsToothLeft = tb.IsToothLeft;
            this.IsToothAnterior = tb.IsToothAnterior;
            this.IsToothMaxillary = tb.IsToothMaxillary;
        }

        /// <summary>
        /// Dispose overridden
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Clean up any resources being used.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// name InitializeComponent
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToothButton));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.ControlText;
            this.FlatAppearance.BorderSize = 0;
            this.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.ForeColor = System.Drawing.Color.Yellow;
            this.UseVisualStyleBackColor = false;
            this.MouseLeave += new System.EventHandler(this.ToothButton_MouseLeave);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ToothButton_MouseClick);
            this.MouseEnter += new System.EventHandler(this.ToothButton_MouseEnter);
            this.ResumeLayout(false);
        }
        #endregion
        #region Properties
        /// <summary>
        /// pname ToothNumber
        /// sets the tooth number to a string
        /// </summary>
        [Category("Appearance"),Browsable(true)]
        public string ToothNumber
        {
            get { return toothNumber; }
            set { toothNumber = value; }
        }
        /// <summary>
        /// pname ToothNumberDICOM
        /// sets the DICOM tooth number to a string
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public string ToothNumberDICOM
        {
            get { return toothNumberDICOM; }
            set { toothNumberDICOM = value; }
        }
        [Browsable(true), Category("Appearance")]
        public int ToothPositionFromCenter
        {
            get { return toothPositionFromCenter; }
            set { toothPositionFromCenter = value; }
        }
        public int SequenceNumber
        {
            get { return sequenceNumber; }
            set { sequenceNumber = value; }
        }

        /// <summary>
        /// pname ToothSelected
        /// sets whether the tooth is selected
        /// </summary>
        /// <Remarks>
        /// Defaults to selected.
        /// </Remarks>
        [Browsable(true), Category("Appearance")]
        public bool ToothSelected
        {
            get
            {
                return selected;
            }
            set
            {
                // The flag is stored even in capture states, so a later return to an interactive
                // state can rely on it.
                selected = value;
                // In a capture state the colour is left alone, so selecting or deselecting during
                // a capture does not overwrite the capture colour.
                if (this.ToothState < SequenceState.ReadyForCapture)
                {
                    if (selected)
                    {
                        ToothState = SequenceState.Selected;
                    }
                    else
                    {
                        ToothState = SequenceState.Deselected;
                    }
                    // Redundant with the Update inside the ToothState setter, but harmless since
                    // the area is already painted.
                    this.Update();
                }
            }
        }

        /// <summary>
        /// pname ToothMissing
        /// sets whether the tooth is missing
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public bool ToothMissing
        {
            get
            {
                return missing;
            }
            set
            {
                missing = value;
            }
        }
        /// <summary>
        /// pname ToothMissingImage
        /// sets the missing tooth image to a Bitmap
        /// </summary>
        [Category("Appearance")]
        public Bitmap ToothMissingImage
        {
            get { return missingImage; }
            set { missingImage = value; }
        }
        /// <summary>
        /// pname ToothImage
        /// sets the tooth image to a Bitmap
        /// </summary>
        [Category("Appearance")]
        public Bitmap ToothImage
        {
            get { return activeImage; }
            set { activeImage = value; }
        }
        /// <summary>
        /// pname IsToothLeft
        /// sets whether the tooth is on the left side
        /// </summary>
        [Category("Appearance")]
        public bool IsToothLeft
        {
            get { return isToothLeft; }
            set { isToothLeft = value; }
        }
        /// <summary>
        /// pname IsToothAnterior
        /// sets whether the tooth is anterior
        /// </summary>
        [Category("Appearance")]
        public bool IsToothAnterior
        {
            get { return isToothAnterior; }
            set { isToothAnterior = value; }
        }
        /// <summary>
        /// pname IsToothMaxillary
        /// sets whether the tooth is maxillary
        /// </summary>
        [Category("Appearance")]
        public bool IsToothMaxillary
        {
            get { return isToothMaxillary; }
            set { isToothMaxillary = value; }
        }
        /// <summary>
        /// pname ColorSelected
        /// sets the color of a selected tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorSelected
        {
            get { return colorSelected; }
            set
            {
                // Only requests a repaint; colorPaint keeps the old colour until ToothState is
                // assigned again, even if the tooth is already Selected.
                colorSelected = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorHovered
        /// sets the color of a hovered tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorHovered
        {
            get { return colorHovered; }
            set
            {
                colorHovered = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorDeselected
        /// sets the color of a deselected or stateless tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorDeselected
        {
            get { return colorDeselected; }
            set
            {
                colorDeselected = value;
                // Keeps the stateless colour equal to the deselected one, since no other member
                // writes colorStateless.
                colorStateless = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorReadyForCapture
        /// sets the color of a tooth ready for capture
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorReadyForCapture
        {
            get { return colorReadyForCapture; }
            set
            {
                colorReadyForCapture = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorWaitingForXray
        /// sets the color of a tooth waiting for the X-ray
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorWaitingForXray
        {
            get { return colorWaitingForXray; }
            set
            {
                colorWaitingForXray = value;
                Invalidate();
            }
        }

        /// <summary>
        /// pname ColorWaitingForXrayBlink
        /// sets the blink color of a tooth waiting for the X-ray
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorWaitingForXrayBlink
        {
            get { return colorWaitingForXrayBlink; }
            set
            {
                colorWaitingForXrayBlink = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorPaused
        /// sets the color of a paused tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorPaused
        {
            get { return colorPaused; }
            set
            {
                colorPaused = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorPausedBlink
        /// sets the blink color of a paused tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorPausedBlink
        {
            get { return colorPausedBlink; }
            set
            {
                colorPausedBlink = value;
                Invalidate();
            }
        }

        /// <summary>
        /// pname ColorCaptured
        /// sets the color of a captured tooth
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorCaptured
        {
            get { return colorCaptured; }
            set
            {
                colorCaptured = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorCapturingImage
        /// sets the color of a tooth whose image is being captured
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorCapturingImage
        {
            get { return colorCapturingImage; }
            set
            {
                colorCapturingImage = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ColorError
        /// sets the color of a tooth in error
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public Color ColorError
        {
            get { return colorError; }
            set
            {
                colorError = value;
                Invalidate();
            }
        }
        /// <summary>
        /// pname ToothState
        /// sets the tooth state  with the paint color 
        /// </summary>
        [Browsable(true), Category("Behavior")]
        public SequenceState ToothState
        {
            get
            {
                return toothState;
            }
            set
            {
                // Each branch copies the matching colour; the getters used here just return their
                // fields.
                toothState = value;
                switch (toothState)
                {
                    case SequenceState.Stateless:
                        colorPaint = colorStateless;
                        break;
                    case SequenceState.Selected:
                        colorPaint = ColorSelected;
                        break;
                    case SequenceState.Deselected:
                        colorPaint = ColorDeselected;
                        break;
                    case SequenceState.Hovered:
                        colorPaint = ColorHovered;
                        break;
                    case SequenceState.ReadyForCapture:
                        colorPaint = ColorReadyForCapture;
                        break;
                    case SequenceState.WaitingForXray:
                        colorPaint = ColorWaitingForXray;
                        break;
                    case SequenceState.WaitingForXrayBlink:
                        colorPaint = ColorWaitingForXrayBlink;
                        break;
                    case SequenceState.Paused:
                        colorPaint = ColorPaused;
                        break;
                    case SequenceState.PausedBlink:
                        colorPaint = ColorPausedBlink;
                        break;
                    case SequenceState.CapturingImage:
                        colorPaint = ColorCapturingImage;
                        break;
                    case SequenceState.Captured:
                        colorPaint = ColorCaptured;
                        break;
                    // Any state value without a case, including ones added to the enum later,
                    // paints in the error colour.
                    default:
                        colorPaint = ColorError;
                        break;
                }
                // Invalidate(true) also marks child controls, and Update then paints at once
                // instead of waiting for the message loop, so blink states alternate visibly.
                Invalidate(true);
                Update();
            }
        }
        #endregion Properties

        /// <summary>
        /// Any exception while painting is logged and swallowed, so a bad bitmap or font leaves the
        /// button partly drawn instead of stopping the UI thread.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                // Only the background is painted; base.OnPaint is not called, so the standard
                // button face and its Text are never drawn.
                base.OnPaintBackground(pe);
                Graphics g = pe.Graphics;
                if (ToothImage != null)
                {
                     // Each channel is scaled by its 0 to 1 fraction, for example LawnGreen (124,
                     // 252, 0) gives r 0.486, gr 0.988 and b 0, which removes all blue; White
                     // leaves the bitmap unchanged.
                     float r = (float)colorPaint.R / 255;
                    float gr = (float)colorPaint.G / 255;
                    float b = (float)colorPaint.B / 255;
                    float alpha = (float)colorPaint.A / 255;
                    float[][] colorMatrixElements = {
                                    new float[]{r,  0,  0,  0, 0},
                                    new float[]{0,  gr,  0,  0, 0},
                                    new float[]{0,  0,  b,  0, 0},
                                    new float[]{0,  0,  0, alpha, 0},
                                    new float[]{0, 0, 0, 0, 1}};

                    ColorMatrix cm = new ColorMatrix(colorMatrixElements);
                    ImageAttributes ia = new ImageAttributes();
                    ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                    // Copies the 90 by 255 pixel region at the bitmap's top-left corner, stretched
                    // to the whole control size through the tinting attributes.
                    g.DrawImage(ToothImage, new Rectangle(new Point(0, 0), Size), 0, 0, 90, 255, GraphicsUnit.Pixel, ia);
                }
                // Font for tooth number draw, sized from the tooth width
                using (Font textFont = new Font("Tahoma", Math.Max(4,(float)Width * 0.25f), FontStyle.Bold))
                {
                    // Defind color to draw text
                    Color textColor = ForeColor;
                    // Disabled teeth draw their number in gray regardless of ForeColor.
                    if (!Enabled)
                    {
                        textColor = Color.Gray;
                    }

                    // Declare ref to SolidBrush
                    using (Brush textBrush = new SolidBrush(textColor))
                    {
                        // Measured with a wrap width of 75 percent of the control, then centred
                        // horizontally: Width 40 and a 14-wide string give x = (40 - 14) / 2 = 13.
                        SizeF sz = g.MeasureString(ToothNumber.ToString(), textFont, (int)((float)Width * 0.75f));
                        // Maxillary teeth show the number at the top edge, the others near the
                        // bottom.
                        if (IsToothMaxillary)
                        {
                            g.DrawString(ToothNumber.ToString(), textFont, textBrush, new PointF((int)((Width - sz.Width) / 2), 0));
                        }
                        else
                        {
                            // Starts the text at 78 percent of the height, for example y 78 on a
                            // 100-pixel-high button.
                            g.DrawString(ToothNumber.ToString(), textFont, textBrush, new PointF((int)((Width - sz.Width) / 2), (float)Height * 0.78f));
                        }
                    }
                }

                // Draw the capture sequence number of the tooth
                if (SequenceNumber > 0)
                {
                    // The badge side is 60 percent of the width, for example 24 for Width 40.
                    int circleDiameter = (int)((float)Width * 0.6);
                    Size circleSize = new Size(circleDiameter, circleDiameter);
                    // Centres the badge in the client area: a 40 by 100 client with side 24 gives
                    // x = 20 - 12 = 8 and y = 50 - 12 = 38.
                    Rectangle circleRect = new Rectangle(
                        this.ClientRectangle.Width / 2 - circleSize.Width / 2 + this.ClientRectangle.X,
                        this.ClientRectangle.Height / 2 - circleSize.Height / 2 + this.ClientRectangle.Y,
                        circleSize.Width,
                        circleSize.Height);

                    using (SolidBrush br = new SolidBrush(Color.Yellow))
                    {
                        // The badge is a filled square the size of circleRect, drawn over the
                        // tinted image and the tooth number.
                        g.FillRectangle(br, circleRect);
                    }

                    // Font size is 45 percent of the badge side, for example 10.8 points for a
                    // 24-pixel badge.
                    using (Font f = new Font("Tahoma", circleRect.Width * .45f, FontStyle.Bold))
                    {
                        StringFormat drawFormat = new StringFormat(StringFormatFlags.NoWrap);
                        drawFormat.Alignment = StringAlignment.Center;
                        drawFormat.LineAlignment = StringAlignment.Center;
                        using (SolidBrush br2 = new SolidBrush(Color.Black))
                        {
                            g.DrawString(SequenceNumber.ToString(), f, br2, circleRect, drawFormat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, without the stack trace.
                MelraviaTrace.TraceError("ToothButton Paint: " + ex.Message);
            }
        }
        private void ToothButton_MouseEnter(object sender, EventArgs e)
        {
            // Teeth that are part of a capture do not react to hovering
            if (this.ToothState < SequenceState.ReadyForCapture)
            {
                // Hover recolours the tooth but leaves the selected flag untouched, so MouseLeave
                // can restore the colour from it.
                this.ToothState = SequenceState.Hovered;
            }
        }

        private void ToothButton_MouseLeave(object sender, EventArgs e)
        {
            // Teeth that are part of a capture do not react to hovering
            if (this.ToothState < SequenceState.ReadyForCapture)
            {
                // Assigning the flag to itself reruns the setter, which recomputes Selected or
                // Deselected and so undoes Hovered; this needs Hovered to compare below
                // ReadyForCapture, or the guard here stops it.
                ToothSelected = ToothSelected;
            }
        }

        private void ToothButton_MouseClick(object sender, MouseEventArgs e)
        {
            // A tooth marked missing ignores clicks entirely, so its selection cannot change by
            // mouse.
            if (missing) 
            {
                return;
            }

            if (ToothState < SequenceState.ReadyForCapture)
            {
                // Toggles via the property so the state and colour follow; during a capture,
                // clicks do nothing.
                ToothSelected = !ToothSelected;
            }
        }

        /// <summary>
        /// Synopsis:   Quick and dirty toggle of the tooth missing property.
        /// </summary>
        /// <param name="sender">Object that is raising the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ToothMissingMenuItem_Click(object sender, EventArgs e)
        {
            // Only flips the flag; nothing shown repaints here, and the flag's shown effect is
            // blocking clicks in ToothButton_MouseClick.
            ToothMissing = !missing;
        }
    }

}
