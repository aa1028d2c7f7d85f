using System;
using System.ComponentModel;
using jalvivik.client.Properties;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace jalvivik.client
{
    class CheckWSE3Class
    {
        public CheckWSE3Class()
        {
        }

        public void checkWSE3()
        {
            // No completion handler is attached, so the outcome of the check and of any install is
            // never reported.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(CheckWseThread_DoWork);
            bw.RunWorkerAsync();

        }
        private void CheckWseThread_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Only this fixed location is checked.
            if (!File.Exists(@"C:\Program Files\Microsoft WSE\v3.0\Microsoft.Web.Services3.dll"))
            {
                string wseMsiPath = Path.Combine(Application.StartupPath, "wse.msi");
                if (File.Exists(wseMsiPath))
                {
                    Process installWSE = new Process();
                    installWSE.StartInfo.FileName = "msiexec.exe";
                    // /qn runs the installer with no user interface. The process is started and
                    // then left unobserved.
                    installWSE.StartInfo.Arguments = "-i \"" +wseMsiPath+ "\" /qn";
                    installWSE.Start();
                }
            }
        }
    }
}
