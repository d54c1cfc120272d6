/*
 * Plain struct pairing a year with a week number; both are 0 by default.
 */
using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Loadbank
{
	public struct YearWeekNumPair
	{
		public int Year;
		public int WeekNumber;
	}
}
