// Stand-in for the Schick CDR COM type libraries (CDRXrayLib acquisition control, CDRDATALib
// image objects, CDRImageProcessLib "Processus Maximus"). No sensor exists here: an acquisition
// fills the image with a plain generated grayscale picture; the properties dialog is a plain window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CDRDATALib;

namespace CDRDATALib
{
    /// <summary>The picture of an image, as a GDI bitmap handle.</summary>
    public class CDRPicture
    {
        internal Bitmap Bitmap;
        public long Handle => Bitmap == null ? 0 : Bitmap.GetHbitmap().ToInt64();
    }

    public interface ICDRImage
    {
        double MicronsPerPixel { get; }
        string SensorNumber { get; }
        CDRPicture Picture { get; }
    }

    public interface ICDRImageList
    {
        ICDRImage this[int index] { get; }
    }

    public interface ICDRDataFactory
    {
        ICDRImage CreateUnassignedImage();
    }

    public class CDRImageClass : ICDRImage
    {
        public double MicronsPerPixel { get; internal set; }
        public string SensorNumber { get; internal set; }
        public CDRPicture Picture { get; } = new CDRPicture();
    }

    public class CDRImageListClass : List<ICDRImage>, ICDRImageList
    {
    }

    public class CDRDataFactoryClass : ICDRDataFactory
    {
        public ICDRImage CreateUnassignedImage() => new CDRImageClass();
    }

    public class CDRViewSetItemClass
    {
    }
}

namespace CDRXrayLib
{
    public interface ICDRAcquire
    {
        bool AutoAccept { get; set; }
        bool AutoAcquire { get; set; }
        void ShowPropertiesDialog();
        int GetImageStatus();
        void AcquireImage(ICDRImage image, object viewSetItem);
    }

    public class AcquireCtrlClass : ICDRAcquire
    {
        private int _status;

        public bool AutoAccept { get; set; }
        public bool AutoAcquire { get; set; }

        /// <summary>A plain properties window: the stand-in sensor has no settings.</summary>
        public void ShowPropertiesDialog()
        {
            using (var form = new Form { Text = "CDR Properties", Width = 300, Height = 120, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(new Label { Text = "Stand-in CDR sensor: no settings.", Left = 10, Top = 10, Width = 260 });
                form.ShowDialog();
            }
        }

        /// <summary>1 once an image was acquired, else 0.</summary>
        public int GetImageStatus() => _status;

        public void AcquireImage(ICDRImage image, object viewSetItem)
        {
            var cdrImage = (CDRImageClass)image;
            var bitmap = new Bitmap(400, 300);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    int v = 255 - (x * 255 / bitmap.Width);
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            }

            cdrImage.Picture.Bitmap = bitmap;
            cdrImage.MicronsPerPixel = 19.5;
            cdrImage.SensorNumber = "CDR-STANDIN";
            _status = 1;
        }
    }
}

namespace CDRImageProcessLib
{
    public interface CDRImageProcessor
    {
        bool IsProcessusMaximusAvailable(ICDRImage image);
        bool ProcessusMaximus(ICDRImage image, out object imageList, ref string parameters);
    }

    /// <summary>Processing is not available in the stand-in.</summary>
    public class CDRImageProcessorClass : CDRImageProcessor
    {
        public bool IsProcessusMaximusAvailable(ICDRImage image) => false;

        public bool ProcessusMaximus(ICDRImage image, out object imageList, ref string parameters)
        {
            imageList = null;
            return false;
        }
    }
}
