/*
 * Models a three-phase load as a power triangle: real power (W), reactive power (VAR) and apparent
 * power (VA), with line voltage, current and an equivalent resistance. The factories fill every
 * field from voltage, current and VAR, from voltage, W and VAR, or from a series resistor and
 * inductor. Add and Subtract combine W and VAR as vectors, then recompute VA, current and
 * resistance from them. DerateValues keeps the load's impedance fixed and changes the voltage, so
 * power scales with the square of the voltage ratio.
 */
using System;

namespace NorvoRo.Loadbank {
    public class PowerTriangle_old {
        public double SystemVolts = 0;
        public double SystemAmps = 0;
        double FrequencyHertz = 60;
        public double VA = 0;
        public double VAR = 0;
        public double W = 0;
        /// <summary>
        /// Angle in radians between VA and W. It is NaN whenever PF falls outside -1 to 1.
        /// </summary>
        public double Theta { get { return Math.Acos(PF); } }
        /// <summary>
        /// Computed on each read. When VA is zero this is NaN, or infinite if W is nonzero.
        /// </summary>
        public double PF { get { return W / (VA); } }
        /// <summary>
        /// Holds twice the per-phase impedance, which is 2·V²/VA from ComputeRes.
        /// </summary>
        public double Rcomputed = 0;
        public double KW { get { return W / 1000; } }
        public double KVA { get { return VA / 1000; } }
        public double KVAR { get { return VAR / 1000; } }
        public void UpdateRComputed() {
            Rcomputed = ComputeRes(SystemVolts,VA);
        }
        /// <summary>
        /// A shallow copy is enough, because every field is a double.
        /// </summary>
        public PowerTriangle_old Clone()
        {
            return (PowerTriangle_old)MemberwiseClone();
        }
        public PowerTriangle_old DerateValues(double newVoltage) {
            return DerateValues(this,newVoltage);
        }
        public static PowerTriangle_old From_V_I_VAR(double SystemV, double SystemI, double VAR,double Hz=60) {
            PowerTriangle_old retval = new PowerTriangle_old();
            retval.FrequencyHertz = Hz;
            SetValuesFrom_V_I_VAR(retval, SystemV, SystemI, VAR);
            return retval;
        }
        public static PowerTriangle_old From_V_W_VAR(double Volts, double W, double VAR, double Hz=60) {
            PowerTriangle_old retval = new PowerTriangle_old();
            retval.FrequencyHertz = Hz;
            SetValuesFrom_V_W_VAR(retval, Volts, W, VAR);
            return retval;
        }
        /// <summary>
        /// Example: R=3 Ω, XL=4 Ω, V=100 gives Z=5, i=20, W=1200, VAR=1600, VA=2000.
        /// </summary>
        public static PowerTriangle_old From_R_mH_V_Hz(double R_Ohms, double L_mH, double V_volts, double F_Hz) {
            PowerTriangle_old retval = new PowerTriangle_old();
            retval.SystemVolts = V_volts;
            retval.FrequencyHertz = F_Hz;
            double L_henries = L_mH / 1000;
            double R = R_Ohms;
            double XL = 2 * Math.PI * F_Hz * L_henries;
            double Z = Math.Sqrt(R * R + XL * XL);
            double i = V_volts / Z;//current
            double pf = R / Z;
            double theta = Math.Acos(pf);
            double W = V_volts * i * Math.Cos(theta);
            double VAR = V_volts * i * Math.Sin(theta);
            double VA = V_volts*i;

            // Twice Z, matching the doubling in ComputeRes.
            retval.Rcomputed = Z * 2; //this is the Y resistance
            // SystemAmps is i divided by √3, unlike the V_W_VAR path, which divides VA/V by √3.
            retval.SystemAmps = i / Math.Sqrt(3);
            retval.W = W;
            retval.VAR = VAR;
            retval.VA = VA;

            return retval;
        }

        public static PowerTriangle_old operator -(PowerTriangle_old LargerSum, PowerTriangle_old BitToRemove) {
            return Subtract(LargerSum, BitToRemove);
        }
        public static PowerTriangle_old operator +(PowerTriangle_old pv1, PowerTriangle_old pv2) {
            return Add(pv1, pv2);
        }

        public static PowerTriangle_old Add(PowerTriangle_old pv1, PowerTriangle_old pv2) {
            PowerTriangle_old retval = new PowerTriangle_old();
            // Exact double equality. If the voltages differ, the result stays all zeros.
            if (pv1.SystemVolts.Equals(pv2.SystemVolts)) {
                retval.SystemVolts = pv1.SystemVolts;
                retval.W = pv1.W + pv2.W;
                retval.VAR = pv1.VAR + pv2.VAR;
                // VA comes from the summed W and VAR, not from adding the two VA values. Here 3+4j
                // plus 0+0j gives 5.
                retval.VA = Math.Sqrt((retval.W * retval.W) + (retval.VAR * retval.VAR));
                retval.SystemAmps = retval.VA / retval.SystemVolts / Math.Sqrt(3);
                retval.Rcomputed = ComputeRes(retval.SystemVolts,retval.VA);
            }
            return retval;
        }
        public static PowerTriangle_old Subtract(PowerTriangle_old LargerSum, PowerTriangle_old BitToRemove) {
            PowerTriangle_old retval = new PowerTriangle_old();
            if (LargerSum.SystemVolts.Equals(BitToRemove.SystemVolts)) {
                retval.SystemVolts = LargerSum.SystemVolts;
                retval.W = LargerSum.W - BitToRemove.W;
                retval.VAR = LargerSum.VAR - BitToRemove.VAR;
                // The magnitude is never negative, even when W or VAR goes negative after
                // subtraction.
                retval.VA = Math.Sqrt((retval.W * retval.W) + (retval.VAR * retval.VAR));
                retval.SystemAmps = retval.VA / retval.SystemVolts / Math.Sqrt(3);
                retval.Rcomputed = ComputeRes(retval.SystemVolts,retval.VA);
            }
            return retval;
        }
        #region "Static Helper Methods"
        /// <summary>
        /// This reduces to 2·V²/VA. For example, V=480 and VA=48000 give Zphase=4.8 and Ry=9.6.
        /// </summary>
        static double ComputeRes(double Volts,double VA) {
            double PhaseVolts = Volts / Math.Sqrt(3);
            double PhasePower = VA / 3;
            double PhaseAmps = PhasePower / PhaseVolts;
            double Zphase = PhaseVolts / PhaseAmps;
            double Ry = Zphase * 2;
            return Ry;
        }
        /// <summary>
        /// If pv is null, the result has only SystemVolts set.
        /// </summary>
        public static PowerTriangle_old DerateValues(PowerTriangle_old pv, double newVoltage) {
            PowerTriangle_old r = new PowerTriangle_old();
            r.SystemVolts = newVoltage;
            if (pv != null) {
                if (newVoltage.Equals(pv.SystemVolts)) {
                    r = pv.Clone();
                } else {
                    // The old voltage and VA fix the resistance, and the new voltage is then
                    // applied to it.
                    double newR = ComputeRes(pv.SystemVolts,pv.VA);
                    r.Rcomputed = newR;
                    double newV = r.SystemVolts / Math.Sqrt(3);
                    // Halving newR gives back the phase impedance V²/VA. Example: 480 V to 240 V
                    // makes VA a quarter of its old value.
                    double newAmps = newV / (newR/2); //phase resistances
                    double newPower_1ph = newV * newAmps;
                    double newPower_3ph = newPower_1ph * 3;
                    r.VA = newPower_3ph;
                    r.SystemAmps = newAmps;
                    // W and VAR scale by the same ratio as VA, so the power factor is kept.
                    r.VAR = pv.VAR / pv.VA * r.VA;
                    r.W = Math.Cos(pv.Theta) * r.VA;
                }
            }
            return r;
        }

        private static void SetValuesFrom_V_I_VAR(PowerTriangle_old retval, double SystemV, double SystemI, double VAR) {
            if (retval != null) {
                retval.SystemVolts = SystemV;
                retval.SystemAmps = SystemI;
                retval.VAR = VAR;
                retval.VA = Math.Sqrt(3) * retval.SystemVolts * retval.SystemAmps;
                // Asin returns NaN when VAR exceeds VA, and W is NaN in that case.
                double theta = Math.Asin(retval.VAR / retval.VA);
                retval.W = retval.VA * Math.Cos(theta);
                retval.Rcomputed = ComputeRes(retval.SystemVolts, retval.VA);
            }
        }
        private static void SetValuesFrom_V_W_VAR(PowerTriangle_old retval, double SystemV, double W, double VAR) {
            if (retval != null) {
                retval.SystemVolts = SystemV;
                retval.W = W;
                retval.VAR = VAR;
                // Pythagorean VA. Zero volts makes SystemAmps infinite or NaN.
                retval.VA = Math.Sqrt(retval.W*retval.W + retval.VAR*retval.VAR);
                retval.SystemAmps = retval.VA / retval.SystemVolts / Math.Sqrt(3);
                retval.Rcomputed = ComputeRes(retval.SystemVolts, retval.VA);
            }
        }
        #endregion
    }
}
