using System;
using System.Linq;
using System.Windows.Forms;

// Primary 3 phase "math" for this application ... but the write-all-modules-yourself version. 
// No external reference but to .NET 
namespace NorvoRo.Loadbank
{
    public class PowerTriangle
    {
        #region Static Settings

        /// <summary>
        /// These static switches are shared by every instance, and changing them affects all
        /// triangles computed afterward.
        /// </summary>
        public static bool UseDCIfFreqIsZero = true ;
        public static bool RoundThemValues = true; 

        #endregion

        #region Main Properties

        /// <summary>
        /// This is assumed to be a 3-phase system. e.g. 120/240, 208v/69v, and 347v/600v , typically. But could  also be a 110v delta I suppose. 
        /// </summary>
        public double SystemVolts = 0;

        /// <summary>
        /// 60Hz - which is the US standard...  (And this implies 50Hz) 
        /// </summary>
        public double Frequency = 60.0;

        /// <summary>
        /// Resistance in Ohms
        /// </summary>
        public double R = 0;

        /// <summary>
        /// Inductance in Henry ... which can be computed from the numbers on the transformer's nameplate in conjunction with system Freq.
        /// </summary>
        public double L = 0;

        /// <summary>
        /// Real power in Watts
        /// </summary>
        public double W
        {
            get
            {
                return _W;
            }
        }

        /// <summary>
        /// Reactive power in VAR
        /// </summary>
        public double VAR
        {
            get
            {
                return _VAR;
            }
        }

        /// <summary>
        /// Apparent power in VA
        /// </summary>
        public double VA
        {
            get
            {
                return _VA;
            }
        }

        public double KW
        {
            get
            {
                return _W / 1000.0;
            }
        }

        public double KVA
        {
            get
            {
                return _VA / 1000.0;
            }
        }

        public double KVAR
        {
            get
            {
                return _VAR / 1000.0;
            }
        }

        public bool SeemsValid
        {
            get
            {
                // VA is rounded to whole units, so a load under half a VA reads as not valid.
                return VA > 0 && SystemVolts > 0 && Frequency > 0;
            }
        }

        /// <summary>
        /// R in effect on un leg of a fully balanced 3 phase "Y"
        /// </summary>
        /// <remarks>
        /// Same as R ... it was addressed independently is all. 
        /// </remarks>
        public double R_In_WYE
        {
            get
            {
                return R;
            }
        }

        /// <summary>
        /// R in effect on each leg of a fully balanced 3 phase "Delta"
        /// </summary>
        public double R_In_Delta
        {
            get
            {
                double VAPresumed = ((3 * SystemVolts * SystemVolts) / W) ;
                // Three R² terms divided by R give 3R, so 10 Ω in Y reads as 30 Ω per delta leg.
                double sum = (R_In_WYE * R_In_WYE) + (R_In_WYE * R_In_WYE) + (R_In_WYE * R_In_WYE);
                return sum / R_In_WYE;
            }
        }

        /// <summary>
        /// Resistance to place "across" A-B as if it  was a single-phase system to get the same A,B,C
        /// </summary>
        /// <remarks>Useful for attained A-B resistance for visualizing 1-phase stuff in a 3-phase world</remarks>
        public double R_One_Line_Parallel
        {
            get
            {
                // The delta leg resistance is divided by √3, so 30 Ω gives about 17.3 Ω.
                return R_In_Delta / Math.Pow(3.0, 0.5);
            }
        }

        /// <summary>
        /// Reactance inferred from Frequency and Inductance
        /// </summary>
        public double xL
        {
            get
            {
                // For example 60 Hz and 0.01 H give about 3.77 Ω.
                return 2 * Math.PI * Frequency * L; 
            }
        }
        /// <summary>
        /// Impedance from resistance and reactance (at frequency)
        /// </summary>
        public double ImpedanceZ
        {
            get
            {
                double A = xL; 
                return Math.Sqrt((R * R) + (A * A));
            }
        }
        /// <summary>
        /// What the working leg current would be at this frequency and resistance on SystemVolts
        /// </summary>
        private double _LegAmps = 0;

        public double SystemAmps {
            get {
                // Leg amps are divided by √3 for AC. At exactly zero frequency, with the DC switch
                // on, leg amps are returned unchanged.
                double SA = _LegAmps / Math.Sqrt(3);
                if (SeemsLikeDC && UseDCIfFreqIsZero)
                {
                    SA = SinglePhaseLegAmpsOn3P;
                }

                return SA; 
            }
        }

        /// <summary>
        /// Single-phase Leg Amps if the Power Triangle is expressed in 3-phase terms... 
        /// </summary>
        public double SinglePhaseLegAmpsOn3P
        {
            get
            {
                return _LegAmps;
            }
        }

        public bool SeemsLikeDC
        {
            get
            {
                // Exact equality is used, so only a frequency of exactly 0.0 counts as DC.
                return Frequency.Equals(0.0);
            }
        }

        public double WhatIfIWereSinglePhase(double VoltsAB)
        {
            // The single-phase resistance is 2R, so watts are V²/(2R). For example 240 V across
            // R=10 gives 12 A and 2880 W.
            double TheseAmps = VoltsAB / RForPP;

            return VoltsAB * TheseAmps;

        }
        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user knows that they have both P and S and are loading ONE of the phases
        /// 
        /// Then this value (as long as W is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double SinglePhaseForKW
        {
            get
            {
                // A single loaded phase takes half of the three-phase figure. The KVAR, KVA and
                // amps versions below follow the same rule.
                return KW  / 2.0;   
            }
        }
        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user knows that they have both P and S and are loading ONE of the phases
        /// 
        /// Then this value (as long as VAR is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double SinglePhaseForKVAR
        {
            get
            {
                return KVAR / 2.0;
            }
        }

        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user knows that they have both P and S and are loading ONE of the phases
        /// 
        /// Then this value (as long as VA is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double SinglePhaseForKVA
        {
            get
            {
                return KVA / 2.0;
            }
        }

        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user knows that they have both P and S and are loading ONE of the phases
        /// 
        /// Then this value (as long as A is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double SinglePhaseForAmps
        {
            get
            {
                return SinglePhaseLegAmpsOn3P / 2.0;
            }
        }

        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user has both P and S and are loading TWO of the phases
        /// 
        /// Then this value (as long as W is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double ShortedSinglePhaseForKW
        {
            get
            {
                // Two loaded phases take two thirds of the three-phase figure. The KVAR, KVA and
                // amps versions below follow the same rule.
                return KW * (2.0/3.0) ;
            }
        }
        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user has both P and S and are loading TWO of the phases
        /// 
        /// Then this value (as long as VAR is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double ShortedSinglePhaseForKVAR
        {
            get
            {
                return KVAR * (2.0 / 3.0);
            }
        }

        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user has both P and S and are loading TWO of the phases
        /// 
        /// Then this value (as long as VA is non-zero) is what  the Single-Phase balance should be. 
        /// </summary>
        public double ShortedSinglePhaseForKVA
        {
            get
            {
                return KVA * (2.0 / 3.0);
            }
        }

        /// <summary>
        /// When the system is expressed in 3 phase terms only... and the user has both P and S and are loading TWO of the phases
        ///  
        /// Then this value (as long as A > 0) is what  the Single-Phase balance should be. 
        /// </summary>
        public double ShortedSinglePhaseForAmps
        {
            get
            {
                return SinglePhaseLegAmpsOn3P * (2.0 / 3.0);
            }
        }

        /// <summary>
        /// The single phase or L1-L2 R 
        /// </summary>
        public double RForPP
        {
            get
            {
                return R * 2.0; 
            }
        }
        #endregion   

        public PowerTriangle(double R_Ohms, double L_Henry, double PP_Volts, double Frequency_Hz)
        {
            SystemVolts = PP_Volts;
            Frequency = Frequency_Hz;
            // NaN resistance or inductance becomes 0, so a NaN input ends up with no computed
            // power.
            R = (double.IsNaN(R_Ohms) ? 0 : R_Ohms);
            L = (double.IsNaN(L_Henry) ? 0 : L_Henry);
            ComputeIt();
        }

        private double _W = 0;
        private double _VAR = 0;
        private double _VA = 0;

        /// <summary>
        /// Based on current state of R and L
        /// </summary>
        private void ComputeIt()
        {
            // With both R and L at zero, |Z| would be zero and V/Z would divide by zero. Returning
            // early keeps W, VAR, VA and leg amps at 0 instead.
            if (R.Equals(0.0) && L.Equals(0.0))
            {
                // do nothing because these have already been zero'd... 
                return; 
            }

            double Z = ImpedanceZ;
            // The phase angle comes from R over the full impedance, so W and VAR always split VA
            // along the same angle as R and xL. With L zero, theta is 0 and all of VA is W.
            double cosTheta = R / Z ;
            double theta = Math.Acos(cosTheta);

            // Current is SystemVolts over |Z|, so VA works out to V²/|Z|. For example R=10, L=0
            // and 208 V give 20.8 A and 4326.4 VA, which rounds to 4326.
            _LegAmps = SystemVolts / Z; 

            _VA = SystemVolts * _LegAmps;
            _W = _VA * Math.Cos(theta);
            _VAR = _VA * Math.Sin(theta);

            // Rounding runs only after W and VAR are taken from the unrounded VA, so the three
            // rounded values need not satisfy W²+VAR²=VA² exactly.
            if (RoundThemValues)
            {
                _VA = Math.Round(_VA);
                _W = Math.Round(_W);
                _VAR = Math.Round(_VAR);

            }
        }

        public double Theta
        {
            get {
                // The result is in radians.
                return Math.Acos(PF);
            }
        }
        public double PF
        {
            get {
                // When VA is zero this is 0/0, so both PF and Theta come out NaN.
                return _W / _VA; } 
        }

        public void CloneInto(PowerTriangle pt)
        {
            if (pt != null)
            {
                pt.R = R;
                pt.L = L;
                pt.SystemVolts = SystemVolts;
                pt.Frequency = Frequency;
                pt._W = 0;
                pt._VAR = 0;
                pt._VA = 0;
                pt._LegAmps = 0;
                // Power values are recomputed from the copied R, L, voltage and frequency rather
                // than copied, so they match what the constructor would produce.
                pt.ComputeIt(); 
            }
        }

        public PowerTriangle Clone()
        {
            return new PowerTriangle(this.R, this.L, this.SystemVolts, this.Frequency);
        }

        /// <summary>
        /// Compute new KW/KVAR/R/L for this triangle as if operating at another voltage (and optionally frequency). 
        /// </summary>
        public PowerTriangle DerateValues(double newVoltage, double newFreq = double.NaN)
        {
            return DerateValues(this, newVoltage, newFreq);
        }

        #region Operator Overloads
        public static PowerTriangle operator +(PowerTriangle pv1, PowerTriangle pv2)
        {
            return Add(pv1, pv2); 
        }

        public static PowerTriangle operator -(PowerTriangle LargerSum, PowerTriangle BitToRemove)
        {
            return Subtract(LargerSum, BitToRemove); 
        }

        #endregion

        #region Static Methods

        public static PowerTriangle CreateFakeTriangleFromNaNVolts(double W, double VAR)
        {

            // NaN volts and frequency with R and L at zero make the constructor skip computation.
            // The power fields are then set directly below, and SeemsValid is false because NaN >
            // 0 is false.
            PowerTriangle ptx = new PowerTriangle(0, 0, double.NaN, double.NaN); 
            ptx._W = W;
            ptx._VAR = VAR;
            // VA is the vector magnitude of W and VAR.
            ptx._VA = Math.Sqrt((W * W) + (VAR * VAR));

            return ptx;
        }

        public bool hasW
        {
            get
            {
                // The one-watt threshold matches values rounded to whole watts.
                return W >= 1; 
            }
        }

        public bool hasVAR
        {
            get
            {
                return VAR >= 1; 
            }
        }

        public static PowerTriangle Add(PowerTriangle pv1, PowerTriangle pv2)
        {
            PowerTriangle Answer = new PowerTriangle(0, 0, 0, 0);
            // Triangles with different voltage or frequency are not combined, and the result stays
            // the all-zero triangle.
            if (pv1.SystemVolts.Equals(pv2.SystemVolts) &&  pv1.Frequency.Equals(pv2.Frequency))
            {
                // pt.SystemVolts == pv.SystemVolts the only question after this computation method is what we should use for Frequency

                bool RealNumberVersion = true;

                if (RealNumberVersion)
                {
                    // Loads add by summing W and VAR and then deriving R and L back from that sum.
                    Answer = CreateFromWAndVAR(pv1.SystemVolts, pv1.Frequency, pv1.W + pv2.W, pv1.VAR + pv2.VAR); 
                }
                else
                {
                    // assuming we have a 3-phase load with both phases on the same Kindof reactant .... 

                    // when you parallel two resistors, the result is  1 / ( 1/R1 +  1/R2  )  <--- i didn't make up this math... 

                    double R = 1 / (  (1 / pv1.R) + (1 / pv2.R) );
                    double L = 1 / (  (1 / pv1.L) + (1 / pv2.L) );

                    if (pv1.R.Equals(0.0))
                    {
                        R = pv2.R;
                    }
                    else if  (pv2.R.Equals(0.0))
                    {
                        R = pv1.R; 
                    }

                    if (pv1.L.Equals(0.0))
                    {
                        L = pv2.L;
                    }
                    else if (pv2.L.Equals(0.0))
                    {
                        L = pv1.L; 
                    }

                    Answer = new PowerTriangle( R, L, pv1.SystemVolts, pv1.Frequency); 

                }
            }
            return Answer;      
        }
        public static PowerTriangle Subtract(PowerTriangle LargerSum, PowerTriangle BitToRemove)
        {
            PowerTriangle Answer = new PowerTriangle(0, 0, 0, 0);

            // The same voltage and frequency rule as Add applies here. Mismatched inputs return
            // the zero triangle.
            if (LargerSum.SystemVolts.Equals(BitToRemove.SystemVolts) && LargerSum.Frequency.Equals(BitToRemove.Frequency))
            {
                // pt.SystemVolts == pv.SystemVolts the only question after this computation method is what we should use for Frequency
                bool RealNumberVersion = true;

                if (RealNumberVersion)
                {
                    // If the removed part is larger, the negative W or VAR is clamped to zero by
                    // CreateFromWAndVAR.
                    Answer = CreateFromWAndVAR(LargerSum.SystemVolts, LargerSum.Frequency, LargerSum.W - BitToRemove.W, LargerSum.VAR - BitToRemove.VAR);
                }
                else
                {

                    // when you parallel two resistors, the result is  1 / ( 1/R1 +  1/R2  ) -- and you can also reverse this. 
                    // but can't do that with the step-up ratio

                    double R = 1 / ((1 / LargerSum.R) - (1 / BitToRemove.R));
                    double L = 1 / ((1 / LargerSum.L) - (1 / BitToRemove.L));

                    if (LargerSum.R.Equals(0.0))
                    {
                        R = BitToRemove.R;
                    }
                    else if (BitToRemove.R.Equals(0.0))
                    {
                        R = LargerSum.R;
                    }

                    if (LargerSum.L.Equals(0.0))
                    {
                        L = BitToRemove.L;
                    }
                    else if (BitToRemove.L.Equals(0.0))
                    {
                        L = LargerSum.L;
                    }

                    Answer = new PowerTriangle(R, L, LargerSum.SystemVolts, LargerSum.Frequency);

                }
            }
            return Answer;
        }
        /// <summary>
        /// Given current PowerVector/PowerTriangle, compute new KW/KVAR/R/L as if operating at a lower voltage. 
        /// </summary>
        /// <param name="pv"></param>
        /// <param name="newVoltage"></param>
        /// <param name="newFreq">If Double.NaN, is current ,otherwise, this value is used instead</param>
        public static PowerTriangle DerateValues(PowerTriangle pv, double newVoltage, double newFreq)
        {
            PowerTriangle Answer = new PowerTriangle(0, 0, 0, 0);
            if (pv != null)
            {
                double ActualFrequency = pv.Frequency;
                // NaN means keep the existing frequency, and any other value replaces it.
                if (! double.IsNaN(newFreq))
                {
                    ActualFrequency = newFreq;
                }
                
                Answer = new PowerTriangle(pv.R, pv.L, newVoltage, ActualFrequency); 

                // Real power scales with the square of the voltage ratio. Going from 480 V to 240
                // V multiplies W by 0.25.
                double NewW = pv.W * Math.Pow(newVoltage / pv.SystemVolts,2);
                // VAR takes the same voltage-squared factor and is also scaled by old frequency
                // over new frequency.
                double NewVAR =  pv.VAR * Math.Pow(newVoltage / pv.SystemVolts, 2) * (pv.Frequency / ActualFrequency) ;

                // The result is rebuilt from the scaled W and VAR at the new voltage and
                // frequency.
                Answer = PowerTriangle.CreateFromWAndVAR(newVoltage, ActualFrequency, NewW, NewVAR);

            }

            return Answer; 
        }

        /// <summary>
        /// The frequency is technically now "wrong" because we may have changed drastically as needed to meet a desired W/VAR combo. (And thus is likely no longer just in sync with first creation-params) 
        /// </summary>
        public static PowerTriangle CreateFromWAndVAR(double Volts, double Freq, double W, double VAR)
        {
            // This is 2πf (angular frequency), so L below is reactance divided by 2πf.
            double radiansPerSecond = 2 * Math.PI * Freq;
            // Negative W or VAR is treated as zero here. A subtraction that overshoots therefore
            // yields a zero component rather than a negative R or L.
            double VAR_squared = (VAR > 0) ? Math.Pow(VAR, 2) : 0;
            double W_squared = (W > 0) ? Math.Pow(W, 2) : 0;


            double ApparentPower = Math.Sqrt(W_squared + VAR_squared );
            // S/V gives current. S/I² then equals V²/S, which is the impedance magnitude. For
            // example 208 V and 4326 W with no VAR give 20.8 A and 10 Ω.
            double Amps = (ApparentPower / Volts);
            double Zmagnitude = ApparentPower / Math.Pow(Amps, 2);

            double Theta = 1;
            // Both positive gives atan(VAR/W). Only VAR gives π/2, which is pure inductance. Only
            // W gives 0, which is pure resistance.
            if (VAR > 0 && W > 0)
            {

                Theta = Math.Atan(VAR / W);

            }
            else if (VAR > 0)
            {
                Theta = Math.Asin(1);
            }
            else if (W > 0)
            {
                Theta = Math.Acos(1);
            }

            // |Z|·sinθ is the reactance and |Z|·cosθ is the resistance.
            double XL = Zmagnitude * Math.Sin(Theta);
            double R = Zmagnitude * Math.Cos(Theta);

            double newL = XL / radiansPerSecond;


            return new PowerTriangle(R, newL, Volts, Freq);
        }

        /// <summary>
        /// For a fully balanced 3-phase system...given the Delta leg resistance... return the average wire-pair between line and neutral
        /// </summary>
        /// <param name="RDeltaLeg"></param>
        public static PowerTriangle CreateFromDeltaR(double Volts, double Freq, double RDeltaLeg)
        {
            double Resistance = RDeltaLeg;
            double DoubleResistance = RDeltaLeg + RDeltaLeg;

            // RDeltaLeg in parallel with 2·RDeltaLeg gives 2/3 of RDeltaLeg, and halving that
            // leaves a third. For example 30 Ω becomes 20 Ω, then 10 Ω. This is the inverse of
            // R_In_Delta.
            double RParallel_per_faux_phase = (Resistance * DoubleResistance) / (Resistance + DoubleResistance);

            double Rper = RParallel_per_faux_phase / 2.0;   // This is the R we knew and loved back in Wye.

            double L = 0; 

            return new PowerTriangle(Rper, L, Volts, Freq);   // Note this is really an invented "YES" reference triangle.
        }

        #endregion
    }
}
