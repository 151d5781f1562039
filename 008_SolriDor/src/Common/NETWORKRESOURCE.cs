// Missing part of SolriDor.Common: the Win32 NETRESOURCE structure that Network passes to
// mpr.dll WNetAddConnection2A, with the two constants Network uses.
using System.Runtime.InteropServices;

namespace SolriDor.Common
{
    /// <summary>A network resource to connect (Win32 NETRESOURCE, ANSI).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NETWORKRESOURCE
    {
        /// <summary>dwType: a disk share.</summary>
        public const int RESOURCETYPE_DISK = 0x00000001;

        /// <summary>WNetAddConnection2 flag: remember the connection in the user profile.</summary>
        public const int CONNECT_UPDATE_PROFILE = 0x00000001;

        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }
}
