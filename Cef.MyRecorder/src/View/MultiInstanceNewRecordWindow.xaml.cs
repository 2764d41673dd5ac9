/*
 * A dialog whose Create button closes it with DialogResult true. The button stays disabled while
 * the text boxes have validation errors, which are tallied by TextBox_Error.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// MultiInstanceNewRecordWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MultiInstanceNewRecordWindow : MetroWindow
    {
        private int _errorCount = 0;

        public MultiInstanceNewRecordWindow()
        {
            InitializeComponent();
        }

        private void HandleCreateClick(object sender, RoutedEventArgs e)
        {            
            DialogResult = true;
        }

        private void TextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            // Every error that is added raises the count and every other action lowers it, so
            // Create is enabled again only after all reported errors are removed.
            if (e.Action == ValidationErrorEventAction.Added) _errorCount++;
            else _errorCount--;

            CreateButton.IsEnabled = _errorCount == 0;
        }
    }    
}
