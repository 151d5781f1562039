/*
 * Static helpers for two jobs: turning data-contract objects into byte arrays and back, and
 * choosing a local IPv4 address. The three address methods share one lookup: resolve the host name
 * through DNS, retry with a ".local" suffix if that throws a SocketException, then consider only
 * non-loopback IPv4 results. They differ in the final pick: the first such address, one containing
 * the first two octets of a reference address, or the first IPv4 unicast address of a named
 * adapter. Each falls back to IPAddress.Loopback, and no state is kept between calls.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace SolriDor.Common.VantageView
{
    public static class Helpers
    {
        /// <summary>
        /// Serializes T
        /// </summary>
        public static byte[] SerializeObject<T>(T objectToSerialize) where T : class
        {
            // The serializer is built for the static type T, so the bytes can be read back by
            // DeserializeObject<T> with the same T.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            try
            {
                serializer.WriteObject(ms, objectToSerialize);
                ms.Position = 0;
                return ms.ToArray();
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// Deserializes T
        /// </summary>
        public static T DeserializeObject<T>(byte[] data) where T : class
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(data);

            try
            {
                object obj = serializer.ReadObject(ms);
                // The "as" cast yields null instead of throwing when the stream holds an object
                // that is not a T.
                return obj as T;
            }
            finally
            {
                ms.Close();
            }
        }

        public static IPAddress GetCurrentIPAddress()
        {
            IPAddress[] addresses = null;
            try
            {
                addresses = Dns.GetHostAddresses(Dns.GetHostName());
            }
            catch (SocketException)
            {

            }

            // Addresses stay null only when the first lookup threw, so the ".local" retry runs
            // only after that failure.
            if (addresses == null)
            {
                try
                {
                    addresses = Dns.GetHostAddresses(Dns.GetHostName() + ".local");
                }
                catch (SocketException)
                {
                    return IPAddress.Loopback;
                }
            }

            // Returns the first non-loopback IPv4 address in the order DNS gave them; IPv6 entries
            // are skipped.
            foreach (IPAddress ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    return ip;
                }
            }
            return IPAddress.Loopback;
        }

        /// <summary>
        /// Picks a local IPv4 address sharing its first two octets with refaddress, given as dotted
        /// text.
        /// </summary>
        public static IPAddress GetMatchingIPAddress(string refaddress)
        {
            IPAddress[] addresses = null;
            try
            {
                addresses = Dns.GetHostAddresses(Dns.GetHostName());
            }
            catch (SocketException)
            {

            }

            if (addresses == null)
            {
                try
                {
                    addresses = Dns.GetHostAddresses(Dns.GetHostName() + ".local");
                }
                catch (SocketException)
                {
                    return IPAddress.Loopback;
                }
            }

            foreach (IPAddress ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    // Throws when the reference holds fewer than two dots, since IndexOf gives -1;
                    // it is evaluated only once a non-loopback IPv4 address is found.
                    string ipString = refaddress.Substring(0, refaddress.IndexOf("."));
                    ipString += refaddress.Substring(refaddress.IndexOf("."), refaddress.IndexOf(".", refaddress.IndexOf(".") + 1) - refaddress.IndexOf("."));
                    if (ip.ToString().Contains(ipString))
                        return ip;
                }
            }
            // Reached when no candidate contains the prefix, or when resolution produced no
            // non-loopback IPv4 address.
            return IPAddress.Loopback;

        }


        public static IPAddress GetCurrentIPAddress(string adaptername)
        {
            System.Net.IPAddress[] addresses = null;
            try
            {
                addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            }
            catch (System.Net.Sockets.SocketException)
            {

            }

            if (addresses == null)
            {
                try
                {
                    addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName() + ".local");
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return System.Net.IPAddress.Loopback;
                }
            }
            try
            {
                //get the ipaddress for the adapter 
                foreach (IPAddress ip in addresses)
                {
                    // The adapter search runs only if DNS returned at least one non-loopback IPv4
                    // address; the address itself is not used in the search.
                    if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                    {
                        // Name is not unique; the first matching adapter is used

                        NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                        foreach (NetworkInterface net in allNetworkInterfaces)
                        {
                            // An empty adaptername matches every interface, so the first interface
                            // listing an IPv4 unicast address wins.
                            if (net.Name == adaptername || adaptername == "")
                            {
                                IPInterfaceProperties prop = net.GetIPProperties();
                                //get Unicast Addresses
                                foreach (UnicastIPAddressInformation addr in prop.UnicastAddresses)
                                {
                                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                                        return addr.Address;
                                }
                            }
                        }
                    }
                }



            }
            catch (Exception)
            {
            }
            // Any exception from enumerating interfaces is swallowed, and the method returns
            // loopback, as it does when no adapter matches.
            return IPAddress.Loopback;
        }




    }
}
