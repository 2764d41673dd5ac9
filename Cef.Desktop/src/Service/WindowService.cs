using Microsoft.Win32;

namespace Cef.Desktop.Service
{
    public class WindowService
    {
        /// <summary>
        /// Asks for an image file; returns its path, or null when the dialog is cancelled.
        /// </summary>
        public string ShowOpenImageDialog(string initialDir)
        {
            var dialog = new OpenFileDialog
            {
                InitialDirectory = initialDir,
                Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|All files (*.*)|*.*"
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
