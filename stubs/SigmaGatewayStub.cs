// Stand-in for the Sigma gateway device (Modbus TCP, port 502), which SigmaTCPThreadConnection
// talks to. Not the device's code: it listens on 127.0.0.1 and holds a table of 16-bit holding
// registers laid out as a gateway with loadbanks: 0..9 version and scan, 89..90 load sync,
// 4000..4080 global block, 4100+100i..+80 per loadbank, 8000..8019 sensors. It answers 0x03 reads
// from the table, stores 0x10 writes into it, answers read device identification (0x2B/0x0E), and
// answers an Illegal_Data_Address exception for a register it does not hold. 32-bit values are
// two registers, most significant first. One reply per request, in one write.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorvoRo.Modbus;

namespace NorvoRo.Stubs {
	public class SigmaGatewayStub : IDisposable {
		// Settings: set before Start. Port 0 takes a free port (read Port after Start).
		public int Port = 502;
		public int LoadbankCount = 2;

		readonly Dictionary<ushort, ushort> regs = new Dictionary<ushort, ushort>();
		readonly List<Socket> clients = new List<Socket>();
		TcpListener listener;

		public SigmaGatewayStub Start() {
			Fill();
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true }.Start();
			return this;
		}

		/// <summary>Sets registers from addr on; each one becomes held.</summary>
		public void Set(ushort addr, params ushort[] values) {
			lock (regs) for (int i = 0; i < values.Length; i++) regs[(ushort)(addr + i)] = values[i];
		}
		public void Set32(ushort addr, uint value) { Set(addr, (ushort)(value >> 16), (ushort)value); }
		public ushort Get(ushort addr) { lock (regs) return regs[addr]; }
		public void Drop(ushort addr) { lock (regs) regs.Remove(addr); }

		// A plausible gateway: firmware 1.10, map 5, 480 V 60 Hz, loadbanks of 250 kW each.
		void Fill() {
			Set(0, 110, 5, 0, 0, 0x5658 /* "VX" */, 1, 0, 0, 0, 0);
			Set(89, 0, 0);
			Block(4000, (ushort)LoadbankCount, (uint)(250 * 100 * LoadbankCount), 0);
			for (int i = 0; i < LoadbankCount; i++) Block((ushort)(4100 + 100 * i), 0, 250 * 100, (byte)(i + 1));
			// Sensors: ten values in tenths, then ten configs (low byte = type).
			Set(8000, 1200, 725, 951, 0, 0, 0, 0, 0, 0, 0);
			Set(8010, 1, 6, 7, 0, 0, 0, 0, 0, 0, 0);
		}

		void Block(ushort b, ushort count, uint availHundredthsKW, byte id) {
			Set(b, 480, 60, 480, 60, 3, count, 0, 0x0003, 0);
			Set32((ushort)(b + 9), 0x8000 | 0x0040 | 0x0008 | 0x0004); // control power, master load, fan, remote
			Set32((ushort)(b + 11), 0);
			for (int k = 0; k < 3; k++) Set32((ushort)(b + 13 + 2 * k), 4800);  // volts L-L x10
			for (int k = 0; k < 3; k++) Set32((ushort)(b + 19 + 2 * k), 2771);  // volts L-N x10
			for (int k = 0; k < 9; k++) Set32((ushort)(b + 25 + 2 * k), 0);     // currents x100
			Set(b + 43, 100, 6000);                                            // PF x100, Hz x100
			for (int k = 0; k < 9; k++) Set32((ushort)(b + 45 + 2 * k), 0);     // total W/VAR/VA, applied, requested (kW x100)
			Set32((ushort)(b + 63), availHundredthsKW);
			Set32((ushort)(b + 65), 0);
			Set32((ushort)(b + 67), 0);
			Set32((ushort)(b + 69), availHundredthsKW / 10);
			Set32((ushort)(b + 71), 0);
			Set32((ushort)(b + 73), 0);
			Set(b + 75, 0x021E, 0xC000, (ushort)(0x1200 | id), 0x0102, 0, 502); // MAC, model info, identify, version
		}
		void Set(int addr, params ushort[] values) { Set((ushort)addr, values); }

		void Accept() {
			try {
				while (true) {
					Socket c = listener.AcceptSocket();
					lock (clients) clients.Add(c);
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			} catch (Exception) { }
		}

		void Serve(Socket c) {
			try {
				while (true) {
					byte[] head = ReadN(c, 7);
					if (head == null) break;
					int len = abaseModbus.ToUI16(head, 4);
					byte[] rest = len > 1 ? ReadN(c, len - 1) : new byte[0];
					if (rest == null) break;
					var req = new ModbusTCP();
					req.ParseBytes(head.Concat(rest).ToArray(), 0);
					c.Send(Answer(req).ToBytes());
				}
			} catch (Exception) { }
			c.Close();
		}

		ModbusTCP Answer(ModbusTCP req) {
			RequestPDU pdu = req.ParseMessageAsRequest();
			lock (regs) {
				if (pdu is ReadHoldingRequestPDU rd) {
					if (!Holds(rd.Address, rd.Count)) return req.ToErrorResponse(ExceptionCode.Illegal_Data_Address);
					var data = new List<byte>();
					for (int i = 0; i < rd.Count; i++) data.AddRange(abaseModbus.U16ToBytes(regs[(ushort)(rd.Address + i)]));
					return ModbusTCP.CreateHoldingRegisterResponse(req.TransactionID, req.UnitAddress, data.ToArray());
				}
				if (pdu is WriteMultipleRequestPDU wr) {
					if (!Holds(wr.Address, wr.Count) || wr.Bytes.Count < 2 * wr.Count) return req.ToErrorResponse(ExceptionCode.Illegal_Data_Address);
					byte[] b = wr.Bytes.ToArray();
					for (int i = 0; i < wr.Count; i++) regs[(ushort)(wr.Address + i)] = abaseModbus.ToUI16(b, 2 * i);
					return ModbusTCP.CreateWriteRegisterResponse(req.TransactionID, req.UnitAddress, wr);
				}
				if (pdu is ReadDeviceIDPDU) {
					var id = new ReadDeviceInformationResponsePDU { CMD = (byte)Func.F43_Read_Device_Identification, ProductID = 1, ConformityLevel = 0x01 };
					id.aryDeviceInfoObjects.Add(new DeviceInfoObject(DeviceInfoObject.ObjectIDEnum.VendorName, "Velterex"));
					id.aryDeviceInfoObjects.Add(new DeviceInfoObject(DeviceInfoObject.ObjectIDEnum.ProductCode, "SigmaGateway"));
					id.aryDeviceInfoObjects.Add(new DeviceInfoObject(DeviceInfoObject.ObjectIDEnum.MajorMinorRevision, (regs[0] / 100.0).ToString("0.00")));
					return req.ToResponse(id);
				}
			}
			return req.ToErrorResponse(ExceptionCode.Illegal_Function);
		}

		bool Holds(ushort addr, ushort count) {
			for (int i = 0; i < count; i++) if (!regs.ContainsKey((ushort)(addr + i))) return false;
			return count > 0;
		}

		static byte[] ReadN(Socket c, int n) {
			byte[] b = new byte[n];
			for (int got = 0; got < n;) {
				int r = c.Receive(b, got, n - got, SocketFlags.None);
				if (r <= 0) return null;
				got += r;
			}
			return b;
		}

		public void Dispose() {
			listener?.Stop();
			lock (clients) foreach (var c in clients) { try { c.Close(); } catch (Exception) { } }
		}
	}
}
