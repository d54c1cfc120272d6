/*
 * Assorted loadbank helpers: a voltage derating calculation, hex-string conversions, a timed wait
 * on an AutoResetEvent, and reading a build timestamp from an assembly file's PE header. The
 * loadbank timestamp is read once and cached in a static field.
 */
using System;
using System.Text;
using System.Threading;

namespace NorvoRo.Loadbank
{
    public static class Utility
    {
        private static DateTime dtNorvoRoLoadbankTimestamp = DateTime.MinValue;
        private static DateTime dtNorvoRoCommunicationTimestamp = DateTime.MinValue;


        /// <summary>
        /// Treats each phase as a fixed resistance found from the input rating, then recomputes
        /// current and kVA at VoltsOUT, so the output kVA scales with the square of the voltage
        /// ratio. Example: 480 V and 100 kVA give 120.28 A per phase and about 3.99 ohm, where
        /// OgRes divides line voltage by phase current; at 415 V this gives 103.99 A and 74.75 kVA.
        /// </summary>
        public static void DerateLoadBankValue(double VoltsIN, double Total_KVA_IN, double VoltsOUT, out double PhaseAmpsIN, out double Total_KVA_OUT, out double PhaseAmpsOUT)
        {
            Total_KVA_OUT = double.NaN;
            double ItrKVA_IN = Total_KVA_IN * 1000.0;
            double PHVOLTS = VoltsIN / Math.Sqrt(3.0);
            double PH_KVA = ItrKVA_IN / 3.0;
            PhaseAmpsIN = PH_KVA / PHVOLTS;
            double OgRes = (VoltsIN / PhaseAmpsIN);
            PhaseAmpsOUT = VoltsOUT / OgRes;
            double ItrPHVOLTSout = VoltsOUT / Math.Sqrt(3.0);
            double ItrVA = ItrPHVOLTSout * PhaseAmpsOUT;
            double ItrPH_KVA = ItrVA * 3.0;
            Total_KVA_OUT = ItrPH_KVA / 1000.0;
        }

        /// <summary>
        /// Returns 0 when the text is not hex; "1A" gives 26. AllowHexSpecifier does not accept a
        /// "0x" prefix.
        /// </summary>
        private static UInt32 __GetUInt32FromHexString(string str)
        {
            UInt32 n = 0;
            UInt32.TryParse(str, System.Globalization.NumberStyles.AllowHexSpecifier, null, out n);
            return n;
        }
        /// <summary>
        /// Reinterprets the 32 bits as an IEEE single, e.g. "3F800000" gives 1.0; text that does
        /// not parse gives NaN.
        /// </summary>
        private static Single __GetFloatFromHexString(string str)
        {
            Single r = Single.NaN;
            UInt32 n = 0;

            if (UInt32.TryParse(str, System.Globalization.NumberStyles.AllowHexSpecifier, null, out n))
            {
                r = BitConverter.ToSingle(BitConverter.GetBytes(n), 0);
            }
            return r;
        }

        /// <summary>
        /// The mask has one bit at the bottom of each nibble except the lowest, so a space follows
        /// every four bits and 32 bits give 39 characters. Leading bits beyond numBits are then
        /// dropped along with one space per four of them: numBits 8 drops 30 characters and keeps
        /// "bbbb bbbb".
        /// </summary>
        private static string __UInt32ToBinary(UInt32 x, int numBits)
        {
            string res = "";
            UInt32 i = 0x80000000;
            while (i != 0)
            {
                res = res + (((i & x) != 0) ? "1" : "0");
                if ((i & 0x11111110) != 0)
                    res = res + " ";
                i = i >> 1;
            }
            int numBitsStillAvailable = 32 - numBits;
            int charsToIgnore = numBitsStillAvailable + (numBitsStillAvailable / 4);
            int lenToPullOut = res.Length - charsToIgnore;
            res = res.Substring(charsToIgnore, lenToPullOut);

            return res;
        }

        /// <summary>
        /// Returns true when the wait timed out and the caller should keep looping. It returns
        /// false when the event was signalled, when are is null, or when the delay is not positive.
        /// The measured wait time is written to the console.
        /// </summary>
        public static bool ItterativeDelay(AutoResetEvent are, int itr_DelayMS)
        {
            bool bKeepLooping = false;
            if ((are != null) && (itr_DelayMS > 0))
            {
                DateTime dtBeforeWait = DateTime.Now;
                bool WasSignalled = false;
                WasSignalled = are.WaitOne(itr_DelayMS);
                DateTime dtAfterWait= DateTime.Now;
                TimeSpan tsDur = dtAfterWait - dtBeforeWait;
                System.Console.WriteLine("ItterativeDelay({0}) = {1}", itr_DelayMS, tsDur.TotalMilliseconds);

                bKeepLooping = !WasSignalled;
            }
            return bKeepLooping;
        }

        public static DateTime NorvoRoLoadbankTimestamp
        {
            get
            {
                // DateTime.MinValue marks the value as not yet read, so a failed read is retried
                // on the next access.
                if (dtNorvoRoLoadbankTimestamp.Equals(DateTime.MinValue))
                {
                    dtNorvoRoLoadbankTimestamp = RetrieveLinkerTimestamp(typeof(LoadbankTCPThreadConnection).Assembly);
                }
                return dtNorvoRoLoadbankTimestamp;
            }
        }

        public static DateTime RetrieveLinkerTimestamp()
        {
            // GetCallingAssembly here gives the assembly that called this method.
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetCallingAssembly();
            string strFilePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            return RetrieveLinkerTimestamp(strFilePath);
        }
        public static DateTime RetrieveLinkerTimestamp(System.Reflection.Assembly asmObject)
        {
            return asmObject == null ? DateTime.MinValue : RetrieveLinkerTimestamp(asmObject.Location);
        }

        /// <summary>
        /// Reads the first 2048 bytes of the file. The Int32 at offset 60 gives the offset of the
        /// PE signature, and the COFF TimeDateStamp lies 8 bytes after it (4-byte signature, 2-byte
        /// machine, 2-byte section count). The stamp is taken as seconds since the Unix epoch in
        /// UTC, and any failure returns DateTime.MinValue.
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            DateTime dtRETVAL = DateTime.MinValue;
            System.IO.Stream fs = null;

            try
            {
                byte[] b = new byte[2048];
                fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                fs.Read(b, 0, 2048);
                fs.Close(); fs.Dispose();
                fs = null;
                int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
                int SecondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
                dtRETVAL = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(SecondsSince1970);
            }
            catch
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return dtRETVAL;
        }

    }
}
