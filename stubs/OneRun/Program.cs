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
using System.Threading;
using System.Xml;
using StandIns.Shared;

namespace OneRun
{
    internal static class Program
    {
        private static readonly string Status = Path.Combine("C:" + Path.DirectorySeparatorChar, "YCINC", "XP81", "Status"),
            ImageData = Path.Combine("C:" + Path.DirectorySeparatorChar, "YCINC", "XP81", "imageData");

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
            for (int slice = 0; slice < CtSlice.Slices; slice++)
            {
                File.WriteAllBytes(Path.Combine(volumeFolder, $"CT{slice + 1:D3}.dcm"), CtSlice.Write(id, name.Replace(' ', '^'), slice, 20, 1800, 80));
            }

            File.Delete(acquisition);
            File.Delete(running);
            return 0;
        }
    }
}
