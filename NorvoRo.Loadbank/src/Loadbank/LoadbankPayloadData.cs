using System;
using System.Collections.Generic;
using System.Text;
using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Data from the board that can change past the end of a cycle.
    /// </summary>
    public class LoadbankPayloadData : BaseLoadbankStruct
    {
        public UInt32 IO = 0;

        public String IOBinary
        {
            get
            {
                return Convert.ToString(IO, 2).PadLeft(32, '0');
            }
        }

        public UInt32 ExtendedOutputsBits = 0;
        public String BinaryStringExtendedOutputsBinary
        {
            get
            {
                return Convert.ToString(ExtendedOutputsBits, 2).PadLeft(32, '0');
            }
        }

        public UInt32 Alarms = 0;

        public String AlarmsBinary
        {
            get
            {
                return Convert.ToString(Alarms, 2).PadLeft(32, '0');
            }
        }
        
        /// <summary>
        /// Starts with all bits set, not zero, and keeps that value when a payload does not include
        /// the extended inputs field.
        /// </summary>
        public UInt32 ExtendedInputsBits = 0xFFFFFFFF;

        public String BinaryStringExtendedInputsBinary
        {
            get
            {
                return Convert.ToString(ExtendedInputsBits, 2).PadLeft(32, '0');
            }
        }
        
        public float VoltsAB = float.NaN;
        public float VoltsBC = float.NaN;
        public float VoltsCA = float.NaN;
        
        public float CurrentA = float.NaN;
        public float CurrentB = float.NaN;
        public float CurrentC = float.NaN;

        public Boolean ThisShouldBeDCBus
        {
            get
            {
                // A frequency strictly between -1 and 1 Hz is treated as DC. A NaN frequency fails
                // both tests, so it counts as AC.
                return ((Frequency < 1.0d) && (Frequency > -1.0d));
            }
        }

        /// <summary>
        /// Gets the average voltage.
        /// </summary>
        /// <value>The average voltage.</value>
        public double AverageVoltage
        {
            get
            {
                double dRet = Double.NaN;

                if(this.ValidParse == ValidParseEnum.TRUE)
                {
                    if(!ThisShouldBeDCBus)
                    {
                        // Three-phase average of line voltages. For example, 480, 478 and 482 give
                        // 480. On DC only VoltsAB carries the bus value.
                        dRet = (VoltsAB + VoltsBC + VoltsCA) / 3.0d;
                    }
                    else
                    {
                        dRet = VoltsAB;
                    }
                }

                return dRet;
            }
        }

        /// <summary>
        /// Gets the average current.
        /// </summary>
        /// <value>The average current.</value>
        public double AverageCurrent
        {
            get
            {
                double dRet = Double.NaN;

                if (this.ValidParse == ValidParseEnum.TRUE)
                {
                    if (!ThisShouldBeDCBus)
                    {
                        dRet = (CurrentA + CurrentB + CurrentC) / 3.0d;
                    }
                    else
                    {
                        // On DC only phase A carries current, so the other phases are left out
                        // rather than pulling the average down.
                        dRet = CurrentA;
                    }
                }

                return dRet;
            }
        }

        public float TotalWatts = float.NaN;
        public float TotalPowerFactor = float.NaN;
        public float Frequency = float.NaN;

        public float TemperatureF = float.NaN;
        public float[] THDs = new float[6];
        public float TotalVAR = float.NaN;
        public float TotalVA = float.NaN;

        /// <summary>
        /// Gets the kilowatts of any load.
        /// </summary>
        /// <value>The kilowatt value as a double.</value>
        public double KW
        {
            get
            {
                // Stays NaN until a payload with this field has been parsed.
                return this.TotalWatts / 1000.0d;
            }
        }

        /// <summary>
        /// Gets the kilovars of any load.
        /// </summary>
        /// <value>The kilovar value as a double.</value>
        public double KVAR
        {
            get
            {
                return this.TotalVAR / 1000.0d;
            }
        }

        /// <summary>
        /// Gets the kilovas of any load.
        /// </summary>
        /// <value>The kilova value as a double.</value>
        public double KVA
        {
            get
            {
                return this.TotalVA / 1000.0d;
            }
        }

        /// <summary>
        /// Returns true if any of the load steps are enabled 
        /// in this structure.
        /// 
        /// Only true if a bit for a step that exists on the relevent 
        /// hardware is set high.
        /// </summary>
        public Boolean hasLoadStepsEnabled
        {
            get
            {
                Boolean bRV = false;

                // - Checks only up to 12 device because of matching gen1's maximum
                // - Checks starting at rlog4 because rlog0-3 are structural (internal isolation transformer, etc) and do not have an associated load
                for (int i = 4; i < 16; i++)
                {
                    // 2^i is exact in a double for i below 16, so the cast gives the single-bit
                    // mask.
                    SoftIOBitMask bv = (SoftIOBitMask)Math.Pow(2, i);

                    if (IO.IsSet(bv))
                        bRV = true;
                }
                return bRV;
            }
        }

        // 1.1.0.23724
        public UInt16 Sockets_Active = 0;
        public UInt16 Sockets_Max = 0;

        // Optional returns
        public Boolean supportsTHD = false;
        public Boolean supportsVARVA = false;
        public Boolean supportsSocketCount = false;
        public Boolean supportsExtendedOutputs = false;
        public Boolean supportsExtendedInputs  = false;
        public Boolean supportsTargetPowerCache = false;
        public Boolean supportsOperatingVoltage = false;
        public Boolean supportsAppliedPower = false;
        /// <summary>
        /// Returns true if the device reports applied power
        /// and a non-zero applied watts or vars value in the
        /// last pay message.
        /// </summary>
        public Boolean hasAppliedPower
        {
            get
            {
                Boolean bRV = false;
               
                if(supportsAppliedPower)
                {
                    // Both values are signed, so a negative applied value also counts as present.
                    bRV = (this.appwatts != 0 || this.appvars != 0);
                }

                return bRV;
            }
        }

        public float OperatingVoltage = 0.0f;
        public int cmdwatts;
        public int cmdvars;

        public int appwatts;
        public int appvars;

        /// <summary>
        /// Calls the static method below, returns the same.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Boolean TryParse(byte[] data)
        {
            return TryParse(data, this);
        }

        /// <summary>
        /// Attempts to 'parse' the update with new features available since
        /// version 0.0.4 [sixth element of array]
        /// </summary>
        /// <param name="data">Data from device</param>
        /// <param name="lpd">Object to parse into</param>
        /// <returns></returns>
        public static Boolean TryParse(byte[] data, LoadbankPayloadData lpd)
        {
            Boolean bRV = false;
         
            lpd.ValidParse = ValidParseEnum.FALSE;

            // Set these values so they don't look incorrectly
            // set until after they're set the first time.
            lpd.TemperatureF = float.NaN;
            for (int i = 0; i < lpd.THDs.Length; i++)
            {
                lpd.THDs[i] = float.NaN;
            }
            lpd.TotalVAR = float.NaN;
            lpd.TotalVA = float.NaN;

            lpd.supportsTHD = false;
            lpd.supportsVARVA = false;
            lpd.supportsSocketCount = false;
            lpd.supportsExtendedOutputs = false;
            lpd.supportsExtendedInputs = false;
            lpd.supportsTargetPowerCache = false;
            lpd.supportsOperatingVoltage = false;
            lpd.supportsAppliedPower = false;
 
            // Each cumulative size marks where one optional block ends. Base is 44 bytes, then 48,
            // 72, 80, 84, 88, 92, 100, 104 and 112.
            int szPart2 = 11 * 4;
            int szPart3 = 4 + szPart2;
            int szPart4 = 24 + szPart3;
            int szPart5 = 8 + szPart4;
            // The socket counts are two UInt16 values, 2 bytes each, making the 4 bytes of this
            // part.
            int szPart6 = 4 + szPart5;
            int szPart7 = 4 + szPart6;
            int szPart8 = 4 + szPart7;
            int szPart9 = 8 + szPart8;
            int szPart10 = 4 + szPart9;
            int szPart11 = 8 + szPart10;

            // theIndex is only advanced inside the blocks. The size checks are nested by length,
            // so each block starts where the previous one ended.
            int theIndex = 0;

            if (data.Length >= szPart2)
            {
                lpd.IO = BitConverter.ToUInt32(data, theIndex);

                theIndex += 4;

                lpd.Alarms = BitConverter.ToUInt32(data, theIndex);

                theIndex += 4;

                lpd.VoltsAB = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.VoltsBC = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.VoltsCA = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.CurrentA = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.CurrentB = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.CurrentC = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.TotalWatts = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.TotalPowerFactor = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.Frequency = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                // Only the 44-byte base decides validity. The optional blocks below are still
                // attempted, but none can pass its length check without the base.
                lpd.ValidParse = ValidParseEnum.TRUE;
            }

            if (data.Length >= szPart3)
            {
                lpd.TemperatureF = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;
            }

            if (data.Length >= szPart4)
            {
                lpd.THDs[0] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.THDs[1] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.THDs[2] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.THDs[3] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.THDs[4] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.THDs[5] = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.supportsTHD = true;
            }

            if (data.Length >= szPart5)
            {
                lpd.TotalVAR = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.TotalVA = BitConverter.ToSingle(data, theIndex);
                theIndex += 4;

                lpd.supportsVARVA = true;
            }

            if (data.Length >= szPart6)
            {
                lpd.Sockets_Active = BitConverter.ToUInt16(data, theIndex);

                theIndex += 2;

                lpd.Sockets_Max = BitConverter.ToUInt16(data, theIndex);

                theIndex += 2;

                lpd.supportsSocketCount = true;

            }

            if (data.Length >= szPart7)
            {
                lpd.ExtendedOutputsBits = BitConverter.ToUInt32(data, theIndex);

                theIndex += 4;

                lpd.supportsExtendedOutputs = true;
            }

            // cmdwatts and cmdvars are not reset above, so they keep earlier values whenever
            // supportsTargetPowerCache is false. The same applies to appwatts and appvars.
            if (data.Length >= szPart8)
            {
                lpd.ExtendedInputsBits = BitConverter.ToUInt32(data, theIndex);

                theIndex += 4;

                lpd.supportsExtendedInputs = true;
            }

            if (data.Length >= szPart9)
            {
                lpd.cmdwatts = BitConverter.ToInt32(data, theIndex);
                theIndex += 4;
                lpd.cmdvars = BitConverter.ToInt32(data, theIndex);
                theIndex += 4;

                lpd.supportsTargetPowerCache = true;
            }

            if (data.Length >= szPart10)
            {
                lpd.OperatingVoltage = BitConverter.ToSingle(data, theIndex);

                theIndex += 4;

                lpd.supportsOperatingVoltage = true;
            }

            if (data.Length >= szPart11)
            {
                lpd.appwatts = BitConverter.ToInt32(data, theIndex);
                theIndex += 4;
                lpd.appvars = BitConverter.ToInt32(data, theIndex);
                theIndex += 4;

                lpd.supportsAppliedPower = true;
            }

            bRV = (lpd.ValidParse == ValidParseEnum.TRUE);

            return bRV;
        }

        /// <summary>
        /// Displays the relevent information about the model data
        /// </summary>
        /// <returns>string representation</returns>
        public String eToString()
        {
            StringBuilder sb = new StringBuilder("");

            sb.AppendLine(String.Format("{0} \t[{1}] ", IOBinary, this.BinaryStringExtendedOutputsBinary));
            sb.AppendLine(String.Format("{0} \t[{1}] ", AlarmsBinary, this.BinaryStringExtendedInputsBinary));
            sb.AppendLine(String.Format("{0}/{1}/{2} ", VoltsAB, VoltsBC, VoltsCA));
            sb.AppendLine(String.Format("{0}/{1}/{2} ", CurrentA, CurrentB, CurrentC));
            sb.AppendLine(String.Format("{0}/{1}/{2} ", TotalWatts, TotalPowerFactor, Frequency));

            return sb.ToString();
        }

        /// <summary>
        /// Converts a load instance into its power triangle,
        /// </summary>
        /// <returns></returns>
        public PowerTriangle ToPowerTriangle()
        {
              // Uses the averaged voltage, which is NaN when the parse is invalid.
              return PowerTriangle.CreateFromWAndVAR(this.AverageVoltage, this.Frequency, TotalWatts, TotalVAR);
        }

        /// <summary>
        /// Generates a set of lines of the specified size
        /// of Base64 content.
        /// </summary>
        /// <param name="s">The string to do</param>
        /// <param name="partLength">Length of each partition</param>
        /// <returns>IEnumerable of strings</returns>
        public static IEnumerable<string> SplitInParts(string s, int partLength)
        {
            // A null or empty input yields one empty string, not an empty sequence.
            if (string.IsNullOrEmpty(s))
            {
                yield return "";
                yield break;
            }
            // The last part may be shorter. For example, 10 characters split by 4 give parts of 4,
            // 4 and 2. partLength must be positive.
            for (int i = 0; i < s.Length; i += partLength)
            {
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
            }
        }
    }
}
