/*
 * Checks what the browser does with configured local storage, request headers, form filling and
 * proxy settings. It reads the scripts the Chromium control records as evaluated, the requests the
 * loopback server received, and the settings object the proxy code fills. Storage is given as
 * Base64 of a Root document with an optional uri and key/value add elements, or loaded later from
 * strings, host streams and XML documents. Scripts are grouped per page by the end of their URL,
 * so each page's storage scripts can be counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using CefSharp;
using Xunit;

namespace EldaBex.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Reads pairs two at a time, key then value, so an odd last item is dropped by the integer
        /// division. A null uri leaves out the uri element; ("k", "v") gives a single add element.
        /// </summary>
        static string Storage(string uri, params string[] pairs)
        {
            var items = string.Concat(Enumerable.Range(0, pairs.Length / 2).Select(i => $"<add><key>{pairs[2 * i]}</key><value>{pairs[2 * i + 1]}</value></add>"));
            return $"<Root>{(uri == null ? "" : $"<uri>{uri}</uri>")}<localStorage>{items}</localStorage></Root>";
        }

        static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Copies the matching entries while holding the lock on EvaluatedScripts, so the list is
        /// not enumerated while another thread adds to it.
        /// </summary>
        static List<KeyValuePair<string, string>> Scripts(Browser b, string url)
        {
            lock (b.Chromium.EvaluatedScripts)
                return b.Chromium.EvaluatedScripts.Where(s => s.Key.EndsWith(url)).ToList();
        }

        [Fact]
        public void LocalStorage_IsClearedAndSetOnEachPageLoad_FromEverySource()
        {
            string page = Ui.Page("storage.html", "Storage");
            Browser b = null;
            string log = Ui.Traced(() =>
            {
                // The token value contains a quote. The expected script below escapes it with a
                // backslash, and the trace log must contain the value in neither form.
                b = new Browser($"<localStorage>{Base64(Storage(null, "token", "a'b"))}</localStorage><navigate><url>{page}</url></navigate>", waitFor: "storage.html");
                // Each load produces two scripts, one clearing storage and one setting every key.
                Ui.WaitFor(() => Scripts(b, "storage.html").Count == 2);
            });
            using (b)
            {
                Assert.DoesNotContain("a'b", log);
                Assert.DoesNotContain("a\\'b", log);
                var scripts = Scripts(b, "storage.html").Select(s => s.Value).ToList();
                Assert.Equal(new[] { "window.localStorage.clear();", "window.localStorage['token'] = 'a\\'b';" }, scripts);

                // A blank string leaves the single stored item in place, and a blank key is
                // refused.
                b.Web.LocalStorageFromStr("  ");
                Assert.Equal(1, b.Web.LocalStorage.Count());
                Assert.Throws<ArgumentException>(() => b.Form.LocalStorageAdd(" ", "x"));

                // UTF-16 text with a byte-order mark is still read; any message box shown
                // meanwhile is closed.
                Ui.DismissingMessageBoxes(() => b.Web.LocalStorageFromXml(new HostStream(Storage(null, "fromUtf16", "1"), Encoding.Unicode)));
                Assert.Equal("1", b.Web.LocalStorage.Collection["fromUtf16"]);
                b.Web.LocalStorageFromXml(new HostStream(Storage(null, "fromStream", "1")));
                b.Form.LocalStorageAdd("added", "2");
                var doc = new XmlDocument();
                doc.LoadXml(Storage(null, "fromDoc", "3"));
                b.Web.LocalStorageFromXmlDoc(doc);
                // Loading from a document replaces the earlier items, including the first added,
                // so added is set again. The next page's script lists only fromDoc and then added.
                b.Form.LocalStorageAdd("added", "2");
                b.Web.Navigate(Ui.Page("storage2.html", "Storage 2"));
                Ui.WaitFor(() => Scripts(b, "storage2.html").Count == 2);
                Assert.Equal("window.localStorage['fromDoc'] = '3';window.localStorage['added'] = '2';", Scripts(b, "storage2.html")[1].Value);
                log = Ui.Traced(() =>
                {
                    b.Web.Navigate("about:blank");
                    Ui.WaitFor(() => Scripts(b, "about:blank").Count == 2);
                    b.Loaded("about:blank");
                });
                // Setting storage on about:blank is expected to fail, and each of its two scripts
                // traces a SecurityError line.
                Assert.Equal(2, log.Split('\n').Count(l => l.Contains("SecurityError")));
            }
        }

        [Fact]
        public void LocalStorage_IsWrittenOnlyOnPagesUnderItsUri()
        {
            using (var server = new Server(c => Server.Send(c, "<title>Served</title>served")))
            using (var b = new Browser($"<localStorage>{Base64(Storage(server.Url + "app/", "k", "v"))}</localStorage><navigate><url>{server.Url}page</url></navigate>", waitFor: "page"))
            {
                Ui.WaitFor(() => Scripts(b, "page").Count == 2);
                b.Web.Navigate(Ui.Page("other.html", "Other"));
                b.Loaded("other.html");
                Ui.Pump(300);
                // other.html lies outside the storage uri, so no script runs there.
                Assert.Empty(Scripts(b, "other.html"));
                // Setting ApplyOnUrl to an exact page address makes storage apply on that page.
                b.Web.LocalStorage.ApplyOnUrl = new Uri(Ui.Page("exact.html", "Exact")).AbsoluteUri;
                b.Web.Navigate(b.Web.LocalStorage.ApplyOnUrl);
                Ui.WaitFor(() => Scripts(b, "exact.html").Count == 2);
            }
        }

        [Fact]
        public void Requests_CarryBasicAuthorizationConfiguredHeadersAndUserAgent()
        {
            using (var server = new Server(c => Server.Send(c, "<title>Headers</title>ok")))
            using (var b = new Browser($"<localStorage>{Base64(Storage(null, "username", "demo", "password", "secret"))}</localStorage>"
                + $"<headers><add><key>X-Client</key><value>EldaBex</value></add></headers><navigate><url>{server.Url}headers</url></navigate>", waitFor: "headers"))
            {
                var request = server.Requests.Last();
                // The username and password storage keys become a Basic header carrying Base64 of
                // "user:password". The configured header and a user agent built from the program
                // and Chromium versions are sent as well.
                Assert.Equal("Basic " + Base64("demo:secret"), request.Headers["Authorization"]);
                Assert.Equal("EldaBex", request.Headers["X-Client"]);
                Assert.Equal($"EldaBex {Globals.GetVersion()}, Chromium {Cef.ChromiumVersion}", request.Headers["User-Agent"]);
            }
        }

        [Fact]
        public void FormFilling_FillsNamedFieldsOnlyOnItsPage()
        {
            string page = new Uri(Ui.Page("form.html", "Form", "<input id=\"name\">")).AbsoluteUri;
            // A field without a value or without a name gives no script. Only the named field with
            // a value is filled, through an id selector.
            using (var b = new Browser($"<navigate><url>{page}</url></navigate><dataForm url=\"{page}\"><field name=\"name\" value=\"Eva\"/><field name=\"empty\"/><field value=\"x\"/></dataForm>", waitFor: "form.html"))
            {
                Ui.WaitFor(() => Scripts(b, "form.html").Any(s => s.Value.StartsWith("document")));
                Assert.Equal(new[] { "document.querySelector('input#name').value='Eva';" },
                    Scripts(b, "form.html").Select(s => s.Value).Where(s => s.StartsWith("document")));
                b.Web.Navigate(Ui.Page("notform.html", "Not form"));
                b.Loaded("notform.html");
                Ui.Pump(200);
                // The page check keeps the fill script off any other page.
                Assert.DoesNotContain(Scripts(b, "notform.html"), s => s.Value.StartsWith("document"));
            }
        }

        [Fact]
        public void Proxy_FromXmlThenSettings_ReachesChromiumsSwitches()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<browser_param><browser><proxy><ip>proxy.host</ip><port>3128</port></proxy></browser></browser_param>");
            // ip and port elements are taken as written. A url is split into scheme plus host,
            // port, user and password.
            var options = Proxy.SetProxy(xml);
            Assert.Equal(("proxy.host", "3128"), (options.IP, options.Port));
            xml.LoadXml("<browser_param><browser><proxy><url>http://u:p@proxy.local:8081</url></proxy></browser></browser_param>");
            options = Proxy.SetProxy(xml);
            Assert.Equal(("http://proxy.local", "8081", "u", "p"), (options.IP, options.Port, options.User, options.Pswd));

            // The process-wide variable is saved here and put back at the end, because
            // FromProxyInformation reads it.
            string system = Environment.GetEnvironmentVariable("http_proxy");
            Environment.SetEnvironmentVariable("http_proxy", "http://system.proxy:3128");
            var settings = new CefSettings();
            // A set http_proxy wins over the options. Without it, the options give scheme, host
            // and port, and with null options the no-proxy-server switch is set.
            Proxy.FromProxyInformation(settings, options);
            Assert.Equal("http://system.proxy:3128", settings.CefCommandLineArgs["proxy-server"]);
            Environment.SetEnvironmentVariable("http_proxy", null);
            settings = new CefSettings();
            Proxy.FromProxyInformation(settings, options);
            Assert.Equal("http://proxy.local:8081", settings.CefCommandLineArgs["proxy-server"]);
            settings = new CefSettings();
            Proxy.FromProxyInformation(settings, null);
            Assert.True(settings.CefCommandLineArgs.ContainsKey("no-proxy-server"));
            Environment.SetEnvironmentVariable("http_proxy", system);
        }
    }
}
