/*
 * Describes a dual-voltage loadbank with 480 and 240 rows of seven KW steps and only the OverTemp
 * alarm. The constructor sets taps from the default storage and then computes capacities.
 * GetFullPreBuiltSubModels returns an empty array.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class Velterex2755Config : aHardwareConfig
    {
        /// <summary>
        /// 480 steps: 5+10+15+35+50+50+100 = 265.
        /// </summary>
        static double[] ary2755_A = new double[] { 5, 10, 15, 35, 50, 50, 100 };
        /// <summary>
        /// 240 steps: 3.75+7.5+11.25+35+50+50+100 = 257.5.
        /// </summary>
        static double[] ary2755_B = new double[] { 3.75, 7.5, 11.25, 35, 50, 50, 100 };
        public Velterex2755Config()
        {
            _name = "2755";
            _HWConfig = SupportedHWConfigs.Velterex2755;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp);
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480, 60, ary2755_A, 240, 60, ary2755_B);
        /// <summary>
        /// Builds a 480/240 double KW storage with 60 for both rows and wraps it with the given
        /// power meter.
        /// </summary>
        CustomPreBuiltModel MM(string strN, double[] aryA, double[] aryB, PowerMeterTypeEnum PM = PowerMeterTypeEnum.Default)
        {
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_DoubleKWTapAndNameStorage(strN, _HWConfig, 480, 60, aryA, 240, 60, aryB), PM);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            CustomPreBuiltModel m = MM("2755", ary2755_A, ary2755_B);
            return workingList.ToArray();
        }
    }
}
