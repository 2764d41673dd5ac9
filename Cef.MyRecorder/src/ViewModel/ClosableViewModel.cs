using System;
using GalaSoft.MvvmLight;

namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// A view model whose view closes when it asks to.
    /// </summary>
    public abstract class ClosableViewModel : ViewModelBase
    {
        public event EventHandler CloseRequested;

        public void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
