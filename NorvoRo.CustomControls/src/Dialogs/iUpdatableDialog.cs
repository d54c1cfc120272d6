namespace NorvoRo.Dialogs {
	/// <summary>
	/// A dialog that another thread may update or close through a CloseDialogArgument.
	/// </summary>
	public interface iUpdatableDialog {
	}
}
