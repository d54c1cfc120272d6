/*
 * Runs a network boot service for Stellaris and Tiva boot loaders. It answers their BOOTP requests
 * with a client IP address and a boot file name. It then streams the loaded firmware over TFTP in
 * 512-byte blocks, with one child thread for each requesting client. Start launches a single
 * background loop that opens the BOOTP, TFTP and magic-packet sockets, then polls them roughly
 * every 10 ms until StopThread clears its run flag. SendMagicPacket only fills a one-slot mailbox
 * that the loop later sends. BOOTP replies draw their client IP from a MAC-to-IP dictionary filled
 * by those magic packets, or optionally from an ARP snapshot. Status, errors and progress are
 * raised as events through EventSync on UIContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using NorvoRo.Loadbank.Extracted;

using NorvoRo.BOOTP;
using NorvoRo.TFTP;

namespace NorvoRo.Loadbank.Emulator
{
    public static class EmuUpdateServer
    {
        /// <summary>
        /// Standard ports: BOOTP server 67, BOOTP client 68 and TFTP 69. Magic packets go to UDP
        /// port 9.
        /// </summary>
        const ushort BOOTP_SERVER_PORT = 67;
        const ushort BOOTP_CLIENT_PORT = 68;
        const ushort TFTP_PORT = 69;
        const ushort MPACKET_PORT = 9;

        /// <summary>
        /// Shared sockets are opened by BackgroundLoop and closed by KillSockets. The BytesReady
        /// properties read them from whatever thread calls.
        /// </summary>
        static Socket sBOOTP = null;
        static Socket sTFTP = null;
        static Socket sUpdateSocket = null;

        /// <summary>
        /// When true, FindIPFromMAC falls back to the ARP snapshot taken at loop start if the
        /// magic-packet dictionary has no match.
        /// </summary>
        public static bool OPTION_CheckARPTableForMACIP = false;
        /// <summary>
        /// When true, a magic packet for an IPv4 target goes to that target's /24 broadcast address
        /// instead of 255.255.255.255.
        /// </summary>
        public static bool OPTION_MagicPacketTriesToSelectNetwork = true;
        public static SynchronizationContext UIContext = null;
        public static string EmulatorBinLocation = "Emulator.bin";
        public static IPAddress LocalIP = IPAddress.Any;
        /// <summary>
        /// Milliseconds TFTPFile waits for each ACK. Two consecutive timeouts or bad ACKs end that
        /// transfer.
        /// </summary>
        public static int TFTP_Recv_Timeout = 2000;

        /// <summary>
        /// Networks a BOOTP reply may be aimed at. UpdateNetworkChoices replaces the list, and
        /// every access locks it.
        /// </summary>
        static List<NetworkAndIP> aryBroadcastNAPs = new List<NetworkAndIP>();

        public static event EventHandler<MagicPacketMessageEventArgs> MagicPacketNotice;
        public static event EventHandler<BOOTPMessageEventArgs> BOOTPMessageReceived;
        public static event EventHandler<TFTPStatusUpdateEventArgs> TFTPStatusUpdate;
        public static event EventHandler<EventArgs> FirmwareRefreshed;
        public static event EventHandler<ErrorMessageEventArgs> ErrorMessage;

        static bool _isRunning = false;
        public static bool isRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// BackgroundLoop polls this flag on each pass and StopThread clears it. The loop sleeps at
        /// most 10 ms between passes, and StopThread waits 1.01 s for the loop to join.
        /// </summary>
        static bool ThreadKeepGoing = true;
        static TimeSpan tsLoopSleep = new TimeSpan(0, 0, 0, 0, 10);
        static TimeSpan tsThreadStop = new TimeSpan(0, 0, 0, 1, 10);

        /// <summary>
        /// StopThread signals this event to end the 10 ms wait early, so the loop sees the cleared
        /// flag sooner.
        /// </summary>
        static AutoResetEvent mARE = new AutoResetEvent(false);

        static Thread myT = null;
        /// <summary>
        /// Lists the running TFTP child threads and the client addresses they serve, both guarded
        /// by the lock on aryChildThreads. The address list keeps a client from getting two
        /// transfers at once.
        /// </summary>
        static List<Thread> aryChildThreads = new List<Thread>();
        static List<IPAddress> aryChildThreadIPs = new List<IPAddress>();

        /// <summary>
        /// Returns -1 when the socket was never created or has been destroyed, so callers can tell
        /// "not open" from "nothing queued" (0).
        /// </summary>
        public static int BOOTP_BytesReady
        {
            get { return (sBOOTP != null) ? sBOOTP.Available : -1; }
        }

        public static int TFTP_BytesReady
        {
            get { return (sTFTP != null) ? sTFTP.Available : -1; }
        }

        /// <summary>
        /// Builds an IPv4 UDP socket whose address other sockets may share, because of ReuseAddress
        /// and no exclusive use. Binding is optional: the magic-packet socket is left unbound, and
        /// TFTPFile binds to port 0 so the OS picks a free port.
        /// </summary>
        static Socket CreateUDPSock(IPAddress ip, ushort port, bool Broadcast, bool Bind)
        {
            var sTmp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
            {
                ExclusiveAddressUse = false
            };
            sTmp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sTmp.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);

            if (Broadcast)
            {
                sTmp.EnableBroadcast = true;
            }

            if (Bind)
            {
                var ipe = new IPEndPoint(ip, port);
                sTmp.Bind(ipe);
            }
            return sTmp;
        }
        public static void Start()
        {
            object args = null;
            StartThread(args);
        }
        /// <summary>
        /// A thread is started only when none is recorded in myT, so repeated Start calls during a
        /// run do nothing.
        /// </summary>
        static void StartThread(Object args)
        {
            ParameterizedThreadStart myThreadStart = new ParameterizedThreadStart(BackgroundLoop);

            if (myT == null && myThreadStart != null)
            {
                ThreadKeepGoing = true;
                myT = new Thread(myThreadStart);
                myT.Priority = ThreadPriority.AboveNormal;
                myT.Start(args);
            }
        }
        /// <summary>
        /// Shutdown order is: clear the flag, wake the loop, abort every child TFTP thread, then
        /// wait up to tsThreadStop for the loop. The loop is aborted and the sockets closed here
        /// only if the join times out while it is still Running; otherwise the loop closes the
        /// sockets itself. myT is cleared only once the thread is Stopped, so Start can't launch a
        /// second loop while the old one lingers.
        /// </summary>
        public static void StopThread()
        {
            ThreadKeepGoing = false;

            if (myT != null)
            {
                //
                // Let the thread starve
                //
                mARE.Set();

                ThreadKeepGoing = false;
                mARE.Set();

                lock (aryChildThreads)
                {
                    for (int i = 0; i < aryChildThreads.Count; i++)
                    {
                        aryChildThreads[i].Abort();
                    }
                }

                //
                // Join, else abort
                //
                if (!myT.Join(tsThreadStop) && myT.ThreadState == System.Threading.ThreadState.Running)
                {
                    myT.Abort();
                    KillSockets();
                }

                if (myT.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    myT = null;
                }
            }
        }

        /// <summary>
        /// Always returns null so a caller can close a socket and clear its field in one
        /// assignment, as KillSockets does.
        /// </summary>
        static Socket DestroySock(Socket s)
        {
            if (s != null)
            {
                s.Close();
                s.Dispose();
            }
            return null;
        }

        public static void KillSockets()
        {
            sBOOTP = DestroySock(sBOOTP);
            sTFTP = DestroySock(sTFTP);
            sUpdateSocket = DestroySock(sUpdateSocket);
        }

        /// <summary>
        /// The list is replaced under its lock. BackgroundLoop reads it under the same lock, so a
        /// reply never sees a half-filled list.
        /// </summary>
        public static void UpdateNetworkChoices(NetworkAndIP[] naps)
        {
            lock (aryBroadcastNAPs)
            {
                aryBroadcastNAPs.Clear();
                aryBroadcastNAPs.AddRange(naps);
            }
        }


        /// <summary>
        /// Setup runs in order: ARP snapshot, then firmware load, then sockets bound to every local
        /// address. A failure creating the BOOTP or TFTP socket is only traced. That socket stays
        /// null, its BytesReady returns -1, and its branch is skipped on every pass. Each pass
        /// handles at most one pending magic packet, one BOOTP datagram and one TFTP datagram.
        /// </summary>
        static void BackgroundLoop(Object arg)
        {
            _isRunning = true;

            IPAddress ipLOCAL = LocalIP;
            // This 700-byte buffer is reused for both BOOTP and TFTP reads.
            byte[] aryRecv1 = new byte[700];
            IPEndPoint ipeMP = new IPEndPoint(IPAddress.Broadcast, MPACKET_PORT);

            ParameterizedThreadStart myTFTPThreadStart = new ParameterizedThreadStart(ChildTFTPThread);

            //
            // Scroll through the ARP table; for MAC->IP matching
            //
            RefreshARPTable();

            //
            // Load the firmware file
            //
            RefreshFirmwareFile();

            //
            // Open BOOTP Socket
            //
            ipLOCAL = IPAddress.Any;
            try
            {
                sBOOTP = CreateUDPSock(ipLOCAL, BOOTP_SERVER_PORT, true, true);
            }
            catch (Exception ee)
            {
                Trace.WriteLine("Create BOOTP(" + ipLOCAL + "): " + ee);
            }

            //
            // Open TFTP Socket
            //
            try
            {
                sTFTP = CreateUDPSock(ipLOCAL, TFTP_PORT, false, true);
            }
            catch (Exception ee)
            {
                Trace.WriteLine("Create TFTP\"+ ipLOCAL+\": " + ee);
            }

            //
            // Open Magic-Packet-Send Socket
            //
            sUpdateSocket = CreateUDPSock(ipLOCAL, MPACKET_PORT, true, false);

            //
            // Who's on 1st?
            //
            while (ThreadKeepGoing)
            {
                //
                // Check Mailbox...
                //
                if (FLAG_SendMagic)
                {
                    // The mailbox values are copied before the flag is cleared. SendMagicPacket
                    // accepts a new request only once FLAG_SendMagic is false.
                    IPAddress ipMB_USE = MAILBOX_SendMagicIP;
                    byte[] macMB_USE = MAILBOX_SendMagicMAC;

                    //
                    // Build dictionary.. universe doesn't make sense yet
                    //
                    lock (dictMACIP)
                    {
                        // Records the target IP against its MAC string, using the same hex
                        // conversion FindIPFromMAC applies to a BOOTP hardware address. A later
                        // BOOTP request from that MAC is then given this IP. Because the key is
                        // the IP, a new MAC for the same IP replaces the old one.
                        dictMACIP[ipMB_USE] = ByteManip.ByteArrayToHEXString(macMB_USE, 0, macMB_USE.Length, "-").Trim(new char[] { '-' }).ToUpper();
                    }

                    FLAG_SendMagic = false;
                    byte[] aryMagicPacket = MagicPacket.Build(macMB_USE);
                    //
                    // Send the Magic Packet!
                    //
                    IPEndPoint ipeMagicTarget = ipeMP;
                    int iBytesSent = 0;
                    if (OPTION_MagicPacketTriesToSelectNetwork)
                    {
                        byte[] aryIPBytes = ipMB_USE.GetAddressBytes();
                        if (aryIPBytes.Length == 4)
                        {
                            var ipBroadcast = IPAddressExtensions.GetBroadcastAddress(ipMB_USE, IPAddress.Parse("255.255.255.0"));
                            ipeMagicTarget.Address = ipBroadcast;
                        }
                    }

                    iBytesSent = sUpdateSocket.SendTo(aryMagicPacket, ipeMagicTarget);

                    // The send result is only logged; a short send is not retried.
                    bool bSentAll = iBytesSent == aryMagicPacket.Length;

                    Console.WriteLine(DateTime.Now.ToString() + " :: MagicPacket() returned " + bSentAll);
                }

                //
                // BOOTP
                //  
                if (BOOTP_BytesReady > 0)
                {
                    EndPoint ipeBOOTPS = new IPEndPoint(IPAddress.Any, 0);
                    int iBytesRead = sBOOTP.ReceiveFrom(aryRecv1, SocketFlags.None, ref ipeBOOTPS);
                    ReportBOOTP(ipeBOOTPS, "ReceiveFrom", iBytesRead);
                    //
                    // Dump to Program
                    //
                    IPEndPoint remoteHOST = (IPEndPoint)ipeBOOTPS;
                    BOOTPPacket oBOOTP = new BOOTPPacket(aryRecv1, 0);
                    TriggerBOOTP((IPEndPoint)ipeBOOTPS, oBOOTP, iBytesRead);
                    // A reply goes only to Ethernet requests whose server-name field is exactly
                    // "stellaris" or "tiva". All other BOOTP traffic is reported by event and
                    // otherwise ignored.
                    var flagStellaris = oBOOTP.pcSName == "stellaris";
                    var flagTiva = oBOOTP.pcSName == "tiva";

                    if (oBOOTP.isRequest_Eth_6 && (flagStellaris || flagTiva))
                    {
                        IPAddress ipGUESS = IPAddress.Any;

                        //
                        // Find the IP from MAC or from ARP table --- via struct ----
                        //
                        bool flagFindGood = FindIPFromMAC(oBOOTP.pui8CHAddr, ref ipGUESS);
                        if (flagFindGood)
                        {
                            //
                            // Boostrap Server Reply Message
                            //
                            oBOOTP.OpCode = BOOTPOpCodeEnum.REPLY;
                            oBOOTP.ClientIPBootP = ipGUESS;
                            // ipLOCAL is IPAddress.Any at this point. The address of a matching
                            // network replaces it below when one is found.
                            oBOOTP.TFTPServer = ipLOCAL;
                            oBOOTP.pcFile = "emulator.bin";


                            // The reply is broadcast to the port the request came from, since the
                            // client has no address yet. It defaults to 255.255.255.255.
                            var ipeTarget = new IPEndPoint(IPAddress.Broadcast, remoteHOST.Port);

                            //
                            // By default broadcast to all; use the network
                            // in the same subnet when there is one
                            //
                            NetworkAndIP nSelection = null;
                            lock (aryBroadcastNAPs)
                            {
                                //
                                // Refine the selection ...
                                //
                                foreach (var nap in aryBroadcastNAPs)
                                {
                                    if (nap.IsInSameSubnet(ipGUESS))
                                    {
                                        nSelection = nap;
                                        break;
                                    }
                                }
                            }

                            if (nSelection != null)
                            {
                                ipeTarget.Address = nSelection._Broadcast;
                                oBOOTP.TFTPServer = nSelection.ip;
                            }

                            var aryBufferRsp = oBOOTP.ToBytes();
                            int iBytesSent = sBOOTP.SendTo(aryBufferRsp, ipeTarget);

                            ReportBOOTP(ipeTarget, "SendTo", iBytesSent);
                        }
                        else
                        {
                            TriggerErrorMessage(remoteHOST, $"No IP Match for MAC: {oBOOTP.MACString}", null, oBOOTP);
                        }
                    }
                }
                //
                // TFTP
                //
                if (TFTP_BytesReady > 0)
                {
                    // The buffer is cleared so leftover bytes from a longer earlier datagram can't
                    // be parsed as part of this one.
                    for (int ij = 0; ij < aryRecv1.Length; ij++)
                    {
                        aryRecv1[ij] = 0;
                    }

                    EndPoint ipendClient = new IPEndPoint(IPAddress.Any, 0);

                    //
                    // Collect bytes
                    //
                    int bytesRead = sTFTP.ReceiveFrom(aryRecv1, SocketFlags.None, ref ipendClient);

                    Console.WriteLine(DateTime.Now.ToString() + " ::: sTFTP().ReceiveFrom(" + (ipendClient != null ? ipendClient.ToString() : null) + ") returned " + bytesRead + " bytes");

                    //
                    // Construct a TFTP packet
                    //
                    var oTFTP = new TFTPPacket(aryRecv1, 0, bytesRead);
                    var aryOut = oTFTP.ToBytes();
                    // Only read requests start a transfer. The requested file name isn't checked,
                    // so every RRQ is served the loaded firmware. ACKs for a transfer arrive on
                    // the child's own socket, not on port 69.
                    if (oTFTP.OpCode == TFTPOpCodeEnum.RRQ)
                    {
                        if (myTFTPThreadStart != null)
                        {
                            // This local myT is not the background-thread field. StopThread
                            // reaches these threads only through aryChildThreads, which each child
                            // joins itself.
                            Thread myT = new Thread(myTFTPThreadStart);
                            myT.Start(ipendClient);
                        }
                    }
                }

                // Returns early when StopThread signals mARE, otherwise after 10 ms.
                bool FLAG_Sleep = mARE.WaitOne(tsLoopSleep);
            }

            //
            // Escaping game
            //
            _isRunning = false;
            // On a normal exit the loop closes the sockets itself.
            KillSockets();
        }

        static void TriggerMagicPacketNotice(IPEndPoint epRemote)
        {
            var oEvent = new MagicPacketMessageEventArgs()
            {
                Timestamp = DateTime.Now,
                RemoteEP = epRemote
            };
            EventSync.SyncEvent(UIContext, MagicPacketNotice, epRemote, oEvent);
        }

        static void TriggerBOOTP(IPEndPoint remoteEP_BOOTP, BOOTPPacket psPacket, int recv_BOOTP)
        {
            var oEvent = new BOOTPMessageEventArgs()
            {
                Timestamp = DateTime.Now,
                RemoteEP = remoteEP_BOOTP,
                packet = psPacket,
                InSizeBytes = recv_BOOTP
            };
            EventSync.SyncEvent(UIContext, BOOTPMessageReceived, remoteEP_BOOTP, oEvent);
        }

        /// <summary>
        /// Called with Ended false during a transfer and true once at its end. itFinishedGood in
        /// the event args holds only if the final BlockNumber equals TotalBlocks.
        /// </summary>
        static void TriggerTFTP(IPEndPoint remoteEP_TFTP, int BlockNum, int TotalBlocks, bool Ended, int recv_TFTP)
        {
            var oEvent = new TFTPStatusUpdateEventArgs()
            {
                Timestamp = DateTime.Now,
                RemoteEP = remoteEP_TFTP,
                BlockNumber = BlockNum,
                TotalBlocks = TotalBlocks,
                FLAG_Done = Ended
            };
            EventSync.SyncEvent(UIContext, TFTPStatusUpdate, remoteEP_TFTP, oEvent);
        }

        static void TriggerFirmwareRefreshed()
        {
            // Firmware events have no remote peer, so the local IP with port 0 is used as the
            // sender.
            var ipFAKE = new IPEndPoint(LocalIP, 0);
            EventSync.SyncEvent(UIContext, FirmwareRefreshed, ipFAKE, new EventArgs());
        }

        static void TriggerErrorMessage(IPEndPoint epRemote, string strMessage = "", Exception ee = null, object ExtraTag = null)
        {
            var oEvent = new ErrorMessageEventArgs()
            {
                Timestamp = DateTime.Now,
                RemoteEP = epRemote,
                Message = strMessage,
                Error = ee,
                Tag = ExtraTag,
            };
            EventSync.SyncEvent(UIContext, ErrorMessage, epRemote, oEvent);
        }

        static void ReportBOOTP(EndPoint ipe, string strTask, int taskBytes)
        {
            Console.WriteLine(DateTime.Now.ToString() + string.Format(" ::: [sBOOTP].{0}({1}) result {2} bytes", strTask, ipe, taskBytes));
        }

        /// <summary>
        /// Runs on a per-request thread. It registers itself, then skips the transfer if the
        /// client's address is already listed, so a repeated RRQ from that address sends nothing.
        /// On exit it removes both its thread and the client's address from the lists.
        /// </summary>
        static void ChildTFTPThread(Object arg)
        {
            bool FLAG_GO = true;

            var ipeClient = arg as IPEndPoint;

            lock (aryChildThreads)
            {
                aryChildThreads.Add(Thread.CurrentThread);

                if (aryChildThreadIPs.Contains(ipeClient.Address))
                {
                    FLAG_GO = false;
                }
                else
                {
                    aryChildThreadIPs.Add(ipeClient.Address);
                }
            }


            if (FLAG_GO == true)
            {
                TFTPFile(ipeClient);
            }

            lock (aryChildThreads)
            {
                //
                // Remove child thread
                //
                aryChildThreads.Remove(Thread.CurrentThread);

                if (aryChildThreadIPs.Contains(ipeClient.Address))
                {
                    aryChildThreadIPs.Remove(ipeClient.Address);
                }
            }
        }
        /// <summary>
        /// Sends the firmware in lock-step: data block N, then wait for ACK N, then block N+1. It
        /// uses a new socket on an OS-chosen port, so the client's ACKs come to this thread. It
        /// ends when the final block is ACKed, or after two consecutive failures (timeout, wrong op
        /// code or wrong block number).
        /// </summary>
        static void TFTPFile(IPEndPoint epRemote)
        {
            Console.WriteLine(DateTime.Now.ToString() + " :: TFTPFile.Start(" + epRemote + ")");

            byte[] aryRecv2 = new byte[700];

            DateTime dt1 = DateTime.Now;

            IPEndPoint ipeProxy = epRemote;
            EndPoint epRecvFrom = new IPEndPoint(IPAddress.Any, 0);

            IPAddress ip = IPAddress.Any;
            Socket sTFTP_Child = CreateUDPSock(ip, 0, false, true);

            //
            // X in milliseconds
            //
            sTFTP_Child.ReceiveTimeout = TFTP_Recv_Timeout;

            //
            // Send  X  blocks
            //
            int iBlkNum = 1;
            byte[] pui8Firm = null;

            // The field is read once, so a concurrent RefreshFirmwareFile can't swap the bytes
            // mid-transfer.
            var oFirmUse = oFirmware;
            if (oFirmUse == null)
            {
                sTFTP_Child = DestroySock(sTFTP_Child);
                TriggerErrorMessage(epRemote, "TFTPFile: no firmware loaded", null, null);
                return;
            }
            pui8Firm = oFirmUse.FileBytes;

            UInt32 ui32Len = (uint)pui8Firm.Length;
            uint uiRecvFail = 0;
            bool flagNotDone = true;

            //
            // Calc Blocks
            //
            int AbsolutelyMaxBlocks = (int)(ui32Len / 512) + 1;

            int iLastPercentReported = -1;

            while (flagNotDone)
            {
                // lPart marks the block whose end reaches past the file length. For 1024 bytes
                // that is block 3, since 1024 < 1536, while 1024 < 1024 is false for block 2.
                bool lPart = ui32Len < (uint)((long)iBlkNum * 512L);
                bool lFirstOne = iBlkNum == 1;
                try
                {
                    var tTFTP = TFTPPacket.CreateData(pui8Firm, (UInt16)iBlkNum);
                    var aryOut = tTFTP.ToBytes();

                    //
                    // Send to sender's port
                    //
                    int sendTFTP = sTFTP_Child.SendTo(aryOut, ipeProxy);

                    bool spewCondition1 = false;

                    // Progress is reported about every 10 percent, plus the first and last blocks;
                    // iLastPercentReported starting at -1 lets block 1 report.
                    var percentageSent = (iBlkNum * 100) / AbsolutelyMaxBlocks;
                    // With 20 blocks, block 1 gives 5%, which is below 9, so it reports only
                    // through lFirstOne. Block 2 gives 10% and reports; after that the next report
                    // is block 4 at 20%.
                    if (percentageSent >= iLastPercentReported + 10)
                    {
                        spewCondition1 = true;
                        iLastPercentReported = percentageSent;
                    }

                    if (spewCondition1 || lPart || lFirstOne)
                    {
                        TriggerTFTP(ipeProxy, iBlkNum, AbsolutelyMaxBlocks, false, 0);

                        Console.WriteLine(DateTime.Now.ToString() + " :: (" + percentageSent + ") TFTPFile[" + iBlkNum + "].Send(" + ipeProxy + ") = " + sendTFTP);
                    }

                    // Waits up to TFTP_Recv_Timeout. A timeout throws a SocketException, which the
                    // general catch below counts as a failure.
                    int recvTFTP = sTFTP_Child.ReceiveFrom(aryRecv2, ref epRecvFrom);
                    var tTFTP2 = new TFTPPacket(aryRecv2, 0, recvTFTP);

                    //
                    // Verify File Access
                    //        
                    bool opCheck = tTFTP2.OpCode == TFTPOpCodeEnum.ACK;
                    // A stale or duplicate ACK for an earlier block fails this check. iBlkNum then
                    // stays the same, so the same block is resent on the next pass.
                    bool ackCheck = tTFTP2.ACKBlockNumber == iBlkNum;
                    bool flagGood = (opCheck) && ackCheck;

                    if (flagGood == false)
                    {
                        //
                        // Describe it
                        //
                        var strMsg = String.Format(" :: Fail! TFTPFile[{0}].ReceiveFrom({1}) => {2}, ", iBlkNum, epRecvFrom, tTFTP2.OpCode);

                        Console.WriteLine(DateTime.Now.ToString() + strMsg);
                    }

                    //
                    // Sucess or Failure?
                    //
                    if (flagGood)
                    {
                        uiRecvFail = 0;

                        if (lPart)
                        {
                            flagNotDone = false;
                            break;
                        }

                        //
                        // Increment
                        //
                        iBlkNum++;
                    }
                    else
                    {
                        uiRecvFail++;
                    }

                    Thread.Sleep(1);
                }

                catch (ThreadAbortException ee)
                {
                    Console.WriteLine(DateTime.Now.ToString() + " ::: " + ee);
                }
                catch (Exception)
                {
                    uiRecvFail++;
                }

                // The counter resets on every good ACK, so only two failures in a row end the
                // transfer.
                if (uiRecvFail > 1)
                {
                    flagNotDone = false;
                    break;
                }
            }

            // Reports the last block number reached. itFinishedGood is true only when the final
            // block was acknowledged. The endpoint is the last peer heard from, or Any:0 if
            // nothing arrived.
            TriggerTFTP((epRecvFrom as IPEndPoint), iBlkNum, AbsolutelyMaxBlocks, true, 0);
            TimeSpan tsDT = DateTime.Now - dt1;
            Console.WriteLine(DateTime.Now.ToString() + " :: TFTPFile.Finish(" + iBlkNum + " / " + AbsolutelyMaxBlocks + ") => " + tsDT.TotalMilliseconds + " ms");
        }



        /// <summary>
        /// Looks up an IP for the first 6 bytes of a MAC: first in dictMACIP, then in the ARP
        /// snapshot if that option is enabled. On no match it returns false and leaves ipFrom
        /// unchanged.
        /// </summary>
        static bool FindIPFromMAC(byte[] aryMAC, ref IPAddress ipFrom)
        {
            bool FLAG_Found = false;

            // Uses the same conversion as the magic-packet path, so the strings compare equal.
            var sMACS = ByteManip.ByteArrayToHEXString(aryMAC, 0, 6, "-").Trim(new char[] { '-' }).ToUpper();

            //
            // This dictionary is written-to when a magic packet
            // has been sent out --- for debugging purposes each session
            //
            // That said...  it will be required when so users are on Cisco IP network
            // with TFTP relay -- you get the MAC address of the device
            // and if it was written to the dictionary purpose of that
            // list has been accomplished... if not.. just guessing it.
            //
            lock (dictMACIP)
            {
                foreach (var ip in dictMACIP.Keys)
                {
                    if (dictMACIP[ip] == sMACS)
                    {
                        ipFrom = ip;
                        FLAG_Found = true;
                        break;
                    }
                }
            }

            if (!FLAG_Found && OPTION_CheckARPTableForMACIP)
            {
                lock (aryMACIPs)
                {
                    // Unlike the dictionary search, this loop doesn't stop at the first match, so
                    // the last matching ARP entry wins.
                    foreach (var mipair in aryMACIPs)
                    {
                        if (mipair.MacAddress.Equals(sMACS))
                        {
                            ipFrom = IPAddress.Parse(mipair.IpAddress);
                            FLAG_Found = true;
                        }
                    }
                }

                //
                // Debugging
                //
                if (FLAG_Found)
                {
                    Console.WriteLine(DateTime.Now.ToString() + " ::: ARP list has " + (ipFrom != null ? ipFrom.ToString() : null));
                }
            }

            return FLAG_Found;
        }



        public struct MacIpPair
        {
            public string MacAddress;
            public string IpAddress;

            public override string ToString()
            {
                return string.Format("[{0}]   {1}", IpAddress, MacAddress);
            }
        }

        /// <summary>
        /// Runs the system "arp -a" command and reads all its output before parsing. Each address
        /// followed by a MAC becomes a pair. The MAC is upper-cased to match the dictionary format.
        /// </summary>
        public static void GetAllMacAddressesAndIppairs(List<MacIpPair> mip, bool ClearFirst)
        {
            if (ClearFirst)
            {
                mip.Clear();
            }

            var pProcess = new System.Diagnostics.Process();
            pProcess.StartInfo.FileName = "arp";
            pProcess.StartInfo.Arguments = "-a ";
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;
            pProcess.StartInfo.CreateNoWindow = true; //not diplay a windows
            pProcess.Start();
            string output = pProcess.StandardOutput.ReadToEnd(); //The output result

            // The ip group takes four 1–3 digit groups with optional dots. The mac group takes six
            // hex pairs, each optionally followed by a dash, case-insensitively.
            string r = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";

            foreach (Match m in Regex.Matches(output, r, RegexOptions.IgnoreCase))
            {
                mip.Add(new MacIpPair
                {
                    MacAddress = m.Groups["mac"].Value.ToUpper(),
                    IpAddress = m.Groups["ip"].Value
                });
            }
        }

        /// <summary>
        /// A one-slot mailbox between SendMagicPacket (on any thread) and the loop. The writer sets
        /// the IP and MAC before the flag; the loop copies both and then clears the flag.
        /// </summary>
        static bool FLAG_SendMagic = false;
        static IPAddress MAILBOX_SendMagicIP = IPAddress.Any;
        static byte[] MAILBOX_SendMagicMAC = new byte[0];

        /// <summary>
        /// Returns false and queues nothing while an earlier request is still waiting, so the
        /// caller must retry. The MAC array reference is stored as given, and MagicPacket.Build
        /// later reads its first 6 bytes.
        /// </summary>
        public static bool SendMagicPacket(IPAddress ip, byte[] pui8MACAddr)
        {
            bool flagAccepted = false;
            if (!FLAG_SendMagic)
            {
                MAILBOX_SendMagicIP = ip;
                MAILBOX_SendMagicMAC = pui8MACAddr;
                FLAG_SendMagic = true;

                flagAccepted = true;
            }
            return flagAccepted;
        }

        static Dictionary<IPAddress, String> dictMACIP = new Dictionary<IPAddress, string>();
        static List<MacIpPair> aryMACIPs = new List<MacIpPair>();

        static object oLockFirmwareBytes = new object();
        static FirmwareInfo oFirmware = null;

        /// <summary>
        /// Reloads the firmware from EmulatorBinLocation under the lock. A null result raises an
        /// error event. FirmwareRefreshed fires whether or not the load succeeded. Transfers
        /// already running keep the bytes they read.
        /// </summary>
        public static void RefreshFirmwareFile()
        {
            lock (oLockFirmwareBytes)
            {
                var strUse = EmulatorBinLocation;
                oFirmware = Firmware.GetInfoForFirmware(strUse);
                if (oFirmware == null)
                {
                    TriggerErrorMessage(new IPEndPoint(LocalIP, 0), "RefreshFirmwareFile(" + strUse + ")", null, null);
                }
                TriggerFirmwareRefreshed();
            }
        }


        static void RefreshARPTable()
        {
            //
            // Build ARP Table
            //
            lock (aryMACIPs)
            {
                GetAllMacAddressesAndIppairs(aryMACIPs, true);
            }
        }

        /// <summary>
        /// Hands out a copy made with MakeACopy(false) rather than the shared object. Returns null
        /// when no firmware is loaded.
        /// </summary>
        public static FirmwareInfo GetFirmwareInfo()
        {
            var oRet = oFirmware;
            if (oRet != null)
            {
                oRet = oRet.MakeACopy(false);
            }
            return oRet;
        }

    }
}
