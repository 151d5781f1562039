// Shared code of the stand-ins (stubs/): DICOM Part 10 files in explicit VR little endian, as the
// TrophyAcquisition and VixWin stand-ins write their generated images.
using System;
using System.IO;
using System.Text;

namespace StandIns.Shared
{
    /// <summary>
    /// Writes a DICOM Part 10 file: a zeroed 128-byte preamble, "DICM", and a meta group whose
    /// length element is taken from the meta elements buffered in memory first, then the caller's
    /// data set. Text pads odd-length values to even length, with a null byte for UI and a space
    /// otherwise.
    /// </summary>
    internal static class ExplicitVrDicom
    {
        /// <summary>The preamble, "DICM" and the meta group of the SOP class and instance, then the data set.</summary>
        public static void Write(string path, string sopClass, string sopInstance, Action<BinaryWriter> dataSet)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[128]);
                writer.Write(Encoding.ASCII.GetBytes("DICM"));
                var meta = new MemoryStream();
                using (var metaWriter = new BinaryWriter(meta))
                {
                    Element(metaWriter, 0x0002, 0x0001, "OB", new byte[] { 0, 1 });
                    Text(metaWriter, 0x0002, 0x0002, "UI", sopClass);
                    Text(metaWriter, 0x0002, 0x0003, "UI", sopInstance);
                    Text(metaWriter, 0x0002, 0x0010, "UI", "1.2.840.10008.1.2.1");
                }

                Element(writer, 0x0002, 0x0000, "UL", BitConverter.GetBytes(meta.ToArray().Length));
                writer.Write(meta.ToArray());
                dataSet(writer);
            }
        }

        /// <summary>The image pixel module of 16-bit pixels; the pixel spacing only when one is given.</summary>
        public static void PixelModule(BinaryWriter writer, int rows, int columns, string spacing)
        {
            Element(writer, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)1));
            Text(writer, 0x0028, 0x0004, "CS", "MONOCHROME2");
            Element(writer, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)rows));
            Element(writer, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)columns));
            if (spacing != null)
            {
                Text(writer, 0x0028, 0x0030, "DS", spacing);
            }

            Element(writer, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16));
            Element(writer, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)16));
            Element(writer, 0x0028, 0x0102, "US", BitConverter.GetBytes((ushort)15));
            Element(writer, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)0));
        }

        public static void Text(BinaryWriter writer, ushort group, ushort element, string vr, string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
            if (bytes.Length % 2 == 1)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
                bytes[bytes.Length - 1] = vr == "UI" ? (byte)0 : (byte)' ';
            }

            Element(writer, group, element, vr, bytes);
        }

        public static void Element(BinaryWriter writer, ushort group, ushort element, string vr, byte[] value)
        {
            writer.Write(group);
            writer.Write(element);
            writer.Write(Encoding.ASCII.GetBytes(vr));
            if (vr == "OB" || vr == "OW")
            {
                writer.Write((ushort)0);
                writer.Write(value.Length);
            }
            else
            {
                writer.Write((ushort)value.Length);
            }

            writer.Write(value);
        }
    }
}
