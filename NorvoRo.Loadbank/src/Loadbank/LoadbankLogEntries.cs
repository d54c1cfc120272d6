using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Meter log entry read from the loadbank: min/max/avg values for volts, amps, power and harmonics.
    /// </summary>
    public class MeterLogEntry : aFileLogEntry
    {
        #region CONSTANTS

        /// <summary>
        /// # bytes in Datestamp (4), and nine per-MMAVal structures (12 ea)
        /// </summary>
        public const int szCommonBase = 112;
        #endregion

        #region MEMBERS
        public MMAVal voltsAB                   = new MMAVal();
        public MMAVal voltsBC                   = new MMAVal();
        public MMAVal voltsCA                   = new MMAVal();
        
        public MMAVal ampsA                     = new MMAVal();
        public MMAVal ampsB                     = new MMAVal();
        public MMAVal ampsC                     = new MMAVal();
        
        public MMAVal totalWatts                = new MMAVal();
        public MMAVal pf                        = new MMAVal();
        public MMAVal freq                      = new MMAVal();

        public MMAVal totalVA                   = new MMAVal();
        public MMAVal totalVAR                  = new MMAVal();
        
        public MMAVal thdVA                     = new MMAVal();
        public MMAVal thdVB                     = new MMAVal();
        public MMAVal thdVC                     = new MMAVal();
        
        public MMAVal thdIA                     = new MMAVal();
        public MMAVal thdIB                     = new MMAVal();
        public MMAVal thdIC                     = new MMAVal();
        #endregion

        public static int szMessage { get { return (MeterLogEntry.szCommonBase + (12 * (2))); } }
        public static int szOldEmulator { get { return (MeterLogEntry.szCommonBase + (12 * (6))); } }

        /// <summary>
        /// Read some data into MeterLogEntry type. Has to read variable data, since it can be sent in either a
        /// "szMessage" or 'szOldEmulator" length.
        /// </summary>
        /// <param name="data">The complete binary data portion of the UDP packet read from the loadbank.</param>
        /// <param name="StartingIDX">The portion of the binary data packet from which to start reading.</param>
        /// <returns>Non-negative (index to the next byte in the UDP packet buffer) upon success, 
        /// including valid (but "old emulator") success, and negative number upon failure.</returns>
        public Int32 TryParse(byte[] data, Int32 StartingIDX)
        {
            Int32 retVal = (-1);     // -2 == good, we parsed but it was "old emulator", -1 = BAD, otherwise "next index to parse" 
            ValidParse = ValidParseEnum.FALSE;
            Int32 idx = StartingIDX;
            // The buffer must hold at least the datestamp plus nine 12-byte values (4 + 9 * 12 =
            // 112) past StartingIDX. A shorter buffer returns -1, ValidParse stays FALSE and no
            // field is touched.
            if ((data.Length >= (StartingIDX + MeterLogEntry.szCommonBase))) /// Total for base size
            {
                dt = BitConverter.ToUInt32(data, idx);            // get datestamp
                idx += sizeof(UInt32);
                // These two reads look ahead without advancing idx, so they cover the same 8 bytes
                // that voltsAB is parsed from next.
                _Second4Bytes = BitConverter.ToUInt32(data, idx);               
                _Third4Bytes = BitConverter.ToUInt32(data, idx + 4);           

                /// We have at least the first 'common base size' of the log-entry, so parse the common part.
                ParseMMA(data, idx, ref voltsAB);   //  parse voltsAB, 12 bytes(3 4-byte)
                idx += 12;
                ParseMMA(data, idx, ref voltsBC);
                idx += 12;
                ParseMMA(data, idx, ref voltsCA);
                idx += 12;
                ParseMMA(data, idx, ref ampsA);
                idx += 12;
                ParseMMA(data, idx, ref ampsB);
                idx += 12;
                ParseMMA(data, idx, ref ampsC);
                idx += 12;
                ParseMMA(data, idx, ref totalWatts);
                idx += 12;
                ParseMMA(data, idx, ref pf);
                idx += 12;
                ParseMMA(data, idx, ref freq);
                idx += 12;

                /// At this point, we're now at the END of the old MeterLogEntry, so the following is different based on size.
                ValidParse = ValidParseEnum.TRUE;
                // If neither tail matches, the caller gets the index just past freq, and the
                // VA/VAR and THD members keep whatever they held before.
                retVal = idx;

                /// Here we check for the "old emulator's" length, apparently it's size = MeterLogEntry.szCommonBase + 12 * 6, 
                /// with length 12 MMAVals are THDs, one for each Amps + Volts of three-phase.
                if (data.Length == (StartingIDX + MeterLogEntry.szOldEmulator)) /// "commonbase" size + (12 * 6)
                {
                    ParseMMA(data, idx, ref thdVA);
                    idx += 12;
                    ParseMMA(data, idx, ref thdVB);
                    idx += 12;
                    ParseMMA(data, idx, ref thdVC);
                    idx += 12;
                    ParseMMA(data, idx, ref thdIA);
                    idx += 12;
                    ParseMMA(data, idx, ref thdIB);
                    idx += 12;
                    ParseMMA(data, idx, ref thdIC);
                    idx += 12;
                    // -2 is negative, yet ValidParse is TRUE. Callers must check ValidParse, or -2
                    // explicitly, rather than treating every negative result as failure.
                    retVal = (-2);      /// signals the caller that we get "old emulator" so no VA/VAR values

                }
                else if (data.Length >= (StartingIDX + MeterLogEntry.szMessage))
                {
                    /// Here we have the new VA/VAR MMAVals, (calculated from the 3-phase PF seen in apparent power).
                    ParseMMA(data, idx, ref totalVA);   
                    idx += 12;
                    ParseMMA(data, idx, ref totalVAR);
                    idx += 12;

                    retVal = idx;
                }
            }            
            return retVal;
        }

        /// <summary>
        /// Compile a multi-token string used for displaying the message in a log file.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("");
            string sep = Seperator;
            sb.AppendFormat("{0}{1}", Timestamp, sep);
            // Log-interval entries print the interval instead of readings. isLogInterval takes
            // precedence over isLogInterval2.
            if (isLogInterval)
            {
                sb.AppendFormat("LogInterval: {0}", OptionalLogIntervalSecs);
            }
            else
            {
                if (isLogInterval2)
                {
                    sb.AppendFormat("LogInterval: {0}", OptionalLogIntervalSecs2);
                }
                else
                {
                    // Only the three line-to-line voltages are shown here, not the full set
                    // written to CSV.
                    MMAVal[] arystat = { voltsAB, voltsBC, voltsCA };
                    foreach (MMAVal s in arystat)
                    {
                        sb.AppendFormat("{0}{1}{2}{3}{4}{5}", s.min, sep, s.max, sep, s.avg, sep);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Output the common CSV file header line
        /// </summary>
        /// <returns></returns>
        public static string CSVHeaderLine()
        {
            StringBuilder sb = new StringBuilder("");
            // 1 timestamp column plus 17 values * 3 (Min/Max/Avg) = 52 columns, each followed by
            // Seperator, so the line ends with a separator.
            sb.AppendFormat("Timestamp{0}", Seperator);
            sb.AppendFormat("voltsAB Min{0}", Seperator);
            sb.AppendFormat("voltsAB Max{0}", Seperator);
            sb.AppendFormat("voltsAB Avg{0}", Seperator);
            sb.AppendFormat("voltsBC Min{0}", Seperator);
            sb.AppendFormat("voltsBC Max{0}", Seperator);
            sb.AppendFormat("voltsBC Avg{0}", Seperator);
            sb.AppendFormat("voltsCA Min{0}", Seperator);
            sb.AppendFormat("voltsCA Max{0}", Seperator);
            sb.AppendFormat("voltsCA Avg{0}", Seperator);
            sb.AppendFormat("ampsA Min{0}", Seperator);
            sb.AppendFormat("ampsA Max{0}", Seperator);
            sb.AppendFormat("ampsA Avg{0}", Seperator);
            sb.AppendFormat("ampsB Min{0}", Seperator);
            sb.AppendFormat("ampsB Max{0}", Seperator);
            sb.AppendFormat("ampsB Avg{0}", Seperator);
            sb.AppendFormat("ampsC Min{0}", Seperator);
            sb.AppendFormat("ampsC Max{0}", Seperator);
            sb.AppendFormat("ampsC Avg{0}", Seperator);
            sb.AppendFormat("totalWatts Min{0}", Seperator);
            sb.AppendFormat("totalWatts Max{0}", Seperator);
            sb.AppendFormat("totalWatts Avg{0}", Seperator);
            sb.AppendFormat("pf Min{0}", Seperator);
            sb.AppendFormat("pf Max{0}", Seperator);
            sb.AppendFormat("pf Avg{0}", Seperator);
            sb.AppendFormat("freq Min{0}", Seperator);
            sb.AppendFormat("freq Max{0}", Seperator);
            sb.AppendFormat("freq Avg{0}", Seperator);
            sb.AppendFormat("totalVA Min{0}", Seperator);
            sb.AppendFormat("totalVA Max{0}", Seperator);
            sb.AppendFormat("totalVA Avg{0}", Seperator);
            sb.AppendFormat("totalVAR Min{0}", Seperator);
            sb.AppendFormat("totalVAR Max{0}", Seperator);
            sb.AppendFormat("totalVAR Avg{0}", Seperator);
            sb.AppendFormat("thdVA Min{0}", Seperator);
            sb.AppendFormat("thdVA Max{0}", Seperator);
            sb.AppendFormat("thdVA Avg{0}", Seperator);
            sb.AppendFormat("thdVB Min{0}", Seperator);
            sb.AppendFormat("thdVB Max{0}", Seperator);
            sb.AppendFormat("thdVB Avg{0}", Seperator);
            sb.AppendFormat("thdVC Min{0}", Seperator);
            sb.AppendFormat("thdVC Max{0}", Seperator);
            sb.AppendFormat("thdVC Avg{0}", Seperator);
            sb.AppendFormat("thdIA Min{0}", Seperator);
            sb.AppendFormat("thdIA Max{0}", Seperator);
            sb.AppendFormat("thdIA Avg{0}", Seperator);
            sb.AppendFormat("thdIB Min{0}", Seperator);
            sb.AppendFormat("thdIB Max{0}", Seperator);
            sb.AppendFormat("thdIB Avg{0}", Seperator);
            sb.AppendFormat("thdIC Min{0}", Seperator);
            sb.AppendFormat("thdIC Max{0}", Seperator);
            sb.AppendFormat("thdIC Avg{0}", Seperator);

            return sb.ToString();
        }

        /// <summary>
        /// Output the message in proper order for writing to CSV file.
        /// </summary>
        /// <returns>The values of this log entry, separated by seperator, in string form for CSV file.</returns>
        public string __ToCSVLine(bool LocalizeDate = false)
        {
            StringBuilder sb = new StringBuilder("");
            // The timestamp is UTC unless LocalizeDate is set.
            DateTime tsTimestamp = (LocalizeDate) ? TimestampLocal : TimestampUTC;
            sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}{1}", tsTimestamp, Seperator);
            // The column order is fixed by this array. Each value writes min, max, avg with a
            // separator after each, so every line ends with a separator.
            MMAVal[] arystat = { voltsAB, voltsBC, voltsCA, ampsA, ampsB, ampsC, totalWatts, pf, freq, totalVA, totalVAR, thdVA, thdVB, thdVC, thdIA, thdIB, thdIC };
            foreach (MMAVal s in arystat)
            {
                sb.AppendFormat("{0}{1}{2}{3}{4}{5}", s.min, Seperator, s.max, Seperator, s.avg, Seperator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The line is appended to the caller's builder, and that same instance is returned. A null
        /// builder is returned unchanged and nothing is written.
        /// </summary>
        public StringBuilder InsertEntryAsLine(StringBuilder sb, bool LocalizeDate = false)
        {
            if (sb != null)
            {
                DateTime tsTimestamp = (LocalizeDate) ? TimestampLocal : TimestampUTC;
                // This case writes no timestamp, and the text starts with a separator, unlike the
                // isLogInterval2 case.
                if (isLogInterval)
                {
                    /// SPECIAL CASE:
                    sb.AppendFormat("{0}Log Interval Change: {1}", Seperator, OptionalLogIntervalSecs);
                }
                else
                {
                    if (isLogInterval2)
                    {
                        sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}{1}Log Interval Change: {2}", tsTimestamp, Seperator, OptionalLogIntervalSecs2);
                    }
                    else
                    {
                        // The same 17-value order as __ToCSVLine, so lines from both methods line
                        // up.
                        MMAVal[] arystat = { voltsAB, voltsBC, voltsCA, ampsA, ampsB, ampsC, totalWatts, pf, freq, totalVA, totalVAR, thdVA, thdVB, thdVC, thdIA, thdIB, thdIC };
                        sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}{1}", tsTimestamp, Seperator);
                        foreach (MMAVal s in arystat)
                        {
                            sb.AppendFormat("{0}{1}{2}{3}{4}{5}", s.min, Seperator, s.max, Seperator, s.avg, Seperator);
                        }
                    }
                }
            }
            return sb;
        }
        #region CTOR
        public MeterLogEntry()
        {
        }
        #endregion
    }


    /// <summary>
    /// Response to a Periph SW Switch Log-Read Request, akin to an OptimumLoadResponse
    /// </summary>
    public class PeriphLogEntryResponse : BaseLoadbankStruct
    {
        /// <summary>
        /// -10 is the value before any parse. EntryStatus casts whatever integer is stored, so
        /// values outside the enum pass through unchanged.
        /// </summary>
        public Int32 retstat = -10;
        public Int32 logidx = 0;
        public List<PeriphLogEntry> Logs = new List<PeriphLogEntry>();

        public Extracted.ResultStatus EntryStatus { get { return (Extracted.ResultStatus)retstat; } }

        public Int32 TryParse(byte[] data, Int32 StartingIDX)
        {
            // Cleared first so that reusing the object for a new packet does not append to the
            // previous list.
            Logs.Clear();
            Int32 retVal = (-1);
            Int32 idx = StartingIDX;
            // The 8-byte header is retstat then logidx. A shorter buffer leaves Logs empty and
            // ValidParse untouched.
            if ((data.Length >= (StartingIDX + 8))) /// Total for base size
            {
                retstat = BitConverter.ToInt32(data, idx);
                idx += sizeof(Int32);
                logidx = BitConverter.ToInt32(data, idx);
                idx += sizeof(Int32);

                PeriphLogEntry ple;
                /// And now we iterate over the list of logged events and then just fill an array of them based on the return
                /// values.
                while (idx > (-1))
                {
                    ple = new PeriphLogEntry();
                    Int32 newIDX = ple.TryParse(data, idx);
                    ///also bail if we somehow get "old emulator" value
                    if (newIDX == (-2))
                    {
                        Logs.Add(ple);
                        break;
                    }

                    if (ple.ValidParse != ValidParseEnum.TRUE)
                    {
                        break;
                    }
                    else
                    {
                        Logs.Add(ple);
                        idx = newIDX;
                    }

                }//eo while Valid
                // ValidParse is TRUE as soon as the header fits, even if zero entries followed.
                ValidParse = ValidParseEnum.TRUE;
                retVal = idx;
            }            
            return retVal;
        }
    }


    public class PeriphLogEntry : aFileLogEntry
    {
        #region CONSTANTS

        /// <summary>
        /// # bytes in Datestamp (4), and eight (6 ea) structures
        /// </summary>
        public const int szCommonBase       = 52;
        public const int LOGDATA_PERIPHCHANS = 8;

        #endregion

        #region MEMBERS

        public MMAVal[] Readings = new MMAVal[LOGDATA_PERIPHCHANS];

        #endregion

        #region UDP Parsing functions and such

        /// <summary>
        /// Read some data into PeriphLogEntry type. 
        /// </summary>
        /// <param name="data">The complete binary data portion of the UDP packet read from the loadbank.</param>
        /// <param name="StartingIDX">The portion of the binary data packet from which to start reading.</param>
        /// <returns>Non-negative (index to the next byte in the UDP packet buffer) upon success, 
        /// and negative number upon failure.</returns>
        public Int32 TryParse(byte[] data, Int32 StartingIDX)
        {
            Int32 retVal = (-1);     
            ValidParse = ValidParseEnum.FALSE;
            // Values are parsed into a fresh array and assigned only on success, so a short buffer
            // leaves the previous Readings intact.
            MMAVal[] tmp = new MMAVal[LOGDATA_PERIPHCHANS];
            for (int i = 0; i < tmp.Length; i++)
            {
                tmp[i] = new MMAVal();
            }
            Int32 idx = StartingIDX;
            if ((data.Length >= (StartingIDX + PeriphLogEntry.szCommonBase))) /// Total for base size
            {
                dt = BitConverter.ToUInt32(data, idx);            // get datestamp
                idx += sizeof(UInt32);
                _Second4Bytes = BitConverter.ToUInt32(data, idx);
                _Third4Bytes = BitConverter.ToUInt32(data, idx + 4);

                for (int i = 0; i < tmp.Length; i++)
                {
                    // Each channel is three 2-byte values, passed to ParseMMA16 with the 10.0f
                    // argument.
                    ParseMMA16(data, idx, 10.0f, ref tmp[i]);   //  parse channel reading, 6 bytes (3 2-byte values)
                    idx += 6;
                }

                Readings = tmp;
                ValidParse = ValidParseEnum.TRUE;
                retVal = idx;
            }            
            return retVal;
        }


        /// <summary>
        /// Compile a multi-token string used for displaying the message in a log file.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("");
            string sep = Seperator;
            sb.AppendFormat("{0}{1}", Timestamp, sep);

            if (isLogInterval)
            {
                sb.AppendFormat("LogInterval: {0}", OptionalLogIntervalSecs);
            }
            else
            {
                if (isLogInterval2)
                {
                    sb.AppendFormat("LogInterval: {0}", OptionalLogIntervalSecs2);
                }
                else
                {
                    foreach (MMAVal rdng in Readings)
                    {
                        sb.AppendFormat("{0}{1}{2}{3}{4}{5}", rdng.min, sep, rdng.max, sep, rdng.avg, sep);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Output the common CSV file header line
        /// </summary>
        /// <returns></returns>
        public static string CSVHeaderLine(LoadbankSensorConfig lsc)
        {
            StringBuilder sb = new StringBuilder("");
            sb.AppendFormat("Timestamp{0}", Seperator);
            // Always writes 8 channel groups, whatever the sensor config holds. Channels past the
            // configured sensors, or all of them when lsc or Sensors is null, get the generic
            // "Sensor" label.
            for (int i=0;i<LOGDATA_PERIPHCHANS;i++)
            {
                string colHdr = "Sensor";
                if (i < (lsc?.Sensors?.Length ?? 0))
                {
                    string unitstr = abaseSensorStruct.Unit4Type(lsc.Sensors[i].SensorType, false);
                    colHdr = lsc.Sensors[i].SensorType.ToString() + " (" + unitstr + ")";
                }

                // Column numbers are 1-based. For example, channel index 0 yields "[1] <type>
                // (<unit>) Min".
                sb.AppendFormat("[{0}] {1} Min{2}", (i + 1), colHdr, Seperator);
                sb.AppendFormat("[{0}] {1} Max{2}", (i+1), colHdr, Seperator);
                sb.AppendFormat("[{0}] {1} Avg{2}", (i +1), colHdr,Seperator);
            }

            return sb.ToString();
        }

        public StringBuilder InsertEntryAsLine(StringBuilder sb, bool LocalizeDate = false)
        {
            if (sb != null)
            {
                DateTime tsTimestamp = (LocalizeDate) ? TimestampLocal : TimestampUTC;
                if (isLogInterval)
                {
                    /// SPECIAL CASE:
                    sb.AppendFormat("{0}Log Interval Change: {1}", Seperator, OptionalLogIntervalSecs);
                }
                else
                {
                    if (isLogInterval2)
                    {
                        sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}{1}Log Interval Change: {2}", tsTimestamp, Seperator, OptionalLogIntervalSecs2);
                    }
                    else
                    {
                        // The Readings array is written in channel order, three columns each,
                        // which matches CSVHeaderLine.
                        MMAVal[] arystat = Readings;
                        sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}{1}", tsTimestamp, Seperator);
                        foreach (MMAVal s in arystat)
                        {
                            sb.AppendFormat("{0}{1}{2}{3}{4}{5}", s.min, Seperator, s.max, Seperator, s.avg, Seperator);
                        }
                    }
                }
            }
            return sb;
        }

        #endregion

        #region CTOR
        public PeriphLogEntry()
        {
        }
        #endregion

    }

}
