using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SolriDor.ProductPAN
{
    /// <summary>
    /// Addresses and ports of the panoramic unit's three controllers (real-time controller,
    /// control module, sensor controller). They come from the PanCommProperties element of the
    /// panoramic configuration file and default to this machine's loopback address. The
    /// interface and ARP helpers call the Windows IP helper library; elsewhere they succeed
    /// without doing anything.
    /// </summary>
    public static class PanComm
    {
        public enum AddressScheme
        {
            Primary = 0,
        }

        public static AddressScheme CurrentScheme { get; set; }

        public static IPAddress IPRealTimeController
        {
            get { return ParseAddress(PanoramicConfiguration.PanCommProperties.RealTimeControllerAddress); }
        }

        public static IPAddress IPControlModule
        {
            get { return ParseAddress(PanoramicConfiguration.PanCommProperties.ControlModuleAddress); }
        }

        public static IPAddress IPSensorControllerPan
        {
            get { return ParseAddress(PanoramicConfiguration.PanCommProperties.SensorControllerAddress); }
        }

        public static int RealTimePort
        {
            get { return PanoramicConfiguration.PanCommProperties.RealTimePort; }
        }

        public static int ControlModulePort
        {
            get { return PanoramicConfiguration.PanCommProperties.ControlModulePort; }
        }

        public static int SensorControllerPanPort
        {
            get { return PanoramicConfiguration.PanCommProperties.SensorControllerPort; }
        }

        private static IPAddress ParseAddress(string text)
        {
            IPAddress address;
            return IPAddress.TryParse(text, out address) ? address : IPAddress.Loopback;
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>Index of the interface that reaches the real-time controller.</summary>
        public static bool GetNetworkInterfaceIndex(ref uint index)
        {
            if (!IsWindows)
            {
                return true;
            }

            uint best;
            if (GetBestInterface(BitConverter.ToUInt32(IPRealTimeController.GetAddressBytes(), 0), out best) != 0)
            {
                return false;
            }

            index = best;
            return true;
        }

        /// <summary>True when the address answers a ping within count attempts.</summary>
        public static bool CheckAddressAccessibility(IPAddress address, int count)
        {
            if (IPAddress.IsLoopback(address))
            {
                return true;
            }

            using (Ping ping = new Ping())
            {
                for (int i = 0; i < Math.Max(1, count); i++)
                {
                    try
                    {
                        if (ping.Send(address, 1000).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                    catch (PingException)
                    {
                    }
                }
            }

            return false;
        }

        /// <summary>Drops the ARP cache entry of the address on the interface.</summary>
        public static void DeleteARPEntry(IPAddress address, uint index)
        {
            if (!IsWindows)
            {
                return;
            }

            MIB_IPNETROW row = new MIB_IPNETROW();
            row.dwIndex = index;
            row.dwAddr = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
            row.bPhysAddr = new byte[8];
            DeleteIpNetEntry(ref row);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPNETROW
        {
            public uint dwIndex;
            public uint dwPhysAddrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] bPhysAddr;
            public uint dwAddr;
            public uint dwType;
        }

        [DllImport("iphlpapi.dll")]
        private static extern int GetBestInterface(uint destAddr, out uint bestIfIndex);

        [DllImport("iphlpapi.dll")]
        private static extern int DeleteIpNetEntry(ref MIB_IPNETROW row);
    }
}
