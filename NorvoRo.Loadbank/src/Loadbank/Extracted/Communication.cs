/*
 * Static helpers for blocking TCP sockets: creating a socket with timeout, keep-alive and no-delay
 * options, connecting within a time limit, sending or reading an exact byte count against a
 * deadline, draining unread input, and classifying a socket's connection state. The send and read
 * helpers catch socket errors and report them through the returned count (or -1 for sends) and
 * console messages instead of throwing. Thread aborts are the exception and are rethrown.
 * ReadExact overwrites the socket's ReceiveTimeout before each receive and puts the original back
 * afterward if still connected. ConnectedState combines a private Socket property read by
 * reflection with Poll to tell the states apart.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace NorvoRo.Loadbank.Extracted
{
    public static class Communication
    {
        public static void ClearSocket(Socket sock)
        {

            // Drains at most 1000 receives of up to 256 bytes each, so at most 256000 buffered
            // bytes.
            ClearSocket(sock, 1000);
        }
        public static void ClearSocket(Socket sock, int maxTimes)
        {
            if (sock != null)
            {
                int cleared = 0;
                byte[] toclear = new byte[256];

                // Stops when the socket disconnects, when nothing is buffered, or after maxTimes
                // receives, so a peer that keeps sending cannot hold this loop forever; the
                // received bytes are discarded.
                while (sock.Connected && sock.Available > 0 && cleared < maxTimes)
                {
                    sock.Receive(toclear);
                    cleared++;
                }
            }
        }

        public static bool TimeoutConnect(Socket socket, IPAddress sIP, int iPort, int miliWait)
        {
            bool bSuccess = false;

            IAsyncResult iar = socket.BeginConnect(sIP, iPort, null, null);
            // A non-positive miliWait skips the wait entirely, and the result is just Connected at
            // that moment, without EndConnect being called.
            if (miliWait > 0)
            {
                bool bResult = iar.AsyncWaitHandle.WaitOne(miliWait, true);
                if (!bResult)
                {
                    // Closing on timeout abandons the pending connect and disposes the socket, so
                    // another attempt needs a new socket.
                    socket.Close();
                }
            }

            // Connected is read directly since EndConnect is not called; a connect that completed
            // with an error leaves it false.
            bSuccess = socket.Connected;

            return bSuccess;
        }

        public static int TimeoutConnectWithErrorCode(Socket socket, IPAddress sIP, int iPort, int WaitMS)
        {
            // 0 means connected; otherwise a Winsock error code, either 10060 for a timeout or the
            // code of a SocketException raised by BeginConnect or EndConnect.
            int Status = 0;

            try
            {
                IAsyncResult iar = socket.BeginConnect(sIP, iPort, null, null);
                bool result = iar.AsyncWaitHandle.WaitOne(WaitMS, true);

                if (result)
                {
                    // EndConnect raises any connect failure as a SocketException, which the catch
                    // turns into its error code.
                    socket.EndConnect(iar);
                }
                else
                {
                    // 10060 - WSAETIMEDOUT
                    Status = 10060;
                    socket.Close();
                }
            }
            catch (SocketException se)
            {
                Status = se.ErrorCode;
            }

            return Status;
        }

        /// <summary>
        /// Returns the number of bytes sent, which is less than ToSend.Length when a send returns
        /// nothing, the socket drops or the deadline passes, and 0 for a null or disconnected
        /// socket; -1 means a socket, IO or disposed-object exception.
        /// </summary>
        public static int SendExact(Socket sock, byte[] ToSend, TimeSpan timeout)
        {
            int sent = 0;

            try
            {
                if (sock != null && sock.Connected)
                {
                    // The deadline is checked only after each successful send, so a single
                    // blocking Send can run past it.
                    DateTime start = DateTime.Now;

                    while (sent < ToSend.Length)
                    {
                        int justSent = 0;

                        if (sock.Connected)
                            justSent = sock.Send(ToSend, sent, (ToSend.Length - sent), SocketFlags.None);

                        // A send of 0 bytes, or no send because the socket dropped, ends the loop
                        // with the partial count.
                        if (justSent <= 0)
                            break;
                        else
                        {
                            sent += justSent;

                            if (DateTime.Now >= start + timeout)
                                break;
                            else if (!sock.Connected)
                                break;
                        }
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                // Rethrown so the abort is not absorbed by the handlers below that return -1.
                throw tae;
            }
            catch (SocketException se)
            {
                Console.WriteLine("SendExact() => SocketExcption: {0}", se);
                return -1;
            }
            catch (System.IO.IOException ioe)
            {
                Console.WriteLine("SendExact() => IOException: {0}", ioe);
                return -1;
            }
            catch (ObjectDisposedException ode)
            {
                Console.WriteLine("SendExact() => ObjectDisposedException: {0}", ode);
                return -1;
            }

            return sent;
        }

        /// <summary>
        /// Returns the buffer filled by ReadExact and drops its byte count; a short read leaves
        /// trailing zero bytes in the array.
        /// </summary>
        public static byte[] __ReadExact(Socket sock, int NeededBytes, TimeSpan timeout)
        {
            byte[] toRet = new byte[0];

            ReadExact(sock, NeededBytes, timeout, out toRet);

            return toRet;
        }

        /// <summary>
        /// Reads the specified amount of data from a socket
        /// </summary>
        public static int ReadExact(Socket sock, int NeededBytes, TimeSpan timeout, out byte[] data)
        {
            int readAmt = 0;

            // Requests at or above 65535 bytes are only logged together with the bytes currently
            // available; the read still proceeds at full size.
            int MAX_READ_SIZE = ((1024 * 64) - 1);
            // Warning threshold in milliseconds for the whole call: 30, raised to 80 when the
            // timeout exceeds 2 seconds and by 200 more for the temperature device's port, e.g.
            // 280 for a 5-second read from it.
            double DURATION_WARNING = 30;

            EndPoint remoteIP = null;

            if (timeout.TotalSeconds > 2.0)
                DURATION_WARNING += 50;

            data = new byte[0];

            DateTime start = DateTime.Now;
            int ReceiveTimeout = 0;

            // Remaining time budget in ms, set as ReceiveTimeout before every Receive so each
            // blocking call waits only for what is left; e.g. a 1500 ms timeout with a first
            // receive taking 400 ms leaves 1100 ms for the next.
            int leftTimeout = (int)Math.Ceiling(timeout.TotalMilliseconds);

            TimeSpan elapsed = TimeSpan.MinValue;

            // Negative counts clamp to zero, giving an empty buffer and no receive.
            if (NeededBytes < 0)
                NeededBytes = 0;

            if (NeededBytes >= MAX_READ_SIZE)
            {
                int live = sock.Available;
                Console.WriteLine("{0} ::: ReadExact() NeededBytes too large! {1} >= {2} (Have: {3} bytes)", DateTime.Now, NeededBytes, MAX_READ_SIZE, live);
            }

            try
            {
                // Read inside the try: a socket that never connected (or was closed by a failed
                // connect) throws here, and the read then reports 0 bytes.
                ReceiveTimeout = sock.ReceiveTimeout;
                remoteIP = sock.RemoteEndPoint;
                if ((remoteIP as IPEndPoint)?.Port == TemperatureDevice.API.TemperatureDevice_Eth_Port)
                    DURATION_WARNING += 200;

                data = new byte[NeededBytes];

                int offset = 0;
                DateTime StartTime = DateTime.Now;

                while (offset < data.Length)
                {
                    sock.ReceiveTimeout = leftTimeout;

                    DateTime TmpStart = DateTime.Now;

                    // A receive that waits past ReceiveTimeout throws a SocketException with code
                    // 10060, which ends the read with the bytes gathered so far.
                    int JustRead = sock.Receive(data, offset, (data.Length - offset), SocketFlags.None); 

                    // 0 bytes means the peer closed the connection.
                    if (JustRead <= 0)
                    {
                        break;
                    }

                    offset += JustRead;
                    // readAmt tracks offset so the count survives an exception thrown by a later
                    // receive.
                    readAmt = offset;

                    DateTime TmpEnd = DateTime.Now;

                    TimeSpan Duration = TmpEnd - TmpStart;

                    elapsed = DateTime.Now - StartTime;

                    // Two deadline checks: total time since the loop started, and the shrinking
                    // per-receive budget; either one ends the loop even with bytes still missing.
                    if (elapsed >= timeout)
                        break;

                    leftTimeout -= (int)Math.Ceiling(Duration.TotalMilliseconds);

                    if (leftTimeout < 1)
                        break;
                }
            }
            catch (SocketException SErr)
            {
                bool connected = sock.Connected;

                // 10060 is the timeout code and is treated as an expected short read without
                // logging; other socket errors are printed.
                if (SErr.ErrorCode != 10060)
                {
                    Console.WriteLine("{0} ::: {1} ERROR: {2}", DateTime.Now, "ReadExact()", SErr);
                }
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception ee)
            {
                Console.WriteLine("{0} ::: {1} ERROR: {2}", DateTime.Now, "ReadExact()", ee);
            }

            // The ReceiveTimeout captured before the loop is put back only while the socket is
            // still connected.
            if (sock.Connected)
            {
                sock.ReceiveTimeout = ReceiveTimeout;
            }

            TimeSpan totalDuration = DateTime.Now - start;

            // Slow calls are logged with the total duration and remote endpoint; remoteIP stays
            // null if the exception came before it was read.
            if (totalDuration.TotalMilliseconds > DURATION_WARNING)
            {
                Console.WriteLine(DateTime.Now + " ::: ReadExact(): " + totalDuration + " => " + remoteIP);
            }

            return readAmt;
        }

        /// <summary>
        /// Reads the specified number of bytes from a socket that has been cleared to do so.
        /// </summary>
        /// <param name="sock">Socket</param>
        /// <param name="NeededBytes">Number of Bytes to Read</param>
        /// <param name="timeout">Timeout for attempting</param>
        /// <param name="are">Event that stops the read when signalled</param>
        /// <param name="data">Read bytes return value</param>
        /// <returns>Number of bytes read</returns>
        public static int _ReadExact_NoBlock(Socket sock, int NeededBytes, TimeSpan timeout, AutoResetEvent are, out byte[] data)
        {
            int readAmt = 0;
            int offset = 0;

            data = new byte[NeededBytes];

            // A null or disconnected socket returns 0 with a zeroed buffer of NeededBytes.
            if (sock != null && sock.Connected)
            {
                DateTime start = DateTime.Now;

                // Checks Available instead of blocking: buffered data is received up to the
                // remaining count, otherwise the loop waits 1 ms on the event, so a signal from
                // another thread cancels the read between receives.
                while (offset < NeededBytes)
                {
                    if (sock.Available > 0)
                    {
                        int JustRead = sock.Receive(data, offset, (data.Length - offset), SocketFlags.None);

                        offset += JustRead;
                    }
                    else
                    {
                        bool kill = are.WaitOne(new TimeSpan(0, 0, 0, 0, 1));

                        if (kill)
                        {
                            break;
                        }
                    }

                    // The timeout is checked every iteration, so the total wait is bounded by
                    // about the timeout plus one receive or one 1 ms wait.
                    if (DateTime.Now >= start + timeout)
                        break;
                }
            }

            readAmt = offset;

            return readAmt;
        }

        /// <summary>
        /// Passing -1 keeps the default ReceiveTimeout; keep-alives, when requested, start after
        /// 1000 ms idle and repeat every 2000 ms.
        /// </summary>
        public static Socket CreateSocket(int ReceiveTimeout, bool useKeepAlives)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            if (ReceiveTimeout != -1)
            {
                int PrevTimeout = socket.ReceiveTimeout;
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, ReceiveTimeout);
            }

            if (useKeepAlives)
            {
                int bResult = SetKeepAlives(socket, true, 1000, 2000);
            }

            // Linger off, Nagle's algorithm off through NoDelay so small writes go out
            // immediately, socket debug option on, and address sharing allowed.
            socket.LingerState = new LingerOption(false, 0);
            socket.NoDelay = true;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, 1);
            socket.ExclusiveAddressUse = false;

            return socket;
        }

        /// <summary>
        /// Three 32-bit values in this order form the keep-alive settings block that IOControl
        /// expects; they marshal to 12 bytes in declaration order.
        /// </summary>
        private struct tcp_keepalive
        {
            public uint onoff;
            public uint keepalivetime;
            public uint keepaliveinterval;
        }

        /// <summary>
        /// Turns on SO_KEEPALIVE, then hands the marshalled timing struct to IOControl; returns the
        /// byte count IOControl reports.
        /// </summary>
        public static int SetKeepAlives(Socket s, bool UseKeepAliaves, uint msIdleTimeBeforeFirstKeepAlive, uint msIntervalTimeBetweenKeepAlives)
        {
            tcp_keepalive kaSettings = new tcp_keepalive();
            kaSettings.onoff = Convert.ToUInt32(UseKeepAliaves);         //Turn keep-alive on
            kaSettings.keepalivetime = msIdleTimeBeforeFirstKeepAlive;         //Amount in ms of idle time before first keep-alive is sent
            kaSettings.keepaliveinterval = msIntervalTimeBetweenKeepAlives;    //Time in ms between keep-alive packets

            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            byte[] keepAlive = ByteManip.GetBytesFromStructure(kaSettings);

            return s.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
        }

        /// <summary>
        /// This is useless in winsock: Uses poll() to check if a connection is alive on the other side. (should be used for *nix)
        ///
        /// If Poll returns true following some event and the device is still connected, 
        /// Receive should return -1 in this case, so you can procede 
        /// to chech if the connect was dropped if the expected message was never receive
        /// </summary>
        [Obsolete("This doesn't buy you anything in winsock(only for *nix?) and it adds a DELAY to processing")]
        public static bool isConnected(Socket s)
        {
            bool connected = true;

            // Poll waits up to 1000 microseconds; readable with nothing buffered means the peer
            // has closed, so that case counts as disconnected.
            bool part1 = s.Poll(1000, SelectMode.SelectRead);
            bool part2 = (s.Available == 0);

            if (part1 && part2)
                connected = false;

            return connected;
        }

        public static bool SocketIsDisposed(Socket s)
        {
            // Reads the non-public CleanedUp property, which reports whether the socket was
            // disposed; if the property is not found the call throws, which ConnectedState reports
            // as Error.
            var CleanedUp = typeof(Socket).GetProperty("CleanedUp", bfPrivateInstanceProperty);
            
            return (bool)CleanedUp.GetValue(s, null);
        }

        private static System.Reflection.BindingFlags bfPrivateInstanceProperty = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty;
        private static System.Reflection.BindingFlags bfPrivateInstanceField = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField;
        
        private static bool Socket_IsDisconnected(Socket s)
        {
            bool m_IsDisconnected = false;
            // Returns false when the private field is not found instead of throwing.
            var m_IsDisconnectedInfo = typeof(Socket).GetField("m_IsDisconnected", bfPrivateInstanceField);

            if (m_IsDisconnectedInfo != null)
            {
                m_IsDisconnected = (bool)m_IsDisconnectedInfo.GetValue(s);
            }

            return m_IsDisconnected;
        }

        private static bool Socket_IsConnected(Socket s)
        {
            bool m_IsConnected = false;
            var m_IsConnectedInfo = typeof(Socket).GetField("m_IsConnected", bfPrivateInstanceField);

            if (m_IsConnectedInfo != null)
            {
                m_IsConnected = (bool)m_IsConnectedInfo.GetValue(s);
            }

            return m_IsConnected;
        }

        /// <summary>
        /// A zero-byte non-blocking send either succeeds or fails with 10035 (would block) on a
        /// live connection; any other socket error counts as not connected, and the original
        /// blocking mode is restored in finally.
        /// </summary>
        private static bool sIsConnected(Socket client)
        {
            bool blockingState = client.Blocking;

            try
            {
                byte[] tmp = new byte[1];

                client.Blocking = false;
                client.Send(tmp, 0, 0);

                return true;
            }
            catch (SocketException e)
            {
                // 10035 == WSAEWOULDBLOCK
                if (e.NativeErrorCode.Equals(10035))
                {
                    return true;
                }
                else
                    return false;
            }
            finally
            {
                client.Blocking = blockingState;
            }
        }
        public enum SocketConnectedState
        {
            Undetermined = 0,
            Error = 1,
            Disconnected = 2,
            ConnectionsPending = 3,
            Connected = 4,
            Listening = 5
        }
        /// <summary>
        /// A null socket, a disposed socket that is not connected, or any exception while probing
        /// yields Error.
        /// </summary>
        public static SocketConnectedState ConnectedState(Socket s)
        {
            SocketConnectedState result = SocketConnectedState.Undetermined;

            if (s != null)
            {
                try
                {
                    bool disposed = SocketIsDisposed(s);

                    if (s.Connected)
                    {
                        // AcceptConnection nonzero means listening; a connected socket that
                        // reports listening leaves the result Undetermined.
                        bool listening = (int)s.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.AcceptConnection) != 0;
                        if (!listening)
                        {
                            // Readable with nothing buffered means the peer closed, giving
                            // Disconnected; anything else is Connected.
                            bool part1 = s.Poll(1000, SelectMode.SelectRead);
                            bool part2 = (s.Available == 0);

                            if (part1 && part2)
                                result = SocketConnectedState.Disconnected;
                            else
                                result = SocketConnectedState.Connected;
                        }
                    }
                    else if (disposed)
                    {
                        result = SocketConnectedState.Error;
                    }
                    else if ((int)s.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.AcceptConnection) != 0)
                    {
                         // On a listening socket, readable means an incoming connection is waiting
                         // to be accepted.
                         bool listening = s.Poll(1000, SelectMode.SelectRead);
                         result = SocketConnectedState.Listening;
                         if ( listening )
                             result = SocketConnectedState.ConnectionsPending;
                    }
                    else
                    {
                        result = SocketConnectedState.Disconnected;
                    }                    
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (Exception ee)
                {
                    bool hmm = ee.Message == "";
                    result = SocketConnectedState.Error;
                }
            }
            else
            {
                result = SocketConnectedState.Error;
            }

            return result;
        }
    }
}
