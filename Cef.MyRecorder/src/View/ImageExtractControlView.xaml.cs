/*
 * WPF user control whose code-behind adds no behavior of its own.
 */
using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    public partial class ImageExtractControlView : UserControl
    {
        public ImageExtractControlView()
        {
            // Loads the layout declared in the paired XAML.
            InitializeComponent();
        }

    }
}
