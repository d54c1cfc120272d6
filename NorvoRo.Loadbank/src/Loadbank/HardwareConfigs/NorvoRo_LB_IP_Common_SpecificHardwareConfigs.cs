/*
 * Bit-mask enums for hardware input words, one bit per input, so several inputs can be tested or
 * combined with bitwise operators.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
	[System.Flags]
	public enum BasicGenericBits : System.UInt32
	{
		_None_ = 0,
		IN01 = 1 << 0, IN02 = 1 << 1, IN03 = 1 << 2, IN04 = 1 << 3,
		IN05 = 1 << 4, IN06 = 1 << 5, IN07 = 1 << 6, IN08 = 1 << 7,
		IN09 = 1 << 8, IN10 = 1 << 9, IN11 = 1 << 10, IN12 = 1 << 11,
		IN13 = 1 << 12, IN14 = 1 << 13, IN15 = 1 << 14, IN16 = 1 << 15,
		IN17 = 1 << 16, IN18 = 1 << 17, IN19 = 1 << 18, IN20 = 1 << 19,
		IN21 = 1 << 20, IN22 = 1 << 21, IN23 = 1 << 22, IN24 = 1 << 23,
		IN25 = 1 << 24, IN26 = 1 << 25, IN27 = 1 << 26, IN28 = 1 << 27,
		/// <summary>
		/// 1u is needed for bit 31 because 1 &lt;&lt; 31 is a negative int, which cannot be a value
		/// of a UInt32 enum.
		/// </summary>
		IN29 = 1 << 28, IN30 = 1 << 29, IN31 = 1 << 30, IN32 = 1u << 31,
		/// <summary>
		/// All 32 bits set, which equals IN01 through IN32 combined, so an input word with every
		/// bit on reads as Invalid.
		/// </summary>
		Invalid = System.UInt32.MaxValue,
	}
	[System.Flags]
	public enum BasicSELBits : System.UInt32
	{
		_None_ = 0,
		/// <summary>
		/// Covers only the low 16 bits, IN501 to IN516.
		/// </summary>
		IN501 = 1 << 0, IN502 = 1 << 1, IN503 = 1 << 2, IN504 = 1 << 3,
		IN505 = 1 << 4, IN506 = 1 << 5, IN507 = 1 << 6, IN508 = 1 << 7,
		IN509 = 1 << 8, IN510 = 1 << 9, IN511 = 1 << 10, IN512 = 1 << 11,
		IN513 = 1 << 12, IN514 = 1 << 13, IN515 = 1 << 14, IN516 = 1 << 15,
	}
	[System.Flags]
	public enum DPSVelterexSELBits : System.UInt32
	{
		_None_ = 0,
		/// <summary>
		/// Bits 0 to 13 carry named signals, while bits 14 and 15 keep the IN515 and IN516 names at
		/// the same positions as in BasicSELBits.
		/// </summary>
		Control_Power_On = 0x1, Blower_Running = 0x2, Air_Failure = 0x4, Main_K1 = 0x8,
		Step1_K2 = 0x10, Step2_K3 = 0x20, Step3_K4 = 0x40, Remote_Mode = 0x80,
		Over_Temp = 0x100, Blower_Moter_Overload = 0x200, Intake_Doors_Closed = 0x400,
		Emergency_Stop = 0x800, Louvers_Open = 0x1000, Service_Panel_Closed = 0x2000,
		IN515 = 1 << 14, IN516 = 1 << 15,
	}
	[System.Flags]
	public enum DPSJalrorelSELBits : System.UInt32
	{
		_None_ = 0,
		/// <summary>
		/// Bit 3 (_NA_) has no assigned signal, and bits 14 and 15 match BasicSELBits.
		/// </summary>
		Over_Temp_Fault = 0x1, SEL_RemoteMode = 0x2, Rx_RemoteMode = 0x4, _NA_ = 0x8,
		Airflow_Good = 0x10, Motor_Engaged = 0x20, Overload_Fault = 0x40, Main_Step_Feedback = 0x80,
		Step1_Feedback = 0x100, Step2_Feedback = 0x200, Step3_Feedback = 0x400, Step4_Feedback = 0x800,
		Step5_Feedback = 0x1000, Louvers_Open = 0x2000, 
		IN515 = 1 << 14, IN516 = 1 << 15,
	}
}
