/*
 * Lets the user enter a duration into four read-only hour, minute, second and millisecond boxes
 * through one shared numeric keypad, and hands it back as a TimeSpan. Values go in through
 * ShowDialog, Seconds, Milliseconds or SelectedTime, all of which split a TimeSpan into the boxes.
 * Reading any of those properties parses the boxes again and clamps the total, first to the
 * caller's limits and then to the fixed 0 to 23:59:59 range. Limits must be set before the form
 * loads, because Load writes them into the limits label only once. Clicking a box rebinds the
 * keypad to that box.
 */
namespace NorvoRo.Dialogs
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class TimePicker : Form
    {
        private readonly IContainer components = null;

        public TimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The hard limits are applied after the user limits, so a user limit outside 0 to 23:59:59
        /// never takes effect.
        /// </summary>
        public static TimeSpan tsHardMax
        {
            get { return new TimeSpan(23, 59, 59); }
        }

        public static TimeSpan tsHardMin
        {
            get { return new TimeSpan(0, 0, 0); }
        }

        public uint Seconds
        {
            // The cast drops any fraction, so a value of 90.5 seconds reads back as 90.
            get { return ((uint)Get_TimeSpan_FromUI().TotalSeconds); }
            set { Set_UI_FromTimeSpan(TimeSpan.FromSeconds(value)); }
        }

        public uint Milliseconds
        {
            get { return ((uint)Get_TimeSpan_FromUI().TotalMilliseconds); }
            set { Set_UI_FromTimeSpan(TimeSpan.FromMilliseconds(value)); }
        }

        public TimeSpan SelectedTime
        {
            get { return Get_TimeSpan_FromUI(); }
            set { Set_UI_FromTimeSpan(value); }
        }

        public TimeSpan tsUserMax
        {
            get { return _tsUserMax; }
            set { _tsUserMax = value; }
        }

        public TimeSpan tsUserMin
        {
            get { return _tsUserMin; }
            set { _tsUserMin = value; }
        }

        public bool ShowMilliseconds
        {
            get { return gbMilliseconds.Visible; }
            set { gbMilliseconds.Visible = value; }
        }

        /// <summary>
        /// A null argument keeps the current value or limit. The initial value is written unclamped
        /// and only clamped when it is read back.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner, TimeSpan? tsInitialValue, TimeSpan? tsMaxValue, TimeSpan? tsMinValue)
        {
            if (tsInitialValue.HasValue)
                Set_UI_FromTimeSpan(tsInitialValue.Value);

            if (tsMaxValue.HasValue)
                tsUserMax = tsMaxValue.Value;

            if (tsMinValue.HasValue)
                tsUserMin = tsMinValue.Value;

            return ShowDialog(owner);
        }

        #region Methods

        // ------------------------------------------------------------------------------------------------
        // Methods
        // ------------------------------------------------------------------------------------------------

        private void dlgTimePicker_Load(object sender, EventArgs e)
        {
            TextBox[] c = new TextBox[] { tbHours, tbMinutes, tbSeconds, tbMilliseconds };
            GroupBox[] g = new GroupBox[] { gbHours, gbMinutes, gbSeconds, gbMilliseconds };

            foreach (TextBox tb in c)
                tb.MouseDown += new MouseEventHandler(tb_MouseDown);

            // Input starts in the smallest unit that is visible: seconds, or milliseconds when
            // that box is shown.
            TextBox tbInitialFocus = tbSeconds;
            if (ShowMilliseconds)
                tbInitialFocus = tbMilliseconds;

            string sLimits = "[Limits]\r\n";
            sLimits += "Max: " + TimeSpanToString(_tsUserMax, ShowMilliseconds) + "\r\n";
            sLimits += "Min: " + TimeSpanToString(_tsUserMin, ShowMilliseconds) + "\r\n";
            lblDurationLimits.Text = sLimits;

            // Hands the keypad the box's own back colour, White from the designer, to use as its
            // inactive colour.
            smallNumericKeypad1.TextBoxInactiveBackColor = tbInitialFocus.BackColor;
            smallNumericKeypad1.ShowThisKeypad(tbInitialFocus);
        }

        /// <summary>
        /// Picks the shortest layout that still shows the largest non-zero unit, with zero-padded
        /// fields and a trailing space. For example, 1:02:03 gives "01h 02m 03s " and 0:05:07 gives
        /// "05m 07s ".
        /// </summary>
        public static string TimeSpanToString(TimeSpan ts, bool IncludeMilliseconds = false)
        {
            string f = "";
            if (ts.Days >= 1) { f = "dd'd 'hh'h 'mm'm 'ss's '"; }
            else if (ts.Hours >= 1) { f = "hh'h 'mm'm 'ss's '"; }
            else { f = "mm'm 'ss's '"; }

            if (IncludeMilliseconds) { f += "fff'ms '"; }

            return ts.ToString(f);
        }

        private void tb_MouseDown(object sender, MouseEventArgs e)
        {
            // Update the keypad
            smallNumericKeypad1.ShowThisKeypad(sender as TextBox);
        }

        /// <summary>
        /// Writes the individual components rather than the totals, so days are dropped: 1.02:03:04
        /// shows as 2, 3 and 4.
        /// </summary>
        private void Set_UI_FromTimeSpan(TimeSpan ts)
        {
            uint h = (uint)ts.Hours;
            uint m = (uint)ts.Minutes;
            uint s = (uint)ts.Seconds;
            uint ms = (uint)ts.Milliseconds;

            tbHours.Text = h.ToString();
            tbMinutes.Text = m.ToString();
            tbSeconds.Text = s.ToString();
            tbMilliseconds.Text = ms.ToString();
        }

        /// <summary>
        /// Each box is parsed on its own, and empty or non-numeric text counts as 0. Boxes are not
        /// range-limited. For example, 1 h, 90 min and 5 s give 5 + 3600 + 5400 = 9005 s, which is
        /// 2:30:05.
        /// </summary>
        private TimeSpan Get_TimeSpan_FromUI()
        {
            uint uHours = 0;
            if (!UInt32.TryParse(tbHours.Text, out uHours))
                uHours = 0;

            uint uMinutes = 0;
            if (!UInt32.TryParse(tbMinutes.Text, out uMinutes))
                uMinutes = 0;

            uint uSeconds = 0;
            if (!UInt32.TryParse(tbSeconds.Text, out uSeconds))
                uSeconds = 0;

            uint uMilliseconds = 0;
            if (!UInt32.TryParse(tbMilliseconds.Text, out uMilliseconds))
                uMilliseconds = 0;

            // Add Hours and Minutes to Seconds
            uSeconds += (uHours * 60 * 60);
            uSeconds += (uMinutes * 60);

            // Now add the seconds to the milliseconds
            TimeSpan ts = TimeSpan.FromMilliseconds(uMilliseconds + (uSeconds * 1000));

            // Clamp order matters: the user minimum is applied after the user maximum, so it wins
            // if the two conflict, and the hard range wins over both.
            if (ts > _tsUserMax)
                ts = _tsUserMax;

            if (ts < _tsUserMin)
                ts = _tsUserMin;

            if (ts > tsHardMax)
                ts = tsHardMax;

            if (ts < tsHardMin)
                ts = tsHardMin;

            return ts;
        }

        #endregion
        #region EventCode

        // ------------------------------------------------------------------------------------------------
        // Event Code
        // ------------------------------------------------------------------------------------------------

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close makes ShowDialog return Cancel.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // Returns OK. The caller then reads SelectedTime, which clamps at that point.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// By default the user limits equal the hard limits, so with no caller limits the clamp is
        /// only 0 to 23:59:59.
        /// </summary>
        private TimeSpan _tsUserMax = TimePicker.tsHardMax;
        private TimeSpan _tsUserMin = TimePicker.tsHardMin;

        private void btClear_Click(object sender, EventArgs e)
        {
            // Update the display
            tbHours.Text = "";
            // Empty boxes parse as 0, so reading the value right after Clear gives zero raised to
            // tsUserMin.
            tbMinutes.Text = "";
            tbSeconds.Text = "";
            tbMilliseconds.Text = "";

            // Update the keypad
            TextBox tbInitialFocus = tbSeconds;
            if (ShowMilliseconds)
                tbInitialFocus = tbMilliseconds;

            // Rebinds the keypad the same way Load does, so input resumes in the smallest visible
            // unit.
            smallNumericKeypad1.ShowThisKeypad(tbInitialFocus);
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private CustomControls.SmallNumericKeypad smallNumericKeypad1;
        private GroupBox gbHours;
        private TextBox tbHours;
        private GroupBox gbMinutes;
        private TextBox tbMinutes;
        private GroupBox gbSeconds;
        private TextBox tbSeconds;
        private Button btOK;
        private Button btCancel;
        private GroupBox gbMilliseconds;
        private TextBox tbMilliseconds;
        private Label lblDurationLimits;
        private Button btClear;

        #endregion

        #region WindowsDesigner

        private void InitializeComponent()
        {
            this.gbHours = new GroupBox();
            this.tbHours = new TextBox();
            this.gbMinutes = new GroupBox();
            this.tbMinutes = new TextBox();
            this.gbSeconds = new GroupBox();
            this.btClear = new Button();
            this.tbSeconds = new TextBox();
            this.btOK = new Button();
            this.btCancel = new Button();
            this.gbMilliseconds = new GroupBox();
            this.tbMilliseconds = new TextBox();
            this.lblDurationLimits = new Label();
            this.smallNumericKeypad1 = new CustomControls.SmallNumericKeypad();
            this.gbHours.SuspendLayout();
            this.gbMinutes.SuspendLayout();
            this.gbSeconds.SuspendLayout();
            this.gbMilliseconds.SuspendLayout();
            SuspendLayout();

            this.gbHours.Controls.Add(this.tbHours);
            this.gbHours.Location = new System.Drawing.Point(12, 24);
            this.gbHours.Name = "gbHours";
            this.gbHours.Size = new System.Drawing.Size(100, 67);
            this.gbHours.TabIndex = 1;
            this.gbHours.TabStop = false;
            this.gbHours.Text = "Hours";

            this.tbHours.BackColor = System.Drawing.Color.White;
            this.tbHours.Dock = DockStyle.Fill;
            this.tbHours.Location = new System.Drawing.Point(3, 27);
            this.tbHours.Name = "tbHours";
            this.tbHours.ReadOnly = true;
            this.tbHours.Size = new System.Drawing.Size(94, 31);
            this.tbHours.TabIndex = 0;

            // 
            // gbMinutes
            // 
            this.gbMinutes.Controls.Add(this.tbMinutes);
            this.gbMinutes.Location = new System.Drawing.Point(118, 24);
            this.gbMinutes.Name = "gbMinutes";
            this.gbMinutes.Size = new System.Drawing.Size(100, 67);
            this.gbMinutes.TabIndex = 2;
            this.gbMinutes.TabStop = false;
            this.gbMinutes.Text = "Minutes";
            // 
            // tbMinutes
            // 
            this.tbMinutes.BackColor = System.Drawing.Color.White;
            this.tbMinutes.Dock = DockStyle.Fill;
            this.tbMinutes.Location = new System.Drawing.Point(3, 27);
            this.tbMinutes.Name = "tbMinutes";
            this.tbMinutes.ReadOnly = true;
            this.tbMinutes.Size = new System.Drawing.Size(94, 31);
            this.tbMinutes.TabIndex = 0;
            // 
            // gbSeconds
            // 
            this.gbSeconds.Controls.Add(this.btClear);
            this.gbSeconds.Controls.Add(this.tbSeconds);
            this.gbSeconds.Location = new System.Drawing.Point(224, 24);
            this.gbSeconds.Name = "gbSeconds";
            this.gbSeconds.Size = new System.Drawing.Size(117, 67);
            this.gbSeconds.TabIndex = 3;
            this.gbSeconds.TabStop = false;
            this.gbSeconds.Text = "Seconds";
            // 
            // btClear
            // 
            this.btClear.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btClear.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClear.Location = new System.Drawing.Point(97, 1);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(20, 20);
            this.btClear.TabIndex = 7;
            this.btClear.Text = "C";
            this.btClear.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(btClear_Click);

            // 
            // tbSeconds
            // 
            this.tbSeconds.BackColor = System.Drawing.Color.White;
            this.tbSeconds.Dock = DockStyle.Fill;
            this.tbSeconds.Location = new System.Drawing.Point(3, 27);
            this.tbSeconds.Name = "tbSeconds";
            this.tbSeconds.ReadOnly = true;
            this.tbSeconds.Size = new System.Drawing.Size(111, 31);
            this.tbSeconds.TabIndex = 0;
            // 
            // btOK
            // 
            this.btOK.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
            this.btOK.Location = new System.Drawing.Point(338, 293);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(100, 50);
            this.btOK.TabIndex = 5;
            this.btOK.Text = "Ok";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
            this.btCancel.Location = new System.Drawing.Point(338, 241);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(100, 50);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(btCancel_Click);
            // 
            // gbMilliseconds
            // 
            this.gbMilliseconds.Controls.Add(this.tbMilliseconds);
            this.gbMilliseconds.Location = new System.Drawing.Point(285, 97);
            this.gbMilliseconds.Name = "gbMilliseconds";
            this.gbMilliseconds.Size = new System.Drawing.Size(153, 63);
            this.gbMilliseconds.TabIndex = 6;
            this.gbMilliseconds.TabStop = false;
            this.gbMilliseconds.Text = "Milliseconds";
            this.gbMilliseconds.Visible = false;
            // 
            // tbMilliseconds
            // 
            this.tbMilliseconds.BackColor = System.Drawing.Color.White;
            this.tbMilliseconds.Dock = DockStyle.Fill;
            this.tbMilliseconds.Location = new System.Drawing.Point(3, 27);
            this.tbMilliseconds.Name = "tbMilliseconds";
            this.tbMilliseconds.ReadOnly = true;
            this.tbMilliseconds.Size = new System.Drawing.Size(147, 31);
            this.tbMilliseconds.TabIndex = 0;
            // 
            // lblDurationLimits
            // 
            this.lblDurationLimits.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDurationLimits.Location = new System.Drawing.Point(249, 163);
            this.lblDurationLimits.Name = "lblDurationLimits";
            this.lblDurationLimits.Size = new System.Drawing.Size(189, 75);
            this.lblDurationLimits.TabIndex = 54;
            this.lblDurationLimits.Text = "Max Duration: ";

            this.smallNumericKeypad1.AllowDash = false;
            this.smallNumericKeypad1.AllowDecimal = false;
            this.smallNumericKeypad1.AllowExtraSymbols = false;
            this.smallNumericKeypad1.AllowLetters = false;
            this.smallNumericKeypad1.AllowNumbers = true;
            this.smallNumericKeypad1.AllowReturn = false;
            this.smallNumericKeypad1.AllowSpace = false;
            this.smallNumericKeypad1.AllowUnderbar = false;
            this.smallNumericKeypad1.ClearOnShow = false;
            this.smallNumericKeypad1.JitterbugLayout = true;
            this.smallNumericKeypad1.Location = new System.Drawing.Point(12, 113);
            this.smallNumericKeypad1.Name = "smallNumericKeypad1";
            this.smallNumericKeypad1.Size = new System.Drawing.Size(240, 240);
            this.smallNumericKeypad1.TabIndex = 0;
            this.smallNumericKeypad1.TextBoxForUse = null;
            this.smallNumericKeypad1.TextBoxInactiveBackColor = System.Drawing.Color.Empty;
            this.smallNumericKeypad1.VisibleDecimal = false;
            this.smallNumericKeypad1.VisibleEnter = false;
            this.smallNumericKeypad1.VisibleEscape = false;

            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(450, 355);
            this.Controls.Add(this.lblDurationLimits);
            this.Controls.Add(this.gbMilliseconds);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.gbSeconds);
            this.Controls.Add(this.gbMinutes);
            this.Controls.Add(this.gbHours);
            this.Controls.Add(this.smallNumericKeypad1);
            this.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimePicker";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Time Selection";
            this.Load += new System.EventHandler(dlgTimePicker_Load);
            this.gbHours.ResumeLayout(false);
            this.gbHours.PerformLayout();
            this.gbMinutes.ResumeLayout(false);
            this.gbMinutes.PerformLayout();
            this.gbSeconds.ResumeLayout(false);
            this.gbSeconds.PerformLayout();
            this.gbMilliseconds.ResumeLayout(false);
            this.gbMilliseconds.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
