using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Loadbank
{
    /* This class stores 'arbitrary' switch state, usually power settings, per switch for 2 taps of 16 switches per tap. */
    public class BigTapNameAndStorage : TapAndNameStorage
    {
        /// <summary>
        /// Two taps of sixteen switches; NumTaps and SwitchesPerTap report these constants.
        /// </summary>
        public const int Class_NumTaps = 2;
        public const int Class_SwitchesPerTap = 16;

        public override ArbitraryStorageTypeEnum StorageType => ArbitraryStorageTypeEnum.BigStorageTapAndName;

        public override int NumTaps => Class_NumTaps;
        public override int SwitchesPerTap => Class_SwitchesPerTap;

        public override bool storeKW => true;

        public override bool storeKVAR => false;

        /// <summary>
        /// Defaults to two-digit storage, unlike TapDefinitionU16, whose own default is one digit.
        /// </summary>
        public BigTapNameAndStorage(string strLoadbankModelName = "", bool UseTwoDigitStorage = true)
            : base()
        {
            LoadbankModelName = strLoadbankModelName;
            ValueFormat = UseTwoDigitStorage ? ValueStorageFormatEnum.TwoDigitStorage : ValueStorageFormatEnum.OriginalStorage;
        }
    }

    /// <summary>
    /// Raw scaled values; their unit depends on the owning tap's UseTwoDigitStorage, so a pair
    /// alone cannot be read as watts.
    /// </summary>
    public struct SwitchPowerPairU16
    {
        public UInt16 KWValue;
        public UInt16 KVARValue;


        public override string ToString()
        {
            return KWValue.ToString() + "w / " + KVARValue.ToString() + "var";
        }
    }

    public class TapDefinitionU16
    {
        public double dVoltage { get { return Voltage; } }
        public double dFrequency { get { return Frequency; } }

        public UInt16 Voltage = 0;
        public UInt16 Frequency = 0;
        public List<SwitchPowerPairU16> Values = new List<SwitchPowerPairU16>();

		/// <summary>
		/// Set "UseTwoDigitStorage" in constructor to tell it to pack two digits in k evan if zero (otherwise it would store only one digit).
		/// </summary>
		public bool UseTwoDigitStorage = false;

		public TapDefinitionU16()
        {

        }

        public TapDefinitionU16(UInt16 V, UInt16 F, bool IWantTwoDigitStorage = false)
        {
            Voltage = V;
            Frequency = F;
			UseTwoDigitStorage = IWantTwoDigitStorage;
		}

        // Example Usage:  TapDefinitionU16.CreateTapFromKWs(480, 60, new double[] { 5, 10, 10, 25, 50, 50, 100, 125, 125, 250, 250} )
        public static TapDefinitionU16 CreateTapFromKWs(double V, double F, double[] aryKW, bool IWantTwoDigitStorage)
        {
            return CreateTapFromVals(V, F, aryKW, new double[] { }, IWantTwoDigitStorage);
        }

        public static TapDefinitionU16 CreateTapFromKVARs(double V, double F, double[] aryKVAR, bool IWantTwoDigitStorage)
        {
            return CreateTapFromVals(V, F, new double[] { }, aryKVAR, IWantTwoDigitStorage);
        }

        /// <summary>
        /// Arrays of unequal length are padded with zeros, so a KW-only tap still gets one pair per
        /// switch with KVARValue 0.
        /// </summary>
        public static TapDefinitionU16 CreateTapFromVals(double V, double F, double[] aryKW, double[] aryKVAR, bool IWantTwoDigitStorage)
        {
            // Voltage and frequency are truncated to whole numbers by the cast, so 480.9 is stored
            // as 480.
            TapDefinitionU16 ret = new TapDefinitionU16((UInt16)V, (UInt16)F, IWantTwoDigitStorage);
            
            int Count = Math.Max(aryKW.Length, aryKVAR.Length);

            for (int i = 0; i < Count; i++)
            {
                SwitchPowerPairU16 spp = new SwitchPowerPairU16();
                double kW = i < aryKW.Length ? aryKW[i] : 0;
                double kVAR = i < aryKVAR.Length ? aryKVAR[i] : 0;
                // Deal with rated kW/kVAR > 3000 so as to not make a UInt16 overflow
                if (IWantTwoDigitStorage)
                {
                    // Two-digit storage keeps hundredths of a kW: 12.34 kW becomes 1234. The
                    // UInt16 cast caps usable values near 655 kW.
                    spp.KWValue = (UInt16)(kW * 1000 / 10);
                    spp.KVARValue = (UInt16)(kVAR * 1000 / 10);
                }
                else
                {
					// Target value is 10x hundreds, not 100x tens.
					spp.KWValue = (UInt16)(kW * 1000 / 100);
                    // One-digit storage keeps tenths: 250 kW becomes 2500 and 12.34 kW becomes
                    // 123, extending the range to about 6553 kW.
                    spp.KVARValue = (UInt16)(kVAR * 1000 / 100);
                }
                ret.Values.Add(spp);
            }
            return ret;
        }

        /// <summary>
        /// Return KWValue and KVARValue as doubles for switch 'idx'
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public double[] GetKValue(int idx)
        {
            double[] ret = new double[2];

            // An index out of range returns {0, 0}, not an exception.
            if (idx >= 0 && idx < Values.Count)
            {
                SwitchPowerPairU16 spp = Values[idx];

                // The divisor must match the flag used when the tap was built, or readings are off
                // by a factor of ten.
                if (UseTwoDigitStorage)
                {
                    ret[0] = ((double)spp.KWValue) / 100.0;
                    ret[1] = ((double)spp.KVARValue) / 100.0;
                }
                else
                {
                    // The result target for DX4000 hundreds value is 1 decimal place, not two. 
                    ret[0] = ((double)spp.KWValue) / 10.0;
                    ret[1] = ((double)spp.KVARValue) / 10.0;
                }
            }
            return ret;
        }
    }


}
