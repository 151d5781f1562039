// Stand-in for the Acteon AIS imaging software's VDDS-MMI modules. There is no Acteon unit here.
// - AIS.exe --install: registers AIS in the system's VDDS_MMI.INI (C:\Windows\VDDS_MMI.INI; under
//   Mono with MONO_IOMAP=all, C:/Windows/ in the current directory): [AIS] VERSION=1.4 and this
//   program as its PATDATIMPORT, MMOINFEXPORT and MMOEXPORT modules.
// - AIS.exe <exchange INI>: answers the request in the exchange file and sets READY=1 in it.
//   [PATIENT] registers the patient (noted in AisPatients.txt beside this program) and lists its
//   images ([MMOS] COUNT, [MMO<i>] MMOID, TYPENR); a second later AIS "scans" a plain generated
//   cone beam volume for it (8 DICOM CT slices, TYPENR 31) into AIS/<patient id>/<image id>/
//   beside this program. [PATID] lists the patient's images; [MMOIDS] gives the folder of image
//   MMOID1 in [MMOPATH] (ERRORLEVEL 1 and ERRORTEXT for an unknown image).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using StandIns.Shared;

namespace ActeonAIS
{
    internal static class Program
    {
        private static readonly string Store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIS");

        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--install")
            {
                string self = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AIS.exe");
                // The file opened as C:\Windows\... is C:/Windows/... under Mono with MONO_IOMAP.
                Directory.CreateDirectory(Path.Combine("C:", "Windows"));
                File.WriteAllText(@"C:\Windows\VDDS_MMI.INI", $"[AIS]\nVERSION=1.4\nPATDATIMPORT={self}\nMMOINFEXPORT={self}\nMMOEXPORT={self}\n");
                return 0;
            }

            if (args.Length != 1 || !File.Exists(args[0]))
            {
                return 1;
            }

            var ini = Read(args[0]);
            string section = new[] { "PATIENT", "PATID", "MMOIDS" }.FirstOrDefault(ini.ContainsKey);
            if (section == null)
            {
                return 1;
            }

            var request = ini[section];
            string patientId = request.ContainsKey("PATID") ? request["PATID"] : string.Empty;
            if (section == "MMOIDS")
            {
                string imageId = request.ContainsKey("MMOID1") ? request["MMOID1"] : string.Empty;
                string folder = Directory.Exists(Store) ? Directory.GetDirectories(Store).Select(p => Path.Combine(p, imageId)).FirstOrDefault(Directory.Exists) : null;
                if (imageId.Length == 0 || folder == null)
                {
                    request["ERRORLEVEL"] = "1";
                    request["ERRORTEXT"] = "Unknown image: " + imageId;
                }
                else
                {
                    ini["MMOPATH"] = new Dictionary<string, string> { ["MMOID1"] = folder };
                }
            }
            else
            {
                if (section == "PATIENT")
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AisPatients.txt"),
                        $"{patientId}|{Value(request, "LASTNAME")}|{Value(request, "FIRSTNAME")}{Environment.NewLine}");
                }

                string[] images = Directory.Exists(Path.Combine(Store, patientId)) ? Directory.GetDirectories(Path.Combine(Store, patientId)).Select(Path.GetFileName).ToArray() : new string[0];
                ini["MMOS"] = new Dictionary<string, string> { ["COUNT"] = images.Length.ToString() };
                for (int i = 0; i < images.Length; i++)
                {
                    ini[$"MMO{i + 1}"] = new Dictionary<string, string> { ["MMOID"] = images[i], ["TYPENR"] = "31" };
                }
            }

            request["READY"] = "1";
            Write(args[0], ini);
            if (section == "PATIENT" && patientId.Length > 0)
            {
                Thread.Sleep(1000);
                Scan(patientId);
            }

            return 0;
        }

        private static string Value(Dictionary<string, string> section, string key)
        {
            return section.TryGetValue(key, out string value) ? value : string.Empty;
        }

        private static Dictionary<string, Dictionary<string, string>> Read(string path)
        {
            var ini = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;
            foreach (string line in File.ReadAllLines(path, Encoding.Default).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    ini[line.Trim('[', ']')] = section = new Dictionary<string, string>();
                }
                else if (section != null && line.Contains("="))
                {
                    section[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }

            return ini;
        }

        /// <summary>The whole answer at once: written beside the file, then moved over it.</summary>
        private static void Write(string path, Dictionary<string, Dictionary<string, string>> ini)
        {
            var text = new StringBuilder();
            foreach (var section in ini)
            {
                text.Append($"[{section.Key}]\r\n").Append(string.Concat(section.Value.Select(v => $"{v.Key}={v.Value}\r\n"))).Append("\r\n");
            }

            File.WriteAllText(path + ".new", text.ToString(), Encoding.Default);
            File.Replace(path + ".new", path, null);
        }

        /// <summary>A new volume of the patient, written aside and moved in whole.</summary>
        private static void Scan(string patientId)
        {
            string patientFolder = Directory.CreateDirectory(Path.Combine(Store, patientId)).FullName;
            string imageId = $"{patientId}-{Directory.GetDirectories(patientFolder).Length + 1}", temp = Path.Combine(Store, "." + imageId);
            Directory.CreateDirectory(temp);
            for (int slice = 0; slice < CtSlice.Slices; slice++)
            {
                File.WriteAllBytes(Path.Combine(temp, $"CT{slice + 1:D3}.dcm"), CtSlice.Write(patientId, null, slice, 24, 1600, 60));
            }

            Directory.Move(temp, Path.Combine(patientFolder, imageId));
        }
    }
}
