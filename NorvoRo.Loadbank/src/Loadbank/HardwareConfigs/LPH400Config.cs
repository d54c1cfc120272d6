/*
 * Describes a low-voltage loadbank with identical 480 and 240 rows of eight KW steps. The
 * constructor sets taps from the default storage and then computes capacities.
 * GetFullPreBuiltSubModels can return the default model when switch values come from onboard
 * storage, and it always adds a variant with a non-default power meter.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class LPH400Config : aHardwareConfig
    {
        /// <summary>
        /// Both rows sum to 5+10+10+25+50+100+100+100 = 400.
        /// </summary>
        static double[] aryLPH400_A = new double[] { 5, 10, 10, 25, 50, 100, 100, 100 };
        static double[] aryLPH400_B = new double[] { 5, 10, 10, 25, 50, 100, 100, 100 };

        public LPH400Config()
        {
            _name = "LPH400";
            _HWConfig = SupportedHWConfigs.LPH400;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.AirFlow);
            if (LVUnitsCanOverrideSwitchValues)
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            SetTaps(tnsDefaultType.TheTaps.ToArray());
            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480, 60, aryLPH400_A, 240, 60, aryLPH400_B);
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tnsDefaultType));
            }
            // The local is true, so the meter variant below is added on every call, giving one or
            // two models.
            bool CreateNonDefaultMeterVersion = true;
            if (CreateNonDefaultMeterVersion)
            {
                // The variant is built from a fresh default storage and renamed, so it differs
                // from the first model by name and power meter type.
                TapAndNameStorage tas2 = TapAndNameStorage.FromArbitraryStorage(tnsDefaultType);
                tas2.LoadbankModelName = "LPH400_SigmaLT";
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tas2, PowerMeterTypeEnum.ACUVIM_ii));
            }
            return workingList.ToArray();
        }
    }
}
