/*
 * Discovers loadbanks, temperature beacons and Sigma gateways on the local networks over UDP and
 * multicast DNS, and reports each find through static events. Loading the class runs the static
 * constructor, which binds a listener on the loadbank port and a scanner on a free port. Start
 * launches one background thread that polls every socket for datagrams, parses them and acts on
 * flags set by SendBroadcast, SendMDNSPTRQuery, SendMDNSAQuery and ResetSettings. Finds are kept
 * in per-kind dictionaries keyed by sender IP, so a device that answers again replaces its earlier
 * entry. Events are raised through the shared context, which callers must assign before any
 * datagram is parsed or any Report method is called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

using NorvoRo.Loadbank.Extracted;
using NorvoRo.Loadbank.MDNS;


namespace NorvoRo.Loadbank
{
   /// <summary>
   /// Payload of SomeoneBroadcast, raised when a poll request (POLLLBNETWORK with zero document
   /// size) arrives from another host.
   /// </summary>
   public class UDPBroadcastEventArgs : EventArgs
   {
      public DateTime Timestamp = DateTime.MinValue;
      /// <summary>
      /// Null until set; true when the datagram arrived on the listener bound to the loadbank port,
      /// false when it arrived on the scanner's own port.
      /// </summary>
      public bool? CameOverTheBroadcast = null;
      public IPEndPoint EndPoint = null;

      public UDPBroadcastEventArgs()
      {
      }
   }

   /// <summary>
   /// Payload of THBeacon for one temperature beacon datagram; the IP/data constructor fills and
   /// parses it in one step.
   /// </summary>
   public class UDPTDBeaconEventArgs : EventArgs
   {
      public IPAddress IP;
      public DateTime Timestamp = DateTime.MinValue;
      public bool? CameOverTheBroadcast = null;
      public byte[] Data = new byte[0];
      public uint ProbeID = 0;
      public Single Temperature = Single.NaN;

      public UDPTDBeaconEventArgs()
      {
      }

      /// <summary>
      /// Stamps local time and parses at once; data must hold at least 16 bytes, which ParseMessage
      /// checks before it gets here.
      /// </summary>
      public UDPTDBeaconEventArgs(IPAddress ip, byte[] data)
      {
         IP            = ip;
         Data          = data;
         Timestamp     = System.DateTime.Now;

         this.Parse();
      }

      /// <summary>
      /// Probe ID is the 32-bit value at offset 8 and the temperature the 32-bit float at offset
      /// 12, right after the 8-byte command and size header; BitConverter reads them in the
      /// machine's byte order.
      /// </summary>
      void Parse()
      {
         ProbeID        = BitConverter.ToUInt32(Data, 8);
         Temperature    = BitConverter.ToSingle(Data, 12);
      }

   }

   /// <summary>
   /// Payload of FoundLoadbank for one loadbank response datagram, with optional model data fetched
   /// over TCP.
   /// </summary>
   public class UDPLoadbankEventArgs : EventArgs
   {
      public IPAddress IP;

      /// <summary>
      /// Labels how the device was found; this class never changes it.
      /// </summary>
      public string FoundMethod = "UDP-iLB";

      public DateTime Timestamp = DateTime.MinValue;
      public bool? CameOverTheBroadcast = null;

      public byte[] Data = new byte[0];
      public int Model = -1;
      public string SerialNumber = "";

      /// <summary>
      /// Stays null unless PreCheckLoadbanksModelData was set when ReportLoadbank built this
      /// object.
      /// </summary>
      public LoadbankModelData lmd = null;

      public UDPLoadbankEventArgs()
      {
      }

      /// <summary>
      /// Stamps local time and parses at once; data must hold at least 28 bytes, which ParseMessage
      /// checks before it gets here.
      /// </summary>
      public UDPLoadbankEventArgs(IPAddress ip, byte[] data)
      {
         IP            = ip;
         Data          = data;
         Timestamp     = System.DateTime.Now;

         this.Parse();
      }

      /// <summary>
      /// Model is the 32-bit integer at offset 8 and the serial number comes from the 16 bytes
      /// starting at offset 12, so bytes 12 to 27 are read.
      /// </summary>
      void Parse()
      {
         Model       = BitConverter.ToInt32(Data, 8);
         SerialNumber = ByteManip.ByteArrayToChoppedString(Data, 12, 16);
      }

   }


   /// <summary>
   /// Payload of SigmaGatewayMDNS for a host whose mDNS datagram mentions the Sigma gateway
   /// service.
   /// </summary>
   public class UDPSigmaGatewayMDNSEventArgs : EventArgs
   {
      public DateTime Timestamp = DateTime.MinValue;
      public bool? CameOverTheBroadcast = null;
      public IPEndPoint EndPoint = null;
      /// <summary>
      /// Created for every instance so ReportSigmaGatewayFromMDNS can fill in its IP and hand it to
      /// the gateway test without a null check.
      /// </summary>
      public Velterex.SigmaAPI.SigmaTCPThreadConnection.SigmaGatewayTestPayload TestPayload = new Velterex.SigmaAPI.SigmaTCPThreadConnection.SigmaGatewayTestPayload();

      public UDPSigmaGatewayMDNSEventArgs()
      {
      }
   }


   /// <summary>
   /// Static scanner: sockets, found-device tables, settings and the background thread all live
   /// here and are shared by every caller.
   /// </summary>
   public static class UDPLBNetworkScan
   {
      /// <summary>
      /// Loadbank UDP port: the listener binds to it and poll requests are sent to it on every
      /// broadcast address.
      /// </summary>
      public const UInt16 LOADBANK_UDP_PORT = 5770;


      /// <summary>
      /// Holds the result of the exclusive-bind probe run once at type load, before the shared
      /// listener is bound.
      /// </summary>
      static bool SomebodyElseOnSocketOnStartup = false;

      /// <summary>
      /// Bound to the loadbank port with address reuse, so it hears polls and beacons sent to that
      /// port; datagrams read here are parsed as came-from-broadcast.
      /// </summary>
      static UdpClient    udpBroadcastListener = null;
      /// <summary>
      /// Bound to a free port with broadcast enabled; it sends poll requests, so direct replies to
      /// them are read from here.
      /// </summary>
      static UdpClient    udpScanner = null;
      /// <summary>
      /// One mDNS socket per local address of a configured network, kept in step with
      /// aryBroadcastNAPs by the background loop.
      /// </summary>
      static List<SocketRT> aryMDNS_Senders = new List<SocketRT>();  // different listeners for 224.0.0.251
      /// <summary>
      /// Found loadbanks by sender IP; its lock also guards aryFoundSigmaGatewayIPs, as
      /// ClearFoundLoadbanks and ReportSigmaGatewayFromMDNS show.
      /// </summary>
      static Dictionary<IPAddress, UDPLoadbankEventArgs>                 aryFoundLoadbankIPs            = new Dictionary<IPAddress, UDPLoadbankEventArgs>();
      static Dictionary<IPAddress, UDPTDBeaconEventArgs>                 aryFoundTemperatureDevices     = new Dictionary<IPAddress, UDPTDBeaconEventArgs>();
      static Dictionary<IPAddress, UDPSigmaGatewayMDNSEventArgs>         aryFoundSigmaGatewayIPs        = new Dictionary<IPAddress, UDPSigmaGatewayMDNSEventArgs>();

      /// <summary>
      /// Raised for each accepted loadbank response, including repeats from the same IP, and again
      /// for each entry by ReportAllFoundLoadbanks.
      /// </summary>
      public static event EventHandler<UDPLoadbankEventArgs>         FoundLoadbank = null;
      public static event EventHandler<UDPTDBeaconEventArgs>         THBeacon = null;
      public static event EventHandler<UDPBroadcastEventArgs>        SomeoneBroadcast = null;
      public static event EventHandler<UDPSigmaGatewayMDNSEventArgs> SigmaGatewayMDNS = null;
      public static event EventHandler<UDPMDNSMessageEventArgs>      DNS_SDBroadcast = null;

      public static event EventHandler<ExceptionEventArgs>   Error = null;


      /// <summary>
      /// Must be set by the caller before Start; every event is raised through SyncEvent on this
      /// context.
      /// </summary>
      public static System.Threading.SynchronizationContext context = null;


      public static long            MaxAvailable        = 0;
      public static int             MSBetweenASYNCStarts = 10;

      /// <summary>
      /// Sender IPs whose loadbank responses and Sigma gateway announcements are dropped; replaced
      /// wholesale by ResetSettings.
      /// </summary>
      public static List<IPAddress>      aryIgnoreTheseIPs       = new List<IPAddress>();
      /// <summary>
      /// Local networks to scan; each entry supplies its local IP for an mDNS socket, its broadcast
      /// address for polls, and a subnet test for accepting loadbank replies.
      /// </summary>
      public static List<NetworkAndIP>   aryBroadcastNAPs        = new List<NetworkAndIP>();

      /// <summary>
      /// Set each time Send_iLB_Broadcast runs while the scanner exists, even if every send on it
      /// failed.
      /// </summary>
      public static DateTime             LastBroadcastTime       = DateTime.MinValue;

      /// <summary>
      /// When true, each accepted loadbank or gateway is probed over TCP on the scan thread before
      /// its event is raised, which delays reading the sockets until the probe returns.
      /// </summary>
      public static bool PreCheckLoadbanksModelData      = true;

      /// <summary>
      /// Starts false, so loadbank responses are dropped until a caller turns this on.
      /// </summary>
      public static bool OkToBeAddingMoreUDPLoadbanks    = false;

      /// <summary>
      /// Gates both temperature beacons and Sigma gateway finds.
      /// </summary>
      public static bool OkToBeAddingMoreUDPTH = true;

      /// <summary>
      /// Counts loadbanks and Sigma gateways together, since both are cleared and reported as
      /// loadbank finds.
      /// </summary>
      public static int  NewLoadbanksFoundCount
      {
         get
         {
            return 
               aryFoundLoadbankIPs.Count
               +
               aryFoundSigmaGatewayIPs.Count;
         }
      }



      /// <summary>
      /// Empties both the loadbank and Sigma gateway tables under the single lock that guards them.
      /// </summary>
      public static void ClearFoundLoadbanks()
      {
         lock (aryFoundLoadbankIPs)
         {
            aryFoundLoadbankIPs.Clear();
            aryFoundSigmaGatewayIPs.Clear();
         }
      }

      public static int NewTemperatureDevicesFoundCount
      {
         get { return aryFoundTemperatureDevices.Count; }
      }

      /// <summary>
      /// Temperature devices are cleared separately, so ResetSettings keeps them unless asked.
      /// </summary>
      public static void ClearFoundTemperatureDevices()
      {
         lock (aryFoundTemperatureDevices)
         {
            aryFoundTemperatureDevices.Clear();
         }
      }


      /// <summary>
      /// Replaces the scan settings and raises FLAG_UpdateSendersFromNAPs, so the background loop
      /// rebuilds its broadcast list and mDNS sockets on its next pass; until that happens, a
      /// pending broadcast goes to the previous list, or to none if the loop has never processed a
      /// reset.
      /// </summary>
      public static void ResetSettings(List<NetworkAndIP> aryIPsToBroadcast, List<IPAddress> aryIPsToIgnore, bool AlsoClearTemperatureDevices = false)
      {
         ClearFoundLoadbanks();

         if (AlsoClearTemperatureDevices)
         {
            ClearFoundTemperatureDevices();
         }

         lock (aryBroadcastNAPs)
         {
            aryBroadcastNAPs.Clear();
            aryBroadcastNAPs.AddRange(aryIPsToBroadcast);
         }

         aryIgnoreTheseIPs.Clear();
         aryIgnoreTheseIPs.AddRange(aryIPsToIgnore);

         FLAG_UpdateSendersFromNAPs = true;
      }



      /// <summary>
      /// Copies the keys under the lock, then fetches each entry separately so the lock is not held
      /// while events run; an entry cleared in between is skipped, and every entry returned has
      /// also been raised as FoundLoadbank.
      /// </summary>
      public static UDPLoadbankEventArgs[] ReportAllFoundLoadbanks()
      {
         object sender = null;

         List<UDPLoadbankEventArgs> ary = new List<UDPLoadbankEventArgs>();
         List<IPAddress>            aryKeys;
         lock (aryFoundLoadbankIPs)
         {
            aryKeys = new List<IPAddress>(aryFoundLoadbankIPs.Keys);
         }

         foreach (IPAddress ip in aryKeys)
         {
            UDPLoadbankEventArgs v;
            lock (aryFoundLoadbankIPs)
            {
               if (!aryFoundLoadbankIPs.TryGetValue(ip, out v))
               {
                  continue;
               }
            }
            ary.Add(v);

            context.SyncEvent(FoundLoadbank, sender, v);
         }

         return ary.ToArray();
      }


      /// <summary>
      /// Same copy-then-fetch pattern as ReportAllFoundLoadbanks, for temperature beacons and the
      /// THBeacon event.
      /// </summary>
      public static UDPTDBeaconEventArgs[] ReportAllTHBeacons()
      {
         object sender = null;

         List<UDPTDBeaconEventArgs> ary = new List<UDPTDBeaconEventArgs>();
         List<IPAddress>            aryKeys;
         lock (aryFoundTemperatureDevices)
         {
            aryKeys = new List<IPAddress>(aryFoundTemperatureDevices.Keys);
         }

         foreach (IPAddress ip in aryKeys)
         {
            UDPTDBeaconEventArgs v;
            lock (aryFoundTemperatureDevices)
            {
               if (!aryFoundTemperatureDevices.TryGetValue(ip, out v))
               {
                  continue;
               }
            }
            ary.Add(v);

            context.SyncEvent(THBeacon, sender, v);
         }
         return ary.ToArray();
      }


      /// <summary>
      /// Runs on first use of the class, so the sockets are bound before Start or any settings
      /// call; a bind failure here throws from that first use.
      /// </summary>
      static UDPLBNetworkScan()
      {
         SetupUDPScannerSystem();
      }



#region CheckForSocketSharing

      /// <summary>
      /// Probes whether another socket already owns the loadbank port by trying an exclusive bind;
      /// only AddressAlreadyInUse counts as yes, any other failure yields false, and the probe
      /// socket is closed in every case.
      /// </summary>
      static bool SomebodyElseIsOnTheSocket()
      {
         bool ret = false;

         UdpClient udp = new UdpClient();

         try
         {
            IPEndPoint epBroadcastListener = new IPEndPoint(IPAddress.Any, LOADBANK_UDP_PORT);

            udp.Client.EnableBroadcast = true;
            // Exclusive use plus no address reuse makes the bind fail if any other socket holds
            // the port.
            udp.Client.ExclusiveAddressUse = true;
            // So, if ExclusiveAddressUse == TRUE and ReuseAddress == FALSE,
            // then error: SocketErrorCode == SocketError.AddressAlreadyInUse
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);

            udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            udp.Client.Bind(epBroadcastListener);
         }
         catch (SocketException se)
         {
            // Other socket errors, such as access denied, are not treated as sharing.
            if (se.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
               ret = true;
            }
         }
         catch (Exception)
         {
            ret = false;
         }
         finally
         {
            udp.Close();
         }

         return (ret);
      }

#endregion

#region CreateTheListeners

      /// <summary>
      /// Runs the exclusive-bind probe first, because once the shared listener is bound below the
      /// probe would always see the port in use.
      /// </summary>
      static void SetupUDPScannerSystem()
      {
         SomebodyElseOnSocketOnStartup = SomebodyElseIsOnTheSocket();


         IPEndPoint epBroadcastListener = new IPEndPoint(IPAddress.Any, LOADBANK_UDP_PORT);
         IPEndPoint epScanner = new IPEndPoint(IPAddress.Any, 0);


         // Listener and scanner are both needed by the loop; their Available is read on every pass
         // without a null check.
         udpBroadcastListener = new UdpClient();
         udpScanner = new UdpClient();

         // My preferences
         udpBroadcastListener.Client.ExclusiveAddressUse = false;
         // Reuse lets this listener share the loadbank port with other programs or instances
         // instead of failing to bind.
         udpBroadcastListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
         udpBroadcastListener.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
         udpBroadcastListener.Client.Bind(epBroadcastListener);

         // Port 0 lets the system pick a free port; replies to our polls come back to it and are
         // marked as not from the broadcast listener.
         udpScanner.EnableBroadcast = true;
         udpScanner.Client.Bind(epScanner);
      }
#endregion

#region ParseMessage

      /// <summary>
      /// Reads the 8-byte header as a little-endian command and document size and sends the
      /// datagram to the one handler whose command and length rules it meets; returns false for
      /// short or unrecognized datagrams.
      /// </summary>
      static bool ParseMessage(IPEndPoint RemoteIpEndPoint, byte[] received, bool CameFromBroadcast)
      {
         bool Found = false;

         string sOut = "UDP.ParseMessage() len=" + received.Length;

         if (received.Length >= 8)
         {
            UInt32 command = BitsToUInt32(received, 0);
            UInt32 docsize = BitsToUInt32(received, 4);

            sOut += ", CMD=" + command + ", DZ=" + docsize;

            // Each branch checks both the header's document size and the real length, so the
            // parsers never read past the buffer: a beacon needs 16 bytes, a loadbank response 28
            // bytes (8 header plus 20), and a poll request has document size 0.
            if ((command == (UInt32)UDPETHCMD.TDBEACON) && (docsize >= 8) && (received.Length >= 16))
            {
               Found = true;
               ReportTDBeacon(RemoteIpEndPoint, received, CameFromBroadcast);
            }
            else if ((command == (UInt32)UDPETHCMD.LBRESPONSE) && (docsize >= 20) && (received.Length >= 28))
            {
               Found = true;
               ReportLoadbank(RemoteIpEndPoint, received, CameFromBroadcast);
            }
            else if ((command == (UInt32)UDPETHCMD.POLLLBNETWORK) && (docsize == 0))
            {
               Found = true;
               ReportBroadcast(RemoteIpEndPoint, CameFromBroadcast);
            }
         }

         // Unmatched datagrams are logged only under a debugger, with the command and size when
         // the header was long enough.
         if (Debugger.IsAttached && !Found)
         {
            Console.WriteLine(DateTime.Now + " ::: " + RemoteIpEndPoint + " (" + CameFromBroadcast + ") => " + sOut);
         }

         return Found;
      }

      /// <summary>
      /// Accepts a loadbank response only if the sender is not ignored, lies in one of the
      /// configured subnets and adding is enabled; it then raises FoundLoadbank and stores or
      /// replaces the entry for that IP.
      /// </summary>
      static void ReportLoadbank(IPEndPoint remoteIpEndPoint, byte[] data, bool CameOverOnBroadcastPort)
      {
         object sender = null;
                  
         IPAddress Key = remoteIpEndPoint.Address;

         bool bIgnored = aryIgnoreTheseIPs.Contains(Key);

         if (!bIgnored)
         {
            bool okForThisNetwork = false;
            // With no configured networks nothing matches, so every loadbank response is dropped.
            lock (aryBroadcastNAPs)
            foreach (NetworkAndIP nap in aryBroadcastNAPs)
            {
               if (nap.IsInSameSubnet(Key))
               {
                  okForThisNetwork = true;
                  break;
               }
            }

            if (okForThisNetwork)
            {
               if (OkToBeAddingMoreUDPLoadbanks)
               {
                  var v = new UDPLoadbankEventArgs(Key, data)
                  {
                     CameOverTheBroadcast = CameOverOnBroadcastPort,
                  };

                  // Blocks this scan thread for the TCP model-data fetch, so no socket is read
                  // until it returns.
                  if (PreCheckLoadbanksModelData)
                  {
                     int logHandle = 0;
                     v.lmd = LoadbankTCPThreadConnection.IsolatedGetLoadbankModelData(Key, out logHandle, 1500);
                  }


                  // The event is raised before the table is updated, so a handler that calls
                  // ReportAllFoundLoadbanks does not yet see this entry.
                  context.SyncEvent(FoundLoadbank, sender, v);

                  // A repeat from the same IP replaces the stored entry, so the table keeps the
                  // latest response; only new IPs are logged.
                  lock (aryFoundLoadbankIPs)
                  if (aryFoundLoadbankIPs.ContainsKey(Key))
                  {
                     aryFoundLoadbankIPs[Key] = v;
                  }
                  else
                  {
                     aryFoundLoadbankIPs.Add(Key, v);
                     Console.WriteLine(DateTime.Now + " ::: UDP Added LB for " + aryFoundLoadbankIPs.Count);
                  }

               }
            }
         }
      }

      /// <summary>
      /// Builds and stores the beacon entry for the sender IP, raising THBeacon and keeping the
      /// latest beacon per IP while OkToBeAddingMoreUDPTH is true.
      /// </summary>
      static void ReportTDBeacon(IPEndPoint remoteIpEndPoint, byte[] data, bool CameOverOnBroadcastPort)
      {
         object sender = null;

         // Return Data....
         IPAddress    IP     = remoteIpEndPoint.Address;
         // The beacon is parsed here, before any filter, so ProbeID and Temperature are set for
         // every beacon that reaches this method.
         UDPTDBeaconEventArgs v = new UDPTDBeaconEventArgs(IP, data)
         {
            CameOverTheBroadcast = CameOverOnBroadcastPort,
         };

         bool bFound = false;
         bool OkGoBuddy = true;

            lock (aryBroadcastNAPs)
            foreach (NetworkAndIP nap in aryBroadcastNAPs)
            {
               if (nap.IsInSameSubnet(IP))
               {
                  OkGoBuddy = true;
                  break;
               }
            }

            if (!bFound && OkGoBuddy && OkToBeAddingMoreUDPTH)
            {

               // As for loadbanks, the event fires before the table update, and repeats overwrite
               // the previous entry for the IP.
               context.SyncEvent(THBeacon, sender, v);

               lock (aryFoundTemperatureDevices)
               if (aryFoundTemperatureDevices.ContainsKey(IP))
               {
                  aryFoundTemperatureDevices[IP] = v;
               }
               else
               {
                  aryFoundTemperatureDevices.Add(IP, v);
                  Console.WriteLine(DateTime.Now + " ::: UDP Added TH {" + IP + "} [" + v.ProbeID + "] for " + aryFoundTemperatureDevices.Count);
               }
            }

      }


      /// <summary>
      /// Passes on a poll request heard from another host; nothing is stored.
      /// </summary>
      static void ReportBroadcast(IPEndPoint  remoteIpEndPoint, bool CameOverOnBroadcastPort)
      {
         // Return Data....
         object sender = null;

         UDPBroadcastEventArgs v = new UDPBroadcastEventArgs()
         {
            Timestamp = DateTime.Now,
            EndPoint = remoteIpEndPoint,
            CameOverTheBroadcast = CameOverOnBroadcastPort,
         };

         context.SyncEvent(SomeoneBroadcast, sender, v);



      }

      /// <summary>
      /// Records a host that announced the Sigma gateway service over mDNS, unless it is on the
      /// ignore list; unlike loadbank responses, no subnet check is made.
      /// </summary>
      static void ReportSigmaGatewayFromMDNS(IPEndPoint remoteIpEndPoint)
      {

         object sender = null;
                  
         IPAddress Key = remoteIpEndPoint.Address;

         bool bIgnored = aryIgnoreTheseIPs.Contains(Key);

         if (!bIgnored)
         {

            {
               // Gateways follow the temperature-device switch, not OkToBeAddingMoreUDPLoadbanks.
               if (OkToBeAddingMoreUDPTH)
               {
                  var v = new UDPSigmaGatewayMDNSEventArgs()
                  {
                     Timestamp = DateTime.Now,
                     EndPoint = remoteIpEndPoint
                  };

                  // Sets the IP on the payload first because the gateway test reads its target
                  // from it; the call blocks this scan thread.
                  if (PreCheckLoadbanksModelData)
                  {
                     v.TestPayload.ip = Key;
                     Velterex.SigmaAPI.SigmaTCPThreadConnection.IsolatedTestForSigmaGateway(v.TestPayload);
                  }

                  context.SyncEvent(SigmaGatewayMDNS, sender, v);

                  // Locks the loadbank table because that lock guards the gateway table too.
                  lock (aryFoundLoadbankIPs)
                  if (aryFoundSigmaGatewayIPs.ContainsKey(Key))
                  {
                     aryFoundSigmaGatewayIPs[Key] = v;
                  }
                  else
                  {
                     aryFoundSigmaGatewayIPs.Add(Key, v);
                     Console.WriteLine(DateTime.Now + " ::: UDP Added SIGMA for " + aryFoundSigmaGatewayIPs.Count);
                  }
               }
            }
         }
      }



      /// <summary>
      /// Parses an mDNS datagram into a message and raises DNS_SDBroadcast for it; MaxLength bounds
      /// how much of data the parser uses.
      /// </summary>
      static void ReportMDNSBroadcast(IPEndPoint remoteIpEndPoint, byte[] data, int MaxLength)
      {
         // Return Data....
         object sender = null;

         UDPMDNSMessageEventArgs v = new UDPMDNSMessageEventArgs()
         {
            Timestamp = DateTime.Now,
            EndPoint = remoteIpEndPoint,
         };
         v.Message.Parse(data, MaxLength);

         context.SyncEvent(DNS_SDBroadcast, sender, v);

      }

#endregion


#region Thread vars

      /// <summary>
      /// Thread state shared with callers through plain static fields; each flag is set by a public
      /// method and cleared by the loop once acted on.
      /// </summary>
      static bool _isRunning = false;
      static bool ThreadKeepGoing = true;
      /// <summary>
      /// Set by SendBroadcast; the next loop pass sends the poll and the mDNS discovery query
      /// together, then clears it.
      /// </summary>
      static bool FLAG_PendingBroadcast = false;

      /// <summary>
      /// Set by ResetSettings; makes the next loop pass rebuild the broadcast list and mDNS
      /// sockets.
      /// </summary>
      static bool FLAG_UpdateSendersFromNAPs = false;

      /// <summary>
      /// Together with MAILBOX_MDNS_USERQUERY forms a one-slot mailbox: the public query methods
      /// fill the slot only while this is false, and the loop sends it and clears the flag.
      /// </summary>
      static bool FLAG_SendMDNSQuery = false;
      static Byte[] MAILBOX_MDNS_USERQUERY = new Byte[0];

#endregion


#region local management commands (start/stop/broadcast)

      /// <summary>
      /// Diagnostic text for the thread state and the local endpoints of all sockets; sockets
      /// already closed by Kill are left out because their fields are null.
      /// </summary>
      public static string GetInfo()
      {
         string ret = "";

         ret += string.Format("[Thread] Running: {0}, KeepGoing: {1}\r\n", isRunning, ThreadKeepGoing);

         if (udpBroadcastListener != null)
         {
            IPEndPoint ep1 = udpBroadcastListener.Client.LocalEndPoint as IPEndPoint;
            ret += string.Format("[Socket] Listener: {0}\r\n", ep1);
         }
         if (udpScanner != null)
         {
            IPEndPoint ep2 = udpScanner.Client.LocalEndPoint as IPEndPoint;
            ret += string.Format("[Socket] Sender: {0}\r\n", ep2);
         }
         foreach (SocketRT s in aryMDNS_Senders)
         {
            IPEndPoint ep3 = s.udpSender.Client.LocalEndPoint as IPEndPoint;
            ret += string.Format("[Socket] mDNS: {0}\r\n", ep3);
         }

         return ret;
      }



      public static bool isRunning
      {
         get
         {
            return _isRunning;
         }
      }

      /// <summary>
      /// The scan thread; StartThread creates it only while this is null.
      /// </summary>
      private static Thread myT = null;
      /// <summary>
      /// Longest wait between loop passes when no stop signal arrives: 10 ms.
      /// </summary>
      private static TimeSpan tsLoopSleep = new TimeSpan(0, 0, 0, 0, 10);
      /// <summary>
      /// How long StopThread waits for the thread to end: 1.01 seconds.
      /// </summary>
      private static TimeSpan tsThreadStop = new TimeSpan(0, 0, 0, 1, 10);

      /// <summary>
      /// Lets StopThread wake the loop from its 10 ms wait at once instead of waiting out the
      /// timeout.
      /// </summary>
      private static AutoResetEvent mARE = new AutoResetEvent(false);

      /// <summary>
      /// Starts the background loop at above-normal priority; calls after the first thread exists
      /// do nothing.
      /// </summary>
      private static void StartThread(object args)
      {
         ParameterizedThreadStart t = new ParameterizedThreadStart(BackgroundLoop);

         if ((myT == null) && (t != null))
         {
            myT = new Thread(t);

            myT.Priority = ThreadPriority.AboveNormal;
            myT.Start(args);
         }
      }

      /// <summary>
      /// Clears ThreadKeepGoing, wakes the loop and waits for it; if the thread is still running
      /// after the timeout it is aborted and the sockets are closed here.
      /// </summary>
      public static void StopThread()
      {
         ThreadKeepGoing = false;

         if (myT != null)
         {
            // Signals to Stop, then waits...
            mARE.Set();

            ThreadKeepGoing = false;

            // Fire it again just in case..
            mARE.Set();

            // Join returns true once the loop has left and run its own Kill, so sockets are
            // normally closed by the thread itself.
            if (!myT.Join(tsThreadStop))
            {
               if (myT.ThreadState == System.Threading.ThreadState.Running)
               {
                  myT.Abort();
                  Kill();
               }
            }
         }
      }

      /// <summary>
      /// Polls all sockets without blocking, one datagram per socket per pass, applies pending
      /// settings and sends pending requests, then waits up to 10 ms; any exception ends the loop,
      /// is reported through Error, and the sockets are closed.
      /// </summary>
      private static void BackgroundLoop(object arg)
      {
         _isRunning = true;

         try
         {
            List<IPAddress> aryBroadcasts = new List<IPAddress>();


            while (ThreadKeepGoing)
            {
               // Rebuilds the broadcast list from the networks and adds an mDNS socket for each
               // local IP that has none; sockets for IPs no longer listed are closed below.
               if (FLAG_UpdateSendersFromNAPs)
               {
                  List<IPAddress> aryCheckList = new List<IPAddress>();

                  // aryBroadcasts is local to this thread, so it only changes here while handling
                  // a reset.
                  aryBroadcasts.Clear();

                  lock (aryBroadcastNAPs)
                  foreach (NetworkAndIP nap in aryBroadcastNAPs)
                  {
                     aryCheckList.Add(nap.ip);
                     aryBroadcasts.Add(nap._Broadcast);

                     bool bSomeMatch = false;
                     foreach (SocketRT s in aryMDNS_Senders)
                     {
                        if (s.AmIThisEndPoint(nap.ip))
                        {
                           bSomeMatch = true;
                           break;
                        }
                     }
                     if (!bSomeMatch)
                     {
                        SocketRT s = SocketRT.Create(nap.ip);
                        Console.WriteLine(DateTime.Now + " ::: ADDING " + s.ipepLocal.Address + " to mDNS senders");
                        aryMDNS_Senders.Add(s);
                     }
                  }

                  // Removal is collected first because the sender list cannot change while it is
                  // being enumerated.
                  List<SocketRT> aryRemove = new List<SocketRT>();
                  foreach (SocketRT s in aryMDNS_Senders)
                  {
                     if (!aryCheckList.Contains(s.ipepLocal.Address))
                     {
                        aryRemove.Add(s);
                     }
                  }
                  foreach (SocketRT removeThis in aryRemove)
                  {
                     Console.WriteLine(DateTime.Now + " ::: REMOVING " + removeThis.ipepLocal.Address + " from mDNS senders");
                     aryMDNS_Senders.Remove(removeThis);
                     removeThis.CloseItAll();
                  }
                  // Cleared only after the rebuild, so a ResetSettings during it may be lost
                  // rather than rerun.
                  FLAG_UpdateSendersFromNAPs = false;
               }

               // Read......
               {
                  // Read...
                  int iAvail = udpBroadcastListener.Available;
                  // Available is checked first so Receive never blocks the loop; at most one
                  // datagram is taken from each socket per pass.
                  if (iAvail > 0)
                  {
                     IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                     byte[] received = udpBroadcastListener.Receive(ref RemoteIpEndPoint);
                     ParseMessage(RemoteIpEndPoint, received, true);


                  }

                  // Replies to our own polls arrive on the scanner, hence false for
                  // CameFromBroadcast.
                  iAvail = udpScanner.Available;
                  if (iAvail > 0)
                  {
                     IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                     byte[] received = udpScanner.Receive(ref RemoteIpEndPoint);
                     ParseMessage(RemoteIpEndPoint, received, false);
                  }

                  // Every datagram on an mDNS socket goes to the mDNS parser, not to ParseMessage.
                  foreach (SocketRT sZ in aryMDNS_Senders)
                  {
                     iAvail = sZ.udpSender.Available;
                     if (iAvail > 0)
                     {
                        IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        byte[] received = sZ.udpSender.Receive(ref RemoteIpEndPoint);


                        ParseMDNSMessage(RemoteIpEndPoint, received, false);
                     }
                  }


               }
               // Write.....
               // Write them all at once.... this all should be happening on the SAME LOOP PASS
               {

                  // The poll and the discovery query go out on the same pass, so replies of both
                  // kinds come back together.
                  if (FLAG_PendingBroadcast)
                  {
                     Send_iLB_Broadcast(aryBroadcasts.ToArray());
                     sendMDNS_DiscoveryQuery();
                     FLAG_PendingBroadcast = false;
                  }

                  // Sends the single pending user query from the mailbox through every mDNS
                  // socket.
                  if (FLAG_SendMDNSQuery)
                  {
                     var aryQueries = new List<byte[]>();
                     var aryQuery = MAILBOX_MDNS_USERQUERY;

                     aryQueries.Add(aryQuery);
                     sendMDNS_Query(aryMDNS_Senders.ToArray(), aryQueries);
                     FLAG_SendMDNSQuery = false;
                  }



               }

               // Returns early when StopThread signals, so the loop notices ThreadKeepGoing at
               // once.
               bool bFired = mARE.WaitOne(tsLoopSleep);


            }
         }
         catch (Exception ex)
         {
            // This switch is fixed to true, so errors go to the Error event.
            bool simple = true;
            if (simple)
            {
               object sender = null;
               ExceptionEventArgs v = new ExceptionEventArgs("UDPNetworkScanning", ex);
               context.SyncEvent(Error, sender, v);
            }
            else
            {
               Form f = null;
               if (Application.OpenForms.Count > 0)
               {
                  f = Application.OpenForms[0];
               }
               if (f != null)
               {
                  context.Send(s =>
                  {
                     ThreadExceptionDialog dlg = new ThreadExceptionDialog(ex);
                     dlg.Text = "UDPNetworkScanning Problem";
                     dlg.ShowDialog(f);
                  }, null);
               }
            }

         }

         // Reached both after a normal stop and after an exception, so the sockets are always
         // closed when the loop ends.
         _isRunning = false;

         Kill();
      }

      /// <summary>
      /// Reports every mDNS datagram through DNS_SDBroadcast, and also reports the sender as a
      /// Sigma gateway when the payload mentions that service.
      /// </summary>
      private static void ParseMDNSMessage(IPEndPoint remoteIpEndPoint, byte[] payload, bool FoundOnMain)
      {
         bool DebugEasier = true;

         bool foundSigmaBraska = false;

         // This switch is fixed to true, so the gateway test is a case-insensitive search for the
         // service name in the raw bytes read as ASCII, not a parsed record match.
         if (DebugEasier)
         {
            String s = Encoding.ASCII.GetString(payload);
            if (s.IndexOf("_sigma-gateway", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
               foundSigmaBraska = true;
            }
         }
         else
         {
            DNSMessage msg = new DNSMessage();
            msg.Parse(payload, payload.Length);

            foreach (DNSAnswer answer in msg.Answers)
            {
               if (answer.recPTR.strLabel.Equals("_sigma-gateway._tcp.local", StringComparison.InvariantCultureIgnoreCase))
               {
                  foundSigmaBraska = true;
                  break;
               }

            }
         }

         // Reported before the gateway handling, so DNS_SDBroadcast handlers see the datagram even
         // when the sender is ignored.
         ReportMDNSBroadcast(remoteIpEndPoint, payload, payload.Length);

         if (foundSigmaBraska)
         {
            ReportSigmaGatewayFromMDNS(remoteIpEndPoint);
         }
      }
#endregion


#region Thread and Khill (close thread and close sockets)

      /// <summary>
      /// Starts the scan thread; context should be set first because parsed datagrams raise events
      /// through it.
      /// </summary>
      public static void Start()
      {
         StartThread(null);
      }

      /// <summary>
      /// Closes the scanner, listener and mDNS sockets and sets the first two to null; after this
      /// the loop cannot read, so a restart needs new sockets.
      /// </summary>
      public static void Kill()
      {
         if (udpScanner != null)
         {
            udpScanner.Close();
            udpScanner = null;
         }
         if (udpBroadcastListener != null)
         {
            udpBroadcastListener.Close();
            udpBroadcastListener = null;
         }

         foreach (SocketRT s in aryMDNS_Senders)
         {
            s.CloseItAll();
         }
         aryMDNS_Senders.Clear();



      }

      /// <summary>
      /// Only raises a flag; the send happens on the next loop pass, to the broadcast addresses
      /// known from the last reset.
      /// </summary>
      public static void SendBroadcast()
      {
         FLAG_PendingBroadcast = true;
      }

      /// <summary>
      /// Queues a PTR query for the name; returns false without queuing when a previous user query
      /// is still waiting to be sent.
      /// </summary>
      public static bool SendMDNSPTRQuery(string Name)
      {
         bool bRet = false;

         if (!FLAG_SendMDNSQuery)
         {
            MAILBOX_MDNS_USERQUERY = aMDNSbase.CreatePTRForServiceNameQuery(Name);
            FLAG_SendMDNSQuery = true;
            bRet = true;
         }

         return bRet;
      }

      /// <summary>
      /// Same one-slot mailbox as SendMDNSPTRQuery, with an A query for the name.
      /// </summary>
      public static bool SendMDNSAQuery(string Name)
      {
         bool bRet = false;

         if (!FLAG_SendMDNSQuery)
         {
            MAILBOX_MDNS_USERQUERY = aMDNSbase.CreateAForNameQuery(Name);
            FLAG_SendMDNSQuery = true;
            bRet = true;
         }

         return bRet;
      }


#endregion


#region Low level senders (send to one target)

      /// <summary>
      /// Sends an 8-byte poll request, command then zero size, to the loadbank port on each
      /// broadcast address; a failure on one address is logged and the rest are still tried.
      /// </summary>
      static private void Send_iLB_Broadcast(IPAddress[] aryBroadcasts)
      {
         if (udpScanner != null)
         {
            byte[] data = new byte[8];
            UInt32 command = (UInt32)UDPETHCMD.POLLLBNETWORK;
            UInt32 docsize = 0;

            UInt32ToBits(data, 0, command);
            UInt32ToBits(data, 4, docsize);

            // With an empty list nothing is sent, but LastBroadcastTime is still updated below.
            foreach (IPAddress ip in aryBroadcasts)
            {

               try
               {
                  IPEndPoint endPoint = new IPEndPoint(ip, LOADBANK_UDP_PORT);
                  int iSend = udpScanner.Send(data, data.Length, endPoint);
                  if (iSend != data.Length)
                  {
                     Console.WriteLine(DateTime.Now + " ::: SendBroadcast() => udp.Send() fail: " + iSend + " != " + data.Length);
                  }
               }
               catch (Exception ex)
               {
                  Console.WriteLine(DateTime.Now + " ::: UDPLBNetworkScan.SendBroadcast() Exception: " + ex);
               }
            }

            LastBroadcastTime = DateTime.Now;
         }
      }

      /// <summary>
      /// Packs all the given queries into one mDNS message and sends it from each socket to the
      /// mDNS endpoint; a short send is only logged.
      /// </summary>
      private static void sendMDNS_Query(SocketRT[] arySenders, List<byte[]> aryQueries)
      {
         byte[] mdnsQuery = aMDNSbase.CreateMDNSQuery(aryQueries);

         foreach (SocketRT sender in arySenders)
         {
            int iSend = sender.udpSender.Send(mdnsQuery, mdnsQuery.Length, SocketRT.mDNS_Endpoint);
            if (iSend != mdnsQuery.Length)
            {
               Console.WriteLine(DateTime.Now + " ::: sendMDNS_Query() => udp.Send() fail: " + iSend + " != " + mdnsQuery.Length);
            }
         }

      }


      /// <summary>
      /// Sends only the DNS-SD service enumeration query on every mDNS socket; the other queries
      /// built here are not added to the list that is sent.
      /// </summary>
      private static void sendMDNS_DiscoveryQuery()
      {
         byte[] bytesScpiRaw     = aMDNSbase.CreatePTRForServiceNameQuery("_scpi-raw._tcp.local");
         byte[] bytesKryptonLRaw = aMDNSbase.CreatePTRForServiceNameQuery("Keysight 0 Digital Multimeter - 0._scpi-raw._tcp.local");

         byte[] bytesHttp        = aMDNSbase.CreatePTRForServiceNameQuery("_http._tcp.local");


         // THIS IS THE GOOD STUFF
         byte[] bytesDnsSD       = aMDNSbase.CreatePTRForServiceNameQuery("_services._dns-sd._udp.local");

         byte[] bytesSigmaGW     = aMDNSbase.CreatePTRForServiceNameQuery("_sigma-gateway._tcp.local");


         byte[] bytesIP_PTR      = aMDNSbase.CreatePTRForIPQuery(IPAddress.Parse("192.168.2.177"));

         byte[] bytesA           = aMDNSbase.CreateAForNameQuery("testhost.example");

         List<byte[]> aryQueries = new List<byte[]>();
         aryQueries.Add(bytesDnsSD);
         sendMDNS_Query(aryMDNS_Senders.ToArray(), aryQueries);

      }

      /// <summary>
      /// Reads four bytes as a little-endian unsigned value, least significant byte first; for
      /// example bytes 01 00 00 00 give 1.
      /// </summary>
      static UInt32 BitsToUInt32(byte[] ary, int idx)
      {
         UInt32 Out = 0;


         // Returns 0 unless the array holds more than idx + 4 bytes.
         if ((ary != null) && (ary.Length > (idx + 4)))
         {
            UInt32 b3 = ary[idx + 3];
            UInt32 b2 = ary[idx + 2];
            UInt32 b1 = ary[idx + 1];
            UInt32 b0 = ary[idx + 0];

            Out = (b3 << 24) + (b2 << 16) + (b1 << 8) + (b0);
         }

         return Out;
      }

      /// <summary>
      /// Writes the value little-endian at idx, least significant byte first; for example 1 becomes
      /// 01 00 00 00.
      /// </summary>
      static void UInt32ToBits(byte[] ary, int idx, UInt32 value)
      {
         // Same bounds rule as BitsToUInt32: nothing is written unless the array holds more than
         // idx + 4 bytes.
         if ((ary != null) && (ary.Length > (idx + 4)))
         {
            byte b3 = (byte)((value >> 24) & 0xFF);
            byte b2 = (byte)((value >> 16) & 0xFF);
            byte b1 = (byte)((value >> 08) & 0xFF);
            byte b0 = (byte)(value & 0xFF);

            ary[idx + 0] = b0;
            ary[idx + 1] = b1;
            ary[idx + 2] = b2;
            ary[idx + 3] = b3;
         }
      }

#endregion


   }

}
