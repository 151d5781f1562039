/*
 * Keeps one shared static writer that appends to a per-day text file under the common application
 * data folder. OpenLog must run before ReportError, which writes an exception message and any
 * inner exception, then closes and reopens the file so each report reaches disk. Failures in
 * opening, writing or closing are caught and dropped, so logging never throws to callers.
 */
using System;
using System.IO;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Methods used for Logging
    /// </summary>
    public static class ModuleLog
    {
        public static string logFilePath = "\\FlashFX Disk\\Logs\\";
        public static string winlogFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData).ToString() + @"\Melravia\Logs\";
        static System.IO.StreamWriter LogFileStream;

        public static void OpenLog()
        {
            try
            {
                String sLogPath = "";
                if (!Directory.Exists(winlogFilePath))
                {
                    Directory.CreateDirectory(winlogFilePath);
                }
                sLogPath = winlogFilePath;
                // Month and day are not zero-padded, so one-digit parts stay one character in the
                // file name.
                String date = sLogPath + DateTime.Today.Year + "-" + DateTime.Today.Month + "-" + DateTime.Today.Day;
                if (!System.IO.File.Exists(date + ".txt"))
                {
                    LogFileStream = System.IO.File.CreateText(date + ".txt");
                }
                else
                {
                    // Appending keeps entries from earlier opens on the same day.
                    LogFileStream = new System.IO.StreamWriter(date + ".txt", true);
                }

            }
            catch (Exception E)
            {
                ReportError("Open Log Error:", E);
            }
        }

        public static void CloseLog()
        {
            try
            {
                LogFileStream.Flush();
                LogFileStream.Close();
            }
            catch
            {

            }
        }

        public static void ReportError(string Header, Exception ex)
        {

            try
            {
                LogFileStream.Write(Header + ":" + ex.Message);
                if (ex.InnerException != null)
                {
                    LogFileStream.Write(Header + ":" + ex.InnerException);
                }
                // Closing flushes the entry, and reopening uses the file for the current day.
                CloseLog();
                OpenLog();
            }
            catch (Exception)
            {
            }
        }
    }
}
