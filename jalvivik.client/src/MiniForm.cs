/*
 * A BrowserForm centred on screen, with a bottom-docked checkbox whose state is read from the
 * MiniFormNotNextShow user setting and saved back to it on every change; MiniUrl only forwards to
 * the inherited NavigateUrl.
 */
using System;
using System.Windows.Forms;
using jalvivik.client.Properties;
using jalvivik.client.controls.form;

namespace jalvivik.client
{
    /// <summary>
    /// 迷你窗口：显示主冲印店的 MiniUrl。
    /// </summary>
    class MiniForm : BrowserForm
    {
        public MiniForm()
        {
            chkNotNextShow = new CheckBox();
            chkNotNextShow.Name = "chkNotNextShow";
            chkNotNextShow.Text = "下次不再显示";
            chkNotNextShow.Dock = DockStyle.Bottom;
            // Checked is loaded before the handler is attached on the next line, so filling it
            // from the setting does not save anything.
            chkNotNextShow.Checked = Settings.Default.MiniFormNotNextShow;
            chkNotNextShow.CheckedChanged += new EventHandler(chkNotNextShow_CheckedChanged);
            Controls.Add(chkNotNextShow);
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// 设置后在窗口显示时打开该地址
        /// </summary>
        public string MiniUrl
        {
            get { return NavigateUrl; }
            set { NavigateUrl = value; }
        }

        private void chkNotNextShow_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.MiniFormNotNextShow = chkNotNextShow.Checked;
            Settings.Default.Save();
        }

        internal CheckBox chkNotNextShow;
    }
}
