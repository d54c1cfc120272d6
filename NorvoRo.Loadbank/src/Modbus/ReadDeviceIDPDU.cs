using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Modbus
{
    public class ReadDeviceIDPDU : RequestPDU
    {
        /// <summary>
        /// MODBUS/IDA Encapsulated Interface (MEI) Type	1 Byte 0x0E
        /// </summary>
        public byte MEIType = (byte)MEITypeEnum.ReadDeviceID;
        /// <summary>
        /// Read Device ID code	1 Byte 
        /// (01) Request to get the basic device identification (stream access)
        /// (02) Request to get the regular device identification (stream access)
        /// (03) Request to get the extended device identification (stream access)
        /// (04) Request to get one specific identification object (individual acces)
        /// </summary>
        public byte ReadDeviceIDCode = 0x00;
        /// <summary>
        /// Object ID
        /// </summary>
        public byte ObjectID = 0x00;
        public ReadDeviceIDPDU() : base() { }
        public ReadDeviceIDPDU(byte[] data, int StartingIndex) : base()
        {
            int idx = StartingIndex;
            if (!((data == null ? 0 : data.Length) < (idx + 4)))
            {
                CMD = (Func)data[idx];
                idx++;
                MEIType = data[idx];
                idx++;
                ReadDeviceIDCode = data[idx];
                idx++;
                ObjectID = data[idx];
                idx++;
            }
        }
        public bool isGood()
        {
            return (CMD == Func.F43_Read_Device_Identification);
        }
        public override byte[] ToBytes()
        {
            List<byte> retVal = new List<byte>();
            retVal.Add((byte)CMD);
            retVal.Add(MEIType);
            retVal.Add(ReadDeviceIDCode);
            retVal.Add(ObjectID);
            return retVal.ToArray();
        }
    }
}
