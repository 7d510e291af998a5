namespace SReader.Tools
{
    partial class ucDownloader
    {
        /// <summary> 
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 사용중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 구성 요소 디자이너에서 생성한 코드

        /// <summary> 
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonDump = new System.Windows.Forms.Button();
            this.textBoxFilename = new System.Windows.Forms.TextBox();
            this.buttonFileNew = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonFileOpen = new System.Windows.Forms.Button();
            this.textBoxCodeList = new System.Windows.Forms.TextBox();
            this.openFileDialogHex = new System.Windows.Forms.OpenFileDialog();
            this.progressBarUpdate = new System.Windows.Forms.ProgressBar();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rbReaderP1_1024 = new System.Windows.Forms.RadioButton();
            this.rbReaderS1 = new System.Windows.Forms.RadioButton();
            this.rbReaderS4 = new System.Windows.Forms.RadioButton();
            this.buttonGetInfo = new System.Windows.Forms.Button();
            this.textBoxReaderBootLoader = new System.Windows.Forms.TextBox();
            this.rbReaderS3 = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.rbReaderS2 = new System.Windows.Forms.RadioButton();
            this.rbReaderP1_16 = new System.Windows.Forms.RadioButton();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.groupBoxImageInfo = new System.Windows.Forms.GroupBox();
            this.rbImgP0 = new System.Windows.Forms.RadioButton();
            this.rbImgS1 = new System.Windows.Forms.RadioButton();
            this.rbImgS4 = new System.Windows.Forms.RadioButton();
            this.rbImgS3 = new System.Windows.Forms.RadioButton();
            this.rbImgS2 = new System.Windows.Forms.RadioButton();
            this.rbImgP1 = new System.Windows.Forms.RadioButton();
            this.textImageBoxBootloader = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbTargetReader = new System.Windows.Forms.RadioButton();
            this.rbTargetRFID = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBoxImageInfo.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonDump);
            this.groupBox2.Controls.Add(this.textBoxFilename);
            this.groupBox2.Controls.Add(this.buttonFileNew);
            this.groupBox2.Controls.Add(this.buttonUpdate);
            this.groupBox2.Controls.Add(this.buttonFileOpen);
            this.groupBox2.Location = new System.Drawing.Point(335, 3);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Size = new System.Drawing.Size(508, 98);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "File";
            // 
            // buttonDump
            // 
            this.buttonDump.Location = new System.Drawing.Point(239, 23);
            this.buttonDump.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonDump.Name = "buttonDump";
            this.buttonDump.Size = new System.Drawing.Size(106, 40);
            this.buttonDump.TabIndex = 10;
            this.buttonDump.Text = "Dump";
            this.buttonDump.UseVisualStyleBackColor = true;
            this.buttonDump.Click += new System.EventHandler(this.buttonDump_Click);
            // 
            // textBoxFilename
            // 
            this.textBoxFilename.Location = new System.Drawing.Point(15, 72);
            this.textBoxFilename.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.textBoxFilename.Name = "textBoxFilename";
            this.textBoxFilename.Size = new System.Drawing.Size(446, 21);
            this.textBoxFilename.TabIndex = 5;
            // 
            // buttonFileNew
            // 
            this.buttonFileNew.Location = new System.Drawing.Point(15, 23);
            this.buttonFileNew.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonFileNew.Name = "buttonFileNew";
            this.buttonFileNew.Size = new System.Drawing.Size(106, 40);
            this.buttonFileNew.TabIndex = 7;
            this.buttonFileNew.Text = "New";
            this.buttonFileNew.UseVisualStyleBackColor = true;
            this.buttonFileNew.Click += new System.EventHandler(this.buttonFileNew_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Location = new System.Drawing.Point(355, 23);
            this.buttonUpdate.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(106, 40);
            this.buttonUpdate.TabIndex = 9;
            this.buttonUpdate.Text = "Update";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonFileOpen
            // 
            this.buttonFileOpen.Location = new System.Drawing.Point(127, 23);
            this.buttonFileOpen.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonFileOpen.Name = "buttonFileOpen";
            this.buttonFileOpen.Size = new System.Drawing.Size(106, 40);
            this.buttonFileOpen.TabIndex = 6;
            this.buttonFileOpen.Text = "Open";
            this.buttonFileOpen.UseVisualStyleBackColor = true;
            this.buttonFileOpen.Click += new System.EventHandler(this.buttonFileOpen_Click);
            // 
            // textBoxCodeList
            // 
            this.textBoxCodeList.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxCodeList.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxCodeList.Location = new System.Drawing.Point(335, 110);
            this.textBoxCodeList.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.textBoxCodeList.Multiline = true;
            this.textBoxCodeList.Name = "textBoxCodeList";
            this.textBoxCodeList.ReadOnly = true;
            this.textBoxCodeList.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.textBoxCodeList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxCodeList.Size = new System.Drawing.Size(508, 347);
            this.textBoxCodeList.TabIndex = 11;
            this.textBoxCodeList.WordWrap = false;
            // 
            // openFileDialogHex
            // 
            this.openFileDialogHex.DefaultExt = "hex";
            this.openFileDialogHex.FileName = "*.hex";
            this.openFileDialogHex.Filter = "Hex files (*.hex)|*.hex";
            this.openFileDialogHex.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialogHex_FileOk);
            // 
            // progressBarUpdate
            // 
            this.progressBarUpdate.Location = new System.Drawing.Point(335, 465);
            this.progressBarUpdate.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.progressBarUpdate.Name = "progressBarUpdate";
            this.progressBarUpdate.Size = new System.Drawing.Size(508, 21);
            this.progressBarUpdate.TabIndex = 12;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rbReaderP1_1024);
            this.groupBox3.Controls.Add(this.rbReaderS1);
            this.groupBox3.Controls.Add(this.rbReaderS4);
            this.groupBox3.Controls.Add(this.buttonGetInfo);
            this.groupBox3.Controls.Add(this.textBoxReaderBootLoader);
            this.groupBox3.Controls.Add(this.rbReaderS3);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.rbReaderS2);
            this.groupBox3.Controls.Add(this.rbReaderP1_16);
            this.groupBox3.Controls.Add(this.textBoxInfo);
            this.groupBox3.Location = new System.Drawing.Point(169, 81);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(160, 406);
            this.groupBox3.TabIndex = 2265;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Reader Info.";
            // 
            // rbReaderP1_1024
            // 
            this.rbReaderP1_1024.AutoSize = true;
            this.rbReaderP1_1024.Location = new System.Drawing.Point(9, 231);
            this.rbReaderP1_1024.Name = "rbReaderP1_1024";
            this.rbReaderP1_1024.Size = new System.Drawing.Size(123, 19);
            this.rbReaderP1_1024.TabIndex = 2299;
            this.rbReaderP1_1024.TabStop = true;
            this.rbReaderP1_1024.Text = "RED4(S) P1 1024";
            this.rbReaderP1_1024.UseVisualStyleBackColor = true;
            // 
            // rbReaderS1
            // 
            this.rbReaderS1.AutoSize = true;
            this.rbReaderS1.Location = new System.Drawing.Point(9, 256);
            this.rbReaderS1.Name = "rbReaderS1";
            this.rbReaderS1.Size = new System.Drawing.Size(71, 19);
            this.rbReaderS1.TabIndex = 2295;
            this.rbReaderS1.TabStop = true;
            this.rbReaderS1.Text = "8051 S1";
            this.rbReaderS1.UseVisualStyleBackColor = true;
            // 
            // rbReaderS4
            // 
            this.rbReaderS4.AutoSize = true;
            this.rbReaderS4.Location = new System.Drawing.Point(9, 331);
            this.rbReaderS4.Name = "rbReaderS4";
            this.rbReaderS4.Size = new System.Drawing.Size(98, 19);
            this.rbReaderS4.TabIndex = 2298;
            this.rbReaderS4.TabStop = true;
            this.rbReaderS4.Text = "Freescale S4";
            this.rbReaderS4.UseVisualStyleBackColor = true;
            // 
            // buttonGetInfo
            // 
            this.buttonGetInfo.Location = new System.Drawing.Point(9, 357);
            this.buttonGetInfo.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.buttonGetInfo.Name = "buttonGetInfo";
            this.buttonGetInfo.Size = new System.Drawing.Size(95, 40);
            this.buttonGetInfo.TabIndex = 10;
            this.buttonGetInfo.Text = "Get Info";
            this.buttonGetInfo.UseVisualStyleBackColor = true;
            this.buttonGetInfo.Click += new System.EventHandler(this.buttonGetInfo_Click);
            // 
            // textBoxReaderBootLoader
            // 
            this.textBoxReaderBootLoader.Location = new System.Drawing.Point(9, 151);
            this.textBoxReaderBootLoader.Name = "textBoxReaderBootLoader";
            this.textBoxReaderBootLoader.Size = new System.Drawing.Size(145, 21);
            this.textBoxReaderBootLoader.TabIndex = 2290;
            this.textBoxReaderBootLoader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // rbReaderS3
            // 
            this.rbReaderS3.AutoSize = true;
            this.rbReaderS3.Location = new System.Drawing.Point(9, 306);
            this.rbReaderS3.Name = "rbReaderS3";
            this.rbReaderS3.Size = new System.Drawing.Size(98, 19);
            this.rbReaderS3.TabIndex = 2297;
            this.rbReaderS3.TabStop = true;
            this.rbReaderS3.Text = "Freescale S3";
            this.rbReaderS3.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 133);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(70, 15);
            this.label5.TabIndex = 2289;
            this.label5.Text = "Bootloader:";
            // 
            // rbReaderS2
            // 
            this.rbReaderS2.AutoSize = true;
            this.rbReaderS2.Location = new System.Drawing.Point(9, 281);
            this.rbReaderS2.Name = "rbReaderS2";
            this.rbReaderS2.Size = new System.Drawing.Size(98, 19);
            this.rbReaderS2.TabIndex = 2296;
            this.rbReaderS2.TabStop = true;
            this.rbReaderS2.Text = "Freescale S2";
            this.rbReaderS2.UseVisualStyleBackColor = true;
            // 
            // rbReaderP1_16
            // 
            this.rbReaderP1_16.AutoSize = true;
            this.rbReaderP1_16.Location = new System.Drawing.Point(9, 206);
            this.rbReaderP1_16.Name = "rbReaderP1_16";
            this.rbReaderP1_16.Size = new System.Drawing.Size(109, 19);
            this.rbReaderP1_16.TabIndex = 2295;
            this.rbReaderP1_16.TabStop = true;
            this.rbReaderP1_16.Text = "RED4(S) P1 16";
            this.rbReaderP1_16.UseVisualStyleBackColor = true;
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Location = new System.Drawing.Point(9, 23);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxInfo.Size = new System.Drawing.Size(145, 107);
            this.textBoxInfo.TabIndex = 2266;
            // 
            // groupBoxImageInfo
            // 
            this.groupBoxImageInfo.Controls.Add(this.rbImgP0);
            this.groupBoxImageInfo.Controls.Add(this.rbImgS1);
            this.groupBoxImageInfo.Controls.Add(this.rbImgS4);
            this.groupBoxImageInfo.Controls.Add(this.rbImgS3);
            this.groupBoxImageInfo.Controls.Add(this.rbImgS2);
            this.groupBoxImageInfo.Controls.Add(this.rbImgP1);
            this.groupBoxImageInfo.Controls.Add(this.textImageBoxBootloader);
            this.groupBoxImageInfo.Controls.Add(this.label3);
            this.groupBoxImageInfo.Location = new System.Drawing.Point(3, 81);
            this.groupBoxImageInfo.Name = "groupBoxImageInfo";
            this.groupBoxImageInfo.Size = new System.Drawing.Size(160, 406);
            this.groupBoxImageInfo.TabIndex = 2266;
            this.groupBoxImageInfo.TabStop = false;
            this.groupBoxImageInfo.Text = "Image Info.";
            // 
            // rbImgP0
            // 
            this.rbImgP0.AutoSize = true;
            this.rbImgP0.Location = new System.Drawing.Point(9, 181);
            this.rbImgP0.Name = "rbImgP0";
            this.rbImgP0.Size = new System.Drawing.Size(76, 19);
            this.rbImgP0.TabIndex = 2295;
            this.rbImgP0.TabStop = true;
            this.rbImgP0.Text = "RED4 P0";
            this.rbImgP0.UseVisualStyleBackColor = true;
            // 
            // rbImgS1
            // 
            this.rbImgS1.AutoSize = true;
            this.rbImgS1.Location = new System.Drawing.Point(9, 256);
            this.rbImgS1.Name = "rbImgS1";
            this.rbImgS1.Size = new System.Drawing.Size(71, 19);
            this.rbImgS1.TabIndex = 2294;
            this.rbImgS1.TabStop = true;
            this.rbImgS1.Text = "8051 S1";
            this.rbImgS1.UseVisualStyleBackColor = true;
            // 
            // rbImgS4
            // 
            this.rbImgS4.AutoSize = true;
            this.rbImgS4.Location = new System.Drawing.Point(9, 331);
            this.rbImgS4.Name = "rbImgS4";
            this.rbImgS4.Size = new System.Drawing.Size(98, 19);
            this.rbImgS4.TabIndex = 2293;
            this.rbImgS4.TabStop = true;
            this.rbImgS4.Text = "Freescale S4";
            this.rbImgS4.UseVisualStyleBackColor = true;
            // 
            // rbImgS3
            // 
            this.rbImgS3.AutoSize = true;
            this.rbImgS3.Location = new System.Drawing.Point(9, 306);
            this.rbImgS3.Name = "rbImgS3";
            this.rbImgS3.Size = new System.Drawing.Size(98, 19);
            this.rbImgS3.TabIndex = 2292;
            this.rbImgS3.TabStop = true;
            this.rbImgS3.Text = "Freescale S3";
            this.rbImgS3.UseVisualStyleBackColor = true;
            // 
            // rbImgS2
            // 
            this.rbImgS2.AutoSize = true;
            this.rbImgS2.Location = new System.Drawing.Point(9, 281);
            this.rbImgS2.Name = "rbImgS2";
            this.rbImgS2.Size = new System.Drawing.Size(98, 19);
            this.rbImgS2.TabIndex = 2291;
            this.rbImgS2.TabStop = true;
            this.rbImgS2.Text = "Freescale S2";
            this.rbImgS2.UseVisualStyleBackColor = true;
            // 
            // rbImgP1
            // 
            this.rbImgP1.AutoSize = true;
            this.rbImgP1.Location = new System.Drawing.Point(9, 206);
            this.rbImgP1.Name = "rbImgP1";
            this.rbImgP1.Size = new System.Drawing.Size(92, 19);
            this.rbImgP1.TabIndex = 2289;
            this.rbImgP1.TabStop = true;
            this.rbImgP1.Text = "RED4(S) P1";
            this.rbImgP1.UseVisualStyleBackColor = true;
            // 
            // textImageBoxBootloader
            // 
            this.textImageBoxBootloader.Location = new System.Drawing.Point(9, 151);
            this.textImageBoxBootloader.Name = "textImageBoxBootloader";
            this.textImageBoxBootloader.Size = new System.Drawing.Size(145, 21);
            this.textImageBoxBootloader.TabIndex = 2288;
            this.textImageBoxBootloader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 133);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 15);
            this.label3.TabIndex = 2287;
            this.label3.Text = "Bootloader:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbTargetReader);
            this.groupBox1.Controls.Add(this.rbTargetRFID);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(326, 72);
            this.groupBox1.TabIndex = 2267;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Target";
            // 
            // rbTargetReader
            // 
            this.rbTargetReader.AutoSize = true;
            this.rbTargetReader.Checked = true;
            this.rbTargetReader.Location = new System.Drawing.Point(175, 34);
            this.rbTargetReader.Name = "rbTargetReader";
            this.rbTargetReader.Size = new System.Drawing.Size(66, 19);
            this.rbTargetReader.TabIndex = 2297;
            this.rbTargetReader.TabStop = true;
            this.rbTargetReader.Text = "Reader";
            this.rbTargetReader.UseVisualStyleBackColor = true;
            // 
            // rbTargetRFID
            // 
            this.rbTargetRFID.AutoSize = true;
            this.rbTargetRFID.Location = new System.Drawing.Point(9, 34);
            this.rbTargetRFID.Name = "rbTargetRFID";
            this.rbTargetRFID.Size = new System.Drawing.Size(96, 19);
            this.rbTargetRFID.TabIndex = 2296;
            this.rbTargetRFID.TabStop = true;
            this.rbTargetRFID.Text = "RFID Module";
            this.rbTargetRFID.UseVisualStyleBackColor = true;
            // 
            // ucDownloader
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxImageInfo);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.textBoxCodeList);
            this.Controls.Add(this.progressBarUpdate);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ucDownloader";
            this.Size = new System.Drawing.Size(846, 490);
            this.Load += new System.EventHandler(this.FormDownloader_Load);
            this.VisibleChanged += new System.EventHandler(this.ucDownloader_VisibleChanged);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBoxImageInfo.ResumeLayout(false);
            this.groupBoxImageInfo.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
