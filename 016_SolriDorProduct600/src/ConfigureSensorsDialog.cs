/*
 * Lists sensor files found on disk and shows which one matches the sensor reported by the attached
 * device. On load it scans the sensor directory for files whose names contain "Offset Image" and
 * adds one grid row per file, holding a serial number taken from the file name and a type chosen
 * by file size. It then reads the device's sensor serial number and type, selects the matching row
 * and turns the check button's LED image green. Add opens a calibration files dialog and rescans,
 * and Remove deletes files by serial number and rescans. Errors are traced rather than shown.
 */
using System;
using System.Windows.Forms;

using SolriDor;
using SolriDor.Common;

using System.Drawing;
using System.IO;
using System.Reflection;
using SolriDor.Filters;


namespace SolriDor.Product600
{
    public class ConfigureSensorsDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Button buttonSensorAdd;
        private Button buttonClose;
        private Button buttonSensorRemove;
        private DataGridView dgSensors;
        private Label lbDeviceProductFamilyText;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private Button buttonCheckSensor;
        private Label lbSensorType;
        private Label lbSensorSerialNumber;
        private Label labelSensorSN;
        private Label labelSensorType;
        private PictureBox pbSensor;
        /// <summary>
        /// Both bitmaps are loaded once in the constructor, and LoadDeviceAttributes detects a
        /// match by comparing the button's Image reference with bitmapLED_GreenFlash, so these
        /// exact instances must be the ones assigned.
        /// </summary>
        private Bitmap bitmapLED_GreenFlash;
        private Bitmap bitmapLED_RedFlash;
        private DataGridViewTextBoxColumn colSerialNumber;
        private DataGridViewTextBoxColumn colDescription;
        private Product600Device myProduct600;
        private string serialNumber;
        /// <summary>
        /// Overwritten for each file while LoadSensorsDialog scans, so after a scan it holds the
        /// type of the last matching file.
        /// </summary>
        private string sensorType;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureSensorsDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.buttonSensorAdd = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonSensorRemove = new System.Windows.Forms.Button();
            this.dgSensors = new System.Windows.Forms.DataGridView();
            this.colSerialNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lbDeviceProductFamilyText = new System.Windows.Forms.Label();
            this.buttonCheckSensor = new System.Windows.Forms.Button();
            this.lbSensorType = new System.Windows.Forms.Label();
            this.lbSensorSerialNumber = new System.Windows.Forms.Label();
            this.labelSensorSN = new System.Windows.Forms.Label();
            this.labelSensorType = new System.Windows.Forms.Label();
            this.pbSensor = new System.Windows.Forms.PictureBox();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgSensors)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSensor)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSensorAdd
            // 
            resources.ApplyResources(this.buttonSensorAdd, "buttonSensorAdd");
            this.buttonSensorAdd.Name = "buttonSensorAdd";
            this.buttonSensorAdd.UseVisualStyleBackColor = true;
            this.buttonSensorAdd.Click += new System.EventHandler(this.buttonSensorAdd_Click);
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonSensorRemove
            // 
            resources.ApplyResources(this.buttonSensorRemove, "buttonSensorRemove");
            this.buttonSensorRemove.Name = "buttonSensorRemove";
            this.buttonSensorRemove.UseVisualStyleBackColor = true;
            this.buttonSensorRemove.Click += new System.EventHandler(this.buttonSensorRemove_Click);
            // 
            // dgSensors
            // 
            this.dgSensors.AllowUserToAddRows = false;
            this.dgSensors.AllowUserToDeleteRows = false;
            this.dgSensors.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgSensors, "dgSensors");
            this.dgSensors.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgSensors.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgSensors.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgSensors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgSensors.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSerialNumber,
            this.colDescription});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgSensors.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgSensors.MultiSelect = false;
            this.dgSensors.Name = "dgSensors";
            this.dgSensors.ReadOnly = true;
            this.dgSensors.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgSensors.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgSensors.RowHeadersVisible = false;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.White;
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.dgSensors.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dgSensors.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.dgSensors.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
            this.dgSensors.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgSensors.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dgSensors_RowPrePaint);
            // 
            // colSerialNumber
            // 
            this.colSerialNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.colSerialNumber, "colSerialNumber");
            this.colSerialNumber.Name = "colSerialNumber";
            this.colSerialNumber.ReadOnly = true;
            // 
            // colDescription
            // 
            this.colDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.colDescription, "colDescription");
            this.colDescription.Name = "colDescription";
            this.colDescription.ReadOnly = true;
            // 
            // lbDeviceProductFamilyText
            // 
            resources.ApplyResources(this.lbDeviceProductFamilyText, "lbDeviceProductFamilyText");
            this.lbDeviceProductFamilyText.Name = "lbDeviceProductFamilyText";
            // 
            // buttonCheckSensor
            // 
            this.buttonCheckSensor.BackColor = System.Drawing.SystemColors.Window;
            this.buttonCheckSensor.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.buttonCheckSensor, "buttonCheckSensor");
            this.buttonCheckSensor.Name = "buttonCheckSensor";
            this.buttonCheckSensor.UseVisualStyleBackColor = true;
            this.buttonCheckSensor.Click += new System.EventHandler(this.buttonCheckSensor_Click);
            // 
            // lbSensorType
            // 
            this.lbSensorType.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbSensorType, "lbSensorType");
            this.lbSensorType.Name = "lbSensorType";
            // 
            // lbSensorSerialNumber
            // 
            this.lbSensorSerialNumber.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.lbSensorSerialNumber, "lbSensorSerialNumber");
            this.lbSensorSerialNumber.Name = "lbSensorSerialNumber";
            // 
            // labelSensorSN
            // 
            this.labelSensorSN.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelSensorSN, "labelSensorSN");
            this.labelSensorSN.Name = "labelSensorSN";
            // 
            // labelSensorType
            // 
            this.labelSensorType.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.labelSensorType, "labelSensorType");
            this.labelSensorType.Name = "labelSensorType";
            // 
            // pbSensor
            // 
            resources.ApplyResources(this.pbSensor, "pbSensor");
            this.pbSensor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbSensor.Name = "pbSensor";
            this.pbSensor.TabStop = false;
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            // 
            // ConfigureSensorsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pbSensor);
            this.Controls.Add(this.buttonCheckSensor);
            this.Controls.Add(this.lbSensorType);
            this.Controls.Add(this.lbSensorSerialNumber);
            this.Controls.Add(this.labelSensorSN);
            this.Controls.Add(this.labelSensorType);
            this.Controls.Add(this.lbDeviceProductFamilyText);
            this.Controls.Add(this.dgSensors);
            this.Controls.Add(this.buttonSensorRemove);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSensorAdd);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ConfigureSensorsDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ConfigureSensorsDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigureSensorsDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dgSensors)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSensor)).EndInit();
            this.ResumeLayout(false);

        }

        private Product600Device MyProduct600
        {
            get { return myProduct600; }
            set { myProduct600 = value; }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        public string SensorType
        {
            get { return sensorType; }
            set { sensorType = value; }
        }

        /// <summary>
        /// A device that is not a Product600Device throws inside the try and is only traced, so the
        /// dialog is still built with MyProduct600 null; the device calls in LoadDeviceAttributes
        /// then end in its catch block.
        /// </summary>
        public ConfigureSensorsDialog(DeviceBase open_device)
        {
            try
            {
                InitializeComponent();

                // Determine if the device is a Product600 Device.
                MyProduct600 = open_device as Product600Device;
                if (MyProduct600 == null)
                {
                    throw new Exception("This dialog can only configure Product600 Sensors");
                }

                Assembly myAssembly = Assembly.GetExecutingAssembly();
                // The names must match the embedded resource names exactly; a missing resource
                // makes the image load throw, which is traced below.
                bitmapLED_GreenFlash = new Bitmap(Image.FromStream(myAssembly.GetManifestResourceStream("SolriDor.Product600.LED_GreenFlash.png")));
                bitmapLED_RedFlash = new Bitmap(Image.FromStream(myAssembly.GetManifestResourceStream("SolriDor.Product600.LED_RedFlash.png")));
                buttonCheckSensor.Image = bitmapLED_RedFlash;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    MelraviaTrace.TraceError("Product600.ConfigureSensorsDialog Exception: " +
                           e.Message.ToString() + " | " + e.InnerException.Message.ToString());
                else
                    MelraviaTrace.TraceError("Product600.ConfigureSensorsDialog Exception: " + e.Message.ToString());
            }
        }

        private void ConfigureSensorsDialog_Load(object sender, EventArgs e)
        {
            // The grid must be filled before the device is read so there are rows to match;
            // startup true keeps the "select a sensor" prompt from appearing on first display.
            LoadSensorsDialog();
            LoadDeviceAttributes(true);
        }

        public void LoadDeviceAttributes(Boolean startup)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // Reset to red first so that green afterwards means a match was found in this
                // pass; Update repaints at once because the device reads below may take time.
                buttonCheckSensor.Image = bitmapLED_RedFlash;
                buttonCheckSensor.Update();

                this.lbSensorSerialNumber.Text = MyProduct600.GetSensorSerialNumber();
                UInt32 type = MyProduct600.GetSensorType();
                this.lbSensorType.Text = (type).ToString();

                // Cells[0] is colSerialNumber, the first column added to the grid; every row is
                // checked, so if several rows match, the last one stays selected.
                for (Int16 i = 0; i <= dgSensors.Rows.Count - 1; i++)
                {
                    if (dgSensors.Rows[i].Cells[0].Value.ToString() == this.lbSensorSerialNumber.Text.ToString())
                    {
                        dgSensors.ClearSelection();
                        dgSensors.Rows[i].Selected = true;
                        buttonCheckSensor.Image = bitmapLED_GreenFlash;
                        buttonCheckSensor.Update();
                    }
                }

                // Reference comparison: the image is green only if the loop above assigned it.
                if ((!startup) && (buttonCheckSensor.Image != bitmapLED_GreenFlash))
                {
                    MessageBox.Show(this, Rules.GetString("SENSOR_CALIB_SELECT"), Rules.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("ConfigureProduct600.LoadDeviceAttributes Exception: {0}",e.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void LoadSensorsDialog()
        {
            try
            {
                this.Update();

                // Both sensor directories are created if absent, though only the 600 directory is
                // read.
                if (!Directory.Exists(Rules.MelraviaSensors500Directory))
                {
                    Directory.CreateDirectory(Rules.MelraviaSensors500Directory);
                }

                if (!Directory.Exists(Rules.MelraviaSensors600Directory))
                {
                    Directory.CreateDirectory(Rules.MelraviaSensors600Directory);
                }

                //Get all of the files
                FileInfo[] files = new DirectoryInfo(Rules.MelraviaSensors600Directory).GetFiles();

                // Clearing first keeps repeated scans after Add or Remove from duplicating rows.
                dgSensors.Rows.Clear();
                foreach (FileInfo file in files)
                {
                    //Find all the files that contain *Offset Image* in the filename
                    if (file.Name.Contains("Offset Image"))
                    {
                        // Size in bytes decides the type: a 3,200,000-byte file gives "Sensor Type
                        // 2", while exactly 3,000,000 gives "Sensor Type 1".
                        if (file.Length > 3000000)
                        {
                            sensorType = "Sensor Type 2";
                        }
                        else
                        {
                            sensorType = "Sensor Type 1";
                        }

                        // Extract the FileName without the extension
                        string fileName = Path.GetFileNameWithoutExtension(file.Name);
                        // Extract the Serial Number from the FileName
                        fileName = fileName.Substring(0, 12);

                        //Create a row for the serial number
                        DataGridViewRow row = new DataGridViewRow();
                        // The serial number is the first 12 characters of the name without its
                        // extension, e.g. "ABC123456789 Offset Image.raw" gives "ABC123456789"; a
                        // shorter name throws, ending the scan with only the rows added so far.
                        Int32 rowIndex = dgSensors.Rows.Add(row);
                        dgSensors.Rows[rowIndex].Cells["colSerialNumber"].Value = fileName;

                        //Set the type
                        dgSensors.Rows[rowIndex].Cells["colDescription"].Value = sensorType;
                    }
                }
            }
            catch(Exception e) 
            {
                MelraviaTrace.TraceError("ConfigureSensorsDialog.LoadSensorsDialog Exception: " + e.Message);
            }
            finally
            {
                // Resets the cursor even though this method does not set it, matching the other
                // handlers that share it.
                Cursor.Current = Cursors.Default;
            }
        }

        private void buttonCheckSensor_Click(object sender, EventArgs e)
        {
            LoadDeviceAttributes(false);
            this.Update();
        }

        private void buttonSensorAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Bring up the Calibration Files Dialog
                CalibrationFilesDialog myCalibrationFilesDialog = new CalibrationFilesDialog();
                // Modal, so the rescan below runs only after the dialog closes and picks up any
                // files it added.
                myCalibrationFilesDialog.ShowDialog(this);

                LoadSensorsDialog();
                LoadDeviceAttributes(false);
            }
            catch(Exception ee)
            {
                MelraviaTrace.TraceError("ConfigureSensorsDialog.Add Sensor Exception: " + ee.Message);
            }
        }

        private void buttonSensorRemove_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = MessageBox.Show(this, Rules.GetString("PROMPT_CONTINUE"), 
                    Rules.GetString("SENSOR_REMOVE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // With an empty grid CurrentRow is null and this throws; the catch traces it
                    // and the finally still rescans.
                    string filenameToRemove = dgSensors.Rows[dgSensors.CurrentRow.Index].Cells["colSerialNumber"].Value.ToString();

                    //Get all of the files
                    FileInfo[] files = new DirectoryInfo(Rules.MelraviaSensors600Directory).GetFiles();
                    //Clear the grid
                    dgSensors.Rows.Clear();

                    // Matching uses Contains on the whole file name, so every file in the
                    // directory whose name includes the serial anywhere is deleted, not only the
                    // "Offset Image" file.
                    foreach (FileInfo file in files)
                    {
                        //Find all the files that contain the filename in the filename
                        if (file.Name.Contains(filenameToRemove))
                        {
                            //Remove the read-only attribute
                            file.Attributes &= ~FileAttributes.ReadOnly;
                            // The read-only flag is cleared first because FileInfo.Delete throws
                            // on a read-only file.
                            file.Delete();
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                MelraviaTrace.TraceError("ConfigureSensorsDialog.Remove Sensor Exception: " + ee.Message);
            }
            finally
            {
                // Runs whether or not the user confirmed and after any error, rebuilding the grid
                // that was cleared above and rechecking the device.
                LoadSensorsDialog();
                LoadDeviceAttributes(false);
                Cursor.Current = Cursors.Default;
            }
        }

        private void ConfigureSensorsDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Disposing closes the form; the button's DialogResult of Cancel is also set, so a
            // modal caller sees Cancel.
            this.Dispose();
        }
        private void dgSensors_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            try
            {
                // Nothing is recolored until the grid has a current row; the highlight follows the
                // serial label set by the latest LoadDeviceAttributes call.
                if (dgSensors.CurrentRow != null)
                {
                    // EditedFormattedValue is read so the comparison uses the text as displayed,
                    // and Convert.ToString turns a null cell into an empty string rather than
                    // throwing.
                    String part1 = Convert.ToString(dgSensors["colSerialNumber", e.RowIndex].EditedFormattedValue);
                    if (part1 == this.lbSensorSerialNumber.Text.ToString())
                    {
                        dgSensors.Rows[e.RowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.Aquamarine;
                    }
                    else
                    {
                        dgSensors.Rows[e.RowIndex].DefaultCellStyle.BackColor = System.Drawing.Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.Fail("User Manager Exception: " + ex.Message);
            }
        }
    }
}
