/*
 * Shared base for the sensor record classes: the slot count, temperature limits, factories for
 * sensor items with default ranges and alarms, unit labels and conversions between US and metric
 * units. It also maps a configuration name prefix to per-slot sensor names and to prebuilt
 * configurations. Names and prebuilt configurations use the same prefixes and slot order, so
 * GetSensorIDXForType finds the slot that GetPreBuiltSensorConfig filled with the matching sensor
 * type. The extractors return DefaultValue unless the readings have a good status, Test matches,
 * the name resolves to a slot and that slot holds the expected type.
 */
using NorvoRo.Common.HybridSensors;
using System;
using System.Linq;
using static NorvoRo.Common.HybridSensors.abaseSensor;

namespace NorvoRo.Loadbank
{
    public abstract class abaseSensorStruct : BaseLoadbankStruct
    {
        /// <summary>
        /// Number of sensor slots; it sizes the configuration item array and the names array, and
        /// sets how many items the configuration parsers loop over.
        /// </summary>
        public const int NUM_PERIPHS = 10;

        /// <summary>
        /// Fahrenheit alarm highs that the prebuilt configurations give to outlet-type and inlet
        /// temperature sensors.
        /// </summary>
        public const double Max_Outlet_TemepratureF = 180;
        public const double Max_Inlet_TemepratureF = 140;

        /// <summary>
        /// Builds an item for a sensor type. With no subtype given, temperature gets PT100 and
        /// every other type gets the 0-5 V analog input. AlarmLow is set only for temperature (32)
        /// and pressure (-10), and AlarmHigh is never set, so it stays 0. Ranges are set only when
        /// the subtype is the one tested for that type; Temperature with Analog_0_5V gets AlarmLow
        /// 32 but ranges 0 to 0.
        /// </summary>
        public static LoadbankSensorConfigItem CreateDefaultItemForType(SupportedSensorType pertype, SOLOInputType? osubtype)
        {

            LoadbankSensorConfigItem retv = new LoadbankSensorConfigItem();
            retv.SensorType = pertype;
            retv.safety = SafetyEnum.NotUsed;

            SOLOInputType subtype = SOLOInputType.Analog_0_5V;
            if (osubtype.HasValue)
                subtype = osubtype.Value;
            else
            {
                if (pertype == SupportedSensorType.Temperature)
                    subtype = SOLOInputType.Platinum_RTD_PT100;
                else if (pertype == SupportedSensorType.Pressure)
                    subtype = SOLOInputType.Analog_0_5V;
                else if (pertype == SupportedSensorType.Flow)
                    subtype = SOLOInputType.Analog_0_5V;
            }

            retv.subsensortype = subtype;

            if (pertype == SupportedSensorType.Temperature)
            {
                // temperature
                retv.AlarmLow = 32;

                // only touch post
                if (subtype == SOLOInputType.Platinum_RTD_PT100)
                {
                    retv.RangeLow = -328;
                    retv.RangeHigh = 1112;

                }
            }
            else if (pertype == SupportedSensorType.Pressure)
            {
                // pressure
                retv.AlarmLow = -10;

                if (subtype == SOLOInputType.Analog_0_5V)
                {
                    retv.RangeLow = -50;
                    retv.RangeHigh = 200;
                }
            }
            else if (pertype == SupportedSensorType.Flow)
            {
                if (subtype == SOLOInputType.Analog_0_5V)
                {
                    // -15 GPM to 60GPM
                    retv.RangeLow = -15;
                    retv.RangeHigh = 60;
                }
            }
            else if (pertype == SupportedSensorType.Unused)
            {
                retv.safety = SafetyEnum.NotUsed;
            }

            return retv;
        }

        /// <summary>
        /// The property setters store tenths, so the defaults become 400, 3000, -800 and 3200 in
        /// the short fields.
        /// </summary>
        public static LoadbankSensorConfigItem CreateFlow(double ALow = 40, double AHigh = 300)
        {
            return new LoadbankSensorConfigItem()
            {
                AlarmLow = ALow,
                AlarmHigh = AHigh,
                SensorType = SupportedSensorType.Flow,
                subsensortype = SOLOInputType.Analog_0_5V,
                safety = SafetyEnum.NotUsed,
                RangeLow = -80,
                RangeHigh = 320
            };
        }

        public static LoadbankSensorConfigItem CreatePressure(double ALow = -10, double AHigh = 100)
        {
            return new LoadbankSensorConfigItem()
            {
                AlarmLow = ALow,
                AlarmHigh = AHigh,
                SensorType = SupportedSensorType.Pressure,
                subsensortype = SOLOInputType.Analog_0_5V,
                safety = SafetyEnum.NotUsed,
                RangeLow = -50,
                RangeHigh = 200,
            };
        }
        /// <summary>
        /// The range -328 to 1112 is stored as -3280 and 11120, inside the short range.
        /// </summary>
        public static LoadbankSensorConfigItem CreateTemperature(double ALow = 32, double AHigh = Max_Outlet_TemepratureF)
        {
            return new LoadbankSensorConfigItem()
            {
                AlarmLow = ALow,
                AlarmHigh = AHigh,
                SensorType = SupportedSensorType.Temperature,
                subsensortype = SOLOInputType.Platinum_RTD_PT100,
                safety = SafetyEnum.NotUsed,
                RangeLow = -328, // -200C
                RangeHigh = 1112, // 600C!
            };
        }

        /// <summary>
        /// Returns the display label. SI pressure uses MetricPeopleUseWhatPressureUnit as it is,
        /// and types other than these three give an empty string.
        /// </summary>
        public static string Unit4Type(SupportedSensorType sst, bool SIUnit = false)
        {
            string retv = "";
            switch (sst)
            {
                case SupportedSensorType.Flow:
                    retv = SIUnit ? "LPM" : "GPM";
                    break;
                case SupportedSensorType.Temperature:
                    retv = SIUnit ? "°C" : "°F";
                    break;
                case SupportedSensorType.Pressure:
                    retv = SIUnit ? MetricPeopleUseWhatPressureUnit : "PSI";
                    break;
                default:
                    retv = "";
                    break;
            }

            return retv;
        }

        /// <summary>
        /// Flow and temperature always convert. Pressure converts only when
        /// MetricPeopleUseWhatPressureUnit equals "kPA" or "BAR" exactly, and stays unchanged for
        /// "PSI" or any other string. Other sensor types pass through unchanged.
        /// </summary>
        public static double ToSIValue(SupportedSensorType pertype, double AnyVal)
        {
            double retv = AnyVal;
            if (pertype == SupportedSensorType.Flow)
            {
                retv = GPM_2_LPM(AnyVal);
            }
            else if (pertype == SupportedSensorType.Temperature)
            {
                retv = F_2_C(AnyVal);
            }
            else if (pertype == SupportedSensorType.Pressure)
            {

                if (MetricPeopleUseWhatPressureUnit == "PSI")
                {
                    retv = AnyVal;
                }
                // convert to kPa as SI unit
                else if (MetricPeopleUseWhatPressureUnit == "kPA")
                {
                    retv = PSI_2_kPa(AnyVal);
                }
                else if (MetricPeopleUseWhatPressureUnit == "BAR")
                {
                    retv = PSI_2_BAR(AnyVal);
                }

            }

            return retv;

        }

        /// <summary>
        /// Mirrors ToSIValue branch for branch, converting from the metric unit back to the US one;
        /// the pressure unit string must match exactly, as it must there.
        /// </summary>
        public static double FromSIValue(SupportedSensorType pertype, double AnyVal)

        {
            double retv = AnyVal;
            if (pertype == SupportedSensorType.Flow)
            {
                retv = LPM_2_GPM(AnyVal);
            }
            else if (pertype == SupportedSensorType.Temperature)
            {
                retv = C_2_F(AnyVal);
            }
            else if (pertype == SupportedSensorType.Pressure)
            {

                if (MetricPeopleUseWhatPressureUnit == "PSI")
                {
                    retv = AnyVal;
                }
                // convert from kPa as SI unit
                else if (MetricPeopleUseWhatPressureUnit == "kPA")
                {
                    retv = kPa_2_PSI(AnyVal);
                }
                else if (MetricPeopleUseWhatPressureUnit == "BAR")
                {
                    retv = BAR_2_PSI(AnyVal);
                }

            }

            return retv;

        }

        #region Extracters

        /// <summary>
        /// Returns the reading of the "System Flow" slot only when readings and configuration pass
        /// their checks, the prefix names that slot and the slot is configured as Flow. Otherwise
        /// it returns DefaultValue, 1 unless given. A NaN reading is returned as it is.
        /// </summary>
        public static double GetGPMFrom(LoadbankSensorValues lsv, LoadbankSensorConfig lsc, string strConfigName, double DefaultValue = 1)
        {
            double retv = DefaultValue;

            if (lsv?.GoodStatus == true && lsc?.TestMatches == true)
            {
                // get type index once here.
                int idx = GetSensorIDXForType(strConfigName, "System Flow");

                if (idx != -1)
                {
                    if (lsc.Sensors[idx].SensorType == SupportedSensorType.Flow)
                    {
                        retv = lsv.Values[idx];
                    }
                }
            } // endif

            return retv;
        }

        /// <summary>
        /// Returns {reading, AlarmHigh} for the "Inlet Temperature" slot, or {DefaultValue,
        /// DefaultValue} when any check fails. An LC35 name resolves to slot 3.
        /// </summary>
        public static double[] GetInletTemperature(LoadbankSensorValues lsv, LoadbankSensorConfig lsc, string strConfigName, double DefaultValue = double.NaN)
        {
            double retsenseval = DefaultValue;
            double retalarmval = DefaultValue;

            if (lsv?.GoodStatus == true && lsc?.TestMatches == true)
            {
                // get type index once here.
                int idx = GetSensorIDXForType(strConfigName, "Inlet Temperature");

                if (idx != -1)
                {
                    if (lsc.Sensors[idx].SensorType == SupportedSensorType.Temperature)
                    {
                        retsenseval = lsv.Values[idx];
                        retalarmval = lsc.Sensors[idx].AlarmHigh;
                    }
                }
            } // endif
            return new double[] { retsenseval, retalarmval };
        }
        /// <summary>
        /// Same as GetInletTemperature but for the "Outlet Temperature" slot: slot 6 for an LC20
        /// name, slot 4 for LC35.
        /// </summary>
        public static double[] GetOutletTemperature(LoadbankSensorValues lsv, LoadbankSensorConfig lsc, string strConfigName, double DefaultValue = double.NaN)
        {
            double retsenseval = DefaultValue;
            double retalarmval = DefaultValue;

            if (lsv?.GoodStatus == true && lsc?.TestMatches == true)
            {
                // get type index once here.
                int idx = GetSensorIDXForType(strConfigName, "Outlet Temperature");

                if (idx != -1)
                {
                    if (lsc.Sensors[idx].SensorType == SupportedSensorType.Temperature)
                    {
                        retsenseval = lsv.Values[idx];
                        retalarmval = lsc.Sensors[idx].AlarmHigh;
                    }
                }
            } // endif
            return new double[] { retsenseval, retalarmval };
        }


        #region Config Specific Static Names & Stuff
        /// <summary>
        /// Linear search over the names built for one fixed hardware model. It returns the first
        /// slot at or after startAt whose name equals strTypeName exactly, or -1.
        /// </summary>
        public static int GetSensorIDXForType(string strConfigName, string strTypeName, int startAt = 0)
        {

            var arry = GetSensorConfigNames(SupportedHWConfigs.VelterexLiquidCooled, strConfigName);

            int foundat = -1;

            // go through the list to find this name
            for (int ix = startAt; ix < arry.Length; ix++)
            {
                if (arry[ix] == strTypeName)
                {
                    foundat = ix;
                    break;
                }
            }
            return foundat;
        }
        #endregion
        #region Config Specific Static Names & Stuff
        /// <summary>
        /// Fills all ten slots with "" and then names some of them by prefix; model is not
        /// consulted. Branch order matters: "LC20_720KW" is tested before "LC20C" and "LC20".
        /// "LC20C" names leave every slot empty, so every lookup for them gives -1. Other LC20
        /// names, such as LC20_1MW, take the LC20 branch. A null name throws because StartsWith is
        /// called on it.
        /// </summary>
        public static string[] GetSensorConfigNames(SupportedHWConfigs model, string strConfigName)
        {
            string[] retv = new string[NUM_PERIPHS];
            for (int ix = 0; ix < retv.Length; ix++)
                retv[ix] = "";

            // 'standard' config
            if (strConfigName.StartsWith("LC20_720KW"))
            {
                retv[0] = "System Flow";


                retv[1] = "Tank1 Temperature";
                retv[2] = "Tank1 Pressure";

                retv[3] = "Tank2 Temperature";
                retv[4] = "Tank2 Pressure";

                retv[5] = "Inlet Temperature";
                retv[6] = "Outlet Temperature";
            }
            else if (strConfigName.StartsWith("LC20C"))
            {
                // dynamic version?
            }
            else if (strConfigName.StartsWith("LC20"))
            {
                retv[0] = "System Flow";

                retv[1] = "Tank1 Temperature";
                retv[2] = "Tank1 Pressure";

                retv[3] = "Tank2 Temperature";
                retv[4] = "Tank2 Pressure";

                retv[5] = "Inlet Temperature";
                retv[6] = "Outlet Temperature";
            }
            else if (strConfigName.StartsWith("LC35"))
            {
                retv[0] = "System Flow";
                retv[1] = "Tank1 Temperature";
                retv[2] = "Tank1 Pressure";

                retv[3] = "Inlet Temperature";
                retv[4] = "Outlet Temperature";
            }

            return retv;
        }

        /// <summary>
        /// Builds a configuration whose slot order matches GetSensorConfigNames for the same
        /// prefix, so the name lookups reach the intended sensor type. Test is preset so that
        /// TestMatches holds.
        /// </summary>
        public static LoadbankSensorConfig GetPreBuiltSensorConfig(SupportedHWConfigs model, string strConfigName)
        {
            var lsc = new LoadbankSensorConfig();

            // this should get overwritten, but it is jank check against that always.
            lsc.Test = LoadbankSensorConfig.PERIPHCONFIG_TEST; //  2557891634;

            // track how many have been fed
            int settedups = 0;

            // The LC20_1MW and LC20_720KW branches are identical. The generic LC20 branch differs
            // only in a flow alarm low of 40 instead of 60, and LC35 uses 66 and fills five slots.
            if (strConfigName.StartsWith("LC20_1MW"))
            {
                lsc.Sensors[0] = CreateFlow(60, 300);
                lsc.Sensors[1] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[2] = CreatePressure(-10, 70);

                lsc.Sensors[3] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[4] = CreatePressure(-10, 70);

                lsc.Sensors[5] = CreateTemperature(32, Max_Inlet_TemepratureF);

                lsc.Sensors[6] = CreateTemperature(32, Max_Outlet_TemepratureF);


                settedups = 7;
            }
            else if (strConfigName.StartsWith("LC20_720KW"))
            {
                lsc.Sensors[0] = CreateFlow(60, 300);
                lsc.Sensors[1] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[2] = CreatePressure(-10, 70);

                lsc.Sensors[3] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[4] = CreatePressure(-10, 70);

                lsc.Sensors[5] = CreateTemperature(32, Max_Inlet_TemepratureF);

                lsc.Sensors[6] = CreateTemperature(32, Max_Outlet_TemepratureF);


                settedups = 7;
            }
            else if (strConfigName.StartsWith("LC20C"))
            {
                // dynamic version?
            }
            else if (strConfigName.StartsWith("LC20"))
            {
                lsc.Sensors[0] = CreateFlow(40, 300);
                lsc.Sensors[1] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[2] = CreatePressure(-10, 70);

                lsc.Sensors[3] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[4] = CreatePressure(-10, 70);

                lsc.Sensors[5] = CreateTemperature(32, Max_Inlet_TemepratureF);

                lsc.Sensors[6] = CreateTemperature(32, Max_Outlet_TemepratureF);


                settedups = 7;
            }
            else if (strConfigName.StartsWith("LC35"))
            {
                lsc.Sensors[0] = CreateFlow(66, 300);
                lsc.Sensors[1] = CreateTemperature(32, Max_Outlet_TemepratureF);
                lsc.Sensors[2] = CreatePressure(-10, 70);
                lsc.Sensors[3] = CreateTemperature(32, Max_Inlet_TemepratureF);
                lsc.Sensors[4] = CreateTemperature(32, Max_Outlet_TemepratureF);

                settedups = 5;

            }

            // Slots from settedups up are reset to blank Unused items, which never alarm; for an
            // unmatched prefix that means all ten slots.
            for (int ix = settedups; ix < lsc.Sensors.Length; ix++)
            {
                lsc.Sensors[ix] = new LoadbankSensorConfigItem();
            }

            // ValidParse is set only when a prefix filled at least one slot.
            if (settedups > 0)
                lsc.ValidParse = ValidParseEnum.TRUE;


            return lsc;
        }

        #endregion Config Specific Static Names & Stuff

        /// <summary>
        /// All ten items are Unused, so GetAlarmed finds nothing. Test is preset so TestMatches is
        /// true; ValidParse is not set.
        /// </summary>
        public static LoadbankSensorConfig BlankConfig()
        {
            var ret = new LoadbankSensorConfig();
            // this should get overwritten, but it is jank check against that always.
            ret.Test = LoadbankSensorConfig.PERIPHCONFIG_TEST;

            return ret;
        }
        #endregion Extracters

    }

}
