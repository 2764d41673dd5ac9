/*
 * Drives the main window. While recording, user input from the browser becomes record commands
 * that are passed to a WpfRecordEngine. For replay, a Record is played through a WpfReplayEngine
 * whose events mark the matching command view models as playing, played or failed. Browser handler
 * and engine callbacks are marshalled onto the window's dispatcher before they touch bound
 * collections. IsRecording, IsReplaying and ReplayableRecord gate the relay commands, and their
 * setters refresh CanExecute. Saving goes through a name dialog to a compressed .see file, and
 * opening takes a RecordViewModel from the watcher over the save folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Model;
using Cef.Replay.Model.Extensions;
using CefImaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// The main window: records the user's steps in the browser through WpfRecordEngine, replays a
    /// record through WpfReplayEngine, saves and opens macros, and holds the confidence check,
    /// image extract and image recording controls.
    /// </summary>
    public class SingleInstanceRecordViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured at construction, so the instance must be created on the UI thread; OnUi and the
        /// autostart replay both run their work through it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// StartRecording replaces this engine and StopRecording disposes it; RemoveCommandCommand
        /// uses it only while IsRecording is true.
        /// </summary>
        private WpfRecordEngine _recordEngine;
        /// <summary>
        /// Kept after a replay ends so that pause, continue and stop can still reach it; the
        /// previous engine is disposed when a new replay starts.
        /// </summary>
        private WpfReplayEngine _replayEngine;
        /// <summary>
        /// Read from settings at each replay start; DrawElement rectangles are collected only while
        /// it is true.
        /// </summary>
        private bool _showUserMovements;
        /// <summary>
        /// Set by InitializeFromRecord: the loaded record is replayed once its first page is set.
        /// </summary>
        internal bool _autostart;

        private string _comBridgeInformationText;
        private bool _comBridgeConnected;
        /// <summary>
        /// Together with the next field, this chooses what StartReplaying plays; ReplayCommand and
        /// OpenRecord reset both to 0 and false.
        /// </summary>
        private int _currentCommandIndex;
        private bool _replayRecordFromCurrentCommandIndex;
        private bool _isPaused;
        private bool _isRecording;
        private bool _isReplaying;
        private string _replayErrorMessage;
        /// <summary>
        /// Cleanup sets this when the window closes during a replay, and each replay start clears
        /// it.
        /// </summary>
        private bool _exitForced;
        private bool _isReplayOnError;
        private bool _isReplayOnWarning;
        private RecordEditMode _editMode;
        private bool _showConfidenceLevelControl;
        private bool _showImageExtractControl;
        private RecordCommandViewModel _selectedRecordedCommand;
        private string _filepath;
        private DateTime _creationDate;
        private RecordRecordingMode _recordingMode;
        private Record _replayableRecord;
        private string _address;
        private RecordWatcherViewModel _recordWatcher;

        /// <summary>
        /// BeforeActionBarPopup fires only when a recording starts in image mode, and ReplayStopped
        /// is raised through the dispatcher from the engine's stop event.
        /// </summary>
        public event EventHandler ReplayStarted, ReplayStopped, RecordStarted, SettingsChanged, Closing, BeforeActionBarPopup;

        public SingleInstanceRecordViewModel()
        {
            RecordedCommands = new ObservableCollection<RecordCommandViewModel>();
            UserMovements = new ObservableCollection<Rect>();
            // The watcher reads the save directory from the configuration service, so
            // ServiceLocator must be filled before this view model is built.
            RecordWatcher = new RecordWatcherViewModel();
            RecordingMode = ServiceLocator.ApplicationConfigurationService.GetDefaultRecordingMode();

            SelectedBrowserTab = new BrowserTabViewModel();
            var browser = SelectedBrowserTab.Browser;
            // Mouse steps come from WPF preview events on the browser control; the button is set
            // for presses and releases, and the delta only for the wheel.
            browser.PreviewMouseDown += (s, a) => RecordMouse(MouseCommandKind.Down, a, (int)a.ChangedButton, null);
            browser.PreviewMouseUp += (s, a) => RecordMouse(MouseCommandKind.Up, a, (int)a.ChangedButton, null);
            browser.PreviewMouseWheel += (s, a) => RecordMouse(MouseCommandKind.Wheel, a, null, a.Delta);
            // Keys, downloads and picked upload files all go through RecordUserCommand, which
            // drops them unless a mouse recording is running.
            SelectedBrowserTab.KeyboardHandler.KeyPressed += (s, a) =>
                RecordUserCommand(new TypeCharCommand { KeyCode = a.KeyCode, ControlKeyPressed = a.ControlKey, ShiftKeyPressed = a.ShiftKey, AltKeyPressed = a.AltKey });
            SelectedBrowserTab.DownloadHandler.DownloadRequested += (s, a) =>
                RecordUserCommand(new DownloadCommand { Url = a.Url, File = a.DownloadFilePath, StoreFile = DownloadCommandStoreFileMode.Yes });
            SelectedBrowserTab.DialogHandler.UploadRequested += (s, a) =>
                RecordUserCommand(new SelectFileToUploadCommand { File = a.UploadFilePath });
            // During a replay the page's file dialog gets the file of the upload step that follows
            // the click now playing: that step is recorded once the file was picked.
            SelectedBrowserTab.DialogHandler.RequestingUpload += (s, a) => OnUi(() =>
            {
                // Finds the first upload command at or after the selected command, which is the
                // one playing; if nothing is selected, SkipWhile skips every item and the result
                // is null.
                var upload = RecordedCommands.SkipWhile(c => c != SelectedRecordedCommand).Select(c => c.Command).OfType<SelectFileToUploadCommand>().FirstOrDefault();
                // The stored path goes through Globals.ParseVars before it is handed to the
                // dialog, and a null file is passed as an empty string.
                if (IsReplaying && upload != null) a.UploadFilePath = Globals.ParseVars(upload.File ?? string.Empty);
            });

            ConfidenceLevelControl = new ConfidenceLevelControlViewModel { Browser = browser };
            // Closing the confidence check calls Reset on the view model of the step that was
            // edited, if it is still in the list, then clears the edit target and hides the
            // control.
            ConfidenceLevelControl.CloseRequested += (s, a) =>
            {
                var edited = RecordedCommands.FirstOrDefault(c => c.Command == ConfidenceLevelControl.EditedCommand);
                if (edited != null) edited.Reset();
                ConfidenceLevelControl.EditedCommand = null;
                ShowConfidenceLevelControl = false;
            };
            ImageExtractControl = new ImageExtractControlViewModel();
            ImageRecordingControl = new ImageRecordingControlViewModel { Browser = browser };
            ImageRecordingControl.CommandAdded += ImageRecordingControl_CommandAdded;
            // Stopping from the image recording popup ends the recording the same way as the Stop
            // button.
            ImageRecordingControl.RecordingStopped += (s, a) => StopRecordOrReplay();

            RecordCommand = new RelayCommand(StartRecording, () => !IsRecording && !IsReplaying);
            // The Replay button always plays the whole record from the first command, which also
            // resets the globals.
            ReplayCommand = new RelayCommand(() =>
            {
                CurrentCommandIndex = 0;
                ReplayRecordFromCurrentCommandIndex = false;
                StartReplaying();
            }, () => !IsRecording && !IsReplaying && ReplayableRecord != null);
            PauseCommand = new RelayCommand(PauseOrContinue, () => IsReplaying);
            StopCommand = new RelayCommand(StopRecordOrReplay, () => IsRecording || IsReplaying);
            SaveCommand = new RelayCommand(() => SaveRecord(ReplayableRecord), () => !IsRecording && !IsReplaying && ReplayableRecord != null);
            // Removal goes through the engine, whose CommandRemoved handler then drops the
            // matching view model from the list.
            RemoveCommandCommand = new RelayCommand(() => _recordEngine.RemoveCommand(SelectedRecordedCommand.Command), () => IsRecording && SelectedRecordedCommand != null);
            OpenRecordCommand = new RelayCommand<RecordViewModel>(r => OpenRecord(r, false));
            PlayRecordCommand = new RelayCommand<RecordViewModel>(r => OpenRecord(r, true));
            SettingsCommand = new RelayCommand(OpenSettings, () => !IsRecording && !IsReplaying);
        }

        #region Recording

        public void StartRecording()
        {
            // The public method repeats the relay command's CanExecute check.
            if (IsRecording || IsReplaying) return;
            var conf = ServiceLocator.ApplicationConfigurationService;

            // The mode is read again from settings each time, so a change in the settings dialog
            // applies to the next recording.
            RecordingMode = conf.GetDefaultRecordingMode();
            EditMode = RecordEditMode.Record;
            // With the record and path cleared, the new recording stays unsaved until
            // StopRecording offers to save it.
            ReplayableRecord = null;
            Filepath = null;
            RecordedCommands.Clear();

            _recordEngine = new WpfRecordEngine { Browser = SelectedBrowserTab.Browser, DownloadDirectory = conf.GetDownloadDirectory(true) };
            _recordEngine.Parameters[WpfEngineParameters.FindImageCommandTimeoutParameterName] = conf.GetFindImageTimeout();
            // RecordingMode at the moment a step arrives decides whether it gets the image variant
            // with its confidence hook.
            _recordEngine.CommandRecorded += (s, a) =>
            {
                if (RecordingMode == RecordRecordingMode.Mouse) AppendMouseRecordingCommands(a.Command.ToViewModel());
                else AppendImageRecordingCommands(a.Command.ToViewModel());
            };
            _recordEngine.CommandRemoved += (s, a) =>
            {
                var removed = RecordedCommands.FirstOrDefault(c => c.Command == a.Command);
                if (removed != null) RecordedCommands.Remove(removed);
            };

            // Raised before IsRecording changes, because setting IsRecording in image mode opens
            // the image recording popup through IsImageRecordingPopupOpen.
            if (RecordingMode == RecordRecordingMode.Image) BeforeActionBarPopup?.Invoke(this, EventArgs.Empty);
            IsRecording = true;
            RecordStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The browser's handlers report from the browser's threads; the record engine runs on the
        /// window's thread. Only steps of a mouse recording are taken from the page.
        /// </summary>
        private void RecordUserCommand(IRecordCommand command)
        {
            // Invoke blocks the browser thread until the UI thread has handled the command.
            OnUi(() =>
            {
                // Image recordings take their steps only from the image recording control, so page
                // input is ignored then.
                if (IsRecording && RecordingMode == RecordRecordingMode.Mouse) _recordEngine.RecordCommand(command);
            });
        }

        private void RecordMouse(MouseCommandKind mode, MouseEventArgs args, int? button, int? delta)
        {
            // The position is taken in the browser control's own coordinates and truncated to
            // whole numbers; for example, 120.7,45.2 becomes 120,45.
            var position = args.GetPosition(SelectedBrowserTab.Browser);
            RecordUserCommand(new MouseCommand { Mode = mode, Button = button, X = (int)position.X, Y = (int)position.Y, Delta = delta });
        }

        private void ImageRecordingControl_CommandAdded(object sender, ImageRecordingControlEventArgs a)
        {
            // Image steps count only while a recording runs; the popup's values are copied into a
            // WpfImageCommand field by field.
            if (!IsRecording) return;
            _recordEngine.RecordCommand(new WpfImageCommand
            {
                Mode = a.Mode,
                Value = a.TypedValue,
                Comment = a.TypedComment,
                ClickHowMode = a.ClickHowMode,
                FindImageMode = a.FindMode,
                MoveMode = a.MoveMode,
                Image = a.Image,
                ConfidenceLevel = a.ConfidenceLevel,
                X = a.ImageX,
                Y = a.ImageY,
                Width = a.ImageWidth,
                Height = a.ImageHeight,
            });
        }

        private void StopRecording()
        {
            // Cleared first, so the relay commands and the popup update even when no steps were
            // recorded.
            IsRecording = false;
            var record = (Record)_recordEngine.CreateRecord();
            // The engine is disposed here but left in the field until the next StartRecording
            // makes a new one.
            _recordEngine.Dispose();
            // An empty recording is dropped without a save prompt, so the list and
            // ReplayableRecord stay as StartRecording cleared them.
            if (!record.Commands.Any()) return;

            ReplayableRecord = record;
            CreationDate = record.CreationDate;
            // "Don't save" discards the recording.
            if (!SaveRecord(record))
            {
                ReplayableRecord = null;
                RecordedCommands.Clear();
            }
        }

        /// <summary>
        /// Mouse steps are added as they are, with no handlers attached.
        /// </summary>
        public void AppendMouseRecordingCommands(RecordCommandViewModel command)
        {
            RecordedCommands.Add(command);
        }

        /// <summary>
        /// An image step's confidence button opens the confidence check on that step.
        /// </summary>
        public void AppendImageRecordingCommands(RecordCommandViewModel command)
        {
            // Only image step view models carry ConfidenceLevelRequested; other kinds pass through
            // and are simply added.
            var imageCommand = command as ImageCommandViewModel;
            if (imageCommand != null)
            {
                imageCommand.ConfidenceLevelRequested += (s, a) =>
                {
                    ConfidenceLevelControl.EditedCommand = a.Command;
                    ShowConfidenceLevelControl = true;
                };
            }
            RecordedCommands.Add(command);
        }

        #endregion

        #region Replay

        /// <summary>
        /// Plays ReplayableRecord: the whole record, or from CurrentCommandIndex on when
        /// ReplayRecordFromCurrentCommandIndex is set, or only the command at a nonzero
        /// CurrentCommandIndex otherwise.
        /// </summary>
        public void StartReplaying()
        {
            // Cleared first, so a pending autostart cannot run twice, even when the guard below
            // returns early.
            _autostart = false;
            if (IsRecording || IsReplaying || ReplayableRecord == null) return;
            var conf = ServiceLocator.ApplicationConfigurationService;

            IsReplayOnError = false;
            IsReplayOnWarning = false;
            ReplayErrorMessage = null;
            ExitForced = false;
            UserMovements.Clear();
            _showUserMovements = conf.GetShowUserMovementsOnReplay();
            // Flags from a previous run are reset on every command view model before the new
            // engine starts reporting.
            foreach (var command in RecordedCommands)
            {
                command.Playing = false;
                command.Played = false;
                command.OnError = false;
                command.OnErrorMessage = null;
            }

            // A fresh engine is built for each replay, over the same browser and the current
            // record.
            var engine = new WpfReplayEngine(SelectedBrowserTab.Browser, ReplayableRecord);
            engine.Parameters[WpfEngineParameters.DownloadDirectoryParameterName] = conf.GetDownloadDirectory(true);
            engine.Parameters[WpfEngineParameters.ImageDirectoryParameterName] = conf.GetImageDirectory(true);
            engine.Parameters[WpfEngineParameters.FindImageCommandTimeoutParameterName] = conf.GetFindImageTimeout();
            engine.Parameters[WpfEngineParameters.ReplaySpeedModeParameterName] = conf.GetReplaySpeed();
            // All engine events are marshalled to the UI thread. Events for commands with no
            // matching view model are ignored, except failures, which still set the error message
            // and flags.
            engine.PlayingCommand += (s, a) => OnUi(() =>
            {
                var command = FindViewModel(a.Command);
                if (command == null) return;
                command.Playing = true;
                SelectedRecordedCommand = command;
            });
            engine.CommandPlayed += (s, a) => OnUi(() =>
            {
                var command = FindViewModel(a.Command);
                if (command == null) return;
                command.Playing = false;
                command.Played = true;
            });
            engine.CommandFailed += (s, a) => OnUi(() =>
            {
                var command = FindViewModel(a.Command);
                if (command != null)
                {
                    command.OnError = true;
                    command.OnErrorMessage = a.Message;
                }
                ReplayErrorMessage = a.Message;
                // Warnings and errors are tracked in separate flags, and either one leaves
                // ReplayErrorMessage holding the latest message.
                if (a.IsWarning) IsReplayOnWarning = true;
                else IsReplayOnError = true;
            });
            engine.DrawElement += (s, a) => OnUi(() =>
            {
                if (_showUserMovements) UserMovements.Add(a.Rect);
            });
            engine.ReplayPaused += (s, a) => OnUi(() => IsPaused = true);
            // This handler is the only place that clears IsReplaying, so the buttons stay in
            // replay state until the engine reports the stop.
            engine.ReplayStopped += (s, a) => OnUi(() =>
            {
                IsPaused = false;
                IsReplaying = false;
                ReplayStopped?.Invoke(this, EventArgs.Empty);
            });

            // The previous engine is disposed only now, after the new one is fully wired.
            _replayEngine?.Dispose();
            _replayEngine = engine;
            IsReplaying = true;
            ReplayStarted?.Invoke(this, EventArgs.Empty);

            // For example, index 3 with the flag off plays only that command, and index 3 with the
            // flag on plays from there to the end. Index 0 with the flag on also goes through
            // StartCommand and keeps the globals.
            if (ReplayRecordFromCurrentCommandIndex || CurrentCommandIndex != 0)
                engine.StartCommand(CurrentCommandIndex, ReplayRecordFromCurrentCommandIndex);
            else
            {
                // A run from the first command starts without the variables and data of earlier runs.
                Globals.ResetGlobalVars();
                Globals.ExtractDataList.Clear();
                engine.Start();
            }
        }

        /// <summary>
        /// Only the engine's ReplayPaused event sets IsPaused to true, so pausing just asks the
        /// engine, while continuing clears the flag at once.
        /// </summary>
        private void PauseOrContinue()
        {
            if (_replayEngine == null) return;
            if (IsPaused)
            {
                IsPaused = false;
                _replayEngine.Continue();
            }
            else
            {
                _replayEngine.Pause();
            }
        }

        /// <summary>
        /// A recording takes priority over a replay; a replay is stopped through the engine, whose
        /// ReplayStopped event then clears the flags.
        /// </summary>
        public void StopRecordOrReplay()
        {
            if (IsRecording)
                StopRecording();
            else if (_replayEngine != null && (IsReplaying || IsPaused))
                _replayEngine.Stop();
        }

        /// <summary>
        /// Matches by reference, not by equality, so the command object the engine reports must be
        /// the same instance that a view model wraps.
        /// </summary>
        private RecordCommandViewModel FindViewModel(IRecordCommand command)
        {
            return RecordedCommands.FirstOrDefault(c => ReferenceEquals(c.Command, command));
        }

        /// <summary>
        /// Runs the action directly when already on the UI thread, and otherwise blocks the caller
        /// until the dispatcher has run it.
        /// </summary>
        private void OnUi(Action action)
        {
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }

        #endregion

        #region Files

        /// <summary>
        /// Asks for a name and saves the record with its images as a .see file in the save folder.
        /// Returns false when the user chose not to save.
        /// </summary>
        private bool SaveRecord(Record record)
        {
            if (record == null) return false;
            // The dialog is prefilled with the record's name, or else with its file name without
            // extension.
            var name = !string.IsNullOrWhiteSpace(record.Name) ? record.Name : Path.GetFileNameWithoutExtension(record.Filepath);
            var window = new SingleInstanceSaveRecordWindow(name, RecordWatcher) { Owner = Application.Current.MainWindow };
            if (window.ShowDialog() != true) return false;

            record.Name = window.FileName;
            var saveDirectory = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            // ToCompressedFile returns the written path, which becomes Filepath; for example, the
            // name Login becomes Login.see inside the save folder.
            Filepath = record.ToCompressedFile(Path.Combine(saveDirectory, window.FileName + ".see"));
            ComBridgeInformationText = "Saved " + Filepath;
            return true;
        }

        /// <summary>
        /// Loads a saved macro into the command list, and replays it at once when autostart is set.
        /// </summary>
        public void OpenRecord(RecordViewModel recordFile, bool autostart)
        {
            // Ignored while recording or replaying, so a hotkey's macro cannot replace the record
            // under a running session.
            if (recordFile == null || IsRecording || IsReplaying) return;
            var record = recordFile.Record;
            // A file that failed to load reports its error text through ComBridgeInformationText
            // instead.
            if (record == null)
            {
                ComBridgeInformationText = recordFile.ErrorText;
                return;
            }
            EditMode = RecordEditMode.Replay;
            CurrentCommandIndex = 0;
            ReplayRecordFromCurrentCommandIndex = false;
            // Index and flag are reset before InitializeFromRecord, so a later StartReplaying,
            // such as the autostart, plays the whole record unless they change again.
            this.InitializeFromRecord(record, autostart);
        }

        /// <summary>
        /// Replays the saved macro of that name (a hotkey's macro).
        /// </summary>
        public void PlayMacro(string macroName)
        {
            // Names are matched exactly against RecordFileName; when nothing matches, OpenRecord
            // receives null and does nothing.
            OpenRecord(RecordWatcher.AvailableRecords.FirstOrDefault(r => r.RecordFileName == macroName), true);
        }

        #endregion

        #region Controls

        /// <summary>
        /// Shows the areas found by an image extract step: the green (primary) one and the pink
        /// (secondary) ones.
        /// </summary>
        public void CheckAndDisplayImageExtractAreas(WpfImageExtractCommand command)
        {
            // Earlier areas are cleared first, so a null command simply empties the display.
            ImageExtractControl.ClearAreas();
            if (command == null) return;
            // The engine gives the areas in view units already.
            if (command.GreenRectangle != Rect.Empty)
            {
                var r = command.GreenRectangle;
                ImageExtractControl.AddArea(r.X, r.Y, r.Width, r.Height, ImageExtractItemType.Primary);
            }
            // Empty rectangles in the list are skipped.
            foreach (var r in command.PinkRectangles.Where(p => p != Rect.Empty))
            {
                ImageExtractControl.AddArea(r.X, r.Y, r.Width, r.Height, ImageExtractItemType.Secondary);
            }
        }

        private void OpenSettings()
        {
            var window = new ApplicationConfigurationWindow { Owner = Application.Current.MainWindow, DataContext = new ApplicationConfigurationViewModel() };
            // A cancelled dialog changes nothing.
            if (window.ShowDialog() != true) return;

            var conf = ServiceLocator.ApplicationConfigurationService;
            // After the dialog is accepted, folders are created and hotkeys are read again. The
            // watcher is then replaced so it follows a possibly changed save folder, with the old
            // one disposed first to stop its events.
            conf.CheckAndCreateDirectories();
            conf.GetDownloadDirectory();
            ServiceLocator.HotkeyService.ResetConfiguration();
            RecordWatcher.Dispose();
            RecordWatcher = new RecordWatcherViewModel();
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// On exit a running replay is stopped and counts as forced.
        /// </summary>
        public override void Cleanup()
        {
            // Paused replays count as well; the stop goes through the engine, whose ReplayStopped
            // event clears the flags.
            if (IsReplaying || IsPaused)
            {
                ExitForced = true;
                StopRecordOrReplay();
            }
            Closing?.Invoke(this, EventArgs.Empty);
            // The watcher is disposed after the Closing handlers have run.
            RecordWatcher.Dispose();
            base.Cleanup();
        }

        #endregion

        #region Properties

        public BrowserTabViewModel SelectedBrowserTab { get; private set; }
        public ObservableCollection<RecordCommandViewModel> RecordedCommands { get; private set; }
        public ObservableCollection<Rect> UserMovements { get; private set; }
        public ConfidenceLevelControlViewModel ConfidenceLevelControl { get; private set; }
        public ImageExtractControlViewModel ImageExtractControl { get; private set; }
        public ImageRecordingControlViewModel ImageRecordingControl { get; private set; }
        public RecordWatcherViewModel RecordWatcher { get { return _recordWatcher; } private set { Set(ref _recordWatcher, value); } }

        public string ComBridgeInformationText { get { return _comBridgeInformationText; } set { Set(ref _comBridgeInformationText, value); } }
        public bool ComBridgeConnected { get { return _comBridgeConnected; } set { Set(ref _comBridgeConnected, value); } }
        public int CurrentCommandIndex { get { return _currentCommandIndex; } set { Set(ref _currentCommandIndex, value); } }
        public bool ReplayRecordFromCurrentCommandIndex { get { return _replayRecordFromCurrentCommandIndex; } set { Set(ref _replayRecordFromCurrentCommandIndex, value); } }
        public bool IsPaused { get { return _isPaused; } set { Set(ref _isPaused, value); } }
        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                // Besides its own change, this setter refreshes IsImageRecordingPopupOpen, which
                // is computed from it, and every relay command's CanExecute.
                Set(ref _isRecording, value);
                RaisePropertyChanged("IsImageRecordingPopupOpen");
                RaiseCanExecuteChanged();
            }
        }
        public bool IsReplaying { get { return _isReplaying; } set { Set(ref _isReplaying, value); RaiseCanExecuteChanged(); } }
        public string ReplayErrorMessage { get { return _replayErrorMessage; } set { Set(ref _replayErrorMessage, value); } }
        public bool ExitForced { get { return _exitForced; } set { Set(ref _exitForced, value); } }
        public bool IsReplayOnError { get { return _isReplayOnError; } set { Set(ref _isReplayOnError, value); } }
        public bool IsReplayOnWarning { get { return _isReplayOnWarning; } set { Set(ref _isReplayOnWarning, value); } }
        public RecordEditMode EditMode { get { return _editMode; } set { Set(ref _editMode, value); } }
        public bool ShowConfidenceLevelControl { get { return _showConfidenceLevelControl; } set { Set(ref _showConfidenceLevelControl, value); } }
        public bool ShowImageExtractControl { get { return _showImageExtractControl; } set { Set(ref _showImageExtractControl, value); } }
        /// <summary>
        /// Selection changes matter only to RemoveCommandCommand, the one command whose CanExecute
        /// reads the selection.
        /// </summary>
        public RecordCommandViewModel SelectedRecordedCommand { get { return _selectedRecordedCommand; } set { Set(ref _selectedRecordedCommand, value); RemoveCommandCommand.RaiseCanExecuteChanged(); } }
        public string Filepath { get { return _filepath; } set { Set(ref _filepath, value); } }
        public DateTime CreationDate { get { return _creationDate; } set { Set(ref _creationDate, value); } }
        /// <summary>
        /// RecordingMode also feeds the popup flag, so it raises that notification too.
        /// </summary>
        public RecordRecordingMode RecordingMode { get { return _recordingMode; } set { Set(ref _recordingMode, value); RaisePropertyChanged("IsImageRecordingPopupOpen"); } }
        public Record ReplayableRecord { get { return _replayableRecord; } set { Set(ref _replayableRecord, value); RaiseCanExecuteChanged(); } }

        /// <summary>
        /// Opens the page in the browser; a record loaded with autostart starts replaying after it.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                // Setting the address loads it in the browser. With an autostart pending, the
                // replay is queued on the dispatcher, so it starts after this setter returns.
                Set(ref _address, value);
                SelectedBrowserTab.Address = value;
                if (_autostart) _dispatcher.BeginInvoke(new Action(StartReplaying));
            }
        }

        /// <summary>
        /// Computed only; its notifications come from the IsRecording and RecordingMode setters.
        /// </summary>
        public bool IsImageRecordingPopupOpen { get { return IsRecording && RecordingMode == RecordRecordingMode.Image; } }

        public RelayCommand RecordCommand { get; private set; }
        public RelayCommand ReplayCommand { get; private set; }
        public RelayCommand PauseCommand { get; private set; }
        public RelayCommand StopCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand RemoveCommandCommand { get; private set; }
        public RelayCommand<RecordViewModel> OpenRecordCommand { get; private set; }
        public RelayCommand<RecordViewModel> PlayRecordCommand { get; private set; }
        public RelayCommand SettingsCommand { get; private set; }

        /// <summary>
        /// Called from the IsRecording, IsReplaying and ReplayableRecord setters; a command that
        /// has not been created yet is skipped.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            foreach (var command in new[] { RecordCommand, ReplayCommand, PauseCommand, StopCommand, SaveCommand, RemoveCommandCommand, SettingsCommand })
                command?.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
