using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorvoRo.Loadbank;
using NorvoRo.Modbus;

namespace Velterex.SigmaAPI{
    // *************************************************************************
    // SigmaSensors
    // *************************************************************************

    /// <summary>
    /// Container for SIGMA (V3.0) sensor readbacks (with backwards compatibility for (V2.5))
    /// 
    /// <para>
    /// Core SIGMA Class that contains generic data types, and classes that are common to
    /// most (or all) resistive loadbank products sold by VELTEREX.
    /// The core class based on a Modbus Read Response for Restive Loadbanks (Modbus function 3 (0x03))
    /// that contain the registers that are generic for all loadbanks.
    /// 
    /// The starting addresses are:
    /// <b>ExternMapVersion</b>
    /// 
    /// <b>Modbus/RTU + TCP (Ethernet)</b> Holding Registers
    /// <list type="bullet">
    /// <item>SigmaReadbackSensorSettings_StartingAddress: <b>0</b>
    ///     If ExternMapVersion == 0 or 2
    ///         [SPD OP(Hz), HeatsinkTemp(°C), TP1(°C), ExhaustTemp(°C) 
    ///             , LP1..LPx(kW)
    ///             , AmbientTemp(°C), OP Volts(V)
    ///             , TP2(°C) (0xFFFF if not valid)
    ///             , TP1 + TP2 Average(°C) (0xFFFF if not valid)
    ///          ] as 1/10 values
    ///     If ExternMapVersion == 3
    ///         [SPD OP(Hz), HeatsinkTemp(°C), TP1(°C), ExhaustTemp(°C) 
    ///             , LP1..LPx(kW)
    ///             , AmbientTemp(°C), OP Volts(V)
    ///             , TP2(°C) (0xFFFF if not valid)
    ///             , TP1 + TP2 Average(°C) (0xFFFF if not valid)
    ///             , PriColdPlateTemp(°C), SecColdPlateTemp(°C)
    ///             , ColdPlateCoolantFlow(LPM), CoolingType
    ///          ] as 1/10 values
    ///         
    /// <b>TCP/UDP (Ethernet)</b> Discrete input, and RS-232 Com0 Connection
    /// This functionality is not avaliable in this version: Only letting you know of it
    /// </list>
    /// </summary>
    public class SigmaSensors : baseSigmaStruct
    {
        /// <summary>
        /// (V2.5) Expected array length
        /// <para>Byte[2 * arySensorDatas.Length + 2 * arySensorConfigs.Length]</para>
        /// <para>= 2 * 10 + 2 * 10 = 40</para>
        /// </summary>
        public const int ExpectedBytes = 40;// *= 2 *0x0A + 2 *0x0A = 2 * (0x0A + 0x0A) 

        /// <summary>
        /// HACK, so i don't have to rewrite the test systems.
        /// </summary>
        public string WhichType = "Unknown";
        public bool isFreedomUnit = true;

        /// <summary>
        /// Container for sensor data
        /// (V2.5) Expected array MIN length 0x0A
        /// Datatype: Modbus HoldingRegister int16
        /// </summary>
        short[] arySensorDatas = new short[0x0A];

        /// <summary>
        /// Container for sensor configuration data
        /// (V2.5) Expected array MIN length 0x0A
        /// Datatype: Modbus HoldingRegister int16
        /// </summary>
        ushort[] arySensorConfigs = new ushort[0x0A];

        /// <summary>
        /// Container for sensor data
        /// </summary>
        public short[] i16SensorDatas
        {
            get
            {
                // Returns a copy, so callers cannot change the stored readings; use the
                // SetOverride methods instead.
                return (short[])arySensorDatas.Clone();
            }
        }
        /// <summary>
        /// Container for sensor configuration data
        /// </summary>
        public ushort[] ui16SensorConfigs
        {
            get
            {
                // Returns a copy, for the same reason as i16SensorDatas.
                return (ushort[])arySensorConfigs.Clone();
            }
        }

        /// <summary>
        /// Set Sensors with a value and configuration value
        /// </summary>
        /// <param name="sensorIDX">Sensor Idex 0 - 9</param>
        /// <param name="Val">Double value</param>
        /// <param name="conf">(Enum to UINT16) configuration</param>
        public void SetOverrideValueFull(int sensorIDX, short Val, ushort conf)
        {
            // An out-of-range index is ignored silently, with no exception and no change.
            if (sensorIDX >= 0 && sensorIDX < arySensorDatas.Length)
            {
                arySensorDatas[sensorIDX] = Val;
                arySensorConfigs[sensorIDX] = conf;
            }
        }

        /// <summary>
        /// Set Sensors with a value and configuration value
        /// </summary>
        /// <param name="sensorIDX">Sensor Idex 0 - 9</param>
        /// <param name="Val">Double value</param>
        public void SetOverrideValue(int sensorIDX, double Val)
        {
            if (sensorIDX >= 0 && sensorIDX < arySensorDatas.Length)
            {
                // Stored in tenths to match the register format, e.g. 23.45 becomes 234 after
                // truncation. Values past the short range do not fit.
                arySensorDatas[sensorIDX] = (short)(Val * 10.0);
            }
        }

        public SigmaSingleSensor[] Sensors
        {
            get
            {
                // Sized to ten fixed slots, which matches arySensorDatas as long as that array
                // stays 0x0A long.
                SigmaSingleSensor[] retVals = new SigmaSingleSensor[0x0A];
                for (int i = 0; i < arySensorDatas.Length; i++)
                {
                    retVals[i] = new SigmaSingleSensor(arySensorDatas[i], arySensorConfigs[i]);
                }
                return retVals;
            }
        }

        /// <summary>
        /// Core SIGMA Class that contains generic data types, and classes that are common to
        /// most (or all) resistive loadbank products sold by VELTEREX.
        /// Will parse the inner remaining array from start to end as best it can.
        /// </summary>
        /// <param name="data">Bytes read from devices</param>
        public void ParseBytes(byte[] data, int StartingIDX)
        {
            // Reset first, so any return without a full parse reports failure.
            ValidParse = ValidParseEnum.FALSE;
            int curr = StartingIDX;
            // Fewer than ExpectedBytes bytes past StartingIDX leaves both arrays untouched and
            // ValidParse FALSE, so a short or null buffer never mixes old and new readings.
            if (data != null && (data.Length - StartingIDX) >= ExpectedBytes)
            {
                for (int i = 0; i < arySensorDatas.Length; i++)
                {
                    arySensorDatas[i] = abaseModbus.ToI16(data, curr); curr += 2;
                }

                // All ten data registers come first and all ten config registers follow, 20 bytes
                // each; ToBytes writes them in the same order so a parse and a rebuild round-trip.
                for (int i = 0; i < arySensorConfigs.Length; i++)
                {
                    arySensorConfigs[i] = abaseModbus.ToUI16(data, curr); curr += 2;
                }
                ValidParse = ValidParseEnum.TRUE;
            }
        }

        /// <summary>
        /// V2.5 -> Returns Byte Array with Proper Ordering
        /// </summary>
        /// <returns>Byte Array with Proper Ordering</returns>
        public byte[] ToBytes()
        {
            List<byte> byts = new List<byte>();
            for (int i = 0; i < arySensorDatas.Length; i++)
            {
                byts.AddRange(abaseModbus.I16ToBytes(arySensorDatas[i]));
            }
            for (int i = 0; i < arySensorConfigs.Length; i++)
            {
                byts.AddRange(abaseModbus.U16ToBytes(arySensorConfigs[i]));
            }
            return byts.ToArray();
        }
    }

    // *************************************************************************
    // SigmaLoadSync
    // *************************************************************************

    public class SigmaLoadSync : baseSigmaStruct
    {
        public const int ExpectedBytes = 4;

        public ushort LoadAcceptReject = 0;

        public ushort LoadAcceptSync = 0;

        /// <summary>
        /// Will parse the inner remaining array from start to end as best it can.
        /// </summary>
        /// <param name="data">Bytes read from devices</param>
        public void ParseBytes(byte[] data, int StartingIDX)
        {
            // Reset first, as in SigmaSensors, so any return without a full parse reports failure.
            ValidParse = ValidParseEnum.FALSE;
            int curr = StartingIDX;
            if (data != null && (data.Length - StartingIDX) >= ExpectedBytes)
            {
                LoadAcceptReject = abaseModbus.ToUI16(data, curr); curr += 2;
                LoadAcceptSync = abaseModbus.ToUI16(data, curr); curr += 2;

                ValidParse = ValidParseEnum.TRUE;
            }
        }

        /// <summary>
        /// V2.5 -> Returns Byte Array with Proper Ordering
        /// </summary>
        /// <returns>Byte Array with Proper Ordering</returns>
        public byte[] ToBytes()
        {
            List<byte> byts = new List<byte>();

            byts.AddRange(abaseModbus.U16ToBytes(LoadAcceptReject));
            byts.AddRange(abaseModbus.U16ToBytes(LoadAcceptSync));

            return byts.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Values: {0}, {1}", LoadAcceptReject, LoadAcceptSync);
        }
    }

    // *************************************************************************
    // SigmaSetup
    // *************************************************************************

    public class __SigmaSetup : baseSigmaStruct
    {
        public const int ExpectedBytes = 12;

        public double NominalVolts = double.NaN;

        public double NominalFrequency = double.NaN;

        public double OperatingVolts = double.NaN;

        public double OperatingFrequency = double.NaN;

        /// <summary>
        /// Defaults hold until a successful parse; the NaN voltages and frequencies mark fields
        /// that were never read.
        /// </summary>
        public SigmaConnectionModeType ConnectionMode = SigmaConnectionModeType.ThreePhase;

        public ushort LoadbankCount = 0;

        public ushort SystemWatchdogSeconds = 0;

        public ushort ExternMapVersion = 2;

        /// <summary>
        /// Will parse the inner remaining array from start to end as best it can.
        /// </summary>
        /// <param name="data">Bytes read from devices</param>
        public void ParseBytes(byte[] data, int StartingIDX)
        {
            int curr = StartingIDX;
            int _expectedbytes = ExpectedBytes;
            // Map version 3 adds one register, the watchdog seconds, after the six base registers:
            // 6 * 2 = 12 bytes, 7 * 2 = 14.
            int _expectedbytes_map3 = 14;
            if (data != null)
            {
                if ((data.Length - StartingIDX) >= _expectedbytes)
                {
                    NominalVolts = gUI16(data, curr, 1.0); curr += 2;
                    NominalFrequency = gUI16(data, curr, 1.0); curr += 2;
                    OperatingVolts = gUI16(data, curr, 1.0); curr += 2;
                    OperatingFrequency = gUI16(data, curr, 1.0); curr += 2;
                    ConnectionMode = (SigmaConnectionModeType)abaseModbus.ToUI16(data, curr); curr += 2;
                    LoadbankCount = abaseModbus.ToUI16(data, curr); curr += 2;

                    ValidParse = ValidParseEnum.TRUE;
                }
                // Checked separately from the 12-byte test, so a 14-byte buffer fills both groups
                // and a 12- or 13-byte buffer leaves SystemWatchdogSeconds at its old value. curr
                // is already at StartingIDX + 12 here only because the first block ran.
                if ((data.Length - StartingIDX) >= _expectedbytes_map3)
                {
                    SystemWatchdogSeconds = abaseModbus.ToUI16(data, curr); curr += 2;
                }
            }
        }

        /// <summary>
        /// V2.5 -> Returns Byte Array with Proper Ordering
        /// </summary>
        /// <returns>Byte Array with Proper Ordering</returns>
        public byte[] ToBytes()
        {
            List<byte> byts = new List<byte>();

            // The doubles are cast straight to ushort with no scaling, the inverse of gUI16 with a
            // factor of 1.0; fractions are truncated, e.g. 230.7 is written as 230.
            byts.AddRange(abaseModbus.U16ToBytes((ushort)NominalVolts));
            byts.AddRange(abaseModbus.U16ToBytes((ushort)NominalFrequency));
            byts.AddRange(abaseModbus.U16ToBytes((ushort)OperatingVolts));
            byts.AddRange(abaseModbus.U16ToBytes((ushort)OperatingFrequency));
            byts.AddRange(abaseModbus.U16ToBytes((ushort)ConnectionMode));
            byts.AddRange(abaseModbus.U16ToBytes(LoadbankCount));

            // The watchdog register is written only for map 3 or later, so ToBytes gives 12 bytes
            // for the default map 2 and 14 otherwise. ParseBytes never sets ExternMapVersion, so
            // the caller must set it to match the device.
            if (ExternMapVersion >= 3)
            {
                byts.AddRange(abaseModbus.U16ToBytes(SystemWatchdogSeconds));
            }

            return byts.ToArray();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("");
            // The fields are still printed after a failed parse, so the output may show defaults
            // or stale values under the warning line.
            if (ValidParse != ValidParseEnum.TRUE)
            {
                sb.AppendLine("***PARSE FAIL***");
            }

            sb.AppendFormat("Nom: {0}V @ {1}Hz (Op: {2}V @ {3}Hz)", NominalVolts, NominalFrequency, OperatingVolts, OperatingFrequency).AppendLine();

            sb.AppendFormat("Mode: {0}", ConnectionMode);
            sb.AppendFormat(", LB Count: {0}", LoadbankCount);

            if (ExternMapVersion >= 3)
            {
                sb.AppendFormat(", SystemWatchdog: {0}s", SystemWatchdogSeconds);
            }

            return sb.ToString();
        }
    }
}
