/*
 * Backs the application settings window: the constructor copies each stored setting from the
 * configuration service into backing fields, the bound properties let the view edit them, and
 * ApplyAndClose writes them all back and closes. Proxy and user-agent setters raise flags so the
 * apply step can warn that those settings take effect only after a restart. The directory pickers
 * store folders under the user document directory as relative paths. Hotkey selectors are built
 * from the stored shortcuts and the record names the record watcher lists, and the auto-start
 * choice is mirrored into the current user's Windows Run key both on load and on apply.
 */
using Cef.Replay.Engine.Wpf;
using CefImaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;

namespace Cef.MyRecorder.ViewModel
{
    public class ApplicationConfigurationViewModel : ClosableViewModel
    {
        #region vars

        /// <summary>
        /// Set to true by any call to a proxy property setter, even one that stores the same value,
        /// and read only in ApplyAndClose to pick the restart notice; the constructor writes
        /// backing fields directly, so loading never sets it.
        /// </summary>
        private bool isProxyChanged = false;
        /// <summary>
        /// Same rule as isProxyChanged, for UseStandardUserAgent and UserAgent.
        /// </summary>
        private bool isUserAgentChanged = false;

        private bool _changesMade;

        private string _saveDirectory;
        private string _imageDirectory;
        private string _downloadDirectory;
        /// <summary>
        /// Held in whole seconds for the view, while the configuration stores milliseconds.
        /// </summary>
        private int _findImageTimeout;
        private RecordRecordingMode _defaultRecordingMode;
        private bool _loggingEnabled;
        private bool _showUserMovementsOnReplay;
        private WpfReplayEngineReplaySpeed _replaySpeed;

        private bool _useNoProxy;
        private string _proxyIP;
        private int _proxyPort;
        private string _proxyUsername;
        private string _proxyPassword;

        private bool _useStandardUserAgent;
        private string _userAgent;

        private bool _hideCommandWindowOnreplay;

        private HotkeySelectorViewModel _showHideAppHotkeyControl;

        private bool _autoStart;

        private bool _saveScreenshots;

        #endregion

        /// <summary>
        /// RecordWatcher has to be created before the hotkey loop below, which reads its
        /// AvailableRecords.
        /// </summary>
        public ApplicationConfigurationViewModel()
        {
            //commands
            ApplyCommand = new RelayCommand(ApplyAndClose);
            TestProxyCommand = new RelayCommand(TestProxy);

            OpenSelectSaveDirectoryDialogCommand = new RelayCommand(OpenSelectSaveDirectoryDialog);
            OpenSelectImageDirectoryDialogCommand = new RelayCommand(OpenSelectImageDirectoryDialog);
            OpenSelectDownloadDirectoryDialogCommand = new RelayCommand(OpenSelectDownloadDirectoryDialog);

            //fill config data
            var conf = Service.ServiceLocator.ApplicationConfigurationService;

            //directories
            _saveDirectory = conf.GetSaveDirectory(true);
            _imageDirectory = conf.GetImageDirectory(true, true);
            _downloadDirectory = conf.GetDownloadDirectory(true);

            //image timeout
            _findImageTimeout = conf.GetFindImageTimeout() / 1000;

            //recording mode
            _defaultRecordingMode = conf.GetDefaultRecordingMode();

            _loggingEnabled = conf.GetLoggingEnabled();

            _showUserMovementsOnReplay = conf.GetShowUserMovementsOnReplay();

            _replaySpeed = conf.GetReplaySpeed();

            //proxy
            _proxyIP = conf.GetSetting("ProxyIP");
            // Throws FormatException if the stored ProxyPort is empty or not a whole number, so
            // the window model is never built.
            _proxyPort = int.Parse(conf.GetSetting("ProxyPort"));
            _proxyUsername = conf.GetSetting("ProxyUsername");
            _proxyPassword = conf.GetSetting("ProxyPassword");

            //user agent
            _userAgent = conf.GetSetting("UserAgent");

            //flags
            _useNoProxy = (conf.GetSetting("UseNoProxy").ToLower() == "true");
            // The flag strings are compared lower-cased, so True, true and TRUE all count, and any
            // other text reads as false; ApplyAndClose writes them back as True or False.
            _useStandardUserAgent = (conf.GetSetting("UseStandardUserAgent").ToLower() == "true");

            _hideCommandWindowOnreplay = conf.HideCommandWindowOnReplay();

            _saveScreenshots = (conf.GetSaveScreenshots());

            //viewmodels init
            RecordWatcher = new RecordWatcherViewModel();

            //hotkeys
            ShowHideAppHotkeyControl = new HotkeySelectorViewModel();
            // The application hotkey has no macro to pick, so its macro list is hidden.
            ShowHideAppHotkeyControl.MacroVisible = false;
            ShowHideAppHotkeyControl.HotkeyMacro = conf.GetShowHideAppShortcut();

            HotkeyMacros = new ObservableCollection<HotkeySelectorViewModel>();
            // A deferred query, enumerated afresh for each stored shortcut in the loop below.
            var existingMacros = RecordWatcher.AvailableRecords.Select(r => r.RecordFileName);
            // One selector per stored macro shortcut, in stored order; ApplyAndClose saves them
            // back in this collection's order.
            foreach (var macro in conf.GetMacroShortcuts())
            {
                var vm = new HotkeySelectorViewModel();
                HotkeyMacros.Add(vm);

                // Every selector gets the full list of record file names, and the list is filled
                // before HotkeyMacro is assigned.
                foreach (var existingMacro in existingMacros)
                {
                    vm.Macros.Add(existingMacro);
                }

                vm.MacroVisible = true;
                vm.HotkeyMacro = macro;
            }


            //autostart
            _autoStart = conf.GetAutoStart();
            // Rewrites the Run key from the stored flag whenever the window model is built, so the
            // registry follows the configuration even before Apply is pressed.
            SetAutoStart(_autoStart);
        }

        /// <summary>
        /// Apply new settings, save config file and close window
        /// </summary>
        public void ApplyAndClose()
        {
            // Save Base Config settings
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("SaveDirectory", SaveDirectory);
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ImageDirectory", ImageDirectory);
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("DownloadDirectory", DownloadDirectory);
            // Seconds go back to milliseconds; the load divides with integer division, so a stored
            // 5500 shows as 5 and is saved again as 5000.
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("FindImageTimeout", (FindImageTimeout * 1000).ToString());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("DefaultRecordingMode", DefaultRecordingMode.ToString());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("LoggingEnabled", LoggingEnabled.ToString());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ShowUserMovementsOnReplay", ShowUserMovementsOnReplay.ToString());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ReplaySpeed", ReplaySpeed.ToString());

            //proxy
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ProxyIP", ProxyIP);
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ProxyPort", ProxyPort.ToString());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ProxyUsername", ProxyUsername);
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("ProxyPassword", ProxyPassword);

            //user agent
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("UserAgent", UserAgent);

            // Written as True or False to match the case-insensitive read in the constructor.
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("UseNoProxy", UseNoProxy ? "True" : "False");
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("UseStandardUserAgent", UseStandardUserAgent ? "True" : "False");

            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("HideCommandWindowOnReplay", HideCommandWindowOnReplay.ToString());

            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("AutoStart", AutoStart.ToString());
            // The registry entry is updated right after the setting is saved so the two agree.
            SetAutoStart(AutoStart);
            Service.ServiceLocator.ApplicationConfigurationService.SaveShowHideAppShortcut(ShowHideAppHotkeyControl.HotkeyMacro);

            Service.ServiceLocator.ApplicationConfigurationService.SaveMacroShortcuts(HotkeyMacros.Select(m => m.HotkeyMacro).ToList());
            Service.ServiceLocator.ApplicationConfigurationService.SaveSetting("SaveScreenshots", SaveScreenshots.ToString());

            // At most one notice is shown, and only if a proxy or user-agent setter ran during
            // this session, whether or not the final value differs from the stored one.
            if (isProxyChanged && isUserAgentChanged)
                MessageBox.Show("Proxy and user agent settings will be applied after restart");
            else if (isProxyChanged)
                MessageBox.Show("Proxy settings will be applied after restart");
            else if (isUserAgentChanged)
                MessageBox.Show("User agent settings will be applied after restart");

            // Raised before Close so anything reading ChangesMade once the window has closed sees
            // that settings were applied.
            ChangesMade = true;
            Close();
        }

        /// <summary>
        /// Sends one request through a proxy built from the current, possibly unsaved, ProxyIP,
        /// ProxyPort and credentials, and reports the outcome in a message box.
        /// </summary>
        public void TestProxy()
        {
            string error = "";
            try
            {
                using (var wc = new WebClient())
                {
                    var uri = new UriBuilder { Host = ProxyIP, Port = ProxyPort }.Uri;
                    var cred = new NetworkCredential(ProxyUsername, ProxyPassword);
                    // The true argument bypasses the proxy for local addresses; no bypass list is
                    // given.
                    wc.Proxy = new WebProxy(uri, true, null, cred);
                    // Any failure, from a bad host to an HTTP error or rejected credentials, is
                    // caught below and its message shown.
                    wc.DownloadString("http://google.com/ncr");
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
            }
            finally
            {
                // Runs whether or not the request threw, so exactly one message box appears: OK
                // when no exception set error.
                MessageBox.Show(string.IsNullOrEmpty(error) ? "OK" : "Error: " + error);
            }
        }

        /// <summary>
        /// Picks a folder for SaveDirectory; a cancelled or blank selection leaves the current
        /// value untouched.
        /// </summary>
        public void OpenSelectSaveDirectoryDialog()
        {
            string appPath = Service.ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();

            string path = Service.ServiceLocator.WindowService.ShowSelectDirectoryDialog();
            if (!string.IsNullOrWhiteSpace(path))
            {
                // Folders under the user folder that relative settings are resolved against are
                // stored relative to it, without the leading separator; any other is kept whole.
                if (path.StartsWith(appPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) path = path.Substring(appPath.Length + 1);
                SaveDirectory = path;
            }
        }

        /// <summary>
        /// Same flow as OpenSelectSaveDirectoryDialog, for ImageDirectory.
        /// </summary>
        public void OpenSelectImageDirectoryDialog()
        {
            string appPath = Service.ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();
            string path = Service.ServiceLocator.WindowService.ShowSelectDirectoryDialog();

            if (!string.IsNullOrWhiteSpace(path))
            {
                // The separator is appended before matching so D:\Docs2\X is not taken as inside
                // D:\Docs; with appPath D:\Docs, choosing D:\docs\Images stores Images, since case
                // is ignored.
                if (path.StartsWith(appPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) path = path.Substring(appPath.Length + 1);
                ImageDirectory = path;
            }
        }

        /// <summary>
        /// Same flow again, for DownloadDirectory.
        /// </summary>
        public void OpenSelectDownloadDirectoryDialog()
        {
            string appPath = Service.ServiceLocator.ApplicationConfigurationService.GetUserDocDirectory();
            string path = Service.ServiceLocator.WindowService.ShowSelectDirectoryDialog();

            if (!string.IsNullOrWhiteSpace(path))
            {
                if (path.StartsWith(appPath + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) path = path.Substring(appPath.Length + 1);
                DownloadDirectory = path;
            }
        }

        /// <summary>
        /// Starts the recorder with Windows, through the user's Run key, or stops doing so.
        /// </summary>
        private void SetAutoStart(bool autoStart)
        {
            // Opened writable; if the Run key does not exist the method returns without creating
            // it.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (key == null) return;
                // The path is quoted so Windows can launch it when it contains spaces; on removal,
                // passing false makes DeleteValue not throw when the value is already absent.
                if (autoStart) key.SetValue("Cef.MyRecorder", "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\"");
                else key.DeleteValue("Cef.MyRecorder", false);
            }
        }

        #region vars
        /// <summary>
        /// Each setter goes through ViewModelBase.Set, which stores the value and raises
        /// PropertyChanged only when it differs from the current one.
        /// </summary>
        public bool ChangesMade { get { return _changesMade; } set { base.Set(ref _changesMade, value); } }
        public string SaveDirectory { get { return _saveDirectory; } set { base.Set(ref _saveDirectory, value); } }
        public string ImageDirectory { get { return _imageDirectory; } set { base.Set(ref _imageDirectory, value); } }
        public string DownloadDirectory { get { return _downloadDirectory; } set { base.Set(ref _downloadDirectory, value); } }
        /// <summary>
        /// Whole seconds; ApplyAndClose multiplies by 1000 when saving.
        /// </summary>
        public int FindImageTimeout { get { return _findImageTimeout; } set { base.Set(ref _findImageTimeout, value); } }
        public RecordRecordingMode DefaultRecordingMode { get { return _defaultRecordingMode; } set { base.Set(ref _defaultRecordingMode, value); } }
        public bool LoggingEnabled { get { return _loggingEnabled; } set { base.Set(ref _loggingEnabled, value); } }
        public bool ShowUserMovementsOnReplay { get { return _showUserMovementsOnReplay; } set { base.Set(ref _showUserMovementsOnReplay, value); } }
        public WpfReplayEngineReplaySpeed ReplaySpeed { get { return _replaySpeed; } set { base.Set(ref _replaySpeed, value); } }

        /// <summary>
        /// The flag is set before Set, so even an unchanged assignment from the view marks the
        /// proxy as changed.
        /// </summary>
        public bool UseNoProxy { get { return _useNoProxy; } set { isProxyChanged = true; base.Set(ref _useNoProxy, value); } }
        public string ProxyIP { get { return _proxyIP; } set { isProxyChanged = true; base.Set(ref _proxyIP, value); } }
        public int ProxyPort { get { return _proxyPort; } set { isProxyChanged = true; base.Set(ref _proxyPort, value); } }
        public string ProxyUsername { get { return _proxyUsername; } set { isProxyChanged = true; base.Set(ref _proxyUsername, value); } }
        public string ProxyPassword { get { return _proxyPassword; } set { isProxyChanged = true; base.Set(ref _proxyPassword, value); } }

        public bool UseStandardUserAgent { get { return _useStandardUserAgent; } set { isUserAgentChanged = true; base.Set(ref _useStandardUserAgent, value); } }
        public string UserAgent { get { return _userAgent; } set { isUserAgentChanged = true; base.Set(ref _userAgent, value); } }

        public bool HideCommandWindowOnReplay { get { return _hideCommandWindowOnreplay; } set { base.Set(ref _hideCommandWindowOnreplay, value); } }

        public HotkeySelectorViewModel ShowHideAppHotkeyControl { get { return _showHideAppHotkeyControl; } set { base.Set(ref _showHideAppHotkeyControl, value); } }

        /// <summary>
        /// Created once in the constructor; within this class it is read only for record names.
        /// </summary>
        public RecordWatcherViewModel RecordWatcher { get; private set; }
        public ObservableCollection<HotkeySelectorViewModel> HotkeyMacros { get; private set; }
        public bool AutoStart { get { return _autoStart; } set { base.Set(ref _autoStart, value); } }

        public bool SaveScreenshots { get { return _saveScreenshots; } set { base.Set(ref _saveScreenshots, value); } }

        #endregion

        #region commands

        public RelayCommand ApplyCommand { get; private set; }

        public RelayCommand OpenSelectSaveDirectoryDialogCommand { get; private set; }
        public RelayCommand OpenSelectImageDirectoryDialogCommand { get; private set; }
        public RelayCommand OpenSelectDownloadDirectoryDialogCommand { get; private set; }

        public RelayCommand TestProxyCommand { get; private set; }

        #endregion
    }
}
