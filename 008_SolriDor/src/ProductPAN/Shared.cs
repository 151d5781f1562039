using SolriDor.Common;
using System.Data;
using System.Xml.Serialization;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// This is process-wide state shared by every user of this class. The table lives for the life
    /// of the process.
    /// </summary>
    public static class Shared
    {
        //if they are loaded, we don't need to reload them. Need to recycle the process to see new messages
        static private DataTable messages = new DataTable("MessageCenter");
        /// <summary>
        /// Callers set this flag after filling the columns, so they are added only once per
        /// process.
        /// </summary>
        static public bool MessageColumnsLoaded = false;

        static public DataTable Messages
        {
            get { return messages; }
            set { messages = value; }
        }

    }
}
