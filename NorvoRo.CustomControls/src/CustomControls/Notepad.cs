/*
 * A fixed-size dialog that shows a read-only multiline text area, an on-screen alphanumeric keypad
 * bound to it at Load, and OK and Cancel buttons. The buttons close the dialog by setting
 * DialogResult. Keystrokes the form sees are forwarded to the keypad, so physical typing also
 * reaches the text area through the keypad.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorvoRo.CustomControls
{
	public class Notepad : Form
	{
		private TextBox tbNotes;
		private AlphaNumeric alphaNumeric1;
		private Button btOK;
		private Button btCancel;
		private System.ComponentModel.IContainer components = null;

		public Notepad()
		{
			InitializeComponent();
		}

		private void Notepad_Load(object sender, EventArgs e)
		{
			// The keypad is bound before the form first appears, so it types into tbNotes from the
			// start.
			alphaNumeric1.ShowThisKeypad(tbNotes);
		}

		private void Notepad_Shown(object sender, EventArgs e)
		{
			tbNotes.HideSelection = false;
		}

		private void tbNotes_MouseDown(object sender, MouseEventArgs e)
		{
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool returnCode = false;

			// Return and Space are reported as handled without the base handling; other keys get
			// the normal command processing.
			if ((keyData != Keys.Return) && (keyData != Keys.Space))
			{
				returnCode = base.ProcessCmdKey(ref msg, keyData);
			}
			else
			{
				returnCode = true;
			}

			// Every key, including those two, still goes to the on-screen keypad, which types into
			// the read-only text area; while the keypad holds focus its own ProcessCmdKey does that.
			if (Visible && !alphaNumeric1.ContainsFocus)
			{
				alphaNumeric1._NumericKeypad_PreviewKeyDown(alphaNumeric1, new PreviewKeyDownEventArgs(keyData));
			}

			return returnCode;
		}

		private void alphaNumeric1_CustomKeyboardFinished(object sender, KeyboardFinishedEventArgs e)
		{
            // Only logs the result with a timestamp; finishing the keypad does not close the
            // dialog.
            Console.WriteLine($"{DateTime.Now} ::: alphaNumeric1_CustomKeyboardFinished({e.AcceptValue})");
		}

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
			this.tbNotes = new TextBox();
			this.btOK = new Button();
			this.btCancel = new Button();
			this.alphaNumeric1 = new AlphaNumeric();
			this.SuspendLayout();
			// 
			// tbNotes
			// 
			this.tbNotes.AcceptsReturn = true;
			this.tbNotes.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.tbNotes.BackColor = Color.White;
			this.tbNotes.HideSelection = false;
			this.tbNotes.Location = new Point(3, 3);
			this.tbNotes.Multiline = true;
			this.tbNotes.Name = "tbNotes";
			this.tbNotes.ReadOnly = true;
			this.tbNotes.ScrollBars = ScrollBars.Vertical;
			this.tbNotes.Size = new Size(902, 236);
			this.tbNotes.TabIndex = 0;
			this.tbNotes.MouseDown += new MouseEventHandler(this.tbNotes_MouseDown);
			// 
			// btOK
			// 
			this.btOK.Anchor = AnchorStyles.Bottom;
			this.btOK.Location = new Point(805, 345);
			this.btOK.Name = "btOK";
			this.btOK.Size = new Size(100, 100);
			this.btOK.TabIndex = 2;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new Point(805, 245);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(100, 100);
			this.btCancel.TabIndex = 3;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new EventHandler(this.btCancel_Click);
			// 
			// alphaNumeric1
			// 
			this.alphaNumeric1.AllowDash = true;
			this.alphaNumeric1.AllowDecimal = true;
			this.alphaNumeric1.AllowLetters = true;
			this.alphaNumeric1.AllowNumbers = true;
			this.alphaNumeric1.AllowReturn = true;
			this.alphaNumeric1.AllowSpace = true;
			this.alphaNumeric1.AllowUnderbar = true;
			this.alphaNumeric1.ClearOnShow = false;
			this.alphaNumeric1.Font = new Font("Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.alphaNumeric1.Location = new Point(3, 245);
			this.alphaNumeric1.Name = "alphaNumeric1";
			this.alphaNumeric1.Size = new Size(725, 200);
			this.alphaNumeric1.TabIndex = 1;
			this.alphaNumeric1.TextBoxForUse = null;
			this.alphaNumeric1.TextBoxInactiveBackColor = Color.Empty;
			this.alphaNumeric1.CustomKeyboardFinished += new EventHandler<KeyboardFinishedEventArgs>(this.alphaNumeric1_CustomKeyboardFinished);
			// 
			// Notepad
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new Size(908, 452);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.alphaNumeric1);
			this.Controls.Add(this.tbNotes);
			this.Font = new Font("Verdana", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Notepad";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Notepad";
			this.Load += new EventHandler(this.Notepad_Load);
			this.Shown += new EventHandler(this.Notepad_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}


}
