using System.Windows;
using System.Windows.Controls;
using Cef.MyRecorder.ViewModel;

namespace Cef.MyRecorder.Control
{
    /// <summary>
    /// Edits a HotkeySelectorViewModel: the modifier boxes add or remove "Ctrl", "Shift" and "Alt"
    /// in its shortcut text.
    /// </summary>
    public partial class HotkeySelector : UserControl
    {
        public HotkeySelector()
        {
            InitializeComponent();
            // The boxes are re-synced from the shortcut text each time the view model changes.
            // With no view model all three clear. The match is a case-insensitive substring test.
            DataContextChanged += (s, a) =>
            {
                var hotkey = (DataContext as HotkeySelectorViewModel)?.Hotkey ?? string.Empty;
                ctrlCheck.IsChecked = hotkey.ToLower().Contains("ctrl");
                shiftCheck.IsChecked = hotkey.ToLower().Contains("shift");
                altCheck.IsChecked = hotkey.ToLower().Contains("alt");
            };
        }

        private void Modifier_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as HotkeySelectorViewModel;
            var box = (CheckBox)sender;
            // Clicks with no view model are ignored. The clicked box's Content must be a string,
            // the modifier name, which is passed on as it stands.
            if (vm == null) return;
            var modifier = (string)box.Content;
            vm.Hotkey = box.IsChecked == true ? vm.Hotkey.AddApplicationShortcutMod(modifier) : vm.Hotkey.RemoveApplicationShortcutMod(modifier);
        }
    }
}
