/*
 * Drives the browser form's input paths the way Chromium and Windows Forms drive them: right
 * clicks through the protected mouse handler, keys sent from a separate thread through the
 * control's keyboard handler, clicks that move focus, and the save-as-PDF shortcut. Each test
 * opens a form through the Browser helper, waits for a page to finish loading, then acts and pumps
 * messages with Ui.WaitFor until the effect shows. Modal UI such as the context menu or the save
 * dialog is answered by a Windows Forms timer on the test's own thread, whose ticks run while the
 * modal call is still pumping.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace EldaBex.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Returns a message id, and a window handle through hwnd; the tests compare these with the
        /// form's handle after Escape and after a focusing click.
        /// </summary>
        [DllImport("user32.dll")] static extern uint StandInLastMessage(out IntPtr hwnd);
        [DllImport("user32.dll")] static extern uint RegisterWindowMessage(string name);
        [DllImport("user32.dll")] static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [Fact]
        public void ContextMenu_HoldsTheItemsAndRunsTheChosenOne()
        {
            using (var b = new Browser(Ui.Navigate("menu1.html"), "", "menu1.html"))
            {
                b.Web.Navigate(Ui.Page("menu2.html", "menu2"));
                b.Loaded("menu2.html");
                // The menu is set on the control and then runs modally: a timer lets the test choose and closes it.
                Menu RightClick(Action<Menu> choose)
                {
                    Menu shown = null;
                    bool closed = false;
                    // Keeps only the first menu seen. If the event fires again when the menu is
                    // cleared after closing, the ?? stops that null from replacing it.
                    EventHandler changed = (s, e) => shown = shown ?? b.Chromium.ContextMenu;
                    b.Chromium.ContextMenuChanged += changed;
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // The closed flag makes the choice run once, even if more ticks arrive
                        // before the menu's loop returns.
                        timer.Tick += (s, e) => { if (shown != null && !closed) { closed = true; choose(shown); Ui.CloseMenu(shown); } };
                        timer.Start();
                        Ui.Call(b.Chromium, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
                        Ui.WaitFor(() => closed);
                    }
                    b.Chromium.ContextMenuChanged -= changed;
                    return shown;
                }
                // The Print item is clicked while the menu is shown; the PrintCount check below
                // shows it ran.
                var menu = RightClick(m => m.MenuItems.Cast<MenuItem>().First(i => i.Text == BrowserResources.ButtonPrintCaption).PerformClick());
                var items = menu.MenuItems.Cast<MenuItem>().ToList();
                // Eight entries including two separators, so index 5 is the page-size item, which
                // is expected to hold ten entries.
                Assert.Equal(new[] { "Back", "Forward", BrowserResources.ButtonRefreshCaption, "-", BrowserResources.ButtonPrintCaption, BrowserResources.MenuPageSizeCaption, "-", "Devtools" },
                    items.Select(i => i.Text).ToArray());
                // On the second page Back is enabled and Forward is not; after going back, the
                // fresh menu shows the reverse.
                Assert.True(items[0].Enabled);
                Assert.False(items[1].Enabled);
                Assert.Equal(10, items[5].MenuItems.Count);
                Assert.Equal(1, b.Chromium.PrintCount);

                // The menu ends once shown, so the next right click after going back gets a fresh one.
                Ui.WaitFor(() => b.Chromium.ContextMenu == null);
                b.Chromium.Back();
                b.Loaded("menu1.html");
                var second = RightClick(m => { });
                Assert.False(second.MenuItems[0].Enabled);
                Assert.True(second.MenuItems[1].Enabled);
            }
        }
    
        /// <summary>A key as Chromium reports it: from a thread of its own, pre-key first.</summary>
        static bool Key(Browser b, Keys key, CefEventFlags flags = CefEventFlags.None)
        {
            // Written on the key thread and read only after that thread has ended.
            bool handled = false, shortcut = false;
            var thread = new Thread(() =>
            {
                var handler = b.Chromium.KeyboardHandler;
                // The pre-key handler may take the key itself, and only when it returns false does
                // the key go on to OnKeyEvent. The ref shortcut flag tells the caller whether the
                // key was marked as a keyboard shortcut.
                handled = handler.OnPreKeyEvent(b.Chromium, b.Chromium.GetBrowser(), KeyType.RawKeyDown, (int)key, 0, flags, false, ref shortcut);
                if (!handled) handler.OnKeyEvent(b.Chromium, b.Chromium.GetBrowser(), KeyType.RawKeyDown, (int)key, 0, flags, false);
            });
            thread.Start();
            // Pumping instead of Join lets any work the handler posts to the UI thread run while
            // the key thread finishes.
            Ui.WaitFor(() => !thread.IsAlive);
            return shortcut;
        }

        [Fact]
        public void Keys_PrintReloadAndEscape_TabStaysInThePage()
        {
            using (var b = new Browser(Ui.Navigate("keys.html"), "<closeOnEscape>1</closeOnEscape>", "keys.html"))
            {
                // Tab must not be marked as a shortcut, so it stays with the page.
                Assert.False(Key(b, Keys.Tab));
                Key(b, Keys.P, CefEventFlags.ControlDown);
                Assert.Equal(1, b.Chromium.PrintCount);
                int loads = 0;
                // Counts frame loads from here on, so each F5 press can be seen. Interlocked is
                // used because CefSharp raises this event off the UI thread.
                b.Chromium.FrameLoadEnd += (s, e) => Interlocked.Increment(ref loads);
                Key(b, Keys.F5);
                Ui.WaitFor(() => loads == 1);
                // Ctrl+F5 is expected to load the page again too, bringing the count to 2.
                Key(b, Keys.F5, CefEventFlags.ControlDown);
                Ui.WaitFor(() => loads == 2);
                Key(b, Keys.Escape);
                // With closeOnEscape set to 1, Escape is expected to leave the form's handle, with
                // id 0x10, as what StandInLastMessage reports.
                Assert.Equal(0x10u, StandInLastMessage(out IntPtr hwnd));
                Assert.Equal(b.Form.Handle, hwnd);
            }
        }

        [Fact]
        public void Focus_AClickFocusesThePage_AndPostsTheRegisteredMessageToTheHostWindow()
        {
            using (var b = new Browser(Ui.Navigate("focus.html") + "<addressBar address=\"1\"/>", "", "focus.html"))
            {
                // The click below is expected to post this registered id to the host form.
                uint focusMessage = RegisterWindowMessage("{C95D5C9D-541D-4141-94E6-1D91F3784304}");
                // Focus moves to the address box first, so the click has to bring it back to the
                // page.
                Browser.Part<TextBox>(b.ToolBar, "teAddress").Focus();
                Ui.WaitFor(() => !b.Chromium.Focused);
                PostMessage(IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero);
                Ui.Call(b.Chromium, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Ui.WaitFor(() => StandInLastMessage(out _) == focusMessage);
                Assert.True(b.Chromium.Focused);
                StandInLastMessage(out IntPtr hwnd);
                Assert.Equal(b.Form.Handle, hwnd);
            }
        }

        [Fact]
        public void SaveAsPdf_AsksForAFileNamedAfterTheTitle_AndWritesThePdf()
        {
            // A fresh GUID file name means File.Exists only turns true once this run's PDF is
            // written.
            string pdf = Path.Combine(Path.GetTempPath(), "eldabex-tests", Guid.NewGuid().ToString("N") + ".pdf");
            using (var b = new Browser(Ui.Navigate("pdf.html"), "", "pdf.html"))
            {
                string offered = null;
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == BrowserResources.SaveDialogCaptionForPdf);
                        // Returns once offered is set, so a dialog still open on a later tick is
                        // not filled twice.
                        if (dialog == null || offered != null) return;
                        // The exact type check excludes ComboBox subclasses, and skipping text
                        // with a wildcard passes over a box that lists a pattern.
                        var name = Ui.All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.Contains("*"));
                        offered = name.Text;
                        name.Text = pdf;
                        Ui.All(dialog).OfType<Button>().First(x => x.Text.Replace("&", "") == "Save").PerformClick();
                    };
                    timer.Start();
                    // Ctrl+Shift+P opens the save dialog; the timer answers it while the dialog
                    // runs.
                    Key(b, Keys.P, CefEventFlags.ControlDown | CefEventFlags.ShiftDown);
                    Ui.WaitFor(() => File.Exists(pdf));
                }
                // The offered name is the page title, which Ui.Navigate sets to the file name.
                Assert.Equal("pdf.html", offered);
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
                // In a PDF file, text strings are written in parentheses, so the title shows up as
                // "(pdf.html)".
                Assert.Contains("(pdf.html)", File.ReadAllText(pdf));
            }
        }
    }
}
