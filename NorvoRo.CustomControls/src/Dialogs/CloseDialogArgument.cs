/*
 * Carries a dialog reference, a cancellation token and a DialogResult together; the parameterless
 * constructor leaves them at null, CancellationToken.None and DialogResult.Yes.
 */
using System.Threading;
using System.Windows.Forms;


namespace NorvoRo.Dialogs {
	public class CloseDialogArgument {
		public CancellationToken ct = CancellationToken.None;
		public iUpdatableDialog F = null;
		public DialogResult drResult = DialogResult.Yes;

		public CloseDialogArgument() {
		}

		public CloseDialogArgument(iUpdatableDialog _F, CancellationToken _ct, DialogResult _drResult) {
			F = _F;
			this.ct = _ct;
			drResult = _drResult;
		}
	}



}
