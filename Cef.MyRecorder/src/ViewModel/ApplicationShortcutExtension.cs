/*
 * String helpers for shortcuts written as plus-joined parts with the key last, such as
 * Ctrl+Shift+F5: they add or strip a modifier, swap the key, and turn a shortcut into key codes.
 */
using Cef.MyRecorder.View;
using System;
using System.Windows.Forms;

namespace Cef.MyRecorder.ViewModel
{
    static class ApplicationShortcutExtension
    {
        /// <summary>
        /// If shortcut appears anywhere in str, ignoring case, str comes back unchanged; otherwise
        /// Alt onto K gives Alt+K, and onto an empty string gives Alt.
        /// </summary>
        public static string AddApplicationShortcutMod(this string str, string shortcut)
        {
            if (str.ToLower().Contains(shortcut.ToLower())) return str;

            string ret = String.Format("{0}+{1}", shortcut, str);
            if (ret.EndsWith("+")) ret = ret.Substring(0, ret.Length - 1);

            return ret;
        }

        /// <summary>
        /// Removing alt from Ctrl+Alt+K gives Ctrl+K.
        /// </summary>
        public static string RemoveApplicationShortcutMod(this string str, string shortcut)
        {
            if (!str.ToLower().Contains(shortcut.ToLower())) return str;

            var ret = string.Empty;

            var tmp = str.Split('+');
            foreach (var s in tmp)
            {
                if (s.ToLower() == shortcut.ToLower())
                {
                    continue;
                }

                ret += String.Format("{0}+", s);
            }

            if (ret.EndsWith("+")) ret = ret.Substring(0, ret.Length - 1);

            return ret;
        }

        /// <summary>
        /// Ctrl+A with B gives Ctrl+B; with no plus the whole string is replaced.
        /// </summary>
        public static string ReplaceApplicationShortcutCommand(this string str, string command)
        {
            var parts = str.Split('+');
            return str.Substring(0, str.Length - parts[parts.Length - 1].Length) + command;
        }

        public static BrowserTabKeyboardEventArgs GetApplicationShortcutCommands(this string str)
        {
            var parts = str.Split('+');
            var key = parts[parts.Length - 1];

            var evt = new BrowserTabKeyboardEventArgs();
            evt.ControlKey = str.ToLower().Contains("ctrl");
            evt.ShiftKey = str.ToLower().Contains("shift");
            evt.AltKey = str.ToLower().Contains("alt");
            // Case-sensitive parse; a name that is not a Keys member throws ArgumentException.
            evt.KeyCode = (int)Enum.Parse(typeof(Keys), key);

            return evt;
        }

        public static Keys GetShortcutKey(this string str)
        {
            if (String.IsNullOrEmpty(str)) return Keys.None;

            var parts = str.Split('+');
            if (parts.Length == 0) return Keys.None;
            // Trimmed and parsed ignoring case, so Ctrl+ f5 yields Keys.F5.
            var key = parts[parts.Length - 1].Trim();

            return (Keys)Enum.Parse(typeof(Keys), key, true);
        }
    }
}
