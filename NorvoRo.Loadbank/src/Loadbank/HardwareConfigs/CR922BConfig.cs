/*
 * Describes a medium-voltage resistive loadbank with two voltage rows of two equal KW steps each.
 * Tap and switch sources follow the MVUnitsCanOverrideSwitchValues flag. The constructor fills the
 * switch rows before deriving their capacities. GetFullPreBuiltSubModels mirrors those two rows as
 * models, but only when switch values come from onboard storage.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class CR922BConfig : aHardwareConfig
    {
        /// <summary>
        /// Two equal steps for the 13800 row, 2500+2500 = 5000 in total.
        /// </summary>
        static double[] aryCR922B_A = new double[] { 2500, 2500 };
        /// <summary>
        /// Two equal steps for the 4160 row, 2000+2000 = 4000 in total.
        /// </summary>
        static double[] aryCR922B_B = new double[] { 2000, 2000 };

        public CR922BConfig()
        {
            _name = "CR922B";
            _HWConfig = SupportedHWConfigs.CR922B;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            // Unlike CR3750, VoltageFault is among the enabled soft alarms here.
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.VoltageFault | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            BlowersComesFrom = ValueComesFrom.AlarmValues;
            if (MVUnitsCanOverrideSwitchValues)
            {
                TapPositionComesFrom = ValueComesFrom.NotAvailable;
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            }
            else
                TapPositionComesFrom = ValueComesFrom.LocalStorage;
            // Row index 0 is 13800 and row index 1 is 4160; the literals repeat the static arrays
            // above and must match them.
            SetTableResistiveSwitchesViaKW(arySwitches, 0, 13800, 60, new double[] { 2500, 2500 });
            SetTableResistiveSwitchesViaKW(arySwitches, 1, 4160, 60, new double[] { 2000, 2000 });
            // Capacity index 0 and 1 line up with switch rows 0 and 1.
            ptCapacites.Add(GetComputedTapPositionCapacityBase(0));
            ptCapacites.Add(GetComputedTapPositionCapacityBase(1));
        }
        public override bool BaseModelCannotBeSelected => true;

        public override TapAndNameStorage tnsDefaultType => new SingleKWTapAndNameStorage(_name, (int)HWConfig);

        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                // The models are named "CR922B_13.8kV" and "CR922B_4.16kV"; none are made when the
                // flag left switch values elsewhere.
                TapAndNameStorage tns = TapAndNameStorage.Create_SingleKWTapAndNameStorage(_name + "_13.8kV", _HWConfig, 13800, 60, aryCR922B_A);
                TapAndNameStorage tns2 = TapAndNameStorage.Create_SingleKWTapAndNameStorage(_name + "_4.16kV", _HWConfig, 4160, 60, aryCR922B_B);
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns2, PowerMeterTypeEnum.Default, 0x0));
            }
            return workingList.ToArray();
        }
    }
}
