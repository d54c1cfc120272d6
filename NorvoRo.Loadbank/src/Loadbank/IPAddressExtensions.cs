/*
 * Computes network and broadcast addresses by per-byte masking, and uses them to match local
 * network interfaces to the subnets of given addresses. NetworkAndIP pairs an interface with one
 * of its IPv4 addresses and masks, working out its network and broadcast addresses when built with
 * all three. Its static helpers list the interfaces, pick the first whose subnet holds a target
 * address, or gather the distinct interfaces serving a set of connection threads. SocketRT wraps a
 * UdpClient bound to one local address and joined to the mDNS multicast group, and CloseItAll
 * leaves that group before closing.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

namespace NorvoRo.Loadbank
{
    public static class IPAddressExtensions
    {
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // An IPv4 address (4 bytes) paired with an IPv6 mask (16 bytes), or the reverse, is
            // rejected here instead of being masked byte by byte.
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            return new IPAddress(broadcastAddress);
        }
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes    = address.GetAddressBytes();
            byte[] subnetMaskBytes  = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
                networkAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            return new IPAddress(networkAddress);
        }
        /// <summary>
        /// Both addresses are reduced with the same mask; note the receiver is address2 and the
        /// first argument is address.
        /// </summary>
        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            IPAddress network1  = address.GetNetworkAddress(subnetMask);
            IPAddress network2  = address2.GetNetworkAddress(subnetMask);
            return network1.Equals(network2);
        }
    }
    public class NetworkAndIP
    {
        /// <summary>
        /// With the parameterless constructor nic stays null, ip is IPAddress.None and mask is
        /// 255.255.255.255.
        /// </summary>
        public  NetworkInterface nic    = null;
        public  IPAddress ip            = IPAddress.None;
        public  IPAddress mask          = IPAddress.Broadcast;

        /// <summary>
        /// Filled only by the three-argument constructor; the parameterless one leaves both as
        /// IPAddress.None.
        /// </summary>
        public  IPAddress _Network      = IPAddress.None;
        public  IPAddress _Broadcast    = IPAddress.None;
        
        public NetworkAndIP()
        { }
        public NetworkAndIP(NetworkInterface nic, IPAddress ip, IPAddress mask)
        {
            this.nic = nic;
            this.ip  = ip;
            this.mask = mask;
            GetNetworkAndBroadcast();
        }
        public override string ToString()
        {
            string strName = nic != null ? nic.Name : "??";
            string strIP   = ip.ToString();
            return string.Format("[{1}] {0}", strName, strIP);
        }
        private void GetNetworkAndBroadcast()
        {
            IPAddress[] ret = GetNetworkAndBroadcast(ip, mask);
            _Network        = ret[0];
            _Broadcast      = ret[1]; 
        }
        /// <summary>
        /// Masks the stored network address rather than ip; ANDing an already masked address with
        /// the same mask returns it unchanged, so the result matches masking ip.
        /// </summary>
        public bool IsInSameSubnet(IPAddress checkthisIP)
        {
            return BothIPsInSameNetwork(mask, _Network, checkthisIP);
        }
        public static bool BothIPsInSameNetwork(IPAddress mask, IPAddress ip1, IPAddress ip2)
        {
            IPAddress network1 = ip1.GetNetworkAddress(mask);
            IPAddress network2 = ip2.GetNetworkAddress(mask);
            return network1.Equals(network2);
        }
        public static IPAddress[] GetNetworkAndBroadcast(IPAddress ip, IPAddress mask)
        {
            byte[] ipAdressBytes    = ip.GetAddressBytes();
            byte[] subnetMaskBytes  = mask.GetAddressBytes();
            
            byte[] network          = new byte[ipAdressBytes.Length];
            byte[] broadcast        = new byte[ipAdressBytes.Length];
            for (int i = 0; i < ipAdressBytes.Length; i++)
            {
                network[i]      = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
                // For a byte, 255 - m equals m ^ 255, so this sets the host bits of the network
                // address as GetBroadcastAddress does.
                broadcast[i]    = (byte)(network[i] | (255 - subnetMaskBytes[i]));
            }
            return new IPAddress[] { new IPAddress(network), new IPAddress(broadcast) };
        }
        /// <summary>
        /// Yields one entry per IPv4 unicast address, so an interface with two IPv4 addresses gives
        /// two entries and one with only IPv6 gives none.
        /// </summary>
        public static NetworkAndIP[] GetAllAvailableNetworkIPs(bool IncludeDown = false, bool IncludeLoopback = false)
        {
            List<NetworkAndIP> napList      = new List<NetworkAndIP>();
            NetworkInterface[] networks     = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in networks)
            {
                // By default only interfaces that are up and not loopback pass; each flag widens
                // one of the two tests.
                if (((nic.OperationalStatus == OperationalStatus.Up) || IncludeDown) &&
                    ((nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) || IncludeLoopback))
                {
                    IPInterfaceProperties ipProps = nic.GetIPProperties();
                    foreach (UnicastIPAddressInformation ipInfo in ipProps.UnicastAddresses)
                    {
                        if(ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            napList.Add(new NetworkAndIP(nic, ipInfo.Address, ipInfo.IPv4Mask));
                        }
                    }
                }
            }
            return napList.ToArray();
        }
        /// <summary>
        /// Returns the first entry in interface enumeration order whose subnet holds ip, or null if
        /// none does.
        /// </summary>
        public static NetworkAndIP GetNAPByIP(IPAddress ip, bool IncludeDown = false, bool IncludeLoopback = false)
        {
            NetworkAndIP retV = null;
            NetworkAndIP[] theArray = GetAllAvailableNetworkIPs(IncludeDown, IncludeLoopback);
            foreach(NetworkAndIP nap in theArray)
            {
                if(nap.IsInSameSubnet(ip))
                {
                    retV = nap;
                    break;
                }
            }
            return retV;
        }
        /// <summary>
        /// Uses the default filters (up, non-loopback) and maps each thread's address to the first
        /// matching entry; Contains goes through the Equals override, so threads on the same
        /// address and mask add it once.
        /// </summary>
        public static NetworkAndIP[] GetNetworksInUse(IEnumerable<Extracted.aTCPThread> LBs)
        {
            List<NetworkAndIP> napList = new List<NetworkAndIP>();
            List<Extracted.aTCPThread> AllLBThreadObjects = new List<Extracted.aTCPThread>();
            AllLBThreadObjects.AddRange(LBs);
            NetworkAndIP[] AllAvailableNetworkIPs = GetAllAvailableNetworkIPs();
            foreach (Extracted.aTCPThread lb in AllLBThreadObjects)
            {
                IPAddress checkThisIP = lb.TheIPAddress;
                foreach(NetworkAndIP nap in AllAvailableNetworkIPs)
                {
                    if(nap.IsInSameSubnet(checkThisIP))
                    {
                        if(!napList.Contains(nap))
                        {
                            napList.Add(nap);
                        }
                        // Stops at the first match, so an address reachable through several
                        // interfaces records only the first one.
                        break;
                    }
                }
            }
            return napList.ToArray();
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Two instances are equal when address and mask match; the interface is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            NetworkAndIP nap_2_c = obj as NetworkAndIP;
            if(nap_2_c != null)
            {
                bool bEqual_IP   = ip.Equals(nap_2_c.ip);
                bool bEqual_Mask = mask.Equals(nap_2_c.mask);
                bRet = bEqual_IP && bEqual_Mask;
            }
            else
            {
                bRet = base.Equals(obj);
            }
            return bRet;
        }
    }
    public class SocketRT
    {
        /// <summary>
        /// The standard mDNS multicast group and port, shared by all instances.
        /// </summary>
        public  static IPEndPoint mDNS_Endpoint = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);
        public  UdpClient           udpSender   = null;
        public  MulticastOption     mcastMDNS   = null;
        public  IPEndPoint          ipepLocal   = null;


        public  SocketRT()
        { }
        /// <summary>
        /// Returns false until Create has set the local endpoint.
        /// </summary>
        public bool AmIThisEndPoint(IPAddress iptocheck)
        {
            bool bRet = false;
            if (ipepLocal != null)
            {
                bRet = ipepLocal.Address.Equals(iptocheck);
            }
            return bRet;
        }
        public void CloseItAll()
        {
            if (udpSender != null)
            {
                // Leaves the multicast group joined in Create before the socket is closed; after
                // this udpSender is null, so a second call does nothing.
                udpSender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcastMDNS);
                udpSender.Close();
                udpSender.Dispose();
                udpSender = null;
            }
        }
        public static SocketRT Create(IPAddress localIP)
        {
            SocketRT port = new SocketRT();
            port.udpSender  = new UdpClient();
            // Port 0 lets the operating system choose a free port on the given local address.
            port.ipepLocal  = new IPEndPoint(localIP, 0);
            // ReuseAddress has to be set before Bind to take effect.
            port.udpSender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            port.udpSender.Client.Bind(port.ipepLocal);
            // Define a MulticastOption object specifying the multicast group 
            port.mcastMDNS = new MulticastOption(mDNS_Endpoint.Address, port.ipepLocal.Address);
            port.udpSender.EnableBroadcast = true;
            // Joins the mDNS group on the interface that owns localIP, so multicast traffic
            // arrives on the socket bound above.
            port.udpSender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, port.mcastMDNS);
            return port;
        }
    }
}
