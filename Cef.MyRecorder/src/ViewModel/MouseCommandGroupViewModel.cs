using System.Collections.ObjectModel;
using System.Linq;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
	public class MouseCommandGroupViewModel : RecordCommandViewModel<MouseCommand>
	{
		public MouseCommandGroupViewModel(MouseCommand firstCommand)
			: base(firstCommand)
		{
			GroupedCommands = new ObservableCollection<MouseCommand>();
			GroupedCommands.Add(firstCommand);
		}

		public MouseCommandKind Mode
		{
			get
			{
				// Constructor seeds the group with its first command. Mode falls back to None
				// only if the list is later emptied.
				return GroupedCommands.Any()
						   ? GroupedCommands[0].Mode
						   : MouseCommandKind.None;
			}
		}

		public ObservableCollection<MouseCommand> GroupedCommands { get; private set; }
	}
}
