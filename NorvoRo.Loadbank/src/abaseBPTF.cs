/*
 * Static byte helpers for packets in network byte order. They read and write 16- and 32-bit values
 * high byte first, convert IP addresses, and handle NUL-terminated ASCII strings. The sz constants
 * give field widths for advancing a read index.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;

namespace NorvoRo
{
    public abstract class abaseBPTF
    {

        public const int szSingle = 4;
        public const int szUInt32 = 4;
        public const int szInt32 = 4;
        public const int szUInt16 = 2;
        public const int szInt16 = 2;
        public const int szUInt8 = 1;

        public static IPAddress gIP(byte[] data, int idx)
        {
            byte[] ipb = new byte[4];
            Array.Copy(data, idx, ipb, 0, 4);
            ipb.Reverse();
            return new IPAddress(ipb);
        }
        public static UInt16 gUI16(byte[] data, int idx)
        {
            UInt16 retVal = 0;
            UInt16 ui0 = (UInt16)data[idx];
            UInt16 ui1 = (UInt16)data[idx + 1];
            retVal = (UInt16)((ui0 << 8) + ui1);
            return retVal;
        }
        public static UInt32 gUI32(byte[] data, int idx)
        {
            UInt32 retVal = 0;
            UInt32 ui0 = (UInt32)data[idx];
            UInt32 ui1 = (UInt32)data[idx+1];
            UInt32 ui2 = (UInt32)data[idx+2];
            UInt32 ui3 = (UInt32)data[idx+3];
            retVal = (ui0<<24)+(ui1<<16)+(ui2<<8)+ui3;
            return retVal;
        }
        public static byte[] IPg(IPAddress ip)
        {
            return ip.GetAddressBytes();
        }
        public static byte[] UI16g(UInt16 Val)
        {
            byte b1 = (byte)((Val & 0xFF00) >> 8);
            byte b2 = (byte)(Val & 0x00FF);
            return new byte[] { b1, b2 };
        }
        /// <summary>
        /// BitConverter gives host order, so reversing yields high byte first on a little-endian
        /// host: 0x01020304 becomes 01 02 03 04.
        /// </summary>
        public static byte[] UI32g(UInt32 Val)
        {
            byte[] retVal = BitConverter.GetBytes(Val);
            retVal = retVal.Reverse().ToArray();
            return retVal;
        }
        /// <summary>
        /// Returns how many bytes to skip, including the terminator: bytes 61 62 63 00 give "abc"
        /// and 4. With no terminator, str stays empty and the return is data.Length.
        /// </summary>
        public static int GetS(byte[] data, int idx, out string str)
        {
            str = "";
            int EndIDX = -1;
            for (int i = idx; i < data.Length; i++)
            {
                if (data[i] == 0x00)
                {
                    EndIDX = i;
                    break;
                }
            }
            if (EndIDX > -1)
            {
                int len = EndIDX - idx;
                str = System.Text.Encoding.ASCII.GetString(data, idx, len).Trim();
                return len + 1;
            }
            else
            {
                return data.Length;
            }
        }
        /// <summary>
        /// Appends the NUL that GetS looks for, so "ab" becomes 61 62 00.
        /// </summary>
        public static byte[] StringToCString(string str)
        {
            return System.Text.Encoding.ASCII.GetBytes(str + "\0");
        }
    }
}
