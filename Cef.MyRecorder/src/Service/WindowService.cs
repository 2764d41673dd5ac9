/*
 * Wraps the three modal dialogs the view models need behind IWindowService, so they can ask for a
 * folder, an image file or a yes/no answer without using window classes. The folder picker comes
 * from Windows Forms and is disposed after use; the file picker and message box come from WPF.
 */
namespace Cef.MyRecorder.Service
{
    public interface IWindowService
    {
        string ShowSelectDirectoryDialog();
        string ShowOpenImageDialog(string initialDir);
        bool ShowYesNoDialog(string text, string caption);
    }

    /// <summary>
    /// The standard dialogs. A cancelled dialog gives null.
    /// </summary>
    public class WindowService : IWindowService
    {
        public string ShowSelectDirectoryDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public string ShowOpenImageDialog(string initialDir)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { InitialDirectory = initialDir, Filter = "Images (*.png;*.jpg)|*.png;*.jpg|All files (*.*)|*.*" };
            // The WPF ShowDialog returns a nullable bool, so comparing with true treats both false
            // and null as no choice.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public bool ShowYesNoDialog(string text, string caption)
        {
            return System.Windows.MessageBox.Show(text, caption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        }
    }
}
