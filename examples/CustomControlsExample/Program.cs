/*
 * Each dialog is created in a using block, given an automatic press, shown modally, and its result
 * written to the console. The last case is different: it runs a plain form that hosts a
 * SmallNumericKeypad on a TextBox, and the form closes when the keypad says it has finished.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorvoRo.CustomControls;
using NorvoRo.Dialogs;

// Opens each dialog of NorvoRo.CustomControls and a keypad hosted in a form, and prints what each returned.
// Unless started with --manual, each one presses its own OK/Enter key after a second, so it runs unattended.
static class Program {
	/// <summary>
	/// Set once in Main before any dialog is built, so every AutoPress call sees the same value.
	/// </summary>
	static bool manual;

	/// <summary>
	/// Looks the button up by its control Name. The true argument searches nested child controls
	/// too, so buttons inside panels or hosted controls are found.
	/// </summary>
	static void AutoPress(Form f, string button) {
		if (manual) return;
		var t = new Timer { Interval = 1000 };
		// The timer disposes itself first, so it fires only once, and then clicks the button.
		// Because this is the Windows Forms Timer, Tick runs on the UI thread.
		t.Tick += (s, e) => { t.Dispose(); ((Button)f.Controls.Find(button, true)[0]).PerformClick(); };
		// The one-second count starts at Shown, so the press comes only after the form is visible
		// and its modal loop is running.
		f.Shown += (s, e) => t.Start();
	}

	/// <summary>
	/// Windows Forms dialogs need a single-threaded apartment on the UI thread.
	/// </summary>
	[STAThread]
	static void Main(string[] args) {
		manual = Array.IndexOf(args, "--manual") >= 0;

		using (var mb = new MsgBox()) {
			AutoPress(mb, "btOK");
			Console.WriteLine("MsgBox: " + mb.ShowDialog(null, "Load applied.", "NorvoRo", true, true));
		}
		using (var mb = new MsgBox()) {
			AutoPress(mb, "btOK");
			Console.WriteLine("MsgBox with instructions: " + mb.ShowDialog(null, "Start the test?", "NorvoRo",
				"Check the fans first.", "Start", "Not now", true, true, false));
		}
		using (var ib = new InputBox { MaxLength = 20 }) {
			AutoPress(ib, "btEnterKey");
			var r = ib.ShowDialog(null, "Operator name:", "InputBox", "operator", false);
			Console.WriteLine($"InputBox: {r} \"{ib.strResponse}\"");
		}
		using (var nb = new NumericInputBox { AllowDecimal = true }) {
			AutoPress(nb, "btEnterKey2");
			var r = nb.ShowDialog(null, "Load in kW:", "NumericInputBox", "12.5", false);
			Console.WriteLine($"NumericInputBox: {r} \"{nb.strResponse}\"");
		}
		using (var tp = new TimePicker()) {
			AutoPress(tp, "btOK");
			var r = tp.ShowDialog(null, TimeSpan.FromMinutes(90), TimeSpan.FromHours(2), TimeSpan.FromMinutes(1));
			Console.WriteLine($"TimePicker: {r} {TimePicker.TimeSpanToString(tp.SelectedTime)}");
		}
		using (var np = new Notepad()) {
			AutoPress(np, "btOK");
			Console.WriteLine("Notepad: " + np.ShowDialog());
		}
		using (var f = new Form { Text = "Hosted keypad", ClientSize = new Size(400, 320) }) {
			var tb = new TextBox { Location = new Point(10, 10), Width = 150, Text = "42" };
			var kp = new SmallNumericKeypad();
			f.Controls.Add(tb);
			f.Controls.Add(kp);
			// Closing the form here ends Application.Run below, which is the only way this last
			// case returns.
			kp.CustomKeyboardFinished += (s, e) => {
				Console.WriteLine($"Hosted keypad: {(e.AcceptValue ? "Enter" : "Esc")} \"{tb.Text}\"");
				f.Close();
			};
			// The keypad is opened only after the form is shown, anchored to the TextBox that
			// holds "42".
			f.Shown += (s, e) => kp.ShowThisKeypad(tb, ContentAlignment.BottomRight);
			// btEnterKey2 belongs to the keypad, which was added to f.Controls, so the recursive
			// Find reaches it.
			AutoPress(f, "btEnterKey2");
			Application.Run(f);
		}
	}
}
