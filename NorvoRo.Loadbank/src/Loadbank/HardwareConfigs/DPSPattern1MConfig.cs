/*
 * Configures a single-voltage loadbank whose switch sizes always come from onboard storage and
 * whose master contactor and louvers are driven by UI buttons. GetFullPreBuiltSubModels returns
 * two fixed 13800 models on every call. The two mask methods map a feature action to one bit of
 * the extended outputs or inputs word, and return 0 for any action they do not list.
 */
namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class DPSPattern1MConfig : aHardwareConfig
    {
        public DPSPattern1MConfig()
        {
            // SetMyBasic sets the name, hardware config and manufacturer in one call, so _name is
            // "DPSSingleVolt" by the time tnsDefaultType reads it.
            SetMyBasic("DPSSingleVolt", SupportedHWConfigs.DPSPattern1M, SupportedLoadbankManufacturers.Jalrorel);
            SetAlarmsEnabled(SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.ManualMode | SoftAlarmBitMask.GeneralFault);
            RemoteModeComesFrom = ValueComesFrom.AlarmValues;
            TapPositionComesFrom = ValueComesFrom.NotAvailable;
            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            MasterContactorControlComesFrom = ValueComesFrom.UIButton;
            LouverControlComesFrom = ValueComesFrom.UIButton;
        }
        /// <summary>
        /// The default storage has an empty step array; step sizes here appear only in the
        /// pre-built models.
        /// </summary>
        public override TapAndNameStorage tnsDefaultType => TapAndNameStorage.Create_SingleKWTapAndNameStorage(_name, _HWConfig, 13800, 60, new double[0]);
        /// <summary>
        /// Builds a model at the given voltage with 60 fixed as the second value; the power meter
        /// defaults unless one is passed.
        /// </summary>
        CustomPreBuiltModel MM60hz(string name, double Volts, double[] ary, PowerMeterTypeEnum OM = PowerMeterTypeEnum.Default)
        {
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_SingleKWTapAndNameStorage(name, _HWConfig, Volts, 60, ary), OM);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            var workingList = new System.Collections.Generic.List<CustomPreBuiltModel>();
            // Steps 250+500+750+1000+1500 = 4000, the number in the name; the next model only
            // changes the last step to 1000, for a total of 3500.
            workingList.Add(MM60hz("DPS_XE218_4000KW", 13800, new double[] { 250, 500, 750, 1000, 1500 }));
            workingList.Add(MM60hz("DPS_XE218_3500KW", 13800, new double[] { 250, 500, 750, 1000, 1000 }));
            return workingList.ToArray();
        }
        /// <summary>
        /// Only LouversClosed (bit 18) and MasterContactor (bit 17) map to output bits;
        /// LouversOpened, for example, returns 0 here.
        /// </summary>
        public override uint GetExtendedOutputsMaskForFeature(ModelSpecificActionEnum item)
        {
            uint retVal = 0;
            switch (item)
            {
                case ModelSpecificActionEnum.LouversClosed:
                    retVal = 0x00040000; // Bit 18
                    break;
                case ModelSpecificActionEnum.MasterContactor:
                    retVal = 0x00020000; // Bit 17
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Only LouversOpened maps to an input bit, bit 13; every other action returns 0.
        /// </summary>
        public override uint GetExtendedInputsMaskForFeature(ModelSpecificActionEnum item)
        {
            uint retVal = 0;
            switch (item)
            {
                case ModelSpecificActionEnum.LouversOpened:
                    retVal = 0x00002000; // Bit 13
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// The bit names for the extended inputs are taken from the enum type passed to EnumToJSON.
        /// </summary>
        public override string DecodeExtendedInputsToJSON() { return EnumToJSON(typeof(DPSJalrorelSELBits)); }
        /// <summary>
        /// A public static field, so its value is shared by every instance and can be changed from
        /// outside the class.
        /// </summary>
        public static int ModelUnLockedSwitchesA = 5; // for the 3500kw
    }
}
