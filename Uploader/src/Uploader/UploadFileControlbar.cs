/*
 * Shows one file's upload as a row and sends the file in chunks through a ClientHandler proxy on a
 * BackgroundWorker. Upload starts the worker, which asks the server how many bytes it already
 * holds, resumes from that offset, reports percent and speed back to the bar, and finally fetches
 * the server's MD5 as the result. The completion handler raises UploadComplete only when the run
 * was neither paused nor cut off by a network error. The button doubles as pause and resume, and
 * the flags Pause, pingSucess and isFinish, shared between the worker and UI threads, decide how
 * each run ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Uploader.com.telnerel.cpv81;

namespace Uploader
{
    public partial class UploadFileControlbar : UserControl
    {
        /// <summary>
        /// The label title also becomes OrderName; FullFileName is the path read from disk, and
        /// only its file name part is passed to the server calls.
        /// </summary>
        public UploadFileControlbar(string LabelTitle, string FullFileName, Guid itemGuid)
        {
            InitializeComponent();
            uploadFileName = FullFileName;
            lb_filename.Text = LabelTitle;
            ItemId = itemGuid;
            OrderName = LabelTitle;
        }

        /// <summary>
        /// Created by the first worker run and kept across pauses so a resume reuses it; disposed
        /// only after a successful finish.
        /// </summary>
        private Uploader.com.telnerel.cpv81.ClientHandler Wse = null;
        string uploadFileName = "";
        public delegate void DelegateUploadComplete(Guid itemGuid, string md5, UploadFileControlbar bar);
        public event DelegateUploadComplete UploadComplete;
        private DateTime startTime;
        /// <summary>
        /// Its handlers are attached in the Load event, so Upload relies on the control having been
        /// loaded.
        /// </summary>
        BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// isFinish blocks further uploads and clicks; pingSucess is set once the server answered
        /// the length query and cleared on a network error; pause marks a stop the user asked for.
        /// </summary>
        bool isFinish = false;
        bool pingSucess = false;
        bool pause = false;
        public Guid ItemId = Guid.Empty;
        string orderName;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void UploadFileControlbar_Load(object sender, EventArgs e)
        {
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;

            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A paused run also completes the worker. It is not treated as success, so the proxy
            // stays alive for resuming and no completion event fires. Neither is a failed run (an
            // error, or a dropped connection): the bar waits to be uploaded again.
            if (e.Error != null)
            {
                lb_speed.Text = e.Error.Message;
                changeButtonLabel(btn_pause, "等待上传", false);
                return;
            }
            if (!Pause && pingSucess)
            {
                // On the already-complete path this MD5 was fetched without sending any bytes.
                string md5 = (string)e.Result;
                isFinish = true;
                Wse.Dispose();
                btn_pause.Text = "上传成功";
                btn_pause.Enabled = false;
                if (UploadComplete != null)
                {
                    UploadComplete(ItemId, md5, this);
                }
            }
        }


        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            setPercent(e.ProgressPercentage);
            // Every ReportProgress call in bw_DoWork passes a string, so this cast holds.
            setSpeed((string)e.UserState);
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cleared here too, so each run starts unpaused even when Upload was called directly.
            Pause = false;
            string fullName = (string)e.Argument;
            try
            {
                using (var fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
                {
                    if (Wse == null)
                    {
                        bw.ReportProgress(0, "连接中");
                        Wse = new ClientHandler();
                    }
                    // Whole megabytes of the file, clamped to 2..4; for example a 3 MB file gives
                    // 3 and a 100 KB file gives 0, raised to 2.
                    int chunkFactor = (int)(fs.Length / 1024 / 1024);
                    if (chunkFactor < 2)
                    {
                        chunkFactor = 2;
                    }
                    if (chunkFactor > 4)
                    {
                        chunkFactor = 4;
                    }
                    startTime = DateTime.Now;


                    // The server's current length for this file name is the resume point; reaching
                    // the next lines means the server answered, which is why pingSucess is set.
                    long offset = Wse.checkExitsFileLenght(Path.GetFileName(fullName));

                    changeButtonLabel(btn_pause, "暂停", true);
                    pingSucess = true;
                    long startPoint = offset;
                    long fileLenght = fs.Length;
                    // Nothing left to send: report done and return the server's MD5 without
                    // reading the file.
                    if (offset == fileLenght)
                    {
                        bw.ReportProgress(100, "上传完成");
                        e.Result = Wse.getFileMD5(Path.GetFileName(uploadFileName));
                        isFinish = true;
                        return;
                    }
                    bw.ReportProgress(getPercent(offset, fileLenght), "1K/s");

                    // 32 KB times chunkFactor, so 64 KB, 96 KB or 128 KB per chunk.
                    int length = 1024 * 16 * chunkFactor * 2;
                    byte[] buffer = new byte[length];
                    fs.Position = offset;
                    startTime = DateTime.Now;
                    while (true)
                    {
                        // A short read is copied into an exact-sized buffer so AppendChunk sends
                        // only bytes actually read; an empty read leaves a zero-length buffer,
                        // which ends the loop.
                        int len = fs.Read(buffer, 0, length);
                        if (len != buffer.Length)
                        {
                            length = len;
                            byte[] newBuffer = new byte[len];
                            Array.Copy(buffer, newBuffer, len);
                            buffer = newBuffer;
                        }
                        if (buffer.Length == 0)
                        {
                            break;
                        }
                        // Each chunk is written at the offset it was read from, so a resumed run
                        // continues where the server's copy ends.
                        Wse.AppendChunk(Path.GetFileName(fullName), buffer, offset);
                        offset += len;
                        TimeSpan ts = DateTime.Now - startTime;
                        if (ts.TotalSeconds > 0)
                        {
                            // Counts only bytes sent in this run; for example 2,097,152 bytes in 4
                            // seconds gives 2048 / 4 = 512, shown as "512K/s".
                            double speed = (offset - startPoint) / 1024 / ts.TotalSeconds;
                            bw.ReportProgress(getPercent(offset, fileLenght), speed.ToString("#.#") + "K/s");
                        }
                        // The loop checks for cancellation only after a chunk has been sent, so a
                        // pause stops at a chunk boundary.
                        if (len <= 0 || (bw.CancellationPending))
                        {
                            break;
                        }

                    }
                    e.Result = Wse.getFileMD5(Path.GetFileName(uploadFileName));
                }


            }
            catch (System.Net.WebException ex)
            {
                Debug.Print(ex.ToString());
                // While paused the exception is swallowed so the bar keeps its 继传 state; otherwise
                // the bar falls back to waiting and the completion handler does not report
                // success.
                if (!Pause)
                {
                    e.Result = "网络断开";
                    pingSucess = false;
                    changeButtonLabel(btn_pause, "等待上传", false);
                }
            }
        }

        private int getPercent(long offset, long fileLenght)
        {
            // The decimal cast keeps the fraction; for example offset 524288 of 1048576 gives 0.5
            // * 100 = 50.
            return (int)(offset / (decimal)fileLenght * 100);
        }

        /// <summary>
        /// Starts the worker only when the file exists, is not finished, and the button is
        /// disabled. An enabled button means a run is already in progress (or paused, until 继传
        /// disables it), so a second call does nothing.
        /// </summary>
        public void Upload()
        {
            if (!File.Exists(uploadFileName))
            {
                Pause = false;
                return;
            }
            if (isFinish)
            {
                return;
            }
            if (btn_pause.Enabled)
            {
                return;
            }
            btn_pause.Enabled = true;
            bw.RunWorkerAsync(uploadFileName);
        }
        public bool isBusy
        {
            get
            {
                if (bw == null)
                {
                    return false;
                }
                return bw.IsBusy;
            }
        }

        /// <summary>
        /// 文件是否上传完成。
        /// </summary>
        public bool IsFinish
        {
            get { return isFinish; }
        }

        public bool Pause
        {
            get { return pause; }
            set { pause = value; }
        }

        public string OrderName
        {
            get { return orderName; }
            set { orderName = value; }
        }
        delegate void delegateSetPercent(int percent);
        /// <summary>
        /// Callable from the worker thread: it re-invokes itself on the UI thread when needed.
        /// </summary>
        public void setPercent(int percent)
        {
            if (progressBar1.InvokeRequired)
            {
                this.progressBar1.Invoke(new delegateSetPercent(setPercent), percent);
            }
            else
            {
                this.progressBar1.Value = percent;
            }
        }
        delegate void delegateSetSpeed(string value);
        public void setSpeed(string value)
        {
            if (lb_speed.InvokeRequired)
            {
                this.progressBar1.Invoke(new delegateSetSpeed(setSpeed), value);
            }
            else
            {
                this.lb_speed.Text = value;
            }
        }
        private void btn_pause_Click(object sender, EventArgs e)
        {
            if (isFinish)
            {
                return;
            }
            // The button text holds the state: 暂停 means a run is going, any other text means
            // resume.
            if (btn_pause.Text == "暂停")
            {
                if (bw != null && bw.IsBusy)
                {
                    // CancelAsync only sets the flag the loop checks between chunks; the proxy is
                    // aborted as well, and Pause tells the catch and the completion handler not to
                    // treat the stop as an error or a finish.
                    bw.CancelAsync();
                    Wse.Abort();
                    Pause = true;
                }
                btn_pause.Text = "继传";
            }
            else
            {
                // Pause is cleared before Upload so the next run's completion is treated as a real
                // finish, and the button is disabled as for a new upload, so Upload starts the worker.
                Pause = false;
                btn_pause.Enabled = false;
                Upload();
                btn_pause.Text = "暂停";
            }
        }

        delegate void DelegateChangeButtonLabel(Button btn, string label, bool enable);
        /// <summary>
        /// Marshals to the UI thread because bw_DoWork calls this from the worker thread.
        /// </summary>
        private void changeButtonLabel(Button btn, string label, bool enable)
        {
            if (btn.InvokeRequired)
            {
                this.btn_pause.Invoke(new DelegateChangeButtonLabel(changeButtonLabel), btn, label, enable);
            }
            else
            {
                btn.Text = label;
                btn.Enabled = enable;
            }
        }
    }
}
