/*
 * Exposes the target Url of a NavigateCommand for display, giving an empty string when no command
 * is set.
 */
using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
	[DebuggerDisplay("NavigateCommand")]
    public class NavigateCommandViewModel : RecordCommandViewModel<NavigateCommand>
	{
        public NavigateCommandViewModel(NavigateCommand command)
			: base(command)
		{
		}

		public string Url
		{
			get { return Command != null ? Command.Url : string.Empty; }
		}
    }
}
