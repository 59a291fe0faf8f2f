/*
 * Groups one unit's connection details as plain settable properties: a serial number, an IP
 * address string, a TcpClient, a NetworkStream and an active flag.
 */
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;

namespace R1_Setup
{
    public class VinduSocket
    {
        public string SerialNumber { get; set; }
        public NetworkStream MasterStream { get; set; }
        public TcpClient MasterClient { get; set; }
        public string UnitIPaddress { get; set; }
        public bool Active { get; set; }
    }
}
