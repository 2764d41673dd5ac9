/*
 * Exposes the Name and Value of a ParameterCommand for binding. With no command, Name falls back
 * to "PARAMETER" and Value to a boxed 0; the cast to object gives both branches one type.
 */
using System.Diagnostics;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    [DebuggerDisplay("ParameterCommand")]
    public class ParameterCommandViewModel : RecordCommandViewModel<ParameterCommand>
    {
        public ParameterCommandViewModel(ParameterCommand command)
            : base(command)
        {
        }

        public string Name
        {
            get { return Command != null ? Command.Name : "PARAMETER"; }
        }

        public object Value
        {
            get { return Command != null ? (object)Command.Value : 0; }
        }
    }
}
