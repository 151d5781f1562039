/*
 * Shows one of four system pictures in a full-size panel and lets the user change it by swiping or
 * tapping. The four items form a ring: RTC, Sensor, VantageTouch, Workstation. During a slide the
 * previous picture sits to the left of the centre and the next picture to the right. With sliding
 * enabled, a press calls SlideBegin to choose those neighbours, and each move redraws the three
 * panels shifted with the finger through DrawText. The release calls SlideEnd, which keeps,
 * advances or steps back the centre picture depending on where the finger lifts. With sliding off,
 * a press simply advances to the next item, and every frame is built in an off-screen bitmap and
 * then copied to the control in one step.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// The picture logic in the mouse handlers runs only while Selected is true; while IsRFI is
    /// true every mouse event goes straight to the base Control handlers instead.
    /// </summary>
    public class SystemCenterSelection : Control
    {
        public event System.EventHandler SelectionChanged;

        private Assembly assembly = Assembly.GetExecutingAssembly();

        private delegate void MethodInvoker();

        private bool slideEnabled = true;
        /// <summary>
        /// When false, a press cycles to the next item instead of starting a slide, and a release
        /// only ends capture and resumes layout.
        /// </summary>
        public bool SlideEnabled
        {
            get { return slideEnabled; }
            set { slideEnabled = value; }
        }

        public bool IsRFI = false;
        /// <summary>
        /// Touch point of the most recent DrawText call that got past the out-of-range check.
        /// </summary>
        private Point lastCursorCoordinates;
        /// <summary>
        /// OnKeyUp raises Click for Enter or Space only while this is set, so a key whose press
        /// went to another control does not click here; keys passed to the base handler clear it.
        /// </summary>
        private bool bGotKeyDown = false;
        private SolidBrush brush;
        private bool enableFunctionality = true;
        public bool EnableFunctionality
        {
            get { return enableFunctionality; }
            set { enableFunctionality = value; }
        }

        /// <summary>
        /// Drawing surface over the double-buffer bitmap; DrawText disposes and recreates it on
        /// every call so it always targets the current bitmap, which OnResize may have replaced.
        /// </summary>
        private Graphics gxBuffer;

        private int touchOffset = 0;
        public int TouchOffset
        {
            get { return touchOffset; }
            set { touchOffset = value; }
        }

        private bool selected = false;
        /// <summary>
        /// Setting it repaints at once.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; Refresh(); }
        }

        public enum SystemItem
        {
            RTC,
            Sensor,
            VantageTouch,
            Workstation
        }

        /// <summary>
        /// Starts on VantageTouch; the setter does not redraw, so callers that need the picture
        /// changed use UpdateSelection or Draw.
        /// </summary>
        private SystemItem currentSystemItem = SystemItem.VantageTouch;
        public SystemItem CurrentSystemItem
        {
            get { return currentSystemItem; }
            set { currentSystemItem = value; }
        }

        private WINCEAPI.FillDirection fillDirectionValue = WINCEAPI.FillDirection.TopToBottom;

        private System.Drawing.ContentAlignment textAlignment = ContentAlignment.TopCenter;
        public System.Drawing.ContentAlignment TextAlignment
        {
            get { return textAlignment; }
            set { textAlignment = value; Refresh(); }
        }


        private Bitmap bmDoubleBuffer;
        /// <summary>
        /// Created lazily at the current client size; assigning a new bitmap disposes the previous
        /// one, so nothing may keep drawing on the old one after a replacement.
        /// </summary>
        private Bitmap DoubleBufferImage
        {
            get
            {
                if (bmDoubleBuffer == null)
                {
                    bmDoubleBuffer = new Bitmap(ClientSize.Width, ClientSize.Height);
                }
                return bmDoubleBuffer;
            }
            set
            {
                if (bmDoubleBuffer != null)
                {
                    bmDoubleBuffer.Dispose();
                }
                bmDoubleBuffer = value;
            }
        }

        /// <summary>
        /// Loaded once in the constructor; SlideEnd finds the new item by comparing centerImage
        /// with these fields by reference, so the panels must always hold these same instances.
        /// </summary>
        private Bitmap imgRTC;
        private Bitmap imgSensor;
        private Bitmap imgVantageTouch;
        private Bitmap imgWorkstation;

        /// <summary>
        /// Neighbours of the centre picture, chosen in SlideBegin; centerImage is set by
        /// UpdateSelection, Draw and SlideEnd.
        /// </summary>
        Bitmap leftImage = null;
        Bitmap centerImage = null;
        Bitmap rightImage = null;

        /// <summary>
        /// Placement of the three panels in the buffer; DrawText keeps the left panel directly
        /// before the centre and the right one directly after it.
        /// </summary>
        private Rectangle recCenter = new Rectangle();
        private Rectangle recLeft = new Rectangle();
        private Rectangle recRight = new Rectangle();
        private bool IsSliding = false;
        /// <summary>
        /// Screen surface the buffer is copied to, created with CreateGraphics and then reused
        /// across calls.
        /// </summary>
        private Graphics g;
        Point slideBegin = new Point(0, 0);
        Point slideCurrent = new Point(0, 0);
        Point slideEnd = new Point(0, 0);

        public enum Direction
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// Picks the previous item as left image and the next as right, e.g. from Sensor the left
        /// is RTC and the right is VantageTouch, lays the three panels out one control width apart
        /// with only the centre visible, and shows that frame.
        /// </summary>
        public void SlideBegin(Point start)
        {
            g = CreateGraphics();
            IsSliding = true;
            slideBegin = start;
            TouchOffset = start.X;
            gxBuffer = Graphics.FromImage(DoubleBufferImage);

                        leftImage = null;
            rightImage = null;

            switch (CurrentSystemItem)
            {
                case SystemItem.RTC:
                    leftImage = imgWorkstation;
                    rightImage = imgSensor;
                    break;
                case SystemItem.Sensor:
                    leftImage = imgRTC;
                    rightImage = imgVantageTouch;
                    break;
                case SystemItem.VantageTouch:
                    leftImage = imgSensor;
                    rightImage = imgWorkstation;
                    break;
                case SystemItem.Workstation:
                    leftImage = imgVantageTouch;
                    rightImage = imgRTC;
                    break;
            }

            recCenter = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
            recLeft = new Rectangle(-ClientRectangle.Width, 0, ClientRectangle.Width, ClientRectangle.Height);
            recRight = new Rectangle(ClientRectangle.Width, 0, ClientRectangle.Width, ClientRectangle.Height);

            if (centerImage != null)
            {
                gxBuffer.DrawImage(centerImage, recCenter, new Rectangle(0, 0, centerImage.Width, centerImage.Height), GraphicsUnit.Pixel);
            }

            if (leftImage != null)
            {
                gxBuffer.DrawImage(leftImage, recLeft, new Rectangle(0, 0, leftImage.Width, leftImage.Height), GraphicsUnit.Pixel);
            }

            if (rightImage != null)
            {
                gxBuffer.DrawImage(rightImage, recRight, new Rectangle(0, 0, rightImage.Width, rightImage.Height), GraphicsUnit.Pixel);
            }

            g.DrawImage(DoubleBufferImage, 0, 0);

            // finaldrawing is true so this first frame keeps the centre at X 0; later moves place
            // it at touch X minus half the width, so with width 240 a move to X 200 shifts the
            // centre right by 80.
            DrawText(start, true);
        }

        /// <summary>
        /// Decides the outcome from the release X alone, using integer fifths of the width: with
        /// width 240 the limits are 96 and 144, so lifting below 96 moves to the next item, above
        /// 144 to the previous one, and from 96 to 144 keeps the current one.
        /// </summary>
        public void SlideEnd(MouseEventArgs e)
        {
            IsSliding = false;

            if (e.X < (this.ClientRectangle.Width / 5 * 2))
            {
                // Shifts all three rectangles left a pixel at a time until the right panel's X
                // reaches 0 or less; nothing is drawn inside the loop, and the closing DrawText
                // places the panels again.
                do
                {
                    recCenter.X = recCenter.Location.X - 1;
                    recLeft.X = recLeft.Location.X - 1;
                    recRight.X = recRight.Location.X - 1;
                }
                while (recRight.Location.X > 0);

                // The next item becomes the centre; the branch below does the same with the
                // previous item.
                centerImage = rightImage;
            }
            else if (e.X > (this.ClientRectangle.Width / 5 * 3))
            {
                do
                {
                    recCenter.X = recCenter.Location.X + 1;
                    recLeft.X = recLeft.Location.X + 1;
                    recRight.X = recRight.Location.X + 1;
                }
                while (recLeft.Location.X < 0);

                centerImage = leftImage;
            }

            // Maps the centre picture back to its item by reference; after a release in the middle
            // band centerImage is unchanged, so the item is too.
            if (centerImage == imgRTC)
            {
                CurrentSystemItem = SystemItem.RTC;
            }
            else if (centerImage == imgSensor)
            {
                CurrentSystemItem = SystemItem.Sensor;
            }
            else if (centerImage == imgVantageTouch)
            {
                CurrentSystemItem = SystemItem.VantageTouch;
            }
            else if (centerImage == imgWorkstation)
            {
                CurrentSystemItem = SystemItem.Workstation;
            }

            // The final draw puts the new centre at X 0 and pushes the old neighbours one full
            // width off either side.
            DrawText(new Point(0, 0), true);
        }

        /// <summary>
        /// Sets both the centre picture and the current item to type and redraws; the left and
        /// right images stay as they were until the next SlideBegin.
        /// </summary>
        public void UpdateSelection(SystemItem type)
        {
            switch (type)
            {
                case SystemItem.RTC:
                    centerImage = imgRTC;
                    CurrentSystemItem = SystemItem.RTC;
                    break;
                case SystemItem.Sensor:
                    centerImage = imgSensor;
                    CurrentSystemItem = SystemItem.Sensor;
                    break;
                case SystemItem.VantageTouch:
                    centerImage = imgVantageTouch;
                    CurrentSystemItem = SystemItem.VantageTouch;
                    break;
                case SystemItem.Workstation:
                    centerImage = imgWorkstation;
                    CurrentSystemItem = SystemItem.Workstation;
                    break;
            }

            DrawText(new Point(0, 0), true);
        }

        /// <summary>
        /// Calls <see cref="DrawText(Point, bool, PaintEventArgs)"/> with the given touch point, and with <c>null</c> for
        /// <paramref name="pe"/>.
        /// </summary>
        /// <param name="touchpoint">Where the touchscreen was touched</param>
        /// <param name="finaldrawing">Whether this draw event is the initial draw (transition between screens/etc.)
        /// or part of a panning sequence</param>
        private void DrawText(Point touchpoint, bool finaldrawing)
        {
            DrawText(touchpoint, finaldrawing, null);
        }

        /// <summary>
        /// Picks the picture of the current system item and draws it centred on a double-buffered panel
        /// </summary>
        public void Draw()
        {
            switch (currentSystemItem)
            {
                case SystemItem.RTC:
                    centerImage = imgRTC;
                    break;
                case SystemItem.Sensor:
                    centerImage = imgSensor;
                    break;
                case SystemItem.VantageTouch:
                    centerImage = imgVantageTouch;
                    break;
                case SystemItem.Workstation:
                    centerImage = imgWorkstation;
                    break;
            }
            
            DrawText(new Point(0,0), true);
        }

        /// <summary>
        /// Places the center, left and right images on a double-buffered panel, offset by the touch point
        /// </summary>
        /// <param name="touchpoint">Where the touchscreen was touched</param>
        /// <param name="finaldrawing">Whether this draw event is the initial draw (transition between screens/etc.)
        /// or part of a panning sequence</param>
        private void DrawText(Point touchpoint, bool finaldrawing, PaintEventArgs pe)
        {
            // The two-argument overload passes null here, so drawing then goes to the cached g.
            if (pe != null)
            {
                g = pe.Graphics;
            }

            if (g == null)
            {
                g = CreateGraphics();
            }

            // With capture on, moves keep arriving after the finger leaves the control; a point
            // past the right edge or more than half a width beyond the left edge (width 240: X
            // over 240 or under -120) ends the slide as if released there, and nothing is drawn.
            if (touchpoint.X > this.ClientRectangle.Width || touchpoint.X < -(this.Width / 2))
            {
                finaldrawing = true;
                MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, touchpoint.X, touchpoint.Y, 0);
                OnMouseUp(args);
                return;
            }

            if (gxBuffer != null)
            {
                gxBuffer.Dispose();
            }
            gxBuffer = Graphics.FromImage(this.DoubleBufferImage);
            // Black shows wherever no panel covers the buffer.
            gxBuffer.Clear(Color.Black);

            brush = new System.Drawing.SolidBrush(this.ForeColor);
            // Centres the middle panel on the touch X: width 240 and touch X 150 give a panel X of
            // 30.
            recCenter.X = touchpoint.X - (Width / 2);
            // A final drawing ignores the touch point and resets the centre panel to fill the
            // client area, as after a slide or on a repaint.
            if (finaldrawing == true)
            {
                recCenter.X = 0;
                recCenter.Width = ClientRectangle.Width;
                recCenter.Height = ClientRectangle.Height;
            }

            if (Selected == false)
                brush = new System.Drawing.SolidBrush(System.Drawing.Color.DarkGray);
            
            // Neighbours are placed from the centre panel each time; their widths come from
            // SlideBegin and are 0 before the first slide.
            recLeft.X = recCenter.X - recLeft.Width;
            recRight.X = recCenter.X + recCenter.Width;

            if (centerImage != null)
            {
                gxBuffer.DrawImage(centerImage, recCenter, new Rectangle(0, 0, centerImage.Width, centerImage.Height), GraphicsUnit.Pixel);
            }

            if (leftImage != null)
            {
                gxBuffer.DrawImage(leftImage, recLeft, new Rectangle(0, 0, leftImage.Width, leftImage.Height), GraphicsUnit.Pixel);
            }

            if (rightImage != null)
            {
                gxBuffer.DrawImage(rightImage, recRight, new Rectangle(0, 0, rightImage.Width, rightImage.Height), GraphicsUnit.Pixel);
            }

            // Copying the finished frame in one call keeps partly drawn frames off the screen
            // while panning.
            g.DrawImage(this.DoubleBufferImage, 0, 0);

            lastCursorCoordinates = touchpoint;
        }

        /// <summary>
        /// Replaces the buffer with one at the new client size; the DoubleBufferImage setter
        /// disposes the old bitmap.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.DoubleBufferImage = new Bitmap(ClientSize.Width, ClientSize.Height);
            base.OnResize(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Refresh();
        }

        private void OnSelectionChanged(EventArgs e)
        {
            IntPtr temp = Handle;
            DrawText(new Point(0, 0), true);
        }

        /// <summary>
        /// Pans the panels only during a slide started in OnMouseDown; when Selected is false the
        /// event is swallowed and the base handler is not called.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsRFI)
            {
                base.OnMouseMove(e);
                return;
            }

            if (Selected == false)
                return;
            
            if (this.SlideEnabled == true && IsSliding == true)
            {
                DrawText(new Point(e.X, e.Y), false);
                // Refresh raises OnPaint, which does not redraw while IsSliding is set, so the
                // frame drawn just above stays on screen.
                Refresh();
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Capture and SuspendLayout happen before any early return and are undone in OnMouseUp, so
        /// presses and releases must stay paired.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Capture = true;
            SuspendLayout();

            if (IsRFI)
            {
                base.OnMouseDown(e);
                return;
            }

            if (Selected == false)
                return;
            
            if (this.SlideEnabled == true)
            {
                SlideBegin(new Point(e.X, e.Y));
            }
            else
            {
                // Without sliding, a press advances one step around the ring: RTC to Sensor,
                // Sensor to VantageTouch, VantageTouch to Workstation, Workstation back to RTC.
                if (CurrentSystemItem == SystemItem.RTC)// RTC
                {
                    UpdateSelection(SystemItem.Sensor);
                }
                else if (CurrentSystemItem == SystemItem.Sensor)// Sensor
                {
                    UpdateSelection(SystemItem.VantageTouch);
                }
                else if (CurrentSystemItem == SystemItem.VantageTouch)// VantageTouch
                {
                    UpdateSelection(SystemItem.Workstation);
                }
                else if (CurrentSystemItem == SystemItem.Workstation)// Workstation
                {
                    UpdateSelection(SystemItem.RTC);
                }
                Draw();
            }
            
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Also reached from DrawText when a drag leaves the allowed range; a drag off the left
        /// side then counts as a release below two fifths of the width and advances, one off the
        /// right steps back.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
            ResumeLayout();

            if (IsRFI)
            {
                base.OnMouseUp(e);
                return;
            }

            if (Selected == false)
                return;
                       
            if (this.SlideEnabled == true)
            {
                SlideEnd(e);
            }
            
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Arrow keys move focus to the previous or next control in the parent, wrapping and not
        /// limited to tab stops; Enter and Space are held until key up; every other key goes to the
        /// base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            bGotKeyDown = true;

            switch (e.KeyCode)
            {
                case Keys.Up:
                case Keys.Left:
                    Parent.SelectNextControl(this, false, false, true, true);
                    break;
                case Keys.Down:
                case Keys.Right:
                    Parent.SelectNextControl(this, true, false, true, true);
                    break;
                case Keys.Enter:
                case Keys.Space:
                    break;
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.End:
                case Keys.Home:
                default:
                    bGotKeyDown = false;
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Enter or Space raises Click only after a matching key down on this control, then clears
        /// the flag; other keys go to the base handler.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                case Keys.Space:
                    if (bGotKeyDown)
                    {
                        OnClick(EventArgs.Empty);
                        bGotKeyDown = false;
                    }
                    break;
                default:
                    base.OnKeyUp(e);
                    break;
            }
        }

        /// <summary>
        /// Left empty so the background is never erased before painting, since every frame is drawn
        /// whole over a buffer cleared to black.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Skips drawing while sliding, because OnMouseMove draws each slide frame itself and a
        /// repaint here would snap the panels back to X 0.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsSliding == false)
            {
                DrawText(new Point(0, 0), true);
            }
            base.OnPaint(e);
        }

        #region Dispose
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
        #endregion

        #region Designer Generated Code

        private IContainer components;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SystemCenterSelection
            // 
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Defaults to 0.33; the setter stores any value without a range check and repaints.
        /// </summary>
        private double darken = 0.33;
        /// <summary>
        /// Defines the amount of brightness to decrease unselected panel pictures (between 0 [ black ] and 1 [
        /// <see cref="Color.FromName(string)">Color.FromName("Menu")</see> ])
        /// </summary>
        public double DarkenAmount
        {
            get { return darken; }
            set { darken = value; Refresh(); }
        }

        /// <summary>
        /// Assigns the <paramref name="c"/> to RGB class as given, then converts to a
        /// <see cref="ColorHandler.HSV">ColorHandler.HSV</see> instance, multiplies its <see cref="ColorHandler.HSV.value">value
        /// property</see> by the <see cref="DarkenAmount">DarkenAmount property</see> value and converts the result
        /// back to a color.
        /// </summary>
        /// <param name="c"><see cref="Color">Color</see> instance</param>
        /// <returns><paramref name="c"/> with its brightness multiplied by <see cref="DarkenAmount">DarkenAmount</see></returns>
        public Color Darken(Color c)
        {
            ColorHandler.RGB myRGB = new ColorHandler.RGB((int)c.R, (int)c.G, (int)c.B);
            ColorHandler.HSV myHSV = ColorHandler.RGBtoHSV(myRGB);
            // The cast truncates: a value of 90 with an amount of 0.33 gives 29.7, stored as 29.
            myHSV.value = (int)(myHSV.value * DarkenAmount);
            return ColorHandler.HSVtoColor(myHSV);
        }

        /// <summary>
        /// Makes the font bold and loads the four pictures from embedded JPEG resources under one
        /// shared name prefix.
        /// </summary>
        public SystemCenterSelection()
        {
            this.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);

            Assembly assembly = Assembly.GetExecutingAssembly();
            string group = "SolriDor.Panoramic.ModuleEmulator.Resources.";
            imgRTC = new Bitmap(assembly.GetManifestResourceStream(group + "imgRTC.jpg"));
            imgSensor = new Bitmap(assembly.GetManifestResourceStream(group + "imgSensor.jpg"));
            imgVantageTouch = new Bitmap(assembly.GetManifestResourceStream(group + "imgPDCM.jpg"));
            imgWorkstation = new Bitmap(assembly.GetManifestResourceStream(group + "imgWorkstation.jpg"));
        }
    }
}
