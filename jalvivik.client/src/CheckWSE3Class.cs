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
            // The library is looked for in the 32-bit Program Files folder (Program Files (x86) on a 64-bit system) and,
            // wherever it was installed, by its name in the GAC.
            if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Microsoft WSE\v3.0\Microsoft.Web.Services3.dll")) && !IsWse3InGac())
            {
                string wseMsiPath = Path.Combine(Application.StartupPath, "wse.msi");
                if (File.Exists(wseMsiPath))
                {
                    Process installWSE = new Process();
                    installWSE.StartInfo.FileName = "msiexec.exe";
                    // /qn runs the installer with no user interface. The worker waits for it to end and
                    // then releases the process.
                    installWSE.StartInfo.Arguments = "-i \"" +wseMsiPath+ "\" /qn";
                    installWSE.Start();
                    installWSE.WaitForExit();
                    installWSE.Close();
                }
            }
        }

        private static bool IsWse3InGac()
        {
            try
            {
                System.Reflection.Assembly.ReflectionOnlyLoad("Microsoft.Web.Services3, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
