using System;

namespace NorvoRo.Loadbank
{
    /// <summary>
    /// Type of input accepted on an analog input channel.
    /// </summary>
    public enum InputType : byte
    {
        /// <summary>
        /// Each member's number is explicit. Keep it when reordering or adding members, because
        /// declaration order does not set the values.
        /// </summary>
        Analog_4_50mV = 17,
        Analog_4_20mA = 16,
        Analog_0_20mA = 15,
        Analog_0_10V = 14,
        Analog_0_5V = 13,
        /// <summary>
        /// Resistance temperature detector
        /// </summary>
        Platinum_RTD_PT100 = 12,
        /// <summary>
        /// Resistance temperature detector
        /// </summary>
        Platinum_RTD_JPT100 = 11,
        Thermocouple_TXK = 10,
        Thermocouple_U = 9,
        Thermocouple_L = 8,
        Thermocouple_B = 7,
        Thermocouple_S = 6,
        Thermocouple_R = 5,
        Thermocouple_N = 4,
        Thermocouple_E = 3,
        Thermocouple_T = 2,
        Thermocouple_J = 1,
        /// <summary>
        /// Because this member is zero, it is the value of any InputType that was never set.
        /// </summary>
        Thermocouple_K = 0,
    }
}
