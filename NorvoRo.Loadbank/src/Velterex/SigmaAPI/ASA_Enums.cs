/*
 * Status, alarm and sensor codes for the Sigma API; the two flag enums are bit masks over 32-bit
 * words, and the others are plain byte or int codes.
 */
using System;

namespace Velterex.SigmaAPI
{
	[Flags]
	public enum SigmaStatusFlags : uint
	{
		/// <summary>
		/// The status bits have gaps (0x0020 and 0x0080 to 0x2000), so those bits show as numbers
		/// when printed.
		/// </summary>
		LoadOn = 0x0001,
		FaultActive = 0x0002,
		RemoteModeActive = 0x0004,
		FanOn = 0x0008,
		SinglePhaseActive = 0x0010,
		MasterLoadOn = 0x0040,
		LoadUnavailable = 0x4000,
		ControlPowerOn = 0x8000
	}
	[Flags]
	public enum SigmaAlarmFlags : uint
	{
		/// <summary>
		/// NoAlarms is 0, so HasFlag(NoAlarms) is true for every value; test it with equality
		/// instead.
		/// </summary>
		NoAlarms = 0x0000,
		AirFailureActive = 0x0001,
		OverTemperatureActive = 0x0002,
		FanOverVoltageActive = 0x0004,
		OverVoltageActive = 0x0008,
		VoltageImbalanceActive = 0x0010,
		CurrentImbalanceActive = 0x0020,
		UnderTemperatureActive = 0x0200,
		FlowSensorFailActive = 0x0400,
		PressureSensorFailActive = 0x0800,
		LeakDetectActive = 0x1000,
		SensorFailActive = 0x2000
	}
	/// <summary>
	/// Bits of the sensor setup register 4007 (SigmaFullPayload.SensorSetup): the low byte is
	/// the sensor count, bit 8 selects Celsius (SI) units.
	/// </summary>
	[Flags]
	public enum SigmaSensorSetup : ushort
	{
		Bit08_ConvertToCelcius = 0x0100
	}
	public enum SigmaSensorType : byte
	{
		/// <summary>
		/// Unknown is 0 and the sensor kinds count up from 1 to 7.
		/// </summary>
		Unknown = 0x0,
		Flow,
		Tank1_Temp,
		Tank1_Pressure,
		Tank2_Temp,
		Tank2_Pressure,
		Inlet_Temp,
		Outlet_Temp,
	}
	public enum SigmaSensorValueConfig : byte
	{
		Value = 0x00, MinValue = 0x01, MaxValue = 0x02
	}
	public enum SigmaConnectionModeType : int
	{
		/// <summary>
		/// The values are 3, 5 and 6, so any other number, such as 4, has no name.
		/// </summary>
		ThreePhase = 3,
		SinglePhaseA_C = 5,
		SinglePhaseA_BC = 6,
	}
}
