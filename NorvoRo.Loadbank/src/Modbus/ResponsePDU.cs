/*
 * Models Modbus response PDUs both for decoding and for building replies: Parse turns a received
 * buffer into the matching subclass, and each subclass can also be filled in directly and
 * serialized with ToBytes in the same order its constructor reads. Every buffer constructor takes
 * the data and a start index, checks that enough bytes remain, and otherwise leaves its fields at
 * their defaults. The function byte is kept raw in CMD so an exception response, which has bit 7
 * set, round-trips unchanged, while ActualCMD and isError split it. Multi-byte numbers use the
 * high-byte-first helpers in abaseModbus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Modbus
{
    public abstract class ResponsePDU : abaseModbus
    {
        /// <summary>
        /// Message Function Code
        /// 1 byte	[Function Code]
        /// </summary>
        public byte CMD = 0x00;
        /// <summary>
        /// Clears the exception bit so the underlying function shows through, e.g. a raw 0x83 gives
        /// 0x03 here and isError true.
        /// </summary>
        public Func ActualCMD { get { return (Func)(byte)(CMD & 0x7F); } }
        public bool isError { get { return ((CMD & 0x80) == 0x80); } }
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        protected ResponsePDU() { }
        public abstract byte[] ToBytes();
        /// <summary>
        /// Any response with bit 7 set becomes an ErrorResponsePDU whatever its function; otherwise
        /// only holding-register reads, multi-register writes and function 43 with the ReadDeviceID
        /// MEI type are decoded, and every other code returns null. The first byte is read
        /// unchecked, so data must reach StartingIndex.
        /// </summary>
        public static ResponsePDU Parse(byte[] data, int StartingIndex)
        {
            ResponsePDU RetVal = null;
            bool iserror = ((data[StartingIndex] & 0x80) == 0x80);
            Func cmd = (Func)data[StartingIndex];
            // When the buffer ends right after the function byte the MEI type is taken as 0.
            int mei_val = (data.Length <= StartingIndex + 1) ? 0x00 : data[StartingIndex + 1];
            MEITypeEnum mei = (MEITypeEnum)((byte)mei_val);
            if (iserror)
            {
                RetVal = new ErrorResponsePDU(data, StartingIndex);
            }
            else
            {
                switch (cmd)
                {
                    case Func.READ_HOLDING_REGISTERS:
                        RetVal = new ReadHoldingResponsePDU(data, StartingIndex);
                        break;
                    case Func.PRESET_MULTIPLE_REGISTERS:
                        RetVal = new WriteMultipleResponsePDU(data, StartingIndex);
                        break;
                    case Func.F43_Read_Device_Identification:
                        if (mei == MEITypeEnum.ReadDeviceID) { 
                            RetVal = new ReadDeviceInformationResponsePDU(data, StartingIndex);
                        }
                        break;
                }
            }
            return RetVal;
        }
    }

    /// <summary>
    /// Exception reply: the function byte with bit 7 set followed by one exception code byte, so 83
    /// 02 gives CMD 0x83 and Code 2.
    /// </summary>
    public class ErrorResponsePDU : ResponsePDU
    {
        //Error Code	1 byte	[Function Code]
        public ExceptionCode Code = ExceptionCode.No_Error;
        public ErrorResponsePDU() { }
        public ErrorResponsePDU(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            if (!((data == null ? 0 : data.Length) < (idx + 1)))
            {
                CMD = data[idx];
                idx++;
                Code = (ExceptionCode)data[idx];
                idx++;
            }
        }
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add((byte)CMD);
            retVal.Add((byte)Code);
            return retVal.ToArray();
        }
    }

    /// <summary>
    /// Reply to a holding-register read: function byte, byte count, then that many data bytes, two
    /// per register, high byte first.
    /// </summary>
    public class ReadHoldingResponsePDU : ResponsePDU
    {
        /// <summary>
        /// Number of bytes	1 Byte	
        /// </summary>
        public byte ByteCount = 0x00;
        /// <summary>
        /// Contents of holding registers	N 
        /// </summary>
        public List<byte> Bytes = new List<byte>();
        /// <summary>
        /// Example: 03 04 00 0A 00 14 gives ByteCount 4 and Bytes 00 0A 00 14. When fewer than
        /// ByteCount bytes follow, ByteCount keeps the parsed value but Bytes stays empty.
        /// </summary>
        public ReadHoldingResponsePDU(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            if (!((data == null ? 0 : data.Length) < (idx + 4)))
            {
                CMD = data[idx];
                idx++;
                ByteCount = data[idx];
                idx++;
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
        /// ByteCount is written as stored, not recomputed from Bytes, so a caller that changes
        /// Bytes must keep ByteCount in step.
        /// </summary>
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add(CMD);
            retVal.Add(ByteCount);
            retVal.AddRange(Bytes);
            return retVal.ToArray();
        }
    }
    
    /// <summary>
    /// Reply to a multi-register write, echoing the start address and register count.
    /// </summary>
    public class WriteMultipleResponsePDU : ResponsePDU
    {
        /// <summary>
        /// Address of the first holding register written.	2 Bytes	0x0000 to 0xFFFF
        /// </summary>
        public UInt16 Address = 0x0000;
        /// <summary>
        /// Number of registers to write.	2 Bytes	0x0001 to 0x0010 (for Loadbank)
        /// </summary>
        public UInt16 Count = 0x0000;
        public WriteMultipleResponsePDU()
            : base()
        {
            CMD = (byte)Func.PRESET_MULTIPLE_REGISTERS;
        }
        public WriteMultipleResponsePDU(UInt16 Address, UInt16 Count)
            : base()
        {
            CMD = (byte)Func.PRESET_MULTIPLE_REGISTERS;
            this.Address = Address;
            this.Count = Count;
        }
        /// <summary>
        /// Needs five bytes from StartingIndex; for example 10 00 64 00 02 gives a raw function
        /// byte 0x10, Address 100 and Count 2.
        /// </summary>
        public WriteMultipleResponsePDU(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            int validBytes = data == null ? 0 : data.Length;
            if (!(validBytes < (idx + 5)))
            {
                CMD = data[idx];
                idx++;
                Address = ToUI16(data, idx);
                idx += 2;
                Count = ToUI16(data, idx);
                idx += 2;
            }
        }
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add(CMD);
            retVal.AddRange(U16ToBytes(Address));
            retVal.AddRange(U16ToBytes(Count));
            return retVal.ToArray();
        }
    }

    /// <summary>
    /// One identification object of a device-ID reply, laid out on the wire as object id, length
    /// byte, then ASCII text.
    /// </summary>
    public class DeviceInfoObject
    {
        public enum ObjectIDEnum : int
        {
            /// <summary>
            /// RO Vendor Name
            /// </summary>
            VendorName = 0x00,
            /// <summary>
            /// RO Product Code
            /// </summary>
            ProductCode = 0x01,
            /// <summary>
            /// RO Major Minor Revision
            /// </summary>
            MajorMinorRevision = 0x02,
            /// <summary>
            /// OPTIONAL RO, URN or URL
            /// </summary>
            VendorUrl = 0x03,
            /// <summary>
            /// OPTIONAL RO Product Name "Suitcase"
            /// </summary>
            ProductName = 0x04,
            /// <summary>
            /// OPTIONAL RO Product Model Name
            /// </summary>
            ModelName = 0x05,
            UserApplicationName = 0x06
        }
        public ObjectIDEnum ObjectID = ObjectIDEnum.VendorName;
        public string Value = "";
        public DeviceInfoObject() { }
        public DeviceInfoObject(ObjectIDEnum oID, string V)
        {
            ObjectID = oID;
            Value = V;
        }
        /// <summary>
        /// Example: ProductCode with Value "AB" gives 01 02 41 42. The length byte is the character
        /// count, which equals the byte count for ASCII text.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add((byte)ObjectID);
            retVal.Add((byte)(Value.Length));
            retVal.AddRange(System.Text.Encoding.ASCII.GetBytes(Value));
            return retVal.ToArray();
        }
        /// <summary>
        /// Known ids print by enum name, e.g. "[VendorName] X"; ids outside the enum print as their
        /// number.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] {1}",ObjectID,Value);
            
        }
    }

    /// <summary>
    /// Reply to a Read Device Identification request: a seven-byte header, the last byte being the
    /// object count, followed by DeviceInfoObject entries.
    /// </summary>
    public class ReadDeviceInformationResponsePDU : ResponsePDU
    {
        /// <summary>
        /// Sub Function Code MEIType A 0xOE
        /// </summary>
        public byte SubFunctionCode = (byte)MEITypeEnum.ReadDeviceID;
        /// <summary>
        /// Product ID This value is specific to the vendor. Loadbank = 0x01
        /// </summary>
        public byte ProductID = 0x0;
        /// <summary>
        /// Conformity level
        ///Basic identification level 
        ////(stream access and 
        /////individual access only)
        ///Regular identification level
        /////(stream access and 
        /////individual access only)
        ///Extended identification level 
        /////(stream and individual access allowed).
        ///Can be 0x01, 0x02, 0x03, 0x81, 0x82 or 0x83.
        ///Byte Object ID
        /// </summary>
        public byte ConformityLevel = 0x00;
        /// <summary>
        /// Reserved A = 0x00
        /// </summary>
        public byte ReservedA = 0x00;
        /// <summary>
        /// Reserved B = 0x00
        /// </summary>
        public byte ReservedB = 0x00;
        /// <summary>
        /// set to the number of the last object of the response 
        /// (must be lower or equal than 14) = 0x03
        /// </summary>
        public byte NumberOfObjects { get { return (byte)(aryDeviceInfoObjects.Count); } }
        /// <summary>
        /// DeviceObject Information
        /// </summary>
        public List<DeviceInfoObject> aryDeviceInfoObjects = new List<DeviceInfoObject>();	
        public ReadDeviceInformationResponsePDU() : base() { }
        public ReadDeviceInformationResponsePDU(byte[] data, int StartingIndex)
        {
            ParseBytes(data, StartingIndex);
        }
        /// <summary>
        /// Public so an existing instance can be refilled; when the header fits, the object list is
        /// cleared first. The seventh header byte says how many objects to read, but the loop stops
        /// early, keeping what it has, when an id/length pair or a string runs past the buffer, so
        /// NumberOfObjects then counts only decoded objects. Example: after the header, 00 03 41 42
        /// 43 yields VendorName "ABC".
        /// </summary>
        public void ParseBytes(byte[] data, int StartingIndex)
        {
            int idx = StartingIndex;
            if (!((data == null ? 0 : data.Length) < (idx + 7)))
            {
                CMD = data[idx];
                idx++;
                SubFunctionCode = data[idx];
                idx++;
                ProductID = data[idx];
                idx++;
                ConformityLevel = data[idx];
                idx++;
                ReservedA = data[idx];
                idx++;
                ReservedB = data[idx];
                idx++;
                byte ooCount = data[idx];
                idx++;
                aryDeviceInfoObjects.Clear();
                for (int i = 0; i < ooCount; i++)
                {
                    if (data.Length < (idx + 2))
                    {
                        break;
                    }
                    byte oID = data[idx];
                    idx++;
                    int sLength = (int)data[idx];
                    idx++;
                    if (data.Length < (idx + sLength))
                    {
                        break;
                    }
                    string str = System.Text.Encoding.ASCII.GetString(data, idx, sLength);
                    idx += sLength;
                    DeviceInfoObject dio = new DeviceInfoObject((DeviceInfoObject.ObjectIDEnum)((int)oID),str);
                    aryDeviceInfoObjects.Add(dio);
                }
            }
        }
        /// <summary>
        /// The count byte comes from the list size, not from any count parsed earlier, and objects
        /// follow in list order.
        /// </summary>
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add(CMD);
            retVal.Add(SubFunctionCode);
            retVal.Add(ProductID);
            retVal.Add(ConformityLevel);
            retVal.Add(ReservedA);
            retVal.Add(ReservedB);
            retVal.Add(NumberOfObjects);
            foreach (DeviceInfoObject dio in aryDeviceInfoObjects)
            {
                retVal.AddRange(dio.ToBytes());
            }
            return retVal.ToArray();
        }
    }
}
