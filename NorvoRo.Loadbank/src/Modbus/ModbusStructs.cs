using System;
using System.Linq;

namespace NorvoRo.Modbus
{
    public enum Func : byte
    {
        READ_COILS = 0x01,//bit data
        READ_DISCRETE_INPUTS = 0x02, //input bit data
        READ_HOLDING_REGISTERS = 0x03, //master to rx status
        READ_INPUT_REGISTERS = 0x04,  //resp from rx status comm counters

        WRITE_SINGLE_COIL = 0x05,      //SET 2 byte bit data
        PRESET_SINGLE_REGISTER = 0x06, //uint 16 addr followed by uint 16 value to set.

        WRITE_MULTIPLE_COILS = 0x0F,  //uint16_t startAddr+ uint16_t numCoils bit pack
        PRESET_MULTIPLE_REGISTERS = 0x10, //uint16_t startAddr+ uint16_t[], result is a table of floats for config values

        /// <summary>
        /// Both names share 0x2B, so converting 0x2B to a string returns one of them and switching
        /// on both in the same switch will not compile.
        /// </summary>
        F43_Read_Device_Identification = 0x2B,/*modbus spec item 43, get device type and version*/
        Encapsulated_Interface_Transport = 0x2B,/*MODBUS standard item 43 MEI type 14, device identification*/
    }
    /// <summary>
    /// Exception code carried in the second byte of a Modbus exception reply (function code | 0x80).
    /// </summary>
    public enum ExceptionCode : byte
    {
        No_Error = 0x00,
        Illegal_Function = 0x01,
        Illegal_Data_Address = 0x02,
        Illegal_Data_Value = 0x03,
        Slave_Device_Failure = 0x04,
        Acknowledge = 0x05,
        Slave_Device_Busy = 0x06,
        Negative_Acknowledge = 0x07,
        Memory_Parity_Error = 0x08,
        Gateway_Path_Unavailable = 0x0A,
        Gateway_Target_Device_Failed_To_Respond = 0x0B,
    }
    /// <summary>
    /// byte2 of the response to MEI type 14 MEI query is one of these.
    /// </summary>
    public enum MEITypeEnum : byte
    {
        CANopenGeneralReference = 0x0D,
        ReadDeviceID = 0x0E,
        /// <summary>
        /// The ticks are 100 ns units, so one second is 10,000,000 ticks.
        /// </summary>
        GetDateTime =0x0F,/*Query NorvoRo to return its ticks value, 1 tick=100 nanoseconds, uint64*/
        SetDateTime = 0x10,/*Passes the PC's ticks value, 1tick=100 nanoseconds as uint64 followed by DateTime.Now.Kind byte GMT or Local*/
      
    }
/// <summary>
/// Selects which of the two 16-bit registers holding a 32-bit value is sent first.
/// </summary>
public enum Variation : int
	{
		/// <summary>
		/// Most significant half of the 2x16 register in modbus is lower in number, higher in sig fig. [100123] in 1024L = [1001][0000 0000 0000 0001]  536936448  =  1000 0000 00000001 0000 0000 00000000  = float(1001.0000) * 1024
		/// </summary>
		MSR = 0, 
		/// <summary>
		/// Least Significant Register. 1024L = [0000][0010 0000 0000 0000]  131072 = 0000 0000 00000010 00000000 00000000 = float(0000.0010) * 1024 
		/// </summary>
		LSR =1
    }
}
