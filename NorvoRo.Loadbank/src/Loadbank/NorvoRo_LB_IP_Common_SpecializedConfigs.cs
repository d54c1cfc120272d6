/*
 * UART settings as int enums where 0 means the default; explicit values begin at 1, so B_19200 is
 * 2 and B_115200 is 5.
 */
namespace NorvoRo.Loadbank
{
	public enum UARTBaudRateEnum : int
	{
		B_Default = 0, B_14400 = 1, B_19200, B_38400, B_57600, B_115200
	}
	public enum UARTStopBitsEnum : int
	{
		SB_Default = 0, SB_1 = 1, SB_2
	}
}
