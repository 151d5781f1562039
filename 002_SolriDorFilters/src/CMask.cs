/*
 * Paints the image corners with Filler, in a way chosen by Mode: 0 rounds them through
 * PFImage.ApplyMask, and any other value fills right triangles whose sizes come from a table of
 * exact image dimensions. Mode and Filler come either from the XML parameters of CMask or from the
 * constructor. In the triangle mode, an image whose size matches no table row is left untouched,
 * and a corner whose size is 0 is skipped.
 */
namespace SolriDor.Filters
{
    using SolriDor.Common;
    using System.Runtime.CompilerServices;
    using System.Xml;

    public partial class CMask : BaseFilter
    {
        public const string XmlFilterName = "CMask";
        public int Mode;
        public ushort Filler;

        public CMask(XmlNodeReader reader)
        {
            this.Mode = (int) BaseFilter.getXmlParameter(reader, "CMask", "Mode", 0.0M);
            this.Filler = (ushort) BaseFilter.getXmlParameter(reader, "CMask", "Filler", 0.0M);
        }

        public CMask(int mode, ushort filler)
        {
            this.Mode = mode;
            this.Filler = filler;
        }

        public override void ApplyFilter(PFImage image)
        {
            new PFImage(image);
            // Any Mode other than 0, negative values included, takes the triangle path.
            if (this.Mode == 0)
            {
                this.MaskCorners(ref image);
            }
            else
            {
                this.FillCorners(ref image);
            }
        }

        /// <summary>
        /// Mode 0: rounds the four corners off with Filler, through PFImage.ApplyMask with no
        /// border and a corner radius of one eighth of the shorter side.
        /// </summary>
        public void MaskCorners(ref PFImage image)
        {
            image.ApplyMask(0, System.Math.Min(image.Size.W, image.Size.H) / 8, this.Filler);
        }

        /// <summary>
        /// Each corner gets a triangle whose two legs equal its size: column i from the corner gets
        /// size - i pixels, so a size of 3 fills 3 + 2 + 1 = 6 pixels. Pixels are read as 16-bit
        /// values, and each row is taken as Size.W values counted from the start of Pixels.
        /// </summary>
        public unsafe void FillCorners(ref PFImage image)
        {
            int topLeft;
            int topRight;
            int bottomLeft;
            int bottomRight;
            int width = image.Size.W;
            int height = image.Size.H;
            // Only these exact width and height pairs have sizes. The pairs differ in their top
            // and bottom sizes: two of the five give the bottom corners 0, and one uses unequal
            // sizes for its two top corners.
            if ((width == 0x2ac) && (height == 0x3b4))
            {
                topLeft = 60;
                topRight = 60;
                bottomLeft = 0x71;
                bottomRight = 0x71;
            }
            else if ((width == 0x204) && (height == 790))
            {
                topLeft = 0x39;
                topRight = 0x38;
                bottomLeft = 0;
                bottomRight = 0;
            }
            else if ((width == 0x412) && (height == 0x62c))
            {
                topLeft = 0x75;
                topRight = 0x75;
                bottomLeft = 0;
                bottomRight = 0;
            }
            else if ((width == 0x2a4) && (height == 0x3b4))
            {
                topLeft = 0x6d;
                topRight = 0x6d;
                bottomLeft = 0x38;
                bottomRight = 0x38;
            }
            else
            {
                if ((width != 0x54c) || (height != 0x768))
                {
                    return;
                }
                topLeft = 0xde;
                topRight = 0xde;
                bottomLeft = 0x74;
                bottomRight = 0x74;
            }
            fixed (byte* pixelBytes = image.Pixels)
            {
                ushort* pixels = (ushort*) pixelBytes;
                // No size in the table exceeds 0xde, so the ushort cast keeps each one whole.
                ushort size = (ushort) topLeft;
                for (int i = 0; i < size; i++)
                {
                    for (int j = 0; j < (size - i); j++)
                    {
                        int x = i;
                        int y = j;
                        pixels[(y * image.Size.W) + x] = this.Filler;
                    }
                }
                size = (ushort) topRight;
                for (int k = 0; k < size; k++)
                {
                    for (int m = 0; m < (size - k); m++)
                    {
                        // This corner is mirrored across the vertical centre line, so x counts
                        // inward from the last column.
                        int x = (image.Size.W - 1) - k;
                        int y = m;
                        pixels[(y * image.Size.W) + x] = this.Filler;
                    }
                }
                size = (ushort) bottomLeft;
                for (int n = 0; n < size; n++)
                {
                    for (int p = 0; p < (size - n); p++)
                    {
                        int x = n;
                        // This corner is mirrored across the horizontal centre line, so y counts
                        // upward from the last row.
                        int y = (image.Size.H - 1) - p;
                        pixels[(y * image.Size.W) + x] = this.Filler;
                    }
                }
                size = (ushort) bottomRight;
                for (int q = 0; q < size; q++)
                {
                    for (int r = 0; r < (size - q); r++)
                    {
                        // This corner is mirrored both ways, counting from the last column and the
                        // last row.
                        int x = (image.Size.W - 1) - q;
                        int y = (image.Size.H - 1) - r;
                        pixels[(y * image.Size.W) + x] = this.Filler;
                    }
                }
            }
        }
    }
}
