/*
 * Frames and exchanges messages over a socket using a 4-byte header, a 16-bit command then a
 * 16-bit body length in host byte order, followed by the body. WriteMessage builds the frame with
 * BuildMessage and sends it with a fixed 3-second timeout. ReadMessage reads the header, takes the
 * body length from it and reads exactly that many more bytes. The header and body wait times are
 * static, so a change through WaitHeader or WaitBody affects every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace NorvoRo.Loadbank.Extracted
{
    public static class MsgSys16
    {
        public static TimeSpan WaitHeader
        {
            get { return tHeader; }
            set { tHeader = value; }
        }

        public static TimeSpan WaitBody
        {
            get { return tPayload; }
            set { tPayload = value; }
        }

        public static uint HeaderSize
        {
            get
            {
                return 4; // 2-byte CMD + 2-byte size
            }
        }

        public static ushort GetCommand(Byte[] header)
        {
            ushort ret = 0;
            if (header.Length >= HeaderSize)
            {
                ret = BitConverter.ToUInt16(header, 0);
            }
            return ret;
        }

        public static ushort GetDataSize(Byte[] header)
        {
            ushort ret = 0;
            if (header.Length >= HeaderSize)
            {
                ret = BitConverter.ToUInt16(header, 2);
            }
            return ret;
        }

        /// <summary>
        /// Returns every byte after the 4-byte header without checking it against the header's size
        /// field; a message shorter than the header gives an empty array.
        /// </summary>
        public static Byte[] GetData(Byte[] msg)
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

        /// <summary>
        /// No lock is taken, so the caller must keep to one exchange per socket at a time. The
        /// optional sleep gives the peer time to answer before the header wait begins.
        /// </summary>
        public static Byte[] WriteReadMessage(Socket s, UInt16 outCMD, Byte[] outData, int msSleepTime)
        {
            int sendBytes = WriteMessage(s, outCMD, outData);
            if (msSleepTime > 0)
            {
                Thread.Sleep(msSleepTime);
            }
            return ReadMessage(s);
        }

        /// <summary>
        /// Returns an empty array if the full header does not arrive within tHeader. It returns
        /// only the header if the body comes up short, and header plus body otherwise. A zero body
        /// length skips the second read and returns just the 4 header bytes.
        /// </summary>
        public static Byte[] ReadMessage(Socket s)
        {
            List<Byte> byteList = new List<byte>();

            uint hdrSize = HeaderSize;
            // Read header, defines what to read and how big the actual message is
            byte[] headerData = new Byte[0];
            int recvBytes = Communication.ReadExact(s, (int)hdrSize, tHeader, out headerData);
            if (recvBytes == hdrSize && headerData.Length == hdrSize)
            {
                byteList.AddRange(headerData);

                ushort msgBodySize = GetDataSize(headerData);
                byte[] data = new Byte[0];

                int inputBytes = 0;
                if (msgBodySize > 0)
                {
                    inputBytes = Communication.ReadExact(s, msgBodySize, tPayload, out data);
                }
                if (inputBytes == msgBodySize)
                {
                    byteList.AddRange(data);
                }
            }

            return byteList.ToArray();
        }

        public static byte[] BuildMessage(UInt16 CMD, Byte[] data)
        {
            List<Byte> out_msg = new List<byte>();
            // In an unchecked context the cast keeps only the low 16 bits, so a body must stay
            // within 65535 bytes for the size field to match it.
            UInt16 out_size = (UInt16)data.Length;
            out_msg.AddRange(BitConverter.GetBytes(CMD));
            out_msg.AddRange(BitConverter.GetBytes(out_size));
            out_msg.AddRange(data);
            return out_msg.ToArray();
        }

        public static int WriteDiscrete(Socket s, Byte[] msg)
        {
            TimeSpan tOut = new TimeSpan(0, 0, 0, 3, 0);
            return Communication.SendExact(s, msg, tOut);
        }

        public static int WriteMessage(Socket s, UInt16 CMD, Byte[] data)
        {
            Byte[] msg = BuildMessage(CMD, data);

            return WriteDiscrete(s, msg);
        }

        private static TimeSpan tHeader = new TimeSpan(0, 0, 0, 1, 250); // 1250 ms
        private static TimeSpan tPayload = new TimeSpan(0, 0, 0, 0, 250); // 250 ms

    }
}
