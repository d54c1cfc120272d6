using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NorvoRo.Loadbank.Extracted
{
    /// <summary>
    /// Base of a device connection: one TCP socket to _ipaddress:_port, one worker thread running
    /// ThreadWorker until StopThread, and a queue of messages the worker sends. Same thread
    /// pattern as EmuUpdateServer, per instance.
    /// </summary>
    public abstract class aTCPThread
    {
        protected IPAddress _ipaddress = IPAddress.None;
        protected ushort _port = 0;

        public IPAddress TheIPAddress { get { return _ipaddress; } }
        public string IPAddressString { get { return (_ipaddress != null) ? _ipaddress.ToString() : ""; } }

        /// <summary>
        /// Never null: starts as an unconnected socket and is replaced on each ConnectSocket.
        /// </summary>
        protected Socket _sockASYNC = Communication.CreateSocket(-1, false);

        protected int _Default_ConnectTimeout = 1500;
        /// <summary>
        /// -1 keeps the socket default (see Communication.CreateSocket).
        /// </summary>
        protected int _ReceiveTimeout = -1;

        /// <summary>
        /// Events are posted to this context; null fires them on the worker thread.
        /// </summary>
        protected SynchronizationContext UIContext = null;
        public bool OkToFireEvents = true;
        public DateTime LastPollTime { get; protected set; } = DateTime.MinValue;

        protected Thread myT = null;
        protected volatile bool ThreadKeepGoing = true;
        protected TimeSpan tsLoopSleep = new TimeSpan(0, 0, 0, 0, 10);
        /// <summary>
        /// Longer than one blocked message read (1.25 s header + 0.25 s body) so a clean stop is
        /// not cut short.
        /// </summary>
        protected TimeSpan tsThreadStop = new TimeSpan(0, 0, 0, 2, 0);
        protected AutoResetEvent mARE = new AutoResetEvent(false);
        public bool doneWithSetup { get; protected set; } = false;

        protected Queue<byte[]> theQ = new Queue<byte[]>();

        public bool SocketConnected { get { return _sockASYNC.Connected; } }

        protected abstract void ThreadWorker(object arg);

        /// <summary>
        /// Starts only when no worker thread exists, so a second call while running does nothing.
        /// </summary>
        protected void StartThread(object args)
        {
            if (myT == null)
            {
                ThreadKeepGoing = true;
                myT = new Thread(new ParameterizedThreadStart(ThreadWorker));
                myT.IsBackground = true;
                myT.Start(args);
            }
        }

        /// <summary>
        /// Ends the worker loop and waits for it; a worker still alive after tsThreadStop is
        /// aborted and its socket closed.
        /// </summary>
        public void StopThread()
        {
            ThreadKeepGoing = false;

            if (myT != null)
            {
                mARE.Set();

                if (!myT.Join(tsThreadStop) && myT.IsAlive)
                {
                    myT.Abort();
                    DisconnectSocket();
                }

                if (!myT.IsAlive)
                {
                    myT = null;
                }
            }
        }

        /// <summary>
        /// Closes the old socket and connects a new one; true when connected.
        /// </summary>
        protected bool ConnectSocket()
        {
            DisconnectSocket();

            Socket s = Communication.CreateSocket(_ReceiveTimeout, true);
            int SocketErrorCode = Communication.TimeoutConnectWithErrorCode(s, _ipaddress, _port, _Default_ConnectTimeout);
            // A refused connect is closed: under Mono a later read on it would mark it connected.
            if (SocketErrorCode != 0) { s.Close(); }
            _sockASYNC = s;

            return _sockASYNC.Connected;
        }

        protected void DisconnectSocket()
        {
            DisconnectSocket(_sockASYNC, _ipaddress);
        }

        public static void DisconnectSocket(Socket s, IPAddress ip)
        {
            if (s != null)
            {
                try
                {
                    if (s.Connected) { s.Shutdown(SocketShutdown.Both); }
                }
                catch (SocketException se)
                {
                    ConsoleWriteLine(ip, "DisconnectSocket() => " + se.SocketErrorCode.ToString());
                }
                catch (ObjectDisposedException)
                {
                }
                s.Close();
            }
        }

        /// <summary>
        /// A second connection to the same device, for calls that must not share the worker's
        /// socket. Never null; check Connected. The caller closes it.
        /// </summary>
        public Socket GiveMeAnotherSocket(bool useKeepAlives)
        {
            Socket s = Communication.CreateSocket(_ReceiveTimeout, useKeepAlives);
            int SocketErrorCode = Communication.TimeoutConnectWithErrorCode(s, _ipaddress, _port, _Default_ConnectTimeout);
            if (SocketErrorCode != 0)
            {
                ConsoleWriteLine(_ipaddress, "GiveMeAnotherSocket() => " + SocketErrorCode.ToString());
            }
            return s;
        }

        public void EnQueue(byte[] msg)
        {
            lock (theQ)
            {
                theQ.Enqueue(msg);
            }
        }

        /// <summary>
        /// Returns an empty array when the queue is empty.
        /// </summary>
        public byte[] DeQueue()
        {
            lock (theQ)
            {
                return (theQ.Count > 0) ? theQ.Dequeue() : new byte[0];
            }
        }

        /// <summary>
        /// Writes a stamped line for this device to the console; important lines also go to Trace.
        /// </summary>
        public static void ConsoleWriteLine(IPAddress ip, string msg, bool important = false)
        {
            string line = DateTime.Now.ToString() + " ::: [" + ip + "] " + msg;
            Console.WriteLine(line);
            if (important) { Trace.WriteLine(line); }
        }
    }
}
