/*
 * Configures a gateway-attached loadbank with no soft alarms enabled, switch values from onboard
 * storage and tap positions from gateway nameplates. It reports VM0 and VM1 as unsupported and
 * returns no pre-built models. Its MM helper builds a 480/240 double KW storage with fixed serial
 * settings.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class ECU_LBD100Config : aHardwareConfig
    {
        public override bool SupportsVM0 => false;
        public override bool SupportsVM1 => false;

        protected static double[] aryEmpty = new double[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Eight slots, the last two zero; the non-zero steps sum to 5+5+10+15+35+35 = 105.
        /// </summary>
        protected static double[] aryLP105_480 = new double[] { 5, 5, 10, 15, 35, 35, 0, 0 };

        public ECU_LBD100Config()
        {
            _name = "LBD ECU Loadbank";
            _HWConfig = SupportedHWConfigs.Gateway_ECU_LBD100;
            _Manufacturer = SupportedLoadbankManufacturers.LoadBanksDirect;
            // A mask of 0 enables no soft alarms.
            SetAlarmsEnabled(0);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            TapPositionComesFrom = ValueComesFrom.GatewayNamePlates;
        }
        public override TapAndNameStorage tnsDefaultType => new ResolutionKWDoubleTapAndNameStorage(Name, (int)_HWConfig);

        CustomPreBuiltModel MM(string name, double[] ary4, double[] ary2, PowerMeterTypeEnum OM = PowerMeterTypeEnum.Default)
        {
            // The serial settings are 115200 baud and one stop bit.
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_DoubleKWTapAndNameStorage(name, _HWConfig, 480, 60, ary4, 240, 60, ary2), OM)
            { BaudRate = UARTBaudRateEnum.B_115200, StopBits = UARTStopBitsEnum.SB_1 };
        }
        /// <summary>
        /// The list is never filled, so the result is always an empty array.
        /// </summary>
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            return workingList.ToArray();
        }
    }
}
