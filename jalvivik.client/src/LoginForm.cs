/*
 * Collects a store code, login name and password. A click runs GlobalsHelper.Login, and only a
 * successful login saves the name for the next start and closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using jalvivik.client.Properties;
using jalvivik.client.Utils;

namespace jalvivik.client
{
    /// <summary>
    /// 登录窗口。登录成功后关闭；未登录就关闭时 Sign 为空，ClientAppContext 随即结束程序。
    /// </summary>
    class LoginForm : Form
    {
        public LoginForm()
        {
            InitializeComponent();
            // 记住的登录名
            txtLoginName.Text = Settings.Default.LoginName;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            bool loggedIn;
            try
            {
                // Store code and login name are trimmed, but the password is passed exactly as
                // typed.
                loggedIn = GlobalsHelper.Login(txtStoreCode.Text.Trim(), txtLoginName.Text.Trim(), txtPassword.Text);
            }
            catch (Exception ex)
            {
                // Any exception from the login call is shown here, and the form stays open for
                // another try.
                MessageBox.Show(this, "无法连接服务器：" + ex.Message, "登录失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!loggedIn)
            {
                MessageBox.Show(this, "门店编号、登录名或密码错误，请重新输入", "登录失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPassword.Focus();
                return;
            }
            // The name is saved only after success, so a rejected name is never remembered.
            Settings.Default.LoginName = txtLoginName.Text.Trim();
            Settings.Default.Save();
            Close();
        }

        /// <summary>
        /// AcceptButton lets Enter trigger btnLogin_Click from any text box.
        /// </summary>
        private void InitializeComponent()
        {
            lblStoreCode = new Label();
            lblLoginName = new Label();
            lblPassword = new Label();
            txtStoreCode = new TextBox();
            txtLoginName = new TextBox();
            txtPassword = new TextBox();
            btnLogin = new Button();
            SuspendLayout();

            lblStoreCode.Location = new Point(20, 23);
            lblStoreCode.Size = new Size(70, 20);
            lblStoreCode.Text = "门店编号：";
            txtStoreCode.Location = new Point(95, 20);
            txtStoreCode.Size = new Size(160, 21);
            txtStoreCode.Name = "txtStoreCode";
            txtStoreCode.TabIndex = 0;

            lblLoginName.Location = new Point(20, 53);
            lblLoginName.Size = new Size(70, 20);
            lblLoginName.Text = "登录名：";
            txtLoginName.Location = new Point(95, 50);
            txtLoginName.Size = new Size(160, 21);
            txtLoginName.Name = "txtLoginName";
            txtLoginName.TabIndex = 1;

            lblPassword.Location = new Point(20, 83);
            lblPassword.Size = new Size(70, 20);
            lblPassword.Text = "密码：";
            txtPassword.Location = new Point(95, 80);
            txtPassword.Size = new Size(160, 21);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.TabIndex = 2;

            btnLogin.Location = new Point(95, 115);
            btnLogin.Size = new Size(80, 26);
            btnLogin.Name = "btnLogin";
            btnLogin.Text = "登录";
            btnLogin.TabIndex = 3;
            btnLogin.Click += new EventHandler(btnLogin_Click);

            AcceptButton = btnLogin;
            ClientSize = new Size(280, 160);
            Controls.AddRange(new Control[] { lblStoreCode, txtStoreCode, lblLoginName, txtLoginName, lblPassword, txtPassword, btnLogin });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "LoginForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = Program.ApplicationName + " - 登录";
            ResumeLayout(false);
            PerformLayout();
        }

        private Label lblStoreCode;
        private Label lblLoginName;
        private Label lblPassword;
        internal TextBox txtStoreCode;
        internal TextBox txtLoginName;
        internal TextBox txtPassword;
        internal Button btnLogin;
    }
}
