// Stand-in for CefSharp: the handler interfaces, their argument types and the event args that
// EldaBex uses, written from its callers. See Cef.cs and README.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser { }

    public interface IBrowser
    {
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        bool IsLoading { get; }
        IFrame MainFrame { get; }
        void Back();
        void Forward();
        void Reload(bool ignoreCache = false);
        void Print();
        void ShowDevTools();
        Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null);
    }

    public interface IFrame
    {
        string Url { get; }
        bool IsMain { get; }
        IBrowser Browser { get; }
        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1);
    }

    public interface IRequest
    {
        string Url { get; }
        string Method { get; }
        NameValueCollection Headers { get; set; }
    }

    public interface IResponse
    {
        int StatusCode { get; }
        NameValueCollection Headers { get; }
    }

    public interface IRequestCallback { }
    public interface IResourceHandler { }
    public interface IResponseFilter { }

    /// <summary>
    /// The CefSharp interface declares many more request callbacks, such as OnBeforeBrowse; this
    /// stub keeps only GetResourceRequestHandler.
    /// </summary>
    public interface IRequestHandler
    {
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
    }

    public interface IResourceRequestHandler
    {
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface IFocusHandler
    {
        void OnGotFocus(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool OnSetFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFocusSource source);
        void OnTakeFocus(IWebBrowser chromiumWebBrowser, IBrowser browser, bool next);
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback
    {
        void Cancel();
    }

    public interface IDownloadHandler
    {
        bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public long TotalBytes { get; set; }
        public long ReceivedBytes { get; set; }
        public int PercentComplete => TotalBytes > 0 ? (int)(ReceivedBytes * 100 / TotalBytes) : -1;
        public bool IsInProgress { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
    }

    public interface IContextMenuParams
    {
        int XCoord { get; }
        int YCoord { get; }
    }

    public interface IRunContextMenuCallback
    {
        bool IsDisposed { get; }
        void Continue(CefMenuCommand commandId, CefEventFlags eventFlags);
        void Cancel();
    }

    public interface IMenuModel
    {
        int Count { get; }
        bool Clear();
        bool AddItem(CefMenuCommand commandId, string label);
        bool AddSeparator();
        IMenuModel AddSubMenu(CefMenuCommand commandId, string label);
        bool SetEnabled(CefMenuCommand commandId, bool enabled);
        MenuItemType GetTypeAt(int index);
        bool IsCheckedAt(int index);
        IMenuModel GetSubMenuAt(int index);
        string GetLabelAt(int index);
        CefMenuCommand GetCommandIdAt(int index);
        bool IsEnabledAt(int index);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    /// <summary>A menu as Chromium hands it to the handler: items, separators and submenus.</summary>
    public class MenuModel : IMenuModel
    {
        private class Item
        {
            public CefMenuCommand Id; public string Label; public MenuItemType Type; public bool Enabled = true; public MenuModel Sub;
        }
        private readonly List<Item> items = new List<Item>();

        public int Count => items.Count;
        public bool Clear() { items.Clear(); return true; }
        public bool AddItem(CefMenuCommand commandId, string label) { items.Add(new Item { Id = commandId, Label = label, Type = MenuItemType.Command }); return true; }
        public bool AddSeparator() { items.Add(new Item { Id = CefMenuCommand.NotFound, Label = "", Type = MenuItemType.Separator }); return true; }
        public IMenuModel AddSubMenu(CefMenuCommand commandId, string label)
        {
            var item = new Item { Id = commandId, Label = label, Type = MenuItemType.SubMenu, Sub = new MenuModel() };
            items.Add(item);
            return item.Sub;
        }
        public bool SetEnabled(CefMenuCommand commandId, bool enabled)
        {
            var item = items.Find(i => i.Id == commandId);
            if (item != null) item.Enabled = enabled;
            return item != null;
        }
        /// <summary>
        /// A bad index throws ArgumentOutOfRangeException from the list in this stub, while CEF
        /// checks the index and answers with an empty or default value.
        /// </summary>
        public MenuItemType GetTypeAt(int index) => items[index].Type;
        /// <summary>
        /// Always false in this stub, which keeps no checked state; CEF reports each item's real
        /// check mark.
        /// </summary>
        public bool IsCheckedAt(int index) => false;
        public IMenuModel GetSubMenuAt(int index) => items[index].Sub;
        public string GetLabelAt(int index) => items[index].Label;
        public CefMenuCommand GetCommandIdAt(int index) => items[index].Id;
        public bool IsEnabledAt(int index) => items[index].Enabled;
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address) { Address = address; }
        public string Address { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title) { Title = title; }
        public string Title { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool canGoBack, bool canGoForward, bool isLoading)
        {
            CanGoBack = canGoBack; CanGoForward = canGoForward; IsLoading = isLoading;
        }
        public bool CanGoBack { get; }
        public bool CanGoForward { get; }
        public bool IsLoading { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IFrame frame, string url) { Frame = frame; Url = url; }
        public IFrame Frame { get; }
        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame, string url, int httpStatusCode) { Frame = frame; Url = url; HttpStatusCode = httpStatusCode; }
        public IFrame Frame { get; }
        public string Url { get; }
        public int HttpStatusCode { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(IFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            Frame = frame; ErrorCode = errorCode; ErrorText = errorText; FailedUrl = failedUrl;
        }
        public IFrame Frame { get; }
        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
        public string FailedUrl { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message, string source, int line) { Message = message; Source = source; Line = line; }
        public string Message { get; }
        public string Source { get; }
        public int Line { get; }
    }
}

namespace CefSharp.Handler
{
    /// <summary>Base request handler: the browser asks it for a resource handler per request.</summary>
    public class RequestHandler : IRequestHandler
    {
        protected virtual IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling) => null;

        IResourceRequestHandler IRequestHandler.GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
            => GetResourceRequestHandler(chromiumWebBrowser, browser, frame, request, isNavigation, isDownload, requestInitiator, ref disableDefaultHandling);
    }

    public class ResourceRequestHandler : IResourceRequestHandler
    {
        protected virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
            => CefReturnValue.Continue;

        CefReturnValue IResourceRequestHandler.OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
            => OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
    }
}
