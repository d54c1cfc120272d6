/*
 * Describes a low-voltage loadbank with identical 480 and 240 rows of eight KW steps. The
 * constructor sets taps from the default storage and then computes capacities. A single default
 * model is offered only when the LV override flag puts switch values in onboard storage.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class LPH500Config : aHardwareConfig
    {
        /// <summary>
        /// Both rows sum to 5+10+10+25+50+100+100+200 = 500; they are protected so derived configs
        /// can reuse them.
        /// </summary>
        protected static double[] aryLPH500_A = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };
        protected static double[] aryLPH500_B = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };

        public LPH500Config()
        {
            _name = "LPH500";
            _HWConfig = SupportedHWConfigs.LPH500;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.LouverShut);
            if (LVUnitsCanOverrideSwitchValues)
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            // Taps come from a newly built default storage and must be in place before capacities
            // are computed.
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480, 60, aryLPH500_A, 240, 60, aryLPH500_B);

        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tnsDefaultType));
            }
            return workingList.ToArray();
        }
    }
}
