/*
 * Decodes an image file with WPF, re-encodes it losslessly as PNG in memory, and builds a GDI+
 * Bitmap from those bytes.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace WpfBitmapUtility;

public static class WpfBitmapHelper
{
    public static Bitmap LoadBitmapFromFileWpf(string filename)
    {
        var wpfBitmap = new BitmapImage();

        using (var fileStream = File.OpenRead(filename))
        {
            wpfBitmap.BeginInit();
            // OnLoad decodes all pixels during EndInit, so the file stream can close right after
            // without leaving the BitmapImage unreadable.
            wpfBitmap.CacheOption = BitmapCacheOption.OnLoad;
            wpfBitmap.StreamSource = fileStream;
            wpfBitmap.EndInit();
            fileStream.Close();
        }

        using (var memoryStream = new MemoryStream())
        {
            // PNG keeps pixels, including alpha, unchanged for GDI+.
            var encoder = new PngBitmapEncoder
            {
                Frames = { BitmapFrame.Create(wpfBitmap) }
            };

            encoder.Save(memoryStream);
            // GDI+ reads the stream for the bitmap's whole life, so it gets a copy that stays open.
            return new Bitmap(new MemoryStream(memoryStream.ToArray()));
        }
    }
}
