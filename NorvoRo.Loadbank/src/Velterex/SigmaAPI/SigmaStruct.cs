using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorvoRo.Loadbank;
using NorvoRo.Modbus;
using NorvoRo.Loadbank.Extracted;

#region Sigma Modbus Stuff

#region Register Documentation
/**

0x0000	????	BOOL	Nominal_Config	16 BIT	! : LOADBANK PARAMETERS : !
Nominal Volts	0x0001	????	USINT (UINT16)	16 BIT
Nominal Frequency	0x0002	????	USINT (UINT16)	16 BIT
Operating Volts	0x0003	????	USINT (UINT16)	16 BIT
Operating Frequency	0x0004	????	USINT (UINT16)	16 BIT
.ConnectionMode	0x0005	1	INT (UINT16) - 0 = NA | 1 = Single Phase, 2 = Three Phase Balanced, 3 = Three Phase Unbalanced	16 BIT	struct_Sigma2ConnectionModeType
.LoadbankCount	0x0006	1	USINT (UINT16)	16 BIT	UINT16 1-90
.SystemWatchdogSeconds	0x0007	1	USINT (UINT16)	16 BIT
.SensorSetup	0x0008	1	USINT (UINT16) Upper = Unit Config, Lower = SensorCount	16 BIT
.//00000001	Use SI Units for all output sensor settings
Upper = Unit Config, Lower = SensorCount struct_Sensor2_Config	00000002
00000004
0000FF00	Unused
000000FF	Qty 0-10, 0=Off, Sensor Numbers 1-10
//0xFF00	UINT8	UnitConfig	0x00FF	UINT8	SensorCount
.r8	0x0009	1		16 BIT	UINT16
.Status	0x000A	2	UDINT Status - !!!LSW MSW!!! struct_Sigma2Status	2x16 BIT	UDINT
	00000001	StartupComplete
	00000002	//Max Relays Equipped or Max loadbank via Sensor Setup
	00000004	//Loadbank Equipped ? //Check Sum Failure on Startup [NOT USED]
	00000008	//SPARE
	00000010	FaultActive? //Parameter Fail (Soft Bit)
	00000020	LoadbankSystemError
	00000040	//SPARE
	00000080	ActiveAlarm
	00000100	//See: LoadbankCount. Application program failure. Also consider using this bit in any application program failure.
	00000200	SerialErrorReg13
	00000400	//Not Used.
	00000800	//Not Used.
	00001000	LoadBankPowerActive
	00002000	LoadBankConnected
	00004000	Identify_ON
	00008000	//spare
	00010000	Page0_Active
	00020000	Page1_Active
	00040000	Page2_Active
	00080000	Page3_Active
	00100000	Page4_Active
	00200000	Page5_Active
	00400000	Page6_Active
	00800000	Page7_Active
	7F000000	//SPARE
	80000000	BootloaderActive
.Alarms	0x000C	2	UDINT Alarms - !!!LSW MSW!!! struct_Sigma2Alarms	2x16 BIT	UDINT
	00000001	SensorFail
	00000002	LeakDetect
	00000004	InputPresFail
	00000008	FlowSensFail
	00000010	TempUnder
	00000020	PhaseCurImbal
	00000040	PhaseVoltImbal
	00000080	TempOver
	00000100	OverVoltage
	00000200	FanOverVoltage
	00000400	AirFlowFailure
	FFFFF800	//SPARE
.VoltsAB	0x000E	2	DINT Voltage - !!!LSW MSW!!! struct_Sigma2Voltages	2x16 BIT	DINT
.VoltsBC	0x0010	2	DINT Voltage	2x16 BIT	DINT
.VoltsCA	0x0012	2	DINT Voltage	2x16 BIT	DINT
.VoltsAN	0x0014	2	DINT Voltage	2x16 BIT	DINT
.VoltsBN	0x0016	2	DINT Voltage	2x16 BIT	DINT
.VoltsCN	0x0018	2	DINT Voltage	2x16 BIT	DINT
.ActiveCurrentL1	0x001A	2	DINT Amps	2x16 BIT	DINT
.ActiveCurrentL2	0x001C	2	DINT Amps	2x16 BIT	DINT
.ActiveCurrentL3	0x001E	2	DINT Amps	2x16 BIT	DINT
.ReactiveCurrentL1	0x0020	2	DINT Amps	2x16 BIT	DINT
.ReactiveCurrentL2	0x0022	2	DINT Amps	2x16 BIT	DINT
.ReactiveCurrentL3	0x0024	2	DINT Amps	2x16 BIT	DINT
.CurrentA	0x0026	2	DINT Amps	2x16 BIT	DINT
.CurrentB	0x0028	2	DINT Amps	2x16 BIT	DINT
.CurrentC	0x002A	2	DINT Amps	2x16 BIT	DINT
.TotalPowerFactor	0x002C	1	INT Power Factor 0.00	16 BIT	INT
.Frequency	0x002D	1	USINT Frequency 00.00	16 BIT	USINT
.TotalWatts	0x002E	2	DINT Watts	2x16 BIT	DINT
.TotalVAR	0x0030	2	DINT VAR	2x16 BIT	DINT
.TotalVA	0x0032	2	DINT VA	2x16 BIT	DINT
.AppliedWatts	0x0034	2	UDINT Watts	2x16 BIT	UDINT
.AppliedVARl	0x0036	2	UDINT VAR	2x16 BIT	UDINT
.AppliedVARc	0x0038	2	UDINT VAR	2x16 BIT	UDINT
.RequestedWatts	0x003A	2	UDINT Watts	2x16 BIT	UDINT
.RequestedVARl	0x003C	2	UDINT VAR	2x16 BIT	UDINT
.RequestedVARc	0x003E	2	UDINT VAR	2x16 BIT	UDINT
.AvailableWatts	0x0040	2	UDINT Watts	2x16 BIT	UDINT
.AvailableVARl	0x0042	2	UDINT VAR	2x16 BIT	UDINT
.AvailableVARc	0x0044	2	UDINT VAR	2x16 BIT	UDINT
.MinimumStepWatts	0x0046	2	UDINT Watts	2x16 BIT	UDINT
.MinimumStepVARl	0x0048	2	UDINT VAR	2x16 BIT	UDINT
.MinimumStepVARc	0x004A	2	UDINT VAR	2x16 BIT	UDINT
.UniqueID48	0x004C	6	BYTE[6] Unique ID	6x8 BIT	BYTE[6]
!!!Reverse Bytes!!! x6	00000000	XXXXXXXX00XXXXXX Uses MAC Address
.ModelInfo	0x004F	1	USINT (UINT16)	16 BIT	ModelInfo Type
0x0050	Read Only	struct_Sigma2ModelInfo Upper limit with 3 Relays per board.
	iiiiiiii00111111 = 63 Rly
	iiiiiiii00101111 = 47 Rly
	iiiiiiii00011111 = 31 Rly
	iiiiiiii00001001 = 09 Rly
	//See: LoadbankCount, Lower upper limit (or unused bits - always 0) by placing dipswitches to off.
	111111ii00000000 = 63 Max Rly Equip
	001111ii00000000 = 47 Max Rly Equip
	000111ii00000000 = 31 Max Rly Equip
	000011ii00000000 = 09 Max Rly Equip
	Networking Base Address/OffSet
	iiiiiiXX00000000 = 0-255 - Base Network Address
	00XXXXii00000000 = 0-63 - OffSet - Added to Base [Uses Last address] Pictured only as 'I' will never be read from this. Address section of P-bytes.
	000001ii00000000 = 01 - sigma_IOModuleType_3PhLT !!!
	000010ii00000000 = 02 - sigma_IOModuleType_3Ph
	//000011ii00000000 == 03 - sigma_IOModuleType_Single
	//000100ii00000000 == 04 - sigma_IOModuleType_9outLT
	//000101ii00000000 == 05 - sigma_IOModuleType_26out
	//000110ii00000000 == 06 - sigma_IOModuleType_26outExtWD
	000100ii00000000 == 07 - sigma_IOModuleType_FanBoard
	000101ii00000000 = 08 - sigma_IOModuleType_LiquidCooling
	000110ii00000000 = 09 - sigma_IOModuleType_LiquidCoolingALLEXT
.LoadbankIdentify	0x0051	1	16 BIT	UINT16
.LoadbankVersion	0x0052	1	16 BIT	UINT16
.RESERVEDUnused	0x0053	10	16 BIT	UINT16

---- SIGMA LOWER LEVELS BEGIN HERE -- THE UPPER MAIN PROGRAM IS ABOVE IN BCD --

0x0070 t onwards-----MAIN PROGRAM REGISTER ASSIGNMENT SX



Logical Station Number	Assigned to each IO Rack - 0x2-??
Module Type	Assigned for each IO Module.MainPr	3 Ph LT Module (40028)	01
        Hardware -  	SMC has jumper for 'Logical Station Number'
        SMC ?

struct_SigmaStatusFlags
00000000000000000000000000000001	//SPARE
00000000000000000000000000000010	//SPARE
00000000000000000000000000000100	//SPARE
00000000000000000000000000001000	//SPARE
00000000000000000000000000010000	//SPARE
00000000000000000000000000100000	//SPARE
00000000000000000000000001000000	//SPARE
00000000000000000000000010000000	//SPARE
00000000000000000000000100000000	//SPARE
00000000000000000000001000000000	//SPARE
00000000000000000000010000000000	//SPARE
00000000000000000000100000000000	//SPARE
00000000000000000001000000000000	//SPARE
00000000000000000010000000000000	//SPARE
00000000000000000100000000000000	//SPARE
00000000000000001000000000000000	//SPARE
00000000000000010000000000000000	//SPARE
00000000000000100000000000000000	//SPARE
00000000000001000000000000000000	//SPARE
00000000000010000000000000000000	//SPARE
00000000000100000000000000000000	//SPARE
00000000001000000000000000000000	//SPARE
00000000010000000000000000000000	//SPARE
00000000100000000000000000000000	//SPARE
00000001000000000000000000000000	//SPARE
00000010000000000000000000000000	//SPARE
00000100000000000000000000000000	//SPARE
00001000000000000000000000000000	//SPARE
00010000000000000000000000000000	//SPARE
00100000000000000000000000000000	//SPARE
01000000000000000000000000000000	//SPARE
10000000000000000000000000000000	//SPARE

struct_Sigma2Alarms Bits
00000000000000000000000000000001	SensorFail
00000000000000000000000000000010	LeakDetect
00000000000000000000000000000100	InputPresFail
00000000000000000000000000001000	FlowSensFail
00000000000000000000000000010000	TempUnder
00000000000000000000000000100000	PhaseCurImbal
00000000000000000000000001000000	PhaseVoltImbal
00000000000000000000000010000000	TempOver
00000000000000000000000100000000	OverVoltage
00000000000000000000001000000000	FanOverVoltage
00000000000000000000010000000000	AirFlowFailure
11111111111111111111100000000000	SPARE


MACLT-CV	00000001
LiquidCooling	00000010
LiquidCoolingALLEXT	00000100
LiquidCoolingARCIO	00001000
//00000010	//struct_Sigma2Spare1
//00000100	//struct_Sigma2Spare2
//00001000	//struct_Sigma2Spare3
Identify_ModbusMiniTCP	00010000
Identify_SigmaService	00100000
Identify_Button	01000000

struct_Sigma2ConnectionMode
SIGMA_ConnectMode_SinglePhase	00000001
SIGMA_ConnectMode_ThreePhaseBalanced	00000010
SIGMA_ConnectMode_ThreePhaseUnBalanced	00000011




**/

#endregion

namespace Velterex.SigmaAPI
{
    public abstract class baseSigmaStruct : BaseLoadbankStruct
    {

        /// <summary>
        /// Values are truncated toward zero by the cast, not rounded. For example, 230.07 V times
        /// 10 gives 2300.7, which is sent as 2300. A product outside the target type's range gives
        /// no error.
        /// </summary>
        public static Byte[] bUI16(Double v, Double multiplier) { return NorvoRo.Modbus.abaseModbus.U16ToBytes((UInt16)(v * multiplier)); }
        public static Byte[] bI16(Double v, Double multiplier) { return NorvoRo.Modbus.abaseModbus.I16ToBytes((Int16)(v * multiplier)); }

        /// <summary>
        /// 32-bit values use the MSR word order, the same order the gUI32/gI32 readers use, so a
        /// register pair keeps the layout the device expects.
        /// </summary>
        public static Byte[] bUI32(Double v, Double multiplier) { return NorvoRo.Modbus.abaseModbus.U32ToBytes((UInt32)(v * multiplier), NorvoRo.Modbus.Variation.MSR); }
        public static Byte[] bI32(Double v, Double multiplier) { return NorvoRo.Modbus.abaseModbus.I32ToBytes((Int32)(v * multiplier), NorvoRo.Modbus.Variation.MSR); }

        /// <summary>
        /// Readers return the raw register scaled down by the divider. For example, a raw 2305 read
        /// with divider 10 gives 230.5.
        /// </summary>
        public static Double gUI32(Byte[] data, Int32 idx, Double divider) { return NorvoRo.Modbus.abaseModbus.ToU32(data, idx, NorvoRo.Modbus.Variation.MSR) / divider; }
        public static Double gI32(Byte[] data, Int32 idx, Double divider) { return NorvoRo.Modbus.abaseModbus.ToI32(data, idx, NorvoRo.Modbus.Variation.MSR) / divider; }
        public static Double gUI16(Byte[] data, Int32 idx, Double divider) { return NorvoRo.Modbus.abaseModbus.ToUI16(data, idx) / divider; }
        public static Double gI16(Byte[] data, Int32 idx, Double divider) { return NorvoRo.Modbus.abaseModbus.ToI16(data, idx) / divider; }
       
        /// <summary>
        /// Matches exactly one flag value. A combination such as SensorFail together with
        /// LeakDetect falls to the default branch, which shows the enum text and the raw value as
        /// eight hex digits. Callers wanting one text per alarm must pass the flags one at a time.
        /// </summary>
        public static String GetAlarmDescription(SigmaAlarmFlags saf)
        {
            String rv = "";

            switch (saf)
            {
                case SigmaAlarmFlags.SensorFailActive:
                    rv = "Sensor Failure";
                    break;
                case SigmaAlarmFlags.LeakDetectActive:
                    rv = "Leak Detected";
                    break;
                case SigmaAlarmFlags.PressureSensorFailActive:
                    rv = "Pressure Sensor Failure";
                    break;
                case SigmaAlarmFlags.FlowSensorFailActive:
                    rv = "Flow Sensor Failure";
                    break;
                case SigmaAlarmFlags.UnderTemperatureActive:
                    rv = "Under Temperature";
                    break;
                case SigmaAlarmFlags.CurrentImbalanceActive:
                    rv = "Three-Phase Current is not balanced";
                    break;
                case SigmaAlarmFlags.VoltageImbalanceActive:
                    rv = "Three-Phase Voltage is not balanced";
                    break;
                case SigmaAlarmFlags.OverVoltageActive:
                    rv = "Voltage Warning: Voltage exceeds allowed volts";
                    break;
                case SigmaAlarmFlags.FanOverVoltageActive:
                    // The trailing ": " is part of the returned text, so callers may append a
                    // detail after it.
                    rv = "Fan Motor Overvoltage: ";
                    break;
                case SigmaAlarmFlags.OverTemperatureActive:
                    rv = "Over Temperature";
                    break;
                case SigmaAlarmFlags.AirFailureActive:
                    rv = "Air Flow Failure";
                    break;
                default:
                    rv = "Unknown Alarm: " + saf.ToString() + "[0x" + ((UInt32)saf).ToString("X8") + "]";
                    break;
            }

            return rv;
        }

        //Used to get TrimmedStatus, used to get a **used** short-handle (in Hex).. see: ToString()
        public static SigmaStatusFlags AllFlags()
        {
            // Starts at zero and ORs in every declared enum value. The result is the mask of all
            // named status bits, and undeclared bits stay clear.
            SigmaStatusFlags rv = (SigmaStatusFlags)0;

            Array AllValues = Enum.GetValues(typeof(SigmaStatusFlags));
            foreach (SigmaStatusFlags f in AllValues)
                rv |= f;
            
            return rv;
        }


    }

    

    /// <summary>
    /// Decodes and encodes the whole register block. The first nine registers are 16-bit and most
    /// later ones are 32-bit pairs. Field order here must match the register order exactly, because
    /// both ParseBytes and ToBytes walk it in sequence with no offsets.
    /// </summary>
    public class SigmaFullPayload : baseSigmaStruct
    {
        public Boolean isGlobal = false;


        /// <summary>
        /// 162 is the total of the fields read in order: 9 single registers (18 bytes), status and
        /// alarms (8), six voltages (24), nine currents (36), power factor and frequency (4), three
        /// totals (12), twelve capacity values (48), the unique ID (6) and three trailing registers
        /// (6).
        /// </summary>
        public const Int32 ExpectedBytes = 162; //0xA2 bytes
        /// <summary>
        /// Measured values start as NaN, so an unparsed payload shows NaN rather than a believable
        /// zero.
        /// </summary>
        public Double NominalVolts = Double.NaN;
        public Double NominalFrequency = Double.NaN;
        public Double OperatingVolts = Double.NaN;
        public Double OperatingFrequency = Double.NaN;
        public SigmaConnectionModeType ConnectionMode = SigmaConnectionModeType.ThreePhase;
        public UInt16 LoadbankCount = 0;
        public UInt16 SystemWatchdogSeconds = 0;
        public UInt16 SensorSetup = 0; //upper = SensorUnit, lower = SensorCount (lower = 'AllSensorCount', upper as 'AllSensorUnitType')
        public UInt16 r8 = 0;
        public SigmaStatusFlags Status = (SigmaStatusFlags)0;
        public SigmaAlarmFlags Alarms = (SigmaAlarmFlags)0;

        public Double VoltsAB = Double.NaN;
        public Double VoltsBC = Double.NaN;
        public Double VoltsCA = Double.NaN;
        public Double VoltsAN = Double.NaN;
        public Double VoltsBN = Double.NaN;
        public Double VoltsCN = Double.NaN;

        public Double ActiveCurrentL1 = Double.NaN;
        public Double ActiveCurrentL2 = Double.NaN;
        public Double ActiveCurrentL3 = Double.NaN;
        public Double ReactiveCurrentL1 = Double.NaN;
        public Double ReactiveCurrentL2 = Double.NaN;
        public Double ReactiveCurrentL3 = Double.NaN;

        public Double CurrentA = Double.NaN;
        public Double CurrentB = Double.NaN;
        public Double CurrentC = Double.NaN;

        public Double TotalPowerFactor = Double.NaN;
        public Double Frequency = Double.NaN;
        public Double TotalWatts = Double.NaN;
        public Double TotalVAR = Double.NaN;
        public Double TotalVA = Double.NaN;

        public Double AppliedWatts = Double.NaN;
        public Double AppliedVARl = Double.NaN;
        public Double AppliedVARc = Double.NaN;

        public Double RequestedWatts = Double.NaN;
        public Double RequestedVARl = Double.NaN;
        public Double RequestedVARc = Double.NaN;

        public Double AvailableWatts = Double.NaN;
        public Double AvailableVARl = Double.NaN;
        public Double AvailableVARc = Double.NaN;

        public Double MinimumStepWatts = Double.NaN;
        public Double MinimumStepVARl = Double.NaN;
        public Double MinimumStepVARc = Double.NaN;

        public Byte[] UniqueID48 = new Byte[6];
        public UInt16 ModelInfo = 0; //upper = Networking Address, Lower = Model Info
        public UInt16 LoadbankIdentify = 0;
        public UInt16 LoadbankVersion = 0;

        /// <summary>
        /// Only the three line-to-line voltages are averaged; the line-to-neutral ones are left
        /// out. The property returns NaN until a parse has succeeded.
        /// </summary>
        public Double AverageVoltage { get { return this.ValidParse == ValidParseEnum.TRUE ? (VoltsAB + VoltsBC + VoltsCA) / 3.0d : Double.NaN; } }
        public Double AverageCurrent { get { return this.ValidParse == ValidParseEnum.TRUE ? (CurrentA + CurrentB + CurrentC) / 3.0d : Double.NaN; } }
        /// <summary>
        /// TotalWatts is held in watts after parsing, so dividing by 1000 gives kW.
        /// </summary>
        public Double KW { get { return TotalWatts / 1000d; } }
        public Double KVAR { get { return TotalVAR / 1000d; } }
        public Double KVA { get { return TotalVA / 1000d; } }
        /// <summary>
        /// Always 32 characters, with bit 0 as the rightmost character.
        /// </summary>
        public String AlarmsBinary { get { return Convert.ToString((UInt32)Alarms, 2).PadLeft(32, '0'); } }

        //l=Lagging, c=Leading
        public Double AvailableVAR { get { return AvailableVARl - AvailableVARc; } }
        /// <summary>
        /// Lagging minus leading, so a net leading value comes out negative.
        /// </summary>
        public Double AppliedVAR { get { return AppliedVARl - AppliedVARc; } }
        public Double RequestedVAR { get { return RequestedVARl - RequestedVARc; } }
        public Double MinimumStepVAR { get { return MinimumStepVARl - MinimumStepVARc; } }

        public String MAC { get { return ByteManip.ByteArrayToHEXString(UniqueID48, 0, UniqueID48.Length, ""); } }
        /// <summary>
        /// The separator may follow the last byte, so one trailing colon is removed to get the form
        /// "AA:BB:..".
        /// </summary>
        public String MACColons { get { String rv = ByteManip.ByteArrayToHEXString(UniqueID48, 0, UniqueID48.Length, ":"); if (rv.EndsWith(":")) { rv = rv.Remove(rv.Length - 1); } return rv; } }
        /// <summary>
        /// The lower byte of ModelInfo is the model number and the upper byte is the network
        /// address.
        /// </summary>
        public Byte iModel { get { return (Byte)(ModelInfo & 0xFF); } }
        /// <summary>
        /// Only 1 and 2 have names; any other model byte is shown as its number.
        /// </summary>
        public String Model { get { int rv = ModelInfo & 0xFF; String sv = rv.ToString() ?? ""; if (rv == 1) { sv = "SigmaLT"; } else if (rv == 2) { sv = "Sigma2"; } return sv; } }
        public String SigmaNetworkAddress { get { return (((ModelInfo & 0xFF00) >> 8)).ToString() ?? ""; } }


        public Boolean StatusCheck(SigmaStatusFlags Flag) { return Status.HasFlag(Flag); }
        public Boolean AlarmCheck(SigmaAlarmFlags Flag) { return Alarms.HasFlag(Flag); }

        /// <summary>
        /// Clears bits that have no enum name, so the enum's ToString lists flag names instead of
        /// falling back to a bare number.
        /// </summary>
        public SigmaStatusFlags TrimmedStatus
        {
            get
            {
                UInt32 AllFlagsInt = (UInt32)AllFlags();
                return ((SigmaStatusFlags)(((UInt32)Status) & AllFlagsInt));
            }
        }

        /// <summary>
        /// True when any alarm bit is set, including bits with no enum name, or when the
        /// FaultActive status bit is set.
        /// </summary>
        public Boolean isAlarmsOrFaulted
        {
            get
            {
                Boolean Faulted = StatusCheck(SigmaStatusFlags.FaultActive);
                Boolean HasAlarms = ((UInt32)this.Alarms) != 0;
                return HasAlarms || Faulted;
            }
        }

        /// <summary>
        /// The lower byte of SensorSetup is the sensor count and the upper byte is the unit
        /// configuration. Bit 0 of the unit byte selects SI units.
        /// </summary>
        public Int32 SensorCount { get { return (SensorSetup & 0xFF); } }
        public Int32 SensorUnit { get { return (SensorSetup & 0xFF00) >> 8; } }
        public Boolean GlobalSensorUnitIsSI { get { return (SensorUnit & 0x00000001) > 0; } }

        //expects 502 as 5.02
        public Double LoadbankFirmwareVersion { get { return LoadbankVersion / 100.0d; } }




        /// <summary>
        /// Does nothing when data is null or fewer than ExpectedBytes remain after StartingIDX. In
        /// that case the fields keep their earlier values and ValidParse is not set. Each read
        /// advances idx by its own width, so an added or removed field shifts every field after it.
        /// </summary>
        public void ParseBytes(Byte[] data, Int32 StartingIDX)
        {
            Int32 idx = StartingIDX;

            if (data != null && (data.Length - StartingIDX) >= ExpectedBytes)
            {
                //0-3
                this.NominalVolts = gUI16(data, idx, 1.0d); idx += 2;
                this.NominalFrequency = gUI16(data, idx, 1.0d); idx += 2;
                this.OperatingVolts = gUI16(data, idx, 1.0d); idx += 2;
                this.OperatingFrequency = gUI16(data, idx, 1.0d); idx += 2;
                //4
                this.ConnectionMode = (SigmaConnectionModeType)abaseModbus.ToUI16(data, idx); idx += 2; //from 1...
                this.LoadbankCount = abaseModbus.ToUI16(data, idx); idx += 2;
                this.SystemWatchdogSeconds = abaseModbus.ToUI16(data, idx); idx += 2;
                this.SensorSetup = abaseModbus.ToUI16(data, idx); idx += 2;
                //8 (yes, one-of-each, 9)
                this.r8 = abaseModbus.ToUI16(data, idx); idx += 2;
                // Status and alarms are each 32-bit register pairs read in MSR order, as the other
                // 32-bit fields are.
                this.Status = (SigmaStatusFlags)abaseModbus.ToU32(data, idx, Variation.MSR); idx += 4;
                this.Alarms = (SigmaAlarmFlags)abaseModbus.ToU32(data, idx, Variation.MSR); idx += 4;
                //E
                this.VoltsAB = gUI32(data, idx, 10.0d); idx += 4;
                this.VoltsBC = gUI32(data, idx, 10.0d); idx += 4;
                this.VoltsCA = gUI32(data, idx, 10.0d); idx += 4;
                this.VoltsAN = gUI32(data, idx, 10.0d); idx += 4;
                this.VoltsBN = gUI32(data, idx, 10.0d); idx += 4;
                this.VoltsCN = gUI32(data, idx, 10.0d); idx += 4;
                //1A
                this.ActiveCurrentL1 = gI32(data, idx, 100.0d); idx += 4;
                this.ActiveCurrentL2 = gI32(data, idx, 100.0d); idx += 4;
                this.ActiveCurrentL3 = gI32(data, idx, 100.0d); idx += 4;
                this.ReactiveCurrentL1 = gI32(data, idx, 100.0d); idx += 4;
                this.ReactiveCurrentL2 = gI32(data, idx, 100.0d); idx += 4;
                this.ReactiveCurrentL3 = gI32(data, idx, 100.0d); idx += 4;
                //26
                this.CurrentA = gI32(data, idx, 100.0d); idx += 4;
                this.CurrentB = gI32(data, idx, 100.0d); idx += 4;
                this.CurrentC = gI32(data, idx, 100.0d); idx += 4;
                //2C
                this.TotalPowerFactor = gI16(data, idx, 100.0d); idx += 2;
                this.Frequency = gUI16(data, idx, 100.0d); idx += 2;
                // The raw value is read in hundredths of a kilounit and then multiplied by 1000.
                // The net result is raw times 10 in watts; for example, a raw 1234 gives 12340 W.
                this.TotalWatts = gI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.TotalVAR = gI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.TotalVA = gI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                //34
                this.AppliedWatts = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.AppliedVARl = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.AppliedVARc = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                //3A
                this.RequestedWatts = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.RequestedVARl = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.RequestedVARc = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                //40
                this.AvailableWatts = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.AvailableVARl = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.AvailableVARc = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                //46
                this.MinimumStepWatts = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.MinimumStepVARl = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                this.MinimumStepVARc = gUI32(data, idx, 100.0d) * 1000.0d; idx += 4;
                //4C
                Array.Copy(data, idx, this.UniqueID48, 0, 6); idx += 6;
                //52
                this.ModelInfo = abaseModbus.ToUI16(data, idx); idx += 2;
                this.LoadbankIdentify = abaseModbus.ToUI16(data, idx); idx += 2;
                this.LoadbankVersion = abaseModbus.ToUI16(data, idx); idx += 2;



                // Set only after every field has been read. Properties such as AverageVoltage rely
                // on this flag.
                this.ValidParse = ValidParseEnum.TRUE;
            }
        }

        /// <summary>
        /// Writes the fields in the same order ParseBytes reads them, giving ExpectedBytes bytes in
        /// total.
        /// </summary>
        public byte[] ToBytes()
        {
            System.Collections.Generic.List<Byte> rv = new System.Collections.Generic.List<byte>();
            Variation MsrLsrSetting = Variation.MSR;

            // The nominal and operating values are truncated to whole units, matching the divider
            // of 1 used when parsing.
            rv.AddRange(abaseModbus.U16ToBytes((UInt16)this.NominalVolts));
            rv.AddRange(abaseModbus.U16ToBytes((UInt16)this.NominalFrequency));
            rv.AddRange(abaseModbus.U16ToBytes((UInt16)this.OperatingVolts));
            rv.AddRange(abaseModbus.U16ToBytes((UInt16)this.OperatingFrequency));

            rv.AddRange(abaseModbus.U16ToBytes((UInt16)this.ConnectionMode));
            rv.AddRange(abaseModbus.U16ToBytes(this.LoadbankCount));
            rv.AddRange(abaseModbus.U16ToBytes(this.SystemWatchdogSeconds));
            rv.AddRange(abaseModbus.U16ToBytes(this.SensorSetup));
            rv.AddRange(abaseModbus.U16ToBytes(this.r8));

            rv.AddRange(abaseModbus.U32ToBytes((UInt32)this.Status, MsrLsrSetting));
            rv.AddRange(abaseModbus.U32ToBytes((UInt32)this.Alarms, MsrLsrSetting));

            rv.AddRange(bUI32(VoltsAB, 10.0d));
            rv.AddRange(bUI32(VoltsBC, 10.0d));
            rv.AddRange(bUI32(VoltsCA, 10.0d));
            rv.AddRange(bUI32(VoltsAN, 10.0d));
            rv.AddRange(bUI32(VoltsBN, 10.0d));
            rv.AddRange(bUI32(VoltsCN, 10.0d));

            rv.AddRange(bI32(ActiveCurrentL1, 100.0d));
            rv.AddRange(bI32(ActiveCurrentL2, 100.0d));
            rv.AddRange(bI32(ActiveCurrentL3, 100.0d));
            rv.AddRange(bI32(ReactiveCurrentL1, 100.0d));
            rv.AddRange(bI32(ReactiveCurrentL2, 100.0d));
            rv.AddRange(bI32(ReactiveCurrentL3, 100.0d));

            rv.AddRange(bI32(CurrentA, 100.0d));
            rv.AddRange(bI32(CurrentB, 100.0d));
            rv.AddRange(bI32(CurrentC, 100.0d));

            rv.AddRange(bI16(TotalPowerFactor, 100.0d));
            rv.AddRange(bUI16(Frequency, 100.0d));
            rv.AddRange(bI32(TotalWatts, 0.1d));
            rv.AddRange(bI32(TotalVAR, 0.1d));
            rv.AddRange(bI32(TotalVA, 0.1d));

            rv.AddRange(bUI32(AppliedWatts, 0.1d));
            rv.AddRange(bUI32(AppliedVARl, 0.1d));
            rv.AddRange(bUI32(AppliedVARc, 0.1d));

            rv.AddRange(bUI32(RequestedWatts, 0.1d));
            rv.AddRange(bUI32(RequestedVARl, 0.1d));
            rv.AddRange(bUI32(RequestedVARc, 0.1d));

            rv.AddRange(bUI32(AvailableWatts, 0.1d));
            rv.AddRange(bUI32(AvailableVARl, 0.1d));
            rv.AddRange(bUI32(AvailableVARc, 0.1d));

            rv.AddRange(bUI32(MinimumStepWatts, 0.1d));
            rv.AddRange(bUI32(MinimumStepVARl, 0.1d));
            rv.AddRange(bUI32(MinimumStepVARc, 0.1d));

            // UniqueID48 is written as it stands, so it must hold exactly 6 bytes to keep the
            // later fields in place.
            rv.AddRange(this.UniqueID48);
            rv.AddRange(abaseModbus.U16ToBytes(this.ModelInfo));
            rv.AddRange(abaseModbus.U16ToBytes(this.LoadbankIdentify));
            rv.AddRange(abaseModbus.U16ToBytes(this.LoadbankVersion));


            return rv.ToArray();
        }

        /// <summary>
        /// Converts to the generic payload type. Values are narrowed to float, and the command and
        /// applied figures are truncated to Int32. The VAR figures passed on are net values:
        /// lagging minus leading.
        /// </summary>
        public NorvoRo.Loadbank.LoadbankPayloadData To_iLBPayload()
        {
            SigmaFullPayload sfp = this;
            return new LoadbankPayloadData()
            {
                VoltsAB = (float)sfp.VoltsAB,
                VoltsBC = (float)sfp.VoltsBC,
                VoltsCA = (float)sfp.VoltsCA,

                CurrentA = (float)sfp.CurrentA,
                CurrentB = (float)sfp.CurrentB,
                CurrentC = (float)sfp.CurrentC,

                Frequency = (float)sfp.Frequency,
                TotalWatts = (float)sfp.TotalWatts,
                TotalVAR = (float)sfp.TotalVAR,
                TotalVA = (float)sfp.TotalVA,
                TotalPowerFactor = (float)sfp.TotalPowerFactor,


                supportsVARVA = true,


                cmdwatts = (Int32)sfp.RequestedWatts,
                cmdvars = (Int32)sfp.RequestedVAR,
                appwatts = (Int32)sfp.AppliedWatts,
                appvars = (Int32)sfp.AppliedVAR,

                ValidParse = ValidParseEnum.TRUE
            };
        }

        /// <summary>
        /// The loadbank count and watchdog are shown only for a global payload, and the firmware
        /// version only for a non-global one. When the parse has failed, a failure line comes first
        /// and the fields follow with their NaN or earlier values.
        /// </summary>
        public new String eToString(Boolean MACLineAtTop = false)
        {
            StringBuilder rv = new StringBuilder("");

            if (this.ValidParse != ValidParseEnum.TRUE) { rv.AppendLine("***PARSE FAIL***"); }

            String MACLine = String.Format("UID: {0}, [{1}][{2}]", this.MACColons, this.Model, this.SigmaNetworkAddress);
            if (MACLineAtTop) { rv.AppendLine(MACLine); }
            rv.AppendFormat("Nom: {0}V @ {1}Hz (Op: {2}V @ {3}Hz)", NominalVolts, NominalFrequency, OperatingVolts, OperatingFrequency).AppendLine();
            rv.AppendFormat("Mode: {0}", this.ConnectionMode);
            if (this.isGlobal) 
            { 
                rv.AppendFormat(", LB Count: {0}", LoadbankCount); 
                rv.AppendFormat(", SysWatchdog: {0}s", SystemWatchdogSeconds);
            }

            rv.AppendFormat(", IDActive: {0}", LoadbankIdentify);
            rv.AppendFormat(", Sensors: 0x{0:X4}", SensorSetup).AppendLine();
            rv.AppendFormat("Status: [{0}]", this.TrimmedStatus).AppendLine();
            rv.AppendFormat("Alarms: [{0}]", this.Alarms).AppendLine();
            rv.AppendFormat("Volts: {0:0.0##} / {1:0.0##} / {2:0.0##} ", VoltsAB, VoltsBC, VoltsCA).AppendLine();
            rv.AppendFormat("Amps: {0:0.0##} / {1:0.0##} / {2:0.0##} ", CurrentA, CurrentB, CurrentC).AppendLine();
            rv.AppendFormat("Power: {0:0.0##} / {1:0.0##} / {2:0.0##} ", KW, KVAR, KVA).AppendLine();
            rv.AppendFormat("{0:0.0##}Hz, PF: {1} ", Frequency, this.TotalPowerFactor).AppendLine();
            rv.AppendFormat("Capacity: {0:0.0##} / [{1:0.0##} / {2:0.0##}] ", AvailableWatts / 1000.0d, AvailableVARl / 1000.0d, AvailableVARc / 1000.0d);
            rv.AppendFormat("  (Minimum: {0:0.0##} / [{1:0.0##} / {2:0.0##}]) ", MinimumStepWatts / 1000.0d, MinimumStepVARl / 1000.0d, MinimumStepVARc / 1000.0d).AppendLine();
            rv.AppendFormat("Requested: {0:0.0##} / [{1:0.0##} / {2:0.0##}] ", RequestedWatts / 1000.0d, RequestedVARl / 1000.0d, RequestedVARc / 1000.0d);
            rv.AppendFormat("  (Applied: {0:0.0##} / [{1:0.0##} / {2:0.0##}]) ", AppliedWatts / 1000.0d, AppliedVARl / 1000.0d, AppliedVARc / 1000.0d).AppendLine();
            if (!this.isGlobal) { rv.AppendFormat("LB Version: {0:0.00}", this.LoadbankFirmwareVersion).AppendLine(); }//in x.xx format
            if (!MACLineAtTop) { rv.AppendLine(MACLine); }

            // Trim removes the final line break left by AppendLine.
            return rv.ToString().Trim();
        }

        public override String ToString() { return this.eToString(); }

    }

    /// <summary>
    /// Payload of MODBUS 0xB4 request
    /// </summary>
    public class SigmaSingleSensor
    {
        public Boolean ValueIsOk = false;
        public Double Value = Double.NaN;
        public SigmaSensorType SensorType = SigmaSensorType.Unknown;
        public SigmaSensorValueConfig SensorValueType = SigmaSensorValueConfig.Value;

        public SigmaSingleSensor()
        {
        }


        /// <summary>
        /// The lower byte of Config is the sensor type and the upper byte is the value kind. Value
        /// is sent in tenths, so a raw 725 gives 72.5. A marker value that fails ValIsOk is still
        /// divided and stored, and ValueIsOk shows whether it can be used.
        /// </summary>
        public SigmaSingleSensor(Int16 Value, UInt16 Config)
        {
            /**
             SensorValueIsOk = 0x8000, ValSignByte = 0x80 //Nothing attached if Config Type + ValSignByte: Flow Disabled (0x80), Pressure (0x82), Temp (0x83), Flow Disabled (0x86), Temp Disabled (0x87)
             Is the ValSignByte always seemingly SensorValueIsOk + the Config.MSB? - Only up to nine?
            **/
            this.ValueIsOk = ValIsOk(Value);
            this.Value = Value / 10.0d;
            this.SensorType = (SigmaSensorType)(Byte)(Config & 0xFF);
            this.SensorValueType = (SigmaSensorValueConfig)(Byte)(Config >> 8);
        }

        /// <summary>
        /// Returns {low, high}. Types not listed keep the caller's defaults dAL and dAH.
        /// </summary>
        public static Double[] GetAlarmLowHighFromType(SigmaSingleSensor SSS, Double dAL, Double dAH)
        {
            Double al = dAL;
            Double ah = dAH;

            switch (SSS.SensorType)
            {
                case SigmaSensorType.Tank1_Pressure:
                case SigmaSensorType.Tank2_Pressure:
                    al = -10.0d;
                    ah = 70.0d;
                    break;
                case SigmaSensorType.Tank1_Temp:
                case SigmaSensorType.Tank2_Temp:
                    al = 32.0d;
                    ah = 180.0d;
                    break;
                case SigmaSensorType.Flow:
                    al = 66.0d;
                    ah = 300.0d;
                    break;

                    //Unsure of values
                case SigmaSensorType.Inlet_Temp:
                    al = 32.0d;
                    ah = 120.0d;
                    break;
                case SigmaSensorType.Outlet_Temp:
                    al = 32.0d;
                    ah = 180.0d;
                    break;

            }

            return new Double[] { al, ah };
        }

        /// <summary>
        /// If the sensor value is metric or the PC choosen (unused - internal), convert to the 'SigmaApi-Universal-SI-Value'
        /// </summary>
        /// <param name="AnyVal">AnyVal is the any value to SI for calculations that need it (alarm limits?)</param>
        /// <returns></returns>
        public static Double ToSIValue(SigmaSensorType pertype, Double AnyVal)
        {
            // An unknown type, or a pressure unit string that matches none of the three exact
            // spellings, returns the input unchanged. The unit comparisons are case-sensitive.
            Double AnyValSI = AnyVal;
            if (pertype == SigmaSensorType.Flow)
            {
                AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.GPM_2_LPM(AnyVal);
            }
            else if (pertype == SigmaSensorType.Inlet_Temp ||
                     pertype == SigmaSensorType.Outlet_Temp ||
                     pertype == SigmaSensorType.Tank1_Temp ||
                     pertype == SigmaSensorType.Tank2_Temp)
            {
                AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.F_2_C(AnyVal);
            }
            else if (pertype == SigmaSensorType.Tank1_Pressure ||
                     pertype == SigmaSensorType.Tank2_Pressure)
            {
                if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "PSI")
                {
                    AnyValSI = AnyVal; //No Conversion Since PSI is PSI
                }
                else if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "kPA")
                {
                    AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.PSI_2_kPa(AnyVal);
                }
                else if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "BAR")
                {
                    AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.PSI_2_BAR(AnyVal);
                }
            }
            else
            {
                Console.WriteLine(DateTime.Now.ToString() + " ::: SigmaSingleSensor.ToSIValue() unknown type: " + pertype.ToString());
            }

            return AnyValSI;
        }

        /// <summary>
        /// If the sensor value is metric or the PC choosen, convert to the 'SigmaApi-Universal-SI-Value'
        /// </summary>
        /// <param name="pertype">Sensor Type</param>
        /// <param name="AnyVal">Sensor Value being Changed</param>
        /// <returns></returns>
        public static Double FromSIValue(SigmaSensorType pertype, Double AnyVal)
        {
            // This is the inverse of ToSIValue: it converts back to GPM, °F and PSI. Unmatched
            // types and unmatched unit strings return the input unchanged.
            Double AnyValSI = AnyVal;
            if (pertype == SigmaSensorType.Flow)
            {
                AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.LPM_2_GPM(AnyVal);
            }
            else if (pertype == SigmaSensorType.Inlet_Temp ||
                     pertype == SigmaSensorType.Outlet_Temp ||
                     pertype == SigmaSensorType.Tank1_Temp ||
                     pertype == SigmaSensorType.Tank2_Temp)
            {
                AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.C_2_F(AnyVal);
            }
            else if (pertype == SigmaSensorType.Tank1_Pressure ||
                     pertype == SigmaSensorType.Tank2_Pressure)
            {
                if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "PSI")
                {
                    AnyValSI = AnyVal; //No Conversion Since PSI is PSI
                }
                else if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "kPA")
                {
                    AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.kPa_2_PSI(AnyVal);
                }
                else if (NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit == "BAR")
                {
                    AnyValSI = NorvoRo.Common.HybridSensors.abaseSensor.BAR_2_PSI(AnyVal);
                }
            }
            else
            {
                Console.WriteLine(DateTime.Now.ToString() + " ::: SigmaSingleSensor.FromSIValue() unknown type: " + pertype.ToString());
            }

            return AnyValSI;
        }


        public Double ToSIValue(Double AnyVal) { return SigmaSingleSensor.ToSIValue(this.SensorType, AnyVal); }
        public Double ToFreedomValue(Double AnyVal) { return SigmaSingleSensor.FromSIValue(this.SensorType, AnyVal); }

        public static String Unit4Type(SigmaSensorType sst, Boolean SIUnit = false)
        {
            String rv = "";

            switch (sst)
            {
                case SigmaSensorType.Flow:
                    rv = SIUnit ? "LPM" : "GPM";
                    break;
                case SigmaSensorType.Tank1_Temp:
                case SigmaSensorType.Tank2_Temp:
                case SigmaSensorType.Inlet_Temp:
                case SigmaSensorType.Outlet_Temp:
                    rv = SIUnit ? "°C" : "°F";
                    break;
                case SigmaSensorType.Tank1_Pressure:
                case SigmaSensorType.Tank2_Pressure:
                    // The SI pressure unit comes from the same shared setting that the conversions
                    // read, so the label and the converted value agree.
                    rv = SIUnit ? NorvoRo.Common.HybridSensors.abaseSensor.MetricPeopleUseWhatPressureUnit : "PSI";
                    break;
                default:
                case SigmaSensorType.Unknown:
                    rv = "";
                    break;
            }

            return rv;
        }

        /// <summary>
        /// A value whose first encoded byte is 0x80 and whose second byte is 2, 3, 4, 6 or 7 is a
        /// status marker, not a reading. Any other value, including other bytes after 0x80, counts
        /// as valid.
        /// </summary>
        public static Boolean ValIsOk(Int16 Value)
        {
            Boolean rv = true;
            Byte[] ValBytes = abaseModbus.I16ToBytes(Value);

            //Not a range value, always 0x2, 0x3, 0x4, 0x6, 0x7
            if (ValBytes[0] == 0x80)
            {
                if (ValBytes[1] == 0x02 || ValBytes[1] == 0x03 || ValBytes[1] == 0x04 || ValBytes[1] == 0x06 || ValBytes[1] == 0x07)
                { rv = false; }
            }

            return rv;
        }

    }



}

#endregion
