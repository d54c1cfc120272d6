namespace NorvoRo.Loadbank
{	// Since the EMU's main job is data streaming, we can query the rev 100 UDP for board rev and
	// if it's 4289046015, we know it's an EMU, and just stream.
	//  For what is viewed as a CPU, the current plan is to assign a version number in the firmware
	// (similar to our EMU rev except not as easy to query and detect what it is). Before we brick flash
	// a version, we would query the status for board rev, and ei1.

	public enum BoardRevision : uint
	{
		/// <summary>
		/// The codes are not in generation order: GEN1 is 7 and GEN7 is 8.
		/// </summary>
		GEN1 = 0x07,
		GEN2 = 0x01,
		GEN3 = 0x02,
		GEN4 = 0x04,
		GEN5 = 0x05,
		GEN6 = 0x06,
		GEN7 = 0x08,
		/// <summary>
		/// Any value outside the GEN codes is treated as an EMU, so it must not collide with a GEN
		/// code.
		/// </summary>
		EMU = 0xFF1100FF
	}
}
