using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NorvoRo.Loadbank.HardwareConfigs
{

    /// <summary>
    /// Velterex - Model 2800 - two switch banks, 480V/60Hz and 240V/60Hz, air flow alarm only.
    /// Switch values come from the loadbank's on-board storage.
    /// </summary>
    public class Velterex2800Config : aHardwareConfig
    {
        public Velterex2800Config()
        {
            _name = "Velterex2800";
            _HWConfig = SupportedHWConfigs.Velterex2800;
            _Manufacturer = SupportedLoadbankManufacturers.Velterex;

            SetAlarmsEnabled(SoftAlarmBitMask.AirFlow);

            SwitchValuesComesFrom = ValueComesFrom.LoadbankOnBoardStorage;
            SetTaps(tnsDefaultType.TheTaps.ToArray());

            ComputeTapPositionCapacities();
        }
        public override TapAndNameStorage tnsDefaultType
        {
            get
            {
                return TapAndNameStorage.Create_DoubleKWTapAndNameStorage(_name, _HWConfig, 480d, 60d, aryLPH600_A, 240d, 60d, aryLPH600_B);
            }
        }
        CustomPreBuiltModel MM(string strN, double[] aryA, double[] aryB, PowerMeterTypeEnum PM = PowerMeterTypeEnum.Default)
        {
            return new CustomPreBuiltModel(_HWConfig, TapAndNameStorage.Create_DoubleKWTapAndNameStorage(strN, _HWConfig, 480d, 60d, aryA, 240d, 60d, aryB), PM, 0);
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            List<CustomPreBuiltModel> aryModified = new List<CustomPreBuiltModel>();

            CustomPreBuiltModel m400 = MM("LPH400", aryLPH400_A, aryLPH400_B, PowerMeterTypeEnum.SHARK_100);
            CustomPreBuiltModel m500 = MM("LPH500-NoLouver", aryLPH500_A, aryLPH500_B, PowerMeterTypeEnum.SHARK_100);
            CustomPreBuiltModel m600 = MM("LPH600", aryLPH600_A, aryLPH600_B, PowerMeterTypeEnum.SHARK_100);

            if (SwitchValuesComesFrom == ValueComesFrom.LoadbankOnBoardStorage)
            {
                aryModified.Add(m400);
                aryModified.Add(m500);
                aryModified.Add(m600);
            }
            return aryModified.ToArray();
        }
        /// <summary>Output values of the 480V bank, LPH400</summary>
        static double[] aryLPH400_A = new double[] { 5d, 10, 10, 25, 50, 100, 100, 100 };
        /// <summary>Output values of the 240V bank, LPH400</summary>
        static double[] aryLPH400_B = new double[] { 5d, 10, 10, 25, 50, 100, 100, 100 };
        /// <summary> Output values of the 480V bank, LPH500 </summary>
        static double[] aryLPH500_A = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };
        /// <summary> Output values of the 240V bank, LPH500 </summary>
        static double[] aryLPH500_B = new double[] { 5, 10, 10, 25, 50, 100, 100, 200 };
        /// <summary> Output values of the 480V bank, LPH600 </summary>
        static double[] aryLPH600_A = new double[] { 5, 10, 10, 25, 50, 100, 200, 200 };
        /// <summary> Output values of the 240V bank, LPH600 </summary>
        static double[] aryLPH600_B = new double[] { 5, 10, 10, 25, 50, 100, 200, 200 };
    }


    /// <summary>
    /// Universal Load Banks - ULB-R1250H - hardcoded switch values for 480V/60Hz and 240V/60Hz
    /// </summary>
    public class ULBR1250HConfig : aHardwareConfig
    {
        static System.Data.DataTable dtMaster = null;
        static ULBR1250HConfig()
        {
            dtMaster = CreateEmptySwitchTable("ULBR1250HConfig");

            double[] aryResistiveSwitches = new double[] { 5d, 10d, 10d, 25d, 50d, 50d, 100d, 200d, 200d, 200d, 400 };
            SetTableResistiveSwitchesViaKW(dtMaster, SupportedPwrs.Tag_480V_60Hz, 480, 60, aryResistiveSwitches);
            //reuse the array, switches not used at 240V are marked NaN
            aryResistiveSwitches[5] = double.NaN;
            aryResistiveSwitches[10] = double.NaN;
            SetTableResistiveSwitchesViaKW(dtMaster, SupportedPwrs.Tag_240V_60Hz, 240, 60, aryResistiveSwitches);
        }
        public ULBR1250HConfig() : base()
        {
            _name = "ULB-R1250H";
            _HWConfig = SupportedHWConfigs.ULBR1250H;
            _Manufacturer = SupportedLoadbankManufacturers.UniversalLoadbanks;

            SetAlarmsEnabled(SoftAlarmBitMask.OverTemp | SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.BlowerMotorSafetyRelay);

            SwitchValuesComesFrom = ValueComesFrom.Hardcoded;
            TapPositionComesFrom = ValueComesFrom.IOValues;

            SetDataTable(dtMaster);
            ComputeTapPositionCapacities();
        }
        public override CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            List<CustomPreBuiltModel> aryModified = new List<CustomPreBuiltModel>();

            double[] aryResistiveSwitches = new double[] { 25, 25, 50, 100, 200, 200, 200, 200, 250, 250, 250, 250, 250, 250, 250, 250 };

            return aryModified.ToArray();
        }
    }
}
