namespace Cef.Desktop.Service
{
    /// <summary>
    /// The services the desktop overlay's view models call.
    /// </summary>
    public static class DesktopServiceLocator
    {
        public static ApplicationConfigurationService ApplicationConfigurationService { get; } = new ApplicationConfigurationService();

        public static WindowService WindowService { get; } = new WindowService();

        public static LoggingService LoggingService { get; } = new LoggingService();
    }
}
