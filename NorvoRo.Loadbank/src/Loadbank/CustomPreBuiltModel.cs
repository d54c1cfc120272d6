/*
 * Holds one loadbank model's configuration and renders it as text. The typed properties cast to
 * and from the raw numeric fields of the shared LoadbankConfig in lbc. The alarm preset methods
 * write all four alarm slots of lbc and set FLAG_PayAttentionToAlarmConfig, which DumpToUsefullRx
 * later reads to decide whether to print alarm lines. TestMatch compares two models field by
 * field. CMToXMLString drives the AppendXML overloads in a fixed order: config, then taps, then
 * sensors. CMToString and DumpToUsefullRx both print taps through TapsToString. When
 * FullOnSensorConfig did not parse, each renderer substitutes the prebuilt sensor config for the
 * model and name.
 */
using System;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank
{
    //###########################################################################
    //###########################################################################
    //CLASS
    public class CustomPreBuiltModel
    {
        //###########################################################################
        //CONSTANTS
        private const AlarmPolarityEnum P = AlarmPolarityEnum.TriggeredLow_PassingHigh;
        private const AlarmPolarityEnum PN = AlarmPolarityEnum.TriggeredHigh_PassingLow;
        private const AlarmImportanceEnum I = AlarmImportanceEnum.Important;
        private const AlarmDirectionEnum D = AlarmDirectionEnum.Input;


        //###########################################################################
        //ACCESSOR PROPERTIES

        //Model
        //---PowerMeter
        //---AmpLimit
        //---BaudRate
        //---StopBits

        public SupportedHWConfigs Model { get { return (SupportedHWConfigs)lbc.Model; } set { lbc.Model = (int)value; } }
        /// <summary>
        /// MeterChoice is a byte, so in the default unchecked context the setter keeps only the low
        /// 8 bits of the enum's numeric value.
        /// </summary>
        public PowerMeterTypeEnum PowerMeter { get { return (PowerMeterTypeEnum)lbc.MeterChoice; } set { lbc.MeterChoice = (byte)value; } }
        public ushort AmpLimit { get { return lbc.AmpLimit; } set { lbc.AmpLimit = value; } }
        /// <summary>
        /// The baud and stop-bit enums are stored by their numeric value as ushort; lbc holds
        /// whatever number the enum member carries.
        /// </summary>
        public UARTBaudRateEnum BaudRate { get { return (UARTBaudRateEnum)lbc.UARTBaud; } set { lbc.UARTBaud = (ushort)value; } }
        public UARTStopBitsEnum StopBits { get { return (UARTStopBitsEnum)lbc.UARTStopBits; } set { lbc.UARTStopBits = (ushort)value; } }

        /// <summary>
        /// These four pass straight through to lbc without validation; AppendXML and
        /// DumpToUsefullRx read the same lbc fields.
        /// </summary>
        public ushort OverVoltagePercent { get { return lbc.OverVoltPercent; } set { lbc.OverVoltPercent = value; } }
        public ushort KWLimit { get { return lbc.KWLimit; } set { lbc.KWLimit = value; } }
        public ushort OverPowerPercent { get { return lbc.OverPowerPercent; } set { lbc.OverPowerPercent = value; } }
        public ushort AlarmsDontReturnLoad { get { return lbc.AlarmsDontReturnLoad; } set { lbc.AlarmsDontReturnLoad = value; } }


        //###########################################################################
        //MEMBERS
        public TapAndNameStorage ABS = null;
        /// <summary>
        /// Starts blank; renderers treat any ValidParse other than TRUE as absent and fall back to
        /// the prebuilt sensor config.
        /// </summary>
        public LoadbankSensorConfig FullOnSensorConfig = abaseSensorStruct.BlankConfig();
        /// <summary>
        /// Every accessor property reads and writes through this instance, so assigning a different
        /// LoadbankConfig changes what all of them return.
        /// </summary>
        public LoadbankConfig lbc = new LoadbankConfig();
        /// <summary>
        /// Every preset alarm method sets this to true; DumpToUsefullRx prints the four alarm slots
        /// only when it is true.
        /// </summary>
        public bool FLAG_PayAttentionToAlarmConfig = false;

        //--FLAGS
        private bool FLAG_PayAttentionToLBC = true;
        private bool FLAG_PayAttentionToSensorConfig = true;
        private bool FLAG_PayAttentionToABS = true;

        //---AL_ARM_CE_____________________________________
        /// <summary>
        /// Clear ALL alarm configs to 0u
        /// </summary>
        public void ClearAlarmConfig()
        {
            // All four slots are zeroed, but the attention flag is left as it was. If a preset set
            // it earlier, a later dump still prints alarm lines, now built from the zeroed words.
            lbc.AlarmConfig1 = 0;
            lbc.AlarmConfig2 = 0;
            lbc.AlarmConfig3 = 0;
            lbc.AlarmConfig4 = 0;
        }

        /// <summary>
        /// Set an alarms config
        /// </summary>
        /// <param name="which">[1-based index of the alarme to set]</param>
        /// <param name="tT">[alarm type]</param>
        /// <param name="pP">[polarity]</param>
        /// <param name="iI">[importance]</param>
        /// <param name="dD">[direction]</param>
        public void SetAlarmConfig(int which, iLBAlarmTypeEnum tT, AlarmPolarityEnum pP, AlarmImportanceEnum iI = AlarmImportanceEnum.Important, AlarmDirectionEnum dD = AlarmDirectionEnum.Input)
        {
            // A which outside 1 to 4 matches no branch, so nothing is written. Unlike the presets,
            // this method never touches FLAG_PayAttentionToAlarmConfig.
            if (which == 1) { lbc.AlarmConfig1 = LoadbankConfig.eAC(tT, pP, iI, dD); }
            else if (which == 2) { lbc.AlarmConfig2 = LoadbankConfig.eAC(tT, pP, iI, dD); }
            else if (which == 3) { lbc.AlarmConfig3 = LoadbankConfig.eAC(tT, pP, iI, dD); }
            else if (which == 4) { lbc.AlarmConfig4 = LoadbankConfig.eAC(tT, pP, iI, dD); }
        }

        /// <summary>
        /// June 20 2020 - this seems to make the "Red Light" work correctly for the SA2805, 500KW, 480 Volt control panel.
        /// </summary>
        public void sa2805_500KW_480V()
        {
            // The flag is raised before the slots are written, so DumpToUsefullRx will include
            // this layout in its output.
            this.FLAG_PayAttentionToAlarmConfig = true;

            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            // Slot 3 is written as 0, the same value ClearAlarmConfig stores, rather than being
            // encoded through eAC.
            lbc.AlarmConfig3 = 0;
            lbc.AlarmConfig4 = LoadbankConfig.eAC(iLBAlarmTypeEnum.GeneralFault, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
        }

        /// <summary>
        /// June 20 2020 - this seems to make the "Red Light" work correctly for the model 2900
        /// </summary>
        public void SetAlarms_2900()
        {
            // This preset writes the same four slot values as sa2805_500KW_480V.
            this.FLAG_PayAttentionToAlarmConfig = true;

            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig3 = 0;
            lbc.AlarmConfig4 = LoadbankConfig.eAC(iLBAlarmTypeEnum.GeneralFault, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
        }

        /// <summary>
        /// June 20 2020 - this seems to make the "Red Light" work correctly for the model 4820
        /// </summary>
        public void SetAlarms_4820()
        {
            this.FLAG_PayAttentionToAlarmConfig = true;


            // This is the only preset that uses TriggeredHigh_PassingLow, here on the air flow and
            // temperature slots; motor overload and general fault stay triggered low.
            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredHigh_PassingLow, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig3 = LoadbankConfig.eAC(iLBAlarmTypeEnum.Temperature, AlarmPolarityEnum.TriggeredHigh_PassingLow, I, D);
            lbc.AlarmConfig4 = LoadbankConfig.eAC(iLBAlarmTypeEnum.GeneralFault, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
        }

        /// <summary>
        /// Cougar Double Phase Alarms
        /// </summary>
        public void SetAlarms_cPH_Double()
        {
            this.FLAG_PayAttentionToAlarmConfig = true;


            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig3 = LoadbankConfig.eAC(iLBAlarmTypeEnum.Temperature, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            // Slot 4 is encoded through eAC with type None rather than written as 0, which is how
            // SetAlarms_cPH_2775 clears its fourth slot.
            lbc.AlarmConfig4 = LoadbankConfig.eAC(iLBAlarmTypeEnum.None, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
        }

        /// <summary>
        /// Cougar Single Phase Alarms
        /// </summary>
        public void SetAlarms_cPH_Single()
        {
            this.FLAG_PayAttentionToAlarmConfig = true;


            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig3 = LoadbankConfig.eAC(iLBAlarmTypeEnum.Temperature, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            // This differs from the double-phase preset only in slot 4, which carries GeneralFault
            // instead of None.
            lbc.AlarmConfig4 = LoadbankConfig.eAC(iLBAlarmTypeEnum.GeneralFault, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
        }

        /// <summary>
        /// This uses the same first three slots as SetAlarms_cPH_Single, with slot 4 set to 0.
        /// </summary>
        public void SetAlarms_cPH_2775()
        {
            this.FLAG_PayAttentionToAlarmConfig = true;

            lbc.AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig2 = LoadbankConfig.eAC(iLBAlarmTypeEnum.MotorOverload, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig3 = LoadbankConfig.eAC(iLBAlarmTypeEnum.Temperature, AlarmPolarityEnum.TriggeredLow_PassingHigh, I, D);
            lbc.AlarmConfig4 = 0;
        }
        //---_____________________________________AL_ARM_CE_

        //---CONSTRUCTORS
        public CustomPreBuiltModel()
        {
        }
        /// <summary>
        /// The property setters write Model, PowerMeter and AmpLimit straight into the lbc created
        /// by the field initializer. ABS keeps the caller's reference. The parameters share names
        /// with the properties, so this. is needed to reach the properties.
        /// </summary>
        public CustomPreBuiltModel(SupportedHWConfigs SHWC, TapAndNameStorage tns, PowerMeterTypeEnum PowerMeter = PowerMeterTypeEnum.Default, ushort AmpLimit = 0)
        {
            Model = SHWC;
            ABS = tns;
            this.PowerMeter = PowerMeter;
            this.AmpLimit = AmpLimit;
        }

        /// <summary>
        /// Returns false when either argument is null. Otherwise the models must match, and the
        /// meter and amp limit must match only when their flags ask for it. The ABS check must also
        /// pass. Example: same model, AmpLimit 100 versus 200 and AlsoCheckAmps false still gives
        /// true.
        /// </summary>
        public static bool TestMatch(CustomPreBuiltModel oMaster, CustomPreBuiltModel oCheck, bool AlsoCheckPowerMeter, bool AlsoCheckAmps)
        {
            bool rVal = false;
            bool TestVal1, TestVal2, TestVal3;
            if (!(oMaster == null || oCheck == null))
            {
                //Check MODEL ALWAYS
                TestVal1 = oMaster.Model == oCheck.Model;

                //Check if Power Meter is the same too
                TestVal2 = (AlsoCheckPowerMeter) ? ((oMaster.PowerMeter == oCheck.PowerMeter)) : (true);

                //Check if AMPS are the same too
                TestVal3 = (AlsoCheckAmps) ? ((oMaster.AmpLimit == oCheck.AmpLimit)) : (true);

                //Check ABS too
                bool TestValx = false;
                // The as casts give non-null only when an ABS is an IgnoreTheABS instance. If
                // either side is one, the ABS part passes whatever the other side holds.
                IgnoreTheABS ignore1 = oMaster.ABS as IgnoreTheABS;
                IgnoreTheABS ignore2 = oCheck.ABS as IgnoreTheABS;

                // When neither of the first two cases below applies and either conversion yields
                // null, TestValx stays false and the whole match fails.
                TapAndNameStorage tns1 = TapAndNameStorage.FromArbitraryStorage(oMaster.ABS);
                TapAndNameStorage tns2 = TapAndNameStorage.FromArbitraryStorage(oCheck.ABS);

                // Order matters here: both null passes first, then an ignore marker on either side
                // passes, and only then are the storages compared.
                if (oMaster.ABS == null && oCheck.ABS == null) { TestValx = true; }
                else if(!(ignore1 == null && ignore2 == null)) { TestValx = true; }
                else if (!(tns1 == null || tns2 == null))
                {
                    //Check Marker And CRC
                    bool bABS_1 = ((oMaster.ABS.MarkerAndChecksumGood) && (oCheck.ABS.MarkerAndChecksumGood));

                    //Check Version
                    bool bABS_2 = (oMaster.ABS.StartMarkerAndVersion == oCheck.ABS.StartMarkerAndVersion);

                    //Check Name
                    bool bABS_3 = (tns1.LoadbankModelName.Equals(tns2.LoadbankModelName));

                    TestValx = bABS_1 && bABS_2 && bABS_3;

                    //---Check everything in here
                    bool BytesMatch = false;
                    // Both storages are serialized and compared byte by byte. The ABS result is
                    // set from this comparison.
                    byte[] aMASTER = tns1.ToBytes();
                    byte[] aCHECK = tns2.ToBytes();
                    // Arrays of different lengths leave BytesMatch false. Equal lengths start as a
                    // match, and the loop stops at the first differing byte, so two empty arrays
                    // match.
                    if(aMASTER.Length == aCHECK.Length)
                    {

                        BytesMatch = true;
                        for (int i = 0; i < aMASTER.Length; i++)
                        {
                            if (aMASTER[i] != aCHECK[i]) { BytesMatch = false; break; }
                        }
                    }

                    TestValx = BytesMatch;
                }

                // All four parts must hold. Options that were not requested count as true.
                rVal = (TestVal1 && TestValx && TestVal2 && TestVal3);
            }
            return rVal;
        }

        public override string ToString()
        {
            // The hardware model name is the default. Any non-null ABS replaces it with its own
            // LoadbankModelName, even when that name is empty.
            string rVal = aHardwareConfig.GetModelNameFromSupportedHWConfigs(Model);
            TapAndNameStorage tnss = ABS;
            if (tnss != null)
            {
                rVal = tnss.LoadbankModelName;
            }
            return rVal;
        }

        //---!APPEND_XML_STUFF_____________________________
        public static void AppendXML(StringBuilder sb, LoadbankConfig lbc)
        {
            // These local switches are all false, so the slave, clock and low-flow elements are
            // left out of the XML.
            bool SLAVES = false;
            bool RTC = false;
            bool LOWFLOW = false;
            // A null sb produces nothing. A null lbc still writes the wrapper, giving "<LBConfig>"
            // followed directly by a "</LBConfig>" line.
            if (!(sb == null))
            {
                sb.Append("<LBConfig>");
                if (!(lbc == null))
                {
                    int ModelIndex = lbc.Model;
                    SupportedHWConfigs sSHWC = (SupportedHWConfigs)ModelIndex;

                    sb.AppendLine();


                    sb.AppendFormat("<ConfigVersion>{0}</ConfigVersion>", lbc.ConfigVersion);
                    // The model is written twice: once as the raw int, and once as the enum's
                    // name, or its number if no member matches.
                    sb.AppendFormat("<Model>{0}</Model><ModelString>{1}</ModelString>", ModelIndex, sSHWC);
                    sb.AppendLine();

                    sb.AppendFormat("<SerialNumber>{0}</SerialNumber>", lbc.RxSerialNumber);
                    sb.AppendFormat("<MAC>{0}</MAC>", lbc.MAC);
                    sb.AppendLine();

                    sb.AppendFormat("<LogInterval>{0}</LogInterval>", lbc.LogInterval);
                    sb.AppendLine();

                    if (SLAVES)
                    {
                        sb.AppendFormat("<SlaveMode>{0}</SlaveMode>", lbc.SlaveMode);
                        sb.AppendFormat("<SlaveSerialNumber>{0}</SlaveSerialNumber>", lbc.SlaveSerialNumber);
                        sb.AppendLine();
                    }

                    // The meter is likewise written as the raw byte and as the PowerMeterTypeEnum
                    // it casts to.
                    sb.AppendFormat("<MeterChoice>{0}</MeterChoice><MeterChoiceString>{1}</MeterChoiceString>", lbc.MeterChoice, ((PowerMeterTypeEnum)lbc.MeterChoice));
                    sb.AppendLine();

                    sb.AppendFormat("<Zone1_ON_MS>{0}</Zone1_ON_MS>", lbc.Zone1_ON_MS);
                    sb.AppendFormat("<Zone1_OFF_MS>{0}</Zone1_OFF_MS>", lbc.Zone1_OFF_MS);
                    sb.AppendFormat("<Zone2_ON_MS>{0}</Zone2_ON_MS>", lbc.Zone2_ON_MS);
                    sb.AppendFormat("<Zone2_OFF_MS>{0}</Zone2_OFF_MS>", lbc.Zone2_OFF_MS);
                    sb.AppendFormat("<Zone1_CoilCount>{0}</Zone1_CoilCount>", lbc.Zone1_CoilCount);
                    sb.AppendLine();

                    if (RTC)
                    {
                        sb.AppendFormat("<CurrentYear>{0}</CurrentYear>", lbc.CurrentYear);
                        sb.AppendFormat("<CurrentWeek>{0}</CurrentWeek>", lbc.CurrentWeek);
                        sb.AppendLine();
                    }

                    sb.AppendFormat("<AmpLimit>{0}</AmpLimit>", lbc.AmpLimit);
                    sb.AppendLine();

                    sb.AppendFormat("<UARTBaud>{0}</UARTBaud>", lbc.UARTBaud);
                    sb.AppendFormat("<UARTStopBits>{0}</UARTStopBits>", lbc.UARTStopBits);
                    sb.AppendLine();

                    if (LOWFLOW)
                    {
                        sb.AppendFormat("<LowFlow_ModeEnable>{0}</LowFlow_ModeEnable>", lbc.LowFlow_ModeEnable);
                        sb.AppendFormat("<LowFlow_MinGPM>{0}</LowFlow_MinGPM>", lbc.LowFlow_MinGPM);
                        sb.AppendFormat("<LowFlow_SwitchMask>0x{0:X4}</LowFlow_SwitchMask>", lbc.LowFlow_SwitchMask);
                        sb.AppendLine();
                    }

                    sb.AppendFormat("<OverVoltPercent>{0}</OverVoltPercent>", lbc.OverVoltPercent);
                    sb.AppendFormat("<KWLimit>{0}</KWLimit>", lbc.KWLimit);
                    sb.AppendLine();

                    sb.AppendFormat("<OverPowerPercent>{0}</OverPowerPercent>", lbc.OverPowerPercent);
                    sb.AppendFormat("<AlarmsDontReturnLoad>{0}</AlarmsDontReturnLoad>", lbc.AlarmsDontReturnLoad);
                    sb.AppendLine();

                    // Each slot element carries only type and polarity, so importance and
                    // direction do not appear in the XML.
                    sb
                        .AppendFormat("<Alarm1><Type>{1}</Type><Polarity>{2}</Polarity></Alarm1>", 1, lbc.Alarm1_Type, lbc.Alarm1_Polarity).AppendLine()
                        .AppendFormat("<Alarm2><Type>{1}</Type><Polarity>{2}</Polarity></Alarm2>", 2, lbc.Alarm2_Type, lbc.Alarm2_Polarity).AppendLine()
                        .AppendFormat("<Alarm3><Type>{1}</Type><Polarity>{2}</Polarity></Alarm3>", 3, lbc.Alarm3_Type, lbc.Alarm3_Polarity).AppendLine()
                        .AppendFormat("<Alarm4><Type>{1}</Type><Polarity>{2}</Polarity></Alarm4>", 4, lbc.Alarm4_Type, lbc.Alarm4_Polarity).AppendLine()
                    ;
                }
                sb.AppendLine("</LBConfig>");
            }
        }
        /// <summary>
        /// Nothing is written when sb is null or the config did not parse. Unlike the text
        /// renderers, every sensor is emitted here, including Unused ones, and SensorIDX is its
        /// position in the Sensors array.
        /// </summary>
        public static void AppendXML(StringBuilder sb, LoadbankSensorConfig oSC)
        {
            if (!((sb == null) || (oSC.ValidParse != ValidParseEnum.TRUE)))
            {
                sb.AppendLine("<SensorConfig>");
                LoadbankSensorConfigItem[] aItems = oSC.Sensors;
                for (int SIDX = 0; SIDX < aItems.Length; SIDX++)
                {
                    LoadbankSensorConfigItem oItem = aItems[SIDX];
                    sb.Append("<SensorItem>");
                    sb.AppendFormat("<SensorIDX>{0}</SensorIDX>", SIDX );
                    sb.AppendFormat("<SensorType>{0}</SensorType>", oItem.SensorType);
                  
                   
                    sb.AppendFormat("<SubSensorType>{0}</SubSensorType>", oItem.subsensortype);


                    sb.AppendFormat("<RangeLow>{0}</RangeLow>", oItem.RangeLow);
                    sb.AppendFormat("<RangeHigh>{0}</RangeHigh>", oItem.RangeHigh);
                    sb.AppendFormat("<AlarmLow>{0}</AlarmLow>", oItem.AlarmLow);
                    sb.AppendFormat("<AlarmHigh>{0}</AlarmHigh>", oItem.AlarmHigh);
                    sb.Append("</SensorItem>");
                    sb.AppendLine();
                }
                sb.AppendLine("</SensorConfig>");
            }
        }
        /// <summary>
        /// Voltage and frequency for the whole tap are taken from the first step alone. Each step
        /// gets its array index as IDX. A null or empty array writes nothing.
        /// </summary>
        public static void AppendXML(StringBuilder sb, PowerTriangle[] arySteps)
        {
            if (!((sb == null) || (arySteps == null) || (arySteps.Length == 0)))
            {
                sb.AppendLine("<Tap>");
                sb.AppendFormat("<SystemVolts>{0}</SystemVolts>", arySteps[0].SystemVolts);
                sb.AppendFormat("<Frequency>{0}</Frequency>", arySteps[0].Frequency);
                sb.AppendLine();

                sb.AppendLine("<Steps>");
                for (int i = 0; i < arySteps.Length; i++)
                {
                    sb.AppendFormat("<Step><IDX>{0}</IDX><KW>{1}</KW><KVAR>{2}</KVAR></Step>", i, arySteps[i].KW, arySteps[i].KVAR);
                    sb.AppendLine();
                }

                sb.AppendLine("</Steps>");
                sb.AppendLine("</Tap>");
            }



        }
        /// <summary>
        /// A null CM returns an empty string. Otherwise this writes the base name, the config name,
        /// lbc, taps and sensors, in that order, inside one CustomPreBuiltModel element.
        /// </summary>
        public static string CMToXMLString(CustomPreBuiltModel CM)
        {
            StringBuilder sb = new StringBuilder("");

            if (!(CM == null))
            {
                TapAndNameStorage ABS = CM.ABS;
                LoadbankSensorConfig FSC = CM.FullOnSensorConfig;
                LoadbankConfig LBC = CM.lbc;

                string sNickName = "";

                // A null lbc maps to model index -1, and that index is what selects the hardware
                // config and the fallback sensor config.
                int ModelIndex = ((LBC == null) ? (-1) : (LBC.Model));
                SupportedHWConfigs SHWC = (SupportedHWConfigs)ModelIndex;
                aHardwareConfig aHWC = aHardwareConfig.GetAConfigFromModelIndex(ModelIndex);
                //--

                if (!(ABS == null)) { sNickName = ABS.LoadbankModelName; }

                // Only the local FSC is replaced; CM.FullOnSensorConfig is not assigned. The
                // prebuilt config is chosen by model and by the ABS name, which is empty when
                // there is no ABS.
                if (!(FSC.ValidParse == ValidParseEnum.TRUE)) { FSC = abaseSensorStruct.GetPreBuiltSensorConfig(SHWC, sNickName); }


                sb.AppendLine("<CustomPreBuiltModel>");
                sb.AppendFormat("<BaseName>{0}</BaseName>", aHWC.Name).AppendLine();
                sb.AppendFormat("<ConfigName>{0}</ConfigName>", sNickName).AppendLine();

                AppendXML(sb, LBC);

                bool gotOne = false;
                sb.Append("<Taps>");
                // At most 99 tap positions are emitted. With an ABS only its taps are used, and a
                // position past its count gives an empty array. Without an ABS the hardware base
                // taps are used. The loop stops at the first null or empty position.
                for (int t = 0; t < 99; t++)
                {
                    PowerTriangle[] aSteps = new PowerTriangle[0];

                    if (!(ABS == null)) { if (!(t >= ABS.TheTaps.Count)) { aSteps = aHardwareConfig.ProduceStepsFromTap(ABS.TheTaps[t]); } }
                    else { aSteps = aHWC.GetTapPositionPowerValuesBase(t); }

                    if ((aSteps == null) || (aSteps.Length == 0)) { break; }

                    // A line break follows "<Taps>" only before the first tap, so a model with no
                    // taps writes "<Taps></Taps>".
                    if (!(gotOne)) { sb.AppendLine(); }
                    AppendXML(sb, aSteps);
                    gotOne = true;
                }
                sb.AppendLine("</Taps>");

                AppendXML(sb, FSC);
                //--

                sb.AppendLine("</CustomPreBuiltModel>");
            }

            return sb.ToString();
        }
        //---_____________________________AND_EXPORT_PRE_BUILT_XML!
        private static void TapsToString(StringBuilder sb, TapAndNameStorage TNS, aHardwareConfig aHWC)
        {
            for (int t = 0; t < 99; t++)
            {
                PowerTriangle[] aSteps = new PowerTriangle[0];
                bool TestPosABS = false;
                bool TestPosBASE = false;

                PowerTriangle[] TNS_Steps = new PowerTriangle[0];
                PowerTriangle[] AHWC_Steps = new PowerTriangle[0];

                if (TNS != null) { if (t < TNS.TheTaps.Count) { TNS_Steps = aHardwareConfig.ProduceStepsFromTap(TNS.TheTaps[t]); } }
                AHWC_Steps = aHWC.GetTapPositionPowerValuesBase(t);

                // Example: if ABS tap 2 exists but every step has VA 0, the base steps for tap 2
                // are printed instead.
                if (TNS_Steps.Length > 0) { for (int st = 0; st < TNS_Steps.Length; st++) { if (TNS_Steps[st].VA > 0) { TestPosABS = true; break; } } }
                if (AHWC_Steps.Length > 0) { for (int st = 0; st < AHWC_Steps.Length; st++) { if (AHWC_Steps[st].VA > 0) { TestPosBASE = true; break; } } }


                if (TestPosABS) { aSteps = TNS_Steps; }
                else { aSteps = AHWC_Steps; }

                if (aSteps.Length > 0)
                {
                    // The line starts with voltage and frequency from the first step, for instance
                    // "\t [480V @ 60Hz] => ".
                    sb.AppendFormat("\t [{0}V @ {1}Hz] => ", aSteps[0].SystemVolts, aSteps[0].Frequency);
                    double KW_Total = 0.0;
                    double KVAR_Total = 0.0;
                    foreach (PowerTriangle PT_Step in aSteps)
                    {
                        double KW = PT_Step.KW;
                        double KVAR = PT_Step.KVAR;
                        // KVAR counts when it is nonzero in either sign, while KW prints only when
                        // positive. Totals include every step, printed or not. Example: steps (10
                        // KW, 0 KVAR) and (0 KW, 5 KVAR) give " [10.0 KW] [ 5.0 KVAR] => [10.0 KW,
                        // 5.0 KVAR]".
                        bool usingKVAR = Math.Abs(KVAR) > 0;

                        KW_Total += KW;
                        KVAR_Total += KVAR;
                        if ((KW > 0) || usingKVAR)
                        {
                            sb.Append(" [");
                            if (KW > 0) { sb.AppendFormat("{0:0.0##} KW", KW); }
                            if (usingKVAR) { sb.AppendFormat(" {0:0.0##} KVAR", KVAR); }
                            sb.Append("]");
                        }
                    }
                    sb.AppendFormat(" => [{0:0.0##} KW, {1:0.0##} KVAR]", KW_Total, KVAR_Total);
                    sb.AppendLine();
                }
                else { break; }
            }
        }
        /// <summary>
        /// A null CM returns an empty string. The name shown is the hardware name unless an ABS
        /// supplies one. It is followed by lbc's own trimmed text, one line per tap and one line
        /// per sensor that is not Unused.
        /// </summary>
        public static string CMToString(CustomPreBuiltModel CM)
        {
            StringBuilder sb = new StringBuilder("");

            if (!(CM == null))
            {
                SupportedHWConfigs SHWC = CM.Model;
                int Model = (int)SHWC;

                TapAndNameStorage ABS = CM.ABS;
                LoadbankSensorConfig FSC = CM.FullOnSensorConfig;
                LoadbankConfig LBC = CM.lbc;

                string sNickName = "";
                aHardwareConfig aHWC = aHardwareConfig.GetAConfigFromModelIndex(Model);
                sNickName = aHWC.Name;
                if (!(ABS == null)) { sNickName = ABS.LoadbankModelName; }



                sb.AppendFormat("Config: \"{0}\"", sNickName).AppendLine();

                sb.AppendLine(LBC.eToString().Trim());

                TapsToString(sb, ABS, aHWC);

                if (FSC.ValidParse == ValidParseEnum.TRUE)
                {
                    LoadbankSensorConfigItem[] aItems = FSC.Sensors;
                    for (int p = 0; p < aItems.Length; p++)
                    {
                        LoadbankSensorConfigItem SC = aItems[p];
                        if (SC.SensorType != SupportedSensorType.Unused)
                        {
                            sb.AppendFormat("\t Sensor{0}: {1}", p, SC);
                            sb.AppendLine();
                        }
                    }
                }
                else
                {
                    // The fallback sensor config is looked up by the model and by the displayed
                    // name, which may be the ABS name rather than the hardware name.
                    FSC = abaseSensorStruct.GetPreBuiltSensorConfig(SHWC, sNickName);
                    LoadbankSensorConfigItem[] aItems = FSC.Sensors;
                    for (int p = 0; p < aItems.Length; p++)
                    {
                        LoadbankSensorConfigItem SC = aItems[p];
                        if (SC.SensorType != SupportedSensorType.Unused)
                        {
                            sb.AppendFormat("\t Sensor{0}: {1}", p, SC);
                            sb.AppendLine();
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// June 3 2020 - Terse, readable dump of a model
        /// </summary>
        /// <param name="CM"></param>
        /// <returns></returns>
        public static string DumpToUsefullRx(CustomPreBuiltModel CM)
        {
            // This builds the same name, tap and sensor sections as CMToString, but lists selected
            // lbc fields itself instead of calling eToString. It adds the alarm slots only when
            // FLAG_PayAttentionToAlarmConfig is set.
            StringBuilder sb = new StringBuilder();

            if (!(CM == null))
            {
                TapAndNameStorage ABS = CM.ABS;
                LoadbankSensorConfig FSC = CM.FullOnSensorConfig;
                LoadbankConfig LBC = CM.lbc;

                int Model = LBC.Model;
                aHardwareConfig aHWC = aHardwareConfig.GetAConfigFromModelIndex(Model);
                string sNickName = aHWC.Name;
                {
                    if (!(ABS == null)) { sNickName = ABS.LoadbankModelName; }
                    sb.Append("Config: ");
                    // The name is quoted only when non-empty, so an empty ABS name leaves the line
                    // as just "Config: ".
                    if (!(String.IsNullOrEmpty(sNickName))) { sb.AppendFormat("\"{0}\"", sNickName); }
                    sb.AppendLine();
                }


                // Doubled braces print as literal braces. A model index of 3 prints "[3]  {" plus
                // the enum name (or 3 if no member matches), then "}", then the quoted hardware
                // name.
                sb.AppendFormat("[{0}]  {{{1}}} \"{2}\"", Model, ((SupportedHWConfigs)Model), aHWC.Name).AppendLine();


                sb.AppendFormat("\t PowerMeter: [{0}]", ((PowerMeterTypeEnum)  LBC.MeterChoice)                                           ).AppendLine();
                sb.AppendFormat("\t Uart: [{0}] [{1}]",  ((UARTBaudRateEnum)     LBC.UARTBaud),  ((UARTStopBitsEnum)LBC.UARTStopBits)                ).AppendLine();
                // The uint casts change only the boxed type passed to the formatter; the printed
                // number is the stored ushort value.
                sb.AppendFormat("\t AmpLimit: {0}",       ((uint)                 LBC.AmpLimit)                                                      ).AppendLine();
                sb.AppendFormat("\t OverVoltPercent: {0}",((uint)                 LBC.OverVoltPercent)                                               ).AppendLine();
                sb.AppendFormat("\t KWLimit: {0}",        ((uint)                 LBC.KWLimit)                                                       ).AppendLine();
                sb.AppendFormat("\t OverPowerPercent: {0}",((uint)                LBC.OverPowerPercent)                                              ).AppendLine();
                sb.AppendFormat("\t AlarmsDontReturnLoad: {0}", ((uint)           LBC.AlarmsDontReturnLoad)                                          ).AppendLine();

                // The hardware config's alarm source is compared with this model's flag. A
                // mismatch on a model with an ABS writes a timestamped line to the console but
                // does not change the returned text.
                bool ComesFromABS   = (aHWC.AlarmConfigComesFrom == ValueComesFrom.LoadbankConfig);
                bool ThisWindowsApp = (CM.FLAG_PayAttentionToAlarmConfig);
                if (!(ComesFromABS==ThisWindowsApp))
                {
                    if (!(ABS == null)) { Console.WriteLine(DateTime.Now.ToString() + " ::: [" + Model.ToString() + "] " + sNickName + " => AlarmConfigComesFrom:" + ComesFromABS.ToString() + ", PayAttentionToAlarmConfig:" + ThisWindowsApp.ToString()); }
                }
                
                if ( CM.FLAG_PayAttentionToAlarmConfig )
                {
                    // Polarity goes through APEToString, while the type prints as its default
                    // string form.
                    sb.AppendFormat("\t Alarm1: [{0}:{1}]",     LBC.Alarm1_Type, LoadbankConfig.APEToString(LBC.Alarm1_Polarity)).AppendLine();
                    sb.AppendFormat("\t Alarm2: [{0}:{1}]",     LBC.Alarm2_Type, LoadbankConfig.APEToString(LBC.Alarm2_Polarity)).AppendLine();
                    sb.AppendFormat("\t Alarm3: [{0}:{1}]",     LBC.Alarm3_Type, LoadbankConfig.APEToString(LBC.Alarm3_Polarity)).AppendLine();
                    sb.AppendFormat("\t Alarm4: [{0}:{1}]",     LBC.Alarm4_Type, LoadbankConfig.APEToString(LBC.Alarm4_Polarity)).AppendLine();
                }

                TapsToString(sb, ABS, aHWC);

                // Sensors are read first and replaced only when the config did not parse. Unused
                // sensors are skipped, and each printed sensor keeps its array index.
                LoadbankSensorConfigItem[] aSensCItems = FSC.Sensors;
                if (!(FSC.ValidParse == ValidParseEnum.TRUE))
                {
                    FSC = abaseSensorStruct.GetPreBuiltSensorConfig((SupportedHWConfigs)Model, sNickName);
                    aSensCItems = FSC.Sensors;
                }
                {
                    for (int p=0; p<aSensCItems.Length; p++)
                    {
                        LoadbankSensorConfigItem SC= aSensCItems[p];
                        if (SC.SensorType != SupportedSensorType.Unused)
                        {
                            sb.AppendFormat("\t Sensor{0}: {1}", p, SC);
                            sb.AppendLine();
                        }
                    }
                }
            }

            return sb.ToString();
        }
    }
}
