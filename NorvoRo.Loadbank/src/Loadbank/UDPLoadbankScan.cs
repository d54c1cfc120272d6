/*
 * Finds loadbanks on the network over UDP port 5770 using one shared socket, which is bound when
 * the type is first used. SendBroadcast sends an 8-byte search command to each listed address.
 * Start begins an asynchronous receive that re-arms itself after each datagram, and replies
 * carrying the response command and a data count of at least 20 go to ReportLoadbank.
 * ReportLoadbank skips ignored addresses, or every reply while OkToBeAddingMoreUDPLoadbanks is
 * false. Otherwise it raises FoundLoadbank through the stored context and records new addresses in
 * a locked list. Kill closes the socket for good, because nothing binds it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorvoRo.Loadbank.Extracted;

using System.Collections.Concurrent;


namespace NorvoRo.Loadbank
{
    /// <summary>
    /// A set of static functions to scan the net for loadbanks and report any
    /// that are found.
    /// </summary>
    public static class UDPLoadbankScan
    {
        /// <summary>
        /// This UDP broadcast is used by the LoadbankInterface Java UI, so is a known good address to send.
        /// </summary>
        public const UInt16 LOADBANK_UDP_PORT = 5770;

        /// <summary>
        /// This is a UDP command found in LoadbankInterface Java UI
        /// </summary>
        public const UInt32 ETHCMD_LBSEARCH = 100;

        #region Internal Static Stuff

		/// <summary>
		/// Null after Kill; Start and SendBroadcast check for null and then do nothing.
		/// </summary>
		private static UdpClient udpLB = null;
        /// <summary>
        /// Holds each reporting address once; guarded by locking the list itself, as
        /// ClearFoundLoadbanks and ReportLoadbank do.
        /// </summary>
        private static List<IPAddress> aryFoundLoadbankIPs = new List<IPAddress>();

		/// <summary>
        /// This is our sync context in our UI class so we can invoke external events to be syncrhonized
        ///     and called straight up. IF THIS WAS NOT DONE THEN INVOKING IN OTHER PROJECT WOULD NOT WORK.
        /// </summary>
        public static SynchronizationContext context = null;

        /// <summary>
        /// Read on the receive thread in ReportLoadbank; replies from these addresses raise no
        /// event.
        /// </summary>
        public static List<IPAddress> aryIgnoreTheseIPs = new List<IPAddress>();
        /// <summary>
        /// Targets used by the parameterless SendBroadcast, replaced as a whole by ResetSettings.
        /// </summary>
        public static List<IPAddress> aryBroadcastIPs = new List<IPAddress>();


		#endregion


		#region Events
		/// <summary>
        /// An event which you can subscribe to in order to have the creating program populate interface data values.
        /// Triggered upon successful receipt of a broadcast response from a loadbank.
        /// </summary>
        public static event EventHandler<UDPLoadbankEventArgs> FoundLoadbank;

        public static event EventHandler UpdateStats;
		#endregion // Events

		#region Class Visible Stuff
		public class UDPLoadbankEventArgs : EventArgs
        {
            public IPAddress IP;
            /// <summary>
            /// Stays MinValue when built with the parameterless constructor; otherwise set to the
            /// local time the reply was handled.
            /// </summary>
            public DateTime Timestamp = DateTime.MinValue;
            public byte[] Data = new byte[] { };

            public UDPLoadbankEventArgs()
            {

            }

            public UDPLoadbankEventArgs(IPAddress ip, byte[] data)
            {
                this.IP = ip;
                Data = data;
                Timestamp = DateTime.Now;
            }

            private void Parse()
            {
                Int32 cntDataFollows = BitConverter.ToInt32(Data, 8);

                string sHardwareVer = ByteManip.ByteArrayToChoppedString(Data, 12, 16);
            }
        }

        /// <summary>
        /// External function to clear any found loadbanks.
        /// </summary>
        public static void ClearFoundLoadbanks()
        {
            lock (aryFoundLoadbankIPs)
            {
                aryFoundLoadbankIPs.Clear();
            }
        }

		public static int NewLoadbanksFoundCount
		{
			get
			{
				return aryFoundLoadbankIPs.Count;
			}
		}

        /// <summary>
        /// Also clears the found addresses, so loadbanks seen before count as new again; both lists
        /// get the caller's elements copied in, not the caller's list objects.
        /// </summary>
        public static void ResetSettings(List<IPAddress> aryIPsToBroadcast, List<IPAddress> aryIPsToIgnore)
        {
            ClearFoundLoadbanks();
            aryBroadcastIPs.Clear();
            aryBroadcastIPs.AddRange(aryIPsToBroadcast);
            aryIgnoreTheseIPs.Clear();
            aryIgnoreTheseIPs.AddRange(aryIPsToIgnore);
        }
        #endregion // Class Visible Stuff


        #region Loadbank Scan Stuff

        /// <summary>
        /// Until this is set true, replies are still received and logged, but ReportLoadbank
        /// neither raises FoundLoadbank nor records them.
        /// </summary>
        public static bool OkToBeAddingMoreUDPLoadbanks = false;
		public static DateTime LastBroadcastTime = DateTime.MinValue;

        static UDPLoadbankScan()
        {
            SetupUDPLoadbank();
        }

        private static void SetupUDPLoadbank()
        {
            // Binds to port 5770 on all interfaces, so replies arrive on the same port the search
            // goes out to; ReuseAddress is set before Bind, where it takes effect, so other
            // sockets can share the port.
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, LOADBANK_UDP_PORT);
            udpLB = new UdpClient();
            udpLB.Client.EnableBroadcast = true;
            udpLB.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpLB.Client.Bind(ipep);
        }

        private static void udpLB_recv(IAsyncResult res)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                Byte[] received = udpLB.EndReceive(res, ref ipep);
                string strRecv = received.Length.ToString() + " byte(s)";

                // The first 8 bytes are a little-endian command word and a data count; shorter
                // datagrams are only logged.
                if (received.Length >= 8)
                {
                    UInt32 EthCmd = BitsToUInt32(received, 0);
                    UInt32 DataCount = BitsToUInt32(received, 4);

                    strRecv += ", CMD=" + EthCmd.ToString() + ", DZ=" + DataCount.ToString();

                    // Example: a reply starting with the response command and a count of 20 is
                    // reported; the same command with a count of 19 is ignored.
                    if (EthCmd == (UInt32)UDPETHCMD.LBRESPONSE && DataCount >= 20)
                    {
                        ReportLoadbank(ipep.Address, received);
                    }
                }

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Console.WriteLine(DateTime.Now.ToString() + " ::: " + ipep?.ToString() + " => " + strRecv);
                }

                // Recursion!  Yay!
                udpLB.BeginReceive(udpLB_recv, null);
            }
            catch (Exception ex)
            {
                int n = ex.Message.Length;

                // Keep listening unless the socket has been closed.
                UdpClient client = udpLB;
                // After Kill closes the socket, EndReceive throws ObjectDisposedException or udpLB
                // is already null, and the loop stops; any other error re-arms the receive so one
                // bad datagram does not end listening.
                if (client != null && !(ex is ObjectDisposedException))
                {
                    try
                    {
                        client.BeginReceive(udpLB_recv, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        private static void ReportLoadbank(IPAddress ip, byte[] data)
        {
            object objSender = null;

            // Check if we want this object or not
            if (!aryIgnoreTheseIPs.Contains(ip) && OkToBeAddingMoreUDPLoadbanks)
            {
				// Raised for every accepted reply, repeats included, before the duplicate check
				// below; only the console message and the found list are limited to first
				// sightings.
				Extracted.EventSync.SyncEvent(context, FoundLoadbank, objSender, new UDPLoadbankScan.UDPLoadbankEventArgs(ip, data));

				// Print once upon creation of this object
				lock (aryFoundLoadbankIPs)
				if (!aryFoundLoadbankIPs.Contains(ip))
                {
                    aryFoundLoadbankIPs.Add(ip);
                    Console.WriteLine(DateTime.Now.ToString() + " ::: UDP Added LB for " + aryFoundLoadbankIPs.Count);
                }
            }
        }

        /// <summary>
        /// Needed before any reply is seen; after Kill it does nothing, since the socket is never
        /// recreated.
        /// </summary>
        public static void Start()
        {
            if (udpLB != null)
            {
                udpLB.BeginReceive(udpLB_recv, null);
            }
        }

        public static void Kill()
        {
            if (udpLB != null)
            {
                udpLB.Close();
                udpLB = null;
            }
        }

        /// <summary>
        /// Uses the class variable list.
        /// </summary>
        public static void SendBroadcast()
        {
            SendBroadcast(aryBroadcastIPs.ToArray());
        }

        /// <summary>
        /// The packet is the search command 100 followed by a zero data count, both little-endian:
        /// in hex the bytes are 64 00 00 00 00 00 00 00.
        /// </summary>
        public static void SendBroadcast(IPAddress[] aryBroadcasts)
        {
            if (udpLB != null)
            {
                byte[] a = new byte[8];
                UInt32 cmd = ETHCMD_LBSEARCH;
                UInt32 data = 0;

                UInt32ToBits(a, 0, cmd);
                UInt32ToBits(a, 4, data);

                // A send error for one address is swallowed so the remaining addresses are still
                // tried.
                foreach (IPAddress ip in aryBroadcasts)
                {
                    try
                    {
                        IPEndPoint ipep = new IPEndPoint(ip, LOADBANK_UDP_PORT);
                        udpLB.Send(a, a.Length, ipep);
                    }
                    catch (Exception ex)
                    {
                        int iDontCareOKEmpty = ex.Message.Length;
                    }
                }
				// Updated after the loop even if every send failed.
				LastBroadcastTime = DateTime.Now;
            }
        }

        #endregion

        #region Byte Manip Temp

        /// <summary>
        /// Little-endian: bytes {0x14, 0, 0, 0} give 20. Returns 0 for a null array, a negative
        /// index, or fewer than 4 bytes from idx.
        /// </summary>
        private static UInt32 BitsToUInt32(byte[] ary, int idx)
        {
            UInt32 ret = 0;

            if (ary != null && idx >= 0 && ary.Length >= idx + 4)
            {
                UInt32 b3 = ary[idx + 3];
                UInt32 b2 = ary[idx + 2];
                UInt32 b1 = ary[idx + 1];
                UInt32 b0 = ary[idx + 0];

                ret = (b3 << 24) + (b2 << 16) + (b1 << 8) + b0;
            }
            return ret;
        }

        /// <summary>
        /// Writes the low byte first, matching BitsToUInt32; if fewer than 4 bytes fit, the array
        /// is left unchanged.
        /// </summary>
        private static void UInt32ToBits(byte[] ary, int idx, UInt32 value)
        {
            if (ary != null && idx >= 0 && ary.Length >= idx + 4)
            {
                byte by3 = (byte)((value >> 24) & 0xFF);
                byte by2 = (byte)((value >> 16) & 0xFF);
                byte by1 = (byte)((value >> 8) & 0xFF);
                byte by0 = (byte)((value >> 0) & 0xFF);

                ary[idx + 0] = by0;
                ary[idx + 1] = by1;
                ary[idx + 2] = by2;
                ary[idx + 3] = by3;
            }
        }
        #endregion // Byte Manip Temp
    }

}
