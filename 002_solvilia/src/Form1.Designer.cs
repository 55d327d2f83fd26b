namespace solvilia
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.panel1 = new System.Windows.Forms.Panel();
            this.mLabAbout = new System.Windows.Forms.Label();
            this.mLabStatus = new System.Windows.Forms.Label();
            this.skinTabControl1 = new CCWin.SkinControl.SkinTabControl();
            this.skinTabPage1 = new CCWin.SkinControl.SkinTabPage();
            this.mRBtnIssueCard = new System.Windows.Forms.RadioButton();
            this.mRBtnRecoverCard = new System.Windows.Forms.RadioButton();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.mTextUserKey = new CCWin.SkinControl.SkinWaterTextBox();
            this.mBtnRecoverCard = new CCWin.SkinControl.SkinButton();
            this.mBtnInitSam = new CCWin.SkinControl.SkinButton();
            this.mBtnInitDevice = new CCWin.SkinControl.SkinButton();
            this.skinTabPage2 = new CCWin.SkinControl.SkinTabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.mTextUserKeyAuto = new CCWin.SkinControl.SkinWaterTextBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.mRBtnInitSubCard = new System.Windows.Forms.RadioButton();
            this.panel7 = new System.Windows.Forms.Panel();
            this.mBtnInitUserAuto = new CCWin.SkinControl.SkinButton();
            this.mBtnInitSubCard1 = new CCWin.SkinControl.SkinButton();
            this.mBtnInitSamAuto = new CCWin.SkinControl.SkinButton();
            this.mBtnInitDeviceAuto = new CCWin.SkinControl.SkinButton();
            this.mLabTitle = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.skinTabControl1.SuspendLayout();
            this.skinTabPage1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.skinTabPage2.SuspendLayout();
            this.panel8.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.mLabAbout);
            this.panel1.Controls.Add(this.mLabStatus);
            this.panel1.Controls.Add(this.skinTabControl1);
            this.panel1.Location = new System.Drawing.Point(1, 51);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(394, 534);
            this.panel1.TabIndex = 0;
            // 
            // mLabAbout
            // 
            this.mLabAbout.AutoSize = true;
            this.mLabAbout.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mLabAbout.ForeColor = System.Drawing.Color.Gray;
            this.mLabAbout.Location = new System.Drawing.Point(269, 490);
            this.mLabAbout.Name = "mLabAbout";
            this.mLabAbout.Size = new System.Drawing.Size(97, 17);
            this.mLabAbout.TabIndex = 2;
            this.mLabAbout.Text = "About software";
            this.mLabAbout.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mLabAbout_MouseDown);
            this.mLabAbout.MouseEnter += new System.EventHandler(this.mLabAbout_MouseEnter);
            this.mLabAbout.MouseLeave += new System.EventHandler(this.mLabAbout_MouseLeave);
            // 
            // mLabStatus
            // 
            this.mLabStatus.ForeColor = System.Drawing.Color.DimGray;
            this.mLabStatus.Location = new System.Drawing.Point(3, 512);
            this.mLabStatus.Name = "mLabStatus";
            this.mLabStatus.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.mLabStatus.Size = new System.Drawing.Size(373, 19);
            this.mLabStatus.TabIndex = 1;
            this.mLabStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // skinTabControl1
            // 
            this.skinTabControl1.AnimationStart = true;
            this.skinTabControl1.AnimatorType = CCWin.SkinControl.AnimationType.HorizSlide;
            this.skinTabControl1.CloseRect = new System.Drawing.Rectangle(2, 2, 12, 12);
            this.skinTabControl1.Controls.Add(this.skinTabPage1);
            this.skinTabControl1.Controls.Add(this.skinTabPage2);
            this.skinTabControl1.HeadBack = null;
            this.skinTabControl1.ImgTxtOffset = new System.Drawing.Point(0, 0);
            this.skinTabControl1.Interval = 25;
            this.skinTabControl1.ItemSize = new System.Drawing.Size(180, 36);
            this.skinTabControl1.ItemStretch = true;
            this.skinTabControl1.Location = new System.Drawing.Point(16, 15);
            this.skinTabControl1.Name = "skinTabControl1";
            this.skinTabControl1.PageArrowDown = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageArrowDown")));
            this.skinTabControl1.PageArrowHover = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageArrowHover")));
            this.skinTabControl1.PageCloseHover = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageCloseHover")));
            this.skinTabControl1.PageCloseNormal = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageCloseNormal")));
            this.skinTabControl1.PageDown = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageDown")));
            this.skinTabControl1.PageDownTxtColor = System.Drawing.Color.DimGray;
            this.skinTabControl1.PageHover = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageHover")));
            this.skinTabControl1.PageHoverTxtColor = System.Drawing.Color.DodgerBlue;
            this.skinTabControl1.PageImagePosition = CCWin.SkinControl.SkinTabControl.ePageImagePosition.Left;
            this.skinTabControl1.PageNorml = ((System.Drawing.Image)(resources.GetObject("skinTabControl1.PageNorml")));
            this.skinTabControl1.PageNormlTxtColor = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(164)))), ((int)(((byte)(166)))));
            this.skinTabControl1.SelectedIndex = 1;
            this.skinTabControl1.Size = new System.Drawing.Size(364, 470);
            this.skinTabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.skinTabControl1.TabIndex = 0;
            // 
            // skinTabPage1
            // 
            this.skinTabPage1.BackColor = System.Drawing.Color.White;
            this.skinTabPage1.Controls.Add(this.mRBtnIssueCard);
            this.skinTabPage1.Controls.Add(this.mRBtnRecoverCard);
            this.skinTabPage1.Controls.Add(this.panel6);
            this.skinTabPage1.Controls.Add(this.mBtnRecoverCard);
            this.skinTabPage1.Controls.Add(this.mBtnInitSam);
            this.skinTabPage1.Controls.Add(this.mBtnInitDevice);
            this.skinTabPage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.skinTabPage1.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.skinTabPage1.Location = new System.Drawing.Point(0, 36);
            this.skinTabPage1.Name = "skinTabPage1";
            this.skinTabPage1.Size = new System.Drawing.Size(364, 434);
            this.skinTabPage1.TabIndex = 0;
            this.skinTabPage1.TabItemImage = null;
            this.skinTabPage1.Text = "Manual card issuance";
            // 
            // mRBtnIssueCard
            // 
            this.mRBtnIssueCard.AutoSize = true;
            this.mRBtnIssueCard.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mRBtnIssueCard.ForeColor = System.Drawing.Color.DimGray;
            this.mRBtnIssueCard.Location = new System.Drawing.Point(74, 26);
            this.mRBtnIssueCard.Name = "mRBtnIssueCard";
            this.mRBtnIssueCard.Size = new System.Drawing.Size(86, 21);
            this.mRBtnIssueCard.TabIndex = 3;
            this.mRBtnIssueCard.TabStop = true;
            this.mRBtnIssueCard.Text = "Issue card";
            this.mRBtnIssueCard.UseVisualStyleBackColor = true;
            this.mRBtnIssueCard.Click += new System.EventHandler(this.mRBtnIssueCard_Click);
            // 
            // mRBtnRecoverCard
            // 
            this.mRBtnRecoverCard.AutoSize = true;
            this.mRBtnRecoverCard.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mRBtnRecoverCard.ForeColor = System.Drawing.Color.DimGray;
            this.mRBtnRecoverCard.Location = new System.Drawing.Point(223, 26);
            this.mRBtnRecoverCard.Name = "mRBtnRecoverCard";
            this.mRBtnRecoverCard.Size = new System.Drawing.Size(99, 21);
            this.mRBtnRecoverCard.TabIndex = 3;
            this.mRBtnRecoverCard.TabStop = true;
            this.mRBtnRecoverCard.Text = "Recycle card";
            this.mRBtnRecoverCard.UseVisualStyleBackColor = true;
            this.mRBtnRecoverCard.Click += new System.EventHandler(this.mRBtnIssueCard_Click);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.panel3);
            this.panel6.Controls.Add(this.panel2);
            this.panel6.Controls.Add(this.mTextUserKey);
            this.panel6.Location = new System.Drawing.Point(0, 350);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(364, 51);
            this.panel6.TabIndex = 2;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.Gainsboro;
            this.panel3.Location = new System.Drawing.Point(5, 40);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(356, 1);
            this.panel3.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Gainsboro;
            this.panel2.Location = new System.Drawing.Point(5, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(356, 1);
            this.panel2.TabIndex = 1;
            // 
            // mTextUserKey
            // 
            this.mTextUserKey.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mTextUserKey.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mTextUserKey.Location = new System.Drawing.Point(13, 14);
            this.mTextUserKey.MaxLength = 32;
            this.mTextUserKey.Name = "mTextUserKey";
            this.mTextUserKey.Size = new System.Drawing.Size(337, 19);
            this.mTextUserKey.TabIndex = 1;
            this.mTextUserKey.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mTextUserKey.WaterColor = System.Drawing.Color.LightGray;
            this.mTextUserKey.WaterText = "Please input 16 bytes user key";
            // 
            // mBtnRecoverCard
            // 
            this.mBtnRecoverCard.BackColor = System.Drawing.Color.Transparent;
            this.mBtnRecoverCard.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnRecoverCard.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnRecoverCard.DownBack")));
            this.mBtnRecoverCard.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnRecoverCard.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnRecoverCard.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnRecoverCard.Location = new System.Drawing.Point(56, 270);
            this.mBtnRecoverCard.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnRecoverCard.MouseBack")));
            this.mBtnRecoverCard.Name = "mBtnRecoverCard";
            this.mBtnRecoverCard.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnRecoverCard.NormlBack")));
            this.mBtnRecoverCard.Size = new System.Drawing.Size(263, 56);
            this.mBtnRecoverCard.TabIndex = 0;
            this.mBtnRecoverCard.Text = "Recycle user card";
            this.mBtnRecoverCard.UseVisualStyleBackColor = false;
            this.mBtnRecoverCard.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mBtnRecoverCard_MouseUp);
            // 
            // mBtnInitSam
            // 
            this.mBtnInitSam.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitSam.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitSam.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSam.DownBack")));
            this.mBtnInitSam.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitSam.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitSam.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitSam.Location = new System.Drawing.Point(56, 173);
            this.mBtnInitSam.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSam.MouseBack")));
            this.mBtnInitSam.Name = "mBtnInitSam";
            this.mBtnInitSam.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSam.NormlBack")));
            this.mBtnInitSam.Size = new System.Drawing.Size(263, 56);
            this.mBtnInitSam.TabIndex = 0;
            this.mBtnInitSam.Text = "2. Init sub card and user card";
            this.mBtnInitSam.UseVisualStyleBackColor = false;
            this.mBtnInitSam.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mBtnInitSam_MouseUp);
            // 
            // mBtnInitDevice
            // 
            this.mBtnInitDevice.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitDevice.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitDevice.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDevice.DownBack")));
            this.mBtnInitDevice.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitDevice.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitDevice.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitDevice.Location = new System.Drawing.Point(56, 76);
            this.mBtnInitDevice.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDevice.MouseBack")));
            this.mBtnInitDevice.Name = "mBtnInitDevice";
            this.mBtnInitDevice.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDevice.NormlBack")));
            this.mBtnInitDevice.Size = new System.Drawing.Size(263, 56);
            this.mBtnInitDevice.TabIndex = 0;
            this.mBtnInitDevice.Text = "1. Connect device";
            this.mBtnInitDevice.UseVisualStyleBackColor = false;
            this.mBtnInitDevice.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mBtnInitDevice_MouseUp);
            // 
            // skinTabPage2
            // 
            this.skinTabPage2.BackColor = System.Drawing.Color.White;
            this.skinTabPage2.Controls.Add(this.panel8);
            this.skinTabPage2.Controls.Add(this.radioButton2);
            this.skinTabPage2.Controls.Add(this.mRBtnInitSubCard);
            this.skinTabPage2.Controls.Add(this.panel7);
            this.skinTabPage2.Controls.Add(this.mBtnInitUserAuto);
            this.skinTabPage2.Controls.Add(this.mBtnInitSubCard1);
            this.skinTabPage2.Controls.Add(this.mBtnInitSamAuto);
            this.skinTabPage2.Controls.Add(this.mBtnInitDeviceAuto);
            this.skinTabPage2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.skinTabPage2.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.skinTabPage2.Location = new System.Drawing.Point(0, 36);
            this.skinTabPage2.Name = "skinTabPage2";
            this.skinTabPage2.Size = new System.Drawing.Size(364, 434);
            this.skinTabPage2.TabIndex = 1;
            this.skinTabPage2.TabItemImage = null;
            this.skinTabPage2.Text = "Auto card issuance";
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.panel4);
            this.panel8.Controls.Add(this.panel5);
            this.panel8.Controls.Add(this.mTextUserKeyAuto);
            this.panel8.Location = new System.Drawing.Point(-1, 194);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(372, 58);
            this.panel8.TabIndex = 11;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.Gainsboro;
            this.panel4.Location = new System.Drawing.Point(6, 42);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(356, 1);
            this.panel4.TabIndex = 5;
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.Gainsboro;
            this.panel5.Location = new System.Drawing.Point(6, 7);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(356, 1);
            this.panel5.TabIndex = 6;
            // 
            // mTextUserKeyAuto
            // 
            this.mTextUserKeyAuto.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mTextUserKeyAuto.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mTextUserKeyAuto.Location = new System.Drawing.Point(12, 16);
            this.mTextUserKeyAuto.MaxLength = 32;
            this.mTextUserKeyAuto.Name = "mTextUserKeyAuto";
            this.mTextUserKeyAuto.Size = new System.Drawing.Size(347, 19);
            this.mTextUserKeyAuto.TabIndex = 7;
            this.mTextUserKeyAuto.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.mTextUserKeyAuto.WaterColor = System.Drawing.Color.LightGray;
            this.mTextUserKeyAuto.WaterText = "Please input 16 bytes user key";
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.radioButton2.ForeColor = System.Drawing.Color.DimGray;
            this.radioButton2.Location = new System.Drawing.Point(209, 26);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(133, 21);
            this.radioButton2.TabIndex = 10;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Auto init user card";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Click += new System.EventHandler(this.mRBtnInitSubCard_Click);
            // 
            // mRBtnInitSubCard
            // 
            this.mRBtnInitSubCard.AutoSize = true;
            this.mRBtnInitSubCard.Checked = true;
            this.mRBtnInitSubCard.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mRBtnInitSubCard.ForeColor = System.Drawing.Color.DimGray;
            this.mRBtnInitSubCard.Location = new System.Drawing.Point(50, 26);
            this.mRBtnInitSubCard.Name = "mRBtnInitSubCard";
            this.mRBtnInitSubCard.Size = new System.Drawing.Size(129, 21);
            this.mRBtnInitSubCard.TabIndex = 10;
            this.mRBtnInitSubCard.TabStop = true;
            this.mRBtnInitSubCard.Text = "Auto init sub card";
            this.mRBtnInitSubCard.UseVisualStyleBackColor = true;
            this.mRBtnInitSubCard.Click += new System.EventHandler(this.mRBtnInitSubCard_Click);
            // 
            // panel7
            // 
            this.panel7.BackColor = System.Drawing.Color.Gainsboro;
            this.panel7.Location = new System.Drawing.Point(5, 126);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(356, 1);
            this.panel7.TabIndex = 9;
            // 
            // mBtnInitUserAuto
            // 
            this.mBtnInitUserAuto.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitUserAuto.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitUserAuto.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitUserAuto.DownBack")));
            this.mBtnInitUserAuto.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitUserAuto.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitUserAuto.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitUserAuto.Location = new System.Drawing.Point(108, 340);
            this.mBtnInitUserAuto.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitUserAuto.MouseBack")));
            this.mBtnInitUserAuto.Name = "mBtnInitUserAuto";
            this.mBtnInitUserAuto.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitUserAuto.NormlBack")));
            this.mBtnInitUserAuto.Size = new System.Drawing.Size(145, 40);
            this.mBtnInitUserAuto.TabIndex = 3;
            this.mBtnInitUserAuto.Text = "3. Auto init user card";
            this.mBtnInitUserAuto.UseVisualStyleBackColor = false;
            this.mBtnInitUserAuto.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mBtnInitUserAuto_MouseDown);
            // 
            // mBtnInitSubCard1
            // 
            this.mBtnInitSubCard1.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitSubCard1.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitSubCard1.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSubCard1.DownBack")));
            this.mBtnInitSubCard1.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitSubCard1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitSubCard1.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitSubCard1.Location = new System.Drawing.Point(108, 275);
            this.mBtnInitSubCard1.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSubCard1.MouseBack")));
            this.mBtnInitSubCard1.Name = "mBtnInitSubCard1";
            this.mBtnInitSubCard1.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSubCard1.NormlBack")));
            this.mBtnInitSubCard1.Size = new System.Drawing.Size(145, 40);
            this.mBtnInitSubCard1.TabIndex = 2;
            this.mBtnInitSubCard1.Text = "2. Init sub card";
            this.mBtnInitSubCard1.UseVisualStyleBackColor = false;
            this.mBtnInitSubCard1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mBtnInitSubCard1_MouseDown);
            // 
            // mBtnInitSamAuto
            // 
            this.mBtnInitSamAuto.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitSamAuto.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitSamAuto.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSamAuto.DownBack")));
            this.mBtnInitSamAuto.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitSamAuto.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitSamAuto.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitSamAuto.Location = new System.Drawing.Point(108, 141);
            this.mBtnInitSamAuto.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSamAuto.MouseBack")));
            this.mBtnInitSamAuto.Name = "mBtnInitSamAuto";
            this.mBtnInitSamAuto.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitSamAuto.NormlBack")));
            this.mBtnInitSamAuto.Size = new System.Drawing.Size(145, 40);
            this.mBtnInitSamAuto.TabIndex = 2;
            this.mBtnInitSamAuto.Text = "2. Auto init sub card";
            this.mBtnInitSamAuto.UseVisualStyleBackColor = false;
            this.mBtnInitSamAuto.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mBtnInitSamAuto_MouseDown);
            // 
            // mBtnInitDeviceAuto
            // 
            this.mBtnInitDeviceAuto.BackColor = System.Drawing.Color.Transparent;
            this.mBtnInitDeviceAuto.ControlState = CCWin.SkinClass.ControlState.Normal;
            this.mBtnInitDeviceAuto.DownBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDeviceAuto.DownBack")));
            this.mBtnInitDeviceAuto.DrawType = CCWin.SkinControl.DrawStyle.Img;
            this.mBtnInitDeviceAuto.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mBtnInitDeviceAuto.ForeColor = System.Drawing.Color.DimGray;
            this.mBtnInitDeviceAuto.Location = new System.Drawing.Point(108, 70);
            this.mBtnInitDeviceAuto.MouseBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDeviceAuto.MouseBack")));
            this.mBtnInitDeviceAuto.Name = "mBtnInitDeviceAuto";
            this.mBtnInitDeviceAuto.NormlBack = ((System.Drawing.Image)(resources.GetObject("mBtnInitDeviceAuto.NormlBack")));
            this.mBtnInitDeviceAuto.Size = new System.Drawing.Size(145, 40);
            this.mBtnInitDeviceAuto.TabIndex = 4;
            this.mBtnInitDeviceAuto.Text = "1. Connect device";
            this.mBtnInitDeviceAuto.UseVisualStyleBackColor = false;
            this.mBtnInitDeviceAuto.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mBtnInitDeviceAuto_MouseDown);
            // 
            // mLabTitle
            // 
            this.mLabTitle.AutoSize = true;
            this.mLabTitle.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mLabTitle.ForeColor = System.Drawing.Color.White;
            this.mLabTitle.Location = new System.Drawing.Point(13, 18);
            this.mLabTitle.Name = "mLabTitle";
            this.mLabTitle.Size = new System.Drawing.Size(106, 21);
            this.mLabTitle.TabIndex = 1;
            this.mLabTitle.Text = "国密发卡软件";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(160)))), ((int)(((byte)(252)))));
            this.ClientSize = new System.Drawing.Size(397, 586);
            this.CloseBoxSize = new System.Drawing.Size(29, 34);
            this.CloseDownBack = ((System.Drawing.Image)(resources.GetObject("$this.CloseDownBack")));
            this.CloseMouseBack = ((System.Drawing.Image)(resources.GetObject("$this.CloseMouseBack")));
            this.CloseNormlBack = ((System.Drawing.Image)(resources.GetObject("$this.CloseNormlBack")));
            this.Controls.Add(this.mLabTitle);
            this.Controls.Add(this.panel1);
            this.EffectBack = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MaxSize = new System.Drawing.Size(29, 34);
            this.MiniDownBack = ((System.Drawing.Image)(resources.GetObject("$this.MiniDownBack")));
            this.MiniMouseBack = ((System.Drawing.Image)(resources.GetObject("$this.MiniMouseBack")));
            this.MiniNormlBack = ((System.Drawing.Image)(resources.GetObject("$this.MiniNormlBack")));
            this.MiniSize = new System.Drawing.Size(29, 34);
            this.Name = "Form1";
            this.ShowDrawIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.TitleColor = System.Drawing.Color.Transparent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.skinTabControl1.ResumeLayout(false);
            this.skinTabPage1.ResumeLayout(false);
            this.skinTabPage1.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.skinTabPage2.ResumeLayout(false);
            this.skinTabPage2.PerformLayout();
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private CCWin.SkinControl.SkinTabControl skinTabControl1;
        private CCWin.SkinControl.SkinTabPage skinTabPage1;
        private CCWin.SkinControl.SkinTabPage skinTabPage2;
        private System.Windows.Forms.Label mLabTitle;
        private CCWin.SkinControl.SkinButton mBtnInitDevice;
        private CCWin.SkinControl.SkinButton mBtnInitSam;
        private CCWin.SkinControl.SkinWaterTextBox mTextUserKey;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label mLabStatus;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private CCWin.SkinControl.SkinWaterTextBox mTextUserKeyAuto;
        private CCWin.SkinControl.SkinButton mBtnInitUserAuto;
        private CCWin.SkinControl.SkinButton mBtnInitSamAuto;
        private CCWin.SkinControl.SkinButton mBtnInitDeviceAuto;
        private System.Windows.Forms.Label mLabAbout;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.RadioButton mRBtnIssueCard;
        private System.Windows.Forms.RadioButton mRBtnRecoverCard;
        private CCWin.SkinControl.SkinButton mBtnRecoverCard;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton mRBtnInitSubCard;
        private System.Windows.Forms.Panel panel8;
        private CCWin.SkinControl.SkinButton mBtnInitSubCard1;
    }
}
