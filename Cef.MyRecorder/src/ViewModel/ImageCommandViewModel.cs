/*
 * Wraps four kinds of recorded steps (image, limit search area, mouse move, drag-drop) as view
 * models with bindable properties that fall back to defaults when the command is null. Each
 * constructor wires OpenConfidenceLevelCommand to a private raiser. That raiser fires a typed
 * ConfidenceLevelRequested event whose args carry the wrapped command to whoever handles the
 * dialog. Each Reset override calls the base first, then raises PropertyChanged for the properties
 * it shows, so bound views read them again from the command.
 */
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// View model for a recorded image step. Reset re-raises the bound properties so the view
    /// re-reads them from the command.
    /// </summary>
    [DebuggerDisplay("ImageCommand")]
    public class ImageCommandViewModel : RecordCommandViewModel<ImageCommand>
    {
        public ImageCommandViewModel(ImageCommand command)
            : base(command)
        {
            // new TimeSpan() is a zero duration, so each step starts with an empty inherited
            // WaitSince.
            this.WaitSince = new TimeSpan();
            // The RelayCommand has no CanExecute predicate, so a bound button stays enabled even
            // when Command is null.
            this.OpenConfidenceLevelCommand = new RelayCommand(this.RaiseConfidenceLevelRequested);
        }

        public override void Reset()
        {
            // The base reset runs first, so the notifications below fire after it returns.
            base.Reset();

            // These names are plain strings and must match the property names exactly. Renaming a
            // property without changing its string here leaves that binding stale after Reset.
            this.RaisePropertyChanged("ClickHowMode");
            this.RaisePropertyChanged("Mode");
            this.RaisePropertyChanged("Image");
            this.RaisePropertyChanged("TypedValue");
        }

        /// <summary>
        /// Asks the owner to open the confidence dialog for this command. Nothing happens if there
        /// are no subscribers.
        /// </summary>
        private void RaiseConfidenceLevelRequested()
        {
            // The args hold the model command, not this view model, so a handler edits the
            // recorded step directly. A null Command is passed on as null.
            if (this.ConfidenceLevelRequested != null) this.ConfidenceLevelRequested(this, new ImageCommandViewModelEventArgs(this.Command));
        }

        public ClickHowModes ClickHowMode
        {
            // With no command the view sees Normal, Mode sees None, and the strings are empty
            // rather than null.
            get { return this.Command != null ? this.Command.ClickHowMode : ClickHowModes.Normal; }
        }

        public ImageCommandKind Mode { get { return this.Command != null ? this.Command.Mode : ImageCommandKind.None; } }
        public string Image { get { return this.Command != null ? this.Command.Image : string.Empty; } }
        /// <summary>
        /// TypedValue exposes the command's Value under a different name, and Reset raises it by
        /// that name.
        /// </summary>
        public string TypedValue { get { return this.Command != null ? this.Command.Value : string.Empty; } }

        public RelayCommand OpenConfidenceLevelCommand { get; set; }

        public event EventHandler<ImageCommandViewModelEventArgs> ConfidenceLevelRequested;
    }

    [DebuggerDisplay("LimitSearchAreaCommand")]
    public class LimitSearchAreaCommandViewModel : RecordCommandViewModel<LimitSearchAreaCommand>
    {
        public LimitSearchAreaCommandViewModel(LimitSearchAreaCommand command)
            : base(command)
        {
            this.WaitSince = new TimeSpan();
            // Same wiring as the image step; only the event args type differs.
            this.OpenConfidenceLevelCommand = new RelayCommand(this.RaiseConfidenceLevelRequested);
        }

        public override void Reset()
        {
            base.Reset();

            // Only Image is raised here. Mode and TypedValue are not re-announced after a reset.
            this.RaisePropertyChanged("Image");
        }

        private void RaiseConfidenceLevelRequested()
        {
            if (this.ConfidenceLevelRequested != null) this.ConfidenceLevelRequested(this, new LimitSearchAreaCommandViewModelEventArgs(this.Command));
        }

        /// <summary>
        /// Unlike Image, Mode dereferences Command without a null check.
        /// </summary>
        public LimitSearchAreaCommandMode Mode { get { return this.Command.LimitSearchAreaMode; } }
        public string Image { get { return this.Command != null ? this.Command.Image : string.Empty; } }
        /// <summary>
        /// A constant empty string, so a binding on TypedValue always finds a property on this
        /// type.
        /// </summary>
        public string TypedValue { get { return ""; } }

        public RelayCommand OpenConfidenceLevelCommand { get; set; }

        public event EventHandler<LimitSearchAreaCommandViewModelEventArgs> ConfidenceLevelRequested;
    }

    [DebuggerDisplay("MouseMoveCommand")]
    public class MouseMoveCommandViewModel : RecordCommandViewModel<MouseMoveCommand>
    {
        public MouseMoveCommandViewModel(MouseMoveCommand command)
            : base(command)
        {
            this.WaitSince = new TimeSpan();
            this.OpenConfidenceLevelCommand = new RelayCommand(this.RaiseConfidenceLevelRequested);
        }

        public override void Reset()
        {
            base.Reset();

            this.RaisePropertyChanged("Mode");
            // Raising Mode changes nothing because it is constant. TypedValue is not raised, so a
            // changed MoveMode appears only when the view reads it again.
            this.RaisePropertyChanged("Image");
        }

        private void RaiseConfidenceLevelRequested()
        {
            if (this.ConfidenceLevelRequested != null) this.ConfidenceLevelRequested(this, new MouseMoveCommandViewModelEventArgs(this.Command));
        }

        /// <summary>
        /// Always reports Move so the shared row template can show this step. TypedValue shows
        /// the move mode.
        /// </summary>
        public ImageCommandKind Mode { get { return ImageCommandKind.Move; } }
        public string Image { get { return this.Command != null ? this.Command.Image : string.Empty; } }
        /// <summary>
        /// Shows the enum member's name as produced by ToString.
        /// </summary>
        public string TypedValue { get { return this.Command.MoveMode.ToString(); } }

        public RelayCommand OpenConfidenceLevelCommand { get; set; }

        public event EventHandler<MouseMoveCommandViewModelEventArgs> ConfidenceLevelRequested;
    }

    [DebuggerDisplay("DragDropCommand")]
    public class DragDropCommandViewModel : RecordCommandViewModel<DragDropCommand>
    {
        public DragDropCommandViewModel(DragDropCommand command)
            : base(command)
        {
            this.WaitSince = new TimeSpan();
            this.OpenConfidenceLevelCommand = new RelayCommand(this.RaiseConfidenceLevelRequested);
        }

        public override void Reset()
        {
            base.Reset();

            // Both images are raised because either end of the drag may have changed.
            this.RaisePropertyChanged("Image1");
            this.RaisePropertyChanged("Image2");
        }

        private void RaiseConfidenceLevelRequested()
        {
            if (this.ConfidenceLevelRequested != null) this.ConfidenceLevelRequested(this, new DragDropCommandViewModelEventArgs(this.Command));
        }

        /// <summary>
        /// A drag has a source image and a target image, so Reset raises changes for both.
        /// </summary>
        public string Image1 { get { return this.Command != null ? this.Command.Image1 : string.Empty; } }
        public string Image2 { get { return this.Command != null ? this.Command.Image2 : string.Empty; } }
        /// <summary>
        /// Empty, like the limit-search-area step, because a drag carries no typed value.
        /// </summary>
        public string TypedValue { get { return ""; } }

        public RelayCommand OpenConfidenceLevelCommand { get; set; }

        public event EventHandler<DragDropCommandViewModelEventArgs> ConfidenceLevelRequested;
    }

    /// <summary>
    /// Carries the command whose confidence level is to be edited.
    /// </summary>
    public class ImageCommandViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the given reference as is; null is accepted.
        /// </summary>
        public ImageCommandViewModelEventArgs(ImageCommand command)
        {
            this.Command = command;
        }

        public ImageCommand Command { get; private set; }
    }

    public class LimitSearchAreaCommandViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Same shape as ImageCommandViewModelEventArgs, typed for the limit-search-area command.
        /// </summary>
        public LimitSearchAreaCommandViewModelEventArgs(LimitSearchAreaCommand command)
        {
            this.Command = command;
        }

        public LimitSearchAreaCommand Command { get; private set; }
    }

    public class MouseMoveCommandViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Typed for the mouse-move command, so handlers need no cast.
        /// </summary>
        public MouseMoveCommandViewModelEventArgs(MouseMoveCommand command)
        {
            this.Command = command;
        }

        public MouseMoveCommand Command { get; private set; }
    }

    public class DragDropCommandViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Typed for the drag-drop command; its Command is read-only after construction.
        /// </summary>
        public DragDropCommandViewModelEventArgs(DragDropCommand command)
        {
            this.Command = command;
        }

        public DragDropCommand Command { get; private set; }
    }
}
