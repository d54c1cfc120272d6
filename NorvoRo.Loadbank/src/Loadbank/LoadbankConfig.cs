using NorvoRo.Loadbank.Extracted;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
namespace NorvoRo.Loadbank
{
    /// <summary>
    /// A Loadbank that includes a RCVLab includes lots of extra configuration information, listed herein.
    /// </summary>
    public class LoadbankConfig : BaseLoadbankStruct
    {
        /// <summary>
        /// Config property ConfigVersion
        /// </summary>
        public UInt32 ConfigVersion = 0;
        /// <summary>
        /// Config property Model
        /// </summary>
        public Int32 Model = 0;
        private string _RxSerialNumber = "";
        private byte[] _MAC = new byte[szMAC]; // Xx:xx:xx:xx:xx:xx or Xx-xx-xx-xx-xx-xx

        /// <summary>
        /// The amount of any timed interval in the LoadbankConfig(expected 2 -> 1 hour); default 300
        /// </summary>
        public const UInt16 LogIntervalSecsDefault = 300;
        public const UInt16 LogIntervalSecsMin = 2;
        public const UInt16 LogIntervalSecsMax = 3600;

        /// <summary>
        /// How often the loadbank logs items to the SDCARD
        /// </summary>
        public UInt16 LogInterval = LogIntervalSecsDefault;
        /// <summary>
        /// new in v2 : is this unit a slave
        /// </summary>
        public byte SlaveMode = 0;
        /// <summary>
        /// serial number of the master in v2
        /// </summary>
        public String SlaveSerialNumber = "";

        /// <summary>
        /// new in v3 : HMI Power meter choice
        /// </summary>
        public byte MeterChoice = 0;

        /// <summary>
        /// new in v3 : on/off timing info for the pulsing zone coils
        /// </summary>
        public UInt16 Zone1_ON_MS = 0;
        /// <summary>
        /// new in v3 : on/off timing info for the pulsing zone coils
        /// </summary>
        public UInt16 Zone1_OFF_MS = 0;
        /// <summary>
        /// new in v3 : on/off timing info for the pulsing zone coils
        /// </summary>
        public UInt16 Zone2_ON_MS = 0;
        /// <summary>
        /// new in v3 : on/off timing info for the pulsing zone coils
        /// </summary>
        public UInt16 Zone2_OFF_MS = 0;
        /// <summary>
        /// new in v3 : Zone1 COIL count.
        /// </summary>
        public byte Zone1_CoilCount = 0;

        /// <summary>
        /// new in v4 : Loadbank Current Four-digit Year
        /// </summary>
        public UInt16 CurrentYear = 0;
        /// <summary>
        /// new in V4 : Loadbank CurrentWeek. (1-> 53)
        /// </summary>
        public UInt16 CurrentWeek = 0;

        /// <summary>
        /// new in v in v5: percent Amp (0 = power / volt) limit points configured
        /// </summary>
        public UInt16 AmpLimit = 0;

        /// <summary>
        /// new in v5 : Serial Com Settings (port1)
        /// </summary>
        public UInt16 UARTBaud = 0;
        /// <summary>
        /// new in v5 : Serial Com Settings (port1)
        /// </summary>
        public UInt16 UARTStopBits = 0;
        /// <summary>
        /// new in V6
        /// </summary>
        public const UInt16 AmpLimitDefaultOff = 0;


        /// <summary>
        /// V7 - disabled/enabled LowFlow Controls
        /// </summary>
        public UInt16 LowFlow_ModeEnable = 0;
        /// <summary>
        /// V7 - actual min IN GPM
        /// </summary>
        public UInt16 LowFlow_uiMinGPM = 0;
        /// <summary>
        /// V7 - actual min IN GPM
        /// </summary>
        public double LowFlow_MinGPM { get { return (((double)LowFlow_uiMinGPM) / 10); } set { LowFlow_uiMinGPM = (UInt16)(value * 10); } }
        /// <summary>
        /// V7 - Switch Mask (for RCV)
        /// </summary>
        public UInt16 LowFlow_SwitchMask = 0xFFFF;

        /// <summary>
        /// in V8 - this item is forced to use HARDWARE Config from aHardwareConfig
        /// </summary>
        public UInt16 OverVoltPercent = global::NorvoRo.Loadbank.aHardwareConfig.ui16OverVoltPercent;
        /// <summary>
        /// in V8 - KWLimit Setting (this is not KW_Demand)
        /// </summary>
        public UInt16 KWLimit = 0;

        /// <summary>
        /// v9 : in v9 the overpower alarm needs this (0 == unset/not enabled)
        /// </summary>
        public UInt16 OverPowerPercent = 0;
        /// <summary>
        /// v9 : in V9, when equal to 1, 
        /// </summary>
        public UInt16 AlarmsDontReturnLoad = 0;

        /// <summary>
        /// V10 : Alarm Config Flags
        /// </summary>
        public UInt16 AlarmConfig1 = 0;
        /// <summary>
        /// V10 : Alarm Config Flags
        /// </summary>
        public UInt16 AlarmConfig2 = 0;
        /// <summary>
        /// V10 : Alarm Config Flags
        /// </summary>
        public UInt16 AlarmConfig3 = 0;
        /// <summary>
        /// V10 : Alarm Config Flags
        /// </summary>
        public UInt16 AlarmConfig4 = 0;
        
        /// <summary>
        /// Layout of each AlarmConfig word: bit 15 polarity, bit 14 importance, bit 13 direction,
        /// bits 0 to 12 alarm type (8191 is 0x1FFF).
        /// </summary>
        private const UInt16 AlarmMask_Polarity = 1 << 15;
        private const UInt16 AlarmMask_Importance = 1 << 14;
        private const UInt16 AlarmMask_Direction = 1 << 13;
        private const UInt16 AlarmMask_Type = 8191;


        private static AlarmPolarityEnum GetAPolarity(UInt16 conf)
        {
            return (AlarmPolarityEnum)((conf & AlarmMask_Polarity) >> 15);
        }
        private static AlarmImportanceEnum GetAImportance(UInt16 conf)
        {
            return (AlarmImportanceEnum)((conf & AlarmMask_Importance) >> 14);
        }
        private static AlarmDirectionEnum GetADirection(UInt16 conf)
        {
            return (AlarmDirectionEnum)((conf & AlarmMask_Direction) >> 13);
        }
        private static iLBAlarmTypeEnum GetAType(UInt16 conf)
        {
            return (iLBAlarmTypeEnum)(conf & AlarmMask_Type);
        }
        /// <summary>
        /// Each setter clears only its own bits and leaves the rest as they are, so the calls can
        /// be made in any order.
        /// </summary>
        private static UInt16 SetAPolarity(UInt16 conf, AlarmPolarityEnum v)
        {
            UInt16 r = (UInt16)(conf & ~AlarmMask_Polarity);
            if (v == AlarmPolarityEnum.TriggeredHigh_PassingLow)
                r |= AlarmMask_Polarity;
            return r;
        }
        private static UInt16 SetAImportance(UInt16 conf, AlarmImportanceEnum v)
        {
            UInt16 r = (UInt16)(conf & ~AlarmMask_Importance);
            if (v == AlarmImportanceEnum.Informational)
                r |= AlarmMask_Importance;
            return r;
        }
        private static UInt16 SetADirection(UInt16 conf, AlarmDirectionEnum v)
        {
            UInt16 r = (UInt16)(conf & ~AlarmMask_Direction);
            if (v == AlarmDirectionEnum.Output)
                r |= AlarmMask_Direction;
            return r;
        }
        private static UInt16 SetAType(UInt16 conf, iLBAlarmTypeEnum v)
        {
            UInt16 r = (UInt16)(conf & ~AlarmMask_Type);
            // Type values above 8191 are masked down to 13 bits rather than spilling into the flag
            // bits.
            r |= (UInt16)(((UInt16)v) & AlarmMask_Type);
            return r;
        }
        /// <summary>
        /// Decodes the config into type, polarity, and importance
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="T"></param>
        /// <param name="P"></param>
        /// <param name="I"></param>
        public static void dAC(UInt16 conf, out iLBAlarmTypeEnum T, out AlarmPolarityEnum P, out AlarmImportanceEnum I, out AlarmDirectionEnum D)
        {
            P = GetAPolarity(conf);
            I = GetAImportance(conf);
            D = GetADirection(conf);
            T = GetAType(conf);
        }

        /// <summary>
        /// Builds a word from zero: polarity, importance and direction bits are set only for THPL,
        /// Informational and Output.
        /// </summary>
        public static UInt16 eAC(iLBAlarmTypeEnum T, AlarmPolarityEnum P, AlarmImportanceEnum I, AlarmDirectionEnum D)
        {
            UInt16 conf = 0;
            conf = SetAPolarity(conf, P);
            conf = SetAImportance(conf, I);
            conf = SetADirection(conf, D);
            conf = SetAType(conf, T);
            return conf;
        }
        /// <summary>
        /// Input word with fixed importance Important and direction Input; only the type and
        /// polarity vary.
        /// </summary>
        public static UInt16 eAI(iLBAlarmTypeEnum T, AlarmPolarityEnum P)
        {
            UInt16 conf = 0;
            conf = SetAPolarity(conf, P);
            conf = SetAImportance(conf, AlarmImportanceEnum.Important);
            conf = SetADirection(conf, AlarmDirectionEnum.Input);
            conf = SetAType(conf, T);
            return conf;
        }


        /// <summary>
        /// Get a the polarity of a specific alarm.
        /// </summary>
        public AlarmPolarityEnum Alarm1_Polarity { get { return GetAPolarity(AlarmConfig1); } set { AlarmConfig1 = SetAPolarity(AlarmConfig1,value); } }
        /// <summary>
        /// Get a the polarity of a specific alarm.
        /// </summary>
        public AlarmPolarityEnum Alarm2_Polarity { get { return GetAPolarity(AlarmConfig2); } set { AlarmConfig2 = SetAPolarity(AlarmConfig2, value); } }
        /// <summary>
        /// Get a the polarity of a specific alarm.
        /// </summary>
        public AlarmPolarityEnum Alarm3_Polarity { get { return GetAPolarity(AlarmConfig3); } set { AlarmConfig3 = SetAPolarity(AlarmConfig3, value); } }
        /// <summary>
        /// Get a the polarity of a specific alarm.
        /// </summary>
        public AlarmPolarityEnum Alarm4_Polarity { get { return GetAPolarity(AlarmConfig4); } set { AlarmConfig4 = SetAPolarity(AlarmConfig4, value); } }
        /// <summary>
        /// Get a the type of a specific alarm.
        /// </summary>
        public iLBAlarmTypeEnum Alarm1_Type { get { return GetAType(AlarmConfig1); } set { AlarmConfig1 = SetAType(AlarmConfig1, value); } }
        /// <summary>
        /// Get a the type of a specific alarm.
        /// </summary>
        public iLBAlarmTypeEnum Alarm2_Type { get { return GetAType(AlarmConfig2); } set { AlarmConfig2 = SetAType(AlarmConfig2, value); } }
        /// <summary>
        /// Get a the type of a specific alarm.
        /// </summary>
        public iLBAlarmTypeEnum Alarm3_Type { get { return GetAType(AlarmConfig3); } set { AlarmConfig3 = SetAType(AlarmConfig3, value); } }
        /// <summary>
        /// Get a the type of a specific alarm.
        /// </summary>
        public iLBAlarmTypeEnum Alarm4_Type { get { return GetAType(AlarmConfig4); } set { AlarmConfig4 = SetAType(AlarmConfig4, value); } }

        /// <summary>
        /// Get a stong that is a human-readable output of the alarm polarity enum
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static string APEToString(AlarmPolarityEnum v)
        {
            // A clear polarity bit prints as TLPH and a set bit as THPL; any nonzero value counts
            // as THPL.
            if (((UInt16)v) == 0)
            {
                return "TLPH";
            }
            else
            {
                return "THPL";
            }
        }



        /// <summary>
        /// Does this version of the loadbank have LogInterval as a config setting?
        /// </summary>
        public bool HasLogInterval
        {
            get
            {
                // The printout uses this same test as the version 3 check, even though the comment
                // next to it in the printout calls LogInterval a v2 field.
                return ConfigVersion >= (UInt32)SupportedConfigVersions.LBC_V3_2017_12_21;
            }
        }

        /// <summary>
        /// Does this version of the config support LowFlow Settings?
        /// </summary>
        public bool HasLowFlowSettings
        {
            get
            {
                return ConfigVersion >= (UInt32)SupportedConfigVersions.LBC_V8_2018_11_08;
            }
        }

        /// <summary>
        /// Instance method to check whether low flow makes sense in the hardware that has this config.
        /// </summary>
        /// <returns></returns>
        public bool LowFlowMakesSense()
        {
            bool returnVal = false;
            // Low flow counts only when the config version carries the settings and the model
            // number is one of the two listed here.
            if(HasLowFlowSettings)
            {
                // Low flow has to make sense for that model
                if((Model == (int)SupportedHWConfigs.VelterexLiquidCooled) || 
                    (Model == (int)SupportedHWConfigs.VelterexLiquidCooledUK))
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Get the percent over volt for the loadbank in real time.
        /// </summary>
        /// <returns></returns>
        public double GetOverVoltagePercent()
        {
            // A stored value of 0 means unset, so 9 percent is reported in its place.
            double overvoltPercent = 9;
            if(OverVoltPercent != 0)
            {
                overvoltPercent = OverVoltPercent;
            }
            return overvoltPercent;
        }

        private static byte[] HexStringToBytes(string strHEX, bool DoFilter=true)
        {
            List<byte> working = new List<byte>();
            string strHEXOnly = strHEX;

            if (DoFilter)
            {
                // Removes the usual MAC separators first, so "AA-BB-CC-DD-EE-FF" and
                // "AA:BB:CC:DD:EE:FF" both reduce to 12 hex digits.
                string[] a = { "-", ":", " ", "_" };
                foreach (string filter in a)
                {
                    while (strHEXOnly.IndexOf(filter) != -1)
                    {
                        strHEXOnly = strHEXOnly.Replace(filter, "");
                    }
                }
            }
            // An odd length or an empty string gives an empty array. A pair that is not valid hex
            // is dropped rather than failing, so the result can have fewer bytes than pairs.
            if (strHEXOnly.Length >= 2 && (strHEXOnly.Length % 2) == 0)
            {
                for (int i = 0; i < (strHEXOnly.Length - 1); i += 2)
                {
                    string thisone = strHEXOnly.Substring(i, 2);
                    byte val = 0;
                    bool gotByte = byte.TryParse(thisone, NumberStyles.AllowHexSpecifier, null, out val);
                    if (gotByte)
                    {
                        working.Add(val);
                    }
                }
            }

            return working.ToArray();
        }

        public static bool CheckMAC(string strHexMAC)
        {
            bool returnVal = false;
            byte[] tmaybe = HexStringToBytes(strHexMAC);
            // Valid only when exactly 6 bytes decode; 5 readable pairs plus one bad pair gives 5,
            // which fails.
            returnVal = (tmaybe.Length == szMAC);
            return returnVal;
        }


        public bool SetMAC(string strHexMAC)
        {
            bool returnVal = false;

            byte[] tmaybe = HexStringToBytes(strHexMAC);
            if (tmaybe.Length == szMAC)
            {
                returnVal = SetMAC(tmaybe, 0);
            }
            return returnVal;
        }
        public bool SetMAC(byte[] data, int startIDX)
        {
            bool returnVal = false;
            // Copies 6 bytes from startIDX, and a source that is too short leaves the old MAC
            // untouched.
            if(data.Length >= (startIDX + szMAC))
            {
                for(int i = 0; i < szMAC; i++)
                {
                    _MAC[i] = data[startIDX + i];
                }
                returnVal = true;
            }
            return returnVal;
        }
        public byte [] GetMAC()
        {
            // This is the stored array itself, not a copy, so writing into it changes this
            // config's MAC.
            return _MAC;
        }

        public string MAC
        {
            get { return (ByteManip.ByteArrayToHEXString(_MAC, 0, _MAC.Length, "")); }
        }

        public string RxSerialNumber
        {
            get { return _RxSerialNumber; }
            set { _RxSerialNumber = value; }
        }

        /// <summary>
        /// Convenience method to call static version
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool TryParse(byte[] data)
        {
            return TryParse(data, this);
        }

        /// <summary>
        /// Convert a byte[] into a RxLoadbankConfig. Since RxLoadbankConfigs are 
        /// 'extensible' as we add new options, Extra information is stored in ExtraBytes.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lbc"></param>
        /// <returns></returns>
        public static bool TryParse(byte[] data, LoadbankConfig lbc)
        {
            // Resets the parse state first so that a reused instance never reports an earlier
            // success.
            bool returnVal = false;
            lbc.ValidParse = ValidParseEnum.FALSE;
            lbc.ExtraBytes.Clear();
            lbc.ThinkVersion = 0;
            
            // This clamps log intervals
            lbc.LogInterval = LogIntervalSecsDefault;

            // version 1 fields
            int V1_Size = 2 * sizeof(UInt32) + szSerialNumber + szMAC;
            int V2_Size = V1_Size + sizeof(UInt16);
            int V3_Size = V2_Size +  1 + szSerialNumber;
            int V4_Size = V3_Size + sizeof(UInt16) + 8;
            int V5_Size = V4_Size + sizeof(UInt16) * (2);
            int V6_Size = V5_Size + sizeof(UInt16);
            int V7_Size = V6_Size + sizeof(UInt16) * (2);
            int V8_Size = V7_Size + sizeof(UInt16) * (3);
            int V9_Size = V8_Size + sizeof(UInt16) * (2);
            int V10_Size = V9_Size + sizeof(UInt16) * (2);
            int V11_Size = V10_Size + sizeof(UInt16) * (4);
            int idx = 0;


            // The log message also fires at exactly 30 bytes, which still parses as v1.
            if (data.Length <= V1_Size)
            {
               Trace.WriteLine(DateTime.Now.ToString() + " ::: LoadbankConfig.Parse() only got " + data.Length.ToString() + " bytes ");
            }
            // Each block is read only when the whole prefix up to it is present, and the fields
            // must stay in this order, because idx advances through them in sequence.
            if (data.Length >= V1_Size)
            {
                lbc.ThinkVersion = 1;
                lbc.ConfigVersion = BitConverter.ToUInt32(data, idx);
                idx += sizeof(UInt32);
                lbc.Model = BitConverter.ToInt32(data, idx);
                idx += sizeof(Int32);
                lbc._RxSerialNumber = ByteManip.ByteArrayToChoppedString(data, idx, szSerialNumber);
                idx += szSerialNumber;
                // mac
                lbc.SetMAC(data, idx);
                idx += szMAC;
                lbc.ValidParse = ValidParseEnum.TRUE;
            }
            // ThinkVersion records how much of the block was read, judged by length only; it can
            // differ from ConfigVersion as the unit reports it.
            if (data.Length >= V2_Size)
            {
                lbc.ThinkVersion = 2;
                // add version 2 items
                lbc.LogInterval = BitConverter.ToUInt16(data, idx);
                idx += sizeof(UInt16);
                // clamp this to the min/max values brieftly
                if(lbc.LogInterval == 0)
                {
                    lbc.LogInterval = LogIntervalSecsDefault;
                }
                else if(lbc.LogInterval < LogIntervalSecsMin)
                {
                    lbc.LogInterval = LogIntervalSecsMin;
                }
                else if(lbc.LogInterval > LogIntervalSecsMax)
                {
                    lbc.LogInterval = LogIntervalSecsMax;
                }
            }
            if (data.Length >= V3_Size)
            {
                lbc.ThinkVersion = 3;
                // add version 3 items
                lbc.SlaveMode = data[idx];
                idx++;
                lbc.SlaveSerialNumber = ByteManip.ByteArrayToChoppedString(data, idx, szSerialNumber);
                idx += szSerialNumber;
            }

            if (data.Length >= V4_Size)
            {
                // V4 includes more testing setup items
                lbc.ThinkVersion = 4;
                lbc.MeterChoice = data[idx];
                idx++;
                lbc.Zone1_ON_MS = BitConverter.ToUInt16(data,idx);
                idx+=sizeof(UInt16);
                lbc.Zone1_OFF_MS = BitConverter.ToUInt16(data,idx);
                idx+=sizeof(UInt16);
                lbc.Zone2_ON_MS = BitConverter.ToUInt16(data,idx);
                idx+=sizeof(UInt16);
                lbc.Zone2_OFF_MS = BitConverter.ToUInt16(data,idx);
                idx+=sizeof(UInt16);
                lbc.Zone1_CoilCount = data[idx];
                idx++;
            }

            if(data.Length >= V5_Size)
            {
                // v5 includes LoadbankYear |WeekOfYear 
                lbc.ThinkVersion = 5;
                lbc.CurrentYear = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.CurrentWeek = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }

            if(data.Length >= V6_Size)
            {
                lbc.ThinkVersion = 6;
                // V6 includes ampLimit
                lbc.AmpLimit =  BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }

            if(data.Length >= V7_Size)
            {
                lbc.ThinkVersion = 7;
                // V7 includes uart config
                lbc.UARTBaud = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.UARTStopBits = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }

            if(data.Length >= V8_Size)
            {
                // version 8 includes LowFlow configs
                lbc.ThinkVersion = 8;
                lbc.LowFlow_ModeEnable = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.LowFlow_uiMinGPM = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.LowFlow_SwitchMask = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }

            if(data.Length >= V9_Size)
            {
                // version 9 includes KWLimit
                lbc.ThinkVersion = 9;
                // The stored OverVoltPercent default is overwritten only when the block is long
                // enough to carry it.
                lbc.OverVoltPercent = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.KWLimit = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }

            if(data.Length >= V10_Size)
            {
                // version 10 includes the Overpower alarm level
                lbc.ThinkVersion = 10;
                lbc.OverPowerPercent = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.AlarmsDontReturnLoad = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }
            if(data.Length >= V11_Size)
            {
                // version 11 has four alarm config items as bitmasks
                lbc.ThinkVersion = 11;
                lbc.AlarmConfig1 = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.AlarmConfig2 = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.AlarmConfig3 = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
                lbc.AlarmConfig4 = BitConverter.ToUInt16(data, idx);
                idx+=sizeof(UInt16);
            }


            // Trailing bytes beyond the known layout, including padding from ToBytes, are kept so
            // they can be written back.
            while (idx < data.Length)
            {
                lbc.ExtraBytes.Add(data[idx]);
                idx++;
            }
            // Success depends only on the v1 fields being present; shorter later blocks still
            // count as valid.
            returnVal = lbc.ValidParse == ValidParseEnum.TRUE;
            return returnVal;
        }
        /// <summary>
        /// Take an RxLoadbankConfig and convert it into a byte array that is adequate for sending to 
        /// an RxLoadbank H/W
        /// </summary>
        /// <param name="lbc"></param>
        /// <returns></returns>
        public static byte[] ToBytes(LoadbankConfig lbc)
        {
            List<byte> returnVal = new List<byte>();
            // A null config gives an empty array rather than an exception.
            if (lbc != null)
            {
                // Every field is always written, whatever ConfigVersion says, so the output is
                // never shorter than 79 bytes plus ExtraBytes. The order here must match TryParse.
                returnVal.AddRange(BitConverter.GetBytes(lbc.ConfigVersion));
                returnVal.AddRange(BitConverter.GetBytes(lbc.Model));
                returnVal.AddRange(ByteManip.StringToFixedSizeByteArray(lbc._RxSerialNumber, szSerialNumber)); // fixed string
                returnVal.AddRange(lbc.GetMAC());
                
                // append this to v1 because the v1 will truncate the array on the slave, cutting off anything after MAC

                // v2 -- this is appended to the returnVal
                returnVal.AddRange(BitConverter.GetBytes(lbc.LogInterval));

                // v3 -- slave info
                returnVal.Add(lbc.SlaveMode);
                returnVal.AddRange(ByteManip.StringToFixedSizeByteArray(lbc.SlaveSerialNumber, szSerialNumber)); // fixed string

                // v4 -- lots of test controls
                returnVal.Add(lbc.MeterChoice);
                returnVal.AddRange(BitConverter.GetBytes(lbc.Zone1_ON_MS));
                returnVal.AddRange(BitConverter.GetBytes(lbc.Zone1_OFF_MS));
                returnVal.AddRange(BitConverter.GetBytes(lbc.Zone2_ON_MS));
                returnVal.AddRange(BitConverter.GetBytes(lbc.Zone2_OFF_MS));
                returnVal.Add(lbc.Zone1_CoilCount);

                // v5 year/week of year
                returnVal.AddRange(BitConverter.GetBytes(lbc.CurrentYear));
                returnVal.AddRange(BitConverter.GetBytes(lbc.CurrentWeek));

                // v6 : ampLimit
                returnVal.AddRange(BitConverter.GetBytes(lbc.AmpLimit));

                // v7 -- serial config
                returnVal.AddRange(BitConverter.GetBytes(lbc.UARTBaud));
                returnVal.AddRange(BitConverter.GetBytes(lbc.UARTStopBits));

                // V8 : Lowflow & Voltage
                returnVal.AddRange(BitConverter.GetBytes(lbc.LowFlow_ModeEnable));
                returnVal.AddRange(BitConverter.GetBytes(lbc.LowFlow_uiMinGPM));
                returnVal.AddRange(BitConverter.GetBytes(lbc.LowFlow_SwitchMask));
                returnVal.AddRange(BitConverter.GetBytes(lbc.OverVoltPercent));
                returnVal.AddRange(BitConverter.GetBytes(lbc.KWLimit));

                // V9 : v9 expanded the WARN_RestrictAlarmsOverPower
                returnVal.AddRange(BitConverter.GetBytes(lbc.OverPowerPercent));
                returnVal.AddRange(BitConverter.GetBytes(lbc.AlarmsDontReturnLoad));

                // v10 :
                returnVal.AddRange(BitConverter.GetBytes(lbc.AlarmConfig1));
                returnVal.AddRange(BitConverter.GetBytes(lbc.AlarmConfig2));
                returnVal.AddRange(BitConverter.GetBytes(lbc.AlarmConfig3));
                returnVal.AddRange(BitConverter.GetBytes(lbc.AlarmConfig4));

                // and the extra bytes, if they came in
                returnVal.AddRange(lbc.ExtraBytes);


                // pad with zeros up to the next multiple of 4
                while ((returnVal.Count % 4) != 0)
                {
                    returnVal.Add(0);
                }
            }
            return returnVal.ToArray();
        }
        /// <summary>
        /// Makes a copy by a round trip through the byte form, so every field and the MAC array are
        /// copied. A clone of a config with no padding gains the 1 pad byte in ExtraBytes.
        /// </summary>
        public LoadbankConfig Clone()
        {
            byte[] cloneMe = ToBytes(this);
            LoadbankConfig r = new LoadbankConfig();
            r.TryParse(cloneMe);
            return r;
        }
        /// <summary>
        /// Convert all variables into text separated by escaped newlines
        /// </summary>
        /// <returns></returns>
        public string eToString()
        {
            StringBuilder sb = new StringBuilder("");
            {
                // v1
                sb.AppendFormat("Valid={0}", ValidParse).AppendLine();
                sb.AppendFormat("ConfigVersion: {0}", ConfigVersion).AppendLine();
                sb.AppendFormat("iModel: {0} [{1}]", Model, ((SupportedHWConfigs)Model)).AppendLine();
                sb.AppendFormat("SerialNumber: {0}", _RxSerialNumber).AppendLine();
                // MAC
                sb.AppendFormat("MAC: {0}", this.MAC).AppendLine();
            }

            // Each section prints only when ConfigVersion reaches its version, so fields that were
            // parsed but belong to newer versions are left out.
            if (this.HasLogInterval)
            {
                // v2
                sb.AppendFormat("LogInterval: {0}", LogInterval).AppendLine();
            }

            if (ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V3_2017_12_21))
            {
                // v3
                sb.AppendFormat("SlaveMode: {0}", SlaveMode).AppendLine();
                sb.AppendFormat("SlaveSerialNumber: {0}", SlaveSerialNumber).AppendLine();
            }

            if (ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V4_2018_09_24))
            {
                // v4
                sb.AppendFormat("MeterChoice: {0}", ((PowerMeterTypeEnum)MeterChoice)).AppendLine();
                sb.AppendFormat("Zone1 CoilCount: {0}", Zone1_CoilCount).AppendLine();
                sb.AppendFormat("Zone1: {0} / {1}", Zone1_ON_MS, Zone1_OFF_MS).AppendLine();
                sb.AppendFormat("Zone2: {0} / {1}", Zone2_ON_MS, Zone2_OFF_MS).AppendLine();
            }
            if (ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V5_2019_02_20))
            {
                // v5
                sb.AppendFormat("Current Year|Week: {0:0000}|{1:00}", CurrentYear, CurrentWeek).AppendLine();
            }
            if (ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V6_2021_04_08))
            {
                // v6
                sb.AppendFormat("AmpLimit: {0}", AmpLimit).AppendLine();
            }
            if (ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V7_2022_01_18))
            {
                // v7 -- serial config
                sb.AppendFormat("UART => Baud: {0}, SB: {1} ", (UARTBaudRateEnum)UARTBaud, (UARTStopBitsEnum)UARTStopBits).AppendLine();
            }
            // OverVolt and KWLimit are printed only from the low-flow version onward, not from the
            // version that parses them.
            if(ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V9_2022_02_11_LowFlow))
            {
                sb.AppendFormat("OverVolt: {0}%, KWLimit: {1}: ", OverVoltPercent, KWLimit).AppendLine();
            }
            if(ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V10_2022_04_12_OverPower))
            {
                sb.AppendFormat("OverPower: {0}%, NewAlarmStyle: {1}: ", OverPowerPercent, AlarmsDontReturnLoad).AppendLine();
            }
            if(ConfigVersion >= ((UInt32)SupportedConfigVersions.LBC_V11_2023_07_26_AlarmConfig))
            {
                sb.AppendFormat("Alarm1: [{0}:{1}]", Alarm1_Type, APEToString(Alarm1_Polarity)).AppendLine();
                sb.AppendFormat("Alarm2: [{0}:{1}]", Alarm2_Type, APEToString(Alarm2_Polarity)).AppendLine();
                sb.AppendFormat("Alarm3: [{0}:{1}]", Alarm3_Type, APEToString(Alarm3_Polarity)).AppendLine();
                sb.AppendFormat("Alarm4: [{0}:{1}]", Alarm4_Type, APEToString(Alarm4_Polarity)).AppendLine();
            }

            return sb.ToString();
        }
        /// <summary>
        /// Extra bytes are bytes that didn't seem to fit w/in my understanding of the protocol
        /// </summary>
        public List<byte> ExtraBytes = new List<byte>();

        /// <summary>
        /// This will allow us to include some minor version support from a relatively recent version to a REAL recent version
        /// </summary>
        public int ThinkVersion = 0;
    }

}
