using System;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace NorvoRo.Tests {
	/// <summary>Drives a form as a user would: waits for Shown, then presses its buttons.</summary>
	static class Ui {
		public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true)[0];

		public static void Press(Control root, params string[] buttons) {
			foreach (var b in buttons) Find<Button>(root, b).PerformClick();
		}

		/// <summary>Runs show(); once the form is up, runs user on its message loop, and closes the form with
		/// Abort if user left it open. An exception thrown by user is rethrown here.</summary>
		public static DialogResult Drive(Form f, Func<DialogResult> show, Action user) {
			ExceptionDispatchInfo err = null;
			f.Shown += (s, e) => f.BeginInvoke(new MethodInvoker(() => {
				try { user(); } catch (Exception ex) { err = ExceptionDispatchInfo.Capture(ex); }
				if (f.DialogResult == DialogResult.None) f.DialogResult = DialogResult.Abort;
			}));
			var r = show();
			err?.Throw();
			return r;
		}
	}
}
