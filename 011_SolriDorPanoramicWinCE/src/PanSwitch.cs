/*
 * A two-part toggle switch that draws its client area as a left and a right half, fills the
 * selected half with ForeColor and draws Text on the left and TextSecondary on the right. A mouse
 * press flips the selection between the two halves, repaints and raises OnSelectionChanged. The
 * field currentSelection is shared by painting, mouse handling, ChangeSelection and
 * CurrentSelection. It starts as None and is replaced by defaultSelection the first time the
 * control paints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    public class PanSwitch : Control {
        public enum SelectionType
        {
            None = 0,
            Value1 = 1,
            Value2 = 2
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stands in for None at paint time, so a new switch shows the left half selected unless a
        /// caller changes this.
        /// </summary>
        private SelectionType defaultSelection = SelectionType.Value1;
        private EventHandler m_OnSelectionChanged;
        /// <summary>
        /// Holds None (the enum's zero value) until a paint or a caller sets it.
        /// </summary>
        private SelectionType currentSelection;
        private short radius = 10;
        private string textSecondary = "";
        private Font textSecondaryFont;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer supported code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        public PanSwitch()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }
        #region Events
        protected override void OnPaint(PaintEventArgs pe)
        {
            Rectangle rec = this.ClientRectangle;
            // Shrinks the border rectangle by one pixel on each side so the outline stays inside
            // the client area, e.g. a 100x30 client gives a 98x28 rectangle at (1,1).
            rec.Inflate(-1, -1);

            // Integer halving: with a width of 101 each half is 50 wide and the right half starts
            // at x=50.
            Rectangle recSelection1 = new Rectangle(0, 0, this.Width / 2, this.Height);
            Rectangle recSelection2 = new Rectangle(this.Width / 2, 0, this.Width / 2, this.Height);           
            
            // This writes back to the field, so after any paint CurrentSelection never reads None
            // unless DefaultSelection is itself None.
            if (currentSelection == SelectionType.None)
                currentSelection = defaultSelection;
            
            // Only Value1 and Value2 fill a half; with None both halves stay unfilled.
            switch (currentSelection)
            {
                case SelectionType.Value1:
                    //fill the left selection rectangle
                    pe.Graphics.FillRectangle(new SolidBrush(ForeColor), recSelection1);
                    break;
                case SelectionType.Value2:
                    //fill the right selection rectangle
                    pe.Graphics.FillRectangle(new SolidBrush(ForeColor), recSelection2);
                    break;
            }

            //Draw the border around the control
            pe.Graphics.DrawRectangle(new Pen(Color.White), rec);

            //Draw a line splitting the two sections
            pe.Graphics.DrawLine(new Pen(Color.White), this.Width / 2, 1, this.Width / 2, this.Height);

            // Text is centred in each half and kept on one line.
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap;

            //Draw the first side of the select text
            pe.Graphics.DrawString(this.Text,
                this.Font,
                new SolidBrush(Color.White),
                recSelection1,
                stringFormat);

            //Draw the second side of the select text
            pe.Graphics.DrawString(this.TextSecondary,
                this.TextSecondaryFont,
                new SolidBrush(Color.White),
                recSelection2,
                stringFormat);
            
            base.OnPaint(pe);
        }

        /// <summary>
        /// With None no case matches, so the selection stays None, yet the event is still raised.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            switch (currentSelection)
            {
                case SelectionType.Value1:
                    currentSelection = SelectionType.Value2;
                    break;
                case SelectionType.Value2:
                    currentSelection = SelectionType.Value1;
                    break;
            }
            // The selection changes before handlers run, so they read the new value through
            // CurrentSelection.
            this.Invalidate();

            if (m_OnSelectionChanged != null)
            {
                m_OnSelectionChanged(this, new EventArgs());
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Sets and repaints but raises no OnSelectionChanged, unlike a mouse press.
        /// </summary>
        public void ChangeSelection(SelectionType value)
        {
            this.currentSelection = value;
            this.Invalidate();
        }

        public event EventHandler OnSelectionChanged
        {
            add { m_OnSelectionChanged += value; }
            remove { m_OnSelectionChanged -= value; }
        }
        #endregion
        #region Properties
        /// <summary>
        /// The setter neither repaints nor raises the event; ChangeSelection repaints.
        /// </summary>
        public SelectionType CurrentSelection
        {
            get { return currentSelection; }
            set { currentSelection = value; }
        }

        /// <summary>
        /// Stored only; the painting shown draws square corners and never reads it.
        /// </summary>
        public short Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public SelectionType DefaultSelection
        {
            get { return defaultSelection; }
            set { defaultSelection = value; }
        }

        public string TextSecondary
        {
            get { return textSecondary; }
            set { textSecondary = value; }
        }

        public Font TextSecondaryFont
        {
            get { return textSecondaryFont; }
            set { textSecondaryFont = value; }
        }
        #endregion

    }
}
