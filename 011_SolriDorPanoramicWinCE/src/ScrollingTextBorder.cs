using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// A control to wrap text that is scrolling.
    /// Also has a 'border'.
    /// Allows for some level of reuse of the PictureBox 
    /// control by updating the images based on passed in color.
    /// </summary>
    public class ScrollingTextBorder : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The three border bitmaps are loaded once and swapped into the single PictureBox, so
        /// changing the color never reloads a resource.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PictureBox pbImage;
        private Bitmap imgRedBorder;
        private Bitmap imgAmberBorder;
        private Bitmap imgWhiteBorder;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (pbImage != null) pbImage.Image = null;
                if (imgRedBorder != null) imgRedBorder.Dispose();
                if (imgAmberBorder != null) imgAmberBorder.Dispose();
                if (imgWhiteBorder != null) imgWhiteBorder.Dispose();
            }
            base.Dispose(disposing);
        } // Dispose(bool disposing)

        private void InitializeComponent()
        {
            this.pbImage = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // this.pbImage
            // 
            this.pbImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbImage.Location = new System.Drawing.Point(0, 0);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new System.Drawing.Size(318, 73);
            this.pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // this
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pbImage);
            this.Name = "ScrollingTextBorder";
            this.Size = new System.Drawing.Size(318, 73);
            this.ResumeLayout(false);
        } // private void InitializeComponent()

        /// <summary>
        /// Set colors for the bordering
        /// </summary>
        public enum BorderColor
        {
            Red = 0,
            Amber = 1,
            White = 2
        };

        /// <summary>
        /// Constructor for the user control.
        /// </summary>
        public ScrollingTextBorder()
        {
            InitializeComponent();

            // Get images 
            try
            {
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // This prefix must match the embedded resource names exactly. It does not follow
                // this class's namespace.
                String path = "SolriDor.Panoramic.ModuleEmulator.Resources.";
                // A missing resource makes the Bitmap constructor throw. The borders after it stay
                // null, and SetImage then shows an empty box for those colors.
                this.imgRedBorder = new Bitmap(myAssembly.GetManifestResourceStream(path + "ScrollingTextBorder_Red.jpg"));
                imgAmberBorder = new Bitmap(myAssembly.GetManifestResourceStream(path + "ScrollingTextBorder_Amber.jpg"));
                imgWhiteBorder = new Bitmap(myAssembly.GetManifestResourceStream(path + "ScrollingTextBorder_White.jpg"));
                // The frame starts out white.
                pbImage.Image = imgWhiteBorder;
            }
            catch(Exception e)
            {
                ModuleLog.ReportError("ScrollingTextBorder Error:", e);
            }
        } // ScrollingTextBorder()

        /// <summary>
        /// Sets the image based on color passed in
        /// </summary>
        /// <param name="color">BorderColor object </param>
        public void SetImage(BorderColor color)
        {
            //Change image depending on passed color
            switch (color)
            {
                case BorderColor.Amber:
                    pbImage.Image = imgAmberBorder;
                    break;
                case BorderColor.Red:
                    pbImage.Image = imgRedBorder;
                    break;
                case BorderColor.White:
                    pbImage.Image = imgWhiteBorder;
                    break;
                // Values outside the enum, such as a cast integer, fall back to white.
                default:
                    pbImage.Image = imgWhiteBorder;
                    break;
            }
        } // SetImage(BorderColor color)
    } // ScrollingTextBorder : System.Windows.Forms.UserControl
}// SolriDor.Panoramic.WinCE
