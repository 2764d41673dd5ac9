/*
 * Keeps an ordered list of recorded commands with no duplicates, and raises an event for each
 * command added or removed so listeners can mirror the list. Derived classes turn that list into
 * an IRecord through CreateRecord. A parameter dictionary sits alongside it for callers to fill;
 * nothing here reads it.
 */
using Cef.Replay.Model;
using System;
using System.Collections.Generic;

namespace Cef.Replay.Engine
{
    public abstract class RecordEngine : IRecordEngine
    {
        public event EventHandler<RecordEngineEventArgs> CommandRecorded;
        public event EventHandler<RecordEngineEventArgs> CommandRemoved;

        private Dictionary<string, object> _parameters = new Dictionary<string, object>(0);
        /// <summary>
        /// Derived classes can reach the list directly, but changes made that way raise no events.
        /// </summary>
        protected List<IRecordCommand> _commands = new List<IRecordCommand>(0);

        protected RecordEngine()
        {
        }

        public abstract IRecord CreateRecord();

        /// <summary>
        /// Null, or an instance already in the list by Equals, is ignored, so each command appears
        /// once and CommandRecorded fires only for a real addition.
        /// </summary>
        public virtual void RecordCommand(IRecordCommand command)
        {
            if (command == null || _commands.Contains(command))
                return;

            _commands.Add(command);

            RaiseCommandRecorded(new RecordEngineEventArgs(command));
        }

        /// <summary>
        /// Null or an absent command is ignored, so CommandRemoved fires only when something was
        /// removed.
        /// </summary>
        public virtual void RemoveCommand(IRecordCommand command)
        {
            if (command == null || !_commands.Contains(command))
                return;

            _commands.Remove(command);

            RaiseCommandRemoved(new RecordEngineEventArgs(command));
        }

        public virtual void ClearCommands()
        {
            // Iterates over a copy, because removing from the list being enumerated would throw;
            // one CommandRemoved fires per command, in list order.
            foreach (IRecordCommand command in _commands.ToArray())
            {
                _commands.Remove(command);

                RaiseCommandRemoved(new RecordEngineEventArgs(command));
            }
        }

        protected void RaiseCommandRecorded(RecordEngineEventArgs args)
            => CommandRecorded?.Invoke(this, args);

        protected void RaiseCommandRemoved(RecordEngineEventArgs args)
            => CommandRemoved?.Invoke(this, args);


        /// <summary>
        /// Exposes the live list rather than a snapshot, so enumerating it while commands are
        /// recorded throws.
        /// </summary>
        public IEnumerable<IRecordCommand> Commands
            => _commands;

        public int CommandCount
            => _commands.Count;

        public Dictionary<string, object> Parameters => _parameters;

        /// <summary>
        /// A read out of range gives null instead of throwing: index 3 of a three-command list
        /// returns null. The setter indexes the list directly, so it throws out of range and raises
        /// no event.
        /// </summary>
        public IRecordCommand this[int index]
        {
            get => (index >= 0 && index < _commands.Count) ? _commands[index] : null;
            set => _commands[index] = value;
        }
    }

    public class RecordEngineEventArgs
    {
        public RecordEngineEventArgs(IRecordCommand command)
        {
            Command = command;
        }

        public IRecordCommand Command { get; private set; }
    }

    public interface IRecordEngine
    {
        event EventHandler<RecordEngineEventArgs> CommandRecorded;
        event EventHandler<RecordEngineEventArgs> CommandRemoved;

        Dictionary<string, object> Parameters { get; }

        IEnumerable<IRecordCommand> Commands { get; }
        int CommandCount { get; }

        void RecordCommand(IRecordCommand command);

        void RemoveCommand(IRecordCommand command);

        void ClearCommands();

        IRecord CreateRecord();
    }
}
