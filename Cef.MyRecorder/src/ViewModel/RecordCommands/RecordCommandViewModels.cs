/*
 * Gives the command list one small view model for each remaining record command type; each wraps
 * its command through the generic base and exposes one display value. Every getter checks Command
 * for null first and then returns an empty string, or zero for the delay, so a view model built
 * without a command still binds without errors.
 */
using System.Windows.Forms;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel.RecordCommands
{
    // Read-only views of the remaining command types for the command list; like the other command
    // view models, each gives an empty value when there is no command.

    public class WindowSizeCommandViewModel : RecordCommandViewModel<WindowSizeCommand>
    {
        public WindowSizeCommandViewModel(WindowSizeCommand command) : base(command) { }

        /// <summary>
        /// Shows the browser size as width x height; for example, a 1024 by 768 command reads
        /// "1024x768".
        /// </summary>
        public string Value { get { return Command != null ? string.Format("{0}x{1}", Command.BrowserWidth, Command.BrowserHeight) : string.Empty; } }
    }

    public class SelectboxCommandViewModel : RecordCommandViewModel<SelectboxCommand>
    {
        public SelectboxCommandViewModel(SelectboxCommand command) : base(command) { }

        public string Value { get { return Command != null ? Command.Value : string.Empty; } }
    }

    public class TypeCharCommandViewModel : RecordCommandViewModel<TypeCharCommand>
    {
        public TypeCharCommandViewModel(TypeCharCommand command) : base(command) { }

        /// <summary>
        /// The key with its modifiers, e.g. "Ctrl+A".
        /// </summary>
        public string Text
        {
            get
            {
                if (Command == null) return string.Empty;
                // KeyCode is cast to the Windows Forms Keys enum, so the text is the enum member's
                // name, and a code with no named member prints as its number.
                var text = ((Keys)Command.KeyCode).ToString();
                // Each modifier is prefixed in turn, so the last one added ends up first: with all
                // three set the result reads "Ctrl+Alt+Shift+" followed by the key name.
                if (Command.ShiftKeyPressed) text = "Shift+" + text;
                if (Command.AltKeyPressed) text = "Alt+" + text;
                if (Command.ControlKeyPressed) text = "Ctrl+" + text;
                return text;
            }
        }
    }

    public class TypeTextCommandViewModel : RecordCommandViewModel<TypeTextCommand>
    {
        public TypeTextCommandViewModel(TypeTextCommand command) : base(command) { }

        public string Text { get { return Command != null ? Command.Text : string.Empty; } }
    }

    public class JavascriptCommandViewModel : RecordCommandViewModel<JavascriptCommand>
    {
        public JavascriptCommandViewModel(JavascriptCommand command) : base(command) { }

        public string Text { get { return Command != null ? Command.JS : string.Empty; } }
    }

    public class ScreenshotCommandViewModel : RecordCommandViewModel<ScreenshotCommand>
    {
        public ScreenshotCommandViewModel(ScreenshotCommand command) : base(command) { }

        public string File { get { return Command != null ? Command.File : string.Empty; } }
    }

    public class SelectFileToUploadCommandViewModel : RecordCommandViewModel<SelectFileToUploadCommand>
    {
        public SelectFileToUploadCommandViewModel(SelectFileToUploadCommand command) : base(command) { }

        public string File { get { return Command != null ? Command.File : string.Empty; } }
    }

    public class WaitCommandViewModel : RecordCommandViewModel<WaitCommand>
    {
        public WaitCommandViewModel(WaitCommand command) : base(command) { }

        /// <summary>
        /// The property is an int, so a missing command reads 0 rather than an empty value.
        /// </summary>
        public int Delay { get { return Command != null ? Command.Delay : 0; } }
    }

    public class TabCommandViewModel : RecordCommandViewModel<TabCommand>
    {
        public TabCommandViewModel(TabCommand command) : base(command) { }

        public string Url { get { return Command != null ? Command.Url : string.Empty; } }
    }
}
