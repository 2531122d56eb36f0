/*
 * A CefSharp RequestHandler subclass that keeps the proxy server string passed to its constructor.
 * Its three methods return fixed answers: no response filter, no resource handler, and false for
 * browsing.
 */
using valvivex.logger;
using CefSharp;
using CefSharp.Handler;
using System.Runtime.InteropServices;

namespace EldaBex
{
    [ComVisible(false)]
    public class ProxyRequestHandler : RequestHandler
    {
        private readonly string proxyServer;

        public ProxyRequestHandler(string proxyServer)
        {
            // The string is stored as given; null or empty values are not checked.
            this.proxyServer = proxyServer;
        }

        protected IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            bool contentTypeIsHtml = response.Headers["Content-Type"] == "text/html";
            return null;
        }

        protected IResourceHandler GetResourceHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
        {
            return null;
        }

        protected bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            return false;
        }
    }
}
