/*
 * Tests that navigating to an attachment opens a DownloadWindow, shows its progress, writes the
 * whole file to the user's Downloads folder without leaving the page, and that Cancel removes the
 * partial file. The Attachment server holds the transfer at known byte counts through
 * ManualResetEventSlim releases, so a test can check the window in mid-download before letting the
 * rest through. A last test checks the size formatting on its own.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EldaBex.Tests
{
    public class DownloadTests
    {
        const int Size = 200000;

        /// <summary>Serves an attachment: 64 KB at once, 64 KB more at each release, then the rest.</summary>
        static Server Attachment(string name, params ManualResetEventSlim[] releases) => new Server(c =>
        {
            c.Response.ContentType = "application/octet-stream";
            c.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{name}\"");
            // A known length lets the window compute a percentage and a total size.
            c.Response.ContentLength64 = Size;
            var data = new byte[Size];
            c.Response.OutputStream.Write(data, 0, 65536);
            c.Response.OutputStream.Flush();
            int sent = 65536;
            foreach (var release in releases)
            {
                // Wait gives up after ten seconds, so a release that is never set still lets the
                // server finish instead of hanging.
                release.Wait(10000);
                // With Size 200000 and two releases: 65536 at once, 65536 more at the first
                // release (131072 sent), 65536 at the second (196608), then the last 3392 below.
                int n = Math.Min(65536, Size - sent);
                c.Response.OutputStream.Write(data, sent, n);
                c.Response.OutputStream.Flush();
                sent += n;
            }
            c.Response.OutputStream.Write(data, sent, Size - sent);
        });

        static string Target(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", name);

        [Fact]
        public void Download_ShowsItsProgressWindowAndCompletes()
        {
            // A new GUID in each name keeps files from earlier runs out of the way.
            string name = $"report{Guid.NewGuid():N}.bin";
            ManualResetEventSlim first = new ManualResetEventSlim(), last = new ManualResetEventSlim();
            using (var server = Attachment(name, first, last))
            using (var b = new Browser($"<navigate><url>{Ui.Page("dl.html", "dl")}</url></navigate>", "", "dl.html"))
            {
                b.Web.Navigate(server.Url + "file");
                Ui.WaitFor(() => Ui.OpenForm<DownloadWindow>()?.Visible == true);
                var window = Ui.OpenForm<DownloadWindow>();
                first.Set();
                // 131072 of 200000 bytes is 65.5 percent, shown as 65 once the first release is
                // through.
                Ui.WaitFor(() => window.Text == string.Format(BrowserResources.Download_Caption, 65));
                Assert.Equal(string.Format(BrowserResources.Download_InfoText, name, FileSizeFormater.FormatSize(131072), FileSizeFormater.FormatSize(Size)),
                    Browser.Part<Label>(window, "lblInfo").Text);
                // The download must not replace the page: the address stays on dl.html.
                Assert.EndsWith("dl.html", b.Chromium.Address);
                last.Set();
                Ui.WaitFor(() => window.IsDisposed || !window.Visible);
                Assert.Equal(Size, new FileInfo(Target(name)).Length);
                Assert.EndsWith("dl.html", b.Chromium.Address);
                File.Delete(Target(name));
            }
        }

        [Fact]
        public void Download_CancelStopsItAtTheNextUpdateAndRemovesThePartialFile()
        {
            string name = $"cancel{Guid.NewGuid():N}.bin";
            var release = new ManualResetEventSlim();
            using (var server = Attachment(name, release))
            using (var b = new Browser($"<navigate><url>{Ui.Page("dl2.html", "dl2")}</url></navigate>", "", "dl2.html"))
            {
                b.Web.Navigate(server.Url + "file");
                Ui.WaitFor(() => Ui.OpenForm<DownloadWindow>()?.Visible == true);
                var window = Ui.OpenForm<DownloadWindow>();
                Browser.Part<Button>(window, "btnCancel").PerformClick();
                // Right after Cancel the window is still visible; the test expects the cancel to
                // act only at the next progress update, which comes when the server is released.
                Assert.True(window.Visible);
                release.Set();
                Ui.WaitFor(() => window.IsDisposed || !window.Visible);
                // Removing the file may lag behind closing the window, so this waits instead of
                // asserting at once.
                Ui.WaitFor(() => !File.Exists(Target(name)));
            }
        }

        [Fact]
        public void FileSizeFormater_UsesTheLargestUnitReached()
        {
            // Each expected text uses the current culture's n1 format, so the test holds for any
            // decimal separator.
            Assert.Equal(string.Format("{0:n1}Bytes", 0m), FileSizeFormater.FormatSize(0));
            Assert.Equal(string.Format("{0:n1}KB", 1.5m), FileSizeFormater.FormatSize(1536));
            Assert.Equal(string.Format("{0:n1}MB", 2m), FileSizeFormater.FormatSize(2 * 1024 * 1024));
        }
    }
}
