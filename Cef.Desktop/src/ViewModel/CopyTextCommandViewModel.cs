/*
 * Exposes the wrapped CopyTextCommand's Text to the view, returning an empty string instead of
 * throwing when no command is set.
 */
using Cef.Replay.Model;

namespace Cef.Desktop.ViewModel
{
    public class CopyTextCommandViewModel : RecordCommandViewModel<CopyTextCommand>
    {
        public CopyTextCommandViewModel(CopyTextCommand command)
            : base(command)
        {

        }

        public string Text
        {
            get
            {
                if (Command == null)
                {
                    return string.Empty;
                }
                return Command.Text;
            }
        }

    }

}
