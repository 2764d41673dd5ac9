using Cef.MyRecorder.ViewModel;

namespace Cef.MyRecorder.Service
{
    public delegate void HotkeyExecutedDelegate(object sender, HotkeyMacro macro);

    public interface IHotkeyService
    {
        event HotkeyExecutedDelegate HotkeyExecuted;

        /// <summary>
        /// Reads the shortcuts again from the settings.
        /// </summary>
        void ResetConfiguration();
    }
}
