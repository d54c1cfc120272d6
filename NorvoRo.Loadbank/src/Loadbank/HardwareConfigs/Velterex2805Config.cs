/*
 * Describes a dual-voltage 480/240 loadbank with three sets of eight steps totaling 400, 500 and
 * 600. Switch values always come from onboard storage. The default storage, and so the taps and
 * capacities set in the constructor, use the 600 set. GetFullPreBuiltSubModels returns only the
 * 600 model.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class Velterex2805Config : aHardwareConfig
    {
        /// <summary>
        /// Sums to 400; the LPH500 arrays sum to 500.
        /// </summary>
        static double[] aryLPH400_A = new double[] { 5, 10, 10, 25, 50, 100, 100, 100 };
        static double[] aryLPH400_B = new double[] { 5, 10, 10, 25, 50, 100, 100, 100 };
        static double[] aryLPH500_A = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };
        static double[] aryLPH500_B = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };
        /// <summary>
        /// 5+10+10+25+50+100+200+200 = 600, the set used by tnsDefaultType.
        /// </summary>
        static double[] aryLPH600_A = new double[] { 5, 10, 10, 25, 50, 100, 200, 200 };
        static double[] aryLPH600_B = new double[] { 5, 10, 10, 25, 50, 100, 200, 200 };

        public Velterex2805Config()
        {
            _name = "28xx_DV";
            _HWConfig = SupportedHWConfigs.Velterex2805;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.AirFlow);
            // Set unconditionally, not behind the LV override flag used by the LPH configs.
            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480, 60, aryLPH600_A, 240, 60, aryLPH600_B);
        CustomPreBuiltModel MM(string strN, double[] aryA, double[] aryB, PowerMeterTypeEnum PM = PowerMeterTypeEnum.Default)
        {
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_DoubleKWTapAndNameStorage(strN, _HWConfig, 480, 60, aryA, 240, 60, aryB), PM);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            CustomPreBuiltModel m1 = MM("2805_400KW_480DV", aryLPH400_A, aryLPH400_B);
            CustomPreBuiltModel m2 = MM("2805_500KW_480DV", aryLPH500_A, aryLPH500_B);
            CustomPreBuiltModel m3 = MM("2805_600KW_480DV", aryLPH600_A, aryLPH600_B);
            // Only the 600 model is added, so the returned array has one element.
            workingList.Add(m3);
            return workingList.ToArray();
        }
    }
}
