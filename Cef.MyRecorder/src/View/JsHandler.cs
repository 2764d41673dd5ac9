/*
 * Answers CefSharp JavaScript dialogs without showing any browser UI. Confirms are answered yes,
 * and alerts and prompts are continued, a prompt with its default text. A line describing the
 * dialog is pushed to the main window's view model on the WPF dispatcher. The other callbacks
 * either do nothing or return false so that CEF's own handling applies.
 */
namespace Cef.MyRecorder.View
{
    using CefSharp;

    public class JsHandler : IJsDialogHandler
    {
        public void OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback)
        {
            // Returning false leaves before-unload dialogs to CEF's default handling.
            return false;
        }

        public bool OnJSDialog(IWebBrowser browser, string url, string message)
        {
            return false;
        }

        public bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText,
            string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            // This handler never asks CEF to suppress the message.
            suppressMessage = false;
            string echoText = "(unknown dialog type)";
            // reply is always true here, so the "[NO]" text is kept only when the callback is null
            // or already disposed.
            bool reply = true;
            if (dialogType == CefJsDialogType.Prompt) echoText = "PROMPT: " + messageText + ": " + defaultPromptText;
            if (dialogType == CefJsDialogType.Alert) echoText = "ALERT: " + messageText;
            if (dialogType == CefJsDialogType.Confirm)
            {
                echoText = "JSCONFIRM: [NO] " + messageText;
                if (reply)
                {
                    if (callback != null && !callback.IsDisposed)
                    {
                        echoText = "JSCONFIRM: [YES]" + messageText;
                        callback.Continue(true);
                    }
                }
            }
            // Alerts and prompts are accepted too, a prompt with its default text, so the page's
            // script goes on.
            else if (callback != null && !callback.IsDisposed) callback.Continue(true, defaultPromptText);


            // Invoke runs the update on the WPF dispatcher thread and blocks until it finishes,
            // since the main window and its view model belong to that thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {

                var mainWindow = System.Windows.Application.Current.MainWindow as SingleInstanceRecordWindow;
                var viewModel = mainWindow.DataContext as ViewModel.SingleInstanceRecordViewModel;
                viewModel.ComBridgeInformationText = echoText;
            });
            // Returning true tells CEF the dialog has been handled, so it opens no dialog of its
            // own.
            return true;
        }
        
        public void OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
