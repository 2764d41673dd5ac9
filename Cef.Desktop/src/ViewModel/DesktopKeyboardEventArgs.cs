using System;

namespace Cef.Desktop.ViewModel
{
    /// <summary>
    /// 探测到的用户键盘输入
    /// </summary>
    public class DesktopKeyboardEventArgs : EventArgs
    {
        /// <summary>
        /// 虚拟键码
        /// </summary>
        public int KeyCode { get; set; }

        /// <summary>
        /// Ctrl键被按下
        /// </summary>
        public bool ControlKey { get; set; }

        /// <summary>
        /// Shift键被按下
        /// </summary>
        public bool ShiftKey { get; set; }

        /// <summary>
        /// Alt键被按下
        /// </summary>
        public bool AltKey { get; set; }
    }
}
