/*
 * Wraps a DSD ActiveX scanner control behind a plain method API. DsdForm only hosts the control,
 * and DsdWrapper creates that form, opens and initializes the scanner, then polls IsImageReady
 * until the control's EndOfImage event sets a flag, reads the stored bitmap and closes the
 * scanner. Every public wrapper method first re-invokes itself on the main form's UI thread,
 * because an ActiveX control must be used from the thread that created it. Invoke blocks until the
 * call finishes and hands back its result.
 */
using System;
using System.IO;
using Acquisition_Agent.Win32;
using Agent.Common.Models;
using SixLabors.ImageSharp;

namespace Acquisition_Agent.Wrappers.DSD
{
    /// <summary>
    /// Hosts the DSD ActiveX control.
    /// </summary>
    public class DsdForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer component container; Dispose releases it only on the managed path, when
        /// disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Public so DsdWrapper can call the control directly and attach its EndOfImage handler.
        /// </summary>
        public AxDSDLib.AxDsd axDsd;

        public DsdForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DsdForm));
            this.axDsd = new AxDSDLib.AxDsd();
            ((System.ComponentModel.ISupportInitialize)(this.axDsd)).BeginInit();
            this.SuspendLayout();
            // 
            // axDsd
            // 
            this.axDsd.Enabled = true;
            this.axDsd.Location = new System.Drawing.Point(12, 12);
            this.axDsd.Name = "axDsd";
            this.axDsd.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axDsd.OcxState")));
            this.axDsd.Size = new System.Drawing.Size(100, 50);
            this.axDsd.TabIndex = 0;
            // 
            // DsdForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.axDsd);
            this.Name = "DsdForm";
            this.Text = "DsdForm";
            ((System.ComponentModel.ISupportInitialize)(this.axDsd)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }

    /// <summary>
    /// Contains methods that call the DSD API.
    /// This wrapper may not be thread safe
    /// </summary>
    public class DsdWrapper
    {
        /// <summary>
        /// Success code returned by the control; Initialize checks each setup call against it and
        /// returns the first other value unchanged.
        /// </summary>
        public const int SoS_OK = 1;
        public const int SO_DIGORAOPTIME = 4; /* Detector Type */
        public const int SO_OP30 = 9; /* Detector Type: OP30 */

        private const int SO_DEF_OPTIONS = 1;
        private const int SO_IMAGE_DIB = 2; /* Set bmp image */
        /// <summary>
        /// OR'ed with SO_IMAGE_DIB in Initialize, which gives 0x80002 as the value passed to
        /// SetImageFormat.
        /// </summary>
        private const int SO_TOP_DOWN_GRAY_8 = 0x80000;

        private DsdForm _dsd;
        /// <summary>
        /// Set by the EndOfImage handler and cleared by Initialize and GetImage, so it marks an
        /// image finished since the last reset.
        /// </summary>
        private bool _isImageReady;

        public void CreateDsd()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(CreateDsd));
                return;
            }

            // Replaces any earlier form, so the wrapper holds one control and one event
            // subscription at a time.
            if (_dsd != null)
            {
                FreeDsd();
            }

            _dsd = new DsdForm();

            _dsd.axDsd.EndOfImage += new AxDSDLib._DDsdEvents_EndOfImageEventHandler(_dsd_EndOfImage);

            // allows the open scanner dialog to become the foreground window after 'show'
            User32.AllowSetForegroundWindow(-1);
        }

        public void FreeDsd()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(FreeDsd));
                return;
            }

            // The handler is unhooked before disposal so the control no longer references this
            // wrapper; _dsd is then cleared so CreateDsd starts fresh.
            _dsd.axDsd.EndOfImage -= _dsd_EndOfImage;
            _dsd.axDsd.Dispose();
            _dsd.Dispose();
            _dsd = null;
        }

        public int OpenScanner(int scannerType)
        {
            if (Program.MainForm.InvokeRequired)
            {
                // Invoke returns object, so the int result is unboxed after the UI thread has run
                // the call.
                return (int) Program.MainForm.Invoke(new Func<int, int>(OpenScanner), scannerType);
            }

            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Acquisition Agent", "DSD");

            // Creates the data folder, or does nothing if it exists, before the control gets it;
            // Initialize later stores DSD.bmp in the same folder without creating it.
            Directory.CreateDirectory(basePath);

            return _dsd.axDsd.OpenScanner(scannerType, SO_DEF_OPTIONS, basePath);
        }

        public int Initialize(int scannerType)
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (int) Program.MainForm.Invoke(new Func<int, int>(Initialize), scannerType);
            }

            // Cleared first so an image flagged before this call is not reported as ready.
            _isImageReady = false;

            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Acquisition Agent", "DSD");
            var result = _dsd.axDsd.SetImageStore(Path.Combine(basePath, "DSD.bmp"));
            if (result != SoS_OK)
            {
                return result;
            }

            result = _dsd.axDsd.SetImageFormat(SO_IMAGE_DIB | SO_TOP_DOWN_GRAY_8);
            if (result != SoS_OK)
            {
                return result;
            }

            // Only SO_DIGORAOPTIME gets ActivateScan; for other types, such as SO_OP30, the method
            // returns SoS_OK after format setup.
            if (scannerType == SO_DIGORAOPTIME)
            {
                _dsd.axDsd.ActivateScan(0); /* correction: 0:on, 1:off */
            }

            return result;
        }

        public void CloseScanner()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(CloseScanner));
                return;
            }

            _dsd.axDsd.CloseScanner();
        }

        public void ShowConfiguration()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(ShowConfiguration));
                return;
            }

            _dsd.axDsd.ActivateSetup(1);
        }

        public bool IsImageReady()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (bool) Program.MainForm.Invoke(new Func<bool>(IsImageReady));
            }

            return _isImageReady;
        }

        public DeviceAttributes GetDeviceAttributes()
        {

            if (Program.MainForm.InvokeRequired)
            {
                return (DeviceAttributes) Program.MainForm.Invoke(new Func<DeviceAttributes>(GetDeviceAttributes));
            }

            var deviceAttributes = new DeviceAttributes();

            deviceAttributes.SerialNumber = _dsd.axDsd.GetDeviceSerialNumber();
            // Keeps only the low 16 bits of the reported size; for example, a return of 0x00020019
            // gives a spacing of 25.
            deviceAttributes.PixelSpacing = (double) (_dsd.axDsd.GetPixelSize() & 0xffff);

            return deviceAttributes;
        }

        public Image GetImage()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (Image) Program.MainForm.Invoke(new Func<Image>(GetImage));
            }

            // Reads the file at the path the control reports as its image store and loads it with
            // ImageSharp. It then discards the control's copy and clears the flag, so the next
            // poll waits for a new scan.
            var bytes = File.ReadAllBytes(_dsd.axDsd.GetImageStore());
            var img = Image.Load(bytes);
            _dsd.axDsd.DiscardImage();

            _isImageReady = false;

            return img;
        }

        /// <summary>
        /// Raised by the control when a scan completes; this is the only place that sets the ready
        /// flag.
        /// </summary>
        private void _dsd_EndOfImage(object sender, AxDSDLib._DDsdEvents_EndOfImageEvent e)
        {
            _isImageReady = true;
        }
    }
}
