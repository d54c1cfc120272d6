/*
 * Holds a device nameplate of twelve 32-bit values, filled by TryParse in field order from a byte
 * block of at least 48 bytes. It checks that the first mode looks plausible and picks the second
 * mode when a derated voltage falls at or below SwapVoltage.
 */
using System;
using System.Linq;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// BaseLoadbankStruct with GatewayNamePlates
    /// </summary>
    public class GatewayNamePlates : BaseLoadbankStruct
    {
        /// <summary>
        /// These fields appear in the order TryParse reads them, four bytes each: shared frequency
        /// and swap voltage, then five values for mode 1, then five for mode 2.
        /// </summary>
        public uint Frequency;
        public uint SwapVoltage;
        public uint Volts1;
        public uint MinStepWatts1;
        public uint CapacityWatts1;
        public uint MinStepVAR1;
        public uint CapacityVAR1;
        public uint Volts2;
        public uint MinStepWatts2;
        public uint CapacityWatts2;
        public uint MinStepVAR2;
        public uint CapacityVAR2;

        /// <summary>
        /// Check if the namePlate data returned from the device looks valid.
        /// </summary>
        /// <returns></returns>
        public bool ProbablyAValidNamePlate()
        {
            bool volts1NotZero = (Volts1 != 0);
            bool capacityWatts1NotZero = (CapacityWatts1 != 0);
            bool capacityVAR1NotZero = (CapacityVAR1 != 0);
            bool minStepWatts1NotZero = (MinStepWatts1 != 0);
            bool minStepVAR1NotZero = (MinStepVAR1 != 0);
            // Example: Volts1 480, CapacityWatts1 0, CapacityVAR1 50000, MinStepWatts1 0 and
            // MinStepVAR1 1000 gives true. Mode 2 values play no part.
            return ((volts1NotZero) && ((capacityWatts1NotZero || capacityVAR1NotZero) && (minStepWatts1NotZero || minStepVAR1NotZero)));
        }

        public bool hasValidFirstMode()
        {
            return Volts1 != 0;
        }
        public bool hasValidSecondMode()
        {
            return Volts2 != 0;
        }

        public bool isSecondMode(double DeratedVoltage)
        {
            // Example: with Volts2 nonzero and SwapVoltage 300, a derated 240 selects mode 2. With
            // Volts2 of 0, the result is always false.
            return (hasValidSecondMode()) ? (DeratedVoltage <= SwapVoltage) : (false);
        }

        public bool TryParse(byte[] data)
        {
            bool rVal = false;

            int MIN_BYTE_COUNT = 48;
            // Shorter data leaves every field as it was and sets ValidParse to FALSE. Bytes past
            // 48 are ignored. BitConverter reads in the host's byte order. A null array throws
            // when Length is read.
            if (data.Length >= MIN_BYTE_COUNT)
            {
                int i = 0;
                this.Frequency = BitConverter.ToUInt32(data, i); i += 4;
                this.SwapVoltage = BitConverter.ToUInt32(data, i); i += 4;


                this.Volts1 = BitConverter.ToUInt32(data, i); i += 4;
                this.MinStepWatts1 = BitConverter.ToUInt32(data, i); i += 4;
                this.CapacityWatts1 = BitConverter.ToUInt32(data, i); i += 4;
                this.MinStepVAR1 = BitConverter.ToUInt32(data, i); i += 4;
                this.CapacityVAR1 = BitConverter.ToUInt32(data, i); i += 4;

                this.Volts2 = BitConverter.ToUInt32(data, i); i += 4;
                this.MinStepWatts2 = BitConverter.ToUInt32(data, i); i += 4;
                this.CapacityWatts2 = BitConverter.ToUInt32(data, i); i += 4;
                this.MinStepVAR2 = BitConverter.ToUInt32(data, i); i += 4;
                this.CapacityVAR2 = BitConverter.ToUInt32(data, i); i += 4;

                rVal = true;
            }
            this.ValidParse = (rVal) ? (ValidParseEnum.TRUE) : (ValidParseEnum.FALSE);
            return rVal;
        }

        public GatewayNamePlates()
        {

        }
    }


}
