// Shared code of the stand-ins (stubs/): the plain generated image (a colour a pixel) that a
// stand-in serves or writes in place of a real capture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace StandIns.Shared
{
    internal static class GeneratedImage
    {
        public static byte[] Make(int width, int height, ImageFormat format, Func<int, int, Color> color)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        bitmap.SetPixel(x, y, color(x, y));
                    }
                }

                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
