/*
 * Shared static codecs for Modbus messages: a CRC-16 for RTU framing, 16-bit conversions that put
 * the high byte first, and 32-bit and float conversions whose register order is chosen by a
 * Variation argument. Every 32-bit path goes through FixByteOrder, which rearranges the host's
 * BitConverter bytes, so decoding and encoding use one mapping in both directions. The _Proof
 * methods only build text showing these mappings for a single value.
 */
using System;
using System.Text;

namespace NorvoRo.Modbus
{
    public abstract class abaseModbus
    {
        /// <summary>
        /// Modbus CRC-16: start at 0xFFFF, XOR in each byte, then shift right eight times, XORing
        /// 0xA001 whenever the bit shifted out is 1. Only the first bufferLength bytes count.
        /// Modbus RTU sends the result low byte first, the reverse of U16ToBytes.
        /// </summary>
        public static UInt16 ModbusRTUCalcCRC(byte[] buffer, int bufferLength)
        {
            UInt16 BlkCRC = 0xFFFF; /* CRC register */

            for (UInt16 i = 0; i < bufferLength; i++)
            {
                BlkCRC ^= buffer[i];
                for (UInt16 shift_cnt = 8; shift_cnt > 0; shift_cnt--)
                {
                    if ((BlkCRC & 0x0001) > 0)
                        BlkCRC = (UInt16)((BlkCRC >> 1) ^ 0xa001);
                    else
                        BlkCRC >>= 1;
                }
            }
            return (BlkCRC);
        }
        /// <summary>
        /// Reads high byte first, e.g. 01 2C gives 300; returns 0 instead of throwing when data is
        /// null or fewer than two bytes remain at idx.
        /// </summary>
        public static UInt16 ToUI16(byte[] data, int idx)
        {
            UInt16 retVal = 0;
            if (data!=null)
            {
                if (!(data.Length < (idx + 2)))
                {
                    retVal += (UInt16)(data[idx] * (UInt16)256);
                    retVal += (UInt16)data[idx + 1];
                }
            }
            return retVal;
        }
        public static Int16 ToI16(byte[] data, int idx)
        {
            Int16 retVal = 0;
            if (data!=null)
            {
                if (!(data.Length < (idx + 2)))
                {
                    retVal += (Int16)(data[idx] * 256);
                    retVal += (Int16)data[idx + 1];
                }
            }
            return retVal;
        }
        public static byte[] U16ToBytes(UInt16 val)
        {
            UInt16 v1 = (UInt16)(val / 256);
            UInt16 v0 = (UInt16)(val - (v1 * 256));
            return new byte[] { (byte)v1, (byte)v0 };
        }
        /// <summary>
        /// The arithmetic shift keeps the sign in the high byte: -2 gives v1 = -1 and v0 = 254, so
        /// the bytes are FF FE.
        /// </summary>
        public static byte[] I16ToBytes(Int16 val)
        {
            Int16 v1 = ((Int16)(val >> 8));
            Int16 v0 = (Int16)(val - (v1 * 256));
            return new byte[] { (byte)v1, (byte)v0 };
        }
        /// <summary>
        /// Maps between the host's BitConverter bytes and wire order and is its own inverse, so one
        /// call serves both encoding and decoding. On a little-endian host 0x11223344 arrives as 44
        /// 33 22 11. MSR reverses all four bytes to 11 22 33 44, while any other variation swaps
        /// bytes within each register to 33 44 11 22, putting the low register first. Four bytes
        /// are read from idx without a length check.
        /// </summary>
        private static byte[] FixByteOrder(byte[] data, int idx, Variation RegisterOrder)
        {
            byte[] retVal = new byte[4];
            if (RegisterOrder == Variation.MSR)
            {
                retVal[0] = data[idx+3];
                retVal[1] = data[idx+2];
                retVal[2] = data[idx+1];
                retVal[3] = data[idx+0];
            }
            else
            {
                retVal[0] = data[idx+1];
                retVal[1] = data[idx+0];
                retVal[2] = data[idx+3];
                retVal[3] = data[idx+2];
            }
            return retVal;
            
        }
        public static Int32 ToI32(byte[] data, int idx, Variation RegisterOrder)
        {
            return BitConverter.ToInt32(FixByteOrder(data, idx, RegisterOrder), 0);
        }
        public static byte[] I32ToBytes(Int32 val, Variation RegisterOrder)
        {
            return FixByteOrder(BitConverter.GetBytes(val), 0, RegisterOrder);
        }
        public static UInt32 ToU32(byte[] data, int idx, Variation RegisterOrder)
        {
            return BitConverter.ToUInt32(FixByteOrder(data, idx, RegisterOrder), 0);
        }
        public static byte[] U32ToBytes(UInt32 val, Variation RegisterOrder)
        {
            return FixByteOrder(BitConverter.GetBytes(val), 0, RegisterOrder);
        }
        public static Single ToSingle(byte[] data, int idx, Variation RegisterOrder)
        {
            return BitConverter.ToSingle(FixByteOrder(data, idx, RegisterOrder), 0);
        }
        public static byte[] SingleToBytes(Single val, Variation RegisterOrder)
        {
            return FixByteOrder(BitConverter.GetBytes(val), 0, RegisterOrder);
        }
        /// <summary>
        /// Because FixByteOrder is its own inverse, the M2M and L2L lines reproduce the start
        /// value, while M2L and L2M show what a mismatched register order would decode to.
        /// </summary>
        public static string _ProofSingle(Single val)
        {
            string retVal = "";
            retVal += "Start: " + val.ToString() + "\r\n";
            byte[] aryM = SingleToBytes(val, Variation.MSR);
            byte[] aryL = SingleToBytes(val, Variation.LSR);
            retVal += "MSR[]: " + BitConverter.ToString(aryM) + "\r\n";
            retVal += "LSR[]: " + BitConverter.ToString(aryL) + "\r\n";
            Single sM2L = ToSingle(aryM, 0, Variation.LSR);
            Single sM2M = ToSingle(aryM, 0, Variation.MSR);
            Single sL2L = ToSingle(aryL, 0, Variation.LSR);
            Single sL2M = ToSingle(aryL, 0, Variation.MSR);
            retVal += "M2L: " + sM2L.ToString() + "\r\n";
            retVal += "M2M: " + sM2M.ToString() + "\r\n";
            retVal += "L2L: " + sL2L.ToString() + "\r\n";
            retVal += "L2M: " + sL2M.ToString() + "\r\n";
            return retVal;
        }
        public static string _ProofUInt32(UInt32 val)
        {
            string retVal = "";
            retVal += "Start: " + val.ToString() + "\r\n";
            byte[] aryM = U32ToBytes(val, Variation.MSR);
            byte[] aryL = U32ToBytes(val, Variation.LSR);
            retVal += "MSR[]: " + BitConverter.ToString(aryM) + "\r\n";
            retVal += "LSR[]: " + BitConverter.ToString(aryL) + "\r\n";
            UInt32 sM2L = ToU32(aryM, 0, Variation.LSR);
            UInt32 sM2M = ToU32(aryM, 0, Variation.MSR);
            UInt32 sL2L = ToU32(aryL, 0, Variation.LSR);
            UInt32 sL2M = ToU32(aryL, 0, Variation.MSR);
            retVal += "M2L: " + sM2L.ToString() + "\r\n";
            retVal += "M2M: " + sM2M.ToString() + "\r\n";
            retVal += "L2L: " + sL2L.ToString() + "\r\n";
            retVal += "L2M: " + sL2M.ToString() + "\r\n";
            return retVal;
        }
    }
}
