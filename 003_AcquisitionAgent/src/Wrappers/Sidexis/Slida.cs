/*
 * Exchanges records with Sidexis through two mailbox files. WriteN, WriteA and WriteX append
 * records to the SLIDA mailbox. ReadMailbox drains the agent mailbox and parses its "M"
 * image-transfer records. Each record starts with a two-byte length that counts itself, written
 * with BitConverter. After that come a one-letter type and fields, each a NUL-terminated ASCII
 * string, and the writers end every record with CR LF. Readers locate fields only by position, so
 * the field order in each writer and reader must stay as it is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Acquisition_Agent.Wrappers.Sidexis
{
    public static class Slida
    {
        /// <summary>
        /// One parsed "M" record; each date is null when its field is empty.
        /// </summary>
        public class ImageTransfer
        {
            public string LastName { get; set; }
            public string FirstName { get; set; }
            public DateTime? DateOfBirth { get; set; }
            public string CardId { get; set; }
            public string ImageType { get; set; }
            public DateTime? AcquisitionDate { get; set; }
            public string PersonInCharge { get; set; }
            public string ImageFile { get; set; }
            public string Sender { get; set; }
            public string Receiver { get; set; }
            public string ImageNumber { get; set; }
        }

        /// <summary>
        /// Builds an "N" record in memory first, because WriteToMailbox needs the finished length
        /// to write the prefix.
        /// </summary>
        public static void WriteN(string lastName, string firstName, DateTime dateOfBirth, string cardId)
        {
            using var buffer = new MemoryStream();
            WriteAsciiString("N", buffer);
            WriteAsciiString(lastName, buffer);
            WriteAsciiString(firstName, buffer);
            WriteDateString(dateOfBirth, buffer);
            WriteAsciiString(cardId, buffer);
            // The two double nulls are four consecutive empty fields.
            WriteDoubleNull(buffer);
            WriteDoubleNull(buffer);
            // The sender and receiver names come from the machine name; on a machine named PC1
            // these are \\PC1\AGENT and \\PC1\SIDEXIS.
            WriteAsciiString("\\\\" + Environment.MachineName + "\\AGENT", buffer);
            WriteAsciiString("\\\\" + Environment.MachineName + "\\SIDEXIS", buffer);
            WriteCarriageReturn(buffer);
            WriteToMailbox(buffer);
        }

        /// <summary>
        /// The "A" record adds the machine name and the current local date and time, and puts the
        /// image number last.
        /// </summary>
        public static void WriteA(string lastName, string firstName, DateTime dateOfBirth, string cardId, string imageNumber)
        {
            using var buffer = new MemoryStream();
            WriteAsciiString("A", buffer);
            WriteAsciiString(lastName, buffer);
            WriteAsciiString(firstName, buffer);
            WriteDateString(dateOfBirth, buffer);
            WriteAsciiString(cardId, buffer);
            WriteAsciiString(Environment.MachineName, buffer);
            WriteDateString(DateTime.Now, buffer);
            WriteTimeString(DateTime.Now, buffer);
            WriteAsciiString("\\\\" + Environment.MachineName + "\\AGENT", buffer);
            WriteAsciiString("\\\\" + Environment.MachineName + "\\SIDEXIS", buffer);
            WriteAsciiString(imageNumber, buffer);
            WriteCarriageReturn(buffer);
            WriteToMailbox(buffer);
        }

        public static void WriteX(string lastName, string firstName, DateTime dateOfBirth, string cardId, string category, int[] toothNumbers)
        {
            string toothInfo;

            // The category picks a four-character field. Only DigitalSensor uses a tooth number;
            // the other types pad with two spaces.
            switch(category)
            {
                case "DigitalSensor":
                    // Only the first tooth is used, as two digits: {7, 12} gives "07XI", and an
                    // empty array gives "  XI".
                    toothInfo = toothNumbers.Length == 0 ? "  XI" : toothNumbers[0].ToString("00", CultureInfo.InvariantCulture) + "XI";
                    break;
                case "Panoramic":
                    toothInfo = "  XP";
                    break;
                case "Cephalometric":
                    toothInfo = "  XC";
                    break;
                case "IntraoralCamera":
                    toothInfo = "  VI";
                    break;
                case "ThreeDeeModel":
                    toothInfo = "  VC";
                    break;
                case "ThreeDeeVolume":
                    toothInfo = "  XV";
                    break;
                default:
                    throw new Exception("Invalid acquisition category.");
            }

            // The image number is the last 10 digits of the UTC tick count, so an 18-digit tick
            // string keeps its final 10 digits.
            var imageNumber = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
            imageNumber = imageNumber.Substring(imageNumber.Length - 10);

            using var buffer = new MemoryStream();
			// Unlike N and A, the image number here follows straight after the type letter.
			WriteAsciiString("X", buffer);
			WriteAsciiString(imageNumber, buffer);
			WriteAsciiString(lastName, buffer);
			WriteAsciiString(firstName, buffer);
			WriteDateString(dateOfBirth, buffer);
			WriteAsciiString(cardId, buffer);
			WriteDoubleNull(buffer);
			WriteAsciiString(toothInfo, buffer);
			WriteAsciiString(category, buffer);
			WriteAsciiString(Environment.MachineName, buffer);
			WriteDateString(DateTime.Now, buffer);
			WriteTimeString(DateTime.Now, buffer);
			WriteAsciiString("\\\\" + Environment.MachineName + "\\AGENT", buffer);
			WriteAsciiString("\\\\" + Environment.MachineName + "\\SIDEXIS", buffer);
			WriteCarriageReturn(buffer);
			WriteToMailbox(buffer);
        }

        public static void ActivateSidexis()
        {
            // Starts Sidexis4.exe from the configured Sidexis folder.
            var sidexisPath = Path.Combine(AgentSettings.SidexisPath, "Sidexis4.exe");
            Process.Start(sidexisPath);
        }

        public static ImageTransfer[] ReadMailbox()
        {
            var imageTransfer = new List<ImageTransfer>();
            var file = new FileInfo(Path.Combine(AgentSettings.AgentMailboxPath, AgentSettings.AgentMailboxFile));

            FileStream fileStream = null;

            try
            {
                // The exclusive open fails with an IOException while another process holds the
                // file, and so does a missing file. Both are caught below, and an empty array is
                // returned.
                fileStream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                var data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);
                // Truncating right after the read removes the records, so a record that fails to
                // parse is skipped below and the rest are still returned.
                fileStream.SetLength(0);

                var index = 0;
                while (index < data.Length)
                {
                    // The length includes its own two bytes, as WriteLength adds them, so adding
                    // it to index lands on the next record.
                    var length = BitConverter.ToUInt16(data, index);

                    try
                    {
                    // Offset 2 holds the type letter and offset 3 its NUL terminator, so the
                    // fields start at index + 4.
                    var eventType = Encoding.ASCII.GetString(data, index + 2, 1);

                    // Records of other types are not parsed but are still skipped by their length.
                    if (eventType == "M") // Image transfer event
                    {
                        var fileIndex = index + 4;
                        // AcquisitionDate reads two fields, the date and then the time, so the
                        // following fields shift by one.
                        imageTransfer.Add(new ImageTransfer {
                            LastName = ReadAsciiString(data, ref fileIndex),
                            FirstName = ReadAsciiString(data, ref fileIndex),
                            DateOfBirth = ReadDateString(data, ref fileIndex),
                            CardId = ReadAsciiString(data, ref fileIndex),
                            ImageType = ReadAsciiString(data, ref fileIndex),
                            AcquisitionDate = ReadDateTimeString(data, ref fileIndex),
                            PersonInCharge = ReadAsciiString(data, ref fileIndex),
                            ImageFile = ReadAsciiString(data, ref fileIndex),
                            Sender = ReadAsciiString(data, ref fileIndex),
                            Receiver = ReadAsciiString(data, ref fileIndex),
                            ImageNumber = ReadAsciiString(data, ref fileIndex)
                        });
                    }
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                    {
                        // Malformed record. Skip it by its length.
                    }

                    index += length;
                }
            }
            catch (IOException)
            {
                // Mailbox locked. Do nothing for now.
            }
            finally
            {
                fileStream?.Close();
            }

            // The result is empty when the mailbox was locked or held no "M" records.
            return imageTransfer.ToArray();
        }

        public static string PatientIdToCardId(string patientId)
        {
            // Keeps at most the first 20 characters, so a 25-character id becomes its first 20.
            return patientId.Length <= 20 ? patientId : patientId.Substring(0, 20);
        }

        private static string ReadAsciiString(byte[] data, ref int index)
        {
            var result = string.Empty;

            // Reads up to the NUL terminator. A field missing its terminator runs past the end and
            // throws IndexOutOfRangeException, which the record loop catches.
            while (data[index] != 0x00)
            {
                result += Encoding.ASCII.GetString(data, index, 1);
                index++;
            }
            // Steps over the terminator so index points at the next field.
            index++;

            return result;
        }

        private static DateTime? ReadDateString(byte[] data, ref int index)
        {
            var dateString = ReadAsciiString(data, ref index);
            // An empty field gives null; otherwise the text must be exactly
            // day.month.four-digit-year or parsing throws FormatException.
            return string.IsNullOrEmpty(dateString) ? (DateTime?)null : DateTime.ParseExact(dateString, "dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        private static DateTime? ReadDateTimeString(byte[] data, ref int index)
        {
            var dateTimeString = ReadAsciiString(data, ref index);
            // Two empty fields join to " ", which IsNullOrWhiteSpace treats as no date.
            dateTimeString += " " + ReadAsciiString(data, ref index);
            // AssumeUniversal treats the text as UTC. Without AdjustToUniversal, ParseExact
            // returns it converted to local time.
            return string.IsNullOrWhiteSpace(dateTimeString) ? (DateTime?)null : DateTime.ParseExact(dateTimeString, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
        }

        private static void WriteAsciiString(string str, Stream buffer)
        {
            // Encoding.ASCII turns any non-ASCII character into '?', and the trailing 0x00 ends
            // the field.
            var data = Encoding.ASCII.GetBytes(str);
            buffer.Write(data, 0, data.Length);
            buffer.WriteByte(0x00);
        }

        private static void WriteDateString(DateTime date, Stream buffer)
        {
            // Uses the current culture because no format provider is given.
            WriteAsciiString(date.ToString("dd.MM.yyyy"), buffer);
        }

        private static void WriteTimeString(DateTime date, Stream buffer)
        {
            // Writes a 24-hour time, such as "14:05:09", as its own field.
            WriteAsciiString(date.ToString("HH:mm:ss"), buffer);
        }

        private static void WriteDoubleNull(Stream buffer)
        {
            // Two consecutive empty fields.
            buffer.WriteByte(0x00);
            buffer.WriteByte(0x00);
        }

        private static void WriteCarriageReturn(Stream buffer)
        {
            // Ends every outgoing record.
            var data = new byte[] { 0x0D, 0x0A }; // CR + LF
            buffer.Write(data, 0, data.Length);
        }

        private static void WriteLength(ushort length, Stream buffer)
        {
            // A 40-byte body gets the prefix 42, counting the two prefix bytes.
            length += 2; // Add two bytes for this length parameter
            var data = BitConverter.GetBytes(length);
            buffer.Write(data, 0, data.Length);
        }

        private static void WriteToMailbox(MemoryStream buffer)
        {
            // FileMode.Append creates the file if needed and writes at its end, so records queue
            // behind any already present.
            using var mailbox = new FileStream(Path.Combine(AgentSettings.SlidaMailboxPath, AgentSettings.SlidaMailboxFile), FileMode.Append);
            // The length prefix must go in before the body, because readers use it to find where
            // each record ends.
            WriteLength((ushort)buffer.Length, mailbox);
            buffer.WriteTo(mailbox);
        }
    }
}
