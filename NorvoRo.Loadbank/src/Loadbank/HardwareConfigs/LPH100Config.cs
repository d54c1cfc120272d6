/*
 * Describes a low-voltage loadbank with 480 and 240 rows of five KW steps each. The constructor
 * takes its taps from the default storage and then computes capacities. The static arrays are set
 * before any instance exists, so that storage is complete. A model is offered only when the LV
 * override flag sends switch values to onboard storage.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class LPH100Config : aHardwareConfig
    {
        /// <summary>
        /// Steps for 480: 5+10+10+25+50 = 100, the number in the name.
        /// </summary>
        static double[] aryLPH100_A = new double[] { 5, 10, 10, 25, 50 };
        /// <summary>
        /// Steps for 240: 3.75+7.5+7.5+25+50 = 93.75.
        /// </summary>
        static double[] aryLPH100_B = new double[] { 3.75, 7.5, 7.5, 25, 50 };

        public LPH100Config()
        {
            _name = "LPH100";
            _HWConfig = SupportedHWConfigs.LPH100;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.BlowersOff);
            if (LVUnitsCanOverrideSwitchValues)
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            // Each read of tnsDefaultType builds a new storage; the taps are set from it before
            // the capacities are computed.
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480, 60, aryLPH100_A, 240, 60, aryLPH100_B);

        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                // The model uses the default storage as is.
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tnsDefaultType));
            }
            return workingList.ToArray();
        }
    }
}
