/*
 * Builds DNS, BOOTP and TFTP packets by hand, parses them with the production classes and checks
 * the fields the discovery and update jobs read. The mDNS reply from Reply is parsed whole and
 * also cut short. A separate self-pointing name shows what Parse keeps when it cannot follow a
 * name. BOOTP and TFTP packets go through ToBytes and back through the byte-array constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using NorvoRo.BOOTP;
using NorvoRo.Loadbank.MDNS;
using NorvoRo.TFTP;
using Xunit;

namespace NorvoRo.Tests {
	/// <summary>The packet rules the discovery and update jobs rest on.</summary>
	public class DiscoveryParsingTests {
		/// <summary>
		/// Writes a DNS name as length-prefixed labels ending in a zero byte. For example, "_svc",
		/// "_tcp" and "local" take 5+5+6+1 = 17 bytes.
		/// </summary>
		static void Name(List<byte> b, params string[] labels) {
			foreach (string l in labels) { b.Add((byte)l.Length); b.AddRange(Encoding.ASCII.GetBytes(l)); }
			b.Add(0);
		}
		/// <summary>
		/// Big-endian, as DNS fields are on the wire.
		/// </summary>
		static void U16(List<byte> b, int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }
		/// <summary>
		/// Class 0x8001 is IN with the mDNS cache-flush bit set. The two U16 writes 0 and 120 form
		/// a 32-bit TTL of 120 s.
		/// </summary>
		static void RecordHead(List<byte> b, int type, int rdLength) { U16(b, type); U16(b, 0x8001); U16(b, 0); U16(b, 120); U16(b, rdLength); }

		/// <summary>A reply: question _svc._tcp.local PTR; answers PTR (name = pointer, target = label +
		/// pointer) and SRV (name = pointer to that label + pointer, a chain; target host + pointer);
		/// additionals A then TXT, so the A record is stepped over by its length.</summary>
		static byte[] Reply() {
			var b = new List<byte>();
			// Header: ID 0x1234, flags 0x8400, one question, two answers, no authority records and
			// two additionals.
			U16(b, 0x1234); U16(b, 0x8400); U16(b, 1); U16(b, 2); U16(b, 0); U16(b, 2);
			Name(b, "_svc", "_tcp", "local");                               // at 12; "local" at 22
			U16(b, 12); U16(b, 1);
			// rdLength 6 is one length byte, "dev", and a two-byte pointer back to offset 12.
			b.AddRange(new byte[] { 0xC0, 12 }); RecordHead(b, 12, 6);
			int dev = b.Count; b.Add(3); b.AddRange(Encoding.ASCII.GetBytes("dev")); b.AddRange(new byte[] { 0xC0, 12 });
			// rdLength 13 is priority, weight and port (6 bytes), plus the host label (1+4) and a
			// pointer to "local" (2).
			b.AddRange(new byte[] { 0xC0, (byte)dev }); RecordHead(b, 33, 13);
			U16(b, 0); U16(b, 0); U16(b, 8080);
			int host = b.Count; b.Add(4); b.AddRange(Encoding.ASCII.GetBytes("host")); b.AddRange(new byte[] { 0xC0, 22 });
			b.AddRange(new byte[] { 0xC0, (byte)host });
			// The A record's four address bytes are never asserted. The parser has to step over
			// them by rdLength to reach the TXT record.
			RecordHead(b, 1, 4); b.AddRange(new byte[] { 127, 0, 0, 9 });
			b.AddRange(new byte[] { 0xC0, (byte)dev }); RecordHead(b, 16, 20);
			// rdLength 20 is 1+3 for "a=1" plus 1+15 for "SerialNumber=X7".
			b.Add(3); b.AddRange(Encoding.ASCII.GetBytes("a=1")); b.Add(15); b.AddRange(Encoding.ASCII.GetBytes("SerialNumber=X7"));
			return b.ToArray();
		}

		[Fact]
		public void DnsReplyWithCompressedNamesParsesEveryRecordType() {
			byte[] r = Reply();
			var m = new DNSMessage();
			m.Parse(r, r.Length);
			Assert.Equal((0x1234, 0x8400), (m.TransactionID, m.Flags));
			Assert.Equal("_svc._tcp.local", Assert.Single(m.Questions).strDomain);
			Assert.Equal(DnsRecordTypes.DNS_TYPE_PTR, m.Questions[0].RecordType);
			Assert.Equal(DNSClassTypes.IN, m.Questions[0].RecordClass);
			Assert.Equal(new[] { "_svc._tcp.local", "dev._svc._tcp.local" }, m.Answers.Select(a => a.strDomain));
			Assert.Equal("dev._svc._tcp.local", m.Answers[0].recPTR.strLabel);
			Assert.Equal(DnsRecordTypes.DNS_TYPE_SRV, m.Answers[1].RecordType);
			Assert.Equal(8080, m.Answers[1].recSRV.Port);
			Assert.Equal(new[] { "host.local", "dev._svc._tcp.local" }, m.AdditionalAnswers.Select(a => a.strDomain));
			Assert.Equal(new[] { DnsRecordTypes.DNS_TYPE_A, DnsRecordTypes.DNS_TYPE_TXT }, m.AdditionalAnswers.Select(a => a.RecordType).ToArray());
			Assert.Equal(new[] { "a=1", "SerialNumber=X7" }, m.AdditionalAnswers[1].recTXT.aryLabels);
		}

		[Fact]
		public void DnsNamePointingAtItselfEndsInsteadOfLooping() {
			// A header with one question whose name is 0xC0 12, a pointer to its own offset,
			// followed by type 12 and class 1.
			byte[] r = { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0xC0, 12, 0, 12, 0, 1 };
			var m = new DNSMessage();
			m.Parse(r, r.Length);
			DNSQuestion q = Assert.Single(m.Questions);
			Assert.Equal("", q.strDomain);
			Assert.Equal(DnsRecordTypes.DNS_TYPE_PTR, q.RecordType); // the pointer's two bytes are passed over
		}

		[Theory]
		[InlineData(11, 0, 0, 0)]   // shorter than a header: nothing read
		[InlineData(33, 1, 1, 0)]   // cut after the question: the answer that overruns is dropped, no throw
		[InlineData(60, 1, 1, 1)]   // cut inside the SRV record: the PTR answer stays
		public void ShortDnsPacketsKeepWhatParsed(int length, int questionCount, int questions, int answers) {
			// Offsets in Reply: the header ends at 12, the question at 33, and the PTR answer
			// (2+10+6 bytes) at 51. So a cut at 60 stops inside the SRV record's head.
			byte[] r = Reply().Take(length).ToArray();
			var m = new DNSMessage();
			m.Parse(r, r.Length);
			Assert.Equal((questionCount, questions, answers), ((int)m.QuestionCount, m.Questions.Count, m.Answers.Count));
		}

		[Fact]
		public void BootpPacketRoundTripsWithVendorOptions() {
			var p = new BOOTPPacket { OpCode = BOOTPOpCodeEnum.REQUEST, HType = HardwareTypeEnum.Ethernet, ui8HLen = 6, ui32XID = 0xA1B2C3D4, ui16Secs = 3, ui16Flags = 0x8000,
				ClientIPBootP = IPAddress.Parse("10.1.2.3"), TFTPServer = IPAddress.Parse("10.1.2.1"), pcSName = "tiva", pcFile = "emulator.bin" };
			// These are the first six bytes of the client hardware address field. MACString prints
			// them in upper-case hex, separated by dashes.
			new byte[] { 0x02, 0x4C, 0x42, 0, 0, 0x05 }.CopyTo(p.pui8CHAddr, 0);
			// Vendor area: the DHCP magic cookie, option 53 (length 1, value 1), option 12 (length
			// 4, "emu1"), then the end option 255.
			new byte[] { 99, 130, 83, 99, 53, 1, 1, 0, 12, 4, (byte)'e', (byte)'m', (byte)'u', (byte)'1', 255 }.CopyTo(p.pui8Vend, 0);
			byte[] wire = p.ToBytes();
			// 300 bytes is the 236-byte fixed BOOTP part plus the 64-byte vendor area.
			Assert.Equal(300, wire.Length);
			var q = new BOOTPPacket(wire, 0);
			// ui16Flags 0x8000 is the broadcast bit, read back as isBroadcast. REQUEST, Ethernet
			// and length 6 together make isRequest_Eth_6 true.
			Assert.Equal((BOOTPOpCodeEnum.REQUEST, 0xA1B2C3D4u, (ushort)3, true, true), (q.OpCode, q.ui32XID, q.ui16Secs, q.isBroadcast, q.isRequest_Eth_6));
			Assert.Equal((IPAddress.Parse("10.1.2.3"), IPAddress.Parse("10.1.2.1")), (q.ClientIPBootP, q.TFTPServer));
			Assert.Equal(("02-4C-42-00-00-05", "tiva", "emulator.bin"), (q.MACString, q.pcSName, q.pcFile));
			Assert.Equal(new[] { "[DHCP_Message_Type] DHCPDISCOVER", "[Hostname] \"emu1\"" }, q.VendorOptions.Select(o => o.ToString()));
		}

		[Theory]
		[InlineData(299, 1, 1, 6, false)]  // short packet: fields keep their defaults
		[InlineData(300, 2, 1, 6, false)]  // a reply
		[InlineData(300, 1, 6, 6, false)]  // not Ethernet
		[InlineData(300, 1, 1, 8, false)]  // not a 6-byte MAC
		[InlineData(300, 1, 1, 6, true)]
		public void BootpRequestIsAnsweredOnlyForEthernetSixByteRequests(int length, byte op, byte htype, byte hlen, bool answered) {
			byte[] wire = new byte[length];
			wire[0] = op; wire[1] = htype; wire[2] = hlen;
			// Only byte 0 (op), byte 1 (hardware type) and byte 2 (address length) are set; every
			// other byte stays zero.
			Assert.Equal(answered, new BOOTPPacket(wire, 0).isRequest_Eth_6);
		}

		[Theory]
		[InlineData(1300, 1, 512, 0)]
		[InlineData(1300, 3, 276, 1024)]
		[InlineData(1024, 2, 512, 512)]
		[InlineData(1024, 3, 0, 1024)]   // a multiple of 512 ends with an empty block
		public void TftpDataBlocksCutTheFileIn512ByteParts(int fileLength, ushort block, int length, int from) {
			byte[] file = Enumerable.Range(0, fileLength).Select(i => (byte)(i * 7)).ToArray();
			// Block n carries at most 512 bytes, starting at (n-1)*512. For a 1300-byte file,
			// block 3 starts at 1024 and holds 276 bytes.
			byte[] wire = TFTPPacket.CreateData(file, block).ToBytes();
			var d = new TFTPPacket(wire, 0, wire.Length);
			Assert.Equal((TFTPOpCodeEnum.DATA, block), (d.OpCode, d.DataBlockNumber));
			Assert.Equal(file.Skip(from).Take(length), d.DataBuffer);
		}

		[Fact]
		public void TftpRequestAckAndErrorPacketsRoundTrip() {
			byte[] rrq = new TFTPPacket { OpCode = TFTPOpCodeEnum.RRQ, strFilename = "emulator.bin", strTransferType = "octet" }.ToBytes();
			// A read request is opcode 0 1, then the filename and the transfer mode, each ending
			// in a zero byte.
			Assert.Equal(new byte[] { 0, 1 }.Concat(Encoding.ASCII.GetBytes("emulator.bin\0octet\0")), rrq);
			var r = new TFTPPacket(rrq, 0, rrq.Length);
			Assert.Equal(("emulator.bin", "octet"), (r.strFilename, r.strTransferType));
			// An ACK is opcode 4 with a big-endian block number, so bytes 1 and 2 give 0x0102.
			Assert.Equal((ushort)0x0102, new TFTPPacket(new byte[] { 0, 4, 1, 2 }, 0, 4).ACKBlockNumber);
			// An ERROR is opcode 5, then error code 1, then a zero-ended message.
			var e = new TFTPPacket(new byte[] { 0, 5, 0, 1, (byte)'x', 0 }, 0, 6);
			Assert.Equal((TFTPOpCodeEnum.ERROR, (ushort)1), (e.OpCode, e.SomeErrorValue));
		}
	}
}
