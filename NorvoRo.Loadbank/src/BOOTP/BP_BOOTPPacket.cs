/*
 * Holds one BOOTP/DHCP message as public fields and converts between those fields and the fixed
 * wire layout. Parse copies a 300-byte window of a buffer into the fields, and ToBytes writes them
 * back in the same order. The computed properties are recalculated from the fields on every
 * access, so VendorOptions walks the vendor bytes again on each call. VendorOption turns each tag
 * into readable text for the multi-line dump that ToComplexString builds.
 */
using NorvoRo.Loadbank.Extracted;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace NorvoRo.BOOTP
{	// https://www.unixtutorial.org/how-bootp-and-dhcp-works
	// https://datatracker.ietf.org/doc/html/rfc2131
	// https://www.iana.org/assignments/bootp-dhcp-parameters/bootp-dhcp-parameters.xhtml#options
	// https://en.wikipedia.org/wiki/Dynamic_Host_Configuration_Protocol
	public class BOOTPPacket : abaseBPTF
	{
		/// <summary>
		/// The default 0 is neither REQUEST nor REPLY, so a packet that has not been parsed fails
		/// isRequest_Eth_6.
		/// </summary>
		public BOOTPOpCodeEnum OpCode = (BOOTPOpCodeEnum)0;
		public HardwareTypeEnum HType = (HardwareTypeEnum)0;
		/// <summary>
		/// Only this many leading bytes of pui8CHAddr go into MACString.
		/// </summary>
		public byte ui8HLen;   // length of identifier (client MAC)
		public byte ui8Hops;
		public UInt32 ui32XID;
		public UInt16 ui16Secs;
		public UInt16 ui16Flags;

		/// <summary>
		/// Each address defaults to IPAddress.Any, which ToComplexString treats as unset and leaves
		/// out.
		/// </summary>
		public IPAddress ClientIP = IPAddress.Any;
		public IPAddress ClientIPBootP = IPAddress.Any;
		public IPAddress TFTPServer = IPAddress.Any;
		public IPAddress GatewayIP = IPAddress.Any;
		/// <summary>
		/// Parse always fills all 16 bytes, whatever ui8HLen says.
		/// </summary>
		public byte[] pui8CHAddr = new byte[16];
		public string MACString
		{
			get
			{ return ByteManip.ByteArrayToHEXString(pui8CHAddr, 0, ui8HLen, "-").Trim(new char[] { '-' }).ToUpper(); }
		}
		/// <summary>
		/// The most significant bit of ui16Flags is tested here, so a flags value of 0x8000 reports
		/// broadcast and 0x0001 does not.
		/// </summary>
		public bool isBroadcast { get { return (ui16Flags & 0x8000) > 0; } }
		// The client on an ethernet based machine will be handing out ips to requests of a MAC with an HLEN of 6 (6 byte MAC)
		public bool isRequest_Eth_6 {
			get
			{
				var self = this;
				bool optype_is_REQUEST = self.OpCode == BOOTPOpCodeEnum.REQUEST;
				bool HType_is_Ethernet = self.HType == HardwareTypeEnum.Ethernet;
				bool hlen_is_6 = self.ui8HLen == 6;
				// All three checks must pass, so a REPLY, a non-Ethernet type, or an HLEN other
				// than 6 gives false.
				return optype_is_REQUEST && HType_is_Ethernet && hlen_is_6;
			}
		}
		/// <summary>
		/// The name, file and vendor sizes fix the layout offsets that Parse and ToBytes use.
		/// </summary>
		public const int szSName = 64;
		public string pcSName = "";
		public const int szFile = 128;
		public string pcFile = "";
		public const int szVend = 64;
		public byte[] pui8Vend = new byte[szVend];
		public VendorOption[] VendorOptions {
			get {
				List<VendorOption> vos = new List<VendorOption>();
				byte[] vend = pui8Vend;
				string magiccookie = string.Format("{0}.{1}.{2}.{3}", vend[0], vend[1], vend[2], vend[3]);
				bool isvalidcookie = magiccookie == "99.130.83.99";
				// Tags start at offset 4, after the four leading bytes that are read into
				// magiccookie.
				int i = 4;
				// The bound stops at Length-1 so that vend[i+1], the size byte, is always inside
				// the array.
				while (i < vend.Length - 1)
				{
					VendorOption vo = new VendorOption();
					vo.TagID = vend[i];
					// END stops the walk; PAD is a single byte with no size byte, so it advances i
					// by only 1.
					if (vo.TagID == (int)VendorTagEnum.END)
						break;
					else if (vo.TagID == (int)VendorTagEnum.PAD)
						i++;
					else
					{
						vo.TagSZ = vend[i + 1];
						vo.TagBytes = new byte[vo.TagSZ];
						int idx = i + 2;

						// Example: i=60 with TagSZ=10 gives idx=62 and 72 > 64, so only 2 bytes
						// are copied and the last 8 of TagBytes stay zero.
						if (vend.Length < (idx + vo.TagSZ))
						{   // The tag is released early because it predicted the tag would go beyond the end of the packet
							// A workaround only for how info is added to the payload
							int sz = vend.Length - idx;
							Array.Copy(vend, i + 2, vo.TagBytes, 0, sz);
							vos.Add(vo);
							break;
						}
						// The normal way
						Array.Copy(vend, i + 2, vo.TagBytes, 0, vo.TagBytes.Length);
						vos.Add(vo);
						// Steps over the tag byte, the size byte and the payload; for example, a
						// 1-byte tag at 4 moves i to 7.
						i = i + 2 + vo.TagSZ;
					}
				}
				return vos.ToArray();
			}
		}

		public BOOTPPacket() { }
		/// <summary>
		/// If data is too short, Parse changes nothing and the packet keeps its default field
		/// values.
		/// </summary>
		public BOOTPPacket(byte[] data, int StartIDX) { Parse(data, StartIDX); }

		public string ToComplexString()
		{
			StringBuilder sb = new StringBuilder("");
			IPAddress zero = IPAddress.Any;
			// Enum values that have no name print as their numbers.
			sb.AppendFormat("[{0}].[{1}:{2}]", OpCode, HType, ui8HLen);
			if (isBroadcast)
				sb.Append(".[Broadcast]");
			sb.AppendLine();
			int ipv4count = 0;
			if (!zero.Equals(ClientIP))
			{ sb.AppendFormat("  ClientIP: {0}", ClientIP).AppendLine(); ipv4count++; }
			if (!zero.Equals(ClientIPBootP))
			{ sb.AppendFormat("  AssigningIP: {0}", ClientIPBootP).AppendLine(); ipv4count++; }
			if (!zero.Equals(TFTPServer))
			{ sb.AppendFormat("  TFTPServer: {0}", TFTPServer).AppendLine(); ipv4count++; }
			if (!zero.Equals(GatewayIP))
			{ sb.AppendFormat("  GatewayIP: {0}", GatewayIP).AppendLine(); ipv4count++; }
			sb.AppendFormat("  MAC: [{0}]", MACString); sb.AppendLine();
			if (pcSName != "")
				sb.AppendFormat("  Server: '{0}'", pcSName).AppendLine();
			if (pcFile != "")
				sb.AppendFormat("  File: '{0}'", pcFile).AppendLine();
			// VendorOptions is read into a local because every access parses the vendor area
			// again.
			VendorOption[] vops = this.VendorOptions;
			if (vops.Length > 0)
			{
				sb.AppendLine("  VendorTags:");
				foreach (VendorOption oVO in vops)
					sb.AppendFormat("    {0}", oVO).AppendLine();
			}
			return sb.ToString();
		}
		public void Parse(byte[] data, int StartIDX)
		{
			// 300 covers the fixed header, the 16-byte hardware address, and the 64-, 128- and
			// 64-byte name, file and vendor areas.
			int expectedsz = 300;
			// On shorter input the method returns silently and no field is touched.
			if (data.Length >= expectedsz + StartIDX)
			{
				int idx = StartIDX;
				OpCode = (BOOTPOpCodeEnum)data[idx]; idx++;
				HType = (HardwareTypeEnum)data[idx]; idx++;
				ui8HLen = data[idx]; idx++;
				ui8Hops = data[idx]; idx++;
				ui32XID = gUI32(data, idx); idx += szUInt32;
				ui16Secs = gUI16(data, idx); idx += szUInt16;
				ui16Flags = gUI16(data, idx); idx += szUInt16;
				ClientIP = gIP(data, idx); idx += 4;
				ClientIPBootP = gIP(data, idx); idx += 4;
				TFTPServer = gIP(data, idx); idx += 4;
				GatewayIP = gIP(data, idx); idx += 4;
				for (int i = 0; i < 16; i++)
				{ pui8CHAddr[i] = data[idx]; idx++; }
				pcSName = ByteManip.ByteArrayToChoppedString(data, idx, szSName); idx += szSName;
				pcFile = ByteManip.ByteArrayToChoppedString(data, idx, szFile); idx += szFile;
				// Only the first 64 vendor bytes are kept; any bytes past offset StartIDX+300 are
				// ignored.
				for (int i = 0; i < szVend; i++)
				{ pui8Vend[i] = data[idx]; idx++; }
			}
		}
		/// <summary>
		/// Writes the fields in the order Parse reads them, so a parsed packet can be sent out
		/// again.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> dest = new List<byte>();
			dest.Add((byte)OpCode);
			dest.Add((byte)HType);
			dest.Add(ui8HLen);
			dest.Add(ui8Hops);
			dest.AddRange(UI32g(ui32XID));
			dest.AddRange(UI16g(ui16Secs));
			dest.AddRange(UI16g(ui16Flags));
			dest.AddRange(IPg(ClientIP));
			dest.AddRange(IPg(ClientIPBootP));
			dest.AddRange(IPg(TFTPServer));
			dest.AddRange(IPg(GatewayIP));
			dest.AddRange(pui8CHAddr);
			dest.AddRange(ByteManip.StringToFixedSizeByteArray(pcSName, szSName));
			dest.AddRange(ByteManip.StringToFixedSizeByteArray(pcFile, szFile));
			dest.AddRange(pui8Vend);
			return dest.ToArray();
		}
	}
	public class VendorOption
	{
		public VendorTagEnum oTagID { get { return (VendorTagEnum)TagID; } }
		public int TagID = 0;
		/// <summary>
		/// This is the size byte from the packet; when a tag was cut off at the end of the area,
		/// TagBytes still has this length but is zero-padded.
		/// </summary>
		public int TagSZ = 0;
		public byte[] TagBytes = new byte[0];

		public string TagBytesAsHEXString
		{
			get { return ByteManip.ByteArrayToHEXString(TagBytes, 0, TagBytes.Length, " ").Trim(); }
		}
		public string TagBytesAsASCIIString
		{
			get { return ByteManip.ByteArrayToChoppedString(TagBytes, 0, TagBytes.Length); }
		}
		public string TagBytesAsIPAddressString
		{
			get
			{
				string re = "";
				byte[] tag = TagBytes;
				// Fewer than 4 bytes gives an empty string.
				if (tag.Length >= 4)
				{ re = string.Format("{0}.{1}.{2}.{3}", tag[0], tag[1], tag[2], tag[3]); }
				return re;
			}
		}

		public override string ToString()
		{
			string sre = string.Format("[{0}]", oTagID);
			// Feeds the "(***)" marker in the fallback branch below.
			bool isDef = Enum.IsDefined(typeof(VendorTagEnum), oTagID);
			if (oTagID == VendorTagEnum.Hostname)
			{
				sre = sre + " \"" + TagBytesAsASCIIString + "\"";
			}
			else if (oTagID == VendorTagEnum.Address_Request || oTagID == VendorTagEnum.DHCP_Server_ID)
			{
				sre = sre + " \"" + TagBytesAsIPAddressString + "\"";
			}
			else if (oTagID == VendorTagEnum.DHCP_Message_Type)
			{
				sre = sre + " " + ((DHCPMessageTypeEnum)TagBytes[0]).ToString();
			}
			else if (oTagID == VendorTagEnum.Parameter_List)
			{
				// Each requested byte is named as a VendorTagEnum, PAD bytes are skipped, and
				// codes without a name appear as numbers.
				string val = "";
				foreach (byte b in TagBytes)
				{
					if (b == (int)VendorTagEnum.PAD) continue;
					val = val + "[" + ((VendorTagEnum)b).ToString() + "] ";
				}
				sre = sre + " :: " + val.Trim();
			}
			else if (oTagID == VendorTagEnum.Cliend_ID)
			{
				if (TagBytes.Length >= 2)
				{   // 01:20:2BC6E390DAAC (Ethernet, _VendorName_)
					// The first byte is the hardware type and the bytes after it are shown as
					// colon-separated hex; with fewer than 2 bytes only the tag name appears.
					HardwareTypeEnum htype = (HardwareTypeEnum)TagBytes[0];
					string id = ByteManip.ByteArrayToHEXString(TagBytes, 1, TagBytes.Length, ":").Trim(new char[] { ':' });
					sre += string.Format(" [{0}] {1}", htype, id);
				}
			}
			else
			{
				// Argument {2} comes first, so a tag without a name, such as 150 with 3 bytes,
				// reads "[150](***) sz:3, [..]".
				sre = sre + string.Format("{2} sz:{0}, [{1}]", TagSZ, TagBytesAsHEXString, isDef ? "" : "(***)");
			}
			return sre;
		}
	}
}
