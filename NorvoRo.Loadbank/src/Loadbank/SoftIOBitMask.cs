/*
 * Soft I/O state as one Int32 bit mask, with four mode bits at the bottom and sixteen switch bits
 * above them.
 */
using System;

namespace NorvoRo.Loadbank
{
	[Flags]
	public enum SoftIOBitMask : Int32
	{
		RemoteMode = 0x1, VM240_480 = 0x2, Fans = 0x4, NA_Bit4 = 0x8,
		/// <summary>
		/// Switch n sits at 0x10 &lt;&lt; (n-1), so Switch1 is 0x10 and Switch16 is 0x80000.
		/// </summary>
		Switch1 = 0x10, Switch2 = 0x20, Switch3 = 0x40, Switch4 = 0x80,
		Switch5 = 0x100, Switch6 = 0x200, Switch7 = 0x400, Switch8 = 0x800,
		Switch9 = 0x1000, Switch10 = 0x2000, Switch11 = 0x4000, Switch12 = 0x8000,
		Switch13 = 0x10000, Switch14 = 0x20000, Switch15 = 0x40000, Switch16 = 0x80000,
		/// <summary>
		/// zzLast is bit 30, far above the highest switch.
		/// </summary>
		zzLast = 1 << 30
	}
}
