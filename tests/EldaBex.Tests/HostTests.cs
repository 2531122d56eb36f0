/*
 * Tests the COM entry class ComStarter and its ModulCore: Init with the initialize document, the
 * InitializeDocW getters and their failures, Login parsing, parameters and results passed through
 * host streams, embedding in a host window or owning by a parent handle, the deprecated calls, and
 * Dispose. Bad input is expected to be traced, never thrown to the caller, so the tests read the
 * traced log and check that earlier values survive. Some tests change shared state,
 * Globals.HostProduct and the open forms, and so reset it or compare counts before and after.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace EldaBex.Tests
{
    public class HostTests
    {
        /// <summary>
        /// NetType and ServerName carry spaces around their values; the assertions expect them
        /// trimmed.
        /// </summary>
        const string InitializeDoc = "<initializeDoc><AisDbid>6F9619FF-8B86-D011-B42D-00C04FC964FF</AisDbid><NetType> 2 </NetType><ServerName> srv </ServerName>"
            + "<ServerPort>8080</ServerPort><aisDb><aisType>MEDICUS</aisType><aisUrl>http://srv:8080/ais</aisUrl></aisDb></initializeDoc>";

        [Fact]
        public void Init_PassesTheDocumentToTheCoreAndTheHostProduct_MalformedIsLogged()
        {
            var starter = new ComStarter();
            starter.Init(InitializeDoc);
            Assert.Equal(("srv", "8080", "MEDICUS", "http://srv:8080/ais"), (starter.core.ServerName, starter.core.ServerPort, starter.core.AisType, starter.core.AisUrl));
            Assert.Equal(new Guid("6F9619FF-8B86-D011-B42D-00C04FC964FF"), starter.core.AisDbId);
            // Built from ServerName srv and ServerPort 8080 once trimmed.
            Assert.Equal("http://srv:8080/", starter.core.ServerUrl);
            Assert.Equal("MEDICUS", Globals.HostProduct);
            // Malformed XML must not escape Init: the XmlException is only traced, and the values
            // from the earlier Init stay, as the next line checks.
            Assert.Contains("XmlException", Ui.Traced(() => starter.Init("<initializeDoc>")));
            Assert.Equal("MEDICUS", starter.core.AisType);
            // HostProduct is global, so it is reset for the tests that follow.
            Globals.HostProduct = "";
        }

        [Fact]
        public void InitializeDocW_GettersAndTheirFallbacks()
        {
            var doc = new XmlDocument();
            doc.LoadXml(InitializeDoc);
            var w = new InitializeDocW(doc.DocumentElement);
            Assert.Equal(("2", "srv"), (w.NetType, w.ServerName));
            Assert.Equal("aisDb", w.Manifest.Name);
            // Here AisDbid is no GUID, ServerName and aisDb are absent, and the getters answer
            // differently: TryGetAisDbid false with Guid.Empty, ServerName null, NetType, AisType
            // and ToString throwing ArgumentException.
            doc.LoadXml("<initializeDoc><AisDbid>x</AisDbid><NetType>x</NetType></initializeDoc>");
            w = new InitializeDocW(doc.DocumentElement);
            Assert.False(w.TryGetAisDbid(out Guid id));
            Assert.Equal(Guid.Empty, id);
            Assert.Null(w.ServerName);
            Assert.Throws<ArgumentException>(() => w.NetType);
            Assert.Throws<ArgumentException>(() => w.AisType);
            Assert.Throws<ArgumentException>(() => w.ToString());
            // A core that never had Init gives an empty AisType rather than throwing.
            Assert.Equal("", new ModulCore("1").AisType);
        }

        [Fact]
        public void Login_ParsesUserAndExternalKey_BlankLogsOut_NonNumericIsRefused()
        {
            var starter = new ComStarter();
            starter.Login("4015");
            // A bare number is both the user id and the auth user id.
            Assert.Equal((4015, "4015"), (starter.core.AisUserId, starter.core.AisAuthUserId));
            starter.Login("4015|key|45");
            // With pipes, the first part is the id and all after the first pipe, pipes included,
            // is the auth id.
            Assert.Equal((4015, "key|45"), (starter.core.AisUserId, starter.core.AisAuthUserId));
            // A non-numeric id is traced as ArgumentException and leaves the previous login as it
            // was.
            Assert.Contains("ArgumentException", Ui.Traced(() => starter.Login("abc|x")));
            Assert.Equal((4015, "key|45"), (starter.core.AisUserId, starter.core.AisAuthUserId));
            starter.Login(" ");
            // Blank or whitespace input logs out: id -1 and auth id "-1", on the starter and on a
            // bare core alike.
            Assert.Equal((-1, "-1"), (starter.core.AisUserId, starter.core.AisAuthUserId));
            var core = new ModulCore("1");
            core.Login("");
            Assert.Equal("-1", core.AisAuthUserId);
        }

        [Fact]
        public void ShowBrowserXml_ReadsTheParameterAndWritesTheOutputThroughTheHostsStreams()
        {
            var output = new HostStream();
            var starter = new ComStarter();
            // The parameter document is read from a HostStream; the answer document is expected in
            // the output HostStream after the page has loaded.
            Assert.Equal(1, starter.ShowBrowserXml(new HostStream(Ui.Param(Ui.Navigate("xml.html"), "<caption>From stream</caption>")), output));
            var form = Ui.OpenForm<EldaBexForm>();
            using (var b = new Browser(null, form, starter))
            {
                b.Loaded("xml.html");
                Assert.Equal("From stream", form.Text);
                Assert.Equal("<Result></Result>", output.Text);
            }
        }

        [Fact]
        public void MdiFormParent_PlacesTheControlInTheHostWindow_AndTheHandleIsAnswered()
        {
            using (var host = new Form { Width = 640, Height = 480 })
            {
                var panel = new Panel { Dock = DockStyle.Fill };
                host.Controls.Add(panel);
                host.Show();
                int before = Application.OpenForms.OfType<EldaBexForm>().Count();
                var starter = new ComStarter();
                // The panel's handle as MdiFormParent puts the browser control into the panel
                // instead of a new EldaBexForm, and the value returned is that control's window
                // handle.
                int handle = starter.ShowBrowserStrWithHandle(Ui.Param(Ui.Navigate("embedded.html"), $"<MdiFormParent>{panel.Handle.ToInt32()}</MdiFormParent>"), out _);
                var web = panel.Controls.OfType<ValvivexWebBrowserControl>().Single();
                Assert.Equal(web.Handle.ToInt32(), handle);
                Assert.Equal(before, Application.OpenForms.OfType<EldaBexForm>().Count());
                Ui.WaitFor(() => web.Chromium.Address.EndsWith("embedded.html") && !web.Chromium.IsLoading);
                Assert.True(web.Visible);
                // MdiFormParent 0 names no host window, so a normal EldaBexForm opens.
                Assert.Equal(1, starter.ShowBrowserStr(Ui.Param(Ui.Navigate("second-form.html"), "<MdiFormParent>0</MdiFormParent>"), out _));
                var form = Ui.OpenForm<EldaBexForm>();
                using (var b = new Browser(null, form, starter))
                {
                    Assert.True(form.Visible);
                    b.Loaded("second-form.html");
                }
                // Disposing the host window takes the embedded control with it, which must let go
                // of its Chromium browser.
                host.Dispose();
                Assert.Null(web.Chromium);
            }
        }

        [Fact]
        public void Parent_OwnsTheForm()
        {
            using (var owner = new Form())
            {
                owner.Show();
                // parent carries the owner's window handle; the form must come out owned by that
                // Form.
                using (var b = new Browser(Ui.Navigate("owned.html"), $"<parent>{owner.Handle.ToInt32()}</parent><topMost>1</topMost>", "owned.html"))
                    Assert.Same(owner, b.Form.Owner);
            }
        }

        [Fact]
        public void DeprecatedCallsLogMissingMethod_MedicusInitAndDispose()
        {
            var starter = new ComStarter();
            int answer = 0;
            string log = Ui.Traced(() =>
            {
                answer = starter.ShowBrowserModal(0, "http://localhost/");
                starter.ShowBrowser(0, "http://localhost/");
                starter.ShowDialogBrowser(0, "http://localhost/");
            });
            Assert.Equal(-1, answer);
            // Each of the three deprecated calls must trace its own MissingMethodException;
            // ShowBrowserModal also answers -1.
            Assert.Equal(3, log.Split('\n').Count(l => l.Contains("MissingMethodException")));

            int forms = Application.OpenForms.Count;
            // MedicusInit must open no form.
            starter.MedicusInit();
            Assert.Equal(forms, Application.OpenForms.Count);

            using (var b = new Browser(Ui.Navigate("dispose.html"), "", "dispose.html"))
            {
                // Disposing the starter must close its form and drop its core.
                b.Starter.Dispose();
                Assert.True(b.Form.IsDisposed);
                Assert.Null(b.Starter.core);
            }
        }
    }
}
