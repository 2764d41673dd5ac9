using System;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Keyboard events args
    /// </summary>
    public class BrowserTabKeyboardEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the key code.
        /// </summary>
        /// <value>
        /// The key code.
        /// </value>
        public int KeyCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [control key].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [control key]; otherwise, <c>false</c>.
        /// </value>
        public bool ControlKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [shift key].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [shift key]; otherwise, <c>false</c>.
        /// </value>
        public bool ShiftKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [alt key].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [alt key]; otherwise, <c>false</c>.
        /// </value>
        public bool AltKey { get; set; }
    }
}
