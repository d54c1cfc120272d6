/*
 * Swell capture state as an enum with an Invalid value of -1, plus a struct that pairs an int
 * State (0 stopped, 1 running) with an elapsed time.
 */
namespace NorvoRo.Loadbank.Extracted
{
	public enum SwellStates : int
	{
		Invalid = -1,
		Stop = 0,
		Capture = 1,
	}
	public struct SwellStateType
	{
		public const int	State_Stopped = 0, State_Running = 1;
		public int State, ElapsedTime;
	}
}
