/*
 * Runs the UDP discovery code against local stubs on loopback addresses and waits for the events
 * it raises. Catch gathers events from background threads, and Next returns the first match or
 * times out. Each test adds its handler before sending and removes it in finally, because the
 * scanner events are static and outlive the test. NetworkScanTests share one started scanner
 * through the fixture.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.MDNS;
using NorvoRo.Loadbank.TemperatureDevice;
using NorvoRo.Stubs;
using Xunit;

namespace NorvoRo.Tests {
	/// <summary>Collects events raised on other threads; Next waits for the first that matches.</summary>
	sealed class Catch<T> where T : EventArgs {
		/// <summary>
		/// On fills this from any thread, and Next takes from it.
		/// </summary>
		readonly BlockingCollection<T> q = new BlockingCollection<T>();
		public void On(object sender, T e) { q.Add(e); }
		public T Next(Func<T, bool> match, int ms = 5000) {
			// Events that do not match are taken and dropped, so a later Next never sees them.
			for (DateTime until = DateTime.Now.AddMilliseconds(ms); ;) {
				TimeSpan left = until - DateTime.Now;
				// The remaining time is floored at zero because TryTake rejects other negative
				// timeouts. With ms = 0, only an event already queued can be returned.
				if (!q.TryTake(out T e, left < TimeSpan.Zero ? TimeSpan.Zero : left)) throw new TimeoutException("no matching " + typeof(T).Name);
				if (match(e)) return e;
			}
		}
	}

	/// <summary>UDPLBNetworkScan binds 5770 once per process and cannot start again after StopThread,
	/// so its tests share one run, on the loopback network 127.0.0.1/8 (searches go to 127.255.255.255).</summary>
	public sealed class NetworkScanFixture : IDisposable {
		public static readonly NetworkAndIP Loopback8 = new NetworkAndIP(null, IPAddress.Loopback, IPAddress.Parse("255.0.0.0"));
		public NetworkScanFixture() {
			UDPLBNetworkScan.PreCheckLoadbanksModelData = false; // no TCP 5767/502 follow-up here
			UDPLBNetworkScan.OkToBeAddingMoreUDPLoadbanks = true;
			UDPLBNetworkScan.ResetSettings(new List<NetworkAndIP> { Loopback8 }, new List<IPAddress>(), true);
			UDPLBNetworkScan.Start();
		}
		public void Dispose() { UDPLBNetworkScan.StopThread(); }
	}

	public class NetworkScanTests : IClassFixture<NetworkScanFixture> {
		[Fact]
		public void ScanBroadcastReportsTheLoadbankWithModelAndSerial() {
			var found = new Catch<UDPLoadbankEventArgs>();
			// Subscribed before the stub exists, so no reply can arrive unheard.
			UDPLBNetworkScan.FoundLoadbank += found.On;
			try {
				// The stub listens on every address, answers searches with model 74 and this
				// serial number, and counts the searches it answers.
				using (var lb = new LoadbankSearchStub(IPAddress.Any, 74, "LB-SN-000074")) {
					UDPLBNetworkScan.SendBroadcast();
					UDPLoadbankEventArgs e = found.Next(x => true);
					Assert.Equal(IPAddress.Loopback, e.IP);
					Assert.Equal(74, e.Model);
					Assert.Equal("LB-SN-000074", e.SerialNumber);
					Assert.False(e.CameOverTheBroadcast);
					// The stub answered exactly one search for this one SendBroadcast.
					Assert.Equal(1, lb.SearchesAnswered);
				}
			} finally { UDPLBNetworkScan.FoundLoadbank -= found.On; }
		}

		[Fact]
		public void TemperatureBeaconRaisesTHBeaconWithProbeAndTemperature() {
			var beacons = new Catch<UDPTDBeaconEventArgs>();
			UDPLBNetworkScan.THBeacon += beacons.On;
			try {
				using (new TemperatureDeviceStub(IPAddress.Loopback, NetworkScanFixture.Loopback8._Broadcast, 31, 1, 23.25f)) {
					// The filter on probe 31 skips beacons from any other probe that reach the
					// scanner.
					UDPTDBeaconEventArgs e = beacons.Next(x => x.ProbeID == 31);
					// 23.25 is exact in binary, so the float compares equal after the round trip.
					Assert.Equal(23.25f, e.Temperature);
					Assert.Equal(IPAddress.Loopback, e.IP);
					Assert.True(e.CameOverTheBroadcast);
				}
			} finally { UDPLBNetworkScan.THBeacon -= beacons.On; }
		}

		[Fact]
		public void DnsSdQueryIsAnsweredAndTheSigmaGatewayReported() {
			var mdns = new Catch<UDPMDNSMessageEventArgs>();
			var sigma = new Catch<UDPSigmaGatewayMDNSEventArgs>();
			UDPLBNetworkScan.DNS_SDBroadcast += mdns.On;
			UDPLBNetworkScan.SigmaGatewayMDNS += sigma.On;
			try {
				using (new MdnsResponderStub(IPAddress.Loopback, "_sigma-gateway._tcp.local", "SG-7", 502, "SerialNumber=SG0007")) {
					UDPLBNetworkScan.SendBroadcast();
					// The filter skips messages that have no answers, such as queries, and waits
					// for the stub's reply.
					DNSMessage m = mdns.Next(x => x.Message.AnswerCount > 0).Message;
					Assert.Equal(0x8400, m.Flags);
					Assert.Equal("_services._dns-sd._udp.local", Assert.Single(m.Questions).strDomain);
					DNSAnswer a = Assert.Single(m.Answers);
					Assert.Equal(DnsRecordTypes.DNS_TYPE_PTR, a.RecordType);
					Assert.Equal("_services._dns-sd._udp.local", a.strDomain);
					Assert.Equal("_sigma-gateway._tcp.local", a.recPTR.strLabel);
					// The same reply also raises SigmaGatewayMDNS, which carries the responder's
					// address.
					Assert.Equal(IPAddress.Loopback, sigma.Next(x => true).EndPoint.Address);
				}
			} finally {
				UDPLBNetworkScan.DNS_SDBroadcast -= mdns.On;
				UDPLBNetworkScan.SigmaGatewayMDNS -= sigma.On;
			}
		}
	}

	public class OlderLoadbankScanTests {
		/// <summary>The older scanner sends from 5770 and hears replies there, so the loadbank stand-in sits on
		/// 127.0.0.2 (a loadbank on 127.0.0.1:5770 would take its own reply) and the search is sent to it.</summary>
		[Fact]
		public void OlderScanFindsTheLoadbank() {
			IPAddress lbAt = IPAddress.Parse("127.0.0.2");
			var found = new Catch<UDPLoadbankScan.UDPLoadbankEventArgs>();
			UDPLoadbankScan.OkToBeAddingMoreUDPLoadbanks = true;
			UDPLoadbankScan.ResetSettings(new List<IPAddress> { lbAt }, new List<IPAddress>());
			UDPLoadbankScan.FoundLoadbank += found.On;
			try {
				using (new LoadbankSearchStub(lbAt, 75, "LB-SN-000075")) {
					UDPLoadbankScan.Start();
					UDPLoadbankScan.SendBroadcast();
					UDPLoadbankScan.UDPLoadbankEventArgs e = found.Next(x => true);
					Assert.Equal(lbAt, e.IP);
					// The reply's raw bytes carry the model as a 32-bit integer at offset 8, read
					// here in the host's byte order.
					Assert.Equal(75, BitConverter.ToInt32(e.Data, 8));
				}
			} finally {
				UDPLoadbankScan.FoundLoadbank -= found.On;
				UDPLoadbankScan.Kill(); // frees 5770 for the other tests
			}
		}
	}

	public class MdnsBrowseTests {
		[Fact]
		public void DoServiceBitReturnsEachResponderWithPortTxtAndSerial() {
			const string svc = "_sigma-gateway._tcp.local";
			using (new MdnsResponderStub(IPAddress.Parse("127.0.0.2"), svc, "SG-2", 502, "SerialNumber=SG0002", "Model=Sigma"))
			using (new MdnsResponderStub(IPAddress.Parse("127.0.0.3"), svc, "SG-3", 1502, "SerialNumber= SG0003 ")) {
				// CreateSocket is paired with CloseSocket through finally, so the socket closes
				// even if DoServiceBit throws.
				Socket s = aMDNSbase.CreateSocket(IPAddress.Loopback);
				try {
					LittleServiceBit[] bits = aMDNSbase.DoServiceBit(s, svc, new TransportOptions { msSleepAfterMessage = 50 })
						.OrderBy(b => b.IP.ToString()).ToArray();
					Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, bits.Select(b => b.IP.ToString()));
					Assert.Equal(new ushort[] { 502, 1502 }, bits.Select(b => b.Port));
					Assert.Equal(new[] { "SerialNumber=SG0002", "Model=Sigma" }, bits[0].aryTXT);
					// strDeviceSN is the SerialNumber= value with surrounding spaces removed, so "
					// SG0003 " becomes "SG0003".
					Assert.Equal(new[] { "SG0002", "SG0003" }, bits.Select(b => b.strDeviceSN));
				} finally { aMDNSbase.CloseSocket(s); }
			}
		}
	}

	public class TemperatureDeviceApiTests {
		[Fact]
		public void GetConfigAndSetConfigAgainstTheDevice() {
			using (var td = new TemperatureDeviceStub(IPAddress.Loopback, IPAddress.Parse("127.255.255.255"), 3, 2, 20f, "TD v2.1")) {
				// 0 means success. The stub starts with probe 3, interval 2 and version "TD v2.1".
				Assert.Equal(0, API.GetConfig("127.0.0.1", out TemperatureDeviceConfig cfg));
				// The version field is trimmed of trailing NUL padding before it is compared.
				Assert.Equal((3u, 2u, "TD v2.1"), (cfg.ProbeID, cfg.BroadcastIntervalSeconds, cfg.Version.TrimEnd('\0')));
				Assert.Equal(0, API.SetConfig(IPAddress.Loopback, new TemperatureDeviceConfig(9, 5)));
				// The stub's own state shows that SetConfig wrote probe 9 and interval 5. The next
				// GetConfig reads them back through the IPAddress overload.
				Assert.Equal((9u, 5u), (td.ProbeID, td.IntervalSeconds));
				Assert.Equal(0, API.GetConfig(IPAddress.Loopback, out cfg));
				Assert.Equal((9u, 5u), (cfg.ProbeID, cfg.BroadcastIntervalSeconds));
			}
		}

		[Theory]
		[InlineData("127.0.0.1", -10)] // nothing listens on 6606
		[InlineData("no-such-address", -1)]
		public void GetConfigAndSetConfigReportFailure(string ip, int status) {
			// Both calls give the same code: -10 when nothing answers on 6606, and -1 when the
			// text is not an address.
			Assert.Equal(status, API.GetConfig(ip, out TemperatureDeviceConfig cfg));
			Assert.Equal(status, API.SetConfig(ip, new TemperatureDeviceConfig(1)));
		}
	}
}
