namespace NorvoRo.Common.HybridSensors
{
	public abstract class abaseSensor
	{
		/// <summary>
		/// Pressure unit label shared by all sensors, because the field is static.
		/// </summary>
		public static string MetricPeopleUseWhatPressureUnit = "PSI";

		public static double F_2_C(double F)
		{
			// Example: 212 F gives 100 C.
			return ((F - 32.0) * (5.0 / 9.0));
		}

		/// <summary>
		/// 1 GPM = +3.78541 Liters per minute
		/// </summary>
		/// <param name="GPM">Gallons per Minute</param>
		public static double GPM_2_LPM(double GPM)
		{
			return GPM * 3.78541;
		}

		/// <summary>
		/// 1 PSI = +0.0689475729 1 Bar
		/// 1 PSI = +6.89475728 kilopascals
		/// </summary>
		public static double PSI_2_kPa(double PSI)
		{
			// Rounded factor; 100 PSI gives about 689.476 kPa.
			return PSI * 6.89476;
		}

		public static double PSI_2_BAR(double PSI)
		{
			// Dividing by PSI per bar matches BAR_2_PSI, so a round trip returns the input.
			return PSI / 14.5038;
		}

		/// <summary>
		/// 1 GPM = +6.309019640344E-05 cubic Meters per second
		/// </summary>
		public static double GPM_2_CMS(double GPM)
		{
			return GPM * 6.309019640344E-05;
		}

		public static double C_2_F(double C)
		{
			// Inverse of F_2_C; 100 C gives 212 F.
			return (C * 9.0 / 5.0) + 32.0;
		}

		/// <summary>
		/// 1 LPM = +0.264171975 GPM
		/// 1 LPM = +4.40286624E-05 Cubic Meters per second
		/// </summary>
		public static double LPM_2_GPM(double LPM)
		{
			// Roughly 1 / 3.78541, so it inverts GPM_2_LPM only to about six digits.
			return LPM * 0.264172;
		}

		public static double kPa_2_PSI(double kPA)
		{
			// Exact inverse of 6.89475729, unlike the rounded factor in PSI_2_kPa.
			return kPA * 0.14503773773020923;
		}

		public static double BAR_2_PSI(double BAR)
		{
			return BAR * 14.5038;
		}
	}
}
