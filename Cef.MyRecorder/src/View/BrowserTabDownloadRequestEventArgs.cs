using System;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Just a network response download request event args
    /// </summary>
    public class BrowserTabDownloadRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the download file path.
        /// </summary>
        /// <value>
        /// The download file path.
        /// </value>
        public string DownloadFilePath { get; set; }

        /// <summary>
        /// Gets or sets the download progress.
        /// </summary>
        /// <value>
        /// The download progress.
        /// </value>
        public int DownloadProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is downloading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is downloading; otherwise, <c>false</c>.
        /// </value>
        public bool IsDownloading { get; set; }
    }
}
