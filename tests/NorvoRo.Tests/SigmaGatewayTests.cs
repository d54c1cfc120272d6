/*
 * Runs SigmaTCPThreadConnection against a SigmaGatewayStub on loopback through five jobs: gateway
 * detection, connect and poll with reconnect, load writes, setup writes, and one-shot register
 * reads and writes. After those, it checks the Modbus framing, word order, short-reply handling
 * and gateway-acceptance rules directly. The connection polls and writes on its own thread, so
 * tests either wait on its events or use Until to re-read conn.Last* and the stub's registers
 * until they match. Every test that starts a connection stops its thread in a finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using NorvoRo.Loadbank;
using NorvoRo.Modbus;
using NorvoRo.Stubs;
using Velterex.SigmaAPI;
using Xunit;

namespace NorvoRo.Tests {
	// Sigma gateway jobs over Modbus TCP against SigmaGatewayStub on 127.0.0.1.
	public class SigmaGatewayTests {
		/// <summary>
		/// The port is handed to the stub unchanged, and callers read gw.Port afterwards instead of
		/// relying on the value they passed, as the free-port step in job 1 does.
		/// </summary>
		static SigmaGatewayStub Gateway(int port = 0, int loadbanks = 2) {
			return new SigmaGatewayStub { Port = port, LoadbankCount = loadbanks }.Start();
		}

		/// <summary>
		/// Polls every 15 ms against a wall-clock deadline and fails with the given text once it
		/// passes. The condition is evaluated before the first sleep, so a value that is already
		/// true returns at once.
		/// </summary>
		static void Until(Func<bool> done, string what, int ms = 5000) {
			var end = DateTime.Now.AddMilliseconds(ms);
			while (!done()) {
				Assert.True(DateTime.Now < end, "timed out waiting for " + what);
				Thread.Sleep(15);
			}
		}

		/// <summary>
		/// Uses an absolute tolerance of 1e-6 so that scaled doubles can be compared inside Until
		/// conditions, where Assert.Equal's precision argument is not available.
		/// </summary>
		static bool Near(double a, double b) { return Math.Abs(a - b) < 1e-6; }

		/// <summary>
		/// Returns only after at least one ReadingsRefreshed, so that LastGlobalPayload and the
		/// other Last* values have been filled before the caller reads or writes anything.
		/// </summary>
		static SigmaTCPThreadConnection Connect(SigmaGatewayStub gw, ManualResetEvent refreshed) {
			// The first constructor, on the stand-in's own (non-502) port.
			var conn = new SigmaTCPThreadConnection(null, IPAddress.Loopback, (ushort)gw.Port);
			conn.ReadingsRefreshed += (s, e) => refreshed.Set();
			// Stops the thread before failing, because callers only enter their try/finally after
			// Connect returns.
			if (!refreshed.WaitOne(5000)) { conn.StopThread(); Assert.Fail("no ReadingsRefreshed"); }
			return conn;
		}

		// ---- Job 1: is it a gateway ----
		[Fact]
		public void IsolatedTestForSigmaGatewaySaysYesForTheGatewayNoForOldFirmwareAndFailsCleanlyWithNoListener() {
			int freePort;
			// The detection payloads below set no port, so the stub has to listen on
			// SIGMA_SOFTWARE_PORT for detection to reach it.
			using (var gw = Gateway(SigmaTCPThreadConnection.SIGMA_SOFTWARE_PORT)) {
				var yes = new SigmaTCPThreadConnection.SigmaGatewayTestPayload { ip = IPAddress.Loopback };
				SigmaTCPThreadConnection.IsolatedTestForSigmaGateway(yes);
				Assert.Null(yes.AnyException);
				Assert.True(yes.IsASigmaGateway);
				Assert.Equal(1.10, yes.sigver.GatewaySoftwareVersion, 9);
				Assert.Equal("021EC0001200", yes.MAC); // map 5: the global block's MAC

				// Register 0 holds firmware ×100. At 104 the version check fails while setup still
				// passes, which matches the firmware-105 minimum tested at the end of this class.
				gw.Set(0, 104); // firmware 1.04
				var old = new SigmaTCPThreadConnection.SigmaGatewayTestPayload { ip = IPAddress.Loopback };
				SigmaTCPThreadConnection.IsolatedTestForSigmaGateway(old);
				Assert.False(old.VerPasses);
				Assert.True(old.SetupPasses);
				Assert.False(old.IsASigmaGateway);
			}
			// Starts a stub and disposes it only to obtain a port with no listener, so connecting
			// there gives a socket error code rather than an exception.
			using (var gw = Gateway()) freePort = gw.Port;
			var none = new SigmaTCPThreadConnection.SigmaGatewayTestPayload { ip = IPAddress.Loopback, port = (ushort)freePort };
			SigmaTCPThreadConnection.IsolatedTestForSigmaGateway(none);
			Assert.Null(none.AnyException);
			Assert.NotEqual(0, none.SocketErrorCode);
			Assert.False(none.IsASigmaGateway);
		}

		// ---- Job 2: connect and poll ----
		[Fact]
		public void ConnectReadsVersionDeviceIdAndChildrenAndThePollReportsTheRegistersScaled() {
			// Three loadbanks, so that LastChildren should reach exactly three entries with
			// consecutive MACs.
			using (var gw = Gateway(0, 3))
			using (var setup = new AutoResetEvent(false))
			using (var refreshed = new ManualResetEvent(false)) {
				// Values are stored scaled: 4805 / 10 = 480.5 V, 12345 / 100 = 123.45 A, 15025 /
				// 100 = 150.25 kW, as asserted after the first refresh.
				gw.Set32(4013, 4805);     // VoltsAB x10
				gw.Set32(4037, 12345);    // CurrentA x100
				gw.Set32(4045, 15025);    // TotalWatts, kW x100
				gw.Set32(4009, 0x8000 | 0x0040 | 0x0004 | 0x0001); // + LoadOn
				gw.Set32(4011, 0x0400);   // FlowSensorFailActive
				// 777 / 100 = 7.77 A, which the test reads back as LastChildren[1].CurrentB.
				gw.Set32(4239, 777);      // child 1 CurrentB x100
				// The second constructor: its wait handle is signalled after setup.
				var conn = new SigmaTCPThreadConnection(null, "127.0.0.1", (ushort)gw.Port, true, setup);
				// The finally block stops the polling thread even when an assertion fails partway
				// through.
				try {
					conn.ReadingsRefreshed += (s, e) => refreshed.Set();
					// The setup handle is checked before the first refresh, so version and device
					// ID are asserted as soon as setup completes.
					Assert.True(setup.WaitOne(5000), "tware never signalled");
					Assert.True(conn.doneWithSetup);
					Assert.Equal(5, conn.LastVersion.ModbusMapVersion);
					Assert.Equal("VX", conn.LastVersion.strVendorID);
					Assert.Equal("Velterex/SigmaGateway/1.10", string.Join("/", conn.LastModbusDeviceID.aryDeviceInfoObjects.Select(o => o.Value)));

					Assert.True(refreshed.WaitOne(5000), "no ReadingsRefreshed");
					var p = conn.LastGlobalPayload;
					Assert.Equal(480.5, p.VoltsAB, 9);
					Assert.Equal(123.45, p.CurrentA, 9);
					Assert.Equal(150.25, p.KW, 9);
					Assert.True(p.StatusCheck(SigmaStatusFlags.LoadOn) && p.StatusCheck(SigmaStatusFlags.MasterLoadOn));
					Assert.Equal(SigmaAlarmFlags.FlowSensorFailActive, p.Alarms);
					Assert.Equal(SigmaAlarmFlags.FlowSensorFailActive, conn.LastLatchedAlarms);
					Assert.Equal("021EC0001201", conn.LastPrimaryLB.MAC);
					Assert.Equal(SigmaSensorType.Inlet_Temp, conn.LastGlobalSensors.Sensors[1].SensorType);
					Assert.Equal(72.5, conn.LastGlobalSensors.Sensors[1].Value, 9);

					// Children can arrive after the first refresh, so their count is polled rather
					// than asserted once.
					Until(() => conn.LastChildren.Length == 3, "three children");
					Assert.Equal(new[] { "021EC0001201", "021EC0001202", "021EC0001203" }, conn.LastChildren.Select(c => c.MAC));
					Assert.Equal(7.77, conn.LastChildren[1].CurrentB, 9);
					Assert.Equal("SigmaG_1200", conn.SerialNumber);

					// The gateway goes away and comes back on the same port.
					var back = new ManualResetEvent(false);
					conn.ReconnectedMessage += (s, e) => back.Set();
					// Disposes the stub and waits a second before restarting it on the same port.
					// KW is then changed to 999 so that 9.99 can only come from the restarted
					// stub, not from a stale payload.
					gw.Dispose();
					Thread.Sleep(1000);
					using (var again = Gateway(gw.Port, 3)) {
						again.Set32(4045, 999);
						// The wait is longer than elsewhere because the connection has to notice
						// the loss and reconnect first.
						Assert.True(back.WaitOne(15000), "no ReconnectedMessage");
						Until(() => Near(conn.LastGlobalPayload.KW, 9.99), "the restarted gateway's registers");
					}
				} finally { conn.StopThread(); }
			}
		}

		// ---- Job 3: set the load ----
		[Fact]
		public void LoadTriggersWriteTheLoadRegistersAndTheNextPollReadsThemBack() {
			using (var gw = Gateway())
			using (var refreshed = new ManualResetEvent(false)) {
				var conn = Connect(gw, refreshed);
				try {
					// Each argument is written as a 32-bit value ×100, high word first, across
					// 4057–4062: 12.34→1234, 5→500, 1.5→150. It also sets the hold flag at 90 and
					// leaves the accept flag at 89 at 0.
					conn.SelectRequestedLoad(12.34, 5, 1.5);
					Until(() => gw.Get(4058) != 0, "load registers");
					Assert.Equal(new ushort[] { 0, 1234, 0, 500, 0, 150 }, Enumerable.Range(4057, 6).Select(a => gw.Get((ushort)a)));
					Assert.Equal(1, gw.Get(90)); // load-sync hold
					Assert.Equal(0, gw.Get(89)); // not accepted yet
					// The 12.34 kW written above is reported back as 12340 watts.
					Until(() => Near(conn.LastGlobalPayload.RequestedWatts, 12340), "requested kW read back");
					Assert.Equal(3500, conn.LastGlobalPayload.RequestedVAR, 6);

					// Apply sets register 89 to 1, and the following lines wait for the poll to
					// show accept and sync as 1 in LastLoadSync.
					conn.TriggerApplyLoad();
					Until(() => gw.Get(89) == 1, "accept");
					Until(() => conn.LastLoadSync.ValidParse == ValidParseEnum.TRUE && conn.LastLoadSync.LoadAcceptReject == 1 && conn.LastLoadSync.LoadAcceptSync == 1, "load sync polled");
					conn.TriggerRejectLoad();
					Until(() => gw.Get(89) == 0, "reject");

					// 1.15 becomes 115 at 4058 and 33.3 becomes 3330 at 4062, with accept at 89
					// set in the same step.
					conn.TriggerSetLoad(1.15, 0, 33.3); // to the nearest hundredth
					Until(() => gw.Get(89) == 1 && gw.Get(4058) == 115, "set load");
					Assert.Equal(3330, gw.Get(4062));
					Until(() => Near(conn.LastGlobalPayload.RequestedWatts, 1150), "set load read back");
				} finally { conn.StopThread(); }
			}
		}

		// ---- Job 4: gateway setup ----
		[Fact]
		public void SetupTriggersWriteTapModeWatchdogUnitsScanAndLocate() {
			using (var gw = Gateway())
			using (var refreshed = new ManualResetEvent(false)) {
				var conn = Connect(gw, refreshed);
				try {
					conn.SetOperatingTAP(240, 50);
					conn.Set3PConnectionMode(5);
					conn.SetWatchdogTimeout(30);
					conn.TriggerSetFreedomUnit(true);
					conn.TriggerScan();
					conn.SetLocateEnabled(1);
					// Register 4007 holds 0x0103 with the freedom unit on and 0x0003 after it is
					// turned off, so 0x0100 is the bit this trigger toggles.
					Until(() => gw.Get(4079) == 1 && gw.Get(8) == 9 && gw.Get(4007) == 0x0103, "setup writes");
					Assert.Equal(new ushort[] { 240, 50, 5, 2, 30 }, Enumerable.Range(4002, 5).Select(a => gw.Get((ushort)a)));

					// Waits for the poll to reflect locate and SI units before the asserts below
					// read the payload.
					Until(() => conn.LastGlobalPayload.LoadbankIdentify == 1 && conn.LastGlobalPayload.GlobalSensorUnitIsSI, "setup read back");
					var p = conn.LastGlobalPayload;
					Assert.Equal(240, p.OperatingVolts);
					Assert.Equal(50, p.OperatingFrequency);
					// Connection mode 5, written to 4004 above, is reported as SinglePhaseA_C.
					Assert.Equal(SigmaConnectionModeType.SinglePhaseA_C, p.ConnectionMode);
					Assert.Equal(30, p.SystemWatchdogSeconds);
					// Celsius from the gateway: the poll converts temperatures back (72.5 C = 162.5 F).
					Until(() => Near(conn.LastGlobalSensors.Sensors[1].Value, 162.5), "converted sensor");

					// The child's locate register, 4279, is 200 above the global one at 4079, the
					// same spacing as child CurrentB at 4239 earlier.
					conn.SetLocateEnabled(1, 2); // child 2 of the gateway = loadbank index 1
					Until(() => gw.Get(4279) == 1, "child locate");
					conn.TriggerSetFreedomUnit(false);
					Until(() => gw.Get(4007) == 0x0003, "Fahrenheit");
				} finally { conn.StopThread(); }
			}
		}

		// ---- Job 5: one-shot register read and write ----
		[Fact]
		public void IsolatedModbusRegisterReadsAndWritesOneRegisterAndReportsAnException() {
			using (var gw = Gateway()) {
				// Register 0 holds the firmware version ×100, so it reads back as 110.
				var rd = new SigmaTCPThreadConnection.ModbusTCPRegisterTask { ip = IPAddress.Loopback, port = (ushort)gw.Port, RegisterAddress = 0 };
				SigmaTCPThreadConnection.IsolatedModbusRegister(rd);
				Assert.Null(rd.AnyException);
				Assert.Equal(110u, rd.RegisterData);

				// A 32-bit write in the default word order puts the high word 0x0001 at 4057 and
				// 0x2345 at 4058.
				var wr = new SigmaTCPThreadConnection.ModbusTCPRegisterTask { ip = IPAddress.Loopback, port = (ushort)gw.Port, RegisterAddress = 4057, DoAWriteNotARead = true, is32Bit = true, RegisterData = 0x00012345 };
				SigmaTCPThreadConnection.IsolatedModbusRegister(wr);
				Assert.Null(wr.AnyException);
				Assert.Equal(new ushort[] { 0x0001, 0x2345 }, new[] { gw.Get(4057), gw.Get(4058) });

				// With LSR the same two registers read with their words swapped, giving
				// 0x23450001.
				var lsr = new SigmaTCPThreadConnection.ModbusTCPRegisterTask { ip = IPAddress.Loopback, port = (ushort)gw.Port, RegisterAddress = 4057, is32Bit = true, vEndian = Variation.LSR };
				SigmaTCPThreadConnection.IsolatedModbusRegister(lsr);
				Assert.Equal(0x23450001u, lsr.RegisterData);

				// The stub rejects register 50 with Illegal_Data_Address. The read that follows
				// fails too, so RegisterData keeps the 7 written into the task.
				var bad = new SigmaTCPThreadConnection.ModbusTCPRegisterTask { ip = IPAddress.Loopback, port = (ushort)gw.Port, RegisterAddress = 50, DoAWriteNotARead = true, RegisterData = 7 };
				SigmaTCPThreadConnection.IsolatedModbusRegister(bad);
				Assert.Contains("Illegal_Data_Address", bad.AnyException.Message);
				// AnyException is cleared so the next assert can only pass if the read itself
				// reports an error.
				bad.DoAWriteNotARead = false; bad.AnyException = null;
				SigmaTCPThreadConnection.IsolatedModbusRegister(bad);
				Assert.NotNull(bad.AnyException);
				Assert.Equal(7u, bad.RegisterData);
			}
		}

		// ---- Modbus rules the jobs rest on ----
		[Fact]
		public void RequestsFrameWithMbapLengthAndParseBackIntoTheirPdus() {
			// MBAP header: transaction 0x1234, protocol 0, length 6 (unit plus 5 PDU bytes), unit
			// 100 = 0x64, then function 3, address 4000 = 0x0FA0, count 81 = 0x51.
			byte[] rd = ModbusTCP.CreateReadHoldingRequest(0x1234, 100, new ReadHoldingRequestPDU(4000, 81)).ToBytes();
			Assert.Equal("12-34-00-00-00-06-64-03-0F-A0-00-51", BitConverter.ToString(rd));

			var wpdu = new WriteMultipleRequestPDU(4007, 0x0103);
			// Length 9 = unit + function + address(2) + count(2) + byte count(1) + one
			// register(2).
			byte[] wr = ModbusTCP.CreateWriteMultipleRequest(7, 1, wpdu).ToBytes();
			Assert.Equal("00-07-00-00-00-09-01-10-0F-A7-00-01-02-01-03", BitConverter.ToString(wr));

			var m = new ModbusTCP();
			Assert.True(m.ParseBytes(wr, 0));
			var back = Assert.IsType<WriteMultipleRequestPDU>(m.ParseMessageAsRequest());
			Assert.Equal(new object[] { (ushort)4007, (ushort)1, new byte[] { 1, 3 } }, new object[] { back.Address, back.Count, back.Bytes.ToArray() });

			byte[] id = ModbusTCP.CreateReadDeviceIDPDURequest(1, 1, new ReadDeviceIDPDU { CMD = Func.F43_Read_Device_Identification, ReadDeviceIDCode = 1 }).ToBytes();
			Assert.True(m.ParseBytes(id, 0));
			Assert.IsType<ReadDeviceIDPDU>(m.ParseMessageAsRequest());
			// 0x2B with MEI type 0x0D rather than Modbus's device-identification type 0x0E parses
			// to null instead of a request.
			m.Message = new byte[] { 0x2B, 0x0D, 0, 0 }; // another MEI type is not a device-ID request
			Assert.Null(m.ParseMessageAsRequest());
		}

		[Fact]
		public void ResponsesFrameAndParseForReadsWritesDeviceIdAndExceptions() {
			var req = new ModbusTCP();
			req.ParseBytes(ModbusTCP.CreateReadHoldingRequest(9, 100, new ReadHoldingRequestPDU(0, 2)).ToBytes(), 0);

			var res = new ModbusTCP();
			Assert.True(res.ParseBytes(ModbusTCP.CreateHoldingRegisterResponse(9, 100, new byte[] { 0, 110, 0, 5 }).ToBytes(), 0));
			var rd = Assert.IsType<ReadHoldingResponsePDU>(res.ParseMessageAsResponse());
			Assert.Equal(new byte[] { 0, 110, 0, 5 }, rd.Bytes.ToArray());

			// An exception reply sets the high bit of the function (3 → 0x83), carries code 02,
			// and has length 3: unit, function and code.
			byte[] ex = req.ToErrorResponse(ExceptionCode.Illegal_Data_Address).ToBytes();
			Assert.Equal("00-09-00-00-00-03-64-83-02", BitConverter.ToString(ex));
			res.ParseBytes(ex, 0);
			var er = Assert.IsType<ErrorResponsePDU>(res.ParseMessageAsResponse());
			Assert.True(er.isError);
			Assert.Equal(Func.READ_HOLDING_REGISTERS, er.ActualCMD);
			Assert.Equal(ExceptionCode.Illegal_Data_Address, er.Code);

			// A write reply echoes only the address and count, here 89 and 1.
			var wreq = new WriteMultipleRequestPDU(89, 1);
			res.ParseBytes(ModbusTCP.CreateWriteRegisterResponse(3, 1, wreq).ToBytes(), 0);
			var wres = Assert.IsType<WriteMultipleResponsePDU>(res.ParseMessageAsResponse());
			Assert.Equal(new[] { 89, 1 }, new int[] { wres.Address, wres.Count });

			var idr = new ReadDeviceInformationResponsePDU { CMD = 0x2B };
			idr.aryDeviceInfoObjects.Add(new DeviceInfoObject(DeviceInfoObject.ObjectIDEnum.ProductCode, "SG"));
			res.ParseBytes(req.ToResponse(idr).ToBytes(), 0);
			var idb = Assert.IsType<ReadDeviceInformationResponsePDU>(res.ParseMessageAsResponse());
			Assert.Equal("[ProductCode] SG", idb.aryDeviceInfoObjects.Single().ToString());
		}

		[Theory]
		[InlineData(Variation.MSR, "00-01-23-45", 0x00012345u)]
		[InlineData(Variation.LSR, "23-45-00-01", 0x00012345u)]
		[InlineData(Variation.MSR, "FF-FF-FF-FE", 0xFFFFFFFEu)]
		public void ThirtyTwoBitValuesFollowTheRegisterOrder(Variation order, string wire, uint value) {
			// MSR puts the high word first and LSR the low word first. Bytes inside each word stay
			// big-endian, as the 23-45-00-01 case shows.
			byte[] b = abaseModbus.U32ToBytes(value, order);
			Assert.Equal(wire, BitConverter.ToString(b));
			Assert.Equal(value, abaseModbus.ToU32(b, 0, order));
			Assert.Equal(unchecked((int)value), abaseModbus.ToI32(b, 0, order));
			Assert.Equal(1.5f, abaseModbus.ToSingle(abaseModbus.SingleToBytes(1.5f, order), 0, order));
			// Scaled readers: signed amps go negative, the same bytes unsigned do not.
			Assert.Equal(unchecked((int)value) / 100.0, baseSigmaStruct.gI32(abaseModbus.U32ToBytes(value, Variation.MSR), 0, 100.0), 9);
			Assert.Equal(-2, abaseModbus.ToI16(abaseModbus.I16ToBytes(-2), 0));
		}

		[Fact]
		public void ShortRepliesLeaveFramesAndPayloadsUnparsed() {
			var m = new ModbusTCP { TransactionID = 5 };
			// With under seven bytes nothing is read, so TransactionID keeps its 5.
			Assert.False(m.ParseBytes(new byte[] { 0, 1, 0, 0, 0, 6 }, 0)); // under seven bytes
			Assert.Equal(5, m.TransactionID);
			// The header is read (TransactionID becomes 1), but Length 6 needs 12 bytes in total
			// and only 9 are present, so parsing reports false.
			Assert.False(m.ParseBytes(new byte[] { 0, 1, 0, 0, 0, 6, 100, 3, 2 }, 0)); // Length says more
			Assert.Equal(1, m.TransactionID);

			// Byte count claims 14 but only 4 arrive: no bytes taken, the version stays invalid.
			var rd = new ReadHoldingResponsePDU(new byte[] { 3, 14, 0, 110, 0, 5 }, 0);
			// A byte count larger than the data leaves Bytes empty instead of taking a partial
			// register list.
			Assert.Empty(rd.Bytes);
			var v = new SigmaVersion();
			v.ParseBytes(rd.Bytes.ToArray(), 0);
			Assert.NotEqual(ValidParseEnum.TRUE, v.ValidParse);

			var p = new SigmaFullPayload();
			// Two bytes short of ExpectedBytes leaves the payload invalid, with its readings left
			// as NaN.
			p.ParseBytes(new byte[SigmaFullPayload.ExpectedBytes - 2], 0); // 80 registers, not 81
			Assert.NotEqual(ValidParseEnum.TRUE, p.ValidParse);
			Assert.True(double.IsNaN(p.VoltsAB));
		}

		[Theory]
		[InlineData(105, 2, 40, true)]
		[InlineData(104, 2, 60, false)]
		[InlineData(110, 1, 60, false)]
		[InlineData(110, 5, 400, true)]
		[InlineData(110, 5, 39, false)]
		[InlineData(110, 5, 401, false)]
		public void GatewayNeedsFirmware105Map2AndFrequency40To400(ushort firmware, ushort map, ushort hz, bool gateway) {
			var t = new SigmaTCPThreadConnection.SigmaGatewayTestPayload();
			// Builds a version block from firmware, map and ten zero bytes, with nominal volts
			// fixed at 480. The cases place the bounds at firmware 105, map 2 and 40–400 Hz
			// inclusive.
			t.sigver.ParseBytes(abaseModbus.U16ToBytes(firmware).Concat(abaseModbus.U16ToBytes(map)).Concat(new byte[10]).ToArray(), 0);
			t.GlobalPayload.NominalVolts = 480;
			t.GlobalPayload.NominalFrequency = hz;
			Assert.Equal(gateway, t.IsASigmaGateway);
		}
	}
}
