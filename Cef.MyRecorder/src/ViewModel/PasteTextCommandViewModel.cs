/*
 * Exposes the Text of a PasteTextCommand for binding, with an empty string when the command is
 * null.
 */
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
	public class PasteTextCommandViewModel : RecordCommandViewModel<PasteTextCommand>
	{
		public PasteTextCommandViewModel(PasteTextCommand command)
			: base(command)
		{
		}

		public string Text
		{
			get { return Command != null ? Command.Text : string.Empty; }
		}
	}
}
