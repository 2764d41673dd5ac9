using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Cef.MyRecorder.Service;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// The saved macros (.see and .json files) in the save folder, kept up to date while files
    /// come and go there. Hidden files (the JSON copies left while a .see file is open) are not
    /// listed.
    /// </summary>
    public sealed class RecordWatcherViewModel : ViewModelBase, IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public RecordWatcherViewModel()
        {
            AvailableRecords = new ObservableCollection<RecordViewModel>();
            var dir = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            Refresh();
            if (!Directory.Exists(dir)) return;
            _watcher = new FileSystemWatcher(dir) { NotifyFilter = NotifyFilters.FileName };
            FileSystemEventHandler changed = (s, a) => { if (_context != null) _context.Post(o => Refresh(), null); else Refresh(); };
            _watcher.Created += changed;
            _watcher.Deleted += changed;
            _watcher.Renamed += (s, a) => changed(s, a);
            _watcher.EnableRaisingEvents = true;
        }

        public void Refresh()
        {
            var dir = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            var files = Directory.Exists(dir)
                ? Directory.GetFiles(dir).Where(f => (f.EndsWith(".see") || f.EndsWith(".json")) && (File.GetAttributes(f) & FileAttributes.Hidden) == 0).OrderBy(f => f).ToList()
                : new System.Collections.Generic.List<string>();
            // Entries are kept for files still there (a rename box keeps its item), others go.
            foreach (var gone in AvailableRecords.Where(r => !files.Contains(r.RecordFilePath)).ToList()) AvailableRecords.Remove(gone);
            foreach (var file in files.Where(f => !AvailableRecords.Any(r => r.RecordFilePath == f))) AvailableRecords.Add(new RecordViewModel(file));
        }

        public ObservableCollection<RecordViewModel> AvailableRecords { get; private set; }

        public void Dispose()
        {
            _watcher?.Dispose();
        }
    }
}
