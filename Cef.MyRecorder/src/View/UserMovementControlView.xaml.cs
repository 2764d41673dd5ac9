/*
 * WPF user control whose code-behind adds no behavior of its own.
 */
using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    public partial class UserMovementControlView : UserControl
    {
        public UserMovementControlView()
        {
            // Builds the child elements defined in the XAML markup.
            InitializeComponent();
        }

    }
}
