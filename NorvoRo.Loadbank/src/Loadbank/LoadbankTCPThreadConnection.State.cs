/*
 * Holds the state shared between the worker thread and the public methods: six request triggers,
 * caller events, limits for polling, flooding and reconnecting, cached device data and diagnostic
 * counters. The worker and its reply handler write the cached data, and callers read it through
 * the Last* properties. Of these, only the payload is guarded by lock_LPD. The trigger properties
 * map names onto fixed slots of Trigs, so the array order and these indexes must agree.
 */
using NorvoRo.Loadbank.Extracted;
using NorvoRo.Loadbank.HardwareConfigs;
using System;
using System.Net.Sockets;
using System.Threading;

namespace NorvoRo.Loadbank
{
    public partial class LoadbankTCPThreadConnection
    {
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        private TrigC T_GetModelData { get { return Trigs[0]; } }
        private TrigC T_GetPayload { get { return Trigs[1]; } }
        private TrigC T_SetIO { get { return Trigs[2]; } }
        /// <summary>
        /// Slots follow the Trigs array, where GetConfig is at 3 and SetLoadPower at 5; this list
        /// is not in index order.
        /// </summary>
        private TrigC T_SetLoadPower { get { return Trigs[5]; } }
        private TrigC T_GetConfig { get { return Trigs[3]; } }
        private TrigC T_GetArbitraryData { get { return Trigs[4]; } }
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        public event EventHandler<LoadbankEventArgs> AsyncResult;
        /// <summary>
        /// Raised by CheckTrigOver200 when a trigger's round trip takes more than 200 ms.
        /// </summary>
        public event EventHandler<DeviceMessageEventArgs> DeviceMessage;
        /// <summary>
        /// Raised during the connect-time clock check when the device clock is far off or cannot be
        /// read, and when setting it fails.
        /// </summary>
        public event EventHandler<DeviceIPAndMessageEventArgs> TimeResetOnRTC;
        /// <summary>
        /// Raised after a reconnect has run ThingsIWantToDoOnConnectAndReconnect, with the attempt
        /// and total counts in the message.
        /// </summary>
        public event EventHandler<DeviceIPAndMessageEventArgs> ReconnectedMessage;
        #endregion

        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        public bool isBusy_SettingLoad { get { return isBusy_SetIO || isBusy_SetLoadPower; } }
        /// <summary>
        /// Busy means any state other than Allowed, the idle state.
        /// </summary>
        public bool isBusy_SetIO { get { return (T_SetIO.TriggerState == TrigState.Allowed) == false; } }
        /// <summary>
        /// This and isBusy_SetIO feed isBusy_SettingLoad, which the static emulator helpers check
        /// before using the connection.
        /// </summary>
        public bool isBusy_SetLoadPower { get { return (T_SetLoadPower.TriggerState == TrigState.Allowed) == false; } }
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        private MsgSys32 transport = new MsgSys32();
        /// <summary>
        /// Second framer whose WaitHeader the constructor raises to 4.5 seconds. The log, log-clear
        /// and flash calls use it, while the short commands use transport.
        /// </summary>
        private MsgSys32 transLong = new MsgSys32();

        /// <summary>
        /// The payload is polled once its last completed reply is at least this many seconds old;
        /// with 1.0, a reply completed 1.2 s ago triggers a new request.
        /// </summary>
        private double _SecondsBetweenAutoUpdate = 1.0;
        public DateTime LastReconnectTime { get { return dtLastReconnectAttempt; } }
        /// <summary>
        /// Stamped at every connect attempt; a reconnect waits until _MinimumReconnectTimeMS has
        /// passed since this time.
        /// </summary>
        private DateTime dtLastReconnectAttempt = DateTime.MinValue;
        /// <summary>
        /// Minimum gap in ms between reconnect attempts while disconnected.
        /// </summary>
        private double _MinimumReconnectTimeMS = 3000.0;

        /// <summary>
        /// The queue drain breaks once the count exceeds this value, so 10 lets 11 queued messages
        /// go out per loop pass.
        /// </summary>
        private int FloodBreak_QueuedMessagesPerLoop = 10;
        /// <summary>
        /// A connected pass that finds this many sent-but-unanswered messages, or the
        /// trigger-timeout count below, sets Trigger_Disconnect.
        /// </summary>
        private int DisconnectMarker_MaxWaitingMessages = 24;
        private int DisconnectMarker_MaxTriggerTimeouts = 3;

        /// <summary>
        /// Set together by SetSocketStyle. isASYNC is true only when IN and OUT are both set, and
        /// while they are false the worker neither reads replies, sends, times out triggers nor
        /// reconnects.
        /// </summary>
        private bool FLAG_OK_TO_PROC_IN = true;
        private bool FLAG_OK_TO_PROC_OUT = true;
        private bool FLAG_OK_TO_RECONNECT = true;
        /// <summary>
        /// Gates the clock check and clock set done in ThingsIWantToDoOnConnectAndReconnect.
        /// </summary>
        private bool FLAG_OK_TO_SETDATETIME_ON_CONNECT = true;
        /// <summary>
        /// While false, a trigger request is not followed by mARE.Set and waits for the loop's
        /// timed wait to end.
        /// </summary>
        private bool TriggerAutoResetEventWhenNeeded = false;

        /// <summary>
        /// Age in ms after which CheckForFailure reports a non-Allowed trigger as timed out.
        /// </summary>
        private double TimeoutMSTrigger = 5000.0;
        /// <summary>
        /// Pause after each trigger send; 0 sends them back to back.
        /// </summary>
        private int msTriggerSleeping = 0;

        /// <summary>
        /// Each trigger holds at most one outstanding request of its kind, and the worker sends
        /// Requested ones in this array order.
        /// </summary>
        private TrigC[] Trigs = new TrigC[]
        {
            new TrigC("ModelData"),
            new TrigC("PayloadData"),
            new TrigC("SetIO"),
            new TrigC("GetConfig"),
            new TrigC("GetArbitraryData"),
            new TrigC("SetLoadPower")
        };

        /// <summary>
        /// Flags set by callers or by reply handling and then consumed and cleared by the worker on
        /// a later pass.
        /// </summary>
        private bool Trigger_Disconnect = false;
        private bool Trigger_Connect = false;
        private bool Trigger_GetTemperatureStatuses = false;
        private bool Trigger_RefreshPeripheralConfig = false;

        /// <summary>
        /// Updated only by the blocking PageUnit when the device returns CALL_IS_OK.
        /// </summary>
        private DateTime dtLastPageSent = DateTime.MinValue;
        private uint uiLastPageSecondsRequested = 0;
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        private object lock_LPD = new object();

        /// <summary>
        /// Starts as Unprogrammed and is replaced by SetTheHardwareConfig every time SetLastModel
        /// runs.
        /// </summary>
        private aHardwareConfig HWC = new Unprogrammed();

        /// <summary>
        /// The caches start as default objects, so readers get objects rather than null before the
        /// first reply.
        /// </summary>
        private LoadbankPayloadData _LastPayload = new LoadbankPayloadData();
        private LoadbankModelData _LastModel = new LoadbankModelData();
        private LoadbankConfig _LastConfig = new LoadbankConfig();
        private ArbitraryStorage _LastArbitraryStorage = new ArbitraryStorage();

        /// <summary>
        /// Null means there is no temperature setup to send.
        /// </summary>
        private TemperatureSetup _SelectedTemperatureSetup = null;
        private TemperatureDevicesStatuses _LastTemperatureDeviceStatuses = new TemperatureDevicesStatuses();

        private LoadbankSensorConfig _LastSensorConfig = new LoadbankSensorConfig();
        private LoadbankSensorValues _LastSensorValues = new LoadbankSensorValues();

        private GatewayNamePlates _LastNamePlates = new GatewayNamePlates();
        private string _BootloaderVersion = "";
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region
        private bool[] arySwitchEnables = new bool[16]  { true, true, true, true,
                                                          true, true, true, true ,
                                                          true, true, true, true ,
                                                          true, true, true, true};
        /// <summary>
        /// Out-of-range indexes such as -1 or 16 are ignored; valid ones set the user enable flag
        /// that GetSwitchEnableStatesCustom reads.
        /// </summary>
        public void SetSwitchUserEnableStateByIndex(int idx, bool Enabled)
        {
            if (idx < 0) { return; }
            if (idx >= arySwitchEnables.Length) { return; }

            arySwitchEnables[idx] = Enabled;
        }

        public SwitchEnableStates[] GetSwitchEnableStates()
        {
            // All bits set means no switch is low-flow disabled, which is the result unless the
            // config turns low flow on.
            ushort lowFlow = ushort.MaxValue;

            LoadbankConfig lc = LastConfig;
            // The config's LowFlow_SwitchMask is used only when LowFlowMakesSense holds and
            // LowFlow_ModeEnable is non-zero.
            if (lc.LowFlowMakesSense())
            {
                bool bLowFlowOn = lc.LowFlow_ModeEnable != 0;
                if (bLowFlowOn) { lowFlow = lc.LowFlow_SwitchMask; }
            }

            return GetSwitchEnableStatesCustom(lowFlow);
        }
        public SwitchEnableStates[] GetSwitchEnableStatesCustom(ushort LowFlowMask)
        {
            // The result has 16 entries, one per user enable flag.
            SwitchEnableStates[] ary = new SwitchEnableStates[16];

            for (int i = 0; i < arySwitchEnables.Length; i++)
            {
                ary[i] = new SwitchEnableStates();
                ary[i].UserDisabled = (arySwitchEnables[i] == false);
                // A set bit i keeps switch i in; a clear bit marks it LowFlowDisabled. With mask
                // 0x00FF, switches 0 to 7 stay and 8 to 15 are low-flow disabled.
                ary[i].LowFlowDisabled = ((LowFlowMask & (1 << i)) == 0);
            }

            return ary;
        }

        public DateTime dtLastModelUpdated
        {
            get { return _dtLastModelUpdated; }
        }
        /// <summary>
        /// Set by SetLastModel whenever a model is stored.
        /// </summary>
        private DateTime _dtLastModelUpdated = DateTime.MinValue;

        /// <summary>
        /// Set to true when new model or payload data is stored; callers clear them through these
        /// setters once they have used the data.
        /// </summary>
        public bool ModelDataIsDirty { get { return _ModelDataWasUpdated; } set { _ModelDataWasUpdated = value; } }
        public bool PayloadDataIsDirty { get { return _PayloadDataWasUpdated; } set { _PayloadDataWasUpdated = value; } }

        private bool _ModelDataWasUpdated = false;
        private bool _PayloadDataWasUpdated = false;
        /// <summary>
        /// Cleared on connect and whenever SelectedTemperatureSetup changes; set once the device
        /// accepts the setup.
        /// </summary>
        private bool _IHadATemperatureSetupCompleted = false;


        /// <summary>
        /// Sent to the device on connect when the model uses an operating voltage.
        /// </summary>
        public ushort CachedOperatingVoltage = 0;
        /// <summary>
        /// NaN means there is no outlet-temperature alarm limit to push on connect.
        /// </summary>
        public double CachedOutletTemperature = Double.NaN;

        /// <summary>
        /// Completion time of the payload trigger, which is also the base of the polling interval.
        /// </summary>
        public DateTime LastPayloadResponse { get { return T_GetPayload.dtCompleted; } }

        public LoadbankPayloadData LastPayload
        {
            get
            {
                LoadbankPayloadData lpd = null;

                //do the lock around the whole thing
                lock (lock_LPD)
                {
                    // The lock makes this read wait while SetLastPayloadData rewrites bits and
                    // swaps objects. The returned object is the cached one itself, so later
                    // in-place changes, such as ValidParse cleared on disconnect, show through it.
                    lpd = _LastPayload;
                }

                return lpd;
            }
            private set
            {
                // Routing through SetLastPayloadData gives every stored payload the RemoteMode and
                // Fans rewrites.
                SetLastPayloadData(value);
            }
        }
        public LoadbankModelData LastModel { get { return _LastModel; } }
        public LoadbankConfig LastConfig
        {
            get { return _LastConfig; }
            private set
            {
                _LastConfig = value;
                LoadbankConfig lc = value;

                // The config is stored even when the two versions differ; the mismatch only
                // produces a console warning.
                bool bWarning = (lc.ConfigVersion == lc.ThinkVersion) == false;
                if (bWarning)
                {
                    ConsoleWriteLine(_ipaddress, string.Format("ConfigVersion={0} but parsed to {1}", lc.ConfigVersion, lc.ThinkVersion), true);
                }
            }
        }

        public aHardwareConfig LastHardwareConfig { get { return HWC; } }

        public ArbitraryStorage LastArbitraryStorage { get { return _LastArbitraryStorage; } }

        public TemperatureSetup SelectedTemperatureSetup
        {
            get { return _SelectedTemperatureSetup; }
            set
            {
                // Clearing the completed flag makes __DoThingsWithTemperatureSetup send the new
                // setup.
                _SelectedTemperatureSetup = value;
                _IHadATemperatureSetupCompleted = false;
            }
        }
        public TemperatureDevicesStatuses LastTemperatureDeviceStatuses
        {
            get { return _LastTemperatureDeviceStatuses; }
            protected set { _LastTemperatureDeviceStatuses = value; }
        }

        public string BootLoaderVersion { get { return _BootloaderVersion; } }

        public LoadbankSensorConfig LastSensorConfig
        {
            get { return _LastSensorConfig; }
            protected set { _LastSensorConfig = value; }
        }
        public LoadbankSensorValues LastSensorValues
        {
            get { return _LastSensorValues; }
            protected set { _LastSensorValues = value; }
        }
        public GatewayNamePlates LastNamePlates
        {
            get { return _LastNamePlates; }
            protected set { _LastNamePlates = value; }
        }

        #endregion



        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        #region
        private uint AsyncIOValue = 0;
        /// <summary>
        /// Shadows of the last values given to SetLoadPower and SetIOState. Both reply handlers
        /// write all three into the cached payload on CALL_IS_OK.
        /// </summary>
        public int AsyncPowerWatts = 0;
        public int AsyncPowerVARs = 0;

        private int notReady = 0;
        /// <summary>
        /// totalReconnectCount counts every attempt until ClearDiagErrors, while subReconnectCount
        /// counts attempts since the last successful reconnect and is reset there.
        /// </summary>
        private int totalReconnectCount = 0;
        private int subReconnectCount = 0;
        /// <summary>
        /// Incremented for each message sent and decremented for each reply read. It is reset to
        /// zero while disconnected and when a reconnect attempt succeeds.
        /// </summary>
        private int waitingMessages = 0;
        /// <summary>
        /// Counts trigger timeouts and is reset while disconnected and by SetSocketStyle; reaching
        /// DisconnectMarker_MaxTriggerTimeouts forces a disconnect.
        /// </summary>
        private int triggerTimeoutCount = 0;

        /// <summary>
        /// Largest round trips seen for the payload and SetIO triggers, cleared by ClearDiagErrors.
        /// </summary>
        private double _MaxRoundTripMS = 0;
        private double _MaxRoundTripIOMS = 0;
        /// <summary>
        /// Running average of payload round trips, fed by CheckTrigOver200.
        /// </summary>
        private AvgTrack avtPayload = new AvgTrack();
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////

        #region

        private CountdownEvent cdeSETIO = null;
        /// <summary>
        /// Single slot each: a call queued after a trigger timeout replaces an event that is still
        /// waiting, and the replaced one is never signalled.
        /// </summary>
        private CountdownEvent cdeSETPower = null;

        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
    }
}
