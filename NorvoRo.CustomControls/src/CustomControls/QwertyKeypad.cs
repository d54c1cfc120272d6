/*
 * Provides an on-screen QWERTY keyboard built on RxKeyboard, where each character key types the
 * first character of its own caption. The constructor wires every button except Caps, Enter,
 * Backspace and Close into one shared click handler and stores them in btKeys. Caps mode works by
 * rewriting those captions, so the case of what is sent always follows what is shown. The
 * dash/underbar key depends on both the Allow flags and _CapsState. Physical key presses enter
 * through _ProcessCmdKey, which hands them to the base preview handler while the keypad is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorvoRo.CustomControls
{
    [DefaultEvent("CustomSendStroke")]
    [DefaultProperty("ClearOnShow")]
    public partial class QwertyKeypad : RxKeyboard
    {
        #region Constructor
        public QwertyKeypad()
        {
            // InitializeComponent must run first so that Controls is filled before it is scanned.
            this.InitializeComponent();

            List<Button> tmpKeyList = new List<Button>();
            foreach (Control c in this.Controls)
            {
                Button bt = c as Button;
                if (bt != null)
                {
                    // Space and the dash/underbar button stay in the list, so they also send their
                    // caption; the four excluded buttons have their own handlers from the
                    // designer.
                    if (bt != btCaps && bt != btEnterKey && bt != btBackspaceKey && bt != btClose)
                    {
                        bt.Click += btKey_Click;
                        tmpKeyList.Add(bt);
                    }
                }
            }

            // btKeys is the set that btCaps_Click re-cases, so any button added later in code is
            // missed unless this runs again.
            this.btKeys = tmpKeyList.ToArray();

            this.AllowDecimal = false;
            this.AllowNumbers = false;
        }

        #endregion // Constructor

        #region Child controls

        /// <summary>
        /// The letter buttons start with lowercase captions, which matches _CapsState starting
        /// false.
        /// </summary>
        private Button btQ;
        private Button btW;
        private Button btR;
        private Button btE;
        private Button btY;
        private Button btT;
        private Button btI;
        private Button btU;
        private Button btP;
        private Button btO;
        private Button btL;         
        private Button btK;
        private Button btJ;
        private Button btH;
        private Button btG;
        private Button btF;
        private Button btD;
        private Button btS;
        private Button btA;
        private Button btM;
        private Button btN;
        private Button btB;
        private Button btV;
        private Button btC;
        private Button btX;
        private Button btZ;
        private Button btSpace;
        private Button btCaps;        
        private Button btBackspaceKey;
        private Button btEnterKey;
        private Button btClose;
        private Button btDashAndUnderbar;

        #endregion // Child controls

        #region Overrides

        protected override void ButtonAllowedChanged()
        {
            // If exactly one of dash or underbar is allowed, the button keeps that character
            // whatever the caps state.
            if (this.AllowDash == true && this.AllowUnderbar == false)
            {
                this.btDashAndUnderbar.Text = "-";
            }
            else if (this.AllowDash == false && this.AllowUnderbar == true)
            {
                this.btDashAndUnderbar.Text = "_";
            }
            else
            {
                // If both or neither are allowed, caps picks the character: caps on shows "-",
                // caps off shows "_".
                btDashAndUnderbar.Text = (this._CapsState) ? "-" : "_";
            }

            // The key is hidden only when neither character is allowed, so the caps-based choice
            // above only matters when both are allowed.
            btDashAndUnderbar.Visible = AllowDash || AllowUnderbar;
            btSpace.Visible = AllowSpace;
        }

        #endregion // Overrides

        #region Events     
        private void QwertyKeypad_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// One generic event handler for all character keys.
        /// </summary>
        /// <param name="sender">The button that was clicked.</param>
        /// <param name="e">The event arguments.</param>
        private void btKey_Click(object sender, EventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null)
            {
                // A button with an empty caption sends nothing instead of failing on the index.
                if (bt.Text.Length > 0)
                {
                    _SendStroke(bt.Text[0], false);
                }
            }
        }

        private void QwertyKeypad_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (_tbForUse != null)
                {

                }
            }
        }

        #region Special Buttons

        private void btCaps_Click(object sender, EventArgs e)
        {
            // The branch is chosen before _CapsState flips at the end, so it reflects the mode
            // being left.
            if (this._CapsState)
            {
                // Toggle to lower
                foreach (Button bt in btKeys)
                {
                    // Dash, underbar and space have no case, so this loop leaves them unchanged
                    // and the dash/underbar key is set on its own below.
                    bt.Text = bt.Text.ToLower();
                }

                // With only dash allowed, the key keeps "-" here and never switches to an
                // underbar.
                if (this.AllowUnderbar)
                {
                    btDashAndUnderbar.Text = "_";
                }
            }
            else
            {
                // Toggle to upper
                foreach (Button bt in btKeys)
                {
                    bt.Text = bt.Text.ToUpper();
                }

                if (this.AllowDash)
                {
                    btDashAndUnderbar.Text = "-";
                }
            }

            this._CapsState = !this._CapsState;
        }

        private void btSpace_Click(object sender, EventArgs e)
        {
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            _Finished(false);
        }

        private void btBackspaceKey_Click(object sender, EventArgs e)
        {
            // Sends the backspace control character (8) through the same path as typed characters.
            _SendStroke((char)8, false);
        }

        private void btEnterKey_Click(object sender, EventArgs e)
        {
            // The return character (13) is sent before _Finished(true), so the receiver sees Enter
            // before the keypad ends.
            _SendStroke((char)13, false);
            _Finished(true);
        }

        #endregion // Special buttons

        #endregion // Events

        #region Form hackery

        protected bool _ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = false;
            // The Return check runs before the base call, so the base never handles Return here;
            // Return is still forwarded below.
            if (keyData == Keys.Return)
            {
                // return key - return true to prevent to jump another control
                result = true;                
            }
            else
            {
                result = base.ProcessCmdKey(ref msg, keyData);
            }

            // Keys are forwarded only while the keypad is shown and keyboard use is allowed; the
            // return value does not depend on this step.
            if (this.Visible && _AllowKeyboardUse)
            {
                _NumericKeypad_PreviewKeyDown(this, new PreviewKeyDownEventArgs(keyData));
            }

            return result;
        }

        private void _NumericKeypad_PreviewKeyDown2(object sender, PreviewKeyDownEventArgs e)
        {
            if (this._AllowKeyboardUse)
            {
                char c = '\0';

                // Number-row and numpad digits give the same character, for example D5 and NumPad5
                // both give '5'.
                if (e.KeyCode == Keys.Decimal || e.KeyCode == Keys.OemPeriod)
                {
                    c = '.';
                }

                else if (e.KeyCode == Keys.NumPad0 || e.KeyCode == Keys.D0)
                {
                    c = '0';
                }
                else if (e.KeyCode == Keys.NumPad1 || e.KeyCode == Keys.D1)
                {
                    c = '1';
                }
                else if (e.KeyCode == Keys.NumPad2 || e.KeyCode == Keys.D2)
                {
                    c = '2';
                }
                else if (e.KeyCode == Keys.NumPad3 || e.KeyCode == Keys.D3)
                {
                    c = '3';
                }
                else if (e.KeyCode == Keys.NumPad4 || e.KeyCode == Keys.D4)
                {
                    c = '4';
                }
                else if (e.KeyCode == Keys.NumPad5 || e.KeyCode == Keys.D5)
                {
                    c = '5';
                }
                else if (e.KeyCode == Keys.NumPad6 || e.KeyCode == Keys.D6)
                {
                    c = '6';
                }
                else if (e.KeyCode == Keys.NumPad7 || e.KeyCode == Keys.D7)
                {
                    c = '7';
                }
                else if (e.KeyCode == Keys.NumPad8 || e.KeyCode == Keys.D8)
                {
                    c = '8';
                }
                else if (e.KeyCode == Keys.NumPad9 || e.KeyCode == Keys.D9)
                {
                    c = '9';
                }
                else if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
                {
                    c = (char)13;
                }
                else if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
                {
                    // Delete is treated the same as Backspace and sends character 8.
                    c = (char)8;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    c = (char)27;
                }
                else if (e.KeyCode == Keys.C && e.Control) // Ctrl+C
                {
                    if (_tbForUse != null)
                    {
                        // Copies the whole text of the target box, not a selection.
                        Clipboard.SetText(_tbForUse.Text);
                    }
                }
                else if (e.KeyCode == Keys.V && e.Control) // Ctrl+V
                {
                    if (_tbForUse != null)
                    {
                        string str = Clipboard.GetText();
                        double tempData = 0;

                        // Pasted text is accepted only if it parses as a double in the current
                        // culture. It replaces the whole box text directly rather than being sent
                        // as keystrokes.
                        if (double.TryParse(str, out tempData))
                        {
                            _tbForUse.Text = str;
                        }
                    }
                }

                // Copy, paste and unmapped keys leave c as '\0', so no stroke is sent for them.
                if (c != '\0')
                {
                    _SendStroke(c, true);
                }
            }
        }

        #endregion // Form hackery		
	}
}
