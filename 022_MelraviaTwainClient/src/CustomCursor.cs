// Missing part of the TWAIN client, written from PTwain's constructor: the cursor shown over the
// image, where dragging changes brightness and contrast. It is drawn here and loaded as a
// 32 x 32 two-colour .cur image.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Melravia.TwainClient
{
    public static class CustomCursor
    {
        private const int Side = 32;

        /// <summary>An arrow whose tip, the hot spot, is at (hotSpotX, hotSpotY), with a half
        /// black, half white disc (brightness and contrast) beside it.</summary>
        public static Cursor CreateCursor(int hotSpotX, int hotSpotY)
        {
            using (Bitmap picture = new Bitmap(Side, Side))
            {
                using (Graphics g = Graphics.FromImage(picture))
                {
                    int x = hotSpotX, y = hotSpotY;
                    Point[] arrow =
                    {
                        new Point(x, y), new Point(x, y + 16), new Point(x + 4, y + 12), new Point(x + 7, y + 18),
                        new Point(x + 9, y + 17), new Point(x + 6, y + 11), new Point(x + 11, y + 11)
                    };
                    g.FillPolygon(Brushes.White, arrow);
                    g.DrawPolygon(Pens.Black, arrow);
                    g.FillEllipse(Brushes.White, 18, 18, 12, 12);
                    g.FillPie(Brushes.Black, 18, 18, 12, 12, 90, 180);
                    g.DrawEllipse(Pens.Black, 18, 18, 12, 12);
                }
                return new Cursor(new MemoryStream(ToCur(picture, hotSpotX, hotSpotY)));
            }
        }

        /// <summary>Transparent pixels go to the AND mask, the others to black or white.</summary>
        private static byte[] ToCur(Bitmap picture, int hotSpotX, int hotSpotY)
        {
            const int rowBytes = Side / 8, maskBytes = rowBytes * Side, imageBytes = 40 + 8 + 2 * maskBytes;
            MemoryStream cur = new MemoryStream();
            BinaryWriter w = new BinaryWriter(cur);
            // File header, one directory entry and a bitmap header of double height (image, mask).
            w.Write((short)0); w.Write((short)2); w.Write((short)1);
            w.Write((byte)Side); w.Write((byte)Side); w.Write((byte)2); w.Write((byte)0);
            w.Write((short)hotSpotX); w.Write((short)hotSpotY); w.Write(imageBytes); w.Write(22);
            w.Write(40); w.Write(Side); w.Write(Side * 2); w.Write((short)1); w.Write((short)1);
            w.Write(0); w.Write(2 * maskBytes); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(0x00000000); w.Write(0x00FFFFFF);

            byte[] colour = new byte[maskBytes], transparent = new byte[maskBytes];
            for (int row = 0; row < Side; row++)
            {
                for (int col = 0; col < Side; col++)
                {
                    // Rows are stored bottom up, the leftmost pixel in the highest bit.
                    int index = (Side - 1 - row) * rowBytes + col / 8;
                    byte bit = (byte)(0x80 >> (col % 8));
                    Color pixel = picture.GetPixel(col, row);
                    if (pixel.A == 0)
                    {
                        transparent[index] |= bit;
                    }
                    else if (pixel.GetBrightness() > 0.5f)
                    {
                        colour[index] |= bit;
                    }
                }
            }
            w.Write(colour);
            w.Write(transparent);
            return cur.ToArray();
        }
    }
}
