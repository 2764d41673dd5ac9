/*
 * Contract for a saved recording: its file location, its creation date and its sequence of
 * commands.
 */
using System;
using System.Collections.Generic;

namespace Cef.Replay.Model
{
    public interface IRecord
    {
        string Filepath { get; set; }

        DateTime CreationDate { get; set; }

        IEnumerable<IRecordCommand> Commands { get; set; }
    }
}
