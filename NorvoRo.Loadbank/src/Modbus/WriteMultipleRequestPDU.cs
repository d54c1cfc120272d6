/*
 * Holds a Modbus write-multiple-registers request, either read from a buffer or built locally. Its
 * layout is the function byte, start address and register count high byte first, a byte count,
 * then the register data. ToBytes writes the fields back in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Modbus
{
    public class WriteMultipleRequestPDU : RequestPDU
    {
        public bool isGood()
        {
            return (CMD == Func.PRESET_MULTIPLE_REGISTERS);
        }
        /// <summary>
        /// Address of the first holding register writen.	2 bytes	0x0000 to 0xFFFF
        /// </summary>
        public UInt16 Address = 0x0000;
        /// <summary>
        /// Number of registers to write.	2 bytes	0x0001 to 0x0010 (for Loadbank)
        /// </summary>
        public UInt16 Count = 0x0000;
        /// <summary>
        /// Number of bytes.	1 byte	
        /// </summary>
        public byte ByteCount = 0x00;
        /// <summary>
        /// The Message Data Field.	n Bytes	
        /// </summary>
        public List<byte> Bytes = new List<byte>();
        public WriteMultipleRequestPDU():base() { }
        /// <summary>
        /// Builds a one-register write with Count 1, ByteCount 2 and Value high byte first; Addy
        /// 0x0010 and Value 500 serialize as the function byte then 00 10 00 01 02 01 F4.
        /// </summary>
        public WriteMultipleRequestPDU(UInt16 Addy, UInt16 Value)
        {
            this.CMD = Func.PRESET_MULTIPLE_REGISTERS;
            this.Address = Addy;
            this.Count = 1;
            this.ByteCount = 2;
            this.Bytes.AddRange(U16ToBytes(Value));                
        }
        public WriteMultipleRequestPDU(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            if (!((data == null ? 0 : data.Length) < (idx + 5)))
            {
                CMD = (Func)data[idx];
                idx++;
                Address = ToUI16(data, idx);
                idx += 2;
                Count = ToUI16(data, idx);
                idx += 2;
                ByteCount = data[idx];
                idx++;
                // If fewer than ByteCount data bytes follow, Bytes stays empty while ByteCount
                // keeps the parsed value.
                if (ByteCount > 0)
                {
                    if (!(data.Length < (idx + ByteCount)))
                    {
                        byte[] tmp = new byte[(int)ByteCount];
                        Array.Copy(data, idx, tmp, 0, tmp.Length);
                        Bytes.Clear();
                        Bytes.AddRange(tmp);
                    }
                }
            }
        }
        /// <summary>
        /// Count and ByteCount are written as stored, so callers that edit Bytes must keep both
        /// consistent.
        /// </summary>
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add((byte)CMD);
            retVal.AddRange(U16ToBytes(Address));
            retVal.AddRange(U16ToBytes(Count));
            retVal.Add(ByteCount);
            retVal.AddRange(Bytes);
            return retVal.ToArray();
        }
    }
}
