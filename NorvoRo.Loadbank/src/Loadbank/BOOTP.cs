using System;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace NorvoRo.Loadbank
{
    public static class BOOTP
    {
        /// <summary>
        /// Field defaults describe an Ethernet request with a 6-byte hardware address and every
        /// counter and address set to zero.
        /// </summary>
        public class BOOTP_Packet
        {
            public BOOTP.OpCodeEnum MessageType = BOOTP.OpCodeEnum.REQUEST;
            public BOOTP.HardwareTypeEnum HardwareType = BOOTP.HardwareTypeEnum.Ethernet;
            public byte HardwareAddressLength = 6;
            public byte Hops = 0;
            public uint TransactionId = 0;
            public UInt16 Seconds = 0;
            public UInt16 Flags = 0;
            /// <summary>
            /// Can also poll default ip off of UdpClient.Client.RemoteEndPoint to get this value:
            /// ((IPEndPoint)UdpClient.Client.RemoteEndPoint).Address.GetAddressBytes()
            /// </summary>
            public uint _ClientIPAddress = 0;
            //pretty much void
            public uint _CurrentIP = 0;
            //Server IP(dhcpserver)
            public uint _NextServerIP = 0;
            //Gateway
            public uint _RelayAgentIP = 0;
            /// <summary>
            /// In an Ethernet device, the first HardwareAddressLength bytes are the mac address.
            /// </summary>
            public byte[] ClientHardwareAddressBytes = new byte[16];
            public bool isBroadcast => (Flags & 0x0001) > 0;
            /// <summary>
            /// The uint widens to long, which selects the IPAddress(long) overload. Zero gives
            /// 0.0.0.0.
            /// </summary>
            public IPAddress ClientIP => new IPAddress(_ClientIPAddress);
            public IPAddress CurrentIP => new IPAddress(_CurrentIP);
            public IPAddress ServerIP => new IPAddress(_NextServerIP);
            public IPAddress GatewayIP => new IPAddress(_RelayAgentIP);
            /// <summary>
            /// Grabs the first HardwareAddressLength bytes (6), used for reading mac addresses off of Ethernet BOOTP packets
            /// </summary>
            public byte[] ClientMACAddress
            {
                get
                {
                    // Returns a new array on each call, so changing it leaves
                    // ClientHardwareAddressBytes untouched. Math.Min keeps the copy inside both
                    // arrays. A length above 16 leaves the trailing bytes zero, and a length of
                    // zero gives an empty array.
                    byte[] ary = new byte[HardwareAddressLength];
                    byte[] back = ClientHardwareAddressBytes;
                    Array.Copy(back, 0, ary, 0, Math.Min(ary.Length, back.Length));
                    return ary;
                }
            }
        }
        /// <summary>
        /// Pack = 1 with sequential layout and the fixed array sizes give exactly 300 bytes with no
        /// padding: four one-byte fields, 4 + 2 + 2, four addresses (16), then 16 + 64 + 128 + 64.
        /// Field order and sizes must stay as they are.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BOOTP_Packet_STRUCT
        {
            public byte OpCode;/* packet type */
            public byte HardwareType;
            public byte HardwareAddressType;/* hardware address length */
            public byte Hops;/* gateway hops */
            /// <summary>
            /// Marshalling copies multi-byte fields as they sit in memory and does no byte-order
            /// conversion.
            /// </summary>
            public UInt32 TransactionId;/* transaction ID */
            public UInt16 Seconds;/* seconds since boot began */
            public UInt16 Flags;
            public UInt32 ClientIPAddress;
            public UInt32 CurrentIP;
            public UInt32 NextServerIP;
            public UInt32 RelayAgentIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ClientHardwareAddressBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] ServerHostNameBytes;//server host name, null byte pad
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] FilenameBytes;//boot file name, null byte pad
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] VendorOptionBytes;
        }
        /// <summary>
        /// Op codes of a BOOTP packet: request from the client, reply from the server.
        /// </summary>
        public enum OpCodeEnum : byte
        {
            REQUEST = 1,
            REPLY = 2
        }
        /// <summary>
        /// Hardware address types carried in a BOOTP packet, see https://tools.ietf.org/html/rfc1700
        /// </summary>
        public enum HardwareTypeEnum : byte
        {
            Ethernet = 1,
            Experimental_Ethernet = 2,
            Amateur_Radio_AX25 = 3,
            Proteon_ProNET_Token_Ring = 4,
            Chaos = 5,
            IEEE_802 = 6,
            ARCNET = 7,
            Hyperchannel = 8,
            Lanstar = 9,
            Autonet_Short_Address = 10,
            LocalTalk = 11,
            LocalNet = 12,
            Ultra_link = 13,
            SMDS = 14,
            Frame_Relay = 15,
            ATM16 = 16,
            HDLC = 17,
            Fibre_Channel = 18,
            ATM19 = 19,
            Serial_Line = 20,
            ATM21 = 21,
            MIL_STD_188_220 = 22,
            Metricom = 23,
            IEEE_1394_1995 = 24,
            MAPOS = 25,
            Twinaxial = 26,
            EUI64 = 27,
            HIPARP = 28
        }
    }
}
