// Stand-in for the CefSharp browser engine (a renderer, which is not rebuilt here): only the
// types and members this project calls. It loads no page, runs no script and draws nothing;
// it lets the project's own code build and run its own logic.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum MouseButtonType { Left, Middle, Right }

    [Flags]
    public enum CefEventFlags { None = 0, CapsLockOn = 1, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }

    public enum KeyEventType { RawKeyDown, KeyDown, KeyUp, Char }

    /// <summary>
    /// Has only three of CefSharp's KeyEvent members; the real struct also carries a native key
    /// code and the typed character.
    /// </summary>
    public struct KeyEvent
    {
        public KeyEventType Type { get; set; }
        public int WindowsKeyCode { get; set; }
        public CefEventFlags Modifiers { get; set; }
    }

    public enum CefJsDialogType { Alert, Confirm, Prompt }

    public enum CefFileDialogMode { Open, OpenMultiple, OpenFolder, Save }

    [Flags]
    public enum CefFileDialogFlags { None = 0 }

    /// <summary>
    /// The answer to a script: with no engine, Success is false and Message says why.
    /// </summary>
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The engine's start and global services: settings are taken and kept nowhere, cookies are
    /// none to delete, and its UI thread is the thread pool.
    /// </summary>
    public static class Cef
    {
        public static TaskFactory UIThreadTaskFactory { get; } = new TaskFactory();

        /// <summary>
        /// Starts nothing and returns true for any settings. CefSharp's Initialize starts the
        /// engine and returns false when that fails.
        /// </summary>
        public static bool Initialize(CefSharp.Wpf.CefSettings settings) { return true; }

        public static ICookieManager GetGlobalCookieManager() { return new CookieManager(); }

        private sealed class CookieManager : ICookieManager
        {
            /// <summary>
            /// Deletes nothing and returns true for any url and name. CefSharp's DeleteCookies
            /// returns false when given a non-empty invalid url.
            /// </summary>
            public bool DeleteCookies(string url, string name) { return true; }
        }
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url, string name);
    }

    public interface IRequestContext
    {
        bool SetPreference(string name, object value, out string error);
    }

    public interface IBrowserHost
    {
        IRequestContext RequestContext { get; }
        void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers);
        void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers);
        void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers);
        void SendKeyEvent(int message, int wParam, int lParam);
        void SendKeyEvent(KeyEvent keyEvent);
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
    }

    public interface IWebBrowser
    {
        string Address { get; }
        bool IsLoading { get; }
        bool CanExecuteJavascriptInMainFrame { get; }
        IBrowser GetBrowser();
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface IFileDialogCallback
    {
        void Continue(int selectedAcceptFilter, List<string> filePaths);
        void Cancel();
    }

    public interface IDialogHandler
    {
        bool OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback);
    }

    public class DownloadItem
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public int PercentComplete { get; set; }
    }

    public interface IBeforeDownloadCallback : System.IDisposable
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
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }

    public interface IJsDialogCallback
    {
        bool IsDisposed { get; }
        void Continue(bool success);
        void Continue(bool success, string userInput);
    }

    public interface IJsDialogHandler
    {
        bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage);
        bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback);
        void OnResetDialogState(IWebBrowser browserControl, IBrowser browser);
        void OnDialogClosed(IWebBrowser browserControl, IBrowser browser);
    }
}
