/*
 * Finds one element by walking a little-endian DICOM Part 10 file one element at a time. It checks
 * the marker after the preamble, then reads the file meta group (0002) in explicit VR to learn
 * whether the dataset uses implicit VR. It then reads dataset elements until it meets the target
 * tag or passes it. ReadValue decodes each length and skips sequences through SkipUndefinedLength,
 * which calls back into ReadValue for nested elements, so each read ends on the next tag.
 */
using System;
using System.IO;
using System.Text;

namespace Agent.Common
{
    /// <summary>
    /// Reads one string element of a little-endian DICOM Part 10 file (implicit or explicit VR),
    /// skipping the elements and sequences before it.
    /// </summary>
    internal static class DicomTagReader
    {
        /// <summary>
        /// Transfer syntax UID for implicit VR; any other value of (0002,0010) leaves the dataset
        /// read as explicit VR.
        /// </summary>
        private const string ImplicitVrLittleEndian = "1.2.840.10008.1.2";
        /// <summary>
        /// Tags are packed as group &lt;&lt; 16 | element, so (FFFE,E000) becomes 0xFFFEE000, the
        /// same packing used for the target.
        /// </summary>
        private const uint ItemTag = 0xFFFEE000;
        private const uint ItemDelimitationTag = 0xFFFEE00D;
        private const uint SequenceDelimitationTag = 0xFFFEE0DD;
        /// <summary>
        /// A length with every bit set marks an undefined length, closed by a delimiter tag
        /// instead.
        /// </summary>
        private const uint UndefinedLength = 0xFFFFFFFF;

        /// <summary>
        /// The element's text, trimmed of padding, or null when the file lacks it.
        /// </summary>
        public static string ReadString(string path, ushort group, ushort element)
        {
            // Example: group 0x0010, element 0x0020 gives 0x00100020, so numeric order follows the
            // ascending tag order of the dataset.
            var target = ((uint)group << 16) | element;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var stream = reader.BaseStream;
                // Skips the 128-byte preamble; a file shorter than 132 bytes yields fewer than
                // four bytes and fails the check.
                stream.Position = 128;
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "DICM")
                {
                    throw new InvalidDataException($"{path} is not a DICOM file.");
                }

                var explicitVr = true;
                while (stream.Position < stream.Length)
                {
                    var start = stream.Position;
                    var tag = ReadTag(reader);
                    // The first tag outside group 0002 belongs to the dataset; rewinding lets the
                    // next loop read it again in the right VR mode.
                    if (tag >> 16 != 0x0002)
                    {
                        stream.Position = start;
                        break;
                    }

                    var value = ReadValue(reader, tag, true);
                    if (tag == 0x00020010)
                    {
                        // UIDs are padded to even length with a NUL, hence the trim before
                        // comparing.
                        explicitVr = Encoding.ASCII.GetString(value).TrimEnd('\0', ' ') != ImplicitVrLittleEndian;
                    }
                }

                while (stream.Position < stream.Length)
                {
                    var tag = ReadTag(reader);
                    // Dataset tags ascend, so once a larger tag appears the target cannot follow;
                    // seeking 0x00100020 and meeting 0x00100030 ends the search.
                    if (tag > target)
                    {
                        return null;
                    }

                    var value = ReadValue(reader, tag, explicitVr);
                    if (tag == target)
                    {
                        return Encoding.ASCII.GetString(value).TrimEnd('\0', ' ').Trim();
                    }
                }
            }

            return null;
        }

        private static uint ReadTag(BinaryReader reader)
        {
            var group = reader.ReadUInt16();
            var element = reader.ReadUInt16();
            return ((uint)group << 16) | element;
        }

        /// <summary>
        /// Reads an element's value after its tag; a sequence is skipped and gives no bytes.
        /// </summary>
        private static byte[] ReadValue(BinaryReader reader, uint tag, bool explicitVr)
        {
            uint length;
            var isSequence = false;
            if (explicitVr)
            {
                var vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                isSequence = vr == "SQ";
                // These VRs carry two reserved bytes and a 32-bit length; every other explicit VR
                // carries a 16-bit length.
                if (vr == "OB" || vr == "OW" || vr == "OF" || vr == "OD" || vr == "OL" || vr == "OV" || vr == "SQ" ||
                    vr == "SV" || vr == "UC" || vr == "UN" || vr == "UR" || vr == "UT" || vr == "UV")
                {
                    reader.ReadUInt16();
                    length = reader.ReadUInt32();
                }
                else
                {
                    length = reader.ReadUInt16();
                }
            }
            else
            {
                // Implicit VR has no VR field, so a sequence is not recognised; one with a defined
                // length is just read as bytes and discarded.
                length = reader.ReadUInt32();
            }

            if (length == UndefinedLength)
            {
                // Covers undefined-length sequences and any other undefined-length value, such as
                // encapsulated data, which also ends with a sequence delimiter.
                SkipUndefinedLength(reader, explicitVr, SequenceDelimitationTag);
                return Array.Empty<byte>();
            }

            if (isSequence)
            {
                reader.BaseStream.Position += length;
                return Array.Empty<byte>();
            }

            return reader.ReadBytes((int)length);
        }

        /// <summary>
        /// Skips items and nested elements up to the delimiter that closes them.
        /// </summary>
        private static void SkipUndefinedLength(BinaryReader reader, bool explicitVr, uint delimiter)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var tag = ReadTag(reader);
                if (tag == delimiter)
                {
                    // Consumes the delimiter's four-byte length so the caller resumes at the next
                    // tag.
                    reader.ReadUInt32();
                    return;
                }

                if (tag == ItemTag)
                {
                    var itemLength = reader.ReadUInt32();
                    if (itemLength == UndefinedLength)
                    {
                        // An undefined-length item ends at its own item delimiter; this nested
                        // call returns there and the outer loop goes on.
                        SkipUndefinedLength(reader, explicitVr, ItemDelimitationTag);
                    }
                    else
                    {
                        reader.BaseStream.Position += itemLength;
                    }

                    continue;
                }

                // Elements inside an item are read and dropped, recursing through any nested
                // undefined-length values.
                ReadValue(reader, tag, explicitVr);
            }
        }
    }
}
