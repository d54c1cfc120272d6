/*
 * Shared double constants: a default frequency of 60.0 and a set of nominal voltage levels, all
 * compile-time constants that are copied into every place that uses them.
 */
namespace NorvoRo.Loadbank
{
	public static class CommonValues
	{
		public const double DefaultFrequency = 60.0;
		public const double V_208 = 208, V_240 = 240, V_415 = 415, V_480 = 480;
		public const double V_14400 = 14400, V_13800 = 13800, V_12470 = 12470, V_11000 = 11000, V_7200 = 7200, V_6600 = 6600;
		public const double V_4160 = 4160;
	}
}
