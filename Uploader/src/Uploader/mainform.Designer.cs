namespace Uploader
{
    partial class mainform
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.NotifyIcon notifyIcon1;

        private System.Windows.Forms.FlowLayoutPanel container_upload;

        private System.Windows.Forms.TextBox tb_uploadNumber;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cb_autoUpload;
      

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 主界面ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 退出ToolStripMenuItem;
        private System.Windows.Forms.CheckBox cb_clearFinishOrder;
      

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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.主界面ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.退出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.container_upload = new System.Windows.Forms.FlowLayoutPanel();
            this.tb_uploadNumber = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_autoUpload = new System.Windows.Forms.CheckBox();
            this.cb_clearFinishOrder = new System.Windows.Forms.CheckBox();
            
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Text = "快印小站订单上传";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.主界面ToolStripMenuItem,
            this.退出ToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(107, 48);
            // 
            // 主界面ToolStripMenuItem
            // 
            this.主界面ToolStripMenuItem.Name = "主界面ToolStripMenuItem";
            this.主界面ToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.主界面ToolStripMenuItem.Text = "主界面";
            this.主界面ToolStripMenuItem.Click += new System.EventHandler(this.主界面ToolStripMenuItem_Click);
            // 
            // 退出ToolStripMenuItem
            // 
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.退出ToolStripMenuItem.Text = "退出";
            this.退出ToolStripMenuItem.Click += new System.EventHandler(this.退出ToolStripMenuItem_Click);
            // 
            // container_upload
            // 
            this.container_upload.AutoScroll = true;
            this.container_upload.BackColor = System.Drawing.Color.White;
            this.container_upload.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.container_upload.Location = new System.Drawing.Point(0, 29);
            this.container_upload.Name = "container_upload";
            this.container_upload.Size = new System.Drawing.Size(541, 237);
            this.container_upload.TabIndex = 2;
            // 
            // tb_uploadNumber
            // 
            this.tb_uploadNumber.Location = new System.Drawing.Point(62, 4);
            this.tb_uploadNumber.Name = "tb_uploadNumber";
            this.tb_uploadNumber.Size = new System.Drawing.Size(55, 21);
            this.tb_uploadNumber.TabIndex = 5;
            this.tb_uploadNumber.Text = "2";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "上传线程";
            // 
            // cb_autoUpload
            // 
            this.cb_autoUpload.AutoSize = true;
            this.cb_autoUpload.Checked = true;
            this.cb_autoUpload.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_autoUpload.Location = new System.Drawing.Point(134, 7);
            this.cb_autoUpload.Name = "cb_autoUpload";
            this.cb_autoUpload.Size = new System.Drawing.Size(72, 16);
            this.cb_autoUpload.TabIndex = 6;
            this.cb_autoUpload.Text = "自动上传";
            this.cb_autoUpload.UseVisualStyleBackColor = true;
            this.cb_autoUpload.CheckedChanged += new System.EventHandler(this.cb_autoUpload_CheckedChanged);
            // 
            // cb_clearFinishOrder
            // 
            this.cb_clearFinishOrder.AutoSize = true;
            this.cb_clearFinishOrder.Location = new System.Drawing.Point(223, 6);
            this.cb_clearFinishOrder.Name = "cb_clearFinishOrder";
            this.cb_clearFinishOrder.Size = new System.Drawing.Size(96, 16);
            this.cb_clearFinishOrder.TabIndex = 8;
            this.cb_clearFinishOrder.Text = "清除完成订单";
            this.cb_clearFinishOrder.UseVisualStyleBackColor = true;
            this.cb_clearFinishOrder.CheckedChanged += new System.EventHandler(this.cb_clearFinishOrder_CheckedChanged);
            // 
            // mainform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 266);
            this.Controls.Add(this.cb_clearFinishOrder);
            this.Controls.Add(this.cb_autoUpload);
            this.Controls.Add(this.tb_uploadNumber);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.container_upload);
            this.MaximizeBox = false;
            this.Name = "mainform";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "订单上传监视器";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Deactivate += new System.EventHandler(this.mainform_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mainform_FormClosing);
            this.Load += new System.EventHandler(this.mainform_Load);
            this.SizeChanged += new System.EventHandler(this.mainform_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.mainform_VisibleChanged);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        

        #endregion
    }
}
