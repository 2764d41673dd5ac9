/*
 * Code-behind for a Metro window that shows a browser tab control beside a collapsible command
 * pane, and that turns window and view-model events into UI changes. On load it subscribes to the
 * SingleInstanceRecordViewModel events and the hotkey service, and caches the parsed show/hide
 * shortcut; a settings change refreshes that cache. Hotkey callbacks are moved onto the UI thread,
 * where they either toggle the window's visibility or ask the view model to play the named macro.
 * Replay start and stop share the _paneHiddenForReplay flag, so the pane is expanded again only if
 * the replay collapsed it. Closing the window removes the hotkey subscription.
 */
using Cef.MyRecorder.Service;
using Cef.MyRecorder.ViewModel;
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Interaction logic for SingleInstanceRecordWindow.xaml
    /// </summary>
    public partial class SingleInstanceRecordWindow : MetroWindow
    {
        /// <summary>
        /// Width of the command pane saved at collapse; it stays null until the first collapse, and
        /// while it is null, expanding leaves the column width as it is.
        /// </summary>
        private double? lastExpanderWidth;
        /// <summary>
        /// Parsed show/hide shortcut that each fired hotkey is compared against, field by field; it
        /// is null until Loaded runs, so no hotkey can toggle the window before then.
        /// </summary>
        private BrowserTabKeyboardEventArgs _showHideShortcut;
        private bool _desktopViewEnabled = false;
        /// <summary>
        /// True only while a replay has collapsed a pane that was expanded, so stopping the replay
        /// never expands a pane the user had collapsed.
        /// </summary>
        private bool _paneHiddenForReplay;

        public SingleInstanceRecordWindow()
        {
            InitializeComponent();
            // While the image popup is open, its topmost state is cleared and then set again each
            // time the browser's mouse capture changes.
            browserTabCtl.BrowserMouseCaptureChanged += (s, a) =>
            {
                if (imageRecPopup.IsOpen)
                {
                    imageRecPopup.SetTopmostState(false);
                    imageRecPopup.SetTopmostState(true);
                }
            };
            // The always-on-top button starts collapsed and the title visible; the Checked and
            // Unchecked handlers below set Topmost when the button is used.
            btnAlwaysOntop.Visibility = System.Windows.Visibility.Collapsed;
            AppTitle.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// A null macro is ignored. The shortcut is parsed on the calling thread, then Show, Hide
        /// and the view-model call run through Dispatcher.Invoke on the UI thread. A match needs
        /// the key and all three modifiers to be equal, so Ctrl+H does not match Ctrl+Alt+H.
        /// </summary>
        private void HotkeyService_HotkeyExecuted(object sender, HotkeyMacro macro)
        {
            if (macro == null) return;
            var keys = ApplicationShortcutExtension.GetApplicationShortcutCommands(macro.Shortcut);
            Dispatcher.Invoke(() =>
            {
                // The show/hide shortcut toggles the window; any other shortcut plays its macro.
                if (_showHideShortcut != null && keys.KeyCode == _showHideShortcut.KeyCode && keys.ControlKey == _showHideShortcut.ControlKey
                    && keys.ShiftKey == _showHideShortcut.ShiftKey && keys.AltKey == _showHideShortcut.AltKey)
                {
                    if (IsVisible) Hide();
                    else
                    {
                        Show();
                        Activate();
                    }
                }
                else if (!string.IsNullOrWhiteSpace(macro.MacroName))
                {
                    (DataContext as SingleInstanceRecordViewModel)?.PlayMacro(macro.MacroName);
                }
            });
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Events are wired only if the DataContext is already the record view model when
            // Loaded fires; a DataContext set later gets no subscriptions.
            if (DataContext is SingleInstanceRecordViewModel)
            {
                SingleInstanceRecordViewModel vm = DataContext as SingleInstanceRecordViewModel;
                vm.ReplayStarted += Vm_ReplayStarted;
                vm.ReplayStopped += Vm_ReplayStopped;
                vm.RecordStarted += Vm_RecordStarted;
                vm.SettingsChanged += Vm_SettingsChanged;
                vm.Closing += Vm_Closing;
                vm.BeforeActionBarPopup += Vm_BeforeActionBarPopup;
            }

            // Vm_SettingsChanged reads this value the same way, so a changed shortcut takes effect
            // without reloading the window.
            _showHideShortcut = ApplicationShortcutExtension.GetApplicationShortcutCommands(ServiceLocator.ApplicationConfigurationService.GetShowHideAppShortcut().Shortcut);

            // Paired with the removal in MetroWindow_Closing, so the service no longer calls this
            // window's handler after it closes.
            ServiceLocator.HotkeyService.HotkeyExecuted += HotkeyService_HotkeyExecuted;
        }

        private void Vm_BeforeActionBarPopup(object sender, EventArgs e)
        {
        }

        private void MetroWindow_Activated(object sender, EventArgs e)
        {
        }

        private void Vm_Closing(object sender, EventArgs e)
        {
        }

        private void MetroWindow_StateChanged(object sender, EventArgs e)
        {
           
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ServiceLocator.HotkeyService.HotkeyExecuted -= HotkeyService_HotkeyExecuted;
        }

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement feOriginalSource = e.OriginalSource as FrameworkElement;
            // Only a click that lands directly on a Grid bound to the window's view model, such as
            // the bare background, starts a drag, so buttons and list items keep their own clicks.
            if (feOriginalSource is Grid && feOriginalSource.DataContext is SingleInstanceRecordViewModel)
            {
                // DragMove needs the left button to be held down, hence the ChangedButton check.
                if (e.ChangedButton == MouseButton.Left)
                {
                    this.DragMove();
                }
            }
        }

        private void MetroWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement feOriginalSource = e.OriginalSource as FrameworkElement;
            if (feOriginalSource is Grid && feOriginalSource.DataContext is SingleInstanceRecordViewModel)
            {
                // A minimized window is left as it is; only Normal and Maximized swap.
                if (WindowState == WindowState.Normal)
                {
                    WindowState = WindowState.Maximized;
                }
                else if(WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }

            }
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (commandList.SelectedItem != null)
            {
                // Keeps the selected command in view, including when the selection is changed from
                // code.
                commandList.ScrollIntoView(commandList.SelectedItem);
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The width is saved before the column shrinks so that Expander_Expanded can restore
            // it; for example, a 320-pixel pane collapses to an Auto column capped at 0 and
            // reopens at 320 pixels.
            lastExpanderWidth = commandPane.ActualWidth;
            lastColumnDef.Width = new GridLength(0, GridUnitType.Auto);
            lastColumnDef.MaxWidth = 0;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (lastExpanderWidth.HasValue)
                lastColumnDef.Width = new GridLength(lastExpanderWidth.Value);
            // MaxWidth is lifted even when no width was saved; otherwise the 0 cap set on collapse
            // would keep the column hidden.
            lastColumnDef.MaxWidth = double.PositiveInfinity;
        }

        private void Text_Edit_Part_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Text is selected in full only when the current selection is empty or blank, and
                // the double-click is always marked handled.
                if (string.IsNullOrWhiteSpace(tb.SelectedText))
                    tb.SelectAll();
            }
            e.Handled = true;
        }

        private void Text_Edit_Part_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;
            RecordViewModel rec = tb.DataContext as RecordViewModel;
            if (rec != null)
            {
                // Leaving a blank name restores it from the file path without its extension, so
                // C:\rec\login.json gives login; rename mode ends either way.
                if (string.IsNullOrWhiteSpace(rec.RecordFileName)) rec.RecordFileName = Path.GetFileNameWithoutExtension(rec.RecordFilePath);
                rec.IsRenaming = false;
            }
        }

        private void ErrorAnimation_Completed(object sender, EventArgs e)
        {
            SingleInstanceRecordViewModel recordViewModel = this.DataContext as SingleInstanceRecordViewModel;
            recordViewModel.IsReplayOnError = false;
            // Passing null removes the animation's hold on Opacity so the local value 1 applies
            // again; without it, the panel would keep the animation's final opacity.
            errorPanel.BeginAnimation(UIElement.OpacityProperty, null);
            errorPanel.Opacity = 1;
        }

        private void WarningAnimation_Completed(object sender, EventArgs e)
        {
            SingleInstanceRecordViewModel recordViewModel = this.DataContext as SingleInstanceRecordViewModel;
            // Clears the warning flag, then releases and resets the panel's opacity in the same
            // way as ErrorAnimation_Completed.
            recordViewModel.IsReplayOnWarning = false;
            errorPanel.BeginAnimation(UIElement.OpacityProperty, null);
            errorPanel.Opacity = 1;
        }

        private void Vm_ReplayStarted(object sender, EventArgs e)
        {
            // With HideCommandWindowOnReplay the command pane is collapsed while the replay runs;
            // the browser stays shown, as a minimized one stops painting.
            if (ServiceLocator.ApplicationConfigurationService.HideCommandWindowOnReplay() && commandPane.IsExpanded)
            {
                _paneHiddenForReplay = true;
                commandPane.IsExpanded = false;
            }
        }

        private void Vm_ReplayStopped(object sender, EventArgs e)
        {
            if (_paneHiddenForReplay)
            {
                // Restores the pane only when Vm_ReplayStarted collapsed it, then clears the flag
                // for the next replay.
                commandPane.IsExpanded = true;
                _paneHiddenForReplay = false;
            }
        }

        private void Vm_RecordStarted(object sender, EventArgs e)
        {

        }

        private void Vm_SettingsChanged(object sender, EventArgs e)
        {
            _showHideShortcut = ApplicationShortcutExtension.GetApplicationShortcutCommands(ServiceLocator.ApplicationConfigurationService.GetShowHideAppShortcut().Shortcut);
        }

        private void EnableDesktopView()
        {
            // _desktopViewEnabled is set at the end and never cleared here, so the switch to the
            // command-only view happens once per window.
            if (!_desktopViewEnabled)
            {
                // The pane's screen position is read before the browser is collapsed, while the
                // layout still places it there, so the window's left edge can later be moved onto
                // it and the pane stays in place on screen.
                Point targetLocation = commandPane.PointToScreen(new Point(0, 0));
                this.WindowState = WindowState.Normal;
                // With the browser and splitter collapsed, sizing to content shrinks the width to
                // the command pane alone, and CanMinimize removes maximizing and resizing.
                this.SizeToContent = System.Windows.SizeToContent.Width;
                this.browserTabCtl.Visibility = Visibility.Collapsed;
                this.gridSplitter.Visibility = Visibility.Collapsed;
                this.ResizeMode = ResizeMode.CanMinimize;
                // A negative X, as on a monitor left of the primary one, keeps the current Left.
                if (targetLocation.X >= 0)
                {
                    this.Left = targetLocation.X;
                }
                _desktopViewEnabled = true;
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                var theBorder = (Border)sender;
                // On left-button release, the border's context menu is anchored to that border.
                theBorder.ContextMenu.PlacementTarget = theBorder;
            }
        }

        private void menuBorder_Loaded(object sender, RoutedEventArgs e)
        {
            var theBorder = (Border)sender;

            // Hides each menu item named miShortcut; entries that are not MenuItem objects, such
            // as separators, are skipped.
            foreach (var item in theBorder.ContextMenu.Items)
            {
                if (!(item is MenuItem)) continue;
                MenuItem mItem = item as MenuItem;
                if (mItem.Name == "miShortcut")
                {
                    mItem.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void btnAlwaysOntop_Checked(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
        }

        private void btnAlwaysOntop_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;
        }

        private void ContentControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops the double-click from reaching the controls
            // inside this content control.
            e.Handled = true;
        }
    }
}
