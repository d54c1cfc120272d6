/*
 * Turns a grid of buttons into an on-screen keyboard. The constructor hooks every character key to
 * one handler, which sends the first character of the key's caption as a keystroke. Caps, Clear,
 * Enter, Backspace and Esc have their own handlers, and Enter, Backspace and Esc each come as a
 * pair of buttons. Caps rewrites captions in place, so what a key types always follows its current
 * text. Enter sends a carriage return and then finishes with success, while Esc finishes without
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorvoRo.CustomControls 
{
    /// <summary>
    /// Implementation for the On Screen Alpha Numeric Keyboard
    /// </summary>
    public partial class AlphaNumeric : RxKeyboard 
    {
        /// <summary>
        /// Sets the caption of the shared dash/underbar key. When only one of the two is allowed
        /// the caption is fixed; otherwise it follows Caps, showing '-' while Caps is on and '_'
        /// while it is off.
        /// </summary>
        protected override void ButtonAllowedChanged()
        {
            if (AllowDash && !AllowUnderbar)
            {
                btDashAndUnderbar.Text = "-";
            }
            else if (!AllowDash && AllowUnderbar)
            {
                btDashAndUnderbar.Text = "_";
            }
            else
            {
                btDashAndUnderbar.Text = _CapsState ? "-" : "_";
            }
        }

        /// <summary>
        /// Initializes the specified instance of the alpha numeric keyboard
        /// </summary>
        public AlphaNumeric()
        {
            InitializeComponent();

            // Every Button not excluded below becomes a character key, including the space, digit,
            // decimal and dash/underbar keys; btKeys is the set that Caps later retypes.
            var buttonsAL = new List<Button>();
            foreach (Control c in this.Controls)
            {
                var b = c as Button;
                if (b != null)
                    if (b != btCaps &&
                       b != btClear &&
                       b != btEnterKey && b != btBackspaceKey && b != btClose &&
                       b != btEnterKey2 && b != btBackspaceKey2 && b != btClose2)
                    {
                        b.Click += btKey_Click;
                        buttonsAL.Add(b);
                    }
            }
            btKeys = buttonsAL.ToArray();
        }

        private void AlphaNumeric_Load(object sender, EventArgs e)
        {

        }

        private void AlphaNumeric_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
            }
        }

        private void btKey_Click(object sender, EventArgs e)
        {
            Button b = sender as Button;

            if (b != null)
                if (b.Text.Length > 0)
                {
                    // A key with an empty caption sends nothing; a key captioned "A" after Caps
                    // sends 'A', so the stroke depends on the caption, not on which button it is.
                    _SendStroke(b.Text[0], false);
                }

        }

        //KEYBOARD CLICK             
        private void btCaps_Click(object sender, EventArgs e)
        {
            // _CapsState still holds the state before this press, so true means the keys are upper
            // case and are now being lowered.
            if (_CapsState)
            {
                foreach (var button in btKeys)
                {
                    button.Text = button.Text.ToLower();
                }

                if (AllowUnderbar)
                {
                    btDashAndUnderbar.Text = "_";
                }
                if (AllowExtraSymbols)
                {
                    // Restores the digits by index, e.g. nums[3] is btThreeKey and gets "3".
                    var nums = new[]
                        {
                            btZeroKey, btOneKey, btTwoKey, btThreeKey, btFourKey, btFiveKey, btSixKey, btSevenKey,
                            btEightKey, btNineKey
                        };
                    for (var i = 0; i < nums.Length; i++)
                    {
                        nums[i].Text = i.ToString() ?? "";
                    }
                }
            }
            else
            {
                foreach (var button in btKeys)
                {
                    button.Text = button.Text.ToUpper();
                }
                if (AllowDash)
                {
                    btDashAndUnderbar.Text = "-";
                }
                if (AllowExtraSymbols)
                {
                    // With Caps on, keys 1 to 9 and then 0 take arySymbols[0] onward, e.g.
                    // btOneKey takes arySymbols[0]; keys past the end of the array keep their
                    // text.
                    var nums = new[]
                    {
                        btOneKey, btTwoKey, btThreeKey,
                        btFourKey, btFiveKey, btSixKey,
                        btSevenKey, btEightKey, btNineKey, btZeroKey
                    };
                    for (var i = 0; i < nums.Length; i++)
                    {
                        // Shows a '&' in a symbol caption as plain text instead of treating it as
                        // an access-key marker.
                        nums[i].UseMnemonic = false;
                        if (i < arySymbols.Length)
                        {
                            nums[i].Text = arySymbols[i].ToString() ?? "";
                        }
                    }
                }
            }
            // Flipped last so the branches above read the old state.
            _CapsState = !_CapsState;
        }

        /// <summary>
        /// Event to close the form and end the keyboard
        /// </summary>
        private void btClose_Click(object sender, EventArgs e)
        {
            _Finished(false);
        }

        private void btBackspaceKey_Click(object sender, EventArgs e)
        {
            _SendStroke('\b', false);
        }

        private void btEnterKey_Click(object sender, EventArgs e)
        {
            // The carriage return goes out before _Finished(true), so the receiver gets it before
            // the keyboard reports success.
            _SendStroke('\r', false);
            _Finished(true);
        }

        private void btClose2_Click(object sender, EventArgs e)
        {
            _Finished(false);
        }

        private void btBackspaceKey2_Click(object sender, EventArgs e)
        {
            _SendStroke('\b', false);
        }

        private void btEnterKey2_Click(object sender, EventArgs e)
        {
            _SendStroke('\r', false);
            _Finished(true);
        }

        private void btClear_Click(object sender, EventArgs e)
        {
            _ClearTextBox();
        }
    }
}
