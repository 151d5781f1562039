/*
 * Turns a byte array holding cursor image data into a Windows Forms Cursor by wrapping the bytes
 * in a MemoryStream and passing that stream to the Cursor constructor.
 */
using System.IO;
using System.Windows.Forms;

namespace SolriDor.Common
{
    //============================================================================
    /// <summary>
    /// Helper class for global and shared resource
    /// </summary>
    public class ResourceHelper
    {
        //============================================================================
        public static Cursor CreateCursor(byte[] resourceBlock)
        {
            MemoryStream stream = new MemoryStream(resourceBlock);
            Cursor cursor = new Cursor(stream);

            return cursor;
        }
        //============================================================================
    }
}
