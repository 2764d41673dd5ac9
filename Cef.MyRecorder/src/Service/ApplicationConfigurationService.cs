/*
 * Reads and writes the application's user settings, caching them in a string dictionary built from
 * Settings.Default on first use, so GetSetting, SaveSetting and the typed getters all see the same
 * values. The directory getters resolve relative setting values under a folder in the user's
 * Documents. The image directory also gets a per-process GUID subfolder, and
 * CheckAndCreateDirectories creates the same folders those getters return. GetStartupPageUrl reads
 * edition, install-date and API-count values from the registry, updates shared Globals, and folds
 * them into a version string appended to a startup URL.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Permissions;
using Cef.MyRecorder.ViewModel;
using Cef.Replay.Engine.Wpf;
using System.Collections.Generic;
using System.IO;
using Cef.MyRecorder.Properties;

namespace Cef.MyRecorder.Service
{
    public class ApplicationConfigurationService : IApplicationConfigurationService
    {
        private string _appVersion;
        private Dictionary<string, string> _settings;
		private string _appDirectory;
        private string _userdocDirectory;
        /// <summary>
        /// Generated once per process and shared by every instance, so all image-directory paths
        /// built during one run point at the same subfolder, while separate runs get separate ones.
        /// </summary>
        private static string InstanceGuid = Guid.NewGuid().ToString();

        /// <summary>
        /// Builds the cache only on the first call; later writes made directly to Settings.Default,
        /// rather than through SaveSetting, are not seen by the cached values.
        /// </summary>
        public Dictionary<string, string> GetApplicationSettings()
        {
            if (_settings != null)
                return _settings;

            _settings = new Dictionary<string, string>();

            foreach (System.Configuration.SettingsProperty prop in Settings.Default.Properties)
            {
                // Values are stored as strings; a null setting value stays null instead of
                // throwing.
                _settings.Add(prop.Name, Settings.Default[prop.Name]?.ToString());
            }

            return _settings;
        }

        public string GetApplicationVersion()
        {
            // Read once from the file version resource of the executing assembly and reused, so
            // GetStartupPageUrl embeds the same value on every call.
            if (_appVersion == null)
            {
                var asm = Assembly.GetExecutingAssembly();
                var versionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
                _appVersion = versionInfo.FileVersion;
            }

            return _appVersion;
        }

        public string GetSetting(string key)
        {
            Dictionary<string, string> settings = this.GetApplicationSettings();

            // An unknown key gives null, which the typed getters below either default or pass on
            // to their parsers.
            return settings.ContainsKey(key) ? settings[key] : null;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void SaveSetting(string key, string value)
        {
            var settings = this.GetApplicationSettings();

            // Only keys present when the cache was built can be saved, and any other key is
            // silently ignored. Both the cache and Settings.Default are updated before Save
            // persists the change.
            if (settings.ContainsKey(key))
            {
                Settings.Default[key] = settings[key] = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Each registry section below fills one part of the version suffix, and the defaults stand
        /// when a key is missing, so with no registry data at all the suffix is 'B000CXX'.
        /// </summary>
        public string GetStartupPageUrl()
        {
            // getting edition from registry

            string userver = "";
            string fa;
            string api = "X";
            string d = "X";
            string datepart = "000";    // days since installation
            string e = "C";             // FX default
            int days = 0;               // how many days after

            // Tries the plain key first, then the Wow6432Node path.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\SeeShell");
            if (key == null) key = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\SeeShell");

            if (key != null)
            {
                userver = (string)key.GetValue("en");
                // Each two-letter code sets both the shared Globals edition and the one-letter
                // code e; an unrecognized or missing value leaves the edition untouched and e at
                // 'C'.
                if (userver == "FX") { Globals.gEdition = Globals.Edition.Free; e = "C"; }
                if (userver == "PY") { Globals.gEdition = Globals.Edition.Pro; e = "P"; }
                if (userver == "RZ") { Globals.gEdition = Globals.Edition.Cloud; e = "R"; }
                if (userver == "PZ") { Globals.gEdition = Globals.Edition.ProCloud; e = "Y"; }

                fa = (string)key.GetValue("fa");
                // Only the value 'A' changes d; anything else keeps 'X'.
                if (fa == "A") d = "A";
            }

            // getting days since installation

            key = Registry.LocalMachine.OpenSubKey("Software\\ODBCVer");
            if (key == null) key = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\ODBCVer");

            // Set before the lookup, so callers see 800 whenever the install date cannot be read.
            Globals.DaysSinceInstall = 800;

            if (key != null)
            {
                userver = (string)key.GetValue("ver");
                // Expects a 16-character value and takes the year from characters 4 to 7, the
                // month from 10 and 11 and the day from 14 and 15, joining them as yyyy/MM/dd for
                // ParseExact.
                if (userver != null && userver.Length == 16)
                {
                    string yyyy = userver.Substring(4, 4);
                    string month = userver.Substring(10, 2);
                    string day = userver.Substring(14, 2);
                    userver = yyyy + "/" + month + "/" + day;
                    DateTime dt2 = DateTime.ParseExact(userver, "yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                    DateTime dt = DateTime.Now;
                    TimeSpan difference = dt.Subtract(dt2);
                    // Globals receives the raw day count, while the version string gets that count
                    // plus 110, so 30 days since install gives datepart '140'.
                    Globals.DaysSinceInstall = (int)difference.TotalDays;
                    days = (int)difference.TotalDays + 110;
                    datepart = days.ToString();
                }
            }

            // getting API calls using registry

            key = Registry.CurrentUser.OpenSubKey("Software\\SeeShell");
            if (key == null) key = Registry.CurrentUser.OpenSubKey("Software\\Wow6432Node\\SeeShell");

            // Reset because userver and days are reused from the sections above.
            userver = "";
            days = 0;

            if (key != null) {
                try
                {

                    // A missing 'api' value makes GetValue return null and ToString throw, which
                    // sends control to the catch that rewrites the value as '0'.
                    userver = key.GetValue("api").ToString();

                    if (userver != "")
                    {
                        // Non-numeric text leaves days at 0 and api at 'X'; a count from 1 to 50
                        // gives '1' and one above 50 gives '5', so 20 gives '1' and 60 gives '5'.
                        bool result = int.TryParse(userver, out days);
                        if (days > 0) api = "1";
                        if (days > 50) api = "5";
                        key.Close();
                    }

                }
                catch
                {
                    // Reopens the key writable, creating it if needed, so the next call finds a
                    // readable value.
                    key = Registry.CurrentUser.OpenSubKey("Software\\SeeShell", true);
                    if (key == null) key = Registry.CurrentUser.CreateSubKey("Software\\SeeShell", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("api", "0");
                    key.Close();
                }
            } else {
                // With no per-user key yet, it is created with a zero count, and api stays 'X' for
                // this call.
                key = Registry.CurrentUser.CreateSubKey("Software\\SeeShell", RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.SetValue("api", "0");
                key.Close();
            }
            
            // building compound version number with the presence or absence of each of the 5 characters

            string version = $"{GetApplicationVersion()}" + "B" + datepart + e + api + d;
          
            string url = "https://evmelin.com/x/s?SeeShell=Browser&m1=GettingStarted&m2=CheckingForUpdates&v=" + version;

            return url;
        }

        public string GetInstallOrUpdatePageUrl()
        {
            return GetSetting("InstallOrUpdatePageUrl");
        }

        public string GetApplicationDirectory()
        {
            // Cached after the first call as the folder of the executing assembly.
            if (string.IsNullOrWhiteSpace(_appDirectory))
            {
                _appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            return _appDirectory;
        }

        /// <summary>
        /// Each folder is resolved the same way its getter resolves it with absolute paths, so the
        /// folders created here are the ones later code writes into.
        /// </summary>
        public void CheckAndCreateDirectories()
        {
            CheckAndCreateDirectory("SaveDirectory");
            CheckAndCreateDirectory("ImageDirectory");
            CheckAndCreateDirectory("DownloadDirectory");
        }

        public string GetUserDocDirectory()
        {
            if (string.IsNullOrWhiteSpace(_userdocDirectory))
            {
                // SpecialFolder.Personal is the user's Documents folder, and every relative
                // directory setting is resolved under this subfolder of it.
                _userdocDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SeeShell.Browser");
            }

            return _userdocDirectory;
        }

        public void CheckAndCreateDirectory(string key)
        {
            string dir = GetSetting(key);

            // Relative values go under the Documents subfolder. ImageDirectory additionally gets
            // the per-process GUID level whether its value is relative or rooted, matching what
            // GetImageDirectory(true) returns.
            if (!System.IO.Path.IsPathRooted(dir))
            {
                if (key == "ImageDirectory")
                {
                    dir = Path.Combine(GetUserDocDirectory(), $"{dir}\\{InstanceGuid}");
                }
                else {
                    dir = Path.Combine(GetUserDocDirectory(), dir);
                }
            }
            else
            {
                if (key == "ImageDirectory")
                {
                    dir = $"{dir}\\{InstanceGuid}\\";
                }

            }
        
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            
        }

        public string GetSaveDirectory(bool absolute = true)
        {
            string dir = GetSetting("SaveDirectory");

            // With absolute false, or when the setting is already rooted, the raw setting is
            // returned unchanged.
            if (absolute && !System.IO.Path.IsPathRooted(dir))
            {
                dir = Path.Combine(GetUserDocDirectory(), dir);
            }

            return dir;
        }

        public string GetImageDirectory(bool absolute = true, bool settingsValue = false)
        {
            string dir = GetSetting("ImageDirectory");

            // settingsValue true yields the plain configured folder for the settings panel, while
            // false adds the GUID subfolder. The else branch runs for rooted values and also
            // whenever absolute is false, so a setting 'Images' with absolute false becomes
            // 'Images\<guid>\' without being rooted.
            if (absolute && !System.IO.Path.IsPathRooted(dir))
            {
                if (!settingsValue)
                {
                    dir = Path.Combine(GetUserDocDirectory(), $"{dir}\\{InstanceGuid}");
                }
                // when the user select an option in the settings panel
                else {
                    dir = Path.Combine(GetUserDocDirectory(), dir);
                }
            }
            else
            {
                if (!settingsValue)
                {
                    dir = $"{dir}\\{InstanceGuid}\\";
                }
                
            }

            return dir;
        }

        public string GetDownloadDirectory(bool absolute = true)
        {
            string dir = GetSetting("DownloadDirectory");

            if (absolute && !System.IO.Path.IsPathRooted(dir))
            {
                dir = Path.Combine(GetUserDocDirectory(), dir);
            }

            // Every call also publishes the resolved folder to Globals.FolderDownload.
            Globals.FolderDownload = dir;
            return dir;
        }

        public RecordRecordingMode GetDefaultRecordingMode()
        {
            // Parsing ignores case, and a missing or unknown value makes Enum.Parse throw.
            return (RecordRecordingMode)Enum.Parse(typeof(RecordRecordingMode), GetSetting("DefaultRecordingMode"), true);
        }

        public WpfReplayEngineReplaySpeed GetReplaySpeed()
        {
            return (WpfReplayEngineReplaySpeed)Enum.Parse(typeof(WpfReplayEngineReplaySpeed), GetSetting("ReplaySpeed"), true);
        }

        public int GetFindImageTimeout()
        {
            // A missing setting converts to 0, and non-numeric text throws a FormatException.
            return Convert.ToInt32(GetSetting("FindImageTimeout"));
        }

        public bool GetLoggingEnabled()
        {
            // A missing value defaults to false; Convert.ToBoolean accepts 'true' or 'false' in
            // any case and throws on other text.
            return Convert.ToBoolean(GetSetting("LoggingEnabled") ?? "false");
        }

        public bool GetShowUserMovementsOnReplay()
        {
            return Convert.ToBoolean(GetSetting("ShowUserMovementsOnReplay") ?? "false");
        }

        public bool HideCommandWindowOnReplay()
        {
            return Convert.ToBoolean(GetSetting("HideCommandWindowOnReplay") ?? "false");
        }

        public HotkeyMacro GetHotkeySettings(string key)
        {
            string json = GetSetting(key);

            if (string.IsNullOrEmpty(json))
            {
                return new HotkeyMacro();
            }
            else
            {
                return null;
            }
        }

        public HotkeyMacro GetShowHideAppShortcut()
        {
            // Read straight from Settings.Default rather than the string cache, because the value
            // is a HotkeyMacro object; a null falls back to Ctrl+Shift+X without saving it.
            var shortcut = Settings.Default.ShowHideAppShortcut;

            if (shortcut != null)
            {
                return shortcut;
            }
            else
            {
                return new HotkeyMacro() { Shortcut = "Ctrl+Shift+X" };
            }
        }

        public List<HotkeyMacro> GetMacroShortcuts()
        {
            var macroHotkeys = Settings.Default.MacroShortcuts;

            if (macroHotkeys != null)
            {
                return macroHotkeys.Macros;
            }
            else
            {
                var hotkeys = new List<HotkeyMacro>();
                // Default value

                for (var i = 48; i <= 57; i++)
                {
                    hotkeys.Add(new HotkeyMacro() { Shortcut = $"Ctrl+Shift+{i}"});
                }

                return hotkeys;
            }
        }

        public void SaveShowHideAppShortcut(HotkeyMacro shortcut)
        {
            Settings.Default.ShowHideAppShortcut = shortcut;
            Settings.Default.Save();
        }

        public void SaveMacroShortcuts(List<HotkeyMacro> macroShortcuts)
        {
            // Wraps the list in a fresh HotkeyMacroList that replaces whatever was stored, then
            // persists it.
            Settings.Default.MacroShortcuts = new HotkeyMacroList();
            Settings.Default.MacroShortcuts.Macros = macroShortcuts;
            Settings.Default.Save();
        }

        public bool GetAutoStart()
        {
            return Convert.ToBoolean(GetSetting("AutoStart") ?? "false");
        }

        public bool GetSaveScreenshots()
        {
            return Convert.ToBoolean(GetSetting("SaveScreenshots") ?? "false");
        }

    }
}
