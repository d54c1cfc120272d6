/*
 * Base WinForms control for an on-screen keyboard that types into one target TextBox, filters
 * which characters it accepts, and reports when input is accepted or cancelled. A ShowThisKeypad
 * overload first hands the active colour to the new TextBox (PreAlignCommon), then positions the
 * control, then snapshots the text, optionally clears it, and shows and focuses the control
 * (PostAlignCommon). Characters from SendAStroke, or from physical keys routed through
 * ProcessCmdKey, all pass through _SendStroke, which applies the Allow* flags, MaxLength,
 * backspace and return/escape handling. _Finished restores the snapshot on cancel and raises both
 * finish events, with KeyboardFinishedEventArgs carrying the accept flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorvoRo.CustomControls
{
    /// <summary>
    /// Holds the target TextBox, the character filter flags and the undo snapshot; the base class
    /// builds no buttons of its own and only provides the overridable hooks ButtonAllowedChanged
    /// and JitterbugMode.
    /// </summary>
    [DefaultEvent("CustomKeyboardFinished")]
    [DefaultProperty("ClearOnShow")]
    public class RxKeyboard : System.Windows.Forms.UserControl
    {
        protected bool _CapsState = false;
        /// <summary>
        /// Gates physical keyboard input: ProcessCmdKey and both key-down handlers do nothing when
        /// this is false.
        /// </summary>
        protected bool _AllowKeyboardUse = true;

        // Used to sync backgrounds
        protected Color _TextBoxActiveBackColor = System.Drawing.Color.LightGreen;
        /// <summary>
        /// A default-constructed Color is Color.Empty; that value is what PreAlignCommon writes
        /// back to the previous TextBox unless TextBoxInactiveBackColor is set.
        /// </summary>
        protected Color _TextBoxInactiveBackColor = new System.Drawing.Color();

        // Toggle Flags for characters allowed to insert
        private bool _AllowLetters = true;
        private bool _AllowNumbers = true;
        private bool _AllowDecimal = true;
        private bool _AllowDash = true;
        private bool _AllowUnderbar = true;
        private bool _AllowSpace = true;
        private bool _AllowExtraSymbols = false;
        private bool _AllowReturn = false;

        // Undo functionality
        protected string _PreviousValue = "";
        /// <summary>
        /// The clear happens in PostAlignCommon after _PreviousValue is captured, so a cancel still
        /// brings back the text that was there before showing.
        /// </summary>
        protected bool _ClearOnShow = false;
        protected TextBox _tbForUse = null;

        /// <summary>
        /// Only the AlignTo/AlignBelowInstead overload leaves this set; RunAlignment does nothing
        /// while it is null.
        /// </summary>
        protected Control _ForAlignment = null;
        protected bool _AlignBelowInstead = false;
        protected HorizontalAlignment _HAlign = HorizontalAlignment.Left;

        protected Button[] btKeys = new Button[0];

        /// <summary>
        /// Lookup table for IsNumber; only ASCII digits count.
        /// </summary>
        protected char[] aryNumbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Lookup table for IsSymbol. It contains '.', so with AllowExtraSymbols on, a period is
        /// accepted even when AllowDecimal is off; '-', '_' and space are not in it and depend only
        /// on their own flags.
        /// </summary>
        protected char[] arySymbols = new char[] { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '`', '~', '=', '+', '[', '{', ']', '}', '\\', '|', ';', ':', '\'', '"', ',', '<', '.', '>', '/', '?' };

        protected bool _CurrentJitter = true;
        protected bool _NegativeClears = true;

        public RxKeyboard()
        {
        }

        #region "Custom Events and Attributes"

        [Category("Custom"), Description("Fired when the enter key or ESC(X) is pressed")]
        public event EventHandler CustomFinished;

        [Category("Custom"), Description("Fired when the enter key or ESC(X) is pressed")]
        public event EventHandler<KeyboardFinishedEventArgs> CustomKeyboardFinished;

        [Category("Custom"), Description("Color to set textbox too while active")]
        [DefaultValue(typeof(System.Drawing.Color), "LightGreen")]
        public System.Drawing.Color TextBoxActiveBackColor
        {
            set { _TextBoxActiveBackColor = value; }
            get { return _TextBoxActiveBackColor; }
        }

        [Category("Custom"), Description("Color to return textbox to when finished")]
        public System.Drawing.Color TextBoxInactiveBackColor
        {
            set { _TextBoxInactiveBackColor = value; }
            get { return _TextBoxInactiveBackColor; }
        }

        [Category("Custom"), Description("Accepts letters")]
        public bool AllowLetters
        {
            // Each Allow* setter stores the flag and then calls ButtonAllowedChanged so a derived
            // layout can enable or disable its buttons; the base hook is empty.
            set { _AllowLetters = value; ButtonAllowedChanged(); }
            get { return _AllowLetters; }
        }
        [Category("Custom"), Description("Accepts numbers")]
        public bool AllowNumbers
        {
            set { _AllowNumbers = value; ButtonAllowedChanged(); }
            get { return _AllowNumbers; }
        }
        [Category("Custom"), Description("Accepts decimal points")]
        public bool AllowDecimal
        {
            set { _AllowDecimal = value; ButtonAllowedChanged(); }
            get { return _AllowDecimal; }
        }
        [Category("Custom"), Description("Accepts dashes")]
        public bool AllowDash
        {
            set { _AllowDash = value; ButtonAllowedChanged(); }
            get { return _AllowDash; }
        }
        [Category("Custom"), Description("Accepts underbars")]
        public bool AllowUnderbar
        {
            set { _AllowUnderbar = value; ButtonAllowedChanged(); }
            get { return _AllowUnderbar; }
        }
        [Category("Custom"), Description("Accepts spaces")]
        public bool AllowSpace
        {
            set { _AllowSpace = value; ButtonAllowedChanged(); }
            get { return _AllowSpace; }
        }
        [Category("Custom"), Description("Accepts Symbols")]
        public bool AllowExtraSymbols
        {
            set { _AllowExtraSymbols = value; ButtonAllowedChanged(); }
            get { return _AllowExtraSymbols; }
        }
        [Category("Custom"), Description("Accepts Enter/Return key for newline (Requires Multiline TextBox)")]
        public bool AllowReturn
        {
            set { _AllowReturn = value; ButtonAllowedChanged(); }
            get { return _AllowReturn; }
        }

        [Category("Custom"), Description("Clear out the [TextBoxForUse] on visible change")]
        public bool ClearOnShow
        {
            set { _ClearOnShow = value; }
            get { return _ClearOnShow; }
        }

        [Category("Custom"), Description("The textbox to send characters to")]
        public System.Windows.Forms.TextBox TextBoxForUse
        {
            // Assigning directly only swaps the target; it does not change colours or take the
            // undo snapshot, which only the ShowThisKeypad overloads do.
            set { _tbForUse = value; }
            get { return _tbForUse; }
        }

        [Category("Custom"), Description("Adjust layout for more spacing")]
        public bool JitterbugLayout
        {
            // The setter always calls JitterbugMode, even when the value is unchanged.
            set { _CurrentJitter = value; JitterbugMode(_CurrentJitter); }
            get { return _CurrentJitter; }
        }

        [Category("Custom"), Description("Negative Sign will clear out value")]
        public bool NegativeClears
        {
            // When true and AllowDash is on, a '-' stroke empties the TextBox before the dash is
            // appended.
            set { _NegativeClears = value; }
            get { return _NegativeClears; }
        }

        #endregion

        #region "Methods"

        protected virtual void ButtonAllowedChanged()
        {
        }

        protected virtual void JitterbugMode(bool Jitter)
        {
        }

        /// <summary>
        /// Raises CustomKeyboardFinished with the accept flag first, then CustomFinished with the
        /// caller's EventArgs. Each delegate is copied to a local before the null test so the value
        /// tested is the one invoked.
        /// </summary>
        protected virtual void OnCustomFinished(EventArgs e, bool Accept)
        {
            EventHandler<KeyboardFinishedEventArgs> handler1 = CustomKeyboardFinished;
            if (handler1 != null) handler1(this, new KeyboardFinishedEventArgs(Accept));
            EventHandler handler2 = CustomFinished;
            if (handler2 != null) handler2(this, e);
        }

        public void ShowThisKeypad(TextBox tbForUse)
        {
            // Gives the previous target its inactive colour before the field is replaced.
            this.PreAlignCommon(tbForUse);

            // If we've done the align after, then this should stop it
            _ForAlignment = null;

            this.PostAlignCommon();
        }
        /// <summary>
        /// Positions the control inside its own Parent's client area by integer maths. For a
        /// 800x600 client and a 300x200 keypad, MiddleCenter gives X = 400 - 150 = 250 and Y = 300
        /// - 100 = 200; BottomRight gives (500, 400). An alignment value outside the switch leaves
        /// (0, 0).
        /// </summary>
        public void ShowThisKeypad(TextBox tbForUse, ContentAlignment AlignInParent)
        {
            this.PreAlignCommon(tbForUse);

            // If we've done the align after, then this should stop it
            _ForAlignment = null;

            // Align Post Instead
            Control Parent = this.Parent;
            int LocationX = 0;
            int LocationY = 0;

            switch (AlignInParent) {
                case ContentAlignment.TopLeft:
                    LocationX = 0;
                    LocationY = 0;
                    break;
                case ContentAlignment.TopCenter:
                    LocationX = Parent.ClientSize.Width / 2 - this.Size.Width / 2;
                    LocationY = 0;
                    break;
                case ContentAlignment.TopRight:
                    LocationX = Parent.ClientSize.Width - this.Size.Width;
                    LocationY = 0;
                    break;

                case ContentAlignment.MiddleLeft:
                    LocationX = 0;
                    LocationY = Parent.ClientSize.Height / 2 - this.Size.Height / 2;
                    break;
                case ContentAlignment.MiddleCenter:
                    LocationX = Parent.ClientSize.Width / 2 - this.Size.Width / 2;
                    LocationY = Parent.ClientSize.Height / 2 - this.Size.Height / 2;
                    break;
                case ContentAlignment.MiddleRight:
                    LocationX = Parent.ClientSize.Width - this.Size.Width;
                    LocationY = Parent.ClientSize.Height / 2 - this.Size.Height / 2;
                    break;

                case ContentAlignment.BottomLeft:
                    LocationX = 0;
                    LocationY = Parent.ClientSize.Height - this.Size.Height;
                    break;
                case ContentAlignment.BottomCenter:
                    LocationX = Parent.ClientSize.Width / 2 - this.Size.Width / 2;
                    LocationY = Parent.ClientSize.Height - this.Size.Height;
                    break;
                case ContentAlignment.BottomRight:
                    LocationX = Parent.ClientSize.Width - this.Size.Width;
                    LocationY = Parent.ClientSize.Height - this.Size.Height;
                    break;
            }

            // Set this controls location
            this.Location = new Point(LocationX, LocationY);

            this.PostAlignCommon();
        }
        /// <summary>
        /// Places the keypad outside AlignTo's bounds, touching it. TopLeft puts the keypad's
        /// bottom-right corner at AlignTo's top-left; BottomRight puts its top-left at AlignTo's
        /// bottom-right; Center variants centre it on AlignTo's width or height. Alignment values
        /// not in the switch, such as MiddleCenter, leave both shifts at 0, so the top-left corners
        /// coincide.
        /// </summary>
        public void ShowThisKeypad(TextBox tbForUse, Control AlignTo, ContentAlignment Align)
        {
            this.PreAlignCommon(tbForUse);

            // If we've done the align after, then this should stop it
            _ForAlignment = null;

            // Align Post Instead
            Control Parent = AlignTo;
            Point Location = Parent.Location;            

            int ThisSizeWidth = this.Size.Width;
            int ThisSizeHeight = this.Size.Height;
            int ParentSizeWidth = 0;
            int ParentSizeHeight = 0;
            if (Parent != null) {
                ParentSizeWidth = Parent.Size.Width;
                ParentSizeHeight = Parent.Size.Height;
            }            

            int ShiftX = 0;
            int ShiftY = 0;

            switch (Align) {
                case ContentAlignment.TopLeft:
                    ShiftX = -1 * ThisSizeWidth;
                    ShiftY = -1 * ThisSizeHeight;
                    break;
                case ContentAlignment.TopCenter:
                    ShiftX = ParentSizeWidth / 2 - ThisSizeWidth / 2;
                    ShiftY = -1 * ThisSizeHeight;
                    break;
                case ContentAlignment.TopRight:
                    ShiftX = ParentSizeWidth;
                    ShiftY = -1 * ThisSizeHeight;
                    break;
                case ContentAlignment.MiddleLeft:
                    ShiftX = -1 * ThisSizeWidth;
                    ShiftY = ParentSizeHeight / 2 - ThisSizeHeight / 2;
                    break;
                case ContentAlignment.MiddleRight:
                    ShiftX = ParentSizeWidth;
                    ShiftY = ParentSizeHeight / 2 - ThisSizeHeight / 2;
                    break;
                case ContentAlignment.BottomLeft:
                    ShiftX = -1 * ThisSizeWidth;
                    ShiftY = ParentSizeHeight;
                    break;
                case ContentAlignment.BottomCenter:
                    ShiftX = ParentSizeWidth / 2 - ThisSizeWidth / 2;
                    ShiftY = ParentSizeHeight;
                    break;
                case ContentAlignment.BottomRight:
                    ShiftX = ParentSizeWidth;
                    ShiftY = ParentSizeHeight;
                    break;
            }

            // Copies AlignTo's anchoring so the two controls move together when the container
            // resizes.
            this.Anchor = AlignTo.Anchor;

            // Set this controls location
            this.Location = new Point(AlignTo.Location.X + ShiftX, AlignTo.Location.Y + ShiftY);

            this.PostAlignCommon();
        }
        /// <summary>
        /// The only overload that stores the alignment settings; RunAlignment reads them right
        /// away, before PostAlignCommon shows the control.
        /// </summary>
        public void ShowThisKeypad(TextBox tbForUse, Control AlignTo, bool AlignBelowInstead, HorizontalAlignment HAlign)
        {
            this.PreAlignCommon(tbForUse);

            // Call these before you show
            _ForAlignment = AlignTo;
            _AlignBelowInstead = AlignBelowInstead;
            _HAlign = HAlign;
            this.RunAlignment();

            // Call these after you've aligned
            this.PostAlignCommon();
        }
        /// <summary>
        /// Must run before positioning and PostAlignCommon: it returns the old TextBox to the
        /// inactive colour and makes tbForUse the target that later steps colour and snapshot.
        /// </summary>
        private void PreAlignCommon(TextBox tbForUse)
        {
            // Return Color of Last Used TextBox
            if (_tbForUse != null) {
                _tbForUse.BackColor = _TextBoxInactiveBackColor;
            }
            _tbForUse = tbForUse;
        }
        /// <summary>
        /// Runs last in every overload. The snapshot is taken before the optional clear, which is
        /// what lets _Finished(false) undo both the clear and any typing. BringToFront then Visible
        /// then Focus puts the control on top, shows it, and gives it the focus that keyboard
        /// routing through ProcessCmdKey relies on.
        /// </summary>
        private void PostAlignCommon()
        {
            if (_tbForUse != null) {
                _tbForUse.BackColor = _TextBoxActiveBackColor;
                _PreviousValue = _tbForUse.Text;

                if (_ClearOnShow) {
                    _tbForUse.Text = "";
                }
            }

            this.BringToFront();
            this.Visible = true;
            this.Focus();
        }
        /// <summary>
        /// Aligns the keypad's left edge with the target and places it directly above it, or
        /// directly below when _AlignBelowInstead is set. For a target at (100, 200) sized 80x20
        /// and a 300x150 keypad: above gives Y = 50, below gives Y = 220; Left gives X = 100,
        /// Center gives 100 + 40 - 150 = -10, Right gives 100 + 80 - 300 = -120.
        /// </summary>
        private void RunAlignment()
        {
            if (_ForAlignment != null) {
                Point Loc = _ForAlignment.Location;
                // When the target sits in a different container, its location is rebuilt by
                // summing offsets up its parent chain so it can be expressed against this
                // control's parent.
                bool bSame = this.Parent.Equals(_ForAlignment.Parent);
                Point ConvertedLocation = ControlLocationRelativeToParentForm(_ForAlignment, this.Parent);
                if (bSame == false) {
                    Loc = ConvertedLocation;
                }

                int PositionX = Loc.X;
                int PositionY = Loc.Y - this.Size.Height;
                if (_AlignBelowInstead) {
                    PositionY = Loc.Y + _ForAlignment.Size.Height;
                }

                if (_HAlign == HorizontalAlignment.Center) {
                    PositionX = Loc.X + _ForAlignment.Size.Width / 2 - this.Size.Width / 2;
                } else if (_HAlign == HorizontalAlignment.Right) {
                    PositionX = Loc.X + _ForAlignment.Size.Width - this.Size.Width;
                }

                this.Location = new Point(PositionX, PositionY);
            }
        }

        protected void _ClearTextBox()
        {
            if (_tbForUse != null) {
                _tbForUse.Clear();
            }
        }

        /// <summary>
        /// Central input path used both by SendAStroke and by the physical keyboard handlers. It
        /// edits the TextBox for backspace and accepted characters, and it decides whether return
        /// or escape should finish the keypad. Nothing happens to the text when no target is set.
        /// </summary>
        protected void _SendStroke(char key, bool FromKeyboard = false)
        {
            bool bClose = false;
            // KeyString is what gets appended; only a multiline return changes it, to the
            // two-character "\r\n".
            string KeyString = "" + key;
            bool bCloseAccept = false;
            bool bNormalInput = false;

            if (_tbForUse != null) {

                bool IsLetter = IsEnglishLetter(key);
                bool IsNumber = this.IsNumber(key);
                bool IsSymbol = this.IsSymbol(key);

                // Backspace always removes from the end of the text, not at the caret. For
                // "ab\r\n" the two-character line break is removed, giving "ab", so no lone '\r'
                // is left behind.
                if (key == '\b') {
                    if (_tbForUse.Text.Length > 0) {
                        // This removes the last char of a string, accounting for \r\n
                        int RemoveNumber = _tbForUse.Text.EndsWith("" + '\r' + '\n') ? 2 : 1;
                        _tbForUse.Text = _tbForUse.Text.Remove(_tbForUse.Text.Length - RemoveNumber);
                    }
                } else if (AllowLetters && IsLetter) {
                    bNormalInput = true;
                } else if (AllowNumbers && IsNumber) {
                    bNormalInput = true;
                } else if (AllowDecimal && key == '.') {
                    bNormalInput = true;
                } else if (AllowDash && key == '-') {
                    bNormalInput = true;
                } else if (AllowUnderbar && key == '_') {
                    bNormalInput = true;
                } else if (AllowSpace && key == ' ') {
                    bNormalInput = true;
                } else if (AllowExtraSymbols && IsSymbol) {
                    bNormalInput = true;
                } else if (key == '\r') {
                    // Return Key
                    if (_tbForUse.Multiline && AllowReturn) {
                        bNormalInput = true;
                        KeyString = "" + '\r' + '\n';
                    }
                    else {
                        bClose = true;
                        bCloseAccept = true;
                    }
                }
                else if (key == (char)27) {
                    // ESC or X Key
                    if (_tbForUse.Multiline && AllowReturn) {
                        // End Bubble, but don't close
                    }
                    else {
                        bClose = true;
                        bCloseAccept = false;
                    }
                }

                // Check for Max Length Restriction
                int CurrentMax = _tbForUse.MaxLength;
                int CurrentLength = _tbForUse.Text.Length;
                int ProposedLength = CurrentLength + (KeyString ?? "").Length;
                if (ProposedLength > CurrentMax) {
                    bNormalInput = false;
                }

                // The length check above uses the text before this clear, so when the box is
                // already full a dash empties it without inserting the dash.
                if (_NegativeClears && AllowDash && key == '-') {
                    _tbForUse.Text = "";
                }

                if (bNormalInput) {
                    _tbForUse.AppendText(KeyString ?? "");
                }
            }

            KeyPressEventArgs pressevtargs = new KeyPressEventArgs(key);
            KeyEventArgs keyevtargs = new KeyEventArgs((Keys)key);

            // Only strokes flagged as coming from the physical keyboard finish the keypad; a
            // return or escape sent through SendAStroke edits nothing and closes nothing.
            if (FromKeyboard && bClose) {
                this._Finished(bCloseAccept);
            }
        }

        /// <summary>
        /// On cancel the text is reset to the snapshot taken when the keypad was shown; on accept
        /// it stays as typed. It does not change Visible or the TextBox colour.
        /// </summary>
        protected void _Finished(bool Accept)
        {
            if (_tbForUse != null) {
                if (Accept == false) {
                    _tbForUse.Text = _PreviousValue;
                }
            }

            OnCustomFinished(new EventArgs(), Accept);
        }

        /// <summary>
        /// Finish The Keyboard
        /// </summary>
        /// <param name="AcceptValue"></param>
        public void Finish(bool AcceptValue)
        {
            _Finished(AcceptValue);
        }

        /// <summary>
        /// Just Send a Char or Two
        /// </summary>
        /// <param name="key"></param>
        public void SendAStroke(char key)
        {
            _SendStroke(key);
        }


        #region "Locate Control on Parent Code"
        // http://msdn.microsoft.com/en-us/library/system.windows.forms.control.left%28v=vs.71%29.aspx

        /// <summary>
        /// Get a points location relative to a certain parent instead of absolute
        /// </summary>
        /// <param name="c"></param>
        /// <param name="StopWhenReached"></param>
        /// <returns></returns>
        protected static Point ControlLocationRelativeToParentForm(Control c, Control StopWhenReached)
        {
            Point point = Point.Empty;
            Control curr, p1 = c;

            for (curr = c; curr.Parent != null; curr = curr.Parent) {
                if (curr.Equals(StopWhenReached)) {
                    Console.WriteLine("break Control!");
                    break;
                }

                point.Offset(curr.Location);

                p1 = curr;
            }

            return point;
        }

        #endregion


        #endregion


        #region "New Keyboard Code"

        /// <summary>
        /// Return and Space are reported as handled without passing them to the base, so they do
        /// not activate a focused button or other default action. All keys, these included, are
        /// then forwarded to the key-down handler while the control is visible and keyboard use is
        /// allowed.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool bCaptured = false;

            if (keyData == Keys.Return || keyData == Keys.Space) {
                // Capture
                bCaptured = true;
            } else {
                bCaptured = base.ProcessCmdKey(ref msg, keyData);
            }

            if (this.Visible && this._AllowKeyboardUse) {
                // keyData still carries modifier bits; PreviewKeyDownEventArgs separates them, so
                // e.KeyCode is the bare key and e.Shift and e.Control reflect the modifiers.
                this._NumericKeypad_PreviewKeyDown(this, new PreviewKeyDownEventArgs(keyData));
            }

            return bCaptured;
        }

        /// <summary>
        /// Turns a physical key into one character for _SendStroke. Letters are built here, Ctrl+C
        /// copies the whole TextBox text, Ctrl+V is consumed with no effect, and everything else
        /// goes through KeyCodeToPrintableChar. The Allow* filtering is left to _SendStroke.
        /// </summary>
        public void _NumericKeypad_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (_AllowKeyboardUse) {
                char ReceivedChar = (char)0;
                bool bShift = e.Shift;
                bool bAltGrOrCtrl = e.Control;

                // true if Capslock has been toggled
                bool capslockStatus = false;
                capslockStatus = Control.IsKeyLocked(Keys.Capital);

                // only support for A-Z, 0-9
                char txtValue = System.Convert.ToChar((int)e.KeyCode);
                bool IsLetter = (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z);

                // handle letters & numbers; Ctrl+C and Ctrl+V go to the copy and paste branches
                if (IsLetter && !(bAltGrOrCtrl && (e.KeyCode == Keys.C || e.KeyCode == Keys.V))) {
                    // handle Capslock if ON and Shift is Pressed
                    ReceivedChar = bShift ^ capslockStatus ? char.ToUpper(txtValue) : char.ToLower(txtValue);
                } else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                    // new line
                    ReceivedChar = '\r';
                } else if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) {
                    // backspace
                    ReceivedChar = '\b';
                } else if (e.KeyCode == Keys.Escape) {
                    // escape
                    ReceivedChar = (char)27;
                } else if (e.KeyCode == Keys.C && bAltGrOrCtrl) {
                    // copy
                    if (_tbForUse != null && !string.IsNullOrEmpty(_tbForUse.Text)) {
                        Clipboard.SetText(_tbForUse.Text);
                    }
                } else if (e.KeyCode == Keys.V && bAltGrOrCtrl) {
                } else {
                    // Keys with no printable mapping return character 0 and are skipped by the
                    // check below.
                    ReceivedChar = KeyCodeToPrintableChar(e.KeyCode, bShift);
                }

                if (ReceivedChar != 0) {
                    _SendStroke(ReceivedChar, true);
                }
            }
        }

        /// <summary>
        /// Key-down variant that filters against the Allow* flags itself before calling
        /// _SendStroke, so only allowed characters and the control keys reach it.
        /// </summary>
        private void _PrevKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (_AllowKeyboardUse) {
                char ReceivedChar = (char)0;
                bool bShift = e.Shift;

                // true if Capslock has been toggled
                bool capslockStatus = false;
                capslockStatus = Control.IsKeyLocked(Keys.Capital);

                // only support for A-Z, 0-9
                bool IsLetter = (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z);
                bool IsTopRowDigit = (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9);
                bool IsNumPadDigit = (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9);
                // The decimal point counts only without Shift, because Shift on the period key
                // produces '>'.
                bool IsDecimalPoint = (!bShift && (e.KeyCode == Keys.Decimal || e.KeyCode == Keys.OemPeriod));
                bool IsSpace = (e.KeyCode == Keys.Space);
                bool IsDash = (e.KeyCode == Keys.Subtract || (!bShift && e.KeyCode == Keys.OemMinus));
                bool IsUnderbar = (bShift && e.KeyCode == Keys.OemMinus);
                // Symbols here are shifted top-row digits plus the tilde and plus keys; other
                // punctuation keys are not detected by this handler.
                bool IsSymbol = ((bShift && IsTopRowDigit) || e.KeyCode == Keys.Oemtilde || (e.KeyCode == Keys.Oemplus));

                // Keycodes are only An Int32
                int keyCodeValue = (int)e.KeyCode;
                // NumPad0 to NumPad9 have values 96 to 105; subtracting 48 moves them onto the
                // ASCII digits '0' to '9'.
                if (IsNumPadDigit) {
                    keyCodeValue = keyCodeValue - 48;
                }
                char txtValue = System.Convert.ToChar(keyCodeValue);

                // handle letters & numbers
                if (IsLetter) {
                    // handle Capslock if ON and Shift is Pressed
                    txtValue = bShift ^ capslockStatus ? char.ToUpper(txtValue) : char.ToLower(txtValue);
                }

                if (IsSymbol) {
                    // This returns just a char, not the enum
                    txtValue = KeyCodeToPrintableChar(e.KeyCode, bShift);
                }

                if (AllowLetters && IsLetter) {
                    ReceivedChar = txtValue;
                } else if (AllowNumbers && (!bShift && (IsTopRowDigit || IsNumPadDigit))) {
                    ReceivedChar = txtValue;
                } else if (AllowExtraSymbols && IsSymbol) {
                    ReceivedChar = txtValue;
                } else if (AllowDecimal && IsDecimalPoint) {
                    ReceivedChar = '.';
                } else if (AllowDash && IsDash) {
                    ReceivedChar = '-';
                } else if (AllowUnderbar && IsUnderbar) {
                    ReceivedChar = '_';
                } else if (AllowSpace && IsSpace) {
                    // Keys.Space has value 32, so txtValue is already the space character.
                    ReceivedChar = txtValue;
                } else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                    // new line
                    ReceivedChar = '\r';
                } else if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) {
                    // backspace
                    ReceivedChar = '\b';
                } else if (e.KeyCode == Keys.Escape) {
                    // escape
                    ReceivedChar = (char)27;
                } else if (e.KeyCode == Keys.C && e.Control) {
                    // copy
                    if (_tbForUse != null && !string.IsNullOrEmpty(_tbForUse.Text)) {
                        Clipboard.SetText(_tbForUse.Text);
                    }
                } else if (e.KeyCode == Keys.V && e.Control) {
                }

                if (ReceivedChar != 0) {
                    _SendStroke(ReceivedChar, true);
                }
            }
        }

        /// <summary>
        /// Maps a key to the character a US-style layout prints, choosing the shifted glyph when
        /// isShift is true; the numeric keypad digits and operators ignore Shift. Any key not
        /// listed returns character 0, which callers treat as no input.
        /// </summary>
        protected char KeyCodeToPrintableChar(System.Windows.Forms.Keys KeyCode, bool isShift)
        {
            char c = (char)0;
            switch (KeyCode) {
                case Keys.Oemtilde:
                    c = isShift ? '~' : '`';
                    break;
                case Keys.D1:
                    c = isShift ? '!' : '1';
                    break;
                case Keys.D2:
                    c = isShift ? '@' : '2';
                    break;
                case Keys.D3:
                    c = isShift ? '#' : '3';
                    break;
                case Keys.D4:
                    c = isShift ? '$' : '4';
                    break;
                case Keys.D5:
                    c = isShift ? '%' : '5';
                    break;
                case Keys.D6:
                    c = isShift ? '^' : '6';
                    break;
                case Keys.D7:
                    c = isShift ? '&' : '7';
                    break;
                case Keys.D8:
                    c = isShift ? '*' : '8';
                    break;
                case Keys.D9:
                    c = isShift ? '(' : '9';
                    break;
                case Keys.D0:
                    c = isShift ? ')' : '0';
                    break;
                case Keys.OemMinus:
                    c = isShift ? '_' : '-';
                    break;
                case Keys.Oemplus:
                    c = isShift ? '+' : '=';
                    break;
                case Keys.OemOpenBrackets:
                    c = isShift ? '{' : '[';
                    break;
                case Keys.OemCloseBrackets:
                    c = isShift ? '}' : ']';
                    break;
                case Keys.OemPipe:
                    c = isShift ? '|' : '\\';
                    break;
                case Keys.OemSemicolon:
                    c = isShift ? ':' : ';';
                    break;
                case Keys.OemQuotes:
                    c = isShift ? '"' : '\'';
                    break;
                case Keys.Oemcomma:
                    c = isShift ? '<' : ',';
                    break;
                case Keys.OemPeriod:
                    c = isShift ? '>' : '.';
                    break;
                case Keys.OemQuestion:
                    c = isShift ? '?' : '/';
                    break;
                case Keys.NumPad0:
                    c = '0';
                    break;
                case Keys.NumPad1:
                    c = '1';
                    break;
                case Keys.NumPad2:
                    c = '2';
                    break;
                case Keys.NumPad3:
                    c = '3';
                    break;
                case Keys.NumPad4:
                    c = '4';
                    break;
                case Keys.NumPad5:
                    c = '5';
                    break;
                case Keys.NumPad6:
                    c = '6';
                    break;
                case Keys.NumPad7:
                    c = '7';
                    break;
                case Keys.NumPad8:
                    c = '8';
                    break;
                case Keys.NumPad9:
                    c = '9';
                    break;
                case Keys.Divide:
                    c = '/';
                    break;
                case Keys.Multiply:
                    c = '*';
                    break;
                case Keys.Subtract:
                    c = '-';
                    break;
                case Keys.Add:
                    c = '+';
                    break;
                case Keys.Decimal:
                    c = '.';
                    break;
                case Keys.Space:
                    c = ' ';
                    break;
            }
            return c;
        }

        protected bool IsSymbol(char c)
        {
            return arySymbols.Contains(c);
        }

        protected bool IsNumber(char c)
        {
            return aryNumbers.Contains(c);
        }

        /// <summary>
        /// ASCII letters only; accented and other non-English letters return false and are dropped
        /// by the AllowLetters check.
        /// </summary>
        protected bool IsEnglishLetter(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RxKeyboard
            // 
            this.Name = "RxKeyboard";
            this.ResumeLayout(false);

        }

    }

    /// <summary>
    /// Carries the accept flag of a finish: true when return closed the keypad or Finish(true) was
    /// called, false for escape or Finish(false). The parameterless constructor leaves it false.
    /// </summary>
    public class KeyboardFinishedEventArgs : EventArgs
    {
        private bool _AcceptValue = false;

        public bool AcceptValue { get { return _AcceptValue; } }

        public KeyboardFinishedEventArgs()
        {
        }

        public KeyboardFinishedEventArgs(bool TheAcceptValue)
        {
            _AcceptValue = TheAcceptValue;
        }
    }

}
