// Stands in for a loadbank's network-search responder (UDP 5770): a search [u32 100][u32 0] is answered
// to the asker with [u32 101][u32 20][i32 model][16-byte serial]. Not the TCP 5767 side.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorvoRo.Stubs {
	public sealed class LoadbankSearchStub : IDisposable {
		public const int Port = 5770;
		readonly UdpClient udp = new UdpClient();
		readonly Thread worker;
		volatile bool stop;
		public readonly int Model;
		public readonly string Serial;
		public int SearchesAnswered;

		/// <param name="bind">The address the loadbank listens on (IPAddress.Any, as on the device, takes broadcasts).</param>
		public LoadbankSearchStub(IPAddress bind, int model, string serial) {
			Model = model;
			Serial = serial;
			udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			udp.Client.ReceiveTimeout = 200;
			udp.Client.Bind(new IPEndPoint(bind, Port));
			worker = new Thread(Run) { IsBackground = true, Name = "LoadbankSearchStub" };
			worker.Start();
		}

		void Run() {
			while (!stop) {
				byte[] req;
				var from = new IPEndPoint(IPAddress.Any, 0);
				try { req = udp.Receive(ref from); } catch (SocketException) { continue; } catch (ObjectDisposedException) { return; }
				if (req.Length < 8 || BitConverter.ToUInt32(req, 0) != 100 || BitConverter.ToUInt32(req, 4) != 0)
					continue; // not a search (e.g. another device's reply or beacon)
				byte[] rep = new byte[28];
				BitConverter.GetBytes(101u).CopyTo(rep, 0);
				BitConverter.GetBytes(20u).CopyTo(rep, 4);
				BitConverter.GetBytes(Model).CopyTo(rep, 8);
				byte[] sn = Encoding.ASCII.GetBytes(Serial);
				Array.Copy(sn, 0, rep, 12, Math.Min(16, sn.Length));
				udp.Send(rep, rep.Length, from);
				Interlocked.Increment(ref SearchesAnswered);
			}
		}

		public void Dispose() {
			stop = true;
			worker.Join(1000);
			udp.Close();
		}
	}
}
