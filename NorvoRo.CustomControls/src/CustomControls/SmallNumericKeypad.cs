/*
 * A numeric keypad control built on RxKeyboard, with fifteen buttons created in
 * InitializeComponent. The constructor connects every button except Enter, Backspace and Esc to
 * one shared click handler and stores those buttons in btKeys. That handler sends the first
 * character of the clicked button's text. Backspace sends '\b', Enter sends '\r' and then finishes
 * with true, and Esc finishes with false without sending a stroke. JitterbugMode runs on Load and
 * moves the keys between a spaced grid and a packed grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorvoRo.CustomControls
{
    public class SmallNumericKeypad : RxKeyboard
    {
        private Button btClose2;
        private Button btEnterKey2;
        private Button btBackspaceKey2;
        private Button btDecimalKey;
        private Button btZeroKey;
        private Button btTwoKey;
        private Button btThreeKey;
        private Button btOneKey;
        private Button btFiveKey;
        private Button btSixKey;
        private Button btFourKey;
        private Button btEightKey;
        private Button btNineKey;
        private Button btSevenKey;
        private Button btDash;

        /// <summary>
        /// Each Visible property reads and writes one button's Visible flag directly, so hiding
        /// Enter removes the only key here that finishes with true.
        /// </summary>
        public bool VisibleEnter
        {
            get => btEnterKey2.Visible;
            set => btEnterKey2.Visible = value;
        }

        public bool VisibleEscape
        {
            get => btClose2.Visible;
            set => btClose2.Visible = value;
        }

        public bool VisibleDecimal
        {
            get => btDecimalKey.Visible;
            set => btDecimalKey.Visible = value;
        }

        public bool VisibleDash
        {
            get => btDash.Visible;
            set => btDash.Visible = value;
        }

        private System.ComponentModel.IContainer components = null;

        public SmallNumericKeypad()
        {
            InitializeComponent();
            AllowLetters = false; AllowSpace = false;
            AllowDash = false;AllowUnderbar = false;

            // Any button added in the designer joins this list automatically unless it is one of
            // the three command keys.
            var bl = new List<Button>();
            foreach (Control c in this.Controls)
            {
                var b = c as Button;
                if (b != null && b != btEnterKey2 && b != btBackspaceKey2 && b != btClose2)
                {
                    b.Click += new EventHandler(btKey_Click);
                    bl.Add(b);
                }
            }
            btKeys = bl.ToArray();
        }
        private void SmallNumericKeypad_Load(object sender, EventArgs e)
        {
            // The designer positions already match the spaced layout, so this call changes
            // positions only when _CurrentJitter is false; it also widens the control from 236 to
            // 240.
            JitterbugMode(_CurrentJitter);
        }

        /// <summary>
        /// Keys are 50 pixels square. The 60 pitch leaves a 10-pixel gap, and the 50 pitch leaves
        /// none. Seven is not moved here.
        /// </summary>
        protected override void JitterbugMode(bool Jitter)
        {
            if (Jitter)
            {
                // The packed grid spans only 200 pixels, yet the size stays 240 in both layouts.
                Size = new System.Drawing.Size(240, 240);
                btEightKey.Location = new System.Drawing.Point(60, 0);
                btNineKey.Location = new System.Drawing.Point(120, 0);
                btBackspaceKey2.Location = new System.Drawing.Point(180, 0);
                btFourKey.Location = new System.Drawing.Point(0, 60);
                btFiveKey.Location = new System.Drawing.Point(60, 60);
                btSixKey.Location = new System.Drawing.Point(120, 60);
                // Esc is 40 square, so offsetting it by 5 from the 180,60 cell centres it in that
                // 50-pixel cell.
                btClose2.Location = new System.Drawing.Point(185, 65);
                btOneKey.Location = new System.Drawing.Point(0, 120);
                btTwoKey.Location = new System.Drawing.Point(60, 120);
                btThreeKey.Location = new System.Drawing.Point(120, 120);
                // Enter is 50 by 100, so it covers two rows: y 120 to 220 here, and 100 to 200 in
                // the packed layout.
                btEnterKey2.Location = new System.Drawing.Point(180, 120);
                btZeroKey.Location = new System.Drawing.Point(0, 180);
                btDecimalKey.Location = new System.Drawing.Point(120, 180);
                btDash.Location = new System.Drawing.Point(60, 180);
            }
            else
            {
                Size = new System.Drawing.Size(240, 240);
                btEightKey.Location = new System.Drawing.Point(50, 0);
                btNineKey.Location = new System.Drawing.Point(100, 0);
                btBackspaceKey2.Location = new System.Drawing.Point(150, 0);
                btFourKey.Location = new System.Drawing.Point(0, 50);
                btFiveKey.Location = new System.Drawing.Point(50, 50);
                btSixKey.Location = new System.Drawing.Point(100, 50);
                btClose2.Location = new System.Drawing.Point(155, 55);
                btOneKey.Location = new System.Drawing.Point(0, 100);
                btTwoKey.Location = new System.Drawing.Point(50, 100);
                btThreeKey.Location = new System.Drawing.Point(100, 100);
                btEnterKey2.Location = new System.Drawing.Point(150, 100);
                btZeroKey.Location = new System.Drawing.Point(0, 150);
                btDecimalKey.Location = new System.Drawing.Point(100, 150);
                btDash.Location = new System.Drawing.Point(50, 150);
            }
        }
        private void btKey_Click(object sender, EventArgs e)
        {
            var b = sender as Button;
            // A button with empty text sends nothing, because Text[0] would throw on an empty
            // string.
            if (b != null && b.Text.Length > 0)
            {
                _SendStroke(b.Text[0], false);
            }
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
            // The carriage return is sent before finishing, so the receiver gets the stroke while
            // the keypad is still active.
            _SendStroke('\r', false);
            _Finished(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// With AutoScaleMode set to None, the pixel positions below and in JitterbugMode are used
        /// unscaled.
        /// </summary>
        private void InitializeComponent()
        {
            this.btClose2 = new System.Windows.Forms.Button();
            this.btEnterKey2 = new System.Windows.Forms.Button();
            this.btBackspaceKey2 = new System.Windows.Forms.Button();
            this.btDecimalKey = new System.Windows.Forms.Button();
            this.btZeroKey = new System.Windows.Forms.Button();
            this.btTwoKey = new System.Windows.Forms.Button();
            this.btThreeKey = new System.Windows.Forms.Button();
            this.btOneKey = new System.Windows.Forms.Button();
            this.btFiveKey = new System.Windows.Forms.Button();
            this.btSixKey = new System.Windows.Forms.Button();
            this.btFourKey = new System.Windows.Forms.Button();
            this.btEightKey = new System.Windows.Forms.Button();
            this.btNineKey = new System.Windows.Forms.Button();
            this.btSevenKey = new System.Windows.Forms.Button();
            this.btDash = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btClose2
            // 
            this.btClose2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose2.Location = new System.Drawing.Point(185, 65);
            this.btClose2.Margin = new System.Windows.Forms.Padding(0);
            this.btClose2.Name = "btClose2";
            this.btClose2.Size = new System.Drawing.Size(40, 40);
            this.btClose2.TabIndex = 89;
            this.btClose2.Text = "Esc";
            this.btClose2.UseVisualStyleBackColor = true;
            this.btClose2.Click += new System.EventHandler(this.btClose2_Click);
            // 
            // btEnterKey2
            // 
            this.btEnterKey2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btEnterKey2.Location = new System.Drawing.Point(180, 120);
            this.btEnterKey2.Margin = new System.Windows.Forms.Padding(0);
            this.btEnterKey2.Name = "btEnterKey2";
            this.btEnterKey2.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.btEnterKey2.Size = new System.Drawing.Size(50, 100);
            this.btEnterKey2.TabIndex = 88;
            this.btEnterKey2.Text = "Enter";
            this.btEnterKey2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btEnterKey2.UseVisualStyleBackColor = true;
            this.btEnterKey2.Click += new System.EventHandler(this.btEnterKey2_Click);
            // 
            // btBackspaceKey2
            // 
            this.btBackspaceKey2.Location = new System.Drawing.Point(180, 0);
            this.btBackspaceKey2.Margin = new System.Windows.Forms.Padding(0);
            this.btBackspaceKey2.Name = "btBackspaceKey2";
            this.btBackspaceKey2.Size = new System.Drawing.Size(50, 50);
            this.btBackspaceKey2.TabIndex = 87;
            this.btBackspaceKey2.Text = "<-";
            this.btBackspaceKey2.UseVisualStyleBackColor = true;
            this.btBackspaceKey2.Click += new System.EventHandler(this.btBackspaceKey2_Click);
            // 
            // btDecimalKey
            // 
            this.btDecimalKey.Location = new System.Drawing.Point(120, 180);
            this.btDecimalKey.Margin = new System.Windows.Forms.Padding(0);
            this.btDecimalKey.Name = "btDecimalKey";
            this.btDecimalKey.Size = new System.Drawing.Size(50, 50);
            this.btDecimalKey.TabIndex = 86;
            this.btDecimalKey.Text = ".";
            this.btDecimalKey.UseVisualStyleBackColor = true;
            // 
            // btZeroKey
            // 
            this.btZeroKey.Location = new System.Drawing.Point(0, 180);
            this.btZeroKey.Margin = new System.Windows.Forms.Padding(0);
            this.btZeroKey.Name = "btZeroKey";
            this.btZeroKey.Size = new System.Drawing.Size(50, 50);
            this.btZeroKey.TabIndex = 85;
            this.btZeroKey.Text = "0";
            this.btZeroKey.UseVisualStyleBackColor = true;
            // 
            // btTwoKey
            // 
            this.btTwoKey.Location = new System.Drawing.Point(60, 120);
            this.btTwoKey.Margin = new System.Windows.Forms.Padding(0);
            this.btTwoKey.Name = "btTwoKey";
            this.btTwoKey.Size = new System.Drawing.Size(50, 50);
            this.btTwoKey.TabIndex = 84;
            this.btTwoKey.Text = "2";
            this.btTwoKey.UseVisualStyleBackColor = true;
            // 
            // btThreeKey
            // 
            this.btThreeKey.Location = new System.Drawing.Point(120, 120);
            this.btThreeKey.Margin = new System.Windows.Forms.Padding(0);
            this.btThreeKey.Name = "btThreeKey";
            this.btThreeKey.Size = new System.Drawing.Size(50, 50);
            this.btThreeKey.TabIndex = 83;
            this.btThreeKey.Text = "3";
            this.btThreeKey.UseVisualStyleBackColor = true;
            // 
            // btOneKey
            // 
            this.btOneKey.Location = new System.Drawing.Point(0, 120);
            this.btOneKey.Margin = new System.Windows.Forms.Padding(0);
            this.btOneKey.Name = "btOneKey";
            this.btOneKey.Size = new System.Drawing.Size(50, 50);
            this.btOneKey.TabIndex = 82;
            this.btOneKey.Text = "1";
            this.btOneKey.UseVisualStyleBackColor = true;
            // 
            // btFiveKey
            // 
            this.btFiveKey.Location = new System.Drawing.Point(60, 60);
            this.btFiveKey.Margin = new System.Windows.Forms.Padding(0);
            this.btFiveKey.Name = "btFiveKey";
            this.btFiveKey.Size = new System.Drawing.Size(50, 50);
            this.btFiveKey.TabIndex = 81;
            this.btFiveKey.Text = "5";
            this.btFiveKey.UseVisualStyleBackColor = true;
            // 
            // btSixKey
            // 
            this.btSixKey.Location = new System.Drawing.Point(120, 60);
            this.btSixKey.Margin = new System.Windows.Forms.Padding(0);
            this.btSixKey.Name = "btSixKey";
            this.btSixKey.Size = new System.Drawing.Size(50, 50);
            this.btSixKey.TabIndex = 80;
            this.btSixKey.Text = "6";
            this.btSixKey.UseVisualStyleBackColor = true;
            // 
            // btFourKey
            // 
            this.btFourKey.Location = new System.Drawing.Point(0, 60);
            this.btFourKey.Margin = new System.Windows.Forms.Padding(0);
            this.btFourKey.Name = "btFourKey";
            this.btFourKey.Size = new System.Drawing.Size(50, 50);
            this.btFourKey.TabIndex = 79;
            this.btFourKey.Text = "4";
            this.btFourKey.UseVisualStyleBackColor = true;
            // 
            // btEightKey
            // 
            this.btEightKey.Location = new System.Drawing.Point(60, 0);
            this.btEightKey.Margin = new System.Windows.Forms.Padding(0);
            this.btEightKey.Name = "btEightKey";
            this.btEightKey.Size = new System.Drawing.Size(50, 50);
            this.btEightKey.TabIndex = 78;
            this.btEightKey.Text = "8";
            this.btEightKey.UseVisualStyleBackColor = true;
            // 
            // btNineKey
            // 
            this.btNineKey.Location = new System.Drawing.Point(120, 0);
            this.btNineKey.Margin = new System.Windows.Forms.Padding(0);
            this.btNineKey.Name = "btNineKey";
            this.btNineKey.Size = new System.Drawing.Size(50, 50);
            this.btNineKey.TabIndex = 77;
            this.btNineKey.Text = "9";
            this.btNineKey.UseVisualStyleBackColor = true;
            // 
            // btSevenKey
            // 
            this.btSevenKey.Location = new System.Drawing.Point(0, 0);
            this.btSevenKey.Margin = new System.Windows.Forms.Padding(0);
            this.btSevenKey.Name = "btSevenKey";
            this.btSevenKey.Size = new System.Drawing.Size(50, 50);
            this.btSevenKey.TabIndex = 76;
            this.btSevenKey.Text = "7";
            this.btSevenKey.UseVisualStyleBackColor = true;
            // 
            // btDash
            // 
            this.btDash.Location = new System.Drawing.Point(60, 180);
            this.btDash.Margin = new System.Windows.Forms.Padding(0);
            this.btDash.Name = "btDash";
            this.btDash.Size = new System.Drawing.Size(50, 50);
            this.btDash.TabIndex = 90;
            this.btDash.Text = "-";
            this.btDash.UseVisualStyleBackColor = true;
            // 
            // SmallNumericKeypad
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btDash);
            this.Controls.Add(this.btClose2);
            this.Controls.Add(this.btEnterKey2);
            this.Controls.Add(this.btBackspaceKey2);
            this.Controls.Add(this.btDecimalKey);
            this.Controls.Add(this.btZeroKey);
            this.Controls.Add(this.btTwoKey);
            this.Controls.Add(this.btThreeKey);
            this.Controls.Add(this.btOneKey);
            this.Controls.Add(this.btFiveKey);
            this.Controls.Add(this.btSixKey);
            this.Controls.Add(this.btFourKey);
            this.Controls.Add(this.btEightKey);
            this.Controls.Add(this.btNineKey);
            this.Controls.Add(this.btSevenKey);
            this.Name = "SmallNumericKeypad";
            this.Size = new System.Drawing.Size(236, 240);
            this.Load += new System.EventHandler(this.SmallNumericKeypad_Load);
            this.ResumeLayout(false);

        }
    }
}
