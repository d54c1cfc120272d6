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
		static int nextPort = 15767;
		const uint GetModel = 10112, GetPayload = 10110, GetConfig = 10212, GetDate = 11300, SetDate = 11302,
			GetStorage = 11214, GetBootloader = 11606, GetLbInfo = 10214, SetOpVolts = 11724, GetPeriphConfig = 11350;

		static LoadbankStub Stub(Action<LoadbankStub> settings = null) {
			var s = new LoadbankStub() { Port = Interlocked.Increment(ref nextPort) };
			settings?.Invoke(s);
			return s.Start();
		}

		static LoadbankTCPThreadConnection Connect(LoadbankStub s, bool async = true, int port = 0) {
			var done = new AutoResetEvent(false);
			var lb = new LoadbankTCPThreadConnection(null, "127.0.0.1", (ushort)(port != 0 ? port : s.Port), async, done);
			Assert.True(done.WaitOne(5000), "connect sequence did not finish");
			return lb;
		}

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
			EventHandler<LoadbankEventArgs> h = (o, e) => {
				if (got == null && e.EventType == type && (match == null || match(e.EventObject))) { got = e; ev.Set(); }
			};
			lb.AsyncResult += h;
			try { act(); Assert.True(ev.Wait(3000), "no AsyncResult " + type); }
			finally { lb.AsyncResult -= h; }
			return got;
		}

		[Fact]
		public void Job1_ConnectsAndPolls() {
			using (var stub = Stub(s => { s.Serial = "LB-1234"; s.Volts = 480f; }))
			{
				var lb = Connect(stub);
				try {
					Assert.Equal("LB-1234", lb.LastModel.SerialNumber);
					Assert.Equal((int)SupportedHWConfigs.LPH100, lb.LastModel.iModel);
					Assert.Equal(BoardRevision.GEN5, lb.LastModel.TheBoardGeneration);
					Assert.Equal(ValidParseEnum.TRUE, lb.LastPayload.ValidParse);
					Assert.Equal(480f, lb.LastPayload.VoltsAB);
					Assert.Equal("LB-1234", lb.LastConfig.RxSerialNumber);
					Assert.Equal(11u, lb.LastConfig.ConfigVersion);

					stub.Alarms = 0x40;
					var e = Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => { });
					Assert.Equal(0x40u, ((LoadbankPayloadData)e.EventObject).Alarms);
					Assert.Equal(0x40u, lb.LastPayload.Alarms);
					DateTime first = lb.LastPayloadResponse;
					Await(lb, lbCMDS.LBCMD_GET_PAYLOADDATA, () => { });
					Assert.InRange((lb.LastPayloadResponse - first).TotalSeconds, 0.9, 1.5);
				} finally { lb.StopThread(); }
			}
		}
	}
}
