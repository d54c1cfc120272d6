/*
 * Runs one background worker per loadbank connection and holds the blocking request and reply
 * calls that the worker and callers use. The constructors fill LBConstructorOptions and start the
 * thread. ThreadWorker connects and can fill the cached model, payload and config first, then
 * switches the socket style and signals tware. Its loop reads one reply per pass into
 * SwitchCommand, polls the payload, drains the queue, sends Requested triggers, times triggers out
 * and reconnects. The blocking calls take a Socket and check that the reply command equals the
 * request plus one before reading a 4-byte status.
 */
using NorvoRo.Loadbank.Extracted;
using NorvoRo.Loadbank.HardwareConfigs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace NorvoRo.Loadbank
{
    public partial class LoadbankTCPThreadConnection
    {
        //A class just for our constructor options
        public class LBConstructorOptions
        {
            /// <summary>
            /// Defaults: the standard port, async on, no tware (so nobody waits for setup), no
            /// cached operating voltage and NaN outlet temperature, meaning no alarm limit is
            /// pushed.
            /// </summary>
            public ushort port = LoadbankTCPThreadConnection.LOADBANK_SOFTWARE_PORT;
            public bool isASYNC = true;
            public AutoResetEvent tware = null;

            public ushort PreCachedOperatingVoltage = 0;
            public double PreCachedOutletTemperature = Double.NaN;
        }

        #region Constructors and Main Startup Routines

        /// <summary>
        /// Takes the options defaults for port, mode and tware; only the pre-cached values pass
        /// through. The worker thread starts before this returns.
        /// </summary>
        public LoadbankTCPThreadConnection(SynchronizationContext Context, IPAddress ipaddress, ushort PreCachedOperatingVoltage = 0, double PreCachedOutletTemperature = Double.NaN)
        {

            cLoadbankTCPThreadConnection(Context, ipaddress, new LBConstructorOptions()
            {
                PreCachedOperatingVoltage = PreCachedOperatingVoltage,
                PreCachedOutletTemperature = PreCachedOutletTemperature
            });
        }

        public LoadbankTCPThreadConnection(SynchronizationContext Context, string ipaddress, ushort port, bool isASYNC, AutoResetEvent tware,
                                                ushort PreCachedOperatingVoltage = 0, double PreCachedOutletTemperature = Double.NaN)
        {
            IPAddress myIP = null;
            bool bResult = IPAddress.TryParse(ipaddress, out myIP);
            // An address that does not parse becomes IPAddress.None, and the thread is still
            // started with it.
            if (bResult == false) { myIP = IPAddress.None; }

            LBConstructorOptions options = new LBConstructorOptions()
            {
                port = port,
                isASYNC = isASYNC,
                tware = tware,
                PreCachedOperatingVoltage = PreCachedOperatingVoltage,
                PreCachedOutletTemperature = PreCachedOutletTemperature,
            };

            cLoadbankTCPThreadConnection(Context, myIP, options);
        }

        /// <summary>
        /// All fields are set before StartThread, because the worker reads them as soon as it runs;
        /// for example, the connect-time steps send CachedOperatingVoltage and
        /// CachedOutletTemperature.
        /// </summary>
        private void cLoadbankTCPThreadConnection(SynchronizationContext Context, IPAddress ipaddress, LBConstructorOptions options)
        {
            UIContext = Context;

            this.CachedOperatingVoltage = options.PreCachedOperatingVoltage;
            this.CachedOutletTemperature = options.PreCachedOutletTemperature;

            _ipaddress = ipaddress;
            _port = options.port;

            // 0 days, 0 hours, 0 minutes, 4 seconds and 500 ms gives a 4.5 s header wait for the
            // long transfers on transLong.
            transLong.WaitHeader = new TimeSpan(0, 0, 0, 4, 500);

            // True makes the worker run the connect-time reads before it switches the socket
            // style.
            bool GetCopiesOfDataFirst = true;
            lttcThreadArgument d = new lttcThreadArgument(options.isASYNC, options.tware, GetCopiesOfDataFirst);
            this.StartThread(d);
        }

        /// <summary>
        /// Runs under lock_LPD so that readers of LastPayload never get a payload whose bits have
        /// not been rewritten yet. Depending on LastHardwareConfig, the RemoteMode and Fans bits
        /// are rebuilt from alarm bits instead of being taken as reported.
        /// </summary>
        private void SetLastPayloadData(LoadbankPayloadData value)
        {
            lock (lock_LPD)
            {
                //first snap in the RemoteMode and Fans values
                bool rmBit = value.IO.IsSet(SoftIOBitMask.RemoteMode);
                // The Fans bit as reported by the device, kept before any rewrite below.
                bool fansBit = value.IO.IsSet(SoftIOBitMask.Fans);
                // When RemoteMode comes from alarms, it is the inverse of the ManualMode alarm
                // bit: ManualMode set gives RemoteMode clear, and the reverse.
                if (LastHardwareConfig.RemoteModeComesFrom == ValueComesFrom.AlarmValues)
                {
                    bool manualBit = value.Alarms.IsSet(SoftAlarmBitMask.ManualMode);
                    value.IO = value.IO.SetBitState(SoftIOBitMask.RemoteMode, manualBit == false); //"FALSE" means RemoteMode!!!
                }
                // Models whose blowers are fixed on always report Fans set.
                if (LastHardwareConfig.BlowersComesFrom == ValueComesFrom.FixedOn)
                {
                    value.IO = value.IO.SetBitState(SoftIOBitMask.Fans, true);
                }
                // With RemoteBit fixed at true, Fans becomes true when ManualMode is clear and the
                // device reported Fans, or when the airflow alarm is enabled in AlarmsEnabledMask
                // and not currently set.
                if (LastHardwareConfig.BlowersComesFrom == ValueComesFrom.AlarmValues)
                {
                    bool RemoteBit = true;
                    // manualBit here is true when the ManualMode alarm is clear.
                    bool manualBit = (value.Alarms.IsSet(SoftAlarmBitMask.ManualMode) == false);
                    bool HasAirFlow = LastHardwareConfig.AlarmsEnabledMask.IsSet(SoftAlarmBitMask.AirFlow);
                    bool IsAirFlow = value.Alarms.IsSet(SoftAlarmBitMask.AirFlow);

                    if (RemoteBit)
                    {
                        //in remote mode, manualbit should be 0
                        bool basedOnFlow = false;
                        // For example, ManualMode clear with Fans reported 0, airflow alarm
                        // enabled and not set: the first test fails and the second sets Fans true.
                        if (manualBit && fansBit) { basedOnFlow = true; }
                        else if (HasAirFlow && (IsAirFlow == false)) { basedOnFlow = true; }
                        value.IO = value.IO.SetBitState(SoftIOBitMask.Fans, basedOnFlow);
                    }
                    else
                    {
                        bool basedOnFlow = true;
                        if (HasAirFlow && (IsAirFlow == false)) { basedOnFlow = false; }
                        value.IO = value.IO.SetBitState(SoftIOBitMask.Fans, basedOnFlow == false); //for local, we have to turn on the ON/OFF state
                    }
                }
                // Only now is the rewritten payload published, still inside the lock.
                _LastPayload = value;
            }

            // Set after the lock is released; callers clear it through PayloadDataIsDirty.
            _PayloadDataWasUpdated = true;
        }
        /// <summary>
        /// Stores the model and picks the hardware config for its iModel. With a socket,
        /// SetTheHardwareConfig reads arbitrary storage on it again; without one it uses the cached
        /// storage. The reply handlers call this without a socket.
        /// ThingsIWantToDoOnConnectAndReconnect reads storage just before calling it, so the fresh
        /// copy is used.
        /// </summary>
        private void SetLastModel(LoadbankModelData value, Socket _s = null)
        {
            // _LastModel is set first, because SetTheHardwareConfig reads
            // LastModel.isECUOnGateway.
            _LastModel = value;

            //HEY THIS COULD BE SLOW BUT IT LOOKS LIKE FOR NOW IT'S GOING TO BE AN INTERLOCK THING
            SetTheHardwareConfig(aHardwareConfig.GetAConfigFromModelIndex(_LastModel.iModel), _s);

            // Marks the model as new and records when, for ModelDataIsDirty and
            // dtLastModelUpdated.
            _ModelDataWasUpdated = true;
            _dtLastModelUpdated = DateTime.Now;
        }

        /// <summary>
        /// Installs the config, then, for models whose switch values come from on-board storage,
        /// checks the storage and uses it to fill the switch taps and the model name. Storage that
        /// has the wrong type, or the wrong model when the defaults carry one, is replaced by the
        /// defaults.
        /// </summary>
        private void SetTheHardwareConfig(aHardwareConfig theHWC, Socket _s = null)
        {
            // HWC is switched before the storage checks, so LastHardwareConfig already returns
            // this config while taps are filled.
            HWC = theHWC;

            TapAndNameStorage defaults = theHWC.tnsDefaultType;
            bool shouldTestStorageForNames = theHWC.SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage;
            // Set from the same condition as the names flag, so both checks run or neither does.
            bool shouldTestStorageForModel = shouldTestStorageForNames;

            if (shouldTestStorageForNames || shouldTestStorageForModel)
            {
                //our holder we are storing in memory
                ArbitraryStorage localStorage = _LastArbitraryStorage;

                //this holder would hold the values from an ARBITRARYSTORAGE call
                TapAndNameStorage myStorage = TapAndNameStorage.FromArbitraryStorage(localStorage);

                // A null socket skips the device read and keeps the cached storage as the source.
                if (_s != null)
                {
                    ResultStatus rs = GetArbitraryStorage(_s, out localStorage);
                    // When the read fails, myStorage stays built from the cached copy.
                    if (rs == ResultStatus.CALL_IS_OK)
                    {
                        //now if we just got the TNS holders back, build it in a cleaner format 
                        myStorage = TapAndNameStorage.FromArbitraryStorage(localStorage);
                    }
                }

                //validate that the storage type is expected...
                bool TypeMatch = defaults.StorageType == (myStorage?.StoredInBytesType ?? ArbitraryStorageTypeEnum.Unknown);
                // A null storage counts as type Unknown and model 0 in these comparisons.
                bool ModelMatch = defaults.Model_Optional == (myStorage?.Model_Optional ?? 0);

                // A type mismatch replaces both the working copy and the cache with the defaults.
                if (TypeMatch == false)
                {
                    Trace.WriteLine("[" + IPAddressString + "] ArbitraryStorage type (" + _LastArbitraryStorage.StoredInBytesType.ToString() + ") does match expected (" + defaults.StorageType.ToString() + ") **DEFAULTING**");
                    // The defaults object is stored as the cached ArbitraryStorage, so later calls
                    // compare against it.
                    myStorage = defaults;
                    _LastArbitraryStorage = myStorage;
                }
                else if (TypeMatch && defaults.IContainModelNumber && (ModelMatch == false))
                {
                    Trace.WriteLine("[" + IPAddressString + "] ArbitraryStorage Model (" + myStorage.Model_Optional + ") does match expected (" + defaults.Model_Optional + ") **DEFAULTING**");
                    myStorage = defaults;
                    _LastArbitraryStorage = myStorage;
                }

                // Storage counts as populated unless it is null or exactly JustNameStorage; any
                // other type, defaults included, fills the taps.
                bool haveBeenPopulated = myStorage != null && typeof(JustNameStorage).Equals(myStorage?.GetType()) == false;
                if (haveBeenPopulated)
                {
                    if (shouldTestStorageForNames)
                    {
                        //first clear the switch values we have, the length may change
                        theHWC.ClearSwitchValues();

                        // On a gateway model the taps come from the name plates, not from storage;
                        // the LBCMD_GET_LBINFO reply calls SetLastModel again so they are
                        // refreshed.
                        if (LastModel.isECUOnGateway)
                        {
                            //special case where in the case of the EHA gateway we actually get taps from ECU through Expander but don't have the names of the switches
                            theHWC.SetTaps(LastNamePlates);

                        }
                        else
                        {
                            //set to whatever we're going to get from the ArbitraryStorage()
                            theHWC.SetTaps(myStorage.TheTaps.ToArray());
                        }

                        //get all the total on the success
                        theHWC.ComputeTapPositionCapacities();

                    }
                    if (shouldTestStorageForModel)
                    {
                        // The config's Name comes from storage, and the connect-time outlet sensor
                        // lookup uses it.
                        theHWC.Name = myStorage.LoadbankModelName;
                    }
                }
            }
        }

        /// <summary>
        /// Diagnostics read by callers; the reconnect and round-trip values can be reset with
        /// ClearDiagErrors.
        /// </summary>
        public int NotReady { get { return notReady; } }
        public int TotalReconnectCount { get { return totalReconnectCount; } }
        /// <summary>
        /// Attempts since the last successful reconnect, reset to 0 when one succeeds.
        /// </summary>
        public int FailedConnectionAttempts { get { return subReconnectCount; } }
        /// <summary>
        /// Messages sent minus replies read, as counted by the worker loop.
        /// </summary>
        public int MessagesWaiting { get { return waitingMessages; } }
        public int TriggerTimeoutCount { get { return triggerTimeoutCount; } }

        public double MaxRoundTripMS { get { return _MaxRoundTripMS; } }
        /// <summary>
        /// Average of the payload round trips recorded by CheckTrigOver200.
        /// </summary>
        public double AvgRoundTripMS { get { return avtPayload.Average; } }
        public double MaxRoundTripIOMS { get { return _MaxRoundTripIOMS; } }

        /// <summary>
        /// Reports Stopped when there is no thread object.
        /// </summary>
        public System.Threading.ThreadState TheThreadState { get { return (myT != null) ? myT.ThreadState : System.Threading.ThreadState.Stopped; } }

        /// <summary>
        /// Reads the device time with a blocking call on _sockASYNC and returns true when it is 25
        /// hours or more away from DateTime.UtcNow. A failed read returns false, so the clock is
        /// then not set.
        /// </summary>
        protected bool YouAreGonnaNeedToSetTheClock(LoadbankModelData lmd)
        {
            bool bTimeShouldBeReset = false;
            // With the flag off, this returns false without talking to the device.
            if (FLAG_OK_TO_SETDATETIME_ON_CONNECT)
            {
                //only call this if _sockASYNC.Connected (or pass _sockASYNC if not null?)
                DateTime dt = DateTime.MinValue;
                ResultStatus rs = GetDateTime(_sockASYNC, out dt);
                if (rs == ResultStatus.CALL_IS_OK)
                {
                    DateTime now = DateTime.UtcNow;
                    // The difference is absolute, so a device either 30 h behind or 30 h ahead
                    // gives 30 and counts.
                    double tshours = Math.Abs((now - dt).TotalHours);
                    if (tshours >= 25)
                    {
                        //trigger an event on the main thread
                        bTimeShouldBeReset = true;

                        // The event is raised only when lmd parsed and the model supports an
                        // on-board RTC; the function still returns true without it.
                        if (lmd != null && lmd.ValidParse == ValidParseEnum.TRUE && lmd.supportsOnBoardRTC)
                        {
                            TriggerTimeResetOnRTC(lmd.SerialNumber, "RTC Invalid Time Found: " + dt.ToString());
                        }
                        else
                        {
                            //otherwise ignore it
                        }
                    }
                }
                else
                {
                    // lmd must not be null on this path, since its SerialNumber is read.
                    TriggerTimeResetOnRTC(lmd.SerialNumber, "ToSetTheClock::GetDateTime() returned " + rs.ToString() + ", with " + dt.ToString());
                }
            }
            return bTimeShouldBeReset;
        }

        /// <summary>
        /// Called by the worker each time it requests a payload. It sends the peripheral requests
        /// straight to the socket, bypassing the queue and the triggers, and counts them in
        /// waitingMessages. Their replies are stored by SwitchCommand.
        /// </summary>
        protected void DoThingsWithPeriphSensors()
        {
            LoadbankModelData lmd = _LastModel;
            // Both the feature check and the model's sensor-config check must pass.
            bool bCanUseIt = aHardwareConfig.CanUseThisFeature(lmd, aHardwareConfig.FeatureEnum.PeriphSensorConfig);
            bool bIsProper = aHardwareConfig.ModelHasASensorConfig((SupportedHWConfigs)lmd.iModel);
            if (bCanUseIt && bIsProper)
            {
                bool triggerIt = false;

                //if asked
                bool td1 = Trigger_RefreshPeripheralConfig;

                //if trying to create the default
                bool td2 = _LastSensorConfig.ValidParse != ValidParseEnum.TRUE || _LastSensorConfig.TestMatches == false;

                //don't do it for now
                bool td3 = false;

                // A missing, unparsed or non-matching cached config is requested again on every
                // poll until a good one is stored.
                if (td1 || td2 || td3)
                {
                    Trigger_RefreshPeripheralConfig = false;

                    byte[] outMsg2 = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_PERIPHCONFIG, new byte[0]); ;
                    // WriteDiscrete only sends; the reply is read later by the loop.
                    transport.WriteDiscrete(_sockASYNC, outMsg2, true);
                    // Counted like any other send, so unanswered peripheral requests push toward
                    // the disconnect limit.
                    waitingMessages++;
                    // 10 ms pause between direct writes.
                    System.Threading.Thread.Sleep(10);
                }

                //////////GetPeriphSensorValues()
                byte[] outMsg3 = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_PERIPHVALS, new byte[0]); ;
                // Sensor values are requested on every poll once the feature checks pass.
                transport.WriteDiscrete(_sockASYNC, outMsg3, true);
                waitingMessages++;
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// For models that support a temperature setup, this requests probe statuses and sends the
        /// selected setup until the device accepts it. Status requests go straight to the socket,
        /// while the setup uses a blocking round trip on _sockASYNC.
        /// </summary>
        protected void __DoThingsWithTemperatureSetup()
        {
            if (_LastModel.supportsTemperatureSetup)
            {
                //check the "TemperatureStatuses" which is the same as a "PROBE_STATUS_MSG" which will check the 
                //    the sensor connectivity and how many points (if it's in the loadbank)

                TimeSpan ts = DateTime.Now - LastTemperatureDeviceStatuses.Timestamp;

                //in case we reset the flag here (we had an old TS to begin with)
                bool td1 = Trigger_GetTemperatureStatuses;

                //in case we have a temperature setup (o/w no point it doing this)
                bool td2 = _IHadATemperatureSetupCompleted && _SelectedTemperatureSetup != null;

                //in case it's been more than five minutes
                bool td3 = ts.TotalMinutes > 5;

                // Sends when asked, when a setup has completed, or when the last statuses are more
                // than five minutes old. After a setup completes, the request goes out on every
                // call.
                if (td1 || td2 || td3)
                {
                    Trigger_GetTemperatureStatuses = false;

                    //we could probably do this as a message in the queue...vs the direct one below with reply callback
                    byte[] outMsg = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_TEMPSTATUS, new byte[0]); ;
                    // The GET_TEMPSTATUS reply replaces LastTemperatureDeviceStatuses with a fresh
                    // timestamp, which restarts the five-minute check.
                    transport.WriteDiscrete(_sockASYNC, outMsg, true);
                }

                // The setup is sent on each call until one returns CALL_IS_OK.
                if (_IHadATemperatureSetupCompleted == false && _SelectedTemperatureSetup != null)
                {
                    // The static overload uses its own MsgSys32 on the shared socket.
                    ResultStatus rs = SetTemperatureSetup(_sockASYNC, _SelectedTemperatureSetup);
                    if (rs == ResultStatus.CALL_IS_OK)
                    {
                        _IHadATemperatureSetupCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Logs only results other than CALL_IS_OK.
        /// </summary>
        private void debugCheck(string strFunc, ResultStatus rs)
        {
            if (rs != ResultStatus.CALL_IS_OK) { ConsoleWriteLine(TheIPAddress, strFunc + " returned: " + rs.ToString()); }
        }

        /// <summary>
        /// Blocking start-up sequence run on the worker thread after a connect. The model is read
        /// first, because every later step depends on its feature flags. Storage, bootloader
        /// version, name plates and operating voltage come before SetLastModel, so the hardware
        /// config is built from fresh data. The peripheral config comes after, because its outlet
        /// sensor lookup uses the config's Name. Payload, config and the clock check follow, and
        /// each step pauses 20 ms.
        /// </summary>
        protected void ThingsIWantToDoOnConnectAndReconnect()
        {
            LoadbankModelData myLMD = null;
            LoadbankPayloadData myLPD = null;
            LoadbankConfig myLBC = null;

            // Cleared so the temperature setup is sent again after every connect.
            _IHadATemperatureSetupCompleted = false;

            if (_sockASYNC.Connected)
            {
                // myLMD is set even when this fails, because the overload always creates the
                // object; the feature flags then come from an unparsed model.
                ResultStatus rs = GetModelData(_sockASYNC, transport, out myLMD);
                debugCheck("GetModelData()", rs);
                System.Threading.Thread.Sleep(20);

                bool UseIt_BootloaderVersion = myLMD.supportsBootloaderVersion;
                bool UseIt_ModelSpecStore = myLMD.supportsArbitraryStorage;
                bool UseIt_PeriphSensorConfig = aHardwareConfig.CanUseThisFeature(myLMD, aHardwareConfig.FeatureEnum.PeriphSensorConfig);
                bool UseIt_OperatingVoltage = aHardwareConfig.ModelUsesOperatingVoltage(myLMD.iModel);

                bool UseIt_GatewayNamePlates = myLMD.isECUOnGateway;
                // The cached outlet limit is pushed only when the peripheral config is usable and
                // a value was supplied (not NaN).
                bool UseIt_CachedOutletTemp = UseIt_PeriphSensorConfig && (double.IsNaN(this.CachedOutletTemperature) == false);

                //Now doing the Niceness work
                if (UseIt_ModelSpecStore)
                {
                    // The out argument writes straight into the cache that SetLastModel uses
                    // below.
                    ResultStatus rsAS = GetArbitraryStorage(_sockASYNC, out _LastArbitraryStorage);
                    System.Threading.Thread.Sleep(20);
                    debugCheck("GetArbitraryStorage()", rsAS);
                }
                if (UseIt_BootloaderVersion)
                {
                    ResultStatus rsBootLoader = GetBootloaderVersion(_sockASYNC, out _BootloaderVersion);
                    System.Threading.Thread.Sleep(20);
                    debugCheck("GetBootloaderVersion()", rsBootLoader);
                }
                if (UseIt_GatewayNamePlates)
                {
                    // Parses into the cached name plates object itself, so the cache is updated in
                    // place.
                    ResultStatus rsNamePlate = GetNamePlates(_sockASYNC, _LastNamePlates);
                    System.Threading.Thread.Sleep(20);
                    debugCheck("GetNamePlates()", rsNamePlate);

                    //until we are sure that we get the namplates from here...
                    if (LastNamePlates.ProbablyAValidNamePlate() == false)
                    {
                        ConsoleWriteLine(_ipaddress, "On Connect GetNamePlates() is giving zero values, probably need to keep asking.");
                    }
                }
                if (UseIt_OperatingVoltage)
                {
                    // Sends the voltage cached at construction; it is sent again after every
                    // reconnect.
                    ResultStatus rsOpVolts = SetOperatingVoltage(_sockASYNC, this.CachedOperatingVoltage);
                    debugCheck("SetOperatingVoltage()", rsOpVolts);
                }

                // No socket is passed, because storage has just been read into the cache above.
                SetLastModel(myLMD);

                //have to test this after the HWC
                if (UseIt_PeriphSensorConfig)
                {
                    // Writes straight into the cached sensor config.
                    ResultStatus rsGPSC = GetPeriphSensorConfig(_sockASYNC, out _LastSensorConfig);
                    System.Threading.Thread.Sleep(20);
                    debugCheck("GetPeriphSensorConfig(" + myLMD.SerialNumber + ")", rsGPSC);

                    aHardwareConfig CC = this.LastHardwareConfig;
                    if (UseIt_CachedOutletTemp)
                    {
                        LoadbankSensorConfig lsc2Send = _LastSensorConfig;
                        // -1 means the hardware config, by Name, has no "Outlet Temperature"
                        // sensor.
                        int idx = abaseSensorStruct.GetSensorIDXForType(CC.Name, "Outlet Temperature");
                        bool bFound = idx != -1;
                        if (bFound)
                        {
                            // lsc2Send is the cached config object, so the cache is changed in
                            // place before the queued send.
                            lsc2Send.Sensors[idx].AlarmHigh = this.CachedOutletTemperature;
                            // Queued, so it is sent by the worker loop once the style is async and
                            // the socket is connected.
                            SetSensorConfigQueued(lsc2Send);

                            ConsoleWriteLine(_ipaddress, "Setting [Outlet Temperature].AlarmHigh = " + lsc2Send.Sensors[idx].AlarmHigh.ToString());
                        }
                        else
                        {
                            ConsoleWriteLine(_ipaddress, "Did not find [Outlet Temperature] Sensor");
                        }
                    }
                }
            }
            if (_sockASYNC.Connected)
            {
                // The blocking overloads for payload and config replace LastPayload and LastConfig
                // by default.
                ResultStatus rsPayload = GetPayloadData(_sockASYNC, out myLPD);
                System.Threading.Thread.Sleep(20);
            }
            if (_sockASYNC.Connected)
            {
                ResultStatus rsConfig = GetLoadbankConfig(_sockASYNC, out myLBC);
                System.Threading.Thread.Sleep(20);
            }

            //Now doing the NON- Niceness work
            if (_sockASYNC.Connected && FLAG_OK_TO_SETDATETIME_ON_CONNECT)
            {
                // The clock is set only when the device time is 25 hours or more off.
                if (YouAreGonnaNeedToSetTheClock(LastModel))
                {
                    // The failure event below uses the serial number from LastModel, which was set
                    // by SetLastModel above.
                    ResultStatus rsTC = SetDateTime(_sockASYNC, System.DateTime.UtcNow);

                    bool bProblem = (rsTC != ResultStatus.CALL_IS_OK);
                    if (bProblem)
                    {
                        TriggerTimeResetOnRTC(LastModel.SerialNumber, "SetDateTime() returned: " + rsTC.ToString());
                    }

                    System.Threading.Thread.Sleep(20);
                }
            }

            //Everyone have their stuff back?
            bool DidWeFindIt = false;
            // Logs which of the three caches did not parse after the connect sequence.
            if (LastPayload.ValidParse == ValidParseEnum.TRUE && LastModel.ValidParse == ValidParseEnum.TRUE &&
                    LastConfig.ValidParse == ValidParseEnum.TRUE) { DidWeFindIt = true; }
            if (DidWeFindIt == false)
            {
                ConsoleWriteLine(TheIPAddress, "lpd=" + LastPayload.ValidParse.ToString() + ", lmd=" + LastModel.ValidParse.ToString()
                        + ", lc=" + LastConfig.ValidParse.ToString());
            }
        }


        /////////////////////////////
        /////////////////////////////
        protected override void ThreadWorker(object arg)
        {
            //default inits...
            byte[] outMsg = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_PAYLOADDATA, emptyByteArray);

            // The worker connects first, then takes its settings from the argument. Missing
            // settings mean sync style, no setup event and a connect-time read.
            bool WillBeAsync = false;
            AutoResetEvent twARE = null;
            bool GetCopiesOfDataFirst = true;

            // The time of this attempt starts the reconnect spacing.
            bool Success = ConnectSocket();
            dtLastReconnectAttempt = DateTime.Now;

            //the inbound arguments for this thread
            lttcThreadArgument myLTTC = arg as lttcThreadArgument;
            // lttcThreadArgument is the form the constructors pass.
            if (myLTTC != null)
            {
                WillBeAsync = myLTTC.WillBeAsync;
                twARE = myLTTC.twARE;
                GetCopiesOfDataFirst = myLTTC.GetCopiesOfDataFirst;
            }
            // The alternative form must hold bool, AutoResetEvent and bool in that order; a
            // non-bool first or third element throws on the cast.
            object[] myargs = arg as object[];
            if (myargs != null)
            {
                WillBeAsync = (bool)myargs[0];
                twARE = myargs[1] as AutoResetEvent;
                GetCopiesOfDataFirst = (bool)myargs[2];
            }

            // Only done when the first connect worked; otherwise the reconnect branch runs it
            // after a later successful connect.
            if (GetCopiesOfDataFirst)
            {
                if (_sockASYNC.Connected) { ThingsIWantToDoOnConnectAndReconnect(); }
            }

            // With false, every loop pass skips reading, sending, trigger timeouts and reconnects,
            // and only handles the disconnect and connect flags and the wait.
            SetSocketStyle(WillBeAsync);

            // Set before tware is signalled, so a waiting caller sees setup as done and the caches
            // filled.
            doneWithSetup = true;
            if (twARE != null) { twARE.Set(); } //when I'm done any constructor should wait up

            System.Threading.Thread.Sleep(20);
            // One pass per wake or per tsLoopSleep wait.
            while (this.ThreadKeepGoing)
            {
                ///////////////////////////////////////////////////////////////////////////////
                if (FLAG_OK_TO_PROC_IN)
                {
                    if (_sockASYNC.Connected)
                    {
                        // A reply is read only when at least 8 bytes are buffered, and at most one
                        // reply is handled per pass.
                        if (_sockASYNC.Available >= 8) //are their was a discrete response?
                        {
                            SwitchCommand();
                            // Decremented for whatever reply was read, matched or not.
                            waitingMessages--;
                        }
                    }
                }

                ///////////////////////////////////////////////////////////////////////////////
                if (FLAG_OK_TO_PROC_OUT)
                {
                    if (_sockASYNC.Connected)
                    {
                        // Staleness is measured from the completion of the last payload reply.
                        TimeSpan elapsed = (DateTime.Now - T_GetPayload.dtCompleted);
                        bool SomeAreStale = elapsed.TotalSeconds >= _SecondsBetweenAutoUpdate;
                        if (SomeAreStale)
                        {
                            // A payload request that is still pending is not repeated; the
                            // peripheral requests ride along only with a new one.
                            if (T_GetPayload.TriggerState == TrigState.Allowed)
                            {
                                T_GetPayload.SetState(TrigState.Requested, outMsg);
                                LastPollTime = DateTime.Now;

                                DoThingsWithPeriphSensors();
                            }

                            // While the model or config caches are not valid, they are requested
                            // again on each stale pass whose trigger is free.
                            bool lmdNotOK = (LastModel.ValidParse != ValidParseEnum.TRUE);
                            bool lbcNotOK = (LastConfig.ValidParse != ValidParseEnum.TRUE);
                            bool GatewayNamePlatesNotOK = false;
                            // Only gateway models check their name plates.
                            if (_LastModel.isECUOnGateway) { GatewayNamePlatesNotOK = _LastNamePlates.ProbablyAValidNamePlate() == false; }

                            if ((lmdNotOK) && (T_GetModelData.TriggerState == TrigState.Allowed))
                            {
                                ConsoleWriteLine(TheIPAddress, "*** lmd=FALSE => Retry");
                                // Goes through the async wrapper, which also requests arbitrary
                                // storage.
                                GetModelData(out LoadbankModelData dummy);
                                //queue up the message and let it roam...
                            }
                            if ((lbcNotOK) && (T_GetConfig.TriggerState == TrigState.Allowed))
                            {
                                ConsoleWriteLine(TheIPAddress, "*** lbc=FALSE => Retry");
                                GetLoadbankConfig(out LoadbankConfig dummy);
                                //queue up the message and let it roam...
                            }
                            if (GatewayNamePlatesNotOK)
                            {
                                ConsoleWriteLine(TheIPAddress, "*** GatewayNamePlates=FALSE => Retry");
                                uint outCMD = (uint)lbCMDS.LBCMD_GET_LBINFO;
                                byte[] outPayload = new byte[0];
                                byte[] outMsgNP = transport.BuildMessage(outCMD, outPayload);
                                // Name plates have no trigger, so they are written directly and
                                // sent again on every stale pass until they look valid.
                                transport.WriteDiscrete(_sockASYNC, outMsgNP, true);
                                waitingMessages++;
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                    }

                    if (_sockASYNC.Connected)
                    {
                        // Queued messages go out before the triggers in the same pass.
                        int queueCounter = 0;
                        while (theQ.Count > 0)
                        {
                            byte[] outMsgQ = DeQueue();
                            transport.WriteDiscrete(_sockASYNC, outMsgQ, true);
                            waitingMessages++;
                            queueCounter++;
                            ConsoleWriteLine(_ipaddress, "QUEUE waitingMessages=" + waitingMessages.ToString());
                            // The break comes after the send, so a limit of 10 sends 11; with 15
                            // queued, 11 go now and 4 on the next pass.
                            if (queueCounter > FloodBreak_QueuedMessagesPerLoop) { break; }
                        }


                        // Requested triggers are sent in Trigs order; their reply handlers set
                        // them back to Allowed.
                        foreach (TrigC tc in Trigs)
                        {
                            if (tc.TriggerState == TrigState.Requested)
                            {
                                // Marked Processing before the write, so a caller checking the
                                // trigger during the send sees it busy.
                                tc.SetState(TrigState.Processing);
                                transport.WriteDiscrete(_sockASYNC, tc.Data, true);
                                waitingMessages++;
                                if (msTriggerSleeping > 0) { System.Threading.Thread.Sleep(msTriggerSleeping); }
                            }
                        }
                    }

                    //now check the triggers
                    foreach (TrigC tc in Trigs)
                    {
                        //for checking timeouts
                        if (tc.TriggerState != TrigState.Allowed)
                        {
                            // Every trigger that is not Allowed, whether Requested or Processing,
                            // is checked against the 5000 ms limit.
                            bool died = tc.CheckForFailure(TimeoutMSTrigger);
                            if (died)
                            {
                                // Counts toward DisconnectMarker_MaxTriggerTimeouts; the count is
                                // cleared only while disconnected or by SetSocketStyle.
                                triggerTimeoutCount++;
                                ConsoleWriteLine(_ipaddress, "TriggerTimeout: " + tc.FriendlyName + ", Count=" + triggerTimeoutCount.ToString());
                            }
                        }
                    }
                }

                ///////////////////////////////////////////////////////////////////////////////
                if (_sockASYNC.Connected)
                {
                    //last ditch error check
                    if (waitingMessages >= DisconnectMarker_MaxWaitingMessages) { Trigger_Disconnect = true; }
                    // Either limit forces a disconnect later in this same pass: 24 unanswered
                    // messages or 3 trigger timeouts.
                    if (triggerTimeoutCount >= DisconnectMarker_MaxTriggerTimeouts) { Trigger_Disconnect = true; }
                }
                else
                {
                    //we want to clear these while disconnected so we're starting "fresh" if we reconnect
                    triggerTimeoutCount = 0;
                    // Clearing both counters while disconnected lets a reconnect start from zero.
                    waitingMessages = 0;
                }

                // Reconnecting follows FLAG_OK_TO_RECONNECT, which SetSocketStyle sets together
                // with the processing flags.
                if (FLAG_OK_TO_RECONNECT)
                {
                    //test for connection
                    bool CurrentlyConnected = _sockASYNC.Connected;
                    if (CurrentlyConnected == false)
                    {
                        //These are essential as the bounce back messages become invalid
                        LastPayload.ValidParse = ValidParseEnum.FALSE;
                        // The ValidParse flags are cleared on the cached objects themselves, so
                        // callers holding them, and the retry checks after a reconnect, treat the
                        // data as stale.
                        LastModel.ValidParse = ValidParseEnum.FALSE;
                        LastConfig.ValidParse = ValidParseEnum.FALSE;

                        TimeSpan ts = DateTime.Now - dtLastReconnectAttempt;
                        // With 3000 ms spacing, a pass 1.2 s after the last attempt does nothing,
                        // and one at 3.1 s tries again.
                        bool TimeStateIsGood = ts.TotalMilliseconds >= _MinimumReconnectTimeMS;
                        if (TimeStateIsGood)
                        {
                            dtLastReconnectAttempt = DateTime.Now;
                            totalReconnectCount++;
                            subReconnectCount++;

                            // Every attempt counts toward both counters before the result is
                            // known.
                            bool CS = ConnectSocket();
                            // Logs on every 20th failed attempt since the last success, to keep
                            // the console quiet.
                            if (subReconnectCount % 20 == 0)
                            {
                                ConsoleWriteLine(_ipaddress, "tried to reconnect[" + subReconnectCount.ToString() + ", " + totalReconnectCount.ToString() + "] with: " + CS.ToString());
                            }

                            // A successful connect drops any count left from before.
                            if (CS) { waitingMessages = 0; }
                            bool CA = _sockASYNC.Connected;
                            if (CurrentlyConnected != CA)
                            {
                                if ((CurrentlyConnected == false) && (CA))
                                {
                                    // Runs the blocking start-up reads on this thread, between
                                    // passes of the loop.
                                    ThingsIWantToDoOnConnectAndReconnect();

                                    TriggerReconnectedMessage(LastModel.SerialNumber, "Try: " + subReconnectCount.ToString() + ", Total: " + totalReconnectCount.ToString());
                                    // Reset only after a reconnect is handled, so the event
                                    // reports how many tries it took.
                                    subReconnectCount = 0;
                                }
                                ConsoleWriteLine(_ipaddress, "connection change " + CurrentlyConnected.ToString() + " => " + CA.ToString());
                            }
                        }
                    }
                }
                if (Trigger_Disconnect)
                {
                    Trigger_Disconnect = false;
                    // Handled after the reconnect check, so a disconnect set this pass takes
                    // effect now and a reconnect waits for a later pass.
                    this.DisconnectSocket();

                }
                if (Trigger_Connect)
                {
                    //when we get to the connect
                    Trigger_Connect = false;
                    // Connects on request, without the spacing check, and restarts the spacing
                    // from now.
                    ConnectSocket();
                    dtLastReconnectAttempt = DateTime.Now;
                }

                // Waits up to tsLoopSleep, or less when a wrapper sets mARE.
                bool ThreadWasAwoken = mARE.WaitOne(tsLoopSleep);
            }

            // Runs once ThreadKeepGoing turns false.
            this.DisconnectSocket();

            //disconnect and close socket
            ConsoleWriteLine(_ipaddress, "thread exit");
        }


        /////////////////////////////
        /////////////////////////////
        private bool SwitchCommand()
        {
            // Reads one framed reply from _sockASYNC and handles it by its command, which is the
            // request code plus one. Trigger replies set their trigger back to Allowed first, then
            // update the caches and raise AsyncResult with the request code. Returns true for the
            // cases that set somethingFired.
            bool somethingFired = false;

            // Blocks on the socket; the worker calls this only when 8 or more bytes are buffered.
            byte[] loadedBytes = transport.ReadMessage(_sockASYNC, true);
            lbCMDS mCommand = (lbCMDS)transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            switch (mCommand)
            {
                case lbCMDS.LBCMD_GET_MODELDATA + 1u:
                    {
                        // The trigger is released before parsing, so a new request can be made
                        // even when this reply does not parse.
                        T_GetModelData.SetState(TrigState.Allowed);

                        LoadbankModelData lmd = new LoadbankModelData();
                        // The parse result is not checked; the model is stored either way, and its
                        // ValidParse drives the retry in the worker loop.
                        bool bParseResult = lmd.TryParse(mdata);
                        // No socket here, so the hardware config uses the cached storage instead
                        // of a blocking read on this socket.
                        SetLastModel(lmd);

                        TriggerAsyncResult(lbCMDS.LBCMD_GET_MODELDATA, LastModel);
                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_GET_PAYLOADDATA + 1u:
                    {
                        T_GetPayload.SetState(TrigState.Allowed);

                        LoadbankPayloadData lpd = new LoadbankPayloadData();
                        bool bParseResult = lpd.TryParse(mdata);
                        if (bParseResult == false) { ConsoleWriteLine(_ipaddress, "Got LBCMD_GET_PAYLOADDATA+1 parse=" + bParseResult.ToString()); }

                        // The setter rewrites the RemoteMode and Fans bits under the lock before
                        // storing.
                        LastPayload = lpd;

                        // Records round-trip time for the statistics and the over-200 ms message.
                        CheckTrigOver200(T_GetPayload);

                        TriggerAsyncResult(lbCMDS.LBCMD_GET_PAYLOADDATA, lpd);
                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_GET_CONFIG + 1u:
                    {
                        T_GetConfig.SetState(TrigState.Allowed);
                        ConsoleWriteLine(_ipaddress, "(async) GET_CONFIG returned");

                        LoadbankConfig lbc = new LoadbankConfig();
                        bool bParseResult = lbc.TryParse(mdata);
                        // The setter warns when the config's versions disagree and stores it
                        // anyway.
                        LastConfig = lbc;

                        TriggerAsyncResult(lbCMDS.LBCMD_GET_CONFIG, lbc);
                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_SET_CONFIG + 1u:
                    {
                        ConsoleWriteLine(_ipaddress, "(async) SET_CONFIG returned");

                        ResultStatus rsFromNode = ResultStatus.CALL_IS_FAIL;
                        // Replies shorter than 4 bytes are reported as CALL_IS_FAIL.
                        if (mdata.Length >= 4) { rsFromNode = (ResultStatus)BitConverter.ToInt32(mdata, 0); }
                        TriggerAsyncResult(lbCMDS.LBCMD_SET_CONFIG, rsFromNode);

                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_GET_ARBITRARYSTORAGE + 1u:
                    {
                        T_GetArbitraryData.SetState(TrigState.Allowed);
                        ConsoleWriteLine(_ipaddress, "(async) GET_ARBITRARYSTORAGE returned");

                        ArbitraryStorage data = new ArbitraryStorage();
                        // The storage follows a 4-byte status, as in the sync reads.
                        bool bParseResult = data.TryParse(mdata, 4);

                        // The parse result is not checked; the new object replaces the cache
                        // either way.
                        _LastArbitraryStorage = data;
                        // Rebuilds the hardware config with the new storage, which also refreshes
                        // the model timestamp and dirty flag.
                        SetLastModel(this._LastModel);

                        TriggerAsyncResult(lbCMDS.LBCMD_GET_ARBITRARYSTORAGE, data);
                        break;
                    }
                case lbCMDS.LBCMD_SET_SOFTIOSTATE + 1u:
                    {
                        T_SetIO.SetState(TrigState.Allowed);

                        ResultStatus rsFromNode = ResultStatus.CALL_IS_FAIL;
                        // The same 4-byte status rule as the other set replies.
                        if (mdata.Length >= 4) { rsFromNode = (ResultStatus)BitConverter.ToInt32(mdata, 0); }

                        CheckTrigOver200(T_SetIO);

                        // Shadow values are applied only when a caller passed an event with the
                        // request.
                        if (this.cdeSETIO != null)
                        {
                            // All three shadows are applied, so the power values come from the
                            // last SetLoadPower call.
                            if (rsFromNode == ResultStatus.CALL_IS_OK)
                            {
                                _LastPayload.IO = AsyncIOValue;
                                _LastPayload.cmdwatts = AsyncPowerWatts;
                                _LastPayload.cmdvars = AsyncPowerVARs;
                            }

                            // Signal releases one count of the caller's event; the slot is then
                            // cleared for the next request.
                            cdeSETIO.Signal();
                            cdeSETIO = null;
                        }


                        // mCommand - 1u turns the reply code back into the request code for the
                        // event.
                        TriggerAsyncResult(mCommand - 1u, rsFromNode);
                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_SETLOAD_POWER + 1u:
                    {
                        T_SetLoadPower.SetState(TrigState.Allowed);
                        ResultStatus rsFromNode = ResultStatus.CALL_IS_FAIL;
                        if (mdata.Length >= 4) { rsFromNode = (ResultStatus)BitConverter.ToInt32(mdata, 0); }

                        // The log shows the shadow values stored at request time.
                        ConsoleWriteLine(_ipaddress, "SetLoadPower(" + AsyncPowerWatts + ", " + AsyncPowerVARs + ") Returned [" + rsFromNode.ToString() + "]");

                        CheckTrigOver200(T_SetLoadPower);

                        if (this.cdeSETPower != null)
                        {
                            if (rsFromNode == ResultStatus.CALL_IS_OK)
                            {
                                _LastPayload.IO = AsyncIOValue;
                                _LastPayload.cmdwatts = AsyncPowerWatts;
                                _LastPayload.cmdvars = AsyncPowerVARs;
                            }

                            cdeSETPower.Signal();
                            cdeSETPower = null;
                        }

                        // Reported with the request code, as in the IO reply.
                        TriggerAsyncResult(mCommand - 1u, rsFromNode);
                        somethingFired = true;
                        break;
                    }
                case lbCMDS.LBCMD_SET_TEMPSETUP + 1:
                    {
                        // A short reply keeps CALL_IS_NO_BYTES_READ, so the setup is sent again
                        // later.
                        ResultStatus rsFromNode = ResultStatus.CALL_IS_NO_BYTES_READ;
                        if (mdata.Length >= 4) { rsFromNode = (ResultStatus)BitConverter.ToInt32(mdata, 0); }

                        if (rsFromNode == ResultStatus.CALL_IS_OK) { _IHadATemperatureSetupCompleted = true; }
                        break;
                    }
                case lbCMDS.LBCMD_GET_TEMPSTATUS + 1:
                    {
                        byte[] DataBuffer = mdata;
                        ResultStatus rsFromNode = ResultStatus.CALL_IS_FAIL;
                        if (mdata.Length >= 4) { rsFromNode = (ResultStatus)BitConverter.ToInt32(mdata, 0); }

                        List<PROBE_STATUS_MSG> aryPSM = new List<PROBE_STATUS_MSG>();

                        // Records start after the 4-byte status, NeedSize bytes each.
                        int ptrData = 4;
                        int itemLength = PROBE_STATUS_MSG.NeedSize;
                        bool bTryParseResult = true;
                        while (bTryParseResult)
                        {
                            PROBE_STATUS_MSG psm = new PROBE_STATUS_MSG();

                            // Records are read at offsets 4, 4+NeedSize, 4+2·NeedSize and so on
                            // until TryParse returns false; every record before that point is
                            // kept.
                            bTryParseResult = psm.TryParse(DataBuffer, ptrData);
                            ptrData = ptrData + itemLength;

                            if (bTryParseResult)
                            {
                                if (aryPSM != null) { aryPSM.Add(psm); }
                            }
                        }

                        rsFromNode = bTryParseResult ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
                        // The new timestamp restarts the five-minute refresh check in
                        // __DoThingsWithTemperatureSetup.
                        LastTemperatureDeviceStatuses = new TemperatureDevicesStatuses(aryPSM.ToArray(), DateTime.Now);

                        break;

                    }
                case lbCMDS.LBCMD_GET_PERIPHCONFIG + 1:
                    {
                        byte[] DataBuffer = mdata;
                        LoadbankSensorConfig lsc = new LoadbankSensorConfig();
                        lsc.TryParse(DataBuffer, 0);

                        ResultStatus rsFromNode = lsc.ValidParse == ValidParseEnum.TRUE
                                                    ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;

                        debugCheck("(async) GetPeriphSensorConfig()", rsFromNode);
                        // A config that does not parse is not stored, so the periodic request
                        // repeats.
                        if (rsFromNode == ResultStatus.CALL_IS_OK)
                        {
                            _LastSensorConfig = lsc;
                        }
                        break;
                    }
                case lbCMDS.LBCMD_SET_PERIPHCONFIG + 1:
                    {
                        byte[] DataBuffer = mdata;

                        int resultFromNode = (DataBuffer.Length >= 4) ? System.BitConverter.ToInt32(DataBuffer, 0) : (int)ResultStatus.CALL_IS_FAIL;
                        // Set whatever the status, so the next poll reads the config back.
                        Trigger_RefreshPeripheralConfig = true;
                        break;
                    }
                case lbCMDS.LBCMD_GET_PERIPHVALS + 1:
                    {
                        byte[] DataBuffer = mdata;

                        LoadbankSensorValues lsv = new LoadbankSensorValues();
                        lsv.TryParse(DataBuffer, 0);

                        ResultStatus rsFromNode = lsv.ValidParse == ValidParseEnum.TRUE
                                                    ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;

                        debugCheck("(async) GetPeriphSensorValues()", rsFromNode);

                        // Stored even when it did not parse; its ValidParse shows that.
                        _LastSensorValues = lsv;

                        break;
                    }
                case lbCMDS.LBCMD_SET_PAGEMODE + 1:
                    {
                        byte[] DataBuffer = mdata;

                        // The status is read and no cached state changes.
                        int resultFromNode = (DataBuffer.Length >= 4) ? System.BitConverter.ToInt32(DataBuffer, 0) : (int)ResultStatus.CALL_IS_FAIL;

                        break;
                    }
                case lbCMDS.LBCMD_SET_OPVOLTAGE + 1:
                    {
                        byte[] DataBuffer = mdata;

                        int resultFromNode = (DataBuffer.Length >= 4) ? System.BitConverter.ToInt32(DataBuffer, 0) : (int)ResultStatus.CALL_IS_FAIL;
                        ConsoleWriteLine(_ipaddress, "LBCMD_SET_OPVOLTAGE returned: " + (ResultStatus)resultFromNode);

                        break;
                    }
                case lbCMDS.LBCMD_GET_LBINFO + 1:
                    {
                        byte[] DataBuffer = mdata;

                        //this is weird... do it in a detached way
                        GatewayNamePlates gnp = new GatewayNamePlates();
                        gnp.TryParse(DataBuffer);
                        ResultStatus rsFromNode = gnp.ValidParse == ValidParseEnum.TRUE
                            ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
                        debugCheck("(async) GetNamePlates()", rsFromNode);

                        // Replaces the cache, which is then checked on each stale pass on gateway
                        // models.
                        _LastNamePlates = gnp;
                        ConsoleWriteLine(_ipaddress, "LBCMD_GET_LBINFO returned: " + gnp.Volts1.ToString() + " volts");

                        // Refreshes the hardware config so gateway taps come from the new name
                        // plates.
                        SetLastModel(_LastModel);
                        break;
                    }
                default:
                    ConsoleWriteLine(_ipaddress, "Got unknown command?? [" + mCommand.ToString() + ", dz=" + mdata.Length.ToString() + ")");
                    // The event carries LBCMD_LAST_EMPTY and the reply code that was not handled.
                    TriggerAsyncResult(lbCMDS.LBCMD_LAST_EMPTY, mCommand);
                    break;
            }

            // The cases for storage, temperature, peripheral, page, voltage and name-plate
            // replies, and the default case, return false.
            return somethingFired;
        }


        /////////////////////////////
        /////////////////////////////
        private void CheckTrigOver200(TrigC theTrig)
        {
            // Round trip of the trigger, from going to Processing to being completed; the handlers
            // call this right after returning the trigger to Allowed.
            TimeSpan ts = theTrig.dtCompleted - theTrig.dtProcessing;

            // Payload round trips feed both the average and the maximum; SetIO round trips feed
            // only their own maximum.
            if (theTrig == T_GetPayload)
            {
                avtPayload.AddNumberToAverage(ts.TotalMilliseconds);
                if (ts.TotalMilliseconds > _MaxRoundTripMS) { _MaxRoundTripMS = ts.TotalMilliseconds; }
            }
            else if (theTrig == T_SetIO)
            {
                if (ts.TotalMilliseconds > _MaxRoundTripIOMS) { _MaxRoundTripIOMS = ts.TotalMilliseconds; }
            }

            // Sent at 10:00:00.000 and completed at 10:00:00.350 gives 350 ms, which is over 200
            // and raises DeviceMessage.
            if (ts.TotalMilliseconds > 200)
            {
                string strVIP = string.Format("T_{0} S:{1:MM/dd/yyyy HH:mm:ss.ffff}, R:{2:MM/dd/yyyy HH:mm:ss.ffff} = {3}",
                                              theTrig.FriendlyName, theTrig.dtProcessing, theTrig.dtCompleted, ts.TotalMilliseconds);

                TriggerDeviceMessage(_ipaddress, strVIP);
            }
        }
        #endregion

        /// <summary>
        /// SetSocketStyle sets both flags together, so in practice this follows its last argument.
        /// </summary>
        public bool isASYNC { get { return FLAG_OK_TO_PROC_IN && FLAG_OK_TO_PROC_OUT; } }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so StackFrame(1) names the real
        /// caller in the log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] //we don't want to gum up inlining cause
        public void SetSocketStyle(bool ASYNC)
        {
            string congregate = "";
            StackFrame frame = new StackFrame(1);
            string funName = frame?.GetMethod()?.Name;
            congregate = "from " + funName;

            ConsoleWriteLine(TheIPAddress, "SetSocketStyle(" + ASYNC.ToString() + ") " + congregate);
            // All three flags follow the argument, so sync style also stops reconnecting.
            FLAG_OK_TO_PROC_IN = ASYNC;
            FLAG_OK_TO_PROC_OUT = ASYNC;
            FLAG_OK_TO_RECONNECT = ASYNC;

            //reset any trigger counting
            triggerTimeoutCount = 0;

            System.Threading.Thread.Sleep(1);

            // The shared socket is handed to Communication.ClearSocket before either style uses it
            // again.
            Communication.ClearSocket(_sockASYNC, 1000);
        }


        /// <summary>
        /// Only sets a flag; the worker connects on its next pass and restarts the reconnect
        /// spacing.
        /// </summary>
        public void Connect()
        {
            //Just the triggers for now...the thread does the work
            Trigger_Connect = true;
        }

        public void Disconnect(bool DirectDisconnect = false)
        {
            // True disconnects on the caller's thread at once; false leaves it to the worker's
            // next pass.
            if (DirectDisconnect) { this.DisconnectSocket(); }
            else { Trigger_Disconnect = true; } //This is still fine without a thread; the thread manages the disconnect
        }

        /// <summary>
        /// Leaves waitingMessages and triggerTimeoutCount alone; those are reset by the worker and
        /// SetSocketStyle.
        /// </summary>
        public void ClearDiagErrors()
        {
            totalReconnectCount = 0;
            subReconnectCount = 0;

            _MaxRoundTripMS = 0;
            _MaxRoundTripIOMS = 0;
            avtPayload.Clear();
        }


        /// <summary>
        /// Event raisers fire only when OkToFireEvents holds, and pass the event to
        /// EventSync.SyncEvent with the UIContext given at construction.
        /// </summary>
        private void TriggerAsyncResult(lbCMDS lbe, object o)
        {
            if (OkToFireEvents) { EventSync.SyncEvent<LoadbankEventArgs>(this.UIContext, AsyncResult, this, new LoadbankEventArgs(lbe, o)); }
        }

        private void TriggerDeviceMessage(System.Net.IPAddress ipIP, string msg)
        {
            if (OkToFireEvents) { EventSync.SyncEvent<DeviceMessageEventArgs>(this.UIContext, DeviceMessage, this, new DeviceMessageEventArgs(msg)); }
        }

        private void TriggerTimeResetOnRTC(string strSerialNumber, string strMessage)
        {
            if (OkToFireEvents) { EventSync.SyncEvent<DeviceIPAndMessageEventArgs>(this.UIContext, TimeResetOnRTC, this, new DeviceIPAndMessageEventArgs(this.TheIPAddress, strSerialNumber, strMessage)); }
        }

        private void TriggerReconnectedMessage(string strSerialNumber, string strMessage)
        {
            if (OkToFireEvents) { EventSync.SyncEvent<DeviceIPAndMessageEventArgs>(this.UIContext, ReconnectedMessage, this, new DeviceIPAndMessageEventArgs(this.TheIPAddress, strSerialNumber, strMessage)); }
        }

        #region Stand Alone SYNC calls

        /// <summary>
        /// Opens its own socket to the standard port with the given connect timeout and uses a
        /// fresh MsgSys32, so no connection object is needed. When the connect fails, the default
        /// model comes back and SocketErrorCode tells why.
        /// </summary>
        public static LoadbankModelData IsolatedGetLoadbankModelData(IPAddress ip, out int SocketErrorCode, int ConnectTimeoutMS = 1500)
        {
            LoadbankModelData lmd = new LoadbankModelData();

            Socket _sockSYNC = Communication.CreateSocket(-1, false);
            SocketErrorCode = Communication.TimeoutConnectWithErrorCode(_sockSYNC, ip, LOADBANK_SOFTWARE_PORT, ConnectTimeoutMS);
            // The read runs only when connected; the socket is disconnected in both cases.
            if (_sockSYNC.Connected)
            {
                //SYNC version is not a trigger
                MsgSys32 transport = new MsgSys32();
                GetModelData(_sockSYNC, transport, out lmd);
            }

            aTCPThread.DisconnectSocket(_sockSYNC, ip);

            return lmd;
        }

        /// <summary>
        /// Same pattern as the isolated model read, returning storage parsed after the 4-byte
        /// status.
        /// </summary>
        public static ArbitraryStorage IsolatedGetArbitraryStorage(IPAddress ip, out int SocketErrorCode, int ConnectTimeoutMS = 1500)
        {
            ArbitraryStorage theStorage = new ArbitraryStorage();

            Socket _sockSYNC = Communication.CreateSocket(-1, false);
            SocketErrorCode = Communication.TimeoutConnectWithErrorCode(_sockSYNC, ip, LOADBANK_SOFTWARE_PORT, ConnectTimeoutMS);
            if (_sockSYNC.Connected)
            {
                //SYNC version is not a trigger
                MsgSys32 transport = new MsgSys32();
                GetArbitraryStorage(_sockSYNC, transport, out theStorage);
            }

            aTCPThread.DisconnectSocket(_sockSYNC, ip);

            return theStorage;
        }

        /// <summary>
        /// Returns CALL_IS_DEFAULT when the connect fails; it does not update any instance page
        /// state.
        /// </summary>
        public static ResultStatus IsolatedPageUnit(IPAddress ip, uint SecondsToPageFor, out int SocketErrorCode, int ConnectTimeoutMS = 1500)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            Socket _sockSYNC = Communication.CreateSocket(-1, false);

            SocketErrorCode = Communication.TimeoutConnectWithErrorCode(_sockSYNC, ip, LOADBANK_SOFTWARE_PORT, ConnectTimeoutMS);
            if (_sockSYNC.Connected)
            {
                //SYNC version is not a trigger
                MsgSys32 transport = new MsgSys32();
                theRS = PageUnitStatic(_sockSYNC, transport, SecondsToPageFor);
            }

            aTCPThread.DisconnectSocket(_sockSYNC, ip);

            return theRS;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        #region

        public void SetRequest_TemperatureStatuses()
        {
            // Consumed by __DoThingsWithTemperatureSetup, which clears it when it sends.
            Trigger_GetTemperatureStatuses = true;
        }

        /// <summary>
        /// Consumed by DoThingsWithPeriphSensors on the next payload request.
        /// </summary>
        public void SetRequest_RefreshPeripheralConfig()
        
        { Trigger_RefreshPeripheralConfig = true; }
        
        /// <summary>
        /// These pass-throughs do a blocking round trip on the shared socket with no trigger or
        /// queue.
        /// </summary>
        public LogEntry GetSysLogEntry(uint index)
        {
            return GetSysLogEntry(_sockASYNC, index);
        }

        public ResultStatus ClearSysLog()
        {
            return ClearSysLog(_sockASYNC);
        }

        public byte[] DoCommTest(byte[] outPayload)
        {
            return DoCommTest(_sockASYNC, outPayload);
        }

        public ResultStatus SetFlashProgramState(bool StartProgramming)
        {
            return SetFlashProgramState(_sockASYNC, StartProgramming);
        }

        public ResultStatus SetFlashProgramState2(bool StartProgramming, uint CRC)
        {
            return SetFlashProgramState2(_sockASYNC, StartProgramming, CRC);
        }

        public ResultStatus EraseFlashBlock(uint Address)
        {
            return EraseFlashBlock(_sockASYNC, Address);
        }

        public ResultStatus SendFlashProgram(uint Address, byte[] fbytes)
        {
            return SendFlashProgram(_sockASYNC, Address, fbytes);
        }

        public ResultStatus SystemReboot()
        {
            return SystemReboot(_sockASYNC);
        }

        public ResultStatus GetBoardTemperature(out float TemperatureF)
        {
            return GetBoardTemperature(_sockASYNC, out TemperatureF);
        }

        public ResultStatus GetRelayCounts(out uint[] RelayCounts)
        {
            return GetRelayCounts(_sockASYNC, out RelayCounts);
        }

        public ResultStatus ClearRelayCounts(uint RelayIndex, uint NewCounts)
        {
            return ClearRelayCounts(_sockASYNC, RelayIndex, NewCounts);
        }

        public ResultStatus ClearAlarms()
        {
            return ClearAlarms(_sockASYNC);
        }

        public ResultStatus SetEXTIOState(uint IO2)
        {
            return SetEXTIOState(_sockASYNC, IO2);
        }

        public ResultStatus SetLouverWithTimer(bool Opening, uint Seconds)
        {
            return SetLouverWithTimer(_sockASYNC, Opening, Seconds);
        }

        /// <summary>
        /// Null means not known: no hardware config, no master contactor feature, or no extended
        /// output mapped to it. Otherwise the cached payload's ExtendedOutputsBits are tested
        /// against the mapped mask with ExtensionMethods.IsSet.
        /// </summary>
        public bool? GetMasterContactorState()
        {
            bool? bRet = null;

            var hwc = this.LastHardwareConfig;
            bool ShouldUseMasterContactorIO =
                (hwc != null) && (hwc.MasterContactorControlComesFrom != ValueComesFrom.NotAvailable);

            if (ShouldUseMasterContactorIO)
            {
                //what "output" is it configured for??
                uint ExtendedOutput = hwc.GetExtendedOutputsMaskForFeature(
                    aHardwareConfig.ModelSpecificActionEnum.MasterContactor);
                // A zero mask means the model maps no output to the contactor.
                if (ExtendedOutput != 0)
                {
                    //rebuild from extended IO...
                    bRet = ExtensionMethods.IsSet(LastPayload.ExtendedOutputsBits, ExtendedOutput);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Builds a flag value from the louver limit inputs in the cached payload. Each limit that
        /// is mapped and active adds its flag, so both active gives CloseOn | OpenOn, and none
        /// gives BothOff.
        /// </summary>
        public aHardwareConfig.LouverBitState GetLouverSenseState()
        {
            aHardwareConfig.LouverBitState lbs = aHardwareConfig.LouverBitState.BothOff;

            var hwc = this.LastHardwareConfig;
            bool ShouldUseLouverControlIO =
                (hwc != null) && (hwc.LouverControlComesFrom != ValueComesFrom.NotAvailable);
            if (ShouldUseLouverControlIO)
            {
                //what "outputs" is it configured for??
                uint LouverClosedLimitFwdSwitch = hwc.GetExtendedInputsMaskForFeature(
                                                        aHardwareConfig.ModelSpecificActionEnum.LouversClosed);
                uint LouverOpenLimitFwdSwitch = hwc.GetExtendedInputsMaskForFeature(
                                                        aHardwareConfig.ModelSpecificActionEnum.LouversOpened);

                //rebuild from extended IO...
                if (LouverClosedLimitFwdSwitch > 0)
                {
                    // Inputs masked as zero are skipped, so they never add a flag.
                    if (ExtensionMethods.IsSet(LastPayload.ExtendedInputsBits, LouverClosedLimitFwdSwitch))
                    {
                        lbs |= aHardwareConfig.LouverBitState.CloseOn;
                    }
                }
                if (LouverOpenLimitFwdSwitch > 0)
                {
                    if (ExtensionMethods.IsSet(LastPayload.ExtendedInputsBits, LouverOpenLimitFwdSwitch))
                    {
                        lbs |= aHardwareConfig.LouverBitState.OpenOn;
                    }
                }
            }
            return lbs;
        }

        /// <summary>
        /// Same as GetLouverSenseState but reads the extended outputs, showing what is being driven
        /// rather than what is sensed.
        /// </summary>
        public aHardwareConfig.LouverBitState GetLouverControlState()
        {
            aHardwareConfig.LouverBitState lbs = aHardwareConfig.LouverBitState.BothOff;

            var hwc = this.LastHardwareConfig;
            bool ShouldUseLouverControlIO =
                (hwc != null) && (hwc.LouverControlComesFrom != ValueComesFrom.NotAvailable);
            if (ShouldUseLouverControlIO)
            {
                //what "outputs" is it configured for??
                uint LouverClosedLimitFwdSwitch = hwc.GetExtendedOutputsMaskForFeature(
                                                        aHardwareConfig.ModelSpecificActionEnum.LouversClosed);
                uint LouverOpenLimitFwdSwitch = hwc.GetExtendedOutputsMaskForFeature(
                                                        aHardwareConfig.ModelSpecificActionEnum.LouversOpened);

                //rebuild from extended IO...
                if (LouverClosedLimitFwdSwitch > 0)
                {
                    if (ExtensionMethods.IsSet(LastPayload.ExtendedOutputsBits, LouverClosedLimitFwdSwitch))
                    {
                        lbs |= aHardwareConfig.LouverBitState.CloseOn;
                    }
                }
                if (LouverOpenLimitFwdSwitch > 0)
                {
                    if (ExtensionMethods.IsSet(LastPayload.ExtendedOutputsBits, LouverOpenLimitFwdSwitch))
                    {
                        lbs |= aHardwareConfig.LouverBitState.OpenOn;
                    }
                }
            }
            return lbs;
        }



        /// <summary>
        /// Computes the extended outputs word with the bits of one feature's mask set to State,
        /// starting from the cached payload. It sends nothing; the result is meant for
        /// SetEXTIOState, which writes the whole word.
        /// </summary>
        public uint ComputeIO2ForChange(aHardwareConfig.ModelSpecificActionEnum theItem, bool State)
        {
            //start with the current or 0 if no payload
            uint oldIO2 = LastPayload?.ExtendedOutputsBits ?? 0;
            // Without a hardware config, the current word comes back unchanged.
            uint newIO2 = oldIO2;

            var hwc = this.LastHardwareConfig;
            if (hwc != null)
            {
                //what action do we want to set...
                uint mask = hwc.GetExtendedOutputsMaskForFeature(theItem);

                //Set the lone bit for the specified action to the specified state...
                newIO2 = ExtensionMethods.SetBitsFromMask(newIO2, mask, State);
            }

            return newIO2;
        }

        public ResultStatus GetPalVersion(out ushort PalVersion)
        {
            return GetPalVersion(_sockASYNC, out PalVersion);
        }

        public ResultStatus GetBootloaderVersion(out string BootloaderVersion)
        {
            return GetBootloaderVersion(_sockASYNC, out BootloaderVersion);
        }

        public ResultStatus GetDiagnosticsMode(out uint DiagMode)
        {
            return GetDiagnosticsMode(_sockASYNC, out DiagMode);
        }

        public ResultStatus SetDirectIO(uint OutputPinStates)
        {
            return SetDirectIO(_sockASYNC, OutputPinStates);
        }

        public ResultStatus GetDirectOutputs(out uint OutputPinStates)
        {
            return GetDirectOutputs(_sockASYNC, out OutputPinStates);
        }

        public ResultStatus GetDirectInputs(out uint InputPinStates)
        {
            return GetDirectInputs(_sockASYNC, out InputPinStates);
        }

        public ResultStatus SetEmulatorVoltage(float Volts)
        {
            return SetEmulatorVoltage(_sockASYNC, Volts);
        }

        public ResultStatus SetEmulatorTapPosition(int TapPosition)
        {
            return SetEmulatorTapPosition(_sockASYNC, TapPosition);
        }

        public ResultStatus GetEmulatorConfig(out EmulatorConfigTCP theConfig)
        {
            return GetEmulatorConfig(_sockASYNC, out theConfig);
        }

        public ResultStatus GetExpanderFailCounts(out uint WFC, out uint RFC)
        {
            return GetExpanderFailCounts(_sockASYNC, out WFC, out RFC);
        }


        /// <summary>
        /// The common status-only round trip. A matching reply with at least 4 bytes gives the
        /// device's status. Anything else gives CALL_IS_NO_BYTES_READ when no data came, or
        /// CALL_IS_WRONG_RESPONSE otherwise; a matching but empty reply counts as no bytes.
        /// </summary>
        private ResultStatus RoundTripOnlyReturnsStatusInt(Socket _sockSYNC, uint outCMD, byte[] outPayload)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        #region
        /*
         *  THESE FUNCTION CALLS ARE ALL BLOCKING PUBLIC ROUTINES THAT RETURN SOME VALUE
         *      OR AT LEAST SIGNAL (vs the TriggerSetXXXXXX) WHICH JUST SET A FLAG
         *      (AND PASS _sockASYNC)
         *      
         *      (UNLESS SPECIFIED)
         */


        //This is the ONLY way to get the payload data, the ASYNC routine
        //  sets it in the ASYNC holder and fires the event
        //
        public ResultStatus GetPayloadData(Socket _sockSYNC, out LoadbankPayloadData lpd, bool SetLastPayload = true)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            lpd = new LoadbankPayloadData();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_PAYLOADDATA;
            byte[] outPayload = new byte[0];
            // Blocking request and reply on the given socket through the shared transport framer.
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            // A matching reply must also carry data before it is parsed.
            if ((mCommand == (outCMD + 1)) && (mdata.Length != 0))
            {
                rs = LoadbankPayloadData.TryParse(mdata, lpd) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            // The cache is replaced even on failure, with the freshly constructed object, unless
            // SetLastPayload is false.
            if (SetLastPayload) { LastPayload = lpd; }
            return rs;
        }


        //This is the ONLY way to get the ModelData
        private static ResultStatus GetModelData(Socket _sockSYNC, MsgSys32 transport, out LoadbankModelData lmd)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            lmd = new LoadbankModelData();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_MODELDATA;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            // Static and cache-free; callers decide whether to call SetLastModel, which lets the
            // isolated read use it without an instance.
            if ((mCommand == (outCMD + 1)) && (mdata.Length != 0))
            {
                rs = LoadbankModelData.TryParse(mdata, lmd) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Static version for the isolated read. The first 4 bytes are a status that is read but
        /// not checked; the result comes from parsing the storage after it.
        /// </summary>
        private static ResultStatus GetArbitraryStorage(Socket _sockSYNC, MsgSys32 transport, out ArbitraryStorage astorage)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            astorage = new ArbitraryStorage();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_ARBITRARYSTORAGE;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] DataBuffer = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (DataBuffer.Length >= 4))
            {
                int resultFromNode = System.BitConverter.ToInt32(DataBuffer, 0);
                // The storage starts at offset 4, after the status.
                rs = astorage.TryParse(DataBuffer, 4) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (DataBuffer.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Static page request shared by IsolatedPageUnit and PageUnit; the result is the device's
        /// 4-byte status.
        /// </summary>
        private static ResultStatus PageUnitStatic(Socket _sockSYNC, MsgSys32 transport, uint SecondsToPageFor)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_PAGEMODE;
            byte[] outPayload = System.BitConverter.GetBytes(SecondsToPageFor);

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] DataBuffer = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (DataBuffer.Length >= 4))
            {
                int resultFromNode = System.BitConverter.ToInt32(DataBuffer, 0);
                rs = (ResultStatus)resultFromNode;
            }
            else
            {
                rs = (DataBuffer.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Unlike the model and payload reads, a matching reply is parsed even with no data, so an
        /// empty reply gives CALL_IS_FAIL rather than NO_BYTES_READ.
        /// </summary>
        public ResultStatus GetLoadbankConfig(Socket _sockSYNC, out LoadbankConfig lc, bool SetLastConfig = true)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            lc = new LoadbankConfig();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_CONFIG;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                rs = LoadbankConfig.TryParse(mdata, lc) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            // Replaced even on failure unless SetLastConfig is false, and the setter's version
            // warning runs each time.
            if (SetLastConfig) { LastConfig = lc; }
            return rs;
        }

        /// <summary>
        /// Blocking form of the power set. It does not touch the shadow values, the cached payload
        /// or any CountdownEvent.
        /// </summary>
        public ResultStatus SetLoadPower(Socket _sockSYNC, int Watts, int VARs, uint DelayMS)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            uint outCMD = (uint)lbCMDS.LBCMD_SETLOAD_POWER;

            List<byte> Bytes = new List<byte>();
            Bytes.AddRange(BitConverter.GetBytes(Watts));
            Bytes.AddRange(BitConverter.GetBytes(VARs));
            Bytes.AddRange(BitConverter.GetBytes(DelayMS));

            byte[] outPayload = Bytes.ToArray();
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload, 1);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
                // Only failures are logged, with the reply command and data size.
                Console.WriteLine(DateTime.Now.ToString() + " ::: [" + IPAddressString + "] SetPower() => [cmd:" + mCommand.ToString() + ", dz:" + mdata.Length.ToString() + "]");
            }
            return rs;
        }

        /// <summary>
        /// Payload is the IO word then DelayMS, 8 bytes, as on the async path.
        /// </summary>
        public ResultStatus SetIOState(Socket _sockSYNC, uint newIO, uint DelayMS)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_SOFTIOSTATE;
            List<byte> Bytes = new List<byte>();
            Bytes.AddRange(BitConverter.GetBytes(newIO));
            Bytes.AddRange(BitConverter.GetBytes(DelayMS));

            byte[] outPayload = Bytes.ToArray();
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload, 1);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
                Console.WriteLine(DateTime.Now.ToString() + " ::: [" + IPAddressString + "] SetIOState() => cmd:" + mCommand.ToString() + ", available:" + _sockASYNC.Available.ToString());
            }
            return rs;
        }

        /// <summary>
        /// Blocking config write; the cached config is not changed, so a later read is needed to
        /// see what the device holds.
        /// </summary>
        public ResultStatus SetLoadbankConfig(Socket _sockSYNC, LoadbankConfig lbc)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_CONFIG;
            byte[] outPayload = LoadbankConfig.ToBytes(lbc);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Instance version of the storage read, using the instance framer; it does not update the
        /// cache, and callers store the out value themselves.
        /// </summary>
        public ResultStatus GetArbitraryStorage(Socket _sockSYNC, out ArbitraryStorage arbsData)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            arbsData = new ArbitraryStorage();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_ARBITRARYSTORAGE;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                int resultFromNode = System.BitConverter.ToInt32(mdata, 0);
                // Storage is parsed from offset 4, after the status word.
                rs = arbsData.TryParse(mdata, 4) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// absData must not be null, since ToBytes is called on it.
        /// </summary>
        public ResultStatus SetArbitraryStorage(Socket _sockSYNC, ArbitraryStorage arbsData)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_ARBITRARYSTORAGE;
            byte[] outPayload = arbsData.ToBytes();
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        public ResultStatus SetDiagnosticsMode(Socket _sockSYNC, uint DiagMode)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_DIAGMODE;
            byte[] outPayload = BitConverter.GetBytes(DiagMode);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        public ResultStatus GetDiagnosticsMode(Socket _sockSYNC, out uint DiagMode)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            DiagMode = 0;

            // Its reply carries status and then DiagMode.
            uint outCMD = (uint)lbCMDS.LBCMD_GET_DIAGMODE;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            // The reply needs 4 + 4 = 8 bytes; a 6-byte reply is reported as a wrong or empty
            // response, not a partial result.
            if ((mCommand == (outCMD + 1)) && (mdata.Length >= (4 + 4)))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
                DiagMode = System.BitConverter.ToUInt32(mdata, 4);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Returns CALL_IS_OK whenever a matching reply has 4 or more bytes, since this reply
        /// carries no status word.
        /// </summary>
        public ResultStatus GetDateTime(Socket _sockSYNC, out DateTime dt)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            dt = DateTime.MinValue;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_DATETIME;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                UInt32 n1 = System.BitConverter.ToUInt32(mdata, 0);
                UInt32 n2 = 0;
                // The second word is optional: a 4-byte reply converts with n2 = 0.
                if (mdata.Length >= 8) { n2 = System.BitConverter.ToUInt32(mdata, 4); }

                dt = ByteManip.ConvertToNET(n1, n2);
                rs = ResultStatus.CALL_IS_OK;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Only nums[0] is sent, a 4-byte payload.
        /// </summary>
        public ResultStatus SetDateTime(Socket _sockSYNC, DateTime dt)
        {
            uint[] nums = ByteManip.ConvertFromNET(dt);

            Console.WriteLine(DateTime.Now.ToString() + " ::: SetDateTime() called");

            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_DATETIME;
            byte[] outPayload = BitConverter.GetBytes(nums[0]);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// The result is logged on every call, success or not.
        /// </summary>
        public ResultStatus SetOperatingVoltage(Socket _sockSYNC, ushort OpVolts)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_OPVOLTAGE; ;
            byte[] outPayload = BitConverter.GetBytes(OpVolts);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            ConsoleWriteLine(_ipaddress, "SetOperatingVoltage(" + OpVolts.ToString() + ") = " + rs.ToString());

            return rs;
        }


        /// <summary>
        /// Parses from offset 0, so the whole reply, with no status word skipped, is handed to the
        /// config parser.
        /// </summary>
        public ResultStatus GetPeriphSensorConfig(Socket _sockSYNC, out LoadbankSensorConfig o)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            o = new LoadbankSensorConfig();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_PERIPHCONFIG;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                o.TryParse(mdata, 0);
                rs = o.ValidParse == ValidParseEnum.TRUE ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// The cache is updated only when the device accepts the config.
        /// </summary>
        public ResultStatus SetPeriphSensorConfig(Socket _sockSYNC, LoadbankSensorConfig o)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_PERIPHCONFIG;
            byte[] outPayload = o.ToBytes();
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            if (rs == ResultStatus.CALL_IS_OK) { _LastSensorConfig = o; }
            return rs;
        }

        /// <summary>
        /// Unlike the async reply handler, this read does not update LastSensorValues.
        /// </summary>
        public ResultStatus GetPeriphSensorValues(Socket _sockSYNC, out LoadbankSensorValues o)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            o = new LoadbankSensorValues();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_PERIPHVALS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                o.TryParse(mdata, 0);
                rs = o.ValidParse == ValidParseEnum.TRUE ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Reads log entries one index at a time from 0 and stops at the first entry that does not
        /// parse or does not report CALL_IS_OK. With no socket given, another one is opened and
        /// always closed at the end. A caller's socket is closed only when CloseAtEnd is true.
        /// </summary>
        public List<LogEntry> GetSysLogs(Action<uint> ProgressFunc, Socket s = null, bool CloseAtEnd = true)
        {
            List<LogEntry> aryEntries = new List<LogEntry>();

            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                // Forcing CloseAtEnd makes sure a socket opened here is not left open.
                s = GiveMeAnotherSocket(true);
                CloseAtEnd = true;
            }

            bool keepGoing = true;
            uint myIndex = 0;
            while (keepGoing)
            {
                LogEntry le = this.GetSysLogEntry(s, myIndex);

                bool bParseSuccess = le.ValidParse == ValidParseEnum.TRUE;
                bool bResultSuccess = le.EntryStatus == ResultStatus.CALL_IS_OK;

                Console.WriteLine("GetSysLogs(" + myIndex.ToString() + ") = " + bParseSuccess.ToString() + " and " + bResultSuccess.ToString());

                // Entries 0 to 2 good and 3 failing give three entries; progress is reported as 2,
                // 3 and 4 after each good one.
                keepGoing = bParseSuccess && bResultSuccess;
                if (keepGoing)
                {
                    aryEntries.Add(le);
                    myIndex++;
                }
                else
                {
                    break;
                }

                if (ProgressFunc != null) { ProgressFunc(myIndex + 1); }
            }

            // Close and Dispose run only when closing was asked for or the socket was opened here.
            if (CloseAtEnd && s != null) { s.Close(); s.Dispose(); }

            return aryEntries;
        }

        /// <summary>
        /// Fills the caller's list like GetSysLogs, checking the token after every entry. The token
        /// is returned boxed so the caller can check whether the run was cancelled.
        /// </summary>
        public object GetSysLogsCancellable(List<LogEntry> aryEntries, Action<uint> ProgressFunc, CancellationToken areCancel, Socket s = null, bool CloseSocketAtEnd = true)
        {
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseSocketAtEnd = true;
            }

            // A socket that did not connect skips reading; it is still closed below when owned.
            if (s.Connected == false)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetSysLogsCancellable() doesn't have an open socket");
            }
            else
            {
                bool keepGoing = true;
                uint myIndex = 0;
                while (keepGoing)
                {
                    LogEntry le = this.GetSysLogEntry(s, myIndex);

                    bool bParseSuccess = le.ValidParse == ValidParseEnum.TRUE;
                    bool bResultSuccess = le.EntryStatus == ResultStatus.CALL_IS_OK;

                    keepGoing = bParseSuccess && bResultSuccess;
                    if (keepGoing)
                    {
                        aryEntries.Add(le);
                        myIndex++;
                    }
                    else
                    {
                        break;
                    }

                    if (ProgressFunc != null) { ProgressFunc(myIndex + 1); }

                    if (areCancel.IsCancellationRequested) { break; }
                }
            }

            if (CloseSocketAtEnd && s != null) { s.Close(); s.Dispose(); }

            return areCancel;
        }

        /// <summary>
        /// Reads chunks of entries, each reply giving the index to ask for next. The loop stops
        /// when the socket drops, a reply is not CALL_IS_OK, the next index is negative, or
        /// cancellation is requested.
        /// </summary>
        public object GetSysLogsBulk(List<LogEntry2> aryEntries, Action<int> ProgressFunc, CancellationToken areCancel, Socket s = null, bool CloseSocketAtEnd = true)
        {
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseSocketAtEnd = true;
            }

            if (s.Connected == false)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetSysLogsBulk() doesn't have an open socket");
            }
            else
            {
                // Starts with an OK placeholder so the loop condition lets the first request
                // through.
                LogEntryResponse le = new LogEntryResponse(); le.retstat = (int)ResultStatus.CALL_IS_OK;
                int myIndex = 0;
                while ((s.Connected) && (le.EntryStatus == ResultStatus.CALL_IS_OK) && myIndex > -1)
                {
                    le = this.GetSysLogChunk(s, myIndex);
                    // The device supplies the next index; -1 ends the loop.
                    myIndex = le.logidx;

                    // Entries from each reply are added before its status is checked by the loop
                    // condition.
                    aryEntries.AddRange(le.Logs);

                    if (ProgressFunc != null) { ProgressFunc(aryEntries.Count); }

                    if (areCancel.IsCancellationRequested) { break; }
                }
            }

            if (CloseSocketAtEnd && s != null) { s.Close(); s.Dispose(); }

            return areCancel;
        }

        /// <summary>
        /// Starts at index -1 and follows the index each reply returns until it is negative, the
        /// status is not OK, the socket drops or cancellation is requested. Progress is reported
        /// with the total entry count.
        /// </summary>
        public object GetMeterLogsCancellable(List<MeterLogEntry> aryEntries, Action<int> ProgressFunc, CancellationToken areCancel, int MaxEntries = -1, Socket s = null, bool CloseSocketAtEnd = true)
        {
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseSocketAtEnd = true;
            }

            if (s.Connected == false)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetMeterLogsCancellable() couldn't open (another) socket");
            }
            else
            {
                // -1 asks for the first batch; the reply's logidx is the cursor for the next one.
                int myIndex = -1;
                MeterLogEntryResponse le = GetMeterLogEntry(s, myIndex);
                myIndex = le.logidx;

                //add the first bunch if successful
                aryEntries.AddRange(le.Logs);

                // Progress is reported only for the batches after the first.
                while ((s.Connected) && le.EntryStatus == ResultStatus.CALL_IS_OK &&
                        (myIndex > -1) && !areCancel.IsCancellationRequested)
                {
                    le = GetMeterLogEntry(s, myIndex);
                    myIndex = le.logidx;

                    aryEntries.AddRange(le.Logs);
                    if (ProgressFunc != null) { ProgressFunc(aryEntries.Count); }
                }
            }

            if (CloseSocketAtEnd && s != null) { s.Close(); s.Dispose(); }

            return areCancel;
        }

        /// <summary>
        /// Reads the meter log file for each year and week pair, following the device's index
        /// within each file. The inner break only leaves the current week; the check at the top of
        /// the next week then ends the outer loop.
        /// </summary>
        public object GetMeterLogsByDateRange(List<MeterLogEntry> aryEntries, Action<int> ProgressFunc, CancellationToken areCancel,
                                                                                List<YearWeekNumPair> aryDates, Socket s = null, bool CloseSocketAtEnd = true)
        {
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseSocketAtEnd = true;
            }

            if (s.Connected == false)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetMeterLogsByDateRange() couldn't open (another) socket");
            }
            else
            {
                foreach (YearWeekNumPair ywp in aryDates)
                {
                    if (areCancel.IsCancellationRequested) { break; } //so you don't do a getfilepart before breaking


                    string myString = "GetMeterLogsByDateRange(" + ywp.Year.ToString() + ", " + ywp.WeekNumber.ToString() + ")";

                    int myIndex = 0;
                    MeterLogEntryResponse le = GetMeterLogFilePart(s, myIndex, ywp.Year, ywp.WeekNumber);
                    // A reply counts as dead only when it has a non-OK status and no entries; a
                    // non-OK reply that still brings entries keeps the loop going.
                    bool bDied = (le.EntryStatus != ResultStatus.CALL_IS_OK) && (le.Logs.Count == 0);

                    //if after that first one, we see nothing no need to do further stuff
                    if (le.logidx > -1)
                    {
                        // Only a first reply with a non-negative next index has its entries kept
                        // and the file followed.
                        myIndex = le.logidx;

                        //add the first bunch if successful
                        aryEntries.AddRange(le.Logs);

                        // Follows the file until the index goes negative, a reply dies, or the
                        // socket drops.
                        while ((s.Connected) && (myIndex > -1) && !bDied)
                        {
                            le = GetMeterLogFilePart(s, myIndex, ywp.Year, ywp.WeekNumber);

                            bDied = ((le.EntryStatus != ResultStatus.CALL_IS_OK) && (le.Logs.Count == 0));
                            myIndex = le.logidx;
                            aryEntries.AddRange(le.Logs);

                            if (ProgressFunc != null) { ProgressFunc(aryEntries.Count); }

                            if (areCancel.IsCancellationRequested) { break; } //break on that ProgressFunc
                        }
                    }
                }
            }

            if (CloseSocketAtEnd && s != null) { s.Close(); s.Dispose(); }

            return areCancel;
        }


        /// <summary>
        /// Clears meter log parts starting from index -1, following the index each reply returns.
        /// The count is the number of clear steps after the first that succeeded: replies with idx
        /// 5, then 9, then -1 give 2.
        /// </summary>
        public int ClearMeterLogs(Action<int> ProgressFunc, Socket s = null, bool CloseAtEnd = true)
        {
            int i = 0;
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseAtEnd = true;
            }

            int myIndex = -1;
            MeterClearResult le = this.ClearMeterLog(s, myIndex);

            // The first clear is sent before the socket state is checked.
            while ((s.Connected) && (le.EntryStatus == ResultStatus.CALL_IS_OK) && (le.idx != -1))
            {
                i++;
                if (ProgressFunc != null) { ProgressFunc(i); }

                myIndex = le.idx;
                le = this.ClearMeterLog(s, myIndex);
            }

            if (CloseAtEnd && s != null) { s.Close(); s.Dispose(); }

            return i;
        }


        /// <summary>
        /// Same walk as GetMeterLogsByDateRange but with the peripheral log file command and entry
        /// types.
        /// </summary>
        public object GetPeriphLogsByDateRange(List<PeriphLogEntry> aryEntries, Action<int> ProgressFunc, CancellationToken areCancel,
                                                                                List<YearWeekNumPair> aryDates, Socket s = null, bool CloseSocketAtEnd = true)
        {
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseSocketAtEnd = true;
            }

            if (s.Connected == false)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetPeriphLogsByDateRange() couldn't open (another) socket");
            }
            else
            {
                foreach (YearWeekNumPair ywp in aryDates)
                {
                    if (areCancel.IsCancellationRequested) { break; } //so you don't do a getfilepart before breaking


                    string myString = "GetPeriphLogsByDateRange(" + ywp.Year.ToString() + ", " + ywp.WeekNumber.ToString() + ")";

                    int myIndex = 0;
                    PeriphLogEntryResponse le = GetPeriphLogFilePart(s, myIndex, ywp.Year, ywp.WeekNumber);
                    bool bDied = (le.EntryStatus != ResultStatus.CALL_IS_OK) && (le.Logs.Count == 0);

                    //if after that first one, we see nothing no need to do further stuff
                    if (le.logidx > -1)
                    {
                        myIndex = le.logidx;

                        //add the first bunch if successful
                        aryEntries.AddRange(le.Logs);

                        while ((s.Connected) && (myIndex > -1) && !bDied)
                        {
                            le = GetPeriphLogFilePart(s, myIndex, ywp.Year, ywp.WeekNumber);

                            bDied = ((le.EntryStatus != ResultStatus.CALL_IS_OK) && (le.Logs.Count == 0));
                            myIndex = le.logidx;
                            aryEntries.AddRange(le.Logs);

                            if (ProgressFunc != null) { ProgressFunc(aryEntries.Count); }

                            if (areCancel.IsCancellationRequested) { break; } //break on that ProgressFunc
                        }
                    }
                }
            }

            if (CloseSocketAtEnd && s != null) { s.Close(); s.Dispose(); }

            return areCancel;
        }
        /// <summary>
        /// Same loop as ClearMeterLogs using the peripheral clear command; the count follows the
        /// same rule.
        /// </summary>
        public int ClearPeriphLogs(Action<int> ProgressFunc, Socket s = null, bool CloseAtEnd = true)
        {
            int i = 0;
            bool bGetMyOwnSocket = s == null;
            if (bGetMyOwnSocket)
            {
                s = GiveMeAnotherSocket(true);
                CloseAtEnd = true;
            }

            int myIndex = -1;
            MeterClearResult le = this.ClearPeriphLog(s, myIndex);

            while ((s.Connected) && (le.EntryStatus == ResultStatus.CALL_IS_OK) && (le.idx != -1))
            {
                i++;
                if (ProgressFunc != null) { ProgressFunc(i); }

                myIndex = le.idx;
                le = this.ClearPeriphLog(s, myIndex);
            }

            if (CloseAtEnd && s != null) { s.Close(); s.Dispose(); }

            return i;
        }



        /// <summary>
        /// The payload is the 4-byte entry index. A non-matching reply leaves the entry freshly
        /// constructed, so the log loops stop on it through its parse or status fields.
        /// </summary>
        public LogEntry GetSysLogEntry(Socket _sockSYNC, uint index)
        {
            LogEntry le = new LogEntry();
            uint outCMD = (UInt32)lbCMDS.LBCMD_GET_LOGENTRY;
            byte[] outPayload = System.BitConverter.GetBytes(index);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            return le;
        }

        /// <summary>
        /// Uses transLong, whose longer header wait suits larger chunk replies; the payload is the
        /// 4-byte start index.
        /// </summary>
        public LogEntryResponse GetSysLogChunk(Socket _sockSYNC, int index)
        {
            LogEntryResponse le = new LogEntryResponse();
            uint outCMD = (UInt32)lbCMDS.LBCMD_GET_SYSLOGENTRIES;
            List<byte> aryBytes = new List<byte>();
            aryBytes.AddRange(System.BitConverter.GetBytes(index));
            byte[] outPayload = aryBytes.ToArray();

            // On a non-matching reply retstat is set, so the bulk loop's status check ends the
            // read.
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                le.retstat = (mdata.Length == 0) ? (int)ResultStatus.CALL_IS_NO_BYTES_READ : (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }


        /// <summary>
        /// Clearing the system log goes over transLong, since it can take longer than a normal
        /// command.
        /// </summary>
        public ResultStatus ClearSysLog(Socket _sockSYNC)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;
            uint outCMD = (UInt32)lbCMDS.LBCMD_CLEAR_LOGS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }


        /// <summary>
        /// The index is signed because -1 asks the device for the first batch.
        /// </summary>
        public MeterLogEntryResponse GetMeterLogEntry(Socket _sockSYNC, int index)
        {
            MeterLogEntryResponse le = new MeterLogEntryResponse();
            uint outCMD = (UInt32)lbCMDS.LBCMD_GET_METER_LOG;

            byte[] outPayload = System.BitConverter.GetBytes(index);
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                le.retstat = (mdata.Length == 0) ? (int)ResultStatus.CALL_IS_NO_BYTES_READ : (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }

        public MeterLogEntryResponse GetMeterLogFilePart(Socket _sockSYNC, int index, int Year, int WeekNum)
        {
            MeterLogEntryResponse le = new MeterLogEntryResponse();
            uint outCMD = (UInt32)lbCMDS.LBCMD_GET_METERFILE_LOG;

            // The payload is 12 bytes: index, Year and WeekNum, four bytes each.
            List<byte> aryPayload = new List<byte>();
            aryPayload.AddRange(System.BitConverter.GetBytes(index));
            aryPayload.AddRange(System.BitConverter.GetBytes(Year));
            aryPayload.AddRange(System.BitConverter.GetBytes(WeekNum));
            byte[] outPayload = aryPayload.ToArray();


            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                le.retstat = (mdata.Length == 0) ? (int)ResultStatus.CALL_IS_NO_BYTES_READ : (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }

        public MeterClearResult ClearMeterLog(Socket _sockSYNC, int index)
        {
            MeterClearResult le = new MeterClearResult();
            uint outCMD = (UInt32)lbCMDS.LBCMD_CLEAR_METER_LOG;
            byte[] outPayload = System.BitConverter.GetBytes(index);
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                // A non-matching reply is WRONG_RESPONSE even when empty; the clear loops stop on
                // any non-OK status.
                le.retstat = (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }

        /// <summary>
        /// Same layout as GetMeterLogFilePart with the peripheral log command.
        /// </summary>
        public PeriphLogEntryResponse GetPeriphLogFilePart(Socket _sockSYNC, int index, int Year, int WeekNum)
        {
            PeriphLogEntryResponse le = new PeriphLogEntryResponse();
            uint outCMD = (UInt32)lbCMDS.LBCMD_GET_PERIPHFILE_LOG;

            List<byte> aryPayload = new List<byte>();
            aryPayload.AddRange(System.BitConverter.GetBytes(index));
            aryPayload.AddRange(System.BitConverter.GetBytes(Year));
            aryPayload.AddRange(System.BitConverter.GetBytes(WeekNum));
            byte[] outPayload = aryPayload.ToArray();


            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                le.retstat = (mdata.Length == 0) ? (int)ResultStatus.CALL_IS_NO_BYTES_READ : (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }

        /// <summary>
        /// Returns MeterClearResult like ClearMeterLog, so both clear loops share the same stop
        /// rules.
        /// </summary>
        public MeterClearResult ClearPeriphLog(Socket _sockSYNC, int index)
        {
            MeterClearResult le = new MeterClearResult();
            uint outCMD = (UInt32)lbCMDS.LBCMD_CLEAR_PERIPH_LOG;
            byte[] outPayload = System.BitConverter.GetBytes(index);
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                le.TryParse(mdata, 0);
            }
            else
            {
                le.retstat = (int)ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return le;
        }


        /// <summary>
        /// After the 4-byte status, each following 4 bytes are one relay count. A 16-byte reply
        /// gives three counts, and trailing bytes short of four are ignored. Any failure gives an
        /// empty array.
        /// </summary>
        public ResultStatus GetRelayCounts(Socket _sockSYNC, out uint[] RelayCounts)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            List<uint> relayList = new List<uint>();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_RELAYCOUNTS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);

                // Counts start right after the status word.
                int ptr = 4;
                while (mdata.Length >= (ptr + 4))
                {
                    uint c = System.BitConverter.ToUInt32(mdata, ptr);
                    ptr += 4;
                    relayList.Add(c);
                }

            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            RelayCounts = relayList.ToArray();
            return rs;
        }

        /// <summary>
        /// The payload is RelayIndex then NewCounts, 8 bytes.
        /// </summary>
        public ResultStatus ClearRelayCounts(Socket _sockSYNC, uint RelayIndex, uint NewCounts)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_CLEAR_RELAYCOUNTS;
            var outPayload1 = System.BitConverter.GetBytes(RelayIndex);
            var outPayload2 = System.BitConverter.GetBytes(NewCounts);
            List<byte> outPayload3 = new List<byte>(outPayload1);
            outPayload3.AddRange(outPayload2);
            byte[] outPayload = outPayload3.ToArray();

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Wraps PageUnitStatic and records the time and requested seconds only when the device
        /// returns CALL_IS_OK.
        /// </summary>
        public ResultStatus PageUnit(Socket _sockSYNC, uint SecondsToPageFor)
        {
            ResultStatus rs = PageUnitStatic(_sockSYNC, transport, SecondsToPageFor);

            if (rs == ResultStatus.CALL_IS_OK)
            {
                dtLastPageSent = DateTime.Now;
                uiLastPageSecondsRequested = SecondsToPageFor;
            }

            return rs;
        }

        /// <summary>
        /// Sends the fault-reset command with no payload.
        /// </summary>
        public ResultStatus ClearAlarms(Socket _sockSYNC)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_RESET_FAULT;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Writes the whole extended outputs word, so callers change one feature by starting from
        /// ComputeIO2ForChange.
        /// </summary>
        public ResultStatus SetEXTIOState(Socket _sockSYNC, uint IO2)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_EXTOUTPUTS;
            byte[] outPayload = BitConverter.GetBytes(IO2);

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        public ResultStatus SetLouverWithTimer(Socket _sockSYNC, bool Opening, uint Seconds)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_LOUVERS;
            List<byte> Bytes = new List<byte>();
            // Direction goes as a 4-byte uint, 1 for opening and 0 for closing, followed by the
            // seconds.
            Bytes.AddRange(BitConverter.GetBytes((uint)(Opening ? 1 : 0)));
            Bytes.AddRange(BitConverter.GetBytes(Seconds));
            byte[] outPayload = Bytes.ToArray();

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Static with its own MsgSys32, so it can run on any socket without an instance framer.
        /// </summary>
        public static ResultStatus SetTemperatureSetup(Socket _sockSYNC, TemperatureSetup ts)
        {
            MsgSys32 transport = new MsgSys32();

            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_TEMPSETUP;
            byte[] outPayload = ts.ToBytes();
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Reads records after the 4-byte status into the caller's list, which may be null to only
        /// test the reply. The status word itself is not checked.
        /// </summary>
        public static ResultStatus GetTemperatureStatuses(Socket _sockSYNC, List<PROBE_STATUS_MSG> aryPSM)
        {
            MsgSys32 transport = new MsgSys32();

            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_TEMPSTATUS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                int resultFromNode = System.BitConverter.ToInt32(mdata, 0);

                // Computed but not used; the loop below reads to the end of the data, and a short
                // last record fails the call.
                int NumProbesReturned = (mdata.Length - 4) / PROBE_STATUS_MSG.NeedSize;

                int ptrData = 4;
                int itemLength = PROBE_STATUS_MSG.NeedSize;
                bool bTryParseResult = true;
                // Also stops at the end of the data, so a reply with only the status gives
                // CALL_IS_OK and no records.
                while (bTryParseResult && ptrData < mdata.Length)
                {
                    PROBE_STATUS_MSG psm = new PROBE_STATUS_MSG();

                    bTryParseResult = psm.TryParse(mdata, ptrData);
                    ptrData = ptrData + itemLength;

                    if (bTryParseResult)
                    {
                        if (aryPSM != null) { aryPSM.Add(psm); }
                    }
                }

                rs = bTryParseResult ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return rs;
        }
        /// <summary>
        /// Needs 8 bytes: status and a 4-byte float. A short matching reply is CALL_IS_FAIL, and
        /// any other reply, even an empty one, is WRONG_RESPONSE.
        /// </summary>
        public ResultStatus GetBoardTemperature(Socket _sockSYNC, out float TemperatureF)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            TemperatureF = float.NaN;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_ONBOARDTEMP;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                if (mdata.Length >= 8)
                {
                    rs = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
                    TemperatureF = System.BitConverter.ToSingle(mdata, 4);
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Needs 6 bytes: status and a 2-byte version. PalVersion stays UInt16.MaxValue when it was
        /// not read.
        /// </summary>
        public ResultStatus GetPalVersion(Socket _sockSYNC, out ushort PalVersion)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            PalVersion = UInt16.MaxValue;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_PALVERSION;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                if (mdata.Length >= 6)
                {
                    rs = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
                    PalVersion = System.BitConverter.ToUInt16(mdata, 4);
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }
        /// <summary>
        /// "--" remains when the version was not read.
        /// </summary>
        public ResultStatus GetBootloaderVersion(Socket _sockSYNC, out string BootloaderVersion)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            BootloaderVersion = "--";

            uint outCMD = (uint)lbCMDS.LBCMD_GET_BOOTLOADER_VER;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                if (mdata.Length >= 4)
                {
                    rs = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
                    // Text starts after the status, with 16 + 16 as the length given to
                    // ByteArrayToChoppedString.
                    BootloaderVersion = ByteManip.ByteArrayToChoppedString(mdata, 4, 16 + 16);
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Parses into the caller's object in place, so passing the cached name plates updates the
        /// cache directly.
        /// </summary>
        public ResultStatus GetNamePlates(Socket _sockSYNC, GatewayNamePlates np)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_LBINFO;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                rs = np.TryParse(mdata) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }



        /// <summary>
        /// A matching reply without a 4-byte status is CALL_IS_FAIL.
        /// </summary>
        public ResultStatus SetDirectIO(Socket _sockSYNC, uint OutputPinStates)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_DIRECTIO;
            byte[] outPayload = System.BitConverter.GetBytes(OutputPinStates);

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                rs = (mdata.Length >= 4) ? (ResultStatus)System.BitConverter.ToInt32(mdata, 0) : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Builds a 32-bit value from two 16-bit halves: bottom 0x1234 and top 0x0001 give
        /// 0x00011234. A 6-byte reply has no top half, so it counts as 0. UInt32.MaxValue remains
        /// when nothing was read.
        /// </summary>
        public ResultStatus GetDirectOutputs(Socket _sockSYNC, out uint OutputPinStates)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            OutputPinStates = UInt32.MaxValue;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_RELAYSTATUS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                if (mdata.Length >= 6)
                {
                    rs = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
                    OutputPinStates = System.BitConverter.ToUInt16(mdata, 4);

                    UInt16 bottom = System.BitConverter.ToUInt16(mdata, 4);
                    UInt16 top = 0; if (mdata.Length >= 8) { top = System.BitConverter.ToUInt16(mdata, 6); }
                    // The top half is shifted up 16 bits and added to the bottom half.
                    OutputPinStates = bottom + ((uint)(top << 16));
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }

            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Same two-halves layout as GetDirectOutputs, for the input pins.
        /// </summary>
        public ResultStatus GetDirectInputs(Socket _sockSYNC, out uint InputPinStates)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            InputPinStates = UInt32.MaxValue;

            uint outCMD = (uint)lbCMDS.LBCMD_GETDIRECTINPUTS;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                if (mdata.Length >= 6)
                {
                    rs = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);

                    UInt16 bottom = System.BitConverter.ToUInt16(mdata, 4);
                    UInt16 top = 0; if (mdata.Length >= 8) { top = System.BitConverter.ToUInt16(mdata, 6); }
                    InputPinStates = bottom + ((uint)(top << 16));
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// Returns the reply data of a matching reply, or an empty array otherwise.
        /// </summary>
        public byte[] DoCommTest(Socket _sockSYNC, byte[] outPayload)
        {
            byte[] fromRemote = new byte[0];

            uint outCMD = (uint)lbCMDS.LBCMD_COMM_TEST;
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (mCommand == (outCMD + 1))
            {
                fromRemote = mdata;
            }

            return fromRemote;
        }
        //these two probably need to be the longer type of message...
        public ResultStatus SendFlashProgram(Socket _sockSYNC, uint Address, byte[] fbytes)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_PROGRAM_FLASH;
            
            // The payload is the 4-byte address followed by the program bytes.
            List<byte> aryPayload = new List<byte>();
            aryPayload.AddRange(System.BitConverter.GetBytes(Address));
            aryPayload.AddRange(fbytes);

            byte[] outPayload = aryPayload.ToArray();
            // Goes over transLong for the longer header wait.
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload, 0);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }

        /// <summary>
        /// Reboot request with no payload, a status-only reply.
        /// </summary>
        public ResultStatus SystemReboot(Socket _sockSYNC)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_REBOOT;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload, 0);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }


        /// <summary>
        /// Erase goes over transLong with the 4-byte block address.
        /// </summary>
        public ResultStatus EraseFlashBlock(Socket _sockSYNC, uint Address)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_ERASE_FLASH;
            byte[] outPayload = System.BitConverter.GetBytes(Address);
            byte[] loadedBytes = transLong.WriteReadMessage(_sockSYNC, outCMD, outPayload, 0);
            uint mCommand = transLong.GetCommand(loadedBytes);
            byte[] mdata = transLong.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }

        public ResultStatus SetFlashProgramState(Socket _sockSYNC, bool StartProgramming)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            // One flag chooses between the start and end commands, both with empty payloads.
            uint outCMD = StartProgramming ? (uint)lbCMDS.LBCMD_START_FLASHER : (uint)lbCMDS.LBCMD_END_FLASHER;
            byte[] outPayload = new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload, 0);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }

        public ResultStatus SetFlashProgramState2(Socket _sockSYNC, bool StartProgramming, uint CRC)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_DEFAULT;

            // Starting uses the G5 start command with the 4-byte CRC, while ending uses the same
            // end command as SetFlashProgramState with no payload.
            uint outCMD = StartProgramming ? (uint)lbCMDS.LBCMD_G5PROGFLASH_START : (uint)lbCMDS.LBCMD_END_FLASHER;
            byte[] outPayload = StartProgramming ? System.BitConverter.GetBytes(CRC) : new byte[0];
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload, 0);
            uint mCommand = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if ((mCommand == (outCMD + 1)) && (mdata.Length >= 4))
            {
                theRS = (ResultStatus)System.BitConverter.ToInt32(mdata, 0);
            }
            else
            {
                theRS = (mdata.Length == 0) ? ResultStatus.CALL_IS_NO_BYTES_READ : ResultStatus.CALL_IS_WRONG_RESPONSE;
            }

            return theRS;
        }



        /// <summary>
        /// A matching reply is parsed however long it is; any other reply is WRONG_RESPONSE.
        /// </summary>
        public ResultStatus GetEmulatorConfig(Socket _sockSYNC, out EmulatorConfigTCP theConfig)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            theConfig = new EmulatorConfigTCP();

            uint outCMD = (uint)lbCMDS.LBCMD_GET_EMU_CONFIG;
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, new byte[0]);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                rs = EmulatorConfigTCP.TryParse(mdata, theConfig) ? ResultStatus.CALL_IS_OK : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }
        /// <summary>
        /// A matching reply without a 4-byte status is CALL_IS_FAIL.
        /// </summary>
        public ResultStatus SetEmulatorConfig(Socket _sockSYNC, EmulatorConfigTCP theConfig)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_EMU_CONFIG;
            byte[] outPayload = EmulatorConfigTCP.ToBytes(theConfig);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                rs = (mdata.Length >= 4) ? (ResultStatus)BitConverter.ToInt32(mdata, 0) : ResultStatus.CALL_IS_FAIL;
            }
            else
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }
        /// <summary>
        /// A reply command of 0 leaves CALL_IS_DEFAULT, so "no reply" is told apart from a wrong
        /// one; a matching reply shorter than 4 bytes also leaves the default.
        /// </summary>
        public ResultStatus SetEmulatorRMSFudge(Socket _sockSYNC, bool useRMSFudge, float RMSFudge)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_EMU_RMSFUDGE;
            List<byte> aryBytes = new List<byte>();
            // The flag goes as a 4-byte int, 1 or 0, followed by the 4-byte float.
            aryBytes.AddRange(System.BitConverter.GetBytes(useRMSFudge ? 1 : 0));
            aryBytes.AddRange(System.BitConverter.GetBytes(RMSFudge));
            byte[] outPayload = aryBytes.ToArray();

            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                if (mdata.Length >= 4)
                {
                    rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
                }
            }
            else if (inCMD != 0)
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Same reply rules as SetEmulatorRMSFudge, with the voltage sent as a 4-byte float.
        /// </summary>
        public ResultStatus SetEmulatorVoltage(Socket _sockSYNC, float Volts)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            // Replies carry command + 1.
            uint outCMD = (uint)lbCMDS.LBCMD_SET_EMU_VOLTS;
            byte[] outPayload = System.BitConverter.GetBytes(Volts);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                if (mdata.Length >= 4)
                {
                    rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
                }
            }
            else if (inCMD != 0)
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }

        /// <summary>
        /// Same reply rules, with the tap position sent as a 4-byte int.
        /// </summary>
        public ResultStatus SetEmulatorTapPosition(Socket _sockSYNC, int TapPosition)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_EMU_TAPPOS;
            byte[] outPayload = System.BitConverter.GetBytes(TapPosition);
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, outPayload);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                if (mdata.Length >= 4)
                {
                    rs = (ResultStatus)BitConverter.ToInt32(mdata, 0);
                }
            }
            else if (inCMD != 0)
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }


        /// <summary>
        /// The reply has no status word: the two counts sit at offsets 0 and 4. CALL_IS_OK needs 8
        /// bytes, and both counts stay uint.MaxValue otherwise.
        /// </summary>
        public ResultStatus GetExpanderFailCounts(Socket _sockSYNC, out uint WFC, out uint RFC)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            WFC = uint.MaxValue;
            RFC = uint.MaxValue;

            uint outCMD = (uint)lbCMDS.LBCMD_GET_FAILCOUNT;
            byte[] loadedBytes = transport.WriteReadMessage(_sockSYNC, outCMD, new byte[0]);
            UInt32 inCMD = transport.GetCommand(loadedBytes);
            byte[] mdata = transport.GetData(loadedBytes);

            if (inCMD == (outCMD + 1))
            {
                if (mdata.Length >= 8)
                {
                    WFC = BitConverter.ToUInt32(mdata, 0);
                    RFC = BitConverter.ToUInt32(mdata, 4);
                    rs = ResultStatus.CALL_IS_OK;
                }
                else
                {
                    rs = ResultStatus.CALL_IS_FAIL;
                }
            }
            else if (inCMD != 0)
            {
                rs = ResultStatus.CALL_IS_WRONG_RESPONSE;
            }
            return rs;
        }
        #endregion


        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        #region Blocking blind set emulator values
        private static bool isItGood(LoadbankTCPThreadConnection lttc)
        {
            // Requires a connection object, a connected socket and no IO or power set still in
            // progress.
            return (lttc != null) && (lttc.SocketConnected) && (lttc.isBusy_SettingLoad == false);
        }

        /// <summary>
        /// Uses the shared socket, so the worker is switched to sync style around the call and back
        /// to async afterwards.
        /// </summary>
        public static ResultStatus SetEmulatorVoltage(LoadbankTCPThreadConnection lttc, float fVolts)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            //if emulator is doing stuff it has "old values cached" and will flood back its only known values if we're update them...
            if (isItGood(lttc))
            {
                // Sync style stops the worker from reading replies, so the blocking call gets its
                // own reply.
                lttc.SetSocketStyle(false);
                // 250 ms pauses on each side of the blocking call.
                System.Threading.Thread.Sleep(250);

                rs = lttc.SetEmulatorVoltage(fVolts);

                System.Threading.Thread.Sleep(250);
                // Switching back also turns reconnecting on again, whatever style was set before.
                lttc.SetSocketStyle(true);
            }

            return rs;
        }

        /// <summary>
        /// Uses a second socket from GiveMeAnotherSocket, so the worker keeps running on the shared
        /// one.
        /// </summary>
        public static ResultStatus SetEmulatorRMSFudge(LoadbankTCPThreadConnection lttc, bool useRMSFudge, float RMSFudge)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            //if emulator is doing stuff it has "old values cached" and will flood back its only known values if we're update them...
            if (isItGood(lttc))
            {
                Socket _sockSYNC = lttc.GiveMeAnotherSocket(true);

                rs = lttc.SetEmulatorRMSFudge(_sockSYNC, useRMSFudge, RMSFudge);

                if (_sockSYNC != null)
                {
                    // The extra socket is closed and disposed whether or not the call worked.
                    _sockSYNC.Close();
                    _sockSYNC.Dispose();
                }
            }

            return rs;
        }

        /// <summary>
        /// Same second-socket pattern; theConfig is a fresh object when the checks fail.
        /// </summary>
        public static ResultStatus GetEmulatorConfig(LoadbankTCPThreadConnection lttc, out EmulatorConfigTCP theConfig)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;
            theConfig = new EmulatorConfigTCP();

            //if emulator is doing stuff it has "old values cached" and will flood back its only known values if we're update them...
            if (isItGood(lttc))
            {
                Socket _sockSYNC = lttc.GiveMeAnotherSocket(true);

                rs = lttc.GetEmulatorConfig(_sockSYNC, out theConfig);

                if (_sockSYNC != null)
                {
                    _sockSYNC.Close();
                    _sockSYNC.Dispose();
                }
            }

            return rs;
        }

        /// <summary>
        /// Same second-socket pattern for writing the emulator config.
        /// </summary>
        public static ResultStatus SetEmulatorConfig(LoadbankTCPThreadConnection lttc, EmulatorConfigTCP theConfig)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            //if emulator is doing stuff it has "old values cached" and will flood back its only known values if we're update them...
            if (isItGood(lttc))
            {
                Socket _sockSYNC = lttc.GiveMeAnotherSocket(true);

                rs = lttc.SetEmulatorConfig(_sockSYNC, theConfig);

                if (_sockSYNC != null)
                {
                    _sockSYNC.Close();
                    _sockSYNC.Dispose();
                }
            }

            return rs;
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
    }
}
