// Missing part of the device wizard (021), written from its pages: a welcome or final page, with a
// watermark picture down its left side and a large title.
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Wizard
{
    /// <summary>
    /// A wizard page with a watermark picture and a title.
    /// </summary>
    public class ExteriorWizardPage : WizardPage
    {
        protected Label titleLabel;
        protected PictureBox watermarkPicture;

        public ExteriorWizardPage()
        {
            titleLabel = new Label();
            watermarkPicture = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(watermarkPicture)).BeginInit();
            SuspendLayout();

            watermarkPicture.Name = "watermarkPicture";
            watermarkPicture.SetBounds(0, 0, 164, 313);
            watermarkPicture.SizeMode = PictureBoxSizeMode.StretchImage;
            watermarkPicture.TabStop = false;
            titleLabel.Name = "titleLabel";
            titleLabel.SetBounds(176, 16, 305, 48);
            titleLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);

            Controls.Add(watermarkPicture);
            Controls.Add(titleLabel);
            Size = new Size(497, 313);
            ((System.ComponentModel.ISupportInitialize)(watermarkPicture)).EndInit();
            ResumeLayout(false);
        }
    }
}
