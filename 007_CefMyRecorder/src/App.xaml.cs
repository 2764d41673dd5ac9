using System;
using System.Windows;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;

namespace Cef.MyRecorder
{
    /// <summary>
    /// Starts the recorder: services, working folders and startup settings, then the main window.
    /// Started as "-p &lt;pipe&gt; [cmdline]" (by the scripting API client) it also serves the
    /// scripting API on that pipe until it exits.
    /// </summary>
    public partial class App : Application
    {
        private RecorderPipeServer _pipeServer;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var configuration = new ApplicationConfigurationService();
            ServiceLocator.ApplicationConfigurationService = configuration;
            ServiceLocator.LoggingService = new LoggingService();
            ServiceLocator.WindowService = new WindowService();
            ServiceLocator.HotkeyService = new HotkeyService();

            configuration.CheckAndCreateDirectories();
            // Also sets the edition and the days since installation.
            var startupPageUrl = configuration.GetStartupPageUrl();
            configuration.GetDownloadDirectory();

            var pipeIndex = Array.IndexOf(e.Args, "-p");
            if (pipeIndex >= 0 && pipeIndex + 1 < e.Args.Length)
            {
                _pipeServer = new RecorderPipeServer(e.Args[pipeIndex + 1]);
            }

            var window = new SingleInstanceRecordWindow();
            MainWindow = window;
            ((SingleInstanceRecordViewModel)window.DataContext).Address = startupPageUrl;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A replay still running is stopped first, so a waiting script hears of it.
            ViewModelLocator.Cleanup();
            _pipeServer?.Dispose();
            base.OnExit(e);
        }
    }
}
