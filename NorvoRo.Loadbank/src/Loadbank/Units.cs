/*
 * Formats numbers with SI prefixes from arryOM_SI, where each index step is a factor of 1000 and
 * InitialIndex names the prefix the incoming value already carries. The scaling helpers divide by
 * 1000 while the value is at least 1000, moving one index up each time. DoubleToExactSIUnit then
 * formats the result with the current culture's number format.
 */
using System;
using System.Linq;

namespace NorvoRo.Loadbank
{
    public static class UNITS
    {
        public const string Voltage = "V";
        public const string Current = "A";
        public const string Power = "W";
        public const string ApparentPower = "VA";
        public const string ReactivePowerDNU = "var";
        public const string ReactivePower2 = "VAR";
        public const string Frequency = "Hz";

        public const string Resistance = "Ohm";



        /// <summary>
        /// Index 0 is no prefix, 1 is kilo, 2 is mega and so on.
        /// </summary>
        private static string[] arryOM_SI = new string[] { "", "k", "M", "G", "T", "P", "E", "Z", "Y", "*", "*", "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" };

        /// <summary>
        /// Same scaling as DoubleToSIUnit but returns the prefix and value unformatted; 1500 at
        /// index 0 gives "k" and 1.5. Values below 1000, negatives included, come back unchanged.
        /// </summary>
        public static void ConvUnit(double UnitValue, int InitialIndex, out string Multiplier, out double newVal)
        {
            UInt32 i = (UInt32)InitialIndex;

            Double n = UnitValue;
            for (; i < arryOM_SI.Length; i++)
            {
                if (n >= 1000.0)
                {
                    n /= 1000.0;
                }
                else
                {
                    break;
                }
            }
            Multiplier = arryOM_SI[i];
            newVal = n;
        }

        /// <summary>
        /// Formats the value as given without scaling; a DecimalDigits below zero is treated as
        /// zero, and the N format adds group separators.
        /// </summary>
        public static string DoubleToExactSIUnit(double UnitValue, int Index, string baseUnit, int DecimalDigits, bool SpaceBetweenValueAndUnit)
        {
            DecimalDigits = Math.Max(0, DecimalDigits);

            return string.Format("{0:N" + DecimalDigits.ToString() + "}{1}{2}{3}", UnitValue, SpaceBetweenValueAndUnit ? " " : "", arryOM_SI[Index], baseUnit);
        }
        /// <summary>
        /// e.g. kPowerToString passes kVA 2500 at index 1, which becomes 2.5 at index 2 and prints
        /// as "2.50 MVA" in a culture that uses '.' for decimals.
        /// </summary>
        public static string DoubleToSIUnit(double UnitValue, int InitialIndex, string baseUnit, int DecimalDigits = 2, bool SpaceBetweenValueAndUnit = true)
        {
            UInt32 i = (UInt32)InitialIndex;

            Double n = UnitValue;
            for (; i < arryOM_SI.Length; i++)
            {
                if (n >= 1000.0)
                {
                    n /= 1000.0;
                }
                else
                {
                    break;
                }
            }
            return DoubleToExactSIUnit(n, (int)i, baseUnit, DecimalDigits, SpaceBetweenValueAndUnit);
        }
        /// <summary>
        /// Uses initialDecimalDigits when no scaling happens and DecimalDigits once the value has
        /// been divided at least once: with 0 and 2, 950 gives "950 W" and 1500 gives "1.50 kW".
        /// </summary>
        public static string DoubleToSIUnit(double UnitValue, int InitialIndex, string baseUnit, int initialDecimalDigits, int DecimalDigits, bool SpaceBetweenValueAndUnit)
        {
            UInt32 i = (UInt32)InitialIndex;
            Double n = UnitValue;
            Int32 localDecs = initialDecimalDigits;

            for (; i < arryOM_SI.Length; i++)
            {
                if (n >= 1000.0)
                {
                    n /= 1000.0;
                    localDecs = DecimalDigits;
                }
                else
                {
                    break;
                }
            }
            return DoubleToExactSIUnit(n, (int)i, baseUnit, localDecs, SpaceBetweenValueAndUnit);
        }


        public static string kPowerToString(double kVA, double kW, double kVAR)
        {
            return string.Format("{0}, {1}, {2}", DoubleToSIUnit(kVA, 1, UNITS.ApparentPower), DoubleToSIUnit(kW, 1, "W"), DoubleToSIUnit(kVAR, 1, "VAR"));
        }
        public static string PowerToString(double VA, double W, double VAR)
        {
            return string.Format("{0}, {1}, {2}", DoubleToSIUnit(VA, 0, UNITS.ApparentPower), DoubleToSIUnit(W, 0, "W"), DoubleToSIUnit(VAR, 0, "VAR"));
        }
        public static string TapToString(double V, double Freq)
        {
            return string.Format("{0}@{1}", UNITS.DoubleToSIUnit(V, 0, "V"), UNITS.DoubleToSIUnit(Freq, 0, "Hz", 1));
        }
        /// <summary>
        /// A null triangle gives an empty string.
        /// </summary>
        public static string PowerTriangleToString(PowerTriangle pt)
        {
            return (pt != null) ? PowerToString(pt.VA, pt.W, pt.VAR) : "";
        }
    }
}
