namespace IxlaLix.ReportSystem.WordAddinCommon
{
    partial class FillCCAlert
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
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.btn_FillAll = new System.Windows.Forms.Button();
            this.btn_Fill = new System.Windows.Forms.Button();
            this.btn_Skip = new System.Windows.Forms.Button();
            this.btn_Stop = new System.Windows.Forms.Button();
            this.cbx_Sign = new System.Windows.Forms.ComboBox();
            this.pictureBox_Line = new System.Windows.Forms.PictureBox();
            this.pictureBox_Blank = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Line)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Blank)).BeginInit();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Enabled = false;
            this.richTextBox1.Location = new System.Drawing.Point(11, 135);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(135, 21);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // btn_FillAll
            // 
            this.btn_FillAll.Location = new System.Drawing.Point(170, 162);
            this.btn_FillAll.Name = "btn_FillAll";
            this.btn_FillAll.Size = new System.Drawing.Size(80, 25);
            this.btn_FillAll.TabIndex = 2;
            this.btn_FillAll.Text = "";
            this.btn_FillAll.UseVisualStyleBackColor = true;
            this.btn_FillAll.Click += new System.EventHandler(this.btn_FillAll_Click);
            // 
            // btn_Fill
            // 
            this.btn_Fill.Location = new System.Drawing.Point(104, 162);
            this.btn_Fill.Name = "btn_Fill";
            this.btn_Fill.Size = new System.Drawing.Size(60, 25);
            this.btn_Fill.TabIndex = 1;
            this.btn_Fill.Text = "";
            this.btn_Fill.UseVisualStyleBackColor = true;
            this.btn_Fill.Click += new System.EventHandler(this.btn_Fill_Click);
            // 
            // btn_Skip
            // 
            this.btn_Skip.Location = new System.Drawing.Point(256, 162);
            this.btn_Skip.Name = "btn_Skip";
            this.btn_Skip.Size = new System.Drawing.Size(100, 25);
            this.btn_Skip.TabIndex = 1;
            this.btn_Skip.Text = "";
            this.btn_Skip.UseVisualStyleBackColor = true;
            this.btn_Skip.Click += new System.EventHandler(this.btn_Skip_Click);
            // 
            // btn_Stop
            // 
            this.btn_Stop.Location = new System.Drawing.Point(362, 162);
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.Size = new System.Drawing.Size(60, 25);
            this.btn_Stop.TabIndex = 2;
            this.btn_Stop.Text = "";
            this.btn_Stop.UseVisualStyleBackColor = true;
            this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
            // 
            // cbx_Sign
            // 
            this.cbx_Sign.FormattingEnabled = true;
            this.cbx_Sign.Items.AddRange(new object[] {
            "其中:注册会计师...",
            "其中:负责人..."});
            this.cbx_Sign.Location = new System.Drawing.Point(152, 135);
            this.cbx_Sign.Name = "cbx_Sign";
            this.cbx_Sign.Size = new System.Drawing.Size(149, 20);
            this.cbx_Sign.TabIndex = 3;
            this.cbx_Sign.TextChanged += new System.EventHandler(this.cbx_Sign_TextChanged);
            // 
            // pictureBox_Line
            // 
            this.pictureBox_Line.Image = global::IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.FileFillLine;
            this.pictureBox_Line.Location = new System.Drawing.Point(12, 12);
            this.pictureBox_Line.Name = "pictureBox_Line";
            this.pictureBox_Line.Size = new System.Drawing.Size(409, 117);
            this.pictureBox_Line.TabIndex = 5;
            this.pictureBox_Line.TabStop = false;
            // 
            // pictureBox_Blank
            // 
            this.pictureBox_Blank.Image = global::IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.FileFillBlank;
            this.pictureBox_Blank.InitialImage = global::IxlaLix.ReportSystem.WordAddinCommon.Properties.Resources.FileFillBlank;
            this.pictureBox_Blank.Location = new System.Drawing.Point(12, 12);
            this.pictureBox_Blank.Name = "pictureBox_Blank";
            this.pictureBox_Blank.Size = new System.Drawing.Size(410, 117);
            this.pictureBox_Blank.TabIndex = 4;
            this.pictureBox_Blank.TabStop = false;
            // 
            // FillCCAlert
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 199);
            this.Controls.Add(this.pictureBox_Line);
            this.Controls.Add(this.pictureBox_Blank);
            this.Controls.Add(this.cbx_Sign);
            this.Controls.Add(this.btn_Stop);
            this.Controls.Add(this.btn_Skip);
            this.Controls.Add(this.btn_FillAll);
            this.Controls.Add(this.btn_Fill);
            this.Controls.Add(this.richTextBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FillCCAlert";
            this.ShowInTaskbar = false;
            this.Text = "";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Line)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Blank)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Button btn_FillAll;
        private System.Windows.Forms.Button btn_Fill;
        private System.Windows.Forms.Button btn_Skip;
        private System.Windows.Forms.Button btn_Stop;
        private System.Windows.Forms.ComboBox cbx_Sign;
        private System.Windows.Forms.PictureBox pictureBox_Blank;
        private System.Windows.Forms.PictureBox pictureBox_Line;
    }
}
