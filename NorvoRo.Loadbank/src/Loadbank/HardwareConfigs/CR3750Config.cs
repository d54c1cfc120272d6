/*
 * Describes a medium-voltage reactive loadbank with seven voltage rows, each made of four
 * inductive steps. The constructor fills the inherited arySwitches table row by row and then
 * derives one capacity per row, so the rows must exist before ptCapacites is filled. The inherited
 * MVUnitsCanOverrideSwitchValues flag picks the source of the data. Either the switch sizes are
 * read from the unit's onboard storage or the tap position is kept locally.
 * GetFullPreBuiltSubModels yields models only in the first case.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class CR3750Config : aHardwareConfig
    {
        /// <summary>
        /// Step sizes for the six higher-voltage pre-built models; they sum to 375+750+1125+1500 =
        /// 3750, the number in the model name.
        /// </summary>
        static double[] aryCR3750_A = new double[] { 375, 750, 1125, 1500 };
        /// <summary>
        /// Steps for the 4160 row only; they sum to 300+600+900+1200 = 3000.
        /// </summary>
        static double[] aryCR3750_B = new double[] { 300, 600, 900, 1200 };

        public CR3750Config()
        {
            _name = "CR3750";
            _HWConfig = SupportedHWConfigs.CR3750;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;
            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            BlowersComesFrom = ValueComesFrom.AlarmValues;
            // With the flag set, tap position is not read at all and switch sizes come from the
            // unit. Otherwise tap position is kept in local storage and SwitchValuesComesFrom
            // keeps its inherited value.
            if (MVUnitsCanOverrideSwitchValues)
            {
                TapPositionComesFrom = ValueComesFrom.NotAvailable;
                SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            }
            else
                TapPositionComesFrom = ValueComesFrom.LocalStorage;
            // Rows 0 to 6 each take a voltage, a second value (60 or 50) and per-switch KVAR
            // sizes. These literals repeat aryCR3750_A and aryCR3750_B and must be changed
            // together with them.
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 0, 14400, 60, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 1, 13800, 60, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 2, 12470, 60, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 3, 11000, 50, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 4, 7200, 60, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 5, 6600, 50, new double[] { 375, 750, 1125, 1500 });
            SetTableInductiveSwitchesVia_KVAR(arySwitches, 6, 4160, 60, new double[] { 300, 600, 900, 1200 });
            // Capacities are added in row order, so ptCapacites[i] belongs to row i; the bound of
            // 7 must match the number of rows set above.
            for (int idx = 0; idx < 7; idx++)
                ptCapacites.Add(GetComputedTapPositionCapacityBase(idx));
        }
        public override bool BaseModelCannotBeSelected => true;

        /// <summary>
        /// A new storage is built on each access, from the name and the numeric hardware config
        /// only, without any step table.
        /// </summary>
        public override TapAndNameStorage tnsDefaultType => new SingleKVARTapAndNameStorage(_name, (int)HWConfig);

        /// <summary>
        /// Returns an empty array unless switch values come from onboard storage. Otherwise it
        /// returns seven models in the constructor's row order, each named from the name plus the
        /// voltage, e.g. "CR3750_14.4kV".
        /// </summary>
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                TapAndNameStorage tns = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_14.4kV", _HWConfig, 14400, 60, aryCR3750_A);
                TapAndNameStorage tns2 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_13.8kV", _HWConfig, 13800, 60, aryCR3750_A);
                TapAndNameStorage tns3 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_12.47kV", _HWConfig, 12470, 60, aryCR3750_A);
                TapAndNameStorage tns4 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_11.0kV", _HWConfig, 11000, 50, aryCR3750_A);
                TapAndNameStorage tns5 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_7.2kV", _HWConfig, 7200, 60, aryCR3750_A);
                TapAndNameStorage tns6 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_6.6kV", _HWConfig, 6600, 50, aryCR3750_A);
                TapAndNameStorage tns7 = TapAndNameStorage.Create_SingleKVARTapAndNameStorage(_name + "_4.16kV", _HWConfig, 4160, 60, aryCR3750_B);
                // Every model uses the default power meter and 0x0 as its last argument.
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns2, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns3, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns4, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns5, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns6, PowerMeterTypeEnum.Default, 0x0));
                workingList.Add(new CustomPreBuiltModel(_HWConfig, tns7, PowerMeterTypeEnum.Default, 0x0));
            }
            return workingList.ToArray();
        }
    }
}
