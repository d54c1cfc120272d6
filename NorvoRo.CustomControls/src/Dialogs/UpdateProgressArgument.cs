/*
 * Holds a progress value with optional message and instruction text for a dialog. The two factory
 * methods fix only the value, so callers need not spell out the sentinels themselves; both texts
 * stay null unless given.
 */
namespace NorvoRo.Dialogs {
	public class UpdateProgressArgument {
		// NaN = unknown; +inf = marquee; -inf = time based.
		public double DonePercentAsDecimal = double.NaN;
		public string Message = null;
		public string Instructions = null;


		/// <summary>
		/// Leaves the progress at NaN and both texts null.
		/// </summary>
		public UpdateProgressArgument() {
		}

		public UpdateProgressArgument(double DonePercentAsDecimal, string strMessage, string strInstructions) {
			this.DonePercentAsDecimal = DonePercentAsDecimal;
			this.Message = strMessage;
			this.Instructions = strInstructions;
		}


		public static UpdateProgressArgument MarqueeProgress(string strMessage = null, string strInstructions = null) {
			return new UpdateProgressArgument(double.PositiveInfinity, strMessage, strInstructions);
		}


		public static UpdateProgressArgument TimeBasedProgress(string strMessage = null, string strInstructions = null) {
			return new UpdateProgressArgument(double.NegativeInfinity, strMessage, strInstructions);
		}

	}

}
