/*
 * Shows a modal numeric entry dialog: a message, a read-only response box and an on-screen keypad
 * that types into that box. On Load the keypad is bound to the response box, and on Shown it takes
 * focus. Clicks on the box or on the clear button hand focus back to the keypad. The dialog closes
 * when the keypad raises CustomKeyboardFinished, giving OK or Cancel from its AcceptValue, and the
 * caller then reads the entered text from strResponse. The public properties forward to the keypad
 * or the controls and keep no state of their own.
 */
using System;
using System.Windows.Forms;

namespace NorvoRo.Dialogs
{
    public partial class NumericInputBox : Form
    {
        public NumericInputBox()
        {
            InitializeComponent();
        }

        private void NumericInputBox_Load(object sender, EventArgs e)
        {
            // Load runs inside ShowDialog, after the overload below has put the default text into
            // the box, so the box already holds it when the keypad is bound to it.
            this.smallNumericKeypad1.ShowThisKeypad(this.tbResponse);
        }

        private void NumericInputBox_Shown(object sender, EventArgs e)
        {
            // Focus goes to the keypad, not to the text box, which is read-only and only displays
            // the input.
            smallNumericKeypad1.Focus();
        }

        /// <summary>
        /// All four settings stay on the instance after the dialog closes, so strResponse can still
        /// be read once this returns.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner,
                                     String strForMessage, String strForTitle,
                                     String strForDefaultInput,
                                     bool WillBePassword)
        {
            this.Text = strForTitle;
            this.strMessage = strForMessage;
            this.strResponse = strForDefaultInput;
            this.isPassword = WillBePassword;
            return ShowDialog(owner);
        }

        /// <summary>
        /// Setting this turns the keypad's accept flag and its visible key on or off together; the
        /// getter reports only the accept flag.
        /// </summary>
        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Accepts decimal points")]
        public bool AllowDecimal
        {
            get
            {
                return this.smallNumericKeypad1.AllowDecimal;
            }
            set
            {
                this.smallNumericKeypad1.AllowDecimal = value;
                this.smallNumericKeypad1.VisibleDecimal = value;
            }
        }

        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Accepts dashes")]
        public bool AllowDash
        {
            get
            {
                return this.smallNumericKeypad1.AllowDash;
            }
            set
            {
                this.smallNumericKeypad1.AllowDash = value;
                this.smallNumericKeypad1.VisibleDash = value;
            }
        }

        /// <summary>
        /// True only when the mask character is '*'. The setter uses the null character, which a
        /// TextBox treats as no masking.
        /// </summary>
        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Response text is masked for password input")]
        public bool isPassword
        {
            get
            {
                return this.tbResponse.PasswordChar.Equals('*');
            }
            set
            {
                this.tbResponse.PasswordChar = value ? '*' : '\0';
            }
        }

        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Upper Message/Instructions")]
        public string strMessage
        {
            get
            {
                return this.lbMessage.Text;
            }
            set
            {
                this.lbMessage.Text = value;
            }
        }

        /// <summary>
        /// The typed value as raw text, empty after Clear. No number parsing happens here, so
        /// callers convert it themselves.
        /// </summary>
        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Value in " )]
        public string strResponse
        {
            get
            {
                return this.tbResponse.Text;
            }
            set
            {
                this.tbResponse.Text = value;
            }
        }

        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Jitterbug larger button layout")]
        public bool JitterbugLayout
        {
            get
            {
                return this.smallNumericKeypad1.JitterbugLayout;
            }
            set
            {
                this.smallNumericKeypad1.JitterbugLayout = value;
            }
        }

        [System.ComponentModel.Category("Custom"),
        System.ComponentModel.Description("Negative Sign will clear out value")]
        public bool NegativeClears
        {
            get
            {
                return this.smallNumericKeypad1.NegativeClears;
            }
            set
            {
                this.smallNumericKeypad1.NegativeClears = value;
            }
        }

        /// <summary>
        /// The box is read-only, so a click there only returns focus to the keypad, keeping key
        /// presses going to it.
        /// </summary>
        private void tbResponse_MouseDown(object sender, MouseEventArgs e)
        {
            this.smallNumericKeypad1.Focus();
        }

        private void alphaNumeric1_CustomKeyboardFinished(object sender, NorvoRo.CustomControls.KeyboardFinishedEventArgs e)
        {
            // A true AcceptValue gives OK and false gives Cancel. Close then ends the modal loop,
            // so ShowDialog returns that result.
            this.DialogResult = e.AcceptValue
                                    ? System.Windows.Forms.DialogResult.OK
                                    : System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void btClear_Click(object sender, EventArgs e)
        {
            // Empties the response and returns focus to the keypad, because clicking this button
            // took focus away from it.
            this.tbResponse.Text = "";
            this.smallNumericKeypad1.Focus();
        }
   }
}
