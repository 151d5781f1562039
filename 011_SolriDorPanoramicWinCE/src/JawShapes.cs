/*
 * Shows three clickable jaw-shape pictures in a row and tracks which shape is selected. A click on
 * a picture goes through ChangeShape, which records the shape and, once all three normal images
 * have been supplied, highlights the clicked picture with its selected image before
 * JawShapeChanged is raised. Until those images are set from outside, the pictures keep the images
 * the designer loaded from resources.
 */
using System;
using System.Windows.Forms;

using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    public class JawShapes : UserControl
    {
        private System.ComponentModel.IContainer components;
    
        public JawShapes()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            // The image properties read here are still null during construction, so each ?? keeps
            // the resource image InitializeComponent just loaded.
            try
            {
                jawNarrow.Image = ImageNarrowJaw ?? jawNarrow.Image;
                jawNormal.Image = ImageNormalJaw ?? jawNormal.Image;
                jawWide.Image = ImageWideJaw ?? jawWide.Image;
            }
			catch (Exception )
			{
	           
			}

            this.Invalidate();
        }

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
        /// The three boxes sit side by side at x = 0, 64 and 128, each 64 by 57 pixels, inside a
        /// 194 by 57 control.
        /// </summary>
        public PictureBox jawNarrow;
        public PictureBox jawNormal;
        public PictureBox jawWide;
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JawShapes));
            this.jawNarrow = new System.Windows.Forms.PictureBox();
            this.jawNormal = new System.Windows.Forms.PictureBox();
            this.jawWide = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // jawNarrow
            // 
            this.jawNarrow.BackColor = System.Drawing.Color.Transparent;
            this.jawNarrow.Image = ((System.Drawing.Image)(resources.GetObject("jawNarrow.Image")));
            this.jawNarrow.Location = new System.Drawing.Point(0, 0);
            this.jawNarrow.Name = "jawNarrow";
            this.jawNarrow.Size = new System.Drawing.Size(64, 57);
            this.jawNarrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.jawNarrow.Click += new System.EventHandler(this.jawNarrow_Click);
            // 
            // jawNormal
            // 
            this.jawNormal.BackColor = System.Drawing.Color.Transparent;
            this.jawNormal.Image = ((System.Drawing.Image)(resources.GetObject("jawNormal.Image")));
            this.jawNormal.Location = new System.Drawing.Point(64, 0);
            this.jawNormal.Name = "jawNormal";
            this.jawNormal.Size = new System.Drawing.Size(64, 57);
            this.jawNormal.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.jawNormal.Click += new System.EventHandler(this.jawNormal_Click);
            // 
            // jawWide
            // 
            this.jawWide.BackColor = System.Drawing.Color.Transparent;
            this.jawWide.Image = ((System.Drawing.Image)(resources.GetObject("jawWide.Image")));
            this.jawWide.Location = new System.Drawing.Point(128, 0);
            this.jawWide.Name = "jawWide";
            this.jawWide.Size = new System.Drawing.Size(64, 57);
            this.jawWide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.jawWide.Click += new System.EventHandler(this.jawWide_Click);
            // 
            // JawShapes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.jawNarrow);
            this.Controls.Add(this.jawNormal);
            this.Controls.Add(this.jawWide);
            this.Name = "JawShapes";
            this.Size = new System.Drawing.Size(194, 57);
            this.ResumeLayout(false);

        }
        #endregion Component Designer generated code

        public enum JawShape
        {
            Narrow,
            Normal,
            Wide
        };

        /// <summary>
        /// Starts as Normal, but no picture shows a selected image until ChangeShape runs.
        /// </summary>
        private JawShape currentShape = JawShape.Normal;

        private Image imageNarrowJaw = null;

        /// <summary>
        /// Setting this or the other image properties does not repaint; new images only appear on
        /// the next ChangeShape call.
        /// </summary>
        public Image ImageNarrowJaw
        {
            set
            {
                imageNarrowJaw = value;
            }
            get
            {
                return imageNarrowJaw;
            }
        }

        private Image imageNormalJaw = null;

        public Image ImageNormalJaw
        {
            set
            {
                imageNormalJaw = value;
            }
            get
            {
                return imageNormalJaw;
            }
        }

        private Image imageWideJaw = null;

        public Image ImageWideJaw
        {
            set
            {
                imageWideJaw = value;
            }
            get
            {
                return imageWideJaw;
            }
        }

        /// <summary>
        /// Selected images are used only by ChangeShape, and only once all three unselected images
        /// are non-null.
        /// </summary>
        private Image imageNarrowJawSelected = null;

        public Image ImageNarrowJawSelected
        {
            set
            {
                imageNarrowJawSelected = value;
            }
            get
            {
                return imageNarrowJawSelected;
            }
        }

        private Image imageNormalJawSelected = null;

        public Image ImageNormalJawSelected
        {
            set
            {
                imageNormalJawSelected = value;
            }
            get
            {
                return imageNormalJawSelected;
            }
        }

        private Image imageWideJawSelected = null;

        public Image ImageWideJawSelected
        {
            set
            {
                imageWideJawSelected = value;
            }
            get
            {
                return imageWideJawSelected;
            }
        }

        /// <summary>
        /// Setting this directly changes only the stored value; it neither swaps images nor raises
        /// JawShapeChanged.
        /// </summary>
        public JawShape CurrentShape
        {
            set
            {
                currentShape = value;
            }
            get
            {
                return currentShape;
            }
        }


        /// <summary>
        /// The shape is updated before the event is raised, so handlers can read CurrentShape; the
        /// sender passed on is the clicked PictureBox, not this control.
        /// </summary>
        private void jawNarrow_Click(object sender, EventArgs e)
        {
            ChangeShape(JawShape.Narrow);
            if (JawShapeChanged != null)
                JawShapeChanged(sender, e);
        }

        private void jawNormal_Click(object sender, EventArgs e)
        {
            ChangeShape(JawShape.Normal);
            if (JawShapeChanged != null)
                JawShapeChanged(sender, e);
        }

        private void jawWide_Click(object sender, EventArgs e)
        {
            ChangeShape(JawShape.Wide);
            if (JawShapeChanged != null)
                JawShapeChanged(sender, e);
        }

        /// <summary>
        /// Resets every picture to its unselected image before highlighting one, so only one is
        /// highlighted at a time; going from Narrow to Wide restores the narrow image and then puts
        /// the wide selected image in place. If any unselected image is null, only CurrentShape
        /// changes.
        /// </summary>
        public void ChangeShape(JawShape shape)
        {
            CurrentShape = shape;
            if (ImageNarrowJaw != null && ImageNormalJaw != null && ImageWideJaw != null)
            {
                jawNarrow.Image = ImageNarrowJaw;
                jawNormal.Image = ImageNormalJaw;
                jawWide.Image = ImageWideJaw;
                switch (shape)
                {
                    case JawShape.Narrow:
                        jawNarrow.Image = ImageNarrowJawSelected;
                        break;
                    case JawShape.Normal:
                        jawNormal.Image = ImageNormalJawSelected;
                        break;
                    case JawShape.Wide:
                        jawWide.Image = ImageWideJawSelected;
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Forces a full repaint after the size changes.
            this.Invalidate();
        }


        /// <summary>
        /// Raised only by the picture clicks; calling ChangeShape from code does not raise it.
        /// </summary>
        public event EventHandler JawShapeChanged;
    }
}
