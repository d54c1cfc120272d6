namespace NorvoRo.CustomControls
{
    partial class AlphaNumeric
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.btClose = new System.Windows.Forms.Button();
            this.btEnterKey = new System.Windows.Forms.Button();
            this.btBackspaceKey = new System.Windows.Forms.Button();
            this.btCaps = new System.Windows.Forms.Button();
            this.btSpace = new System.Windows.Forms.Button();
            this.btM = new System.Windows.Forms.Button();
            this.btN = new System.Windows.Forms.Button();
            this.btB = new System.Windows.Forms.Button();
            this.btV = new System.Windows.Forms.Button();
            this.btC = new System.Windows.Forms.Button();
            this.btX = new System.Windows.Forms.Button();
            this.btZ = new System.Windows.Forms.Button();
            this.btL = new System.Windows.Forms.Button();
            this.btK = new System.Windows.Forms.Button();
            this.btJ = new System.Windows.Forms.Button();
            this.btH = new System.Windows.Forms.Button();
            this.btG = new System.Windows.Forms.Button();
            this.btF = new System.Windows.Forms.Button();
            this.btD = new System.Windows.Forms.Button();
            this.btS = new System.Windows.Forms.Button();
            this.btA = new System.Windows.Forms.Button();
            this.btP = new System.Windows.Forms.Button();
            this.btO = new System.Windows.Forms.Button();
            this.btI = new System.Windows.Forms.Button();
            this.btU = new System.Windows.Forms.Button();
            this.btY = new System.Windows.Forms.Button();
            this.btT = new System.Windows.Forms.Button();
            this.btR = new System.Windows.Forms.Button();
            this.btE = new System.Windows.Forms.Button();
            this.btW = new System.Windows.Forms.Button();
            this.btQ = new System.Windows.Forms.Button();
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
            this.btDashAndUnderbar = new System.Windows.Forms.Button();
            this.btClear = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btClose
            // 
            this.btClose.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose.Location = new System.Drawing.Point(339, 156);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(40, 40);
            this.btClose.TabIndex = 61;
            this.btClose.Text = "Esc";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // btEnterKey
            // 
            this.btEnterKey.Location = new System.Drawing.Point(400, 150);
            this.btEnterKey.Margin = new System.Windows.Forms.Padding(0);
            this.btEnterKey.Name = "btEnterKey";
            this.btEnterKey.Size = new System.Drawing.Size(100, 50);
            this.btEnterKey.TabIndex = 60;
            this.btEnterKey.Text = "Enter";
            this.btEnterKey.UseVisualStyleBackColor = true;
            this.btEnterKey.Click += new System.EventHandler(this.btEnterKey_Click);
            // 
            // btBackspaceKey
            // 
            this.btBackspaceKey.Location = new System.Drawing.Point(450, 100);
            this.btBackspaceKey.Margin = new System.Windows.Forms.Padding(0);
            this.btBackspaceKey.Name = "btBackspaceKey";
            this.btBackspaceKey.Size = new System.Drawing.Size(50, 50);
            this.btBackspaceKey.TabIndex = 59;
            this.btBackspaceKey.Text = "<-";
            this.btBackspaceKey.UseVisualStyleBackColor = true;
            this.btBackspaceKey.Click += new System.EventHandler(this.btBackspaceKey_Click);
            // 
            // btCaps
            // 
            this.btCaps.Location = new System.Drawing.Point(0, 150);
            this.btCaps.Margin = new System.Windows.Forms.Padding(0);
            this.btCaps.Name = "btCaps";
            this.btCaps.Size = new System.Drawing.Size(75, 50);
            this.btCaps.TabIndex = 58;
            this.btCaps.Text = "Caps";
            this.btCaps.UseVisualStyleBackColor = true;
            this.btCaps.Click += new System.EventHandler(this.btCaps_Click);
            // 
            // btSpace
            // 
            this.btSpace.Location = new System.Drawing.Point(119, 150);
            this.btSpace.Margin = new System.Windows.Forms.Padding(0);
            this.btSpace.Name = "btSpace";
            this.btSpace.Size = new System.Drawing.Size(200, 50);
            this.btSpace.TabIndex = 57;
            this.btSpace.Text = " ";
            this.btSpace.UseVisualStyleBackColor = true;
            // 
            // btM
            // 
            this.btM.Location = new System.Drawing.Point(334, 100);
            this.btM.Margin = new System.Windows.Forms.Padding(0);
            this.btM.Name = "btM";
            this.btM.Size = new System.Drawing.Size(50, 50);
            this.btM.TabIndex = 56;
            this.btM.Text = "m";
            this.btM.UseVisualStyleBackColor = true;
            // 
            // btN
            // 
            this.btN.Location = new System.Drawing.Point(284, 100);
            this.btN.Margin = new System.Windows.Forms.Padding(0);
            this.btN.Name = "btN";
            this.btN.Size = new System.Drawing.Size(50, 50);
            this.btN.TabIndex = 55;
            this.btN.Text = "n";
            this.btN.UseVisualStyleBackColor = true;
            // 
            // btB
            // 
            this.btB.Location = new System.Drawing.Point(234, 100);
            this.btB.Margin = new System.Windows.Forms.Padding(0);
            this.btB.Name = "btB";
            this.btB.Size = new System.Drawing.Size(50, 50);
            this.btB.TabIndex = 54;
            this.btB.Text = "b";
            this.btB.UseVisualStyleBackColor = true;
            // 
            // btV
            // 
            this.btV.Location = new System.Drawing.Point(184, 100);
            this.btV.Margin = new System.Windows.Forms.Padding(0);
            this.btV.Name = "btV";
            this.btV.Size = new System.Drawing.Size(50, 50);
            this.btV.TabIndex = 53;
            this.btV.Text = "v";
            this.btV.UseVisualStyleBackColor = true;
            // 
            // btC
            // 
            this.btC.Location = new System.Drawing.Point(134, 100);
            this.btC.Margin = new System.Windows.Forms.Padding(0);
            this.btC.Name = "btC";
            this.btC.Size = new System.Drawing.Size(50, 50);
            this.btC.TabIndex = 52;
            this.btC.Text = "c";
            this.btC.UseVisualStyleBackColor = true;
            // 
            // btX
            // 
            this.btX.Location = new System.Drawing.Point(84, 100);
            this.btX.Margin = new System.Windows.Forms.Padding(0);
            this.btX.Name = "btX";
            this.btX.Size = new System.Drawing.Size(50, 50);
            this.btX.TabIndex = 51;
            this.btX.Text = "x";
            this.btX.UseVisualStyleBackColor = true;
            // 
            // btZ
            // 
            this.btZ.Location = new System.Drawing.Point(34, 100);
            this.btZ.Margin = new System.Windows.Forms.Padding(0);
            this.btZ.Name = "btZ";
            this.btZ.Size = new System.Drawing.Size(50, 50);
            this.btZ.TabIndex = 50;
            this.btZ.Text = "z";
            this.btZ.UseVisualStyleBackColor = true;
            // 
            // btL
            // 
            this.btL.Location = new System.Drawing.Point(419, 50);
            this.btL.Margin = new System.Windows.Forms.Padding(0);
            this.btL.Name = "btL";
            this.btL.Size = new System.Drawing.Size(50, 50);
            this.btL.TabIndex = 49;
            this.btL.Text = "l";
            this.btL.UseVisualStyleBackColor = true;
            // 
            // btK
            // 
            this.btK.Location = new System.Drawing.Point(369, 50);
            this.btK.Margin = new System.Windows.Forms.Padding(0);
            this.btK.Name = "btK";
            this.btK.Size = new System.Drawing.Size(50, 50);
            this.btK.TabIndex = 48;
            this.btK.Text = "k";
            this.btK.UseVisualStyleBackColor = true;
            // 
            // btJ
            // 
            this.btJ.Location = new System.Drawing.Point(319, 50);
            this.btJ.Margin = new System.Windows.Forms.Padding(0);
            this.btJ.Name = "btJ";
            this.btJ.Size = new System.Drawing.Size(50, 50);
            this.btJ.TabIndex = 47;
            this.btJ.Text = "j";
            this.btJ.UseVisualStyleBackColor = true;
            // 
            // btH
            // 
            this.btH.Location = new System.Drawing.Point(269, 50);
            this.btH.Margin = new System.Windows.Forms.Padding(0);
            this.btH.Name = "btH";
            this.btH.Size = new System.Drawing.Size(50, 50);
            this.btH.TabIndex = 46;
            this.btH.Text = "h";
            this.btH.UseVisualStyleBackColor = true;
            // 
            // btG
            // 
            this.btG.Location = new System.Drawing.Point(219, 50);
            this.btG.Margin = new System.Windows.Forms.Padding(0);
            this.btG.Name = "btG";
            this.btG.Size = new System.Drawing.Size(50, 50);
            this.btG.TabIndex = 45;
            this.btG.Text = "g";
            this.btG.UseVisualStyleBackColor = true;
            // 
            // btF
            // 
            this.btF.Location = new System.Drawing.Point(169, 50);
            this.btF.Margin = new System.Windows.Forms.Padding(0);
            this.btF.Name = "btF";
            this.btF.Size = new System.Drawing.Size(50, 50);
            this.btF.TabIndex = 44;
            this.btF.Text = "f";
            this.btF.UseVisualStyleBackColor = true;
            // 
            // btD
            // 
            this.btD.Location = new System.Drawing.Point(119, 50);
            this.btD.Margin = new System.Windows.Forms.Padding(0);
            this.btD.Name = "btD";
            this.btD.Size = new System.Drawing.Size(50, 50);
            this.btD.TabIndex = 43;
            this.btD.Text = "d";
            this.btD.UseVisualStyleBackColor = true;
            // 
            // btS
            // 
            this.btS.Location = new System.Drawing.Point(69, 50);
            this.btS.Margin = new System.Windows.Forms.Padding(0);
            this.btS.Name = "btS";
            this.btS.Size = new System.Drawing.Size(50, 50);
            this.btS.TabIndex = 42;
            this.btS.Text = "s";
            this.btS.UseVisualStyleBackColor = true;
            // 
            // btA
            // 
            this.btA.Location = new System.Drawing.Point(19, 50);
            this.btA.Margin = new System.Windows.Forms.Padding(0);
            this.btA.Name = "btA";
            this.btA.Size = new System.Drawing.Size(50, 50);
            this.btA.TabIndex = 41;
            this.btA.Text = "a";
            this.btA.UseVisualStyleBackColor = true;
            // 
            // btP
            // 
            this.btP.Location = new System.Drawing.Point(450, 0);
            this.btP.Margin = new System.Windows.Forms.Padding(0);
            this.btP.Name = "btP";
            this.btP.Size = new System.Drawing.Size(50, 50);
            this.btP.TabIndex = 40;
            this.btP.Text = "p";
            this.btP.UseVisualStyleBackColor = true;
            // 
            // btO
            // 
            this.btO.Location = new System.Drawing.Point(400, 0);
            this.btO.Margin = new System.Windows.Forms.Padding(0);
            this.btO.Name = "btO";
            this.btO.Size = new System.Drawing.Size(50, 50);
            this.btO.TabIndex = 39;
            this.btO.Text = "o";
            this.btO.UseVisualStyleBackColor = true;
            // 
            // btI
            // 
            this.btI.Location = new System.Drawing.Point(350, 0);
            this.btI.Margin = new System.Windows.Forms.Padding(0);
            this.btI.Name = "btI";
            this.btI.Size = new System.Drawing.Size(50, 50);
            this.btI.TabIndex = 38;
            this.btI.Text = "i";
            this.btI.UseVisualStyleBackColor = true;
            // 
            // btU
            // 
            this.btU.Location = new System.Drawing.Point(300, 0);
            this.btU.Margin = new System.Windows.Forms.Padding(0);
            this.btU.Name = "btU";
            this.btU.Size = new System.Drawing.Size(50, 50);
            this.btU.TabIndex = 37;
            this.btU.Text = "u";
            this.btU.UseVisualStyleBackColor = true;
            // 
            // btY
            // 
            this.btY.Location = new System.Drawing.Point(250, 0);
            this.btY.Margin = new System.Windows.Forms.Padding(0);
            this.btY.Name = "btY";
            this.btY.Size = new System.Drawing.Size(50, 50);
            this.btY.TabIndex = 36;
            this.btY.Text = "y";
            this.btY.UseVisualStyleBackColor = true;
            // 
            // btT
            // 
            this.btT.Location = new System.Drawing.Point(200, 0);
            this.btT.Margin = new System.Windows.Forms.Padding(0);
            this.btT.Name = "btT";
            this.btT.Size = new System.Drawing.Size(50, 50);
            this.btT.TabIndex = 35;
            this.btT.Text = "t";
            this.btT.UseVisualStyleBackColor = true;
            // 
            // btR
            // 
            this.btR.Location = new System.Drawing.Point(150, 0);
            this.btR.Margin = new System.Windows.Forms.Padding(0);
            this.btR.Name = "btR";
            this.btR.Size = new System.Drawing.Size(50, 50);
            this.btR.TabIndex = 34;
            this.btR.Text = "r";
            this.btR.UseVisualStyleBackColor = true;
            // 
            // btE
            // 
            this.btE.Location = new System.Drawing.Point(100, 0);
            this.btE.Margin = new System.Windows.Forms.Padding(0);
            this.btE.Name = "btE";
            this.btE.Size = new System.Drawing.Size(50, 50);
            this.btE.TabIndex = 33;
            this.btE.Text = "e";
            this.btE.UseVisualStyleBackColor = true;
            // 
            // btW
            // 
            this.btW.Location = new System.Drawing.Point(50, 0);
            this.btW.Margin = new System.Windows.Forms.Padding(0);
            this.btW.Name = "btW";
            this.btW.Size = new System.Drawing.Size(50, 50);
            this.btW.TabIndex = 32;
            this.btW.Text = "w";
            this.btW.UseVisualStyleBackColor = true;
            // 
            // btQ
            // 
            this.btQ.Location = new System.Drawing.Point(0, 0);
            this.btQ.Margin = new System.Windows.Forms.Padding(0);
            this.btQ.Name = "btQ";
            this.btQ.Size = new System.Drawing.Size(50, 50);
            this.btQ.TabIndex = 31;
            this.btQ.Text = "q";
            this.btQ.UseVisualStyleBackColor = true;
            // 
            // btClose2
            // 
            this.btClose2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose2.Location = new System.Drawing.Point(680, 55);
            this.btClose2.Margin = new System.Windows.Forms.Padding(0);
            this.btClose2.Name = "btClose2";
            this.btClose2.Size = new System.Drawing.Size(40, 40);
            this.btClose2.TabIndex = 75;
            this.btClose2.Text = "Esc";
            this.btClose2.UseVisualStyleBackColor = true;
            this.btClose2.Click += new System.EventHandler(this.btClose2_Click);
            // 
            // btEnterKey2
            // 
            this.btEnterKey2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btEnterKey2.Location = new System.Drawing.Point(675, 100);
            this.btEnterKey2.Margin = new System.Windows.Forms.Padding(0);
            this.btEnterKey2.Name = "btEnterKey2";
            this.btEnterKey2.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.btEnterKey2.Size = new System.Drawing.Size(50, 100);
            this.btEnterKey2.TabIndex = 74;
            this.btEnterKey2.Text = "Enter";
            this.btEnterKey2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btEnterKey2.UseVisualStyleBackColor = true;
            this.btEnterKey2.Click += new System.EventHandler(this.btEnterKey2_Click);
            // 
            // btBackspaceKey2
            // 
            this.btBackspaceKey2.Location = new System.Drawing.Point(675, 0);
            this.btBackspaceKey2.Margin = new System.Windows.Forms.Padding(0);
            this.btBackspaceKey2.Name = "btBackspaceKey2";
            this.btBackspaceKey2.Size = new System.Drawing.Size(50, 50);
            this.btBackspaceKey2.TabIndex = 73;
            this.btBackspaceKey2.Text = "<-";
            this.btBackspaceKey2.UseVisualStyleBackColor = true;
            this.btBackspaceKey2.Click += new System.EventHandler(this.btBackspaceKey2_Click);
            // 
            // btDecimalKey
            // 
            this.btDecimalKey.Location = new System.Drawing.Point(625, 150);
            this.btDecimalKey.Margin = new System.Windows.Forms.Padding(0);
            this.btDecimalKey.Name = "btDecimalKey";
            this.btDecimalKey.Size = new System.Drawing.Size(50, 50);
            this.btDecimalKey.TabIndex = 72;
            this.btDecimalKey.Text = ".";
            this.btDecimalKey.UseVisualStyleBackColor = true;
            // 
            // btZeroKey
            // 
            this.btZeroKey.Location = new System.Drawing.Point(525, 150);
            this.btZeroKey.Margin = new System.Windows.Forms.Padding(0);
            this.btZeroKey.Name = "btZeroKey";
            this.btZeroKey.Size = new System.Drawing.Size(100, 50);
            this.btZeroKey.TabIndex = 71;
            this.btZeroKey.Text = "0";
            this.btZeroKey.UseVisualStyleBackColor = true;
            // 
            // btTwoKey
            // 
            this.btTwoKey.Location = new System.Drawing.Point(575, 100);
            this.btTwoKey.Margin = new System.Windows.Forms.Padding(0);
            this.btTwoKey.Name = "btTwoKey";
            this.btTwoKey.Size = new System.Drawing.Size(50, 50);
            this.btTwoKey.TabIndex = 70;
            this.btTwoKey.Text = "2";
            this.btTwoKey.UseVisualStyleBackColor = true;
            // 
            // btThreeKey
            // 
            this.btThreeKey.Location = new System.Drawing.Point(625, 100);
            this.btThreeKey.Margin = new System.Windows.Forms.Padding(0);
            this.btThreeKey.Name = "btThreeKey";
            this.btThreeKey.Size = new System.Drawing.Size(50, 50);
            this.btThreeKey.TabIndex = 69;
            this.btThreeKey.Text = "3";
            this.btThreeKey.UseVisualStyleBackColor = true;
            // 
            // btOneKey
            // 
            this.btOneKey.Location = new System.Drawing.Point(525, 100);
            this.btOneKey.Margin = new System.Windows.Forms.Padding(0);
            this.btOneKey.Name = "btOneKey";
            this.btOneKey.Size = new System.Drawing.Size(50, 50);
            this.btOneKey.TabIndex = 68;
            this.btOneKey.Text = "1";
            this.btOneKey.UseVisualStyleBackColor = true;
            // 
            // btFiveKey
            // 
            this.btFiveKey.Location = new System.Drawing.Point(575, 50);
            this.btFiveKey.Margin = new System.Windows.Forms.Padding(0);
            this.btFiveKey.Name = "btFiveKey";
            this.btFiveKey.Size = new System.Drawing.Size(50, 50);
            this.btFiveKey.TabIndex = 67;
            this.btFiveKey.Text = "5";
            this.btFiveKey.UseVisualStyleBackColor = true;
            // 
            // btSixKey
            // 
            this.btSixKey.Location = new System.Drawing.Point(625, 50);
            this.btSixKey.Margin = new System.Windows.Forms.Padding(0);
            this.btSixKey.Name = "btSixKey";
            this.btSixKey.Size = new System.Drawing.Size(50, 50);
            this.btSixKey.TabIndex = 66;
            this.btSixKey.Text = "6";
            this.btSixKey.UseVisualStyleBackColor = true;
            // 
            // btFourKey
            // 
            this.btFourKey.Location = new System.Drawing.Point(525, 50);
            this.btFourKey.Margin = new System.Windows.Forms.Padding(0);
            this.btFourKey.Name = "btFourKey";
            this.btFourKey.Size = new System.Drawing.Size(50, 50);
            this.btFourKey.TabIndex = 65;
            this.btFourKey.Text = "4";
            this.btFourKey.UseVisualStyleBackColor = true;
            // 
            // btEightKey
            // 
            this.btEightKey.Location = new System.Drawing.Point(575, 0);
            this.btEightKey.Margin = new System.Windows.Forms.Padding(0);
            this.btEightKey.Name = "btEightKey";
            this.btEightKey.Size = new System.Drawing.Size(50, 50);
            this.btEightKey.TabIndex = 64;
            this.btEightKey.Text = "8";
            this.btEightKey.UseVisualStyleBackColor = true;
            // 
            // btNineKey
            // 
            this.btNineKey.Location = new System.Drawing.Point(625, 0);
            this.btNineKey.Margin = new System.Windows.Forms.Padding(0);
            this.btNineKey.Name = "btNineKey";
            this.btNineKey.Size = new System.Drawing.Size(50, 50);
            this.btNineKey.TabIndex = 63;
            this.btNineKey.Text = "9";
            this.btNineKey.UseVisualStyleBackColor = true;
            // 
            // btSevenKey
            // 
            this.btSevenKey.Location = new System.Drawing.Point(525, 0);
            this.btSevenKey.Margin = new System.Windows.Forms.Padding(0);
            this.btSevenKey.Name = "btSevenKey";
            this.btSevenKey.Size = new System.Drawing.Size(50, 50);
            this.btSevenKey.TabIndex = 62;
            this.btSevenKey.Text = "7";
            this.btSevenKey.UseVisualStyleBackColor = true;
            // 
            // btDashAndUnderbar
            // 
            this.btDashAndUnderbar.Location = new System.Drawing.Point(384, 100);
            this.btDashAndUnderbar.Margin = new System.Windows.Forms.Padding(0);
            this.btDashAndUnderbar.Name = "btDashAndUnderbar";
            this.btDashAndUnderbar.Size = new System.Drawing.Size(50, 50);
            this.btDashAndUnderbar.TabIndex = 76;
            this.btDashAndUnderbar.Text = "_";
            this.btDashAndUnderbar.UseVisualStyleBackColor = true;
            // 
            // btClear
            // 
            this.btClear.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClear.Location = new System.Drawing.Point(477, 55);
            this.btClear.Margin = new System.Windows.Forms.Padding(0);
            this.btClear.Name = "btClear";
            this.btClear.Size = new System.Drawing.Size(40, 40);
            this.btClear.TabIndex = 77;
            this.btClear.Text = "Cle";
            this.btClear.UseVisualStyleBackColor = true;
            this.btClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // AlphaNumeric
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btClear);
            this.Controls.Add(this.btDashAndUnderbar);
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
            this.Name = "AlphaNumeric";
            this.Size = new System.Drawing.Size(725, 200);
            this.Load += new System.EventHandler(this.AlphaNumeric_Load);
            this.VisibleChanged += new System.EventHandler(this.AlphaNumeric_VisibleChanged);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button btClose;
        private System.Windows.Forms.Button btEnterKey;
        private System.Windows.Forms.Button btBackspaceKey;
        private System.Windows.Forms.Button btCaps;
        private System.Windows.Forms.Button btSpace;
        private System.Windows.Forms.Button btM;
        private System.Windows.Forms.Button btN;
        private System.Windows.Forms.Button btB;
        private System.Windows.Forms.Button btV;
        private System.Windows.Forms.Button btC;
        private System.Windows.Forms.Button btX;
        private System.Windows.Forms.Button btZ;
        private System.Windows.Forms.Button btL;
        private System.Windows.Forms.Button btK;
        private System.Windows.Forms.Button btJ;
        private System.Windows.Forms.Button btH;
        private System.Windows.Forms.Button btG;
        private System.Windows.Forms.Button btF;
        private System.Windows.Forms.Button btD;
        private System.Windows.Forms.Button btS;
        private System.Windows.Forms.Button btA;
        private System.Windows.Forms.Button btP;
        private System.Windows.Forms.Button btO;
        private System.Windows.Forms.Button btI;
        private System.Windows.Forms.Button btU;
        private System.Windows.Forms.Button btY;
        private System.Windows.Forms.Button btT;
        private System.Windows.Forms.Button btR;
        private System.Windows.Forms.Button btE;
        private System.Windows.Forms.Button btW;
        private System.Windows.Forms.Button btQ;
        private System.Windows.Forms.Button btClose2;
        private System.Windows.Forms.Button btEnterKey2;
        private System.Windows.Forms.Button btBackspaceKey2;
        private System.Windows.Forms.Button btDecimalKey;
        private System.Windows.Forms.Button btZeroKey;
        private System.Windows.Forms.Button btTwoKey;
        private System.Windows.Forms.Button btThreeKey;
        private System.Windows.Forms.Button btOneKey;
        private System.Windows.Forms.Button btFiveKey;
        private System.Windows.Forms.Button btSixKey;
        private System.Windows.Forms.Button btFourKey;
        private System.Windows.Forms.Button btEightKey;
        private System.Windows.Forms.Button btNineKey;
        private System.Windows.Forms.Button btSevenKey;
        private System.Windows.Forms.Button btDashAndUnderbar;
        private System.Windows.Forms.Button btClear;
    }
}
