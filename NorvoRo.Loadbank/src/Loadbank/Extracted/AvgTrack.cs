/*
 * Keeps a running mean and sample count of added numbers without storing the numbers themselves.
 */
using System;

namespace NorvoRo.Loadbank.Extracted
{
    public class AvgTrack
    {
        private Double Count = 0;
        private Double _Avg = 0;

        public Double SampleSize { get { return Count; } }
        public Double Average { get { return this._Avg; } }

        public void Clear()
        {
            Count = 0;
            _Avg = 0;
        }

        public void AddNumberToAverage(Double newNum)
        {
            Double TmpCount = Count + 1;

            // Example: average 4 over 2 samples, add 10: (4*2+10)/3 = 6.
            _Avg = (this._Avg * Count + newNum) / TmpCount;
            Count = TmpCount;
        }
    }
}
