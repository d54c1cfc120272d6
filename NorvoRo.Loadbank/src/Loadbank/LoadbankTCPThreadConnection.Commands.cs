/*
 * Public request methods for reading and changing the loadbank, each choosing one of two paths by
 * isASYNC. On the async path a request is framed with transport.BuildMessage. It is then parked in
 * a TrigC trigger, which holds one request until the worker loop sends it and the reply returns
 * the trigger to Allowed, or pushed with EnQueue. The out values then come from the cached Last*
 * data, not from this request. On the sync path the blocking Socket overload runs on _sockASYNC
 * and the out values are fresh. The *Queued methods skip the mode check and always enqueue.
 */
using NorvoRo.Loadbank.Extracted;
using NorvoRo.Loadbank.HardwareConfigs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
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
        public ResultStatus GetModelData(out LoadbankModelData lmd)
        {
            // Stays CALL_IS_ASYNC on the async path even when the trigger was busy and nothing new
            // was requested; the caller gets the cached model in both cases.
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            //THIS IS THE NEW WAY TO ASYNC
            if (isASYNC)
            {
                // The message is built before the busy check. A trigger that is not Allowed keeps
                // its earlier request, and this one is discarded.
                byte[] newM = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_MODELDATA, emptyByteArray);
                if (T_GetModelData.TriggerState == TrigState.Allowed)
                {
                    T_GetModelData.SetState(TrigState.Requested, newM);
                    // Wakes the worker's mARE wait so the request goes out on the next pass rather
                    // than after the loop's timed wait runs out.
                    if (TriggerAutoResetEventWhenNeeded) { mARE.Set(); }
                }

                // Storage is requested along with the model because the storage reply handler
                // calls SetLastModel, which rebuilds the hardware config's taps and name from the
                // new storage. It is not followed by mARE.Set, so when only this trigger was free
                // it waits for the loop's timed wait.
                byte[] newB = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_ARBITRARYSTORAGE, emptyByteArray);
                if (T_GetArbitraryData.TriggerState == TrigState.Allowed)
                {
                    T_GetArbitraryData.SetState(TrigState.Requested, newB);
                }
                // This is the model cached before this request; the new one arrives later through
                // AsyncResult and LastModel.
                lmd = LastModel;
            }
            else //okay to do the old ASYNC which is SYNC
            {
                // The static overload only does the round trip, so caching is done on the next
                // line.
                rs = GetModelData(_sockASYNC, transport, out lmd);
                // Passing the socket makes SetTheHardwareConfig read arbitrary storage again on it
                // before choosing switch taps and the model name.
                SetLastModel(lmd,_sockASYNC);
            }

            return rs;
        }

        public ResultStatus GetArbitraryStorage(out ArbitraryStorage absData)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            //THIS IS THE NEW WAY TO ASYNC
            if (isASYNC)
            {
                byte[] newB = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_ARBITRARYSTORAGE, emptyByteArray);
                if (T_GetArbitraryData.TriggerState == TrigState.Allowed)
                {
                    T_GetArbitraryData.SetState(TrigState.Requested, newB);
                }
                // Cached storage, replaced when the LBCMD_GET_ARBITRARYSTORAGE reply is handled.
                absData = _LastArbitraryStorage;
            }
            else //okay to do the old ASYNC which is SYNC
            {
                rs = this.GetArbitraryStorage(_sockASYNC, out absData);
                // Stored even when the read failed, in which case it is the freshly constructed
                // object from the overload.
                _LastArbitraryStorage = absData;
            }

            return rs;
        }

        public ResultStatus GetPayloadData(out LoadbankPayloadData lpd)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            //THIS IS THE NEW WAY TO ASYNC
            if (isASYNC)
            {
                byte[] newM = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_PAYLOADDATA, emptyByteArray);
                if (T_GetPayload.TriggerState == TrigState.Allowed)
                {
                    T_GetPayload.SetState(TrigState.Requested, newM);
                    if (TriggerAutoResetEventWhenNeeded) { mARE.Set(); }
                }
                // LastPayload takes lock_LPD, so this read waits while the reply handler rewrites
                // bits and swaps the cached payload.
                lpd = LastPayload;
            }
            else //okay to do the old ASYNC which is SYNC
            {
                // This overload also replaces LastPayload, since its SetLastPayload argument
                // defaults to true.
                rs = GetPayloadData(_sockASYNC, out lpd);
            }

            return rs;
        }

        public ResultStatus GetLoadbankConfig(out LoadbankConfig lc)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            //THIS IS THE NEW WAY TO ASYNC
            if (isASYNC)
            {
                byte[] newM = transport.BuildMessage((uint)lbCMDS.LBCMD_GET_CONFIG, emptyByteArray);
                if (T_GetConfig.TriggerState == TrigState.Allowed)
                {
                    T_GetConfig.SetState(TrigState.Requested, newM);
                    if (TriggerAutoResetEventWhenNeeded) { mARE.Set(); }
                }
                // A config that did not parse leaves ValidParse not TRUE, and the worker loop then
                // requests it again on its own.
                lc = LastConfig;
            }
            else //okay to do the old ASYNC which is SYNC
            {
                // Like the payload read, this overload replaces LastConfig by default, which also
                // runs the version-mismatch warning in its setter.
                rs = GetLoadbankConfig(_sockASYNC, out lc);
            }

            return rs;
        }

        public ResultStatus SetLoadPower(int Watts, int VARs, uint DelayMS, CountdownEvent cde = null)
        {
            // Starts at CALL_IS_DEFAULT so that a call dropped because the trigger still holds an
            // earlier set can be told apart from one that was requested (CALL_IS_ASYNC).
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            if (isASYNC)
            {
                // Payload is 12 bytes: Watts, VARs and DelayMS, four bytes each in BitConverter's
                // byte order; 1500 W, 0 VAR and 100 ms give those three values back to back.
                List<byte> aryB = new List<byte>();
                aryB.AddRange(BitConverter.GetBytes(Watts));
                aryB.AddRange(BitConverter.GetBytes(VARs));
                aryB.AddRange(BitConverter.GetBytes(DelayMS));

                byte[] newM = transport.BuildMessage((uint)lbCMDS.LBCMD_SETLOAD_POWER, aryB.ToArray());
                if (T_SetLoadPower.TriggerState == TrigState.Allowed)
                {
                    rs = ResultStatus.CALL_IS_ASYNC;
                    // Stored only when the command is queued, so a reply to an earlier command
                    // neither applies these values nor signals this event.
                    cdeSETPower = cde;
                    // Shadow values that the reply handler copies into the cached payload when the
                    // device answers CALL_IS_OK.
                    AsyncPowerWatts = Watts;
                    AsyncPowerVARs = VARs;
                    T_SetLoadPower.SetState(TrigState.Requested, newM);
                    if (TriggerAutoResetEventWhenNeeded) { mARE.Set(); }
                }
            }
            else //okay to do the old sync path
            {
                // Blocking set on the shared socket. This path does not touch cde, the shadow
                // values or the cached payload.
                rs = SetLoadPower(_sockASYNC, Watts, VARs, DelayMS);
            }

            return rs;
        }


        public ResultStatus SetIOState(uint newIO, uint DelayMS, CountdownEvent cde = null)
        {
            ResultStatus rs = ResultStatus.CALL_IS_DEFAULT;

            if (isASYNC)
            {
                // Payload is 8 bytes: the new soft IO word, then DelayMS.
                List<byte> aryB = new List<byte>();
                aryB.AddRange(BitConverter.GetBytes(newIO));
                aryB.AddRange(BitConverter.GetBytes(DelayMS));

                byte[] newM = transport.BuildMessage((uint)lbCMDS.LBCMD_SET_SOFTIOSTATE, aryB.ToArray());
                if (T_SetIO.TriggerState == TrigState.Allowed)
                {
                    rs = ResultStatus.CALL_IS_ASYNC;
                    // Signalled and cleared when the LBCMD_SET_SOFTIOSTATE reply is handled.
                    cdeSETIO = cde;
                    // Only the IO shadow is set here. The reply handler also writes
                    // AsyncPowerWatts and AsyncPowerVARs into the cached payload, so those keep
                    // the values of the last SetLoadPower call.
                    AsyncIOValue = newIO;
                    T_SetIO.SetState(TrigState.Requested, newM);
                    if (TriggerAutoResetEventWhenNeeded) { mARE.Set(); }
                }
            }
            else //okay to do the old sync path
            {
                rs = SetIOState(_sockASYNC, newIO, DelayMS);
            }

            return rs;
        }


        public ResultStatus SetLoadbankConfig(LoadbankConfig lbc)
        {
            // The enqueue-based sets have no trigger, so repeated calls are all sent in order. The
            // device's status for this one comes back later as an AsyncResult event for
            // LBCMD_SET_CONFIG, not as the return value.
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            if (isASYNC)
            {
                uint outCMD = (uint)lbCMDS.LBCMD_SET_CONFIG;
                byte[] outPayload = LoadbankConfig.ToBytes(lbc);
                byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
                // EnQueue only stores the message; the worker sends queued messages while
                // connected, up to eleven per pass.
                EnQueue(Bmessage);
            }
            else //okay to do the old sync path
            {
                rs = SetLoadbankConfig(_sockASYNC, lbc);
            }

            return rs;
        }


        public ResultStatus SetArbitraryStorage(ArbitraryStorage absData)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            if (isASYNC)
            {
                uint outCMD = (uint)lbCMDS.LBCMD_SET_ARBITRARYSTORAGE;
                // absData must not be null, since ToBytes is called on it.
                byte[] outPayload = absData.ToBytes();
                byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
                EnQueue(Bmessage);
            }
            else //okay to do the old sync path
            {
                rs = SetArbitraryStorage(_sockASYNC, absData);
            }

            return rs;
        }


        public ResultStatus SetDiagnosticsMode(uint DiagMode)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            if (isASYNC)
            {
                uint outCMD = (uint)lbCMDS.LBCMD_SET_DIAGMODE;
                // Payload is the 4-byte DiagMode value.
                byte[] outPayload = BitConverter.GetBytes(DiagMode);
                byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
                EnQueue(Bmessage);
            }
            else //okay to do the old sync path
            {
                rs = SetDiagnosticsMode(_sockASYNC, DiagMode);
            }

            return rs;
        }

        public ResultStatus SetDateTime(DateTime dt)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            if (isASYNC)
            {
                // Only the first value from ConvertFromNET is sent, the same as in the blocking
                // SetDateTime overload.
                uint[] raw = ByteManip.ConvertFromNET(dt);
                uint outCMD = (uint)lbCMDS.LBCMD_SET_DATETIME;
                byte[] outPayload = BitConverter.GetBytes(raw[0]);
                byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
                EnQueue(Bmessage);
                Console.WriteLine(DateTime.Now.ToString() + " ::: SetDateTime(Async) called");
            }
            else //okay to do the old sync path
            {
                rs = SetDateTime(_sockASYNC, dt);
            }

            return rs;
        }

        public ResultStatus GetDateTime(out DateTime dt)
        {
            ResultStatus rs = ResultStatus.CALL_IS_ASYNC;

            if (isASYNC)
            {
                uint outCMD = (uint)lbCMDS.LBCMD_GET_DATETIME;
                byte[] Bmessage = transport.BuildMessage(outCMD, emptyByteArray);
                EnQueue(Bmessage);
                // The time is not read on this path, so dt is DateTime.MinValue and is not a
                // device time.
                dt = DateTime.MinValue;
            }
            else //okay to do the old sync path
            {
                rs = GetDateTime(_sockASYNC, out dt);
            }

            return rs;
        }

        public ResultStatus PageUnitQueued(uint SecondsToPageFor)
        {
            // Only the status of the reply is read. dtLastPageSent and uiLastPageSecondsRequested
            // are updated by the blocking PageUnit, not here.
            ResultStatus theRS = ResultStatus.CALL_IS_ASYNC;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_PAGEMODE;
            // Payload is the 4-byte seconds count.
            byte[] outPayload = BitConverter.GetBytes(SecondsToPageFor);
            byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
            EnQueue(Bmessage);

            return theRS;
        }

        public ResultStatus SetOperatingVoltageQueued(ushort OpVolts)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_ASYNC;

            uint outCMD = (uint)lbCMDS.LBCMD_SET_OPVOLTAGE; ;
            // OpVolts is a ushort, so the payload is 2 bytes.
            byte[] outPayload = BitConverter.GetBytes(OpVolts);
            byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
            EnQueue(Bmessage);

            ConsoleWriteLine(_ipaddress, "SetOperatingVoltageQueued(" + OpVolts.ToString() + ")");

            return theRS;
        }

        public ResultStatus SetSensorConfigQueued(LoadbankSensorConfig scNEW)
        {
            ResultStatus theRS = ResultStatus.CALL_IS_ASYNC;

            //for now we are going to only do this on connect / reconnect from outside

            uint outCMD = (uint)lbCMDS.LBCMD_SET_PERIPHCONFIG;
            // Used on connect to push the outlet-temperature alarm limit. When the device answers,
            // the reply handler sets Trigger_RefreshPeripheralConfig, so the config is read back
            // on the next poll.
            byte[] outPayload = scNEW.ToBytes();
            byte[] Bmessage = transport.BuildMessage(outCMD, outPayload);
            EnQueue(Bmessage);
            return theRS;
        }

        #endregion



        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////
    }
}
