/*
 * Runs LoadbankTCPThreadConnection against a LoadbankStub on loopback and checks the connect
 * sequence, polling, async and sync commands, log reads over a second socket, flashing, emulator
 * commands, reconnection and failure statuses. Most tests start their own stub on a fresh port
 * through Stub, connect through Connect, and call StopThread in a finally block. Async results are
 * caught by Await, which hooks AsyncResult before running the action. Changes that appear only on
 * the stub are polled with Until. The stub's ForceReply scripts one reply, and ReceivedCopy
 * returns the command numbers the connection sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.Extracted;
using NorvoRo.Stubs;
using Xunit;

namespace NorvoRo.Tests {
	/// <summary>LoadbankTCPThreadConnection against the stand-in loadbank over loopback.</summary>
	public class LoadbankConnectionTests {
		/// <summary>
		/// Shared by all tests and advanced with Interlocked.Increment, so tests running in
		/// parallel each get a different port; the first stub gets 15768, and 15766 is never handed
		/// out, which NoDeviceGivesFailureStatuses relies on.
		/// </summary>
		static int nextPort = 15767;
		/// <summary>
		/// Command numbers the connect-sequence rows expect to see, in the order the stub received
		/// them.
		/// </summary>
		const uint GetModel = 10112, GetPayload = 10110, GetConfig = 10212, GetDate = 11300, SetDate = 11302,
			GetStorage = 11214, GetBootloader = 11606, GetLbInfo = 10214, SetOpVolts = 11724, GetPeriphConfig = 11350;

		/// <summary>
		/// settings runs before Start, so values such as Serial or BoardGeneration are in place
		/// before any client connects.
		/// </summary>
		static LoadbankStub Stub(Action<LoadbankStub> settings = null) {
			var s = new LoadbankStub() { Port = Interlocked.Increment(ref nextPort) };
			settings?.Invoke(s);
			return s.Start();
		}

		/// <summary>
		/// A non-zero port overrides the stub's port, which lets a null stub be passed when nothing
		/// listens; hook runs before the wait so handlers such as TimeResetOnRTC are attached, and
		/// the test fails if done is not signalled within 5 seconds.
		/// </summary>
		static LoadbankTCPThreadConnection Connect(LoadbankStub s, bool async = true, int port = 0, Action<LoadbankTCPThreadConnection> hook = null) {
			var done = new AutoResetEvent(false);
			var lb = new LoadbankTCPThreadConnection(null, "127.0.0.1", (ushort)(port != 0 ? port : s.Port), async, done);
			hook?.Invoke(lb);
			Assert.True(done.WaitOne(5000), "connect sequence did not finish");
			return lb;
		}

		/// <summary>
		/// Polls every 5 ms and fails the test once ms milliseconds pass with the condition still
		/// false.
		/// </summary>
		static void Until(Func<bool> condition, int ms = 3000) {
			var sw = Stopwatch.StartNew();
			while (!condition()) {
				Assert.True(sw.ElapsedMilliseconds < ms, "condition not met in time");
				Thread.Sleep(5);
			}
		}

		/// <summary>Runs act and returns the first AsyncResult of that type (and object, when given).</summary>
		static LoadbankEventArgs Await(LoadbankTCPThreadConnection lb, lbCMDS type, Action act, Func<object, bool> match = null) {
			LoadbankEventArgs got = null;
			var ev = new ManualResetEventSlim();
			// The handler is attached before act runs, so a reply that arrives during act is still
			// caught; got keeps only the first match, and the finally removes the handler even
			// when the 3-second wait fails.
			EventHandler<LoadbankEventArgs> h = (o, e) => {
				if (got == null && e.EventType == type && (match == null || match(e.EventObject))) { got = e; ev.Set(); }
			};
			lb.AsyncResult += h;
			try { act(); Assert.True(ev.Wait(3000), "no AsyncResult " + type); }
			finally { lb.AsyncResult -= h; }
			return got;
		}

		[Fact]
		public void ConnectsAndPolls() {
			using (var stub = Stub(s => { s.Serial = "LB-1234"; s.Volts = 480f; }))
			{
				var lb = Connect(stub);
				try {
					// The model, payload and config are already filled in from the connect
					// sequence, with no call made here.
					Assert.Equal("LB-1234", lb.LastModel.SerialNumber);
					Assert.Equal((int)SupportedHWConfigs.LPH100, lb.LastModel.iModel);
					Assert.Equal(BoardRevision.GEN5, lb.LastModel.TheBoardGeneration);
					Assert.Equal(ValidParseEnum.TRUE, lb.LastPayload.ValidParse);
					Assert.Equal(480f, lb.LastPayload.VoltsAB);
					Assert.Equal("LB-1234", lb.LastConfig.RxSerialNumber);
					Assert.Equal(11u, lb.LastConfig.ConfigVersion);

					// The empty action shows the connection polls on its own: the new alarm value
					// shows up in the next payload event, and two polls in a row arrive between
					// 0.9 and 2.5 seconds apart.
					stub.Alarms = 0x40;
					var e = Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => { });
					Assert.Equal(0x40u, ((LoadbankPayloadData)e.EventObject).Alarms);
					Assert.Equal(0x40u, lb.LastPayload.Alarms);
					DateTime first = lb.LastPayloadResponse;
					Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => { });
					Assert.InRange((lb.LastPayloadResponse - first).TotalSeconds, 0.9, 2.5);
				} finally { lb.StopThread(); }
			}
		}

		/// <summary>
		/// Results awaited as LBCMD_LAST_EMPTY carry the reply command as a boxed lbCMDS, and this
		/// compares it as a number so each set can be told apart.
		/// </summary>
		static bool Is(object replyCmd, uint cmd) { return (uint)(lbCMDS)replyCmd == cmd; }

		[Fact]
		public void SetsLoadAndIO() {
			using (var stub = Stub())
			{
				var lb = Connect(stub);
				try {
					// Both sets signal the same CountdownEvent of 2, so the wait passes only once
					// both replies are in; each call returns CALL_IS_ASYNC at once and its status
					// arrives later as the event object.
					var cde = new CountdownEvent(2);
					var power = Await(lb, lbCMDS.LBCMD_SETLOAD_POWER, () => Assert.Equal(ResultStatus.CALL_IS_ASYNC, lb.SetLoadPower(50000, 12000, 0, cde)));
					var io = Await(lb, lbCMDS.LBCMD_SET_SOFTIOSTATE, () => Assert.Equal(ResultStatus.CALL_IS_ASYNC, lb.SetIOState(0x31, 0, cde)));
					Assert.True(cde.Wait(3000));
					Assert.Equal(ResultStatus.CALL_IS_OK, power.EventObject);
					Assert.Equal(ResultStatus.CALL_IS_OK, io.EventObject);

					// The payload read afterwards shows both sets took effect on the stub: IO
					// 0x31, the watts and vars sent, and 2 active sockets.
					var lpd = (LoadbankPayloadData)Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => lb.GetPayloadData(out _)).EventObject;
					Assert.Equal(0x31u, lpd.IO);
					Assert.Equal(50000, lpd.appwatts);
					Assert.Equal(12000, lpd.appvars);
					Assert.Equal(50000f, lpd.TotalWatts);
					Assert.Equal(2, lpd.Sockets_Active);
					Assert.Equal(0x31u, lb.LastPayload.IO);
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void WritesSettings() {
			using (var stub = Stub())
			{
				var lb = Connect(stub);
				try {
					// The change is made on a Clone, and LastConfig is checked only after the
					// GET_CONFIG reply, which shows it is refreshed from that reply.
					LoadbankConfig cfg = lb.LastConfig.Clone();
					cfg.AmpLimit = 250;
					cfg.LogInterval = 120;
					var set = Await(lb, lbCMDS.LBCMD_SET_CONFIG, () => lb.SetLoadbankConfig(cfg));
					Assert.Equal(ResultStatus.CALL_IS_OK, set.EventObject);
					var back = (LoadbankConfig)Await(lb, lbCMDS.LBCMD_GET_CONFIG, () => lb.GetLoadbankConfig(out _)).EventObject;
					Assert.Equal(250, back.AmpLimit);
					Assert.Equal(120, back.LogInterval);
					Assert.Equal(250, lb.LastConfig.AmpLimit);

					var st = new ArbitraryStorage();
					// Fills a full-size block with (byte)(i*3), which wraps past 255, so a shifted
					// offset or a short write would show in both the stub's copy and the
					// read-back.
					st.TryParse(Enumerable.Range(0, ArbitraryStorage.StorageSize).Select(i => (byte)(i * 3)).ToArray(), 0);
					// SetArbitraryStorage, SetDiagnosticsMode and SetDateTime all report as
					// LBCMD_LAST_EMPTY, so each wait also matches the reply command number.
					Await(lb, lbCMDS.LBCMD_LAST_EMPTY, () => lb.SetArbitraryStorage(st), o => Is(o, 11217));
					Assert.Equal(st.RawData, stub.Storage.RawData);
					var got = (ArbitraryStorage)Await(lb, lbCMDS.LBCMD_GET_ARBITRARYSTORAGE, () => lb.GetArbitraryStorage(out _)).EventObject;
					Assert.Equal(st.RawData, got.RawData);

					Await(lb, lbCMDS.LBCMD_LAST_EMPTY, () => lb.SetDiagnosticsMode(2), o => Is(o, 11219));
					Assert.Equal(2u, stub.DiagMode);

					var when = new DateTime(2031, 5, 6, 7, 8, 9);
					Await(lb, lbCMDS.LBCMD_LAST_EMPTY, () => lb.SetDateTime(when), o => Is(o, 11303));
					// On the async connection GetDateTime only returns CALL_IS_ASYNC, so the clock
					// is read synchronously over a second socket, and it must fall within 5
					// seconds after the time just set.
					Assert.Equal(ResultStatus.CALL_IS_ASYNC, lb.GetDateTime(out DateTime none));
					using (Socket s2 = lb.GiveMeAnotherSocket(false))
					{
						Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetDateTime(s2, out DateTime dt));
						Assert.InRange((dt - when).TotalSeconds, 0, 5);
					}

					// The queued calls give nothing to await, so Until polls the stub for both
					// values; the next payload then reports the 415 operating voltage.
					lb.PageUnitQueued(30);
					lb.SetOperatingVoltageQueued(415);
					Until(() => stub.PageSeconds == 30 && stub.OperatingVoltage == 415);
					var lpd = (LoadbankPayloadData)Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => lb.GetPayloadData(out _)).EventObject;
					Assert.Equal(415f, lpd.OperatingVoltage);
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void BoardInformationAndMaintenance() {
			using (var stub = Stub(s => { s.BoardTemperatureF = 101.5f; s.PalVersion = 9; s.BootloaderVersion = "BL 4.5.6"; s.DirectInputs = 0x1234; }))
			{
				// With async false, each call below returns its status and out values directly
				// instead of raising events.
				var lb = Connect(stub, async: false);
				try {
					Assert.Equal("BL 4.5.6", lb.BootLoaderVersion);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetBoardTemperature(out float temp));
					Assert.Equal(101.5f, temp);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetPalVersion(out ushort pal));
					Assert.Equal(9, pal);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetBootloaderVersion(out string bl));
					Assert.Equal("BL 4.5.6", bl);

					// The three IO writes leave the first three relay counters at 1, 2 and 0 out
					// of 16, and ClearRelayCounts(1, 0) then zeroes only index 1.
					foreach (uint io in new uint[] { 0x30, 0x10, 0x30 }) Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetIOState(io, 0));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetRelayCounts(out uint[] counts));
					Assert.Equal(new uint[] { 1, 2, 0 }, counts.Take(3));
					Assert.Equal(16, counts.Length);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.ClearRelayCounts(1, 0));
					lb.GetRelayCounts(out counts);
					Assert.Equal(new uint[] { 1, 0, 0 }, counts.Take(3));

					byte[] probe = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
					Assert.Equal(probe, lb.DoCommTest(probe));

					// Alarms are set on the stub so the later payload can show ClearAlarms reset
					// them to 0.
					stub.Alarms = 0x81;
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.ClearAlarms());
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetDirectIO(0x12345));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetDirectOutputs(out uint outs));
					Assert.Equal(0x12345u, outs);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetDirectInputs(out uint ins));
					Assert.Equal(0x1234u, ins);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetEXTIOState(0x5));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetLouverWithTimer(true, 45));
					Assert.True(stub.LouversOpening);
					Assert.Equal(45u, stub.LouverSeconds);

					Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetPayloadData(out LoadbankPayloadData lpd));
					Assert.Equal(0u, lpd.Alarms);
					Assert.Equal(0x5u, lpd.ExtendedOutputsBits);
					Assert.Equal(0x30u, lpd.IO);

					// A zeroed reply sized for a 4-byte lead plus two records of NeedSize must
					// parse into exactly 2 probe entries.
					stub.ForceReply(11716, 11717, new byte[4 + 2 * PROBE_STATUS_MSG.NeedSize]);
					var probes = new List<PROBE_STATUS_MSG>();
					using (var sock = lb.GiveMeAnotherSocket(false))
						Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.GetTemperatureStatuses(sock, probes));
					Assert.Equal(2, probes.Count);
				} finally { lb.StopThread(); }
			}
		}

		/// <summary>
		/// Takes the first value ByteManip.ConvertFromNET returns for noon on the date, the form
		/// the stub's log records keep in Time.
		/// </summary>
		static uint Unix(int y, int m, int d) { return ByteManip.ConvertFromNET(new DateTime(y, m, d, 12, 0, 0))[0]; }

		[Fact]
		public void ReadsAndClearsLogsOverASecondSocket() {
			using (var stub = Stub())
			{
				// System entries are one second apart; for the meter and peripheral logs, i%3 and
				// i/3 place i=0..2 on March 4, 5 and 6 and i=3..5 on March 11, 12 and 13.
				for (int i = 0; i < 6; i++) {
					stub.SysLog.Add(new LoadbankStub.Rec() { Time = Unix(2024, 3, 1) + (uint)i, Text = "event " + i });
					// three entries in week 10 of 2024 (March 4-6), three in week 11 (March 11-13)
					stub.MeterLog.Add(new LoadbankStub.Rec() { Time = Unix(2024, 3, 4 + i % 3 + 7 * (i / 3)), Value = 470 + i });
					stub.PeriphLog.Add(new LoadbankStub.Rec() { Time = Unix(2024, 3, 4 + i % 3 + 7 * (i / 3)), Value = 20 + i });
				}
				var lb = Connect(stub);
				try {
					// Date-range reads ask only for this week, so just the first three meter and
					// peripheral records (470 to 472 and 20 to 22) should come back.
					var week10 = new List<YearWeekNumPair>() { new YearWeekNumPair() { Year = 2024, WeekNumber = 10 } };
					var ct = CancellationToken.None;

					// The plain and bulk reads must both return all six messages in order, and the
					// clear over a second socket empties the stub's log.
					Assert.Equal(Enumerable.Range(0, 6).Select(i => "event " + i), lb.GetSysLogs(null).Select(e => e.Message));
					var bulk = new List<LogEntry2>();
					lb.GetSysLogsBulk(bulk, null, ct);
					Assert.Equal(Enumerable.Range(0, 6).Select(i => "event " + i), bulk.Select(e => e.Message));
					using (Socket s2 = lb.GiveMeAnotherSocket(true)) Assert.Equal(ResultStatus.CALL_IS_OK, lb.ClearSysLog(s2));
					Assert.Empty(stub.SysLog);

					var meter = new List<MeterLogEntry>();
					lb.GetMeterLogsCancellable(meter, null, ct);
					Assert.Equal(new float[] { 470, 471, 472, 473, 474, 475 }, meter.Select(m => m.voltsAB.avg));
					// Each CSV line must have as many fields as the header.
					Assert.Equal(MeterLogEntry.CSVHeaderLine().Split(',').Length, meter[0].__ToCSVLine().Split(',').Length);
					meter.Clear();
					lb.GetMeterLogsByDateRange(meter, null, ct, week10);
					Assert.Equal(new float[] { 470, 471, 472 }, meter.Select(m => m.totalWatts.max));
					Assert.Equal(1, lb.ClearMeterLogs(null));
					Assert.Empty(stub.MeterLog);

					var periph = new List<PeriphLogEntry>();
					lb.GetPeriphLogsByDateRange(periph, null, ct, week10);
					Assert.Equal(new float[] { 20, 21, 22 }, periph.Select(p => p.Readings[7].avg));
					Assert.Equal(1, lb.ClearPeriphLogs(null));
					Assert.Empty(stub.PeriphLog);
					// After all these reads and clears, the main connection is still up.
					Assert.True(lb.SocketConnected);
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void FlashesFirmware() {
			using (var stub = Stub())
			{
				// The two 256-byte writes end at 0x4200, so the 513-byte read expects a, then
				// reversed a, then 0xFF where the preset 0x11 sat, which shows the erase covered
				// that byte.
				stub.Flash[0x4200] = 0x11;
				var lb = Connect(stub, async: false);
				try {
					byte[] a = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray(), b = a.Reverse().ToArray();
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetFlashProgramState(true));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.EraseFlashBlock(0x4000));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SendFlashProgram(0x4000, a));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SendFlashProgram(0x4100, b));
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetFlashProgramState(false));
					Assert.Equal(a.Concat(b).Concat(new byte[] { 0xFF }), stub.ReadFlash(0x4000, 513));
					// The value given to SetFlashProgramState2 must reach the stub as FlashCrc,
					// and SystemReboot must be counted exactly once.
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetFlashProgramState2(true, 0xC0FFEE));
					Assert.Equal(0xC0FFEEu, stub.FlashCrc);
					Assert.Equal(ResultStatus.CALL_IS_OK, lb.SystemReboot());
					Assert.Equal(1, stub.Reboots);
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void EmulatorCommands() {
			// BoardGeneration EMU makes the model report isEmulator, and the two fail counts set
			// here come back from GetExpanderFailCounts.
			using (var stub = Stub(s => { s.BoardGeneration = (uint)BoardRevision.EMU; s.Version = "3.0.2.0"; s.WriteFailCount = 4; s.ReadFailCount = 2; }))
			{
				var lb = Connect(stub);
				try {
					Assert.True(lb.LastModel.isEmulator);
					// The static emulator helpers take the connection itself, while the tap
					// position, fail counts and payload below go through a second socket.
					Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.GetEmulatorConfig(lb, out EmulatorConfigTCP cfg));
					Assert.Equal(480f, cfg.NominalVoltage);
					cfg.NominalVoltage = 600f;
					cfg.FanPowerKW = 2.5f;
					Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.SetEmulatorConfig(lb, cfg));
					Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.SetEmulatorVoltage(lb, 277f));
					Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.SetEmulatorRMSFudge(lb, true, 1.05f));
					using (Socket s2 = lb.GiveMeAnotherSocket(true))
					{
						Assert.Equal(ResultStatus.CALL_IS_OK, lb.SetEmulatorTapPosition(s2, 3));
						Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetExpanderFailCounts(s2, out uint wfc, out uint rfc));
						Assert.Equal(new uint[] { 4, 2 }, new[] { wfc, rfc });
						Assert.Equal(ResultStatus.CALL_IS_OK, lb.GetPayloadData(s2, out LoadbankPayloadData lpd, false));
						Assert.Equal(277f, lpd.VoltsAB);
					}
					LoadbankTCPThreadConnection.GetEmulatorConfig(lb, out cfg);
					// Reading the config again shows the set config, the tap position and the
					// fudge flag and factor all stuck.
					Assert.Equal(new object[] { 600f, 2.5f, 3, 1, 1.05f }, new object[] { cfg.NominalVoltage, cfg.FanPowerKW, cfg.TapPositionWhenNotFromIO, cfg.useRMSFudge, cfg.RMSFudge });
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void IsolatedCallsOnPort5767() {
			// No Port is set, so the stub listens on its default port, which the Isolated calls
			// reach with just the address; each reports its error through err.
			using (var stub = new LoadbankStub() { Serial = "ISO-5767" }.Start())
			{
				LoadbankModelData lmd = LoadbankTCPThreadConnection.IsolatedGetLoadbankModelData(IPAddress.Loopback, out int err);
				Assert.Equal(0, err);
				Assert.Equal("ISO-5767", lmd.SerialNumber);
				ArbitraryStorage st = LoadbankTCPThreadConnection.IsolatedGetArbitraryStorage(IPAddress.Loopback, out err);
				Assert.Equal(stub.Storage.ToBytes(), st.RawData);
				Assert.Equal(ResultStatus.CALL_IS_OK, LoadbankTCPThreadConnection.IsolatedPageUnit(IPAddress.Loopback, 20, out err));
				Assert.Equal(20u, stub.PageSeconds);
			}
		}

		[Fact]
		public void NoticesLossReconnectsAndStops() {
			using (var stub = Stub())
			{
				var lb = Connect(stub);
				var back = new ManualResetEventSlim();
				string serial = null;
				lb.ReconnectedMessage += (o, e) => { serial = e.SerialNumber; back.Set(); };
				try {
					// The loss must be noticed within 10 seconds; after Start the connection
					// reconnects by itself and raises ReconnectedMessage with the serial and a
					// freshly parsed model.
					stub.Stop();
					Until(() => !lb.SocketConnected, 10000);
					stub.Start();
					Assert.True(back.Wait(8000), "no ReconnectedMessage");
					Assert.Equal(stub.Serial, serial);
					Assert.Equal(ValidParseEnum.TRUE, lb.LastModel.ValidParse);

					// Disconnect drops the socket; the thread state is checked only after
					// StopThread, and the stub must then count no clients.
					lb.Disconnect();
					Until(() => !lb.SocketConnected);
				} finally { lb.StopThread(); }
				Assert.Equal(System.Threading.ThreadState.Stopped, lb.TheThreadState);
				Until(() => stub.ClientCount == 0);
			}
		}

		[Fact]
		public void NoDeviceGivesFailureStatuses() {
			// Nothing listens on 15766, yet the connect sequence still signals done, leaving the
			// socket down and the model unparsed; each later call then gives its own failure
			// status, and the temperature comes back as NaN.
			var lb = Connect(null, async: false, port: 15766);
			try {
				Assert.False(lb.SocketConnected);
				Assert.Equal(ValidParseEnum.FALSE, lb.LastModel.ValidParse);
				Assert.Equal(ResultStatus.CALL_IS_NO_BYTES_READ, lb.SetLoadPower(1000, 0, 0));
				Assert.Equal(ResultStatus.CALL_IS_WRONG_RESPONSE, lb.GetBoardTemperature(out float t));
				Assert.True(float.IsNaN(t));
				Assert.Empty(lb.GetSysLogs(null));
				Assert.False(lb.SocketConnected);
				Assert.Equal(ResultStatus.CALL_IS_DEFAULT, LoadbankTCPThreadConnection.GetEmulatorConfig(lb, out _));
			} finally { lb.StopThread(); }
			// With nothing on the default port, the isolated calls fail too: the model is
			// unparsed, err is non-zero and IsolatedPageUnit returns CALL_IS_DEFAULT.
			Assert.Equal(ValidParseEnum.FALSE, LoadbankTCPThreadConnection.IsolatedGetLoadbankModelData(IPAddress.Loopback, out int err).ValidParse);
			Assert.NotEqual(0, err);
			Assert.Equal(ResultStatus.CALL_IS_DEFAULT, LoadbankTCPThreadConnection.IsolatedPageUnit(IPAddress.Loopback, 5, out err));
		}

		// Rules the jobs rest on.

		[Theory]
		[InlineData(BoardRevision.GEN1, "1.0.4", 1, 48, false, new uint[] { GetModel, GetPayload, GetConfig, GetDate, SetDate })]
		[InlineData((BoardRevision)0, "1.1.9", 1, 0, false, new uint[] { GetModel, GetStorage, GetPayload, GetConfig, GetDate })]
		[InlineData(BoardRevision.GEN5, "2.0.5", 1, 48, true, new uint[] { GetModel, GetStorage, GetBootloader, GetPeriphConfig, GetPayload, GetConfig, GetDate, SetDate })]
		[InlineData(BoardRevision.GEN6, "4.0.1", 23, 0, false, new uint[] { GetModel, GetStorage, GetBootloader, GetLbInfo, GetPayload, GetConfig, GetDate })]
		[InlineData(BoardRevision.GEN5, "2.0.8", 24, 0, false, new uint[] { GetModel, GetStorage, GetBootloader, SetOpVolts, GetPeriphConfig, GetPayload, GetConfig, GetDate })]
		public void ConnectSequenceFollowsBoardGenerationAndModel(BoardRevision gen, string version, int model, int clockHoursOff, bool rtcEvent, uint[] expected) {
			// A generation of 0 leaves the stub's BoardGeneration unset; SetDate is expected only
			// in the rows with a 48-hour clock offset, and TimeResetOnRTC only in the GEN5 2.0.5
			// row, not the GEN1 one.
			using (var stub = Stub(s => { s.BoardGeneration = gen == 0 ? (uint?)null : (uint)gen; s.Version = version; s.Model = model; s.ClockOffset = TimeSpan.FromHours(clockHoursOff); }))
			{
				int rtc = 0;
				var lb = Connect(stub, async: false, hook: c => c.TimeResetOnRTC += (o, e) => rtc++);
				try {
					Assert.Equal(expected, stub.ReceivedCopy());
					Assert.Equal(rtcEvent, rtc == 1);
					// The stub's clock must end within an hour of UTC, which in the 48-hour rows
					// holds only if SetDate corrected it.
					Assert.InRange(Math.Abs((stub.Clock - DateTime.UtcNow).TotalHours), 0, 1);
					Assert.Equal(ValidParseEnum.TRUE, lb.LastModel.ValidParse);
					Assert.Equal((uint)gen, lb.LastModel.PureBoardGeneration);
				} finally { lb.StopThread(); }
			}
		}

		[Theory]
		// the node's status passes through
		[InlineData(13000u, 13001u, -2, 4, "SetLoadPower", ResultStatus.CALL_IS_MAXRECORD)]
		[InlineData(12006u, 12007u, 1, 4, "EraseFlash", ResultStatus.CALL_IS_ERASEBLOCK_DONE)]
		// a reply to another command
		[InlineData(13000u, 13003u, 0, 4, "SetLoadPower", ResultStatus.CALL_IS_WRONG_RESPONSE)]
		[InlineData(11600u, 11603u, 0, 8, "BoardTemp", ResultStatus.CALL_IS_WRONG_RESPONSE)]
		// empty and short replies
		[InlineData(13000u, 13001u, 0, 0, "SetLoadPower", ResultStatus.CALL_IS_NO_BYTES_READ)]
		[InlineData(10110u, 10111u, 0, 0, "Payload", ResultStatus.CALL_IS_NO_BYTES_READ)]
		[InlineData(10110u, 10111u, 0, 43, "Payload", ResultStatus.CALL_IS_FAIL)]
		[InlineData(10112u, 10113u, 0, 73, "Model", ResultStatus.CALL_IS_FAIL)]
		[InlineData(11600u, 11601u, 0, 4, "BoardTemp", ResultStatus.CALL_IS_FAIL)]
		[InlineData(11604u, 11605u, 0, 5, "Pal", ResultStatus.CALL_IS_FAIL)]
		[InlineData(55022u, 55023u, 0, 4, "FailCounts", ResultStatus.CALL_IS_FAIL)]
		[InlineData(55006u, 55007u, 0, 12, "EmuConfig", ResultStatus.CALL_IS_FAIL)]
		public void SyncCallsMatchRepliesAndReadStatus(uint request, uint reply, int status, int length, string call, ResultStatus expected) {
			using (var stub = Stub())
			{
				var lb = Connect(stub, async: false);
				try {
					byte[] payload = new byte[length];
					// status fills the first 4 bytes of a payload that is length bytes long, cut
					// short when length is under 4, so length 0 sends an empty reply.
					Array.Copy(BitConverter.GetBytes(status), payload, Math.Min(4, length));
					stub.ForceReply(request, reply, payload);
					ResultStatus rs;
					switch (call) {
						case "SetLoadPower": rs = lb.SetLoadPower(1000, 0, 0); break;
						case "EraseFlash": rs = lb.EraseFlashBlock(0); break;
						case "BoardTemp": rs = lb.GetBoardTemperature(out _); break;
						case "Payload": rs = lb.GetPayloadData(out _); break;
						case "Model": rs = lb.GetModelData(out _); break;
						case "Pal": rs = lb.GetPalVersion(out _); break;
						case "FailCounts": rs = lb.GetExpanderFailCounts(out _, out _); break;
						default: rs = lb.GetEmulatorConfig(out _); break;
					}
					Assert.Equal(expected, rs);
					// The last command the stub received must be the request, which shows the call
					// did send it before judging the reply.
					Assert.Equal(request, stub.ReceivedCopy().Last());
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void ASetWhileTheLastIsInFlightIsNotSentAndLeavesItsWaiter() {
			using (var stub = Stub())
			{
				var lb = Connect(stub);
				try {
					// While the first SetLoadPower and SetIOState wait for replies, the second
					// calls return CALL_IS_DEFAULT and are not sent; so second stays at 2, and
					// LastPayload ends with the first values, 50000 and 0x31.
					CountdownEvent first = new CountdownEvent(2), second = new CountdownEvent(2);
					Assert.Equal(ResultStatus.CALL_IS_ASYNC, lb.SetLoadPower(50000, 0, 0, first));
					Assert.Equal(ResultStatus.CALL_IS_DEFAULT, lb.SetLoadPower(70000, 0, 0, second));
					Assert.Equal(ResultStatus.CALL_IS_ASYNC, lb.SetIOState(0x31, 0, first));
					Assert.Equal(ResultStatus.CALL_IS_DEFAULT, lb.SetIOState(0x10, 0, second));
					Assert.True(first.Wait(3000));
					Assert.Equal(2, second.CurrentCount);
					Assert.Equal(50000, lb.LastPayload.cmdwatts);
					Assert.Equal(0x31u, lb.LastPayload.IO);
				} finally { lb.StopThread(); }
			}
		}

		[Fact]
		public void ReadExactCountsTheBytesReadBeforeATimeout() {
			// Port 0 lets the system pick a free port; ReadExact asks for 8 bytes but only 3 are
			// sent, so after the 300 ms timeout it must return 3 rather than 0.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			using (var c = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
				c.Connect((IPEndPoint)l.LocalEndpoint);
				using (var server = l.AcceptSocket()) {
					server.Send(new byte[] { 1, 2, 3 });
					Assert.Equal(3, Communication.ReadExact(c, 8, TimeSpan.FromMilliseconds(300), out byte[] data));
					Assert.Equal(new byte[] { 1, 2, 3 }, data.Take(3));
				}
			}
			l.Stop();
		}

		[Fact]
		public void AsyncSetRepliesCarryTheNodeStatus() {
			using (var stub = Stub())
			{
				var lb = Connect(stub);
				try {
					// A -1 status on the IO reply gives CALL_IS_FAIL, yet the waiter is still
					// signalled, IO stays 0 and isBusy_SettingLoad is cleared.
					var cde = new CountdownEvent(1);
					stub.ForceReply(11210, 11211, BitConverter.GetBytes(-1));
					var io = Await(lb, lbCMDS.LBCMD_SET_SOFTIOSTATE, () => lb.SetIOState(0x30, 0, cde));
					Assert.Equal(ResultStatus.CALL_IS_FAIL, io.EventObject);
					Assert.True(cde.Wait(1000));
					Assert.Equal(0u, lb.LastPayload.IO);
					Assert.False(lb.isBusy_SettingLoad);

					// A 2-byte reply to the config set is too short to hold a status and comes
					// back as CALL_IS_FAIL.
					stub.ForceReply(11212, 11213, new byte[2]);
					Assert.Equal(ResultStatus.CALL_IS_FAIL, Await(lb, lbCMDS.LBCMD_SET_CONFIG, () => lb.SetLoadbankConfig(lb.LastConfig)).EventObject);
				} finally { lb.StopThread(); }
			}
		}
	}
}
