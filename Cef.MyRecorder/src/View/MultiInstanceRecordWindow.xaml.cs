/*
 * A window for multi-instance recording. It can be dragged, and maximised or restored by
 * double-click, but only when the mouse acts on a Grid whose data context is the
 * MultiInstanceRecordViewModel. It scrolls the command list to the selected item. Its side
 * expander hides the last grid column when collapsed and brings the column back at its remembered
 * width when expanded. lastExpanderWidth links the two expander handlers.
 */
using Cef.MyRecorder.ViewModel;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// MultiInstanceRecordWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MultiInstanceRecordWindow : MetroWindow
    {
        /// <summary>
        /// Null until the pane is first collapsed; it holds the pane width from just before the
        /// collapse.
        /// </summary>
        private double? lastExpanderWidth = null;

        public MultiInstanceRecordWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as FrameworkElement;
            // Clicks on controls, or on grids bound to another data context, are ignored, so they
            // keep their own behaviour.
            if (!(source is Grid) || !(source.DataContext is MultiInstanceRecordViewModel)) return;
 
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button held down, which is why only that button starts
                // it.
                DragMove();
            }
        }

        private void MetroWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as FrameworkElement;
            if (!(source is Grid) || !(source.DataContext is MultiInstanceRecordViewModel)) return;
            
            // Toggles between Normal and Maximized, and a Minimized window is left unchanged.
            if (this.WindowState == WindowState.Normal) this.WindowState = WindowState.Maximized;
            else if (this.WindowState == WindowState.Maximized) this.WindowState = WindowState.Normal;
        }
  
        /// <summary>
        /// 自動滾動清單至選定項目所在高度
        /// </summary>
        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (commandList.SelectedItem != null)
            {
                commandList.ScrollIntoView(commandList.SelectedItem);
            }
        }

        /// <summary>
        /// 側滑面板完全收起時，鎖定該欄位的寬度至零
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The width is saved before the column is locked, so expanding can restore it.
            lastExpanderWidth = commandPane.ActualWidth;

            // Auto width with a MaxWidth of 0 forces the column to zero width whatever its
            // content.
            lastColumnDef.Width = new GridLength(0, GridUnitType.Auto);
            lastColumnDef.MaxWidth = 0;
        }

        /// <summary>
        /// 側滑面板完全展開時，取消鎖定該欄位的寬度
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Restores a fixed pixel width; if the pane was never collapsed the width stays as it
            // is, and removing the MaxWidth cap lets the column size again.
            if (lastExpanderWidth.HasValue) lastColumnDef.Width = new GridLength(lastExpanderWidth.Value);
            lastColumnDef.MaxWidth = Double.PositiveInfinity;
        }
    }
}
