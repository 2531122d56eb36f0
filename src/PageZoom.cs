/*
 * Reads a ChromiumWebBrowser's zoom level asynchronously and reports it, offset by a
 * caller-supplied step, through the OnCurrentLevelChange event. A failed read is logged, not
 * thrown.
 */
using valvivex.logger;
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace EldaBex
{
    [ComVisible(false)]
    public class PageZoom
    {
        public event EventHandler<DoubleEvents> OnCurrentLevelChange;
        public double GetCurrentLevel(ChromiumWebBrowser browser, double step)
        {
            double currentLevel = 0;
            try
            {
                // The continuation runs on the thread that completes the read, so handlers of
                // OnCurrentLevelChange may run off the UI thread.
                browser.GetZoomLevelAsync()
                .ContinueWith(previous =>
                {
                    if (previous.Status == TaskStatus.RanToCompletion)
                    {
                        currentLevel = previous.Result;
                        // Example: a level of 1 with a step of 0.5 raises the event with 1.5. The
                        // browser's zoom itself is not changed here.
                        OnCurrentLevelChange?.Invoke(this, new DoubleEvents(currentLevel + step));
                    }
                    else
                    {
                        // Logged here: the catch below never sees what the continuation throws.
                        Logger.Exception(new InvalidOperationException("Unexpected failure of GetZoomLevelAsync", previous.Exception));
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, false);
            }

            // Holds the read level only if the continuation has already run; otherwise this
            // returns 0.
            return currentLevel;
        }
    }
}
