namespace Cef.MyRecorder.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Macros")]
        public string SaveDirectory {
            get {
                return ((string)(this["SaveDirectory"]));
            }
            set {
                this["SaveDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Images")]
        public string ImageDirectory {
            get {
                return ((string)(this["ImageDirectory"]));
            }
            set {
                this["ImageDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Downloads")]
        public string DownloadDirectory {
            get {
                return ((string)(this["DownloadDirectory"]));
            }
            set {
                this["DownloadDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public string FindImageTimeout {
            get {
                return ((string)(this["FindImageTimeout"]));
            }
            set {
                this["FindImageTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Image")]
        public string DefaultRecordingMode {
            get {
                return ((string)(this["DefaultRecordingMode"]));
            }
            set {
                this["DefaultRecordingMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string LoggingEnabled {
            get {
                return ((string)(this["LoggingEnabled"]));
            }
            set {
                this["LoggingEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string ShowUserMovementsOnReplay {
            get {
                return ((string)(this["ShowUserMovementsOnReplay"]));
            }
            set {
                this["ShowUserMovementsOnReplay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Medium")]
        public string ReplaySpeed {
            get {
                return ((string)(this["ReplaySpeed"]));
            }
            set {
                this["ReplaySpeed"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyIP {
            get {
                return ((string)(this["ProxyIP"]));
            }
            set {
                this["ProxyIP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public string ProxyPort {
            get {
                return ((string)(this["ProxyPort"]));
            }
            set {
                this["ProxyPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyUsername {
            get {
                return ((string)(this["ProxyUsername"]));
            }
            set {
                this["ProxyUsername"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyPassword {
            get {
                return ((string)(this["ProxyPassword"]));
            }
            set {
                this["ProxyPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserAgent {
            get {
                return ((string)(this["UserAgent"]));
            }
            set {
                this["UserAgent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string UseNoProxy {
            get {
                return ((string)(this["UseNoProxy"]));
            }
            set {
                this["UseNoProxy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string UseStandardUserAgent {
            get {
                return ((string)(this["UseStandardUserAgent"]));
            }
            set {
                this["UseStandardUserAgent"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string HideCommandWindowOnReplay {
            get {
                return ((string)(this["HideCommandWindowOnReplay"]));
            }
            set {
                this["HideCommandWindowOnReplay"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string AutoStart {
            get {
                return ((string)(this["AutoStart"]));
            }
            set {
                this["AutoStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string SaveScreenshots {
            get {
                return ((string)(this["SaveScreenshots"]));
            }
            set {
                this["SaveScreenshots"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstallOrUpdatePageUrl {
            get {
                return ((string)(this["InstallOrUpdatePageUrl"]));
            }
            set {
                this["InstallOrUpdatePageUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><HotkeyMacro><Shortcut>Ctrl+Shift+X</Shortcut><MacroName /></HotkeyMacro>")]
        public global::Cef.MyRecorder.ViewModel.HotkeyMacro ShowHideAppShortcut {
            get {
                return ((global::Cef.MyRecorder.ViewModel.HotkeyMacro)(this["ShowHideAppShortcut"]));
            }
            set {
                this["ShowHideAppShortcut"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><HotkeyMacroList><Macros><HotkeyMacro><Shortcut>Ctrl+Shift+48</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+49</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+50</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+51</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+52</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+53</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+54</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+55</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+56</Shortcut><MacroName /></HotkeyMacro><HotkeyMacro><Shortcut>Ctrl+Shift+57</Shortcut><MacroName /></HotkeyMacro></Macros></HotkeyMacroList>")]
        public global::Cef.MyRecorder.ViewModel.HotkeyMacroList MacroShortcuts {
            get {
                return ((global::Cef.MyRecorder.ViewModel.HotkeyMacroList)(this["MacroShortcuts"]));
            }
            set {
                this["MacroShortcuts"] = value;
            }
        }
    }
}
