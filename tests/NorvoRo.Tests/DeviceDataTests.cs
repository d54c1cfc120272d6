using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorvoRo.Loadbank;
using Xunit;

namespace NorvoRo.Tests {
	/// <summary>
	/// Covers the power-triangle arithmetic and the byte layouts of the device records, each read
	/// back from what it writes.
	/// </summary>
	public class DeviceDataTests {
		// ---- job 5: power triangle ----
		[Fact]
		public void TriangleFromResistance() {
			var pt = new PowerTriangle(10, 0, 208, 60);
			// I = 208/10 = 20.8 A per leg, VA = 208 * 20.8 = 4326.4, rounded.
			Assert.Equal(new[] { 4326, 0, 4326, 1.0 }, new[] { pt.W, pt.VAR, pt.VA, pt.PF });
			// Line amps are leg amps over √3: 20.8 / 1.732 ≈ 12.01 A.
			Assert.Equal(20.8 / Math.Sqrt(3), pt.SystemAmps, 9);
			// The delta equivalent is three times the leg resistance (3 × 10 = 30 Ω); the
			// phase-to-phase value is twice it (20 Ω).
			Assert.Equal(new[] { 30, 20.0 }, new[] { pt.R_In_Delta, pt.RForPP });
			Assert.Equal(2880, pt.WhatIfIWereSinglePhase(240), 9); // 240² / 20
			// CreateFromDeltaR undoes R_In_Delta: 30 Ω in delta gives back 10 Ω per leg.
			Assert.Equal(10, PowerTriangle.CreateFromDeltaR(208, 60, 30).R, 9);
		}

		[Fact]
		public void TriangleFromWattsAndVarsAddsSubtractsDerates() {
			// 30 kW and 40 kVAR form a 3-4-5 triangle: VA = 50000, PF = 30000 / 50000 = 0.6.
			PowerTriangle pt = PowerTriangle.CreateFromWAndVAR(480, 60, 30000, 40000);
			Assert.Equal(new[] { 30000, 40000, 50000, 0.6 }, new[] { pt.W, pt.VAR, pt.VA, pt.PF });
			// Worked: 480² / 50000 = 4.608 Ω, times 0.6 gives 2.7648 Ω.
			Assert.Equal(480 * 480 / 50000.0 * 0.6, pt.R, 9); // |Z| = V²/S, R = |Z| cos
			// Triangles at the same voltage add W and VAR separately.
			PowerTriangle sum = PowerTriangle.CreateFromWAndVAR(480, 60, 30000, 0) + PowerTriangle.CreateFromWAndVAR(480, 60, 0, 40000);
			Assert.Equal(new[] { 30000, 40000.0 }, new[] { sum.W, sum.VAR });
			PowerTriangle diff = pt - PowerTriangle.CreateFromWAndVAR(480, 60, 40000, 0); // W clamps at 0
			Assert.Equal(new[] { 0, 40000.0 }, new[] { diff.W, diff.VAR });
			// Adding triangles at different voltages gives an empty result rather than throwing.
			Assert.Equal(0, (pt + PowerTriangle.CreateFromWAndVAR(240, 60, 1000, 0)).VA); // volts differ
			// Power scales with the square of the voltage: (240 / 480)² = 0.25, so 30000 → 7500 W
			// and 40000 → 10000 VAR.
			PowerTriangle d = pt.DerateValues(240);
			Assert.Equal(new[] { 7500, 10000.0 }, new[] { d.W, d.VAR });
			PowerTriangle d50 = pt.DerateValues(240, 50); // VAR also * 60/50
			Assert.Equal(new[] { 7500, 12000, 50.0 }, new[] { d50.W, d50.VAR, d50.Frequency });
		}

		[Fact]
		public void DcAndFakeTriangles() {
			// A frequency of 0 is taken as DC, and a DC triangle does not count as valid.
			var dc = new PowerTriangle(10, 0, 100, 0);
			Assert.True(dc.SeemsLikeDC);
			Assert.Equal(10, dc.SystemAmps, 9); // leg amps, no √3
			Assert.False(dc.SeemsValid);
			// With NaN volts only the magnitudes hold: √(3000² + 4000²) = 5000 VA.
			PowerTriangle fake = PowerTriangle.CreateFakeTriangleFromNaNVolts(3000, 4000);
			Assert.Equal(5000, fake.VA);
			Assert.False(fake.SeemsValid);
		}

		// ---- job 6: device data to and from bytes ----
		[Fact]
		public void LoadbankConfigRoundTrip() {
			// OverVoltPercent is left unset, so the 9 it reads back is the default.
			var lbc = new LoadbankConfig { ConfigVersion = 11, Model = 4, RxSerialNumber = "SN123", LogInterval = 60, MeterChoice = 2,
				AmpLimit = 150, UARTBaud = 3, KWLimit = 400, OverPowerPercent = 18,
				AlarmConfig1 = LoadbankConfig.eAC(iLBAlarmTypeEnum.AirFlow, AlarmPolarityEnum.TriggeredHigh_PassingLow, AlarmImportanceEnum.Informational, AlarmDirectionEnum.Output) };
			// SetMAC takes lower case with dashes; MAC reads back as upper-case hex with no
			// separators.
			Assert.True(lbc.SetMAC("00-1a-2b-3c-4d-5e"));
			byte[] b = LoadbankConfig.ToBytes(lbc);
			Assert.Equal(92, b.Length); // 91 bytes of fields, padded to a multiple of 4
			var r = new LoadbankConfig();
			Assert.True(r.TryParse(b));
			// A full 92-byte buffer gives ThinkVersion 11; shorter buffers stop lower, as the next
			// test shows.
			Assert.Equal(11, r.ThinkVersion);
			Assert.Equal(new object[] { 11u, 4, "SN123", "001A2B3C4D5E", (ushort)60, (byte)2, (ushort)150, (ushort)3, (ushort)9, (ushort)400, (ushort)18 },
				new object[] { r.ConfigVersion, r.Model, r.RxSerialNumber, r.MAC, r.LogInterval, r.MeterChoice, r.AmpLimit, r.UARTBaud, r.OverVoltPercent, r.KWLimit, r.OverPowerPercent });
			// eAC packs the four alarm enums into one value, and dAC splits it back into the same
			// four.
			Assert.Equal(0xE000 | 5, r.AlarmConfig1);
			LoadbankConfig.dAC(r.AlarmConfig1, out var t, out var p, out var i, out var d);
			Assert.Equal("AirFlow TriggeredHigh_PassingLow Informational Output", $"{t} {p} {i} {d}");
			// The single extra byte is the padding from 91 to 92.
			Assert.Equal(new byte[] { 0 }, r.ExtraBytes);
		}

		/// <summary>
		/// The buffer is cut to len bytes. Below 30 bytes the parse fails. Above that, ThinkVersion
		/// counts how many field versions were present.
		/// </summary>
		[Theory]
		[InlineData(29, false, 0, 300)]
		[InlineData(30, true, 1, 300)]   // v1 only: LogInterval keeps the default
		[InlineData(32, true, 2, 2)]     // stored 1 clamps to the 2 s minimum
		[InlineData(78, true, 8, 2)]
		[InlineData(79, true, 9, 2)]
		public void ShortConfigParsesWhatItHas(int len, bool ok, int think, int logInterval) {
			// LogInterval 1 is below the 2 s minimum, so the clamp shows only once that field is
			// inside the buffer.
			var src = new LoadbankConfig { ConfigVersion = 11, LogInterval = 1 };
			byte[] b = LoadbankConfig.ToBytes(src).Take(len).ToArray();
			var r = new LoadbankConfig();
			Assert.Equal(ok, r.TryParse(b));
			Assert.Equal(think, r.ThinkVersion);
			Assert.Equal(logInterval, r.LogInterval);
		}

		/// <summary>
		/// A MAC needs six pairs of hex digits; five pairs, a non-hex G, or 11 bare digits fail.
		/// </summary>
		[Theory]
		[InlineData("AA:BB:CC:DD:EE:FF", true)]
		[InlineData("AA BB CC DD EE", false)]
		[InlineData("AA:BB:CC:DD:EE:GG", false)]
		[InlineData("AABBCCDDEEF", false)]
		public void MacText(string mac, bool ok) {
			Assert.Equal(ok, LoadbankConfig.CheckMAC(mac));
		}

		/// <summary>
		/// Layout: int model, 16-byte serial, 6-byte MAC, 32-byte version, 16 bytes of restart
		/// cause and zeros, then an optional 4-byte generation. That is 74 bytes, or 78 with the
		/// generation.
		/// </summary>
		static byte[] ModelReply(int model, string serial, string version, uint? gen) {
			var b = new List<byte>(BitConverter.GetBytes(model));
			b.AddRange(Encoding.ASCII.GetBytes(serial.PadRight(16, '\0')));
			b.AddRange(new byte[] { 1, 2, 3, 4, 5, 6 });
			b.AddRange(Encoding.ASCII.GetBytes(version.PadRight(32, '\0')));
			b.AddRange(BitConverter.GetBytes(2u)); // restart cause = first 4 of the 16-byte sixth part
			b.AddRange(new byte[12]);
			if (gen.HasValue) b.AddRange(BitConverter.GetBytes(gen.Value));
			return b.ToArray();
		}

		[Fact]
		public void ModelDataParses() {
			var lmd = new LoadbankModelData();
			// The version text keeps its " BETA" suffix, yet the parsed Version is 2.0.3.
			// Generation 5 maps to GEN5, which is the one that supports LBDLP300H.
			Assert.True(lmd.TryParse(ModelReply(4, "SER-1", "2.0.3 BETA", 5)));
			Assert.Equal(new object[] { 4, "SER-1", "01:02:03:04:05:06", "2.0.3 BETA", new Version(2, 0, 3), BoardRevision.GEN5, 2u },
				new object[] { lmd.iModel, lmd.SerialNumber, lmd.MACColons, lmd.Version, lmd.oVersion.Version, lmd.TheBoardGeneration, lmd.RestartCause });
			Assert.True(lmd.supportsFeature(aHardwareConfig.FeatureEnum.LBDLP300H));
			var shortOne = new LoadbankModelData();
			Assert.True(shortOne.TryParse(ModelReply(4, "S", "1.1.0", null))); // 74 bytes: no generation
			Assert.Equal(0u, shortOne.PureBoardGeneration);
			// 73 bytes is one short of the 74-byte minimum.
			Assert.False(new LoadbankModelData().TryParse(ModelReply(4, "S", "1.1.0", null).Take(73).ToArray()));
		}

		[Fact]
		public void PayloadParsesBaseAndOptionalBlocks() {
			// The base block is a flags word, a zero word, then nine floats: three volts, three
			// amps, 5000 W, 1 and 60. That makes 8 + 36 = 44 bytes. Flags 0x811 give load steps on
			// and THD off.
			var b = new List<byte>(BitConverter.GetBytes(0x811u));
			b.AddRange(BitConverter.GetBytes(0u));
			foreach (float f in new float[] { 480, 482, 478, 10, 11, 12, 5000, 1, 60 }) b.AddRange(BitConverter.GetBytes(f));
			var lpd = new LoadbankPayloadData();
			Assert.True(lpd.TryParse(b.ToArray()));
			// Averages: (480 + 482 + 478) / 3 = 480 V, (10 + 11 + 12) / 3 = 11 A, 5000 W = 5 kW.
			Assert.Equal(new object[] { 480.0, 11.0, 5.0, true, false }, new object[] { lpd.AverageVoltage, lpd.AverageCurrent, lpd.KW, lpd.hasLoadStepsEnabled, lpd.supportsTHD });
			b.AddRange(new byte[104 - 44]); // THD, VAR/VA, sockets, ext. outputs/inputs, cmd W/VAR, operating volts
			// Applied power begins at byte 104. Its presence is decided by length alone, since the
			// optional blocks before it are all zeros.
			b.AddRange(BitConverter.GetBytes(-2000));
			b.AddRange(BitConverter.GetBytes(0));
			Assert.True(lpd.TryParse(b.ToArray()));
			Assert.Equal(new object[] { true, -2000, true }, new object[] { lpd.supportsAppliedPower, lpd.appwatts, lpd.hasAppliedPower });
			// 43 bytes is one short of the 44-byte base block.
			Assert.False(lpd.TryParse(b.Take(43).ToArray()));
		}

		[Fact]
		public void TapStorageRoundTripsThroughArbitraryStorage() {
			// kW inputs are stored as watts, and each tap is filled to 8 values with zeros.
			TapAndNameStorage tns = TapAndNameStorage.Create_DoubleKWTapAndNameStorage("MyLB", SupportedHWConfigs.LPH500, 480, 60, new[] { 5, 12.5 }, 240, 50, new[] { 3.75 });
			byte[] raw = tns.ToBytes();
			// A 128-byte block whose first and last two bytes are the same marker word.
			Assert.Equal(128, raw.Length);
			Assert.Equal(new byte[] { 0x21, 0xA5 }, raw.Take(2));
			Assert.Equal(new byte[] { 0x21, 0xA5 }, raw.Skip(126));
			var a = new ArbitraryStorage();
			Assert.True(a.TryParse(raw, 0));
			TapAndNameStorage back = TapAndNameStorage.FromArbitraryStorage(a);
			Assert.IsType<DoubleKWTapAndNameStorage>(back);
			Assert.Equal(new object[] { "MyLB", 4, 240.0, 50.0, 8 }, new object[] { back.LoadbankModelName, back.Model_Optional, back.TheTaps[1].Voltage, back.TheTaps[1].Frequency, back.TheTaps[1].Values.Count });
			Assert.Equal(new[] { 5000, 12500, 0.0 }, back.TheTaps[0].Values.Take(3).Select(v => v.W_Value));
			Assert.Equal(3750, back.TheTaps[1].Values[0].W_Value);
		}

		[Fact]
		public void StorageFormatsAndBadBlocks() {
			// OriginalStorage keeps hundreds of watts: 12.345 kW -> 123 -> 12300 W.
			Assert.Equal(12300, TapAndNameStorage.FromStandardDoubleTapKWSwitches("X", new[] { 12.345 }, new[] { 1.0 }).TheTaps[0].Values[0].W_Value);
			// Other formats are kept in the original format too, which is how the type reads back.
			TapAndNameStorage fl = TapAndNameStorage.FromStandardDoubleTapKWSwitches("F", new[] { 12.345 }, new[] { 1.0 }, ValueStorageFormatEnum.FloatStorage);
			TapAndNameStorage flBack = TapAndNameStorage.FromArbitraryStorage(fl);
			Assert.Equal(("F", 12300.0), (flBack.LoadbankModelName, flBack.TheTaps[0].Values[0].W_Value));
			// 150 kW needs resolution 10 to fit a UInt16; 125 W is then stored as 12 -> 120 W.
			TapAndNameStorage res = TapAndNameStorage.Create_ResolutionDoubleKWTapAndNameStorage("R", SupportedHWConfigs.Gateway_ECU_LBD100, double.NaN, 480, 60, new[] { 150.0, 0.125 }, 240, 60, new double[0]);
			Assert.Equal(10, res.ResolutionMultiplier);
			Assert.Equal(new[] { 150000, 120.0 }, res.TheTaps[0].Values.Take(2).Select(v => v.W_Value));
			var a = new ArbitraryStorage();
			// 127 bytes is rejected; 128 all-zero bytes parse, but they carry no marker.
			Assert.False(a.TryParse(new byte[127], 0));
			Assert.True(a.TryParse(new byte[128], 0));
			Assert.Null(TapAndNameStorage.FromArbitraryStorage(a)); // no marker
			byte[] raw = res.ToBytes();
			// Flipping one bit of the last byte is enough to fail the marker and checksum check.
			raw[127] ^= 1; // end word no longer equals the start word
			a.TryParse(raw, 0);
			Assert.False(a.MarkerAndChecksumGood);
		}

		[Fact]
		public void EmulatorConfigRoundTrip() {
			var cfg = new EmulatorConfigTCP { NominalVoltage = 480, TapPositionWhenNotFromIO = 1, useRMSFudge = 1, RMSFudge = 1.5f, FanPowerKW = 2.5f, FanPowerKVAR = 0.5f, AlarmControlFlags = 0x81 };
			byte[] b = EmulatorConfigTCP.ToBytes(cfg);
			Assert.Equal(32, b.Length); // 28 bytes padded to 32
			var r = new EmulatorConfigTCP();
			// The 4 extra bytes are the padding from 28 to 32.
			Assert.True(EmulatorConfigTCP.TryParse(b, r));
			Assert.Equal(new object[] { 480f, 1, 1, 1.5f, 2.5f, 0.5f, 0x81u, true, 4 },
				new object[] { r.NominalVoltage, r.TapPositionWhenNotFromIO, r.useRMSFudge, r.RMSFudge, r.FanPowerKW, r.FanPowerKVAR, r.AlarmControlFlags, r.SupportsFanPower, r.ExtraBytes.Count });
			var old = new EmulatorConfigTCP();
			// A 16-byte config is the older layout without the fan-power fields; 15 bytes is too
			// short for even that.
			Assert.True(EmulatorConfigTCP.TryParse(b.Take(16).ToArray(), old));
			Assert.False(old.SupportsFanPower);
			Assert.False(EmulatorConfigTCP.TryParse(b.Take(15).ToArray(), new EmulatorConfigTCP()));
		}

		[Fact]
		public void SensorConfigRoundTrip() {
			LoadbankSensorConfig lsc = abaseSensorStruct.GetPreBuiltSensorConfig(SupportedHWConfigs.VelterexLiquidCooled, "LC35_500KW");
			byte[] b = lsc.ToBytes();
			Assert.Equal(118, b.Length); // status is not written
			var r = new LoadbankSensorConfig();
			// ToBytes leaves out the 4 leading status bytes that TryParse expects, so the bytes
			// read one field off.
			r.TryParse(b, 0);
			Assert.NotEqual(ValidParseEnum.TRUE, r.ValidParse); // reading needs the 4 status bytes first
			r.TryParse(new byte[4].Concat(b).ToArray(), 0);
			Assert.True(LoadbankSensorConfig.isSame(lsc, r));
			LoadbankSensorConfigItem flow = r.Sensors[0];
			Assert.Equal(new object[] { SupportedSensorType.Flow, 66.0, 300.0, SupportedSensorType.Unused },
				new object[] { flow.SensorType, flow.AlarmLow, flow.AlarmHigh, r.Sensors[5].SensorType });
			// Both limits count as alarm (66 and 300), and so does NaN; only 100, inside the
			// range, is not.
			Assert.Equal(new[] { false, true, true, true }, new[] { 100.0, 66, 300, double.NaN }.Select(v => flow.ThisValueIsInAlarm(v, null)));
		}

		// ---- job 7: export ----
		[Fact]
		public void PreBuiltModelExportsXmlAndText() {
			CustomPreBuiltModel m = aHardwareConfig.GetPreBuiltModelByName("LPH400_SigmaLT");
			string xml = CustomPreBuiltModel.CMToXMLString(m);
			foreach (string s in new[] { "<BaseName>LPH400</BaseName>", "<ConfigName>LPH400_SigmaLT</ConfigName>", "<Model>2</Model><ModelString>LPH400</ModelString>",
					"<MeterChoiceString>ACUVIM_ii</MeterChoiceString>", "<SystemVolts>240</SystemVolts>", "<Step><IDX>7</IDX><KW>100</KW><KVAR>0</KVAR></Step>" })
				Assert.Contains(s, xml);
			// One Tap element per voltage and frequency pair.
			Assert.Equal(2, xml.Split(new[] { "<Tap>" }, StringSplitOptions.None).Length - 1);
			Assert.DoesNotContain("<SensorConfig>", xml); // LPH400 has no sensors
			string text = CustomPreBuiltModel.CMToString(m);
			Assert.StartsWith("Config: \"LPH400_SigmaLT\"", text);
			// The steps sum to 5 + 10 + 10 + 25 + 50 + 3 × 100 = 400 kW.
			Assert.Contains("\t [480V @ 60Hz] =>  [5.0 KW] [10.0 KW] [10.0 KW] [25.0 KW] [50.0 KW] [100.0 KW] [100.0 KW] [100.0 KW] => [400.0 KW, 0.0 KVAR]", text);
			string dump = CustomPreBuiltModel.DumpToUsefullRx(m);
			Assert.Contains("[2]  {LPH400} \"LPH400\"", dump);
			Assert.Contains("\t PowerMeter: [ACUVIM_ii]", dump);
			Assert.DoesNotContain("Alarm1", dump); // alarm lines only when the model's flag is set
		}
	}
}
