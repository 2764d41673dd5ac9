using System.Windows.Controls;

namespace Cef.Desktop.View
{
    public partial class UserMovementControlView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads this control's XAML and must run before any named element is
        /// used.
        /// </summary>
        public UserMovementControlView()
        {
            InitializeComponent();
        }
    }
}
