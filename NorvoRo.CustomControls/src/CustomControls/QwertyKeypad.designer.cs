namespace NorvoRo.CustomControls
{
    partial class QwertyKeypad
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
            this.btQ = new System.Windows.Forms.Button();
            this.btW = new System.Windows.Forms.Button();
            this.btR = new System.Windows.Forms.Button();
            this.btE = new System.Windows.Forms.Button();
            this.btY = new System.Windows.Forms.Button();
            this.btT = new System.Windows.Forms.Button();
            this.btI = new System.Windows.Forms.Button();
            this.btU = new System.Windows.Forms.Button();
            this.btP = new System.Windows.Forms.Button();
            this.btO = new System.Windows.Forms.Button();
            this.btL = new System.Windows.Forms.Button();
            this.btK = new System.Windows.Forms.Button();
            this.btJ = new System.Windows.Forms.Button();
            this.btH = new System.Windows.Forms.Button();
            this.btG = new System.Windows.Forms.Button();
            this.btF = new System.Windows.Forms.Button();
            this.btD = new System.Windows.Forms.Button();
            this.btS = new System.Windows.Forms.Button();
            this.btA = new System.Windows.Forms.Button();
            this.btM = new System.Windows.Forms.Button();
            this.btN = new System.Windows.Forms.Button();
            this.btB = new System.Windows.Forms.Button();
            this.btV = new System.Windows.Forms.Button();
            this.btC = new System.Windows.Forms.Button();
            this.btX = new System.Windows.Forms.Button();
            this.btZ = new System.Windows.Forms.Button();
            this.btSpace = new System.Windows.Forms.Button();
            this.btCaps = new System.Windows.Forms.Button();
            this.btBackspaceKey = new System.Windows.Forms.Button();
            this.btEnterKey = new System.Windows.Forms.Button();
            this.btClose = new System.Windows.Forms.Button();
            this.btDashAndUnderbar = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btQ
            // 
            this.btQ.Location = new System.Drawing.Point(0, 0);
            this.btQ.Margin = new System.Windows.Forms.Padding(0);
            this.btQ.Name = "btQ";
            this.btQ.Size = new System.Drawing.Size(50, 50);
            this.btQ.TabIndex = 0;
            this.btQ.Text = "q";
            this.btQ.UseVisualStyleBackColor = true;
            // 
            // btW
            // 
            this.btW.Location = new System.Drawing.Point(50, 0);
            this.btW.Margin = new System.Windows.Forms.Padding(0);
            this.btW.Name = "btW";
            this.btW.Size = new System.Drawing.Size(50, 50);
            this.btW.TabIndex = 1;
            this.btW.Text = "w";
            this.btW.UseVisualStyleBackColor = true;
            // 
            // btR
            // 
            this.btR.Location = new System.Drawing.Point(150, 0);
            this.btR.Margin = new System.Windows.Forms.Padding(0);
            this.btR.Name = "btR";
            this.btR.Size = new System.Drawing.Size(50, 50);
            this.btR.TabIndex = 3;
            this.btR.Text = "r";
            this.btR.UseVisualStyleBackColor = true;
            // 
            // btE
            // 
            this.btE.Location = new System.Drawing.Point(100, 0);
            this.btE.Margin = new System.Windows.Forms.Padding(0);
            this.btE.Name = "btE";
            this.btE.Size = new System.Drawing.Size(50, 50);
            this.btE.TabIndex = 2;
            this.btE.Text = "e";
            this.btE.UseVisualStyleBackColor = true;
            // 
            // btY
            // 
            this.btY.Location = new System.Drawing.Point(250, 0);
            this.btY.Margin = new System.Windows.Forms.Padding(0);
            this.btY.Name = "btY";
            this.btY.Size = new System.Drawing.Size(50, 50);
            this.btY.TabIndex = 5;
            this.btY.Text = "y";
            this.btY.UseVisualStyleBackColor = true;
            // 
            // btT
            // 
            this.btT.Location = new System.Drawing.Point(200, 0);
            this.btT.Margin = new System.Windows.Forms.Padding(0);
            this.btT.Name = "btT";
            this.btT.Size = new System.Drawing.Size(50, 50);
            this.btT.TabIndex = 4;
            this.btT.Text = "t";
            this.btT.UseVisualStyleBackColor = true;
            // 
            // btI
            // 
            this.btI.Location = new System.Drawing.Point(350, 0);
            this.btI.Margin = new System.Windows.Forms.Padding(0);
            this.btI.Name = "btI";
            this.btI.Size = new System.Drawing.Size(50, 50);
            this.btI.TabIndex = 7;
            this.btI.Text = "i";
            this.btI.UseVisualStyleBackColor = true;
            // 
            // btU
            // 
            this.btU.Location = new System.Drawing.Point(300, 0);
            this.btU.Margin = new System.Windows.Forms.Padding(0);
            this.btU.Name = "btU";
            this.btU.Size = new System.Drawing.Size(50, 50);
            this.btU.TabIndex = 6;
            this.btU.Text = "u";
            this.btU.UseVisualStyleBackColor = true;
            // 
            // btP
            // 
            this.btP.Location = new System.Drawing.Point(450, 0);
            this.btP.Margin = new System.Windows.Forms.Padding(0);
            this.btP.Name = "btP";
            this.btP.Size = new System.Drawing.Size(50, 50);
            this.btP.TabIndex = 9;
            this.btP.Text = "p";
            this.btP.UseVisualStyleBackColor = true;
            // 
            // btO
            // 
            this.btO.Location = new System.Drawing.Point(400, 0);
            this.btO.Margin = new System.Windows.Forms.Padding(0);
            this.btO.Name = "btO";
            this.btO.Size = new System.Drawing.Size(50, 50);
            this.btO.TabIndex = 8;
            this.btO.Text = "o";
            this.btO.UseVisualStyleBackColor = true;
            // 
            // btL
            // 
            this.btL.Location = new System.Drawing.Point(419, 50);
            this.btL.Margin = new System.Windows.Forms.Padding(0);
            this.btL.Name = "btL";
            this.btL.Size = new System.Drawing.Size(50, 50);
            this.btL.TabIndex = 18;
            this.btL.Text = "l";
            this.btL.UseVisualStyleBackColor = true;
            // 
            // btK
            // 
            this.btK.Location = new System.Drawing.Point(369, 50);
            this.btK.Margin = new System.Windows.Forms.Padding(0);
            this.btK.Name = "btK";
            this.btK.Size = new System.Drawing.Size(50, 50);
            this.btK.TabIndex = 17;
            this.btK.Text = "k";
            this.btK.UseVisualStyleBackColor = true;
            // 
            // btJ
            // 
            this.btJ.Location = new System.Drawing.Point(319, 50);
            this.btJ.Margin = new System.Windows.Forms.Padding(0);
            this.btJ.Name = "btJ";
            this.btJ.Size = new System.Drawing.Size(50, 50);
            this.btJ.TabIndex = 16;
            this.btJ.Text = "j";
            this.btJ.UseVisualStyleBackColor = true;
            // 
            // btH
            // 
            this.btH.Location = new System.Drawing.Point(269, 50);
            this.btH.Margin = new System.Windows.Forms.Padding(0);
            this.btH.Name = "btH";
            this.btH.Size = new System.Drawing.Size(50, 50);
            this.btH.TabIndex = 15;
            this.btH.Text = "h";
            this.btH.UseVisualStyleBackColor = true;
            // 
            // btG
            // 
            this.btG.Location = new System.Drawing.Point(219, 50);
            this.btG.Margin = new System.Windows.Forms.Padding(0);
            this.btG.Name = "btG";
            this.btG.Size = new System.Drawing.Size(50, 50);
            this.btG.TabIndex = 14;
            this.btG.Text = "g";
            this.btG.UseVisualStyleBackColor = true;
            // 
            // btF
            // 
            this.btF.Location = new System.Drawing.Point(169, 50);
            this.btF.Margin = new System.Windows.Forms.Padding(0);
            this.btF.Name = "btF";
            this.btF.Size = new System.Drawing.Size(50, 50);
            this.btF.TabIndex = 13;
            this.btF.Text = "f";
            this.btF.UseVisualStyleBackColor = true;
            // 
            // btD
            // 
            this.btD.Location = new System.Drawing.Point(119, 50);
            this.btD.Margin = new System.Windows.Forms.Padding(0);
            this.btD.Name = "btD";
            this.btD.Size = new System.Drawing.Size(50, 50);
            this.btD.TabIndex = 12;
            this.btD.Text = "d";
            this.btD.UseVisualStyleBackColor = true;
            // 
            // btS
            // 
            this.btS.Location = new System.Drawing.Point(69, 50);
            this.btS.Margin = new System.Windows.Forms.Padding(0);
            this.btS.Name = "btS";
            this.btS.Size = new System.Drawing.Size(50, 50);
            this.btS.TabIndex = 11;
            this.btS.Text = "s";
            this.btS.UseVisualStyleBackColor = true;
            // 
            // btA
            // 
            this.btA.Location = new System.Drawing.Point(19, 50);
            this.btA.Margin = new System.Windows.Forms.Padding(0);
            this.btA.Name = "btA";
            this.btA.Size = new System.Drawing.Size(50, 50);
            this.btA.TabIndex = 10;
            this.btA.Text = "a";
            this.btA.UseVisualStyleBackColor = true;
            // 
            // btM
            // 
            this.btM.Location = new System.Drawing.Point(334, 100);
            this.btM.Margin = new System.Windows.Forms.Padding(0);
            this.btM.Name = "btM";
            this.btM.Size = new System.Drawing.Size(50, 50);
            this.btM.TabIndex = 25;
            this.btM.Text = "m";
            this.btM.UseVisualStyleBackColor = true;
            // 
            // btN
            // 
            this.btN.Location = new System.Drawing.Point(284, 100);
            this.btN.Margin = new System.Windows.Forms.Padding(0);
            this.btN.Name = "btN";
            this.btN.Size = new System.Drawing.Size(50, 50);
            this.btN.TabIndex = 24;
            this.btN.Text = "n";
            this.btN.UseVisualStyleBackColor = true;
            // 
            // btB
            // 
            this.btB.Location = new System.Drawing.Point(234, 100);
            this.btB.Margin = new System.Windows.Forms.Padding(0);
            this.btB.Name = "btB";
            this.btB.Size = new System.Drawing.Size(50, 50);
            this.btB.TabIndex = 23;
            this.btB.Text = "b";
            this.btB.UseVisualStyleBackColor = true;
            // 
            // btV
            // 
            this.btV.Location = new System.Drawing.Point(184, 100);
            this.btV.Margin = new System.Windows.Forms.Padding(0);
            this.btV.Name = "btV";
            this.btV.Size = new System.Drawing.Size(50, 50);
            this.btV.TabIndex = 22;
            this.btV.Text = "v";
            this.btV.UseVisualStyleBackColor = true;
            // 
            // btC
            // 
            this.btC.Location = new System.Drawing.Point(134, 100);
            this.btC.Margin = new System.Windows.Forms.Padding(0);
            this.btC.Name = "btC";
            this.btC.Size = new System.Drawing.Size(50, 50);
            this.btC.TabIndex = 21;
            this.btC.Text = "c";
            this.btC.UseVisualStyleBackColor = true;
            // 
            // btX
            // 
            this.btX.Location = new System.Drawing.Point(84, 100);
            this.btX.Margin = new System.Windows.Forms.Padding(0);
            this.btX.Name = "btX";
            this.btX.Size = new System.Drawing.Size(50, 50);
            this.btX.TabIndex = 20;
            this.btX.Text = "x";
            this.btX.UseVisualStyleBackColor = true;
            // 
            // btZ
            // 
            this.btZ.Location = new System.Drawing.Point(34, 100);
            this.btZ.Margin = new System.Windows.Forms.Padding(0);
            this.btZ.Name = "btZ";
            this.btZ.Size = new System.Drawing.Size(50, 50);
            this.btZ.TabIndex = 19;
            this.btZ.Text = "z";
            this.btZ.UseVisualStyleBackColor = true;
            // 
            // btSpace
            // 
            this.btSpace.Location = new System.Drawing.Point(119, 150);
            this.btSpace.Margin = new System.Windows.Forms.Padding(0);
            this.btSpace.Name = "btSpace";
            this.btSpace.Size = new System.Drawing.Size(200, 50);
            this.btSpace.TabIndex = 26;
            this.btSpace.Text = " ";
            this.btSpace.UseVisualStyleBackColor = true;
            this.btSpace.Click += new System.EventHandler(this.btSpace_Click);
            // 
            // btCaps
            // 
            this.btCaps.Location = new System.Drawing.Point(0, 150);
            this.btCaps.Margin = new System.Windows.Forms.Padding(0);
            this.btCaps.Name = "btCaps";
            this.btCaps.Size = new System.Drawing.Size(75, 50);
            this.btCaps.TabIndex = 27;
            this.btCaps.Text = "Caps";
            this.btCaps.UseVisualStyleBackColor = true;
            this.btCaps.Click += new System.EventHandler(this.btCaps_Click);
            // 
            // btBackspaceKey
            // 
            this.btBackspaceKey.Location = new System.Drawing.Point(450, 100);
            this.btBackspaceKey.Margin = new System.Windows.Forms.Padding(0);
            this.btBackspaceKey.Name = "btBackspaceKey";
            this.btBackspaceKey.Size = new System.Drawing.Size(50, 50);
            this.btBackspaceKey.TabIndex = 28;
            this.btBackspaceKey.Text = "<-";
            this.btBackspaceKey.UseVisualStyleBackColor = true;
            this.btBackspaceKey.Click += new System.EventHandler(this.btBackspaceKey_Click);
            // 
            // btEnterKey
            // 
            this.btEnterKey.Location = new System.Drawing.Point(400, 150);
            this.btEnterKey.Margin = new System.Windows.Forms.Padding(0);
            this.btEnterKey.Name = "btEnterKey";
            this.btEnterKey.Size = new System.Drawing.Size(100, 50);
            this.btEnterKey.TabIndex = 29;
            this.btEnterKey.Text = "Enter";
            this.btEnterKey.UseVisualStyleBackColor = true;
            this.btEnterKey.Click += new System.EventHandler(this.btEnterKey_Click);
            // 
            // btClose
            // 
            this.btClose.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose.Location = new System.Drawing.Point(339, 161);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(40, 30);
            this.btClose.TabIndex = 30;
            this.btClose.Text = "Esc";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btDashAndUnderbar
            // 
            this.btDashAndUnderbar.Location = new System.Drawing.Point(384, 100);
            this.btDashAndUnderbar.Margin = new System.Windows.Forms.Padding(0);
            this.btDashAndUnderbar.Name = "btDashAndUnderbar";
            this.btDashAndUnderbar.Size = new System.Drawing.Size(50, 50);
            this.btDashAndUnderbar.TabIndex = 77;
            this.btDashAndUnderbar.Text = "_";
            this.btDashAndUnderbar.UseVisualStyleBackColor = true;
            // 
            // QwertyKeypad
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btDashAndUnderbar);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btEnterKey);
            this.Controls.Add(this.btBackspaceKey);
            this.Controls.Add(this.btCaps);
            this.Controls.Add(this.btSpace);
            this.Controls.Add(this.btM);
            this.Controls.Add(this.btN);
            this.Controls.Add(this.btB);
            this.Controls.Add(this.btV);
            this.Controls.Add(this.btC);
            this.Controls.Add(this.btX);
            this.Controls.Add(this.btZ);
            this.Controls.Add(this.btL);
            this.Controls.Add(this.btK);
            this.Controls.Add(this.btJ);
            this.Controls.Add(this.btH);
            this.Controls.Add(this.btG);
            this.Controls.Add(this.btF);
            this.Controls.Add(this.btD);
            this.Controls.Add(this.btS);
            this.Controls.Add(this.btA);
            this.Controls.Add(this.btP);
            this.Controls.Add(this.btO);
            this.Controls.Add(this.btI);
            this.Controls.Add(this.btU);
            this.Controls.Add(this.btY);
            this.Controls.Add(this.btT);
            this.Controls.Add(this.btR);
            this.Controls.Add(this.btE);
            this.Controls.Add(this.btW);
            this.Controls.Add(this.btQ);
            this.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "QwertyKeypad";
            this.Size = new System.Drawing.Size(500, 200);
            this.Load += new System.EventHandler(this.QwertyKeypad_Load);
            this.VisibleChanged += new System.EventHandler(this.QwertyKeypad_VisibleChanged);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
