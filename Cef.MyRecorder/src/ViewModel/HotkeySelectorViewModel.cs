/*
 * Holds the state of a hotkey picker: the shortcut text, the chosen key, the chosen macro name and
 * a HotkeyMacro built from them. Setting HotkeyMacro spreads its values into Hotkey and
 * SelectedMacro. Changes to those rebuild the private HotkeyMacro from the current values, so
 * reading HotkeyMacro gives the latest combination. SupportedKeys lists the keys offered for
 * selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    public class HotkeySelectorViewModel : ViewModelBase
    {
        string _hotKey;
        Keys _selectedKey;
        HotkeyMacro _hotKeymacro;
        public string _selectedMacro;
        bool _macroVisible=true;

        public HotkeySelectorViewModel()
        {
            _hotKey = String.Empty;
            _selectedKey = Keys.None;
            // The field initializer says true, but the property is set to false here, so
            // MacroVisible starts false.
            this.MacroVisible = false;
            this.Macros = new ObservableCollection<string>();
            // The leading empty entry lets the user choose no macro; SelectedMacro stores that
            // choice as an empty string.
            this.Macros.Add(string.Empty);
            AddSupportedKeys();
        }

        public HotkeyMacro HotkeyMacro
        {
            get
            {
                return _hotKeymacro;
            }
            // The Hotkey and SelectedMacro setters each replace _hotKeymacro with a new
            // HotkeyMacro. After this setter, the getter therefore returns a copy built from the
            // current values, not the object that was assigned. A null value is stored and leaves
            // the other properties as they are.
            set
            {
                Set(ref _hotKeymacro, value, "HotkeyMacro");
                if (this._hotKeymacro != null)
                {
                    Hotkey = value.Shortcut;
                    SelectedMacro = value.MacroName;
                }

            }
        }

        public string Hotkey
        {
            get
            {
                return _hotKey;
            }
            // The key parsed from the shortcut text updates SelectedKey only when parsing gives
            // something other than Keys.None. SelectedKey then passes the text and the key name to
            // ReplaceApplicationShortcutCommand and stores the result in _hotKey.
            set
            {
                Set(ref _hotKey, value, "Hotkey");
                var key = ApplicationShortcutExtension.GetShortcutKey(value);
                if (key != Keys.None)
                {
                    this.SelectedKey = key;
                }
            }
        }

        public ObservableCollection<Keys> SupportedKeys { get; set; }

        /// <summary>
        /// Gets or sets the SelectedKey value
        /// </summary>
        public Keys SelectedKey
        {
            get
            {
                return _selectedKey;
            }
            // Writes the fields directly, so neither SelectedKey nor Hotkey raises a change
            // notification here; the rebuilt HotkeyMacro uses the updated shortcut text.
            set
            {
                _selectedKey = value;
                _hotKey = ApplicationShortcutExtension.ReplaceApplicationShortcutCommand(_hotKey, value.ToString());
                _hotKeymacro = new HotkeyMacro() { MacroName = this.SelectedMacro, Shortcut = this.Hotkey};

            }
        }

        public bool MacroVisible
        {
            get
            {
                return _macroVisible;
            }
            set
            {
                Set(ref _macroVisible, value, "MacroVisible");
            }

        }

        public ObservableCollection<string> Macros { get; private set; }

        /// <summary>
        /// Gets or sets the SelectedMacro value
        /// </summary>
        public string SelectedMacro
        {
            get
            {
                return _selectedMacro;
            }
            set
            {
                // Null and empty both end as an empty string, so the stored name is never null
                // after this setter runs.
                if (!String.IsNullOrEmpty(value))
                {
                    Set(ref _selectedMacro, value, "SelectedMacro");
                    _hotKeymacro = new HotkeyMacro() { MacroName = this.SelectedMacro, Shortcut = this.Hotkey };
                }
                else
                {
                    Set(ref _selectedMacro, string.Empty, "SelectedMacro");
                    _hotKeymacro = new HotkeyMacro() { MacroName = string.Empty, Shortcut = this.Hotkey };
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Adds 55 entries: the contiguous Keys values A to Z (26), D0 to D9 (10) and F1 to F12
        /// (12), each passed through KeysConverter from its numeric text, followed by seven editing
        /// and navigation keys.
        /// </summary>
        private void AddSupportedKeys()
        {
            SupportedKeys = new ObservableCollection<Keys>();
            var keysConverter = new KeysConverter();
            for (int i = (int)Keys.A; i <= (int)Keys.Z; i++)
            {
                SupportedKeys.Add((Keys)keysConverter.ConvertFromString(i.ToString()));
            }
            for (int i = (int)Keys.D0; i <= (int)Keys.D9; i++)
            {
                SupportedKeys.Add((Keys)keysConverter.ConvertFromString(i.ToString()));
            }
            for (int i = (int)Keys.F1; i <= (int)Keys.F12; i++)
            {
                SupportedKeys.Add((Keys)keysConverter.ConvertFromString(i.ToString()));
            }
            SupportedKeys.Add(Keys.Insert);
            SupportedKeys.Add(Keys.Delete);
            SupportedKeys.Add(Keys.Home);
            SupportedKeys.Add(Keys.End);
            SupportedKeys.Add(Keys.PageUp);
            SupportedKeys.Add(Keys.PageDown);
            SupportedKeys.Add(Keys.PrintScreen);
        }

        #endregion Private Methods
    }
}
