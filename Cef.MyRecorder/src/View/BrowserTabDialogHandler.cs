using CefSharp;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Browser navigate control dialog handler
    /// </summary>
    public class BrowserTabDialogHandler : IDialogHandler
    {
        /// <summary>
        /// Occurs when [requesting upload].
        /// </summary>
        public event EventHandler<BrowserTabUploadRequestEventArgs> RequestingUpload;
        /// <summary>
        /// Occurs when [upload requested].
        /// </summary>
        public event EventHandler<BrowserTabUploadRequestEventArgs> UploadRequested;

        /// <summary>
        /// Raises the <see cref="E:RequestingUpload" /> event.
        /// </summary>
        /// <param name="args">The <see cref="BrowserTabUploadRequestEventArgs"/> instance containing the event data.</param>
        protected void RaiseRequestingUpload(BrowserTabUploadRequestEventArgs args)
        {
            var handler = RequestingUpload;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:UploadRequested" /> event.
        /// </summary>
        /// <param name="args">The <see cref="BrowserTabUploadRequestEventArgs"/> instance containing the event data.</param>
        protected void RaiseUploadRequested(BrowserTabUploadRequestEventArgs args)
        {
            var handler = UploadRequested;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// A subscriber to RequestingUpload can supply a preset path and skip the picker. Returning
        /// true tells CEF this handler owns the dialog, so the callback is continued or cancelled
        /// here.
        /// </summary>
        public bool OnFileDialog(CefSharp.IWebBrowser chromiumWebBrowser, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback)
        {
            BrowserTabUploadRequestEventArgs args = new BrowserTabUploadRequestEventArgs();
            RaiseRequestingUpload(args);
            // A blank or whitespace path counts as no preset and falls through to the file picker.
            if (!string.IsNullOrWhiteSpace(args.UploadFilePath))
            {
                callback.Continue(selectedAcceptFilter, new List<string>() { args.UploadFilePath });
            }
            else
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "All files (*.*)|*.*";
                // ShowDialog returns a nullable bool, so cancel and close both fail this test and
                // cancel the callback.
                if (dialog.ShowDialog() == true)
                {
                    callback.Continue(selectedAcceptFilter, new List<string> { dialog.FileName });
                    // UploadRequested is raised only for a file picked by the user, never for a
                    // preset path.
                    RaiseUploadRequested(new BrowserTabUploadRequestEventArgs() { UploadFilePath = dialog.FileName });
                }
                else
                {
                    callback.Cancel();
                }
            }
            return true;
        }
    }
}
