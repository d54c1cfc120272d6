/*
 * Exercises the RxKeyboard keypads hosted on WinForms controls: where each show overload places
 * the keypad, how Enter and Esc finish it and which events fire, the character filters, MaxLength
 * and newline handling, the negative key, clipboard shortcuts and the ClearOnShow restore. Most
 * tests host a keypad on a fresh TextBox through Hosted and push characters with SendAStroke. The
 * first test instead presses real buttons inside a shown dialog and checks the recorded state
 * after the dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorvoRo.CustomControls;
using Xunit;
using static NorvoRo.Tests.Ui;

namespace NorvoRo.Tests {
	public class KeyboardTests {
		/// <summary>
		/// Each row gives the keypad type, the button that types one character, that character, and
		/// the Enter and close buttons; the SmallNumericKeypad row names its own btEnterKey2 and
		/// btClose2.
		/// </summary>
		[Theory]
		[InlineData(typeof(AlphaNumeric), "btOneKey", "1", "btEnterKey", "btClose")]
		[InlineData(typeof(QwertyKeypad), "btQ", "q", "btEnterKey", "btClose")]
		[InlineData(typeof(NumericKeypad), "btOneKey", "1", "btEnterKey", "btClose")]
		[InlineData(typeof(SmallNumericKeypad), "btOneKey", "1", "btEnterKey2", "btClose2")]
		public void HostedKeypadTypesInEachPlacementAndFinishes(Type type, string key, string k, string enter, string esc) {
			// The 900 by 600 client area with the text box near its middle leaves room for every
			// placement, so the corner placement can be checked against the form's edges.
			using (var f = new Form { ClientSize = new Size(900, 600) }) {
				var tb = new TextBox { Location = new Point(300, 250), Width = 100 };
				var kp = (RxKeyboard)Activator.CreateInstance(type);
				f.Controls.Add(tb);
				f.Controls.Add(kp);
				var events = new List<string>();
				kp.CustomKeyboardFinished += (s, e) => events.Add("Keyboard" + e.AcceptValue);
				kp.CustomFinished += (s, e) => events.Add("Finished");
				var places = new List<Point>();
				string typed = null;
				// The four show overloads run in turn, the keypad location is recorded right after
				// each, and then one key is pressed; the text box is never cleared between shows,
				// so the text keeps growing.
				Drive(f, () => f.ShowDialog(), () => {
					foreach (var show in new Action[] {
						() => kp.ShowThisKeypad(tb),
						() => kp.ShowThisKeypad(tb, ContentAlignment.BottomRight),
						() => kp.ShowThisKeypad(tb, tb, ContentAlignment.BottomRight),
						() => kp.ShowThisKeypad(tb, tb, true, HorizontalAlignment.Left) }) {
						show();
						places.Add(kp.Location);
						Press(kp, key);
					}
					Press(kp, enter);
					typed = tb.Text;
					Press(kp, esc);
				});
				// Four shows each add one character, so Enter leaves for example "1111"; Esc after
				// that leaves "111".
				Assert.Equal(k + k + k + k, typed);
				Assert.Equal(k + k + k, tb.Text); // Esc puts back the text from the last show
				// Enter raises CustomKeyboardFinished with AcceptValue true and Esc raises it with
				// false, and CustomFinished follows each one in that order.
				Assert.Equal(new[] { "KeyboardTrue", "Finished", "KeyboardFalse", "Finished" }, events);
				Assert.Equal(new Point(900 - kp.Width, 600 - kp.Height), places[1]); // a corner keypad stays whole
				// BottomRight against the text box puts the keypad's top-left on the box's
				// bottom-right corner, and HorizontalAlignment.Left puts it on the box's
				// bottom-left; places[0] is not checked.
				Assert.Equal(new Point(tb.Right, tb.Bottom), places[2]);
				Assert.Equal(new Point(tb.Left, tb.Bottom), places[3]);
			}
		}

		[Fact]
		public void KeypadInAPanelLinesUpWithATextBoxInAGroupBox() {
			// The text box sits in a group box and the keypad in the enclosing panel, so the
			// location is worked out in panel coordinates: group box (20,30) plus text box (5,25)
			// gives (25,55), and the box height is added below that.
			using (var f = new Form()) {
				var p = new Panel { Location = new Point(100, 50), Size = new Size(800, 600) };
				var g = new GroupBox { Location = new Point(20, 30), Size = new Size(300, 80) };
				var tb = new TextBox { Location = new Point(5, 25), Width = 100 };
				var kp = new SmallNumericKeypad();
				g.Controls.Add(tb);
				p.Controls.Add(g);
				p.Controls.Add(kp);
				f.Controls.Add(p);
				kp.ShowThisKeypad(tb, tb, true, HorizontalAlignment.Left);
				Assert.Equal(new Point(25, 55 + tb.Height), kp.Location);
			}
		}

		[Fact]
		public void CompactSmallKeypadKeepsTheDashBetweenZeroAndDecimal() {
			// With JitterbugLayout off, the dash button is expected at (50,150) in the keypad's
			// own coordinates.
			using (var kp = new SmallNumericKeypad { JitterbugLayout = false })
				Assert.Equal(new Point(50, 150), Find<Button>(kp, "btDash").Location);
		}

		/// <summary>
		/// Builds a text box with the given text, MaxLength (default 32767) and Multiline, shows
		/// the keypad on it with no form, and returns both for the SendAStroke tests.
		/// </summary>
		static (RxKeyboard, TextBox) Hosted(RxKeyboard kp, string text, int maxLength = 32767, bool multiline = false) {
			var tb = new TextBox { Text = text, MaxLength = maxLength, Multiline = multiline };
			kp.ShowThisKeypad(tb);
			return (kp, tb);
		}

		[Theory]
		[InlineData("AllowLetters", 'a')]
		[InlineData("AllowNumbers", '5')]
		[InlineData("AllowDecimal", '.')]
		[InlineData("AllowDash", '-')]
		[InlineData("AllowUnderbar", '_')]
		[InlineData("AllowSpace", ' ')]
		[InlineData("AllowExtraSymbols", '!')]
		public void EachFilterLetsItsCharacterThroughOnlyWhenOn(string flag, char c) {
			// Each flag is set through reflection on a fresh keypad, first off and then on;
			// NegativeClears is turned off so the dash row tests only AllowDash and not the
			// clearing rule.
			foreach (var on in new[] { false, true }) {
				var (kp, tb) = Hosted(new AlphaNumeric { NegativeClears = false }, "x");
				typeof(RxKeyboard).GetProperty(flag).SetValue(kp, on);
				kp.SendAStroke(c);
				Assert.Equal(on ? "x" + c : "x", tb.Text);
			}
		}

		[Theory]
		[InlineData(3, false, "ab", "cd", "abc")]    // stops at MaxLength
		[InlineData(3, true, "ab", "\r", "ab")]      // a newline counts two
		[InlineData(4, true, "ab", "\r", "ab\r\n")]
		[InlineData(3, true, "a\r\n", "\b", "a")]    // backspace takes the whole newline
		[InlineData(2, false, "ab", "\ba", "aa")]    // backspace works on a full box
		public void MaxLengthAndNewlines(int max, bool multiline, string start, string keys, string expected) {
			// AllowReturn is on so '\r' is accepted at all; in a multiline box it becomes "\r\n",
			// so "ab" plus a return needs 4 characters, which fits MaxLength 4 but not 3.
			var (kp, tb) = Hosted(new AlphaNumeric { AllowReturn = true }, start, max, multiline);
			foreach (var c in keys) kp.SendAStroke(c);
			Assert.Equal(expected, tb.Text);
		}

		[Theory]
		[InlineData(true, 10, "-")]
		[InlineData(false, 10, "12-")]
		[InlineData(true, 2, "")] // a full box is emptied, the dash not added
		public void NegativeClears(bool clears, int max, string expected) {
			// With NegativeClears on, the dash replaces "12" with a single "-" when MaxLength is
			// 10; with it off, the dash is appended like any other key.
			var (kp, tb) = Hosted(new SmallNumericKeypad { AllowDash = true, NegativeClears = clears }, "12", max);
			kp.SendAStroke('-');
			Assert.Equal(expected, tb.Text);
		}

		[Fact]
		public void CtrlCCopiesAndCtrlVTypesNoLetter() {
			var (kp, tb) = Hosted(new AlphaNumeric(), "x");
			// The preview handler is called directly with Ctrl+C and then Ctrl+V; Ctrl+C puts "x"
			// on the clipboard, and the text staying "x" shows neither shortcut typed a character.
			foreach (var k in new[] { Keys.C, Keys.V }) kp._NumericKeypad_PreviewKeyDown(kp, new PreviewKeyDownEventArgs(Keys.Control | k));
			Assert.Equal("x", tb.Text);
			Assert.Equal("x", Clipboard.GetText());
		}

		[Fact]
		public void EscRestoresTextFromBeforeClearOnShow() {
			// ClearOnShow empties the box as soon as the keypad is shown, yet Finish(false) must
			// bring back "old" even though "7" was typed after the clear.
			var (kp, tb) = Hosted(new NumericKeypad { ClearOnShow = true }, "old");
			Assert.Equal("", tb.Text);
			kp.SendAStroke('7');
			kp.Finish(false);
			Assert.Equal("old", tb.Text);
		}
	}
}
