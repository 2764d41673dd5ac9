using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;

namespace Cef.MyRecorder.Pipe.Client
{
    [DebuggerDisplay("PipeName = {PipeName}")]
    class RecorderPipeContext
    {
        public RecorderPipeContext()
        {
            // Concurrent collections let one thread queue requests while another stores replies.
            Requests = new ConcurrentQueue<RecorderPipeRequest>();
            Responses = new ConcurrentDictionary<RecorderPipeRequest, string>();
        }

        public string AppPath { get; set; }
        public Process ServerProcess { get; set; }
        public bool WasServerProcessRunning { get; set; }
        public NamedPipeClientStream PipeStream { get; set; }
        /// <summary>
        /// Opened means only that a helper process is set, not that PipeStream is connected.
        /// </summary>
        public bool IsOpened => ServerProcess != null;
        public string PipeName { get; set; }
        public string CmdLine { get; set; }
        public ConcurrentQueue<RecorderPipeRequest> Requests { get; private set; }
        public ConcurrentDictionary<RecorderPipeRequest, string> Responses { get; private set; }
    }

    [DebuggerDisplay("Command = {Command}")]
    class RecorderPipeRequest
    {
        public string Command { get; set; }
        public string Parameter { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecorderPipeRequest;
            if (other == null)
            {
                return false;
            }
            // Value equality lets a fresh request with the same Command and Parameter look up the
            // reply stored in Responses.
            return other.Command == Command && other.Parameter == Parameter;
        }

        public override int GetHashCode()
        {
            // A null Command throws here, so a request with no Command cannot be hashed or used as
            // a Responses key; a null Parameter hashes the same as an empty one.
            return Command.GetHashCode() ^ (Parameter ?? string.Empty).GetHashCode();
        }
    }
}
