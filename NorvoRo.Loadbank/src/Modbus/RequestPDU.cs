/*
 * Turns the start of a received Modbus request into a typed request object. Parse reads the
 * function code byte and looks at the byte after it as an MEI type. It then passes the whole
 * buffer and start index to the matching subclass constructor, which reads its own fields from
 * that position, and each subclass serializes back through ToBytes.
 */
using System;

namespace NorvoRo.Modbus
{
    public abstract class RequestPDU : abaseModbus
    {
        /// <summary>
        /// Message Function Code
        /// 1 byte	[Function Code]
        /// </summary>
        public Func CMD = (Func)0x00;
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        protected RequestPDU() { }

        public abstract byte[] ToBytes();
        /// <summary>
        /// Returns null for any function code not listed, and for function 43 when the MEI byte is
        /// not ReadDeviceID; a missing MEI byte counts as 0. The first byte is read without a
        /// length check, so data must be non-null and hold StartingIndex.
        /// </summary>
        public static RequestPDU Parse(byte[] data, int StartingIndex)
        {
            RequestPDU RetVal = null;
            Func cmd = (Func)data[StartingIndex];
            int mei_val = (data.Length <= StartingIndex+1) ? 0 : data[StartingIndex + 1];
            MEITypeEnum mei = (MEITypeEnum)mei_val;

            switch (cmd)
            {
                case Func.READ_COILS:
                    RetVal = new ReadCoilsRequestPDU(data, StartingIndex);
                    break;
                case Func.READ_DISCRETE_INPUTS:
                    RetVal = new ReadDiscreteRequestPDU(data, StartingIndex);
                    break;
                case Func.READ_HOLDING_REGISTERS:
                    RetVal = new ReadHoldingRequestPDU(data, StartingIndex);
                    break;
                case Func.READ_INPUT_REGISTERS:
                    RetVal = new ReadInputRequestPDU(data, StartingIndex);
                    break;
                case Func.PRESET_MULTIPLE_REGISTERS:
                    RetVal = new WriteMultipleRequestPDU(data, StartingIndex);
                    break;
                case Func.F43_Read_Device_Identification:
                    if (mei == MEITypeEnum.ReadDeviceID)
                    {
                        RetVal = new ReadDeviceIDPDU(data, StartingIndex);
                    }
                    break;
            }
            return RetVal;
        }
    }
}
