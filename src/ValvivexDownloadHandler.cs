/*
 * Handles CefSharp download callbacks. It continues a download with a save dialog when the
 * callback is still usable, and forwards every callback through an event. A progress update
 * cancels the download once the attached DownloadWindow reports Stop.
 */
using CefSharp;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EldaBex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.Guid("85E63339-C3BA-41D7-B0A9-99C7FF5AB5EE")]
    [Description("Handler pro obsloužení události pro stažení souboru.")]
    public class ValvivexDownloadHandler : IDownloadHandler, IDisposable
    {
        public event EventHandler<DownloadItem> OnBeforeDownloadFired;

        public event EventHandler<DownloadItem> OnDownloadUpdatedFired;


        public DownloadWindow window { get; set; }
        public ValvivexDownloadHandler()
        {
            valvivex.logger.Logger.Method();
        }
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (!callback.IsDisposed)
            {
                // The using block disposes the callback after Continue; an empty path with
                // showDialog true lets the user choose where to save.
                using (callback)
                {
                    callback.Continue("", showDialog: true);
                }
            }
            OnBeforeDownloadFired?.Invoke(this, downloadItem);
        }
        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {

            OnDownloadUpdatedFired?.Invoke(this, downloadItem);
            // Checked after the event fires, so subscribers see every update; with no window
            // attached, nothing is cancelled.
            if (window?.Stop == true)
            {
                callback.Cancel();
            }
        }

        public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        {
            return true;
        }

        /// <summary>
        /// The handler owns window and disposes it along with itself.
        /// </summary>
        public void Dispose()
        {
            window?.Dispose();
            window = null;
        }
    }
}
