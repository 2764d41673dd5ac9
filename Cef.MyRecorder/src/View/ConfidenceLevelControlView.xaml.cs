using System.Windows.Controls;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// Shows the matches of a confidence level check over the page, with the check's parameters.
    /// </summary>
    public partial class ConfidenceLevelControlView : UserControl
    {
        public ConfidenceLevelControlView()
        {
            InitializeComponent();
        }
    }
}
