/*
 * A touch keypad for numbers, built on RxKeyboard. Each digit, decimal and backspace button passes
 * one character to the inherited _SendStroke with false. Enter sends a carriage return and then
 * calls _Finished(true), while Esc calls only _Finished(false). Each time the keypad becomes
 * visible, the decimal button is shown or hidden to follow AllowDecimal.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorvoRo.CustomControls
{
    /// <summary>
    /// Numeric Touch Keypad
    /// </summary>
    [DefaultEvent("CustomSendStroke")]
    [DefaultProperty("ClearOnShow")]
    public partial class NumericKeypad : RxKeyboard
    {
        public NumericKeypad()
        {
            // InitializeComponent must run first, since it creates the buttons and hooks up their
            // Click handlers; the two inherited flags are set afterwards.
            InitializeComponent();
            AllowLetters = false;
            AllowSpace = false;
        }

        private void NumericKeypad_Load(object sender, System.EventArgs e)
        {
        }

        private void btZeroKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('0', false);
        }

        private void btOneKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('1', false);
        }

        private void btTwoKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('2', false);
        }

        private void btThreeKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('3', false);
        }

        private void btFourKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('4', false);
        }

        private void btFiveKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('5', false);
        }

        private void btSixKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('6', false);
        }

        private void btSevenKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('7', false);
        }

        private void btEightKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('8', false);
        }

        private void btNineKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('9', false);
        }

        private void btDecimalKey_Click(object sender, System.EventArgs e)
        {
            _SendStroke('.', false);
        }

        private void btBackspaceKey_Click(object sender, System.EventArgs e)
        {
            // Backspace goes out as the '\b' character through the same call the digits use.
            _SendStroke('\b', false);
        }

        private void btEnterKey_Click(object sender, System.EventArgs e)
        {
            // The carriage return is sent before _Finished(true) runs, so it is the last stroke
            // sent.
            _SendStroke('\r', false);
            _Finished(true);
        }

        private void btClose_Click(object sender, System.EventArgs e)
        {
            // Esc sends no stroke and passes false, unlike Enter.
            _Finished(false);
        }

        private void NumericKeypad_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // This is checked again on every show, so a change to AllowDecimal made while the
                // keypad is hidden takes effect the next time it appears.
                btDecimalKey.Visible = AllowDecimal;
                if (_tbForUse != null)
                {
                }
            }
        }
    }
}
