namespace NorvoRo.CustomControls
{
    partial class NumericKeypad
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btSevenKey = new System.Windows.Forms.Button();
            btNineKey = new System.Windows.Forms.Button();
            btEightKey = new System.Windows.Forms.Button();
            btFiveKey = new System.Windows.Forms.Button();
            btSixKey = new System.Windows.Forms.Button();
            btFourKey = new System.Windows.Forms.Button();
            btTwoKey = new System.Windows.Forms.Button();
            btThreeKey = new System.Windows.Forms.Button();
            btOneKey = new System.Windows.Forms.Button();
            btZeroKey = new System.Windows.Forms.Button();
            btDecimalKey = new System.Windows.Forms.Button();
            btBackspaceKey = new System.Windows.Forms.Button();
            btEnterKey = new System.Windows.Forms.Button();
            btClose = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // btSevenKey
            // 
            btSevenKey.Location = new System.Drawing.Point(0, 0);
            btSevenKey.Margin = new System.Windows.Forms.Padding(0);
            btSevenKey.Name = "btSevenKey";
            btSevenKey.Size = new System.Drawing.Size(75, 75);
            btSevenKey.TabIndex = 0;
            btSevenKey.Text = "7";
            btSevenKey.UseVisualStyleBackColor = true;
            btSevenKey.Click += new System.EventHandler(btSevenKey_Click);
            // 
            // btNineKey
            // 
            btNineKey.Location = new System.Drawing.Point(200, 0);
            btNineKey.Margin = new System.Windows.Forms.Padding(0);
            btNineKey.Name = "btNineKey";
            btNineKey.Size = new System.Drawing.Size(75, 75);
            btNineKey.TabIndex = 1;
            btNineKey.Text = "9";
            btNineKey.UseVisualStyleBackColor = true;
            btNineKey.Click += new System.EventHandler(btNineKey_Click);
            // 
            // btEightKey
            // 
            btEightKey.Location = new System.Drawing.Point(100, 0);
            btEightKey.Margin = new System.Windows.Forms.Padding(0);
            btEightKey.Name = "btEightKey";
            btEightKey.Size = new System.Drawing.Size(75, 75);
            btEightKey.TabIndex = 2;
            btEightKey.Text = "8";
            btEightKey.UseVisualStyleBackColor = true;
            btEightKey.Click += new System.EventHandler(btEightKey_Click);
            // 
            // btFiveKey
            // 
            btFiveKey.Location = new System.Drawing.Point(100, 100);
            btFiveKey.Margin = new System.Windows.Forms.Padding(0);
            btFiveKey.Name = "btFiveKey";
            btFiveKey.Size = new System.Drawing.Size(75, 75);
            btFiveKey.TabIndex = 5;
            btFiveKey.Text = "5";
            btFiveKey.UseVisualStyleBackColor = true;
            btFiveKey.Click += new System.EventHandler(btFiveKey_Click);
            // 
            // btSixKey
            // 
            btSixKey.Location = new System.Drawing.Point(200, 100);
            btSixKey.Margin = new System.Windows.Forms.Padding(0);
            btSixKey.Name = "btSixKey";
            btSixKey.Size = new System.Drawing.Size(75, 75);
            btSixKey.TabIndex = 4;
            btSixKey.Text = "6";
            btSixKey.UseVisualStyleBackColor = true;
            btSixKey.Click += new System.EventHandler(btSixKey_Click);
            // 
            // btFourKey
            // 
            btFourKey.Location = new System.Drawing.Point(0, 100);
            btFourKey.Margin = new System.Windows.Forms.Padding(0);
            btFourKey.Name = "btFourKey";
            btFourKey.Size = new System.Drawing.Size(75, 75);
            btFourKey.TabIndex = 3;
            btFourKey.Text = "4";
            btFourKey.UseVisualStyleBackColor = true;
            btFourKey.Click += new System.EventHandler(btFourKey_Click);
            // 
            // btTwoKey
            // 
            btTwoKey.Location = new System.Drawing.Point(100, 200);
            btTwoKey.Margin = new System.Windows.Forms.Padding(0);
            btTwoKey.Name = "btTwoKey";
            btTwoKey.Size = new System.Drawing.Size(75, 75);
            btTwoKey.TabIndex = 8;
            btTwoKey.Text = "2";
            btTwoKey.UseVisualStyleBackColor = true;
            btTwoKey.Click += new System.EventHandler(btTwoKey_Click);
            // 
            // btThreeKey
            // 
            btThreeKey.Location = new System.Drawing.Point(200, 200);
            btThreeKey.Margin = new System.Windows.Forms.Padding(0);
            btThreeKey.Name = "btThreeKey";
            btThreeKey.Size = new System.Drawing.Size(75, 75);
            btThreeKey.TabIndex = 7;
            btThreeKey.Text = "3";
            btThreeKey.UseVisualStyleBackColor = true;
            btThreeKey.Click += new System.EventHandler(btThreeKey_Click);
            // 
            // btOneKey
            // 
            btOneKey.Location = new System.Drawing.Point(0, 200);
            btOneKey.Margin = new System.Windows.Forms.Padding(0);
            btOneKey.Name = "btOneKey";
            btOneKey.Size = new System.Drawing.Size(75, 75);
            btOneKey.TabIndex = 6;
            btOneKey.Text = "1";
            btOneKey.UseVisualStyleBackColor = true;
            btOneKey.Click += new System.EventHandler(btOneKey_Click);
            // 
            // btZeroKey
            // 
            btZeroKey.Location = new System.Drawing.Point(0, 300);
            btZeroKey.Margin = new System.Windows.Forms.Padding(0);
            btZeroKey.Name = "btZeroKey";
            btZeroKey.Size = new System.Drawing.Size(175, 75);
            btZeroKey.TabIndex = 9;
            btZeroKey.Text = "0";
            btZeroKey.UseVisualStyleBackColor = true;
            btZeroKey.Click += new System.EventHandler(btZeroKey_Click);
            // 
            // btDecimalKey
            // 
            btDecimalKey.Location = new System.Drawing.Point(200, 300);
            btDecimalKey.Margin = new System.Windows.Forms.Padding(0);
            btDecimalKey.Name = "btDecimalKey";
            btDecimalKey.Size = new System.Drawing.Size(75, 75);
            btDecimalKey.TabIndex = 10;
            btDecimalKey.Text = ".";
            btDecimalKey.UseVisualStyleBackColor = true;
            btDecimalKey.Click += new System.EventHandler(btDecimalKey_Click);
            // 
            // btBackspaceKey
            // 
            btBackspaceKey.Location = new System.Drawing.Point(300, 0);
            btBackspaceKey.Margin = new System.Windows.Forms.Padding(0);
            btBackspaceKey.Name = "btBackspaceKey";
            btBackspaceKey.Size = new System.Drawing.Size(75, 75);
            btBackspaceKey.TabIndex = 11;
            btBackspaceKey.Text = "<-";
            btBackspaceKey.UseVisualStyleBackColor = true;
            btBackspaceKey.Click += new System.EventHandler(btBackspaceKey_Click);
            // 
            // btEnterKey
            // 
            btEnterKey.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btEnterKey.Location = new System.Drawing.Point(300, 200);
            btEnterKey.Margin = new System.Windows.Forms.Padding(0);
            btEnterKey.Name = "btEnterKey";
            btEnterKey.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            btEnterKey.Size = new System.Drawing.Size(75, 175);
            btEnterKey.TabIndex = 12;
            btEnterKey.Text = "Enter";
            btEnterKey.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            btEnterKey.UseVisualStyleBackColor = true;
            btEnterKey.Click += new System.EventHandler(btEnterKey_Click);
            // 
            // btClose
            // 
            btClose.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            btClose.Location = new System.Drawing.Point(312, 112);
            btClose.Margin = new System.Windows.Forms.Padding(0);
            btClose.Name = "btClose";
            btClose.Size = new System.Drawing.Size(50, 50);
            btClose.TabIndex = 13;
            btClose.Text = "Esc";
            btClose.UseVisualStyleBackColor = true;
            btClose.Click += new System.EventHandler(btClose_Click);
            // 
            // NumericKeypad
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            Controls.Add(btClose);
            Controls.Add(btEnterKey);
            Controls.Add(btBackspaceKey);
            Controls.Add(btDecimalKey);
            Controls.Add(btZeroKey);
            Controls.Add(btTwoKey);
            Controls.Add(btThreeKey);
            Controls.Add(btOneKey);
            Controls.Add(btFiveKey);
            Controls.Add(btSixKey);
            Controls.Add(btFourKey);
            Controls.Add(btEightKey);
            Controls.Add(btNineKey);
            Controls.Add(btSevenKey);
            DoubleBuffered = true;
            Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            MaximumSize = new System.Drawing.Size(400, 400);
            MinimumSize = new System.Drawing.Size(200, 200);
            Name = "NumericKeypad";
            Size = new System.Drawing.Size(375, 375);
            Load += new System.EventHandler(this.NumericKeypad_Load);
            VisibleChanged += new System.EventHandler(NumericKeypad_VisibleChanged);
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btSevenKey;
        private System.Windows.Forms.Button btNineKey;
        private System.Windows.Forms.Button btEightKey;
        private System.Windows.Forms.Button btFiveKey;
        private System.Windows.Forms.Button btSixKey;
        private System.Windows.Forms.Button btFourKey;
        private System.Windows.Forms.Button btTwoKey;
        private System.Windows.Forms.Button btThreeKey;
        private System.Windows.Forms.Button btOneKey;
        private System.Windows.Forms.Button btZeroKey;
        private System.Windows.Forms.Button btDecimalKey;
        private System.Windows.Forms.Button btBackspaceKey;
        private System.Windows.Forms.Button btEnterKey;
        private System.Windows.Forms.Button btClose;
    }
}
