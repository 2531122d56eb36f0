/*
 * Adds headers to Chromium resource requests. The request handler holds the configuration XML, and
 * each call builds a resource handler from it. Stored Base64 XML may yield a Basic Authorization
 * header, and browser/headers/add entries supply further headers. All of these are written onto
 * the request just before it loads, along with a fixed User-Agent.
 */
using valvivex.logger;
using CefSharp;
using CefSharp.Handler;
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;

namespace EldaBex
{
    [ComVisible(false)]
    class ValvivexRequestHandler : RequestHandler
    {
        private Tools.Xml inner { get; set; }

        public ValvivexRequestHandler(Tools.Xml xmlParam)
        {
            Logger.Method();
            inner = xmlParam;
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator,
            ref bool disableDefaultHandling)
        {
            // A new handler, and so a fresh parse of the configuration, is made on every call.
            // Nothing is cached between requests.
            return new ValvivexResourceRequestHandler(inner);
        }
    }

    [ComVisible(false)]
    class ValvivexResourceRequestHandler : ResourceRequestHandler
    {
        private class Credentional
        {
            public string username = null;
            public string password = null;

            public bool IsCredentionals
            {
                get
                {
                    // Both parts must be non-empty, so a user name with no password adds no
                    // header.
                    return username.IsNotNullOrEmpty() && password.IsNotNullOrEmpty();
                }
            }

            public string Credentionals
            {
                get
                {
                    // Example: user "a" and password "b" give "a:b", which is "YTpi" in Base64, so
                    // the value is "Basic YTpi".
                    return "Basic " + $"{username}:{password}".ToBase64();
                }
            }
        };

        private readonly System.Collections.Generic.Dictionary<string, string> _headers = new System.Collections.Generic.Dictionary<string, string>();
        private Credentional credentional = new Credentional();

        public ValvivexResourceRequestHandler(Tools.Xml inner)
        {
            string value = inner.SelectSingleValue("browser/localStorage");

            // The configured headers are read in the finally block below, which sits inside this
            // check. So with no stored value, no headers are added at all.
            if (value.IsNotNullOrEmpty())
            {
                try
                {
                    value = Base64Helper.FromBase64(value);
                    Tools.Xml xml = new Tools.Xml(value);
                    foreach (XmlElement item in xml.SelectNodes("*/localStorage/add"))
                    {
                        // Keys are compared lower-cased, so "User", "USERNAME" and "user" all
                        // match. When several entries match, the last one's value is kept.
                        if (item.SelectSingleNode("key")?.InnerText.ToLower() == "user" || item.SelectSingleNode("key")?.InnerText.ToLower() == "username")
                        {
                            credentional.username = item.SelectSingleNode("value")?.InnerText;
                        }

                        if (item.SelectSingleNode("key")?.InnerText.ToLower() == "password")
                        {
                            credentional.password = item.SelectSingleNode("value")?.InnerText;
                        }
                    }

                    if (credentional.IsCredentionals)
                    {
                        this._headers.Add("Authorization", credentional.Credentionals);
                    }
                }
                catch (Exception ex)
                {
                    // Storage that is not Base64 or not XML gives no Authorization header, and the
                    // handler is still built.
                    Logger.Exception(ex);
                }
                finally
                {
                    try
                    {
                        // Runs whether or not decoding succeeded, so configured headers still
                        // apply when the stored block is bad.
                        foreach (XmlElement item in inner.DocumentElement.SelectNodes("browser/headers/add"))
                        {
                            string key = item.SelectSingleNode("key")?.InnerText;
                            // Authorization from storage wins over a configured header of the same
                            // key; a duplicate configured key keeps its first value, and an entry
                            // without a key is skipped.
                            if (key != null && !this._headers.ContainsKey(key))
                            {
                                // A missing value element stores null for that key.
                                this._headers.Add(key, item.SelectSingleNode("value")?.InnerText);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            NameValueCollection headers = request.Headers;
            foreach (var header in this._headers)
            {
                // Indexer assignment replaces a request header of the same name, so configured
                // values win over headers already on the request.
                headers[header.Key] = header.Value;
            }
            
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Set after the loop, so this overrides any User-Agent given in configuration. The
            // version is the executing assembly's four-part version string.
            headers["User-Agent"] = $"EldaBex {version}, Chromium {ValvivexWebBrowserControl.ChromiumProductVersion}";

            // Assigned back because CefSharp's IRequest.Headers getter hands out a copy; edits to
            // that copy alone do not reach the request.
            request.Headers = headers;

            // Continue lets the load go on at once, so the callback is not used.
            return CefReturnValue.Continue;
        }
    }
}
