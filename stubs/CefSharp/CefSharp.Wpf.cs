// Stand-in for CefSharp.Wpf's browser control (the engine renders nothing here): a plain WPF
// ContentControl whose Content is an empty Image. It keeps the address it is given and the
// handlers set on it; scripts are answered as not run.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class PaintEventArgs : EventArgs
    {
        public IntPtr Buffer { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The engine's start settings: Cef.Initialize takes them and does nothing with them.
    /// </summary>
    public class CefSettings
    {
        public string UserAgent { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public interface IWpfWebBrowser : IWebBrowser
    {
        event EventHandler<PaintEventArgs> Paint;
    }

    public class ChromiumWebBrowser : ContentControl, IWpfWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(string.Empty));

        private readonly Host _host = new Host();

        public ChromiumWebBrowser()
        {
            Content = new Image();
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public bool IsDisposed { get; private set; }
        public bool IsLoading { get { return false; } }
        public bool CanExecuteJavascriptInMainFrame { get { return false; } }

        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }

        public event EventHandler<PaintEventArgs> Paint;

        public IBrowser GetBrowser()
        {
            return _host;
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No browser engine: the script was not run." });
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// The browser, its host and request context: input sent to it reaches no page, and
        /// preferences are taken and kept nowhere.
        /// </summary>
        private sealed class Host : IBrowser, IBrowserHost, IRequestContext
        {
            public IBrowserHost GetHost() { return this; }
            public IRequestContext RequestContext { get { return this; } }
            public bool SetPreference(string name, object value, out string error) { error = null; return true; }
            public void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers) { }
            public void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers) { }
            public void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers) { }
            public void SendKeyEvent(int message, int wParam, int lParam) { }
            public void SendKeyEvent(KeyEvent keyEvent) { }
        }
    }
}
