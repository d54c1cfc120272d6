/*
 * Keeps one Modbus TCP session to a gateway on a background thread. It polls the gateway's
 * version, global payload, load-sync state, sensors and child loadbank payloads, and writes
 * setpoints that callers queue through public trigger methods. Public methods only store values
 * and set Trigger_ flags. The worker loop calls SigmaWork, which polls, then performs each pending
 * write in a fixed order, refreshes children and reconnects when the socket is down. All requests
 * share one TransactionID counter and go through the static BackAndForth overloads, while the
 * static Isolated methods open their own short-lived socket for one-off register access or gateway
 * detection without touching instance state.
 */
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.Extracted;
using NorvoRo.Modbus;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using err = NorvoRo.Loadbank.Extracted.Communication;

namespace Velterex.SigmaAPI
{
    /// <summary>
    /// Each instance starts its worker thread in the constructor, so the object is live as soon as
    /// it is built.
    /// </summary>
    public class SigmaTCPThreadConnection : aTCPThread
	{
		#region Options & Defs

		public const string WhatAmI = "SigmaG";

        //When we build the PT we have to check to see if this overrides it
        static bool _SensorUnitsAreInCByDefault = false;
        /// <summary>
        /// Process-wide default copied into MB_UnitsAreToBeSetInC when each connection is
        /// constructed; changing it later does not affect connections already built, which use
        /// TriggerSetFreedomUnit instead.
        /// </summary>
        public static bool SensorUnitsAreInCByDefault
        {
            get
            {
                return _SensorUnitsAreInCByDefault;
            }
            set
            {
                _SensorUnitsAreInCByDefault = value;
                ConsoleWriteLine(IPAddress.Loopback, "SigmaAPI: SensorUnitsAreInCByDefault = " + value, false);
            }
        }

		/// <summary>
		/// Hides the base class constant of the same name with the standard Modbus TCP port; both
		/// task classes below default to it.
		/// </summary>
		public new const int SIGMA_SOFTWARE_PORT = 502;
		/// <summary>
		/// Read on every connect and reconnect in ThingsIWantToDoOnConnectAndReconnect; being
		/// static, they apply to every connection in the process.
		/// </summary>
		public static bool OPTION_RECONNECT_TryAndMatchOperatingToNominal = true;
		public static bool OPTION_RECONNECT_TryAndGetMasterLoadOn = true;
		public static bool OPTION_PERIODIC_TryAndMatchOperatingToNominal = true;
		public static bool Option_SigmasNeedToMatchFrequencyForGroupAdd = false;
		#endregion

		#region Task Helpers
		/// <summary>
		/// Beginning to attempt Locate functionality.  handled by HandleLocate in the main loop
		/// </summary>
		public enum LocateStateEnum { Disabled = -1, Complete = 0, WaitingToSendEnable = 1, WaitingToSendDisable }
		/// <summary>
		/// State for a timed locate: HandleLocate moves it from WaitingToSendEnable to
		/// WaitingToSendDisable when the enable write goes out, then to Complete once
		/// NumSecondsToBeActive seconds have passed since StartSet.
		/// </summary>
		class LocateHelper
		{
			public LocateStateEnum WhatState = LocateStateEnum.Complete;
			public ushort WhatChild = 0;
			public ushort LocateValue = 0;
			public ushort NumSecondsToBeActive = 1;
			public DateTime StartSet = DateTime.MinValue;
			/// <summary>
			/// Records when the enable was sent, so the disable is timed from this moment rather
			/// than from when the locate was requested.
			/// </summary>
			public void SetSentEnable(DateTime dt)
			{
				StartSet = dt;
				WhatState = LocateStateEnum.WaitingToSendDisable;
			}
		};

		/// <summary>
		/// Input and output of IsolatedModbusRegister: the caller fills address, data, width and
		/// direction, and the method fills RegisterData on a read, plus SocketErrorCode,
		/// AnyException and tsTaken.
		/// </summary>
		public class ModbusTCPRegisterTask
		{
			public string DataHexString
			{
				get
				{
					// A 16-bit task shows only the low word, so RegisterData 0x12345 gives 0x2345,
					// while a 32-bit task shows 0x00012345.
					return is32Bit ? string.Format("0x{0:X8}", RegisterData) : string.Format("0x{0:X4}", (ushort)RegisterData);
				}
			}


			public IPAddress ip = IPAddress.None;
			public ushort port = SIGMA_SOFTWARE_PORT;
			public int ConnectTimeoutMS = 1500;
			public int SocketErrorCode = 0;
			public TimeSpan tsTaken = TimeSpan.Zero;
			public Exception AnyException = null;
			public bool DoAWriteNotARead = false;
			public byte SlaveID = 0;
			public ushort RegisterAddress = 0;
            public uint RegisterData = 0;
            public bool is32Bit = false;
			/// <summary>
			/// Word order used only when is32Bit is set, both to encode a write and to decode a
			/// read.
			/// </summary>
			public Variation vEndian = Variation.MSR;
        };


		/// <summary>
		/// Filled by IsolatedTestForSigmaGateway and then judged by its own properties, which read
		/// whatever the parse left in sigver and GlobalPayload.
		/// </summary>
		public class SigmaGatewayTestPayload
		{
			public const ushort MinimumModbusMap = 2;
			public const double MinimumGatewayFirmware = 1.05;

			/// <summary>
			/// Both checks must pass; for example map version 3 with gateway firmware 1.04 fails
			/// even when the payload is sane.
			/// </summary>
			public bool IsASigmaGateway => VerPasses && SetupPasses;
			public bool VerPasses
			{
				get
				{
					bool ret = false;
					if (sigver != null)
					{
						bool modbusmapOkay = sigver.ModbusMapVersion >= MinimumModbusMap;
						bool gatewayOkay = sigver.GatewaySoftwareVersion >= MinimumGatewayFirmware;
						ret = modbusmapOkay && gatewayOkay;
					}
					return ret;
				}
			}
			public bool SetupPasses
			{
				get
				{
					bool ret = false;
					if (GlobalPayload != null)
					{
						SigmaFullPayload p = GlobalPayload;
						bool vOkay = p.NominalVolts >= 0;
						// Nominal frequency must lie in 40..400 Hz inclusive, so 50 and 60 pass
						// while 0 or 1000 fails.
						bool fOkay = p.NominalFrequency >= 40 && p.NominalFrequency <= 400;
						ret = vOkay && fOkay;
					}
					return ret;
				}
			}
			public string MAC
			{
				get
				{
					string ret = this?.PrimaryLB?.MAC ?? "";
					// From Modbus map version 5 the MAC comes from the global payload; older maps
					// fall back to the primary loadbank's MAC, or to an empty string.
					if (sigver?.ModbusMapVersion >= 5 && GlobalPayload != null) //greater than or equal to 5
					{
						ret = GlobalPayload.MAC;
					}
					return ret;
				}
			}


			public IPAddress ip = IPAddress.None;
			public ushort port = SIGMA_SOFTWARE_PORT;
			public int ConnectTimeoutMS = 1500;
			/// <summary>
			/// When set, the test also reads child 0 into PrimaryLB, but only after both the
			/// version and the global payload parsed.
			/// </summary>
			public bool TestGrabsPrimaryLB = true;
			public int SocketErrorCode = 0;
			public TimeSpan tsTaken = TimeSpan.Zero;
			public Exception AnyException = null;

			public SigmaVersion sigver = new SigmaVersion();
			public SigmaFullPayload GlobalPayload = new SigmaFullPayload();
			public SigmaFullPayload PrimaryLB = new SigmaFullPayload();
		};
		#endregion

		/// <summary>
		/// Raised through EventSync on the UI context after a poll whose global payload parsed.
		/// </summary>
		public event EventHandler ReadingsRefreshed;
		public event EventHandler<DeviceMessageEventArgs> DeviceMessage;
		/// <summary>
		/// Raised when the reconnect logic sees the socket go from down to up.
		/// </summary>
		public event EventHandler<DeviceIPAndMessageEventArgs> ReconnectedMessage;

		//just get a few simple facts for the GUI
		#region Basic Element: Last Loop Pos, totalReconnectCount, FailedConnectionAttempts, MessagesWaiting, LastReconnectTime
		//Simple Exports for the GUI [LastLoopPosition, TotalReconnectCount, FailedConnectionAttempts, MessagesWaiting, LastReconnectTime], 
		public string LastLoopPosition => WhereInLoop;
		/// <summary>
		/// Counts every automatic reconnect attempt and is reset only by ClearDiagErrors.
		/// </summary>
		public int TotalReconnectCount => totalReconnectCount;
        /// <summary>
        /// Attempts since the last successful reconnect; reset to zero when a reconnect succeeds.
        /// </summary>
        public int FailedConnectionAttempts => subReconnectCount;
        public int MessagesWaiting => waitingMessages;
        public DateTime LastReconnectTime => dtLastReconnectAttempt;

        /// <summary>
        /// Automatic reconnect attempts are spaced at least this far apart, and a manual Connect
        /// restarts this wait.
        /// </summary>
        double _MinimumReconnectTimeMS = 3000;
		private DateTime dtLastReconnectAttempt = DateTime.MinValue;
        int totalReconnectCount = 0;
		int subReconnectCount = 0;
		int waitingMessages = 0;


		#endregion


		//we'll just keep a single prime connection
		private Socket sModbusTCP = null;
		/// <summary>
		/// Shared Modbus transaction counter, passed by ref to every request so each gets the next
		/// id; as a ushort it wraps from 65535 to 0.
		/// </summary>
		private ushort TransactionID = 0;

		/// <summary>
		/// Time of the last poll with a valid global payload. SigmaWork polls again once a second
		/// has passed, so while payloads keep failing to parse, every loop pass polls.
		/// </summary>
		DateTime dtSinceLastReadings = DateTime.MinValue;
		/// <summary>
		/// Time of the last child sweep; SigmaWork forces a new sweep after 10 seconds.
		/// </summary>
		DateTime dtSinceLastChildren = DateTime.MinValue;
		/// <summary>
		/// Time of the last valid version read; more than 5 seconds without one makes SigmaWork
		/// drop the connection.
		/// </summary>
		DateTime dtSinceLastVersion = DateTime.MinValue;

		public DateTime LastVersionUpdated => dtSinceLastVersion;
		public DateTime LastChildrenUpdated => dtSinceLastChildren;
		public DateTime LastPayloadResponse => dtSinceLastReadings;

		/// <summary>
		/// Last step label reached by the worker, exposed as LastLoopPosition and printed when
		/// SigmaWork catches an exception, so a failing step can be located.
		/// </summary>
		string WhereInLoop = "0";

		public string ModelName = "Sigma Gateway";

		/// <summary>
		/// sigver is parsed into in place by each version read, so LastVersion keeps returning the
		/// same object.
		/// </summary>
		SigmaVersion sigver = new SigmaVersion();
		SigmaLoadSync loadsync = new SigmaLoadSync();
		/// <summary>
		/// globalpayload, by contrast, is replaced with a new object on every read.
		/// </summary>
		SigmaFullPayload globalpayload = new SigmaFullPayload();
		ReadDeviceInformationResponsePDU diagDeviceID = null;
		/// <summary>
		/// Monitored alarm flags already reported; setGlobalPayload logs a flag only when it first
		/// appears here, and picking a new load clears it.
		/// </summary>
		SigmaAlarmFlags latched_Alarms = 0;
		PowerTriangle DefaultCapacity = PowerTriangle.CreateFakeTriangleFromNaNVolts(0, 0);

		public double[] aryPlaceHolderOperating = new double[] { double.NaN, double.NaN };
		public double[] aryPlaceHolderPower = new double[] { double.NaN, double.NaN, double.NaN };


		#region Accessors for External Data (Version, LoadSync Info, Refreshed Payload)

		public SigmaVersion LastVersion => sigver;
		public SigmaLoadSync LastLoadSync => loadsync;
		public ReadDeviceInformationResponsePDU LastModbusDeviceID => diagDeviceID;

		public SigmaFullPayload LastGlobalPayload => globalpayload;
		public SigmaAlarmFlags LastLatchedAlarms => latched_Alarms;

		/// <summary>
		/// Payload of child 0, replaced on every poll; MAC falls back to it on older map versions.
		/// </summary>
		SigmaFullPayload lbFirst = new SigmaFullPayload();
		/// <summary>
		/// Replaced as a whole after each child sweep; LastChildren hands out a copy.
		/// </summary>
		List<SigmaFullPayload> aryChildrenLBs = new List<SigmaFullPayload>();

		SigmaSensors globalsensors = new SigmaSensors();

		public SigmaFullPayload[] LastChildren => aryChildrenLBs.ToArray();
		public SigmaFullPayload LastPrimaryLB => lbFirst;
		public SigmaSensors LastGlobalSensors => globalsensors;

		#endregion


		#region Basic Connection Control Handlers
		/// <summary>
		/// Gates the automatic reconnect block in SigmaWork.
		/// </summary>
		bool FLAG_OK_TO_RECONNECT = true;
		/// <summary>
		/// Gates the periodic poll in SigmaWork.
		/// </summary>
		bool FLAG_OkToPollReadings = true; 



		/// <summary>
		/// Forces the next SigmaWork pass to poll even if less than a second has passed; it is set
		/// after an operating tap write so the new values are read back.
		/// </summary>
		bool Trigger_DoThePoll = false;
		/// <summary>
		/// These Trigger_ flags are set by public methods and cleared by SigmaWork after it
		/// performs the matching write; several can be pending at once and are handled in a fixed
		/// order within one pass.
		/// </summary>
		bool Trigger_Disconnect = false;
		bool Trigger_Connect = false;

		//Trigger what needs to happen on next cycle
		bool Trigger_SigmaScan = false;

		/// <summary>
		/// Trigger_PickLoad writes the requested values; Trigger_LoadSync writes the accept or
		/// reject flag held in AcceptRequestedLoad.
		/// </summary>
		bool Trigger_PickLoad = false;
		bool Trigger_LoadSync = false;

		bool Trigger_SetOperatingTAP = false;

		bool Trigger_GetChildrenLBs = false;

        bool Trigger_SetConnectionMode = false;
        bool Trigger_SetTimeout = false;
        bool Trigger_SetLocate = false;
        bool Trigger_SetFreedomUnitFormat = false;





        /// <summary>
        /// Drives the timed global locate started by LocateAll; SigmaWork processes it whenever its
        /// state is above Complete.
        /// </summary>
        LocateHelper MB_GlobalLocate = new LocateHelper();
		
		/// <summary>
		/// Requested load in kW and kVAR, converted to hundredths by WriteLoadVals when
		/// Trigger_PickLoad runs.
		/// </summary>
		double MB_RequestedKW = 0;
		double MB_RequestedKVARL = 0;
		double MB_RequestedKVARC = 0;

		/// <summary>
		/// Values written by the matching triggers; they hold the last requested setting, not what
		/// the device reports.
		/// </summary>
		double MB_OperatingVoltage = 480;
		double MB_OperatingFrequency = 60;
		int MB_3PConnectionMode = 3; //3LowZ
		ushort MB_WatchdogTimeout = 0;
		ushort MB_Locate = 0;
		ushort MB_LocateChild = 0;

		bool AcceptRequestedLoad = false;
        bool MB_UnitsAreToBeSetInC = false;

		#endregion


		#region CONSTRUCTOR
		/// <summary>
		/// Starts an asynchronous connection with no wait handle.
		/// </summary>
		public SigmaTCPThreadConnection(SynchronizationContext Context, IPAddress ipaddress, ushort port)
		{
			cSigmaTCPThreadConnection(Context, ipaddress, port, true, null);
		}
		/// <summary>
		/// An unparsable address string becomes IPAddress.None instead of throwing, so the thread
		/// still starts.
		/// </summary>
		public SigmaTCPThreadConnection(SynchronizationContext Context, string ipaddress, ushort port, bool isASYNC, AutoResetEvent tware)
		{
			IPAddress ip;
			if (!IPAddress.TryParse(ipaddress, out ip))
				ip = IPAddress.None;
			cSigmaTCPThreadConnection(Context, ip, port, isASYNC, tware);
		}
		/// <summary>
		/// Shared constructor body. Every field the worker reads must be set before StartThread,
		/// because the worker may begin running at once.
		/// </summary>
		private void cSigmaTCPThreadConnection(SynchronizationContext Context, IPAddress ipaddress, ushort port, bool isASYNC, AutoResetEvent tware)
		{
			UIContext = Context;
			_ReceiveTimeout = _Default_ConnectTimeout;
			_ipaddress = ipaddress;
			_port = port;
            MB_UnitsAreToBeSetInC = SigmaTCPThreadConnection.SensorUnitsAreInCByDefault;
			ConsoleWriteLine(ipaddress, "SigmaAPI: New Sigma Connection MB_UnitsAreToBeSetInC = " + MB_UnitsAreToBeSetInC, false);

            bool isGateway = true;
			lttcThreadArgument lttca = new lttcThreadArgument(isASYNC, tware, isGateway);
			StartThread(lttca);
		}


		/// <summary>
		/// Returns the cached sModbusTCP socket and replaces it when it reports not connected. A
		/// new socket connects synchronously, and Socket.Connect throws if the endpoint cannot be
		/// reached.
		/// </summary>
		Socket __GetSockAndEnsure()
		{
			var ep = new IPEndPoint(_ipaddress, _port);
			if (sModbusTCP != null)
			{
				if (!sModbusTCP.Connected)
				{
					Console.WriteLine(DateTime.Now.ToString() + " ::: GetSockAndEnsure() socket is closed and not null");
					// Close and Dispose errors are ignored so a broken socket can always be
					// replaced.
					try { sModbusTCP.Close(); sModbusTCP.Dispose(); } catch { }
					sModbusTCP = null;
				}
			}
			if (sModbusTCP == null)
			{
				sModbusTCP = new Socket(SocketType.Stream, ProtocolType.Tcp); //create socket
				sModbusTCP.ReceiveTimeout = _Default_ConnectTimeout;
				sModbusTCP.Connect(ep);    //try to connect
			}

			return sModbusTCP; //socket, will attempt connect if not connected
		}
		#endregion

		/// <summary>
		/// Runs after each successful connect. It refreshes the version and global payload, queues
		/// a child sweep and a unit-format write, reads device identification when supported, then
		/// applies the optional corrections. The corrections read LastGlobalPayload, so they must
		/// follow setGlobalPayload here.
		/// </summary>
		void ThingsIWantToDoOnConnectAndReconnect()
		{
			DateTime dtStamp = DateTime.Now;
			bool ok_ver = GetSigmaVersion(sigver);
			SigmaFullPayload globalTemp = new SigmaFullPayload();
			bool ok_global = GetSigmaGlobalPayload(globalTemp);
			// Stored even if it failed to parse; setGlobalPayload only skips the timestamp and
			// alarm work for an invalid payload.
			setGlobalPayload(globalTemp, dtStamp);
			Trigger_GetChildrenLBs = true;
			// Device identification uses function 43 and is tried only when the version parsed and
			// reports support for it.
			if (ok_ver && sigver.supportsDeviceID)
				diagDeviceID = ReadDeviceIDSpecial(_sockASYNC, ref TransactionID) as ReadDeviceInformationResponsePDU;

			Trigger_SetFreedomUnitFormat = true;


			//We need to do some black magic here
			if (OPTION_RECONNECT_TryAndMatchOperatingToNominal)
				BlackMagic_TryAndMatchOperatingToNominal();

			if (OPTION_RECONNECT_TryAndGetMasterLoadOn)
				BlackMagic_TryAndGetMasterLoadOn();
		}

		private void BlackMagic_TryAndFindIfThereIsA240VoltMode()
		{
		}


		/// <summary>
		/// Rewrites the operating tap to nominal when no load is on and the operating voltage
		/// equals neither nominal nor half of nominal. For example, with nominal 480 V an operating
		/// 400 V and load off writes 480 V at nominal frequency, while 240 V or 480 V is left
		/// alone. Both local payload references point at the same LastGlobalPayload object.
		/// </summary>
		void BlackMagic_TryAndMatchOperatingToNominal()
		{
			//if the unit won't start due to working at 240, it will stay that way after a watchdog hit, 
			//we need to find a way to revert that back to nominal.
			SigmaFullPayload sfpLast = LastGlobalPayload;
			SigmaFullPayload sfpNow = LastGlobalPayload;
			if (sfpNow.ValidParse == ValidParseEnum.TRUE && sfpLast.ValidParse == ValidParseEnum.TRUE)
			{
				bool okay = false;
				bool loadIsOn = sfpLast.StatusCheck(SigmaStatusFlags.LoadOn);
				bool isThereAny = sfpNow.LoadbankCount > 0;
				double nominalVolts = sfpNow.NominalVolts;
				double nominalFreq = sfpNow.NominalFrequency;
				bool matchesNorm = sfpNow.OperatingVolts.Equals(nominalVolts);
				bool matches240 = sfpNow.OperatingVolts.Equals(nominalVolts/2d);
				if (!matchesNorm && !matches240)
					okay = true;


				bool freqSame = sfpNow.OperatingFrequency.Equals(nominalFreq);

				if (!loadIsOn && okay)
				{
					string BlackMagicSelectingOperating = string.Format("SigmaBlackMagic: Trying to set Operating to Nominal({0:0.0}@{1:0.0})", nominalVolts, nominalFreq);
					aTCPThread.ConsoleWriteLine(TheIPAddress, BlackMagicSelectingOperating, true);
					SetOperatingTAP(nominalVolts, nominalFreq);
				}
				else
				{
					string dbg = string.Format("SigmaBlackMagic: Cannot set Operating to Nominal, hasLoad={0}, okToDo={1}, Op:({2:0.0}@{3:0.0})",
						loadIsOn, okay, sfpNow.OperatingVolts, sfpNow.OperatingFrequency);
					aTCPThread.ConsoleWriteLine(TheIPAddress, dbg, false);
				}
			}
			else
			{
				aTCPThread.ConsoleWriteLine(TheIPAddress, "BlackMagic_TryAndMatchOperatingToNominal() not ready yet", false);
			}
		}

		/// <summary>
		/// Queues a zero-load set and accept when the payload shows remote mode, no alarms, no
		/// fault, load off and master load off; the writes happen in the trigger section of a later
		/// SigmaWork pass.
		/// </summary>
		void BlackMagic_TryAndGetMasterLoadOn()
		{
			SigmaFullPayload sfp = LastGlobalPayload;
			if (sfp.ValidParse == ValidParseEnum.TRUE)
			{
				bool noAlarms = sfp.Alarms == SigmaAlarmFlags.NoAlarms;
				bool isOn = sfp.StatusCheck(SigmaStatusFlags.LoadOn);
				bool hasFault = sfp.StatusCheck(SigmaStatusFlags.FaultActive);
				bool remoteOn = sfp.StatusCheck(SigmaStatusFlags.RemoteModeActive);
				bool masterLoadOn = sfp.StatusCheck(SigmaStatusFlags.MasterLoadOn);


				if (noAlarms && !isOn && !hasFault && remoteOn && !masterLoadOn)
				{
					aTCPThread.ConsoleWriteLine(TheIPAddress, "SigmaBlackMagic: Trying to force zero load to get MasterLoad engaged", true);
					TriggerSetLoad(0, 0, 0);
				}
			}
			else
			{
				aTCPThread.ConsoleWriteLine(TheIPAddress, "BlackMagic_TryAndGetMasterLoadOn() not ready yet", false);
			}
		}

		#region Power Triangle Helpers
		/// <summary>
		/// Greedily picks load steps for a target. It walks from the highest index down and sets a
		/// step's bit if adding its watts and/or VAR keeps each running sum at or below the target,
		/// converted from kW and kVAR to W and VAR. Step idx maps to bit 2^(idx+4), so step 0 is
		/// 0x10. Example: steps of 1000, 2000 and 4000 W with a 5 kW target take 4000, skip 2000
		/// (6000 &gt; 5000), take 1000, giving 0x50.
		/// </summary>
		public static uint ProduceFakeILBFromTargetPower(PowerTriangle[] arySteps, double TargetKW, double TargetKVAR)
		{
			uint ioBits = 0;
			// NaN targets count as zero, and a zero kW target selects no watt step.
			double targetKW = double.IsNaN(TargetKW) ? 0 : TargetKW;
			double targetKVAR = double.IsNaN(TargetKVAR) ? 0 : TargetKVAR;
			double sumW = 0;
			double sumVAR = 0;

			for (int idx = arySteps.Length - 1; idx >= 0; idx--)
			{
				SoftIOBitMask bit = (SoftIOBitMask)(uint)Math.Pow(2, idx + 4);
				PowerTriangle step = arySteps[idx];
				bool hasW = step.W > 0;
				// A step with no watts and no VAR (zero or NaN) matches no branch and is never
				// selected.
				bool hasVAR = !double.IsNaN(step.VAR) && step.VAR != 0;

				if (hasW && !hasVAR)
				{
					if (sumW + step.W <= targetKW * 1000)
					{
						ioBits = ExtensionMethods.SetBitState(ioBits, bit, true);
						sumW += step.W;
					}
				}
				else if (!hasW && hasVAR)
				{
					if (sumVAR + step.VAR <= targetKVAR * 1000)
					{
						ioBits = ExtensionMethods.SetBitState(ioBits, bit, true);
						sumVAR += step.VAR;
					}
				}
				else if (hasW && hasVAR)
				{
					if (sumW + step.W <= targetKW * 1000 && sumVAR + step.VAR <= targetKVAR * 1000)
					{
						ioBits = ExtensionMethods.SetBitState(ioBits, bit, true);
						sumW += step.W;
						sumVAR += step.VAR;
					}
				}
			}
			return ioBits;
		}

		/// <summary>
		/// Inverse of ProduceFakeILBFromTargetPower: sums the watts and VAR of each step whose bit
		/// 2^(idx+4) is set in IOToUse and builds a triangle at the capacity's voltage and
		/// frequency. With the steps above, 0x50 gives 5000 W. Bits below 0x10 and bits beyond the
		/// step count are ignored.
		/// </summary>
		public static PowerTriangle ProducePowerTriangleFromILB(PowerTriangle[] arySteps, PowerTriangle ptCapacity, uint IOToUse)
		{
			double sumW = 0;
			double sumVAR = 0;
			for (int idx = 0; idx < arySteps.Length; idx++)
			{
				SoftIOBitMask bit = (SoftIOBitMask)(uint)Math.Pow(2, idx + 4);
				if (ExtensionMethods.IsSet(IOToUse, bit))
				{
					sumW += arySteps[idx].W;
					sumVAR += arySteps[idx].VAR;
				}
			}
			return PowerTriangle.CreateFromWAndVAR(ptCapacity.SystemVolts, ptCapacity.Frequency, sumW, sumVAR);
		}

		public void SetDefaultCapactiy(PowerTriangle ptDC)
		{
			DefaultCapacity = ptDC;
		}

		public PowerTriangle ProduceNominalCapacity()
		{
			SigmaFullPayload p = LastGlobalPayload;
			return PowerTriangle.CreateFromWAndVAR(p.NominalVolts, p.NominalFrequency, p.AvailableWatts, p.AvailableVAR);
		}

		public PowerTriangle ProduceOperatingCapacity()
		{
			SigmaFullPayload p = LastGlobalPayload;
			return PowerTriangle.CreateFromWAndVAR(p.OperatingVolts, p.OperatingFrequency, p.AvailableWatts, p.AvailableVAR);
		}

		public PowerTriangle ProduceApplied(double RatedVoltage)
		{
			SigmaFullPayload p = LastGlobalPayload;
			return PowerTriangle.CreateFromWAndVAR(RatedVoltage, p.NominalFrequency, p.AppliedWatts, p.AppliedVAR);
		}

		/// <summary>
		/// Accepts any operating voltage up to 9% over nominal; for nominal 480 V the limit is
		/// 523.2 V, so 520 passes and 530 fails.
		/// </summary>
		public bool HasTapPosition(double vOperatingVolts, double F, bool AlwaysRequireFreqMatch)
		{
			double nominalVolts = LastGlobalPayload.NominalVolts;
			double tolerance = 1.09;
			double maxVolts = nominalVolts * tolerance;
			return vOperatingVolts <= maxVolts;
		}

		/// <summary>
		/// Builds the step table used by the ILB helpers from the global payload: watt steps, then
		/// VAR steps, each series doubling from the minimum step with the last step trimmed to the
		/// remainder. Example: a 1000 W minimum and 10000 W available gives 1000, 2000, 4000 and a
		/// trimmed 3000, sorted to 1000, 2000, 3000, 4000. A NaN operating voltage or frequency
		/// returns an empty array.
		/// </summary>
		public PowerTriangle[] ProduceMixedSteps()
		{
			List<PowerTriangle> steps = new List<PowerTriangle>();
			double volts = LastGlobalPayload.OperatingVolts;
			double freq = LastGlobalPayload.OperatingFrequency;
			double minStepW = LastGlobalPayload.MinimumStepWatts;
			double availW = LastGlobalPayload.AvailableWatts;
			double minStepVAR = LastGlobalPayload.MinimumStepVAR;
			double availVAR = LastGlobalPayload.AvailableVAR;

			if (!double.IsNaN(volts) && !double.IsNaN(freq))
			{
				List<double> wattSteps = new List<double>();
				List<double> varSteps = new List<double>();

				if (!double.IsNaN(minStepW) && !double.IsNaN(availW))
				{
					double total = 0;
					double step = minStepW;
					while (total < availW)
					{
						if (step + total > availW)
							step = availW - total;
						wattSteps.Add(step);
						total += step;
						step *= 2;
					}
					// Sorting puts the trimmed remainder in size order, which decides which bit
					// each step gets in the ILB helpers.
					wattSteps.Sort();
				}

				if (!double.IsNaN(minStepVAR) && !double.IsNaN(availVAR))
				{
					double total = 0;
					double step = minStepVAR;
					while (total < availVAR)
					{
						if (step + total > availVAR)
							step = availVAR - total;
						varSteps.Add(step);
						total += step;
						step *= 2;
					}
					varSteps.Sort();
				}

				foreach (double w in wattSteps)
					steps.Add(PowerTriangle.CreateFromWAndVAR(volts, freq, w, 0));
				foreach (double v in varSteps)
					steps.Add(PowerTriangle.CreateFromWAndVAR(volts, freq, 0, v));

				// More than 16 steps is only logged; the array is not shortened.
				if (steps.Count > 16)
					ConsoleWriteLine(_ipaddress, string.Format("[{0}({1}) PowerTriangles.Count = {2}", IPAddressString, SerialNumber, steps.Count), false);
			}
			return steps.ToArray();
		}

		/// <summary>
		/// Same table as ProduceMixedSteps, including the VAR steps.
		/// </summary>
		public PowerTriangle[] ProduceWattSteps()
		{
			return ProduceMixedSteps();
		}
		#endregion

		#region Public Triggers
		public void TriggerScan()
		{
			Trigger_SigmaScan = true;
		}

		/// <summary>
		/// Queues only the accept write; the stored load values are not rewritten.
		/// </summary>
		public void TriggerApplyLoad()
		{
			AcceptRequestedLoad = true;
			Trigger_LoadSync = true;
		}

		public void TriggerRejectLoad()
		{
			AcceptRequestedLoad = false;
			Trigger_LoadSync = true;
		}

		/// <summary>
		/// Queues the hold and value writes without touching AcceptRequestedLoad, so no accept is
		/// written until TriggerApplyLoad.
		/// </summary>
		public void SelectRequestedLoad(double KW, double KVARL, double KVARC)
		{
			MB_RequestedKW = KW;
			MB_RequestedKVARL = KVARL;
			MB_RequestedKVARC = KVARC;
			Trigger_PickLoad = true;
		}

		/// <summary>
		/// Queues both writes; SigmaWork runs Trigger_PickLoad before Trigger_LoadSync, so the
		/// values reach the device before the accept.
		/// </summary>
		public void TriggerSetLoad(double KW, double KVARL, double KVARC)
		{
			MB_RequestedKW = KW;
			MB_RequestedKVARL = KVARL;
			MB_RequestedKVARC = KVARC;
			AcceptRequestedLoad = true;
			Trigger_LoadSync = true;
			Trigger_PickLoad = true;
		}

		public void TriggerQueryChildren()
		{
			Trigger_GetChildrenLBs = true;
		}

		public void TriggerSetFreedomUnit(bool UnitsAreInC)
		{
			MB_UnitsAreToBeSetInC = UnitsAreInC;
			Trigger_SetFreedomUnitFormat = true;
		}

		public void SetOperatingTAP(double V, double F)
		{
			MB_OperatingVoltage = V;
			MB_OperatingFrequency = F;
			Trigger_SetOperatingTAP = true;
		}

		public void Set3PConnectionMode(int ConnectionMode = 3)
		{
			MB_3PConnectionMode = ConnectionMode;
			Trigger_SetConnectionMode = true;
		}

		public void SetWatchdogTimeout(ushort WDTimeout = 0)
		{
			MB_WatchdogTimeout = WDTimeout;
			Trigger_SetTimeout = true;
		}

		/// <summary>
		/// Single untimed locate write; a Who above 0 targets child register 4079 + 100 × Who.
		/// </summary>
		public void SetLocateEnabled(ushort EnableState, ushort Who = 0)
		{
			MB_Locate = EnableState;
			MB_LocateChild = Who;
			Trigger_SetLocate = true;
		}

		/// <summary>
		/// Starts a timed locate of the whole gateway; WhatChild stays 0, so both the enable and
		/// disable writes go to register 4079.
		/// </summary>
		public void LocateAll(ushort SecondsToBlink)
		{
			MB_GlobalLocate.LocateValue = 1;
			MB_GlobalLocate.NumSecondsToBeActive = SecondsToBlink;
			MB_GlobalLocate.WhatState = LocateStateEnum.WaitingToSendEnable;
		}

		public void Connect()
		{
			Trigger_Connect = true;
		}

		/// <summary>
		/// A direct disconnect runs at once on the caller's thread; otherwise the worker
		/// disconnects near the end of its next pass.
		/// </summary>
		public void Disconnect(bool DirectDisconnect = false)
		{
			if (DirectDisconnect)
				DisconnectSocket();
			else
				Trigger_Disconnect = true;
		}

		public void ClearDiagErrors()
		{
			totalReconnectCount = 0;
			subReconnectCount = 0;
		}
		#endregion

		#region Serial Number helpers
		/// <summary>
		/// Depends on the last parsed version: from map version 5 the global payload's MAC is used,
		/// otherwise the primary loadbank's, or empty.
		/// </summary>
		public string MAC
		{
			get
			{
				string ret = LastPrimaryLB?.MAC ?? "";
				if (sigver.ModbusMapVersion >= 5)
					ret = globalpayload.MAC ?? "";
				return ret;
			}
		}

		/// <summary>
		/// The prefix plus the last four characters of MAC; a MAC shorter than four characters
		/// leaves just the prefix.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				string ret = "SigmaG_";
				string mac = MAC;
				if (mac.Length >= 4)
					ret += mac.Substring(mac.Length - 4);
				return ret;
			}
		}


		/// <summary>
		/// When LastVersion is null, vers has no value and its ToString gives an empty string.
		/// </summary>
		public string Version
		{
			get
			{
				SigmaVersion sv = LastVersion;
				var vers = sv?.GatewaySoftwareVersion;
				return vers.ToString() ?? "";
			}
		}
		#endregion


		//WORKER THREAD
		protected override void ThreadWorker(object arg)
		{
			// Connects once, runs the on-connect setup only if that worked, then signals the
			// creator's wait handle whether or not it connected. After that it alternates
			// SigmaWork with a wait on mARE bounded by tsLoopSleep, so a signal on mARE starts the
			// next pass early. When ThreadKeepGoing turns false, the socket is closed.
			object lttca = arg;

			ConsoleWriteLine(_ipaddress, " SigmaTCPThreadConnection::ThreadStart", false);

			bool conn = ConnectSocket(); //only attempt a connection once, by flag
			// Stamped so the automatic reconnect in SigmaWork waits its minimum interval after
			// this first try.
			dtLastReconnectAttempt = DateTime.Now;
			if (_sockASYNC.Connected)
				ThingsIWantToDoOnConnectAndReconnect();

			doneWithSetup = true;
			// Signalled after setup whether or not the connection came up, as the loadbank does.
			(lttca as lttcThreadArgument)?.twARE?.Set();

			Thread.Sleep(20); //just icing on the cake
			while ((ThreadKeepGoing))
			{
				WhereInLoop = "2";
				SigmaWork();

				WhereInLoop = "1";
				bool signaled = mARE.WaitOne(tsLoopSleep); //wait with a timeout so we dont hog the CPU	
			}
			DisconnectSocket();
			ConsoleWriteLine(_ipaddress, "SigmaTCPThreadConnection::ThreadExit", false);
		}

		void FireEventForSysLogEvent(string strmsg)
		{
			ConsoleWriteLine(_ipaddress, strmsg, false);
		}

		/// <summary>
		/// Installs a newly read global payload. It is stored even when invalid, but only a valid
		/// one updates dtSinceLastReadings, latches newly raised flow or pressure sensor failure
		/// alarms, and compares the child count with the previous payload's.
		/// </summary>
		void setGlobalPayload(SigmaFullPayload tempGlobalPayload, DateTime dtNow)
		{
			//We want to trigger board alarms
			SigmaAlarmFlags[] aryMonitorForEvents = new SigmaAlarmFlags[]
			{
				SigmaAlarmFlags.FlowSensorFailActive,
				SigmaAlarmFlags.PressureSensorFailActive,
			};

			if (tempGlobalPayload != null)
			{
				SigmaFullPayload sfpLast = globalpayload;
				bool lastValid = tempGlobalPayload.ValidParse == ValidParseEnum.TRUE;
				int lastChildCount = sfpLast?.LoadbankCount ?? 0;
				int newChildCount = tempGlobalPayload.LoadbankCount;

				globalpayload = tempGlobalPayload;
				if (lastValid)
				{
					dtSinceLastReadings = dtNow;

					SigmaAlarmFlags alarmsJustSet = 0;
					foreach (var sf in aryMonitorForEvents)
					{
						bool previousState = latched_Alarms.HasFlag(sf); //true = alarm already triggered
						bool currentState = tempGlobalPayload.AlarmCheck(sf);

						// Only a change from not latched to set is reported, so a persistent alarm
						// logs once until picking a new load clears latched_Alarms.
						if (!previousState && currentState) //first time alarm was set since latch
							alarmsJustSet |= sf;
					}
					if (alarmsJustSet != 0)
					{
						latched_Alarms |= alarmsJustSet; //successfully do the latch
						FireEventForSysLogEvent("Alarms detected: " + alarmsJustSet.ToString());
					}
					// The previous count comes from the payload being replaced, which may be an
					// invalid one; for example, 0 before a reconnect and 3 after logs 0 => 3 and
					// queues a child sweep.
					if (!(lastChildCount == newChildCount))
					{
						FireEventForSysLogEvent(string.Format("Sigma LBCount changed: {0} => {1}", lastChildCount, newChildCount));
						Trigger_GetChildrenLBs = true;
					}
				}
			}
		}

		/// <summary>
		/// Two-step locate: in WaitingToSendEnable it writes 1 and arms the timer, and in
		/// WaitingToSendDisable it writes 0 once NumSecondsToBeActive seconds have passed and marks
		/// the helper Complete. With LocateAll(5), the enable goes out on the next pass and the
		/// disable on the first pass at least five seconds later.
		/// </summary>
		void HandleLocate(Socket s, LocateHelper lh)
		{
			if (lh.WhatState == LocateStateEnum.WaitingToSendEnable)
			{
				WriteMultipleRequestPDU reqPDU = WriteIdentifyLocate(1, lh.WhatChild);
				WhereInLoop = "HandleLocate:" + lh.WhatChild.ToString() + "=> On";
				ConsoleWriteLine(_ipaddress, WhereInLoop, false);
				ModbusTCP resTCP = SimpleSingleWritePDU(s, reqPDU, ref TransactionID);
				bool isError = (resTCP.Message[0] & 0x80) == 0x80;
				lh.SetSentEnable(DateTime.Now);
				// Also queues a child sweep, which runs later in this same pass.
				Trigger_GetChildrenLBs = true;
			}
			else if (lh.WhatState == LocateStateEnum.WaitingToSendDisable)
			{
				//check time
				if ((DateTime.Now - lh.StartSet).TotalSeconds >= lh.NumSecondsToBeActive)
				{
					WriteMultipleRequestPDU reqPDU = WriteIdentifyLocate(0, lh.WhatChild);
					WhereInLoop = "Trigger_GlobalLocate:" + lh.WhatChild.ToString() + "=> Off";
					ConsoleWriteLine(_ipaddress, WhereInLoop, false);
					ModbusTCP resTCP = SimpleSingleWritePDU(s, reqPDU, ref TransactionID);
					bool isError = (resTCP.Message[0] & 0x80) == 0x80;
					lh.WhatState = LocateStateEnum.Complete;
				}
			}
		}

		/// <summary>
		/// One worker pass: poll, then pending writes in a fixed order, then automatic reconnect,
		/// then any queued disconnect and connect. An exception aborts the rest of the pass and is
		/// logged with WhereInLoop, and the next pass starts from the top.
		/// </summary>
		void SigmaWork()
		{
			//boolean flags

			try
			{
				Socket s = _sockASYNC;
				DateTime dtNow = DateTime.Now;


				WhereInLoop = "3";
				if (FLAG_OkToPollReadings && (s.Connected))
				{
					// Polls once at least a second has passed since the last valid global payload,
					// or when forced.
					if ((dtNow - dtSinceLastReadings).TotalSeconds >= 1 || Trigger_DoThePoll)
					{
						SigmaFullPayload sfp = new SigmaFullPayload();
						SigmaLoadSync sls = new SigmaLoadSync();
						SigmaFullPayload cfp = new SigmaFullPayload();
						SigmaSensors sss = new SigmaSensors();

						WhereInLoop = "FLAG_GetVersion";
						// dtSinceLastVersion starts at DateTime.MinValue and is set only here, so
						// if the first poll's version read fails the connection is dropped at
						// once. Afterwards, more than 5 seconds without a valid version drops it.
						// The return skips the writes and the reconnect block for this pass.
						bool ok_ver = GetSigmaVersion(sigver);
						if (ok_ver)
							dtSinceLastVersion = dtNow;

                        //version empty for more than five seconds
                        if ((DateTime.Now - dtSinceLastVersion).TotalSeconds > 5)
                        {
                            //error condition,  treat it as disconnected
                            Disconnect(true);
                            return;
                        }

						WhereInLoop = "GetSigmaGlobalPayload";
						// Read into a fresh object and swapped in by setGlobalPayload, so readers
						// of LastGlobalPayload see the old object until the swap.
						bool ok_global = GetSigmaGlobalPayload(sfp);

                        //this sets the Global Payload
                        setGlobalPayload(sfp, dtNow);

						WhereInLoop = "GetSigmaLoadSyncAccept";
						// Load-sync state is replaced only when it parsed.
						if (GetSigmaLoadSyncAccept(sls))
							loadsync = sls;

						WhereInLoop = "GetSigmaGlobalSensors";

						//it needs to have gotten a major update on the RGSSM to be valid here
						if (this.LastVersion.ModbusMapVersion >= 5)
						{
							// The sensor block exists from map version 5. When the payload reports
							// SI units, each sensor except the two tank pressures gets an override
							// value converted by ToFreedomValue. The sensors object is stored
							// whether or not it parsed.
							bool ok_gls = GetSigmaGlobalSensors(sss);
                            bool isSI = LastGlobalPayload.GlobalSensorUnitIsSI;
							sss.isFreedomUnit = !isSI;
							if (isSI)
							{
								for (int i = 0; i < sss.Sensors.Length; i++)
								{
									SigmaSingleSensor sssX = sss.Sensors[i];
									if (sssX.SensorType == SigmaSensorType.Tank1_Pressure || sssX.SensorType == SigmaSensorType.Tank2_Pressure)
										continue;
									double fv = sssX.ToFreedomValue(sssX.Value);
									sss.SetOverrideValue(i, fv);
								}
							}
							globalsensors = sss;
						}

						WhereInLoop = "GetSigmaChildPayload:PrimaryLB";
						bool ok_lb0 = GetSigmaChildPayload(0, cfp);
						// Child 0 is stored even if its read failed.
						lbFirst = cfp;
						Trigger_DoThePoll = false;
						// ReadingsRefreshed fires only when the global payload parsed.
						if (ok_global)
							EventSync.SyncEvent(UIContext, ReadingsRefreshed, this, new EventArgs());
					}
				}

				WhereInLoop = "8";


				//All of our trigger based stuff
				WhereInLoop = "9";
				if (_sockASYNC.Connected)
				{
					#region Actual Connected Activity

					WhereInLoop = "10";
					if (Trigger_SigmaScan)
					{
						ConsoleWriteLine(TheIPAddress , "Trigger_SigmaScan", false);
						WhereInLoop = "Trigger_SigmaScan";
						// Writes 9 to register 8.
						WriteMultipleRequestPDU pduWRITE = WriteScanCommand(9);
						ModbusTCP resultTCP = SimpleSingleWritePDU(s, pduWRITE, ref TransactionID);
						Trigger_SigmaScan = false;
					}


					if (Trigger_PickLoad)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_PickLoad", false);
						// The hold at register 90 is written before the values at 4057, and
						// latched alarms are cleared so alarms under the new load are reported
						// again.
						WriteMultipleRequestPDU requestTAP = WriteLoadVals(MB_RequestedKW, MB_RequestedKVARL, MB_RequestedKVARC);
						WhereInLoop = "Trigger_PickLoad";
						ModbusTCP resultTCP = SimpleSingleWritePDU(s, WriteLoadSyncHold(true), ref TransactionID);
						WhereInLoop = "Trigger_PickLoad B";
						resultTCP = SimpleSingleWritePDU(s, requestTAP, ref TransactionID);

						//let's clear the alarms each time we pick a new load
						latched_Alarms = 0;
						Trigger_PickLoad = false;
					}

					if (Trigger_LoadSync)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_LoadSync(" + AcceptRequestedLoad + ")", false);
						WhereInLoop = "Trigger_LoadSync";
						// Hold first, then the accept or reject from AcceptRequestedLoad to
						// register 89.
						ModbusTCP resultTCP = SimpleSingleWritePDU(s, WriteLoadSyncHold(true), ref TransactionID);
						WhereInLoop = "Trigger_LoadSync B";
						resultTCP = SimpleSingleWritePDU(s, WriteLoadAccept(AcceptRequestedLoad), ref TransactionID);
						Trigger_LoadSync = false;
					}

					if (Trigger_SetOperatingTAP)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_SetOperatingTAP(" + MB_OperatingVoltage + ", " + MB_OperatingFrequency + ")", false);
						// Volts and hertz go to registers 4002 and 4003 as whole numbers, and a
						// forced poll follows on the next pass.
						WriteMultipleRequestPDU request = WriteOperatingTAP(MB_OperatingVoltage, MB_OperatingFrequency);
						WhereInLoop = "Trigger_SetOperatingTAP";
						ModbusTCP result = SimpleSingleWritePDU(s, request, ref TransactionID);

						bool isError = (result.Message[0] & 0x80) == 0x80;
						Trigger_DoThePoll = true;
						Trigger_SetOperatingTAP = false;

					}

					if (Trigger_SetConnectionMode)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_SetConnectionMode", false);
						WriteMultipleRequestPDU request = WriteConnectionMode(MB_3PConnectionMode);
						WhereInLoop = "Trigger_SetConnectionMode";
						ModbusTCP result = SimpleSingleWritePDU(s, request, ref TransactionID);
						bool isError = (result.Message[0] & 0x80) == 0x80;
						Trigger_SetConnectionMode = false;
					}

					if (Trigger_SetTimeout)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_SetTimeout", false);
						WriteMultipleRequestPDU request = WriteWatchdogTimeout(MB_WatchdogTimeout);
						WhereInLoop = "Trigger_SetTimeout";
						ModbusTCP result = SimpleSingleWritePDU(s, request, ref TransactionID);
						bool isError = (result.Message[0] & 0x80) == 0x80;
						Trigger_SetTimeout = false;
					}

					// Any state above Complete (0) still needs action; Disabled (-1) and Complete
					// are skipped.
					if ((int)MB_GlobalLocate.WhatState > 0)
					{
						WhereInLoop = "Trigger_GlobalLocate";
						HandleLocate(s, MB_GlobalLocate);
					}

					if (Trigger_SetLocate)
					{
						ConsoleWriteLine(TheIPAddress, "Trigger_SetLocate", false);
						WriteMultipleRequestPDU request = WriteIdentifyLocate(MB_Locate, MB_LocateChild);
						WhereInLoop = "Trigger_SetLocate";
						ModbusTCP result = SimpleSingleWritePDU(s, request, ref TransactionID);
						bool isError = (result.Message[0] & 0x80) == 0x80;
						Trigger_SetLocate = false;
					}

                    if (Trigger_SetFreedomUnitFormat)
                    {
                        var p = LastGlobalPayload;
                        // Keeps every bit of the last reported sensor setup word except the
                        // Celsius bit, then sets that bit only if Celsius was requested, so the
                        // other setup bits are written back unchanged.
                        ushort currFormat = (ushort)(p.SensorSetup & (ushort.MaxValue - (ushort)SigmaSensorSetup.Bit08_ConvertToCelcius));
                        if (MB_UnitsAreToBeSetInC)
                            currFormat |= (ushort)SigmaSensorSetup.Bit08_ConvertToCelcius;
                        WriteMultipleRequestPDU request = WriteUnitFormat(currFormat);
                        WhereInLoop = "Trigger_SetFreedomUnitFormat";
                        ModbusTCP result = SimpleSingleWritePDU(s, request, ref TransactionID);
                        // A zero-length reply also counts as an error here.
                        bool isError = result.Length <= 0 || (result.Message[0] & 0x80) == 0x80;
                        ConsoleWriteLine(_ipaddress, "SigmaAPI: Trigger_SetFreedomUnitFormat = 0x" + currFormat.ToString("X4") + " Error: " + isError, false);
                        Trigger_SetFreedomUnitFormat = false;
                    }

                    // A sweep is forced every 10 seconds even without a trigger.
                    var timeSinceChildren = dtNow - dtSinceLastChildren;
					if (timeSinceChildren.TotalSeconds >= 10)
						Trigger_GetChildrenLBs = true;

					if (Trigger_GetChildrenLBs)
					{
						DateTime dbgStamp = DateTime.Now;
						List<SigmaFullPayload> grabbedChildren = new List<SigmaFullPayload>();
						int num_LBs = LastGlobalPayload.LoadbankCount;
						WhereInLoop = "Trigger_GetChildrenLBs";
						// Reads children 0 to LoadbankCount-1 and stops at the first failure, so a
						// failure at index 2 of 5 keeps only children 0 and 1; the stored list is
						// then replaced with that shorter list.
						for (uint x = 0; x < num_LBs; x++)
						{
							WhereInLoop = "Trigger_GetChildrenLBs inloop";
							SigmaFullPayload sfp = new SigmaFullPayload();
							if (GetSigmaChildPayload(x, sfp))
								grabbedChildren.Add(sfp);
							else
								break;
						}
						WhereInLoop = "Trigger_GetChildrenLBs B";

						if (grabbedChildren.Count != num_LBs)
							ConsoleWriteLine(_ipaddress, "Trigger_GetChildrenLBs() " + grabbedChildren.Count + " of " + num_LBs, false);

						aryChildrenLBs.Clear();
						aryChildrenLBs.AddRange(grabbedChildren);
						// Stamped after the sweep, so the 10-second interval counts from its end.
						dtSinceLastChildren = DateTime.Now;
						Trigger_GetChildrenLBs = false;

						var tsTaken = dtSinceLastChildren - dbgStamp;
						if (tsTaken.TotalSeconds > 1)
							ConsoleWriteLine(TheIPAddress, "Trigger_GetChildrenLBs took: " + tsTaken, false);
					}
					#endregion
				}

				WhereInLoop = "22";
				// While disconnected, the shared last payload and version objects are marked
				// invalid in place, which callers holding those objects also see.
				if (FLAG_OK_TO_RECONNECT)
				{
					bool wasConnected = _sockASYNC.Connected;
					if (!wasConnected)
					{
						WhereInLoop = "23";
						LastGlobalPayload.ValidParse = ValidParseEnum.FALSE;
						LastVersion.ValidParse = ValidParseEnum.FALSE;

						double TimeSinceLastTryMS = (DateTime.Now - dtLastReconnectAttempt).TotalMilliseconds;
						// With the 3000 ms minimum, a lost gateway is retried at most every three
						// seconds, and every 20th failed try is logged.
						if (TimeSinceLastTryMS >= _MinimumReconnectTimeMS)
						{
							WhereInLoop = "24";
							dtLastReconnectAttempt = DateTime.Now;
							totalReconnectCount++;
							subReconnectCount++;
							bool con = ConnectSocket();
							if ((subReconnectCount % 20) == 0)
								ConsoleWriteLine(_ipaddress, "tried to reconnect[" + subReconnectCount + ", " + totalReconnectCount + "] with: " + con, false);

							if (con)
							{
								waitingMessages = 0;
							}

							bool nowConnected = _sockASYNC.Connected;
							if (wasConnected != nowConnected)
							{
								WhereInLoop = "25";
								// On a down-to-up change, the on-connect setup reruns, listeners
								// are notified and the failed-attempt count restarts.
								if (!wasConnected & nowConnected)
								{
									WhereInLoop = "26";
									ThingsIWantToDoOnConnectAndReconnect();
									WhereInLoop = "27";
									TriggerReconnectedMessage("", "");
									subReconnectCount = 0;
								}
								ConsoleWriteLine(_ipaddress, "connection change " + wasConnected + " => " + nowConnected, false);
							}
						}
					}
				}
				WhereInLoop = "28";

				// Queued disconnect and connect run after the reconnect block; a manual Connect
				// restamps the reconnect time, so the next automatic try waits the full interval.
				if (Trigger_Disconnect)
				{
					Trigger_Disconnect = false;
					DisconnectSocket();
				}
				WhereInLoop = "29";
				if (Trigger_Connect)
				{
					Trigger_Connect = false;
					ConnectSocket();
					dtLastReconnectAttempt = DateTime.Now;
					ConsoleWriteLine(_ipaddress, "Trying a reconnect trigger", false);

				}
				WhereInLoop = "30";
			}
			catch (Exception e)
			{
				// WhereInLoop names the last step reached, which tells failing requests apart in
				// the log.
				Console.WriteLine(DateTime.Now.ToString() + " ::: SigmaWork(" + WhereInLoop + ") => " + e);

				int lastcharinstring = e.Message.Length;
			}
			WhereInLoop = "31";
		}


		/// <summary>
		/// Fires only when OkToFireEvents allows; the serial number and message passed here are
		/// empty.
		/// </summary>
		private void TriggerReconnectedMessage(string strSerialNumber, string strMessage)
		{
			if (OkToFireEvents)
				EventSync.SyncEvent(UIContext, ReconnectedMessage, this, new DeviceIPAndMessageEventArgs(TheIPAddress, strSerialNumber, strMessage));
		}


		#region Member Methods

		/// <summary>
		/// Each BackAndForth overload does one send and one receive into a 256-byte buffer and
		/// parses whatever arrived. The request uses the current transaction id, and the counter
		/// then advances. Socket timeouts and disconnects surface as exceptions from Send or
		/// Receive.
		/// </summary>
		static ModbusTCP BackAndForth(Socket s, ref ushort TransactionID, ReadDeviceIDPDU reqPDU, byte DeviceAddress = 1)
		{
			int iSend = 0;
			int iRecv = 0;
			byte[] byRecv = new byte[256];

			ConsoleWriteLine(IPAddress.Loopback, "BackAndForth(ReadDeviceIDPDU)");

			ModbusTCP mtcp = ModbusTCP.CreateReadDeviceIDPDURequest(TransactionID, DeviceAddress, reqPDU);
			TransactionID++;
			iSend = s.Send(mtcp.ToBytes());

			iRecv = s.Receive(byRecv);
			ModbusTCP mbres = new ModbusTCP();
			mbres.ParseBytes(byRecv, 0);

			return mbres;
		}




		/// <summary>
		/// Holding-register exchange; SimpleReadHolding calls it with unit id 100.
		/// </summary>
		static ModbusTCP BackAndForth(Socket s, ref ushort TransactionID, ReadHoldingRequestPDU reqPDU, byte DeviceAddress = 1)
		{
			int iSend = 0;
			int iRecv = 0;
			byte[] byRecv = new byte[256];
			ModbusTCP mtcp = ModbusTCP.CreateReadHoldingRequest(TransactionID, DeviceAddress, reqPDU);
			TransactionID++;
			iSend = s.Send(mtcp.ToBytes());

			iRecv = s.Receive(byRecv);
			ModbusTCP mbres = new ModbusTCP();
			mbres.ParseBytes(byRecv, 0);

			return mbres;
		}




		/// <summary>
		/// Write-multiple exchange; callers in this file leave the unit id at its default of 1.
		/// </summary>
		static ModbusTCP BackAndForth(Socket s, ref ushort TransactionID, WriteMultipleRequestPDU reqPDU, byte DeviceAddress = 1)
		{
			byte[] byRecv = new byte[256];
			ModbusTCP mtcp = ModbusTCP.CreateWriteMultipleRequest(TransactionID, DeviceAddress, reqPDU);
			TransactionID++;
			int iSend = s.Send(mtcp.ToBytes());
			int iRecv = s.Receive(byRecv);
			ModbusTCP mbres = new ModbusTCP();
			mbres.ParseBytes(byRecv, 0);

			return mbres;
		}



		/// <summary>
		/// Each static reader marks its target invalid first, reads a fixed register block, parses
		/// only when a holding-register response came back, and returns whether the parse left it
		/// valid, so an error or missing reply returns false. The version block is registers 0 to
		/// 6.
		/// </summary>
		static bool GetSigmaVersion(Socket s, SigmaVersion o, ref ushort TransactionID)
		{
			o.ValidParse = ValidParseEnum.FALSE;
			var aryResult = SimpleReadHolding(s, 0, 7, ref TransactionID) as ReadHoldingResponsePDU;

			if (aryResult != null)
			{
				var b = aryResult.Bytes.ToArray();
				o.ParseBytes(b, 0);
			}

			return o.ValidParse == ValidParseEnum.TRUE;
		}

		/// <summary>
		/// Registers 89 and 90, the accept flag and hold flag that WriteLoadAccept and
		/// WriteLoadSyncHold write.
		/// </summary>
		static bool GetSigmaLoadSync(Socket s, SigmaLoadSync o, ref ushort TransactionID)
		{
			o.ValidParse = ValidParseEnum.FALSE;
			var aryResult = SimpleReadHolding(s, 89, 2, ref TransactionID) as ReadHoldingResponsePDU;

			if (aryResult != null)
			{
				var b = aryResult.Bytes.ToArray();
				o.ParseBytes(b, 0);
			}

			return o.ValidParse == ValidParseEnum.TRUE;
		}

		/// <summary>
		/// Grab control info
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		static bool GetSigmaGlobalPayload(Socket s, SigmaFullPayload o, ref ushort TransactionID)
		{
			o.ValidParse = ValidParseEnum.FALSE;
			// 81 registers from 4000; isGlobal is set before parsing.
			var aryResult = SimpleReadHolding(s, 4000, 81, ref TransactionID) as ReadHoldingResponsePDU;
			if (aryResult != null)
			{
				o.isGlobal = true;
				var b = aryResult.Bytes.ToArray();
				o.ParseBytes(b, 0);
			}

			return o.ValidParse == ValidParseEnum.TRUE;
		}

		/// <summary>
		/// Grab control info for an child device by id
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		static bool GetSigmaChildPayload(Socket s, uint LBIDX, SigmaFullPayload o, ref ushort TransactionID)
		{
			o.ValidParse = ValidParseEnum.FALSE;

			// Child blocks start at 0x1004 (4100) and are 100 registers apart, so child 3 starts
			// at 4400.
			ushort customadddy = (ushort)(0x1004 + (LBIDX * 100));
			var aryResult = SimpleReadHolding(s, customadddy, 81, ref TransactionID) as ReadHoldingResponsePDU;

			if (aryResult != null)
			{
				var b = aryResult.Bytes.ToArray();
				o.ParseBytes(b, 0);
			}

			return o.ValidParse == ValidParseEnum.TRUE;
		}

		/// <summary>
		/// Grab new Global Sensors report, the package order for generation 1 main RGSSM
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		static bool GetSigmaGlobalSensors(Socket s, SigmaSensors o, ref ushort TransactionID)
		{
			o.ValidParse = ValidParseEnum.FALSE;
			// 20 sensor registers from 8000; SimpleReadHolding does not log failures of this read.
			var aryResult = SimpleReadHolding(s, 8000, 20, ref TransactionID) as ReadHoldingResponsePDU;

			if (aryResult != null)
			{
				var b = aryResult.Bytes.ToArray();
				o.ParseBytes(b, 0);
				o.WhichType = "GLOBAL"; //lets cement this for child crawling
			}

			return o.ValidParse == ValidParseEnum.TRUE;
		}

		/// <summary>
		/// Grab control info
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		bool GetSigmaGlobalPayload(SigmaFullPayload o)
		{
			// These instance wrappers bind the static readers to _sockASYNC and the shared
			// TransactionID.
			return GetSigmaGlobalPayload(_sockASYNC, o, ref TransactionID);
		}

		/// <summary>
		/// Grab control info for an child device by id
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		bool GetSigmaChildPayload(uint LBIDX, SigmaFullPayload o)
		{
			return GetSigmaChildPayload(_sockASYNC, LBIDX, o, ref TransactionID);
		}

		bool GetSigmaVersion(SigmaVersion o) { return GetSigmaVersion(_sockASYNC, o, ref TransactionID); }

		bool GetSigmaLoadSyncAccept(SigmaLoadSync o) { return GetSigmaLoadSync(_sockASYNC, o, ref TransactionID); }

		bool GetSigmaGlobalSensors(SigmaSensors o) { return GetSigmaGlobalSensors(_sockASYNC, o, ref TransactionID); }


		#region Simple Helpers Returning ModbusTCP
		/// <summary>
		/// Basic device identification request for object 0; the caller keeps the result only if it
		/// is a ReadDeviceInformationResponsePDU.
		/// </summary>
		static ResponsePDU ReadDeviceIDSpecial(Socket s, ref ushort TransactionID)
		{
			ReadDeviceIDPDU reqPDU = new ReadDeviceIDPDU()
			{
				CMD = Func.F43_Read_Device_Identification,
				MEIType = (byte)MEITypeEnum.ReadDeviceID,
				ReadDeviceIDCode = 1, //Basic
				ObjectID = 0
			};

			ModbusTCP resTCP = BackAndForth(s, ref TransactionID, reqPDU);

			return resTCP.ParseMessageAsResponse();
		}

		/// <summary>
		/// Reads RegisterCount holding registers from Addy on unit 100 and returns the parsed
		/// response, which may be null or an error PDU; callers cast with as, so both become null.
		/// Errors are logged with the endpoint, except for the sensor block (8000, 20).
		/// </summary>
		static ResponsePDU SimpleReadHolding(Socket s, ushort Addy, ushort RegisterCount, ref ushort TransactionID)
		{
			ReadHoldingRequestPDU reqPDU = new ReadHoldingRequestPDU()
			{
				CMD = Func.READ_HOLDING_REGISTERS,
				Address = Addy,
				Count = RegisterCount
			};
			bool VERBOSE = false;
			// Read once and guarded: under Mono the getter throws once the peer is gone, and the
			// read must then fail as any failed read does.
			EndPoint remote = null;
			try { remote = s.RemoteEndPoint; } catch (SocketException) { }
			if (remote is IPEndPoint ep)
			{
				if ("192.168.2.54".Equals(ep.Address?.ToString() ?? ""))
				{
					Console.WriteLine(DateTime.Now.ToString() + " ::: [" + ep.Address?.ToString() + "] SimpleReadHolding(" + Addy + ", " + RegisterCount + ")");
					VERBOSE = true;
				}
			}

			ModbusTCP resTCP = BackAndForth(s, ref TransactionID, reqPDU, 100);
			if (VERBOSE)
				Console.WriteLine(DateTime.Now.ToString() + " ::: [" + remote?.ToString() + "] SimpleReadHolding.BackAndForth() => " + resTCP);
			var response = resTCP.ParseMessageAsResponse();

			if (response == null || response.isError)
			{
				ErrorResponsePDU erPDU = response as ErrorResponsePDU;

				if (Addy == 8000 && RegisterCount == 20)
				{
					//dont flood log
				}
				else
				{
					Console.WriteLine(DateTime.Now.ToString() + " ::: [" + remote?.ToString() + "] SimpleReadHolding(" + Addy + ", " + RegisterCount + ") => " + (erPDU != null ? erPDU.Code : ExceptionCode.Acknowledge));
				}
			}
			return response;
		}


		/// <summary>
		/// Write a single value.  it will be written to count 1 and bytecount 2 which is fine for the near future
		/// </summary>
		/// <param name="addy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		static WriteMultipleRequestPDU WriteGenericSingle(ushort addy, ushort data)
		{
			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = addy;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(data));
			return wmrPDU;
		}

		/// <summary>
		/// write X * 2 bytes in MSR Format into Modbus
		/// </summary>
		/// <param name="addy"></param>
		/// <param name="arydata"></param>
		/// <returns></returns>
		static WriteMultipleRequestPDU WriteGenericMulti(ushort addy, byte[] arydata)
		{
			// The register count is half the byte length, and ByteCount is the length as a byte;
			// IsolatedModbusRegister passes 2 or 4 bytes.
			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = addy;
			wmrPDU.Count = (ushort)(arydata.Length / 2);
			wmrPDU.ByteCount = (byte)(arydata.Length);

			wmrPDU.Bytes.AddRange(arydata);
			return wmrPDU;
		}

		/// <summary>
		/// Writes 1 for accept and 0 for reject to register 89.
		/// </summary>
		static WriteMultipleRequestPDU WriteLoadAccept(bool A)
		{
			ushort AC = A ? (ushort)1 : (ushort)0;
			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 89;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(AC));
			return wmrPDU;
		}

		/// <summary>
		/// Writes the hold flag to register 90.
		/// </summary>
		static WriteMultipleRequestPDU WriteLoadSyncHold(bool S)
		{
			ushort SS = S ? (ushort)1 : (ushort)0;

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 90;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(SS));
			return wmrPDU;
		}

		static WriteMultipleRequestPDU WriteScanCommand(ushort Scan = 9)
		{
			ushort SS = Scan;

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 8;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(SS));
			return wmrPDU;
		}

		static WriteMultipleRequestPDU WriteLoadVals(double KW, double KVARL, double KVARC)
		{
			// Values are rounded to the nearest hundredth. For example, 12.34 kW becomes 1234 and
			// 1.15 kW becomes 115. Negative or NaN inputs give undefined uint results.
			uint Kw = (uint)Math.Round(KW * 100);
			uint Kl = (uint)Math.Round(KVARL * 100);
			uint Kc = (uint)Math.Round(KVARC * 100);

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			// Three 32-bit values in MSR order fill six registers from 4057: KW, KVARL and KVARC
			// in that order.
			wmrPDU.Address = 4057;
			wmrPDU.Count = 6;
			wmrPDU.ByteCount = 12;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U32ToBytes(Kw, Variation.MSR));
			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U32ToBytes(Kl, Variation.MSR));
			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U32ToBytes(Kc, Variation.MSR));

			Console.WriteLine("WriteLoadVals(" + Kw + ", " + Kl + ", " + Kc + ")");
			return wmrPDU;
		}

		static WriteMultipleRequestPDU WriteOperatingTAP(double V, double F)
		{
			bool UseJustVolts = false;

			// The casts truncate toward zero, so 479.6 V becomes 479 and 59.9 Hz becomes 59.
			ushort UU = (ushort)((V) * 1);
			ushort FF = (ushort)((F) * 1);

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 4002;
			wmrPDU.Count = 2;
			wmrPDU.ByteCount = 4;

			if (UseJustVolts)
			{
				wmrPDU.Count = 1;
				wmrPDU.ByteCount = 2;
			}

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(UU));
			if (!UseJustVolts)
				wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(FF));

			Console.WriteLine("WriteOperatingTAP(" + UU + "V @ " + FF + "Hz)");
			return wmrPDU;
		}

		/// <summary>
		/// We may have issues with this in a Mixed Mode setting
		/// </summary>
		/// <param name="ConnectionMode"></param>
		/// <returns></returns>
		static WriteMultipleRequestPDU WriteConnectionMode(int ConnectionMode)
		{
			// The int is cast to ushort for register 4004, so -1 would become 65535.
			ushort CC = (ushort)ConnectionMode;

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 4004;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(CC));

			Console.WriteLine("WriteConnectionMode(" + ConnectionMode + ")");
			return wmrPDU;
		}

		/// <summary>
		/// Watchdog timeout
		/// </summary>
		/// <param name="WDTimeout"></param>
		/// <returns></returns>
		static WriteMultipleRequestPDU WriteWatchdogTimeout(ushort WDTimeout)
		{
			ushort TT = WDTimeout;

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			// Register 4006 takes the timeout value unchanged.
			wmrPDU.Address = 4006;
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;
			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(TT));

			Console.WriteLine("WriteWatchdogTimeout(" + WDTimeout + ")");
			return wmrPDU;
		}

		static WriteMultipleRequestPDU WriteIdentifyLocate(ushort EnableState, ushort Which = 0)
		{
			ushort KK = EnableState;

			WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
			wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
			wmrPDU.Address = 4079;
			// A child N above 0 moves the target to 4079 + 100 × N; child 2 writes register 4279.
			if (Which > 0)
				wmrPDU.Address = (ushort)(4079 + (100 * Which));
			wmrPDU.Count = 1;
			wmrPDU.ByteCount = 2;

			wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(KK));

			Console.WriteLine("WriteIndetifyLocate(" + EnableState + ", " + Which + ")");
			return wmrPDU;
		}

		static WriteMultipleRequestPDU WriteUnitFormat(ushort UnitFormat_4007)
		{
			ushort KK = UnitFormat_4007;

            WriteMultipleRequestPDU wmrPDU = new WriteMultipleRequestPDU();
            wmrPDU.CMD = Func.PRESET_MULTIPLE_REGISTERS;
            // The whole 16-bit sensor setup word goes to register 4007, which is why SigmaWork
            // preserves the other bits before writing.
            wmrPDU.Address = 4007;
            wmrPDU.Count = 1;
            wmrPDU.ByteCount = 2;

            wmrPDU.Bytes.AddRange(WriteMultipleRequestPDU.U16ToBytes(KK));

            Console.WriteLine("WriteUnitFormat(" + UnitFormat_4007 + ")");
            return wmrPDU;
        }

		#endregion
		//Single Send/Receive PDUs, single registers
		static ModbusTCP SimpleSingleWritePDU(Socket s, WriteMultipleRequestPDU pduWRITE, ref ushort TransactionID)
		{
			// No exception escapes. Errors go to Trace, and the method returns null if
			// BackAndForth threw, or the parsed reply otherwise. An exception reply, with 0x80 set
			// in the function byte, is logged with its exception code.
			ModbusTCP resultTCP = null;
			try
			{
				resultTCP = BackAndForth(s, ref TransactionID, pduWRITE);

				if (resultTCP.Message.Length > 1)
				{
					bool isError = (resultTCP.Message[0] & 0x80) == 0x80;
					if (isError)
					{
						Func cmd = (Func)(byte)(resultTCP.Message[0] & 0x7F);
						ExceptionCode errcode = (ExceptionCode)(resultTCP.Message[1]);
						ConsoleWriteLine((s.RemoteEndPoint as IPEndPoint).Address, "SimpleSingleWritePDU(" + pduWRITE.Address + ") => Error: " + errcode);
					}
				}
				else
				{
					//This means that the sock FIN or something
					if (!s.Connected)
						throw new Exception("Socket Disconnected on BackAndForth()");
				}

				//dont read, we will catch it next poll
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + e);
			}
			return resultTCP;
		}
		#endregion

		// ISOLATED AND OFFLINE METHODS
		#region Isolated Methods

		/// <summary>
		/// Simple one-shot register read or write, theres no storage
		/// </summary>
		/// <param name="mtr"></param>
		public static void IsolatedModbusRegister(ModbusTCPRegisterTask mtr)
		{
			// Opens its own socket with a fresh transaction id of 0, does one write or one read,
			// and reports everything through mtr. A thrown error ends up in AnyException, and
			// tsTaken is set in every case.
			DateTime dtStamp = DateTime.Now;
			try
			{
				Socket sock = err.CreateSocket(2500, false); //nonblocking
				mtr.SocketErrorCode = err.TimeoutConnectWithErrorCode(sock, mtr.ip, mtr.port, mtr.ConnectTimeoutMS);
				if (sock.Connected)
				{
					ushort tid = 0;
					if (mtr.DoAWriteNotARead)
					{
						uint value = mtr.RegisterData;
						// 16-bit writes send only the low word of RegisterData, and 32-bit writes
						// split it by vEndian. Writes use unit id 1, while reads go through
						// SimpleReadHolding on unit 100.
						byte[] arydata = mtr.is32Bit ? abaseModbus.U32ToBytes(value, mtr.vEndian) : abaseModbus.U16ToBytes((ushort)(value & 0xFFFF));
						WriteMultipleRequestPDU requestWriteSingle = WriteGenericMulti(mtr.RegisterAddress, arydata);
						ModbusTCP resultTCP = SimpleSingleWritePDU(sock, requestWriteSingle, ref tid);
						bool isError = (resultTCP.Message[0] & 0x80) == 0x80;
						if (isError)
						{
							Func cmd = (Func)(byte)(resultTCP.Message[0] & 0x7F);
							ExceptionCode errcode = (ExceptionCode)(resultTCP.Message[1]);
							string exceptMessage = string.Format("IsolatedSetModbusRegister('{0}', 0x{1:X4}) Modbus Error: {2}", 
								("WRITE"), mtr.RegisterAddress, errcode);
							// Modbus exception replies become exceptions so they land in
							// AnyException.
							throw new Exception(exceptMessage);
						}
					}
					else
					{
						//how many bytes to read
						ushort numUI16sToProcess = (ushort)(mtr.is32Bit ? 2 : 1);
						int numBytesRequired = numUI16sToProcess * 2;
						var result = SimpleReadHolding(sock, mtr.RegisterAddress, numUI16sToProcess, ref tid) as ReadHoldingResponsePDU;
						if (result != null)
						{
							// A short reply, such as 2 bytes for a 32-bit read, is an error rather
							// than a partial value.
							if (result.ByteCount >= numBytesRequired)
							{
								var numbers = result.Bytes.ToArray();
								mtr.RegisterData = (numUI16sToProcess == 1) ? abaseModbus.ToUI16(numbers, 0) : abaseModbus.ToU32(numbers, 0, mtr.vEndian);
							}
							else
							{
								string exceptMessage = string.Format("IsolatedSetModbusRegister('{0}', 0x{1:X4}) Not enough bytes: Result: {2}",
									("READ"), mtr.RegisterAddress, result.ByteCount);
								throw new Exception(exceptMessage);
							}
						}
						else
						{
							string exceptMessage = string.Format("IsolatedSetModbusRegister('{0}', 0x{1:X4}) Unknown Result: [{2}]",
								("READ"), mtr.RegisterAddress, result);
							throw new Exception(exceptMessage);
						}
					}
				}
				DisconnectSocket(sock, mtr.ip);

			}
			catch (Exception e)
			{
				mtr.AnyException = e;
			}
			mtr.tsTaken = DateTime.Now - dtStamp;
		}



		/// <summary>
		/// our main method for testing SIGMA, take the results of what we find to dictate whats up
		/// </summary>
		/// <param name="rto"></param>
		public static void IsolatedTestForSigmaGateway(SigmaGatewayTestPayload rto)
		{
			// Probes an address: connects with a timeout, reads the version and global payload,
			// and reads child 0 only if both parsed and TestGrabsPrimaryLB is set. Everything
			// lands in rto, whose IsASigmaGateway then judges the result. A failed connect leaves
			// rto's objects unread, with SocketErrorCode holding the code from
			// TimeoutConnectWithErrorCode.
			DateTime dtStamp = DateTime.Now;
			// vb turns on step-by-step console tracing.
			bool vb = false;
			Socket sock = null;
			try
			{
				ushort tid = 0;

				sock = err.CreateSocket(2500, false); //nonblocking

				if (vb)
					Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().TimeoutConnectWithErrorCode()");
				rto.SocketErrorCode = err.TimeoutConnectWithErrorCode(sock, rto.ip, rto.port, rto.ConnectTimeoutMS);
				if (vb)
					Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().TimeoutConnectWithErrorCode() => " + rto.SocketErrorCode + ", " + sock.Connected);


				if (sock.Connected)
				{
					if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaVersion()");
					bool okVersion = GetSigmaVersion(sock, rto.sigver, ref tid);
					if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaVersion() => " + okVersion);
					if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaGlobalPayload()");
					bool okPayload = GetSigmaGlobalPayload(sock, rto.GlobalPayload, ref tid);
					if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaGlobalPayload() =>" + okPayload);
					bool okLBInfo = false;
					bool okCheckLBInfo = false;
					if (rto.TestGrabsPrimaryLB && okVersion && okPayload)
					{
						if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaLBInfo()");
						okCheckLBInfo = GetSigmaChildPayload(sock, 0, rto.PrimaryLB, ref tid);
						if (vb) Console.WriteLine(DateTime.Now.ToString() + " ::: [" + rto.ip?.ToString() + "] IsolatedTestForSigmaGateway().GetSigmaLBInfo() => " + okCheckLBInfo);
					}
				}
				// The socket is closed here on the normal path. An exception skips this line and
				// the socket is closed in the catch below.
				DisconnectSocket(sock, rto.ip);

			}
			catch (Exception e)
			{
				rto.AnyException = e;
				DisconnectSocket(sock, rto.ip);
			}
			rto.tsTaken = DateTime.Now - dtStamp;
		}
		#endregion

	}
}
