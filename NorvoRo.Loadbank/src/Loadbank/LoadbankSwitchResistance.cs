/*
 * Holds the expected and measured electrical values for one load bank switch step and judges
 * whether the readings are within tolerance. The factory methods build arrays of steps from a bit
 * pattern, pairing the n-th expected PowerTriangle with bit 2^(n+4) of SoftIOBitMask, and can add
 * a combined step. Once the caller has filled MeasuredAB, MeasuredBC, MeasuredCA and
 * ptMeasuredTotal, the Passed properties check results through CheckTest, which delegates to
 * MeasuredValueValidation. Each leg's resistance is checked against the average of the three legs,
 * and total watts are checked against ptExpected. ToResultsString then writes these outcomes as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NorvoRo.Loadbank
{
	public class LoadbankSwitchResistance
	{
		/// <summary>
		/// Zero marks the no-load relax step; the factories otherwise set a single switch bit, or
		/// the sum of all walked bits for a combined step.
		/// </summary>
		public SoftIOBitMask WhichSwitch = 0;
		public PowerTriangle ptExpected = null;
		public bool is240 = false;

		public bool isNoLoadRelaxStep
		{
			get {
				return WhichSwitch == 0;
			}
		}


		/// <summary>
		/// With both resistance tolerances left at zero, a leg passes only when its reading equals
		/// the three-leg average exactly, because the band is then zero wide and inclusive.
		/// </summary>
		public double Allowed_Resistance_ErrorPerDec = 0;
		public double Allowed_Resistance_Unit_Error = 0;

		/// <summary>
		/// A default of 0.05 is a 5 percent band: for an expected 2000 W with no unit error,
		/// readings from 1900 to 2100 W pass.
		/// </summary>
		public double Allowed_Watt_ErrorPercentDecimal = 0.05;
		public double Allowed_Watt_Unit_Error = 0;

		/// <summary>
		/// Example: legs of 10, 11 and 12 ohms average to 11.
		/// </summary>
		private double MeasuredResistanceAvg {
			get {
				return (MeasuredAB.RForPP + MeasuredBC.RForPP + MeasuredCA.RForPP) / 3.0;
			}
		}

		/// <summary>
		/// Returns the absolute difference relative to Expected, in percent. With Expected 10, both
		/// Measured 11 and Measured 9 give 10, and equal values give 0. With Expected zero the
		/// division yields infinity or NaN.
		/// </summary>
		private static double GetMeasuredErrorPercent(double Expected, double Measured)
		{
			double fPctErr = 0;

			if (Measured > Expected)
			{
				fPctErr = (Measured / Expected - 1);
			}
			else if (Measured < Expected)
			{
				fPctErr = (1 - Measured / Expected);
			}

			return fPctErr * 100.0;
		}

		/// <summary>
		/// These percents are measured against ptExpected, but PassedAB compares against the
		/// measured average, so the failure text in ToResultsString shows a percent taken from a
		/// different reference than the one the pass test used.
		/// </summary>
		public double MeasuredErrorPercentAB
		{
			get
			{
				return Math.Round(GetMeasuredErrorPercent(ptExpected.RForPP , MeasuredAB.RForPP ), 2);
			}
		}

		public double MeasuredErrorPercentBC
		{
			get
			{
				return Math.Round(GetMeasuredErrorPercent(ptExpected.RForPP, MeasuredBC.RForPP ), 2);
			}
		}

		public double MeasuredErrorPercentCA
		{
			get
			{
				return Math.Round(GetMeasuredErrorPercent(ptExpected.RForPP, MeasuredCA.RForPP ), 2);
			}
		}

		public double MeasuredErrorPercent_W
		{
			get
			{				
				return Math.Round(GetMeasuredErrorPercent(ptExpected.W, ptMeasuredTotal.W ), 2);
			}
		}


		/// <summary>
		/// Each leg is judged against the average of the three measured legs, not against
		/// ptExpected, so this tests how balanced the legs are.
		/// </summary>
		public bool PassedAB => CheckTest(MeasuredResistanceAvg, MeasuredAB.RForPP, Allowed_Resistance_ErrorPerDec, Allowed_Resistance_Unit_Error);
		public bool PassedBC => CheckTest(MeasuredResistanceAvg, MeasuredBC.RForPP, Allowed_Resistance_ErrorPerDec, Allowed_Resistance_Unit_Error);
		public bool PassedCA => CheckTest(MeasuredResistanceAvg, MeasuredCA.RForPP, Allowed_Resistance_ErrorPerDec, Allowed_Resistance_Unit_Error);

		/// <summary>
		/// Example: an expected 1000 W, a measured 1040 W and the default 5 percent give a band of
		/// 950 to 1050, so the step passes.
		/// </summary>
		public bool Passed_W => CheckTest(ptExpected.W, ptMeasuredTotal.W, Allowed_Watt_ErrorPercentDecimal,  Allowed_Watt_Unit_Error);


		public LoadbankPayloadData lpdOptionalFeedback = null;

		/// <summary>
		/// These start as zero-valued triangles rather than null, so the properties have objects to
		/// read before any readings are stored.
		/// </summary>
		public PowerTriangle MeasuredAB = new PowerTriangle(0,0,0,0);
		public PowerTriangle MeasuredBC = new PowerTriangle(0, 0, 0, 0);
		public PowerTriangle MeasuredCA = new PowerTriangle(0, 0, 0, 0);

		public PowerTriangle ptMeasuredTotal = new PowerTriangle(0, 0, 0, 0);

		public LoadbankSwitchResistance()
		{
			
		}		
	
		public LoadbankSwitchResistance(SoftIOBitMask WhichSwitch, PowerTriangle pt, bool is240 = false)
		{
			this.WhichSwitch = WhichSwitch;
			this.is240 = is240;
			ptExpected = pt;
		}

		/// <summary>
		/// Supplies a zero triangle when none is given, so the expected-value properties have an
		/// object to read; mask 0 makes isNoLoadRelaxStep true.
		/// </summary>
		public static LoadbankSwitchResistance CreateNoLoadRelaxStep( PowerTriangle pt = null)
		{
			if ( pt == null )
			{
				pt = new PowerTriangle(0,0,0,0);
			}

			return new LoadbankSwitchResistance(0, pt, false);
		}

		/// <summary>
		/// The result comes from the validation object, which widens the percent band by the unit
		/// error; the plain percent comparison below also passes a reading.
		/// </summary>
		public static bool CheckTest(double ExpectedValue, double ReadValue, double Allowed_ErrorPerDec, double Allowed_UnitError)
		{
			bool bSuccess = false;
			MeasuredValueValidation oVal = new MeasuredValueValidation(); 
			oVal.ExpectedRealValue = ExpectedValue;
			oVal.MeasuredValue = ReadValue;
			oVal.ErrorInRealUnits = Allowed_UnitError;
			oVal.AccuracyPercentAsDecimal = Allowed_ErrorPerDec;
			// The percent band is taken from the expected value itself. Example: expected 100,
			// read 104, 0.05 and a unit error of 2 give ±7, so 93 to 107 passes.
			oVal.RangeValueForErrorCalc = ExpectedValue;
			bool bValidationPassed = oVal.ComputePassOrFail();

			// A zero expected value allows no percent error; only the unit error can widen it.
			double dAllowedError = (ExpectedValue * Allowed_ErrorPerDec );
			double dActualError = ReadValue - ExpectedValue;
			bSuccess = bValidationPassed || Math.Abs(dActualError) <= Math.Abs(dAllowedError);

			return bSuccess;
		}

		/// <summary>
		/// Applies the same band logic as ComputePassOrFail to the object passed in; a null
		/// argument returns false and changes nothing.
		/// </summary>
		public static bool __PassOrFail( MeasuredValueValidation oVal)
		{
			bool bRet = false;
			if (oVal != null)
			{
				oVal.ResetOutputValues();
				
				if ( double.IsNegativeInfinity(oVal.AccuracyPercentAsDecimal))
				{
					bRet = (oVal.MeasuredValue < oVal.ErrorInRealUnits);
					oVal.HighValue = oVal.ErrorInRealUnits;
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits;
				}
				else if ( double.IsPositiveInfinity(oVal.AccuracyPercentAsDecimal))
				{
					bRet = (oVal.MeasuredValue > oVal.ErrorInRealUnits);
					oVal.LowValue = oVal.ErrorInRealUnits;
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits;
				}
				else
				{
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits + Math.Abs(oVal.RangeValueForErrorCalc * oVal.AccuracyPercentAsDecimal);
					oVal.LowValue = oVal.ExpectedRealValue - oVal.PlusOrMinusValue;
					oVal.HighValue = oVal.ExpectedRealValue + oVal.PlusOrMinusValue;

					oVal.MeasuredPercentError = Math.Abs(oVal.ExpectedRealValue - oVal.MeasuredValue) / Math.Abs(oVal.RangeValueForErrorCalc) * 100.0;
					oVal.AllowedPercentError = Math.Abs(oVal.PlusOrMinusValue) / Math.Abs(oVal.RangeValueForErrorCalc) * 100.0;

					bRet = oVal.MeasuredValue >= oVal.LowValue && oVal.MeasuredValue <= oVal.HighValue;
				}
			}
			return bRet;
		}
		
		/// <summary>
		/// Writes four lines into the given builder (three legs, then watts) and returns that same
		/// builder so calls can chain. Each leg line shows the reading followed by the three-leg
		/// average.
		/// </summary>
		public StringBuilder ToResultsString(StringBuilder sb, double ErrorRes, double ErrorWatt)
		{
			StringBuilder oRes = sb;
			oRes.AppendFormat("   [A-B] => {0:0.00#} ~= {1:0.00#} => {2}", MeasuredAB.RForPP, this.MeasuredResistanceAvg, PassedAB ? "Pass" : "*** Fail (" + this.MeasuredErrorPercentAB.ToString() + "%)").AppendLine();
			oRes.AppendFormat("   [B-C] => {0:0.00#} ~= {1:0.00#} => {2}", MeasuredBC.RForPP, this.MeasuredResistanceAvg, PassedBC ? "Pass" : "*** Fail (" + this.MeasuredErrorPercentBC.ToString() + "%)").AppendLine();
			oRes.AppendFormat("   [C-A] => {0:0.00#} ~= {1:0.00#} => {2}", MeasuredCA.RForPP, this.MeasuredResistanceAvg, PassedCA ? "Pass" : "*** Fail (" + this.MeasuredErrorPercentCA.ToString() + "%)").AppendLine();

			oRes.AppendFormat("   [Watt] => {0} ~= {1} => {2}", UNITS.DoubleToSIUnit( this.ptMeasuredTotal.W, 0, "W", DecimalDigits:2, SpaceBetweenValueAndUnit:true), UNITS.DoubleToSIUnit(this.ptExpected.W, 0, "W", DecimalDigits: 2, SpaceBetweenValueAndUnit: true), Passed_W ? "Pass" : "*** Fail (" + this.MeasuredErrorPercent_W.ToString() + "%)").AppendLine();
			
			return oRes;
		}


		/// <summary>
		/// Walks ptVals in order and stops at the first power of two that is not a defined
		/// SoftIOBitMask member. Only bits set in PatternIO produce a step, but nApplied collects
		/// every walked bit. Example: with three values, bits 16, 32 and 64 defined, and PatternIO
		/// 0x50, steps are made for 16 and 64, and a combined step with mask 112 takes ptTheAllVal.
		/// </summary>
		public static LoadbankSwitchResistance[] CreateSwitchSet(uint PatternIO, PowerTriangle[] ptVals, PowerTriangle ptTheAllVal = null)
		{
			List<LoadbankSwitchResistance> oRet = new List<LoadbankSwitchResistance>();

			int nBitMaskShift = 4;
			uint nApplied = 0;
			Type oTypeOfSoftIOMask = typeof(SoftIOBitMask);

			double volts = 0;
			double hz = 0;

			if (ptVals != null && ptVals.Length > 0)
			{
				volts = ptVals[0].SystemVolts;
				hz = ptVals[0].Frequency;
			}

			PowerTriangle ptAccumulate = new PowerTriangle(0, 0, volts, hz);
			ptAccumulate.SystemVolts = ptVals.Length > 0 ? ptVals[0].SystemVolts : 0 ;

			foreach (PowerTriangle pv in ptVals)
			{
				SoftIOBitMask bmToExamine = (SoftIOBitMask)((uint)Math.Pow(2, nBitMaskShift));
				bool bContinue = Enum.IsDefined(oTypeOfSoftIOMask, bmToExamine);

				if (!bContinue)
				{
					break;
				}

				nApplied += (uint)bmToExamine;
				ptAccumulate += pv;

				if (PatternIO.IsSet(bmToExamine))
				{
					oRet.Add(new LoadbankSwitchResistance(bmToExamine, pv, false));
				}
				++nBitMaskShift;
			}


			if (ptTheAllVal != null)
			{
				oRet.Add(new LoadbankSwitchResistance((SoftIOBitMask)nApplied, ptTheAllVal, false));
			}
			
			return oRet.ToArray();
		}

		/// <summary>
		/// Works like the other overload but passes is240 to each step, and builds the combined
		/// step's expected value by summing every walked value instead of taking it from the
		/// caller.
		/// </summary>
		public static LoadbankSwitchResistance[] CreateSwitchSet(bool is240, uint PatternIO, PowerTriangle[] pvals, bool IncludeSum = false)
		{
			List<LoadbankSwitchResistance> oRet = new List<LoadbankSwitchResistance>();

			int nBitMaskShift = 4;
			uint nApplied = 0;
			Type oTypeOfSoftIOMask = typeof(SoftIOBitMask);
			PowerTriangle ptAccumulate = null;

			foreach (PowerTriangle v in pvals)
			{
				SoftIOBitMask bmToExamine = (SoftIOBitMask)((uint)Math.Pow(2, nBitMaskShift));
				bool bContinue = Enum.IsDefined(oTypeOfSoftIOMask, bmToExamine);

				if (!bContinue)
				{
					break;
				}

				nApplied += (uint)bmToExamine;

				if (ptAccumulate == null)
				{
					// The first value seeds the running sum through Clone; later values are added
					// to it.
					ptAccumulate = v.Clone();
				}
				else
				{
					ptAccumulate += v;
				}
				if (PatternIO.IsSet(bmToExamine))
				{
					oRet.Add(new LoadbankSwitchResistance(bmToExamine, v, is240));
				}
				++nBitMaskShift;
			}

			if (IncludeSum)
			{
				// With an empty pvals, nApplied stays 0 and ptAccumulate stays null, so the sum
				// step gets mask 0 and a null expected value.
				oRet.Add(new LoadbankSwitchResistance((SoftIOBitMask)nApplied, ptAccumulate, is240));
			}
			return oRet.ToArray();
		}
	}
}
