/*
 * Frames and exchanges socket messages using an 8-byte header, a 32-bit command then a 32-bit body
 * length in host byte order, followed by the body. Each instance keeps its own timeouts and lock
 * object. WriteReadMessage holds that lock across the send, the optional sleep and the read, so
 * another thread using the same instance cannot split a request from its reply. ReadMessage and
 * WriteDiscrete also take the lock on their own when UseLock is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace NorvoRo.Loadbank.Extracted
{
    public class MsgSys32
    {
        /// <summary>
        /// Guards socket traffic of this instance only; separate instances on one socket do not
        /// exclude each other.
        /// </summary>
        private Object LockObj = new Object();

        public TimeSpan WaitHeader
        {
            get { return tHeader; }
            set { tHeader = value; }
        }

        public TimeSpan WaitBody
        {
            get { return tPayload; }
            set { tPayload = value; }
        }

        private TimeSpan tHeader = new TimeSpan(0, 0, 0, 1, 250); // 1250 ms
        private TimeSpan tPayload = new TimeSpan(0, 0, 0, 0, 250); // 250 ms
        private TimeSpan tOut = new TimeSpan(0, 0, 0, 3, 0);    // 3 seconds

        public uint HeaderSize
        {
            get
            {
                return 8; // 4-byte CMD + 4-byte size
            }
        }

        public uint GetCommand(Byte[] header)
        {
            uint ret = 0;
            if (header.Length >= HeaderSize)
            {
                ret = BitConverter.ToUInt32(header, 0);
            }
            return ret;
        }

        private uint GetDataSize(Byte[] header)
        {
            uint ret = 0;
            if (header.Length >= HeaderSize)
            {
                ret = BitConverter.ToUInt32(header, 4);
            }
            return ret;
        }

        public Byte[] GetData(Byte[] msg)
        {
            byte[] retArray = new Byte[0];

            uint hdrSize = HeaderSize;
            if (msg.Length >= hdrSize)
            {
                int size = (int)(msg.Length - hdrSize);
                retArray = new Byte[size];

                Array.Copy(msg, hdrSize, retArray, 0, retArray.Length);
            }

            return retArray;
        }
        public Byte[] BuildMessage(UInt32 CMD, Byte[] data)
        {
            List<Byte> out_msg = new List<byte>();
            UInt32 out_size = (UInt32)data.Length;
            out_msg.AddRange(BitConverter.GetBytes(CMD));
            out_msg.AddRange(BitConverter.GetBytes(out_size));
            out_msg.AddRange(data);
            return out_msg.ToArray();
        }

        /// <summary>
        /// Calls the inner methods with UseLock false because this method already holds LockObj for
        /// the whole exchange.
        /// </summary>
        public Byte[] WriteReadMessage(Socket s, UInt32 outCMD, Byte[] outData, int msSleepTime = 0)
        {
            Byte[] out_msg = BuildMessage(outCMD, outData);
            Byte[] in_msg = new Byte[0];

            int sendBytes = 0;
            lock (LockObj) // THIS SENDS AND READS
            {
                sendBytes = WriteDiscrete(s, out_msg, false);
                if (msSleepTime > 0)
                {
                    Thread.Sleep(msSleepTime);
                }
                in_msg = ReadMessage(s, false);
            }
            return in_msg;
        }

        /// <summary>
        /// The header is read within tHeader and the body within tPayload. A body length of 0, or
        /// one above int.MaxValue - 8, skips the body read; the upper bound keeps the int cast and
        /// the total size in range. The result is whatever header bytes were received, plus the
        /// body only when its byte count equals the header's length. So a zero length returns just
        /// the header, and an oversized length returns the header with no body.
        /// </summary>
        public Byte[] ReadMessage(Socket s, bool UseLock)
        {
            List<Byte> byteList = new List<byte>();

            uint hdrSize = HeaderSize;
            // Read header, defines what to read and how big the actual message is
            byte[] headerData = new Byte[0];

            byte[] data = new Byte[0];
            int inputBytes = 0;
            uint msgBodySize = 0;
            if (UseLock)
            {
                lock (LockObj)
                {
                    int recvBytes = Communication.ReadExact(s, (int)hdrSize, tHeader, out headerData);
                    if (recvBytes == hdrSize && headerData.Length == hdrSize)
                    {
                        msgBodySize = GetDataSize(headerData);
                        if (msgBodySize != 0 && msgBodySize <= int.MaxValue - hdrSize)
                        {
                            inputBytes = Communication.ReadExact(s, (int)msgBodySize, tPayload, out data);
                        }
                    }
                }
            }
            else
            {
                int recvBytes = Communication.ReadExact(s, (int)hdrSize, tHeader, out headerData);
                if (recvBytes == hdrSize && headerData.Length == hdrSize)
                {
                    msgBodySize = GetDataSize(headerData);
                    if (msgBodySize != 0 && msgBodySize <= int.MaxValue - hdrSize)
                    {
                        inputBytes = Communication.ReadExact(s, (int)msgBodySize, tPayload, out data);
                    }
                }
            }

            byteList.AddRange(headerData);
            // Also true when no full header arrived, since both counts are still 0.
            if (inputBytes == msgBodySize)
            {
                byteList.AddRange(data);
            }

            return byteList.ToArray();
        }

        /// <summary>
        /// Sends with the instance's 3-second tOut and returns the count from SendExact.
        /// </summary>
        public int WriteDiscrete(Socket s, Byte[] msg, bool UseLock)
        {
            int sendBytes = 0;
            if (UseLock)
            {
                lock (LockObj)
                {
                    sendBytes = Communication.SendExact(s, msg, tOut);
                }
            }
            else
            {
                sendBytes = Communication.SendExact(s, msg, tOut);
            }
            return sendBytes;
        }
    }
}
