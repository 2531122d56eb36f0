/*
 * Shows the progress of one download. The constructor sizes the progress bar to the total byte
 * count. UpdateProgress refreshes the bar, label and caption from another thread. The cancel
 * button raises a flag that ValvivexDownloadHandler reads through Stop on the next update, and it
 * then cancels the download.
 */
using valvivex.logger;
using System;
using System.Windows.Forms;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class DownloadWindow : Form
    {

        private long TotalSize = 0;


        public DownloadWindow(long totalSize, string downloadFileName, IntPtr parent)
        {
            Logger.Method(new LoggerParams("downloadFileName", downloadFileName));

            InitializeComponent();
            btnCancel.Text = BrowserResources.Download_btnStorno;

            pb.Maximum = Convert.ToInt32(totalSize);
            TotalSize = Convert.ToInt32(totalSize);
            DownloadFileName = downloadFileName;


            // The label starts with a current size of 0 passed as a raw number, where
            // UpdateProgress later passes a formatted size; the caption starts at 0 percent.
            lblInfo.Text = string.Format(infoText, downloadFileName, 0, FileSizeFormater.FormatSize(totalSize));
            this.Text = string.Format(captionText, 0);
            Logger.Result();
        }

        private bool stop { get; set; } = false;
        /// <summary>
        /// Setting Stop also closes the window through Invoke, whereas btnCancel_Click writes only
        /// the backing field and leaves the window open.
        /// </summary>
        public bool Stop
        {
            get { return stop; }
            set
            {
                stop = value;
                Invoke(new MethodInvoker(() =>
                {
                    this.Close();
                }));

            }

        }
        string infoText = BrowserResources.Download_InfoText;
        string captionText = BrowserResources.Download_Caption;
        string DownloadFileName = "";

        public void UpdateProgress(long currentSize, int percentComplete)
        {
            // Acts only when called off the UI thread on a form that is not disposed; a call made
            // on the UI thread changes nothing.
            if (!this.IsDisposed && this.InvokeRequired) Invoke(new MethodInvoker(() =>
            {
                this.pb.Value = Convert.ToInt32(currentSize);
                this.lblInfo.Text = string.Format(infoText, DownloadFileName, FileSizeFormater.FormatSize(currentSize), FileSizeFormater.FormatSize(TotalSize));
                this.Text = string.Format(captionText, percentComplete);
            }));
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            stop = true;
        }

    }
}
