/*
 * Extension helpers for Chromium zoom. One sets a zoom level clamped to the range -10..10 and
 * reports success as a bool. The other turns a level into a rounded percentage.
 */
using valvivex.logger;
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Runtime.InteropServices;

namespace EldaBex
{
    /// <summary>
    /// Impl. pro IWebBrowser
    /// </summary>
    /// 
    [ComVisible(false)]
    public static class PageZoomHelper
    {
        /// <summary>
        /// SetCurrentLevel
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SetCurrentLevel(this ChromiumWebBrowser browser, double value)
        {
            try
            {
                if (value < -10) { value = -10; }
                if (value > 10) { value = 10; }

                browser.SetZoomLevel(value);
            }
            catch
            {
                // Any exception from SetZoomLevel is swallowed and shows up only as false.
                return false;
            }

            return true;
        }

        public static int GetCurrentProc(double value)
        {
            double rs;
            if (value < -10) { rs = -10; }
            else if (value > 10) { rs = 10; }
            else
            {
                // Each level step scales by 1.2. Level 0 gives 100, 1 gives 120 and 2 gives 144.
                // Level -1 gives 100/1.2 = 83.33, which rounds to 83.
                rs = Math.Round(Math.Pow(1.2, value) * 100);
            }

            return (int)rs;
        }
    }
}
