using System;
using System.Data;
using System.Linq;
using NorvoRo.Loadbank;
using Xunit;

namespace NorvoRo.Tests {
	// Expected values are worked from the model tables: LPH500 has {5,10,10,25,50,100,100,200} kW at
	// 480 V and at 240 V (tap 0 and tap 1), switch i on bit 4+i of the IO word.
	public class HardwareModelTests {
		const double V480 = 480, V240 = 240;
		static aHardwareConfig Lph500() => aHardwareConfig.GetAConfigFromModelIndex((int)SupportedHWConfigs.LPH500);

		static LoadbankModelData Board(BoardRevision gen, string version, SupportedHWConfigs model = SupportedHWConfigs.LPH500) {
			var lmd = new LoadbankModelData { _BoardGeneration = (uint)gen, iModel = (int)model };
			lmd.oVersion.ParseVersion(version);
			return lmd;
		}

		static SwitchEnableStates[] Ses(int n, int off, bool lowFlow = false) {
			var a = Enumerable.Range(0, n).Select(_ => new SwitchEnableStates()).ToArray();
			if (lowFlow) a[off].LowFlowDisabled = true; else a[off].UserDisabled = true;
			return a;
		}

		// ---- job 1: list models ----
		[Fact]
		public void ListsEveryModelAndItsSubModels() {
			DataTable t = aHardwareConfig.GetAllowedModelsAndSubModels();
			// 36 enum values >= 0 (0..31 and the four test fixtures) give one " - name" row each; the
			// 24 without a config class show as Unprogrammed. Sub-models (override flags off): LPH400 1,
			// DPSPattern1M 2, DPSPatternSingleTap 2, 2805 1, 9700 1.
			Assert.Equal(36 + 7, t.Rows.Count);
			Assert.Equal(24, t.Select("ModelName = ' - Unprogrammed'").Length);
			DataRow sigma = t.Select("ModelName = 'LPH400_SigmaLT'").Single();
			Assert.Equal((int)SupportedHWConfigs.LPH400, sigma["IDX"]);
			Assert.Equal(PowerMeterTypeEnum.ACUVIM_ii, ((CustomPreBuiltModel)sigma["CustomPreBuiltModel"]).PowerMeter);
			Assert.Equal(2, t.Select("IDX = " + (int)SupportedHWConfigs.DPSPattern1M + " AND ModelName LIKE 'DPS_XE218_*'").Length);
		}

		[Theory]
		// GEN3 1.1.0: LPH100/400/500 and CR3750 (>= 1.1.0) pass; CR922B/Hybrid need 1.1.2; XS665, CR922A
		// and VelterexPatternDirect pass but have no class, so they give Unprogrammed rows (IDX 0).
		[InlineData("1.1.0", new[] { 0, 1, 2, 4, 6 })]
		[InlineData("1.1.2", new[] { 0, 1, 2, 4, 6, 9, 10 })]
		public void AllowedModelsFollowBoardAndFirmware(string version, int[] idx) {
			DataTable t = aHardwareConfig.GetAllowedLoadbankModels(Board(BoardRevision.GEN3, version), true);
			Assert.Equal(idx, t.Rows.Cast<DataRow>().Select(r => (int)r["IDX"]).Distinct().OrderBy(i => i).ToArray());
		}

		[Fact]
		public void CurrentModelIsListedEvenWhenRulesHideIt() {
			DataTable t = aHardwareConfig.GetAllowedLoadbankModels(Board(BoardRevision.GEN3, "1.1.0", SupportedHWConfigs.Velterex9700), true);
			DataRow last = t.Rows[t.Rows.Count - 1];
			Assert.Equal((int)SupportedHWConfigs.Velterex9700, last["IDX"]);
			Assert.Equal(DBNull.Value, last["FullPreBuiltSubModels"]);
			Assert.Single(t.Select("IDX = 31"));
			Assert.Equal(36, aHardwareConfig.GetAllowedLoadbankModels(Board(BoardRevision.GEN3, "1.1.0"), false).Rows.Count);
		}

		[Theory]
		[InlineData(BoardRevision.GEN5, "2.0.0", aHardwareConfig.FeatureEnum.LPH100, false)]
		[InlineData(BoardRevision.GEN5, "2.0.1", aHardwareConfig.FeatureEnum.LPH100, true)]
		[InlineData(BoardRevision.GEN3, "1.1.9", aHardwareConfig.FeatureEnum.DPS1_Velterex, false)] // 9 < 12 as numbers
		[InlineData(BoardRevision.GEN3, "1.1.12", aHardwareConfig.FeatureEnum.DPS1_Velterex, true)]
		[InlineData(BoardRevision.EMU, "3.0.1", aHardwareConfig.FeatureEnum.LPH100, false)] // 3.0.1 < 3.0.1.1
		[InlineData(BoardRevision.EMU, "3.0.1.1", aHardwareConfig.FeatureEnum.LPH100, true)]
		[InlineData(BoardRevision.GEN6, "4.0.0", aHardwareConfig.FeatureEnum.ECU_LBD100, false)]
		[InlineData(BoardRevision.GEN6, "4.0.1", aHardwareConfig.FeatureEnum.ECU_LBD100, true)]
		[InlineData(BoardRevision.GEN6, "9.9.9", aHardwareConfig.FeatureEnum.LPH100, false)]
		[InlineData(BoardRevision.GEN3, "0.0.1", aHardwareConfig.FeatureEnum.LPH500, true)]
		[InlineData(BoardRevision.GEN2, "1.1.0", aHardwareConfig.FeatureEnum.ArbitraryStorage, false)]
		[InlineData(BoardRevision.GEN2, "1.1.1", aHardwareConfig.FeatureEnum.ArbitraryStorage, true)]
		[InlineData(BoardRevision.GEN5, "2.0.2", aHardwareConfig.FeatureEnum.PeriphSensorConfig, false)]
		[InlineData(BoardRevision.GEN5, "2.0.3", aHardwareConfig.FeatureEnum.PeriphSensorConfig, true)]
		[InlineData(BoardRevision.GEN5, "9.0.0", aHardwareConfig.FeatureEnum.EmulatorConfig, false)]
		[InlineData(BoardRevision.EMU, "3.0.1.3", aHardwareConfig.FeatureEnum.EmulatorConfig, true)]
		[InlineData(BoardRevision.GEN1, "1.1.20", aHardwareConfig.FeatureEnum.RelayCounts, false)]
		[InlineData(BoardRevision.GEN2, "0.0.1", aHardwareConfig.FeatureEnum.RelayCounts, true)]
		[InlineData(BoardRevision.GEN3, "x", aHardwareConfig.FeatureEnum.LPH100, false)] // unparsed = 0.0
		public void FeatureGatesAtVersionThresholds(BoardRevision gen, string version, aHardwareConfig.FeatureEnum f, bool expected) {
			Assert.Equal(expected, Board(gen, version).supportsFeature(f));
		}

		// ---- job 2: pre-built model by name ----
		[Fact]
		public void FindsSubModelByName() {
			CustomPreBuiltModel m = aHardwareConfig.GetPreBuiltModelByName("LPH400_SigmaLT");
			Assert.Equal(SupportedHWConfigs.LPH400, m.Model);
			Assert.Equal(PowerMeterTypeEnum.ACUVIM_ii, m.PowerMeter);
			Assert.Equal(new[] { 480.0, 240.0 }, m.ABS.TheTaps.Select(t => t.Voltage));
			Assert.Equal(400000, m.ABS.TheTaps[0].Values.Sum(v => v.W_Value)); // 5+10+10+25+50+100+100+100 kW
		}

		[Fact]
		public void FindsBaseModelByName() {
			CustomPreBuiltModel m = aHardwareConfig.GetPreBuiltModelByName("LPH500");
			Assert.Equal(SupportedHWConfigs.LPH500, m.Model);
			Assert.Equal("LPH500", m.ToString());
			Assert.False(m.FLAG_PayAttentionToAlarmConfig);
			Assert.Equal(500000, m.ABS.TheTaps[1].Values.Sum(v => v.W_Value));
			// The 9700 takes its alarm config from the loadbank config, so the flag is set.
			Assert.True(aHardwareConfig.GetPreBuiltModelByName("9700").FLAG_PayAttentionToAlarmConfig);
		}

		[Theory]
		[InlineData("NoSuchModel", null, null)]
		[InlineData("LPH400_SigmaLT", SupportedLoadbankManufacturers.Jalrorel, null)]
		[InlineData("DPSSingleVolt", SupportedLoadbankManufacturers.Jalrorel, SupportedHWConfigs.DPSPattern1M)]
		[InlineData("DPSSingleVolt", SupportedLoadbankManufacturers.Velterex, SupportedHWConfigs.DPSPatternSingleTap)]
		[InlineData("DPS_XE218_3500KW", null, SupportedHWConfigs.DPSPattern1M)]
		[InlineData("9700_10MW_13800V_LONGER", null, SupportedHWConfigs.Velterex9700)] // cut to 16 characters
		public void NameLookupHonoursMakerFilter(string name, SupportedLoadbankManufacturers? maker, SupportedHWConfigs? expected) {
			Assert.Equal(expected, aHardwareConfig.GetPreBuiltModelByName(name, maker)?.Model);
		}

		// ---- job 3: taps, capacities, switch choice ----
		[Fact]
		public void TapCapacitiesOfLph500() {
			aHardwareConfig c = Lph500();
			PowerTriangle t0 = c.GetComputedTapPositionCapacityBase(0), t1 = c.GetComputedTapPositionCapacityBase(1);
			Assert.Equal(new[] { 480, 60, 500000.0 }, new[] { t0.SystemVolts, t0.Frequency, t0.W });
			Assert.Equal(new[] { 240, 60, 500000.0 }, new[] { t1.SystemVolts, t1.Frequency, t1.W });
			Assert.False(c.GetComputedTapPositionCapacityBase(2).SeemsValid);
			Assert.Equal(new[] { 9, 18 }, new int[] { c.OverVoltagePercent, c.OverPowerPercent }); // over-power starts from its own 18 %
			Assert.Equal(300000, c.GetComputedTapPositionCapacity(0, Ses(8, 7), true).W); // 200 kW switch off
			DataTable taps = c.GetTapPositionTable();
			Assert.Equal(new[] { 0.0, 480, 240 }, taps.Rows.Cast<DataRow>().Select(r => (double)r["TapPositionVoltage"]));
			Assert.Equal(500.0, taps.Rows[2]["KW"]);
		}

		[Fact]
		public void ComputedCapacitiesFollowTheSwitchTable() {
			var cmp = aHardwareConfig.GetConfigGenericUnitCompare();
			aHardwareConfig a = Lph500(), b = Lph500();
			Assert.True(cmp.Equals(a, b));
			b.ClearSwitchValues();
			Assert.False(cmp.Equals(a, b));
			b.SetTaps(b.tnsDefaultType.TheTaps.ToArray());
			b.ComputeTapPositionCapacities();
			Assert.True(cmp.Equals(a, b));
		}

		[Theory]
		// 445 kW: 200, both 100s, 25 and both 10s; the 50 would overshoot and the 5 is not needed.
		[InlineData(V480, 445000, 0xEE0u)]
		// At 240 V every switch gives a quarter, so a quarter of the request picks the same switches.
		[InlineData(V240, 111250, 0xEE0u)]
		[InlineData(V480, 4999, 0u)]
		public void ChoosesSwitchesForRequestAndBack(double volts, double wantW, uint mask) {
			aHardwareConfig c = Lph500();
			Assert.Equal(mask, (uint)c.CreateIOFromPowerRequest(0, volts, false, wantW, 0, null, true));
			PowerTriangle back = c.GetPowerValuesFromIO(0, mask, volts, null, true);
			Assert.Equal(mask == 0 ? 0 : wantW, back.W);
		}

		[Theory]
		[InlineData(false, true, 0x7F0u, 300000)]   // user-disabled 200 kW switch: never chosen, counts 0
		[InlineData(true, false, 0x7F0u, 300000)]   // low-flow disabled and low flow honoured
		[InlineData(true, true, 0xFF0u, 500000)]    // low-flow disabled but low flow ignored
		public void DisabledSwitchIsSkipped(bool lowFlow, bool ignoreLowFlow, uint mask, double fromAllOn) {
			aHardwareConfig c = Lph500();
			SwitchEnableStates[] ses = Ses(8, 7, lowFlow);
			Assert.Equal(mask, (uint)c.CreateIOFromPowerRequest(0, V480, false, 500000, 0, ses, ignoreLowFlow));
			Assert.Equal(fromAllOn, c.GetPowerValuesFromIO(0, 0xFF0, V480, ses, ignoreLowFlow).W);
		}

		[Fact]
		public void SinglePhaseInductiveAndCappedChoices() {
			aHardwareConfig c = Lph500();
			// Single phase: the 200 kW switch gives 100 kW.
			Assert.Equal(0x800u, (uint)c.CreateIOFromPowerRequest(0, V480, true, 100000, 0, null, true));
			// CR3750 tap 0 (14.4 kV): 375/750/1125/1500 kVAR; 1875 kVAR = 1500 + 375 (switches 3 and 0).
			aHardwareConfig cr = aHardwareConfig.GetAConfigFromModelIndex((int)SupportedHWConfigs.CR3750);
			Assert.Equal(0x90u, (uint)cr.CreateIOFromPowerRequest(0, 14400, false, 0, 1875000, null, true));
			// Saved 350 kW cap: 200 + 100 + 50 (the second 100 would overshoot).
			Assert.Equal(350000, c.WhatCapacityCanIMake(0, V480, null, false, 350).W);
			PowerTriangle at240 = c.WhatCapacityCanIMake(0, V240, null, true, 350); // cap ignored when low flow is
			Assert.Equal(new[] { 240, 125000.0 }, new[] { at240.SystemVolts, at240.W });
		}

		[Theory]
		[InlineData(240u, new[] { 500, 500, 1000.0 })] // 500, 1000, then the 500 left to reach 2000, sorted
		[InlineData(0u, new double[0])]                 // no second mode: tap 1 stays empty
		public void GatewayNamePlateBecomesDoublingSteps(uint volts2, double[] tap1) {
			aHardwareConfig ecu = aHardwareConfig.GetAConfigFromModelIndex((int)SupportedHWConfigs.Gateway_ECU_LBD100);
			ecu.SetTaps(new GatewayNamePlates { Frequency = 60, Volts1 = 480, MinStepWatts1 = 1000, CapacityWatts1 = 10000, Volts2 = volts2, MinStepWatts2 = 500, CapacityWatts2 = 2000 });
			// 1000, 2000, 4000 would pass 10000 with 8000, so the last step is trimmed to 3000.
			Assert.Equal(new[] { 1000, 2000, 3000, 4000.0 }, ecu.GetTapPositionPowerValuesBase(0).Select(p => p.W));
			Assert.Equal(tap1, ecu.GetTapPositionPowerValuesBase(1).Select(p => p.W));
		}

		// ---- job 4: switch-resistance plan ----
		[Fact]
		public void SwitchResistancePlan() {
			LoadbankSwitchResistance[] plan = Lph500().GetSwitchResistances(true, 0x30, 0x800, true, false);
			Assert.Equal(new uint[] { 0, 0x10, 0x20, 0xFF0, 0, 0x800, 0 }, plan.Select(s => (uint)s.WhichSwitch));
			Assert.Equal(new[] { 0, 5000, 10000, 500000, 0, 200000, 0.0 }, plan.Select(s => s.ptExpected.W));
			Assert.Equal(new[] { false, false, false, false, false, true, false }, plan.Select(s => s.is240));
			Assert.Empty(Lph500().GetSwitchResistances(false, 0, 0, false, false));
		}

		[Fact]
		public void SwitchSetStopsAfterSixteenSwitches() {
			PowerTriangle[] seventeen = Enumerable.Range(0, 17).Select(_ => PowerTriangle.CreateFromWAndVAR(480, 60, 1000, 0)).ToArray();
			LoadbankSwitchResistance[] set = LoadbankSwitchResistance.CreateSwitchSet(false, 0xFFFFFFFF, seventeen, true);
			Assert.Equal(17, set.Length); // Switch1..Switch16 plus the sum
			Assert.Equal(0xFFFF0u, (uint)set[16].WhichSwitch);
			Assert.Equal(16000, set[16].ptExpected.W);
		}

		[Theory]
		[InlineData(100, 105, 0.05, 0, true)]
		[InlineData(100, 94.9, 0.05, 0, false)]
		[InlineData(100, 106, 0.05, 10, true)]  // the unit error widens the band
		[InlineData(0, 0, 0.05, 0, true)]
		[InlineData(0, 0.01, 0.05, 0, false)]
		public void CheckTestBand(double expected, double read, double perDec, double unit, bool pass) {
			Assert.Equal(pass, LoadbankSwitchResistance.CheckTest(expected, read, perDec, unit));
		}

		[Fact]
		public void MeasuredStepIsJudged() {
			LoadbankSwitchResistance s = Lph500().GetSwitchResistances(false, 0x10, 0, false, false).Single();
			// 5 kW at 480 V: R = 480²/5000 = 46.08 ohm per leg, 92.16 ohm line to line.
			s.MeasuredAB = s.MeasuredBC = new PowerTriangle(46.08, 0, 480, 60);
			s.MeasuredCA = new PowerTriangle(50, 0, 480, 60);
			s.ptMeasuredTotal = PowerTriangle.CreateFromWAndVAR(480, 60, 5200, 0);
			s.Allowed_Resistance_ErrorPerDec = 0.05;
			// Average 94.773: AB is 2.61 off (allowed 4.74), CA is 5.23 off.
			Assert.Equal(new[] { true, true, false }, new[] { s.PassedAB, s.PassedBC, s.PassedCA });
			Assert.Equal(8.51, s.MeasuredErrorPercentCA); // 100 / 92.16 - 1
			Assert.True(s.Passed_W);
			Assert.Equal(4.0, s.MeasuredErrorPercent_W);
		}
	}
}
