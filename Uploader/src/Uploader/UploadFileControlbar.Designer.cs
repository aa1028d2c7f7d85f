namespace Uploader
{
    partial class UploadFileControlbar
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.lb_speed = new System.Windows.Forms.Label();
            this.lb_filename = new System.Windows.Forms.Label();
            this.btn_pause = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lb_speed
            // 
            this.lb_speed.AutoSize = true;
            this.lb_speed.Location = new System.Drawing.Point(347, 6);
            this.lb_speed.Name = "lb_speed";
            this.lb_speed.Size = new System.Drawing.Size(0, 12);
            this.lb_speed.TabIndex = 9;
            // 
            // lb_filename
            // 
            this.lb_filename.Location = new System.Drawing.Point(4, 4);
            this.lb_filename.Name = "lb_filename";
            this.lb_filename.Size = new System.Drawing.Size(183, 21);
            this.lb_filename.TabIndex = 8;
            this.lb_filename.Text = "label1";
            this.lb_filename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btn_pause
            // 
            this.btn_pause.Enabled = false;
            this.btn_pause.Location = new System.Drawing.Point(441, 1);
            this.btn_pause.Name = "btn_pause";
            this.btn_pause.Size = new System.Drawing.Size(77, 23);
            this.btn_pause.TabIndex = 6;
            this.btn_pause.Text = "等待上传";
            this.btn_pause.UseVisualStyleBackColor = true;
            this.btn_pause.Click += new System.EventHandler(this.btn_pause_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(193, 1);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(150, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 5;
            // 
            // UploadFileControlbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lb_speed);
            this.Controls.Add(this.lb_filename);
            this.Controls.Add(this.btn_pause);
            this.Controls.Add(this.progressBar1);
            this.Name = "UploadFileControlbar";
            this.Size = new System.Drawing.Size(526, 26);
            this.Load += new System.EventHandler(this.UploadFileControlbar_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lb_speed;
        private System.Windows.Forms.Label lb_filename;
        private System.Windows.Forms.Button btn_pause;
        private System.Windows.Forms.ProgressBar progressBar1;
    }
}
