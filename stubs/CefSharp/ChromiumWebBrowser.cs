// Stand-in for CefSharp's WinForms browser control (see Cef.cs and README). No Chromium runs
// here: the control loads about:blank, files and http(s) addresses itself, on a thread of its
// own as Chromium does, raises Chromium's events in Chromium's order, and draws the page's text.
// Scripts are not run but kept in EvaluatedScripts; Print() only counts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly List<string> history = new List<string>();
        private int index = -1;
        private string pending;
        private volatile bool loading;
        private double zoom;
        private readonly CefBrowser browser;
        private readonly CefFrame frame;

        public ChromiumWebBrowser(string address)
        {
            pending = address;
            browser = new CefBrowser(this);
            frame = new CefFrame(this);
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            var thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { Trace.WriteLine("[CefSharp stand-in] " + ex); }
                }
            }) { IsBackground = true, Name = "CefSharp stand-in" };
            thread.Start();
        }

        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IDownloadHandler DownloadHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IFocusHandler FocusHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        /// <summary>The absolute address of the page shown (file:/// for a path).</summary>
        public string Address { get; private set; } = "";
        public string Url => Address;
        public string Title { get; private set; } = "";
        /// <summary>The page's text without tags, as drawn.</summary>
        public string PageText { get; private set; } = "";
        public string Source { get; private set; } = "";
        public bool IsLoading => loading;
        public bool CanGoBack => index > 0;
        public bool CanGoForward => index >= 0 && index < history.Count - 1;
        public new string ProductVersion => Cef.ChromiumVersion;
        /// <summary>How often Print() was asked for; there is no printer here.</summary>
        public int PrintCount { get; private set; }
        /// <summary>Each script asked to be evaluated, in order, with the frame's address.</summary>
        public List<KeyValuePair<string, string>> EvaluatedScripts { get; } = new List<KeyValuePair<string, string>>();

        public IBrowser GetBrowser() => browser;
        public IFrame GetMainFrame() => frame;

        /// <summary>Loads the address; before the window handle exists the load waits for it.</summary>
        public void Load(string url)
        {
            if (!IsHandleCreated) { pending = url; return; }
            Post(() => Navigate(url, true));
        }

        public void Back() => Post(() => { if (CanGoBack) Navigate(history[--index], false); });
        public void Forward() => Post(() => { if (CanGoForward) Navigate(history[++index], false); });
        public void Reload(bool ignoreCache = false) => Post(() => { if (index >= 0) Navigate(history[index], false); });
        public void Print() => PrintCount++;
        public void SetZoomLevel(double level) { zoom = level; Redraw(); }
        public Task<double> GetZoomLevelAsync() => Task.FromResult(zoom);

        public Task<JavascriptResponse> EvaluateScriptAsync(string script) => frame.EvaluateScriptAsync(script);

        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null)
        {
            WritePdf(path, Title, PageText);
            return Task.FromResult(true);
        }

        /// <summary>A plain window with the current address and the page's source.</summary>
        public void ShowDevTools()
        {
            Action show = () =>
            {
                var tools = new Form { Text = "DevTools", Width = 640, Height = 480 };
                tools.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = Address + Environment.NewLine + Source });
                tools.Show();
            };
            if (InvokeRequired) BeginInvoke(show); else show();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            var address = pending;
            pending = null;
            // Chromium creates its browser with the handle and loads once the message loop runs.
            if (address != null) BeginInvoke((Action)(() => Post(() => Navigate(address, true))));
        }

        protected override void Dispose(bool disposing)
        {
            queue.CompleteAdding();
            base.Dispose(disposing);
        }

        private void Post(Action action)
        {
            try { queue.Add(action); } catch (InvalidOperationException) { }
        }

        private void Redraw()
        {
            try { if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Invalidate); }
            catch (InvalidOperationException) { }
        }

        private void SetLoading(bool value)
        {
            loading = value;
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(CanGoBack, CanGoForward, value));
        }

        private static string ToAddress(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return uri.AbsoluteUri;
            return new Uri(Path.GetFullPath(url)).AbsoluteUri;
        }

        /// <summary>One navigation, on the browser's thread, with Chromium's events in order.</summary>
        private void Navigate(string url, bool newEntry)
        {
            string address = ToAddress(url), html = "", error = null;
            var code = CefErrorCode.None;
            int status = 200;
            SetLoading(true);
            HttpWebResponse response = null;
            if (address != "about:blank")
            {
                var request = new CefRequest(address);
                bool disableDefault = false;
                RequestHandler?.GetResourceRequestHandler(this, browser, frame, request, true, false, null, ref disableDefault)
                    ?.OnBeforeResourceLoad(this, browser, frame, request, null);
                var uri = new Uri(address);
                try
                {
                    if (uri.IsFile)
                        html = File.ReadAllText(uri.LocalPath);
                    else
                    {
                        response = Send(request);
                        status = (int)response.StatusCode;
                        if (IsDownload(response))
                        {
                            // The navigation becomes a download and is aborted, as in Chromium.
                            Download(address, response);
                            LoadError?.Invoke(this, new LoadErrorEventArgs(frame, CefErrorCode.Aborted, "ERR_ABORTED", address));
                            SetLoading(false);
                            return;
                        }
                    }
                }
                catch (IOException) { code = CefErrorCode.FileNotFound; error = "ERR_FILE_NOT_FOUND"; }
                catch (UnauthorizedAccessException) { code = CefErrorCode.Failed; error = "ERR_ACCESS_DENIED"; }
                catch (WebException ex) { code = CefErrorCode.ConnectionFailed; error = "ERR_CONNECTION_FAILED: " + ex.Message; }
            }
            if (newEntry)
            {
                history.RemoveRange(index + 1, history.Count - index - 1);
                history.Add(address);
                index = history.Count - 1;
            }
            // The navigation commits when the response starts, as in Chromium; the body follows.
            Address = address;
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(frame, address));
            AddressChanged?.Invoke(this, new AddressChangedEventArgs(address));
            if (response != null)
            {
                try
                {
                    using (response)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        html = reader.ReadToEnd();
                    if (status >= 400) { code = CefErrorCode.HttpError; error = "ERR_HTTP_RESPONSE_CODE_FAILURE"; }
                }
                catch (Exception ex) when (ex is IOException || ex is WebException) { code = CefErrorCode.ConnectionFailed; error = "ERR_CONNECTION_FAILED: " + ex.Message; }
            }
            if (error != null)
                LoadError?.Invoke(this, new LoadErrorEventArgs(frame, code, error, address));
            Source = html;
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : address;
            PageText = error ?? TextOf(html);
            TitleChanged?.Invoke(this, new TitleChangedEventArgs(Title));
            Redraw();
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(frame, address, status));
            SetLoading(false);
        }

        private static HttpWebResponse Send(CefRequest request)
        {
            var web = (HttpWebRequest)WebRequest.Create(request.Url);
            web.Method = request.Method;
            web.Timeout = 30000;
            var args = Cef.CommandLineArgs;
            if (args.ContainsKey("no-proxy-server"))
                web.Proxy = null;
            else if (!string.IsNullOrEmpty(args["proxy-server"]))
            {
                var proxy = args["proxy-server"];
                // Like Chromium, loopback addresses bypass the proxy.
                web.Proxy = new WebProxy(new Uri(proxy.Contains("://") ? proxy : "http://" + proxy), true);
            }
            foreach (string name in request.Headers)
            {
                var value = request.Headers[name];
                switch (name.ToLowerInvariant())
                {
                    case "user-agent": web.UserAgent = value; break;
                    case "accept": web.Accept = value; break;
                    case "referer": web.Referer = value; break;
                    default: web.Headers[name] = value; break;
                }
            }
            try { return (HttpWebResponse)web.GetResponse(); }
            catch (WebException ex) when (ex.Response is HttpWebResponse response) { return response; }
        }

        private static bool IsDownload(HttpWebResponse response)
        {
            var disposition = response.Headers["Content-Disposition"] ?? "";
            var type = (response.ContentType ?? "").ToLowerInvariant();
            return disposition.ToLowerInvariant().Contains("attachment")
                || type.Length > 0 && !type.StartsWith("text/") && !type.Contains("html") && !type.Contains("xml");
        }

        /// <summary>Chromium's download flow: CanDownload, OnBeforeDownload, then the body in chunks
        /// from a thread of its own with OnDownloadUpdated after each, until complete or cancelled.</summary>
        private void Download(string url, HttpWebResponse response)
        {
            var handler = DownloadHandler;
            if (handler == null || !handler.CanDownload(this, browser, url, "GET")) { response.Close(); return; }
            var name = Regex.Match(response.Headers["Content-Disposition"] ?? "", "filename=\"?([^\";]+)").Groups[1].Value;
            var item = new DownloadItem
            {
                Url = url,
                SuggestedFileName = name.Length > 0 ? name : Path.GetFileName(new Uri(url).LocalPath),
                TotalBytes = Math.Max(0, response.ContentLength),
                IsInProgress = true
            };
            var before = new BeforeDownloadCallback();
            handler.OnBeforeDownload(this, browser, item, before);
            if (before.Path == null) { response.Close(); return; }
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            if (before.Path == "") Directory.CreateDirectory(folder);
            item.FullPath = before.Path == "" ? Path.Combine(folder, item.SuggestedFileName) : before.Path;
            var callback = new DownloadItemCallback();
            new Thread(() =>
            {
                try
                {
                    using (response)
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(item.FullPath))
                    {
                        var buffer = new byte[8192];
                        int n;
                        while (!callback.Cancelled && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, n);
                            item.ReceivedBytes += n;
                            handler.OnDownloadUpdated(this, browser, item, callback);
                        }
                    }
                    if (callback.Cancelled) File.Delete(item.FullPath);
                }
                catch (Exception ex) when (ex is IOException || ex is WebException) { callback.Cancel(); }
                item.IsInProgress = false;
                item.IsCancelled = callback.Cancelled;
                item.IsComplete = !callback.Cancelled;
                handler.OnDownloadUpdated(this, browser, item, callback);
            }) { IsBackground = true, Name = "CefSharp stand-in download" }.Start();
        }

        private static string TextOf(string html)
        {
            var text = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<(br|/p|/div|/li|/h\d|/tr|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            var lines = new List<string>();
            foreach (var line in text.Split('\n'))
            {
                var t = Regex.Replace(line, @"\s+", " ").Trim();
                if (t.Length > 0) lines.Add(t);
            }
            return string.Join("\n", lines);
        }

        private static void WritePdf(string path, string title, string text)
        {
            var content = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var line in (title + "\n\n" + text).Split('\n'))
                content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            using (var font = new Font(Font.FontFamily, (float)(Font.Size * Math.Pow(1.2, zoom))))
                e.Graphics.DrawString(Title + "\n\n" + PageText, font, Brushes.Black, new RectangleF(8, 8, Width - 16, Height - 16));
            base.OnPaint(e);
        }

        protected override bool IsInputKey(Keys keyData) => true;

        /// <summary>Keys go to the KeyboardHandler from the browser's thread, as in Chromium, and
        /// not to the form's key preview.</summary>
        protected override bool ProcessKeyMessage(ref Message m)
        {
            KeyType type;
            switch (m.Msg)
            {
                case 0x100: case 0x104: type = KeyType.RawKeyDown; break;
                case 0x101: case 0x105: type = KeyType.KeyUp; break;
                case 0x102: case 0x106: type = KeyType.Char; break;
                default: return base.ProcessKeyMessage(ref m);
            }
            var handler = KeyboardHandler;
            if (handler == null) return base.ProcessKeyMessage(ref m);
            int code = (int)(m.WParam.ToInt64() & 0xFFFF);
            bool system = m.Msg >= 0x104;
            var keys = ModifierKeys;
            var flags = ((keys & Keys.Shift) != 0 ? CefEventFlags.ShiftDown : 0) | ((keys & Keys.Control) != 0 ? CefEventFlags.ControlDown : 0)
                | ((keys & Keys.Alt) != 0 ? CefEventFlags.AltDown : 0);
            Post(() =>
            {
                bool shortcut = false;
                if (!handler.OnPreKeyEvent(this, browser, type, code, 0, flags, system, ref shortcut))
                    handler.OnKeyEvent(this, browser, type, code, 0, flags, system);
            });
            return true;
        }

        /// <summary>A click asks the FocusHandler first, as Chromium does; true cancels the focus.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (FocusHandler?.OnSetFocus(this, browser, CefFocusSource.FocusSourceSystem) != true) Focus();
            base.OnMouseDown(e);
        }

        /// <summary>A right click runs Chromium's context-menu flow through the MenuHandler.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var handler = MenuHandler;
            if (e.Button != MouseButtons.Right || handler == null) return;
            Post(() =>
            {
                var model = new MenuModel();
                model.AddItem(CefMenuCommand.Back, "Back");
                model.AddItem(CefMenuCommand.Forward, "Forward");
                model.AddItem(CefMenuCommand.Reload, "Reload");
                model.AddSeparator();
                model.AddItem(CefMenuCommand.Print, "Print");
                model.AddItem(CefMenuCommand.ViewSource, "View source");
                var parameters = new ContextMenuParams { XCoord = e.X, YCoord = e.Y };
                handler.OnBeforeContextMenu(this, browser, frame, parameters, model);
                if (model.Count > 0)
                    handler.RunContextMenu(this, browser, frame, parameters, model, new RunContextMenuCallback(this, handler, frame, parameters));
            });
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            var handler = FocusHandler;
            if (handler != null) Post(() => handler.OnGotFocus(this, browser));
        }

        private class CefBrowser : IBrowser
        {
            private readonly ChromiumWebBrowser owner;
            public CefBrowser(ChromiumWebBrowser owner) { this.owner = owner; }
            public bool CanGoBack => owner.CanGoBack;
            public bool CanGoForward => owner.CanGoForward;
            public bool IsLoading => owner.IsLoading;
            public IFrame MainFrame => owner.frame;
            public void Back() => owner.Back();
            public void Forward() => owner.Forward();
            public void Reload(bool ignoreCache = false) => owner.Reload(ignoreCache);
            public void Print() => owner.Print();
            public void ShowDevTools() => owner.ShowDevTools();
            public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null) => owner.PrintToPdfAsync(path, settings);
        }

        private class CefFrame : IFrame
        {
            private readonly ChromiumWebBrowser owner;
            public CefFrame(ChromiumWebBrowser owner) { this.owner = owner; }
            public string Url => owner.Address;
            public bool IsMain => true;
            public IBrowser Browser => owner.browser;

            /// <summary>No JavaScript engine here: the script is kept with the frame's address. As in
            /// Chromium, a document of an opaque origin (about:blank, data:) has no localStorage.</summary>
            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1)
            {
                lock (owner.EvaluatedScripts)
                    owner.EvaluatedScripts.Add(new KeyValuePair<string, string>(Url, script));
                if ((Url == "about:blank" || Url.StartsWith("data:")) && script.Contains("localStorage"))
                    return Task.FromResult(new JavascriptResponse { Success = false,
                        Message = "Uncaught SecurityError: Failed to read the 'localStorage' property from 'Window': Access is denied for this document." });
                return Task.FromResult(new JavascriptResponse { Success = true });
            }
        }

        private class CefRequest : IRequest
        {
            public CefRequest(string url) { Url = url; }
            public string Url { get; }
            public string Method => "GET";
            public NameValueCollection Headers { get; set; } = new NameValueCollection { { "Accept", "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8" } };
        }

        private class ContextMenuParams : IContextMenuParams
        {
            public int XCoord { get; set; }
            public int YCoord { get; set; }
        }

        private class RunContextMenuCallback : IRunContextMenuCallback
        {
            private readonly ChromiumWebBrowser owner;
            private readonly IContextMenuHandler handler;
            private readonly IFrame frame;
            private readonly IContextMenuParams parameters;
            public RunContextMenuCallback(ChromiumWebBrowser owner, IContextMenuHandler handler, IFrame frame, IContextMenuParams parameters)
            {
                this.owner = owner; this.handler = handler; this.frame = frame; this.parameters = parameters;
            }
            public bool IsDisposed { get; private set; }
            /// <summary>Once continued or cancelled, the menu is over and the handler hears it is dismissed.</summary>
            public void Continue(CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                IsDisposed = true;
                owner.Post(() => handler.OnContextMenuCommand(owner, owner.browser, frame, parameters, commandId, eventFlags));
                Dismiss();
            }
            public void Cancel() { IsDisposed = true; Dismiss(); }
            private void Dismiss() => owner.Post(() => handler.OnContextMenuDismissed(owner, owner.browser, frame));
        }

        private class BeforeDownloadCallback : IBeforeDownloadCallback
        {
            /// <summary>Null until Continue; "" for the suggested name in Downloads.</summary>
            public string Path { get; private set; }
            public bool IsDisposed { get; private set; }
            public void Continue(string downloadPath, bool showDialog) => Path = downloadPath ?? "";
            public void Dispose() => IsDisposed = true;
        }

        private class DownloadItemCallback : IDownloadItemCallback
        {
            public volatile bool Cancelled;
            public void Cancel() => Cancelled = true;
        }
    }
}
