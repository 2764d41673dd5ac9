/*
 * Declares the settings store that the rest of the program reaches through ServiceLocator: string
 * key-value settings, folders, replay and recording defaults, and hotkey shortcuts. LoggingService
 * reads GetLoggingEnabled and GetUserDocDirectory on each write. RecordWatcherViewModel lists the
 * folder from GetSaveDirectory(true). The main view model passes the download folder, image
 * folder, timeout and speed into its record and replay engines.
 */
using System.Collections.Generic;
using Cef.MyRecorder.ViewModel;
using Cef.Replay.Engine.Wpf;

namespace Cef.MyRecorder.Service
{
    public interface IApplicationConfigurationService
    {
        Dictionary<string, string> GetApplicationSettings();
        string GetApplicationVersion();
        string GetSetting(string key);
        void SaveSetting(string key, string value);
        string GetStartupPageUrl();
        string GetInstallOrUpdatePageUrl();
        string GetApplicationDirectory();
        /// <summary>
        /// The main view model calls this after the settings dialog is accepted, before it rebuilds
        /// the watcher on the save folder.
        /// </summary>
        void CheckAndCreateDirectories();
        string GetUserDocDirectory();
        void CheckAndCreateDirectory(string key);
        string GetSaveDirectory(bool absolute = true);
        string GetImageDirectory(bool absolute = true, bool settingsValue = false);
        string GetDownloadDirectory(bool absolute = true);
        RecordRecordingMode GetDefaultRecordingMode();
        WpfReplayEngineReplaySpeed GetReplaySpeed();
        int GetFindImageTimeout();
        bool GetLoggingEnabled();
        bool GetShowUserMovementsOnReplay();
        bool HideCommandWindowOnReplay();
        HotkeyMacro GetHotkeySettings(string key);
        HotkeyMacro GetShowHideAppShortcut();
        List<HotkeyMacro> GetMacroShortcuts();
        void SaveShowHideAppShortcut(HotkeyMacro shortcut);
        void SaveMacroShortcuts(List<HotkeyMacro> macroShortcuts);
        bool GetAutoStart();
        bool GetSaveScreenshots();
    }
}
