/*
 * Wraps any IRecordCommand with playback state that the view binds to: playing, played, error,
 * moving and wait times. Each change raises a property notification. The generic subclass
 * re-exposes Command as its concrete type by casting the base value, so both views share one
 * stored command.
 */
using GalaSoft.MvvmLight;
using Cef.Replay.Model;
using System;

namespace Cef.MyRecorder.ViewModel
{
    public class RecordCommandViewModel : ViewModelBase
	{
		bool _playing;
		bool _played;

        TimeSpan _waitTime;
        TimeSpan _waitSince;

		bool _onError;
		string _errorMessage;

        bool _onMoving;

        public RecordCommandViewModel(IRecordCommand command)
		{
			Command = command;

            // TimeSpan.MinValue is the starting wait time, before any wait is set.
            WaitTime = TimeSpan.MinValue;
		}

		/// <summary>
		/// Re-raises notifications for Type, Command and the error properties without changing any
		/// value, so bindings read them again.
		/// </summary>
		public virtual void Reset()
		{
			this.RaisePropertyChanged("Type");
            this.RaisePropertyChanged("Command");
			this.RaisePropertyChanged("OnError");
			this.RaisePropertyChanged("OnErrorMessage");
        }

        public string Type
        {
            get { return Command != null ? Command.Type : "Undefined"; }
        }

        public bool Playing
        {
            get { return _playing; }
            set { this.Set(ref _playing, value, false, "Playing"); }
        }

        public bool Played
        {
            get { return _played; }
            set { this.Set(ref _played, value, false , "Played"); }
        }

        public TimeSpan WaitSince
        {
            get { return _waitSince; }
            set { this.Set(ref _waitSince, value, false, "WaitSince"); }
        }

        public TimeSpan WaitTime
        {
            get { return _waitTime; }
            set { this.Set(ref _waitTime, value, false , "WaitTime"); }
        }

        public virtual IRecordCommand Command { get; set; }

		public bool OnError
		{
			get { return _onError; }
			set { this.Set(ref _onError, value, false , "OnError"); }
		}

        public bool OnMoving
        {
            get { return _onMoving; }
            set { this.Set(ref _onMoving, value, false, "OnMoving"); }
        }

		public string OnErrorMessage
		{
			get { return _errorMessage; }
			set { this.Set(ref _errorMessage, value, false , "OnErrorMessage"); }
		}
	}

	public class RecordCommandViewModel<T> : RecordCommandViewModel where T : IRecordCommand
	{
		public RecordCommandViewModel(T command)
			: base(command)
		{
		}

		/// <summary>
		/// Hides the base property and casts on each read. A command of another type set through
		/// the base property makes this getter throw InvalidCastException.
		/// </summary>
		public new T Command
		{
			get { return (T)(base.Command); }
			set { base.Command = value; }
        }
    }
}
