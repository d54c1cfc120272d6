/*
 * Storage-type codes held as ushort, grouped by value range: 0x10 to 0x14 cover name and tap
 * layouts, and 0x20 to 0x25 cover kW, kVAR and resolution layouts.
 */
using System;

namespace NorvoRo.Loadbank
{
	/// <summary>
	/// Any use of HardcodedSubModel raises a compiler warning because of its Obsolete attribute.
	/// </summary>
	public enum ArbitraryStorageTypeEnum : ushort
	{
		Unknown = 0
		, JustName = 0x10
		, SingleTapAndName = 0x11
		, DoubleTapAndName = 0x12
		, DoubleTapAndName_TwoDigit = 0x13
		, BigStorageTapAndName = 0x14
		, SingleKWTapAndName = 0x20
		, DoubleKWTapAndName = 0x21
		, SingleKVARTapAndName = 0x22
		, DoubleKVARTapAndName = 0x23
		, [Obsolete("Please don't use this yet 2023-09-19")] HardcodedSubModel = 0x24
		, ResolutionKWDoubleTapAndName = 0x25
	}
}
