/*
 * Holds one macro for a separate window. Its file path, creation date, recording mode, playable
 * Record and start address each raise change notification through Set. Beside these it keeps the
 * ordered list of command view models that the window shows.
 */
using System;
using System.Collections.ObjectModel;
using Cef.Replay.Model;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A record shown in its own MultiInstanceRecordWindow.
    /// </summary>
    public class MultiInstanceRecordViewModel : ViewModelBase
    {
        private string _filepath;
        private DateTime _creationDate;
        private RecordRecordingMode _recordingMode;
        private Record _replayableRecord;
        private string _address;

        public MultiInstanceRecordViewModel()
        {
            RecordedCommands = new ObservableCollection<RecordCommandViewModel>();
        }

        public ObservableCollection<RecordCommandViewModel> RecordedCommands { get; private set; }

        public string Filepath { get { return _filepath; } set { Set(ref _filepath, value); } }
        public DateTime CreationDate { get { return _creationDate; } set { Set(ref _creationDate, value); } }
        public RecordRecordingMode RecordingMode { get { return _recordingMode; } set { Set(ref _recordingMode, value); } }
        public Record ReplayableRecord { get { return _replayableRecord; } set { Set(ref _replayableRecord, value); } }
        public string Address { get { return _address; } set { Set(ref _address, value); } }

        /// <summary>
        /// Both append methods add the command unchanged. Unlike the main window's image variant,
        /// nothing subscribes to confidence requests here.
        /// </summary>
        public void AppendMouseRecordingCommands(RecordCommandViewModel command)
        {
            RecordedCommands.Add(command);
        }

        public void AppendImageRecordingCommands(RecordCommandViewModel command)
        {
            RecordedCommands.Add(command);
        }
    }
}
