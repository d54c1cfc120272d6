/*
 * Decodes and encodes a 296-byte record of power readings: a 4-byte status followed by float
 * vectors whose lengths come from POWER_CHANS, PA_CHANS and FFT_CHANS, in host byte order through
 * BitConverter. ParseByteData and ToBytes walk the fields in the same order, so a parsed instance
 * written back gives the same 296 bytes. Changing any constant changes both the record size and
 * the offset of every later field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.Extracted
{
    public class PowerDispVals2Type
    {
        /// <summary>
        /// Length of the seven per-channel vectors: realpower, fundrealpower, apppower,
        /// fundapppower, reacpower, pf and fundpf.
        /// </summary>
        public const int POWER_CHANS = 7;
        /// <summary>
        /// Length of phaseangle, which on the wire sits between reacpower and pf.
        /// </summary>
        public const int PA_CHANS = 6;
        public const int FFT_CHANS = 9;

        /// <summary>
        /// Not initialised, so it reads 0 after a rejected parse, unlike PowerDispValsType, whose
        /// stat starts at -1.
        /// </summary>
        public Int32 stat;
        public float[] realpower = new float[POWER_CHANS];
        public float[] fundrealpower = new float[POWER_CHANS];
        public float[] apppower = new float[POWER_CHANS];
        public float[] fundapppower = new float[POWER_CHANS];
        public float[] reacpower = new float[POWER_CHANS];
        public float[] phaseangle = new float[PA_CHANS];
        public float[] pf = new float[POWER_CHANS];
        public float[] fundpf = new float[POWER_CHANS];
        public float[] thd = new float[FFT_CHANS];
        public float[] maxthd = new float[FFT_CHANS];

        public PowerDispVals2Type()
        { }

        /// <summary>
        /// Parses from offset 0 and drops the byte count; short data leaves every field at its
        /// default.
        /// </summary>
        public PowerDispVals2Type(byte[] data)
        {
            ParseByteData(data, 0);
        }

        /// <summary>
        /// Returns the bytes consumed, or 0 with fields unchanged when the buffer is short. Size is
        /// 4 + 4*7*7 (196) + 4*6 (24) + 4*9*2 (72) = 296. The seven POWER_CHANS vectors are not
        /// contiguous: five come before phaseangle, and pf and fundpf come after it.
        /// </summary>
        public int ParseByteData(byte[] data, int startingIDX)
        {
            int ret = 0;
            int idx = startingIDX;

            int size = 4 + // 4-byte int
                4 * POWER_CHANS * 7 + // 7 float vectors of POWER_CHANS floats
                4 * PA_CHANS + // 1 float vector of PA_CHANS floats
                4 * FFT_CHANS * 2; // 2 float vectors of FFT_CHANS floats

            if ((data.Length < startingIDX + size))
            {
                return ret;
            }

            stat = BitConverter.ToInt32(data, idx);
            idx += 4;
            for (int i = 0; i < realpower.Length; i++)
            {
                realpower[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < fundrealpower.Length; i++)
            {
                fundrealpower[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < apppower.Length; i++)
            {
                apppower[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < fundapppower.Length; i++)
            {
                fundapppower[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < reacpower.Length; i++)
            {
                reacpower[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }

            for (int i = 0; i < phaseangle.Length; i++)
            {
                phaseangle[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }

            for (int i = 0; i < pf.Length; i++)
            {
                pf[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < fundpf.Length; i++)
            {
                fundpf[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < thd.Length; i++)
            {
                thd[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < maxthd.Length; i++)
            {
                maxthd[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            // Equals size (296) because every read advances idx by 4; adding it to startingIDX
            // gives the next record's offset.
            ret = idx - startingIDX;

            return ret;
        }
        /// <summary>
        /// Writes in exactly the order ParseByteData reads, so the array is 296 bytes long with the
        /// current constants.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(BitConverter.GetBytes(stat));
            for (int i = 0; i < realpower.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(realpower[i]));
            }
            for (int i = 0; i < fundrealpower.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(fundrealpower[i]));
            }
            for (int i = 0; i < apppower.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(apppower[i]));
            }
            for (int i = 0; i < fundapppower.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(fundapppower[i]));
            }
            for (int i = 0; i < reacpower.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(reacpower[i]));
            }
            for (int i = 0; i < phaseangle.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(phaseangle[i]));
            }
            for (int i = 0; i < pf.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(pf[i]));
            }
            for (int i = 0; i < fundpf.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(fundpf[i]));
            }
            for (int i = 0; i < thd.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(thd[i]));
            }
            for (int i = 0; i < maxthd.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(maxthd[i]));
            }

            return byteList.ToArray();
        }
    }
}
