/*
 * Describes load bank hardware models as a flat switch table, where each row holds the power
 * triangle of one switch at one tap position, and provides the static catalogue and feature gating
 * used to choose a model. When the type loads, the static constructor creates one instance of
 * every concrete subclass found by reflection, caches those instances, and fills a map from model
 * to feature key. Model lookups then create a fresh instance of the matching cached type, so a
 * caller can change its switch table without touching the cache. CanUseThisFeature decides from
 * board revision and firmware version whether a feature key applies, and GetAllowedLoadbankModels
 * filters models through that map. Instance methods total each tap's capacity, derate to a
 * voltage, turn a power request into a switch bit mask and turn a mask back into power, all by
 * reading the switch table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Capacity, the tap table, switch selection and mask decoding all read arySwitches, so it must
    /// be filled through SetTaps or the protected SetTable helpers before those are called. Name,
    /// model and manufacturer come from SetMyBasic; until then they stay at the Unprogrammed and
    /// Unknown defaults below.
    /// </summary>
    public abstract class aHardwareConfig
    {
        
        /// <summary>
        /// Flat switch table holding rows for every tap together. A (TapPosition, SwitchIndex) pair
        /// appears at most once when rows are written through
        /// SetSwitchArrayIndividualSwitchPowerValues, because it updates a matching row instead of
        /// adding another.
        /// </summary>
        protected List<SwitchTableRow> arySwitches = new List<SwitchTableRow>();
        /// <summary>
        /// Per-tap totals written by ComputeTapPositionCapacities and emptied by ClearSwitchValues.
        /// The generic-unit comparer reads this list, so it compares nothing until
        /// ComputeTapPositionCapacities has run on both instances.
        /// </summary>
        protected List<PowerTriangle> ptCapacites = new List<PowerTriangle>();

        /// <summary>
        /// One switch at one tap. SetSwitchArrayIndividualSwitchPowerValues copies
        /// PowerTriangle.SystemVolts into TapPositionVoltage, so the two stay in step as long as
        /// rows are written only through that method.
        /// </summary>
        protected class SwitchTableRow
        {
            public int    TapPosition = 0;
            public int    SwitchIndex = 0;
            public double TapPositionVoltage = 0;
            /// <summary>
            /// Stays null until the row is written. The readers GetTapPositionPowerValues and
            /// GetTapPositionExpectedVoltageFreq use members of this field directly, so every
            /// stored row needs a triangle.
            /// </summary>
            public PowerTriangle PowerTriangle = null;
        }

        protected aHardwareConfig() 
        {
            arySwitches = new List<SwitchTableRow>();
        }

        /// <summary>
        /// These stay at their defaults until a subclass calls SetMyBasic. The catalogue tables and
        /// name lookups read them straight from cached or freshly created instances.
        /// </summary>
        protected string                    _name = "Unprogrammed";
        protected SupportedHWConfigs        _HWConfig = SupportedHWConfigs.Unprogrammed;
        protected SupportedLoadbankManufacturers _Manufacturer = SupportedLoadbankManufacturers.Unknown;
        /// <summary>
        /// Written only by SetAlarmsEnabled, which ORs in the meter-communication and
        /// controller-fault bits on top of the bits it is given.
        /// </summary>
        protected uint                      _AlarmsEnabledMask = 0;

        /// <summary>
        /// Per-model source of each kind of value. Subclasses change these through the protected
        /// setters on the public properties below, or through ClobberCommon for the first three.
        /// </summary>
        private ValueComesFrom _RemoteModeComesFrom = ValueComesFrom.IOValues;
        private ValueComesFrom _FansComesFrom = ValueComesFrom.IOValues;
        private ValueComesFrom _TapPositionComesFrom = ValueComesFrom.IOValues;
        private ValueComesFrom _SwitchValuesComesFrom = ValueComesFrom.Hardcoded;
        private ValueComesFrom _OperatingVoltageComesFrom = ValueComesFrom.Hardcoded;
        private ValueComesFrom _FaultClearComesFrom = ValueComesFrom.NotAvailable;
        private ValueComesFrom _MasterContactorControlComesFrom = ValueComesFrom.NotAvailable;
        private ValueComesFrom _LouverControlComesFrom = ValueComesFrom.NotAvailable;

        /// <summary>
        /// GetPreBuiltModelByName sets FLAG_PayAttentionToAlarmConfig on a model it builds itself
        /// only when this property equals LoadbankConfig.
        /// </summary>
        public ValueComesFrom AlarmConfigComesFrom { get; set; } = ValueComesFrom.Hardcoded;

        /// <summary>
        /// Keys tested by CanUseThisFeature. BuildRules maps many SupportedHWConfigs values onto
        /// the model-named members so that GetAllowedLoadbankModels can filter models. Every member
        /// has an explicit number, so inserting one does not renumber the rest.
        /// </summary>
        public  enum FeatureEnum
        {
            RelayCounts = 0,
            RTC = 1,
            MeterLogs = 2,
            BootloaderVersion = 3,
            ModbusUARTConfig = 4,
            CANBusPortConfig = 5, 
            PeriphSensorConfig = 6, 
            LPH100 = 7,
            LPH400 = 8,
            XS665 = 9,
            LPH500 = 10,
            CR922A_CR3750 = 11,
            CR922B_CR922H = 12,

            ArbitraryStorage = 13,
            LBD1 = 14,

            Paging = 15,
            LBD2 = 16,

            LBD3 = 17,
            UDPSearch = 18,
            TemperatureSetup = 19,

            ULB1 = 20,
            ULB2 = 21,

            ULB3 = 22,
            DPS1_Velterex = 23,
            Velterex2755 = 24,

            DPS1_JalroRel = 25,
            LoadTec1 = 26,
            LBDLP300H = 27,
            VelterexLiquidCooled = 28,
            ECU_LBD100 = 29,
            VelterexLiquidCooledUK = 30,
            Velterex2800 = 31,
            VelterexDC = 32,
            VelterexPatternGenerics = 33,
            VelterexMV_9700 = 34,
            AdvancedDownloadLogs = 35,
            DiagnosticsMode = 36,
            isEmulator = 37,
            EmulatorConfig = 38,
            EmulatorFanPower = 39,
            LoadTecConversion = 40,
        }
        /// <summary>
        /// Flags values. Having both bits set gives 3, which has no named member, so ToString shows
        /// it as the combination "OpenOn, CloseOn".
        /// </summary>
        [Flags]
        public enum LouverBitState
        {
            BothOff = 0,
            OpenOn  = 1,
            CloseOn = 2,
        }

        /// <summary>
        /// Items passed to GetExtendedOutputsMaskForFeature and GetExtendedInputsMaskForFeature.
        /// Their base versions return 0 for every item.
        /// </summary>
        public enum ModelSpecificActionEnum
        {
            MasterContactor,
            LouversClosed,
            LouversOpened,
            OhmMeter_VoltSenseEnabled,
            OhmMeter_Voltage_Detected,
        }

        /// <summary>
        /// This is the single value related to a threshold that shouldn't be exceeded.
        /// The value stored here is a percentage. For: 10%, it has a value of 10.
        /// </summary>
        public static ushort             ui16OverVoltPercent { get { return 9; } }

        /// <summary>
        /// This is the single value related to a threshold that shouldn't be exceeded.
        /// The value stored here is a percentage. For: 10%, it has a value of 10.
        /// </summary>
        public static ushort             ui16OverPowerPercent { get { return 18; } }

        /// <summary>
        /// Cap, in kW, on a tap's total real power. A value of 0 means no cap in both
        /// GetComputedTapPositionCapacity and WhatCapacityCanIMake.
        /// </summary>
        public ushort KWLimit           { get; protected set; } = 0;
        /// <summary>
        /// Both start from the static 9 and 18 percent values. The protected setters let a subclass
        /// change them for its own model.
        /// </summary>
        public ushort OverVoltagePercent { get; protected set; } = ui16OverVoltPercent;
        public ushort OverPowerPercent  { get; protected set; } = ui16OverPowerPercent;

        /// <summary>
        /// Most models use a Voltage and Frequency. XS665 goes a step further, by having Operating Voltage and Operating Frequency.
        /// 
        /// RX57 allows user to sweep the voltage ranges, but the processor does not allow for Frequency changes. 
        /// 1200D has hardware sense lines, and the processor has code to passively set altering tap positions if neccessary.
        /// 
        /// Models that don't use Operating Voltage / Frequency may take advantage of hardware Sense lines.
        /// </summary>
        /// <param name="iModel"></param>
        /// <returns></returns>
        public static bool ModelUsesOperatingVoltage(int iModel)
        {
            // Returns true only when iModel equals 24. Every other value, negatives included,
            // gives false.
            bool    retval = false;

            if(iModel == 24) retval = true;
            return retval;
        }

        public static bool ModelIsALiquidCoolThatShouldHaveGauges(int iModel)
        {
            // Compares the raw index with the two liquid-cooled values cast to int, so any index
            // outside the enum simply gives false.
            return (iModel == (int)SupportedHWConfigs.VelterexLiquidCooled || iModel == (int)SupportedHWConfigs.VelterexLiquidCooledUK);
        }

        public static bool ModelHasASensorConfig(SupportedHWConfigs SH)
        {
            // Typed counterpart of the check above: true only for the two liquid-cooled configs.
            return (SH == SupportedHWConfigs.VelterexLiquidCooled || SH == SupportedHWConfigs.VelterexLiquidCooledUK);
        }

        /// <summary>
        /// This method tells us if the featured is deemed available to the currently selected load bank.
        /// </summary>
        /// <param name="lmd"></param>
        /// <param name="WhatFeature"></param>
        /// <returns></returns>
        public static bool CanUseThisFeature(LoadbankModelData lmd, FeatureEnum WhatFeature)
        {
            // Starts false. Each case sets true only after its revision and version checks pass,
            // and a feature value with no case leaves the switch still false.
            bool    retval = false;
            RxVersion   rv = lmd.oVersion;

            BoardRevision   br = lmd?.TheBoardGeneration ?? BoardRevision.GEN1;
            SupportedHWConfigs  shwc = (SupportedHWConfigs)(lmd?.iModel ?? -1);
            // vrv and rv.Version hold the same Version, and the cases below use either form.
            // Version comparison goes major, minor, build, revision, and a missing component
            // counts as -1. So 1.1.12 sorts above 1.1.9, and 3.0.1 sorts below 3.0.1.1.
            Version vrv = rv.Version;

            // Most model cases share one shape. GEN5 and GEN7 use the RT1024 thresholds, EMU uses
            // the emulator thresholds, GEN6 and often GEN1 give false, and every other revision
            // uses the real-board thresholds.
            switch (WhatFeature)
            {
                // True for every revision except GEN1 and GEN6, with no version check.
                case FeatureEnum.RelayCounts:
                    if (br == BoardRevision.GEN1) { }
                    else if (br == BoardRevision.GEN6) { }
                    else
                    {
                        retval = true;
                    }
                    break;
                // Depends only on the board revision: true for GEN3, GEN5 and GEN7.
                case FeatureEnum.RTC:
                    if (br == BoardRevision.GEN3 || br == BoardRevision.GEN5 || br == BoardRevision.GEN7)
                        retval = true;
                    break;
                case FeatureEnum.MeterLogs:
                    // Only GEN3 and above have meter logs
                    if (br == BoardRevision.GEN3) { retval = true; }
                    else if (br == BoardRevision.GEN5) { retval = true; }
                    else if (br == BoardRevision.GEN7) { retval = true; }
                    else if (br == BoardRevision.GEN6) { retval = true; }
                    else if (br == BoardRevision.EMU) { retval = true; }
                    break;
                case FeatureEnum.isEmulator:
                    if (br == BoardRevision.EMU)
                        retval = true;
                    break;
                // Example: GEN5 at 2.0.0 gives false and at 2.0.1 gives true. EMU needs 3.0.1.1. A
                // revision that reaches the last branch, such as GEN2, needs 1.0.1.
                case FeatureEnum.LPH100:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEMU_Adds_Original)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Original)
                            retval = true;
                    }
                    break;
                // Uses exactly the same revision and version rules as LPH100.
                case FeatureEnum.LPH400:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEMU_Adds_Original)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Original)
                            retval = true;
                    }
                    break;
                // Uses exactly the same revision and version rules as LPH100.
                case FeatureEnum.XS665:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEMU_Adds_Original)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Original)
                            retval = true;
                    }
                    break;
                // Any revision other than EMU and GEN6 gets this feature with no version check.
                // EMU needs 3.0.1.2.
                case FeatureEnum.LPH500:
                    if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LPH500)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else
                        retval = true;
                    break;
                // GEN1 and GEN2 fall through with false. Unlike most cases, GEN3 is tested by name
                // here, and any revision not listed reaches the final false.
                case FeatureEnum.CR922A_CR3750:
                    if (br == BoardRevision.GEN1 || br == BoardRevision.GEN2) { }
                    else if(br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_CR922A_CR3750)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN3)
                    {
                        if (vrv >= vRealBoard_Adds_CR922A_CR3750)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else
                        retval = false;
                    break;
                case FeatureEnum.CR922B_CR922H:
                    if (br == BoardRevision.GEN1 || br == BoardRevision.GEN2) { }
                    else if(br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_CR922B_CR922H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN3)
                    {
                        if (rv.Version >= vRealBoard_Adds_CR922B_CR922H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else
                        retval = false;
                    break;
                // GEN1 and GEN6 give false. The remaining revisions compare against
                // vRealBoard_Adds_LBD, which is the 1.1.1 arbitrary-storage version.
                case FeatureEnum.LBD1:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if(br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_LBD)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (vrv >= vRealBoard_Adds_LBD)
                            retval = true;
                    }
                    break;
                // Every branch compares against a FeatureDoesntExist threshold (991, 992 or 993 as
                // the major number), so the result is true only when the reported version is at
                // least that high.
                case FeatureEnum.LBD2:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_FeatureDoesntExist)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_FeatureDoesntExist)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_FeatureDoesntExist)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            retval = true;
                    }
                    break;
                // EMU needs 3.0.2.1. Real boards other than GEN1 and GEN6 need 1.1.6.
                case FeatureEnum.LBD3:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_LBD3)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_LBD3)
                            retval = true;
                    }
                    break;
                // EMU needs 3.0.2.7. Real boards other than GEN1 and GEN6 need 1.1.9.
                case FeatureEnum.ULB1:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_ULB)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_ULB)
                            retval = true;
                    }
                    break;
                // Like LBD2, this feature is gated entirely on FeatureDoesntExist thresholds.
                case FeatureEnum.ULB2:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_FeatureDoesntExist)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_FeatureDoesntExist)
                            retval = true;
                    }
                    else if(br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_FeatureDoesntExist)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            retval = true;
                    }
                    break;
                case FeatureEnum.ULB3:
                    if (br == BoardRevision.GEN5)
                    {
                        if (rv.Version >= vRealRT1024_Adds_ULB3)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (vrv >= vRealRT1024_Adds_ULB3)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_ULB3)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_ULB3)
                            retval = true;
                    }
                    break;
                case FeatureEnum.DPS1_Velterex:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_DPS1)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_DPS1)
                            retval = true;
                    }
                    break;
                case FeatureEnum.Velterex2755:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_Velterex2755)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Velterex2755)
                            retval = true;
                    }
                    break;
                // Example: GEN7 at 2.0.2 gives false because the threshold is 2.0.3. A GEN3 board
                // at 1.1.16 gives true.
                case FeatureEnum.DPS1_JalroRel:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_DPS1_Jalrorel)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_DPS1_Jalrorel)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_DPS1_Jalrorel)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_DPS1_Jalrorel)
                            retval = true;
                    }
                    break;
                case FeatureEnum.LBDLP300H:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_LBDLP300H)
                            retval = true;
                    }
                    break;
                // RT1024 boards need 2.0.3 and EMU needs 3.0.2.14. The remaining real-board branch
                // compares against vRealBoard_FeatureDoesntExist, so those boards get true only at
                // version 991.0.0 or above.
                case FeatureEnum.VelterexLiquidCooled:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_LiquidCooled)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_LiquidCooled)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LiquidCooled)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            retval = true;
                    }
                    break;
                // RT1024 boards need 2.0.8 and EMU needs 3.0.2.14. The remaining real boards are
                // gated on vRealBoard_FeatureDoesntExist.
                case FeatureEnum.VelterexLiquidCooledUK:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            retval = true;
                    }
                    break;
                // Reuses the liquid-cooled UK thresholds for GEN5, GEN7 and EMU. Only the final
                // real-board branch has its own threshold, vRealBoard_Adds_Velterex2800 (1.1.20).
                case FeatureEnum.Velterex2800:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LiquidCooledUK)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Velterex2800)
                            retval = true;
                    }
                    break;
                case FeatureEnum.VelterexDC:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_Velterex4830DC)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_Velterex4830DC)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_Velterex4830DC)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Velterex4830DC)
                            retval = true;
                    }
                    break;
                case FeatureEnum.VelterexPatternGenerics:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_VelterexPatternGenerics)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_VelterexPatternGenerics)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_VelterexPatternGenerics)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_VelterexPatternGenerics)
                            retval = true;
                    }
                    break;
                // The RT1024 and real-board thresholds are aliases of the FeatureDoesntExist
                // versions. EMU's threshold is the pattern-generics version, 3.0.3.2.
                case FeatureEnum.VelterexMV_9700:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_VelterexMV_9700)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_VelterexMV_9700)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_VelterexMV_9700)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_VelterexMV_9700)
                            retval = true;
                    }
                    break;
                // GEN6 gives true from 4.0.0. EMU is gated on vEmu_FeatureDoesntExist, and every
                // other revision gives false.
                case FeatureEnum.LoadTec1:
                    if(br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else if(br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_FeatureDoesntExist)
                            retval = true;
                    }
                    else
                        retval = false;
                    break;
                // GEN6 needs 4.0.1 and EMU is gated on vEmu_FeatureDoesntExist. No other revision
                // can get this feature.
                case FeatureEnum.ECU_LBD100:
                    if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_Adds_ECULBD100)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_FeatureDoesntExist)
                            retval = true;
                    }
                    else
                        retval = false;
                    break;
                case FeatureEnum.ArbitraryStorage:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_ArbitraryStorage)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_ArbitraryStorage)
                            retval = true;
                    }
                    break;
                // GEN1 is not excluded in this case, so a GEN1 board reaches the last branch and
                // gets paging from 1.1.5. GEN6 needs 4.0.0.
                case FeatureEnum.Paging:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_Paging)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_Paging)
                            retval = true;
                    }
                    break;
                case FeatureEnum.UDPSearch:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_UDPSearch)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_UDPSearch)
                            retval = true;
                    }
                    break;
                case FeatureEnum.TemperatureSetup:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_TemperatureSetup)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_TemperatureSetup)
                            retval = true;
                    }
                    break;
                case FeatureEnum.AdvancedDownloadLogs:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_AdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            retval = true;
                    }
                    break;
                // Same thresholds as AdvancedDownloadLogs, except that any remaining revision,
                // including GEN1, is checked against vRealBoard_Adds_DiagMode (1.1.14).
                case FeatureEnum.DiagnosticsMode:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsUpToAdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_AdvDownDiag)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_DiagMode)
                            retval = true;
                    }
                    break;
                // Depends only on the board revision: true for GEN5, GEN6 and GEN7, with no
                // version check.
                case FeatureEnum.BootloaderVersion:
                    if (br == BoardRevision.GEN5 || br == BoardRevision.GEN6 || br == BoardRevision.GEN7)
                        retval = true;
                    break;
                // Reuses the LBDLP300H thresholds for every revision except GEN6, which needs
                // 4.0.0.
                case FeatureEnum.ModbusUARTConfig:
                    if (br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LBDLP300H)
                            retval = true;
                    }
                    else if (br == BoardRevision.GEN6)
                    {
                        if (rv.Version >= vRealGatewayRT1024_First)
                            retval = true;
                    }
                    else
                    {
                        if (rv.Version >= vRealBoard_Adds_LBDLP300H)
                            retval = true;
                    }
                    break;
                case FeatureEnum.CANBusPortConfig:
                    if (br == BoardRevision.GEN6) { }
                    break;
                // The GEN6 and GEN1 branches write retval, but the assignment after the if chain
                // replaces it. The result therefore equals hasSensorFeature, which stays false on
                // those two revisions.
                case FeatureEnum.PeriphSensorConfig:
                    bool hasFlowSwitch = true;
                    bool hasSensorFeature = false;
                    if(br == BoardRevision.GEN5)
                    {
                        if (vrv >= vRealRT1024_AddsPeriphSensorConfig)
                            hasSensorFeature = true;
                    }
                    else if (br == BoardRevision.GEN7)
                    {
                        if (rv.Version >= vRealRT1024_AddsPeriphSensorConfig)
                            hasSensorFeature = true;
                    }
                    else if (br == BoardRevision.EMU)
                    {
                        if (rv.Version >= vEmu_Adds_LiquidCooled)
                            hasSensorFeature = true;
                    }
                    else if (br == BoardRevision.GEN6)
                        retval = false;
                    else if (br == BoardRevision.GEN1)
                        retval = false;
                    else
                    {
                        if (rv.Version >= vRealBoard_FeatureDoesntExist)
                            hasSensorFeature = true;
                    }
                    // hasFlowSwitch is true at this point, so this evaluates to hasSensorFeature.
                    // For example, GEN5 at 2.0.3 gives true.
                    retval = (hasSensorFeature && hasFlowSwitch);
                    break;
                case FeatureEnum.LoadTecConversion:
                    if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_LoadTecModbus)
                            retval = true;
                    }
                    break;
                case FeatureEnum.EmulatorConfig:
                    if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_EmulatorConfig)
                            retval = true;
                    }
                    break;
                case FeatureEnum.EmulatorFanPower:
                    if (br == BoardRevision.EMU)
                    {
                        if (vrv >= vEmu_Adds_FanPower)
                            retval = true;
                    }
                    break;
            }
            return retval;
        }
        #region Board Revisions Features
        /// <summary>
        /// Version 1.0.1 is the original version. Everything before this is null or purely a number. 
        /// If there is correspondence with 1200D during any conversation, then the match may have been attemped. 
        /// If there is no 1200D matching the appropriate version, then it is reasonably unmatched / unsupported. 
        /// </summary>
        public static Version   vRealBoard_Adds_Original                { get { return new Version("1.0.1"); } }
        /// <summary>
        /// Each getter builds a new Version on every call. Callers only compare the values, so the
        /// new objects have no effect on results.
        /// </summary>
        public static Version   vRealBoard_Adds_LPH500                  { get { return new Version("1.0.4"); } }
        public static Version   vRealBoard_Adds_CR922A_CR3750           { get { return new Version("1.1.0"); } }
        public static Version   vRealBoard_Adds_ArbitraryStorage        { get { return new Version("1.1.1"); } }
        /// <summary>
        /// Alias of the arbitrary-storage version, so LBD1 and arbitrary storage turn on together
        /// at 1.1.1 on real boards.
        /// </summary>
        public static Version   vRealBoard_Adds_LBD                     { get { return vRealBoard_Adds_ArbitraryStorage; } }
        public static Version   vRealBoard_Adds_CR922B_CR922H           { get { return new Version("1.1.2"); } }
        public static Version   vRealBoard_Adds_Paging                  { get { return new Version("1.1.5"); } }
        public static Version   vRealBoard_Adds_LBD2                    { get { return new Version("1.1.6"); } }
        public static Version   vRealBoard_Adds_LBD3                    { get { return new Version("1.1.6"); } }
        public static Version   vRealBoard_Adds_UDPSearch               { get { return new Version("1.1.8"); } }
        public static Version   vRealBoard_Adds_TemperatureSetup        { get { return new Version("1.1.9"); } }
        public static Version   vRealBoard_Adds_ULB                     { get { return new Version("1.1.9"); } }
        public static Version   vRealBoard_Adds_ULB2                    { get { return new Version("1.1.12"); } }
        public static Version   vRealBoard_Adds_DPS1                    { get { return new Version("1.1.12"); } }
        public static Version   vRealBoard_Adds_Velterex2755              { get { return new Version("1.1.14"); } }
        public static Version   vRealBoard_Adds_DiagMode                { get { return new Version("1.1.14"); } }
        public static Version   vRealBoard_Adds_ULB3                    { get { return new Version("1.1.15"); } }
        public static Version   vRealBoard_Adds_DPS1_Jalrorel           { get { return new Version("1.1.16"); } }
        public static Version   vRealBoard_Adds_LBDLP300H               { get { return new Version("1.1.16"); } }
        public static Version   __vRealBoard_Adds_LiquidCooled          { get { return new Version("1.1.19"); } }
        public static Version   __vRealBoard_Adds_PeriphSensorConfig    { get { return __vRealBoard_Adds_LiquidCooled; } }
        public static Version   __vRealBoard_Adds_LiquidCooledUK        { get { return new Version("1.1.20"); } }
        public static Version   vRealBoard_Adds_Velterex2800              { get { return new Version("1.1.20"); } }
        public static Version   vRealBoard_Adds_Velterex4830DC            { get { return new Version("1.1.21"); } }
        public static Version   vRealBoard_Adds_VelterexPatternGenerics   { get { return new Version("1.1.23"); } }
        public static Version   vRealBoard_Adds_VelterexMV_9700           { get { return vRealBoard_FeatureDoesntExist; } }
        /// <summary>
        /// Gating on this value keeps a feature off unless a real board reports a major version of
        /// 991 or more.
        /// </summary>
        public static Version   vRealBoard_FeatureDoesntExist           { get { return new Version("991.0.0"); } }
        #endregion
        #region RTOS
        /// <summary>
        /// All flavors of RTOS greater than this version, should utilize Advanced Downloads and Diagnostics Mode
        /// </summary>
        public static Version   vRealRT1024_AddsUpToAdvDownDiag         { get { return new Version("2.0.1"); } }
        /// <summary>
        /// RT1024 thresholds are three-part versions starting at 2.0.1, checked only for GEN5 and
        /// GEN7 boards.
        /// </summary>
        public static Version   vRealRT1024_Adds_ULB3                   { get { return new Version("2.0.2"); } }
        public static Version   vRealRT1024_Adds_DPS1_Jalrorel          { get { return new Version("2.0.3"); } }
        public static Version   vRealRT1024_Adds_LBDLP300H              { get { return new Version("2.0.3"); } }
        public static Version   vRealRT1024_Adds_LiquidCooled           { get { return new Version("2.0.3"); } }
        /// <summary>
        /// Alias, so the peripheral sensor config and liquid-cooled support both need 2.0.3 on
        /// RT1024 boards.
        /// </summary>
        public static Version   vRealRT1024_AddsPeriphSensorConfig      { get { return vRealRT1024_Adds_LiquidCooled; } }
        public static Version   vRealRT1024_Adds_LiquidCooledUK         { get { return new Version("2.0.8"); } }
        public static Version   vRealRT1024_Adds_Velterex4830DC           { get { return new Version("2.0.9"); } }
        public static Version   vRealRT1024_Adds_VelterexPatternGenerics  { get { return new Version("2.0.11"); } }
        public static Version   vRealRT1024_Adds_VelterexMV_9700          { get { return vRealRT1024_FeatureDoesntExist; } }
        /// <summary>
        /// Plays the same role for RT1024 boards as vRealBoard_FeatureDoesntExist does for the
        /// other real boards.
        /// </summary>
        public static Version   vRealRT1024_FeatureDoesntExist          { get { return new Version("992.0.0"); } }
        #endregion
        #region Gateway
        /// <summary>
        /// GATEWAY RT1024 FIRST VERSION
        /// </summary>
        public static Version   vRealGatewayRT1024_First                { get { return new Version("4.0.0"); } }
        /// <summary>
        /// Used only for GEN6 in the ECU_LBD100 case, one build above the first gateway version,
        /// 4.0.0.
        /// </summary>
        public static Version   vRealGatewayRT1024_Adds_ECULBD100       { get { return new Version("4.0.1"); } }
        public static Version   vRealGatewayRT1024_FeatureDoesntExist   { get { return new Version("994.0.0"); } }
        #endregion
        #region Emulator Board Revisions
        public static Version   vEMU_Adds_Original                      { get { return new Version("3.0.1.1"); } }
        public static Version   vEmu_Adds_LPH500                        { get { return new Version("3.0.1.2"); } }
        public static Version   vEmu_Adds_CR922A_CR3750                 { get { return new Version("3.0.1.3"); } }
        public static Version   vEmu_Adds_CR922B_CR922H                 { get { return new Version("3.0.1.5"); } }
        public static Version   vEmu_Adds_EmulatorConfig                { get { return vEmu_Adds_CR922A_CR3750; } }
        public static Version   vEmu_Adds_ArbitraryStorage              { get { return new Version("3.0.1.4"); } }
        public static Version   vEmu_Adds_LBD                           { get { return vEmu_Adds_ArbitraryStorage; } }
        public static Version   vEmu_Adds_Paging                        { get { return new Version("3.0.1.7"); } }
        public static Version   vEmu_Adds_LBD2                          { get { return new Version("3.0.1.7"); } }
        public static Version   vEmu_Adds_LBD3                          { get { return new Version("3.0.2.1"); } }
        public static Version   vEmu_Adds_FanPower                      { get { return new Version("3.0.2.0"); } }
        public static Version   vEmu_Adds_UDPSearch                     { get { return new Version("3.0.2.4"); } }
        public static Version   vEmu_Adds_TemperatureSetup              { get { return new Version("3.0.2.6"); } }
        public static Version   vEmu_Adds_ULB                           { get { return new Version("3.0.2.7"); } }
        public static Version   vEmu_Adds_ULB2                          { get { return new Version("3.0.2.10"); } }
        public static Version   vEmu_Adds_DPS1                          { get { return new Version("3.0.2.10"); } }
        public static Version   vEmu_Adds_Velterex2755                    { get { return new Version("3.0.2.11"); } }
        public static Version   vEmu_Adds_AdvDownDiag                     { get { return vEmu_Adds_Velterex2755; } }
        public static Version   vEmu_Adds_ULB3                          { get { return new Version("3.0.2.12"); } }
        public static Version   vEmu_Adds_LoadTecModbus                 { get { return new Version("3.0.2.12"); } }
        public static Version   vEmu_Adds_DPS1_Jalrorel                 { get { return new Version("3.0.2.12"); } }
        public static Version   vEmu_Adds_LoadTec1                      { get { return vEmu_FeatureDoesntExist; } }
        public static Version   vEmu_Adds_LBDLP300H                     { get { return new Version("3.0.2.13"); } }
        public static Version   vEmu_Adds_LiquidCooled                  { get { return new Version("3.0.2.14"); } }
        public static Version   vEmu_Adds_LiquidCooledUK                { get { return new Version("3.0.2.14"); } }
        public static Version   vEmu_Adds_Velterex4830DC                  { get { return new Version("3.0.2.16"); } }
        public static Version   vEmu_Adds_VelterexPatternGenerics         { get { return new Version("3.0.3.2"); } }
        public static Version   vEmu_Adds_VelterexMV_9700                 { get { return vEmu_Adds_VelterexPatternGenerics; } }
        /// <summary>
        /// Emulator counterpart of the FeatureDoesntExist thresholds. LBD2, ULB2, LoadTec1 and
        /// ECU_LBD100 compare against it directly.
        /// </summary>
        public static Version   vEmu_FeatureDoesntExist                 { get { return new Version("993.0.0.0"); } }
        #endregion
        public uint               AlarmsEnabledMask { get { return _AlarmsEnabledMask; } }
        /// <summary>
        /// True when tap 0, or tap 1 for SupportsVM1, has a computed capacity that
        /// PowerTriangle.SeemsValid accepts. An empty switch table gives an all-zero triangle
        /// there.
        /// </summary>
        public virtual bool       SupportsVM0 { get { return GetComputedTapPositionCapacityBase(0).SeemsValid; } }
        public virtual bool       SupportsVM1 { get { return GetComputedTapPositionCapacityBase(1).SeemsValid; } }
        public SupportedHWConfigs HWConfig    { get { return _HWConfig; } }
        public SupportedLoadbankManufacturers Manufacturer { get { return _Manufacturer; } }
        public string           Name { get { return _name; } set { _name = value; } }

        public ValueComesFrom RemoteModeComesFrom { get { return _RemoteModeComesFrom; } protected set { _RemoteModeComesFrom = value; } }
        /// <summary>
        /// Backed by _FansComesFrom. The public name and the field name differ, but they refer to
        /// the same value.
        /// </summary>
        public ValueComesFrom BlowersComesFrom { get { return _FansComesFrom; } protected set { _FansComesFrom = value; } }
        public ValueComesFrom TapPositionComesFrom { get { return _TapPositionComesFrom; } protected set { _TapPositionComesFrom = value; } }
        public ValueComesFrom SwitchValuesComesFrom { get { return _SwitchValuesComesFrom; } protected set { _SwitchValuesComesFrom = value; } }
        public ValueComesFrom OperatingVoltageComesFrom { get { return _OperatingVoltageComesFrom; } protected set { _OperatingVoltageComesFrom = value; } }
        public ValueComesFrom FaultClearComesFrom { get { return _FaultClearComesFrom; } protected set { _FaultClearComesFrom = value; } }
        public ValueComesFrom MasterContactorControlComesFrom { get { return _MasterContactorControlComesFrom; } protected set { _MasterContactorControlComesFrom = value; } }
        public ValueComesFrom LouverControlComesFrom { get { return _LouverControlComesFrom; } protected set { _LouverControlComesFrom = value; } }
        
        /// <summary>
        /// Fills the model-to-feature map read by GetAllowedLoadbankModels. Dictionary.Add throws
        /// on a repeated key, so each SupportedHWConfigs value may appear only once, while one
        /// feature may serve several models.
        /// </summary>
        private static void BuildRules()
        {
            aryAllRules.Add(SupportedHWConfigs.OhmsMeter, FeatureEnum.isEmulator);
            aryAllRules.Add(SupportedHWConfigs.CalFixture, FeatureEnum.isEmulator);
            aryAllRules.Add(SupportedHWConfigs.CalFixtureExpander, FeatureEnum.isEmulator);
            aryAllRules.Add(SupportedHWConfigs.BriviTiaModbusEmu, FeatureEnum.isEmulator);
            aryAllRules.Add(SupportedHWConfigs.LPH100, FeatureEnum.LPH100);
            aryAllRules.Add(SupportedHWConfigs.LPH400, FeatureEnum.LPH400);
            aryAllRules.Add(SupportedHWConfigs.XS665, FeatureEnum.XS665);
            aryAllRules.Add(SupportedHWConfigs.LPH500, FeatureEnum.LPH500);
            aryAllRules.Add(SupportedHWConfigs.CR922A, FeatureEnum.CR922A_CR3750);
            aryAllRules.Add(SupportedHWConfigs.CR3750, FeatureEnum.CR922A_CR3750);
            aryAllRules.Add(SupportedHWConfigs.LBDPatternDoubleTap, FeatureEnum.LBD1);
            aryAllRules.Add(SupportedHWConfigs.LBDPatternSingleTap, FeatureEnum.LBD1);
            aryAllRules.Add(SupportedHWConfigs.CR922Hybrid, FeatureEnum.CR922B_CR922H);
            aryAllRules.Add(SupportedHWConfigs.CR922B, FeatureEnum.CR922B_CR922H);
            aryAllRules.Add(SupportedHWConfigs.LBDLP1000H, FeatureEnum.LBD2);
            aryAllRules.Add(SupportedHWConfigs.LBDPatternDeltaWyeTap, FeatureEnum.LBD3);
            aryAllRules.Add(SupportedHWConfigs.ULBPatternDoubleTap, FeatureEnum.ULB1);
            aryAllRules.Add(SupportedHWConfigs.ULBPatternSingleTap, FeatureEnum.ULB1);
            aryAllRules.Add(SupportedHWConfigs.DPSPatternSingleTap, FeatureEnum.DPS1_Velterex);
            aryAllRules.Add(SupportedHWConfigs.ULBR1250H, FeatureEnum.ULB2);
            aryAllRules.Add(SupportedHWConfigs.Velterex2755, FeatureEnum.Velterex2755);
            aryAllRules.Add(SupportedHWConfigs.ULBPatternDirect, FeatureEnum.ULB3);
            aryAllRules.Add(SupportedHWConfigs.DPSPattern1M, FeatureEnum.DPS1_JalroRel);
            aryAllRules.Add(SupportedHWConfigs.LBDLP300H, FeatureEnum.LBDLP300H);
            aryAllRules.Add(SupportedHWConfigs.VelterexLiquidCooled, FeatureEnum.VelterexLiquidCooled);
            aryAllRules.Add(SupportedHWConfigs.VelterexLiquidCooledUK, FeatureEnum.VelterexLiquidCooledUK);
            aryAllRules.Add(SupportedHWConfigs.Velterex2805, FeatureEnum.Velterex2800);
            aryAllRules.Add(SupportedHWConfigs.VelterexDCVoltGeneric, FeatureEnum.VelterexDC);
            aryAllRules.Add(SupportedHWConfigs.VelterexPatternSingleTap, FeatureEnum.VelterexPatternGenerics);
            aryAllRules.Add(SupportedHWConfigs.VelterexPatternDoubleTap, FeatureEnum.VelterexPatternGenerics);
            aryAllRules.Add(SupportedHWConfigs.VelterexPatternDeltaWyeTap, FeatureEnum.VelterexPatternGenerics);
            aryAllRules.Add(SupportedHWConfigs.Velterex9700, FeatureEnum.VelterexMV_9700);
            aryAllRules.Add(SupportedHWConfigs.BriviTia1, FeatureEnum.LoadTec1);
            aryAllRules.Add(SupportedHWConfigs.Gateway_ECU_LBD100, FeatureEnum.ECU_LBD100);
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this dictionary
        /// already exists when that body calls BuildRules.
        /// </summary>
        private static Dictionary<SupportedHWConfigs, FeatureEnum> aryAllRules = new Dictionary<SupportedHWConfigs, FeatureEnum>();
        public static DataTable _MaxConfigsDefined;
        /// <summary>
        /// Cache of one instance per concrete subclass, used as type templates by the lookups
        /// below. Methods that need a config to change create a fresh instance rather than using
        /// these.
        /// </summary>
        private static aHardwareConfig[] _ConfigsDefined;
        /// <summary>
        /// Process-wide flags changed through SetOverrideSwitchValues, which then rebuilds the
        /// cached instances.
        /// </summary>
        public static bool MVUnitsCanOverrideSwitchValues = false;
        public static bool LVUnitsCanOverrideSwitchValues = false;

        /// <summary>
        /// _ConfigsDefined is set to an empty array before the scan, so any subclass constructor
        /// that reads it during the scan sees an empty array rather than null. BuildRules runs
        /// after the scan has finished.
        /// </summary>
        static aHardwareConfig()
        {
            _MaxConfigsDefined = null;
            _ConfigsDefined = new aHardwareConfig[]{ };
            _ConfigsDefined = FindAll_aHWConfigs();
            BuildRules();
        }
        /// <summary>
        /// Creates every concrete subclass again and replaces the whole cache. Instances handed out
        /// earlier are not affected.
        /// </summary>
        public static void RefreshDefinedConfigs()
        {
            _ConfigsDefined = FindAll_aHWConfigs();
        }

        /// <summary>
        /// A null argument leaves that flag unchanged. The cache is rebuilt even when both
        /// arguments are null.
        /// </summary>
        public static void SetOverrideSwitchValues(bool? LVUnitsCanOverrideSwitchValues, bool? MVUnitsCanOverrideSwitchValues)
        {
            if (MVUnitsCanOverrideSwitchValues != null)
                aHardwareConfig.MVUnitsCanOverrideSwitchValues = MVUnitsCanOverrideSwitchValues.Value;
            if (LVUnitsCanOverrideSwitchValues != null)
                aHardwareConfig.LVUnitsCanOverrideSwitchValues = LVUnitsCanOverrideSwitchValues.Value;
            RefreshDefinedConfigs();
        }

        /// <summary>
        /// Keeps the first space-separated token, turns every character that is not a digit or
        /// period into a space, and keeps what comes before the first space. For example,
        /// "1.2.3-rc2 proto" gives "1.2.3". A first character that is not a digit gives an empty
        /// string.
        /// </summary>
        private static string __SanitizeVersionString(string strVersion)
        {
            string  retval = "";
            if (!string.IsNullOrEmpty(strVersion))
            {
                string[] aryOfStrings = strVersion.Split(' ');  // Beta Versions have trailing protocol and that protocol has muliple dots.
                string  TruncatedFirstPart = aryOfStrings[0];   // Get the first part of the string:   33.001.001   0.1.2
                for (int ix = 0; ix < TruncatedFirstPart.Length; ix++)
                {
                    char    cTest = TruncatedFirstPart[ix];
                    bool    isDigit = char.IsDigit(cTest);
                    bool    isPeriod = (cTest == '.');
                    if(isDigit == false && isPeriod == false)
                    {
                        // Replacing one char with another keeps the string length the same, so ix
                        // still indexes the same positions. Every later copy of cTest is also
                        // replaced in this one step.
                        TruncatedFirstPart = TruncatedFirstPart.Replace(cTest, ' ');
                    }
                }
                retval = TruncatedFirstPart.Split(' ')[0];  // replaced nonDigits into spaces. TrimPart will be "33.311.01".
            }
            return retval;
        }
        /// <summary>
        /// Parsing is delegated to RxVersion. On failure it logs to the console and returns new
        /// Version(), which is 0.0, so a version that fails to parse fails every threshold check
        /// above.
        /// </summary>
        public static Version ToVersion(string strVersion)
        {
            Version retval = new Version();
            RxVersion fw = new RxVersion(strVersion);
                if (fw.isParsed)
                    retval = fw.Version;
                else
                {
                    Console.WriteLine(DateTime.Now.ToString() + " ::: [" + strVersion + "] failed to parse for ToVersion()");
                }
            return retval;
        }
        /// <summary>
        /// This function determines which HW-Config values are available.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllowedModelsAndSubModels()
        {
            // Catalogue of every model and submodel. The hidden columns carry the model index and
            // the CustomPreBuiltModel object for whoever binds the table.
            DataTable       retval = new DataTable("LBModels");
            retval.Columns.Add("IDX", typeof(int));
            retval.Columns.Add("Manufacturer", typeof(string)).DefaultValue = "";
            retval.Columns.Add("ModelName", typeof(string)).DefaultValue = "";
            retval.Columns.Add("HWConfig", typeof(string));
            retval.Columns.Add("iHWConfig", typeof(int)).ColumnMapping = MappingType.Hidden;
            retval.Columns.Add("CustomPreBuiltModel", typeof(CustomPreBuiltModel)).ColumnMapping = MappingType.Hidden;
            retval.DefaultView.Sort = "IDX, Manufacturer, ModelName";

            DataRow     dr = null;
            Array aryAllHWConfigs = Enum.GetValues(typeof(SupportedHWConfigs));
            foreach (SupportedHWConfigs ie in aryAllHWConfigs)
            {
                int i = (int)ie;
                // Negative enum values are skipped, so they never reach the model lookup.
                if (i < 0)
                    continue;

                // An enum value with no matching subclass gets an Unprogrammed instance, and its
                // row then shows the Unprogrammed config's name and HWConfig.
                aHardwareConfig c = GetAConfigFromModelIndex(i);
                CustomPreBuiltModel[]   theFULLSet = c.GetFullPreBuiltSubModels();
                string            strName = c.Name ?? "";
                TapAndNameStorage       myDefaultTapAndName = c.tnsDefaultType;
                CustomPreBuiltModel     pbmDefault = new CustomPreBuiltModel(c.HWConfig, myDefaultTapAndName, PowerMeterTypeEnum.Default, 0);
                // When the default tap-and-name has a blank model name, the config's Name is
                // copied into it, so the base row's model object carries a usable name.
                if(pbmDefault.ABS.LoadbankModelName == "")
                {
                    Console.WriteLine($"[{ie.ToString()}] model has blank name: '{pbmDefault.ABS.LoadbankModelName}' => ({strName})");
                    pbmDefault.ABS.LoadbankModelName = strName;
                }
                dr = retval.NewRow();
                dr["IDX"] = (int)c.HWConfig;    // i causes problem if we ever move the indexes around
                // The " - " prefix marks the base row, so in the ModelName text it can be told
                // apart from submodel rows of the same config.
                dr["ModelName"] = " - " + strName;
                dr["Manufacturer"] = c._Manufacturer;
                dr["HWConfig"] = c.HWConfig;
                dr["iHWConfig"] = (int)c.HWConfig;
                dr["CustomPreBuiltModel"] = pbmDefault;
                retval.Rows.Add(dr);
                foreach (CustomPreBuiltModel pbm in theFULLSet)
                {
                    string    subModelName = pbm?.ABS?.LoadbankModelName ?? "";
                    // A submodel whose name equals the config's name would repeat the base row, so
                    // it is skipped and logged instead.
                    if (strName != subModelName)
                    {
                        dr = retval.NewRow();
                        dr["IDX"] = (int)c.HWConfig;    // i causes problem if we ever move the indexes around
                        dr["ModelName"] = subModelName;
                        dr["Manufacturer"] = c._Manufacturer;
                        dr["HWConfig"] = c.HWConfig;
                        dr["iHWConfig"] = (int)c.HWConfig;
                        dr["CustomPreBuiltModel"] = pbm;
                        retval.Rows.Add(dr);
                    }
                    else
                    {
                        Console.WriteLine("Skipping '" + strName + "' submodel: '" + subModelName + "'");
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// This function determines which HW-Config values are available.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllowedLoadbankModels(LoadbankModelData lmd, bool FollowRules)
        {
            // Same table shape as the catalogue above. Here the hidden column holds the config's
            // whole submodel array instead of a single model.
            DataTable       retval = new DataTable("HWModels");
            retval.Columns.Add("IDX", typeof(int));
            retval.Columns.Add("Manufacturer", typeof(string)).DefaultValue = "";
            retval.Columns.Add("ModelName", typeof(string)).DefaultValue = "";
            retval.Columns.Add("HWConfig", typeof(SupportedHWConfigs));
            retval.Columns.Add("iHWConfig", typeof(int)).ColumnMapping = MappingType.Hidden;
            retval.Columns.Add("FullPreBuiltSubModels", typeof(CustomPreBuiltModel[])).ColumnMapping = MappingType.Hidden;
            retval.DefaultView.Sort = "IDX, Manufacturer, ModelName";

            DataRow     dr = null;
            bool        CurrentModelIsInSet = false;
            Array aryAllHWConfigs = Enum.GetValues(typeof(SupportedHWConfigs));
            foreach (SupportedHWConfigs ie in aryAllHWConfigs)
            {
                int i = (int)ie;
                if (i < 0)
                    continue;
                bool    Allowed = true;
                // With FollowRules set, a model is dropped only when the rule map has an entry for
                // it and CanUseThisFeature rejects that feature. Models without a rule are always
                // listed. Without FollowRules, lmd is still read below, so it must not be null.
                if(FollowRules)
                {
                    if(aryAllRules.ContainsKey(ie))
                    {
                        FeatureEnum fe = aryAllRules[ie];
                        if (CanUseThisFeature(lmd, fe) == false)
                        {
                            Allowed = false;
                        }
                    }
                }
                if (Allowed)
                {
                    // Tracks whether the currently selected model made it through the filter.
                    if (lmd.iModel == i)
                        CurrentModelIsInSet = true;
                    aHardwareConfig c = GetAConfigFromModelIndex(i);
                    dr = retval.NewRow();
                    dr["IDX"] = (int)c.HWConfig;    // i causes problem if we ever move the indexes around
                    dr["ModelName"] = c.Name;
                    dr["Manufacturer"] = c._Manufacturer;
                    dr["HWConfig"] = c.HWConfig;
                    dr["iHWConfig"] = (int)c.HWConfig;
                    if(retval.Columns.Contains("FullPreBuiltSubModels"))
                        dr["FullPreBuiltSubModels"] = c.GetFullPreBuiltSubModels();
                    retval.Rows.Add(dr);
                }
            }
            // The current model is always added, even when the rules reject it, so the table can
            // still show the present selection. This extra row leaves FullPreBuiltSubModels as
            // DBNull.
            if(CurrentModelIsInSet == false)
            {
                aHardwareConfig c = GetAConfigFromModelIndex(lmd.iModel);
                dr = retval.NewRow();
                dr["IDX"] = (int)c.HWConfig;    // i causes problem if we ever move the indexes around
                dr["ModelName"] = c.Name;
                dr["Manufacturer"] = c._Manufacturer;
                dr["HWConfig"] = c.HWConfig;
                dr["iHWConfig"] = (int)c.HWConfig;
                retval.Rows.Add(dr);
            }
            return retval;
        }

        /// <summary>
        /// This function returns a *SAFE* name for iModel throughout the application.
        /// </summary>
        public static string GetNameFromModel(int iModel)
        {
            // Casts the raw index to the enum without a range check. An index with no matching
            // config gives "Unknown".
            return GetModelNameFromSupportedHWConfigs((SupportedHWConfigs)iModel);
        }

        public static string GetModelNameFromSupportedHWConfigs(SupportedHWConfigs shwc)
        {
            string  retval = "Unknown";
            // Reads the cached instances, with no new instance created. The first match in
            // reflection order wins.
            foreach (aHardwareConfig c in _ConfigsDefined)
            {
                if(c.HWConfig.Equals(shwc))
                {
                    retval = c.Name;
                    break;
                }
            }
            return retval;
        }

        public static aHardwareConfig GetAConfigFromModelIndex(int iModel)
        {
            // Unprogrammed is the fallback when no cached type has this HWConfig.
            aHardwareConfig thisConfig = new NorvoRo.Loadbank.HardwareConfigs.Unprogrammed();
            foreach (aHardwareConfig instance in _ConfigsDefined)
            {
                if (iModel == (int)instance.HWConfig)
                {
                    // Builds a new instance of the matching type through its public parameterless
                    // constructor. The caller gets its own switch table and can change it freely.
                    thisConfig = (aHardwareConfig)Activator.CreateInstance(instance.GetType());
                    break;
                }
            }
            return thisConfig;
        }

        /// <summary>
        /// This function finds the PreBuilt model and returns the data.
        /// 
        /// </summary>
        /// <param name="strPreBuiltModelName">This string is the name of the PreBuild loadbank type</param>
        /// <param name="MF_Limit">If NULL, this function searches all manufacturers, else they are limited to the specific manufacturer.</param>
        /// <param name="HWC_Limit">If NULL, this function searches all Supported HW Configs for a point, else they are limited to the specific HW Config.</param>
        /// <returns></returns>
        public static CustomPreBuiltModel GetPreBuiltModelByName(string strPreBuiltModelName, SupportedLoadbankManufacturers? MF_Limit = null, SupportedHWConfigs? HWC_Limit = null)
        {
            // Returns null when nothing matches, after writing a trace line.
            CustomPreBuiltModel     retval = null;
            // Names are cut to 16 characters before comparing. For example, a 20-character request
            // is matched as its first 16 characters, so a stored submodel name longer than 16 can
            // never equal it.
            if (strPreBuiltModelName.Length > 16)
                strPreBuiltModelName = strPreBuiltModelName.Substring(0, 16);
            foreach (aHardwareConfig instance in _ConfigsDefined)
            {
                // A null limit allows every manufacturer or config. A set limit keeps only
                // instances whose value is equal to it.
                bool    searchPermission_Manufacturer = ((MF_Limit == null) || (MF_Limit != null && MF_Limit.Value == instance._Manufacturer));
                bool    searchPermission_HWConfig = ((HWC_Limit == null) || (HWC_Limit != null && HWC_Limit.Value == instance.HWConfig));
                if (searchPermission_Manufacturer && searchPermission_HWConfig)
                {
                    CustomPreBuiltModel[] searchables = instance.GetFullPreBuiltSubModels();
                    foreach (CustomPreBuiltModel pm in searchables)
                    {
                        string pmName = pm?.ABS?.LoadbankModelName ?? "";
                        if (pmName.Equals(strPreBuiltModelName))
                        {
                            retval = pm;
                            break;
                        }
                    }
                    // Within one instance, a submodel with the requested name wins over the
                    // instance's own Name. The fallback builds a model from the default
                    // tap-and-name and the prebuilt sensor config.
                    if (retval == null)
                    {
                        if (instance.Name.Equals(strPreBuiltModelName))
                        {
                            bool PaysAttention = (instance.AlarmConfigComesFrom == ValueComesFrom.LoadbankConfig);
                            retval = new CustomPreBuiltModel { Model = instance.HWConfig, FLAG_PayAttentionToAlarmConfig = PaysAttention, 
                                                                ABS = instance.tnsDefaultType, 
                                                                FullOnSensorConfig = abaseSensorStruct.GetPreBuiltSensorConfig(instance.HWConfig, strPreBuiltModelName) };
                        }
                    }
                }
                // Stops at the first instance that produced a match, in reflection order.
                if (retval != null)
                    break;
            }
            if (retval == null)
            {
                Trace.WriteLine(DateTime.Now.ToString() + " ::: GetPreBuiltModelByName(" + strPreBuiltModelName + ") was not found!!");
            }
            return retval;
        }

        /// <summary>
        /// NOTE : This is so that we can preset variables prior to our loadbank initialization.
        /// </summary>
        public static void ForceStaticConstructor()
        {

        }

        /// <summary>
        /// Merges one tap into the voltage table, keyed by voltage and frequency. Zero-volt taps
        /// are dropped unless IncludeZeroVolts is set.
        /// </summary>
        private static void InsertSupportedTypes(DataTable retval, bool IncludeZeroVolts, string strLoadbankName, double TapPositionVoltage, double TapPositionFrequency)
        {
            string  StartMarker = "[";
            string  EndMarker = "]";
            if (TapPositionVoltage.Equals(0.0) && IncludeZeroVolts == false) { }
            else
            {
                // For example, 480 V at 60 Hz gives the filter "Voltage=480 AND Frequency=60".
                // When no row matches, a new row shows "480V @ 60Hz".
                string strFilter = string.Format("Voltage={0} AND Frequency={1}", TapPositionVoltage, TapPositionFrequency);
                DataRow[] found = retval.Select(strFilter);
                if (found.Length == 1)
                {
                    string strTypes = found[0]["Supported Types"]?.ToString() ?? "";
                    // The duplicate check is a substring test on the whole text, so a name already
                    // present anywhere in the list is not appended again.
                    if (strTypes.Contains(strLoadbankName) == false)
                    {
                        DataRow drFound = found[0];
                        drFound["Supported Types"] = drFound["Supported Types"]?.ToString() + ", " + StartMarker + strLoadbankName + EndMarker;
                    }
                }
                else
                {
                    // Reached when no row matches, and also when more than one matches. Either way
                    // a new row is added.
                    DataRow dr = retval.NewRow();
                    retval.Rows.Add(dr);
                    dr["Voltage"] = TapPositionVoltage;
                    dr["Frequency"] = TapPositionFrequency;
                    dr["VoltMode"] = string.Format("{0:N0}V @ {1:N0}Hz", TapPositionVoltage, TapPositionFrequency);
                    dr["Supported Types"] = StartMarker + strLoadbankName + EndMarker;
                }
            }
        }

        /// <summary>
        /// Each distinct voltage and frequency becomes one row listing the model and submodel names
        /// that support it. A null AllowedSpecialTypes means use every cached config plus their
        /// submodels. Otherwise only the given configs' tap tables are used.
        /// </summary>
        public static DataTable __GetListOfTapPositionVoltages(bool IncludeZeroVolts, string StartMarker = "[", string EndMarker = "]", List<aHardwareConfig> AllowedSpecialTypes = null)
        {
            DataTable retval = new DataTable("");
            retval.Columns.Add("Voltage", typeof(double)).ColumnMapping = MappingType.Hidden;
            retval.Columns.Add("Frequency", typeof(double)).ColumnMapping = MappingType.Hidden;
            retval.Columns.Add("VoltMode");
            retval.Columns.Add("Supported Types");
            // Any exception is swallowed, and the rows added up to that point are returned.
            try
            {
                List<aHardwareConfig> configs = new List<aHardwareConfig>();
                if (AllowedSpecialTypes == null)
                    configs.AddRange(_ConfigsDefined);
                else
                    configs.AddRange(AllowedSpecialTypes);
                foreach (aHardwareConfig c in configs)
                {
                    // Every tap table starts with a 0 V, 0 Hz placeholder row, which adds a 0 V
                    // line only when IncludeZeroVolts is set.
                    DataTable dtTaps = c.GetTapPositionTable();
                    foreach (DataRow dr in dtTaps.Rows)
                    {
                        double tapVolts = (double)dr["TapPositionVoltage"];
                        double tapFreq = (double)dr["Frequency"];
                        InsertSupportedTypes(retval, IncludeZeroVolts, c.Name, tapVolts, tapFreq);
                    }
                    CustomPreBuiltModel[] subModels = c.GetFullPreBuiltSubModels();
                    // Submodel taps are merged only for the full catalogue, never for a
                    // caller-supplied list.
                    if (AllowedSpecialTypes == null)
                    {
                        foreach (CustomPreBuiltModel pbm in subModels)
                        {
                            string subModelName = pbm.ABS.LoadbankModelName;
                            List<TapDefinitionDouble> taps = pbm.ABS.TheTaps;
                            foreach (TapDefinitionDouble tap in taps)
                            {
                                InsertSupportedTypes(retval, IncludeZeroVolts, subModelName, tap.dVoltage, tap.dFrequency);
                            }
                        }
                    }
                }
                // Only the default view is sorted. The Rows collection keeps insertion order.
                retval.DefaultView.Sort = "Voltage asc";
            }
            catch (Exception)
            {
            }
            return retval;
        }

        /// <summary>
        /// Text report of each tap's per-switch kW and resistance for every model. It uses freshly
        /// created instances, so the cached ones are untouched.
        /// </summary>
        public static string GetAllLoadbankResValues()
        {
            StringBuilder SB = new StringBuilder("");
            SB.AppendFormat("Date: {0}", DateTime.Now).AppendLine().AppendLine();
            aHardwareConfig[] allConfigs = FindAll_aHWConfigs();
            foreach (aHardwareConfig c in allConfigs)
            {
                // Configs with hardcoded switch values are reported from their own table. The
                // others are reported once per submodel after loading that submodel's taps.
                if (c.SwitchValuesComesFrom == ValueComesFrom.Hardcoded)
                {
                    int iTap = 0;
                    PowerTriangle[] pts = c.GetTapPositionPowerValuesBase(iTap);
                    if (pts.Length != 0)
                    {
                        SB.AppendLine(c.Name);
                        // Walks taps 0, 1, 2 and so on until a tap returns no switches.
                        while (pts.Length != 0)
                        {
                            SB.AppendFormat("\t{0:#.0##} Volt @ {1:0.0#} Hz", pts[0].SystemVolts, pts[0].Frequency);
                            SB.AppendLine();
                            SB.Append("\t\tkW ");
                            foreach (PowerTriangle pt in pts)
                                SB.AppendFormat("\t[{0}] ", pt.KW.ToString("0.000"));
                            SB.AppendLine();
                            SB.Append("\t\tRes");
                            foreach (PowerTriangle pt in pts)
                                SB.AppendFormat("\t[{0}] ", pt.RForPP.ToString("0.000"));
                            SB.AppendLine();
                            iTap++;
                            pts = c.GetTapPositionPowerValuesBase(iTap);
                        }
                        SB.AppendLine();
                    }
                }
                else
                {
                    CustomPreBuiltModel[] subModels = c.GetFullPreBuiltSubModels();
                    foreach (CustomPreBuiltModel pbm in subModels)
                    {
                        // The switch table is cleared first because SetTaps only updates or adds
                        // rows. Without clearing, switches or taps left over from a larger
                        // previous submodel would appear in this submodel's report.
                        c.ClearSwitchValues();
                        c.SetTaps(pbm.ABS.TheTaps.ToArray());
                        int iTap = 0;
                        PowerTriangle[] pts = c.GetTapPositionPowerValuesBase(iTap);
                        if (pts.Length != 0)
                        {
                            SB.AppendFormat("{0} [{1}.{2}] using [PowerMeterTypeEnum.{3}], AmpLimit: {4}", pbm.ABS.LoadbankModelName, c._Manufacturer, c.Name, pbm.PowerMeter, pbm.AmpLimit).AppendLine();
                            while (pts.Length != 0)
                            {
                                SB.AppendFormat("\t{0:#.0##} Volt @ {1:0.0#} Hz", pts[0].SystemVolts, pts[0].Frequency);
                                SB.AppendLine();
                                SB.Append("\t\tkW ");
                                foreach (PowerTriangle pt in pts)
                                    SB.AppendFormat("\t[{0}] ", pt.KW.ToString("0.000"));
                                SB.AppendLine();
                                SB.Append("\t\tRes");
                                foreach (PowerTriangle pt in pts)
                                    SB.AppendFormat("\t[{0}] ", pt.RForPP.ToString("0.000"));
                                SB.AppendLine();
                                iTap++;
                                pts = c.GetTapPositionPowerValuesBase(iTap);
                            }
                            SB.AppendLine();
                        }
                    }
                }
            }
            return SB.ToString();
        }

        public static aHardwareConfig[] All_aHardwareConfig()
        {
            return FindAll_aHWConfigs();
        }

        /// <summary>
        /// Finds every non-abstract class in this assembly that derives from aHardwareConfig,
        /// directly or through other subclasses.
        /// </summary>
        private static Type[] FindAll_aHWConfigTypes()
        {
            List<Type> retval = new List<Type>();
            Type baseType = typeof(aHardwareConfig);
            Assembly asm = Assembly.GetAssembly(baseType);
            foreach (Type t in asm.GetTypes())
            {
                if (t.IsClass && !t.IsAbstract && t.IsSubclassOf(baseType))
                    retval.Add(t);
            }
            return retval.ToArray();
        }

        private static aHardwareConfig[] FindAll_aHWConfigs()
        {
            List<aHardwareConfig> retval = new List<aHardwareConfig>();
            foreach (Type t in FindAll_aHWConfigTypes())
            {
                // Needs a public parameterless constructor on each subclass, because
                // Activator.CreateInstance(Type) throws without one.
                retval.Add((aHardwareConfig)Activator.CreateInstance(t));
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Sets the identity that the model lookups match on. Two subclasses setting the same
        /// HWConfig would make those lookups return the first in reflection order.
        /// </summary>
        protected void SetMyBasic(string strName, SupportedHWConfigs shc, SupportedLoadbankManufacturers slm)
        {
            _name = strName;
            _HWConfig = shc;
            _Manufacturer = slm;
        }

        /// <summary>
        /// Shorthand that sets the remote-mode, blower and tap-position sources in one call.
        /// </summary>
        protected void ClobberCommon(ValueComesFrom RM, ValueComesFrom FANS, ValueComesFrom TAP)
        {
            RemoteModeComesFrom = RM;
            BlowersComesFrom = FANS;
            TapPositionComesFrom = TAP;
        }

        /// <summary>
        /// The meter-communication and controller-fault bits are always added. For example, passing
        /// only OverTemp yields OverTemp | MeterComm | ControllerFault.
        /// </summary>
        protected void SetAlarmsEnabled(SoftAlarmBitMask AlarmBitsAllowed)
        {
            _AlarmsEnabledMask = (uint)AlarmBitsAllowed | (uint)SoftAlarmBitMask.MeterComm | (uint)SoftAlarmBitMask.ControllerFault;
        }

        /// <summary>
        /// Per-switch values after derating, paired with that switch's output bit, so the switches
        /// can be sorted by VA without losing which bit each one drives.
        /// </summary>
        private class TinySortablePower
        {
            public SoftIOBitMask    SIOBM = 0;
            public double           Watts = 0;
            public double           VARs = 0;
            public double           VAs = 0;
            public override string ToString()
            {
                return $"[{SIOBM}] VA: {VAs:0.0}, W: {Watts:0.0}, VAR: {VARs:0.0}";
            }
        }

        /// <summary>
        /// Upsert by tap and switch index. A linear search finds an existing row, which is
        /// overwritten; otherwise a new row is appended. Calling it twice with the same keys leaves
        /// one row.
        /// </summary>
        protected static void SetSwitchArrayIndividualSwitchPowerValues(List<SwitchTableRow> dt, int TapPosition, int SwitchIndex, PowerTriangle pv)
        {
            SwitchTableRow   dr = null;
            foreach (SwitchTableRow templateRow in dt)
            {
                if (templateRow.TapPosition == TapPosition &&
                    templateRow.SwitchIndex == SwitchIndex)
                {
                    dr = templateRow;
                    break;
                }
            }
            if (dr == null)
            {
                dr = new SwitchTableRow();
                dt.Add(dr);
            }

            if(dr != null)
            {
                dr.TapPosition = TapPosition;
                dr.SwitchIndex = SwitchIndex;
                // The stored row voltage always comes from the triangle, so it cannot differ from
                // the triangle's own SystemVolts.
                dr.TapPositionVoltage = pv.SystemVolts;
                dr.PowerTriangle = pv;
            }
        }

        /// <summary>
        /// kW are converted to watts with zero VAR, and the array index becomes the switch index.
        /// For example, {5, 10} kW at tap 0 gives switches 0 and 1 at 5000 W and 10000 W.
        /// </summary>
        protected static void SetTableResistiveSwitchesViaKW(List<SwitchTableRow> dt, int TapPosition, double TapPositionVoltage, double TapPositionFrequnecy, double[] KWOfSwitches)
        {
            for (int i = 0; i < KWOfSwitches.Length; i++)
            {
                SetSwitchArrayIndividualSwitchPowerValues(dt, TapPosition, i, PowerTriangle.CreateFromWAndVAR(TapPositionVoltage, TapPositionFrequnecy, KWOfSwitches[i] * 1000, 0));
            }
        }

        /// <summary>
        /// The inductive counterpart: kVAR are converted to VAR with zero watts, and the array
        /// index becomes the switch index.
        /// </summary>
        protected static void SetTableInductiveSwitchesVia_KVAR(List<SwitchTableRow> dt, int TapPosition, double TapPositionVoltage, double TapPositionFrequnecy, double[] VAROfSwitches)
        {
            for (int i = 0; i < VAROfSwitches.Length; i++)
            {
                SetSwitchArrayIndividualSwitchPowerValues(dt, TapPosition, i, PowerTriangle.CreateFromWAndVAR(TapPositionVoltage, TapPositionFrequnecy, 0, VAROfSwitches[i] * 1000));
            }
       }

        /// <summary>
        /// Keeps the order in which rows were stored, not the order of their switch indexes.
        /// </summary>
        private SwitchTableRow[] GetSwitchTableRowsForTapPosition(int TapPosition)
        {
            List<SwitchTableRow> retval = new List<SwitchTableRow>();
            foreach (SwitchTableRow r in arySwitches)
            {
                if (r.TapPosition == TapPosition)
                    retval.Add(r);
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Returns one triangle per stored row of the tap, in stored order. Disabled switches are
        /// kept as zero-power entries, so positions stay aligned with the output bits used by
        /// CreateIOFromPowerRequest and GetPowerValuesFromIO. Those positions equal SwitchIndex
        /// when rows were added in ascending order, as SetTaps and the SetTable helpers do.
        /// </summary>
        public PowerTriangle[] GetTapPositionPowerValues(int TapPosition, SwitchEnableStates[] arySwitchEnableStates, bool IgnoreLowFlow)
        {
            List<PowerTriangle> retval = new List<PowerTriangle>();
            // A null argument becomes a one-element array, which covers only switch 0. Every
            // higher index falls outside it and counts as enabled.
            if (arySwitchEnableStates == null)
                arySwitchEnableStates = new SwitchEnableStates[]{ new SwitchEnableStates() };
            SwitchTableRow[] rows = GetSwitchTableRowsForTapPosition(TapPosition);
            foreach (SwitchTableRow r in rows)
            {
                bool    userEnable = true;
                bool    flowEnable = true;
                int iSW = r.SwitchIndex;
                // Switches beyond the end of the supplied array are treated as enabled.
                if(iSW < arySwitchEnableStates.Length)
                {
                    SwitchEnableStates ses = arySwitchEnableStates[iSW];
                    userEnable = (ses.UserDisabled == false);
                    flowEnable = (ses.LowFlowDisabled == false);
                }
                // IgnoreLowFlow overrides only the low-flow disable. A user disable always wins.
                bool    overallEnabled = (userEnable && (IgnoreLowFlow || flowEnable));

                PowerTriangle ptLocal = r.PowerTriangle.Clone();
                // A disabled switch keeps its volts and frequency but carries zero power, so
                // totals ignore it and the callers' VA checks skip it.
                if (overallEnabled == false)
                    ptLocal = new PowerTriangle(0, 0, ptLocal.SystemVolts, ptLocal.Frequency);
                retval.Add(ptLocal);
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Full nameplate values: no enable states, and low flow ignored.
        /// </summary>
        public PowerTriangle[] GetTapPositionPowerValuesBase(int TapPosition)
        {
            return GetTapPositionPowerValues(TapPosition, null, true);
        }

        /// <summary>
        /// Reports the first stored row's volts and frequency for the tap. Returns false and leaves
        /// both outputs as NaN when the tap has no rows.
        /// </summary>
        public bool GetTapPositionExpectedVoltageFreq(int TapPosition, out double V, out double F)
        {
            bool retval = false;
            V = double.NaN;
            F = double.NaN;
            SwitchTableRow[] rows = GetSwitchTableRowsForTapPosition(TapPosition);
            if(rows != null && rows.Length > 0)
            {
                PowerTriangle pt = rows[0].PowerTriangle;
                V = pt.SystemVolts;
                F = pt.Frequency;
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Total capacity with every switch enabled and low flow ignored. This is what tap walks
        /// use to decide where the taps end.
        /// </summary>
        public PowerTriangle GetComputedTapPositionCapacityBase(int TapPosition)
        {
            return GetComputedTapPositionCapacity(TapPosition, null, true);
        }

        /// <summary>
        /// Adds up W and VAR over the tap's switches and caps only the real power. A tap with no
        /// switches returns PowerTriangle(0, 0, 0, 0), whose zero SystemVolts ends the loop in
        /// GetTapPositionTable.
        /// </summary>
        public PowerTriangle GetComputedTapPositionCapacity(int TapPosition, SwitchEnableStates[] arySwitchEnableStates, bool IgnoreLowFlow)
        {
            PowerTriangle retval = new PowerTriangle(0, 0, 0, 0);
            ushort SavedPipingParameters_KWLimit = 0;
            ushort finalKWLimit = KWLimit;
            if (IgnoreLowFlow == false && SavedPipingParameters_KWLimit != 0)
                finalKWLimit = SavedPipingParameters_KWLimit;

            PowerTriangle[] ptsAtV = GetTapPositionPowerValues(TapPosition, arySwitchEnableStates, IgnoreLowFlow);
            if (ptsAtV != null && ptsAtV.Length > 0)
            {
                double    totalPowerW = 0;
                double    totalPowerVAR = 0;
                for (int i = 0; i < ptsAtV.Length; i++)
                {
                    totalPowerW += ptsAtV[i].W;
                    totalPowerVAR += ptsAtV[i].VAR;
                }
                // For example, switches of 100 kW and 150 kW with KWLimit 200 give 250 kW, which
                // is cut to 200000 W. VAR is never capped.
                if(finalKWLimit != 0)
                {
                    if ((totalPowerW / 1000) > finalKWLimit)
                    {
                        totalPowerW = finalKWLimit * 1000;
                    }
                }
                // The volts and frequency come from the first switch of the tap.
                retval = PowerTriangle.CreateFromWAndVAR(ptsAtV[0].SystemVolts, ptsAtV[0].Frequency, totalPowerW, totalPowerVAR);
            }
            return retval;
        }

        /// <summary>
        /// Greedy estimate of the power this tap can deliver at RatedVoltage under the kW limit.
        /// SavedKWLimit replaces KWLimit only when low flow is honoured and the saved value is not
        /// zero.
        /// </summary>
        public PowerTriangle WhatCapacityCanIMake(int TapPosition, double RatedVoltage, SwitchEnableStates[] arySwitchEnableStates, bool IgnoreLowFlow, ushort SavedKWLimit)
        {
            PowerTriangle retval = new PowerTriangle(0, 0, 0, 0);
            ushort finalKWLimit = KWLimit;
            if (IgnoreLowFlow == false && SavedKWLimit != 0)
                finalKWLimit = SavedKWLimit;
            // With no limit in force, the ceiling is double.MaxValue, so every enabled switch is
            // counted.
            double  finalMaxW = double.MaxValue;
            if (finalKWLimit != 0)
                finalMaxW = finalKWLimit * 1000;

            PowerTriangle[] ptsAtV = GetTapPositionPowerValues(TapPosition, arySwitchEnableStates, IgnoreLowFlow);
            if (ptsAtV != null && ptsAtV.Length > 0)
            {
                List<PowerTriangle> limbo = new List<PowerTriangle>(ptsAtV);    // make a copy of the array to resize sort and trim
                // The sort uses VA before derating, so the largest nameplate switch is tried
                // first.
                SortToBiggest(limbo);
                double    totalPowerW = 0;
                double    totalPowerVAR = 0;
                for (int i = 0; i < limbo.Count; i++)
                {
                    // Each switch is derated to RatedVoltage, and a switch that would pass the
                    // ceiling is skipped, not treated as the end. For example, with a 250 kW limit
                    // and derated switches of 200, 100 and 50 kW: 200 is taken, 100 is skipped
                    // (300 > 250), and 50 is taken, for 250 kW.
                    PowerTriangle dptv = limbo[i].DerateValues(RatedVoltage, double.NaN);
                    // VAR is added only together with a switch whose watts fit, so reactive-only
                    // switches (0 W) always fit.
                    if ((totalPowerW + dptv.W) <= finalMaxW)
                    {
                        totalPowerW += dptv.W;
                        totalPowerVAR += dptv.VAR;
                    }
                }
                // The voltage reported is RatedVoltage, and the frequency comes from the largest
                // switch.
                retval = PowerTriangle.CreateFromWAndVAR(RatedVoltage, limbo[0].Frequency, totalPowerW, totalPowerVAR);
            }
            return retval;
        }

        /// <summary>
        /// Sorts in descending VA order. List.Sort is not stable, so switches with equal VA can end
        /// up in any order.
        /// </summary>
        private static void SortToBiggest(List<PowerTriangle> pvs)
        {
            pvs.Sort(
                delegate(PowerTriangle x, PowerTriangle y)
                {
                    return y.VA.CompareTo(x.VA);
                });

        }

        /// <summary>
        /// Table of tap totals, rounded to whole kW, kVAR and kVA and to 0.1 Hz for display.
        /// </summary>
        public DataTable GetTapPositionTable()
        {
            DataTable retval = new DataTable();
            retval.Columns.Add("TapPosition", typeof(int)).ColumnMapping = MappingType.Hidden;
            retval.Columns.Add("TapPositionVoltage", typeof(double)).DefaultValue = 0.0;
            retval.Columns.Add("Frequency", typeof(double)).DefaultValue = 0.0;
            retval.Columns.Add("KW", typeof(double)).DefaultValue = 0.0;
            retval.Columns.Add("KVAR", typeof(double)).DefaultValue = 0.0;
            retval.Columns.Add("KVA", typeof(double)).DefaultValue = 0.0;
            // The first row is a placeholder with TapPosition -1 at 0 V and 0 Hz.
            // __GetListOfTapPositionVoltages uses IncludeZeroVolts to keep or drop it.
            DataRow dr = retval.NewRow();
            retval.Rows.Add(dr);
            dr["TapPosition"] = -1;
            dr["TapPositionVoltage"] = 0.0;
            dr["Frequency"] = 0.0;

            int iTap = 0;
            PowerTriangle pt = GetComputedTapPositionCapacityBase(iTap);
            // Taps are numbered from 0 with no gaps, so the walk stops at the first tap with no
            // switches, and any rows stored for later taps are not listed.
            while (pt.SystemVolts > 0)
            {                
                dr = retval.NewRow();
                retval.Rows.Add(dr);
                dr["TapPosition"] = iTap;
                dr["TapPositionVoltage"] = pt.SystemVolts;
                dr["Frequency"] = Math.Round(pt.Frequency, 1);
                dr["KW"] = Math.Round(pt.KW, 0);
                dr["KVAR"] = Math.Round(pt.KVAR, 0);
                dr["KVA"] = Math.Round(pt.KVA, 0);
                iTap++;
                pt = GetComputedTapPositionCapacityBase(iTap);
            }
            return retval;
        }

        /// <summary>
        /// The base class has no submodels. The catalogue, lookup and report methods all iterate
        /// this array.
        /// </summary>
        public virtual CustomPreBuiltModel[] GetFullPreBuiltSubModels()
        {
            return new CustomPreBuiltModel[] { };
        }

        /// <summary>
        /// The base default has a blank model name, which GetAllowedModelsAndSubModels replaces
        /// with the config Name.
        /// </summary>
        public virtual TapAndNameStorage tnsDefaultType
        {
            get { return new JustNameStorage(""); }
        }

        public virtual bool BaseModelCannotBeSelected
        {
            get { return false; }
        }

        /// <summary>
        /// This function is used purely by abstraction.
        /// </summary>
        /// <returns></returns>
        public static PowerTriangle[] ProduceStepsFromTap(TapDefinitionDouble tap)
        {
            // Builds one triangle per switch pair of the tap at the tap's voltage and frequency,
            // without storing anything. A null tap gives an empty array.
            List<PowerTriangle> retval = new List<PowerTriangle>();
            if (tap != null)
            {
                double    vVal = tap.dVoltage;
                double    fVal = tap.dFrequency;
                foreach(SwitchPowerPairDouble spp in tap.Values)
                {
                    retval.Add(PowerTriangle.CreateFromWAndVAR(vVal, fVal, spp.W_Value, spp.VAR_Value));
                }
            }
            return retval.ToArray();
        }

        /// <summary>
        /// The array index becomes the tap position and the list index becomes the switch index.
        /// Existing rows with the same keys are overwritten, and extra old rows remain unless
        /// ClearSwitchValues runs first.
        /// </summary>
        public void SetTaps(TapDefinitionDouble[] AllTaps)
        {
            for (int iTap = 0; iTap < AllTaps.Length; iTap++)
            {
                TapDefinitionDouble tap = AllTaps[iTap];
                double  vVal = tap.Voltage;
                double  fVal = tap.Frequency;
                for(int iSW=0; iSW<tap.Values.Count; iSW++)
                {
                    SwitchPowerPairDouble spp = tap.Values[iSW];
                    double  wattVal = spp.W_Value;
                    double  varVal = spp.VAR_Value;
                    PowerTriangle   pt = PowerTriangle.CreateFromWAndVAR(vVal, fVal, wattVal, varVal);
                    SetSwitchArrayIndividualSwitchPowerValues(arySwitches, iTap, iSW, pt);
                }
            }
        }

        /// <summary>
        /// Splits a real range and a reactive range into binary-weighted steps. Real steps come
        /// first, then reactive steps, each sorted ascending. NaN in V or F, or in either bound of
        /// a range, drops that range or everything.
        /// </summary>
        public static PowerTriangle[] ProduceMixedSteps(double V, double F, double MinW, double MaxW, double MinVAR, double MaxVAR)
        {
            List<PowerTriangle> limbo = new List<PowerTriangle>();
            if (!double.IsNaN(V) && !double.IsNaN(F))
            {
                List<double>    pwrWSteps = new List<double>();
                List<double>    pwrVARSteps = new List<double>();
                if (!double.IsNaN(MinW) && !double.IsNaN(MaxW))
                {
                    double   sum = 0;
                    double   pwrW = MinW;
                    // Each pass adds the current step and doubles it, and the step that would
                    // overshoot is cut to the remainder. Example: MinW 1000 and MaxW 10000 give
                    // 1000, 2000, 4000 and then 3000 in place of 8000, sorted to 1000, 2000, 3000,
                    // 4000. MinW must be above zero whenever MaxW is, or sum never grows.
                    while (sum < MaxW)
                    {
                        if ((sum + pwrW) <= MaxW)
                            pwrWSteps.Add(pwrW);
                        else
                        {
                            pwrW = MaxW - sum;
                            pwrWSteps.Add(pwrW);
                        }
                        sum += pwrW;
                        pwrW *= 2;
                    }
                    // The sort moves the cut remainder into ascending order. Positions in the
                    // final array become switch indexes when SetTaps stores them.
                    pwrWSteps.Sort();
                }
                if (!double.IsNaN(MinVAR) && !double.IsNaN(MaxVAR))
                {
                    double   sum = 0;
                    double   powerVar = MinVAR;
                    while (sum < MaxVAR)
                    {
                        if ((sum + powerVar) <= MaxVAR)
                            pwrVARSteps.Add(powerVar);
                        else
                        {
                            powerVar = MaxVAR - sum;
                            pwrVARSteps.Add(powerVar);
                        }
                        sum += powerVar;
                        powerVar *= 2;
                    }
                    pwrVARSteps.Sort();
                }
                // A zero MaxW, or one that is NaN, leaves its list empty, so a purely reactive or
                // purely resistive nameplate yields steps of one kind only.
                foreach (double wAtom in pwrWSteps)
                {
                    limbo.Add(PowerTriangle.CreateFromWAndVAR(V, F, wAtom, 0));
                }
                foreach (double varAtom in pwrVARSteps)
                {
                    limbo.Add(PowerTriangle.CreateFromWAndVAR(V, F, 0, varAtom));
                }
            }
            return limbo.ToArray();
        }

        /// <summary>
        /// This function is used purely by abstraction.
        /// </summary>
        public void SetTaps(GatewayNamePlates np)
        {
            // Nameplate mode 1 becomes tap 0 and, when valid, mode 2 becomes tap 1. Both use the
            // single nameplate frequency, and each mode's real steps take the lower switch
            // indexes. A null nameplate leaves the table as it was.
            if (np != null)
            {
                PowerTriangle[]  nps = ProduceMixedSteps(np.Volts1, np.Frequency, np.MinStepWatts1, np.CapacityWatts1, np.MinStepVAR1, np.CapacityVAR1);
                for (int i = 0; i < nps.Length; i++)
                {
                    SetSwitchArrayIndividualSwitchPowerValues(arySwitches, 0, i, nps[i]);
                }
                // Tap 1 is written only when the second mode is valid. Rows stored earlier for tap
                // 1 are otherwise left in place.
                if (np.hasValidSecondMode())
                {
                    PowerTriangle[] nps2 = ProduceMixedSteps(np.Volts2, np.Frequency, np.MinStepWatts2, np.CapacityWatts2, np.MinStepVAR2, np.CapacityVAR2);
                    for (int j = 0; j < nps2.Length; j++)
                    {
                        SetSwitchArrayIndividualSwitchPowerValues(arySwitches, 1, j, nps2[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Empties both the switch table and the cached tap totals, so SetTaps starts from nothing.
        /// </summary>
        public void ClearSwitchValues()
        {
            arySwitches.Clear();
            ptCapacites.Clear();
        }

        /// <summary>
        /// Rebuilds the cached totals from tap 0 upward and stops at the first total that
        /// SeemsValid rejects. The generic comparer depends on this having run.
        /// </summary>
        public void ComputeTapPositionCapacities()
        {
            ptCapacites.Clear();
            PowerTriangle pt = GetComputedTapPositionCapacityBase(0);
            // Tap 0 was already read above, so the counter starts at 1 and the post-increment
            // moves on to the next tap.
            int i = 1;
            while (pt.SeemsValid)
            {
                ptCapacites.Add(pt);
                pt = GetComputedTapPositionCapacityBase(i++);
            }
        }

        /// <summary>
        /// Turns a wanted W and VAR into a bit mask of switches to close. Switch position i maps to
        /// bit 2^(4+i), so switch 0 is 0x10 and switch 1 is 0x20, and positions up to 27 fit in 32
        /// bits. Switches are tried largest VA first and each is taken only if it fits both
        /// remaining budgets.
        /// </summary>
        public SoftIOBitMask CreateIOFromPowerRequest(int TapPositionOrVM, double DeratedVolts, bool UseSinglePhase, double wantW, double wantVAR, SwitchEnableStates[] arySwitchEnableStates, bool IgnoreLowFlow)
        {
            SoftIOBitMask   retval = 0;
            double pwrSoFarW = 0;
            double pwrSoFarVAR = 0;
            PowerTriangle[] pvs = GetTapPositionPowerValues(TapPositionOrVM, arySwitchEnableStates, IgnoreLowFlow);
            List<TinySortablePower> ttss = new List<TinySortablePower>();
            for(int i=0; i<pvs.Length; i++)
            {
                PowerTriangle pv = pvs[i];
                PowerTriangle dpv = pv.DerateValues(DeratedVolts, double.NaN);
                // The cast from double is exact for these powers of two. Bits 0 to 3 of the mask
                // are never set here.
                uint bIndex = (uint)Math.Pow(2, (4 + i));
                SoftIOBitMask SIOBM = (SoftIOBitMask)bIndex;
                // In single-phase mode, the single-phase kW, kVAR and kVA figures are converted
                // back to watts, VAR and VA. Otherwise the derated three-phase values are used.
                TinySortablePower tss = new TinySortablePower{    SIOBM = SIOBM,
                                                                  Watts = ((UseSinglePhase) ? (dpv.SinglePhaseForKW * 1000) : dpv.W),
                                                                  VARs = ((UseSinglePhase) ? (dpv.SinglePhaseForKVAR * 1000) : dpv.VAR),
                                                                  VAs = ((UseSinglePhase) ? (dpv.SinglePhaseForKVA * 1000) : dpv.VA)
                };
                ttss.Add(tss);
            }
            // Sorts by VA, largest first. List.Sort is unstable, so ties between equal switches
            // can resolve to either bit.
            ttss.Sort(
                delegate (TinySortablePower x, TinySortablePower y)
                {
                    return y.VAs.CompareTo(x.VAs);
                });
            foreach (TinySortablePower tss in ttss)
            {
                // Zero-VA entries are skipped. These are disabled switches, or switches that
                // derate to nothing.
                if (tss.VAs > 0)
                {
                    // A switch fits when it exceeds neither remaining budget. Example: want 30000
                    // W and 5000 VAR with switches of 20 kW, 10 kVAR and 10 kW. The 20 kW switch
                    // is taken, the 10 kVAR switch is skipped (10000 > 5000), and the 10 kW switch
                    // is taken, for 30 kW.
                    bool SW_OK_KW = (wantW - pwrSoFarW >= tss.Watts);
                    bool SW_OK_KVAR = (wantVAR - pwrSoFarVAR >= tss.VARs);
                    if (SW_OK_KW && SW_OK_KVAR)
                    {
                        retval |= tss.SIOBM;
                        pwrSoFarW += tss.Watts;
                        pwrSoFarVAR += tss.VARs;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Inverse of CreateIOFromPowerRequest. It derates every switch to RatedVoltage and adds up
        /// those whose 2^(4+i) bit is set in IO. A tap with no switches returns an all-zero
        /// triangle.
        /// </summary>
        public PowerTriangle GetPowerValuesFromIO(int TapPositionOrVM, uint IO, double RatedVoltage, SwitchEnableStates[] arySwitchEnableStates, bool IgnoreLowFlow)
        {
            PowerTriangle retval = new PowerTriangle(0, 0, 0, 0);
            PowerTriangle[] ptsAtV = GetTapPositionPowerValues(TapPositionOrVM, arySwitchEnableStates, IgnoreLowFlow);
            // Derating happens before the sums, so the result is in RatedVoltage terms rather than
            // nameplate terms.
            PowerTriangle[] dptvs = DerateSwitchValues(ptsAtV, RatedVoltage);

            double pwrW = 0;
            double pwrVAR = 0;
            // With switches present, the volts and frequency of the result come from the first
            // derated switch, even when no bit is set.
            if (dptvs.Length > 0)
                retval = new PowerTriangle(0, 0, dptvs[0].SystemVolts, dptvs[0].Frequency);
            for(int iSw=0; iSw< dptvs.Length; iSw++)
            {
                uint bIndex = (uint)Math.Pow(2, (4 + iSw));
                SoftIOBitMask SIOBM = (SoftIOBitMask)bIndex;
                bool IOBM_ON = IO.IsSet(SIOBM);
                if (IOBM_ON)
                {
                    pwrW += dptvs[iSw].W;
                    pwrVAR += dptvs[iSw].VAR;
                }
            }
            if (dptvs.Length > 0)
                retval = PowerTriangle.CreateFromWAndVAR(dptvs[0].SystemVolts, dptvs[0].Frequency, pwrW, pwrVAR);
            return retval;
        }
        /// <summary>
        /// Tap 0 feeds the 480 set and tap 1 feeds the 240 set, each built with its own pattern and
        /// include flag. With IncludeBlankSteps, a no-load relax step goes before each non-empty
        /// set and one goes at the end.
        /// </summary>
        public LoadbankSwitchResistance[] GetSwitchResistances(bool IncludeBlankSteps, uint Pattern480, uint Pattern240, bool Include480All, bool Include240All)
        {
            List<LoadbankSwitchResistance> retval = new List<LoadbankSwitchResistance>();

            PowerTriangle[]     V480 = this.GetTapPositionPowerValuesBase(0);
            PowerTriangle[]     V240 = this.GetTapPositionPowerValuesBase(1);
            LoadbankSwitchResistance[] StepsBase480 = new LoadbankSwitchResistance[] { };
            LoadbankSwitchResistance[] StepsBase240 = new LoadbankSwitchResistance[] { };
            if (V480.Length > 0)
                StepsBase480 = LoadbankSwitchResistance.CreateSwitchSet(false, Pattern480, V480, Include480All);
            if (V240.Length > 0)
                StepsBase240 = LoadbankSwitchResistance.CreateSwitchSet(true, Pattern240, V240, Include240All);

            if (IncludeBlankSteps && StepsBase480.Length > 0)
                retval.Add(LoadbankSwitchResistance.CreateNoLoadRelaxStep(null));
            retval.AddRange(StepsBase480);

            if (IncludeBlankSteps && StepsBase240.Length > 0)
                retval.Add(LoadbankSwitchResistance.CreateNoLoadRelaxStep(null));
            retval.AddRange(StepsBase240);

            // This trailing relax step is added even when both sets are empty, so the result then
            // holds a single blank step.
            if (IncludeBlankSteps)
                retval.Add(LoadbankSwitchResistance.CreateNoLoadRelaxStep(null));
            return retval.ToArray();
        }

        #region ExtendedSupport - things that can't be found in non-extended devices
        /// <summary>
        /// Base answer: no extended outputs or inputs for any item. Subclasses with extra IO
        /// override these.
        /// </summary>
        public virtual uint GetExtendedOutputsMaskForFeature(ModelSpecificActionEnum item)
        {
            return 0;
        }

        public virtual uint GetExtendedInputsMaskForFeature(ModelSpecificActionEnum item)
        {
            return 0;
        }

        /// <summary>
        /// Base answer is an empty JSON array, meaning no extended inputs to decode.
        /// </summary>
        public virtual string DecodeExtendedInputsToJSON()
        {
            return "[]";
        }
        #endregion

        /// <summary>
        /// Lists every non-zero member as a JSON object with its name and numeric mask. For
        /// example, members None=0, A=1 and B=2 give [ {"Name":"A", "Mask":1}, {"Name":"B",
        /// "Mask":2} ].
        /// </summary>
        public static string EnumToJSON(Type enumType)
        {
            StringBuilder   SB = new StringBuilder("");
            SB.Append("[ ");
            Array aryFlags = Enum.GetValues(enumType);
            // Finds the zero value of the enum so that it can be left out, whether or not the enum
            // names it.
            object noneValue = Enum.ToObject(enumType, 0u);
            bool FirstPassDone = false;
            foreach (object ieFlag in aryFlags)
            {
                if (ieFlag.Equals(noneValue))
                    continue;
                if (FirstPassDone)
                    SB.Append(", ");
                // The format string uses doubled quotes to produce literal quote marks in the
                // JSON.
                SB.Append("{").AppendFormat(@"""Name"":""{0}"", ""Mask"":{1}", ieFlag.ToString(), (uint)ieFlag).Append("}");
                FirstPassDone = true;
            }
            SB.Append(" ]");
            return SB.ToString();
        }

        /// <summary>
        /// Finds the zero value of T and hands it to the overload below as the type carrier and the
        /// label for an empty mask.
        /// </summary>
        public static string ValueToEnumString<T>(uint value, string Seperator = ", ") where T : Enum
        {
            Type enumType = typeof(T);
            T noneValue = (T) Enum.ToObject(enumType, 0u);
            return ValueToEnumString(noneValue, value, Seperator);
        }

        /// <summary>
        /// Lists the set flags as bracketed names joined by Seperator. For example, with A=1 and
        /// B=2, value 3 gives "[A], [B]" and value 0 gives "[None]". Bits with no member are
        /// ignored, so such a value can return an empty string.
        /// </summary>
        public static string ValueToEnumString(Enum zeroValue, uint value, string Seperator = ", ")
        {
            string  retval = "";
            Type    enumType = zeroValue.GetType();
            Enum    valueContainer = (Enum)Enum.ToObject(enumType, value);
            if (value == 0)
                retval += "[" + zeroValue.ToString() + "]";
            else
            {
                bool    firstPassDone = false;
                foreach (Enum ie in Enum.GetValues(enumType))
                {
                    if (ie.Equals(zeroValue))
                        continue;
                    // HasFlag also matches composite members whose bits are all set, so a member
                    // defined as A|B is listed together with A and B.
                    if (valueContainer.HasFlag(ie))
                    {
                        if (firstPassDone)
                            retval += Seperator;
                        retval += "[" + ie.ToString() + "]";
                        firstPassDone = true;
                    }
                }
            }
            // Trim removes any leading or trailing whitespace from the joined text.
            return retval.Trim();
        }


        /// <summary>
        /// Returns a new array of the same length with each switch derated to DeratedVoltage,
        /// keeping positions aligned with the input.
        /// </summary>
        public static PowerTriangle[] DerateSwitchValues(PowerTriangle[] pvals, double DeratedVoltage)
        {
            PowerTriangle[] retval = new PowerTriangle[pvals.Length];
            for(int i=0; i<pvals.Length; i++)
            {
                retval[i] = pvals[i].DerateValues(DeratedVoltage, double.NaN);
            }           
            return retval;
        }

        /// <summary>
        /// Describes one alarm bit. A value with more than one bit set matches no case and falls to
        /// the default text.
        /// </summary>
        public static string GetAlarmDescription(SoftAlarmBitMask sabm)
        {
            string retval = "";
            switch (sabm)
            {
                case SoftAlarmBitMask.OverTemp:
                    retval = "Over Temperature: ";
                    break;
                case SoftAlarmBitMask.BlowersOff:
                    retval = "Fans off: ";
                    break;
                case SoftAlarmBitMask.MotorOverload:
                    retval = "Motor Overload: ";
                    break;
                case SoftAlarmBitMask.VoltageFault:
                    retval = "Voltage Warning: Voltage exceeds allowed volts";
                    break;
                case SoftAlarmBitMask.AirFlow: //  Air Flow Alarm
                    retval = "Air Flow:";
                    break;
                case SoftAlarmBitMask.MeterComm: //  Meter Communication Alarm
                    retval = "Meter Communication: ";
                    break;
                case SoftAlarmBitMask.LouverShut: //  Louver Shut Alarm
                    retval = "Louvers are Closed: ";
                    break;
                case SoftAlarmBitMask.ManualMode: //  Device not in Remote Mode Alarm
                    retval = "Device not in Remote Mode";
                    break;
                case SoftAlarmBitMask.GeneralFault: //  General Fault Alarm
                    retval = "Hardware Fault: Check loadbank";
                    break;
                case SoftAlarmBitMask.BlowerMotorSafetyRelay: //  Blower Motor Safety Relay Alarm
                    retval = "Blower Motor Safety Relay";
                    break;
                case SoftAlarmBitMask.ControllerFault: //  Control Board Fault: Check syslog Alarm
                    retval = "Control Board Fault: Check syslog";
                    break;
                case SoftAlarmBitMask.LBComm: //  The gateway cannot communicate with the loadbank Alarm
                    retval = "Gateway cannot communicate with attached loadbank";
                    break;
                case SoftAlarmBitMask.LowFlow: //  Liquid Flow is too LOW Alarm
                    retval = "Liquid Flow is too LOW";
                    break;
                case SoftAlarmBitMask.FlowLeak: //  Liquid Flow has a LEAK Alarm attached
                    retval = "Liquid Flow has a LEAK";
                    break;
                case SoftAlarmBitMask.OverPower:
                    retval = "Measured power exceeds power rating";
                    break;
                // The unknown text shows the enum name and the value as eight hex digits, for
                // example [0x00010000].
                default:
                    retval = $"Unknown Alarm: {sabm.ToString()}[0x{((uint)sabm).ToString("X8")}]";
                    break;
            }
            return retval;
        }

        /// <summary>
        /// Any extra message is added after a blank line, using CRLF line breaks.
        /// </summary>
        public static string GetOverVoltMessage(string strExtraMsg)
        {
            string retval = "One or more of your voltages is above the threshold.";
            if(!string.IsNullOrEmpty(strExtraMsg))
            {
                retval = $"{retval}\r\n\r\n{strExtraMsg}";
            }
            return retval;
        }

        /// <summary>
        /// {0:0.0#} prints one or two decimals, so a threshold of 260 shows as [260.0] and 259.25
        /// shows as [259.25].
        /// </summary>
        private const string strMessage_VoltageOverThreshold240 = "One or more of your voltages is above the [{0:0.0#}] threshold";
        public const string strMessage_VoltageUnderThreshold240 = "One or more of your voltages falls below the [{0:0.0#}] threshold for 240 VoltMode.\r\n\r\nDo you still wish to proceed?";
        /// <summary>
        /// Upper and lower bounds that callers can pass to GetVoltageRangeLocation for the 240
        /// VoltMode check.
        /// </summary>
        public const double MaxThresh_VM240 = 260;
        public const double MinThresh_VM240 = 60;

        /// <summary>
        /// Example: 260 with no extra text gives "One or more of your voltages is above the [260.0]
        /// threshold".
        /// </summary>
        public static string GetOverVoltageRangeMessage(double MaxThresh, string strExtraMsg)
        {
            string retval = string.Format(strMessage_VoltageOverThreshold240, MaxThresh);
            if (!string.IsNullOrEmpty(strExtraMsg))
            {
                retval = $"{retval}\r\n\r\n{strExtraMsg}";
            }
            return retval;
        }

        public const double AllowedRiseInLBPowerMeter = 0.09; // The Loadbank Power Meter is allowed to go 9% over (or 18) if [UseWattMeter] is TRUE

        /// <summary>
        /// Classifies the three line-to-line voltages against the bounds. Any NaN gives UNKNOWN,
        /// and NaN is checked first. For example, 250, 270 and 50 against 60 to 260 give MIX,
        /// because one reading is high and another is low.
        /// </summary>
        public static VoltageRangeLocation GetVoltageRangeLocation(double VoltsAB, double VoltsBC, double VoltsCA, double MinThresh, double MaxThresh)
        {
            VoltageRangeLocation    retval = VoltageRangeLocation.UNKNOWN;
            bool    ValidValueRange = !(double.IsNaN(VoltsAB) || double.IsNaN(VoltsBC) || double.IsNaN(VoltsCA));
            bool    TooHigh = ((VoltsAB > MaxThresh) || (VoltsBC > MaxThresh) || (VoltsCA > MaxThresh));
            bool    TooLow = ((VoltsAB < MinThresh) || (VoltsBC < MinThresh) || (VoltsCA < MinThresh));
            // The comparisons on the previous lines are false for NaN, so the explicit NaN check
            // is what turns a missing reading into UNKNOWN instead of INSIDE.
            if (ValidValueRange == false)
                retval = VoltageRangeLocation.UNKNOWN;
            else if (TooHigh && TooLow == true)
                retval = VoltageRangeLocation.MIX;
            else if (TooHigh && TooLow == false)
                retval = VoltageRangeLocation.OUTSIDE_HIGH;
            else if (TooHigh == false && TooLow)
                retval = VoltageRangeLocation.OUTSIDE_LOW;
            else if (TooHigh == false && TooLow == false)
                retval = VoltageRangeLocation.INSIDE;
            else { }
            return retval;
        }

        /// <summary>
        /// Treats two configs as equal when their HWConfig values match. The hash uses HWConfig as
        /// well, so equal items always share a hash.
        /// </summary>
        private class Compare_aHardwareConfig : System.Collections.Generic.IEqualityComparer<aHardwareConfig>
        {
            public bool Equals(aHardwareConfig b1, aHardwareConfig b2)
            {
                // A null on either side gives false, including two nulls.
                return (b1 == null || b2 == null) ? false : (b1.HWConfig == b2.HWConfig);
            }
            public int GetHashCode(aHardwareConfig obj)
            {
                return (obj != null) ? obj.HWConfig.GetHashCode() : 0;
            }
        }

        /// <summary>
        /// Matches configs on HWConfig, Name and the count of cached tap totals, then on volts and
        /// frequency of those totals. Both lists stay empty until ComputeTapPositionCapacities
        /// runs, and empty lists give false.
        /// </summary>
        private class Compare_aHardwareConfigGenerics : System.Collections.Generic.IEqualityComparer<aHardwareConfig>
        {
            public bool Equals(aHardwareConfig b1, aHardwareConfig b2)
            {
                bool retval = false;
                if(b1 != null && b2 != null)
                {
                    // Name is compared with ==, which for strings compares the text, not the
                    // references.
                    if(b1.HWConfig == b2.HWConfig && b1.Name == b2.Name)
                    {
                        List<PowerTriangle>   ptList1 = b1.ptCapacites;
                        List<PowerTriangle>   ptList2 = b2.ptCapacites;
                        if (ptList1.Count == ptList2.Count)
                        {
                            for (int i = 0; i < ptList1.Count; i++)
                            {
                                PowerTriangle pt1 = ptList1[i];
                                PowerTriangle pt2 = ptList2[i];
                                bool sameVolts = (pt1.SystemVolts == pt2.SystemVolts);
                                bool sameFreq = (pt1.Frequency == pt2.Frequency);
                                // One matching position is enough to set true, and later
                                // mismatches do not reset it.
                                if (sameVolts && sameFreq)  // Call this match....
                                {
                                    retval = true;
                                }
                            }
                        }
                    }
                }
                return retval;
            }
            /// <summary>
            /// Uses HWConfig only. Items this comparer calls equal always share HWConfig, so they
            /// get the same hash.
            /// </summary>
            public int GetHashCode(aHardwareConfig obj)
            {
                return (obj != null) ? obj.HWConfig.GetHashCode() : 0;
            }
        }

        /// <summary>
        /// Comparer for deduplicating configs by model enum alone.
        /// </summary>
        public static System.Collections.Generic.IEqualityComparer<aHardwareConfig> GetConfigENUMCompare()
        {
            return new Compare_aHardwareConfig();
        }

        /// <summary>
        /// Comparer that also requires matching names and cached tap totals, so
        /// ComputeTapPositionCapacities must have run on the instances first.
        /// </summary>
        public static System.Collections.Generic.IEqualityComparer<aHardwareConfig> GetConfigGenericUnitCompare()
        {
            return new Compare_aHardwareConfigGenerics();
        }
    }
}
