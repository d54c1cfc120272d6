// Stands in for a loadbank emulator waiting for firmware: it listens on UDP 9 for the magic packet
// (6 x 0xAA, then its MAC 4 times), then sends a BOOTP request (sname "stellaris" or "tiva") from port 68
// to port 67 until a reply with its XID comes back, reads the reply's file from the reply's TFTP server
// (RRQ to 69) and ACKs each 512-byte block; a block under 512 bytes ends the file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorvoRo.BOOTP;
using NorvoRo.TFTP;

namespace NorvoRo.Stubs {
	public sealed class EmulatorStub : IDisposable {
		readonly UdpClient magic = new UdpClient(), bootp = new UdpClient(), tftp = new UdpClient();
		readonly Thread worker;
		readonly IPEndPoint bootpTo;
		readonly bool bootNow;
		readonly string sname;
		volatile bool stop;
		public readonly byte[] MAC;
		public BOOTPPacket Reply;
		public byte[] Received;
		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		public Exception Error;

		/// <param name="bootpTo">Where the BOOTP request goes (a broadcast address such as 127.255.255.255).</param>
		/// <param name="bootNow">Send the BOOTP request at once, as after power-up, without a magic packet.</param>
		public EmulatorStub(byte[] mac, IPAddress bootpTo, bool bootNow = false, string sname = "stellaris") {
			MAC = mac;
			this.bootpTo = new IPEndPoint(bootpTo, 67);
			this.bootNow = bootNow;
			this.sname = sname;
			foreach (UdpClient u in new[] { magic, bootp }) {
				u.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				u.Client.ReceiveTimeout = 200;
			}
			magic.Client.Bind(new IPEndPoint(IPAddress.Any, 9));
			bootp.EnableBroadcast = true;
			bootp.Client.Bind(new IPEndPoint(IPAddress.Any, 68));
			tftp.Client.ReceiveTimeout = 3000;
			worker = new Thread(Run) { IsBackground = true, Name = "EmulatorStub" };
			worker.Start();
		}

		byte[] Receive(UdpClient u, ref IPEndPoint from) {
			while (!stop) {
				try { return u.Receive(ref from); } catch (SocketException se) when (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock) { if (u == tftp) return null; }
			}
			return null;
		}

		bool IsMyMagicPacket(byte[] p) {
			if (p.Length < 30 || p.Take(6).Any(x => x != 0xAA)) return false;
			for (int i = 0; i < 4; i++)
				if (!p.Skip(6 + 6 * i).Take(6).SequenceEqual(MAC)) return false;
			return true;
		}

		void Run() {
			try {
				var from = new IPEndPoint(IPAddress.Any, 0);
				byte[] p;
				if (!bootNow)
					do { if ((p = Receive(magic, ref from)) == null) return; } while (!IsMyMagicPacket(p));
				var req = new BOOTPPacket { OpCode = BOOTPOpCodeEnum.REQUEST, HType = HardwareTypeEnum.Ethernet, ui8HLen = 6, ui32XID = (uint)new Random().Next(), pcSName = sname };
				Array.Copy(MAC, req.pui8CHAddr, 6);
				new byte[] { 99, 130, 83, 99, 255 }.CopyTo(req.pui8Vend, 0); // magic cookie, END
				byte[] reqBytes = req.ToBytes();
				while (Reply == null && !stop) { // repeat the request each second until answered
					bootp.Send(reqBytes, reqBytes.Length, bootpTo);
					for (DateTime until = DateTime.Now.AddSeconds(1); Reply == null && DateTime.Now < until && !stop;) {
						try { p = bootp.Receive(ref from); } catch (SocketException) { continue; }
						var r = new BOOTPPacket(p, 0);
						if (r.OpCode == BOOTPOpCodeEnum.REPLY && r.ui32XID == req.ui32XID && r.pui8CHAddr.Take(6).SequenceEqual(MAC))
							Reply = r;
					}
				}
				if (Reply == null) return;
				var rrq = new TFTPPacket { OpCode = TFTPOpCodeEnum.RRQ, strFilename = Reply.pcFile, strTransferType = "octet" };
				byte[] rrqBytes = rrq.ToBytes();
				tftp.Send(rrqBytes, rrqBytes.Length, new IPEndPoint(Reply.TFTPServer, 69));
				var file = new MemoryStream();
				for (ushort expect = 1; ;) {
					var server = new IPEndPoint(IPAddress.Any, 0);
					if ((p = Receive(tftp, ref server)) == null) return; // server went quiet
					var d = new TFTPPacket(p, 0, p.Length);
					if (d.OpCode != TFTPOpCodeEnum.DATA || (d.DataBlockNumber != expect && d.DataBlockNumber != expect - 1)) continue;
					byte[] ack = new TFTPPacket { OpCode = TFTPOpCodeEnum.ACK, ACKBlockNumber = d.DataBlockNumber }.ToBytes();
					tftp.Send(ack, ack.Length, server);
					if (d.DataBlockNumber != expect) continue; // a repeat of the block already kept
					file.Write(d.DataBuffer, 0, d.DataBuffer.Length);
					expect++;
					if (d.DataBuffer.Length < 512) break;
				}
				Received = file.ToArray();
				Done.Set();
			} catch (Exception e) { Error = e; }
		}

		public void Dispose() {
			stop = true;
			worker.Join(4000);
			magic.Close();
			bootp.Close();
			tftp.Close();
		}
	}
}
