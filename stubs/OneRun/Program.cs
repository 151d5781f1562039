// Stand-in for Yoshida's OneSystem launcher: OneRun.exe /app:IwPMSBridge /patientFile:<xml>.
// There is no CT unit here. It reads the patient file (PatientID, PatientInfo/Name; noted in
// OneRunPatients.txt beside itself), holds OneSystem's status locks XP81/Status/Running.lock and
// Acquisition.lock while it "scans" for a second, writes a plain generated cone beam volume (8
// DICOM CT slices of 64 x 64 voxels with the patient's id, implicit VR little endian) to
// XP81/imageData/<id, numeric ids as ten digits>/Vol_<n>/, drops the locks and exits. These are
// in OneSystem's fixed folder C:\YCINC, which is C:/YCINC under the current directory on Linux.
// Exit code 1 without a readable patient file.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace OneRun
{
    internal static class Program
    {
        private static readonly string Status = Path.Combine("C:" + Path.DirectorySeparatorChar, "YCINC", "XP81", "Status"),
            ImageData = Path.Combine("C:" + Path.DirectorySeparatorChar, "YCINC", "XP81", "imageData");
        private const int Size = 64, Slices = 8;

        private static int Main(string[] args)
        {
            string patientFile = args.FirstOrDefault(a => a.StartsWith("/patientFile:"))?.Substring(13), id, name;
            try
            {
                var patient = new XmlDocument();
                patient.Load(patientFile);
                id = patient.SelectSingleNode("/Patient/PatientID").InnerText;
                name = patient.SelectSingleNode("/Patient/PatientInfo/Name").InnerText;
            }
            catch (Exception exception) when (exception is IOException || exception is XmlException || exception is ArgumentException || exception is NullReferenceException)
            {
                return 1;
            }

            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneRunPatients.txt"), $"{id}|{name}{Environment.NewLine}");
            Directory.CreateDirectory(Status);
            string running = Path.Combine(Status, "Running.lock"), acquisition = Path.Combine(Status, "Acquisition.lock");
            File.WriteAllText(running, string.Empty);
            File.WriteAllText(acquisition, string.Empty);
            Thread.Sleep(1000);

            string folder = Path.Combine(ImageData, long.TryParse(id, out long number) ? number.ToString("D10") : id);
            int volume = Directory.Exists(folder) ? Directory.GetDirectories(folder).Length + 1 : 1;
            string volumeFolder = Path.Combine(folder, "Vol_" + volume);
            Directory.CreateDirectory(volumeFolder);
            for (int slice = 0; slice < Slices; slice++)
            {
                File.WriteAllBytes(Path.Combine(volumeFolder, $"CT{slice + 1:D3}.dcm"), Slice(id, name, slice));
            }

            File.Delete(acquisition);
            File.Delete(running);
            return 0;
        }

        /// <summary>One 16-bit CT slice of a sphere, implicit VR little endian without a preamble.</summary>
        private static byte[] Slice(string id, string name, int slice)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Text(writer, 0x0008, 0x0060, "CT");
            Text(writer, 0x0010, 0x0010, name.Replace(' ', '^'));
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
                BitConverter.GetBytes((ushort)(dx * dx + dy * dy + dz * dz < 20 * 20 ? 1800 : 80)).CopyTo(voxels, i * 2);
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
