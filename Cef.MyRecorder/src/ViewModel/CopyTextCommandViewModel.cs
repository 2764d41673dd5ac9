/*
 * Wraps a CopyTextCommand for display and exposes its Text, or an empty string when no command is
 * attached.
 */
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    public class CopyTextCommandViewModel : RecordCommandViewModel<CopyTextCommand>
    {
        public CopyTextCommandViewModel(CopyTextCommand command)
            : base(command)
        {
        }

        public string Text { get { return this.Command != null ? this.Command.Text : string.Empty; } }

    }
}
