namespace NorvoRo.Dialogs
{
    partial class NumericInputBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbMessage = new System.Windows.Forms.Label();
            this.gbResponse = new System.Windows.Forms.GroupBox();
            this.btClear = new System.Windows.Forms.Button();
            this.tbResponse = new System.Windows.Forms.TextBox();
            this.smallNumericKeypad1 = new NorvoRo.CustomControls.SmallNumericKeypad();
            this.gbResponse.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbMessage.Location = new System.Drawing.Point(0, 2);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(297, 103);
            this.lbMessage.TabIndex = 4;
            this.lbMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gbResponse
            // 
            this.gbResponse.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbResponse.Controls.Add(this.btClear);
            this.gbResponse.Controls.Add(this.tbResponse);
            this.gbResponse.Location = new System.Drawing.Point(0, 108);
            this.gbResponse.Name = "gbResponse";
            this.gbResponse.Size = new System.Drawing.Size(295, 64);
            this.gbResponse.TabIndex = 3;
            this.gbResponse.TabStop = false;
            this.gbResponse.Text = "Response:";
            // 
            // btClear
            // 
            this.btClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btClear.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClear.Location = new System.Drawing.Point(272, 6);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(20, 20);
            this.btClear.TabIndex = 6;
            this.btClear.Text = "C";
            this.btClear.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // tbResponse
            // 
            this.tbResponse.BackColor = System.Drawing.Color.White;
            this.tbResponse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbResponse.Location = new System.Drawing.Point(3, 27);
            this.tbResponse.Name = "tbResponse";
            this.tbResponse.ReadOnly = true;
            this.tbResponse.Size = new System.Drawing.Size(289, 31);
            this.tbResponse.TabIndex = 0;
            this.tbResponse.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tbResponse_MouseDown);
            // 
            // smallNumericKeypad1
            // 
            this.smallNumericKeypad1.AllowDash = false;
            this.smallNumericKeypad1.AllowDecimal = true;
            this.smallNumericKeypad1.AllowExtraSymbols = false;
            this.smallNumericKeypad1.AllowLetters = false;
            this.smallNumericKeypad1.AllowNumbers = true;
            this.smallNumericKeypad1.AllowReturn = false;
            this.smallNumericKeypad1.AllowSpace = false;
            this.smallNumericKeypad1.AllowUnderbar = false;
            this.smallNumericKeypad1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.smallNumericKeypad1.ClearOnShow = false;
            this.smallNumericKeypad1.JitterbugLayout = true;
            this.smallNumericKeypad1.Location = new System.Drawing.Point(0, 178);
            this.smallNumericKeypad1.Name = "smallNumericKeypad1";
            this.smallNumericKeypad1.Size = new System.Drawing.Size(240, 240);
            this.smallNumericKeypad1.TabIndex = 5;
            this.smallNumericKeypad1.TextBoxForUse = null;
            this.smallNumericKeypad1.TextBoxInactiveBackColor = System.Drawing.Color.Empty;
            this.smallNumericKeypad1.VisibleDash = false;
            this.smallNumericKeypad1.VisibleDecimal = true;
            this.smallNumericKeypad1.VisibleEnter = true;
            this.smallNumericKeypad1.VisibleEscape = true;
            this.smallNumericKeypad1.CustomKeyboardFinished += new System.EventHandler<NorvoRo.CustomControls.KeyboardFinishedEventArgs>(this.alphaNumeric1_CustomKeyboardFinished);
            // 
            // NumericInputBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(295, 423);
            this.Controls.Add(this.smallNumericKeypad1);
            this.Controls.Add(this.gbResponse);
            this.Controls.Add(this.lbMessage);
            this.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NumericInputBox";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NumericInput";
            this.Load += new System.EventHandler(this.NumericInputBox_Load);
            this.Shown += new System.EventHandler(this.NumericInputBox_Shown);
            this.gbResponse.ResumeLayout(false);
            this.gbResponse.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lbMessage;
        private System.Windows.Forms.GroupBox gbResponse;
        private System.Windows.Forms.TextBox tbResponse;
        private NorvoRo.CustomControls.SmallNumericKeypad smallNumericKeypad1;
        private System.Windows.Forms.Button btClear;
    }
}
