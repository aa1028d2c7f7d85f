/*
 * Shows the login form first; once it closes, the application exits if GlobalsHelper.Sign is
 * empty, and otherwise opens MainForm, plus a MiniForm unless the MiniFormNotNextShow setting is
 * set.
 */
using System;
using System.Windows.Forms;
using jalvivik.client.Utils;
using jalvivik.client.Properties;
using cp.shared.utils;

namespace jalvivik.client
{
    class ClientAppContext:ApplicationContext
    {
        LoginForm LoginForm;
        MiniForm MiniForm;
        public ClientAppContext()
        {
            LoginForm = new LoginForm();
            Application.ApplicationExit += new EventHandler(this.OnApplicationExit);
            LoginForm.FormClosed += new FormClosedEventHandler(LoginFormFormClosed);
            LoginForm.Show();
        }
        protected void LoginFormFormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // An empty Sign ends the application here, so MainForm is never created.
                if (String.IsNullOrEmpty(GlobalsHelper.Sign))
                {
                    Application.Exit();
                    return;
                }
                bool neverShow = Settings.Default.MiniFormNotNextShow;
                //没有设置为不再显示，则开启迷你窗口
                if (!neverShow)
                {
                    MiniForm = new MiniForm()
                    {
                        MiniUrl = GlobalsHelper.MainDevelopStore.MiniUrl,
                        Visible = true
                    };
                }
                

                // As the context's MainForm, closing this window ends the message loop started by
                // Application.Run; MiniForm is still null here when the setting suppressed it.
                this.MainForm = new MainForm(MiniForm);
                
                this.MainForm.Show();
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        private void OnApplicationExit(object sender, System.EventArgs e)
        {
        }
    }
}
