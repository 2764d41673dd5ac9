using Cef.MyRecorder.View;
using CefSharp.Wpf;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// The browser of the main window with its handlers for keys, file uploads, downloads and page
    /// dialogs; the main view model listens to the handlers' events.
    /// </summary>
    public class BrowserTabViewModel : ViewModelBase
    {
        public BrowserTabViewModel()
        {
            KeyboardHandler = new BrowserTabKeyboardHandler();
            DialogHandler = new BrowserTabDialogHandler();
            DownloadHandler = new BrowserTabDownloadHandler();
            Browser = new ChromiumWebBrowser
            {
                KeyboardHandler = KeyboardHandler,
                DialogHandler = DialogHandler,
                DownloadHandler = DownloadHandler,
                JsDialogHandler = new JsHandler(),
            };
        }

        public ChromiumWebBrowser Browser { get; private set; }

        public BrowserTabKeyboardHandler KeyboardHandler { get; private set; }

        public BrowserTabDialogHandler DialogHandler { get; private set; }

        public BrowserTabDownloadHandler DownloadHandler { get; private set; }

        public string Address
        {
            get { return Browser.Address; }
            set
            {
                Browser.Address = value;
                RaisePropertyChanged("Address");
            }
        }
    }
}
