/*
 * Drives the browser window through the Browser and Ui test helpers. The zoom tests read the live
 * level from Chromium and compare it with the per-page text the preferences persistor stores under
 * "browser_zoom". The form tests build windows from XML parameters and check placement, settings,
 * system-menu commands and closing. Page and module names carry GUID fragments, so values saved by
 * earlier runs can't leak in. Several tests reopen the same parameters in sequence, so each using
 * block must dispose, and so close its form, before the next one reads what it saved.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using Xunit;

namespace EldaBex.Tests
{
    public class ZoomTests
    {
        /// <summary>
        /// Eight hex digits of a new GUID keep each page name, and so its saved-zoom key, distinct
        /// between runs.
        /// </summary>
        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Blocks on the async query, so each assertion sees the level Chromium reports at that
        /// moment.
        /// </summary>
        static double Level(Browser b) => b.Chromium.GetZoomLevelAsync().Result;
        /// <summary>
        /// Returns the stored zoom text for a page key, which is why assertions compare against
        /// strings such as "-2.5".
        /// </summary>
        static string Saved(string key) => UIHelper.GetUserPreferencesPersistor("BrowserPreferences")[key, "browser_zoom"];

        [Fact]
        public void SetZoom_ClampsSetsSavesAndMovesTheSlider_AndThePageReopensAtThatZoom()
        {
            string name = Unique("zoom") + ".html", browser = $"<navigate><url>{Ui.Page(name, "Zoom")}</url></navigate><addressBar pageSize=\"1\"/>";
            using (var b = new Browser(browser, waitFor: name))
            {
                // 12 is past the upper limit, so the level and the slider both show the clamped
                // 10. The label 619% matches 100 × 1.2^10 ≈ 619.
                b.Web.SetZoom(12);
                Assert.Equal(10, Level(b));
                Assert.Equal(10m, Browser.Part<ColorSlider.ColorSlider>(b.Web, "tbZoom").Value);
                Assert.Equal("619%", Browser.Part<Label>(b.Web, "lblProcenta").Text);
                Assert.True(Browser.Part<Label>(b.Web, "lblReset").Enabled);
                // -2.5 is in range and is saved exactly as given. The label follows from 1.2^-2.5
                // ≈ 0.634, which gives 63%.
                b.Web.SetZoom(-2.5);
                Assert.Equal("-2.5", Saved(name));
                Assert.Equal("63%", Browser.Part<Label>(b.Web, "lblProcenta").Text);
                string next = Unique("next") + ".html";
                b.Web.Navigate(Ui.Page(next, "Next"));
                b.Loaded(next);
                // Zoom is stored per page: setting 3 on the second page leaves the first page's
                // -2.5 unchanged.
                b.Web.SetZoom(3);
                Assert.Equal(("3", "-2.5"), (Saved(next), Saved(name)));
            }
            // A new window with the same parameters must reopen the first page at its saved -2.5.
            // Polling allows for the level being applied after load.
            using (var b = new Browser(browser, waitFor: name))
                Ui.WaitFor(() => Level(b) == -2.5);
        }

        [Fact]
        public void ChangeZoom_AndItsKeys_AreRelativeToTheCurrentLevel()
        {
            string name = Unique("change") + ".html";
            using (var b = new Browser($"<navigate><url>{Ui.Page(name, "Change")}</url></navigate>", waitFor: name))
            {
                // Traced from 1: +0.5 gives 1.5, Ctrl+Add adds 0.25 for 1.75, Ctrl+Subtract goes
                // back to 1.5, and Ctrl+NumPad0 resets to 0.
                b.Web.SetZoom(1);
                b.Web.ChangeZoom(0.5);
                Assert.Equal(1.5, Level(b));
                b.Web.OnKeyDownPress(b.Form, new KeyEventArgs(Keys.Control | Keys.Add));
                Assert.Equal(1.75, Level(b));
                b.Web.OnKeyDownPress(b.Form, new KeyEventArgs(Keys.Control | Keys.Subtract));
                Assert.Equal(1.5, Level(b));
                b.Web.OnKeyDownPress(b.Form, new KeyEventArgs(Keys.Control | Keys.NumPad0));
                Assert.Equal(0, Level(b));
                // From 0, a change of -11 would reach -11, but it is clamped to the lower limit of
                // -10.
                b.Web.ChangeZoom(-11);
                Assert.Equal(-10, Level(b));
            }
        }

        [Fact]
        public void ZoomSlider_FirstLevelSliderAndReset()
        {
            string name = Unique("slider") + ".html";
            // There is no waitFor here, so the <zoom>-12</zoom> parameter is checked before the
            // page loads, already clamped to -10.
            using (var b = new Browser($"<navigate><url>{Ui.Page(name, "Slider")}</url></navigate><addressBar pageSize=\"1\"/><zoom>-12</zoom>"))
            {
                Assert.Equal(-10, Level(b));
                b.Loaded(name);
                // After load, the level returns to 0 for this newly named page, which has no saved
                // zoom.
                Ui.WaitFor(() => Level(b) == 0);
                var slider = Browser.Part<ColorSlider.ColorSlider>(b.Web, "tbZoom");
                // Calls OnKeyDown by name on the slider. One Right step raises the level by 1 and
                // saves it for the page.
                Ui.Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Right));
                Assert.Equal(1, Level(b));
                Assert.Equal("1", Saved(name));
                // Reset returns both the level and the slider to 0, and leaves the reset label
                // disabled.
                Ui.Call(Browser.Part<Label>(b.Web, "lblReset"), "OnClick", EventArgs.Empty);
                Assert.Equal(0, Level(b));
                Assert.Equal(0m, slider.Value);
                Assert.False(Browser.Part<Label>(b.Web, "lblReset").Enabled);
            }
        }

        [Fact]
        public void ContextMenuPageSize_ZoomsToTheShareAndSavesIt()
        {
            string name = Unique("menu") + ".html";
            using (var b = new Browser($"<navigate><url>{Ui.Page(name, "Menu")}</url></navigate>", waitFor: name))
            {
                // The first menu command must produce the level whose factor 1.2^level is 0.5,
                // that is log base 1.2 of 0.5 ≈ -3.80, compared to 9 decimal places.
                b.Chromium.MenuHandler.OnContextMenuCommand(b.Chromium, b.Chromium.GetBrowser(), b.Chromium.GetMainFrame(), null, (CefMenuCommand)26502, CefEventFlags.None);
                Assert.Equal(Math.Log(0.5, 1.2), Level(b), 9);
                // The stored text is the single-precision form of that level, so the expected
                // value passes through the same float conversion.
                Assert.Equal(ConversionHelper.ToString((float)Math.Log(0.5, 1.2)), Saved(name));
                // The second command brings the page back to level 0.
                b.Chromium.MenuHandler.OnContextMenuCommand(b.Chromium, b.Chromium.GetBrowser(), b.Chromium.GetMainFrame(), null, (CefMenuCommand)26504, CefEventFlags.None);
                Assert.Equal(0, Level(b));
            }
        }
    }

    public class FormTests
    {

        [Fact]
        public void WindowPlacement_IsSavedOnCloseAndRestored_NotMinimized_AndDeletedAfterTheSystemMenuCommand()
        {
            // The GUID module name gives this test its own saved placement. startPosition 1 is the
            // CenterScreen value seen once nothing is saved.
            string form = $"<moduleName>place{Guid.NewGuid():N}</moduleName><startPosition>1</startPosition>";
            var bounds = new Rectangle(40, 50, 500, 400);
            using (var b = new Browser(Ui.Navigate("place.html"), form, "place.html"))
            {
                // The target bounds must differ from the default, or restoring them would prove
                // nothing. Disposing closes the form, which saves them.
                Assert.NotEqual(bounds, b.Form.Bounds);
                b.Form.Bounds = bounds;
            }
            using (var b = new Browser(Ui.Navigate("place.html"), form, "place.html"))
            {
                Assert.Equal(bounds, b.Form.Bounds);
                // Restored bounds switch the start position to Manual.
                Assert.Equal(FormStartPosition.Manual, b.Form.StartPosition);
                b.Form.WindowState = FormWindowState.Minimized;
                // Pumping messages lets the minimize take effect before the form closes and saves
                // its state.
                Ui.Pump(200);
            }
            using (var b = new Browser(Ui.Navigate("place.html"), form, "place.html"))
            {
                // A window that was closed while minimized must not reopen minimized.
                Assert.NotEqual(FormWindowState.Minimized, b.Form.WindowState);
                // The delete-settings command drops the saved placement, so the last window falls
                // back to CenterScreen.
                Ui.SysCommand(b.Form, EldaBexForm._DeleteSettingsSysMenuID);
            }
            using (var b = new Browser(Ui.Navigate("place.html"), form, "place.html"))
                Assert.Equal(FormStartPosition.CenterScreen, b.Form.StartPosition);
        }

        [Fact]
        public void FormSettings_AreTakenFromBrowserParam()
        {
            // Flags appear both as 0/1 and as false. Minimize 0 and maximize false must both
            // remove their buttons, and closeOnEscape 1 must enable it.
            string form = "<caption>Settings</caption><moduleName>settings</moduleName><windowsState>0</windowsState><startPosition>0</startPosition>"
                + "<formSize top=\"20\" left=\"30\" width=\"600\" height=\"420\" minWidht=\"300\" minHeight=\"200\"/><minimizeButton>0</minimizeButton>"
                + "<maximizeButton>false</maximizeButton><closeOnEscape>1</closeOnEscape><enableHighDPISupport>0</enableHighDPISupport>";
            using (var b = new Browser(Ui.Navigate("settings.html"), form, "settings.html"))
            {
                // The form's Name is "form" followed by the module name.
                Assert.Equal(("Settings", "formsettings"), (b.Form.Text, b.Form.Name));
                // minWidht and minHeight set MinimumSize, while width and height set Size.
                Assert.Equal(new Size(300, 200), b.Form.MinimumSize);
                Assert.Equal(new Size(600, 420), b.Form.Size);
                Assert.False(b.Form.MinimizeBox || b.Form.MaximizeBox || b.Web.EnableHighDPISupport);
                Assert.True(b.Web.CloseOnEscape);
            }
        }

        [Fact]
        public void FormSettings_StateAndPositionBranches()
        {
            // Each local helper builds a form from a one-element parameter and reads back a single
            // property.
            FormWindowState State(string v) => new EldaBexForm(Doc($"<windowsState>{v}</windowsState>")).WindowState;
            FormStartPosition Position(string v) => new EldaBexForm(Doc($"<startPosition>{v}</startPosition>")).StartPosition;
            // windowsState 0, 1 and 2 map to Normal, Minimized and Maximized. The unknown value 7
            // falls back to Normal.
            Assert.Equal(new[] { FormWindowState.Normal, FormWindowState.Minimized, FormWindowState.Maximized, FormWindowState.Normal },
                new[] { "0", "1", "2", "7" }.Select(State).ToArray());
            // startPosition 1 to 4 map in order to the first four positions, and 0 maps to Manual.
            Assert.Equal(new[] { FormStartPosition.CenterScreen, FormStartPosition.WindowsDefaultLocation, FormStartPosition.WindowsDefaultBounds,
                FormStartPosition.CenterParent, FormStartPosition.Manual }, new[] { "1", "2", "3", "4", "0" }.Select(Position).ToArray());
            // modal -1 counts as modal, alongside topMost 1.
            var factory = new ValvivexWebBrowserFactory(Doc("<modal>-1</modal><topMost>1</topMost>"));
            Assert.True(factory.IsShowModal && factory.IsShowTopMost);
        }

        static XmlDocument Doc(string form)
        {
            var doc = new XmlDocument();
            // Removes any <modal>0</modal> from the built parameter, so a modal value the caller
            // passes, such as -1 above, is the one read.
            doc.LoadXml(Ui.Param("", form).Replace("<modal>0</modal>", ""));
            return doc;
        }

        [Fact]
        public void SystemMenu_AboutAndDevTools()
        {
            using (var b = new Browser(Ui.Navigate("sysmenu.html"), "", "sysmenu.html"))
            {
                // The About window's first control must name both the Chromium version and the
                // application version.
                Ui.SysCommand(b.Form, EldaBexForm._ShowAboutSysMenuID);
                var about = Ui.OpenForm<AboutWindow>();
                Assert.Contains("Chromium " + Cef.ChromiumVersion, about.Controls[0].Text);
                Assert.Contains(Globals.GetVersion(), about.Controls[0].Text);
                about.Close();
                Ui.SysCommand(b.Form, EldaBexForm._ShowDevToolsSysMenuID);
                // DevTools opens asynchronously, so the test polls the open forms for its title.
                // The window's first control text must include the page name.
                Ui.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == "DevTools"));
                var tools = Application.OpenForms.Cast<Form>().First(f => f.Text == "DevTools");
                Assert.Contains("sysmenu.html", tools.Controls[0].Text);
                tools.Close();
            }
        }

        [Fact]
        public void Closing_IsCancelledWhileThePageLoads()
        {
            var release = new ManualResetEventSlim();
            // The server holds its reply until released, for at most 10 seconds, which keeps the
            // page loading while the form is asked to close.
            using (var server = new Server(c => { release.Wait(10000); Server.Send(c, "<title>Late</title>late"); }))
            using (var b = new Browser(Ui.Navigate("closing.html"), "", "closing.html"))
            {
                b.Web.Navigate(server.Url + "late");
                Ui.WaitFor(() => b.Chromium.IsLoading);
                b.Form.Close();
                Ui.Pump(200);
                // Closing is cancelled during the load, so the form is still visible after
                // messages are pumped.
                Assert.True(b.Form.Visible);
                // Releasing the server lets the late page finish loading in the same, still-open
                // window.
                release.Set();
                b.Loaded("late");
            }
        }
    }
}
