// Stand-in for Sidexis4.exe (SIDEXIS 4) and its SLIDA mailboxes. There is no SIDEXIS here. Its
// mailboxes sit beside it: it reads the records the agent appends to Slida.mbx and answers into
// Agent.mbx. N (patient) and A (open image) records are appended to Patients.txt beside it
// (type|card id|last|first|birth date|image number); for each X (acquisition) record it "takes"
// one plain generated image a second later, <image number>.png beside it, and answers with an M
// (image transfer) record naming that file. It exits three seconds after its last record.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;

namespace Sidexis4
{
    internal static class Program
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        private static int Main()
        {
            DateTime lastRecord = DateTime.Now;
            while (DateTime.Now - lastRecord < TimeSpan.FromSeconds(3))
            {
                Thread.Sleep(200);
                foreach (List<string> record in ReadRecords(Path.Combine(Folder, "Slida.mbx")))
                {
                    lastRecord = DateTime.Now;
                    switch (record[0])
                    {
                        case "N":
                            File.AppendAllText(Path.Combine(Folder, "Patients.txt"), $"N|{record[4]}|{record[1]}|{record[2]}|{record[3]}|{Environment.NewLine}");
                            break;
                        case "A":
                            File.AppendAllText(Path.Combine(Folder, "Patients.txt"), $"A|{record[4]}|{record[1]}|{record[2]}|{record[3]}|{record[10]}{Environment.NewLine}");
                            break;
                        case "X":
                            Thread.Sleep(1000);
                            Acquire(record);
                            break;
                    }
                }
            }

            return 0;
        }

        /// <summary>X: type, image number, last, first, birth date, card id, "", "", tooth/kind, ...</summary>
        private static void Acquire(List<string> request)
        {
            string imageNumber = request[1], imageFile = imageNumber + ".png";
            using (var bitmap = new Bitmap(500, 400, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = 40 + (x * 3 + y) % 180;
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                using (var stream = File.Create(Path.Combine(Folder, imageFile)))
                {
                    bitmap.Save(stream, ImageFormat.Png);
                }
            }

            string toothInfo = request.Count > 8 ? request[8] : string.Empty;
            var fields = new[]
            {
                "M", request[2], request[3], request[4], request[5], toothInfo, DateTime.UtcNow.ToString("dd.MM.yyyy"), DateTime.UtcNow.ToString("HH:mm:ss"),
                Environment.MachineName, imageFile, "\\\\" + Environment.MachineName + "\\SIDEXIS", "\\\\" + Environment.MachineName + "\\AGENT", imageNumber
            };
            var body = new MemoryStream();
            foreach (string field in fields)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(field);
                body.Write(bytes, 0, bytes.Length);
                body.WriteByte(0);
            }

            body.WriteByte(0x0D);
            body.WriteByte(0x0A);
            using (var mailbox = new FileStream(Path.Combine(Folder, "Agent.mbx"), FileMode.Append))
            {
                mailbox.Write(BitConverter.GetBytes((ushort)(body.Length + 2)), 0, 2);
                body.WriteTo(mailbox);
            }
        }

        /// <summary>Takes every record out of the mailbox: a 16-bit length (counting itself), then NUL-ended fields.</summary>
        private static IEnumerable<List<string>> ReadRecords(string path)
        {
            byte[] data;
            try
            {
                using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    stream.SetLength(0);
                }
            }
            catch (IOException)
            {
                yield break;
            }

            int index = 0;
            while (index + 2 < data.Length)
            {
                int length = BitConverter.ToUInt16(data, index);
                var fields = new List<string>();
                int start = index + 2;
                for (int i = start; i < index + length && data[i] != 0x0D; i++)
                {
                    if (data[i] == 0)
                    {
                        fields.Add(Encoding.ASCII.GetString(data, start, i - start));
                        start = i + 1;
                    }
                }

                yield return fields;
                index += Math.Max(length, 3);
            }
        }
    }
}
