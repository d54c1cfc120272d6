/*
 * Configures a single-voltage loadbank with switch sizes from onboard storage, and with fault
 * clear and louver control driven by UI buttons. GetFullPreBuiltSubModels returns two fixed 13800
 * models. The mask methods give separate output bits for closing and opening the louvers and one
 * input bit for louvers opened; other actions get 0.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class DPSPatternSingleTapConfig : aHardwareConfig
    {
        public DPSPatternSingleTapConfig()
        {
            // It uses the same name string as DPSPattern1MConfig, so only the hardware config
            // value tells the two apart.
            SetMyBasic("DPSSingleVolt", SupportedHWConfigs.DPSPatternSingleTap, SupportedLoadbankManufacturers.Velterex);
            SetAlarmsEnabled(SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode | SoftAlarmBitMask.GeneralFault);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            TapPositionComesFrom = ValueComesFrom.NotAvailable;
            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            FaultClearComesFrom = ValueComesFrom.UIButton;
            LouverControlComesFrom = ValueComesFrom.UIButton;
        }
        /// <summary>
        /// The default storage has no steps; the step sizes appear only in the pre-built models.
        /// </summary>
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_SingleKWTapAndNameStorage(_name, _HWConfig, 13800, 60, new double[0]);
        CustomPreBuiltModel MM60hz(string name, double Volts, double[] ary, PowerMeterTypeEnum OM = PowerMeterTypeEnum.Default)
        {
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_SingleKWTapAndNameStorage(name, _HWConfig, Volts, 60, ary), OM);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            // Steps 1200+2400+2400 = 6000 and 500+1000+2000 = 3500, the numbers in the two names.
            workingList.Add(MM60hz("DPS_9700_6000KW", 13800, new double[] { 1200, 2400, 2400 }));
            workingList.Add(MM60hz("DPS_9700_3500KW", 13800, new double[] { 500, 1000, 2000 }));
            return workingList.ToArray();
        }
        /// <summary>
        /// LouversClosed maps to bit 18 and LouversOpened to bit 16; MasterContactor has no case
        /// and returns 0.
        /// </summary>
        public override uint GetExtendedOutputsMaskForFeature(ModelSpecificActionEnum item)
        {
            uint retVal = 0;
            switch (item)
            {
                case ModelSpecificActionEnum.LouversClosed:
                    retVal = 0x00040000; // Bit 18
                    break;
                case ModelSpecificActionEnum.LouversOpened:
                    retVal = 0x00010000; // Bit 16
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// LouversOpened reads input bit 12 here, not bit 13 as in DPSPattern1MConfig.
        /// </summary>
        public override uint GetExtendedInputsMaskForFeature(ModelSpecificActionEnum item)
        {
            uint retVal = 0;
            switch (item)
            {
                case ModelSpecificActionEnum.LouversOpened:
                    retVal = 0x00001000; // Bit 12
                    break;
            }
            return retVal;
        }
        public override string DecodeExtendedInputsToJSON() { return EnumToJSON(typeof(DPSVelterexSELBits)); }

        /// <summary>
        /// The field is shared by all instances and is public and writable.
        /// </summary>
        public static int ModelUnLockedSwitchesA = 3; // for the 6000kw
    }
}
