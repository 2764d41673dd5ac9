/*
 * Carries a detected mouse event's Position, Button number and Delta to subscribers.
 */
using System;
using System.Windows;

namespace Cef.Desktop.ViewModel
{
    public class DesktopMouseEventArgs : EventArgs
    {
        public Point Position { get; set; }

        public int Button { get; set; }

        public int Delta { get; set; }
    }
}
