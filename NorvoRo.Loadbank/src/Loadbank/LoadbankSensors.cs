/*
 * Maps the loadbank's fixed binary layouts to objects and back: single sensor configuration
 * records, a whole sensor configuration (a header plus ten records), a block of ten live sensor
 * readings, and log replies. Each parser takes a byte array and a start offset and reads with
 * BitConverter in the platform's byte order. A parser does nothing when too few bytes are present
 * and sets ValidParse to TRUE only after a full read. LoadbankSensorConfig.GetAlarmed pairs a
 * configuration with a reading block and asks each configured sensor whether its reading lies
 * outside its alarm band. The log reply classes read a status and index header, then call an entry
 * parser repeatedly until it stops producing valid entries.
 */
using NorvoRo.Common.HybridSensors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static NorvoRo.Common.HybridSensors.abaseSensor;

namespace NorvoRo.Loadbank
{
    /// A sensor in the LoadBank
	public class LoadbankSensorConfigItem: abaseSensorStruct
    {
        /// <summary>
        /// Serialized size is three one-byte enum fields plus four 2-byte shorts: 3 + 4*2 = 11,
        /// exactly what ToBytes writes and ParseBytes reads.
        /// </summary>
        public const int ExpectedSize = 11;

        /// <summary>
        /// Serialized as one byte. The value 255 and Unused both make isProbablyAValidSensor false.
        /// </summary>
        public SupportedSensorType SensorType = SupportedSensorType.Unused;

        /// <summary>
        /// Default subtype for a new item; the two-argument constructor defaults to Analog_0_5V
        /// instead.
        /// </summary>
        public SOLOInputType subsensortype = SOLOInputType.Platinum_RTD_PT100;

        public SafetyEnum safety = SafetyEnum.NotUsed;

        /// <summary>
        /// Scale between the stored shorts and the double properties: 72.5 is stored as 725.
        /// Because tenths are kept in a short, a property holds one decimal place and at most about
        /// ±3276.7.
        /// </summary>
        public const double Multiplier = 10.0;

        /// <summary>
        /// Raw limits in tenths of a unit; the RangeLow, RangeHigh, AlarmLow and AlarmHigh
        /// properties read and write these fields.
        /// </summary>
        public short rangelo = 0;
        public short rangehi = 0;
        public short alarmlo = 0;
        public short alarmhi = 0;
	/// @cond	INCLUDE_IN_DOCGEN_FOR_UNITY_CONSUMPTION
		public bool isProbablyAValidSensor
		{
			get
			{
				bool isUnused = this.SensorType == SupportedSensorType.Unused;
				bool isNothing = (SupportedSensorType)255 == this.SensorType;

				// True unless the type is Unused or the byte value 255, which ParseBytes stores
				// when the type byte reads 255.
				return !isUnused && !isNothing;
			}
		}
        /// Ranges by alarm value, this is just for visualizations.
        public double RangeLow { get { return (double)this.rangelo / Multiplier; } set { this.rangelo = (short)(value * Multiplier); } }
        public double RangeHigh { get { return (double)this.rangehi / Multiplier; } set { this.rangehi = (short)(value * Multiplier); } }

        /// <summary>
        /// The setters truncate toward zero after scaling: setting 12.37 stores 123, and reading
        /// the property then gives 12.3.
        /// </summary>
        public double AlarmLow { get { return (double)this.alarmlo / Multiplier; } set { this.alarmlo = (short)(value * Multiplier); } }
        public double AlarmHigh { get { return (double)this.alarmhi / Multiplier; } set { this.alarmhi = (short)(value * Multiplier); } }

        #region Constructor

        /// <summary>
        /// Keeps every declared default: Unused type, PT100 subtype, NotUsed safety and all limits
        /// 0.
        /// </summary>
        public LoadbankSensorConfigItem() { }

        /// <summary>
        /// Sets only the type and subtype, so all limits stay 0. For a valid type,
        /// ThisValueIsInAlarm then treats every reading as in alarm, since any value is either
        /// &lt;= 0 or &gt;= 0.
        /// </summary>
        public LoadbankSensorConfigItem(SupportedSensorType st, SOLOInputType it = SOLOInputType.Analog_0_5V)
        {
            this.SensorType = st;

            this.subsensortype = it;

            this.safety = SafetyEnum.NotUsed;

        }


        #endregion Constructor

        #region Serizing

        /// <summary>
        /// Reads the 11-byte record at startidx in the order ToBytes writes it; startidx 22 needs a
        /// Length of at least 33. A null or too-short array leaves the object untouched, including
        /// ValidParse.
        /// </summary>
        public void ParseBytes(byte[] data, int startidx)
        {
            if (!((data?.Length ?? 0) < startidx + ExpectedSize))
            {
                var idx = startidx;
                this.SensorType = (SupportedSensorType)data[idx];
                idx++;

                this.subsensortype = (SOLOInputType)data[idx];
                idx++;

                this.safety = (SafetyEnum)data[idx];
                idx++;

                // Each limit is a 2-byte signed value in the platform's byte order, the same order
                // BitConverter.GetBytes uses in ToBytes.
                this.rangelo = BitConverter.ToInt16(data, idx);
                idx += 2;

                this.rangehi = BitConverter.ToInt16(data, idx);
                idx += 2;

                this.alarmlo = BitConverter.ToInt16(data, idx);
                idx += 2;

                this.alarmhi = BitConverter.ToInt16(data, idx);
                idx += 2;

                this.ValidParse = ValidParseEnum.TRUE;
            }
        }
        /// <summary>
        /// Produces exactly ExpectedSize bytes, the inverse of ParseBytes.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> vals = new List<byte>();

            vals.Add((byte)this.SensorType);
            vals.Add((byte)this.subsensortype);
            vals.Add((byte)this.safety);

            vals.AddRange(BitConverter.GetBytes(this.rangelo));
            vals.AddRange(BitConverter.GetBytes(this.rangehi));
            vals.AddRange(BitConverter.GetBytes(this.alarmlo));
            vals.AddRange(BitConverter.GetBytes(this.alarmhi));
            return vals.ToArray();
        }
        #endregion Serizing

        #region Clone

        /// <summary>
        /// Copies by serializing and parsing back, so the clone has every serialized field and
        /// ValidParse TRUE, whatever the source's ValidParse was.
        /// </summary>
        public LoadbankSensorConfigItem Clone()
        {
            var ret = new LoadbankSensorConfigItem();
            ret.ParseBytes(this.ToBytes(), 0);
            return ret;
        }
        #endregion Clone

        #region Sanity
        /// <summary>
        /// Returns true for NaN, for a value at or below the low limit, or for a value at or above
        /// AlarmHigh; both edges count as alarms. OverrideAlarmLow replaces only the low limit.
        /// With AlarmLow 32 and AlarmHigh 180, the values 32 and 180 alarm and 100 does not. Items
        /// that fail isProbablyAValidSensor never alarm, not even for NaN.
        /// </summary>
        public bool ThisValueIsInAlarm(double val, double? OverrideAlarmLow)
        {
            bool isAlarmed = false;

            // invalid sensors won't alarm
            var thisone = this;
            if (thisone.isProbablyAValidSensor)
            {
                var alarmlow = thisone.AlarmLow;
                if (OverrideAlarmLow.HasValue)
                    alarmlow = OverrideAlarmLow.Value;

                // check NAN
                if ( double.IsNaN(val))
                {
                    isAlarmed = true;
                }
                else if (val <= alarmlow)
                {
                    isAlarmed = true;
                }
                else if (val >= thisone.AlarmHigh)
                {
                    isAlarmed = true;
                }
            }

            return isAlarmed;
        }

        #endregion Sanity


        #region Conversions
        /// <summary>
        /// Delegates to abaseSensorStruct.ToSIValue using this item's SensorType.
        /// </summary>
        public double ToSIValue(double AnyVal)
        {
            return abaseSensorStruct.ToSIValue(this.SensorType, AnyVal);
        }

        #endregion Conversions

        #region Just Debug Rendering
        public override string ToString()
        {
            // An S marks a sensor whose safety is Used; limits are printed as scaled doubles.
            return $"[{this.SensorType}]-[{this.subsensortype}]\t{(this.safety == SafetyEnum.Used ? "S" : " ")}\tR[{this.RangeLow} to {this.RangeHigh}]\tA[{this.AlarmLow} to {this.AlarmHigh}]";
        }
        #endregion Just Debug Rendering

	/// @endcond
    }

 
	/// <summary>
	/// Whole sensor configuration: a 12-byte header (Status, Test, Version) followed by NUM_PERIPHS
	/// item records, 12 + 10*11 = 122 bytes as read by TryParse.
	/// </summary>
	public class LoadbankSensorConfig: abaseSensorStruct
	{
        public const int ExpectedSize =  122;

        /// <summary>
        /// TestMatches compares Test with this value. GetAlarmed and the value extractors ignore a
        /// configuration whose Test differs; the prebuilt and blank configurations preset it so
        /// they pass.
        /// </summary>
        public const uint PERIPHCONFIG_TEST = 2557891634;
        public const uint PERIPHCONFIG_VERSION = 0;

        public bool TestMatches { get { return this.Test == PERIPHCONFIG_TEST; } }
        public int Status = 0;
        public uint Test = 0;
        public uint Version = 0;

        /// PERIPHERAL_SIZE_IN_BYTES 
        public LoadbankSensorConfigItem[] Sensors = new LoadbankSensorConfigItem[NUM_PERIPHS];

        #region Constructor
        /// <summary>
        /// Fills every slot so that TryParse, ToBytes and GetAlarmed can index Sensors without
        /// meeting null.
        /// </summary>
        public LoadbankSensorConfig()
        {
            for (int ix = 0; ix < this.Sensors.Length; ix++)
                this.Sensors[ix] = new LoadbankSensorConfigItem();
        }
        #endregion Constructor

        #region Serialization
        /// <summary>
        /// Reads Status, Test and Version as 4-byte values, then ten 11-byte items in slot order;
        /// the item in slot i starts at startidx + 12 + 11*i. The length is checked once for the
        /// whole block, so each item's own check then passes. Too little data leaves every field
        /// unchanged.
        /// </summary>
        public void TryParse(byte[] data, int startidx)
        {
            if (!((data?.Length ?? 0) < startidx + ExpectedSize))
            {
                int parseidx = startidx;

                this.Status = BitConverter.ToInt32(data, parseidx);
                parseidx += 4;
                this.Test = BitConverter.ToUInt32(data, parseidx);
                parseidx += 4;
                this.Version = BitConverter.ToUInt32(data, parseidx);
                parseidx += 4;

                for (int ix = 0; ix < NUM_PERIPHS; ix++)
                {
                    // Parses into the existing item objects, so references to them held elsewhere
                    // see the new values.
                    this.Sensors[ix].ParseBytes(data, parseidx);
                    parseidx += LoadbankSensorConfigItem.ExpectedSize;
                }
                // good enough check?
                this.ValidParse = ValidParseEnum.TRUE;
            }
        }


        /// <summary>
        /// Writes Test, then Version, then every item in slot order: 4 + 4 + 10*11 = 118 bytes.
        /// Status is not part of the output.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> vals = new List<byte>();

            vals.AddRange(BitConverter.GetBytes(this.Test));
            vals.AddRange(BitConverter.GetBytes(this.Version));
            for (int ix = 0; ix < NUM_PERIPHS; ix++)
            {
                vals.AddRange(this.Sensors[ix].ToBytes());
            }
            return vals.ToArray();
        }

        #endregion Serialization

        #region Help others

        /// <summary>
        /// Returns the alarmed slot indexes in ascending order; the result is empty when any
        /// argument is null or Test does not match. The loop runs over the reading array and skips
        /// any slot that has no configured item. An explicit low limit is always passed to
        /// ThisValueIsInAlarm: the item's AlarmLow or, for slot 0 only, LowFlow_MinGPM.
        /// </summary>
        public int[] GetAlarmed(LoadbankSensorValues lsv, LoadbankConfig lbc, bool IgnoreLowFlow)
        {
            List<int> alarms = new List<int>();

            var lsc = this;
            if (lsc != null && lsv != null && lsc.TestMatches && lbc != null)
            {
                // then we need to override alarmlow for low flow
                bool useLowFlowMin = !IgnoreLowFlow && lbc?.LowFlowMakesSense() == true && lbc.LowFlow_ModeEnable != 0;

                for (int ixv = 0; ixv < lsv.Values.Length; ixv++)
                {
                    // bail if this is missing.
                    var lsci = ixv < lsc.Sensors.Length ? lsc.Sensors[ixv] : null;
                    var sensorval = lsv.Values[ixv];

                    if (lsci != null)
                    {
                        var lsc_alarm_use = lsci.AlarmLow;

                        // flow sensor 0 only
                        if (ixv == 0 && lsci.SensorType == SupportedSensorType.Flow && useLowFlowMin)
                        {
                            lsc_alarm_use = lbc.LowFlow_MinGPM;
                        }

                        bool inAlarmState = lsci.ThisValueIsInAlarm(sensorval, lsc_alarm_use);

                        if (inAlarmState)
                        {
                            alarms.Add(ixv);
                        }
                    } // endif lsci valid?
                } // endfor
            }
            return alarms.ToArray();
        }


        /// <summary>
        /// Compares the serialized forms byte by byte, so two configurations are the same when
        /// Test, Version and every item's fields match; Status and ValidParse play no part. Any
        /// null argument gives false, including both being null.
        /// </summary>
        public static bool isSame(LoadbankSensorConfig A, LoadbankSensorConfig B)
        {
            bool retv = false;
            if (A != null && B != null)
            {
                byte[] ba = A.ToBytes();
                byte[] bb = B.ToBytes();

                if (ba.Length == bb.Length)
                {
                    if (ba.SequenceEqual(bb))
                        retv = true;
                }
            }

            return retv;
        }
        #endregion Help others


    }
 
	/// <summary>
	/// Ten live readings: a 4-byte status plus ten 4-byte signed integers in tenths, 4 + 10*4 = 44
	/// bytes.
	/// </summary>
	public class LoadbankSensorValues: abaseSensorStruct
	{
        /// <summary>
        /// Starts at -10 so GoodStatus stays false until a parse stores a status of 0.
        /// </summary>
        public int Status = -10;
        public const int ExpectedSize = 44;

        /// <summary>
        /// Raw integers as received, kept alongside the scaled Values.
        /// </summary>
        public int[] _iValues = new int[10];
        public double[] Values = new double[10];
        /// <summary>
        /// Local clock time of the last successful parse, not a time taken from the data; MinValue
        /// until then.
        /// </summary>
        public DateTime Timestamp = DateTime.MinValue;

 
		/// Multiply to get double
		public const double Multiplier = 10.0;

		public bool GoodStatus { get { return this.Status == 0; } }
		 
	/// @cond	INCLUDE_IN_DOCGEN_FOR_UNITY_CONSUMPTION
        public void TryParse(byte[] data, int startidx)
        {
            // Needs 44 bytes from startidx. Each raw value is divided by Multiplier, so 725
            // becomes 72.5; the raw value -32765 becomes NaN instead, which ThisValueIsInAlarm
            // reports as an alarm. Short or null data only writes a console line and leaves every
            // field, Status included, as it was.
            if (!((data?.Length ?? 0) < startidx + ExpectedSize))
            {
                int parseidx = startidx;
                this.Status = BitConverter.ToInt32(data, parseidx);
                parseidx += 4;
                for (int idx = 0; idx < 10; idx++)
                {
                    int rawvalue = BitConverter.ToInt32(data, parseidx);
                    parseidx += 4;
                    this._iValues[idx] = rawvalue;
                    if (rawvalue != -32765)
                    {
                        this.Values[idx] = ((double)rawvalue) / LoadbankSensorValues.Multiplier;
                    }
                    else
                    {
                        this.Values[idx] = double.NaN;
                    }
                }

                this.Timestamp = System.DateTime.Now;

                this.ValidParse = ValidParseEnum.TRUE;
            }
            else
            {
                System.Console.WriteLine($"{System.DateTime.Now.ToString()} ::: LoadbankSensorValues.TryParse() not enough data? {data?.Length} bytes");
            }
        }

    }

	/// Min, max, avg, for stats?
	public struct MMAVal
	{
        /// <summary>
        /// Builds a value whose min, max and average all equal one sample.
        /// </summary>
        public static MMAVal FS(float v)
        {
            return new MMAVal()
            {
                avg = v,
                max = v,
                min = v
            };
        }
        /// <summary>
        /// Same as FS for a double; the value is narrowed to float and may lose precision.
        /// </summary>
        public static MMAVal FD(double v)
        {
            return new MMAVal()
            {
                avg = (float)v,
                max = (float)v,
                min = (float)v
            };
        }
        /// <summary>
        /// aFileLogEntry.ParseMMA and ParseMMA16 fill these in the order min, max, avg.
        /// </summary>
        public float min;
        public float max;
        public float avg;
    }


 
	/// <summary>
	/// Log reply: a 4-byte status and a 4-byte log index, then as many 88-byte LogEntry2 records as
	/// fit.
	/// </summary>
	public class LogEntryResponse : BaseLoadbankStruct
    {
        public List<LogEntry2> Logs = new List<LogEntry2>();

        /// <summary>
        /// -10 until a parse stores the status; EntryStatus casts the stored value to ResultStatus.
        /// </summary>
        public int retstat = -10;
        public int logidx;

        public NorvoRo.Loadbank.Extracted.ResultStatus EntryStatus { get { return (NorvoRo.Loadbank.Extracted.ResultStatus)this.retstat; } }

        /// <summary>
        /// Clears Logs first, so a short parse leaves the list empty. After the 8-byte header,
        /// entries are read back to back until one does not fit: 8 + 2*88 + 40 bytes from
        /// StartingIDX gives two entries, and the trailing 40 bytes are ignored. A null array
        /// throws here, unlike in the sensor parsers.
        /// </summary>
        public int TryParse(byte[] data, int StartingIDX)
        {
            this.Logs.Clear();

            int retidx = -1;
            int overIDX = StartingIDX;

            // Status from Enam plus Index Number
            if (!(data.Length < StartingIDX + 4 + 4))
            {
                this.retstat = BitConverter.ToInt32(data, overIDX);
                overIDX += 4;

                this.logidx = BitConverter.ToInt32(data, overIDX);
                overIDX += 4;

                // LogEntry2.TryParse returns the next offset, or -1 together with ValidParse
                // FALSE, so the break below always ends the loop.
                while (overIDX > -1)
                {
                		var al = new LogEntry2();
                    		overIDX = al.TryParse(data, overIDX);

                    if (al.ValidParse == ValidParseEnum.TRUE)
                    {
                        this.Logs.Add(al);
                    }
                    else
                    {
                        break;
                    }
                }
                // good enough check?
                this.ValidParse = ValidParseEnum.TRUE;
            }
            return retidx;
        }
    }

    /// <summary>
    /// One log record: a 4-byte seconds count and an 84-byte message, 88 bytes in all, with no
    /// status field.
    /// </summary>
    public class LogEntry2 : BaseLoadbankStruct
    {
        protected uint timestamp = 0;

        protected byte[] msg = new byte[szMessage];

        public const int szMessage = 84;
        public static int ExepctedSize { get { return 4 + szMessage; } }

        /// <summary>
        /// Seconds since the Unix epoch. The DateTime has Unspecified kind, while aFileLogEntry
        /// marks its own as UTC.
        /// </summary>
        public DateTime Timestamp { get { return new DateTime(1970, 1, 1).AddSeconds(this.timestamp); } }

        public uint uiTimestamp { get { return this.timestamp; } }

        public string Message { get { return Extracted.ByteManip.ByteArrayToChoppedString(this.msg, 0, szMessage); } }

        /// <summary>
        /// Returns StartingIDX + 88, the offset just past the record, or -1 when fewer bytes
        /// remain. ValidParse is reset first so a failed call never shows an earlier success.
        /// Message bytes overwrite the existing buffer.
        /// </summary>
        public int TryParse(byte[] data, int StartingIDX)
        {
            // timestamp, message
            // 4 + 84 = 88
            int retidx = -1;

            this.ValidParse = ValidParseEnum.FALSE;
            int read = StartingIDX;
            if (!(data.Length < StartingIDX + ExepctedSize))
            {
                this.timestamp = BitConverter.ToUInt32(data, read); read += 4;

                for (int idx = 0; idx < szMessage; idx++)
                {
                    this.msg[idx] = data[idx + read];
                }
                read += szMessage;

                // good enough check?
                this.ValidParse = ValidParseEnum.TRUE;
                retidx = read;
            }
            return retidx;
        }
        public override string ToString()
        {
            return $"{this.Timestamp} ::: {this.Message}";
        }
	/// @endcond
    }
    /// <summary>
    /// Single log record that carries its own status: 4 + 4 + 84 = 92 bytes, parsed one at a time,
    /// with a bool result instead of an offset.
    /// </summary>
    public class LogEntry : BaseLoadbankStruct
    {
        protected NorvoRo.Loadbank.Extracted.ResultStatus entrystatus = NorvoRo.Loadbank.Extracted.ResultStatus.CALL_IS_OK;
        public NorvoRo.Loadbank.Extracted.ResultStatus EntryStatus { get { return this.entrystatus; } }

        protected uint timestamp = 0;
        protected byte[] msg = new byte[szMessage];
        public const int szMessage = 84;
        public DateTime Timestamp { get { return new DateTime(1970, 1, 1).AddSeconds(this.timestamp); } }

        public uint uiTimestamp { get { return this.timestamp; } }

        public string Message { get { return Extracted.ByteManip.ByteArrayToChoppedString(this.msg, 0, szMessage); } }

        public bool TryParse(byte[] data, int StartingIDX)
        {
            bool retv = false;
            this.ValidParse = ValidParseEnum.FALSE;
            // Status from Enam plus Index Number
            if (!(data.Length < StartingIDX + 4 + 4 + szMessage))
            {
                int read = StartingIDX;

                // success marker
                this.entrystatus = (NorvoRo.Loadbank.Extracted.ResultStatus)BitConverter.ToInt32(data, read); read += 4;
                this.timestamp = BitConverter.ToUInt32(data, read); read += 4;

                for (int idx = 0; idx < szMessage; idx++)
                {
                    // The message starts 8 bytes past StartingIDX, the same place read points to
                    // after the two 4-byte fields.
                    this.msg[idx] = data[idx + 4 + 4 + StartingIDX];
                }

                // good enough check?
                this.ValidParse = ValidParseEnum.TRUE;
            }
            retv = this.ValidParse == ValidParseEnum.TRUE;
            return retv;
        }
        public override string ToString()
        {
            return $"[{this.entrystatus}] {this.Timestamp} ::: {this.Message}";
        }
    }

 
	/// <summary>
	/// Status-and-index reply of 8 bytes, the size szMessage holds.
	/// </summary>
	public class MeterClearResult : BaseLoadbankStruct
	{
		public int retstat;
        public int idx;

		public const int szMessage = 2 * 4;

		public NorvoRo.Loadbank.Extracted.ResultStatus EntryStatus { get { return (NorvoRo.Loadbank.Extracted.ResultStatus)this.retstat; } }

		/// <summary>
		/// Reads the status and the index, and returns true and sets ValidParse when enough bytes are there.
		/// </summary>
		public bool TryParse(byte[] data, int StartingIDX)
		{
			bool retv = false;
			this.ValidParse = ValidParseEnum.FALSE;
			// Status from Enam plus Index Number
			if (!(data.Length < StartingIDX + 4 + 4))
			{
				int read = StartingIDX;

				// success marker
				this.retstat = BitConverter.ToInt32(data, read); read += 4;
				this.idx = BitConverter.ToInt32(data, read); read += 4;

				this.ValidParse = ValidParseEnum.TRUE;
			}
			retv = this.ValidParse == ValidParseEnum.TRUE;
			return retv;
		}
	}

    /// <summary>
    /// Base for fixed-layout log records. It holds a seconds value and two extra 4-byte words and
    /// supplies helpers that decode min/max/avg triples. Nothing here sets dt or the two words;
    /// they are protected for derived classes to fill.
    /// </summary>
    public abstract class aFileLogEntry : BaseLoadbankStruct
    {

		 

        /// Define separator for Log Files
        public const string Seperator = ", ";

        /// <summary>
        /// Unix seconds of the record, or one of the two marker values that isLogInterval checks.
        /// </summary>
        protected uint dt;
        /// each of these can hold 0xFFFFFFFF or 0xFFFFFFFE as markers.

        protected uint _Second4Bytes;
        /// <summary>
        /// Only the low 16 bits are exposed through OptionalLogIntervalSecs2; 0x0001003C gives 60.
        /// </summary>
        protected uint _Third4Bytes;

        /// strip off any value greater than FFFFH from this thingy.
        public uint OptionalLogIntervalSecs { get { return 0xFFFF & this._Second4Bytes; } }

        /// strip off any value greater than FFFFH from this thingy.
        public uint OptionalLogIntervalSecs2 { get { return 0xFFFF & this._Third4Bytes; } }


        /// Unix timestamp in UTC
        public DateTime Timestamp { get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(this.dt); } }

        /// <summary>
        /// Gives the same instant as Timestamp; TimestampLocal converts it with the machine's time
        /// zone.
        /// </summary>
        public DateTime TimestampUTC { get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(this.dt); } }

        public DateTime TimestampLocal { get { return this.TimestampUTC.ToLocalTime(); } }

        /// Unix time,
        public uint uiTimestamp { get { return this.dt; } }

        /// 0xFFFFFFFF or 0xFFFFFFFE for log interval
        public bool isLogInterval { get { return this.uiTimestamp == 0xFFFFFFFE || this.uiTimestamp == 0xFFFFFFFF; } }

        /// also can be 0xFFFFFFFF?
        public bool isLogInterval2 { get { return this._Second4Bytes == 0xFFFFFFFE || this._Second4Bytes == 0xFFFFFFFF; } }



        /// <summary>
        /// Reads three consecutive 4-byte floats (12 bytes) at idx into min, max and avg. MMAVal is
        /// a struct, so it is passed by ref for the caller to see the result; advancing the local
        /// idx does not affect the caller.
        /// </summary>
        protected static void ParseMMA(byte[] data, int idx, ref MMAVal mma)
        {
            mma.min = BitConverter.ToSingle(data, idx); idx += 4;
            mma.max = BitConverter.ToSingle(data, idx); idx += 4;
            mma.avg = BitConverter.ToSingle(data, idx); idx += 4;
        }
        /// <summary>
        /// 16-bit variant that reads three signed shorts (6 bytes), each divided by divider. Raw
        /// values 200, 725 and 410 with divider 10 give min 20, max 72.5 and avg 41.
        /// </summary>
        protected static void ParseMMA16(byte[] data, int idx, float divider, ref MMAVal mma)
        {
            mma.min = BitConverter.ToInt16(data, idx) / divider; idx += 2;
            mma.max = BitConverter.ToInt16(data, idx) / divider; idx += 2;
            mma.avg = BitConverter.ToInt16(data, idx) / divider; idx += 2;
        }
    }

 
	/// <summary>
	/// Meter log reply with the same 8-byte header as LogEntryResponse, followed by MeterLogEntry
	/// records read until one fails.
	/// </summary>
	public class MeterLogEntryResponse : BaseLoadbankStruct
    {
        public List<MeterLogEntry> Logs = new List<MeterLogEntry>();

        public int retstat = -10;
        /// <summary>
        /// -1 until a parse stores the index from the header.
        /// </summary>
        public int logidx = -1;

        public NorvoRo.Loadbank.Extracted.ResultStatus EntryStatus { get { return (NorvoRo.Loadbank.Extracted.ResultStatus)this.retstat; } }

        /// <summary>
        /// Clears Logs first, then parses one entry per pass at the returned offset. A return of -2
        /// adds that entry and stops without checking ValidParse. For any other result, the entry
        /// is kept only when it parsed, and a negative offset ends the loop.
        /// </summary>
        public int TryParse(byte[] data, int StartingIDX)
        {
            this.Logs.Clear();

            int retidx = -1;
            int overIDX = StartingIDX;

            // Status from Enam plus Index Number
            if (!(data.Length < StartingIDX + 4 + 4))
            {
                this.retstat = BitConverter.ToInt32(data, overIDX);
                overIDX += 4;

                this.logidx = BitConverter.ToInt32(data, overIDX);
                overIDX += 4;

                while (overIDX > -1)
                {
					var al = new MeterLogEntry();
                    overIDX = al.TryParse(data, overIDX);
					// -2 means this was the last LOG index!
					if(overIDX == -2)
					{
						this.Logs.Add(al);
						break;
					}

                    if (al.ValidParse == ValidParseEnum.TRUE)
                    {
						this.Logs.Add(al);
                    }
                    else
                    {
                        break;
                    }
                }
                // good enough check?
                this.ValidParse = ValidParseEnum.TRUE;
            }
            return retidx;
        }
    }
}
