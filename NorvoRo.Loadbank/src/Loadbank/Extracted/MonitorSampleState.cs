/*
 * Monitor sampling states stored as a short, where Invalid is -1 and Halted through TimeSync count
 * up from 0.
 */
namespace NorvoRo.Loadbank.Extracted
{
	public enum MonitorSampleState : short
	{
		Invalid = -1, Halted, Logging, LogsFull, TimeSync
	}
}
