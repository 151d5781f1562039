// Stand-in for the Instrumentarium/Soredex DSD ActiveX control (AxDSDLib host of DSDLib). No
// scanner exists here: ActivateScan writes a plain generated 8-bit grayscale bitmap to the image
// store and raises EndOfImage; the settings dialog is a plain window.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace AxDSDLib
{
    public class _DDsdEvents_EndOfImageEvent
    {
        public int status;
        public _DDsdEvents_EndOfImageEvent(int status) { this.status = status; }
    }

    public delegate void _DDsdEvents_EndOfImageEventHandler(object sender, _DDsdEvents_EndOfImageEvent e);

    public class AxDsd : Control, ISupportInitialize
    {
        private const int SoS_OK = 1;
        private const int SoS_ERROR = 0;

        private string _imageStore;
        private int _scannerType;

        public event _DDsdEvents_EndOfImageEventHandler EndOfImage;

        /// <summary>Persisted control state; the stand-in keeps none.</summary>
        public AxHost.State OcxState { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        public int OpenScanner(int scannerType, int options, string basePath)
        {
            _scannerType = scannerType;
            return Directory.Exists(basePath) ? SoS_OK : SoS_ERROR;
        }

        public int SetImageStore(string path)
        {
            _imageStore = path;
            return SoS_OK;
        }

        public int SetImageFormat(int format) => SoS_OK;

        public int ActivateScan(int correction)
        {
            if (_imageStore == null)
            {
                return SoS_ERROR;
            }

            using (var bitmap = new Bitmap(480, 640, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = 40 + (x * 7 + y * 3) % 180;
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                using (var stream = File.Create(_imageStore))
                {
                    bitmap.Save(stream, ImageFormat.Bmp);
                }
            }

            EndOfImage?.Invoke(this, new _DDsdEvents_EndOfImageEvent(SoS_OK));
            return SoS_OK;
        }

        public int CloseScanner()
        {
            _scannerType = 0;
            return SoS_OK;
        }

        public int ActivateSetup(int show)
        {
            using (var form = new Form { Text = "DSD Setup", Width = 300, Height = 120, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(new Label { Text = $"Stand-in scanner type {_scannerType}: no settings.", Left = 10, Top = 10, Width = 260 });
                form.ShowDialog();
            }

            return SoS_OK;
        }

        public string GetDeviceSerialNumber() => "DSD-STANDIN-" + _scannerType;

        /// <summary>Pixel size in microns in the low word.</summary>
        public int GetPixelSize() => 30;

        public string GetImageStore() => _imageStore;

        public int DiscardImage()
        {
            if (File.Exists(_imageStore))
            {
                File.Delete(_imageStore);
            }

            return SoS_OK;
        }
    }
}
