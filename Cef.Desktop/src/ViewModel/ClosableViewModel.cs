using GalaSoft.MvvmLight;
using System;

namespace Cef.Desktop.ViewModel
{
    /// <summary>
    /// A view model that can ask the view showing it to close.
    /// </summary>
    public class ClosableViewModel : ViewModelBase
    {
        public event EventHandler CloseRequested;

        public void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
