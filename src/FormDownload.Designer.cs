namespace SmartDownload
{
    partial class FormDownload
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

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDownload));
            this.pgbProgress = new System.Windows.Forms.ProgressBar();
            this.lblInfo = new System.Windows.Forms.Label();
            this.pcsStart = new System.Diagnostics.Process();
            this.tbxLog = new System.Windows.Forms.TextBox();
            this.lblToolTip = new System.Windows.Forms.Label();
            this.llblWeb = new System.Windows.Forms.LinkLabel();
            this.lblNote = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pgbProgress
            // 
            this.pgbProgress.Location = new System.Drawing.Point(12, 25);
            this.pgbProgress.Name = "pgbProgress";
            this.pgbProgress.Size = new System.Drawing.Size(305, 23);
            this.pgbProgress.TabIndex = 0;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(97, 13);
            this.lblInfo.TabIndex = 1;
            this.lblInfo.Text = "获取下载信息......";
            // 
            // pcsStart
            // 
            this.pcsStart.StartInfo.Domain = "";
            this.pcsStart.StartInfo.FileName = "七雄军师.exe";
            this.pcsStart.StartInfo.LoadUserProfile = false;
            this.pcsStart.StartInfo.Password = null;
            this.pcsStart.StartInfo.StandardErrorEncoding = null;
            this.pcsStart.StartInfo.StandardOutputEncoding = null;
            this.pcsStart.StartInfo.UserName = "";
            this.pcsStart.SynchronizingObject = this;
            // 
            // tbxLog
            // 
            this.tbxLog.Location = new System.Drawing.Point(12, 54);
            this.tbxLog.Multiline = true;
            this.tbxLog.Name = "tbxLog";
            this.tbxLog.ReadOnly = true;
            this.tbxLog.Size = new System.Drawing.Size(305, 120);
            this.tbxLog.TabIndex = 2;
            this.tbxLog.Text = "获取下载信息......";
            // 
            // lblToolTip
            // 
            this.lblToolTip.AutoSize = true;
            this.lblToolTip.Location = new System.Drawing.Point(12, 194);
            this.lblToolTip.Name = "lblToolTip";
            this.lblToolTip.Size = new System.Drawing.Size(235, 13);
            this.lblToolTip.TabIndex = 3;
            this.lblToolTip.Text = "如果更新失败，请到官网手动下载最新版。";
            // 
            // llblWeb
            // 
            this.llblWeb.AutoSize = true;
            this.llblWeb.LinkArea = new System.Windows.Forms.LinkArea(5, 27);
            this.llblWeb.Location = new System.Drawing.Point(12, 212);
            this.llblWeb.Name = "llblWeb";
            this.llblWeb.Size = new System.Drawing.Size(71, 17);
            this.llblWeb.TabIndex = 4;
            this.llblWeb.TabStop = true;
            this.llblWeb.Text = "官网地址 {0}";
            this.llblWeb.UseCompatibleTextRendering = true;
            this.llblWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblWeb_LinkClicked);
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.ForeColor = System.Drawing.Color.Red;
            this.lblNote.Location = new System.Drawing.Point(12, 176);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(204, 13);
            this.lblNote.TabIndex = 5;
            this.lblNote.Text = "更新时请勿启动本目录下的{0}主程序!";
            // 
            // lblProgress
            // 
            this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgress.Location = new System.Drawing.Point(265, 9);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(52, 13);
            this.lblProgress.TabIndex = 6;
            this.lblProgress.Text = "0%";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FormDownload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(329, 238);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.llblWeb);
            this.Controls.Add(this.lblToolTip);
            this.Controls.Add(this.tbxLog);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.pgbProgress);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormDownload";
            this.Text = "{0}更新程序";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDownload_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar pgbProgress;
        private System.Windows.Forms.Label lblInfo;
        private System.Diagnostics.Process pcsStart;
        private System.Windows.Forms.TextBox tbxLog;
        private System.Windows.Forms.LinkLabel llblWeb;
        private System.Windows.Forms.Label lblToolTip;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label lblProgress;
    }
}
