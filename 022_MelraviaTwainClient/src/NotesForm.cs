// Missing part of the TWAIN client, written from PTwain.OnNotePadClick and NotesEventProcessor:
// the notes of the current image (or the defaults when there is none). OK reports the notes
// through CloseingEvent; closing the window reports Closing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melravia.TwainClient
{
    public class NotesForm : Form
    {
        private static readonly string[] Captions = { "Patient name", "Practice name", "kV", "mA", "mS", "Projection" };

        /// <summary>
        /// fields[i] pairs with Captions[i]; the OK handler reads them by these indexes.
        /// </summary>
        private TextBox[] fields = new TextBox[Captions.Length];

        public event InComingTwainEventHandler CloseingEvent;

        public NotesForm(ImgContainer image)
            : this(image.PatientName, image.PracticeName, image.kV, image.mA, image.mS, image.Projection)
        {
        }

        internal NotesForm(Properties.Settings settings)
            : this(settings.PatientName, settings.PracticeName, settings.kV, settings.mA, settings.mS, settings.Projection)
        {
        }

        /// <summary>
        /// Values must come in Captions order and number at least six, or the loop below throws
        /// IndexOutOfRangeException.
        /// </summary>
        private NotesForm(params string[] values)
        {
            Text = "Notes";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            // 28 px per row plus 46 for the buttons: 6 rows give 214 px.
            ClientSize = new Size(280, 28 * Captions.Length + 46);

            for (int i = 0; i < Captions.Length; i++)
            {
                Label label = new Label { Text = Captions[i] };
                label.SetBounds(10, 14 + 28 * i, 90, 20);
                // A null note is shown as an empty box.
                fields[i] = new TextBox { Text = values[i] ?? "" };
                fields[i].SetBounds(104, 10 + 28 * i, 164, 20);
                Controls.Add(label);
                Controls.Add(fields[i]);
            }

            Button ok = new Button { Text = "OK" };
            ok.SetBounds(112, 28 * Captions.Length + 14, 75, 24);
            ok.Click += delegate
            {
                TwainEventArgs args = new TwainEventArgs(false);
                args.PatientName = fields[0].Text;
                // The practice name travels as ClinicName.
                args.ClinicName = fields[1].Text;
                args.kV = fields[2].Text;
                args.mA = fields[3].Text;
                args.mS = fields[4].Text;
                args.Projection = fields[5].Text;
                // Close then also raises FormClosed, so OK sends the notes first and a Closing
                // event (true) after them.
                CloseingEvent?.Invoke(this, args);
                Close();
            };
            Button cancel = new Button { Text = "Cancel" };
            cancel.SetBounds(193, 28 * Captions.Length + 14, 75, 24);
            cancel.Click += delegate { Close(); };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;

            // Raised on every close, whether by OK, Cancel or the window frame.
            FormClosed += delegate { CloseingEvent?.Invoke(this, new TwainEventArgs(true)); };
        }
    }
}
