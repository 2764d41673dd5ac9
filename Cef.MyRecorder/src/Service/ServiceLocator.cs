namespace Cef.MyRecorder.Service
{
    /// <summary>
    /// The program's services, created once at start (App.OnStartup).
    /// </summary>
    public static class ServiceLocator
    {
        public static ILoggingService LoggingService { get; set; }

        public static IApplicationConfigurationService ApplicationConfigurationService { get; set; }

        public static IWindowService WindowService { get; set; }

        public static IHotkeyService HotkeyService { get; set; }
    }
}
