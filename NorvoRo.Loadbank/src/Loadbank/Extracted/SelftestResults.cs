/*
 * Result codes, a waveform result record and snapshot modes; in ResultStatus, 0 is success, 1
 * marks a finished erase block, and the negative values mark failure or special cases.
 */
namespace NorvoRo.Loadbank.Extracted
{
	public enum ResultStatus : int
	{
		//Here the ResultsStatus maintains consistencyt wih the old ValResults struct

		CALL_IS_ASYNC = -100,
		/// <summary>
		/// Negative values carry gaps, such as -12 and -3 to -9, which have no name and print as
		/// numbers.
		/// </summary>
		CALL_IS_NO_BYTES_READ = -13,
		CALL_IS_WRONG_RESPONSE = -11,
		CALL_IS_DEFAULT = -10,
		CALL_IS_MAXRECORD = -2,
		CALL_IS_FAIL = -1,
		CALL_IS_OK = 0,
		CALL_IS_ERASEBLOCK_DONE = 1,
	}
	public struct WaveformResultType
	{
		/// <summary>
		/// Three unsigned 32-bit fields with no packing attribute, laid out in declaration order.
		/// </summary>
		public uint Retstat, EventID, TimeStamp;
	}
	public enum SnapshotMode : int
	{
		TakeSnapshotNoEvent = 0,
		TakeSnapshotWithEvent = 1,
		NoSnapshotWithEvent = 2
	}
}
