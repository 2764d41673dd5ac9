using MahApps.Metro.Controls;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Interaction logic for MultiInstanceMainWindow.xaml
    /// </summary>
    public partial class MultiInstanceMainWindow : MetroWindow
    {
        /// <summary>
        /// The constructor only loads the content defined in the XAML.
        /// </summary>
        public MultiInstanceMainWindow()
        {
            InitializeComponent();
        }
    }
}
