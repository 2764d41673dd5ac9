/*
 * Plays recorded commands by type. The base engine's timer hands each command to PlayCommand,
 * which tries it as each known command class in turn and passes the result to one virtual handler
 * per class. A handler gets null unless the command is of its type, and then returns at its guard.
 * The handlers here do no more than that null check, so a derived class overrides the ones it
 * needs to act on.
 */
using Cef.Replay.Model;

namespace Cef.Replay.Engine
{
    public class ConsoleReplayEngine : ReplayEngine
    {
        /// <summary>
        /// Leaves Record unset, so the start methods return at once until a record is assigned.
        /// </summary>
        public ConsoleReplayEngine() : base()
        {
        }

        /// <summary>
        /// The base copies the record's commands into its play array, so Start can run at once.
        /// </summary>
        public ConsoleReplayEngine(IRecord record) : base(record)
        {
        }

        /// <summary>
        /// Receives a command from PlayCommand only when it is a ParameterCommand; for any other
        /// type the cast yields null and this returns at once.
        /// </summary>
        protected virtual void PlayParameterCommand(ParameterCommand parameterCommand)
        {
            if (parameterCommand == null)
                return;
        }

        protected virtual void PlayDownloadCommand(DownloadCommand downloadCommand)
        {
            if (downloadCommand == null)
                return;
        }

        protected virtual void PlayImageCommand(ImageCommand imageCommand)
        {
            if (imageCommand == null)
                return;
        }

        protected virtual void PlayLimitSearchAreaCommand(LimitSearchAreaCommand limitSearchAreaCommand)
        {
            if (limitSearchAreaCommand == null)
                return;
        }

        protected virtual void PlayMouseMoveCommand(MouseMoveCommand mouseMoveCommand)
        {
            if (mouseMoveCommand == null)
                return;
        }

        protected virtual void PlayDragDropCommand(DragDropCommand dragDropCommand)
        {
            if (dragDropCommand == null)
                return;
        }

        /// <summary>
        /// Called for every command; only a SelectboxCommand gets past the guard.
        /// </summary>
        protected virtual void PlaySetSelectboxCommand(SelectboxCommand setSelectboxCommand)
        {
            if (setSelectboxCommand == null)
                return;

            if (setSelectboxCommand.X != null)
            {
            }
        }

        protected virtual void PlayMouseCommand(MouseCommand mouseCommand)
        {
            if (mouseCommand == null)
                return;
        }

        protected virtual void PlayNavigateCommand(NavigateCommand navigateCommand)
        {
            if (navigateCommand == null)
                return;
        }

        protected virtual void PlayScreenshotCommand(ScreenshotCommand screenshotCommand)
        {
            if (screenshotCommand == null)
                return;
        }

        protected virtual void PlayWindowSizeCommand(WindowSizeCommand windowCommand)
        {
            if (windowCommand == null)
                return;
        }

        protected virtual void PlayTypeCharCommand(TypeCharCommand typeCommand)
        {
            if (typeCommand == null)
                return;
        }

        protected virtual void PlayTypeTextCommand(TypeTextCommand typeCommand)
        {
            if (typeCommand == null)
                return;
        }

        protected virtual void PlayJavascriptCommand(JavascriptCommand javascriptCommand)
        {
            if (javascriptCommand == null)
                return;
        }

        protected virtual void PlayCopyTextCommand(CopyTextCommand command)
        {
            if (command == null)
                return;
        }

        protected virtual void PlayPasteTextCommand(PasteTextCommand command)
        {
            if (command == null)
                return;
        }

        protected virtual void PlayTabCommand(TabCommand command)
        {
            if (command == null)
                return;
        }

        /// <summary>
        /// Runs from the base timer handler on a thread-pool thread, and never for a WaitCommand,
        /// which the base handles itself. Each as-cast yields null for a type that does not match,
        /// so all handlers are called in this fixed order. A command whose class derives from
        /// several of these types reaches each matching handler in turn.
        /// </summary>
        protected override void PlayCommand(IRecordCommand command)
        {
            if (!IsCommandSupported(command))
                return;

            PlayParameterCommand(command as ParameterCommand);
            PlayDownloadCommand(command as DownloadCommand);
            PlayImageCommand(command as ImageCommand);
            PlayLimitSearchAreaCommand(command as LimitSearchAreaCommand);
            PlayDragDropCommand(command as DragDropCommand);
            PlayMouseMoveCommand(command as MouseMoveCommand);
            PlaySetSelectboxCommand(command as SelectboxCommand);
            // Keeps a SelectboxCommand away from PlayMouseCommand, so even if its class derives
            // from MouseCommand it is handled only as a selectbox.
            if (!(command is SelectboxCommand))
                PlayMouseCommand(command as MouseCommand);
            PlayNavigateCommand(command as NavigateCommand);
            PlayScreenshotCommand(command as ScreenshotCommand);
            PlayWindowSizeCommand(command as WindowSizeCommand);
            PlayTypeCharCommand(command as TypeCharCommand);
            PlayTypeTextCommand(command as TypeTextCommand);
            PlayJavascriptCommand(command as JavascriptCommand);
            PlayCopyTextCommand(command as CopyTextCommand);
            PlayPasteTextCommand(command as PasteTextCommand);
            PlayTabCommand(command as TabCommand);
        }

        /// <summary>
        /// Accepts every command as written, so PlayCommand never returns early here.
        /// </summary>
        private bool IsCommandSupported(IRecordCommand command)
        {
            return true;
        }
    }
}
