// Shared code of the stand-ins (stubs/): the DICOM CT slice that the CT stand-ins (ActeonAIS,
// OneRun, IDixelService) write for their plain generated cone beam volumes.
using System;
using System.IO;
using System.Text;

namespace StandIns.Shared
{
    internal static class CtSlice
    {
        public const int Size = 64, Slices = 8;

        /// <summary>
        /// One 16-bit CT slice (64 x 64) of a volume of 8 slices holding a sphere of the radius, implicit VR
        /// little endian without a preamble; with a name, the patient's name comes before the id.
        /// </summary>
        public static byte[] Write(string id, string name, int slice, int radius, int inside, int outside)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Text(writer, 0x0008, 0x0060, "CT");
            if (name != null)
            {
                Text(writer, 0x0010, 0x0010, name);
            }

            Text(writer, 0x0010, 0x0020, id);
            Text(writer, 0x0020, 0x0013, (slice + 1).ToString());
            Element(writer, 0x0028, 0x0002, BitConverter.GetBytes((ushort)1));
            Text(writer, 0x0028, 0x0004, "MONOCHROME2");
            foreach (var value in new[] { new[] { 0x0010, Size }, new[] { 0x0011, Size }, new[] { 0x0100, 16 }, new[] { 0x0101, 16 }, new[] { 0x0102, 15 }, new[] { 0x0103, 0 } })
            {
                Element(writer, 0x0028, value[0], BitConverter.GetBytes((ushort)value[1]));
            }

            var voxels = new byte[Size * Size * 2];
            for (int i = 0; i < Size * Size; i++)
            {
                int dx = i % Size - Size / 2, dy = i / Size - Size / 2, dz = (slice - Slices / 2) * 4;
                BitConverter.GetBytes((ushort)(dx * dx + dy * dy + dz * dz < radius * radius ? inside : outside)).CopyTo(voxels, i * 2);
            }

            Element(writer, 0x7FE0, 0x0010, voxels);
            return stream.ToArray();
        }

        private static void Text(BinaryWriter writer, int group, int element, string value)
        {
            Element(writer, group, element, Encoding.ASCII.GetBytes(value.Length % 2 == 1 ? value + " " : value));
        }

        private static void Element(BinaryWriter writer, int group, int element, byte[] value)
        {
            writer.Write((ushort)group);
            writer.Write((ushort)element);
            writer.Write(value.Length);
            writer.Write(value);
        }
    }
}
