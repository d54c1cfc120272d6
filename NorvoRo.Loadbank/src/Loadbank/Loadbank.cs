/*
 * Reads and writes a fixed 128-byte storage block holding a load bank model name and, per voltage
 * tap, the W and/or VAR value of each switch. ArbitraryStorage owns the raw bytes and validates
 * them by comparing the type-tagged marker in the first two bytes with the last two, or with a
 * CRC16 when its static flag is set. Each TapAndNameStorage subclass fixes a type tag, tap count,
 * switches per tap, stored quantities and number format, and the shared ToBytes/TryParse pair
 * converts between TheTaps and that byte layout. FromArbitraryStorage picks the subclass from the
 * tag and parses the block, while the static factories build taps from kW or kVAR arrays,
 * serialize them and parse the bytes back, so the object holds exactly what was stored. A small
 * thread-argument class and a base class of field-size constants sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Used to cover all of the event args I could ever need.  Future projects I will start adding event args to the old ones for backwards compatibility.
    /// </summary>
    public class lttcThreadArgument
    {
        //if it finishes, should we do it on another thread?
        public bool WillBeAsync = true;
        //Was I told to pass in when I'm done
        public System.Threading.AutoResetEvent twARE = null;
        //should I copy data back
        public bool GetCopiesOfDataFirst = true;
        /// <summary>
        /// The parameterless form keeps the field defaults: asynchronous, no event to signal, and
        /// copy data first.
        /// </summary>
        public lttcThreadArgument()
        {
        }
        /// <summary>
        /// Copies the three settings as given; a null event is accepted and stored as is.
        /// </summary>
        public lttcThreadArgument(bool WillBeAsync, System.Threading.AutoResetEvent twARE, bool GetCopiesOfDataFirst)
        {
            this.WillBeAsync = WillBeAsync;
            this.twARE = twARE;
            this.GetCopiesOfDataFirst = GetCopiesOfDataFirst;
        }
    }
    /// <summary>
    /// Bit-serial CRC16 used by ArbitraryStorage to check a block when checksum checking is
    /// switched on.
    /// </summary>
    public static class Crc16
    {
        /// <summary>
        /// XORed into the register each time a 1 bit is shifted out of bit 15.
        /// </summary>
        const ushort s_generator = 0x8005;

        /// <summary>
        ///  Calculates CRC16
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="startingidx">where do I start. (not necessary for byte array</param>
        /// <param name="size">how many bytes</param>
        /// <returns>crc16 for the data</returns>
        public static ushort gen_crc16(byte[] data, int startingidx, int size)
        {
            // The register starts at zero and takes one data bit per pass, most significant bit
            // first; no final XOR or bit reflection is applied.
            ushort crc = 0;
            int j = 0;
            int carry;
            int i = startingidx;

            // size counts whole bytes, so zero or a negative size returns 0 without reading data;
            // startingidx + size must stay within the array or the read below throws
            // IndexOutOfRangeException.
            while (size > 0)
            {
                // The top bit is saved before the shift because the shift discards it, and it
                // decides whether the polynomial is applied.
                carry = crc >> 15;
                crc <<= 1;
                // Bit (7 - j) of the current byte enters at bit 0.
                crc |= (ushort)((data[i] >> (7 - (j))) & 0x01);

                j++;

                // After the eighth bit of a byte the bit counter resets and the next byte is
                // taken.
                if (j > 7)
                {
                    j = 0;
                    i++;
                    size--;
                }
                if (carry != 0)
                    crc = (ushort)(crc ^ s_generator);
            }
            // Example: the single byte 0x80 puts its 1 bit in at bit 0 and shifts it up to bit 7
            // by the eighth pass; no 1 ever leaves bit 15, so the result is 0x0080.
            return crc;
        }
    }
    /// <summary>
    /// Holds one fixed-size raw block; subclasses decide how the bytes between the two end words
    /// are laid out.
    /// </summary>
    public class ArbitraryStorage : BaseLoadbankStruct
    {
        /// <summary>
        /// Every block is exactly this many bytes; TryParse copies this many, and subclasses may
        /// fill at most this minus the two two-byte end words.
        /// </summary>
        public const int StorageSize = 128;
        /// <summary>
        /// The bits every valid block must carry in its first word; the bits outside this mask hold
        /// the storage type.
        /// </summary>
        public const UInt16 MarkerFlagValue = 0xa500;
        /// <summary>
        /// Shared by every instance: when true, blocks whose type value is 32 or more are checked
        /// by CRC instead of by matching end words.
        /// </summary>
        public static bool DidIMakeTheChecksumStuff = false;
        public ArbitraryStorage()
        {
        }
        /// <summary>
        /// raw data in bytes
        /// </summary>
        public byte[] RawData
        {
            // Returns the backing array itself, so writes through it change this object; ToBytes
            // returns a copy instead.
            get { return _Data; }
        }
        /// <summary>
        /// first sixteen bits = the version check, start marker, length, etc
        /// </summary>
        protected byte[] _Data = new byte[StorageSize];

        /// <summary>
        /// just grabs the first two bytes from the list
        /// </summary>
        private UInt16 FirstTwoBytes
        {
            get
            {
                // The first word is read with BitConverter, so in the machine's byte order; a
                // block shorter than StorageSize reads as 0, which never passes the marker test.
                return (_Data.Length >= StorageSize) ? BitConverter.ToUInt16(_Data, 0) : (UInt16)0;
            }
        }
        /// <summary>
        /// just grabs the last two bytes from the list
        /// </summary>
        public UInt16 LastTwoBytes
        {
            get
            {
                // Reads bytes 126 and 127, which hold either a repeated marker or a CRC depending
                // on the check in use.
                return (_Data.Length >= StorageSize) ? BitConverter.ToUInt16(_Data, StorageSize - 2) : (UInt16)0;
            }
        }
        public UInt16 StartMarkerAndVersion { get { return FirstTwoBytes; } }
        /// <summary>
        /// EndMarkerAndVersion and EndCRC read the same bytes; which meaning applies depends on the
        /// check MarkerAndChecksumGood uses.
        /// </summary>
        public UInt16 EndMarkerAndVersion { get { return LastTwoBytes; } }
        public UInt16 EndCRC { get { return LastTwoBytes; } }

        public ArbitraryStorageTypeEnum StoredInBytesType
        {
            get
            {
                // Clears the marker bits and keeps the rest as the type, e.g. a first word of
                // 0xA503 gives type 3.
                return (ArbitraryStorageTypeEnum)(FirstTwoBytes & ~MarkerFlagValue);
            }
        }
        public bool MarkerAndChecksumGood
        {
            get
            {
                UInt16 UIFlagCheck = FirstTwoBytes;
                UInt16 UIEndCheck = LastTwoBytes;
                UInt16 flagCHECK = (UInt16)(UIFlagCheck & MarkerFlagValue);
                UInt16 FirstPartOfFlag = (UInt16)(UIFlagCheck & ~MarkerFlagValue);
                // Passes only when all marker bits are set in the first word; the type bits don't
                // affect this part.
                bool bFlagGood = flagCHECK == MarkerFlagValue;
                // Default rule: the end word must repeat the start word exactly, as
                // TapAndNameStorage.ToBytes writes it.
                bool bFirstEndMatch = UIFlagCheck == UIEndCheck;

                if (DidIMakeTheChecksumStuff)
                {
                    // The CRC rule applies only to types of 32 and up; lower types keep the
                    // end-word match even when the flag is set.
                    if (FirstPartOfFlag >= 32)
                    {
                        // The CRC covers bytes 0 through 125, everything but the final word it is
                        // compared with.
                        UInt16 checksm = Crc16.gen_crc16(_Data, 0, _Data.Length - 2);//account for last 2 bytes
                        bFirstEndMatch = checksm == EndCRC;
                    }
                }

                // Both the marker and the end check must pass; a zero-filled block fails on the
                // marker.
                return bFlagGood && bFirstEndMatch;
            }
        }

        public virtual bool TryParse(byte[] data, int StartIDX)
        {
            bool retval = false;

            // Needs a non-null array with at least 128 bytes from StartIDX onward; a negative
            // StartIDX passes this test but makes Array.Copy throw.
            if ((data != null) && (data.Length >= (StorageSize + StartIDX)))
            {
                // Copies exactly StorageSize bytes; anything after them in data is ignored.
                Array.Copy(data, StartIDX, _Data, 0, _Data.Length);
                retval = true;
            }
            // ValidParse is only raised here; a failed parse leaves both the bytes and an earlier
            // ValidParse value untouched.
            if (retval)
                ValidParse = ValidParseEnum.TRUE;
            return retval;
        }
        public virtual byte[] ToBytes()
        {
            // The list copy gives callers a new array, so changing the result doesn't touch _Data.
            List<byte> data = new List<byte>();
            data.AddRange(_Data);

            return data.ToArray();
        }
        public virtual void WipeData(byte ClearByte)
        {
            // Overwrites every byte, the two end words included; the typed fields of a subclass
            // keep their values until the next TryParse.
            for (int i = 0; i < _Data.Length; i++)
            {
                _Data[i] = ClearByte;
            }
        }
    }
    /// <summary>
    /// Stores the loadbank model name and its tap definitions in the arbitrary storage.
    /// 
    /// 0-1         marker and storage type
    /// 2-17        LoadbankModelName, zero padded
    /// next 4      model number (only when IContainModelNumber)
    /// next 4      resolution multiplier (only for ValueStorageFormatEnum.ResolutionMultiplier)
    /// per tap     voltage, frequency, then W and/or VAR for each switch
    /// 126-127     marker and storage type repeated
    /// </summary>
    public abstract class TapAndNameStorage : ArbitraryStorage
    {
        /// <summary>
        /// Read from bytes 2 to 17 by TryParse and written as 16 bytes by ToBytes.
        /// </summary>
        public string LoadbankModelName = "";
        /// <summary>
        /// Only stored and read when IContainModelNumber is true; the factories pass a
        /// SupportedHWConfigs value and FromArbitraryStorage a placeholder of -1.
        /// </summary>
        public Int32 Model_Optional = 0;
        /// <summary>
        /// Factor between the stored numbers and W/VAR values; TryParse overwrites it from
        /// ValueFormat (100, 10 or 1) or, for ResolutionMultiplier format, from the stored UInt32.
        /// </summary>
        public double ResolutionMultiplier = 1;
        /// <summary>
        /// Not stored in the bytes: each subclass sets it in its constructor and both TryParse and
        /// ToBytes take the layout from it, so the type tag alone decides how a block is decoded.
        /// </summary>
        public ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.OriginalStorage;
        /// <summary>
        /// 0,1,or 2
        /// </summary>
        public List<TapDefinitionDouble> TheTaps = new List<TapDefinitionDouble>();

        #region virtual and abstract defines
        /// <summary>
        /// returns the current arbitrary storage
        /// </summary>
        public abstract ArbitraryStorageTypeEnum StorageType { get; }
        /// <summary>
        /// when storing data, this tells how many taps are in storage (be sure to fit this into the 124 bytes
        /// </summary>
        public abstract int NumTaps { get; }
        /// <summary>
        /// when storing data, this is how many getters and setters are there in each class  (be sure to fit this into the 124 bytes
        /// </summary>
        public abstract int SwitchesPerTap { get; }
        /// <summary>
        /// when storing data, tells the parsing method if using W values (be sure to fit this into the 124 bytes
        /// </summary>
        public abstract bool storeKW { get; }
        /// <summary>
        /// when storing data, tells the parsing method if using VAR values (be sure to fit this into the 124 bytes
        /// </summary>
        public abstract bool storeKVAR { get; }
        /// <summary>
        /// Subclasses that return true get a four-byte Int32 model number right after the name.
        /// </summary>
        public virtual bool IContainModelNumber { get { return false; } }
        #endregion
        protected TapAndNameStorage()
        {
        }
        public ushort ExpectedMarkerVersion
        {
            get
            {
                // The word written at both ends of the block, e.g. a type value of 2 gives 0xA502.
                return (ushort)(MarkerFlagValue | (ushort)StorageType);
            }
        }

        public override bool TryParse(byte[] thedata, int StartIDX)
        {
            bool retval = false;
            
            // The base call copies the 128 bytes first; if it fails, the typed fields keep their
            // old values and false is returned.
            if (base.TryParse(thedata,StartIDX))
            {
                // Fields are reset before reading so nothing from an earlier parse is mixed in;
                // Model_Optional is only replaced when the type stores it.
                LoadbankModelName = "";
                TheTaps.Clear();

                ValueStorageFormatEnum StorageFormat = ValueFormat;
                // Reading starts after the two-byte marker; currentIDX then walks forward in the
                // same order ToBytes writes the payload.
                int currentIDX = sizeof(UInt16);
                LoadbankModelName = ByteManip.ByteArrayToChoppedString(_Data, currentIDX, szLoadbankModelName);
                currentIDX += szLoadbankModelName;

                if (IContainModelNumber)
                {
                    // Read in machine byte order like every multi-byte field here;
                    // BitConverter.GetBytes in ToBytes writes the same order.
                    Model_Optional = BitConverter.ToInt32(_Data, currentIDX);
                    currentIDX += sizeof(Int32);
                }

                // Fixed multipliers: a stored 1234 becomes 123400 in OriginalStorage and 12340 in
                // TwoDigitStorage, and a stored float 1234.0 stays 1234.
                if (StorageFormat == ValueStorageFormatEnum.OriginalStorage)
                {
                    ResolutionMultiplier = 1e2;
                }
                else if (StorageFormat == ValueStorageFormatEnum.TwoDigitStorage)
                {
                    ResolutionMultiplier = 1e1;
                }
                else if (StorageFormat == ValueStorageFormatEnum.FloatStorage)
                {
                    ResolutionMultiplier = 1e0;
                }
                else if (StorageFormat == ValueStorageFormatEnum.ResolutionMultiplier)
                {
                    // Only this format carries its multiplier in the block, as four bytes after
                    // the name or model number.
                    UInt32 dataUInt = BitConverter.ToUInt32(_Data, currentIDX);
                    currentIDX += sizeof(UInt32);
                    ResolutionMultiplier = (double)dataUInt;
                }

                // Always reads NumTaps taps; when a block was written with fewer, the missing taps
                // come from the cleared tail as 0 V, 0 Hz and all-zero switches.
                for (int taps = 0; taps < NumTaps; taps++)
                {
                    TapDefinitionDouble temp = new TapDefinitionDouble(0, 0, StorageFormat);
                    // Float and resolution formats keep voltage and frequency as Single; the two
                    // fixed formats keep them as whole UInt16 values.
                    if (StorageFormat == ValueStorageFormatEnum.FloatStorage || StorageFormat == ValueStorageFormatEnum.ResolutionMultiplier)
                    {// I don't think I like it this way.  Maybe If I could reliably find the dx resolution, I could copy how I did values
                        temp.Voltage = BitConverter.ToSingle(_Data, currentIDX);
                        currentIDX += sizeof(Single);
                        temp.Frequency = BitConverter.ToSingle(_Data, currentIDX);
                        currentIDX += sizeof(Single);
                    }
                    else
                    {
                        temp.Voltage = BitConverter.ToUInt16(_Data, currentIDX);
                        currentIDX += sizeof(UInt16);
                        temp.Frequency = BitConverter.ToUInt16(_Data, currentIDX);
                        currentIDX += sizeof(UInt16);
                    }

                    // storeKW and storeKVAR decide which of the two words each switch occupies; a
                    // quantity that isn't stored comes back as 0.
                    for (int steps = 0; steps < SwitchesPerTap; steps++)
                    {
                        SwitchPowerPairDouble stepw = new SwitchPowerPairDouble();
                        double kWcalc = 0, var = 0;

                        // Resolution format stores switch values as UInt16 even though its voltage
                        // and frequency are floats.
                        if (StorageFormat == ValueStorageFormatEnum.OriginalStorage || StorageFormat == ValueStorageFormatEnum.TwoDigitStorage
                            || StorageFormat == ValueStorageFormatEnum.ResolutionMultiplier)
                        {
                            if (storeKW)
                            {
                                kWcalc = BitConverter.ToUInt16(_Data, currentIDX);
                                currentIDX += sizeof(UInt16);
                            }
                            if (storeKVAR)
                            {
                                var = BitConverter.ToUInt16(_Data, currentIDX);
                                currentIDX += sizeof(UInt16);
                            }
                        }
                        else if (StorageFormat == ValueStorageFormatEnum.FloatStorage)
                        {
                            if (storeKW)
                            {
                                kWcalc = BitConverter.ToSingle(_Data, currentIDX);
                                currentIDX += sizeof(Single);
                            }
                            if (storeKVAR)
                            {
                                var = BitConverter.ToSingle(_Data, currentIDX);
                                currentIDX += sizeof(Single);
                            }
                        }
                        // Scales back to W and VAR: a stored 1234 with multiplier 100 gives
                        // W_Value 123400, and an unstored quantity stays 0.
                        stepw.W_Value = kWcalc * ResolutionMultiplier;
                        stepw.VAR_Value = var * ResolutionMultiplier;
                        temp.Values.Add(stepw);
                    }
                    // Taps are appended in stored order, so TheTaps[0] is the first tap in the
                    // block.
                    TheTaps.Add(temp);
                }
                // Returns true whenever the base copy worked; the marker and type tag are not
                // checked here.
                retval = true;
            }

            return retval;
        }

        public override byte[] ToBytes()
        {
            List<byte> data = new List<byte>();
            // Built from the subclass tag; it is placed at both ends once the payload is known to
            // fit.
            byte[] DPS_DeliniatedStartMarker = BitConverter.GetBytes(ExpectedMarkerVersion);
            ValueStorageFormatEnum StorageFormat = ValueFormat;

            // The payload is assembled without the marker, in the order TryParse reads it: name,
            // optional model number, optional multiplier, then taps.
            data.AddRange(ByteManip.StringToFixedSizeByteArray(LoadbankModelName, szLoadbankModelName));
            if(IContainModelNumber)
            {
                data.AddRange(BitConverter.GetBytes(Model_Optional));
            }
            // The local multiplier shadows the field, so the fixed formats don't overwrite it
            // here; only ResolutionMultiplier format uses the field's value.
            double ResolutionMultiplier = 1;

            if (StorageFormat == ValueStorageFormatEnum.OriginalStorage)
            {
                ResolutionMultiplier = 1e2;
            }
            else if (StorageFormat == ValueStorageFormatEnum.TwoDigitStorage)
            {
                ResolutionMultiplier = 1e1;
            }
            else if (StorageFormat == ValueStorageFormatEnum.FloatStorage)
            {
                ResolutionMultiplier = 1e0;
            }
            else if (StorageFormat == ValueStorageFormatEnum.ResolutionMultiplier)
            {
                ResolutionMultiplier = this.ResolutionMultiplier;
                // Written as UInt32, so only the whole part survives: a multiplier of 2.5 divides
                // values by 2.5 here but is read back as 2.
                data.AddRange(BitConverter.GetBytes((UInt32)this.ResolutionMultiplier));
            }
            // Writes at most NumTaps taps and stops early when TheTaps is shorter, so missing taps
            // take no bytes and end up zero.
            for (int taps = 0; taps < NumTaps && taps < TheTaps.Count; taps++)
            {
                TapDefinitionDouble tdf = TheTaps[taps];
                if (StorageFormat == ValueStorageFormatEnum.FloatStorage || StorageFormat == ValueStorageFormatEnum.ResolutionMultiplier)
                {
                    // Float and resolution formats store voltage and frequency as Single, four
                    // bytes each.
                    data.AddRange(BitConverter.GetBytes(tdf.fVoltage));
                    data.AddRange(BitConverter.GetBytes(tdf.fFrequency));
                }
                else
                {
                    // Fixed formats cast to UInt16, dropping fractions: 479.6 V is stored as 479.
                    data.AddRange(BitConverter.GetBytes(tdf.uiVoltage));
                    data.AddRange(BitConverter.GetBytes(tdf.uiFrequency));
                }
                for (int steps = 0; steps < SwitchesPerTap; steps++)
                {
                    // A switch beyond the tap's Values count is written as zeros, so every tap
                    // takes SwitchesPerTap entries.
                    SwitchPowerPairDouble stepw = new SwitchPowerPairDouble();

                    if (steps < tdf.Values.Count)
                    {
                        stepw = tdf.Values[steps];
                    }
                    // Divides by the multiplier the reader will multiply by; e.g. 12.34 kW is
                    // W_Value 12340, which in OriginalStorage becomes 123.4, is stored as 123 and
                    // reads back as 12300 W.
                    double valwatts = stepw.W_Value / ResolutionMultiplier;
                    double valvar = stepw.VAR_Value / ResolutionMultiplier;

                    if (StorageFormat == ValueStorageFormatEnum.FloatStorage)
                    {
                        if (storeKW)
                        {
                            data.AddRange(BitConverter.GetBytes((float)valwatts));
                        }
                        if (storeKVAR)
                        {
                            data.AddRange(BitConverter.GetBytes((float)valvar));
                        }
                    }
                    else
                    {
                        if (storeKW)
                        {
                            // The ushort cast drops the fraction and keeps the value only when the
                            // quotient lies between 0 and 65535.
                            data.AddRange(BitConverter.GetBytes((ushort)valwatts));
                        }
                        if (storeKVAR)
                        {
                            data.AddRange(BitConverter.GetBytes((ushort)valvar));
                        }
                    }
                }
            }

            byte[] dataTemp = data.ToArray();

            // The payload must fit in 124 bytes, the block minus the two end words; otherwise
            // _Data keeps its previous content, and that is what is returned.
            if (dataTemp.Length <= (StorageSize - 2 * DPS_DeliniatedStartMarker.Length))
            {
                // Clearing first leaves every unused byte between the payload and the end marker
                // at zero, which TryParse then reads as zeros.
                Array.Clear(_Data, 0, _Data.Length);
                Array.Copy(DPS_DeliniatedStartMarker, 0, _Data, 0, DPS_DeliniatedStartMarker.Length);
                Array.Copy(dataTemp, 0, _Data, sizeof(UInt16), dataTemp.Length);

                // The end word repeats the start word, which is what MarkerAndChecksumGood
                // compares when checksum checking is off.
                Array.Copy(DPS_DeliniatedStartMarker, 0, _Data, _Data.Length - DPS_DeliniatedStartMarker.Length, DPS_DeliniatedStartMarker.Length);
            }

            // Returns a copy of the whole 128-byte block.
            return base.ToBytes();
        }
        public static TapAndNameStorage FromArbitraryStorage(ArbitraryStorage b)
        {
            // A null input, a failed marker check or a type with no case below all yield null; a
            // JustName block, for example, has no case.
            TapAndNameStorage retval = null;
            if (b != null && b.MarkerAndChecksumGood)
            {
                ArbitraryStorageTypeEnum t = b.StoredInBytesType;
                switch (t)
                {
                    case ArbitraryStorageTypeEnum.SingleTapAndName:
                        {
                            // The name is a placeholder; TryParse below replaces it with the
                            // stored name.
                            retval = new SingleTapAndNameStorage("");
                            break;
                        }
                    case ArbitraryStorageTypeEnum.DoubleTapAndName:
                        {
                            // The tag picks the value format because the format isn't in the
                            // bytes: DoubleTapAndName decodes as OriginalStorage and its two-digit
                            // twin as TwoDigitStorage.
                            retval = new DoubleTapAndNameStorage("", ValueStorageFormatEnum.OriginalStorage);
                            break;
                        }
                    case ArbitraryStorageTypeEnum.DoubleTapAndName_TwoDigit:
                        {
                            retval = new DoubleTapAndNameStorage_TwoDigit("", ValueStorageFormatEnum.TwoDigitStorage);
                            break;
                        }

                    case ArbitraryStorageTypeEnum.SingleKWTapAndName:
                        {
                            // The -1 model is a placeholder; these types store a model number, so
                            // TryParse replaces it with the one in the block.
                            retval = new SingleKWTapAndNameStorage("", -1);
                            break;
                        }
                    case ArbitraryStorageTypeEnum.DoubleKWTapAndName:
                        {
                            retval = new DoubleKWTapAndNameStorage("", -1);
                            break;
                        }
                    case ArbitraryStorageTypeEnum.SingleKVARTapAndName:
                        {
                            retval = new SingleKVARTapAndNameStorage("", -1);
                            break;
                        }
                    case ArbitraryStorageTypeEnum.DoubleKVARTapAndName:
                        {
                            retval = new DoubleKVARTapAndNameStorage("", -1);
                            break;
                        }
                    case ArbitraryStorageTypeEnum.ResolutionKWDoubleTapAndName:
                        {
                            retval = new ResolutionKWDoubleTapAndNameStorage("", -1);
                            break;
                        }
                }
                if(retval!=null)
                    retval.TryParse(b?.RawData, 0);
            }
            return retval;
        }

        public static TapAndNameStorage FromStandardDoubleTapKWSwitches(string strModelName, double[] aryKW480, double[] aryKW240, ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.OriginalStorage)
        {
            // Fixed taps of 480 V and 240 V, both at 60 Hz, in that order.
            return FromDefinedDoubleTapKWSwitches(strModelName, 480, 60, aryKW480, 240, 60, aryKW240, ValueFormat);
        }
        public static TapAndNameStorage FromDefinedDoubleTapKWSwitches(string strModelName, double V0, double F0, double[] aryTap0KW, double V1, double F1, double[] aryTap1KW, ValueStorageFormatEnum ValueFormat)
        {
            TapAndNameStorage DoubleTapStorage = new DoubleTapAndNameStorage(strModelName, ValueStorageFormatEnum.OriginalStorage);
            // Only TwoDigitStorage gets its own type. Any other format is stored in the original
            // format of DoubleTapAndNameStorage, which is how its type tag is read back.
            if (ValueFormat == ValueStorageFormatEnum.TwoDigitStorage)
            {
                DoubleTapStorage = new DoubleTapAndNameStorage_TwoDigit(strModelName, ValueFormat);
            }
            // The ValueFormat passed here doesn't change the bytes; the storage object's own
            // format decides how the values are encoded.
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V0, F0, aryTap0KW, ValueFormat));
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V1, F1, aryTap1KW, ValueFormat));
            // ToBytes fills _Data, then TryParse clears TheTaps and rebuilds it from those bytes,
            // so the returned taps carry the stored precision and ValidParse is TRUE; a payload
            // over 124 bytes leaves a zeroed block to parse.
            DoubleTapStorage.TryParse(DoubleTapStorage.ToBytes(), 0); //need this line to fully parse
            return DoubleTapStorage;
        }
        public static TapAndNameStorage FromSingleTapKWSwitches(string strModelName, double V, double F, double[] aryKW, ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.OriginalStorage)
        {
            // This type always keeps OriginalStorage; ValueFormat only reaches the tap
            // constructor, which doesn't use it.
            TapAndNameStorage SingleTapStorage = new SingleTapAndNameStorage(strModelName);
            SingleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V, F, aryKW, ValueFormat));
            SingleTapStorage.TryParse(SingleTapStorage.ToBytes(), 0); //need this line to fully parse
            return SingleTapStorage;
        }
        public static TapAndNameStorage Create_DoubleKWTapAndNameStorage(string strModelName, SupportedHWConfigs shwc, double V0, double F0, double[] aryTap0KW, double V1, double F1, double[] aryTap1KW)
        {
            // The config enum value is stored as the model number.
            TapAndNameStorage DoubleTapStorage = new DoubleKWTapAndNameStorage(strModelName, (int)shwc);
            // Float formats keep W values unscaled, so fractional kW survive up to Single
            // precision.
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V0, F0, aryTap0KW, ValueStorageFormatEnum.FloatStorage));
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V1, F1, aryTap1KW, ValueStorageFormatEnum.FloatStorage));
            DoubleTapStorage.TryParse(DoubleTapStorage.ToBytes(), 0); //need this line to fully parse
            return DoubleTapStorage;
        }
        public static TapAndNameStorage Create_SingleKWTapAndNameStorage(string strModelName, SupportedHWConfigs shwc, double V0, double F0, double[] aryTap0KW)
        {
            TapAndNameStorage SingleTapStorage = new SingleKWTapAndNameStorage(strModelName, (int)shwc);
            SingleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V0, F0, aryTap0KW, ValueStorageFormatEnum.FloatStorage));
            SingleTapStorage.TryParse(SingleTapStorage.ToBytes(), 0); //need this line to fully parse
            return SingleTapStorage;
        }
        public static TapAndNameStorage Create_SingleKVARTapAndNameStorage(string strModelName, SupportedHWConfigs shwc, double V0, double F0, double[] aryTap0KVar)
        {
            TapAndNameStorage SingleTapStorage = new SingleKVARTapAndNameStorage(strModelName, (int)shwc);
            // Values go into VAR_Value; W_Value stays 0 and this type doesn't store it.
            SingleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKVARs(V0, F0, aryTap0KVar, ValueStorageFormatEnum.FloatStorage));
            SingleTapStorage.TryParse(SingleTapStorage.ToBytes(), 0); //need this line to fully parse
            return SingleTapStorage;
        }
        public static TapAndNameStorage Create_DoubleKVARTapAndNameStorage(string strModelName, SupportedHWConfigs shwc, double V0, double F0, double[] aryTap0KVar, double V1, double F1, double[] aryTap1KVar)
        {
            TapAndNameStorage DoubleTapStorage = new DoubleKVARTapAndNameStorage(strModelName, (int)shwc);
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKVARs(V0, F0, aryTap0KVar, ValueStorageFormatEnum.FloatStorage));
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKVARs(V1, F1, aryTap1KVar, ValueStorageFormatEnum.FloatStorage));
            DoubleTapStorage.TryParse(DoubleTapStorage.ToBytes(), 0); //need this line to fully parse
            return DoubleTapStorage;
        }
        public static TapAndNameStorage Create_ResolutionDoubleKWTapAndNameStorage(string strModelName, SupportedHWConfigs shwc,double resolution, double V0, double F0, double[] aryTap0KW, double V1, double F1, double[] aryTap1KW)
        {
            TapAndNameStorage DoubleTapStorage = new ResolutionKWDoubleTapAndNameStorage(strModelName, (int)shwc);
            // NaN asks for an automatic choice; any other value is used as given.
            if (Double.IsNaN(resolution))
            {
                List<double> allTheValues = new List<double>();
                foreach (var item in aryTap0KW)
                {
                    // Scaled to watts, the unit W_Value holds, so the choice matches what ToBytes
                    // divides.
                    allTheValues.Add(item*1000);
                }
                foreach (var item in aryTap1KW)
                {
                    allTheValues.Add(item * 1000);
                }
                // The largest per-value choice wins: 150 kW is 150000 W, which exceeds 65535 at 1
                // but fits at 10, so 10 is used for every switch.
                resolution = ResolutionKWDoubleTapAndNameStorage.ResolutionChoice(allTheValues.ToArray());
            }
            // Set before ToBytes because that format writes this field and divides by it.
            DoubleTapStorage.ResolutionMultiplier = resolution;
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V0, F0, aryTap0KW, ValueStorageFormatEnum.ResolutionMultiplier));
            DoubleTapStorage.TheTaps.Add(TapDefinitionDouble.CreateTapFromKWs(V1, F1, aryTap1KW, ValueStorageFormatEnum.ResolutionMultiplier));
            // The round trip stores the multiplier as a UInt32 and reads it back, so a non-whole
            // resolution is truncated in the returned object.
            DoubleTapStorage.TryParse(DoubleTapStorage.ToBytes(), 0); //need this line to fully parse
            return DoubleTapStorage;
        }
    }
    /// <summary>
    /// Name-only layout with no taps, sharing the JustName tag with JustNameStorage;
    /// FromArbitraryStorage creates neither.
    /// </summary>
    public class IgnoreTheABS : TapAndNameStorage
    {
        public IgnoreTheABS()
        {
        }
        /// <summary>
        /// Only the name is set; ValueFormat stays OriginalStorage, which has no effect with no
        /// taps.
        /// </summary>
        public IgnoreTheABS(string LoadbankModelName)
        {
            this.LoadbankModelName = LoadbankModelName;
        }
        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.JustName; } }

        public override int NumTaps { get { return 0; } }

        public override int SwitchesPerTap { get { return 0; } }
        public override bool storeKW { get { return false; } }
        public override bool storeKVAR { get { return false; } }
        #endregion
    }
    public class JustNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Serializes to the marker, the 16-byte name and zeros up to the end word.
        /// </summary>
        public JustNameStorage(string strLoadbankModelName = "")
        {
            LoadbankModelName = strLoadbankModelName;
        }
        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.JustName; } }

        public override int NumTaps { get { return 0; } }

        public override int SwitchesPerTap { get { return 0; } }
        public override bool storeKW { get { return false; } }
        public override bool storeKVAR { get { return false; } }
        #endregion
    }
    /// <summary>
    /// This is a 1 tap switch set
    /// </summary>
    public class SingleTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// One tap of 16 switches with W and VAR as UInt16 in OriginalStorage: 2 + 16 + 4 + 16 × 4
        /// = 86 bytes counted from the start marker.
        /// </summary>
        public const int Class_NumTaps = 1;
        public const int Class_SwitchesPerTap = 16;
        public SingleTapAndNameStorage(string strLoadbankModelName = "")
        {
            LoadbankModelName = strLoadbankModelName;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.SingleTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return true; } }
        #endregion
    }

    /// <summary>
    /// This is a 2 tap switch set
    /// </summary>
    public class DoubleTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Two taps of 8 switches: 2 + 16 + 2 × (4 + 8 × 4) = 90 bytes counted from the start
        /// marker.
        /// </summary>
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 8;
        public DoubleTapAndNameStorage(string strLoadbankModelName = "", ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.OriginalStorage)
        {
            LoadbankModelName = strLoadbankModelName;
            this.ValueFormat = ValueFormat;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.DoubleTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return true; } }
        #endregion
    }
    /// <summary>
    /// This is a 2 tap switch set
    /// </summary>
    public class DoubleTapAndNameStorage_TwoDigit : TapAndNameStorage
    {
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 8;
        /// <summary>
        /// Same layout as DoubleTapAndNameStorage but with its own tag and TwoDigitStorage by
        /// default, so values are stored in tens of W and VAR.
        /// </summary>
        public DoubleTapAndNameStorage_TwoDigit(string strLoadbankModelName = "", ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.TwoDigitStorage)
        {
            LoadbankModelName = strLoadbankModelName;
            this.ValueFormat = ValueFormat;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.DoubleTapAndName_TwoDigit; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return true; } }
        #endregion
    }
    /// <summary>
    /// ResolutionMultiplier * (value)
    /// standard set is 32 uint16, power hours resolution is 0.001
    /// </summary>
    public struct SwitchPowerPairDouble
    {
        /// <summary>
        /// Watts; the factories fill it as kW × 1000.
        /// </summary>
        public double W_Value;
        /// <summary>
        /// VAR, filled by the factories as kVAR × 1000.
        /// </summary>
        public double VAR_Value;
        public override string ToString()
        {
            return W_Value.ToString() + "w / " + VAR_Value.ToString() + "var";
        }
    }
    /// <summary>
    /// One tap's voltage, frequency and ordered switch values; the factories below build it from kW
    /// or kVAR arrays.
    /// </summary>
    public class TapDefinitionDouble
    {
        public double Voltage = 0.0;
        public double Frequency = 0.0;
        public List<SwitchPowerPairDouble> Values = new List<SwitchPowerPairDouble>();
        public TapDefinitionDouble()
        {

        }
        /// <summary>
        /// ValueFormat is accepted but not used; only V and F are kept.
        /// </summary>
        public TapDefinitionDouble(double V, double F, ValueStorageFormatEnum ValueFormat = ValueStorageFormatEnum.OriginalStorage)
        {
            Voltage = V;
            Frequency = F;
        }
        public double dVoltage
        {
            get
            {
                return (Voltage);
            }
        }
        public double dFrequency
        {
            get
            {
                return (Frequency);
            }
        }
        public UInt16 uiVoltage
        {
            get
            {
                // Truncating cast used by the fixed formats; values above 65535 don't keep their
                // value.
                return ((UInt16)(Voltage));
            }
        }
        public UInt16 uiFrequency
        {
            get
            {
                return ((UInt16)(Frequency));
            }
        }
        public float fVoltage
        {
            get
            {
                // Single-precision form used by the float and resolution formats.
                return ((float)(Voltage));
            }
        }
        public float fFrequency
        {
            get
            {
                return ((float)(Frequency));
            }
        }
        public double[] GetKValue(int idx)
        {
            // Returns {kW, kVAR}; an index out of range gives {0, 0} rather than throwing.
            double[] retval = new double[2];
            if (idx >= 0 && idx < Values.Count)
            {
                SwitchPowerPairDouble w_v = Values[idx];
                retval[0] = w_v.W_Value / 1e3;
                retval[1] = w_v.VAR_Value / 1e3;
            }
            return retval;
        }
        public static TapDefinitionDouble CreateKWTapFromPowerSteps(PowerTriangle[] arySteps)
        {
            double V0 = 0;
            double F0 = 60;
            List<double> arrayW = new List<double>();
            // The is-object test is a null check; a null or empty array gives a tap at 0 V and 60
            // Hz with no switches.
            if (arySteps is object && arySteps.Length > 0)
            {
                // Voltage and frequency come from the first step only; the later steps only
                // contribute their KW.
                V0 = arySteps[0].SystemVolts;
                F0 = arySteps[0].Frequency;

                foreach (PowerTriangle item in arySteps)
                {
                    arrayW.Add(item.KW);
                }
            }
            // Only W values are supplied, so each switch gets VAR 0.
            return CreateTapFromVals(V0, F0, arrayW.ToArray(), new double[] { }, ValueStorageFormatEnum.FloatStorage);
        }
        public static TapDefinitionDouble CreateTapFromKWs(double V, double F, double[] aryKW, ValueStorageFormatEnum ValueFormat)
        {
            return CreateTapFromVals(V, F, aryKW, new double[] { }, ValueFormat);
        }
        public static TapDefinitionDouble CreateTapFromKVARs(double V, double F, double[] aryKVAR, ValueStorageFormatEnum ValueFormat)
        {
            return CreateTapFromVals(V, F, new double[] { }, aryKVAR, ValueFormat);
        }
        private static TapDefinitionDouble CreateTapFromVals(double V, double F, double[] aryKW, double[] aryKVAR, ValueStorageFormatEnum ValueFormat)
        {
            TapDefinitionDouble retval = new TapDefinitionDouble(V, F, ValueFormat);

            // The switch count is the longer array's length; e.g. 3 kW values and 1 kVAR value
            // give 3 switches, the last two with VAR 0.
            for (int i = Math.Max(aryKW.Length, aryKVAR.Length), j = 0; j < i; j++)
            {
                SwitchPowerPairDouble temp = new SwitchPowerPairDouble();
                double Kval = j < aryKW.Length ? aryKW[j] : 0;
                double Kvar = j < aryKVAR.Length ? aryKVAR[j] : 0;
                // kW and kVAR become W and VAR here.
                temp.W_Value = Kval * 1e3;
                temp.VAR_Value = Kvar * 1e3;

                retval.Values.Add(temp);
            }
            return retval;
        }
    }
    /// <summary>
    /// This is a 1 tap KW only switch set
    /// </summary>
    public class SingleKWTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// One tap of 16 float W values plus a model number: 2 + 16 + 4 + 8 + 16 × 4 = 94 bytes
        /// counted from the start marker.
        /// </summary>
        public const int Class_NumTaps = 1;
        public const int Class_SwitchesPerTap = 16;
        public SingleKWTapAndNameStorage(string strLoadbankModelName, int iModel)
        {
            LoadbankModelName = strLoadbankModelName;
            Model_Optional = iModel;
            ValueFormat = ValueStorageFormatEnum.FloatStorage;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.SingleKWTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return false; } }
        public override bool IContainModelNumber { get { return true; } }
        #endregion
    }
    /// <summary>
    /// This is a 2 tap KW only switch set
    /// </summary>
    public class DoubleKWTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Two taps of 8 float W values plus a model number: 2 + 16 + 4 + 2 × (8 + 8 × 4) = 102
        /// bytes counted from the start marker.
        /// </summary>
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 8;
        public DoubleKWTapAndNameStorage(string strLoadbankModelName, int iModel)
        {
            LoadbankModelName = strLoadbankModelName;
            Model_Optional = iModel;
            ValueFormat = ValueStorageFormatEnum.FloatStorage;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.DoubleKWTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return false; } }
        public override bool IContainModelNumber { get { return true; } }
        #endregion
    }
    /// <summary>
    /// This is a 1 tap KVAR only switch set
    /// </summary>
    public class SingleKVARTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Same size as SingleKWTapAndNameStorage, storing VAR instead of W.
        /// </summary>
        public const int Class_NumTaps = 1;
        public const int Class_SwitchesPerTap = 16;
        public SingleKVARTapAndNameStorage(string strLoadbankModelName, int iModel)
        {
            LoadbankModelName = strLoadbankModelName;
            Model_Optional = iModel;
            ValueFormat = ValueStorageFormatEnum.FloatStorage;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.SingleKVARTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return false; } }
        public override bool storeKVAR { get { return true; } }
        public override bool IContainModelNumber { get { return true; } }
        #endregion
    }
    /// <summary>
    /// This is a 2 tap KVAR only switch set
    /// </summary>
    public class DoubleKVARTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Same size as DoubleKWTapAndNameStorage, storing VAR instead of W.
        /// </summary>
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 8;
        public DoubleKVARTapAndNameStorage(string strLoadbankModelName, int iModel)
        {
            LoadbankModelName = strLoadbankModelName;
            Model_Optional = iModel;
            ValueFormat = ValueStorageFormatEnum.FloatStorage;
        }

        #region overrides
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.DoubleKVARTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return false; } }
        public override bool storeKVAR { get { return true; } }
        public override bool IContainModelNumber { get { return true; } }
        #endregion
    }
    /// <summary>
    /// This is a 2 tap KW only switch set stored with a resolution multiplier
    /// </summary>
    public class ResolutionKWDoubleTapAndNameStorage : TapAndNameStorage
    {
        /// <summary>
        /// Two taps of 16 UInt16 W values: 2 + 16 + 4 + 4 + 2 × (8 + 16 × 2) = 106 bytes, with
        /// values divided by the stored multiplier.
        /// </summary>
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 16;
        public ResolutionKWDoubleTapAndNameStorage(string strLoadbankModelName, int iModel)
        {
            LoadbankModelName = strLoadbankModelName;
            Model_Optional = iModel;
            ValueFormat = ValueStorageFormatEnum.ResolutionMultiplier;
        }
        public static bool DoesThisReolutionWork(double Value, double Resoultion)
        {
            bool retval = false;
            // isWhole tests the value, not the quotient, which is then truncated: 150005 at
            // resolution 10 passes and stores 15000.
            bool isWhole = Value % 1 == 0;
            if (isWhole)
            {
                UInt32 uiValue = (UInt32)(Value / Resoultion);
                // Passes when the truncated quotient fits in the UInt16 a switch is stored as.
                retval = uiValue <= UInt16.MaxValue;
            }
            return retval;
        }
        public static double ResolutionChoice(double Value)
        {
            // Tries 1, 10, 100 and so on up to 1e6, and returns the first that works.
            double Resolution = 1;
            bool WorkedIt = false;
            while (!WorkedIt)
            {
                // A value no step fits, such as a fractional 1500.5, ends the loop at 1e7, which
                // is returned.
                if (Resolution > 1e6) break; //seems odd to me to do this much.
                WorkedIt = DoesThisReolutionWork(Value, Resolution);
                if (WorkedIt) break; //save a multiply
                Resolution *= 10;
            }
            return Resolution;
        }
        public static double ResolutionChoice(double[] Values)
        {
            // Starts at 1, so an empty array gives 1; otherwise the largest single-value choice is
            // returned so every value fits.
            double Resolution = 1;
            foreach (var item in Values)
            {
                double temp = ResolutionChoice(item);
                if (temp > Resolution) Resolution = temp;
            }
            return Resolution;
        }
        #region overrides
        public override bool IContainModelNumber { get { return true; } }
        public override ArbitraryStorageTypeEnum StorageType { get { return ArbitraryStorageTypeEnum.ResolutionKWDoubleTapAndName; } }
        public override int NumTaps { get { return Class_NumTaps; } }
        public override int SwitchesPerTap { get { return Class_SwitchesPerTap; } }
        public override bool storeKW { get { return true; } }
        public override bool storeKVAR { get { return false; } }
        #endregion
    }

    public class BaseLoadbankStruct
    {
        /// <summary>
        /// Field widths in bytes; szLoadbankModelName sets the name's width in TapAndNameStorage.
        /// </summary>
        public const int szSerialNumber = 16;
        public const int szMAC = 6;
        public const int szVersion = 32;
        public const int szLoadbankModelName = 16;
        public const int szSingle = sizeof(Single);
        public const int szUInt32 = sizeof(UInt32);
        public const int szInt32 = sizeof(Int32);
        public const int szUInt16 = sizeof(UInt16);
        public const int szInt16 = sizeof(Int16);
        public const int szUInt8 = sizeof(byte);
        /// <summary>
        /// Starts FALSE and is raised by a successful ArbitraryStorage.TryParse; nothing in this
        /// class lowers it again.
        /// </summary>
        public ValidParseEnum ValidParse = ValidParseEnum.FALSE;

        public BaseLoadbankStruct()
        {
        }
    }
}
