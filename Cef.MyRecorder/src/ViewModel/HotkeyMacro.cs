/*
 * Settings classes that store hotkey-to-macro bindings as XML in the user settings. Each
 * HotkeyMacro pairs a shortcut string with a macro name, and both are empty by default.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Cef.MyRecorder.ViewModel
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class HotkeyMacro
    {
        public HotkeyMacro()
        {
            this.Shortcut = string.Empty;
            this.MacroName = string.Empty;
        }

        public string Shortcut { get; set; }
        public string MacroName { get; set; }
    }

    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class HotkeyMacroList
    {
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("")]
        public List<HotkeyMacro> Macros { get; set; }

        /// <summary>
        /// Macros is not set here, so it stays null until it is assigned.
        /// </summary>
        public HotkeyMacroList()
        {
        }
    }

}
