/*
 * Drives each dialog through the Ui helpers. Drive runs the ShowDialog call while the second
 * action reads controls found by name and presses on-screen buttons, and Drive's result is checked
 * against the expected DialogResult. Fields such as strResponse and SelectedTime are read after
 * the dialog has closed, so they must hold the final answer. Anything needed from the open dialog
 * is copied into a local inside the action.
 */
using System;
using System.Windows.Forms;
using NorvoRo.CustomControls;
using NorvoRo.Dialogs;
using Xunit;
using static NorvoRo.Tests.Ui;

namespace NorvoRo.Tests {
	public class DialogTests {
		[Theory]
		[InlineData("btOK", DialogResult.OK)]
		[InlineData("btCancel", DialogResult.Cancel)]
		public void MsgBoxAnswersOkOrCancel(string button, DialogResult expected) {
			using (var mb = new MsgBox()) {
				bool icon = false;
				// Visibility is read inside the action because it only means something while the
				// dialog is open. The two true flags are the ones this test expects to show the
				// icon and the Cancel button.
				var r = Drive(mb, () => mb.ShowDialog(null, "msg", "title", true, true), () => {
					icon = Find<PictureBox>(mb, "pbIcon").Visible && Find<Button>(mb, "btCancel").Visible;
					Press(mb, button);
				});
				Assert.Equal(expected, r);
				Assert.True(icon);
			}
		}

		[Fact]
		public void MsgBoxShowsOwnCaptionsAndPutsThemBack() {
			using (var mb = new MsgBox()) {
				string seen = null;
				var r = Drive(mb, () => mb.ShowDialog(null, "msg", "title", "do this", "Yes", "No", true, true, false), () => {
					seen = mb.strTextOKButton + "/" + mb.strTextCancelButton + "/" + Find<Label>(mb, "lblInstructions").Visible;
					Press(mb, "btOK");
				});
				Assert.Equal(DialogResult.OK, r);
				Assert.Equal("Yes/No/True", seen);
				// Once the dialog closes the captions read OK/Cancel again, so custom captions
				// last for that one call only.
				Assert.Equal("OK/Cancel", mb.strTextOKButton + "/" + mb.strTextCancelButton);
			}
		}

		[Fact]
		public void InputBoxTypesMaskedTextUpToMaxLength() {
			using (var ib = new InputBox { MaxLength = 3 }) {
				var r = Drive(ib, () => ib.ShowDialog(null, "Name?", "Input", "x", true),
					() => Press(ib, "btA", "btB", "btC", "btEnterKey"));
				Assert.Equal(DialogResult.OK, r);
				// The default "x" counts toward MaxLength 3. "x" + "a" + "b" fills it, so the C
				// press is dropped before Enter.
				Assert.Equal("xab", ib.strResponse);
				Assert.True(ib.isPassword);
			}
		}

		[Fact]
		public void InputBoxEscCancelsAndPutsTheDefaultBack() {
			using (var ib = new InputBox()) {
				var r = Drive(ib, () => ib.ShowDialog(null, "Name?", "Input", "def", false),
					() => Press(ib, "btBackspaceKey", "btA", "btClose"));
				Assert.Equal(DialogResult.Cancel, r);
				Assert.Equal("def", ib.strResponse);
			}
		}

		[Theory]
		[InlineData(true, "-1.5")]
		[InlineData(false, "15")]
		public void NumericInputBoxTypesANumberMaskedAfterClear(bool allow, string expected) {
			using (var nb = new NumericInputBox { AllowDecimal = allow, AllowDash = allow }) {
				char mask = '?';
				var r = Drive(nb, () => nb.ShowDialog(null, "PIN?", "Number", "7", true), () => {
					mask = Find<TextBox>(nb, "tbResponse").PasswordChar;
					Assert.Equal(allow, Find<Button>(nb, "btDecimalKey").Visible);
					Assert.Equal(allow, Find<Button>(nb, "btDash").Visible);
					// Clear drops the default "7" first. With both options off, the dash and
					// decimal keys are hidden, so only 1 and 5 reach the response and it reads
					// "15" rather than "-1.5".
					Press(nb, "btClear", "btDash", "btOneKey", "btDecimalKey", "btFiveKey", "btEnterKey2");
				});
				Assert.Equal(DialogResult.OK, r);
				Assert.Equal(expected, nb.strResponse);
				Assert.Equal('*', mask); // WillBePassword masks the response
			}
		}

		[Theory]
		[InlineData(false, 75000)] // 75 s typed into seconds
		[InlineData(true, 10000)]  // 75 ms typed into milliseconds, raised to the 10 s minimum
		public void TimePickerReadsTypedDurationWithinLimits(bool ms, int expectedMs) {
			using (var tp = new TimePicker { ShowMilliseconds = ms }) {
				var r = Drive(tp, () => tp.ShowDialog(null, TimeSpan.FromSeconds(5), TimeSpan.FromHours(1), TimeSpan.FromSeconds(10)),
					() => Press(tp, "btClear", "btSevenKey", "btFiveKey", "btOK"));
				Assert.Equal(DialogResult.OK, r);
				Assert.Equal(TimeSpan.FromMilliseconds(expectedMs), tp.SelectedTime);
			}
		}

		[Theory]
		[InlineData(0, 2000, 30, 0, 23 * 3600 + 59 * 60 + 59)] // hard maximum beats a larger user maximum
		[InlineData(2, 0, 1, 0, 3600)]                       // user maximum
		[InlineData(0, 0, 1, 600, 600)]                      // user minimum
		[InlineData(0, 5, 1, 7200, 7200)]                    // minimum above maximum: the minimum wins
		public void TimePickerClampsWhenRead(int h, int m, int maxH, int minS, int expectedS) {
			using (var tp = new TimePicker { tsUserMax = TimeSpan.FromHours(maxH), tsUserMin = TimeSpan.FromSeconds(minS) }) {
				// Seconds is read without showing the dialog. For example, 0 h and 2000 min is
				// 120000 s, above both the 30 h user maximum (108000 s) and 86399 s, so 86399
				// comes back.
				Find<TextBox>(tp, "tbHours").Text = h.ToString();
				Find<TextBox>(tp, "tbMinutes").Text = m.ToString();
				Assert.Equal((uint)expectedS, tp.Seconds);
			}
		}

		[Theory]
		[InlineData(1, 2, 3, 0, false, "01h 02m 03s ")]
		[InlineData(0, 2, 3, 45, true, "02m 03s 045ms ")]
		[InlineData(26, 0, 0, 0, false, "01d 02h 00m 00s ")]
		public void TimeSpanToStringFormats(int h, int m, int s, int ms, bool withMs, string expected) {
			// Each unit is two digits plus a suffix and a trailing space, and milliseconds take
			// three digits. Leading zero units are left out, like the 0 h in the second case, and
			// 26 h splits into 01d 02h.
			Assert.Equal(expected, TimePicker.TimeSpanToString(new TimeSpan(0, h, m, s, ms), withMs));
		}

		[Theory]
		[InlineData("btOK", DialogResult.OK)]
		[InlineData("btCancel", DialogResult.Cancel)]
		public void NotepadTakesLinesFromTheKeyboard(string button, DialogResult expected) {
			using (var np = new Notepad()) {
				string notes = null;
				var r = Drive(np, () => np.ShowDialog(), () => {
					Press(np, "btA", "btEnterKey", "btB");
					notes = Find<TextBox>(np, "tbNotes").Text;
					// The text is read before the closing button is pressed, so OK and Cancel both
					// see "a\r\nb": Enter adds a CRLF line break.
					Press(np, button);
				});
				Assert.Equal(expected, r);
				Assert.Equal("a\r\nb", notes);
			}
		}

		[Fact]
		public void NotepadTypesAPhysicalKeyOnce() {
			using (var np = new Notepad()) {
				string notes = null;
				Drive(np, () => np.ShowDialog(), () => {
					// "bc" shows that the letter comes from the key code and not from the focused
					// button, and that each key is typed exactly once. A C sent while OK has focus
					// is typed as well.
					foreach (var (focus, key) in new[] { ("btA", Keys.B), ("btOK", Keys.C) }) {
						var c = Find<Button>(np, focus);
						c.Focus();
						var m = Message.Create(c.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)key, IntPtr.Zero);
						c.PreProcessMessage(ref m);
					}
					notes = Find<TextBox>(np, "tbNotes").Text;
				});
				Assert.Equal("bc", notes);
			}
		}
	}
}
