/*
 * Decodes and encodes a fixed binary record of readings: a 4-byte status followed by 32-bit floats
 * for voltages, currents, temperature, humidity, angles, min/max values and AC frequencies, all in
 * host byte order through BitConverter. ParseByteData reads the fields in a set order starting at
 * an offset. It needs a 220-byte base and reads the trailing frequency groups only when the buffer
 * is long enough. ToBytes writes the same order but always emits every group, 256 bytes in all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.Extracted
{
    public class DispValsType
    {
        /// <summary>
        /// Bytes in the base record: 4 for stat plus 54 floats of 4 bytes
        /// (10+5+1+1+4+2+10+10+5+5+1), so 4 + 216 = 220, ending right after masteracfreq.
        /// </summary>
        public const int Base_MinimumSize = 220;

        public float masteracfreq = 0;

        /// <summary>
        /// Starts at -1, so an instance whose parse was rejected for short input still shows -1
        /// here.
        /// </summary>
        public Int32 stat = -1;
        public float[] volts = new float[10];
        public float[] curr = new float[5];
        public float temp = 0;
        public float hum = 0;
        public float[] phaseangle = new float[4];
        public float[] voltsangle = new float[2];
        public float[] minvolts = new float[10];
        public float[] maxvolts = new float[10];
        public float[] mincurr = new float[5];
        public float[] maxcurr = new float[5];
        public float[] acfreqchans = new float[3];
        public float[] minacfreq = new float[3];
        public float[] maxacfreq = new float[3];
        /// <summary>
        /// Empty until a parse gets past the length check; after that it refers to the whole input
        /// array, including any bytes before startingIDX and after the parsed fields.
        /// </summary>
        public byte[] AllData = new byte[0];

        public DispValsType()
        { }

        /// <summary>
        /// Parses from offset 0 and discards the bool result; on short data every field keeps its
        /// initial value.
        /// </summary>
        public DispValsType(byte[] data)
        {
            ParseByteData(data, 0);
        }


        /// <summary>
        /// Returns false and changes nothing when fewer than 220 bytes follow startingIDX.
        /// Otherwise it fills the fields in wire order and returns true even if the optional
        /// frequency groups are absent, in which case those arrays keep their previous values.
        /// Example: 232 bytes from the offset read the base plus acfreqchans, and 256 or more also
        /// read minacfreq and maxacfreq.
        /// </summary>
        public bool ParseByteData(byte[] data, int startingIDX)
        {
            bool ret = false;
            int idx = startingIDX;

            int size = Base_MinimumSize;
            if ((data.Length < startingIDX + size))
            {
                return ret;
            }

            AllData = data;

            stat = BitConverter.ToInt32(data, idx);
            idx += 4;


            for (int i = 0; i < volts.Length; i++)
            {
                volts[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < curr.Length; i++)
            {
                curr[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            temp = BitConverter.ToSingle(data, idx);
            idx += 4;
            hum = BitConverter.ToSingle(data, idx);
            idx += 4;

            for (int i = 0; i < phaseangle.Length; i++)
            {
                phaseangle[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }

            for (int i = 0; i < voltsangle.Length; i++)
            {
                voltsangle[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }

            for (int i = 0; i < minvolts.Length; i++)
            {
                minvolts[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < maxvolts.Length; i++)
            {
                maxvolts[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < mincurr.Length; i++)
            {
                mincurr[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < maxcurr.Length; i++)
            {
                maxcurr[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }

            // Last field of the base record; idx is now startingIDX + 220.
            masteracfreq = BitConverter.ToSingle(data, idx);
            idx += 4;

            // Success is settled here, before the optional groups, so their absence never turns
            // the result false.
            ret = true;

            // 12 - ACFREQCHANS
            if ((data.Length - startingIDX) >= (Base_MinimumSize + 12))
            {
                for (int i = 0; i < acfreqchans.Length; i++)
                {
                    acfreqchans[i] = BitConverter.ToSingle(data, idx);
                    idx += 4;
                }
            }

            // Needs 220 + 36 = 256 bytes. Passing this threshold means the 232-byte test above
            // also passed, so idx has already moved past acfreqchans when these reads start.
            if ((data.Length - startingIDX) >= (Base_MinimumSize + 12 + 12 + 12))
            {
                for (int i = 0; i < minacfreq.Length; i++)
                {
                    minacfreq[i] = BitConverter.ToSingle(data, idx);
                    idx += 4;
                }

                for (int i = 0; i < maxacfreq.Length; i++)
                {
                    maxacfreq[i] = BitConverter.ToSingle(data, idx);
                    idx += 4;
                }
            }

            return ret;
        }
        /// <summary>
        /// Always writes every group, including the three optional frequency arrays, giving 256
        /// bytes in the order ParseByteData reads. An input of 220 to 255 bytes therefore comes
        /// back out as a longer array.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(BitConverter.GetBytes(stat));
            for (int i = 0; i < volts.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(volts[i]));
            }
            for (int i = 0; i < curr.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(curr[i]));
            }
            byteList.AddRange(BitConverter.GetBytes(temp));
            byteList.AddRange(BitConverter.GetBytes(hum));

            for (int i = 0; i < phaseangle.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(phaseangle[i]));
            }
            for (int i = 0; i < voltsangle.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(voltsangle[i]));
            }
            for (int i = 0; i < minvolts.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(minvolts[i]));
            }
            for (int i = 0; i < maxvolts.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(maxvolts[i]));
            }
            for (int i = 0; i < mincurr.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(mincurr[i]));
            }
            for (int i = 0; i < maxcurr.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(maxcurr[i]));
            }

            byteList.AddRange(BitConverter.GetBytes(masteracfreq));

            for (int i = 0; i < acfreqchans.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(acfreqchans[i]));
            }
            for (int i = 0; i < minacfreq.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(minacfreq[i]));
            }
            for (int i = 0; i < maxacfreq.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(maxacfreq[i]));
            }

            return byteList.ToArray();
        }
    }
}
