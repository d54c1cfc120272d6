/*
 * Shows a modal prompt with a message, a single response box and an on-screen AlphaNumeric keypad
 * that types into that box. The caller configures it through the properties or the five-argument
 * ShowDialog, which fills the title, message, default text and password mode before showing the
 * form. Load binds the keypad to the response box, and Shown then gives the keypad focus. The
 * dialog closes when the keypad reports it has finished, or on Enter when direct typing in the box
 * is allowed.
 */
namespace NorvoRo.Dialogs
{
    using NorvoRo.CustomControls;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class InputBox : Form
    {
        /// <summary>
        /// Backs AllowTextBoxToFocus; while false, the response box stays read-only and mouse
        /// clicks on it hand focus back to the keypad.
        /// </summary>
        private bool TextboxCanGetFocus = false;

        public InputBox()
        {
            InitializeComponent();
        }

        private void InputBox_Load(object sender, EventArgs e)
        {
            alphaNumeric1.ShowThisKeypad(tbResponse);
        }

        private void InputBox_Shown(object sender, EventArgs e)
        {
            // Shown fires after Load, so the keypad is already bound to tbResponse when it takes
            // focus.
            alphaNumeric1.Focus();
        }

        public DialogResult ShowDialog(IWin32Window owner, string strForMessage, string strForTitle, string strForDefaultInput, bool WillBePassword)
        {
            Text = strForTitle;
            strMessage = strForMessage;
            strResponse = strForDefaultInput;
            isPassword = WillBePassword;
            // ReadOnly is copied from the flag only here, so AllowTextBoxToFocus must be set
            // before this call; setting it later changes only the mouse and Enter handling.
            tbResponse.ReadOnly = !AllowTextBoxToFocus;
            return ShowDialog(owner);
        }

        #region Properties

        public bool AllowTextBoxToFocus
        {
            get { return TextboxCanGetFocus; }
            set { TextboxCanGetFocus = value; }
        }

        public bool AllowExtraSymbols
        {
            get { return alphaNumeric1.AllowExtraSymbols; }
            set { alphaNumeric1.AllowExtraSymbols = value; }
        }

        public bool NegativeClears
        {
            get { return alphaNumeric1.NegativeClears; }
            set { alphaNumeric1.NegativeClears = value; }
        }

        public bool isPassword
        {
            // Reads true only when the mask is exactly '*'; setting false writes '\0', which shows
            // the text unmasked.
            get { return tbResponse.PasswordChar.Equals('*'); }
            set { tbResponse.PasswordChar = value ? '*' : '\0'; }
        }

        public string strMessage
        {
            get { return lbMessage.Text; }
            set { lbMessage.Text = value; }
        }

        public string strResponse
        {
            get { return tbResponse.Text; }
            set { tbResponse.Text = value; }
        }

        public string strBoxLabel
        {
            get { return gbResponse.Text; }
            set { gbResponse.Text = value; }
        }

        public int MaxLength
        {
            get { return tbResponse.MaxLength; }
            set { tbResponse.MaxLength = value; }
        }

        #endregion

        private void tbResponse_MouseDown(object sender, MouseEventArgs e)
        {
            // The box is not meant to hold focus in keypad-only mode, so focus goes straight back
            // to the keypad.
            if (!TextboxCanGetFocus)
            {
                alphaNumeric1.Focus();
            }
        }

        private void alphaNumeric1_CustomKeyboardFinished(object sender, KeyboardFinishedEventArgs e)
        {
            // The keypad's AcceptValue becomes OK and anything else becomes Cancel; ShowDialog
            // returns that value to the caller.
            DialogResult = e.AcceptValue ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        private void tbResponse_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is ignored in keypad-only mode; otherwise Handled and SuppressKeyPress keep
            // the key from reaching the TextBox before the dialog closes with OK.
            if (e.KeyCode == Keys.Enter && TextboxCanGetFocus)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                DialogResult = DialogResult.OK;
                Close();
            }
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private Label lbMessage;

        private AlphaNumeric alphaNumeric1;
        private GroupBox gbResponse;
        private TextBox tbResponse;
        private IContainer components = null;

        #endregion

        #region Windows Forms Designer generated code

        private void InitializeComponent()
        {
            this.gbResponse = new GroupBox();
            this.tbResponse = new TextBox();
            this.lbMessage = new Label();
            this.alphaNumeric1 = new AlphaNumeric();
            this.gbResponse.SuspendLayout();
            SuspendLayout();
            // 
            // gbResponse
            // 
            this.gbResponse.Anchor = (AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this.gbResponse.Controls.Add(this.tbResponse);
            this.gbResponse.Location = new System.Drawing.Point(0, 83);
            this.gbResponse.Name = "gbResponse";
            this.gbResponse.Size = new System.Drawing.Size(735, 64);
            this.gbResponse.TabIndex = 1;
            this.gbResponse.TabStop = false;
            this.gbResponse.Text = "Response:";
            // 
            // tbResponse
            // 
            this.tbResponse.BackColor = System.Drawing.Color.White;
            this.tbResponse.Dock = DockStyle.Fill;
            this.tbResponse.Location = new System.Drawing.Point(3, 27);
            this.tbResponse.Name = "tbResponse";
            this.tbResponse.ReadOnly = true;
            this.tbResponse.Size = new System.Drawing.Size(729, 31);
            this.tbResponse.TabIndex = 0;
            this.tbResponse.KeyDown += new KeyEventHandler(tbResponse_KeyDown);
            this.tbResponse.MouseDown += new MouseEventHandler(tbResponse_MouseDown);
            // 
            // lbMessage
            // 
            this.lbMessage.Anchor = (AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.lbMessage.Location = new System.Drawing.Point(0, 2);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(735, 78);
            this.lbMessage.TabIndex = 2;
            this.lbMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // alphaNumeric1
            // 
            this.alphaNumeric1.AllowDash = true;
            this.alphaNumeric1.AllowDecimal = true;
            this.alphaNumeric1.AllowExtraSymbols = false;
            this.alphaNumeric1.AllowLetters = true;
            this.alphaNumeric1.AllowNumbers = true;
            this.alphaNumeric1.AllowReturn = false;
            this.alphaNumeric1.AllowSpace = true;
            this.alphaNumeric1.AllowUnderbar = true;
            this.alphaNumeric1.Anchor = (AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)); ;
            this.alphaNumeric1.ClearOnShow = false;
            this.alphaNumeric1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.alphaNumeric1.Location = new System.Drawing.Point(0, 150);
            this.alphaNumeric1.Margin = new Padding(0);
            this.alphaNumeric1.Name = "alphaNumeric1";
            this.alphaNumeric1.Size = new System.Drawing.Size(730, 200);
            this.alphaNumeric1.TabIndex = 0;
            this.alphaNumeric1.TextBoxForUse = null;
            this.alphaNumeric1.TextBoxInactiveBackColor = System.Drawing.Color.Empty;
            this.alphaNumeric1.Visible = false;
            this.alphaNumeric1.CustomKeyboardFinished += new System.EventHandler<KeyboardFinishedEventArgs>(alphaNumeric1_CustomKeyboardFinished);
            // 
            // InputBox
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(734, 350);
            this.Controls.Add(this.lbMessage);
            this.Controls.Add(this.gbResponse);
            this.Controls.Add(this.alphaNumeric1);
            this.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(740, 330);
            this.Name = "InputBox";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Input";
            this.Load += new EventHandler(InputBox_Load);
            this.Shown += new System.EventHandler(InputBox_Shown);
            this.gbResponse.ResumeLayout(false);
            this.gbResponse.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
