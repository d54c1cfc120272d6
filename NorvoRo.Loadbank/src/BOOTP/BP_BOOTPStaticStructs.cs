/*
 * Gives names to the byte codes found in BOOTP packets: the op code, the hardware type, vendor
 * option tags, DHCP message types and NetBIOS node types, all of which BOOTPPacket and
 * VendorOption cast raw bytes into.
 */
namespace NorvoRo.BOOTP
{
	// https://www.unixtutorial.org/how-bootp-and-dhcp-works
	// https://datatracker.ietf.org/doc/html/rfc2131
	// https://www.iana.org/assignments/bootp-dhcp-parameters/bootp-dhcp-parameters.xhtml#options
	// https://en.wikipedia.org/wiki/Dynamic_Host_Configuration_Protocol
	public enum BOOTPOpCodeEnum : byte
	{
		/// <summary>
		/// These match the op byte; any other value read from a packet casts to an enum value that
		/// has no name.
		/// </summary>
		REQUEST = 1, REPLY = 2
	}
	/// <summary>
	/// Values match the htype byte, and the client-identifier option also uses them for its first
	/// byte.
	/// </summary>
	public enum HardwareTypeEnum : byte
	{
		Ethernet = 0x01, // 1
		Experimental_Ethernet = 0x02, // 2
		Amateur_Radio_AX25 = 0x03, // 3
		Proteon_ProNET_Token_Ring = 0x04, // 4
		Chaos = 0x05, // 5
		IEEE_802 = 0x06, // 6
		ARCNET = 0x07, // 7
		Hyperchannel = 0x08, // 8
		Lanstar = 0x09, // 9
		Autonet_Short_Address = 0x0A, // 10
		LocalTalk = 0x0B, // 11
		LocalNet = 0x0C, // 12
		Ultra_link = 0x0D, // 13
		SMDS = 0x0E, // 14
		Frame_Relay = 0x0F, // 15
		ATM16 = 0x10, // 16
		HDLC = 0x11, // 17
		Fibre_Channel = 0x12, // 18
		ATM19 = 0x13, // 19
		Serial_Line = 0x14, // 20
		ATM21 = 0x15, // 21
		MIL_STD_188_220 = 0x16, // 22
		Metricom = 0x17, // 23
		IEEE_1394_1995 = 0x18, // 24
		MAPOS = 0x19, // 25
		Twinaxial = 0x1A, // 26
		EUI64 = 0x1B, // 27
		HIPARP = 0x1C, // 28
	}
	/// <summary>
	/// The tag list has gaps, and tags not listed here print as numbers, which VendorOption marks
	/// with "(***)".
	/// </summary>
	public enum VendorTagEnum
	{
		/// <summary>
		/// PAD and END are the only tags the vendor parser treats specially, as filler and as the
		/// terminator.
		/// </summary>
		PAD = 0
		, Subnet_Mask = 1
		, Time_Offset = 2
		, Router = 3
		, Time_Server_Option = 4
		, Name_Server = 5
		, Domain_Server = 6
		, Hostname = 12
		, Domain_Name = 15
		, MTU_Interface = 26
		, Broadcast_Address = 28
		, Router_Discovery = 31
		, Router_Request = 32
		, Static_Route = 33
		, NIS_Domain_Name = 40
		, NIS_SERVERS = 41
		, NTP_SERVERS = 42
		, _Vender_Specific = 43
		, NETBIOS_Name_Server = 44
		, NETBIOS_Distribution_Server = 45
		, NETBIOS_Node_Type = 46
		, NETBIOS_Scope = 47
		, XWindow_Font_Server = 48
		, XWindow_Manager_Server = 49
		, Address_Request = 50
		, Address_Time = 51
		, Overload = 52
		, DHCP_Message_Type = 53
		, DHCP_Server_ID = 54
		, Parameter_List = 55
		, DHCP_Message = 56
		, DHCP_Max_Message_Size = 57
		, Renewal_Time = 58
		, Rebinding_Time = 59
		, Class_ID = 60
		, Cliend_ID = 61
		, Client_FQDN = 81
		, Domain_Search = 119
		, SIP_Servers_DHCP_Option = 120
		, Classless_Static_Route_Option = 121
		, VenderID_Vendor_Specific_Information = 125
		, END = 255
	}
	public enum DHCPMessageTypeEnum
	{
		/// <summary>
		/// DHCPINFORM has no explicit value, so it follows DHCPDECLINE's run and gets 8.
		/// </summary>
		DHCPDISCOVER = 1, DHCPOFFER = 2, DHCPREQUEST = 3, DHCPDECLINE = 4, DHCPACK = 5, DHCPNAK = 6, DHCPRELEASE = 7, DHCPINFORM
	}
	public enum NetbiosNodeTypeEnum
	{
		/// <summary>
		/// These are single-bit values, but the enum has no Flags attribute, so combinations do not
		/// print as names.
		/// </summary>
		B_node = 0x1, P_node = 0x2, M_node = 0x4, H_node = 0x8
	}
}
