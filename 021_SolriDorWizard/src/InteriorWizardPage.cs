// Missing part of the device wizard (021), written from its pages: an inner page, with a white
// header holding the title and a picture, and an etched line below the header.
using System.Drawing;
using System.Windows.Forms;

namespace SolriDor.Wizard
{
    /// <summary>
    /// A wizard page with a header (title and picture) above its content.
    /// </summary>
    public class InteriorWizardPage : WizardPage
    {
        protected Label titleLabel;
        protected Panel headerPanel;
        protected PictureBox headerPicture;
        protected Label headerSeparator;

        public InteriorWizardPage()
        {
            titleLabel = new Label();
            headerPanel = new Panel();
            headerPicture = new PictureBox();
            headerSeparator = new Label();
            headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(headerPicture)).BeginInit();
            SuspendLayout();

            titleLabel.Name = "titleLabel";
            titleLabel.SetBounds(16, 12, 400, 40);
            titleLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            titleLabel.BackColor = Color.Transparent;
            headerPanel.Name = "headerPanel";
            headerPanel.SetBounds(0, 0, 497, 64);
            headerPanel.BackColor = Color.White;
            headerPanel.Controls.Add(titleLabel);
            headerPicture.Name = "headerPicture";
            headerPicture.SetBounds(433, 0, 64, 64);
            headerPicture.BackColor = Color.White;
            headerPicture.TabStop = false;
            headerSeparator.Name = "headerSeparator";
            headerSeparator.BorderStyle = BorderStyle.Fixed3D;
            headerSeparator.SetBounds(0, 64, 497, 2);

            Controls.Add(headerSeparator);
            Controls.Add(headerPicture);
            Controls.Add(headerPanel);
            Size = new Size(497, 313);
            headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(headerPicture)).EndInit();
            ResumeLayout(false);
        }
    }
}
