using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Modbus
{
    /// <summary>
    /// Shared layout for the fixed five-byte requests: function code, start address, then quantity,
    /// with both 16-bit values big-endian.
    /// </summary>
    public abstract class RequestSimplePDU : RequestPDU
    {
        /// <summary>
        /// This property returns whether or not the request is well formed.
        /// </summary>
        public abstract bool isGood();

        /// <summary>
        /// Address of the first holding register writen.	2 bytes	0x0000 to 0xFFFF
        /// </summary>
        public UInt16 Address = 0x0000;
        /// <summary>
        /// Number of registers to write.	2 bytes	0x0001 to 0x0010 (for Loadbank)
        /// </summary>
        public UInt16 Count = 0x0000;

        /// <summary>
        /// Constructor
        /// </summary>
        public RequestSimplePDU() { }
        /// <summary>
        /// Constructor
        /// </summary>
        public RequestSimplePDU(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            // Null data, or fewer than five bytes from StartingIndex, leaves CMD, Address and
            // Count at their defaults instead of throwing. isGood then compares the default CMD.
            if (!((data == null ? 0 : data.Length) < (idx + 5)))
            {
                CMD = (Func)data[idx];
                idx++;
                Address = ToUI16(data, idx);
                idx += 2;
                Count = ToUI16(data, idx);
                idx += 2;
            }
        }
        /// <summary>
        /// Serialize the PDU to bytes.
        /// </summary>
        public override byte[] ToBytes()
        {
            // Example: Address 0x0102 and Count 3 give [CMD, 0x01, 0x02, 0x00, 0x03].
            List<byte> retVal = new List<byte>();
            retVal.Add((byte)CMD);
            retVal.AddRange(U16ToBytes(Address));
            retVal.AddRange(U16ToBytes(Count));
            return retVal.ToArray();
        }
    }
    /// <summary>
    /// Parse builds this for READ_COILS. The sibling classes below differ only in the function code
    /// isGood expects.
    /// </summary>
    public class ReadCoilsRequestPDU : RequestSimplePDU
    {
        /// <summary>
        /// Checks only the function code. Address and Count ranges are not checked.
        /// </summary>
        public override bool isGood()
        {
            return (CMD == Func.READ_COILS);
        }
        /// <summary>
        /// Number of registers to read.	2 bytes	0x0001 to 0x0007D0
        /// </summary>
        public UInt16 CoilCount
        {
            get { return Count; }
            set { Count = value; }
        }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadCoilsRequestPDU()
            : base()
        { }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadCoilsRequestPDU(byte[] data, int StartingIndex)
            : base(data, StartingIndex)
        { }
    }
    public class ReadDiscreteRequestPDU : RequestSimplePDU
    {
        public override bool isGood()
        {
            return (CMD == Func.READ_DISCRETE_INPUTS);
        }
        /// <summary>
        /// Number of registers to read.	2 bytes	0x0001 to 0x0007D0
        /// </summary>
        public UInt16 InputCount
        {
            get { return Count; }
            set { Count = value; }
        }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadDiscreteRequestPDU()
            : base()
        { }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadDiscreteRequestPDU(byte[] data, int StartingIndex)
            : base(data, StartingIndex)
        { }
    }
    public class ReadHoldingRequestPDU : RequestSimplePDU
    {
        public override bool isGood()
        {
            return (CMD == Func.READ_HOLDING_REGISTERS);
        }
        /// <summary>
        /// Number of registers to read.	2 bytes	0x0001 to 0x0007D0
        /// </summary>
        public UInt16 RegisterCount
        {
            get { return Count; }
            set { Count = value; }
        }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadHoldingRequestPDU()
            : base()
        { }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadHoldingRequestPDU(UInt16 Addy, UInt16 RegisterCount)
        {
            this.CMD = Func.READ_HOLDING_REGISTERS;
            this.Address = Addy;
            this.Count = RegisterCount;
        }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadHoldingRequestPDU(byte[] data, int StartingIndex)
            : base(data, StartingIndex)
        { }
    }
    public class ReadInputRequestPDU : RequestSimplePDU
    {
        public override bool isGood()
        {
            return (CMD == Func.READ_INPUT_REGISTERS);
        }
        /// <summary>
        /// Number of registers to read.	2 bytes	0x0001 to 0x0007D0
        /// </summary>
        public UInt16 RegisterCount
        {
            get { return Count; }
            set  { Count=value;}
        }

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadInputRequestPDU()
            : base()
        { }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ReadInputRequestPDU(byte[] data, int StartingIndex)
            : base(data, StartingIndex)
        { }
    }
}
