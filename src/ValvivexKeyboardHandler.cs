using System;
using System.Windows.Forms;
using CefSharp;
using System.Runtime.InteropServices;
using valvivex.logger;
using System.ComponentModel;

namespace EldaBex
{
    /// <summary>
    ///    Obsluhuje klávesové události prohlížeče a předává je oknu, ve kterém je prohlížeč umístěn.<br/>
    ///    Je zajištěna obsluha klávesových zkratek a událostí KeyDown a KeyUp.
    /// </summary>
    [ComVisible(false)]
    [Guid("039C2954-1765-426A-A97B-446E0E507C32")]
    [Description("Handler pro obsloužení stisku kláves v browseru.")]
    internal class ValvivexKeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// Either handler may be null, and OnKeyEvent skips a missing one.
        /// </summary>
        private KeyEventHandler KeyDown;
        private KeyEventHandler KeyUp;

        /// <summary>
        ///    Konstruktor nastavující obsluhy událostí.
        /// </summary>
        /// <param name="KeyDown">
        ///    Obsluha volaná při stisku klávesy, může být null.
        /// </param>
        /// <param name="KeyUp">
        ///    Obsluha volaná při uvolnění klávesy, může být null.
        /// </param>
        public ValvivexKeyboardHandler(KeyEventHandler KeyDown = null, KeyEventHandler KeyUp = null)
        {
            Logger.Method();
            this.KeyDown = KeyDown;
            this.KeyUp = KeyUp;
        }

        /// <summary>
        ///    Předá klávesovou zprávu oknu prohlížeče ještě před jejím zpracováním v prohlížeči.<br/>
        ///    Vrací, zda byla zpráva zpracována; <paramref name="isKeyboardShortcut"/> se nastaví, pokud ji okno potřebuje jako zkratku.
        /// </summary>
        /// <param name="chromiumWebBrowser">
        ///    Instance chromium browseru.
        /// </param>
        /// <param name="browser">
        ///    Instance prohlížeče.
        /// </param>
        /// <param name="type">
        ///    Typ klávesové události.
        /// </param>
        /// <param name="windowsKeyCode">
        ///    Kód klávesy ve Windows.
        /// </param>
        /// <param name="nativeKeyCode">
        ///    Nativní kód klávesy.
        /// </param>
        /// <param name="modifiers">
        ///    Stisknuté modifikátory.
        /// </param>
        /// <param name="isSystemKey">
        ///    Zda jde o systémovou klávesu.
        /// </param>
        /// <param name="isKeyboardShortcut">
        ///    Zda se jedná o klávesovou zkratku.
        /// </param>
        /// <returns>
        ///    Zda byla zpráva zpracována.
        /// </returns>
        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            // Tab, Shift+Tab and the arrow keys are left to the page so focus and caret movement
            // keep working inside the browser.
            if ((windowsKeyCode == (int)Keys.Tab) // s podporou Shift
                || (windowsKeyCode == (int)Keys.Left)
                || (windowsKeyCode == (int)Keys.Up)
                || (windowsKeyCode == (int)Keys.Down)
                || (windowsKeyCode == (int)Keys.Right))
            {
                return false; // Tyto klávesy zpracuje přímo prohlížeč
            }
            bool isHandled = false;

            var winForm = chromiumWebBrowser as Control;
            // Only RawKeyDown, KeyUp and Char are mapped to window messages, and any other type
            // keeps 0.
            int msgType = 0;
            switch (type)
            {
                case KeyType.RawKeyDown:
                    msgType = isSystemKey ? (int)Win.Messages.WM_SYSKEYDOWN : (int)Win.Messages.WM_KEYDOWN;
                    break;
                case KeyType.KeyUp:
                    msgType = isSystemKey ? (int)Win.Messages.WM_SYSKEYUP : (int)Win.Messages.WM_KEYUP;
                    break;
                case KeyType.Char:
                    msgType = isSystemKey ? (int)Win.Messages.WM_SYSCHAR : (int)Win.Messages.WM_CHAR;
                    break;
            }

            PreProcessControlState message = PreProcessControlState.MessageNotNeeded;

            try
            {
                // The message is built and pre-processed on the UI thread through Invoke. Key
                // events arrive on a browser thread, while the control handle and
                // PreProcessControlMessage belong to the thread that owns the control.
                System.Delegate processMessage = (Action)(() =>
                {
                    var m = new Message();
                    m.HWnd = winForm.Handle;
                    m.Msg = msgType;
                    m.WParam = new IntPtr(windowsKeyCode);
                    m.LParam = new IntPtr(nativeKeyCode);

                    // Application-wide message filters run first, and if one consumes the message
                    // the control is not asked.
                    bool preFiltered = Application.FilterMessage(ref m);
                    message = preFiltered ? PreProcessControlState.MessageProcessed : winForm.PreProcessControlMessage(ref m);
                });

                winForm.Invoke(processMessage);
            }
            finally
            {
                // This runs even when Invoke throws. In that case message is still
                // MessageNotNeeded and the exception propagates.
                if (message == PreProcessControlState.MessageNeeded)
                {
                    // The host wants this key as a shortcut, so it is flagged and the method still
                    // returns false.
                    isKeyboardShortcut = true;
                }
                else if (message == PreProcessControlState.MessageProcessed)
                {
                    // Returning true stops the browser from handling the key itself.
                    isHandled = true;
                }
            }
            return isHandled;
        }

        /// <summary>
        ///    Vyvolá obsluhy KeyDown a KeyUp podle typu klávesové události. Událost se vždy předá dál prohlížeči.
        /// </summary>
        /// <param name="chromiumWebBrowser">
        ///    Instance chromium browseru.
        /// </param>
        /// <param name="browser">
        ///    Instance prohlížeče.
        /// </param>
        /// <param name="type">
        ///    Typ klávesové události.
        /// </param>
        /// <param name="windowsKeyCode">
        ///    Kód klávesy ve Windows.
        /// </param>
        /// <param name="nativeKeyCode">
        ///    Nativní kód klávesy.
        /// </param>
        /// <param name="modifiers">
        ///    Stisknuté modifikátory.
        /// </param>
        /// <param name="isSystemKey">
        ///    Zda jde o systémovou klávesu.
        /// </param>
        /// <returns>
        ///    Vždy false.
        /// </returns>
        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            Keys key = Keys.None;
            // Codes up to 12 leave the key as None, so only modifier flags are reported. Any
            // other number is taken as it is, including values with no Keys name.
            if (windowsKeyCode > 12) key = (Keys)windowsKeyCode;
            if ((modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown) key = key | Keys.Control;
            if ((modifiers & CefEventFlags.ShiftDown) == CefEventFlags.ShiftDown) key = key | Keys.Shift;
            if ((modifiers & CefEventFlags.AltDown) == CefEventFlags.AltDown) key = key | Keys.Alt;
            // AltGr is reported as Alt as well.
            if ((modifiers & CefEventFlags.AltGrDown) == CefEventFlags.AltGrDown) key = key | Keys.Alt;
            switch (type)
            {
                case KeyType.RawKeyDown:
                case KeyType.KeyDown:
                    KeyDown?.Invoke(this, new KeyEventArgs(key));
                    break;
                case KeyType.KeyUp:
                    KeyUp?.Invoke(this, new KeyEventArgs(key));
                    break;
                // Character events raise neither handler.
                case KeyType.Char:
                    break;
            }
            // This is always false, so the browser still handles every key after the handlers run.
            return false;
        }
    }
}
