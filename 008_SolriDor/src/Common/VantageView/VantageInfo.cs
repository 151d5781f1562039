/*
 * Holds what is known about one networked Pan service: its name, address, server port, serial
 * number, connection status, a timeout value and the client currently tied to it. The constructor
 * is the only place that sets the name, address and serial number, because their setters are
 * private. Status, port, timeout and client details stay writable afterwards. The class is marked
 * Serializable, and the static multicast address and port numbers are shared by every instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace SolriDor.Common.VantageView {
    [Serializable]
    public class VantageInfo {
        public enum ConnectionStatus {
            Unknown = 0,
            Ping = 1,
            Connect = 2,
            Available = 3,
            Disconnected = 4,
            Connected = 5,
            InUse = 6,
            Reset = 7
        }

        /// <summary>
        /// Because it is static, this address is one value for the whole process.
        /// PanMulticastAddress below is an instance field, so each VantageInfo starts with its own
        /// copy of the same string and can change it on its own.
        /// </summary>
        static public string ServerMulticastAddress = "239.76.76.68";
        public string PanMulticastAddress = "239.76.76.68";

        static public readonly int UDPPort = 31112; // UDP Port for connections to a Pan over a network
        static public readonly int DataPort = 30112; // Port for Pan Connection
        private ConnectionStatus fStatus;

        public VantageInfo.ConnectionStatus Status { get { return this.fStatus; } set { this.fStatus = value; } }

        private string fName;
        private string fIPAddress;
        private int fServerPort;
        private string fSerialNumber;
        private long ftimeout;
        private string fClientIPAddress;
        private string fClientName;

        public string Name { get { return this.fName; } private set { this.fName = value; } }
        public string IPAddress { get { return this.fIPAddress; } private set { this.fIPAddress = value; } }
        public int ServerPort { get { return this.fServerPort; } set { this.fServerPort = value; } }
        public string SerialNumber { get { return this.fSerialNumber; } private set { this.fSerialNumber = value; } }

        public long timeout { get { return this.ftimeout; } set { this.ftimeout = value; } }
        
        public string ClientIPAddress { get { return this.fClientIPAddress; } set { this.fClientIPAddress = value; } } 
        public string ClientName { get { return this.fClientName; } set { this.fClientName = value; } }  

        /// <summary>
        /// Constructor for a VantageViewInfo
        /// </summary>
        public VantageInfo(string serviceName, string serverAddress, string serialnumber, int serverport, ConnectionStatus status, string clientIP, string clientName) {
            this.Name = serviceName;
            this.IPAddress = serverAddress ;
            this.SerialNumber = serialnumber;
            this.ServerPort = serverport;
            this.ClientIPAddress = clientIP;
            this.ClientName = clientName;
            this.Status = status;
            // Timeout is not a constructor argument, so each new instance starts at zero.
            this.timeout = 0;
        }
    };
}
