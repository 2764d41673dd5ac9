/*
 * Passes each key release in the embedded browser to KeyPressed subscribers, with Control, Shift
 * and Alt state read from the CEF modifier flags, while both callbacks return false so every key
 * still reaches the browser.
 */
using CefSharp;
using System;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Browser navigate control keyboard handler
    /// </summary>
    public class BrowserTabKeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// Occurs when [key pressed].
        /// </summary>
        public event EventHandler<BrowserTabKeyboardEventArgs> KeyPressed;

        public bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            // Only KeyUp raises the event, so a held key gives one notification on release; each
            // modifier is a masked flag test, so Ctrl+Shift+S sets ControlKey and ShiftKey true
            // and AltKey false.
            if (type == KeyType.KeyUp)
                this.RaiseKeyPressed(new BrowserTabKeyboardEventArgs() { KeyCode = windowsKeyCode, ControlKey = (modifiers & CefEventFlags.ControlDown) == CefEventFlags.ControlDown, ShiftKey = (modifiers & CefEventFlags.ShiftDown) == CefEventFlags.ShiftDown, AltKey = (modifiers & CefEventFlags.AltDown) == CefEventFlags.AltDown });
            return false;
        }

        public bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            return false;
        }

        /// <summary>
        /// Raises the <see cref="E:KeyPressed" /> event.
        /// </summary>
        /// <param name="args">The <see cref="BrowserTabKeyboardEventArgs"/> instance containing the event data.</param>
        public void RaiseKeyPressed(BrowserTabKeyboardEventArgs args)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null reference.
            var handler = KeyPressed;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
