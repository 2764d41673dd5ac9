using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cef.MyRecorder.Control
{
    /// <summary>
    /// Hosts the browser of the main window and tells when the browser takes or releases the
    /// mouse capture.
    /// </summary>
    public class BrowserTabControl : ContentControl
    {
        public event EventHandler BrowserMouseCaptureChanged;

        public BrowserTabControl()
        {
            AddHandler(Mouse.GotMouseCaptureEvent, new MouseEventHandler((s, a) => RaiseBrowserMouseCaptureChanged()), true);
            AddHandler(Mouse.LostMouseCaptureEvent, new MouseEventHandler((s, a) => RaiseBrowserMouseCaptureChanged()), true);
        }

        private void RaiseBrowserMouseCaptureChanged()
        {
            BrowserMouseCaptureChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
