/*
 * Implements CefSharp's IFocusHandler so that the browser gaining focus raises the EventHandler
 * passed to the constructor. The event has this handler as sender and empty event data. The other
 * two callbacks change nothing.
 */
using CefSharp;
using System;
using System.Runtime.InteropServices;

namespace EldaBex
{
    [Guid("38248A83-8818-4A06-A1DB-F2DCD003A2AC")]
    [ComVisible(false)]
    class ValvivexFocusHandler : IFocusHandler
    {
        public EventHandler OnEnter { get; }

        public ValvivexFocusHandler(EventHandler eventEnter)
        {
            valvivex.logger.Logger.Method();
            OnEnter = eventEnter;
        }

        public void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            // A null handler given to the constructor makes this a no-op.
            this.OnEnter?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returning false lets Chromium take the focus; true would cancel it.
        /// </summary>
        public bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source)
        {
            return false;
        }

        public void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next)
        {

        }
    }
}
