/*
 * Gives the tests one thread from which to drive Windows Forms and the browser. Waits pump that
 * thread's messages, reflection reaches protected handlers, private fields and menu internals, and
 * helpers build temp pages and browser_param documents. Browser wraps a form opened through
 * ComStarter and closes it in a set order. Server answers HTTP on a loopback port from a handler
 * run on pool threads, and HostStream hands text to the control as a COM IStream. Test
 * parallelization is off for the assembly, since these helpers share Application.OpenForms, the
 * trace listeners and the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldaBex.Tests
{
    /// <summary>Helpers: pumping the window messages of the test's thread, and browser_param documents.</summary>
    static class Ui
    {
        /// <summary>Pumps messages until the condition holds; fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            // Pumping with DoEvents lets timers and posted UI work run while the test waits. The
            // condition is checked before the timeout, so one that already holds returns at once.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Pumps for a fixed time, for checks that something did not happen.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>Calls a protected method, as Windows Forms calls it for a message or input.</summary>
        public static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

        /// <summary>The window message Windows sends when a system menu item is chosen.</summary>
        public static void SysCommand(Form form, int id) =>
            typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { Message.Create(form.Handle, 0x0112, new IntPtr(id), IntPtr.Zero) });

        /// <summary>Ends a shown menu's modal loop, as Escape does (Mono's menu tracker).</summary>
        public static void CloseMenu(Menu menu)
        {
            // Reads the menu's private tracker field and calls its Deactivate method, so this only
            // works where Menu has that field.
            var tracker = typeof(Menu).GetField("tracker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
            tracker.GetType().GetMethod("Deactivate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Invoke(tracker, null);
        }

        /// <summary>Collects what the library traces while the action runs.</summary>
        public static string Traced(Action action)
        {
            // The listener writes into the StringBuilder through a StringWriter. Flush moves
            // buffered text into the log, and removing the listener in finally detaches it even
            // when the action throws.
            var log = new System.Text.StringBuilder();
            var listener = new TextWriterTraceListener(new StringWriter(log));
            Trace.Listeners.Add(listener);
            try { action(); } finally { listener.Flush(); Trace.Listeners.Remove(listener); }
            return log.ToString();
        }

        /// <summary>
        /// Walks the control tree depth first, each control followed by all its descendants.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Returns the last form of the type in OpenForms order, or null if none is open.
        /// </summary>
        public static T OpenForm<T>() where T : Form => Application.OpenForms.OfType<T>().LastOrDefault();

        /// <summary>Closes every message box the code shows while the action runs.</summary>
        public static void DismissingMessageBoxes(Action action)
        {
            // The timer ticks on this thread, so it can only close a box while action is pumping
            // messages, as a modal box does.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // Boxes are matched by type name, and copied with ToList because closing a
                    // form changes OpenForms.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                        box.Close();
                };
                timer.Start();
                action();
            }
        }

        public static string TempFile(string name, string content)
        {
            // All temp files share one folder, and writing a name again overwrites the file.
            var dir = Path.Combine(Path.GetTempPath(), "eldabex-tests");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The title goes both in the title element and in a paragraph, so it shows in the page
        /// title and in the page text.
        /// </summary>
        public static string Page(string name, string title, string body = "") =>
            TempFile(name, $"<html><head><title>{title}</title></head><body><p>{title}</p>{body}</body></html>");

        /// <summary>The browser_param part that opens a page of that name.</summary>
        public static string Navigate(string name) => $"<navigate><url>{Page(name, name)}</url></navigate>";

        /// <summary>A non-modal browser_param; form and browser hold extra elements.</summary>
        public static string Param(string browser, string form = "") =>
            $"<browser_param><form><modal>0</modal>{form}</form><browser>{browser}</browser></browser_param>";
    }
}

namespace EldaBex.Tests
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.Text;

    /// <summary>A loopback HTTP server that records what it receives and answers from a handler.</summary>
    sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Each request is queued before its handler runs, so after a page has loaded its request
        /// is already in the queue.
        /// </summary>
        public readonly ConcurrentQueue<HttpListenerRequest> Requests = new ConcurrentQueue<HttpListenerRequest>();
        public string Url { get; }

        public Server(Action<HttpListenerContext> handler)
        {
            // Random.Next(20000) gives 0 to 19999, so the port falls between 20000 and 39999.
            int port = 20000 + new Random().Next(20000);
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        // GetContext throws once the listener is stopped, and the catch then ends
                        // the thread.
                        var context = listener.GetContext();
                        Requests.Enqueue(context.Request);
                        // Each request is answered on the pool, so a handler that waits does not
                        // hold up later requests. The response is closed after the handler, and
                        // errors from either are ignored.
                        ThreadPool.QueueUserWorkItem(_ => { try { handler(context); context.Response.Close(); } catch { } });
                    }
                    catch { return; }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Status, type and length are set before writing, because the headers go out with the
        /// first body bytes.
        /// </summary>
        public static void Send(HttpListenerContext context, string body, string type = "text/html", int status = 200)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Stopping the listener ends the accept loop.
        /// </summary>
        public void Dispose() { listener.Stop(); listener.Close(); }
    }

    /// <summary>A browser opened through ComStarter.ShowBrowserStrWithHandle, as a host opens it.</summary>
    sealed class Browser : IDisposable
    {
        public readonly ComStarter Starter;
        public readonly EldaBexForm Form;
        public ValvivexWebBrowserControl Web => Form.web;
        public CefSharp.WinForms.ChromiumWebBrowser Chromium => Form.web.Chromium;

        public Browser(string browserXml, string formXml = "", string waitFor = null)
        {
            Starter = new ComStarter();
            // The output of the call is discarded, and the form is then looked up in OpenForms.
            Starter.ShowBrowserStrWithHandle(Ui.Param(browserXml, formXml), out _);
            Form = Ui.OpenForm<EldaBexForm>();
            if (waitFor != null) Loaded(waitFor);
        }

        /// <summary>A form the starter has already opened.</summary>
        public Browser(string unused, EldaBexForm form, ComStarter starter) { Form = form; Starter = starter; }

        /// <summary>Waits until the browser shows an address ending with the text and is done loading.</summary>
        public void Loaded(string end) => Ui.WaitFor(() => Chromium.Address.EndsWith(end) && !Chromium.IsLoading);

        /// <summary>
        /// Does nothing once the form is disposed. Otherwise it waits for loading to end, or for
        /// the control to be closed, then closes the form and after it the starter.
        /// </summary>
        public void Dispose()
        {
            if (Form.IsDisposed) return;
            // Form.web is tested first because Chromium reads Form.web.Chromium.
            Ui.WaitFor(() => Form.web == null || !Chromium.IsLoading);
            Form.Close();
            Starter.Dispose();
        }

        /// <summary>A private part of the control or its toolbar, as a user reaches it on the screen.</summary>
        public static T Part<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// The toolbar is the control's toolBarSettings field.
        /// </summary>
        public ValvivexWebBrowserSettings ToolBar => Part<ValvivexWebBrowserSettings>(Web, "toolBarSettings");
    }
}

namespace EldaBex.Tests
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>A host's IStream over a byte array.</summary>
    sealed class HostStream : IStream
    {
        private readonly MemoryStream data;
        /// <summary>
        /// Without an encoding the text is UTF-8 with no preamble. With one, the encoding's
        /// byte-order mark is written before the text.
        /// </summary>
        public HostStream(string text = "", System.Text.Encoding encoding = null)
        {
            data = new MemoryStream();
            var b = encoding == null ? System.Text.Encoding.UTF8.GetBytes(text) : encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
            data.Write(b, 0, b.Length);
            // Rewinds so that the first Read starts at the beginning.
            data.Position = 0;
        }
        public string Text => System.Text.Encoding.UTF8.GetString(data.ToArray());
        /// <summary>
        /// Reports the count through pcbRead when a pointer is given; a count below cb marks the
        /// end of the data.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead) { int n = data.Read(pv, 0, cb); if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n); }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { data.Write(pv, 0, cb); if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb); }
        /// <summary>
        /// dwOrigin is cast straight to SeekOrigin, since both number begin, current and end as 0,
        /// 1 and 2.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { long p = data.Seek(dlibMove, (SeekOrigin)dwOrigin); if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, p); }
        public void SetSize(long libNewSize) => data.SetLength(libNewSize);
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
        /// <summary>
        /// Only the size is filled in.
        /// </summary>
        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag) => pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG { cbSize = data.Length };
        public void Clone(out IStream ppstm) => throw new NotSupportedException();
    }
}
