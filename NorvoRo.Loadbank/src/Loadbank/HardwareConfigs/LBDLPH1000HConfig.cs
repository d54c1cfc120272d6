/*
 * Describes one loadbank model whose switch table is built once, in the static constructor, from
 * eleven kW load steps on tap 0 at 480 V and 60 Hz. Each instance copies that shared table, sets
 * its name, type, maker and enabled soft alarms, and then adds tap 0's computed capacity to
 * ptCapacites.
 */
using System.Data;

namespace NorvoRo.Loadbank.HardwareConfigs
{
    public class LBDLPH1000HConfig : aHardwareConfig
    {
        static DataTable dtMaster = null;

        static LBDLPH1000HConfig()
        {
            dtMaster = aHardwareConfig.CreateEmptySwitchTable("LBDLPH1000HConfig");
            // [] v/h 480/60 R= 96    Load Steps [kW] 5, 10, 10, 25, 50, 50, 100, 125, 125, 250, 250
            aHardwareConfig.SetTableResistiveSwitchesViaKW(dtMaster, 0, 480, 60, new double[] { 5,  10,  10,  25,  50,  50, 100, 125, 125, 250, 250 } );
        }

        public override TapAndNameStorage tnsDefaultType => new SingleTapAndNameStorage("");


        /// <summary>
        /// Create an instance of an LP1000H
        /// </summary>
        public LBDLPH1000HConfig() : base()
        {
            // Name and fundamental type
            _name = "LP1000H";
            _HWConfig = SupportedHWConfigs.LBDLP1000H;
            _Manufacturer = SupportedLoadbankManufacturers.LoadBanksDirect;
            SetAlarmsEnabled(SoftAlarmBitMask.MotorOverload | SoftAlarmBitMask.VoltageFault | SoftAlarmBitMask.AirFlow | SoftAlarmBitMask.MeterComm | SoftAlarmBitMask.GeneralFault);
            TapPositionComesFrom = ValueComesFrom.NotAvailable;
            SwitchValuesComesFrom = ValueComesFrom.Hardcoded;

            // Deep copy of tx table.
            DataTable dt = dtMaster.Copy();
            // Copy() duplicates both schema and rows, so changing one instance's table leaves
            // dtMaster and every other instance untouched.
            this.SetDataTable(dt);

            ptCapacites.Add(GetComputedTapPositionCapacity(0));
        }
    }
}
