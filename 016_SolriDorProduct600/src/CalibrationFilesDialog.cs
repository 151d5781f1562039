/*
 * Collects file paths in a list through a multi-select file picker, then copies every listed file
 * into the 600 sensors folder under its own file name. An existing target's read-only flag is
 * cleared so it can be overwritten, and each copy is marked read-only. On success the list is
 * emptied and the dialog returns OK. On any failure the error is traced and shown, and the list is
 * kept so Add can be tried again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SolriDor.Common;

namespace SolriDor.Product600
{
    /// <summary>
    /// Adds sensor calibration files: the chosen files are copied, read-only, into the 600
    /// sensors folder, where the sensors dialog lists their offset images.
    /// </summary>
    public class CalibrationFilesDialog : Form
    {
        private readonly ListBox listFiles = new ListBox();

        public CalibrationFilesDialog()
        {
            Text = "Calibration files";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 240);

            listFiles.SetBounds(12, 12, 396, 180);
            Button browse = new Button { Text = "Browse...", Location = new Point(12, 204) };
            Button add = new Button { Text = "Add", Location = new Point(242, 204) };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(332, 204) };
            browse.Click += BrowseClick;
            add.Click += AddClick;
            Controls.AddRange(new Control[] { listFiles, browse, add, close });
            CancelButton = close;
        }

        private void BrowseClick(object sender, EventArgs e)
        {
            using (OpenFileDialog open = new OpenFileDialog { Multiselect = true, Filter = "Calibration files|*.*" })
            {
                if (open.ShowDialog(this) == DialogResult.OK)
                {
                    // Paths are appended without removing duplicates, so a file picked twice is
                    // copied twice onto the same target.
                    listFiles.Items.AddRange(open.FileNames);
                }
            }
        }

        private void AddClick(object sender, EventArgs e)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Rules.MelraviaSensors600Directory);
                foreach (string file in listFiles.Items)
                {
                    // Only the file name is kept, so two sources with the same name from different
                    // folders land on one target, and the later one in the list wins.
                    string target = Path.Combine(Rules.MelraviaSensors600Directory, Path.GetFileName(file));
                    if (File.Exists(target))
                    {
                        // File.Copy with overwrite fails on a read-only target, so the flag set by
                        // an earlier Add is removed first.
                        File.SetAttributes(target, FileAttributes.Normal);
                    }
                    File.Copy(file, target, true);
                    File.SetAttributes(target, FileAttributes.ReadOnly);
                }
                listFiles.Items.Clear();
                // Setting DialogResult closes a form shown with ShowDialog.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Files copied before the failing one stay in the folder.
                MelraviaTrace.TraceError("CalibrationFilesDialog.Add Exception: " + ex.Message);
                MessageBox.Show(this, ex.Message, Rules.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
