using System;
using System.Runtime.InteropServices;

namespace SolriDor.Common
{
    //=============================================================================
    // Common for both POD components
    public class Network
    {
        //============================================================================
        [DllImportAttribute("mpr.dll", EntryPoint = "WNetAddConnection2A")]
        public static extern int WNetAddConnection2A([MarshalAs(UnmanagedType.LPArray)] NETWORKRESOURCE[] lpNetResource, [MarshalAs(UnmanagedType.LPStr)] string lpPassword, [MarshalAs(UnmanagedType.LPStr)] string UserName, int dwFlags);
        //============================================================================
        public static void MapNetworkDrive()
        {
            // We Will first define our structure array and as we want to connect we will only define the lpRemoteName and the dwType
            NETWORKRESOURCE[] aNetRes = new NETWORKRESOURCE[1];
            aNetRes[0] = new NETWORKRESOURCE();
            // A one-element array is passed because the import marshals the resource as an array.
            // Only the type and the names are filled in.
            aNetRes[0].dwType = NETWORKRESOURCE.RESOURCETYPE_DISK;

            // Second we will store our flags for the WNetAddConnection2 method
            int iFlags = NETWORKRESOURCE.CONNECT_UPDATE_PROFILE;

            // Third we will define our local drive string and our remote drive string which we wish to connect together
            aNetRes[0].lpLocalName = "P:";
            aNetRes[0].lpRemoteName = "\\\\imageserver.example\\IMAGES";
            // A null provider lets Windows choose the network provider from the remote name.
            aNetRes[0].lpProvider = null;

            Console.WriteLine(aNetRes[0]);

            // We will pass the above struct array into the WNetAddConnection2A method and store it's return value in an integer
            int iReturn = WNetAddConnection2A(aNetRes, null, null, iFlags);

            // We can write the return value of the method here, which will hopefully give us a value of 0 which denotes a success
            Console.WriteLine("WNetAddConnection3 returned : " + iReturn);
            // A nonzero return is a Win32 error code. It is only written out and never thrown, so
            // the caller cannot tell whether the drive was mapped.
            Console.WriteLine(aNetRes[0]);
        }
        //============================================================================
    }
}
