/*
 * Carries the page area a replayed command acts on, with that command, to DrawElement handlers
 * that outline it.
 */
using System.Windows;
using Cef.Replay.Model;

namespace Cef.Replay.Engine.Wpf
{
    public class DrawElementEventArgs
    {
        /// <summary>
        /// Command stays null with this constructor.
        /// </summary>
        public DrawElementEventArgs(Rect rect)
        {
            Rect = rect;
        }

        public DrawElementEventArgs(Rect rect, IRecordCommand command)
        {
            this.Rect = rect;
            this.Command = command;
        }

        public Rect Rect { get; private set; }

        public IRecordCommand Command { get; private set; }
    }
}
