/*
 * State for one recorder instance: its process, its pipe, and the request queue and reply table
 * shared between callers and that instance's PipeThread.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;

namespace Cef.MyRecorder.Pipe.Client
{
    [DebuggerDisplay("PipeName = {PipeName}")]
    class RecorderPipeContext
    {
        public string AppPath { get; set; }
        public Process ServerProcess { get; set; }
        /// <summary>
        /// True marks an attached server, which Close sends no command and cleanup never kills.
        /// </summary>
        public bool WasServerProcessRunning { get; set; }
        public NamedPipeClientStream PipeStream { get; set; }
        /// <summary>
        /// True once any process is attached or started; SetupContext then skips starting one.
        /// </summary>
        public bool IsOpened { get { return ServerProcess != null; } }

        public string PipeName { get; set; }
        public string CmdLine { get; set; }
        public ConcurrentQueue<RecorderPipeRequest> Requests { get; private set; }
        public ConcurrentDictionary<RecorderPipeRequest, string> Responses { get; private set; }

        public RecorderPipeContext()
        {
            Requests = new ConcurrentQueue<RecorderPipeRequest>();
            Responses = new ConcurrentDictionary<RecorderPipeRequest, string>();
        }
    }
}
