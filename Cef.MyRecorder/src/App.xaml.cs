using System;
using System.Windows;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;
using CefSharp.Wpf;

namespace Cef.MyRecorder
{
    /// <summary>
    /// Starts the recorder: services, working folders and startup settings, then the main window.
    /// It serves the scripting API until it exits: on the pipe given as "-p &lt;pipe&gt; [cmdline]"
    /// (by the scripting API client), else on a pipe of its own.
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

            // Without -p the server makes its own pipe name, which a script attaches to.
            var pipeIndex = Array.IndexOf(e.Args, "-p");
            _pipeServer = new RecorderPipeServer(pipeIndex >= 0 && pipeIndex + 1 < e.Args.Length ? e.Args[pipeIndex + 1] : null);

            // The browser engine starts with the saved proxy and user agent, before the first browser.
            var settings = new CefSettings();
            if (configuration.GetSetting("UseStandardUserAgent").ToLower() != "true")
                settings.UserAgent = configuration.GetSetting("UserAgent");
            if (configuration.GetSetting("UseNoProxy").ToLower() != "true")
                settings.CefCommandLineArgs.Add("proxy-server", configuration.GetSetting("ProxyIP") + ":" + configuration.GetSetting("ProxyPort"));
            CefSharp.Cef.Initialize(settings);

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
