// Stand-in for CefSharp (Chromium for .NET), which no registry here serves and whose Chromium
// cannot run here. It holds only the types and members that EldaBex calls, written from those
// callers; ChromiumWebBrowser.cs loads pages itself and draws their text. See README.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CefSharp
{
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable }
    public enum CefState { Default, Enabled, Disabled }
    public enum CefReturnValue { Cancel, Continue, ContinueAsync }
    public enum CefFocusSource { FocusSourceNavigation, FocusSourceSystem }
    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }
    public enum MenuItemType { None, Command, Check, Radio, Separator, SubMenu }
    public enum CefErrorCode { None = 0, Failed = -2, Aborted = -3, FileNotFound = -6, ConnectionRefused = -102, ConnectionFailed = -104, HttpError = -400 }

    [Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8, AltGrDown = 4096 }

    public enum CefMenuCommand
    {
        NotFound = -1, Back = 100, Forward = 101, Reload = 102, StopLoad = 104,
        Print = 131, ViewSource = 132, Copy = 111, SelectAll = 117
    }

    /// <summary>Command-line switches handed to Chromium; a switch without value maps to "".</summary>
    public class CommandLineArgDictionary : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> args = new Dictionary<string, string>();
        public int Count => args.Count;
        public void Add(string name) => args[name] = "";
        public void Add(string name, string value) => args[name] = value;
        public bool ContainsKey(string name) => args.ContainsKey(name);
        public string this[string name] => args.TryGetValue(name, out var v) ? v : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => args.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CefSettings : IDisposable
    {
        public string CachePath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public uint BackgroundColor { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
        public void Dispose() { }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
        public static bool SubprocessExitIfParentProcessClosed { get; set; }
        public static bool ShutdownOnExit { get; set; }
    }

    public static class Cef
    {
        /// <summary>The version this stand-in reports where Chromium reports its own.</summary>
        public const string ChromiumVersion = "0.0.0.0-stand-in";
        public static bool IsInitialized { get; private set; }
        /// <summary>The switches given to Initialize; the browser honours the proxy ones.</summary>
        public static CommandLineArgDictionary CommandLineArgs { get; private set; } = new CommandLineArgDictionary();

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized) return false;
            CommandLineArgs = settings.CefCommandLineArgs;
            return IsInitialized = true;
        }
    }

    public class BrowserSettings
    {
        public CefState ImageLoading { get; set; }
        public CefState Javascript { get; set; }
        public CefState JavascriptAccessClipboard { get; set; }
        public CefState JavascriptCloseWindows { get; set; }
        public CefState JavascriptDomPaste { get; set; }
        public CefState LocalStorage { get; set; }
        public CefState RemoteFonts { get; set; }
        public CefState WebGl { get; set; }
    }

    public class PdfPrintSettings
    {
        public string HeaderTemplate { get; set; }
        public string FooterTemplate { get; set; }
        public bool DisplayHeaderFooter { get; set; }
        public bool Landscape { get; set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }
}
