/*
 * A two-state image toggle built from two picture boxes of the same size stacked at the origin.
 * With sliding on, pressing either box raises pbSegmentSelected and sets its height to the
 * pointer's Y, so the selected image shows from the top down as the finger moves. On release, a
 * height above half of pbSegment's height selects the control, and anything less deselects it. The
 * IsSelected setter then restores full height and raises whichever image matches. With sliding
 * off, a click toggles IsSelected. The IsPressed flag is shared by the handlers of both boxes.
 */
namespace SolriDor.Panoramic.WinCE
    {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Image toggle that is selected by sliding down over it.
    /// </summary>
    public class SlidingImageSelector : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.PictureBox pbSegment;
        public System.Windows.Forms.PictureBox pbSegmentSelected;

        public event System.EventHandler SelectionChanged;
        /// <summary>
        /// Set by MouseDown on either box and cleared by MouseUp on either; MouseMove resizes only
        /// while it is set.
        /// </summary>
        private bool IsPressed;
        
        private bool isSelected = false;

        // Bool to enable tick sound
        private bool enableSound = false;

        /// <summary>
        /// When false, the mouse handlers do nothing and the click handlers only raise
        /// SelectionChanged, so IsSelected never changes from user input.
        /// </summary>
        private bool enableFunction = true;
        /// <summary>
        /// Chooses between drag-to-select (true) and click-to-toggle (false).
        /// </summary>
        private bool slideEnabled = true;

        public SlidingImageSelector()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// The placeholder bitmap is not stored in the picture box, so each get on an empty box
        /// allocates a new 110x243 bitmap.
        /// </summary>
        public System.Drawing.Image Image_NoSelection
        {
            get
            {
                // Has image been initialized
                if (pbSegment.Image != null)
                {
                    return pbSegment.Image;
                }
                else
                {
                    // If Image has not been initialized have to return an image.
                    // If not returned then a designer exception occurs.
                    return new System.Drawing.Bitmap(110, 243);
                }
            }
            set
            {
                pbSegment.Image = value;
            }
        }

        public System.Drawing.Image Image_Selected
        {
            get
            {
                // Has image been initialized
                if (pbSegmentSelected.Image != null)
                {
                    return pbSegmentSelected.Image;
                }
                else
                {
                    // If Image has not been initialized have to return an image.
                    // If not returned then a designer exception occurs.
                    return new System.Drawing.Bitmap(110, 243);
                }
            }
            set
            {
                pbSegmentSelected.Image = value;
            }
        }

        /// <summary>
        /// Setting a value equal to the current one still restacks the images and plays the click.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (value == true)
                {
                    // A drag can leave pbSegmentSelected shorter than the control, so both
                    // branches give it back the full client height, for example 223 at the
                    // designed size.
                    pbSegmentSelected.Height = this.ClientRectangle.Height;
                    pbSegmentSelected.BringToFront();
                }
                else
                {
                    pbSegmentSelected.Height = this.ClientRectangle.Height;
                    pbSegment.BringToFront();
                }

                // A failure to play the sound is swallowed, so the state below is still stored.
                if (enableSound)
                {
                    try
                    {
                        SolriDor.Panoramic.WinCE.PanSounds.PlayClick();
                    }
                    catch (Exception)
                    {
                    }
                }

                isSelected = value;
            }
            get
            {
                return isSelected;
            }
        }

        public bool EnableSound
        {
            set
            {
                enableSound = value;
            }
            get
            {
                return enableSound;
            }
        }

        public bool EnableFunction
        {
            set
            {
                enableFunction = value;
            }
            get
            {
                return enableFunction;
            }
        }

        public bool SlideEnabled
        {
            set
            {
                slideEnabled = value;
            }
            get
            {
                return slideEnabled;
            }
        }        

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged (e);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlidingImageSelector));
            this.pbSegment = new System.Windows.Forms.PictureBox();
            this.pbSegmentSelected = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // pbSegment
            // 
            this.pbSegment.Image = ((System.Drawing.Image)(resources.GetObject("pbSegment.Image")));
            this.pbSegment.Location = new System.Drawing.Point(0, 0);
            this.pbSegment.Name = "pbSegment";
            this.pbSegment.Size = new System.Drawing.Size(110, 243);
            this.pbSegment.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbSegment_MouseMove);
            this.pbSegment.Click += new System.EventHandler(this.pbSegment_Click);
            this.pbSegment.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbSegment_MouseDown);
            this.pbSegment.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbSegment_MouseUp);
            // 
            // pbSegmentSelected
            // 
            this.pbSegmentSelected.Image = ((System.Drawing.Image)(resources.GetObject("pbSegmentSelected.Image")));
            this.pbSegmentSelected.Location = new System.Drawing.Point(0, 0);
            this.pbSegmentSelected.Name = "pbSegmentSelected";
            this.pbSegmentSelected.Size = new System.Drawing.Size(110, 243);
            this.pbSegmentSelected.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbSegmentSelected_MouseMove);
            this.pbSegmentSelected.Click += new System.EventHandler(this.pbSegmentSelected_Click);
            this.pbSegmentSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbSegmentSelected_MouseDown);
            this.pbSegmentSelected.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbSegmentSelected_MouseUp);
            // 
            // SlidingImageSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pbSegmentSelected);
            this.Controls.Add(this.pbSegment);
            this.Name = "SlidingImageSelector";
            this.Size = new System.Drawing.Size(110, 223);
            this.ResumeLayout(false);

        }
        #endregion

        private void pbSegment_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            IsPressed = true;
            if (SlideEnabled)
            {
                // The box is hidden while it is raised and resized, then shown at its new height.
                pbSegmentSelected.Visible = false;
                pbSegmentSelected.BringToFront();
                // Both boxes sit at (0,0), so e.Y from either box is the same distance from the
                // control's top and serves directly as the new height.
                int ypos = e.Y;
                pbSegmentSelected.Size = new System.Drawing.Size(pbSegmentSelected.Width, ypos);
                pbSegmentSelected.Visible = true;
            }
        }

        private void pbSegment_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            if (SlideEnabled)
            {
                if (IsPressed)
                {
                    int ypos = e.Y;
                    pbSegmentSelected.Size = new System.Drawing.Size(pbSegmentSelected.Width, ypos);
                }
            }
        }

        private void pbSegment_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            IsPressed = false;
            if (SlideEnabled)
            {
                // With pbSegment 243 high, the threshold is 243 / 2 = 121 in integer division: a
                // final height of 122 selects, and 121 or less deselects.
                if (pbSegmentSelected.Height > (pbSegment.Height / 2))
                    IsSelected = true;
                else
                    IsSelected = false;

                // The sender passed on is the picture box that got the event, not this control.
                // The event is raised on every release, even when the state did not change.
                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Mirrors pbSegment_MouseDown, so a drag can begin on whichever image is on top.
        /// </summary>
        private void pbSegmentSelected_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            IsPressed = true;
            if (SlideEnabled)
            {
                pbSegmentSelected.Visible = false;
                pbSegmentSelected.BringToFront();
                int ypos = e.Y;
                pbSegmentSelected.Size = new System.Drawing.Size(pbSegmentSelected.Width, ypos);
                pbSegmentSelected.Visible = true;
            }
        }

        private void pbSegmentSelected_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            if (SlideEnabled)
            {
                if (IsPressed)
                {
                    int ypos = e.Y;
                    pbSegmentSelected.Size = new System.Drawing.Size(pbSegmentSelected.Width, ypos);
                }
            }
        }

        private void pbSegmentSelected_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!enableFunction)
                return;

            IsPressed = false;
            if (SlideEnabled)
            {
                if (pbSegmentSelected.Height > (pbSegment.Height / 2))
                    IsSelected = true;
                else
                    IsSelected = false;

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
        }

        private void pbSegmentSelected_Click(object sender, System.EventArgs e)
        {
            // Subscribers are still notified while the control is disabled, though IsSelected
            // keeps its value.
            if (!enableFunction)
            {
                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
                return;
            }

            // In slide mode a click only restacks the images; the selection itself is decided by
            // the MouseUp threshold and no event is raised here.
            if (SlideEnabled)
            {
                pbSegment.BringToFront();
            }
            else
            {
                // Without sliding, each click flips the state through the setter, so the images
                // restack and the optional click sound plays.
                IsSelected = !IsSelected;

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
        }

        private void pbSegment_Click(object sender, System.EventArgs e)
        {
            if (!enableFunction)
            {
                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
                return;
            }

            // Raises the selected image over pbSegment, the reverse of pbSegmentSelected_Click,
            // without changing IsSelected.
            if (SlideEnabled)
            {
                pbSegmentSelected.BringToFront();
            }
            else
            {
                IsSelected = !IsSelected;

                if (SelectionChanged != null)
                    SelectionChanged(sender, e);
            }
        }
    }
}
