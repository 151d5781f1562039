// Stand-in for the Gendex/KaVo GxPicture ActiveX control (GxPictureLib type library and its
// AxGxPictureLib host). No device exists here: every acquisition source is listed, and a scan
// (started, or by itself a second after a source is selected, as a plate reader does) writes
// one plain generated grayscale image file into its folder C:\VixTemp (created with the
// control, as the installation does), reports it through ImageReadyFile and ends.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GxPictureLib;

namespace GxPictureLib
{
    public enum GxAcqusitionSource : short
    {
        iGA_UNKNOWN = 0,
        iGA_VISUALIXGXS = 1,
        iGA_VISUALIXEHD = 2,
        iGA_DIGEXAM = 3,
        iGA_ORTHORALIX = 4,
        iGA_GXDP300 = 5,
        iGA_GXDP700 = 6,
        iGA_GXPS500 = 7,
        iGA_DENOPTIX = 8,
        iGA_KAVO_SE = 9,
        iGA_KAVO_SE_1 = 10
    }

    /// <summary>The control's device collection (1-based).</summary>
    public class GxDevices
    {
        private readonly GxAcqusitionSource[] _sources =
            Enum.GetValues(typeof(GxAcqusitionSource)).Cast<GxAcqusitionSource>().Where(s => s != GxAcqusitionSource.iGA_UNKNOWN).ToArray();

        public short Count => (short)_sources.Length;

        public GxAcqusitionSource get_DeviceID(short index) => _sources[index - 1];
    }
}

namespace AxGxPictureLib
{
    public class _IGxPictureEvents_ImageReadyFileEvent
    {
        public short nPosition;
        public short nSource;
        public string sModality;
        public string sName;

        public _IGxPictureEvents_ImageReadyFileEvent(short position, short source, string modality, string name)
        {
            nPosition = position;
            nSource = source;
            sModality = modality;
            sName = name;
        }
    }

    public delegate void _IGxPictureEvents_ImageReadyFileEventHandler(object sender, _IGxPictureEvents_ImageReadyFileEvent e);

    public class AxGxPictureCtrl : Control
    {
        /// <summary>The folder the installed control saves its images in.</summary>
        private const string ImageFolder = @"C:\VixTemp";

        private GxAcqusitionSource _selected = GxAcqusitionSource.iGA_UNKNOWN;

        public AxGxPictureCtrl()
        {
            Directory.CreateDirectory(ImageFolder);
            // Under Mono with MONO_IOMAP the files named "C:\VixTemp\..." are opened as
            // "C:/VixTemp/...", while the folder itself is listed under its plain name; both exist.
            Directory.CreateDirectory(ImageFolder.Replace('\\', '/'));
        }

        private short _position;
        private Timer _plateTimer;

        public event _IGxPictureEvents_ImageReadyFileEventHandler ImageReadyFile;
        public event EventHandler EndingScan;

        public GxDevices Devices { get; } = new GxDevices();
        public double PixelSize => 0.0254;
        public string SerialNumber => "STANDIN-" + (int)_selected;
        public int Resolution => 1000;

        public void Select() => Select((short)Devices.get_DeviceID(1));

        /// <summary>
        /// Selects the source. A second later the device scans a plate by itself (as a reader
        /// does when a plate goes in), unless an acquisition was started meanwhile.
        /// </summary>
        public void Select(short source)
        {
            _selected = (GxAcqusitionSource)source;
            _plateTimer?.Dispose();
            _plateTimer = new Timer { Interval = 1000 };
            _plateTimer.Tick += (sender, e) =>
            {
                // A failed scan of the reader leaves the host running, as the control's own does.
                try
                {
                    StartAcquisition();
                }
                catch (IOException)
                {
                    _plateTimer?.Dispose();
                    _plateTimer = null;
                }
            };
            _plateTimer.Start();
        }

        /// <summary>Writes one generated 16 x 20 mm plate at 25 microns and reports it.</summary>
        public void StartAcquisition()
        {
            _plateTimer?.Dispose();
            _plateTimer = null;
            _position++;
            // Named as the control names its files (Windows separators), so that the file lands in
            // the folder the host lists under the same name.
            string path = ImageFolder + "\\" + $"GxPicture_{Guid.NewGuid():N}.png";
            using (var bitmap = new Bitmap(640, 800, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = (x + y) * 255 / (bitmap.Width + bitmap.Height);
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                using (var stream = File.Create(path))
                {
                    bitmap.Save(stream, ImageFormat.Png);
                }
            }

            ImageReadyFile?.Invoke(this, new _IGxPictureEvents_ImageReadyFileEvent(_position, (short)_selected, "IO", path));
            EndingScan?.Invoke(this, EventArgs.Empty);
        }

        public void Commit() => _position = 0;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _plateTimer?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
