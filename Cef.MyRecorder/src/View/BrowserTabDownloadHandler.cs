using CefSharp;
using Cef.MyRecorder.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Browser navigate control download handler
    /// </summary>
    public class BrowserTabDownloadHandler : IDownloadHandler
    {
        private readonly object syncRoot = new object();

        private ConcurrentDictionary<string, string> _downloadRequestMapper;

        private Dictionary<string, CancellationTokenSource> _downloadRequestCancellation;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserTabDownloadHandler"/> class.
        /// </summary>
        public BrowserTabDownloadHandler()
        {
            _downloadRequestMapper = new ConcurrentDictionary<string, string>();
            _downloadRequestCancellation = new Dictionary<string, CancellationTokenSource>();
        }

        /// <summary>
        /// Occurs when [download requested].
        /// </summary>
        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadRequested;

        /// <summary>
        /// Occurs when [download progressed].
        /// </summary>
        public event EventHandler<BrowserTabDownloadRequestEventArgs> DownloadProgressed;

        /// <summary>
        /// called before a download begins 
        /// </summary>
        /// <param name="chromiumWebBrowser">The chromium web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="downloadItem">The download item.</param>
        /// <param name="callback">The callback.</param>
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (!callback.IsDisposed)
            {
                lock (syncRoot)
                {
                    // Only URLs already registered by OnDownloadUpdated are touched: an empty
                    // stored name takes the suggested name, and a stored name replaces it.
                    if (_downloadRequestMapper.ContainsKey(downloadItem.Url))
                    {
                        if (string.IsNullOrWhiteSpace(_downloadRequestMapper[downloadItem.Url])) _downloadRequestMapper[downloadItem.Url] = downloadItem.SuggestedFileName;
                        else downloadItem.SuggestedFileName = _downloadRequestMapper[downloadItem.Url];
                    }
                }

                using (callback)
                {
                    // Passing false continues without a save-as prompt, so the file goes straight
                    // to the chosen name.
                    callback.Continue(downloadItem.SuggestedFileName, false);
                }
            }
        }

        /// <summary>
        /// Called when download updated
        /// </summary>
        /// <param name="chromiumWebBrowser">The chromium web browser.</param>
        /// <param name="browser">The browser.</param>
        /// <param name="downloadItem">The download item.</param>
        /// <param name="callback">The callback.</param>
        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            if (string.IsNullOrWhiteSpace(downloadItem.SuggestedFileName))
            {
                Uri uri = new Uri(downloadItem.Url);
                downloadItem.SuggestedFileName = Path.GetFileName(uri.LocalPath);
            }
            // Relative names are placed under a temp subfolder, keeping only the file name part;
            // for example "a/b.pdf" becomes TEMP\SeeShell.Browser\b.pdf.
            if (!Path.IsPathRooted(downloadItem.SuggestedFileName)) downloadItem.SuggestedFileName = Path.Combine(Path.GetTempPath(), "SeeShell.Browser\\" + Path.GetFileName(downloadItem.SuggestedFileName));
            BrowserTabDownloadRequestEventArgs args = new BrowserTabDownloadRequestEventArgs()
            {
                Id = downloadItem.Id,
                Url = downloadItem.Url,
                DownloadFilePath = downloadItem.SuggestedFileName,
                DownloadProgress = downloadItem.PercentComplete,
                IsDownloading = true,
            };
            // Zero percent marks a new download; the URL is registered once and the
            // DownloadRequested handler may set IsDownloading to false to cancel it.
            if (downloadItem.PercentComplete == 0)
            {
                if (!_downloadRequestMapper.ContainsKey(downloadItem.Url))
                {
                    _downloadRequestMapper.TryAdd(downloadItem.Url, downloadItem.SuggestedFileName);
                    RaiseDownloadRequested(args);
                    if (!args.IsDownloading) callback.Cancel();
                }
                else if (!string.IsNullOrWhiteSpace(args.DownloadFilePath)) _downloadRequestMapper[downloadItem.Url] = args.DownloadFilePath;
            }
            else if (_downloadRequestMapper.ContainsKey(downloadItem.Url))
            {
                // The stored path wins over the temp path computed above, so subscribers see the
                // name fixed at the start.
                if (!string.IsNullOrWhiteSpace(_downloadRequestMapper[downloadItem.Url])) args.DownloadFilePath = _downloadRequestMapper[downloadItem.Url];
                RaiseDownloadProgressed(args);
                if (downloadItem.PercentComplete == 100)
                {
                    // The finished file goes to CurrentFolderDownload when set, otherwise to
                    // FolderDownload, keeping only its file name.
                    string destPath = Path.Combine(!string.IsNullOrEmpty(Globals.CurrentFolderDownload) ? Globals.CurrentFolderDownload : Globals.FolderDownload, Path.GetFileName(args.DownloadFilePath));
                    if (destPath != args.DownloadFilePath)
                    {
                        // A newer completion for the same URL cancels the pending move, so only
                        // the latest one runs. The map is shared with the moves running on pool
                        // threads, so it is only touched under the lock.
                        var cancellation = new CancellationTokenSource();
                        lock (syncRoot)
                        {
                            if (_downloadRequestCancellation.ContainsKey(downloadItem.Url))
                            {
                                _downloadRequestCancellation[args.Url].Cancel();
                                _downloadRequestCancellation.Remove(args.Url);
                            }
                            _downloadRequestCancellation.Add(downloadItem.Url, cancellation);
                        }
                        // Delay to ensure finishing downloading until renaming file.
                        Task.Delay(500, cancellation.Token).ContinueWith(o =>
                        {
                            // The move runs after the delay even when the token was cancelled,
                            // because ContinueWith is not given the token; a missing source file
                            // ends it quietly.
                            if (!File.Exists(args.DownloadFilePath)) return;
                            try
                            {
                                // An existing file at the destination is overwritten; an I/O
                                // failure is logged, leaves the file where it was downloaded and
                                // the entry in the cancellation map.
                                if (File.Exists(destPath)) File.Delete(destPath);
                                File.Move(args.DownloadFilePath, destPath);
                                lock (syncRoot) _downloadRequestCancellation.Remove(args.Url);
                            }
                            catch (Exception ex)
                            {
                                ServiceLocator.LoggingService.Error(ex);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:DownloadRequested" /> event.
        /// </summary>
        /// <param name="args">The <see cref="BrowserTabDownloadRequestEventArgs"/> instance containing the event data.</param>
        private void RaiseDownloadRequested(BrowserTabDownloadRequestEventArgs args)
        {
            var handler = DownloadRequested;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:DownloadProgressed" /> event.
        /// </summary>
        /// <param name="args">The <see cref="BrowserTabDownloadRequestEventArgs"/> instance containing the event data.</param>
        private void RaiseDownloadProgressed(BrowserTabDownloadRequestEventArgs args)
        {
            var handler = DownloadProgressed;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
