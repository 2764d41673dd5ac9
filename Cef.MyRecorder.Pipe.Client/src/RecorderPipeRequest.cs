/*
 * Request with value equality, so a caller can find the reply PipeThread stored using the same or
 * an equal instance.
 */
using System.Diagnostics;

namespace Cef.MyRecorder.Pipe.Client
{
    [DebuggerDisplay("Command = {Command}")]
    internal class RecorderPipeRequest
    {
        public string Command { get; set; }
        public string Parameter { get; set; }

        public override bool Equals(object obj)
        {
            var request = obj as RecorderPipeRequest;
            if (request == null)
            {
                return false;
            }

            return (request.Command == Command) && (request.Parameter == Parameter);         
        }

        /// <summary>
        /// Matches Equals: a null Parameter hashes like an empty one. Command must be non-null, or
        /// hashing throws.
        /// </summary>
        public override int GetHashCode()
        {
            return Command.GetHashCode() ^ (Parameter??string.Empty).GetHashCode();            
        }
    }
}
