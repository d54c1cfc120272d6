// Stands in for a temperature device: on TCP 6606 it answers cmd 20000 (get) with [32-byte version text]
// [u32 probe id][u32 beacon interval s] and cmd 20002 (set: [u32 probe id][u32 interval]) with an i32
// status (0 = OK), replies carrying cmd+1 (MsgSys32 framing). It keeps the settings and sends a UDP beacon
// [u32 200][u32 8][u32 probe][f32 degC] to port 5770 at start and every interval.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorvoRo.Stubs {
	public sealed class TemperatureDeviceStub : IDisposable {
		public const int Port = 6606, BeaconPort = 5770;
		readonly object gate = new object();
		readonly TcpListener listener;
		readonly UdpClient beacon = new UdpClient();
		readonly IPEndPoint beaconTo;
		readonly Thread tcpThread, beaconThread;
		readonly AutoResetEvent wake = new AutoResetEvent(false);
		volatile bool stop;
		uint probe, interval;
		public readonly string Version;
		public float DegreesC;
		public int BeaconsSent;

		public uint ProbeID { get { lock (gate) return probe; } }
		public uint IntervalSeconds { get { lock (gate) return interval; } }

		public TemperatureDeviceStub(IPAddress ip, IPAddress beaconTo, uint probeId, uint intervalSeconds, float degC, string version = "TD-stub 1.0") {
			probe = probeId;
			interval = intervalSeconds;
			DegreesC = degC;
			Version = version;
			this.beaconTo = new IPEndPoint(beaconTo, BeaconPort);
			listener = new TcpListener(ip, Port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			beacon.EnableBroadcast = true;
			beacon.Client.Bind(new IPEndPoint(ip, 0));
			tcpThread = new Thread(Accept) { IsBackground = true, Name = "TemperatureDeviceStub.tcp" };
			beaconThread = new Thread(Beacons) { IsBackground = true, Name = "TemperatureDeviceStub.udp" };
			tcpThread.Start();
			beaconThread.Start();
		}

		void Beacons() {
			while (!stop) {
				byte[] b = new byte[16];
				BitConverter.GetBytes(200u).CopyTo(b, 0);
				BitConverter.GetBytes(8u).CopyTo(b, 4);
				BitConverter.GetBytes(ProbeID).CopyTo(b, 8);
				BitConverter.GetBytes(DegreesC).CopyTo(b, 12);
				try { beacon.Send(b, b.Length, beaconTo); Interlocked.Increment(ref BeaconsSent); } catch (SocketException) { }
				wake.WaitOne(TimeSpan.FromSeconds(Math.Max(1, IntervalSeconds)));
			}
		}

		void Accept() {
			while (!stop) {
				if (!listener.Pending()) { Thread.Sleep(10); continue; }
				using (TcpClient c = listener.AcceptTcpClient()) {
					try { Serve(c.GetStream()); } catch (IOException) { }
				}
			}
		}

		void Serve(NetworkStream ns) {
			ns.ReadTimeout = 2000;
			byte[] hdr;
			while ((hdr = ReadFull(ns, 8)) != null) {
				uint cmd = BitConverter.ToUInt32(hdr, 0);
				byte[] body = ReadFull(ns, (int)BitConverter.ToUInt32(hdr, 4));
				if (body == null) return;
				var data = new List<byte>();
				if (cmd == 20000) {
					byte[] ver = new byte[32];
					byte[] vb = Encoding.ASCII.GetBytes(Version);
					Array.Copy(vb, ver, Math.Min(32, vb.Length));
					data.AddRange(ver);
					data.AddRange(BitConverter.GetBytes(ProbeID));
					data.AddRange(BitConverter.GetBytes(IntervalSeconds));
				} else if (cmd == 20002) {
					int status = body.Length >= 8 ? 0 : -2;
					if (status == 0) {
						lock (gate) { probe = BitConverter.ToUInt32(body, 0); interval = BitConverter.ToUInt32(body, 4); }
						wake.Set(); // new settings go out with the next beacon at once
					}
					data.AddRange(BitConverter.GetBytes(status));
				} else {
					data.AddRange(BitConverter.GetBytes(-1)); // unknown command
				}
				var msg = new List<byte>(BitConverter.GetBytes(cmd + 1));
				msg.AddRange(BitConverter.GetBytes((uint)data.Count));
				msg.AddRange(data);
				ns.Write(msg.ToArray(), 0, msg.Count);
			}
		}

		static byte[] ReadFull(NetworkStream ns, int n) {
			byte[] b = new byte[n];
			for (int got = 0, r; got < n; got += r)
				if ((r = ns.Read(b, got, n - got)) <= 0) return null;
			return b;
		}

		public void Dispose() {
			stop = true;
			wake.Set();
			tcpThread.Join(1000);
			beaconThread.Join(1000);
			listener.Stop();
			beacon.Close();
		}
	}
}
