/*
 * Encodes and decodes TFTP packets in one class whose opcode decides which fields are used. RRQ
 * carries filename and transfer-mode strings, DATA a block number and payload, ACK a block number
 * and ERROR a 16-bit code. Parse and ToBytes walk the same high-byte-first layout through the
 * abaseBPTF helpers, and CreateData cuts a source array into 512-byte DATA packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.TFTP
{
    public class TFTPPacket : NorvoRo.abaseBPTF
    {
        public TFTPOpCodeEnum OpCode
        {
            get { return (TFTPOpCodeEnum)_OpCode; }
            set { _OpCode = (UInt16)value; }
        }
        public UInt16 _OpCode = 0;
        public string strFilename = "";
        public string strTransferType = "";
        public UInt16 ACKBlockNumber = 0;
        public UInt16 DataBlockNumber = 0;
        public Byte[] DataBuffer = new byte[0];
        public UInt16 SomeErrorValue = 0x0000;
        public TFTPPacket()
        {
        }
        public TFTPPacket(byte[] data, int startIDX, int validbytes){
            Parse(data, startIDX, validbytes);
        }
        /// <summary>
        /// validbytes is compared with the absolute index, so it is the end position in data rather
        /// than a count from startIDX; with startIDX 0 and validbytes 516, a DATA packet gets 512
        /// payload bytes. ERROR parsing stops after the code.
        /// </summary>
        public void Parse(byte[] data, int startIDX, int validbytes)
        {
            int idx = startIDX;
            _OpCode = gUI16(data, idx);
            idx += szUInt16;
            if (OpCode == TFTPOpCodeEnum.RRQ)
            {
                idx += GetS(data, idx, out strFilename);
                idx += GetS(data, idx, out strTransferType);
            }
            else if (OpCode == TFTPOpCodeEnum.ERROR)
            {
                SomeErrorValue = gUI16(data, idx);
                idx += szUInt16;
            }
            else if (OpCode == TFTPOpCodeEnum.ACK)
            {
                ACKBlockNumber = gUI16(data, idx);
                idx += szUInt16;
            }
            else if (OpCode == TFTPOpCodeEnum.DATA)
            {
                DataBlockNumber = gUI16(data, idx);
                idx += szUInt16;
                DataBuffer = new byte[validbytes - idx];
                Array.Copy(data, idx, DataBuffer, 0, DataBuffer.Length);
            }
        }
        public byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.AddRange(UI16g((UInt16)OpCode));
            if (OpCode == TFTPOpCodeEnum.DATA)
            {
                retVal.AddRange(UI16g(DataBlockNumber));
                retVal.AddRange(DataBuffer);
            }
            else if (OpCode == TFTPOpCodeEnum.ACK)
            {
                retVal.AddRange(UI16g(ACKBlockNumber));
            }
            else if (OpCode == TFTPOpCodeEnum.ERROR)
            {
                retVal.AddRange(UI16g(SomeErrorValue));
            }
            else if (OpCode == TFTPOpCodeEnum.RRQ)
            {
                retVal.AddRange(StringToCString(strFilename));
                retVal.AddRange(StringToCString(strTransferType));
            }
            return retVal.ToArray();
        }
        /// <summary>
        /// Block numbers start at 1, and block n covers bytes from (n-1)*512. With 1000 source
        /// bytes, block 1 carries 512 bytes and block 2 takes the short branch, 1000 &amp; 0x1FF =
        /// 488 bytes. With exactly 1024 bytes, block 3 carries 0 bytes, the empty final packet TFTP
        /// uses to end a transfer.
        /// </summary>
        public static TFTPPacket CreateData(byte[] arySource, UInt16 BlockNumber)
        {
            const UInt32 blockSize = 512;
            UInt32 usableBytes = (UInt32)arySource.Length;
            UInt32 numberOfBytesToSend;
            if (usableBytes < BlockNumber*blockSize)
            {
                numberOfBytesToSend = (usableBytes & 0x1FF);
            }
            else
            {
                numberOfBytesToSend = blockSize;
            }
            TFTPPacket TFRetVal = new TFTPPacket();
            TFRetVal.OpCode = TFTPOpCodeEnum.DATA;
            TFRetVal.DataBlockNumber = BlockNumber;
            TFRetVal.DataBuffer = new byte[numberOfBytesToSend];
            Array.Copy(arySource, (BlockNumber - 1) * blockSize, TFRetVal.DataBuffer, 0, TFRetVal.DataBuffer.Length);
            return TFRetVal;
        }
    }
}
