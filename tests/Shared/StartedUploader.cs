// Shared by the order dialog's and the main window's tests: the client starts Uploader.exe with an order id.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

static class StartedUploader
{
    /// <summary>Stops the Uploader.exe beside the program that was started with orderId; fails when none was.</summary>
    public static void Stop(Guid orderId)
    {
        for (int i = 0; i < 200; i++)
        {
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                string cmdline = "";
                if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                try { cmdline = File.ReadAllText(dir + "/cmdline"); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                if (cmdline.Contains(Path.Combine(Application.StartupPath, "Uploader.exe")) && cmdline.Contains(orderId.ToString()))
                {
                    try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
                    return;
                }
            }
            Thread.Sleep(25);
        }
        Assert.Fail("Uploader.exe was not started with " + orderId);
    }
}
