// Stand-in for Gma.UserActivityMonitor's global keyboard hook (a device, not rebuilt here): the
// event can be subscribed to, and nothing raises it.
namespace Gma.UserActivityMonitor
{
    public delegate void HookManagerKeyEventHandler(object sender, HookManagerKeyEventArgs e);

    public class HookManagerKeyEventArgs
    {
        public bool AltKey { get; set; }
        public bool ControlKey { get; set; }
        public bool ShiftKey { get; set; }
        public int KeyCode { get; set; }
    }

    public static class HookManager
    {
        public static event HookManagerKeyEventHandler KeyUp;
    }
}
