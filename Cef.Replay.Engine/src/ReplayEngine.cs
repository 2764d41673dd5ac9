/*
 * Drives playback of a record's commands one at a time on a one-shot System.Timers timer. Setting
 * Record copies its commands into an array. Start, StartCommand or Continue arms the timer, and
 * each tick plays the command at the current index, waiting out a WaitCommand or calling the
 * abstract PlayCommand, raises events around it, advances the index and re-arms for the next.
 * Pause stops the timer but keeps the index; Stop rewinds to 0 and disposes the timer, which the
 * next start rebuilds. No start does anything until a record is set.
 */
using Cef.Replay.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Cef.Replay.Engine
{
    /// <summary>
    /// Names of parameter keys; nothing in this file reads them.
    /// </summary>
    public static class ReplayEngineGlobals
    {
        public const string DownloadDirectoryParameterName = "DownloadDirectory";
        public const string DeleteAllCookiesParameterName = "DeleteAllCookies";
        public const string ReadCSVParameterName = "ReadCSV";
        public const string ExtractAddParameterName = "ExtractAdd";
        public const string ProxyParameterName = "Proxy";
        public const string UserAgentParameterName = "UserAgent";
        public const string SideBarVisibleParameterName = "SidebarVisible";
    }

    public abstract class ReplayEngine : IReplayEngine, IDisposable
    {
    private Dictionary<string, object> _parameters = new Dictionary<string, object>(0);
    private IRecord _record;
    private Timer _playTimer;
    /// <summary>
    /// Index of the next command: the handler advances it, Continue and StartCommand can move it,
    /// and Stop resets it to 0.
    /// </summary>
    private int _playIndex = 0;
    /// <summary>
    /// Null until a record is set, which makes Start, StartCommand and Continue return early.
    /// </summary>
    private IRecordCommand[] _playCommands;
    /// <summary>
    /// Set by StartCommand to play a single command; Stop clears it.
    /// </summary>
    private bool _isOneCommandPlayMode;

        public ReplayEngine() : base()
        {
        }

        public ReplayEngine(IRecord record) : this()
        {
            Record = record;
        }

        /// <summary>
        /// Passes false, so the finalizer only sets IsDisposed and leaves the timer alone.
        /// </summary>
        ~ReplayEngine()
        {
            Dispose(false);
        }

        private void CreateTimer()
        {
            if (_playTimer == null)
            {
                // One millisecond first interval, so the first command starts almost at once after
                // Start. It fires once per start: the handler starts it again for the next command.
                _playTimer = new Timer(1) { AutoReset = false };
                _playTimer.Elapsed += HandleTimerElapsed;
            }
        }

        /// <summary>
        /// Clears the field, so the next start gets a fresh timer from CreateTimer.
        /// </summary>
        private void DisposeTimer()
        {
            if (_playTimer != null)
            {
                _playTimer.Elapsed -= HandleTimerElapsed;
                _playTimer.Stop();

                _playTimer.Dispose();
                _playTimer = null;
            }
        }

        private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Drops a tick that arrives after Pause or Stop has already cleared IsPlaying.
            if (!IsPlaying)
                return;


            if (_playTimer != null)
            {
                // The one-shot timer is normally already off here; this keeps it off while the
                // command runs.
                _playTimer.Enabled = false;
            }

            // Past the end (an empty record, or a shorter record set while paused) nothing is
            // left to play, so playback stops.
            var command = _playCommands.Length > _playIndex ? _playCommands[_playIndex] : null;

            if (command == null)
            {
                Stop();
                return;
            }

            RaisePlayingCommand(command);

            // A WaitCommand never reaches PlayCommand; it blocks this timer thread for its Delay,
            // and the next tick is scheduled only afterwards.
            if (command is WaitCommand)
            {
                Task.Delay((command as WaitCommand).Delay).Wait();
            }
            else
            {
                PlayCommand(command);
            }

            RaiseCommandPlayed(command);

            // Moving the index past the end makes nextCommand null, so Stop follows, but only
            // after the two-second block.
            if (_isOneCommandPlayMode)
            {
                _playIndex = _playCommands.Length;
                Task.Delay(2000).Wait();
            }
            // After a Stop during the command the index stays where Stop reset it.
            else if (IsPlaying || IsPaused)
                _playIndex++;

            // Null here means the end of the list; the timer stays off and Stop resets the index
            // to 0. After a Pause during the command it stays off too, until Continue.
            var nextCommand = _playCommands.Length > _playIndex ? _playCommands[_playIndex] : null;

            if (IsPlaying && _playTimer != null && nextCommand != null)
            {
                // Later commands are spaced by PlayInterval plus one millisecond, so an interval
                // of 0 still gives 1 ms. The interval is set only here: setting it re-arms the
                // timer, which would tick again while the command and its events still run.
                _playTimer.Interval = 1 + PlayInterval;
                _playTimer.Enabled = true;
            }

            if (nextCommand == null)
                Stop();
        }

        /// <summary>
        /// Does not reset the index, so after a Pause it resumes at the next unplayed command. It
        /// leaves single-command mode as it was.
        /// </summary>
        public virtual void Start()
        {
            if (IsPlaying || _playCommands == null)
                return;

            IsPlaying = true;
            IsPaused = false;
            LastStartTime = DateTime.Now;
            CreateTimer();

            if (_playTimer != null) _playTimer.Start();

            RaiseReplayStarted();
        }

        /// <summary>
        /// Unlike Start, this raises no ReplayStarted. With replayRecordFromCurrentCommandIndex
        /// false it plays only the command at index, so index 2 plays the third command and then
        /// stops; with true it plays from there to the end.
        /// </summary>
        public virtual void StartCommand(int index, bool replayRecordFromCurrentCommandIndex)
        {
            if (IsPlaying || _playCommands == null)
                return;

            IsPlaying = true;
            IsPaused = false;
            LastStartTime = DateTime.Now;
            CreateTimer();

            // The index is not range-checked; with an index past the end the timer handler finds
            // nothing to play and stops.
            _playIndex = index;

            _isOneCommandPlayMode = !replayRecordFromCurrentCommandIndex;

            if (_playTimer != null) _playTimer.Start();
        }

        /// <summary>
        /// Keeps the index and the timer object, so Continue or Start picks up from the next
        /// command.
        /// </summary>
        public virtual void Pause()
        {
            if (!IsPlaying)
                return;

            IsPlaying = false;
            IsPaused = true;
            LastStopTime = DateTime.Now;

            if (_playTimer != null) _playTimer.Stop();

            RaiseReplayPaused();
        }

        /// <summary>
        /// A command found in the play array moves the index to it; one not found, or null, keeps
        /// the current index. LastStartTime is not updated here.
        /// </summary>
        public virtual void Continue(IRecordCommand command = null)
        {
            if (IsPlaying || _playCommands == null)
                return;

            if (command != null)
            {
                var index = Array.IndexOf(_playCommands, command);

                if (index != -1)
                    _playIndex = index;
            }

            IsPlaying = true;
            IsPaused = false;
            CreateTimer();

            if (_playTimer != null) _playTimer.Start();

            RaiseReplayStarted();
        }

        /// <summary>
        /// The index is reset before the state check, so Stop on an idle engine still rewinds to
        /// the first command.
        /// </summary>
        public virtual void Stop()
        {
            _playIndex = 0;

            if (!IsPlaying && !IsPaused)
                return;

            IsPlaying = false;
            IsPaused = false;
            LastStopTime = DateTime.Now;

            DisposeTimer();

            _isOneCommandPlayMode = false;

            RaiseReplayStopped();
        }

        public Dictionary<string, object> Parameters => _parameters;

        public IRecord Record
        {
            get => _record;
            // Ignored while playing but allowed while paused. A non-null value replaces the play
            // array; null clears only the record reference.
            set
            {
                if (IsPlaying)
                    return;

                _record = value;

                if (_record != null)
                {
                    // ToArray takes a snapshot, so later changes to the record's collection do not
                    // reach playback until Record is set again.
                    _playCommands = (from command in _record.Commands
                                     select command).ToArray();
                }
            }
        }

        public bool IsPlaying
        {
            get; private set;
        }

        public bool IsPaused
        {
            get; private set;
        }

        public DateTime? LastStartTime
        {
            get; private set;
        }

        public DateTime? LastStopTime
        {
            get; private set;
        }

        /// <summary>
        /// Extra milliseconds between commands, added to the 1 ms base in the timer handler; only
        /// derived classes can set it.
        /// </summary>
        public int PlayInterval
        {
            get; protected set;
        }

        protected void RaiseReplayStarted()
            => ReplayStarted?.Invoke(this, EventArgs.Empty);

        protected void RaiseReplayPaused()
            => ReplayPaused?.Invoke(this, EventArgs.Empty);

        protected void RaiseReplayStopped()
            => ReplayStopped?.Invoke(this, EventArgs.Empty);

        protected virtual void RaisePlayingCommand(IRecordCommand command)
            => PlayingCommand?.Invoke(this, new ReplayCommandEventArgs(command));

        protected virtual void RaiseCommandPlayed(IRecordCommand command)
            => CommandPlayed?.Invoke(this, new ReplayCommandEventArgs(command));

        protected abstract void PlayCommand(IRecordCommand command);

        public event EventHandler ReplayStarted, ReplayPaused, ReplayStopped;
        public event EventHandler<ReplayCommandEventArgs> PlayingCommand, CommandPlayed;
        public bool IsDisposed
        {
            get; private set;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false only IsDisposed is set. With true the timer goes first, so no more
        /// ticks are scheduled.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeTimer();

                Record = null;
            }

            IsDisposed = true;
        }
    }

    public sealed class ReplayCommandEventArgs : EventArgs
    {
        public ReplayCommandEventArgs(IRecordCommand command)
        {
            Command = command;
        }

        public IRecordCommand Command
        {
            get; private set;
        }
    }

    /// <summary>
    /// Start, Pause, Continue and Stop are the only ways to control playback through this
    /// interface; StartCommand is on the class alone.
    /// </summary>
    public interface IReplayEngine
    {
        event EventHandler ReplayStarted, ReplayPaused, ReplayStopped;
        event EventHandler<ReplayCommandEventArgs> PlayingCommand, CommandPlayed;

        Dictionary<string, object> Parameters { get; }

        IRecord Record { get; }

        bool IsPlaying { get; }

        DateTime? LastStartTime { get; }

        DateTime? LastStopTime { get; }

        int PlayInterval { get; }

        void Start();

        void Pause();

        void Continue(IRecordCommand command = null);

        void Stop();
    }
}
