/*
 * Provides bit-mask helpers for UInt32 words and small data holders used with the loadbank: event
 * arguments, a button enable state, serial-port and temperature settings, and probe status
 * records. Each binary class's TryParse reads its fields with BitConverter, in the machine's byte
 * order, from a start index in declaration order. Where a class also has ToBytes, it writes the
 * same fields in that same order, so the two layouts must change together. Every instance stands
 * alone, with no state shared between classes.
 */
using NorvoRo.Loadbank.Extracted;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace NorvoRo.Loadbank
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// True when any bit of bm is set in val, so a multi-bit mask passes on a partial match,
        /// unlike the two-argument IsSet below, which needs every bit.
        /// </summary>
        public static Boolean IsSet(this UInt32 val, SoftIOBitMask bm)
        {
            return ((val & (UInt32)bm) != 0);
        }
        public static Boolean IsSet(this UInt32 val, SoftAlarmBitMask bm)
        {
            return ((val & (UInt32)bm) != 0);
        }
        public static UInt32 SetBitState(this UInt32 val, SoftIOBitMask bm, Boolean BitIsAOne)
        {
            UInt32 otmp = val;
            UInt32 tbits = (UInt32)bm;
            // OR forces the mask bits on; the XOR below then flips those same bits off when
            // BitIsAOne is false. Other bits are untouched either way: val 0b1010 with bm 0b0110
            // gives 0b1110 for true and 0b1000 for false.
            otmp |= tbits;
            /// Here we just invert if the caller wants the "clear bit when true" semantic.
            if (!BitIsAOne)
            {
                otmp ^= tbits;
            }
            return otmp;
        }
        /// <summary>
        /// Same OR-then-XOR scheme as above, for the alarm mask type.
        /// </summary>
        public static UInt32 SetBitState(this UInt32 val, SoftAlarmBitMask bm, Boolean BitIsAOne)
        {
            UInt32 otmp = val;
            UInt32 tbits = (UInt32)bm;
            otmp |= tbits;
            /// Here we just invert if the caller wants the "clear bit when true" semantic.
            if (!BitIsAOne)
            {
                otmp ^= tbits;
            }
            return otmp;
        }
        /// <summary>
        /// Not an extension method, so it must be called as ExtensionMethods.IsSet. It needs all
        /// mask bits set: val 0b0101 with mask 0b0110 gives 0b0100, which is not equal, so false. A
        /// zero mask always gives true.
        /// </summary>
        public static Boolean IsSet(UInt32 val, UInt32 mask)
        {
            return ((val & mask) == mask);
        }
        /// <summary>
        /// Raw-mask form of SetBitState: it sets every mask bit, or clears every mask bit when
        /// BitsAreAOne is false, and keeps all other bits.
        /// </summary>
        public static UInt32 SetBitsFromMask(UInt32 val, UInt32 mask, Boolean BitsAreAOne)
        {
            UInt32 otmp = val;
            UInt32 tbits = mask;
            otmp |= tbits;
            /// Here we just invert if the caller wants the "clear bit when true" semantic.
            if (!BitsAreAOne)
            {
                otmp ^= tbits;
            }
            return otmp;
        }
    }

    /// <summary>
    /// UI/Button enable state
    /// </summary>
    public class SwitchEnableStates
    {                        
        public Boolean UserDisabled = false;
        public Boolean LowFlowDisabled = false;

        /// <summary>
        /// The superset as controlled by userdisabled/lowflowdisbaled together
        /// </summary>
        public Boolean isEnabled
        {
            get                                                                     
            {                                                                       
                // Enabled only when neither flag is set; either one alone disables.
                return (!UserDisabled && !LowFlowDisabled);
            }
        }            
    }

    public class LoadbankEventArgs : EventArgs
    {
        /// <summary>
        /// The parameterless constructor leaves EventType at LBCMD_LAST_EMPTY and EventObject null.
        /// </summary>
        public lbCMDS EventType     = lbCMDS.LBCMD_LAST_EMPTY;
        public Object EventObject   = null;

        public LoadbankEventArgs()
        {
        }
        public LoadbankEventArgs(lbCMDS lbe, Object eo)
        {
            EventType = lbe;
            EventObject = eo;
        }
    }

    /// <summary>
    /// Event argument for FindByIP piece
    /// </summary>
    public class DeviceIPAndMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Starts as IPAddress.None rather than null until a constructor sets it.
        /// </summary>
        public IPAddress theIP = IPAddress.None;
        public string SerialNumber = "";
        public string Message = "";

        public DeviceIPAndMessageEventArgs()
        {
        }
        public DeviceIPAndMessageEventArgs(IPAddress ipa, string strSerialNumber, string msg = "")
        {
            theIP = ipa;
            SerialNumber = strSerialNumber;
            Message = msg;
        }
    }

    /// <summary>
    /// Event argument for FindByIP piece 
    /// </summary>
    public class DeviceMessageEventArgs : EventArgs
    {
        public string Message = "";

        public DeviceMessageEventArgs()
        {
        }
        public DeviceMessageEventArgs(string msg)
        {
            Message = msg;
        }
    }

    // This is overly complicated for a 4-in-out loadbank w/o MODBUS, so there will only be one set of serial config vars
    /// <summary>
    /// Contained system Serialport settings
    /// </summary>
    public class __UARTConfig : BaseLoadbankStruct
    {
        public UInt32 Baud       = 38400u;
        public UInt32 StopBits   = 1;
        /// <summary>
        /// Two UInt32 fields of 4 bytes each; TryParse demands this many bytes and ToBytes emits
        /// exactly this many.
        /// </summary>
        public const int ExpectedSize = 8;

        public void SetFromValues(UInt32 newBaud, UInt32 newStopBits)
        {
            Baud        = newBaud;
            StopBits    = newStopBits;
            // Marks the values valid without any parse, so locally set values look the same to
            // callers as parsed ones.
            ValidParse = ValidParseEnum.TRUE; 
        }
        public Int32 TryParse(byte[] data, Int32 startIDX)
        {
            Int32 packetSize    = ExpectedSize;
            Int32 idx           = startIDX;
            ValidParse          = ValidParseEnum.FALSE;
            // On a short buffer the fields keep their old values, ValidParse stays FALSE and the
            // returned index equals startIDX, so a caller sees no progress. On success it returns
            // startIDX + 8.
            if ((startIDX + packetSize) <= data.Length)
            {
                Baud        = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                StopBits    = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                ValidParse = ValidParseEnum.TRUE;
            }
            return (idx);
        }
        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(Baud));
            bytes.AddRange(BitConverter.GetBytes(StopBits));
            return (bytes.ToArray());
        }
    }

    /// <summary>
    /// Contained system Serialport settings
    /// </summary>
    public class _UARTConfig_OLD : BaseLoadbankStruct
    {
        public UInt32 PortA_Baudrate = 38400u;
        public UInt32 PortA_StopBits = 1;
        public UInt32 PortA_DataBits = 8;
        public UInt32 PortB_Baudrate = 38400u;
        public UInt32 PortB_StopBits = 1;
        public UInt32 PortB_DataBits = 8;
        /// <summary>
        /// Six UInt32 fields, 4 bytes each.
        /// </summary>
        public const int ExpectedSize = 24;

        public Int32 TryParse(byte[] data, Int32 startIDX)
        {
            Int32 packetSize    = ExpectedSize;
            Int32 idx           = startIDX;
            // This TryParse never sets ValidParse; the only sign of a short buffer is a returned
            // index equal to startIDX, while success returns startIDX + 24.
            if ((startIDX + packetSize) <= data.Length)
            {
                PortA_Baudrate      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                PortA_StopBits      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                PortA_DataBits      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                PortB_Baudrate      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                PortB_StopBits      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                PortB_DataBits      = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
            }
            return (idx);
        }
        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(PortA_Baudrate));
            bytes.AddRange(BitConverter.GetBytes(PortA_StopBits));
            bytes.AddRange(BitConverter.GetBytes(PortA_DataBits));
            bytes.AddRange(BitConverter.GetBytes(PortB_Baudrate));
            bytes.AddRange(BitConverter.GetBytes(PortB_StopBits));
            bytes.AddRange(BitConverter.GetBytes(PortB_DataBits));
            return (bytes.ToArray());
        }
    }


    public class TemperatureSetup : BaseLoadbankStruct
    {
        public const int MAX_TEMP_PROBES = 20;
        public const int DEFAULT_No_Talk_TimeoutMS = 5 * 1000;

        public Single OverTempDegreesF                      = 0.0f;
        public Int32 MillisecondsBeforeProbeNoTalkTimeout   = DEFAULT_No_Talk_TimeoutMS; /// Default 5 seconds
        public Single TemperatureBand                       = 5.0f; /// "Band/TemperatureDelta" == cooldown temperature from too hot band being active
        /// <summary>
        /// Recomputed on every read from the two fields: OverTempDegreesF 150 with TemperatureBand
        /// 5 gives 145.
        /// </summary>
        public Single RecoverTemperature                    { get { return (OverTempDegreesF - TemperatureBand); } }
        public List<UInt32>aryProbeIDs                      = new List<uint>();

        /// <summary>
        /// Pack the parameters into a byte array from the contained values
        /// </summary>
        /// <returns>Byte array with properly sized members</returns>
        public byte[] ToBytes()
        {
            // Layout is the float threshold, the Int32 timeout, then the float band (12 bytes),
            // followed by 4 bytes per probe ID with no count in front. Three probes give 24 bytes.
            List<byte> bytes = new List<byte>();

            bytes.AddRange(BitConverter.GetBytes(OverTempDegreesF));
            bytes.AddRange(BitConverter.GetBytes(MillisecondsBeforeProbeNoTalkTimeout));
            bytes.AddRange(BitConverter.GetBytes(TemperatureBand));
            foreach (UInt32 uiProbeID in aryProbeIDs)
            {
                bytes.AddRange(BitConverter.GetBytes(uiProbeID));
            }
            return (bytes.ToArray());
        }

        public static double F2C(double TemperatureF)
        {
            // 212 °F gives (212 - 32) * 5/9 = 100 °C.
            return ((TemperatureF - 32) * (5.0 / 9.0));       // c = (((f - 32) * 5) / 9)
        }
        public static double C2F(double TemperatureC)
        {
            // 100 °C gives 100 * 9/5 + 32 = 212 °F.
            return ((TemperatureC * (9.0 / 5.0)) + 32);    // f = (((c * 9) / 5) + 32)
        }
    }

    /// <summary>
    /// This provides the list of known probe and LC IDs that are "bad" from the system
    /// </summary>
    public class TemperatureDevicesStatuses : BaseLoadbankStruct
    {
        public DateTime Timestamp = DateTime.MinValue;
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public PROBE_STATUS_MSG[] Probes = new PROBE_STATUS_MSG[0];

        public TemperatureDevicesStatuses()
        {
        }
        public TemperatureDevicesStatuses(PROBE_STATUS_MSG[] probes, DateTime dtTimestamp)
        {
            Timestamp = dtTimestamp;
            Probes = probes;
        }

    }


    /// <summary>
    /// A probe status as received from the DS18B20 at various stages 
    /// </summary>
    public class PROBE_STATUS_MSG : BaseLoadbankStruct
    {
        /// <summary>
        /// One UInt32 ID, one Single temperature and one Int32 status, 4 bytes each.
        /// </summary>
        public const int NeedSize = 12;
        public uint     ProbeID = 0;
        public float    TemperatureValue = float.NaN;
        public int      ProbeStatus = 0x0000;


        public bool TryParse(byte[] data, int StartIDX)
        {
            ValidParse = ValidParseEnum.FALSE;
            // A null or short buffer returns false and leaves the earlier field values in place.
            if ((data != null) && ((data.Length >= (StartIDX + PROBE_STATUS_MSG.NeedSize))))
            {
                int idx = StartIDX;
                ProbeID = BitConverter.ToUInt32(data, idx); idx += sizeof(UInt32);
                TemperatureValue = BitConverter.ToSingle(data, idx); idx += sizeof(Single);
                ProbeStatus = BitConverter.ToInt32(data, idx); idx += sizeof(Int32);
                ValidParse = ValidParseEnum.TRUE;
            }
            return (ValidParse == ValidParseEnum.TRUE);
        }

        public String StatusString()
        {
            string retVal = "";
            var thestatus = ProbeStatus;
            // Bit 0x0001 is reported as NoCom and bit 0x0002 as BadVal; other bits only show
            // through the hex fallback below.
            bool bNoCom = (thestatus & 0x0001) == 0x0001;
            bool bBadVal = (thestatus & 0x0002) == 0x0002;
            if (bNoCom)
            {
                retVal = (retVal + "NoCom|");
            }
            if (bBadVal)
            {
                retVal = (retVal + "BadVal|");
            }
            if (String.IsNullOrEmpty(retVal))
            {
                // Reached when neither known bit is set. A positive status prints as four hex
                // digits, so 0x0010 gives "0x0010", and zero or a negative status prints "OK".
                retVal = ((ProbeStatus > 0) ? ("0x" + ProbeStatus.ToString("X4")) : "OK");
            }
            else
            {
                // Both bits set builds "NoCom|BadVal|", and trimming leaves "NoCom|BadVal".
                retVal = retVal.Trim(new char[] { '|' });   // strip any leading\trailing pipe
            }
            return (retVal);
        }

        public override String ToString()
        {
            // ProbeID 7 at 72.456 with status 0 yields [TD7] "72.46"  [OK], because 0.0# keeps one
            // to two decimals.
            return (String.Format("[TD{0}] \"{1:0.0#}\"  [{2}]", ProbeID, TemperatureValue, StatusString()));
        }
    }
}
