// Missing part of the TWAIN client, written from PTwain.pbSettings_Click: the settings dialog
// (transfer of all images, window on top). ApplyChanges tells whether OK closed it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melravia.TwainClient
{
    /// <summary>
    /// The two properties read and write the check boxes themselves, so values set before the
    /// dialog opens become its starting state, and the boxes' state can be read back after it
    /// closes.
    /// </summary>
    public class TwainConfiguration : Form
    {
        private CheckBox cbMultiImageTransfer = new CheckBox();
        private CheckBox cbTopMost = new CheckBox();

        /// <summary>
        /// False until the OK button's Click runs, which Enter also raises through AcceptButton;
        /// Cancel, Escape or the close box leave it false, and once true it stays true for this
        /// instance.
        /// </summary>
        public bool ApplyChanges { get; private set; }

        public bool MultiImageTransfer
        {
            get { return cbMultiImageTransfer.Checked; }
            set { cbMultiImageTransfer.Checked = value; }
        }

        public bool TopMost
        {
            get { return cbTopMost.Checked; }
            set { cbTopMost.Checked = value; }
        }

        public TwainConfiguration()
        {
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 110);

            cbMultiImageTransfer.Text = "Transfer all images";
            cbMultiImageTransfer.SetBounds(12, 12, 230, 22);
            cbTopMost.Text = "Keep the window on top";
            cbTopMost.SetBounds(12, 38, 230, 22);

            // DialogResult.OK closes a modally shown dialog with that result, and the Click
            // handler below still runs first.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(92, 74, 75, 24);
            ok.Click += delegate { ApplyChanges = true; };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(173, 74, 75, 24);

            Controls.AddRange(new Control[] { cbMultiImageTransfer, cbTopMost, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
