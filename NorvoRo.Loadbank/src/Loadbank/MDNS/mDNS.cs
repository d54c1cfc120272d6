using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace NorvoRo.Loadbank.MDNS
{
    #region  Some Little Support Classes

    /// <summary>
    /// One responder found by DoServiceBit; IP comes from the reply's source address, while Port
    /// and aryTXT keep their defaults unless a matching SRV or TXT record arrives.
    /// </summary>
    public class LittleServiceBit
    {
        public string strServiceMatch = "";
        public IPAddress IP = IPAddress.Any;
        public ushort Port = 0;
        public List<string> aryTXT = new List<string>();
        public string strDeviceSN = "";

        public LittleServiceBit(string strService)
        {
            strServiceMatch = strService;
        }
        public override string ToString()
        {
            return string.Format("[{0}]  {1}:{2}", strServiceMatch, IP, Port);
        }
    }

    public class ReadWriteResponse
    {
        public IPAddress WhoFrom = IPAddress.None;
        public DNSMessage Message = null;
    }

    /// <summary>
    /// Timing for WriteRead; with the defaults the query is sent twice 10 ms apart and the wait for
    /// a first reply lasts at most 25 pauses of 10 ms, about 250 ms.
    /// </summary>
    public class TransportOptions
    {
        public bool PreFlushSocket = true;
        public bool DoubleSend = true;
        public int msSleepAfterMessage = 10;

        public int MaxWaitLoops = 25;
        public int msSleepWait = 10;
    }
    #endregion

    /// <summary>
    /// Static helpers for the mDNS code; DNSMessage and DNSQuestion derive from it so they can call
    /// BUI16 and ParseL directly.
    /// </summary>
    public abstract class aMDNSbase
    {
        public static IPAddress mDNS_IP = IPAddress.Parse("224.0.0.251");
        public static ushort mDNS_PORT = 5353;

        /// <summary>
        /// Binds to an OS-chosen port (0) on localIP rather than to 5353, enables broadcast and
        /// address reuse, then joins the multicast group.
        /// </summary>
        public static Socket CreateSocket(IPAddress localIP)
        {
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);


            IPEndPoint localEndPoint = new IPEndPoint(localIP, 0);

            MulticastOption mcoption = new MulticastOption(mDNS_IP, localEndPoint.Address);
            sock.EnableBroadcast = true;
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sock.Bind(localEndPoint);

            // Must follow Bind, because JoinGroup reads the interface address from LocalEndPoint,
            // which is only set once the socket is bound.
            JoinGroup(sock);

            return sock;
        }
        /// <summary>
        /// Drops the group membership before closing; a null socket is ignored.
        /// </summary>
        public static void CloseSocket(Socket s)
        {
            if (s != null)
            {
                LeaveGroup(s);
                s.Close();
                s.Dispose();
            }

        }
        protected static void JoinGroup(Socket s)
        {
            if (s != null)
            {
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(mDNS_IP, (s.LocalEndPoint as IPEndPoint).Address));
            }
        }
        protected static void LeaveGroup(Socket s)
        {
            if (s != null)
            {
                MulticastOption mcoption = new MulticastOption(mDNS_IP, (s.LocalEndPoint as IPEndPoint).Address);
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcoption);
            }
        }


        /// <summary>
        /// Each entry must already be an encoded question (name labels plus type and class).
        /// Transaction ID and flags stay zero, which makes this a plain query.
        /// </summary>
        public static byte[] CreateMDNSQuery(List<byte[]> aryQueryQuestions)
        {
            List<byte> l = new List<byte>();
            int iQuestionCount = aryQueryQuestions.Count;
            l.AddRange(new byte[2]);//Transaction ID
            l.AddRange(new byte[2]);//Config
            // Only the low byte of the big-endian count is written, so the list must hold fewer
            // than 256 questions; one question gives header bytes 00 00 00 00 00 01 00 00 00 00 00
            // 00.
            l.AddRange(new byte[] { 0, (byte)iQuestionCount });      //Question Count
            l.AddRange(new byte[2]);//Answer Count (0
            l.AddRange(new byte[2]);//Auth RR Count
            l.AddRange(new byte[2]);//Additional RR Count
            foreach (byte[] d in aryQueryQuestions)
            {
                l.AddRange(d);
            }
            return l.ToArray();
        }
        /// <summary>
        /// For "dev.local" this yields 03 'd' 'e' 'v' 05 'l' 'o' 'c' 'a' 'l' 00, followed by type 1
        /// (A) and class 1 (IN).
        /// </summary>
        public static byte[] CreateAForNameQuery(string name)
        {
            List<byte> l = new List<byte>();
            l.AddRange(ConvToLabels(name));
            l.AddRange(new byte[] { 0, 0x01, 0, 0x01 });
            return l.ToArray();
        }
        /// <summary>
        /// Same layout as the A query but with type 0x0C (PTR), the record type that lists the
        /// instances of a service name.
        /// </summary>
        public static byte[] CreatePTRForServiceNameQuery(string SNAME)
        {
            List<byte> l = new List<byte>();
            l.AddRange(ConvToLabels(SNAME));
            l.AddRange(new byte[] { 0, 0x0c, 0, 0x01 });
            return l.ToArray();
        }
        

        public static byte[] CreatePTRForIPQuery(IPAddress ipa)
        {
            string strPTR = ipa?.ToString() ?? "";
            List<string> aryIPQuestionLabels = new List<string>();
            aryIPQuestionLabels.Add("arpa");
            aryIPQuestionLabels.Add("in-addr");
            string[] aryPTBits = strPTR.Split(new char[] { '.' });
            foreach (string s in aryPTBits)
            {
                aryIPQuestionLabels.Add(s);
            }
            aryIPQuestionLabels.Reverse();
            List<byte> l = new List<byte>();
            l.AddRange(ConvToLabels(aryIPQuestionLabels));
            l.AddRange(new byte[] { 0, 0x0c, 0, 0x01 });

            return l.ToArray();
        }
        public static byte[] ConvToLabels(string str)
        {
            string[] aryParts = str.Split(new char[] { '.' });
            return ConvToLabels(aryParts.ToList());
        }
        /// <summary>
        /// Writes each label as a one-byte length followed by its ASCII bytes, and ends the name
        /// with a zero-length root label.
        /// </summary>
        public static byte[] ConvToLabels(List<string> aryParts)
        {
            List<byte> l = new List<byte>();
            foreach (string s in aryParts)
            {
                byte len = (byte)s.Length;
                l.Add(len);
                l.AddRange(System.Text.Encoding.ASCII.GetBytes(s));
            }
            l.Add(0x00);
            return l.ToArray();
        }

        /// <summary>
        /// Big-endian read: bytes 0x12 0x34 give 0x1234 (4660). The caller must make sure idx+1 is
        /// inside buff.
        /// </summary>
        public static UInt16 BUI16(byte[] buff, int idx)
        {
            int i = (int)buff[idx];
            int o = (int)buff[idx + 1];
            return (UInt16)((i << 8) + o);
        }
        /// <summary>
        /// Big-endian read of four bytes, most significant first.
        /// </summary>
        public static UInt32 BUI32(byte[] buff, int idx)
        {
            int i = (int)buff[idx];
            int o = (int)buff[idx + 1];
            int p1 = (int)buff[idx + 2];
            int p2 = (int)buff[idx + 3];
            return (UInt32)((i << 24) + (o << 16) + (p1 << 8) + p2);
        }

        public static string[] ParseL(byte[] buff, ref int idx, int? MaxLength = null)
        {
            return ParseL2(0, "B", buff, ref idx, MaxLength);
        }
        /// <summary>
        /// recursionCount counts pointer hops; once it passes 50 the parse ends and idx moves to
        /// MaxLength, or to the buffer end, so the caller's later reads stop as well.
        /// </summary>
        private static string[] ParseL2(int recursionCount, string strN, byte[] buff, ref int idx, int? MaxLength = null)
        {
            if (recursionCount > 50)
            {
                idx = MaxLength.HasValue ? MaxLength.Value : buff.Length;
                return new string[0];
            }


            int or_idx = idx;


            List<string> aryLabels = new List<string>();
            int i = (int)buff[idx];
            idx = idx + 1;

            // A first byte above 99 is taken as a compression pointer, and the low 14 bits of the
            // two bytes give the target offset; e.g. C0 0C points to offset 12, just past the
            // header.
            if (i > 99)
            {
                int pointer_idx = ((((int)aMDNSbase.BUI16(buff, (idx - 1))) & 0x3fff));
                // idx now sits after both pointer bytes, and the target name is read with a
                // separate index so the caller's position does not move to it.
                idx = idx + 1;
                int trash_idx = pointer_idx;
                recursionCount++;
                string[] s2 = ParseL2(recursionCount, "F", buff, ref trash_idx, MaxLength);
                aryLabels.AddRange(s2);
                // A pointer always ends the name, so no labels are read after it.
                i = 0;
            }

            while (i != 0)
            {
                string str = System.Text.Encoding.ASCII.GetString(buff, idx, i);
                idx = idx + i;
                // Stops reading further lengths once idx reaches MaxLength bytes beyond the name's
                // starting offset; the label read in this step is still kept.
                if ((MaxLength.HasValue) && (idx >= (MaxLength.Value + or_idx)))
                {
                    i = 0;
                }
                else
                {
                    i = (int)buff[idx];
                    idx = idx + 1;
                }
                aryLabels.Add(str);

                // A pointer after one or more plain labels supplies the rest of the name, e.g.
                // "myhost" followed by a pointer to "local".
                if (i > 99)
                {
                    int pointer_idx = ((((int)aMDNSbase.BUI16(buff, (idx - 1))) & 0x3fff));
                    idx = idx + 1;
                    int trash_idx = pointer_idx;
                    recursionCount++;
                    string[] s2 = ParseL2(recursionCount, "I", buff, ref trash_idx, MaxLength);
                    aryLabels.AddRange(s2);
                    i = 0;
                }
            }
            return aryLabels.ToArray();
        }

        /// <summary>
        /// Uses only records whose name ends with the service string: SRV sets the port and TXT
        /// strings are appended, while other record types are ignored.
        /// </summary>
        private static void FillFromAnswer(LittleServiceBit lsb, DNSAnswer ans)
        {
            bool bMatch = ans.strDomain.EndsWith(lsb.strServiceMatch);
            if (bMatch)
            {
                if (ans.RecordType == DnsRecordTypes.DNS_TYPE_SRV)
                {
                    lsb.Port = ans.recSRV.Port;
                }
                if (ans.RecordType == DnsRecordTypes.DNS_TYPE_TXT)
                {
                    foreach (string s in ans.recTXT.aryLabels)
                    {
                        lsb.aryTXT.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one entry per datagram read after the wait; a null socket yields an empty array.
        /// </summary>
        private static ReadWriteResponse[] WriteRead(Socket s, byte[] aryPayload, TransportOptions o)
        {
            List<ReadWriteResponse> aryRETVAL = new List<ReadWriteResponse>();

            IPEndPoint mDNSEndPoint = new IPEndPoint(mDNS_IP, mDNS_PORT);
            if (s != null)
            {
                // Drains datagrams already queued so that stale packets are not taken for answers
                // to this query.
                if (o.PreFlushSocket)
                {
                    byte[] Junk = new byte[65535];
                    while (s.Available > 0)
                    {
                        s.Receive(Junk);
                    }
                }

                int bytesSent = s.SendTo(aryPayload, mDNSEndPoint);
                if (o.DoubleSend)
                {
                    Thread.Sleep(o.msSleepAfterMessage);
                    int bs2 = s.SendTo(aryPayload, mDNSEndPoint);
                }
                // Polls until data is queued or MaxWaitLoops pauses have passed; if nothing
                // arrives, the method simply returns no entries.
                for (int i = 0; i < o.MaxWaitLoops; i++)
                {
                    Thread.Sleep(o.msSleepWait);
                    if (s.Available > 0)
                        break;
                }
                // Reads until nothing is queued; the pause after each datagram gives later replies
                // time to land before Available is checked again.
                while (s.Available > 0)
                {
                    EndPoint ep = new IPEndPoint(IPAddress.Any, 0);

                    // Sized for the largest possible UDP datagram.
                    byte[] buffRX = new byte[65535];
                    int lenRX = s.ReceiveFrom(buffRX, ref ep);

                    IPEndPoint epWhoFrom = ep as IPEndPoint;

                    DNSMessage aMESSAGE = new DNSMessage();
                    // DNSMessage.Parse catches its own exceptions, so a malformed datagram usually
                    // still comes back as a partly filled message.
                    try
                    {
                        aMESSAGE.Parse(buffRX, lenRX);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        continue;
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }

                    ReadWriteResponse rwr = new ReadWriteResponse() { WhoFrom = epWhoFrom.Address, Message = aMESSAGE };

                    aryRETVAL.Add(rwr);

                    Thread.Sleep(o.msSleepAfterMessage);
                }

            }


            return aryRETVAL.ToArray();
        }

        /// <summary>
        /// A null o falls back to default TransportOptions. One PTR question for strService is
        /// sent, and the answer and additional sections of each reply are merged; the authority
        /// section is not read.
        /// </summary>
        public static LittleServiceBit[] DoServiceBit(Socket s, string strService, TransportOptions o = null)
        {
            List<LittleServiceBit> aryRETVAL = new List<LittleServiceBit>();
            if(o == null)
            {
                o = new TransportOptions();
            }

            byte[] Req1 = CreatePTRForServiceNameQuery(strService);
            List<byte[]> aryTheQuestions = new List<byte[]>();
            aryTheQuestions.Add(Req1);
            byte[] aryCommand = CreateMDNSQuery(aryTheQuestions);
            ReadWriteResponse[] arryResponses = WriteRead(s, aryCommand, o);


            foreach (ReadWriteResponse rwr in arryResponses)
            {
                LittleServiceBit lsb = new LittleServiceBit(strService);
                lsb.IP = rwr.WhoFrom;
                DNSMessage aMESSAGE = rwr.Message;
                foreach (DNSAnswer ans in aMESSAGE.Answers)
                {
                    FillFromAnswer(lsb, ans);
                }
                foreach (DNSAnswer ans in aMESSAGE.AdditionalAnswers)
                {
                    FillFromAnswer(lsb, ans);
                }
                // Deduplicates by sender address: the first reply from an IP is kept, and later
                // replies from the same IP are only logged, even if they carry other records.
                bool bIsNew = true;
                foreach (LittleServiceBit bit in aryRETVAL)
                {
                    if (bit.IP.Equals(lsb.IP))
                    {
                        bIsNew = false;
                        break;
                    }
                }
                // A TXT string that starts with "SerialNumber=" in any letter case sets
                // strDeviceSN to the trimmed text between the first and second '='; "serialnumber=
                // AB12 " gives "AB12".
                foreach (string strt in lsb.aryTXT)
                {
                    string[] aryKeyValue = strt.Split(new char[] { '=' });
                    if (strt.StartsWith("SerialNumber=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        lsb.strDeviceSN = aryKeyValue[1].Trim();
                    }
                }

                if (bIsNew)
                {
                    aryRETVAL.Add(lsb);
                }
                else
                {
                    Console.WriteLine(DateTime.Now.ToString() + " ::: ***\t\tAlready have: " + lsb.IP?.ToString());
                }
            }
            return aryRETVAL.ToArray();
        }

    }
}
