/*
 * Defines single-bit flags over a uint so values can be combined with bitwise OR; the two lowest
 * bits report high-voltage sense and relay state.
 */
using System;


namespace NorvoRo.Loadbank.HardwareConfigs
{
    [Flags]
    public enum OhmsMeterBits : uint
    {
        _None_ = 0x0000,
        HIGHVOLT_SENSE_DETECTED = 0x0001,
        HIGHVOLT_RELAY_ENGAGED = 0x0002,

        /// <summary>
        /// Each remaining bit up to 0x8000 is named by its own value.
        /// </summary>
        _NA_0004 = 0x0004,
        _NA_0008 = 0x0008,
        _NA_0010 = 0x0010,
        _NA_0020 = 0x0020,
        _NA_0040 = 0x0040,
        _NA_0080 = 0x0080,
        _NA_0100 = 0x0100,
        _NA_0200 = 0x0200,
        _NA_0400 = 0x0400,
        _NA_0800 = 0x0800,
        _NA_1000 = 0x1000,
        _NA_2000 = 0x2000,
        _NA_4000 = 0x4000,
        _NA_8000 = 0x8000,
    }
}
