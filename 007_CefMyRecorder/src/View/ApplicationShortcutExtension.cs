namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Strings have the form "Ctrl+Shift+F5": modifiers joined by '+', with the key always last.
    /// </summary>
    internal static class ApplicationShortcutExtension
    {
        public static string AddApplicationShortcutMod(this string str, string shortcut)
        {
            // A case-insensitive substring match counts as already present and leaves the string
            // unchanged.
            if (str.ToLower().Contains(shortcut.ToLower()))
            {
                return str;
            }

            var str2 = string.Format("{0}+{1}", shortcut, str);

            // With an empty str the result would be "Ctrl+", so the trailing '+' is dropped to
            // give "Ctrl".
            if (str2.EndsWith("+"))
            {
                str2 = str2.Substring(0, str2.Length - 1);
            }

            return str2;
        }

        public static string RemoveApplicationShortcutMod(this string str, string shortcut)
        {
            if (!str.ToLower().Contains(shortcut.ToLower()))
            {
                return str;
            }

            var str2 = string.Empty;

            string[] split = str.Split('+');

            // Only whole parts equal to shortcut, ignoring case, are dropped. For example,
            // "Ctrl+Alt+F5" without "alt" gives "Ctrl+F5".
            foreach (string s in split)
            {
                if (s.ToLower() != shortcut.ToLower())
                {
                    str2 += string.Format("{0}+", s);
                }
            }

            if (str2.EndsWith("+"))
            {
                str2 = str2.Substring(0, str2.Length - 1);
            }

            return str2;
        }

        public static string ReplaceApplicationShortcutCommand(this string str, string command)
        {
            string[] split = str.Split('+');
            // Keeps everything before the last part. For example, "Ctrl+A" with "B" gives
            // "Ctrl+B". A string with no '+' is replaced whole.
            return str.Substring(0, str.Length - split[split.Length - 1].Length) + command;
        }

        public static BrowserTabKeyboardEventArgs GetApplicationShortcutCommands(this string str)
        {
            var split = str.Split('+');
            var command = split[split.Length - 1];

            var keyboardEventArgs = new BrowserTabKeyboardEventArgs();
            keyboardEventArgs.ControlKey = str.ToLower().Contains("ctrl");
            keyboardEventArgs.ShiftKey = str.ToLower().Contains("shift");
            keyboardEventArgs.AltKey = str.ToLower().Contains("alt");
            // Enum.Parse here is case-sensitive and throws ArgumentException when the last part is
            // not a Keys name.
            keyboardEventArgs.KeyCode =
                (int)System.Enum.Parse(typeof(System.Windows.Forms.Keys), command);
            return keyboardEventArgs;
        }

        public static System.Windows.Forms.Keys GetShortcutKey(this string str)
        {
            if (string.IsNullOrEmpty(str)) return System.Windows.Forms.Keys.None;

            var split = str.Split('+');

            if (split.Length == 0) return System.Windows.Forms.Keys.None;

            var command = split[split.Length - 1].Trim();

            // The key part is trimmed and matched ignoring case, and an unknown name throws
            // ArgumentException.
            return (System.Windows.Forms.Keys)System.Enum.Parse(typeof(System.Windows.Forms.Keys), command, true);
        }
    }
}
