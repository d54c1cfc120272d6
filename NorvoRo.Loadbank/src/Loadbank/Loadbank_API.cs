using System;

namespace NorvoRo.Loadbank
{
	#region Enums
	public enum LogEntryStatus : int
	{
		ESomething1 = -3, ESomething2 = -2, ESomething3 = -1, Good = 0
	}
	[Flags]
	public enum EmuRestartCause : int
	{
		Normal = 0,
		/// <summary>
		/// These are independent cause bits, so one restart can report several at once.
		/// </summary>
		SYSCTL_CAUSE_HSRVREQ = 0x1000,
		SYSCTL_CAUSE_HIB = 0x0040,
		SYSCTL_CAUSE_WDOG1 = 0x0020,
		SYSCTL_CAUSE_SW = 0x0010,
		SYSCTL_CAUSE_WDOG0 = 0x0008,
		SYSCTL_CAUSE_BOR = 0x0004,
		SYSCTL_CAUSE_POR = 0x0002,
		SYSCTL_CAUSE_EXT = 0x0001
	}


	/// <summary>
	/// Documented first in PAL-0066.2 project.htf, DiagCode.h <br/>
	/// EA.H
	/// </summary>
	public enum lbCMDS : uint
	{
		/// <summary>
		/// Codes are grouped in hundreds by function and mostly step by 2, so they must stay stable
		/// with the device firmware.
		/// </summary>
		LBCMD_GET_PAYLOADDATA = 10110, // LB_PAYLOADDATA
		LBCMD_GET_MODELDATA = 10112, // LB_MODELDATA

		LBCMD_GET_SOFTIOSTATE = 10210, // NAPICSTAT
		LBCMD_GET_CONFIG = 10212, // GCONFIG_RWPage  BOTH=CONFIG_RP - LB_CONFIG
		LBCMD_GET_LBINFO = 10214, // LBINFO

		LBCMD_SET_SOFTIOSTATE = 11210, // SET_GEN_LB
		LBCMD_SET_CONFIG = 11212, // LB_PAYLOAD::sccConfig
		LBCMD_GET_ARBITRARYSTORAGE = 11214, // LB_PAYLOAD::sccConfig
		LBCMD_SET_ARBITRARYSTORAGE = 11216, // LB_PAYLOAD::sccConfig
		LBCMD_SET_DIAGMODE = 11218, // SET_GEN_LB
		LBCMD_GET_DIAGMODE = 11220, // SET_GEN_LB

		LBCMD_GET_DATETIME = 11300, // RTC
		LBCMD_SET_DATETIME = 11302, // RTC

		LBCMD_GET_PERIPHCONFIG = 11350, // REQ_PERIPH_ACTION
		LBCMD_SET_PERIPHCONFIG = 11352, // REQ_PERIPH_ACTION
		LBCMD_GET_PERIPHVALS = 11354, // REQ_PERIPH_ACTION

		LBCMD_GET_LOGENTRY = 11400, // ELOG_ENTRY
		LBCMD_CLEAR_LOGS = 11402, // ELOG_CMD
		LBCMD_GET_SYSLOGENTRIES = 11404, // ELOG_ENTRY

		LBCMD_GET_METER_LOG = 11410, // GET_METERLOG_STRUCT
		LBCMD_CLEAR_METER_LOG = 11412,
		LBCMD_GET_METERFILE_LOG = 11414,

		LBCMD_CLEAR_PERIPH_LOG = 11416,
		LBCMD_GET_PERIPHFILE_LOG = 11418,


		LBCMD_GET_RELAYCOUNTS = 11500, // SET_GEN_RELAY
		LBCMD_CLEAR_RELAYCOUNTS = 11502, // SET_GEN_RELAY

		LBCMD_GET_ONBOARDTEMP = 11600, // OnBoardTemp
		LBCMD_GET_PALVERSION = 11604, // OnBoardTemp
		LBCMD_GET_BOOTLOADER_VER = 11606, // GENC_ST


		LBCMD_SET_DIRECTIO = 11700, // GENC_ST
		LBCMD_GET_RELAYSTATUS = 11702, // GETRELAYSTATUS
		LBCMD_GETDIRECTINPUTS = 11704, // GENECH
		LBCMD_SET_PAGEMODE = 11706, // SET_PAGEMODE

		// Values that are controlled by an external device, that can't be
		// polled from the micro, but are done on a timer.
		LBCMD_SET_TEMPSETUP = 11714, // 11714 LB_IP_TEMP_LOGIC
		LBCMD_GET_TEMPSTATUS = 11716, // 11716 LB_IP_TEMP_LOGIC
		LBCMD_SET_EXTOUTPUTS = 11718, // 11718 LB_IP_OUTPUTS
		LBCMD_RESET_FAULT = 11720, // 11720 TRIGGER_FAULT_CLEAR_STRUCT
		LBCMD_SET_LOUVERS = 11722, // 11722 TRIGGER_LOUVER_SET_STRUCT
		LBCMD_SET_OPVOLTAGE = 11724, // 11724 TRIGGER_LB_OUTPUT_VOLTAGE_STRUCT

		LBCMD_GET_UARTCONFIG = 11800, // UART_CONFIG_STRUCT
		LBCMD_SET_UARTCONFIG = 11802,

		LBCMD_COMM_TEST = 12000, // TestFlashIfcCmd, ETHTESTBMARK*+

		LBCMD_PROGRAM_FLASH = 12002, // SET_GEN_FLASH *+
		LBCMD_REBOOT = 12004, // SET_GEN_FLASH *+
		LBCMD_ERASE_FLASH = 12006, // SET_GEN_FLASH *+
		LBCMD_START_FLASHER = 12008, // SET_GEN_FLASH
		LBCMD_END_FLASHER = 12010, // SET_GEN_FLASH

		LBCMD_G5PROGFLASH_START = 12012, // ETHDATAINIT

		// Load 0, 2015
		LBCMD_SETLOAD_POWER = 13000, // SET_GEN_LOAD_POWER

		//Lookups for EmuConfig in the A-Side of CPU from Emu Items:
		LBCMD_SET_EMU_VOLTS = 55000,
		LBCMD_SET_EMU_TAPPOS = 55002, //Set only when switching from manual to auto mode.  That's it.  Tap changes elsewhere are allowed to result in mismatch between display and actuals
		LBCMD_SET_EMU_RMSFUDGE = 55004,
		LBCMD_GET_EMU_CONFIG = 55006,
		LBCMD_SET_EMU_CONFIG = 55008,

		//Here are commands for prepared data that the UI needs that we'll put in the "A-Side" of the CPU from data from the EMU
		LBCMD_GET_FAILCOUNT = 55022,
		/// <summary>
		/// Marks the end of the list and is not a real command.
		/// </summary>
		LBCMD_LAST_EMPTY = uint.MaxValue
	};
	/// <summary>
	/// Documented in EA.h <br/>
	/// Values as displayed on gateway or extracted from .hex
	/// </summary>
	public enum SupportedHWConfigs : Int32
	{
		/// <summary>
		/// Members after Unprogrammed count up from 1 in order, so inserting a member renumbers all
		/// later models. The test fixtures start again at 10000.
		/// </summary>
		Unknown = -1, Unprogrammed = 0, LPH100, LPH400, XS665, LPH500, CR922A, CR3750, LBDPatternDoubleTap, LBDPatternSingleTap, CR922Hybrid, CR922B,
		LBDLP1000H, LBDPatternDeltaWyeTap, ULBPatternDoubleTap, ULBPatternSingleTap, DPSPatternSingleTap, ULBR1250H, Velterex2755, ULBPatternDirect, DPSPattern1M,
		BriviTia1, LBDLP300H, VelterexLiquidCooled, Gateway_ECU_LBD100, VelterexLiquidCooledUK, Velterex2805, VelterexDCVoltGeneric,
		VelterexPatternSingleTap, VelterexPatternDoubleTap, VelterexPatternDeltaWyeTap, VelterexPatternDirect, Velterex9700
		, OhmsMeter = 10000, CalFixture, CalFixtureExpander, BriviTiaModbusEmu
	}

	/// <summary>
	/// Value = the config version number, as LoadbankConfig.ThinkVersion counts it.
	/// </summary>
	public enum SupportedConfigVersions : UInt32
	{
		LBC_V3_2017_12_21 = 3, LBC_V4_2018_09_24 = 4, LBC_V5_2019_02_20 = 5, LBC_V6_2021_04_08 = 6, LBC_V7_2022_01_18 = 7,
		LBC_V8_2018_11_08 = 8, LBC_V9_2022_02_11_LowFlow = 9, LBC_V10_2022_04_12_OverPower = 10, LBC_V11_2023_07_26_AlarmConfig = 11
	}

	public enum SupportedSensorType : Byte
	{
		/// <summary>
		/// Units as stated: flow in gallons per minute, temperature in Celsius, pressure in kPa.
		/// </summary>
		Unused = 0,
		Flow, // Flow (gallons/min)
		Temperature, // inlet / outlet / tank water temperature in celcius
		Pressure // in kPa
	}
	public enum UDPETHCMD : uint
	{
		/// <summary>
		/// 100 polls the network and 101 is the reply to it. 200 is used for both directions of the
		/// beacon.
		/// </summary>
		POLLLBNETWORK = 100, LBRESPONSE = 101, // LBready
		TDBEACON = 200 // Used for both Send and Response
	}
	public enum ValidParseEnum : int
	{
		/// <summary>
		/// WEB takes the value 2.
		/// </summary>
		FALSE = 0, TRUE, WEB
	}
	#endregion

	#region Structs
	public enum TrigState : Int32
	{
		Allowed = 0, Requested, Processing
	}
	public enum ValueStorageFormatEnum : Int32
	{	// This is to inform consumers the format for ValueEmbed of the SetArbitraryStorageStruct and GetArbitraryStorageStruct
		/// <summary>
		/// Tells how ValueEmbed is to be read; -1 means the format is unknown.
		/// </summary>
		UnknownStorage = -1, OriginalStorage = 0, TwoDigitStorage = 1, FloatStorage = 2, ResolutionMultiplier = 3
	}
	public enum ValueComesFrom : Int32
	{
		Invalid = -1, NotAvailable = 0, IOValues, LocalStorage, Hardcoded, LoadbankOnBoardStorage, AlarmValues, UIButton, FixedOn, MeterValues, LBPayloadItem, GatewayNamePlates, LoadbankConfig
	}
	public enum AlarmImportanceEnum : UInt16
	{	// This is for GoDriver to have the option to ignore/show alarms that are not imporantant
		Important = 0, Informational
	}
	public enum AlarmDirectionEnum : UInt16
	{	// This is for GoDriver to show in/output alarms separately.
		Input = 0, Output
	}
	public enum SafetyEnum : byte
	{
		NotUsed = 0, Used
	}

	public enum SupportedLoadbankManufacturers : Int32
	{
		Unknown = 0, NorvoRo, Velterex, Jalrorel, AlteRen, MelvaVo, BriviTia, Welravel, LoadBanksDirect
	}
	public enum SOLOInputType : byte
	{
		Thermocouple_K = 0, Thermocouple_J, Thermocouple_T, Thermocouple_E, Thermocouple_N, Thermocouple_R, Thermocouple_S, Thermocouple_B, Thermocouple_L, Thermocouple_U, Thermocouple_TXK, Platinum_RTD_JPT100, Platinum_RTD_PT100, Analog_0_5V, Analog_0_10V, Analog_0_20mA, Analog_4_20mA, Analog_4_50mV
	}
	public enum SlaveModeEnum : int
	{
		SLAVEMODE_NONE = 0, SLAVEMODE_HOST, SLAVEMODE_SLAVE
	}
	public enum PowerMeterTypeEnum : int
	{
		/// <summary>
		/// The wire value is the position in this list, starting with Default = 0.
		/// </summary>
		Default = 0, SHARK_100, ACUVIM_ii, SHARK_200, HOBUT_M850, DKM_411, NEXUS_1250, EM6436H, ULBPLC, SEL751, ACUDC240
	}
	public enum VoltageRangeLocation : int
	{
		INSIDE = 0, OUTSIDE_LOW, OUTSIDE_HIGH, MIX, UNKNOWN
	}
	#endregion
}
