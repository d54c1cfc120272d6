using NorvoRo.Loadbank.Extracted;
using System;
using System.Linq;

namespace NorvoRo.Loadbank
{
	// For alarms, we will detect them on the CPU by checking bit values as before.
	// However, once an alarm is detected, the CPU will report the alarm as a struct with a type and some inject data to help identify the reason for the alarm.
	// The UDP protocol will exchange lists of those alarm objects. (A list with length of 0, will indicate no alarm)
	// Using this mechanism for alarms will improve the accuracy of displayed alarms on the GUI to where all unique active alarms
	// (from different tests that should not mix, for example) are clearly identifiable in the gui because they are transmitted
	// from the loadbank as a single entity.
	// 
	// The current system sends a bitmask of possible alarms, but due to different tests
	// being used to determine the alarms, and the logical OR method used to collect them, it is hard to determine
	// the origins of the alarms from the GUI.

	[Flags]
	public enum SoftAlarmBitMask : Int32
	{
		OverTemp = 0x1, BlowersOff = 0x2, MotorOverload = 0x4, VoltageFault = 0x8, AirFlow = 0x10, MeterComm = 0x20,
		LouverShut = 0x40, ManualMode = 0x80, GeneralFault = 0x100, BlowerMotorSafetyRelay = 0x200, ControllerFault = 0x400,
		LBComm = 0x800, LowFlow = 0x1000, FlowLeak = 0x2000, OverPower = 0x4000, zzLast = 1 << 30
	}
	public enum iLBAlarmTypeEnum : ushort
	{	// These MUST match the order in SigmaAlarms.hex (upper and lower)
		/// <summary>
		/// Numbering is positional from None = 0, so inserting or reordering a member changes the
		/// codes of every member after it.
		/// </summary>
		None = 0, Temperature, BlowerSense, MotorOverload, OverVoltage, AirFlow, MeterComm, Louvers, ManualMode, GeneralFault, BlowerMotorSafetyRelay, ControllerFault, LBComm, LowFlow, FlowLeak, OverPower
	}
	public enum AlarmPolarityEnum : ushort
	{	// This is for GoDriver to invert the state of the bit, should match exactly the reference in the .hex with the exception that we start our count at 0
		TriggeredLow_PassingHigh = 0, TriggeredHigh_PassingLow
	}
}
