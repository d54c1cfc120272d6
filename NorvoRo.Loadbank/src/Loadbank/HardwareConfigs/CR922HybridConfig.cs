/*
 * Describes a single-row resistive loadbank at 13800 with eleven KW steps of mixed size. The
 * constructor fills row 0 of the switch table and then derives its one capacity.
 * GetFullPreBuiltSubModels returns one matching model when switch values come from onboard
 * storage, and nothing otherwise.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class CR922HybridConfig : aHardwareConfig
    {
        /// <summary>
        /// Eleven steps: 50+50+100+100+200+500+500+500+1000+1500+1500 = 6000 in total.
        /// </summary>
        static double[] aryCR922Hybrid_A = new double[] { 50, 50, 100, 100, 200, 500, 500, 500, 1000, 1500, 1500 };

        public CR922HybridConfig()
        {
            _name = "CR922Hybrid";
            _HWConfig = SupportedHWConfigs.CR922Hybrid;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode | SoftAlarmBitMask.GeneralFault);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            // TapPositionComesFrom is NotAvailable on both branches, so only SwitchValuesComesFrom
            // depends on the flag. Blowers keep their inherited source, since this constructor
            // does not set BlowersComesFrom.
            if (MVUnitsCanOverrideSwitchValues)
            {
                TapPositionComesFrom = ValueComesFrom.NotAvailable;
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            }
            else
                TapPositionComesFrom = ValueComesFrom.NotAvailable;
            // The literal repeats aryCR922Hybrid_A and must be kept equal to it.
            SetTableResistiveSwitchesViaKW(arySwitches, 0, 13800, 60, new double[] { 50, 50, 100, 100, 200, 500, 500, 500, 1000, 1500, 1500 });
            ptCapacites.Add(GetComputedTapPositionCapacityBase(0));
        }
        public override bool BaseModelCannotBeSelected => true;

        public override TapAndNameStorage tnsDefaultType => new SingleKWTapAndNameStorage(_name, (int)HWConfig);

        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                // The single model is named "CR922Hybrid_13.8kV"; the array is empty when the flag
                // was not set.
                TapAndNameStorage tns = TapAndNameStorage.Create_SingleKWTapAndNameStorage(_name + "_13.8kV", _HWConfig, 13800, 60, aryCR922Hybrid_A);
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns, PowerMeterTypeEnum.Default, 0x0));
            }
            return workingList.ToArray();
        }
    }
}
