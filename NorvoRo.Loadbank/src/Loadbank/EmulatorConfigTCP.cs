using System;
using System.Collections.Generic;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Config settings sent to an LCEmulator via TCP
    /// </summary>
    public class EmulatorConfigTCP : BaseLoadbankStruct
    {
        /// <summary>
        /// The configured nominal voltage.
        /// </summary>
        public float NominalVoltage = 0;
        /// <summary>
        /// When DIP switches aren't settting the tap position, what tap position should the unit use?
        /// </summary>
        public int TapPositionWhenNotFromIO = -1;
        /// <summary>
        /// Is the RMS fudge in effect (or RMS == RealAvg)
        /// </summary>
        public int useRMSFudge = 0;
        /// <summary>
        /// The RMS Fudge currently in effect.
        /// </summary>
        public float RMSFudge = 0;

        /// <summary>
        /// The kilowatts for the fan load
        /// </summary>
        public float FanPowerKW = 0;

        /// <summary>
        /// The kilovars for the fan load
        /// </summary>
        public float FanPowerKVAR = 0;
        /// <summary>
        /// Additional alarm controls. 
        /// </summary>
        public UInt32 AlarmControlFlags = 0;
        /// <summary>
        /// Since this is an EXTENSIBLE datastructure, the there might be extra bytes that we've not yet addressed
        /// </summary>
        public List<byte> ExtraBytes = new List<byte>();

        /// <summary>
        /// Whether the fanpower is supported in this config
        /// </summary>
        public bool SupportsFanPower = false;
        
        /// <summary>
        /// Convert a byte array from TCP unit
        /// </summary>
        /// <param name="data"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool TryParse(byte[] data, EmulatorConfigTCP config)
        {
            // Returns true once the first four fields are read; a block shorter than 16 bytes
            // leaves every field unchanged and returns false, though ExtraBytes is still cleared.
            bool ok = false;
            config.ExtraBytes.Clear();
            
            // Offsets of the end of each optional group: 16 bytes for the base fields, 24 once the
            // fan power pair is present, 28 with the alarm flags.
            int SupportIDX = sizeof(float) * 4;
            int fanPowerSupportIDX = SupportIDX + sizeof(float) * 2;
            int flagsIDX = fanPowerSupportIDX + sizeof(UInt32);
            int idx = 0;

            if (data.Length >= SupportIDX)
            {
                config.NominalVoltage = BitConverter.ToSingle(data, idx);
                idx += 4;
                config.TapPositionWhenNotFromIO = BitConverter.ToInt32(data, idx);
                idx += 4;
                config.useRMSFudge = BitConverter.ToInt32(data, idx);
                idx += 4;
                config.RMSFudge = BitConverter.ToSingle(data, idx);
                idx += 4;
                ok = true;
            }

            // Fan power is read only when all 24 bytes are there; otherwise SupportsFanPower is
            // left as it was, so a reused instance can keep a stale true.
            if (data.Length >= fanPowerSupportIDX)
            {
                config.FanPowerKW = BitConverter.ToSingle(data, idx);
                idx += 4;
                config.FanPowerKVAR = BitConverter.ToSingle(data, idx);
                idx += 4;
                config.SupportsFanPower = true;
            }

            if (data.Length >= flagsIDX)
            {
                config.AlarmControlFlags = BitConverter.ToUInt32(data, idx);
                idx += 4;
            }

            // Anything past the known fields is kept in order so that ToBytes can send it back
            // unchanged; a 40 byte block leaves 12 bytes here.
            while (idx < data.Length)
            {
                config.ExtraBytes.Add(data[idx]);
                idx++;
            }

            return ok;
        }
        /// <summary>
        /// Convert a config TCP struct into a byte array padded to a multiple of 32 bytes
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static byte[] ToBytes(EmulatorConfigTCP config)
        {
            // Fields are always written in full, whatever SupportsFanPower says, so the output is
            // never shorter than 28 bytes plus ExtraBytes.
            List<byte> returnVal = new List<byte>();
            returnVal.AddRange(BitConverter.GetBytes(config.NominalVoltage));
            returnVal.AddRange(BitConverter.GetBytes(config.TapPositionWhenNotFromIO));
            returnVal.AddRange(BitConverter.GetBytes(config.useRMSFudge));
            returnVal.AddRange(BitConverter.GetBytes(config.RMSFudge));
            returnVal.AddRange(BitConverter.GetBytes(config.FanPowerKW));
            returnVal.AddRange(BitConverter.GetBytes(config.FanPowerKVAR));
            returnVal.AddRange(BitConverter.GetBytes(config.AlarmControlFlags));
            returnVal.AddRange(config.ExtraBytes);
            // Pads with zeros to a multiple of 32, so 28 bytes with no extras become 32. Parsing
            // that result puts the 4 pad bytes into ExtraBytes, and the block grows only if a
            // later round adds more.
            while (returnVal.Count % 32 != 0)
            {
                returnVal.Add(0);
            }
            return returnVal.ToArray();
        }
    }
}
