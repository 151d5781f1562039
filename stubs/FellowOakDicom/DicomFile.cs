// Stand-in for fo-dicom's DicomFile, DicomDataset and DicomTag (fo-dicom is not served): reads a
// DICOM file (Part 10 with or without its 128 byte preamble, little endian, explicit or implicit
// VR) and gives the values of its top-level elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace FellowOakDicom
{
    public sealed class DicomTag : IEquatable<DicomTag>
    {
        public static readonly DicomTag TransferSyntaxUID = new DicomTag(0x0002, 0x0010, "UI");
        public static readonly DicomTag Modality = new DicomTag(0x0008, 0x0060, "CS");
        public static readonly DicomTag ManufacturerModelName = new DicomTag(0x0008, 0x1090, "LO");
        public static readonly DicomTag ImagerPixelSpacing = new DicomTag(0x0018, 0x1164, "DS");
        public static readonly DicomTag SamplesPerPixel = new DicomTag(0x0028, 0x0002, "US");
        public static readonly DicomTag PhotometricInterpretation = new DicomTag(0x0028, 0x0004, "CS");
        public static readonly DicomTag NumberOfFrames = new DicomTag(0x0028, 0x0008, "IS");
        public static readonly DicomTag Rows = new DicomTag(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = new DicomTag(0x0028, 0x0011, "US");
        public static readonly DicomTag BitsAllocated = new DicomTag(0x0028, 0x0100, "US");
        public static readonly DicomTag BitsStored = new DicomTag(0x0028, 0x0101, "US");
        public static readonly DicomTag PixelRepresentation = new DicomTag(0x0028, 0x0103, "US");
        public static readonly DicomTag WindowCenter = new DicomTag(0x0028, 0x1050, "DS");
        public static readonly DicomTag WindowWidth = new DicomTag(0x0028, 0x1051, "DS");
        public static readonly DicomTag RescaleIntercept = new DicomTag(0x0028, 0x1052, "DS");
        public static readonly DicomTag RescaleSlope = new DicomTag(0x0028, 0x1053, "DS");
        public static readonly DicomTag PixelData = new DicomTag(0x7FE0, 0x0010, "OW");

        private static readonly DicomTag[] Known =
        {
            TransferSyntaxUID, Modality, ManufacturerModelName, ImagerPixelSpacing, SamplesPerPixel, PhotometricInterpretation,
            NumberOfFrames, Rows, Columns, BitsAllocated, BitsStored, PixelRepresentation, WindowCenter, WindowWidth,
            RescaleIntercept, RescaleSlope, PixelData
        };

        public DicomTag(ushort group, ushort element) : this(group, element, null)
        {
        }

        private DicomTag(ushort group, ushort element, string vr)
        {
            Group = group;
            Element = element;
            DictionaryVR = vr;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        /// <summary>The VR an implicit VR file leaves out; null for tags this stand-in does not know.</summary>
        internal string DictionaryVR { get; }

        /// <summary>
        /// Only the seventeen tags in Known have a dictionary VR here, so any other tag in an
        /// implicit VR file is read as UN and its value comes back as ASCII text, whereas fo-dicom
        /// looks every standard tag up in its full data dictionary.
        /// </summary>
        internal static string LookupVR(ushort group, ushort element) =>
            Known.FirstOrDefault(t => t.Group == group && t.Element == element)?.DictionaryVR;

        public bool Equals(DicomTag other) => other != null && other.Group == Group && other.Element == Element;

        public override bool Equals(object obj) => Equals(obj as DicomTag);

        public override int GetHashCode() => (Group << 16) | Element;

        public override string ToString() => $"({Group:X4},{Element:X4})";
    }

    public class DicomFile
    {
        private DicomFile(DicomDataset dataset)
        {
            Dataset = dataset;
        }

        public DicomDataset Dataset { get; }

        public static DicomFile Open(string fileName)
        {
            return new DicomFile(DicomDataset.Read(File.ReadAllBytes(fileName)));
        }
    }

    public class DicomDataset
    {
        private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
        private const string ExplicitVRBigEndian = "1.2.840.10008.1.2.2";
        private const string DeflatedExplicitVRLittleEndian = "1.2.840.10008.1.2.1.99";

        private static readonly string[] LongLengthVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "UC", "UN", "UR", "UT", "SV", "UV" };

        private readonly Dictionary<DicomTag, (string VR, byte[] Value)> _elements = new Dictionary<DicomTag, (string, byte[])>();

        /// <summary>
        /// This is a UID string, while fo-dicom's dataset carries a DicomTransferSyntax object; the
        /// group 0002 meta elements also land in this same dataset instead of in the separate file
        /// meta information set that fo-dicom keeps.
        /// </summary>
        public string TransferSyntax { get; private set; } = ImplicitVRLittleEndian;

        public bool Contains(DicomTag tag) => _elements.ContainsKey(tag);

        public string GetString(DicomTag tag)
        {
            if (!TryGetString(tag, out var value))
            {
                throw new DicomDataException($"Tag {tag} not found in dataset.");
            }

            return value;
        }

        public bool TryGetString(DicomTag tag, out string value)
        {
            value = null;
            if (!_elements.TryGetValue(tag, out var element))
            {
                return false;
            }

            value = string.Join("\\", Values(element));
            return true;
        }

        public T GetSingleValueOrDefault<T>(DicomTag tag, T defaultValue) => GetValueOrDefault(tag, 0, defaultValue);

        public T GetValueOrDefault<T>(DicomTag tag, int index, T defaultValue)
        {
            if (!_elements.TryGetValue(tag, out var element))
            {
                return defaultValue;
            }

            var values = Values(element);
            if (index >= values.Length || values[index].Length == 0)
            {
                return defaultValue;
            }

            return (T)Convert.ChangeType(values[index], typeof(T), CultureInfo.InvariantCulture);
        }

        internal byte[] GetRawValue(DicomTag tag) => _elements.TryGetValue(tag, out var element) ? element.Value : null;

        /// <summary>Text values split at '\'; binary numbers (US, SS, UL, SL, FL, FD) as text.</summary>
        private static string[] Values((string VR, byte[] Value) element)
        {
            var bytes = element.Value;
            switch (element.VR)
            {
                case "US": return Numbers(bytes, 2, i => BitConverter.ToUInt16(bytes, i));
                case "SS": return Numbers(bytes, 2, i => BitConverter.ToInt16(bytes, i));
                case "UL": return Numbers(bytes, 4, i => BitConverter.ToUInt32(bytes, i));
                case "SL": return Numbers(bytes, 4, i => BitConverter.ToInt32(bytes, i));
                case "FL": return Numbers(bytes, 4, i => BitConverter.ToSingle(bytes, i));
                case "FD": return Numbers(bytes, 8, i => BitConverter.ToDouble(bytes, i));
                default:
                    // Text is always decoded as ASCII here, with no regard to Specific Character
                    // Set as fo-dicom applies it, so non-ASCII characters in names come out as
                    // question marks.
                    return Encoding.ASCII.GetString(bytes).TrimEnd('\0', ' ').Split('\\').Select(v => v.Trim(' ', '\0')).ToArray();
            }
        }

        private static string[] Numbers(byte[] bytes, int size, Func<int, IConvertible> read) =>
            Enumerable.Range(0, bytes.Length / size).Select(i => read(i * size).ToString(CultureInfo.InvariantCulture)).ToArray();

        internal static DicomDataset Read(byte[] bytes)
        {
            var dataset = new DicomDataset();
            var position = 0;

            // Part 10 files start with a 128 byte preamble, "DICM" and the explicit VR meta group.
            if (bytes.Length >= 132 && Encoding.ASCII.GetString(bytes, 128, 4) == "DICM")
            {
                position = 132;
                while (position + 4 <= bytes.Length && BitConverter.ToUInt16(bytes, position) == 0x0002)
                {
                    position = dataset.ReadElement(bytes, position, true, true);
                }

                if (dataset.TryGetString(DicomTag.TransferSyntaxUID, out var syntax))
                {
                    dataset.TransferSyntax = syntax;
                }
            }

            // Big endian and deflated files are refused here, though fo-dicom reads both.
            if (dataset.TransferSyntax == ExplicitVRBigEndian || dataset.TransferSyntax == DeflatedExplicitVRLittleEndian)
            {
                throw new DicomDataException($"Transfer syntax {dataset.TransferSyntax} is not supported.");
            }

            var explicitVR = dataset.TransferSyntax != ImplicitVRLittleEndian;
            while (position + 8 <= bytes.Length)
            {
                position = dataset.ReadElement(bytes, position, explicitVR, true);
            }

            return dataset;
        }

        /// <summary>Reads one element at position and returns the position after it; keep is false inside sequences.</summary>
        private int ReadElement(byte[] bytes, int position, bool explicitVR, bool keep)
        {
            var group = BitConverter.ToUInt16(bytes, position);
            var element = BitConverter.ToUInt16(bytes, position + 2);
            position += 4;

            string vr;
            uint length;
            if (group == 0xFFFE)
            {
                // Item and delimitation tags carry no VR.
                vr = null;
                length = BitConverter.ToUInt32(bytes, position);
                position += 4;
            }
            else if (explicitVR)
            {
                vr = Encoding.ASCII.GetString(bytes, position, 2);
                if (LongLengthVRs.Contains(vr))
                {
                    length = BitConverter.ToUInt32(bytes, position + 4);
                    position += 8;
                }
                else
                {
                    length = BitConverter.ToUInt16(bytes, position + 2);
                    position += 4;
                }
            }
            else
            {
                vr = DicomTag.LookupVR(group, element) ?? "UN";
                length = BitConverter.ToUInt32(bytes, position);
                position += 4;
            }

            if (length == 0xFFFFFFFF)
            {
                // A sequence or encapsulated pixel data: items up to the sequence delimiter.
                return SkipItems(bytes, position, explicitVR);
            }

            if (position + length > bytes.Length)
            {
                throw new DicomDataException($"Element ({group:X4},{element:X4}) runs past the end of the file.");
            }

            // Sequence contents are never kept: elements of undefined length are skipped whole in
            // SkipItems, and nested elements are read with keep false, whereas fo-dicom builds
            // DicomSequence items, so encapsulated pixel data is dropped as well.
            if (keep && vr != null && vr != "SQ")
            {
                var value = new byte[length];
                Buffer.BlockCopy(bytes, position, value, 0, (int)length);
                _elements[new DicomTag(group, element)] = (vr, value);
            }

            return position + (int)length;
        }

        private int SkipItems(byte[] bytes, int position, bool explicitVR)
        {
            while (position + 8 <= bytes.Length)
            {
                var group = BitConverter.ToUInt16(bytes, position);
                var element = BitConverter.ToUInt16(bytes, position + 2);
                var length = BitConverter.ToUInt32(bytes, position + 4);
                position += 8;

                if (group == 0xFFFE && element == 0xE0DD)
                {
                    return position;
                }

                if (length != 0xFFFFFFFF)
                {
                    position += (int)length;
                    continue;
                }

                // An item of undefined length: its elements up to the item delimiter.
                while (position + 8 <= bytes.Length && !(BitConverter.ToUInt16(bytes, position) == 0xFFFE && BitConverter.ToUInt16(bytes, position + 2) == 0xE00D))
                {
                    position = ReadElement(bytes, position, explicitVR, false);
                }

                position += 8;
            }

            return position;
        }
    }

    public class DicomDataException : Exception
    {
        public DicomDataException(string message) : base(message)
        {
        }
    }
}
