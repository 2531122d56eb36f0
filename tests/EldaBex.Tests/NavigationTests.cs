/*
 * Checks how the browser control navigates: a first page built from XML run through an XSLT sheet,
 * the toolbar's back, forward, refresh, home and go buttons, the address box, the progress strip,
 * the error page and closing. Pages and stylesheets are temp files written by Ui, and the HTTP
 * cases use the loopback Server, whose handler can hold a response open. Each test opens a form
 * from a browser_param fragment through Browser and waits for an address ending to finish loading.
 * It then acts on the control, on its toolbar or on private parts read by reflection.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EldaBex.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Turns on every toolbar button and the address box, so tests that append it get the full
        /// toolbar.
        /// </summary>
        const string Bar = "<addressBar back=\"1\" forward=\"1\" refresh=\"1\" home=\"1\" go=\"1\" address=\"1\"/>";
        /// <summary>
        /// Built once, in the type's static initialization, and shared by the tests below. The
        /// sheet copies /data/item into a paragraph, which gives "Item seven" for XmlData.
        /// </summary>
        static readonly string Xsl = Ui.TempFile("view.xsl",
            "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\">"
            + "<html><head><title>View</title></head><body><p>Item <xsl:value-of select=\"/data/item\"/></p></body></html></xsl:template></xsl:stylesheet>");
        static readonly string XmlData = Ui.TempFile("data.xml", "<data><item>seven</item></data>");

        /// <summary>
        /// Runs once with explicit xml and xslt types and once with none; both runs must end on
        /// view.html showing the transformed text.
        /// </summary>
        [Theory]
        [InlineData("type=\"xml\"", "type=\"xslt\"")]
        [InlineData("", "")]
        public void FirstPage_XmlFileThroughXsltIsShown(string xmlType, string xslType)
        {
            using (var b = new Browser($"<navigate><file {xslType}>{Xsl}</file><file {xmlType}>{XmlData}</file></navigate>", waitFor: "view.html"))
                Assert.Contains("Item seven", b.Chromium.PageText);
        }

        [Fact]
        public void XslTransform_GivesThePathOrEmpty_AndXslTransformNavigateShowsIt()
        {
            using (var b = new Browser($"<navigate><url>{Ui.Page("x1.html", "X1")}</url></navigate>", waitFor: "x1.html"))
            {
                // A working transform returns its output path in the temp folder. A missing data
                // file, or XML passed as the sheet, returns an empty string. In the same case the
                // navigating variant returns false instead of navigating.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "view.html"), b.Web.XslTransform(XmlData, Xsl));
                Assert.Equal("", b.Web.XslTransform(XmlData + ".missing", Xsl));
                Assert.Equal("", b.Web.XslTransform(XmlData, XmlData));
                Assert.False(b.Web.XslTransformNavigate(XmlData, XmlData));
                Assert.True(b.Web.XslTransformNavigate(XmlData, Xsl));
                b.Loaded("view.html");
                Assert.Contains("Item seven", b.Chromium.PageText);
            }
        }

        [Fact]
        public void ToolBar_BackForwardRefreshHomeAndGo()
        {
            string home = Ui.Page("home.html", "Home page"), second = Ui.Page("second.html", "Second page");
            using (var b = new Browser($"<home>{home}</home><navigate><url>{home}</url></navigate>{Bar}", waitFor: "home.html"))
            {
                var bar = b.ToolBar;
                Assert.True(b.Web.NavigateBarVisible && bar.AddressBoxVisible && bar.ButtonGoVisible);
                string homeClicked = null, goUrl = null;
                bool accept = true;
                b.Web.HomeButtonClick += url => homeClicked = url;
                // Copies accept into accepted, so the test can refuse a Go click later; goUrl
                // records the typed address.
                b.Web.GoButtonClick += (string url, ref bool accepted) => { goUrl = url; accepted = accept; };

                var address = Browser.Part<TextBox>(bar, "teAddress");
                address.Text = second;
                Browser.Part<Button>(bar, "btnGo").PerformClick();
                b.Loaded("second.html");
                Assert.Equal(second, goUrl);
                // PageTitle is read from a static member, so it holds the title for the whole
                // process rather than for one control.
                Assert.Equal("Second page", ValvivexWebBrowserFields.PageTitle);

                // With accept false, the Go click must leave the browser on second.html. The pump
                // gives any load time to start before the address is checked.
                accept = false;
                address.Text = home;
                Browser.Part<Button>(bar, "btnGo").PerformClick();
                Ui.Pump(300);
                Assert.EndsWith("second.html", b.Chromium.Address);

                // Back is reached through the public btnBack, and forward through the private
                // btnPrev field.
                bar.btnBack.PerformClick();
                b.Loaded("home.html");
                Browser.Part<Button>(bar, "btnPrev").PerformClick();
                b.Loaded("second.html");

                int loads = 0;
                b.Chromium.FrameLoadEnd += (s, e) => Interlocked.Increment(ref loads);
                // Refresh reloads the same address, so the load counter, not the address, shows
                // that it happened.
                Browser.Part<Button>(bar, "btnRefresh").PerformClick();
                Ui.WaitFor(() => loads == 1);

                Browser.Part<Button>(bar, "btnHome").PerformClick();
                b.Loaded("home.html");
                // The home event gets the configured path as an absolute URI, not as the raw file
                // path.
                Assert.Equal(new System.Uri(home).AbsoluteUri, homeClicked);

                // Hiding the bar and showing it again must keep the Go button's own visibility
                // setting.
                bar.ButtonGoVisible = false;
                b.Web.NavigateBarVisible = false;
                bar.ButtonGoVisible = true;
                b.Web.NavigateBarVisible = true;
                Assert.True(bar.ButtonGoVisible);

                var go = Browser.Part<Button>(bar, "btnGo");
                // In text style the Go button shows its caption and no image list. In icon style
                // it shows no text and uses the toolbar's imgButtons list.
                bar.ButtonStyle = ValvivexWebBrowserSettings.buttonStyle.bsText;
                Assert.Equal((BrowserResources.ButtonGoCaption, null), (go.Text, go.ImageList));
                bar.ButtonStyle = ValvivexWebBrowserSettings.buttonStyle.bsIcon;
                Assert.Equal(("", Browser.Part<ImageList>(bar, "imgButtons")), (go.Text, go.ImageList));
            }
        }

        [Fact]
        public void AddressBox_ShowsTheAddressWithoutQueryUntilFocused_AndKeepsTypedText()
        {
            string page = new System.Uri(Ui.Page("query.html", "Query")).AbsoluteUri;
            // The query and fragment make the full address differ from what the unfocused box
            // shows. The wait matches on "#top" because the full address ends with it.
            using (var b = new Browser($"<navigate><url>{page}?a=1#top</url></navigate>{Bar}", waitFor: "#top"))
            {
                var address = Browser.Part<TextBox>(b.ToolBar, "teAddress");
                Assert.Equal(page, address.Text);
                address.Focus();
                // Focusing the box puts in the full address with query and fragment. The wait also
                // covers a swap that happens on a later message.
                Ui.WaitFor(() => address.Text == page + "?a=1#top");
                address.Text = "typed";
                // Moving focus away must not write the address back over typed text.
                Browser.Part<Button>(b.ToolBar, "btnGo").Focus();
                Assert.Equal("typed", address.Text);
            }
        }

        [Fact]
        public void NoToolBarPart_HidesTheToolBarPanel_AndTheFirstAddressBecomesHome()
        {
            string page = Ui.Page("plain.html", "Plain");
            using (var b = new Browser($"<navigate><url>{page}</url></navigate>", waitFor: "plain.html"))
            {
                // With no home element, the first navigate address becomes home, in absolute URI
                // form.
                Assert.Equal(new System.Uri(page).AbsoluteUri, b.Web.HomeAddress);
                Assert.False(Browser.Part<Panel>(b.Web, "pnlToolButtons").Visible);
                Assert.False(b.Web.NavigateBarVisible);
                Assert.False(Browser.Part<Panel>(b.Web, "pnlBottom").Visible);
            }
        }

        [Fact]
        public void ProgressStripShowsAndRefreshIsDisabled_WhileAPageLoads()
        {
            // Holds the slow response in the middle of its body until the test has seen the
            // loading state. The 10-second Wait bounds how long the server thread can block.
            var release = new ManualResetEventSlim();
            using (var server = new Server(c =>
            {
                var body = System.Text.Encoding.UTF8.GetBytes("<title>Slow</title>slow");
                c.Response.ContentLength64 = body.Length;
                // Only the first 5 bytes are sent and flushed, while ContentLength64 announces the
                // whole body, so the page stays loading until release is set.
                c.Response.OutputStream.Write(body, 0, 5);
                c.Response.OutputStream.Flush();
                release.Wait(10000);
                c.Response.OutputStream.Write(body, 5, body.Length - 5);
            }))
            using (var b = new Browser($"<navigate><url>{Ui.Page("fast.html", "Fast")}</url></navigate>{Bar}", waitFor: "fast.html"))
            {
                var strip = Browser.Part<Panel>(b.Web, "plnProgressBar");
                Assert.False(strip.Visible);
                b.Web.Navigate(server.Url + "slow");
                Ui.WaitFor(() => strip.Visible && Browser.Part<ProgressBar>(b.Web, "pb").Visible);
                Assert.False(b.Web.RefreshButtonEnabled);
                release.Set();
                b.Loaded("slow");
                // Pumps a while after Loaded, so the control's end-of-load handling can re-enable
                // Refresh and hide the strip.
                Ui.Pump(200);
                Assert.True(b.Web.RefreshButtonEnabled);
                Assert.False(strip.Visible);
            }
        }

        [Fact]
        public void ErrorPage_IsShownForAMissingFileAndAnHttpError_AndEmptyNavigateIsIgnored()
        {
            using (var server = new Server(c => Server.Send(c, "gone", status: 404)))
            using (var b = new Browser($"<navigate><url>{Ui.Page("ok.html", "Ok")}</url></navigate>", waitFor: "ok.html"))
            {
                // An empty address is ignored: after pumping, the browser is still on ok.html.
                b.Web.Navigate("");
                Ui.Pump(300);
                Assert.EndsWith("ok.html", b.Chromium.Address);
                // A missing file and, below, a 404 from the server each end on the error page.
                // Loading ok2.html in between changes the address, so the second wait cannot pass
                // on the first error page.
                b.Web.Navigate(Path.Combine(Path.GetTempPath(), "eldabex-tests", "missing.html"));
                b.Loaded("valvivex.errorpage.html");
                Assert.Contains("could not be loaded", b.Chromium.PageText);
                b.Web.Navigate(Ui.Page("ok2.html", "Ok2"));
                b.Loaded("ok2.html");
                b.Web.Navigate(server.Url + "missing");
                b.Loaded("valvivex.errorpage.html");
            }
        }

        [Fact]
        public void Close_ReleasesTheControlAndItsBrowser()
        {
            var b = new Browser($"<navigate><url>{Ui.Page("close.html", "Close")}</url></navigate>", waitFor: "close.html");
            var chromium = b.Chromium;
            // Close disposes the Chromium control and clears the reference. The form and starter
            // are then closed by hand, because Browser.Dispose would read Chromium.
            b.Web.Close();
            Assert.True(chromium.IsDisposed);
            Assert.Null(b.Web.Chromium);
            b.Form.Close();
            b.Starter.Dispose();
        }
    }
}
