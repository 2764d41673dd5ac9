/*
 * Exposes the mode and coordinates of a MouseCommand for binding. Without a command, Mode is None
 * and X and Y are 0 rather than null.
 */
using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
	[DebuggerDisplay("MouseCommand")]
	public class MouseCommandViewModel : RecordCommandViewModel<MouseCommand>
	{
		public MouseCommandViewModel(MouseCommand command)
			: base(command)
		{
		}

		public MouseCommandKind Mode
		{
			get { return Command != null ? Command.Mode : MouseCommandKind.None; }
		}

		public int? X
		{
			get { return Command != null ? Command.X : 0; }
		}

		public int? Y
		{
			get { return Command != null ? Command.Y : 0; }
		}
	}
}
