/*
 * Describes a medium-voltage resistive loadbank at 13800 whose switch sizes come from onboard
 * storage and whose alarm config comes from the loadbank config. The constructor sets taps from
 * the default storage and adds one capacity for row 0. GetFullPreBuiltSubModels always returns one
 * model, built from the eight-step table.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class Velterex9700Config : aHardwareConfig
    {
        /// <summary>
        /// Steps 500+500+1000+1000+1000+2000+2000+2000 = 10000, the number in the model name.
        /// </summary>
        static double[] ary9700KW = new double[] { 500, 500, 1000, 1000, 1000, 2000, 2000, 2000 };

        public Velterex9700Config()
        {
            SetMyBasic("9700", SupportedHWConfigs.Velterex9700, SupportedLoadbankManufacturers.Velterex);
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.VoltageFault | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            BlowersComesFrom = ValueComesFrom.AlarmValues;
            TapPositionComesFrom = ValueComesFrom.NotAvailable;
            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            AlarmConfigComesFrom = ValueComesFrom.LoadbankConfig;
            // The taps come from a storage built from the name and the numeric config alone, not
            // from ary9700KW.
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            // There is a single capacity entry, at index 0.
            ptCapacites.Add(GetComputedTapPositionCapacityBase(0));
        }
        public override TapAndNameStorage tnsDefaultType => new SingleKWTapAndNameStorage(_name, (int)HWConfig);

        CustomPreBuiltModel MM13800(string strN, double[] aryA, PowerMeterTypeEnum PM = PowerMeterTypeEnum.Default)
        {
            // Voltage 13800 and 60 are fixed; only the name, steps and power meter vary.
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_SingleKWTapAndNameStorage(strN, _HWConfig, 13800, 60, aryA), PM);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            workingList.Add(MM13800("9700_10MW_13800V", ary9700KW));
            return workingList.ToArray();
        }
    }
}
