using System.IO;

namespace Agent.Common
{
    public static class Utility
    {
        /// <summary>
        /// True while another process holds the file open for writing (it cannot be opened
        /// exclusively). A missing file is not locked.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// The value cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
