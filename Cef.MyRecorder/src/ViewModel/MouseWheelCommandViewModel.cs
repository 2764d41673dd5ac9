/*
 * Adds the wheel Delta of the wrapped mouse command, which is 0 when there is no command.
 */
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
	public class MouseWheelCommandViewModel : MouseCommandViewModel
	{
		public MouseWheelCommandViewModel(MouseCommand command)
			: base(command)
		{
		}

		public int? Delta
		{
			get { return Command != null ? Command.Delta : 0; }
		}
	}
}
