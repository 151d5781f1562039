// Stand-in for Carestream Processings2DSampleBasic.exe -r <image.dcm> <out.tif> <processing.xml>.
// It reads the 16-bit frame of an uncompressed (explicit VR little endian) DICOM image, stretches
// its grey levels between the frame's minimum and maximum, and writes the result as an 8-bit
// greyscale TIFF. The processing settings file must exist. Exit code 0 on success, 1 otherwise.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Processings2D
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4 || args[0] != "-r" || !File.Exists(args[1]) || !File.Exists(args[3]))
            {
                return 1;
            }

            try
            {
                ReadFrame(args[1], out int rows, out int columns, out byte[] pixels);
                int min = int.MaxValue, max = int.MinValue;
                for (int i = 0; i < rows * columns; i++)
                {
                    int v = BitConverter.ToUInt16(pixels, i * 2);
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }

                using (var bitmap = new Bitmap(columns, rows, PixelFormat.Format24bppRgb))
                {
                    for (int y = 0; y < rows; y++)
                    {
                        for (int x = 0; x < columns; x++)
                        {
                            int v = (BitConverter.ToUInt16(pixels, (y * columns + x) * 2) - min) * 255 / Math.Max(1, max - min);
                            bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                        }
                    }

                    using (var stream = File.Create(args[2]))
                    {
                        bitmap.Save(stream, ImageFormat.Tiff);
                    }
                }

                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }

        private static void ReadFrame(string path, out int rows, out int columns, out byte[] pixels)
        {
            rows = columns = 0;
            pixels = null;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = 128;
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
                {
                    throw new InvalidDataException("Not a DICOM file.");
                }

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    ushort group = reader.ReadUInt16(), element = reader.ReadUInt16();
                    string vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                    int length;
                    if (vr == "OB" || vr == "OW" || vr == "SQ" || vr == "UN" || vr == "UT")
                    {
                        reader.ReadUInt16();
                        length = reader.ReadInt32();
                    }
                    else
                    {
                        length = reader.ReadUInt16();
                    }

                    byte[] value = reader.ReadBytes(length);
                    if (group == 0x0028 && element == 0x0010) rows = BitConverter.ToUInt16(value, 0);
                    else if (group == 0x0028 && element == 0x0011) columns = BitConverter.ToUInt16(value, 0);
                    else if (group == 0x7FE0 && element == 0x0010) pixels = value;
                }
            }

            if (rows == 0 || columns == 0 || pixels == null || pixels.Length < rows * columns * 2)
            {
                throw new InvalidDataException("No 16-bit frame.");
            }
        }
    }
}
