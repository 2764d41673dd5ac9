/*
 * Wraps a DownloadCommand for display: it exposes the URL, target file and store mode, fills in a
 * missing file name when built, and opens the folder that holds the file.
 */
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cef.MyRecorder.ViewModel {
    public class DownloadCommandViewModel : RecordCommandViewModel<DownloadCommand> {
        /// <summary>
        /// Fills in a missing file name from the URL: the last segment of an absolute URL's path,
        /// without its query, else the text after the last "/" of the Url.
        /// </summary>
        public DownloadCommandViewModel(DownloadCommand command)
            : base(command) {
            this.OpenDirectoryCommand = new RelayCommand(this.OpenDirectoryInExplorer);
            if (this.Command != null && string.IsNullOrWhiteSpace(this.Command.File)) {
                // An absolute URL whose path is /files/report.pdf with a query ?v=2 gives
                // report.pdf, because LocalPath excludes the query. A non-URL text such as
                // a/b/c.zip gives c.zip, and a null Url gives an empty name. The result is written
                // into the wrapped command itself.
                this.Command.File = Uri.TryCreate(this.Command.Url, UriKind.Absolute, out Uri uri) ? Path.GetFileName(uri.LocalPath) : (this.Command.Url ?? string.Empty).Split('/').Last();
            }

            this.WaitSince = new TimeSpan();
        }

        /// <summary>
        /// A rooted file opens its own folder, a relative one opens the folder of the running
        /// assembly, and a blank name does nothing.
        /// </summary>
        public void OpenDirectoryInExplorer() {
            if (string.IsNullOrWhiteSpace(this.File)) return;

            if (Path.IsPathRooted(this.File)) {
                Process.Start(Path.GetDirectoryName(this.File));
            } else {
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }

        public string Url { get { return this.Command != null ? this.Command.Url : string.Empty; } }

        public string File { get { return this.Command != null ? this.Command.File : string.Empty; } }

        public DownloadCommandStoreFileMode StoreFile { get { return this.Command != null ? this.Command.StoreFile : DownloadCommandStoreFileMode.Yes; } }

        public RelayCommand OpenDirectoryCommand {
            get;
            private set;
        }
    }
}
