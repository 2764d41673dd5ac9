using System.Windows.Controls;

namespace Cef.Desktop.View
{
    /// <summary>
    /// Checks where a reference image is found on the screen and frames each place.
    /// </summary>
    public partial class ConfidenceLevelControlView : UserControl
    {
        public ConfidenceLevelControlView()
        {
            InitializeComponent();
        }
    }
}
