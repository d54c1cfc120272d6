/*
 * Holds the inputs and outputs of one tolerance check: the caller sets the five input fields,
 * calls ComputePassOrFail, then reads the band and percent outputs it fills. Every field starts at
 * NaN, and each call clears the outputs first, so no result carries over from an earlier call.
 */
using System;

namespace NorvoRo.Loadbank
{
	public class MeasuredValueValidation
	{
		public double ExpectedRealValue = double.NaN;
		public double MeasuredValue = double.NaN;
		public double ErrorInRealUnits = double.NaN;
		public double AccuracyPercentAsDecimal = double.NaN;
		public double RangeValueForErrorCalc = double.NaN;

        public void ResetOutputValues()
        {
            PlusOrMinusValue = double.NaN;
            LowValue = double.NaN;
            HighValue = double.NaN;
            MeasuredPercentError = double.NaN;
            AllowedPercentError = double.NaN;
        }

        public double PlusOrMinusValue = double.NaN;
		public double LowValue = double.NaN;
		public double HighValue = double.NaN;
        public double MeasuredPercentError = double.NaN;
		public double AllowedPercentError = double.NaN;

		/// <summary>
		/// An infinite AccuracyPercentAsDecimal turns ErrorInRealUnits into a one-sided strict
		/// limit: negative infinity requires a value below it, positive infinity a value above it.
		/// Otherwise, for example, expected 100, range 100, accuracy 0.02 and unit error 1 give a
		/// band of 97 to 103, and a reading of 104 fails with 4 percent measured against 3 percent
		/// allowed. Any NaN input makes the comparisons false.
		/// </summary>
		public bool ComputePassOrFail()
		{
			bool bRet = false;
			MeasuredValueValidation oVal = this;
			if (oVal != null)
			{
				oVal.ResetOutputValues();

				if (double.IsNegativeInfinity(oVal.AccuracyPercentAsDecimal))
				{
					bRet = (oVal.MeasuredValue < oVal.ErrorInRealUnits);
					oVal.HighValue = oVal.ErrorInRealUnits;
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits;
				}
				else if (double.IsPositiveInfinity(oVal.AccuracyPercentAsDecimal))
				{
					bRet = (oVal.MeasuredValue > oVal.ErrorInRealUnits);
					oVal.LowValue = oVal.ErrorInRealUnits;
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits;
				}
				else 
				{
					oVal.PlusOrMinusValue = oVal.ErrorInRealUnits +  Math.Abs(oVal.RangeValueForErrorCalc * oVal.AccuracyPercentAsDecimal);
					oVal.LowValue = oVal.ExpectedRealValue - oVal.PlusOrMinusValue;
					oVal.HighValue = oVal.ExpectedRealValue + oVal.PlusOrMinusValue;

					oVal.MeasuredPercentError = Math.Abs(oVal.ExpectedRealValue - oVal.MeasuredValue) / Math.Abs(oVal.RangeValueForErrorCalc) * 100.0;
					oVal.AllowedPercentError = Math.Abs(oVal.PlusOrMinusValue) / Math.Abs(oVal.RangeValueForErrorCalc) * 100.0;

					bRet = oVal.MeasuredValue >= oVal.LowValue && oVal.MeasuredValue <= oVal.HighValue;
				}
			}
			return bRet;
		}
	}
}
