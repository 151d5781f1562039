namespace SolriDor.Panoramic.WinCE{
	using System;
	using System.Data;
	using System.Drawing;
    using SolriDor.ProductPAN;
	using static WINCEAPI;

	/// <summary>
	/// Summary description for ModeSelection
	/// </summary>
	public class ModeSelection : System.Windows.Forms.Control
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Indicates whether the slide control is enabled.
		/// </summary>
		private bool slideEnabled = true;
		/// <summary>
		/// Indicates whether the slide control is enabled or disabled.
		/// </summary>
        private bool enableFunctionality = true;
		/// <summary>
		/// The alignment of the text in the slide control.
		/// </summary>
   		private ContentAlignment textAlignment = ContentAlignment.TopCenter;
		/// <summary>
		/// The secondary slide control text.
		/// </summary>
		private string textSecondary = "";
		/// <summary>
		/// The secondary slide control text color.
		/// </summary>
		private Color textSecondaryColor = Color.SteelBlue;
		/// <summary>
		/// The secodnary slide control text font.
		/// </summary>
		private Font textSecondaryFont = new Font("Tahoma", 14, FontStyle.Bold);
		/// <summary>
		/// Fraction that Darken keeps of a colour's HSV brightness.
		/// </summary>
		private double darken = 0.33;
		private System.EventHandler projectionChangedHandler;
		private FillDirection fillDirectionValue = FillDirection.TopToBottom;
		private bool IsSliding = false;
		/// <summary>
		/// Indicates if we're using the control in the RFI mode.
		/// </summary>
		public bool IsRFI = false;
		private Color borderColor = Color.Red;
		private int borderWidth = 1;
		private Color startColorValue = Color.Red;
		private Color endColorValue = Color.Blue;
		/// <summary>
		/// The center section of the slide control.
		/// </summary>
		private Rectangle recCenter = new Rectangle();
		/// <summary>
		/// The left section of the slide control.
		/// </summary>
		private Rectangle recLeft = new Rectangle();
		/// <summary>
		/// The right section of the slide control.
		/// </summary>
		private Rectangle recRight = new Rectangle();
		/// <summary>
		/// The primary left value of the slide control.
		/// </summary>
		private string leftvalue = "";
		/// <summary>
		/// The secondary left value of the slide control.
		/// </summary>
		private string leftvaluesecondary = "";
		/// <summary>
		/// The primary right value of the slide control.
		/// </summary>
		private string rightvalue = "";
		/// <summary>
		/// The secondary right value of the slide control.
		/// </summary>
		private string rightvaluesecondary = "";
		/// <summary>
		/// The coordinates where the last slide control movement started.
		/// </summary>
		private Point slideBegin = new Point(0, 0);
		/// <summary>
		/// The current coordinates of the slide control.
		/// </summary>
		private Point slideCurrent = new Point(0, 0);
		/// <summary>
		/// The coordinates where the last slide control movement ended.
		/// </summary>
		private Point slideEnd = new Point(0, 0);
		private Point lastCursorCoordinates;
		private bool bGotKeyDown;
		private SolidBrush brush;
		private Graphics gxBuffer;

		/// <summary>
		/// Gets or sets a value indicating whether sliding is enabled.
		/// </summary>
		/// <value><c>true</c> if sliding is enabled; otherwise, <c>false</c>.</value>
		public bool SlideEnabled {
			get { return slideEnabled; }
			set { slideEnabled = value; }
		}

		/// <summary>
		/// Gets or sets the touch offset.
		/// </summary>
		/// <value>The touch offset.</value>
		public int TouchOffset {
			get { return touchOffset; }
			set { touchOffset = value; }
		}
		private int touchOffset = 0;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ModeSelection"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool EnableFunctionality {
			get { return enableFunctionality; }
			set { enableFunctionality = value; }
		}

        public ProjectionType CurrentProjection
        {
            get { return currentProjection; }
            set { currentProjection = value; }
        }
        private ProjectionType currentProjection = ProjectionType.Standard;

		/// <summary>
		/// Gets or sets the text alignment.
		/// </summary>
        /// <value>The text alignment.</value>
		public ContentAlignment TextAlignment{
			get { return textAlignment;}
			set{
				textAlignment = value;
				Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public override string Text{
			get { return base.Text; }
			set{
				base.Text = value;
				Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the secondary text.
		/// </summary>
		/// <value>The secondary text.</value>
		public string TextSecondary{
			get { return textSecondary; }
			set{
				textSecondary = value;	
				Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the color of the secondary text.
		/// </summary>
		/// <value>The color of the secondary text.</value>
		public Color TextSecondaryColor{
			get { return textSecondaryColor; }
			set{
				textSecondaryColor = value;
				Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the secondary text font.
		/// </summary>
		/// <value>The secondary text font.</value>
		public  Font TextSecondaryFont{
			get { return textSecondaryFont; }
			set{
				textSecondaryFont = value;
				Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the darken.
		/// </summary>
		/// <value>The darken.</value>
		public double DarkenAmount{
			get { return darken; }
			set{
				darken = value;
				Refresh();
			}
		}

		/// <summary>
		/// Event that is raised when the projection selection changes.
		/// </summary>
		public event System.EventHandler ProjectionChanged { 
			add { projectionChangedHandler += value; }
			remove { projectionChangedHandler -= value; }
		}

		private bool showKnob = false;
		/// <summary>
		/// Defines if the slide bar groove should have knob or not.
		/// </summary>
		public bool ShowKnob{
			get { return showKnob; }
			set{
				showKnob = value;
				Refresh();
			}
		}

		public FillDirection FillDirection{
			get { return fillDirectionValue; }
			set{
				fillDirectionValue = value;
				Refresh();
			}
		}

		private bool selected = false;
		/// <summary>
		/// Gets or sets the selected.
		/// </summary>
		/// <value>The selected.</value>
		public bool Selected{
			get { return selected; }
			set{
				selected = value;
				Refresh();
			}
		}

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        public Color BorderColor{
            get { return borderColor; }
            set{
                borderColor = value;
                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the width of the border.
        /// </summary>
        /// <value>The width of the border.</value>
        public int BorderWidth{
            get { return borderWidth; }
            set{
                borderWidth = value;
                Refresh();
            }
        }
        public Color ColorStart{
			get { return startColorValue; }
			set{
				startColorValue = value;
				Refresh();
			}
		}

		public Color ColorEnd{
			get { return endColorValue; }
			set{
				endColorValue = value;
				Refresh();
			}
		}

		public int OffsetStart{
			get { return offsetStart; }
			set{
				offsetStart = value;
				Refresh();
			}
		}

		public int OffsetEnd{
			get { return offsetEnd; }
			set{
				offsetEnd = value;
				Refresh();
			}
		}

		private int offsetStart = 0;
		private int offsetEnd = 0;

		/// <summary>
		/// Double buffer that prevents flickering.
		/// </summary>
		private Bitmap bmDoubleBuffer;
		/// <summary>
		/// Returns the image used by the double buffering.
		/// </summary>
		private Bitmap DoubleBufferImage{
			get{
				// The buffer is created lazily at the client size in effect when it is first used.
				if(bmDoubleBuffer == null){
					bmDoubleBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
				}
				return bmDoubleBuffer;							
			}
			set {
				
				if (bmDoubleBuffer != null)
				{
					bmDoubleBuffer.Dispose();
				}	
				bmDoubleBuffer = value;
			}
		}

        public string PAN = "PAN";
        public string TMJ = "TMJ";
        public string Standard = "Standard";
        public string Enhanced = "Enhanced";
		public string Bitewing = "Bitewing";

		public ModeSelection()
		{
			this.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
			// Only the PAN and TMJ labels are not translated. SlideEnd compares the displayed text
			// against these fields, so they must not change after the labels have been assigned.
			Standard = Translator.GetString("UI_PROJECTION_STANDARD");
			Enhanced = Translator.GetString("UI_PROJECTION_ENHANCED");
			Bitewing = Translator.GetString("UI_PROJECTION_BITEWING");
		}

		protected override void OnResize(EventArgs e) 
		{
			// Replacing the buffer disposes the old bitmap, so the buffer always matches the
			// current client size.
			this.DoubleBufferImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
			
			base.OnResize (e);
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.SuspendLayout();
			this.ResumeLayout(false);
		}
		#endregion

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			this.Refresh();
		}
		
		private void OnSelectionChanged(EventArgs e) {
			IntPtr handle = this.Handle;
			DrawText(new Point(0,0), true);
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e){
			// In RFI mode, mouse moves are passed on as mouse-down events and no sliding happens.
			if(IsRFI){
				// If IsRFI then on MouseMove the slide displays the projection
				// selection screen. In case of RFI we report the OnMouseMove 
				// events to the base. In RFI we don't need the behaviors of
				// the TMJSlideControl since we simply replicate the it in RFi.
				base.OnMouseDown(e);
				return;			
			}

			if(!Selected) return;
			if(SlideEnabled && IsSliding){
				DrawText(new Point(e.X,e.Y), false);
				this.Refresh();
			}
		
			base.OnMouseMove (e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {	
			// Capture and SuspendLayout are set before the RFI and Selected checks, so OnMouseUp
			// always undoes them, including when the press is otherwise ignored.
			this.Capture = true;
			SuspendLayout();
			
			if(IsRFI){
				// If IsRFI then on MouseDown the slide displays the projection
				// selection screen. In case of RFI we report the OnMouseDown 
				// events to the base. In RFI we don't need the behaviors of
				// the TMJSlideControl since we simply replicate the it in RFi.
				base.OnMouseDown(e);
				return;
			}

			if(!Selected) return;
			if(SlideEnabled) {
				SlideBegin(new Point(e.X, e.Y));
			}
			else{
                // When sliding is off, each tap advances one step through the same cycle that the
                // slide uses.
                if (currentProjection == ProjectionType.Standard)
                {
                    this.UpdateSelection(ProjectionType.Enhanced);
                }
				else if(currentProjection == ProjectionType.Enhanced)
				{
                    this.UpdateSelection(ProjectionType.Bitewing);
				}
                else if (currentProjection == ProjectionType.Bitewing)
                {
					this.UpdateSelection(ProjectionType.TMJ);
				}
				else if(currentProjection == ProjectionType.TMJ)
				{
                    this.UpdateSelection(ProjectionType.Standard);
				}
				Draw();
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e) {
			this.Capture = false;
			ResumeLayout();

			if(IsRFI){
				// If IsRFI then on MouseUp the slide displays the projection
				// selection screen. In case of RFI we report the MouseUp 
				// events to the base. In RFI we don't need the behaviors of
				// the TMJSlideControl since we simply replicate the it in RFi.
				base.OnMouseUp(e);
				return;			
			}

			if(!Selected) return;
			if(SlideEnabled) 
				SlideEnd(e);

			base.OnMouseUp(e);		
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
			this.bGotKeyDown = true;
			switch (e.KeyCode) {
				case System.Windows.Forms.Keys.Space:
				case System.Windows.Forms.Keys.Return:
					break;
				case System.Windows.Forms.Keys.Left:
				case System.Windows.Forms.Keys.Up:
					// Move to the previous control in the tab order
                    Parent.SelectNextControl(this, false, false, true, true);
					break;
				case System.Windows.Forms.Keys.Right:
				case System.Windows.Forms.Keys.Down:
					// Move to the next control in the tab order
                     Parent.SelectNextControl(this, true, false, true, true);
					break;
				default:
					// Clearing the flag means that a key release can only raise a click when a
					// Space or Return press came first.
					this.bGotKeyDown = false;
					// Let the base class handle the key event
					base.OnKeyDown(e);
					break;
			}
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e) {
			switch (e.KeyCode) {
				case System.Windows.Forms.Keys.Space:
				case System.Windows.Forms.Keys.Return:
					// If we got a key down from the bGotKeyDown, then raise the click event.
					if (this.bGotKeyDown) {
						OnClick(new EventArgs());
						this.bGotKeyDown = false;
					}
					break;
				default:
					// Let the base class handle the key event
					base.OnKeyUp(e);
					break;
			}
		}

		/// <summary>
		/// Left empty because each draw clears the off-screen buffer to black and copies the whole
		/// of it, so erasing the background first would only add flicker.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			// During a slide the mouse-move handler does the drawing, so a paint here would redraw
			// the label at rest over the dragged position.
			if(!IsSliding){
				DrawText(new Point(0,0), true);
			}
			base.OnPaint (e);
		}

		public void SlideBegin(Point start)
		{
            g = this.CreateGraphics();
			IsSliding = true;
			slideBegin = start;
			// Records where the slide started; nothing else in this class reads TouchOffset.
			this.TouchOffset = start.X;
            gxBuffer = Graphics.FromImage(DoubleBufferImage);

			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			format.FormatFlags = StringFormatFlags.NoWrap;

			leftvalue = ""; leftvaluesecondary=""; rightvalue=""; rightvaluesecondary="";
			// The neighbour labels follow the tap cycle Standard, Enhanced, Bitewing, TMJ, then
			// back to Standard. The right section shows the next mode and the left section the
			// previous one, which is why dragging left and releasing advances the mode.
			switch(CurrentProjection)
			{
                case ProjectionType.Standard:
					leftvalue = TMJ; leftvaluesecondary = "";
					rightvalue = PAN; rightvaluesecondary = Enhanced;
					break;
                case ProjectionType.Enhanced:
					leftvalue = PAN; leftvaluesecondary = Standard;
					rightvalue = PAN; rightvaluesecondary = Bitewing;
					break;
                case ProjectionType.Bitewing:
					leftvalue = PAN; leftvaluesecondary = Enhanced;
					rightvalue = TMJ; rightvaluesecondary = "";
					break;
                case ProjectionType.TMJ:
					leftvalue = PAN; leftvaluesecondary = Bitewing;
					rightvalue = PAN; rightvaluesecondary = Standard;
					break;
			}

			// The three sections are each one client width wide and sit side by side. The left
			// section starts at minus the width and the right section starts at plus the width, so
			// only the centre one is visible before dragging.
			recCenter = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
			recLeft = new Rectangle(-this.ClientRectangle.Width, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
			recRight = new Rectangle(this.ClientRectangle.Width, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);

			// The section only splits into two halves when there is secondary text. The lower half
			// starts 4 pixels below the midpoint.
			if(TextSecondary == null || TextSecondary == "")
				gxBuffer.DrawString(Text, Font, new SolidBrush(this.ForeColor), recCenter, format);
			else
			{
				Rectangle primary = new Rectangle(recCenter.X, recCenter.Y, recCenter.Width, recCenter.Height / 2);
				Rectangle secondary = new Rectangle(recCenter.X, recCenter.Height / 2 + 4, recCenter.Width, recCenter.Height / 2);

				gxBuffer.DrawString(Text, Font, new SolidBrush(this.ForeColor), primary, format);
				gxBuffer.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);				
			}

			if(leftvaluesecondary == null || leftvaluesecondary == "")
				gxBuffer.DrawString(leftvalue, Font, new SolidBrush(this.ForeColor), recLeft, format);
			else
			{
				Rectangle primary = new Rectangle(recLeft.X, recLeft.Y, recLeft.Width, recLeft.Height / 2);
				Rectangle secondary = new Rectangle(recLeft.X, recLeft.Height / 2 + 4, recLeft.Width, recLeft.Height / 2);

				gxBuffer.DrawString(leftvalue, Font, new SolidBrush(this.ForeColor), primary, format);
				gxBuffer.DrawString(leftvaluesecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);				
			}
			
			if(rightvaluesecondary == null || rightvaluesecondary == "")
				gxBuffer.DrawString(rightvalue, Font, new SolidBrush(this.ForeColor), recRight, format);
			else
			{
				Rectangle primary = new Rectangle(recRight.X, recRight.Y, recRight.Width, recRight.Height / 2);
				Rectangle secondary = new Rectangle(recRight.X, recRight.Height / 2 + 4, recRight.Width, recRight.Height / 2);

				gxBuffer.DrawString(rightvalue, Font, new SolidBrush(this.ForeColor), primary, format);
				gxBuffer.DrawString(rightvaluesecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);				
			}

			g.DrawImage(DoubleBufferImage, 0, 0);
			DrawText(start, true);
		}

		public void SlideEnd(System.Windows.Forms.MouseEventArgs e)
		{
			IsSliding = false;
		
			// Releasing left of two fifths of the width takes the right-hand neighbour, and
			// releasing right of three fifths takes the left-hand one. For a width of 200, X below
			// 80 selects the right label and X above 120 the left. Between the two, Text and
			// TextSecondary stay as they were, so the mode does not change.
			if(e.X < (this.ClientRectangle.Width / 5) * 2)
			{
				// Steps all three sections left one pixel at a time until the right section's X is
				// no longer above zero.
				do
				{
					recCenter.X = recCenter.Location.X - 1;
					recLeft.X = recLeft.Location.X - 1;
					recRight.X = recRight.Location.X - 1;
				} while(recRight.Location.X > 0);
				// Dragging left brings the right section into view, so its labels become the
				// selection.
				this.Text = (string) rightvalue;
				this.TextSecondary = (string) rightvaluesecondary;
			}
			else if(e.X > (this.ClientRectangle.Width / 5) * 3)
			{
				// Mirror of the loop above: steps right until the left section's X is no longer
				// below zero.
				do
				{
					recCenter.X = recCenter.Location.X + 1;
					recLeft.X = recLeft.Location.X + 1;
					recRight.X = recRight.Location.X + 1;
				} while(recLeft.Location.X < 0);
				Text = (string) leftvalue;
				TextSecondary = (string) leftvaluesecondary;
			}

			// The mode is read back from the displayed strings, so these comparisons only hold
			// while Text and TextSecondary carry exactly the values assigned from PAN, Standard,
			// Enhanced and Bitewing. Any other pair falls through to TMJ.
			if(this.Text == PAN && this.TextSecondary == Standard) CurrentProjection = ProjectionType.Standard;
			else if(this.Text == PAN && this.TextSecondary == Enhanced) CurrentProjection = ProjectionType.Enhanced;
			else if(this.Text == PAN && this.TextSecondary == Bitewing) CurrentProjection = ProjectionType.Bitewing;
			else CurrentProjection = ProjectionType.TMJ;

			DrawText(new Point(0,0), true);
		}

        /// <summary>
        /// Sets the labels and the mode together and redraws. It does not update the acquisition
        /// setup and does not raise ProjectionChanged.
        /// </summary>
        public void UpdateSelection(ProjectionType type)
		{
			// Update currentTouch
			switch(type){
                case ProjectionType.Standard:
					this.Text = PAN;                    
					this.TextSecondary = Standard;
                    CurrentProjection = ProjectionType.Standard;
					break;
                case ProjectionType.Enhanced:
					this.Text = PAN;
					this.TextSecondary = Enhanced;
					CurrentProjection = ProjectionType.Enhanced;
					break;
                case ProjectionType.Bitewing:
					this.Text = PAN;                    
					this.TextSecondary = Bitewing;
                    CurrentProjection = ProjectionType.Bitewing;
					break;
                case ProjectionType.TMJ:
					this.Text = TMJ;
					this.TextSecondary = "";
                    CurrentProjection = ProjectionType.TMJ;
					break;
			}
     		
			DrawText(new Point(0,0), true);
		}
		private delegate void MethodInvoker();

		private void DrawText(Point touchpoint, bool finaldrawing){
			DrawText(touchpoint, finaldrawing, null);
		}

		public void Draw()
		{
			DrawText(new Point(0,0), true);
		}

		private void DrawText(Point touchpoint, bool finaldrawing, System.Windows.Forms.PaintEventArgs pe){
			try{
				// Save PaintEventArgs
				if(pe != null) g = pe.Graphics;

				// In Windows CE PaintEventArgs are not available. Therefore, the program needs to get
				// the graphic object directly from the form control.
				if(g == null) g = this.CreateGraphics();

				// A drag that leaves the area, with X past the right edge or more than half the
				// width off the left edge, ends the slide as if the finger had been lifted at that
				// point.
				if(touchpoint.X > ClientRectangle.Width || touchpoint.X < (- this.Width/2))
				{
					finaldrawing = true;
					System.Windows.Forms.MouseEventArgs e = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, touchpoint.X, touchpoint.Y, 0);
					OnMouseUp(e);
					return;
				}

				// Refresh offScreenImage;
				if(gxBuffer != null) gxBuffer.Dispose();
				gxBuffer = Graphics.FromImage(DoubleBufferImage);
				gxBuffer.Clear(System.Drawing.Color.Black);
				brush = new SolidBrush(this.ForeColor);	

				// The centre label tracks the finger. For a width of 200 and a touch at X 150, the
				// centre section starts at 50, and the side sections are laid out from that
				// position.
				recCenter.X = touchpoint.X - this.Width/2;
				// A final drawing ignores the touch point and snaps the centre section back to
				// fill the whole client area.
				if(finaldrawing)
				{
					recCenter.X = 0;
					recCenter.Width = this.ClientRectangle.Width;
					recCenter.Height = this.ClientRectangle.Height;
				}
				if(!this.Selected)
				{
					brush = new SolidBrush(Color.DarkGray);
				}
				recLeft.X = recCenter.X - recLeft.Width;
				recRight.X = recCenter.X + recCenter.Width;
			

				StringFormat format = new StringFormat();
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				format.FormatFlags = StringFormatFlags.NoWrap;

				if(TextSecondary == null || TextSecondary == "")
					gxBuffer.DrawString(Text, Font, brush, recCenter, format);
				else
				{
					Rectangle primary = new Rectangle(recCenter.X, recCenter.Y, recCenter.Width, recCenter.Height / 2);
					Rectangle secondary = new Rectangle(recCenter.X, recCenter.Height / 2 + 4, recCenter.Width, recCenter.Height / 2);

					gxBuffer.DrawString(Text, Font, brush, primary, format);
					// If the secondary text is too wide, the font shrinks one point per pass in
					// regular style until the text fits or the size is below 8. The smaller font
					// is stored in TextSecondaryFont, so later draws keep using it.
					SizeF TextSize = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
					// Adjust font size to fit in the control
					if(TextSize.Width > (secondary.Width))
						do
						{
							TextSize = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
							TextSecondaryFont = new Font(TextSecondaryFont.Name, TextSecondaryFont.Size - 1, FontStyle.Regular);
						} while(TextSize.Width > (secondary.Width) && (double)TextSecondaryFont.Size >= (double)8);

					if(this.Selected) gxBuffer.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);
					else gxBuffer.DrawString(TextSecondary, TextSecondaryFont, new SolidBrush(Color.DarkGray), secondary, format);
				}

				if(leftvaluesecondary == null || leftvaluesecondary == "")
					gxBuffer.DrawString(leftvalue, Font, brush, recLeft, format);
				else
				{
					Rectangle primary = new Rectangle(recLeft.X, recLeft.Y, recLeft.Width, recLeft.Height / 2);
					Rectangle secondary = new Rectangle(recLeft.X, recLeft.Height / 2 + 4, recLeft.Width, recLeft.Height / 2);

					// The width is measured for TextSecondary, not for the left label's own
					// secondary text, so the shrink depends on the centre text.
					SizeF TextSize2 = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
					// Adjust font size to fit in the control
					if(TextSize2.Width > (secondary.Width))
						do
						{
							TextSize2 = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
							TextSecondaryFont = new Font(TextSecondaryFont.Name, TextSecondaryFont.Size - 1, FontStyle.Regular);
						} while(TextSize2.Width > (secondary.Width) && (double)TextSecondaryFont.Size >= (double)8);

					gxBuffer.DrawString(leftvalue, Font, brush, primary, format);
					gxBuffer.DrawString(leftvaluesecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);				
				}
			
				if(rightvaluesecondary == null || rightvaluesecondary == "")
					gxBuffer.DrawString(rightvalue, Font, brush, recRight, format);
				else
				{
					Rectangle primary = new Rectangle(recRight.X, recRight.Y, recRight.Width, recRight.Height / 2);
					Rectangle secondary = new Rectangle(recRight.X, recRight.Height / 2 + 4, recRight.Width, recRight.Height / 2);

					// Same as above: the measurement uses TextSecondary, not rightvaluesecondary.
					SizeF TextSize3 = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
					// Adjust font size to fit in the control
					if(TextSize3.Width > (secondary.Width))
						do
						{
							TextSize3 = gxBuffer.MeasureString(TextSecondary, TextSecondaryFont);
							TextSecondaryFont = new Font(TextSecondaryFont.Name, TextSecondaryFont.Size - 1, FontStyle.Regular);
						} while(TextSize3.Width > (secondary.Width) && (double)TextSecondaryFont.Size >= (double)8);

					gxBuffer.DrawString(rightvalue, Font, brush, primary, format);
					gxBuffer.DrawString(rightvaluesecondary, TextSecondaryFont, new SolidBrush(TextSecondaryColor), secondary, format);				
				}

				g.DrawImage(DoubleBufferImage, 0, 0);
				lastCursorCoordinates = touchpoint;

			}
			catch(Exception e){e=null;}
		}
		
		#region Ported methods from WinCE

	    /// <summary>
	    /// With update true, the mode moves to the next one in the cycle, is written to the
	    /// acquisition setup, and ProjectionChanged is raised. With update false, only the current
	    /// mode's labels are shown again and nothing is raised. In RFI mode the method returns
	    /// false and does nothing.
	    /// </summary>
	    public bool ChangeProjection(bool update) {	
	    	// Can not implement when using RFI
	    	if(IsRFI) return false;
            switch (CurrentProjection)
            {
                case ProjectionType.Standard:
                    if (update)
                    {
                        Text = PAN;
                        TextSecondary = Enhanced;
                        CurrentProjection = ProjectionType.Enhanced;
                        ModuleConfiguration.AcquisitionSetup.Projection = ProjectionType.Enhanced;
                    }
                    else
                    {
                        Text = PAN;
                        TextSecondary = Standard;
                    }
                    break;
                case ProjectionType.Enhanced:
                    if (update)
                    {
                        Text = PAN;
                        TextSecondary = Bitewing;
                        CurrentProjection = ProjectionType.Bitewing;
                        ModuleConfiguration.AcquisitionSetup.Projection = ProjectionType.Bitewing;
                    }
                    else
                    {
                        Text = PAN;
                        TextSecondary = Enhanced;
                    }
                    break;
                case ProjectionType.Bitewing:
                    if (update)
                    {
                        Text = TMJ;
                        TextSecondary = "";
                        CurrentProjection = ProjectionType.TMJ;
                        ModuleConfiguration.AcquisitionSetup.Projection = ProjectionType.TMJ;
                    }
                    else
                    {
                        Text = PAN;
                        TextSecondary = Bitewing;                       
                    }
                    break;
                case ProjectionType.TMJ:
                    if (update)
                    {
                        Text = PAN;
                        TextSecondary = Standard;
                        CurrentProjection = ProjectionType.Standard;
                        ModuleConfiguration.AcquisitionSetup.Projection = ProjectionType.Standard;
                    }
                    else
                    {
                        Text = TMJ;
                        TextSecondary = "";
                    }
                    break;        	
            }
            
	   		// Publish a ProjectionChanged event
	    	Object o = new object();
	    	System.EventArgs e = new System.EventArgs();	    	
	    	// Listeners receive a new object as the sender, not this control, and only when update
	    	// is true.
	    	if(update && projectionChangedHandler != null)	projectionChangedHandler(o, e);	
	    	
	    	return true;
	   	}
		#endregion

		public Color Darken(Color c) {
			// Convert rgb to hsv to get brightness.
			ColorHandler.RGB rgb = new ColorHandler.RGB(c.R, c.G, c.B);
			ColorHandler.HSV hsv = ColorHandler.RGBtoHSV(rgb);
			
			// Scales the HSV brightness by DarkenAmount and truncates to int. For example, a value
			// of 90 with the default 0.33 gives 29.
			hsv.value = (int) (hsv.value * this.DarkenAmount);

			return ColorHandler.HSVtoColor(hsv);
		}
        private Graphics g;
	}//end class ModeSelection
}//end namespace
