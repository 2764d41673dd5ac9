using Cef.Replay.Model;
using GalaSoft.MvvmLight;

namespace Cef.Desktop.ViewModel
{
    /// <summary>
    /// A view of one recorded command.
    /// </summary>
    public class RecordCommandViewModel<T> : ViewModelBase where T : IRecordCommand
    {
        public RecordCommandViewModel(T command)
        {
            Command = command;
        }

        public T Command { get; set; }
    }
}
