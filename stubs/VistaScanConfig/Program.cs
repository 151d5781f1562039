// Stand-in for VistaScanConfig.exe /vistascaneasy (Duerr VistaEasy). There is no scanner here.
// It announces one registered "VistaScan Mini View" in running.dat in the job folder
// (<temp>/VistaScanJobs, the folder the ddconfig stand-in reports), then takes each VSJob*.ini:
// it "scans" a plain generated plate into <job folder>/<n>.png with its <n>.dat description and
// reports it as event 2 in the job's status file, then ends the job with event 5 (after one
// plate with AutoClose=1, else after two) and, with AutoClose=1, exits. Without jobs it exits
// after ten minutes; running.dat is removed on exit.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace VistaScanConfig
{
    internal static class Program
    {
        private const string DeviceUid = "VSMINI-0001";
        private const string DeviceType = "VistaScanMiniView";

        private static int Main(string[] args)
        {
            if (!args.Any(a => a.Equals("/vistascaneasy", StringComparison.OrdinalIgnoreCase)))
            {
                return 1;
            }

            string jobsDir = Path.Combine(Path.GetTempPath(), "VistaScanJobs");
            Directory.CreateDirectory(jobsDir);
            string runningDat = Path.Combine(jobsDir, "running.dat");
            string modeList = Path.Combine(jobsDir, DeviceUid + "_modes.ini");

            File.WriteAllText(modeList, "[" + DeviceType + "]\r\nModeFlags=IO,PAN,CEPH\r\n");
            WriteAtomically(runningDat, $"[GeneralInfo]\r\nAvailableDevices={DeviceType}\r\nRegisteredDevices={DeviceUid}\r\n[{DeviceUid}]\r\nDeviceType={DeviceType}\r\nModeListFileName={modeList}\r\n");

            try
            {
                DateTime idleSince = DateTime.Now;
                while (DateTime.Now - idleSince < TimeSpan.FromMinutes(10))
                {
                    Thread.Sleep(200);
                    string job = Directory.GetFiles(jobsDir, "VSJob*.ini").OrderBy(f => f).FirstOrDefault();
                    if (job == null)
                    {
                        continue;
                    }

                    Thread.Sleep(200);
                    Dictionary<string, string> parameters = ReadSection(job, "Parameter");
                    File.Delete(job);
                    bool autoClose = parameters.TryGetValue("AutoClose", out string close) && close == "1";
                    RunJob(jobsDir, parameters, autoClose ? 1 : 2);
                    if (autoClose)
                    {
                        break;
                    }

                    idleSince = DateTime.Now;
                }
            }
            finally
            {
                File.Delete(runningDat);
            }

            return 0;
        }

        private static void RunJob(string jobsDir, Dictionary<string, string> parameters, int plates)
        {
            parameters.TryGetValue("StatusFile", out string statusName);
            string statusFile = Path.Combine(jobsDir, string.IsNullOrEmpty(statusName) ? "JobStatus.dat" : statusName);
            var status = new StringBuilder();

            for (int plate = 0; plate < plates; plate++)
            {
                Thread.Sleep(1000);
                string name = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string image = Path.Combine(jobsDir, name + ".png");
                using (var bitmap = new Bitmap(500, 700, PixelFormat.Format24bppRgb))
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            int v = 20 + ((x / 10) ^ (y / 10) ^ plate) % 2 * 60 + y * 150 / bitmap.Height;
                            bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                        }
                    }

                    bitmap.Save(image, ImageFormat.Png);
                }

                File.WriteAllText(Path.ChangeExtension(image, "dat"), "[imageinfo]\r\nPixelsize=25\r\nUsed_projection_factor=1.0\r\nScannerSerial=VS-STANDIN-0001\r\n");
                status.Append($"[{plate}]\r\nEventID=2\r\nImageFilePath={image}\r\n");
                WriteAtomically(statusFile, status.ToString());
            }

            status.Append($"[{plates}]\r\nEventID=5\r\n");
            WriteAtomically(statusFile, status.ToString());
        }

        private static Dictionary<string, string> ReadSection(string path, string section)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(path, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = line.Substring(1, line.Length - 2).Equals(section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    values[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }

            return values;
        }

        private static void WriteAtomically(string path, string text)
        {
            string part = path + ".part";
            File.WriteAllText(part, text, Encoding.Default);
            File.Delete(path);
            File.Move(part, path);
        }
    }
}
