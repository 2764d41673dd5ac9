using System;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// A file upload asked for by the page: a RequestingUpload subscriber may set the file to
    /// send; UploadRequested tells which file the user picked.
    /// </summary>
    public class BrowserTabUploadRequestEventArgs : EventArgs
    {
        public string UploadFilePath { get; set; }
    }
}
