// Stands in for a device announcing one DNS-SD service over mDNS: it joins 224.0.0.251 on 127.0.0.1,
// listens on 5353, and answers a PTR query for its service type (or the _services._dns-sd._udp.local
// enumeration) by unicast to the asker, from its own address, echoing ID and questions, with PTR, SRV,
// TXT and A records whose names are compressed (RFC 1035 4.1.4, RFC 6762 6.7).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NorvoRo.Loadbank.MDNS;

namespace NorvoRo.Stubs {
	public sealed class MdnsResponderStub : IDisposable {
		public const string DnsSdEnumeration = "_services._dns-sd._udp.local";
		readonly UdpClient listen = new UdpClient(), reply = new UdpClient();
		readonly Thread worker;
		volatile bool stop;
		readonly IPAddress ip;
		readonly string service, instance, host;
		readonly ushort port;
		readonly string[] txt;
		public int Answered;

		public MdnsResponderStub(IPAddress ip, string service, string instance, ushort port, params string[] txt) {
			this.ip = ip;
			this.service = service;
			this.instance = instance + "." + service;
			host = instance + ".local";
			this.port = port;
			this.txt = txt;
			listen.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listen.Client.ReceiveTimeout = 200;
			listen.Client.Bind(new IPEndPoint(IPAddress.Any, aMDNSbase.mDNS_PORT));
			listen.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(aMDNSbase.mDNS_IP, IPAddress.Loopback));
			reply.Client.Bind(new IPEndPoint(ip, 0));
			worker = new Thread(Run) { IsBackground = true, Name = "MdnsResponderStub" };
			worker.Start();
		}

		void Run() {
			while (!stop) {
				byte[] buf;
				var from = new IPEndPoint(IPAddress.Any, 0);
				try { buf = listen.Receive(ref from); } catch (SocketException) { continue; } catch (ObjectDisposedException) { return; }
				var q = new DNSMessage();
				q.Parse(buf, buf.Length);
				if ((q.Flags & 0x8000) != 0) continue; // a response, not a query
				byte[] answer = Answer(q);
				if (answer == null) continue;
				reply.Send(answer, answer.Length, from);
				Interlocked.Increment(ref Answered);
			}
		}

		byte[] Answer(DNSMessage q) {
			var w = new DnsWriter();
			int answers = 0, additionals = 0;
			var an = new List<Action>();
			var ar = new List<Action>();
			foreach (DNSQuestion qq in q.Questions) {
				if (qq.RecordType != DnsRecordTypes.DNS_TYPE_PTR) continue;
				if (Same(qq.strDomain, DnsSdEnumeration))
					an.Add(() => w.Record(DnsSdEnumeration, DnsRecordTypes.DNS_TYPE_PTR, 0x0001, () => w.Name(service)));
				else if (Same(qq.strDomain, service)) {
					an.Add(() => w.Record(service, DnsRecordTypes.DNS_TYPE_PTR, 0x0001, () => w.Name(instance)));
					ar.Add(() => w.Record(instance, DnsRecordTypes.DNS_TYPE_SRV, 0x8001, () => { w.U16(0); w.U16(0); w.U16(port); w.Name(host); }));
					ar.Add(() => w.Record(instance, DnsRecordTypes.DNS_TYPE_TXT, 0x8001, () => { foreach (string t in txt) w.Text(t); }));
					ar.Add(() => w.Record(host, DnsRecordTypes.DNS_TYPE_A, 0x8001, () => w.Bytes(ip.GetAddressBytes())));
				}
			}
			if (an.Count == 0) return null;
			answers = an.Count;
			additionals = ar.Count;
			w.U16(q.TransactionID); w.U16(0x8400); // response, authoritative
			w.U16(q.Questions.Count); w.U16(answers); w.U16(0); w.U16(additionals);
			foreach (DNSQuestion qq in q.Questions) { w.Name(qq.strDomain); w.U16(qq.QTYPE); w.U16(qq.QCLASS); }
			foreach (Action a in an) a();
			foreach (Action a in ar) a();
			return w.ToArray();
		}

		static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		/// <summary>Writes DNS wire format; a name whose tail was written before points back to it.</summary>
		sealed class DnsWriter {
			readonly List<byte> b = new List<byte>();
			readonly Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			public void U16(int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
			public void Bytes(byte[] x) { b.AddRange(x); }
			public void Text(string s) { b.Add((byte)s.Length); b.AddRange(Encoding.ASCII.GetBytes(s)); }
			public void Name(string name) {
				string[] parts = name.Split('.');
				for (int i = 0; i < parts.Length; i++) {
					string tail = string.Join(".", parts, i, parts.Length - i);
					if (names.TryGetValue(tail, out int at)) { U16(0xC000 | at); return; }
					names[tail] = b.Count;
					Text(parts[i]);
				}
				b.Add(0);
			}
			public void Record(string name, DnsRecordTypes type, int cls, Action rdata) {
				Name(name); U16((int)type); U16(cls); U16(0); U16(120); // TTL 120 s
				int lenAt = b.Count;
				U16(0);
				rdata();
				int len = b.Count - lenAt - 2;
				b[lenAt] = (byte)(len >> 8);
				b[lenAt + 1] = (byte)len;
			}
			public byte[] ToArray() { return b.ToArray(); }
		}

		public void Dispose() {
			stop = true;
			worker.Join(1000);
			listen.Close();
			reply.Close();
		}
	}
}
