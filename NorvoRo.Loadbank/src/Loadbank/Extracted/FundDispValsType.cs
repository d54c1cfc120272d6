/*
 * Decodes and encodes a 76-byte record: a 4-byte status, then FFT_CHANS (9) magnitude floats and 9
 * angle floats. ParseByteData and ToBytes handle the fields in the same order, in host byte order
 * through BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorvoRo.Loadbank.Extracted
{
    public class FundDispValsType
    {
        public const int FFT_CHANS = 9;
        public Int32 stat;

        public float[] mag = new float[FFT_CHANS];
        public float[] angle = new float[FFT_CHANS];

        public FundDispValsType()
        { }

        public FundDispValsType(byte[] data)
        {
            ParseByteData(data, 0);
        }

        /// <summary>
        /// Returns the number of bytes consumed, 4 + 9*2*4 = 76. When fewer than 76 bytes follow
        /// startingIDX it returns 0 and leaves every field unchanged, so adding the result to the
        /// offset reaches the next record. The size uses the literal 9, which matches FFT_CHANS.
        /// </summary>
        public int ParseByteData(byte[] data, int startingIDX)
        {
            int ret = 0;
            int idx = startingIDX;

            int size = 4 + // 4-byte stat
            9 * 2 * 4; // 2 float vectors of 9 floats, 4-byte float

            if ((data.Length < startingIDX + size))
            {
                return ret;
            }

            stat = BitConverter.ToInt32(data, idx);
            idx += 4;
            for (int i = 0; i < mag.Length; i++)
            {
                mag[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            for (int i = 0; i < angle.Length; i++)
            {
                angle[i] = BitConverter.ToSingle(data, idx);
                idx += 4;
            }
            ret = idx - startingIDX;

            return ret;
        }
        public byte[] ToBytes()
        {
            List<byte> byteList = new List<byte>();
            byteList.AddRange(BitConverter.GetBytes(stat));

            for (int i = 0; i < mag.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(mag[i]));
            }
            for (int i = 0; i < angle.Length; i++)
            {
                byteList.AddRange(BitConverter.GetBytes(angle[i]));
            }

            return byteList.ToArray();
        }
    }
}
