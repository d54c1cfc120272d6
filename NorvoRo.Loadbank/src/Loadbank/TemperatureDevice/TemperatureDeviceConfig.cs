/*
 * Holds a temperature probe's ID and broadcast interval and converts them to and from the device's
 * byte layout: two UInt32 values in machine byte order, preceded by a 32-byte ASCII version text
 * when read with ParseVersion. ToBytes writes only the two numbers, so a written record is 8 bytes
 * while a record read with the version is 40.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.TemperatureDevice
{
    public class TemperatureDeviceConfig
    {
        public const uint SUPPORTED_ConfigVersion = 0;

        public const uint DEFAULT_BroadcastIntervalSeconds = 2;


        public uint ConfigVersion;
        public uint ProbeID;
        public uint BroadcastIntervalSeconds;
        public string Version = "";


        public TemperatureDeviceConfig(uint ProbeID = 0, uint BroadcastIntervalSeconds = DEFAULT_BroadcastIntervalSeconds)
        {
            this.ConfigVersion = SUPPORTED_ConfigVersion;
            this.ProbeID = ProbeID;
            this.BroadcastIntervalSeconds = BroadcastIntervalSeconds;
        }
        
        /// <summary>
        /// Needs 8 bytes from StartingIDX, or 40 with ParseVersion; e.g. 39 bytes with ParseVersion
        /// returns false and leaves every field unchanged. ConfigVersion is never read from data,
        /// and Version keeps any NUL padding within its 32 bytes.
        /// </summary>
        public bool TryParse(byte[] data, int StartingIDX, bool ParseVersion)
        {
            bool bRETVAL = false;
            int iMinSize = (8 + (ParseVersion ? 32 : 0));
            if (data != null)
            {
                if ((data.Length - StartingIDX) >= iMinSize)
                {
                    int idx = StartingIDX;
                    if (ParseVersion)
                    {
                        Version = Encoding.ASCII.GetString(data, idx, 32);
                        idx += 32;
                    }
                    ProbeID = BitConverter.ToUInt32(data, idx);
                    idx += 4;
                    BroadcastIntervalSeconds = BitConverter.ToUInt32(data, idx);
                    idx += 4;

                    bRETVAL = true;
                }
            }
            return bRETVAL;
        }

        public void ToBytes(List<byte> ary)
        {
            if(ary != null)
            {
                ary.AddRange(BitConverter.GetBytes(ProbeID));
                ary.AddRange(BitConverter.GetBytes(BroadcastIntervalSeconds));
            }
        }
        public byte[] ToBytes()
        {
            List<byte> ary = new List<byte>();
            this.ToBytes(ary);
            return ary.ToArray();
        }
    }
}
