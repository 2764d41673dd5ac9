/*
 * A modal dialog for saving or discarding a recorded macro, with the name held in the NameTb text
 * box. Save asks before overwriting a name found among the watcher's available records, then
 * closes with DialogResult true. Don't Save asks before deleting; on refusal it sets a flag that
 * makes the Closing handler cancel one close.
 */
using System.Linq;
using MahApps.Metro.Controls;
using Cef.MyRecorder.Service;
using System.Windows;
using Cef.MyRecorder.ViewModel;
using System.ComponentModel;

namespace Cef.MyRecorder.View
{
    public partial class SingleInstanceSaveRecordWindow : MetroWindow
    {
        private string _filename;
        private RecordWatcherViewModel _recordWatcher;

        /// <summary>
        /// Set when the user refuses deletion; MetroWindow_Closing consumes it to block the next
        /// close.
        /// </summary>
        bool _cancelClose = false;

        public SingleInstanceSaveRecordWindow()
        {
            InitializeComponent();
        }

        public SingleInstanceSaveRecordWindow(string filename): this(){
            FileName = filename;
        }

        public SingleInstanceSaveRecordWindow(string filename, RecordWatcherViewModel recordWatcher): this()
        {
            FileName = filename;
            _recordWatcher = recordWatcher;
        }

        private void HandleSaveClick(object sender, RoutedEventArgs e)
        {
            // Without the watcher of the two-argument constructor no name is checked. The name
            // check is exact and case-sensitive.
            if (_recordWatcher != null && _recordWatcher.AvailableRecords.Any(r => r.RecordFileName == this.FileName))
            {
                if (!ServiceLocator.WindowService.ShowYesNoDialog("Record with specified name already exists. Are you sure you want to overwrite it?", "Overwrite"))
                {
                    // Leaves DialogResult unset, so the dialog stays open for the user to rename.
                    e.Handled = true;
                    return;
                }
            }
            // On a window shown with ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        private void HandleDontSaveClick(object sender, RoutedEventArgs e)
        {
            if (!ServiceLocator.WindowService.ShowYesNoDialog("This deletes the recorded macro, ok?", "Delete"))
            {
                e.Handled = true;
                _cancelClose = true;
            }
            else
                this.DialogResult = false;
        }

        /// <summary>
        /// Reads NameTb live, so the Save check sees whatever was typed at click time.
        /// </summary>
        public string FileName
        {
            get
            {
                return NameTb.Text;
            }
            set
            {
                NameTb.Text = value;
                // Selecting the whole name lets typing replace it outright.
                NameTb.SelectAll();
            }
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_cancelClose)
            {
                e.Cancel = true;
                // Resetting lets later close attempts go through.
                _cancelClose = false;
            }
        }
    }
}
